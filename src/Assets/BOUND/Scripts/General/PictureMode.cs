/*
 * Saves a screenshot at twice the screen resolution into StreamingAssets, naming it from the
 * current local time with slashes, spaces and colons replaced.
 */
using UnityEngine;

public class TakeScreenShot : MonoBehaviour
{
    void DefaultSizedButton()
    {
        string curTime = System.DateTime.Now.ToString();
        curTime = curTime.Replace("/", "-");
        curTime = curTime.Replace(" ", "_");
        curTime = curTime.Replace(":", "-");
        ScreenCapture.CaptureScreenshot(Application.dataPath + "/StreamingAssets" + "/SS_" + curTime + ".jpg", 2);

    }

}

using UnityEngine;

public class CameraResolution : MonoBehaviour
{
    private int ScreenSizeX;
    private int ScreenSizeY;

    // set the desired aspect ratio (the values in this example are hard-coded for 16:9, but you could make them into public variables instead so you can set them at design time)
    void RescaleCamera()
    {
        // Skips the work while the window size is unchanged. The cached size starts at 0, so the
        // first call always applies.
        if (Screen.width == ScreenSizeX && Screen.height == ScreenSizeY)
        {
            return;
        }


        float targetaspect = 16.0f / 9.0f;

        // determine the game window's current aspect ratio
        float windowaspect = (float)Screen.width / (float)Screen.height;

        // current viewport height should be scaled by this amount
        float scaleheight = windowaspect / targetaspect;

        // obtain camera component so we can modify its viewport
        Camera camera = GetComponent<Camera>();

        // if scaled height is less than current height, add letterbox
        if (scaleheight < 1.0f)
        {
            // Example: a 4:3 window gives 1.333 / 1.778 = 0.75, so height is 0.75 and y is 0.125,
            // leaving 12.5% bars above and below.
            Rect rect = camera.rect;

            rect.width = 1.0f;
            rect.height = scaleheight;
            rect.x = 0;
            rect.y = (1.0f - scaleheight) / 2.0f;

            camera.rect = rect;
        }
        else // add pillarbox
        {
            // Example: a 21:9 window (2.333) gives scaleheight 1.3125, so width is 0.762 and x is
            // 0.119.
            float scalewidth = 1.0f / scaleheight;

            Rect rect = camera.rect;

            rect.width = scalewidth;
            rect.height = 1.0f;
            rect.x = (1.0f - scalewidth) / 2.0f;
            rect.y = 0;

            camera.rect = rect;
        }

        ScreenSizeX = Screen.width;
        ScreenSizeY = Screen.height;
    }

    void OnPreCull()
    {
        if (Application.isEditor) return;
        
        // Clears the whole screen to black before culling so the bars outside the viewport hold no
        // stale pixels, then restores the viewport.
        Rect wp = Camera.main.rect;
        Rect nr = new Rect(0, 0, 1, 1);

        Camera.main.rect = nr;
        GL.Clear(true, true, Color.black); // Clear screen, fill with black
        Camera.main.rect = wp;
    }

    private void Start()
    {
        RescaleCamera();
    }

    private void Update()
    {
        RescaleCamera();
    }

}

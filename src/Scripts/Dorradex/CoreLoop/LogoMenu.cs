/*
 * Waits three seconds after the scene starts, then loads the start scene.
 */
using UnityEngine;
using Dorradex.Managers;

public class LogoMenu : MonoBehaviour
{
    private void Start()
    {
        Invoke("StartMenu", 3f);
    }

    private void StartMenu()
    {
        AppController.Instance.Load(Scene.Start, false);
    }
}

/*
 * Event carrying a scene that has finished unloading; its constructor logs the scene to the
 * console.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnSceneUnloaded : Dorradex.Managers.Event
{
    public Scene SceneUnloaded;

    public OnSceneUnloaded(Scene sceneUnloaded)
    {
        SceneUnloaded = sceneUnloaded;
        Debug.Log("Scene " + sceneUnloaded.ToString() + " Unloaded!");
    }

}

/*
 * Event carrying a scene that has finished loading; its constructor also logs that scene to the
 * console.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnSceneLoaded : Dorradex.Managers.Event
{
    public Scene SceneLoaded;

    public OnSceneLoaded(Scene sceneLoaded)
    {
        SceneLoaded = sceneLoaded;
        Debug.Log("Scene " + SceneLoaded.ToString() + " Loaded!");
    }

}

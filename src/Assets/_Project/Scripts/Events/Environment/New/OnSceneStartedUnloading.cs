/*
 * Event carrying a scene that has started unloading; building it also logs that scene to the
 * console.
 */
using Dorradex.Managers;
using UnityEngine;


public class OnSceneStartedUnloading : Dorradex.Managers.Event
{
    public Scene SceneUnloaded;

    public OnSceneStartedUnloading(Scene sceneUnloaded)
    {
        SceneUnloaded = sceneUnloaded;
        Debug.Log("Scene " + SceneUnloaded.ToString() + " started unloading!");
    }

}

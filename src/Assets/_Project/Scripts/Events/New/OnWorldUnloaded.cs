/*
 * Event that pairs an unloaded world with its scene; the constructor logs a fixed message that
 * names neither of them.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnWorldUnloaded : Dorradex.Managers.Event
{
    public World WorldUnloaded;
    public Scene SceneUnloaded;

    public OnWorldUnloaded(World worldUnloaded, Scene sceneUnloaded)
    {
        WorldUnloaded = worldUnloaded;
        SceneUnloaded = sceneUnloaded;
        Debug.Log("World Unloaded!");
    }
}

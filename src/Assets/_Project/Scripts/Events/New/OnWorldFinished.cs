/*
 * Event carrying the finished world; its constructor logs a fixed "World Finished!" message.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnWorldFinished : Dorradex.Managers.Event
{
    public World WorldFinished;

    public OnWorldFinished(World worldFinished)
    {
        WorldFinished = worldFinished;
        Debug.Log("World Finished!");
    }
}

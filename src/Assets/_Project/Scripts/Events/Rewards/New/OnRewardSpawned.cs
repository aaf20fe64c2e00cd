/*
 * Event carrying the world position where a reward spawned.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnRewardSpawned : Dorradex.Managers.Event
{
    public Vector3 Position;

    public OnRewardSpawned(Vector3 position)
    {
        Position = position;
    }
}

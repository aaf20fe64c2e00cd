/*
 * Event carrying the controller of the room whose waves are all finished.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnWavesFinished : Dorradex.Managers.Event
{
    public RoomController Room;

    public OnWavesFinished(RoomController room)
    {
        Room = room;
    }
}

/*
 * Event carrying the controller of a room that has been unloaded.
 */
using Dorradex.Managers;
using UnityEngine;


public class OnRoomUnloaded : Dorradex.Managers.Event {
    public RoomController Room;

    public OnRoomUnloaded(RoomController room)
    {
        Room = room;
    }

}

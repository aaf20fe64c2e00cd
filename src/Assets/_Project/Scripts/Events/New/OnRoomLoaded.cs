/*
 * Event carrying the controller of a room that has been loaded.
 */
using Dorradex.Managers;
using UnityEngine;


public class OnRoomLoaded : Dorradex.Managers.Event {
    public RoomController Room;

    public OnRoomLoaded(RoomController room)
    {
        Room = room;
    }
}

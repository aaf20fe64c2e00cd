/*
 * Event carrying the controller of a room that has been finished.
 */
using Dorradex.Managers;
using UnityEngine;


public class OnRoomFinished : Dorradex.Managers.Event {
    public RoomController Room;

    public OnRoomFinished(RoomController room)
    {
        Room = room;
    }

}

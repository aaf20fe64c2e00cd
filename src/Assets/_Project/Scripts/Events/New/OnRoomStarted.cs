/*
 * Event for a room starting, with its controller, a first-room flag, and its room type read once
 * from the room at construction, so the room must be non-null.
 */
using Dorradex.Managers;


public class OnRoomStarted : Event {
    public RoomController Room;
    public RoomType RoomType;
    public bool FirstRoom;

    public OnRoomStarted(RoomController room, bool firstRoom)
    {
        Room = room;
        RoomType = room.GetRoomType();
        FirstRoom = firstRoom;
    }
}

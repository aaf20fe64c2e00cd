/*
 * Room with no behaviour of its own; creating and clearing fall through to RoomController.
 */
using Dorradex.Managers;
using UnityEngine;

public class CampController : RoomController
{
    public override void Create(int difficulty)
    {
        base.Create(difficulty);
    }

    public override void Clear()
    {
        base.Clear();
    }
}

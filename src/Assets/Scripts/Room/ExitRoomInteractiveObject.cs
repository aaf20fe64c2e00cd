/*
 * Interacting leaves the current room, then disables further interaction with this object.
 */
using Dorradex.Managers;

public class ExitRoomInteractiveObject : InteractiveObject
{
    protected override void Interact()
    {
        base.Interact();

        RunManager.Instance.ExitRoom();

        DisableInteraction();
    }
}

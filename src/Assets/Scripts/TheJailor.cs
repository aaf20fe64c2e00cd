/*
 * A dialog interaction whose availability is switched on and off from outside through
 * ActivateDialogInteraction.
 */
using UnityEngine;
using TMPro;
using Dorradex.Managers;

public class TheJailor : InteractiveDialog
{
    // Start is called before the first frame update
    protected override void Start()
    {
        base.Start();
    }

    public void ActivateDialogInteraction(bool newState)
    {
        if(newState)
        {
            EnableInteraction();
        }
        else
        {
            DisableInteraction();
        }
    }


    private void AcceptChampionFight()
    {
        // The cast throws InvalidCastException if the active room is of another type.
        BastionBossRoomController bastionBossRoom = (BastionBossRoomController)WorldManager.Instance.GetActiveRoom();
    }
}

/*
 * Moves the room's Egg Eater when the configured answer is picked in its dialog; with any other
 * answer the object becomes interactive again once the dialog ends.
 */
using UnityEngine;

/// <summary>
/// Class that moves the Egg Eater in the W2Quest room - Sewers
/// </summary>
public class EggEater : InteractiveDialog
{
    [SerializeField]
    private string answerForMoving;
    private bool moving;

    protected override void OnAnswerChosen(OnAnswerChosen eventData)
    {
        if (eventData.Answer.answerKey == answerForMoving)
        {
            ((W2Quest01RoomController)Dorradex.Managers.WorldManager.Instance.GetActiveRoom()).MoveEggEater();
            // Remembered so OnDialogFinished does not re-enable the object that was just disabled.
            moving = true;
            DisableInteractiveObject();
        }
    }

    protected override void OnDialogFinished(OnDialogFinished eventData)
    {
        if (!moving)
        {
            EnableInteraction();
        }
    }
}

/*
 * A code-lock digit button: each press moves its digit forward, shows it, reports it to the room
 * controller under this button's id, and plays a sound and feedback.
 */
using MoreMountains.Feedbacks;
using TMPro;
using UnityEngine;


public class CodeButton : InteractiveObject
{
    [SerializeField] W3CampRoomController room;
    [SerializeField] TextMeshPro text;
    [SerializeField] int id;
    [SerializeField] AudioEntity audioEntity;
    [SerializeField] MMFeedbacks pressFeedback;
    int number;

    protected override void Interact()
    {
        // The digit cycles from 0 through 9 and wraps, so a press at 9 gives 0.
        number = number < 9 ? number + 1 : 0;
        text.text = number.ToString();
        room.SetNumberResult(id, number);
        audioEntity.Play("ButtonPress");
        
        pressFeedback.PlayFeedbacks();
    }
}

/*
 * Capsule that takes the player out of a room. Start subscribes to reward and dialog events and
 * plays the opening feedback after 0.3 s unless the hunter is showing. Interacting plays the leave
 * feedback, hides the player after 0.2 s and, in the last map room, either finishes the run in
 * stage One or exits the room. While the hunter is enabled the capsule cannot be used; picking a
 * reward hides the hunter and reopens the capsule, and finishing the hunter-meet dialog spawns a
 * Nucleolus reward in front of it.
 */
using Dorradex.Managers;
using MoreMountains.Feedbacks;
using System.Collections;
using UnityEngine;

public class RecallCapsule : InteractiveObject
{
    private const int HunterMeetDialogId = 11;

    [Header("CAPSULE")]
    [SerializeField]
    private GameObject root;
    [SerializeField]
    private GameObject hunterInteractive;

    [SerializeField]
    private MMFeedbacks fCapsuleOpen;
    [SerializeField]
    private MMFeedbacks fCapsuleLeave;

    protected override void Start()
    {
        base.Start();

        eventBus.Subscribe<OnRewardItemPicked>(OnRewardItemPicked);
        eventBus.Subscribe<OnDialogFinished>(OnDialogFinished);

        StartCoroutine(Open());
    }

    public void EnableHunter()
    {
        hunterInteractive.SetActive(true);
        DisableInteraction();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        eventBus.Unsubscribe<OnRewardItemPicked>(OnRewardItemPicked);
        eventBus.Unsubscribe<OnDialogFinished>(OnDialogFinished);
    }

    protected override void Interact()
    {
        base.Interact();
        ExitRoom();
    }

    private void ExitRoom()
    {
        Leave();
        StartCoroutine(DisableCharacter());

        //Send player to the next world/next decision
        if (RunManager.Instance.GetTreeMapManager().IsPlayerInLastRoom())
        {
            // In stage One the last room ends the run: input switches to None and the player is
            // stopped before FinishRun(false).
            if (AppController.Instance.GetProgressionManager().GetGameStage() == GameStage.One)
            {
                AppController.Instance.GetInputManager().SwitchInputMap("None");
                RunManager.Instance.GetActivePlayer().StopMovement();
                RunManager.Instance.FinishRun(false);
            }
            else
            {
                RunManager.Instance.ExitRoom();
            }
        }

        DisableInteraction();
    }

    private IEnumerator DisableCharacter()
    {
        yield return new WaitForSeconds(0.2f);

        RunManager.Instance.GetActivePlayer().gameObject.SetActive(false);
    }

    private IEnumerator Open()
    {
        yield return new WaitForSeconds(0.3f);

        // Skipped while the hunter is out; OnRewardItemPicked calls Open again after hiding it.
        if (!hunterInteractive.activeSelf)
        {
            fCapsuleOpen.PlayFeedbacks();
        }
    }

    private void Leave()
    {
        fCapsuleLeave.PlayFeedbacks();
    }

    private void OnEnable()
    {
        EnableInteraction();
    }

    private void OnRewardItemPicked(OnRewardItemPicked eventData)
    {
        if (hunterInteractive.activeSelf)
        {
            hunterInteractive.SetActive(false);
            EnableInteraction();
            StartCoroutine(Open());
        }
    }

    private void OnDialogFinished(OnDialogFinished eventData)
    {
        if (eventData.Dialog.id == HunterMeetDialogId)
        {
            // The reward spawns 1 unit up and 8 units along world Z from the capsule.
            Vector3 position = transform.position + new Vector3(0, 1f, 8f);
            RunManager.Instance.CreateReward(RewardItemType.Nucleolus, position, true, World.None);
        }
    }
}

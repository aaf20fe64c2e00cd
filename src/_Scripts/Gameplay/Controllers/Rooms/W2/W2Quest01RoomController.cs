/*
 * Runs the fisherman quest scenes for one room. Awake subscribes three handlers to the shared
 * eventBus and OnDestroy removes the same three. When this room loads, it records whether the
 * outside fisherman is active. MoveEggEater fades the screen out, hides the door, the outside
 * fisherman, the egg eater and the ceiling, then fades back in. If that recorded flag is set, it
 * then shows the fisherman indoors with a thanks dialog. Finishing the home dialog starts a second
 * fade that reveals the reward.
 */
using System.Collections;
using UnityEngine;
using Dorradex.Managers;

public class W2Quest01RoomController : RoomController {
    [Header("W2 QUEST 01")]
    [SerializeField] GameObject eggEater;
    [SerializeField] GameObject fishermanOutHome;
    [SerializeField] GameObject fishermanInHome;
    [SerializeField] GameObject fishermanDoor;
    [SerializeField] GameObject homeCeiling;
    [SerializeField] GameObject fishermanReward;
    [SerializeField] DialogSO fishermanThanksDialog;
    [SerializeField] DialogSO fishermanHomeDialog;
    [SerializeField] InteractiveObject oogles;

    ProgressionManager progression;
    /// <summary>
    /// Set in OnRoomLoaded, before MoveEggEaterCoroutine deactivates fishermanOutHome, so it keeps
    /// the fisherman's state from when the room loaded.
    /// </summary>
    bool hadFisherman;

    #region UNITY_METHODS
    protected override void Awake() {
        base.Awake();
        
        eventBus.Subscribe<OnRoomLoaded>(OnRoomLoaded);
        eventBus.Subscribe<OnRoomStarted>(OnRoomStarted);
        eventBus.Subscribe<OnDialogFinished>(OnDialogFinished);

        progression = AppController.Instance.GetProgressionManager();
    }

    protected override void OnDestroy() {
        base.OnDestroy();

        // Mirrors the subscriptions in Awake, so the bus does not call handlers on a destroyed
        // controller.
        eventBus.Unsubscribe<OnRoomLoaded>(OnRoomLoaded);
        eventBus.Unsubscribe<OnRoomStarted>(OnRoomStarted);
        eventBus.Unsubscribe<OnDialogFinished>(OnDialogFinished);
    }
    #endregion

    #region CUTSCENES
    public void MoveEggEater() {
        StartCoroutine(MoveEggEaterCoroutine());
    }

    IEnumerator MoveEggEaterCoroutine() {
        eventBus.Publish(new OnCutsceneStarted());

        AppController.Instance.FadeToBlack(1.0f, 0);
        // Waits for the full fade plus half a second, so the objects below are swapped while the
        // screen is black.
        yield return new WaitForSeconds(AppController.Instance.GetFadeToBlackDuration() + 0.5f);

        fishermanDoor.SetActive(false);
        fishermanOutHome.SetActive(false);
        eggEater.SetActive(false);
        homeCeiling.SetActive(false);

        AppController.Instance.FadeToBlack(0, 0);
        yield return new WaitForSeconds(AppController.Instance.GetFadeToBlackDuration() + 1);

        eventBus.Publish(new OnCutsceneFinished("Game"));
        RunManager.Instance.GetLevelCamera().SetCameraType(CameraMode.Follow);

        // if had fisherman
        if (hadFisherman) {
            fishermanInHome.SetActive(true);
            RunManager.Instance.GetUIManager().GetDialogUI().StartDialog(fishermanThanksDialog);

            // Disabled once the thanks dialog has started.
            oogles.DisableInteractiveObject();
        }
    }

    IEnumerator GiveFishermanReward() {
        eventBus.Publish(new OnCutsceneStarted());
        AppController.Instance.FadeToBlack(1.0f, 0);
        yield return new WaitForSeconds(AppController.Instance.GetFadeToBlackDuration() + 0.2f);

        // give fisherman reward
        fishermanReward.SetActive(true);

        AppController.Instance.FadeToBlack(0, 0);
        yield return new WaitForSeconds(AppController.Instance.GetFadeToBlackDuration() + 0.2f);
        eventBus.Publish(new OnCutsceneFinished("Game"));
    }
    #endregion

    #region EVENT CALLBACKS
    void OnRoomLoaded(OnRoomLoaded eventData) {
        // Room events reach every subscribed room, so this check ignores loads of other rooms.
        if (eventData.Room == this) {
            hadFisherman = fishermanOutHome.activeSelf;
        }
    }

    void OnRoomStarted(OnRoomStarted eventData) {
        if (eventData.Room == this) {
        }
    }

    void OnDialogFinished(OnDialogFinished eventData) {
        // Compares against the DialogSO reference, and each finish of that dialog starts the
        // reward coroutine again.
        if(eventData.Dialog == fishermanHomeDialog) {
            StartCoroutine(GiveFishermanReward());
        }
    }
    #endregion
}

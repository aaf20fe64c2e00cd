/*
 * Hub terminal that opens the virus strain run-start screen, first showing at most one pending
 * narrative dialog. Interact picks the first unshown dialog in this order: first time in hub
 * (stage One), virus strain menu (stage Two), new modes once four or more runs are done, then Apex
 * Rush once all four Gnu form challenges have progress. When one of these dialogs finishes, the
 * OnDialogFinished subscription opens the screen; if none is pending the screen opens at once.
 */
using Dorradex.Managers;
using MoreMountains.Feedbacks;
using UnityEngine;

public class HubRunStart : InteractiveObject
{
    [SerializeField]
    private EnterRunUIController virusStrains;

    [Header("DIALOGS")]
    [SerializeField]
    private DialogSO hubFirstTimeDialog;
    [SerializeField]
    private DialogSO virusStrainDialog;
    [SerializeField]
    private DialogSO newModesDialog;
    [SerializeField]
    private DialogSO apexRushDialog;

    /// <summary>
    /// Cached in Start; Interact reads it without a null check.
    /// </summary>
    private ProgressionManager pManager;

    protected override void Start()
    {
        base.Start();
        pManager = AppController.Instance.GetProgressionManager();

        eventBus.Subscribe<OnDialogFinished>(OnDialogFinished);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // eventBus is null if Start never ran, in which case there is no subscription to remove.
        if (eventBus != null)
        {
            eventBus.Unsubscribe<OnDialogFinished>(OnDialogFinished);
        }
    }

    protected override void Interact()
    {
        base.Interact();

        if (pManager.GetGameStage() == GameStage.One && !pManager.IsNarrativeShown((int)NarrativeData.FirstTimeInHub))
        {
            HubManager.Instance.GetHubUIManager().GetDialogUI().StartDialog(hubFirstTimeDialog);
        }
        else if (pManager.GetGameStage() == GameStage.Two && !pManager.IsNarrativeShown((int)NarrativeData.SeeVirusMenu))
        {
            HubManager.Instance.GetHubUIManager().GetDialogUI().StartDialog(virusStrainDialog);
        }
        else if (!pManager.IsNarrativeShown((int)NarrativeData.NewModes) && pManager.NumberOfRuns >= 4)
        {
            HubManager.Instance.GetHubUIManager().GetDialogUI().StartDialog(newModesDialog);
        }
        else if (!pManager.IsNarrativeShown((int)NarrativeData.NewApexRushDialog) && CheckApexRushDialogTrigger())
        {
            HubManager.Instance.GetHubUIManager().GetDialogUI().StartDialog(apexRushDialog);
        }
        else
        {
            virusStrains.EnableScreen(0.1f, true);
        }
    }

    private void OnDialogFinished(OnDialogFinished eventData)
    {
        // Dialogs other than the four this object starts are ignored, so unrelated hub dialogs do
        // not open the screen.
        if (eventData.Dialog == hubFirstTimeDialog || eventData.Dialog == virusStrainDialog || eventData.Dialog == newModesDialog || eventData.Dialog == apexRushDialog)
        {
            virusStrains.EnableScreen(0.1f, true);
        }
    }

    private bool CheckApexRushDialogTrigger()
    {
        // The saved challenge array is indexed by ChallengeID, and each of the four entries needs
        // currentProgress of at least 1; for example progress 1, 1, 1, 0 returns false.
        ProgressionChallenge[] progressionChallenges = AppController.Instance.GetProgressionManager().GetDataToSave().progressionChallenges;
        if (progressionChallenges[(int)ChallengeID.GnuDamageForm].currentProgress >= 1 && progressionChallenges[(int)ChallengeID.GnuTankForm].currentProgress >= 1
            && progressionChallenges[(int)ChallengeID.GnuSpeedForm].currentProgress >= 1 && progressionChallenges[(int)ChallengeID.GnuRushForm].currentProgress >= 1)
        {
            return true;
        }
        else
        {
            return false;
        }
    }
}

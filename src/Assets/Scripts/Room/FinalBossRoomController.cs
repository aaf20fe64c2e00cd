/*
 * Runs a two-phase final boss fight on top of BossRoomController, spawning and tracking only
 * bosses[currBoss]. Killing phase one swaps the scenery, activates the second boss, advances
 * currBoss and replays the intro cutscene, optionally after a dialog. Killing phase two picks an
 * ending dialog by game mode and progress. OnDialogFinished sends the phase-change dialog or any
 * ending dialog to its next step, and EndGame fades out and finishes the run.
 */
using Dorradex.Managers;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FinalBossRoomController : BossRoomController
{
    [SerializeField]
    protected Transform extraCutsceneWaypoint;
    [SerializeField]
    protected GameObject[] scenarios;

    [Header("DIALOGS")]
    [SerializeField]
    private DialogSO changePhaseDialog;
    [SerializeField]
    private DialogSO endDialog;
    [SerializeField]
    private DialogSO endRepeatDialog;
    [SerializeField]
    private DialogSO virusStrainCompletedDialog;
    [SerializeField]
    private DialogSO apexRushCompletedDialog;

    protected override void Start()
    {
        base.Start();

        eventBus.Subscribe<OnDialogFinished>(OnDialogFinished);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        eventBus.Unsubscribe<OnDialogFinished>(OnDialogFinished);
    }

    protected override void InitBosses()
    {
        bosses[currBoss].Init();
    }

    protected override void EndSpawnBosses()
    {
        bosses[currBoss].EndSpawn();
    }

    protected override void EndBossBattleCutscene()
    {
        // Unlike the base class, no rewards drop here; the next step depends on which phase just
        // ended.
        eventBus.Publish(new OnBossBattleFinished(bosses[currBoss]));

        RunManager.Instance.GetLevelCamera().ResetCameraOffset();

        if (isBoss)
        {
            StartCoroutine(AppController.Instance.GetSoundtrackManager().StopAllSongs(1));
        }
        else
        {
            AppController.Instance.GetSoundtrackManager().SwitchTracks(1);
        }

        if (currBoss == 0)
        {
            StartCoroutine(FirstPhaseKill());
        }
        else
        {
            StartCoroutine(EndDialog());
        }
    }

    private IEnumerator FirstPhaseKill()
    {
        eventBus.Publish(new OnCutsceneStarted());

        scenarios[0].SetActive(false);
        scenarios[1].SetActive(true);

        bosses[1].gameObject.SetActive(true);

        RunManager.Instance.GetEffectManager().PlayFeedbackByName("FinalBossKill");

        yield return new WaitForSeconds(.7f);

        // Advancing before the cutscene restarts makes InitBosses, EndSpawnBosses and
        // UpdateBossBar act on the second boss.
        currBoss++;
        bosses[0].DisableEntity();

        // The replayed intro cutscene then moves the camera to the second-phase waypoint.
        cutsceneWaypoint = extraCutsceneWaypoint;

        // The phase-change dialog plays only while narrative 13 is unshown and the mode is not
        // Boss Rush; when it ends, OnDialogFinished starts the cutscene.
        if (!AppController.Instance.GetProgressionManager().IsNarrativeShown(13) && AppController.Instance.GetGameMode() != GameMode.BossRush)
        {
            RunManager.Instance.GetUIManager().GetDialogUI().StartDialog(changePhaseDialog);
        }
        else
        {
            StartCoroutine(StartBossBattleCutscene());
        }
    }

    private IEnumerator EndDialog()
    {
        RunManager.Instance.GetEffectManager().PlayFeedbackByName("FinalBossKill");

        yield return new WaitForSeconds(.7f);

        // In Story mode, the strain-completed dialog plays at virus strain level 5 until narrative
        // 16 is shown. Otherwise game stage One gets the first ending dialog and later stages get
        // the repeat dialog. Boss Rush unlocks a skin and shows its dialog until narrative 19 is
        // shown, and after that ends at once. Other game modes stop here.
        if (AppController.Instance.GetGameMode() == GameMode.Story)
        {
            if (AppController.Instance.GetSelectedVirusStrainLvl() == 5 && !AppController.Instance.GetProgressionManager().IsNarrativeShown(16))
            {
                RunManager.Instance.GetUIManager().GetDialogUI().StartDialog(virusStrainCompletedDialog);
            }
            else if (AppController.Instance.GetProgressionManager().GetGameStage() == GameStage.One)
            {
                RunManager.Instance.GetUIManager().GetDialogUI().StartDialog(endDialog);
            }
            else
            {
                RunManager.Instance.GetUIManager().GetDialogUI().StartDialog(endRepeatDialog);
            }
        }
        else if (AppController.Instance.GetGameMode() == GameMode.BossRush)
        {
            if (!AppController.Instance.GetProgressionManager().IsNarrativeShown(19))
            {
                AppController.Instance.GetProgressionManager().UnlockCharacterSkin(CharacterType.Slasher, 2);

                RunManager.Instance.GetUIManager().GetDialogUI().StartDialog(apexRushCompletedDialog);
            }
            else
            {
                StartCoroutine(EndGame());
            }
        }
    }

    private IEnumerator EndGame()
    {
        eventBus.Publish(new OnCutsceneStarted());

        AppController.Instance.GetProgressionManager().IncreaseRunResearchPoints(roomType);

        yield return new WaitForSeconds(1.5f);

        AppController.Instance.FadeToBlack(1, 0f);
        yield return new WaitForSeconds(1);

        eventBus.Publish(new OnCutsceneFinished("Game"));

        // Reached 2.5 s after EndGame starts: 1.5 s before the fade and 1 s for it.
        RunManager.Instance.FinishRun(false, null, 3f);
    }

    protected override void UpdateBossBar()
    {
        // Reads health from the active phase's boss rather than from bosses[0].
        RunManager.Instance.GetUIManager().GetHudUI().UpdateBossHealthBar(bosses[currBoss].GetCurrentHealth(), bosses[currBoss].GetMaxHealth());
    }

    private void OnDialogFinished(OnDialogFinished eventData)
    {
        if (eventData.Dialog == changePhaseDialog)
        {
            StartCoroutine(StartBossBattleCutscene());
        }
        else if (eventData.Dialog == endDialog || eventData.Dialog == endRepeatDialog || eventData.Dialog == virusStrainCompletedDialog || eventData.Dialog == apexRushCompletedDialog)
        {
            StartCoroutine(EndGame());
        }
    }
}

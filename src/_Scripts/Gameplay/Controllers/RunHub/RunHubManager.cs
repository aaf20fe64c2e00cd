/*
 * Sets up the run hub from progression at Start. In the prologue only the training world is shown.
 * With three completed worlds, every world is marked done and the final world opens. Otherwise
 * completed worlds are marked and the rest are enabled. The hub robot is shown until challenge 1
 * is unlocked. A first-time dialog starts on player spawn.
 */
using System.Collections.Generic;
using UnityEngine;
using Dorradex.Managers;

public class RunHubManager : MonoBehaviour {
    IEventBus eventBus;

    [Header("WORLDS")]
    [SerializeField] List<WorldCapsule> worlds;
    [SerializeField] GameObject finalWorld;
    [SerializeField] GameObject trainingWorld;
    [Header("VIRUS")]
    [SerializeField] List<GameObject> virusSpread;
    [Header("QUESTS")]
    [SerializeField] GameObject hubRobot;
    [Header("DIALOGS")]
    [SerializeField] DialogSO runHubFirstTimeDialog;

    #region UNITY_CALLBACKS
    void Start() {
        eventBus = AppController.Instance.GetEventManager();
        eventBus.Subscribe<OnPlayerSpawn>(OnPlayerSpawn);

        UpdateRunHub();

        var dnaUpgrades = AppController.Instance.GetProgressionManager().GetDnaUpgrades();

        if (!AppController.Instance.GetProgressionManager().GetChallenges().IsUnlocked(1)) {
            hubRobot.SetActive(true);
        }
    }

    private void OnDestroy() {
        eventBus.Unsubscribe<OnPlayerSpawn>(OnPlayerSpawn);
    }
    #endregion

    void UpdateRunHub() {
        GameStage gameStage = AppController.Instance.GetProgressionManager().GetGameStage();
        List<World> completedWorlds = RunManager.Instance.GetWorldsCompletedList();
        int worldsCompleted = RunManager.Instance.GetWorldsCompleted();

        // First time show training
        if (gameStage == GameStage.Prologue) {
            trainingWorld.SetActive(true);
        }
        else if (worldsCompleted == 3) {
            CompleteWorlds();
        }
        else {
            // Completed Worlds
            foreach (World world in completedWorlds) {
                // World values are used as list indexes, and any value past the end of the list is
                // skipped.
                if ((int)world < worlds.Count) {
                    worlds[(int)world].SetAsCompleted();
                }
            }

            // Any world have missions?
            for (int i = 0; i < worlds.Count; i++) {
                if (!worlds[i].IsCompleted()) {
                    worlds[i].EnableWorld();
                }
            }
        }

        // Virus spread
        for (int i = 0; i < virusSpread.Count; i++) {
            // Only the entry whose index equals the completed count is shown. For example, with
            // two worlds completed, only virusSpread[2] is active.
            if (i == RunManager.Instance.GetWorldsCompleted()) {
                virusSpread[i].SetActive(true);
            }
            else {
                virusSpread[i].SetActive(false);
            }
        }
    }

    void CompleteWorlds() {
        for (int i = 0; i < worlds.Count; i++) {
            worlds[i].SetAsCompleted();
        }

        // Virus spread
        for (int i = 0; i < worlds.Count; i++) {
            // Only the entry at worlds.Count - 1 is shown. virusSpread must have at least as many
            // entries as worlds.
            if(i == worlds.Count - 1) {
                virusSpread[i].SetActive(true);
            }
            else {
                virusSpread[i].SetActive(false);
            }
        }

        finalWorld.SetActive(true);
    }

    void OnPlayerSpawn(OnPlayerSpawn eventData) {
        if (!AppController.Instance.GetProgressionManager().IsNarrativeShown(4)) {
            // The dialog starts on every spawn until narrative 4 is marked as shown.
            RunManager.Instance.GetUIManager().GetDialogUI().StartDialog(runHubFirstTimeDialog);
        }
    }
}

/*
 * Hub menu for starting a run. When enabled it resets the virus strain level, shows the main panel
 * and locks or unlocks the mode and strain buttons from progression. Its public methods set the
 * game mode and load the run scene. Back closes an open sub-panel before deferring to the base
 * screen, and disabling re-enables the hub interactive object.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using UnityEngine.InputSystem;
using Dorradex.Managers;
using Localization;


public class EnterRunUIController : UIMainScreen
{
    [SerializeField]
    private UIScreen mainScreen;
    [SerializeField]
    private UIScreen virusStrainScreen;
    [SerializeField]
    private UIScreen leaderboards;
    [SerializeField]
    private HubRunStart interactableObject;

    [Header("MAIN SCREEN")]
    [SerializeField]
    private UnlockableButton surivalBt;
    [SerializeField]
    private UnlockableButton standardBt;
    [SerializeField]
    private UnlockableButton virusBt;
    [SerializeField]
    private UnlockableButton bossRushBt;

    [Header("VIRUS STRAINS")]
    [SerializeField]
    private List<UnlockableButton> strainLevelsBt;

    private ProgressionManager progressionManager;

    protected override void OnScreenEnabled()
    {
        base.OnScreenEnabled();

        progressionManager = AppController.Instance.GetProgressionManager();

        // Reset to 0 on every open, so a strain above 0 applies only when chosen through
        // SetVirusStrainLvl.
        AppController.Instance.SetVirusStrainLvl(0);

        mainScreen.EnableScreen();
        virusStrainScreen.DisableScreen();
        leaderboards.DisableScreen();

        surivalBt.SetUnlocked(progressionManager.IsNarrativeShown(17));
        bossRushBt.SetUnlocked(progressionManager.IsNarrativeShown(18));

        // Only locking happens here: outside stage Two the virus button is locked, in stage Two
        // its state is left unchanged.
        if (progressionManager.GetGameStage() != GameStage.Two) {
            virusBt.SetUnlocked(false);
        }

        // Strain buttons unlock up to the stored level: with level 2, buttons 0 and 1 are unlocked
        // and the rest locked.
        for (int i = 0; i < strainLevelsBt.Count; i++) {
            if (i < progressionManager.GetVirusStrainLvl())
                strainLevelsBt[i].SetUnlocked(true);
            else
                strainLevelsBt[i].SetUnlocked(false);
        }
    }

    public void OpenVirusStrainScreen()
    {
        mainScreen.DisableScreen(0);
        virusStrainScreen.EnableScreen();
    }

    public void OpenLeaderboardScreen()
    {
        mainScreen.DisableScreen(0);
        leaderboards.EnableScreen();
    }

    public void SetVirusStrainLvl(int lvl)
    {
        // The chosen strain is stored before InitRun, which starts the run in Standard mode.
        AppController.Instance.SetVirusStrainLvl(lvl);

        InitRun();
    }

    public void InitRun()
    {
        // Each start method switches to the None input map before setting the mode and loading the
        // run scene.
        AppController.Instance.GetInputManager().SwitchInputMap("None");
        AppController.Instance.SetGameMode(GameMode.Standard);
        AppController.Instance.Load(Scene.Run);
    }

    public void InitSurivialChamber()
    {
        AppController.Instance.GetInputManager().SwitchInputMap("None");
        AppController.Instance.SetGameMode(GameMode.Survival);
        AppController.Instance.Load(Scene.Run);
    }

    public void InitBossRush()
    {
        AppController.Instance.GetInputManager().SwitchInputMap("None");
        AppController.Instance.SetGameMode(GameMode.BossRush);
        AppController.Instance.Load(Scene.Run);
    }

    public override void Back()
    {
        // Open sub-panels return to the main panel first; only from the main panel does Back reach
        // the base behaviour.
        if (virusStrainScreen.IsActive()) {
            virusStrainScreen.DisableScreen(0);
            mainScreen.EnableScreen();
            return;
        }

        if (leaderboards.IsActive()) {
            leaderboards.DisableScreen(0);
            mainScreen.EnableScreen();
            return;
        }

        base.Back();
    }

    protected override void OnScreenDisabled()
    {
        base.OnScreenDisabled();
        // Leaving the menu makes the hub object that opened it interactive again.
        interactableObject.EnableInteractiveObject();
    }
}

/*
 * Main menu screen: Play loads cutscenes when the game stage is Zero, otherwise the hub; Credits
 * hands off to the credits sequence.
 */
using System.Collections.Generic;
using Dorradex.Managers;
using UnityEngine;

public class StartMenu : UIScreen
{
    [SerializeField] private Credits credits;
    [SerializeField] private List<GameObject> screenButtons;

    private void Start()
    {
        EnableScreen();
    }

    public void PlayButton()
    {
        DisableScreen();
        bool newGame = AppController.Instance.GetProgressionManager().GetGameStage() == GameStage.Zero;
        AppController.Instance.Load(newGame ? Scene.Cutscenes : Scene.Hub, false);
    }

    public void CreditsButton()
    {
        DisableScreen();
        credits.StartCredits();
    }

    public void OpenScreen(UIScreenType screen)
    {
        // Casts the enum to an index, so screenButtons needs one entry per UIScreenType; Credits
        // picks element 0.
        firstElement = screenButtons[(int)screen];
        EnableScreen();
    }
}

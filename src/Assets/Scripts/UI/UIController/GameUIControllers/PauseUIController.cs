/*
 * Runs the in-game pause menu: a header of tabs over four sub-screens (general, DNA board, virus
 * strain, settings), plus exit and surrender confirmation pop-ups. EnablePauseScreen opens the
 * menu, subscribes the left and right menu actions for tab cycling, switches to the menu cursor
 * and publishes OnGamePaused. DisablePauseScreen reverses those steps. currentScreenType and
 * currentScreen track the visible tab, and every tab change goes through ChangePauseScreen so that
 * the header highlight stays in step. While the DNA board reports a skill selection, closing the
 * menu, switching tabs and cycling tabs are all blocked.
 */
using Dorradex.Managers;
using Localization;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class PauseUIController : UIMainScreen
{
    /// <summary>
    /// Starts at the enum's default value. Because ChangePauseScreen returns early when asked for
    /// that same value, a request for it does nothing until the type changes.
    /// </summary>
    private PauseScreen currentScreenType;
    /// <summary>
    /// Set to generalScreen in Start, so the first tab change has a screen to hide.
    /// </summary>
    private UIScreen currentScreen;

    [SerializeField] private UIScreen header;
    [SerializeField] private UIScreen generalScreen;
    [SerializeField] private UIScreen dnaBoardScreen;
    [SerializeField] private UIScreen virusStrainScreen;
    [SerializeField] private UIScreen settingsScreen;
    [SerializeField] private UIScreen exitConfirmationScreen;
    [SerializeField] private UIScreen surrenderConfirmationScreen;
    [SerializeField] private GameObject[] controllerIcons;

    [SerializeField] private Button generalButton;
    [SerializeField] private Button dnaButton;
    [SerializeField] private Button virusButton;
    [SerializeField] private Button optionsButton;

    [SerializeField] private Image generalImage;
    [SerializeField] private Image dnaImage;
    [SerializeField] private Image virusImage;
    [SerializeField] private Image optionsImage;

    [Header("GENERAL")]
    [SerializeField] private TextMeshProUGUI cellsText;
    [SerializeField] private TextMeshProUGUI dnaText;
    [SerializeField] private GameObject generalFirstElement;
    [SerializeField] private CharacterDataUI characterDataUI;
    [SerializeField] private CanvasGroup lockedMessage;
    [SerializeField] private List<CanvasGroup> proficiencyPanels;
    [SerializeField] private List<LocalizeTM> proficiencyTexts;
    [SerializeField] private AudioEntity audioEntity;
    [SerializeField] private GameObject exitSaveTooltip;

    /// <summary>
    /// Computed once in Start, when the selected strain level is nonzero. It hides the virus tab
    /// and makes tab cycling skip it.
    /// </summary>
    private bool virusStrainAvailable;

    private void Start()
    {
        CharacterType type = RunManager.Instance.GetActivePlayer().GetCharacterType();

        characterDataUI.SetDataBasedOnCharacter(type);

        currentScreen = generalScreen;

        virusStrainAvailable = AppController.Instance.GetSelectedVirusStrainLvl() != 0;

        if (!virusStrainAvailable)
        {
            virusButton.gameObject.SetActive(false);
        }

        // At level 0 the locked message and panels keep their scene state. Otherwise up to four
        // panels are revealed, and the cap of 4 also bounds the indexes into both lists. For a
        // type whose int value is 2 at level 3, the keys are proficiencyUpgrade_14, _15 and _16.
        int level = AppController.Instance.GetProgressionManager().GetProficiencyLvl(type);

        if(level != 0)
        {
            lockedMessage.alpha = 0;

            for (int i = 0; i < level && i < 4; i++)
            {
                proficiencyPanels[i].alpha = 1;
                proficiencyTexts[i].SetLocalizationKey("proficiencyUpgrade_" + ((int)type*7 + i).ToString());
            }
        }
    }

    protected override void OnDestroy()
    {
        // When AppController.Instance is null, the input handlers are left subscribed and nothing
        // is removed.
        if(AppController.Instance == null) { return; }

        // Removes the same handlers that EnablePauseScreen adds, so the menu actions do not call
        // back into a destroyed object.
        input.GetInputMap("Menu").FindAction("PrimaryRight").performed -= ChangeToRightMenu;
        input.GetInputMap("Menu").FindAction("PrimaryLeft").performed -= ChangeToLeftMenu;
    }

    public void EnablePauseScreen(PauseScreen screen, float duration = 0.3f, bool interactable = true)
    {
        // The call is ignored if the player has no health left, if the menu is already open or if
        // a fade is running.
        if(RunManager.Instance.GetActivePlayer().GetCurrentHealth() <= 0 || screenEnabled || fading)
        {
            return;
        }

        EnableScreen(duration, interactable);

        audioEntity.Play("pause");

        // These handlers are removed again in DisablePauseScreen and OnDestroy.
        input.GetInputMap("Menu").FindAction("PrimaryRight").performed += ChangeToRightMenu;
        input.GetInputMap("Menu").FindAction("PrimaryLeft").performed += ChangeToLeftMenu;

        input.ChangeToMenuCursor();

        controllerIcons[0].SetActive(input.UsingController());
        controllerIcons[1].SetActive(input.UsingController());

        UpdateCurrencies();

        // UpdateCurrencies runs before the requested tab is shown, so the general tab shows
        // current cells and run DNA.
        ChangePauseScreen(screen);
        eventBus.Publish(new OnGamePaused());
    }

    public void DisablePauseScreen(float duration = 0.3f)
    {
        if (RunManager.Instance.GetDnaBoardManager().IsSelectinAnySkill())
        {
            return;
        }

        // If a confirmation pop-up is up, the back action only closes it and the menu stays open.
        // A second call is then needed to unpause.
        if (exitConfirmationScreen.IsActiveAndInteractable() || surrenderConfirmationScreen.IsActiveAndInteractable())
        {
            CloseConfirmationPopUp();
            return;
        }

        DisableScreen(duration);

        audioEntity.Play("unPause");

        controllerIcons[0].SetActive(false);
        controllerIcons[1].SetActive(false);

        input.ChangeToGameCursor();
        input.GetInputMap("Menu").FindAction("PrimaryRight").performed -= ChangeToRightMenu;
        input.GetInputMap("Menu").FindAction("PrimaryLeft").performed -= ChangeToLeftMenu;
        eventBus.Publish(new OnGameUnpaused());
    }

    /// <summary>
    /// The override is empty, so the cancel input does nothing on this screen.
    /// </summary>
    protected override void Cancel(InputAction.CallbackContext obj)
    {
    }

    public void ChangePauseScreen(PauseScreen newScreen)
    {
        if (currentScreenType == newScreen)
        {
            return;
        }

        currentScreenType = newScreen;
        // The old screen is hidden before the new one is enabled. Both fades last 0.1 seconds.
        currentScreen.DisableScreen(0.1f);
        
        switch (newScreen)
        {
            case PauseScreen.General:
                generalScreen.EnableScreen(0.1f);
                currentScreen = generalScreen;
                break;
            case PauseScreen.DnaBoard:
                dnaBoardScreen.EnableScreen(0.1f);
                currentScreen = dnaBoardScreen;
                break;
            case PauseScreen.Settings:
                settingsScreen.EnableScreen(0.1f);
                currentScreen = settingsScreen;
                break;
            case PauseScreen.VirusStrain:
                virusStrainScreen.EnableScreen(0.1f);
                currentScreen = virusStrainScreen;
                break;
        }

        // The highlight is refreshed only after a real change, so it always matches the stored
        // type.
        UpdateHeaderButtons();
    }

    private void UpdateHeaderButtons()
    {
        // All tabs are reset to opaque white first. Then only the active tab is dimmed to alpha
        // 0.4, which marks it as selected.
        generalImage.color = Color.white;
        dnaImage.color = Color.white;
        optionsImage.color = Color.white;
        virusImage.color = Color.white;

        switch (currentScreenType)
        {
            case PauseScreen.General:
                generalImage.color = new Color(1f, 1f, 1f, 0.4f);
                break;
            case PauseScreen.DnaBoard:
                dnaImage.color = new Color(1f, 1f, 1f, 0.4f);
                break;
            case PauseScreen.Settings:
                optionsImage.color = new Color(1, 1, 1, 0.4f);
                break;
            case PauseScreen.VirusStrain:
                virusImage.color = new Color(1, 1, 1, 0.4f);
                break;
        }
    }

    public void UpdateCurrencies()
    {
        ProgressionManager progManager = AppController.Instance.GetProgressionManager();

        int runDnaAmount = progManager.GetRunDNA();
        int cellsAmt = progManager.GetCells();

        cellsText.text = $"<mspace=0.65em>" + IStringExtension.MergeStrings("00000", cellsAmt.ToString(), "FFFFFF");

        dnaText.text = $"<mspace=0.65em>" + IStringExtension.MergeStrings("00000", runDnaAmount.ToString(), "FFFFFF");
    }

    /// <summary>
    /// Takes an int so that UI buttons can call it. The int is cast straight to PauseScreen.
    /// </summary>
    public void ChangeScreenButton(int screenId)
    {
        if (RunManager.Instance.GetDnaBoardManager().IsSelectinAnySkill())
        {
            return;
        }

        ChangePauseScreen((PauseScreen)screenId);
    }

    public void CloseConfirmationPopUp()
    {
        // Both pop-ups are hidden, because the caller does not say which one is open.
        exitConfirmationScreen.DisableScreen(0.1f);
        surrenderConfirmationScreen.DisableScreen(0.1f);
        
        // With a controller the header stays non-interactive, which matches the controller branch
        // of OnInputChanged. Only mouse users get it back.
        if (!input.UsingController())
        {
            header.EnableInteraction(false);
        }

        currentScreen.EnableInteraction();
    }

    public void OpenExitConfirmationPopUp()
    {
        header.DisableInteraction();
        currentScreen.DisableInteraction();

        exitConfirmationScreen.EnableScreen(0.1f);
        // The save tooltip shows only in Standard mode.
        exitSaveTooltip.SetActive(AppController.Instance.GetGameMode() == GameMode.Standard);
    }

    public void OpenSurrenderConfirmationPopUp()
    {
        header.DisableInteraction();
        currentScreen.DisableInteraction();

        surrenderConfirmationScreen.EnableScreen(0.1f);
    }

    public void ContinueButton()
    {
        DisablePauseScreen();
    }

    public void AbandonButton()
    {
        // DisablePauseScreen returns early while a confirmation pop-up is active and interactable,
        // so the pop-up is closed before the menu is unpaused.
        CloseConfirmationPopUp();

        DisablePauseScreen();

        // A training world returns to the Logo scene. Any other world kills the player, which ends
        // the run. In both cases the run save data is reset afterwards.
        if (!AppController.Instance.IsTrainingWorld())
        {
            RunManager.Instance.GetActivePlayer().ForceKillPlayer();
        }
        else
        {
            AppController.Instance.Load(Scene.Logo);
        }

        AppController.Instance.GetProgressionManager().ResetRunSaveData();
    }

    public void ExitButton()
    {
        Application.Quit();
    }

    /// <summary>
    /// The tab order to the right is General, DnaBoard, VirusStrain (only if available), then
    /// Settings. Settings is the right end and does nothing more.
    /// </summary>
    private void ChangeToRightMenu(InputAction.CallbackContext obj)
    {
        if (RunManager.Instance.GetDnaBoardManager().IsSelectinAnySkill())
        {
            return;
        }

        // Only the performed phase switches tabs, so one press moves exactly one tab.
        if (!obj.performed)
        {
            return;
        }

        switch (currentScreenType)
        {
            case PauseScreen.Settings:
                break;
            case PauseScreen.General:
                ChangePauseScreen(PauseScreen.DnaBoard);
                break;
            case PauseScreen.DnaBoard:
                if (virusStrainAvailable)
                {
                    ChangePauseScreen(PauseScreen.VirusStrain);
                }
                else
                {
                   ChangePauseScreen(PauseScreen.Settings);
                }
                break;
            case PauseScreen.VirusStrain:
                ChangePauseScreen(PauseScreen.Settings);
                break;
        }
    }

    /// <summary>
    /// This is the mirror of ChangeToRightMenu. General is the left end, and Settings steps back to
    /// VirusStrain or, when that tab is unavailable, to DnaBoard.
    /// </summary>
    private void ChangeToLeftMenu(InputAction.CallbackContext obj)
    {
        if (RunManager.Instance.GetDnaBoardManager().IsSelectinAnySkill())
        {
            return;
        }

        if (!obj.performed)
        {
            return;
        }

        switch (currentScreenType)
        {
            case PauseScreen.General:
                break;
            case PauseScreen.DnaBoard:
                ChangePauseScreen(PauseScreen.General);
                break;
            case PauseScreen.Settings:
                if (virusStrainAvailable)
                {
                    ChangePauseScreen(PauseScreen.VirusStrain);
                }
                else
                {
                    ChangePauseScreen(PauseScreen.DnaBoard);
                }
                break;
            case PauseScreen.VirusStrain:
                ChangePauseScreen(PauseScreen.DnaBoard);
                break;

        }
    }

    protected override void OnInputChanged(OnInputChanged eventData)
    {
        base.OnInputChanged(eventData);

        // The base class always handles the device change. The menu-specific adjustments apply
        // only while this screen is active and interactable.
        if(!IsActiveAndInteractable())
        {
            return;
        }

        // With a controller, the header is locked, the bumper icons are shown and raycast blocking
        // is turned off, except on the DNA board. With a mouse, the header is re-enabled, the
        // icons are hidden and raycasts are blocked.
        if (eventData.IsController())
        {
            header.DisableInteraction();
            controllerIcons[0].SetActive(true);
            controllerIcons[1].SetActive(true);

            if (currentScreenType != PauseScreen.DnaBoard)
            {
                RunManager.Instance.GetUIManager().ForceBlockRaycast(false);
            }
        }
        else
        {
            header.EnableInteraction(false);
            controllerIcons[0].SetActive(false);
            controllerIcons[1].SetActive(false);
            RunManager.Instance.GetUIManager().ForceBlockRaycast(true);
        }
    }

    /// <summary>
    /// This maps only General, DnaBoard and Settings to their screens. Every other value,
    /// VirusStrain included, returns null.
    /// </summary>
    public UIScreen GetScreen(PauseScreen screen)
    {
        switch(screen)
        {
            case PauseScreen.General:
                return generalScreen;
            case PauseScreen.DnaBoard:
                return dnaBoardScreen;
            case PauseScreen.Settings:
                return settingsScreen;
            default:
                return null;
        }
    }

    public PauseScreen GetCurrentScreen()
    {
        return currentScreenType;
    }
}

/*
 * Drives the hub's character selection screen: it tracks the chosen character and skin, shows that
 * character's name and data, and switches between abilities, proficiency and locked panels by
 * setting CanvasGroup alphas. Start reads the scene's current character and skin from the app
 * controller. Enabling the screen shows the abilities tab, subscribes the left, right and
 * skin-switch actions, and marks the character screen as current in the hub UI manager. Disabling
 * applies the selection to the hub player, re-enables the selector interactable and unsubscribes
 * the same actions. Locked characters can be browsed but not selected, and their proficiency tab
 * does not open.
 */
using Dorradex;
using Dorradex.Managers;
using Localization;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class HubUICharacterSelection : UIMainScreen
{
    /// <summary>
    /// Current choice; Start overwrites it with the scene's character, and OnScreenDisabled applies
    /// it to the hub player.
    /// </summary>
    private CharacterType selectedCharacter = CharacterType.Gunslinger;

    private int selectedSkin = 0;

    //References
    private AppController app;

    private ProgressionManager progressionManager;

    /// <summary>
    /// Skin index used while cycling; SwitchSkin advances it and copies it into selectedSkin.
    /// </summary>
    private int skinCount;

    //Bools
    private bool inCharSelectionScreen = false;

    [SerializeField]
    private HubPlayer hubPlayer;

    [SerializeField]
    private HubCharacterSelectorInteractable characterSelectorInteractable;

    [SerializeField]
    private CharacterDataUI characterData;

    [SerializeField]
    private GameObject skinToolTip;

    [Header("SCREENS")]
    [SerializeField]
    private CanvasGroup abilitiesScreen;

    [SerializeField]
    private CanvasGroup proficiencyScreen;

    [SerializeField]
    private CanvasGroup lockedScreen;

    [SerializeField]
    private CanvasGroup lockedProficiency;

    [SerializeField]
    private GameObject buttons;

    [SerializeField]
    private Image abilityImage;

    [SerializeField]
    private Image proficiencyImage;

    [Header("TEXTS")]
    [SerializeField]
    private LocalizeTM lockedCharText;

    [Header("UI REFERENCES")]
    [SerializeField]
    private LocalizeTM nameText;

    //PRFICIENCY
    [Header("PROFICIENCY")]
    [SerializeField]
    private TextMeshProUGUI proficencyLevel;

    [SerializeField]
    private List<ProficencyUpgrade> proficencyUpgrades;

    /// <summary>
    /// One proficiency row with separate content for its unlocked and locked states;
    /// InitializeProficiencyData shows exactly one of the two.
    /// </summary>
    [System.Serializable]
    private struct ProficencyUpgrade
    {
        public CanvasGroup unlockedContent;
        public LocalizeTM upgradeText;
        public CanvasGroup lockedContent;
        public LocalizeTM lockedText;
    }

    //INPUT
    [Header("CONTROLLER")]
    [SerializeField]
    private GameObject leftKey;

    [SerializeField]
    private GameObject rightKey;

    private void Start()
    {
        app = AppController.Instance;
        progressionManager = app.GetProgressionManager();

        selectedCharacter = AppController.Instance.GetSceneCharacter();
        selectedSkin = AppController.Instance.GetSceneCharacterSkin();
    }

    protected override void OnScreenEnabled()
    {
        base.OnScreenEnabled();

        // Every panel is hidden and then only abilities is shown, so the screen always opens on
        // the abilities tab.
        lockedProficiency.alpha = lockedScreen.alpha = proficiencyScreen.alpha = 0;
        abilitiesScreen.alpha = 1;

        abilityImage.color = new Color(1, 1, 1, 0.4f);
        proficiencyImage.color = Color.white;

        ShowCharacterSelectionMessage(selectedCharacter);

        DisplaySkinToolTip(true);

        HubManager.Instance.GetHubUIManager().ChangeCurrentHubScreen(HubScreen.Character);

        hubPlayer.ResetCharacterPosition();

        input.GetInputMap("Menu").FindAction("PrimaryLeft").performed += OpenAbilitiesAction;
        input.GetInputMap("Menu").FindAction("PrimaryRight").performed += OpenProficiencyAction;
        input.GetInputMap("Menu").FindAction("ShowTable").performed += SwitchSkinAction;

        leftKey.SetActive(input.UsingController());
        rightKey.SetActive(input.UsingController());
    }

    protected override void OnScreenDisabled()
    {
        base.OnScreenDisabled();

        HubManager.Instance.GetHubUIManager().ChangeCurrentHubScreen(HubScreen.None);

        // Commits the chosen character and skin to the hub player through the overload without the
        // locked flag.
        hubPlayer.SelectCharacterAndSkin(selectedCharacter, selectedSkin);

        inCharSelectionScreen = false;
        characterSelectorInteractable.EnableInteractiveObject();

        input.GetInputMap("Menu").FindAction("PrimaryLeft").performed -= OpenAbilitiesAction;
        input.GetInputMap("Menu").FindAction("PrimaryRight").performed -= OpenProficiencyAction;
        input.GetInputMap("Menu").FindAction("ShowTable").performed -= SwitchSkinAction;
    }

    /// <summary>
    /// The empty override makes the cancel action do nothing on this screen instead of running the
    /// base class's cancel handling.
    /// </summary>
    protected override void Cancel(InputAction.CallbackContext obj)
    {
        //nothing
    }

    protected override void OnInputChanged(OnInputChanged eventData)
    {
        base.OnInputChanged(eventData);

        leftKey.SetActive(input.UsingController());
        rightKey.SetActive(input.UsingController());
    }

    public void ShowCharacterSelectionMessage(CharacterType charToSelect)
    {
        inCharSelectionScreen = true;
        selectedCharacter = charToSelect;
        SetDataBasedOnCharacter(selectedCharacter);
        // With a controller, focus moves to the first element so navigation has a starting point;
        // mouse input gets no forced selection.
        if (app.GetInputManager().UsingController())
            app.GetInputManager().GetEventSystem().SetSelectedGameObject(firstElement);
    }

    public void SelectCharacter()
    {
        // Locked characters can be viewed but not picked; for them this call does nothing.
        if (progressionManager.IsCharacterUnlocked(selectedCharacter))
        {
            DisableScreen();
            HubManager.Instance.SelectCharacter();
        }
    }

    public void ChangeCharacter(int characterId, int skin = 0)
    {
        // Choosing the character already shown skips the reset, so its current skin is kept. A new
        // character resets the skin index to the given skin and tells the hub player whether it is
        // locked. In both cases the abilities tab is reopened.
        if ((int)selectedCharacter != characterId)
        {
            selectedCharacter = (CharacterType)characterId;
            skinCount = skin;
            selectedSkin = skin;
            hubPlayer.SelectCharacterAndSkin(selectedCharacter, selectedSkin, !progressionManager.IsCharacterUnlocked(selectedCharacter));
            SetDataBasedOnCharacter(selectedCharacter);
        }

        OpenAbilities();
    }

    private void DisplaySkinToolTip(bool state)
    {
        if (state && progressionManager.HasAnySkinUnlocked(selectedCharacter))
        {
            skinToolTip.SetActive(true);
        }
        else
        {
            skinToolTip.SetActive(false);
        }
    }

    private void SwitchSkinAction(InputAction.CallbackContext obj)
    {
        // Skin cycling is ignored when the progression manager reports no unlocked skin for this
        // character.
        if (obj.performed && progressionManager.HasAnySkinUnlocked(selectedCharacter))
            SwitchSkin();
    }

    //SKINS
    private void SwitchSkin()
    {
        // Steps to the next skin index and recurses past locked skins, wrapping to 0 after the
        // last index. With 3 skins and skin 1 locked, starting at 0 moves to 1, finds it locked
        // and recurses to 2, and from 2 it wraps to 0. Index 0 is never checked for being
        // unlocked.
        if (skinCount < hubPlayer.GetSkinsAmount(selectedCharacter) - 1)
        {
            skinCount++;
            if (!progressionManager.IsCharacterSkinUnlocked(selectedCharacter, skinCount))
                SwitchSkin();
        }
        else
        {
            skinCount = 0;
        }
        selectedSkin = skinCount;
        hubPlayer.SelectCharacterAndSkin(selectedCharacter, selectedSkin);
    }

    private void SetDataBasedOnCharacter(CharacterType type)
    {
        CharacterData charData = AppController.Instance.GetCharacterData(type);

        characterData.SetDataBasedOnCharacter(type);

        Color32 colorBg = charData.characterColor;
        colorBg.a = 50;

        nameText.SetLocalizationKey(charData.characterName);
        nameText.GetTMP().color = charData.characterColor;
    }

    //ABILITIES/PROFICIENCY
    public bool IsInCharacterSelection()
    {
        return inCharSelectionScreen;
    }

    private void OpenAbilitiesAction(InputAction.CallbackContext obj)
    {
        if (obj.performed)
            OpenAbilities();
    }

    public void OpenAbilities()
    {
        // All four panels are cleared before one is chosen, so a tab switch never leaves two of
        // them visible.
        lockedProficiency.alpha = lockedScreen.alpha = proficiencyScreen.alpha = abilitiesScreen.alpha = 0;

        abilityImage.color = new Color(1, 1, 1, 0.4f);
        proficiencyImage.color = Color.white;

        // Unlocked characters get the abilities panel and the skin tooltip; locked ones get the
        // locked panel with a challenge text instead.
        if (progressionManager.IsCharacterUnlocked(selectedCharacter))
        {
            abilitiesScreen.alpha = 1;
            DisplaySkinToolTip(true);
        }
        else
        {
            lockedScreen.alpha = 1;
            DisplaySkinToolTip(false);

            // Each character maps to its own challenge key. For three of them the <0> placeholder
            // is filled with the value at (n, 0) of GetChallenges(), where n is the number in the
            // key. A character not listed leaves the text as it was.
            switch (selectedCharacter)
            {
                case CharacterType.Gunslinger:
                    lockedCharText.SetLocalizationKey("challenge_0");
                    lockedCharText.ReplaceText("<0>", progressionManager.GetChallenges().GetValue(0, 0).ToString());
                    break;

                case CharacterType.Spark:
                    lockedCharText.SetLocalizationKey("challenge_1");
                    break;

                case CharacterType.Slasher:
                    lockedCharText.SetLocalizationKey("challenge_4");
                    break;

                case CharacterType.Lightfist:
                    lockedCharText.SetLocalizationKey("challenge_2");
                    lockedCharText.ReplaceText("<0>", progressionManager.GetChallenges().GetValue(2, 0).ToString());
                    break;

                case CharacterType.Corrupted:
                    lockedCharText.SetLocalizationKey("challenge_3");
                    lockedCharText.ReplaceText("<0>", progressionManager.GetChallenges().GetValue(3, 0).ToString());
                    break;
            }
        }

        // Buttons show only when the abilities panel ended up visible, which happens only for
        // unlocked characters.
        buttons.SetActive(abilitiesScreen.alpha == 1);
    }

    private void OpenProficiencyAction(InputAction.CallbackContext obj)
    {
        if (obj.performed)
            OpenProficiency();
    }

    public void OpenProficiency()
    {
        // A locked character cannot open proficiency, and the current tab stays as it is.
        if (!progressionManager.IsCharacterUnlocked(selectedCharacter))
            return;

        lockedProficiency.alpha = lockedScreen.alpha = proficiencyScreen.alpha = abilitiesScreen.alpha = 0;

        abilityImage.color = Color.white;
        proficiencyImage.color = new Color(1, 1, 1, 0.4f);

        // Proficiency content appears only at game stage Two; before that the locked-proficiency
        // panel is shown.
        if (AppController.Instance.GetProgressionManager().GetGameStage() == GameStage.Two)
        {
            proficiencyScreen.alpha = 1;
            InitializeProficiencyData();
        }
        else
            lockedProficiency.alpha = 1;
    }

    public void InitializeProficiencyData()
    {
        int lvl = AppController.Instance.GetProgressionManager().GetProficiencyLvl(selectedCharacter);

        proficencyLevel.text = lvl.ToString();

        // Rows below the level are unlocked, the row equal to the level shows the hint for the
        // next level, and higher rows are locked with no text. For lvl 2, rows 0 and 1 are
        // unlocked, row 2 shows level 3, and rows 3 and above are blank locked rows.
        for (int i = 0; i < proficencyUpgrades.Count; i++)
        {
            proficencyUpgrades[i].unlockedContent.alpha = 0;
            proficencyUpgrades[i].lockedContent.alpha = 0;

            if (i + 1 <= lvl)
            {
                proficencyUpgrades[i].unlockedContent.alpha = 1;
                // Keys come in blocks of 7 per character: character value 2 with row 0 gives
                // proficiencyUpgrade_14.
                proficencyUpgrades[i].upgradeText.SetLocalizationKey($"proficiencyUpgrade_{i + (int)selectedCharacter * 7}");
            }
            else
            {
                proficencyUpgrades[i].lockedContent.alpha = 1;
                if (i == lvl)
                {
                    proficencyUpgrades[i].lockedText.gameObject.SetActive(true);
                    proficencyUpgrades[i].lockedText.SetLocalizationKey("charSelectMenu_proficiencyLevel_unlock");
                    proficencyUpgrades[i].lockedText.ReplaceText("<0>", (i + 1).ToString());
                    proficencyUpgrades[i].lockedText.UpdateColor();
                }
                else
                {
                    proficencyUpgrades[i].lockedText.gameObject.SetActive(false);
                }
            }
        }
    }
}

/*
 * Runs a two-tab collector menu that switches between a mutations sub-screen and an evolutions
 * sub-screen, and shows research progress and which evolution panels are unlocked. Enabling the
 * screen opens the mutations tab, fills the research bar and the evolution panels from the
 * progression manager, and hooks the menu map's left and right primary actions to the tab
 * switches. Disabling unhooks those same actions and closes both sub-screens, so the subscribe and
 * unsubscribe pairs must stay in step.
 */
using Dorradex.Managers;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class CollectorMenu : UIMainScreen
{
    [SerializeField]
    private UIScreen mutationsScreen;

    [SerializeField]
    private UIScreen evolutionsScreen;

    [SerializeField]
    private Image mutationsImage;

    [SerializeField]
    private Image evolutionsImage;

    [SerializeField]
    private GameObject leftKey;

    [SerializeField]
    private GameObject rightKey;

    //RESEARCH
    [SerializeField]
    private Image bar;

    [SerializeField]
    private TextMeshProUGUI level;

    [SerializeField]
    private TextMeshProUGUI amount;

    /// <summary>
    /// Entry i is unlocked according to the character whose enum value is i, so this list's order
    /// must match CharacterType's order.
    /// </summary>
    [SerializeField]
    private List<UnlockableButton> evolutionPanels;

    protected override void OnScreenEnabled()
    {
        base.OnScreenEnabled();

        mutationsScreen.EnableScreen();
        InitializeResearchLevel();
        InitializeEvolutions();

        // These handlers are removed in OnScreenDisabled using the same action names, so both
        // places must change together.
        input.GetInputMap("Menu").FindAction("PrimaryLeft").performed += OpenMutationsAction;
        input.GetInputMap("Menu").FindAction("PrimaryRight").performed += OpenEvolutionsAction;

        // The open tab's image is dimmed to 0.4 alpha and the other is drawn full white;
        // OpenMutation and OpenEvolution follow the same rule.
        mutationsImage.color = new Color(1, 1, 1, 0.4f);
        evolutionsImage.color = Color.white;

        // Key hint icons only show while a controller is the active input; OnInputChanged
        // refreshes them when the device changes.
        leftKey.SetActive(input.UsingController());
        rightKey.SetActive(input.UsingController());
    }

    protected override void OnScreenDisabled()
    {
        base.OnScreenDisabled();

        input.GetInputMap("Menu").FindAction("PrimaryLeft").performed -= OpenMutationsAction;
        input.GetInputMap("Menu").FindAction("PrimaryRight").performed -= OpenEvolutionsAction;

        mutationsScreen.DisableScreen();
        evolutionsScreen.DisableScreen();
    }

    protected override void OnInputChanged(OnInputChanged eventData)
    {
        base.OnInputChanged(eventData);

        leftKey.SetActive(input.UsingController());
        rightKey.SetActive(input.UsingController());
    }

    private void InitializeResearchLevel()
    {
        ProgressionManager progressionManager = AppController.Instance.GetProgressionManager();

        // At max level there is no next threshold, so the bar is shown full with an empty count
        // instead of computing a ratio.
        if (!progressionManager.IsResearchMaxLevel())
        {
            int currentPoints = progressionManager.GetResearchPointsReferentToLevel();
            int totalPoints = progressionManager.GetNextLevelResearchPoints();

            // Both sides are cast to float so this is not integer division; for example 30 of 120
            // points gives a fill of 0.25 and the text 30/120.
            bar.fillAmount = ((float)currentPoints) / ((float)totalPoints);

            level.text = progressionManager.GetResearchLevelString();
            amount.text = $"{currentPoints}/{totalPoints}";
        }
        else
        {
            level.text = "MAX";
            bar.fillAmount = 1f;
            amount.text = "";
        }
    }

    private void InitializeEvolutions()
    {
        ProgressionManager progressionManager = AppController.Instance.GetProgressionManager();

        for (int i = 0; i < evolutionPanels.Count; i++)
        {
            // The loop index is cast to CharacterType, so panel 0 shows the state of the character
            // with enum value 0.
            evolutionPanels[i].SetUnlocked(progressionManager.IsCharacterUnlocked((CharacterType)i));
        }
    }

    private void OpenMutationsAction(InputAction.CallbackContext obj)
    {
        if (obj.performed)
            OpenMutation();
    }

    private void OpenEvolutionsAction(InputAction.CallbackContext obj)
    {
        if (obj.performed)
            OpenEvolution();
    }

    public void OpenMutation()
    {
        // The other sub-screen is disabled first so only one tab's content is active at a time.
        evolutionsScreen.DisableScreen();
        mutationsScreen.EnableScreen();
        mutationsImage.color = new Color(1, 1, 1, 0.4f);
        evolutionsImage.color = Color.white;
    }

    public void OpenEvolution()
    {
        mutationsScreen.DisableScreen();
        evolutionsScreen.EnableScreen();
        evolutionsImage.color = new Color(1, 1, 1, 0.4f);
        mutationsImage.color = Color.white;
    }
}

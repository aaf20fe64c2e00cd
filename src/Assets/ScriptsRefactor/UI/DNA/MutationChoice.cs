/*
 * A selectable card in the mutation choice screen, working in one of two modes.
 * InitializeMutationChoice fills icon, frame colour, localized name and description and tier from
 * a SkillChoice; InitializeAttribute clears the choice and finds the parent controller if none was
 * set. Both end in Enable, which shows the card and binds its button to Select, and Select reports
 * back to the controller according to the mode. Desinitialize clears the choice, unbinds the
 * button and hides the card.
 */
using Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MutationChoice : MonoBehaviour
{
    private MutationSelectUIController controller;
    private SkillChoice choice;

    [SerializeField] private MutationFamily attributeFamily;
    [SerializeField] private Button button;
    [SerializeField] private Image icon;
    [SerializeField] private Image frame;
    [SerializeField] private LocalizeTM nameText;
    [SerializeField] private LocalizeTM descText;
    [SerializeField] private TextMeshProUGUI tierText;

    public void InitializeMutationChoice(MutationSelectUIController controller, SkillChoice choice)
    {
        this.controller = controller;
        this.choice = choice;

        SkillObject skillObject = choice.skillObject;
        icon.sprite = skillObject.skillSO.icon;
        frame.color = skillObject.skillSO.GetSkillColor();
        skillObject.SetNameToLocalizedText(nameText);
        skillObject.SetDescLocalizedText(descText);
        // Tier 0 shows an empty label; any other tier prints its number.
        tierText.text = skillObject.tier != 0 ? skillObject.tier.ToString() : "";

        Enable();
    }

    /// <summary>
    /// Attribute mode: a null choice is what makes Select send the attribute family instead of a
    /// skill.
    /// </summary>
    public void InitializeAttribute()
    {
        choice = null;
        // Keeps a controller set by an earlier InitializeMutationChoice; otherwise looks it up
        // among the parents.
        if (controller == null)
            controller = GetComponentInParent<MutationSelectUIController>();

        Enable();
    }

    public GameObject ReturnActiveButton()
    {
        return button.gameObject;
    }

    public void Desinitialize()
    {
        choice = null;
        button.onClick.RemoveAllListeners();
        gameObject.SetActive(false);
    }

    private void Enable()
    {
        gameObject.SetActive(true);
        // Listeners are cleared before adding, so repeated initialization still fires Select once
        // per click.
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(Select);
    }

    private void Select()
    {
        // Mode is decided at click time: a non-null choice sends its skill and placement,
        // otherwise the attribute family is sent as its int value.
        if (choice != null)
            controller.SelectChoice(choice.skillObject, choice.placementOption);
        else
            controller.SelecAttribute((int)attributeFamily);
    }
}

/*
 * Shows a detail pop-up for a DNA skill slot, driven by two events. SkillDetailsPopUp subscribes
 * to OnSkillSlotSelected and OnSkillSlotUnselected on the app event bus in Start and unsubscribes
 * in OnDestroy. A selection fills the icon, name, description, tier and altered-state info from
 * the SkillObject, then starts ShowPanel, which waits before showing the pop-up beside the slot's
 * screen point. An unselection stops that wait and hides the pop-up.
 */
using Dorradex.Managers;
using Localization;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Carries the skill to describe and the screen point its pop-up is placed next to.
/// </summary>
public class OnSkillSlotSelected : Dorradex.Managers.Event
{
    public SkillObject SkillObject;
    public Vector3 Position;

    public OnSkillSlotSelected(SkillObject skillObject, Vector3 position)
    {
        SkillObject = skillObject;
        Position = position;
    }
}
/// <summary>
/// Carries no data; receiving it is the signal to hide the pop-up.
/// </summary>
public class OnSkillSlotUnselected : Dorradex.Managers.Event
{
    public OnSkillSlotUnselected()
    {

    }
}

public class SkillDetailsPopUp : MonoBehaviour
{
    //components
    private RectTransform rectTransform;
    /// <summary>
    /// Slot position from the last selection, read by ShowPanel only after its delay.
    /// </summary>
    private Vector3 position;
    private CanvasGroup canvasGroup;
    private IEventBus eventBus;

    [SerializeField] private AlteredStateLibrary alteredStateLibrary;
    [SerializeField] private Canvas mainCanvas;
    [SerializeField] private Image icon;
    [SerializeField] private LocalizeTM nameText;
    [SerializeField] private LocalizeTM descText;
    [SerializeField] private LocalizeTM tierText;
    [SerializeField] private GameObject alteredStateInfoPanel;
    [SerializeField] private Image frame;
    [SerializeField] private Image background;
    [SerializeField] private Image alteredStateIcon;
    [SerializeField] private LocalizeTM alteredStateText;
    [SerializeField] private GameObject tierPanel;
    [SerializeField] private LocalizeTM tierEffectText;
    [SerializeField] private LocalizeTM tierLevelText;

    // Start is called before the first frame update
    void Start()
    {
        canvasGroup = GetComponent<CanvasGroup>();
        rectTransform = GetComponent<RectTransform>();
        eventBus = AppController.Instance.GetEventManager();
        eventBus.Subscribe<OnSkillSlotSelected>(this.OnSkillSlotSelected);
        eventBus.Subscribe<OnSkillSlotUnselected>(this.OnSkillSlotUnselected);
    }

    private void OnDestroy()
    {
        eventBus.Unsubscribe<OnSkillSlotSelected>(this.OnSkillSlotSelected);
        eventBus.Unsubscribe<OnSkillSlotUnselected>(this.OnSkillSlotUnselected);
    }

    void ShowSkillInformation(SkillObject skillObject, Vector3 position)
    {
        this.position = position;

        icon.sprite = skillObject.skillSO.icon;
        skillObject.SetNameToLocalizedText(nameText);
        skillObject.SetDescLocalizedText(descText);

        nameText.GetTMP().color = skillObject.skillSO.GetSkillColor();

        // Tier 0 blanks the tier label and hides the tier panel. Tier 1 shows only the label. Tier
        // 2 and above also show the tier panel with its effect text.
        if(skillObject.tier != 0)
        {
            tierText.SetLocalizationKey("pauseMenu_dna_tier");
            // The number is appended to the text produced for the key, e.g. tier 3 adds " 3".
            tierText.GetTMP().text += " " + skillObject.tier.ToString();

            if (skillObject.tier > 1)
            {
                tierPanel.SetActive(true);

                skillObject.SetTierEffectToLocalizedText(tierEffectText);

                tierLevelText.SetLocalizationKey("pauseMenu_dna_tier");
                tierLevelText.GetTMP().text += " " + skillObject.tier.ToString();
            }
            else
            {
                tierPanel.SetActive(false);
            }
        }
        else
        {
            tierText.SetLocalizationKey("");
            tierText.GetTMP().text = "";

            tierPanel.SetActive(false);
        }

        // The info panel is only switched on here; a skill with Effect.None leaves it as
        // HideSkillInformation last set it.
        if (skillObject.alteredState != Effect.None)
        {
            //frame and background
            alteredStateInfoPanel.SetActive(true);

            AlteredStateData alteredStateData = alteredStateLibrary.GetData(skillObject.alteredState);

            alteredStateIcon.sprite = alteredStateData.icon;
            alteredStateText.SetLocalizationKey(alteredStateData.nameKey);

            alteredStateIcon.color = alteredStateData.color;
            alteredStateText.GetTMP().color = alteredStateData.color;
            frame.color = alteredStateData.color;

            // The background takes the state's colour but keeps its own alpha, so its set
            // transparency survives.
            Color backgroundColor = alteredStateData.color;
            backgroundColor.a = background.color.a;
            background.color = backgroundColor;
        }

        StartCoroutine(ShowPanel());
    }

    private IEnumerator ShowPanel()
    {
        // WaitForSecondsRealtime ignores Time.timeScale, so the delay still runs while the game is
        // paused.
        yield return new WaitForSecondsRealtime(0.2f);

        // Left of screen centre, the pop-up goes 50 px right of the point, otherwise its width
        // times scaleFactor plus 50 to the left. Below centre it rises by its scaled height plus
        // 50, otherwise it drops 50. For example, with scaleFactor 1, a 1920-wide screen and a
        // 300-wide pop-up, x = 1500 gives 1500 - 350 = 1150.
        canvasGroup.alpha = 1f;

        //update to new position
        float scale = mainCanvas.scaleFactor;

        //calculate horizontal position
        float offsetX = position.x < Screen.width * 0.5f ? 50 : -rectTransform.sizeDelta.x * scale - 50;

        //calculate vertical position
        float offsetY = position.y < Screen.height * 0.5f ? rectTransform.sizeDelta.y * scale + 50 : -50;

        //set position to position of slot + offset
        transform.position = new Vector2(position.x + offsetX, position.y + offsetY);
    }

    void HideSkillInformation()
    {
        // Stops a ShowPanel that is still waiting; otherwise it would make the pop-up visible
        // after the hide.
        StopAllCoroutines();

        canvasGroup.alpha = 0f;

        alteredStateInfoPanel.SetActive(false);
    }

    private void OnSkillSlotSelected(OnSkillSlotSelected eventData)
    {
        ShowSkillInformation(eventData.SkillObject, eventData.Position);
    }

    private void OnSkillSlotUnselected(OnSkillSlotUnselected eventData)
    {
        HideSkillInformation();
    }
}

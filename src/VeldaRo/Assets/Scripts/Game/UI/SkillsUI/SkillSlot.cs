/*
 * Draws one skill in the skills bar, either as a dim, non-interactive blank or with a skill's
 * icon, colour, tier frame and altered-state marker. InitializeSkillSlot must run before the info
 * and animation methods, because it caches the Animator and the event bus they use. Hovering with
 * a mouse, or selecting with a controller, publishes slot-selected or slot-unselected events
 * carrying the skill and the slot's position. A cached input flag, kept current by OnInputChanged,
 * decides which of those two routes is live.
 */
using Dorradex.Managers;
using Localization;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SkillSlot : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{
    #region PRIVATE FIELDS

    private SkillObject skillObject;
    private IEventBus eventBus;
    private Animator anim;
    /// <summary>
    /// Decides whether the pointer callbacks or the selection callbacks show info. It is set from
    /// the input manager on initialization and again on each input change.
    /// </summary>
    private bool usingController = false;

    [SerializeField] private CanvasGroup canvasGroup;

    [SerializeField] private Image skillIcon;
    [SerializeField] private Image frame;
    [SerializeField] private Image background;
    [SerializeField] private GameObject tierFrame;
    [SerializeField] private TextMeshProUGUI tierText;

    [SerializeField] private GameObject statusFrame;
    [SerializeField] private List<Image> statusImages;

    [SerializeField] private AudioEntity audioEntity;
    /// <summary>
    /// Indexed by tier minus one; index 0 also serves blank and tier-0 slots.
    /// </summary>
    [SerializeField] private List<Sprite> tierFrames;

    #endregion

    #region PUBLIC METHODS

    public void InitializeBlankSlot()
    {
        skillObject = null;
        // Blank slots are faded to 15% and stop taking clicks or selection, so pointer and select
        // events don't reach them.
        canvasGroup.alpha = 0.15f;
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;
        skillIcon.enabled = false;

        frame.sprite = tierFrames[0];

        frame.color = Color.white;
        // Keeps the background's own alpha so only the tint changes; skill slots below do the
        // same.
        background.color = new Color(1, 1, 1, background.color.a);

        tierFrame.SetActive(false);
        statusFrame.SetActive(false);
    }

    public void InitializeSkillSlot(SkillObject skillObject)
    {
        this.skillObject = skillObject;

        anim = GetComponent<Animator>();

        eventBus = AppController.Instance.GetEventManager();
        // The subscription happens only here, so OnDestroy unsubscribes only when eventBus was set
        // by this method.
        eventBus.Subscribe<OnInputChanged>(OnInputChanged);

        usingController = AppController.Instance.GetInputManager().UsingController();

        canvasGroup.alpha = 1;
        canvasGroup.interactable = true;
        canvasGroup.blocksRaycasts = true;
        skillIcon.enabled = true;
        skillIcon.sprite = skillObject.skillSO.icon;

        Color skillcolor = skillObject.skillSO.GetSkillColor();

        frame.color = skillcolor;
        background.color = new Color(skillcolor.r, skillcolor.g, skillcolor.b, background.color.a);

        // Tier 1 or above shows the tier number and picks tierFrames[tier - 1], so tier 3 uses
        // index 2. Tier 0 uses the first frame.
        if (skillObject.tier != 0)
        {
            tierFrame.SetActive(true);
            tierText.text = skillObject.tier.ToString();

            frame.sprite = tierFrames[skillObject.tier - 1];
        }
        else
        {
            frame.sprite = tierFrames[0];
        }

        DisplayAlteredState();
    }

    private void OnDestroy()
    {
        if (eventBus != null)
        {
            eventBus.Unsubscribe<OnInputChanged>(OnInputChanged);
        }
    }

    private void DisplayAlteredState()
    {
        if (skillObject.alteredState == Effect.None)
        {
            statusFrame.SetActive(false);
            return;
        }

        statusFrame.SetActive(true);

        // All markers are cleared first, so a changed state never leaves the previous marker
        // visible. An effect without a case below shows the frame with no marker.
        foreach (Image image in statusImages)
        {
            image.enabled = false;
        }

        switch (skillObject.alteredState)
        {
            case Effect.Purify:
                statusImages[0].enabled = true;
                break;

            case Effect.Weakness:
                statusImages[1].enabled = true;
                break;

            case Effect.Volatile:
                statusImages[2].enabled = true;
                break;

            case Effect.Freeze:
                statusImages[3].enabled = true;
                break;
        }

    }

    public void UpdateAlteredState()
    {
        DisplayAlteredState();
    }

    /// <summary>
    /// Uses the same tier-to-frame mapping as initialization but without the tier-0 branch, so it
    /// expects tier 1 or above.
    /// </summary>
    public void UpdateTier()
    {
        tierText.text = skillObject.tier.ToString();
        frame.sprite = tierFrames[skillObject.tier - 1];
    }

    public void DisplayInfo()
    {
        // A blank slot has no skill and no cached event bus, so nothing is published.
        if (skillObject == null) { return; }
        eventBus.Publish(new OnSkillSlotSelected(skillObject, transform.position));
    }

    public void HideInfo()
    {
        if (skillObject == null) { return; }
        eventBus.Publish(new OnSkillSlotUnselected());
    }

    #endregion

    // This method is from the IPointerEnterHandler interface
    public void OnPointerEnter(PointerEventData eventData)
    {
        // Mouse hover counts only when no controller is in use, while OnSelect covers the
        // controller case. This way each input type has exactly one route to the info.
        if (!usingController)
        {
            DisplayInfo();
        }
    }

    // This method is from the IPointerExitHandler interface
    public void OnPointerExit(PointerEventData eventData)
    {
        if (!usingController)
        {
            HideInfo();
        }
    }

    // This method is from the ISelectHandler interface
    public void OnSelect(BaseEventData eventData)
    {
        if (usingController)
        {
            DisplayInfo();
        }
    }

    // This method is from the IDeselectHandler interface
    public void OnDeselect(BaseEventData eventData)
    {
        if (usingController)
        {
            HideInfo();
        }
    }

    #region EVENT HANDLER

    private void OnInputChanged(OnInputChanged eventData)
    {
        usingController = (eventData.NewInputType == InputType.Controller);
    }
    #endregion

    public void PlayPlaceAnimation()
    {
        // No sound or animation plays while the pause UI's canvas group alpha is 0.
        if (RunManager.Instance.GetUIManager().GetPauseUI().GetCanvasGroup().alpha == 0) { return; }
        audioEntity.Play("placeSkill");
        // Layer -1 and normalized time 0 restart the Place state from its beginning even if it is
        // already playing. The upgrade animation below reuses this state with a different sound.
        anim.Play("Place", -1, 0);
    }

    public void PlayUpgradeAnimation()
    {
        audioEntity.Play("upgradeSkill");
        anim.Play("Place", -1, 0);
    }

    public SkillObject GetSkillObject() { return skillObject; }
}

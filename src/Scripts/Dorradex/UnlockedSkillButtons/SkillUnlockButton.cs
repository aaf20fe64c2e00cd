/*
 * Skill slot button that shows its skill's icon or a locked placeholder, and opens the manager's
 * pop-up about that skill. With mouse input the pop-up follows pointer enter and exit; with a
 * controller it follows selection. The OnInputChanged subscription keeps that mode current. The
 * manager supplies the placeholder sprite and builds the pop-up from the getters here.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Dorradex.Managers;

public class SkillUnlockButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{
    private IEventBus eventBus;

    [SerializeField]
    private SkillSO skillSO;

    /// <summary>
    /// Marks a locked skill whose pop-up shows the text for challengeId along with its current
    /// progress.
    /// </summary>
    [SerializeField]
    private bool unlockedByChallenge;
    [SerializeField]
    private int challengeId;

    private CanvasGroup canvasGroup;
    private bool unlocked;

    private UnlockSkillButtonsManager unlockButtonMenu;

    private bool usingController;

    [SerializeField]
    private Image icon;

    [SerializeField]
    private GameObject newIcon;

    private void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();
        eventBus = AppController.Instance.GetEventManager();
        eventBus.Subscribe<OnInputChanged>(OnInputChanged);
        // Read once here so the mode is right before the first input-change event.
        usingController = AppController.Instance.GetInputManager().UsingController();
    }

    public void OnDestroy()
    {
        if(eventBus != null)
            eventBus.Unsubscribe<OnInputChanged>(OnInputChanged);
    }

    public void InitializeUnlockButton(UnlockSkillButtonsManager unlockButtonMenu)
    {
        this.unlockButtonMenu = unlockButtonMenu;
        // A slot with no skill is dimmed, hides its icon and takes no clicks or raycasts.
        if(skillSO == null)
        {
            icon.gameObject.SetActive(false);
            canvasGroup.alpha = 0.2f;
            canvasGroup.interactable = false;
            canvasGroup.blocksRaycasts = false;
            return;
        }
        // Unlock state is re-read each time the manager initialises the buttons, so it follows
        // progression between openings.
        unlocked = AppController.Instance.GetProgressionManager().IsSkillUnlocked(skillSO.type, skillSO.id);
        if (unlocked)
        {
            icon.sprite = skillSO.icon;
            canvasGroup.alpha = 1f;
        }
        else
        {
            icon.sprite = unlockButtonMenu.GetNotUnlockedSprite();
            canvasGroup.alpha = 0.3f;
        }
    }

    public void ShowUnlockPopUp()
    {
        unlockButtonMenu.EnablePopUp(this);
        // The new marker is hidden once the pop-up has been requested.
        newIcon.SetActive(false);
    }

    public void HideUnlockPopUp()
    {
        unlockButtonMenu.DisablePopUp();
    }
    
    /// <summary>
    /// Pointer events are ignored with a controller and selection events are ignored with a mouse,
    /// so the two input paths never both drive the pop-up.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        if(!usingController)
            ShowUnlockPopUp();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if(!usingController)
            HideUnlockPopUp();
    }

    public void OnSelect(BaseEventData eventData)
    {
        if(usingController)
            ShowUnlockPopUp();
    }

    public void OnDeselect(BaseEventData eventData)
    {
        if(usingController)
            HideUnlockPopUp();
    }

    private void OnInputChanged(OnInputChanged eventData)
    {
        usingController = eventData.NewInputType == InputType.Controller;
    }


    public SkillSO GetSkillData()
    {
        return skillSO;
    }

    public Vector3 GetPosition()
    {
        return transform.position;
    }

    public bool IsUnlocked()
    {
        return unlocked;
    }

    public bool IsUnlockedByChallenge()
    {
        return unlockedByChallenge;
    }

    public int GetChallengeId()
    {
        return challengeId;
    }

    public int GetChallengeValue()
    {
        return AppController.Instance.GetProgressionManager().GetChallenges().GetValue(challengeId, 0);
    }

}

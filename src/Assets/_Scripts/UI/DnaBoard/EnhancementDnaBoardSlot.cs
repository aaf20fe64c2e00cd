/*
 * Board slot that shows one enhancement's icon and its info pop-up, on hover with a mouse or on
 * selection with a controller. InitializeSlot subscribes to input changes, records the current
 * input mode and disables the button. CreateEnhancement later fills the slot and enables it. The
 * button's interactable flag therefore doubles as "holds an enhancement", so empty slots never
 * show a pop-up. OnInputChanged keeps usingController current, so only the pointer handlers or
 * only the select handlers act at any time.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Dorradex.Managers;

public class EnhancementDnaBoardSlot : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{
    [SerializeField] private EnhancementsUIManager enhancementsUIManager;
    [SerializeField] private Button button;
    [SerializeField] private Image icon;

    private IEventBus eventBus;
    private EnhancementItem enhancement;
    private bool usingController;

    public void InitializeSlot()
    {
        eventBus = AppController.Instance.GetEventManager();
        eventBus.Subscribe<OnInputChanged>(OnInputChanged);

        usingController = AppController.Instance.GetInputManager().UsingController();
        button.interactable = false;
    }

    public void CreateEnhancement(EnhancementItem enhancement)
    {
        this.enhancement = enhancement;
        button.interactable = true;
        icon.sprite = enhancement.icon;
        icon.color = Color.white;
    }

    private void OnDestroy()
    {
        // Relies on InitializeSlot having set eventBus.
        eventBus.Unsubscribe<OnInputChanged>(OnInputChanged);
    }

    // EVENTS

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (usingController == false && button.interactable)
        {
            enhancementsUIManager.ShowInfoPopUp(enhancement);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (usingController == false && button.interactable)
        {
            enhancementsUIManager.HideInfoPopUp();
        }
    }

    public void OnSelect(BaseEventData eventData)
    {
        if (usingController && button.interactable)
        {
            enhancementsUIManager.ShowInfoPopUp(enhancement);
        }
    }

    public void OnDeselect(BaseEventData eventData)
    {
        if (usingController && button.interactable)
        {
            enhancementsUIManager.HideInfoPopUp();
        }
    }

    private void OnInputChanged(OnInputChanged eventData)
    {
        // Any input type other than Controller counts as pointer input.
        usingController = eventData.NewInputType == InputType.Controller ? true : false;
    }
}

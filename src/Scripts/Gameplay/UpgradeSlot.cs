/*
 * One slot in the hub upgrades shop, showing whether its upgrade is locked, buyable, unlocked and
 * activated. InitializeUpgradeSlot must be called before use: it stores the shop controller and
 * ProgressionManager, takes the activation group matching type for non-permanent slots, reads
 * unlock and equip state and counts an equipped slot against its group. A slot whose prerequisite
 * is not owned yet listens for purchases and becomes buyable when the required slot's upgrade is
 * bought. Mouse hover drives selection when no controller is in use and UI select/deselect when
 * one is, following OnInputChanged. Activate toggles equipping within the group's slot limit.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Dorradex.Managers;

public class UpgradeSlot : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{
    private IEventBus eventBus;

    [SerializeField]
    int id;
    [SerializeField]
    bool isPermanent;
    /// <summary>
    /// Index into the groups list passed to InitializeUpgradeSlot; only read for non-permanent
    /// slots.
    /// </summary>
    [SerializeField]
    private int type = -1;
    /// <summary>
    /// Prerequisite slot; null means the upgrade is buyable from the start.
    /// </summary>
    [SerializeField]
    UpgradeSlot requiredSlot;
    [SerializeField]
    CanvasGroup canvasGroup;
    [SerializeField]
    CanvasGroup selectionFrame;
    [SerializeField]
    UnityEngine.UI.Image activeImage;
    [SerializeField]
    UnityEngine.UI.Image lockedImage;
    [SerializeField]
    UnityEngine.UI.Image icon;

    HubUpgradesShopUI upgradeUiController;
    ProgressionManager pManager;
    /// <summary>
    /// Taken from groups[type]; its usedSlots and maxSlots bound how many slots can be active.
    /// </summary>
    ActivatedUpgradesGroup group;
    SoundtrackManager soundManager;
    Button button;

    bool unlocked;
    bool activated;
    /// <summary>
    /// True when the prerequisite is owned or absent; UnlockSlot sets it back to false once the
    /// upgrade is owned.
    /// </summary>
    bool availableToBuy;
    bool usingController;

    private void Awake()
    {
        AppController appController = AppController.Instance;
        eventBus = appController.GetEventManager();
        soundManager = appController.GetSoundtrackManager();
        usingController = appController.GetInputManager().UsingController();
        button = GetComponent<Button>();

        eventBus.Subscribe<OnInputChanged>(OnInputChanged);
    }

    public void InitializeUpgradeSlot(HubUpgradesShopUI upgradeUiController, ProgressionManager pManager, System.Collections.Generic.List<ActivatedUpgradesGroup> groups)
    {
        // Read again here since the input type may have changed after Awake.
        usingController = AppController.Instance.GetInputManager().UsingController();

        this.upgradeUiController = upgradeUiController;
        this.pManager = pManager;

        //Assing right slot
        if (!isPermanent)
        {
            group = groups[type];
        }

        unlocked = pManager.IsUpgradeUnlocked(id);
        activated = pManager.IsUpgradeEquipped(id);

        // A slot with no prerequisite, or whose prerequisite upgrade is unlocked, can be bought;
        // otherwise it stays false until OnUpgradePurchased.
        if (requiredSlot == null)
        {
            availableToBuy = true;
        }
        else if (pManager.IsUpgradeUnlocked(requiredSlot.GetUpgradeId()))
        {
            availableToBuy = true;
        }

        // Upgrades equipped in the save count against the group so Activate enforces the limit
        // from the start.
        if (activated)
        {
            group.usedSlots++;
        }

        // Only locked slots with a prerequisite need the purchase event; OnDestroy unsubscribes it
        // in every case.
        if (!unlocked && requiredSlot != null)
        {
            eventBus.Subscribe<OnUpgradePurchased>(OnUpgradePurchased);
        }

        UpdateUIAssets();
    }

    public void OnDestroy()
    {
        if (eventBus != null)
        {
            eventBus.Unsubscribe<OnUpgradePurchased>(OnUpgradePurchased);
            eventBus.Unsubscribe<OnInputChanged>(OnInputChanged);
        }
    }

    //Position pointer on slot
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!usingController)
        {
            upgradeUiController.SelectUpgrade(this);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (!usingController)
        {
            upgradeUiController.Deselect();
        }
    }

    public void OnSelect(BaseEventData eventData)
    {
        if (usingController)
        {
            upgradeUiController.SelectUpgrade(this);
        }
    }

    public void OnDeselect(BaseEventData eventData)
    {
        if (usingController)
        {
            upgradeUiController.Deselect();
        }
    }

    //Input changed
    private void OnInputChanged(OnInputChanged eventData)
    {
        usingController = eventData.NewInputType == InputType.Controller;
    }

    //On Upgrade Active
    public void Activate()
    {
        // Locked and permanent slots ignore activation.
        if (unlocked && !isPermanent)
        {
            // For example with maxSlots 3 and usedSlots 3 an inactive slot cannot be activated,
            // while an active one can still be turned off by the next branch.
            if (activated == false && group.usedSlots < group.maxSlots)
            {
                activated = true;
                group.usedSlots++;
                soundManager.PlayUISound("enable");
            }
            else if (activated == true)
            {
                activated = false;
                group.usedSlots--;
                soundManager.PlayUISound("disable");
            }

            // The shop counter and buttons refresh after every attempt, even when the group was
            // full and nothing changed.
            upgradeUiController.UpdateSlotsCounter(type);
            upgradeUiController.UpdatePanelButtons();
            activeImage.enabled = activated;
        }
    }

    public void UnlockSlot()
    {
        // Clearing availableToBuy makes SetUnlockAssets use full alpha and, for non-permanent
        // slots, show the selection frame.
        availableToBuy = false;
        unlocked = true;
        UpdateUIAssets();
    }

    //Event methods
    private void OnUpgradePurchased(OnUpgradePurchased eventData)
    {
        //If this slot is unlocked, the player already has this upgrade
        if (eventData.Id == requiredSlot.GetUpgradeId() && unlocked == false)
        {
            // Only the purchase of the matching prerequisite turns a locked slot buyable.
            availableToBuy = true;
            UpdateUIAssets();
            soundManager.PlayUISound("upgrade");
        }
    }

    //Canvas Changes
    void UpdateUIAssets()
    {
        //All upgrades have the selection frame deactivate by default. Only the buyable upgrades (not unlocked) will have it activated
        selectionFrame.alpha = 0;

        //Slot assets
        if (unlocked || availableToBuy)
        {
            SetUnlockAssets();
        }
        else
        {
            SetLockedAssets();
        }
    }

    void SetUnlockAssets()
    {
        button.interactable = true;
        lockedImage.enabled = false;

        if (availableToBuy && !unlocked)
        {
            // Alpha 0.2 marks an upgrade that can be bought but is not owned yet; owned upgrades
            // show at full alpha.
            canvasGroup.alpha = 0.2f;
        }
        else
        {
            canvasGroup.alpha = 1.0f;
        }
        // Both interactable and blocksRaycasts are set, so pointer events reach the slot again.
        canvasGroup.interactable = canvasGroup.blocksRaycasts = true;

        icon.enabled = true;
        activeImage.enabled = activated;

        // The frame shows only on unlocked, non-permanent slots, which are the ones Activate can
        // toggle.
        if (!isPermanent && unlocked)
        {
            selectionFrame.alpha = 1;
        }
    }

    void SetLockedAssets()
    {
        button.interactable = false;
        lockedImage.enabled = true;
        icon.enabled = false;
        canvasGroup.alpha = 0.2f;
        // With raycasts off, hover events no longer reach a locked slot, so it cannot be selected
        // by pointer.
        canvasGroup.interactable = canvasGroup.blocksRaycasts = false;
    }

    public bool IsUnlocked() { return unlocked; }
    public int GetUpgradeId() { return id; }
    public Sprite GetIcon() { return icon.sprite; }
    public bool IsActivated() { return activated; }
    public bool IsPermanent() { return isPermanent; }
    public bool IsAvailableToBuy() { return availableToBuy; }
    public int GetActivatedUpgradeType()
    {
        return type;
    }
}

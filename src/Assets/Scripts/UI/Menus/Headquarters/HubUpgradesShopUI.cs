/*
 * Runs the hub upgrade shop: it lists upgrade slots, shows the selected upgrade's details, and
 * buys it when a submit or left-click input is held until a fill bar completes. It also toggles
 * hub decoration meshes for bought upgrades. Start initializes each slot with this shop, the
 * progression manager and the shared activated-upgrade groups. SelectUpgrade subscribes the hold
 * handlers, FixedUpdate advances the fill while held, and Purchase spends DNA, publishes
 * OnUpgradePurchased and unlocks the slot. Closing the screen deselects and then sends the ids of
 * every activated slot to the DNA upgrades to equip them.
 */
using Dorradex.Managers;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// Slot limit and usage for one category of activatable upgrades, plus the text that shows them.
/// UpdateSlotsCounter treats a group's position in the list as its type.
/// </summary>
[System.Serializable]
public class ActivatedUpgradesGroup
{
    public int type;
    public int maxSlots;
    public int usedSlots;
    public TextMeshProUGUI counter;
}

public class HubUpgradesShopUI : UIMainScreen
{
    private UpgradeSlot selectedUpgrade;

    /// <summary>
    /// True while the purchase input is held; FixedUpdate fills the bar only while this is set.
    /// </summary>
    private bool holding;

    /// <summary>
    /// Cost of selectedUpgrade, cached in SelectUpgrade. Hold uses it to ignore input the player
    /// can't afford, and Purchase spends it.
    /// </summary>
    private int upgradeCost;

    private ProgressionManager progressionManager;

    [SerializeField]
    private UIScreen buttonsScreen;

    [SerializeField]
    private UIScreen activatedScreen;

    [SerializeField]
    private UIScreen permanentScreen;

    //SERIALIZED FIELDS
    //REFERENCES
    [SerializeField]
    private UpgradesShopInteractable interactableObject;

    //CANVAS GROUPS/SCREENS
    [SerializeField]
    private List<UpgradeSlot> upgrades;

    [SerializeField]
    private List<ActivatedUpgradesGroup> activatedUpgradesGroups;

    [SerializeField]
    private List<GameObject> upgradeMeshes;

    [SerializeField]
    private CanvasGroup panelCanvasGroup;

    [SerializeField]
    private Image upgradeIcon;

    [SerializeField]
    private Localization.LocalizeTM upgradeTitle;

    [SerializeField]
    private Localization.LocalizeTM upgradeDesc;

    [SerializeField]
    private GameObject buyBt;

    [SerializeField]
    private GameObject activateBt;

    [SerializeField]
    private GameObject deactivateBt;

    [SerializeField]
    private TextMeshProUGUI price;

    //HOLDFILL
    [SerializeField]
    private Image holdFill;

    /// <summary>
    /// Seconds of holding needed for a full bar; each step adds deltaTime / FillTime, so a value of
    /// 1 fills the bar in about one second.
    /// </summary>
    private const float FillTime = 1f;

    private void Start()
    {
        progressionManager = AppController.Instance.GetProgressionManager();

        foreach (UpgradeSlot upg in upgrades)
        {
            upg.InitializeUpgradeSlot(this, progressionManager, activatedUpgradesGroups);
        }

        UpdateHubMeshes();
    }

    private void FixedUpdate()
    {
        // Holding an already unlocked upgrade does nothing. A full bar triggers the purchase,
        // which resets holding and the fill.
        if (holding && !selectedUpgrade.IsUnlocked())
        {
            // Inside FixedUpdate, Time.deltaTime gives the fixed timestep, so the fill rate does
            // not depend on frame rate.
            holdFill.fillAmount += Time.deltaTime / FillTime;
            if (holdFill.fillAmount >= 1)
                Purchase();
        }
    }

    protected override void OnScreenEnabled()
    {
        base.OnScreenEnabled();

        // Both category screens are closed before the button screen opens, so the shop always
        // starts at its category buttons.
        activatedScreen.DisableScreen(0);
        permanentScreen.DisableScreen(0);

        // Refreshes slot limits and counters in case upgrade 38 was unlocked since the shop was
        // last open.
        UpdateGroupMaxSlots();

        buttonsScreen.EnableScreen();

        eventBus.Subscribe<OnUpgradeUnlocked>(OnUpgradeUnlocked);

        HubManager.Instance.GetHubUIManager().ChangeCurrentHubScreen(HubScreen.Upgrades);
    }

    protected override void OnScreenDisabled()
    {
        buttonsScreen.DisableScreen(0);

        eventBus.Unsubscribe<OnUpgradeUnlocked>(OnUpgradeUnlocked);

        base.OnScreenDisabled();

        HubManager.Instance.GetHubUIManager().ChangeCurrentHubScreen(HubScreen.None);

        // Deselect also removes the hold handlers, so they do not stay attached after the screen
        // closes.
        Deselect();

        // Every currently activated slot is collected and equipped in one call, so the equipped
        // set matches the toggles made while the shop was open.
        List<int> list = new List<int>();
        foreach (UpgradeSlot upg in upgrades)
        {
            if (upg.IsActivated())
                list.Add(upg.GetUpgradeId());
        }
        progressionManager.GetDnaUpgrades().EquipUpgrades(list);

        interactableObject.EndInteraction();
    }

    /// <summary>
    /// Back first steps from a category screen to the button screen; only from the button screen
    /// does it fall through to the base behavior.
    /// </summary>
    public override void Back()
    {
        if (permanentScreen.IsActive())
        {
            permanentScreen.DisableScreen();
            buttonsScreen.EnableScreen();
        }
        else if (activatedScreen.IsActive())
        {
            activatedScreen.DisableScreen();
            buttonsScreen.EnableScreen();
        }
        else
            base.Back();
    }

    public void SelectUpgrade(UpgradeSlot upgrade)
    {
        selectedUpgrade = upgrade;
        upgradeCost = progressionManager.GetDnaUpgrades().GetUpgradeCost(selectedUpgrade.GetUpgradeId());
        panelCanvasGroup.alpha = 1;

        upgradeIcon.sprite = upgrade.GetIcon();
        upgradeTitle.SetLocalizationKey("upgrade_" + upgrade.GetUpgradeId().ToString() + "_name");
        upgradeDesc.SetLocalizationKey("upgrade_" + upgrade.GetUpgradeId().ToString() + "_desc");
        // Each <i> placeholder in the description is replaced with the upgrade's i-th value, so
        // <0> gets value 0 and <1> gets value 1.
        for (int i = 0; i < progressionManager.GetDnaUpgrades().GetValuesList(upgrade.GetUpgradeId()).Count; i++)
        {
            string tag = "<" + i.ToString() + ">";
            string value = progressionManager.GetDnaUpgrades().GetValue(upgrade.GetUpgradeId(), i).ToString();
            upgradeDesc.ReplaceText(tag, value);
        }

        // Hold handlers are attached only for upgrades that can still be bought. Both performed
        // and canceled are needed so that releasing early resets the bar.
        if (!upgrade.IsUnlocked() && upgrade.IsAvailableToBuy())
        {
            input.GetInputMap("Menu").FindAction("Submit").performed += Hold;
            input.GetInputMap("Menu").FindAction("Submit").canceled += Hold;
            input.GetInputMap("Menu").FindAction("LeftClick").performed += Hold;
            input.GetInputMap("Menu").FindAction("LeftClick").canceled += Hold;
        }

        UpdatePanelButtons();
    }

    public void Deselect()
    {
        selectedUpgrade = null;
        panelCanvasGroup.alpha = 0;
        holding = false;

        holdFill.fillAmount = 0;

        input.GetInputMap("Menu").FindAction("Submit").performed -= Hold;
        input.GetInputMap("Menu").FindAction("Submit").canceled -= Hold;
        input.GetInputMap("Menu").FindAction("LeftClick").performed -= Hold;
        input.GetInputMap("Menu").FindAction("LeftClick").canceled -= Hold;
    }

    public void UpdateSlotsCounter(int type)
    {
        ActivatedUpgradesGroup group = activatedUpgradesGroups[type];

        // A full group colors its used count differently from one with free slots; with 2 of 2
        // used, the first branch is taken.
        if (group.usedSlots == group.maxSlots)
            group.counter.text = $"<color=#00FFD0>{group.usedSlots}"+" / "+ $"{group.maxSlots}";
        else
            group.counter.text = $"<color=#384657>{group.usedSlots}</color>" + " / " + $"{group.maxSlots}";
    }

    private void OnUpgradeUnlocked(OnUpgradeUnlocked eventData)
    {
        // Upgrade 38 raises the slot limit, so its unlock triggers a recount.
        if (eventData.Id == 38)
            UpdateGroupMaxSlots();
    }

    private void Purchase()
    {
        // Holding is cleared first so FixedUpdate does not call Purchase again on the next step.
        holdFill.fillAmount = 0;
        holding = false;
        progressionManager.UseDNA(upgradeCost);
        eventBus.Publish(new OnUpgradePurchased(selectedUpgrade.GetUpgradeId()));
        selectedUpgrade.UnlockSlot();
        UpdatePanelButtons();
        UpdateHubMeshes();
    }

    public void UpdatePanelButtons()
    {
        activateBt.SetActive(false);
        deactivateBt.SetActive(false);
        buyBt.SetActive(false);

        // An unlocked, non-permanent upgrade gets exactly one of activate or deactivate. A locked
        // upgrade that can be bought gets the buy button with its price. Anything else shows no
        // button.
        if (selectedUpgrade.IsUnlocked() && !selectedUpgrade.IsPermanent())
        {
            activateBt.SetActive(!selectedUpgrade.IsActivated());
            deactivateBt.SetActive(selectedUpgrade.IsActivated());
        }
        else if (!selectedUpgrade.IsUnlocked() && selectedUpgrade.IsAvailableToBuy())
        {
            buyBt.SetActive(true);
            price.text = upgradeCost.ToString();
        }
    }

    public void UpdateGroupMaxSlots()
    {
        // All groups share one limit: 3 once upgrade 38 is unlocked, otherwise 2.
        int maxCount = progressionManager.GetDnaUpgrades().IsUnlocked(38) ? 3 : 2;
        for (int i = 0; i < activatedUpgradesGroups.Count; i++)
        {
            activatedUpgradesGroups[i].maxSlots = maxCount;
            UpdateSlotsCounter(i);
        }
    }

    private void Hold(InputAction.CallbackContext obj)
    {
        // When DNA is short, both press and release are ignored, so holding never starts.
        if (progressionManager.GetTotalDNA() < upgradeCost)
            return;

        if (obj.performed)
            holding = true;

        if (obj.canceled)
        {
            holding = false;
            holdFill.fillAmount = 0;
        }
    }

    public void OpenPermanentScreen()
    {
        buttonsScreen.DisableScreen();
        permanentScreen.EnableScreen();
    }

    public void OpenActivatedScreen()
    {
        buttonsScreen.DisableScreen();
        activatedScreen.EnableScreen();
    }

    /// <summary>
    /// Each mesh index is tied to a specific upgrade id, and the ids are not in mesh order, so
    /// reordering upgradeMeshes changes which decoration follows which upgrade.
    /// </summary>
    private void UpdateHubMeshes()
    {
        upgradeMeshes[0].SetActive(progressionManager.GetDnaUpgrades().IsUnlocked(30)); //PAPERWEIGHT
        upgradeMeshes[1].SetActive(progressionManager.GetDnaUpgrades().IsUnlocked(36)); //CHANDELIER
        upgradeMeshes[2].SetActive(progressionManager.GetDnaUpgrades().IsUnlocked(32)); //BOOKS
        upgradeMeshes[3].SetActive(progressionManager.GetDnaUpgrades().IsUnlocked(33)); //TEDDY
        upgradeMeshes[4].SetActive(progressionManager.GetDnaUpgrades().IsUnlocked(31)); //CAGE
        upgradeMeshes[5].SetActive(progressionManager.GetDnaUpgrades().IsUnlocked(35)); //ORB
        upgradeMeshes[6].SetActive(progressionManager.GetDnaUpgrades().IsUnlocked(34)); //FULL TANK
        upgradeMeshes[7].SetActive(progressionManager.GetDnaUpgrades().IsUnlocked(37)); //FIRE
        upgradeMeshes[8].SetActive(progressionManager.GetDnaUpgrades().IsUnlocked(38)); //MAGIC CIRCLE
        upgradeMeshes[9].SetActive(progressionManager.GetDnaUpgrades().IsUnlocked(39)); //ARMOR
        upgradeMeshes[10].SetActive(progressionManager.GetDnaUpgrades().IsUnlocked(41)); //LIGHTS
    }
}

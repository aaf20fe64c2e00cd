/*
 * Runs a shop pedestal that sells one reward, paid in cells or, when healthShop is set, in health.
 * InitShop gets the event bus, prices the item by type from shop data, spawns the reward under
 * itemSpawnRoot with its collider off and enables interaction. A type of None deactivates the
 * pedestal instead. Interact checks payment and calls PurchaseItem, which hands the orb over,
 * clears shopItem and, for dispensers, restocks by calling InitShop again after a short delay.
 * Every OnCellsSpent event refreshes the price tag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using MoreMountains.Feedbacks;
using Dorradex.Managers;

[System.Serializable]
public class Shop : InteractiveObject
{
    #region Variables
    //MISC
    private DnaUpgrades dnaUpgrades;

    //SHOP
    private ShopData shopData;

    private RewardOrb shopItem;
    private int price;
    [Header("SHOP")]
    [SerializeField] private bool additionalShop;
    [SerializeField] private bool dispenser;
    [SerializeField] private bool forceItem;
    [SerializeField] private bool healthShop;

    [SerializeField] private bool displayMutation = true;
    [Header("ITEM")]
    [SerializeField] private Transform itemSpawnRoot;

    [SerializeField] private RewardItemType type;
    [SerializeField] private GameObject healthIcon;
    [SerializeField] private GameObject cellsIcon;


    [SerializeField] private TextMeshPro priceTag;

    //Discount
    [Header("DISCOUNT")]
    [SerializeField] private ParticleSystem discountPS;
    #endregion
    #region Built In Methods

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // eventBus is assigned in InitShop; while it is null, there is nothing to unsubscribe.
        if(eventBus==null) return;
        eventBus.Unsubscribe<OnCellsSpent>(OnCellsSpent);
    }
    #endregion
    #region Class Methods

    public void InitShop(RewardItemType newType)
    {
        eventBus = AppController.Instance.GetEventManager();
        dnaUpgrades = AppController.Instance.GetProgressionManager().GetDnaUpgrades();
        
        if (newType != RewardItemType.None)
        {
            eventBus.Subscribe<OnCellsSpent>(OnCellsSpent);

            type = newType;
            healthIcon.SetActive(healthShop);
            cellsIcon.SetActive(!healthShop);

            shopData = AppController.Instance.GetStatsManager().GetGeneralLibrary().shop;

            switch (newType)
            {
                case RewardItemType.Attribute:
                    // The true flag applies the additional-shop discount to the base cost; the
                    // health-price path below does not pass it.
                    ChangePrice(shopData.attributeCost, true);
                    break;
                case RewardItemType.Health:
                    ChangePrice(shopData.healthCost, true);
                    break;
                default:
                    ChangePrice(shopData.mutationCost, true);
                    break;
            }

            if (healthShop)
            {
                // Health shops replace the cell price: 100 stays for types other than Mutation and
                // Cells. For example, mutationHealthCostPerc 25 with max health 200 gives
                // RoundToInt(0.25 * 200) = 50.
                int newPrice = 100;

                switch (newType)
                {
                    case RewardItemType.Mutation:
                        newPrice = Mathf.RoundToInt((shopData.mutationHealthCostPerc * 0.01f) * RunManager.Instance.GetActivePlayer().GetMaxHealth());
                        break;
                    case RewardItemType.Cells:
                        newPrice = Mathf.RoundToInt((shopData.cellHealthCostPerc * 0.01f) * RunManager.Instance.GetActivePlayer().GetMaxHealth());
                        break;
                            
                }
                // No discount flag is passed here, so health prices are not reduced, although the
                // additional-shop colour and particles still apply.
                ChangePrice(newPrice);
            }

            shopItem = RunManager.Instance.CreateReward(type, itemSpawnRoot.position, displayMutation, World.None);

            // In a health shop the created reward is set to the Special family and then
            // initialized again with that family.
            if (healthShop)
            {
                shopItem.SetMutationFamily(MutationFamily.Special);
                shopItem.InitializeReward(type, true, World.None);
            }

            shopItem.transform.SetParent(itemSpawnRoot);
            shopItem.transform.localPosition = Vector3.zero;
            // The orb's collider is disabled while it sits on the pedestal; buying goes through
            // Interact and PurchaseItem.
            shopItem.GetComponent<Collider>().enabled = false;
            priceTag.gameObject.SetActive(true);
            EnableInteraction();

            eventBus.Publish(new OnShopInitialized(this));
        }
        else
        {
            // None means nothing to sell, so the whole pedestal is deactivated.
            gameObject.SetActive(false);
        }
    }

    public void DeleteItem()
    {
        if (shopItem == null) return;

        // With forceItem the type is kept, so a later InitShop(type) restocks the same kind;
        // otherwise the type becomes None.
        if (!forceItem)
        {
            type = RewardItemType.None;
        }
        
        discountPS.Stop();
        Destroy(shopItem.gameObject);
    }

    public void PurchaseItem()
    {
        // The orb is unparented before PickOrb. Setting shopItem to null afterwards is what
        // IsItemBought reports as bought.
        shopItem.transform.parent = null;
        shopItem.PickOrb();
        shopItem = null;
        priceTag.gameObject.SetActive(false);
        RunManager.Instance.GetUIManager().GetPopUpsUI().SetRewardInfoPopUp(false, RewardItemType.Cells);
        eventBus.Publish(new OnRewardItemBought(this));
        discountPS.Stop();

        if(dispenser)
        {
            StartCoroutine(RestockDispenserShop());
        }
    }

    IEnumerator RestockDispenserShop()
    {
        yield return new WaitForSeconds(.1f);
        // Reuses the stored type; if it became None in the meantime, InitShop deactivates the
        // pedestal.
        InitShop(type);
    }

    #endregion

    #region Interactable Object Methods
    protected override void Interact()
    {        
        // For cell shops, SpendCells decides affordability; base.Interact and the purchase run
        // only when it returns true.
        if (!healthShop)
        {
            if (AppController.Instance.GetProgressionManager().SpendCells(price))
            {
                base.Interact();
                PurchaseItem();      
            }
        }
        else
        {
            PlayerBehaviour player = RunManager.Instance.GetActivePlayer();
            // The comparison is strict: a price equal to current health is refused, so paying
            // never takes health to zero.
            if (player.GetCurrentHealth() > price)
            {
                base.Interact();
                player.LoseHealth(price);
                PurchaseItem();
            }
        }
    }
    #endregion

    private void ChangePrice(int newPrice, bool applyDiscount = false)
    {
        // The price is stored before any discount. Later calls with applyDiscount false, such as
        // from OnCellsSpent, keep the already discounted value.
        price = newPrice;

        priceTag.color = Color.white;
        if (additionalShop)
        {
            discountPS.Play();
            priceTag.color = new Color(1,0.88f,0.22f);

            if (applyDiscount)
            {
                // The cast truncates: a cost of 150 with discountPerc 20 gives (int)(150 * 0.8) =
                // 120, and 99 with 15 gives (int)84.15 = 84.
                price = (int)(price * (1f - shopData.discountPerc * 0.01f));
            }
        }

        // Red marks an unaffordable price; a zero price then overrides that with the free colour.
        if(CheckIfEnoughCells()) priceTag.color = new Color(1, 0, 0.17f, 0.5f);
        if (price == 0) priceTag.color = new Color(0, 1, 0.8f);

        priceTag.text = price.ToString();
        if(healthShop)
        {
            priceTag.text += "hp";
        }
    }

    /// <summary>
    /// Returns true when the player cannot pay: in a health shop when current health is below
    /// price, otherwise when cells are below price.
    /// </summary>
    private bool CheckIfEnoughCells()
    {
        if(healthShop)
        {
            if(RunManager.Instance.GetActivePlayer().GetCurrentHealth() < price)
            {
                return true;
            }
        }
        else
        {
            if (AppController.Instance.GetProgressionManager().GetCells() < price)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Unlike ChangePrice, this does not reset the colour to white or append the hp suffix.
    /// </summary>
    public void IncrementPrice(int priceIncrement)
    {
        price += priceIncrement;
        priceTag.text = price.ToString();
        if (CheckIfEnoughCells()) priceTag.color = new Color(1, 0, 0.17f, 0.5f);
    }

    public float GetPrice()
    {
        return price;
    }

    public bool IsItemBought()
    {
        return shopItem == null;
    }

    public bool IsDispenser()
    {
        return dispenser;
    }


    protected override void SetCanInteract(bool state, bool canChangeCam = true)
    {
        base.SetCanInteract(state, canChangeCam);

        // Becoming interactable shows the reward pop-up, and also the mutation pop-up when the
        // item is a Mutation and displayMutation is set.
        if (state)
        {
            RunManager.Instance.GetUIManager().GetPopUpsUI().SetRewardInfoPopUp(true, type, gameObject, 0f, 7.5f);

            if (type == RewardItemType.Mutation)
            {
                if (displayMutation)
                {
                    RunManager.Instance.GetUIManager().GetPopUpsUI().SetMutationInfoPopUp(true, shopItem.GetSkillObject());
                }
            }
        }
        else
        {
            // Pop-ups are hidden only if this shop is still the closest interactable, so a
            // neighbouring shop's pop-up stays up.
            if (GetComponent<InteractiveObject>() == AppController.Instance.GetInteractionManager().GetClosestInteractable())
            {
                RunManager.Instance.GetUIManager().GetPopUpsUI().SetRewardInfoPopUp(false, RewardItemType.Cells);
                RunManager.Instance.GetUIManager().GetPopUpsUI().SetMutationInfoPopUp(false, null);
            }
        }
    }

    public RewardItemType GetItemType()
    {
        return type;
    }

    public bool HasForceItem()
    {
        return forceItem;
    }

    void OnCellsSpent(OnCellsSpent eventData)
    {
        // Re-applies the current price only to refresh the affordability colour after cells
        // change.
        ChangePrice(price);
    }

    public bool IsHealthShop()
    {
        return healthShop;
    }
}

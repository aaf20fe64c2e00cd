/*
 * Stocks the shops of its owning room with items when that room loads and deletes those items when
 * it unloads. Events for other rooms are ignored. On load it collects the active Shop children of
 * shopRoot, shuffles them and initialises each one in turn. RefreshShops re-rolls only the shops
 * whose item is unsold and that are not dispensers.
 */
using System.Collections.Generic;
using UnityEngine;
using Dorradex.Managers;

public class ShopController : MonoBehaviour {
    IEventBus eventBus;
    List<Shop> shops = new List<Shop>();
    ProgressionManager progression;

    [SerializeField] RoomController rooomOwner;
    
    [SerializeField] GameObject shopRoot;
    [SerializeField] GameObject refreshDevice;
    [SerializeField] GameObject alteredStateTransformer;
    [SerializeField] Shop additionalShop;

    #region UNITY CALLBACKS
    private void Awake() {
        eventBus = AppController.Instance.GetEventManager();
        progression = AppController.Instance.GetProgressionManager();
        eventBus.Subscribe<OnRoomLoaded>(OnRoomLoaded);
        eventBus.Subscribe<OnRoomUnloaded>(OnRoomUnloaded);
    }

    void Start() {
        if (refreshDevice != null) {
            // Each optional device is shown only while its DNA upgrade is unlocked. A device that
            // is not assigned is skipped.
            refreshDevice.SetActive(progression.GetDnaUpgrades().IsUnlocked(34));
        }

        if (alteredStateTransformer != null) {
            alteredStateTransformer.SetActive(progression.GetDnaUpgrades().IsUnlocked(35));
        }
    }
    #endregion

    void OnRoomLoaded(OnRoomLoaded eventData) {
        if (rooomOwner == eventData.Room) {
            // Extra shop
            if(additionalShop != null) {
                // The extra shop needs upgrade 31 unlocked and a roll of 0-99 below the upgrade's
                // value, so a value of 25 gives a 25% chance. This is set before shops are
                // collected and filled.
                additionalShop.gameObject.SetActive(progression.GetDnaUpgrades().IsUnlocked(31) && Random.Range(0, 100) < progression.GetDnaUpgrades().GetValue(31));
            }

            // Shop creation
            Shop[] shopContainer = shopRoot.GetComponentsInChildren<Shop>();
            // The list is replaced on each load. GetComponentsInChildren without includeInactive
            // leaves out inactive children.
            shops = new List<Shop>();

            for (int i = 0; i < shopContainer.Length; i++) {
                shops.Add(shopContainer[i]);
            }

            ShuffleItems(shops);
        }
    }

    /// <summary>
    /// Shuffles the given list in place, then initialises each active shop in the shuffled order. A
    /// shop with a forced item keeps that item's type; every other shop gets a mutation.
    /// </summary>
    public void ShuffleItems(List<Shop> shopsToShuffle) {
        // Shuffle shops
        shopsToShuffle.Shuffle();

        // Get active references
        List<Shop> activeShops = new List<Shop>();

        for (int i = 0; i < shopsToShuffle.Count; i++) {
            if (shopsToShuffle[i].gameObject.activeSelf) {
                RewardItemType itemType;

                if(shopsToShuffle[i].HasForceItem()) {
                    itemType = shopsToShuffle[i].GetItemType();
                }
                else {
                    itemType = RewardItemType.Mutation;
                    activeShops.Add(shopsToShuffle[i]);
                }
                
                shopsToShuffle[i].InitShop(itemType);
            }
        }
    }

    void DeleteShopItems() {
        for(int i = 0; i < shops.Count; i++) {
            shops[i].DeleteItem();
        }
    }

    public void RefreshShops() {
        List<Shop> shopList = new List<Shop>();

        for (int i = 0; i < shops.Count; i++) {
            // Bought items and dispensers stay as they are. Every other shop loses its item and is
            // re-rolled together with the rest.
            if(!shops[i].IsItemBought() && !shops[i].IsDispenser()) {
                shops[i].DeleteItem();
                shopList.Add(shops[i]);
            }
        }

        ShuffleItems(shopList);
    }

    public List<Shop> GetActiveShops() {
        List<Shop> shopsActive = new List<Shop>();

        for (int i = 0; i < shops.Count; i++) {
            // A shop counts as active from its own active flag, whatever the state of its parents.
            if (shops[i].gameObject.activeSelf) {
                shopsActive.Add(shops[i]);
            }
        }

        return shopsActive;
    }



    #region EVENT CALLBACKS
    void OnRoomUnloaded(OnRoomUnloaded eventData) {
        if (rooomOwner == eventData.Room) {
            DeleteShopItems();
        }
    }

    private void OnDestroy() {
        if (eventBus != null) {
            eventBus.Unsubscribe<OnRoomLoaded>(OnRoomLoaded);
            eventBus.Unsubscribe<OnRoomUnloaded>(OnRoomUnloaded);
        }
    }
    #endregion
}

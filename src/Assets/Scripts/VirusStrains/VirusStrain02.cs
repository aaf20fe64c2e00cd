/*
 * When each shop initializes, raises its price by the configured percentage of its current price.
 */
using Dorradex.Managers;
using UnityEngine;

public class VirusStrain02 : VirusStrain
{
    private int priceIncPerc;

    private void Start()
    {
        priceIncPerc = (int)virusData.variables[0];
        eventManager.Subscribe<OnShopInitialized>(OnShopInitialized);
    }

    private void OnDestroy()
    {
        eventManager.Unsubscribe<OnShopInitialized>(OnShopInitialized);
    }

    private void OnShopInitialized(OnShopInitialized eventData)
    {
        // The int cast truncates the increase: a price of 150 at 15% adds 22, not 22.5.
        eventData.Shop.IncrementPrice((int)(eventData.Shop.GetPrice() * priceIncPerc * 0.01f));
    }



}

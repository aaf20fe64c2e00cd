/*
 * Sells a refresh of the owning shop controller. Interacting spends price cells and, on success,
 * asks shopOwner to refresh its shops, plays the pulse effect and repaints the tag. The tag turns
 * red when current cells are below the price.
 */
using UnityEngine;
using TMPro;
using Dorradex.Managers;

[System.Serializable]
public class ShopRefresh : InteractiveObject
{
    [SerializeField] private int price;
    [SerializeField] ShopController shopOwner;

    [SerializeField] private TextMeshPro priceTag;
    [SerializeField] private ParticleSystem pulsePS;

    // Start is called before the first frame update
    protected override void Start()
    {
        base.Start();
        ChangePrice(price);
    }

    protected override void Interact()
    {
        if(AppController.Instance.GetProgressionManager().SpendCells(price))
        {
            shopOwner.RefreshShops();

            pulsePS.Play();
            // Same price again, only to update the colour after the spend.
            ChangePrice(price);
        }
    }

    public void ChangePrice(int newPrice)
    {
        price = newPrice;
        priceTag.text = price.ToString();
        priceTag.color = Color.white;
        if (AppController.Instance.GetProgressionManager().GetCells() < newPrice) priceTag.color = new Color(1, 0, 0.17f, 0.5f);
    }
}

/*
 * Event carrying the shop that has just been initialized.
 */
using Dorradex.Managers;


public class OnShopInitialized : Event
{
    public Shop Shop;

    public OnShopInitialized(Shop shop)
    {
        Shop = shop;
    }
}

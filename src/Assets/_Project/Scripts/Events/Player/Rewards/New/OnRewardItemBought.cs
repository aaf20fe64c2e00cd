/*
 * Event carrying the shop in which a reward item was bought.
 */
using Dorradex.Managers;

public class OnRewardItemBought : Event
{
    public Shop ShopUsed;
    public OnRewardItemBought(Shop shop)
    {
        ShopUsed = shop;
    }
}

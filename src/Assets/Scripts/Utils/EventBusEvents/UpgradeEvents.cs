/*
 * Event published when an upgrade is bought, carrying its id.
 */
using Dorradex.Managers;

public class OnUpgradePurchased : Event
{
    public int Id;

    public OnUpgradePurchased(int id)
    {
        Id = id;
    }
}

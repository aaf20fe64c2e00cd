/*
 * Event carrying the id of an upgrade that was unlocked.
 */
using Dorradex.Managers;

public class OnUpgradeUnlocked : Event
{
    public int Id;

    public OnUpgradeUnlocked(int id)
    {
        Id = id;
    }
}

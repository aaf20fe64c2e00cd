/*
 * Event carrying the type of the reward item that was picked.
 */
using Dorradex.Managers;

public class OnRewardItemPicked : Event
{
    public RewardItemType ItemType;

    public OnRewardItemPicked(RewardItemType itemType)
    {
        ItemType = itemType;
    }
}

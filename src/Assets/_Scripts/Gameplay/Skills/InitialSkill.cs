/*
 * Visible only in the first world of a run, where it hides itself as soon as a mutation reward is
 * picked up. In later worlds it never subscribes, so it stays as it is.
 */
using Dorradex.Managers;
using UnityEngine;

public class InitialSkill : MonoBehaviour
{
    private void Start()
    {
        if (RunManager.Instance.GetWorldsCompleted() != 0)
        {
            return;
        }
        AppController.Instance.GetEventManager().Subscribe<OnRewardItemPicked>(OnRewardItemPicked);
    }
    
    private void OnDestroy()
    {
        // Unsubscribes even when Start skipped the subscription.
        AppController.Instance.GetEventManager().Unsubscribe<OnRewardItemPicked>(OnRewardItemPicked);
    }
    
    private void OnRewardItemPicked(OnRewardItemPicked eventData)
    {
        if (eventData.ItemType != RewardItemType.Mutation)
        {
            return;
        }
        gameObject.SetActive(false);
    }
}

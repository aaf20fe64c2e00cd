/*
 * Shows a floating "+N" label with an icon for a reward or currency pickup. The sprite and tint
 * come from the rewards library entry for the given type, and then the feedback plays. A separate
 * call places the label above a world position.
 */
using Dorradex.Managers;
using MoreMountains.Feedbacks;
using TMPro;
using UnityEngine;

public class RewardQuantityNum : MonoBehaviour
{
    [SerializeField] private RewardsLibrary rewardsLib;
    [SerializeField] private MMFeedbacks feedback;
    [SerializeField] private TextMeshPro quantityText;
    [SerializeField] private SpriteRenderer icon;

    public void DisplayRewardQuantity(int quantity, RewardItemType type)
    {
        RewardData data = rewardsLib.ReturnReward(type);

        icon.sprite = data.icon;
        icon.color = data.color;
        quantityText.text = "+" + quantity.ToString();
        feedback.PlayFeedbacks();
    }

    public void DisplayCurrencyQuantity(int quantity, CurrencyType type)
    {
        CurrencyRewardData data = rewardsLib.ReturnRewardCurrency(type);

        icon.sprite = data.icon;
        icon.color = data.color;
        quantityText.text = "+" + quantity.ToString();
        feedback.PlayFeedbacks();
    }

    public void SetLocation(Vector3 location, float offset)
    {
        // The label is raised by twice the offset plus 1.5 units, so location.y = 0 with offset =
        // 1 gives y = 3.5; x and z are copied unchanged.
        transform.position = new Vector3(location.x, location.y + offset*2 + 1.5f, location.z);
    }

    /// <summary>
    /// The label counts as free while its first child is inactive, which assumes the object has at
    /// least one child.
    /// </summary>
    public bool IsAvailable()
    {
        return !transform.GetChild(0).gameObject.activeSelf;
    }
}

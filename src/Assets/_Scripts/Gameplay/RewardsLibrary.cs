/*
 * Asset listing reward and currency definitions. Each lookup returns the first entry whose type
 * matches, or the type's default value when none does.
 */
using System.Collections.Generic;
using Dorradex.Managers;
using UnityEngine;

[CreateAssetMenu(fileName = "RewardLibrary", menuName = "Deflector/RewardLibrary", order = 3)]
public class RewardsLibrary : ScriptableObject
{
    public List<RewardData> rewards;
    public List<CurrencyRewardData> currencies;

    public RewardData ReturnReward(RewardItemType rewardType)
    {
        foreach (var reward in rewards)
        {
            if (reward.rewardType == rewardType)
            {
                return reward;
            }
        }
        return default;
    }
    
    public CurrencyRewardData ReturnRewardCurrency(CurrencyType currencyType)
    {
        foreach (var currency in currencies)
        {
            if (currency.currencyType == currencyType)
            {
                return currency;
            }
        }
        return default;
    }
}

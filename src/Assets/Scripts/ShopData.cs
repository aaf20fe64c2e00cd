using System;

/// <summary>
/// Serializable shop prices, health-cost percentages and discount percentage.
/// </summary>
[Serializable]
public class ShopData
{
    public int attributeCost, healthCost, mutationCost;
    public int mutationHealthCostPerc, cellHealthCostPerc, discountPerc;
}

using System;
using UnityEngine;

/// <summary>
/// Serializable display data for a currency: its type, icon and colour.
/// </summary>
[Serializable]
public class CurrencyRewardData
{
    public CurrencyType currencyType;
    public Sprite icon;
    public Color color;
}

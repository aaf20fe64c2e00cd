using System;
using UnityEngine;

/// <summary>
/// Serializable reward definition: type, prefab, icon, colour and localization keys for name and
/// description.
/// </summary>
[Serializable]
public class RewardData
{
    public RewardItemType rewardType;
    public GameObject rewardPrefab;
    public Sprite icon;
    public Color color;
    public string nameKey, descriptionKey;
}

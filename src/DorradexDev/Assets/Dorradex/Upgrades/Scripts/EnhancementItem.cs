using System;
using UnityEngine;

/// <summary>
/// Serializable enhancement entry: id, category and icon.
/// </summary>
[Serializable]
public class EnhancementItem
{
    public int id;
    public EnhancemenType type;
    public Sprite icon;
}

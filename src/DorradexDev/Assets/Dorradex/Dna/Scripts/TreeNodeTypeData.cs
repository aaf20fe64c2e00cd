using System;
using UnityEngine;

/// <summary>
/// Serializable look of a tree node by room type: colour, image and localization keys.
/// </summary>
[Serializable]
public class TreeNodeTypeData
{
    public RoomType roomType;
    public Color color;
    public Sprite nodeImage;
    public string nameKey, descriptionKey;
}

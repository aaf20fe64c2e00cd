/*
 * Serializable pairing of an Effect with its icon, name key and color.
 */
using System;
using UnityEngine;

[Serializable]
public class AlteredStateData
{
    public Effect alteredState;
    public Sprite icon;
    public string nameKey;
    public Color color;
}

/*
 * Replaces a color's RGB channels in place, keeping its original alpha value.
 */
using UnityEngine;

public static class ColorExtensions
{
    public static void SetColorWithoutAlpha(this ref Color color, Color newColor)
    {
        Color temp = newColor;
        temp.a = color.a;
        color = temp;
    }
}

/*
 * Font settings per text style: a FontPackage asset lists one font per style plus a console size
 * increase, and lookups never return null.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Localization
{
    public enum TextStyle
    {
        Regular,
        Title
    }

    [Serializable]
    public class StyleFont
    {
        public TextStyle style;
        public TMP_FontAsset font;
    }

    public class FontPackage : ScriptableObject
    {
        public float consoleFontSizeInc;
        [SerializeField] private List<StyleFont> fonts = new List<StyleFont>();

        public StyleFont ReturnFont (TextStyle style) {
            // The first entry with that style wins; if none matches, a new StyleFont with that
            // style and no font is returned, so callers still get an object.
            return fonts.Find(f => f.style == style) ?? new StyleFont { style = style };
        }
    }
}

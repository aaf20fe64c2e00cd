/*
 * Fills a TextMeshPro text with the string stored under localizationKey for the current language
 * and falls back to the base language table when that entry is missing or empty. Each time it
 * swaps in the font for textStyle from the matching font package. On a Steam Deck it can also add
 * that package's console size increase to the font size recorded in Awake. The shorthand
 * <c>...</c> markers in the text are turned into color rich-text tags using additionalColor.
 */
using System;
using Dorradex.Managers;
using TMPro;
using UnityEngine;

namespace Localization
{
    public class LocalizeTM : LocalizeBase
    {
        private TMP_Text text;
        [SerializeField] protected Color additionalColor;
        [SerializeField] protected bool consoleSizeAffected;
        private float baseFontSize;

        /// <summary>
        /// The font size is read once here, so each platform adjustment adds to the inspector size
        /// instead of to an already increased size. SetColor runs on whatever text the component
        /// holds at this moment.
        /// </summary>
        protected override void Awake () {
            text = GetComponent<TMP_Text>();
            baseFontSize = text.fontSize;
            SetColor(additionalColor);
            base.Awake();
        }

        public override void UpdateLocale () {
            // Returns quietly when no TMP_Text was found on the object, or when called before
            // Awake has cached it.
            if (!text) return;
            if (!string.IsNullOrEmpty(localizationKey)) {
                // An entry that exists but is empty counts as missing, so the base-language value
                // is used instead. If the key is in neither table, the text and font are left as
                // they were.
                if (Locale.CurrentLanguageStrings.ContainsKey(localizationKey) && Locale.CurrentLanguageStrings[localizationKey] != "") {
                    //Set the text to the localized value
                    text.SetText(Locale.CurrentLanguageStrings[localizationKey].Replace("\\n", "\n"));
                    //Update font
                    text.font = Locale.currentFontPackage.ReturnFont(textStyle).font;
                    UpdateTextSizeBasedOnPlatform(Locale.currentFontPackage);
                } else if (Locale.BaseLanguageStrings.ContainsKey(localizationKey)) {
                    //Set the text to the base language value (English)
                    text.SetText(Locale.BaseLanguageStrings[localizationKey].Replace("\\n", "\n"));
                    //Update font
                    text.font = Locale.BaseFontPackage.ReturnFont(textStyle).font;
                    UpdateTextSizeBasedOnPlatform(Locale.BaseFontPackage);
                }
            }
        }

        private void UpdateTextSizeBasedOnPlatform (FontPackage package) {
            if (!consoleSizeAffected) return;
            try {
                // Only the Steam Deck check changes the size, and only for components with
                // consoleSizeAffected set. Steam exceptions are logged instead of rethrown, so the
                // localized text still shows. Example: a base of 24 with consoleFontSizeInc 4
                // gives 28, and repeated calls stay at 28.
                if (Locale.SteamManager.IsInitialized() && Steamworks.SteamUtils.IsSteamRunningOnSteamDeck() == true) {
                    text.fontSize = baseFontSize + package.consoleFontSizeInc;
                }
            } catch (Exception e) {
                Debug.LogError(e);
            }
        }

        public void ReplaceText(string oldString, string newString)
        {
            text.text = text.text.Replace(oldString, newString);
        }

        public void OverrideText(string newText)
        {
            text.text = newText;
        }

        public string GetText()
        {
            return text.text;
        }

        public void SetColor(Color color)
        {
            additionalColor = color;
            UpdateColor();
        }

        public void UpdateColor()
        {
            // Example: with additionalColor pure red, "<c>Hi</c>" becomes
            // "<color=#FF0000>Hi</color>". After the conversion no <c> markers remain, so a later
            // SetColor does not recolor text that was already converted.
            text.text = text.text.Replace("</c>", "</color>");
            text.text = text.text.Replace("<c>", "<color=#" + ColorUtility.ToHtmlStringRGB(additionalColor) + ">");
        }

        public TMP_Text GetTMP () {
            return text;
        }

    }
}

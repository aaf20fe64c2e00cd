/*
 * Base for localized text components: each live instance registers itself in a static list on
 * Awake and leaves it on OnDestroy. Changing language through SetCurrentLanguage reloads Locale
 * and asks every registered instance to redraw, and setting a key redraws just that one.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Localization
{
    public abstract class LocalizeBase : MonoBehaviour
    {
        /// <summary>
        /// Shared by all subclasses; holds every instance between Awake and OnDestroy.
        /// </summary>
        private static readonly List<LocalizeBase> liveTexts = new List<LocalizeBase>();

        [SerializeField] protected string localizationKey;
        [SerializeField] protected TextStyle textStyle;

        /// <summary>
        /// Draws at once, so text is correct from its first frame; subclasses overriding Awake must
        /// call the base to be registered.
        /// </summary>
        protected virtual void Awake () {
            liveTexts.Add(this);
            UpdateLocale();
        }

        protected virtual void OnDestroy () {
            liveTexts.Remove(this);
        }

        public abstract void UpdateLocale ();

        /// <summary>
        /// Changing the key redraws immediately with the current language.
        /// </summary>
        public void SetLocalizationKey (string key) {
            localizationKey = key;
            UpdateLocale();
        }

        public static void SetCurrentLanguage (SystemLanguage language) {
            Locale.SetLanguage(language);
            // Iterates a copy, so texts added or removed during a refresh do not break the loop.
            foreach (LocalizeBase text in liveTexts.ToArray()) {
                text.UpdateLocale();
            }
        }
    }
}

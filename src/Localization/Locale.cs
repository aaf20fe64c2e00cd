/*
 * Loads localized strings and font packages for the current language and for English as the base,
 * from text files and Resources. All tables load lazily on the first property read, and
 * SetLanguage replaces all four at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Dorradex.Managers;
using UnityEngine;

namespace Localization
{
    public static class Locale
    {
        /// <summary>
        /// Language files are looked up beside the running program, under Localization/Languages.
        /// </summary>
        public static string LanguagesFolder = Path.Combine(AppContext.BaseDirectory, "Localization", "Languages");

        /// <summary>
        /// Null until the first load; LoadOnce treats a null current table as not loaded yet.
        /// </summary>
        private static Dictionary<string, string> currentStrings;
        private static Dictionary<string, string> baseStrings;
        private static FontPackage currentFont;
        private static FontPackage baseFont;

        /// <summary>
        /// Starts as English, so the first lazy load reads English for both base and current.
        /// </summary>
        public static SystemLanguage CurrentLanguage { get; private set; } = SystemLanguage.English;
        public static Dictionary<string, string> CurrentLanguageStrings { get { LoadOnce(); return currentStrings; } }
        public static Dictionary<string, string> BaseLanguageStrings { get { LoadOnce(); return baseStrings; } }
        public static FontPackage currentFontPackage { get { LoadOnce(); return currentFont; } }
        public static FontPackage BaseFontPackage { get { LoadOnce(); return baseFont; } }
        public static SteamManager SteamManager => AppController.Instance.GetSteamManager();

        /// <summary>
        /// Reloads the English base as well on every call, so base and current always come from the
        /// same load.
        /// </summary>
        public static void SetLanguage (SystemLanguage language) {
            CurrentLanguage = language;
            baseStrings = ReadTable(SystemLanguage.English);
            currentStrings = ReadTable(language);
            baseFont = LoadFontPackage(SystemLanguage.English);
            currentFont = LoadFontPackage(language);
        }

        /// <summary>
        /// Only the current table is checked; a table that loaded empty is not null, so it is not
        /// read again.
        /// </summary>
        private static void LoadOnce () {
            if (currentStrings == null) SetLanguage(CurrentLanguage);
        }

        /// <summary>
        /// Parses "key=value" lines: splits at the first '=', trims both sides, and later duplicate
        /// keys overwrite earlier ones. "menu.play = Play" gives key "menu.play" and value "Play";
        /// "a=b=c" gives key "a" and value "b=c".
        /// </summary>
        private static Dictionary<string, string> ReadTable (SystemLanguage language) {
            Dictionary<string, string> table = new Dictionary<string, string>();
            // The file name is the enum name, e.g. French.txt for SystemLanguage.French.
            string path = Path.Combine(LanguagesFolder, language + ".txt");
            // A missing file yields an empty table rather than an error.
            if (!File.Exists(path)) return table;
            foreach (string line in File.ReadAllLines(path)) {
                int split = line.IndexOf('=');
                // split > 0 skips lines with no '=' and lines starting with '=', which would have
                // an empty key.
                if (split > 0) table[line.Substring(0, split).Trim()] = line.Substring(split + 1).Trim();
            }
            return table;
        }

        private static FontPackage LoadFontPackage (SystemLanguage language) {
            // Loads Localization/<language> from Resources; when absent, a fresh empty FontPackage
            // is created, so this never returns null.
            FontPackage package = Resources.Load<FontPackage>("Localization/" + language);
            return package != null ? package : ScriptableObject.CreateInstance<FontPackage>();
        }
    }
}

// Stand-in for I2 Localization (I2.Loc), written for the .NET build: languages and terms read from Assets/Localization/I2Languages.json.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        class Language
        {
            public string name { get; set; }
            public string code { get; set; }
            public Dictionary<string, string> terms { get; set; }
        }

        class Source
        {
            public List<Language> languages { get; set; }
        }

        static List<Language> languages;
        static string loadedFrom;
        static Language current;

        // The terms file is read on first use, and again when the assets folder changes.
        static List<Language> Languages()
        {
            string root = UnityEngine.Resources.assetsPath;
            if (languages != null && loadedFrom == root) return languages;
            loadedFrom = root;
            languages = new List<Language>();
            current = null;
            string file = root == null ? null : Path.Combine(root, "Localization", "I2Languages.json");
            if (file != null && File.Exists(file))
                languages = JsonSerializer.Deserialize<Source>(File.ReadAllText(file)).languages ?? languages;
            else
                UnityEngine.Debug.LogError("I2 Localization: no language source at " + file);
            if (languages.Count > 0) current = languages[0];
            return languages;
        }

        static Language Find(string name) => Languages().Find(l => l.name == name);

        public static string CurrentLanguage
        {
            get { Languages(); return current?.name ?? ""; }
            set { var l = Find(value); if (l != null) current = l; }
        }

        public static string GetLanguageFromCode(string Code) => Languages().Find(l => l.code == Code)?.name;

        public static bool HasLanguage(string Language) => Find(Language) != null;

        /// <summary>
        /// Only the term is taken, and the stored text comes back unchanged; I2 Localization's
        /// GetTranslation also fixes right-to-left text by default.
        /// </summary>
        public static string GetTranslation(string Term)
        {
            Languages();
            return current != null && Term != null && current.terms != null && current.terms.TryGetValue(Term, out var text) ? text : null;
        }
    }
}

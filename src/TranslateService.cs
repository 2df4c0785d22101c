/*
 * Chooses a UI language, loads its key-to-text dictionary from a JSON file under wwwroot, and
 * answers lookups, returning the key itself when no text exists. The static constructor reads the
 * stored choice, or "auto" if none, and runs ChangeLanguage, which saves the choice and raises
 * ChangeLanguageEvent so listeners can refresh.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Jalveren
{
    public static class TranslateService
    {
        public static List<string> Languages = new List<string>() { "en", "pt" };

        private static StringFileRepository<Dictionary<string, string>> TranslatesDataRepository { get; set; }
        private static Dictionary<string, string> Translates { get; set; }
        /// <summary>
        /// Language decides which file is loaded, while SelectedLanguage is what gets saved and may
        /// be "auto".
        /// </summary>
        public static string Language { get; set; }

        public static String SelectedLanguage { get; set; }

        private static StringFileRepository<string> LanguageData { get; set; }
        public delegate void ChangeLanguageHandler();
        public static event ChangeLanguageHandler ChangeLanguageEvent;

        static TranslateService()
        {
            LanguageData = new StringFileRepository<string>("language.dat", saveInUserData: true);

            var language = LanguageData.Load() ?? "auto";

            ChangeLanguage(language);
        }

        /// <summary>
        /// For example, "pt" sets both to "pt"; "auto" on a system whose UI culture is "pt" loads
        /// pt but saves "auto"; on a "de" system both become "en", so the saved choice stops being
        /// "auto".
        /// </summary>
        public static void ChangeLanguage(string lang)
        {
            if (Languages.Contains(lang))
            {
                Language = lang;
                SelectedLanguage = lang;
            }
            else
            {
                var currentSystemLanguage = CultureInfo.InstalledUICulture.TwoLetterISOLanguageName;
                SelectedLanguage = "auto";
                if (Languages.Contains(currentSystemLanguage))
                {
                    Language = currentSystemLanguage;
                }
                else
                {
                    Language = "en";
                    SelectedLanguage = "en";
                }
            }

            TranslatesDataRepository = new StringFileRepository<Dictionary<string, string>>($"wwwroot/translates/{Language}.json", saveInUserData: false);

            // When Load gives null, the dictionary stays empty and every lookup returns its key.
            Translates = TranslatesDataRepository.Load() ?? new Dictionary<string, string>();

            LanguageData.Save(SelectedLanguage);
            ChangeLanguageEvent?.Invoke();
        }

        public static string GetTranslate(string key)
        {
            if (!Translates.ContainsKey(key))
            {
                return key;
            }

            return Translates[key];
        }
    }

}

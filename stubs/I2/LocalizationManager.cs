// Stand-in for I2 Localization's LocalizationManager (I2.Loc): terms from data/Resources/I2Languages.csv and added sources, the current language (kept in PlayerPrefs "I2 Language"), parameters.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        public delegate void OnLocalizeCallback();

        public static event OnLocalizeCallback OnLocalizeEvent;

        public static bool IsRight2Left;

        const string LanguagePrefsKey = "I2 Language";
        const string TablePath = "I2Languages";
        static readonly string[] rightToLeftCodes = { "ar", "he", "fa", "ur", "ps", "dv", "yi" };

        static TermTable mainTable;
        static readonly List<LanguageSource> addedSources = new List<LanguageSource>();
        static readonly HashSet<string> warnedTerms = new HashSet<string>();
        static string currentLanguage = string.Empty;
        static string currentLanguageCode = string.Empty;

        static LocalizationManager()
        {
            Engine.OnReset += () =>
            {
                mainTable = null;
                addedSources.Clear();
                warnedTerms.Clear();
                OnLocalizeEvent = null;
                SelectLanguage(string.Empty, string.Empty);
            };
        }

        public static string CurrentLanguage
        {
            get
            {
                Initialize();
                return currentLanguage;
            }
            set
            {
                Initialize();
                // A language that is not in the table logs a warning here and leaves the current
                // language as it was, where I2 Localization's setter skips it without logging.
                string supported = GetSupportedLanguage(value);
                if (string.IsNullOrEmpty(supported))
                {
                    Debug.LogWarning("I2 Localization: language '" + value + "' is not in the language table");
                    return;
                }
                if (supported != currentLanguage)
                {
                    SetLanguageAndCode(supported, GetLanguageCode(supported));
                }
            }
        }

        public static void SetLanguageAndCode(string LanguageName, string LanguageCode, bool RememberLanguage = true, bool Force = false)
        {
            Initialize();
            if (currentLanguage == LanguageName && currentLanguageCode == LanguageCode && !Force)
            {
                return;
            }
            if (RememberLanguage)
            {
                PlayerPrefs.SetString(LanguagePrefsKey, LanguageName);
            }
            SelectLanguage(LanguageName, LanguageCode);
            LocalizeAll(Force);
        }

        public static void LocalizeAll(bool Force = false)
        {
            foreach (var localize in Object.FindObjectsOfType<Localize>())
            {
                localize.OnLocalize(Force);
            }
            if (OnLocalizeEvent != null)
            {
                OnLocalizeEvent();
            }
        }

        /// <summary>
        /// SkipDisabled is ignored, so every language in the tables is listed, where I2
        /// Localization leaves out languages that are disabled when SkipDisabled is true.
        /// </summary>
        public static List<string> GetAllLanguages(bool SkipDisabled = true)
        {
            Initialize();
            var languages = new List<string>();
            foreach (var table in Tables())
            {
                foreach (var name in table.Names)
                {
                    if (!languages.Contains(name))
                    {
                        languages.Add(name);
                    }
                }
            }
            return languages;
        }

        /// <summary>
        /// The Initialize and SkipDisabled arguments are ignored: the table is always loaded, and
        /// disabled languages are never skipped.
        /// </summary>
        public static bool HasLanguage(string Language, bool AllowDiscartingRegion = true, bool Initialize = true, bool SkipDisabled = true)
        {
            LocalizationManager.Initialize();
            if (string.IsNullOrEmpty(Language))
            {
                return false;
            }
            foreach (var name in GetAllLanguages())
            {
                if (string.Equals(name, Language, System.StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return AllowDiscartingRegion && GetSupportedLanguage(Language) != null;
        }

        public static string GetTermTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true, bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null)
        {
            return GetTranslation(Term, FixForRTL, maxLineLengthForRTL, ignoreRTLnumbers, applyParameters, localParametersRoot, overrideLanguage);
        }

        public static string GetTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true, bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null)
        {
            string translation;
            if (!TryGetTranslation(Term, out translation, FixForRTL, maxLineLengthForRTL, ignoreRTLnumbers, applyParameters, localParametersRoot, overrideLanguage))
            {
                WarnMissing(Term);
            }
            return translation;
        }

        /// <summary>
        /// FixForRTL, maxLineLengthForRTL and ignoreRTLnumbers are ignored, so right-to-left text
        /// is returned unchanged, where I2 Localization reshapes it when FixForRTL is set and the
        /// current language is right-to-left.
        /// </summary>
        public static bool TryGetTranslation(string Term, out string Translation, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true, bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null)
        {
            Translation = null;
            if (string.IsNullOrEmpty(Term))
            {
                return false;
            }
            Initialize();
            string language = string.IsNullOrEmpty(overrideLanguage) ? currentLanguage : overrideLanguage;
            foreach (var table in Tables())
            {
                if (table.TryGet(Term, language, out Translation))
                {
                    break;
                }
            }
            if (Translation == null)
            {
                return false;
            }
            if (applyParameters)
            {
                ApplyLocalizationParams(ref Translation, localParametersRoot);
            }
            return true;
        }

        public static void AddSource(LanguageSource Source)
        {
            if (Source == null || addedSources.Contains(Source))
            {
                return;
            }
            addedSources.Add(Source);
        }

        public static void RemoveSource(LanguageSource Source)
        {
            addedSources.Remove(Source);
        }

        internal static void ApplyLocalizationParams(ref string translation, GameObject root)
        {
            if (string.IsNullOrEmpty(translation) || translation.IndexOf("{[") < 0)
            {
                return;
            }
            var result = new StringBuilder();
            int index = 0;
            while (index < translation.Length)
            {
                int open = translation.IndexOf("{[", index);
                int close = open < 0 ? -1 : translation.IndexOf("]}", open + 2);
                if (open < 0 || close < 0)
                {
                    result.Append(translation, index, translation.Length - index);
                    break;
                }
                result.Append(translation, index, open - index);
                string name = translation.Substring(open + 2, close - open - 2);
                string value = GetLocalizationParam(name, root);
                result.Append(value ?? translation.Substring(open, close + 2 - open));
                index = close + 2;
            }
            translation = result.ToString();
        }

        static string GetLocalizationParam(string name, GameObject root)
        {
            if (root == null)
            {
                return null;
            }
            foreach (var component in root.GetComponents<MonoBehaviour>())
            {
                var manager = component as ILocalizationParamsManager;
                if (manager != null && component.enabled)
                {
                    string value = manager.GetParameterValue(name);
                    if (value != null)
                    {
                        return value;
                    }
                }
            }
            return null;
        }

        static void WarnMissing(string term)
        {
            if (string.IsNullOrEmpty(term) || !warnedTerms.Add(term))
            {
                return;
            }
            Debug.LogWarning("I2 Localization: missing term '" + term + "'");
        }

        static IEnumerable<TermTable> Tables()
        {
            yield return mainTable;
            foreach (var source in addedSources.ToArray())
            {
                if (source != null)
                {
                    yield return source.Table;
                }
            }
        }

        static string GetSupportedLanguage(string language)
        {
            if (string.IsNullOrEmpty(language))
            {
                return null;
            }
            var languages = GetAllLanguages();
            foreach (var name in languages)
            {
                if (string.Equals(name, language, System.StringComparison.OrdinalIgnoreCase))
                {
                    return name;
                }
            }
            string baseName = StripRegion(language);
            foreach (var name in languages)
            {
                if (string.Equals(StripRegion(name), baseName, System.StringComparison.OrdinalIgnoreCase))
                {
                    return name;
                }
            }
            return null;
        }

        static string StripRegion(string language)
        {
            int paren = language.IndexOf(" (");
            return paren > 0 ? language.Substring(0, paren) : language;
        }

        static string GetLanguageCode(string language)
        {
            foreach (var table in Tables())
            {
                int index = table.Names.IndexOf(language);
                if (index >= 0)
                {
                    return table.Codes[index];
                }
            }
            return string.Empty;
        }

        static void SelectLanguage(string name, string code)
        {
            currentLanguage = name ?? string.Empty;
            currentLanguageCode = code ?? string.Empty;
            string baseCode = currentLanguageCode.Split('-')[0].ToLowerInvariant();
            IsRight2Left = System.Array.IndexOf(rightToLeftCodes, baseCode) >= 0;
        }

        /// <summary>
        /// Terms come from a CSV TextAsset, where I2 Localization loads its language source asset
        /// from Resources; a missing file here logs an error and leaves an empty table, so every
        /// term is missing.
        /// </summary>
        static void Initialize()
        {
            if (mainTable != null)
            {
                return;
            }
            var asset = Resources.Load<TextAsset>(TablePath);
            if (asset == null)
            {
                Debug.LogError("I2 Localization: no language table at data/Resources/" + TablePath + ".csv");
                mainTable = new TermTable();
                return;
            }
            mainTable = TermTable.FromCsv(asset.text);
            string startup = GetSupportedLanguage(PlayerPrefs.GetString(LanguagePrefsKey, string.Empty));
            if (startup == null)
            {
                startup = GetSupportedLanguage(Application.systemLanguage.ToString());
            }
            if (startup == null && mainTable.Names.Count > 0)
            {
                startup = mainTable.Names[0];
            }
            if (startup != null)
            {
                SelectLanguage(startup, GetLanguageCode(startup));
            }
        }
    }
}

// Stand-in for I2 Localization's LocalizationManager and ScriptLocalization (I2.Loc): terms and languages come
// from the resources text i2/terms (CSV, see LanguageSourceData); a term it lacks answers with its own name.
// The chosen language is remembered in PlayerPrefs; a change re-localizes every enabled Localize component.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        const string TermsResource = "i2/terms";
        const string LanguagePref = "I2 Language";

        static List<LanguageSourceData> s_sources;
        static string s_language = string.Empty;
        static string s_languageCode = string.Empty;

        public static event Action OnLocalizeEvent;

        public static List<LanguageSourceData> Sources
        {
            get { initialize(); return s_sources; }
        }

        static void initialize()
        {
            if (s_sources == null)
                UpdateSources();
        }

        // (Re)reads the terms file and picks the language: the remembered one, else the system's, else the first.
        public static void UpdateSources()
        {
            s_sources = new List<LanguageSourceData>();
            TextAsset terms = Resources.Load<TextAsset>(TermsResource);
            if (terms != null)
                s_sources.Add(LanguageSourceData.FromCsv(terms.text));
            string language = null;
            if (PlayerPrefs.HasKey(LanguagePref) && HasLanguage(PlayerPrefs.GetString(LanguagePref)))
                language = PlayerPrefs.GetString(LanguagePref);
            else if (HasLanguage(Application.systemLanguage.ToString()))
                language = Application.systemLanguage.ToString();
            else
            {
                List<string> all = GetAllLanguages();
                if (all.Count > 0)
                    language = all[0];
            }
            if (language != null)
                applyLanguage(findLanguageName(language), GetLanguageCode(findLanguageName(language)));
        }

        static string findLanguageName(string language)
        {
            foreach (LanguageSourceData source in Sources)
            {
                int i = source.GetLanguageIndex(language);
                if (i >= 0)
                    return source.mLanguages[i].Name;
            }
            return language;
        }

        public static string CurrentLanguage
        {
            get { initialize(); return s_language; }
            set
            {
                initialize();
                if (HasLanguage(value))
                {
                    string name = findLanguageName(value);
                    SetLanguageAndCode(name, GetLanguageCode(name));
                }
            }
        }

        public static string CurrentLanguageCode
        {
            get { initialize(); return s_languageCode; }
            set
            {
                string name = GetLanguageFromCode(value);
                if (name != null)
                    SetLanguageAndCode(name, value);
            }
        }

        public static void SetLanguageAndCode(string LanguageName, string LanguageCode, bool RememberLanguage = true, bool Force = false)
        {
            initialize();
            if (s_language == LanguageName && s_languageCode == LanguageCode && !Force)
                return;
            if (RememberLanguage)
            {
                PlayerPrefs.SetString(LanguagePref, LanguageName);
                PlayerPrefs.Save();
            }
            applyLanguage(LanguageName, LanguageCode);
            LocalizeAll(true);
        }

        static void applyLanguage(string name, string code)
        {
            s_language = name ?? string.Empty;
            s_languageCode = code ?? string.Empty;
        }

        /// <summary>
        /// SkipDisabled is ignored in this stub, so every language in the terms file is listed,
        /// whereas I2 leaves out languages marked disabled when it is true.
        /// </summary>
        public static List<string> GetAllLanguages(bool SkipDisabled = true)
        {
            List<string> list = new List<string>();
            foreach (LanguageSourceData source in Sources)
                foreach (LanguageData l in source.mLanguages)
                    if (!list.Contains(l.Name))
                        list.Add(l.Name);
            return list;
        }

        /// <summary>
        /// Neither argument is used here: codes come back as stored, regions included, whereas I2
        /// cuts the region part off when allowRegions is false.
        /// </summary>
        public static List<string> GetAllLanguagesCode(bool allowRegions = true, bool SkipDisabled = true)
        {
            List<string> list = new List<string>();
            foreach (LanguageSourceData source in Sources)
                foreach (LanguageData l in source.mLanguages)
                    if (!list.Contains(l.Code))
                        list.Add(l.Code);
            return list;
        }

        /// <summary>
        /// Initialize and SkipDisabled are ignored in this stub, so a disabled language still
        /// counts as present.
        /// </summary>
        public static bool HasLanguage(string Language, bool AllowDiscartingRegion = true, bool Initialize = true, bool SkipDisabled = true)
        {
            foreach (LanguageSourceData source in Sources)
                if (source.GetLanguageIndex(Language, AllowDiscartingRegion) >= 0)
                    return true;
            return false;
        }

        public static string GetLanguageCode(string Language)
        {
            foreach (LanguageSourceData source in Sources)
            {
                int i = source.GetLanguageIndex(Language);
                if (i >= 0)
                    return source.mLanguages[i].Code;
            }
            return string.Empty;
        }

        public static string GetLanguageFromCode(string Code, bool exactMatch = true)
        {
            foreach (LanguageSourceData source in Sources)
            {
                int i = source.GetLanguageIndexFromCode(Code);
                if (i >= 0)
                    return source.mLanguages[i].Name;
            }
            return null;
        }

        /// <summary>
        /// The right-to-left, parameter and local-root arguments are ignored here, so the stored
        /// text comes back unchanged; I2 uses them to fix right-to-left text and fill in
        /// parameters.
        /// </summary>
        public static bool TryGetTranslation(string Term, out string Translation, bool FixForRTL = true, int maxLineLengthForRTL = 0,
            bool ignoreRTLnumbers = true, bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null)
        {
            Translation = null;
            if (string.IsNullOrEmpty(Term))
                return false;
            string language = overrideLanguage ?? CurrentLanguage;
            foreach (LanguageSourceData source in Sources)
                if (source.TryGetTranslation(Term, out Translation, language))
                    return true;
            return false;
        }

        public static string GetTermTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0,
            bool ignoreRTLnumbers = true, bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null)
        {
            string translation;
            if (TryGetTranslation(Term, out translation, FixForRTL, maxLineLengthForRTL, ignoreRTLnumbers, applyParameters, localParametersRoot, overrideLanguage))
                return translation;
            return Term;
        }

        public static TermData GetTermData(string term)
        {
            foreach (LanguageSourceData source in Sources)
            {
                TermData data = source.GetTermData(term);
                if (data != null)
                    return data;
            }
            return null;
        }

        public static List<string> GetTermsList(string Category = null)
        {
            List<string> list = new List<string>();
            foreach (LanguageSourceData source in Sources)
                foreach (string term in source.GetTermsList(Category))
                    if (!list.Contains(term))
                        list.Add(term);
            return list;
        }

        // Tells every enabled Localize component (and any other listener) to show the current language.
        public static void LocalizeAll(bool Force = false)
        {
            // Force is ignored: listeners are called whatever the language, and each Localize then
            // decides for itself whether its text needs redoing.
            Action handlers = OnLocalizeEvent;
            if (handlers != null)
                handlers();
        }
    }

    public static class ScriptLocalization
    {
        public static string Get(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true,
            bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null)
        {
            return LocalizationManager.GetTermTranslation(Term, FixForRTL, maxLineLengthForRTL, ignoreRTLnumbers, applyParameters, localParametersRoot, overrideLanguage);
        }
    }
}

/*
 * Builds the app's Configuration from values saved in Xamarin.Essentials Preferences and hands
 * them to ConfigurationFactory.New. Web service accesses and languages are stored under numbered
 * keys, a base key plus a two-digit suffix such as AccessKey01, and are read in order until the
 * first number that has no key. Each value is parsed, and entries that are empty or fail to parse
 * are logged where needed and dropped. The flag and text settings fall back to false or an empty
 * string when absent. Every reader is virtual so a subclass can replace one source without
 * touching the others.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using com.jallarel.dotnet.stockrf.config;
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf.config.factories;
using com.jallarel.dotnet.stocksrf.config.interfaces;
using com.jallarel.dotnet.stocksrf.logs;
using com.jallarel.dotnet.stocksrf.translations;
using com.jallarel.dotnet.stocksrf.webservices;
using Xamarin.Essentials;

namespace com.jallarel.dotnet.stocksrf.config.services
{
    public class ConfigurationLoaderByPreferences : IConfigurationLoader
    {
        /// <summary>
        /// AccessKey and LanguageKey are prefixes that get a numeric suffix; the other keys are
        /// used exactly as written.
        /// </summary>
        protected const string AccessKey = "AccessKey";
        protected const string LanguageKey = "LanguageKey";
        protected const string PasswordCheckDisplayedKey = "PasswordCheckDisplayedKey";
        protected const string PrintButtonDisplayedKey = "PrintButtonDisplayedKey";
        protected const string TraceLevelKey = "TraceLevelKey";
        protected const string UpdateServerKey = "UpdateServerKey";

        protected ILogService _LogService;

        public ConfigurationLoaderByPreferences(ILogService logService)
        {
            _LogService = logService;
        }

        /// <summary>
        /// True only if at least one access exists and parses, so keys that are present but empty
        /// or malformed still count as no configuration.
        /// </summary>
        public virtual bool IsConfigurationExists()
        {
            return GetAccesses().Count != 0;
        }

        public virtual Configuration LoadConfiguration()
        {
            _LogService.Info(Translator.Instance.Translate("LoadingConfigFromPreferences"));
            return ConfigurationFactory.New(GetAccesses(),
                                            GetLanguages(),
                                            GetTraceLevel(),
                                            GetPasswordCheckDisplayed(),
                                            GetPrintButtonDisplayed(),
                                            GetUpdateServer());
        }

        protected virtual ICollection<WebServiceAccess> GetAccesses()
        {
            ICollection<WebServiceAccess> accesses = new Collection<WebServiceAccess>();
            WebServiceAccess access;
            int number = 1;
            // Numbering starts at 1, and "D2" pads to two digits: 1 gives AccessKey01 and 12 gives
            // AccessKey12, while 100 gives AccessKey100.
            string currentAccessKey = AccessKey + number.ToString("D2");
            // The scan stops at the first missing number, so with AccessKey01 and AccessKey03
            // saved but no AccessKey02, only the first entry is read.
            while (Preferences.ContainsKey(currentAccessKey))
            {
                access = GetAccess(currentAccessKey);
                // A null result is skipped, but the loop still moves on to the next number.
                if (access != null)
                {
                    accesses.Add(access);
                }

                ++number;
                currentAccessKey = AccessKey + number.ToString("D2");
            }

            return accesses;
        }

        /// <summary>
        /// read an access from preferences
        /// </summary>
        /// <returns>the wab service access or null if preference is null or empty</returns>
        protected virtual WebServiceAccess GetAccess(string accessKey)
        {
            WebServiceAccess access = null;
            // A missing key reads as an empty string, which leads to a null result.
            string accessString = Preferences.Get(accessKey, string.Empty);
            if (!String.IsNullOrEmpty(accessString))
            {
                return ParseAccessString(accessString);
            }

            return access;
        }

        protected virtual WebServiceAccess ParseAccessString(string accessToParse)
        {
            try
            {
                WebServiceAccess access = null;
                if (!String.IsNullOrEmpty(accessToParse))
                {
                    // Values have the form "url|alias", so "abc|Main" gives Url "abc" and Alias
                    // "Main", and any fields after the second are ignored. A value with no '|'
                    // throws on splittedLine[1], and the catch below logs it and returns null.
                    string[] splittedLine = accessToParse.Split('|');
                    access = new WebServiceAccess();
                    access.Url = splittedLine[0];
                    access.Alias = splittedLine[1];
                }

                return access;
            }
            catch (Exception ex)
            {
                _LogService.Error(ex, Translator.Instance.Translate("UnableToParseConnectionLine", accessToParse));
                return null;
            }
        }

        /// <summary>
        /// read language from preferences
        /// </summary>
        protected virtual ICollection<LanguageConfig> GetLanguages()
        {
            ICollection<LanguageConfig> languages = new Collection<LanguageConfig>();

            LanguageConfig language;
            int number = 1;
            string currentLanguageKey = LanguageKey + number.ToString("D2");
            while (Preferences.ContainsKey(currentLanguageKey))
            {
                language = GetLanguageConfig(currentLanguageKey);
                // Languages must also pass LanguageManager.IsLanguageSupported; unsupported ones
                // are dropped without logging while the scan continues.
                if (language != null && LanguageManager.IsLanguageSupported(language))
                {
                    languages.Add(language);
                }

                ++number;
                currentLanguageKey = LanguageKey + number.ToString("D2");
            }

            return languages;
        }

        /// <summary>
        /// read language from preferences
        /// </summary>
        /// <returns>the language or null</returns>
        protected virtual LanguageConfig GetLanguageConfig(string languageKey)
        {
            LanguageConfig language = null;
            string languageString = Preferences.Get(languageKey, string.Empty);
            if (!String.IsNullOrEmpty(languageString))
            {
                return ParseLanguageConfigString(languageString);
            }

            return language;
        }

        protected virtual LanguageConfig ParseLanguageConfigString(string languageToParse)
        {
            try
            {
                LanguageConfig language = null;
                if (!String.IsNullOrEmpty(languageToParse))
                {
                    // The whole value goes to the LanguageConfig constructor, and anything it
                    // throws is logged below and turns the entry into null.
                    language = new LanguageConfig(languageToParse);
                }

                return language;
            }
            catch (Exception ex)
            {
                _LogService.Error(ex, Translator.Instance.Translate("UnableToParseLanguageLine", languageToParse));
                return null;
            }
        }

        protected virtual bool GetPasswordCheckDisplayed()
        {
            // Defaults to false when the key is absent, and GetPrintButtonDisplayed below does the
            // same.
            return Preferences.Get(PasswordCheckDisplayedKey, false);
        }

        protected virtual bool GetPrintButtonDisplayed()
        {
            return Preferences.Get(PrintButtonDisplayedKey, false);
        }

        protected virtual string GetTraceLevel()
        {
            // An absent trace level or update server gives an empty string rather than null, and
            // that value is passed unchanged to the factory.
            return Preferences.Get(TraceLevelKey, string.Empty);
        }

        protected virtual string GetUpdateServer()
        {
            return Preferences.Get(UpdateServerKey, string.Empty);
        }
    }
}

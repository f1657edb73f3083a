/*
 * Writes a Configuration into the platform key-value store through Xamarin.Essentials Preferences.
 * SaveConfiguration first clears the store, then writes each part under its own key. Because of
 * that clearing, values from an earlier save, such as an extra access from a longer list, never
 * remain. Collections are stored as numbered keys, with each access flattened into a single
 * string.
 */
using Xamarin.Essentials;
using com.jallarel.dotnet.stockrf.config;
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf.config.factories;
using com.jallarel.dotnet.stocksrf.config.interfaces;
using com.jallarel.dotnet.stocksrf.logs;

namespace com.jallarel.dotnet.stocksrf.config.services
{
    public class ConfigurationSaverToPreferences : IConfigurationSaver
    {
        protected const string AccessKey = "AccessKey";
        protected const string LanguageKey = "LanguageKey";
        protected const string PasswordCheckDisplayedKey = "PasswordCheckDisplayedKey";
        protected const string PrintButtonDisplayedKey = "PrintButtonDisplayedKey";
        protected const string TraceLevelKey = "TraceLevelKey";
        protected const string UpdateServerKey = "UpdateServerKey";

        protected ILogService _LogService;

        public ConfigurationSaverToPreferences(ILogService logService)
        {
            _LogService = logService;
        }

        public virtual void SaveConfiguration( Configuration config )
        {

            // Preferences.Clear empties the whole default preferences store, not only the keys
            // written here, so anything else kept there is removed as well.
            ClearConfiguration();

            SetAccesses(config);

            SetLanguages(config);

            SetTraceLevel(config);

            SetPasswordCheckDisplayed(config);

            SetPrintButtonDisplayed(config);

            SetUpdateServer(config);

        }

        public virtual void ClearConfiguration()
        {
            Preferences.Clear();
        }

        protected virtual void SetAccesses(Configuration config)
        {
            var i = 1;
            foreach (WebServiceAccess access in config.Accesses)
            {
                // Keys use a two-digit counter starting at 1, for example AccessKey01 and
                // AccessKey02; a hundredth item would get AccessKey100, since D2 only sets a
                // minimum width.
                Preferences.Set($"{AccessKey}{i:D2}", SerializeAccess(access));
                i++;
            }
        }

        protected virtual string SerializeAccess( WebServiceAccess access )
        {
            // The url comes first and the alias second, joined by a pipe; for example, url U and
            // alias A become "U|A", and a reader must split them in that order.
            return $"{access.Url}|{access.Alias}";
        }

        protected virtual void SetLanguages(Configuration config)
        {
            var i = 1;
            foreach (LanguageConfig language in config.Languages)
            {
                // Languages use the same numbering scheme as accesses, storing only the language
                // name, for example LanguageKey01 set to "fr-FR".
                Preferences.Set($"{LanguageKey}{i:D2}", SerializeLanguage(language));
                i++;
            }
        }

        protected virtual string SerializeLanguage(LanguageConfig language)
        {
            return language.Name;
        }

        protected virtual void SetTraceLevel(Configuration config)
        {
            Preferences.Set(TraceLevelKey, config.TraceLevel);
        }

        protected virtual void SetPasswordCheckDisplayed(Configuration config)
        {
            Preferences.Set(PasswordCheckDisplayedKey, config.IsPasswordCheckDisplayed);
        }

        protected virtual void SetPrintButtonDisplayed(Configuration config)
        {
            Preferences.Set(PrintButtonDisplayedKey, config.IsPrintButtonDisplayed);
        }

        protected virtual void SetUpdateServer(Configuration config)
        {
            Preferences.Set(UpdateServerKey, config.UpdateServerUrl);
        }


    }
}

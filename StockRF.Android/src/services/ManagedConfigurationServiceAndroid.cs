using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf.config.services;
using com.jallarel.dotnet.stocksrf.services.interfaces;

namespace com.jallarel.dotnet.stockrf.xamarin.android.services
{
    /// <summary>
    /// Reads the app restrictions pushed by the device management console, under the keys that ConfigurationLoaderByManagedConfiguration
    /// declares. A setting that is not pushed reads as null, except the languages, which are then the default ones.
    /// </summary>
    public class ManagedConfigurationServiceAndroid : IManagedConfigurationService
    {
        protected virtual string Get(string key)
        {
            Bundle restrictions = ((RestrictionsManager)Application.Context.GetSystemService(Context.RestrictionsService)).ApplicationRestrictions;
            return restrictions.ContainsKey(key) ? restrictions.GetString(key) : null;
        }

        // Accesses are "url|alias" entries separated by ';', languages culture names separated by ';'.
        public ICollection<WebServiceAccess> GetAccesses() => Get("AccessKey")?.Split(';').Select(a => a.Split('|')).Select(a => new WebServiceAccess { Url = a[0], Alias = a[1] }).ToList();

        public ICollection<LanguageConfig> GetLanguages() => Get("LanguageKey")?.Split(';').Select(l => new LanguageConfig(l)).ToList<LanguageConfig>() ?? ConfigurationService.GetDefaultLanguages();

        public bool? GetIsPasswordCheckDisplayed() => Get("PasswordCheckDisplayedKey") is string value ? bool.Parse(value) : (bool?)null;

        public bool? GetIsPrintButtonDisplayed() => Get("PrintButtonDisplayedKey") is string value ? bool.Parse(value) : (bool?)null;

        public string GetLogLevel() => Get("TraceLevelKey");

        public string GetUpdateServer() => Get("UpdateServerKey");
    }
}

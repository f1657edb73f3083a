/*
 * Decides where the app's configuration comes from and keeps the preferences store in step with
 * it. The constructor gets three loaders and one saver from ConfigurationFactory, so a replaced
 * factory also changes the sources used here. LoadConfiguration checks the sources in a fixed
 * order: managed configuration, then saved preferences, then the XML file, and finally built-in
 * defaults. A configuration read from the managed or XML source is written to preferences, so
 * later starts can read it from there. The static GetDefault methods supply the values for the
 * last fallback.
 */
using System.Collections.Generic;
using Xamarin.Essentials;

using com.jallarel.dotnet.stockrf.config;
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf.config.factories;
using com.jallarel.dotnet.stocksrf.config.interfaces;
using com.jallarel.dotnet.stocksrf.logs;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.translations;
using com.jallarel.dotnet.stocksrf.webservices;

namespace com.jallarel.dotnet.stocksrf.config.services
{
	public class ConfigurationService : IConfigurationService

	{
		public static string ConfigServiceKey = "ConfigServiceKey";
		public static string ConfigKey = "ConfigKey";
		public static string AccessKey = "AccessKey";
		public static string LanguageKey = "LanguageKey";

		protected ILogService _LogService;
		
		public IConfigurationLoader ConfigurationLoaderByPreferences { get; protected set; }
		public IConfigurationLoader ConfigurationLoaderByXml { get; protected set; }
		public IConfigurationLoader ConfigurationLoaderByManagedConfiguration { get; protected set; }

		public IConfigurationSaver ConfigurationSaver { get; protected set; }

		public ConfigurationService( ILogService logService, IFileAccessService accessFileService, IManagedConfigurationService managedConfigurationService)
		{
			_LogService = logService;
			ConfigurationLoaderByPreferences = ConfigurationFactory.GetConfigurationLoaderByPreferences( logService );
			ConfigurationLoaderByXml = ConfigurationFactory.GetConfigurationLoaderByXml( logService, accessFileService );
			ConfigurationLoaderByManagedConfiguration = ConfigurationFactory.GetConfigurationLoaderByManagedConfiguration(logService, managedConfigurationService);
			
			ConfigurationSaver = ConfigurationFactory.GetConfigurationSaverToPreferences(logService);
		}

		public virtual Configuration LoadConfiguration()
		{
            Configuration result = null;

            // Managed configuration is checked first and saved again on every load, so it replaces
            // whatever preferences held from an earlier run.
            if (ConfigurationLoaderByManagedConfiguration.IsConfigurationExists())
            {

                result = ConfigurationLoaderByManagedConfiguration.LoadConfiguration();

                SaveConfiguration( result );
            } 
            else if (ConfigurationLoaderByPreferences.IsConfigurationExists() )
            {
                // Nothing is saved here, since preferences are already the store being read.
                result = ConfigurationLoaderByPreferences.LoadConfiguration();
            } 
            else if (ConfigurationLoaderByXml.IsConfigurationExists())
            {
                // The XML file is read only when preferences hold nothing. After its first load it
                // is copied into preferences, so later edits to the file are not picked up while
                // those preferences remain.
                result = ConfigurationLoaderByXml.LoadConfiguration();

                SaveConfiguration( result );
            } 
            else
            {
                // Defaults are returned but not saved, so every later load checks all three
                // sources again.
                result = GetDefaultConfiguration();
            }

			return result;
		}

		public virtual void SaveConfiguration( Configuration configuration )
		{
			// By default this goes through ConfigurationSaverToPreferences, which clears the whole
			// store before writing.
			ConfigurationSaver.SaveConfiguration( configuration );
		}

		protected virtual Configuration GetDefaultConfiguration()
		{
			_LogService.Info(Translator.Instance.Translate("LoadingDefaultConfig"));

            var defaultAccesses = GetDefaultAccesses();

            var defaultLanguages = GetDefaultLanguages();

            bool defaultIsPasswordCheckDisplayed = GetDefaultIsPasswordCheckDisplayed();

            bool defaultIsPrintButtonDisplayed = GetDefaultIsPrintButtonDisplayed();

            var defaultLogLevel = GetDefaultLogLevel();

            var defaultUpdateServer = GetDefaultUpdateServer();

            return ConfigurationFactory.New(
			    defaultAccesses,
			    defaultLanguages,
			    defaultLogLevel,
                defaultIsPasswordCheckDisplayed,
                defaultIsPrintButtonDisplayed,
			    defaultUpdateServer
			);
		}

		/// <summary>
		/// Returns a new, empty collection, so a default configuration has no web service access at
		/// all.
		/// </summary>
		public static ICollection<WebServiceAccess> GetDefaultAccesses() {
			return new System.Collections.ObjectModel.Collection<WebServiceAccess>();
		}

		/// <summary>
		/// Copies every supported language into a new collection, so adding to or removing from the
		/// result leaves LanguageManager.SupportedLanguages unchanged.
		/// </summary>
		public static ICollection<LanguageConfig> GetDefaultLanguages()
        {
            ICollection<LanguageConfig> result = new System.Collections.ObjectModel.Collection<LanguageConfig>();
            
            foreach (var item in LanguageManager.SupportedLanguages)
            {
                result.Add(item);
            }

			return result;
        }

        public static string GetDefaultLogLevel()
        {
            // Returns the enum member's name as a string, for example "Info", in the same text
            // form that the XML traceLevel attribute provides.
            return LogService.TraceLevels.Info.ToString();
        }

        public static bool GetDefaultIsPasswordCheckDisplayed()
        {
            return false;
        }

        public static bool GetDefaultIsPrintButtonDisplayed()
        {
            return false;
        }

        public static string GetDefaultUpdateServer()
        {
            return string.Empty;
        }
    }

}

/*
 * Builds the application's Configuration from a managed configuration service and logs translated
 * messages along the way. LoadConfiguration collects six values through the protected virtual
 * getters and passes them to ConfigurationFactory.New. Each getter wraps one call to the managed
 * configuration service. When that call throws, the getter logs a translated error and returns a
 * default from ConfigurationService, except the access list, which has no default. So only a
 * failure to read accesses stops loading. IsConfigurationExists lets a caller check for accesses
 * beforehand without an exception escaping from the service call.
 */
using com.jallarel.dotnet.stocksrf.config.interfaces;
using com.jallarel.dotnet.stocksrf.logs;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.translations;
using com.jallarel.dotnet.stockrf.config;
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf.config.factories;
using System;
using System.Collections.Generic;

namespace com.jallarel.dotnet.stocksrf.config.services
{
    /// <summary>
    /// Service Configuration (...)
    /// </summary>
    public class ConfigurationLoaderByManagedConfiguration : IConfigurationLoader
    {
        #region Protected constants
        protected const string AccessKey = "AccessKey";
        protected const string LanguageKey = "LanguageKey";
        protected const string PasswordCheckDisplayedKey = "PasswordCheckDisplayedKey";
        protected const string PrintButtonDisplayedKey = "PrintButtonDisplayedKey";
        protected const string TraceLevelKey = "TraceLevelKey";
        protected const string UpdateServerKey = "UpdateServerKey";
        #endregion

        #region Properties
        /// <summary>
        /// Both services are assigned once in the constructor and shared by every method. Each
        /// getter makes its own call to the managed service, so nothing is cached between calls.
        /// </summary>
        protected ILogService _LogService;
        protected IManagedConfigurationService _ManagedConfigurationService;
        #endregion

        /// <summary>
        /// Constructor with All properties
        /// </summary>
        /// <param name="logService"></param>
        /// <param name="managedConfigurationService"></param>
        public ConfigurationLoaderByManagedConfiguration(ILogService logService,
            IManagedConfigurationService managedConfigurationService)
        {
            _LogService = logService;
            _ManagedConfigurationService = managedConfigurationService;
        }

        /// <summary>
        /// Check if at least one access exists
        /// </summary>
        /// <returns></returns>
        public virtual bool IsConfigurationExists()
        {
            // Any non-null access collection counts as existing, even an empty one. A failing
            // service call is logged and reported as false instead of being thrown.
            try
            {
                return _ManagedConfigurationService.GetAccesses() != null;
            }
            catch (Exception)
            {          
                _LogService.Error(Translator.Instance.Translate("UnableToRecoverAccessesFromManagedConfiguration"));
                return false;
            }
        }

        /// <summary>
        /// Create a configuration by recovering data theoretically by Managed Configuration
        /// </summary>
        /// <returns></returns>
        public virtual Configuration LoadConfiguration()
        {
             _LogService.Info(Translator.Instance.Translate("LoadingConfigFromManagedConfiguration"));

            // Arguments are evaluated left to right, so GetAccesses runs first. If it rethrows,
            // none of the other getters run and no configuration is created. The remaining five
            // getters catch the service's exceptions and fall back to defaults.
            Configuration configuration = ConfigurationFactory.New(GetAccesses(),
                                                                    GetLanguages(),
                                                                    GetLogLevel(),
                                                                    GetIsPasswordCheckDisplayed(),
                                                                    GetIsPrintButtonDisplayed(),
                                                                    GetUpdateServer());
            return configuration;
        }

        #region Protected methods
        /// <summary>
        /// Get access list from Managed Configuration
        /// </summary>
        /// <returns></returns>
        protected virtual ICollection<WebServiceAccess> GetAccesses()
        {
            try
            {
                return _ManagedConfigurationService.GetAccesses();
            }
            catch (Exception e)
            {
                // Unlike the other getters, there is no default for accesses. The error is logged
                // and the exception goes on to the caller, which aborts LoadConfiguration.
                _LogService.Error(Translator.Instance.Translate("ErrorRecoveringAccessesFromManagedConfiguration"));
                throw e;
            }
        }

        /// <summary>
        /// Get Languages list from Managed Configuration or Default Languages
        /// </summary>
        /// <returns></returns>
        protected virtual ICollection<LanguageConfig> GetLanguages()
        {
            try
            {
                // A null returned by the service is passed through unchanged. Only an exception
                // brings in the default language list.
                return _ManagedConfigurationService.GetLanguages();
            }
            catch (Exception)
            {
                _LogService.Error(Translator.Instance.Translate("ErrorRecoveringLanguagesFromManagedConfiguration"));
                return ConfigurationService.GetDefaultLanguages();
            }
        }

        /// <summary>
        /// Get Flag value IsPasswordCheckDisplayed from Managed Configuration or Default value
        /// </summary>
        /// <returns></returns>
        protected virtual bool GetIsPasswordCheckDisplayed()
        {
            try
            {
                // There are two different fallbacks. A null flag from the service becomes false,
                // while an exception returns ConfigurationService's default. For example, the
                // service returns null and the result is false; the service throws and the result
                // is GetDefaultIsPasswordCheckDisplayed().
                return _ManagedConfigurationService.GetIsPasswordCheckDisplayed() ?? false;
            }
            catch (Exception)
            {
                _LogService.Error(Translator.Instance.Translate("ErrorRecoveringFlagFromManagedConfiguration"));
                return ConfigurationService.GetDefaultIsPasswordCheckDisplayed();
            }
        }

        /// <summary>
        /// Get Flag value GetIsPrintButtonDisplayed from Managed Configuration or Default value
        /// </summary>
        /// <returns></returns>
        protected virtual bool GetIsPrintButtonDisplayed()
        {
            try
            {
                // Same pattern as the password flag: null gives false, and an exception gives the
                // ConfigurationService default. Both flags log the same translated message key, so
                // the log alone does not say which flag failed.
                return _ManagedConfigurationService.GetIsPrintButtonDisplayed() ?? false;
            }
            catch (Exception)
            {
                _LogService.Error(Translator.Instance.Translate("ErrorRecoveringFlagFromManagedConfiguration"));
                return ConfigurationService.GetDefaultIsPrintButtonDisplayed();
            }
        }

        /// <summary>
        /// Get Log Level from Managed Configuration or Default Log Level
        /// </summary>
        /// <returns></returns>
        protected virtual string GetLogLevel()
        {
            try
            {
              // The log level comes back as a plain string and is not validated here. A null
              // result is passed on as is, and only an exception switches to the default level.
              return _ManagedConfigurationService.GetLogLevel();
            }
            catch (Exception)
            {
                _LogService.Error(Translator.Instance.Translate("ErrorRecoveringLogLevelFromManagedConfiguration"));
                return ConfigurationService.GetDefaultLogLevel();
            }
        }

        /// <summary>
        /// Get the UpdateServer
        /// </summary>
        /// <returns></returns>
        protected virtual string GetUpdateServer()
        {
            try
            {
                // As with the log level, the service's string is returned unchecked. The
                // ConfigurationService default is used only when the call throws.
                return _ManagedConfigurationService.GetUpdateServer();
            }
            catch (Exception)
            {
                _LogService.Error(Translator.Instance.Translate("ErrorRecoveringUpdateServerFromManagedConfiguration"));
                return ConfigurationService.GetDefaultUpdateServer();
            }
        }
        #endregion
    }
}

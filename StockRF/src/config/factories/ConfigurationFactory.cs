/*
 * Central creation point for Configuration objects and for the loaders and saver that read and
 * write them. Each public static method forwards to a protected virtual method on the instance
 * held in m_CurrentFactory, so a subclass installed through ChangeImplementation can substitute
 * any product without changing callers. The default instance builds the concrete preference, XML
 * and managed-configuration classes directly. Because the current factory is a single static
 * field, a replacement affects every later call in the process, including the objects that
 * ConfigurationService and ConfigurationLoaderByXml create through it.
 */
using System;
using System.Collections.Generic;

using com.jallarel.dotnet.stockrf.config;
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf.logs;
using com.jallarel.dotnet.stocksrf.config.interfaces;
using com.jallarel.dotnet.stocksrf.config.services;
using com.jallarel.dotnet.stocksrf.services.interfaces;

namespace com.jallarel.dotnet.stocksrf.config.factories
{
	public class ConfigurationFactory
	{
		/// <summary>
		/// Initialized eagerly with the base class, so the static methods work before
		/// ChangeImplementation is ever called.
		/// </summary>
		protected static ConfigurationFactory m_CurrentFactory = new ConfigurationFactory();

		/// <summary>
		/// A null argument throws ArgumentNullException and leaves the current factory in place;
		/// objects already created keep what they were given, and only later calls use the new
		/// factory.
		/// </summary>
		public static void ChangeImplementation( ConfigurationFactory pNewFactory )
        {
            if (pNewFactory != null )
            {
                m_CurrentFactory = pNewFactory;
            }
            else
            {
                throw new ArgumentNullException();
            }
        }

		/// <summary>
		/// traceLevel comes before the two bool flags, and callers pass values by position, so
		/// swapping the two flags would still compile but would store each value in the other's
		/// place.
		/// </summary>
		public static Configuration New( ICollection<WebServiceAccess> accesses, ICollection<LanguageConfig> languages, string traceLevel, bool isPasswordCheckDisplayed, bool isPrintButtonDisplayed, string updateServerUrl)
        {
			return m_CurrentFactory.CreateNew( accesses, languages, traceLevel, isPasswordCheckDisplayed, isPrintButtonDisplayed, updateServerUrl );
        }

		public static IConfigurationLoader GetConfigurationLoaderByPreferences( ILogService logService )
		{
			return m_CurrentFactory.DoGetConfigurationLoaderByPreferences( logService );
		}

        public static IConfigurationLoader GetConfigurationLoaderByXml(ILogService logService, IFileAccessService accessFileService)
        {
            return m_CurrentFactory.DoGetConfigurationLoaderByXml(logService, accessFileService);
        }

        public static IConfigurationLoader GetConfigurationLoaderByManagedConfiguration(ILogService logService, IManagedConfigurationService managedConfigurationService)
        {
            return m_CurrentFactory.DoGetConfigurationLoaderByManagedConfiguration(logService, managedConfigurationService);
        }

        public static IConfigurationSaver GetConfigurationSaverToPreferences( ILogService logService )
		{
			return m_CurrentFactory.DoGetConfigurationSaverToPreferences( logService );
		}

		/// <summary>
		/// Override point for New; the arguments go to the Configuration constructor unchanged and
		/// in the same order.
		/// </summary>
		protected virtual Configuration CreateNew( ICollection<WebServiceAccess> accesses, ICollection<LanguageConfig> languages, string traceLevel, bool isPasswordCheckDisplayed, bool isPrintButtonDisplayed, string updateServerUrl )
		{
			return new Configuration( accesses, languages, traceLevel, isPasswordCheckDisplayed, isPrintButtonDisplayed, updateServerUrl );
		}

		/// <summary>
		/// Each Do method builds a fresh instance on every call and caches nothing, so two
		/// ConfigurationService objects never share a loader or saver.
		/// </summary>
		protected virtual IConfigurationLoader DoGetConfigurationLoaderByPreferences(ILogService logService)
		{
			return new ConfigurationLoaderByPreferences( logService );
		}

        protected virtual IConfigurationLoader DoGetConfigurationLoaderByXml(ILogService logService, IFileAccessService accessFileService)
        {
            return new ConfigurationLoaderByXml(logService, accessFileService);
        }

        protected virtual IConfigurationLoader DoGetConfigurationLoaderByManagedConfiguration(ILogService logService, IManagedConfigurationService managedConfigurationService)
        {
            return new ConfigurationLoaderByManagedConfiguration(logService, managedConfigurationService);
        }

        protected virtual IConfigurationSaver DoGetConfigurationSaverToPreferences(ILogService logService)
		{
			return new ConfigurationSaverToPreferences( logService );
		}
	}
}

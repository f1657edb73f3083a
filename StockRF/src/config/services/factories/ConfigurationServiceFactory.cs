/*
 * Creates the IConfigurationService used by the app through a replaceable static factory instance.
 * New forwards to the virtual CreateNew of m_CurrentFactory, which by default builds a
 * ConfigurationService. ChangeImplementation swaps that instance for every later call and rejects
 * null with ArgumentNullException. Unlike in ConfigurationFactory, the field is private, so
 * subclasses can override CreateNew but cannot read the current instance.
 */
using System;

using com.jallarel.dotnet.stocksrf.config.interfaces;
using com.jallarel.dotnet.stocksrf.config.services;
using com.jallarel.dotnet.stocksrf.logs;
using com.jallarel.dotnet.stocksrf.services.interfaces;

namespace com.jallarel.dotnet.stocksrf.config.services.factories
{
    public class ConfigurationServiceFactory
    {
		private static ConfigurationServiceFactory m_CurrentFactory = new ConfigurationServiceFactory();

        public static void ChangeImplementation(ConfigurationServiceFactory pNewFactory)
        {
            if (pNewFactory != null)
            {
                m_CurrentFactory = pNewFactory;
            }
            else
            {
                throw new ArgumentNullException();
            }
        }

		public static IConfigurationService New( ILogService logService, IFileAccessService fileAccessService, IManagedConfigurationService managedConfigurationService )
		{
			return m_CurrentFactory.CreateNew( logService, fileAccessService, managedConfigurationService );
		}

		protected virtual IConfigurationService CreateNew( ILogService logService, IFileAccessService fileAccessService, IManagedConfigurationService managedConfigurationService )
		{
			return new ConfigurationService( logService, fileAccessService, managedConfigurationService );
		}
    }
}

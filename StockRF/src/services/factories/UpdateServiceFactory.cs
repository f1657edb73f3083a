using com.jallarel.dotnet.stocksrf.services.interfaces;
using System;

namespace com.jallarel.dotnet.stocksrf.services.factories
{
    /// <summary>
    /// Update Service Factory.
    /// </summary>
    public class UpdateServiceFactory
    {
        /// <summary>
        /// The current factory.
        /// ex: Web
        /// </summary>
        private static UpdateServiceFactory m_CurrentFactory = new UpdateServiceFactory();

        /// <summary>
        /// Change the implementation.
        /// </summary>
        /// <param name="pNewFactory">The new factory.
        /// ex: Web</param>
        public static void ChangeImplementation(UpdateServiceFactory pNewFactory)
        {
            // Rejecting null here means m_CurrentFactory is never null, so New can always call
            // through it.
            if (pNewFactory != null)
            {
                // Every later call to New uses this factory, in place of the default one set when
                // the class loads.
                m_CurrentFactory = pNewFactory;
            }
            else
            {
                throw new ArgumentNullException();
            }
        }

        /// <summary>
        /// Create a new service.
        /// </summary>
        /// <param name="fileservice">The file service.</param>
        /// <returns>The service.</returns>
        public static UpdateService New(IFileInstallService fileservice)
        {
            // The file service is passed through unchanged, and the virtual CreateNew lets a
            // replacement factory decide how the update service is built around it.
            return m_CurrentFactory.CreateNew(fileservice);
        }

        /// <summary>
        /// Create the new service.
        /// </summary>
        /// <param name="fileservice">The file service.</param>
        /// <returns>The service.</returns>
        protected virtual UpdateService CreateNew(IFileInstallService fileservice)
        {
            // This is the default result, which hands the given file service straight to the
            // UpdateService constructor.
            return new UpdateService(fileservice);
        }
    }
}

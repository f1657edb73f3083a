using System;

namespace com.jallarel.dotnet.stocksrf.services.factories
{
    /// <summary>
    /// PalletService Factory.
    /// </summary>
    public class PalletServiceFactory
    {
        /// <summary>
        /// The current factory.
        /// ex: Web
        /// </summary>
        private static PalletServiceFactory m_CurrentFactory = new PalletServiceFactory();

        /// <summary>
        /// Change the implementation.
        /// </summary>
        /// <param name="pNewFactory">The new factory.
        /// ex: Web</param>
        public static void ChangeImplementation(PalletServiceFactory pNewFactory)
        {
            // Rejecting null here means m_CurrentFactory is never null, so New can always call
            // through it.
            if (pNewFactory != null)
            {
                // Every later call to New uses this factory in place of the default one.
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
        /// <returns>The service.</returns>
        public static PalletService New()
        {
            // This goes through the virtual CreateNew, so a subclass passed to
            // ChangeImplementation decides which service is built.
            return m_CurrentFactory.CreateNew();
        }

        /// <summary>
        /// Create the new service.
        /// </summary>
        /// <returns>The service.</returns>
        protected virtual PalletService CreateNew()
        {
            // This is the default result when ChangeImplementation has never been called.
            return new PalletService();
        }
    }
}

using System;

namespace com.jallarel.dotnet.stocksrf.services.factories
{
    /// <summary>
    /// InventorySessionService Factory.
    /// </summary>
    public class InventorySessionServiceFactory
    {
        /// <summary>
        /// The current factory.
        /// ex: Web
        /// </summary>
        private static InventorySessionServiceFactory m_CurrentFactory = new InventorySessionServiceFactory();

        /// <summary>
        /// Change the implementation.
        /// </summary>
        /// <param name="pNewFactory">The new factory.
        /// ex: Web</param>
        public static void ChangeImplementation(InventorySessionServiceFactory pNewFactory)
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
        /// <returns>The service.</returns>
        public static InventorySessionService New()
        {
            // The static entry point goes through the virtual CreateNew, so a subclass passed to
            // ChangeImplementation decides which service is built.
            return m_CurrentFactory.CreateNew();
        }

        /// <summary>
        /// Create the new service.
        /// </summary>
        /// <returns>The service.</returns>
        protected virtual InventorySessionService CreateNew()
        {
            // This is the default result when ChangeImplementation has never been called.
            return new InventorySessionService();
        }
    }
}

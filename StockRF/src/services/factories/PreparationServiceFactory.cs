using System;

namespace com.jallarel.dotnet.stocksrf.services.factories
{
    /// <summary>
    /// PreparationService Factory.
    /// </summary>
    public class PreparationServiceFactory
    {
        /// <summary>
        /// The current factory.
        /// ex: Web
        /// </summary>
        private static PreparationServiceFactory m_CurrentFactory = new PreparationServiceFactory();

        /// <summary>
        /// Change the implementation.
        /// </summary>
        /// <param name="pNewFactory">The new factory.
        /// ex: Web</param>
        public static void ChangeImplementation(PreparationServiceFactory pNewFactory)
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
        public static PreparationService New()
        {
            // The static entry point goes through the virtual CreateNew, so a subclass passed to
            // ChangeImplementation decides which service is built.
            return m_CurrentFactory.CreateNew();
        }

        /// <summary>
        /// Create the new service.
        /// </summary>
        /// <returns>The service.</returns>
        protected virtual PreparationService CreateNew()
        {
            // This is the default result when ChangeImplementation has never been called.
            return new PreparationService();
        }
    }
}

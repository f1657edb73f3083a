using System;

namespace com.jallarel.dotnet.stocksrf.services.factories
{
    /// <summary>
    /// SiteChange Service Factory.
    /// </summary>
    public class SiteChangeServiceFactory
    {
        /// <summary>
        /// The current factory.
        /// </summary>
        private static SiteChangeServiceFactory m_CurrentFactory = new SiteChangeServiceFactory();

        /// <summary>
        /// Change the implementation.
        /// </summary>
        /// <param name="pNewFactory">The new factory.</param>
        public static void ChangeImplementation(SiteChangeServiceFactory pNewFactory)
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
        public static SiteChangeService New()
        {
            // This goes through the virtual CreateNew, so a subclass passed to
            // ChangeImplementation decides which service is built.
            return m_CurrentFactory.CreateNew();
        }

        /// <summary>
        /// Create the new service.
        /// </summary>
        /// <returns>The service.</returns>
        protected virtual SiteChangeService CreateNew()
        {
            // This is the default result when ChangeImplementation has never been called.
            return new SiteChangeService();
        }
    }
}

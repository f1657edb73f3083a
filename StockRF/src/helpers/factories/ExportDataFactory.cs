using System;
using com.jallarel.dotnet.stocksrf.helpers;

namespace com.jallarel.dotnet.stocksrf.helpers.factories
{
    /// <summary>
    ///     Factory used to create ExportData instances.
    /// </summary>
    public class ExportDataFactory
    {
        /// <summary>
        ///     Current factory.
        /// </summary>
        private static ExportDataFactory m_CurrentFactory = new ExportDataFactory();

        /// <summary>
        ///     Changes the implementation of the ExportDataFactory factory.
        /// </summary>
        /// <param name="pNewFactory">New factory.</param>
        public static void ChangeImplementation(ExportDataFactory pNewFactory)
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

        /// <summary>
        /// Used by ExportData.GetInstance; changing the implementation after the first
        /// ExportData.Singleton access does not replace the cached instance.
        /// </summary>
        public static ExportData New()
        {
            return m_CurrentFactory.CreateNew();
        }

        /// <summary>
        /// Override to return a derived ExportData.
        /// </summary>
        protected virtual ExportData CreateNew()
        {
            return new ExportData();
        }
    }
}

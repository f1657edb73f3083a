/*
 * Creates PickedStockLine wrappers for a StockLine through one static, replaceable factory
 * instance, so a subclass can change how picked lines are made.
 */
using System;

using Newtonsoft.Json;

using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf.models.factories;

namespace com.jallarel.dotnet.stocksrf.models.factories
{
    public class PickedStockLineFactory
    {
        /// <summary>
        /// Shared by every caller; ChangeImplementation replaces it and rejects null with
        /// ArgumentNullException.
        /// </summary>
        private static PickedStockLineFactory m_CurrentFactory = new PickedStockLineFactory();

        public static void ChangeImplementation(PickedStockLineFactory pNewFactory)
        {
            if (pNewFactory != null) 
                m_CurrentFactory = pNewFactory;
            else
                throw new ArgumentNullException();
        }

        public static PickedStockLine New(StockLine stockLine)
        {
            return m_CurrentFactory.CreateNew(stockLine);
        }

        protected virtual PickedStockLine CreateNew(StockLine stockLine)
        {
            return new PickedStockLine(stockLine);
        }
    }
}

/*
 * Creates inventory session lines from a stock line and a status through a static factory instance
 * that ChangeImplementation can replace.
 */
using System;

namespace com.jallarel.dotnet.stocksrf.models.factories
{
    public class InventorySessionLineFactory
    {

        #region Variables statiques

        static private InventorySessionLineFactory m_CurrentFactory = new InventorySessionLineFactory();

        #endregion

        #region Méthodes statiques

        /// <summary>
        /// A null replacement throws, and the factory already installed stays in place.
        /// </summary>
        public static void ChangeImplementation(InventorySessionLineFactory pNewFactory)
        {
            if (pNewFactory != null)
                m_CurrentFactory = pNewFactory;
            else
                throw new ArgumentNullException();
        }

        public static InventorySessionLine New(StockLine stockLine, InventorySessionLine.ListInventoryStatus inventoryStatus)
        {
            return m_CurrentFactory.CreateNew(stockLine , inventoryStatus );
        }


        #endregion

        #region Méthodes protégées

        protected virtual InventorySessionLine CreateNew(StockLine stockLine, InventorySessionLine.ListInventoryStatus inventoryStatus)
        {
            return new InventorySessionLine( stockLine , inventoryStatus );
        }


        #endregion

    }
}

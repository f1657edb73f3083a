/*
 * Creates MenuRF instances through a static factory instance that ChangeImplementation can replace
 * with a subclass overriding CreateNew; passing null throws ArgumentNullException instead of
 * clearing the factory.
 */
using System;
using StockRF.models;
using com.jallarel.dotnet.stockrf.webservices;

namespace com.jallarel.dotnet.stocksrf.models.factories
{
    public class MenuRfFactory
    {
        private static MenuRfFactory m_CurrentFactory = new MenuRfFactory();

        public static void ChangeImplementation(MenuRfFactory pNewFactory)
        {
            if (pNewFactory == null)
            {
                throw new ArgumentNullException();
            }
            m_CurrentFactory = pNewFactory;
        }

        public static MenuRF New()
        {
            return m_CurrentFactory.CreateNew();
        }

        public virtual MenuRF CreateNew()
        {
            return new MenuRF();
        }
    }
}

/*
 * Creates Order objects from a code, a Customer and a status string, through a static factory
 * instance that ChangeImplementation can replace with a subclass overriding the protected
 * CreateNew; null replacements are rejected.
 */
using System;

namespace com.jallarel.dotnet.stocksrf.models.factories
{
    public class OrderFactory
    {
        private static OrderFactory m_CurrentFactory = new OrderFactory();

        public static void ChangeImplementation(OrderFactory pNewFactory)
        {
            if (pNewFactory == null)
            {
                throw new ArgumentNullException();
            }
            m_CurrentFactory = pNewFactory;
        }

        public static Order New(string pCode, Customer pClient, string pStatut)
        {
            return m_CurrentFactory.CreateNew(pCode, pClient, pStatut);
        }

        protected virtual Order CreateNew(string pCode, Customer pClient, string pStatut)
        {
            return new Order(pCode, pClient, pStatut);
        }
    }
}

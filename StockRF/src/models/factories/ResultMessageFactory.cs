/*
 * Creates ResultMessage objects, either empty or from a status flag and message text, through a
 * replaceable shared factory.
 */
using StockRF.models;
using System;

namespace com.jallarel.dotnet.stocksrf.models.factories
{
    public class ResultMessageFactory
    {
        private static ResultMessageFactory m_CurrentFactory = new ResultMessageFactory();

        /// <summary>
        /// Installs a subclass whose CreateNew overloads then serve both static New calls. A null
        /// argument throws ArgumentNullException.
        /// </summary>
        public static void ChangeImplementation(ResultMessageFactory pNewFactory)
        {
            if (pNewFactory != null)
            {
                m_CurrentFactory = pNewFactory;
                return;
            }
            throw new ArgumentNullException();
        }

        public static ResultMessage New()
        {
            return m_CurrentFactory.CreateNew();
        }

        public static ResultMessage New(bool status, string message)
        {
            return m_CurrentFactory.CreateNew(status, message);
        }

        protected virtual ResultMessage CreateNew()
        {
            return new ResultMessage();
        }

        protected virtual ResultMessage CreateNew(bool status, string message)
        {
            return new ResultMessage(status, message);
        }
    }
}

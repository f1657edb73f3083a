using com.jallarel.dotnet.stocksrf.models;
using System;
using System.Collections.Generic;

namespace com.jallarel.dotnet.stocksrf.entities.factories
{
    /// <summary>
    /// Fabrique de Client.
    /// </summary>
    public class CustomerFactory
    {
        /// <summary>
        /// Factory to use.
        /// </summary>
        private static CustomerFactory m_CurrentFactory = new CustomerFactory();

        /// <summary>
        /// The cache is static, so it is shared by every factory implementation and lives for the
        /// whole process.
        /// </summary>
        protected static Dictionary<String, Customer> m_Clients = new Dictionary<String, Customer>();

        /// <summary>
        /// Change implementation of the factory
        /// </summary>
        /// <param name="pNewFactory">New implementation of the gestion</param>
        public static void ChangeImplementation(CustomerFactory pNewFactory)
        {
            // A null factory is refused, so New always has an instance to call.
            if (pNewFactory != null)
            {
                m_CurrentFactory = pNewFactory;
            }
            else
            {
                throw new ArgumentNullException();
            }
        }

        public static Customer New(String pCode,
            String pName)
        {
            return
                m_CurrentFactory.CreateNew(
                    pCode, pName);
        }

        public static Customer New(String pCode,
            String pName, String pCodePostal, String pVille)
        {
            return
                m_CurrentFactory.CreateNew(
                    pCode, pName, pCodePostal, pVille);
        }

        #region Created Methods.
        /// <summary>
        /// Protected Method, Create a new customer or return the one cached for this code.
        /// </summary>
        /// <returns></returns>
        protected virtual Customer CreateNew(String pCode,
            String pName)
        {
            // The first call for a code wins. Later calls with the same code return the cached
            // customer and ignore the new name, postal code and city. A null code throws from the
            // dictionary.
            if (m_Clients.ContainsKey(pCode))
                return m_Clients[pCode];
            else
                m_Clients[pCode] = new Customer(pCode, pName);

            return m_Clients[pCode];
        }

        /// <summary>
        /// Protected Method, Create a new customer or return the one cached for this code.
        /// </summary>
        /// <returns></returns>
        protected virtual Customer CreateNew(String pCode,
            String pName, String pCodePostal, String pVille)
        {
            // The same cache serves both overloads. A customer first created without postal code
            // and city keeps lacking them even when later asked for with them.
            if (m_Clients.ContainsKey(pCode))
                return m_Clients[pCode];
            else
                m_Clients[pCode] = new Customer(pCode, pName, pCodePostal, pVille);

            return m_Clients[pCode];
        }
        #endregion
    }
}

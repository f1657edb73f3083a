using System;
using System.Collections.Generic;

namespace com.jallarel.dotnet.stocksrf.models.factories
{
	public class CustomerFactory
    {
        /// <summary>
        /// Implementation courante
        /// </summary>
        private static CustomerFactory m_CurrentFactory = new CustomerFactory();

        /// <summary>
        /// Customers are cached by code in a static dictionary, shared by every implementation that
        /// calls the base CreateNew.
        /// </summary>
        protected static Dictionary<string /*Code*/, Customer> m_Clients = new Dictionary<string, Customer>();

        /// <summary>
        /// Méthode permettant de changer l'implémentation utilisée lors de la création de nouvelles variables de type Customer
        /// </summary>
        /// <param name="pNewFactory">Nouvelle implémentation à utiliser lors de la création de nouvelles variables de type Customer</param>
        /// <exception cref="System.ArgumentNullException">pNewFactory est null</exception>
        public static void ChangeImplementation(CustomerFactory pNewFactory)
        {
            if (pNewFactory != null)
            {
                CustomerFactory.m_CurrentFactory = pNewFactory;
            }
            else
            {
                throw new System.ArgumentNullException();
            }
        }

        /// <summary>
        /// Instancie une nouvelle variable de type Customer à l'aide de l'implémentation courante
        /// </summary>
        /// <param name="pCode">Code du client</param>
        /// <param name="pName">Raison sociale du client</param>
        /// <returns>Client créé</returns>
        public static Customer New(string pCode, string pName)
        {
            return m_CurrentFactory.CreateNew( pCode, pName);
        }

        /// <summary>
        /// Instancie une nouvelle variable de type Customer
        /// </summary>
        /// <param name="pCode">Code du client</param>
        /// <param name="pName">Raison sociale du client</param>
        protected virtual Customer CreateNew(string pCode, string pName)
        {
            // The first name seen for a code wins. A later call with the same code and a different
            // name returns the earlier Customer unchanged. A null code throws
            // ArgumentNullException from the dictionary.
            if ( !m_Clients.ContainsKey(pCode) )
            {
                m_Clients[pCode] = new Customer( pCode, pName );       
            }

            return m_Clients[pCode];
        }
	}
}

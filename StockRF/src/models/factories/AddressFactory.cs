using System;

namespace com.jallarel.dotnet.stocksrf.models.factories
{
	/// <summary>
	/// Every New call goes through one static implementation. ChangeImplementation therefore
	/// affects every later creation in the process, and subclasses customise creation by overriding
	/// CreateNew.
	/// </summary>
	public class AddressFactory
	{
        /// <summary>
        /// Implementation courante
        /// </summary>
        private static AddressFactory m_CurrentFactory = new AddressFactory();

        /// <summary>
        /// Méthode permettant de changer l'implémentation utilisée lors de la création de nouvelles variables de type Address
        /// </summary>
        /// <param name="pNewFactory">Nouvelle implémentation à utiliser lors de la création de nouvelles variables de type Address</param>
        /// <exception cref="System.ArgumentNullException">pNewFactory est null</exception>
        public static void ChangeImplementation(AddressFactory pNewFactory)
        {
            if (pNewFactory != null)
            {
                AddressFactory.m_CurrentFactory = pNewFactory;
            }
            else
            {
                throw new System.ArgumentNullException();
            }
        }

        /// <summary>
        /// Instancie une nouvelle variable de type Address à l'aide de l'implémentation courante
        /// </summary>
        /// <param name="postalCode">Informations de l'adresse</param>
        /// <param name="city">Informations de l'adresse</param>
        /// <returns>Adresse créé</returns>
        public static Address New(string postalCode, string city)
        {
            // Addresses created before a change of implementation are not affected by it.
            return m_CurrentFactory.CreateNew( postalCode, city);
        }

        /// <summary>
		/// Instancie une nouvelle variable de type Address
		/// </summary>
        /// <param name="postalCode">Informations de l'adresse</param>
        /// <param name="city">Informations de l'adresse</param>
        /// <returns></returns>
        protected virtual Address CreateNew(string postalCode, string city)
        {
            // The default implementation returns a fresh instance on every call.
            return new Address(postalCode, city);
        }
    }
}

using System;

namespace com.jallarel.dotnet.stocksrf.models.factories
{
	/// <summary>
	/// Static factory for Carrier whose implementation can be replaced. ChangeImplementation swaps
	/// it for every later New call and rejects null.
	/// </summary>
	public class CarrierFactory
    {
        /// <summary>
        /// Implementation courante
        /// </summary>
        private static CarrierFactory m_CurrentFactory = new CarrierFactory();

        /// <summary>
        /// Méthode permettant de changer l'implémentation utilisée lors de la création de nouvelles variables de type Carrier
        /// </summary>
        /// <param name="pNewFactory">Nouvelle implémentation à utiliser lors de la création de nouvelles variables de type Carrier</param>
        /// <exception cref="System.ArgumentNullException">pNewFactory est null</exception>
        public static void ChangeImplementation(CarrierFactory pNewFactory)
        {
            if (pNewFactory != null)
            {
                CarrierFactory.m_CurrentFactory = pNewFactory;
            }
            else
            {
                throw new System.ArgumentNullException();
            }
        }

        /// <summary>
        /// Instancie une nouvelle variable de type Carrier à l'aide de l'implémentation courante
        /// </summary>
        /// <param name="pCode">Code du transporteur</param>
        /// <param name="pName">Raison sociale du transporteur</param>
        /// <returns>Transporteur créé</returns>
        public static Carrier New(string pCode, string pName)
        {
            return m_CurrentFactory.CreateNew( pCode, pName);
        }

        /// <summary>
        /// Instancie une nouvelle variable de type Carrier
        /// </summary>
        /// <param name="pCode">Code du transporteur</param>
        /// <param name="pName">Raison sociale du transporteur</param>
        protected virtual Carrier CreateNew(string pCode, string pName)
        {
            // Nothing is cached, so two calls with the same code return two distinct objects.
            return new Carrier( pCode, pName);
        }
	}
}

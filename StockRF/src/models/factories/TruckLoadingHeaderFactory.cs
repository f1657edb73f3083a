using System;

using com.jallarel.dotnet.stockrf.webservices;

namespace com.jallarel.dotnet.stocksrf.models.factories
{
    /// <summary>
    /// Factory permettant de créer une instance de type TruckLoadingHeader.
    /// </summary>
    public class TruckLoadingHeaderFactory
    {
    	/// <summary>
    	/// Fabrique courante des instances de type TruckLoadingHeader.
    	/// </summary>
    	protected static TruckLoadingHeaderFactory m_CurrentFactory = new TruckLoadingHeaderFactory();
        
    	/// <summary>
        /// Changement d'implémentation de la factory.
    	/// </summary>
    	/// <param name="pNewFactory">La nouvelle implémentation utilisée par la fabrique.</param>
    	/// <exception cref="ArgumentNullException">Exception levée si le paramètre pNewFactory est à null.</exception>
    	public static void ChangeImplementation(TruckLoadingHeaderFactory pNewFactory)
    	{
    		// A null factory is rejected so New can always delegate; the old one stays active on
    		// failure.
    		if(pNewFactory != null)
    		{
    			m_CurrentFactory = pNewFactory;
    		}
    		else
    		{
    			throw new ArgumentNullException();
    		}
    	}
    	
    	/// <summary>
        /// Création d'une instance de type TruckLoadingHeader.
    	/// </summary>
    	/// <returns>Renvoie une instance de type TruckLoadingHeader.</returns>
        public static TruckLoadingHeader New()
        {
            // Each call returns a new empty header built through the current implementation.
            return m_CurrentFactory.CreateNew();
        }
        
    	/// <summary>
        /// Création d'une instance de type TruckLoadingHeader.
    	/// </summary>
    	/// <returns>Renvoie une instance de type TruckLoadingHeader.</returns>
        protected virtual TruckLoadingHeader CreateNew()
        {
            return new TruckLoadingHeader();
        }
    }
}

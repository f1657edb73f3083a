using System;

using com.jallarel.dotnet.stockrf.webservices;

namespace com.jallarel.dotnet.stocksrf.models.factories
{
    /// <summary>
    /// Factory permettant de créer une instance de type Supplier.
    /// </summary>
    public class SupplierFactory
    {		
    	/// <summary>
    	/// Fabrique courante des instances de type Supplier.
    	/// </summary>
    	private static SupplierFactory m_CurrentFactory = new SupplierFactory();
    	
        /// <summary>
        /// Changement d'implémentation de la factory.
        /// </summary>
        /// <param name="pNewFactory">La nouvelle implémentation utilisée par la fabrique.</param>
    	/// <exception cref="ArgumentNullException">Exception levée si le paramètre pNewFactory est à null.</exception>
    	public static void ChangeImplementation(SupplierFactory pNewFactory)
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
        /// Création d'une instance de type Supplier à partir de son code et son nom.
        /// </summary>
        /// <param name="pCode">Le code de l'instance de type Supplier à charger.</param>
        /// <param name="pName">Le nom de l'instance de type Supplier à charger.</param>
        /// <returns>Renvoie une instance de type Supplier.</returns>
    	public static Supplier New(string pCode, string pName)
    	{
    		return m_CurrentFactory.CreateNew(pCode, pName);
    	}
		
    	/// <summary>
        /// Création d'une instance de type Supplier à partir de son code et son nom.
    	/// </summary>
    	/// <param name="pCode">Le code de l'instance de type Supplier à charger.</param>
    	/// <param name="pName">Le nom de l'instance de type Supplier à charger.</param>
    	/// <returns>Renvoie une instance de type Supplier.</returns>
		protected virtual Supplier CreateNew(string pCode, string pName)
		{
			// Overriding this method is the way to supply a derived Supplier to every caller.
			return new Supplier(pCode, pName);
		}
	}
}

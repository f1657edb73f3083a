using System;

using com.jallarel.dotnet.stockrf.webservices;

namespace com.jallarel.dotnet.stocksrf.models.factories
{
    /// <summary>
    /// Internal container packings factory.
    /// </summary>
    public class SubPackingFactory
    {
    	/// <summary>
    	/// Fabrique courante des instances de type SubPacking.
    	/// </summary>
    	protected static SubPackingFactory m_CurrentFactory = new SubPackingFactory();


    	/// <summary>
        /// Changement d'implémentation de la factory.
    	/// </summary>
    	/// <param name="pNewFactory">La nouvelle implémentation utilisée par la fabrique.</param>
    	/// <exception cref="ArgumentNullException">Exception levée si le paramètre pNewFactory est à null.</exception>
    	public static void ChangeImplementation(SubPackingFactory pNewFactory)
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
        /// Création d'une instance de type SubPacking.
    	/// </summary>
    	/// <param name="pParent">Le conteneur parent du conteneur interne.</param>
    	/// <param name="pCode">Le code de l'instance à créer.</param>
    	/// <param name="pPackaging">Le conditionnement de l'instance à créer.</param>
    	/// <returns>Renvoie une instance de type SubPacking.</returns>
        public static SubPacking New(OverPacking pParent, string pCode, Packaging pPackaging = null)
        {
            // The parent, code and packaging are passed as given; linking the sub packing to its
            // parent is up to the SubPacking constructor.
            return m_CurrentFactory.CreateNew(pParent, pCode, pPackaging);
        }
        
    	/// <summary>
        /// Création d'une instance de type SubPacking.
        /// </summary>
    	/// <param name="pParent">Le conteneur parent du conteneur interne.</param>
    	/// <param name="pCode">Le code de l'instance à créer.</param>
    	/// <param name="pPackaging">Le conditionnement de l'instance à créer.</param>
    	/// <returns>Renvoie une instance de type SubPacking.</returns>
        protected virtual SubPacking CreateNew(OverPacking pParent, string pCode, Packaging pPackaging)
        {
            return new SubPacking(pParent, pCode, pPackaging);
        }
    }
}

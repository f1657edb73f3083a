using System;
using System.Collections.Generic;

using com.jallarel.dotnet.stockrf.webservices;

namespace com.jallarel.dotnet.stocksrf.models.factories
{
	/// <summary>
	/// Fabrique chargé de la création d'instance de type StockLineFlag.
	/// </summary>
	public class StockLineFlagFactory
	{
    	/// <summary>
    	/// Fabrique courante des instances de type StockLineFlag.
    	/// </summary>
        private static StockLineFlagFactory m_CurrentFactory = new StockLineFlagFactory();

        /// <summary>
        /// Changement d'implémentation de la factory.
        /// </summary>
        /// <param name="pNewFactory">La nouvelle implémentation utilisée par la fabrique.</param>
    	/// <exception cref="ArgumentNullException">Exception levée si le paramètre pNewFactory est à null.</exception>
    	public static void ChangeImplementation(StockLineFlagFactory pNewFactory)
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
        /// Création d'une instance de type StockLineFlag sans flags.
    	/// </summary>
    	/// <returns>Renvoie une instance de type StockLineFlag.</returns>
		public static StockLineFlag New()
		{
			return m_CurrentFactory.CreateNew();
		}
		
    	/// <summary>
        /// Création d'une instance de type StockLineFlag à partir de la liste de flags.
    	/// </summary>
    	/// <param name="flags">Les flags de l'instance de type StockLineFlag à créer.</param>
    	/// <returns>Renvoie une instance de type StockLineFlag.</returns>
		public static StockLineFlag New(Dictionary<StockLineFlag.FlagList, bool> flags)
		{
			// The dictionary is passed as is to the StockLineFlag constructor; whether it is
			// copied depends on that constructor.
			return m_CurrentFactory.CreateNew(flags);
		}
		
    	/// <summary>
        /// Création d'une instance de type StockLineFlag sans flags.
    	/// </summary>
    	/// <returns>Renvoie une instance de type StockLineFlag.</returns>
		protected virtual StockLineFlag CreateNew()
		{
			// Overriding this method changes the flags every caller receives when none are given.
			return new StockLineFlag();
		}
		
    	/// <summary>
        /// Création d'une instance de type StockLineFlag à partir de la liste de flags.
    	/// </summary>
    	/// <param name="flags">Les flags de l'instance de type StockLineFlag à créer.</param>
    	/// <returns>Renvoie une instance de type StockLineFlag.</returns>
		protected virtual StockLineFlag CreateNew(Dictionary<StockLineFlag.FlagList, bool> flags)
		{
			return new StockLineFlag(flags);
		}
	}
}

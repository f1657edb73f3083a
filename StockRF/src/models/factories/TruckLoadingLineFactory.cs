using System;

using com.jallarel.dotnet.stockrf.webservices;

namespace com.jallarel.dotnet.stocksrf.models.factories
{
    /// <summary>
    /// Factory permettant de créer une instance de type TruckLoadingLine.
    /// </summary>
    public class TruckLoadingLineFactory
    {		
    	/// <summary>
    	/// Fabrique courante des instances de type TruckLoadingLine.
    	/// </summary>
    	private static TruckLoadingLineFactory m_CurrentFactory = new TruckLoadingLineFactory();
    	
        /// <summary>
        /// Changement d'implémentation de la factory.
        /// </summary>
        /// <param name="pNewFactory">La nouvelle implémentation utilisée par la fabrique.</param>
    	/// <exception cref="ArgumentNullException">Exception levée si le paramètre pNewFactory est à null.</exception>
    	public static void ChangeImplementation(TruckLoadingLineFactory pNewFactory)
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
        /// Création d'une instance de type TruckLoadingLine.
        /// </summary>
    	/// <param name="stockLine">La ligne de stock en référence.</param>
    	/// <param name="preparationSheetReference">La fiche de préparation en référence.</param>
    	/// <returns>Renvoie une instance de type TruckLoadingLine.</returns>
        public static TruckLoadingLine New(StockLine stockLine, PreparationSheet preparationSheetReference)
        {
            // The stock line and preparation sheet are handed over as they are, with no null check
            // here.
            return m_CurrentFactory.CreateNew(stockLine, preparationSheetReference);
        }
        
        /// <summary>
        /// Création d'une instance de type TruckLoadingLine.
        /// </summary>
    	/// <param name="stockLine">La ligne de stock en référence.</param>
    	/// <param name="preparationSheetReference">La fiche de préparation en référence.</param>
    	/// <returns>Renvoie une instance de type TruckLoadingLine.</returns>
        protected virtual TruckLoadingLine CreateNew(StockLine stockLine, PreparationSheet preparationSheetReference)
        {
            return new TruckLoadingLine(stockLine, preparationSheetReference);
        }
    }
}

using System;

using com.jallarel.dotnet.stockrf.webservices;

namespace com.jallarel.dotnet.stocksrf.models.factories
{
	/// <summary>
	/// Fabrique chargé de la création d'instance de type StockLine.
	/// </summary>
	public class StockLineFactory
	{
    	/// <summary>
    	/// Fabrique courante des instances de type StockLine.
    	/// </summary>
    	private static StockLineFactory m_CurrentFactory = new StockLineFactory();
    	
        /// <summary>
        /// Changement d'implémentation de la factory.
        /// </summary>
        /// <param name="pNewFactory">La nouvelle implémentation utilisée par la fabrique.</param>
    	/// <exception cref="ArgumentNullException">Exception levée si le paramètre pNewFactory est à null.</exception>
    	public static void ChangeImplementation(StockLineFactory pNewFactory)
    	{
    		// A null factory is rejected so New can always delegate; the previous implementation
    		// stays active on failure.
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
        /// Création d'une instance de type StockLine à partir de ses données.
    	/// </summary>
    	/// <param name="pSite">Le site de l'instance de type StockLine à créer.</param>
        /// <param name="pCode">Le code de l'instance de type StockLine à créer.</param>
        /// <param name="pArticle">L'article de l'instance de type StockLine à créer.</param>
        /// <param name="pLot">Le lot de l'instance de type StockLine à créer.</param>
        /// <param name="pNumeroSerie">Le numéro de série de l'instance de type StockLine à créer.</param>
        /// <param name="pPalette">La palette de l'instance de type StockLine à créer.</param>
        /// <param name="pIdentifiant2">Le numéro UniqueID de l'instance de type StockLine à créer.</param>
        /// <param name="pReferenceSRF">La référence VRAC_SRF de l'instance de type StockLine à créer.</param>
        /// <param name="pStatut">Le statut de l'instance de type StockLine à créer.</param>
        /// <param name="pEmplacement">L'emplacement de l'instance de type StockLine à créer.</param>
        /// <param name="pUniteConditionnement">L'unité de conditionnement de l'instance de type StockLine à créer.</param>
        /// <param name="pCoeffConditionnementStock">Le coefficient de conditionnement stock de l'instance de type StockLine à créer.</param>
        /// <param name="pQuantiteConditionnement">La quantité conditionnement de l'instance de type StockLine à créer.</param>
        /// <param name="pQuantiteStock">La quantité stock de l'instance de type StockLine à créer.</param>
        /// <param name="pQuantiteAllouee">La quantité allouee de l'instance de type StockLine à créer.</param>
    	/// <returns>Retourne une instance de type StockLine.</returns>
		public static StockLine New(Site pSite, long pCode, Item pArticle, Batch pLot, string pNumeroSerie, Pallet pPalette, string pIdentifiant2,
			                        string pReferenceSRF, StockStatus pStatut, Location pEmplacement, Unit pUniteConditionnement,
			                        decimal pCoeffConditionnementStock, decimal pQuantiteConditionnement, decimal pQuantiteStock,
			                        decimal pQuantiteAllouee)
		{
			// Arguments are passed through unchanged and in the same order; several callers give
			// null or empty values, so the StockLine constructor must accept them.
			return m_CurrentFactory.CreateNew(pSite, pCode, pArticle, pLot, pNumeroSerie, pPalette, pIdentifiant2, pReferenceSRF, pStatut, pEmplacement,
			                                  pUniteConditionnement, pCoeffConditionnementStock, pQuantiteConditionnement, pQuantiteStock, pQuantiteAllouee);
		}
		
    	/// <summary>
        /// Création d'une instance de type StockLine à partir de ses données.
    	/// </summary>
    	/// <param name="pSite">Le site de l'instance de type StockLine à créer.</param>
        /// <param name="pCode">Le code de l'instance de type StockLine à créer.</param>
        /// <param name="pArticle">L'article de l'instance de type StockLine à créer.</param>
        /// <param name="pLot">Le lot de l'instance de type StockLine à créer.</param>
        /// <param name="pNumeroSerie">Le numéro de série de l'instance de type StockLine à créer.</param>
        /// <param name="pPalette">La palette de l'instance de type StockLine à créer.</param>
        /// <param name="pIdentifiant2">Le numéro UniqueID de l'instance de type StockLine à créer.</param>
        /// <param name="pReferenceSRF">La référence VRAC_SRF de l'instance de type StockLine à créer.</param>
        /// <param name="pStatut">Le statut de l'instance de type StockLine à créer.</param>
        /// <param name="pEmplacement">L'emplacement de l'instance de type StockLine à créer.</param>
        /// <param name="pUniteConditionnement">L'unité de conditionnement de l'instance de type StockLine à créer.</param>
        /// <param name="pCoeffConditionnementStock">Le coefficient de conditionnement stock de l'instance de type StockLine à créer.</param>
        /// <param name="pQuantiteConditionnement">La quantité conditionnement de l'instance de type StockLine à créer.</param>
        /// <param name="pQuantiteStock">La quantité stock de l'instance de type StockLine à créer.</param>
        /// <param name="pQuantiteAllouee">La quantité allouee de l'instance de type StockLine à créer.</param>
    	/// <returns>Retourne une instance de type StockLine.</returns>
		protected virtual StockLine CreateNew(Site pSite, long pCode, Item pArticle, Batch pLot, string pNumeroSerie, Pallet pPalette,
		                                      string pIdentifiant2, string pReferenceSRF, StockStatus pStatut, Location pEmplacement,
		                                      Unit pUniteConditionnement, decimal pCoeffConditionnementStock, decimal pQuantiteConditionnement,
		                                      decimal pQuantiteStock, decimal pQuantiteAllouee)
		{
			// The derived quantities (available, SSCC, inventory line) are not arguments and must
			// be set by callers after creation.
			return new StockLine(pSite, pCode, pArticle, pLot, pNumeroSerie, pPalette, pIdentifiant2, pReferenceSRF, pStatut, pEmplacement,
			                     pUniteConditionnement, pCoeffConditionnementStock, pQuantiteConditionnement, pQuantiteStock, pQuantiteAllouee);
		}
	}
}

/*
 * Creates PreparationSheetLine objects through the static New, which forwards every argument
 * unchanged to the virtual CreateNew of a factory instance held in a static field.
 * ChangeImplementation swaps that instance, so a subclass can change how lines are built.
 */
using System;

namespace com.jallarel.dotnet.stocksrf.models.factories
{
    public class PreparationSheetLineFactory
    {
        /// <summary>
        /// A null argument throws ArgumentNullException and keeps the current factory.
        /// </summary>
        public static void ChangeImplementation(PreparationSheetLineFactory pNewFactory)
        {
            if (pNewFactory != null)
            {
                m_CurrentFactory = pNewFactory;
                return;
            }

            throw new ArgumentNullException();
        }

        public static PreparationSheetLine New(int pNumeroLigneInterne, int pNumeroLignePreparation, PreparationSheet pBonPreparation, bool pAllocationDetaillee, Location pEmplacement, decimal pQuantitePreparee, decimal pQuantiteTotaleAPreparer, int pCodeLigneStock, Batch pLot, Item pArticle, Pallet pPalette, decimal pQuantiteStock, decimal pQuantiteConditionnement, string pSousLot, string pNumeroSerie, Unit pUniteConditionnement, decimal pCoeffConditionnementStock, string pCommande)
        {
            return m_CurrentFactory.CreateNew(pNumeroLigneInterne, pNumeroLignePreparation, pBonPreparation, pAllocationDetaillee, pEmplacement, pQuantitePreparee, pQuantiteTotaleAPreparer, pCodeLigneStock, pLot, pArticle, pPalette, pQuantiteStock, pQuantiteConditionnement, pSousLot, pNumeroSerie, pUniteConditionnement, pCoeffConditionnementStock, pCommande);
        }

        /// <summary>
        /// The default implementation calls the PreparationSheetLine constructor with the same
        /// eighteen arguments in the same order, so an override receives them exactly as New was
        /// given them.
        /// </summary>
        protected virtual PreparationSheetLine CreateNew(int pNumeroLigneInterne, int pNumeroLignePreparation, PreparationSheet pBonPreparation, bool pAllocationDetaillee, Location pEmplacement, decimal pQuantitePreparee, decimal pQuantiteTotaleAPreparer, int pCodeLigneStock, Batch pLot, Item pArticle, Pallet pPalette, decimal pQuantiteStock, decimal pQuantiteConditionnement, string pSousLot, string pNumeroSerie, Unit pUniteConditionnement, decimal pCoeffConditionnementStock, string pCommande)
        {
            return new PreparationSheetLine(pNumeroLigneInterne, pNumeroLignePreparation, pBonPreparation, pAllocationDetaillee, pEmplacement, pQuantitePreparee, pQuantiteTotaleAPreparer, pCodeLigneStock, pLot, pArticle, pPalette, pQuantiteStock, pQuantiteConditionnement, pSousLot, pNumeroSerie, pUniteConditionnement, pCoeffConditionnementStock, pCommande);
        }

        /// <summary>
        /// Initialised to a plain factory, so New works before any ChangeImplementation call.
        /// </summary>
        private static PreparationSheetLineFactory m_CurrentFactory = new PreparationSheetLineFactory();


    }
}

/*
 * Creates ListToMoveLine objects through a static New that forwards to a shared, replaceable
 * factory instance. The default CreateNew passes every argument unchanged to the constructor, with
 * no caching, so each call yields a new line.
 */
using System;

namespace com.jallarel.dotnet.stocksrf.models.factories
{
	public class ListToMoveLineFactory
	{
		private static ListToMoveLineFactory m_CurrentFactory = new ListToMoveLineFactory();

		/// <summary>
		/// A null argument throws ArgumentNullException and keeps the current factory. Because the
		/// field is static, a swap applies to every later caller.
		/// </summary>
		public static void ChangeImplementation(ListToMoveLineFactory pNewFactory)
		{
			if (pNewFactory != null)
			{
				m_CurrentFactory = pNewFactory;
				return;
			}
			throw new ArgumentNullException();
		}

		/// <summary>
		/// The argument order must match CreateNew exactly, because each value is forwarded by
		/// position.
		/// </summary>
		public static ListToMoveLine New(ListToMove pListe, int pNumero, Location pEmplacement, Item pArticle, decimal pQuantitePrevue, Unit pUniteConditionnement, Location pEmplacementEnTete, int pPriorité, decimal pQuantiteTraitee, int pEtatLigne, Batch pLotLigne, Pallet pPalette)
		{
			return m_CurrentFactory.CreateNew(pListe, pNumero, pEmplacement, pArticle, pQuantitePrevue, pUniteConditionnement, pEmplacementEnTete, pPriorité, pQuantiteTraitee, pEtatLigne, pLotLigne, pPalette);
		}

		protected virtual ListToMoveLine CreateNew(ListToMove pListe, int pNumero, Location pEmplacement, Item pArticle, decimal pQuantitePrevue, Unit pUniteConditionnement, Location pEmplacementEnTete, int pPriorité, decimal pQuantiteTraitee, int pEtatLigne, Batch pLotLigne, Pallet pPalette)
		{
			return new ListToMoveLine(pListe, pNumero, pEmplacement, pArticle, pQuantitePrevue, pUniteConditionnement, pEmplacementEnTete, pPriorité, pQuantiteTraitee, pEtatLigne, pLotLigne, pPalette);
		}
	}
}

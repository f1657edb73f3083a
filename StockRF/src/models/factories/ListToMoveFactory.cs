/*
 * Creates ListToMove objects through a static entry point that forwards to a replaceable shared
 * factory instance. A subclass installed by ChangeImplementation can override CreateNew, while the
 * default passes every argument unchanged to the constructor.
 */
using System;

namespace com.jallarel.dotnet.stocksrf.models.factories
{
	public class ListToMoveFactory
	{
		private static ListToMoveFactory m_CurrentFactory = new ListToMoveFactory();

		/// <summary>
		/// A null argument throws ArgumentNullException and leaves the current factory in place.
		/// </summary>
		public static void ChangeImplementation(ListToMoveFactory pNewFactory)
		{
			if (pNewFactory != null)
			{
				m_CurrentFactory = pNewFactory;
				return;
			}
			throw new ArgumentNullException();
		}

		public static ListToMove New(Site pSite, DateTime pDateTraitement, string pCode, string pRole, User pPreparateur, ListToMove.ListStatus pEtat, int pPriorite, string pDesignation, int pTran1N)
		{
			return m_CurrentFactory.CreateNew(pSite, pDateTraitement, pCode, pRole, pPreparateur, pEtat, pPriorite, pDesignation, pTran1N);
		}

		protected virtual ListToMove CreateNew(Site pSite, DateTime pDateTraitement, string pCode, string pRole, User pPreparateur, ListToMove.ListStatus pEtat, int pPriorite, string pDesignation, int pTran1N)
		{
			return new ListToMove(pSite, pDateTraitement, pCode, pRole, pPreparateur, pEtat, pPriorite, pDesignation, pTran1N);
		}
	}
}

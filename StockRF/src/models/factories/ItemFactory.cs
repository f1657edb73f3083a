/*
 * Caches Item instances by code in a static dictionary shared by every factory instance, so each
 * New overload returns the same object for a given code. On a repeat call the overload overwrites
 * only the properties it receives on that cached object; properties it does not receive keep their
 * earlier values. The static entry points delegate to a replaceable current factory.
 */
using System;
using System.Collections.Generic;

namespace com.jallarel.dotnet.stocksrf.models.factories
{
	public class ItemFactory
	{
		protected static ItemFactory m_CurrentFactory = new ItemFactory();

		/// <summary>
		/// Shared cache keyed by item code. For example, New("A1", "Bolt", u) followed by New("A1",
		/// "Screw") returns one object whose Designation is now "Screw" and whose packaging unit is
		/// still u.
		/// </summary>
		protected static Dictionary<string, Item> m_Articles = new Dictionary<string, Item>();

		/// <summary>
		/// A null argument throws ArgumentNullException and keeps the current factory.
		/// </summary>
		public static void ChangeImplementation(ItemFactory pNewFactory)
		{
			if (pNewFactory != null)
			{
				m_CurrentFactory = pNewFactory;
				return;
			}
			throw new ArgumentNullException();
		}

		public static Item New(string pCode, string pDesignation, Unit pUnite)
		{
			return m_CurrentFactory.CreateNew(pCode, pDesignation, pUnite);
		}

		public static Item New(string pCode, string pDesignation, Unit pUnite, bool pGestionSSCC)
		{
			return m_CurrentFactory.CreateNew(pCode, pDesignation, pUnite, pGestionSSCC);
		}

		public static Item New(string pCode, string pDesignation)
		{
			return m_CurrentFactory.CreateNew(pCode, pDesignation);
		}

		public static Item New(string pCode, Unit pUnite)
		{
			return m_CurrentFactory.CreateNew(pCode, pUnite);
		}

		public static Item New(string pCode)
		{
			return m_CurrentFactory.CreateNew(pCode);
		}

		/// <summary>
		/// An existing entry is updated in place rather than replaced, so references already held
		/// elsewhere see the new designation and unit. A null code makes the Dictionary lookup
		/// throw ArgumentNullException.
		/// </summary>
		protected virtual Item CreateNew(string pCode, string pDesignation, Unit pUnite)
		{
			if (m_Articles.ContainsKey(pCode))
			{
				m_Articles[pCode].Designation = pDesignation;
				m_Articles[pCode].UniteConditionnement = pUnite;
				return m_Articles[pCode];
			}
			m_Articles[pCode] = new Item(pCode, pDesignation, pUnite);
			return m_Articles[pCode];
		}

		protected virtual Item CreateNew(string pCode, string pDesignation, Unit pUnite, bool pGestionSSCC)
		{
			if (m_Articles.ContainsKey(pCode))
			{
				m_Articles[pCode].Designation = pDesignation;
				m_Articles[pCode].UniteConditionnement = pUnite;
				m_Articles[pCode].GestionSSCC = pGestionSSCC;
				return m_Articles[pCode];
			}
			m_Articles[pCode] = new Item(pCode, pDesignation, pUnite, pGestionSSCC);
			return m_Articles[pCode];
		}

		protected virtual Item CreateNew(string pCode, string pDesignation)
		{
			if (m_Articles.ContainsKey(pCode))
			{
				m_Articles[pCode].Designation = pDesignation;
				return m_Articles[pCode];
			}
			m_Articles[pCode] = new Item(pCode, pDesignation);
			return m_Articles[pCode];
		}

		protected virtual Item CreateNew(string pCode, Unit pUnite)
		{
			if (m_Articles.ContainsKey(pCode))
			{
				m_Articles[pCode].UniteConditionnement = pUnite;
				return m_Articles[pCode];
			}
			m_Articles[pCode] = new Item(pCode, pUnite);
			return m_Articles[pCode];
		}

		/// <summary>
		/// The code-only overload returns a cached item unchanged, with all earlier properties
		/// kept.
		/// </summary>
		protected virtual Item CreateNew(string pCode)
		{
			if (m_Articles.ContainsKey(pCode))
			{
				return m_Articles[pCode];
			}
			m_Articles[pCode] = new Item(pCode);
			return m_Articles[pCode];
		}
	}
}

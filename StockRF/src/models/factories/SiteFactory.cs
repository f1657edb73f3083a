using System;
using System.Collections.Generic;

using com.jallarel.dotnet.stockrf.webservices;

namespace com.jallarel.dotnet.stocksrf.models.factories
{
	/// <summary>
	/// Factory chargé de la création des instances de type Site.
	/// </summary>
	public class SiteFactory
	{		
    	/// <summary>
    	/// Fabrique courante des instances de type Site.
    	/// </summary>
    	private static SiteFactory m_CurrentFactory = new SiteFactory();
    	
        /// <summary>
        /// Changement d'implémentation de la factory.
        /// </summary>
        /// <param name="pNewFactory">La nouvelle implémentation utilisée par la fabrique.</param>
    	/// <exception cref="ArgumentNullException">Exception levée si le paramètre pNewFactory est à null.</exception>
    	public static void ChangeImplementation(SiteFactory pNewFactory)
    	{
    		// A null factory is rejected so every static entry point can dereference
    		// m_CurrentFactory without a check; the previous implementation stays in place when
    		// the exception is thrown.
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
        /// Création d'une instance de type Site à partir de son code et son nom.
    	/// </summary>
    	/// <param name="pCode">Le code de l'instance de type Site à charger.</param>
        /// <param name="pNom">Le nom de l'instance de type Site à charger.</param>
        /// <returns>Renvoie une instance de type Site.</returns>
    	public static Site New(string pCode, string pNom)
    	{
    		// All public creation goes through the current implementation, so a subclass installed
    		// with ChangeImplementation changes what every caller receives.
    		return m_CurrentFactory.CreateNew(pCode, pNom);
    	}
    	
    	/// <summary>
    	/// Création d'une instance de type Site à partir de son code et son nom.
    	/// </summary>
    	/// <param name="pCode">Le code de l'instance de type Site à charger.</param>
    	/// <param name="pNom">Le nom de l'instance de type Site à charger.</param>
    	/// <param name="pZone">La zone reliée à l'instance de type Site à charger.</param>
    	/// <param name="pNomZone">Le nom de la zone reliée à l'instance de type Site à charger.</param>
    	/// <returns>Renvoie une instance de type Site.</returns>
    	public static Site New(string pCode, string pNom, string pZone, string pNomZone)
    	{
    		return m_CurrentFactory.CreateNew(pCode, pNom, pZone, pNomZone);
    	}
    	
		/// <summary>
		/// Retourne la liste des origines (sites d'origine en gestion) configurées dans X3.
		/// </summary>
		/// <returns>Renvoie la liste des origines (sites d'origine en gestion) configurées dans X3.</returns>
		public static List<Site> ListeOrigines
		{
			get
			{
				// The origin list is loaded once and then served from the static cache;
				// ForceReload has no effect on it.
				return m_CurrentFactory.GetListeOrigines;
			}
		}
		
		/// <summary>
		/// Retourne la liste des sites de destination
		/// </summary>
		/// <returns>Renvoie la liste des sites de destination.</returns>
		public static List<Site> ListeDestinations
		{
			get
			{
				// Each read may call the web service when the destination list is not cached or
				// ForceReload is set, so callers in a loop should keep the returned list.
				return m_CurrentFactory.GetListeDestinations;
			}
		}
		
		/// <summary>
		/// Forcer la recharge de la liste lors de la prochaine requête sur ListeDestinations.
		/// </summary>
		public static bool ForceReload { get; set; }

    	/// <summary>
        /// Création d'une instance de type Site à partir de son code et son nom.
    	/// </summary>
    	/// <param name="pCode">Le code de l'instance de type Site à charger.</param>
        /// <param name="pNom">Le nom de l'instance de type Site à charger.</param>
        /// <returns>Renvoie une instance de type Site.</returns>
    	protected virtual Site CreateNew(string pCode, string pNom)
    	{
    		return new Site(pCode, pNom);
    	}
    	
    	/// <summary>
    	/// Création d'une instance de type Site à partir de son code et son nom.
    	/// </summary>
    	/// <param name="pCode">Le code de l'instance de type Site à charger.</param>
    	/// <param name="pNom">Le nom de l'instance de type Site à charger.</param>
    	/// <param name="pZone">La zone reliée à l'instance de type Site à charger.</param>
    	/// <param name="pNomZone">Le nom de la zone reliée à l'instance de type Site à charger</param>
    	/// <returns>Renvoie une instance de type Site.</returns>
    	protected virtual Site CreateNew(string pCode, string pNom, string pZone, string pNomZone)
    	{
    		return new Site(pCode, pNom, pZone, pNomZone);
    	}
    	
		/// <summary>
		/// Retourne la liste des origines (sites d'origine en gestion) configurées dans X3.
		/// </summary>
		/// <returns>Renvoie la liste des origines (sites d'origine en gestion) configurées dans X3.</returns>
		protected virtual List<Site> GetListeOrigines
		{
			get
			{
				if(m_ListeOrigines == null)
				{
					// Origins and destinations come from the same XLISFCY service, told apart only
					// by the XTYPE value passed here.
					m_ListeOrigines = GetListe("O");
				}
				return m_ListeOrigines;
			}
		}
		
		/// <summary>
		/// Retourne la liste des sites de destination
		/// </summary>
		/// <returns>Renvoie la liste des sites de destination.</returns>
		protected virtual List<Site> GetListeDestinations
		{
			get
			{
				// A reload is done when nothing is cached yet or when ForceReload was set since
				// the last read.
				if(m_ListeDestinations == null || ForceReload)
				{
					// The flag is cleared before the call, so a failing web service leaves it
					// false and the next read keeps the previous list.
					ForceReload = false;
					m_ListeDestinations = GetListe("D");
				}
				return m_ListeDestinations;
			}
		}
		
		/// <summary>
		/// Retourne la liste des sites en gestion configurés dans X3.
		/// </summary>
		/// <returns>Renvoie la liste des sites en gestion configurés dans X3.</returns>
		protected virtual List<Site> GetListe(string pType)
		{
			// An absent result table gives an empty list, which is then cached as a valid answer
			// and not fetched again.
			List<Site> lResult = new List<Site>();
			
			SubProgSimpleParams lParams = new SubProgSimpleParams();
			lParams.Set("XTYPE", pType);
			
			WebService lDestinationSitesWS = new WebService("XLISFCY", lParams);
			VerticalApp.WebServiceServerManager.Execute(lDestinationSitesWS);
			
			X3Table lResultWS = lDestinationSitesWS.GetTable();
			if(lResultWS != null)
			{
				foreach(X3TableLine lLine in lResultWS.Lines)
				{
					// Lines are built through m_CurrentFactory rather than this instance, so a
					// replaced implementation shapes the sites even when the list is fetched by
					// another instance; zone data is never filled here.
					lResult.Add(m_CurrentFactory.CreateNew(lLine.Get("XFCY"), lLine.Get("XFCYNAM")));
				}
			}
			
			return lResult;
		}

		/// <summary>
		/// These caches are static and so shared by every implementation; swapping the factory does
		/// not clear them.
		/// </summary>
		protected static List<Site> m_ListeOrigines = null;
		protected static List<Site> m_ListeDestinations = null;
	}
}

using System;
using System.Collections.Generic;
using System.Linq;

using com.jallarel.dotnet.stockrf.webservices;

namespace com.jallarel.dotnet.stocksrf.models.factories
{
    /// <summary>
    /// Factory permettant de créer un statut de stock.
    /// </summary>
    public class StockStatusFactory
    {
    	/// <summary>
    	/// Fabrique courante des instances de type StockStatus.
    	/// </summary>
    	private static StockStatusFactory m_CurrentFactory = new StockStatusFactory();
    	
        /// <summary>
        /// Changement d'implémentation de la factory.
        /// </summary>
        /// <param name="pNewFactory">La nouvelle implémentation utilisée par la fabrique.</param>
    	/// <exception cref="ArgumentNullException">Exception levée si le paramètre pNewFactory est à null.</exception>
    	public static void ChangeImplementation(StockStatusFactory pNewFactory)
    	{
    		// A null factory is rejected so Get, New and AllStatus can always delegate; the old
    		// one stays active on failure.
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
        /// Chargement d'une instance de type StockStatus.
        /// </summary>
    	/// <param name="pCode">Le code de l'instance.</param>
    	/// <returns>Retourne une instance de StockStatus.</returns>
        public static StockStatus Get(string pCode)
        {
            // Returns null when no loaded status has this code; the comparison is exact and case
            // sensitive.
            return m_CurrentFactory.GetStockStatus(pCode);
        }

        /// <summary>
        /// Création d'une instance de type StockStatus.
        /// </summary>
    	/// <param name="pCode">Le code de l'instance.</param>
    	/// <param name="pDescription">La description de l'instance.</param>
    	/// <returns>Retourne une instance de StockStatus.</returns>
    	public static StockStatus New(string pCode, string pDescription)
    	{
    		return m_CurrentFactory.CreateNew(pCode, pDescription);
    	}
    	
    	/// <summary>
        /// Liste de tous les status de stock en base.
    	/// </summary>
    	/// <returns>Renvoie la liste de tous les status de stock en base.</returns>
    	public static IEnumerable<StockStatus> AllStatus()
    	{
    		return m_CurrentFactory.GetAllStatus();
    	}
    	
        /// <summary>
        /// Chargement d'une instance de type StockStatus.
        /// </summary>
    	/// <param name="pCode">Le code de l'instance.</param>
    	/// <returns>Retourne une instance de StockStatus.</returns>
        protected virtual StockStatus GetStockStatus(string pCode)
        {
            // The first call loads the full list from the service, so a lookup can cost a web
            // service call.
            return GetAllStatus().FirstOrDefault(s => s.Code.Equals(pCode));
        }

        /// <summary>
        /// Créé une instance de StockStatus.
        /// </summary>
    	/// <param name="pCode">Le code de l'instance.</param>
    	/// <param name="pDescription">La description de l'instance.</param>
    	/// <returns>Retourne une instance de StockStatus.</returns>
        protected virtual StockStatus CreateNew(string pCode, string pDescription)
        {
            return new StockStatus(pCode, pDescription);
        }
        
    	/// <summary>
        /// Liste de tous les status de stock en base.
    	/// </summary>
    	/// <returns>Renvoie la liste de tous les status de stock en base.</returns>
    	protected virtual IEnumerable<StockStatus> GetAllStatus()
    	{
    		if(!_AllStatusLoaded)
    		{
    			// Loading happens once per factory instance; a replacement factory starts unloaded
    			// and calls the service again.
    			LoadAllStatus();
    		}
    		
    		return _AllStatusList;
    	}
    	
    	/// <summary>
        /// Chargement de la liste des instances de StockStatus en base.
    	/// </summary>
    	protected virtual void LoadAllStatus()
    	{
    		// Loading is split into parameters, service and result steps so each can be overridden
    		// on its own.
    		LoadAllStatusResult(LoadAllStatusWebService(LoadAllStatusParams()));
    	}
    	
        /// <summary>
        /// Renvoie les paramètres du chargement de la liste des instances de StockStatus en base.
        /// </summary>
        /// <returns>Renvoie une instance de type SubProgSimpleParams contenant la liste des status de stocks.</returns>
    	protected virtual SubProgSimpleParams LoadAllStatusParams()
    	{
    		SubProgSimpleParams lParams = new SubProgSimpleParams();
			// The list depends on user, site, role and option at the time of the first load, and
			// is not refreshed when they change.
			lParams.Set("XUSER", User.Current.Code);
			lParams.Set("XSITE", User.Current.Site.Code);
			lParams.Set("XROLE", NavigationManager.CurrentRoleCode);
			lParams.Set("XOPTION", NavigationManager.CurrentOptionCode);
			
			return lParams;
    	}
    	
    	/// <summary>
        /// Renvoie le web service de chargement de la liste des instances de StockStatus en base.
        /// </summary>
        /// <param name="parameters">Les paramètres du web service à charger.</param>
		/// <returns>Renvoie une instance de type WebService contenant le chargement de la liste des status de stocks.</returns>
    	protected virtual WebService LoadAllStatusWebService(SubProgSimpleParams parameters)
    	{
    		return new WebService("XX1HTSTAS", parameters);
    	}
    	
    	/// <summary>
        /// Retourne le résultat du chargement de la liste des status de stocks.
    	/// </summary>
    	/// <param name="statusListWS">Le web service de chargement de la liste des status de stocks.</param>
    	protected virtual void LoadAllStatusResult(WebService statusListWS)
    	{
    		VerticalApp.WebServiceServerManager.Execute(statusListWS);
			// Select is lazy: statuses are rebuilt through New on each enumeration, so instances
			// differ between lookups; a null table throws here.
			_AllStatusList = statusListWS.GetTable().Lines.Select(line =>
			                                          {
			                                          	return New(line.Get("XSTA"), line.Get("XSTADES"));
			                                          });
			// Set after the result is assigned, so a failing call leaves the list marked unloaded
			// and the next request retries.
			_AllStatusLoaded = true;
    	}
    	
    	protected IEnumerable<StockStatus> _AllStatusList;
    	protected bool _AllStatusLoaded;
    }
}

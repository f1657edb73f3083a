/*
 * Sends a scanned value with the current user to the XCHGSITZON subprogram and builds a site from
 * the site and zone fields it returns. When isActive is true, it also applies the result to
 * User.Current. The returned table, if any, becomes the forbidden function list and rebuilds role
 * options. Then the user's site is replaced and SiteFactory.ForceReload is set.
 */
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.models.factories;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using StockRF.models;
using System.Collections.Generic;

namespace com.jallarel.dotnet.stocksrf.services
{
    /// <summary>
    /// Gestion des interactions avec XCHGSITZON
    /// </summary>
    public class SiteChangeService : ISiteChangeService
    {

        /// <summary>
        /// Appeler la transaction XCHGSITZON puis, si actif, mettre à jour le site et les fonctions interdites de l'utilisateur
        /// </summary>
        public virtual Site SiteChange(string scan, bool isActive)
        {
            SubProgSimpleParams parameters = new SubProgSimpleParams();
            parameters.Set("XUSER", User.Current.Code);
            parameters.Set("XSCAN", scan);
            WebService siteChangeWS = new WebService("XCHGSITZON", parameters);
            VerticalApp.WebServiceServerManager.Execute(siteChangeWS);
            // The site is built and returned whether or not isActive is set. With isActive false,
            // User.Current is left unchanged.
            Site scannedOrNewSite = SiteFactory.New(
                siteChangeWS.GetField("XSITE"),
                siteChangeWS.GetField("XNOMSITE"),
                siteChangeWS.GetField("XZONE"),
                siteChangeWS.GetField("XNOMZONE"));
            if (isActive)
            {
                // on met à jour la table des fonctions interdites
                X3Table x3TableAccessKO = siteChangeWS.GetTable();
                if (x3TableAccessKO != null)
                {
                    List<string> forbiddenFunctions = new List<string>();
                    // Called once before the loop, and only when a table came back.
                    RoleRfFactory.RazOptions();
                    foreach (X3TableLine ln in x3TableAccessKO.Lines)
                    {
                        string functionSite = ln.Get("XTFCINT");
                        forbiddenFunctions.Add(functionSite);
                        string optionCode = ln.Get("XTFOPTION");
                        // A line with an empty option code still adds its function to the
                        // forbidden list but creates no option.
                        if (!string.IsNullOrEmpty(optionCode))
                        {
                            string optionLibelle = ln.Get("XTFLIBOPT");
                            int roleCode = ln.GetInt32("XTFROLE");
                            // The option is attached to the role given by XTFROLE.
                            RoleRF role = RoleRfFactory.Get(roleCode);
                            OptionRF option = OptionRfFactory.New(optionCode, optionLibelle, role);
                            role.AddOption(option);
                        }
                    }
                    // Replaces the previous list rather than merging. When no table came back, the
                    // old list is kept.
                    User.Current.ForbiddenFunctions = forbiddenFunctions;
                }
                User.Current.Site = scannedOrNewSite;
                SiteFactory.ForceReload = true;
            }
            return scannedOrNewSite;

        }
    }
}

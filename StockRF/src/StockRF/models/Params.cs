/*
 * Holds site-wide settings as static values shared by the whole application. They keep their
 * defaults (false, 0 and an empty string) until GetFromX3 runs. That call needs User.Current and
 * its Site to be set; it calls XPARAMSRF with the user and site codes and overwrites all three
 * values.
 */
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf;
using com.jallarel.dotnet.stockrf.webservices;

namespace StockRF.models
{
    public class Params
    {
        private static bool m_IsMultiPreparateur = false;
        public static bool IsMultiPreparateur
        {
            get
            {
                return m_IsMultiPreparateur;
            }
        }

        private static int m_AutomaticLogOffDelay = 0;
        public static int AutomaticLogOffDelay
        {
            get
            {
                return m_AutomaticLogOffDelay;
            }
        }
        
        private static string m_TruckLoadingLocation = "";
        public static string TruckLoadingLocation
        {
            get
            {
                return m_TruckLoadingLocation;
            }
        }
        
        /// <summary>
        /// Each call replaces every value, so calling it again after a change of user or site
        /// reloads the settings.
        /// </summary>
        internal static void GetFromX3()
        {
            var WSParam = new SubProgSimpleParams();
            WSParam.Set("XUSER", User.Current.Code);
            WSParam.Set("XSITE", User.Current.Site.Code);
            var result = new WebService("XPARAMSRF", WSParam);
            VerticalApp.WebServiceServerManager.Execute(result);
            m_IsMultiPreparateur = result.GetBoolean("XMULTIPRE");
            m_AutomaticLogOffDelay = result.GetInt32("XX1HOFFTIM");
            m_TruckLoadingLocation = result.GetField("XDSTEMP");
        }
    }
}

/*
 * Calls test subprograms on the server: XTSTDATA with the current user and site, repeated by
 * getData, and XTESTIMP with the current user only. Neither call reads anything back.
 */
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using System.Threading.Tasks;

namespace com.jallarel.dotnet.stocksrf.services
{
    /// <summary>
    /// Gestion des appels suer XTSTDATA
    /// </summary>
    public class TestDataService : ITestDataService
    {
        public bool runGetData { get; set; }
        public int countCall { get; set; }

        /// <summary>
        /// Appel successif 1000 fois à getListLocations
        /// </summary>
        public virtual async Task getData()
        {
            // Each call is awaited before the next starts, so the 1000 calls run one after another
            // on thread pool threads, not in parallel.
            for (int j = 0; j < 1000; j++)
            {
                await Task.Run(() => getListLocations());
            }
        }

        public virtual void getListLocations()
        {
            // Parameters
            SubProgSimpleParams parameters = new SubProgSimpleParams();

            // fields
            parameters.Set("XUSER", User.Current.Code);
            // User.Current and its Site are dereferenced, so both must be set.
            parameters.Set("XSITE", User.Current.Site.Code);
            // Paylod execution
            WebService locationSearchWS = new WebService("XTSTDATA", parameters);

            VerticalApp.WebServiceServerManager.Execute(locationSearchWS);

        }
        /// <summary>
        /// XTESTIMP : teste l'impression
        /// </summary>
        public virtual void PrintTest()
        {
            // Parameters
            SubProgSimpleParams parameters = new SubProgSimpleParams();

            // fields
            parameters.Set("XUSER", User.Current.Code);
            // Paylod execution
            WebService locationSearchWS = new WebService("XTESTIMP", parameters);
            VerticalApp.WebServiceServerManager.Execute(locationSearchWS);
        }

    }
}

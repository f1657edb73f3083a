/*
 * Loads one menu's local entries from the server and indexes them by their numeric code. The
 * caller supplies the factory that turns each returned line into a MenuLocal.
 */
using System;
using System.Collections.Generic;
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.models.factories;
using StockRF.models;

namespace com.jallarel.dotnet.stocksrf.services
{
    public class MenuLocalService
    {
        /// <summary>
        /// Get liste of custom menu local configuration in X3
        /// </summary>
        /// <param name="menuCode"></param>
        /// <param name="currentFactory"></param>
        /// <returns></returns>
        public virtual Dictionary<int, MenuLocal> GetMenuLocalValues(int menuCode, IMenuLocalFactory currentFactory)
        {
            Dictionary<int, MenuLocal> results = new Dictionary<int, MenuLocal>();

            /////////////////////////////////////////////////////////////////
            ///Web service call
            ///
            SubProgSimpleParams subProgParams;
            subProgParams = new SubProgSimpleParams();

            subProgParams.Set("XMENULOC", menuCode);

            WebService ws = new WebService("XGETVALML", subProgParams);
            VerticalApp.WebServiceServerManager.Execute(ws);


            /////////////////////////////////////////////////////////////////
            ///Process web service return
            ///
            foreach (X3TableLine dtr in ws.GetTable().Lines)
            {
                // Each returned line's XCODE becomes both the dictionary key and the first factory
                // argument. A non-numeric code throws FormatException. A repeated code makes
                // Dictionary.Add throw ArgumentException, so no partial result is returned.
                results.Add(Convert.ToInt32(dtr.Get("XCODE")),
                            currentFactory.CreateNew(Convert.ToInt32(dtr.Get("XCODE")), dtr.Get("XLIBELLE")));
            }

            return results;
        }
    }
}

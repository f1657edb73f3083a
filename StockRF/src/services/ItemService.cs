/*
 * Reads item data from the server through named web services. GetDetailArticle fills an Item's
 * management flags, stock unit and packaging units, and GetLots lists the item's batches. GetUnits
 * formats the stock and packaging units as display texts, loading details first when the stock
 * unit is missing.
 */
using System;
using System.Collections.Generic;
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.models.factories;
using com.jallarel.dotnet.stocksrf.services.interfaces;

namespace com.jallarel.dotnet.stocksrf.services
{
	public class ItemService : IItemService
{
	public virtual void GetDetailArticle(Item pItem, bool pForceReload)
    {
        // Cette information ne changeant jamais, nous avons mis en place un cache des détails pour une consultation unique à l'article.
        if (pItem.AreDetailsAllreadyLoaded && !pForceReload)
        {
            return;
        }

        // Details are fetched for the current user's site, so User.Current and its Site must be
        // set.
        SubProgSimpleParams spParamsBase = new SubProgSimpleParams();
        spParamsBase.Set("XITMREF", pItem.Code);
        spParamsBase.Set("XSITE", User.Current.Site.Code);

        WebService ws = new WebService("XITMDET", spParamsBase);
        VerticalApp.WebServiceServerManager.Execute(ws);

        var vProductDescription = ws.GetField("XITMDES");
        var vManagedInUnit = ws.GetBoolean("XGESUNITE");
        var vManagedInLocation = ws.GetBoolean("XGESEMP");
        var vManagedInLot = ws.GetBoolean("XGESLOT");
        var vManagedInSLot = ws.GetBoolean("XGESSLO");
        var vManagedInSerialNumber = ws.GetBoolean("XGESSERIE");
        var vManagedInPallet = ws.GetBoolean("XGESPAL");
        var vManagedInHSDat = ws.GetBoolean("XGESSHIDAT");
        pItem.UniteStock = UnitFactory.Get(ws.GetField("XSTU"));

        pItem.Designation = vProductDescription;
        pItem.UsesPackagingUnit = vManagedInUnit;
        pItem.UsesLocation = vManagedInLocation;
        pItem.UsesLot = vManagedInLot;
        pItem.UsesSublot = vManagedInSLot;
        pItem.UsesSerialNumber = vManagedInSerialNumber;
        pItem.UsesPallet = vManagedInPallet;
        pItem.UsesExpiryDate = vManagedInHSDat;

        // The loaded flag is set before the packaging units are rebuilt. Later calls without
        // pForceReload return early at the top.
        pItem.AreDetailsAllreadyLoaded = true;
        // Clearing first drops units left from an earlier load. Rows are keyed by unit code, so
        // when a code repeats, the last row wins.
        pItem.UnitesConditionnement.Clear();

        X3Table table = ws.GetTable();
        if (table != null)
        {
            foreach (X3TableLine ligne in table.Lines)
            {
                pItem.UnitesConditionnement[ligne.Get("XUNIUC")] = UnitFactory.Get(ligne.Get("XUNIUC"), ligne.GetDecimal("XCOEUC"), ligne.GetBoolean("XCOEFFMOD"));
            }
        }
    }

    public virtual List<Batch> GetLots(Item pItem)
    {
        var returnedBatches = new List<Batch>();

        SubProgSimpleParams spParams = new SubProgSimpleParams();
        spParams.Set("XITMREF", pItem.Code);

        WebService ws = new WebService("XLISLOTITM", spParams);
        VerticalApp.WebServiceServerManager.Execute(ws);

        X3Table table = ws.GetTable();

        if (table != null)
        {
            foreach (X3TableLine line in table.Lines)
            {
                var vLot = line.Get("XLOT");
                // Every batch gets a date wrapped as nullable, so the date passed on is never null
                // here.
                var vH = new DateTime?(line.GetDate("XSHLDAT"));
                var vSlo = line.Get("XSLOT");

                // Rows with an empty lot number are skipped. When the table is missing, the result
                // is an empty list.
                if (vLot != "")
                {
                    returnedBatches.Add(BatchFactory.New(vLot, vSlo, vH, pItem));
                }
            }
        }
        return returnedBatches;
    }

    public virtual List<string> GetUnits(Item pItem)
    {
        var returnedUnit = new List<string>();

        // A missing stock unit forces a reload, even when details are already flagged as loaded.
        if (pItem.UniteStock == null)
        {
            this.GetDetailArticle(pItem, true);
        }


        // The stock unit code always comes first. Each other packaging unit follows as a text
        // built with its coefficient, which ToString formats under the current culture.
        returnedUnit.Add(pItem.UniteStock.Code);

        foreach (string key in pItem.UnitesConditionnement.Keys)
        {
            if (pItem.UnitesConditionnement[key].Code != pItem.UniteStock.Code)
            {
                var coef = pItem.UnitesConditionnement[key].Coefficient.ToString();
                //Exemple PAL = 1.5 UVT
                var unit = pItem.UnitesConditionnement[key].Code + " = " + coef + " " + pItem.UniteStock.Code;
                returnedUnit.Add(unit);
            }
        }
        return returnedUnit;
    }

}
}

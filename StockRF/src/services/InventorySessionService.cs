/*
 * Manages one inventory counting session on a handheld client. It keeps the selected transaction,
 * session, line and batch list as mutable state, and talks to the server by filling
 * SubProgSimpleParams, running a named WebService through VerticalApp.WebServiceServerManager and
 * reading fields back. A session is picked with VerifyInventorySessionFromTransaction, scans
 * become stock lines through RechercheInventaire, and typed quantities go through
 * IsValidInventoryQuantityDecimal and ChangeInventoryLineQuantityAndStatus. DoUpdateInventory then
 * normalises the lines with ConvertInventoryLinesQuantity, sends them as one table and stores the
 * returned line counts on the session. Validation failures are reported by appending text to
 * ControlMessages, not by exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.models.factories;
using com.jallarel.dotnet.stocksrf.services.factories;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.translations;


namespace com.jallarel.dotnet.stocksrf.services
{
	public class InventorySessionService : IInventorySessionService
{
	public static string
		InventorySessionServiceKey = "InventorySessionServiceKey",
		InventorySessionSelectedBatchKey = "InventorySessionSelectedBatchKey",
		InventorySessionSelectedLineKey = "InventorySessionSelectedLineKey";

	/// <summary>
	/// Sentinel quantity for lines left without a count. Because it is negative, it can never come
	/// from a typed value: IsInventoryQuantityNotNull rejects anything below zero.
	/// </summary>
	public static decimal UnchangedQuantity = -1;

	public virtual InventorySessionTransaction InventorySessionTransaction { get; set; }

    public virtual InventorySession InventorySession { get; set; }

    public virtual InventorySessionLine InventoryLine { get; set; }

    public virtual string Scan { get; set; }

    public virtual string Emplacement { get; set; }

    public virtual List<string> ControlMessages { get; set; }
    /// <summary>
    /// Null when ControlMessages is null. On an empty list First() throws
    /// InvalidOperationException, so read it only after a validation method has added a message.
    /// </summary>
    public virtual string FirstControlMessage => ControlMessages?.First();

    public virtual string NavigationBackfromCounting { get; set; }

    public virtual List<Batch> ItemBatchList { get; set; }

    protected IUnitService _UnitService;
    protected IItemService _ItemService;

    /// <summary>
    /// Starts with an empty message list and gets the unit and item services from their factories,
    /// so every validation method can append to ControlMessages and call those services without
    /// further setup.
    /// </summary>
    public InventorySessionService()
    {
        ControlMessages = new List<string>();
        _UnitService = UnitServiceFactory.New();
        _ItemService = ItemServiceFactory.New();
    }

    public virtual bool IsInventorySessionValid()
    {
        return InventorySession != null;
    }

    /// <summary>
    /// Matches the session on its list number. When nothing matches, Find yields null, which
    /// IsInventorySessionValid then reports as false. InventorySessionTransaction must already be
    /// set.
    /// </summary>
    public virtual void VerifyInventorySessionFromTransaction(string scan)
    {
        InventorySession = InventorySessionTransaction.GetInventorySession().Find((t) => t.NumeroListe == scan);
    }

    //""Méthodes du Service""

    public virtual List<InventorySessionLine> GetCountedLines()
    {
        // A line counts only when it and its stock line exist and the stock line's
        // QuantitePrelevee is zero or more. A fresh list is returned, which is empty when no line
        // qualifies.
        var countedLines = new List<InventorySessionLine>();

        foreach (var line in InventorySessionTransaction.InventorySessionLines)
        {
            if (line != null && line.StockLine != null && line.StockLine.QuantitePrelevee >= 0)
                countedLines.Add(line);
        }
        return countedLines;
    }

    public virtual void LoadItemDetails(Item item)
    {
        // Fills the batch list that GetInventoryBatchByCode searches, so call this before that
        // lookup.
        this.ItemBatchList = _ItemService.GetLots(item);
    }

    protected virtual bool IsInventoryQuantityNotNull(string textValue)
    {
        // Parses with Convert.ToDecimal under the current culture, and any parse or overflow
        // exception yields false. A null string converts to 0 and so passes. Examples: "12.5"
        // gives true, "-3" gives false and "abc" gives false.
        decimal inventoryQuantity;
        try
        {
            inventoryQuantity = Convert.ToDecimal(textValue);
        }
        catch (Exception)
        {
            return false;
        }

        return inventoryQuantity >= 0;
    }

    /// <summary>
    /// Méthode VALIDER DU SERVICE
    /// </summary>
    public virtual void DoUpdateInventory(List<InventorySessionLine> pTableau)
    {
        // Conversion des quantités
        pTableau = ConvertInventoryLinesQuantity(pTableau);

        #region PARAMETRES
        // The lines were normalised just above, before any parameter is built. Each XQTYPCU is
        // therefore already in the stock line's packaging unit, or is the -1 sentinel for
        // unchanged lines, and the caller's list is changed in place. Header values come from
        // InventorySession, which must be set.
        SubProgSimpleParams spParams = new SubProgSimpleParams();
        spParams.Set("XNUMSES", InventorySession.Numero);
        spParams.Set("XNUMLIS", InventorySession.NumeroListe);
        spParams.Set("XCONTEX", InventorySession.GetIntFromListContext(InventorySession.Contexte).ToString());
        spParams.Set("XTYPINVEN", InventorySession.GetIntFromListInventoryType(InventorySession.TypeInventaire).ToString());
        spParams.Set("XNBCOMPT", InventorySession.NumeroComptage.ToString());
        // Cumulative mode is sent as "2" and non-cumulative mode as "1".
        spParams.Set("XX1HCUMQ", InventorySession.CumulQuantite ? "2" : "1");

        // The table is sized to the line count and gets exactly one row per line, in list order.
        // An empty list sends an empty table.
        spParams.Table = new X3Table(pTableau.Count, "E2");
        for (int index = 0; index <= pTableau.Count - 1; index++)
        {
            // Each row reads StockLine and InventoryUnit without null checks, so both must be set
            // on every line.
            X3TableLine line = new X3TableLine();
            line.Add("XNEWLIN", InventorySessionLine.GetIntFromListOriginScan(pTableau[index].InventoryStatus)); //Origine du scan
            line.Add("XPALNUM", pTableau[index].StockLine.CodePalette);
            line.Add("XCTRNUM", pTableau[index].StockLine.Identifiant2);
            line.Add("XLOCINV", pTableau[index].StockLine.CodeEmplacement);
            line.Add("XITMNUM", pTableau[index].StockLine.NumeroLigneInventaire);
            line.Add("XLOT", pTableau[index].StockLine.NumeroLot);
            line.Add("XITMREF", pTableau[index].StockLine.CodeArticle);
            line.Add("XPCU", pTableau[index].InventoryUnit.Code);
            line.Add("XQTYPCU", pTableau[index].InventoryQuantity);
            line.Add("XSTA", pTableau[index].StockLine.CodeStatut);
            // The sub-lot is sent as an empty string when the stock line has no Lot.
            line.Add("XSLO", pTableau[index].StockLine.Lot != null ? pTableau[index].StockLine.Lot.SousLot : "");
            line.Add("XSERNUM", pTableau[index].StockLine.NumeroSerie);
            line.Add("XCOEFF", pTableau[index].StockLine.CoeffConditionnementStock);
            spParams.Table.Add(line);
        }
        #endregion

        WebService ws = new WebService("XVALINVEN", spParams);
        VerticalApp.WebServiceServerManager.Execute(ws);

        // The counts are read only after Execute returns, and they overwrite the session's line
        // totals with the values the server answered.
        InventorySession.NombreLignes = ws.GetInt32("XNBLIGINV");
        InventorySession.NombreLignesComptees = ws.GetInt32("XNBLIGCPT");
    }

    /// <summary>
    /// Changes each line in place and returns the same list. Unchanged lines get the -1 sentinel.
    /// Modified lines have their typed quantity converted from their own unit into the stock line's
    /// packaging unit. In both cases the line's unit becomes that packaging unit. Any other status,
    /// such as New, keeps its quantity and unit as typed.
    /// </summary>
    public virtual List<InventorySessionLine> ConvertInventoryLinesQuantity(List<InventorySessionLine> inventorySessionLines)
    {
        foreach (var inventoryLine in inventorySessionLines)
        {
            if (inventoryLine.InventoryStatus.Equals(InventorySessionLine.ListInventoryStatus.Unchanged))
            {
                inventoryLine.InventoryQuantity = UnchangedQuantity;
                inventoryLine.InventoryUnit = inventoryLine.StockLine.UniteConditionnement;
            }

            if (inventoryLine.InventoryStatus.Equals(InventorySessionLine.ListInventoryStatus.Modified))
            {
                inventoryLine.InventoryQuantity = _UnitService.ConvertQuantity(inventoryLine.InventoryQuantity, inventoryLine.InventoryUnit, inventoryLine.StockLine.UniteConditionnement);
                inventoryLine.InventoryUnit = inventoryLine.StockLine.UniteConditionnement;
            }
        }

        return inventorySessionLines;
    }

    /// <summary>
    /// Méthode Valider du Modèle
    /// </summary>
    public virtual StockLine RechercheInventaire(Site pSite, string pScan, bool pNorme128)
    {
        #region PARAMETRES

        // Resolves a scan within the current list at the given site, sending the 128 flag as "1"
        // or "0". InventorySession must be set, and it is also changed further down through
        // OrigineScan.
        SubProgSimpleParams spParams = new SubProgSimpleParams();
        spParams.Set("XFCY", pSite.Code);
        spParams.Set("XNUMLIS", InventorySession.NumeroListe);
        spParams.Set("XSCAN", pScan);
        spParams.Set("XTF128", pNorme128 ? "1" : "0");

        WebService ws = new WebService("XSCANINV", spParams);
        VerticalApp.WebServiceServerManager.Execute(ws);
        #endregion

        long idStockEntity = ws.GetInt64("XSTOCOU");

        Pallet entityPallet = PalletFactory.New(ws.GetField("XSSCC"), pSite);

        Location entityLocation = LocationFactory.New(ws.GetField("XLOC"));

        decimal vQuantityConditionnement = ws.GetDecimal("XQTYUC");
        decimal vQuantityStock = ws.GetDecimal("XQTYUS");
        // Ratio of stock quantity to packaging quantity, where a zero packaging quantity is
        // replaced by 1 to avoid dividing by zero. Example: XQTYUS 24 and XQTYUC 2 give 12, while
        // XQTYUS 24 and XQTYUC 0 give 24.
        decimal vCoefFromVous = vQuantityStock / (vQuantityConditionnement != 0 ? vQuantityConditionnement : 1);

        // The same coefficient goes to the unit and to the stock line, so both agree on the
        // conversion.
        Unit entityConditionningUnit = UnitFactory.Get(ws.GetField("XPCU"), vCoefFromVous);

        Item entityItem = ItemFactory.New(ws.GetField("XITMREF"), ws.GetField("XITMDES"), entityConditionningUnit);

        Batch entityLot = BatchFactory.New(ws.GetField("XLOT"), ws.GetField("XSLOT"), entityItem);

        string vSerialNumber = ws.GetField("XSERNUM");

        StockStatus statut = StockStatusFactory.New(ws.GetField("XSTA"), "");

        var tfVous = ws.GetInt32("XTFORI");

        StockLine returnedStockLine = StockLineFactory.New(pSite, idStockEntity, entityItem, entityLot, vSerialNumber,
                                                   entityPallet, "", "", statut, entityLocation, entityConditionningUnit,
                                                   vCoefFromVous, vQuantityConditionnement, vQuantityStock, 0);

        // This writes to the shared session: the scan origin returned by the server is stored
        // there, not on the returned stock line.
        InventorySession.OrigineScan = InventorySession.GetListOriginScanFromInt(tfVous);

        return returnedStockLine;
    }

    /// <summary>
    /// Sends the scanned value as a pallet number to XSSCCSTKCT and returns the XCTRNUM field from
    /// the answer.
    /// </summary>
    public virtual string GetCtrnum(string pScan)
    {
        #region PARAMETRES
        SubProgSimpleParams spParams = new SubProgSimpleParams();
        spParams.Set("XPALNUM", pScan);

        WebService ws = new WebService("XSSCCSTKCT", spParams);
        VerticalApp.WebServiceServerManager.Execute(ws);
        #endregion

        return ws.GetField("XCTRNUM");
    }

    /// <summary>
    /// Submits the line's identifiers to XVALINFOS and reads nothing back. Pallet, second
    /// identifier, location, lot and sub-lot fall back to empty strings when absent, but Site,
    /// Article and Statut are read directly and must be set. The list number comes from the session
    /// argument, not from the InventorySession property.
    /// </summary>
    public virtual void ControleInformations(InventorySessionLine inventorySessionLine, InventorySession inventorySession)
    {
        #region PARAMETRES
        SubProgSimpleParams spParams = new SubProgSimpleParams();
        spParams.Set("XLISNUM", inventorySession.NumeroListe);
        spParams.Set("XFCY", inventorySessionLine.StockLine.Site.Code);
        spParams.Set("XPALNUM", inventorySessionLine.StockLine.Palette != null ? inventorySessionLine.StockLine.Palette.Code : "");
        spParams.Set("XCTRNUM", inventorySessionLine.StockLine.Identifiant2 != null ? inventorySessionLine.StockLine.Identifiant2 : "");
        spParams.Set("XITMREF", inventorySessionLine.StockLine.Article.Code);
        spParams.Set("XLOC", inventorySessionLine.StockLine.Emplacement != null ? inventorySessionLine.StockLine.Emplacement.Code : "");
        spParams.Set("XLOT", inventorySessionLine.StockLine.Lot != null ? inventorySessionLine.StockLine.Lot.Numero : "");
        spParams.Set("XSLO", inventorySessionLine.StockLine.Lot != null ? inventorySessionLine.StockLine.Lot.SousLot : "");
        spParams.Set("XSERNUM", inventorySessionLine.StockLine.NumeroSerie);
        spParams.Set("XSTA", inventorySessionLine.StockLine.Statut.Code);
        WebService ws = new WebService("XVALINFOS", spParams);
        VerticalApp.WebServiceServerManager.Execute(ws);
        #endregion
    }

    /// <summary>
    /// Unlike ControleInformations, the location is not null-checked here, so the stock line must
    /// have an Emplacement, and InventoryUnit must be set too. Nothing is read back from XCTLLOC.
    /// </summary>
    public virtual void LocationControl(InventorySessionLine inventorySessionLine, bool pType)
    {
        #region PARAMETRES
        SubProgSimpleParams spParams = new SubProgSimpleParams();
        spParams.Set("XLOC", inventorySessionLine.StockLine.Emplacement.Code);
        spParams.Set("XSTOFCY", inventorySessionLine.StockLine.Site.Code);
        spParams.Set("XITMREF", inventorySessionLine.StockLine.Article.Code);
        spParams.Set("XQTY", inventorySessionLine.InventoryQuantity);
        spParams.Set("XPCU", inventorySessionLine.InventoryUnit.Code);
        spParams.Set("XTYP", pType ? "1" : "2");  //"1" --> Inventory image, "2" --> stock

        WebService ws = new WebService("XCTLLOC", spParams);
        VerticalApp.WebServiceServerManager.Execute(ws);
        #endregion
    }

    public virtual bool SessionHasLine()
    {
        // False when no transaction is selected. When a transaction is set, its line list must be
        // non-null.
        return InventorySessionTransaction != null && InventorySessionTransaction.InventorySessionLines.Count > 0;
    }
    /// <summary>
    /// Runs the non-negative parse check first, then parses again and checks the value against the
    /// line's current InventoryUnit. Unparsable or negative text returns false without adding a
    /// message, while unit failures add one through IsDetailLineQuantityValid.
    /// </summary>
    public virtual bool IsValidInventoryQuantityDecimal(string textValue, InventorySessionLine line)
    {
        if (IsInventoryQuantityNotNull(textValue))
        {
            decimal inventoryQuantity = Convert.ToDecimal(textValue);
            return IsDetailLineQuantityValid(line, inventoryQuantity, line.InventoryUnit);
        }
        return false;
    }

    // Vérifie que la ligne a une quantitée conforme à l'unité de conditionnement
    public virtual bool IsDetailLineQuantityValid(InventorySessionLine inventoryLine, decimal lineQuantity, Unit unit)
    {
        // New lines skip every check, including the serial-number and unit rules.
        if (inventoryLine.InventoryStatus.Equals(InventorySessionLine.ListInventoryStatus.New))
        {
            return true;
        }

        // Makes sure the item's flags are loaded. ItemService marks the item once it is loaded, so
        // the server is called only on first use.
        _ItemService.GetDetailArticle(inventoryLine.StockLine.Article, false);

        // A serial-managed item allows at most 1. Example: 2 is rejected with the SerialQte
        // message before any unit conversion.
        if (inventoryLine.StockLine.Article.UsesSerialNumber && lineQuantity > 1)
        {
            ControlMessages.Add(message.ResourceManager.GetString("SerialQte", Config.SelectedLanguage));
            return false;
        }

        // The quantity is expressed in the packaging unit before the check, so a value typed in
        // another unit is judged against the packaging unit.
        decimal quantityConverted = _UnitService.ConvertQuantity(lineQuantity, unit, inventoryLine.StockLine.UniteConditionnement);

        var result = _UnitService.IsQuantityCongruentToUnit(quantityConverted, inventoryLine.StockLine.UniteConditionnement);

        if (!result)
        {
            // The message ends with the packaging unit code. Messages pile up across calls,
            // because nothing here clears ControlMessages.
            string errorMessage = message.ResourceManager
                .GetString("UnauthorizedNumberOfDecimalsForTheUnit", Config.SelectedLanguage)
                + " " + inventoryLine.StockLine.UniteConditionnement.Code;
            ControlMessages.Add(errorMessage);
        }
        return result;
    }

    public virtual ElementTransactionRF GetColumnsForNewInventoryLine(InventorySessionLine inventoryNewLine)
    {
        // Builds the request from the new line's stock line. Lot and pallet fall back to empty
        // strings, while Site, Article, Statut, Emplacement and UniteConditionnement must be set.
        // InventorySessionTransaction supplies the transaction code.
        SubProgSimpleParams spParams = new SubProgSimpleParams();
        spParams.Set("XTF", InventorySessionTransaction.Code);
        spParams.Set("XSTOFCY", inventoryNewLine.StockLine.Site.Code);
        spParams.Set("XSTOCOU", inventoryNewLine.StockLine.Code);
        spParams.Set("XITMREF", inventoryNewLine.StockLine.Article.Code);
        spParams.Set("XLOT", (inventoryNewLine.StockLine.Lot != null) ? inventoryNewLine.StockLine.Lot.Numero : string.Empty);
        spParams.Set("XSERNUM", inventoryNewLine.StockLine.NumeroSerie);
        spParams.Set("XPALNUM", (inventoryNewLine.StockLine.Palette != null) ? inventoryNewLine.StockLine.Palette.Code : string.Empty);
        spParams.Set("XCTRNUM", (inventoryNewLine.StockLine.Identifiant2));
        spParams.Set("XREFSRF", inventoryNewLine.StockLine.ReferenceSRF);
        spParams.Set("XSTA", inventoryNewLine.StockLine.Statut.Code);
        spParams.Set("XLOC", inventoryNewLine.StockLine.Emplacement.Code);
        spParams.Set("XPCU", inventoryNewLine.StockLine.UniteConditionnement.Code);
        spParams.Set("XPCUSTUCOE", inventoryNewLine.StockLine.UniteConditionnement.Coefficient);
        spParams.Set("XQTYPCU", inventoryNewLine.StockLine.QuantiteConditionnement);

        WebService ws = new WebService("XCOLLINSTO", spParams);
        VerticalApp.WebServiceServerManager.Execute(ws);

        string column1 = ws.GetField("XCOLONNE1");
        string column2 = ws.GetField("XCOLONNE2");
        string column3 = ws.GetField("XCOLONNE3");
        string column4 = ws.GetField("XCOLONNE4");
        string column5 = ws.GetField("XCOLONNE5");
        string column6 = ws.GetField("XCOLONNE6");
        string column7 = ws.GetField("XCOLONNE7");
        string column8 = ws.GetField("XCOLONNE8");

        // The eight returned column texts are wrapped together with the stock line into the
        // element handed back to the caller.
        return ElementTransactionRfFactory.New(column1, column2, column3, column4, column5, column6, column7, column8, inventoryNewLine.StockLine);
    }

    public virtual void ChangeInventoryLineQuantityAndStatus(InventorySessionLine inventoryLine, string textQuantity)
    {
        // Empty or null text resets the line to the -1 sentinel with status Unchanged, even when
        // the line was New.
        if (string.IsNullOrEmpty(textQuantity))
        {
            inventoryLine.InventoryQuantity = UnchangedQuantity;
            inventoryLine.InventoryStatus = InventorySessionLine.ListInventoryStatus.Unchanged;
            return;
        }

        // Convert.ToDecimal throws on text that does not parse, so the text should pass
        // IsValidInventoryQuantityDecimal first. New lines keep their status; any other status
        // becomes Modified, so ConvertInventoryLinesQuantity will convert the line later.
        inventoryLine.InventoryQuantity = Convert.ToDecimal(textQuantity);

        if (inventoryLine.InventoryStatus != InventorySessionLine.ListInventoryStatus.New)
        {
            inventoryLine.InventoryStatus = InventorySessionLine.ListInventoryStatus.Modified;
        }
    }

    public virtual Batch GetInventoryBatchByCode(string batchCode)
    {
        // Returns null when no batch has that number. ItemBatchList is filled by LoadItemDetails;
        // until then it is null and this lookup throws.
        return ItemBatchList.FirstOrDefault(t => t.Numero.Equals(batchCode));
    }

    public virtual string GetTransactionMessage()
    {
        // Reads MessageRetour from the transaction, so InventorySessionTransaction must be set.
        return InventorySessionTransaction.MessageRetour;
    }       
}
}

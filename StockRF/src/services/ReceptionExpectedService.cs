/*
 * Drives an expected reception: it loads the reception and its transactions through factories,
 * then sends stock line saves, conclusion, receiving location changes, stock line removal and GS1
 * scan parsing to server subprograms through VerticalApp.WebServiceServerManager. Load methods
 * keep their results in public properties that later calls read.
 * ReceptionExpectedParametersTransaction.Code is sent by the conclude and GS1 calls, so
 * LoadReceptionExpectedTransaction must run before them. Location must be set, for example by
 * SetDefaultLocation, before a stock line is saved. Every server call builds its parameters and
 * its WebService in separate virtual methods, so a subclass can override either step.
 */
using com.jallarel.dotnet.stockrf;
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf.models.factories;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace com.jallarel.dotnet.stocksrf.services
{
    /// <summary>
    /// Gestion des interactions avec LFETRD
    /// </summary>
    public class ReceptionExpectedService : IReceptionExpectedService
    {
        #region constants

        // constantes de passage de parametres à travers les pages
        public static string ReceptionExpectedServiceKey = "ReceptionExpectedServiceKey";
        /// <summary>
        /// Each value equals its field name. The fields are public static and not readonly, so any
        /// code can reassign them.
        /// </summary>
        public static string ReceptionExpectedSelectedKey = "ReceptionExpectedSelectedKey";
        public static string ReceptionExpectedSelectedLineKey = "ReceptionExpectedSelectedLineKey";
        public static string ReceptionExpectedStockLineSelectedKey = "ReceptionExpectedStockLineSelectedKey";
        public static string ReceptionExpectedScanKey = "ReceptionExpectedScanKey";
        public static string ReceptionExpectedStockLineIsNewKey = "ReceptionExpectedStockLineIsNewKey";
        public static string ReceptionExpectedSelectedLocationKey = "ReceptionExpectedSelectedLocationKey";
        public static string ReceptionExpectedStockLineReturnKey = "ReceptionExpectedStockLineReturnKey";
        public static string ReceptionExpectedStockLineScanKey = "ReceptionExpectedStockLineScanKey";

        #endregion //storage keys constants

        #region properties
        /// <summary>
        /// Holds the reception last loaded. LoadReceptionExpected replaces it on each call.
        /// </summary>
        public ReceptionExpected ReceptionExpected { get; set; }
        public ReceptionExpectedStockLine ReceptionExpectedStockLine { get; set; }
        /// <summary>
        /// Set by LoadReceptionExpectedTransaction. ConcludeReceptionExpectedParams and
        /// GetGS1InformationsParams read its Code without a null check, and
        /// GetTransactionParametersMessage reads its MessageRetour.
        /// </summary>
        public ReceptionExpectedTransaction ReceptionExpectedParametersTransaction { get; set; }
        /// <summary>
        /// Filled by LoadReceptionExpectedListTransaction. GetTransactionListMessage reads its
        /// MessageRetour.
        /// </summary>
        public ReceptionExpectedTransaction ReceptionExpectedListTransaction { get; set; }
        /// <summary>
        /// Replaced by each LoadReceptionExpectedStockLinesTransaction overload.
        /// IsMultipleStockLines and IsUniqueStockLine count its LinesTransaction.
        /// </summary>
        public ReceptionExpectedTransaction ReceptionExpectedStocksTransaction { get; set; }
        public virtual List<Location> LocationsList { get; set; }
		/// <summary>
		/// Sent as XLOC when a stock line is saved. It is dereferenced there, so it must be set
		/// first.
		/// </summary>
		public virtual Location Location { get; set; }
		/// <summary>
		/// Holds the server message from the last SaveReceptionExpectedStockLine call and is
		/// overwritten by the next one.
		/// </summary>
		public virtual string LastMessage { get; set; }
        #endregion

        #region method

        public virtual void LoadReceptionExpectedTransaction(string receptionExpectedCode)
        {
            // The reception must be loaded first, because the factory builds the parameters
            // transaction from the ReceptionExpected property.
            LoadReceptionExpected(receptionExpectedCode);
            ReceptionExpectedParametersTransaction = ReceptionExpectedTransactionFactory.GetReceptionExpectedTransaction(ReceptionExpected);
        }

        protected virtual void LoadReceptionExpected(string receptionExpectedCode)
        {
            // Resolves the reception from the scanned or typed code and replaces
            // ReceptionExpected.
            ReceptionExpected = ReceptionExpectedFactory.GetReceptionExpectedFromScan(receptionExpectedCode);
        }

        /// <summary>
        /// Both flags are passed unchanged to the factory.
        /// </summary>
        public virtual void LoadReceptionExpectedListTransaction(bool isListFilteredByCurrentUser, bool isOneOrAll)
        {
            //@"LFETRD"
            ReceptionExpectedListTransaction = ReceptionExpectedTransactionFactory.GetReceptionExpectedListTransaction(isListFilteredByCurrentUser, isOneOrAll);
        }

        /// <summary>
        /// Loads stock lines for one expected line. The reception is taken from the line itself and
        /// no scans are sent.
        /// </summary>
        public virtual void LoadReceptionExpectedStockLinesTransaction(ReceptionExpectedLine receptionExpectedLine)
        {
            //@"LFELOT"
            ReceptionExpectedStocksTransaction = ReceptionExpectedTransactionFactory.GetReceptionExpectedStocksTransaction(receptionExpectedLine.ReceptionExpected, receptionExpectedLine, null);
        }

        /// <summary>
        /// Loads stock lines matching one scan over the whole reception. No line is given, and the
        /// scan is wrapped in a one-element array so the same factory call serves one or many
        /// scans.
        /// </summary>
        public virtual void LoadReceptionExpectedStockLinesTransaction(ReceptionExpected receptionExpected, string scan)
        {
            //@"LFELOT"
            ReceptionExpectedStocksTransaction = ReceptionExpectedTransactionFactory.GetReceptionExpectedStocksTransaction(receptionExpected, null, new string[]{ scan } );
        }

        /// <summary>
        /// This is the general form. The two other overloads reduce to this factory call, passing
        /// null for what they lack.
        /// </summary>
        public virtual void LoadReceptionExpectedStockLinesTransaction(ReceptionExpected receptionExpected, ReceptionExpectedLine receptionExpectedLine, IEnumerable<string> scans)
        {
            //@"LFELOT"
            ReceptionExpectedStocksTransaction = ReceptionExpectedTransactionFactory.GetReceptionExpectedStocksTransaction(receptionExpected, receptionExpectedLine, scans );
        }

        public virtual string GetTransactionParametersMessage()
        {
            // Returns null instead of throwing when the parameters transaction has not been
            // loaded.
            return ReceptionExpectedParametersTransaction?.MessageRetour;
        }

        public virtual string GetTransactionListMessage()
        {
            return ReceptionExpectedListTransaction?.MessageRetour;
        }

        public virtual void SetDefaultLocation()
        {
            // Leaves Location unchanged when the list is empty. Otherwise it picks the entry at
            // index 0, so a list of three locations yields its first one.
            if (!LocationsList.Count.Equals(0))
            {
                Location = LocationsList[0];
            }
        }

        public virtual bool IsMultipleStockLines
        {
            // A lifted comparison on a null count gives false, so with no transaction loaded both
            // this property and IsUniqueStockLine are false. With two lines this one is true and
            // IsUniqueStockLine is false.
            get { return ReceptionExpectedStocksTransaction?.LinesTransaction?.Count > 1; }
        }

        public virtual bool IsUniqueStockLine
        {
            get { return ReceptionExpectedStocksTransaction?.LinesTransaction?.Count == 1; }
        }

        public virtual void SaveReceptionExpectedStockLine(ReceptionExpectedStockLine receptionExpectedStockLine, bool isNewStockLine)
        {
            // Builds the parameters, wraps them in the save web service and runs it. Only the
            // returned message is kept afterwards, in LastMessage.
            WebService receptionExpectedStockLineWS = 
                SaveReceptionExpectedStockLineWebService(
                    SaveReceptionExpectedStockLineParams(receptionExpectedStockLine, isNewStockLine) );
            VerticalApp.WebServiceServerManager.Execute( receptionExpectedStockLineWS );
			LastMessage = receptionExpectedStockLineWS.MessageRetour;

		}

		protected virtual WebService SaveReceptionExpectedStockLineWebService(SubProgSimpleParams parameters)
		{
			return new WebService("XX1HTSTOSV", parameters);
		}

		protected virtual SubProgSimpleParams SaveReceptionExpectedStockLineParams(ReceptionExpectedStockLine receptionExpectedStockLine, bool isNewStockLine)
		{
			SubProgSimpleParams parameters = new SubProgSimpleParams();
			// These context fields come from the current user, site, role and option. Each is
			// dereferenced, so all four must be set before saving.
			parameters.Set("XUSER", User.Current.Code);
			parameters.Set("XSITE", User.Current.Site.Code);
			parameters.Set("XROLE", NavigationManager.CurrentRole.Code);
			parameters.Set("XOPTION", NavigationManager.CurrentOption.Code);


			// The stock line is identified by XARNUM, XARLIN and XARSTK, and XISNEWLIN passes the
			// isNewStockLine flag.
			parameters.Set("XISNEWLIN", isNewStockLine);
			parameters.Set("XARNUM", receptionExpectedStockLine.Code);
			parameters.Set("XARLIN", receptionExpectedStockLine.Line);
			parameters.Set("XARSTK", receptionExpectedStockLine.Sequence);
			parameters.Set("XLOC", Location.Code);
			// Optional parts use null propagation, so a missing batch, status, pallet or unit
			// sends null instead of throwing.
			parameters.Set("XLOT", receptionExpectedStockLine.Batch?.Numero);
			parameters.Set("XSLO", receptionExpectedStockLine.Batch?.SousLot);
			parameters.Set("XSTA", receptionExpectedStockLine.StockStatus?.Code);
			parameters.Set("XSHLDAT", receptionExpectedStockLine.ExpirationDate);
			parameters.Set("XPALNUM", receptionExpectedStockLine.Pallet?.Code);
			parameters.Set("XCTRNUM", receptionExpectedStockLine.Ctrnum);
			parameters.Set("XSERNUM", receptionExpectedStockLine.Serial);
			parameters.Set("XQTYPCU", receptionExpectedStockLine.Quantity);
			parameters.Set("XPCU", receptionExpectedStockLine.Unit?.Code);
			// When Unit is null, the coefficient sent falls back to 1.
			parameters.Set("XPCUSTUCOE", receptionExpectedStockLine.Unit?.Coefficient ?? decimal.One);

			return parameters;
		}

        public virtual void ConcludeReceptionExpected(ReceptionExpected receptionExpected)
        {
            // Runs the conclude subprogram. Nothing is read back, so neither a message nor a
            // result is kept.
            VerticalApp.WebServiceServerManager.Execute( ConcludeReceptionExpectedWebService(ConcludeReceptionExpectedParams(receptionExpected)) );
		}

		protected virtual WebService ConcludeReceptionExpectedWebService(SubProgSimpleParams parameters)
		{
			return new WebService("XX1HTARHC", parameters);
		}

		protected virtual SubProgSimpleParams ConcludeReceptionExpectedParams(ReceptionExpected receptionExpected)
		{
			SubProgSimpleParams parameters = new SubProgSimpleParams();
			parameters.Set("XUSER", User.Current.Code);
			parameters.Set("XSITE", User.Current.Site.Code);

			// Requires LoadReceptionExpectedTransaction to have run, because the parameters
			// transaction is dereferenced here. A null reception only sends a null XARNUM.
			parameters.Set("XTF", ReceptionExpectedParametersTransaction.Code);
			parameters.Set("XARNUM", receptionExpected?.Code);

			return parameters;
		}

		/// <summary>
		/// Sends the raw scan to the GS1 subprogram, turns the returned table into a GS1Barcode,
		/// then maps its identifiers to stock data for the given line.
		/// </summary>
		public virtual GS1StockData GetGS1Informations(ReceptionExpectedLine receptionExpectedLine, string scan)
        {
            // appel à la transaction sous-programme GS1 XX1HTBGS1
            WebService parsedScanGS1WS = GetGS1InformationsWebService(GetGS1InformationsParams(receptionExpectedLine, scan));
            VerticalApp.WebServiceServerManager.Execute(parsedScanGS1WS);
            // ParseGS1InformationsResult must run after Execute, because it reads the table that
            // the call filled.
            return GetGS1InformationsResult(receptionExpectedLine, ParseGS1InformationsResult(parsedScanGS1WS));
        }

        protected virtual WebService GetGS1InformationsWebService(SubProgSimpleParams parameters)
        {
            return new WebService("XX1HTBGS1", parameters);
        }

        protected virtual SubProgSimpleParams GetGS1InformationsParams(ReceptionExpectedLine receptionExpectedLine, string scan)
        {
            SubProgSimpleParams parameters = new SubProgSimpleParams();
            parameters.Set("XUSER", User.Current.Code);
            parameters.Set("XSITE", User.Current.Site.Code);
            parameters.Set("XTF", ReceptionExpectedParametersTransaction.Code);
            // A null line, or a line without a reception, sends XARNUM as null instead of
            // throwing.
            parameters.Set("XARNUM", receptionExpectedLine?.ReceptionExpected?.Code);
            parameters.Set("XSCAN", scan);
            return parameters;
        }

        protected virtual GS1Barcode ParseGS1InformationsResult(WebService parsedScanGS1WS)
        {
            List<GS1Identifier> gs1Identifiers = new List<GS1Identifier>();
            // When no table is returned, the loop is skipped and the barcode is built from an
            // empty identifier list.
            X3Table LinesGS1 = parsedScanGS1WS.GetTable();
            if (LinesGS1 != null)
            {
                foreach (X3TableLine Line in LinesGS1.Lines)
                {
                    // Each returned line gives one identifier. XTYP is read as an integer and
                    // mapped to an identifier type, XVAL is the value, and XZON is passed as the
                    // third argument.
                    GS1Identifier gsIdentifier = GS1IdentifierFactory.New(
                        GS1IdentifierTypeFactory.Get(Line.GetInt32("XTYP")),
                        Line.Get("XVAL"),
                        Line.Get("XZON")
                        );
                    gs1Identifiers.Add(gsIdentifier);
                }
            }
            return GS1BarcodeFactory.New(gs1Identifiers);
        }

        protected virtual GS1StockData GetGS1InformationsResult(ReceptionExpectedLine receptionExpectedLine, GS1Barcode parsedGS1)
        {
            // The expiration date is read first, because the batch built next carries it.
            DateTime? expirationDate = GetGS1ExpirationDate(parsedGS1);
            Batch batch = GetGS1Batch(parsedGS1, receptionExpectedLine.Item, expirationDate);
            string serial = GetGS1Serial(parsedGS1);
            Pallet pallet = GetGS1Pallet(parsedGS1, User.Current.Site);
            string identifiant2 = GetGS1Identifiant2(parsedGS1);
            Unit unit = GetGS1Unit(parsedGS1);
            decimal quantity = GetGS1Quantity(parsedGS1);

            GS1StockData stockData = GS1StockDataFactory.New();
            // The item comes from the expected line, not from the scan.
            stockData.Item = receptionExpectedLine.Item;
            stockData.Batch = batch;
            stockData.ExpirationDate = expirationDate;
            stockData.Serial = serial;
            stockData.Pallet = pallet;
            stockData.Identifiant2 = identifiant2;
            stockData.Quantity = quantity;
            return stockData;
        }

        protected virtual Item GetGS1Item(GS1Barcode parsedGS1)
        {
            // Tries the EAN item identifier first and falls back to the item code identifier.
            // Returns null when neither is present.
            if (parsedGS1.TryGetValue(GS1IdentifierType.EANItem, out GS1Identifier itemCode)
                || parsedGS1.TryGetValue(GS1IdentifierType.ItemCode, out itemCode))
            {
                return ItemFactory.New(itemCode.Value);
            }
            return null;
        }

        protected virtual Batch GetGS1Batch(GS1Barcode parsedGS1, Item item, DateTime? ExpirationDate)
        {
            // Returns null when the scan has no batch identifier. Otherwise the batch receives the
            // identifier value, an empty string, the expiration date and the item, in that order.
            if (parsedGS1.TryGetValue(GS1IdentifierType.Batch, out GS1Identifier batchCode))
            {
                return BatchFactory.New(batchCode.Value, string.Empty, ExpirationDate, item);
            }
            return null;
        }

        protected virtual DateTime? GetGS1ExpirationDate(GS1Barcode parsedGS1)
        {
            if (parsedGS1.TryGetValue(GS1IdentifierType.ExpirationDate, out GS1Identifier expirationDate))
            {
                // Expects six digits, two each for year, month and day. The invariant culture's
                // calendar maps the two-digit year to a four-digit one. A value that does not fit
                // throws FormatException, which reaches the caller of GetGS1Informations.
                return DateTime.ParseExact(expirationDate.Value, "yyMMdd", CultureInfo.InvariantCulture);
            }
            return null;
        }

        protected virtual string GetGS1Serial(GS1Barcode parsedGS1)
        {
            if (parsedGS1.TryGetValue(GS1IdentifierType.Serial, out GS1Identifier serial))
            {
                return serial.Value;
            }
            return null;
        }

        protected virtual Pallet GetGS1Pallet(GS1Barcode parsedGS1, Site site)
        {
            // The SSCC becomes a pallet on the given site, which GetGS1InformationsResult passes
            // as the current user's site.
            if (parsedGS1.TryGetValue(GS1IdentifierType.SSCC, out GS1Identifier pallet))
            {
                return PalletFactory.New(pallet.Value, site);
            }
            return null;
        }

        protected virtual string GetGS1Identifiant2(GS1Barcode parsedGS1)
        {
            if (parsedGS1.TryGetValue(GS1IdentifierType.Identifiant2, out GS1Identifier identifiant2))
            {
                return identifiant2.Value;
            }
            return null;
        }

        protected virtual Unit GetGS1Unit(GS1Barcode parsedGS1)
        {
            // The unit is looked up from the GTIN identifier value. Returns null when there is
            // none.
            if (parsedGS1.TryGetValue(GS1IdentifierType.GTIN, out GS1Identifier identifiant2))
            {
                return UnitFactory.Get(identifiant2.Value);
            }
            return null;
        }

        protected virtual decimal GetGS1Quantity(GS1Barcode parsedGS1)
        {
            return decimal.Zero;
        }

        /// <summary>
        /// Supprime la liste de lignes de stocks
        /// </summary>
        /// <returns>La dernière ligne de stock réellement supprimée</returns>
        public ReceptionExpectedStockLine ProcessReceptionExpectedStockLines(IEnumerable<ReceptionExpectedStockLine> receptionExpectedStockLines)
        {
            // Sends the keys of all given stock lines in one call. It returns the input line whose
            // key matches the one the server sends back, or null.
            WebService deleteStockLinesWS = ProcessReceptionExpectedStockLinesWebService(ProcessReceptionExpectedStockLinesParams(receptionExpectedStockLines));
            VerticalApp.WebServiceServerManager.Execute(deleteStockLinesWS);
            return ProcessReceptionExpectedStockLinesResult(receptionExpectedStockLines, deleteStockLinesWS);
        }

		protected virtual SubProgSimpleParams ProcessReceptionExpectedStockLinesParams(IEnumerable<ReceptionExpectedStockLine> receptionExpectedStockLines)
		{
			SubProgSimpleParams parameters = new SubProgSimpleParams();
			parameters.Set("XUSER", User.Current.Code);
            parameters.Set("XSITE", User.Current.Site.Code);
            parameters.Set("XROLE", NavigationManager.CurrentRole.Code);
            parameters.Set("XOPTION", NavigationManager.CurrentOption.Code);

            // The table is filled with one key line per stock line, so an empty input sends an
            // empty table.
            parameters.Table = new X3Table(10, "E2");    // clés lignes stock
            foreach (ReceptionExpectedStockLine receptionExpectedStockLine in receptionExpectedStockLines)
            {
                X3TableLine stockLineKey = new X3TableLine();
                stockLineKey.Add("XARNUM", receptionExpectedStockLine.Code);
                stockLineKey.Add("XARLIN", receptionExpectedStockLine.Line);
                stockLineKey.Add("XARSTK", receptionExpectedStockLine.Sequence);
                parameters.Table.Add(stockLineKey);
            }
			return parameters;
		}

        protected virtual WebService ProcessReceptionExpectedStockLinesWebService(SubProgSimpleParams parameters)
        {
            return new WebService("XX1HTSTOEA", parameters);
        }

        protected virtual ReceptionExpectedStockLine ProcessReceptionExpectedStockLinesResult(IEnumerable<ReceptionExpectedStockLine> receptionExpectedStockLines, WebService webservice)
        {
            // When XFLGTRT comes back true, no stock line is returned and the key fields are not
            // read.
            if (webservice.GetBoolean("XFLGTRT"))
            {
                return null;
            }
            // La transaction retourne le dernier enregistrement supprimé
            string receptionExpectedCode = webservice.GetField("XARNUM");
            int receptionExpectedLine = webservice.GetInt32("XARLIN");
            int receptionExpectedStockLine = webservice.GetInt32("XARSTK");
            // Suppose the inputs are keyed (A,1,1) and (A,1,2). A reply of XARNUM A, XARLIN 1,
            // XARSTK 2 returns the second input, and a reply matching no input gives null. The
            // input sequence is enumerated a second time here, after the parameters were built
            // from it.
            return GetReceptionExpectedStockLineByKey(receptionExpectedStockLines,
                receptionExpectedCode,
                receptionExpectedLine,
                receptionExpectedStockLine
            );
        }

        protected virtual ReceptionExpectedStockLine GetReceptionExpectedStockLineByKey(
            IEnumerable<ReceptionExpectedStockLine> receptionExpectedStockLines, 
            string receptionExpectedCode, 
            int receptionExpectedLineCode, 
            int receptionExpectedStockLineCode)
        {
            // A line matches only when all three key parts are equal.
            IEnumerable<ReceptionExpectedStockLine> listStockLines = receptionExpectedStockLines.Where(s =>
                s.Code.Equals(receptionExpectedCode)
                && s.Line.Equals(receptionExpectedLineCode)
                && s.Sequence.Equals(receptionExpectedStockLineCode) );
            if (listStockLines is null)
            {
                return null;
            }
            // FirstOrDefault yields the first match, or null when nothing matches.
            return listStockLines.FirstOrDefault();
        }

        public virtual void SetReceptionExpectedReceivingLocation(ReceptionExpected receptionExpected, Location location)
        {
            // Sends the reception code and the location code. Nothing is read back from the call.
            WebService setReceptionExpectedReceivingLocationWS = SetReceptionExpectedReceivingLocationWebService(SetReceptionExpectedReceivingLocationParams(receptionExpected, location));
			VerticalApp.WebServiceServerManager.Execute(setReceptionExpectedReceivingLocationWS);
		}

		protected virtual WebService SetReceptionExpectedReceivingLocationWebService(SubProgSimpleParams parameters)
		{
			return new WebService("XX1HTARHM", parameters);
		}

		protected virtual SubProgSimpleParams SetReceptionExpectedReceivingLocationParams(ReceptionExpected receptionExpected, Location location)
		{
			SubProgSimpleParams parameters = new SubProgSimpleParams();
			parameters.Set("XUSER", User.Current.Code);
			parameters.Set("XSITE", User.Current.Site.Code);
			parameters.Set("XROLE", NavigationManager.CurrentRole.Code);
			parameters.Set("XOPTION", NavigationManager.CurrentOption.Code);

			parameters.Set("XARNUM", receptionExpected?.Code);
			// A null reception or location sends null for that field instead of throwing.
			parameters.Set("XLOCRCP", location?.Code);

			return parameters;
		}
		#endregion // method
	}
}

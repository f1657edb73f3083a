/*
 * Builds TruckLoadingTransaction objects, either directly or from the answers of two server web
 * services. Static entry points forward to a replaceable current factory whose virtual methods do
 * the work, and both loaders build their result through the static New, so a factory set with
 * ChangeImplementation also controls construction. The scan path sends the combined scans to
 * XTRANSACRF and turns its header fields and table rows into display elements, column labels and
 * widths. The preparation path sends sheet numbers and a destination to XSLISALLOC and also pairs
 * each row with its preparation sheet. Both read User.Current and NavigationManager, so a
 * logged-in user and a current option must be set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stockrf.webservices.exceptions;
using com.jallarel.dotnet.stocksrf.translations;
using com.jallarel.dotnet.stocksrf.conversion;
using com.jallarel.dotnet.stocksrf.services;
using StockRF.models;

namespace com.jallarel.dotnet.stocksrf.models.factories
{
    /// <summary>
    /// Every static member forwards to m_CurrentFactory; a subclass overrides the protected virtual
    /// methods and installs itself with ChangeImplementation.
    /// </summary>
    public class TruckLoadingTransactionFactory
    {
        /// <summary>
        /// Starts as a plain instance of this class, so the default behaviour applies until
        /// ChangeImplementation replaces it; one instance is shared by all callers.
        /// </summary>
        private static TruckLoadingTransactionFactory m_CurrentFactory = new TruckLoadingTransactionFactory();

        public static void ChangeImplementation(TruckLoadingTransactionFactory pNewFactory)
        {
            if (pNewFactory != null)
            {
                m_CurrentFactory = pNewFactory;
            }
            else
            {
                // A null factory is refused, so m_CurrentFactory is never null.
                throw new ArgumentNullException();
            }
        }

        /// <summary>
        /// Goes through the current factory's CreateNew, so an override there applies to
        /// transactions built here and by both loader methods below.
        /// </summary>
        public static TruckLoadingTransaction New(string code, string libelle, OptionRF option,
            TransactionRfBase.TypesOperation typeOperation, TransactionRfBase.OriginesScan origineScan,
            bool norme128, List<string> libelles, List<int> largeursColonne,
            TransactionRfBase.MouvementValidationTypes validationMouvement,
            TransactionRfBase.ParamImpressionSSCC impressionSSCC, List<string> headerFields,
            List<ElementTransactionRF> linesTransaction, TransactionRfBase.TableTypes tableType)
        {
            return m_CurrentFactory.CreateNew(code, libelle, option, typeOperation, origineScan, norme128, libelles,
                            largeursColonne, validationMouvement, impressionSSCC, headerFields, linesTransaction, tableType);
        }

        /// <summary>
        /// Marked obsolete with the error flag set, so any call to it fails to compile; it forwards
        /// with an empty second scan.
        /// </summary>
        [Obsolete("Utiliser méthode avec 2 paramètres scan", true)]
        public static TruckLoadingTransaction GetTruckLoadingTransaction(string scan)
        {
            return m_CurrentFactory.DoGetTruckLoadingTransaction(scan, string.Empty);
        }

        /// <summary>
        /// Both scans reach the server as one value built by DoubleScanService.GetScanConcatenated.
        /// </summary>
        public static TruckLoadingTransaction GetTruckLoadingTransaction(string scan, string scan2)
        {
            return m_CurrentFactory.DoGetTruckLoadingTransaction(scan, scan2);
        }

        public static TruckLoadingTransaction GetTruckLoadingTransactionLinesToLoad(
            List<PreparationSheet> pBonPreparations, Location pEmplacement)
        {
            return m_CurrentFactory.DoGetTruckLoadingTransactionLinesToLoad(pBonPreparations, pEmplacement);
        }

        /// <summary>
        /// Only passes its arguments to the constructor; override it to build a subclass of
        /// TruckLoadingTransaction.
        /// </summary>
        protected virtual TruckLoadingTransaction CreateNew(string code, string libelle, OptionRF option,
            TransactionRfBase.TypesOperation typeOperation, TransactionRfBase.OriginesScan origineScan,
            bool norme128, List<string> libelles, List<int> largeursColonne,
            TransactionRfBase.MouvementValidationTypes validationMouvement,
            TransactionRfBase.ParamImpressionSSCC impressionSSCC, List<string> headerFields,
            List<ElementTransactionRF> linesTransaction, TransactionRfBase.TableTypes tableType)
        {
            return new TruckLoadingTransaction(code, libelle, option, typeOperation, origineScan, norme128, libelles,
                            largeursColonne, validationMouvement, impressionSSCC, headerFields, linesTransaction,
                            tableType);
        }

        /// <summary>
        /// Calls XTRANSACRF for the scanned value and builds a transaction whose table type is
        /// Parameters: header settings come from single fields of the answer, and each table row
        /// gives a column label and width and, when it carries stock, one display element.
        /// </summary>
        protected virtual TruckLoadingTransaction DoGetTruckLoadingTransaction(string scan, string scan2)
        {
            var parameters = new SubProgSimpleParams();
            // The server receives one field holding both scans; how they are joined is decided by
            // DoubleScanService.
            parameters.Set("XSCAN", DoubleScanService.GetScanConcatenated(scan, scan2));
            // User.Current and its Site are dereferenced here, so this needs a logged-in user with
            // a site.
            parameters.Set("XSITE", User.Current.Site.Code);
            parameters.Set("XROLE", NavigationManager.CurrentRoleCode);
            parameters.Set("XOPTION", NavigationManager.CurrentOptionCode);
            // These request fields get fixed values that do not depend on the scans.
            parameters.Set("XNUMSES", string.Empty);
            parameters.Set("XCONTEX", "0");
            parameters.Set("XNUMLIGNE", "0");
            parameters.Set("XTYPINVEN", "0");
            parameters.Set("XNBCOMPT", "0");
            parameters.Set("XPRHNUM", string.Empty);

            var wws = new WebService("XTRANSACRF", parameters);

            // The answer is read from wws once Execute returns; exceptions thrown by Execute
            // itself are not caught in this method.
            VerticalApp.WebServiceServerManager.Execute(wws);

            // Declared before the try so the values stay in scope for building the transaction;
            // the catch always throws, so they are definitely assigned after it.
            string message;
            string code;
            string libelle;
            TransactionRfBase.OriginesScan origin;
            TransactionRfBase.TypesOperation operation;
            bool norme128;
            TransactionRfBase.MouvementValidationTypes validationType;
            string libelle1;
            string libelle2;
            TransactionRfBase.ParamImpressionSSCC paramImpressionSSCC;

            // A FormatException from reading any of these fields is rethrown as
            // FormatWebServiceException naming XTRANSACRF; other exception types pass through
            // unchanged.
            try
            {
                message = wws.MessageRetour;
                code = wws.GetField("XTF");
                libelle = wws.GetField("XTFLIB");
                // Numeric codes from the server are mapped to enum values by TransactionRfBase
                // helpers.
                origin = TransactionRfBase.GetOriginFromInt(wws.GetInt32("XTFORI"));
                operation = TransactionRfBase.GetTypesOperationFromInt(wws.GetInt32("XTFOPE"));
                norme128 = wws.GetBoolean("XTF128");
                var StockStatusOrigin = wws.GetField("XTFSTAORI");
                var StockStatusDestination = wws.GetField("XTFSTADES");
                var transactionType = wws.GetInt32("XTFMOD");
                var interventionType = wws.GetInt32("XTFIDT");
                validationType = TransactionRfBase.GetMouvementValidationTypeFromInt(wws.GetInt32("XTFVAL"));
                var automaticPrint = wws.GetBoolean("XTFEDTAUT");
                var automaticDCDOpen = wws.GetBoolean("XTFDCDAUT");
                var globalTransfert = wws.GetBoolean("XTFTRFGLB");
                var singleTransfertToSubLocation = wws.GetBoolean("XTFTRF1VN");
                var allowMultipleSSCC = wws.GetBoolean("XTFMULSSCC");
                var inventoryType = wws.GetField("TRSCOD");
                var preparationType = wws.GetField("PRECOD");
                var allowModifQtyInterfNoDcd = wws.GetBoolean("XTFCHGUNIT");
                // XLIB1 and XLIB2 become the two header labels passed to New at the end.
                libelle1 = wws.GetField("XLIB1");
                libelle2 = wws.GetField("XLIB2");
                var numberOfPrintCopies = wws.GetInt32("XTFNBCPT");
                var numberOfTransactionCopies = wws.GetInt32("XTFNBRCP");
                var numberOfAdditionnalLines = wws.GetInt32("XTFADDLIN");
                StockStatus defaultStockStatusLinesAdded = StockStatusFactory.New(wws.GetField("XTFSTADFT"), string.Empty);
                var printBegEnd = wws.GetField("XTFDEBRPT");
                paramImpressionSSCC = TransactionRfBase.GetParamImpressionSSCCFromInt(wws.GetInt32("XIMPDEBFIN"));
                var automaticPackinglistPrint = wws.GetBoolean("XTFPKD");
                var defaultFileFormatSSCC = wws.GetField("XTFFCTSSC");
                var buildHeaderAliasByFormatSSCC = wws.GetBoolean("XTFCTLSSC");
                var checkInOutWithSSCCOnly = wws.GetBoolean("XTFCTLGLB");
                var palletMode = wws.GetInt32("XTFMODPAL");
                var defaultReportFileFormatSSCC = wws.GetField("XTFRPTSSC");
                var barcodeMode = wws.GetInt32("XTFDCDMOD");
                var xtrfModSai = wws.GetField("XTFMODSAI");
                var decimalType = wws.GetInt32("XTYPQTY");
                decimal decimalQuantity = wws.GetDecimal("XINIQTY");
                var preparationLine = wws.GetInt32("XPRHLIN");
                var expectedLignesInventaire = wws.GetInt32("XNBLIGINV");
                var expectedLignesComptage = wws.GetInt32("XNBLIGCPT");
                var calculationModeYieldScore = wws.GetField("XTFFCYD");
                var autoLaunchScoreCalculation = wws.GetBoolean("XTFAUTPTH");
            }
            catch (FormatException fe)
            {
                throw new FormatWebServiceException("XTRANSACRF", new string[] { "XTFORI", "XTF128" }, fe);
            }

            // Filled in table order; libelles and largeursColonne get one entry per table row, so
            // their indexes stay aligned with each other.
            var libelles = new List<string>();
            var largeursColonne = new List<int>();
            var linesTransaction = new List<ElementTransactionRF>();

            // Counts only rows that become elements; it is pre-incremented, so the first element
            // is numbered 1.
            int numeroLigneTransaction = 0;

            var xtable = wws.GetTable();

            // Header labels come from the first table row only, when there is one.
            List<string> _HeaderFields = new List<string>();
            if (xtable != null && xtable.Lines.Count > 0)
            {
                _HeaderFields.Add(xtable.Lines[0].Get("XCOLONNE1"));
                _HeaderFields.Add(xtable.Lines[0].Get("XCOLONNE2"));
                _HeaderFields.Add(xtable.Lines[0].Get("XCOLONNE3"));
                _HeaderFields.Add(xtable.Lines[0].Get("XCOLONNE4"));
                _HeaderFields.Add(xtable.Lines[0].Get("XCOLONNE5"));
                _HeaderFields.Add(xtable.Lines[0].Get("XCOLONNE6"));
                _HeaderFields.Add(xtable.Lines[0].Get("XCOLONNE7"));
                _HeaderFields.Add(xtable.Lines[0].Get("XCOLONNE8"));
            }

            // A null table yields a transaction with no elements, labels or widths.
            if (xtable != null)
            {
                foreach (X3TableLine line in xtable.Lines)
                {
                    
                    // A row counts as stock when XSTOCOU is not the text "0" or an item reference
                    // is present; for example XSTOCOU "0" with XITMREF "A1" is kept, while "0"
                    // with an empty reference adds no element but still adds its label and width
                    // below.
                    if (line.Get("XSTOCOU") != "0" || line.Get("XITMREF") != "")
                    {
                        // Declared outside the try so the values built inside remain usable after
                        // it.
                        long _StockLineOutput;
                        Pallet _Pallet;
                        Location _Location;
                        StockStatus _StockStatus;
                        decimal _QuantiteUS;
                        decimal _QuantiteUC;
                        decimal _QuantiteTotaleAllouee;
                        decimal _QuantiteDispo;
                        decimal _QuantiteSSCC;
                        decimal _Coefficient;
                        Unit _Unit;
                        Item _Item;
                        Batch _Batch;
                        string _s6sNumber;
                        string _RefConteneur;
                        string _DocNumber;
                        int _DetailLineNumber;
                        string _Column1;
                        string _Column2;
                        string _Column3;
                        string _Column4;
                        string _Column5;
                        string _Column6;
                        string _Column7;
                        string _Column8;

                        try
                        {
                            // On ajoute la ligne de stock récupérée à la liste des lignes de résultats.
                            _StockLineOutput = line.GetInt64("XSTOCOU");
                            _Pallet = PalletFactory.New(line.Get("XPALNUM"), User.Current.Site);
                            _Location = LocationFactory.New(line.Get("XLOC"));
                            _StockStatus = StockStatusFactory.New(line.Get("XSTA"), string.Empty);
                            _QuantiteUS = line.GetDecimal("XQTYUS");
                            _QuantiteUC = line.GetDecimal("XQTYUC");
                            _QuantiteTotaleAllouee = line.GetDecimal("XQTYALL");
                            _QuantiteDispo = line.GetDecimal("XQTYDISPO");
                            _QuantiteSSCC = line.GetDecimal("XQTYSSCC");
                            _Coefficient = line.GetDecimal("XCOEFF");
                            // Get with a code alone returns the shared cached unit; Get with a
                            // coefficient builds a new Unit copy carrying this row's coefficient,
                            // so the cached list is not changed; both give null for a code missing
                            // from the XUNITS list.
                            var _UniteStock = UnitFactory.Get(line.Get("XSTU"));
                            _Unit = UnitFactory.Get(line.Get("XPCU"), _Coefficient);
                            var _ItemSSCC = line.GetBoolean("XITMSSCC");
                            // The item is built with the packaging unit, then its stock unit is
                            // set separately.
                            _Item = ItemFactory.New(line.Get("XITMREF"), line.Get("XITMDES"), _Unit, _ItemSSCC);
                            _Item.UniteStock = _UniteStock;
                            _Batch = BatchFactory.New(line.Get("XLOT"), line.Get("XSLOT"), DateConvert.StringToDate(line.Get("XSHLDAT")), _Item);
                            _s6sNumber = line.Get("XSERNUM");
                            _RefConteneur = line.Get("XCTRNUM");
                            _DocNumber = line.Get("XREFSRF");
                            _DetailLineNumber = line.GetInt32("XITMNUM");
                            var _InTransitLocation = LocationFactory.New(line.Get("XLOCPRO"));
                            var _Excluded = line.GetBoolean("XEXCLU");

                            // On contrôle la langue de l'utilisateur puis on modifie le splitter des décimaux si besoin
                            if (CultureInfo.CurrentCulture.Name.Substring(0, 2) == "fr")
                            {
                                // Every dot in the column text is replaced, not only decimal
                                // points; for example "12.5" becomes "12,5" and "A.B" becomes
                                // "A,B".
                                _Column1 = line.Get("XCOLONNE1").Replace(".", ",");
                                _Column2 = line.Get("XCOLONNE2").Replace(".", ",");
                                _Column3 = line.Get("XCOLONNE3").Replace(".", ",");
                                _Column4 = line.Get("XCOLONNE4").Replace(".", ",");
                                _Column5 = line.Get("XCOLONNE5").Replace(".", ",");
                                _Column6 = line.Get("XCOLONNE6").Replace(".", ",");
                                _Column7 = line.Get("XCOLONNE7").Replace(".", ",");
                                _Column8 = line.Get("XCOLONNE8").Replace(".", ",");
                            }
                            else
                            {
                                _Column1 = line.Get("XCOLONNE1");
                                _Column2 = line.Get("XCOLONNE2");
                                _Column3 = line.Get("XCOLONNE3");
                                _Column4 = line.Get("XCOLONNE4");
                                _Column5 = line.Get("XCOLONNE5");
                                _Column6 = line.Get("XCOLONNE6");
                                _Column7 = line.Get("XCOLONNE7");
                                _Column8 = line.Get("XCOLONNE8");
                            }
                        }
                        catch (FormatException fe)
                        {
                            // Wraps parse failures from any field of this row, naming XTRANSACRF.
                            throw new FormatWebServiceException("XTRANSACRF", new string[] { "XSTOCOU", "XCOEFF", "XQTYUS", "XQTYUC", "XQTYALL" }, fe);
                        }

                        // A second filter on parsed values: a row that passed the text test is
                        // still dropped when its stock number parses to 0 and no item was built.
                        if (_StockLineOutput != 0 || _Item != null)
                        {
                            StockLine _StockLine = StockLineFactory.New(User.Current.Site, _StockLineOutput, _Item,
                                _Batch, _s6sNumber, _Pallet, _RefConteneur, _DocNumber, _StockStatus, _Location,
                                _Unit, _Coefficient, _QuantiteUC, _QuantiteUS, _QuantiteTotaleAllouee);
                            // These values have no StockLineFactory parameter, so they are set
                            // after creation.
                            _StockLine.QuantiteDisponible = _QuantiteDispo;
                            _StockLine.QuantiteSSCC = _QuantiteSSCC;
                            _StockLine.NumeroLigneInventaire = _DetailLineNumber;
                            ElementTransactionRF _Element = new ElementTransactionRF(_Column1, _Column2, _Column3,
                                _Column4, _Column5, _Column6, _Column7, _Column8, _StockLine);
                            // If table rows 1 and 3 are kept and row 2 is not, the elements get
                            // LineNumber 1 and 2.
                            _Element.LineNumber = ++numeroLigneTransaction;
                            linesTransaction.Add(_Element);
                        }
                    }

                    // Runs for every table row, kept or not, so the label and width lists can be
                    // longer than linesTransaction.
                    var libelleColonne = line.Get("XLIBELLES");
                    var largeurColonne = line.GetInt32("XLARGEURS");
                    libelles.Add(libelleColonne);
                    largeursColonne.Add(largeurColonne);
                }

            }
            // The two XLIB labels are passed as the headerFields argument of New.
            var impressionAutomatique = new List<string>() { libelle1, libelle2 };
            // Built through the static New so a replacement factory's CreateNew is used; the
            // option comes from NavigationManager.CurrentOption.
            TruckLoadingTransaction tit = New(code, libelle, NavigationManager.CurrentOption, operation, origin, norme128,
                                    libelles, largeursColonne, validationType, paramImpressionSSCC, impressionAutomatique,
                                    linesTransaction, TransactionRfBase.TableTypes.Parameters);
            // MessageRetour has no constructor parameter, so the server's return message is copied
            // after creation.
            tit.MessageRetour = message;

            return tit;
        }

        /// <summary>
        /// Calls XSLISALLOC with the given preparation sheets and destination location and returns
        /// a ListDetails transaction whose Lines pair each stock row with its preparation sheet.
        /// </summary>
        public virtual TruckLoadingTransaction DoGetTruckLoadingTransactionLinesToLoad(
            List<PreparationSheet> pBonPreparations, Location pEmplacement)
        {
            var parameters = new SubProgSimpleParams();
            parameters.Set("XFCY", User.Current.Site.Code);
            // The request table is attached before the loop that adds one row per sheet, each row
            // holding only the sheet number in XVCRNUM.
            parameters.Table = new X3Table(200, "E2");

            // An empty list sends an empty table; a null list, or a null pEmplacement below,
            // throws NullReferenceException.
            foreach (PreparationSheet prep in pBonPreparations)
            {
                var xtableLine = new X3TableLine();
                xtableLine.Add("XVCRNUM", prep.NumeroBonPreparation);
                parameters.Table.Add(xtableLine);
            }

            parameters.Set("XEMPDEST", pEmplacement.Code);
            // Role and option codes are read from NavigationManager.CurrentOption, so a current
            // option with a role must be set.
            parameters.Set("XROLE", NavigationManager.CurrentOption.Role.Code);
            parameters.Set("XOPTION", NavigationManager.CurrentOption.Code);

            var wws = new WebService("XSLISALLOC", parameters);

            VerticalApp.WebServiceServerManager.Execute(wws);

            var transactionElements = new List<ElementTransactionRF>();
            var truckLoadingLines = new List<TruckLoadingLine>();
            var libelles = new List<string>();
            var largeursColonne = new List<int>();
            // Pre-incremented when an element is added, so numbering starts at 1 and counts kept
            // rows only.
            int numeroLigneTransaction = 0;

            var code = wws.GetField("XTF");
            var xtrfTypLig = wws.GetField("XPARAMDET");
            var displayBarcode128 = wws.GetBoolean("XTF128");
            var message = wws.MessageRetour;

            var xtable = wws.GetTable();

            if (xtable != null)
            {
                foreach (X3TableLine line in xtable.Lines)
                {
                    // Only the stock number text is tested here; a row whose XSTOCOU is "0" adds
                    // no element and no truck loading line but still adds its label and width.
                    if (line.Get("XSTOCOU") != "0")
                    {
                        // On ajoute la ligne de stock récupérée à la liste des lignes de résultats.

                        long XStockOutput;
                        Item item;
                        Batch batch;
                        string XS6sNumber;
                        Pallet pallet;
                        string XRefConteneur;
                        string XDocNumber;
                        StockStatus stockStatus;
                        Location location;
                        Unit unit;
                        decimal XPcsStuCoef;
                        decimal XQtyPcs;
                        decimal XQtyStu;
                        decimal XQtyAll;
                        PreparationSheet correspondingPreparationSheet;
                        StockLine stockLine;
                        ElementTransactionRF elt;
                        string XColumn1;
                        string XColumn2;
                        string XColumn3;
                        string XColumn4;
                        string XColumn5;
                        string XColumn6;
                        string XColumn7;
                        string XColumn8;
                        string XColumn9;
                        string XColumn10;
                        TruckLoadingLine tlLine;
                        string xPieceReference;
                        try
                        {
                            XStockOutput = line.GetInt32("XSTOCOU");

                            XQtyAll = line.GetDecimal("XQTYALL");
                            XQtyStu = line.GetDecimal("XQTYSTU");
                            XQtyPcs = line.GetDecimal("XQTYPCU");
                            XPcsStuCoef = line.GetDecimal("XPCUSTUCOE");
                            unit = UnitFactory.Get(line.Get("XPCU"), XPcsStuCoef);
                            item = ItemFactory.New(line.Get("XITMREF"), line.Get("XITMDES"), unit);
                            string XSlot = line.Get("XSLO");
                            // No shelf-life date is read here, so the batch is created with null
                            // for it.
                            batch = BatchFactory.New(line.Get("XLOTDET"), XSlot, null, item);
                            stockStatus = StockStatusFactory.New(line.Get("XSTATUT"), string.Empty);
                            XDocNumber = line.Get("XREFSRF");
                            XRefConteneur = line.Get("XIDENT2");
                            pallet = PalletFactory.New(line.Get("XSSCC"), User.Current.Site);
                            location = LocationFactory.New(line.Get("XEMPDET"));
                            XS6sNumber = line.Get("XSERNUM");
                            xPieceReference = line.Get("XREFVCRNUM");
                        }
                        catch (FormatException fe)
                        {
                            // Unlike the scan path, this wraps the failure with the request
                            // parameters and the raw result as well as the field names.
                            throw new FormatWebServiceException("XSLISALLOC", parameters, wws.Result,
                                new string[] {
                                "XPRELIN",
                                "XNUMLIN",
                                "XTYPLIG",
                                "XPCUSTUCOE",
                                "XQTYPCU",
                                "XQTYSTU",
                                "XQTYLIGT",
                                "XQTYLIGP"
                                }, fe);
                        }


                        // On contrôle la langue de l'utilisateur puis on modifie le splitter des décimaux si besoin
                        if (CultureInfo.CurrentCulture.Name.Substring(0, 2) == "fr")
                        {
                            // Same dot-to-comma replacement as the scan path, over ten columns
                            // instead of eight.
                            XColumn1 = line.Get("XCOLONNE1").Replace(".", ",");
                            XColumn2 = line.Get("XCOLONNE2").Replace(".", ",");
                            XColumn3 = line.Get("XCOLONNE3").Replace(".", ",");
                            XColumn4 = line.Get("XCOLONNE4").Replace(".", ",");
                            XColumn5 = line.Get("XCOLONNE5").Replace(".", ",");
                            XColumn6 = line.Get("XCOLONNE6").Replace(".", ",");
                            XColumn7 = line.Get("XCOLONNE7").Replace(".", ",");
                            XColumn8 = line.Get("XCOLONNE8").Replace(".", ",");
                            XColumn9 = line.Get("XCOLONNE9").Replace(".", ",");
                            XColumn10 = line.Get("XCOLONNE10").Replace(".", ",");
                        }
                        else
                        {
                            XColumn1 = line.Get("XCOLONNE1");
                            XColumn2 = line.Get("XCOLONNE2");
                            XColumn3 = line.Get("XCOLONNE3");
                            XColumn4 = line.Get("XCOLONNE4");
                            XColumn5 = line.Get("XCOLONNE5");
                            XColumn6 = line.Get("XCOLONNE6");
                            XColumn7 = line.Get("XCOLONNE7");
                            XColumn8 = line.Get("XCOLONNE8");
                            XColumn9 = line.Get("XCOLONNE9");
                            XColumn10 = line.Get("XCOLONNE10");
                        }

                        // The last four arguments are the coefficient, XQTYPCU, XQTYSTU and
                        // XQTYALL, matching the scan path's order of coefficient, XQTYUC, XQTYUS
                        // and XQTYALL.
                        stockLine = StockLineFactory.New(User.Current.Site, XStockOutput, item, batch, XS6sNumber, pallet, XRefConteneur,
                                XDocNumber, stockStatus, location, unit, XPcsStuCoef, XQtyPcs, XQtyStu,
                                XQtyAll);
                        elt = new ElementTransactionRF(XColumn1, XColumn2, XColumn3, XColumn4, XColumn5, XColumn6, XColumn7, XColumn8, XColumn9,
                                XColumn10, stockLine);
                        elt.LineNumber = ++numeroLigneTransaction;
                        transactionElements.Add(elt);
                        // Matches the row's XREFVCRNUM against the sheet numbers; the first match
                        // wins if numbers repeat, and when none matches the truck loading line
                        // gets a null sheet.
                        correspondingPreparationSheet = pBonPreparations.FirstOrDefault(p => p.NumeroBonPreparation.Equals(xPieceReference));
                        tlLine = TruckLoadingLineFactory.New(stockLine, correspondingPreparationSheet);
                        truckLoadingLines.Add(tlLine);
                    }
                    var libelleColonne = line.Get("XLIBELLES");
                    var largeurColonne = line.GetInt32("XLARGEURS");
                    libelles.Add(libelleColonne);
                    largeursColonne.Add(largeurColonne);
                }

            }
            // No automatic print labels come from this service, so two empty strings fill the
            // header field list.
            var impressionAutomatique = new List<string> { string.Empty, string.Empty };
            // Only the code, the 128 flag, the labels, widths and elements come from the server;
            // operation type, scan origin, validation, SSCC printing and table type are fixed.
            TruckLoadingTransaction tlt = New(code, string.Empty, NavigationManager.CurrentOption, TransactionRfBase.TypesOperation.NonSignificative,
                        TransactionRfBase.OriginesScan.SSCC, displayBarcode128, libelles, largeursColonne, TransactionRfBase.MouvementValidationTypes.Button,
                        TransactionRfBase.ParamImpressionSSCC.Aucune, impressionAutomatique, transactionElements, TransactionRfBase.TableTypes.ListDetails);
            // Lines has no constructor parameter and is set afterwards; it holds one entry per
            // element in the same order, so Lines[i] belongs to the element with LineNumber i+1.
            tlt.Lines = truckLoadingLines;
            tlt.MessageRetour = message;

            return tlt;
        }
    }
}

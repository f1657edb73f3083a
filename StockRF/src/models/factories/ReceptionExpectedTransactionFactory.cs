/*
 * Builds ReceptionExpectedTransaction objects for three receiving screens: a list of expected
 * receptions, the detail lines of one reception, and the stock lines of one reception line. Each
 * public static entry forwards to the factory held in m_CurrentFactory. Its Do… method chains
 * three virtual steps: build a SubProgSimpleParams from the current user, site, role and option
 * plus screen criteria; run a named WebService through VerticalApp.WebServiceServerManager; read
 * the returned fields and table into ElementTransactionRF rows. Every table row adds one column
 * label and width, but only rows with a key value also become an element. Each result is created
 * through the static New, so CreateNew overrides apply to all three screens.
 */
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stockrf.webservices.exceptions;
using com.jallarel.dotnet.stocksrf;
using com.jallarel.dotnet.stocksrf.conversion;
using StockRF.models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace com.jallarel.dotnet.stocksrf.models.factories
{
    public class ReceptionExpectedTransactionFactory
    {
        /// <summary>
        /// Shared instance that every static entry point forwards to. The Do… chains also call back
        /// through it, so a subclass installed with ChangeImplementation takes over every step,
        /// even when a chain starts on another instance.
        /// </summary>
        private static ReceptionExpectedTransactionFactory m_CurrentFactory = new ReceptionExpectedTransactionFactory();

        /// <summary>
        /// Swaps the shared factory for a subclass. A null argument throws ArgumentNullException
        /// and leaves the current factory in place.
        /// </summary>
        public static void ChangeImplementation(ReceptionExpectedTransactionFactory pNewFactory)
        {
            if (pNewFactory != null)
            {
                m_CurrentFactory = pNewFactory;
                return;
            }
            throw new ArgumentNullException();
        }

        /// <summary>
        /// Static creation path used by all three result parsers. It forwards to CreateNew on the
        /// current factory, so an override there can return a derived transaction type.
        /// </summary>
        public static ReceptionExpectedTransaction New(string code, string libelle, OptionRF option, TransactionRfBase.TypesOperation typeOperation, TransactionRfBase.OriginesScan origineScan, bool norme128, List<string> libelles, List<int> largeursColonne, TransactionRfBase.MouvementValidationTypes validationMouvement, TransactionRfBase.ParamImpressionSSCC impressionSSCC, List<string> headerFields, List<ElementTransactionRF> linesTransaction, TransactionRfBase.TableTypes tableType)
        {
            return m_CurrentFactory.CreateNew(code, libelle, option, typeOperation, origineScan, norme128, libelles, largeursColonne, validationMouvement, impressionSSCC, headerFields, linesTransaction, tableType);
        }

        protected virtual ReceptionExpectedTransaction CreateNew(string code, string libelle, OptionRF option, TransactionRfBase.TypesOperation typeOperation, TransactionRfBase.OriginesScan origineScan, bool norme128, List<string> libelles, List<int> largeursColonne, TransactionRfBase.MouvementValidationTypes validationMouvement, TransactionRfBase.ParamImpressionSSCC impressionSSCC, List<string> headerFields, List<ElementTransactionRF> linesTransaction, TransactionRfBase.TableTypes tableType)
        {
            return new ReceptionExpectedTransaction(code, libelle, option, typeOperation, origineScan, norme128, libelles, largeursColonne, validationMouvement, impressionSSCC, headerFields, linesTransaction, tableType);
        }

        public static ReceptionExpectedTransaction GetReceptionExpectedListTransaction(bool isListFilteredByCurrentUser , bool isOneOrAll )
        {
            return m_CurrentFactory.DoGetReceptionExpectedListTransaction(isListFilteredByCurrentUser , isOneOrAll );
        }

        public static ReceptionExpectedTransaction GetReceptionExpectedTransaction(ReceptionExpected receptionExpected )
        {
            return m_CurrentFactory.DoGetReceptionExpectedTransaction(receptionExpected);
        }

        public static ReceptionExpectedTransaction GetReceptionExpectedStocksTransaction(ReceptionExpected receptionExpected, ReceptionExpectedLine receptionExpectedLine, IEnumerable<string> scans)
        {
            return m_CurrentFactory.DoGetReceptionExpectedStocksTransaction(receptionExpected, receptionExpectedLine, scans);
        }

        /// <summary>
        /// Runs the list query in order: build params, call the web service, then parse. Each step
        /// goes through m_CurrentFactory and takes the previous step's output.
        /// </summary>
        public virtual ReceptionExpectedTransaction DoGetReceptionExpectedListTransaction( bool isListFilteredByCurrentUser , bool isOneOrAll )
        {
            return m_CurrentFactory.DoGetReceptionExpectedListTransactionResult(m_CurrentFactory.DoGetReceptionExpectedListTransactionWebService(m_CurrentFactory.DoGetReceptionExpectedListTransactionParams( isListFilteredByCurrentUser , isOneOrAll )));
        }

        /// <summary>
        /// Sends the current user, site, role and option codes. XFILUSR holds the user code when
        /// filtering by current user, otherwise an empty string; XBTN1T is "1" when isOneOrAll is
        /// true, otherwise "0".
        /// </summary>
        protected virtual SubProgSimpleParams DoGetReceptionExpectedListTransactionParams( bool isListFilteredByCurrentUser , bool isOneOrAll)
        {
            SubProgSimpleParams subProgSimpleParams = new SubProgSimpleParams();
            subProgSimpleParams.Set("XUSER", User.Current.Code);
            subProgSimpleParams.Set("XSITE", User.Current.Site.Code);
            subProgSimpleParams.Set("XROLE", NavigationManager.CurrentRole.Code);
            subProgSimpleParams.Set("XOPTION", NavigationManager.CurrentOption.Code);
            subProgSimpleParams.Set("XFILUSR" , isListFilteredByCurrentUser ? User.Current.Code : "");
            subProgSimpleParams.Set("XBTN1T" , isOneOrAll ? "1" : "0");
            return subProgSimpleParams;
        }

        /// <summary>
        /// Execute runs on the object before it is returned. The parser then reads fields and the
        /// table from that same object.
        /// </summary>
        protected virtual WebService DoGetReceptionExpectedListTransactionWebService(SubProgSimpleParams Params)
        {
            WebService WS = new WebService( "XX1HTLARH" , Params );
            VerticalApp.WebServiceServerManager.Execute(WS);
            return WS;
        }

        /// <summary>
        /// Turns the list response into one element per reception. Rows are read in table order, so
        /// labels, widths and elements keep the server's order.
        /// </summary>
        protected virtual ReceptionExpectedTransaction DoGetReceptionExpectedListTransactionResult(WebService receptionExpectedListTransactionWS)
        {
            List<ElementTransactionRF> elementExpectedTransaction = new List<ElementTransactionRF>();
            List<string> libelles = new List<string>();
            List<int> largeurColonnes = new List<int>();

            // ENTETE
            string XTF = receptionExpectedListTransactionWS.GetField("XTF");
            // Any value other than "0", including an empty string, reads as true.
            bool XPARAMENT = receptionExpectedListTransactionWS.GetField("XPARAMENT") == "0" ? false : true ;
            string XPPFOR = receptionExpectedListTransactionWS.GetField("XPPFOR");
            // A null table yields empty label, width and element lists, and the transaction is
            // still built with them.
            X3Table header = receptionExpectedListTransactionWS.GetTable();
            if (header != null)
            {
                foreach (X3TableLine ligne in header.Lines)
                {
                    // Rows with an empty XARNUM make no element but still add a label and width
                    // below, so the label list can be longer than the element list. For example, a
                    // table of 5 rows with 3 reception codes gives 5 labels and 3 elements.
                    if (ligne.Get("XARNUM") != "")
                    {
                        string code = ligne.Get("XARNUM");
                        ReceptionExpectedStatus status = ReceptionExpectedStatusFactory.Get(ligne.GetInt32("XSTA"));
                        string receptionist = ligne.Get("XPRHUSR");
                        Site site = SiteFactory.New(ligne.Get("XPRHFCY"), ligne.Get("XPRHFCYNAM"));
                        Carrier carrier = CarrierFactory.New(ligne.Get("XBPTNUM"), ligne.Get("XBPTNAM"));
                        Supplier supplier = SupplierFactory.New(ligne.Get("XBPSNUM"), ligne.Get("XBPSNAM"));
                        Location receivingLocation = LocationFactory.New(ligne.Get("XLOCRCP"));
                        int numberOfLines = ligne.GetInt32("XNBL");
                        int numberOfLinesProcessed = ligne.GetInt32("XNBLTRT");

                        // A FormatException from parsing XPRHDAT is rethrown as
                        // FormatWebServiceException. It carries the service name, its params and
                        // result, and the field name XPRHDAT.
                        try
                        {
                            DateTime dateReception = DateConvert.StringToDate(ligne.Get("XPRHDAT"));
                        }
                        catch (FormatException exception)
                        {
                            throw new FormatWebServiceException("XX1HTLARH", receptionExpectedListTransactionWS.Params, receptionExpectedListTransactionWS.Result, new string[] { "XPRHDAT" }, exception);
                        }

                        string col1, col2, col3, col4, col5, col6, col7, col8, col9, col10;

                        // For cultures whose name starts with "fr", such as "fr-FR", every dot in
                        // the ten column texts becomes a comma, so "12.5" shows as "12,5". Other
                        // cultures keep the server text unchanged.
                        if (System.Globalization.CultureInfo.CurrentCulture.Name.Substring(0, 2) == "fr")
                        {
                            col1 = ligne.Get("XCOLONNE1").Replace(".", ",");
                            col2 = ligne.Get("XCOLONNE2").Replace(".", ",");
                            col3 = ligne.Get("XCOLONNE3").Replace(".", ",");
                            col4 = ligne.Get("XCOLONNE4").Replace(".", ",");
                            col5 = ligne.Get("XCOLONNE5").Replace(".", ",");
                            col6 = ligne.Get("XCOLONNE6").Replace(".", ",");
                            col7 = ligne.Get("XCOLONNE7").Replace(".", ",");
                            col8 = ligne.Get("XCOLONNE8").Replace(".", ",");
                            col9 = ligne.Get("XCOLONNE9").Replace(".", ",");
                            col10 = ligne.Get("XCOLONNE10").Replace(".", ",");
                        }
                        else
                        {
                            col1 = ligne.Get("XCOLONNE1");
                            col2 = ligne.Get("XCOLONNE2");
                            col3 = ligne.Get("XCOLONNE3");
                            col4 = ligne.Get("XCOLONNE4");
                            col5 = ligne.Get("XCOLONNE5");
                            col6 = ligne.Get("XCOLONNE6");
                            col7 = ligne.Get("XCOLONNE7");
                            col8 = ligne.Get("XCOLONNE8");
                            col9 = ligne.Get("XCOLONNE9");
                            col10 = ligne.Get("XCOLONNE10");
                        }

                        // The reception is built from its code alone. The status, site,
                        // receptionist, partners, location and line counts read above are then set
                        // on it before it is attached to the element.
                        ReceptionExpected receptionExpected = ReceptionExpectedFactory.New(code);
                        receptionExpected.Status = status;
                        receptionExpected.Site = site;
                        receptionExpected.Receptionist = receptionist;
                        receptionExpected.Supplier = supplier;
                        receptionExpected.Carrier = carrier;
                        receptionExpected.ReceivingLocation = receivingLocation;
                        receptionExpected.NumberOfLines = numberOfLines;
                        receptionExpected.NumberOfLinesProcessed = numberOfLinesProcessed;

                        ElementTransactionRF element = new ElementTransactionRF(col1, col2, col3, col4, col5, col6, col7, col8, col9, col10, receptionExpected);

                        elementExpectedTransaction.Add(element);
                    }

                    // Runs for every table row, keyed or not, so labels and widths stay aligned
                    // with the table rows rather than with the elements.
                    string libelle = ligne.Get("XLIBELLES");
                    int largeur = ligne.GetInt32("XLARGEURS");
                    libelles.Add(libelle);
                    largeurColonnes.Add(largeur);
                }
            }

            List<string> headerFields = new List<string>();

            // The list screen gets the XTF text as code, an empty header list, SSCC scan origin,
            // button validation, no SSCC printing and the List table type.
            return New( XTF, string.Empty, NavigationManager.CurrentOption, TransactionRfBase.TypesOperation.NonSignificative, TransactionRfBase.OriginesScan.SSCC, false, libelles, largeurColonnes, TransactionRfBase.MouvementValidationTypes.Button, TransactionRfBase.ParamImpressionSSCC.Aucune, headerFields, elementExpectedTransaction,  TransactionRfBase.TableTypes.List );
        }

        /// <summary>
        /// Same three-step chain as the list query, but the requested reception is also passed to
        /// the parser so each detail line can be linked to it.
        /// </summary>
        protected virtual ReceptionExpectedTransaction DoGetReceptionExpectedTransaction(ReceptionExpected receptionExpected)
        {
            return m_CurrentFactory.DoGetReceptionExpectedTransactionResult(m_CurrentFactory.DoGetReceptionExpectedTransactionWebService(m_CurrentFactory.DoGetReceptionExpectedTransactionParams( receptionExpected )), receptionExpected);
        }

        protected virtual SubProgSimpleParams DoGetReceptionExpectedTransactionParams( ReceptionExpected receptionExpected)
        {
            SubProgSimpleParams subProgSimpleParams = new SubProgSimpleParams();
            subProgSimpleParams.Set("XUSER", User.Current.Code);
            subProgSimpleParams.Set("XSITE", User.Current.Site.Code);
            subProgSimpleParams.Set("XROLE", NavigationManager.CurrentRole.Code);
            subProgSimpleParams.Set("XOPTION", NavigationManager.CurrentOption.Code);
            // A null reception sends a null XARNUM rather than failing here.
            subProgSimpleParams.Set("XARNUM", receptionExpected != null ? receptionExpected.Code : null);
            return subProgSimpleParams;
        }

        protected virtual WebService DoGetReceptionExpectedTransactionWebService(SubProgSimpleParams Params)
        {
            WebService wS = new WebService("XX1HTLIGAR", Params);
            VerticalApp.WebServiceServerManager.Execute(wS);
            return wS;
        }

        /// <summary>
        /// Reads the detail response into one element per reception line, keyed by XARLIN.
        /// </summary>
        protected virtual ReceptionExpectedTransaction DoGetReceptionExpectedTransactionResult(WebService receptionExpectedTransactionWS, ReceptionExpected receptionExpected)
        {
            List<ElementTransactionRF> elementTransactionRFs = new List<ElementTransactionRF>();
            List<string> strs = new List<string>();
            List<int> nums = new List<int>();
            receptionExpectedTransactionWS.GetInt32("XLIGRCP");
            receptionExpectedTransactionWS.GetInt32("XLIGTOT");
            // XTF becomes the transaction code; XLIB1 and XLIB2 become the two header fields.
            string field = receptionExpectedTransactionWS.GetField("XTF");
            receptionExpectedTransactionWS.GetBoolean("XPARAMDET");
            receptionExpectedTransactionWS.GetBoolean("XTF128");
            string str = receptionExpectedTransactionWS.GetField("XLIB1");
            string field1 = receptionExpectedTransactionWS.GetField("XLIB2");
            X3Table table = receptionExpectedTransactionWS.GetTable();
            if (table != null)
            {
                // Labels and widths are added before the key test, so every row contributes one of
                // each.
                foreach (X3TableLine line in table.Lines)
                {
                    string libelle = line.Get("XLIBELLES");
                    int num = line.GetInt32("XLARGEURS");
                    strs.Add(libelle);
                    nums.Add(num);

                    // Rows whose XARLIN text is exactly "0" give only a label and width. The test
                    // is on raw text, so any other text, including an empty string, goes on to
                    // GetInt32.
                    if (line.Get("XARLIN") != "0")
                    {
                        int numLine = line.GetInt32("XARLIN");
                        ReceptionExpectedOriginType originType = ReceptionExpectedOriginTypeFactory.Get(line.GetInt32("XORITYP"));
                        string originNumber = line.Get("XORINUM");
                        int originLine = line.GetInt32("XORILIN");
                        int originSequence = line.GetInt32("XORISEQ");
                        Item itemReference = ItemFactory.New(line.Get("XITMREF"));
                        decimal num1 = line.GetDecimal("XQTYPUU");
                        decimal quantity = line.GetDecimal("XQTYPCU");
                        decimal quantityProcessed = line.GetDecimal("XQTYSTU");
                        decimal num2 = line.GetDecimal("XQTYPCUTRT");
                        Unit unitSup = UnitFactory.Get(line.Get("XPUU"));
                        Unit unitSale = UnitFactory.Get(line.Get("XPCU"));
                        bool isProcessed = line.GetBoolean("XARLFLG");
                        bool isGS1 = line.GetBoolean("XBPSFLGGS1");

                        string col1, col2, col3, col4, col5, col6, col7, col8, col9, col10;
                        // Same culture rule as the list screen: "fr" cultures get a comma in place
                        // of every dot in the ten columns.
                        if (System.Globalization.CultureInfo.CurrentCulture.Name.Substring(0, 2) == "fr")
                        {
                            col1 = line.Get("XCOLONNE1").Replace(".", ",");
                            col2 = line.Get("XCOLONNE2").Replace(".", ",");
                            col3 = line.Get("XCOLONNE3").Replace(".", ",");
                            col4 = line.Get("XCOLONNE4").Replace(".", ",");
                            col5 = line.Get("XCOLONNE5").Replace(".", ",");
                            col6 = line.Get("XCOLONNE6").Replace(".", ",");
                            col7 = line.Get("XCOLONNE7").Replace(".", ",");
                            col8 = line.Get("XCOLONNE8").Replace(".", ",");
                            col9 = line.Get("XCOLONNE9").Replace(".", ",");
                            col10 = line.Get("XCOLONNE10").Replace(".", ",");
                        }
                        else
                        {
                            col1 = line.Get("XCOLONNE1");
                            col2 = line.Get("XCOLONNE2");
                            col3 = line.Get("XCOLONNE3");
                            col4 = line.Get("XCOLONNE4");
                            col5 = line.Get("XCOLONNE5");
                            col6 = line.Get("XCOLONNE6");
                            col7 = line.Get("XCOLONNE7");
                            col8 = line.Get("XCOLONNE8");
                            col9 = line.Get("XCOLONNE9");
                            col10 = line.Get("XCOLONNE10");
                        }

                        // Each line is linked to the reception passed in by the caller, not to one
                        // read from the response, together with its origin and item. The processed
                        // and GS1 flags are then set from the row.
                        ReceptionExpectedLine receptionExpectedLine = ReceptionExpectedLineFactory.New(receptionExpected, numLine, originType, originNumber, originLine, originSequence, itemReference);
                        receptionExpectedLine.IsProcessed = isProcessed;
                        receptionExpectedLine.IsSupplierGS1 = isGS1;
                        ElementTransactionRF element = new ElementTransactionRF(col1, col2, col3, col4, col5, col6, col7, col8, col9, col10, receptionExpectedLine);
                        elementTransactionRFs.Add(element);
                    }
                }
            }

            List<string> headerFields = new List<string>() { str, field1 };

            // The detail screen uses the Parameters table type and the two header labels read from
            // XLIB1 and XLIB2.
            return New(field, string.Empty, NavigationManager.CurrentOption, TransactionRfBase.TypesOperation.NonSignificative, TransactionRfBase.OriginesScan.SSCC, false, strs, nums, TransactionRfBase.MouvementValidationTypes.Button, TransactionRfBase.ParamImpressionSSCC.Aucune, headerFields, elementTransactionRFs, TransactionRfBase.TableTypes.Parameters);
        }

        /// <summary>
        /// In this chain the parser takes the reception first and the executed WebService second,
        /// the reverse of the detail parser's argument order.
        /// </summary>
        protected virtual ReceptionExpectedTransaction DoGetReceptionExpectedStocksTransaction(ReceptionExpected receptionExpected, ReceptionExpectedLine receptionExpectedLine, IEnumerable<string> scans)
        {
            return m_CurrentFactory.DoGetReceptionExpectedStocksTransactionResult(receptionExpected, m_CurrentFactory.DoGetReceptionExpectedStocksTransactionExecute(m_CurrentFactory.DoGetReceptionExpectedStocksTransactionParams(receptionExpected, receptionExpectedLine, scans)));
        }

        /// <summary>
        /// XCRITARNUM and XCRITARLIN select the reception and line; a null line sends 0.
        /// </summary>
        protected virtual SubProgSimpleParams DoGetReceptionExpectedStocksTransactionParams(ReceptionExpected receptionExpected, ReceptionExpectedLine receptionExpectedLine, IEnumerable<string> scans)
        {
            SubProgSimpleParams subProgSimpleParams = new SubProgSimpleParams();
            subProgSimpleParams.Set("XUSER", User.Current.Code);
            subProgSimpleParams.Set("XSITE", User.Current.Site.Code);
            subProgSimpleParams.Set("XROLE", NavigationManager.CurrentRole.Code);
            subProgSimpleParams.Set("XOPTION", NavigationManager.CurrentOption.Code);
            subProgSimpleParams.Set("XCRITARNUM", receptionExpected != null ? receptionExpected.Code : null);
            subProgSimpleParams.Set("XCRITARLIN", (receptionExpectedLine != null ? receptionExpectedLine.Line : 0));
            // A table is attached only when scans holds at least one item. Null or empty strings
            // are skipped, so {"A", "", "B"} gives two XCRITSCANS lines, and a list of only empty
            // strings attaches a table with no lines.
            if (scans != null && scans.Any())
            {
                subProgSimpleParams.Table = new X3Table(10, "E2");
                foreach (string scan in scans.Where(s => !string.IsNullOrEmpty(s)))
                {
                    X3TableLine X3TableLine = new X3TableLine();
                    X3TableLine.Add("XCRITSCANS", scan);
                    subProgSimpleParams.Table.Add(X3TableLine);
                }
            }
            return subProgSimpleParams;
        }

        /// <summary>
        /// Calls XX1HTSTOAR with the prepared criteria and returns the same object for parsing.
        /// </summary>
        protected virtual WebService DoGetReceptionExpectedStocksTransactionExecute(SubProgSimpleParams parameters)
        {
            WebService wS = new WebService("XX1HTSTOAR", parameters);
            VerticalApp.WebServiceServerManager.Execute(wS);
            return wS;
        }

        /// <summary>
        /// Builds one numbered element per stock row and groups the rows under shared reception
        /// line objects.
        /// </summary>
        protected virtual ReceptionExpectedTransaction DoGetReceptionExpectedStocksTransactionResult(ReceptionExpected receptionExpected, WebService receptionExpectedStockLinesTransactionWS)
        {
            List<string> strs = new List<string>();
            List<int> nums = new List<int>();
            List<ElementTransactionRF> elementTransactionRFs = new List<ElementTransactionRF>();
            // Caches reception lines by XARLIN so stock rows of the same line share one object.
            // The first row seen for a number fixes its origin, item and GS1 flag, and later rows
            // reuse it. For example, rows with XARLIN 10, 10, 20 create two lines, the first
            // shared by two stock lines.
            Dictionary<int, ReceptionExpectedLine> receptionExpectedLines = new Dictionary<int, ReceptionExpectedLine>();
            // Running counter for element line numbers; it counts only rows that become elements.
            int numLine = 0;
            string field = receptionExpectedStockLinesTransactionWS.GetField("XTF");
            // XCRITERR is read before the table and copied onto the result after construction.
            bool lastScanIncorrect = receptionExpectedStockLinesTransactionWS.GetBoolean("XCRITERR");
            X3Table table = receptionExpectedStockLinesTransactionWS.GetTable();
            if (table != null)
            {
                foreach (X3TableLine line in table.Lines)
                {
                    string libelle = line.Get("XLIBELLES");
                    int num = line.GetInt32("XLARGEURS");
                    strs.Add(libelle);
                    nums.Add(num);
                    // Rows whose XARSTK text is "0" add only a label and width.
                    if (!line.Get("XARSTK").Equals("0"))
                    {
                        // Any FormatException raised while reading this row is rewrapped below, so
                        // one bad row aborts the whole result.
                        try
                        {
                            int numStockLine = line.GetInt32("XARSTK");
                            Pallet palletNumber = PalletFactory.New(line.Get("XPALNUM"), User.Current.Site);
                            string palletOrigin = line.Get("XPALNUMORI");
                            Location location = LocationFactory.New(line.Get("XLOC"));
                            StockStatus status = StockStatusFactory.New(line.Get("XSTA"), "");
                            decimal quantityByStockUnit = line.GetDecimal("XQTYSTU");
                            decimal quantity = line.GetDecimal("XQTYPCU");
                            decimal num2 = line.GetDecimal("XQTYALL");
                            decimal num3 = line.GetDecimal("XQTYPCU");
                            decimal num4 = line.GetDecimal("XQTYPCU");
                            // The coefficient is read before the units because it is passed into
                            // the sales unit; the stock unit is built without one.
                            decimal unitCoefficient = line.GetDecimal("XPCUSTUCOE");
                            Unit stockUnit = UnitFactory.Get(line.Get("XSTU"));
                            Unit salesUnit = UnitFactory.Get(line.Get("XPCU"), unitCoefficient);
                            bool serializedItem = line.GetBoolean("XFLGSSCC");
                            // The item gets the sales unit and the XFLGSSCC flag from the factory
                            // call; its stock unit is assigned afterwards.
                            Item itemReference = ItemFactory.New(line.Get("XITMREF"), line.Get("XITMDES"), salesUnit, serializedItem);
                            itemReference.UniteStock = stockUnit;
                            // The expiry date is used twice: inside the batch and directly on the
                            // stock line.
                            DateTime expirationDate = DateConvert.StringToDate(line.Get("XSHLDAT"));
                            Batch batch = BatchFactory.New(line.Get("XLOT"), line.Get("XSLO"), expirationDate, itemReference);
                            string lotSupplier = line.Get("XBPSLOT");
                            string serial = line.Get("XSERNUM");
                            string ctrnum = line.Get("XCTRNUM");
                            string ctrNumSclNum = string.Empty;
                            int num5 = line.GetInt32("XARLIN");
                            ReceptionExpectedOriginType receptionExpectedOriginType = ReceptionExpectedOriginTypeFactory.Get(line.GetInt32("XORITYP"));
                            string originNumber = line.Get("XORINUM");
                            int originLine = line.GetInt32("XORILIN");
                            int originSequence = line.GetInt32("XORISEQ");

                            ReceptionExpectedLine receptionExpectedLine;
                            if (receptionExpectedLines.ContainsKey(num5))
                            {
                                receptionExpectedLine = receptionExpectedLines[num5];
                            }
                            else
                            {
                                receptionExpectedLine = ReceptionExpectedLineFactory.New(receptionExpected, num5, receptionExpectedOriginType, originNumber, originLine, originSequence, itemReference);
                                receptionExpectedLine.IsSupplierGS1 = line.GetBoolean("XBPSFLGGS1");
                                receptionExpectedLines.Add(num5, receptionExpectedLine);
                            }

                            // Stock rows have eight columns instead of ten; the same "fr" culture
                            // rule turns every dot into a comma.
                            string col1, col2, col3, col4, col5, col6, col7, col8;
                            if (System.Globalization.CultureInfo.CurrentCulture.Name.Substring(0, 2) == "fr")
                            {
                                col1 = line.Get("XCOLONNE1").Replace(".", ",");
                                col2 = line.Get("XCOLONNE2").Replace(".", ",");
                                col3 = line.Get("XCOLONNE3").Replace(".", ",");
                                col4 = line.Get("XCOLONNE4").Replace(".", ",");
                                col5 = line.Get("XCOLONNE5").Replace(".", ",");
                                col6 = line.Get("XCOLONNE6").Replace(".", ",");
                                col7 = line.Get("XCOLONNE7").Replace(".", ",");
                                col8 = line.Get("XCOLONNE8").Replace(".", ",");
                            }
                            else
                            {
                                col1 = line.Get("XCOLONNE1");
                                col2 = line.Get("XCOLONNE2");
                                col3 = line.Get("XCOLONNE3");
                                col4 = line.Get("XCOLONNE4");
                                col5 = line.Get("XCOLONNE5");
                                col6 = line.Get("XCOLONNE6");
                                col7 = line.Get("XCOLONNE7");
                                col8 = line.Get("XCOLONNE8");
                            }

                            // The stock line is created under the shared reception line with its
                            // XARSTK number. Its quantity comes from XQTYPCU, and its unit is the
                            // sales unit with its coefficient.
                            ReceptionExpectedStockLine receptionExpectedStockLine = ReceptionExpectedStockLineFactory.New(receptionExpectedLine, numStockLine);
                            receptionExpectedStockLine.Location = location;
                            receptionExpectedStockLine.ExpirationDate = expirationDate;
                            receptionExpectedStockLine.SupplierBatch = lotSupplier;
                            receptionExpectedStockLine.Batch = batch;
                            receptionExpectedStockLine.Pallet = palletNumber;
                            receptionExpectedStockLine.PalletOriginCode = palletOrigin;
                            receptionExpectedStockLine.StockStatus = status;
                            receptionExpectedStockLine.Quantity = quantity;
                            receptionExpectedStockLine.Unit = salesUnit;
                            receptionExpectedStockLine.UnitCoefficient = unitCoefficient;
                            receptionExpectedStockLine.Ctrnum = ctrnum;
                            receptionExpectedStockLine.Serial = serial;

                            ElementTransactionRF element = new ElementTransactionRF(col1, col2, col3, col4, col5, col6, col7, col8, receptionExpectedStockLine);
                            // Numbers start at 1 and count only kept rows, so XARSTK values 5, 0,
                            // 7 give elements numbered 1 and 2.
                            element.LineNumber= ++numLine;

                            elementTransactionRFs.Add(element);
                        }
                        catch (FormatException e)
                        {
                            // The wrapper carries the web service name, its params and result, and
                            // a fixed list of field names, whichever field failed.
                            throw new FormatWebServiceException(receptionExpectedStockLinesTransactionWS.Name, receptionExpectedStockLinesTransactionWS.Params, receptionExpectedStockLinesTransactionWS.Result, new string[] { "XSTOCOU", "XCOEFF", "XQTYUS", "XQTYUC", "XQTYALL" }, e);
                        }
                    }
                }
            }

            // Two empty header entries, the same count the detail screen fills from XLIB1 and
            // XLIB2.
            List<string> headerFields = new List<string>() { "", "" };

            // The stock screen uses the Stock table type. The transaction is held in a variable so
            // the scan flag can be set before returning.
            ReceptionExpectedTransaction rt = New(field, string.Empty, NavigationManager.CurrentOption, TransactionRfBase.TypesOperation.NonSignificative, TransactionRfBase.OriginesScan.SSCC, false, strs, nums, TransactionRfBase.MouvementValidationTypes.Button, TransactionRfBase.ParamImpressionSSCC.Aucune, headerFields, elementTransactionRFs, TransactionRfBase.TableTypes.Stock);
            rt.IsLastScanIncorrect = lastScanIncorrect;
            return rt;
        }
    }
}

/*
 * Builds PalletizationTransaction objects for the RF screens from two server subprograms,
 * XTRANSACRF (stock lines for a scanned overpacking) and XPALSCANBP (lines of a palletization
 * preparation for a pallet code). Each public static method forwards to one shared factory
 * instance, so a subclass installed with ChangeImplementation can override creation or either
 * loading method for the whole process. Both loaders send the scan together with the current
 * user's site and the navigation role and option, so those must be set before either is called.
 * They then read header fields from the response and turn each kept table row into an
 * ElementTransactionRF. Finally they pass everything back through New, so an overridden CreateNew
 * also applies to transactions built from server data.
 */
using System;
using System.Collections.Generic;

using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stockrf.webservices.exceptions;
using com.jallarel.dotnet.stocksrf.conversion;
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.models.factories;
using com.jallarel.dotnet.stocksrf.models.interfaces;
using StockRF.models;

namespace com.jallarel.dotnet.stocksrf.models.factories
{
    /// <summary>
    /// Static facade over a replaceable instance: callers use the static members, and subclasses
    /// change behaviour through the protected and public virtual members.
    /// </summary>
    public class PalletizationTransactionFactory
    {
        /// <summary>
        /// Shared by every static call in the process, so replacing it changes how all later
        /// transactions are created and loaded.
        /// </summary>
        private static PalletizationTransactionFactory m_CurrentFactory = new PalletizationTransactionFactory();

        /// <summary>
        /// A null argument throws ArgumentNullException and keeps the current factory in place.
        /// </summary>
        public static void ChangeImplementation(PalletizationTransactionFactory pNewFactory)
        {
            if (pNewFactory != null)
                m_CurrentFactory = pNewFactory;
            else
                throw new ArgumentNullException();
        }


        /// <summary>
        /// Both loading methods below also go through this entry point, so the installed factory's
        /// CreateNew decides the concrete transaction they return.
        /// </summary>
        public static PalletizationTransaction New(string code, string libelle, OptionRF option, TransactionRfBase.TypesOperation typeOperation, TransactionRfBase.OriginesScan origineScan, bool norme128,
          List<string> libelles, List<int> largeursColonne, TransactionRfBase.MouvementValidationTypes validationMouvement, TransactionRfBase.ParamImpressionSSCC impressionSSCC,
          List<string> headerFields, List<ElementTransactionRF> linesTransaction,  TransactionRfBase.TableTypes tableType)
        {
            return m_CurrentFactory.CreateNew(code, libelle, option, typeOperation, origineScan, norme128, libelles, largeursColonne, validationMouvement, impressionSSCC, headerFields, linesTransaction, tableType);
        }

        /// <summary>
        /// Dispatches to the installed factory, so an override of
        /// DoGetStockLinesWithPackingTransaction replaces the whole XTRANSACRF load.
        /// </summary>
        public static PalletizationTransaction GetStockLinesWithPackingTransaction(OverPacking overpacking)
        {
            return m_CurrentFactory.DoGetStockLinesWithPackingTransaction(overpacking);
        }

        /// <summary>
        /// Reprise en main des lignes du palettier à partir du code pallet
        /// </summary>
        public static PalletizationTransaction GetStockLineFromPalletizationPreparation(string scan)
        {
            // Dispatches to the installed factory's XPALSCANBP loader, using the scanned value as
            // the pallet code.
            return m_CurrentFactory.DoGetStockLinesFromPalletizationPreparationTransaction(scan);
        }


        /// <summary>
        /// The default passes every argument unchanged to the PalletizationTransaction constructor.
        /// </summary>
        protected virtual PalletizationTransaction CreateNew(string code, string libelle, OptionRF option, TransactionRfBase.TypesOperation typeOperation, TransactionRfBase.OriginesScan origineScan, bool norme128,
          List<string> libelles, List<int> largeursColonne, TransactionRfBase.MouvementValidationTypes validationMouvement, TransactionRfBase.ParamImpressionSSCC impressionSSCC,
          List<string> headerFields, List<ElementTransactionRF> linesTransaction, TransactionRfBase.TableTypes tableType)
        {
            return new PalletizationTransaction(code, libelle, option, typeOperation, origineScan, norme128, libelles, largeursColonne, validationMouvement, impressionSSCC, headerFields, linesTransaction, tableType);
        }

        /// <summary>
        /// Calls XTRANSACRF for the overpacking code, reads the transaction settings from the
        /// response header, and wraps every non-empty table row in a SubPacking inside an
        /// ElementTransactionRF. The overpacking is also updated in place, because its Emplacement
        /// can be set from a row.
        /// </summary>
        public virtual PalletizationTransaction DoGetStockLinesWithPackingTransaction(OverPacking overpacking)
        {
            SubProgSimpleParams alParam = new SubProgSimpleParams();
            alParam.Set("XSCAN", overpacking.Code);
            alParam.Set("XSITE", User.Current.Site.Code);
            alParam.Set("XROLE", NavigationManager.CurrentRole.Code);
            alParam.Set("XOPTION", NavigationManager.CurrentOption.Code);
            // Only the scan, site, role and option differ between calls. The session, context,
            // line and XPRHNUM parameters are always sent as empty or "0".
            alParam.Set("XNUMSES", string.Empty);
            alParam.Set("XCONTEX", "0");
            alParam.Set("XNUMLIGNE", "0");
            alParam.Set("XPRHNUM", string.Empty);
            WebService ws;
            ws = new WebService("XTRANSACRF", alParam);
            // All the reads below use the response held by ws after this call, so it must come
            // first.
            VerticalApp.WebServiceServerManager.Execute(ws);
            // These are declared outside the try so they can be used after it. The catch always
            // throws, so they are assigned whenever execution goes past it.
            string codeFonction, libelleFonction;
            TransactionRfBase.OriginesScan originesScan;
            TransactionRfBase.TypesOperation typesOperation;
            bool bHaveCode128;
            TransactionRfBase.MouvementValidationTypes typesMouvementValidation;
            string libel1, libel2, messageRetour;
            TransactionRfBase.ParamImpressionSSCC impressionSSCC;
            bool generateColisage;
            string optionPalettisationEnCours;
            bool controleContenuSSCC2;
            bool modeControleGlobal;
            TransactionRfBase.ModesSurConditionnement modePalettisation;
            string etatSsccConditionnement;

            try
            {
                messageRetour = ws.MessageRetour;
                codeFonction = ws.GetField("XTF");
                libelleFonction = ws.GetField("XTFLIB");
                // The integer codes from the response become enums through the TransactionRfBase
                // helpers. The typed getters throw FormatException on text that will not parse,
                // and the catch below handles it.
                originesScan = TransactionRfBase.GetOriginFromInt(ws.GetInt32("XTFORI"));
                typesOperation = TransactionRfBase.GetTypesOperationFromInt(ws.GetInt32("XTFOPE"));
                bHaveCode128 = ws.GetBoolean("XTF128");
                string stockStatusOriginCode = ws.GetField("XTFSTAORI");
                string stockStatusDestinationCode = ws.GetField("XTFSTADES");
                int operationModeFlag = ws.GetInt32("XTFMOD");
                int updateStockDirectionValue = ws.GetInt32("XTFIDT");
                typesMouvementValidation = TransactionRfBase.GetMouvementValidationTypeFromInt(ws.GetInt32("XTFVAL"));
                bool printOnValidationFlag = ws.GetBoolean("XTFEDTAUT");
                bool unpackOnValidationFlag = ws.GetBoolean("XTFDCDAUT");
                bool automaticTransfertFlag = ws.GetBoolean("XTFTRFGLB");
                bool uniqueLineTransfertFlag = ws.GetBoolean("XTFTRF1VN");
                bool multiSsccFlag = ws.GetBoolean("XTFMULSSCC");
                string transactionCode = ws.GetField("TRSCOD");
                string taskCode = ws.GetField("PRECOD");
                bool unitChangingFlag = ws.GetBoolean("XTFCHGUNIT");
                libel1 = ws.GetField("XLIB1");
                libel2 = ws.GetField("XLIB2");
                int numberOfLinesToPick = ws.GetInt32("XTFNBCPT");
                int numberOfPreparedLines = ws.GetInt32("XTFNBRCP");
                int addLines = ws.GetInt32("XTFADDLIN");
                string stockStatusDefautCode = ws.GetField("XTFSTADFT");

                StockStatusFactory.New(stockStatusDefautCode, string.Empty);
                string reportingCode = ws.GetField("XTFDEBRPT");
                impressionSSCC = TransactionRfBase.GetParamImpressionSSCCFromInt(ws.GetInt32("XIMPDEBFIN"));
                generateColisage = ws.GetBoolean("XTFPKD");
                optionPalettisationEnCours = ws.GetField("XTFFCTSSC");
                controleContenuSSCC2 = ws.GetBoolean("XTFCTLSSC");
                modeControleGlobal = ws.GetBoolean("XTFCTLGLB");
            // This mode later decides whether each SubPacking is keyed by the pallet code or by
            // the row's SSCC.
            modePalettisation = TransactionRfBase.GetModeOverPackingFromInt(ws.GetInt32("XTFMODPAL"));
                etatSsccConditionnement = ws.GetField("XTFRPTSSC");
                TransactionRfBase.ModesNvSSCCDeconditionnement modeNouvelSscDeconditionnement = TransactionRfBase.GetModesNvSSCCDeconditionnementFromInt(ws.GetInt32("XTFDCDMOD"));
                TransactionRfBase.ModesDeSaisie modeDeSaisie = TransactionRfBase.GetModesDeSaisieFromInt(ws.GetInt32("XTFMODSAI"));
                int typePromotionFlag = ws.GetInt32("XTYPQTY");
                int originQuantitiesFlag = ws.GetInt32("XINIQTY");
                int promotionLineFlag = ws.GetInt32("XPRHLIN");
                int invisibleLinesNumber = ws.GetInt32("XNBLIGINV");
                int countedLinesNumber = ws.GetInt32("XNBLIGCPT");
                string friendlyFctString = ws.GetField("XTFFCYD");
                bool autoPathFlag = ws.GetBoolean("XTFAUTPTH");
            }
            catch (FormatException exception)
            {
                // A parse failure in any header read is rethrown with the service name, the
                // parameters sent, the raw result and a list of the typed field names to inspect.
                // The original exception is kept as the inner exception.
                throw new FormatWebServiceException("XTRANSACRF", alParam, ws.Result, new string[] { "XTFORI",
                                                                                                "XTF128",
                                                                                                "XTFMOD",
                                                                                                "XTFIDT",
                                                                                                "XTFVAL",
                                                                                                "XTFEDTAUT",
                                                                                                "XTFDCDAUT",
                                                                                                "XTFRFGLB",
                                                                                                "XTFTRF1VN",
                                                                                                "XTFMULSSCC" }, exception);

            }

            List <string> libelles = new List<string>();
            List<int> largeursColonne = new List<int>();
            List<ElementTransactionRF> lTransacParams = new List<ElementTransactionRF>();
            // The detail table can be null. Each block below checks for that, and the lists then
            // stay empty.
            X3Table table = ws.GetTable();
            List<string> colTitresFormula = new List<string>();
            // Column title formulas come from the first row only; an empty Lines collection
            // gives an empty list.
            if (table != null && table.Lines.Count > 0)
            {
                colTitresFormula.Add(table.Lines[0].Get("XCOLONNE1"));
                colTitresFormula.Add(table.Lines[0].Get("XCOLONNE2"));
                colTitresFormula.Add(table.Lines[0].Get("XCOLONNE3"));
                colTitresFormula.Add(table.Lines[0].Get("XCOLONNE4"));
                colTitresFormula.Add(table.Lines[0].Get("XCOLONNE5"));
                colTitresFormula.Add(table.Lines[0].Get("XCOLONNE6"));
                colTitresFormula.Add(table.Lines[0].Get("XCOLONNE7"));
                colTitresFormula.Add(table.Lines[0].Get("XCOLONNE8"));
            }

            // Every row adds one entry to libelles and largeursColonne, including rows skipped as
            // empty, so those two lists have exactly one entry per table row.
            if (table != null)
            {
                foreach (X3TableLine tableLine in table.Lines)
                {
                    // Si la ligne de détails n'est pas vide
                    if (!(tableLine.Get("XSTOCOU") == "0" && tableLine.Get("XITMREF") == "")) // la qté du stock est 0 et l'article de la table temporaire est vide
                    {
                        // Declared before the try so they are still in scope for the SubPacking
                        // construction after the catch.
                        long stockLineStockNumber;
                        Pallet pallet;
                        Item item;
                        Location sourceLocation;
                        Unit stockUnit;
                        decimal manufacturingUnitConversionRatio;
                        Unit packingUnit;
                        string ssccOfStockedMaterial;
                        string libel3;
                        string libel4;
                        string libel5;
                        string libel6;
                        string libel7;
                        string libel8;
                        string libel9;
                        string libel10;
                        try
                        {
                            #region Construction de StockLineSourceToProcess
                            // Read as a 64-bit number here, whereas the preparation loader reads
                            // the same field with GetInt32.
                            stockLineStockNumber = tableLine.GetInt64("XSTOCOU");
                            pallet = PalletFactory.New(tableLine.Get("XPALNUM"), User.Current.Site);
                            sourceLocation = LocationFactory.New(tableLine.Get("XLOC"));
                            StockStatus stockStatus = StockStatusFactory.New(tableLine.Get("XSTA"), string.Empty);
                            decimal stockQuantityInUnit = tableLine.GetDecimal("XQTYUS");
                            decimal stockQuantityInPacking = tableLine.GetDecimal("XQTYUC");
                            decimal stockQuantityTotal = tableLine.GetDecimal("XQTYALL");
                            decimal availableQuantity = tableLine.GetDecimal("XQTYDISPO");
                            decimal ssccQuantity = tableLine.GetDecimal("XQTYSSCC");
                            manufacturingUnitConversionRatio = tableLine.GetDecimal("XCOEFF");
                            string stockUnitCode = tableLine.Get("XSTU");
                            stockUnit = UnitFactory.Get(stockUnitCode);
                            // The packing unit carries the row's XCOEFF ratio between packing and
                            // stock units. The stock unit is looked up without a ratio and then
                            // assigned to the item.
                            packingUnit = UnitFactory.Get(tableLine.Get("XPCU"), manufacturingUnitConversionRatio);
                            bool itemManagedInPackings = tableLine.GetBoolean("XITMSSCC");
                            item = ItemFactory.New(tableLine.Get("XITMREF"), tableLine.Get("XITMDES"), packingUnit, itemManagedInPackings);
                            item.UniteStock = stockUnit;
                            // The shelf-life date arrives as text and goes through DateConvert
                            // before the batch is built with it.
                            DateTime shelfLifeDate = DateConvert.StringToDate(tableLine.Get("XSHLDAT"));
                            Batch batch = BatchFactory.New(tableLine.Get("XLOT"), tableLine.Get("XSLOT"), shelfLifeDate, item);
                            string serialNumber = tableLine.Get("XSERNUM");
                            ssccOfStockedMaterial = tableLine.Get("XCTRNUM");
                            string manufacturingReferenceNumber = tableLine.Get("XREFSRF");
                            int stockItemNumber = tableLine.GetInt32("XITMNUM");
                            string controlLocationCode = tableLine.Get("XLOCPRO");
                            Location controlLocation = LocationFactory.New(controlLocationCode);
                            bool mustControlStock = tableLine.GetBoolean("XEXCLU");
                            #endregion Construction de StockLineSourceToProcess

                            #region Construction de ElementTransactionRF
                            // Under any culture whose name starts with "fr", every dot in the
                            // column texts becomes a comma, so "12.5" is shown as "12,5". The
                            // replacement covers the whole text, not only numbers.
                            if (System.Globalization.CultureInfo.CurrentCulture.Name.Substring(0,2) == "fr")
                            {
                                libel3 = tableLine.Get("XCOLONNE1").Replace('.', ',');
                                libel4 = tableLine.Get("XCOLONNE2").Replace('.', ',');
                                libel5 = tableLine.Get("XCOLONNE3").Replace('.', ',');
                                libel6 = tableLine.Get("XCOLONNE4").Replace('.', ',');
                                libel7 = tableLine.Get("XCOLONNE5").Replace('.', ',');
                                libel8 = tableLine.Get("XCOLONNE6").Replace('.', ',');
                                libel9 = tableLine.Get("XCOLONNE7").Replace('.', ',');
                                libel10 = tableLine.Get("XCOLONNE8").Replace('.', ',');
                            }
                            else
                            {
                                libel3 = tableLine.Get("XCOLONNE1");
                                libel4 = tableLine.Get("XCOLONNE2");
                                libel5 = tableLine.Get("XCOLONNE3");
                                libel6 = tableLine.Get("XCOLONNE4");
                                libel7 = tableLine.Get("XCOLONNE5");
                                libel8 = tableLine.Get("XCOLONNE6");
                                libel9 = tableLine.Get("XCOLONNE7");
                                libel10 = tableLine.Get("XCOLONNE8");
                            }
                                #endregion Construction de ElementTransactionRF
                        }
                        catch (FormatException exception)
                        {
                            // A parse failure in a detail row aborts the whole load. It is
                            // rethrown with the service context and the quantity and counter field
                            // names.
                            throw new FormatWebServiceException("XTRANSACRF", alParam, ws.Result, new string[] { "XSTOCOU",
                                                                                                            "XCOEFF",
                                                                                                            "XQTYUS",
                                                                                                            "XQTYUC",
                                                                                                            "XQTYALL" }, exception);
                        }

                        // A row goes on when it has a non-zero stock counter or an item.
                        if (stockLineStockNumber != 0 || item != null)
                        {
                            // In the default mode, which is the enum's zero value, the SubPacking
                            // is keyed by the pallet code. Any other mode keys it by the row's
                            // SSCC (XCTRNUM) instead.
                            if (modePalettisation == default(TransactionRfBase.ModesSurConditionnement))
                            {
                                SubPacking subPacking = SubPackingFactory.New(overpacking, pallet.Code, PackagingFactory.New(tableLine.Get("XPCKLIN")));
                                ElementTransactionRF elementTrans = new ElementTransactionRF(libel3, libel4, libel5, libel6, libel7, libel8, libel9, libel10, null, null, subPacking);
                                lTransacParams.Add(elementTrans);
                            }
                            else
                            {
                                SubPacking subPacking = SubPackingFactory.New(overpacking, ssccOfStockedMaterial, PackagingFactory.New(tableLine.Get("XPCKLIN")));
                                ElementTransactionRF elementTrans = new ElementTransactionRF(libel3, libel4, libel5, libel6, libel7, libel8, libel9, libel10, null, null, subPacking);
                                lTransacParams.Add(elementTrans);
                                // This is set for each kept row, so with several rows the
                                // overpacking ends up with the source location of the last one.
                                overpacking.Emplacement = sourceLocation;
                            }
                        }
                    }
                    // Added after the row filter, so empty rows still supply a label and a column
                    // width.
                    libelles.Add(tableLine.Get("XLIBELLES")); //double click 
                    largeursColonne.Add(tableLine.GetInt32("XLARGEURS"));
                 }
            }
            // The two header labels read from the response become the header fields, in the order
            // XLIB1 then XLIB2.
            List<string> headerFields = new List<string>();
            headerFields.Add(libel1);
            headerFields.Add(libel2);
            // Built with TableTypes.Parameters, and with the option taken from NavigationManager
            // at this moment rather than the one sent in the request.
            PalletizationTransaction transaction = New(codeFonction, libelleFonction, NavigationManager.CurrentOption, 
                                                       typesOperation, originesScan, bHaveCode128, libelles, largeursColonne,
                                                       typesMouvementValidation, impressionSSCC, headerFields, lTransacParams, 
                                                       TransactionRfBase.TableTypes.Parameters);

            // These settings are not constructor parameters, so they are copied onto the
            // transaction after it is created.
            transaction.EtatSsccConditionnement = etatSsccConditionnement;
            transaction.ModePalettisation = modePalettisation;
            transaction.OptionPalettisation = optionPalettisationEnCours;
            transaction.GenerateColisage = generateColisage;
            transaction.ControleContenuSSCC2 = controleContenuSSCC2;
            transaction.ModeControleGlobal = modeControleGlobal;
            transaction.ColumnsFormula = colTitresFormula;
            transaction.MessageRetour = messageRetour;
            return transaction;

        }

        /// <summary>
        /// Calls XPALSCANBP for a pallet code and turns each row with a non-"0" stock counter into
        /// a full StockLine, numbered from 1. The header shows the document code and the line
        /// counts.
        /// </summary>
        public virtual PalletizationTransaction DoGetStockLinesFromPalletizationPreparationTransaction(string palletCode)
        {
            SubProgSimpleParams alParam = new SubProgSimpleParams();
            alParam.Set("XSCAN", palletCode);
            alParam.Set("XSITE", User.Current.Site.Code);
            alParam.Set("XROLE", NavigationManager.CurrentRole.Code);
            alParam.Set("XOPTION", NavigationManager.CurrentOption.Code);
            WebService ws = new WebService("XPALSCANBP", alParam);
            VerticalApp.WebServiceServerManager.Execute(ws);
            List<ElementTransactionRF> lTransacParams = new List<ElementTransactionRF>();
            List<string> libelles = new List<string>();
            List<int> largeursColonne = new List<int>();
            string codeFonction;
            // Both initial values are overwritten by the response reads just below.
            string libelleFonction = "";
            TransactionRfBase.TypesOperation typesOperation;
            TransactionRfBase.OriginesScan originesScan;
            bool bHaveCode128 = false;
            codeFonction = ws.GetField("XTF");
            libelleFonction = ws.GetField("XTFLIB");
            typesOperation = TransactionRfBase.GetTypesOperationFromInt(ws.GetInt32("XTFOPE"));
            originesScan = TransactionRfBase.GetOriginFromInt(ws.GetInt32("XTFORI"));
            bHaveCode128 = ws.GetBoolean("XTF128");
            TransactionRfBase.MouvementValidationTypes typesMouvementValidation = TransactionRfBase.GetMouvementValidationTypeFromInt(ws.GetInt32("XTFVAL"));
            // Always Aucune here, because this service's response is not read for an SSCC printing
            // setting.
            TransactionRfBase.ParamImpressionSSCC impressionSSCC = TransactionRfBase.ParamImpressionSSCC.Aucune; // valeur par défaut
            // The document type code picks a DocumentX3Type, which is then used with XVCRNUM to
            // build the document shown in the header.
            DocumentX3Type documentType = DocumentX3TypeFactory.Get(ws.GetInt32("XVCRTYP"));
            IDocumentX3 document = DocumentX3Factory.New(ws.GetField("XVCRNUM"), documentType);
            int totalLines = ws.GetInt32("XNBLINRES");
            int totalPalletizedLines = ws.GetInt32("XNBLINPAL");
            string messageRetour = ws.MessageRetour;
            // Incremented only for kept rows, so line numbers have no gaps.
            int cpt = 0;
            X3Table table = ws.GetTable();
            if (table != null)
            {
                foreach (X3TableLine tableLine in table.Lines)
                {
                    // Unlike the overpacking loader, only the counter is tested: a row is skipped
                    // whenever XSTOCOU is exactly "0", whatever its item field holds.
                    if (tableLine.Get("XSTOCOU") != "0")
                    {
                        Site st;
                        long stockLineStockNumber;
                        Item item;
                        string batchNum, slotNum;
                        Batch batch;
                        Pallet pallet;
                        string serialNumber, ssccPallet;
                        string mrsNumber;
                        StockStatus stockStatus;
                        Location location;
                        string libel3, libel4, libel5, libel6, libel7, libel8, libel9, libel10, libel11, libel12;
                        Unit packingUnit;
                        decimal manufUnitConvRatio;
                        decimal qtyInUnit, qtyInPacking, totalQty, allocQty;
                        try
                        {
                            st = User.Current.Site;
                            // Read as a 32-bit value and widened into the long that
                            // StockLineFactory receives.
                            stockLineStockNumber = tableLine.GetInt32("XSTOCOU");
                            totalQty = tableLine.GetDecimal("XQTYALL");
                            allocQty = tableLine.GetDecimal("XQTYSTU");
                            qtyInPacking = tableLine.GetDecimal("XQTYPCU");
                            manufUnitConvRatio = tableLine.GetDecimal("XPCUSTUCOE");
                            // The packing unit carries the XPCUSTUCOE ratio, and the item is
                            // created with this unit.
                            packingUnit = UnitFactory.Get(tableLine.Get("XPCU"), manufUnitConvRatio);
                            item = ItemFactory.New(tableLine.Get("XITMREF"), tableLine.Get("XITMDES"), packingUnit);
                            batchNum = tableLine.Get("XLOTDET");
                            slotNum = tableLine.Get("XSLO");
                            // The batch gets a lot and sub-lot but no shelf-life date, unlike the
                            // overpacking loader.
                            batch = BatchFactory.New(batchNum, slotNum, pArticle: item);
                            stockStatus = StockStatusFactory.New(tableLine.Get("XSTATUT"), string.Empty);
                            mrsNumber = tableLine.Get("XREFSRF");
                            ssccPallet = tableLine.Get("XCTRNUM");
                            pallet = PalletFactory.New(tableLine.Get("XPALNUM"), st);
                            location = LocationFactory.New(tableLine.Get("XEMPDET"));
                            serialNumber = tableLine.Get("XSERNUM");
                        }
                        catch (FormatException exception)
                        {
                            // Any parse failure in a kept row is rethrown with XPALSCANBP context
                            // and a list of quantity and line field names. The original exception
                            // is kept as the inner exception.
                            throw new FormatWebServiceException("XPALSCANBP", alParam, ws.Result, new string[] { "XPRELIN",
                                                                                                            "XNUMLIN",
                                                                                                            "XTYPLIG",
                                                                                                            "XPCUSTUCOE",
                                                                                                            "XQTYPCU",
                                                                                                            "XQTYSTU",
                                                                                                            "XQTYLIGT",
                                                                                                            "XQTYLIGP" }, exception);
                        }
                        // Same "fr" culture rule as in the other loader, applied here to ten
                        // columns instead of eight.
                        if (System.Globalization.CultureInfo.CurrentCulture.Name.Substring(0, 2) == "fr")
                        {
                            libel3 = tableLine.Get("XCOLONNE1").Replace('.', ',');
                            libel4 = tableLine.Get("XCOLONNE2").Replace('.', ',');
                            libel5 = tableLine.Get("XCOLONNE3").Replace('.', ',');
                            libel6 = tableLine.Get("XCOLONNE4").Replace('.', ',');
                            libel7 = tableLine.Get("XCOLONNE5").Replace('.', ',');
                            libel8 = tableLine.Get("XCOLONNE6").Replace('.', ',');
                            libel9 = tableLine.Get("XCOLONNE7").Replace('.', ',');
                            libel10 = tableLine.Get("XCOLONNE8").Replace('.', ',');
                            libel11 = tableLine.Get("XCOLONNE9").Replace('.', ',');
                            libel12 = tableLine.Get("XCOLONNE10").Replace('.', ',');
                        }
                        else
                        {
                            libel3 = tableLine.Get("XCOLONNE1");
                            libel4 = tableLine.Get("XCOLONNE2");
                            libel5 = tableLine.Get("XCOLONNE3");
                            libel6 = tableLine.Get("XCOLONNE4");
                            libel7 = tableLine.Get("XCOLONNE5");
                            libel8 = tableLine.Get("XCOLONNE6");
                            libel9 = tableLine.Get("XCOLONNE7");
                            libel10 = tableLine.Get("XCOLONNE8");
                            libel11 = tableLine.Get("XCOLONNE9");
                            libel12 = tableLine.Get("XCOLONNE10");
                        }
                        // Every parsed value from the row goes into one StockLine. The element
                        // then wraps it together with the ten column texts.
                        StockLine sl = StockLineFactory.New(st, stockLineStockNumber, item, batch, serialNumber, pallet, ssccPallet, mrsNumber, stockStatus, location, packingUnit,
                            manufUnitConvRatio, qtyInPacking, allocQty, totalQty);
                        ElementTransactionRF transaction = new ElementTransactionRF(libel3, libel4, libel5, libel6, libel7, libel8,
                            libel9, libel10, libel11, libel12, sl);
                        // Pre-increment makes numbering start at 1. For example, rows with
                        // counters "5", "0" and "7" get line numbers 1 and 2.
                        transaction.LineNumber = ++cpt;
                        lTransacParams.Add(transaction);
                    }
                    libelles.Add(tableLine.Get("XLIBELLES"));
                    largeursColonne.Add(tableLine.GetInt32("XLARGEURS"));
                }
            }
            List<string> headerFields = new List<string>();
            headerFields.Add(document.Code);
            // The second header field shows both counts, for example 12 and 4 give "12 / 4".
            headerFields.Add(totalLines + " / " + totalPalletizedLines);
            // Built with TableTypes.List, whereas the overpacking loader uses Parameters.
            PalletizationTransaction transaction2 = New(codeFonction, libelleFonction, NavigationManager.CurrentOption, typesOperation, originesScan, bHaveCode128, libelles, largeursColonne,
                typesMouvementValidation, impressionSSCC, headerFields, lTransacParams, TransactionRfBase.TableTypes.List);
            // The document and line counts are not constructor parameters and are assigned once
            // the transaction exists.
            transaction2.Document = document;
            transaction2.NumberOfLinesToPalletize = totalLines;
            transaction2.NumberOfLinesPalletized = totalPalletizedLines;
            transaction2.MessageRetour = messageRetour;
            return transaction2;
        }
    }
}

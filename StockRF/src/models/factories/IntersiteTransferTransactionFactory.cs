/*
 * Builds intersite transfer transactions from two remote web services: one is keyed by a transfer
 * number (XTRINTSIT) and one by a scanned code (XTRANSACRF). Each Do method fills a parameter set,
 * executes the service, reads the header fields and then walks the returned table. Stock rows
 * become ElementTransactionRF lines, and one column label and width are collected for every row.
 * The transaction object is always built through the static New, which forwards to CreateNew on
 * the factory instance held in a shared static field. ChangeImplementation swaps that instance, so
 * overriding CreateNew or either Do method changes the result for every static caller.
 */
using System;
using System.Collections.Generic;
using com.jallarel.dotnet.stockrf.webservices;
using System.Globalization;
using com.jallarel.dotnet.stocksrf.conversion;
using com.jallarel.dotnet.stocksrf.services;
using static com.jallarel.dotnet.stocksrf.models.InventorySession;
using com.jallarel.dotnet.stockrf.webservices.exceptions;
using NLog;

namespace com.jallarel.dotnet.stocksrf.models.factories
{
    /// <summary>
    /// Fabrique de transactions de transfert intersite
    /// </summary>
    public class IntersiteTransferTransactionFactory
    {
        #region Variables statiques

        /// <summary>
        /// Process-wide instance that every static entry point delegates to. It starts as the base
        /// factory and is replaced only through ChangeImplementation.
        /// </summary>
        private static IntersiteTransferTransactionFactory m_CurrentFactory = new IntersiteTransferTransactionFactory();

        #endregion

        #region Méthodes statiques

        /// <summary>
        /// Installs a replacement factory, such as a subclass overriding CreateNew or a Do method.
        /// On null it throws and the factory already installed stays in place.
        /// </summary>
        public static void ChangeImplementation( IntersiteTransferTransactionFactory pNewFactory )
        {
            if ( pNewFactory != null )
            {
                m_CurrentFactory = pNewFactory;
            }
            else
            {
                throw new ArgumentNullException();
            }
        }

        /// <summary>
        /// Both Do methods build their result through this static method, so the CreateNew of the
        /// installed factory decides the concrete transaction type even when a Do method runs on
        /// another instance.
        /// </summary>
        public static IntersiteTransferTransaction New(string code, string libelle, StockRF.models.OptionRF option, TransactionRfBase.TypesOperation typeOperation, TransactionRfBase.OriginesScan origineScan, bool norme128, List<string> libelles, List<int> largeursColonne, TransactionRfBase.MouvementValidationTypes validationMouvement, TransactionRfBase.ParamImpressionSSCC impressionSSCC, List<string> headerFields, List<ElementTransactionRF> linesTransaction, TransactionRfBase.TableTypes tableType )
            => m_CurrentFactory.CreateNew(code, libelle, option, typeOperation, origineScan, norme128, libelles, largeursColonne, validationMouvement, impressionSSCC, headerFields, linesTransaction, tableType);

        /// <summary>
        /// Entry point for loading a transaction from a known transfer, forwarded to the installed
        /// factory.
        /// </summary>
        public static IntersiteTransferTransaction GetIntersiteTransferTransaction( IntersiteTransfer pTransfertIntersite )
            => m_CurrentFactory.DoGetIntersiteTransferTransaction(pTransfertIntersite);

        /// <summary>
        /// Because the Obsolete attribute is marked as an error, any call to this overload fails to
        /// compile. The body would forward the single scan with an empty second scan.
        /// </summary>
        [Obsolete("Utiliser méthode avec 2 paramètres scan", true)]
        public static IntersiteTransferTransaction GetIntersiteTransferStockLinesTransaction( string pScan )
            => m_CurrentFactory.DoGetIntersiteTransferStockLinesTransaction(pScan, string.Empty);

        /// <summary>
        /// Entry point for loading a transaction from one or two scanned codes, forwarded to the
        /// installed factory.
        /// </summary>
        public static IntersiteTransferTransaction GetIntersiteTransferStockLinesTransaction( String scan, String scan2 )
            => m_CurrentFactory.DoGetIntersiteTransferStockLinesTransaction(scan, scan2);

        #endregion

        #region Méthodes protégées

        /// <summary>
        /// Default construction hook; it passes every argument straight to the
        /// IntersiteTransferTransaction constructor. Override it to return a derived transaction
        /// type.
        /// </summary>
        protected virtual IntersiteTransferTransaction CreateNew(string code, string libelle, StockRF.models.OptionRF option, TransactionRfBase.TypesOperation typeOperation, TransactionRfBase.OriginesScan origineScan, bool norme128, List<string> libelles, List<int> largeursColonne, TransactionRfBase.MouvementValidationTypes validationMouvement, TransactionRfBase.ParamImpressionSSCC impressionSSCC, List<string> headerFields, List<ElementTransactionRF> linesTransaction, TransactionRfBase.TableTypes tableType )
            => new IntersiteTransferTransaction( code, libelle, option, typeOperation, origineScan, norme128, libelles, largeursColonne, validationMouvement, impressionSSCC, headerFields, linesTransaction, tableType );

        /// <summary>
        /// Renvoie la transaction d'un transfert intersite donné
        /// </summary>
        /// <param name="pTransfertIntersite">Transfert intersite dont on veut récupérer la transaction</param>
        /// <returns></returns>
        public virtual IntersiteTransferTransaction DoGetIntersiteTransferTransaction( IntersiteTransfer pTransfertIntersite )
        {
            // Initialiser le webservice
            SubProgSimpleParams subProgSimpleParams = new SubProgSimpleParams();
            // A null transfer sends an empty number instead of failing at this point.
            subProgSimpleParams.Set("XNUMPREP", pTransfertIntersite == null ? "" : pTransfertIntersite.Numero);
            // Role and option of the current navigation context go with the request, alongside the
            // transfer number.
            subProgSimpleParams.Set("XROLE", NavigationManager.CurrentRoleCode);
            subProgSimpleParams.Set("XOPTION", NavigationManager.CurrentOptionCode);
            // The service is identified by the subprogram name XTRINTSIT; the fields read below
            // are the ones it returns.
            WebService webService = new WebService("XTRINTSIT", subProgSimpleParams);

            // Appeler le web service
            VerticalApp.WebServiceServerManager.Execute(webService);

            // Récupérer les données
            List<ElementTransactionRF> elementsTransaction = new List<ElementTransactionRF>();
            List<string> libelles = new List<string>();
            List<int> largeurColonnes = new List<int>();
            // lecture en-tête transaction
            string codeTransaction, libelleTransaction;
            TransactionRfBase.TypesOperation typeOperation;
            // This service returns no scan origin, validation mode or SSCC print setting, so these
            // keep fixed defaults (SSCC, Scan, Aucune) for every transfer.
            TransactionRfBase.OriginesScan originesScan = TransactionRfBase.OriginesScan.SSCC;
            bool norme128 = false;
            TransactionRfBase.MouvementValidationTypes modeMouvementValidation = TransactionRfBase.MouvementValidationTypes.Scan;
            TransactionRfBase.ParamImpressionSSCC parImpressionSSCC = TransactionRfBase.ParamImpressionSSCC.Aucune;
            // Header values are read from the service result after Execute. They are not inside a
            // try block, so a format error here is not wrapped in FormatWebServiceException.
            codeTransaction = webService.GetField("XTF");
            libelleTransaction = webService.GetField("XTFLIB");
            typeOperation = TransactionRfBase.GetTypesOperationFromInt(webService.GetInt32("XTFOPE"));
            norme128 = webService.GetBoolean("XTF128");
            string destinationSite = webService.GetField("XTFFCYD");
            bool automaticReceipt = webService.GetBoolean("XTFAUTPTH");
            int seq = 0;

            // With no table, the loop is skipped and the transaction is still created with empty
            // line, label and width lists.
            X3Table table = webService.GetTable();

            if(table != null)
            {
                // Every row adds a label and a width, but only rows whose XSTOCOU is not the text
                // "0" add a transaction line. For example, three rows where the second has XSTOCOU
                // "0" give two lines and three labels.
                foreach (X3TableLine webLine in table.Lines)
                {
                    if (webLine.Get("XSTOCOU") != "0")
                    {
                        // stock et composants
                        ElementTransactionRF elementTransaction;
                        long lineNumber;
                        decimal quantiteAll, quantiteStockUnit, quantitePcu, coefficientPcUStu;
                        Unit unitePcu;
                        Item item;
                        string batchCode;
                        Batch batch;
                        StockStatus stockStatus;
                        string reference, identifiant2, serialNumber;
                        Pallet pallet;
                        Location location;
                        // mouvement

                        // recolter les données
                        try
                        {
                            // Parsing happens inside this try block so that a FormatException from
                            // any numeric field is rethrown as a FormatWebServiceException
                            // carrying the call context.
                            lineNumber = webLine.GetInt32("XSTOCOU");
                            // -- Stocock logistique
                            quantiteAll = webLine.GetDecimal("XQTYALL");
                            quantiteStockUnit = webLine.GetDecimal("XQTYSTU");
                            quantitePcu = webLine.GetDecimal("XQTYPCU");
                            coefficientPcUStu = webLine.GetDecimal("XPCUSTUCOE");
                            // The packing unit is resolved from its code together with its
                            // conversion coefficient to the stock unit, and the item is then
                            // created with that unit.
                            unitePcu = UnitFactory.Get(webLine.Get("XPCU"), coefficientPcUStu);
                            item = ItemFactory.New(webLine.Get("XITMREF"), webLine.Get("XITMDES"), unitePcu);

                            batchCode = webLine.Get("XSLO");

                            // Lot comes from XLOTDET and sub-lot from XSLO. No expiry date is
                            // passed, unlike the scan-based path, which reads XSHLDAT.
                            batch = BatchFactory.New(webLine.Get("XLOTDET"), batchCode, null, item);

                            stockStatus = StockStatusFactory.New(webLine.Get("XSTATUT"), "");

                            reference = webLine.Get("XREFSRF");
                            identifiant2 = webLine.Get("XIDENT2");

                            // The pallet and the stock line below are both tied to the transfer's
                            // origin site rather than the user's site.
                            pallet = PalletFactory.New(webLine.Get("XSSCC"), pTransfertIntersite.SiteOrigine);

                            location = LocationFactory.New(webLine.Get("XEMPDET"));

                            serialNumber = webLine.Get("XSERNUM");
                        }
                        catch (FormatException e)
                        {
                            // The service name, the parameters sent, the raw result and a list of
                            // field names travel with the original exception as its inner
                            // exception.
                            throw new FormatWebServiceException("XTRINTSIT", subProgSimpleParams, webService.Result, new string[] { "XPRELIN", "XNUMLIN", "XTYPLIG", "XPCUSTUCOE", "XQTYPCU", "XQTYSTU", "XQTYLIGT", "XQTYLIGP" }, e);
                        }

                        // -- Ligne de transaction

                        string col1, col2, col3, col4, col5, col6, col7, col8, col9, col10;
                        // For any French culture (fr-FR, fr-CA and so on), every dot in the
                        // display columns becomes a comma, so "12.5" shows as "12,5". Other
                        // cultures keep the text unchanged.
                        if (CultureInfo.CurrentCulture.Name.Substring(0, 2) == "fr")
                        {
                            col1 = webLine.Get("XCOLONNE1").Replace(".", ",");
                            col2 = webLine.Get("XCOLONNE2").Replace(".", ",");
                            col3 = webLine.Get("XCOLONNE3").Replace(".", ",");
                            col4 = webLine.Get("XCOLONNE4").Replace(".", ",");
                            col5 = webLine.Get("XCOLONNE5").Replace(".", ",");
                            col6 = webLine.Get("XCOLONNE6").Replace(".", ",");
                            col7 = webLine.Get("XCOLONNE7").Replace(".", ",");
                            col8 = webLine.Get("XCOLONNE8").Replace(".", ",");
                            col9 = webLine.Get("XCOLONNE9").Replace(".", ",");
                            col10 = webLine.Get("XCOLONNE10").Replace(".", ",");

                        }
                        else
                        {
                            col1 = webLine.Get("XCOLONNE1");
                            col2 = webLine.Get("XCOLONNE2");
                            col3 = webLine.Get("XCOLONNE3");
                            col4 = webLine.Get("XCOLONNE4");
                            col5 = webLine.Get("XCOLONNE5");
                            col6 = webLine.Get("XCOLONNE6");
                            col7 = webLine.Get("XCOLONNE7");
                            col8 = webLine.Get("XCOLONNE8");
                            col9 = webLine.Get("XCOLONNE9");
                            col10 = webLine.Get("XCOLONNE10");
                        }

                        StockLine stockLine;
                        // Argument order matters here: packing unit and coefficient come first,
                        // then the packing-unit quantity, the stock-unit quantity and the
                        // allocated quantity.
                        stockLine = StockLineFactory.New(pTransfertIntersite.SiteOrigine, lineNumber, item, batch, serialNumber, pallet, identifiant2, reference, stockStatus, location, unitePcu, coefficientPcUStu, quantitePcu, quantiteStockUnit, quantiteAll);

                        elementTransaction = new ElementTransactionRF(col1, col2, col3, col4, col5, col6, col7, col8, col9, col10, stockLine);
                        // Numbers count only the rows kept, starting at 1. If rows 1 and 3 of the
                        // table are kept, they get 1 and 2.
                        elementTransaction.LineNumber = ++seq;

                        // ajout aux listes
                        elementsTransaction.Add(elementTransaction);
                    }

                    // Colonnes
                    string libelle;
                    int largeurColonne;
                    // Code sous programme
                    libelle = webLine.Get("XLIBELLES");
                    // Label and width are read outside the try block, so a non-numeric XLARGEURS
                    // surfaces as a plain FormatException.
                    largeurColonne = webLine.GetInt32("XLARGEURS");
                    // ajout aux listes
                    libelles.Add(libelle);
                    largeurColonnes.Add(largeurColonne);
                }
            }

            List<String> headerFields;
            // A list-type transaction gets an empty header.
            headerFields = new List<String>();
            // créer la transaction
            IntersiteTransferTransaction transaction = New(codeTransaction, libelleTransaction, NavigationManager.CurrentOption, typeOperation, originesScan, norme128, libelles, largeurColonnes, modeMouvementValidation, parImpressionSSCC, headerFields, elementsTransaction, TransactionRfBase.TableTypes.List);

            // retourner le résultat
            transaction.IntersiteTransferDestinationSite = destinationSite;
            // Destination site and automatic receipt are not constructor arguments, so they are
            // set after creation from the header values.
            transaction.IntersiteTransferAutomaticReceipt = automaticReceipt;
            // No scan produced this transaction, so the scan text is cleared.
            transaction.Scan = "";

            return transaction;
        }

        /// <summary>
        /// Loads a transfer transaction from one or two scanned codes. It reads a large header
        /// inside a guarded block, then builds eight-column lines from the table rows that have a
        /// stock id or an item reference.
        /// </summary>
        public virtual IntersiteTransferTransaction DoGetIntersiteTransferStockLinesTransaction( string scan, string scan2 )
        {
            // Initialiser le webservice
            SubProgSimpleParams subProgSimpleParams = new SubProgSimpleParams();
            // Both scans are merged into the single XSCAN parameter by DoubleScanService; the
            // second scan may be empty.
            subProgSimpleParams.Set("XSCAN", DoubleScanService.GetScanConcatenated(scan, scan2));
            // Unlike the transfer-based method, the request is scoped to the current user's site.
            subProgSimpleParams.Set("XSITE", User.Current.Site.Code );
            subProgSimpleParams.Set("XROLE", NavigationManager.CurrentRoleCode);
            subProgSimpleParams.Set("XOPTION", NavigationManager.CurrentOptionCode);
            // The session, context, line, inventory type, count and document parameters are sent
            // as empty or "0" values, because no inventory session is involved in a transfer.
            subProgSimpleParams.Set("XNUMSES", string.Empty);
            subProgSimpleParams.Set("XCONTEX", "0");
            subProgSimpleParams.Set("XNUMLIGNE", "0");
            subProgSimpleParams.Set("XTYPINVEN", "0");
            subProgSimpleParams.Set("XNBCOMPT", "0");
            subProgSimpleParams.Set("XPRHNUM", "");
            WebService webService = new WebService("XTRANSACRF", subProgSimpleParams);

            // Appeler le web service
            VerticalApp.WebServiceServerManager.Execute(webService);

            // Récupérer les données
            // lecture en-tête transaction
            string codeTransaction, libelleTransaction;
            TransactionRfBase.OriginesScan originesScan;
            TransactionRfBase.TypesOperation typeOperation;
            bool norme128;
            TransactionRfBase.MouvementValidationTypes modeMouvementValidation;
            string  consigne1, consigne2;
            TransactionRfBase.ParamImpressionSSCC parImpressionSSCC;
            string destinationSite;
            bool automaticReceipt;

            // Every header read is inside this try block, so a format error in any of them is
            // rethrown as FormatWebServiceException with the call context.
            try
            {
                codeTransaction = webService.GetField("XTF");
                libelleTransaction = webService.GetField("XTFLIB");
                // Unlike the transfer-based method, the scan origin, validation mode and SSCC
                // print setting come from the service through the enum conversion helpers.
                originesScan = TransactionRfBase.GetOriginFromInt(webService.GetInt32("XTFORI"));
                typeOperation = TransactionRfBase.GetTypesOperationFromInt(webService.GetInt32("XTFOPE"));
                norme128 = webService.GetBoolean("XTF128");
                string statutOrigine = webService.GetField("XTFSTAORI");
                string statutDestination = webService.GetField("XTFSTADES");
                int modeMouvement = webService.GetInt32("XTFMOD");
                int idtSaisiMode = webService.GetInt32("XTFIDT");
                modeMouvementValidation = TransactionRfBase.GetMouvementValidationTypeFromInt(webService.GetInt32("XTFVAL"));
                bool editionAuto = webService.GetBoolean("XTFEDTAUT");
                bool affDernierScan = webService.GetBoolean("XTFDCDAUT");
                bool transfertGlobal = webService.GetBoolean("XTFTRFGLB");
                bool transfert1VN = webService.GetBoolean("XTFTRF1VN");
                bool multipleSSCC = webService.GetBoolean("XTFMULSSCC");
                string tournee = webService.GetField("TRSCOD");
                string precommande = webService.GetField("PRECOD");
                bool changeUCC = webService.GetBoolean("XTFCHGUNIT");
                // These two instruction labels become the transaction header further down.
                consigne1 = webService.GetField("XLIB1");
                consigne2 = webService.GetField("XLIB2");
                int nbCpt = webService.GetInt32("XTFNBCPT");
                int nombreRecomptage = webService.GetInt32("XTFNBRCP");
                int addLin = webService.GetInt32("XTFADDLIN");
                StockStatus stockStatus = StockStatusFactory.New(webService.GetField("XTFSTADFT"), "");
                string departReport = webService.GetField("XTFDEBRPT");
                parImpressionSSCC = TransactionRfBase.GetParamImpressionSSCCFromInt(webService.GetInt32("XIMPDEBFIN"));
                bool prelevementDegressif = webService.GetBoolean("XTFPKD");
                string formatSSCC = webService.GetField("XTFFCTSSC");
                bool controleSSCC = webService.GetBoolean("XTFCTLSSC");
                bool controleGlobal = webService.GetBoolean("XTFCTLGLB");
                int modPalet = webService.GetInt32("XTFMODPAL");
                string rapportSSCC = webService.GetField("XTFRPTSSC");
                int validationDocument = webService.GetInt32("XTFDCDMOD");
                string sortieModBon = webService.GetField("XTFMODSAI");
                int typeInventaire = webService.GetInt32("XTYPQTY");
                decimal quantiteIntiale = webService.GetDecimal("XINIQTY");
                int numeroSequentiel = webService.GetInt32("XPRHLIN");
                int nombreReferences = webService.GetInt32("XNBLIGINV");
                int nombreReferencesComptees = webService.GetInt32("XNBLIGCPT");
                // Destination site and automatic receipt are captured here and applied to the
                // transaction after it is built.
                destinationSite = webService.GetField("XTFFCYD");
                automaticReceipt = webService.GetBoolean("XTFAUTPTH");
            }
            catch (FormatException exception)
            {
                throw new FormatWebServiceException("XTRANSACRF", subProgSimpleParams, webService.Result, new string[] { "XTFORI", "XTF128", "XTFMOD", "XTFIDT", "XTFVAL", "XTFEDTAUT", "XTFDCDAUT", "XTFRFGLB", "XTFTRF1VN", "XTFMULSSCC" }, exception);
            }

            // page 3 (résultat section)
            List<string> libelles = new List<string>();
            List<int> largeurColonnes = new List<int>();
            List<ElementTransactionRF> elementsTransaction = new List<ElementTransactionRF>();
            // Running 1-based counter over the lines actually added.
            int lineNumber = 0;

            X3Table table = webService.GetTable();

            // Colonnes

            List<string> headerFields = new List<string>();
            // Headings are taken from the first table line, when there is one. These values are
            // not used afterwards, because the transaction receives the two instruction labels as
            // its header instead.
            if (table != null && table.Lines.Count > 0)
            {
                headerFields.Add(table.Lines[0].Get("XCOLONNE1"));
                headerFields.Add(table.Lines[0].Get("XCOLONNE2"));
                headerFields.Add(table.Lines[0].Get("XCOLONNE3"));
                headerFields.Add(table.Lines[0].Get("XCOLONNE4"));
                headerFields.Add(table.Lines[0].Get("XCOLONNE5"));
                headerFields.Add(table.Lines[0].Get("XCOLONNE6"));
                headerFields.Add(table.Lines[0].Get("XCOLONNE7"));
                headerFields.Add(table.Lines[0].Get("XCOLONNE8"));
            }

            if (table != null)
            {
                foreach (X3TableLine webLine in table.Lines)
                {
                    // vérifier
                    if (webLine.Get("XSTOCOU") != "0" || webLine.Get("XITMREF") != "")
                    {
                        // stock et composants
                        StockLine stockLine;
                        Pallet pallet;
                        Item item;
                        Batch batch;
                        Location location;
                        StockStatus statut;
                        long stockId;
                        decimal quantityUS, quantityUC, quantityAll, quantityAvailable, quantitySSCC, coeffPCuSTU;
                        int numLigneInventaire;
                        string lotSerial, subLot, reference;
                        Unit unitStock;
                        Unit pcu;
                        // mouvement
                        string col1;
                        string col2;
                        string col3;
                        string col4;
                        string col5;
                        string col6;
                        string col7;
                        string col8;

                        // récolter les données
                        try
                        {
                            stockId = webLine.GetInt64("XSTOCOU");
                            // The pallet is tied to the current user's site, as is the stock line
                            // built below.
                            pallet = PalletFactory.New(webLine.Get("XPALNUM"), User.Current.Site);
                            location = LocationFactory.New(webLine.Get("XLOC"));
                            statut = StockStatusFactory.New(webLine.Get("XSTA"), "");
                            quantityUS = webLine.GetDecimal("XQTYUS");
                            quantityUC = webLine.GetDecimal("XQTYUC");
                            quantityAll = webLine.GetDecimal("XQTYALL");
                            quantityAvailable = webLine.GetDecimal("XQTYDISPO");
                            quantitySSCC = webLine.GetDecimal("XQTYSSCC");
                            coeffPCuSTU = webLine.GetDecimal("XCOEFF");
                            unitStock = UnitFactory.Get(webLine.Get("XSTU"));
                            pcu = UnitFactory.Get(webLine.Get("XPCU"), coeffPCuSTU);
                            item = ItemFactory.New(webLine.Get("XITMREF"), webLine.Get("XITMDES"), pcu, webLine.GetBoolean("XITMSSCC"));
                            // The stock unit is not a factory argument, so it is attached to the
                            // item after creation.
                            item.UniteStock = unitStock;
                            // The batch here also carries a date parsed from XSHLDAT through
                            // DateConvert.
                            batch = BatchFactory.New(webLine.Get("XLOT"), webLine.Get("XSLOT"), DateConvert.StringToDate(webLine.Get("XSHLDAT")), item);
                            lotSerial = webLine.Get("XSERNUM");
                            subLot = webLine.Get("XCTRNUM");
                            reference = webLine.Get("XREFSRF");
                            numLigneInventaire = webLine.GetInt32("XITMNUM");
                            Location locationDestination = LocationFactory.New(webLine.Get("XLOCPRO"));
                            bool exclusion = webLine.GetBoolean("XEXCLU");

                            // Column text gets the same French dot-to-comma conversion as the
                            // transfer-based method, but here it is inside the try block.
                            if (CultureInfo.CurrentCulture.Name.Substring(0, 2) == "fr")
                            {
                                col1 = webLine.Get("XCOLONNE1").Replace(".", ",");
                                col2 = webLine.Get("XCOLONNE2").Replace(".", ",");
                                col3 = webLine.Get("XCOLONNE3").Replace(".", ",");
                                col4 = webLine.Get("XCOLONNE4").Replace(".", ",");
                                col5 = webLine.Get("XCOLONNE5").Replace(".", ",");
                                col6 = webLine.Get("XCOLONNE6").Replace(".", ",");
                                col7 = webLine.Get("XCOLONNE7").Replace(".", ",");
                                col8 = webLine.Get("XCOLONNE8").Replace(".", ",");
                            }
                            else
                            {
                                col1 = webLine.Get("XCOLONNE1");
                                col2 = webLine.Get("XCOLONNE2");
                                col3 = webLine.Get("XCOLONNE3");
                                col4 = webLine.Get("XCOLONNE4");
                                col5 = webLine.Get("XCOLONNE5");
                                col6 = webLine.Get("XCOLONNE6");
                                col7 = webLine.Get("XCOLONNE7");
                                col8 = webLine.Get("XCOLONNE8");
                            }
                        }
                        catch (FormatException exception)
                        {
                            // Format errors in any line field are rethrown with the service name,
                            // parameters, raw result and a list of field names.
                            throw new FormatWebServiceException("XTRANSACRF", subProgSimpleParams, webService.Result, new string[] { "XSTOCOU", "XCOEFF", "XQTYUS", "XQTYUC", "XQTYALL" }, exception);
                        }

                        // vérifier les données
                        if (stockId != 0 || item != null)
                        {
                            // remplir la ligne de stock
                            StockLine stock = StockLineFactory.New(User.Current.Site, stockId, item, batch, lotSerial, pallet, subLot, reference, statut, location, pcu, coeffPCuSTU, quantityUC, quantityUS, quantityAll);
                            // The available quantity, SSCC quantity and inventory line number are
                            // not factory arguments, so they are set on the stock line after
                            // creation.
                            stock.QuantiteDisponible = quantityAvailable;
                            stock.QuantiteSSCC = quantitySSCC;
                            stock.NumeroLigneInventaire = numLigneInventaire;

                            // créer la ligne de transaction
                            ElementTransactionRF transaction = new ElementTransactionRF(col1, col2, col3, col4, col5, col6, col7, col8, stock);
                            // Pre-increment gives the first kept line the number 1.
                            transaction.LineNumber = ++lineNumber;

                            // ajouter à la liste
                            elementsTransaction.Add(transaction);
                        }
                    }

                    // Colonnes
                    // Code sous programme
                    string libelle = webLine.Get("XLIBELLES");
                    // Label and width are collected for every row, whether or not it produced a
                    // line, so their counts equal the table's row count.
                    int largeurColonne = webLine.GetInt32("XLARGEURS");
                    // ajouter aux listes
                    libelles.Add(libelle);
                    largeurColonnes.Add(largeurColonne);
                }
            }

            // The transaction header is made of the two instruction labels read from the service.
            List<string> t = new List<string>() { consigne1, consigne2 };
            // TableTypes.Parameters marks this transaction as loaded from a scan.
            IntersiteTransferTransaction transaction2 = New(codeTransaction, libelleTransaction, NavigationManager.CurrentOption, typeOperation, originesScan, norme128, libelles, largeurColonnes, modeMouvementValidation, parImpressionSSCC, t, elementsTransaction, TransactionRfBase.TableTypes.Parameters);

            // retourner le résultat
            transaction2.IntersiteTransferDestinationSite = destinationSite;
            transaction2.IntersiteTransferAutomaticReceipt = automaticReceipt;
            // Only the first scan is stored, not the concatenated value sent to the service.
            transaction2.Scan = scan;
            // The service's return message is copied so that callers can show it.
            transaction2.MessageRetour = webService.MessageRetour;

            return transaction2;
        }

        #endregion

    }
}

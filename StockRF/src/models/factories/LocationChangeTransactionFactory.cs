/*
 * Builds a location-change transaction for a scanned value by calling the XTRANSACRF web service
 * with the current site, role and option. The response header supplies the transaction settings,
 * such as origin, operation type, SSCC options, entry mode and two header labels. Each table row
 * that identifies a stock line becomes both an ElementTransactionRF and a PickedStockLine linked
 * to it. As in the list-to-move factory, the static entry points delegate to one replaceable
 * shared instance, and the final object is created through the static New, so overrides of
 * CreateNew apply.
 */
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stockrf.webservices.exceptions;
using com.jallarel.dotnet.stocksrf.conversion;
using com.jallarel.dotnet.stocksrf.services;
using System;
using System.Collections.Generic;
using System.Globalization;
using StockRF.models;

namespace com.jallarel.dotnet.stocksrf.models.factories
{
    public class LocationChangeTransactionFactory
    {
        /// <summary>
        /// Shared instance used by every static member; reassigned only via ChangeImplementation.
        /// </summary>
        private static LocationChangeTransactionFactory m_CurrentFactory = new LocationChangeTransactionFactory();

        /// <summary>
        /// A null argument throws and keeps the current instance.
        /// </summary>
        public static void ChangeImplementation(LocationChangeTransactionFactory pNewFactory)
        {
            if (pNewFactory != null)
            {
                m_CurrentFactory = pNewFactory;
            }
            else
            {
                throw new ArgumentNullException();
            }
        }

        /// <summary>
        /// Forwards unchanged to the current instance's CreateNew.
        /// </summary>
        public static LocationChangeTransaction New(string code, string libelle, StockRF.models.OptionRF option, TransactionRfBase.TypesOperation typeOperation, TransactionRfBase.OriginesScan origineScan, bool norme128, List<string> libelles, List<int> largeursColonne, TransactionRfBase.MouvementValidationTypes validationMouvement, TransactionRfBase.ParamImpressionSSCC impressionSSCC, List<string> headerFields, List<ElementTransactionRF> linesTransaction, TransactionRfBase.TableTypes tableType)
        {
            return m_CurrentFactory.CreateNew(code, libelle, option, typeOperation, origineScan, norme128, libelles, largeursColonne, validationMouvement, impressionSSCC, headerFields, linesTransaction, tableType);
        }

        /// <summary>
        /// scan and scan2 are combined into the single XSCAN parameter before the call.
        /// </summary>
        public static LocationChangeTransaction GetLocationChangeTransaction(string scan, string scan2)
        {
            return m_CurrentFactory.DoGetLocationChangeTransaction(scan, scan2);
        }

        /// <summary>
        /// Only calls the constructor; a subclass installed via ChangeImplementation can return a
        /// derived transaction for every builder that uses New.
        /// </summary>
        protected virtual LocationChangeTransaction CreateNew(string code, string libelle, OptionRF option, TransactionRfBase.TypesOperation typeOperation, TransactionRfBase.OriginesScan origineScan, bool norme128, List<string> libelles, List<int> largeursColonne, TransactionRfBase.MouvementValidationTypes validationMouvement, TransactionRfBase.ParamImpressionSSCC impressionSSCC, List<string> headerFields, List<ElementTransactionRF> linesTransaction, TransactionRfBase.TableTypes tableType)
        {
            return new LocationChangeTransaction(code, libelle, option, typeOperation, origineScan, norme128, libelles, largeursColonne, validationMouvement, impressionSSCC, headerFields, linesTransaction, tableType);
        }

        /// <summary>
        /// Sends the parameters, executes XTRANSACRF, reads the header settings inside one try,
        /// then walks the table rows; it needs User.Current with a Site and a current role and
        /// option.
        /// </summary>
        protected virtual LocationChangeTransaction DoGetLocationChangeTransaction(string scan, string scan2)
        {
            SubProgSimpleParams subProgSimpleParams = new SubProgSimpleParams();
            // XSCAN receives the value DoubleScanService.GetScanConcatenated builds from both
            // scans.
            subProgSimpleParams.Set("XSCAN", DoubleScanService.GetScanConcatenated(scan, scan2));
            subProgSimpleParams.Set("XSITE", User.Current.Site.Code);
            subProgSimpleParams.Set("XROLE", NavigationManager.CurrentRoleCode);
            subProgSimpleParams.Set("XOPTION", NavigationManager.CurrentOptionCode);
            // The remaining parameters are sent with fixed values: empty XNUMSES and XPRHNUM, and
            // "0" for XCONTEX, XNUMLIGNE, XTYPINVEN and XNBCOMPT.
            subProgSimpleParams.Set("XNUMSES", string.Empty);
            subProgSimpleParams.Set("XCONTEX", "0");
            subProgSimpleParams.Set("XNUMLIGNE", "0");
            subProgSimpleParams.Set("XTYPINVEN", "0");
            subProgSimpleParams.Set("XNBCOMPT", "0");
            subProgSimpleParams.Set("XPRHNUM", string.Empty);

            WebService wsAPPA = new WebService("XTRANSACRF", subProgSimpleParams);
            // Execute must run before any read from wsAPPA below.
            VerticalApp.WebServiceServerManager.Execute(wsAPPA);

            // Starts empty but is overwritten by MessageRetour as the first step of the try.
            string msgErreur = string.Empty;
            String type;
            String typeLibelle;
            TransactionRfBase.OriginesScan origineScan;
            TransactionRfBase.TypesOperation typeOperation;
            bool norme128;
            String statutStockOrigine;
            String statutStockDestination;
            TransactionRfBase.MouvementValidationTypes validationMouvement;
            bool editionAutoSSCC;
            bool creationSSCCDeconditionnement;
            bool multiSSCC;
            String codeMouvement;
            bool autorisationChangementUnit;
            String libelle1;
            String libelle2;
            String debutReportClosion;
            TransactionRfBase.ParamImpressionSSCC paramImpressionSSCC;
            TransactionRfBase.ModesNvSSCCDeconditionnement modeNvSSCCDeconditionnement;
            TransactionRfBase.ModesDeSaisie modeDeSaisie;

            // Every header value is read in one block; a FormatException from any of them is
            // rethrown as FormatWebServiceException. Because the catch always throws, the locals
            // declared above are definitely assigned after it.
            try
            {
                msgErreur = wsAPPA.MessageRetour;

                // Récupération du type de fonction et de son libellé
                type = wsAPPA.GetField("XTF");
                typeLibelle = wsAPPA.GetField("XTFLIB");
                // XTFORI and XTFOPE arrive as integers and are turned into enum values by the
                // TransactionRfBase helpers.
                origineScan = TransactionRfBase.GetOriginFromInt(wsAPPA.GetInt32("XTFORI"));
                typeOperation = TransactionRfBase.GetTypesOperationFromInt(wsAPPA.GetInt32("XTFOPE"));

                norme128 = wsAPPA.GetBoolean("XTF128");

                statutStockOrigine = wsAPPA.GetField("XTFSTAORI");
                statutStockDestination = wsAPPA.GetField("XTFSTADES");

                int modeMvt = wsAPPA.GetInt32("XTFMOD");
                int idTransaction = wsAPPA.GetInt32("XTFIDT");

                validationMouvement = TransactionRfBase.GetMouvementValidationTypeFromInt(wsAPPA.GetInt32("XTFVAL"));

                editionAutoSSCC = wsAPPA.GetBoolean("XTFEDTAUT");
                creationSSCCDeconditionnement = wsAPPA.GetBoolean("XTFDCDAUT");
                bool transfertTotalEmplacement = wsAPPA.GetBoolean("XTFTRFGLB");
                bool transfert1VersN = wsAPPA.GetBoolean("XTFTRF1VN");

                multiSSCC = wsAPPA.GetBoolean("XTFMULSSCC");

                codeMouvement = wsAPPA.GetField("TRSCOD");

                String codeTypeMouvement = wsAPPA.GetField("PRECOD");

                autorisationChangementUnit = wsAPPA.GetBoolean("XTFCHGUNIT");

                libelle1 = wsAPPA.GetField("XLIB1");
                libelle2 = wsAPPA.GetField("XLIB2");

                int nombreColonnesSupplementaires = wsAPPA.GetInt32("XTFNBCPT");
                int nombreColonnesSupplementairesEmplacement = wsAPPA.GetInt32("XTFNBRCP");
                int nombreColonnesSupplementairesPalette = wsAPPA.GetInt32("XTFADDLIN");

                StockStatus etatStockDefaut = StockStatusFactory.New(wsAPPA.GetField("XTFSTADFT"),"");

                debutReportClosion = wsAPPA.GetField("XTFDEBRPT");
                paramImpressionSSCC = TransactionRfBase.GetParamImpressionSSCCFromInt(wsAPPA.GetInt32("XIMPDEBFIN"));

                bool pickingDirect = wsAPPA.GetBoolean("XTFPKD");

                String facturationSSCC = wsAPPA.GetField("XTFFCTSSC");
                bool controleSSCC = wsAPPA.GetBoolean("XTFCTLSSC");
                bool controleSSCCGlobal = wsAPPA.GetBoolean("XTFCTLGLB");

                int echangePaletteCarton = wsAPPA.GetInt32("XTFMODPAL");
                String reportSSCC = wsAPPA.GetField("XTFRPTSSC");

                // Only the value 2 selects SSCCTrancheParDefaut; 0, 1, 3 or any other integer
                // gives Aucun.
                modeNvSSCCDeconditionnement = wsAPPA.GetInt32("XTFDCDMOD") == 2 ? TransactionRfBase.ModesNvSSCCDeconditionnement.SSCCTrancheParDefaut : TransactionRfBase.ModesNvSSCCDeconditionnement.Aucun;

                String modeDeSaisieTransfert = wsAPPA.GetField("XTFMODSAI");
                // The entry mode is compared as text: "1" and any unknown value, including an
                // empty field, give TransfertSimple; "2" gives TransfertMasse and "3"
                // TransfertFusionPalette.
                switch (modeDeSaisieTransfert)
                {
                    case "1":
                        modeDeSaisie = TransactionRfBase.ModesDeSaisie.TransfertSimple;
                        break;
                    case "2":
                        modeDeSaisie = TransactionRfBase.ModesDeSaisie.TransfertMasse;
                        break;
                    case "3":
                        modeDeSaisie = TransactionRfBase.ModesDeSaisie.TransfertFusionPalette;
                        break;
                    default:
                        modeDeSaisie = TransactionRfBase.ModesDeSaisie.TransfertSimple;
                        break;
                }

                int typeQte = wsAPPA.GetInt32("XTYPQTY");
                decimal qteInit = wsAPPA.GetDecimal("XINIQTY");
                int LigneDebutReprise = wsAPPA.GetInt32("XPRHLIN");
                int NbLignesInventaireguide = wsAPPA.GetInt32("XNBLIGINV");
                int NbLignesInventaireComptees = wsAPPA.GetInt32("XNBLIGCPT");
                String FacturationCYD = wsAPPA.GetField("XTFFCYD");
                bool PTHAuto = wsAPPA.GetBoolean("XTFAUTPTH");
            }
            catch (FormatException e)
            {
                // This wrap carries only the service name and a field list, not the parameters or
                // raw result that the list-to-move builders include.
                throw new FormatWebServiceException("XTRANSACRF", new string[] { "XTFORI", "XTF128" }, e);
            }

            // Récupération de la liste des libellés
            List<string> libelles = new List<string>();
            // Unlike the list-to-move builders, labels and widths start empty, so their count
            // equals the number of table lines.
            List<int> largeursColonne = new List<int>();

            // Récupération articles/lignes stock à transférer
            List<ElementTransactionRF> elementTransactions = new List<ElementTransactionRF>();
            // Kept parallel to elementTransactions: both receive one entry per accepted row, in
            // the same order.
            List<PickedStockLine> pickedStockLines = new List<PickedStockLine>();

            // Row counter; the pre-increment below numbers the first accepted row 1.
            int i = 0;

            X3Table table = wsAPPA.GetTable();

            //On récupère les entêtes de colonnes présentes
            List<String> enteteForMCT = new List<string>();
            // The first row's column values are read as headers when the table has at least one
            // line. The collected list is not used further on.
            if (table != null && table.Lines.Count > 0)
            {
                enteteForMCT.Add(table.Lines[0].Get("XCOLONNE1"));
                enteteForMCT.Add(table.Lines[0].Get("XCOLONNE2"));
                enteteForMCT.Add(table.Lines[0].Get("XCOLONNE3"));
                enteteForMCT.Add(table.Lines[0].Get("XCOLONNE4"));
                enteteForMCT.Add(table.Lines[0].Get("XCOLONNE5"));
                enteteForMCT.Add(table.Lines[0].Get("XCOLONNE6"));
                enteteForMCT.Add(table.Lines[0].Get("XCOLONNE7"));
                enteteForMCT.Add(table.Lines[0].Get("XCOLONNE8"));
            }
            // A null table yields no rows, no labels and no widths, and the transaction is still
            // built.
            if (table != null)
            {
                foreach (X3TableLine line in table.Lines)
                {
                    // A line is considered when XSTOCOU is not "0" or an item reference is
                    // present; e.g. XSTOCOU "0" with an empty XITMREF gives no row but still adds
                    // its label and width.
                    if (line.Get("XSTOCOU") != "0" || line.Get("XITMREF") != "")
                    {
                        long stockKey;
                        Pallet pallet;
                        Item article;
                        Batch lot;
                        Location emplacement;
                        StockStatus etatstock;
                        Unit qteUnite;
                        decimal qtyColis;
                        decimal qtyArticle;
                        decimal prInit;
                        decimal qtyDispo;
                        decimal qtySscc;
                        decimal coefficient;
                        Unit unite;

                        string Colonne1;
                        string Colonne2;
                        string Colonne3;
                        string Colonne4;
                        string Colonne5;
                        string Colonne6;
                        string Colonne7;
                        string Colonne8;

                        String serial;
                        String contract;
                        String reference;

                        bool forcedItem;
                        int itemNumberForPil;
                        bool exclusif;
                        Location deplace;
                        // Every value of the row, including the column texts, is read inside the
                        // try, so a FormatException from any read is rethrown with the service
                        // name and field list. Units are built before the item and the item before
                        // the lot, because each later call takes the earlier result.
                        try
                        {
                            // Récupération clé
                            stockKey = line.GetInt64("XSTOCOU");
                            // Récupération palette
                            pallet = PalletFactory.New(line.Get("XPALNUM"), User.Current.Site);
                            // Récupération emplacement
                            emplacement = LocationFactory.New(line.Get("XLOC"));
                            // Récupération etat stock
                            etatstock = StockStatusFactory.New(line.Get("XSTA"), "");
                            // Récupération quantité dans l'unité de stockage 
                            qtyColis = line.GetDecimal("XQTYUS");
                            // Récupération quantité dans l'unité de vente  
                            qtyArticle = line.GetDecimal("XQTYUC");
                            // Récupération quantité 
                            prInit = line.GetDecimal("XQTYALL");
                            qtyDispo = line.GetDecimal("XQTYDISPO");
                            qtySscc = line.GetDecimal("XQTYSSCC");

                            // Récupération coefficient
                            coefficient = line.GetDecimal("XCOEFF");
                            // Récupération unité stockage 
                            qteUnite = UnitFactory.Get(line.Get("XSTU"));
                            // Récupération unité de vente
                            unite = UnitFactory.Get(line.Get("XPCU"), coefficient);
                            // Read before the item because ItemFactory.New takes it as its last
                            // argument.
                            forcedItem = line.GetBoolean("XITMSSCC");
                            // Récupération article
                            article = ItemFactory.New(line.Get("XITMREF"), line.Get("XITMDES"), unite, forcedItem);
                            article.UniteStock = qteUnite; // Pas dans le service
                            // Récupération lot 
                            lot = BatchFactory.New(line.Get("XLOT"), line.Get("XSLOT"), DateConvert.StringToDate(line.Get("XSHLDAT")), article);
                            // Récupération numero serie
                            serial = line.Get("XSERNUM");
                            // Récupération N° Contrat marché public
                            contract = line.Get("XCTRNUM");
                            // Récupération référence SRF
                            reference = line.Get("XREFSRF");
                            itemNumberForPil = line.GetInt32("XITMNUM");
                            deplace = LocationFactory.New(line.Get("XLOCPRO"));
                            exclusif = line.GetBoolean("XEXCLU");

                            // Under a culture whose name starts with fr, dots in the eight column
                            // texts become commas, e.g. "0.5" shows as "0,5".
                            if (CultureInfo.CurrentCulture.Name.Substring(0, 2) == "fr")
                            {
                                Colonne1 = line.Get("XCOLONNE1").Replace(".", ",");
                                Colonne2 = line.Get("XCOLONNE2").Replace(".", ",");
                                Colonne3 = line.Get("XCOLONNE3").Replace(".", ",");
                                Colonne4 = line.Get("XCOLONNE4").Replace(".", ",");
                                Colonne5 = line.Get("XCOLONNE5").Replace(".", ",");
                                Colonne6 = line.Get("XCOLONNE6").Replace(".", ",");
                                Colonne7 = line.Get("XCOLONNE7").Replace(".", ",");
                                Colonne8 = line.Get("XCOLONNE8").Replace(".", ",");
                            }
                            else
                            {
                                Colonne1 = line.Get("XCOLONNE1");
                                Colonne2 = line.Get("XCOLONNE2");
                                Colonne3 = line.Get("XCOLONNE3");
                                Colonne4 = line.Get("XCOLONNE4");
                                Colonne5 = line.Get("XCOLONNE5");
                                Colonne6 = line.Get("XCOLONNE6");
                                Colonne7 = line.Get("XCOLONNE7");
                                Colonne8 = line.Get("XCOLONNE8");
                            }
                        }
                        catch (FormatException e)
                        {
                            throw new FormatWebServiceException("XTRANSACRF", new string[] { "XSTOCOU", "XCOEFF", "XQTYUS", "XQTYUC", "XQTYALL" }, e);
                        }

                        // Création du StockLine
                        if ((stockKey != 0L) || (article != null))
                        {
                            // The stock line is tied to the current user's site; the available
                            // quantity, the SSCC quantity and the XITMNUM value are set afterwards
                            // as properties.
                            StockLine stockLine = StockLineFactory.New(User.Current.Site, stockKey, article, lot, serial, pallet, contract, reference, etatstock, emplacement, unite, coefficient, qtyArticle, qtyColis, prInit);
                            stockLine.QuantiteDisponible = qtyDispo;
                            stockLine.QuantiteSSCC = qtySscc;
                            stockLine.NumeroLigneInventaire = itemNumberForPil;
                            ElementTransactionRF elementTransaction = new ElementTransactionRF(Colonne1, Colonne2, Colonne3, Colonne4, Colonne5, Colonne6, Colonne7, Colonne8, stockLine);
                            // Numbers follow accepted rows, not table positions: for table lines
                            // skipped, kept, kept, the rows get 1 and 2.
                            elementTransaction.LineNumber = ++i;

                            elementTransactions.Add(elementTransaction);

                            // The picked line wraps the same StockLine and points back to its
                            // display row; its exclusion flag and proposed location come from
                            // XEXCLU and XLOCPRO.
                            PickedStockLine ligne = PickedStockLineFactory.New(stockLine);
                            ligne.ElementTransactionRF = elementTransaction;
                            ligne.IsExcluded = exclusif;
                            ligne.ProposedLocation = deplace;

                            pickedStockLines.Add(ligne);
                        }
                    }

                    // Récupération des libellés et largeurs de colonne
                    string Libelle = line.Get("XLIBELLES");
                    // Read for every table line and outside the try, so a conversion failure here
                    // is not wrapped by the catch.
                    int LargeurColonne = line.GetInt32("XLARGEURS");
                    libelles.Add(Libelle);
                    largeursColonne.Add(LargeurColonne);
                }
            }

            // Two header labels from XLIB1 and XLIB2, in that order.
            List<string> headerFields = new List<string>() {libelle1, libelle2 };

            // Created via the static New, thus through the current instance, with the Parameters
            // table type rather than List.
            LocationChangeTransaction transactionRF = New(type, typeLibelle, NavigationManager.CurrentOption, typeOperation, origineScan, norme128, libelles, largeursColonne, validationMouvement, paramImpressionSSCC, headerFields, elementTransactions, TransactionRfBase.TableTypes.Parameters);

            transactionRF.StatutStockOrigine = statutStockOrigine;
            transactionRF.StatutStockDestination = statutStockDestination;
            transactionRF.EtatDebutSscc = debutReportClosion;
            transactionRF.EditionAutoSSCC = editionAutoSSCC;
            transactionRF.CreationSSCCDeconditionnement = creationSSCCDeconditionnement;
            transactionRF.ModeNvSSCCDeconditionnement = modeNvSSCCDeconditionnement;
            transactionRF.MultiSSCC = multiSSCC;
            transactionRF.ModeDeSaisie = modeDeSaisie;
            transactionRF.CodeMouvement = codeMouvement;
            transactionRF.AutorisationChangementUnit = autorisationChangementUnit;
            // Matches elementTransactions entry by entry, since both lists were filled together.
            transactionRF.PickedStockLines = pickedStockLines;
            transactionRF.MessageRetour = msgErreur;

            return transactionRF;
        }
    }
}

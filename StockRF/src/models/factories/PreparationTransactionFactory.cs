/*
 * Builds PreparationTransaction objects for the preparation screens from the results of three
 * server sub-programs: the lines of one preparation sheet, the stock lines for a scan within a
 * sheet, and the list of preparation sheets. Each static entry point forwards to a replaceable
 * static instance whose protected virtual methods fill a SubProgSimpleParams, run a WebService
 * through VerticalApp.WebServiceServerManager, read header fields, and turn qualifying rows of the
 * returned X3Table into ElementTransactionRF items that wrap a domain object. Column labels and
 * widths are collected from every row, kept or not. Every result is built through New, so an
 * overriding CreateNew also applies to these lookups. User.Current and NavigationManager's current
 * role and option must be set before any lookup, because each one reads them to build its
 * parameters.
 */
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stockrf.webservices.exceptions;
using com.jallarel.dotnet.stocksrf.conversion;
using com.jallarel.dotnet.stocksrf.services;
using StockRF.models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace com.jallarel.dotnet.stocksrf.models.factories
{
    /// <summary>
    /// Factory d'objet PreparationTransaction pour l'application Android
    /// </summary>
    public class PreparationTransactionFactory : Object
    {
        #region Singleton

        /// <summary>
        /// instance courante de la factory
        /// d'objet PreparationTransaction pour l'application Android
        /// </summary>
        private static PreparationTransactionFactory m_CurrentFactory = new PreparationTransactionFactory();

        /// <summary>
        /// Modifie la factory courante
        /// </summary>
        /// <param name="pNewFactory">nouvelle factory</param>
        public static void ChangeImplementation(PreparationTransactionFactory pNewFactory)
        {
            // Replaces the instance behind every static entry point, so an override installed here
            // affects New and all three lookups at once. The field starts with an instance and
            // only ever receives a non-null one, so the static methods always have an instance to
            // call.
            if (pNewFactory != null)
            {
                m_CurrentFactory = pNewFactory;
            }
            else
            {
                // A null argument is refused and the previous implementation stays in place; the
                // exception carries no parameter name.
                throw new ArgumentNullException();
            }
        }
        #endregion

        #region Méthodes

        /// <summary>
        /// Lance la création d'un objet PreparationTransaction <br />
        /// </summary>
        /// <returns>objet créé</returns>
        public static PreparationTransaction New(
            string code,  /// code de la transaction
            string libelle, /// libelle de la transaction
            OptionRF option, /// option de l'écran
            TransactionRfBase.TypesOperation typeOperation, /// type d'opération de l'écran de découpage
            TransactionRfBase.OriginesScan origineScan, /// origine du scan de la première zone de scan
            bool norme128, /// norme 128 _ false = Norme 39
            List<string> libelles, /// libelle de chaque colonne de la table
            List<int> largeursColonne, /// largeurs de chaque colonne de la table
            TransactionRfBase.MouvementValidationTypes validationMouvement, /// type de validation du mouvement sur l'écran de découpage
            TransactionRfBase.ParamImpressionSSCC impressionSSCC, /// paramétrage pour l'impression SSCC
            List<string> headerFields, /// valeurs des champs d'entêtes
            List<ElementTransactionRF> linesTransaction, /// valeurs des lignes de transaction
            TransactionRfBase.TableTypes tableType) /// type de la table
        {
            // Goes through the current instance's virtual CreateNew rather than the constructor,
            // so a subclass installed with ChangeImplementation can return its own
            // PreparationTransaction type. The three Do methods also build their result through
            // this method, so that override reaches them too.
            return m_CurrentFactory.CreateNew(
                code,
                libelle,
                option,
                typeOperation,
                origineScan,
                norme128,
                libelles,
                largeursColonne,
                validationMouvement,
                impressionSSCC,
                headerFields,
                linesTransaction,
                tableType);
        }

        /// <summary>
        /// Renvoi l'objet PreparationTransaction correspondant à la ligne de préparation <br />
        /// correspondant au bon de préparation scanné
        /// </summary>
        /// <returns>objet PreparationTransaction correspondant à la ligne de préparation correspondant au bon de préparation scanné</returns>
        public static PreparationTransaction GetPreparationSheetLines(PreparationSheet preparationSheet)
        {
            // Besides returning the transaction, the lookup writes the prepared and total line
            // counters onto the preparationSheet passed in.
            return m_CurrentFactory.DoGetPreparationSheetLines(preparationSheet);
        }

        /// <summary>
        /// Renvoi l'objet PreparationTransaction correspondant aux lignes de stocks pour la préparation en cours
        /// </summary>
        /// <returns>objet PreparationTransaction créé</returns>
        public static PreparationTransaction GetStockLines(string scan, string scan2, PreparationSheet preparationSheet, TransactionRfBase.Contexts context)
        {
            // scan and scan2 are merged into one value before being sent; preparationSheet
            // supplies the sheet number, and context is sent as an integer code.
            return m_CurrentFactory.DoGetStockLines(scan, scan2, preparationSheet, context);
        }

        /// <summary>
        /// Renvoi l'objet PreparationTransaction correspondant à la liste des lignes de commande pour la préparation en cours
        /// </summary>
        /// <returns>objet PreparationTransaction correspondant à la liste des lignes de commande pour la préparation en cours</returns>
        public static PreparationTransaction GetPreparationSheetsTransaction(bool isListFilteredByCurrentUser, bool isOneOrAll)
        {
            // The two flags control the XFILUSR and XBTN1T parameters of the list request.
            return m_CurrentFactory.DoGetPreparationSheetsTransaction(isListFilteredByCurrentUser, isOneOrAll);
        }


        #endregion

        #region Méthodes protégées

        /// <summary>
        /// Lance la création d'un objet PreparationTransaction <br />
        /// </summary>
        /// <returns>objet créé</returns>
        protected virtual PreparationTransaction CreateNew(
            string code,  /// code de la transaction
            string libelle, /// libelle de la transaction
            OptionRF option, /// option de l'écran
            TransactionRfBase.TypesOperation typeOperation, /// type d'opération de l'écran de découpage
            TransactionRfBase.OriginesScan origineScan, /// origine du scan de la première zone de scan
            bool norme128, /// norme 128 _ false = Norme 39
            List<string> libelles, /// libelle de chaque colonne de la table
            List<int> largeursColonne, /// largeurs de chaque colonne de la table
            TransactionRfBase.MouvementValidationTypes validationMouvement, /// type de validation du mouvement sur l'écran de découpage
            TransactionRfBase.ParamImpressionSSCC impressionSSCC, /// paramétrage pour l'impression SSCC
            List<string> headerFields, /// valeurs des champs d'entêtes
            List<ElementTransactionRF> linesTransaction, /// valeurs des lignes de transaction
            TransactionRfBase.TableTypes tableType) /// type de la table
        {
            /// Création d'un objet PreparationTransaction
            return new PreparationTransaction(
                code,
                libelle,
                option,
                typeOperation,
                origineScan,
                norme128,
                libelles,
                largeursColonne,
                validationMouvement,
                impressionSSCC,
                headerFields,
                linesTransaction,
                tableType);
        }


        /// <summary>
        /// Renvoi l'objet PreparationTransaction correspondant à la ligne de préparation <br />
        /// correspondant au bon de préparation scanné
        /// </summary>
        /// <returns>objet PreparationTransaction correspondant à la ligne de préparation correspondant au bon de préparation scanné</returns>
        protected virtual PreparationTransaction DoGetPreparationSheetLines(PreparationSheet preparationSheet)
        {


            //Initialisation du sous programme passant par le WebService
            SubProgSimpleParams parameters
              = new SubProgSimpleParams();
            // Site, role and option come from the current session objects, so a user with a site
            // and a current navigation role and option must be set before this call.
            parameters.Set("XSITE", User.Current.Site.Code);
            // preparationSheet is dereferenced here, so it must not be null; its number selects
            // the sheet whose lines XSLIGBPRE returns.
            parameters.Set("XPRHNUM", preparationSheet.NumeroBonPreparation);
            parameters.Set("XROLE", NavigationManager.CurrentRole.Code);
            parameters.Set("XOPTION", NavigationManager.CurrentOption.Code);
            WebService webServ
              = new WebService("XSLIGBPRE", parameters);

            //Appel du sous programme
            VerticalApp.WebServiceServerManager.Execute(webServ);

            // Only the two counter reads are guarded here. A FormatException from them becomes a
            // FormatWebServiceException that carries the sub-program name, the parameters sent,
            // the raw result and the two field names. Header reads after this block sit outside
            // any try, so a FormatException from them propagates unchanged.
            try
            {
                int truePreparationLines = webServ.GetInt32("XLIGPRE");
                int totalPreparationLines = webServ.GetInt32("XLIGTOT");
                // The counters are written onto the caller's sheet before the table is read, so
                // they stay updated even if a later step throws.
                preparationSheet.NombreLignesPreparees = truePreparationLines;
                preparationSheet.TotalLignesAPreparer = totalPreparationLines;
            }
            catch (FormatException exc)
            {
                throw new FormatWebServiceException(
                  "XSLIGBPRE",
                  parameters,
                  webServ.Result,
                  new string[] { "XLIGPRE", "XLIGTOT" },
                  exc);
            }

            #region Variables

            List<ElementTransactionRF> elementsTransaction = new List<ElementTransactionRF>();
            List<string> libelles = new List<string>();
            List<int> largeurs = new List<int>();
            string typeFlux = webServ.GetField("XTF");
            bool bValidDetQty = (webServ.GetField("XPARAMDET") != "0");
            bool i128 = webServ.GetBoolean("XTF128");
            // The integer sent by the server is mapped to the SSCC print setting that is passed to
            // New.
            TransactionRfBase.ParamImpressionSSCC impSSCC
              = TransactionRfBase.GetParamImpressionSSCCFromInt(webServ.GetInt32("XIMPDEBFIN"));
            // These three header strings are not interpreted here; they are copied unchanged onto
            // the returned transaction.
            string etatDebutSscc = webServ.GetField("XTFDEBRPT"),
                etatSsccConditionnement = webServ.GetField("XTFRPTSSC"),
                optionPalettisation = webServ.GetField("XTFFCTSSC");
            bool isButtonStartSsccRequired = webServ.GetBoolean("XTFBTNDEBFIN");
            // The server's return message is kept so the screen can show it through the result's
            // MessageRetour.
            string message = webServ.MessageRetour;
            // Counts only rows that become elements, so LineNumber runs 1, 2, 3... in server
            // order, and it is set before the list is sorted.
            int numeroLigneOf = 0;
            #endregion

            #region Table contenu

            // When GetTable gives null, the element, label and width lists stay empty and a
            // transaction with no lines is still returned.
            X3Table table = webServ.GetTable();
            if (table != null)
            {
                foreach (X3TableLine tableLine in table.Lines)
                {
                    // Rows whose XPRELIN is exactly "0" produce no element but still add a label
                    // and a width below. For example, five rows with two such rows give three
                    // elements but five labels and five widths.
                    if (tableLine.Get("XPRELIN") != "0")
                    {
                        int numlin;
                        int prelin;
                        int stocou;
                        bool typlig;
                        decimal pcuStuCoe;
                        Batch lot;
                        Item item;
                        Pallet pal;
                        Location loc;
                        decimal qtyLigPrepa;
                        decimal qtyLigTot;
                        decimal qtyStu;
                        decimal qtyPcu;
                        string slo;
                        string sernum;
                        string sohnum;
                        Unit unit;
                        string colonne1;
                        string colonne2;
                        string colonne3;
                        string colonne4;
                        string colonne5;
                        string colonne6;
                        string colonne7;
                        string colonne8;
                        string colonne9;
                        string colonne10;

                        // Any FormatException raised while converting this row's numeric or
                        // boolean fields is rethrown as a FormatWebServiceException naming the
                        // sub-program, the parameters, the raw result and the numeric fields of
                        // the row.
                        try
                        {
                            stocou = tableLine.GetInt32("XSTOCOU");
                            pcuStuCoe = tableLine.GetDecimal("XPCUSTUCOE");
                            numlin = tableLine.GetInt32("XNUMLIN");
                            prelin = tableLine.GetInt32("XPRELIN");
                            typlig = tableLine.GetBoolean("XTYPLIG");
                            // The unit is built from its code and the XPCUSTUCOE coefficient, and
                            // its DecimalPlaces sets how the four quantities below are rounded.
                            unit = UnitFactory.Get(tableLine.Get("XPCU"), pcuStuCoe);
                            item = ItemFactory.New(
                                tableLine.Get("XITMREF"),
                                tableLine.Get("XITMDES"),
                                unit);
                            // Math.Round with a decimal count uses banker's rounding by default.
                            // With 2 decimal places, 1.005 becomes 1.00 and 1.015 becomes 1.02.
                            qtyLigPrepa = Math.Round(tableLine.GetDecimal("XQTYLIGP"), unit.DecimalPlaces);
                            qtyLigTot = Math.Round(tableLine.GetDecimal("XQTYLIGT"), unit.DecimalPlaces);
                            qtyStu = Math.Round(tableLine.GetDecimal("XQTYSTU"), unit.DecimalPlaces);
                            qtyPcu = Math.Round(tableLine.GetDecimal("XQTYPCU"), unit.DecimalPlaces);
                            slo = tableLine.Get("XSLO");
                            // The batch gets the XLOTDET code, the XSLO value, null for its third
                            // argument and the item just built.
                            lot = BatchFactory.New(
                                tableLine.Get("XLOTDET"),
                                slo,
                                null,
                                item);
                            // The pallet is tied to the current user's site rather than to any
                            // site field of the row.
                            pal = PalletFactory.New(tableLine.Get("XPALNUM"), User.Current.Site);
                            // The detailed location wins, and the global one is used only when
                            // XEMPDET is exactly the empty string. For example, XEMPDET "" and
                            // XEMPGLO "A01" give location A01.
                            loc = LocationFactory.New(tableLine.Get("XEMPDET") == "" ? tableLine.Get("XEMPGLO") : tableLine.Get("XEMPDET"));
                            sernum = tableLine.Get("XSERNUM");
                            sohnum = tableLine.Get("XSOHNUM");
                        }
                        catch (FormatException exc)
                        {
                            throw new FormatWebServiceException(
                              "XSLIGBPRE",
                              parameters,
                              webServ.Result,
                              new string[] { "XPRELIN", "XNUMLIN", "XTYPLIG", "XPCUSTUCOE", "XQTYPCU", "XQTYSTU", "XQTYLIGT", "XQTYLIGP" },
                              exc);
                        }

                        // For any culture whose name starts with "fr", such as fr-FR or fr-CA,
                        // every dot in each display column is turned into a comma. "12.5" shows as
                        // "12,5", but text such as "A.B" also becomes "A,B". Other cultures show
                        // the server text unchanged.
                        if (CultureInfo.CurrentCulture.Name.Substring(0, 2) == "fr")
                        {

                            colonne1 = tableLine.Get("XCOLONNE1").Replace(".", ",");
                            colonne2 = tableLine.Get("XCOLONNE2").Replace(".", ",");
                            colonne3 = tableLine.Get("XCOLONNE3").Replace(".", ",");
                            colonne4 = tableLine.Get("XCOLONNE4").Replace(".", ",");
                            colonne5 = tableLine.Get("XCOLONNE5").Replace(".", ",");
                            colonne6 = tableLine.Get("XCOLONNE6").Replace(".", ",");
                            colonne7 = tableLine.Get("XCOLONNE7").Replace(".", ",");
                            colonne8 = tableLine.Get("XCOLONNE8").Replace(".", ",");
                            colonne9 = tableLine.Get("XCOLONNE9").Replace(".", ",");
                            colonne10 = tableLine.Get("XCOLONNE10").Replace(".", ",");
                        }
                        else
                        {
                            colonne1 = tableLine.Get("XCOLONNE1");
                            colonne2 = tableLine.Get("XCOLONNE2");
                            colonne3 = tableLine.Get("XCOLONNE3");
                            colonne4 = tableLine.Get("XCOLONNE4");
                            colonne5 = tableLine.Get("XCOLONNE5");
                            colonne6 = tableLine.Get("XCOLONNE6");
                            colonne7 = tableLine.Get("XCOLONNE7");
                            colonne8 = tableLine.Get("XCOLONNE8");
                            colonne9 = tableLine.Get("XCOLONNE9");
                            colonne10 = tableLine.Get("XCOLONNE10");
                        }

                        // The domain line gathers the parsed values and is tied to the sheet
                        // passed in; it becomes the element's payload and later feeds
                        // PreparationSheetLines.
                        PreparationSheetLine prepaSheetLigne = PreparationSheetLineFactory.New(
                            numlin,
                            prelin,
                            preparationSheet,
                            typlig,
                            loc,
                            qtyLigPrepa,
                            qtyLigTot,
                            stocou,
                            lot,
                            item,
                            pal,
                            qtyStu,
                            qtyPcu,
                            slo,
                            sernum,
                            unit,
                            pcuStuCoe,
                            sohnum);

                        // The element pairs the ten display columns with the preparation line,
                        // which the screen reads back through LigneBonPreparation.
                        ElementTransactionRF element = new ElementTransactionRF(
                            colonne1,
                            colonne2,
                            colonne3,
                            colonne4,
                            colonne5,
                            colonne6,
                            colonne7,
                            colonne8,
                            colonne9,
                            colonne10,
                            prepaSheetLigne);
                        // The pre-increment gives the first kept row LineNumber 1, not 0.
                        element.LineNumber = ++numeroLigneOf;
                        elementsTransaction.Add(element);
                    }

                    // Labels and widths are read for every row, skipped or not, so these lists
                    // follow the table rows and not the elements. XLARGEURS is read outside the
                    // try, so a FormatException from it is not wrapped.
                    string libelle = tableLine.Get("XLIBELLES");
                    int largeur = tableLine.GetInt32("XLARGEURS");
                    libelles.Add(libelle);
                    largeurs.Add(largeur);

                }
                // The elements are reordered with the TriParLigneBP comparison. List.Sort is not
                // stable, so elements that compare equal may change places, and each element keeps
                // the LineNumber it received in server order.
                elementsTransaction.Sort(ElementTransactionRF.TriParLigneBP);
            }

            #endregion


            // This screen has no header values, so an empty list is passed.
            List<string> headerValues = new List<string>();

            // Built through New so an installed factory override applies. Flow code XTF is used as
            // the code with an empty label, and fixed settings are used: a non-significant
            // operation, scan origin Location, button validation and a ListDetails table.
            PreparationTransaction returnObject = New(
                typeFlux,
                string.Empty,
                NavigationManager.CurrentOption,
                TransactionRfBase.TypesOperation.NonSignificative,
                TransactionRfBase.OriginesScan.Location,
                i128,
                libelles,
                largeurs,
                TransactionRfBase.MouvementValidationTypes.Button,
                impSSCC,
                headerValues,
                elementsTransaction,
                TransactionRfBase.TableTypes.ListDetails);

            // Fixed to 0 for sheet lines, whereas the stock-line lookup takes this value from the
            // server's XPRHLIN field.
            returnObject.NumeroLigneBPEligible = 0;
            returnObject.EtatDebutSscc = etatDebutSscc;
            returnObject.EtatSsccConditionnement = etatSsccConditionnement;
            returnObject.OptionPalettisation = optionPalettisation;
            // Projected from the sorted elements, so PreparationSheetLines has the same count and
            // order as the displayed lines.
            returnObject.PreparationSheetLines = elementsTransaction.Select(e => e.LigneBonPreparation).ToList();
            returnObject.MessageRetour = message;
            returnObject.IsButtonStartSsccRequired = isButtonStartSsccRequired;
            return returnObject;
        }

        /// <summary>
        /// Renvoi l'objet PreparationTransaction correspondant aux lignes de stocks pour la préparation en cours
        /// </summary>
        /// <returns>objet PreparationTransaction créé</returns>
        protected virtual PreparationTransaction DoGetStockLines(
          string scan,
          string scan2,
          PreparationSheet preparationSheet,
          TransactionRfBase.Contexts context)
        {
            #region Lancement du WebService

            //Initialisation du sous programme passant par le WebService
            SubProgSimpleParams parameters
              = new SubProgSimpleParams();
            // DoubleScanService merges the two scans into the single XSCAN value the sub-program
            // receives.
            parameters.Set("XSCAN", DoubleScanService.GetScanConcatenated(scan, scan2));
            parameters.Set("XSITE", User.Current.Site.Code);
            parameters.Set("XROLE", NavigationManager.CurrentRole.Code);
            parameters.Set("XOPTION", NavigationManager.CurrentOption.Code);
            // The session number is sent empty, and the line number, inventory type and count
            // fields are sent as 0 for this request.
            parameters.Set("XNUMSES", string.Empty);
            // The context enum is converted to the integer code the sub-program expects.
            parameters.Set("XCONTEX", TransactionRfBase.GetIntFromTransactionContext(context));
            parameters.Set("XNUMLIGNE", 0);
            parameters.Set("XTYPINVEN", 0);
            parameters.Set("XNBCOMPT", 0);
            // preparationSheet is dereferenced here, so it must not be null.
            parameters.Set("XPRHNUM", preparationSheet.NumeroBonPreparation);
            WebService webServ
              = new WebService("XTRANSACRF", parameters);

            //Appel du sous programme
            VerticalApp.WebServiceServerManager.Execute(webServ);

            #endregion

            #region Variables

            List<ElementTransactionRF> elementsTransaction = new List<ElementTransactionRF>();
            List<PickedStockLine> pickedStockLines = new List<PickedStockLine>();

            List<string> libelles = new List<string>();
            List<int> largeurs = new List<int>();
            string message = webServ.MessageRetour;
            string numTableTransaction;
            string libelleTableTransaction;
            TransactionRfBase.OriginesScan origine;
            TransactionRfBase.TypesOperation typeOperation;
            bool i128;
            int modZoneOu;
            int idtSDLoc;
            TransactionRfBase.MouvementValidationTypes typeValidationMvt;
            bool eDAut;
            bool dCDAut;
            bool mulSSCC;
            string trsCod;
            string preCod;
            bool chgUnit;
            string lib1;
            string lib2;
            int nbCpt;
            string debutSscc;
            TransactionRfBase.ParamImpressionSSCC impSSCC;
            string formatSscc;
            string rptSscc;
            TransactionRfBase.ModesNvSSCCDeconditionnement modNvlSSCC;
            int prhLin;
            bool noDet;
            #endregion

            #region Lecture des entêtes

            // A FormatException from any conversion in this header block is rethrown as a
            // FormatWebServiceException with the sub-program name, the parameters sent and the raw
            // result, so no header value is left half-read.
            try
            {
                libelleTableTransaction = webServ.GetField("XTFLIB");
                numTableTransaction = webServ.GetField("XTF");
                // The integer codes for scan origin and operation type are mapped to
                // TransactionRfBase enums before being passed to New.
                origine = TransactionRfBase.GetOriginFromInt(webServ.GetInt32("XTFORI"));
                typeOperation = TransactionRfBase.GetTypesOperationFromInt(webServ.GetInt32("XTFOPE"));
                i128 = webServ.GetBoolean("XTF128");
                webServ.GetField("XTFSTAORI");
                webServ.GetField("XTFSTADES");
                // modZoneOu and idtSDLoc stay raw integers until the end, where factories map them
                // to the entry mode and identification principle.
                modZoneOu = webServ.GetInt32("XTFMOD");
                idtSDLoc = webServ.GetInt32("XTFIDT");
                typeValidationMvt = TransactionRfBase.GetMouvementValidationTypeFromInt(webServ.GetInt32("XTFVAL"));
                // eDAut and dCDAut end up as EditionAutoSSCC and CreationSSCCDeconditionnement on
                // the result.
                eDAut = webServ.GetBoolean("XTFEDTAUT");
                dCDAut = webServ.GetBoolean("XTFDCDAUT");
                webServ.GetBoolean("XTFTRFGLB");
                webServ.GetBoolean("XTFTRF1VN");
                mulSSCC = webServ.GetBoolean("XTFMULSSCC");
                trsCod = webServ.GetField("TRSCOD");
                preCod = webServ.GetField("PRECOD");
                chgUnit = webServ.GetBoolean("XTFCHGUNIT");
                lib1 = webServ.GetField("XLIB1");
                lib2 = webServ.GetField("XLIB2");
                // nbCpt is stored as LigneBPEligible on the result.
                nbCpt = webServ.GetInt32("XTFNBCPT");
                webServ.GetInt32("XTFNBRCP");
                webServ.GetInt32("XTFADDLIN");
                StockStatusFactory.New(webServ.GetField("XTFSTADFT"), "");
                debutSscc = webServ.GetField("XTFDEBRPT");
                impSSCC = TransactionRfBase.GetParamImpressionSSCCFromInt(webServ.GetInt32("XIMPDEBFIN"));
                webServ.GetBoolean("XTFPKD");
                formatSscc = webServ.GetField("XTFFCTSSC");
                webServ.GetBoolean("XTFCTLSSC");
                webServ.GetBoolean("XTFCTLGLB");
                TransactionRfBase.GetModesSurConditionnementFromInt(webServ.GetInt32("XTFMODPAL"));
                rptSscc = webServ.GetField("XTFRPTSSC");
                // The integer is mapped to the enum that is later set as
                // ModeNvSSCCDeconditionnement.
                modNvlSSCC = TransactionRfBase.GetModesNvSSCCDeconditionnementFromInt(webServ.GetInt32("XTFDCDMOD"));
                TransactionRfBase.GetModesDeSaisieFromInt(webServ.GetInt32("XTFMODSAI"));
                webServ.GetInt32("XTYPQTY");
                webServ.GetDecimal("XINIQTY");
                // prhLin becomes NumeroLigneBPEligible, and noDet drives two opposite flags on the
                // result.
                prhLin = webServ.GetInt32("XPRHLIN");
                noDet = webServ.GetBoolean("XNODET");
                webServ.GetInt32("XNBLIGINV");
                webServ.GetInt32("XNBLIGCPT");
                webServ.GetField("XTFFCYD");
                webServ.GetBoolean("XTFAUTPTH");
            }
            catch (FormatException exc)
            {
                throw new FormatWebServiceException(
                  "XTRANSACRF",
                  parameters,
                  webServ.Result,
                  new string[] { "XTFORI", "XTF128", "XTFMOD", "XTFIDT", "XTFVAL", "XTFEDTAUT", "XTFDCDAUT", "XTFRFGLB", "XTFTRF1VN", "XTFMULSSCC" },
                  exc);
            }
             
            // The current option is read once, and the same object is passed to New.
            OptionRF currentOption = NavigationManager.CurrentOption;
            #endregion

            #region Gestion des colonnes

            // Counts only rows that produce an element, so LineNumber starts at 1.
            int numeroLigneOf = 0;

            #endregion

            #region Table contenu

            X3Table table = webServ.GetTable();
            if (table != null)
            {
                foreach (X3TableLine tableLine in table.Lines)
                {
                    // A row is skipped only when XSTOCOU is exactly "0" and XITMREF is exactly
                    // empty. For example, XSTOCOU "0" with XITMREF "ART1" is kept, and so is
                    // XSTOCOU "15" with XITMREF "". Skipped rows still add a label and a width
                    // below.
                    if ((tableLine.Get("XSTOCOU") != "0"
                        || tableLine.Get("XITMREF") != ""))
                    {
                        long stocou;
                        Pallet pallet;
                        Item item;
                        Batch lot;
                        Location loc;
                        StockStatus sta;
                        Unit stk;
                        decimal qtyUs, qtyUc, qtyAll, qtyDispo, qtySscc, coeff;
                        Unit stu;
                        string sernum;
                        string ctrNum;
                        string refSrf;
                        int itmnum;
                        bool exclu;
                        Location locPro;

                        string colonne1;
                        string colonne2;
                        string colonne3;
                        string colonne4;
                        string colonne5;
                        string colonne6;
                        string colonne7;
                        string colonne8;

                        try
                        {
                            // The stock counter is read as a 64-bit value, unlike the 32-bit
                            // counter in the sheet-lines lookup.
                            stocou = tableLine.GetInt64("XSTOCOU");
                            pallet = PalletFactory.New(tableLine.Get("XPALNUM"), User.Current.Site);
                            loc = LocationFactory.New(tableLine.Get("XLOC"));
                            sta = StockStatusFactory.New(tableLine.Get("XSTA"), "");
                            qtyUs = tableLine.GetDecimal("XQTYUS");
                            qtyUc = tableLine.GetDecimal("XQTYUC");
                            qtyAll = tableLine.GetDecimal("XQTYALL");
                            qtyDispo = tableLine.GetDecimal("XQTYDISPO");
                            qtySscc = tableLine.GetDecimal("XQTYSSCC");
                            coeff = tableLine.GetDecimal("XCOEFF");
                            // Two units are built: stu from XSTU becomes the item's UniteStock,
                            // and stk from XPCU with XCOEFF is the unit the item and stock line
                            // are created with.
                            stu = UnitFactory.Get(tableLine.Get("XSTU"));
                            stk = UnitFactory.Get(tableLine.Get("XPCU"), coeff);
                            bool isSscc = tableLine.GetBoolean("XITMSSCC");
                            item = ItemFactory.New(
                                tableLine.Get("XITMREF"),
                                tableLine.Get("XITMDES"),
                                stk,
                                isSscc);
                            item.UniteStock = stu;
                            // XSHLDAT is parsed inside the try, so a FormatException from the date
                            // conversion is also wrapped.
                            lot = BatchFactory.New(
                                tableLine.Get("XLOT"),
                                tableLine.Get("XSLOT"),
                                DateConvert.StringToDate(tableLine.Get("XSHLDAT")),
                                item);
                            sernum = tableLine.Get("XSERNUM");
                            ctrNum = tableLine.Get("XCTRNUM");
                            refSrf = tableLine.Get("XREFSRF");
                            itmnum = tableLine.GetInt32("XITMNUM");
                            locPro = LocationFactory.New(tableLine.Get("XLOCPRO"));
                            exclu = tableLine.GetBoolean("XEXCLU");

                            // Same rule as the other lookups: for a culture whose name starts with
                            // "fr", every dot in the eight columns becomes a comma. Here the test
                            // sits inside the try block.
                            if (CultureInfo.CurrentCulture.Name.Substring(0, 2) == "fr")
                            {
                                colonne1 = tableLine.Get("XCOLONNE1").Replace(".", ",");
                                colonne2 = tableLine.Get("XCOLONNE2").Replace(".", ",");
                                colonne3 = tableLine.Get("XCOLONNE3").Replace(".", ",");
                                colonne4 = tableLine.Get("XCOLONNE4").Replace(".", ",");
                                colonne5 = tableLine.Get("XCOLONNE5").Replace(".", ",");
                                colonne6 = tableLine.Get("XCOLONNE6").Replace(".", ",");
                                colonne7 = tableLine.Get("XCOLONNE7").Replace(".", ",");
                                colonne8 = tableLine.Get("XCOLONNE8").Replace(".", ",");
                            }
                            else
                            {
                                colonne1 = tableLine.Get("XCOLONNE1");
                                colonne2 = tableLine.Get("XCOLONNE2");
                                colonne3 = tableLine.Get("XCOLONNE3");
                                colonne4 = tableLine.Get("XCOLONNE4");
                                colonne5 = tableLine.Get("XCOLONNE5");
                                colonne6 = tableLine.Get("XCOLONNE6");
                                colonne7 = tableLine.Get("XCOLONNE7");
                                colonne8 = tableLine.Get("XCOLONNE8");
                            }
                        }
                        catch (FormatException exc)
                        {
                            throw new FormatWebServiceException(
                              "XTRANSACRF",
                              parameters,
                              webServ.Result,
                              new string[] { "XSTOCOU", "XCOEFF", "XQTYUS", "XQTYUC", "XQTYALL" },
                              exc);
                        }

                        // A second check on the parsed values: a stock line is built only when the
                        // counter is non-zero or an item was obtained.
                        if (stocou != 0 || item != null)
                        {
                            #region StockLine

                            // The stock line gathers site, item, batch, pallet, status, location,
                            // unit, coefficient and the packing, stock and allocated quantities.
                            StockLine stockLine = StockLineFactory.New(
                            User.Current.Site,
                            stocou,
                            item,
                            lot,
                            sernum,
                            pallet,
                            ctrNum,
                            refSrf,
                            sta,
                            loc,
                            stk,
                            coeff,
                            qtyUc,
                            qtyUs,
                            qtyAll);

                            // Available quantity, SSCC quantity and the XITMNUM number are not
                            // constructor arguments, so they are set after creation.
                            stockLine.QuantiteDisponible = qtyDispo;
                            stockLine.QuantiteSSCC = qtySscc;
                            stockLine.NumeroLigneInventaire = itmnum;

                            // Only eight display columns are used here, with the stock line as the
                            // element's payload.
                            ElementTransactionRF element = new ElementTransactionRF(
                                colonne1,
                                colonne2,
                                colonne3,
                                colonne4,
                                colonne5,
                                colonne6,
                                colonne7,
                                colonne8,
                                stockLine);

                            // The pre-increment gives the first kept row LineNumber 1.
                            element.LineNumber = ++numeroLigneOf;

                            elementsTransaction.Add(element);

                            // Each kept row gives exactly one element and one picked line that
                            // share the same stockLine, so PickedStockLines and the element list
                            // have the same count and order. Each picked line also points back to
                            // its element.
                            PickedStockLine pickedStockLine = PickedStockLineFactory.New(stockLine);
                            pickedStockLine.ElementTransactionRF = element;
                            pickedStockLine.IsExcluded = exclu;
                            pickedStockLine.ProposedLocation = locPro;
                            pickedStockLines.Add(pickedStockLine);
                            #endregion
                        }
                    }

                    // Labels and widths are collected from every row, including skipped ones, so
                    // their count follows the table and not the elements.
                    string libelle = tableLine.Get("XLIBELLES");
                    int largeur = tableLine.GetInt32("XLARGEURS");
                    libelles.Add(libelle);
                    largeurs.Add(largeur);
                }
            }
            #endregion

            // The two header labels from XLIB1 and XLIB2 become the screen's header values, in
            // that order.
            List<string> headerFields = new List<string> { lib1, lib2 };

            // Here the settings come from the server headers, and the table type is Parameters.
            // Nothing sorts the elements, so they stay in server order.
            PreparationTransaction returnObject = New(
                numTableTransaction,
                libelleTableTransaction,
                currentOption,
                typeOperation,
                origine,
                i128,
                libelles,
                largeurs,
                typeValidationMvt,
                impSSCC,
                headerFields,
                elementsTransaction,
                TransactionRfBase.TableTypes.Parameters);

            returnObject.PreparationCode = preCod;
            // The integer header values are turned into objects through their factories only at
            // this point.
            returnObject.PrincipeIdentification = PreparationPrincipeIdentificationFactory.Get(idtSDLoc);
            returnObject.PreparationModeDeSaisie = PreparationModeDeSaisieFactory.Get(modZoneOu);
            returnObject.NumeroLigneBPEligible = prhLin;
            returnObject.LigneBPEligible = nbCpt;
            returnObject.EtatDebutSscc = debutSscc;
            returnObject.EditionAutoSSCC = eDAut;
            returnObject.ModeNvSSCCDeconditionnement = modNvlSSCC;
            returnObject.MultiSSCC = mulSSCC;
            returnObject.CodeMouvement = trsCod;
            returnObject.EtatSsccConditionnement = rptSscc;
            returnObject.OptionPalettisation = formatSscc;
            returnObject.PickedStockLines = pickedStockLines;
            // Both flags come from noDet and are always opposite: when noDet is true, detail is
            // not accessible and the pallet counts as a fully allocated heterogeneous one.
            returnObject.IsDetailAccessible = (noDet == false);
            returnObject.IsFullAllocatedHeterogeneousPallet = noDet;
            returnObject.CreationSSCCDeconditionnement = dCDAut;
            returnObject.AutorisationChangementUnit = chgUnit;
            returnObject.MessageRetour = message;

            return returnObject;
        }

        /// <summary>
        /// Renvoi l'objet PreparationTransaction correspondant à la liste des lignes de commande pour la préparation en cours
        /// </summary>
        /// <returns>objet PreparationTransaction correspondant à la liste des lignes de commande pour la préparation en cours</returns>
        protected virtual PreparationTransaction DoGetPreparationSheetsTransaction(bool isListFilteredByCurrentUser, bool isOneOrAll)
        {

            //Initialisation du sous programme passant par le WebService
            SubProgSimpleParams parameters
              = new SubProgSimpleParams();
            // The user code is always sent. XFILUSR repeats it only when the list is filtered by
            // the current user, and is empty otherwise.
            parameters.Set("XUSER", User.Current.Code);
            parameters.Set("XSITE", User.Current.Site.Code);
            parameters.Set("XROLE", NavigationManager.CurrentRole.Code);
            parameters.Set("XOPTION", NavigationManager.CurrentOption.Code);
            parameters.Set("XFILUSR", isListFilteredByCurrentUser ? User.Current.Code : "");
            // The flag is sent as the string "1" or "0".
            parameters.Set("XBTN1T", isOneOrAll ? "1" : "0");
            WebService webServ
                = new WebService("XSDEBFCTP", parameters);

            //Appel du sous programme
            VerticalApp.WebServiceServerManager.Execute(webServ);

            #region Variables

            List<ElementTransactionRF> elementsTransaction = new List<ElementTransactionRF>();
            List<string> libelles = new List<string>();
            List<int> largeurs = new List<int>();
            string typeFlux = webServ.GetField("XTF");
            bool isExpedition = webServ.GetField("XPARAMENT") == "0";
            // The XPPFOR value is read once and passed to every preparation sheet built below.
            string palForced = webServ.GetField("XPPFOR");

            #endregion

            #region Table contenu

            X3Table table = webServ.GetTable();
            if (table != null)
            {
                foreach (X3TableLine tableLine in table.Lines)
                {
                    // Rows with an empty XPRHNUM produce no sheet but still add a label and a
                    // width below.
                    if (tableLine.Get("XPRHNUM") != "")
                    {
                        DateTime shiDat;
                        DateTime dlvDat;
                        string colonne1;
                        string colonne2;
                        string colonne3;
                        string colonne4;
                        string colonne5;
                        string colonne6;
                        string colonne7;
                        string colonne8;
                        string colonne9;
                        string colonne10;

                        // Customer and address are built before the dates are parsed, so they are
                        // created even for a row whose dates then fail to parse.
                        Customer customer = CustomerFactory.New(
                                tableLine.Get("XBPCORD"),
                                tableLine.Get("XBPCNAM"));

                        Address address = AddressFactory.New(
                                tableLine.Get("XPOSCOD"),
                                tableLine.Get("XCTY"));

                        string preCod = tableLine.Get("XPRECOD");
                        string numBP = tableLine.Get("XPRHNUM");   
                        string userCode = tableLine.Get("XPREUSR");   
                        string userName = tableLine.Get("XDESUSR");   
                        string descEnt = tableLine.Get("XPRHTXTET");
                        string addText = tableLine.Get("XPRHTXTEP");
                        string dossier = tableLine.Get("XSDHNUM");

                        // A date that does not parse is rethrown as a FormatWebServiceException
                        // naming XSHIDAT and XDLVDAT.
                        try
                        {
                            shiDat = DateConvert.StringToDate(tableLine.Get("XSHIDAT")); 
                            dlvDat = DateConvert.StringToDate(tableLine.Get("XDLVDAT"));
                        }
                        catch (FormatException exc)
                        {
                            throw new FormatWebServiceException(
                              "XSDEBFCTP",
                              parameters,
                              webServ.Result,
                              new string[] { "XSHIDAT", "XDLVDAT" },
                              exc);
                        }

                        #region Ajout de l'objet prepaSheet dans la liste des bons de préparation renseignés

                        // Same rule as the other lookups: for a culture whose name starts with
                        // "fr", every dot in the ten columns becomes a comma.
                        if (CultureInfo.CurrentCulture.Name.Substring(0, 2) == "fr")
                        {
                            colonne1 = tableLine.Get("XCOLONNE1").Replace(".", ",");
                            colonne2 = tableLine.Get("XCOLONNE2").Replace(".", ",");
                            colonne3 = tableLine.Get("XCOLONNE3").Replace(".", ",");
                            colonne4 = tableLine.Get("XCOLONNE4").Replace(".", ",");
                            colonne5 = tableLine.Get("XCOLONNE5").Replace(".", ",");
                            colonne6 = tableLine.Get("XCOLONNE6").Replace(".", ",");
                            colonne7 = tableLine.Get("XCOLONNE7").Replace(".", ",");
                            colonne8 = tableLine.Get("XCOLONNE8").Replace(".", ",");
                            colonne9 = tableLine.Get("XCOLONNE9").Replace(".", ",");
                            colonne10 = tableLine.Get("XCOLONNE10").Replace(".", ",");
                        }
                        else
                        {
                            colonne1 = tableLine.Get("XCOLONNE1");
                            colonne2 = tableLine.Get("XCOLONNE2");
                            colonne3 = tableLine.Get("XCOLONNE3");
                            colonne4 = tableLine.Get("XCOLONNE4");
                            colonne5 = tableLine.Get("XCOLONNE5");
                            colonne6 = tableLine.Get("XCOLONNE6");
                            colonne7 = tableLine.Get("XCOLONNE7");
                            colonne8 = tableLine.Get("XCOLONNE8");
                            colonne9 = tableLine.Get("XCOLONNE9");
                            colonne10 = tableLine.Get("XCOLONNE10");
                        }


                        // The sheet takes delivery date before shipping date, in that order,
                        // followed by the user, customer, address, texts, file number and the
                        // shared XPPFOR value.
                        PreparationSheet prepaSheet = PreparationSheetFactory.New(
                            numBP,
                            preCod,
                            dlvDat, 
                            shiDat, 
                            userCode,
                            userName,
                            customer,
                            address,
                            descEnt,
                            addText, 
                            dossier, 
                            palForced);

                        // The element's payload is the preparation sheet. Unlike the other two
                        // lookups, no LineNumber is set and the list is not sorted, so elements
                        // keep server order.
                        ElementTransactionRF element = new ElementTransactionRF(
                            colonne1,
                            colonne2,
                            colonne3,
                            colonne4,
                            colonne5,
                            colonne6,
                            colonne7,
                            colonne8,
                            colonne9,
                            colonne10,
                            prepaSheet);
                        elementsTransaction.Add(element);

                        #endregion
                    }

                    // Labels and widths come from every row, so their count can exceed the number
                    // of sheets.
                    string libelle = tableLine.Get("XLIBELLES");
                    int largeur = tableLine.GetInt32("XLARGEURS");
                    libelles.Add(libelle);
                    largeurs.Add(largeur);
                }
            }

            #endregion


            // The list screen has no header values.
            List<string> headerValues = new List<string>();

            // Built through New with fixed settings: scan origin SSCC, the 128 flag false, no SSCC
            // printing, button validation and a List table. The flow code XTF is used as the code.
            PreparationTransaction retour = New(
                typeFlux,
                string.Empty,
                NavigationManager.CurrentOption,
                TransactionRfBase.TypesOperation.NonSignificative,
                TransactionRfBase.OriginesScan.SSCC,
                false,
                libelles,
                largeurs,
                TransactionRfBase.MouvementValidationTypes.Button,
                TransactionRfBase.ParamImpressionSSCC.Aucune,
                headerValues,
                elementsTransaction,
                TransactionRfBase.TableTypes.List
                );

            return retour;
        }

        #endregion
    }
}

/*
 * Builds TransactionRF objects, either from values the caller supplies or by calling server web
 * services and turning the returned tables into transaction elements. The static New overloads are
 * the entry points, and each forwards to the instance in m_CurrentFactory, so a subclass installed
 * through ChangeImplementation changes how every later New call builds its result. The two
 * service-backed paths send site, option and list codes, run the call, then walk each returned
 * table line. Qualifying lines become ElementTransactionRF items, and every line adds a column
 * label and width. Both paths end in the full CreateNew with fixed defaults.
 */
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stockrf.webservices.exceptions;
using com.jallarel.dotnet.stocksrf.conversion;
using com.jallarel.dotnet.stocksrf.models.factories;
using StockRF.models;
using System;
using System.Collections.Generic;

namespace com.jallarel.dotnet.stocksrf.models
{
    /// <summary>
    /// Is not sealed, and its creation methods are virtual, so a subclass can replace how
    /// transactions are built and fetched.
    /// </summary>
    public class TransactionRFFactory
    {
        /// <summary>
        /// Is shared by the whole process and starts as a plain instance of this class, so New
        /// works before any ChangeImplementation call.
        /// </summary>
        private static TransactionRFFactory m_CurrentFactory = new TransactionRFFactory();

        /// <summary>
        /// Swaps the shared factory used by every static New overload; a null argument throws
        /// ArgumentNullException and keeps the current factory.
        /// </summary>
        public static void ChangeImplementation(TransactionRFFactory pNewFactory)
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
        /// Forwards to the current factory, so the result type depends on whatever subclass was
        /// last installed.
        /// </summary>
        public static TransactionRF New(string pCode)
        {
            return m_CurrentFactory.CreateNew(pCode);
        }

        /// <summary>
        /// Passes every argument by position to the current factory's full CreateNew, so the order
        /// here must match that method's parameter order exactly.
        /// </summary>
        public static TransactionRF New(string pCode, string pLibelle, OptionRF pOption, TransactionRF.OriginesScan pOrigineScan, int pTypeOperation, List<ElementTransactionRF> pElementsTransactionRF, List<string> pLibelles, List<int> pLargeursColonnes, bool pParametrageEnTete, bool pNorme128, string pStatutStockOrigine,
        string pStatutStockDestination, int pModeSaisie, int pPrincipeIdentification, TransactionRF.MouvementValidationTypes pValidationMouvement, bool pEditionAutoSSCC, bool pCreationSSCCDeconditionnement, bool pTransfertGlobal, bool pTransfert1VersN, bool pMultiSSCC, string pCodeMouvement, string pCodePreparation, bool pAutorisationChangementUnit, string pLib1, string pLib2,
            int pNombreComptages, int pNombreRecomptages, int pAjoutLigne, StockStatus pStatutStockDefaut, List<string> pFormulesColonnes, bool pColisage, string pOptionPalettisation, bool pControleContenuSurCdt, bool pModeControleGlobal, TransactionRF.ModesSurConditionnement pModePalettisation, string pEtatSSCCConditionnement, TransactionRF.ModesNvSSCCDeconditionnement pModeNvSSCCDeconditionnement,
            TransactionRF.ModesDeSaisie pModeDeSaisie, bool pInitQty, decimal pQuantiteRestanteAPreparer, int pTypeQuantiteATraiter, int pNumeroLigneBPEligible, string pEtatDebutSSCC, string pMessageRetour, TransactionRF.ParamImpressionSSCC pImpressionSSCC, string pTransfertISSiteDestination, bool pTransfertISReceptionAuto)
        {
            return m_CurrentFactory.CreateNew(pCode, pLibelle, pOption, pOrigineScan, pTypeOperation, pElementsTransactionRF, pLibelles, pLargeursColonnes, pParametrageEnTete, pNorme128, pStatutStockOrigine, pStatutStockDestination, pModeSaisie, pPrincipeIdentification, pValidationMouvement, pEditionAutoSSCC, pCreationSSCCDeconditionnement, pTransfertGlobal, pTransfert1VersN, pMultiSSCC, pCodeMouvement, pCodePreparation, pAutorisationChangementUnit, pLib1, pLib2, pNombreComptages, pNombreRecomptages,
                                              pAjoutLigne, pStatutStockDefaut, pFormulesColonnes, pColisage, pOptionPalettisation, pControleContenuSurCdt, pModeControleGlobal, pModePalettisation, pEtatSSCCConditionnement, pModeNvSSCCDeconditionnement, pModeDeSaisie, pInitQty, pQuantiteRestanteAPreparer, pTypeQuantiteATraiter, pNumeroLigneBPEligible, pEtatDebutSSCC, pMessageRetour, pImpressionSSCC, pTransfertISSiteDestination, pTransfertISReceptionAuto);
        }

        /// <summary>
        /// Returns a transaction whose elements each wrap one list header returned by the XLISDEPLA
        /// service for the site and option.
        /// </summary>
        public static TransactionRF New(Site pSite, OptionRF pOption, User pFiltreUtilisateur, bool pBouton1Tous)
        {
            return m_CurrentFactory.GetListToMove(pSite, pOption, pFiltreUtilisateur, pBouton1Tous);
        }

        /// <summary>
        /// Returns a transaction whose elements each wrap one detail line of the given list; this
        /// call also updates the list's line counters.
        /// </summary>
        public static TransactionRF New(ListToMove pListeADeplacer, OptionRF pOption)
        {
            return m_CurrentFactory.GetListToMoveLines(pListeADeplacer, pOption);
        }

        /// <summary>
        /// Builds a transaction that has only its code set; an override can return a derived
        /// TransactionRF.
        /// </summary>
        public virtual TransactionRF CreateNew(string pCode)
        {
            return new TransactionRF(pCode);
        }

        /// <summary>
        /// Wraps the TransactionRF constructor with the same positional arguments; it is the single
        /// construction point that both service-backed methods also reach.
        /// </summary>
        public virtual TransactionRF CreateNew(string pCode, string pLibelle, OptionRF pOption, TransactionRF.OriginesScan pOrigineScan, int pTypeOperation, List<ElementTransactionRF> pElementsTransactionRF, List<string> pLibelles, List<int> pLargeursColonnes, bool pParametrageEnTete, bool pNorme128, string pStatutStockOrigine,
            string pStatutStockDestination, int pModeSaisie, int pPrincipeIdentification, TransactionRF.MouvementValidationTypes pValidationMouvement, bool pEditionAutoSSCC, bool pCreationSSCCDeconditionnement, bool pTransfertGlobal, bool pTransfert1VersN, bool pMultiSSCC, string pCodeMouvement, string pCodePreparation,
            bool pAutorisationChangementUnit, string pLib1, string pLib2, int pNombreComptages, int pNombreRecomptages, int pAjoutLigne, StockStatus pStatutStockDefaut, List<string> pFormulesColonnes, bool pColisage, string pOptionPalettisation, bool pControleContenuSSCC2, bool pModeControleGlobal,
            TransactionRF.ModesSurConditionnement pModePalettisation, string pEtatSSCCConditionnement, TransactionRF.ModesNvSSCCDeconditionnement pModeNvSSCCDeconditionnement, TransactionRF.ModesDeSaisie pModeDeSaisie, bool pInitQty, decimal pQuantiteRestanteAPreparer, int pTypeQuantiteATraiter,
            int pNumeroLigneBPEligible, string pEtatDebutSSCC, string pMessageRetour, TransactionRF.ParamImpressionSSCC pImpressionSSCC, string pTransfertISSiteDestination, bool pTransfertISReceptionAuto)
        {
            return new TransactionRF(pCode, pLibelle, pOption, pOrigineScan, pTypeOperation, pElementsTransactionRF, pLibelles, pLargeursColonnes, pParametrageEnTete, pNorme128, pStatutStockOrigine, pStatutStockDestination, pModeSaisie, pPrincipeIdentification, pValidationMouvement, pEditionAutoSSCC,
                                     pCreationSSCCDeconditionnement, pTransfertGlobal, pTransfert1VersN, pMultiSSCC, pCodeMouvement, pCodePreparation, pAutorisationChangementUnit, pLib1, pLib2, pNombreComptages, pNombreRecomptages, pAjoutLigne, pStatutStockDefaut, pFormulesColonnes, pColisage, pOptionPalettisation, pControleContenuSSCC2, pModeControleGlobal,
                                     pModePalettisation, pEtatSSCCConditionnement, pModeNvSSCCDeconditionnement, pModeDeSaisie, pInitQty, pQuantiteRestanteAPreparer, pTypeQuantiteATraiter, pNumeroLigneBPEligible, pEtatDebutSSCC, pMessageRetour, pImpressionSSCC, pTransfertISSiteDestination, pTransfertISReceptionAuto);
        }

        /// <summary>
        /// Fetches the lists for a site and option from the server and packs them into one
        /// transaction; pSite and pOption must be non-null because their Code is read at once.
        /// </summary>
        protected virtual TransactionRF GetListToMove(Site pSite, OptionRF pOption, User pFiltreUtilisateur, bool pBouton1Tous)
        {
            SubProgSimpleParams xParametresSP = new SubProgSimpleParams();
            xParametresSP.Set("XSITE", pSite.Code);
            xParametresSP.Set("XOPTION", pOption.Code);
            // Encodes the flag as "1" or "0" for the service parameter.
            xParametresSP.Set("XBTN1T", pBouton1Tous ? "1" : "0");
            // A null user filter is sent as an empty code, so no user filtering is requested in
            // that case.
            xParametresSP.Set("XFILUSR", pFiltreUtilisateur != null ? pFiltreUtilisateur.Code : "");
            WebService xWs = new WebService("XLISDEPLA", xParametresSP);
            // Runs the call synchronously; the fields and table read below come from the response
            // stored in xWs.
            VerticalApp.WebServiceServerManager.Execute(xWs);

            List<ElementTransactionRF> xElementsTransactionRF = new List<ElementTransactionRF>();
            List<string> xLibelles = new List<string>();
            List<int> xLargeursColonnes = new List<int>();

            string xCode = xWs.GetField("XTF");
            string xParamEnTete = xWs.GetField("XPARAMENT");
            // Only the exact value "0" turns header parametrage off, so "1", an empty string or
            // any other value all give true.
            bool xParametrageEnTete = (xParamEnTete == "0" ? false : true);
            X3Table xTable = xWs.GetTable();

            // If no table comes back, the element, label and width lists stay empty, and a
            // transaction is still returned.
            if (xTable != null)
            {
                foreach (X3TableLine xTableLine in xTable.Lines)
                {
                    // Lines with an empty list code carry no list; they are skipped for elements
                    // but still add a label and width below.
                    if (xTableLine.Get("XCODLIS") != "")
                    {
                        string xCodeListe;
                        DateTime xDateTraitement;
                        User xPreparateur;
                        string xOptions;
                        ListToMove.ListStatus xEtat;
                        int xPriorite;
                        string xDescription;
                        int xRole;

                        // Groups every parse that can throw FormatException so that any bad field
                        // in the line raises a single service-level exception.
                        try
                        {
                            xCodeListe = xTableLine.Get("XCODLIS");
                            xDateTraitement = DateConvert.StringToDate(xTableLine.Get("XDATTRT"));
                            xPreparateur = UserFactory.New(xTableLine.Get("XPREPA"), "");
                            xOptions = xTableLine.Get("XOPTIONS");
                            xEtat = ListToMove.GetListStatusFromInt(xTableLine.GetInt32("XETAT"));
                            xPriorite = xTableLine.GetInt32("XPTY");
                            xDescription = xTableLine.Get("XDESLIS");
                            xRole = xTableLine.GetInt32("XTRA1N");
                        }
                        catch (FormatException xEx)
                        {
                            // Rethrows with the service name, the parameters sent and the raw
                            // result, so the failing response can be inspected from the exception.
                            throw new FormatWebServiceException("XLISDEPLA", xParametresSP, xWs.Result, new string[] { "XCODLIS", "XDATTRT", "XPREPA", "XROLE", "XETAT" }, xEx);
                        }


                        string xColonne1;
                        string xColonne2;
                        string xColonne3;
                        string xColonne4;
                        string xColonne5;
                        string xColonne6;
                        string xColonne7;
                        string xColonne8;
                        string xColonne9;
                        string xColonne10;
                        // Under a French culture (for example fr-FR), dots in the display columns
                        // become commas, so "12.5" is shown as "12,5"; other cultures keep the
                        // server text as is.
                        if (System.Globalization.CultureInfo.CurrentCulture.Name.Substring(0, 2) == "fr")
                        {
                            xColonne1 = xTableLine.Get("XCOLONNE1").Replace(".", ",");
                            xColonne2 = xTableLine.Get("XCOLONNE2").Replace(".", ",");
                            xColonne3 = xTableLine.Get("XCOLONNE3").Replace(".", ",");
                            xColonne4 = xTableLine.Get("XCOLONNE4").Replace(".", ",");
                            xColonne5 = xTableLine.Get("XCOLONNE5").Replace(".", ",");
                            xColonne6 = xTableLine.Get("XCOLONNE6").Replace(".", ",");
                            xColonne7 = xTableLine.Get("XCOLONNE7").Replace(".", ",");
                            xColonne8 = xTableLine.Get("XCOLONNE8").Replace(".", ",");
                            xColonne9 = xTableLine.Get("XCOLONNE9").Replace(".", ",");
                            xColonne10 = xTableLine.Get("XCOLONNE10").Replace(".", ",");
                        }
                        else
                        {
                            xColonne1 = xTableLine.Get("XCOLONNE1");
                            xColonne2 = xTableLine.Get("XCOLONNE2");
                            xColonne3 = xTableLine.Get("XCOLONNE3");
                            xColonne4 = xTableLine.Get("XCOLONNE4");
                            xColonne5 = xTableLine.Get("XCOLONNE5");
                            xColonne6 = xTableLine.Get("XCOLONNE6");
                            xColonne7 = xTableLine.Get("XCOLONNE7");
                            xColonne8 = xTableLine.Get("XCOLONNE8");
                            xColonne9 = xTableLine.Get("XCOLONNE9");
                            xColonne10 = xTableLine.Get("XCOLONNE10");
                        }

                        // Each list is tied to the requested site rather than to a site read from
                        // the line.
                        ListToMove xListeADeplacer = ListToMoveFactory.New(pSite, xDateTraitement, xCodeListe, xOptions, xPreparateur, xEtat, xPriorite, xDescription, xRole);
                        // The ten display columns and the list object travel together in one
                        // element, so a selected row gives direct access to its list.
                        ElementTransactionRF xElemTransacRF = new ElementTransactionRF(xColonne1, xColonne2, xColonne3, xColonne4, xColonne5, xColonne6, xColonne7, xColonne8, xColonne9, xColonne10, xListeADeplacer);
                        xElementsTransactionRF.Add(xElemTransacRF);
                    }

                    // Runs for every table line, including lines with no list code, so the label
                    // and width lists hold one entry per line in table order.
                    string xLibelle = xTableLine.Get("XLIBELLES");
                    int xLargeurs = xTableLine.GetInt32("XLARGEURS");

                    xLibelles.Add(xLibelle);
                    xLargeursColonnes.Add(xLargeurs);
                }
            }

            // Goes through m_CurrentFactory rather than this, so the installed factory builds the
            // result; apart from the code, option, elements, labels, widths and header flag, all
            // values are fixed defaults.
            return m_CurrentFactory.CreateNew(xCode, "", pOption, TransactionRF.OriginesScan.SSCC, 0, xElementsTransactionRF, xLibelles, xLargeursColonnes, xParametrageEnTete, false, "", "", 0, 0, TransactionRF.MouvementValidationTypes.Button, false, false, false, false, false, "", "", false, "", "", 0, 0, 0, null, null, false, "", false, false,
                                    TransactionRF.ModesSurConditionnement.SurConditionnement, "", TransactionRF.ModesNvSSCCDeconditionnement.MemeSiContenantEgalUS, TransactionRF.ModesDeSaisie.TransfertSimple, false, 0, 0, 0, "", "", TransactionRF.ParamImpressionSSCC.Aucune, "", false);
        }

        /// <summary>
        /// Fetches the detail lines of one list through the XDETLISTE service, using the list's own
        /// site, and packs them into a transaction.
        /// </summary>
        public virtual TransactionRF GetListToMoveLines(ListToMove pListeADeplacer, OptionRF pOption)
        {
            SubProgSimpleParams xParametresSP = new SubProgSimpleParams();
            xParametresSP.Set("XCODLIS", pListeADeplacer.Code);
            xParametresSP.Set("XSITE", pListeADeplacer.Site.Code);
            xParametresSP.Set("XOPTION", pOption.Code);
            WebService xWs = new WebService("XDETLISTE", xParametresSP);
            VerticalApp.WebServiceServerManager.Execute(xWs);

            List<ElementTransactionRF> xElementsTransactionRF = new List<ElementTransactionRF>();
            List<string> xLibelles = new List<string>();
            List<int> xLargeursColonnes = new List<int>();

            string xCode = xWs.GetField("XTF");
            string xParamEnTete = xWs.GetField("XPARAMDET");
            // As with the list header call, only "0" disables header parametrage.
            bool xParametrageEnTete = (xParamEnTete == "0" ? false : true);
            X3Table xTable = xWs.GetTable();

            if (xTable != null)
            {
                // The origin location is read once from a response field and shared by every
                // detail line built in this call.
                Location xLocationOrigine = LocationFactory.New(xWs.GetField("XLOCOH"));

                foreach (X3TableLine xTableLine in xTable.Lines)
                {
                    // Lines whose line number is "0" are not detail lines; they only add a label
                    // and width below.
                    if (xTableLine.Get("XLVLIN") != "0")
                    {
                        int xNumeroLigne;
                        Location xEmplacement;
                        Item xProduit;
                        decimal xQuantitePrevue;
                        Unit xUniteStockage;
                        int xPriorite;
                        decimal xQuantiteTraitee;
                        int xEtat;
                        Batch xLot;
                        Pallet xPalette;

                        try
                        {
                            xNumeroLigne = xTableLine.GetInt32("XLVLIN");
                            xEmplacement = LocationFactory.New(xTableLine.Get("XLISTLOC"));
                            xProduit = ItemFactory.New(xTableLine.Get("XITMREF"));
                            xQuantitePrevue = xTableLine.GetDecimal("XQTYPREV");
                            // The unit is built from both a unit code and a coefficient taken from
                            // the same line.
                            xUniteStockage = UnitFactory.Get(xTableLine.Get("XUNICON"), xTableLine.GetDecimal("XCOEFF"));
                            xPriorite = xTableLine.GetInt32("XPTY");
                            xQuantiteTraitee = xTableLine.GetDecimal("XQTYTRT");
                            xEtat = xTableLine.GetInt32("XETAT");
                            // The batch is tied to the item just read, and the pallet to the
                            // list's site, so the order of these reads matters.
                            xLot = BatchFactory.New(xTableLine.Get("XLOT"), xProduit);
                            xPalette = PalletFactory.New(xTableLine.Get("XSSCC"), pListeADeplacer.Site);
                        }
                        catch (FormatException xEx)
                        {
                            // Reports the service name, parameters and raw result with the
                            // expected fields, wrapping the original FormatException.
                            throw new FormatWebServiceException("XDETLISTE", xParametresSP, xWs.Result, new string[] { "XLOCOH", "XLVLIN", "XLISTLOC", "XITMREF", "XQTYPREV", "XUNICON" }, xEx);
                        }

                        string xColonne1;
                        string xColonne2;
                        string xColonne3;
                        string xColonne4;
                        string xColonne5;
                        string xColonne6;
                        string xColonne7;
                        string xColonne8;
                        string xColonne9;
                        string xColonne10;
                        // Same display rule as for list headers: in French cultures, dots in the
                        // columns are turned into commas.
                        if (System.Globalization.CultureInfo.CurrentCulture.Name.Substring(0, 2) == "fr")
                        {
                            xColonne1 = xTableLine.Get("XCOLONNE1").Replace(".", ",");
                            xColonne2 = xTableLine.Get("XCOLONNE2").Replace(".", ",");
                            xColonne3 = xTableLine.Get("XCOLONNE3").Replace(".", ",");
                            xColonne4 = xTableLine.Get("XCOLONNE4").Replace(".", ",");
                            xColonne5 = xTableLine.Get("XCOLONNE5").Replace(".", ",");
                            xColonne6 = xTableLine.Get("XCOLONNE6").Replace(".", ",");
                            xColonne7 = xTableLine.Get("XCOLONNE7").Replace(".", ",");
                            xColonne8 = xTableLine.Get("XCOLONNE8").Replace(".", ",");
                            xColonne9 = xTableLine.Get("XCOLONNE9").Replace(".", ",");
                            xColonne10 = xTableLine.Get("XCOLONNE10").Replace(".", ",");
                        }
                        else
                        {
                            xColonne1 = xTableLine.Get("XCOLONNE1");
                            xColonne2 = xTableLine.Get("XCOLONNE2");
                            xColonne3 = xTableLine.Get("XCOLONNE3");
                            xColonne4 = xTableLine.Get("XCOLONNE4");
                            xColonne5 = xTableLine.Get("XCOLONNE5");
                            xColonne6 = xTableLine.Get("XCOLONNE6");
                            xColonne7 = xTableLine.Get("XCOLONNE7");
                            xColonne8 = xTableLine.Get("XCOLONNE8");
                            xColonne9 = xTableLine.Get("XCOLONNE9");
                            xColonne10 = xTableLine.Get("XCOLONNE10");
                        }

                        // Each line keeps a reference to its parent list and to the shared origin
                        // location.
                        ListToMoveLine xListeADeplacerLigne = ListToMoveLineFactory.New(pListeADeplacer, xNumeroLigne, xEmplacement, xProduit, xQuantitePrevue, xUniteStockage,
                        xLocationOrigine, xPriorite, xQuantiteTraitee, xEtat, xLot, xPalette);
                        ElementTransactionRF xElemTransacRF = new ElementTransactionRF(xColonne1, xColonne2, xColonne3, xColonne4, xColonne5, xColonne6, xColonne7, xColonne8, xColonne9, xColonne10, xListeADeplacerLigne);
                        xElementsTransactionRF.Add(xElemTransacRF);
                    }

                    // Called for every line, whether or not it became an element, so labels and
                    // widths follow the table's row order.
                    string xLibelle = xTableLine.Get("XLIBELLES");
                    int xLargeurs = xTableLine.GetInt32("XLARGEURS");

                    xLibelles.Add(xLibelle);
                    xLargeursColonnes.Add(xLargeurs);
                }
            }

            // Writes the line totals back onto the caller's list object, even when no table was
            // returned, so this method changes its argument as well as building a transaction.
            try
            {
                pListeADeplacer.NombreLignes = xWs.GetInt32("XNBLIGN");
                pListeADeplacer.NombreLignesComptees = xWs.GetInt32("XLINTER");
            }
            catch (FormatException xEx)
            {
                throw new FormatWebServiceException("XDETLISTE", xParametresSP, xWs.Result, new string[] { "XNBLIGN", "XLINTER" }, xEx);
            }
            // As in GetListToMove, the installed factory builds the result with the same fixed
            // defaults around the collected elements, labels and widths.
            return m_CurrentFactory.CreateNew(xCode, "", pOption, TransactionRF.OriginesScan.SSCC, 0, xElementsTransactionRF, xLibelles, xLargeursColonnes, xParametrageEnTete, false, "", "", 0, 0, TransactionRF.MouvementValidationTypes.Button, false, false, false, false, false, "", "", false, "", "", 0, 0, 0, null, null, false, "", false, false,
                                    TransactionRF.ModesSurConditionnement.SurConditionnement, "", TransactionRF.ModesNvSSCCDeconditionnement.MemeSiContenantEgalUS, TransactionRF.ModesDeSaisie.TransfertSimple, false, 0, 0, 0, "", "", TransactionRF.ParamImpressionSSCC.Aucune, "", false);
        }
    }
}

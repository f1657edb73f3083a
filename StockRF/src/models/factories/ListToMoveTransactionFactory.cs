/*
 * Builds list-to-move transactions for the RF screens from two web service calls: one returns the
 * lists available for the current site and option, the other returns the lines of one chosen list.
 * Each public static method forwards to a virtual method on one shared factory instance, which
 * ChangeImplementation can replace with a subclass, so an override affects every caller. Both
 * builders follow the same path: send parameters, execute the service, read a few header fields,
 * and turn each qualifying table row into an ElementTransactionRF numbered from 1. They collect a
 * column label and width from every row, then create the transaction through the static New, so
 * creation also goes through the current instance.
 */
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stockrf.webservices.exceptions;
using com.jallarel.dotnet.stocksrf.conversion;
using System;
using System.Collections.Generic;
using System.Globalization;
using StockRF.models;

namespace com.jallarel.dotnet.stocksrf.models.factories
{
    /// <summary>
    /// Instances carry no state of their own; only the virtual methods differ between
    /// implementations, and the static members act on m_CurrentFactory.
    /// </summary>
    public class ListToMoveTransactionFactory
    {
        /// <summary>
        /// Shared by every caller for the life of the process; it starts as the base implementation
        /// and is reassigned only through ChangeImplementation.
        /// </summary>
        private static ListToMoveTransactionFactory m_CurrentFactory = new ListToMoveTransactionFactory();

        /// <summary>
        /// Replaces the shared factory; a null argument throws ArgumentNullException and leaves the
        /// previous instance in place, so m_CurrentFactory is never null.
        /// </summary>
        public static void ChangeImplementation(ListToMoveTransactionFactory pNewFactory)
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
        /// Arguments pass unchanged to the current instance's CreateNew, so a swapped-in subclass
        /// can return a derived transaction.
        /// </summary>
        public static ListToMoveTransaction New(string code, string libelle, StockRF.models.OptionRF option, TransactionRfBase.TypesOperation typeOperation, TransactionRfBase.OriginesScan origineScan, bool norme128, List<string> libelles, List<int> largeursColonne, TransactionRfBase.MouvementValidationTypes validationMouvement, TransactionRfBase.ParamImpressionSSCC impressionSSCC, List<string> headerFields, List<ElementTransactionRF> linesTransaction, TransactionRfBase.TableTypes tableType)
        {
            return m_CurrentFactory.CreateNew(code, libelle, option, typeOperation, origineScan, norme128, libelles, largeursColonne, validationMouvement, impressionSSCC, headerFields, linesTransaction, tableType);
        }

        /// <summary>
        /// isListFilteredByCurrentUser becomes the "1" or "0" value sent as XBTN1T.
        /// </summary>
        public static ListToMoveTransaction GetListToMoveSelectTransaction(bool isListFilteredByCurrentUser)
        {
            return m_CurrentFactory.DoGetListToMoveSelectTransaction(isListFilteredByCurrentUser);
        }

        /// <summary>
        /// Besides returning the transaction, this updates the line counts on the listToMove passed
        /// in.
        /// </summary>
        public static ListToMoveTransaction GetListToMoveLinesTransaction(ListToMove listToMove)
        {
            return m_CurrentFactory.DoGetListToMoveLinesTransaction(listToMove);
        }

        /// <summary>
        /// Only calls the constructor; overriding it changes the object returned by both builders
        /// below, since they create through New.
        /// </summary>
        protected virtual ListToMoveTransaction CreateNew(string code, string libelle, OptionRF option, TransactionRfBase.TypesOperation typeOperation, TransactionRfBase.OriginesScan origineScan, bool norme128, List<string> libelles, List<int> largeursColonne, TransactionRfBase.MouvementValidationTypes validationMouvement, TransactionRfBase.ParamImpressionSSCC impressionSSCC, List<string> headerFields, List<ElementTransactionRF> linesTransaction, TransactionRfBase.TableTypes tableType)
        {
            return new ListToMoveTransaction(code, libelle, option, typeOperation, origineScan, norme128, libelles, largeursColonne, validationMouvement, impressionSSCC, headerFields, linesTransaction, tableType);
        }

        /// <summary>
        /// Calls XLISDEPLA with the current site and option, then builds one row per table line
        /// that has a list code. Most transaction settings are fixed defaults; only the code (XTF),
        /// the header-detail flag (XPARAMENT) and the return message come from the response.
        /// </summary>
        protected virtual ListToMoveTransaction DoGetListToMoveSelectTransaction(bool isListFilteredByCurrentUser)
		{
            List<ListToMove> listesADeplacer = new List<ListToMove>();
			SubProgSimpleParams subProgSimpleParams = new SubProgSimpleParams();
            // User.Current and its Site are dereferenced here, so a logged-in user with a site is
            // required before this runs.
            subProgSimpleParams.Set("XSITE", User.Current.Site.Code);
            subProgSimpleParams.Set("XOPTION", NavigationManager.CurrentOptionCode);
            subProgSimpleParams.Set("XBTN1T", isListFilteredByCurrentUser ? "1" : "0");
            subProgSimpleParams.Set("XFILUSR", User.Current != null ? User.Current.Code : "");

            WebService wsAPPA = new WebService("XLISDEPLA", subProgSimpleParams);
            // Execute must complete before any GetField or GetTable call below, since those read
            // the response held by wsAPPA.
            VerticalApp.WebServiceServerManager.Execute(wsAPPA);

            List<ElementTransactionRF> LinesTransaction = new List<ElementTransactionRF>();

			// The first two labels and widths are fixed, and every table line adds one more of
			// each; e.g. three table lines give five labels and five widths.
			List<string> libelles = new List<string>() { "P", "E" };
			List<int> largeursColonne = new List<int>() { 5, 5 };

			// These locals only feed the transaction's properties at the end; apart from CodeListe
			// and _ParametrageEnTeteDetail they keep these values. _ParametrageEnTeteDetail
			// becomes true for any XPARAMENT value except "0", including an empty field.
			string CodeListe = "";
			string Libelle = "";
			TransactionRfBase.TypesOperation TypeOperation = TransactionRfBase.TypesOperation.MiseADisposition;
			TransactionRfBase.OriginesScan OriginesScan = TransactionRfBase.OriginesScan.SSCC;
			bool Norme128 = false;
			string StatutStockOrigine = "";
			string StatutStockDestination = "";
			bool Transfert1VersN = false;
			bool UnToutPreparateur = false;
			bool AvecSansPreparateur = false;
			OptionRF.StatutBlocage StatutBlocageQuantiteSuperieure = OptionRF.StatutBlocage.Blocage;
			TransactionRfBase.MouvementValidationTypes ValidationMouvement = TransactionRfBase.MouvementValidationTypes.Scan;
			TransactionRfBase.ParamImpressionSSCC ParamImpressionSSCC = TransactionRfBase.ParamImpressionSSCC.Aucune;
			bool EditionAutoSSCC = false;
			bool CreationSSCCDeconditionnement = false;
			bool MultiSSCC = false;
			string CodeMouvement = "";
			bool AutorisationChangementUnit = false;
			bool _ParametrageEnTeteDetail = false;
			bool _ParametrageDetail = false;

			// Récupération du type de fonction
			CodeListe = wsAPPA.GetField("XTF");
			// Verifier si il faut ouvrir le mode d'emplacement en correction
			_ParametrageEnTeteDetail = (wsAPPA.GetField("XPARAMENT") != "0");
			// Message de retour de la liste
			string MessageRetour = wsAPPA.MessageRetour;
			// Counts only the rows actually added; the service's own line numbers are ignored.
			int LineNumber = 0;

            // With a null table the rows stay empty and the labels keep their two defaults, and
            // the transaction is still built.
            X3Table table = wsAPPA.GetTable();

            if (table != null)
			{
                // Lines whose XCODLIS is empty produce no row but still add a label and width
                // below.
                foreach (X3TableLine line in table.Lines)
                {
                    // on ne fait rien du n° de ligne des transactions car on veut les numéroter dans l'ordre où elles sont chargées de la procédure stockée. 
                    // on utilise donc un compteur propre à la transaction
                    if (line.Get("XCODLIS") != "")
                    {
                        // Declared outside the try so they remain in scope after it; the catch
                        // always throws, so they are definitely assigned when the factory calls
                        // are reached.
                        string CodeList;
                        DateTime DateTraitement;
                        User Preparateur;
                        string Options;
                        ListToMove.ListStatus Etat;
                        int PrioriteTraitement;
                        string Description;
                        int Transfert1VersNListe;

                        string Colonne1;
                        string Colonne2;
                        string Colonne3;
                        string Colonne4;
                        string Colonne5;
                        string Colonne6;
                        string Colonne7;
                        string Colonne8;
                        string Colonne9;
                        string Colonne10;

                        // Any FormatException from the reads in this block is rethrown as
                        // FormatWebServiceException carrying the service name, the parameters sent
                        // and the raw result.
                        try
                        {
                            // Récupération code liste à déplacer
                            CodeList = line.Get("XCODLIS");
                            // Récupération date traitement
                            DateTraitement = DateConvert.StringToDate(line.Get("XDATTRT"));
                            // Récupération code préparateur
                            Preparateur = UserFactory.New(line.Get("XPREPA"), "");
                            // Récupération code options
                            Options = line.Get("XOPTIONS");
                            // Récupération état liste
                            Etat = ListToMove.GetListStatusFromInt(line.GetInt32("XETAT"));
                            // Récupération priotité traitement
                            PrioriteTraitement = line.GetInt32("XPTY");
                            // Récupération libellé liste
                            Description = line.Get("XDESLIS");
                            // Récupération transfert 1 vers N
                            Transfert1VersNListe = line.GetInt32("XTRA1N");
                        }
                        catch (FormatException e)
                        {
                            throw new FormatWebServiceException("XLISDEPLA", subProgSimpleParams, wsAPPA.Result,
                                    new string[] { "XCODLIS", "XDATTRT", "XPREPA", "XROLE", "XETAT" }, e);
                        }

                        // Récupération des valeurs de colonne dans les données et formatage si besoin des nombres
                        if (CultureInfo.CurrentCulture.Name.Substring(0, 2) == "fr")
                        {
                            // Under a culture whose name starts with fr, every dot in the ten
                            // column texts becomes a comma, e.g. "12.5" shows as "12,5"; the
                            // replacement applies to any dot, not only decimal separators.
                            Colonne1 = line.Get("XCOLONNE1").Replace(".", ",");
                            Colonne2 = line.Get("XCOLONNE2").Replace(".", ",");
                            Colonne3 = line.Get("XCOLONNE3").Replace(".", ",");
                            Colonne4 = line.Get("XCOLONNE4").Replace(".", ",");
                            Colonne5 = line.Get("XCOLONNE5").Replace(".", ",");
                            Colonne6 = line.Get("XCOLONNE6").Replace(".", ",");
                            Colonne7 = line.Get("XCOLONNE7").Replace(".", ",");
                            Colonne8 = line.Get("XCOLONNE8").Replace(".", ",");
                            Colonne9 = line.Get("XCOLONNE9").Replace(".", ",");
                            Colonne10 = line.Get("XCOLONNE10").Replace(".", ",");
                        }
                        else
                        {
                            // Other cultures show the column texts exactly as received.
                            Colonne1 = line.Get("XCOLONNE1");
                            Colonne2 = line.Get("XCOLONNE2");
                            Colonne3 = line.Get("XCOLONNE3");
                            Colonne4 = line.Get("XCOLONNE4");
                            Colonne5 = line.Get("XCOLONNE5");
                            Colonne6 = line.Get("XCOLONNE6");
                            Colonne7 = line.Get("XCOLONNE7");
                            Colonne8 = line.Get("XCOLONNE8");
                            Colonne9 = line.Get("XCOLONNE9");
                            Colonne10 = line.Get("XCOLONNE10");
                        }

                        // Each ListToMove is attached to the current user's site, not to a site
                        // read from the row.
                        ListToMove listADeplacer = ListToMoveFactory.New(User.Current.Site, DateTraitement, CodeList, Options, Preparateur, Etat, PrioriteTraitement, Description, Transfert1VersNListe);
                        // The row carries the ten display texts together with the ListToMove built
                        // from the same table line.
                        ElementTransactionRF elementTransaction = new ElementTransactionRF(Colonne1, Colonne2, Colonne3, Colonne4, Colonne5, Colonne6, Colonne7, Colonne8, Colonne9, Colonne10, listADeplacer);
                        elementTransaction.LineNumber = ++LineNumber;
                        LinesTransaction.Add(elementTransaction);
                    }

                    // Récupération des libellés et largeurs de colonne
                    string LibelleColonne = line.Get("XLIBELLES");
                    // Read for every table line, including those skipped above, and outside the
                    // try, so a conversion failure here is not wrapped by the catch.
                    int LargeurColonne = line.GetInt32("XLARGEURS");
                    libelles.Add(LibelleColonne);
                    largeursColonne.Add(LargeurColonne);
                }
			}


            List<string> HeaderFields = new List<string>();
			// Created through the static New, so the shared factory's CreateNew is used even when
			// this method runs on another instance; the table type is fixed to List.
			ListToMoveTransaction transactionRF = ListToMoveTransactionFactory.New(CodeListe, Libelle, NavigationManager.CurrentOption, TypeOperation, OriginesScan, Norme128, libelles, largeursColonne, ValidationMouvement, ParamImpressionSSCC, HeaderFields, LinesTransaction, TransactionRfBase.TableTypes.List);
			// Properties the constructor does not take are copied from the locals; most are the
			// fixed defaults set at the start.
			transactionRF.StatutStockOrigine = StatutStockOrigine;
			transactionRF.StatutStockDestination = StatutStockDestination;
			transactionRF.Transfert1VersN = Transfert1VersN;
			transactionRF.UnToutPreparateur = UnToutPreparateur;
			transactionRF.AvecSansPreparateur = AvecSansPreparateur;
			transactionRF.StatutBlocageQuantiteSuperieure = StatutBlocageQuantiteSuperieure;
			transactionRF.EditionAutoSSCC = EditionAutoSSCC;
			transactionRF.CreationSSCCDeconditionnement = CreationSSCCDeconditionnement;
			transactionRF.MultiSSCC = MultiSSCC;
			transactionRF.CodeMouvement = CodeMouvement;
			transactionRF.AutorisationChangementUnit = AutorisationChangementUnit;
			transactionRF.ParametrageEnTeteDetail = _ParametrageEnTeteDetail;
			transactionRF.ParametrageDetail = _ParametrageDetail;
			transactionRF.MessageRetour = MessageRetour;
            return transactionRF;
        }

        /// <summary>
        /// Calls XDETLISTE for the list's code and site, builds one row per table line whose XLVLIN
        /// is not "0", and writes the line counts back onto pListeADeplacer. Norme128, the code
        /// (XTF) and the detail flag (XPARAMDET) come from the response; the other settings are
        /// fixed defaults.
        /// </summary>
        protected virtual ListToMoveTransaction DoGetListToMoveLinesTransaction(ListToMove pListeADeplacer)
		{
            List<ListToMoveLine> lignesListeADeplacer = new List<ListToMoveLine>();
			SubProgSimpleParams subProgSimpleParams = new SubProgSimpleParams();
			// pListeADeplacer and its Site must be non-null; the site sent is the list's own, not
			// the current user's.
			subProgSimpleParams.Set("XCODLIS", pListeADeplacer.Code);
            subProgSimpleParams.Set("XSITE", pListeADeplacer.Site.Code);
            // Reads NavigationManager.CurrentOption.Code, so a current option must be set.
            subProgSimpleParams.Set("XOPTION", NavigationManager.CurrentOption.Code);

            WebService wsAPPA = new WebService("XDETLISTE", subProgSimpleParams);
            VerticalApp.WebServiceServerManager.Execute(wsAPPA);

            List<ElementTransactionRF> LinesTransaction = new List<ElementTransactionRF>();

			// Same two fixed leading labels and widths as the selection transaction.
			List<string> libelles = new List<string>() { "P", "E" };
			List<int> largeursColonne = new List<int>() { 5, 5 };

			// Unlike the selection transaction, Norme128 is taken from XTF128 instead of being
			// fixed to false.
			bool Norme128 = wsAPPA.GetBoolean("XTF128");

			string CodeListe = "";
			string Libelle = "";
			TransactionRfBase.TypesOperation TypeOperation = TransactionRfBase.TypesOperation.MiseADisposition;
			TransactionRfBase.OriginesScan OriginesScan = TransactionRfBase.OriginesScan.SSCC;
			string StatutStockOrigine = "";
			string StatutStockDestination = "";
			bool Transfert1VersN = false;
			bool UnToutPreparateur = false;
			bool AvecSansPreparateur = false;
			OptionRF.StatutBlocage StatutBlocageQuantiteSuperieure = OptionRF.StatutBlocage.Blocage;
			TransactionRfBase.MouvementValidationTypes ValidationMouvement = TransactionRfBase.MouvementValidationTypes.Scan;
			TransactionRfBase.ParamImpressionSSCC ParamImpressionSSCC = TransactionRfBase.ParamImpressionSSCC.Aucune;
			bool EditionAutoSSCC = false;
			bool CreationSSCCDeconditionnement = false;
			bool MultiSSCC = false;
			string CodeMouvement = "";
			bool AutorisationChangementUnit = false;
			// _ParametrageDetail becomes true for any XPARAMDET value other than "0", while
			// _ParametrageEnTeteDetail stays false here.
			bool _ParametrageEnTeteDetail = false;
			bool _ParametrageDetail = false;

			// Récupération du type de fonction
			CodeListe = wsAPPA.GetField("XTF");
			// Verifier si il faut ouvrir le mode de saisie en correction
			_ParametrageDetail = (wsAPPA.GetField("XPARAMDET") != "0");

			// Message de retour de la liste
			string MessageRetour = wsAPPA.MessageRetour;

			// Counts only rows that are added, starting at 1.
			int LineNumber = 0;

            X3Table table = wsAPPA.GetTable();

            if (table != null)
			{
				// Création de l'emplacement en cours
				 Location emplacementListe = LocationFactory.New(wsAPPA.GetField("XLOCOH"));

                // Lines whose XLVLIN is exactly "0" produce no row but still add a label and width
                // below.
                foreach (X3TableLine line in table.Lines)
                {
                    // on ne fait rien du n° de ligne des transactions car on veut les numéroter dans l'ordre où elles sont chargées de la procédure stockée. 
                    // on utilise donc un compteur propre à la transaction
                    if (line.Get("XLVLIN") != "0")
                    {
                        // Declared before the try; since the catch always throws, they are
                        // definitely assigned when ListToMoveLineFactory.New is reached.
                        int LINE;
                        Item article;
                        decimal quantite;
                        int _priorityScan;
                        decimal qtyTraitee;
                        int status;
                        Batch lot;

                        Location emplacement;
                        Unit unite;
                        string Colonne1;
                        string Colonne2;
                        string Colonne3;
                        string Colonne4;
                        string Colonne5;
                        string Colonne6;
                        string Colonne7;
                        string Colonne8;
                        string Colonne9;
                        string Colonne10;
                        Pallet palette;

                        
                        // Order matters: the article is read before the lot because
                        // BatchFactory.New takes it, and the unit combines XUNICON with XCOEFF. A
                        // FormatException from any read is rethrown with the service name, the
                        // parameters and the raw result.
                        try
                        {
                            // Récupération numéro de ligne liste à déplacer
                            LINE = line.GetInt32("XLVLIN");
                            // Récupération emplacement ligne
                            emplacement = LocationFactory.New(line.Get("XLISTLOC"));
                            // Récupération article ligne
                            article = ItemFactory.New(line.Get("XITMREF"));
                            // Récupération quantité prévue ligne
                            quantite = line.GetDecimal("XQTYPREV");
                            // Récupération unité prévue ligne
                            unite = UnitFactory.Get(line.Get("XUNICON"), line.GetDecimal("XCOEFF"));
                            // Récupération niveau priorité traitement ligne 
                            _priorityScan = line.GetInt32("XPTY");
                            // Récupération quantité traitée ligne
                            qtyTraitee = line.GetDecimal("XQTYTRT");
                            // Récupération état ligne liste à déplacer
                            status = line.GetInt32("XETAT");
                            // Récupération lot ligne
                            lot = BatchFactory.New(line.Get("XLOT"), article);
                            // Récupération palette ligne
                            palette = PalletFactory.New(line.Get("XSSCC"),pListeADeplacer.Site);

                        }
                        catch (FormatException e)
                        {
                            throw new FormatWebServiceException("XDETLISTE", subProgSimpleParams, wsAPPA.Result,
                                    new string[] { "XLOCOH", "XLVLIN", "XLISTLOC", "XITMREF", "XQTYPREV", "XUNICON" }, e);
                        }
                        // Récupération des valeurs de colonne dans les données et formatage si besoin des nombres
                        if (CultureInfo.CurrentCulture.Name.Substring(0, 2) == "fr")
                        {
                            // Same dot-to-comma rewriting as in the selection transaction, e.g.
                            // "3.75" becomes "3,75".
                            Colonne1 = line.Get("XCOLONNE1").Replace(".", ",");
                            Colonne2 = line.Get("XCOLONNE2").Replace(".", ",");
                            Colonne3 = line.Get("XCOLONNE3").Replace(".", ",");
                            Colonne4 = line.Get("XCOLONNE4").Replace(".", ",");
                            Colonne5 = line.Get("XCOLONNE5").Replace(".", ",");
                            Colonne6 = line.Get("XCOLONNE6").Replace(".", ",");
                            Colonne7 = line.Get("XCOLONNE7").Replace(".", ",");
                            Colonne8 = line.Get("XCOLONNE8").Replace(".", ",");
                            Colonne9 = line.Get("XCOLONNE9").Replace(".", ",");
                            Colonne10 = line.Get("XCOLONNE10").Replace(".", ",");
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
                            Colonne9 = line.Get("XCOLONNE9");
                            Colonne10 = line.Get("XCOLONNE10");
                        }

                        // Each line refers back to pListeADeplacer and receives the header
                        // location emplacementListe alongside its own location.
                        ListToMoveLine ligneListeADeplacer = ListToMoveLineFactory.New(pListeADeplacer, LINE, emplacement, article, quantite, unite, emplacementListe, _priorityScan, qtyTraitee, status, lot, palette);
                        ElementTransactionRF elementTransaction = new ElementTransactionRF(Colonne1, Colonne2, Colonne3, Colonne4, Colonne5, Colonne6, Colonne7, Colonne8, Colonne9, Colonne10, ligneListeADeplacer);
                        // Numbered in load order from 1, independent of the XLVLIN value read into
                        // LINE.
                        elementTransaction.LineNumber = ++LineNumber;
                        LinesTransaction.Add(elementTransaction);
                    }

                    // Récupération des libellés et largeurs de colonne
                    string LibelleColonne = line.Get("XLIBELLES");
                    // Read for every table line, including those with XLVLIN "0".
                    int LargeurColonne = line.GetInt32("XLARGEURS");
                    libelles.Add(LibelleColonne);
                    largeursColonne.Add(LargeurColonne);
                }
			}

			// Runs after all rows are built and writes into the caller's ListToMove; if XLINTER
			// fails to convert, NombreLignes has already been updated.
			try
			{
				// Récupération nombre de lignes liste à déplacer
				pListeADeplacer.NombreLignes = wsAPPA.GetInt32("XNBLIGN");
				// Récupération nombre de lignes comptées liste à déplacer
				pListeADeplacer.NombreLignesComptees = wsAPPA.GetInt32("XLINTER");
			}
			catch (FormatException e)
			{
				throw new FormatWebServiceException("XDETLISTE", subProgSimpleParams, wsAPPA.Result,
						new string[] { "XNBLIGS", "XLINTER" }, e);
			}

            List<string> HeaderFields = new List<string>();

			// As in the selection transaction, creation goes through the current factory with the
			// List table type.
			ListToMoveTransaction transactionRF = ListToMoveTransactionFactory.New(CodeListe, Libelle, NavigationManager.CurrentOption, TypeOperation, OriginesScan, Norme128, libelles, largeursColonne, ValidationMouvement, ParamImpressionSSCC, HeaderFields, LinesTransaction, TransactionRfBase.TableTypes.List);
			transactionRF.StatutStockOrigine = StatutStockOrigine;
			transactionRF.StatutStockDestination = StatutStockDestination;
			transactionRF.Transfert1VersN = Transfert1VersN;
			transactionRF.UnToutPreparateur = UnToutPreparateur;
			transactionRF.AvecSansPreparateur = AvecSansPreparateur;
			transactionRF.StatutBlocageQuantiteSuperieure = StatutBlocageQuantiteSuperieure;
			transactionRF.EditionAutoSSCC = EditionAutoSSCC;
			transactionRF.CreationSSCCDeconditionnement = CreationSSCCDeconditionnement;
			transactionRF.MultiSSCC = MultiSSCC;
			transactionRF.CodeMouvement = CodeMouvement;
			transactionRF.AutorisationChangementUnit = AutorisationChangementUnit;
			transactionRF.ParametrageEnTeteDetail = _ParametrageEnTeteDetail;
			transactionRF.ParametrageDetail = _ParametrageDetail;
			transactionRF.MessageRetour = MessageRetour;
            return transactionRF;
        }
    }
}

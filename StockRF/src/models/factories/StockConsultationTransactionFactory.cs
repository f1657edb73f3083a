using System;
using System.Collections.Generic;

using StockRF.models;
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stockrf.webservices.exceptions;
using com.jallarel.dotnet.stocksrf.conversion;
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.models.factories;
using com.jallarel.dotnet.stocksrf.models.interfaces;
using com.jallarel.dotnet.stocksrf.services;

namespace com.jallarel.dotnet.stocksrf.models.factories
{
	/// <summary>
	/// Factory chargé de la création des instances de type StockConsultationTransaction.
	/// </summary>
	public class StockConsultationTransactionFactory
	{
		#region [ Static ]
    	
    	/// <summary>
    	/// Fabrique courante des instances de type StockConsultationTransaction.
    	/// </summary>
    	private static StockConsultationTransactionFactory m_CurrentFactory = new StockConsultationTransactionFactory();
    	
		/// <summary>
        /// Changement d'implémentation de la factory.
		/// </summary>
		/// <param name="pNewFactory">La nouvelle implémentation utilisée par la fabrique.</param>
		/// <exception cref="ArgumentNullException">Exception levée si le paramètre pNewFactory est à null.</exception>
    	public static void ChangeImplementation(StockConsultationTransactionFactory pNewFactory)
    	{
    		// A null factory is rejected so the static entry points never hit a null
    		// implementation; the old one stays active on failure.
    		if(pNewFactory != null)
    		{
    			m_CurrentFactory = pNewFactory;
    		}
    		else
    		{
    			throw new ArgumentNullException();
    		}
    	}
    	
        /// <summary>
        /// Création d'une instance de type StockConsultationTransaction à partir de ses données.
        /// </summary>
        /// <param name="code">Le code de l'instance de type StockConsultationTransaction à charger.</param>
        /// <param name="libelle">Le libellé de l'instance de type StockConsultationTransaction à charger.</param>
        /// <param name="option">L'option courante de l'instance de type StockConsultationTransaction à charger.</param>
        /// <param name="typeOperation">Le type d'opération de l'instance de type StockConsultationTransaction à charger.</param>
        /// <param name="origineScan">L'origine des scans de l'instance de type StockConsultationTransaction à charger.</param>
        /// <param name="norme128">Norme 128 ?</param>
        /// <param name="libelles">La liste des libellés des colonnes à créer.</param>
        /// <param name="largeursColonne">La liste des largeurs des colonnes à créer.</param>
        /// <param name="validationMouvement">Le mode de validation des mouvements.</param>
        /// <param name="impressionSSCC">Le mode d'impression des SSCC.</param>
        /// <param name="headerFields">La liste des header fields de l'instance de type StockConsultationTransaction à charger.</param>
        /// <param name="linesTransaction">La liste des lignes contenues dans l'instance de type StockConsultationTransaction à charger.</param>
        /// <param name="tableType">Le type de table de l'instance de type StockConsultationTransaction à charger.</param>
        /// <returns>Renvoie une nouvelle instance de type StockConsultationTransaction (héritant de MouvementBase).</returns>
        public static StockConsultationTransaction New(string code, string libelle, OptionRF option, TransactionRfBase.TypesOperation typeOperation,
			TransactionRfBase.OriginesScan origineScan, bool norme128, List<string> libelles, List<int> largeursColonne, 
			TransactionRfBase.MouvementValidationTypes validationMouvement, TransactionRfBase.ParamImpressionSSCC impressionSSCC,
			List<string> headerFields, List<ElementTransactionRF> linesTransaction, TransactionRfBase.TableTypes tableType)
        {
        	return m_CurrentFactory.CreateNew(code, libelle, option, typeOperation, origineScan, norme128, libelles,
			                                  largeursColonne, validationMouvement, impressionSSCC, headerFields, linesTransaction,
			                                  tableType);
        }
		
        /// <summary>
        /// Charge une transaction de consultation en utilisant les deux scans fournis (notice ou emplacement)
        /// </summary>
        /// <param name="scan">Scan de notice ou emplacement</param>
        /// <param name="scan2">Scan de notice ou emplacement</param>
        /// <returns>Renvoie une instance de type StockConsultationTransaction.</returns>
		public static StockConsultationTransaction GetStockConsultationTransaction(string scan, string scan2)
		{
        	// Both scans are sent to the server as a single concatenated value, so their order
        	// matters to the result.
        	return m_CurrentFactory.DoGetStockConsultationTransaction(scan, scan2);
		}

        /// <summary>
        /// Renvoie une transaction de consultation d'une instance de type IStockConsultable.
        /// </summary>
        /// <returns>Renvoie une instance de type StockConsultationTransaction.</returns>
		public static StockConsultationTransaction GetStockConsultationTransactionFromDocument(IStockConsultable origineDocument)
		{
			return m_CurrentFactory.DoGetStockConsultationTransactionFromDocument(origineDocument);
		}

		#endregion

        /// <summary>
        /// Création d'une instance de type StockConsultationTransaction à partir de ses données.
        /// </summary>
        /// <param name="code">Le code de l'instance de type StockConsultationTransaction à charger.</param>
        /// <param name="libelle">Le libellé de l'instance de type StockConsultationTransaction à charger.</param>
        /// <param name="option">L'option courante de l'instance de type StockConsultationTransaction à charger.</param>
        /// <param name="typeOperation">Le type d'opération de l'instance de type StockConsultationTransaction à charger.</param>
        /// <param name="origineScan">L'origine des scans de l'instance de type StockConsultationTransaction à charger.</param>
        /// <param name="norme128">Norme 128 ?</param>
        /// <param name="libelles">La liste des libellés des colonnes à créer.</param>
        /// <param name="largeursColonne">La liste des largeurs des colonnes à créer.</param>
        /// <param name="validationMouvement">Le mode de validation des mouvements.</param>
        /// <param name="impressionSSCC">Le mode d'impression des SSCC.</param>
        /// <param name="headerFields">La liste des header fields de l'instance de type StockConsultationTransaction à charger.</param>
        /// <param name="linesTransaction">La liste des lignes contenues dans l'instance de type StockConsultationTransaction à charger.</param>
        /// <param name="tableType">Le type de table de l'instance de type StockConsultationTransaction à charger.</param>
        /// <returns>Renvoie une nouvelle instance de type StockConsultationTransaction.</returns>
		protected virtual StockConsultationTransaction CreateNew(string code, string libelle, OptionRF option, TransactionRfBase.TypesOperation typeOperation,
			TransactionRfBase.OriginesScan origineScan, bool norme128, List<string> libelles, List<int> largeursColonne,
			TransactionRfBase.MouvementValidationTypes validationMouvement, TransactionRfBase.ParamImpressionSSCC impressionSSCC,
			List<string> headerFields, List<ElementTransactionRF> linesTransaction, TransactionRfBase.TableTypes tableType)
		{
			return new StockConsultationTransaction(code, libelle, option, typeOperation, origineScan, norme128, libelles,
                                                    largeursColonne, validationMouvement, impressionSSCC, headerFields, linesTransaction,
                                                    tableType);
		}

        /// <summary>
        /// Charge une transaction de consultation en utilisant les deux scans fournis (notice ou emplacement)
        /// </summary>
        /// <param name="scan">Scan de notice ou emplacement</param>
        /// <param name="scan2">Scan de notice ou emplacement</param>
        /// <returns>Renvoie une instance de type StockConsultationTransaction.</returns>
		protected virtual StockConsultationTransaction DoGetStockConsultationTransaction(string scan, string scan2)
		{
        	SubProgSimpleParams lParams = new SubProgSimpleParams();
			// The two scans are merged by DoubleScanService before being passed as one XSCAN
			// parameter.
			lParams.Set("XSCAN", DoubleScanService.GetScanConcatenated(scan, scan2));
			lParams.Set("XSITE", User.Current.Site.Code);
			lParams.Set("XROLE", NavigationManager.CurrentRoleCode);
			lParams.Set("XOPTION", NavigationManager.CurrentOptionCode);
			// The session, context, inventory and preparation parameters are sent empty or as zero
			// because a plain consultation has none of them.
			lParams.Set("XNUMSES", string.Empty);
			lParams.Set("XCONTEX", "0");
			lParams.Set("XNUMLIGNE", "0");
			lParams.Set("XTYPINVEN", "0");
			lParams.Set("XNBCOMPT", "0");
			lParams.Set("XPRHNUM", string.Empty);
			
			WebService lTransactionWebService = new WebService("XTRANSACRF", lParams);
			VerticalApp.WebServiceServerManager.Execute(lTransactionWebService);
			
			string code, lCodeTransaction, lLibelleTransaction;
			TransactionRfBase.OriginesScan lTransactionOrigine;
			TransactionRfBase.TypesOperation lTransactionOperation;
			bool lTransactionNorme128;
			TransactionRfBase.MouvementValidationTypes lTransactionModeValidation;
			string lTransactionCustomMessage1, lTransactionCustomMessage2, lEtatDebutSscc;
			TransactionRfBase.ParamImpressionSSCC lParamImpressionDebutFinSSCC;
			string lEtatSsccConditionnement;
			
            try 
            {
            	// Many of the fields below are read and their value dropped; the reads still throw
            	// FormatException on a malformed value, which is turned into
            	// FormatWebServiceException.
            	code = lTransactionWebService.MessageRetour;
                lCodeTransaction = lTransactionWebService.GetField("XTF");
                lLibelleTransaction = lTransactionWebService.GetField("XTFLIB");
                lTransactionOrigine = TransactionRfBase.GetOriginFromInt(lTransactionWebService.GetInt32("XTFORI"));
                lTransactionOperation = TransactionRfBase.GetTypesOperationFromInt(lTransactionWebService.GetInt32("XTFOPE"));
                lTransactionNorme128 = lTransactionWebService.GetBoolean("XTF128");
                lTransactionWebService.GetField("XTFSTAORI");
                lTransactionWebService.GetField("XTFSTADES");
                lTransactionWebService.GetInt32("XTFMOD");
                lTransactionWebService.GetInt32("XTFIDT");
                lTransactionModeValidation = TransactionRfBase.GetMouvementValidationTypeFromInt(lTransactionWebService.GetInt32("XTFVAL"));
                lTransactionWebService.GetBoolean("XTFEDTAUT");
                lTransactionWebService.GetBoolean("XTFDCDAUT");
                lTransactionWebService.GetBoolean("XTFTRFGLB");
                lTransactionWebService.GetBoolean("XTFTRF1VN");
                lTransactionWebService.GetBoolean("XTFMULSSCC");
                lTransactionWebService.GetField("TRSCOD");
                lTransactionWebService.GetField("PRECOD");
                lTransactionWebService.GetBoolean("XTFCHGUNIT");
                lTransactionCustomMessage1 = lTransactionWebService.GetField("XLIB1");
                lTransactionCustomMessage2 = lTransactionWebService.GetField("XLIB2");
                lTransactionWebService.GetInt32("XTFNBCPT");
                lTransactionWebService.GetInt32("XTFNBRCP");
                lTransactionWebService.GetInt32("XTFADDLIN");
                // The default status is built and discarded, so only its creation takes place.
                StockStatusFactory.New(lTransactionWebService.GetField("XTFSTADFT"), string.Empty);
                lEtatDebutSscc = lTransactionWebService.GetField("XTFDEBRPT");
                lParamImpressionDebutFinSSCC = TransactionRfBase.GetParamImpressionSSCCFromInt(lTransactionWebService.GetInt32("XIMPDEBFIN"));
                lTransactionWebService.GetBoolean("XTFPKD");
                lTransactionWebService.GetField("XTFFCTSSC");
                lTransactionWebService.GetBoolean("XTFCTLSSC");
                lTransactionWebService.GetBoolean("XTFCTLGLB");
                lTransactionWebService.GetInt32("XTFMODPAL");
                lEtatSsccConditionnement = lTransactionWebService.GetField("XTFRPTSSC");
                lTransactionWebService.GetInt32("XTFDCDMOD");
                lTransactionWebService.GetField("XTFMODSAI");
                lTransactionWebService.GetInt32("XTYPQTY");
                lTransactionWebService.GetDecimal("XINIQTY");
                lTransactionWebService.GetInt32("XPRHLIN");
                lTransactionWebService.GetInt32("XNBLIGINV");
                lTransactionWebService.GetInt32("XNBLIGCPT");
                lTransactionWebService.GetField("XTFFCYD");
                lTransactionWebService.GetBoolean("XTFAUTPTH");
            }
            catch(FormatException e)
            {
                // Any format error in the header, whatever field raised it, is reported against
                // XTFORI and XTF128.
                throw new FormatWebServiceException("XTRANSACRF", new string[] {"XTFORI", "XTF128"}, e);
            }
                
            List<string> listLibelles = new List<string>();
            List<int> listLargeurs = new List<int>();
            List<ElementTransactionRF> listElements = new List<ElementTransactionRF>();
            
            // Line numbers start at 1 and count only rows that became stock elements, not every
            // row of the table.
            int lineNumber = 0;
            
            X3Table table = lTransactionWebService.GetTable();
            
            if(table != null)
            {
            	foreach(X3TableLine item in table.Lines)
            	{
            		string lLibelles, lColonne1, lColonne2, lColonne3, lColonne4, lColonne5, lColonne6, lColonne7, lColonne8;
            		int lLargeurs;

            		// A row is read as stock when it has a stock code other than "0" or an item
            		// reference; other rows only contribute a column label and width.
            		if(item.Get("XSTOCOU") != "0" || item.Get("XITMREF") != "")
            		{
            			long lStockLineCode;
            			Pallet pallet;
            			Location origineLoc;
            			StockStatus lStockStatus;
            			decimal quantiteUS, quantiteUC, quantiteAllouee, quantiteDisponible, quantiteSSCC, coeffUsCond;
            			Unit unitUS, unitPC;
            			Item articleStock;
            			Batch lot;
            			string refNumeroSerie, refUniqueID, refVRAC_SRF;
            			int numeroLigneInventaire;
            			
            	        try
            	        { 
							// Every parse in this block is inside the try, so one malformed value
							// in any row aborts the whole consultation.
							lStockLineCode = item.GetInt64("XSTOCOU");
							
							#region StockLine
							pallet = PalletFactory.New(item.Get("XPALNUM"), User.Current.Site);
							origineLoc = LocationFactory.New(item.Get("XLOC"));
							lStockStatus = StockStatusFactory.New(item.Get("XSTA"), string.Empty);
							quantiteUS = item.GetDecimal("XQTYUS");
							quantiteUC = item.GetDecimal("XQTYUC");
							quantiteAllouee = item.GetDecimal("XQTYALL");
							quantiteDisponible = item.GetDecimal("XQTYDISPO");
							quantiteSSCC = item.GetDecimal("XQTYSSCC");
							coeffUsCond = item.GetDecimal("XCOEFF");
							unitUS = UnitFactory.Get(item.Get("XSTU"));
							// The packing unit carries the conversion coefficient to the stock
							// unit, so it must be read after XCOEFF.
							unitPC = UnitFactory.Get(item.Get("XPCU"), coeffUsCond);
							bool gestionSSCC = item.GetBoolean("XITMSSCC");

							articleStock = ItemFactory.New(item.Get("XITMREF"), item.Get("XITMDES"), unitPC, gestionSSCC);
							// The stock unit is set after creation because ItemFactory.New only
							// takes the packing unit.
							articleStock.UniteStock = unitUS;
							
							lot = BatchFactory.New(item.Get("XLOT"), item.Get("XSLOT"), DateConvert.StringToDate(item.Get("XSHLDAT")), articleStock);
							refNumeroSerie = item.Get("XSERNUM");
							refUniqueID = item.Get("XCTRNUM");
							refVRAC_SRF = item.Get("XREFSRF");
							numeroLigneInventaire = item.GetInt32("XITMNUM");
							LocationFactory.New(item.Get("XLOCPRO"));
							item.GetBoolean("XEXCLU");
							#endregion

							// Adaptation du décimal dépendamment de la langue et synchronisation avec la requête du web service
							if(System.Globalization.CultureInfo.CurrentCulture.Name.Substring(0, 2) == "fr")
							{
								lColonne1 = item.Get("XCOLONNE1").Replace(".", ",");
								lColonne2 = item.Get("XCOLONNE2").Replace(".", ",");
								lColonne3 = item.Get("XCOLONNE3").Replace(".", ",");
								lColonne4 = item.Get("XCOLONNE4").Replace(".", ",");
								lColonne5 = item.Get("XCOLONNE5").Replace(".", ",");
								lColonne6 = item.Get("XCOLONNE6").Replace(".", ",");
								lColonne7 = item.Get("XCOLONNE7").Replace(".", ",");
								lColonne8 = item.Get("XCOLONNE8").Replace(".", ",");
							}
							else
							{
								lColonne1 = item.Get("XCOLONNE1");
								lColonne2 = item.Get("XCOLONNE2");
								lColonne3 = item.Get("XCOLONNE3");
								lColonne4 = item.Get("XCOLONNE4");
								lColonne5 = item.Get("XCOLONNE5");
								lColonne6 = item.Get("XCOLONNE6");
								lColonne7 = item.Get("XCOLONNE7");
								lColonne8 = item.Get("XCOLONNE8");
							}
            		    }
            	        catch(FormatException e)
            	        {
            	        	// Row format errors are reported against the quantity and code fields,
            	        	// whichever field actually failed.
            	        	throw new FormatWebServiceException("XTRANSACRF", new string[] {"XSTOCOU", "XCOEFF", "XQTYUS", "XQTYUC", "XQTYALL"}, e);
            	        }
            	        
            	        // Elements are only kept when the stock code is non-zero or an item was
            	        // built, which filters rows whose reference came back empty.
            	        if(lStockLineCode != 0L || articleStock != null)
            	        {
				            StockLine stock = StockLineFactory.New(User.Current.Site, lStockLineCode, articleStock, lot, refNumeroSerie, pallet, refUniqueID, refVRAC_SRF, lStockStatus, origineLoc, 
				                                                   unitPC, coeffUsCond, quantiteUC, quantiteUS, quantiteAllouee);
				            stock.QuantiteDisponible = quantiteDisponible;
				            stock.QuantiteSSCC = quantiteSSCC;
				            stock.NumeroLigneInventaire = numeroLigneInventaire;
							
							ElementTransactionRF element = new ElementTransactionRF(lColonne1, lColonne2, lColonne3, lColonne4, lColonne5, lColonne6, lColonne7, lColonne8, stock);
							// The pre-increment gives the first element number 1.
							element.LineNumber = ++lineNumber;
							
                        	listElements.Add(element);
            	        }
            		}
            		
					// Labels and widths are taken from every row, stock or not, so the column
					// lists stay the same length as the table.
					lLibelles = item.Get("XLIBELLES");
            		lLargeurs = item.GetInt32("XLARGEURS");
            		
                    listLibelles.Add(lLibelles);
                    listLargeurs.Add(lLargeurs);
				}
            }
    	        
			// The header shows exactly two entries, the two custom messages, even when they are
			// empty.
			List<string> headerFields = new List<string>() {lTransactionCustomMessage1, lTransactionCustomMessage2};
			
			StockConsultationTransaction result = New(lCodeTransaction, lLibelleTransaction, NavigationManager.CurrentOption, lTransactionOperation,
			                                          lTransactionOrigine, lTransactionNorme128, listLibelles, listLargeurs, lTransactionModeValidation, lParamImpressionDebutFinSSCC,
			                                          headerFields, listElements, TransactionRfBase.TableTypes.Parameters);
            
            // These two states are not constructor arguments, so they are set on the result
            // afterwards.
            result.EtatDebutSscc = lEtatDebutSscc;
            result.EtatSsccConditionnement = lEtatSsccConditionnement;
            
            result.MessageRetour = code;
            return result;
		}

        /// <summary>
        /// Renvoie une transaction de consultation d'une instance de type IStockConsultable.
        /// </summary>
        /// <returns>Renvoie une instance de type StockConsultationTransaction.</returns>
		protected virtual StockConsultationTransaction DoGetStockConsultationTransactionFromDocument(IStockConsultable origineDocument)
		{
			// Document consultation always uses the visualisation service; overriding this method
			// is the place to send it elsewhere.
			return DoGetStockConsultationTransactionVisualization(origineDocument);
		}

        /// <summary>
        /// Charge une transaction de de consultation d'une instance de type IStockConsultable
        /// </summary>
        /// <param name="origineDocument">Une instance de type IStockConsultable.</param>
        /// <returns>Renvoie une instance de type StockConsultationTransaction.</returns>
		protected virtual StockConsultationTransaction DoGetStockConsultationTransactionVisualization(IStockConsultable origineDocument)
		{ 
			SubProgSimpleParams lParams = new SubProgSimpleParams();
			// Item, document code and line are read from the document without a null check, so the
			// document and its item must be set.
			lParams.Set("XITMREF", origineDocument.Item.Code);
			lParams.Set("XSITE", User.Current.Site.Code);
			lParams.Set("XROLE", NavigationManager.CurrentRole.Code);
			lParams.Set("XOPTION", NavigationManager.CurrentOption.Code);
			lParams.Set("XPRHNUM", origineDocument.DocumentCode);
			lParams.Set("XPRELIN", origineDocument.DocumentLine);
			
			WebService lTransactionWebService = new WebService("XVISUSTK", lParams);
			VerticalApp.WebServiceServerManager.Execute(lTransactionWebService);
			
        	string code = lTransactionWebService.MessageRetour;
            string lCodeTransaction = lTransactionWebService.GetField("XTF");
            string lLibelleTransaction = lTransactionWebService.GetField("XTFLIB");
            
            List<string> listLibelles = new List<string>();
            List<int> listLargeurs = new List<int>();
            List<ElementTransactionRF> listElements = new List<ElementTransactionRF>();
            
            int lineNumber = 0;
            
            X3Table table = lTransactionWebService.GetTable();
            if(table != null)
            {
            	foreach(X3TableLine item in table.Lines)
            	{
            		string lLibelles, lColonne1, lColonne2, lColonne3, lColonne4, lColonne5, lColonne6, lColonne7, lColonne8, lColonne9, lColonne10;
            		int lLargeurs;

            		// Here only the stock code decides whether a row is stock; an item reference
            		// alone is not enough, unlike the scan-based load.
            		if(item.Get("XSTOCOU") != "0")
            		{
						
						// Parsing is outside any try, so a FormatException from a row reaches the
						// caller as is rather than wrapped.
						long lStockLineCode = item.GetInt64("XSTOCOU");
						
						#region StockLine
						Pallet pallet = PalletFactory.New(item.Get("XPALNUM"), User.Current.Site);
						Location loc = LocationFactory.New(item.Get("XLOC"));
						decimal quantiteUC = item.GetDecimal("XQTYUC");
						decimal coeffUsCond = item.GetDecimal("XCOEFF");
						Unit unitPC = UnitFactory.Get(item.Get("XPCU"), coeffUsCond);
						Batch lot = BatchFactory.New(item.Get("XLOT"), origineDocument.Item);
		
						// Adaptation du décimal dépendamment de la langue et synchronisation avec la requête du web service
						if(System.Globalization.CultureInfo.CurrentCulture.Name.Substring(0, 2) == "fr")
						{
							lColonne1 = item.Get("XCOLONNE1").Replace(".", ",");
							lColonne2 = item.Get("XCOLONNE2").Replace(".", ",");
							lColonne3 = item.Get("XCOLONNE3").Replace(".", ",");
							lColonne4 = item.Get("XCOLONNE4").Replace(".", ",");
							lColonne5 = item.Get("XCOLONNE5").Replace(".", ",");
							lColonne6 = item.Get("XCOLONNE6").Replace(".", ",");
							lColonne7 = item.Get("XCOLONNE7").Replace(".", ",");
							lColonne8 = item.Get("XCOLONNE8").Replace(".", ",");
							lColonne9 = item.Get("XCOLONNE9").Replace(".", ",");
							lColonne10 = item.Get("XCOLONNE10").Replace(".", ",");
						}
						else
						{
							lColonne1 = item.Get("XCOLONNE1");
							lColonne2 = item.Get("XCOLONNE2");
							lColonne3 = item.Get("XCOLONNE3");
							lColonne4 = item.Get("XCOLONNE4");
							lColonne5 = item.Get("XCOLONNE5");
							lColonne6 = item.Get("XCOLONNE6");
							lColonne7 = item.Get("XCOLONNE7");
							lColonne8 = item.Get("XCOLONNE8");
							lColonne9 = item.Get("XCOLONNE9");
							lColonne10 = item.Get("XCOLONNE10");
						}
						

						
			            // The line uses the document item, no status, coefficient 1 and zero stock
			            // and allocated quantities; only the packing quantity comes from the
			            // service.
			            StockLine stock = StockLineFactory.New(User.Current.Site, lStockLineCode, origineDocument.Item, lot, string.Empty, pallet, string.Empty, string.Empty, null, loc, 
			                                                   unitPC,
			                                                   1, quantiteUC, 0, 0);
						#endregion
						
						ElementTransactionRF element = new ElementTransactionRF(lColonne1, lColonne2, lColonne3, lColonne4, lColonne5, lColonne6, 
						                                                        lColonne7, lColonne8, lColonne9, lColonne10, stock);
						element.LineNumber = ++lineNumber;
						
                    	listElements.Add(element);
            		}
            		
					lLibelles = item.Get("XLIBELLES");
            		lLargeurs = item.GetInt32("XLARGEURS");
                    listLibelles.Add(lLibelles);
					listLargeurs.Add(lLargeurs);
				}
            }
			
			List<string> headerFields = new List<string>();
			// This false value fills the norme128 argument of the transaction.
			bool automatiqueSaisieEmplacement = false;
			
			// Operation type, scan origin, validation and SSCC printing are fixed here instead of
			// read from the service.
			StockConsultationTransaction result = New(lCodeTransaction, lLibelleTransaction, NavigationManager.CurrentOption, TransactionRfBase.TypesOperation.NonSignificative,
			                                          TransactionRfBase.OriginesScan.SSCC, automatiqueSaisieEmplacement, listLibelles, listLargeurs,
			                                          TransactionRfBase.MouvementValidationTypes.Scan, TransactionRfBase.ParamImpressionSSCC.Aucune,
			                                          headerFields, listElements, TransactionRfBase.TableTypes.Stock);
			                                          
			result.MessageRetour = code;
            return result;
		}
	}
}

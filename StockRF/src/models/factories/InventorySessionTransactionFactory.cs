/*
 * Builds inventory-session transactions from three back-end sub-program calls: a scan looked up
 * inside a session, the list of sessions, and the detail lines to recount for one session. Each
 * public static entry point forwards to the instance held in a shared static field, and
 * ChangeImplementation can replace that instance with a subclass that overrides the virtual
 * methods. Each Do... method first fills a parameter set from its arguments and from the current
 * user, role and option, and then runs the web service through the server manager. It then reads
 * the header fields and walks the returned table, building one ElementTransactionRF for each
 * qualifying row and one column label and width for every row. Results are built through the
 * static New, so a replacement factory's CreateNew also applies to them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stockrf.webservices.exceptions;
using com.jallarel.dotnet.stocksrf.conversion;
using com.jallarel.dotnet.stocksrf.services;
using StockRF.models;

namespace com.jallarel.dotnet.stocksrf.models.factories
{
	public class InventorySessionTransactionFactory
	{
		/// <summary>
		/// The one instance that every static entry point delegates to. It starts as the base
		/// factory and changes only through ChangeImplementation; because the field is static, a
		/// swap affects all later callers in the process.
		/// </summary>
		private static InventorySessionTransactionFactory m_CurrentFactory = new InventorySessionTransactionFactory();

		/// <summary>
		/// A null argument throws ArgumentNullException and leaves the current factory in place.
		/// </summary>
		public static void ChangeImplementation(InventorySessionTransactionFactory pNewFactory)
		{
			if (pNewFactory != null)
			{
				m_CurrentFactory = pNewFactory;
				return;
			}
			throw new ArgumentNullException();
		}

		/// <summary>
		/// Routes construction through the current factory's CreateNew, so a replacement factory
		/// can return its own InventorySessionTransaction. The Do... methods below also build their
		/// results here rather than calling the constructor directly.
		/// </summary>
		public static InventorySessionTransaction New(string code, string libelle, OptionRF option, TransactionRfBase.TypesOperation typeOperation, TransactionRfBase.OriginesScan origineScan, bool norme128, List<string> libelles, List<int> largeursColonne, TransactionRfBase.MouvementValidationTypes validationMouvement, TransactionRfBase.ParamImpressionSSCC impressionSSCC, List<string> headerFields, List<ElementTransactionRF> linesTransaction, TransactionRfBase.TableTypes tableType)
		{
			return m_CurrentFactory.CreateNew(code, libelle, option, typeOperation, origineScan, norme128, libelles, largeursColonne, validationMouvement, impressionSSCC, headerFields, linesTransaction, tableType);
		}

		public static InventorySessionTransaction GetInventorySessionTransaction(string scan, string scan2, InventorySession pSessionInventaire, int pNumLigne)
		{
			return m_CurrentFactory.DoGetInventorySessionTransaction(scan, scan2, pSessionInventaire, pNumLigne);
		}

		public static InventorySessionTransaction GetInventorySessionListTransaction()
		{
			return m_CurrentFactory.DoGetInventorySessionListTransaction();
		}

		public static InventorySessionTransaction GetInventorySessionRecountingTransaction(InventorySession pSessionInventaire)
		{
			return m_CurrentFactory.DoGetInventorySessionRecountingTransaction(pSessionInventaire);
		}

		/// <summary>
		/// Default construction passes every argument to the constructor unchanged.
		/// </summary>
		protected virtual InventorySessionTransaction CreateNew(string code, string libelle, OptionRF option, TransactionRfBase.TypesOperation typeOperation, TransactionRfBase.OriginesScan origineScan, bool norme128, List<string> libelles, List<int> largeursColonne, TransactionRfBase.MouvementValidationTypes validationMouvement, TransactionRfBase.ParamImpressionSSCC impressionSSCC, List<string> headerFields, List<ElementTransactionRF> linesTransaction, TransactionRfBase.TableTypes tableType)
		{
			return new InventorySessionTransaction(code, libelle, option, typeOperation, origineScan, norme128, libelles, largeursColonne, validationMouvement, impressionSSCC, headerFields, linesTransaction, tableType);
		}

		/// <summary>
		/// Sends XTRANSACRF for a scan inside the given session and line, then maps the reply into
		/// a transaction of table type Parameters with InventorySessionLines filled. A
		/// FormatException raised inside either try block is rethrown as FormatWebServiceException
		/// carrying the call name, the parameters sent and the raw result.
		/// </summary>
		public virtual InventorySessionTransaction DoGetInventorySessionTransaction(string scan, string scan2, InventorySession pSessionInventaire, int pNumLigne)
		{
			bool initialiserQuantite;
			SubProgSimpleParams subProgSimpleParams = new SubProgSimpleParams();
			// The two scan parts are sent as one value joined by DoubleScanService, so a second
			// scan travels in the same XSCAN field.
			subProgSimpleParams.Set("XSCAN", DoubleScanService.GetScanConcatenated(scan, scan2));
			subProgSimpleParams.Set("XSITE", User.Current.Site.Code);
			subProgSimpleParams.Set("XROLE", NavigationManager.CurrentRoleCode);
			subProgSimpleParams.Set("XOPTION", NavigationManager.CurrentOptionCode);
			subProgSimpleParams.Set("XNUMSES", pSessionInventaire.NumeroListe);
			// Context and inventory type are sent as the integer codes given by the
			// InventorySession helpers, not as their enum names.
			subProgSimpleParams.Set("XCONTEX", InventorySession.GetIntFromListContext(pSessionInventaire.Contexte).ToString());
			subProgSimpleParams.Set("XNUMLIGNE", pNumLigne.ToString());
			subProgSimpleParams.Set("XTYPINVEN", InventorySession.GetIntFromListInventoryType(pSessionInventaire.TypeInventaire));
			subProgSimpleParams.Set("XNBCOMPT", pSessionInventaire.NumeroComptage.ToString());
			subProgSimpleParams.Set("XPRHNUM", "");
			WebService webService = new WebService("XTRANSACRF", subProgSimpleParams);
			// Execute must run before any GetField, GetInt32 or GetTable call, because those read
			// the reply stored on this webService object.
			VerticalApp.WebServiceServerManager.Execute(webService);
			string codeTF;
			string libelleTF;
			TransactionRfBase.OriginesScan originFromInt;
			TransactionRfBase.TypesOperation typesOperationFromInt;
			bool norme128;
			TransactionRfBase.MouvementValidationTypes mouvementValidationTypeFromInt;
			string libelle1;
			string libelle2;
			bool ajoutLignePossible;
			string etatDebutSSCC;
			string messageRetour;
			TransactionRfBase.ParamImpressionSSCC paramImpressionSSCCFromInt;
			try
			{
				// The return message is kept and copied onto the result at the end.
				messageRetour = webService.MessageRetour;
				codeTF = webService.GetField("XTF");
				libelleTF = webService.GetField("XTFLIB");
				// The back end sends scan origin, operation type, validation mode and SSCC
				// printing as integers; the TransactionRfBase helpers map each integer to its
				// enum.
				originFromInt = TransactionRfBase.GetOriginFromInt(webService.GetInt32("XTFORI"));
				typesOperationFromInt = TransactionRfBase.GetTypesOperationFromInt(webService.GetInt32("XTFOPE"));
				norme128 = webService.GetBoolean("XTF128");
				webService.GetField("XTFSTAORI");
				webService.GetField("XTFSTADES");
				webService.GetInt32("XTFMOD");
				webService.GetInt32("XTFIDT");
				mouvementValidationTypeFromInt = TransactionRfBase.GetMouvementValidationTypeFromInt(webService.GetInt32("XTFVAL"));
				webService.GetBoolean("XTFEDTAUT");
				webService.GetBoolean("XTFDCDAUT");
				webService.GetBoolean("XTFTRFGLB");
				webService.GetBoolean("XTFTRF1VN");
				webService.GetBoolean("XTFMULSSCC");
				webService.GetField("TRSCOD");
				webService.GetField("PRECOD");
				webService.GetBoolean("XTFCHGUNIT");
				libelle1 = webService.GetField("XLIB1");
				libelle2 = webService.GetField("XLIB2");
				webService.GetInt32("XTFNBCPT");
				webService.GetInt32("XTFNBRCP");
				ajoutLignePossible = webService.GetBoolean("XTFADDLIN");
				StockStatusFactory.New(webService.GetField("XTFSTADFT"), "");
				etatDebutSSCC = webService.GetField("XTFDEBRPT");
				paramImpressionSSCCFromInt = TransactionRfBase.GetParamImpressionSSCCFromInt(webService.GetInt32("XIMPDEBFIN"));
				webService.GetBoolean("XTFPKD");
				webService.GetField("XTFFCTSSC");
				webService.GetBoolean("XTFCTLSSC");
				webService.GetBoolean("XTFCTLGLB");
				webService.GetInt32("XTFMODPAL");
				webService.GetField("XTFRPTSSC");
				webService.GetInt32("XTFDCDMOD");
				webService.GetField("XTFMODSAI");
				webService.GetInt32("XTYPQTY");
				// Quantity initialisation applies only when the session has a non-empty Numero,
				// and then only when XINIQTY is exactly 1. For example, 1 gives true, while 0 or 2
				// give false. With an empty Numero the flag is always false, though XINIQTY is
				// still read.
				if (pSessionInventaire.Numero != "")
				{
					decimal quantiteInitiale = webService.GetDecimal("XINIQTY");
					initialiserQuantite = ((quantiteInitiale == decimal.One) ? true : false);
				}
				else
				{
					initialiserQuantite = false;
					webService.GetDecimal("XINIQTY");
				}
				webService.GetInt32("XPRHLIN");
				webService.GetInt32("XNBLIGINV");
				webService.GetInt32("XNBLIGCPT");
				webService.GetField("XTFFCYD");
				webService.GetBoolean("XTFAUTPTH");
			}
			catch (FormatException inner)
			{
				// The list of field names passed here is fixed. It does not depend on which field
				// actually failed to parse.
				throw new FormatWebServiceException("XTRANSACRF", subProgSimpleParams, webService.Result, new string[]
				{
					"XTFORI",
					"XTF128",
					"XTFMOD",
					"XTFIDT",
					"XTFVAL",
					"XTFEDTAUT",
					"XTFDCDAUT",
					"XTFRFGLB",
					"XTFTRF1VN",
					"XTFMULSSCC"
				}, inner);
			}
			List<string> colonnesLibelle = new List<string>();
			List<int> colonnesLargeur = new List<int>();
			List<ElementTransactionRF> elements = new List<ElementTransactionRF>();
			// Counts only rows that become elements, so LineNumber runs 1, 2, 3… over the kept
			// rows with no gaps left by skipped rows.
			int numeroLigne = 0;
			// The first table line also supplies the column header texts. A missing or empty table
			// leaves the header list empty.
			X3Table table = webService.GetTable();
			List<string> entetesColonnes = new List<string>();
			if (table != null && table.Lines.Count > 0)
			{
				entetesColonnes.Add(table.Lines[0].Get("XCOLONNE1"));
				entetesColonnes.Add(table.Lines[0].Get("XCOLONNE2"));
				entetesColonnes.Add(table.Lines[0].Get("XCOLONNE3"));
				entetesColonnes.Add(table.Lines[0].Get("XCOLONNE4"));
				entetesColonnes.Add(table.Lines[0].Get("XCOLONNE5"));
				entetesColonnes.Add(table.Lines[0].Get("XCOLONNE6"));
				entetesColonnes.Add(table.Lines[0].Get("XCOLONNE7"));
				entetesColonnes.Add(table.Lines[0].Get("XCOLONNE8"));
			}
			// A null table yields no elements and empty label and width lists. The transaction is
			// still built.
			if (table != null)
			{
				foreach (X3TableLine x3TableLine in table.Lines)
				{
					// A row is skipped only when XSTOCOU is exactly "0" and XITMREF is empty. For
					// example, ("0", "A1") and ("12", "") are kept, while ("0", "") is skipped. A
					// skipped row still contributes its label and width below.
					if (!(x3TableLine.Get("XSTOCOU") == "0") || !(x3TableLine.Get("XITMREF") == ""))
					{
						long compteurStock;
						Pallet pallet;
						Location location;
						StockStatus stockStatus;
						decimal quantiteStockUS;
						decimal quantiteConditionnement;
						decimal quantite;
						decimal quantiteDisponible;
						decimal quantiteSSCC;
						decimal multConvQtéUni;
						Unit unitConditioning;
						Item pArticle;
						Batch lot;
						string numeroSerie;
						string refContainerERP;
						string numeroLigneTransfertX3;
						int numeroLigneInventaire;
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
							// All parsing of a row happens inside this try, so a bad number or
							// boolean in any column becomes a FormatWebServiceException for the
							// whole call.
							compteurStock = x3TableLine.GetInt64("XSTOCOU");
							pallet = PalletFactory.New(x3TableLine.Get("XPALNUM"), User.Current.Site);
							location = LocationFactory.New(x3TableLine.Get("XLOC"));
							stockStatus = StockStatusFactory.New(x3TableLine.Get("XSTA"), "");
							quantiteStockUS = x3TableLine.GetDecimal("XQTYUS");
							quantiteConditionnement = x3TableLine.GetDecimal("XQTYUC");
							quantite = x3TableLine.GetDecimal("XQTYALL");
							quantiteDisponible = x3TableLine.GetDecimal("XQTYDISPO");
							quantiteSSCC = x3TableLine.GetDecimal("XQTYSSCC");
							multConvQtéUni = x3TableLine.GetDecimal("XCOEFF");
							Unit unitePossible = UnitFactory.Get(x3TableLine.Get("XSTU"));
							// The packaging unit carries the XCOEFF conversion factor, and the
							// same factor is passed again to StockLineFactory.
							unitConditioning = UnitFactory.Get(x3TableLine.Get("XPCU"), multConvQtéUni);
							// ItemFactory returns a cached Item for each code and overwrites its
							// designation, unit and SSCC flag. The UniteStock assignment on the
							// next line therefore also changes that shared object for every other
							// holder of the same item.
							pArticle = ItemFactory.New(x3TableLine.Get("XITMREF"), x3TableLine.Get("XITMDES"), unitConditioning, x3TableLine.GetBoolean("XITMSSCC"));
							pArticle.UniteStock = unitePossible;
							// The shelf-life date arrives as text and is converted by DateConvert
							// before the batch is created.
							lot = BatchFactory.New(x3TableLine.Get("XLOT"), x3TableLine.Get("XSLOT"), DateConvert.StringToDate(x3TableLine.Get("XSHLDAT")), pArticle);
							numeroSerie = x3TableLine.Get("XSERNUM");
							refContainerERP = x3TableLine.Get("XCTRNUM");
							numeroLigneTransfertX3 = x3TableLine.Get("XREFSRF");
							numeroLigneInventaire = x3TableLine.GetInt32("XITMNUM");
							LocationFactory.New(x3TableLine.Get("XLOCPRO"));
							x3TableLine.GetBoolean("XEXCLU");
							// When the current culture name starts with "fr", dots in the eight
							// display columns become commas, so "12.5" shows as "12,5". Other
							// cultures keep the server text as it is.
							if (CultureInfo.CurrentCulture.Name.Substring(0, 2) == "fr")
							{
								colonne1 = x3TableLine.Get("XCOLONNE1").Replace(".", ",");
								colonne2 = x3TableLine.Get("XCOLONNE2").Replace(".", ",");
								colonne3 = x3TableLine.Get("XCOLONNE3").Replace(".", ",");
								colonne4 = x3TableLine.Get("XCOLONNE4").Replace(".", ",");
								colonne5 = x3TableLine.Get("XCOLONNE5").Replace(".", ",");
								colonne6 = x3TableLine.Get("XCOLONNE6").Replace(".", ",");
								colonne7 = x3TableLine.Get("XCOLONNE7").Replace(".", ",");
								colonne8 = x3TableLine.Get("XCOLONNE8").Replace(".", ",");
							}
							else
							{
								colonne1 = x3TableLine.Get("XCOLONNE1");
								colonne2 = x3TableLine.Get("XCOLONNE2");
								colonne3 = x3TableLine.Get("XCOLONNE3");
								colonne4 = x3TableLine.Get("XCOLONNE4");
								colonne5 = x3TableLine.Get("XCOLONNE5");
								colonne6 = x3TableLine.Get("XCOLONNE6");
								colonne7 = x3TableLine.Get("XCOLONNE7");
								colonne8 = x3TableLine.Get("XCOLONNE8");
							}
						}
						catch (FormatException inner2)
						{
							throw new FormatWebServiceException("XTRANSACRF", subProgSimpleParams, webService.Result, new string[]
							{
								"XSTOCOU",
								"XCOEFF",
								"XQTYUS",
								"XQTYUC",
								"XQTYALL"
							}, inner2);
						}
						if (compteurStock != 0L || pArticle != null)
						{
							// The stock line is created for the current user's site. Available
							// quantity, SSCC quantity and inventory line number are not
							// constructor arguments, so they are set right after creation.
							StockLine pStockLine = StockLineFactory.New(User.Current.Site, compteurStock, pArticle, lot, numeroSerie, pallet, refContainerERP, numeroLigneTransfertX3, stockStatus, location, unitConditioning, multConvQtéUni, quantiteConditionnement, quantiteStockUS, quantite);
							pStockLine.QuantiteDisponible = quantiteDisponible;
							pStockLine.QuantiteSSCC = quantiteSSCC;
							pStockLine.NumeroLigneInventaire = numeroLigneInventaire;
							ElementTransactionRF elementTransactionRF = new ElementTransactionRF(colonne1, colonne2, colonne3, colonne4, colonne5, colonne6, colonne7, colonne8, pStockLine);
							// Pre-increment gives the first kept row LineNumber 1.
							elementTransactionRF.LineNumber = ++numeroLigne;
							elements.Add(elementTransactionRF);
						}
					}
					// Runs for every table row, kept or not, so the label and width lists have one
					// entry per row rather than one per element. This GetInt32 is outside the try,
					// so a parse failure here propagates as a plain FormatException.
					string item = x3TableLine.Get("XLIBELLES");
					int item2 = x3TableLine.GetInt32("XLARGEURS");
					colonnesLibelle.Add(item);
					colonnesLargeur.Add(item2);
				}
			}
			// The header keeps XLIB1 then XLIB2, in that order.
			List<string> headerFields = new List<string>
			{
				libelle1,
				libelle2
			};
			// The option comes from NavigationManager rather than from the session.
			InventorySessionTransaction result = New(codeTF, libelleTF, NavigationManager.CurrentOption, typesOperationFromInt, originFromInt, norme128, colonnesLibelle, colonnesLargeur, mouvementValidationTypeFromInt, paramImpressionSSCCFromInt, headerFields, elements, TransactionRfBase.TableTypes.Parameters);
			result.Scan = scan;
			result.EtatDebutSSCC = etatDebutSSCC;
			result.AddLineIsPossible = ajoutLignePossible;
			result.InitializeQuantity = initialiserQuantite;
			result.MessageRetour = messageRetour;
			// Runs last, after the other result properties are set, because the converter is given
			// the transaction itself along with the elements.
			result.InventorySessionLines = TransactionRfService.ConvertTransactionElementsToInventorySessionLines(result, elements);
			return result;
		}

		/// <summary>
		/// Sends XLISLIST for the current user, site, role and option. Each row with a non-empty
		/// XNUMLIS becomes an element wrapping an InventorySession. Operation type, scan origin,
		/// validation and SSCC printing are fixed values, and the label and header fields are
		/// empty. The transaction is of type List and its InventorySessionLines are not filled.
		/// </summary>
		protected virtual InventorySessionTransaction DoGetInventorySessionListTransaction()
		{
			SubProgSimpleParams subProgSimpleParams = new SubProgSimpleParams();
			subProgSimpleParams.Set("XUSER", User.Current.Code);
			subProgSimpleParams.Set("XSITE", User.Current.Site.Code);
			subProgSimpleParams.Set("XROLE", NavigationManager.CurrentRoleCode);
			subProgSimpleParams.Set("XOPTION", NavigationManager.CurrentOptionCode);
			WebService webService = new WebService("XLISLIST", subProgSimpleParams);
			VerticalApp.WebServiceServerManager.Execute(webService);
			List<ElementTransactionRF> elements = new List<ElementTransactionRF>();
			List<string> colonnesLibelle = new List<string>();
			List<int> colonnesLargeur = new List<int>();
			string codeTF = webService.GetField("XTF");
			string pLibelleTF = string.Empty;
			TransactionRfBase.TypesOperation pOperationDebutTF = TransactionRfBase.TypesOperation.NonSignificative;
			TransactionRfBase.OriginesScan pOrigineScan = TransactionRfBase.OriginesScan.SSCC;
			// XTF and XTF128 are read outside any try, so a format error in them is not wrapped in
			// FormatWebServiceException.
			bool norme128 = webService.GetBoolean("XTF128");
			TransactionRfBase.MouvementValidationTypes mouvementValidationTypeFromInt = TransactionRfBase.MouvementValidationTypes.Scan;
			TransactionRfBase.ParamImpressionSSCC pParamImpressionSSCC = TransactionRfBase.ParamImpressionSSCC.Aucune;
			webService.GetField("XPARAMDET");
			int numeroLigne = 0;
			X3Table table = webService.GetTable();
			if (table != null)
			{
				foreach (X3TableLine x3TableLine in table.Lines)
				{
					// Rows with an empty XNUMLIS produce no element but still add a label and a
					// width.
					if (x3TableLine.Get("XNUMLIS") != "")
					{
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
						string pNumeroListe;
						string pLibelle;
						DateTime pDate;
						string pNumeroListeElement;
						int pNbLignesInventoriees;
						int pNbLignesComptage;
						Site pSiteSession;
						int x1hnbrc;
						int x1hnbrr;
						bool x1hcumq;
						InventorySession.ListInventoryType typeInventaire;
						int compteurDeSaisie;
						try
						{
							pNumeroListe = x3TableLine.Get("XNUMSES");
							pLibelle = x3TableLine.Get("XLIBSES");
							pDate = DateConvert.StringToDate(x3TableLine.Get("XDATSES"));
							pNumeroListeElement = x3TableLine.Get("XNUMLIS");
							pNbLignesInventoriees = x3TableLine.GetInt32("XLIGINV");
							pNbLignesComptage = x3TableLine.GetInt32("XLIGCPT");
							pSiteSession = SiteFactory.New(x3TableLine.Get("XSTOFCY"), x3TableLine.Get("XFCYNAM"));
							x1hnbrc = x3TableLine.GetInt32("XX1HNBRC");
							x1hnbrr = x3TableLine.GetInt32("XX1HNBRR");
							x1hcumq = x3TableLine.GetBoolean("XX1HCUMQ");
							// Every listed session gets the Classique type and an entry counter of
							// 0, whatever the row contains.
							typeInventaire = InventorySession.ListInventoryType.Classique;
							compteurDeSaisie = 0;
						}
						catch (FormatException inner)
						{
							throw new FormatWebServiceException("XLISLIST", subProgSimpleParams, webService.Result, new string[]
							{
								"XNUMSES",
								"XDATSES",
								"XNUMLIS",
								"XROLE"
							}, inner);
						}
						// Same French decimal-comma handling as the scan transaction, but over ten
						// columns here.
						if (CultureInfo.CurrentCulture.Name.Substring(0, 2) == "fr")
						{
							colonne1 = x3TableLine.Get("XCOLONNE1").Replace(".", ",");
							colonne2 = x3TableLine.Get("XCOLONNE2").Replace(".", ",");
							colonne3 = x3TableLine.Get("XCOLONNE3").Replace(".", ",");
							colonne4 = x3TableLine.Get("XCOLONNE4").Replace(".", ",");
							colonne5 = x3TableLine.Get("XCOLONNE5").Replace(".", ",");
							colonne6 = x3TableLine.Get("XCOLONNE6").Replace(".", ",");
							colonne7 = x3TableLine.Get("XCOLONNE7").Replace(".", ",");
							colonne8 = x3TableLine.Get("XCOLONNE8").Replace(".", ",");
							colonne9 = x3TableLine.Get("XCOLONNE9").Replace(".", ",");
							colonne10 = x3TableLine.Get("XCOLONNE10").Replace(".", ",");
						}
						else
						{
							colonne1 = x3TableLine.Get("XCOLONNE1");
							colonne2 = x3TableLine.Get("XCOLONNE2");
							colonne3 = x3TableLine.Get("XCOLONNE3");
							colonne4 = x3TableLine.Get("XCOLONNE4");
							colonne5 = x3TableLine.Get("XCOLONNE5");
							colonne6 = x3TableLine.Get("XCOLONNE6");
							colonne7 = x3TableLine.Get("XCOLONNE7");
							colonne8 = x3TableLine.Get("XCOLONNE8");
							colonne9 = x3TableLine.Get("XCOLONNE9");
							colonne10 = x3TableLine.Get("XCOLONNE10");
						}
						// Each element holds its own InventorySession, built from the row through
						// InventorySessionFactory.
						InventorySession inventory = InventorySessionFactory.New(pNumeroListe, pLibelle, pDate, pNumeroListeElement, pNbLignesInventoriees, pNbLignesComptage, pSiteSession, x1hnbrc, x1hnbrr, x1hcumq, typeInventaire, compteurDeSaisie);
						ElementTransactionRF elementTransactionRF = new ElementTransactionRF(colonne1, colonne2, colonne3, colonne4, colonne5, colonne6, colonne7, colonne8, colonne9, colonne10, inventory);
						elementTransactionRF.LineNumber = ++numeroLigne;
						elements.Add(elementTransactionRF);
					}
					string item = x3TableLine.Get("XLIBELLES");
					int item2 = x3TableLine.GetInt32("XLARGEURS");
					colonnesLibelle.Add(item);
					colonnesLargeur.Add(item2);
				}
			}
			List<string> headerFields = new List<string>();
			// Returned directly, with no Scan or InventorySessionLines set, unlike the other two
			// transaction builders.
			return New(codeTF, pLibelleTF, NavigationManager.CurrentOption, pOperationDebutTF, pOrigineScan, norme128, colonnesLibelle, colonnesLargeur, mouvementValidationTypeFromInt, pParamImpressionSSCC, headerFields, elements, TransactionRfBase.TableTypes.List);
		}

		/// <summary>
		/// Sends XLISRCPT with the session's site code, Numero and NumeroListe. Each row with a
		/// non-empty XITMREF becomes an element wrapping a StockLine. The transaction is of type
		/// ListDetails, with an empty label, an empty Scan and InventorySessionLines filled.
		/// </summary>
		public virtual InventorySessionTransaction DoGetInventorySessionRecountingTransaction(InventorySession pSessionInventaire)
		{
			SubProgSimpleParams subProgSimpleParams = new SubProgSimpleParams();
			subProgSimpleParams.Set("XFCY", pSessionInventaire.SiteSession.Code);
			subProgSimpleParams.Set("XNUMSES", pSessionInventaire.Numero);
			subProgSimpleParams.Set("XNUMLIS", pSessionInventaire.NumeroListe);
			subProgSimpleParams.Set("XROLE", NavigationManager.CurrentRoleCode);
			subProgSimpleParams.Set("XOPTION", NavigationManager.CurrentOptionCode);
			WebService webService = new WebService("XLISRCPT", subProgSimpleParams);
			VerticalApp.WebServiceServerManager.Execute(webService);
			List<ElementTransactionRF> elements = new List<ElementTransactionRF>();
			List<string> colonnesLibelle = new List<string>();
			List<int> colonnesLargeur = new List<int>();
			string codeTF = webService.GetField("XTF");
			webService.GetField("XPARAMDET");
			bool norme128 = webService.GetBoolean("XTF128");
			TransactionRfBase.TypesOperation typesOperationFromInt = TransactionRfBase.TypesOperation.NonSignificative;
			TransactionRfBase.MouvementValidationTypes mouvementValidationTypeFromInt = TransactionRfBase.MouvementValidationTypes.Scan;
			TransactionRfBase.ParamImpressionSSCC pParamImpressionSSCC = TransactionRfBase.ParamImpressionSSCC.Aucune;
			TransactionRfBase.OriginesScan originFromInt = TransactionRfBase.OriginesScan.SSCC;
			int numeroLigne = 0;
			X3Table table = webService.GetTable();
			if (table != null)
			{
				foreach (X3TableLine x3TableLine in table.Lines)
				{
					if (x3TableLine.Get("XITMREF") != "")
					{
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
						long compteurStock;
						decimal pQuantiteNonModifiable;
						decimal quantiteStock;
						decimal quantiteConditionnement;
						decimal coefficient;
						Unit unitConditioning;
						Item pArticle;
						Batch lot;
						StockStatus pStatut;
						string pRefContainerERP;
						Pallet pPalette;
						Location pEmplacement;
						string pNumeroSerie;
						try
						{
							// XSTOCOU is parsed as a 32-bit integer here and widened to long,
							// whereas the scan transaction reads it with GetInt64.
							compteurStock = x3TableLine.GetInt32("XSTOCOU");
							// The last StockLine quantity argument is always zero for recount
							// lines.
							pQuantiteNonModifiable = default(decimal);
							quantiteStock = x3TableLine.GetDecimal("XQTYSTU");
							quantiteConditionnement = x3TableLine.GetDecimal("XQTYPCU");
							coefficient = x3TableLine.GetDecimal("XPCUSTUCOE");
							unitConditioning = UnitFactory.Get(x3TableLine.Get("XPCU"), coefficient);
							pArticle = ItemFactory.New(x3TableLine.Get("XITMREF"), x3TableLine.Get("XITMDES"), unitConditioning);
							string sousLot = x3TableLine.Get("XSLO");
							// Recount batches are created without a shelf-life date (null).
							lot = BatchFactory.New(x3TableLine.Get("XLOTDET"), sousLot, null, pArticle);
							pStatut = StockStatusFactory.New(x3TableLine.Get("XSTATUT"), "");
							pRefContainerERP = x3TableLine.Get("XIDENT2");
							// Pallets here belong to the session's site, not the current user's
							// site.
							pPalette = PalletFactory.New(x3TableLine.Get("XSSCC"), pSessionInventaire.SiteSession);
							pEmplacement = LocationFactory.New(x3TableLine.Get("XEMPDET"));
							pNumeroSerie = x3TableLine.Get("XSERNUM");
						}
						catch (FormatException inner)
						{
							throw new FormatWebServiceException("XLISRCPT", subProgSimpleParams, webService.Result, new string[]
							{
								"XSTOCOU",
								"XQTYALL",
								"XQTYSTU",
								"XPCUSTUCOE",
								"XQTYPCU",
								"XQTYSTU",
								"XITMREF",
								"XREFSRF"
							}, inner);
						}
						if (CultureInfo.CurrentCulture.Name.Substring(0, 2) == "fr")
						{
							colonne1 = x3TableLine.Get("XCOLONNE1").Replace(".", ",");
							colonne2 = x3TableLine.Get("XCOLONNE2").Replace(".", ",");
							colonne3 = x3TableLine.Get("XCOLONNE3").Replace(".", ",");
							colonne4 = x3TableLine.Get("XCOLONNE4").Replace(".", ",");
							colonne5 = x3TableLine.Get("XCOLONNE5").Replace(".", ",");
							colonne6 = x3TableLine.Get("XCOLONNE6").Replace(".", ",");
							colonne7 = x3TableLine.Get("XCOLONNE7").Replace(".", ",");
							colonne8 = x3TableLine.Get("XCOLONNE8").Replace(".", ",");
							colonne9 = x3TableLine.Get("XCOLONNE9").Replace(".", ",");
							colonne10 = x3TableLine.Get("XCOLONNE10").Replace(".", ",");
						}
						else
						{
							colonne1 = x3TableLine.Get("XCOLONNE1");
							colonne2 = x3TableLine.Get("XCOLONNE2");
							colonne3 = x3TableLine.Get("XCOLONNE3");
							colonne4 = x3TableLine.Get("XCOLONNE4");
							colonne5 = x3TableLine.Get("XCOLONNE5");
							colonne6 = x3TableLine.Get("XCOLONNE6");
							colonne7 = x3TableLine.Get("XCOLONNE7");
							colonne8 = x3TableLine.Get("XCOLONNE8");
							colonne9 = x3TableLine.Get("XCOLONNE9");
							colonne10 = x3TableLine.Get("XCOLONNE10");
						}
						// The stock line uses the session's site and an empty transfer line
						// reference. The coefficient is passed both inside the unit and as its own
						// argument.
						StockLine pStockLine = StockLineFactory.New(pSessionInventaire.SiteSession, compteurStock, pArticle, lot, pNumeroSerie, pPalette, pRefContainerERP, "", pStatut, pEmplacement, unitConditioning, coefficient, quantiteConditionnement, quantiteStock, pQuantiteNonModifiable);
						ElementTransactionRF elementTransactionRF = new ElementTransactionRF(colonne1, colonne2, colonne3, colonne4, colonne5, colonne6, colonne7, colonne8, colonne9, colonne10, pStockLine);
						elementTransactionRF.LineNumber = ++numeroLigne;
						elements.Add(elementTransactionRF);
					}
					string item = x3TableLine.Get("XLIBELLES");
					int item2 = x3TableLine.GetInt32("XLARGEURS");
					colonnesLibelle.Add(item);
					colonnesLargeur.Add(item2);
				}
			}
			List<string> headerFields = new List<string>();
			InventorySessionTransaction result = New(codeTF, string.Empty, NavigationManager.CurrentOption, typesOperationFromInt, originFromInt, norme128, colonnesLibelle, colonnesLargeur, mouvementValidationTypeFromInt, pParamImpressionSSCC, headerFields, elements, TransactionRfBase.TableTypes.ListDetails);
			// Recount transactions start with an empty Scan.
			result.Scan = "";
			result.InventorySessionLines = TransactionRfService.ConvertTransactionElementsToInventorySessionLines(result, elements);
			return result;
		}
	}
}

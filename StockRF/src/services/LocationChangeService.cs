/*
 * Checks quantities picked from stock lines for a location change, asks the server for the
 * destination pallet and location, and then sends the move. LocationChangeTransaction must be set
 * first, usually through LoadTransaction, because most checks and both execute calls read its
 * options and statuses. The validation methods add localized messages to ControlMessages, and
 * within this class only ControlDestination clears that list. GetTransferableLines sets IsPicking,
 * ControlLines sets IsMultiSSCC and IsMonoItem, and ControlDestination fills DestinationLocation
 * and DestinationPallet. The LocationChangeExecute overloads read all of this state to build the
 * XCHGEMPWEB call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.models.factories;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.translations;
using User = com.jallarel.dotnet.stocksrf.models.User;
using StockRF.models;

namespace com.jallarel.dotnet.stocksrf.services
{
	public class LocationChangeService : ILocationChangeService
	{
		public static string LocationChangeServiceKey = "LocationChangeServiceKey";

		public static string LocationChangeDetailKey = "LocationChangeDetailKey";

		public static string LocationChangeScanOriginKey = "LocationChangeScanOriginKey";

		public static string LocationChangePickedLineIndiceKey = "LocationChangePickedLineIndiceKey";

		public static string LocationChangePickedLine = "LocationChangePickedLine";

		public virtual LocationChangeTransaction LocationChangeTransaction { get; set; }

		public virtual Location DestinationLocation { get; set; }

		public virtual Pallet DestinationPallet { get; set; }

		public virtual bool IsMultiSSCC { get; set; }

		public virtual bool IsMonoItem { get; set; }

		public virtual bool IsPicking { get; set; }

		public virtual bool IsUnpacking { get; set; }

		public virtual List<string> ControlMessages { get; set; }

		/// <summary>
		/// Returns the oldest accumulated message, or an empty string when the list is null or
		/// empty.
		/// </summary>
		public virtual string FirstControlMessage
		{
			get
			{
				if (ControlMessages != null)
				{
					if (!ControlMessages.Count.Equals(0))
					{
						return ControlMessages?.First();
					}
				}

				return string.Empty;
			}
		}

		public ListToMove ListToMove { get; set; }

		public ListToMoveLine ListToMoveLine { get; set; }

		public LocationChangeService()
		{
			ControlMessages = new List<string>();
		}

		/// <summary>
		/// Fails, and records a message, only when all three hold: a positive quantity, unpacking
		/// is allowed for this unit, and the pick exceeds one unit in a unit other than the line's
		/// packing unit. For example, picking 2 of such a unit fails, while picking 1 passes.
		/// </summary>
		public virtual bool IsValidPickedQuantityUnpacking(PickedStockLine line)
		{
			if (IsPickedQuantityNotNull(line) 
				&& IsUnpackingAllowed(line) 
				&& IsUnpackingMultipleUnit(line))
			{
				ControlMessages.Add(translations.message.ResourceManager.GetString("CantUnpackMultipleUnitSSCC", Config.SelectedLanguage));
				return false;
			}

			return true;
		}

		/// <summary>
		/// The decimal check runs only for positive quantities within the available stock.
		/// Over-stock quantities pass here because IsValidPickedQuantityMaximum reports them. When
		/// it runs, the quantity must suit the decimals the picked unit allows, checked with
		/// IsCongruent.
		/// </summary>
		public virtual bool IsValidPickedQuantityDecimal(PickedStockLine line)
		{
			if (IsPickedQuantityNotNull(line) && 
				IsPickedQuantityInferiorOrEqualToDisponibleQuantity(line)
			    && !line.PickedUnit.IsCongruent(line.PickedQuantity))
			{
				ControlMessages.Add(translations.message.ResourceManager.GetString("UnauthorizedNumberOfDecimalsForTheUnit", Config.SelectedLanguage) + " " + line.PickedUnit.Code);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Over-stock picks are rejected unless the transaction option's blocking status for larger
		/// quantities is Libre.
		/// </summary>
		public virtual bool IsValidPickedQuantityMaximum(PickedStockLine line)
		{
			if (IsPickedQuantityNotNull(line) && 
				!IsPickedQuantityInferiorOrEqualToDisponibleQuantity(line)
			    && !IsSuperiorPickedQuantityAllowed(line))
			{
				ControlMessages.Add(translations.message.ResourceManager.GetString("SampleSuperiorToTheAvailableQuantity", Config.SelectedLanguage));
				return false;
			}

			return true;
		}

		/// <summary>
		/// Tests for a strictly positive quantity, so zero and negative quantities both count as
		/// nothing picked.
		/// </summary>
		protected virtual bool IsPickedQuantityNotNull(PickedStockLine line)
		{
			return line.PickedQuantity > 0;
		}

		/// <summary>
		/// The transaction must allow creating an SSCC on unpacking. In addition, the picked unit
		/// must differ from the article's stock unit, or the mode MemeSiContenantEgalUS must allow
		/// unpacking even when the two units match.
		/// </summary>
		protected virtual bool IsUnpackingAllowed(PickedStockLine line)
		{
			return LocationChangeTransaction.CreationSSCCDeconditionnement 
			       && (IsPickedUnitDifferentFromStockUnit(line) || IsUnpackingAllowedFromStockUnit(line));
		}

		protected virtual bool IsPickedUnitDifferentFromStockUnit(PickedStockLine line)
		{
			return !line.PickedUnit.Code.Equals(line.StockLine.Article.UniteStock.Code);
		}

		protected virtual bool IsPickedUnitDifferentFromStockLinePackingUnit(PickedStockLine line)
		{
			return !line.PickedUnit.Code.Equals(line.StockLine.UniteConditionnement.Code);
		}

		protected virtual bool IsUnpackingAllowedFromStockUnit(PickedStockLine line)
		{
			return LocationChangeTransaction.ModeNvSSCCDeconditionnement.Equals(TransactionRfBase.ModesNvSSCCDeconditionnement.MemeSiContenantEgalUS);
		}

		protected virtual bool IsUnpackingMultipleUnit(PickedStockLine line)
		{
			return IsPickedUnitDifferentFromStockLinePackingUnit(line) && line.PickedQuantity > 1;
		}

		protected virtual bool IsSuperiorPickedQuantityAllowed(PickedStockLine line)
		{
			return LocationChangeTransaction.Option.StatutBlocageMouvementQuantitySuperieure.Equals(OptionRF.StatutBlocage.Libre);
		}

		/// <summary>
		/// Both sides are converted through unit coefficients before comparing. For example, an
		/// available quantity of 3 at a packing coefficient of 12 gives 36. Picking 40 at
		/// coefficient 1 returns false, while picking 3 at coefficient 12 (36) returns true.
		/// </summary>
		protected virtual bool IsPickedQuantityInferiorOrEqualToDisponibleQuantity(PickedStockLine line)
		{
			decimal disponibleQuantity = line.StockLine.QuantiteDisponible * line.StockLine.UniteConditionnement.Coefficient;
			return line.PickedQuantity * line.PickedUnit.Coefficient <= disponibleQuantity;
		}

		/// <summary>
		/// A null or empty scan returns false and leaves the messages and destinations untouched.
		/// Otherwise the earlier messages are cleared and true is returned even when the server
		/// reported a problem, so callers must inspect ControlMessages or FirstControlMessage.
		/// </summary>
		public virtual bool ControlDestination(string scanDestination, bool isMultiSscc, Item item)
		{
			if (!string.IsNullOrEmpty(scanDestination))
			{
				ControlMessages.Clear();
				GetLocationChangeDestinations(scanDestination, isMultiSscc, item, User.Current.Site, LocationChangeTransaction.Norme128, LocationChangeTransaction.Option.Code, LocationChangeTransaction.Code);
				return true;
			}

			return false;
		}

		/// <summary>
		/// The flags are set before the emptiness check. With an empty list the group count is 0,
		/// so IsMultiSSCC becomes true and IsMonoItem becomes false before the message is added and
		/// false is returned.
		/// </summary>
		public virtual bool ControlLines(List<PickedStockLine> transferableLines)
		{
			IsMultiSSCC = !AreLinesMonoPallet(transferableLines);
			IsMonoItem = AreLinesMonoItem(transferableLines);

			bool transferableLines_NotEmpty = TransferableLinesNotEmpty(transferableLines);
			if (!transferableLines_NotEmpty)
			{
				ControlMessages.Add(translations.message.ResourceManager.GetString("NoLineCanBeTransfered", Config.SelectedLanguage));
			}
			return transferableLines_NotEmpty;
		}

		public virtual bool AreLinesMonoItem(List<PickedStockLine> transferableLines)
		{
			// True only when there is exactly one distinct article code, so an empty list gives
			// false.
			return transferableLines.GroupBy(line => line.StockLine.CodeArticle).Count().Equals(1);
		}

		public virtual bool AreLinesMonoPallet(List<PickedStockLine> transferableLines)
		{
			return transferableLines.GroupBy(line => line.StockLine.Palette.Code).Count().Equals(1);
		}

		protected virtual bool TransferableLinesNotEmpty(List<PickedStockLine> transferableLines)
		{
			return transferableLines != null && transferableLines.Count > 0;
		}

		/// <summary>
		/// Sends the scan context to XCTLDEST. The multi-SSCC flag goes as "1"/"0", the norme 128
		/// flag as "2"/"1", and a missing article as an empty code. The returned pallet and
		/// location fields replace the destination properties, and a non-blank XMESRET is appended
		/// to ControlMessages.
		/// </summary>
		public virtual void GetLocationChangeDestinations(string pScan, bool pMultiSSCC, Item pArticle, Site pSite, bool pIsNorme128, string pOptionRF, string pTransactionRF)
		{
			SubProgSimpleParams subParams = new SubProgSimpleParams();
			subParams.Set("XFCY", pSite.Code);
			subParams.Set("XSCAN", pScan);
			subParams.Set("XMULTSSCC", pMultiSSCC ? "1" : "0");
			subParams.Set("XITMREF", pArticle != null ? pArticle.Code : "");
			subParams.Set("XTF128", pIsNorme128 ? "2" : "1");
			subParams.Set("XOPTIONRF", pOptionRF);
			subParams.Set("XTRANSACRF", pTransactionRF);
			WebService ws = new WebService("XCTLDEST", subParams);
			VerticalApp.WebServiceServerManager.Execute(ws);

			DestinationPallet = PalletFactory.New(ws.GetField("XPALDES"), pSite);
			DestinationLocation = LocationFactory.New(ws.GetField("XEMPDES"));

			string message = ws.GetField("XMESRET");
			if (!string.IsNullOrWhiteSpace(message))
			{
				ControlMessages.Add(message);
			}
		}

		/// <summary>
		/// Moves a single stock line. A table row is sent only when StockLine.Code is nonzero. When
		/// IsPicking is false the quantity is sent as 0.
		/// </summary>
		public virtual void LocationChangeExecute(PickedStockLine pickedLine)
		{
			SubProgSimpleParams subParams = new SubProgSimpleParams();
			subParams.Set("XUSER", User.Current.Code);
			subParams.Set("XSITE", User.Current.Site.Code);
			subParams.Set("XZONE", User.Current.Site.Zone);
			subParams.Set("XPALNUM", pickedLine.StockLine.Palette.Code);
			subParams.Set("XEMPDES", DestinationLocation == null ? "" : DestinationLocation.Code);
			subParams.Set("XPALDES", DestinationPallet == null ? "" : DestinationPallet.Code);
			subParams.Set("XCTRNUMD", pickedLine.StockLine.Identifiant2);
			subParams.Set("XREFSRFD", pickedLine.StockLine.ReferenceSRF);
			subParams.Set("XSTAORI", LocationChangeTransaction.StatutStockOrigine);
			subParams.Set("XSTADES", LocationChangeTransaction.StatutStockDestination);
			subParams.Table = new X3Table(30, "E2");
			if (pickedLine.StockLine.Code != 0)
			{
				X3TableLine line = new X3TableLine();
				line.Add("XSTOENT", pickedLine.StockLine.Code);
				line.Add("XQTYPAR", IsPicking ? pickedLine.PickedQuantity : 0);
				line.Add("XPCU", pickedLine.StockLine.UniteConditionnement.Code);
				line.Add("XPCUDES", pickedLine.PickedUnit.Code);
				subParams.Table.Add(line);
			}
			// The context code is "1" by default and "3" when unpacking an article managed by
			// SSCC. Below it is overridden to "5" when no destination location code was returned
			// and the origin and destination stock statuses differ.
			string actionAScanner = "1";
			if (IsUnpacking && pickedLine.StockLine.Article.GestionSSCC)
			{
				actionAScanner = "3";
			}

			// DestinationLocation must be non-null here, because its Code is read without the null
			// check used in the parameters above.
			if (DestinationLocation.Code == "" && LocationChangeTransaction.StatutStockOrigine != LocationChangeTransaction.StatutStockDestination)
			{
				actionAScanner = "5";
			}

			subParams.Set("XCONTEX", actionAScanner);
			// Uses the non-short-circuit &, which gives the same result as && on bools. Printing
			// is requested only when unpacking with automatic SSCC edition enabled.
			subParams.Set("XIMPRIME", (IsUnpacking & LocationChangeTransaction.EditionAutoSSCC) ? "1" : "0");
			subParams.Set("XCODLIST", ListToMoveLine != null ? ListToMoveLine.ListeADeplacer.Code : "");
			subParams.Set("XNLIGLIST", ListToMoveLine != null ? ListToMoveLine.NumeroLigne.ToString() : "0");
			subParams.Set("XTRANSACRF", string.IsNullOrEmpty(LocationChangeTransaction.Code) ? "" : LocationChangeTransaction.Code);
			WebService ws = new WebService("XCHGEMPWEB", subParams);
			VerticalApp.WebServiceServerManager.Execute(ws);
		}

		/// <summary>
		/// Moves several lines as one call. The origin pallet is taken from the first line, so the
		/// list needs at least one element.
		/// </summary>
		public virtual void LocationChangeExecute(List<PickedStockLine> pickedLines)
		{
			var quantiteTotale = 0M;
			SubProgSimpleParams subParams = new SubProgSimpleParams();
			subParams.Set("XUSER", User.Current.Code);
			subParams.Set("XSITE", User.Current.Site.Code);
			subParams.Set("XZONE", User.Current.Site.Zone);
			subParams.Set("XPALNUM", pickedLines[0].StockLine.Palette.Code);
			subParams.Set("XEMPDES", DestinationLocation == null ? "" : DestinationLocation.Code);
			subParams.Set("XPALDES", DestinationPallet == null ? "" : DestinationPallet.Code);
			subParams.Set("XCTRNUMD", "*ORIGINE*");
			subParams.Set("XREFSRFD", "*ORIGINE*");
			subParams.Set("XSTAORI", LocationChangeTransaction.StatutStockOrigine);
			subParams.Set("XSTADES", LocationChangeTransaction.StatutStockDestination);
			subParams.Table = new X3Table(30, "E2");

			// Lines whose StockLine.Code is 0 are neither sent nor added to the total.
			foreach (PickedStockLine pickedLine in pickedLines)
			{
				if (pickedLine.StockLine.Code != 0)
				{
					X3TableLine line = new X3TableLine();
					line.Add("XSTOENT", pickedLine.StockLine.Code);
					line.Add("XQTYPAR", IsPicking ? pickedLine.PickedQuantity : 0);
					line.Add("XPCU", pickedLine.StockLine.UniteConditionnement.Code);
					// The total is kept in coefficient-converted quantities. A picked line adds
					// its quantity times the picked unit's coefficient. Any other line adds its
					// full packing quantity times the packing coefficient and is sent with its
					// packing unit as the destination unit.
					if (IsPicking && pickedLine.PickedUnit != null)
					{
						line.Add("XPCUDES", pickedLine.PickedUnit.Code);
						quantiteTotale += (pickedLine.PickedQuantity * pickedLine.PickedUnit.Coefficient);
					}
					else
					{
						line.Add("XPCUDES", pickedLine.StockLine.UniteConditionnement.Code);
						quantiteTotale += (pickedLine.StockLine.QuantiteConditionnement * pickedLine.StockLine.UniteConditionnement.Coefficient);
					}
					subParams.Table.Add(line);
				}
			}

			// For example, with QuantiteSSCC at 100 and two picked lines of 30 and 20 at
			// coefficient 1, the total of 50 is below 100. That marks a partial pallet, which
			// gives code "4" and makes automatic printing possible.
			bool isUnpackingPartialPallet = quantiteTotale < pickedLines[0].StockLine.QuantiteSSCC;

			string actionAScanner = "1";
			if (isUnpackingPartialPallet)
			{
				actionAScanner = "4";
			}

			if (string.IsNullOrEmpty(DestinationLocation.Code) && LocationChangeTransaction.StatutStockOrigine != LocationChangeTransaction.StatutStockDestination)
			{
				actionAScanner = "5";
			}

			subParams.Set("XCONTEX", actionAScanner);
			subParams.Set("XIMPRIME", (isUnpackingPartialPallet & LocationChangeTransaction.EditionAutoSSCC) ? "1" : "0");
			subParams.Set("XCODLIST", ListToMoveLine != null ? ListToMoveLine.ListeADeplacer.Code : "");
			subParams.Set("XNLIGLIST", ListToMoveLine != null ? ListToMoveLine.NumeroLigne.ToString() : "0");
			subParams.Set("XTRANSACRF", LocationChangeTransaction.Code);
			WebService ws = new WebService("XCHGEMPWEB", subParams);
			VerticalApp.WebServiceServerManager.Execute(ws);
		}

		/// <summary>
		/// Marked obsolete with error set to true, so any call fails to compile. It forwards with
		/// an empty second scan.
		/// </summary>
		[Obsolete("Utiliser méthode avec 2 paramètres scan",true)]
		public virtual LocationChangeTransaction GetMassTransfertLines(string scan)
		{
			return GetMassTransfertLines(scan, string.Empty);
		}

		/// <summary>
		/// Returns the transaction without storing it, unlike LoadTransaction.
		/// </summary>
		public virtual LocationChangeTransaction GetMassTransfertLines(string scan, string scan2)
		{
			return LocationChangeTransactionFactory.GetLocationChangeTransaction(scan, scan2);
		}

		public virtual bool IsValidatableByScan()
		{
			return LocationChangeTransaction.ValidationMouvement.Equals(TransactionRfBase.MouvementValidationTypes.Scan);
		}

		/// <summary>
		/// Collects each transaction element's stock line in the transaction's order.
		/// </summary>
		public virtual List<StockLine> GetStockLines()
		{
			List<StockLine> stockLines = new List<StockLine>();
			foreach (ElementTransactionRF tRELine in LocationChangeTransaction.LinesTransaction)
			{
				stockLines.Add(tRELine.LigneStock);
			}
			return stockLines;
		}

		public virtual void LoadTransaction(string scan)
		{
			LoadTransaction(scan, string.Empty);
		}

		/// <summary>
		/// An empty or null first scan keeps the current transaction. The second scan may be empty.
		/// </summary>
		public virtual void LoadTransaction(string scan, string scan2)
		{
			if (!string.IsNullOrEmpty(scan))
			{
				LocationChangeTransaction = LocationChangeTransactionFactory.GetLocationChangeTransaction(scan, scan2);
			}
		}

		/// <summary>
		/// Only marks lines as excluded and never clears the flag, so exclusions from earlier calls
		/// persist.
		/// </summary>
		public virtual void ExcludeTransactionLinesWithOtherArticle(Item item)
		{
			if (LocationChangeTransaction != null)
			{
				if (!LocationChangeTransaction.PickedStockLines.Count.Equals(0))
				{
					foreach (PickedStockLine tRELine in LocationChangeTransaction.PickedStockLines)
					{
						if (!tRELine.StockLine.Article.Code.Equals(item.Code))
						{
							tRELine.IsExcluded = true;
						}
					}
				}
			}
		}

		/// <summary>
		/// Prefers lines with a positive quantity that are not excluded, and then sets IsPicking to
		/// true. If none exist, it falls back to every non-excluded line and sets IsPicking to
		/// false. The execute methods then send zero quantities and whole packing quantities.
		/// </summary>
		public virtual List<PickedStockLine> GetTransferableLines(List<PickedStockLine> lines)
		{
			List<PickedStockLine> transferableLines =  lines.Where(line => line.PickedQuantity > 0 && !line.IsExcluded).ToList();

			if (transferableLines.Count.Equals(0))
			{
				IsPicking = false;
				transferableLines = lines.Where(line => !line.IsExcluded).ToList();
			}
			else
			{
				IsPicking = true;
			}
			return transferableLines;
		}

		/// <summary>
		/// Sums the stock-unit quantity for each pallet code. For example, two lines on the same
		/// pallet with 5 and 7 give 12. A line that exceeds its available quantity gets an error
		/// set on it and is left out of the sum.
		/// </summary>
		public virtual Dictionary<string, decimal> GetTransferablePallets(List<PickedStockLine> transferableLines)
		{
			Dictionary<string, decimal> transferablePallets = new Dictionary<string, decimal>();
			foreach (PickedStockLine pickedStockLine in transferableLines)
			{
				string codePalette = pickedStockLine.StockLine.Palette.Code;
				decimal quantiteATraiterOuDisponible = pickedStockLine.GetPickedQuantityOrDisponibleQuantity();
				decimal quantiteATraiterOuDisponibleUniteStock = pickedStockLine.GetPickedQuantityOrDisponibleQuantityInStockUnit();
				if (IsPickedQuantityInferiorOrEqualToDisponibleQuantity(pickedStockLine))
				{
					if (transferablePallets.ContainsKey(codePalette))
					{
						transferablePallets[codePalette] += quantiteATraiterOuDisponibleUniteStock;
					}
					else
					{
						transferablePallets.Add(codePalette, quantiteATraiterOuDisponibleUniteStock);
					}
				}
				else
				{
					pickedStockLine.SetError(translations.message.ResourceManager.GetString("QuantityToTreatSuperiorToTheAvailableQuantity", Config.SelectedLanguage));
				}
			}
			return transferablePallets;
		}

		public virtual string GetTransactionMessage()
		{
			return LocationChangeTransaction.MessageRetour;
		}
	}
}

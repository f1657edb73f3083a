/*
 * Runs the steps of one preparation session and talks to the server through named web service
 * calls. A sheet and its transaction are loaded first, then pallets and destinations are chosen,
 * and the picked stock lines are then checked and sent with XSVALPREP. Lock and unlock pairs guard
 * a sheet both on the server and in the app's lock service. Most methods read properties that
 * earlier calls set, such as PreparationTransaction, CurrentPallet, DestinationPallet,
 * DestinationLocation and IsPicking, so callers must keep that order. Check failures are gathered
 * as localized text in ControlMessages or on the lines themselves, and unit-decimal failures
 * during preparation are thrown as exceptions.
 */
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.models.factories;
using com.jallarel.dotnet.stocksrf.services.factories;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.translations;
using User = com.jallarel.dotnet.stocksrf.models.User;
using System;
using System.Collections.Generic;
using System.Linq;

namespace com.jallarel.dotnet.stocksrf.services
{
    /// <summary>
    /// State carries from one call to the next: later steps read what earlier steps stored here,
    /// and the Clear methods reset the pallet, location and overpacking parts between rounds.
    /// </summary>
    public class PreparationService : IPreparationService
    {
        /// <summary>
        /// Filled by LoadTransaction or the LoadStockLines methods; most checks and the preparation
        /// payloads dereference it without a null test, so one of those loaders must run first.
        /// </summary>
        public virtual PreparationTransaction PreparationTransaction { get; set; }
        public virtual PreparationSheet PreparationSheet { get; set; }
        /// <summary>
        /// Pallet being filled; GenerateNewSsccStart and ReuseLastSscc replace it, the Print
        /// methods print it, and ClearCurrentPallet nulls it.
        /// </summary>
        public virtual Pallet CurrentPallet { get; set; }
        public virtual OverPacking CurrentOverPacking { get; set; }
        /// <summary>
        /// DestinationPallet and DestinationLocation are built from the XCTLDEST answer in
        /// GetLocationChangeDestinations and are sent as XSSCCDEST and XEMPDEST when lines are
        /// prepared, so ControlDestination must run before any preparation call.
        /// </summary>
        public virtual Pallet DestinationPallet { get; set; }
        public virtual Location DestinationLocation { get; set; }
        /// <summary>
        /// Pallets created or reused in this session; together with IsNewPallet it lets
        /// IsNewPalletDestination recognise a scan of the session's own pallet.
        /// </summary>
        public virtual List<Pallet> NewPalletsList { get; set; }
        public virtual bool IsNewPallet { get; set; }
        /// <summary>
        /// Written only by the two LoadStockLines methods; until one runs it holds the enum's
        /// default value.
        /// </summary>
        public virtual TransactionRfBase.Contexts Context { get; set; }
        public virtual List<Location> LocationLines { get; set; }
        public virtual Location PreparationLocation { get; set; }
        /// <summary>
        /// Collects localized check failures. Only GetLocationChangeDestinations clears it, so
        /// entries from several checks pile up and FirstControlMessage shows the oldest one.
        /// </summary>
        public virtual List<string> ControlMessages { get; set; }
        /// <summary>
        /// Outside the constructor, only LoadInProgressPalletList and LoadOverPackingList replace
        /// these two lists in this class.
        /// </summary>
        public virtual List<Pallet> PalletsList { get; protected set; }
        public virtual List<OverPacking> OverPackingsList { get; protected set; }
        /// <summary>
        /// PreparationSheetList and PalletToCancel are filled together by
        /// ControlScanPalletToCancel.
        /// </summary>
        public virtual List<PreparationSheet> PreparationSheetList { get; set; }
        public virtual Pallet PalletToCancel { get; set; }

        /// <summary>
        /// Yields an empty string when the list is null as well as when it is empty, so the result
        /// can be shown directly; with messages "A" then "B" it returns "A".
        /// </summary>
        public virtual string FirstControlMessage => this.ControlMessages != null
            ? !this.ControlMessages.Count.Equals(0) ? this.ControlMessages?.First() : string.Empty
            : string.Empty;

        public virtual List<Location> PreparationLocationsList { get; set; }

        /// <summary>
        /// Both are set by ControlLines from the transferable lines; Prepare uses IsMultiSSCC to
        /// choose one web call per line or one batched call.
        /// </summary>
        public virtual bool IsMultiSSCC { get; set; }
        public virtual bool IsMonoItem { get; set; }

        /// <summary>
        /// Set by GetTransferableLines: true when at least one line has a picked quantity. It
        /// decides whether sent quantities come from PickedQuantity or from the stock line's
        /// QuantiteConditionnement.
        /// </summary>
        public virtual bool IsPicking { get; set; }

        /// <summary>
        /// Set just before each PreparePreparationSheetLine call, which sends it as XCONTEX "3"
        /// instead of "1".
        /// </summary>
        public virtual bool IsUnpacking { get; set; }

        /// <summary>
        /// True when the scanned pallet to cancel belongs to more than one preparation sheet.
        /// </summary>
        public virtual bool IsSsccMultiPreparation { get; set; }

        /// <summary>
        /// This and the following static fields are key strings equal to their own names; nothing
        /// in this class reads them.
        /// </summary>
        public static string PreparationServiceKey = "PreparationServiceKey";

        public static string PreparationScanOriginKey = "PreparationScanOriginKey";

        public static string PreparationLineKey = "PreparationLineKey";

        public static string PreparationSelectedLocationKey = "PreparationSelectedLocationKey";

        public static string PreparationSelectedPalletKey = "PreparationSelectedPalletKey";

        public static string PreparationSelectedOverpackingKey = "PreparationSelectedOverpackingKey";

        public static string PreparationSelectedKey = "PreparationSelectedKey";

        public static string PreparationSelectedStockLineKey = "PreparationSelectedStockLineKey";

        public static string PreparationLocationsListKey = "PreparationLocationsListKey";

        public static string PreparationNavigationFromList = "PreparationNavigationFromList";
        
        /// <summary>
        /// Starts every list empty so the Add, Clear and First calls on them never meet null on a
        /// fresh instance.
        /// </summary>
        public PreparationService()
        {
            this.NewPalletsList = new List<Pallet>();
            this.LocationLines = new List<Location>();
            this.ControlMessages = new List<string>();
            this.PalletsList = new List<Pallet> { };
            this.OverPackingsList = new List<OverPacking>();
            this.PreparationSheetList = new List<PreparationSheet> { };
        }

        #region preparation cancellization

        /// <summary>
        /// Compares against the Context set by LoadStockLinesToCancel.
        /// </summary>
        public virtual bool IsPreparationCancellation()
        {
            return this.Context.Equals(TransactionRfBase.Contexts.PreparationCancellization);
        }

        #endregion

        #region common

        /// <summary>
        /// Order matters: the sheet is built from the scan, then gets PreparationLocation as its
        /// location (null after ClearCurrentLocation), then its in-progress pallet becomes
        /// CurrentPallet, and only then is the transaction built from the completed sheet.
        /// </summary>
        public virtual void LoadTransaction(string scan)
        {
            this.PreparationSheet = PreparationSheetFactory.GetPreparationSheetFromScan(scan);
            this.PreparationSheet.EmplacementPreparation = this.PreparationLocation;
            this.ReuseLastSscc(this.PreparationSheet.PalletInProgress);
            this.PreparationTransaction = PreparationTransactionFactory.GetPreparationSheetLines(this.PreparationSheet);
        }

        /// <summary>
        /// Prints only when a current pallet exists and the transaction's ImpressionSSCC setting
        /// allows printing at start; the return value tells the caller whether a print was sent.
        /// </summary>
        public virtual bool PrintSsccStart(IPalletService palletService)
        {
            if (this.IsCurrentPalletValid() && this.IsUserAllowedToPrintPalletOnStart())
            {
                palletService.PrintSscc(this.CurrentPallet, 1, this.PreparationTransaction);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same as PrintSsccStart but gated by the end-of-preparation print setting.
        /// </summary>
        public virtual bool PrintSsccEnd(IPalletService palletService)
        {
            if (this.IsCurrentPalletValid() && this.IsUserAllowedToPrintPalletOnEnd())
            {
                palletService.PrintSscc(this.CurrentPallet, 1, this.PreparationTransaction);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds the pallet locally with the print flag and the transaction's EtatDebutSscc, so
        /// PreparationTransaction must already be loaded; the new pallet is recorded as the
        /// session's own.
        /// </summary>
        public virtual void GenerateNewSsccStart()
        {
            var print = this.IsUserAllowedToPrintPalletOnStart();
            this.CurrentPallet = PalletFactory.New(User.Current.Site, print, this.PreparationTransaction.EtatDebutSscc, 1);
            this.NewPalletsList.Add(this.CurrentPallet);
            this.IsNewPallet = true;
        }

        /// <summary>
        /// Asks the pallet service for a new pallet and prints it as a separate step only when
        /// start printing is allowed; the pallet is recorded as the session's own either way.
        /// </summary>
        public virtual void GenerateNewSsccStart(IPalletService palletService)
        {
            this.CurrentPallet = palletService.GenerateNewSscc(User.Current.Site);
            if (this.IsUserAllowedToPrintPalletOnStart())
            {
                palletService.PrintStartSscc(this.CurrentPallet, User.Current.Site, this.PreparationTransaction, 1);
            }
            this.NewPalletsList.Add(this.CurrentPallet);
            this.IsNewPallet = true;
        }

        /// <summary>
        /// A null pallet clears CurrentPallet but leaves NewPalletsList and IsNewPallet unchanged;
        /// a real one is recorded as the session's own pallet, as if newly created.
        /// </summary>
        public virtual void ReuseLastSscc(Pallet pallet)
        {
            this.CurrentPallet = pallet;
            if (pallet != null)
            {
                this.NewPalletsList.Add(this.CurrentPallet);
                this.IsNewPallet = true;
            }
        }

        #endregion

        #region preparation cancellization

        /// <summary>
        /// Marked obsolete with error true, so any call to it fails to compile; it forwards an
        /// empty second scan.
        /// </summary>
        [Obsolete("Utiliser méthode avec 2 paramètres scan", true)]
        public virtual void LoadStockLinesToCancel(string scan, PreparationSheet preparationSheet)
        {
            LoadStockLinesToCancel(scan, string.Empty, preparationSheet);
        }

        /// <summary>
        /// An empty or null first scan leaves all state untouched. Otherwise Context is switched to
        /// cancellation before the stock lines are fetched, and the location comes from the first
        /// picked line's ProposedLocation.
        /// </summary>
        public virtual void LoadStockLinesToCancel(string scan, string scan2, PreparationSheet preparationSheet)
        {
            if (!string.IsNullOrEmpty(scan))
            {
                this.Context = TransactionRfBase.Contexts.PreparationCancellization;
                this.PreparationTransaction = PreparationTransactionFactory.GetStockLines(scan, scan2, preparationSheet, TransactionRfBase.Contexts.PreparationCancellization);
                if (this.PreparationTransaction.LinesTransaction != null)
                {
                    this.PreparationLocation = this.PreparationTransaction.PickedStockLines.First().ProposedLocation;
                }
            }
        }

        #endregion

        #region preparation

        [Obsolete("Utiliser méthode avec 2 paramètres scan", true)]
        public virtual void LoadStockLinesToPrepare(string scan, PreparationSheet preparationSheet)
        {
            LoadStockLinesToPrepare(scan, string.Empty, preparationSheet);
        }

        /// <summary>
        /// An empty or null first scan leaves all state untouched; otherwise the classic context is
        /// set and the stock lines for the scans are fetched into PreparationTransaction.
        /// </summary>
        public virtual void LoadStockLinesToPrepare(string scan, string scan2, PreparationSheet preparationSheet)
        {
            if (!string.IsNullOrEmpty(scan))
            {
                this.Context = TransactionRfBase.Contexts.PreparationClassic;
                this.PreparationTransaction = PreparationTransactionFactory.GetStockLines(scan, scan2, preparationSheet, TransactionRfBase.Contexts.PreparationClassic);
                if (preparationSheet.EmplacementPreparation != null)
                {
                    this.PreparationLocation = this.PreparationSheet.EmplacementPreparation;
                }
            }
        }

        /// <summary>
        /// Only checks for null; it doesn't check whether the pallet was generated or reused.
        /// </summary>
        protected virtual bool IsCurrentPalletValid()
        {
            return this.CurrentPallet != null;
        }

        /// <summary>
        /// The user needs the PrintSscc right, then the setting must be Debut or DebutEtFin: Debut
        /// returns true directly, any other value returns whether it equals DebutEtFin, so Fin
        /// gives false.
        /// </summary>
        protected virtual bool IsUserAllowedToPrintPalletOnStart()
        {
            if (User.Current.IsFunctionAuthorized(User.FunctionName.PrintSscc))
            {
                return !this.PreparationTransaction.ImpressionSSCC.Equals(TransactionRfBase.ParamImpressionSSCC.Debut) ? this.PreparationTransaction.ImpressionSSCC.Equals(TransactionRfBase.ParamImpressionSSCC.DebutEtFin) : true;
            }

            return false;
        }

        /// <summary>
        /// Mirror of the start rule: Fin or DebutEtFin allow printing, Debut does not, and without
        /// the PrintSscc right it is always false.
        /// </summary>
        protected virtual bool IsUserAllowedToPrintPalletOnEnd()
        {
            if (User.Current.IsFunctionAuthorized(User.FunctionName.PrintSscc))
            {
                return !this.PreparationTransaction.ImpressionSSCC.Equals(TransactionRfBase.ParamImpressionSSCC.Fin) ? this.PreparationTransaction.ImpressionSSCC.Equals(TransactionRfBase.ParamImpressionSSCC.DebutEtFin) : true;
            }

            return false;
        }

        #endregion

        #region change destination

        /// <summary>
        /// True only when the transaction's movement validation type is Scan.
        /// </summary>
        public virtual bool IsValidatableByScan()
        {
            return this.PreparationTransaction.ValidationMouvement.Equals(TransactionRfBase.MouvementValidationTypes.Scan);
        }

        #endregion

        #region location selection

        /// <summary>
        /// Replaces the list with the preparation locations available to the current user.
        /// </summary>
        public virtual void LoadLocationLines()
        {
            this.LocationLines = LocationFactory.ListEmplacementsPreparation(User.Current);
        }

        #endregion

        #region allocate preparation sheet line

        /// <summary>
        /// True only when the session holds a pallet of its own and the scanned code equals its
        /// Code exactly, using ordinal, case-sensitive string comparison.
        /// </summary>
        public virtual bool IsNewPalletDestination(string codeDestination)
        {
            return this.IsNewPallet && this.CurrentPallet != null && this.CurrentPallet.Code.Equals(codeDestination);
        }

        /// <summary>
        /// Sends one sheet line to the XSALLNTRV web service with the current user and site; the
        /// service's answer isn't read.
        /// </summary>
        public virtual void ReallocatePreparationSheetLine(PreparationSheetLine line)
        {
            var subProgSimpleParams = new SubProgSimpleParams();
            subProgSimpleParams.Set("XUSER", User.Current.Code);
            subProgSimpleParams.Set("XSITE", User.Current.Site.Code);
            subProgSimpleParams.Set("XPRHNUM", line.BonPreparation.NumeroBonPreparation);
            subProgSimpleParams.Set("XPRELIN", line.NumeroLignePreparation);
            subProgSimpleParams.Set("XSTOCOU", line.CodeLigneStock);
            // Convert.ToString follows the current culture, so a comma separator is turned into a
            // dot; 2,5 becomes "2.5".
            subProgSimpleParams.Set("XQTYPAR", Convert.ToString(line.QuantiteConditionnement).Replace(",", "."));
            subProgSimpleParams.Set("XPCU", line.UniteConditionnement.Code);
            var webService = new WebService("XSALLNTRV", subProgSimpleParams);
            VerticalApp.WebServiceServerManager.Execute(webService);
        }

        #endregion

        #region add sscc to list

        /// <summary>
        /// Returns true for any non-empty scan, whatever the server answers; the outcome is read
        /// from DestinationPallet, DestinationLocation and ControlMessages.
        /// </summary>
        public virtual bool ControlDestination(string scanDestination, bool isMultiSscc, Item item)
        {
            if (!string.IsNullOrEmpty(scanDestination))
            {
                this.GetLocationChangeDestinations(scanDestination, isMultiSscc, item, User.Current.Site, PreparationTransaction.Norme128, PreparationTransaction.Option.Code, PreparationTransaction.Code);
                return true;
            }

            return false;
        }

        #endregion

        #region pallet cancellation

        /// <summary>
        /// Builds the pallet from the scan, loads every sheet that holds it, and makes the first
        /// sheet current.
        /// </summary>
        public virtual bool ControlScanPalletToCancel(string scanPallet)
        {
            if (!string.IsNullOrEmpty(scanPallet))
            {
                this.PalletToCancel = PalletFactory.New(scanPallet, User.Current.Site);
                this.PreparationSheetList = PreparationSheetFactory.GetPreparationSheetListFromPallet(this.PalletToCancel);
                // First throws when no sheet is found for the pallet.
                this.PreparationSheet = this.PreparationSheetList.First();
                this.IsSsccMultiPreparation = this.PreparationSheetList.Count > 1;
                return true;
            }

            return false;
        }
        #endregion

        #region prepe sheet line

        /// <summary>
        /// Reads the server message stored on the loaded transaction, so PreparationTransaction
        /// must not be null.
        /// </summary>
        public virtual string GetTransactionMessage()
        {
            return this.PreparationTransaction.MessageRetour;
        }

        /// <summary>
        /// Sends the scan and context to XCTLDEST and stores the destination pallet and location it
        /// returns; the service is executed before any field is read.
        /// </summary>
        protected virtual void GetLocationChangeDestinations(string pScan, bool pMultiSSCC, Item pArticle, Site pSite, bool pIsNorme128, string pOptionRF, string pTransactionRF)
        {
            var kFUDMParams = new SubProgSimpleParams();
            kFUDMParams.Set("XFCY", pSite.Code);
            kFUDMParams.Set("XSCAN", pScan);
            // Flags are sent as text: multi-SSCC gives "1" or "0", a missing article sends an
            // empty item code, and norme 128 gives "2" instead of "1".
            kFUDMParams.Set("XMULTSSCC", pMultiSSCC ? "1" : "0");
            kFUDMParams.Set("XITMREF", pArticle != null ? pArticle.Code : "");
            kFUDMParams.Set("XTF128", pIsNorme128 ? "2" : "1");
            kFUDMParams.Set("XOPTIONRF", pOptionRF);
            kFUDMParams.Set("XTRANSACRF", pTransactionRF);

            var webService = new WebService("XCTLDEST", kFUDMParams);
            VerticalApp.WebServiceServerManager.Execute(webService);

            // Both objects are built from the answer fields even when they are blank, so the
            // destinations are always replaced.
            this.DestinationPallet = PalletFactory.New(webService.GetField("XPALDES"), pSite);
            this.DestinationLocation = LocationFactory.New(webService.GetField("XEMPDES"));
            var message = webService.GetField("XMESRET");
            // A blank answer message keeps earlier messages; a real one replaces the whole list so
            // it becomes FirstControlMessage.
            if (!string.IsNullOrWhiteSpace(message))
            {
                this.ControlMessages.Clear();
                this.ControlMessages.Add(message);
            }
        }

        /// <summary>
        /// Replaces PalletsList with the pallets the pallet service reports as in progress for the
        /// sheet.
        /// </summary>
        public virtual void LoadInProgressPalletList(PreparationSheet preparationSheet)
        {
            IPalletService palletService = PalletServiceFactory.New();
            this.PalletsList = palletService.GetInProgressPalletList(preparationSheet);
        }

        /// <summary>
        /// Builds the overpacking list from the loaded transaction and the given sheet line.
        /// </summary>
        public virtual void LoadOverPackingList(PreparationSheetLine preparationSheetLine)
        {
            IOverPackingService overPackingService = OverPackingServiceFactory.New();
            this.OverPackingsList = overPackingService.GetOverPackingsListFromContext(this.PreparationTransaction, preparationSheetLine);
        }

        /// <summary>
        /// False when no transaction is loaded or its OptionPalettisation is null or empty.
        /// </summary>
        public virtual bool IsPalletisationOptionEnabled()
        {
            return string.IsNullOrEmpty(this.PreparationTransaction?.OptionPalettisation) ? false : true;
        }

        #endregion

        #region check pick controls

        /// <summary>
        /// Defaults to true when no transaction is loaded.
        /// </summary>
        public virtual bool IsDetailAccessible()
        {
            return this.PreparationTransaction == null || this.PreparationTransaction.IsDetailAccessible;
        }

        /// <summary>
        /// Also defaults to true without a transaction; GetQuantityToPrepare and GetQuantityAllowed
        /// read the flag directly and treat no transaction as false.
        /// </summary>
        public virtual bool IsFullAllocatedHeterogeneousPallet()
        {
            return this.PreparationTransaction == null || this.PreparationTransaction.IsFullAllocatedHeterogeneousPallet;
        }

        /// <summary>
        /// Fails only when the quantity is positive, unpacking is allowed and the picked unit
        /// differs from the stock unit with more than one unit picked; picking 2 of a different
        /// unit then adds a message and returns false.
        /// </summary>
        public virtual bool IsValidPickedQuantityUnpacking(PickedStockLine line)
        {
            if (this.IsPickedQuantityNotNull(line)
                && this.IsUnpackingAllowed(line)
                && this.IsUnpackingMultipleUnit(line))
            {
                this.ControlMessages.Add(message.ResourceManager.GetString("CantUnpackMultipleUnitSSCC", Config.SelectedLanguage));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checked only for quantities within availability, so an excess is reported by
        /// IsValidPickedQuantityMaximum instead. The quantity must pass the picked unit's
        /// IsCongruent check, and the message names the unit code.
        /// </summary>
        public virtual bool IsValidPickedQuantityDecimal(PickedStockLine line)
        {
            if (this.IsPickedQuantityNotNull(line)
                && this.IsPickedQuantityInferiorOrEqualToDisponibleQuantity(line)
                && !line.PickedUnit.IsCongruent(line.PickedQuantity))
            {
                this.ControlMessages.Add(message.ResourceManager.GetString("UnauthorizedNumberOfDecimalsForTheUnit", Config.SelectedLanguage) + " " + line.PickedUnit.Code);
                return false;
            }

            return true;
        }

        /// <summary>
        /// An excess over availability passes only when the option's
        /// StatutBlocageMouvementQuantitySuperieure is Libre; zero or negative quantities always
        /// pass.
        /// </summary>
        public virtual bool IsValidPickedQuantityMaximum(PickedStockLine line)
        {
            if (this.IsPickedQuantityNotNull(line)
                && !this.IsPickedQuantityInferiorOrEqualToDisponibleQuantity(line)
                && !this.IsSuperiorPickedQuantityAllowed(line))
            {
                this.ControlMessages.Add(message.ResourceManager.GetString("SampleSuperiorToTheAvailableQuantity", Config.SelectedLanguage));
                return false;
            }

            return true;
        }

        protected virtual bool IsPickedQuantityNotNull(PickedStockLine line)
        {
            return line.PickedQuantity > 0;
        }

        /// <summary>
        /// Needs CreationSSCCDeconditionnement on the transaction, plus either a picked unit other
        /// than the stock unit or the MemeSiContenantEgalUS mode, which also allows the stock unit
        /// itself.
        /// </summary>
        protected virtual bool IsUnpackingAllowed(PickedStockLine line)
        {
            return this.PreparationTransaction.CreationSSCCDeconditionnement
                && (this.IsPickedUnitDifferentFromStockUnit(line) || this.IsUnpackingAllowedFromStockUnit(line));
        }

        /// <summary>
        /// Compares unit codes as exact strings; a null PickedUnit throws here.
        /// </summary>
        protected virtual bool IsPickedUnitDifferentFromStockUnit(PickedStockLine line)
        {
            return !line.PickedUnit.Code.Equals(line.StockLine.Article.UniteStock.Code);
        }

        protected virtual bool IsUnpackingAllowedFromStockUnit(PickedStockLine line)
        {
            return this.PreparationTransaction.ModeNvSSCCDeconditionnement.Equals(TransactionRfBase.ModesNvSSCCDeconditionnement.MemeSiContenantEgalUS);
        }

        /// <summary>
        /// A quantity of exactly 1 in another unit is not counted as multiple, so that single-unit
        /// case passes the unpacking check.
        /// </summary>
        protected virtual bool IsUnpackingMultipleUnit(PickedStockLine line)
        {
            return this.IsPickedUnitDifferentFromStockUnit(line) && line.PickedQuantity > 1;
        }

        /// <summary>
        /// Reads the option on the loaded transaction, so PreparationTransaction must not be null.
        /// </summary>
        protected virtual bool IsSuperiorPickedQuantityAllowed(PickedStockLine line)
        {
            return this.PreparationTransaction.Option.StatutBlocageMouvementQuantitySuperieure.Equals(StockRF.models.OptionRF.StatutBlocage.Libre);
        }

        /// <summary>
        /// Both sides are multiplied by their unit's Coefficient so they are compared on one scale:
        /// 2 available at coefficient 12 gives 24, and 30 picked at coefficient 1 exceeds it.
        /// </summary>
        protected virtual bool IsPickedQuantityInferiorOrEqualToDisponibleQuantity(PickedStockLine line)
        {
            var disponibleQuantity = line.StockLine.QuantiteDisponible * line.StockLine.UniteConditionnement.Coefficient;
            return line.PickedQuantity * line.PickedUnit.Coefficient <= disponibleQuantity;
        }

        #endregion

        #region lock/unlock

        /// <summary>
        /// Locks on the server first, then in the app; the app lock stores a callback that runs the
        /// full UnlockPreparationSheet, so releasing it through the lock service frees both.
        /// </summary>
        public virtual void LockPreparationSheet(PreparationSheet preparationSheet)
        {
            this.ManageWebServiceLock(preparationSheet);
            this.ManageAppLock(preparationSheet);
        }

        /// <summary>
        /// Releases in the same order as the lock: server first, then the app lock keyed by the
        /// sheet number.
        /// </summary>
        public virtual void UnlockPreparationSheet(PreparationSheet preparationSheet)
        {
            this.ManageWebServiceUnlock(preparationSheet);
            this.ManageAppUnlock(preparationSheet);
        }

        /// <summary>
        /// Server lock through XSBQBPRE with user, site and sheet number; the answer isn't read.
        /// </summary>
        public virtual void ManageWebServiceLock(PreparationSheet preparationSheet)
        {
            var subProgSimpleParams = new SubProgSimpleParams();
            subProgSimpleParams.Set("XUSER", User.Current.Code);
            subProgSimpleParams.Set("XSITE", User.Current.Site.Code);
            subProgSimpleParams.Set("XPRHNUM", preparationSheet.NumeroBonPreparation);
            var webService = new WebService("XSBQBPRE", subProgSimpleParams);
            VerticalApp.WebServiceServerManager.Execute(webService);
        }

        /// <summary>
        /// Server unlock through XSDBQBPRE with the same parameters as the lock call.
        /// </summary>
        public virtual void ManageWebServiceUnlock(PreparationSheet preparationSheet)
        {
            var subProgSimpleParams = new SubProgSimpleParams();
            subProgSimpleParams.Set("XUSER", User.Current.Code);
            subProgSimpleParams.Set("XSITE", User.Current.Site.Code);
            subProgSimpleParams.Set("XPRHNUM", preparationSheet.NumeroBonPreparation);
            var webService = new WebService("XSDBQBPRE", subProgSimpleParams);
            VerticalApp.WebServiceServerManager.Execute(webService);
        }

        public virtual void ManageAppLock(PreparationSheet preparationSheet)
        {
            this.ManageTruckLoadingLock(preparationSheet, true);
        }

        public virtual void ManageAppUnlock(PreparationSheet preparationSheet)
        {
            this.ManageTruckLoadingLock(preparationSheet, false);
        }

        /// <summary>
        /// True registers a locked element keyed by the sheet number together with its unlock
        /// callback; false removes the element by that same key.
        /// </summary>
        protected virtual void ManageTruckLoadingLock(PreparationSheet preparationSheet, bool lockType)
        {
            if (lockType.Equals(true))
            {
                VerticalApp.LockService.LockElement(LockedElementFactory.New(preparationSheet.NumeroBonPreparation, () => this.UnlockPreparationSheet(preparationSheet)));
            }
            else
            {
                VerticalApp.LockService.UnlockElement(preparationSheet.NumeroBonPreparation);
            }
        }

        /// <summary>
        /// Unlocks each sheet in turn; an exception from one call stops the rest.
        /// </summary>
        public virtual void UnlockPreparationSheetList(List<PreparationSheet> preparationSheets)
        {
            foreach (var ps in preparationSheets)
            {
                UnlockPreparationSheet(ps);
            }
        }

        #endregion

        #region new preparation service

        /// <summary>
        /// Keeps lines with a positive picked quantity that aren't excluded and sets IsMultiSSCC
        /// and IsMonoItem from them before testing the count. With no such line both mono tests see
        /// zero groups, so IsMultiSSCC becomes true and IsMonoItem false, and a message is added.
        /// </summary>
        public virtual bool ControlLines(List<PickedStockLine> lines)
        {
            var transferableLines = lines.Where(line => line.PickedQuantity > 0 && !line.IsExcluded).ToList();
            this.IsMultiSSCC = !this.AreLinesMonoPallet(transferableLines);
            this.IsMonoItem = this.AreLinesMonoItem(transferableLines);
            if (transferableLines.Count > 0)
            {
                return true;
            }
            else
            {
                this.ControlMessages.Add(message.ResourceManager.GetString("NoLineCanBeTransfered", Config.SelectedLanguage));
                return false;
            }
        }

        /// <summary>
        /// True only when exactly one article code occurs; an empty list gives false.
        /// </summary>
        public virtual bool AreLinesMonoItem(List<PickedStockLine> transferableLines)
        {
            var items = transferableLines.GroupBy(line => line.StockLine.CodeArticle);
            return items.Count().Equals(1);
        }

        /// <summary>
        /// True only when every line is on the same pallet code; an empty list gives false.
        /// </summary>
        public virtual bool AreLinesMonoPallet(List<PickedStockLine> transferableLines)
        {
            var pallets = transferableLines.GroupBy(line => line.StockLine.Palette.Code);
            return pallets.Count().Equals(1);
        }

        /// <summary>
        /// Prefers lines with a picked quantity; when none has one, it falls back to every
        /// non-excluded line and clears IsPicking so that whole packing quantities are used
        /// instead.
        /// </summary>
        public virtual List<PickedStockLine> GetTransferableLines(List<PickedStockLine> lines)
        {
            var transferableLines = lines.Where(line => line.PickedQuantity > 0 && !line.IsExcluded).ToList();
            if (transferableLines.Count.Equals(0))
            {
                this.IsPicking = false;
                transferableLines = lines.Where(line => !line.IsExcluded).ToList();
            }
            else
            {
                this.IsPicking = true;
            }
            return transferableLines;
        }

        /// <summary>
        /// The result maps each pallet code to one total: two lines on pallet P1 worth 5 and 3
        /// stock units give P1 → 8.
        /// </summary>
        public virtual Dictionary<string, decimal> GetTransferablePallets(List<PickedStockLine> transferableLines)
        {
            var transferablePallets = new Dictionary<string, decimal>();
            foreach (var line in transferableLines)
            {
                var palletCode = line.StockLine.Palette.Code;
                // Pallet totals add the picked quantity, or the available one when nothing was
                // picked, in the stock unit; lines over availability get an error and are
                // left out.
                var pickedQuantity = line.GetPickedQuantityOrDisponibleQuantity();
                var pickedQuantityInStockUnit = line.GetPickedQuantityOrDisponibleQuantityInStockUnit();
                // The availability test uses the picked quantity, so a line with nothing picked
                // passes it.
                if (this.IsPickedQuantityInferiorOrEqualToDisponibleQuantity(line))
                {
                    if (transferablePallets.ContainsKey(palletCode))
                    {
                        transferablePallets[palletCode] += pickedQuantityInStockUnit;
                    }
                    else
                    {
                        transferablePallets.Add(palletCode, pickedQuantityInStockUnit);
                    }
                }
                else
                {
                    line.SetError(message.ResourceManager.GetString("QuantityToTreatSuperiorToTheAvailableQuantity", Config.SelectedLanguage));
                }
            }

            return transferablePallets;
        }

        /// <summary>
        /// True when no line fails IsPickedLineValid; an empty list gives true.
        /// </summary>
        public virtual bool IsPickedLinesQuantityDisponible(List<PickedStockLine> pickedLines, PreparationSheetLine preparationSheetLine)
        {
            var line = pickedLines.FirstOrDefault(pickedLine => !this.IsPickedLineValid(pickedLine, preparationSheetLine));
            return line == null;
        }

        /// <summary>
        /// A line is valid when the quantity it would prepare does not exceed the quantity it is
        /// allowed.
        /// </summary>
        protected virtual bool IsPickedLineValid(PickedStockLine line, PreparationSheetLine preparationSheetLine)
        {
            return this.IsQuantityValid(this.GetQuantityToPrepare(line, preparationSheetLine), this.GetQuantityAllowed(line, preparationSheetLine));
        }

        protected virtual bool IsQuantityValid(decimal quantityToPrepare, decimal quantityAllowed)
        {
            return quantityAllowed >= quantityToPrepare;
        }

        /// <summary>
        /// With no pick, the whole packing quantity counts. On a fully allocated heterogeneous
        /// pallet, the result stays in base units: 3 picked at coefficient 6 gives 18. Otherwise it
        /// is divided by the sheet line's coefficient, so 18 / 2 gives 9, and a zero coefficient
        /// throws DivideByZeroException.
        /// </summary>
        protected virtual decimal GetQuantityToPrepare(PickedStockLine line, PreparationSheetLine preparationSheetLine)
        {
            if (this.PreparationTransaction != null && this.PreparationTransaction.IsFullAllocatedHeterogeneousPallet)
            {
                return line.PickedQuantity.Equals(0) ? line.StockLine.QuantiteConditionnement * line.StockLine.CoeffConditionnementStock : line.PickedQuantity * line.PickedUnit.Coefficient;
            }
            else
            {
                return line.PickedQuantity.Equals(0) ? line.StockLine.QuantiteConditionnement * line.StockLine.CoeffConditionnementStock / preparationSheetLine.CoeffConditionnementStock : line.PickedQuantity * line.PickedUnit.Coefficient / preparationSheetLine.CoeffConditionnementStock;
            }
        }

        protected virtual decimal GetQuantityAllowed(PickedStockLine line, PreparationSheetLine preparationSheetLine)
        {
            var quantityInStock = line.StockLine.QuantiteStock - line.StockLine.QuantiteAllouee;
            if (preparationSheetLine.AllocationDetaillee)
            {
                if (this.PreparationTransaction != null && this.PreparationTransaction.IsFullAllocatedHeterogeneousPallet)
                {
                    return line.StockLine.QuantiteSSCC;
                }
                else
                {
                    return (quantityInStock + preparationSheetLine.QuantiteStock) / preparationSheetLine.CoeffConditionnementStock;
                }
            }
            else
            {
                return quantityInStock / preparationSheetLine.CoeffConditionnementStock;
            }
        }

        /// <summary>
        /// Sends one stock line for one sheet line through XSVALPREP. The destination location
        /// falls back to the sheet's preparation location when its code is empty, and XCONTEX
        /// reflects IsUnpacking.
        /// </summary>
        public virtual void PreparePreparationSheetLine(PreparationSheetLine preparationSheetLine, PickedStockLine pickedStockLine)
        {
            var webParams = new SubProgSimpleParams();
            webParams.Set("XUSER", User.Current.Code);
            webParams.Set("XSITE", User.Current.Site.Code);
            webParams.Set("XZONE", User.Current.Site.Zone);
            webParams.Set("XPRHNUM", preparationSheetLine.BonPreparation.NumeroBonPreparation);
            webParams.Set("XPRELIN", preparationSheetLine.NumeroLignePreparation);
            webParams.Set("XEMPDEST", string.IsNullOrEmpty(this.DestinationLocation.Code) ? preparationSheetLine.BonPreparation.EmplacementPreparation.Code : this.DestinationLocation.Code);
            webParams.Set("XSSCCDEST", this.DestinationPallet.Code);
            webParams.Set("XCONTEX", this.IsUnpacking ? "3" : "1");
            webParams.Set("XIMPRIME", this.PreparationTransaction.EditionAutoSSCC ? "1" : "0");
            webParams.Set("XTRANSACRF", this.PreparationTransaction.Code);
            webParams.Set("XPALNUM", CurrentOverPacking != null ? this.CurrentOverPacking.Code : "");
            webParams.Table = new X3Table(30, "E2");

            // A stock line Code of 0 adds no table row, so the call goes out with an empty table.
            if (pickedStockLine.StockLine.Code != 0)
            {
                var x3TableLine = new X3TableLine();
                x3TableLine.Add("XSTOCOU", pickedStockLine.StockLine.Code);
                // When picking, the picked quantity is sent; otherwise the stock line's whole
                // packing quantity is sent. The destination unit falls back to the packing unit
                // when none was picked.
                x3TableLine.Add("XQTYENT", this.IsPicking ? pickedStockLine.PickedQuantity : pickedStockLine.StockLine.QuantiteConditionnement);
                x3TableLine.Add("XPCU", pickedStockLine.StockLine.UniteConditionnement.Code);
                if (pickedStockLine.PickedUnit != null)
                {
                    x3TableLine.Add("XPCUDES", pickedStockLine.PickedUnit.Code);
                }
                else
                {
                    x3TableLine.Add("XPCUDES", pickedStockLine.StockLine.UniteConditionnement.Code);
                }
                webParams.Table.Add(x3TableLine);
            }

            var webService = new WebService("XSVALPREP", webParams);
            VerticalApp.WebServiceServerManager.Execute(webService);
        }

        /// <summary>
        /// Sends all picked lines in one XSVALPREP call and returns the total prepared, in the
        /// sheet line's unit, for the caller to add to QuantitePreparee.
        /// </summary>
        public virtual decimal PreparePreparationSheetLines(PreparationSheetLine preparationSheetLine, List<PickedStockLine> pickedStockLines)
        {
            decimal quantityPrepared = new decimal();
            decimal pickedQuantity = new decimal();
            decimal quantity = new decimal();

            var subProgSimpleParams = new SubProgSimpleParams();
            subProgSimpleParams.Set("XUSER", User.Current.Code);
            subProgSimpleParams.Set("XSITE", User.Current.Site.Code);
            subProgSimpleParams.Set("XZONE", User.Current.Site.Zone);
            subProgSimpleParams.Set("XPRHNUM", this.PreparationSheet.NumeroBonPreparation);
            subProgSimpleParams.Set("XPRELIN", preparationSheetLine.NumeroLignePreparation);
            subProgSimpleParams.Set("XEMPDEST", string.IsNullOrEmpty(this.DestinationLocation?.Code) ? this.PreparationSheet.EmplacementPreparation.Code : this.DestinationLocation.Code);
            subProgSimpleParams.Set("XSSCCDEST", this.DestinationPallet.Code);
            subProgSimpleParams.Set("XIMPRIME", this.PreparationTransaction.EditionAutoSSCC ? "1" : "0");
            subProgSimpleParams.Set("XTRANSACRF", this.PreparationTransaction.Code);
            subProgSimpleParams.Set("XPALNUM", CurrentOverPacking != null ? this.CurrentOverPacking.Code : "");
            subProgSimpleParams.Table = new X3Table(30, "E2");

            // Lines of the sheet line's own article are placed first so that firstLine, which
            // drives XCONTEX, is of that article whenever one exists.
            var orderedPickedLines = new List<PickedStockLine>();
            orderedPickedLines.AddRange(pickedStockLines.Where(l => l.StockLine.CodeArticle == preparationSheetLine.CodeArticle));
            orderedPickedLines.AddRange(pickedStockLines.Where(l => l.StockLine.CodeArticle != preparationSheetLine.CodeArticle));
            foreach (var pickedStockLine in orderedPickedLines)
            {
                // Lines with stock Code 0 are skipped both in the table and in the returned total.
                if (pickedStockLine.StockLine.Code != 0)
                {
                    var x3TableLine = new X3TableLine();
                    x3TableLine.Add("XSTOCOU", pickedStockLine.StockLine.Code);
                    quantity = this.IsPicking ? pickedStockLine.PickedQuantity : pickedStockLine.StockLine.QuantiteConditionnement;
                    x3TableLine.Add("XQTYENT", quantity);
                    x3TableLine.Add("XPCU", pickedStockLine.StockLine.UniteConditionnement.Code);
                    // Converts to the sheet line's unit: picked 4 at coefficient 6 with sheet
                    // coefficient 3 gives 8; without picking, packing quantity times the stock
                    // coefficient is used instead.
                    pickedQuantity = this.IsPicking ? (pickedStockLine.PickedQuantity * pickedStockLine.PickedUnit.Coefficient) / preparationSheetLine.CoeffConditionnementStock : pickedStockLine.StockLine.QuantiteConditionnement * pickedStockLine.StockLine.CoeffConditionnementStock / preparationSheetLine.CoeffConditionnementStock;
                    x3TableLine.Add("XPCUDES", pickedStockLine.PickedUnit != null ? pickedStockLine.PickedUnit.Code : pickedStockLine.StockLine.UniteConditionnement.Code);
                    subProgSimpleParams.Table.Add(x3TableLine);
                    quantityPrepared += pickedQuantity;
                }
            }
            // First throws on an empty list, and it runs before the web call, so nothing is sent
            // in that case.
            var firstLine = orderedPickedLines.First();
            // XCONTEX is set after the loop because it needs the total: "4" when the first line's
            // article has no SSCC management or the total is below that line's SSCC quantity in
            // sheet units, else "1".
            subProgSimpleParams.Set("XCONTEX", firstLine.StockLine.Article.GestionSSCC.Equals(false) || (quantityPrepared < (firstLine.StockLine.QuantiteSSCC / preparationSheetLine.CoeffConditionnementStock)) ? "4" : "1");

            var webService = new WebService("XSVALPREP", subProgSimpleParams);
            VerticalApp.WebServiceServerManager.Execute(webService);

            return quantityPrepared;
        }

        /// <summary>
        /// Prepares each picked line in turn; an exception on one line stops the loop after earlier
        /// lines were already sent.
        /// </summary>
        public virtual void PrepareSheetLine(PreparationSheetLine preparationSheetLine, List<PickedStockLine> pickedLines)
        {
            foreach (var line in pickedLines)
            {
                this.PrepareLine(preparationSheetLine, line);
            }
        }

        /// <summary>
        /// A picked quantity different from the stock quantity is sent as single units; an equal
        /// one is sent whole if its packing quantity passes the packing unit's IsCongruent check;
        /// anything else throws with the unit code.
        /// </summary>
        protected virtual void PrepareLine(PreparationSheetLine preparationSheetLine, PickedStockLine line)
        {
            // The line's PickedQuantity is overwritten with 1 in the loop and keeps that value
            // afterwards.
            if (!line.PickedQuantity.Equals(line.StockLine.QuantiteStock))
            {
                this.IsUnpacking = true;
                decimal nbLignes = line.PickedQuantity;
                // Runs one call per whole unit: a quantity of 3 gives i = 0, 1, 2, and a
                // fractional 2.5 gives two calls.
                for (int i = 0; i <= nbLignes - 1; i++)
                {
                    line.PickedQuantity = 1;
                    this.PreparePreparationSheetLine(preparationSheetLine, line);
                    // Each unit adds its coefficient over the sheet coefficient: coefficient 6 and
                    // sheet coefficient 2 add 3 per call.
                    preparationSheetLine.QuantitePreparee += (1 * line.PickedUnit.Coefficient) / preparationSheetLine.CoeffConditionnementStock;
                }
            }
            else if (line.StockLine.UniteConditionnement.IsCongruent(line.StockLine.QuantiteConditionnement))
            {
                // The whole stock line moves as is, so it is not treated as unpacking.
                this.IsUnpacking = false;
                this.PreparePreparationSheetLine(preparationSheetLine, line);
                preparationSheetLine.QuantitePreparee += (line.StockLine.QuantiteConditionnement * line.StockLine.CoeffConditionnementStock) / preparationSheetLine.CoeffConditionnementStock;
            }
            else
            {
                throw new Exception(message.ResourceManager.GetString("UnauthorizedNumberOfDecimalsForTheUnit", Config.SelectedLanguage) + Environment.NewLine + line.StockLine.UniteConditionnement.Code);
            }
        }

        /// <summary>
        /// Compares the sum from GetTotalQuantityToPrepare with the sheet line's
        /// QuantiteTotaleAPreparer; equal is allowed.
        /// </summary>
        public virtual bool IsTotalQuantityToPrepareValid(List<PickedStockLine> pickedLines, PreparationSheetLine preparationSheetLine)
        {
            return this.GetTotalQuantityToPrepare(pickedLines, preparationSheetLine) <= preparationSheetLine.QuantiteTotaleAPreparer;
        }

        /// <summary>
        /// Sums the same per-line quantity as the non-heterogeneous branch of GetQuantityToPrepare:
        /// unpicked packing 2 at coefficient 6 plus picked 3 at coefficient 1, with sheet
        /// coefficient 3, gives 4 + 1 = 5.
        /// </summary>
        public virtual decimal GetTotalQuantityToPrepare(List<PickedStockLine> pickedLines, PreparationSheetLine preparationSheetLine)
        {
            decimal totalQuantityPicked = new decimal();
            foreach (var line in pickedLines)
            {
                if (line.PickedQuantity.Equals(0))
                {
                    totalQuantityPicked += line.StockLine.QuantiteConditionnement * line.StockLine.CoeffConditionnementStock / preparationSheetLine.CoeffConditionnementStock;
                }
                else
                {
                    totalQuantityPicked += line.PickedQuantity * line.PickedUnit.Coefficient / preparationSheetLine.CoeffConditionnementStock;
                }
            }

            return totalQuantityPicked;
        }

        /// <summary>
        /// Runs the checks in order: at least one picked line, per-line availability, then the
        /// total against the quantity to prepare. Only when all pass is Prepare run and Status set;
        /// each failure fills Message instead.
        /// </summary>
        public virtual ResultMessage PrepareLines(List<PickedStockLine> linesList, PreparationSheetLine preparationSheetLine)
        {
            var result = ResultMessageFactory.New();
            // ControlLines also sets IsMultiSSCC and IsMonoItem, which Prepare reads later.
            if (this.ControlLines(linesList))
            {
                // il y a des lignes a preparer
                var transferableLines = this.GetTransferableLines(linesList);
                var transferablePallets = this.GetTransferablePallets(transferableLines);
                if (transferableLines.Count != 0)
                {
                    // l'intégralité de la quantité saisie est transférable
                    if (this.IsPickedLinesQuantityDisponible(transferableLines, preparationSheetLine))
                    {
                        // The total check runs only after every line passed its own availability
                        // check.
                        if (this.IsTotalQuantityToPrepareValid(transferableLines, preparationSheetLine))
                        {
                            // Exceptions thrown during preparation are not caught here and leave
                            // PrepareLines.
                            result.Status = this.Prepare(transferableLines, preparationSheetLine);
                        }
                        else
                        {
                            result.Message = message.ResourceManager.GetString("TreatedQuantitySuperiorToTheQuantityToPrepare", Config.SelectedLanguage);
                        }
                    }
                    else
                    {
                        result.Message = message.ResourceManager.GetString("UnavalaibleQuantityForTheItem", Config.SelectedLanguage) + Environment.NewLine + preparationSheetLine.Article.Code;
                    }
                }
                else
                {
                    result.Message = this.FirstControlMessage;
                }
            }
            else
            {
                result.Message = message.ResourceManager.GetString("NoLinesToPrepare", Config.SelectedLanguage);
            }

            return result;
        }

        /// <summary>
        /// With picking and unpack creation enabled, the unpack mode decides between per-unit
        /// handling and the other mode; otherwise IsMultiSSCC chooses one call per line or one
        /// batched call. It returns true unless an exception is thrown.
        /// </summary>
        protected virtual bool Prepare(List<PickedStockLine> pickedLines, PreparationSheetLine preparationSheetLine)
        {
            // IsPicking was set by GetTransferableLines in PrepareLines, so these branches depend
            // on that call having run first.
            if (this.IsPicking && this.PreparationTransaction.CreationSSCCDeconditionnement)
            {
                if (this.PreparationTransaction.ModeNvSSCCDeconditionnement.Equals(TransactionRfBase.ModesNvSSCCDeconditionnement.MemeSiContenantEgalUS))
                {
                    this.PreparationParLigneOuParUnite(pickedLines, preparationSheetLine);
                }
                else
                {
                    this.PreparationAutreModeDecond(pickedLines, preparationSheetLine);
                }
            }
            else
            {
                if (this.IsMultiSSCC)
                {
                    this.PreparationMultiSSCC(pickedLines, preparationSheetLine);
                }
                else
                {
                    this.PreparationLignesMemeSSCC(pickedLines, preparationSheetLine);
                }
            }

            return true;
        }

        /// <summary>
        /// Delegates to PrepareSheetLine, which handles each line by unit or as a whole line.
        /// </summary>
        protected virtual void PreparationParLigneOuParUnite(List<PickedStockLine> pickedLines, PreparationSheetLine preparationSheetLine)
        {
            this.PrepareSheetLine(preparationSheetLine, pickedLines);
        }

        /// <summary>
        /// Checks whether every line moves in the article's stock unit, using the picked unit or,
        /// when none, the packing unit; the first mismatch stops the scan.
        /// </summary>
        protected virtual void PreparationAutreModeDecond(List<PickedStockLine> pickedLines, PreparationSheetLine preparationSheetLine)
        {
            bool sameStockAndTransactionUnit = true;
            foreach (var line in pickedLines)
            {
                if (line.PickedUnit != null)
                {
                    if (line.PickedUnit.Code.Equals(line.StockLine.Article.UniteStock.Code))
                    {
                        continue;
                    }
                    else
                    {
                        sameStockAndTransactionUnit = false;
                        break;
                    }
                }
                else if (!line.StockLine.UniteConditionnement.Code.Equals(line.StockLine.Article.UniteStock.Code))
                {
                    sameStockAndTransactionUnit = false;
                    break;
                }
            }

            // When every line uses the stock unit, the normal multi- or single-SSCC path applies;
            // otherwise lines go through per-unit handling.
            if (sameStockAndTransactionUnit)
            {
                if (this.IsMultiSSCC)
                {
                    this.PreparationMultiSSCC(pickedLines, preparationSheetLine);
                }
                else
                {
                    this.PreparationLignesMemeSSCC(pickedLines, preparationSheetLine);
                }
            }
            else
            {
                this.PreparationParLigneOuParUnite(pickedLines, preparationSheetLine);
            }
        }

        /// <summary>
        /// Sends one call per line and adds each line's quantity in the sheet unit to
        /// QuantitePreparee. A line failing the IsCongruent check throws after earlier lines were
        /// already sent and counted.
        /// </summary>
        protected virtual void PreparationMultiSSCC(List<PickedStockLine> pickedLines, PreparationSheetLine preparationSheetLine)
        {
            foreach (var line in pickedLines)
            {
                if (line.StockLine.UniteConditionnement.IsCongruent(this.IsPicking ? line.PickedQuantity : line.StockLine.QuantiteConditionnement))
                {
                    // Unpacking means taking part of the SSCC: picking 4 from an SSCC of 10 sends
                    // XCONTEX "3".
                    this.IsUnpacking = line.PickedQuantity != line.StockLine.QuantiteSSCC;
                    this.PreparePreparationSheetLine(preparationSheetLine, line);
                    // Same conversion as in PreparePreparationSheetLines: picked quantity times
                    // its unit coefficient over the sheet coefficient, or packing quantity times
                    // the stock coefficient when not picking.
                    preparationSheetLine.QuantitePreparee += this.IsPicking ? (line.PickedQuantity * line.PickedUnit.Coefficient) / preparationSheetLine.CoeffConditionnementStock : (line.StockLine.QuantiteConditionnement * line.StockLine.CoeffConditionnementStock) / preparationSheetLine.CoeffConditionnementStock;
                }
                else
                {
                    throw new Exception(message.ResourceManager.GetString("UnauthorizedNumberOfDecimalsForTheUnit", Config.SelectedLanguage) + Environment.NewLine + line.StockLine.UniteConditionnement.Code);
                }
            }
        }

        /// <summary>
        /// Every line is checked before anything is sent, so one unit-decimal failure means no call
        /// is made; then a single batched call runs.
        /// </summary>
        protected virtual void PreparationLignesMemeSSCC(List<PickedStockLine> pickedLines, PreparationSheetLine preparationSheetLine)
        {
            foreach (var line in pickedLines)
            {
                this.ControlDecimalAllowedOnUnit(line);
            }

            preparationSheetLine.QuantitePreparee += this.PreparePreparationSheetLines(preparationSheetLine, pickedLines);
        }

        /// <summary>
        /// Checks the picked quantity when picking, otherwise the packing quantity, against the
        /// packing unit's IsCongruent test, and throws with the unit code on failure.
        /// </summary>
        protected virtual void ControlDecimalAllowedOnUnit(PickedStockLine line)
        {
            if (!line.StockLine.UniteConditionnement.IsCongruent(this.IsPicking ? line.PickedQuantity : line.StockLine.QuantiteConditionnement))
            {
                throw new Exception(message.ResourceManager.GetString("UnauthorizedNumberOfDecimalsForTheUnit", Config.SelectedLanguage) + Environment.NewLine + line.StockLine.UniteConditionnement.Code);
            }
        }

        #endregion

        #region clear preparation

        /// <summary>
        /// Resets everything that ties the session to a pallet, so IsNewPalletDestination is false
        /// until a new pallet is generated or reused.
        /// </summary>
        public void ClearCurrentPallet()
        {
            this.NewPalletsList.Clear();
            this.CurrentPallet = null;
            this.DestinationPallet = null;
            this.IsNewPallet = false;
        }

        /// <summary>
        /// LoadTransaction reads PreparationLocation, so a sheet loaded after this call gets a null
        /// preparation location.
        /// </summary>
        public void ClearCurrentLocation()
        {
            this.PreparationLocation = null;
        }

        /// <summary>
        /// PreparePreparationSheetLine and PreparePreparationSheetLines then send an empty XPALNUM.
        /// </summary>
        public void ClearCurrentOverPacking()
        {
            this.CurrentOverPacking = null;
        }

        #endregion

        #region sscc palletization

        /// <summary>
        /// Asks XX1HPRPENC for the sheet's in-progress pallet and builds it for the user's site.
        /// </summary>
        public virtual Pallet GetPalletInProgress(PreparationSheet preparationSheet)
        {
            var subProgSimpleParams = new SubProgSimpleParams();
            subProgSimpleParams.Set("XUSER", User.Current.Code);
            subProgSimpleParams.Set("XSITE", User.Current.Site.Code);
            subProgSimpleParams.Set("XPRHNUM", preparationSheet.NumeroBonPreparation);
            var webService = new WebService("XX1HPRPENC", subProgSimpleParams);
            VerticalApp.WebServiceServerManager.Execute(webService);

            var palletCode = webService.GetField("XPALNUM");
            // An empty or null XPALNUM means no pallet is in progress and gives null.
            return !string.IsNullOrEmpty(palletCode) ? PalletFactory.New(palletCode, User.Current.Site) : null;
        }

        /// <summary>
        /// Null arguments are sent as null parameters rather than rejected; the answer isn't read.
        /// </summary>
        public virtual void StartPreparationSscc(PreparationSheet preparationSheet, Pallet pallet)
        {
            var subProgSimpleParams = new SubProgSimpleParams();
            subProgSimpleParams.Set("XUSER", User.Current.Code);
            subProgSimpleParams.Set("XSITE", User.Current.Site.Code);
            subProgSimpleParams.Set("XPRHNUM", preparationSheet != null ? preparationSheet.NumeroBonPreparation : null);
            subProgSimpleParams.Set("XPALNUM", pallet != null ? pallet.Code : null);
            var webService = new WebService("XX1HPRPSTR", subProgSimpleParams);
            VerticalApp.WebServiceServerManager.Execute(webService);
        }

        /// <summary>
        /// Same parameters as StartPreparationSscc, sent to XX1HPRPEND.
        /// </summary>
        public virtual void EndPreparationSscc(PreparationSheet preparationSheet, Pallet pallet)
        {
            var subProgSimpleParams = new SubProgSimpleParams();
            subProgSimpleParams.Set("XUSER", User.Current.Code);
            subProgSimpleParams.Set("XSITE", User.Current.Site.Code);
            subProgSimpleParams.Set("XPRHNUM", preparationSheet != null ? preparationSheet.NumeroBonPreparation : null);
            subProgSimpleParams.Set("XPALNUM", pallet != null ? pallet.Code : null);
            var webService = new WebService("XX1HPRPEND", subProgSimpleParams);
            VerticalApp.WebServiceServerManager.Execute(webService);
        }

        #endregion
    }
}

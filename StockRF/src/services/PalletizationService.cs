/*
 * Holds and drives the state of one palletization session: the current overpacking, its stock-line
 * transaction, an optional preparation transaction whose Document gets locked and unlocked, and
 * the destination found by DestinationControl. Most edits go through OverPackingService, which the
 * constructor gets from OverPackingServiceFactory. This class mirrors each added or removed
 * sub-packing in PalletizationTransaction.LinesTransaction and tracks unsaved changes in
 * IsPalletizationModified. The expected order is to load or generate the overpacking, load its
 * transaction, add or delete lines, check the destination, then validate or cancel. Whether a
 * change is saved at once depends on ModeControleGlobal and the option's palletization mode.
 */
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf.exceptions;
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.models.factories;
using com.jallarel.dotnet.stocksrf.models.interfaces;
using com.jallarel.dotnet.stocksrf.services.factories;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace com.jallarel.dotnet.stocksrf.services
{
    public class PalletizationService : IPalletizationService
    {
        #region Public constant
        /// <summary>
        /// Key strings exposed for other code; this class never reads them.
        /// </summary>
        public static string PalletizationServiceKey = "PalletizationServiceKey";
        public static string PalletizationSelectedOverpackingKey = "PalletizationSelectedOverpackingKey";
        public static string PalletizationSelectedPackagingKey = "PalletizationSelectedPackagingKey";
        #endregion

        #region Public property
        /// <summary>
        /// Loaded by LoadPalletizationTransaction from the current OverPacking; IsControlGlobal,
        /// DestinationControl, GetKeyFromDoubleScan and GetTransactionMessage dereference it
        /// directly, so it must be loaded before any of them.
        /// </summary>
        public virtual PalletizationTransaction PalletizationTransaction { get; set; }
        public virtual IOverPackingService OverPackingService { get; set; }
        /// <summary>
        /// Set only by DestinationControl, together with DestinationOverpacking; both are passed on
        /// to Cancel and Validate.
        /// </summary>
        public virtual Location DestinationLocation { get; set; }
        public virtual OverPacking DestinationOverpacking { get; set; }
        public OverPacking OverPacking { get; set; }
        public List<OverPacking> InProgressOverpackings { get; set; }
        /// <summary>
        /// Set true whenever a line is added or removed and reset by a successful
        /// SavePalletization; ValidatePalletization reads it to decide whether a global-control
        /// session still needs saving.
        /// </summary>
        public bool IsPalletizationModified { get; set; }
        public bool IsDoubleScanManaged { get; set; }

        // MANUTENTION
        public virtual PalletizationTransaction PalletizationPreparationTransaction { get; set; }
        public virtual IDocumentX3 Document
        {
            get
            {
                // Null when no preparation transaction has been loaded; LockDocument and
                // UnlockDocument then do nothing, and LoadInProgressOverpackings passes the null
                // on.
                return PalletizationPreparationTransaction?.Document;
            }
        }
        public virtual ICollection<Packaging> Packagings { get; set; }
        /// <summary>
        /// Read whenever an overpacking is built from a code (LoadOverPacking, DestinationControl),
        /// so it should be set before those calls.
        /// </summary>
        public virtual Packaging CurrentPackaging { get; set; }
        #endregion

        public PalletizationService()
        {
            // Only the overpacking service is created here; every other property starts null or
            // false.
            OverPackingService = OverPackingServiceFactory.New();
        }

        public virtual void LoadOverPacking(String palletCode)
        {
            this.OverPacking = OverPackingFactory.New(palletCode, false, CurrentPackaging);
        }

        public virtual void LoadPalletizationPreparationTransaction(string scan)
        {
            this.PalletizationPreparationTransaction = PalletizationTransactionFactory.GetStockLineFromPalletizationPreparation(scan);
        }

        public virtual bool IsOverpackingMode()
        {
            // True for both the stock and the BPBL overpacking modes, while
            // IsOverpackingPreparationMode accepts only BPBL, so the second implies the first.
            return NavigationManager.CurrentOption.ModePalettisation.Equals(StockRF.models.OptionRF.ModesSurConditionnement.SurConditionnementStock)
                || NavigationManager.CurrentOption.ModePalettisation.Equals(StockRF.models.OptionRF.ModesSurConditionnement.SurConditionnementBPBL);
        }

        public virtual bool IsOverpackingPreparationMode()
        {
            return NavigationManager.CurrentOption.ModePalettisation.Equals(StockRF.models.OptionRF.ModesSurConditionnement.SurConditionnementBPBL);
        }

        public virtual bool IsOverPackingValidated() {
            return this.OverPackingService.IsOverPackingValidated(OverPacking);
        }

        public virtual bool IsControlGlobal()
        {
            return this.PalletizationTransaction.ModeControleGlobal;
        }

        public virtual void UnvalidateOverPacking()
        {
            OverPackingService.Unvalidate(OverPacking, this);
        }

        public virtual void LoadPalletizationTransaction()
        {
            // Built from the current OverPacking, so LoadOverPacking or GenerateOverpacking must
            // run first.
            PalletizationTransaction = PalletizationTransactionFactory.GetStockLinesWithPackingTransaction(OverPacking);
        }

        public virtual bool IsUserAllowedToPrintSscc() {
            return User.Current.IsFunctionAuthorized(User.FunctionName.PrintSscc);
        }

        public virtual bool IsPackagingManaged()
        {
            return NavigationManager.CurrentOption.IsPackagingManaged;
        }

        public virtual void GenerateOverpacking()
        {
            OverPacking = OverPackingFactory.New(User.Current.Site, IsUserAllowedToPrintSscc(), string.Empty, 1);
        }

        public virtual void LoadInProgressOverpackings()
        {
            // Also reloaded on demand by the two scan lookups below whenever the list is null or
            // empty.
            InProgressOverpackings = OverPackingFactory.GetInProgressOverpackings(Document);
        }

        public virtual void SavePalletization()
        {
            // On failure a FunctionnalException carrying the localized SavePalletisationError text
            // is thrown and IsPalletizationModified keeps its value, so the changes still count as
            // unsaved.
            if (!OverPackingService.Save(OverPacking, this))
            {
                throw new FunctionnalException(translations.message.ResourceManager.GetString("SavePalletisationError", Config.SelectedLanguage));
            }
            IsPalletizationModified = false;
        }

        public virtual bool AreAllUpdateSaved()
        {
            // Returns false as soon as any element has RefuseParX3 set; an overpacking with no
            // elements counts as fully saved.
            if (OverPacking.Elements.Values.ToList().Count > 0)
            {
                if (OverPacking.Elements.Values.ToList().Exists(s => s.RefuseParX3))
                {
                    return false;
                }
            }

            return true;
        }

        public virtual void CancelPalletization(string destinationScan)
        {
            // Relies on the destination left by the last DestinationControl call.
            OverPackingService.Cancel(OverPacking, this, DestinationLocation, DestinationOverpacking);
        }

        public virtual bool ValidateOrCancelPalletization(bool isValidation, bool isModified, bool isSimpleUnvalidation) {
            return true;
        }

        public virtual void PrintOverpacking()
        {
            // Prints a single copy, passing the palletization transaction along.
            OverPackingService.Print(OverPacking, 1, PalletizationTransaction);
        }

        public virtual bool IsSubpackingExistsInOverpacking(SubPacking subpacking)
        {
            SubPacking existingSSCC;
            // Lookup is by the sub-packing's Code in the Elements dictionary; only presence
            // matters, and the found value is discarded.
            bool hasSubpacking = OverPacking.Elements.TryGetValue(subpacking.Code, out existingSSCC);
            return hasSubpacking;
        }

        public virtual void DeleteSubpackingLine(string subpackingCodeToDelete)
        {
            RemoveLineTransaction(subpackingCodeToDelete);
            // The removal is saved at once only outside global control and in an overpacking mode;
            // otherwise IsPalletizationModified stays true and saving is left to later calls.
            if(!IsControlGlobal() && IsOverpackingMode())
            {
                SavePalletization();
            }
        }

        public virtual void AddSubpackingLine(string subpackingCodeToAdd, Packaging subpackingPackaging)
        {
            try
            {
                // Order matters: create the sub-packing, add it to the overpacking through the
                // service, mirror it in the transaction lines, then save when not in global
                // control, in any palletization mode, unlike DeleteSubpackingLine.
                SubPacking subpacking = SubPackingFactory.New(OverPacking, subpackingCodeToAdd, subpackingPackaging);
                OverPackingService.AddSubpackingline(OverPacking, subpacking);
                AddNewLineTransaction(subpacking);
                if (!IsControlGlobal())
                {
                    SavePalletization();
                }
            }
            catch (FunctionnalException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                // For any exception other than FunctionnalException, the code is removed again
                // from both the overpacking and the transaction so neither keeps a half-added
                // sub-packing; a FunctionnalException, including the one SavePalletization throws,
                // is passed on without this cleanup.
                RemoveLineTransaction(subpackingCodeToAdd);
                throw ex;
            }
        }

        protected virtual void RemoveLineTransaction(string subpackingCodeToDelete)
        {
            // The service removal runs even when no transaction is loaded; the transaction lines
            // and the modified flag change only when one is.
            OverPackingService.DeleteSubpackingLine(OverPacking, subpackingCodeToDelete);
            if (PalletizationTransaction != null)
            {
                // Removes every line whose sub-packing code matches, so duplicate lines go
                // together.
                PalletizationTransaction.LinesTransaction.RemoveAll(e => e.SousConditionnement.Code.Equals(subpackingCodeToDelete));
                this.IsPalletizationModified = true;
            }
        }

        protected virtual void AddNewLineTransaction(SubPacking subpacking)
        {
            // Ten empty slots match the ten string arguments of ElementTransactionRF; only the
            // SSCC and packaging columns get filled, the rest stay empty.
            string[] form = new string[] { "", "", "", "", "", "", "", "", "", "" };
            int palletizationSSCCIndex = -1;
            int palletizationLinePackagingIndex = -1;
            if (PalletizationTransaction != null)
            {
                // All column formulas are scanned, and if a column appears twice the later index
                // wins. Example: formulas [A, SSCC column, B, packaging column] give indices 1 and
                // 3, so form[1] holds the sub-packing code and form[3] its packaging code.
                for (int i = 0; i < PalletizationTransaction.ColumnsFormula.Count; i++)
                {

                    // On récupère l'index de la colonne du SSCC
                    if (PalletizationTransaction.ColumnsFormula[i].Equals(ColumnConfig.PalletizationSSCCColumn))
                    {
                        palletizationSSCCIndex = i;
                    }

                    // On récupère l'index de la colonne du conditionnement
                    if (PalletizationTransaction.ColumnsFormula[i].Equals(ColumnConfig.PalletizationLinePackagingColumn))
                    {
                        palletizationLinePackagingIndex = i;
                    }
                }
            }

            // CAS : Il y a et on récupère celui du container
            if (palletizationSSCCIndex > -1)
            {
                form[palletizationSSCCIndex] = subpacking.Code;
            }

            // CAS : Il y a et on récupère celui du container
            if (palletizationLinePackagingIndex > -1)
            {
                form[palletizationLinePackagingIndex] = subpacking.PackagingCode;
            }

            this.PalletizationTransaction.LinesTransaction.Add(new ElementTransactionRF(form[0], form[1], form[2], form[3], form[4], form[5], form[6], form[7], form[8], form[9], subpacking));
            this.IsPalletizationModified = true;
        }

        public virtual void DeletePalletization()
        {
            OverPackingService.DeleteAllSubpackings(OverPacking);
            // Saved at once only when not in global control and in overpacking mode, as in
            // DeleteSubpackingLine.
            if (!PalletizationTransaction.ModeControleGlobal && IsOverpackingMode())
            {
                SavePalletization();
                IsPalletizationModified = false;
            }
            this.IsPalletizationModified = true;
        }

        public virtual void ValidatePalletization()
        {
            // In global control mode lines are not saved as they are added, so pending changes are
            // saved here first; outside it they were saved per line. Validation then uses the
            // destination found by DestinationControl, so that check should run beforehand.
            if (IsPalletizationModified && PalletizationTransaction.ModeControleGlobal)
            {
                SavePalletization();
            }
            OverPackingService.Validate(OverPacking, this, DestinationLocation, DestinationOverpacking);
        }

        public virtual void ValidateInProgressOverPackings() {
            // Loads only when the list is null; an empty list is kept and validates nothing,
            // unlike the scan lookups below, which also reload on empty.
            if (this.InProgressOverpackings == null) {
                this.LoadInProgressOverpackings();
            }
            foreach (OverPacking overpacking in this.InProgressOverpackings) {
                // Every in-progress overpacking is validated toward the same destination.
                OverPackingService.Validate(overpacking, this, DestinationLocation, DestinationOverpacking);
            }
        }

        public virtual bool DestinationControl(string scanDestination)
        {
            SubProgSimpleParams param = new SubProgSimpleParams();
            // Needs both the palletization transaction and the overpacking loaded, since their
            // codes are sent with the scan.
            param.Set("XTRANSAC", PalletizationTransaction.Code);
            param.Set("XSCAN", scanDestination);
            param.Set("XPP1", OverPacking.Code);
            param.Set("XFCY", User.Current.Site.Code);
            WebService wsPalletizationControlDestination = new WebService("XCTLCDTLOC", param);
            VerticalApp.WebServiceServerManager.Execute(wsPalletizationControlDestination);
            // A destination is kept only when the remote function returns a non-empty value.
            // Values from an earlier scan are cleared first, so only this scan decides the result.
            DestinationLocation = null;
            DestinationOverpacking = null;
            if (!String.IsNullOrEmpty(wsPalletizationControlDestination.GetField("XLOCDES")))
            {
                DestinationLocation = LocationFactory.New(wsPalletizationControlDestination.GetField("XLOCDES"));
            }
            if (!String.IsNullOrEmpty(wsPalletizationControlDestination.GetField("XPALDES")))
            {
                // The destination pallet is built with the current packaging, as in
                // LoadOverPacking.
                DestinationOverpacking = OverPackingFactory.New(wsPalletizationControlDestination.GetField("XPALDES"), false, CurrentPackaging);
            }
            // True when the remote check yields a location, a destination pallet, or both.
            return this.DestinationLocation != null || this.DestinationOverpacking != null;
        }

        public virtual void LockDocument()
        {
            // The web-service lock is taken first, then the application lock; unlocking follows
            // the same order, and both steps are skipped without a document.
            if (IsDocumentValid())
            {
                ManageWebServiceLock(this.Document, LockService.LockStatus.Lock);
                ManageApplicationLock(this.Document, LockService.LockStatus.Lock);
            }
        }

        public virtual void UnlockDocument()
        {
            if (IsDocumentValid())
            {
                ManageWebServiceLock(this.Document, LockService.LockStatus.Unlock);
                ManageApplicationLock(this.Document, LockService.LockStatus.Unlock);
            }
        }

        protected virtual void ManageWebServiceLock(IDocumentX3 document, LockService.LockStatus lockStatus)
        {
            SubProgSimpleParams param = new SubProgSimpleParams();
            param.Set("XUSER", User.Current.Code);
            param.Set("XSITE", User.Current.Site.Code);
            param.Set("XVCRNUM", document.Code);
            param.Set("XABREV", document.Type.Abbreviation);
            // Document code and type abbreviation identify what is locked; XSNS carries the status
            // converted to an integer by LockService, so one remote function serves both lock and
            // unlock.
            param.Set("XSNS", LockService.GetLockStatusInteger(lockStatus));
            WebService wsLockPalletizationDocument = new WebService("XGESLOCK", param);
            VerticalApp.WebServiceServerManager.Execute(wsLockPalletizationDocument);
        }

        protected virtual void ManageApplicationLock(IDocumentX3 document, LockService.LockStatus lockStatus)
        {
            if (lockStatus.Equals(LockService.LockStatus.Lock))
            {
                // Registers the document code with the application lock service together with a
                // callback that releases the remote lock, so whatever runs that callback also
                // frees the server-side lock.
                VerticalApp.LockService.LockElement(LockedElementFactory.New(document.Code, () =>
                {
                    ManageWebServiceLock(document, LockService.LockStatus.Unlock);
                }));
            }
            else
            {
                // Unlocking only removes the entry by code; the remote lock is released by the
                // separate ManageWebServiceLock call in UnlockDocument.
                VerticalApp.LockService.UnlockElement(document.Code);
            }
        }

        public virtual void LoadPackagingList(PackagingType packagingType)
        {
            Packagings = PackagingFactory.GetPackagingList(packagingType);
        }

        protected virtual bool IsDocumentValid()
        {
            return this.Document != null;
        }

        public virtual bool IsScanExistsInProgressOverpackings(string scan)
        {
            // Reloads when the list is null or empty, so with no in-progress overpackings every
            // call hits the loader again; matching is by exact code.
            if (this.InProgressOverpackings == null || this.InProgressOverpackings.Count.Equals(0))
            {
                LoadInProgressOverpackings();
            }
            return this.InProgressOverpackings.Exists(o => o.Code.Equals(scan));
        }

        public virtual OverPacking GetOverpackingByCodeInProgressOverpackings(string scan)
        {
            if (this.InProgressOverpackings == null || this.InProgressOverpackings.Count.Equals(0))
            {
                LoadInProgressOverpackings();
            }
            // Returns null when no in-progress overpacking has this code.
            return this.InProgressOverpackings.FirstOrDefault(o => o.Code.Equals(scan));
        }

        public virtual string GetKeyFromDoubleScan(string scan)
        {
            SubProgSimpleParams param = new SubProgSimpleParams();
            // Uses the palletization transaction's code, so that transaction must be loaded first;
            // the key returned is the XPALNUM field of the result.
            param.Set("XTRANSAC", this.PalletizationTransaction.Code);
            param.Set("XSITE", User.Current.Site.Code);
            param.Set("XUSER", User.Current.Code);
            param.Set("XSCAN", scan);
            WebService wsGetOverpackingDoubleKey = new WebService("XCODDBLSCA", param);
            VerticalApp.WebServiceServerManager.Execute(wsGetOverpackingDoubleKey);
            return wsGetOverpackingDoubleKey.GetField("XPALNUM");
        }

        public virtual string GetTransactionMessage()
        {
            // Returns the message stored on the loaded palletization transaction.
            return PalletizationTransaction.MessageRetour;
        }
    }
}

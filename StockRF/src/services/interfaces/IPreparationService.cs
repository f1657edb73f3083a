/*
 * Declares the preparation workflow over preparation sheets. The current transaction, sheet,
 * pallet, overpacking, destination pallet and location, context and lists of pallets, overpackings
 * and locations are held as properties. Many methods take no sheet or line argument, so these
 * properties act as shared context that callers fill before using them. The service loads stock
 * lines to prepare or cancel from scans, checks destinations and picked quantities, prepares sheet
 * lines, and handles the start and end of SSCC preparation together with sheet locks. The SSCC
 * print overloads receive an IPalletService as an argument instead of holding one.
 */
using com.jallarel.dotnet.stocksrf.models;
using System.Collections.Generic;

namespace com.jallarel.dotnet.stocksrf.services.interfaces
{
    public interface IPreparationService
    {
        PreparationTransaction PreparationTransaction { get; set; }
        PreparationSheet PreparationSheet { get; set; }
        Pallet CurrentPallet { get; set; }
        OverPacking CurrentOverPacking { get; set; }
        Pallet DestinationPallet { get; set; }
        Location DestinationLocation { get; set; }
        List<Pallet> NewPalletsList { get; set; }
        TransactionRfBase.Contexts Context { get; set; }
        List<Location> LocationLines { get; set; }
        Location PreparationLocation { get; set; }
        List<Pallet> PalletsList { get; }
        List<OverPacking> OverPackingsList { get; }
        List<Location> PreparationLocationsList { get; set; }
        Pallet PalletToCancel { get; set; }
        bool IsNewPallet { get; set; }
        /// <summary>
        /// ControlMessages is settable, while FirstControlMessage is read-only.
        /// </summary>
        List<string> ControlMessages { get; set; }
        string FirstControlMessage { get; }
        bool IsMultiSSCC { get; set; }
        bool IsMonoItem { get; set; }
        bool IsPicking { get; set; }
        bool IsUnpacking { get; set; }
        bool IsSsccMultiPreparation { get; set; }
        List<PreparationSheet> PreparationSheetList { get; set; }

        bool IsPreparationCancellation();
        void LoadTransaction(string scan);
        bool PrintSsccStart(IPalletService palletService);
        bool PrintSsccEnd(IPalletService palletService);
        /// <summary>
        /// Two overloads exist, one that receives the pallet service and one that does not.
        /// </summary>
        void GenerateNewSsccStart(IPalletService palletService);
        void GenerateNewSsccStart();
        /// <summary>
        /// Obsolete with the error flag set, so the single-scan form cannot be compiled; the
        /// overload below with scan and scan2 is the one to call.
        /// </summary>
        [System.Obsolete("Utiliser méthode avec 2 paramètres scan", true)]
        void LoadStockLinesToCancel(string scan, PreparationSheet preparationSheet);
        void LoadStockLinesToCancel(string scan, string scan2, PreparationSheet preparationSheet);
        /// <summary>
        /// The same rule holds as for cancellation: only the two-scan overload that follows can be
        /// called.
        /// </summary>
        [System.Obsolete("Utiliser méthode avec 2 paramètres scan", true)]
        void LoadStockLinesToPrepare(string scan, PreparationSheet preparationSheet);
        void LoadStockLinesToPrepare(string scan, string scan2, PreparationSheet preparationSheet);
        bool IsValidatableByScan();
        void LoadLocationLines();
        void ReallocatePreparationSheetLine(PreparationSheetLine line);
        bool ControlDestination(string scanDestination, bool isMultiSscc, Item item);
        bool ControlScanPalletToCancel(string scanPallet);
        void LoadInProgressPalletList(PreparationSheet preparationSheet);
        void LoadOverPackingList(PreparationSheetLine preparationSheetLine);
        /// <summary>
        /// Each quantity check takes one PickedStockLine and returns a bool, so each rule can be
        /// tested per line on its own.
        /// </summary>
        bool IsValidPickedQuantityUnpacking(PickedStockLine line);
        bool IsValidPickedQuantityDecimal(PickedStockLine line);
        bool IsValidPickedQuantityMaximum(PickedStockLine line);
        /// <summary>
        /// Locks come in two pairs on a single sheet, plain and application-level, and
        /// UnlockPreparationSheetList releases a whole list in one call.
        /// </summary>
        void LockPreparationSheet(PreparationSheet preparationSheet);
        void UnlockPreparationSheet(PreparationSheet preparationSheet);
        void UnlockPreparationSheetList(List<PreparationSheet> preparationSheets);
        void ManageAppLock(PreparationSheet preparationSheet);
        void ManageAppUnlock(PreparationSheet preparationSheet);
        bool ControlLines(List<PickedStockLine> lines);
        List<PickedStockLine> GetTransferableLines(List<PickedStockLine> lines);
        /// <summary>
        /// Builds a string-keyed map of decimals from lines of the kind that GetTransferableLines
        /// returns.
        /// </summary>
        Dictionary<string, decimal> GetTransferablePallets(List<PickedStockLine> transferableLines);
        void PreparePreparationSheetLine(PreparationSheetLine preparationSheetLine, PickedStockLine pickedStockLine);
        /// <summary>
        /// Returns a decimal, unlike the single-line PreparePreparationSheetLine, which returns
        /// nothing.
        /// </summary>
        decimal PreparePreparationSheetLines(PreparationSheetLine preparationSheetLine, List<PickedStockLine> pickedStockLines);
        void PrepareSheetLine(PreparationSheetLine preparationSheetLine, List<PickedStockLine> pickedLines);
        bool IsPalletisationOptionEnabled();
        bool IsDetailAccessible();
        string GetTransactionMessage();
        bool IsFullAllocatedHeterogeneousPallet();
        bool IsNewPalletDestination(string codeDestination);
        /// <summary>
        /// These three calls take the same picked lines and sheet line; two return checks and
        /// GetTotalQuantityToPrepare returns the decimal amount.
        /// </summary>
        bool IsPickedLinesQuantityDisponible(
            List<PickedStockLine> pickedLines, PreparationSheetLine preparationSheetLine);
        bool IsTotalQuantityToPrepareValid(
            List<PickedStockLine> pickedLines, PreparationSheetLine preparationSheetLine);
        decimal GetTotalQuantityToPrepare(
            List<PickedStockLine> pickedLines,
            PreparationSheetLine preparationSheetLine
            );
        /// <summary>
        /// Returns a ResultMessage rather than a bool, so callers read the outcome from that
        /// object.
        /// </summary>
        ResultMessage PrepareLines(List<PickedStockLine> linesList, PreparationSheetLine preparationSheetLine);
        void ClearCurrentPallet();
        void ClearCurrentLocation();
        void ClearCurrentOverPacking();
        /// <summary>
        /// Both checks take the same list type that GetTransferableLines returns.
        /// </summary>
        bool AreLinesMonoItem(List<PickedStockLine> transferableLines);
        bool AreLinesMonoPallet(List<PickedStockLine> transferableLines);
        Pallet GetPalletInProgress(PreparationSheet preparationSheet);
        /// <summary>
        /// Start and end of SSCC preparation take the same sheet and pallet pair.
        /// </summary>
        void StartPreparationSscc(PreparationSheet preparationSheet, Pallet pallet);
        void EndPreparationSscc(PreparationSheet preparationSheet, Pallet pallet);
    }
}

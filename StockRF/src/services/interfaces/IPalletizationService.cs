/*
 * Keeps palletization state across calls and exposes actions on that state: the current
 * transactions, the overpacking, the destination location and overpacking, the document, the
 * packagings and flags for unsaved changes and double scans. Most actions, such as
 * ValidatePalletization, SavePalletization, PrintOverpacking and LockDocument, take no overpacking
 * or document argument, so that context lives in these properties and must be loaded or set before
 * they are called. IOverPackingService methods take an IPalletizationService for the same reason.
 */
using System.Collections.Generic;
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.models.interfaces;

namespace com.jallarel.dotnet.stocksrf.services.interfaces
{
    /// <summary>
    /// Service dédié à la palettisation : conteneurs externes, conteneurs internes, paquets et produit
    /// </summary>
    public interface IPalletizationService
    {
        PalletizationTransaction PalletizationTransaction { get; set; }
        PalletizationTransaction PalletizationPreparationTransaction { get; set; }
        OverPacking OverPacking { get; set; }
        /// <summary>
        /// Read-only from outside; the list is exposed only for reading, and the scan lookups near
        /// the end take a scan string to search in-progress overpackings.
        /// </summary>
        List<OverPacking> InProgressOverpackings { get; }
        bool IsPalletizationModified { get; set; }
        bool IsDoubleScanManaged { get; set; }
        Location DestinationLocation { get; set; }
        OverPacking DestinationOverpacking { get; set; }
        IDocumentX3 Document { get; }
        ICollection<Packaging> Packagings { get; }
        Packaging CurrentPackaging { get; set; }
        /// <summary>
        /// This loader takes no code, while LoadOverPacking and
        /// LoadPalletizationPreparationTransaction each take a pallet code string.
        /// </summary>
        void LoadPalletizationTransaction();
        void LoadOverPacking(string palletCode);
        void LoadPalletizationPreparationTransaction(string palletCode);
        void UnvalidateOverPacking();
        bool IsOverpackingMode();
        bool IsOverpackingPreparationMode();
        bool IsOverPackingValidated();
        bool IsControlGlobal();
        bool IsPackagingManaged();
        bool IsUserAllowedToPrintSscc();
        void GenerateOverpacking();
        void LoadInProgressOverpackings();
        void SavePalletization();
        bool AreAllUpdateSaved();
        void CancelPalletization(string destinationScan);
        void PrintOverpacking();
        bool IsSubpackingExistsInOverpacking(SubPacking subpacking);
        void DeleteSubpackingLine(string subpackingCodeToDelete);
        void ValidatePalletization();
        void ValidateInProgressOverPackings();
        void AddSubpackingLine(string subpackingCodeToAdd, Packaging subpackingPackaging);
        void DeletePalletization();
        bool DestinationControl(string scanDestination);
        /// <summary>
        /// LockDocument and UnlockDocument take no argument and so act on the Document property.
        /// </summary>
        void LockDocument();
        void UnlockDocument();
        void LoadPackagingList(PackagingType packagingType);
        bool IsScanExistsInProgressOverpackings(string scan);
        OverPacking GetOverpackingByCodeInProgressOverpackings(string scan);
        /// <summary>
        /// Takes the raw scan string; IsDoubleScanManaged is the settable flag exposed alongside
        /// it.
        /// </summary>
        string GetKeyFromDoubleScan(string scan);
        string GetTransactionMessage();
    }
}

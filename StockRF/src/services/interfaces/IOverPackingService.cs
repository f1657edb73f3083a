/*
 * Declares operations on one overpacking: printing, a string-keyed view of its sub-packings,
 * adding and removing sub-packing lines, validation state, saving, cancelling and a stock
 * existence check. Validate, Unvalidate, Save and Cancel each take an IPalletizationService.
 * Validate and Cancel also take a destination location and a destination overpacking, so callers
 * must have the palletization context at hand before calling them.
 */
using com.jallarel.dotnet.stocksrf.models;
using System.Collections.Generic;

namespace com.jallarel.dotnet.stocksrf.services.interfaces
{
    public interface IOverPackingService
    {
        void Print(OverPacking overPacking, int pNombreEditions, TransactionRfBase transaction);
        Dictionary<string, SubPacking> GetSubPackingDictionary(OverPacking overPacking);
        List<OverPacking> GetOverPackingsListFromContext(PreparationTransaction preparationTransaction, PreparationSheetLine preparationSheetLine);
        bool IsOverPackingValidated(OverPacking overpacking);
        /// <summary>
        /// Marked obsolete with the error flag set, so any call fails to compile; the message
        /// points to PalletizationService.LoadInProgressOverpackings and a check of the returned
        /// lines.
        /// </summary>
        [System.Obsolete("Remplacé par PalletizationService.LoadInProgressOverpackings() et verification lignes retournées", true)]
        bool ExistePalettisationEnCours();
        void Validate(OverPacking overpacking,
            IPalletizationService palletizationService,
            Location destinationLocation, OverPacking destinationOverpacking);
        void Unvalidate(OverPacking overPacking, 
            IPalletizationService palletizationService);
        /// <summary>
        /// Save reports its outcome as a bool, while Validate, Unvalidate and Cancel return
        /// nothing.
        /// </summary>
        bool Save(OverPacking overpacking, IPalletizationService palletizationService);
        void Cancel(OverPacking overPacking, 
            IPalletizationService palletizationService,
            Location destinationLocation, OverPacking destinationOverpacking);
        void AddSubpackingline(OverPacking overpacking, SubPacking subpacking);
        void DeleteSubpackingLine(OverPacking overpacking, string subpackingCodeToDelete);
        void DeleteAllSubpackings(OverPacking overpacking);
        bool IsOverPackingExistInStock(OverPacking overPacking);
    }
}

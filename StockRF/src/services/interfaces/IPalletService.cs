/*
 * Declares SSCC pallet operations: generating a pallet for a site, start and regular label
 * printing, cancellation to a location, and queries on prepared and in-progress pallets for a
 * preparation sheet.
 */
using com.jallarel.dotnet.stocksrf.models;
using System.Collections.Generic;

namespace com.jallarel.dotnet.stocksrf.services.interfaces
{
    public interface IPalletService   
    {
        void Cancellation(Pallet pallet, Location destinationLocation, bool isNorme128);
        void PrintSscc(Pallet pallet, int pNombreEditions, TransactionRfBase transaction);
        bool IsAlreadyPrepared(Pallet pallet, PreparationSheet preparationSheet, bool isNorme128);
        List<Pallet> GetInProgressPalletList(PreparationSheet preparationSheet);
        Pallet GenerateNewSscc(Site site);
        /// <summary>
        /// The argument order differs from PrintSscc: here the transaction comes before the int
        /// count.
        /// </summary>
        void PrintStartSscc(Pallet pallet, Site pSite, TransactionRfBase transaction, int pNombreEditions);
        bool IsSSCCPrintedOnGeneration();
    }
}

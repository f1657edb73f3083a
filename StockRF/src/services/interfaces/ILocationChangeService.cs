/*
 * Declares a stateful contract for moving picked stock lines to another location. Properties hold
 * the current transaction, destination location and pallet, mode flags and accumulated control
 * messages. Methods check picked quantities and the scanned destination, load transactions from
 * scans, narrow lines to transferable ones and execute the move for one or many lines.
 */
using System;
using System.Collections.Generic;
using com.jallarel.dotnet.stocksrf.models;

namespace com.jallarel.dotnet.stocksrf.services.interfaces
{
    public interface ILocationChangeService
    {
        LocationChangeTransaction LocationChangeTransaction { get; set; }
        Location DestinationLocation { get; set; }
        Pallet DestinationPallet { get; set; }
        bool IsMultiSSCC { get; set; }
        bool IsMonoItem { get; set; }
        List<string> ControlMessages { get; set; }
        /// <summary>
        /// Read-only, unlike ControlMessages, so implementations must derive it rather than let
        /// callers set it.
        /// </summary>
        string FirstControlMessage { get; }
        ListToMove ListToMove { get; set; }
        ListToMoveLine ListToMoveLine { get; set; }
        bool IsPicking { get; set; }
        bool IsUnpacking { get; set; }

        bool IsValidPickedQuantityUnpacking(PickedStockLine line);
        bool IsValidPickedQuantityDecimal(PickedStockLine line);
        bool IsValidPickedQuantityMaximum(PickedStockLine line);
        bool ControlLines(List<PickedStockLine> lines);
        bool ControlDestination(string scanDestination, bool isMultiSscc, Item item);

        /// <summary>
        /// Passing true to Obsolete makes any call to this overload a compile-time error, so
        /// callers must use the two-scan overload below.
        /// </summary>
        [Obsolete("Utiliser méthode avec 2 paramètres scan", true)]
        LocationChangeTransaction GetMassTransfertLines(string scan);
        LocationChangeTransaction GetMassTransfertLines(string scan, String scan2);

        void LocationChangeExecute(List<PickedStockLine> pickedStockLines);
        void LocationChangeExecute(PickedStockLine pickedStockLine);

        /// <summary>
        /// The same compile-time block applies here, leaving only the two-scan LoadTransaction
        /// callable.
        /// </summary>
        [Obsolete("Utiliser méthode avec 2 paramètres scan", true)]
        void LoadTransaction(string scan);
        void LoadTransaction(string scan, string scan2);

        void ExcludeTransactionLinesWithOtherArticle(Item item);
        List<PickedStockLine> GetTransferableLines(List<PickedStockLine> lines);
        /// <summary>
        /// Takes the transferable lines, as returned by GetTransferableLines, and returns decimal
        /// values keyed by string.
        /// </summary>
        Dictionary<string, decimal> GetTransferablePallets(List<PickedStockLine> transferableLines);
        string GetTransactionMessage();
        bool AreLinesMonoItem(List<PickedStockLine> transferableLines);
        bool AreLinesMonoPallet(List<PickedStockLine> transferableLines);
    }
}

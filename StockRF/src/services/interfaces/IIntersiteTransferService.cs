/*
 * Holds an intersite transfer flow as settable state (transaction, selected transfer, transfer
 * list, stock lines, a navigation target) and exposes its steps: listing transfers for a
 * destination site, loading a transaction from two scans, processing scans, cancelling,
 * validating, deleting, and reading the transaction message.
 */
using System.Collections.Generic;
using com.jallarel.dotnet.stocksrf.models;

namespace com.jallarel.dotnet.stocksrf.services.interfaces
{
    public interface IIntersiteTransferService
    {
        IntersiteTransferTransaction IntersiteTransferTransaction { get; set; }
        IntersiteTransfer IntersiteTransfer { get; set; }
        List<IntersiteTransfer> IntersiteTransferList { get; set; }
        List<StockLine> IntersiteTransferLines { get; set; }
        string NavigationDetailToList { get; set; }
        List<IntersiteTransfer> DoGetIntersiteTransferList(string pSiteDestination);
        void SetTransaction(string scan, string scan2);
        bool AreStockLinesAlreadyIntegrated();
        void CancelScannedStockLines();
        void ProcessIntersiteTransferScan();
        void ValidateIntersiteTransfer();
        void DeleteIntersiteTransfer(string pTransferNumber);
        string GetTransactionMessage();
    }
}

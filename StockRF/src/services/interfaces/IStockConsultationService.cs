/*
 * Declares stock consultation that loads its transaction either from scans or from an
 * IStockConsultable document, and exposes that transaction through a settable property.
 */
using com.jallarel.dotnet.stocksrf.models.interfaces;
using StockRF.models;

namespace com.jallarel.dotnet.stocksrf.services.interfaces
{
    public interface IStockConsultationService
    {
        StockConsultationTransaction StockConsultationTransaction { get; set; }

        /// <summary>
        /// Obsolete with the error flag set; callers use the two-scan overload below.
        /// </summary>
        [System.Obsolete("Utiliser méthode avec 2 paramètres scan", true)]
        void LoadTransaction(string scan);
        void LoadTransaction(string scan, string scan2);
        void LoadTransactionFromDocument(IStockConsultable origineDocument);
        string GetTransactionMessage();
    }
}

/*
 * Holds a stock consultation transaction built by StockConsultationTransactionFactory, either from
 * one or two scans or from a consultable document, and exposes its return message. The static keys
 * name values passed between pages.
 */
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.models.factories;
using com.jallarel.dotnet.stocksrf.models.interfaces;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using StockRF.models;
using System;

namespace com.jallarel.dotnet.stocksrf.services
{
    public class StockConsultationService : IStockConsultationService
    {
        // constantes de passage de parametres à travers les pages
        public static string StockConsultationServiceKey = "StockConsultationServiceKey";
        public static string StockConsultationReturnKey = "StockConsultationReturnKey";
        public static string StockConsultationScanOriginKey = "StockConsultationScanOriginKey";
        public static string StockConsultationItemKey = "StockConsultationItemKey";

        public virtual StockConsultationTransaction StockConsultationTransaction { get; set; }
        
        /// <summary>
        /// Marked obsolete as an error, so any call to it fails to compile. It forwards with an
        /// empty second scan.
        /// </summary>
        [Obsolete("Utiliser méthode avec 2 paramètres scan", true)]
        public virtual void LoadTransaction(string scan)
        {
            this.LoadTransaction(scan, string.Empty);
        }
        /// <param name="scan">Code article ou scan</param>
        /// <param name="scan2">Code dépot ou emplacement</param>
        public virtual void LoadTransaction(string scan, string scan2)
        {
            // A null or empty first scan loads nothing and keeps the previous transaction.
            if (!string.IsNullOrEmpty(scan))
            {
                StockConsultationTransaction = StockConsultationTransactionFactory
                    .GetStockConsultationTransaction(scan, scan2);
            }
        }

        public virtual void LoadTransactionFromDocument(IStockConsultable origineDocument)
        {
            StockConsultationTransaction = StockConsultationTransactionFactory
                .GetStockConsultationTransactionFromDocument(origineDocument);
        }

        public virtual string GetTransactionMessage()
        {
            // Needs a transaction loaded first, because the property is dereferenced without a
            // null check.
            return StockConsultationTransaction.MessageRetour; 
        }
    }
}

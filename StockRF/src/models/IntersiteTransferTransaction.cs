/*
 * Transaction for intersite transfers that adds a scanned value, a destination site string and an
 * automatic-receipt flag to TransactionRfBase, passing every constructor argument straight to the
 * base.
 */
using System;
using System.Collections.Generic;
using StockRF.models;

namespace com.jallarel.dotnet.stocksrf.models
{
    public class IntersiteTransferTransaction : TransactionRfBase
    {
        public String Scan { get; set; }
        public String IntersiteTransferDestinationSite { get; set; }
        public Boolean IntersiteTransferAutomaticReceipt { get; set; }

        public IntersiteTransferTransaction(String code,
            String libelle,
            OptionRF option,
            TypesOperation typeOperation,
            OriginesScan origineScan,
            bool norme128,
            List<string> libelles,
            List<int> largeursColonne,
            MouvementValidationTypes validationMouvement,
            ParamImpressionSSCC impressionSSCC,
            List<string> headerFields,
            List<ElementTransactionRF> linesTransaction,
            TableTypes tableType) : base(code, libelle, option, typeOperation, origineScan, norme128, libelles,
            largeursColonne, validationMouvement, impressionSSCC, headerFields, linesTransaction, tableType)
        {
        }

        /// <summary>
        /// Builds a new list in row order from each row's LigneStock; rows without a stock line add
        /// null entries, so the list has as many entries as LinesTransaction.
        /// </summary>
        public virtual List<StockLine> GetLignesStock()
        {
            List<StockLine> lignesStock = new List<StockLine>();

            foreach (ElementTransactionRF element in LinesTransaction)
            {
                lignesStock.Add(element.LigneStock);
            }

            return lignesStock;
        }
    }
}

/*
 * Extends TransactionRfBase with two free string state properties for SSCC stock consultation, and
 * passes every constructor argument unchanged to the base.
 */
using com.jallarel.dotnet.stocksrf.models;
using System.Collections.Generic;

namespace StockRF.models
{
    /// <summary>
    /// Transaction spécifique à la consultation des stocks par SSCC
    /// </summary>
    public class StockConsultationTransaction : TransactionRfBase
    {
        /// <summary>
        /// Both properties start null and are not set by the constructor; callers assign them after
        /// creation.
        /// </summary>
        public string EtatDebutSscc { get; set; }
        public string EtatSsccConditionnement { get; set; }
        public StockConsultationTransaction(string code, string libelle, OptionRF option, TypesOperation typeOperation, OriginesScan origineScan, bool norme128, List<string> libelles, List<int> largeursColonne, MouvementValidationTypes validationMouvement, ParamImpressionSSCC impressionSSCC, List<string> headerFields, List<ElementTransactionRF> linesTransaction, TableTypes tableType)
            : base(code, libelle, option, typeOperation, origineScan, norme128, libelles, largeursColonne, validationMouvement, impressionSSCC, headerFields, linesTransaction, tableType)
        { }
    }
}

/*
 * Reception-specific RF transaction that passes all of its configuration unchanged to
 * TransactionRfBase. It adds only two pieces of settable state: EtatDebutSSCC and a flag telling
 * whether the last scan was incorrect, both left at their defaults by the constructor.
 */
using System.Collections.Generic;

namespace com.jallarel.dotnet.stocksrf.models
{
    public class ReceptionExpectedTransaction : TransactionRfBase
    {
        public string EtatDebutSSCC { get; set; }
        public bool IsLastScanIncorrect { get; set; }
        public ReceptionExpectedTransaction(string code, string libelle, StockRF.models.OptionRF option, TypesOperation typeOperation, OriginesScan origineScan, bool norme128, List<string> libelles, List<int> largeursColonne, MouvementValidationTypes validationMouvement, ParamImpressionSSCC impressionSSCC, List<string> headerFields, List<ElementTransactionRF> linesTransaction, TableTypes tableType) : base(code, libelle, option, typeOperation, origineScan, norme128, libelles, largeursColonne, validationMouvement, impressionSSCC, headerFields, linesTransaction, tableType)
        {
        }
    }
}

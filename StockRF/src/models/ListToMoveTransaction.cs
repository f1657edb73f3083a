/*
 * Extends the base RF transaction with settings used when processing lists to move. These cover
 * origin and destination stock statuses, one-to-many transfer and preparer options, a blocking
 * status for larger quantities, SSCC printing and creation flags, a movement code, and unit-change
 * and entry-screen settings.
 */
using StockRF.models;
using System.Collections.Generic;

namespace com.jallarel.dotnet.stocksrf.models
{
    public class ListToMoveTransaction : TransactionRfBase
    {
        public string StatutStockOrigine { get; set; }
        public string StatutStockDestination { get; set; }
        public bool Transfert1VersN { get; set; }
        public bool UnToutPreparateur { get; set; }
        public bool AvecSansPreparateur { get; set; }
        public OptionRF.StatutBlocage StatutBlocageQuantiteSuperieure { get; set; }
        public bool EditionAutoSSCC { get; set; }
        public bool CreationSSCCDeconditionnement{ get; set; }
        public bool MultiSSCC { get; set;  }
        public string CodeMouvement { get; set; }
        public bool AutorisationChangementUnit { get; set; }
        public bool ParametrageEnTeteDetail { get; set; }
        public bool ParametrageDetail { get; set; }
        /// <summary>
        /// Only forwards its arguments to TransactionRfBase, so every property here starts at its
        /// default value (null, false or the enum's zero value) until set.
        /// </summary>
        public ListToMoveTransaction(string code, string libelle, OptionRF option, TypesOperation typeOperation, OriginesScan origineScan, bool norme128, List<string> libelles, List<int> largeursColonne, MouvementValidationTypes validationMouvement, ParamImpressionSSCC impressionSSCC, List<string> headerFields, List<ElementTransactionRF> linesTransaction, TableTypes tableType) : base(code, libelle, option, typeOperation, origineScan, norme128, libelles, largeursColonne, validationMouvement, impressionSSCC, headerFields, linesTransaction, tableType)
        {
        }
    }
}

/*
 * Extends the base RF transaction with settings for location changes. These cover origin and
 * destination stock statuses, the SSCC starting state, printing and creation flags, the mode for
 * new SSCCs, the entry mode, a movement code, unit-change and screen options, and a list of picked
 * stock lines. ModesNvSSCCDeconditionnement and ModesDeSaisie are nested in TransactionRfBase and
 * reached through the using static directive.
 */
using System.Collections.Generic;
using static com.jallarel.dotnet.stocksrf.models.TransactionRfBase;

namespace com.jallarel.dotnet.stocksrf.models
{
    public class LocationChangeTransaction: TransactionRfBase
    {
        public string StatutStockOrigine { get; set; }
        public string StatutStockDestination { get; set; }
        public string EtatDebutSscc { get; set; }
        public bool EditionAutoSSCC { get; set; }
        public bool CreationSSCCDeconditionnement { get; set; }
        public ModesNvSSCCDeconditionnement ModeNvSSCCDeconditionnement { get; set; }
        public bool MultiSSCC { get; set; }
        public ModesDeSaisie ModeDeSaisie { get; set; }
        public string CodeMouvement { get; set; }
        public bool AutorisationChangementUnit { get; set; }
        public bool ParametrageEnTeteDetail { get; set; }
        public bool ParametrageDetail { get; set; }



        /// <summary>
        /// Created empty by the constructor, so it is non-null unless a caller assigns null.
        /// </summary>
        public List<PickedStockLine> PickedStockLines { get; set; }


        public LocationChangeTransaction(string code, string libelle, StockRF.models.OptionRF option, TypesOperation typeOperation, OriginesScan origineScan, bool norme128, List<string> libelles, List<int> largeursColonne, MouvementValidationTypes validationMouvement, ParamImpressionSSCC impressionSSCC, List<string> headerFields, List<ElementTransactionRF> linesTransaction, TableTypes tableType) : base(code, libelle, option, typeOperation, origineScan, norme128, libelles, largeursColonne, validationMouvement, impressionSSCC, headerFields, linesTransaction, tableType)
        {
            PickedStockLines = new List<PickedStockLine>();
        }
    }
}

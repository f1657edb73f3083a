/*
 * Extends TransactionRfBase with the settings used during a preparation: identification principle,
 * entry mode, SSCC states, palletisation options, SSCC creation and printing choices, whether unit
 * changes are allowed and the movement code. It also carries the picked stock lines and
 * preparation sheet lines being processed. The constructor passes all its arguments to the base
 * class unchanged.
 */
using com.jallarel.dotnet.stockrf.webservices;
using StockRF;
using StockRF.models;
using System;
using System.Collections.Generic;
using static StockRF.models.OptionRF;

namespace com.jallarel.dotnet.stocksrf.models
{
    public class PreparationTransaction : TransactionRfBase
    {
        #region Properties
        public PreparationPrincipeIdentification PrincipeIdentification { get; set; }
        public PreparationModeDeSaisie PreparationModeDeSaisie { get; set; }
        public String PreparationCode { get; set; }
        public int NumeroLigneBPEligible { get; set; }
        public int LigneBPEligible { get; set; }
        public string EtatDebutSscc { get; set; }
        public string EtatSsccConditionnement { get; set; }
        public string OptionPalettisation { get; set; }
        public Boolean EditionAutoSSCC { get; set; }
        public Boolean CreationSSCCDeconditionnement { get; set; }
        public ModesNvSSCCDeconditionnement ModeNvSSCCDeconditionnement { get; set; }
        public Boolean MultiSSCC { get; set; }
        public string CodeMouvement { get; set; }
        public Boolean AutorisationChangementUnit { get; set; }
        public List<PickedStockLine> PickedStockLines { get; set; }
        public List<PreparationSheetLine> PreparationSheetLines { get; set; }

        public bool IsDetailAccessible { get; set; }
        public bool IsFullAllocatedHeterogeneousPallet { get; set; }
        public bool IsButtonStartSsccRequired { get; set; }
        #endregion

        #region Constructeur
        public PreparationTransaction(string code, string libelle, OptionRF option, TypesOperation typeOperation, OriginesScan origineScan, Boolean norme128,
                    List<string> libelles, List<int> largeursColonne, MouvementValidationTypes validationMouvement, ParamImpressionSSCC impressionSSCC,
                    List<string> headerFields, List<ElementTransactionRF> linesTransaction, TableTypes tableType)
            : base(code, libelle, option, typeOperation, origineScan, norme128, libelles, largeursColonne, validationMouvement, impressionSSCC, headerFields, linesTransaction, tableType)
        {
            // Starting with an empty list lets callers add picked lines straight away.
            // PreparationSheetLines is not created here and stays null until it is assigned.
            this.PickedStockLines = new List<PickedStockLine>();
        }
        #endregion
    }
}

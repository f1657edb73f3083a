/*
 * Holds the data of a truck loading operation. TruckLoadingHeader carries document, customer,
 * carrier and tour codes as plain settable strings, and TruckLoadingLine links a stock line to a
 * preparation sheet. TruckLoadingTransaction adds its own line list and two SSCC state strings on
 * top of TransactionRfBase. Its constructor only forwards its arguments, so the header texts and
 * columns are built by the base constructor.
 */
using System.Collections.Generic;
using StockRF.models;

namespace com.jallarel.dotnet.stocksrf.models
{
    #region TruckLoadingHeader

    public class TruckLoadingHeader
    {
        public virtual string DocumentCode { get; set; }
        public virtual string ShipmentDateCode { get; set; }
        public virtual string CustomerCode { get; set; }
        public virtual string CustomerName { get; set; }
        public virtual string PostalCode { get; set; }
        public virtual string CityCode { get; set; }
        public virtual string CarrierCode { get; set; }
        public virtual string TourCode { get; set; }

    }

    #endregion

    #region TruckLoadingLine

    public class TruckLoadingLine
    {
        /// <summary>
        /// The stock line is fixed at construction; only the preparation sheet reference can be
        /// replaced later.
        /// </summary>
        protected readonly StockLine _StockLine;
        protected PreparationSheet _PreparationSheetReference;
        protected string _PalletCode;

        public StockLine StockLine { get { return _StockLine; } }
        public PreparationSheet PreparationSheetReference { get { return _PreparationSheetReference; } set { _PreparationSheetReference = value; } }

        public TruckLoadingLine(StockLine stockLine, PreparationSheet preparationSheetReference)
            : base()
        {
            _StockLine = stockLine;
            _PreparationSheetReference = preparationSheetReference;
        }

    }

    #endregion

    #region TruckLoadingTransaction
    public class TruckLoadingTransaction: TransactionRfBase
    {
        #region Properties

        public string EtatDebutSscc { get; set; }
        public string EtatSsccConditionnement { get; set; }
        /// <summary>
        /// Lines is separate from the inherited LinesTransaction and is not filled by the
        /// constructor, so it stays null until a caller sets it.
        /// </summary>
        public List<TruckLoadingLine> Lines { get; set; }
        #endregion
        #region Constructors
        public TruckLoadingTransaction(string code, string libelle, OptionRF option, TypesOperation typeOperation, OriginesScan origineScan, bool norme128, List<string> libelles, List<int> largeursColonne, MouvementValidationTypes validationMouvement, ParamImpressionSSCC impressionSSCC, List<string> headerFields, List<ElementTransactionRF> linesTransaction, TableTypes tableType) :
            base(code, libelle, option, typeOperation, origineScan, norme128, libelles, largeursColonne, validationMouvement, impressionSSCC, headerFields, linesTransaction, tableType)
        {
        }

        #endregion
    }

    #endregion
}

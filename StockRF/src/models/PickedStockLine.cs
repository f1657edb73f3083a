/*
 * Wraps a stock line with what was picked from it: quantity, unit, a proposed location, an error
 * state and flags held in a StockLineFlag. The picked quantity starts at zero and the unit starts
 * as the stock line's packing unit. While nothing is picked, the quantity helpers fall back to the
 * full quantity on the stock line.
 */
using StockRF;
using StockRF.models;

namespace com.jallarel.dotnet.stocksrf.models
{
    /// <summary>
    /// Cette classe représente une ligne de stock prélevée
    /// </summary>
    public class PickedStockLine
    {
        #region private fields
        protected ElementTransactionRF _ElementTransactionRF;
        protected readonly StockLine _StockLine;
        protected StockLineFlag _Flags;

        #endregion

        #region Public Properties
        public bool IsError { get; protected set; }
        public string ErrorMessage { get; protected set; }
        public ElementTransactionRF ElementTransactionRF
        {
            get
            {
                return _ElementTransactionRF;
            }
            set
            {
                _ElementTransactionRF = value;
            }
        }
        public StockLine StockLine
        {
            get
            {
                return _StockLine;
            }
        }

        public static string PickedQuantityAndUnitColumn = "PickedQuantityAndUnit";
        protected Unit _PickedUnit;

        public Unit PickedUnit
        {
            get
            {
                return _PickedUnit;
            }
            set
            {
                _PickedUnit = value;
            }
        }

        protected decimal _PickedQuantity;
        public decimal PickedQuantity
        {
            get
            {
                return _PickedQuantity;
            }
            set
            {
                _PickedQuantity = value;
            }
        }

        public string PickedQuantityAndUnit { get { return GetPickedQuantityAndUnit(); } }

        public Location ProposedLocation { get; set; }
        #endregion

        #region Constructor
        public PickedStockLine(StockLine stockLine)
        {
            IsError = false;
            ErrorMessage = string.Empty;

            _StockLine = stockLine;

            _PickedQuantity = 0;
            // Needs a non-null stock line, which this object then keeps as a read-only reference.
            _PickedUnit = stockLine.UniteConditionnement;

            _Flags = new StockLineFlag();
        }
        #endregion

        #region Excluded
        /// <summary>
        /// Kept in the shared flag set rather than in its own field. Reads and writes go through
        /// the overridable GetFlagValue and SetFlagValue.
        /// </summary>
        public bool IsExcluded
        {
            get
            {
                return GetFlagValue(StockLineFlag.FlagList.isExcluded);
            }
            set
            {
                SetFlagValue(StockLineFlag.FlagList.isExcluded, value);
            }
        }
        #endregion

        /// <summary>
        /// Nothing in this class resets IsError to false after this call.
        /// </summary>
        public void SetError(string errorMessage)
        {
            IsError = true;
            ErrorMessage = errorMessage;
        }

        public virtual string GetPickedQuantityAndUnit()
        {
            // A zero quantity shows as blank. Otherwise the "G" format is used, e.g. 2.5 with unit
            // KG gives "2.5 KG" with the current culture's decimal separator, and a null unit
            // leaves a trailing space.
            if (_PickedQuantity == 0)
            {
                return string.Empty;
            }
            return this._PickedQuantity.ToString("G") + " " + this._PickedUnit?.Code;
        }

        public virtual decimal GetPickedQuantityOrDisponibleQuantity()
        {
            // Only a positive picked quantity counts. Zero or a negative value falls back to the
            // stock line's packing quantity.
            if (PickedQuantity > 0)
            {
                return PickedQuantity;
            }
            return StockLine.QuantiteConditionnement;
        }

        public virtual decimal GetPickedQuantityOrDisponibleQuantityInStockUnit()
        {
            if (PickedQuantity > 0)
            {
                // Converts to stock units by multiplying by the unit coefficient, e.g. 3 picked in
                // a unit with coefficient 12 gives 36. The fallback applies the stock line's own
                // packing unit coefficient the same way.
                return PickedQuantity * PickedUnit.Coefficient;
            }
            return StockLine.QuantiteConditionnement * StockLine.UniteConditionnement.Coefficient;
        }

        protected virtual void SetFlagValue(StockLineFlag.FlagList flag, bool value)
        {
            this._Flags.SetFlagValue(flag, value);
        }

        protected virtual bool GetFlagValue(StockLineFlag.FlagList flag)
        {
            return this._Flags.GetFlagValue(flag);
        }
    }
}

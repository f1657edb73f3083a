/*
 * Holds the stock details entered for one sequence of an expected reception line as plain settable
 * values, with no StockLine behind them. Code and Line are read through the parent reception line
 * on each access. The item is copied from the reception line at construction and can afterwards
 * only be changed by a subclass.
 */
using System;

namespace com.jallarel.dotnet.stocksrf.models
{
    public class ReceptionExpectedStockLine
    {
        protected StockLine _StockLine;
        public ReceptionExpectedLine ReceptionExpectedLine { get; }
        public ReceptionExpected ReceptionExpected
        {
            get { return ReceptionExpectedLine.ReceptionExpected; }
        }

        public string Code
        {
            get { return ReceptionExpected.Code; }
        }
        public int Line
        {
            get { return ReceptionExpectedLine.Line; }
        }
        public int Sequence { get; }
        public Item Item { get; protected set; }
        public Location Location { get; set; }
        public StockStatus StockStatus { get; set; }
        public string SupplierBatch { get; set; }
        public Batch Batch { get; set; }
        public Pallet Pallet { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public string PalletOriginCode { get; set; }
        public decimal Quantity { get; set; }
        public Unit Unit { get; set; }
        public decimal UnitCoefficient { get; set; }
        public string Ctrnum { get; set; }
        public string Serial { get; set; }

        /// <summary>
        /// Reads receptionExpectedLine.Item immediately, so a null reception line throws here
        /// rather than later.
        /// </summary>
        public ReceptionExpectedStockLine(ReceptionExpectedLine receptionExpectedLine, int sequence)             
        {
            ReceptionExpectedLine = receptionExpectedLine;
            Sequence = sequence;
            this.Item = receptionExpectedLine.Item;
        }
    }
}

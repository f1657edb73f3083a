/*
 * Wraps a StockLine as the stock for one sequence of an expected reception line. Code and Line are
 * read through the parent reception line and its reception on each access. Item, location, status,
 * batch, pallet, quantity, unit and the two identifiers read and write the wrapped StockLine
 * object held by reference, so changes show up for every holder of that same object.
 */
namespace com.jallarel.dotnet.stocksrf.models
{
    public class ReceptionExpectedLineStock
    {
        /// <summary>
        /// Stored as passed to the constructor and never replaced; it may be null, in which case
        /// most getters return null but every setter throws.
        /// </summary>
        protected StockLine _StockLine;

        public ReceptionExpectedLine ReceptionExpectedLine { get; }

        public ReceptionExpected ReceptionExpected
        {
            get { return ReceptionExpectedLine.ReceptionExpected; }
        }

        public StockLine StockLine
        {
            get { return _StockLine; }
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

        /// <summary>
        /// Maps to StockLine.Article, which falls back to the batch's item on read and also updates
        /// the batch's item on write.
        /// </summary>
        public Item Item
        {
            get { return _StockLine?.Article; }
            set { _StockLine.Article = value; }
        }
        public Location Location
        {
            get { return _StockLine?.Emplacement; }
            set { _StockLine.Emplacement = value; }
        }
        public StockStatus StockStatus
        {
            get { return _StockLine?.Statut; }
            set { _StockLine.Statut = value; }
        }
        public Batch Lot
        {
            get { return _StockLine?.Lot; }
            set { _StockLine.Lot = value; }
        }
        public Pallet Pallet
        {
            get { return _StockLine?.Palette; }
            set { _StockLine.Palette = value; }
        }
        /// <summary>
        /// Unlike the other getters this one has no null check, so reading the quantity requires a
        /// stock line.
        /// </summary>
        public decimal Quantity
        {
            get { return _StockLine.QuantiteConditionnement; }
            set { _StockLine.QuantiteConditionnement = value; }
        }

        public Unit Unit
        {
            get { return _StockLine?.UniteConditionnement; }
            set { _StockLine.UniteConditionnement = value; }
        }

        public string Identifiant2
        {
            get { return _StockLine?.Identifiant2; }
            set { _StockLine.Identifiant2 = value; }
        }
        public string NumeroSerie
        {
            get { return _StockLine?.NumeroSerie; }
            set { _StockLine.NumeroSerie = value; }
        }



        #region Constructors
        /// <summary>
        /// No argument is checked; a null reception line makes ReceptionExpected, Code and Line
        /// throw when read.
        /// </summary>
        public ReceptionExpectedLineStock(ReceptionExpectedLine receptionExpectedLine, int sequence, StockLine stockLine)
        {
            ReceptionExpectedLine = receptionExpectedLine;
            Sequence = sequence;
            this._StockLine = stockLine;
        }
        #endregion

    }
}

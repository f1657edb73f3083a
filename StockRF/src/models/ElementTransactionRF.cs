/*
 * Represents one row of an RF transaction screen: up to ten text columns plus a link to the
 * business object the row stands for. Each public constructor copies the column texts and fills
 * exactly one link field. That link can be a stock line, a preparation sheet or one of its lines,
 * a list to move or one of its lines, a sub-packing, an inventory session, or an expected
 * reception, its line or its stock line. Rows order by LineNumber through CompareTo. TriParLigneBP
 * sorts preparation-sheet rows by detailed allocation first and then by internal line number.
 * Equality is by instance identity.
 */
using System;
using StockRF.models;

namespace com.jallarel.dotnet.stocksrf.models
{
    public class ElementTransactionRF : IComparable<ElementTransactionRF>, IEquatable<ElementTransactionRF>
    {
        /// <summary>
        /// No constructor assigns this, so it stays 0 until a caller sets LineNumber; rows left at
        /// 0 all compare equal in CompareTo.
        /// </summary>
        protected int m_LineNumber;
        /// <summary>
        /// Column texts; the eight-column constructors leave m_Colonne9 and m_Colonne10 null.
        /// </summary>
        protected String m_Colonne1;
        protected String m_Colonne2;
        protected String m_Colonne3;
        protected String m_Colonne4;
        protected String m_Colonne5;
        protected String m_Colonne6;
        protected String m_Colonne7;
        protected String m_Colonne8;
        protected String m_Colonne9;
        protected String m_Colonne10;
        /// <summary>
        /// Links to the row's business object. A constructor fills at most one of them, and the
        /// others stay null unless a subclass or the LigneStock and LigneBonPreparation setters
        /// assign them.
        /// </summary>
        protected StockLine m_LigneStock;
        protected PreparationSheet m_BonPreparation;
        protected PreparationSheetLine m_LigneBonPreparation;
        protected ListToMove m_ListeADeplacer;
        protected ListToMoveLine m_LigneListeDeplacer;
        protected SubPacking m_SousConditionnement;
        protected InventorySession m_SessionInventaire;
        protected ReceptionExpected m_ReceptionExpected;
        protected ReceptionExpectedLine m_ReceptionExpectedLine;
        protected ReceptionExpectedStockLine m_ReceptionExpectedStockLine;

        /// <summary>
        /// Virtual, like the Colonne properties, so subclasses can replace how these values are
        /// stored or computed.
        /// </summary>
        public virtual int LineNumber
        {
            get => m_LineNumber;
            set => m_LineNumber = value;
        }

        public virtual String Colonne1
        {
            get => m_Colonne1;
            set => m_Colonne1 = value;
        }

        public virtual String Colonne2
        {
            get => m_Colonne2;
            set => m_Colonne2 = value;
        }

        public virtual String Colonne3
        {
            get => m_Colonne3;
            set => m_Colonne3 = value;
        }

        public virtual String Colonne4
        {
            get => m_Colonne4;
            set => m_Colonne4 = value;
        }

        public virtual String Colonne5
        {
            get => m_Colonne5;
            set => m_Colonne5 = value;
        }

        public virtual String Colonne6
        {
            get => m_Colonne6;
            set => m_Colonne6 = value;
        }

        public virtual String Colonne7
        {
            get => m_Colonne7;
            set => m_Colonne7 = value;
        }

        public virtual String Colonne8
        {
            get => m_Colonne8;
            set => m_Colonne8 = value;
        }

        public virtual String Colonne9
        {
            get => m_Colonne9;
            set => m_Colonne9 = value;
        }

        public virtual String Colonne10
        {
            get => m_Colonne10;
            set => m_Colonne10 = value;
        }

        /// <summary>
        /// One of only two links with a public setter, so a row can be pointed at another stock
        /// line after construction.
        /// </summary>
        public StockLine LigneStock
        {
            get => m_LigneStock;
            set => m_LigneStock = value;
        }

        /// <summary>
        /// Read-only: the preparation sheet comes only from its matching constructor or from a
        /// subclass writing m_BonPreparation.
        /// </summary>
        public PreparationSheet BonPreparation => m_BonPreparation;

        public PreparationSheetLine LigneBonPreparation
        {
            get => m_LigneBonPreparation;
            set => m_LigneBonPreparation = value;
        }

        public ListToMove ListeADeplacer => m_ListeADeplacer;
        public ListToMoveLine LigneListeDeplacer => m_LigneListeDeplacer;
        public SubPacking SousConditionnement => m_SousConditionnement;
        public InventorySession SessionInventaire => m_SessionInventaire;
        /// <summary>
        /// The null-conditional access yields null instead of throwing when the row has no
        /// preparation line, for example a row built with a StockLine.
        /// </summary>
        public String LigneBonPreparationCodeArticle => LigneBonPreparation?.CodeArticle;
        public String LigneBonPreparationQuantiteUCString => LigneBonPreparation?.QuantiteUCString;
        /// <summary>
        /// The reception links are read-only and are filled only by their own constructors.
        /// </summary>
        public ReceptionExpected ReceptionExpected => m_ReceptionExpected;
        public ReceptionExpectedLine ReceptionExpectedLine => m_ReceptionExpectedLine;
        public ReceptionExpectedStockLine ReceptionExpectedStockLine => m_ReceptionExpectedStockLine;

        /// <summary>
        /// Base constructor that all others chain to; it sets only the first eight columns, leaving
        /// columns 9 and 10 and every link null.
        /// </summary>
        protected ElementTransactionRF(String pColonne1, String pColonne2, String pColonne3, String pColonne4, String pColonne5, String pColonne6, String pColonne7, String pColonne8)
        {
            m_Colonne1 = pColonne1;
            m_Colonne2 = pColonne2;
            m_Colonne3 = pColonne3;
            m_Colonne4 = pColonne4;
            m_Colonne5 = pColonne5;
            m_Colonne6 = pColonne6;
            m_Colonne7 = pColonne7;
            m_Colonne8 = pColonne8;
        }

        /// <summary>
        /// Adds columns 9 and 10 on top of the eight-column constructor; every eleven-argument
        /// public overload chains here.
        /// </summary>
        protected ElementTransactionRF(String pColonne1, String pColonne2, String pColonne3, String pColonne4, String pColonne5, String pColonne6, String pColonne7, String pColonne8, String pColonne9, String pColonne10) : this(pColonne1, pColonne2, pColonne3, pColonne4, pColonne5, pColonne6, pColonne7, pColonne8)
        {
            m_Colonne9 = pColonne9;
            m_Colonne10 = pColonne10;
        }

        /// <summary>
        /// Eight-column row tied to a stock line; Colonne9 and Colonne10 stay null.
        /// </summary>
        public ElementTransactionRF(String pColonne1, String pColonne2, String pColonne3, String pColonne4, String pColonne5, String pColonne6, String pColonne7, String pColonne8, StockLine pLigneStock) : this(pColonne1, pColonne2, pColonne3, pColonne4, pColonne5, pColonne6, pColonne7, pColonne8)
        {
            m_LigneStock = pLigneStock;
        }

        public ElementTransactionRF(String pColonne1, String pColonne2, String pColonne3, String pColonne4, String pColonne5, String pColonne6, String pColonne7, String pColonne8, ReceptionExpectedStockLine receptionExpectedStockLine) : this(pColonne1, pColonne2, pColonne3, pColonne4, pColonne5, pColonne6, pColonne7, pColonne8)
        {
            m_ReceptionExpectedStockLine = receptionExpectedStockLine;
        }

        /// <summary>
        /// The ten-column public overloads differ only in the type of their last argument, and that
        /// type selects which link field is filled.
        /// </summary>
        public ElementTransactionRF(String pColonne1, String pColonne2, String pColonne3, String pColonne4, String pColonne5, String pColonne6, String pColonne7, String pColonne8, String pColonne9, String pColonne10, PreparationSheet pBonPreparation) : this(pColonne1, pColonne2, pColonne3, pColonne4, pColonne5, pColonne6, pColonne7, pColonne8, pColonne9, pColonne10)
        {
            m_BonPreparation = pBonPreparation;
        }

        public ElementTransactionRF(String pColonne1, String pColonne2, String pColonne3, String pColonne4, String pColonne5, String pColonne6, String pColonne7, String pColonne8, String pColonne9, String pColonne10, PreparationSheetLine pLigneBonPreparation) : this(pColonne1, pColonne2, pColonne3, pColonne4, pColonne5, pColonne6, pColonne7, pColonne8, pColonne9, pColonne10)
        {
            m_LigneBonPreparation = pLigneBonPreparation;
        }

        public ElementTransactionRF(String pColonne1, String pColonne2, String pColonne3, String pColonne4, String pColonne5, String pColonne6, String pColonne7, String pColonne8, String pColonne9, String pColonne10, ListToMove pListeADeplacer) : this(pColonne1, pColonne2, pColonne3, pColonne4, pColonne5, pColonne6, pColonne7, pColonne8, pColonne9, pColonne10)
        {
            m_ListeADeplacer = pListeADeplacer;
        }

        public ElementTransactionRF(String pColonne1, String pColonne2, String pColonne3, String pColonne4, String pColonne5, String pColonne6, String pColonne7, String pColonne8, String pColonne9, String pColonne10, ListToMoveLine pLigneListeDeplacer) : this(pColonne1, pColonne2, pColonne3, pColonne4, pColonne5, pColonne6, pColonne7, pColonne8, pColonne9, pColonne10)
        {
            m_LigneListeDeplacer = pLigneListeDeplacer;
        }

        public ElementTransactionRF(String pColonne1, String pColonne2, String pColonne3, String pColonne4, String pColonne5, String pColonne6, String pColonne7, String pColonne8, String pColonne9, String pColonne10, StockLine pLigneStock) : this(pColonne1, pColonne2, pColonne3, pColonne4, pColonne5, pColonne6, pColonne7, pColonne8, pColonne9, pColonne10)
        {
            m_LigneStock = pLigneStock;
        }

        public ElementTransactionRF(String pColonne1, String pColonne2, String pColonne3, String pColonne4, String pColonne5, String pColonne6, String pColonne7, String pColonne8, String pColonne9, String pColonne10, SubPacking pSousConditionnement) : this(pColonne1, pColonne2, pColonne3, pColonne4, pColonne5, pColonne6, pColonne7, pColonne8, pColonne9, pColonne10)
        {
            m_SousConditionnement = pSousConditionnement;
        }

        public ElementTransactionRF(String pColonne1, String pColonne2, String pColonne3, String pColonne4, String pColonne5, String pColonne6, String pColonne7, String pColonne8, String pColonne9, String pColonne10, InventorySession pSessionInventaire) : this(pColonne1, pColonne2, pColonne3, pColonne4, pColonne5, pColonne6, pColonne7, pColonne8, pColonne9, pColonne10)
        {
            m_SessionInventaire = pSessionInventaire;
        }

        public ElementTransactionRF(String pColonne1, String pColonne2, String pColonne3, String pColonne4, String pColonne5, String pColonne6, String pColonne7, String pColonne8, String pColonne9, String pColonne10, ReceptionExpected pReceptionExpected) : this(pColonne1, pColonne2, pColonne3, pColonne4, pColonne5, pColonne6, pColonne7, pColonne8, pColonne9, pColonne10)
        {
            m_ReceptionExpected = pReceptionExpected;
        }

        public ElementTransactionRF(String pColonne1, String pColonne2, String pColonne3, String pColonne4, String pColonne5, String pColonne6, String pColonne7, String pColonne8, String pColonne9, String pColonne10, ReceptionExpectedLine pReceptionExpectedLine) : this(pColonne1, pColonne2, pColonne3, pColonne4, pColonne5, pColonne6, pColonne7, pColonne8, pColonne9, pColonne10)
        {
            m_ReceptionExpectedLine = pReceptionExpectedLine;
        }

        /// <summary>
        /// Orders rows by line number, with null sorting first; subclasses override it.
        /// </summary>
        public virtual int CompareTo(ElementTransactionRF pOther)
        {
            // Example: a row with LineNumber 3 compared with one at 5 gives a negative result and
            // sorts first.
            return pOther == null ? 1 : LineNumber.CompareTo(pOther.LineNumber);
        }

        /// <summary>
        /// True only for the same instance; list lookups by equality match that instance unless a
        /// subclass overrides this.
        /// </summary>
        public virtual bool Equals(ElementTransactionRF pOther)
        {
            return ReferenceEquals(this, pOther);
        }

        /// <summary>
        /// Its signature fits Comparison&lt;ElementTransactionRF&gt;, so it can be passed to
        /// List.Sort; null rows come first and two nulls are equal.
        /// </summary>
        public static int TriParLigneBP(ElementTransactionRF x, ElementTransactionRF y)
        {
            if (x == null)
            {
                if (y == null)
                {
                    return 0;
                }

                return -1;
            }

            if (y == null)
            {
                return 1;
            }

            // Both rows must carry a LigneBonPreparation, because its members are read without a
            // null check. A row whose AllocationDetaillee is true sorts before one where it is
            // false, so x true and y false returns -1.
            if (x.LigneBonPreparation.AllocationDetaillee == true && y.LigneBonPreparation.AllocationDetaillee == false)
            {
                return -1;
            }

            if (x.LigneBonPreparation.AllocationDetaillee == false && y.LigneBonPreparation.AllocationDetaillee == true)
            {
                return 1;
            }

            // When the flags do not split the pair, the internal line number decides; for example,
            // 10 against 20 gives a negative result.
            return x.LigneBonPreparation.NumeroLigneInterne.CompareTo(y.LigneBonPreparation.NumeroLigneInterne);
        }
    }
}

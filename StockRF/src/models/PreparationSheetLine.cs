/*
 * Models one line of a preparation sheet: the article to pick, its location, batch and pallet, its
 * quantities in packing and stock units, and the order it belongs to. All fields come from one
 * constructor, and most also have setters. The string properties format the values for display by
 * appending unit codes. Item, DocumentCode and DocumentLine expose the article, the parent sheet
 * number and the preparation line number to code that works through IStockConsultable.
 */
using com.jallarel.dotnet.stocksrf.models.interfaces;
using StockRF;
using System;

namespace com.jallarel.dotnet.stocksrf.models
{
    public class PreparationSheetLine : IStockConsultable
    {

        #region Properties
        protected int m_NumeroLigneInterne;
        protected int m_NumeroLignePreparation;
        protected PreparationSheet m_BonPreparation;
        protected Boolean m_AllocationDetaillee;
        protected Location m_Emplacement;
        protected decimal m_QuantitePreparee;
        protected decimal m_QuantiteTotaleAPreparer;
        protected int m_CodeLigneStock;
        protected Batch m_Lot;
        protected Item m_Article;
        protected Pallet m_Palette;
        protected decimal m_QuantiteConditionnement;
        protected decimal m_QuantiteStock;
        protected String m_SousLot;
        protected String m_NumeroSerie;
        protected Unit m_UniteConditionnement;
        /// <summary>
        /// The constructor takes no stock unit, so m_UniteStock stays null until UniteStock is
        /// assigned. Every property that reads its Code needs that assignment first.
        /// </summary>
        protected Unit m_UniteStock;
        protected decimal m_CoeffConditionnementStock;
        protected String m_Commande;
        #endregion

        #region Accesseurs
        public virtual int NumeroLigneInterne
        {
            get
            {
                return m_NumeroLigneInterne;
            }
        }

        public virtual int NumeroLignePreparation
        {
            get
            {
                return m_NumeroLignePreparation;
            }
        }

        public virtual PreparationSheet BonPreparation
        {
            get
            {
                return m_BonPreparation;
            }
            set
            {
                m_BonPreparation = value;
            }
        }

        public virtual Boolean AllocationDetaillee
        {
            get
            {
                return m_AllocationDetaillee;
            }
        }

        public virtual Location Emplacement
        {
            get
            {
                return m_Emplacement;
            }
            set
            {
                m_Emplacement = value;
            }
        }

        public virtual string CodeEmplacement
        {
            get
            {
                // A line without a location yields an empty string instead of failing.
                if (this.Emplacement == null)
                {
                    return String.Empty;
                }
                else
                {
                    return this.Emplacement.Code;
                }
            }
        }

        public virtual decimal QuantitePreparee
        {
            get
            {
                return m_QuantitePreparee;
            }
            set
            {
                m_QuantitePreparee = value;
            }
        }

        public virtual String QuantitePrepareeString
        {
            get
            {
                // Like the other quantity strings below, this reads m_UniteConditionnement.Code
                // and so needs a non-null packing unit.
                return Convert.ToString(m_QuantitePreparee) + " " + m_UniteConditionnement.Code;
            }
        }

        public virtual decimal QuantiteTotaleAPreparer
        {
            get
            {
                return m_QuantiteTotaleAPreparer;
            }
        }

        public virtual string QuantiteTotaleAPreparerString
        {
            get
            {
                return Convert.ToString(m_QuantiteTotaleAPreparer) + " " + m_UniteConditionnement.Code;
            }
        }

        public virtual string QuantiteDejaPreparee
        {
            get
            {
                // Prepared over total in packing units, without a unit code, e.g. 4 out of 10
                // gives "4/10".
                return Convert.ToString(m_QuantitePreparee) + "/" + Convert.ToString(m_QuantiteTotaleAPreparer);
            }
        }

        public virtual int CodeLigneStock
        {
            get
            {
                return m_CodeLigneStock;
            }
        }

        public virtual Batch Lot
        {
            get
            {
                return m_Lot;
            }
            set
            {
                m_Lot = value;
            }
        }

        public virtual string NumeroLot
        {
            get
            {
                // Returns an empty string when no batch is attached.
                if (this.Lot == null)
                {
                    return string.Empty;
                }
                else
                {
                    return this.Lot.Numero;
                }
            }
        }

        public virtual Item Article
        {
            get
            {
                return m_Article;
            }
            set
            {
                m_Article = value;
            }
        }

        public virtual String CodeArticle
        {
            get
            {
                // Unlike CodeEmplacement and NumeroLot, this and DesignationArticle read the
                // article directly, so the article must be non-null.
                return m_Article.Code;
            }
        }

        public virtual String DesignationArticle
        {
            get
            {
                return m_Article.Designation;
            }
        }

        public virtual Pallet Palette
        {
            get
            {
                return m_Palette;
            }
            set
            {
                m_Palette = value;
            }
        }

        public virtual string CodePalette5
        {
            get
            {
                // Keeps the last five characters, e.g. "0012345678" gives "45678". The code needs
                // at least five characters for Substring to accept the start index.
                return m_Palette.Code.Substring(Palette.Code.Length - 5);
            }
        }

        public virtual string CodePalette
        {
            get
            {
                return this.m_Palette.Code;
            }
        }

        public virtual decimal QuantiteConditionnement
        {
            get
            {
                return m_QuantiteConditionnement;
            }
            set
            {
                m_QuantiteConditionnement = value;
            }
        }

        public virtual string QuantiteUCString
        {
            get
            {
                return Convert.ToString(m_QuantiteConditionnement) + " " + m_UniteConditionnement.Code;
            }
        }

        public virtual string QuantitePrevue
        {
            get
            {
                // Packing quantity, unit code and the packing-to-stock coefficient in brackets,
                // e.g. 10, CT and 12 give "10 CT (12)".
                return Convert.ToString(m_QuantiteConditionnement) + " " + m_UniteConditionnement.Code + " (" + Convert.ToString(m_CoeffConditionnementStock) + ")";
            }
        }

        public virtual decimal QuantiteStock
        {
            get
            {
                return m_QuantiteStock;
            }
        }

        public virtual String QuantiteUSString
        {
            get
            {
                // Stock quantity followed by the stock unit code. Needs UniteStock to have been
                // set, since the constructor leaves it null.
                return Convert.ToString(m_QuantiteStock) + " " + m_UniteStock.Code;
            }
        }

        public virtual String SousLot
        {
            get
            {
                return m_SousLot;
            }
            set
            {
                m_SousLot = value;
            }
        }

        public virtual String NumeroSerie
        {
            get
            {
                return m_NumeroSerie;
            }
            set
            {
                m_NumeroSerie = value;
            }
        }

        public virtual Unit UniteConditionnement
        {
            get
            {
                return m_UniteConditionnement;
            }
            set
            {
                m_UniteConditionnement = value;
            }
        }

        public virtual String UniteUC
        {
            get
            {
                return m_UniteConditionnement.Code;
            }
        }

        public virtual Unit UniteStock
        {
            get
            {
                return m_UniteStock;
            }
            set
            {
                m_UniteStock = value;
            }
        }

        public virtual String UniteUS
        {
            get
            {
                return m_UniteStock.Code;
            }
        }

        public decimal CoeffConditionnementStock
        {
            get
            {
                return m_CoeffConditionnementStock;
            }
            set
            {
                m_CoeffConditionnementStock = value;
            }
        }

        public virtual String CoeffUC
        {
            get
            {
                // Coefficient followed by the stock unit code, e.g. 12 and UN give "12 UN". This
                // also depends on UniteStock being set.
                return m_CoeffConditionnementStock.ToString() + " " + m_UniteStock.Code;
            }
        }

        public String Commande
        {
            get
            {
                return m_Commande;
            }
        }
        #endregion
        public Item Item
        {
            get
            {
                return this.Article;
            }
        }

        public string DocumentCode
        {
            get
            {
                // The line must be attached to a sheet, since this reads the sheet's number
                // through BonPreparation.
                return this.BonPreparation.NumeroBonPreparation;
            }
        }

        public int DocumentLine
        {
            get
            {
                // The preparation line number, not the internal line number, identifies the line
                // for IStockConsultable users.
                return NumeroLignePreparation;
            }
        }

        /// <summary>
        /// The stock quantity comes before the packing quantity here, the reverse of the field
        /// declarations. Passing them the other way round would silently swap the two quantities.
        /// </summary>
        public PreparationSheetLine(int pNumeroLigneInterne, int pNumeroLignePreparation, PreparationSheet pBonPreparation, Boolean pAllocationDetaillee,
                        Location pEmplacement, decimal pQuantitePreparee, decimal pQuantiteTotaleAPreparer, int pCodeLigneStock, Batch pLot, Item pArticle,
                        Pallet pPalette, decimal pQuantiteStock, decimal pQuantiteConditionnement, String pSousLot, String pNumeroSerie, Unit pUniteConditionnement,
                        decimal pCoeffConditionnementStock, String pCommande)
        {
            m_NumeroLigneInterne = pNumeroLigneInterne;
            m_NumeroLignePreparation = pNumeroLignePreparation;
            m_BonPreparation = pBonPreparation;
            m_AllocationDetaillee = pAllocationDetaillee;
            m_Emplacement = pEmplacement;
            m_QuantitePreparee = pQuantitePreparee;
            m_QuantiteTotaleAPreparer = pQuantiteTotaleAPreparer;
            m_CodeLigneStock = pCodeLigneStock;
            m_Lot = pLot;
            m_Article = pArticle;
            m_Palette = pPalette;
            m_QuantiteStock = pQuantiteStock;
            m_QuantiteConditionnement = pQuantiteConditionnement;
            m_SousLot = pSousLot;
            m_NumeroSerie = pNumeroSerie;
            m_UniteConditionnement = pUniteConditionnement;
            m_CoeffConditionnementStock = pCoeffConditionnementStock;
            m_Commande = pCommande;
        }
    }
}

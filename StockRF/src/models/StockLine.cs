/*
 * Models one line of stock on a site: item, batch, pallet, location, status, packing unit and
 * quantities, plus display strings built from them. The constructor requires a site and an item
 * given directly or through the batch, then keeps the line's item and the batch's item in step;
 * the Article setter keeps that rule afterwards. Stock-unit figures are derived from packing-unit
 * figures through CoeffConditionnementStock. ValideComptage sends the line's values together with
 * an inventory session's counting settings to the server in one web service call.
 */
using System;
using System.Text;
using com.jallarel.dotnet.stocksrf.exceptions;
using com.jallarel.dotnet.stockrf.webservices;
using Xamarin.Forms;
using com.jallarel.dotnet.stocksrf.helpers;

namespace com.jallarel.dotnet.stocksrf.models
{
    public class StockLine
    {
        /// <summary>
        /// Set only by the constructor; no setter exposes it.
        /// </summary>
        protected long m_Code;
        protected Site m_Site;
        protected Location m_Emplacement;
        protected Batch m_Lot;
        protected Pallet m_Palette;
        /// <summary>
        /// Quantity expressed in the packing unit m_UniteConditionnement.
        /// </summary>
        protected decimal m_QuantiteConditionnement;
        protected decimal m_QuantiteStock;
        protected decimal m_QuantitePrelevee;
        protected Unit m_UnitePrelevee;
        protected Unit m_UniteConditionnement;
        /// <summary>
        /// Held in stock units: QuantiteAlloueeUS shows it as is, QuantiteAlloueeUC divides it by
        /// the coefficient.
        /// </summary>
        protected decimal m_QuantiteAllouee;
        protected decimal m_QuantiteSSCC;
        /// <summary>
        /// Held in packing units: QuantiteDisponibleString labels it with the packing unit,
        /// QuantiteDisponibleUSString multiplies it by the coefficient.
        /// </summary>
        protected decimal m_QuantiteDisponible;
        /// <summary>
        /// Number of stock units in one packing unit; for example 3 packing units at a coefficient
        /// of 12 make 36 stock units.
        /// </summary>
        protected decimal m_CoeffConditionnementStock;
        /// <summary>
        /// Non-null after construction, because the constructor copies the batch's item when none
        /// is given; only the Article setter can clear it.
        /// </summary>
        protected Item m_Article;
        protected string m_Identifiant2;
        protected string m_ReferenceSRF;
        protected string m_NumeroSerie;
        protected int m_NumeroLigneInventaire;
        protected StockStatus m_Statut;

        [Obsolete("Ce n'est pas directement lié à la ligne de stock, il faudrait mettre ça ailleurs")]
        protected Location m_EmplacementPropose;
        [Obsolete("Ce n'est pas directement lié à la ligne de stock, il faudrait mettre ça ailleurs")]
        protected bool m_IsExclue;//est exclue de la liste des stocks affichés à l'utilisateur

        public virtual long Code
        {
            get { return m_Code; }
        }

        
        public virtual Site Site
        {
            get { return m_Site; }
            set { m_Site = value; }
        }

        /// <summary>
        /// Like CodeEmplacement, NumeroLot and CodePalette, returns an empty string when the
        /// referenced object is missing, so callers get text instead of null.
        /// </summary>
        public virtual string CodeSite
        {
            get { if (m_Site != null) { return m_Site.Code; } else { return ""; } }
        }

        
        public virtual Location Emplacement
        {
            get { return m_Emplacement; }
            set { m_Emplacement = value; }
        }

        public virtual string CodeEmplacement
        {
            get { if (m_Emplacement != null) { return m_Emplacement.Code; } else { return ""; } }
        }

        
        public virtual Batch Lot
        {
            get { return m_Lot; }
            set { m_Lot = value; }
        }
        public virtual string LotSupplier { get; set; }

        public virtual string NumeroLot
        {
            get { if (m_Lot != null) { return m_Lot.Numero; } else { return ""; } }
        }
        /// <summary>
        /// No null check on the batch, so a line without a batch throws here.
        /// </summary>
        public virtual string DatePeremption
        {
            get { return m_Lot.DatePeremptionFormat; }
        }
        
        public virtual Pallet Palette
        {
            get { return m_Palette; }
            set { m_Palette = value; }
        }

        /// <summary>
        /// Last five characters of the pallet code, for example "ABCDEFGH" gives "DEFGH"; a code
        /// shorter than five characters makes Substring throw, and a missing pallet throws too.
        /// </summary>
        public virtual string CodePalette5
        {
            get { return m_Palette.Code.Substring(Palette.Code.Length - 5); }
        }

        public virtual string CodePalette
        {
            get { if (m_Palette != null) { return m_Palette.Code; } else { return ""; } }
        }

        
        public virtual decimal QuantiteConditionnement
        {
            get { return m_QuantiteConditionnement; }
            set { m_QuantiteConditionnement = value; }
        }

        /// <summary>
        /// A zero quantity gives an empty string; otherwise the value and unit code, for example
        /// "12 UN", or "12 " with a trailing space when there is no packing unit.
        /// </summary>
        public virtual string QuantiteUCString
        {
            get { if (m_QuantiteConditionnement != 0) { return Convert.ToString(m_QuantiteConditionnement) + " " + ((m_UniteConditionnement != null) ? m_UniteConditionnement.Code : string.Empty); } else { return string.Empty; } }
        }

        
        public virtual decimal QuantiteStock
        {
            get { return m_QuantiteStock; }
            set { m_QuantiteStock = value; }
        }

        /// <summary>
        /// Reads the field m_Article rather than the Article property, relying on the constructor
        /// having filled it.
        /// </summary>
        public virtual string CodeUniteStock
        {
            get { if (m_Article.UniteStock != null) { return m_Article.UniteStock.Code; } else { return ""; } }
        }

        /// <summary>
        /// Same zero rule as QuantiteUCString, but labelled with the item's stock unit.
        /// </summary>
        public virtual string QuantiteUSString
        {
            get { if (m_QuantiteStock != 0) { return Convert.ToString(m_QuantiteStock) + " " + ((m_Article.UniteStock != null) ? m_Article.UniteStock.Code : string.Empty); } else { return string.Empty; } }
        }

        public virtual decimal QuantitePrelevee
        {
            get { return m_QuantitePrelevee; }
            set { m_QuantitePrelevee = value; }
        }

        /// <summary>
        /// Labelled with the packing unit's code, which must be set.
        /// </summary>
        public virtual string QuantitePreleveeString
        {
            get { return Convert.ToString(m_QuantitePrelevee) + " " + m_UniteConditionnement.Code; }
        }

        
        public virtual Unit UnitePrelevee
        {
            get { return m_UnitePrelevee; }
            set { m_UnitePrelevee = value; }
        }

        
        public virtual Unit UniteConditionnement
        {
            get { return m_UniteConditionnement; }
            set { m_UniteConditionnement = value; }
        }

        public virtual string UniteUC
        {
            get { return m_UniteConditionnement.Code; }
        }

        
        public virtual decimal QuantiteAllouee
        {
            get { return m_QuantiteAllouee; }
            set { m_QuantiteAllouee = value; }
        }

        public virtual string QuantiteAlloueeUS
        {
            get { return m_QuantiteAllouee.ToString() + " " + m_Article.UniteStock.Code; }
        }

        /// <summary>
        /// Converts the stock-unit allocation to packing units, for example 36 with a coefficient
        /// of 12 gives "3 " plus the unit code; a zero coefficient throws DivideByZeroException.
        /// </summary>
        public virtual string QuantiteAlloueeUC
        {
            get { return (m_QuantiteAllouee / m_CoeffConditionnementStock).ToString() + " " + m_UniteConditionnement.Code; }
        }

        
        public virtual decimal QuantiteSSCC
        {
            get { return m_QuantiteSSCC; }
            set { m_QuantiteSSCC = value; }
        }

        
        public virtual decimal QuantiteDisponible
        {
            get { return m_QuantiteDisponible; }
            set { m_QuantiteDisponible = value; }
        }

        public virtual string QuantiteDisponibleString
        {
            get { return Convert.ToString(m_QuantiteDisponible) + " " + m_UniteConditionnement.Code; }
        }

        /// <summary>
        /// For example 2 available packing units at a coefficient of 12 give "24 " plus the stock
        /// unit code.
        /// </summary>
        public virtual string QuantiteDisponibleUSString
        {
            get { return Convert.ToString(m_QuantiteDisponible * m_CoeffConditionnementStock) + " " + m_Article.UniteStock.Code; }
        }


        public decimal CoeffConditionnementStock
        {
            get { return this.m_CoeffConditionnementStock; }
            set { this.m_CoeffConditionnementStock = value; }
        }
        public string CoeffConditionnementStockString
        {
            get { return Convert.ToString(this.m_CoeffConditionnementStock); }
        }

        /// <summary>
        /// Needs an item that has a stock unit.
        /// </summary>
        public virtual string CoeffUC
        {
            get { return this.m_CoeffConditionnementStock.ToString() + " " + this.m_Article.UniteStock.Code; }
        }

        /// <summary>
        /// L'accesseur de l'article. Retourne l'article de la ceinture, sinon celui du lot.
        /// </summary>
        public Item Article
        {
            // Throws when both the line's item and the batch are null.
            get { if (this.m_Article != null) { return this.m_Article; } else { return this.m_Lot.Article; } }
            // Also writes the batch's item so the line and its batch keep the same item; assigning
            // null clears both.
            set { this.m_Article = value; if (this.m_Lot != null) { this.m_Lot.Article = value; } }
        }
        /// <summary>
        /// Goes through Article, so it follows the batch fallback.
        /// </summary>
        public string CodeArticle
        {
            get { return this.Article.Code; }
        }
        public string DesignationArticle
        {
            get { return this.Article.Designation; }
        }

        public virtual string Identifiant2
        {
            get { return m_Identifiant2; }
            set { m_Identifiant2 = value; }
        }

        /// <summary>
        /// Set only through the constructor.
        /// </summary>
        public virtual string ReferenceSRF
        {
            get { return m_ReferenceSRF; }
        }

        
        public virtual string NumeroSerie
        {
            get { return m_NumeroSerie; }
            set { m_NumeroSerie = value; }
        }

        public virtual int NumeroLigneInventaire
        {
            get { return m_NumeroLigneInventaire; }
            set { m_NumeroLigneInventaire = value; }
        }

        public virtual StockStatus Statut
        {
            get { return m_Statut; }
            set { m_Statut = value; }
        }

        /// <summary>
        /// Throws when the line has no status.
        /// </summary>
        public string CodeStatut
        {
            get { return m_Statut.Code; }
        }

        [Obsolete("Ce n'est pas directement lié à la ligne de stock, il faudrait mettre ça ailleurs")]
        public Location EmplacementPropose
        {
            get { return m_EmplacementPropose; }
            set { m_EmplacementPropose = value; }
        }
        [Obsolete("Ce n'est pas directement lié à la ligne de stock, il faudrait mettre ça ailleurs")]
        public bool IsExclue
        {
            get { return m_IsExclue; }
            set { m_IsExclue = value; }
        }

        
        public StockLine(Site pSite, long pCode, Item pArticle, Batch pLot, string pNumeroSerie,
                         Pallet pPalette, string pIdentifiant2, string pReferenceSRF, StockStatus pStatut,
                         Location pEmplacement, Unit pUniteConditionnement, decimal pCoeffConditionnementStock,
                         decimal pQuantiteConditionnement, decimal pQuantiteStock, decimal pQuantiteAllouee)
        {            
            // The item check runs before the site check, so a line missing both reports the item
            // error; messages come from the Stock resources in the selected language.
            if (pArticle == null)
            {
                if (pLot == null || pLot.Article == null)
                {
                    throw new FunctionnalException(translations.Stock.ResourceManager.GetString("ALineOfStockMustHaveAnItem", Config.SelectedLanguage));
                }
            }

            if (pSite == null)
            {
                throw new FunctionnalException(translations.Stock.ResourceManager.GetString("ALineOfStockMustHaveASite", Config.SelectedLanguage));
            }

            this.m_Site = pSite;
            this.m_Code = pCode;
            this.m_Article = pArticle;
            this.m_Lot = pLot;
            this.m_NumeroSerie = pNumeroSerie;
            this.m_Palette = pPalette;
            this.m_Identifiant2 = pIdentifiant2;
            this.m_ReferenceSRF = pReferenceSRF;
            this.m_Statut = pStatut;
            this.m_Emplacement = pEmplacement;
            this.m_UniteConditionnement = pUniteConditionnement;
            this.m_CoeffConditionnementStock = pCoeffConditionnementStock;
            this.m_QuantiteConditionnement = pQuantiteConditionnement;
            this.m_QuantiteStock = pQuantiteStock;
            this.m_QuantiteAllouee = pQuantiteAllouee;

            // Aligns the batch item with the given item so that both sides agree. If the batch has
            // no item, it is given the line's item.
            if (m_Article != null && m_Lot != null)
            {
                // pArticle is the same reference as m_Article here; whenever the batch's item
                // differs, the line's item wins and replaces it.
                if (m_Lot.Article == null || m_Lot.Article.Equals(pArticle) == false)
                {
                    m_Lot.Article = m_Article;
                }
            }
            else if (m_Article == null && m_Lot != null && m_Lot.Article != null)
            {
                // Without a given item the line adopts the batch's item, so both agree whichever
                // way the item was supplied.
                m_Article = m_Lot.Article;
            }
        }

        #region Méthodes
        /// <summary>
        /// Shallow copy: the clone shares the same site, batch, pallet, item and unit objects, so
        /// setting Article on the clone also changes the batch seen by the original.
        /// </summary>
        virtual public object Clone()
        {
            return
                this.MemberwiseClone();
        }

        /// <summary>
        /// Needs a non-null session and site, and an item for the stock unit; missing pallet,
        /// location, status and batch are sent as empty strings. The parameters go to XVALCPTINV
        /// through WebServiceServerManager.Execute.
        /// </summary>
        virtual public void ValideComptage(InventorySession pSessionInventaire, int pNombreComptages, int pNombreRecomptages, int pTypeComptage, int pNumeroComptage)
        {
            SubProgSimpleParams vSubparam = new SubProgSimpleParams();
            vSubparam.Set("XFCY", this.Site.Code);
            vSubparam.Set("XNUMSES", pSessionInventaire.Numero);
            vSubparam.Set("XNUMLIS", pSessionInventaire.NumeroListe);
            vSubparam.Set("XNBCPT", pNombreComptages.ToString());
            vSubparam.Set("XNBRCP", pNombreRecomptages.ToString());
            vSubparam.Set("XTYPCPT", pTypeComptage.ToString());
            vSubparam.Set("XNUMCPT", pNumeroComptage.ToString());
            vSubparam.Set("XSSCC", (Palette != null ? Palette.Code : ""));
            vSubparam.Set("XCTRNUM", (Identifiant2 != null ? Identifiant2 : ""));
            vSubparam.Set("XITMREF", (Article != null ? Article.Code : ""));
            vSubparam.Set("XLOC", (Emplacement != null ? Emplacement.Code : ""));
            vSubparam.Set("XSTA", (Statut != null ? Statut.Code : ""));
            vSubparam.Set("XLOT", (Lot != null ? Lot.Numero : ""));
            vSubparam.Set("XSLOT", (Lot != null ? Lot.SousLot : ""));
            // The serial number is passed as is and may be null, unlike the neighbouring values.
            vSubparam.Set("XSERNUM", NumeroSerie);

            vSubparam.Set("XQTYUC", QuantiteConditionnement.ToString());
            vSubparam.Set("XPCU", (UniteConditionnement != null ? UniteConditionnement.Code : ""));
            // Stock-unit quantity computed on the fly, for example 4 packing units at a
            // coefficient of 6 send "24".
            vSubparam.Set("XQTYUS", (QuantiteConditionnement * CoeffConditionnementStock).ToString());
            vSubparam.Set("XSTU", (Article.UniteStock != null ? Article.UniteStock.Code : ""));

            WebService WSCall = new WebService("XVALCPTINV", vSubparam);
            WebService result = VerticalApp.WebServiceServerManager.Execute(WSCall);
        }
        #endregion
    }
}

/*
 * Describes one line of a list to move: the article, its location, the origin or destination
 * location, the planned quantity and packaging unit, priority, status, lot, processed quantity and
 * pallet. All values are set by the constructor and exposed read-only, and the status is converted
 * from its external integer code through ListToMove.GetListStatusFromInt. Item, DocumentCode and
 * DocumentLine serve IStockConsultable by forwarding to the article, the parent list's code and
 * the line number. Several Code properties dereference their object directly and need it to be
 * non-null.
 */
using com.jallarel.dotnet.stocksrf.models.factories;
using System;


namespace com.jallarel.dotnet.stocksrf.models
{
    public class ListToMoveLine : interfaces.IStockConsultable
    {
        protected ListToMove m_ListeADeplacer;
        protected int m_Numero;
        protected Unit m_UniteConditionnement;
        protected decimal m_QuantitéPrevue;
        protected Item m_Article;
        protected Location m_Emplacement;
        protected Location m_EmplacementOriDest;
        protected int m_Priorité;
        protected ListToMove.ListStatus m_EtatLigne;
        protected Batch m_LotLigne;
        protected decimal m_QuantiteTraitee;
        protected Pallet m_Palette;


        public virtual ListToMove ListeADeplacer
        {
            get { return m_ListeADeplacer; }
        }

        public virtual int NumeroLigne
        {
            get { return m_Numero; }
        }

        public virtual Unit UniteConditionnement
        {
            get { return m_UniteConditionnement; }
        }

        public virtual decimal QuantitePrevue
        {
            get { return m_QuantitéPrevue; }
        }
        /// <summary>
        /// Gives the planned quantity followed by the unit code, so 5 and UN give "5 UN". It needs
        /// a non-null unit.
        /// </summary>
        public virtual string QuantitePrevueUC
        {
            get { return m_QuantitéPrevue.ToString() + " " + m_UniteConditionnement.Code; }
        }

        public virtual Item Article
        {
            get { return m_Article; }
        }

        public virtual string CodeArticle
        {
            get { return m_Article.Code; }
        }

        public virtual Location Emplacement
        {
            get { return m_Emplacement; }
        }

        public virtual string CodeEmplacement
        {
            get { return m_Emplacement.Code; }
        }

        public virtual Location EmplacementOriDest
        {
            get { return m_EmplacementOriDest; }
        }

        /// <summary>
        /// Uses ?. so it returns null when no origin or destination location was given.
        /// </summary>
        public virtual string CodeEmplacementOriDest
        {
            get { return m_EmplacementOriDest?.Code; }
        }

        /// <summary>
        /// True only for a non-empty code other than the literal *MULTI*. Null or empty gives
        /// false, *MULTI* gives false, and any other code gives true.
        /// </summary>
        public virtual bool IsEmplacementOriDestValid
        {
            get { return !string.IsNullOrEmpty(CodeEmplacementOriDest) && !CodeEmplacementOriDest.Equals("*MULTI*"); }
        }
            
  
        public virtual int Priorité
        {
            get { return m_Priorité; }
        }

        public virtual ListToMove.ListStatus EtatLigne
        {
            get { return m_EtatLigne; }
        }

        /// <summary>
        /// Uses the same one-letter scheme as ListToMove.EtatShort: S for Suspended, E for Anomaly,
        /// and an empty string otherwise.
        /// </summary>
        public virtual string EtatLigneShort
        {
            get {
                switch (m_EtatLigne)
                {
                    case ListToMove.ListStatus.Suspended:

                        return "S";
                
                    case ListToMove.ListStatus.Anomaly:

                        return "E";
                
                    default:

                        return "";
                
                }
            }
        }
       

        public virtual Batch LotLigne
        {
            get { return m_LotLigne; }
        }

        public virtual decimal QuantiteeTraitee
        {
            get { return m_QuantiteTraitee; }
        }

        public virtual Pallet Palette
        {
            get { return m_Palette; }
        }

        public virtual string CodePalette
        {
            get { return m_Palette.Code; }
        }

        public Item Item
        {
            get { return Article; }
        }

        /// <summary>
        /// Requires the parent list to be non-null.
        /// </summary>
        public string DocumentCode
        {
            get { return ListeADeplacer.Code; }
        }

        public int DocumentLine
        {
            get { return NumeroLigne; }
        }

        /// <summary>
        /// pEmplacementEnTete becomes EmplacementOriDest. pEtat is an external code, so 2 becomes
        /// Processing while an unknown code becomes Anomaly.
        /// </summary>
        public ListToMoveLine(ListToMove pListe, int pNumero, Location pEmplacement, Item pArticle, decimal pQuantitePrevue,  Unit pUniteConditionnement, Location pEmplacementEnTete, int pPriorité, decimal pQuantiteTraitee, int pEtat, Batch pLot, Pallet pPalette)
        {
            m_ListeADeplacer = pListe;
            m_Numero = pNumero;
            m_Emplacement = pEmplacement;
            m_Article = pArticle;
            m_QuantitéPrevue = pQuantitePrevue;
            m_UniteConditionnement = pUniteConditionnement;
            m_EmplacementOriDest = pEmplacementEnTete;
            m_Priorité = pPriorité;
            m_EtatLigne = ListToMove.GetListStatusFromInt(pEtat) ;
            m_QuantiteTraitee = pQuantiteTraitee;
            m_LotLigne = pLot;
            m_Palette = pPalette;
        }
    }
}

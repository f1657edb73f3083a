using System;

namespace com.jallarel.dotnet.stocksrf.models
{
    /// <summary>
    /// Model d'un lot
    /// </summary>
    public class Batch : IComparable<Batch>, IEquatable<Batch>
    {
        #region Attributs
        /// <summary>
        /// Le numéro du lot
        /// </summary>
        protected string m_Numero;

        /// <summary>
        /// Le sous-lot
        /// </summary>
        protected string m_SousLot;

        /// <summary>
        /// L'article du lot
        /// </summary>
        protected Item m_Article;

        /// <summary>
        /// La date de péremption
        /// </summary>
        protected DateTime? m_DatePeremption;

        /// <summary>
        /// La date limite d'utilisation
        /// </summary>
        protected DateTime? m_ShelfLifeDate;

        /// <summary>
        /// Vrai si le lot existe
        /// </summary>
        protected bool m_Exists;

        /// <summary>
        /// Vrai si les détails sont chargés
        /// </summary>
        protected bool m_DetailsLoaded;

        /// <summary>
        /// Le code de numérotation automatique
        /// </summary>
        protected const string AUTOMATIC_NUMBERING_CODE = "#COMPTEUR#";
        #endregion attributs

        #region Accésseurs
        /// <summary>
        /// Le numéro du lot
        /// </summary>
        public virtual string Numero
        {
            get { return m_Numero; }
        }

        /// <summary>
        /// La date de péremption formatée
        /// </summary>
        public virtual string DatePeremptionFormat
        {
            get
            {
                // A missing expiry date shows as an empty string rather than a placeholder date.
                if (!m_DatePeremption.HasValue)
                {
                    return "";
                }
                // ToShortDateString follows the current culture, so the same date can display
                // differently from one device to another.
                return m_DatePeremption.Value.ToShortDateString();
            }
        }

        /// <summary>
        /// L'article du lot
        /// </summary>
        public virtual Item Article
        {
            get { return m_Article; }
            set { m_Article = value; }
        }

        /// <summary>
        /// Le sous-lot
        /// </summary>
        public virtual string SousLot
        {
            get { return m_SousLot; }
            set { m_SousLot = value; }
        }

        /// <summary>
        /// Vrai si le lot est en numérotation automatique
        /// </summary>
        public virtual bool IsAutoNumbering
        {
            // This throws if the batch number is null. The check is a substring test, so the
            // marker can appear anywhere in the number.
            get { return m_Numero.Contains(AUTOMATIC_NUMBERING_CODE); }
        }

        /// <summary>
        /// Vrai si le sous-lot est en numérotation automatique
        /// </summary>
        public virtual bool IsAutoSublotNumbering
        {
            // This throws if the sub-lot is null. The short constructors set the sub-lot to "",
            // never null, but the main constructor and the setter store whatever they are given.
            get { return m_SousLot.Contains(AUTOMATIC_NUMBERING_CODE); }
        }

        /// <summary>
        /// La date de péremption
        /// </summary>
        public virtual DateTime? DatePeremption
        {
            get { return m_DatePeremption; }
        }

        /// <summary>
        /// La date limite d'utilisation
        /// </summary>
        public virtual DateTime? ShelfLifeDate
        {
            get { return m_ShelfLifeDate; }
        }
        #endregion accesseurs

        /// <summary>
        /// Constructeur, construit un lot
        /// </summary>
        /// <param name="pNumeroLot">Le numéro du lot</param>
        /// <param name="pSousLot">Le sous-lot</param>
        /// <param name="pDatePeremption">La date de péremption</param>
        /// <param name="pArticle">L'article</param>
        public Batch(string pNumeroLot, string pSousLot, DateTime? pDatePeremption, Item pArticle)
        {
            // The values are stored as given. m_Exists and m_DetailsLoaded are left false, and
            // m_ShelfLifeDate is left null.
            m_Numero = pNumeroLot;
            m_SousLot = pSousLot;
            m_DatePeremption = pDatePeremption;
            m_Article = pArticle;
        }

        /// <summary>
        /// Constructeur, construit un lot sans date de péremption
        /// </summary>
        /// <param name="pNumeroLot">Le numéro du lot</param>
        /// <param name="pSousLot">Le sous-lot</param>
        /// <param name="pArticle">L'article</param>
        public Batch(string pNumeroLot, string pSousLot, Item pArticle) : this(pNumeroLot, pSousLot, null, pArticle)
        {
        }

        /// <summary>
        /// Constructeur, construit un lot sans sous-lot ni date de péremption
        /// </summary>
        /// <param name="pNumeroLot">Le numéro du lot</param>
        /// <param name="pArticle">L'article</param>
        public Batch(string pNumeroLot, Item pArticle) : this(pNumeroLot, "", pArticle)
        {
        }

        /// <summary>
        /// Constructeur, construit un lot sans sous-lot
        /// </summary>
        /// <param name="pNumeroLot">Le numéro du lot</param>
        /// <param name="pDatePeremption">La date de péremption</param>
        /// <param name="pArticle">L'article</param>
        public Batch(string pNumeroLot, DateTime? pDatePeremption, Item pArticle) : this(pNumeroLot, "", pDatePeremption, pArticle)
        {
        }

        /// <summary>
        /// Le numéro du lot
        /// </summary>
        /// <returns>Le numéro du lot</returns>
        public override string ToString()
        {
            return m_Numero;
        }

        /// <summary>
        /// Compare deux lots par numéro puis par sous-lot
        /// </summary>
        /// <param name="pOther">L'autre lot</param>
        /// <returns>Le résultat de la comparaison</returns>
        public virtual int CompareTo(Batch pOther)
        {
            // Ordering is by number, then by sub-lot. The article plays no part, unlike in Equals,
            // so two batches of different items can compare as 0. A null pOther throws here.
            if (Numero == pOther.Numero)
            {
                // A null sub-lot on this batch throws when the numbers are equal.
                return SousLot.CompareTo(pOther.SousLot);
            }
            return Numero.CompareTo(pOther.Numero);
        }

        /// <summary>
        /// Teste l'égalité de deux lots
        /// </summary>
        /// <param name="pOtherLot">L'autre lot</param>
        /// <returns>Vrai si l'article, le numéro et le sous-lot sont égaux</returns>
        public virtual bool Equals(Batch pOtherLot)
        {
            if (pOtherLot == null)
            {
                return false;
            }
            // A batch without an article is never equal to anything, not even to itself.
            if (pOtherLot.Article == null)
            {
                return false;
            }
            if (m_Article == null)
            {
                return false;
            }
            // All three must match. This throws if this batch's number or sub-lot is null.
            // GetHashCode is not overridden, so hashed collections do not use this equality.
            return m_Article.Equals(pOtherLot.Article) && m_Numero.Equals(pOtherLot.Numero) && m_SousLot.Equals(pOtherLot.SousLot);
        }
    }//Batch
}//namespace com.jallarel.dotnet.stocksrf.models

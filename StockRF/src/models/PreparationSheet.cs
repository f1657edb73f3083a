/*
 * Models a preparation sheet: its number, dates, preparer, delivered customer and address,
 * comments, lines and pallets in progress, plus a document type that is a delivery form or a
 * picking list. All four constructors chain back to the one that sets only the number, and each
 * fills a different subset of fields. Fields without a setter keep whatever the chosen constructor
 * gave them, or their default. Read-only properties build display text such as the customer and
 * address label and the prepared-lines counter. Two static helpers convert the document type to
 * and from an integer.
 */
using StockRF;
using System;
using System.Collections.Generic;

namespace com.jallarel.dotnet.stocksrf.models
{
    public class PreparationSheet
    {
        #region Enumerations
        /// <summary>
        /// 0 = Bon livraison
        /// 1 = Liste picking
        /// </summary>
        public enum DocumentTypes { DeliveryForm = 0, PickingList = 1 };
        #endregion

        #region Static functions
        /// <summary>
        /// Only 1 maps to PickingList. Every other value, including 0, 2 or -1, gives DeliveryForm.
        /// </summary>
        public static DocumentTypes GetDocumentTypesFromInt (int type)
        {
            switch (type)
            {
                case 1: return DocumentTypes.PickingList;
                default: return DocumentTypes.DeliveryForm;
            }
        }

        /// <summary>
        /// PickingList gives 1 and anything else gives 0, so converting an int to a type and back
        /// turns unknown values into 0.
        /// </summary>
        public static int GetIntFromDocumentTypes (DocumentTypes type)
        {
            switch (type)
            {
                case DocumentTypes.PickingList: return 1;
                default: return 0;
            }
        }
        #endregion

        #region Properties
        protected String m_NumeroBonPreparation;
        protected String m_CodePreparation;
        protected String m_BonLivraison;
        protected DateTime m_DateLivraison;
        protected DateTime m_DateExpedition;
        protected String m_CodePreparateur;
        protected String m_DesignationPreparateur;
        protected Customer m_Client;
        protected Address m_Address;
        protected String m_Tour;
        protected String m_Commentaire;
        protected String m_CommentairePied;
        protected String m_FormuleEvaluee;
        /// <summary>
        /// The line list, pallet list and preparation location are not created by any constructor
        /// and stay null until their setters are used.
        /// </summary>
        protected List<PreparationSheetLine> m_LignesBonPreparation;
        protected int m_NombreLignesPreparees;
        protected int m_TotalLignesAPreparer;
        protected Location m_EmplacementPreparation;
        protected List<Pallet> m_ListeSSCCEnCours;
        protected DocumentTypes m_TypeDocument;
        protected Carrier m_Transporteur;

        /// <summary>
        /// Has no backing field and is not set by any constructor, so it is null until assigned.
        /// </summary>
        public virtual Pallet PalletInProgress { get; set; }
        public virtual String NumeroBonPreparation
        {
            get
            {
                return m_NumeroBonPreparation;
            }
        }

        public virtual String CodePreparation
        {
            get
            {
                return m_CodePreparation;
            }
        }

        public virtual String BonLivraison
        {
            get
            {
                return m_BonLivraison;
            }
        }

        public virtual DateTime DateLivraison
        {
            get
            {
                return m_DateLivraison;
            }
        }

        public virtual DateTime DateExpedition
        {
            get
            {
                return m_DateExpedition;
            }
        }

        public virtual String CodePreparateur
        {
            get
            {
                return m_CodePreparateur;
            }
        }

        public virtual String DesignationPreparateur
        {
            get
            {
                return m_DesignationPreparateur;
            }
        }

        /// <summary>
        /// Client livré que l'on peut modifier.
        /// </summary>
        public virtual Customer Client
        {
            get
            {
                return m_Client;
            }
            set
            {
                m_Client = value;
            }
        }

        /// <summary>
        /// Adresse de livraison que l'on peut modifier.
        /// </summary>
        public virtual Address Address
        {
            get
            {
                return m_Address;
            }
            set
            {
                m_Address = value;
            }
        }

        /// <summary>
        /// Peut très bien différer de l'affichage par défaut.
        /// </summary>
        public virtual string CustomerAddress
        {
            get
            {
                // Needs both Client and Address to be non-null. Gives the customer code, a space,
                // then the address's PostalCodeCity text.
                return String.Format("{0} {1}", Client.Code, Address.PostalCodeCity);
            }
        }

        /// <summary>
        /// 22 caractères max
        /// </summary>
        public virtual string CustomerAddressShort
        {
            get
            {
                string res = CustomerAddress;
                // Math.Min keeps Substring in range: shorter text is returned whole and longer
                // text is cut to its first 22 characters, e.g. a 30-character label loses its last
                // 8.
                return res.Substring(0, Math.Min(res.Length, 22));
            }
        }

        public virtual String Tour
        {
            get
            {
                return m_Tour;
            }
            set
            {
                m_Tour = value;
            }
        }

        public virtual String Commentaire
        {
            get
            {
                return m_Commentaire;
            }
            set
            {
                m_Commentaire = value;
            }
        }

        public virtual String CommentairePied
        {
            get
            {
                return m_CommentairePied;
            }
            set
            {
                m_CommentairePied = value;
            }
        }

        /// <summary>
        /// Formule calculé au moment de la lecture du bon de préparation
        /// </summary>
        public virtual String FormuleEvaluee
        {
            get
            {
                return m_FormuleEvaluee;
            }
        }

        public virtual List<PreparationSheetLine> LignesBonPreparation
        {
            get
            {
                return m_LignesBonPreparation;
            }
            set
            {
                m_LignesBonPreparation = value;
            }
        }

        public virtual int NombreLignesPreparees
        {
            get
            {
                return m_NombreLignesPreparees;
            }
            set
            {
                m_NombreLignesPreparees = value;
            }
        }

        public virtual int TotalLignesAPreparer
        {
            get
            {
                return m_TotalLignesAPreparer;
            }
            set
            {
                m_TotalLignesAPreparer = value;
            }
        }

        public virtual string CompteurLignesPreparees
        {
            get
            {
                // Shows prepared over total lines, e.g. 3 prepared out of 10 gives "3/10". Both
                // counts default to 0, which gives "0/0" before they are set.
                return (Convert.ToString(m_NombreLignesPreparees) + "/" + Convert.ToString(m_TotalLignesAPreparer));
            }
        }
        public virtual Location EmplacementPreparation
        {
            get
            {
                return m_EmplacementPreparation;
            }
            set
            {
                m_EmplacementPreparation = value;
            }
        }

        public virtual List<Pallet> ListeSSCCEnCours
        {
            get
            {
                return m_ListeSSCCEnCours;
            }
            set
            {
                m_ListeSSCCEnCours = value;
            }
        }

        /// <summary>
        /// Defaults to DeliveryForm, the enum's zero value, unless the seven-argument constructor
        /// sets it.
        /// </summary>
        public virtual DocumentTypes TypeDocument
        {
            get
            {
                return m_TypeDocument;
            }
        }

        /// <summary>
        /// Null unless the seven-argument constructor was used.
        /// </summary>
        public virtual Carrier Transporteur
        {
            get
            {
                return m_Transporteur;
            }
        }
        #endregion

        #region Constructeur
        /// <summary>
        /// Every other constructor chains here first, so the sheet number is assigned before their
        /// own fields.
        /// </summary>
        public PreparationSheet(String pNumeroBonPreparation)
        {
            m_NumeroBonPreparation = pNumeroBonPreparation;
        }

        /// <summary>
        /// Fills header, customer, comment and formula data. The total line count, document type
        /// and carrier keep their defaults.
        /// </summary>
        public PreparationSheet(String pNumeroBonPreparation, String pCodePreparation, DateTime pDateLivraison, DateTime pDateExpedition, String pCodePreparateur, String pDesignationPreparateur, Customer pClient, Address pAddress, String pCommentaire, String pCommentairePied, String pBonLivraison, String pFormuleEvaluee)
            : this(pNumeroBonPreparation)
        {
            m_CodePreparation = pCodePreparation;
            m_DateExpedition = pDateExpedition;
            m_DateLivraison = pDateLivraison;
            m_CodePreparateur = pCodePreparateur;
            m_DesignationPreparateur = pDesignationPreparateur;
            m_Client = pClient;
            m_Address = pAddress;
            m_Commentaire = pCommentaire;
            m_CommentairePied = pCommentairePied;
            m_BonLivraison = pBonLivraison;
            m_FormuleEvaluee = pFormuleEvaluee;
        }

        /// <summary>
        /// Fills the shipping date, delivered customer, address and total lines to prepare. The
        /// delivery date, preparer, comments and formula stay unset.
        /// </summary>
        public PreparationSheet(String pNumeroBonPreparation, DateTime pDateExpedition, Customer pClientLivre, Address pAddress, int pNombredeLignes)
         : this(pNumeroBonPreparation)
        {
            m_DateExpedition = pDateExpedition;
            m_Client = pClientLivre;
            m_Address = pAddress;
            m_TotalLignesAPreparer = pNombredeLignes;
        }

        /// <summary>
        /// Builds on the five-argument constructor and adds the document type and carrier.
        /// </summary>
        public PreparationSheet(String pNumeroBonPreparation, DateTime pDateExpedition, Customer pClientLivre, Address pAddress, int pNombredeLignes, DocumentTypes pTypeDocument, Carrier pTransporteur)
         : this(pNumeroBonPreparation, pDateExpedition, pClientLivre, pAddress, pNombredeLignes)
        {
            m_TypeDocument = pTypeDocument;
            m_Transporteur = pTransporteur;
        }
        #endregion
    }
}

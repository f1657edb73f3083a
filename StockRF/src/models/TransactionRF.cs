/*
 * Holds the settings of one RF transaction: its code, label, option and role, scan origin, column
 * layout, stock statuses and many mode flags. The full constructor sets these once, and the class
 * exposes them read-only except Norme128. Both public constructors chain to the protected one,
 * which stores the new instance in the static m_EnCours before anything else is assigned. The
 * element list given at construction feeds the Get methods, which turn each element into one of
 * its documents, in list order, so validation can receive them as one block.
 */
using NLog;
using StockRF.models;
using System.Collections.Generic;

namespace com.jallarel.dotnet.stocksrf.models
{
	public class TransactionRF
	{
		//==========================================================
		public enum ModesSurConditionnement :int
		{
			SurConditionnement=0,
			Annulation=1
		};
		/// <summary>
		/// Values are numbered explicitly, so an int cast to this enum lands on these members. The
		/// full constructor maps any number outside 0 to 2 back to TransfertSimple before storing
		/// it.
		/// </summary>
		public enum ModesDeSaisie : int
		{
			TransfertSimple = 0,
			TransfertMasse = 1,
			TransfertFusionPalette = 2
		};

		public enum ModesNvSSCCDeconditionnement :int
		{
			MemeSiContenantEgalUS=0,
			SiContenantDifferentUS=1
		}

		public enum MouvementValidationTypes : int
		{
			Button = 0,
			Scan = 1
		}
		public enum OriginesScan : int
		{
			SSCC = 0,
			Location = 1,
			Specific = 2
		}
		public enum ParamImpressionSSCC : int
		{
			Aucune = 0,
			Début = 1,
			Fin = 2,
			DébutEtFin = 3
		}
		/// <summary>
		/// Static, so it is shared by every instance and overwritten by each construction. It
		/// therefore refers to the most recently built transaction, not necessarily the one a
		/// caller is working with.
		/// </summary>
		protected static TransactionRF m_EnCours;

		protected string m_Code;
		protected string m_Libelle;

		/// <summary>
		/// The full constructor sets m_Option and m_Fonction to the same pOption reference. m_Role
		/// gets pOption.Role read at that moment, so a later change to the option's Role reference
		/// does not reach this field.
		/// </summary>
		protected OptionRF m_Option;
		protected RoleRF m_Role;
		protected OptionRF m_Fonction;

		protected OriginesScan m_OrigineScan;
		protected int m_TypeOperation;

		protected bool m_Colisage;
		/// <summary>
		/// Stays false when the instance is built from the code alone, because only the full
		/// constructor assigns m_Colisage.
		/// </summary>
		public bool Colisage
		{
			get
			{
				return m_Colisage;
			}
		}

		protected string m_OptionPalettisation;
		protected bool m_ControleContenuSurCdt;
		protected bool m_ModeControleGlobal;
		protected ModesSurConditionnement m_ModePalettisation;
		protected string m_EtatSSCCConditionnement;
		protected ModesNvSSCCDeconditionnement m_ModeNvSSCCDeconditionnement;
		protected ModesDeSaisie m_ModeDeSaisie;

		protected List<ElementTransactionRF> m_ElementsTransactionRF;
		protected List<string> m_Libelles;
		protected List<int> m_LargeursColonne;
		protected bool m_Norme128;
		protected string m_StatutStockOrigine;
		protected string m_StatutStockDestination;
		/// <summary>
		/// Distinct from m_ModeDeSaisie. This int is stored exactly as passed, while the enum field
		/// is normalised by the constructor's switch.
		/// </summary>
		protected int m_ModeSaisie;
		protected int m_PrincipeIdentification;
		protected MouvementValidationTypes m_ValidationMouvement;
		protected bool m_EditionAutoSSCC;
		protected bool m_CreationSSCCDeconditionnement;
		protected bool m_TransfertGlobal;
		protected bool m_Transfert1VersN;
		protected bool m_MultiSSCC;
		protected string m_CodeMouvement;
		protected string m_CodePreparation;
		protected bool m_AutorisationChangementUnit;
		protected string m_Lib1;
		protected string m_Lib2;
		protected int m_NombreComptages;
		protected int m_NombreRecomptages;
		protected int m_AjoutLigne;
		protected StockStatus m_StatutStockDefaut;
		protected List<string> m_FormulesColonnes;
        protected bool m_InitialisationQuantite;
		/// <summary>
		/// Filled only by the full constructor from pQuantiteRestanteAPreparer. It stays 0
		/// otherwise.
		/// </summary>
		protected decimal m_QuantiteRestanteAPreparer;
		protected int m_TypeQuantiteATraiter; //=0 : Quantité Ligne; 1 : Quantite restante à préparer sur la ligne
		protected int m_NumeroLigneBPEligible;
		protected string m_EtatDebutSSCC;
		protected ParamImpressionSSCC m_ImpressionSSCC;
		protected bool m_ParametrageEnTeteDetail;
		protected bool m_ParametrageDetail;
		protected string m_MessageRetour;

        //Ajouté pour les transferts inter sites
        protected string m_TransfertISSiteDestination;
		/// <summary>
		/// Set together with m_TransfertISSiteDestination by the full constructor only. A code-only
		/// instance keeps false here and null for the site.
		/// </summary>
		protected bool m_TransfertISReceptionAuto;

		public string Code
		{
			get
			{
				return m_Code;
			}
		}
		public string Libelle
		{
			get
			{
				return m_Libelle;
			}
		}
		public OptionRF Option
		{
			get
			{
				return m_Option;
			}
		}
		public RoleRF Role
		{
			get
			{
				return m_Role;
			}
		}
		public OptionRF Fonction
		{
			get
			{
				return m_Fonction;
			}
		}
		public OriginesScan OrigineScan
		{
			get
			{
				return m_OrigineScan;
			}
		}
		public int TypeOperation
		{
			get
			{
				return m_TypeOperation;
			}
		}
		public string OptionPalettisation
		{
			get
			{
				return m_OptionPalettisation;
			}
		}
		public bool ControleContenuSurCdt
		{
			get
			{
				return m_ControleContenuSurCdt;
			}
		}
		public bool ModeControleGlobal
		{
			get
			{
				return m_ModeControleGlobal;
			}
		}
		public ModesSurConditionnement ModePalettisation
		{
			get
			{
				return m_ModePalettisation;
			}
		}
		public string EtatSSCCConditionnement
		{
			get
			{
				return m_EtatSSCCConditionnement;
			}
		}
		public ModesNvSSCCDeconditionnement ModeNvSSCCDeconditionnement
		{
			get
			{
				return m_ModeNvSSCCDeconditionnement;
			}
		}
		public ModesDeSaisie ModeDeSaisie
		{
			get
			{
				return m_ModeDeSaisie;
			}
		}
		/// <summary>
		/// Returns the same list reference the constructor received, with no copy taken. Adding or
		/// removing elements through this property therefore changes what every Get method below
		/// returns.
		/// </summary>
		public List<ElementTransactionRF> ElementsTransactionRF
		{
			get
			{
				return m_ElementsTransactionRF;
			}
		}
		public List<string> Libelles
		{
			get
			{
				return m_Libelles;
			}
		}
		/// <summary>
		/// Also returned by reference. Its entries line up with Libelles and FormulesColonnes only
		/// as far as the caller supplied them that way, because nothing here checks that the counts
		/// match.
		/// </summary>
		public List<int> LargeursColonne
		{
			get
			{
				return m_LargeursColonne;
			}
		}
		/// <summary>
		/// The only property with a public setter. Other values change only through the
		/// constructors or through the protected fields in derived classes.
		/// </summary>
		public bool Norme128
		{
			set
			{
				m_Norme128 = value;
			}
			get
			{
				return m_Norme128;
			}
		}
		public string StatutStockOrigine
		{
			get
			{
				return m_StatutStockOrigine;
			}
		}
		public string StatutStockDestination
		{
			get
			{
				return m_StatutStockDestination;
			}
		}
		public int ModeSaisie
		{
			get
			{
				return m_ModeSaisie;
			}
		}
		public int PrincipeIdentification
		{
			get
			{
				return m_PrincipeIdentification;
			}
		}
		public MouvementValidationTypes ValidationMouvement
		{
			get
			{
				return m_ValidationMouvement;
			}
		}
		public bool EditionAutoSSCC
		{
			get
			{
				return m_EditionAutoSSCC;
			}
		}

		public bool CreationSSCCDeconditionnement
		{
			get
			{
				return m_CreationSSCCDeconditionnement;
			}
		}
		public bool TransfertGlobal
		{
			get
			{
				return m_TransfertGlobal;
			}
		}
		public bool Transfert1VersN
		{
			get
			{
				return m_Transfert1VersN;
			}
		}
		public bool MultiSSCC
		{
			get
			{
				return m_MultiSSCC;
			}
		}
		public string CodeMouvement
		{
			get
			{
				return m_CodeMouvement;
			}
		}

		public string CodePreparation
		{
			get
			{
				return m_CodePreparation;
			}
		}
		public bool AutorisationChangementUnit
		{
			get
			{
				return m_AutorisationChangementUnit;
			}
		}
		public string Lib1
		{
			get
			{
				return m_Lib1;
			}
		}
		public string Lib2
		{
			get
			{
				return m_Lib2;
			}
		}

		public int NombreComptages
		{
			get
			{
				return m_NombreComptages;
			}
		}
		public int NombreRecomptages
		{
			get
			{
				return m_NombreRecomptages;
			}
		}
		public int AjoutLigne
		{
			get
			{
				return m_AjoutLigne;
			}
		}
		public StockStatus StatutStockDefaut
		{
			get
			{
				return m_StatutStockDefaut;
			}
		}
		public List<string> FormulesColonnes
		{
			get
			{
				return m_FormulesColonnes;
			}
		}

        public bool InitialisationQuantite
		{
			get
			{
				return m_InitialisationQuantite;
			}
		}

		public decimal QuantiteRestanteAPreparer
		{
			get
			{
				return m_QuantiteRestanteAPreparer;
			}
		}
		public int TypeQuantiteATraiter
		{
			get
			{
				return m_TypeQuantiteATraiter;
			}
		}
		public int NumeroLigneBPEligible
		{
			get
			{
				return m_NumeroLigneBPEligible;
			}
		}

		public string EtatDebutSSCC
		{
			get
			{
				return m_EtatDebutSSCC;
			}
		}
		public ParamImpressionSSCC ImpressionSSCC
		{
			get
			{
				return m_ImpressionSSCC;
			}
		}

		public bool ParametrageEnTeteDetail
		{
			get
			{
				return m_ParametrageEnTeteDetail;
			}
		}
 
		public bool ParametrageDetail
		{
			get
			{
				return m_ParametrageDetail;
			}
		}
		public string MessageRetour
		{
			get
			{
				return m_MessageRetour;
			}
		}

		public string TransfertISSiteDestination
		{
			get
			{
				return m_TransfertISSiteDestination;
			}
		}

		public bool TransfertISReceptionAuto
		{
			get
			{
				return m_TransfertISReceptionAuto;
			}
		}

		//==========================================================
		public TransactionRF(string pCode)
			: this()
		{
			// Every other field keeps its default. Strings and lists are null, flags are false and
			// ints are 0. Enums take their 0 member, for example OriginesScan.SSCC and
			// ModesDeSaisie.TransfertSimple.
			m_Code = pCode;
		}

		//Constructeur
		public TransactionRF(
		string pCode
		, string pLibelle
		, OptionRF pOption
		, OriginesScan pOrigineScan
		, int pTypeOperation
		, List<ElementTransactionRF> pElementsTransactionRF
		, List<string> pLibelles
		, List<int> pLargeursColonnes
		, bool pParametrageEnTete
		, bool pNorme128
		, string pStatutStockOrigine
		, string pStatutStockDestination
		, int pModeSaisie
		, int pPrincipeIdentification
		, MouvementValidationTypes pValidationMouvement
		, bool pEditionAutoSSCC
		, bool pCreationSSCCDeconditionnement
		, bool pTransfertGlobal
		, bool pTransfert1VersN
		, bool pMultiSSCC
		, string pCodeMouvement
		, string pCodePreparation
		, bool pAutorisationChangementUnit
		, string pLib1
		, string pLib2
		, int    pNombreComptages 
		, int    pNombreRecomptages
		, int    pAjoutLigne
		, StockStatus pStatutStockDefaut
		, List<string> pFormulesColonnes
		, bool pColisage
		, string pOptionPalettisation
		, bool pControleContenuSurCdt
		, bool pModeControleGlobal
		, ModesSurConditionnement pModePalettisation
		, string pEtatSSCCConditionnement
		, ModesNvSSCCDeconditionnement pModeNvSSCCDeconditionnement
		, ModesDeSaisie pModeDeSaisie
        , bool pInitQty
		, decimal pQuantiteRestanteAPreparer
		, int pTypeQuantiteATraiter
		, int pNumeroLigneBPEligible
		, string pEtatDebutSSCC
		, string pMessageRetour
		, ParamImpressionSSCC pImpressionSSCC
		, string pTransfertISSiteDestination
		, bool pTransfertISReceptionAuto
		)
		: this()
		{
			// The base constructor has already run at this point, so m_EnCours points to this
			// instance before any field below is filled. Parameters map to fields by name rather
			// than by order. For example, pParametrageEnTete goes to m_ParametrageEnTeteDetail and
			// pInitQty goes to m_InitialisationQuantite.
			m_Code = pCode;
			m_Libelle = pLibelle;
			m_Option = pOption;
			// Reads pOption.Role, so a null pOption throws NullReferenceException here. The fields
			// after this line are then never assigned, although m_EnCours already holds the partly
			// built object.
			m_Role = pOption.Role;
			m_Fonction = pOption;
			m_OrigineScan = pOrigineScan;
			m_TypeOperation = pTypeOperation;
			// The lists are stored as given, so the caller and this transaction share them.
			m_ElementsTransactionRF = pElementsTransactionRF;
			m_Libelles = pLibelles;
			m_LargeursColonne = pLargeursColonnes;
			m_ParametrageEnTeteDetail = pParametrageEnTete;
			m_Norme128 = pNorme128;
			m_StatutStockOrigine = pStatutStockOrigine;
			m_StatutStockDestination = pStatutStockDestination;
			m_ModeSaisie = pModeSaisie;
			m_PrincipeIdentification = pPrincipeIdentification;
			m_ValidationMouvement = pValidationMouvement;
			m_EditionAutoSSCC = pEditionAutoSSCC;
			m_CreationSSCCDeconditionnement = pCreationSSCCDeconditionnement;
			m_TransfertGlobal = pTransfertGlobal;
			m_Transfert1VersN = pTransfert1VersN;
			m_MultiSSCC = pMultiSSCC;
			m_CodeMouvement = pCodeMouvement;
			m_CodePreparation = pCodePreparation;
			m_AutorisationChangementUnit = pAutorisationChangementUnit;
			m_Lib1 = pLib1;
			m_Lib2 = pLib2;
			m_NombreComptages = pNombreComptages;
			m_NombreRecomptages = pNombreRecomptages;
			m_AjoutLigne = pAjoutLigne;
			m_StatutStockDefaut = pStatutStockDefaut;
			m_FormulesColonnes = pFormulesColonnes;
            m_InitialisationQuantite = pInitQty;
			m_TypeQuantiteATraiter = pTypeQuantiteATraiter;
			m_NumeroLigneBPEligible = pNumeroLigneBPEligible;
			m_EtatDebutSSCC = pEtatDebutSSCC;
			m_MessageRetour = pMessageRetour;
			m_QuantiteRestanteAPreparer = pQuantiteRestanteAPreparer;
			m_ImpressionSSCC = pImpressionSSCC;
			m_Colisage = pColisage;
			m_OptionPalettisation = pOptionPalettisation;
			m_ControleContenuSurCdt = pControleContenuSurCdt;
			m_ModeControleGlobal = pModeControleGlobal;
			m_ModePalettisation = pModePalettisation; 
			m_EtatSSCCConditionnement = pEtatSSCCConditionnement;
			m_ModeNvSSCCDeconditionnement = pModeNvSSCCDeconditionnement;

			//Ajouté pour les flux inter sites
			m_TransfertISReceptionAuto = pTransfertISReceptionAuto;
			m_TransfertISSiteDestination = pTransfertISSiteDestination;

			// Keeps only defined modes. The values 0, 1 and 2 are copied unchanged. An int cast
			// such as (ModesDeSaisie)5 reaches the default branch and is stored as
			// TransfertSimple.
			switch (pModeDeSaisie)
			{
				case ModesDeSaisie.TransfertSimple:
					m_ModeDeSaisie = ModesDeSaisie.TransfertSimple;
					break;
				case ModesDeSaisie.TransfertMasse:
					m_ModeDeSaisie = ModesDeSaisie.TransfertMasse;
					break;
				case ModesDeSaisie.TransfertFusionPalette:
					m_ModeDeSaisie = ModesDeSaisie.TransfertFusionPalette;
					break;
				default:
					m_ModeDeSaisie = ModesDeSaisie.TransfertSimple;
					break;
			}
		}

		//Constructeur protégé
		protected TransactionRF()
		{
			// Runs first for both public constructors because of their ": this()" chaining. Every
			// construction, completed or not, therefore replaces the static current transaction.
			m_EnCours = this;
		}

		//==========================================================
		//Permet de communiquer les données en un seul bloc pour la validation
		public virtual List<PreparationSheet> GetBonsPreparation()
		{
			// Builds a new list on each call, so changing the result leaves the elements
			// untouched. It adds whatever each element's BonPreparation holds, null included,
			// giving exactly one entry per element. For example, three elements give three entries
			// in the same order. It expects the element list from the full constructor, because
			// iterating a null list throws NullReferenceException.
			List<PreparationSheet> LstBonPrep = new List<PreparationSheet>();
			foreach (ElementTransactionRF Element in m_ElementsTransactionRF)
			{
				LstBonPrep.Add(Element.BonPreparation);
			}
			return LstBonPrep;
		}

		public virtual List<InventorySession> GetSessionsInventaire()
		{
			// Same projection applied to each element's SessionInventaire. The result's index i
			// matches element i, which lets a caller pair sessions back to their elements.
			List<InventorySession> ListeSessionInventaire = new List<InventorySession>();
			foreach (ElementTransactionRF Element in m_ElementsTransactionRF)
			{
				ListeSessionInventaire.Add(Element.SessionInventaire);
			}
			return ListeSessionInventaire;
		}

		public virtual List<PreparationSheetLine> GetLignesBonPreparation()
		{
			// Collects each element's LigneBonPreparation into a fresh list. Index alignment with
			// GetBonsPreparation holds because both walk m_ElementsTransactionRF in the same
			// order, provided the list is not changed between the two calls.
			List<PreparationSheetLine> LigneBonPrep = new List<PreparationSheetLine>();
			foreach (ElementTransactionRF Element in m_ElementsTransactionRF)
			{
				LigneBonPrep.Add(Element.LigneBonPreparation);
			}
			return LigneBonPrep;
		}

		public virtual List<ListToMove> GetListesADeplacer()
		{
			// One ListeADeplacer per element, null entries kept. Virtual like its siblings, so a
			// derived transaction may supply a different set.
			List<ListToMove> Liste = new List<ListToMove>();
			foreach (ElementTransactionRF Element in m_ElementsTransactionRF)
			{
				Liste.Add(Element.ListeADeplacer);
			}
			return Liste;
		}

		public virtual List<ListToMoveLine> GetLignesListeDeplacer()
		{
			// Gathers each element's LigneListeDeplacer in element order. It stays index-aligned
			// with GetListesADeplacer under the same condition that the element list is unchanged
			// between calls.
			List<ListToMoveLine> Ligne = new List<ListToMoveLine>();
			foreach (ElementTransactionRF Element in m_ElementsTransactionRF)
			{
				Ligne.Add(Element.LigneListeDeplacer);
			}
			return Ligne;
		}
	}
}

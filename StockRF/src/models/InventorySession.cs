/*
 * Holds an inventory session: its number, designation, date, list number, site, line counts,
 * counting settings and pallets. Values fixed at construction are exposed read-only. Counts,
 * context, scan origin, pallets, inventory type and count number stay settable. Static tables
 * translate integers to the three nested enums and back, with a fallback value for unknown
 * integers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using StockRF.models;

namespace com.jallarel.dotnet.stocksrf.models
{
    public class InventorySession
    {
        // Constantes pour remplir les bons champs dans les formules XFL
        public static String InventoryLinesFormulaColumn = "INV_LIGNES";
        /// <summary>
        /// Matches the path from a row's SessionInventaire property to NombreLignesResume, the
        /// "counted/total" summary.
        /// </summary>
        public static String InventoryLinesVariableColumn = "SessionInventaire.NombreLignesResume";

        /// <summary>
        /// These are public, non-readonly statics, so changes made to the tables anywhere affect
        /// every conversion below; each key equals its enum's numeric value.
        /// </summary>
        public static Dictionary<int, ListContext> ListContextCorrespondence = new Dictionary<int, ListContext>()
        {
            { 0, ListContext.Scan },
            { 1, ListContext.Proposition }
        };

        public static Dictionary<int, ListOriginScan> ListOriginScanCorrespondence = new Dictionary<int, ListOriginScan>()
        {
            { 0, ListOriginScan.None },
            { 1, ListOriginScan.SSCC },
            { 2, ListOriginScan.Location },
            { 3, ListOriginScan.Specific },
            { 4, ListOriginScan.Item }
        };

        public static Dictionary<int, ListInventoryType> ListInventoryTypeCorrespondence = new Dictionary<int, ListInventoryType>()
        {
            { 0, ListInventoryType.Classique },
            { 1, ListInventoryType.Comptage },
            { 2, ListInventoryType.Recomptage }
        };

        public enum ListContext
        {
            Scan = 0,
            Proposition = 1
        }

        public enum ListInventoryType
        {
            Classique = 0,
            Comptage = 1,
            Recomptage = 2
        }

        public enum ListOriginScan
        {
            None = 0,
            SSCC = 1,
            Location = 2,
            Specific = 3,
            Item = 4
        }

        #region VarPrivate

        protected String m_Numero;
        protected int m_NombreLignes;
        protected int m_NombreLignesComptees;
        /// <summary>
        /// Built once in the constructor; changing NombreLignes or NombreLignesComptees later does
        /// not refresh it.
        /// </summary>
        protected String m_NombreLignesResume;
        protected ListContext m_Contexte;
        protected Site m_SiteSession;
        protected ListOriginScan m_OrigineScan;
        protected String m_NumeroListe;
        protected String m_DesSession;
        protected DateTime m_DateSession;
        protected List<Pallet> m_ListePalette;
        protected int m_NombreComptage;
        protected int m_NombreRecomptage;
        protected Boolean m_CumulQuantite;
        protected ListInventoryType m_TypeInventaire;
        protected int m_NumeroComptage;

        #endregion


        #region Properties

        public virtual String Numero => m_Numero;

        public virtual int NombreLignes
        {
            get => m_NombreLignes;
            set => m_NombreLignes = value;
        }

        public virtual int NombreLignesComptees
        {
            get => m_NombreLignesComptees;
            set => m_NombreLignesComptees = value;
        }

        public virtual String NombreLignesResume
        {
            get => m_NombreLignesResume;
            set => m_NombreLignesResume = value;
        }

        public virtual ListContext Contexte
        {
            get => m_Contexte;
            set => m_Contexte = value;
        }

        public virtual ListOriginScan OrigineScan
        {
            get => m_OrigineScan;
            set => m_OrigineScan = value;
        }

        public virtual Site SiteSession => m_SiteSession;
        public virtual String NumeroListe => m_NumeroListe;
        public virtual String Designation => m_DesSession;
        public virtual DateTime DateSession => m_DateSession;

        /// <summary>
        /// The constructor does not fill this, so it is null until assigned.
        /// </summary>
        public virtual List<Pallet> ListePalette
        {
            get => m_ListePalette;
            set => m_ListePalette = value;
        }

        public virtual int NombreComptage => m_NombreComptage;
        public virtual int NombreRecomptage => m_NombreRecomptage;
        public virtual bool CumulQuantite => m_CumulQuantite;

        public virtual ListInventoryType TypeInventaire
        {
            get => m_TypeInventaire;
            set => m_TypeInventaire = value;
        }

        public virtual int NumeroComptage
        {
            get => m_NumeroComptage;
            set => m_NumeroComptage = value;
        }

        #endregion
        #region Constructors

        public InventorySession(String pNumeroSession, String pDesSession, DateTime pDateSession, String pNumeroListe, int pNombreLignes, int pNombreLignesComptees, Site pSite, int pNombreComptage, int pNombreRecomptage, Boolean pCumulQuantite, ListInventoryType pTypeInventaire, int pNumeroComptage)
        {
            m_Numero = pNumeroSession;
            m_DesSession = pDesSession;
            m_DateSession = pDateSession;
            m_NumeroListe = pNumeroListe;
            m_NombreLignes = pNombreLignes;
            m_NombreLignesComptees = pNombreLignesComptees;
            m_SiteSession = pSite;
            m_NombreComptage = pNombreComptage;
            m_NombreRecomptage = pNombreRecomptage;
            m_CumulQuantite = pCumulQuantite;
            m_TypeInventaire = pTypeInventaire;
            m_NumeroComptage = pNumeroComptage;
            // Example: 3 counted lines out of 10 give "3/10".
            m_NombreLignesResume = Convert.ToString(pNombreLignesComptees) + "/" + Convert.ToString(pNombreLignes);
        }

        #endregion
        /// <summary>
        /// Unknown integers fall back to Scan, so 5 returns Scan.
        /// </summary>
        public static ListContext GetListContextFromInt(int status)
        {
            if (ListContextCorrespondence.TryGetValue(status, out ListContext value))
            {
                return value;
            }

            return ListContext.Scan;
        }

        /// <summary>
        /// Reverse lookup by scanning the table; a value missing from it yields the default pair,
        /// whose key is 0.
        /// </summary>
        public static int GetIntFromListContext(ListContext status)
        {
            return ListContextCorrespondence
                    .FirstOrDefault(x => x.Value.Equals(status)).Key;
        }

        /// <summary>
        /// Unknown integers fall back to SSCC, not None: 7 returns SSCC while 0 returns None.
        /// </summary>
        public static ListOriginScan GetListOriginScanFromInt(int originScan)
        {
            if (ListOriginScanCorrespondence.TryGetValue(originScan, out ListOriginScan value))
            {
                return value;
            }

            return ListOriginScan.SSCC;
        }

        /// <summary>
        /// An undefined value such as (ListOriginScan)9 gives 0, the key of None.
        /// </summary>
        public static int GetIntFromListOriginScan(ListOriginScan originScan)
        {
            return ListOriginScanCorrespondence
                    .FirstOrDefault(x => x.Value.Equals(originScan)).Key;
        }

        /// <summary>
        /// Unknown integers fall back to Classique; 2 returns Recomptage.
        /// </summary>
        public static ListInventoryType GetListInventoryTypeFromInt(int inventoryType)
        {
            if (ListInventoryTypeCorrespondence.TryGetValue(inventoryType, out ListInventoryType value))
            {
                return value;
            }

            return ListInventoryType.Classique;
        }

        /// <summary>
        /// An undefined value gives 0, the same key as Classique.
        /// </summary>
        public static int GetIntFromListInventoryType(ListInventoryType inventoryType)
        {
            return ListInventoryTypeCorrespondence
                    .FirstOrDefault(x => x.Value.Equals(inventoryType)).Key;
        }
    }
}

/*
 * Defines sixteen fixed RoleRF instances with codes 1 to 16 and looks them up by code through a
 * dictionary filled on the first lookup. The roles are created once, at type initialization, by
 * the default factory. A factory installed later through ChangeImplementation changes lookup,
 * loading and option clearing, but not the role objects themselves. RazOptions empties the Options
 * collection of every role already in the dictionary.
 */
using System;
using System.Collections.Generic;

namespace com.jallarel.dotnet.stocksrf.models.factories
{
    public class RoleRfFactory
    {
        /// <summary>
        /// Static field initializers run in textual order, and the role fields below call CreateNew
        /// on this field. It must therefore stay above them; declared below, it would still be null
        /// there and type initialization would fail.
        /// </summary>
        private static RoleRfFactory m_CurrentFactory = new RoleRfFactory();
        /// <summary>
        /// Because it is static, one dictionary is shared by every factory instance, subclasses
        /// included. It starts empty.
        /// </summary>
        protected static readonly Dictionary<int, StockRF.models.RoleRF> m_List = new Dictionary<int, StockRF.models.RoleRF>();

        /// <summary>
        /// Each code passed here matches the key LoadList uses for the same role, for example 15
        /// for RoleReceptionByList.
        /// </summary>
        public static readonly StockRF.models.RoleRF RoleTransfer = m_CurrentFactory.CreateNew(1, "Transfert", StockRF.models.RoleRF.Roles.Transfert);
        public static readonly StockRF.models.RoleRF RolePreparationByScan = m_CurrentFactory.CreateNew(2, "Préparation scan", StockRF.models.RoleRF.Roles.ScanPreparation);
        public static readonly StockRF.models.RoleRF RolePreparationByList = m_CurrentFactory.CreateNew(3, "Préparation liste", StockRF.models.RoleRF.Roles.ListPreparation);
        public static readonly StockRF.models.RoleRF RoleInventoryByScan = m_CurrentFactory.CreateNew(4, "Inventaire par scan", StockRF.models.RoleRF.Roles.ScanInventory);
        public static readonly StockRF.models.RoleRF RoleListToMove = m_CurrentFactory.CreateNew(5, "Liste à déplacer", StockRF.models.RoleRF.Roles.ListToMove);
        public static readonly StockRF.models.RoleRF RoleStockConsultation = m_CurrentFactory.CreateNew(6, "Consultation stocks", StockRF.models.RoleRF.Roles.StockConsultation);
        public static readonly StockRF.models.RoleRF RoleSpecific = m_CurrentFactory.CreateNew(7, "Spécifique", StockRF.models.RoleRF.Roles.Specific);
        public static readonly StockRF.models.RoleRF RoleNonSignificatif = m_CurrentFactory.CreateNew(8, "** Non significatif **", StockRF.models.RoleRF.Roles.None);
        public static readonly StockRF.models.RoleRF RoleInventoryByList = m_CurrentFactory.CreateNew(9, "Inventaire par liste", StockRF.models.RoleRF.Roles.ListInventory);
        public static readonly StockRF.models.RoleRF RolePalettization = m_CurrentFactory.CreateNew(10, "Palettisation", StockRF.models.RoleRF.Roles.Palletisation);
        public static readonly StockRF.models.RoleRF RoleTruckLoading = m_CurrentFactory.CreateNew(11, "Chargement camion", StockRF.models.RoleRF.Roles.TruckLoading);
        public static readonly StockRF.models.RoleRF RoleIntersiteTransfer = m_CurrentFactory.CreateNew(12, "Transfert intersites", StockRF.models.RoleRF.Roles.Intersite);
        public static readonly StockRF.models.RoleRF RoleSpecific2 = m_CurrentFactory.CreateNew(13, "Spécifique 2", StockRF.models.RoleRF.Roles.Specific2);
        public static readonly StockRF.models.RoleRF RoleSpecific3 = m_CurrentFactory.CreateNew(14, "Spécifique 3", StockRF.models.RoleRF.Roles.Specific3);
        public static readonly StockRF.models.RoleRF RoleReceptionByList = m_CurrentFactory.CreateNew(15, "Réception par liste", StockRF.models.RoleRF.Roles.ReceptionByList);
        public static readonly StockRF.models.RoleRF RoleReceptionByScan = m_CurrentFactory.CreateNew(16, "Réception par scan", StockRF.models.RoleRF.Roles.ReceptionByScan);

        public static void ChangeImplementation(RoleRfFactory pNewFactory)
        {
            if (pNewFactory != null)
            {
                m_CurrentFactory = pNewFactory;
                return;
            }
            throw new ArgumentNullException();
        }

        public static StockRF.models.RoleRF Get(int pCode)
        {
            return m_CurrentFactory.GetRole(pCode);
        }

        public static void RazOptions()
        {
            m_CurrentFactory.DoRazOptions();
        }

        /// <summary>
        /// Uses Add, which throws on a duplicate key, so it must run only while the dictionary is
        /// empty, as GetRole ensures.
        /// </summary>
        protected virtual void LoadList()
        {
            m_List.Add(1, RoleTransfer);
            m_List.Add(2, RolePreparationByScan);
            m_List.Add(3, RolePreparationByList);
            m_List.Add(4, RoleInventoryByScan);
            m_List.Add(5, RoleListToMove);
            m_List.Add(6, RoleStockConsultation);
            m_List.Add(7, RoleSpecific);
            m_List.Add(8, RoleNonSignificatif);
            m_List.Add(9, RoleInventoryByList);
            m_List.Add(10, RolePalettization);
            m_List.Add(11, RoleTruckLoading);
            m_List.Add(12, RoleIntersiteTransfer);
            m_List.Add(13, RoleSpecific2);
            m_List.Add(14, RoleSpecific3);
            m_List.Add(15, RoleReceptionByList);
            m_List.Add(16, RoleReceptionByScan);

        }

        /// <summary>
        /// Loads the dictionary on the first call, then returns the role for the code or null when
        /// the code is absent. Get(16) gives RoleReceptionByScan; Get(0) or Get(17) gives null.
        /// </summary>
        protected virtual StockRF.models.RoleRF GetRole(int pCode)
        {
            if (m_List == null || m_List.Count == 0)
            {
                LoadList();
            }
            if (m_List.ContainsKey(pCode))
            {
                return m_List[pCode];
            }
            return null;
        }

        protected virtual StockRF.models.RoleRF CreateNew(int pCode, string pLibelle, StockRF.models.RoleRF.Roles pRole)
        {
            return new StockRF.models.RoleRF(pCode, pLibelle, pRole);
        }

        /// <summary>
        /// Walks only the dictionary, so before any Get call it is empty and no role is cleared.
        /// Roles with null Options are skipped.
        /// </summary>
        protected virtual void DoRazOptions()
        {
            foreach (StockRF.models.RoleRF role in m_List.Values)
            {
                if (role != null && role.Options != null)
                {
                    role.Options.Clear();
                }
            }
        }
    }
}

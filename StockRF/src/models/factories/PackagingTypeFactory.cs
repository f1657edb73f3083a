using System;
using System.Collections.Generic;
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf.models;

namespace com.jallarel.dotnet.stocksrf.models.factories
{
    /// <summary>
    /// Fabrique d'instances de types d'emballage.
    /// </summary>
    public class PackagingTypeFactory
    {
        /// <summary>
        /// Same local-menu loading as the palletisation factory but with its own static cache and
        /// menu number.
        /// </summary>
        private static PackagingTypeFactory m_CurrentFactory = new PackagingTypeFactory();
        protected static Dictionary<int, MenuLocal> m_List = new Dictionary<int, MenuLocal>();
        /// <summary>
        /// Menu number sent as XMENULOC for packaging types.
        /// </summary>
        protected const int MenuNumber = 13746;

        public static void ChangeImplementation(PackagingTypeFactory pNewFactory)
        {
            if (pNewFactory == null)
            {
                throw new ArgumentNullException();
            }
            m_CurrentFactory = pNewFactory;
        }

        public int MenuLocal
        {
            get { return MenuNumber; }
        }

        /// <summary>
        /// Liste des menus locaux pour la fonction.
        /// </summary>
        #region public static Dictionary<int, MenuLocal> List { get; }
        public static Dictionary<int, MenuLocal> List
        {
            get { return m_CurrentFactory.GetList; }
        }
        #endregion

        /// <summary>
        /// Méthode qui retourne un menu local.
        /// </summary>
        /// <param name="pCode">Le code du menu.</param>
        /// <returns>Retourne le menu dont le code a été passé en paramètre, null si il n'existe pas.</returns>
        public static PackagingType Get(int pCode)
        {
            return (PackagingType)m_CurrentFactory.GetByCode(pCode);
        }

        /// <summary>
        /// Méthode qui retourne un monu local à partir de sa désignation.
        /// </summary>
        /// <param name="pDescription">Le label du menu local recherché.</param>
        /// <returns>Retourne le menu local dont la désignation a été passée en paramètre, null si il n'existe pas.</returns>
        public static PackagingType GetByDescription(string pDescription)
        {
            return (PackagingType)m_CurrentFactory.GetStatusByDescription(pDescription);
        }

        /// <summary>
        /// Méthode qui créé un menu local.
        /// </summary>
        /// <param name="pCode">Le code du menu local.</param>
        /// <param name="pDescription">Le label du menu local.</param>
        /// <returns>Retourne le menu créé.</returns>
        protected virtual MenuLocal CreateNew(int pCode, string pDescription)
        {
            return new PackagingType(pCode, pDescription);
        }

        /// <summary>
        /// Empty counts as not loaded, so an empty service result is requested again on each
        /// access.
        /// </summary>
        protected virtual Dictionary<int, MenuLocal> GetList
        {
            get
            {
                if (m_List == null || m_List.Count == 0)
                {
                    LoadList();
                }
                return m_List;
            }
        }

        protected virtual MenuLocal GetByCode(int pCode)
        {
            if (m_List == null || m_List.Count == 0)
            {
                LoadList();
            }
            // Missing codes return null rather than throwing.
            if (m_List.ContainsKey(pCode))
            {
                return m_List[pCode];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// First exact, case-sensitive Name match wins; null if nothing matches.
        /// </summary>
        protected virtual MenuLocal GetStatusByDescription(string pDescription)
        {
            //Je force le chargement de la liste.
            if (m_List.Count == 0)
            {
                LoadList();
            }

            foreach (KeyValuePair<int, MenuLocal> lElement in m_List)
            {
                if (lElement.Value.Name.Equals(pDescription))
                {
                    return lElement.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Appends into the static dictionary; a duplicate or non-numeric XCODE throws, and a null
        /// table fails on Lines.
        /// </summary>
        protected virtual void LoadList()
        {
            SubProgSimpleParams Param = new SubProgSimpleParams();
            Param.Set("XMENULOC", this.MenuLocal);
            WebService pService = new WebService("XGETVALML", Param);
            VerticalApp.WebServiceServerManager.Execute(pService);
            foreach (X3TableLine pLine in pService.GetTable().Lines)
            {
                // Built via m_CurrentFactory so the Get casts to PackagingType hold only if the
                // active factory creates PackagingType.
                m_List.Add(Convert.ToInt32(pLine.Get("XCODE")), m_CurrentFactory.CreateNew(Convert.ToInt32(pLine.Get("XCODE")), pLine.Get("XLIBELLE")));
            }
        }
    }
}

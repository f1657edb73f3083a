using System;
using System.Collections.Generic;
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf.models;

namespace com.jallarel.dotnet.stocksrf.models.factories
{
    /// <summary>
    /// Fabrique d'instances de modes de palettisation.
    /// </summary>
    public class ModePalettisationFactory
    {
        /// <summary>
        /// m_List is static and shared across all instances, so swapping the implementation keeps
        /// the already loaded entries.
        /// </summary>
        private static ModePalettisationFactory m_CurrentFactory = new ModePalettisationFactory();
        protected static Dictionary<int, MenuLocal> m_List = new Dictionary<int, MenuLocal>();
        /// <summary>
        /// Number sent as XMENULOC to select which local menu the service returns.
        /// </summary>
        protected const int MenuNumber = 5933;

        public static void ChangeImplementation(ModePalettisationFactory pNewFactory)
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
        public static Dictionary<int, MenuLocal> List
        {
            get { return m_CurrentFactory.GetList; }
        }

        /// <summary>
        /// Méthode qui retourne un menu local.
        /// </summary>
        /// <param name="pCode">Le code du menu.</param>
        /// <returns>Retourne le menu dont le code a été passé en paramètre, null si il n'existe pas.</returns>
        public static ModePalettisation Get(int pCode)
        {
            return (ModePalettisation)m_CurrentFactory.GetByCode(pCode);
        }

        /// <summary>
        /// Méthode qui retourne un monu local à partir de sa désignation.
        /// </summary>
        /// <param name="pDescription">Le label du menu local recherché.</param>
        /// <returns>Retourne le menu local dont la désignation a été passée en paramètre, null si il n'existe pas.</returns>
        public static ModePalettisation GetByDescription(string pDescription)
        {
            return (ModePalettisation)m_CurrentFactory.GetStatusByDescription(pDescription);
        }

        /// <summary>
        /// Méthode qui créé un menu local.
        /// </summary>
        /// <param name="pCode">Le code du menu local.</param>
        /// <param name="pDescription">Le label du menu local.</param>
        /// <returns>Retourne le menu créé.</returns>
        protected virtual MenuLocal CreateNew(int pCode, string pDescription)
        {
            return new ModePalettisation(pCode, pDescription);
        }

        /// <summary>
        /// An empty dictionary counts as not loaded, so a service returning no lines triggers a new
        /// load on every access.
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
            // Unknown codes give null, and the public Get cast then also yields null.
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
        /// Returns the first entry whose Name equals pDescription exactly (case-sensitive); null
        /// when none matches.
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
                // An entry with a null Name would throw here.
                if (lElement.Value.Name.Equals(pDescription))
                {
                    return lElement.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Adds to the existing dictionary; a duplicate XCODE in the result, or a non-numeric one,
        /// throws during Convert or Add.
        /// </summary>
        protected virtual void LoadList()
        {
            SubProgSimpleParams Param = new SubProgSimpleParams();
            Param.Set("XMENULOC", this.MenuLocal);
            WebService pService = new WebService("XGETVALML", Param);
            VerticalApp.WebServiceServerManager.Execute(pService);
            foreach (X3TableLine pLine in pService.GetTable().Lines)
            {
                // Entries are built by m_CurrentFactory, so a replaced factory decides the
                // concrete type the public casts expect.
                m_List.Add(Convert.ToInt32(pLine.Get("XCODE")), m_CurrentFactory.CreateNew(Convert.ToInt32(pLine.Get("XCODE")), pLine.Get("XLIBELLE")));
            }
        }
    }
}

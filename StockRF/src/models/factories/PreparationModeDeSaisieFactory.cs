/*
 * Supplies the PreparationModeDeSaisie entries of local menu 5930, fetched from the XGETVALML
 * subprogram and cached in a static dictionary keyed by XCODE. The first lookup, by code, by label
 * or of the whole list, triggers the load. Later calls reuse the cache for as long as it holds at
 * least one entry. The static methods go through a replaceable factory instance, while the cache
 * belongs to the class itself.
 */
using System;
using System.Collections.Generic;

using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf.models;

namespace com.jallarel.dotnet.stocksrf.models.factories
{
    public class PreparationModeDeSaisieFactory
    {
        protected const int MenuNumber = 5930;
        /// <summary>
        /// Static and never reset, so entries loaded before a ChangeImplementation call stay in use
        /// afterwards.
        /// </summary>
        protected static Dictionary<int, MenuLocal> m_List = new Dictionary<int, MenuLocal>();
        private static PreparationModeDeSaisieFactory m_CurrentFactory = new PreparationModeDeSaisieFactory();

        public static void ChangeImplementation(PreparationModeDeSaisieFactory pNewFactory)
        {
            if (pNewFactory != null)
                m_CurrentFactory = pNewFactory;
            else
                throw new ArgumentNullException();
        }

        /// <summary>
        /// Instance property that LoadList sends as the XMENULOC parameter, so the menu number
        /// decides which labels the server returns.
        /// </summary>
        public int MenuLocal
        {
            get
            {
                 return MenuNumber;
            }
        }

        public static Dictionary<int, MenuLocal> List
        {
            get
            {
                return m_CurrentFactory.GetList;
            }
        }

        /// <summary>
        /// Returns null when the code is not in the list. The cast expects CreateNew to have
        /// produced a PreparationModeDeSaisie.
        /// </summary>
        public static PreparationModeDeSaisie Get(int pCode)
        {
            return (PreparationModeDeSaisie)m_CurrentFactory.GetByCode(pCode);
        }

        public static PreparationModeDeSaisie GetByDescription(string pDescription)
        {
            return (PreparationModeDeSaisie) m_CurrentFactory.GetStatusByDescription(pDescription);
        }

        protected virtual MenuLocal CreateNew(int pCode, string pDescription)
        {
            return new PreparationModeDeSaisie(pCode, pDescription);
        }

        protected virtual Dictionary<int, MenuLocal> GetList
        {
            get
            {
                // An empty cache is treated as not loaded, so an empty server answer causes a new
                // request on every call.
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
            if (m_List.ContainsKey(pCode))
            {
                return m_List[pCode];
            }
            return null;
        }

        /// <summary>
        /// The match is an exact, case-sensitive comparison against Name. The first match found
        /// while enumerating the dictionary is returned, or null when nothing matches.
        /// </summary>
        protected virtual MenuLocal GetStatusByDescription(string pDescription)
        {
            if (m_List.Count == 0)
                LoadList();

            foreach (KeyValuePair<int, MenuLocal> kvp in m_List)
            {
                if (kvp.Value.Name.Equals(pDescription))
                    return kvp.Value;
            }
            return null;
        }

        protected virtual void LoadList()
        {
            // extraire les libellés ML
            SubProgSimpleParams param = new SubProgSimpleParams();
            param.Set("XMENULOC", this.MenuLocal);
            WebService ws2 = new WebService("XGETVALML", param);
            VerticalApp.WebServiceServerManager.Execute(ws2);

            // Each row's XCODE is converted with Convert.ToInt32, so non-numeric text throws
            // FormatException. Dictionary.Add throws on a code that is already present.
            foreach (X3TableLine tableLine in ws2.GetTable().Lines)
            {
                m_List.Add(Convert.ToInt32(tableLine.Get("XCODE")), m_CurrentFactory.CreateNew(Convert.ToInt32(tableLine.Get("XCODE")), tableLine.Get("XLIBELLE")));
            }
        }
    }
}

/*
 * Supplies the PreparationPrincipeIdentification entries of local menu 5931, loaded once from the
 * XGETVALML subprogram into a static code-to-entry dictionary. Lookups by code, by label or of the
 * full list trigger the load while the cache is empty and then read from it. Entries are created
 * through CreateNew on the factory instance currently installed, and the public Get methods cast
 * them back to PreparationPrincipeIdentification.
 */
using System;
using System.Collections.Generic;

using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf.models;

namespace com.jallarel.dotnet.stocksrf.models.factories
{
    public class PreparationPrincipeIdentificationFactory
    {
        protected const int MenuNumber = 5931;
        /// <summary>
        /// This cache lives on the class rather than on the installed instance, so replacing the
        /// implementation does not clear entries that are already loaded.
        /// </summary>
        protected static Dictionary<int, MenuLocal> m_List = new Dictionary<int, MenuLocal>();
        private static PreparationPrincipeIdentificationFactory m_CurrentFactory = new PreparationPrincipeIdentificationFactory();

        public static void ChangeImplementation(PreparationPrincipeIdentificationFactory pNewFactory)
        {
            if (pNewFactory != null)
                m_CurrentFactory = pNewFactory;
            else
                throw new ArgumentNullException();
        }

        /// <summary>
        /// Returns the fixed menu number 5931, which LoadList passes to the server as XMENULOC.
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
        /// A code that is absent after loading gives null. Entries made by an overriding CreateNew
        /// must still be PreparationPrincipeIdentification for the cast to succeed.
        /// </summary>
        public static PreparationPrincipeIdentification Get(int pCode)
        {
            return (PreparationPrincipeIdentification)m_CurrentFactory.GetByCode(pCode);
        }

        public static PreparationPrincipeIdentification GetByDescription(string pDescription)
        {
            return (PreparationPrincipeIdentification) m_CurrentFactory.GetStatusByDescription(pDescription);
        }

        protected virtual MenuLocal CreateNew(int pCode, string pDescription)
        {
            return new PreparationPrincipeIdentification(pCode, pDescription);
        }

        protected virtual Dictionary<int, MenuLocal> GetList
        {
            get
            {
                // Loading happens whenever the dictionary has no entries, so a server that returns
                // no rows is queried again on every access.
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
        /// Loads the list when it is empty, then returns the first entry whose Name equals the
        /// given text exactly, with case counted. It returns null when there is no such entry.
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
            // The menu number sent here selects which set of labels XGETVALML returns.
            param.Set("XMENULOC", this.MenuLocal);
            WebService ws2 = new WebService("XGETVALML", param);
            VerticalApp.WebServiceServerManager.Execute(ws2);

            // XCODE is parsed as an int both for the key and for the entry. A non-numeric code
            // throws FormatException, and a repeated code makes Dictionary.Add throw.
            foreach (X3TableLine tableLine in ws2.GetTable().Lines)
            {
                m_List.Add(Convert.ToInt32(tableLine.Get("XCODE")), m_CurrentFactory.CreateNew(Convert.ToInt32(tableLine.Get("XCODE")), tableLine.Get("XLIBELLE")));
            }
        }
    }
}

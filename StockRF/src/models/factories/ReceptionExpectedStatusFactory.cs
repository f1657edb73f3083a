/*
 * Looks up reception statuses, fetched from a server-side list and cached as code-to-object
 * entries. The static List, Get and GetByDescription forward to the instance installed by
 * ChangeImplementation. Any lookup finding m_List empty first runs LoadList, which calls the
 * XGETVALML web service with this factory's menu number and wraps each returned row in an object
 * built by CreateNew.
 */
using com.jallarel.dotnet.stockrf.webservices;
using System;
using System.Collections.Generic;

namespace com.jallarel.dotnet.stocksrf.models.factories
{
    public class ReceptionExpectedStatusFactory
    {
        public static void ChangeImplementation(ReceptionExpectedStatusFactory pNewFactory)
        {
            if (pNewFactory != null)
            {
                m_CurrentFactory = pNewFactory;
            }
            else
            {
                throw new System.ArgumentNullException();
            }
        }

        protected const int MenuNumber = 13719;

        public int MenuLocal => MenuNumber;

        public static Dictionary<int, MenuLocal> List => m_CurrentFactory.GetList;

        /// <summary>
        /// A code not in the cache gives null, which the cast keeps; objects of another type from
        /// an overridden CreateNew make the cast throw InvalidCastException.
        /// </summary>
        public static ReceptionExpectedStatus Get(int pCode) => (ReceptionExpectedStatus)m_CurrentFactory.GetByCode(pCode);
        public static ReceptionExpectedStatus GetByDescription(string pDescription) => (ReceptionExpectedStatus)m_CurrentFactory.GetStatusByDescription(pDescription);

        protected virtual MenuLocal CreateNew(int pCode, string pDescription)
        {
            return new ReceptionExpectedStatus(pCode, pDescription);
        }

        protected virtual Dictionary<int, MenuLocal> GetList
        {
            get
            {
                // An empty cache is treated as unloaded, so a service returning no rows is called
                // again on every access.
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
            else
            {
                return null;
            }
        }

        protected virtual MenuLocal GetStatusByDescription(string pDescription)
        {
            if (m_List.Count == 0)
            {
                LoadList();
            }

            // Compares names with exact, case-sensitive Equals and returns the first match in
            // enumeration order, or null.
            foreach (var item in m_List)
            {
                if (item.Value.Name.Equals(pDescription))
                {
                    return item.Value;
                }
            }
            return null;
        }

        protected virtual void LoadList()
        {
            SubProgSimpleParams param = new SubProgSimpleParams();
            param.Set("XMENULOC", this.MenuLocal);
            WebService ws = new WebService("XGETVALML", param);
            VerticalApp.WebServiceServerManager.Execute(ws);
            foreach (X3TableLine line in ws.GetTable().Lines)
            {
                // XCODE supplies the key and XLIBELLE the name; a repeated code makes
                // Dictionary.Add throw ArgumentException, with the earlier rows already cached.
                m_List.Add(Convert.ToInt32(line.Get("XCODE")), m_CurrentFactory.CreateNew(Convert.ToInt32(line.Get("XCODE")), line.Get("XLIBELLE")));
            }
        }

        /// <summary>
        /// Being static, the cache survives a ChangeImplementation swap and is shared with any
        /// replacement instance.
        /// </summary>
        protected static Dictionary<int, MenuLocal> m_List = new Dictionary<int, MenuLocal>();

        private static ReceptionExpectedStatusFactory m_CurrentFactory = new ReceptionExpectedStatusFactory();
    }
}

/*
 * Looks up reception origin types, fetched from a server-side list and cached as code-to-object
 * entries. The static List, Get and GetByDescription forward to the instance installed by
 * ChangeImplementation. Each lookup fills the shared m_List through LoadList when it is empty;
 * LoadList calls the XGETVALML web service with this factory's menu number and turns each returned
 * row into an object via CreateNew.
 */
using com.jallarel.dotnet.stockrf.webservices;
using System;
using System.Collections.Generic;

namespace com.jallarel.dotnet.stocksrf.models.factories
{
    public class ReceptionExpectedOriginTypeFactory
    {
        public static void ChangeImplementation(ReceptionExpectedOriginTypeFactory pNewFactory)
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

        protected const int MenuNumber = 13709;

        public int MenuLocal => MenuNumber;

        public static Dictionary<int, MenuLocal> List => m_CurrentFactory.GetList;

        /// <summary>
        /// A missing code yields null, which the cast passes through; a replacement CreateNew
        /// returning another type makes this cast throw InvalidCastException.
        /// </summary>
        public static ReceptionExpectedOriginType Get(int pCode) => (ReceptionExpectedOriginType)m_CurrentFactory.GetByCode(pCode);
        public static ReceptionExpectedOriginType GetByDescription(string pDescription) => (ReceptionExpectedOriginType)m_CurrentFactory.GetStatusByDescription(pDescription);

        protected virtual MenuLocal CreateNew(int pCode, string pDescription)
        {
            return new ReceptionExpectedOriginType(pCode, pDescription);
        }

        protected virtual Dictionary<int, MenuLocal> GetList
        {
            get
            {
                // Empty counts as not loaded, so if the service returns no rows the next access
                // calls it again.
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

            // A linear scan with exact, case-sensitive Equals; the first match in dictionary
            // enumeration order is returned.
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
                // The code comes from XCODE and the name from XLIBELLE; a code repeated in the
                // rows makes Dictionary.Add throw ArgumentException after the earlier rows were
                // already added.
                m_List.Add(Convert.ToInt32(line.Get("XCODE")), m_CurrentFactory.CreateNew(Convert.ToInt32(line.Get("XCODE")), line.Get("XLIBELLE")));
            }
        }

        /// <summary>
        /// Static, so after a ChangeImplementation swap the new instance still sees entries the old
        /// one loaded.
        /// </summary>
        protected static Dictionary<int, MenuLocal> m_List = new Dictionary<int, MenuLocal>();

        private static ReceptionExpectedOriginTypeFactory m_CurrentFactory = new ReceptionExpectedOriginTypeFactory();
    }
}

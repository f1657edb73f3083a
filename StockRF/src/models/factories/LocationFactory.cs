/*
 * Builds Location objects and fetches lists of locations for a user from remote services, through
 * a swappable factory held in a static field. Each public static method forwards to the instance
 * in m_CurrentFactory, so a subclass installed with ChangeImplementation can override creation or
 * any of the three list queries. Each list method sends the user code and the user's site code to
 * a named service and runs it through VerticalApp.WebServiceServerManager. It then turns the XLOC
 * value of each returned table line into a Location, and gives an empty list rather than null when
 * no table comes back.
 */
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf;
using com.jallarel.dotnet.stocksrf.models;
using System;
using System.Collections.Generic;

namespace com.jallarel.dotnet.stocksrf.models.factories
{
    public class LocationFactory
    {
        /// <summary>
        /// Process-wide instance that every static entry point delegates to; it starts as the base
        /// class and is replaced only through ChangeImplementation.
        /// </summary>
        private static LocationFactory m_CurrentFactory = new LocationFactory();

        public static void ChangeImplementation(LocationFactory pNewFactory)
        {
            // Null is rejected so the static methods never call into a missing factory.
            if (pNewFactory == null)
            {
                throw new ArgumentNullException();
            }
            m_CurrentFactory = pNewFactory;
        }

        public static Location New(string pCode)
        {
            return m_CurrentFactory.CreateNew(pCode);
        }

        public static List<Location> ListEmplacementsPreparation(User pUser)
        {
            return m_CurrentFactory.GetListEmplacementsPreparation(pUser);
        }

        public static List<Location> ListEmplacementsCamion(User pUser)
        {
            return m_CurrentFactory.GetListEmplacementsCamion(pUser);
        }

        public static List<Location> ListEmplacementsReception(User pUser)
        {
            return m_CurrentFactory.GetListEmplacementsReception(pUser);
        }

        protected virtual Location CreateNew(string pCode)
        {
            return new Location(pCode);
        }

        protected virtual List<Location> GetListEmplacementsPreparation(User pUser)
        {
            SubProgSimpleParams pSPSP = new SubProgSimpleParams();
            // pUser and its Site must both be non-null, since both codes are read before the
            // service is built.
            pSPSP.Set("XUSER", pUser.Code);
            pSPSP.Set("XSITE", pUser.Site.Code);
            WebService pWS = new WebService("XSLISTEMP", pSPSP);
            VerticalApp.WebServiceServerManager.Execute(pWS);
            List<Location> pList = new List<Location>();
            X3Table pTable = pWS.GetTable();
            // Without a result table the loop is skipped and an empty list is returned, so callers
            // can iterate without a null check.
            if (pTable != null)
            {
                foreach (X3TableLine Ligne in pTable.Lines)
                {
                    // Each line is built through m_CurrentFactory rather than this, so the
                    // installed implementation's CreateNew decides what Location object is
                    // produced.
                    Location pLoc = m_CurrentFactory.CreateNew(Ligne.Get("XLOC"));
                    pList.Add(pLoc);
                }
            }
            return pList;
        }

        protected virtual List<Location> GetListEmplacementsCamion(User pUser)
        {
            SubProgSimpleParams pSPSP = new SubProgSimpleParams();
            pSPSP.Set("XUSER", pUser.Code);
            pSPSP.Set("XSITE", pUser.Site.Code);
            WebService pWS = new WebService("XSLISTEMPC", pSPSP);
            VerticalApp.WebServiceServerManager.Execute(pWS);
            List<Location> pList = new List<Location>();
            X3Table pTable = pWS.GetTable();
            if (pTable != null)
            {
                foreach (X3TableLine Ligne in pTable.Lines)
                {
                    Location pLoc = m_CurrentFactory.CreateNew(Ligne.Get("XLOC"));
                    pList.Add(pLoc);
                }
            }
            return pList;
        }

        protected virtual List<Location> GetListEmplacementsReception(User pUser)
        {
            SubProgSimpleParams pSPSP = new SubProgSimpleParams();
            pSPSP.Set("XUSER", pUser.Code);
            pSPSP.Set("XSITE", pUser.Site.Code);
            WebService pWS = new WebService("XX1HTLLOCR", pSPSP);
            VerticalApp.WebServiceServerManager.Execute(pWS);
            List<Location> pList = new List<Location>();
            X3Table pTable = pWS.GetTable();
            if (pTable != null)
            {
                foreach (X3TableLine Ligne in pTable.Lines)
                {
                    Location pLoc = m_CurrentFactory.CreateNew(Ligne.Get("XLOC"));
                    pList.Add(pLoc);
                }
            }
            return pList;
        }
    }
}

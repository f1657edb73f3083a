/*
 * Creates Packaging objects and caches them by code in a static dictionary, so each code maps to
 * one shared instance. It also lists the packagings offered for a packaging type by calling
 * XPALSELPAC with the current user's site, the current role and option, and the type code. Every
 * call goes through a replaceable static factory instance.
 */
using com.jallarel.dotnet.stockrf.webservices;
using System;
using System.Collections.Generic;

namespace com.jallarel.dotnet.stocksrf.models.factories
{
    public class PackagingFactory
    {
        protected static PackagingFactory m_CurrentFactory = new PackagingFactory();
        /// <summary>
        /// Static cache shared by every factory instance, including ones installed later, keyed by
        /// packaging code.
        /// </summary>
        protected static Dictionary<string, Packaging> _Packagings = new Dictionary<string, Packaging>();

        public static void ChangeImplementation(PackagingFactory pNewFactory)
        {
            if (pNewFactory == null)
            {
                throw new ArgumentNullException();
            }
            m_CurrentFactory = pNewFactory;
        }

        public static Packaging New(string pCode)
        {
            return m_CurrentFactory.CreateNew(pCode);
        }

        public static Packaging New(string pCode, string name)
        {
            return m_CurrentFactory.CreateNew(pCode, name);
        }

        public static ICollection<Packaging> GetPackagingList(PackagingType packagingType)
        {
            return m_CurrentFactory.DoGetPackagingList(packagingType);
        }

        protected virtual Packaging CreateNew(string code)
        {
            // The first call for a code fixes its instance; later calls return that same object.
            if (!(_Packagings.ContainsKey(code)))
            {
                _Packagings[code] = new Packaging(code);
            }
            return _Packagings[code];
        }

        protected virtual Packaging CreateNew(string code, string name)
        {
            // A cached entry wins. If "P1" was first created through the one-argument overload, a
            // later New("P1", "Box") returns that earlier instance and the name passed now is not
            // applied.
            if (!(_Packagings.ContainsKey(code)))
            {
                _Packagings[code] = new Packaging(code, name);
            }
            return _Packagings[code];
        }

        public virtual ICollection<Packaging> DoGetPackagingList(PackagingType packagingType)
        {
            SubProgSimpleParams pSPSP = new SubProgSimpleParams();
            pSPSP.Set("XSITE", User.Current.Site.Code);
            pSPSP.Set("XROLE", NavigationManager.CurrentRole.Code);
            pSPSP.Set("XOPTION", NavigationManager.CurrentOption.Code);
            pSPSP.Set("XTYPEMB", packagingType.Code);
            WebService pWS = new WebService("XPALSELPAC", pSPSP);
            VerticalApp.WebServiceServerManager.Execute(pWS);
            ICollection<Packaging> packagingList = new List<Packaging>();
            X3Table pTable = pWS.GetTable();
            if (pTable != null)
            {
                foreach (X3TableLine Ligne in pTable.Lines)
                {
                    // New goes through the current factory and its cache, so listing reuses
                    // instances already handed out for the same code.
                    packagingList.Add(New(Ligne.Get("XPCK"), Ligne.Get("XPCKDES")));
                }
            }
            return packagingList;
        }
    }
}

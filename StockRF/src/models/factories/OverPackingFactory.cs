/*
 * Creates OverPacking objects and rebuilds in-progress overpackings with their sub-packings from
 * the XSSCCS service, through a replaceable static factory instance. One creation path asks the
 * XSSCC service for a new number, sending the site, the current user, role, option and zone plus
 * the print settings, then builds the object from the returned XNUM. The list queries send a small
 * flag table and group the returned lines by their XPP1 code into OverPacking objects. Each line
 * is then attached as a sub-packing, with PackagingFactory and SubPackingFactory supplying the
 * parts.
 */
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf.models.interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace com.jallarel.dotnet.stocksrf.models.factories
{
    public class OverPackingFactory
    {
        #region properties
        /// <summary>
        /// Protected rather than private so subclasses can reach the installed instance; every
        /// static method delegates to it.
        /// </summary>
        protected static OverPackingFactory m_CurrentFactory = new OverPackingFactory();
        protected string m_CodePreparateur;
        protected string m_CodePreparation;
        protected string m_BonLivraison;
        protected string m_CodeClientLivre;
        #endregion properties

        public static void ChangeImplementation(OverPackingFactory pNewFactory)
        {
            if (pNewFactory == null)
            {
                throw new ArgumentNullException();
            }
            m_CurrentFactory = pNewFactory;
        }

        public static OverPacking New(string pCode, bool pValide, Packaging pPackaging)
        {
            return m_CurrentFactory.CreateNew(pCode, pValide, pPackaging);
        }

        public static OverPacking New(Site pSite, bool pImprime, string pEtatImpression, int pNombreEditions)
        {
            return m_CurrentFactory.CreateNew(pSite, pImprime, pEtatImpression, pNombreEditions);
        }

        /// <summary>
        /// Retourne la liste des OverPacking en cours.
        /// </summary>
        public static List<OverPacking> GetInProgressOverpackings()
        {
            return m_CurrentFactory.DoGetInProgressOverpackings();
        }

        /// <summary>
        /// Retourne la liste des OverPacking en cours par document.
        /// </summary>
        public static List<OverPacking> GetInProgressOverpackings(IDocumentX3 document)
        {
            return m_CurrentFactory.DoGetInProgressOverpackings(document);
        }

        protected virtual OverPacking CreateNew(Site pSite, bool pImprime, string pEtatImpression, int pNombreEditions)
        {
            SubProgSimpleParams pSP = new SubProgSimpleParams();
            pSP.Set("XSITE", pSite.Code);
            // Requires User.Current with a Site, and NavigationManager's current role and option
            // codes, to be set before the call.
            pSP.Set("XUSER", Convert.ToString(User.Current.Code));
            pSP.Set("XROLE", NavigationManager.CurrentRoleCode);
            pSP.Set("XOPTION", NavigationManager.CurrentOptionCode);
            pSP.Set("XCODZONE", User.Current.Site.Zone);
            pSP.Set("XIMPRIME", pImprime ? "1" : "0");
            pSP.Set("XIMPRIME", pImprime ? "1" : "0");
            pSP.Set("XETAT", pEtatImpression);
            pSP.Set("XNBR", Convert.ToString(pNombreEditions));
            WebService pWS = new WebService("XSSCC", pSP);
            VerticalApp.WebServiceServerManager.Execute(pWS);
            // The new object takes its code from the XNUM output field, starts as not valid and
            // has no Packaging; it is built through the three-argument CreateNew, so an override
            // there also applies here.
            return CreateNew(pWS.GetField("XNUM"), false, null);
        }

        protected virtual OverPacking CreateNew(string pCode, bool pValide, Packaging pPackaging)
        {
            return new OverPacking(pCode, pValide, pPackaging);
        }

        protected virtual List<OverPacking> DoGetInProgressOverpackings()
        {
            // The parameterless query is the document query with null, which leaves the XVCRTYP
            // and XVCRNUM parameters unset.
            return DoGetInProgressOverpackings(null);
        }

        protected virtual List<OverPacking> DoGetInProgressOverpackings(IDocumentX3 document)
        {
            List<OverPacking> returnedValue = new List<OverPacking>();

            SubProgSimpleParams spsp = new SubProgSimpleParams();
            spsp.Set("XSCAN", string.Empty);
            if (document != null)
            {
                spsp.Set("XVCRTYP", document.Type.Code);
                spsp.Set("XVCRNUM", document.Code);
            }
            // The input table holds a single line with XFLG set to 1.
            spsp.Table = new X3Table(30, "E2");
            X3TableLine txl = new X3TableLine();
            txl.Add("XFLG", 1);
            spsp.Table.Add(txl);
            WebService ws = new WebService("XSSCCS", spsp);
            VerticalApp.WebServiceServerManager.Execute(ws);
            X3Table xl = ws.GetTable();
            // A table Size of zero yields an empty list; otherwise lines are processed in the
            // order returned.
            if (xl.Size > 0)
            {
                foreach (X3TableLine Ligne in xl.Lines)
                {
                    // Lines sharing an XPP1 code belong to one OverPacking: the first such line
                    // creates it with its XPCK packaging, and later lines find it in the list.
                    // Returned lines (A,1), (A,2), (B,1) therefore give two overpackings, with A
                    // holding two sub-packings.
                    OverPacking newOP = returnedValue.FirstOrDefault(C => C.Code.Equals(Ligne.Get("XPP1")));
                    if (newOP == null)
                    {
                        // Calling the static New routes creation through m_CurrentFactory, which
                        // may be a different instance than this.
                        newOP = New(Ligne.Get("XPP1"), false, PackagingFactory.New(Ligne.Get("XPCK")));
                        returnedValue.Add(newOP);
                    }
                    // Every line, whether its parent is new or reused, adds one sub-packing built
                    // from XPP2 and the XPCKLIN packaging and linked to its parent.
                    var newSubPacking = SubPackingFactory.New(newOP, Ligne.Get("XPP2"), PackagingFactory.New(Ligne.Get("XPCKLIN")));
                    newOP.Elements[newSubPacking.Code] = newSubPacking;
                }
            }
            return returnedValue;
        }

        public virtual string CodePreparateur
        {
            get
            {
                return m_CodePreparateur;
            }
        }
        public virtual string CodePreparation
        {
            get
            {
                return m_CodePreparation;
            }
        }
        public virtual string BonLivraison
        {
            get
            {
                return m_BonLivraison;
            }
        }
        public virtual string CodeClientLivre
        {
            get
            {
                return m_CodeClientLivre;
            }
        }

        /// <summary>
        /// Retourne la liste des SSCC ouvert.
        /// </summary>
        /// <returns>La liste des SSCC ouverts.</returns>
        protected virtual List<OverPacking> GetListeSSCCOuverts(string pCodePreparateur, string pCodePreparation, string pBonLivraison, string pCodeClientLivre)
        {
            // Builds the same XPP1-grouped result as DoGetInProgressOverpackings, but sends a
            // two-line flag table with XFLG 1 and 2 and never sets a document filter.
            List<OverPacking> pSSCCOuverts = new List<OverPacking>();

            SubProgSimpleParams pSPSP = new SubProgSimpleParams();
            pSPSP.Set("XSCAN", "");
            pSPSP.Table = new X3Table(30, "E2");
            X3TableLine pXTL = new X3TableLine();
            pXTL.Add("XFLG", (int)1);
            pSPSP.Table.Add(pXTL);
            pXTL = new X3TableLine();
            pXTL.Add("XFLG", (int)2);
            pSPSP.Table.Add(pXTL);

            WebService pWS = new WebService("XSSCCS", pSPSP);
            VerticalApp.WebServiceServerManager.Execute(pWS);
            X3Table pXT = pWS.GetTable();
            if (pXT.Size > 0)
            {
                foreach (X3TableLine Ligne in pXT.Lines)
                {
                    OverPacking pSSCC = pSSCCOuverts.FirstOrDefault(C => C.Code.Equals(Ligne.Get("XPP1")));
                    if (pSSCC == null)
                    {
                        pSSCC = New(Ligne.Get("XPP1"), false, PackagingFactory.New(Ligne.Get("XPCK")));
                        pSSCCOuverts.Add(pSSCC);
                    }
                    var pSSCLN = SubPackingFactory.New(pSSCC, Ligne.Get("XPP2"), PackagingFactory.New(Ligne.Get("XPCKLIN")));
                    pSSCC.Elements[pSSCLN.Code] = pSSCLN;
                }
            }
            return pSSCCOuverts;
        }
    }
}

/*
 * Models a pallet identified by a code on a site, optionally with stock lines, a location and a
 * homogeneity flag. Three constructors copy what they are given and leave unset fields null or
 * false. The fourth creates a new pallet on the server: it runs the XSSCC web service call with
 * the site, current user, zone, print flag, print state and edition count, then takes the returned
 * XNUM field as its code. Ordering and equality compare codes only.
 */
using StockRF;
using com.jallarel.dotnet.stockrf.webservices;
using System;
using System.Collections.Generic;

namespace com.jallarel.dotnet.stocksrf.models
{
    public class Pallet : IComparable<Pallet>, IEquatable<Pallet>
    {
        #region Properties
        protected string m_Code;
        protected Site m_Site;
        protected List<StockLine> m_Lignes;
        protected Location m_Emplacement;
        protected Boolean m_Homogene;

        public virtual string Code
        {
            get
            {
                return m_Code;
            }
        }

        public virtual List<StockLine> Lignes
        {
            get
            {
                return m_Lignes;
            }
            set
            {
                m_Lignes = value;
            }
        }

        public virtual Location Emplacement
        {
            get
            {
                return m_Emplacement;
            }
            set
            {
                m_Emplacement = value;
            }
        }

        public virtual Boolean Homogene
        {
            get
            {
                return m_Homogene;
            }
        }

        public virtual Site Site
        {
            get
            {
                return m_Site;
            }
        }
        #endregion


        #region Constructeur
        public Pallet(string pCodePalette, Site pSite, List<StockLine> pLignes, Location pEmplacement, Boolean pHomog)
        {
            m_Code = pCodePalette;
            m_Site = pSite;
            m_Lignes = pLignes;
            m_Emplacement = pEmplacement;
            m_Homogene = pHomog;
        }

        /// <summary>
        /// With this constructor Lignes and Emplacement stay null and Homogene stays false.
        /// Homogene has no public setter, so it cannot be changed from outside afterwards.
        /// </summary>
        public Pallet(string pCode, Site pSite)
        {
            m_Code = pCode;
            m_Site = pSite;
        }

        public Pallet(string pCode, Site pSite, Boolean pHomog)
        {
            m_Code = pCode;
            m_Site = pSite;
            m_Homogene = pHomog;
        }

        /// <summary>
        /// Appel à la procédure X3 XSSCC pour la création d'une nouvelle palette
        /// </summary>
        public Pallet(Site pSite, Boolean pImprime, String pEtatImpression, int pNombreEditions)
        {
            // Needs User.Current and its Site to be set, since both are read while the parameters
            // are built.
            SubProgSimpleParams prms = new SubProgSimpleParams();
            prms.Set("XSITE", pSite.Code);
            prms.Set("XUSER", Convert.ToString(User.Current.Code));
            prms.Set("XCODZONE", User.Current.Site.Zone);
            // The print flag is sent as the text "1" or "0".
            prms.Set("XIMPRIME", (pImprime ? "1" : "0"));
            prms.Set("XETAT", pEtatImpression);
            prms.Set("XNBR", pNombreEditions);
            WebService WS = new WebService("XSSCC", prms);
            // Execute must finish before GetField is read, because the new pallet code comes from
            // the call's result.
            VerticalApp.WebServiceServerManager.Execute(WS);
            m_Code = WS.GetField("XNUM");
            m_Site = pSite;
        }
        #endregion

        #region IComparable<Palette> Membres
        /// <summary>
        /// Null sorts before this pallet (returns 1). Otherwise the codes are compared as strings.
        /// </summary>
        public virtual int CompareTo(Pallet pOther)
        {
            if (null == pOther)
            {
                return 1;
            }

            return Code.CompareTo(pOther.Code);
        }
        #endregion

        #region IEquatable<Palette> Membres
        /// <summary>
        /// Equality uses the code only, so two pallets on different sites with the same code are
        /// equal.
        /// </summary>
        public virtual bool Equals(Pallet pOther)
        {
            if (null == pOther)
            {
                return false;
            }

            return Code.Equals(pOther.Code);
        }
        #endregion

    }
}

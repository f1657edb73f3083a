/*
 * Holds an intersite transfer: its number, origin and destination sites, creation date, creating
 * user, current user and pallet count. The full constructor copies the values it is given. The
 * user-only constructor gets a new number from a server web service and takes the origin site,
 * date and both users from that user. Two transfers are equal through Equals when their numbers
 * match.
 */
using System;
using com.jallarel.dotnet.stockrf.webservices;

namespace com.jallarel.dotnet.stocksrf.models
{
    public class IntersiteTransfer
    {
        protected String m_Numero;
        protected Site m_SiteOrigine;
        protected Site m_SiteDestination;
        protected DateTime m_DateCreation;
        protected User m_UserCreation;
        protected Pallet m_SSCC;
        protected User m_Utilisateur;
        protected int m_NombreDePalettes;

        #region Properties

        public virtual String Numero => m_Numero;

        public virtual Site SiteOrigine
        {
            get => m_SiteOrigine;
            set => m_SiteOrigine = value;
        }

        public virtual Site SiteDestination
        {
            get => m_SiteDestination;
            set => m_SiteDestination = value;
        }

        public virtual DateTime DateCreation
        {
            get => m_DateCreation;
            set => m_DateCreation = value;
        }

        public virtual User UserCreation
        {
            get => m_UserCreation;
            set => m_UserCreation = value;
        }

        /// <summary>
        /// Requires a creating user; a null m_UserCreation throws here.
        /// </summary>
        public virtual String UserCreationCode => m_UserCreation.Code;
        public virtual Pallet SSCC => m_SSCC;
        public virtual User Utilisateur => m_Utilisateur;

        public virtual int NombreDePalettes
        {
            get => m_NombreDePalettes;
            set => m_NombreDePalettes = value;
        }

        #endregion
        #region Constructors

        public IntersiteTransfer(String pNumero, Site pSiteOrigine, Site pSiteDestination, DateTime pDateCreation, User pUserCreation, User pUser, int pNombreDePalettes)
        {
            m_Numero = pNumero;
            m_SiteDestination = pSiteDestination;
            m_SiteOrigine = pSiteOrigine;
            m_DateCreation = pDateCreation;
            m_UserCreation = pUserCreation;
            m_Utilisateur = pUser;
            m_NombreDePalettes = pNombreDePalettes;
        }

        public IntersiteTransfer(User pUser)
        {
            // On récupère le prochain numéro de BP automatiquement
            SubProgSimpleParams paramBP = new SubProgSimpleParams();
            // The web service must be executed before GetField is called, since the number is read
            // from its result; the user's site code is passed as XFCY.
            paramBP.Set("XFCY", pUser.Site.Code);
            WebService wsNumeroBP = new WebService("XNUMPREPA", paramBP);
            VerticalApp.WebServiceServerManager.Execute(wsNumeroBP);
            m_Numero = wsNumeroBP.GetField("XNUMPREP");
            m_Utilisateur = pUser;
            m_SiteOrigine = pUser.Site;
            // DateTime.Today keeps only the local date, with the time at midnight; the destination
            // stays null and the pallet count 0.
            m_DateCreation = DateTime.Today;
            m_UserCreation = pUser;
        }

        #endregion

        /// <summary>
        /// An overload, not an override of Object.Equals, so lists and dictionaries using default
        /// equality still compare by reference; it also needs a non-null number on this instance.
        /// </summary>
        public bool Equals(IntersiteTransfer pOther)
        {
            if (pOther == null) return false;
            return this.m_Numero.Equals(pOther.Numero);
        }
    }
}

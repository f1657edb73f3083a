/*
 * Fetches the inventory sessions for the current user, site, role and option from the XLISLIST web
 * service and turns each returned table row into an InventorySession. Creation goes through a
 * replaceable static factory instance, so a subclass installed with ChangeImplementation can
 * change how sessions are built or fetched.
 */
using com.jallarel.dotnet.stockrf.webservices;
using System;
using System.Collections.Generic;
using com.jallarel.dotnet.stocksrf.conversion;

namespace com.jallarel.dotnet.stocksrf.models.factories
{
    public class InventorySessionFactory
    {

        #region Variables statiques

        /// <summary>
        /// Shared instance used by the static entry points; it is replaced only through
        /// ChangeImplementation.
        /// </summary>
        static private InventorySessionFactory m_CurrentFactory = new InventorySessionFactory();

        #endregion

        #region Méthodes statiques

        /// <summary>
        /// A null replacement throws, and the current factory stays in place.
        /// </summary>
        public static void ChangeImplementation(InventorySessionFactory pNewFactory)
        {
            if (pNewFactory != null)
                m_CurrentFactory = pNewFactory;
            else
                throw new ArgumentNullException();
        }

        public static InventorySession New( string pNumeroSession , string pDesSession ,  DateTime pDateSession , string pNumeroListe  , int pNombreLignes , int pNombreLignesComptees , Site pSite , int pNombreComptage , int pNombreRecomptage , Boolean pCumulQuantite , InventorySession.ListInventoryType pTypeInventaire , int pNumeroComptage )
        {
            return m_CurrentFactory.CreateNew( pNumeroSession , pDesSession , pDateSession ,  pNumeroListe , pNombreLignes , pNombreLignesComptees , pSite , pNombreComptage , pNombreRecomptage , pCumulQuantite , pTypeInventaire , pNumeroComptage );
        }

        public static List<InventorySession> GetInventorySessionList()
        {
            return m_CurrentFactory.DoGetInventorySessionList();
        }


        #endregion

        #region Méthodes protégées

        protected virtual InventorySession CreateNew(string pNumeroSession , string pDesSession ,  DateTime pDateSession , string pNumeroListe  , int pNombreLignes , int pNombreLignesComptees , Site pSite , int pNombreComptage , int pNombreRecomptage , Boolean pCumulQuantite, InventorySession.ListInventoryType pTypeInventaire , int pNumeroComptage )
        {
            return new InventorySession( pNumeroSession , pDesSession , pDateSession , pNumeroListe ,  pNombreLignes , pNombreLignesComptees , pSite , pNombreComptage , pNombreRecomptage , pCumulQuantite, pTypeInventaire , pNumeroComptage );
        }

        /// <summary>
        /// Returns an empty list when the service sends no table.
        /// </summary>
        protected virtual List<InventorySession> DoGetInventorySessionList()
        {
            List < InventorySession > l_Sessions = new List<InventorySession>();

            SubProgSimpleParams l_SubProgParams = new SubProgSimpleParams();
            // The query is scoped to the current user, the user's site and the current navigation
            // role and option.
            l_SubProgParams.Set("XUSER" , User.Current.Code);
            l_SubProgParams.Set("XSITE" , User.Current.Site.Code);
            l_SubProgParams.Set("XROLE" , NavigationManager.CurrentRoleCode);            
            l_SubProgParams.Set("XOPTION" , NavigationManager.CurrentOptionCode);
            WebService l_WebService = new WebService( "XLISLIST" , l_SubProgParams );
          VerticalApp.WebServiceServerManager.Execute(l_WebService);

            X3Table l_Table = l_WebService.GetTable();
            if ( l_Table != null )
            {
                foreach (X3TableLine l_TableLine in l_Table.Lines)
                {
                    string l_NumSession = l_TableLine.Get("XNUMSES");
                    string l_DesSession = l_TableLine.Get("XLIBSES");
                    // Session date text is converted through DateConvert.
                    DateTime l_DateSession = DateConvert.StringToDate(l_TableLine.Get("XDATSES"));
                    string l_NumListe = l_TableLine.Get("XNUMLIS");
                    int l_NbrLignes = l_TableLine.GetInt32( "XLIGINV");
                    int l_NbrLWignesCpt = l_TableLine.GetInt32( "XLIGCPT");
                    // Each session gets its own site from the row's code and name, not the user's
                    // site.
                    Site l_Site = SiteFactory.New( l_TableLine.Get("XSTOFCY"), l_TableLine.Get("XFCYNAM"));
                    int l_NbrCmptgs = l_TableLine.GetInt32( "XX1HNBRC");
                    int l_NbrRecmptgs = l_TableLine.GetInt32( "XX1HNBRR");
                    bool l_CumulQty = l_TableLine.GetBoolean( "XX1HCUMQ");
                    // Every session gets the type Classique and counting number 0, whatever the
                    // row contains.
                    InventorySession.ListInventoryType l_TypeInvetaire = InventorySession.ListInventoryType.Classique;
                    int l_NumeroCmptg = 0;


                    // Construction goes through the installed factory's CreateNew, not through
                    // this instance, so a replacement factory controls the session type here as
                    // well.
                    InventorySession l_Session = m_CurrentFactory.CreateNew(l_NumSession , l_DesSession , l_DateSession , l_NumListe , l_NbrLignes , l_NbrLWignesCpt , l_Site, l_NbrCmptgs , l_NbrRecmptgs , l_CumulQty , l_TypeInvetaire , l_NumeroCmptg );
                    l_Sessions.Add(l_Session);
                }
            }
            return l_Sessions;
        }


        #endregion

    }
}

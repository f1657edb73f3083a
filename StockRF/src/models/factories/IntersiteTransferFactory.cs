/*
 * Creates IntersiteTransfer objects through one replaceable static factory instance. The static
 * New overloads and GetIntersiteTransferList each forward to protected virtual methods on that
 * instance, so a subclass installed with ChangeImplementation changes how transfers are built and
 * listed. The list method calls the XLISPREPA web service and filters by three values: the current
 * user's code, the current user's site as origin, and the requested destination. It turns each
 * returned table line into a transfer through the current factory's CreateNew.
 */
using System;
using System.Collections.Generic;
using com.jallarel.dotnet.stockrf.webservices;

namespace com.jallarel.dotnet.stocksrf.models.factories
{
    public class IntersiteTransferFactory
    {
        /// <summary>
        /// Every static call shares this instance. It starts as the base implementation, so New
        /// works without any prior setup.
        /// </summary>
        private static IntersiteTransferFactory m_CurrentFactory = new IntersiteTransferFactory();

        /// <summary>
        /// Null is rejected, so m_CurrentFactory can never become null. The earlier instance is
        /// simply replaced.
        /// </summary>
        public static void ChangeImplementation(IntersiteTransferFactory pNewFactory)
        {
            if (pNewFactory != null)
                m_CurrentFactory = pNewFactory;
            else
                throw new ArgumentNullException();
        }

        public static IntersiteTransfer New(
              string pNumero
            , Site pSiteOrigine
            , Site pSiteDestination
            , DateTime pDateCreation
            , User pUserCreation
            , User pUser
            , int pNombreDePalettes)
        {
            return m_CurrentFactory.CreateNew(
                  pNumero
                , pSiteOrigine
                , pSiteDestination
                , pDateCreation
                , pUserCreation
                , pUser
                , pNombreDePalettes);
        }

        public static IntersiteTransfer New(User pUser)
        {
            return m_CurrentFactory.CreateNew(pUser);
        }

        public static List<IntersiteTransfer> GetIntersiteTransferList(string pSiteDestination)
        {
            return m_CurrentFactory.DoGetIntersiteTransferList(pSiteDestination);
        }

        protected virtual IntersiteTransfer CreateNew(
              string pNumero
            , Site pSiteOrigine
            , Site pSiteDestination
            , DateTime pDateCreation
            , User pUserCreation
            , User pUser
            , int pNombreDePalettes)
        {
            return new IntersiteTransfer(
                  pNumero
                , pSiteOrigine
                , pSiteDestination
                , pDateCreation
                , pUserCreation
                , pUser
                , pNombreDePalettes);
        }

        protected virtual IntersiteTransfer CreateNew(User pUser)
        {
            return new IntersiteTransfer(pUser);
        }

        protected virtual List<IntersiteTransfer> DoGetIntersiteTransferList(string pSiteDestination)
        {
            var output = new List<IntersiteTransfer>();

            SubProgSimpleParams pSimpleParams = new SubProgSimpleParams();
            // This reads User.Current and its Site, so both must be set before the list is
            // requested.
            pSimpleParams.Set("XUSER", User.Current.Code);
            pSimpleParams.Set("XSITORI", User.Current.Site.Code);
            pSimpleParams.Set("XSITDES", pSiteDestination);

            WebService WebspService = new WebService("XLISPREPA", pSimpleParams);
            // Execute must run before GetTable, or the table will not hold this call's reply.
            VerticalApp.WebServiceServerManager.Execute(WebspService);

            X3Table X3output = WebspService.GetTable();

            // If the service returns no table, the caller gets an empty list rather than an
            // exception.
            if (X3output != null)
            {
                foreach (X3TableLine line in X3output.Lines)
                {
                    string numero = line.Get("XNUMPREP");
                    string siteOrig = line.Get("XFCYORI");
                    string siteCode = line.Get("XFCYNOR");
                    string siteDestCode = line.Get("XFCYDES");
                    string siteDestName = line.Get("XFCYNAM");
                    DateTime dateCrea = line.GetDate("XCREDAT");
                    string userCrea = line.Get("XCREUSR");
                    int nbPal = line.GetInt32("XNBPAL");

                    var site = SiteFactory.New(siteOrig, siteCode);
                    var siteDest = SiteFactory.New(siteDestCode, siteDestName);
                    // Only the creator's code comes from the line, with an empty second argument.
                    // The transfer's own user is User.Current.
                    var u = UserFactory.New(userCrea, "");

                    // The call goes through m_CurrentFactory rather than this, so an installed
                    // replacement's CreateNew builds every listed item.
                    var intersiteTransfer = m_CurrentFactory.CreateNew(numero, site, siteDest, dateCrea, u, User.Current, nbPal);
                    output.Add(intersiteTransfer);
                }
            }
            return output;
        }
    }
}

/*
 * Creates User objects and logs a user in against the server. Static members forward to a
 * replaceable current factory instance. Connexion sends the login, device identifiers, server
 * alias and application version to XCONNEXRF, collects the allowed function codes, attaches each
 * listed option to its role, and builds the user with the site from the answer. ConnexionConfirm
 * calls XCONNEXCNF separately and turns any failure into a localized authentication error.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stockrf.webservices.exceptions;
using com.jallarel.dotnet.stocksrf.translations;
using StockRF.models;

namespace com.jallarel.dotnet.stocksrf.models.factories
{
    /// <summary>
    /// Factory to create user objects.
    /// </summary>
    public class UserFactory
    {
        /// <summary>
        /// Replaced through ChangeImplementation; each static method forwards to it.
        /// </summary>
        private static UserFactory m_CurrentFactory = new UserFactory();

        /// <summary>
        /// Sets the implementation of the factory.
        /// </summary>
        /// <param name="pNewFactory">New factory implementation.</param>
        public static void ChangeImplementation(UserFactory pNewFactory)
        {
            if (pNewFactory != null)
            {
                m_CurrentFactory = pNewFactory;
            }
            else
            {
                // A null factory is refused, so the static methods always have an instance to
                // call.
                throw new ArgumentNullException();
            }
        }

        /// <summary>
        /// Creates a new user.
        /// </summary>
        /// <param name="pCode">Code of the user.</param>
        /// <param name="pName">Name of the user.</param>
        /// <returns>The user that has been created</returns>
        public static User New(string pCode, string pName)
        {
            return m_CurrentFactory.CreateNew(pCode, pName);
        }

        public static User New(string pCode, string pLogin, string pPassword, Site pSite, List<string> pForbiddenFunctions)
        {
            return m_CurrentFactory.CreateNew(pCode, pLogin, pPassword, pSite, pForbiddenFunctions);
        }

        /// <summary>
        /// Creates a new user.
        /// </summary>
        /// <param name="pCode">Code of the user.</param>
        /// <param name="pName">Name of the user.</param>
        /// <returns>The user that has been created</returns>
        protected virtual User CreateNew(string pCode, string pName)
        {
            return new User(pCode, pName);
        }

        protected virtual User CreateNew(string pCode, string pLogin, string pPassword, Site pSite, List<string> pForbiddenFunctions)
        {
            return new User(pCode, pLogin, pPassword, pSite, pForbiddenFunctions);
        }

        public static User Connexion(string pLogin, string pPassword, WebServiceAccess server, string codeLangue, ApplicationFile applicationFile)
        {
            return m_CurrentFactory.UserConnexion(pLogin, pPassword, server, codeLangue, applicationFile);
        }

        protected virtual User UserConnexion(string pLogin, string pPassword, WebServiceAccess server, string codeLangue, ApplicationFile applicationFile)
        {
            pPassword = string.Empty;

            var parameters = new SubProgSimpleParams();
            parameters.Set("XLOGIN", pLogin);
            parameters.Set("XMDP", pPassword);
            parameters.Set("XNXID", VerticalApp.UniqueIdService.GetUniqueId());
            parameters.Set("XNXMAC", UniqueId.GetMacAdress());
            parameters.Set("XNXIP", UniqueId.GetIPAdress());
            parameters.Set("XNXPOO", server.Alias);

            // When applicationFile is null all three version fields are sent empty; XVERNAM joins
            // the two names with one space, so names "V" and "S" give "V S".
            parameters.Set("XVERSTD", applicationFile != null ? applicationFile.VerticalVersion.ToString() : string.Empty);
            // The specific version is sent only when the file marks itself as specific.
            parameters.Set("XVERSPE", applicationFile != null && applicationFile.IsSpecificVersion ? applicationFile.SpecificVersion.ToString() : string.Empty);
            parameters.Set("XVERNAM", applicationFile != null ? applicationFile.VerticalName + " " + applicationFile.SpecificName : string.Empty);

            var wws = new WebService("XCONNEXRF", parameters);
            VerticalApp.WebServiceServerManager.Execute(wws);

            var FunctionList = new List<string>();
            X3Table xtable = wws.GetTable();

            if (xtable != null)
            {
                foreach (X3TableLine line in xtable.Lines)
                {
                    // Every row adds its function code, whether or not it also carries an option.
                    string tmpFonction = line.Get("XTFCINT");
                    FunctionList.Add(tmpFonction);
                    string option = line.Get("XTFOPTION");
                    if (!String.IsNullOrEmpty(option))
                    {
                        var libelle = line.Get("XTFLIBOPT");
                        var roleRf = RoleRfFactory.Get(line.GetInt32("XTFROLE"));
                        // An option whose role number RoleRfFactory does not resolve is dropped,
                        // while its function code stays in the list.
                        if (roleRf != null)
                        {
                            // Création de l'option rf correspondant
                            var ortf = OptionRfFactory.New(option, libelle, roleRf);
                            roleRf.AddOption(ortf);
                        }
                    }
                }
            }

            // Built through m_CurrentFactory so an overriding factory's CreateNew is used; the
            // site comes from four fields of the answer.
            return m_CurrentFactory.CreateNew(wws.GetField("XCODUSER"), pLogin, pPassword, SiteFactory.New(wws.GetField("XSITE"), wws.GetField("XNOMSITE"), wws.GetField("XZONE"), wws.GetField("XNOMZONE")), FunctionList);
        }

        /// <summary>
        /// Allow to confirm the connexion of the user to the WS.
        /// </summary>
        public static void ConnexionConfirm()
        {
            m_CurrentFactory.ConnexionWSConfirm();
        }

        /// <summary>
        /// Allow to confirm the connexion of the user to the WS.
        /// </summary>
        protected virtual void ConnexionWSConfirm()
        {
            // Any failure, including reading XRETWS, is rethrown as a plain Exception with the
            // localized ErrorWSAuth message and the original as inner exception.
            try
            {
                var parameters = new SubProgSimpleParams();
                parameters.Set("XENTS", "test");
                var wws = new WebService("XCONNEXCNF", parameters);
                VerticalApp.WebServiceServerManager.Execute(wws);

                var RetWS = wws.GetInt32("XRETWS");
            }
            catch (ErrorWebServiceException wse)
            {
                // The specific ErrorWebServiceException handler must come before the general one,
                // which the compiler enforces; both produce the same message.
                throw new Exception(message.ResourceManager.GetString("ErrorWSAuth", Config.SelectedLanguage), wse);
            }
            catch (Exception e)
            {
                throw new Exception(message.ResourceManager.GetString("ErrorWSAuth", Config.SelectedLanguage), e);
            }
        }
    }
}

using com.jallarel.dotnet.stockrf.webservices;
using System;

namespace com.jallarel.dotnet.stocksrf.models.factories
{
    /// <summary>
    /// Factory des ReceptionExpecteds
    /// </summary>
    public class ReceptionExpectedFactory : Object
    {
        #region Singleton

        /// <summary>
        /// instance courante de la factory
        /// </summary>
        private static ReceptionExpectedFactory m_CurrentFactory = new ReceptionExpectedFactory();

        /// <summary>
        /// modifie la factory courante
        /// </summary>
        /// <param name="pNewFactory">nouvelle factory</param>
        public static void ChangeImplementation(ReceptionExpectedFactory pNewFactory)
        {
            // A null replacement is refused so the static calls always have an instance to forward
            // to.
            if (pNewFactory != null)
            {
                m_CurrentFactory = pNewFactory;
            }
            else
            {
                throw new ArgumentNullException();
            }
        }

        #endregion

        #region Méthodes

        /// <summary>
        /// renvoie le reception expected correspondant au paramètre choisi
        /// </summary>
        /// <param name="code">code du reception expected</param>
        /// <returns></returns>
        public static ReceptionExpected New(string code)
        {
            return m_CurrentFactory.CreateNew(code);
        }

        /// <summary>
        /// renvoie la reception expected correspondant au code scanne
        /// </summary>
        /// <param name="receptionExpectedCode">code scanne</param>
        /// <returns></returns>
        public static ReceptionExpected GetReceptionExpectedFromScan(string receptionExpectedCode)
        {
            // The three steps are split into overridable methods so a subclass can change the
            // parameters, the call or the parsing separately; they run in order parameters, call,
            // parse.
            return m_CurrentFactory.DoGetReceptionExpectedFromScan(
                m_CurrentFactory.DoGetReceptionExpectedFromScanWebService(
                m_CurrentFactory.DoGetReceptionExpectedFromScanParams(receptionExpectedCode)),
                receptionExpectedCode);
        }
        #endregion

        #region Méthodes protégées

        /// <summary>
        /// Renvoi un reception expected suivant les paramètres
        /// </summary>
        /// <param name="code">code du reception expected</param>
        /// <returns></returns>
        protected virtual ReceptionExpected CreateNew(string code)
        {
            return new ReceptionExpected(code);
        }

        /// <summary>
        /// récupère les paramètres pour lancer le webservice
        /// </summary>
        /// <param name="receptionExpectedCode">code saisi</param>
        /// <returns></returns>
        protected virtual SubProgSimpleParams DoGetReceptionExpectedFromScanParams(string receptionExpectedCode)
        {
            SubProgSimpleParams parameters = new SubProgSimpleParams();
            parameters.Set("XUSER", User.Current.Code);
            parameters.Set("XSITE", User.Current.Site.Code);
            parameters.Set("XROLE", NavigationManager.CurrentRole.Code);
            parameters.Set("XOPTION", NavigationManager.CurrentOption.Code);
            parameters.Set("XNUM", receptionExpectedCode);

            return parameters;
        }

        /// <summary>
        /// envoie un webservice pour récupérer le code scanné
        /// </summary>
        /// <param name="parameters">paramètres du webservice</param>
        /// <returns></returns>
        protected virtual WebService DoGetReceptionExpectedFromScanWebService(SubProgSimpleParams parameters)
        {
            // The call runs synchronously; the response is read afterwards by the parsing step.
            WebService webServ = new WebService("XX1HTCTLAR", parameters);
            VerticalApp.WebServiceServerManager.Execute(webServ);
            return webServ;
        }

        /// <summary>
        /// effectue la post-traitement et créer le reception expected
        /// </summary>
        /// <param name="receptionExpectedWS">paramètres du webservice</param>
        /// <returns></returns>
        protected virtual ReceptionExpected DoGetReceptionExpectedFromScan(WebService receptionExpectedWS, string receptionExpectedCode)
        {
            // A non-numeric status or line count fails here, before any object is created.
            ReceptionExpectedStatus status = ReceptionExpectedStatusFactory.Get(receptionExpectedWS.GetInt32("XSTA"));
            Site site = SiteFactory.New(receptionExpectedWS.GetField("XPRHFCY"), receptionExpectedWS.GetField("XPRHFCYNAM"));
            string receptionist = receptionExpectedWS.GetField("XPRHUSR");
            Supplier supplier = SupplierFactory.New(receptionExpectedWS.GetField("XBPSNUM"), receptionExpectedWS.GetField("XBPSNAM"));
            Carrier carrier = CarrierFactory.New(receptionExpectedWS.GetField("XBPTNUM"), receptionExpectedWS.GetField("XBPTNAM"));
            Location receivingLocation = LocationFactory.New(receptionExpectedWS.GetField("XLOCRCP"));
            int numberOfLines = receptionExpectedWS.GetInt32("XNBL");
            int numberOfLinesProcessed = receptionExpectedWS.GetInt32("XNBLTRT");

            // Creation goes through the static New so a replaced factory is also used here; the
            // code kept is the scanned one, not a value from the response.
            ReceptionExpected created = New(receptionExpectedCode);
            created.Status = status;
            created.Site = site;
            created.Receptionist = receptionist;
            created.Supplier = supplier;
            created.Carrier = carrier;
            created.ReceivingLocation = receivingLocation;
            created.NumberOfLines = numberOfLines;
            created.NumberOfLinesProcessed = numberOfLinesProcessed;

            return created;
        }

        #endregion
    }
}

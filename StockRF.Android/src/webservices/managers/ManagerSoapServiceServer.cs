/*
 * Wraps SOAP subprogram calls for the Android client. InitInstance stores the server, alias, pool,
 * credentials and language from a WebServiceAccess and builds the endpoint URL, call context and
 * credential that every later call reuses, so it must run first. Execute makes sure the subprogram
 * description is cached, then calls ExecuteSimpleSubProg, which runs ExecuteSubProg, deserializes
 * the XML and checks the return code. Every failure path raises Failure with a typed
 * WebServiceException before throwing it; only a fully successful call raises Success with its
 * timings.
 */
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stockrf.webservices.exceptions;
using com.jallarel.dotnet.stockrf.webservices.interfaces;
using com.jallarel.dotnet.stockrf.xamarin.android.webservices.lib;
using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;


namespace com.jallarel.dotnet.stockrf.xamarin.android.webservices.managers
{
    internal class ManagerSoapServiceServer : IManagerSoapServices
    {
        /// <summary>
        /// Timeout par défaut du WebService
        /// </summary>
        private const int DEFAULT_TIMEOUT = 20000;

        private string m_Path = "";
        /// <summary>
        /// Settings string with XML-escaped separators, handed to the call context in InitInstance
        /// through its pError parameter.
        /// </summary>
        private string m_Config = "adxwss.trace.on=off&amp;adxwss.trace.size=16384&amp;adonix.trace.on=off&amp;adonix.trace.level=3&amp;adonix.trace.size=8&amp;adxwss.optreturn=XML&amp;adxwss.beautify=false";

        private string m_Host;
        private string m_Alias;
        private string m_PoolId;
        private string m_User;
        private string m_Password;
        private string m_Language;
        private CServiceAdxCallContext m_Context;
        /// <summary>
        /// Built by InitInstance from the host and CServiceAdxSubProgram.URL_SUBPATH; null until
        /// then.
        /// </summary>
        private string URL;
        private NetworkCredential m_Credential;

        #region évènements
        /// <summary>
        /// The three durations are milliseconds measured with Environment.TickCount in
        /// ExecuteSimpleSubProg.
        /// </summary>
        public delegate void SuccessHandler(string pSubProgName, string pParams, SubProgSimpleResult pResult, int pCallTime, int pParseTime, int pTotalTime);
        public event SuccessHandler Success;

        protected void OnSuccess(string pSubProgName, string pParams, SubProgSimpleResult pResult, int pCallTime, int pParseTime, int pTotalTime)
        {
            // Raising with no subscribers does nothing, so every failure path can call these
            // unconditionally.
            if (Success != null) Success(pSubProgName, pParams, pResult, pCallTime, pParseTime, pTotalTime);
        }

        public delegate void FailureHandler(WebServiceException pException);
        public event FailureHandler Failure;

        protected void OnFailure(WebServiceException pException)
        {
            if (Failure != null) Failure(pException);
        }

        public string Language
        {
            get { return m_Language; }
            set { m_Language = value; }
        }
        #endregion


        /// <summary>
        /// Constructor
        /// </summary>
        public ManagerSoapServiceServer()
        {
            
        }

        #region IManagerSoapServices Membres
        /// <summary>
        /// Same as InitInstance; one of the two must run before any call, because URL, context and
        /// credential are set only there.
        /// </summary>
        public void Initialize(WebServiceAccess pWebServiceAcces)
        {
            InitInstance(pWebServiceAcces);
        }

        public void InitInstance(WebServiceAccess pAccess)
        {
            m_Host = pAccess.Url;
            m_Alias = pAccess.Alias;
            m_PoolId = pAccess.PoolId;
            m_User = pAccess.Login;
            m_Password = pAccess.Password;
            m_Language = pAccess.Language;
            // Plain concatenation, so a host ending in '/' yields a doubled slash before the
            // sub-path.
            URL = m_Host + CServiceAdxSubProgram.URL_SUBPATH;
            // Adds a certificate check on the process-wide ServicePointManager that accepts a
            // server certificate only when there is no SSL policy error; += means each
            // InitInstance call adds another handler rather than replacing earlier ones.
            ServicePointManager.ServerCertificateValidationCallback += (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;

            // One call context is built here and shared by every subprogram object this manager
            // creates.
            m_Context = CServiceAdxCallContext.buildAdxCallContext(pLanguage: m_Language, pAlias: m_Alias, pPoolId: m_PoolId, pError: m_Config);
            
            m_Credential = new NetworkCredential(m_User, m_Password);
        }

        public CServiceAdxResult ExecuteSubProg(string SubProgName, string SubProgInputXml)
        {
            // The overloads chain down with the 20-second default and TryRefreshDesc true, so
            // plain calls get one description refresh and retry on failure.
            return ExecuteSubProg(SubProgName, SubProgInputXml, DEFAULT_TIMEOUT);
        }

        public CServiceAdxResult ExecuteSubProg(string SubProgName, string SubProgInputXml, int Timeout)
        {
            return ExecuteSubProg(SubProgName, SubProgInputXml, Timeout, true);
        }

        public CServiceAdxResult ExecuteSubProg(string SubProgName, string SubProgInputXml, int Timeout, bool TryRefreshDesc)
        {
            string vSubProgInputXml;
            // The external flow sends the caller's XML unchanged; every other flow gets a UTF-8
            // XML declaration prepended, so input in that flow is expected without one.
            if (WebServiceManager.FlowType.Equals(WebServiceManager.FlowTypes.External))
            {
                // #3464
                vSubProgInputXml = SubProgInputXml;
            }
            else
            {
            vSubProgInputXml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + SubProgInputXml;

            }
            CServiceAdxSubProgram vWebServiceAdxSubProgram;
            try
            {

                // A null activity viewer turns tracing off. A UriFormatException during
                // construction is reported through Failure and rethrown as a connection exception.
                vWebServiceAdxSubProgram = new CServiceAdxSubProgram(null, SubProgName, URL, m_Context, m_Credential);
            }
            catch (UriFormatException aUriFormatException)
            {
                ConnectionWebServiceException vException = new ConnectionWebServiceException("Paramétrage du serveur incorrect", aUriFormatException);
                OnFailure(vException);
                throw vException;
            }

            //On ajoute le Timeout à la WS
            vWebServiceAdxSubProgram.Timeout = Timeout;

            CServiceAdxResult vServiceAdxResult;
            try
            {
                // WebException becomes ConnectionWebServiceException and any other exception
                // becomes UnknownWebServiceException, each passed to Failure before being thrown
                // with the original as inner exception.
                vServiceAdxResult = vWebServiceAdxSubProgram.execRun(vSubProgInputXml);
            }
            catch (WebException aWebException)
            {
                ConnectionWebServiceException vException = new ConnectionWebServiceException("Impossible de trouver le serveur", aWebException);
                OnFailure(vException);
                throw vException;
            }
            catch (Exception aException)
            {
                UnknownWebServiceException vException = new UnknownWebServiceException("Erreur imprévue à l'appel de ExecuteSubProg()", aException);
                OnFailure(vException);
                throw vException;
            }

            if (vServiceAdxResult == null)
            {
                NoResponseWebServiceException vException = new NoResponseWebServiceException(URL, SubProgName);
                OnFailure(vException);
                throw vException;
            }

            // A status below 1 is a failed call. With TryRefreshDesc true, the description is
            // fetched and cached if missing, then the call repeats once with TryRefreshDesc false.
            // At most two run calls happen, and a second failure throws ErrorWebServiceException.
            if (vServiceAdxResult.status < 1)
            {
                if (TryRefreshDesc)
                {
                    try
                    {
                        if (!WebServiceManager.WebServiceDescriptionAllReadyLoaded(SubProgName))
                        {
                            WebServiceManager.AddWebServiceDescription(SubProgName, vWebServiceAdxSubProgram.execGetDescription().resultXml);
                        }
                    }
                    catch (Exception aException)
                    {
                        UnknownWebServiceException vException = new UnknownWebServiceException("Erreur imprévue à l'appel de ExecuteSubProg()", aException);
                        OnFailure(vException);
                        throw vException;
                    }
                    // Passes the raw SubProgInputXml, not vSubProgInputXml, so the declaration is
                    // added once again from scratch rather than doubled.
                    return ExecuteSubProg(SubProgName, SubProgInputXml, Timeout, false);
                }
                else
                {
                    ErrorWebServiceException vException = new ErrorWebServiceException(URL, SubProgName, vSubProgInputXml);
                    OnFailure(vException);
                    throw vException;
                }
            }

            // A passing status with null or empty resultXml is still a failure, so a returned
            // result always has non-empty XML.
            if (string.IsNullOrEmpty(vServiceAdxResult.resultXml))
            {
                EmptyResponseWebServiceException vException = new EmptyResponseWebServiceException(URL, SubProgName);
                OnFailure(vException);
                throw vException;
            }

            return vServiceAdxResult;
        }

        public void RefreshDescription(string SubProgName)
        {
            // Makes a network call only when WebServiceManager has no cached description for this
            // name; otherwise nothing happens.
            if (!WebServiceManager.WebServiceDescriptionAllReadyLoaded(SubProgName))
            {
                CServiceAdxSubProgram vWebServiceAdxSubProgram;
                try
                {
                    vWebServiceAdxSubProgram = new CServiceAdxSubProgram(null, SubProgName, URL, m_Context, m_Credential);

                    //On ajoute le Timeout à la WS
                    vWebServiceAdxSubProgram.Timeout = DEFAULT_TIMEOUT;
                }
                catch (UriFormatException aUriFormatException)
                {
                    ConnectionWebServiceException vException = new ConnectionWebServiceException("Paramétrage du serveur incorrect", aUriFormatException);
                    OnFailure(vException);
                    throw vException;
                }

                try
                {
                    CServiceAdxResult vWebServiceXmlDescription = vWebServiceAdxSubProgram.execGetDescription();
                    WebServiceManager.AddWebServiceDescription(SubProgName, vWebServiceXmlDescription.resultXml);
                }
                catch (WebException aWebException)
                {
                    WebServiceException vException;
                    // Connection failures and timeouts map to WebServiceExceptionTimeout; protocol
                    // errors and every other status map to
                    // WebServiceExceptionIdentificationFailed.
                    switch (aWebException.Status)
                    {
                        case WebExceptionStatus.ConnectFailure:
                            vException = new WebServiceExceptionTimeout("Impossible de trouver le serveur", aWebException);
                            break;
                        case WebExceptionStatus.ProtocolError:
                            vException = new WebServiceExceptionIdentificationFailed("Erreur d'identification", aWebException);
                            break;
                        case WebExceptionStatus.Timeout:
                            vException = new WebServiceExceptionTimeout("Impossible de trouver le serveur", aWebException);
                            break;
                        default:
                            vException = new WebServiceExceptionIdentificationFailed("Erreur d'identification", aWebException);
                            break;
                    }

                    OnFailure(vException);
                    // Thrown from inside a catch block, so the sibling catch below does not
                    // intercept it and callers see the mapped type.
                    throw vException;

                }
                catch (Exception aException)
                {
                    // Any other error, including one while storing the description, ends here.
                    UnknownWebServiceException vException = new UnknownWebServiceException("Erreur imprévue lors de la récupération de description ws " + SubProgName, aException);
                    OnFailure(vException);
                    throw vException;
                }
            }
        }

        public SubProgSimpleResult ExecuteSimpleSubProg(string SubProgName, string SubProgInputXml, bool retry)
        {
            return ExecuteSimpleSubProg(SubProgName, SubProgInputXml, DEFAULT_TIMEOUT, retry);
        }

        public SubProgSimpleResult ExecuteSimpleSubProg(string SubProgName, string SubProgInputXml, int Timeout, bool retry)
        {

            // Differences of TickCount values stay correct across its wraparound under C#'s
            // default unchecked arithmetic. Example: start 1000, call end 1350 and parse end 1400
            // give callTime 350, parseTime 50 and totalTime 400.
            int callStartTime = System.Environment.TickCount;

            // retry is passed as TryRefreshDesc, so false makes a status below 1 throw at once.
            CServiceAdxResult vServiceAdxResult = ExecuteSubProg(SubProgName, SubProgInputXml, Timeout, retry);

            int callEndTime = System.Environment.TickCount;

            SubProgSimpleResult vCallResult = WebServiceManager.ResultParser.Deserialize(SubProgName, vServiceAdxResult.resultXml);

            int parseEndTime = System.Environment.TickCount;

            int parseTime = parseEndTime - callEndTime;
            int callTime = callEndTime - callStartTime;
            int totalTime = parseEndTime - callStartTime;

            // A non-zero return code in the parsed result is a failure even though the SOAP call
            // succeeded; Success is then not raised and the measured times are not reported.
            if (vCallResult.CodeRetour != 0)
            {
                CodeRetourNonNullWebServiceException vException = new CodeRetourNonNullWebServiceException(SubProgName, SubProgInputXml, vCallResult.CodeRetour, vCallResult.MessageRetour);
                OnFailure(vException);
                throw vException;
            }

            OnSuccess(SubProgName, SubProgInputXml, vCallResult, callTime, parseTime, totalTime);

            return vCallResult;
        }

        public SubProgSimpleResult ExecuteSimpleSubProg(String SubProgName, SubProgSimpleParams Params, bool retry)
        {
            return ExecuteSimpleSubProg(SubProgName, Params, DEFAULT_TIMEOUT, retry);
        }

        public SubProgSimpleResult ExecuteSimpleSubProg(String SubProgName, SubProgSimpleParams Params, int Timeout, bool retry)
        {
            // Params are serialized to XML by WebServiceManager.ParamParser, then follow the
            // string overload.
            return ExecuteSimpleSubProg(SubProgName, WebServiceManager.ParamParser.Serialize(Params, SubProgName), Timeout, retry);
        }

        /// <summary>
        /// Unlike the string overloads, retry defaults to false here, so a failed status throws
        /// without a refresh-and-retry.
        /// </summary>
        public void Execute(WebService pWebService, int timeout = DEFAULT_TIMEOUT, bool retry = false)
        {
            // Ensures the description is cached before the call, always with the 20-second
            // default, whatever the timeout argument.
            RefreshDescription(pWebService.Name);

            SubProgSimpleResult vCallResult = ExecuteSimpleSubProg(pWebService.Name, pWebService.Params, timeout, retry);
            // Result is set only when the call succeeds; on any exception it is left untouched.
            pWebService.Result = vCallResult;
        }


        #endregion
    }
}

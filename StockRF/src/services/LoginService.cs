/*
 * Connects a user session to the web service server and keeps it alive until the user goes idle.
 * DoLogin builds the session's WebServiceAccess and registers it with
 * VerticalApp.WebServiceServerManager. It then runs a test call, resets role options and loads the
 * current user and parameters. Every server call in this class goes through that shared manager,
 * so DoLogin must run before ConnexionConfirm or DisconnectRF can reach the server. A one-minute
 * polling timer watches VerticalApp.IdleService. Once the idle limit is passed, it unlocks held
 * elements and hands control to a caller-supplied logout callback.
 */
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stockrf.webservices.exceptions;
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.models.factories;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using com.jallarel.dotnet.stocksrf.translations;
using User = com.jallarel.dotnet.stocksrf.models.User;
using NLog;
using StockRF.models;
using System;
using System.Globalization;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace com.jallarel.dotnet.stocksrf.services
{
    public class LoginService : ILoginService
    {
        /// <summary>
        /// Class/service Key
        /// </summary>
        public static string LoginServiceKey = "LoginServiceKey";
        /// <summary>
        /// Keeps StartAutoLogoutTimer from stacking timers: it is set when a timer starts and
        /// cleared only when that timer sees the idle timeout, so a later call can start a new
        /// timer.
        /// </summary>
        protected bool _isAutoLogoutTimerRunning;
        /// <summary>
        /// One static NLog logger shared by all instances; it is used only to record unlock
        /// failures during automatic logout.
        /// </summary>
        private static readonly NLog.Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Login process (Authentification and  form usage rights)
        /// </summary>
        public virtual void DoLogin(string pLogin, string pPassword, WebServiceAccess server, string codeLangue)
        {
            // The four-argument overload passes a null ApplicationFile on to
            // UserFactory.Connexion.
            DoLogin(pLogin, pPassword, server, codeLangue, null);
        }
        public virtual void DoLogin(string pLogin, string pPassword, WebServiceAccess server, string codeLangue, ApplicationFile applicationFile)
        {

            // A fresh WebServiceAccess is built from the given server's Url and Alias, a fixed
            // "pool" value, the typed credentials and the language. Only this copy is registered
            // with the manager; the original server object goes to UserFactory.Connexion.
            string srv = server.Url;
            string dos = server.Alias;
            string fon = "pool";
            string log = pLogin;
            string pwd = pPassword;
            WebServiceAccess wsAccess = new WebServiceAccess(
                                                              srv
                                                              , dos
                                                              , fon
                                                              , log
                                                              , pwd
                                                              , codeLangue);

            // This must come first: ConnexionConfirm and the later factory calls all execute
            // through this manager, so it has to point at the new session before any call is made.
            VerticalApp.WebServiceServerManager.Initialize(wsAccess);

            // Server connexion test
            ConnexionConfirm();

            // Option reset on user connexion
            RoleRfFactory.RazOptions();

            // Options are cleared before the user connects, so options from a previous session
            // cannot mix with those of the new one. Params are read only once User.Current has
            // been set.
            User.Current = UserFactory.Connexion(pLogin, pPassword, server, codeLangue, applicationFile);
            Params.GetFromX3();
        }

        /// <summary>
        /// Runs the XCONNEXCNF test call and rewraps every failure in a plain Exception, keeping
        /// the original as InnerException. Known failure kinds get a message from the message
        /// resources in the selected language. Because catch clauses are tried in order, the final
        /// catch-all only sees exceptions that none of the specific handlers matched.
        /// </summary>
        protected static void ConnexionConfirm()
        {
            try
            {
                SubProgSimpleParams subProgParams = new SubProgSimpleParams();
                subProgParams.Set("XENTWS", "test");

                WebService ws = new WebService("XCONNEXCNF", subProgParams);

                VerticalApp.WebServiceServerManager.Execute(ws);

                int result = ws.GetInt32("XRETWS");
            }
            catch (UriFormatException e)
            {
                throw new Exception(message.ResourceManager.GetString("IncorrectServerParameters", Config.SelectedLanguage), e);
            }
            catch (ResultParseWebServiceException e)
            {
                throw new Exception("Erreur parsing fichier", e);
            }
            catch (WebException e)
            {
                throw new Exception(message.ResourceManager.GetString("ImpossibleToReachServer", Config.SelectedLanguage), e);
            }
            catch (ErrorWebServiceException e)
            {
                throw new Exception(message.ResourceManager.GetString("ErrorWSAuth", Config.SelectedLanguage), e);
            }
            catch (WebServiceExceptionTimeout e)
            {
                throw new Exception(message.ResourceManager.GetString("ImpossibleToReachServer", Config.SelectedLanguage), e);
            }
            catch (WebServiceExceptionIdentificationFailed e)
            {
                throw new Exception(message.ResourceManager.GetString("IdentificationError", Config.SelectedLanguage), e);
            }
            catch (Exception e)
            {
                // Any other failure is rethrown with its own message unchanged, so callers always
                // receive the base Exception type.
                throw new Exception(e.Message, e);
            }
        }

        /// <summary>
        /// Set language for traductions
        /// </summary>
        /// <param name="language"></param>
        public virtual void SetCurrentLanguage(LanguageConfig language)
        {
            // A null language is ignored, and the current culture and translator stay as they
            // were.
            if (language != null)
            {
                Config.SelectedLanguage = language;
                // Both CultureInfo.CurrentCulture (formatting) and CurrentUICulture (resources)
                // are switched before the translator is invalidated, so anything the invalidation
                // triggers sees the new culture.
                CultureInfo.CurrentCulture = Config.SelectedLanguage;
                CultureInfo.CurrentUICulture = Config.SelectedLanguage;
                Translator.Instance.Invalidate();
            }
        }

        /// <summary>
        /// Start logout timer when user is idle
        /// </summary>
        /// <param name="callBackAsync"></param>
        public virtual void StartAutoLogoutTimer(Func<Task> callBackAsync)
        {
            // Device.StartTimer calls the lambda every minute for as long as it returns true. The
            // flag makes repeated calls no-ops while a timer is active.
            if (!_isAutoLogoutTimerRunning)
            {
                _isAutoLogoutTimerRunning = true;
                Device.StartTimer(TimeSpan.FromMinutes(1), () =>
                {
                    // check if idle timeout has exceeded
                    if (VerticalApp.IdleService.IsIdleTimeExceeded())
                    {
                        // The flag is cleared before logout is queued, so the callback can call
                        // StartAutoLogoutTimer again for the next session.
                        _isAutoLogoutTimerRunning = false;
                        // The logout work runs on the UI thread. The unlock itself is pushed to a
                        // background task so the UI thread is not blocked while it waits.
                        Device.BeginInvokeOnMainThread(async () =>
                                   {
                                       // perform logout
                                       try
                                       {
                                           //Unlock resources
                                           await Task.Run(() =>
                                           {
                                               VerticalApp.LockService.UnlockAllElements();
                                           });

                                       }
                                       catch (Exception e)
                                       {
                                           // Unlock failures are only logged, so callBackAsync
                                           // still runs even when releasing the locks fails.
                                           _logger.Error(e, "Erreur en déverrouillage");
                                       }
                                       await callBackAsync();
                                   });

                        // return false to stop timer processing
                        return false;
                    }

                    // return true to continue timer processing
                    return true;
                });
            }
        }

        /// <summary>
        /// Sends the user's login to the XDECORF service through the shared manager. The user must
        /// be non-null, because user.Login is read without a check.
        /// </summary>
        public virtual void DisconnectRF(User user)
        {
            SubProgSimpleParams subProgParams;

            subProgParams = new SubProgSimpleParams();
            subProgParams.Set("XLOGIN", user.Login);

            WebService ws = new WebService("XDECORF", subProgParams);
            VerticalApp.WebServiceServerManager.Execute(ws);
        }
    }
}

/*
 * Declares login against a web service, selection of the current language, an auto-logout timer
 * that calls an async callback, and disconnection of a user.
 */
using System;
using System.Threading.Tasks;
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stocksrf.models;

namespace com.jallarel.dotnet.stocksrf.services.interfaces
{
    public interface ILoginService
    {
        /// <summary>
        /// Obsolete without the error flag, so calls still compile with only a warning; the
        /// overload that also takes an ApplicationFile is preferred.
        /// </summary>
        [Obsolete("Utiliser la méthode avec le paramètre applicationFile")]
        void DoLogin(string pLogin, string pPassword, WebServiceAccess server, string codeLangue);
        void DoLogin(string pLogin, string pPassword, WebServiceAccess server, string codeLangue, ApplicationFile application);
        void SetCurrentLanguage(LanguageConfig language);
        void StartAutoLogoutTimer(Func<Task> callBackAsync);
        void DisconnectRF(User user);
    }
}

/*
 * Declares read-only getters for centrally managed settings: web service accesses, languages, two
 * display flags, the log level and the update server.
 */
using com.jallarel.dotnet.stockrf.webservices;
using System.Collections.Generic;

namespace com.jallarel.dotnet.stocksrf.services.interfaces
{
    public interface IManagedConfigurationService
    {
        ICollection<WebServiceAccess> GetAccesses();
        ICollection<LanguageConfig> GetLanguages();
        /// <summary>
        /// Both display flags are nullable, so callers must handle null as well as true and false.
        /// </summary>
        bool? GetIsPasswordCheckDisplayed();
        bool? GetIsPrintButtonDisplayed();
        string GetLogLevel();
        string GetUpdateServer();
    }
}

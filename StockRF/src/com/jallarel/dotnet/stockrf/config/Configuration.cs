/*
 * Holds the application settings as one mutable object. The constructor takes every value in a
 * fixed order, and each property stays settable afterwards. Accesses and Languages keep the
 * caller's collection references without copying, so a later change through the caller's reference
 * shows up here.
 */
using System.Collections.Generic;
using com.jallarel.dotnet.stockrf.webservices;

namespace com.jallarel.dotnet.stockrf.config
{
    /// <summary>
    /// The application settings: server accesses, languages, log level, page options and update server.
    /// </summary>
    public class Configuration
    {
        public ICollection<WebServiceAccess> Accesses { get; set; }
        public ICollection<LanguageConfig> Languages { get; set; }
        public string TraceLevel { get; set; }
        public bool IsPasswordCheckDisplayed { get; set; }
        public bool IsPrintButtonDisplayed { get; set; }
        public string UpdateServerUrl { get; set; }

        /// <summary>
        /// The two adjacent bool parameters mean a call that swaps the password-check and
        /// print-button arguments still compiles.
        /// </summary>
        public Configuration(ICollection<WebServiceAccess> accesses, ICollection<LanguageConfig> languages, string traceLevel, bool isPasswordCheckDisplayed, bool isPrintButtonDisplayed, string updateServerUrl)
        {
            Accesses = accesses;
            Languages = languages;
            TraceLevel = traceLevel;
            IsPasswordCheckDisplayed = isPasswordCheckDisplayed;
            IsPrintButtonDisplayed = isPrintButtonDisplayed;
            UpdateServerUrl = updateServerUrl;
        }
    }
}

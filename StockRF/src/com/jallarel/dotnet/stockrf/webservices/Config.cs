/*
 * Holds process-wide settings in static properties that any code can read or set, and defines an
 * exception that carries the key of the setting it concerns alongside its message.
 */
using Prism.Navigation;
using System;

namespace com.jallarel.dotnet.stockrf.webservices {
    public class Config {
        /// <summary>
        /// Static, so a value set anywhere is seen everywhere; until set it stays null or false.
        /// </summary>
        public static LanguageConfig SelectedLanguage { get; set; }
        public static bool IsPasswordCheckDisplayed { get; set; }
        public static bool IsPrintButtonDisplayed { get; set; }

        public static string UpdateServer { get; set; }
    }

    public class ConfigException : Exception
    {
         public string Key
        {
            get
            {
                return this.m_Key;
            }
        }

        /// <summary>
        /// Set only by the constructors and exposed read-only through Key.
        /// </summary>
        private string m_Key;
        
        public ConfigException (string pKey,string pMessage,Exception pEx)
        : base(pMessage, pEx)
        {
            this.m_Key = pKey;
        }

        public ConfigException (string pKey,string pMessage)
        : base(pMessage)
        {
            this.m_Key = pKey;
        }

    }
}

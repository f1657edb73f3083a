/*
 * Extends CultureInfo with a label made from the upper-cased three-letter ISO language code
 * followed by the culture's native name; for "fr-FR", AbreviationName is "FRA" and Description is
 * "FRA français (France)".
 */
using System;
using System.Globalization;

namespace com.jallarel.dotnet.stockrf.webservices  {
    public class LanguageConfig : CultureInfo {

        public LanguageConfig(string pName) : base(pName) {
    
        }

        public string Description {
            get {
                return this.AbreviationName + " " + NativeName;
            }
        }
        public string AbreviationName {
            get {
                return this.ThreeLetterISOLanguageName.ToUpper();
            }
        }
    }
}

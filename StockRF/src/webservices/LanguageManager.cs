/*
 * Holds a fixed list of four culture codes and checks whether a given language config is one of
 * them.
 */
using com.jallarel.dotnet.stockrf.webservices;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace com.jallarel.dotnet.stocksrf.webservices
{
    public class LanguageManager
    {
        public static ICollection<LanguageConfig> SupportedLanguages = new Collection<LanguageConfig>
        {
            new LanguageConfig("fr-FR"),
            new LanguageConfig("en-US"),
            new LanguageConfig("es-ES"),
            new LanguageConfig("pt-PT"),
        };

        public static bool IsLanguageSupported(LanguageConfig language)
        {
            // Uses LanguageConfig's default equality, so a newly built config matches only if that
            // type compares by value.
            return SupportedLanguages.Contains(language);
        }
    }
}

/*
 * Looks up localized text for the language in Config.SelectedLanguage. The indexer reads only the
 * Common resources. Translate searches several resource managers in turn and takes the first
 * non-empty entry. It then fills numbered placeholders with the caller's arguments. Invalidate
 * tells bound listeners to re-read every value, for example after the selected language changes.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Resources;
using System.Globalization;
using com.jallarel.dotnet.stockrf.webservices;

namespace com.jallarel.dotnet.stocksrf.translations
{
    public class Translator : INotifyPropertyChanged
    {
        /// <summary>
        /// Shared instance built at type initialization; the public constructor still allows
        /// separate instances.
        /// </summary>
        static public Translator Instance { get; } = new Translator();

        protected IEnumerable<ResourceManager> _ResourceManagers;

        /// <summary>
        /// Unlike Translate, this only consults Common and does not throw; a missing key yields
        /// whatever GetString returns, typically null.
        /// </summary>
        public string this[string text] => Common.ResourceManager.GetString(text, Config.SelectedLanguage);

        public event PropertyChangedEventHandler PropertyChanged = null;

        public Translator()
        {
                
            // Order decides precedence: when a key exists in several managers, the earliest one
            // listed wins.
            _ResourceManagers = new Collection<ResourceManager>()
            {
                Common.ResourceManager,
                message.ResourceManager,
                Functions.ResourceManager,
                Menu.ResourceManager,
            };
        }

        public void Invalidate()
        {
            // A null property name signals that all properties changed, so indexer bindings
            // refresh too.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
        }

        public virtual string Translate(string messageKey, params string[] replaceList)
        {
            string message = string.Empty;
            Exception exception = new Exception("Traduction not found");

            foreach (ResourceManager resourceManager in _ResourceManagers)
            {
                try
                {
                    // Any exception here, including a missing key, moves the search to the next
                    // manager; the last failure becomes the inner exception.
                    message = this.Translate(resourceManager, messageKey, Config.SelectedLanguage);
                    message = TranslateReplace(message, replaceList);
                    return message;
                }
                catch (Exception ex)
                {
                    exception = ex;
                }
            }

            throw new Exception("Traduction not found", exception);
        }

        protected virtual string Translate(ResourceManager resourceManager, string messageKey, CultureInfo cultureInfo)
        {
            var message = resourceManager.GetString(messageKey, cultureInfo);
            // An empty resource value counts as not found.
            if (!string.IsNullOrEmpty(message)) {
                return message;
            }

            throw new Exception(string.Concat("message not found in resource manager ",resourceManager.BaseName));
        }

        protected virtual string TranslateReplace(string message, string[] replaceList)
        {
            string result = message;
            // Example: "Stock {0} of {1}" with ("5", "9") becomes "Stock 5 of 9"; placeholders
            // without a matching argument stay as written.
            for(int i = 0; i < replaceList.Length; i++)
            {
                string replaceKey = "{" + i.ToString() + "}";
                result = result.Replace(replaceKey, replaceList[i]);
            }
            return result;
        }
    }
}

using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.translations;
using com.jallarel.dotnet.stocksrf.views;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.jallarel.dotnet.stocksrf.viewmodels.extensions {
    /// <summary>
    /// Helper d'extension pour la traduction des textes à utiliser
    /// avec x:ExtensionText sous l'espace de noms
    /// com:jallarel:dotnet:stocksrf:viewmodels:extensions
    /// en AXML
    /// </summary>
    public class TranslateExtension : IMarkupExtension<BindingBase> {

        /// <summary>
        /// Construit une extension de texte à partir d'un fichier de ressource Windows
        /// </summary>
        /// <param name="text">Code unique de la chaîne dans le fichier message.resx</param>
        public TranslateExtension(string text) {
            Text = text;
        }

        /// <summary>
        /// Code unique de la chaîne dans le fichier message.resx
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Non-generic entry point used by the XAML loader; it hands off to the typed overload.
        /// </summary>
        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) {
            return (object)ProvideValue(serviceProvider);
        }

        public BindingBase ProvideValue(IServiceProvider serviceProvider) {
            // Indexer path such as "[Key]" on the Translator, so the text refreshes whenever
            // Translator raises a change for that indexer.
            var binding = new Binding {
                Mode = BindingMode.OneWay,
                Path = "[" + Text + "]",
                Source = Translator.Instance
            };

            // A new binding is returned on each use, so every target updates on its own.
            return binding;        
        }
    }
}

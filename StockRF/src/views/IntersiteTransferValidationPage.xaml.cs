/*
 * Code-behind for a XAML page with compiled markup, whose constructor only builds the layout
 * declared in XAML.
 */
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using com.jallarel.dotnet.stocksrf.translations;
using com.jallarel.dotnet.stocksrf.viewmodels;

namespace com.jallarel.dotnet.stocksrf.views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IntersiteTransferValidationPage : ContentPage {
        public IntersiteTransferValidationPage() {
            // Creates the XAML-declared controls, so named elements exist only after this call.
            InitializeComponent();
        }
    }
}

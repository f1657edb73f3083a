/*
 * Code-behind for a Xamarin.Forms page whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.jallarel.dotnet.stocksrf.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfigLanguageDetailPage : ContentPage
    {
        public ConfigLanguageDetailPage()
        {
            // Builds the XAML-declared content, so named elements are only usable after this call.
            InitializeComponent();

        }
    }
}

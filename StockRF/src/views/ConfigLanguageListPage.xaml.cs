/*
 * Code-behind for a Xamarin.Forms page whose layout is defined in XAML compiled at build time.
 */
using com.jallarel.dotnet.stocksrf.viewmodels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.jallarel.dotnet.stocksrf.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfigLanguageListPage : ContentPage
    {
        public ConfigLanguageListPage()
        {
            // Builds the controls declared in the page's XAML; named elements are unset until this
            // runs.
            InitializeComponent();
        }
    }
}

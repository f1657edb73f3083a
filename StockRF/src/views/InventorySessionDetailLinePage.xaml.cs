/*
 * Code-behind for a Xamarin.Forms page whose XAML layout is compiled at build time and loaded on
 * construction.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using com.jallarel.dotnet.stocksrf.viewmodels;
using Prism.Navigation;
using Plugin.Permissions.Abstractions;
using Xamarin.Essentials;

namespace com.jallarel.dotnet.stocksrf.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InventorySessionDetailLinePage : ContentPage
    {
        public InventorySessionDetailLinePage()
        {
            // Builds the controls declared in the XAML, so named elements exist only after this
            // call.
            InitializeComponent();
        }
    }
}

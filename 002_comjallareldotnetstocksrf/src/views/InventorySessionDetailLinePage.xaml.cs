using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using com.jallarel.dotnet.stocksrf.viewmodels;
using com.jallarel.dotnet.stocksrf.dtolib;
using com.jallarel.dotnet.stocksrf.common;
using com.jallarel.dotnet.stocksrf.classes;
using com.jallarel.dotnet.stocksrf.libdata;
using Prism.Navigation;
using client.js.pdascanprintapp.classes;
using Plugin.Permissions.Abstractions;
using Xamarin.Essentials;
using com.jallarel.dotnet.stocksrf.views.classes;

namespace com.jallarel.dotnet.stocksrf.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InventorySessionDetailLinePage : ContentPage
    {
        public InventorySessionDetailLinePage()
        {
            // Builds the controls declared in this page's XAML; named elements are null until this
            // call returns, so touch them only afterwards.
            InitializeComponent();
        }
    }
}

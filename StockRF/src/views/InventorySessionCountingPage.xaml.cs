/*
 * Code-behind for a Xamarin.Forms page whose XAML is compiled at build time and loaded when
 * constructed.
 */
using com.jallarel.dotnet.stocksrf.viewmodels;
using NLog;
using Xamarin.Forms.Xaml;

namespace com.jallarel.dotnet.stocksrf.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InventorySessionCountingPage
    {
        public InventorySessionCountingPage()
        {
            // Builds the controls declared in this page's XAML; without it the page stays empty.
            InitializeComponent();
        }
    }
}

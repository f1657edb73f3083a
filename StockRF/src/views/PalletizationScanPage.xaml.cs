/*
 * Code-behind for a Xamarin.Forms page whose layout lives in XAML compiled at build time;
 * construction only loads that markup.
 */
using com.jallarel.dotnet.stocksrf.viewmodels;
using com.jallarel.dotnet.stocksrf.views.controls;
using Prism.Ioc;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.jallarel.dotnet.stocksrf.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PalletizationScanPage : ContentPage
    {
        public PalletizationScanPage()
        {
            // Builds the controls declared in the XAML; without this call the page would be blank.
            InitializeComponent();
        }
    }
}

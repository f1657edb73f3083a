/*
 * Code-behind for a Xamarin.Forms page whose XAML is compiled at build time by the XamlCompilation
 * attribute.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using com.jallarel.dotnet.stocksrf.translations;

using com.jallarel.dotnet.stocksrf.views.converters;
using Prism.Behaviors;
using com.jallarel.dotnet.stocksrf.views.controls;

namespace com.jallarel.dotnet.stocksrf.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PalletizationPage : ContentPage
    {
        public PalletizationPage()
        {
            // Builds the controls declared in the page's XAML, so without this call the page would
            // show nothing.
            InitializeComponent();
        }
    }
}

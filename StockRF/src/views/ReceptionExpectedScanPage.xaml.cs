/*
 * Code-behind for a Xamarin.Forms content page whose layout is declared in XAML and compiled at
 * build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using com.jallarel.dotnet.stocksrf.translations;
using com.jallarel.dotnet.stocksrf.views.converters;
using com.jallarel.dotnet.stocksrf.views.behaviors;
using com.jallarel.dotnet.stocksrf.views.controls;
using com.jallarel.dotnet.stocksrf.viewmodels;

namespace com.jallarel.dotnet.stocksrf.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReceptionExpectedScanPage : ContentPage
    {
        public ReceptionExpectedScanPage()
        {
            // Builds the XAML-declared controls, so any code that touches them must come after
            // this call.
            InitializeComponent();
        }
    }
}

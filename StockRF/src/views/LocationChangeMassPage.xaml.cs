/*
 * Code-behind for a Xamarin.Forms page whose layout is compiled from XAML; the constructor only
 * loads that markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NLog;

using com.jallarel.dotnet.stocksrf.views.controls;
using com.jallarel.dotnet.stocksrf.viewmodels;

namespace com.jallarel.dotnet.stocksrf.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocationChangeMassPage : ContentPage
    {
        /// <summary>
        /// Site mass location changement page constructor
        /// </summary>
        public LocationChangeMassPage()
        {
            // Builds the controls declared in XAML; without this call the page shows nothing.
            InitializeComponent();
        }
    }
}

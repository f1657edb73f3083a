/*
 * Code-behind for a Xamarin.Forms page whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.jallarel.dotnet.stocksrf.views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocationChangeDetailPage : ContentPage {
        public LocationChangeDetailPage() {
            // Builds the XAML-declared controls; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}

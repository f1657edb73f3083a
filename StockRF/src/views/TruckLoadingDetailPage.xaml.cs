/*
 * Xamarin.Forms page whose layout comes entirely from its XAML, which is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.jallarel.dotnet.stocksrf.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TruckLoadingDetailPage : ContentPage
    {
        public TruckLoadingDetailPage()
        {
            // Builds the controls declared in the XAML.
            InitializeComponent();
        }
    }
}

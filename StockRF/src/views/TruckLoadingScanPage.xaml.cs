/*
 * Code-behind for a Xamarin.Forms page whose XAML is compiled; it adds no logic.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.jallarel.dotnet.stocksrf.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TruckLoadingScanPage : ContentPage
    {
        public TruckLoadingScanPage()
        {
            // Builds the controls declared in the XAML.
            InitializeComponent();
        }
    }
}

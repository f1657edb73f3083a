/*
 * Code-behind for a Xamarin.Forms page whose controls are all defined in its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.jallarel.dotnet.stocksrf.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PreparationScanPage : ContentPage
    {
        public PreparationScanPage()
        {
            // Builds the XAML-declared controls, which are null until this runs.
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for a Xamarin.Forms page whose layout is defined in XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.jallarel.dotnet.stocksrf.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PalletizationSelectPackingPage : ContentPage
    {
        public PalletizationSelectPackingPage()
        {
            // Builds the XAML-declared controls, which must exist before any code uses them.
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for a XAML page whose constructor only builds the view its markup defines.
 */
using Xamarin.Forms.Xaml;

namespace com.jallarel.dotnet.stocksrf.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PalletizationScanPreparationPage
    {
        public PalletizationScanPreparationPage()
        {
            // Named elements from the XAML are null until this call has run.
            InitializeComponent();
        }
    }
}

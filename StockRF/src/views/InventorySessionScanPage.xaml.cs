using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.jallarel.dotnet.stocksrf.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InventorySessionScanPage : ContentPage
    {
        public InventorySessionScanPage()
        {
            // Builds the XAML tree; ScanEntry and the buttons stay null before this.
            InitializeComponent();
        }
    }
}

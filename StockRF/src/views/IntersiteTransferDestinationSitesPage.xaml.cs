/*
 * Code-behind for a Xamarin.Forms content page whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.jallarel.dotnet.stocksrf.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IntersiteTransferDestinationSitesPage : ContentPage
    {
        public IntersiteTransferDestinationSitesPage()
        {
            // Named XAML elements exist only after this call returns.
            InitializeComponent();
        }
    }
}

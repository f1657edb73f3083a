/*
 * Code-behind for a XAML page whose constructor only builds the page's controls from its compiled
 * markup.
 */
using com.jallarel.dotnet.stocksrf.viewmodels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.jallarel.dotnet.stocksrf.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReceptionExpectedStockDetailPage : ContentPage
    {
        public ReceptionExpectedStockDetailPage ()
        {
            // Without this call the XAML content is never loaded and the page stays empty.
            InitializeComponent();
        }
    }
}

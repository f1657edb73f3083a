/*
 * Code-behind for a page whose XAML is compiled at build time.
 */
using Xamarin.Forms.Xaml;

namespace com.jallarel.dotnet.stocksrf.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReceptionExpectedStocksPage
    {
        public ReceptionExpectedStocksPage()
        {
            // Builds the controls declared in the XAML.
            InitializeComponent();
        }
    }
}

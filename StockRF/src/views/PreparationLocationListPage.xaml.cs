/*
 * Xamarin.Forms page whose content is defined in XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.jallarel.dotnet.stocksrf.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PreparationLocationListPage : ContentPage
    {
        public PreparationLocationListPage()
        {
            // Loads the XAML-defined elements, which are not available before this call returns.
            InitializeComponent();
        }
    }
}

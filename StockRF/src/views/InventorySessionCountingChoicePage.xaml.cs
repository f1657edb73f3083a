/*
 * Xamarin.Forms page whose content comes from compiled XAML; the class adds no behavior of its
 * own.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.jallarel.dotnet.stocksrf.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InventorySessionCountingChoicePage : ContentPage
    {
        public InventorySessionCountingChoicePage()
        {
            // Builds the XAML-defined controls; without this call the page stays empty.
            InitializeComponent();
        }
    }
}

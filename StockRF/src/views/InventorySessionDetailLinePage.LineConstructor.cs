/*
 * Builds the detail page for one inventory session line by loading its compiled XAML and binding
 * it to a view model that receives the page's navigation and that line.
 */
using com.jallarel.dotnet.stocksrf.Models;
using com.jallarel.dotnet.stocksrf.ViewModels;
using Xamarin.Forms.Xaml;

namespace com.jallarel.dotnet.stocksrf.views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InventorySessionDetailLinePage {
        public InventorySessionDetailLinePage (InventorySessionLine
        inventorySessionLine)
        {
            InitializeComponent ();

            BindingContext = new InventorySessionDetailLinePageViewModel(Navigation, inventorySessionLine);
        }
    }
}

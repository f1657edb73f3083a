/*
 * Code-behind for a XAML page with no logic of its own; its constructor only builds the view
 * defined in markup.
 */
using com.jallarel.dotnet.stocksrf.translations;
using com.jallarel.dotnet.stocksrf.viewmodels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.jallarel.dotnet.stocksrf.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InventorySessionRecountingPage : ContentPage
    {
        public InventorySessionRecountingPage()
        {
            // Builds the controls declared in the XAML, so any code added later that uses named
            // elements must run after this call.
            InitializeComponent();
        }
    }
}

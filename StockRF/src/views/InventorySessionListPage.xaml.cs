/*
 * Code-behind for a XAML content page; its constructor only loads the compiled markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.jallarel.dotnet.stocksrf.views
{
    /// <summary>
    /// Interaction logic for InventorySessionListPage.xaml
    /// </summary>    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InventorySessionListPage : ContentPage
    {
        public InventorySessionListPage()
        {
            // Builds the controls declared in XAML, so named elements are usable only after this
            // call.
            InitializeComponent();
        }
    }
}

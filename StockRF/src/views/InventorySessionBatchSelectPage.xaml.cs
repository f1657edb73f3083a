/*
 * Xamarin.Forms page with XAML compiled at build time; its code only builds the page.
 */
namespace com.jallarel.dotnet.stocksrf.views
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class InventorySessionBatchSelectPage : Xamarin.Forms.ContentPage
    {
        public InventorySessionBatchSelectPage()
        {
            // Creates the XAML-declared controls, so named elements are usable only after this
            // call.
            InitializeComponent();
        }
    }
}

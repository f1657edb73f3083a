/*
 * A Xamarin.Forms content page whose layout is defined entirely in compiled XAML.
 */
namespace com.jallarel.dotnet.stocksrf.views {
    [Xamarin.Forms.Xaml.XamlCompilationAttribute(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class ConfigPage : Xamarin.Forms.ContentPage {

        public ConfigPage() {
            // Builds the page's controls from its XAML; without this call the page shows nothing.
            this.InitializeComponent();
        }
    }
}

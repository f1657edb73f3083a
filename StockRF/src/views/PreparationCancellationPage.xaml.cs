/*
 * Code-behind for a Xamarin.Forms content page whose XAML markup is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.jallarel.dotnet.stocksrf.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PreparationCancellationPage : ContentPage
    {
        public PreparationCancellationPage()
        {
            // Builds the page's visual tree from its XAML, so controls exist before use.
            InitializeComponent();
        }
    }
}

/*
 * Xamarin.Forms page whose layout comes entirely from XAML compiled at build time.
 */
using com.jallarel.dotnet.stocksrf.viewmodels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.jallarel.dotnet.stocksrf.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PreparationPushPage : ContentPage
    {
        public PreparationPushPage()
        {
            // Builds the XAML-declared controls, which must exist before any code uses them.
            InitializeComponent();
        }
    }
}

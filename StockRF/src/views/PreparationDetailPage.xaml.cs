/*
 * Code-behind for a Xamarin.Forms page whose XAML layout is compiled at build time.
 */
using com.jallarel.dotnet.stocksrf.views.controls;
using Prism.Behaviors;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.jallarel.dotnet.stocksrf.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PreparationDetailPage : ContentPage
    {
        public PreparationDetailPage()
        {
            // Builds the XAML-declared content, so named elements stay null until this call runs.
            InitializeComponent();
        }
    }
}

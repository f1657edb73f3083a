/*
 * Shows a Xamarin.Forms page whose layout comes entirely from its compiled XAML, with no logic of
 * its own.
 */
using com.jallarel.dotnet.stocksrf.views.controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.jallarel.dotnet.stocksrf.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IntersiteTransferDetailPage : ContentPage
    {
        public IntersiteTransferDetailPage()
        {
            // Builds the controls declared in XAML; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}

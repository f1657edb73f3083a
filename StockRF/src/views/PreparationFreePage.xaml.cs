/*
 * Code-behind for a Xamarin.Forms page whose content is defined wholly in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.jallarel.dotnet.stocksrf.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PreparationFreePage : ContentPage
    {
        public PreparationFreePage()
        {
            // Builds the XAML-defined controls; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}

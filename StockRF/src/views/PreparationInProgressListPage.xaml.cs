/*
 * Xamarin.Forms page whose content comes entirely from its compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.jallarel.dotnet.stocksrf.views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PreparationInProgressListPage : ContentPage {
        public PreparationInProgressListPage() {
            // Builds the XAML-declared controls; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}

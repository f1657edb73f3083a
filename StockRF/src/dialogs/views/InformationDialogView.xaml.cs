/*
 * Code-behind for a Grid whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.jallarel.dotnet.stocksrf.dialogs.views {

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InformationDialogView : Grid {

        public InformationDialogView() {
            // Builds the XAML-defined children; without this call the Grid stays empty.
            this.InitializeComponent();
        }
    }
}

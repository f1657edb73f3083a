/*
 * Grid-based view whose layout is loaded from its XAML markup, compiled ahead of time.
 */
using com.jallarel.dotnet.stocksrf.translations;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.jallarel.dotnet.stocksrf.dialogs.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WarningDialogView : Grid
    {
        public WarningDialogView ()
        {
            // Loads the XAML layout; named child elements are only available after this call.
            InitializeComponent ();
        }
    }
}

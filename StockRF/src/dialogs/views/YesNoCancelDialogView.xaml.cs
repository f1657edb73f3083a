/*
 * Code-behind for a content view whose layout comes entirely from its compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.jallarel.dotnet.stocksrf.dialogs.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class YesNoCancelDialogView : ContentView
    {
        public YesNoCancelDialogView()
        {
            // Builds the controls declared in the XAML; without this call the view stays empty.
            InitializeComponent();
        }
    }
}

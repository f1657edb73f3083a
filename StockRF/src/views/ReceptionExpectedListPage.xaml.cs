/*
 * Code-behind for a Xamarin.Forms page whose XAML is compiled at build time.
 */
using Xamarin.Forms.Xaml;

namespace com.jallarel.dotnet.stocksrf.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReceptionExpectedListPage
    {
        public ReceptionExpectedListPage()
        {
            // Builds the controls declared in the XAML; named elements are null before this.
            InitializeComponent ();
        }
    }
}

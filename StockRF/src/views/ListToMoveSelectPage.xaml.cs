/*
 * Code-behind for a Xamarin.Forms page whose XAML is compiled at build time; the constructor only
 * builds the page from that markup.
 */
using com.jallarel.dotnet.stocksrf.views.controls;
using Xamarin.Forms.Xaml;

namespace com.jallarel.dotnet.stocksrf.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListToMoveSelectPage : Xamarin.Forms.ContentPage
    {
        // Constructors -----------------------------------------------------------------------------------------------------------------
        // +
        public ListToMoveSelectPage()
        {
            // Creates the controls declared in the XAML; named elements stay null until this call
            // runs.
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for a Xamarin.Forms page whose layout comes entirely from its build-time compiled
 * XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using com.jallarel.dotnet.stocksrf.views.controls;

namespace com.jallarel.dotnet.stocksrf.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LogSendPage : ContentPage
    {
        public LogSendPage()
        {
            // Builds the XAML-declared controls; without this call the page shows nothing.
            InitializeComponent();
        }
    }
}

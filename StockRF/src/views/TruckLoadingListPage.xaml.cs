/*
 * Code-behind for a Xamarin.Forms page whose controls come from its paired XAML.
 */
using NLog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.jallarel.dotnet.stocksrf.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TruckLoadingListPage : ContentPage
    {
        public TruckLoadingListPage()
        {
            // Builds the XAML-declared controls, which stay null until this call runs.
            InitializeComponent();
        }
    }
}

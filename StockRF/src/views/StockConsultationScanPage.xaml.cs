/*
 * Code-behind for a Xamarin.Forms page whose layout is compiled from XAML; the constructor only
 * builds that layout, adding no behaviour of its own.
 */
using System.Linq.Expressions;
using com.jallarel.dotnet.stocksrf.helpers;
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.viewmodels;
using com.jallarel.dotnet.stocksrf.views.controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.jallarel.dotnet.stocksrf.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StockConsultationScanPage : ContentPage
    {
        public StockConsultationScanPage()
        {
            // Builds the page's controls from the compiled XAML, so named elements are only usable
            // after this call.
            InitializeComponent();
        }
    }
}

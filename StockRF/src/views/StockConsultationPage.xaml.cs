/*
 * Code-behind for a Xamarin.Forms page whose XAML is compiled ahead of time; it adds no logic
 * beyond building that layout.
 */
using com.jallarel.dotnet.stocksrf.translations;
using Syncfusion.SfDataGrid.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.viewmodels;
using com.jallarel.dotnet.stocksrf.views.controls;
using com.jallarel.dotnet.stocksrf.services;

namespace com.jallarel.dotnet.stocksrf.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StockConsultationPage : ContentPage
    {
        public StockConsultationPage()
        {
            // Builds the controls declared in XAML; code using named elements must come after this
            // call.
            InitializeComponent();
        }
    }
}

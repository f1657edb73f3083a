/*
 * Page whose grid sizes zero-width star-type columns by each column's ColumnRatio attached value,
 * falling back to its MaximumWidth (at least 5).
 */
using com.jallarel.dotnet.stocksrf.custom;
using Syncfusion.SfDataGrid.XForms;

using Xamarin.Essentials;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.jallarel.dotnet.stocksrf.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TestTableau : ContentPage
    {
        public TestTableau()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which assigns MainDataGrid.
            MainDataGrid.GridColumnSizer = new CustomColumnSizer(MainDataGrid);
        }
    }
}

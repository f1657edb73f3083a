/*
 * Code-behind for a Xamarin.Forms page whose XAML layout is compiled ahead of time.
 */
using Prism.Navigation;
using Syncfusion.SfDataGrid.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using com.jallarel.dotnet.stocksrf.viewmodels;

namespace com.jallarel.dotnet.stocksrf.views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class IntersiteTransferListPage : ContentPage
    {
		public IntersiteTransferListPage ()
		{
			// Builds the XAML-declared controls; named elements stay null until this runs.
			InitializeComponent ();
		}
	}
}

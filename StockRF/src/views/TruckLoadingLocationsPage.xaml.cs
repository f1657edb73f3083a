/*
 * Code-behind for a Xamarin.Forms page whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using com.jallarel.dotnet.stocksrf.translations;

namespace com.jallarel.dotnet.stocksrf.views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TruckLoadingLocationsPage : ContentPage
	{
		public TruckLoadingLocationsPage ()
		{
			// Builds the XAML-declared controls, which cannot be used before this call.
			InitializeComponent ();
		}
	}
}

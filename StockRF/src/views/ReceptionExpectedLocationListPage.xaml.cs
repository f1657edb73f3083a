/*
 * Code-behind for a Xamarin.Forms page whose XAML layout is compiled at build time.
 */
using com.jallarel.dotnet.stocksrf.translations;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;



namespace com.jallarel.dotnet.stocksrf.views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ReceptionExpectedLocationListPage : ContentPage
	{
		public ReceptionExpectedLocationListPage ()
		{
			// Loads the compiled XAML; skipping it leaves the page without its declared controls.
			InitializeComponent ();
		}
	}
}

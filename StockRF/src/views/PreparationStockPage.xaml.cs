/*
 * Code-behind for a Xamarin.Forms page whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.jallarel.dotnet.stocksrf.views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PreparationStockPage : ContentPage
	{
		public PreparationStockPage()
		{
			// Builds the controls declared in XAML; they are unusable until this runs.
			InitializeComponent();
		}
	}
}

/*
 * Xamarin.Forms page whose layout comes from its XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.jallarel.dotnet.stocksrf.views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ListToMoveStockPage : ContentPage
	{

		public ListToMoveStockPage()
		{
			// Builds the controls declared in the XAML.
			InitializeComponent();
		}
	}
}

/*
 * Code-behind for a Xamarin.Forms page whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.jallarel.dotnet.stocksrf.views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PreparationListPage : ContentPage
	{
		public PreparationListPage()
		{
			// Builds the XAML controls; code using them must come after.
			InitializeComponent();
		}
	}
}

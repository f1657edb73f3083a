/*
 * Code-behind for a Xamarin.Forms page whose layout comes from its compiled XAML.
 */
using com.jallarel.dotnet.stocksrf.viewmodels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.jallarel.dotnet.stocksrf.views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PalletizationSelectPage : ContentPage
    {
		public PalletizationSelectPage()
		{
			// Builds the XAML-declared elements; named elements stay null until this runs.
			InitializeComponent();
		}
	}
}

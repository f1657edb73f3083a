/*
 * Page code-behind that only builds its XAML-compiled layout and adds no logic of its own.
 */
using com.jallarel.dotnet.stocksrf.translations;
using com.jallarel.dotnet.stocksrf.viewmodels;
using Plugin.Permissions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.jallarel.dotnet.stocksrf.views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PreparationPalletizationPage : ContentPage
	{
		public PreparationPalletizationPage()
		{
			// Builds the controls declared in the page's XAML; named elements stay null until this
			// call runs.
			InitializeComponent();
		}
	}
}

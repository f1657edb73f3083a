/*
 * Xamarin.Forms page whose content comes entirely from its XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.jallarel.dotnet.stocksrf.views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ConfigAccessListPage : ContentPage
	{
		public ConfigAccessListPage()
		{
			// Builds the XAML-declared controls; none exist before this call.
			InitializeComponent();
		}
	}
}

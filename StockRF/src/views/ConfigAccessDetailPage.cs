/*
 * Xamarin.Forms page with no logic beyond its XAML-defined layout.
 */
namespace com.jallarel.dotnet.stocksrf.views
{
	[global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class ConfigAccessDetailPage : global::Xamarin.Forms.ContentPage {
		public ConfigAccessDetailPage()
		{
			// Builds the controls from XAML that the attribute compiles at build time.
			InitializeComponent();
		}
	}
}

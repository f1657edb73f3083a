using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.jallarel.dotnet.stocksrf.views
{
    // Learn more about making custom code visible in the Xamarin.Forms previewer
    // by visiting https://aka.ms/xamarinforms-previewer
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AboutPage : ContentPage
	{
		public AboutPage()
		{
			// Builds the page from its XAML; without this call the welcome label is never created.
			InitializeComponent();
		}
	}
}

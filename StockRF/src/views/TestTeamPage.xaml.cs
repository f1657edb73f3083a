using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using com.jallarel.dotnet.stocksrf.viewmodels;

namespace com.jallarel.dotnet.stocksrf.views {
    // Learn more about making custom code visible in the Xamarin.Forms previewer
    // by visiting https://aka.ms/xamarinforms-previewer
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TestTeamPage : ContentPage {
		/// <summary>
		/// Builds the page from its XAML, which also creates the TestTeamViewModel used as
		/// BindingContext.
		/// </summary>
		public TestTeamPage() {
			InitializeComponent ();
		}
	}

}

/*
 * Xamarin.Forms page whose constructor only loads its XAML-compiled layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.jallarel.dotnet.stocksrf.views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PreparationPickingPage : ContentPage
	{
		public PreparationPickingPage()
		{
			// Named XAML elements stay null until this call creates them.
			InitializeComponent();
		}
	}
}

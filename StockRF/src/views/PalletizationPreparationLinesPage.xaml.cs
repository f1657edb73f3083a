/*
 * Xamarin.Forms page with no logic of its own beyond loading its compiled XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.jallarel.dotnet.stocksrf.views
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class PalletizationPreparationLinesPage : ContentPage
	{
		public PalletizationPreparationLinesPage ()
		{
			// Builds the controls declared in XAML, so named elements are null until this runs.
			InitializeComponent ();
		}
	}
}

/*
 * Constructs a Xamarin.Forms page whose content comes entirely from its compiled XAML markup.
 */
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.translations;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Syncfusion.SfDataGrid.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.jallarel.dotnet.stocksrf.views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TruckLoadingValidationPage : ContentPage
	{
		public TruckLoadingValidationPage()
		{
			// Builds the XAML-declared elements; named controls stay null until this call runs.
			InitializeComponent();

		}

	}
}

/*
 * A Xamarin.Forms page whose layout is defined entirely in its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.jallarel.dotnet.stocksrf.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocationChangeScanPage : ContentPage
    {
        public LocationChangeScanPage ()
		{
			// Builds the XAML-declared controls; named elements are null until this runs.
			InitializeComponent ();
		}
	}
}

/*
 * Code-behind for a Xamarin.Forms page whose content is defined entirely in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.jallarel.dotnet.stocksrf.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListToMoveDetailPage : ContentPage
    {
		public ListToMoveDetailPage ()
		{
			// Controls declared in the XAML exist only after this call.
			InitializeComponent();
        }
	}
}

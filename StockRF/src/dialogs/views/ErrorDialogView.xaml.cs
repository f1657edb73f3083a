/*
 * Code-behind for a Grid-based error dialog view whose layout is compiled from XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.jallarel.dotnet.stocksrf.dialogs.views
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class ErrorDialogView : Grid
	{
		public ErrorDialogView ()
		{
			InitializeComponent ();
		}
	}
}

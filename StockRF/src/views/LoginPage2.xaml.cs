/*
 * Xamarin.Forms page with compiled XAML that asks the user for their name in a prompt dialog.
 */
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.jallarel.dotnet.stocksrf.views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LoginPage2 : ContentPage
	{
		public LoginPage2()
		{
			InitializeComponent();
		}

        public async Task<string> OpenPopup()
        {
            // The awaited result is the text the user entered, or null if they cancel.
            return await DisplayPromptAsync("Question 1", "What's your name?");
        }
    }
}

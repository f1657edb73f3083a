using Xamarin.Forms;

namespace com.jallarel.dotnet.stocksrf.views.factories
{
    public class LoginPageFactory
    {
        /// <summary>
        /// The login page inside a navigation page, as NavigationUris.LoginPage opens it.
        /// </summary>
        public static Page New()
        {
            return new NavigationPage(new LoginPage2());
        }
    }
}

/*
 * Checks the start and login screens through Device. Start alone shows the login page, while Login
 * goes through it to either the menu or an error alert. The server picker line includes
 * device.Port, so the expected text follows whatever port the Device uses.
 */
using Xunit;

namespace StockRF.Tests
{
    // The start and the login, from MainActivity against the X3 stand-in.
    public class LoginTests
    {
        [Fact]
        public void Start_shows_the_login_page_with_the_configured_server_and_languages()
        {
            using (var device = new Device())
            {
                string screen = device.Start();

                Assert.Contains("(LoginPage2)", screen);
                Assert.Contains("Picker Serveur: X3 (http://127.0.0.1:" + device.Port + ")", screen);
                Assert.Contains("2. English (United States)", screen);
            }
        }

        [Fact]
        public void Login_opens_the_menu_of_the_user_functions_on_his_site()
        {
            using (var device = new Device())
            {
                string screen = device.Login("ASMITH", "asmith");

                Assert.Contains("Page: FR012 / Z1 (MenuPage)", screen);
                Assert.Contains("Consultation stock", screen);
                Assert.Contains("Palettisation", screen);
                Assert.DoesNotContain("Inventaire par liste", screen); // 013 is forbidden to ASMITH
            }
        }

        [Fact]
        public void A_wrong_or_empty_password_stays_on_the_login_page_with_its_message()
        {
            using (var device = new Device())
            {
                // A wrong password gets the server's identification error, and the page stays
                // LoginPage2.
                string wrong = device.Login("JDOE", "bad");
                Assert.Contains("(LoginPage2)", wrong);
                Assert.Contains("Alert: Erreur de connexion - Erreur d'identification", wrong);

                device.Terminal.Run("answer accept");
                // Typing an empty password shows both the field's required message and the
                // Login/Mdp alert on one screen.
                string empty = device.Run("type", "PasswordEntry");
                Assert.Contains("Le mot de passe est obligatoire", empty);
                Assert.Contains("Alert: Erreur - Login/Mdp incorrects", empty);
            }
        }
    }
}

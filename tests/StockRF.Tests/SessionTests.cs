/*
 * Checks the session around the jobs: menu routing by role and by number of options, log off, idle
 * log off, function keys and document locks. Tests drive the app through Device and also reach
 * into the app directly. NavigationManager and User.Current are read after screen steps, and the
 * helpers lock delivery documents through the app's LockService, then read the lock list held in
 * the server data. The idle test waits more than a minute in real time.
 */
using System;
using System.Linq;
using System.Threading;
using com.jallarel.dotnet.stocksrf;
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.models.factories;
using com.jallarel.dotnet.stocksrf.services;
using Xunit;

namespace StockRF.Tests
{
    // The session around the jobs: sub-menu, log off, auto log-off, function keys, document locks.
    public class SessionTests
    {
        /// <summary>
        /// Lists locks as document:user, for example BL0001:ASMITH, so a test can check for a lock
        /// with Contains.
        /// </summary>
        static string Locks(Device device) => string.Join(",", device.Data()["locks"].Select(l => l["document"] + ":" + l["user"]));

        /// <summary>
        /// The app's lock service, cast to LockService so that LockDocument can be called. Locks
        /// are taken for the user logged in on the device.
        /// </summary>
        static LockService Locker => (LockService)VerticalApp.LockService;

        /// <summary>
        /// Builds a document with the given code and the type the factory returns for 2, since
        /// LockDocument takes a DocumentX3.
        /// </summary>
        static DocumentX3 Delivery(string code) => DocumentX3Factory.New(code, DocumentX3TypeFactory.Get(2));

        [Fact]
        public void A_role_with_several_options_opens_the_sub_menu_whose_choice_runs_the_function_with_it()
        {
            using (var device = new Device())
            {
                device.Login("JDOE", "jdoe");
                string subMenu = device.Run("tap", "Consultation stock");
                Assert.Contains("(SubMenuPage)", subMenu);
                Assert.Contains("Button: Consultation double scan", subMenu);

                string screen = device.Run("tap", "Consultation double scan");
                Assert.Contains("Page: Consultation double scan (StockConsultationScanPage)", screen);
                // Choosing from the sub-menu sets the current option code that the opened function
                // runs with.
                Assert.Equal("CSTD", NavigationManager.CurrentOptionCode);
            }
        }

        [Fact]
        public void A_role_with_one_option_runs_the_function_directly_and_forbidden_functions_are_refused()
        {
            using (var device = new Device())
            {
                device.Login("ASMITH", "asmith");
                string screen = device.Run("tap", "Consultation stock");

                Assert.Contains("Page: Consultation stock (StockConsultationScanPage)", screen);
                Assert.False(User.Current.IsFunctionAuthorized(User.FunctionName.PrintSscc)); // 003 and 015 are forbidden to ASMITH
                Assert.False(User.Current.IsFunctionAuthorized(User.FunctionName.NotFoundButton));
            }
        }

        [Fact]
        public void Disconnect_asks_first_then_logs_off_to_the_login_page_with_the_password_cleared()
        {
            using (var device = new Device())
            {
                device.Login("JDOE", "jdoe");
                // The empty part between "Alert:" and " - " is the alert's title, which is blank
                // for this question.
                Assert.Contains("Alert:  - Voulez-vous quitter l'application ?", device.Run("tap", "Déconnexion"));
                // Answering cancel keeps the session on the menu.
                Assert.Contains("(MenuPage)", device.Terminal.Run("answer cancel"));

                device.Run("tap", "Déconnexion");
                string screen = device.Terminal.Run("answer accept");

                Assert.Contains("(LoginPage2)", screen);
                Assert.Contains("Entry PasswordEntry \"\":  [focused]", screen);
                // Logging off removes the user from the server's connected list.
                Assert.Null(device.Data()["connected"]["JDOE"]);
            }
        }

        [Fact]
        public void A_session_idle_past_the_site_delay_releases_its_locks_and_returns_to_the_login_page()
        {
            using (var device = new Device())
            {
                device.Login("ASMITH", "asmith"); // site FR012: 1 minute
                Locker.LockDocument(Delivery("BL0001"));
                Assert.Contains("BL0001:ASMITH", Locks(device));

                Thread.Sleep(61000); // the check runs every minute
                string screen = device.Terminal.Run("show");

                Assert.Contains("(LoginPage2)", screen);
                // The idle log off releases the user's lock on the server and clears the user's
                // connected entry.
                Assert.DoesNotContain("BL0001", Locks(device));
                Assert.Null(device.Data()["connected"]["ASMITH"]);
            }
        }

        [Fact]
        public void Function_key_F4_ends_the_scan_page_and_an_unhandled_key_does_nothing()
        {
            using (var device = new Device())
            {
                device.Login("JDOE", "jdoe");
                device.Run("tap", "Changement emplacement");
                device.Run("tap", "Changement emplacement"); // the option TRF of the sub-menu

                // F1 has no handler on this page, so the same page comes back.
                Assert.Contains("(LocationChangeScanPage)", device.Terminal.Run("key F1"));
                // F4 ends the scan page and returns to the sub-menu it was opened from.
                Assert.Contains("(SubMenuPage)", device.Terminal.Run("key F4"));
            }
        }

        [Fact]
        public void A_lock_on_a_document_held_by_another_user_is_refused()
        {
            using (var device = new Device())
            {
                device.Login("JDOE", "jdoe");
                Locker.LockDocument(Delivery("BL0001"));

                // BL0002 is already held by another user in the server data. The lock call
                // therefore throws, naming the holder in its message.
                var refused = Assert.ThrowsAny<Exception>(() => Locker.LockDocument(Delivery("BL0002")));
                Assert.Contains("Document BL0002 verrouillé par ASMITH", refused.Message);
                // The refused call leaves both locks as they were.
                Assert.Contains("BL0001:JDOE", Locks(device));
                Assert.Contains("BL0002:ASMITH", Locks(device));
            }
        }
    }
}

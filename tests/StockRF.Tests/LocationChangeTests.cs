/*
 * Drives menu 005 through a Device. Each test logs in and opens one location-change option on an
 * origin location. It then checks two things: the screens that Run returns, and the stock lines
 * read back from Data(). Open sets the order of login, menu, option and origin scan that every
 * test starts from. Stock turns the stock array into short strings, so the lines at a location
 * compare as plain arrays. Each test creates and disposes its own Device in a using block.
 */
using System.Linq;
using Xunit;

namespace StockRF.Tests
{
    // Location change (menu 005), single and mass, from MainActivity against the X3 stand-in.
    public class LocationChangeTests
    {
        /// <summary>
        /// Leaves the device on the option's scan page with the origin already scanned. The option
        /// is a second tap because the submenu entry can carry the menu's own label, as Changement
        /// emplacement does here.
        /// </summary>
        static void Open(Device device, string option, string origin)
        {
            device.Login("JDOE", "jdoe");
            device.Run("tap", "Changement emplacement");
            device.Run("tap", option);
            device.Run("type", "ScanEntry", origin);
        }

        // The stand-in's stock lines at a location: "item quantity pallet".
        static string[] Stock(Device device, string location) =>
            device.Data()["stock"].Where(l => (string)l["location"] == location).Select(l => l["item"] + " " + l["quantity"] + " " + l["pallet"]).ToArray();

        [Fact]
        public void Moving_part_of_a_line_leaves_the_rest_at_the_origin()
        {
            using (var device = new Device())
            {
                Open(device, "Changement emplacement", "A01");
                // A01 starts with one ART001 line of 300. Typing 1 on the detail page moves 100 of
                // it: the checks below expect 200 left at A01 and 100 at A02.
                Assert.Contains("ART001 | A01 | L2401 |  | A | 300 | UN", device.Terminal.Screen());
                device.Run("tap", "DetailButtonStyle");
                device.Run("type", "QuantityEntry", "1");
                // OK goes back to LocationChangePage. Scanning the destination there performs the
                // move and brings back the scan page.
                Assert.Contains("(LocationChangePage)", device.Run("tap", "OkButtonStyle"));
                Assert.Contains("(LocationChangeScanPage)", device.Run("type", "DestinationEntry", "A02"));

                // Assert.Equal proves the origin keeps exactly one line. The trailing space is the
                // empty pallet field in Stock's format.
                Assert.Equal(new[] { "ART001 200 " }, Stock(device, "A01"));
                Assert.Contains("ART001 100 ", Stock(device, "A02"));
                device.Run("tap", "EndButtonStyle");
                // The stock query must also show both lines. Consultation stock is tapped twice,
                // once for the menu and once for its option.
                device.Run("tap", "Button: Menu");
                device.Run("tap", "Consultation stock");
                device.Run("tap", "Consultation stock");
                string grid = device.Run("type", "ScanEntry", "ART001");
                Assert.Contains("ART001 | A01 | L2401 |  | A | 200 | UN", grid);
                Assert.Contains("ART001 | A02 | L2401 |  | A | 100 | UN", grid);
            }
        }

        [Fact]
        public void A_mass_move_takes_all_the_origin_stock_and_returns_to_the_menu()
        {
            using (var device = new Device())
            {
                Open(device, "Transfert de masse", "A02");
                // A02 holds three lines, shown as Nb lignes 3. Carriage returns are removed so the
                // expected \n-separated label pair can match.
                Assert.Contains("Label: Nb lignes\n[8] Label: 3\n", device.Terminal.Screen().Replace("\r", ""));
                // The mass transfer has no detail step: scanning the destination alone moves every
                // line and shows Transfert effectué.
                string moved = device.Run("type", "DestinationEntry", "B01");
                Assert.Contains("Transfert effectué", moved);
                // Cancelling the confirmation goes to the menu page, not back to the scan page.
                Assert.Contains("(MenuPage)", device.Terminal.Run("answer cancel"));

                // Both ART002 lines keep pallet 376123450000000023, so pallets move with their
                // stock, and A02 is left empty.
                var b01 = Stock(device, "B01");
                Assert.Contains("ART002 48 376123450000000023", b01);
                Assert.Contains("ART002 24 376123450000000023", b01);
                Assert.Contains("ART003 500 ", b01);
                Assert.Empty(Stock(device, "A02"));
            }
        }

        [Fact]
        public void An_unknown_or_dock_destination_is_refused_with_the_server_message()
        {
            using (var device = new Device())
            {
                Open(device, "Changement emplacement", "A01");
                // QUAI1 is refused as a loading dock and ZZZ as unknown on site FR011. Each alert
                // carries the server's message after Destination incorrecte.
                string dock = device.Run("type", "DestinationEntry", "QUAI1");
                Assert.Contains("Alert: Destination incorrecte - Emplacement QUAI1 interdit : quai de chargement", dock);
                device.Terminal.Run("answer accept");
                string unknown = device.Run("type", "DestinationEntry", "ZZZ");
                Assert.Contains("Alert: Destination incorrecte - Emplacement ou palette ZZZ inconnu sur le site FR011", unknown);
                // Accepting the second alert keeps the user on LocationChangePage, so another
                // destination can be tried.
                Assert.Contains("(LocationChangePage)", device.Terminal.Run("answer accept"));

                // No XCHGEMPWEB run appears in the server log, so both refusals happen before any
                // move call, and A01 still holds its 300.
                Assert.DoesNotContain("run XCHGEMPWEB", device.ServerLog);
                Assert.Equal(new[] { "ART001 300 " }, Stock(device, "A01"));
            }
        }

        [Fact]
        public void A_quantity_above_the_available_one_is_refused_by_the_detail_page()
        {
            using (var device = new Device())
            {
                Open(device, "Changement emplacement", "A01");
                device.Run("tap", "DetailButtonStyle");
                // By the first test's ratio, where 1 moved 100, 4 stands for 400 against the 300
                // at A01. The detail page refuses it and stays open after the alert.
                device.Run("type", "QuantityEntry", "4");
                Assert.Contains("Alert:  - Prélèvement supérieur à la quantité disponible", device.Run("tap", "OkButtonStyle"));
                Assert.Contains("(LocationChangeDetailPage)", device.Terminal.Run("answer accept"));
            }
        }
    }
}

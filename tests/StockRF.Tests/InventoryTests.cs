/*
 * Drives inventory counting through a Device and checks the counts the server stored in its /data
 * JSON. OpenList logs in, opens inventory by scan, scans list LIS001 and then a location, landing
 * on the list's grid for that location. Line finds one line of a list by item and location and
 * throws when there is none, so a missing line fails the test. Counts are read from each line's
 * counted object: C0 after a count, R1 after the first recount.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace StockRF.Tests
{
    // Inventory by scan (menu 004) and by list (013), from MainActivity against the X3 stand-in's "inventories".
    public class InventoryTests
    {
        static JToken Line(Device device, string list, string item, string location) =>
            device.Data()["inventories"].First(i => (string)i["list"] == list)["lines"].First(l => (string)l["item"] == item && (string)l["location"] == location);

        static void OpenList(Device device, string scan)
        {
            device.Login("JDOE", "jdoe");
            device.Run("tap", "Inventaire par scan");
            device.Run("type", "ScanEntry", "LIS001");
            device.Run("type", "ScanEntry", scan);
        }

        [Fact]
        public void A_two_line_list_is_counted_by_scan_and_its_counts_saved()
        {
            using (var device = new Device())
            {
                OpenList(device, "A02");
                string grid = device.Terminal.Screen();
                Assert.Contains("(InventorySessionDetailPage)", grid);
                Assert.Contains("2 rows (Article | Emplacement | Lot | Prévu | Compté | Unité)", grid);
                // An uncounted line has an empty Compté column.
                Assert.Contains("ART003 | A02 | F55A | 20 CAR |  | CAR", grid);

                // CAR allows no decimals, so 2,5 is refused with an alert that must be accepted.
                Assert.Contains("Alert: Erreur - Nombre de décimales interdit pour l'unité CAR", device.Run("type", "InventoryQuantityEntry", "2,5"));
                device.Terminal.Run("answer accept");
                // Two quantities are typed in turn; after the second the ART003 row shows 19.
                device.Run("type", "InventoryQuantityEntry", "12");
                Assert.Contains("ART003 | A02 | F55A | 20 CAR | 19 | CAR", device.Run("type", "InventoryQuantityEntry", "19"));
                // OK saves the counts and goes back to the counting page; the stored C0 values are
                // then read from the server data.
                Assert.Contains("(InventorySessionCountingPage)", device.Run("tap", "ButtonOk"));

                Assert.Equal("48", (string)Line(device, "LIS001", "ART002", "A02")["counted"]["C0"]);
                Assert.Equal("475", (string)Line(device, "LIS001", "ART003", "A02")["counted"]["C0"]);
                Assert.Contains("(InventorySessionScanPage)", device.Run("tap", "ButtonEnd"));
            }
        }

        [Fact]
        public void Proposals_walk_the_uncounted_lines_until_none_is_left()
        {
            using (var device = new Device())
            {
                device.Login("JDOE", "jdoe");
                device.Run("tap", "Inventaire par scan");
                device.Run("type", "ScanEntry", "LIS001");
                // Propose shows a single uncounted line of the list.
                Assert.Contains("1 rows", device.Run("tap", "ButtonPropose"));
                device.Run("type", "InventoryQuantityEntry", "12");
                // After the first count OK proposes the next uncounted line, ART003.
                Assert.Contains("ART003 | A02 | F55A | 20 CAR |  | CAR", device.Run("tap", "ButtonOk"));
                device.Run("type", "InventoryQuantityEntry", "20");
                // With no line left OK raises an information alert, and accepting it returns to
                // the counting page.
                Assert.Contains("Alert: Information - Aucune ligne à traiter", device.Run("tap", "ButtonOk"));
                Assert.Contains("(InventorySessionCountingPage)", device.Terminal.Run("answer accept"));

                Assert.Equal("500", (string)Line(device, "LIS001", "ART003", "A02")["counted"]["C0"]);
            }
        }

        [Fact]
        public void A_recount_from_the_list_shows_and_saves_only_the_line_whose_counts_differ()
        {
            using (var device = new Device())
            {
                device.Login("JDOE", "jdoe");
                device.Run("tap", "Inventaire par liste");
                Assert.Contains("LIS002 | SES2602 | Comptages ART001 | 2/2", device.Terminal.Screen());
                device.Run("select", "SfDataGridStyle", "2");
                device.Run("tap", "ButtonDetail");
                // The recount page lists only the ART001 line in A01, whose two counts differ (300
                // / 200).
                string recount = device.Terminal.Run("tap 5"); // Recomptage n°1
                Assert.Contains("(InventorySessionRecountingPage)", recount);
                Assert.Contains("1 rows (Article | Emplacement | Lot | Comptages)", recount);
                Assert.Contains("ART001 | A01 | L2401 | 300 / 200", recount);

                // Scanning the item and confirming opens the recount detail with that one line.
                device.Run("type", "ScanEntry", "ART001");
                string detail = device.Run("tap", "OkButtonStyle");
                Assert.Contains("Recomptage 1", detail);
                Assert.Contains("1 rows", detail);
                device.Run("type", "InventoryQuantityEntry", "3");
                // After the count the line is done and the grid is empty.
                Assert.Contains("0 rows", device.Run("tap", "ButtonOk"));

                Assert.Equal("300", (string)Line(device, "LIS002", "ART001", "A01")["counted"]["R1"]);
                // The B01 line, not shown for recount, gets no R1 value.
                Assert.Null(Line(device, "LIS002", "ART001", "B01")["counted"]["R1"]);
            }
        }

        [Fact]
        public void A_line_not_in_the_list_is_refused_for_an_unknown_lot_or_location_then_added()
        {
            using (var device = new Device())
            {
                OpenList(device, "A02");
                device.Run("tap", "ButtonAdd");
                device.Run("type", "ItemEntry", "ART001");
                device.Run("type", "PalletEntry", "376123450000000016");
                // The status entry is the element just after the 'Statut' label; it gets A.
                device.Terminal.Run("type " + (device.Terminal.Find("Statut") + 1) + " A");
                // An unknown lot is refused with an alert before the line can be saved.
                Assert.Contains("Alert: Erreur - Lot inconnu", device.Run("type", "BatchEntry", "ZZZ"));
                device.Terminal.Run("answer accept");
                // The select button lists the item's lots; the first row is taken.
                device.Run("tap", "SelectButtonStyle");
                device.Run("select", "SfDataGridStyle", "1");
                device.Run("tap", "OK");
                device.Run("type", "QuantityEntry", "2");
                // The location entry is found by its current text A02 and given ZZ9; Run finds
                // elements by text, so the next fix finds it as ZZ9.
                device.Run("type", "A02", "ZZ9");
                // The unknown location is refused on OK, naming the site.
                Assert.Contains("Alert: Erreur - Emplacement ZZ9 inconnu sur le site FR011", device.Run("tap", "OkButtonStyle"));
                device.Terminal.Run("answer accept");

                device.Run("type", "ZZ9", "A02");
                // With A02 back, the added line shows in the grid with lot L2401 and count 2.
                Assert.Contains("ART001 | A02 | L2401 |  | 2 | UN", device.Run("tap", "OkButtonStyle"));
                device.Run("tap", "ButtonOk");
                var added = Line(device, "LIS001", "ART001", "A02");
                // The saved line is numbered 3 and keeps the pallet, lot and count.
                Assert.Equal(new[] { "3", "376123450000000016", "L2401", "2" }, new[] { (string)added["line"], (string)added["pallet"], (string)added["lot"], (string)added["counted"]["C0"] });
            }
        }

        [Fact]
        public void An_added_line_with_a_lot_unknown_on_the_site_is_refused_by_the_server()
        {
            using (var device = new Device())
            {
                OpenList(device, "A02");
                device.Run("tap", "ButtonAdd");
                device.Run("type", "ItemEntry", "ART001");
                device.Run("type", "PalletEntry", "376123450000000016");
                device.Terminal.Run("type " + (device.Terminal.Find("Statut") + 1) + " A");
                device.Run("type", "BatchEntry", "L2403"); // a lot of the item, known on FR012 only
                device.Run("type", "QuantityEntry", "2");
                // The lot passes the page; the refusal comes back from the server on OK.
                Assert.Contains("Alert: Erreur - Lot L2403 de l'article ART001 inconnu sur le site FR011", device.Run("tap", "OkButtonStyle"));
                device.Terminal.Run("answer accept");

                // XVALINFOS is the server check that ran, and no line with the refused lot is
                // saved.
                Assert.Contains("run XVALINFOS", device.ServerLog);
                Assert.DoesNotContain(device.Data()["inventories"].First(i => (string)i["list"] == "LIS001")["lines"], l => (string)l["lot"] == "L2403");
            }
        }
    }
}

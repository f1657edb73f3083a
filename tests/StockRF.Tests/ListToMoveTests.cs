/*
 * Drives the list-to-move screens through a Device and checks the server's moveLists and stock in
 * its /data JSON. Open logs in, opens the menu, selects a list row and opens its detail, which
 * locks the list to the user; Lock reads that lock, empty once released. Move does one line's
 * move: scan the origin, pick the row, open it, type the quantity and confirm twice, returning the
 * last screen.
 */
using System.Linq;
using Xunit;

namespace StockRF.Tests
{
    // List to move (menu 006), from MainActivity against the X3 stand-in: lists LD0001 (2 lines to PREP1) and LD0002 (locked by ASMITH).
    public class ListToMoveTests
    {
        static string Open(Device device, int list)
        {
            device.Login("JDOE", "jdoe");
            device.Run("tap", "Liste à déplacer");
            device.Run("select", "SfDataGridStyle", list.ToString());
            return device.Run("tap", "DetailButtonStyle");
        }

        static string Lock(Device device, string list) => (string)device.Data()["moveLists"].First(l => (string)l["code"] == list)["lockedBy"];

        // Scans the origin, picks the row of the line's item, moves the quantity to the proposed destination.
        static string Move(Device device, string origin, string row, string quantity)
        {
            device.Run("type", "ScanEntry", origin);
            device.Run("select", "SfDataGridStyle", row);
            device.Run("tap", "DetailButtonStyle");
            device.Run("type", "QuantityEntry", quantity);
            device.Run("tap", "OkButtonStyle");
            // The second OK returns either the detail page or the alert that ends the list.
            return device.Run("tap", "OkButtonStyle");
        }

        [Fact]
        public void Moving_both_lines_treats_them_ends_the_list_and_moves_the_stock()
        {
            using (var device = new Device())
            {
                string detail = Open(device, 1);
                Assert.Contains("2 rows (P | E | Article | Origine | Destination | Prévu | Traité | Unité)", detail);
                Assert.Contains("ART001 | A01 | PREP1 | 1 | 0 | CAR", detail);
                // Opening the detail locked the list to the logged-in user.
                Assert.Equal("JDOE", Lock(device, "LD0001"));

                // One CAR moved from A01 on row 1 marks that line treated 1; the other stays at 0.
                detail = Move(device, "A01", "1", "1");
                Assert.Contains("(ListToMoveDetailPage)", detail);
                Assert.Contains("ART001 | A01 | PREP1 | 1 | 1 | CAR", detail);
                Assert.Contains("ART003 | A02 | PREP1 | 4 | 0 | CAR", detail);

                // Moving the last line's quantity ends the list; accepting the alert returns to
                // the selection, where only LD0002 is left.
                Assert.Contains("Alert:  - Liste LD0001 terminée", Move(device, "A02", "3", "4"));
                string lists = device.Terminal.Run("answer accept");
                Assert.Contains("(ListToMoveSelectPage)", lists);
                Assert.Contains("1 rows", lists);
                Assert.Contains("LD0002", lists);

                var data = device.Data();
                var list = data["moveLists"].First(l => (string)l["code"] == "LD0001");
                Assert.Equal("4", (string)list["state"]);
                Assert.Equal(new[] { "1 4", "4 4" }, list["lines"].Select(d => d["treated"] + " " + d["state"]));
                var moved = data["stock"].Where(s => (string)s["location"] == "PREP1" && (string)s["pallet"] == "").Select(s => s["item"] + " " + s["quantity"]);
                Assert.Equal(new[] { "ART001 100", "ART003 100" }, moved);
                // Stock record 1 at the origin now holds 200, and the moved items sit at PREP1
                // with no pallet.
                Assert.Equal("200", (string)data["stock"].First(s => (string)s["id"] == "1")["quantity"]);
                // Ending the list released its lock.
                Assert.Equal("", Lock(device, "LD0001"));
            }
        }

        [Fact]
        public void A_list_locked_by_another_user_is_refused_and_leaving_a_list_releases_its_lock()
        {
            using (var device = new Device())
            {
                string refused = Open(device, 2);
                // A list locked by another user is refused and its lock left as it was.
                Assert.Contains("Alert: Erreur - Liste LD0002 verrouillée par ASMITH", refused);
                Assert.Contains("(ListToMoveSelectPage)", device.Terminal.Run("answer accept"));
                Assert.Equal("ASMITH", Lock(device, "LD0002"));

                device.Run("select", "SfDataGridStyle", "1");
                Assert.Contains("(ListToMoveDetailPage)", device.Run("tap", "DetailButtonStyle"));
                // Opening list 1 instead locks it, and leaving with End releases it.
                Assert.Equal("JDOE", Lock(device, "LD0001"));
                Assert.Contains("(ListToMoveSelectPage)", device.Run("tap", "EndButtonStyle"));
                Assert.Equal("", Lock(device, "LD0001"));
            }
        }

        [Fact]
        public void A_control_scan_matching_no_line_shows_its_message_and_stays_on_the_list()
        {
            using (var device = new Device())
            {
                Open(device, 1);
                string refused = device.Run("type", "ScanEntry", "B01");
                Assert.Contains("(ListToMoveDetailPage)", refused);
                // A code matching no line only alerts; the page stays and no XTRANSACRF call is
                // made.
                Assert.Contains("Alert: Scan incorrect - Le code B01 ne correspond à aucune ligne de la liste LD0001", refused);
                device.Terminal.Run("answer accept");
                Assert.DoesNotContain("run XTRANSACRF", device.ServerLog);
            }
        }

        [Fact]
        public void Suspend_and_anomaly_mark_the_selected_line_and_the_list()
        {
            using (var device = new Device())
            {
                Open(device, 1);
                // Pause marks the selected first line S; the second row is then selected and
                // marked E by Anomaly.
                Assert.Contains("1 | S | ART001", device.Run("tap", "PauseButtonStyle"));
                device.Run("select", "SfDataGridStyle", "2");
                Assert.Contains("1 | E | ART003", device.Run("tap", "AnomalyButtonStyle"));
                var list = device.Data()["moveLists"][0];
                // The server holds a state for each line and one for the list; the codes are
                // compared as stored.
                Assert.Equal(new[] { "3", "5" }, list["lines"].Select(d => (string)d["state"]));
                Assert.Equal("5", (string)list["state"]);
            }
        }
    }
}

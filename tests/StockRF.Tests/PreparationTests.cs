/*
 * Runs preparation sheets through menus 008 and 009 with a Device. Results are checked in Data():
 * each sheet's state and prepared quantities, and the stock lines moved to PREP1 under a pallet.
 * Open logs in and picks a menu and option. Sheet finds one preparation by number and Stock finds
 * one stock line by id, both with Single, so a missing or duplicated entry fails the test.
 * 376123450000000030 is the SSCC the tests expect to be new, while ...023 and ...016 are pallets
 * already in stock.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace StockRF.Tests
{
    // Preparation by scan (008) and by list (009), free / push / cancellation options, from MainActivity against the X3 stand-in.
    public class PreparationTests
    {
        static void Open(Device device, string menu, string option)
        {
            device.Login("JDOE", "jdoe");
            device.Run("tap", menu);
            device.Run("tap", option);
        }

        static JObject Sheet(JObject data, string number) => data["preparations"].Cast<JObject>().Single(p => (string)p["number"] == number);

        static JObject Stock(JObject data, string id) => data["stock"].Cast<JObject>().Single(s => (string)s["id"] == id);

        [Fact]
        public void A_two_line_sheet_is_prepared_by_scan_onto_one_new_sscc()
        {
            using (var device = new Device())
            {
                Open(device, "Préparation par scan", "Préparation libre");

                // PRP0001 has two lines of 2 CAR each with nothing prepared yet: ART001 at A01 and
                // ART003 at A02.
                string lines = device.Run("type", "ScanEntry", "PRP0001");
                Assert.Contains("(PreparationFreePage)", lines);
                Assert.Contains("1 | ART001 | A01 | L2401 | 2 | 0 | CAR", lines);
                Assert.Contains("2 | ART003 | A02 | F55A | 2 | 0 | CAR", lines);

                device.Run("tap", "NewSsccButtonStyle");
                string detail = device.Run("type", "ScanEntry", "ART001");
                Assert.Contains("(PreparationDetailPage)", detail);
                Assert.Contains("ART001 | A01 | L2401 |  | A | 200 | UN", detail);
                lines = device.Run("type", "ScanEntry", "376123450000000030");
                Assert.Contains("1/2", lines);
                Assert.Contains("1 rows", lines);

                // The second line has no allocated stock: it is chosen on the stock page, its pallet resumed from the list in progress.
                Assert.Contains("ART003 | A02 | F55A |  | A | 500 | KG", device.Run("tap", "StockButtonStyle"));
                // A02 is scanned on the stock page. Synchronise then lists the pallet in progress,
                // so the same SSCC takes the second line.
                device.Run("type", "ScanEntry", "A02");
                Assert.Contains("1. 376123450000000030", device.Run("tap", "SynchroniseButtonStyle"));
                device.Run("tap", "OkButtonStyle");
                // Scanning the SSCC completes the sheet, and cancelling the message returns to
                // PreparationScanPage.
                Assert.Contains("Bon de préparation PRP0001 entièrement préparé", device.Run("type", "ScanEntry", "376123450000000030"));
                Assert.Contains("(PreparationScanPage)", device.Terminal.Run("answer cancel"));

                var data = device.Data();
                Assert.Equal("3", (string)Sheet(data, "PRP0001")["state"]);
                Assert.Equal(new[] { "2", "2" }, Sheet(data, "PRP0001")["lines"].Select(l => (string)l["prepared"]));
                Assert.Equal("100", (string)Stock(data, "1")["quantity"]);
                Assert.Equal("450", (string)Stock(data, "5")["quantity"]);
                // Both prepared lines sit at PREP1 on the one SSCC and carry the sheet number.
                var prepared = data["stock"].Where(s => (string)s["sheet"] == "PRP0001").Select(s => s["item"] + " " + s["location"] + " " + s["pallet"] + " " + s["quantity"]);
                Assert.Equal(new[] { "ART001 PREP1 376123450000000030 200", "ART003 PREP1 376123450000000030 50" }, prepared);
            }
        }

        [Fact]
        public void A_sheet_chosen_from_the_list_is_pushed_onto_a_new_sscc()
        {
            using (var device = new Device())
            {
                Open(device, "Préparation par liste", "Préparation liste poussée");

                // Row 2 of the list opens a detail showing Fragile. OK then opens the push page,
                // which proposes pallet 376123450000000023.
                device.Run("select", "SfDataGridStyle", "2");
                Assert.Contains("Fragile", device.Run("tap", "DetailButtonStyle"));
                string push = device.Run("tap", "OkButtonStyle");
                Assert.Contains("(PreparationPushPage)", push);
                Assert.Contains("376123450000000023", push);

                device.Run("tap", "NewSsccButtonStyle");
                // Scanning the proposed pallet fills ScanEntry with the new SSCC, and scanning
                // that SSCC completes PRP0002.
                Assert.Contains("ScanEntry \"\": 376123450000000030", device.Run("type", "ScanEntry", "376123450000000023"));
                Assert.Contains("Bon de préparation PRP0002 entièrement préparé", device.Run("type", "ScanEntry", "376123450000000030"));
                string list = device.Terminal.Run("answer cancel");
                Assert.Contains("(PreparationListPage)", list);
                Assert.Contains("1 rows", list);

                var data = device.Data();
                Assert.Equal("3", (string)Sheet(data, "PRP0002")["state"]);
                Assert.Equal("36", (string)Stock(data, "3")["quantity"]);
                var moved = data["stock"].Cast<JObject>().Single(s => (string)s["sheet"] == "PRP0002");
                Assert.Equal("PREP1 376123450000000030 12", moved["location"] + " " + moved["pallet"] + " " + moved["quantity"]);
            }
        }

        [Fact]
        public void A_prepared_pallet_is_cancelled_and_its_stock_put_back()
        {
            using (var device = new Device())
            {
                Open(device, "Préparation par scan", "Préparation libre");
                // Prepares PRP0002 onto the new SSCC as in the push test, then ends to reach the
                // cancellation option.
                device.Run("type", "ScanEntry", "PRP0002");
                device.Run("tap", "OkButtonStyle");
                device.Run("tap", "NewSsccButtonStyle");
                device.Run("type", "ScanEntry", "376123450000000023");
                device.Run("type", "ScanEntry", "376123450000000030");
                device.Terminal.Run("answer cancel");
                device.Run("tap", "EndButtonStyle");
                device.Run("tap", "Annulation préparation");
                // Scanning the prepared SSCC shows its sheet and proposes A02 as the destination,
                // which typing A01 replaces.
                string pallet = device.Run("type", "ScanEntry", "376123450000000030");
                Assert.Contains("PRP0002", pallet);
                Assert.Contains("DestinationEntry \"\": A02", pallet);
                device.Run("type", "DestinationEntry", "A01");
                Assert.Contains("(SubMenuPage)", device.Run("tap", "OkButtonStyle"));

                // Cancellation resets the sheet to state 1, its line to 0 prepared and its pallet
                // to empty. It removes the SSCC from stock and puts the 12 back at A01 with no
                // pallet and no sheet, hence the two trailing spaces.
                var data = device.Data();
                Assert.Equal("1", (string)Sheet(data, "PRP0002")["state"]);
                Assert.Equal("0", (string)Sheet(data, "PRP0002")["lines"][0]["prepared"]);
                Assert.Equal("", (string)Sheet(data, "PRP0002")["pallet"]);
                Assert.DoesNotContain(data["stock"], s => (string)s["pallet"] == "376123450000000030");
                var back = data["stock"].Cast<JObject>().Single(s => (string)s["item"] == "ART002" && (string)s["location"] == "A01");
                Assert.Equal("12  ", back["quantity"] + " " + back["pallet"] + " " + back["sheet"]);
            }
        }

        [Fact]
        public void With_a_pallet_number_format_the_line_is_prepared_onto_a_pallet_in_progress_chosen_for_the_sheet()
        {
            using (var device = new Device())
            {
                Open(device, "Préparation par liste", "Préparation liste libre");
                // With the free list option, the detail page has an extra Prélevé column, here
                // showing 2 CAR for ART001.
                device.Run("tap", "DetailButtonStyle");
                string detail = device.Run("type", "ScanEntry", "ART001");
                Assert.Contains("(PreparationDetailPage)", detail);
                Assert.Contains("(Article | Emplacement | Lot | Sous-lot | Statut | Quantité | Unité | Prélevé)", detail);
                Assert.Contains("ART001 | A01 | L2401 |  | A | 200 | UN | 2 CAR", detail);

                // CreatePallet lists the pallets in progress for the sheet; the only one is
                // 376123450000009019 on PAL100.
                string pallets = device.Run("tap", "CreatePalletButtonStyle");
                Assert.Contains("(PreparationPalletizationPage)", pallets);
                Assert.Contains("1 rows (Palette | Conditionnement)\n    1. 376123450000009019 | PAL100", pallets);
                // Scanning ...016 is refused as already used. Selecting row 1 instead chooses
                // ...9019 for the line.
                device.Run("type", "ScanEntry", "376123450000000016");
                Assert.Contains("Palette déjà utilisée", device.Run("tap", "OkButtonStyle"));
                device.Terminal.Run("answer accept");
                device.Run("select", "MainDataGrid", "1");
                Assert.Contains("(PreparationDetailPage)", device.Run("tap", "OkButtonStyle"));
                Assert.Contains("1/2", device.Run("type", "ScanEntry", "PREP1"));

                var data = device.Data();
                var prepared = data["stock"].Cast<JObject>().Single(s => (string)s["sheet"] == "PRP0001");
                Assert.Equal("PREP1 376123450000009019 200", prepared["location"] + " " + prepared["pallet"] + " " + prepared["quantity"]);
                Assert.Equal("2", (string)Sheet(data, "PRP0001")["lines"][0]["prepared"]);
            }
        }

        [Fact]
        public void An_unknown_sheet_a_scan_off_the_sheet_or_an_unprepared_pallet_is_refused()
        {
            using (var device = new Device())
            {
                Open(device, "Préparation par scan", "Préparation libre");

                // Each refusal is answered with cancel. After it, the next scan is still taken on
                // the same page.
                Assert.Contains("Bon de préparation PRP9999 inconnu", device.Run("type", "ScanEntry", "PRP9999"));
                device.Terminal.Run("answer cancel");
                device.Run("type", "ScanEntry", "PRP0001");
                // B01 has no line of PRP0001 to prepare.
                Assert.Contains("Aucune ligne à préparer pour B01 sur le bon PRP0001", device.Run("type", "ScanEntry", "B01"));
                Assert.Contains("(PreparationFreePage)", device.Terminal.Run("answer cancel"));
                // Two End taps go back from the sheet to the submenu. There, the cancellation
                // option refuses ...016 because it was never prepared.
                device.Run("tap", "EndButtonStyle");
                device.Run("tap", "EndButtonStyle");
                device.Run("tap", "Annulation préparation");
                Assert.Contains("Palette 376123450000000016 non préparée", device.Run("type", "ScanEntry", "376123450000000016"));
            }
        }

        [Fact]
        public void Picking_more_than_the_line_needs_or_a_dock_destination_moves_nothing()
        {
            using (var device = new Device())
            {
                Open(device, "Préparation par scan", "Préparation libre");
                device.Run("type", "ScanEntry", "PRP0001");
                device.Run("type", "ScanEntry", "ART001");

                // QUAI1 scanned as a destination on the detail page is refused as a loading dock.
                Assert.Contains("Emplacement QUAI1 interdit : quai de chargement", device.Run("type", "ScanEntry", "QUAI1"));
                Assert.Contains("(PreparationDetailPage)", device.Terminal.Run("answer cancel"));

                device.Run("tap", "DetailButtonStyle");
                // 3 exceeds the line's 2 to prepare. The refusal only comes when destination PREP1
                // is scanned.
                device.Run("type", "QuantityEntry", "3");
                device.Run("tap", "OkButtonStyle");
                Assert.Contains("Quantité traitée supérieure à la quantité à préparer", device.Run("type", "ScanEntry", "PREP1"));
                Assert.Contains("(PreparationDetailPage)", device.Terminal.Run("answer cancel"));

                var data = device.Data();
                Assert.Equal("300", (string)Stock(data, "1")["quantity"]);
                Assert.Equal("1", (string)Sheet(data, "PRP0001")["state"]);
                Assert.DoesNotContain("run XSVALPREP", device.ServerLog);
            }
        }
    }
}

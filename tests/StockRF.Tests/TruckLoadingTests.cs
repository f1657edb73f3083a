/*
 * Checks truck loading through the app's screens: choosing a dock, opening a document, then
 * scanning its pallets until the load is done or ended early. Open logs in and takes a document
 * through to its pallet list. Shipment and Locations read back, from the server data, the
 * shipment's loaded pallets and counters and where the stock rows now lie, so each test can check
 * both the screens and what loading stored.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace StockRF.Tests
{
    // Truck loading (menu 012) from MainActivity against the X3 stand-in.
    public class TruckLoadingTests
    {
        /// <summary>
        /// Pallet2 holds two stock lines, so together with Pallet1 it covers the three lines of
        /// BL0101.
        /// </summary>
        const string Pallet1 = "376123450000000016", Pallet2 = "376123450000000023";

        static JObject Shipment(Device device, string number) => (JObject)device.Data()["shipments"].First(s => (string)s["number"] == number);

        /// <summary>
        /// Looks stock rows up by id and joins their locations in the order given, for example
        /// QUAI3,QUAI3,QUAI3.
        /// </summary>
        static string Locations(Device device, params string[] ids) =>
            string.Join(",", ids.Select(id => (string)device.Data()["stock"].First(s => (string)s["id"] == id)["location"]));

        static string Open(Device device, string document)
        {
            device.Login("JDOE", "jdoe");
            device.Run("tap", "Chargement camion");
            device.Run("type", "ScanEntry", document);
            // Returns the pallet list that OK opens from the document detail.
            return device.Run("tap", "OkButtonStyle");
        }

        [Fact]
        public void A_two_pallet_document_is_loaded_pallet_by_pallet_onto_the_chosen_dock()
        {
            using (var device = new Device())
            {
                device.Login("JDOE", "jdoe");
                // QUAI1 is the dock shown before any choice is made.
                Assert.Contains("Label: QUAI1", device.Run("tap", "Chargement camion"));
                // The location button lists two preparation locations, and row 2 gives QUAI3, the
                // dock used below.
                Assert.Contains("2 rows (Empl. préparation)", device.Run("tap", "Button: Emplacement"));
                device.Run("select", "SfDataGridStyle", "2");
                Assert.Contains("Label: QUAI3", device.Run("tap", "OkButtonStyle"));

                string detail = device.Run("type", "ScanEntry", "BL0101");
                Assert.Contains("(TruckLoadingDetailPage)", detail);
                Assert.Contains("Label: C0012 Garage Martin", detail);
                Assert.Contains("Label: TR01 Transports Rapides", detail);
                Assert.Contains("Label: 14/12/2026", detail);
                // Any label index is accepted, but the line count must be 3.
                Assert.Matches(@"Nb lignes\s+\[\d+\] Label: 3\s", detail);

                string list = device.Run("tap", "OkButtonStyle");
                Assert.Contains("3 rows (Palette | Article | Lot | Quantité | Unité | Document)", list);
                Assert.Contains(Pallet1 + " | ART001 | L2402 | 1 | PAL | BL0101", list);
                // Opening the list changes the shipment's locked field, which reads 2 here and 1
                // once loading has finished.
                Assert.Equal("2", (string)Shipment(device, "BL0101")["locked"]);

                string pallet = device.Run("type", "ScanEntry", Pallet1);
                Assert.Contains("(TruckLoadingValidationPage)", pallet);
                // The validation page shows the pallet's stock line before OK confirms it.
                Assert.Contains("ART001 | L2402 |  | A | 2000 | UN", pallet);
                list = device.Run("tap", "OkButtonStyle");
                Assert.Contains("2 rows", list);
                // Confirming removes Pallet1's row, which leaves the two rows of Pallet2.
                Assert.DoesNotContain(Pallet1, list);

                device.Run("type", "ScanEntry", Pallet2);
                // One scan of Pallet2 clears both remaining rows, so loading ends and the scan
                // page returns.
                Assert.Contains("(TruckLoadingScanPage)", device.Run("tap", "OkButtonStyle"));

                var shipment = Shipment(device, "BL0101");
                Assert.Equal(new[] { Pallet1, Pallet2 }, shipment["loadedPallets"].Select(p => (string)p));
                Assert.Equal("2", (string)shipment["loaded"]);
                Assert.Equal("1", (string)shipment["locked"]);
                // Stock rows 2, 3 and 4 have all moved to the chosen dock, QUAI3.
                Assert.Equal("QUAI3,QUAI3,QUAI3", Locations(device, "2", "3", "4"));
            }
        }

        [Fact]
        public void An_unknown_or_already_loaded_document_is_refused_on_the_scan_page()
        {
            using (var device = new Device())
            {
                device.Login("JDOE", "jdoe");
                device.Run("tap", "Chargement camion");

                // BL9999 is unknown, while BL0090 is known but has no line left to load.
                Assert.Contains("Alert: Scan incorrect - Document inconnu : BL9999", device.Run("type", "ScanEntry", "BL9999"));
                device.Terminal.Run("answer accept");
                Assert.Contains("Alert: Erreur - Aucune ligne à traiter", device.Run("type", "ScanEntry", "BL0090"));
                Assert.Contains("(TruckLoadingScanPage)", device.Terminal.Run("answer accept"));
                // Neither refused document was locked on the server.
                Assert.DoesNotContain("run XLCKDOC", device.ServerLog);
            }
        }

        [Fact]
        public void A_pallet_already_loaded_or_not_on_the_document_is_refused_and_End_leaves_the_rest_to_load()
        {
            using (var device = new Device())
            {
                Open(device, "BL0101");
                device.Run("type", "ScanEntry", Pallet1);
                device.Run("tap", "OkButtonStyle");

                // Each refusal leaves the two rows that are still to load.
                foreach (string refused in new[] { Pallet1, "376999990000000012" }) // loaded / pallet of BL0102
                {
                    device.Run("type", "ScanEntry", refused);
                    Assert.Contains("Alert: Scan incorrect - Palette incorrecte ou déjà chargée", device.Run("tap", "OkButtonStyle"));
                    Assert.Contains("2 rows", device.Terminal.Run("answer accept"));
                }
                // End leaves the document with the remaining pallet not loaded.
                Assert.Contains("(TruckLoadingScanPage)", device.Run("tap", "EndButtonStyle"));

                var shipment = Shipment(device, "BL0101");
                Assert.Equal(new[] { Pallet1 }, shipment["loadedPallets"].Select(p => (string)p));
                Assert.Equal("1", (string)shipment["loaded"]);
                Assert.Equal("1", (string)shipment["locked"]);
                // Only Pallet1's row moved, to the default dock QUAI1. Rows 3 and 20 stay where
                // they were.
                Assert.Equal("QUAI1,A02,PREP1", Locations(device, "2", "3", "20"));
                // A single XCHGCAMI run shows that the refused scans added no call, and End ran
                // XFINCHARG.
                Assert.Single(Regex.Matches(device.ServerLog, "run XCHGCAMI").Cast<Match>());
                Assert.Contains("run XFINCHARG", device.ServerLog);
            }
        }
    }
}

/*
 * Checks stock consultation through the app's screens: a single scan of an item, a double scan
 * that must match, and scans that find nothing. Open logs in and takes the stock sub-menu path to
 * the chosen option, so each test starts on the scan page. Results are read from the screen text,
 * from the print requests stored in the server data and from the server log.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace StockRF.Tests
{
    // Stock consultation (menu 002), with its double-scan option, from MainActivity against the X3 stand-in.
    public class StockConsultationTests
    {
        /// <summary>
        /// Both options sit under the same sub-menu, so the first tap opens it and the second picks
        /// the option.
        /// </summary>
        static void Open(Device device, string option)
        {
            device.Login("JDOE", "jdoe");
            device.Run("tap", "Consultation stock");
            device.Run("tap", option);
        }

        [Fact]
        public void Scanning_an_item_shows_its_stock_lines_and_prints_the_pallet_labels()
        {
            using (var device = new Device())
            {
                Open(device, "Consultation stock");

                string grid = device.Run("type", "ScanEntry", "ART001");
                Assert.Contains("(StockConsultationPage)", grid);
                Assert.Contains("2 rows (Article | Emplacement | Lot | Sous-lot | Statut | Quantité | Unité | Palette)", grid);
                // Carriage returns are stripped so that the empty pallet cell at the end of the
                // row can be matched with \n.
                Assert.Contains("ART001 | A01 | L2401 |  | A | 300 | UN | \n", grid.Replace("\r", ""));
                Assert.Contains("ART001 | B01 | L2402 |  | A | 2000 | UN | 376123450000000016", grid);

                // Row 2 is the line with a pallet, and both print buttons act on the selected row.
                device.Run("select", "MainDataGrid", "2");
                Assert.Contains("Impression lancée", device.Run("tap", "ButtonPrint"));
                // Each print shows an alert, which must be accepted before the next tap.
                device.Terminal.Run("answer accept");
                Assert.Contains("Impression lancée", device.Run("tap", "ButtonPrintOverPacking"));
                device.Terminal.Run("answer accept");
                Assert.Contains("(StockConsultationScanPage)", device.Run("tap", "ButtonOk"));

                var prints = device.Data()["prints"].Select(p => (string)p["call"] + " " + p["XPALNUM"] + " " + p["XTRANSACRF"]);
                // Both prints carry the selected pallet and the transaction code CSTK, in the
                // order the buttons were tapped.
                Assert.Equal(new[] { "XIMPRIMETQ 376123450000000016 CSTK", "XPRTSURCDT 376123450000000016 CSTK" }, prints);
            }
        }

        [Fact]
        public void A_double_scan_goes_on_only_when_both_scans_agree()
        {
            using (var device = new Device())
            {
                Open(device, "Consultation double scan");

                // A first scan only moves the app on to the second-scan page.
                Assert.Contains("(DoubleScanPage)", device.Run("type", "ScanEntry", "376123450000000023"));
                // A02 does not match the first scan, so the app returns to the scan page with an
                // alert.
                string refused = device.Run("type", "ScanEntry", "A02");
                Assert.Contains("(StockConsultationScanPage)", refused);
                Assert.Contains("Alert: Scan incorrect - Les deux scans ne correspondent pas", refused);
                device.Terminal.Run("answer accept");

                device.Run("type", "ScanEntry", "376123450000000023");
                // Scanning the same pallet twice shows its stock: two rows of ART002, with sublots
                // 01 and 02.
                string grid = device.Run("type", "ScanEntry", "376123450000000023");
                Assert.Contains("2 rows", grid);
                Assert.Contains("ART002 | A02 | H100 | 01 | A | 48 | UN | 376123450000000023", grid);
                Assert.Contains("ART002 | A02 | H100 | 02 | Q | 24 | UN | 376123450000000023", grid);
            }
        }

        [Fact]
        public void A_scan_matching_no_stock_or_an_empty_scan_stays_on_the_scan_page()
        {
            using (var device = new Device())
            {
                Open(device, "Consultation stock");

                string unknown = device.Run("type", "ScanEntry", "ZZZ9");
                Assert.Contains("Alert: Scan incorrect - Aucun stock pour ZZZ9 sur le site FR011", unknown);
                Assert.Contains("(StockConsultationScanPage)", device.Terminal.Run("answer accept"));

                // An empty scan is ignored and raises no alert.
                string empty = device.Run("type", "ScanEntry", "");
                Assert.Contains("(StockConsultationScanPage)", empty);
                Assert.DoesNotContain("Alert", empty);
                // Only one XTRANSACRF run appears in the log, so the empty scan added no second
                // call.
                Assert.Single(Regex.Matches(device.ServerLog, "run XTRANSACRF").Cast<Match>());
            }
        }
    }
}

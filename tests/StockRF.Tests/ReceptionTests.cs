/*
 * Drives the app through its receiving screens by tapping, typing and selecting named controls.
 * After each step it checks the screen text that comes back, and at the end it checks the JSON
 * data the server holds. Each test builds its own Device in a using block, logs in and follows one
 * path. The paths are a reception by list through to its conclusion, a reception by scan with a
 * quantity check, the choice of receiving location, and GS1 scans that are refused. Save is shared
 * by the steps on the detail page, and Stock reads stored stock rows back by location.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace StockRF.Tests
{
    // Receptions of expected goods, by list (menu 016) and by scan (017), from MainActivity against the X3 stand-in.
    public class ReceptionTests
    {
        // Fills the stock detail page (status and unit are rows of their pickers) and saves it.
        static string Save(Device device, int status, string lot, string quantity, int unit)
        {
            // Picker steps select a row number, not a value. In these tests row 1 of StatusPicker
            // gives status A and row 2 gives Q, as the saved stock rows show.
            device.Run("select", "StatusPicker", status.ToString());
            // A null lot skips typing, so the lot entry keeps whatever it already holds.
            if (lot != null) device.Run("type", "LotEntry", lot);
            device.Run("type", "QuantityEntry", quantity);
            device.Run("select", "UnitPicker", unit.ToString());
            // Returns the screen after saving, so callers can assert either on the refreshed line
            // list or on an alert.
            return device.Run("tap", "SaveButtonStyle");
        }

        /// <summary>
        /// Keeps the data order, so callers can index rows such as received[0]. Returns an empty
        /// array when no stock sits at the location.
        /// </summary>
        static JObject[] Stock(Device device, string location) =>
            device.Data()["stock"].Cast<JObject>().Where(s => (string)s["location"] == location).ToArray();

        [Fact]
        public void Receiving_by_list_puts_the_received_stock_at_the_receiving_location()
        {
            using (var device = new Device())
            {
                device.Login("JDOE", "jdoe");
                // The leading star marks the selected row. ARR0001 is first, so the next
                // DetailButtonStyle tap opens its lines.
                string list = device.Run("tap", "Réception par liste");
                Assert.Contains("*1. ARR0001 | Fournitures Martin | REC1 | 2 | 0", list);
                Assert.Contains("2. ARR0002 | Huilerie du Rhône | REC3 | 1 | 1", list);

                string lines = device.Run("tap", "DetailButtonStyle");
                Assert.Contains("F001 Fournitures Martin", lines);
                // Carriage returns are stripped so that the trailing \n matches on any line
                // ending. The row shows 5 expected and 0 received.
                Assert.Contains("*1. 1 | ART001 | 5 | 0 | CAR | \n", lines.Replace("\r", ""));

                device.Run("tap", "NewButtonStyle");
                // The GS1 scan fills the detail page: (10) gives the lot F-77 and (00) gives the
                // pallet number, as the two entries below show. (17) 281231 is later stored as the
                // expiry 20281231. Save then types L2601 over the lot, so only the pallet and the
                // expiry survive from the scan.
                string scanned = device.Run("type", "ScanEntry", "(00)376123450000000511(10)F-77(17)281231");
                Assert.Contains("Entry \"\": F-77", scanned);
                Assert.Contains("Entry \"\": 376123450000000511", scanned);
                Save(device, 1, "L2601", "2", 2);
                device.Run("select", "MainDataGrid", "1");
                device.Run("tap", "NewButtonStyle");
                Assert.Contains("1 | ART001 | 5 | 5 | CAR | T", Save(device, 1, "L2602", "3", 2));

                // On the line page, DetailButtonStyle now opens the stock rows received for the
                // line, each at REC1 with status A.
                string stocks = device.Run("tap", "DetailButtonStyle");
                Assert.Contains("(ReceptionExpectedStocksPage)", stocks);
                Assert.Contains("2. 1 | ART001 | L2602 | 3 | CAR | A |  | REC1", stocks);
                device.Run("select", "MainDataGrid", "2");
                device.Run("tap", "DetailButtonStyle");
                // Reopens row 2 (lot L2602) and saves it with status row 2, which changes its
                // status from A to Q. The null lot leaves L2602 in place.
                Assert.Contains("1 | ART001 | L2602 | 3 | CAR | Q |  | REC1", Save(device, 2, null, "3", 2));
                // End followed by Valid concludes the reception, which removes ARR0001 from the
                // list of receptions still to do.
                device.Run("tap", "EndButtonStyle");
                string concluded = device.Run("tap", "ValidButtonStyle");
                Assert.Contains("(ReceptionExpectedListPage)", concluded);
                Assert.DoesNotContain("ARR0001", concluded);

                var received = Stock(device, "REC1");
                // The typed quantities 2 and 3 are stored as 200 and 300. Only the first row
                // carries a pallet, because the second was entered without a scan.
                Assert.Equal(new[] { "ART001 L2601 A 200 376123450000000511", "ART001 L2602 Q 300 " },
                    received.Select(s => s["item"] + " " + s["lot"] + " " + s["status"] + " " + s["quantity"] + " " + s["pallet"]));
                Assert.Equal("20281231", (string)received[0]["expiry"]);
                device.Run("tap", "EndButtonStyle");
                // The first tap opens the stock sub-menu and the second picks its option of the
                // same name. Scanning the location then shows the stored row in unit UN.
                device.Run("tap", "Consultation stock");
                device.Run("tap", "Consultation stock");
                Assert.Contains("ART001 | REC1 | L2601 |  | A | 200 | UN | 376123450000000511", device.Run("type", "ScanEntry", "REC1"));
            }
        }

        [Fact]
        public void Receiving_by_scan_refuses_a_quantity_above_the_expected_one_and_keeps_the_expected_location_when_asked()
        {
            using (var device = new Device())
            {
                device.Login("JDOE", "jdoe");
                device.Run("tap", "Réception par scan");
                // ARR0002 expects REC3, which differs from the location chosen on the scan page,
                // so a question comes up before the lines open.
                string question = device.Run("type", "ScanEntry", "ARR0002");
                Assert.Contains("L'emplacement de réception prévu diffère de l'emplacement choisi.", question);
                // Answering cancel keeps the expected location and opens the reception's line
                // list.
                Assert.Contains("*1. 1 | ART002 | 6 | 6 | CAR | T", device.Terminal.Run("answer cancel"));

                // Scanning the pallet opens the stock detail with the expected location REC3
                // already filled in.
                string detail = device.Run("type", "ScanEntry", "376123450000000504");
                Assert.Contains("(ReceptionExpectedStockDetailPage)", detail);
                Assert.Contains("Entry \"\": REC3", detail);
                // 7 is refused because it is above the expected quantity. The alert must be
                // accepted before 5 can be saved and the line page returns.
                Assert.Contains("Alert: Erreur - Quantité reçue supérieure à la quantité attendue", Save(device, 1, null, "7", 2));
                device.Terminal.Run("answer accept");
                Assert.Contains("(ReceptionExpectedPage)", Save(device, 1, null, "5", 2));
                Assert.Contains("(ReceptionExpectedScanPage)", device.Run("tap", "ValidButtonStyle"));

                var data = device.Data();
                // receptions[1] is ARR0002. Its receiving location stays REC3 because the change
                // was cancelled.
                Assert.Equal("REC3", (string)data["receptions"][1]["receivingLocation"]);
                // The single row at REC3 carries the scanned pallet number.
                Assert.Equal("ART002 L2501 01 20 376123450000000504", string.Join(",", Stock(device, "REC3").Select(s => s["item"] + " " + s["lot"] + " " + s["sublot"] + " " + s["quantity"] + " " + s["pallet"])));
            }
        }

        [Fact]
        public void An_unknown_document_is_refused_and_a_chosen_location_other_than_the_expected_one_replaces_it_once_accepted()
        {
            using (var device = new Device())
            {
                device.Login("JDOE", "jdoe");
                device.Run("tap", "Réception par scan");
                // An unknown code raises an alert, which must be accepted before the next step can
                // run.
                Assert.Contains("ARR9999 inconnue ou déjà réceptionnée", device.Run("type", "ScanEntry", "ARR9999"));
                device.Terminal.Run("answer accept");

                device.Run("tap", "Emplacement");
                // Row 2 of EthDataGrid is REC3, the location ARR0002 expects, so the scan below
                // opens with no question.
                device.Run("select", "EthDataGrid", "2");
                device.Run("tap", "OkButtonStyle");
                string same = device.Run("type", "ScanEntry", "ARR0002");
                Assert.Contains("(ReceptionExpectedPage)", same);
                Assert.DoesNotContain("Alert", same);
                // End returns to the scan page, so the location can be chosen again.
                device.Run("tap", "EndButtonStyle");

                device.Run("tap", "Emplacement");
                // Row 1 (REC1) differs from REC3, so the scan asks whether to change the expected
                // location. Accepting writes REC1 to the reception.
                device.Run("select", "EthDataGrid", "1");
                device.Run("tap", "OkButtonStyle");
                Assert.Contains("Changer l'emplacement de réception prévu ?", device.Run("type", "ScanEntry", "ARR0002"));
                Assert.Contains("(ReceptionExpectedPage)", device.Terminal.Run("answer accept"));
                Assert.Equal("REC1", (string)device.Data()["receptions"][1]["receivingLocation"]);
            }
        }

        [Fact]
        public void An_invalid_GS1_code_is_refused_and_fills_nothing()
        {
            using (var device = new Device())
            {
                device.Login("JDOE", "jdoe");
                device.Run("tap", "Réception par liste");
                device.Run("tap", "DetailButtonStyle");
                device.Run("tap", "NewButtonStyle");

                // A code without GS1 application identifiers in parentheses is refused, and the
                // message repeats the scanned text.
                Assert.Contains("Alert: Erreur - Code GS1 invalide : ABC123", device.Run("type", "ScanEntry", "ABC123"));
                device.Terminal.Run("answer accept");
                // (17) 281399 is not a valid date, so the whole code is refused, including its
                // valid (10) part.
                string badDate = device.Run("type", "ScanEntry", "(10)F-77(17)281399");
                Assert.Contains("Alert: Erreur", badDate);
                // The scanned text is echoed in the scan entry itself. That echo is removed first,
                // so the check proves that no other entry received F-77.
                Assert.DoesNotContain("F-77", badDate.Replace("ScanEntry \"\": (10)F-77", ""));
                device.Terminal.Run("answer accept");
                // Neither refused scan led to an XX1HTSTOSV call in the server log.
                Assert.DoesNotContain("XX1HTSTOSV", device.ServerLog);
            }
        }
    }
}

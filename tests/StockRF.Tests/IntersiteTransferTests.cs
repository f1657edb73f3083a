/*
 * Drives the intersite transfer screens through a Device, then reads the server's /data JSON to
 * check what was stored. Create logs in, opens the transfer list, starts a new transfer and
 * confirms the first destination, returning the new transfer's detail page; Add scans a pallet
 * there and confirms its validation page. Number takes the transfer number shown on the detail
 * page, and Transfer looks it up in the server data, giving null once it is gone.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace StockRF.Tests
{
    // Intersite transfer (menu 011) from MainActivity against the X3 stand-in.
    public class IntersiteTransferTests
    {
        /// <summary>
        /// Pallet codes present in the server's stock data, scanned as typed.
        /// </summary>
        const string Pallet1 = "376123450000000016", Pallet2 = "376123450000000023";

        static JObject Transfer(Device device, string number) => (JObject)device.Data()["transfers"].FirstOrDefault(t => (string)t["number"] == number);

        /// <summary>
        /// Captures TRI and its digits after 'Label: ', e.g. 'Label: TRI00002' gives TRI00002; no
        /// match gives an empty string.
        /// </summary>
        static string Number(string detail) => Regex.Match(detail, @"Label: (TRI\d+)").Groups[1].Value;

        // From the list to the detail page of a new transfer to FR012.
        static string Create(Device device)
        {
            device.Login("JDOE", "jdoe");
            device.Run("tap", "Transfert intersite");
            device.Run("tap", "NewButtonStyle");
            device.Run("select", "SfDataGridStyle", "1");
            return device.Run("tap", "OkButtonStyle");
        }

        // A pallet scanned on the detail page and confirmed on the validation page.
        static string Add(Device device, string pallet)
        {
            // The scan must open the validation page; its OK goes back to the detail page.
            Assert.Contains("(IntersiteTransferValidationPage)", device.Run("type", "ScanEntry", pallet));
            return device.Run("tap", "OkButtonStyle");
        }

        [Fact]
        public void A_transfer_of_two_pallets_is_created_and_validated_and_its_stock_leaves_the_site()
        {
            using (var device = new Device())
            {
                device.Login("JDOE", "jdoe");
                string list = device.Run("tap", "Transfert intersite");
                Assert.Contains("1 rows (Numéro | Destination | Date | Utilisateur)", list);
                Assert.Contains("TRI00001 | Grenoble", list);
                // The destination list offers FR012 but not FR011, the site the transfer leaves
                // from.
                string sites = device.Run("tap", "NewButtonStyle");
                Assert.Contains("(IntersiteTransferDestinationSitesPage)", sites);
                Assert.Contains("1. FR012 | Grenoble", sites);
                Assert.DoesNotContain("FR011", sites);
                device.Run("select", "SfDataGridStyle", "1");
                string detail = device.Run("tap", "OkButtonStyle");
                Assert.Contains("Label: De FR011 vers FR012", detail);
                string number = Number(detail);

                // Scanning Pallet2 directly shows its check page with location and content rows,
                // confirmed by the OK below; Pallet1 goes through Add.
                string check = device.Run("type", "ScanEntry", Pallet2);
                Assert.Contains("Label: A02", check);
                Assert.Contains("2 rows (Article | Lot | Sous-lot | Statut | Quantité | Unité)", check);
                Assert.Contains("ART002 | H100 | 02 | Q | 24 | UN", check);
                device.Run("tap", "OkButtonStyle");
                detail = Add(device, Pallet1);
                Assert.Contains("Label: De FR011 vers FR012", detail);
                Assert.Contains("3 rows (Palette | Article | Lot | Quantité | Unité | Emplacement)", detail);
                Assert.Contains(Pallet1 + " | ART001 | L2402 | 1 | PAL | B01", detail);
                Assert.Contains(Pallet2 + " | ART002 | H100 | 12 | CAR | A02", detail);

                // Validation goes back to the list, still one row.
                list = device.Run("tap", "ValidButtonStyle");
                Assert.Contains("(IntersiteTransferListPage)", list);
                Assert.Contains("1 rows", list);

                var transfer = Transfer(device, number);
                // Substring(3) drops the TRI prefix, so transfer TRI00002 must carry delivery
                // LIV00002.
                Assert.Equal("FR011>FR012 JDOE 2 LIV" + number.Substring(3), transfer["origin"] + ">" + transfer["destination"] + " " + transfer["user"] + " " + transfer["state"] + " " + transfer["delivery"]);
                Assert.Equal("3:48 4:24 2:2000", string.Join(" ", transfer["lines"].Select(l => l["id"] + ":" + l["quantity"])));
                var stock = device.Data()["stock"].Where(s => new[] { "2", "3", "4" }.Contains((string)s["id"]));
                // Every stock record of the moved pallets now sits at FR012 REC2.
                Assert.All(stock, s => Assert.Equal("FR012 REC2", s["site"] + " " + s["location"]));
            }
        }

        [Fact]
        public void No_destination_chosen_is_refused_and_an_open_transfer_is_deleted_from_the_list()
        {
            using (var device = new Device())
            {
                device.Login("JDOE", "jdoe");
                device.Run("tap", "Transfert intersite");
                device.Run("tap", "NewButtonStyle");
                // OK with no destination selected only raises an alert; after accepting it the
                // page stays, and no XCRELIGPRE call reaches the server.
                Assert.Contains("Alert:  - Aucune ligne sélectionnée", device.Run("tap", "OkButtonStyle"));
                Assert.Contains("(IntersiteTransferDestinationSitesPage)", device.Terminal.Run("answer accept"));
                Assert.DoesNotContain("run XCRELIGPRE", device.ServerLog);

                string list = device.Run("tap", "EndButtonStyle");
                // The existing transfer is the selected row, marked with *, so Delete removes it
                // from the list and from the server data.
                Assert.Contains("*1. TRI00001", list);
                Assert.Contains("0 rows", device.Run("tap", "DeleteButtonStyle"));
                Assert.Null(Transfer(device, "TRI00001"));
            }
        }

        [Fact]
        public void A_pallet_already_in_the_transfer_is_offered_for_deletion_and_removed_on_yes()
        {
            using (var device = new Device())
            {
                string number = Number(Create(device));
                Add(device, Pallet1);
                Add(device, Pallet2);

                // Scanning a pallet already in the transfer offers to delete it; cancel keeps all
                // three rows.
                Assert.Contains("Alert: SSCC déjà en préparation - Voulez-vous le supprimer ?", device.Run("type", "ScanEntry", Pallet2));
                Assert.Contains("3 rows", device.Terminal.Run("answer cancel"));
                device.Run("type", "ScanEntry", Pallet2);
                // On accept the pallet's rows go, leaving one row.
                string detail = device.Terminal.Run("answer accept");
                Assert.Contains("1 rows", detail);
                Assert.DoesNotContain(Pallet2, detail);
                Assert.Equal("2", string.Join(" ", Transfer(device, number)["lines"].Select(l => (string)l["id"])));
                // The removed pallet's stock stays at FR011.
                Assert.Equal("FR011", (string)device.Data()["stock"].First(s => (string)s["id"] == "3")["site"]);
            }
        }
    }
}

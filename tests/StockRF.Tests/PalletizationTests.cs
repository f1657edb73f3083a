/*
 * Exercises the three options of menu 014 through Device screens. Results are checked in the
 * overpackings, prints and locks arrays of Data(). Start logs in and opens an option, and
 * Overpacking finds one overpacking by its SSCC. Content turns its content into "sscc packaging"
 * strings, so sub-pallets and their packagings compare as plain arrays. The constants name the
 * SSCCs from the class comment: Open is the overpacking already open, New the first one created,
 * and Pallet16 and Pallet23 the sub-pallets the tests move.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace StockRF.Tests
{
    // Palletization (menu 014) from MainActivity against the X3 stand-in: stock mode (PALS, packagings managed),
    // cancellation (PALA) and palletization of a prepared document (PALB, double scan). The stand-in starts with the open
    // overpacking 376123450000009002 holding the pallet 376123450000000023; new SSCCs start at 376123450000000030.
    public class PalletizationTests
    {
        const string Open = "376123450000009002", New = "376123450000000030", Pallet16 = "376123450000000016", Pallet23 = "376123450000000023";

        static void Start(Device device, string option)
        {
            device.Login("JDOE", "jdoe");
            device.Run("tap", "Palettisation");
            device.Run("tap", option);
        }

        /// <summary>
        /// First throws when no overpacking has that SSCC. A test that expects an overpacking to be
        /// deleted must search the array itself, as the cancellation test does.
        /// </summary>
        static JObject Overpacking(Device device, string sscc) => (JObject)device.Data()["overpackings"].First(o => (string)o["sscc"] == sscc);

        /// <summary>
        /// A content entry with no packaging gives a trailing space, as in the Pallet16 + " "
        /// expected after the double scan.
        /// </summary>
        static string[] Content(JObject overpacking) => overpacking["content"].Select(c => (string)c["sscc"] + " " + c["packaging"]).ToArray();

        [Fact]
        public void A_new_overpacking_gets_its_packaging_and_a_sub_pallet_then_is_printed_validated_and_consulted()
        {
            using (var device = new Device())
            {
                Start(device, "Palettisation stock");
                // PackagingFactory caches packagings for the process, first name kept: an earlier test may have met PAL100 without its name.
                Assert.Contains("PAL100 | PAL100", device.Run("tap", "NewButtonStyle"));
                // Scanning the packaging code creates the overpacking with the next SSCC, New, and
                // shows it on PalletizationPage.
                string page = device.Run("type", "ScanEntry", "PAL100");
                Assert.Contains("(PalletizationPage)", page);
                Assert.Contains("Label: " + New, page);

                // Scanning a sub-pallet first lists the packagings. Only scanning FILM adds the
                // row, with ART001, lot L2402 and 2000 UN.
                Assert.Contains("FILM | FILM", device.Run("type", "ScanEntry", Pallet16));
                Assert.Contains("1 rows (SSCC | Emb. | Article | Lot | Quantité | Unité)\n   *1. " + Pallet16 + " | FILM | ART001 | L2402 | 2000 | UN",
                    device.Run("type", "ScanEntry", "FILM").Replace("\r", ""));

                // Printing and validating each end in a dialog that must be answered before the
                // next step. Accepting the validation returns to the submenu.
                Assert.Contains("Impression lancée", device.Run("tap", "PrintButtonStyle"));
                device.Terminal.Run("answer accept");
                Assert.Contains("Voulez-vous valider la palettisation ?", device.Run("tap", "ValidButtonStyle"));
                Assert.Contains("(SubMenuPage)", device.Terminal.Run("answer accept"));

                var overpacking = Overpacking(device, New);
                Assert.Equal("PAL100 validated", overpacking["packaging"] + " " + overpacking["state"]);
                Assert.Equal(new[] { Pallet16 + " FILM" }, Content(overpacking));
                // The print record links the XPRTSURCDT call to New and to transaction PALS, the
                // stock mode.
                Assert.Contains(device.Data()["prints"], p => (string)p["call"] == "XPRTSURCDT" && (string)p["XPALNUM"] == New && (string)p["XTRANSACRF"] == "PALS");

                device.Run("tap", "Button: Menu");
                device.Run("tap", "Consultation stock");
                device.Run("tap", "Consultation stock");
                // Stock consultation by the overpacking's SSCC lists the sub-pallet's single line
                // at B01, with Pallet16 in the last column.
                string stock = device.Run("type", "ScanEntry", New);
                Assert.Contains("1 rows", stock);
                Assert.Contains("ART001 | B01 | L2402 |  | A | 2000 | UN | " + Pallet16, stock);
            }
        }

        [Fact]
        public void An_open_overpacking_is_chosen_from_the_list_a_scanned_sub_pallet_in_it_comes_out_and_a_validated_one_reopens_on_request()
        {
            using (var device = new Device())
            {
                Start(device, "Palettisation stock");
                // Select lists the open overpackings with Open first. OK loads its two rows, the
                // two stock lines of Pallet23.
                Assert.Contains("*1. " + Open, device.Run("tap", "SelectButtonStyle"));
                Assert.Contains("2 rows", device.Run("tap", "OkButtonStyle"));

                // Scanning a sub-pallet that is already on the overpacking warns the user. Once
                // accepted, the sub-pallet is taken out: the grid drops to 0 rows and the stored
                // content becomes empty.
                Assert.Contains("Colis déjà sur la palette", device.Run("type", "ScanEntry", Pallet23));
                Assert.Contains("0 rows", device.Terminal.Run("answer accept"));
                Assert.Empty(Content(Overpacking(device, Open)));

                // Scanning it again with CAR4 puts it back with its two rows, and validating
                // closes Open.
                device.Run("type", "ScanEntry", Pallet23);
                Assert.Contains("2 rows", device.Run("type", "ScanEntry", "CAR4"));
                device.Run("tap", "ValidButtonStyle");
                device.Terminal.Run("answer accept");
                Assert.Equal("validated", (string)Overpacking(device, Open)["state"]);

                device.Run("tap", "Palettisation stock");
                // Scanning a validated overpacking warns Palette déjà validée. Accepting reopens
                // it with its content unchanged and its state back to open.
                Assert.Contains("Palette déjà validée", device.Run("type", "ScanEntry", Open));
                string page = device.Terminal.Run("answer accept");
                Assert.Contains("(PalletizationPage)", page);
                Assert.Contains(Pallet23 + " | CAR4 | ART002 | H100 | 48 | UN", page);
                Assert.Equal("open", (string)Overpacking(device, Open)["state"]);
                Assert.Equal(new[] { Pallet23 + " CAR4" }, Content(Overpacking(device, Open)));
            }
        }

        [Fact]
        public void Leaving_the_scan_page_validates_the_open_overpackings_on_request()
        {
            using (var device = new Device())
            {
                Start(device, "Palettisation stock");
                // Ending while an overpacking is open asks whether to validate it. Accepting
                // validates Open and returns to the submenu.
                Assert.Contains("Voulez-vous les valider ?", device.Run("tap", "EndButtonStyle"));
                Assert.Contains("(SubMenuPage)", device.Terminal.Run("answer accept"));
                Assert.Equal("validated", (string)Overpacking(device, Open)["state"]);
            }
        }

        [Fact]
        public void A_sub_pallet_of_another_overpacking_and_an_unknown_SSCC_are_refused_with_their_message()
        {
            using (var device = new Device())
            {
                Start(device, "Palettisation stock");
                device.Run("tap", "NewButtonStyle");
                // A new PAL80 overpacking gets Pallet23, which already belongs to Open. The save
                // fails with a generic error, and selecting row 1 a second time shows the reason.
                device.Run("type", "ScanEntry", "PAL80");
                device.Run("type", "ScanEntry", Pallet23);
                Assert.Contains("Erreur d'enregistrement de la palettisation", device.Run("type", "ScanEntry", "CAR4"));
                device.Terminal.Run("answer accept");
                device.Run("select", "EthDataGrid", "1");
                Assert.Contains("Alert: " + Pallet23 + " - " + Pallet23 + " est déjà dans la palette " + Open, device.Run("select", "EthDataGrid", "1"));
                device.Terminal.Run("answer accept");

                // An SSCC unknown on the site is refused. Neither overpacking has changed: New is
                // empty and Open still holds Pallet23 with CAR4.
                Assert.Contains("SSCC 123 inconnu sur le site FR011", device.Run("type", "ScanEntry", "123"));
                Assert.Empty(Content(Overpacking(device, New)));
                Assert.Equal(new[] { Pallet23 + " CAR4" }, Content(Overpacking(device, Open)));
            }
        }

        [Fact]
        public void Cancelling_an_overpacking_refuses_an_unknown_destination_then_puts_its_sub_pallets_in_the_location_scanned()
        {
            using (var device = new Device())
            {
                Start(device, "Déconditionnement");
                // Déconditionnement takes the overpacking's SSCC, then asks for a destination. ZZZ
                // is refused and A01 cancels the SSCC.
                Assert.Contains("Label: Destination", device.Run("type", "ScanEntry", Open));
                Assert.Contains("Destination ZZZ inconnue", device.Run("type", "ScanEntry", "ZZZ"));
                device.Terminal.Run("answer accept");
                Assert.Contains("SSCC annulé\nNuméro : " + Open, device.Run("type", "ScanEntry", "A01").Replace("\r", ""));
                Assert.Contains("(SubMenuPage)", device.Terminal.Run("answer accept"));

                // The cancelled overpacking is gone from the data, so it is checked with
                // DoesNotContain rather than Overpacking. Both stock lines of Pallet23 now sit at
                // A01.
                var data = device.Data();
                Assert.DoesNotContain(data["overpackings"], o => (string)o["sscc"] == Open);
                Assert.Equal(new[] { "A01", "A01" }, data["stock"].Where(s => (string)s["pallet"] == Pallet23).Select(s => (string)s["location"]));
            }
        }

        [Fact]
        public void A_prepared_document_is_locked_its_pallet_double_scanned_into_a_new_overpacking_then_validated_and_unlocked()
        {
            using (var device = new Device())
            {
                Start(device, "Palettisation BP/BL");
                // Scanning BL0201 opens its lines, 0 of 1 palletized, and records a lock on the
                // document for JDOE.
                string lines = device.Run("type", "ScanEntry", "BL0201");
                Assert.Contains("(PalletizationPreparationLinesPage)", lines);
                Assert.Contains("0 / 1", lines);
                Assert.Contains("ART001 | L2402 | 1 | PAL | " + Pallet16 + " | ", lines);
                Assert.Contains(device.Data()["locks"], l => (string)l["document"] == "BL0201" && (string)l["user"] == "JDOE");

                Assert.Contains("Livraison BL0201", device.Run("tap", "OkButtonStyle"));
                device.Run("tap", "NewButtonStyle");
                // This is a double scan. The first Pallet16 scan opens DoubleScanPage, and the
                // second must match it before the row is added with no packaging.
                Assert.Contains("(DoubleScanPage)", device.Run("type", "ScanEntry", Pallet16));
                Assert.Contains(Pallet16 + " |  | ART001 | L2402 | 2000 | UN", device.Run("type", "ScanEntry", Pallet16));
                device.Run("tap", "ValidButtonStyle");
                Assert.Contains("(PalletizationPreparationLinesPage)", device.Terminal.Run("answer accept"));
                // After End, New is validated for BL0201 with only Pallet16 in it, and the
                // document's lock is gone.
                Assert.Contains("(PalletizationScanPreparationPage)", device.Run("tap", "EndButtonStyle"));

                var overpacking = Overpacking(device, New);
                Assert.Equal("BL0201 validated", overpacking["document"] + " " + overpacking["state"]);
                Assert.Equal(new[] { Pallet16 + " " }, Content(overpacking));
                Assert.DoesNotContain(device.Data()["locks"], l => (string)l["document"] == "BL0201");
            }
        }

        [Fact]
        public void An_unknown_document_two_different_scans_and_a_pallet_outside_the_document_are_refused_with_their_message()
        {
            using (var device = new Device())
            {
                Start(device, "Palettisation BP/BL");
                // An unknown document is refused, and accepting stays on the document scan page.
                string unknown = device.Run("type", "ScanEntry", "BL9999");
                Assert.Contains("Document BL9999 inconnu", unknown);
                Assert.Contains("(PalletizationScanPreparationPage)", device.Terminal.Run("answer accept"));

                device.Run("type", "ScanEntry", "BL0201");
                device.Run("tap", "OkButtonStyle");
                device.Run("tap", "NewButtonStyle");
                device.Run("type", "ScanEntry", Pallet16);
                // Two different SSCCs in one double scan are refused before anything is saved.
                Assert.Contains("Les deux scans ne correspondent pas", device.Run("type", "ScanEntry", Pallet23));
                device.Terminal.Run("answer accept");

                // Pallet23 scanned twice matches, but it is not part of BL0201, so the save fails.
                // The second select of row 1 gives the reason, and New stays empty.
                device.Run("type", "ScanEntry", Pallet23);
                Assert.Contains("Erreur d'enregistrement de la palettisation", device.Run("type", "ScanEntry", Pallet23));
                device.Terminal.Run("answer accept");
                device.Run("select", "EthDataGrid", "1");
                Assert.Contains(Pallet23 + " n'appartient pas au document BL0201", device.Run("select", "EthDataGrid", "1"));
                Assert.Empty(Content(Overpacking(device, New)));
            }
        }
    }
}

// Stand-in of the ERP (X3) server for StockRF: the preparation handlers (menus 008 by scan / 009 by list, modes free, push
// and cancellation: preparation locations, sheets and their lines, sheet locks, stock to pick, validation, pallets in
// progress, the pallet choice of an option with a pallet-number format, cancellation of a prepared pallet), from data.json's
// key preparations ({ number, site, customer, customerName, postalCode, city, delivery, shipDate, deliveryDate, preparer,
// comment, footer, state 1 to prepare / 2 in progress / 3 prepared, pallet in progress, lines: [{ line, order, item, unit,
// quantity and prepared (in unit), location, lot, stock ids }] }) and the open overpackings (Handlers.Palletization.cs).
// Prepared stock lines carry the sheet, its line and the location they came from (from).
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace X3Server
{
    public static partial class Program
    {
        static readonly string[][] SheetColumns = { new[] { "Bon", "90", "XPRHNUM" }, new[] { "Client", "100", "XBPCNAM" }, new[] { "Ville", "80", "XCTY" }, new[] { "Expédition", "70", "XSHIDAT" } };
        static readonly string[][] LineColumns = { new[] { "Ligne", "30", "XPRELIN" }, new[] { "Article", "100", "XITMREF" }, new[] { "Emplacement", "80", "XEMPDET" }, new[] { "Lot", "80", "XLOTDET" },
            new[] { "A préparer", "60", "XQTYLIGT" }, new[] { "Préparé", "60", "XQTYLIGP" }, new[] { "Unité", "40", "XPCU" } };

        static JObject PrepSheet(JToken number, JToken site) =>
            Data["preparations"].Cast<JObject>().FirstOrDefault(p => (string)p["number"] == (string)number && (string)p["site"] == (string)site);

        static decimal ToPrepare(JToken line) => Dec(line["quantity"]) - Dec(line["prepared"]);

        static IEnumerable<JObject> PreparedStock(string site, string pallet) =>
            Data["stock"].Cast<JObject>().Where(s => (string)s["site"] == site && pallet != "" && (string)s["pallet"] == pallet && s["sheet"] != null);

        // Grid rows: XCOLONNEn = the row's field of column n, XLIBELLES/XLARGEURS of column i on row i (blank rows added).
        static IEnumerable<JObject> PrepGrid(string[][] columns, List<JObject> rows, JObject blank)
        {
            int filled = rows.Count;
            while (rows.Count < columns.Length) rows.Add(new JObject(blank));
            for (int i = 0; i < rows.Count; i++)
            {
                rows[i]["XLIBELLES"] = i < columns.Length ? columns[i][0] : "";
                rows[i]["XLARGEURS"] = i < columns.Length ? columns[i][1] : "0";
                for (int n = 1; n <= 10; n++) rows[i]["XCOLONNE" + n] = i < filled && n <= columns.Length ? rows[i][columns[n - 1][2]] : "";
            }
            return rows;
        }

        static JObject SheetFields(JObject p) => new JObject
        {
            ["XPRHNUM"] = p["number"], ["XBPCORD"] = p["customer"], ["XBPCNAM"] = p["customerName"], ["XPOSCOD"] = p["postalCode"], ["XCTY"] = p["city"], ["XPRECOD"] = "",
            ["XPREUSR"] = p["preparer"], ["XDESUSR"] = p["preparer"], ["XPRHTXTET"] = p["comment"], ["XPRHTXTEP"] = p["footer"], ["XSDHNUM"] = p["delivery"],
            ["XSHIDAT"] = p["shipDate"], ["XDLVDAT"] = p["deliveryDate"]
        };

        [In("XUSER,XSITE")]
        static JObject XSLISTEMP(JObject e1, JArray e2) =>
            Ok(null, Data["locations"].Where(l => (string)l["site"] == (string)e1["XSITE"] && (string)l["type"] == "PRE").Select(l => new { XLOC = (string)l["code"] }));

        // The sheets of the site left to prepare, of the user (XFILUSR) or of nobody.
        [In("XUSER,XSITE,XROLE,XOPTION,XFILUSR,XBTN1T")]
        static JObject XSDEBFCTP(JObject e1, JArray e2)
        {
            string user = (string)e1["XFILUSR"] ?? "";
            var rows = Data["preparations"].Cast<JObject>().Where(p => (string)p["site"] == (string)e1["XSITE"] && (string)p["state"] != "3"
                && (user == "" || (string)p["preparer"] == "" || (string)p["preparer"] == user)).Select(SheetFields).ToList();
            return Ok(new { XTF = (string)e1["XOPTION"], XPARAMENT = "0", XPPFOR = "" }, PrepGrid(SheetColumns, rows, new JObject { ["XPRHNUM"] = "" }));
        }

        [In("XUSER,XSITE,XROLE,XOPTION,XPRHNUM")]
        static JObject XSCTLBPRE(JObject e1, JArray e2)
        {
            var p = PrepSheet(e1["XPRHNUM"], e1["XSITE"]);
            if (p == null) return Refuse("Bon de préparation " + e1["XPRHNUM"] + " inconnu");
            if ((string)p["state"] == "3") return Refuse("Bon de préparation " + p["number"] + " déjà préparé");
            var fields = SheetFields(p);
            fields["XCOMMEN"] = p["comment"];
            fields["XCOMMENP"] = p["footer"];
            fields["XPRPSSCC"] = p["pallet"];
            return Ok(fields);
        }

        // The lines left to prepare; a prepared sheet is refused (the app then goes back to the list). The SSCC settings
        // (XIMPDEBFIN, XTFDEBRPT, XTFRPTSSC, XTFFCTSSC: pallet-number format, which offers the pallet choice) are the
        // option's, as in XTRANSACRF's header; XTF128 is the option's parameter.
        [In("XSITE,XPRHNUM,XROLE,XOPTION")]
        static JObject XSLIGBPRE(JObject e1, JArray e2)
        {
            var p = PrepSheet(e1["XPRHNUM"], e1["XSITE"]);
            if (p == null || (string)p["state"] == "3") return Refuse("Bon de préparation " + e1["XPRHNUM"] + " préparé");
            var rows = p["lines"].Where(l => ToPrepare(l) > 0).Select(l =>
            {
                var stock = Data["stock"].FirstOrDefault(s => l["stock"].Any(id => (string)id == (string)s["id"]));
                decimal coef = Coef((string)l["item"], (string)l["unit"]);
                return new JObject
                {
                    ["XPRELIN"] = l["line"], ["XSTOCOU"] = (string)stock?["id"] ?? "0", ["XPCUSTUCOE"] = Num(coef), ["XNUMLIN"] = l["line"], ["XTYPLIG"] = stock == null ? "1" : "2",
                    ["XPCU"] = l["unit"], ["XITMREF"] = l["item"], ["XITMDES"] = Item((string)l["item"])?["label"], ["XQTYLIGP"] = l["prepared"], ["XQTYLIGT"] = l["quantity"],
                    ["XQTYSTU"] = Num(ToPrepare(l) * coef), ["XQTYPCU"] = Num(ToPrepare(l)), ["XSLO"] = (string)stock?["sublot"] ?? "", ["XLOTDET"] = l["lot"], ["XPALNUM"] = (string)stock?["pallet"] ?? "",
                    ["XEMPDET"] = l["location"], ["XEMPGLO"] = l["location"], ["XSERNUM"] = "", ["XSOHNUM"] = l["order"]
                };
            }).ToList();
            var o = OptionParams(e1);
            var h = Header(e1);
            return Ok(new { XLIGPRE = p["lines"].Count(l => ToPrepare(l) <= 0).ToString(), XLIGTOT = p["lines"].Count().ToString(), XTF = (string)e1["XOPTION"], XPARAMDET = "1",
                XTF128 = (string)o?["XTF128"] ?? "1", XIMPDEBFIN = (string)h["XIMPDEBFIN"], XTFDEBRPT = (string)h["XTFDEBRPT"], XTFRPTSSC = (string)h["XTFRPTSSC"],
                XTFFCTSSC = (string)h["XTFFCTSSC"], XTFBTNDEBFIN = "1" },
                PrepGrid(LineColumns, rows, new JObject { ["XPRELIN"] = "0" }));
        }

        // Lock (XSBQBPRE, refused while another user holds the sheet) and unlock (XSDBQBPRE) of a sheet, kept in "locks".
        [In("XUSER,XSITE,XPRHNUM")]
        static JObject XSBQBPRE(JObject e1, JArray e2) => XGESLOCK(new JObject { ["XUSER"] = e1["XUSER"], ["XVCRNUM"] = e1["XPRHNUM"], ["XABREV"] = "Préparation", ["XSNS"] = "2" }, e2);

        [In("XUSER,XSITE,XPRHNUM")]
        static JObject XSDBQBPRE(JObject e1, JArray e2) => XGESLOCK(new JObject { ["XUSER"] = e1["XUSER"], ["XVCRNUM"] = e1["XPRHNUM"], ["XABREV"] = "Préparation", ["XSNS"] = "1" }, e2);

        // Stock to pick (XCONTEX 0) for the first line left whose item or location is the scan or whose stock is on the
        // scanned pallet: its allocated stock (or the item's stock of the site), up to the quantity left, proposed to the
        // preparation location. XCONTEX 1 (cancellation): the stock prepared on the scanned pallet, proposed back where it came from.
        static JObject XTRANSACRF_2(JObject e1)
        {
            var p = PrepSheet(e1["XPRHNUM"], e1["XSITE"]);
            string scan = ScanKey(e1), site = (string)e1["XSITE"];
            if (p == null || scan == null) return Refuse("Scan " + e1["XSCAN"] + " incorrect");
            var header = Header(e1);
            header["XLIB1"] = p["number"];
            var rows = new List<JObject>();
            if ((string)e1["XCONTEX"] == "1")
            {
                rows = PreparedStock(site, scan).Select(s => { var r = StockRow(s); r["XLOCPRO"] = s["from"]; return r; }).ToList();
                if (rows.Count == 0) return Refuse("Palette " + scan + " non préparée");
                header["XLIB2"] = scan;
                return Transaction(header, rows);
            }
            foreach (var l in p["lines"].Where(l => ToPrepare(l) > 0))
            {
                var stock = (l["stock"].Any() ? Data["stock"].Where(s => l["stock"].Any(id => (string)id == (string)s["id"])) : StockLines(site, (string)l["item"]))
                    .Cast<JObject>().Where(s => (string)s["site"] == site && s["sheet"] == null && Dec(s["quantity"]) > 0).ToList();
                if ((string)l["item"] != scan && (string)l["location"] != scan) stock = stock.Where(s => (string)s["pallet"] == scan).ToList();
                if (stock.Count == 0) continue;
                decimal left = ToPrepare(l) * Coef((string)l["item"], (string)l["unit"]);
                foreach (var s in stock.TakeWhile(s => left > 0))
                {
                    decimal take = System.Math.Min(left, Dec(s["quantity"]));
                    left -= take;
                    var r = StockRow(s);
                    r["XQTYUS"] = Num(take);
                    r["XQTYUC"] = Num(take / Dec(r["XCOEFF"]));
                    rows.Add(r);
                }
                header["XTFNBCPT"] = header["XPRHLIN"] = l["line"];
                header["XLIB2"] = l["item"] + " " + l["location"];
                return Transaction(header, rows);
            }
            return Refuse("Aucune ligne à préparer pour " + scan + " sur le bon " + p["number"]);
        }

        static JObject XTRANSACRF_3(JObject e1) => XTRANSACRF_2(e1);

        // Moves each E2 stock line (XQTYENT in XPCUDES) to XEMPDEST on pallet XSSCCDEST and adds it to the line's prepared
        // quantity. With a chosen pallet XPALNUM (overpacking, recorded open for the sheet if new), XSSCCDEST goes onto it,
        // or the stock itself without XSSCCDEST. Refused (code 1) when a quantity exceeds the stock; code 99 tells that the
        // sheet is now prepared.
        [In("XUSER,XSITE,XZONE,XPRHNUM,XPRELIN,XEMPDEST,XSSCCDEST,XCONTEX,XIMPRIME,XTRANSACRF,XPALNUM", "XSTOCOU,XQTYENT,XPCU,XPCUDES")]
        static JObject XSVALPREP(JObject e1, JArray e2)
        {
            var p = PrepSheet(e1["XPRHNUM"], e1["XSITE"]);
            var line = p?["lines"].FirstOrDefault(l => (string)l["line"] == (string)e1["XPRELIN"]);
            if (line == null) return Refuse("Ligne " + e1["XPRELIN"] + " du bon " + e1["XPRHNUM"] + " inconnue");
            var moves = e2.Select(r => new { s = Data["stock"].Cast<JObject>().FirstOrDefault(s => (string)s["id"] == (string)r["XSTOCOU"]), r }).ToList();
            foreach (var m in moves)
                if (m.s == null || EnteredQty(m.r) * Coef((string)m.s["item"], (string)m.r["XPCUDES"]) > Dec(m.s["quantity"])) return Refuse("Quantité insuffisante en stock " + m.r["XSTOCOU"]);
            foreach (var m in moves)
            {
                decimal qty = EnteredQty(m.r) * Coef((string)m.s["item"], (string)m.r["XPCUDES"]);
                var moved = m.s;
                if (qty < Dec(m.s["quantity"]))
                {
                    m.s["quantity"] = Num(Dec(m.s["quantity"]) - qty);
                    moved = (JObject)m.s.DeepClone();
                    moved["id"] = (Data["stock"].Max(s => (int)s["id"]) + 1).ToString();
                    moved["quantity"] = Num(qty);
                    ((JArray)Data["stock"]).Add(moved);
                }
                moved["from"] = moved["location"];
                moved["location"] = e1["XEMPDEST"];
                moved["pallet"] = string.IsNullOrEmpty((string)e1["XSSCCDEST"]) ? (string)e1["XPALNUM"] ?? "" : e1["XSSCCDEST"];
                moved["sheet"] = p["number"];
                moved["line"] = line["line"];
                line["prepared"] = Num(Dec(line["prepared"]) + qty / Coef((string)line["item"], (string)line["unit"]));
            }
            string chosen = (string)e1["XPALNUM"] ?? "", sscc = (string)e1["XSSCCDEST"] ?? "";
            if (chosen != "")
            {
                var overpacking = Overpacking(chosen);
                if (overpacking == null)
                    ((JArray)Data["overpackings"]).Add(overpacking = new JObject { ["sscc"] = chosen, ["site"] = e1["XSITE"], ["packaging"] = "", ["state"] = "open", ["document"] = p["number"], ["content"] = new JArray() });
                if (sscc != "" && sscc != chosen && !overpacking["content"].Any(c => (string)c["sscc"] == sscc))
                    ((JArray)overpacking["content"]).Add(new JObject { ["sscc"] = sscc, ["packaging"] = "" });
            }
            p["state"] = p["lines"].All(l => ToPrepare(l) <= 0) ? "3" : "2";
            return (string)p["state"] == "3" ? new JObject { ["S1"] = new JObject { ["XCODRET"] = "99", ["XMESRET"] = "Bon de préparation " + p["number"] + " entièrement préparé" } } : Ok();
        }

        static decimal EnteredQty(JToken row) => Dec(((string)row["XQTYENT"] ?? "0").Replace(',', '.'));

        // Gives the line another stock line of its item on the site that holds what is left to prepare.
        [In("XUSER,XSITE,XPRHNUM,XPRELIN,XSTOCOU,XQTYPAR,XPCU")]
        static JObject XSALLNTRV(JObject e1, JArray e2)
        {
            var line = PrepSheet(e1["XPRHNUM"], e1["XSITE"])?["lines"].FirstOrDefault(l => (string)l["line"] == (string)e1["XPRELIN"]);
            if (line == null) return Refuse("Ligne " + e1["XPRELIN"] + " du bon " + e1["XPRHNUM"] + " inconnue");
            var other = StockLines((string)e1["XSITE"], (string)line["item"]).FirstOrDefault(s => (string)s["id"] != (string)e1["XSTOCOU"] && s["sheet"] == null
                && Dec(s["quantity"]) - Dec(s["allocated"]) >= ToPrepare(line) * Coef((string)line["item"], (string)line["unit"]));
            if (other == null) return Refuse("Aucun autre stock de " + line["item"] + " à allouer");
            line["stock"] = new JArray(other["id"]);
            line["location"] = other["location"];
            line["lot"] = other["lot"];
            return Ok();
        }

        [In("XUSER,XSITE,XPRHNUM")]
        static JObject XX1HPRPENC(JObject e1, JArray e2) => Ok(new { XPALNUM = (string)PrepSheet(e1["XPRHNUM"], e1["XSITE"])?["pallet"] ?? "" });

        [In("XUSER,XSITE,XPRHNUM,XPALNUM")]
        static JObject XX1HPRPSTR(JObject e1, JArray e2)
        {
            var p = PrepSheet(e1["XPRHNUM"], e1["XSITE"]);
            if (p != null) p["pallet"] = e1["XPALNUM"] ?? "";
            return Ok();
        }

        [In("XUSER,XSITE,XPRHNUM,XPALNUM")]
        static JObject XX1HPRPEND(JObject e1, JArray e2)
        {
            var p = PrepSheet(e1["XPRHNUM"], e1["XSITE"]);
            if (p != null) p["pallet"] = "";
            return Ok();
        }

        // The pallets already prepared for the sheet.
        [In("XUSER,XSITE,XPRHNUM")]
        static JObject XSPREPRIS(JObject e1, JArray e2) =>
            Ok(null, Data["stock"].Where(s => (string)s["sheet"] == (string)e1["XPRHNUM"] && (string)s["pallet"] != "").Select(s => (string)s["pallet"]).Distinct().Select(x => new { XSSCC = x }));

        [In("XUSER,XFCY,XPALNUM,XPRHNUM,XTF128")]
        static JObject XDEJAPREP(JObject e1, JArray e2) => Ok(new { XPREP = PreparedStock((string)e1["XFCY"], (string)e1["XPALNUM"] ?? "").Any() ? "2" : "1" });

        // The sheets prepared on the scanned pallet.
        [In("XUSER,XFCY,XROLE,XOPTION,XPALNUM")]
        static JObject XCTRPALPRE(JObject e1, JArray e2)
        {
            var stock = PreparedStock((string)e1["XFCY"], (string)e1["XPALNUM"] ?? "").ToList();
            if (stock.Count == 0) return Refuse("Palette " + e1["XPALNUM"] + " non préparée");
            var sheets = stock.Select(s => (string)s["sheet"]).Distinct().ToList();
            var p = PrepSheet(sheets[0], e1["XFCY"]);
            return Ok(new { XNBLIGS = sheets.Count.ToString(), XSHIDAT = (string)p["shipDate"], XBPCORD = (string)p["customer"], XBPCNAM = (string)p["customerName"],
                XPOSCOD = (string)p["postalCode"], XCTY = (string)p["city"], XLOCPRO = (string)stock[0]["from"] }, sheets.Select(s => new { XLISPRH = s }));
        }

        // Cancels a prepared pallet: its stock goes to XEMPDES (or back where it came from) without the pallet, and leaves the
        // sheet's prepared quantities; the sheet no longer has it in progress, nor an overpacking in its content.
        [In("XUSER,XFCY,XPALNUM,XEMPDES,XTF128")]
        static JObject XANUPALPRE(JObject e1, JArray e2)
        {
            var stock = PreparedStock((string)e1["XFCY"], (string)e1["XPALNUM"] ?? "").ToList();
            if (stock.Count == 0) return Refuse("Palette " + e1["XPALNUM"] + " non préparée");
            foreach (var s in stock)
            {
                var p = PrepSheet(s["sheet"], e1["XFCY"]);
                var line = p["lines"].First(l => (string)l["line"] == (string)s["line"]);
                line["prepared"] = Num(Dec(line["prepared"]) - Dec(s["quantity"]) / Coef((string)line["item"], (string)line["unit"]));
                p["state"] = p["lines"].Any(l => Dec(l["prepared"]) > 0) ? "2" : "1";
                s["location"] = string.IsNullOrEmpty((string)e1["XEMPDES"]) ? s["from"] : e1["XEMPDES"];
                s["pallet"] = "";
                s.Remove("sheet"); s.Remove("line"); s.Remove("from");
                if ((string)p["pallet"] == (string)e1["XPALNUM"]) p["pallet"] = "";
            }
            foreach (var c in Data["overpackings"].SelectMany(o => o["content"]).Where(c => (string)c["sscc"] == (string)e1["XPALNUM"]).ToList()) c.Remove();
            return Ok();
        }

        // The open overpackings in progress for the sheet line's context: recorded for the sheet, its delivery or the
        // line's order, or holding stock prepared for a sheet of the customer; one row per sub-pallet (one without XPP2
        // for an overpacking that holds none).
        [In("XTRANSAC,XPREPA,XPRHNUM,XSDHNUM,XBPC,XSOHNUM,XFOR")]
        static JObject XSSCCSCRIT(JObject e1, JArray e2)
        {
            var documents = new[] { (string)e1["XPRHNUM"], (string)e1["XSDHNUM"], (string)e1["XSOHNUM"] }.Where(d => !string.IsNullOrEmpty(d)).ToList();
            var customerPallets = Data["stock"].Where(s => s["sheet"] != null && Data["preparations"].Any(p => (string)p["number"] == (string)s["sheet"]
                && (string)p["customer"] == (string)e1["XBPC"])).Select(s => (string)s["pallet"]).Where(x => x != "").ToList();
            var rows = Data["overpackings"].Where(o => (string)o["state"] == "open" && (documents.Contains((string)o["document"])
                    || customerPallets.Contains((string)o["sscc"]) || o["content"].Any(c => customerPallets.Contains((string)c["sscc"]))))
                .SelectMany(o => (o["content"].Any() ? o["content"] : new JArray(new JObject { ["sscc"] = "", ["packaging"] = "" }))
                    .Select(c => new { XPP1 = (string)o["sscc"], XPACK = (string)o["packaging"], XPP2 = (string)c["sscc"], XPACKLIN = (string)c["packaging"] }));
            return Ok(null, rows);
        }

        // Whether the SSCC scanned as a new pallet is already used: a pallet of the stock or an overpacking.
        [In("XPP1")]
        static JObject XSSCCTLSTK(JObject e1, JArray e2)
        {
            string sscc = (string)e1["XPP1"] ?? "";
            return Ok(new { XERR = sscc != "" && (Data["stock"].Any(s => (string)s["pallet"] == sscc) || Overpacking(sscc) != null) ? "2" : "1" });
        }
    }
}

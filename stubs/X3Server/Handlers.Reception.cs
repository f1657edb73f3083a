// Stand-in of the ERP (X3) server for StockRF: the handlers of the expected receptions (by list 016, by scan 017),
// from data.json's key receptions (header, expected lines, received stock lines); concluding one puts its received
// stock in "stock" at the stock lines' location.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace X3Server
{
    public static partial class Program
    {
        // Grid layouts: [title, width, field shown]; the reception lines' two first entries are the Label1/Label2 captions.
        static readonly string[][] ReceptionColumns = { new[] { "Réception", "90", "XARNUM" }, new[] { "Fournisseur", "120", "XBPSNAM" }, new[] { "Emplacement", "70", "XLOCRCP" }, new[] { "Lignes", "40", "XNBL" }, new[] { "Traitées", "40", "XNBLTRT" } };
        static readonly string[][] ReceptionLineColumns = { new[] { "Fournisseur", "0" }, new[] { "Transporteur", "0" }, new[] { "Ligne", "30", "XARLIN" }, new[] { "Article", "80", "XITMREF" },
            new[] { "Prévu", "50", "XQTYPCU" }, new[] { "Reçu", "50", "XQTYPCUTRT" }, new[] { "Unité", "40", "XPCU" }, new[] { "T", "20", "XTRT" } };
        static readonly string[][] ReceptionStockColumns = { new[] { "Ligne", "30", "XARLIN" }, new[] { "Article", "80", "XITMREF" }, new[] { "Lot", "60", "XLOT" }, new[] { "Quantité", "50", "XQTYPCU" },
            new[] { "Unité", "40", "XPCU" }, new[] { "Statut", "40", "XSTA" }, new[] { "SSCC", "150", "XPALNUM" }, new[] { "Emplacement", "70", "XLOC" } };

        [In("XUSER,XSITE")]
        static JObject XX1HTLLOCR(JObject e1, JArray e2) =>
            Ok(null, Data["locations"].Where(l => (string)l["site"] == (string)e1["XSITE"] && (string)l["type"] == "REC").Select(l => new { XLOC = (string)l["code"] }));

        // The receptions of the site not yet received by X3 (status 3); XBTN1T "1" keeps those of XFILUSR.
        [In("XUSER,XSITE,XROLE,XOPTION,XFILUSR,XBTN1T")]
        static JObject XX1HTLARH(JObject e1, JArray e2)
        {
            var list = Data["receptions"].Cast<JObject>().Where(r => (string)r["site"] == (string)e1["XSITE"] && (string)r["status"] != "3"
                && ((string)e1["XBTN1T"] != "1" || (string)r["user"] == (string)e1["XFILUSR"]));
            return Ok(new { XTF = (string)e1["XOPTION"], XPARAMENT = "0", XPPFOR = "" }, RecGrid(list.Select(ReceptionHeader), "XARNUM", "", ReceptionColumns));
        }

        [In("XUSER,XSITE,XROLE,XOPTION,XNUM")]
        static JObject XX1HTCTLAR(JObject e1, JArray e2)
        {
            var r = Reception(e1, "XNUM");
            if (r == null || (string)r["status"] == "3") return Refuse("Réception " + e1["XNUM"] + " inconnue ou déjà réceptionnée");
            return Ok(ReceptionHeader(r));
        }

        [In("XUSER,XSITE,XROLE,XOPTION,XARNUM")]
        static JObject XX1HTLIGAR(JObject e1, JArray e2)
        {
            var r = Reception(e1, "XARNUM");
            if (r == null) return Refuse("Réception " + e1["XARNUM"] + " inconnue");
            var rows = r["lines"].Select(l => new JObject
            {
                ["XARLIN"] = l["line"], ["XORITYP"] = l["originType"], ["XORINUM"] = l["originNumber"], ["XORILIN"] = l["originLine"], ["XORISEQ"] = "0",
                ["XITMREF"] = l["item"], ["XQTYPUU"] = l["quantity"], ["XQTYPCU"] = l["quantity"], ["XQTYSTU"] = Num(Dec(l["quantity"]) * RecCoef((string)l["item"], (string)l["unit"])),
                ["XQTYPCUTRT"] = Num(RecReceived(r, l) / RecCoef((string)l["item"], (string)l["unit"])), ["XPUU"] = l["unit"], ["XPCU"] = l["unit"],
                ["XARLFLG"] = RecProcessed(r, l) ? "2" : "1", ["XBPSFLGGS1"] = r["gs1"], ["XTRT"] = "LINE_TRT"
            }).ToList();
            return Ok(new { XLIGRCP = rows.Count(l => (string)l["XARLFLG"] == "2").ToString(), XLIGTOT = rows.Count.ToString(), XTF = (string)e1["XOPTION"], XPARAMDET = "1",
                XTF128 = (string)OptionParams(e1)?["XTF128"] ?? "1", XLIB1 = r["supplier"] + " " + r["supplierName"], XLIB2 = (string)r["carrierName"] }, RecGrid(rows, "XARLIN", "0", ReceptionLineColumns));
        }

        // The stock lines of the reception (of line XCRITARLIN when not 0), narrowed by each scan in turn (item, lot,
        // SSCC or serial); a scan matching none is skipped, and XCRITERR tells when it is the last one.
        [In("XUSER,XSITE,XROLE,XOPTION,XCRITARNUM,XCRITARLIN", "XCRITSCANS")]
        static JObject XX1HTSTOAR(JObject e1, JArray e2)
        {
            var r = Reception(e1, "XCRITARNUM");
            if (r == null) return Refuse("Réception " + e1["XCRITARNUM"] + " inconnue");
            var stock = r["stock"].Where(s => (string)e1["XCRITARLIN"] == "0" || (string)s["line"] == (string)e1["XCRITARLIN"]).ToList();
            bool rejected = false;
            foreach (string scan in e2.Select(s => (string)s["XCRITSCANS"]))
            {
                var kept = stock.Where(s => new[] { ReceptionLine(r, s)["item"], s["lot"], s["pallet"], s["serial"] }.Any(v => (string)v == scan)).ToList();
                rejected = kept.Count == 0;
                if (!rejected) stock = kept;
            }
            var rows = stock.Select(s =>
            {
                var l = ReceptionLine(r, s);
                var item = Item((string)l["item"]);
                return new JObject
                {
                    ["XARSTK"] = s["seq"], ["XPALNUM"] = s["pallet"], ["XPALNUMORI"] = s["palletOrigin"], ["XLOC"] = s["location"], ["XSTA"] = s["status"],
                    ["XQTYSTU"] = Num(Dec(s["quantity"]) * Dec(s["coef"])), ["XQTYPCU"] = s["quantity"], ["XQTYALL"] = "0", ["XPCUSTUCOE"] = s["coef"], ["XSTU"] = item["stockUnit"], ["XPCU"] = s["unit"],
                    ["XFLGSSCC"] = item["flags"]["XGESPAL"], ["XITMREF"] = item["code"], ["XITMDES"] = item["label"], ["XSHLDAT"] = s["expiry"], ["XLOT"] = s["lot"], ["XSLO"] = s["sublot"],
                    ["XBPSLOT"] = s["supplierLot"], ["XSERNUM"] = s["serial"], ["XCTRNUM"] = s["container"], ["XARLIN"] = l["line"], ["XORITYP"] = l["originType"], ["XORINUM"] = l["originNumber"],
                    ["XORILIN"] = l["originLine"], ["XORISEQ"] = "0", ["XBPSFLGGS1"] = r["gs1"]
                };
            });
            return Ok(new { XTF = (string)e1["XOPTION"], XCRITERR = rejected ? "2" : "1" }, RecGrid(rows, "XARSTK", "0", ReceptionStockColumns));
        }

        // Creates (XISNEWLIN "1") or updates a stock line; over the expected quantity it is refused when the option blocks it (XTFMVTQTYSUP 1).
        [In("XUSER,XSITE,XROLE,XOPTION,XISNEWLIN,XARNUM,XARLIN,XARSTK,XLOC,XLOT,XSLO,XSTA,XSHLDAT,XPALNUM,XCTRNUM,XSERNUM,XQTYPCU,XPCU,XPCUSTUCOE")]
        static JObject XX1HTSTOSV(JObject e1, JArray e2)
        {
            var r = Reception(e1, "XARNUM");
            var l = r?["lines"].FirstOrDefault(x => (string)x["line"] == (string)e1["XARLIN"]);
            if (l == null) return Refuse("Ligne de réception " + e1["XARNUM"] + " " + e1["XARLIN"] + " inconnue");
            var stock = (JArray)r["stock"];
            var s = (string)e1["XISNEWLIN"] == "1" ? null : stock.FirstOrDefault(x => (string)x["line"] == (string)l["line"] && (string)x["seq"] == (string)e1["XARSTK"]);
            decimal others = RecReceived(r, l) - (s == null ? 0 : Dec(s["quantity"]) * Dec(s["coef"]));
            if ((string)OptionParams(e1)?["XTFMVTQTYSUP"] == "1" && others + Dec(e1["XQTYPCU"]) * Dec(e1["XPCUSTUCOE"]) > Dec(l["quantity"]) * RecCoef((string)l["item"], (string)l["unit"]))
                return Refuse("Quantité reçue supérieure à la quantité attendue");
            if (s == null) stock.Add(s = new JObject { ["line"] = l["line"], ["seq"] = (stock.Select(x => (int)x["seq"]).DefaultIfEmpty().Max() + 1).ToString(), ["supplierLot"] = "", ["palletOrigin"] = "" });
            foreach (var (field, key) in new[] { ("XLOC", "location"), ("XLOT", "lot"), ("XSLO", "sublot"), ("XSTA", "status"), ("XSHLDAT", "expiry"), ("XPALNUM", "pallet"), ("XCTRNUM", "container"),
                ("XSERNUM", "serial"), ("XQTYPCU", "quantity"), ("XPCU", "unit"), ("XPCUSTUCOE", "coef") })
                s[key] = (string)e1[field] ?? "";
            s["quantity"] = Num(Dec(s["quantity"]));
            s["coef"] = Num(Dec(s["coef"]));
            return Ok();
        }

        // Deletes the given stock lines; XFLGTRT "2" when there were none, else the key of the last one deleted.
        [In("XUSER,XSITE,XROLE,XOPTION", "XARNUM,XARLIN,XARSTK")]
        static JObject XX1HTSTOEA(JObject e1, JArray e2)
        {
            foreach (var key in e2)
                Reception(new JObject { ["XSITE"] = e1["XSITE"], ["XARNUM"] = key["XARNUM"] }, "XARNUM")?["stock"].FirstOrDefault(s => (string)s["line"] == (string)key["XARLIN"] && (string)s["seq"] == (string)key["XARSTK"])?.Remove();
            var last = e2.LastOrDefault();
            return last == null ? Ok(new { XFLGTRT = "2" }) : Ok(new { XFLGTRT = "1", XARNUM = (string)last["XARNUM"], XARLIN = (string)last["XARLIN"], XARSTK = (string)last["XARSTK"] });
        }

        [In("XUSER,XSITE,XROLE,XOPTION,XARNUM,XLOCRCP")]
        static JObject XX1HTARHM(JObject e1, JArray e2)
        {
            var r = Reception(e1, "XARNUM");
            if (r == null) return Refuse("Réception " + e1["XARNUM"] + " inconnue");
            r["receivingLocation"] = e1["XLOCRCP"];
            return Ok();
        }

        // Concludes the reception: its received stock lines become stock of the site and it is received by X3 (status 3).
        [In("XUSER,XSITE,XTF,XARNUM")]
        static JObject XX1HTARHC(JObject e1, JArray e2)
        {
            var r = Reception(e1, "XARNUM");
            if (r == null) return Refuse("Réception " + e1["XARNUM"] + " inconnue");
            var data = (JArray)Data["stock"];
            foreach (var s in r["stock"].Where(s => Dec(s["quantity"]) > 0))
                data.Add(new JObject
                {
                    ["id"] = (data.Select(x => (int)x["id"]).DefaultIfEmpty().Max() + 1).ToString(), ["site"] = r["site"], ["item"] = ReceptionLine(r, s)["item"], ["location"] = s["location"],
                    ["lot"] = s["lot"], ["sublot"] = s["sublot"], ["status"] = s["status"], ["quantity"] = Num(Dec(s["quantity"]) * Dec(s["coef"])), ["allocated"] = "0",
                    ["packUnit"] = s["unit"], ["pallet"] = s["pallet"], ["expiry"] = s["expiry"], ["serial"] = s["serial"]
                });
            r["status"] = "3";
            return Ok();
        }

        // The application identifiers of a GS1 code written "(AI)value(AI)value...": SSCC, GTIN, batch, dates, serial.
        [In("XUSER,XSITE,XTF,XARNUM,XSCAN")]
        static JObject XX1HTBGS1(JObject e1, JArray e2)
        {
            var types = new Dictionary<string, string> { ["00"] = "2", ["01"] = "5", ["10"] = "3", ["15"] = "8", ["17"] = "9", ["21"] = "12", ["240"] = "6" };
            var ais = Regex.Matches((string)e1["XSCAN"] ?? "", @"\((\d{2,4})\)([^(]+)").Cast<Match>().ToList();
            if (ais.Count == 0 || ais.Any(m => !types.ContainsKey(m.Groups[1].Value))) return Refuse("Code GS1 invalide : " + e1["XSCAN"]);
            return Ok(null, ais.Select(m => new { XTYP = types[m.Groups[1].Value], XVAL = m.Groups[2].Value, XZON = m.Groups[1].Value }));
        }

        static JObject Reception(JObject e1, string field) =>
            Data["receptions"].Cast<JObject>().FirstOrDefault(r => (string)r["number"] == (string)e1[field] && (string)r["site"] == (string)e1["XSITE"]);

        static JToken ReceptionLine(JToken r, JToken s) => r["lines"].First(l => (string)l["line"] == (string)s["line"]);

        static decimal RecCoef(string item, string unit) => Dec(Item(item)["packUnits"].FirstOrDefault(u => (string)u["unit"] == unit)?["coef"] ?? "1");

        // Quantity received on an expected line, in stock units.
        static decimal RecReceived(JToken r, JToken l) => r["stock"].Where(s => (string)s["line"] == (string)l["line"]).Sum(s => Dec(s["quantity"]) * Dec(s["coef"]));

        static bool RecProcessed(JToken r, JToken l) => RecReceived(r, l) >= Dec(l["quantity"]) * RecCoef((string)l["item"], (string)l["unit"]);

        static JObject ReceptionHeader(JObject r) => new JObject
        {
            ["XARNUM"] = r["number"], ["XSTA"] = r["status"], ["XPRHUSR"] = r["user"], ["XPRHFCY"] = r["site"], ["XPRHFCYNAM"] = Site((string)r["site"])["name"],
            ["XBPTNUM"] = r["carrier"], ["XBPTNAM"] = r["carrierName"], ["XBPSNUM"] = r["supplier"], ["XBPSNAM"] = r["supplierName"], ["XLOCRCP"] = r["receivingLocation"],
            ["XNBL"] = r["lines"].Count().ToString(), ["XNBLTRT"] = r["lines"].Count(l => RecProcessed(r, l)).ToString(), ["XPRHDAT"] = r["date"]
        };

        // GRID rows: row i carries the title and width of column i (header-only rows, whose key is "empty", are added
        // while columns outnumber rows) and XCOLONNEn the field of the n-th column that names one.
        static IEnumerable<JObject> RecGrid(IEnumerable<JObject> rows, string key, string empty, string[][] columns)
        {
            var list = rows.ToList();
            var shown = columns.Where(c => c.Length > 2).Select(c => c[2]).ToList();
            for (int i = 0; i < list.Count; i++)
                for (int n = 0; n < 10; n++) list[i]["XCOLONNE" + (n + 1)] = n < shown.Count ? list[i][shown[n]] : "";
            while (list.Count < columns.Length) list.Add(new JObject { [key] = empty });
            for (int i = 0; i < list.Count; i++)
            {
                list[i]["XLIBELLES"] = i < columns.Length ? columns[i][0] : "";
                list[i]["XLARGEURS"] = i < columns.Length ? columns[i][1] : "0";
            }
            return list;
        }
    }
}

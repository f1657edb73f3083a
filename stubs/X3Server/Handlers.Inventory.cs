// Stand-in of the ERP (X3) server for StockRF: the inventory handlers (by scan 004, by list 013) over data.json's key
// "inventories": sessions and their lists; each list line is a stock line (same fields as "stock") with its number and
// the quantities counted per pass in "counted" (stock units; key C0 classic, C1..C4 counts, R1..R3 recounts).
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace X3Server
{
    public static partial class Program
    {
        static JObject Inventory(string list) => Data["inventories"].Cast<JObject>().FirstOrDefault(i => (string)i["list"] == list);

        static string Pass(JObject e1) => ((string)e1["XTYPINVEN"] == "2" ? "R" : "C") + e1["XNBCOMPT"];

        // The counts of the session's passes disagree (a missing count counts as different).
        static bool Differs(JObject inventory, JToken line) =>
            Enumerable.Range(1, (int)inventory["counts"]).Select(n => (string)line["counted"]["C" + n]).Distinct().Count() > 1;

        // A line still to recount: its counts differ and one of the session's recounts is missing.
        static bool ToRecount(JObject inventory, JToken line) =>
            Differs(inventory, line) && Enumerable.Range(1, (int)inventory["recounts"]).Any(n => line["counted"]["R" + n] == null);

        static decimal Coef(string item, string unit) => Dec(Item(item)?["packUnits"].FirstOrDefault(u => (string)u["unit"] == unit)?["coef"] ?? "1");

        // A list GRID: header-only rows (key "") while the columns ("title,width,...") outnumber the rows; empty cells filled.
        static List<JObject> Grid(List<JObject> rows, string key, string columns)
        {
            var c = columns.Split(',');
            while (rows.Count < c.Length / 2) rows.Add(new JObject { [key] = "" });
            for (int i = 0; i < rows.Count; i++)
            {
                rows[i]["XLIBELLES"] = 2 * i < c.Length ? c[2 * i] : "";
                rows[i]["XLARGEURS"] = 2 * i < c.Length ? c[2 * i + 1] : "0";
                for (int n = 1; n <= 10; n++) rows[i]["XCOLONNE" + n] = rows[i]["XCOLONNE" + n] ?? "";
            }
            return rows;
        }

        // Open sessions of the site; the Lignes column shows "counted/lines" (formula INV_LIGNES).
        [In("XUSER,XSITE,XROLE,XOPTION")]
        static JObject XLISLIST(JObject e1, JArray e2)
        {
            var rows = Data["inventories"].Where(i => (string)i["site"] == (string)e1["XSITE"]).Select(i => new JObject
            {
                ["XNUMLIS"] = i["list"], ["XNUMSES"] = i["session"], ["XLIBSES"] = i["label"], ["XDATSES"] = i["date"],
                ["XLIGINV"] = i["lines"].Count().ToString(), ["XLIGCPT"] = i["lines"].Count(l => l["counted"].HasValues).ToString(),
                ["XSTOFCY"] = i["site"], ["XFCYNAM"] = Site((string)i["site"])["name"], ["XX1HNBRC"] = i["counts"], ["XX1HNBRR"] = i["recounts"], ["XX1HCUMQ"] = i["cumul"],
                ["XCOLONNE1"] = i["list"], ["XCOLONNE2"] = i["session"], ["XCOLONNE3"] = i["label"], ["XCOLONNE4"] = "INV_LIGNES"
            }).ToList();
            return Ok(new { XTF = (string)e1["XOPTION"], XTF128 = (string)OptionParams(e1)["XTF128"], XPARAMDET = "1" }, Grid(rows, "XNUMLIS", "Liste,60,Session,60,Libellé,120,Lignes,50"));
        }

        // Lines to recount (ToRecount).
        [In("XFCY,XNUMSES,XNUMLIS,XROLE,XOPTION")]
        static JObject XLISRCPT(JObject e1, JArray e2)
        {
            var inventory = Inventory((string)e1["XNUMLIS"]);
            var rows = inventory["lines"].Where(l => ToRecount(inventory, l)).Select(l =>
            {
                decimal coef = Coef((string)l["item"], (string)l["packUnit"]);
                string counts = string.Join(" / ", Enumerable.Range(1, (int)inventory["counts"]).Select(n => (string)l["counted"]["C" + n] ?? "-"));
                return new JObject
                {
                    ["XITMREF"] = l["item"], ["XSTOCOU"] = l["id"], ["XQTYSTU"] = l["quantity"], ["XQTYPCU"] = Num(Dec(l["quantity"]) / coef), ["XPCUSTUCOE"] = Num(coef),
                    ["XPCU"] = l["packUnit"], ["XITMDES"] = Item((string)l["item"])["label"], ["XSLO"] = l["sublot"], ["XLOTDET"] = l["lot"], ["XSTATUT"] = l["status"],
                    ["XIDENT2"] = "", ["XSSCC"] = l["pallet"], ["XEMPDET"] = l["location"], ["XSERNUM"] = l["serial"] ?? "",
                    ["XCOLONNE1"] = l["item"], ["XCOLONNE2"] = l["location"], ["XCOLONNE3"] = l["lot"], ["XCOLONNE4"] = counts
                };
            }).ToList();
            return Ok(new { XTF = (string)e1["XOPTION"], XPARAMDET = "1", XTF128 = (string)OptionParams(e1)["XTF128"] }, Grid(rows, "XITMREF", "Article,80,Emplacement,60,Lot,60,Comptages,80"));
        }

        static JObject XTRANSACRF_4(JObject e1) => InventoryLines(e1);

        static JObject XTRANSACRF_9(JObject e1) => InventoryLines(e1);

        // The list's lines to count: in scan context those whose location, item or pallet is the scan, in proposition context
        // the first line after XNUMLIGNE not yet counted in this pass; a recount keeps the lines whose counts differ, not yet recounted in this pass.
        // Grid cells are the formulas of the option's columns (the app binds them to the line).
        static JObject InventoryLines(JObject e1)
        {
            var inventory = Inventory((string)e1["XNUMSES"]);
            string scan = ScanKey(e1), pass = Pass(e1);
            var lines = inventory["lines"].Where(l => (string)e1["XTYPINVEN"] != "2" || Differs(inventory, l) && l["counted"][pass] == null);
            lines = (string)e1["XCONTEX"] == "1"
                ? lines.Where(l => (int)l["line"] > (int)e1["XNUMLIGNE"] && l["counted"][pass] == null).Take(1)
                : lines.Where(l => scan == (string)l["location"] || scan == (string)l["item"] || scan == (string)l["pallet"]);
            var header = Header(e1);
            header["columns"] = Data["transactions"][e1["XROLE"] + " " + e1["XOPTION"]]["columns"].DeepClone();
            var formulas = header["columns"].Where(c => c.Count() > 2).Select(c => (string)c[2]).ToList();
            header["XLIB1"] = (string)e1["XCONTEX"] == "1" ? (string)lines.FirstOrDefault()?["location"] ?? "" : scan;
            header["XLIB2"] = pass == "C0" ? "Inventaire" : (pass[0] == 'R' ? "Recomptage " : "Comptage ") + pass.Substring(1);
            header["XNBLIGINV"] = inventory["lines"].Count().ToString();
            header["XNBLIGCPT"] = inventory["lines"].Count(l => l["counted"][pass] != null).ToString();
            return Transaction(header, lines.ToList().Select(l =>
            {
                var row = StockRow((JObject)l);
                row["XITMNUM"] = l["line"];
                for (int n = 1; n <= 10; n++) row["XCOLONNE" + n] = n <= formulas.Count ? formulas[n - 1] : "";
                return row;
            }));
        }

        // Saves the pass's counts (XQTYPCU in XPCU, -1 = unchanged); new lines join the list. Returns the new totals.
        [In("XNUMSES,XNUMLIS,XCONTEX,XTYPINVEN,XNBCOMPT,XX1HCUMQ", "XNEWLIN,XPALNUM,XCTRNUM,XLOCINV,XITMNUM,XLOT,XITMREF,XPCU,XQTYPCU,XSTA,XSLO,XSERNUM,XCOEFF")]
        static JObject XVALINVEN(JObject e1, JArray e2)
        {
            var inventory = Inventory((string)e1["XNUMLIS"]);
            var lines = (JArray)inventory["lines"];
            string pass = Pass(e1);
            foreach (var r in e2.Where(r => (string)r["XNEWLIN"] != "0"))
            {
                var line = (string)r["XNEWLIN"] == "2" ? null : lines.FirstOrDefault(l => (string)l["line"] == (string)r["XITMNUM"]);
                if (line == null)
                {
                    line = new JObject
                    {
                        ["line"] = (lines.Max(l => (int)l["line"]) + 1).ToString(), ["id"] = "0", ["item"] = r["XITMREF"], ["location"] = r["XLOCINV"],
                        ["lot"] = r["XLOT"], ["sublot"] = r["XSLO"], ["status"] = r["XSTA"], ["quantity"] = "0", ["packUnit"] = r["XPCU"],
                        ["pallet"] = r["XPALNUM"], ["serial"] = r["XSERNUM"], ["counted"] = new JObject()
                    };
                    lines.Add(line);
                }
                decimal counted = Dec(r["XQTYPCU"]) * Coef((string)line["item"], (string)r["XPCU"]);
                if ((string)e1["XX1HCUMQ"] == "2") counted += Dec(line["counted"][pass] ?? "0");
                line["counted"][pass] = Num(counted);
            }
            return Ok(new { XNBLIGINV = lines.Count.ToString(), XNBLIGCPT = lines.Count(l => l["counted"][pass] != null).ToString() });
        }

        // Display cells of an added line: each formula "[F]NAME" of the option's columns shows the input field XNAME.
        [In("XTF,XSTOFCY,XSTOCOU,XITMREF,XLOT,XSERNUM,XPALNUM,XCTRNUM,XREFSRF,XSTA,XLOC,XPCU,XPCUSTUCOE,XQTYPCU")]
        static JObject XCOLLINSTO(JObject e1, JArray e2)
        {
            var option = ((JObject)Data["transactions"]).Properties().First(p => (string)p.Value["XTF"] == (string)e1["XTF"]).Value;
            var formulas = option["columns"].Where(c => c.Count() > 2).Select(c => (string)c[2]).ToList();
            var fields = new JObject();
            for (int n = 1; n <= 8; n++)
                fields["XCOLONNE" + n] = n <= formulas.Count && formulas[n - 1].StartsWith("[F]") ? e1["X" + formulas[n - 1].Substring(3)] ?? "" : "";
            return Ok(fields);
        }

        // Checks a line added to the list against the data: the list and the site, the item, the location of the site, the
        // item's lot and sublot known on the site (a lot of the lot master with a site is known on that site only), the pallet
        // (in the site's stock, an overpacking of the site, or an SSCC that the stand-in issued) and the status. An empty
        // location, lot, sublot or pallet is not checked; the first mismatch is refused with its message.
        [In("XLISNUM,XFCY,XPALNUM,XCTRNUM,XITMREF,XLOC,XLOT,XSLO,XSERNUM,XSTA")]
        static JObject XVALINFOS(JObject e1, JArray e2)
        {
            string site = (string)e1["XFCY"] ?? "", item = (string)e1["XITMREF"] ?? "", location = (string)e1["XLOC"] ?? "", lot = (string)e1["XLOT"] ?? "",
                sublot = (string)e1["XSLO"] ?? "", pallet = (string)e1["XPALNUM"] ?? "", status = (string)e1["XSTA"] ?? "";
            var lots = Data["lots"].Where(l => (string)l["item"] == item && (string)l["lot"] == lot && ((string)l["site"] ?? site) == site).ToList();
            if (Site(site) == null) return Refuse("Site " + site + " inconnu");
            if ((string)Inventory((string)e1["XLISNUM"])?["site"] != site) return Refuse("Liste " + e1["XLISNUM"] + " inconnue sur le site " + site);
            if (Item(item) == null) return Refuse("Article " + item + " inconnu");
            if (location != "" && !Data["locations"].Any(l => (string)l["site"] == site && (string)l["code"] == location)) return Refuse("Emplacement " + location + " inconnu sur le site " + site);
            if (lot != "" && lots.Count == 0) return Refuse("Lot " + lot + " de l'article " + item + " inconnu sur le site " + site);
            if (sublot != "" && !lots.Any(l => (string)l["sublot"] == sublot)) return Refuse("Sous-lot " + sublot + " du lot " + lot + " inconnu");
            if (pallet != "" && !Data["stock"].Any(s => (string)s["site"] == site && (string)s["pallet"] == pallet) && (string)Overpacking(pallet)?["site"] != site && !Issued(pallet))
                return Refuse("Palette " + pallet + " inconnue sur le site " + site);
            if (!Data["statuses"].Any(x => (string)x["code"] == status)) return Refuse("Statut " + status + " inconnu");
            return Ok();
        }

        [In("XLOC,XSTOFCY,XITMREF,XQTY,XPCU,XTYP")]
        static JObject XCTLLOC(JObject e1, JArray e2) =>
            Data["locations"].Any(l => (string)l["site"] == (string)e1["XSTOFCY"] && (string)l["code"] == (string)e1["XLOC"])
                ? Ok() : Refuse("Emplacement " + e1["XLOC"] + " inconnu sur le site " + e1["XSTOFCY"]);

        // The second identifier of an SSCC: stock pallets carry none.
        [In("XPALNUM")]
        static JObject XSSCCSTKCT(JObject e1, JArray e2) => Ok(new { XCTRNUM = "" });
    }
}

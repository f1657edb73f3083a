// Stand-in of the ERP (X3) server for StockRF: the location change handlers (destination check XCTLDEST and stock move
// XCHGEMPWEB), shared by location change, list to move and preparation; they read and change data.json's stock.
using System.Linq;
using Newtonsoft.Json.Linq;

namespace X3Server
{
    public static partial class Program
    {
        // The destination scan: a location of the site (dock locations, type QUA, are refused) or a pallet SSCC in stock
        // on the site (its location is the destination location).
        [In("XFCY,XSCAN,XMULTSSCC,XITMREF,XTF128,XOPTIONRF,XTRANSACRF")]
        static JObject XCTLDEST(JObject e1, JArray e2)
        {
            string site = (string)e1["XFCY"], scan = (string)e1["XSCAN"];
            var location = Data["locations"].FirstOrDefault(l => (string)l["site"] == site && (string)l["code"] == scan);
            if ((string)location?["type"] == "QUA") return Refuse("Emplacement " + scan + " interdit : quai de chargement");
            if (location != null) return Ok(new { XPALDES = "", XEMPDES = scan });
            var pallet = Data["stock"].FirstOrDefault(s => (string)s["site"] == site && (string)s["pallet"] == scan && scan != "");
            if (pallet != null) return Ok(new { XPALDES = scan, XEMPDES = (string)pallet["location"] });
            return Refuse("Emplacement ou palette " + scan + " inconnu sur le site " + site);
        }

        // Moves each E2 stock line (XQTYPAR in XPCUDES, 0 = the whole available quantity) to XEMPDES ("" = stays) and
        // XPALDES; without XPALDES, contexts 3 (unpacking) and 4 (partial pallet) put the moved stock on a new SSCC
        // (printed when XIMPRIME is "1"), a whole line keeps its pallet, a part leaves it. XSTAORI -> XSTADES changes
        // the status. A part is split off as a new stock line. Nothing moves if one line is refused.
        [In("XUSER,XSITE,XZONE,XPALNUM,XEMPDES,XPALDES,XCTRNUMD,XREFSRFD,XSTAORI,XSTADES,XCONTEX,XIMPRIME,XCODLIST,XNLIGLIST,XTRANSACRF",
            "XSTOENT,XQTYPAR,XPCU,XPCUDES")]
        static JObject XCHGEMPWEB(JObject e1, JArray e2)
        {
            var stock = (JArray)Data["stock"];
            var moves = e2.Select(r => (row: r, line: (JObject)stock.FirstOrDefault(s => (string)s["id"] == (string)r["XSTOENT"] && (string)s["site"] == (string)e1["XSITE"]))).ToList();
            foreach (var (row, line) in moves)
            {
                if (line == null) return Refuse("Ligne de stock " + row["XSTOENT"] + " inconnue");
                decimal free = Dec(line["quantity"]) - Dec(line["allocated"]);
                var unit = Item((string)line["item"])["packUnits"].FirstOrDefault(u => (string)u["unit"] == (string)row["XPCUDES"]);
                decimal quantity = Dec(row["XQTYPAR"]) * Dec(unit?["coef"] ?? "1");
                if (quantity > free) return Refuse("Quantité " + Num(quantity) + " supérieure à la quantité disponible " + Num(free) + " (" + line["item"] + ")");
                row["quantity"] = Num(quantity == 0 ? free : quantity);
            }
            string location = (string)e1["XEMPDES"], pallet = (string)e1["XPALDES"], context = (string)e1["XCONTEX"];
            if (pallet == "" && (context == "3" || context == "4") && moves.Count > 0)
            {
                pallet = NewSscc();
                if ((string)e1["XIMPRIME"] == "1") Print("XCHGEMPWEB", new JObject(e1) { ["XPALNUM"] = pallet });
            }
            foreach (var (row, line) in moves)
            {
                decimal quantity = Dec(row["quantity"]);
                var moved = line;
                if (quantity < Dec(line["quantity"]))
                {
                    line["quantity"] = Num(Dec(line["quantity"]) - quantity);
                    moved = (JObject)line.DeepClone();
                    moved["id"] = (stock.Max(s => (int)s["id"]) + 1).ToString();
                    moved["quantity"] = Num(quantity);
                    moved["allocated"] = "0";
                    moved["pallet"] = "";
                    stock.Add(moved);
                }
                if (location != "") moved["location"] = location;
                if (pallet != "") moved["pallet"] = pallet;
                if ((string)moved["status"] == (string)e1["XSTAORI"]) moved["status"] = e1["XSTADES"];
            }
            ListLineMoved(e1, e2);
            return Ok();
        }
    }
}

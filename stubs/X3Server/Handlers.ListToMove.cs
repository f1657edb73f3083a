// Stand-in of the ERP (X3) server for StockRF: the list to move handlers (lists of the site, their lines, control scan,
// line status, list lock), from data.json's moveLists; a move of a list line (XCHGEMPWEB with XCODLIST) treats the line.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace X3Server
{
    public static partial class Program
    {
        // The open lists of the site (all, or the user's with XBTN1T "1"); grid columns P (priority) and E (state) come first.
        [In("XSITE,XOPTION,XBTN1T,XFILUSR")]
        static JObject XLISDEPLA(JObject e1, JArray e2)
        {
            var rows = MoveLists((string)e1["XSITE"]).Where(l => (string)l["state"] != "4" && ((string)e1["XBTN1T"] != "1" || (string)l["preparer"] == (string)e1["XFILUSR"]))
                .Select(l => Cells(new JObject { ["XCODLIS"] = l["code"], ["XDATTRT"] = l["date"], ["XPREPA"] = l["preparer"], ["XOPTIONS"] = e1["XOPTION"], ["XETAT"] = l["state"],
                    ["XPTY"] = l["priority"], ["XDESLIS"] = l["label"], ["XTRA1N"] = "1" }, l["priority"], Mark(l["state"]), l["code"], Date(l["date"]), l["label"]));
            return ListGrid(new { XTF = (string)e1["XOPTION"], XPARAMENT = "0" }, rows, "XCODLIS", "", new[] { "Liste", "80" }, new[] { "Date", "60" }, new[] { "Désignation", "150" });
        }

        // The lines of a list (refused once all are done). XLOCOH is the lines' destination ("*MULTI*" when they differ).
        [In("XCODLIS,XSITE,XOPTION")]
        static JObject XDETLISTE(JObject e1, JArray e2)
        {
            var list = MoveLists((string)e1["XSITE"]).FirstOrDefault(l => (string)l["code"] == (string)e1["XCODLIS"]);
            if (list == null) return Refuse("Liste " + e1["XCODLIS"] + " inconnue");
            if ((string)list["state"] == "4") return Refuse("Liste " + e1["XCODLIS"] + " terminée");
            var lines = list["lines"].ToList();
            var destinations = lines.Select(d => (string)d["destination"]).Distinct().ToList();
            var rows = lines.Select(d => Cells(new JObject { ["XLVLIN"] = d["line"], ["XLISTLOC"] = d["origin"], ["XITMREF"] = d["item"], ["XQTYPREV"] = d["quantity"],
                ["XUNICON"] = d["unit"], ["XCOEFF"] = Coef(d), ["XPTY"] = list["priority"], ["XQTYTRT"] = d["treated"], ["XETAT"] = d["state"], ["XLOT"] = d["lot"], ["XSSCC"] = d["sscc"] },
                list["priority"], Mark(d["state"]), d["item"], d["origin"], d["destination"], d["quantity"], d["treated"], d["unit"]));
            var option = OptionParams(new JObject { ["XROLE"] = "5", ["XOPTION"] = e1["XOPTION"] });
            return ListGrid(new { XTF128 = (string)option?["XTF128"] ?? "1", XTF = (string)e1["XOPTION"], XPARAMDET = "0", XLOCOH = destinations.Count == 1 ? destinations[0] : "*MULTI*",
                XNBLIGN = lines.Count.ToString(), XLINTER = lines.Count(d => (string)d["state"] == "4").ToString() }, rows, "XLVLIN", "0",
                new[] { "Article", "80" }, new[] { "Origine", "60" }, new[] { "Destination", "60" }, new[] { "Prévu", "40" }, new[] { "Traité", "40" }, new[] { "Unité", "40" });
        }

        // The line that the scan (its origin location, SSCC, or a pallet of its item there) controls: XLVLIN first, else the first line to do.
        [In("XSITE,XSCAN,XLISTE,XTF128,XLVLIN")]
        static JObject XCONTSCAN(JObject e1, JArray e2)
        {
            string scan = (string)e1["XSCAN"], site = (string)e1["XSITE"];
            bool Controls(JToken d) => scan == (string)d["origin"] || scan == (string)d["sscc"]
                || StockLines(site, scan).Any(s => (string)s["pallet"] == scan && (string)s["item"] == (string)d["item"] && (string)s["location"] == (string)d["origin"]);
            var line = MoveLists(site).FirstOrDefault(l => (string)l["code"] == (string)e1["XLISTE"])?["lines"]
                .Where(d => (string)d["state"] != "4" && Controls(d)).OrderBy(d => (string)d["line"] != (string)e1["XLVLIN"]).FirstOrDefault();
            return line == null ? Refuse("Le code " + scan + " ne correspond à aucune ligne de la liste " + e1["XLISTE"]) : Ok(new { XLIGNE = (string)line["line"] });
        }

        [In("XLISTE,XLIGNE,XETAT")]
        static JObject XLISMAJETA(JObject e1, JArray e2)
        {
            var list = Data["moveLists"].First(l => (string)l["code"] == (string)e1["XLISTE"]);
            list["lines"].First(d => (string)d["line"] == (string)e1["XLIGNE"])["state"] = e1["XETAT"];
            ListState(list);
            return Ok();
        }

        // XSNS 2 locks the list for the user (refused while another user holds it), 1 releases the user's lock.
        [In("XUSER,XSITE,XLRNUM,XSNS")]
        static JObject XGESLCKXLR(JObject e1, JArray e2)
        {
            var list = MoveLists((string)e1["XSITE"]).First(l => (string)l["code"] == (string)e1["XLRNUM"]);
            string user = (string)e1["XUSER"], holder = (string)list["lockedBy"];
            if ((string)e1["XSNS"] == "1") { if (holder == user) list["lockedBy"] = ""; return Ok(); }
            if (holder != "" && holder != user) return Refuse("Liste " + e1["XLRNUM"] + " verrouillée par " + holder);
            list["lockedBy"] = user;
            return Ok();
        }

        // After XCHGEMPWEB: the quantity moved for a list line (XCODLIST, XNLIGLIST) is added to its treated quantity, in the
        // line's unit; the line is done (4) when it reaches the planned quantity, else in progress (2).
        static void ListLineMoved(JObject e1, JArray e2)
        {
            var list = Data["moveLists"].FirstOrDefault(l => (string)l["code"] == (string)e1["XCODLIST"]);
            var line = list?["lines"].First(d => (string)d["line"] == (string)e1["XNLIGLIST"]);
            if (line == null) return;
            decimal treated = Dec(line["treated"]) + e2.Sum(r => Dec(r["quantity"])) / Dec(Coef(line));
            line["treated"] = Num(treated);
            line["state"] = treated >= Dec(line["quantity"]) ? "4" : "2";
            ListState(list);
        }

        // Completed (4) when all lines are, else anomaly (5), suspended (3) or in progress (2) as one line is, else typed (1).
        static void ListState(JToken list)
        {
            var states = list["lines"].Select(d => (string)d["state"]).ToList();
            list["state"] = states.All(s => s == "4") ? "4" : states.Contains("5") ? "5" : states.Contains("3") ? "3" : states.Any(s => s == "2" || s == "4") ? "2" : "1";
        }

        // The E column: S suspended, E anomaly.
        static string Mark(JToken state) => (string)state == "3" ? "S" : (string)state == "5" ? "E" : "";

        static IEnumerable<JToken> MoveLists(string site) => Data["moveLists"].Where(l => (string)l["site"] == site);

        static string Coef(JToken line) => (string)Item((string)line["item"])["packUnits"].First(u => (string)u["unit"] == (string)line["unit"])["coef"];

        static string Date(JToken yyyyMMdd) => ((string)yyyyMMdd).Substring(6) + "/" + ((string)yyyyMMdd).Substring(4, 2) + "/" + ((string)yyyyMMdd).Substring(0, 4);

        // Sets XCOLONNE1..10 of a row from the cells ("" after them).
        static JObject Cells(JObject row, params JToken[] cells)
        {
            for (int n = 1; n <= 10; n++) row["XCOLONNE" + n] = n <= cells.Length ? (string)cells[n - 1] : "";
            return row;
        }

        // List grid: row i carries the title and width of column i + 3 (after P and E); header-only rows (key = empty) pad.
        static JObject ListGrid(object header, IEnumerable<JObject> rows, string key, string empty, params string[][] columns)
        {
            var list = rows.ToList();
            while (list.Count < columns.Length) list.Add(Cells(new JObject { [key] = empty }));
            for (int i = 0; i < list.Count; i++)
            {
                list[i]["XLIBELLES"] = i < columns.Length ? columns[i][0] : "";
                list[i]["XLARGEURS"] = i < columns.Length ? columns[i][1] : "0";
            }
            return Ok(header, list);
        }
    }
}

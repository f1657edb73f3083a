// Stand-in of the ERP (X3) server for StockRF: the warehouse handlers shared by the stock jobs (items, lots, statuses,
// stock lines, the XTRANSACRF transaction call, SSCC numbering and label printing), from data.json's keys items, lots,
// statuses, locations, stock, transactions, sscc and prints.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace X3Server
{
    public static partial class Program
    {
        // H-TR header of the role/option and its grid of R-STK rows. A job whose answer differs adds to its own file
        // "static JObject XTRANSACRF_<role>(JObject e1)", built from Header, ScanKey, StockLines, StockRow and Transaction;
        // the other roles get the stock lines of the site that match the scan (item, location or pallet SSCC).
        [In("XSCAN,XSITE,XROLE,XOPTION,XNUMSES,XCONTEX,XNUMLIGNE,XTYPINVEN,XNBCOMPT,XPRHNUM")]
        static JObject XTRANSACRF(JObject e1, JArray e2)
        {
            var own = typeof(Program).GetMethod("XTRANSACRF_" + e1["XROLE"], BindingFlags.Static | BindingFlags.NonPublic);
            if (own != null) return (JObject)own.Invoke(null, new object[] { e1 });
            string scan = ScanKey(e1), site = (string)e1["XSITE"];
            if (scan == null) return Refuse("Les deux scans ne correspondent pas");
            var lines = StockLines(site, scan).ToList();
            if (lines.Count == 0) return Refuse("Aucun stock pour " + scan + " sur le site " + site);
            var header = Header(e1);
            header["XLIB1"] = scan;
            header["XLIB2"] = site + " " + Site(site)?["name"];
            return Transaction(header, lines.Select(StockRow));
        }

        [In("XITMREF,XSITE,XROLE,XOPTION,XPRHNUM,XPRELIN")]
        static JObject XVISUSTK(JObject e1, JArray e2)
        {
            var header = Header(e1);
            header["columns"] = new JArray(header["columns"].Where(c => c.Count() > 2 && ((string)c[2]).StartsWith("X"))); // stock fields only: this grid binds no formula
            return Transaction(header, StockLines((string)e1["XSITE"], (string)e1["XITMREF"]).Select(StockRow));
        }

        [In("XITMREF,XSITE")]
        static JObject XITMDET(JObject e1, JArray e2)
        {
            var item = Item((string)e1["XITMREF"]);
            if (item == null) return Refuse("Article inconnu");
            var fields = (JObject)item["flags"].DeepClone();
            fields["XITMDES"] = item["label"];
            fields["XSTU"] = item["stockUnit"];
            return Ok(fields, item["packUnits"].Select(u => new { XUNIUC = (string)u["unit"], XCOEUC = (string)u["coef"], XCOEFFMOD = "1" }));
        }

        [In("XITMREF")]
        static JObject XLISLOTITM(JObject e1, JArray e2) =>
            Ok(null, Data["lots"].Where(l => (string)l["item"] == (string)e1["XITMREF"]).Select(l => new { XLOT = (string)l["lot"], XSHLDAT = (string)l["expiry"], XSLOT = (string)l["sublot"] }));

        [In("XUSER,XSITE,XROLE,XOPTION")]
        static JObject XX1HTSTAS(JObject e1, JArray e2) => Ok(null, Data["statuses"].Select(s => new { XSTA = (string)s["code"], XSTADES = (string)s["label"] }));

        [In("XUSER,XSITE,XCODZONE")]
        static JObject XNEWSSCC(JObject e1, JArray e2) => Ok(new { XNUM = NewSscc() });

        // A new SSCC (pallet or overpacking), printed when XIMPRIME is "1".
        [In("XSITE,XUSER,XROLE,XOPTION,XCODZONE,XIMPRIME,XETAT,XNBR")]
        static JObject XSSCC(JObject e1, JArray e2)
        {
            string sscc = NewSscc();
            if ((string)e1["XIMPRIME"] == "1") Print("XSSCC", new JObject(e1) { ["XPALNUM"] = sscc });
            return Ok(new { XNUM = sscc });
        }

        [In("XUSER,XSITE,XCODZONE,XPALNUM,XTRANSACRF,XNBR")]
        static JObject XIMPRIMETQ(JObject e1, JArray e2) => Print("XIMPRIMETQ", e1);

        [In("XUSER,XSITE,XCODZONE,XPALNUM,XTRANSACRF,XNBR")]
        static JObject XPRTSURCDT(JObject e1, JArray e2) => Print("XPRTSURCDT", e1);

        [In("XUSER,XSITE,XCODZONE,XPALNUM,XTRANSAC,XFLGDEBFIN,XNBR")]
        static JObject XPRTSSCC(JObject e1, JArray e2) => Print("XPRTSSCC", e1);

        // A print request is recorded in "prints": the call's name and its input fields.
        static JObject Print(string call, JObject e1)
        {
            ((JArray)Data["prints"]).Add(new JObject(new JProperty("call", call), e1.Properties()));
            return Ok();
        }

        // The next SSCC: prefix + counter on 17 digits + GS1 check digit.
        static string NewSscc()
        {
            var counter = Data["sscc"];
            int next = int.Parse((string)counter["next"]);
            counter["next"] = (next + 1).ToString();
            return Sscc(next);
        }

        static string Sscc(int number)
        {
            string digits = ((string)Data["sscc"]["prefix"]).PadRight(8, '0') + number.ToString("D9");
            int sum = digits.Reverse().Select((d, i) => (d - '0') * (i % 2 == 0 ? 3 : 1)).Sum();
            return digits + (10 - sum % 10) % 10;
        }

        // Whether the SSCC is one that NewSscc issued.
        static bool Issued(string sscc) => Enumerable.Range(1, int.Parse((string)Data["sscc"]["next"]) - 1).Any(n => Sscc(n) == sscc);

        // The H-TR fields of transactions."default", overridden by transactions."<role> <option>"; XTF defaults to the option.
        // "columns" ([title, width, R-STK field shown or formula]) is the grid layout that Transaction consumes; an option's
        // own "columns" replace the default ones.
        static JObject Header(JObject e1)
        {
            var header = (JObject)Data["transactions"]["default"].DeepClone();
            header["XTF"] = header["XTFLIB"] = e1["XOPTION"];
            header.Merge(Data["transactions"][e1["XROLE"] + " " + e1["XOPTION"]] ?? new JObject(), new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
            return header;
        }

        // XSCAN of the request; with the option's double-scan flag on it holds the two scans joined by
        // DoubleScanService.GetScanConcatenated ("scan|scan2"), which must be the same code (null if they are not).
        static string ScanKey(JObject e1)
        {
            string scan = (string)e1["XSCAN"] ?? "";
            if ((string)OptionParams(e1)?["XTFFLGDBLSCA"] != "2") return scan;
            var two = scan.Split('|');
            return two.Length == 2 && two[0] == two[1] ? two[0] : null;
        }

        // The stock lines of the site whose item, location or pallet SSCC is the scan, or on a pallet of the overpacking scanned.
        static IEnumerable<JObject> StockLines(string site, string scan) =>
            Data["stock"].Cast<JObject>().Where(s => (string)s["site"] == site && ((string)s["item"] == scan || (string)s["location"] == scan || (string)s["pallet"] == scan || InOverpacking(s, scan)));

        static JObject Item(string code) => Data["items"].Cast<JObject>().FirstOrDefault(i => (string)i["code"] == code);

        static decimal Dec(JToken value) => decimal.Parse((string)value ?? "0", CultureInfo.InvariantCulture);

        static string Num(decimal value) => value.ToString("0.######", CultureInfo.InvariantCulture);

        // R-STK row of a stock line of the data; null gives a header-only row (XSTOCOU "0", XITMREF "").
        static JObject StockRow(JObject s)
        {
            var item = Item((string)s?["item"]);
            string Get(string key) => (string)s?[key] ?? "";
            decimal quantity = Dec(s?["quantity"]), allocated = Dec(s?["allocated"]);
            decimal coef = Dec(item?["packUnits"].FirstOrDefault(u => (string)u["unit"] == Get("packUnit"))?["coef"] ?? "1");
            return new JObject
            {
                ["XSTOCOU"] = s == null ? "0" : Get("id"), ["XITMREF"] = Get("item"), ["XITMDES"] = (string)item?["label"] ?? "",
                ["XPALNUM"] = Get("pallet"), ["XLOC"] = Get("location"), ["XSTA"] = Get("status"),
                ["XQTYUS"] = Num(quantity), ["XQTYUC"] = Num(quantity / coef), ["XQTYALL"] = Num(allocated), ["XQTYDISPO"] = Num((quantity - allocated) / coef),
                ["XQTYSSCC"] = Get("pallet") == "" ? "0" : Num(quantity), ["XCOEFF"] = Num(coef),
                ["XSTU"] = (string)item?["stockUnit"] ?? "", ["XPCU"] = Get("packUnit"), ["XITMSSCC"] = (string)item?["flags"]["XGESPAL"] ?? "1",
                ["XLOT"] = Get("lot"), ["XSLOT"] = Get("sublot"), ["XSHLDAT"] = Get("expiry"), ["XSERNUM"] = Get("serial"),
                ["XCTRNUM"] = "", ["XREFSRF"] = "", ["XITMNUM"] = "0", ["XLOCPRO"] = "", ["XEXCLU"] = "1", ["XPCKLIN"] = ""
            };
        }

        // The reply: the header fields (S1) and the rows as a GRID (S2), laid out by the header's "columns": row i carries
        // the title and width of column i (header-only rows are added while columns outnumber rows), and XCOLONNEn the
        // row's field of the n-th column that names one, or the column's formula when it names no field (X...): the app
        // binds it itself, e.g. QTE_PREV to the picked quantity (a row that already has XCOLONNEn keeps it, e.g. formulas of row 0).
        static JObject Transaction(JObject header, IEnumerable<JObject> rows)
        {
            var columns = (JArray)header["columns"];
            header.Remove("columns");
            var shown = columns.Where(c => c.Count() > 2).Select(c => (string)c[2]).ToList();
            var list = rows.ToList();
            while (list.Count < columns.Count) list.Add(StockRow(null));
            for (int i = 0; i < list.Count; i++)
            {
                list[i]["XLIBELLES"] = i < columns.Count ? columns[i][0] : "";
                list[i]["XLARGEURS"] = i < columns.Count ? columns[i][1] : "0";
                for (int n = 1; n <= 10; n++)
                    if (list[i]["XCOLONNE" + n] == null)
                        list[i]["XCOLONNE" + n] = n <= shown.Count && list[i]["XSTOCOU"].ToString() != "0" ? shown[n - 1].StartsWith("X") ? list[i][shown[n - 1]] : shown[n - 1] : "";
            }
            return Ok(header, list);
        }
    }
}

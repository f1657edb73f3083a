// Stand-in of the ERP (X3) server for StockRF: the intersite transfer handlers (menu 011: open transfers of the site,
// new number, pallets added or removed, deletion, validation), from data.json's key transfers
// ({ number, origin, destination, date, user, state "1" open / "2" validated, delivery, lines: [{ id (stock), quantity }] }).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace X3Server
{
    public static partial class Program
    {
        // Grid of the transfer's lines: [title, width, field of the XTRINTSIT row].
        static readonly string[][] TransferColumns = { new[] { "Palette", "180", "XSSCC" }, new[] { "Article", "100", "XITMREF" }, new[] { "Lot", "80", "XLOTDET" },
            new[] { "Quantité", "60", "XQTYPCU" }, new[] { "Unité", "40", "XPCU" }, new[] { "Emplacement", "80", "XEMPDET" } };

        // XTRINTSIT row field = R-STK field of StockRow.
        static readonly string[][] TransferFields = "XSTOCOU=XSTOCOU XQTYALL=XQTYALL XQTYSTU=XQTYUS XQTYPCU=XQTYUC XPCUSTUCOE=XCOEFF XPCU=XPCU XITMREF=XITMREF XITMDES=XITMDES XSLO=XSLOT XLOTDET=XLOT XSTATUT=XSTA XREFSRF=XREFSRF XIDENT2=XCTRNUM XSSCC=XPALNUM XEMPDET=XLOC XSERNUM=XSERNUM"
            .Split(' ').Select(p => p.Split('=')).ToArray();

        static int TransferNumber;

        static JObject Transfer(JToken number) => Data["transfers"].Cast<JObject>().FirstOrDefault(t => (string)t["number"] == (string)number);

        static JObject StockById(JToken id) => Data["stock"].Cast<JObject>().First(s => (string)s["id"] == (string)id);

        static List<JObject> PalletStock(JToken site, JToken pallet) =>
            Data["stock"].Cast<JObject>().Where(s => (string)s["site"] == (string)site && (string)s["pallet"] == (string)pallet).ToList();

        // The option's header (XTFFCYD destination site, XTFAUTPTH automatic receipt) and the transfer's stock lines ("" = none).
        [In("XNUMPREP,XROLE,XOPTION")]
        static JObject XTRINTSIT(JObject e1, JArray e2)
        {
            var rows = (Transfer(e1["XNUMPREP"])?["lines"] ?? new JArray()).Select(l => StockRow(StockById(l["id"])))
                .Select(r => new JObject(TransferFields.Select(f => new JProperty(f[0], r[f[1]])))).ToList();
            while (rows.Count < TransferColumns.Length) rows.Add(new JObject { ["XSTOCOU"] = "0" });
            for (int i = 0; i < rows.Count; i++)
            {
                rows[i]["XLIBELLES"] = i < TransferColumns.Length ? TransferColumns[i][0] : "";
                rows[i]["XLARGEURS"] = i < TransferColumns.Length ? TransferColumns[i][1] : "0";
                for (int n = 1; n <= 10; n++) rows[i]["XCOLONNE" + n] = n <= TransferColumns.Length && (string)rows[i]["XSTOCOU"] != "0" ? rows[i][TransferColumns[n - 1][2]] : "";
            }
            var h = Header(e1);
            return Ok(new { XTF = (string)h["XTF"], XTFLIB = (string)h["XTFLIB"], XTFOPE = (string)h["XTFOPE"], XTF128 = (string)h["XTF128"], XTFFCYD = (string)h["XTFFCYD"], XTFAUTPTH = (string)h["XTFAUTPTH"] }, rows);
        }

        // Open transfers from the origin site, to the destination site when one is given.
        [In("XUSER,XSITORI,XSITDES")]
        static JObject XLISPREPA(JObject e1, JArray e2) =>
            Ok(null, Data["transfers"].Where(t => (string)t["state"] == "1" && (string)t["origin"] == (string)e1["XSITORI"] && ((string)e1["XSITDES"] ?? "") is string d && (d == "" || d == (string)t["destination"]))
                .Select(t => new { XNUMPREP = (string)t["number"], XFCYORI = (string)t["origin"], XFCYNOR = (string)Site((string)t["origin"])["name"], XFCYDES = (string)t["destination"],
                    XFCYNAM = (string)Site((string)t["destination"])["name"], XCREDAT = (string)t["date"], XCREUSR = (string)t["user"],
                    XNBPAL = t["lines"].Select(l => (string)StockById(l["id"])["pallet"]).Distinct().Count().ToString() }));

        // The next number after those of the data and those already given; the transfer is recorded with its first pallet.
        [In("XFCY")]
        static JObject XNUMPREPA(JObject e1, JArray e2)
        {
            TransferNumber = Math.Max(TransferNumber, Data["transfers"].Select(t => int.Parse(((string)t["number"]).Substring(3))).DefaultIfEmpty().Max()) + 1;
            return Ok(new { XNUMPREP = "TRI" + TransferNumber.ToString("D5") });
        }

        // The pallet's stock lines on the origin site join the transfer.
        [In("XTF,XUSER,XSITE,XCODZONE,XFCYDES,XPALNUM,XNUMPREP")]
        static JObject XCRELIGPRE(JObject e1, JArray e2)
        {
            var t = Transfer(e1["XNUMPREP"]);
            if (t == null)
                ((JArray)Data["transfers"]).Add(t = new JObject { ["number"] = e1["XNUMPREP"], ["origin"] = e1["XSITE"], ["destination"] = e1["XFCYDES"],
                    ["date"] = DateTime.Today.ToString("yyyyMMdd"), ["user"] = e1["XUSER"], ["state"] = "1", ["delivery"] = "", ["lines"] = new JArray() });
            foreach (var s in PalletStock(e1["XSITE"], e1["XPALNUM"]).Where(s => !t["lines"].Any(l => (string)l["id"] == (string)s["id"])))
                ((JArray)t["lines"]).Add(new JObject { ["id"] = s["id"], ["quantity"] = s["quantity"] });
            return Ok();
        }

        [In("XSITE,XPALNUM,XNUMPREP")]
        static JObject XSUPLIGPRE(JObject e1, JArray e2)
        {
            var ids = PalletStock(e1["XSITE"], e1["XPALNUM"]).Select(s => (string)s["id"]).ToList();
            foreach (var l in Transfer(e1["XNUMPREP"])["lines"].Where(l => ids.Contains((string)l["id"])).ToList()) l.Remove();
            return Ok();
        }

        [In("XSITE,XNUMPREP")]
        static JObject XSUPPREPA(JObject e1, JArray e2)
        {
            Data["transfers"].FirstOrDefault(t => (string)t["number"] == (string)e1["XNUMPREP"] && (string)t["origin"] == (string)e1["XSITE"] && (string)t["state"] == "1")?.Remove();
            return Ok();
        }

        // The delivery: the stock leaves the origin for the destination site, put at its receiving location with the automatic
        // receipt (XRECEIPT 1), else without location (in transit until received there).
        [In("XTF,XUSER,XSITE,XCODZONE,XFCYDES,XRECEIPT,XNUMPREP")]
        static JObject XVALIDPREP(JObject e1, JArray e2)
        {
            var t = Transfer(e1["XNUMPREP"]);
            if (t == null || !t["lines"].Any()) return Refuse("Transfert " + e1["XNUMPREP"] + " sans ligne");
            string receipt = (string)e1["XRECEIPT"] == "1" ? (string)Data["locations"].First(l => (string)l["site"] == (string)t["destination"] && (string)l["type"] == "REC")["code"] : "";
            foreach (var s in t["lines"].Select(l => StockById(l["id"]))) { s["site"] = t["destination"]; s["location"] = receipt; }
            t["state"] = "2";
            t["delivery"] = "LIV" + ((string)t["number"]).Substring(3);
            return Ok(new { XSDHNUM = (string)t["delivery"] });
        }

        // The scanned pallet's stock on the site.
        static JObject XTRANSACRF_12(JObject e1)
        {
            string scan = ScanKey(e1);
            if (scan == null) return Refuse("Les deux scans ne correspondent pas");
            var lines = PalletStock(e1["XSITE"], scan);
            if (lines.Count == 0) return Refuse("Palette " + scan + " inconnue sur le site " + e1["XSITE"]);
            var header = Header(e1);
            header["XLIB1"] = scan;
            header["XLIB2"] = lines[0]["location"];
            return Transaction(header, lines.Select(StockRow));
        }
    }
}

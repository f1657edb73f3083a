// Stand-in of the ERP (X3) server for StockRF: palletization (menu 014) in stock mode and by prepared document, from
// data.json's keys overpackings (SSCC, site, packaging, state open/validated, document, content: sub-pallet SSCCs with
// their line packaging), packagings (code, label, type of local menu 13746) and preparedDocuments (number, type, site, stock ids).
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace X3Server
{
    public static partial class Program
    {
        // The sub-pallets of the overpacking XSCAN: one R-STK row per stock line on them, with the line packaging and the
        // sub-pallet as container (read as the sub-pallet in the cancellation mode, XTFMODPAL 2); every
        // row's first two columns hold the formulas that the app binds to the sub-pallet code and its packaging.
        static JObject XTRANSACRF_10(JObject e1)
        {
            string scan = (string)e1["XSCAN"], site = (string)e1["XSITE"];
            var overpacking = Overpacking(scan);
            var rows = (overpacking?["content"] ?? new JArray()).SelectMany(c => Data["stock"].Cast<JObject>()
                .Where(s => (string)s["site"] == site && (string)s["pallet"] == (string)c["sscc"])
                .Select(s => { var row = StockRow(s); row["XPCKLIN"] = c["packaging"]; row["XCTRNUM"] = c["sscc"]; return row; })).ToList();
            if (rows.Count == 0) rows.Add(StockRow(null));
            foreach (var row in rows) { row["XCOLONNE1"] = "[F]XPP2"; row["XCOLONNE2"] = "[F]XPCKLIN"; }
            var header = Header(e1);
            header["XLIB1"] = scan;
            header["XLIB2"] = (string)overpacking?["packaging"] ?? "";
            return Transaction(header, rows);
        }

        // Overpackings with their content, filtered by SSCC (XSCAN, "" = all), document and the states asked in E2 XFLG (0 = any).
        [In("XSCAN,XVCRTYP,XVCRNUM", "XFLG")]
        static JObject XSSCCS(JObject e1, JArray e2)
        {
            string scan = (string)e1["XSCAN"] ?? "", document = (string)e1["XVCRNUM"] ?? "";
            var flags = e2.Select(r => (string)r["XFLG"]).ToList();
            return Ok(null, Data["overpackings"].Where(o => (scan == "" || (string)o["sscc"] == scan) && (document == "" || (string)o["document"] == document)
                    && (flags.Contains("0") || flags.Contains((string)o["state"] == "validated" ? "2" : "1")))
                .SelectMany(o => o["content"].Select(c => new { XPP1 = (string)o["sscc"], XPCK = (string)o["packaging"], XPP2 = (string)c["sscc"], XPCKLIN = (string)c["packaging"] })));
        }

        // Saves the composition of XPP1 (recorded on its first save). A sub-pallet in another overpacking, or outside the
        // document being palletized, is refused on its row (XSTATUTRET 2) and left out.
        [In("XSITE,XTRANSAC,XPP1,XPCK,XVCRTYP,XVCRNUM", "XPP2,XPCKLIN")]
        static JObject XCTRLSSCC(JObject e1, JArray e2)
        {
            string document = (string)e1["XVCRNUM"] ?? "";
            var overpacking = Overpacking((string)e1["XPP1"]);
            if (overpacking == null)
                ((JArray)Data["overpackings"]).Add(overpacking = new JObject { ["sscc"] = e1["XPP1"], ["site"] = e1["XSITE"], ["packaging"] = (string)e1["XPCK"] ?? "", ["state"] = "open", ["document"] = document });
            var content = new JArray();
            var rows = new List<JObject>();
            foreach (var line in e2.Where(r => (string)r["XPP2"] != "[XDELLIN]"))
            {
                string sscc = (string)line["XPP2"];
                var other = Data["overpackings"].FirstOrDefault(o => o != overpacking && o["content"].Any(c => (string)c["sscc"] == sscc));
                string error = document != "" && !DocumentStock(document).Any(s => (string)s["pallet"] == sscc) ? sscc + " n'appartient pas au document " + document
                    : other != null ? sscc + " est déjà dans la palette " + other["sscc"] : "";
                if (error == "") content.Add(new JObject { ["sscc"] = sscc, ["packaging"] = (string)line["XPCKLIN"] ?? "" });
                var row = new JObject { ["XPP2KEY"] = sscc, ["XPP2RET"] = sscc, ["XPCKLINRET"] = line["XPCKLIN"], ["XSTATUTRET"] = error == "" ? "1" : "2", ["XERRRET"] = error };
                for (int n = 1; n <= 10; n++) row["XCOLONNE" + n] = "";
                rows.Add(row);
            }
            overpacking["content"] = content;
            return Ok(null, rows);
        }

        // XSNS 1 validates; 0 with XFLGDEVAL 1 reopens; 0 alone cancels (the overpacking is undone). The content goes to
        // the destination location or overpacking when one is given.
        [In("XPP1,XSNS,XTRANSAC,XLOCDES,XPALDES,XFLGDEVAL")]
        static JObject XVALSSCC(JObject e1, JArray e2)
        {
            var overpacking = Overpacking((string)e1["XPP1"]);
            if (overpacking == null) return Refuse("La palette " + e1["XPP1"] + " est vide");
            if ((string)e1["XSNS"] == "1") overpacking["state"] = "validated";
            else if ((string)e1["XFLGDEVAL"] == "1") overpacking["state"] = "open";
            else overpacking.Remove();
            var pallets = overpacking["content"].Select(c => (string)c["sscc"]).ToList();
            if (!string.IsNullOrEmpty((string)e1["XLOCDES"]))
                foreach (var s in Data["stock"].Where(s => pallets.Contains((string)s["pallet"]))) s["location"] = e1["XLOCDES"];
            if (!string.IsNullOrEmpty((string)e1["XPALDES"])) foreach (var c in overpacking["content"]) ((JArray)Overpacking((string)e1["XPALDES"])["content"]).Add(c);
            return Ok();
        }

        // Destination of a cancelled overpacking: a location of the site, or another overpacking.
        [In("XTRANSAC,XSCAN,XPP1,XFCY")]
        static JObject XCTLCDTLOC(JObject e1, JArray e2)
        {
            string scan = (string)e1["XSCAN"];
            if (Data["locations"].Any(l => (string)l["site"] == (string)e1["XFCY"] && (string)l["code"] == scan)) return Ok(new { XLOCDES = scan, XPALDES = "" });
            if (scan != (string)e1["XPP1"] && Overpacking(scan) != null) return Ok(new { XLOCDES = "", XPALDES = scan });
            return Refuse("Destination " + scan + " inconnue");
        }

        // The pallet SSCC of a scan ("scan|scan2" when the option asks for a double scan): both codes must agree and the
        // pallet must be in stock on the site.
        [In("XTRANSAC,XSITE,XUSER,XSCAN")]
        static JObject XCODDBLSCA(JObject e1, JArray e2)
        {
            var two = ((string)e1["XSCAN"] ?? "").Split('|');
            if (two.Length == 2 && two[0] != two[1]) return Refuse("Les deux scans ne correspondent pas");
            if (!Data["stock"].Any(s => (string)s["site"] == (string)e1["XSITE"] && (string)s["pallet"] == two[0])) return Refuse("SSCC " + two[0] + " inconnu sur le site " + e1["XSITE"]);
            return Ok(new { XPALNUM = two[0] });
        }

        [In("XSITE,XROLE,XOPTION,XTYPEMB")]
        static JObject XPALSELPAC(JObject e1, JArray e2) =>
            Ok(null, Data["packagings"].Where(p => (string)p["type"] == (string)e1["XTYPEMB"]).Select(p => new { XPCK = (string)p["code"], XPCKDES = (string)p["label"] }));

        // A prepared document (XSCAN): its stock lines, each with the overpacking that holds its pallet, and the count of
        // lines already palletized.
        [In("XSCAN,XSITE,XROLE,XOPTION")]
        static JObject XPALSCANBP(JObject e1, JArray e2)
        {
            var document = Data["preparedDocuments"].FirstOrDefault(d => (string)d["number"] == (string)e1["XSCAN"] && (string)d["site"] == (string)e1["XSITE"]);
            if (document == null) return Refuse("Document " + e1["XSCAN"] + " inconnu");
            var rows = DocumentStock((string)document["number"]).Select(s =>
            {
                var row = StockRow(s);
                row["XQTYALL"] = row["XQTYSTU"] = row["XQTYUS"];
                row["XQTYPCU"] = row["XQTYUC"];
                row["XPCUSTUCOE"] = row["XCOEFF"];
                row["XLOTDET"] = row["XLOT"];
                row["XSLO"] = row["XSLOT"];
                row["XSTATUT"] = row["XSTA"];
                row["XEMPDET"] = row["XLOC"];
                row["XPP1"] = Data["overpackings"].FirstOrDefault(o => o["content"].Any(c => (string)c["sscc"] == (string)s["pallet"]))?["sscc"] ?? "";
                return row;
            }).ToList();
            var header = Header(e1);
            header["XVCRTYP"] = document["type"];
            header["XVCRNUM"] = document["number"];
            header["XNBLINRES"] = rows.Count.ToString();
            header["XNBLINPAL"] = rows.Count(r => (string)r["XPP1"] != "").ToString();
            header["columns"] = new JArray(new JArray("Article", "100", "XITMREF"), new JArray("Lot", "80", "XLOT"), new JArray("Quantité", "60", "XQTYUC"),
                new JArray("Unité", "40", "XPCU"), new JArray("Palette", "180", "XPALNUM"), new JArray("Sur-palette", "180", "XPP1"));
            return Transaction(header, rows);
        }

        static JObject Overpacking(string sscc) => Data["overpackings"].Cast<JObject>().FirstOrDefault(o => (string)o["sscc"] == sscc);

        static IEnumerable<JObject> DocumentStock(string number) =>
            Data["stock"].Cast<JObject>().Where(s => Data["preparedDocuments"].Any(d => (string)d["number"] == number && d["stock"].Any(id => (string)id == (string)s["id"])));

        // Whether the stock line's pallet is in the overpacking "scan" (StockLines: consulting an overpacking shows its content).
        static bool InOverpacking(JObject s, string scan) => (string)s["pallet"] != "" && (Overpacking(scan)?["content"].Any(c => (string)c["sscc"] == (string)s["pallet"]) ?? false);
    }
}

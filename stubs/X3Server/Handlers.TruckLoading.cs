// Stand-in of the ERP (X3) server for StockRF: the truck loading handlers (menu 012: docks, documents to load and
// their lock, allocated pallets, loading onto the truck, end of loading), from data.json's key shipments
// ({ number, site, type, customer, customerName, postalCode, city, carrier, carrierName, tour, date, pallets, loadedPallets, locked, loaded }).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace X3Server
{
    public static partial class Program
    {
        // Grid of the lines to load: [title, width, field of the XSLISALLOC row].
        static readonly string[][] LoadColumns = { new[] { "Palette", "180", "XSSCC" }, new[] { "Article", "100", "XITMREF" }, new[] { "Lot", "80", "XLOTDET" },
            new[] { "Quantité", "60", "XQTYPCU" }, new[] { "Unité", "40", "XPCU" }, new[] { "Document", "100", "XREFVCRNUM" } };

        static JObject Shipment(string number, string site) =>
            Data["shipments"].Cast<JObject>().FirstOrDefault(s => (string)s["number"] == number && (string)s["site"] == site);

        // The stock lines on the document's pallets that are not loaded yet.
        static IEnumerable<JObject> ToLoad(JObject shipment) =>
            shipment["pallets"].Except(shipment["loadedPallets"], new JTokenEqualityComparer()).SelectMany(p => StockLines((string)shipment["site"], (string)p));

        // The truck docks of the site (locations of type QUA).
        [In("XUSER,XSITE")]
        static JObject XSLISTEMPC(JObject e1, JArray e2) =>
            Ok(null, Data["locations"].Where(l => (string)l["site"] == (string)e1["XSITE"] && (string)l["type"] == "QUA").Select(l => new { XLOC = (string)l["code"] }));

        // The document scanned, with the number of stock lines left to load (0 once loaded).
        [In("XSCAN,XFCY,XEMP,XROLE,XOPTION")]
        static JObject XINFO_DOC(JObject e1, JArray e2)
        {
            var s = Shipment((string)e1["XSCAN"], (string)e1["XFCY"]);
            if (s == null) return Refuse("Document inconnu : " + e1["XSCAN"]);
            string date = DateTime.ParseExact((string)s["date"], "yyyyMMdd", CultureInfo.InvariantCulture).ToString("dd/MM/yyyy");
            return Ok(new { XCRITGRP = (string)s["tour"], XCODNUM = (string)s["number"], XCODDAT = date, XCODBPC = s["customer"] + " " + s["customerName"], XCODNAM = (string)s["customerName"],
                XCODPOSCOD = (string)s["postalCode"], XCODCTY = s["postalCode"] + " " + s["city"], XCODBPT = s["carrier"] + " " + s["carrierName"], XCODDRN = (string)s["tour"] },
                new[] { new { XVCRTYP = (string)s["type"], XVCRNUM = (string)s["number"], XSHIDAT = (string)s["date"], XBPCORD = (string)s["customer"], XBPCNAM = (string)s["customerName"],
                    XBPDPOSCOD = (string)s["postalCode"], XBPDCTY = (string)s["city"], XBPTNUM = (string)s["carrier"], XBPTNAM = (string)s["carrierName"], XNBDET = ToLoad(s).Count().ToString(), XDRN = (string)s["tour"] } });
        }

        // XCODE 2 locks the document, 1 unlocks it.
        [In("XVCRNUM,XCODE")]
        static JObject XLCKDOC(JObject e1, JArray e2)
        {
            foreach (var s in Data["shipments"].Where(s => (string)s["number"] == (string)e1["XVCRNUM"])) s["locked"] = e1["XCODE"];
            return Ok();
        }

        // The stock lines still to load of the documents of E2, one row each, under the column title rows.
        [In("XFCY,XEMPDEST,XROLE,XOPTION", "XVCRNUM")]
        static JObject XSLISALLOC(JObject e1, JArray e2)
        {
            var rows = new List<JObject>();
            foreach (var s in e2.Select(r => Shipment((string)r["XVCRNUM"], (string)e1["XFCY"])).Where(s => s != null))
                foreach (var l in ToLoad(s))
                {
                    var item = Item((string)l["item"]);
                    decimal coef = Dec(item["packUnits"].FirstOrDefault(u => (string)u["unit"] == (string)l["packUnit"])?["coef"] ?? "1");
                    rows.Add(new JObject
                    {
                        ["XSTOCOU"] = l["id"], ["XQTYALL"] = l["quantity"], ["XQTYSTU"] = l["quantity"], ["XQTYPCU"] = Num(Dec(l["quantity"]) / coef), ["XPCUSTUCOE"] = Num(coef),
                        ["XPCU"] = l["packUnit"], ["XITMREF"] = l["item"], ["XITMDES"] = item["label"], ["XSLO"] = l["sublot"], ["XLOTDET"] = l["lot"], ["XSTATUT"] = l["status"],
                        ["XREFSRF"] = "", ["XIDENT2"] = "", ["XSSCC"] = l["pallet"], ["XEMPDET"] = l["location"], ["XSERNUM"] = (string)l["serial"] ?? "", ["XREFVCRNUM"] = s["number"]
                    });
                }
            while (rows.Count < LoadColumns.Length) rows.Add(new JObject { ["XSTOCOU"] = "0" });
            for (int i = 0; i < rows.Count; i++)
            {
                rows[i]["XLIBELLES"] = i < LoadColumns.Length ? LoadColumns[i][0] : "";
                rows[i]["XLARGEURS"] = i < LoadColumns.Length ? LoadColumns[i][1] : "0";
                for (int n = 1; n <= 10; n++) rows[i]["XCOLONNE" + n] = n <= LoadColumns.Length && (string)rows[i]["XSTOCOU"] != "0" ? rows[i][LoadColumns[n - 1][2]] : "";
            }
            var header = Header(e1);
            return Ok(new { XTF = (string)header["XTF"], XPARAMDET = "", XTF128 = (string)header["XTF128"] }, rows);
        }

        // The scanned pallet's stock on the site (the app checks that it is on the document and not loaded yet).
        static JObject XTRANSACRF_11(JObject e1)
        {
            string scan = (string)e1["XSCAN"], site = (string)e1["XSITE"];
            var lines = Data["stock"].Cast<JObject>().Where(s => (string)s["site"] == site && (string)s["pallet"] == scan).ToList();
            if (lines.Count == 0) return Refuse("Palette " + scan + " inconnue sur le site " + site);
            var header = Header(e1);
            header["XLIB1"] = scan;
            header["XLIB2"] = lines[0]["location"];
            return Transaction(header, lines.Select(StockRow));
        }

        // The pallet's stock moves to the dock and the pallet counts as loaded on the document.
        [In("XUSER,XSITE,XZONE,XPALNUM,XVCRNUM,XEMPDEST")]
        static JObject XCHGCAMI(JObject e1, JArray e2)
        {
            var s = Shipment((string)e1["XVCRNUM"], (string)e1["XSITE"]);
            foreach (var l in StockLines((string)e1["XSITE"], (string)e1["XPALNUM"]).ToList()) l["location"] = e1["XEMPDEST"];
            ((JArray)s["loadedPallets"]).Add(e1["XPALNUM"]);
            return Ok();
        }

        // End of loading: the document is loaded once all its pallets are.
        [In("XVCRNUM,XFCY,XEMP")]
        static JObject XFINCHARG(JObject e1, JArray e2)
        {
            var s = Shipment((string)e1["XVCRNUM"], (string)e1["XFCY"]);
            if (!ToLoad(s).Any()) s["loaded"] = "2";
            return Ok();
        }
    }
}

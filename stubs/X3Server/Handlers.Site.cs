// Stand-in of the ERP (X3) server for StockRF: the handlers of site change, site lists, log upload and print test.
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace X3Server
{
    public static partial class Program
    {
        // Scan "SITE" or "SITE/ZONE": the user's site and zone change, with the rights of the user on that site (siteRights, else his own).
        [In("XUSER,XSCAN")]
        static JObject XCHGSITZON(JObject e1, JArray e2)
        {
            var user = User((string)e1["XUSER"]);
            string[] scan = ((string)e1["XSCAN"] ?? "").Split('/');
            var site = Site(scan[0]);
            if (user == null || site == null) return Refuse("Site inconnu : " + scan[0]);
            var zone = site["zones"].FirstOrDefault(z => (string)z["code"] == (scan.Length > 1 ? scan[1] : (string)user["zone"])) ?? site["zones"].First();
            user["site"] = site["code"];
            user["zone"] = zone["code"];
            var rights = Data["siteRights"].FirstOrDefault(r => (string)r["login"] == (string)user["login"] && (string)r["site"] == (string)site["code"]) ?? user;
            var rows = rights["forbidden"].Select(f => (object)new { XTFCINT = (string)f, XTFOPTION = "", XTFLIBOPT = "", XTFROLE = "0" })
                .Concat(rights["options"].Select(o => new { XTFCINT = "", XTFOPTION = (string)o["code"], XTFLIBOPT = (string)o["label"], XTFROLE = (string)o["role"] }));
            return Ok(new { XSITE = (string)site["code"], XNOMSITE = (string)site["name"], XZONE = (string)zone["code"], XNOMZONE = (string)zone["name"] }, rows);
        }

        // Origins and destinations: every site.
        [In("XTYPE")]
        static JObject XLISFCY(JObject e1, JArray e2) =>
            Ok(null, Data["sites"].Select(s => new { XFCY = (string)s["code"], XFCYNAM = (string)s["name"] }));

        // Segment XFICIND of a file, written to received/<XID>/<XFICREP>/<XFICNAM><XFICEXT> beside the data file (segment 1 starts the file).
        [In("XUSER,XSITE,XID,XFICREP,XFICNAM,XFICEXT,XFICIND,XFICCLB")]
        static JObject XSKRFSFIL(JObject e1, JArray e2)
        {
            string[] args = Environment.GetCommandLineArgs();
            string data = args.Length > 2 ? System.IO.Path.GetFullPath(args[2]) : System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json");
            string dir = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(data), "received", (string)e1["XID"], (string)e1["XFICREP"]);
            Directory.CreateDirectory(dir);
            string file = System.IO.Path.Combine(dir, (string)e1["XFICNAM"] + (string)e1["XFICEXT"]);
            if ((string)e1["XFICIND"] == "1") File.WriteAllText(file, (string)e1["XFICCLB"]);
            else File.AppendAllText(file, (string)e1["XFICCLB"]);
            return Ok();
        }

        // The print test is recorded in prints, with the user's site.
        [In("XUSER")]
        static JObject XTESTIMP(JObject e1, JArray e2)
        {
            var user = User((string)e1["XUSER"]);
            if (user == null) return Refuse("Utilisateur inconnu");
            e1["XSITE"] = user["site"];
            return Print("XTESTIMP", e1);
        }
    }
}

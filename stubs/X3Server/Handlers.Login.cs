// Stand-in of the ERP (X3) server for StockRF: the handlers of login, menu and option parameters.
using System.Linq;
using Newtonsoft.Json.Linq;

namespace X3Server
{
    public static partial class Program
    {
        [In("XENTWS")]
        static JObject XCONNEXCNF(JObject e1, JArray e2) => Ok(new { XRETWS = string.IsNullOrEmpty((string)e1["XENTWS"]) ? "0" : "1" });

        [In("XLOGIN,XMDP,XNXID,XNXMAC,XNXIP,XNXPOO,XVERSTD,XVERSPE,XVERNAM")]
        static JObject XCONNEXRF(JObject e1, JArray e2)
        {
            var user = User((string)e1["XLOGIN"]);
            if (user == null) return Refuse("Utilisateur inconnu");
            var site = Site((string)user["site"]);
            var zone = site["zones"].FirstOrDefault(z => (string)z["code"] == (string)user["zone"]);
            Data["connected"][(string)user["login"]] = new JObject { ["id"] = e1["XNXID"], ["ip"] = e1["XNXIP"], ["pool"] = e1["XNXPOO"] };
            var rows = user["forbidden"].Select(f => (object)new { XTFCINT = (string)f, XTFOPTION = "", XTFLIBOPT = "", XTFROLE = "0" })
                .Concat(user["options"].Select(o => new { XTFCINT = "", XTFOPTION = (string)o["code"], XTFLIBOPT = (string)o["label"], XTFROLE = (string)o["role"] }));
            return Ok(new { XCODUSER = (string)user["login"], XSITE = (string)site["code"], XNOMSITE = (string)site["name"], XZONE = (string)zone?["code"] ?? "", XNOMZONE = (string)zone?["name"] ?? "" }, rows);
        }

        [In("XUSER,XSITE")]
        static JObject XPARAMSRF(JObject e1, JArray e2)
        {
            var site = Site((string)e1["XSITE"]);
            if (User((string)e1["XUSER"]) == null || site == null) return Refuse("Utilisateur ou site inconnu");
            return Ok(new { XMULTIPRE = (string)site["multiPreparer"], XX1HOFFTIM = (string)site["idleMinutes"], XDSTEMP = (string)site["truckLocation"] });
        }

        [In("XLOGIN")]
        static JObject XDECORF(JObject e1, JArray e2)
        {
            ((JObject)Data["connected"]).Remove((string)e1["XLOGIN"] ?? "");
            return Ok();
        }

        [In("")]
        static JObject XGETMENL(JObject e1, JArray e2) =>
            Ok(new { XNBBOUPAG = (string)Data["buttonsPerPage"] }, Data["menu"].Select(m => new { XCODE = (string)m["code"], XLIB = (string)m["label"] }));

        [In("XROLE,XOPTION")]
        static JObject XOPTGETPAR(JObject e1, JArray e2)
        {
            var o = OptionParams(e1);
            if (o == null) return Refuse("Option inconnue");
            return Ok(new { XTFMOD = (string)o["XTFMOD"], XTFMODPAL = (string)o["XTFMODPAL"], XTFMVTQTYSUP = (string)o["XTFMVTQTYSUP"], XTFFLGSUS = (string)o["XTFFLGSUS"],
                XTFFLGANO = (string)o["XTFFLGANO"], XTFFLGEMB = (string)o["XTFFLGEMB"], XTFFLGDBLSCA = (string)o["XTFFLGDBLSCA"] });
        }

        [In("XROLE,XOPTION")]
        static JObject XTF128(JObject e1, JArray e2)
        {
            var o = OptionParams(e1);
            return o == null ? Refuse("Option inconnue") : Ok(new { XTF128 = (string)o["XTF128"] });
        }

        [In("")]
        static JObject XUNITS(JObject e1, JArray e2) =>
            Ok(null, Data["units"].Select(u => new { XUNIT = (string)u["code"], XUNITDES = (string)u["label"], XTYPE = (string)u["type"], XTYPCOND = (string)u["packType"], XNBDECIM = (string)u["decimals"] }));

        [In("XMENULOC")]
        static JObject XGETVALML(JObject e1, JArray e2) =>
            Ok(null, (Data["localMenus"][(string)e1["XMENULOC"] ?? ""] ?? new JArray()).Select(v => new { XCODE = (string)v["code"], XLIBELLE = (string)v["label"] }));
    }
}

// Stand-in of the ERP (X3) server for StockRF: the generic document lock (XGESLOCK), held per user in "locks".
using System.Linq;
using Newtonsoft.Json.Linq;

namespace X3Server
{
    public static partial class Program
    {
        // XSNS 2 locks the document (refused while another user holds it), 1 releases the caller's lock.
        [In("XUSER,XSITE,XVCRNUM,XABREV,XSNS")]
        static JObject XGESLOCK(JObject e1, JArray e2)
        {
            var locks = (JArray)Data["locks"];
            var held = locks.FirstOrDefault(l => (string)l["document"] == (string)e1["XVCRNUM"] && (string)l["type"] == (string)e1["XABREV"]);
            if ((string)e1["XSNS"] == "1") { if ((string)held?["user"] == (string)e1["XUSER"]) held.Remove(); return Ok(); }
            if (held != null && (string)held["user"] != (string)e1["XUSER"]) return Refuse("Document " + e1["XVCRNUM"] + " verrouillé par " + held["user"]);
            if (held == null) locks.Add(new JObject { ["type"] = e1["XABREV"], ["document"] = e1["XVCRNUM"], ["user"] = e1["XUSER"] });
            return Ok();
        }
    }
}

// Stand-in of the ERP (X3) server for StockRF: answers the SOAP calls run and getDescription of the
// app's proxy on 127.0.0.1, computing each answer from its data file (data.json) and keeping changes in memory.
// Also the stand-in of the app's update server (UpdateInfoApp.asmx and app/files), from a folder of versions.
// Usage: mono X3Server.exe <port> [data.json] [versions folder (default: "versions" beside data.json)]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace X3Server
{
    public static partial class Program
    {
        const string Path = "/soap-generic/syracuse/collaboration/syracuse/CAdxWebServiceXmlCC";
        const string UpdateNs = "http://jallarel.com/update/";
        static JObject Data;
        static string Versions;

        // Input groups of each subprogram, from the [In] attribute of its handler: E1 = scalar fields, E2 = input table columns (null: none).
        static readonly Dictionary<string, (string[] E1, string[] E2)> Inputs = new Dictionary<string, (string[], string[])>();
        static readonly Dictionary<string, Func<JObject, JArray, JObject>> Handlers = new Dictionary<string, Func<JObject, JArray, JObject>>();

        // A handler is a static method of this class named after its subprogram and marked [In].
        [AttributeUsage(AttributeTargets.Method)]
        class In : Attribute
        {
            public readonly string[] E1, E2;
            public In(string e1, string e2 = null) { E1 = e1.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries); E2 = e2?.Split(','); }
        }

        static Program()
        {
            foreach (var m in typeof(Program).GetMethods(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic))
            {
                var a = (In)Attribute.GetCustomAttribute(m, typeof(In));
                if (a == null) continue;
                Inputs[m.Name] = (a.E1, a.E2);
                Handlers[m.Name] = (Func<JObject, JArray, JObject>)Delegate.CreateDelegate(typeof(Func<JObject, JArray, JObject>), m);
            }
        }

        public static void Main(string[] args)
        {
            string data = args.Length > 1 ? args[1] : System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json");
            Data = JObject.Parse(File.ReadAllText(data));
            Versions = args.Length > 2 ? args[2] : System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(data)), "versions");
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("X3 stand-in listening on http://127.0.0.1:" + args[0] + Path);
            while (true)
            {
                var ctx = listener.GetContext();
                try { Serve(ctx); }
                catch (Exception e) { Console.WriteLine(e); ctx.Response.StatusCode = 500; }
                ctx.Response.Close();
            }
        }

        static void Serve(HttpListenerContext ctx)
        {
            if (ctx.Request.Url.AbsolutePath == "/app/UpdateInfoApp.asmx") { UpdateInfo(ctx); return; }
            if (ctx.Request.Url.AbsolutePath.StartsWith("/app/files/")) { UpdateFile(ctx); return; }
            if (ctx.Request.Url.AbsolutePath == "/data") { Reply(ctx, Data.ToString(), "application/json"); return; }
            if (ctx.Request.Url.AbsolutePath != Path) { ctx.Response.StatusCode = 404; return; }
            if (!Authenticated(ctx.Request.Headers["Authorization"]))
            {
                ctx.Response.StatusCode = 401;
                ctx.Response.AddHeader("WWW-Authenticate", "Basic realm=\"X3\"");
                return;
            }
            var doc = new XmlDocument();
            doc.Load(ctx.Request.InputStream);
            var call = doc.DocumentElement.GetElementsByTagName("Body", "http://schemas.xmlsoap.org/soap/envelope/")[0].FirstChild;
            string name = Arg(call, "publicName");
            string result;
            int status = 1;
            // An unknown public name gives status 0 with an empty result, and this stub always
            // sends an empty messages array, whereas the real web service reports the error in
            // messages.
            if (!Inputs.ContainsKey(name)) { result = ""; status = 0; }
            else if (call.LocalName == "getDescription") result = Description(name);
            else result = Run(name, Arg(call, "inputXml")).ToString(Newtonsoft.Json.Formatting.None);
            // The call context's codeLang is only written to the log: replies here are the same
            // for every language, whereas the real server runs the call in that language.
            Console.WriteLine(call.LocalName + " " + name + " " + Arg(call, "inputXml") + " -> " + result + " lang=" + doc.SelectSingleNode("//*[local-name()='codeLang']")?.InnerText);
            Reply(ctx,
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:soapenc=\"http://schemas.xmlsoap.org/soap/encoding/\" " +
                "xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:wss=\"http://www.adonix.com/WSS\">" +
                "<soap:Body soap:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\"><wss:" + call.LocalName + "Response><" + call.LocalName + "Return xsi:type=\"wss:CAdxResultXml\">" +
                "<messages xsi:type=\"soapenc:Array\" soapenc:arrayType=\"wss:CAdxMessage[0]\"/><resultXml xsi:type=\"xsd:string\">" + SecurityElement.Escape(result) + "</resultXml>" +
                "<status xsi:type=\"xsd:int\">" + status + "</status><technicalInfos xsi:type=\"wss:CAdxTechnicalInfos\"/></" + call.LocalName + "Return></wss:" + call.LocalName + "Response></soap:Body></soap:Envelope>");
        }

        // Update server: GetUpdateInfoByType answers the newest <vertical>_<a.b.c.d>.<type> in <versions>/<vertical>/<folder>/<type>/, "" when none.
        static void UpdateInfo(HttpListenerContext ctx)
        {
            var doc = new XmlDocument();
            doc.Load(ctx.Request.InputStream);
            var call = doc.GetElementsByTagName("GetUpdateInfoByType", UpdateNs)[0];
            string type = Arg(call, "type"), vertical = Arg(call, "verticalName");
            string dir = System.IO.Path.Combine(Versions, vertical, Arg(call, "folderName"), type);
            string newest = (Directory.Exists(dir) ? Directory.GetFiles(dir, vertical + "_*." + type) : new string[0])
                .Select(f => Version.TryParse(System.IO.Path.GetFileNameWithoutExtension(f).Substring(vertical.Length + 1), out var v) ? v : null)
                .Where(v => v != null).Max()?.ToString() ?? "";
            Console.WriteLine("GetUpdateInfoByType " + dir + " -> " + newest);
            Reply(ctx, "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" +
                "<GetUpdateInfoByTypeResponse xmlns=\"" + UpdateNs + "\"><GetUpdateInfoByTypeResult>" + newest + "</GetUpdateInfoByTypeResult></GetUpdateInfoByTypeResponse></soap:Body></soap:Envelope>");
        }

        // Update server: the file app/files/<vertical>/<folder>/<type>/<file> of the versions folder.
        static void UpdateFile(HttpListenerContext ctx)
        {
            string file = System.IO.Path.Combine(Versions, Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath.Substring("/app/files/".Length)));
            Console.WriteLine("GET " + file);
            if (!File.Exists(file)) { ctx.Response.StatusCode = 404; return; }
            byte[] bytes = File.ReadAllBytes(file);
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        static void Reply(HttpListenerContext ctx, string text, string type = "text/xml")
        {
            byte[] body = Encoding.UTF8.GetBytes(text);
            ctx.Response.ContentType = type + "; charset=utf-8";
            ctx.Response.OutputStream.Write(body, 0, body.Length);
        }

        static string Arg(XmlNode call, string name) => call.ChildNodes.Cast<XmlNode>().FirstOrDefault(n => n.LocalName == name)?.InnerText;

        static bool Authenticated(string header)
        {
            if (header == null || !header.StartsWith("Basic ")) return false;
            string[] up = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6))).Split(new[] { ':' }, 2);
            return up.Length == 2 && User(up[0])?["password"]?.ToString() == up[1];
        }

        static string Description(string name)
        {
            var (e1, e2) = Inputs[name];
            var sb = new StringBuilder("<ADXDESC><PRG NAME=\"" + name + "\"/><GRP NAME=\"E1\" DIM=\"1\">");
            foreach (string f in e1) sb.Append("<FLD NAME=\"" + f + "\"/>");
            sb.Append("</GRP>");
            if (e2 != null)
            {
                sb.Append("<GRP NAME=\"E2\" DIM=\"50\">");
                foreach (string f in e2) sb.Append("<FLD NAME=\"" + f + "\"/>");
                sb.Append("</GRP>");
            }
            return sb.Append("</ADXDESC>").ToString();
        }

        static JObject Run(string name, string inputXml)
        {
            string json = inputXml.Trim();
            if (json.StartsWith("<?xml")) json = json.Substring(json.IndexOf("?>") + 2);
            var input = JObject.Parse(json);
            return Handlers[name]((JObject)input["E1"] ?? new JObject(), (JArray)input["E2"] ?? new JArray());
        }

        // Reply helpers: S1 = XCODRET, XMESRET and the given fields; S2 = the given rows (if any). All values are strings.
        static JObject Ok(object fields = null, IEnumerable<object> rows = null)
        {
            var s1 = new JObject { ["XCODRET"] = "0", ["XMESRET"] = "" };
            if (fields != null) s1.Merge(JObject.FromObject(fields));
            var reply = new JObject { ["S1"] = s1 };
            if (rows != null) reply["S2"] = new JArray(rows.Select(JObject.FromObject));
            return reply;
        }

        static JObject Refuse(string message) => new JObject { ["S1"] = new JObject { ["XCODRET"] = "1", ["XMESRET"] = message } };

        static JObject User(string login) => Data["users"].Cast<JObject>().FirstOrDefault(u => (string)u["login"] == login);

        static JObject Site(string code) => Data["sites"].Cast<JObject>().FirstOrDefault(s => (string)s["code"] == code);

        static JObject OptionParams(JObject e1) =>
            Data["optionParams"].Cast<JObject>().FirstOrDefault(o => (string)o["role"] == (string)e1["XROLE"] && (string)o["option"] == (string)e1["XOPTION"]);
    }
}

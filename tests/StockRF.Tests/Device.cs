using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using com.jallarel.dotnet.stockrf.xamarin.android;
using StockRF.Device;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace StockRF.Tests
{
    // A job test's setting: the X3 stand-in on a free loopback port, a new device folder whose access
    // configuration points at it, and the app started from MainActivity on the device's terminal.
    public sealed class Device : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "stockrf-test-" + Guid.NewGuid().ToString("N"));
        public readonly int Port;
        public readonly Terminal Terminal;
        readonly Process server;
        readonly StringWriter serverLog = new StringWriter();

        public Device()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "X3Server.exe");
            server = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + Port) { UseShellExecute = false, RedirectStandardOutput = true });
            server.OutputDataReceived += (s, e) => { lock (serverLog) serverLog.WriteLine(e.Data); };
            server.BeginOutputReadLine();
            for (int i = 0; i < 100 && !ServerLog.Contains("listening"); i++) Thread.Sleep(100);
            Directory.CreateDirectory(Path.Combine(Folder, "sdcard", "Download"));
            File.WriteAllText(Path.Combine(Folder, "sdcard", "Download", "StockRFConfig.xml"),
                "<config><access url=\"http://127.0.0.1:" + Port + "\" alias=\"X3\"/><language lan=\"fr-FR\"/><language lan=\"en-US\"/></config>");
            Terminal = new Terminal(typeof(MainActivity).Assembly, Folder);
        }

        /// <summary>The stand-in's data as it is now (its changes are kept in memory).</summary>
        public Newtonsoft.Json.Linq.JObject Data() =>
            Newtonsoft.Json.Linq.JObject.Parse(new WebClient { Encoding = System.Text.Encoding.UTF8 }.DownloadString("http://127.0.0.1:" + Port + "/data"));

        public string ServerLog { get { lock (serverLog) return serverLog.ToString(); } }

        public string Start() => Terminal.Start();

        /// <summary>Runs the command whose element is found by its text, e.g. Run("tap", "Connexion").</summary>
        public string Run(string verb, string element, string argument = "")
        {
            int n = Terminal.Find(element);
            Assert.True(n > 0, "no element '" + element + "' on:\n" + Terminal.Screen());
            return Terminal.Run(verb + " " + n + " " + argument);
        }

        /// <summary>Types the login, then the password, whose Enter connects.</summary>
        public string Login(string login, string password)
        {
            Start();
            Run("type", "LoginEntry", login);
            return Run("type", "PasswordEntry", password);
        }

        public void Dispose()
        {
            try { server.Kill(); } catch (InvalidOperationException) { }
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}

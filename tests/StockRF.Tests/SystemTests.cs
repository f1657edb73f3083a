/*
 * Checks jobs reached from the menu and the update check at login, through the app's screens, the
 * server data and the file system. Configure writes the app's XML config under the device folder
 * before login. Tests use it to turn on the print button or to point the update check at an
 * UpdateServer, which is a second server process with its own folder of application files.
 * VersionRule subclasses UpdateService so that its version rule can run without a device, fed by
 * the cases of the theory.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using com.jallarel.dotnet.stocksrf.models;
using com.jallarel.dotnet.stocksrf.models.factories;
using com.jallarel.dotnet.stocksrf.services;
using Xunit;

namespace StockRF.Tests
{
    // Session jobs from the menu (site change, log upload, print test) and the update check at login.
    public class SystemTests
    {
        /// <summary>
        /// Each test calls this before Login, so the app reads the config when it logs in. The
        /// access url points the app at this device's server port, and more is inserted as extra
        /// elements inside config.
        /// </summary>
        static void Configure(Device device, string more) =>
            File.WriteAllText(Path.Combine(device.Folder, "sdcard", "Download", "StockRFConfig.xml"),
                "<config><access url=\"http://127.0.0.1:" + device.Port + "\" alias=\"X3\"/><language lan=\"fr-FR\"/>" + more + "</config>");

        [Fact]
        public void Site_change_moves_the_user_to_the_new_site_with_its_role_options()
        {
            using (var device = new Device())
            {
                device.Login("JDOE", "jdoe");
                device.Run("tap", "Changement de site");
                device.Run("type", "ScanEntry", "FR012");
                string changed = device.Run("tap", "ButtonOk");
                // Labels are found by their index on screen: [10] now shows FR012 and [12] shows
                // Z1.
                Assert.Contains("[10] Label: FR012", changed);
                Assert.Contains("[12] Label: Z1", changed);

                string menu = device.Run("tap", "ButtonEnd");
                Assert.Contains("Page: FR012 / Z1 (MenuPage)", menu);
                // At FR012 JDOE has one stock option (two at FR011, which open the sub-menu).
                Assert.Contains("(StockConsultationScanPage)", device.Run("tap", "Consultation stock"));
                // The new site is saved for the user in the server data, not only shown on screen.
                var user = device.Data()["users"].First(u => (string)u["login"] == "JDOE");
                Assert.Equal("FR012", (string)user["site"]);
            }
        }

        [Fact]
        public void An_unknown_or_empty_site_is_refused_and_the_user_stays_on_his_site()
        {
            using (var device = new Device())
            {
                device.Login("JDOE", "jdoe");
                device.Run("tap", "Changement de site");
                device.Run("type", "ScanEntry", "FR099");
                string refused = device.Run("tap", "ButtonOk");
                // The server's reason is carried inside the app's own error message.
                Assert.Contains("Alert: Erreur - Erreur de changement de site : Site inconnu : FR099", refused);

                device.Terminal.Run("answer accept");
                device.Run("type", "ScanEntry", "");
                Assert.Contains("Alert: Erreur - Scan manquant", device.Run("tap", "ButtonOk"));
                device.Terminal.Run("answer accept");
                // After both refusals the menu still shows FR011, and the user's stored site is
                // still FR011.
                Assert.Contains("Page: FR011 / Z1 (MenuPage)", device.Run("tap", "ButtonEnd"));
                Assert.Equal("FR011", (string)device.Data()["users"].First(u => (string)u["login"] == "JDOE")["site"]);
            }
        }

        [Fact]
        public void Send_log_uploads_a_log_file_in_segments_then_deletes_it()
        {
            using (var device = new Device())
            {
                // The app's log folder (MyDocuments) is shared by every run on this machine: the test sends a log file of its own.
                string log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "segments-" + Guid.NewGuid().ToString("N") + ".log");
                // Each line has 8 fixed characters, 1 to 5 digits and a newline, so the file holds
                // 1,388,890 characters. At 524,288 characters per segment that makes 3 segments.
                // The é takes two bytes in UTF-8, so the byte count and the character count
                // differ.
                File.WriteAllText(log, string.Concat(Enumerable.Range(0, 100000).Select(i => "ligne é " + i + "\n"))); // 3 segments of 512K characters
                try
                {
                    // Login returns the menu screen, and without the debug config the print button
                    // is not on it.
                    Assert.DoesNotContain("ButtonPrint", device.Login("JDOE", "jdoe")); // print option off
                    string list = device.Run("tap", "ButtonSendLog");
                    Assert.Contains("Label: StockRF.Android_", list); // the log service's file
                    // Keeps the file count so the test can later check that the list shrinks by
                    // one after the delete.
                    int rows = int.Parse(System.Text.RegularExpressions.Regex.Match(list, @"FileList: (\d+) rows").Groups[1].Value);
                    // Finds the row of the test's file by its name label and taps the index just
                    // before it, which is the check box, to select the file.
                    Assert.Contains("CheckBox: on", device.Terminal.Run("tap " + (device.Terminal.Find(Path.GetFileName(log)) - 1)));
                    // Sharing uploads the selected file and shows 100 % when it is done.
                    Assert.Contains("100 %", device.Run("tap", "ShareBtnStyle"));

                    string received = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "received");
                    // The upload must arrive whole: the only file with that name under the
                    // received folder must have the same text. The folder is removed even if the
                    // check fails.
                    try { Assert.Equal(File.ReadAllText(log), File.ReadAllText(Directory.GetFiles(received, Path.GetFileName(log), SearchOption.AllDirectories).Single())); }
                    finally { Directory.Delete(received, true); }

                    device.Run("tap", "DeleteButtonStyle");
                    // Delete asks first. Once it is accepted, the list loses one row and the file
                    // is gone from disk.
                    Assert.Contains("FileList: " + (rows - 1) + " rows", device.Terminal.Run("answer accept"));
                    Assert.False(File.Exists(log));
                }
                finally { File.Delete(log); }
            }
        }

        [Fact]
        public void Print_button_sends_a_print_test_to_the_server()
        {
            using (var device = new Device())
            {
                // Turns the print button on before login, so the menu shows it.
                Configure(device, "<debug printButtonDisplayed=\"true\"/>");
                device.Login("JDOE", "jdoe");

                Assert.Contains("Alert:  - Test d'impression envoyé", device.Run("tap", "ButtonPrint"));
                // Single also checks that the tap sent exactly one print request.
                var request = device.Data()["prints"].Single();
                Assert.Equal("XTESTIMP", (string)request["call"]);
                Assert.Equal("JDOE", (string)request["XUSER"]);
                Assert.Equal("FR011", (string)request["XSITE"]);
            }
        }

        // A second stand-in process as update server, answering from a temporary versions folder holding the given versions.
        sealed class UpdateServer : IDisposable
        {
            /// <summary>
            /// The folder name is unique per instance, so every server started gets a folder of its
            /// own.
            /// </summary>
            public readonly string Versions = Path.Combine(Path.GetTempPath(), "stockrf-versions-" + Guid.NewGuid().ToString("N"));
            public readonly string Url;
            readonly Process process;

            public UpdateServer(params string[] versions)
            {
                // Files sit under StockRF/X3/apk and are named StockRF_<version>.apk. Each holds
                // the same 10000 bytes, so a download can be compared byte for byte.
                string dir = Path.Combine(Versions, "StockRF", "X3", "apk");
                Directory.CreateDirectory(dir);
                foreach (string v in versions) File.WriteAllBytes(Path.Combine(dir, "StockRF_" + v + ".apk"), Enumerable.Range(0, 10000).Select(i => (byte)(i * 7)).ToArray());
                // Binding to port 0 lets the system pick a free loopback port. The port is read,
                // then released for the server process to use.
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                string bin = AppDomain.CurrentDomain.BaseDirectory;
                // Starts the server with its port, the data file and the versions folder. Standard
                // output is redirected so that its first line can be read.
                process = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(bin, "X3Server.exe") + "\" " + port + " \"" + Path.Combine(bin, "data.json") + "\" \"" + Versions + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
                // Blocks until the server writes its first line, so the constructor returns only
                // once the server can answer.
                process.StandardOutput.ReadLine();
                Url = "http://127.0.0.1:" + port;
            }

            public void Dispose()
            {
                // Kills the process before deleting the folder it serves from.
                process.Kill();
                Directory.Delete(Versions, true);
            }
        }

        [Fact]
        public void A_newer_version_accepted_is_downloaded_and_installed_instead_of_logging_in()
        {
            // Declared last, the device is disposed first, and the update server after it.
            using (var update = new UpdateServer("1.5.0.0", "2.0.0.0"))
            using (var device = new Device())
            {
                Configure(device, "<update url=\"" + update.Url + "\"/>");
                string question = device.Login("JDOE", "jdoe");
                Assert.Contains("Alert: Mise à jour disponible : 2.0.0.0 - Voulez-vous mettre à jour l'application ?", question);

                string screen = device.Terminal.Run("answer accept");
                // The terminal reports the install request as an intent line, and exactly one such
                // line is expected.
                string install = screen.Split('\n').Single(l => l.StartsWith("* intent android.intent.action.INSTALL_PACKAGE"));
                Assert.Contains("StockRF_2.0.0.0.apk application/vnd.android.package-archive", install);
                // The downloaded file's path follows " file " on that line. The file is deleted
                // after the byte comparison, even if the comparison fails.
                string file = install.Substring(install.IndexOf(" file ") + 6).Trim();
                try { Assert.Equal(File.ReadAllBytes(Path.Combine(update.Versions, "StockRF", "X3", "apk", "StockRF_2.0.0.0.apk")), File.ReadAllBytes(file)); }
                finally { File.Delete(file); }
                Assert.Contains("(LoginPage2)", screen);
                // Installing takes the place of the login, so the user is not recorded as
                // connected.
                Assert.Null(device.Data()["connected"]["JDOE"]);
            }
        }

        [Fact]
        public void Login_goes_on_when_the_server_has_the_same_version_or_the_update_is_declined()
        {
            using (var update = new UpdateServer("1.0.0.0"))
            using (var device = new Device())
            {
                Configure(device, "<update url=\"" + update.Url + "\"/>");
                // No update question comes up, and login goes straight to the menu.
                Assert.Contains("Page: FR011 / Z1 (MenuPage)", device.Login("JDOE", "jdoe"));
            }
            using (var update = new UpdateServer("2.0.0.0"))
            using (var device = new Device())
            {
                Configure(device, "<update url=\"" + update.Url + "\"/>");
                Assert.Contains("Alert: Mise à jour disponible", device.Login("JDOE", "jdoe"));
                // Declining the update lets the login go on to the menu.
                Assert.Contains("Page: FR011 / Z1 (MenuPage)", device.Terminal.Run("answer cancel"));
            }
        }

        // Reaches the version rule of UpdateService, given the update server's reply.
        class VersionRule : UpdateService
        {
            /// <summary>
            /// Passes null to the base and builds the running application file itself, so only the
            /// version rule is exercised.
            /// </summary>
            public VersionRule(string specificName, string current) : base(null)
            {
                CurrentApplicationFile = ApplicationFileFactory.New(ApplicationFile.Types.apk, "StockRF", specificName, "X3");
                string[] v = current.Split('+');
                CurrentApplicationFile.VerticalVersion = new Version(v[0]);
                if (v.Length > 1) CurrentApplicationFile.SpecificVersion = new Version(v[1]);
            }

            /// <summary>
            /// Parses the raw reply into an application file, then asks the base whether it should
            /// replace the running one.
            /// </summary>
            public bool Installs(string reply) => IsNewVersionToInstall(CurrentApplicationFile, GetApplicationFileFromRawVersion(reply));
        }

        [Theory]
        [InlineData("", "1.0.0.0", "2.0.0.0", true)]
        [InlineData("", "1.0.0.0", "1.0.0.0", false)]
        [InlineData("", "2.0.0.0", "1.0.0.0", true)] // the server's version is the one to run: an older one counts too
        [InlineData("", "1.0.0.0", "0.9.0.0", false)] // major 0: no release
        [InlineData("", "1.0.0.0", "2.0", false)] // not a.b.c.d
        [InlineData("", "1.0.0.0", "", false)] // none on the server
        [InlineData("nl", "1.0.0.0+1.0.0.0", "1.0.0.0+1.0.0.1", true)]
        [InlineData("nl", "1.0.0.0+1.0.0.1", "1.0.0.0+1.0.0.1", false)]
        public void A_version_is_installed_when_the_server_reply_differs_from_the_running_one(string specific, string current, string reply, bool installs)
        {
            Assert.Equal(installs, new VersionRule(specific, current).Installs(reply));
        }
    }
}

/*
 * Checks where the app gets its configuration and how the configuration page edits it, in two
 * ways. The UI tests drive a Device: OpenConfig logs in as CONFIG to reach the configuration page,
 * edits are saved back to the login page, and the tests then read the login page, the menu or the
 * server log. The direct tests build ConfigurationService and its loaders themselves, point
 * STOCKRF_DEVICE_DIR at a per-test temporary folder, feed XML through the in-memory Files and
 * gather error texts in Log. Preferences is process-wide state, so the precedence test clears it
 * between steps to reach the next source down.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stockrf.xamarin.android.services;
using com.jallarel.dotnet.stocksrf.config.services;
using com.jallarel.dotnet.stocksrf.logs;
using com.jallarel.dotnet.stocksrf.services.interfaces;
using Xamarin.Essentials;
using Xunit;

namespace StockRF.Tests
{
    // The configuration (login CONFIG), the language at login, the managed configuration, and where the start reads its configuration.
    public class ConfigTests : IDisposable
    {
        /// <summary>
        /// Random name, so each test gets its own folder: xUnit builds a new ConfigTests for every
        /// test, and only the direct tests create the folder, through NewDeviceFolder.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "stockrf-config-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // The UI tests never create the folder; the DirectoryNotFoundException that Delete
            // then throws is an IOException, so it is swallowed along with a folder still in use.
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }

        /// <summary>
        /// Starts the app, types CONFIG as the login and taps the config button; the returned
        /// screen is the configuration page, which callers may assert on or ignore.
        /// </summary>
        static string OpenConfig(Device device)
        {
            device.Start();
            device.Run("type", "LoginEntry", "CONFIG");
            return device.Run("tap", "ButtonConfig");
        }

        [Fact]
        public void Config_saves_the_options_to_preferences_which_a_restart_reads_before_the_xml_file()
        {
            using (var device = new Device())
            {
                OpenConfig(device);
                // The tap goes to the element numbered just before the option's label, where its
                // checkbox sits.
                device.Terminal.Run("tap " + (device.Terminal.Find("Afficher l'option mot de passe") - 1));
                device.Terminal.Run("tap " + (device.Terminal.Find("Afficher le bouton") - 1));
                // Option 4 of the level picker is Debug, as the reopened page shows.
                device.Run("select", "Picker Niveau", "4");
                device.Run("type", "ScanEntry", "http://127.0.0.1:" + device.Port);
                // Saving returns to the login page, where the ticked password option adds the
                // show/hide button.
                Assert.Contains("VisibleHideBtnStyle", device.Run("tap", "SaveButtonStyle"));

                // An XML file with another alias is written after the save; the reopened page
                // still shows the old access and the saved options, so preferences are read before
                // this file.
                File.WriteAllText(Path.Combine(device.Folder, "sdcard", "Download", "StockRFConfig.xml"), Xml("OTHER"));
                string config = OpenConfig(device);
                Assert.Contains("Picker Serveur: X3 ", config);
                Assert.Contains("Picker Niveau: Debug", config);
                // Exactly two lines hold a checked checkbox: both options stayed ticked.
                Assert.Equal(2, config.Split('\n').Count(l => l.Contains("CheckBox: on")));
                Assert.Contains("ScanEntry \"\": http://127.0.0.1:" + device.Port, config);

                // A login after the restart still reaches the menu, and the server sees the
                // GetUpdateInfoByType call.
                string menu = device.Login("JDOE", "jdoe");
                Assert.Contains("ButtonPrint", menu);
                Assert.Contains("GetUpdateInfoByType", device.ServerLog);
            }
        }

        [Fact]
        public void Server_accesses_are_added_edited_and_deleted_and_one_without_alias_or_url_is_refused()
        {
            using (var device = new Device())
            {
                OpenConfig(device);
                device.Run("tap", "ButtonEditAccessList");
                device.Run("tap", "NewButtonStyle");
                // With both fields empty the alias is reported first; only once it is typed does
                // the missing url come up, and each alert must be accepted before the page answers
                // again.
                Assert.Contains("Alert: Erreur - Alias obligatoire", device.Run("tap", "SaveButtonStyle"));
                device.Terminal.Run("answer accept");
                device.Run("type", "AliasEntry", "TEST");
                Assert.Contains("Alert: Erreur - Url obligatoire", device.Run("tap", "SaveButtonStyle"));
                device.Terminal.Run("answer accept");
                device.Run("type", "UrlEntry", "http://test.local:8124");
                // Two rows: the preset access from the device's XML file plus TEST.
                Assert.Contains("2 rows", device.Run("tap", "SaveButtonStyle"));

                // Taps the element just before the row's label to open TEST for editing; the
                // rename to TEST2 keeps its url.
                device.Terminal.Run("tap " + (device.Terminal.Find("Label: TEST") - 1));
                device.Run("type", "AliasEntry", "TEST2");
                device.Run("tap", "SaveButtonStyle");
                // The remove button asks about the preset access, which is then deleted, leaving
                // TEST2 alone.
                Assert.Contains("Confirmation - X3", device.Run("tap", "RemoveBtnStyle"));
                device.Terminal.Run("answer accept");
                device.Run("tap", "EndButtonStyle");
                string login = device.Run("tap", "SaveButtonStyle");

                // Line endings are normalised, and the '[' right after entry 1 shows no second
                // entry follows in the picker.
                Assert.Contains("Picker Serveur: TEST2 (http://test.local:8124)\n     1. TEST2 (http://test.local:8124)\n[", login.Replace("\r", ""));
            }
        }

        [Fact]
        public void An_access_url_typed_without_its_scheme_logs_in_over_http()
        {
            using (var device = new Device())
            {
                OpenConfig(device);
                device.Run("tap", "ButtonEditAccessList");
                // Opens the preset access and retypes its url with no scheme, still pointing at
                // the test server.
                device.Terminal.Run("tap " + (device.Terminal.Find("Label: X3") - 1));
                device.Run("type", "UrlEntry", "127.0.0.1:" + device.Port);
                device.Run("tap", "SaveButtonStyle");
                device.Run("tap", "EndButtonStyle");
                device.Run("tap", "SaveButtonStyle");

                // Reaching the menu shows the connection went over http.
                Assert.Contains("(MenuPage)", device.Login("JDOE", "jdoe"));
            }
        }

        [Fact]
        public void Languages_are_added_and_deleted_and_the_login_picker_lists_them()
        {
            using (var device = new Device())
            {
                OpenConfig(device);
                device.Run("tap", "ButtonEditLanguageList");
                device.Run("tap", "NewButtonStyle");
                // Option 3 of the language picker adds español, the entry that remains at the end.
                device.Run("select", "Picker Langue", "3");
                device.Run("tap", "SaveButtonStyle");
                // The element just after the English row is its delete control; the tap asks for
                // confirmation naming the language.
                Assert.Contains("Confirmation - ENG English (United States)", device.Terminal.Run("tap " + (device.Terminal.Find("ENG English") + 1)));
                device.Terminal.Run("answer accept");
                device.Run("tap", "EndButtonStyle");
                string login = device.Run("tap", "SaveButtonStyle");

                // Only French and Spanish remain, in that order, with nothing after entry 2.
                Assert.Contains("Picker Langue: français (France)\n     1. français (France)\n     2. español (España)\n[", login.Replace("\r", ""));
            }
        }

        [Fact]
        public void The_language_chosen_at_login_becomes_the_app_language_and_goes_to_the_server_as_its_3_letter_code()
        {
            using (var device = new Device())
            {
                device.Start();
                // Option 2 is English; typing the password connects, so no tap is needed.
                device.Run("select", "Picker Langue", "2");
                device.Run("type", "LoginEntry", "JDOE");
                device.Run("type", "PasswordEntry", "jdoe");

                Assert.Equal("en-US", Config.SelectedLanguage.Name);
                // Keeps the server log lines that begin with 'run '.
                var calls = device.ServerLog.Split('\n').Where(l => l.StartsWith("run ")).ToList();
                // Without this check, Assert.All below would pass on an empty list of calls.
                Assert.Contains(calls, l => l.StartsWith("run XCONNEXRF "));
                // Every call carries the three-letter code ENG, not the en-US culture name.
                Assert.All(calls, l => Assert.EndsWith(" lang=ENG", l.TrimEnd()));
            }
        }

        [Fact]
        public void English_picked_at_login_translates_the_login_page_and_the_menu_and_french_picked_again_puts_them_back()
        {
            using (var device = new Device())
            {
                device.Start();
                // Picking English relabels the login button at once, before any login.
                Assert.Contains("Button: Log in", device.Run("select", "Picker Langue", "2"));
                device.Run("type", "LoginEntry", "JDOE");
                Assert.Contains("Button: Log out", device.Run("type", "PasswordEntry", "jdoe"));

                device.Run("tap", "Log out");
                device.Terminal.Run("answer accept");
                // The picker is now found by its English label; option 1 switches back to French.
                Assert.Contains("Button: Connexion", device.Run("select", "Picker Language", "1"));
                device.Run("type", "LoginEntry", "JDOE");
                Assert.Contains("Button: Déconnexion", device.Run("type", "PasswordEntry", "jdoe"));
            }
        }

        [Fact]
        public void Started_as_an_Android_10_device_the_app_reads_its_xml_file_from_the_media_store_and_logs_in()
        {
            using (var device = new Device())
            {
                File.WriteAllText(Path.Combine(device.Folder, "sdk_int"), "29");
                Assert.StartsWith("content://", new FileAccessServiceAndroid().GetExternalPath());

                // The login page lists the preset access with the test server's port, so the XML
                // was read through that path.
                Assert.Contains("Picker Serveur: X3 (http://127.0.0.1:" + device.Port + ")", device.Start());
                Assert.Contains("(MenuPage)", device.Login("JDOE", "jdoe"));
            }
        }

        [Fact]
        public void Managed_restrictions_come_first_at_start_and_are_saved_to_preferences()
        {
            using (var device = new Device())
            {
                string restrictions = Path.Combine(device.Folder, "restrictions.txt");
                // AccessKey holds url|alias pairs separated by ';', giving MDM first and MDM2
                // second; PasswordCheckDisplayedKey=true shows the password button.
                File.WriteAllText(restrictions, "AccessKey=http://127.0.0.1:" + device.Port + "|MDM;http://backup.local|MDM2\nPasswordCheckDisplayedKey=true\n");
                string login = device.Start();
                Assert.Contains("Picker Serveur: MDM (http://127.0.0.1:" + device.Port + ")", login);
                Assert.Contains("2. MDM2 (http://backup.local)", login);
                Assert.Contains("4. português (Portugal)", login); // no languages pushed: the default ones
                Assert.Contains("VisibleHideBtnStyle", login);

                // With the restrictions gone, Login restarts the app, which still uses MDM, read
                // back from preferences, and sends it to the server as XNXPOO.
                File.Delete(restrictions);
                Assert.Contains("Page: FR011 / Z1 (MenuPage)", device.Login("JDOE", "jdoe"));
                Assert.Contains("\"XNXPOO\":\"MDM\"", device.ServerLog);
            }
        }

        /// <summary>
        /// Keeps the messages of both Error overloads in call order and drops every other level, so
        /// tests can compare the exact error texts.
        /// </summary>
        class Log : ILogService
        {
            public readonly List<string> Errors = new List<string>();
            public void Initialize(Assembly assembly) { }
            public void Error(string message) => Errors.Add(message);
            public void Error(Exception exception, string message) => Errors.Add(message);
            public void Info(string message) { }
            public void Warn(string message) { }
            public void Trace(string message) { }
            public void Flush() { }
            public void SetLogLevel(string traceLevel) { }
        }

        /// <summary>
        /// ReadFile ignores the file name and returns Internal for the internal path and External
        /// for any other; writes and exports are dropped, and permission is never needed.
        /// </summary>
        class Files : IFileAccessService
        {
            /// <summary>
            /// A null field reads as a missing file, and text that is not valid XML as an
            /// unreadable one.
            /// </summary>
            public string Internal, External;
            public bool IsPermissionNeeded() => false;
            public string ReadFile(string directory, string filename) => directory == "internal" ? Internal : External;
            public void WriteFile(string directory, string filename, string content) { }
            public string GetInternalPath() => "internal";
            public string GetExternalPath() => "external";
            public void ExportFiles(string directory, IEnumerable<FileInfo> files) { }
            public void ExportFile(string directory, FileInfo file) { }
        }

        // The rule tests below run the classes straight, over a device folder of their own (preferences, restrictions).
        string NewDeviceFolder()
        {
            // Process-wide variable naming the device folder; the assembly runs tests one at a
            // time, so no other test sees it switch.
            Environment.SetEnvironmentVariable("STOCKRF_DEVICE_DIR", folder);
            return Directory.CreateDirectory(folder).FullName;
        }

        static string Xml(string alias, string more = "") => "<config><access url=\"http://" + alias + "\" alias=\"" + alias + "\"/>" + more + "</config>";

        [Fact]
        public void The_configuration_comes_from_managed_then_preferences_then_xml_then_defaults()
        {
            string folder = NewDeviceFolder();
            var files = new Files { External = Xml("XML") };
            // A new service for every load, so each call reads the sources afresh; files is
            // shared, so a change to External is seen by the next load.
            ConfigurationService New() => new ConfigurationService(new Log(), files, new ManagedConfigurationServiceAndroid());

            // A single managed access, which wins over the XML access.
            File.WriteAllText(Path.Combine(folder, "restrictions.txt"), "AccessKey=http://mdm|MDM");
            Assert.Equal("MDM", New().LoadConfiguration().Accesses.Single().Alias);
            File.Delete(Path.Combine(folder, "restrictions.txt"));
            // With the restrictions deleted MDM still comes back, because the previous load saved
            // it to preferences.
            Assert.Equal("MDM", New().LoadConfiguration().Accesses.Single().Alias);

            Preferences.Clear();
            Assert.Equal("XML", New().LoadConfiguration().Accesses.Single().Alias);
            files.External = null;
            // The XML file is now missing, yet XML comes back from the preferences the last load
            // saved.
            Assert.Equal("XML", New().LoadConfiguration().Accesses.Single().Alias);

            Preferences.Clear();
            // With preferences and XML both empty the defaults apply.
            var defaults = New().LoadConfiguration();
            Assert.Empty(defaults.Accesses);
            Assert.Equal(new[] { "fr-FR", "en-US", "es-ES", "pt-PT" }, defaults.Languages.Select(l => l.Name));
            Assert.Equal("Info", defaults.TraceLevel);
            // The defaults are not written to preferences: no LanguageKey01 entry exists.
            Assert.False(Preferences.ContainsKey("LanguageKey01"));
        }

        [Fact]
        public void A_missing_or_unreadable_xml_file_gives_the_defaults_and_the_internal_file_comes_before_the_external_one()
        {
            NewDeviceFolder();
            var log = new Log();
            var files = new Files { External = "<config><access url=" };
            // The truncated XML cannot be parsed; ConfigurationService logs it and falls back to
            // the defaults, with no access, rather than throwing.
            Assert.Empty(new ConfigurationService(log, files, new ManagedConfigurationServiceAndroid()).LoadConfiguration().Accesses);
            files.External = null;
            // A null file is reported as absent, logging a second, different error.
            Assert.False(new ConfigurationLoaderByXml(log, files).IsConfigurationExists());
            Assert.Equal(new[] { "Fichier de configuration incorrect", "Fichier de configuration introuvable" }, log.Errors);

            files.Internal = Xml("INTERNAL", "<debug traceLevel=\"Debug\" passwordCheckDisplayed=\"True\"/><language lan=\"de-DE\"/>");
            files.External = Xml("EXTERNAL");
            // Both files are set; the internal file's access wins.
            var config = new ConfigurationLoaderByXml(log, files).LoadConfiguration();
            Assert.Equal("INTERNAL", config.Accesses.Single().Alias);
            Assert.Equal("fr-FR", config.Languages.Single().Name); // German is not supported: fr-FR stands in
            Assert.Equal("Debug", config.TraceLevel);
            Assert.False(config.IsPasswordCheckDisplayed); // only "true" counts
        }

        [Fact]
        public void An_xml_access_without_alias_or_language_without_name_fails_the_file_with_the_loader_message()
        {
            NewDeviceFolder();
            var files = new Files { External = "<config><access url=\"http://a\"/></config>" };
            // The loader itself throws, here a plain Exception carrying the missing-attribute
            // message.
            var e = Assert.Throws<Exception>(() => new ConfigurationLoaderByXml(new Log(), files).LoadConfiguration());
            Assert.Equal("Attribut de configuration manquant", e.Message);

            files.External = Xml("A", "<language/>");
            // A language element with no lan attribute fails the same way, with its own message.
            e = Assert.Throws<Exception>(() => new ConfigurationLoaderByXml(new Log(), files).LoadConfiguration());
            Assert.Equal("Attribut de langue manquant", e.Message);
        }

        [Fact]
        public void A_malformed_saved_access_line_is_skipped_with_the_loader_message()
        {
            // Seeds preferences.txt in the device folder with two saved accesses; the first has no
            // '|' between url and alias.
            File.WriteAllText(Path.Combine(NewDeviceFolder(), "preferences.txt"), "AccessKey01=http://nobar\nAccessKey02=http://b|B\n");
            var log = new Log();
            var config = new ConfigurationLoaderByPreferences(log).LoadConfiguration();
            Assert.Equal("B", config.Accesses.Single().Alias);
            // The bad line is skipped and logged with its text, and loading goes on to the next
            // line.
            Assert.Equal("Ligne de connexion illisible : http://nobar", log.Errors.Single());
        }
    }
}

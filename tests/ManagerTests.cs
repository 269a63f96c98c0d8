/*
 * Tests drive the service manager window through ManagerHost: each test builds a host, reads or
 * sets the window's controls by field name on its UI thread, starts handlers with Click or Begin,
 * and checks the dialogs the host records and closes through NextDialog. The constructor resets
 * the logs, archive and LF folders and rewrites the message server's config before every test, so
 * tests do not depend on one another even though they share one host folder. Saved settings are
 * checked by reading that config back through TMServiceSettings.FromConfig. Broadcast tests
 * connect a TcpClient to ManagerHost.LogPort, the port the baseline config gives the window.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Pelvotra.M1.Configuration;
using Pelvotra.M1.Security;
using Xunit;

namespace Pelvotra.M1.Tests
{
    /// <summary>
    /// The service manager: its window run as its Program runs it, beside a message-server
    /// config, against the SQL Server stand-in.
    /// </summary>
    public class ManagerTests
    {
        /// <summary>
        /// Static paths under the shared host folder; the baseline config points dumplog and
        /// archivelog here, so the window reads and lists these folders.
        /// </summary>
        private static readonly string Logs = Path.Combine(ManagerHost.Folder, "logs");
        private static readonly string Archives = Path.Combine(ManagerHost.Folder, "archivelogs");

        /// <summary>
        /// xUnit builds a new instance for each test, so this reset runs before every test, and
        /// before any window in it starts.
        /// </summary>
        public ManagerTests()
        {
            Programs.EnsureM1FleetV3();
            string lf = Path.Combine(ManagerHost.Folder, "LF");
            foreach (string dir in new[] { Logs, Archives, lf })
            {
                // Deleting and recreating removes log and archive files an earlier test wrote,
                // which the log list and the archive viewer would otherwise show.
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
                Directory.CreateDirectory(dir);
            }
            File.WriteAllText(Path.Combine(lf, "English.lf"), "[Entries]\n1=hello\n");
            File.WriteAllText(Path.Combine(lf, "French.lf"), "[Entries]\n1=bonjour\n");
            File.WriteAllText(Path.Combine(lf, "German.lf"), "[Entries]\n1=hallo\n");
            // Broken.lf has no [Entries] section; the language list test expects only the other
            // three files, so the window leaves out a file it cannot load.
            File.WriteAllText(Path.Combine(lf, "Broken.lf"), "no entries here\n");
            // Written with no replacements, this restores the baseline after any test whose Save
            // changed the config.
            WriteServiceConfig();
        }

        /// <summary>
        /// Uses the same fixed arguments as Decrypt, so the pair round-trips; the window shows the
        /// decrypted dbpassword as Programs.SaPassword.
        /// </summary>
        private static string Encrypt(string s)
        {
            return Utility.EncryptRij(s, Constants.RijPassPhrase, Constants.RijSaltPhrase, Constants.RijAlgo, 2, Constants.RijInitVector, 256);
        }

        private static string Decrypt(string s)
        {
            return Utility.DecryptRij(s, Constants.RijPassPhrase, Constants.RijSaltPhrase, Constants.RijAlgo, 2, Constants.RijInitVector, 256);
        }

        /// <summary>The message server's config beside the manager, with some values replaced.</summary>
        private static void WriteServiceConfig(params string[] replaced)
        {
            // Baseline values the load test checks. For example, notifykeys "1|0|1|0|1,30,1" reads
            // as Error on, Warning off, ServiceStop on, ServiceStart off, inactivity on, 30, unit
            // index 1; archivetype "1" selects rdbArchiveEvery; archiveperiod "3" selects index 3;
            // and dbuseintegrated "False" selects authentication index 1.
            var settings = new Dictionary<string, string>
            {
                { "dumplog", Logs }, { "portlogbroadcast", ManagerHost.LogPort.ToString() },
                { "dbservername", "127.0.0.1" }, { "dbusername", "sa" }, { "dbpassword", Encrypt(Programs.SaPassword) },
                { "dbuseintegrated", "False" }, { "dbname", "M1FleetV3" }, { "reportlanguages", "English.lf|French.lf|" },
                { "archivelog", Archives }, { "archivetype", "1" }, { "archivemaxsize", "5120" }, { "archiveperiod", "3" },
                { "notifyemail", "True" }, { "smtp_server", "127.0.0.1" }, { "smtp_user", "mailer" }, { "smtp_password", "" },
                { "smtp_port", "25" }, { "smtp_usessl", "False" }, { "emailnotification", "ops@example.com;" },
                { "emailsubjectprefix", "[M1]" }, { "notifymobile", "False" }, { "mobilenotification", "" },
                { "notifykeys", "1|0|1|0|1,30,1" }, { "enabletcpudp", "False" }, { "listenfrom", "127.0.0.1" },
                { "protocol", "TCP" }, { "postdatato", "" }, { "resendno", "6" }, { "modeminboxread", "30000" },
            };
            // Replacements come as key/value pairs; a trailing key without a value is skipped
            // because i + 1 must be inside the array. With ("dbuseintegrated", "True",
            // "dbusername", "") the loop runs for i = 0 and i = 2.
            for (int i = 0; i + 1 < replaced.Length; i += 2)
            {
                settings[replaced[i]] = replaced[i + 1];
            }
            var xml = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration>\n  <appSettings>\n");
            foreach (var setting in settings)
            {
                // Values are XML-escaped so paths or passwords holding quotes, ampersands or angle
                // brackets still give a readable config.
                xml.AppendFormat("    <add key=\"{0}\" value=\"{1}\" />\n", setting.Key, System.Security.SecurityElement.Escape(setting.Value));
            }
            // Written beside the empty service exe the host creates, at the path Saved() passes to
            // FromConfig.
            File.WriteAllText(ManagerHost.ServiceExe + ".config", xml.Append("  </appSettings>\n</configuration>\n").ToString());
        }

        /// <summary>
        /// Reads the file again on each call, so it sees what the window's last Save wrote.
        /// </summary>
        private static TMServiceSettings Saved()
        {
            return TMServiceSettings.FromConfig(ManagerHost.ServiceExe);
        }

        /// <summary>
        /// Ui needs a Func, so the setter returns a dummy true; running it on the window's thread
        /// avoids cross-thread control access.
        /// </summary>
        private static void Set(ManagerHost m, string control, Action<Control> set)
        {
            m.Ui(() => { set(m.Field<Control>(control)); return true; });
        }

        private static T Get<T>(ManagerHost m, string control, Func<Control, T> get)
        {
            return m.Ui(() => get(m.Field<Control>(control)));
        }

        /// <summary>
        /// Looks the field up as a RadioButton or a CheckBox by its runtime type, so one helper
        /// serves the archive radio buttons and the notification boxes.
        /// </summary>
        private static bool Checked(ManagerHost m, string control)
        {
            return m.Ui(() => m.Field<Control>(control) is RadioButton ? m.Field<RadioButton>(control).Checked : m.Field<CheckBox>(control).Checked);
        }

        /// <summary>
        /// The click does not wait for the handler. Each expected dialog is then taken in order,
        /// with up to 20 seconds each, so a missing or reordered dialog fails the test.
        /// </summary>
        private static void Save(ManagerHost m, params string[] dialogs)
        {
            m.Click("btnSaveSettings_Click");
            foreach (string dialog in dialogs)
            {
                Assert.Equal(dialog, m.NextDialog());
            }
        }

        /// <summary>
        /// Items are read on the UI thread, newest first, as the window inserts them.
        /// </summary>
        private static List<string> LogList(ManagerHost m)
        {
            return m.Ui(() => m.Field<ListBox>("lbLogs").Items.Cast<string>().ToList());
        }

        // ---- one test per job ----

        [Fact]
        public void StartShowsTheMessageServerSettingsAndItsLogNewestFirst()
        {
            // The blank line must not become an item. The separator " | " shows as " \t " and the
            // bare "|" as a tab, so only the pipe is replaced, as the assertion below traces.
            File.WriteAllLines(Path.Combine(Logs, "gatewayservice.log"), new[] { "2026-01-01 | Info|first", "", "2026-01-02 | Warn|second" });
            using (var m = new ManagerHost())
            {
                Assert.Equal(Logs, Get(m, "txtLogDirectory", c => c.Text));
                Assert.Equal(Archives, Get(m, "txtArchiveLog", c => c.Text));
                Assert.True(Checked(m, "rdbArchiveEvery"));
                Assert.Equal(3, Get(m, "cboArchiveEvery", c => ((ComboBox)c).SelectedIndex));
                Assert.Equal("127.0.0.1", Get(m, "cboServers", c => c.Text));
                Assert.Equal(1, Get(m, "cboAuthentication", c => ((ComboBox)c).SelectedIndex));
                Assert.Equal("sa", Get(m, "txtUsername", c => c.Text));
                Assert.Equal(Programs.SaPassword, Get(m, "txtPassword", c => c.Text));
                Assert.Equal("ops@example.com;", Get(m, "txtNotifyEmail", c => c.Text));
                Assert.Equal("[M1]", Get(m, "txtEmailSubjectPrefix", c => c.Text));
                Assert.True(Checked(m, "chkError"));
                Assert.False(Checked(m, "chkWarning"));
                Assert.True(Checked(m, "chkServiceStop"));
                Assert.False(Checked(m, "chkServiceStart"));
                Assert.Equal(30m, Get(m, "nudModemInactivity", c => ((NumericUpDown)c).Value));
                Assert.Equal(1, Get(m, "cboModemInactivity", c => ((ComboBox)c).SelectedIndex));
                Assert.Equal(new[] { "2026-01-02 \t Warn\tsecond", "2026-01-01 \t Info\tfirst" }, LogList(m));
                Assert.Empty(m.Dialogs);
            }
        }

        [Fact]
        public void SaveWritesTheSettingsAsTheMessageServerReadsThem()
        {
            // Saving a log directory that does not exist yet must still succeed and be stored as
            // typed.
            string newLogs = Path.Combine(ManagerHost.Folder, "newlogs");
            using (var m = new ManagerHost())
            {
                Set(m, "txtLogDirectory", c => c.Text = newLogs);
                Set(m, "txtSmtpPwd", c => c.Text = "smtp-secret");
                Set(m, "chkNotifyMobile", c => ((CheckBox)c).Checked = true);
                // The empty entry between the two semicolons is expected to be dropped from
                // MobileToNotify.
                Set(m, "txtMobilePhones", c => c.Text = "+15550100;;+15550101");
                Set(m, "chkWarning", c => ((CheckBox)c).Checked = true);
                Set(m, "chkServiceStart", c => ((CheckBox)c).Checked = true);
                Set(m, "chkServiceStop", c => ((CheckBox)c).Checked = false);
                Set(m, "nudModemInactivity", c => ((NumericUpDown)c).Value = 45);
                // With Error left on, Warning on, ServiceStop off, ServiceStart on, 45 and unit 2,
                // the flags below become "1|1|0|1|1,45,2".
                Set(m, "cboModemInactivity", c => ((ComboBox)c).SelectedIndex = 2);
                // Index 4 of the period list is expected to be stored as a monthly time-based
                // archive.
                Set(m, "cboArchiveEvery", c => ((ComboBox)c).SelectedIndex = 4);
                Save(m, ManagerHost.Text("ServiceSettingsSaved"));
            }

            TMServiceSettings saved = Saved();
            Assert.Equal(newLogs, saved.LogDirectory);
            Assert.Equal(Programs.SaPassword, Decrypt(saved.DBConnectionSettings.Password));
            Assert.Equal("sa", saved.DBConnectionSettings.Username);
            Assert.False(saved.DBConnectionSettings.UseIntegratedSecurity);
            Assert.Equal("smtp-secret", Decrypt(saved.NotificationSettings.SmtpPassword));
            Assert.True(saved.NotificationSettings.EnableMobileNotification);
            Assert.Equal(new[] { "+15550100", "+15550101" }, saved.NotificationSettings.MobileToNotify);
            // Error|Warning|ServiceStop|ServiceStart|inactivity,value,unit as the message server splits it
            Assert.Equal("1|1|0|1|1,45,2", saved.NotificationSettings.StringData);
            Assert.Equal(EArchiveLogType.Time, saved.ArchiveSettings.ArchiveMethod);
            Assert.Equal(NLog.Targets.FileArchivePeriod.Month, saved.ArchiveSettings.ArchivePeriod);
            // Sorted because only the set of checked languages matters, not its order.
            Assert.Equal(new[] { "English.lf", "French.lf" }, saved.ReportLanguages.OrderBy(l => l));
        }

        [Fact]
        public void TestConnectionSucceedsWithTheSavedLoginAndFailsWithAWrongPassword()
        {
            using (var m = new ManagerHost())
            {
                m.Click("btnTestConnection_Click");
                Assert.Equal(ManagerHost.Text("DBConnOk"), m.NextDialog());

                Set(m, "txtPassword", c => c.Text = "wrong");
                // A wrong password shows a connection failure first and then saves anyway, so Save
                // tests the login before writing.
                Save(m, ManagerHost.Text("ConnectionToDBFailed"), ManagerHost.Text("ServiceSettingsSaved"));
                m.Click("btnTestConnection_Click");
                string failed = m.NextDialog();
                Assert.StartsWith(ManagerHost.Text("DBConnFailed") + " : ", failed);
                Assert.Contains("Login failed", failed);
            }
        }

        [Fact]
        public void LanguagesListShowsTheLoadableLanguageFilesWithTheReportLanguagesChecked()
        {
            using (var m = new ManagerHost())
            {
                // Keys of the dictionary are file names; Broken.lf is expected to be absent,
                // leaving three keys.
                var items = m.Ui(() => m.Field<ListView>("lvLFs").Items.Cast<ListViewItem>().ToDictionary(i => i.Text, i => i.Checked));
                Assert.Equal(new[] { "English.lf", "French.lf", "German.lf" }, items.Keys.OrderBy(k => k));
                Assert.True(items["English.lf"]);
                Assert.True(items["French.lf"]);
                Assert.False(items["German.lf"]);
            }
        }

        [Fact]
        public void ViewArchivesListsTheArchivedLogFilesOfTheArchiveFolder()
        {
            File.WriteAllText(Path.Combine(Archives, "gatewayservice_archive_0000001.log"), "old");
            File.WriteAllText(Path.Combine(Archives, "smsdump_archive_0000001.log"), "older");
            using (var m = new ManagerHost())
            {
                // Begin is used because the viewer is modal; the host records it as its caption, a
                // colon, and its list items.
                m.Begin("lnkViewArchives_LinkClicked", null, new LinkLabelLinkClickedEventArgs(null));
                string viewer = m.NextDialog();
                Assert.StartsWith("Archived logs - " + Archives + ": ", viewer);
                Assert.Contains("gatewayservice_archive_0000001.log", viewer);
                Assert.Contains("smsdump_archive_0000001.log", viewer);
            }
        }

        [Fact]
        public void BroadcastLogLinesAppearAndTheLineWith1002EnablesStart()
        {
            // The window listens on the port from portlogbroadcast; this client plays the message
            // server sending its log broadcast.
            using (var m = new ManagerHost())
            using (var service = new TcpClient("127.0.0.1", ManagerHost.LogPort))
            {
                Assert.False(Get(m, "btnStartService", c => c.Enabled));
                // Only a line containing (1002) should enable the start button; the button starts
                // disabled.
                byte[] line = Encoding.ASCII.GetBytes("2026-01-03 | Info|Message server started (1002)\r\n");
                service.GetStream().Write(line, 0, line.Length);
                Assert.True(m.WaitFor(() => m.Field<Button>("btnStartService").Enabled));
                Assert.Equal("2026-01-03 \t Info\tMessage server started (1002)", LogList(m)[0]);
            }
        }

        [Fact]
        public void StartAndStopReachTheServiceControllerAndTheWindowStays()
        {
            using (var m = new ManagerHost())
            {
                // Without access to a service manager, starting reports this error text instead of
                // closing the window.
                m.Click("btnStartService_Click");
                Assert.Equal("Error accessing service. Make sure that you have access to manage services.", m.NextDialog());

                // Stop asks the service state first; the host's failure leaves the handler, which
                // the program's thread-exception handler reports.
                IAsyncResult stop = m.Click("btnStopService_Click");
                // EndInvoke rethrows the handler's exception wrapped by the reflection call, so
                // the loop walks down to the innermost one.
                Exception failure = Assert.ThrowsAny<Exception>(() => m.Form.EndInvoke(stop));
                while (failure.InnerException != null) failure = failure.InnerException;
                Assert.Contains("ServiceController", failure.StackTrace);

                // The window must survive both failures.
                Assert.True(m.Ui(() => m.Form.Visible && !m.Form.IsDisposed));
            }
        }

        // ---- rules the jobs rest on ----

        [Fact]
        public void RefreshWithAFailingServerDiscoveryClosesTheWaitDialog()
        {
            // Edits the manager's own config, which all tests share, so the finally block puts it
            // back even when the test fails.
            string config = Path.Combine(ManagerHost.Folder, "Pelvotra.M1.Gateway.Manager.exe.config");
            string original = File.ReadAllText(config);
            File.WriteAllText(config, original.Replace("key=\"sqlbrowseraddress\" value=\"127.0.0.1\"", "key=\"sqlbrowseraddress\" value=\"no address\""));
            try
            {
                using (var m = new ManagerHost())
                {
                    IAsyncResult refresh = m.Click("btnRefreshServer_Click");
                    // The host never closes the wait dialog, so the handler returns and this wait
                    // completes only if the window closes that dialog itself after discovery
                    // fails.
                    Assert.True(refresh.AsyncWaitHandle.WaitOne(20000), "the wait dialog stayed open");
                }
            }
            finally
            {
                File.WriteAllText(config, original);
            }
        }

        [Fact]
        public void ModemReadIntervalAndLogPortAreSavedWithTheOtherSettings()
        {
            // No window here: the settings class alone must round-trip the modem interval and log
            // port through the config.
            TMServiceSettings settings = Saved();
            settings.ReadModemInterval = 45000;
            settings.LogPortBroadcast = 7171;
            settings.Save(ManagerHost.ServiceExe);
            Assert.Equal(45000, Saved().ReadModemInterval);
            Assert.Equal(7171, Saved().LogPortBroadcast);
        }

        [Fact]
        public void SavedSettingsLoadUnchangedNotificationFlagsIncluded()
        {
            using (var m = new ManagerHost())
            {
                Set(m, "chkServiceStart", c => ((CheckBox)c).Checked = true);
                Set(m, "chkServiceStop", c => ((CheckBox)c).Checked = false);
                Set(m, "chkError", c => ((CheckBox)c).Checked = false);
                Set(m, "txtSmtpPwd", c => c.Text = "smtp-secret");
                Save(m, ManagerHost.Text("ServiceSettingsSaved"));
            }
            // Two rounds of load and unchanged save show that saving what was loaded writes the
            // same values, so repeated saves do not drift.
            for (int round = 0; round < 2; round++)
            {
                using (var m = new ManagerHost())
                {
                    Assert.True(Checked(m, "chkServiceStart"));
                    Assert.False(Checked(m, "chkServiceStop"));
                    Assert.False(Checked(m, "chkError"));
                    Assert.Equal("smtp-secret", Get(m, "txtSmtpPwd", c => c.Text));
                    Assert.Equal(Programs.SaPassword, Get(m, "txtPassword", c => c.Text));
                    // a save without changes writes the same settings back
                    Save(m, ManagerHost.Text("ServiceSettingsSaved"));
                }
            }
        }

        [Fact]
        public void WindowsAuthenticationDisablesTheLoginAndIsSavedWithoutAConnectionTest()
        {
            // Integrated security with an empty login, as a Windows-authenticated config would be
            // written.
            WriteServiceConfig("dbuseintegrated", "True", "dbusername", "", "dbpassword", "");
            using (var m = new ManagerHost())
            {
                Assert.Equal(0, Get(m, "cboAuthentication", c => ((ComboBox)c).SelectedIndex));
                Assert.False(Get(m, "txtUsername", c => c.Enabled));
                Assert.False(Get(m, "txtPassword", c => c.Enabled));
                Save(m, ManagerHost.Text("ServiceSettingsSaved"));
                // Save already took the saved dialog, so an empty queue shows that no
                // connection-test dialog came before it.
                Assert.Empty(m.Dialogs);
            }
            Assert.True(Saved().DBConnectionSettings.UseIntegratedSecurity);
        }

        [Fact]
        public void ArchiveBySizeIsSavedAndShownWithTheSizeEnabled()
        {
            using (var m = new ManagerHost())
            {
                // Field names are used as the window spells them.
                Set(m, "rdbArhiveMaxSize", c => ((RadioButton)c).Checked = true);
                Set(m, "nudArchiveMaxSize", c => ((NumericUpDown)c).Value = 512);
                Save(m, ManagerHost.Text("ServiceSettingsSaved"));
            }
            Assert.Equal(EArchiveLogType.Size, Saved().ArchiveSettings.ArchiveMethod);
            Assert.Equal(512, Saved().ArchiveSettings.ArchiveMaxSize);
            using (var m = new ManagerHost())
            {
                Assert.True(Checked(m, "rdbArhiveMaxSize"));
                Assert.Equal(512m, Get(m, "nudArchiveMaxSize", c => ((NumericUpDown)c).Value));
                Assert.True(Get(m, "nudArchiveMaxSize", c => c.Enabled));
                Assert.False(Get(m, "cboArchiveEvery", c => c.Enabled));
            }
        }

        [Fact]
        public void ANonNumericSmtpPortFailsTheSaveAndLeavesTheConfigAsItWas()
        {
            // The exact text is compared, so a failed save must not rewrite the file at all.
            string before = File.ReadAllText(ManagerHost.ServiceExe + ".config");
            using (var m = new ManagerHost())
            {
                Set(m, "txtSmtpPort", c => c.Text = "smtp");
                Save(m, ManagerHost.Text("UnableToSaveServiceSettings"));
            }
            Assert.Equal(before, File.ReadAllText(ManagerHost.ServiceExe + ".config"));
        }

        [Fact]
        public void ABroadcastChunkIsSplitIntoLinesAndModemLinesAreRead()
        {
            using (var m = new ManagerHost())
            using (var service = new TcpClient("127.0.0.1", ManagerHost.LogPort))
            {
                // Three full lines and a trailing "c" without a line end; all four are expected as
                // items.
                byte[] chunk = Encoding.ASCII.GetBytes("a|b\r\nModem Signal Quality: 23\r\nModem Registration Status: Connected\r\nc");
                service.GetStream().Write(chunk, 0, chunk.Length);
                // Items arrive on the window's thread after the read, so the test polls until all
                // four are listed.
                Assert.True(m.WaitFor(() => m.Field<ListBox>("lbLogs").Items.Count == 4));
                Assert.Equal(new[] { "c", "Modem Registration Status: Connected", "Modem Signal Quality: 23", "a\tb" }, LogList(m));
                // The modem lines are parsed into fields: signal quality 23 and a connected
                // registration status.
                Assert.Equal(23, m.Field<int>("lastModemReportedSignalQuality"));
                Assert.True(m.Field<bool>("isLastModemReportConnected"));
                // No line in this chunk contains (1002), so start stays disabled.
                Assert.False(Get(m, "btnStartService", c => c.Enabled));
            }
        }
    }
}

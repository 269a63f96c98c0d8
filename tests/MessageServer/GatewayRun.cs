/*
 * Runs one instance of the gateway service for a test and exposes what it touches. The constructor
 * copies the build into a fresh temp folder and rewrites appSettings in the copied .exe.config, so
 * the service points at the local SMTP sink, log listener, UDP intra port and post listener. It
 * then starts the first modem script, because Start needs the config and the modem's link to
 * exist. Start builds an LD_PRELOAD library and launches mono-service in the foreground. Tests
 * feed SMS through Receive and read results through SentMessages, MainLog and DumpLog; Dispose
 * ends every process, closes the listeners and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;

namespace Pelvotra.M1.Tests.MessageServer
{
    /// <summary>
    /// One run of the message server under mono-service, from a copy of its build folder with
    /// its own config, against the stand-in GSM modem (stubs/GsmModem) and the SQL Server stand-in.
    /// </summary>
    public sealed class GatewayRun : ServiceRun, IDisposable
    {
        public const string ModemImei = "356938035643809";
        public const string ModemNumber = "+15550100001";
        public static readonly string ModemLink = "/dev/ttyUSB47";

        /// <summary>
        /// Each run gets its own folder under the temp path, named from the first 8 hex characters
        /// of a new GUID, so runs do not share inbox, sent or log files.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "m1gw-" + Guid.NewGuid().ToString("N").Substring(0, 8));
        public readonly SmtpSink Smtp = new SmtpSink();
        /// <summary>
        /// UDP port chosen by FreePort; it is written into listenfrom, and the tests' Send targets
        /// the same port.
        /// </summary>
        public readonly int IntraPort = FreePort(SocketType.Dgram, ProtocolType.Udp);
        /// <summary>
        /// Bound to loopback port 0 so the OS picks a free port; the port actually bound is read
        /// from LocalEndPoint into postdatato.
        /// </summary>
        public readonly UdpClient PostListener = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        public readonly LogListener Log = new LogListener();
        public string Inbox { get { return Path.Combine(Dir, "inbox"); } }
        public string Sent { get { return Path.Combine(Dir, "sent"); } }
        public string ServiceDir { get { return Path.Combine(Dir, "svc"); } }
        public string Logs { get { return Path.Combine(Dir, "logs"); } }

        /// <summary>
        /// Holds every modem process started by StartModem, including later ones, so Dispose can
        /// end all of them.
        /// </summary>
        private readonly List<Process> _modems = new List<Process>();
        private Process _service;

        public static string BuildDir { get { return Path.Combine(Programs.Root, "Pelvotra.M1.Gateway.Service", "bin", "Debug"); } }

        /// <summary>Copies the build, writes its config (settings given override the defaults here) and starts the modem.</summary>
        public GatewayRun(params string[] settings)
        {
            CopyDir(BuildDir, ServiceDir);
            Directory.CreateDirectory(Logs);
            // Each key here must already exist as an add element in the copied config, because the
            // loop below casts the lookup result and calls SetAttribute on it.
            var values = new Dictionary<string, string>
            {
                { "dbservername", "127.0.0.1" },
                { "dumplog", Logs },
                { "archivelog", Path.Combine(Dir, "archive") },
                { "dbpassword", Pelvotra.M1.Security.Utility.EncryptRij(Programs.SaPassword, Pelvotra.M1.Configuration.Constants.RijPassPhrase, Pelvotra.M1.Configuration.Constants.RijSaltPhrase, Pelvotra.M1.Configuration.Constants.RijAlgo, 2, Pelvotra.M1.Configuration.Constants.RijInitVector, 256) },
                { "smtp_port", Smtp.Port.ToString() },
                { "portlogbroadcast", Log.Port.ToString() },
                { "listenfrom", "127.0.0.1:" + IntraPort },
                { "postdatato", "127.0.0.1:" + ((IPEndPoint)PostListener.Client.LocalEndPoint).Port },
                { "modeminboxread", "2" },
            };
            // settings is read as key/value pairs. For ("mcenabled", "1"), index 0 is the key and
            // index 1 is the value. The i + 1 bound drops a trailing unpaired element, and later
            // pairs overwrite both the defaults and earlier pairs.
            for (int i = 0; i + 1 < settings.Length; i += 2)
            {
                values[settings[i]] = settings[i + 1];
            }
            string config = Path.Combine(ServiceDir, "Pelvotra.M1.Gateway.Service.exe.config");
            var xml = new XmlDocument();
            xml.Load(config);
            foreach (var kv in values)
            {
                // When no add element has the key, SelectSingleNode returns null and SetAttribute
                // throws, so an unknown setting name fails the constructor.
                var node = (XmlElement)xml.SelectSingleNode("/configuration/appSettings/add[@key='" + kv.Key + "']");
                node.SetAttribute("value", kv.Value);
            }
            xml.Save(config);

            // The modem starts here rather than in Start, so its link is in place before the
            // service first probes ports.
            StartModem(ModemLink, ModemImei, ModemNumber, Inbox, Sent);
        }

        /// <summary>Starts a stand-in modem on the pseudo-terminal link (also a second one, as a newly attached modem).</summary>
        public void StartModem(string link, string imei, string number, string inbox, string sent)
        {
            // Paths are quoted but link, imei and number are passed unquoted, so those three must
            // not contain spaces.
            var modem = new ProcessStartInfo("python3", string.Format("\"{0}\" --link {1} --inbox \"{2}\" --sent \"{3}\" --imei {4} --number {5}",
                Path.Combine(Programs.Root, "stubs", "GsmModem", "gsmmodem.py"), link, inbox, sent, imei, number))
            { UseShellExecute = false, RedirectStandardOutput = true };
            var process = Process.Start(modem);
            _modems.Add(process);
            // Blocks until the script prints its first line, then polls until the link file
            // exists, so the link is there before StartModem returns.
            process.StandardOutput.ReadLine();
            Until(() => File.Exists(link), 10);
        }

        /// <summary>Starts the service with mono-service (in the foreground, so that the test can stop it).</summary>
        public void Start()
        {
            // The stand-in modem's pseudo-terminal answers the modem-line ioctls of SerialPort.Open only with this loaded.
            string shim = Path.Combine(Dir, "ptyserial.so");
            // Waits for gcc to exit so the shared library exists before mono-service is started
            // with it preloaded.
            var gcc = Process.Start(new ProcessStartInfo("gcc", "-shared -fPIC -o \"" + shim + "\" \"" + Path.Combine(Programs.Root, "stubs", "GsmModem", "ptyserial.c") + "\" -ldl") { UseShellExecute = false });
            gcc.WaitForExit();
            // --no-daemon keeps the service inside this child process, so _service.Id is the
            // process that Stop signals. The lock file sits in the run folder, so separate runs do
            // not share one.
            var info = new ProcessStartInfo("mono-service", "--no-daemon -l:\"" + Path.Combine(Dir, "svc.lock") + "\" -d:\"" + ServiceDir + "\" Pelvotra.M1.Gateway.Service.exe")
            {
                UseShellExecute = false,
                WorkingDirectory = ServiceDir,
            };
            info.EnvironmentVariables["LD_PRELOAD"] = shim;
            _service = Process.Start(info);
        }

        /// <summary>Stops the service as mono-service does on SIGTERM (OnStop), and waits for its end.</summary>
        public bool Stop()
        {
            if (_service == null || _service.HasExited)
            {
                return false;
            }
            // kill blocks until the signal is sent; the result reports whether the service ended
            // within 60000 ms.
            Process.Start("kill", "-TERM " + _service.Id).WaitForExit();
            return _service.WaitForExit(60000);
        }

        public bool Exited { get { return _service != null && _service.HasExited; } }

        /// <summary>Puts an SMS from sender into the stand-in modem's inbox.</summary>
        public void Receive(string sender, string text)
        {
            // The file is written under a .tmp name and renamed to .sms only when complete, so
            // anything looking for *.sms never reads a half-written message. The content is the
            // sender, a newline, then the text.
            string name = Path.Combine(Inbox, Guid.NewGuid().ToString("N"));
            File.WriteAllText(name + ".tmp", sender + "\n" + text);
            File.Move(name + ".tmp", name + ".sms");
        }

        /// <summary>The SMS the stand-in modem was given to send: (destination, text).</summary>
        public List<string[]> SentMessages()
        {
            if (!Directory.Exists(Sent))
            {
                return new List<string[]>();
            }
            // Each file is split at the first newline only, so a text containing newlines stays
            // whole in element 1.
            return Directory.GetFiles(Sent, "*.sms").Select(f => File.ReadAllText(f).Split(new[] { '\n' }, 2)).ToList();
        }

        /// <summary>
        /// Read again on each access, so polling this property sees lines the service has added
        /// since.
        /// </summary>
        public string MainLog { get { return ReadShared(Path.Combine(Logs, "gatewayservice.log")); } }

        public string DumpLog { get { return ReadShared(Path.Combine(Logs, "smsdump.log")); } }

        public void Dispose()
        {
            // Each step is wrapped on its own so one failure does not skip the cleanup after it.
            // Kill is used only when SIGTERM left the service running.
            try { Stop(); } catch { }
            try { if (_service != null && !_service.HasExited) _service.Kill(); } catch { }
            foreach (var modem in _modems)
            {
                // Each modem gets SIGTERM and up to 5000 ms to end before the next one is handled.
                try { if (!modem.HasExited) { Process.Start("kill", "-TERM " + modem.Id).WaitForExit(); modem.WaitForExit(5000); } } catch { }
            }
            Smtp.Dispose();
            Log.Dispose();
            PostListener.Close();
            // Deleted last, after the processes using the folder have been ended.
            try { Directory.Delete(Dir, true); } catch { }
        }
    }
}

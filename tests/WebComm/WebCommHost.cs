/*
 * Provides a running WebComm service for a test class. The constructor makes sure M1FleetV3
 * exists, copies the build output to a fresh temp folder, rewrites two appSettings in the copied
 * config, then starts the executable under mono-service and waits until two service WSDLs answer.
 * Start and Stop can be called again on the same folder, so a test can stop the service and bring
 * it back; Dispose stops it and deletes the folder. The static Get, OpenDb and Scalar let tests
 * probe HTTP and the database directly, without going through the service.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Xml.Linq;
using Pelvotra.M1.Configuration;

namespace Pelvotra.M1.Tests.WebComm
{
    /// <summary>
    /// The communication server (TMWebComm) run under mono-service from a copy of its build folder,
    /// its config pointing at the SQL Server stand-in and at a temporary log folder; the database is
    /// made by the CLI's RunDbMigrations.
    /// </summary>
    public class WebCommHost : IDisposable
    {
        /// <summary>
        /// A fixed address, so only one host can listen at a time, which fits the disabled test
        /// parallelization.
        /// </summary>
        public const string BaseUri = "http://127.0.0.1:8080/";
        public const string Exe = "Pelvotra.M1.Gateway.WebComm.exe";

        public readonly string Dir;
        /// <summary>
        /// Written into the dumplog setting; the folder is not created here.
        /// </summary>
        public string LogDir { get { return Path.Combine(Dir, "logs"); } }
        private Process _process;

        public WebCommHost()
        {
            Programs.EnsureM1FleetV3();

            // The first 8 hex digits of a new GUID keep each host's folder apart, e.g.
            // webcomm-3f9a0c12 under the temp path.
            Dir = Path.Combine(Path.GetTempPath(), "webcomm-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            string build = Path.Combine(Programs.Root, "Pelvotra.M1.Gateway.WebComm", "bin", "Debug");
            ServiceRun.CopyDir(build, Dir);

            // Read from the build folder and saved into the copy, so the build folder's own config
            // keeps its values.
            XDocument config = XDocument.Load(Path.Combine(build, Exe + ".config"));
            foreach (XElement add in config.Root.Element("appSettings").Elements("add"))
            {
                switch ((string)add.Attribute("key"))
                {
                    case "dbpassword":
                        // The config holds the database password encrypted, so the SA password is
                        // passed through EncryptRij with the Constants phrases and vector before
                        // it is written.
                        add.SetAttributeValue("value", Pelvotra.M1.Security.Utility.EncryptRij(Programs.SaPassword, Constants.RijPassPhrase, Constants.RijSaltPhrase, Constants.RijAlgo, 2, Constants.RijInitVector, 256));
                        break;
                    case "dumplog":
                        add.SetAttributeValue("value", LogDir);
                        break;
                }
            }
            config.Save(Path.Combine(Dir, Exe + ".config"));
            try
            {
                // If Start throws, Dispose stops any process and removes the temp folder before
                // the exception leaves, since the caller never receives an object to dispose.
                Start();
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        public void Start()
        {
            // --no-daemon keeps the service in the foreground as this process's child, -l puts its
            // lock file in the temp folder, and -d sets that folder as its directory.
            var info = new ProcessStartInfo("mono-service", "--no-daemon -l:" + Path.Combine(Dir, "webcomm.lock") + " -d:" + Dir + " " + Exe)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = true,
                WorkingDirectory = Dir
            };
            // MONO_IOMAP=all makes Mono accept backslash paths and match file names without regard
            // to case.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            _process = Process.Start(info);
            // Both output pipes are drained in the background so a full pipe buffer cannot block
            // the service.
            _process.StandardOutput.ReadToEndAsync();
            _process.StandardError.ReadToEndAsync();

            // Polls for up to 180 s, every 500 ms; each Get can itself wait up to 60 s.
            DateTime until = DateTime.Now.AddSeconds(180);
            while (DateTime.Now < until)
            {
                if (_process.HasExited)
                {
                    // Cleared so that a later Stop or Dispose skips the process that has already
                    // ended.
                    _process = null;
                    throw new InvalidOperationException("TMWebComm exited: " + ReadLog());
                }
                if (Get("miverio.svc?wsdl") == HttpStatusCode.OK && Get("tmsecurityservice.svc?wsdl") == HttpStatusCode.OK)
                {
                    return;
                }
                Thread.Sleep(500);
            }
            // On timeout the service is stopped before throwing, so the next Start does not find
            // it still running.
            Stop();
            throw new TimeoutException("TMWebComm did not answer: " + ReadLog());
        }

        /// <summary>Ends the service as mono-service does on SIGTERM (OnStop).</summary>
        public void Stop()
        {
            if (_process == null || _process.HasExited) return;
            // kill -TERM makes mono-service run the service's stop path; only if it has not ended
            // after 30 s is the process killed outright.
            Process.Start("kill", "-TERM " + _process.Id).WaitForExit();
            if (!_process.WaitForExit(30000))
            {
                _process.Kill();
            }
            _process = null;
        }

        public string ReadLog()
        {
            string log = Path.Combine(LogDir, "comm.log");
            // The service writes comm.log into LogDir; it is read with sharing, since the service
            // may still have it open.
            return File.Exists(log) ? ServiceRun.ReadShared(log) : "(no comm.log)";
        }

        public static HttpStatusCode Get(string path)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(BaseUri + path);
                request.Proxy = null;
                request.Timeout = 60000; // the first metadata request of a service takes seconds under Mono
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    return response.StatusCode;
                }
            }
            catch (WebException ex)
            {
                var response = ex.Response as HttpWebResponse;
                // Returns 0 when no HTTP answer came at all (connection refused, timeout), which
                // never equals OK, so Start keeps polling.
                return response != null ? response.StatusCode : 0;
            }
        }

        /// <summary>
        /// Returns an open connection that the caller owns and must dispose.
        /// </summary>
        public static SqlConnection OpenDb(string dbName = "M1FleetV3")
        {
            var builder = new SqlConnectionStringBuilder { DataSource = "127.0.0.1", UserID = "sa", Password = Programs.SaPassword, InitialCatalog = dbName };
            var connection = new SqlConnection(builder.ConnectionString);
            connection.Open();
            return connection;
        }

        public static object Scalar(string sql, params object[] nameValues)
        {
            using (SqlConnection connection = OpenDb())
            using (var command = new SqlCommand(sql, connection))
            {
                // Parameters come as name and value pairs with their @ names, e.g. Scalar("...
                // WHERE ID = @id", "@id", 5); unlike ServiceRun.Scalar, a NULL result is returned
                // as DBNull.Value, which one test compares against.
                for (int i = 0; i + 1 < nameValues.Length; i += 2)
                {
                    command.Parameters.AddWithValue((string)nameValues[i], nameValues[i + 1] ?? DBNull.Value);
                }
                return command.ExecuteScalar();
            }
        }

        public void Dispose()
        {
            Stop();
            // An IOException while deleting is swallowed, leaving the folder behind.
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }
}

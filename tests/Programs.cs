using System;
using System.Diagnostics;
using System.IO;
using Xunit;

// The tests share the SQL Server stand-in and the database names the programs fix (M1FleetV3).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Pelvotra.M1.Tests
{
    /// <summary>
    /// Runs the built programs under mono as their users do, from their own build folders.
    /// </summary>
    public static class Programs
    {
        public static readonly string Root = FindRoot();

        public static string Cli { get { return Path.Combine(Root, "Pelvotra.M1.CLITools", "bin", "Debug", "Pelvotra.M1.CLITools.exe"); } }

        public static string Watchdog { get { return Path.Combine(Root, "Pelvotra.M1.Gateway.GprsServerWatchdog", "bin", "Debug", "Pelvotra.M1.Gateway.GprsServerWatchdog.exe"); } }

        /// <summary>The SQL Server stand-in that .ci/test starts.</summary>
        public static readonly string SaPassword = Environment.GetEnvironmentVariable("M1_SA_PASSWORD") ?? "M1-stand-in#1";

        public static string DbArgs { get { return "-h 127.0.0.1 -u sa -p \"" + SaPassword + "\" "; } }

        /// <summary>Runs exe with args; returns the exit code, stdout and stderr together.</summary>
        public static int Run(string exe, string args, out string output, params string[] environment)
        {
            var info = new ProcessStartInfo("mono", "\"" + exe + "\" " + args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = true,
                WorkingDirectory = Path.GetDirectoryName(exe)
            };
            for (int i = 0; i + 1 < environment.Length; i += 2)
            {
                info.EnvironmentVariables[environment[i]] = environment[i + 1];
            }
            using (var process = Process.Start(info))
            {
                process.StandardInput.Close();
                var error = process.StandardError.ReadToEndAsync();
                output = process.StandardOutput.ReadToEnd() + error.Result;
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        /// <summary>Makes M1FleetV3 (schema and seed rows) with the CLI's RunDbMigrations where it is missing.</summary>
        public static void EnsureM1FleetV3()
        {
            using (var connection = new System.Data.SqlClient.SqlConnection("Data Source=127.0.0.1;Initial Catalog=master;User ID=sa;Password=" + SaPassword))
            {
                connection.Open();
                if ((int)new System.Data.SqlClient.SqlCommand("SELECT COUNT(*) FROM sys.databases WHERE name = 'M1FleetV3'", connection).ExecuteScalar() > 0)
                {
                    return;
                }
            }
            string output;
            Run(Cli, DbArgs + "-t RunDbMigrations --dbname M1FleetV3", out output);
            if (!output.Contains("Database migrated successfully"))
            {
                throw new InvalidOperationException("RunDbMigrations failed: " + output);
            }
        }

        private static string FindRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "Pelvotra.M1.slnx")))
            {
                dir = dir.Parent;
            }
            return dir.FullName;
        }
    }
}

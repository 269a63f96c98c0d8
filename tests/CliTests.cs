/*
 * Tests run the command-line tool and the watchdog through Programs.Run, checking exit codes and
 * captured output. Password hashes that the tool prints or writes into service configs are
 * decrypted with the same Rijndael settings, so each round trip must give back the plain password.
 */
using System.Configuration;
using System.IO;
using System.Text.RegularExpressions;
using Pelvotra.M1.Configuration;
using Pelvotra.M1.Security;
using Xunit;

namespace Pelvotra.M1.Tests
{
    public class CliTests
    {
        /// <summary>
        /// Reverses a hash produced by the tool, so an input of "secret" must come back as
        /// "secret".
        /// </summary>
        private static string Decrypt(string hash)
        {
            return Utility.DecryptRij(hash, Constants.RijPassPhrase, Constants.RijSaltPhrase, Constants.RijAlgo, 2, Constants.RijInitVector, 256);
        }

        [Fact]
        public void NoTaskOrHelpListsTasksAndBadOptionExitsMinusTwo()
        {
            string output;
            Assert.Equal(0, Programs.Run(Programs.Cli, "", out output));
            Assert.Contains("RunDbMigrations", output);
            Assert.Equal(0, Programs.Run(Programs.Cli, "-t Help", out output));
            Assert.Contains("Please specify one of the following tasks", output);
            // An unknown option prints the usage, which lists --dbpassword; its exit code of -2
            // reads back as 254 because exit statuses keep only the low eight bits.
            Assert.Equal(254, Programs.Run(Programs.Cli, "--nosuchoption", out output));
            Assert.Contains("--dbpassword", output);
        }

        [Fact]
        public void GeneratedPasswordHashDecryptsAsTheServicesRead()
        {
            string output;
            Assert.Equal(0, Programs.Run(Programs.Cli, "-t GenerateDbPasswordHash -p secret", out output));
            // Takes the run of non-space characters that follows "Hash: " in the output.
            string hash = Regex.Match(output, "Hash: (\\S+)").Groups[1].Value;
            Assert.Equal("secret", Decrypt(hash));
        }

        [Fact]
        public void ApplyDbPasswordHashWritesEveryServiceConfig()
        {
            // A fresh random folder keeps test runs apart and stands in for Program Files.
            string programFiles = Path.Combine(Path.GetTempPath(), "m1pf-" + Path.GetRandomFileName());
            string[] services = { "Message Server/Pelvotra.M1.Gateway.Service.exe", "Communication Server/Pelvotra.M1.Gateway.WebComm.exe", "GPRS Server/Pelvotra.M1.Gateway.GPRSServer.exe" };
            foreach (string service in services)
            {
                string exe = Path.Combine(programFiles, "Pelvotra", "Pelvotra M1 Fleet Enterprise " + service);
                Directory.CreateDirectory(Path.GetDirectoryName(exe));
                File.WriteAllText(exe, "");
                // Each config starts with the value "old", so reading "secret" back later proves
                // the tool overwrote it.
                File.WriteAllText(exe + ".config", "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><appSettings><add key=\"dbpassword\" value=\"old\" /></appSettings></configuration>");
            }

            string output;
            // The last two arguments point ProgramFiles(x86) at the temporary folder, where the
            // fake installs are.
            Assert.Equal(0, Programs.Run(Programs.Cli, "-t ApplyDbPasswordHash -p secret", out output, "ProgramFiles(x86)", programFiles));

            foreach (string service in services)
            {
                string exe = Path.Combine(programFiles, "Pelvotra", "Pelvotra M1 Fleet Enterprise " + service);
                Assert.Equal("secret", Decrypt(TMDBConnectionSettings.FromConfig(exe).Password));
            }
        }

        [Fact]
        public void WatchdogRunsToItsEndWhenServiceControlFails()
        {
            string output;
            // The watchdog should still finish, with exit code 1, when it cannot control the
            // services.
            Assert.Equal(1, Programs.Run(Programs.Watchdog, "", out output));
        }
    }
}

/*
 * Locates the installed Pelvotra M1 Fleet Enterprise product folders under Program Files, copies
 * their top-level .config files to a backup folder with a timestamp in each name, and opens a
 * chosen service's exe configuration. Both public operations start from GetProgramFilesx86 and
 * join the Pelvotra folder with one of the product folder names below. The folder and assembly
 * name fields are plain static strings, and the two arrays copy their values when the type is
 * first initialized.
 */
using System;
using System.IO;
using System.Configuration;

namespace Pelvotra.M1.CLITools
{
    using Configuration = System.Configuration.Configuration;

    class FileUtilities
    {
		/// <summary>
		/// Returns the 32-bit Program Files root on a 64-bit Windows, whatever the bitness of this
		/// process.
		/// </summary>
		static private string GetProgramFilesx86()
		{
			// A 64-bit process has 8-byte pointers, and a 32-bit process under WOW64 sees
			// PROCESSOR_ARCHITEW6432 set. In both cases "ProgramFiles" alone would not give the
			// x86 folder, so the x86 variable is read instead.
			if( 8 == IntPtr.Size
				|| (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
			{
				return Environment.GetEnvironmentVariable("ProgramFiles(x86)");
			}

			// Only a 32-bit process on 32-bit Windows reaches here, where ProgramFiles is already
			// the single Program Files root.
			return Environment.GetEnvironmentVariable("ProgramFiles");
		}

		private static string GetDirectoryCurrentExecutingAssembly() {
			var codeBase = System.Reflection.Assembly.GetExecutingAssembly().CodeBase;
			// CodeBase is a file URI, so its path is taken from the URI and unescaped (for example
			// "%20" back to a space) before the directory part is cut off.
			var uri = new UriBuilder(codeBase);
			var path = Uri.UnescapeDataString(uri.Path);
			return Path.GetDirectoryName(path);
		}

        public static string FOLDER_PELVOTRA = "Pelvotra";
        public static string FOLDER_TOOLS = "Pelvotra M1 Fleet Enterprise Tools";
        public static string FOLDER_GPRS_SERVER = "Pelvotra M1 Fleet Enterprise GPRS Server";
        public static string FOLDER_CLIENT = "Pelvotra M1 Fleet Enterprise Client";
        public static string FOLDER_MESSAGE_SERVER = "Pelvotra M1 Fleet Enterprise Message Server";
        public static string FOLDER_COMM_SERVER = "Pelvotra M1 Fleet Enterprise Communication Server";

        public static string ASSEMBLY_MESSAGE_SERVER = "Pelvotra.M1.Gateway.Service.exe";
        public static string ASSEMBLY_COMM_SERVER = "Pelvotra.M1.Gateway.WebComm.exe";
        public static string ASSEMBLY_GPRS_SERVER = "Pelvotra.M1.Gateway.GPRSServer.exe";

		/// <summary>
		/// Evaluated once at type initialization; assigning a FOLDER_ field later does not change
		/// this array.
		/// </summary>
		public static string[] PELVOTRA_FOLDERS = new string[] { 
			FOLDER_TOOLS, FOLDER_GPRS_SERVER, FOLDER_CLIENT, FOLDER_MESSAGE_SERVER, FOLDER_COMM_SERVER 
			};

		public static string[] PELVOTRA_ASSEMBLIES = new string[] { 
			ASSEMBLY_MESSAGE_SERVER, ASSEMBLY_COMM_SERVER, ASSEMBLY_GPRS_SERVER 
		};

		/// <summary>
		/// destDir must already exist. Product folders that are not installed are skipped, and
		/// subfolders are not searched.
		/// </summary>
		public static void BackupM1FEConfigFiles(string destDir) {

			//get all installed m1fe program files
			var programFilesx86 = GetProgramFilesx86();
			var m1feInstalledDir = Path.Combine(programFilesx86, FileUtilities.FOLDER_PELVOTRA);

			foreach (var folder in FileUtilities.PELVOTRA_FOLDERS) {
				var m1feInstalledDir1 = Path.Combine(m1feInstalledDir, folder);
				if (!Directory.Exists(m1feInstalledDir1)) {
					continue;
				}
				var files = Directory.GetFiles(m1feInstalledDir1, "*.config", SearchOption.TopDirectoryOnly);

				foreach (var file in files) {
					// Inserts a minute-resolution stamp before the extension, so
					// "Pelvotra.M1.Gateway.Service.exe.config" becomes
					// "Pelvotra.M1.Gateway.Service.exe_yyyyMMddHHmm.config". DateTime.Now is read
					// per file, so one run can straddle two minutes.
					var newFileName = Path.GetFileNameWithoutExtension(file) + "_" + DateTime.Now.ToString("yyyyMMddHHmm") + Path.GetExtension(file);
					var pathFileName = Path.Combine(destDir, newFileName);
					// Copy without overwrite throws IOException if the target exists, for example
					// when the backup runs twice into the same folder within one minute.
					File.Copy(file, pathFileName);
				}
			}
		}

		/// <summary>
		/// config must exactly match one of the three ASSEMBLY_ names (ordinal, case-sensitive).
		/// Anything else, or a missing .config file, yields null.
		/// </summary>
		public static Configuration GetConfig(string config) {
			var programFiles = GetProgramFilesx86();
			var pelvotraDir = Path.Combine(programFiles, FileUtilities.FOLDER_PELVOTRA);

			if (config == FileUtilities.ASSEMBLY_MESSAGE_SERVER) {
				var messageServer = Path.Combine(pelvotraDir, FileUtilities.FOLDER_MESSAGE_SERVER);
				var msPathFileName = Path.Combine(messageServer, FileUtilities.ASSEMBLY_MESSAGE_SERVER);

				if (File.Exists(msPathFileName + ".config")) {
					// OpenExeConfiguration takes the exe path and itself appends ".config", which
					// is why the existence check above adds that suffix.
					Configuration msConfig = ConfigurationManager.OpenExeConfiguration(msPathFileName);
					return msConfig;
				}

			} else if (config == FileUtilities.ASSEMBLY_COMM_SERVER) {
				var commServer = Path.Combine(pelvotraDir, FileUtilities.FOLDER_COMM_SERVER);
				var csPathFileName = Path.Combine(commServer, FileUtilities.ASSEMBLY_COMM_SERVER);

				if (File.Exists(csPathFileName + ".config")) {
					var csConfig = ConfigurationManager.OpenExeConfiguration(csPathFileName);
					return csConfig;
				}

			} else if (config == FileUtilities.ASSEMBLY_GPRS_SERVER) {
				var gprsServer = Path.Combine(pelvotraDir, FileUtilities.FOLDER_GPRS_SERVER);
				var gsPathFileName = Path.Combine(gprsServer, FileUtilities.ASSEMBLY_GPRS_SERVER);

				if (File.Exists(gsPathFileName + ".config")) {
					Configuration gsConfig =
						ConfigurationManager.OpenExeConfiguration(gsPathFileName);
					return gsConfig;
				}
			}

			return null;
		}
    }
}

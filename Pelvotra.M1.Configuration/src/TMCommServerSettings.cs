/*
 * Builds the web communication server's log and archive settings from the running program's app
 * settings in one static call. FromConfig resolves the live log directory and the archive
 * directory, then parses the archive options into a TMArchiveSettings and copies that into the
 * result. Both types are structs, so a change made to an ArchiveSettings value read from the
 * property does not reach the stored copy unless it is assigned back.
 */
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using NLog.Targets;

namespace Pelvotra.M1.Configuration
{
    /// <summary>
    /// Settings of the web communication server (TMWebComm).
    /// </summary>
    public struct TMCommServerSettings
    {
        private string sLogFilePath;
        private TMArchiveSettings objArchiveSettings;

        public string LogDirectory
        {
            get { return sLogFilePath; }
            set { sLogFilePath = value; }
        }

        public TMArchiveSettings ArchiveSettings
        {
            get { return objArchiveSettings; }
            set { objArchiveSettings = value; }
        }

        public static TMCommServerSettings FromConfig()
        {
            TMCommServerSettings settings = new TMCommServerSettings();
            // An unset or "#default" value for either directory maps to a subfolder of this
            // folder, "logs" or "archivelogs".
            string sDefaultDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            string sLog = ConfigurationManager.AppSettings["dumplog"];
            settings.LogDirectory = string.IsNullOrEmpty(sLog) || sLog == "#default" ? Path.Combine(sDefaultDir, "logs") : sLog;

            TMArchiveSettings objArchiveSettings = new TMArchiveSettings();
            string sArchiveLog = ConfigurationManager.AppSettings["archivelog"];
            objArchiveSettings.ArchiveLogDirectory = string.IsNullOrEmpty(sArchiveLog) || sArchiveLog == "#default" ? Path.Combine(sDefaultDir, "archivelogs") : sArchiveLog;
            // archivetype and archiveperiod are parsed whenever the key exists, while
            // archivemaxsize is parsed only when it is non-empty; an absent key leaves the
            // default.
            if (ConfigurationManager.AppSettings["archivetype"] != null)
            {
                objArchiveSettings.ArchiveMethod = (EArchiveLogType)Int32.Parse(ConfigurationManager.AppSettings["archivetype"]);
            }
            if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["archivemaxsize"]))
            {
                objArchiveSettings.ArchiveMaxSize = Int32.Parse(ConfigurationManager.AppSettings["archivemaxsize"]);
            }
            // archiveperiod: 0 None, 1 Minute, 2 Hour, 3 Day, 4 Month, 5 Year
            FileArchivePeriod[] arrPeriods = { FileArchivePeriod.None, FileArchivePeriod.Minute, FileArchivePeriod.Hour, FileArchivePeriod.Day, FileArchivePeriod.Month, FileArchivePeriod.Year };
            if (ConfigurationManager.AppSettings["archiveperiod"] != null)
            {
                // The number indexes arrPeriods, so 3 gives Day; a value outside 0 to 5 throws
                // IndexOutOfRangeException.
                objArchiveSettings.ArchivePeriod = arrPeriods[Int32.Parse(ConfigurationManager.AppSettings["archiveperiod"])];
            }
            settings.ArchiveSettings = objArchiveSettings;
            return settings;
        }
    }
}

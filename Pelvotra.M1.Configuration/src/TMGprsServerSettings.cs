/*
 * Reads and writes a server process's settings held in the AppSettings section of a .NET
 * configuration file. Both FromConfig overloads begin from an empty struct and assign each field
 * from one key, using fixed defaults when an entry is missing or empty. They pass the database
 * part to TMDBConnectionSettings.FromConfig. The parameterless overload reads the running
 * application's config, while the path overload and Save both use the config of the executable at
 * a given path. The log directory lives under the dumplog key; every other key name matches
 * TMDbToolsSettings, so both structs reading one file share those entries.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using NLog;
using NLog.Targets;
using System.Reflection;
using System.IO;

namespace Pelvotra.M1.Configuration
{
    /// <summary>
    /// Value type: each assignment copies all fields, so edits made on a copy are lost unless that
    /// same copy is the one saved.
    /// </summary>
    public struct TMGprsServerSettings
    {
        // GPS configuration
        private string sLogFilePath;
        /// <summary>
        /// Left at its default when any archive key is missing, because the loaders then skip the
        /// whole archive block.
        /// </summary>
        private TMArchiveSettings objArchiveSettings;        
        /// <summary>
        /// Set from TMDBConnectionSettings.FromConfig; Save writes its four members to
        /// dbservername, dbusername, dbpassword and dbuseintegrated.
        /// </summary>
        private TMDBConnectionSettings objDBSettings;
        /// <summary>
        /// 7070 unless portlogbroadcast holds something other than null, empty or '#default'.
        /// </summary>
        private int nPortLogBroadcast;

        // data broadcast configuration
        private int nPortFwdBroadcast;
        /// <summary>
        /// No default: null unless serveripfwd has a non-empty value.
        /// </summary>
        private string sIPDataFoward;

        /// <summary>
        /// Null unless serveriplisten has a non-empty value; Save stores null as an empty string,
        /// which loads back as null.
        /// </summary>
        private string sIPMain;
        private int nPortMain;
        /// <summary>
        /// Never below 10 right after loading; values set later through BackLog are not checked.
        /// </summary>
        private int nBackLog;

        public int BackLog
        {
            get { return nBackLog; }
            set { nBackLog = value; }
        }

        /// <summary>
        /// Either the dumplog entry as written or the logs subfolder of the executing assembly's
        /// directory. Since Save stores the resolved absolute path, a '#default' entry is replaced
        /// after saving.
        /// </summary>
        public string LogDirectory
        {
            get { return sLogFilePath; }
            set { sLogFilePath = value; }
        }

        public int LogPortBroadcast
        {
            get { return nPortLogBroadcast; }
            set { nPortLogBroadcast = value; }
        }
        
        public TMDBConnectionSettings DBConnectionSettings
        {
            get { return objDBSettings; }
            set { objDBSettings = value; }
        }

        public TMArchiveSettings ArchiveSettings
        {
            get
            {
                return objArchiveSettings;
            }
            set
            {
                objArchiveSettings = value;
            }
        }

        public string IPDataForwardBroadcast
        {
            get { return sIPDataFoward; }
            set { sIPDataFoward = value; }
        }

        public int PortDataForwardBroadcast
        {
            get { return nPortFwdBroadcast; }
            set { nPortFwdBroadcast = value; }
        }

        public string IPMain
        {
            get { return sIPMain; }
            set { sIPMain = value; }
        }

        public int PortMain
        {
            get { return nPortMain; }
            set { nPortMain = value; }
        }

        /// <summary>
        /// Reads the running application's AppSettings, where an absent key is null. int.Parse is
        /// used without a fallback, so a malformed number in any numeric entry ends the method with
        /// FormatException or OverflowException.
        /// </summary>
        public static TMGprsServerSettings FromConfig()
        {
            // Anything not assigned below keeps its zero or null default, such as both IP
            // addresses when their keys are empty.
            TMGprsServerSettings objSettings = new TMGprsServerSettings();
            // log directory
            if (ConfigurationManager.AppSettings["dumplog"] != null && ConfigurationManager.AppSettings["dumplog"] != "#default" && ConfigurationManager.AppSettings["dumplog"] != string.Empty)
                objSettings.LogDirectory = ConfigurationManager.AppSettings["dumplog"];
            else
                objSettings.LogDirectory = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "logs");

            // Null, empty or the marker '#default' all select port 7070; any other text must be an
            // integer.
            if (ConfigurationManager.AppSettings["portlogbroadcast"] != null && ConfigurationManager.AppSettings["portlogbroadcast"] != "#default" && ConfigurationManager.AppSettings["portlogbroadcast"] != string.Empty)
                objSettings.LogPortBroadcast = int.Parse(ConfigurationManager.AppSettings["portlogbroadcast"]);
            else
                objSettings.LogPortBroadcast = 7070;

            // The database part comes from its own loader reading the same application config.
            objSettings.DBConnectionSettings = TMDBConnectionSettings.FromConfig();

            // preload archive setting first
            if (ConfigurationManager.AppSettings["archivelog"] != null &&
                ConfigurationManager.AppSettings["archivetype"] != null &&
                ConfigurationManager.AppSettings["archivemaxsize"] != null &&
                ConfigurationManager.AppSettings["archiveperiod"] != null)
            {
                // Built only when all four archive keys exist. With a partial set the struct's
                // ArchiveSettings is never assigned. An archivelog of '#default' or empty points
                // at the archivelogs folder beside the executing assembly.
                TMArchiveSettings objArchiveSettings = new TMArchiveSettings();

                // archive log file location
                if (ConfigurationManager.AppSettings["archivelog"] != "#default" && ConfigurationManager.AppSettings["archivelog"] != string.Empty)
                    objArchiveSettings.ArchiveLogDirectory = ConfigurationManager.AppSettings["archivelog"];
                else
                    objArchiveSettings.ArchiveLogDirectory = Path.Combine(Path.GetDirectoryName(
                        Assembly.GetExecutingAssembly().Location), "archivelogs");

                // what method to use for archive
                EArchiveLogType eArchiveType = (EArchiveLogType)int.Parse(ConfigurationManager.AppSettings["archivetype"]);
                // The integer is cast to EArchiveLogType without checking it against the enum's
                // members.
                objArchiveSettings.ArchiveMethod = eArchiveType;

                // how big we want the archive size to be
                if (ConfigurationManager.AppSettings["archivemaxsize"] != string.Empty)
                {
                    // An empty archivemaxsize skips parsing and keeps the default size.
                    objArchiveSettings.ArchiveMaxSize = int.Parse(ConfigurationManager.AppSettings["archivemaxsize"]);
                }

                // if the archive is set to duration, how long do we want to hold the hold archiving fields
                FileArchivePeriod eArchivePeriod = FileArchivePeriod.None;
                // Codes 0 to 5 select None, Minute, Hour, Day, Month and Year. For example, '2'
                // gives Hour, while '9' matches nothing and keeps the None assigned above.
                switch (int.Parse(ConfigurationManager.AppSettings["archiveperiod"]))
                {
                    case 0:
                        eArchivePeriod = FileArchivePeriod.None;
                        break;
                    case 1:
                        eArchivePeriod = FileArchivePeriod.Minute;
                        break;
                    case 2:
                        eArchivePeriod = FileArchivePeriod.Hour;
                        break;
                    case 3:
                        eArchivePeriod = FileArchivePeriod.Day;
                        break;
                    case 4:
                        eArchivePeriod = FileArchivePeriod.Month;
                        break;
                    case 5:
                        eArchivePeriod = FileArchivePeriod.Year;
                        break;
                }
                
                objArchiveSettings.ArchivePeriod = eArchivePeriod;                 
                
                // Copied into the outer struct only after every archive member has been filled in.
                objSettings.ArchiveSettings = objArchiveSettings;
            }

            // data broadcast configuration
            if (ConfigurationManager.AppSettings["portfwddatabroadcast"] != null && ConfigurationManager.AppSettings["portfwddatabroadcast"].Length > 0)
                objSettings.PortDataForwardBroadcast = int.Parse(ConfigurationManager.AppSettings["portfwddatabroadcast"].ToString());
            else
                objSettings.PortDataForwardBroadcast = 9565;

            // Only null and zero-length count as missing for these keys; '#default' has no special
            // meaning here. The forwarding port above uses 9565 in that case, and the forwarding
            // address has no default.
            if (ConfigurationManager.AppSettings["serveripfwd"] != null && ConfigurationManager.AppSettings["serveripfwd"].Length > 0)
                objSettings.IPDataForwardBroadcast = ConfigurationManager.AppSettings["serveripfwd"].ToString();

            if (ConfigurationManager.AppSettings["serveriplisten"] != null && ConfigurationManager.AppSettings["serveriplisten"].Length > 0)
                objSettings.IPMain = ConfigurationManager.AppSettings["serveriplisten"].ToString();

            // The listen port falls back to 9566 when serverportlisten is missing or empty.
            if (ConfigurationManager.AppSettings["serverportlisten"] != null && ConfigurationManager.AppSettings["serverportlisten"].Length > 0)
                objSettings.PortMain = int.Parse(ConfigurationManager.AppSettings["serverportlisten"].ToString());
            else
                objSettings.PortMain = 9566;

            // Floor of 10: '0' or '8' becomes 10, '64' stays 64, and a missing or empty entry also
            // means 10. No upper limit is applied.
            if (ConfigurationManager.AppSettings["maxsocketqueue"] != null && ConfigurationManager.AppSettings["maxsocketqueue"].Length > 0)
            {
                objSettings.BackLog = int.Parse(ConfigurationManager.AppSettings["maxsocketqueue"].ToString());
                if (objSettings.BackLog < 10) objSettings.BackLog = 10;
            }
            else
                objSettings.BackLog = 10;

            return objSettings;
        }

        /// <summary>
        /// Opens the configuration of the executable at sPath and applies the same keys, defaults
        /// and checks as the parameterless overload. Absent keys come back as null elements, hence
        /// the element null checks before each Value read.
        /// </summary>
        public static TMGprsServerSettings FromConfig(string sPath)
        {
            System.Configuration.Configuration config = ConfigurationManager.OpenExeConfiguration(sPath);
            TMGprsServerSettings objSettings = new TMGprsServerSettings();
            // log directory
            if (config.AppSettings.Settings["dumplog"] != null && config.AppSettings.Settings["dumplog"].Value != "#default" && config.AppSettings.Settings["dumplog"].Value != string.Empty)
                objSettings.LogDirectory = config.AppSettings.Settings["dumplog"].Value;
            else
                objSettings.LogDirectory = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "logs");

            if (config.AppSettings.Settings["portlogbroadcast"] != null && config.AppSettings.Settings["portlogbroadcast"].Value != "#default" && config.AppSettings.Settings["portlogbroadcast"].Value != string.Empty)
                objSettings.LogPortBroadcast = int.Parse(config.AppSettings.Settings["portlogbroadcast"].Value);
            else
                objSettings.LogPortBroadcast = 7070;

            // Database settings are read from the same path as everything else here.
            objSettings.DBConnectionSettings = TMDBConnectionSettings.FromConfig(sPath);

            // preload archive setting first
            if (config.AppSettings.Settings["archivelog"] != null &&
                config.AppSettings.Settings["archivetype"] != null &&
                config.AppSettings.Settings["archivemaxsize"] != null &&
                config.AppSettings.Settings["archiveperiod"] != null)
            {
                // All four archive elements are non-null here, so each Value is read directly.
                TMArchiveSettings objArchiveSettings = new TMArchiveSettings();

                // archive log file location
                if (config.AppSettings.Settings["archivelog"].Value != "#default" && config.AppSettings.Settings["archivelog"].Value != string.Empty)
                    objArchiveSettings.ArchiveLogDirectory = config.AppSettings.Settings["archivelog"].Value;
                else
                    objArchiveSettings.ArchiveLogDirectory = Path.Combine(Path.GetDirectoryName(
                        Assembly.GetExecutingAssembly().Location), "archivelogs");

                // what method to use for archive
                EArchiveLogType eArchiveType = (EArchiveLogType)int.Parse(config.AppSettings.Settings["archivetype"].Value);
                objArchiveSettings.ArchiveMethod = eArchiveType;

                // how big we want the archive size to be
                if (config.AppSettings.Settings["archivemaxsize"].Value != string.Empty)
                {
                    objArchiveSettings.ArchiveMaxSize = int.Parse(config.AppSettings.Settings["archivemaxsize"].Value);
                }

                // if the archive is set to duration, how long do we want to hold the hold archiving fields
                FileArchivePeriod eArchivePeriod = FileArchivePeriod.None;
                // Same code-to-period mapping as the parameterless overload; Save writes the
                // inverse.
                switch (int.Parse(config.AppSettings.Settings["archiveperiod"].Value))
                {
                    case 0:
                        eArchivePeriod = FileArchivePeriod.None;
                        break;
                    case 1:
                        eArchivePeriod = FileArchivePeriod.Minute;
                        break;
                    case 2:
                        eArchivePeriod = FileArchivePeriod.Hour;
                        break;
                    case 3:
                        eArchivePeriod = FileArchivePeriod.Day;
                        break;
                    case 4:
                        eArchivePeriod = FileArchivePeriod.Month;
                        break;
                    case 5:
                        eArchivePeriod = FileArchivePeriod.Year;
                        break;
                }

                objArchiveSettings.ArchivePeriod = eArchivePeriod;

                objSettings.ArchiveSettings = objArchiveSettings;
            }

            // data broadcast configuration
            if (config.AppSettings.Settings["portfwddatabroadcast"] != null && config.AppSettings.Settings["portfwddatabroadcast"].Value.Length > 0)
                objSettings.PortDataForwardBroadcast = int.Parse(config.AppSettings.Settings["portfwddatabroadcast"].Value.ToString());
            else
                objSettings.PortDataForwardBroadcast = 9565;

            if (config.AppSettings.Settings["serveripfwd"] != null && config.AppSettings.Settings["serveripfwd"].Value.Length > 0)
                objSettings.IPDataForwardBroadcast = config.AppSettings.Settings["serveripfwd"].Value.ToString();

            if (config.AppSettings.Settings["serveriplisten"] != null && config.AppSettings.Settings["serveriplisten"].Value.Length > 0)
                objSettings.IPMain = config.AppSettings.Settings["serveriplisten"].Value.ToString();

            if (config.AppSettings.Settings["serverportlisten"] != null && config.AppSettings.Settings["serverportlisten"].Value.Length > 0)
                objSettings.PortMain = int.Parse(config.AppSettings.Settings["serverportlisten"].Value.ToString());
            else
                objSettings.PortMain = 9566;

            // Same floor of 10 as the parameterless overload.
            if (config.AppSettings.Settings["maxsocketqueue"] != null && config.AppSettings.Settings["maxsocketqueue"].Value.Length > 0)
            {
                objSettings.BackLog = int.Parse(config.AppSettings.Settings["maxsocketqueue"].Value.ToString());
                if (objSettings.BackLog < 10) objSettings.BackLog = 10;
            }
            else
                objSettings.BackLog = 10;

            return objSettings;
        }

        /// <summary>
        /// Overwrites this struct's keys in the AppSettings of the executable config at sPath and
        /// writes the file. Each Remove before Add leaves the key with just the new value rather
        /// than merging it with one already present. Unrelated keys remain as they were.
        /// </summary>
        public void Save(string sPath)
        {
            try
            {
                // Starts at 0, which is also what any period not listed in the switch is saved as.
                int nArchiveMethod = 0;

                System.Configuration.Configuration config = ConfigurationManager.OpenExeConfiguration(sPath);

                // log directory
                config.AppSettings.Settings.Remove("dumplog");
                config.AppSettings.Settings.Add("dumplog", sLogFilePath);

                // archive log file location
                config.AppSettings.Settings.Remove("archivelog");
                config.AppSettings.Settings.Add("archivelog", objArchiveSettings.ArchiveLogDirectory);

                // what method to use for archive
                config.AppSettings.Settings.Remove("archivetype");
                // The enum's numeric form, which the loaders parse and cast back.
                config.AppSettings.Settings.Add("archivetype", ((int)objArchiveSettings.ArchiveMethod).ToString());

                // how big we want the archive size to be
                config.AppSettings.Settings.Remove("archivemaxsize");
                config.AppSettings.Settings.Add("archivemaxsize", objArchiveSettings.ArchiveMaxSize.ToString());

                // if the archive is set to duration, how long do we want to hold the hold archiving fields
                config.AppSettings.Settings.Remove("archiveperiod");
                // Mirrors the loaders: None 0, Minute 1, Hour 2, Day 3, Month 4, Year 5.
                switch (objArchiveSettings.ArchivePeriod)
                {
                    case FileArchivePeriod.None:
                        nArchiveMethod = 0;
                        break;
                    case FileArchivePeriod.Month:
                        nArchiveMethod = 4;
                        break;
                    case FileArchivePeriod.Year:
                        nArchiveMethod = 5;
                        break;
                    case FileArchivePeriod.Minute:
                        nArchiveMethod = 1;
                        break;
                    case FileArchivePeriod.Hour:
                        nArchiveMethod = 2;
                        break;
                    case FileArchivePeriod.Day:
                        nArchiveMethod = 3;
                        break;
                }
                config.AppSettings.Settings.Add("archiveperiod", nArchiveMethod.ToString());

                // database connection setting
                config.AppSettings.Settings.Remove("dbservername");
                config.AppSettings.Settings.Add("dbservername", objDBSettings.Server);

                config.AppSettings.Settings.Remove("dbusername");
                config.AppSettings.Settings.Add("dbusername", objDBSettings.Username);

                config.AppSettings.Settings.Remove("dbpassword");
                config.AppSettings.Settings.Add("dbpassword", objDBSettings.Password);

                config.AppSettings.Settings.Remove("dbuseintegrated");
                // bool.ToString yields 'True' or 'False'.
                config.AppSettings.Settings.Add("dbuseintegrated", objDBSettings.UseIntegratedSecurity.ToString());

                // port setting
                config.AppSettings.Settings.Remove("portfwddatabroadcast");
                config.AppSettings.Settings.Add("portfwddatabroadcast", this.nPortFwdBroadcast.ToString());

                config.AppSettings.Settings.Remove("serverportlisten");
                config.AppSettings.Settings.Add("serverportlisten", this.nPortMain.ToString());

                config.AppSettings.Settings.Remove("serveriplisten");
                // A null address is stored as an empty string, which a later load treats as
                // absent, leaving the property null.
                config.AppSettings.Settings.Add("serveriplisten", this.sIPMain ?? string.Empty);

                config.AppSettings.Settings.Remove("serveripfwd");
                config.AppSettings.Settings.Add("serveripfwd", this.sIPDataFoward ?? string.Empty);

                config.AppSettings.Settings.Remove("portlogbroadcast");
                config.AppSettings.Settings.Add("portlogbroadcast", this.nPortLogBroadcast.ToString());

                config.AppSettings.Settings.Remove("maxsocketqueue");
                // Stored without the floor; the next load raises anything under 10.
                config.AppSettings.Settings.Add("maxsocketqueue", this.nBackLog.ToString());
                
                // save
                config.Save();
            }
            catch (Exception)
            {
                // Rethrows the same exception with its stack trace intact, so failures from
                // opening or saving the file reach the caller.
                throw;
            }
        }
    }
}

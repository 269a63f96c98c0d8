/*
 * Loads the service's settings from the appSettings section of a .NET configuration file into
 * value-type structs and writes them back. FromConfig(string) opens the config of the executable
 * at a given path, while the parameterless FromConfig reads the running process's own
 * configuration. Save writes each key back with Remove then Add and commits with a single
 * cfg.Save. In both loaders, an empty or #default directory value falls back to a folder beside
 * the executing assembly. Archive, notification, third-party, resend and modem-interval values are
 * read only when all four archive keys are present; otherwise those members keep their default
 * values.
 */
using System;
using System.Configuration;
using System.Reflection;
using System.IO;
using System.Text;

using NLog.Targets;

namespace Pelvotra.M1.Configuration
{
    public struct TMServiceSettings
    {
        /// <summary>
        /// Backed by the dumplog key and by default the logs folder beside the executing assembly.
        /// </summary>
        string sLogFilePath;
        TMArchiveSettings objArchiveSettings;
        TMDBConnectionSettings objDBSettings;
        TMNotificationSettings objNotifySettings;
        
        /// <summary>
        /// Backed by the portlogbroadcast key and by default Constants.c_nPORT_LOG_BROADCAST.
        /// </summary>
        int nPortLogBroadcast;
        /// <summary>
        /// Stays 0, the struct default, unless the archive keys and resendno are all present when
        /// loading.
        /// </summary>
        int nResendNo;
        /// <summary>
        /// Stays 0 unless the archive keys and modeminboxread are all present; FromConfig(string)
        /// uses 30000 when the value does not parse.
        /// </summary>
        int nReadModemInterval;

        /// <summary>
        /// Stays null when reportlanguages is absent; Save writes a null array as an empty value.
        /// </summary>
        string[] arrReportLanguages;

        /// <summary>
        /// Read in FromConfig(string) only when listenfrom is non-empty, and in FromConfig() only
        /// when enabletcpudp is non-empty.
        /// </summary>
        TMThirdPartyCommunicationSettings objThirdPartyCommSettings;

        public string LogDirectory
        {
            get
            {
                return sLogFilePath;
            }
            set
            {
                sLogFilePath = value;
            }
        }

        public int LogPortBroadcast
        {
            get
            {
                return nPortLogBroadcast;
            }
            set
            {
                nPortLogBroadcast = value;
            }
        }

        public TMDBConnectionSettings DBConnectionSettings
        {
            get
            {
                return objDBSettings;
            }
            set
            {
                objDBSettings = value;
            }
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

        public string[] ReportLanguages
        {
            get
            {
                return arrReportLanguages;
            }
            set
            {
                arrReportLanguages = value;
            }
        }

        public TMNotificationSettings NotificationSettings
        {
            get
            {
                return objNotifySettings;
            }
            set
            {
                objNotifySettings = value;
            }
        }

        public int ResendNo
        {
            get
            {
                return nResendNo;
            }
            set
            {
                nResendNo = value;
            }
        }

        public int ReadModemInterval
        {
            get
            {
                return nReadModemInterval;
            }
            set
            {
                nReadModemInterval = value;
            }
        }

        public TMThirdPartyCommunicationSettings ThirdPartyCommSettings
        {
            get
            {
                return objThirdPartyCommSettings;
            }
            set
            {
                objThirdPartyCommSettings = value;
            }
        }
        
        /// <summary>
        /// Opens the config of the executable at sPath, so it can load another program's settings;
        /// Save(sPath) writes the same file back.
        /// </summary>
        public static TMServiceSettings FromConfig(string sPath)
        {
            // Reading Settings["key"] gives null for a missing key, so every optional key is
            // checked for null before .Value is used.
            var cfg = ConfigurationManager.OpenExeConfiguration(sPath);

            //logdirectory
            TMServiceSettings settings = new TMServiceSettings();

            // A missing, empty or #default value uses "logs" beside this assembly, so an assembly
            // in C:\svc gives C:\svc\logs.
            if (cfg.AppSettings.Settings["dumplog"] != null && cfg.AppSettings.Settings["dumplog"].Value != "#default" && cfg.AppSettings.Settings["dumplog"].Value != string.Empty)
            {
                settings.LogDirectory = cfg.AppSettings.Settings["dumplog"].Value;
            }
            else
            {
                settings.LogDirectory = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "logs");
            }

            //logportbroadcast
            if (cfg.AppSettings.Settings["portlogbroadcast"] != null && cfg.AppSettings.Settings["portlogbroadcast"].Value != "#default")
            {
                // Any value other than #default must be an integer, because Int32.Parse throws on
                // text and on an empty string.
                settings.LogPortBroadcast = Int32.Parse(cfg.AppSettings.Settings["portlogbroadcast"].Value);
            }
            else
            {
                settings.LogPortBroadcast = Constants.c_nPORT_LOG_BROADCAST;
            }

            //db
            settings.DBConnectionSettings = TMDBConnectionSettings.FromConfig(sPath);

            //reportlangauges
            if (cfg.AppSettings.Settings["reportlanguages"] != null && cfg.AppSettings.Settings["reportlanguages"].Value != string.Empty)
            {
                string sLangs = cfg.AppSettings.Settings["reportlanguages"].Value;
                // Empty pieces are dropped, so "en|de|", the form Save writes, gives two
                // languages, en and de.
                string[] arrLangSplit = sLangs.Split(new []{'|'}, StringSplitOptions.RemoveEmptyEntries);
                settings.ReportLanguages = arrLangSplit;
            }

            //archivelog
            if (cfg.AppSettings.Settings["archivelog"] != null && cfg.AppSettings.Settings["archivetype"] != null && cfg.AppSettings.Settings["archivemaxsize"] != null && cfg.AppSettings.Settings["archiveperiod"] != null)
            {
                // Everything read from here to the end of this block depends on all four archive
                // keys being present, and Save always writes all four.
                TMArchiveSettings objArchiveSettings = new TMArchiveSettings();
                //archive dir
                if (cfg.AppSettings.Settings["archivelog"].Value != "#default" && cfg.AppSettings.Settings["archivelog"].Value != string.Empty)
                {
                    objArchiveSettings.ArchiveLogDirectory = cfg.AppSettings.Settings["archivelog"].Value;
                }
                else
                {
                    // A blank or #default archivelog value uses "archivelogs" beside this
                    // assembly.
                    objArchiveSettings.ArchiveLogDirectory = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "archivelogs");
                }

                //archiveType
                objArchiveSettings.ArchiveMethod = (EArchiveLogType)Int32.Parse(cfg.AppSettings.Settings["archivetype"].Value);

                //archivesize
                if (cfg.AppSettings.Settings["archivemaxsize"].Value != string.Empty)
                {
                    // When archivemaxsize is empty, ArchiveMaxSize is not assigned and keeps its
                    // default.
                    objArchiveSettings.ArchiveMaxSize = Int32.Parse(cfg.AppSettings.Settings["archivemaxsize"].Value);
                }

                //archiveperiod
                FileArchivePeriod archivePeriod = FileArchivePeriod.None;
                // The values 0 to 5 map to None, Minute, Hour, Day, Month and Year, the inverse of
                // Save's mapping; for example, 3 loads Day and saves as 3 again. Any other integer
                // leaves None, and a non-integer throws.
                switch (Int32.Parse(cfg.AppSettings.Settings["archiveperiod"].Value))
                {
                    case 0:
                        archivePeriod = FileArchivePeriod.None;
                        break;
                    case 1:
                        archivePeriod = FileArchivePeriod.Minute;
                        break;
                    case 2:
                        archivePeriod = FileArchivePeriod.Hour;
                        break;
                    case 3:
                        archivePeriod = FileArchivePeriod.Day;
                        break;
                    case 4:
                        archivePeriod = FileArchivePeriod.Month;
                        break;
                    case 5:
                        archivePeriod = FileArchivePeriod.Year;
                        break;
                }

                objArchiveSettings.ArchivePeriod = archivePeriod;
                settings.ArchiveSettings = objArchiveSettings;

                // Entered whenever notifyemail exists, even if it is empty; each key read below
                // must then exist, because .Value on a missing key throws, and every bool and int
                // value must parse.
                if (cfg.AppSettings.Settings["notifyemail"] != null)
                {
                    TMNotificationSettings objNotifySettings = new TMNotificationSettings();
                    objNotifySettings.SmtpServer = cfg.AppSettings.Settings["smtp_server"].Value.ToString();
                    objNotifySettings.SmtpUser = cfg.AppSettings.Settings["smtp_user"].Value.ToString();
                    objNotifySettings.SmtpPassword = cfg.AppSettings.Settings["smtp_password"].Value.ToString();

                    objNotifySettings.EnableEmailNotification = Boolean.Parse(cfg.AppSettings.Settings["notifyemail"].Value.ToString());
                    objNotifySettings.EnableMobileNotification = Boolean.Parse(cfg.AppSettings.Settings["notifymobile"].Value.ToString());

                    // Splitting on ';' without empty entries turns "a;b;", as Save writes it, into
                    // two entries.
                    objNotifySettings.EmailAddressToNotify = cfg.AppSettings.Settings["emailnotification"].Value.Split(new []{';'}, StringSplitOptions.RemoveEmptyEntries);
                    objNotifySettings.SmtpPort = Int32.Parse(cfg.AppSettings.Settings["smtp_port"].Value.ToString());
                    objNotifySettings.UseSSL = Boolean.Parse(cfg.AppSettings.Settings["smtp_usessl"].Value.ToString());
                    objNotifySettings.MobileToNotify = cfg.AppSettings.Settings["mobilenotification"].Value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    objNotifySettings.EmailSubjectPrefix = cfg.AppSettings.Settings["emailsubjectprefix"].Value.ToString();
                    // notifykeys is copied through as raw text without parsing.
                    objNotifySettings.StringData = cfg.AppSettings.Settings["notifykeys"].Value;
                    settings.NotificationSettings = objNotifySettings;
                }

                //TCP and UDP
                if (cfg.AppSettings.Settings["listenfrom"] != null && cfg.AppSettings.Settings["listenfrom"].Value != string.Empty)
                {
                    // Built only when listenfrom is non-empty, so settings saved with an empty
                    // ListenDataFrom are not reloaded by this overload.
                    TMThirdPartyCommunicationSettings objThirdComSettings = new TMThirdPartyCommunicationSettings();

                    // A missing or unparsable enabletcpudp value leaves the feature disabled
                    // instead of throwing, unlike the parameterless overload.
                    try
                    {
                        objThirdComSettings.IsEnabled = Boolean.Parse(cfg.AppSettings.Settings["enabletcpudp"].Value.ToString());
                    }
                    catch
                    {
                        objThirdComSettings.IsEnabled = false;
                    }

                    objThirdComSettings.ListenDataFrom = cfg.AppSettings.Settings["listenfrom"].Value.ToString();
                    // protocol and postdatato must exist once listenfrom is set, or .Value throws.
                    objThirdComSettings.Protocol = cfg.AppSettings.Settings["protocol"].Value.ToString();
                    // postdatato uses ';' as separator, so "h1;h2;" gives two targets.
                    string[] sPostTo = cfg.AppSettings.Settings["postdatato"].Value.ToString().Split(new[] {';'}, StringSplitOptions.RemoveEmptyEntries);

                    objThirdComSettings.PostDataTo = sPostTo;
                    settings.ThirdPartyCommSettings = objThirdComSettings;
                }
                
                //other options
                if (cfg.AppSettings.Settings["resendno"] != null && cfg.AppSettings.Settings["resendno"].Value != string.Empty)
                {
                    // A failed TryParse sets n to 0, so the else branch assigns 6 explicitly as
                    // the fallback.
                    int n = 6;
                    if (Int32.TryParse(cfg.AppSettings.Settings["resendno"].Value, out n))
                    {
                        settings.ResendNo = n;
                    }
                    else
                    {
                        settings.ResendNo = 6;
                    }
                }
                if (cfg.AppSettings.Settings["modeminboxread"] != null && cfg.AppSettings.Settings["modeminboxread"].Value != string.Empty)
                {
                    // The same pattern as resendno, with 30000 as the fallback when the value does
                    // not parse.
                    int n = 30000;
                    if (Int32.TryParse(cfg.AppSettings.Settings["modeminboxread"].Value, out n))
                    {
                        settings.ReadModemInterval = n;
                    }
                    else
                    {
                        settings.ReadModemInterval = 30000;
                    }
                }
            }                                 
            
            // Sections whose keys were absent come back with default struct values or null arrays.
            return settings;
        }

        /// <summary>
        /// Reads through ConfigurationManager.AppSettings, whose string indexer returns null for
        /// missing keys. Unlike the path overload, DB settings are read after report languages,
        /// notifications also need a non-empty notifyemail, and the third-party block depends on
        /// enabletcpudp.
        /// </summary>
        public static TMServiceSettings FromConfig()
        {
            //logdirectory
            TMServiceSettings settings = new TMServiceSettings();

            // Uses the same dumplog fallback as the path overload.
            if (ConfigurationManager.AppSettings["dumplog"] != null && ConfigurationManager.AppSettings["dumplog"] != "#default" && ConfigurationManager.AppSettings["dumplog"] != string.Empty)
            {
                settings.LogDirectory = ConfigurationManager.AppSettings["dumplog"];
            }
            else
            {
                settings.LogDirectory = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "logs");
            }

            //logportbroadcast
            if (ConfigurationManager.AppSettings["portlogbroadcast"] != null && ConfigurationManager.AppSettings["portlogbroadcast"] != "#default")
            {
                // Any value other than #default must parse as an integer or Int32.Parse throws.
                settings.LogPortBroadcast = Int32.Parse(ConfigurationManager.AppSettings["portlogbroadcast"]);
            }
            else
            {
                settings.LogPortBroadcast = Constants.c_nPORT_LOG_BROADCAST;
            }

            //reportlangauges
            if (ConfigurationManager.AppSettings["reportlanguages"] != null && ConfigurationManager.AppSettings["portlogbroadcast"] != string.Empty)
            {
                string sLangs = ConfigurationManager.AppSettings["reportlanguages"];
                // Uses the same '|' split with empty pieces removed as the path overload.
                string[] arrLangSplit = sLangs.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                settings.ReportLanguages = arrLangSplit;
            }

            // Loads the DB connection values from the running process's config rather than from a
            // path.
            settings.DBConnectionSettings = TMDBConnectionSettings.FromConfig();

            //archivelog
            if (ConfigurationManager.AppSettings["archivelog"] != null && ConfigurationManager.AppSettings["archivetype"] != null && ConfigurationManager.AppSettings["archivemaxsize"] != null && ConfigurationManager.AppSettings["archiveperiod"] != null)
            {
                // Like the path overload, the rest of the block is read only when all four archive
                // keys exist.
                TMArchiveSettings objArchiveSettings = new TMArchiveSettings();
                //archive dir
                if (ConfigurationManager.AppSettings["archivelog"] != "#default" && ConfigurationManager.AppSettings["archivelog"] != string.Empty)
                {
                    objArchiveSettings.ArchiveLogDirectory = ConfigurationManager.AppSettings["archivelog"];
                }
                else
                {
                    objArchiveSettings.ArchiveLogDirectory = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "archivelogs");
                }

                //archiveType
                objArchiveSettings.ArchiveMethod = (EArchiveLogType)Int32.Parse(ConfigurationManager.AppSettings["archivetype"]);

                //archivesize
                if (ConfigurationManager.AppSettings["archivemaxsize"] != string.Empty)
                {
                    // An empty archivemaxsize value leaves ArchiveMaxSize unassigned.
                    objArchiveSettings.ArchiveMaxSize = Int32.Parse(ConfigurationManager.AppSettings["archivemaxsize"]);
                }
                
                //archiveperiod
                FileArchivePeriod archivePeriod = FileArchivePeriod.None;
                // Uses the same 0 to 5 mapping as the path overload; unlisted integers keep None.
                switch(Int32.Parse(ConfigurationManager.AppSettings["archiveperiod"]))
                {
                    case 0:
                        archivePeriod = FileArchivePeriod.None;
                        break;
                    case 1:
                        archivePeriod = FileArchivePeriod.Minute;
                        break;
                    case 2:
                        archivePeriod = FileArchivePeriod.Hour;
                        break;
                    case 3:
                        archivePeriod = FileArchivePeriod.Day;
                        break;
                    case 4:
                        archivePeriod = FileArchivePeriod.Month;
                        break;
                    case 5:
                        archivePeriod = FileArchivePeriod.Year;
                        break;
                }

                objArchiveSettings.ArchivePeriod = archivePeriod;
                settings.ArchiveSettings = objArchiveSettings;

                #region notifications
                // Requires notifyemail to be non-empty; the SMTP, mobile and list keys below must
                // all exist, since calling ToString or Split on a null entry throws.
                if (ConfigurationManager.AppSettings["notifyemail"] != null && ConfigurationManager.AppSettings["notifyemail"] != string.Empty)
                {
                    TMNotificationSettings objNotifySettings = new TMNotificationSettings();
                    objNotifySettings.SmtpServer = ConfigurationManager.AppSettings["smtp_server"].ToString();
                    objNotifySettings.SmtpUser = ConfigurationManager.AppSettings["smtp_user"].ToString();
                    objNotifySettings.SmtpPassword = ConfigurationManager.AppSettings["smtp_password"].ToString();

                    objNotifySettings.EnableEmailNotification = Boolean.Parse(ConfigurationManager.AppSettings["notifyemail"].ToString());
                    objNotifySettings.EnableMobileNotification = Boolean.Parse(ConfigurationManager.AppSettings["notifymobile"].ToString());

                    objNotifySettings.EmailAddressToNotify = ConfigurationManager.AppSettings["emailnotification"].Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    objNotifySettings.SmtpPort = Int32.Parse(ConfigurationManager.AppSettings["smtp_port"].ToString());
                    objNotifySettings.UseSSL = Boolean.Parse(ConfigurationManager.AppSettings["smtp_usessl"].ToString());
                    objNotifySettings.MobileToNotify = ConfigurationManager.AppSettings["mobilenotification"].Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    objNotifySettings.EmailSubjectPrefix = ConfigurationManager.AppSettings["emailsubjectprefix"].ToString();
                    objNotifySettings.StringData = ConfigurationManager.AppSettings["notifykeys"];
                    settings.NotificationSettings = objNotifySettings;
                }
                #endregion
                #region third-party
                //TCP and UDP
                if (ConfigurationManager.AppSettings["enabletcpudp"] != null && ConfigurationManager.AppSettings["enabletcpudp"] != string.Empty)
                {
                    TMThirdPartyCommunicationSettings objThirdComSettings = new TMThirdPartyCommunicationSettings();
                    // enabletcpudp must parse as a bool here, and listenfrom, protocol and
                    // postdatato must exist.
                    objThirdComSettings.IsEnabled = Boolean.Parse(ConfigurationManager.AppSettings["enabletcpudp"].ToString());
                    objThirdComSettings.ListenDataFrom = ConfigurationManager.AppSettings["listenfrom"].ToString();
                    objThirdComSettings.Protocol = ConfigurationManager.AppSettings["protocol"].ToString();
                    string[] sPostTo = ConfigurationManager.AppSettings["postdatato"].ToString().Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                    objThirdComSettings.PostDataTo = sPostTo;
                    settings.ThirdPartyCommSettings = objThirdComSettings;
                }
                #endregion
                if (ConfigurationManager.AppSettings["resendno"] != null && ConfigurationManager.AppSettings["resendno"] != string.Empty)
                {
                    // A failed TryParse sets n to 0, so both branches store the parsed value or 0.
                    int n = 6;
                    if (Int32.TryParse(ConfigurationManager.AppSettings["resendno"], out n))
                    {
                        settings.ResendNo = n;
                    }
                    else
                    {
                        settings.ResendNo = n;
                    }
                }
                if (ConfigurationManager.AppSettings["modeminboxread"] != null && ConfigurationManager.AppSettings["modeminboxread"] != string.Empty)
                {
                    // As with resendno, n is 0 after a failed TryParse, so the interval then
                    // becomes 0.
                    int n = 30000;
                    if (Int32.TryParse(ConfigurationManager.AppSettings["modeminboxread"], out n))
                    {
                        settings.ReadModemInterval = n;
                    }
                    else
                    {
                        settings.ReadModemInterval = n;
                    }
                }
            }

            return settings;
        }

        /// <summary>
        /// Save configuration option to selected file.
        /// The path provided should be application file path.
        /// </summary>
        /// <param name="sPath">Path to application file that calls TMServiceSettings structure.</param>
        public void Save(string sPath)
        {
            // Each key is written by Remove then Add, because Add on an existing key in a
            // KeyValueConfigurationCollection appends to its value with a comma instead of
            // replacing it.
            try
            {
                //log archive settings
                #region archivesettings
                int nArchivePeriod = 0;
                
                // All changes stay in memory until cfg.Save at the end, so an exception partway
                // through leaves the file as it was.
                System.Configuration.Configuration cfg = ConfigurationManager.OpenExeConfiguration(sPath);

                cfg.AppSettings.Settings.Remove("dumplog");
                // Writes the resolved directory, so a loaded default path is saved literally
                // instead of as #default.
                cfg.AppSettings.Settings.Add("dumplog", sLogFilePath);
                cfg.AppSettings.Settings.Remove("archivelog");
                cfg.AppSettings.Settings.Add("archivelog", objArchiveSettings.ArchiveLogDirectory);
                cfg.AppSettings.Settings.Remove("archivetype");
                cfg.AppSettings.Settings.Add("archivetype", ((int)objArchiveSettings.ArchiveMethod).ToString());
                cfg.AppSettings.Settings.Remove("archivemaxsize");
                cfg.AppSettings.Settings.Add("archivemaxsize", objArchiveSettings.ArchiveMaxSize.ToString());
                cfg.AppSettings.Settings.Remove("archiveperiod");
                // Inverse of the loaders' switch; for example, Hour is written as 2, and any
                // unlisted period is written as 0.
                switch (objArchiveSettings.ArchivePeriod)
                {
                    case FileArchivePeriod.None:
                        nArchivePeriod = 0;
                        break;
                    case FileArchivePeriod.Hour:
                        nArchivePeriod = 2;
                        break;
                    case FileArchivePeriod.Minute:
                        nArchivePeriod = 1;
                        break;
                    case FileArchivePeriod.Month:
                        nArchivePeriod = 4;
                        break;
                    case FileArchivePeriod.Day:
                        nArchivePeriod = 3;
                        break;
                    case FileArchivePeriod.Year:
                        nArchivePeriod = 5;
                        break;
                }
                cfg.AppSettings.Settings.Add("archiveperiod", nArchivePeriod.ToString());
                #endregion
                //db
                #region dbsettings
                cfg.AppSettings.Settings.Remove("dbservername");
                // The DB values are written here, although neither loader in this struct reads
                // them directly.
                cfg.AppSettings.Settings.Add("dbservername", objDBSettings.Server);
                cfg.AppSettings.Settings.Remove("dbusername");
                cfg.AppSettings.Settings.Add("dbusername", objDBSettings.Username);
                cfg.AppSettings.Settings.Remove("dbpassword");
                cfg.AppSettings.Settings.Add("dbpassword", objDBSettings.Password);
                cfg.AppSettings.Settings.Remove("dbuseintegrated");
                // The bool is written via ToString as True or False.
                cfg.AppSettings.Settings.Add("dbuseintegrated", objDBSettings.UseIntegratedSecurity.ToString()); 
                #endregion
                //reportslanuages
                #region reportlanguages
                StringBuilder sb = new StringBuilder();
                // Each language is followed by '|', so en and de give "en|de|"; the loaders drop
                // the trailing empty piece.
                foreach (string s in arrReportLanguages ?? new string[0])
                {
                    sb.Append(s);
                    sb.Append("|");
                }
                cfg.AppSettings.Settings.Remove("reportlanguages");
                cfg.AppSettings.Settings.Add("reportlanguages", sb.ToString());
                #endregion
                #region notifications
                cfg.AppSettings.Settings.Remove("smtp_server");
                cfg.AppSettings.Settings.Add("smtp_server", objNotifySettings.SmtpServer);
                cfg.AppSettings.Settings.Remove("smtp_user");
                cfg.AppSettings.Settings.Add("smtp_user", objNotifySettings.SmtpUser);
                cfg.AppSettings.Settings.Remove("smtp_password");
                cfg.AppSettings.Settings.Add("smtp_password", objNotifySettings.SmtpPassword);
                cfg.AppSettings.Settings.Remove("smtp_port");
                cfg.AppSettings.Settings.Add("smtp_port", objNotifySettings.SmtpPort.ToString());
                cfg.AppSettings.Settings.Remove("smtp_usessl");
                // Bools are written as True or False, which Boolean.Parse in the loaders accepts.
                string sUseSSL = objNotifySettings.UseSSL.ToString();
                cfg.AppSettings.Settings.Add("smtp_usessl", sUseSSL);
                cfg.AppSettings.Settings.Remove("notifyemail");
                cfg.AppSettings.Settings.Add("notifyemail", objNotifySettings.EnableEmailNotification.ToString());
                cfg.AppSettings.Settings.Remove("emailnotification");
                // The builder is reused for each list, so it is cleared first to keep the previous
                // list out of this value.
                sb.Clear();
                // Addresses are joined with trailing ';' separators, which the loaders' Split with
                // RemoveEmptyEntries reverses.
                foreach (string s in objNotifySettings.EmailAddressToNotify ?? new string[0])
                {
                    sb.Append(s);
                    sb.Append(";");
                }
                cfg.AppSettings.Settings.Add("emailnotification", sb.ToString());
                cfg.AppSettings.Settings.Remove("emailsubjectprefix");
                cfg.AppSettings.Settings.Add("emailsubjectprefix", objNotifySettings.EmailSubjectPrefix);
                cfg.AppSettings.Settings.Remove("notifymobile");
                cfg.AppSettings.Settings.Add("notifymobile", objNotifySettings.EnableMobileNotification.ToString());
                cfg.AppSettings.Settings.Remove("mobilenotification");
                sb.Clear();
                // Mobile numbers use the same trailing-';' format as the email list.
                foreach (string s in objNotifySettings.MobileToNotify ?? new string[0])
                {
                    sb.Append(s);
                    sb.Append(";");
                }
                cfg.AppSettings.Settings.Add("mobilenotification", sb.ToString());
                cfg.AppSettings.Settings.Remove("notifykeys");
                // Written back exactly as it was loaded, without parsing.
                cfg.AppSettings.Settings.Add("notifykeys", objNotifySettings.StringData);
                #endregion
                #region thirdpartysettings
                cfg.AppSettings.Settings.Remove("protocol");
                // Third-party values are always written, so a later FromConfig() finds a non-empty
                // enabletcpudp and must then parse it together with listenfrom, protocol and
                // postdatato.
                cfg.AppSettings.Settings.Add("protocol", objThirdPartyCommSettings.Protocol);
                cfg.AppSettings.Settings.Remove("enabletcpudp");
                cfg.AppSettings.Settings.Add("enabletcpudp", objThirdPartyCommSettings.IsEnabled.ToString());
                cfg.AppSettings.Settings.Remove("listenfrom");
                cfg.AppSettings.Settings.Add("listenfrom", objThirdPartyCommSettings.ListenDataFrom);
                sb.Clear();
                // Targets are joined with ';', matching the split in the loaders.
                foreach (string s in objThirdPartyCommSettings.PostDataTo ?? new string[0])
                {
                    sb.Append(s);
                    sb.Append(";");
                }
                cfg.AppSettings.Settings.Remove("postdatato");
                cfg.AppSettings.Settings.Add("postdatato", sb.ToString());
                #endregion
                cfg.AppSettings.Settings.Remove("resendno");
                // Written as decimal integers; the loaders read them back only because the archive
                // keys above are always written too.
                cfg.AppSettings.Settings.Add("resendno", nResendNo.ToString());
                cfg.AppSettings.Settings.Remove("modeminboxread");
                cfg.AppSettings.Settings.Add("modeminboxread", nReadModemInterval.ToString());
                cfg.AppSettings.Settings.Remove("portlogbroadcast");
                cfg.AppSettings.Settings.Add("portlogbroadcast", nPortLogBroadcast.ToString());
                
                // Commits the whole in-memory configuration to the file opened from sPath.
                cfg.Save();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }

    /// <summary>
    /// Holds the third-party settings: IsEnabled comes from enabletcpudp, ListenDataFrom from
    /// listenfrom, Protocol from protocol, and PostDataTo from the ';'-separated postdatato key.
    /// </summary>
    public struct TMThirdPartyCommunicationSettings   
    {        
        string[] sPostDataTo;
        string sListentDataFrom;

        bool bIsEnabled;
        string sProtocol;

        public bool IsEnabled
        {
            get
            {
                return bIsEnabled;
            }
            set
            {
                bIsEnabled = value;
            }
        }

        public string Protocol
        {
            get
            {
                return sProtocol;
            }
            set
            {
                sProtocol = value;
            }
        }

        public string[] PostDataTo
        {
            get
            {
                return sPostDataTo;
            }
            set
            {
                sPostDataTo = value;
            }
        }

        public string ListenDataFrom
        {
            get
            {
                return sListentDataFrom;
            }
            set
            {
                sListentDataFrom = value;
            }
        }
    }
}

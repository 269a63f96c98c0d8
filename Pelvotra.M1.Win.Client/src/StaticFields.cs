/*
 * Holds the client's process-wide state as static fields that any window reads and writes.
 * Configured values are read from the exe's appSettings once, in the type initializer, which runs
 * when StaticFields is first touched and takes the fields in the order they are written. Most go
 * through Setting, which falls back to a default when a key is missing or empty. A value that
 * int.Parse, bool.Parse or double.Parse rejects throws from that initializer as
 * TypeInitializationException, and every later use of StaticFields fails the same way. Fields with
 * no initializer stay null, zero or false until assigned.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using GMap.NET;
using GMap.NET.MapProviders;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// The network the client reaches the server through; StaticFields.ClientEndPoint starts at
    /// Internet.
    /// </summary>
    public enum ClientEndPoint
    {
        Internet,
        Intranet
    }

    /// <summary>
    /// The client's state shared by its windows: the logged user and its permissions, the service
    /// addresses, caches of what the server sent, and the application settings that
    /// ApplicationSettings saves to the exe's config (read back here at start).
    /// </summary>
    public static class StaticFields
    {
        // Logged user and session
        public static Pelvotra.M1.Security.User LoggedUser;
        public static SecurityToken SecToken;
        public static int UserID;

        // Service addresses: "serverservicelocation" is the root the communication server hosts its services under.
        public static ClientEndPoint ClientEndPoint = ClientEndPoint.Internet;
        /// <summary>
        /// Read from the configuration on every access, unlike the fields below. The service
        /// addresses append a file name directly, so the configured root must end with a slash.
        /// </summary>
        public static string HostAddress { get { return ConfigurationManager.AppSettings["serverservicelocation"] ?? "http://127.0.0.1:8080/"; } }
        public static string ServiceCoreHostAddress { get { return HostAddress + "miverio.svc"; } }
        public static string ServiceBusinessHostAddress { get { return HostAddress + "melravex.svc"; } }
        public static string ServiceSecurityHostAddress { get { return HostAddress + "tmsecurityservice.svc"; } }
        public static string ServiceReportHostAddress { get { return HostAddress + "tmreportservice.svc"; } }
        /// <summary>
        /// Read raw rather than through Setting, so a missing key leaves null and an empty value
        /// stays empty.
        /// </summary>
        public static string M1FleetSettingsUrl = ConfigurationManager.AppSettings["updateserver"];

        // GPRS server link
        public static bool GPRSEnabled = Setting("gprsenabled", "0") == "1";
        public static string IPAddressGPRSServer = Setting("gprsserverip_raw", "127.0.0.1");
        public static int PortGprs = int.Parse(Setting("gprsport", "9566"));
        /// <summary>
        /// No initializer: null until assigned.
        /// </summary>
        public static IPEndPoint EPGprsServer;
        public static Socket SocketGprsServer;

        // Cultures: numbers from the server are read with the English culture, then the user's is restored.
        public static readonly CultureInfo EnglishCultureInfo = new CultureInfo("en-US");
        /// <summary>
        /// Taken from whichever thread first touches StaticFields, at that moment, so it is that
        /// thread's culture at first access.
        /// </summary>
        public static readonly CultureInfo OrigCultureInfo = System.Threading.Thread.CurrentThread.CurrentCulture;
        public static string LanguageSelected = Setting("language", "lang.English.xaml");
        public static string PreviousLanguageSelected;
        public static List<Pelvotra.M1.Core.LanguageFile> LoadedLFs = new List<Pelvotra.M1.Core.LanguageFile>();

        // Caches of what the server sent
        public static List<Pelvotra.M1.Core.Device> CacheKnownDevs = new List<Pelvotra.M1.Core.Device>();
        public static List<Pelvotra.M1.Core.Device_Group> CacheKnownDevGroups = new List<Pelvotra.M1.Core.Device_Group>();
        public static List<Pelvotra.M1.Core.LocationReport> LastKnownLocationReports = new List<Pelvotra.M1.Core.LocationReport>();
        public static List<Pelvotra.M1.Core.LocationReport> LastKnownReports = new List<Pelvotra.M1.Core.LocationReport>();
        public static List<Pelvotra.M1.Core.GlobalSetting> QuickCommandButtonsSettings = new List<Pelvotra.M1.Core.GlobalSetting>();
        public static List<Pelvotra.M1.Core.GlobalSetting> SMTPSettings = new List<Pelvotra.M1.Core.GlobalSetting>();
        public static Pelvotra.M1.Core.AppRelease[] FullRelease;
        public static UpdateStatus UpdateStatus;
        public static bool IsUpdatesAvailable;
        public static TimeZoneInfo ServerTimeZoneInfo = TimeZoneInfo.Local;
        public static string DatabaseServerSize;
        public static string DatabaseServerVersion;
        public static string sCommVersion;
        public static string sGPRSVersion;
        public static string sMSGVersion;
        public static bool IsLocal;

        // Map settings
        public static AccessMode MapAccessMode = (AccessMode)int.Parse(Setting("mapmode", ((int)AccessMode.ServerAndCache).ToString()));
        /// <summary>
        /// Provider gives null for a missing or non-Guid id, and TryGetProvider finds nothing for
        /// an unknown Guid; in both cases OpenStreetMap is used.
        /// </summary>
        public static GMapProvider MapProvider = Provider(Setting("maptype", null)) ?? GMapProviders.OpenStreetMap;
        /// <summary>
        /// Must stay after MapProvider: initializers run in textual order, and an unset base
        /// provider copies the already resolved MapProvider.
        /// </summary>
        public static GMapProvider MapBaseProvider = Provider(Setting("mapbaseprovider", null)) ?? MapProvider;
        public static string MapCacheLocation = Setting("mapcache", string.Empty);
        public static string CustomMapLocationFolder = Setting("custommaptilesfolder", string.Empty);
        /// <summary>
        /// bool.Parse accepts "True" or "False" in any case; "1" or "yes" throws here, unlike the
        /// flags compared with "1".
        /// </summary>
        public static bool WithBaseMap = bool.Parse(Setting("showbasemap", "False"));
        public static bool ShowGridLines = bool.Parse(Setting("mapshowgrid", "False"));
        public static bool ViewZone = bool.Parse(Setting("viewzones", "True"));
        public static bool ViewLD = bool.Parse(Setting("viewld", "True"));
        public static bool AutoZoomReportMap = bool.Parse(Setting("autopanandzoom", "True"));
        public static bool BlinkSelected = bool.Parse(Setting("blinkselectedreport", "True"));

        // Display and report settings
        public static int MeasurementType = int.Parse(Setting("measuretype", "0"));
        public static int InactivityType = int.Parse(Setting("inactivetype", "0"));
        public static int InactivityValue = int.Parse(Setting("inactivevalue", "0"));
        public static string SoundAlarm = Setting("alarmsound", string.Empty);
        /// <summary>
        /// The boolean setting becomes 1 when true and 0 when false.
        /// </summary>
        public static int TabShown = bool.Parse(Setting("showtmtab", "True")) ? 1 : 0;
        public static int LastTabSelected;
        public static bool ShowWelcome = bool.Parse(Setting("showwelcome", "True"));
        public static int IdleTimeIgnitionAndMovementMode = int.Parse(Setting("idletimesummarymode", "0"));
        public static int SpeedMovementMode = int.Parse(Setting("speedsummarymode", "0"));
        public static int SpeedMovement_SpeedingLimit;
        /// <summary>
        /// Fixed values, not read from the configuration.
        /// </summary>
        public static int ExportMaxRetrieveCount = 1000;
        public static string AutoCompleteCommandsFile = "autocompletecommands.txt";

        // Analog fuel reading filters (AnalogSummarySettings)
        public static double PercentMaxVerifiedChange = double.Parse(Setting("percentMaxVerifiedChange", "0"), CultureInfo.InvariantCulture);
        public static double PercentRefuelChange = double.Parse(Setting("percentRefuelChange", "0"), CultureInfo.InvariantCulture);
        public static double PercentInvalidChange = double.Parse(Setting("percentInvalidChange", "0"), CultureInfo.InvariantCulture);
        public static double MaxVerifiedChangeInFuel = double.Parse(Setting("maxVerifiedChangeInFuel", "0"), CultureInfo.InvariantCulture);
        public static double RefuelChangeInFuel = double.Parse(Setting("refuelChangeInFuel", "0"), CultureInfo.InvariantCulture);
        public static double InvalidFuelChanged = double.Parse(Setting("invalidFuelChanged", "0"), CultureInfo.InvariantCulture);
        public static int ReportCountsToVerify = int.Parse(Setting("reportCountsToVerify", "0"));
        /// <summary>
        /// Only the exact text "1" turns these flags on; "true" or "yes" leaves them off.
        /// </summary>
        public static bool ShouldFilterUsingPercentage = Setting("shouldFilterUsingPercentage", "0") == "1";
        public static bool ShouldFilterInvalidChange = Setting("shouldFilterInvalidChange", "0") == "1";
        /// <summary>
        /// The key is read exactly as spelled here, so the configuration must use the same
        /// spelling.
        /// </summary>
        public static bool ShouldFilterUnverifiedMaxChange = Setting("shouldFilterUnverfiedMaxChange", "0") == "1";
        /// <summary>
        /// No configuration key; false until assigned.
        /// </summary>
        public static bool ShouldFilterReadingsBasedOnVerfiedReadings;

        // Bug report mail (BugReport)
        public static string BugReportTo = ConfigurationManager.AppSettings["bugreportto"];
        public static string BugEmail = ConfigurationManager.AppSettings["bugemail"];
        public static string BugPassword = ConfigurationManager.AppSettings["bugpassword"];
        public static string BugSmtp = ConfigurationManager.AppSettings["bugsmtp"];
        /// <summary>
        /// Goes through Setting, so a missing or empty port gives "25", kept as text. The mail
        /// fields above are raw and null when their key is missing.
        /// </summary>
        public static string BugSmtpPort = Setting("bugsmtpport", "25");

        /// <summary>
        /// A key set to an empty string returns the default just as a missing key does, so an empty
        /// value never overrides a default.
        /// </summary>
        private static string Setting(string key, string defaultValue)
        {
            string value = ConfigurationManager.AppSettings[key];
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }

        private static GMapProvider Provider(string id)
        {
            Guid guid;
            // Guid.TryParse fails on null, so a missing key yields null without asking GMap.NET.
            return Guid.TryParse(id, out guid) ? GMapProviders.TryGetProvider(guid) : null;
        }
    }
}

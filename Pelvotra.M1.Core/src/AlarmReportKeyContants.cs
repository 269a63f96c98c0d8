/*
 * Groups fixed lookup values into two constant-only structs: integer keys in ReportKeyConstants
 * and string labels in VersionPartContants. Nothing here holds state or runs logic, and callers
 * read each value through the type name. A const is compiled into the code that uses it, so
 * callers in other assemblies keep the old value until rebuilt.
 */
namespace Pelvotra.M1.Core
{
    /// <summary>
    /// Keys are plain ints with no shared base or range, so each must be matched exactly, and the
    /// compiler accepts two constants with the same value.
    /// </summary>
    public struct ReportKeyConstants
    {
        public const int TripStarted = 154;
        public const int MotionAlarm = 83;

        public const int ZoneCrossing = 92;
        public const int ZoneEntered = 10177;
        public const int ZoneExited = 10178;

        public const int TiltAlarm = 10380;
        public const int LowPower = 133;
        public const int Ignition = 130;
        public const int Sensor = 184;
        public const int PanicButton = 42;
        public const int AlarmDetected = 41;
        public const int SpeedLimit = 34;
        public const int Stopped = 45;
        /// <summary>
        /// T23Stopped and T23Moving have their own keys, separate from Stopped and Moving, so
        /// matching either state on both kinds needs both keys.
        /// </summary>
        public const int T23Stopped = 234;
        public const int Moving = 43;

        public const int T23Moving = 232;
        public const int Parked = 44;
        public const int Disable = 78;
        public const int On = 29;
        public const int Off = 30;
        public const int Accel = 186;
        public const int Deccel = 187;

        public const int TripReport = 112;

        public const int NearestLocations = 141;

        public const int Disabled = 80;
        public const int Enabled = 81;
        public const int km = 21;
        public const int kmh = 22;
        public const int miles = 23;
        public const int mph = 24;
        public const int oldpositon = 46;
        public const int vehicle = 48;
        public const int idletime = 62;

    }

    public struct VersionPartContants
    {
        /// <summary>
        /// Each string is its member name without the leading s.
        /// </summary>
        public const string sFirmware = "Firmware";
        public const string sLocationDirectory = "LocationDirectory";
        public const string sLanguageFile = "LanguageFile";
        public const string sConfigurationFile = "ConfigurationFile";
        public const string sGSMModule = "GSMModule";
        public const string sIMEI = "IMEI";
        public const string sIMSI = "IMSI";
        public const string sTimeStamp = "TimeStamp";


    }
}

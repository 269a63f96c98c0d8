using Pelvotra.M1.Core;

namespace Pelvotra.M1.Commons.Constants
{
    /// <summary>
    /// Values the zone checking of the GPRS server compares: the state of a device towards a zone
    /// (RL_Zone_LocationReport_Transaction.ZoneType), what a zone assignment reports
    /// (RL_Zone_Device.AssignType, the EZoneTypeReport values) and the language file entries of the
    /// zone report's header.
    /// </summary>
    public static class ConstLibrary
    {
        public enum ZoneType
        {
            UNSET = 0,
            ENTRIESIN = 1,
            EXITSOUT = 2
        }

        public enum ZoneAssignment
        {
            ENTRYEXIT = EZoneTypeReport.Both,
            ENTRYONLY = EZoneTypeReport.In,
            EXITONLY = EZoneTypeReport.Out
        }

        public enum iLanguageFileEntries
        {
            ZONE = 91,
            ZONECROSSING = ReportKeyConstants.ZoneCrossing
        }
    }
}

using Pelvotra.M1.Core;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>LocationReport.Type values the speeding details tell apart: ignition on, and a speeding report between start and end.</summary>
    public static class MainReportType
    {
        public const int IgnitionOn = (int)EReportType.IgnitionOn;
        public const int SpeedingPoint = (int)EReportType.SpeedPeriodic;
    }
}

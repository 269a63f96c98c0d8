namespace Pelvotra.M1.Core
{
    public partial class LocationReport
    {
        /// <summary>
        /// Type values under the message names of the client's idle and parked summaries. The ignition, movement and
        /// idle messages are this version's ignition, moving/stopped and idle start/end reports. No report of this
        /// version is a new-report, all-rights, heartbeat or GPS-fault message: those names hold -1, which no
        /// report's Type has.
        /// </summary>
        public static class CoreMessageType
        {
            public const int IgnitionOn = (int)EReportType.IgnitionOn;
            public const int IgnitionOff = (int)EReportType.IgnitionOff;
            public const int MovementStart = (int)EReportType.Moving;
            public const int MovementEnd = (int)EReportType.Stopped;
            public const int CoreIdleStart = (int)EReportType.IdleStart;
            public const int CoreIdleEnd = (int)EReportType.IdleEnd;

            public const int NewReport = -1;
            public const int AllRightsMessage = -1;
            public const int HeartbeatMessage = -1;
            public const int Gps1AntennaShortCircuit = -1;
            public const int Gps1AntennaOpenCircuit = -1;
            public const int Gps2AntennaShortCircuit = -1;
            public const int Gps2AntennaOpenCircuit = -1;
            public const int DeviceGps1FailedMessage = -1;
            public const int DeviceGps2FailedMessage = -1;
            public const int Gps1GpsLogFailed = -1;
            public const int Gps2GpsLogFailed = -1;
            public const int Gps2Gps1DeactivetedByGPS2 = -1;
        }
    }
}

using Pelvotra.M1.Core;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// One device assigned to a zone, as the zone window lists it: the device's name and the assignment type
    /// (EZoneTypeReport: In, Out or Both) in the texts the window hands in.
    /// </summary>
    public class RLZoneDeviceDisplay
    {
        public Device DeviceCore { get; set; }

        public RL_Zone_Device RLZoneDeviceCore { get; set; }

        public string ZoneIn { get; set; }

        public string ZoneOut { get; set; }

        public string ZoneInOut { get; set; }

        public string DeviceName
        {
            get { return DeviceCore != null ? DeviceCore.Name : string.Empty; }
        }

        public string ZoneType
        {
            get
            {
                if (RLZoneDeviceCore == null || !RLZoneDeviceCore.AssignType.HasValue)
                {
                    return string.Empty;
                }

                switch ((EZoneTypeReport)RLZoneDeviceCore.AssignType.Value)
                {
                    case EZoneTypeReport.In:
                        return ZoneIn;
                    case EZoneTypeReport.Out:
                        return ZoneOut;
                    default:
                        return ZoneInOut;
                }
            }
        }
    }
}

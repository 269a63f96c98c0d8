namespace Pelvotra.M1.Win.Client
{
    /// <summary>Device.DeviceType the GPRS send flags (the other callers pass DeviceType == 4).</summary>
    public enum DeviceTypeEnum { Co2Device = 4 }
}

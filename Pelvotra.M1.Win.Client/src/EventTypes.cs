namespace Pelvotra.M1.Win.Client
{
    /// <summary>SysLog.EventID the GPRS server writes with a device's information (M1GprsClientConnection).</summary>
    public enum EventTypes { DeviceInfo = 2015 }
}

namespace Pelvotra.M1.Core
{
    /// <summary>How a device reports (Device.CommMedium): by SMS, by GPRS, or both with one preferred.</summary>
    public enum ECommunicationMedium
    {
        SMS = 0,
        GPRS = 1,
        GPRSAndSMS = 2,
        SMSAndGPRS = 3
    }
}

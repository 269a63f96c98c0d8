namespace Pelvotra.M1.Win.Client
{
    /// <summary>Device.CommMedium in the SMS send path: a GPRS device reached by SMS becomes one of both media (as CommMedium.GSM -> Both).</summary>
    public enum CommMediumTypes { Gprs = CommunicationMedium.GPRS, Udp = CommunicationMedium.Both }
}

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Device.CommMedium under the names the send paths use. A group command goes by SMS to IMAPT and Both devices,
    /// else over GPRS; a GSM device reached by SMS becomes Both. Tetra devices get no SMS: no device of this version
    /// has that medium.
    /// </summary>
    public enum CommMedium { IMAPT = CommunicationMedium.SMS, GSM = CommunicationMedium.GPRS, Both = CommunicationMedium.Both, Tetra = -1 }
}

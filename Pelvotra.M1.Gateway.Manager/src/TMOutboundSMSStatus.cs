namespace Pelvotra.M1.Data
{
    /// <summary>
    /// Status of an OutboundSMS row; 0 is the new message that the message server picks up to send.
    /// </summary>
    public enum TMOutboundSMSStatus
    {
        WaitingForSend = 0
    }
}

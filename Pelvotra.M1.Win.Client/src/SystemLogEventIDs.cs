using Pelvotra.M1.Communication;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// SysLog.EventID in the activity list. A device message is the message server's message-processed event (its
    /// parameter the sender's number). The servers of this version write no acknowledgement, IMEI-change or
    /// report-received events: those names hold numbers outside the event range, so such rows show in the default form.
    /// </summary>
    public enum SystemLogEventIDs
    {
        DeviceSMSDataRcvd = ETMGatewayEventType.EventSMSMessageProcessed,
        DeviceSMSAckRecvd = -1, DeviceSMSNackRecvd = -2, DeviceIMEIChanged = -3, ReportRecvd = -4
    }
}

using Pelvotra.M1.Communication;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>SysLog.EventID the message server writes (TMGateway CreateSysLog): started 1001, detecting modems 1016 and done 1017, message processed 4004.</summary>
    public enum ESysLogEventCode
    {
        EventServerStarted = 1001, EventModemDetecting = 1016, EventModemDetectionFinshed = 1017,
        EventMessageReceived = ETMGatewayEventType.EventSMSMessageProcessed
    }
}

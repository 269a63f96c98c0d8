/*
 * Lists the notification event kinds with explicit values 0 to 14, so each name keeps a fixed
 * number.
 */
namespace Pelvotra.M1.Configuration
{
    public enum ENotificationEvent
    {
        None = 0, Error = 1, Warn = 2, ServiceStop = 3, ServiceStart = 4, ModemInactivity = 5, UpdatesDownload = 6, UpdatesDownloadFinished = 7, ServiceRestart = 8,
        M1InformationalEvent = 9, GPRSError = 10, GPRSSmsFail = 11, GhostPowerSave = 12, SymbolError = 13, GpsSerialError = 14
    }
}

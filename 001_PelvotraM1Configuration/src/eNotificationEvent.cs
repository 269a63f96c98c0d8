namespace Pelvotra.M1.Configuration
{
    public enum ENotificationEvent
    {
        None = 0, Error = 1, Warn = 2, ServiceStop = 3, ServiceStart = 4, ModemInactivity = 5, UpdatesDownload = 6, UpdatesDownloadFinished = 7, ServiceRestart = 8
    }
}

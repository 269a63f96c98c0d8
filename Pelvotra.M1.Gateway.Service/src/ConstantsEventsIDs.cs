/*
 * Defines integer identifiers as compile-time constants in a struct, so callers read them as
 * ConstantsEventsIDs.Name without creating an instance. The values are grouped into numeric bands:
 * 1000s for startup and general steps, 2000s for successful checks, 3000s for failures, 4000s for
 * message and AT traffic, and 5000s for updates.
 */
namespace Pelvotra.M1.Gateway.Service
{
    /// <summary>
    /// Const values are copied into every referencing assembly at compile time, so changing a
    /// number here means rebuilding those callers.
    /// </summary>
    public struct ConstantsEventsIDs
    {
        public const int FatalErrorOccured = 666;

        /// <summary>
        /// Failure codes use the 3000 band, listed by topic rather than by numeric value.
        /// </summary>
        public const int ErrorConnectDB = 3001;
        public const int NoComPortFound = 3002;
        public const int NoModemFound = 3003;
        public const int SetModemMemoryError = 3004;
        public const int NotificationSettingsNull = 3005;
        public const int ErrorSendingSMS = 3020;
        public const int ErrorReadingSMS = 3021;
        public const int ErrorInsertDB = 3010;
        public const int ErrorUpdateDB = 3011;
        public const int ErrorDeleteDB = 3012;
        public const int ErrorSendingEmail = 3013;
        public const int DownloadFailed = 3030;

        /// <summary>
        /// Success codes use the 2000 band.
        /// </summary>
        public const int ModemFound = 2002;
        public const int DBConnectionOK = 2001;
        public const int ProcessingOutbox = 2003;
        public const int ModemFoundInactive = 2004;
        

        public const int LogInitialized = 1010;
        public const int TryDBConnection = 1011;
        public const int PortChecking = 1012;
        public const int ClearingModem = 1013;
        public const int SetModemMemory = 1014;
        public const int SetModemNofication = 1018;
        public const int LoadingLanguage = 1015;
        public const int DetectingModemStarted = 1016;
        public const int DetectingModemFinished = 1017;
        public const int ServiceStarted = 1001;
        public const int ServiceStopped = 1002;
        public const int MessageReceived = 4001;
        public const int MessageSending = 4002;
        public const int MessageSent = 4003;
        public const int MessageDumped = 4005;
        public const int MessageProcessed = 4004;
        public const int MessageProcessingError = 4010;
        public const int GeneralOK = 1000;
        public const int SysErrorSendingSMS = 9001;
        public const int UpdatesDownload = 5001;
        public const int UpdatesDownloadFinished = 5002;

        public const int ATResponse = 4010;
        public const int ATSent = 4013;
    }

}

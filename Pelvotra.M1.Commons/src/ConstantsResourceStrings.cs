/*
 * Holds the resource keys as string constants, so callers can fetch localized text by key rather
 * than through the internal Strings properties. Each value must match, letter for letter, a name
 * that Strings passes to ResourceManager.GetString, because lookups use the exact key. A key with
 * no resource entry makes GetString return null rather than throw.
 */
namespace Pelvotra.M1.Commons
{
	/// <summary>
	/// Localized strings
	/// </summary>
	public class ConstantsResourceStrings
	{
		/// <summary>
		/// These are compile-time constants, so assemblies built against them keep the old text
		/// until they are rebuilt, even if a value here changes.
		/// </summary>
		public const string PleaseWait = "PleaseWait";
		public const string SqlAuthentication = "SqlAuthentication";
		public const string WindowsAuthentication = "WindowsAuthentication";
		public const string None = "None";
		public const string Minute = "Minute";
		public const string Hour = "Hour";
		public const string Day = "Day";
		public const string Month = "Month";
		public const string Year = "Year";
		public const string StatusDbConnecting = "StatusDbConnecting";
		public const string DBConnFailed = "DBConnFailed";
		public const string DBConnOk = "DBConnOk";
		public const string SelectServiceLogDirectory = "SelectServiceLogDirectory";
		public const string SelectServiceArchiveLogDirectory = "SelectServiceArchiveLogDirectory";
		public const string CannotChangeSettingsWhileRunning = "CannotChangeSettingsWhileRunning";
		public const string ServiceNotDetected = "ServiceNotDetected";
		public const string UnableToSaveServiceSettings = "UnableToSaveServiceSettings";
		public const string ConnectionToDBFailed = "ConnectionToDBFailed";
		public const string ServiceSettingsSaved = "ServiceSettingsSaved";
		public const string LargeIcon = "LargeIcon";
		public const string SmallIcon = "SmallIcon";
		public const string Details = "Details";
		public const string DownloadFailed = "DownloadFailed";
		public const string InitializeLogging = "InitializeLogging";
		public const string ServiceStartedSuccessfully = "ServiceStartedSuccessfully";
		public const string ServiceFailedToStart = "ServiceFailedToStart";
		public const string UnableToConnectToDB = "UnableToConnectToDB";
		public const string TryConnectToDB = "TryConnectToDB";
		public const string ServiceStopped = "ServiceStopped";
		public const string ConnectToDBSuccessful = "ConnectToDBSuccessful";
		public const string CheckingComPorts = "CheckingComPorts";
		public const string NoComPortsFound = "NoComPortsFound";
		public const string ModemFound = "ModemFound";
		public const string NoModemFound = "NoModemFound";
		/// <summary>
		/// The constant's name and its key differ: the value is "DownloadingUpdates", which is the
		/// name of the matching Strings property.
		/// </summary>
		public const string UpdatesDownload = "DownloadingUpdates";
		/// <summary>
		/// The key is "DownloadingFinished", matching the Strings property of that name rather than
		/// this constant's own name.
		/// </summary>
		public const string UpdatesDownloadFinished = "DownloadingFinished";
		public const string DBInsertError = "DBInsertError";
		public const string FatalErrorOccured = "FatalErrorOccured";
		public const string ClearingModems = "ClearingModems";
		public const string SetMessageMem = "SetMessageMem";
		public const string SetModemNotifyOK = "SetModemNotifyOK";
		public const string SetModemNotifyFailed = "SetModemNotifyFailed";
		public const string MessageReceived = "MessageReceived";
		public const string OK = "OK";
		public const string Failed = "Failed";
		public const string LoadingLanguage = "LoadingLanguage";
		public const string LanguageLoaded = "LanguageLoaded";
		public const string MessageDumped = "MessageDumped";
		public const string MessageProcessed = "MessageProcessed";
		public const string MessageProcessingError = "MessageProcessingError";
		public const string UnableToSendSMS = "UnableToSendSMS";
		public const string ProcessingOutbox = "ProcessingOutbox";
		public const string SendingMessage = "SendingMessage";
		public const string SentMessage = "SentMessage";
		/// <summary>
		/// The word order differs from the constant's name; "ErrorSendingEmail" is the key that
		/// Strings looks up.
		/// </summary>
		public const string ErrorEmailSending = "ErrorSendingEmail";
		public const string ModemInactive = "ModemInactive";
		public const string Error = "Error";
		public const string Warning = "Warning";
		/// <summary>
		/// This points at the ServiceStarting resource; Strings also has a separate StartingService
		/// entry that no constant here names.
		/// </summary>
		public const string ServiceStarting = "ServiceStarting";
		public const string ServiceStopping = "ServiceStopping" ;
		public const string GPRSStartError = "GPRSStartError";
		public const string GPRSStarted = "GPRSStarted";
		public const string GPRSConnectionEstablished = "GPRSConnectionEstablished";
		public const string GPRSClientDisconnection = "GPRSClientDisconnection";
		public const string GPRSBytesDisregarded = "GPRSBytesDisregarded";
		public const string GPRSSetAsModem = "GPRSSetAsModem";
		/// <summary>
		/// Unlike the other GPRS keys, this value has no GPRS prefix, matching the Strings property
		/// DisconnectingClient.
		/// </summary>
		public const string GPRSDisconnectingClient = "DisconnectingClient";
		public const string GPRSFWSet = "GPRSFWSet";
		public const string GPRSFWMultiple = "GPRSFWMultiple";
	}
}

/*
 * Declares client-side types shared across the WPF client: enums that pick display, editing,
 * search and startup modes, a struct of numeric event codes, delegate signatures for UI events,
 * and a contract for device settings dialogs. None of them holds state or logic; the other code
 * refers to them by name or value.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using Pelvotra.M1.Business;
using Pelvotra.M1.Win.Client.MelraVex;

namespace Pelvotra.M1.Win.Client
{

    #region Enums

    /// <summary>
    /// Members without an explicit value count up from the member before them, so the alias at
    /// TotalsWithVehicleStatus resets that count to 0 for whatever follows it.
    /// </summary>
    public enum DeviceAnalogDetailsMode
    {
        OdometerAndFuelConsumption,
        Odometer,
        FuelConsumption,
        RefuelAnalysis,
        // the odometer-and-fuel view under the name the summary tab uses; the combo offers no raw view
        TotalsWithVehicleStatus = OdometerAndFuelConsumption,
        Raw
    }

    /// <summary>
    /// The mode a record add, edit, view or delete screen runs in; Add is 0 and so is the default
    /// value of a field of this type.
    /// </summary>
    public enum ERecordMaintenaceMode
    {
        Add,
        Edit,
        View,
        Delete
    }

    /// <summary>
    /// Numbering starts at 1, so default(ESearchCompare), which is 0, matches no named comparison
    /// and can stand for an unset operator.
    /// </summary>
    public enum ESearchCompare
    {
        Equals = 1,
        NotEqual = 2,
        GreaterThan = 3,
        LessThan = 4,
        GreaterThanOrEqual = 5,
        LessThanOrEqual = 6,
        Contains = 7,
        StartsWith = 8,
        EndsWith = 9
    }

    public enum SummarySpeedingDisplayMode
    {
        MovementReports,
        SpeedReports
    }

    public enum SummaryIdleTimeDisplayMode
    {
        IgnitionAndMovementReports,
        IdleReports,
    }

    /// <summary>
    /// None is 0 and so is what an unassigned result field holds before any splash screen work
    /// reports an outcome.
    /// </summary>
    public enum ESplashScreenResult
    {
        None,
        EverythingOK,  //normal log on
        FirstRunDetected,
        LoadConfigFailed,
        ErrorOnServiceConnection,
        UpdatesAvailable, //the user needs to request a most recent version
        RegistrationNeed
    }
    #endregion

    #region Events

    /// <summary>
    /// Only const members, which are read through the type name, so the struct is never
    /// instantiated.
    /// </summary>
    public struct ConstantsEventsIDs
    {
        #region service started/stopped
        public const int GeneralOK = 1000;

        public const int ServiceStarted = 1001;
        public const int ServiceStopped = 1002;
        #endregion

        #region service initialization events: 1000-1100 all OK

        public const int LogInitialized = 1010;
        public const int TryDBConnection = 1011;
        public const int PortChecking = 1012;
        public const int ClearingModem = 1013;
        public const int SetModemMemory = 1014;
        public const int LoadingLanguage = 1015;
        public const int DetectingModemStarted = 1016;
        public const int DetectingModemFinished = 1017;

        #endregion

        #region service initialization errors: 3000-3010

        public const int ErrorConnectDB = 3001;
        public const int NoComPortFound = 3002;
        public const int NoModemFound = 3003;
        public const int SetModemMemoryError = 3004;
        public const int NotificationSettingsNull = 3005;

        public const int ErrorSendingSMS = 3020;

        public const int ErrorReadingSMS = 3021;
        #endregion

        #region DB errors: 3010-

        public const int ErrorInsertDB = 3010;
        public const int ErrorUpdateDB = 3011;
        public const int ErrorDeleteDB = 3012;
        public const int ErrorSendingEmail = 3013;
        #endregion

        #region service initialization others
        /// <summary>
        /// These codes lie between the initialization events in the 1000s and the errors in the
        /// 3000s.
        /// </summary>
        public const int ModemFound = 2002; 
        public const int DBConnectionOK = 2001;
        public const int ProcessingOutbox = 2003;
        public const int ModemFoundInactive = 2004;

        #endregion

        #region message processing: 4001-4004

        public const int MessageReceived = 4001;
        public const int MessageSending = 4002;
        public const int MessageSent = 4003;
        public const int MessageDumped = 4005;
        public const int MessageProcessed = 4004;
        #endregion

        #region service message processing errors: 4005-4010

        public const int MessageProcessingError = 4010;
        #endregion

        #region Special System Errors: 9000-

        public const int SysErrorSendingSMS = 9001;
        /// <summary>
        /// This code lies below every other range in this struct.
        /// </summary>
        public const int FatalErrorOccured = 666;
        #endregion
    }

    #endregion

    #region Event Handlers

    /// <summary>
    /// Has the same parameters as WPF's RoutedPropertyChangedEventHandler&lt;object&gt;, so one
    /// method can be attached to both.
    /// </summary>
    public delegate void DSelectedDeviceAssetChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<object> e);

    public delegate void DSendCommand(object sender, SendCommandEventArgs e);

    #endregion

    #region delegates

   
    public delegate void OnReportMapGlobeClick(object sender, MouseButtonEventArgs e);
    public delegate void OnReportsListSelectionChanged(object sender, SelectionChangedEventArgs e);
    public delegate void OnReportDoubleClick(object sender, MouseButtonEventArgs e);
    public delegate void OnSplashScreenWorkCompleted(object sender, SplashScreenWorkCompleteEventArgs sea);
    /// <summary>
    /// Carries only the success flag, with no sender argument.
    /// </summary>
    public delegate void OnLogon(bool bOK);
    #endregion

    #region Interfaces
    /// <summary>
    /// Owner and ShowDialog match the members of System.Windows.Window, so a Window subclass can
    /// meet this contract by adding DeviceToUpdate, and callers can open any settings dialog the
    /// same way.
    /// </summary>
    public interface IDeviceSettings
    {
        System.Windows.Window Owner { get; set; }
        Pelvotra.M1.Core.Device DeviceToUpdate { get; set; }
        System.Nullable<bool> ShowDialog();
    }
    #endregion
}

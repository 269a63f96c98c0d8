using Pelvotra.M1.Core;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>Asset kinds as Asset.Type holds them (Pelvotra.M1.Business.AssetType VEHICLE/PERSONNEL/OTHER = 0/1/2).</summary>
    public enum AssetType_Enum { Vehicle = 0, Expanded_User = 1, Other = 2 }
    public enum AssetTypes { Vehicle = 0, Personnel = 1, Other = 2 }
    public enum ObjectType { Vehicle = 0, Personnel = 1, Other = 2 }
    public enum BusinessObjectType { Vehicle = 0, Personnel = 1, OtherAsset = 2 }
    public enum EAdvancedItemTypeMode { Device = 0, Vehicle = 1, Personell = 2, Other = 3 }

    /// <summary>Vehicle.Type values, as AddAsset lists them.</summary>
    public enum VehicleTypes { Car = 0, Truck = 1, Bike = 2, Boat = 3 }

    /// <summary>Unit of StaticFields.InactivityValue (DeviceActivity).</summary>
    public enum InactivityType_Enum { Minutes = 0, Hours = 1, Days = 2 }

    /// <summary>Device.CommMedium values.</summary>
    public enum CommunicationMedium { SMS = 1, GPRS = 2, Both = 3, Custom = 4 }
    public enum ECommunicationType { GPRS = 2 }

    /// <summary>GlobalSettings.AppSettingsType of the SMTP settings.</summary>
    public enum SettingsApplicationType { SMTPSettings = 4 }

    /// <summary>
    /// Permission.Access_Value of the device features (SecurityToken.HasAccess), as the device trees ask them by number:
    /// send command 2001, find 2002, edit/add 2003, control center 2004, statistics 2014, quick buttons 2015-2017 and 2020,
    /// alerts 2021, clear alerts 2022.
    /// </summary>
    public enum Roles
    {
        SendSMS = 2001, RetrieveInformation = 2002, UpdateRecords = 2003, ControlCenterView = 2004, EditStationary = 2014,
        QCB1 = 2015, QCB2 = 2016, QCB3 = 2017, ShowDiagnostics = 2020, AlertView = 2021, AlertModify = 2022
    }

    /// <summary>
    /// Access values the report list asks (SecurityToken.HasAccess takes the number as text): clearing an alert is
    /// the clear-alerts access, deleting a report the edit/delete-records access.
    /// </summary>
    public static class Features
    {
        public const int ClearAlertReport = (int)Roles.AlertModify;
        public const int DelAlertReport = (int)Roles.UpdateRecords;
    }

    /// <summary>GlobalSettings.AppSettingsValue of the SMTP settings the application settings save.</summary>
    public enum SMTPSettings { Custom = 1 }

    /// <summary>
    /// LocationReport.Type under the names the report windows use: a zone report, and the moving report whose
    /// icon shows its direction (Utilities.TransformType).
    /// The summaries ask the movement, speeding and parking reports by these names: every stop report is a stopped
    /// report, the speeding start/continue/end the speed start/periodic/end reports, every parked report a parked
    /// report. No report of this version is a digital-signal or analog-sensor event (-1, asked for nothing).
    /// </summary>
    public enum LocationReportType
    {
        ZoneWarning = EReportType.Zone, IndegoITS = EReportType.Moving, Report = EReportType.Moving,
        IgnitionOn = EReportType.IgnitionOn, IgnitionOff = EReportType.IgnitionOff, MovementStart = EReportType.Moving,
        MovementStop = EReportType.Stopped, MovementStop2 = EReportType.Stopped, MovementEndStop = EReportType.Stopped,
        MovementStopContinue = EReportType.Stopped, MovementStopContinue2 = EReportType.Stopped, MovementStopContinue3 = EReportType.Stopped,
        SpeedingStart = EReportType.SpeedStart, SpeedingContinue = EReportType.SpeedPeriodic, SpeedingEnd = EReportType.SpeedEnd,
        Parked = EReportType.Parked, HighCostParked = EReportType.Parked, VeryHighCostParked = EReportType.Parked, Trip = EReportType.Trip,
        DigitalSignalChange = -1, AnalogSensorEvent = -1
    }

    /// <summary>Permission.Access_Type of a device-group edit permission.</summary>
    public enum EPermissionSystemType { XVehicleGroup = 6 }

    /// <summary>Device.Device_Type_ID of the device lines EditDevices offers.</summary>
    public enum PelvotraDeviceLine { Pelvotra_T22 = 1, Pelvotra_T23 = 2, Pelvotra_Pocket = 3 }

    /// <summary>OutboundSMS.Status, with the values of Pelvotra.M1.Communication.ESMSstatus (6 = confirmed).</summary>
    public enum OutboundSMSStatus { Created = 0, Sending = 2, Failed = 3, Sent = 4, WaitingConfirmation = 5, Confirmed = 6 }

    /// <summary>StaticFields.MeasurementType values (distance and speed units).</summary>
    public static class MeasurementTypes
    {
        public const int KM = 0, Meters = 1, Miles = 2;
        public const int MeasurementKM = 0, MeasurementMile = 1, MeasurementNM = 2;
    }

    public static class Constants
    {
        /// <summary>LocationReport.Type: the EReportType values under the names some screens use.</summary>
        public enum msgType
        {
            INFO = EReportType.Info, TRIP = EReportType.Trip, TRIP_START = EReportType.TripStart, MOTION_ALARM = EReportType.MotionAlarm,
            POWER = EReportType.Power, IGNITION_ON = EReportType.IgnitionOn, IGNITION_OFF = EReportType.IgnitionOff,
            SENSOR_ON = EReportType.SensorOn, SENSOR_OFF = EReportType.SensorOff, SOS = EReportType.SOS, SPEEDING = EReportType.Speed,
            STOPPED = EReportType.Stopped, MOVING = EReportType.Moving, PARKED = EReportType.Parked, DISABLE_ON = EReportType.DisableOn,
            DISABLE_OFF = EReportType.DisableOff, ZONE = EReportType.Zone, ACCEL = EReportType.Accel, DECEL = EReportType.Decel,
            NEAREST_LOCATION = EReportType.NearestLocation, TILT_ALARM = EReportType.TiltAlarm, IDLE_ALARM = EReportType.IdleAlarm,
            INPUT_ON = EReportType.InputOn, INPUT_OFF = EReportType.InputOff, INFO_IDLE_END = EReportType.IdleEnd
        }

        /// <summary>Device.CommMedium values.</summary>
        public enum COMM_MEDIUM { NONE = 0, SMS = CommunicationMedium.SMS, GPRS = CommunicationMedium.GPRS, SMS_AND_GPRS = CommunicationMedium.Both }
    }

    public static class TMConstants
    {
        /// <summary>ServerComponent.SystemServerID (the seeded rows 1001/1002/1003).</summary>
        public enum SystemServers { MessageServer = 1001, WebCommunicationServer = 1002, GPRSServer = 1003 }

        /// <summary>ServerComponent.CurrentStatus of an update; DOWNLOADING asks the server for it (Pelvotra.M1.Security.SystemStatus.UpdatePending).</summary>
        public enum ComponentStatus { DOWNLOADING = 3, COMPLETE = 6, UPDATEFAILED = 7, WEBUPDATECOMPLETE = 8 }
    }
}

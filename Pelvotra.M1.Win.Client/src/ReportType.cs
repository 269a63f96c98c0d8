using Pelvotra.M1.Core;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// LocationReport.Type values the custom report filter collects (sent to the server as the type list), under the
    /// filter's names. A filter box stands for all the report types of its kind, as DeviceAlerts lists them: the
    /// three speeding values are the speeding start/periodic/end reports, the three idle values the idle
    /// end/periodic/start reports. ReportFilterCustom is the custom entry of the filter combo (ECommonReportType).
    /// </summary>
    public enum ReportType
    {
        Info = EReportType.Info, Trip = EReportType.Trip, TripStart = EReportType.TripStart, MotionAlarm = EReportType.MotionAlarm,
        Power = EReportType.Power, IgnitionOn = EReportType.IgnitionOn, IgnitionOff = EReportType.IgnitionOff,
        SensorAlert = EReportType.SensorOn, SOS = EReportType.SOS,
        Speeding = EReportType.Speed, Speeding120 = EReportType.SpeedStart, Speeding80 = EReportType.SpeedPeriodic, Speeding100 = EReportType.SpeedEnd,
        DeviceStopped = EReportType.Stopped, DeviceMoving = EReportType.Moving, DeviceParked = EReportType.Parked, ZoneViolated = EReportType.Zone,
        Accel = EReportType.Accel, Decel = EReportType.Decel,
        IdleAlarm = EReportType.IdleAlarm, IdleAlarmOff = EReportType.IdleEnd, IdleAlarmOn = EReportType.IdlePeriodic, IdleAlarmStart = EReportType.IdleStart,
        TiltAlarm = EReportType.TiltAlarm, CustomAlarmOn = EReportType.CustomAlarmOn, CustomAlarmOff = EReportType.CustomAlarmOff,
        InputOn = EReportType.InputOn, InputOff = EReportType.InputOff,
        ScheduleDrivingOn = EReportType.ScheduledDrivingAlarmOn, ScheduleDrivingOff = EReportType.ScheduledDrivingAlarmOff,
        ReportFilterCustom = ECommonReportType.CustomFilter
    }
}

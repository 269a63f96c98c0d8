namespace Pelvotra.M1.Core
{
    public enum EReportType
    {
        Info = 0,
        Trip = 1,
        TripStart = 2,
        MotionAlarm = 3,

        Power = 4,
        IgnitionOn = 5,
        IgnitionOff = 6,
        SensorOn = 7,
        SensorOff = 8,
        SOS = 9,
        Speed = 10,
        Stopped = 11,
        Moving = 12,
        Parked = 13,
        DisableOn = 14,
        DisableOff = 15,
        Zone = 16,
        Accel = 17,
        Decel = 18,
        NearestLocation = 19,
        TiltAlarm = 20,
        IdleAlarm = 21,
        InputOn = 22,
        InputOff = 23,
        IdleStart,
        IdlePeriodic,
        IdleEnd,
        SpeedStart,
        SpeedPeriodic,
        SpeedEnd,
        TempSensorAlarm = 40,
        FatigueAlarm = 60,
        FuelTheft = 61,

        M2MReportCompactWithAnalog = 1000,
        M2MReportCompactWithAnalogOdo = 1001,
        CustomAlarmOn = 2000,
        CustomAlarmOff = 2001,
        ScheduledDrivingAlarmOn = 2002,
        ScheduledDrivingAlarmOff = 2003,
        OdometerAlarm  = 2004,

        // Reports the GPRS server acts on that the report parser does not produce: a driver's
        // reply (e.g. to "listplaces") and a device's cloud ID announcement.
        Driver = 3000,
        CloudID = 3001,

        LTFRBMessage = 100000,
    }
}

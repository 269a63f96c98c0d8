namespace Pelvotra.M1.Network
{
    /// <summary>What a connection's client information describes: the unit (M2M v2 packets) or a known device.</summary>
    public enum EClientInfoType
    {
        Unit = 0,
        Device = 1
    }

    /// <summary>Kind of log a device uploads; carried in the log packet's header (reserved byte 9).</summary>
    public enum EDevLogType
    {
        APPLog = 1,
        GSMLog = 2,
        GPRSLog = 3,
        GPSLog = 4,
        DUMPLog = 5
    }

    /// <summary>The report_trigger field of an M2M report; its name becomes the report header.</summary>
    public enum EM2MReportTrigger
    {
        Periodic = 1,
        IgnitionOn = 2,
        IgnitionOff = 3,
        Moving = 4,
        Stopped = 5,
        SOSButton = 28
    }

    /// <summary>The device a firmware file is built for (first four bytes of the .fw file).</summary>
    public enum TargetDevice : uint
    {
        T22 = 1,
        T25 = 2
    }
}

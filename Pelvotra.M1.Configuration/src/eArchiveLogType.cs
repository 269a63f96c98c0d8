namespace Pelvotra.M1.Configuration
{
    /// <summary>
    /// Archive options.
    /// Size - archive on file size
    /// Time - archive each period of time specified. Default period is Day.
    /// </summary>
    public enum EArchiveLogType
    { Size, Time }
}

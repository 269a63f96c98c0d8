namespace Pelvotra.M1.Win.Client
{
    /// <summary>Keys of cboInactivityType (InactivityType_Enum).</summary>
    public enum TimeType { Minutes = InactivityType_Enum.Minutes, Hours = InactivityType_Enum.Hours, Days = InactivityType_Enum.Days }
}

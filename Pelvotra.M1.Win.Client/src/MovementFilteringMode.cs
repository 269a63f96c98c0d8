namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// StaticFields.SpeedMovementMode ("speedsummarymode"): 1 counts speeding by engine speed, where the summaries
    /// and exports leave out distance and fuel.
    /// </summary>
    public static class MovementFilteringMode
    {
        public const int SpeedEngineSpeed = 1;
    }
}

namespace Pelvotra.M1.Win.Client
{
    /// <summary>StaticFields.MeasurementType under the main window's names (0 and 1 show km/h, 2 mph).</summary>
    public enum UnitType { KPH = 0, KM = 1, MPH = 2 }
}

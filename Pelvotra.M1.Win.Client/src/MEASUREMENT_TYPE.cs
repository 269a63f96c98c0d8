namespace Pelvotra.M1.Win.Client
{
    /// <summary>StaticFields.MeasurementType under the report list's names (0 and 1 show km/h, 2 mph).</summary>
    public enum MEASUREMENT_TYPE { Metric = 0, Imperial = 1, Nautical = 2 }
}

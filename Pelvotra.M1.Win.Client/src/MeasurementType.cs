namespace Pelvotra.M1.Win.Client
{
    /// <summary>StaticFields.MeasurementType under the speeding details' names (0 and 1 show km/h, 2 mph, as in DeviceTripReportDetails).</summary>
    public enum MeasurementType { Metric = 0, MetricDecimal = 1, Imperial = 2 }
}

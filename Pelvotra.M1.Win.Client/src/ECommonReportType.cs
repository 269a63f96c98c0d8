namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// The report filter the main window sends as nReportFilter (MiveRio GetLocationReport...OtherFilter): 1 takes the
    /// custom type list, 0 trips and alerted reports, anything else all reports.
    /// </summary>
    public enum ECommonReportType { AllReports = -1, TripsAndAlarms = 0, CustomFilter = 1 }
}

namespace Pelvotra.M1.Win.Client
{
    public static class GlobalLibrary
    {
        /// <summary>nReportFilter of the no-paging report calls: None takes every report (the server's default branch).</summary>
        public enum LocationReportFilter { None = ECommonReportType.AllReports }
    }
}

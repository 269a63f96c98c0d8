using Pelvotra.M1.Core;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// LocationReport.Type under the export's and activity list's names. A black-zone report is a zone report. No
    /// report of this version is an RFID scan (the one check that names it holds for any type).
    /// </summary>
    public enum ReportTypes
    {
        InfoReport = EReportType.Info, Trip = EReportType.Trip, TripReport = EReportType.Trip,
        BlackZoneStartInReport = EReportType.Zone, RFIDScan = -1
    }
}

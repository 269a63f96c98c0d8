using Pelvotra.M1.Core;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>LocationReport.Type: the info report, and the moving report whose icon Utilities.TransformType turns by direction.</summary>
    public enum REPORT_TYPE { GPS_Info_Report = EReportType.Info, M1_SelectedActions_Reports = EReportType.Moving }
}

/*
 * Declares the WCF contract for location reports. Reads mostly come in pairs, one keyed by asset
 * and one by device. Many take a start row and a record count, and a matching total lets callers
 * size their pages. Other variants drop paging, add report-type and landmark filters, or restrict
 * results to alert reports. Writes cover inserting and deleting a report, clearing alert flags,
 * moving a report to another asset and setting other-info text.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Pelvotra.M1.Core;

namespace Pelvotra.M1.Gateway.WebComm
{
    [ServiceContract]
    public interface ILocationReportService
    {
        [OperationContract]
        IList<LocationReport> GetLocationReportAsset(int AssetID, int nStartRow, int nNumberOfRecords, DateTime dtStart, DateTime dtEnd);

        /// <summary>
        /// Device counterpart of GetLocationReportAsset, with an extra bIncludeAssetReport flag.
        /// </summary>
        [OperationContract]
        IList<LocationReport> GetLocationReportDevice(int AssetID, int nStartRow, int nNumberOfRecords, DateTime dtStart, DateTime dtEnd, Boolean bIncludeAssetReport);

        [OperationContract]
        IList<LocationReport> GetLocationReportAssetNoPaging(int AssetID, DateTime dtStart, DateTime dtEnd);

        [OperationContract]
        IList<LocationReport> GetLocationReportDeviceNoPaging(int AssetID, DateTime dtStart, DateTime dtEnd, Boolean bIncludeAssetReport);

        /// <summary>
        /// Filters by a list of report type codes, and isAscending picks the order. The count
        /// method takes the same device, dates and type list without a row window, so a caller can
        /// derive page counts: a count of 95 at 20 records per page needs 5 pages.
        /// </summary>
        [OperationContract]
        IList<LocationReport> GetFilteredLocationReportDevice(int DeviceID, int nStartRow, int nNumberOfRecords, DateTime dtStart, DateTime dtEnd, List<int> reportTypes, bool isAscending);

        [OperationContract]
        int GetCountFilteredLocationReportDevice(int DeviceID, DateTime dtStart, DateTime dtEnd, List<int> reportTypes);

        /// <summary>
        /// Unlike the filtered totals further down, these totals take no start row or record count.
        /// </summary>
        [OperationContract]
        int GetTotalRecordsLocationReportsAsset(int AssetID, DateTime dtStart, DateTime dtEnd);

        [OperationContract]
        int GetTotalRecordsLocationReportsDevice(int AssetID, DateTime dtStart, DateTime dtEnd);

        /// <summary>
        /// The string reportFilters sits beside the int nReportFilter and the landmark text
        /// sLandmark, and the contract does not fix its format.
        /// </summary>
        [OperationContract]
        IList<LocationReport> GetLocationReportAssetInBetweenDatesAndOtherFilter(int AssetId, int nStartRow, int nNumberOfRecords, DateTime dtStart, DateTime dtEnd, int nReportFilter, string sLandmark, string reportFilters);

        [OperationContract]
        IList<LocationReport> GetLocationReportDeviceInBetweenDatesAndOtherFilter(int DevId, int nStartRow, int nNumberOfRecords, DateTime dtStart, DateTime dtEnd, int nReportFilter, string sLandmark, string reportFilters);

        /// <summary>
        /// These totals take the same arguments as the filtered paged reads, including start row
        /// and record count, so one argument set can be passed to both.
        /// </summary>
        [OperationContract]
        int GetTotalRecordsLocationReportsAssetBetweenDatesAndOtherFilter(int AssetID, int nStartRow, int nNumberOfRecords, DateTime dtStart, DateTime dtEnd, int nReportFilter, string sLandmark, string reportFilters);

        [OperationContract]
        int GetTotalRecordsLocationReportsDeviceBetweenDatesAndOtherFilter(int DeviceID, int nStartRow, int nNumberOfRecords, DateTime dtStart, DateTime dtEnd, int nReportFilter, string sLandmark, string reportFilters);

        /// <summary>
        /// Alert reads take only an ID and a row window, with no date range.
        /// </summary>
        [OperationContract]
        IList<LocationReport> GetAlertLocationReportAsset(int AssetID, int nStartRow, int nNumberOfRecords);

        [OperationContract]
        IList<LocationReport> GetAlertLocationReportDevice(int DevID, int nStartRow, int nNumberOfRecords);

        [OperationContract]
        int GetTotalRecordsAlertLocationReportsAsset(int AssetID);

        /// <summary>
        /// The device alert total takes a bIncludeAssetReport flag that the asset total does not.
        /// </summary>
        [OperationContract]
        int GetTotalRecordsAlertLocationReportsDevice(int DeviceID, bool bIncludeAssetReport);

        [OperationContract]
        IList<LocationReport> GetAlertLocationReportAssetInOtherFilter(int AssetId, int nStartRow, int nNumberOfRecords, int nReportFilter, string sLandmark);

        [OperationContract]
        IList<LocationReport> GetAlertLocationReportDeviceInOtherFilter(int AssetId, int nStartRow, int nNumberOfRecords, int nReportFilter, string sLandmark);

        [OperationContract]
        int GetTotalRecordsAlertLocationReportsAssetOtherFilter(int AssetID, int nStartRow, int nNumberOfRecords, int nReportFilter, string sLandmark);

        [OperationContract]
        int GetTotalRecordsAlertLocationReportsDeviceOtherFilter(int AssetID, int nStartRow, int nNumberOfRecords, int nReportFilter, string sLandmark);

        /// <summary>
        /// Returns the message text for an ID along with two out values, bIsGprs and nRefId. WCF
        /// carries out parameters in the reply message, so both are set on the client when the call
        /// returns.
        /// </summary>
        [OperationContract]
        String GetFullStringMessage(int smsID, out bool bIsGprs, out int nRefId);

        [OperationContract]
        IList<LocationReport> GetLocationReportAssetInBetweenDates(int AssetId, DateTime dtStart, DateTime dtEnd);

        /// <summary>
        /// Before and After each take one device ID and one instant and return a single report
        /// rather than a list.
        /// </summary>
        [OperationContract]
        LocationReport GetM2MAnalogReportBefore(int deviceId, DateTime dt);

        [OperationContract]
        LocationReport GetM2MAnalogReportAfter(int deviceId, DateTime dt);

        [OperationContract]
        IList<LocationReport> GetLocationReportAssetInBetweenDatesAndOtherFilterNoPaging(int AssetId, DateTime dtStart, DateTime dtEnd, int nReportFilter, string sLandmark);

        [OperationContract]
        IList<LocationReport> GetLocationReportDeviceInBetweenDatesAndOtherFilterNoPaging(int AssetId, DateTime dtStart, DateTime dtEnd, int nReportFilter, string sLandmark);

        /// <summary>
        /// The Filters variants take an int array of report filters instead of one int, and the
        /// device variant adds isDateTimeAsc to set the order.
        /// </summary>
        [OperationContract]
        IList<LocationReport> GetLocationReportAssetInBetweenDatesAndOtherFiltersNoPaging(int AssetId, DateTime dtStart, DateTime dtEnd, int[] nReportFilter, string sLandmark);

        [OperationContract]
        IList<LocationReport> GetLocationReportDeviceInBetweenDatesAndOtherFiltersNoPaging(int AssetId, DateTime dtStart, DateTime dtEnd, int[] nReportFilter, String sLandmark, Boolean isDateTimeAsc);

        /// <summary>
        /// Returns a LocationReport rather than void. Because WCF sends a serialized copy, read any
        /// values the service assigns from this return, not from the object that was sent.
        /// </summary>
        [OperationContract]
        LocationReport InsertLocationReport(LocationReport lr);

        [OperationContract]
        LocationReport GetCurrentLocationAsset(int nAssetID);

        [OperationContract]
        LocationReport GetCurrentLocationDevice(int nDevID);

        [OperationContract]
        LocationReport GetLastReport(int nDevID);

        [OperationContract]
        LocationReport GetLastTripReport(int nDevID);

        [OperationContract]
        void DeleteLocationReport(int nReportID);

        [OperationContract]
        void RemoveAlertFlag(LocationReport lr);

        [OperationContract]
        void RemoveAlertFlagByUser(LocationReport lr, int userid);

        [OperationContract]
        void MoveToOtherAsset(LocationReport lr, int nNewAssetID);

        /// <summary>
        /// Both take only a DateTime and return lists, with no device or asset ID parameter.
        /// </summary>
        [OperationContract]
        IList<LocationReport> GetAllLastReport(DateTime dt);

        [OperationContract]
        IList<LocationReport> GetAllLastLocationReport(DateTime dt);

        [OperationContract]
        void SetLocationReportOtherInfo(LocationReport lr);

        /// <summary>
        /// Bulk form over an array of device IDs with one custom info string. The ByUser variant
        /// adds a user ID, just as RemoveAlertFlagByUser does for a single report.
        /// </summary>
        [OperationContract]
        void SetAlertedLocReports_OtherInfo_Clear(int[] devids, string sCustomInfo);

        [OperationContract]
        void SetAlertedLocReports_OtherInfo_Clear_ByUser(int[] devids, string sCustomInfo, int userID);
    }
}

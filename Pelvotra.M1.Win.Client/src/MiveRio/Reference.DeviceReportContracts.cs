namespace Pelvotra.M1.Win.Client.MiveRio {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="MiveRio.ICustomLandmark")]
    public interface ICustomLandmark {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICustomLandmark/AddLandmark", ReplyAction="http://tempuri.org/ICustomLandmark/AddLandmarkResponse")]
        Pelvotra.M1.Core.CustomLandmark AddLandmark(Pelvotra.M1.Core.CustomLandmark ld);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICustomLandmark/UpdateLandmark", ReplyAction="http://tempuri.org/ICustomLandmark/UpdateLandmarkResponse")]
        Pelvotra.M1.Core.CustomLandmark UpdateLandmark(Pelvotra.M1.Core.CustomLandmark ld);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICustomLandmark/DeleteLandmark", ReplyAction="http://tempuri.org/ICustomLandmark/DeleteLandmarkResponse")]
        void DeleteLandmark(Pelvotra.M1.Core.CustomLandmark ld);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICustomLandmark/GetCustomLandmarks", ReplyAction="http://tempuri.org/ICustomLandmark/GetCustomLandmarksResponse")]
        Pelvotra.M1.Core.CustomLandmark[] GetCustomLandmarks();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICustomLandmark/GetAccessibleLDs", ReplyAction="http://tempuri.org/ICustomLandmark/GetAccessibleLDsResponse")]
        int[] GetAccessibleLDs(int[] nDeviceID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICustomLandmark/GetAccessibleLDsPaged", ReplyAction="http://tempuri.org/ICustomLandmark/GetAccessibleLDsPagedResponse")]
        int[] GetAccessibleLDsPaged(int[] nDeviceID, int nStartRow, int nNumberOfRecords);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICustomLandmark/GetDevicesFromLD", ReplyAction="http://tempuri.org/ICustomLandmark/GetDevicesFromLDResponse")]
        int[] GetDevicesFromLD(int nLD);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICustomLandmark/AddDevicesToLD", ReplyAction="http://tempuri.org/ICustomLandmark/AddDevicesToLDResponse")]
        void AddDevicesToLD(int[] nDeviceIds, int LDID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICustomLandmark/RemoveDevicesToLD", ReplyAction="http://tempuri.org/ICustomLandmark/RemoveDevicesToLDResponse")]
        void RemoveDevicesToLD(int[] nDeviceIds, int LDID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICustomLandmark/AddLDDevice", ReplyAction="http://tempuri.org/ICustomLandmark/AddLDDeviceResponse")]
        void AddLDDevice(int nDeviceID, int nLDId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICustomLandmark/RemoveLDDevice", ReplyAction="http://tempuri.org/ICustomLandmark/RemoveLDDeviceResponse")]
        void RemoveLDDevice(int nDeviceID, int nLDId);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="MiveRio.IDeviceAnalogFuelSetup")]
    public interface IDeviceAnalogFuelSetup {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDeviceAnalogFuelSetup/UpdateDeviceAnalogFuelSetup", ReplyAction="http://tempuri.org/IDeviceAnalogFuelSetup/UpdateDeviceAnalogFuelSetupResponse")]
        Pelvotra.M1.Core.DeviceAnalogFuelSetup UpdateDeviceAnalogFuelSetup(Pelvotra.M1.Core.DeviceAnalogFuelSetup deviceAnalogFuelSetup);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDeviceAnalogFuelSetup/GetDeviceAnalogFuelSetup", ReplyAction="http://tempuri.org/IDeviceAnalogFuelSetup/GetDeviceAnalogFuelSetupResponse")]
        Pelvotra.M1.Core.DeviceAnalogFuelSetup GetDeviceAnalogFuelSetup(int devid);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="MiveRio.IDeviceGroupService")]
    public interface IDeviceGroupService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDeviceGroupService/GetAllDeviceGroups", ReplyAction="http://tempuri.org/IDeviceGroupService/GetAllDeviceGroupsResponse")]
        Pelvotra.M1.Core.Device_Group[] GetAllDeviceGroups(int nUserID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDeviceGroupService/UpdateDeviceGroup", ReplyAction="http://tempuri.org/IDeviceGroupService/UpdateDeviceGroupResponse")]
        void UpdateDeviceGroup(Pelvotra.M1.Core.Device_Group devGroup);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDeviceGroupService/GetDeviceGroupByID", ReplyAction="http://tempuri.org/IDeviceGroupService/GetDeviceGroupByIDResponse")]
        Pelvotra.M1.Core.Device_Group GetDeviceGroupByID(int ID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDeviceGroupService/AddDeviceGroup", ReplyAction="http://tempuri.org/IDeviceGroupService/AddDeviceGroupResponse")]
        Pelvotra.M1.Core.Device_Group AddDeviceGroup(Pelvotra.M1.Core.Device_Group dev);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDeviceGroupService/DeleteDeviceGroup", ReplyAction="http://tempuri.org/IDeviceGroupService/DeleteDeviceGroupResponse")]
        void DeleteDeviceGroup(Pelvotra.M1.Core.Device_Group dev);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="MiveRio.IDeviceService")]
    public interface IDeviceService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDeviceService/GetAllDevices", ReplyAction="http://tempuri.org/IDeviceService/GetAllDevicesResponse")]
        Pelvotra.M1.Core.Device[] GetAllDevices(int nUserId, System.DateTime dt);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDeviceService/UpdateDevice", ReplyAction="http://tempuri.org/IDeviceService/UpdateDeviceResponse")]
        bool UpdateDevice(Pelvotra.M1.Core.Device dev);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDeviceService/UpdateDevices", ReplyAction="http://tempuri.org/IDeviceService/UpdateDevicesResponse")]
        Pelvotra.M1.Core.Device[] UpdateDevices(Pelvotra.M1.Core.Device[] dev, string smsRegistrationFormat);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDeviceService/GetDeviceByID", ReplyAction="http://tempuri.org/IDeviceService/GetDeviceByIDResponse")]
        Pelvotra.M1.Core.Device GetDeviceByID(int ID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDeviceService/GetDeviceByName", ReplyAction="http://tempuri.org/IDeviceService/GetDeviceByNameResponse")]
        Pelvotra.M1.Core.Device GetDeviceByName(string sName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDeviceService/GetDeviceByPhone", ReplyAction="http://tempuri.org/IDeviceService/GetDeviceByPhoneResponse")]
        Pelvotra.M1.Core.Device GetDeviceByPhone(string sPhone);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDeviceService/AddDevice", ReplyAction="http://tempuri.org/IDeviceService/AddDeviceResponse")]
        Pelvotra.M1.Core.Device AddDevice(Pelvotra.M1.Core.Device dev, int nUserId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDeviceService/GetAllEnabledDevices", ReplyAction="http://tempuri.org/IDeviceService/GetAllEnabledDevicesResponse")]
        Pelvotra.M1.Core.Device[] GetAllEnabledDevices(int nUserId, System.DateTime dt);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDeviceService/GetAllUnassignedDevice", ReplyAction="http://tempuri.org/IDeviceService/GetAllUnassignedDeviceResponse")]
        Pelvotra.M1.Core.Device[] GetAllUnassignedDevice(int nUserId, System.DateTime dt);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDeviceService/GetAllAssignedDevices", ReplyAction="http://tempuri.org/IDeviceService/GetAllAssignedDevicesResponse")]
        Pelvotra.M1.Core.Device[] GetAllAssignedDevices(int nUserId, System.DateTime dt);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDeviceService/GetUngroupDevices", ReplyAction="http://tempuri.org/IDeviceService/GetUngroupDevicesResponse")]
        Pelvotra.M1.Core.Device[] GetUngroupDevices(int nUserId, System.DateTime dt);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDeviceService/DeviceIDsWithAlerts", ReplyAction="http://tempuri.org/IDeviceService/DeviceIDsWithAlertsResponse")]
        int[] DeviceIDsWithAlerts(int nUserId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDeviceService/AssetIDsWithAlerts", ReplyAction="http://tempuri.org/IDeviceService/AssetIDsWithAlertsResponse")]
        int[] AssetIDsWithAlerts(int nUserID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDeviceService/ClearDeviceAlerts", ReplyAction="http://tempuri.org/IDeviceService/ClearDeviceAlertsResponse")]
        bool ClearDeviceAlerts(int DeviceID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDeviceService/ClearDeviceAlertsByUser", ReplyAction="http://tempuri.org/IDeviceService/ClearDeviceAlertsByUserResponse")]
        bool ClearDeviceAlertsByUser(int DeviceID, int UserID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDeviceService/ClearAssetAlerts", ReplyAction="http://tempuri.org/IDeviceService/ClearAssetAlertsResponse")]
        bool ClearAssetAlerts(int AssetID);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="MiveRio.ILocationReportService")]
    public interface ILocationReportService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILocationReportService/GetLocationReportAsset", ReplyAction="http://tempuri.org/ILocationReportService/GetLocationReportAssetResponse")]
        Pelvotra.M1.Core.LocationReport[] GetLocationReportAsset(int AssetID, int nStartRow, int nNumberOfRecords, System.DateTime dtStart, System.DateTime dtEnd);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILocationReportService/GetLocationReportDevice", ReplyAction="http://tempuri.org/ILocationReportService/GetLocationReportDeviceResponse")]
        Pelvotra.M1.Core.LocationReport[] GetLocationReportDevice(int AssetID, int nStartRow, int nNumberOfRecords, System.DateTime dtStart, System.DateTime dtEnd, bool bIncludeAssetReport);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILocationReportService/GetLocationReportAssetNoPaging", ReplyAction="http://tempuri.org/ILocationReportService/GetLocationReportAssetNoPagingResponse")]
        Pelvotra.M1.Core.LocationReport[] GetLocationReportAssetNoPaging(int AssetID, System.DateTime dtStart, System.DateTime dtEnd);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILocationReportService/GetLocationReportDeviceNoPaging", ReplyAction="http://tempuri.org/ILocationReportService/GetLocationReportDeviceNoPagingResponse")]
        Pelvotra.M1.Core.LocationReport[] GetLocationReportDeviceNoPaging(int AssetID, System.DateTime dtStart, System.DateTime dtEnd, bool bIncludeAssetReport);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILocationReportService/GetFilteredLocationReportDevice", ReplyAction="http://tempuri.org/ILocationReportService/GetFilteredLocationReportDeviceResponse")]
        Pelvotra.M1.Core.LocationReport[] GetFilteredLocationReportDevice(int DeviceID, int nStartRow, int nNumberOfRecords, System.DateTime dtStart, System.DateTime dtEnd, int[] reportTypes, bool isAscending);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILocationReportService/GetCountFilteredLocationReportDevice", ReplyAction="http://tempuri.org/ILocationReportService/GetCountFilteredLocationReportDeviceResponse")]
        int GetCountFilteredLocationReportDevice(int DeviceID, System.DateTime dtStart, System.DateTime dtEnd, int[] reportTypes);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILocationReportService/GetTotalRecordsLocationReportsAsset", ReplyAction="http://tempuri.org/ILocationReportService/GetTotalRecordsLocationReportsAssetResponse")]
        int GetTotalRecordsLocationReportsAsset(int AssetID, System.DateTime dtStart, System.DateTime dtEnd);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILocationReportService/GetTotalRecordsLocationReportsDevice", ReplyAction="http://tempuri.org/ILocationReportService/GetTotalRecordsLocationReportsDeviceResponse")]
        int GetTotalRecordsLocationReportsDevice(int AssetID, System.DateTime dtStart, System.DateTime dtEnd);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILocationReportService/GetLocationReportAssetInBetweenDatesAndOtherFilter", ReplyAction="http://tempuri.org/ILocationReportService/GetLocationReportAssetInBetweenDatesAndOtherFilterResponse")]
        Pelvotra.M1.Core.LocationReport[] GetLocationReportAssetInBetweenDatesAndOtherFilter(int AssetId, int nStartRow, int nNumberOfRecords, System.DateTime dtStart, System.DateTime dtEnd, int nReportFilter, string sLandmark, string reportFilters);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILocationReportService/GetLocationReportDeviceInBetweenDatesAndOtherFilter" +
            "", ReplyAction="http://tempuri.org/ILocationReportService/GetLocationReportDeviceInBetweenDatesAndOtherFilterResponse" +
            "")]
        Pelvotra.M1.Core.LocationReport[] GetLocationReportDeviceInBetweenDatesAndOtherFilter(int DevId, int nStartRow, int nNumberOfRecords, System.DateTime dtStart, System.DateTime dtEnd, int nReportFilter, string sLandmark, string reportFilters);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILocationReportService/GetTotalRecordsLocationReportsAssetBetweenDatesAndO" +
            "therFilter", ReplyAction="http://tempuri.org/ILocationReportService/GetTotalRecordsLocationReportsAssetBetweenDatesAndOtherFilte" +
            "rResponse")]
        int GetTotalRecordsLocationReportsAssetBetweenDatesAndOtherFilter(int AssetID, int nStartRow, int nNumberOfRecords, System.DateTime dtStart, System.DateTime dtEnd, int nReportFilter, string sLandmark, string reportFilters);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILocationReportService/GetTotalRecordsLocationReportsDeviceBetweenDatesAn" +
            "dOtherFilter", ReplyAction="http://tempuri.org/ILocationReportService/GetTotalRecordsLocationReportsDeviceBetweenDatesAndOtherF" +
            "ilterResponse")]
        int GetTotalRecordsLocationReportsDeviceBetweenDatesAndOtherFilter(int DeviceID, int nStartRow, int nNumberOfRecords, System.DateTime dtStart, System.DateTime dtEnd, int nReportFilter, string sLandmark, string reportFilters);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILocationReportService/GetAlertLocationReportAsset", ReplyAction="http://tempuri.org/ILocationReportService/GetAlertLocationReportAssetResponse")]
        Pelvotra.M1.Core.LocationReport[] GetAlertLocationReportAsset(int AssetID, int nStartRow, int nNumberOfRecords);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILocationReportService/GetAlertLocationReportDevice", ReplyAction="http://tempuri.org/ILocationReportService/GetAlertLocationReportDeviceResponse")]
        Pelvotra.M1.Core.LocationReport[] GetAlertLocationReportDevice(int DevID, int nStartRow, int nNumberOfRecords);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILocationReportService/GetTotalRecordsAlertLocationReportsAsset", ReplyAction="http://tempuri.org/ILocationReportService/GetTotalRecordsAlertLocationReportsAssetResponse")]
        int GetTotalRecordsAlertLocationReportsAsset(int AssetID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILocationReportService/GetTotalRecordsAlertLocationReportsDevice", ReplyAction="http://tempuri.org/ILocationReportService/GetTotalRecordsAlertLocationReportsDeviceResponse")]
        int GetTotalRecordsAlertLocationReportsDevice(int DeviceID, bool bIncludeAssetReport);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILocationReportService/GetAlertLocationReportAssetInOtherFilter", ReplyAction="http://tempuri.org/ILocationReportService/GetAlertLocationReportAssetInOtherFilterResponse")]
        Pelvotra.M1.Core.LocationReport[] GetAlertLocationReportAssetInOtherFilter(int AssetId, int nStartRow, int nNumberOfRecords, int nReportFilter, string sLandmark);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILocationReportService/GetAlertLocationReportDeviceInOtherFilter", ReplyAction="http://tempuri.org/ILocationReportService/GetAlertLocationReportDeviceInOtherFilterResponse")]
        Pelvotra.M1.Core.LocationReport[] GetAlertLocationReportDeviceInOtherFilter(int AssetId, int nStartRow, int nNumberOfRecords, int nReportFilter, string sLandmark);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILocationReportService/GetTotalRecordsAlertLocationReportsAssetOtherFilter", ReplyAction="http://tempuri.org/ILocationReportService/GetTotalRecordsAlertLocationReportsAssetOtherFilterRespons" +
            "e")]
        int GetTotalRecordsAlertLocationReportsAssetOtherFilter(int AssetID, int nStartRow, int nNumberOfRecords, int nReportFilter, string sLandmark);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILocationReportService/GetTotalRecordsAlertLocationReportsDeviceOtherFilt" +
            "er", ReplyAction="http://tempuri.org/ILocationReportService/GetTotalRecordsAlertLocationReportsDeviceOtherFilterResponse" +
            "")]
        int GetTotalRecordsAlertLocationReportsDeviceOtherFilter(int AssetID, int nStartRow, int nNumberOfRecords, int nReportFilter, string sLandmark);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILocationReportService/GetFullStringMessage", ReplyAction="http://tempuri.org/ILocationReportService/GetFullStringMessageResponse")]
        string GetFullStringMessage(out bool bIsGprs, out int nRefId, int smsID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILocationReportService/GetLocationReportAssetInBetweenDates", ReplyAction="http://tempuri.org/ILocationReportService/GetLocationReportAssetInBetweenDatesResponse")]
        Pelvotra.M1.Core.LocationReport[] GetLocationReportAssetInBetweenDates(int AssetId, System.DateTime dtStart, System.DateTime dtEnd);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILocationReportService/GetLocationReportAssetInBetweenDatesAndOtherFi" +
            "lterNoPaging", ReplyAction="http://tempuri.org/ILocationReportService/GetLocationReportAssetInBetweenDatesAndOtherFilterNoPag" +
            "ingResponse")]
        Pelvotra.M1.Core.LocationReport[] GetLocationReportAssetInBetweenDatesAndOtherFilterNoPaging(int AssetId, System.DateTime dtStart, System.DateTime dtEnd, int nReportFilter, string sLandmark);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILocationReportService/GetLocationReportDeviceInBetweenDatesAndOtherFilt" +
            "erNoPaging", ReplyAction="http://tempuri.org/ILocationReportService/GetLocationReportDeviceInBetweenDatesAndOtherFilterNoPagi" +
            "ngResponse")]
        Pelvotra.M1.Core.LocationReport[] GetLocationReportDeviceInBetweenDatesAndOtherFilterNoPaging(int AssetId, System.DateTime dtStart, System.DateTime dtEnd, int nReportFilter, string sLandmark);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILocationReportService/GetLocationReportAssetInBetweenDatesAndOtherFi" +
            "ltersNoPaging", ReplyAction="http://tempuri.org/ILocationReportService/GetLocationReportAssetInBetweenDatesAndOtherFiltersN" +
            "oPagingResponse")]
        Pelvotra.M1.Core.LocationReport[] GetLocationReportAssetInBetweenDatesAndOtherFiltersNoPaging(int AssetId, System.DateTime dtStart, System.DateTime dtEnd, int[] nReportFilter, string sLandmark);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILocationReportService/GetLocationReportDeviceInBetweenDatesAndOtherFil" +
            "tersNoPaging", ReplyAction="http://tempuri.org/ILocationReportService/GetLocationReportDeviceInBetweenDatesAndOtherFilters" +
            "NoPagingResponse")]
        Pelvotra.M1.Core.LocationReport[] GetLocationReportDeviceInBetweenDatesAndOtherFiltersNoPaging(int AssetId, System.DateTime dtStart, System.DateTime dtEnd, int[] nReportFilter, string sLandmark, bool isDateTimeAsc);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILocationReportService/InsertLocationReport", ReplyAction="http://tempuri.org/ILocationReportService/InsertLocationReportResponse")]
        Pelvotra.M1.Core.LocationReport InsertLocationReport(Pelvotra.M1.Core.LocationReport lr);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILocationReportService/GetCurrentLocationAsset", ReplyAction="http://tempuri.org/ILocationReportService/GetCurrentLocationAssetResponse")]
        Pelvotra.M1.Core.LocationReport GetCurrentLocationAsset(int nAssetID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILocationReportService/GetCurrentLocationDevice", ReplyAction="http://tempuri.org/ILocationReportService/GetCurrentLocationDeviceResponse")]
        Pelvotra.M1.Core.LocationReport GetCurrentLocationDevice(int nDevID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILocationReportService/GetLastReport", ReplyAction="http://tempuri.org/ILocationReportService/GetLastReportResponse")]
        Pelvotra.M1.Core.LocationReport GetLastReport(int nDevID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILocationReportService/GetLastTripReport", ReplyAction="http://tempuri.org/ILocationReportService/GetLastTripReportResponse")]
        Pelvotra.M1.Core.LocationReport GetLastTripReport(int nDevID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILocationReportService/DeleteLocationReport", ReplyAction="http://tempuri.org/ILocationReportService/DeleteLocationReportResponse")]
        void DeleteLocationReport(int nReportID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILocationReportService/RemoveAlertFlag", ReplyAction="http://tempuri.org/ILocationReportService/RemoveAlertFlagResponse")]
        void RemoveAlertFlag(Pelvotra.M1.Core.LocationReport lr);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILocationReportService/RemoveAlertFlagByUser", ReplyAction="http://tempuri.org/ILocationReportService/RemoveAlertFlagByUserResponse")]
        void RemoveAlertFlagByUser(Pelvotra.M1.Core.LocationReport lr, int userid);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILocationReportService/MoveToOtherAsset", ReplyAction="http://tempuri.org/ILocationReportService/MoveToOtherAssetResponse")]
        void MoveToOtherAsset(Pelvotra.M1.Core.LocationReport lr, int nNewAssetID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILocationReportService/GetAllLastReport", ReplyAction="http://tempuri.org/ILocationReportService/GetAllLastReportResponse")]
        Pelvotra.M1.Core.LocationReport[] GetAllLastReport(System.DateTime dt);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILocationReportService/GetAllLastLocationReport", ReplyAction="http://tempuri.org/ILocationReportService/GetAllLastLocationReportResponse")]
        Pelvotra.M1.Core.LocationReport[] GetAllLastLocationReport(System.DateTime dt);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILocationReportService/SetLocationReportOtherInfo", ReplyAction="http://tempuri.org/ILocationReportService/SetLocationReportOtherInfoResponse")]
        void SetLocationReportOtherInfo(Pelvotra.M1.Core.LocationReport lr);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILocationReportService/SetAlertedLocReports_OtherInfo_Clear", ReplyAction="http://tempuri.org/ILocationReportService/SetAlertedLocReports_OtherInfo_ClearResponse")]
        void SetAlertedLocReports_OtherInfo_Clear(int[] devids, string sCustomInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILocationReportService/SetAlertedLocReports_OtherInfo_Clear_ByUser", ReplyAction="http://tempuri.org/ILocationReportService/SetAlertedLocReports_OtherInfo_Clear_ByUser" +
            "Response")]
        void SetAlertedLocReports_OtherInfo_Clear_ByUser(int[] devids, string sCustomInfo, int userID);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="MiveRio.IMsgService")]
    public interface IMsgService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMsgService/InsertInboundSMS", ReplyAction="http://tempuri.org/IMsgService/InsertInboundSMSResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(BaseEntity))]
        Pelvotra.M1.Win.Client.MiveRio.InsertInboundSMSResponse InsertInboundSMS(Pelvotra.M1.Win.Client.MiveRio.InsertInboundSMSRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMsgService/InsertOutboundSMS", ReplyAction="http://tempuri.org/IMsgService/InsertOutboundSMSResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(BaseEntity))]
        Pelvotra.M1.Win.Client.MiveRio.InsertOutboundSMSResponse InsertOutboundSMS(Pelvotra.M1.Win.Client.MiveRio.InsertOutboundSMSRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMsgService/GetOutBoundSMS", ReplyAction="http://tempuri.org/IMsgService/GetOutBoundSMSResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(BaseEntity))]
        Pelvotra.M1.Win.Client.MiveRio.GetOutBoundSMSResponse GetOutBoundSMS(Pelvotra.M1.Win.Client.MiveRio.GetOutBoundSMSRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMsgService/GetOutBoundSMSCount", ReplyAction="http://tempuri.org/IMsgService/GetOutBoundSMSCountResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(BaseEntity))]
        Pelvotra.M1.Win.Client.MiveRio.GetOutBoundSMSCountResponse GetOutBoundSMSCount(Pelvotra.M1.Win.Client.MiveRio.GetOutBoundSMSCountRequest request);
    }
}

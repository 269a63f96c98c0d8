namespace Pelvotra.M1.Win.Client.MiveRio {
    using System;



    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="MiveRio.IRL_Modem_Device_Service")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IRL_Modem_Device_Service {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRL_Modem_Device_Service/GetCurrentModemAssignment", ReplyAction="http://tempuri.org/IRL_Modem_Device_Service/GetCurrentModemAssignmentRespons" +
            "e")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetCurrentModemAssignmentResponse GetCurrentModemAssignment(GetCurrentModemAssignmentRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRL_Modem_Device_Service/GetRlModemDeviceByDeviceIds", ReplyAction="http://tempuri.org/IRL_Modem_Device_Service/GetRlModemDeviceByDeviceIdsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(BaseEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetRlModemDeviceByDeviceIdsResponse GetRlModemDeviceByDeviceIds(GetRlModemDeviceByDeviceIdsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRL_Modem_Device_Service/GetAllModemAssignedDevices", ReplyAction="http://tempuri.org/IRL_Modem_Device_Service/GetAllModemAssignedDevicesResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(BaseEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetAllModemAssignedDevicesResponse GetAllModemAssignedDevices(GetAllModemAssignedDevicesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRL_Modem_Device_Service/GetDeviceCountModem", ReplyAction="http://tempuri.org/IRL_Modem_Device_Service/GetDeviceCountModemResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(BaseEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetDeviceCountModemResponse GetDeviceCountModem(GetDeviceCountModemRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRL_Modem_Device_Service/GetModemInboundMessagePerMinute", ReplyAction="http://tempuri.org/IRL_Modem_Device_Service/GetModemInboundMessagePerMinuteRespon" +
            "se")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(BaseEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetModemInboundMessagePerMinuteResponse GetModemInboundMessagePerMinute(GetModemInboundMessagePerMinuteRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRL_Modem_Device_Service/GetRecommendedModemAvailable", ReplyAction="http://tempuri.org/IRL_Modem_Device_Service/GetRecommendedModemAvailableResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(BaseEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetRecommendedModemAvailableResponse GetRecommendedModemAvailable(GetRecommendedModemAvailableRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRL_Modem_Device_Service/GetModems", ReplyAction="http://tempuri.org/IRL_Modem_Device_Service/GetModemsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(BaseEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetModemsResponse GetModems(GetModemsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRL_Modem_Device_Service/GetAllModems", ReplyAction="http://tempuri.org/IRL_Modem_Device_Service/GetAllModemsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(BaseEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetAllModemsResponse GetAllModems(GetAllModemsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRL_Modem_Device_Service/AddNewModem", ReplyAction="http://tempuri.org/IRL_Modem_Device_Service/AddNewModemResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(BaseEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        AddNewModemResponse AddNewModem(AddNewModemRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRL_Modem_Device_Service/RemoveModem", ReplyAction="http://tempuri.org/IRL_Modem_Device_Service/RemoveModemResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(BaseEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        RemoveModemResponse RemoveModem(RemoveModemRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRL_Modem_Device_Service/AddModemDeviceAssignment", ReplyAction="http://tempuri.org/IRL_Modem_Device_Service/AddModemDeviceAssignmentResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(BaseEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        AddModemDeviceAssignmentResponse AddModemDeviceAssignment(AddModemDeviceAssignmentRequest request);
    }

    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="MiveRio.IServerComponentService")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IServerComponentService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServerComponentService/GetServerComponentStatus", ReplyAction="http://tempuri.org/IServerComponentService/GetServerComponentStatusResponse")]
        Pelvotra.M1.Core.ServerComponent[] GetServerComponentStatus();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServerComponentService/UpdateServerComponentStatus", ReplyAction="http://tempuri.org/IServerComponentService/UpdateServerComponentStatusResponse")]
        void UpdateServerComponentStatus(Pelvotra.M1.Core.ServerComponent svc);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServerComponentService/GetServerTimeZoneInfo", ReplyAction="http://tempuri.org/IServerComponentService/GetServerTimeZoneInfoResponse")]
        string GetServerTimeZoneInfo();
    }

    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="MiveRio.ISystemService")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface ISystemService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemService/GetSysLogs", ReplyAction="http://tempuri.org/ISystemService/GetSysLogsResponse")]
        Pelvotra.M1.Communication.SysLog[] GetSysLogs(int nStartRow, int nNumberOfRecords, System.DateTime dtStart, System.DateTime dtEnd);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemService/AddXPermission", ReplyAction="http://tempuri.org/ISystemService/AddXPermissionResponse")]
        int AddXPermission(int nType, int Value, string nDescription);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemService/AddRLUserGroupPermission", ReplyAction="http://tempuri.org/ISystemService/AddRLUserGroupPermissionResponse")]
        bool AddRLUserGroupPermission(int AccessID, int GroupID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemService/GetLastDevGroupUpdateLogs", ReplyAction="http://tempuri.org/ISystemService/GetLastDevGroupUpdateLogsResponse")]
        System.Nullable<System.DateTime> GetLastDevGroupUpdateLogs(System.DateTime dtStart, System.DateTime dtEnd);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemService/GetGlobalSettings", ReplyAction="http://tempuri.org/ISystemService/GetGlobalSettingsResponse")]
        Pelvotra.M1.Core.GlobalSetting[] GetGlobalSettings(int nType, System.DateTime dt);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemService/UpdateGlobalSettings", ReplyAction="http://tempuri.org/ISystemService/UpdateGlobalSettingsResponse")]
        void UpdateGlobalSettings(Pelvotra.M1.Core.GlobalSetting settings, System.DateTime dt);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemService/InsertGlobalSettings", ReplyAction="http://tempuri.org/ISystemService/InsertGlobalSettingsResponse")]
        void InsertGlobalSettings(Pelvotra.M1.Core.GlobalSetting settings, System.DateTime dt);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemService/GetRLDeviceGlobalSettings", ReplyAction="http://tempuri.org/ISystemService/GetRLDeviceGlobalSettingsResponse")]
        Pelvotra.M1.Core.RL_Device_GlobalSetting[] GetRLDeviceGlobalSettings(int deviceID, System.DateTime dt);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemService/InsertRLDeviceGlobaSettings", ReplyAction="http://tempuri.org/ISystemService/InsertRLDeviceGlobaSettingsResponse")]
        void InsertRLDeviceGlobaSettings(int deviceID, int settingsID, string sValue, System.DateTime dt);
    }

    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="MiveRio.IZoneService")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IZoneService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IZoneService/AddZone", ReplyAction="http://tempuri.org/IZoneService/AddZoneResponse")]
        Pelvotra.M1.Core.Zone AddZone(Pelvotra.M1.Core.Zone zon);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IZoneService/UpdateZone", ReplyAction="http://tempuri.org/IZoneService/UpdateZoneResponse")]
        Pelvotra.M1.Core.Zone UpdateZone(Pelvotra.M1.Core.Zone zon);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IZoneService/DeleteZone", ReplyAction="http://tempuri.org/IZoneService/DeleteZoneResponse")]
        void DeleteZone(Pelvotra.M1.Core.Zone zon);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IZoneService/GetZones", ReplyAction="http://tempuri.org/IZoneService/GetZonesResponse")]
        Pelvotra.M1.Core.Zone[] GetZones(int nUserID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IZoneService/GetZonePoints", ReplyAction="http://tempuri.org/IZoneService/GetZonePointsResponse")]
        Pelvotra.M1.Core.ZonePoint[] GetZonePoints(int zone_id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IZoneService/GetAllZonePoints", ReplyAction="http://tempuri.org/IZoneService/GetAllZonePointsResponse")]
        Pelvotra.M1.Core.ZonePoint[] GetAllZonePoints();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IZoneService/InsertZonePoints", ReplyAction="http://tempuri.org/IZoneService/InsertZonePointsResponse")]
        Pelvotra.M1.Core.ZonePoint[] InsertZonePoints(Pelvotra.M1.Core.ZonePoint[] zonepts);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IZoneService/GetRLZoneDevice", ReplyAction="http://tempuri.org/IZoneService/GetRLZoneDeviceResponse")]
        Pelvotra.M1.Core.RL_Zone_Device[] GetRLZoneDevice();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IZoneService/InsertRLZoneDevice", ReplyAction="http://tempuri.org/IZoneService/InsertRLZoneDeviceResponse")]
        void InsertRLZoneDevice(Pelvotra.M1.Core.RL_Zone_Device rlZoneDevice);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IZoneService/DeleteRLZoneDevice", ReplyAction="http://tempuri.org/IZoneService/DeleteRLZoneDeviceResponse")]
        void DeleteRLZoneDevice(Pelvotra.M1.Core.RL_Zone_Device rlZoneDevice);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IZoneService/GetSingleZoneTransaction", ReplyAction="http://tempuri.org/IZoneService/GetSingleZoneTransactionResponse")]
        Pelvotra.M1.Core.RL_Zone_LocationReport_Transaction GetSingleZoneTransaction(int nReportID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IZoneService/GetZonePointsPaged", ReplyAction="http://tempuri.org/IZoneService/GetZonePointsPagedResponse")]
        Pelvotra.M1.Core.ZonePoint[] GetZonePointsPaged(int nStartRow, int nNumberOfRecords);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IZoneService/GetZonePointsTotalCount", ReplyAction="http://tempuri.org/IZoneService/GetZonePointsTotalCountResponse")]
        int GetZonePointsTotalCount(int nStartRow, int nNumberOfRecords);
    }
}

namespace Pelvotra.M1.Win.Client.MiveRio {
    using System;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class LocationReportServiceClient : System.ServiceModel.ClientBase<Pelvotra.M1.Win.Client.MiveRio.ILocationReportService>, Pelvotra.M1.Win.Client.MiveRio.ILocationReportService {
        
        public LocationReportServiceClient() {
        }
        
        public LocationReportServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public LocationReportServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public LocationReportServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public LocationReportServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public Pelvotra.M1.Core.LocationReport[] GetLocationReportAsset(int AssetID, int nStartRow, int nNumberOfRecords, System.DateTime dtStart, System.DateTime dtEnd) {
            return base.Channel.GetLocationReportAsset(AssetID, nStartRow, nNumberOfRecords, dtStart, dtEnd);
        }
        
        public Pelvotra.M1.Core.LocationReport[] GetLocationReportDevice(int AssetID, int nStartRow, int nNumberOfRecords, System.DateTime dtStart, System.DateTime dtEnd, bool bIncludeAssetReport) {
            return base.Channel.GetLocationReportDevice(AssetID, nStartRow, nNumberOfRecords, dtStart, dtEnd, bIncludeAssetReport);
        }
        
        public Pelvotra.M1.Core.LocationReport[] GetLocationReportAssetNoPaging(int AssetID, System.DateTime dtStart, System.DateTime dtEnd) {
            return base.Channel.GetLocationReportAssetNoPaging(AssetID, dtStart, dtEnd);
        }
        
        public Pelvotra.M1.Core.LocationReport[] GetLocationReportDeviceNoPaging(int AssetID, System.DateTime dtStart, System.DateTime dtEnd, bool bIncludeAssetReport) {
            return base.Channel.GetLocationReportDeviceNoPaging(AssetID, dtStart, dtEnd, bIncludeAssetReport);
        }
        
        public Pelvotra.M1.Core.LocationReport[] GetFilteredLocationReportDevice(int DeviceID, int nStartRow, int nNumberOfRecords, System.DateTime dtStart, System.DateTime dtEnd, int[] reportTypes, bool isAscending) {
            return base.Channel.GetFilteredLocationReportDevice(DeviceID, nStartRow, nNumberOfRecords, dtStart, dtEnd, reportTypes, isAscending);
        }
        
        public int GetCountFilteredLocationReportDevice(int DeviceID, System.DateTime dtStart, System.DateTime dtEnd, int[] reportTypes) {
            return base.Channel.GetCountFilteredLocationReportDevice(DeviceID, dtStart, dtEnd, reportTypes);
        }
        
        public int GetTotalRecordsLocationReportsAsset(int AssetID, System.DateTime dtStart, System.DateTime dtEnd) {
            return base.Channel.GetTotalRecordsLocationReportsAsset(AssetID, dtStart, dtEnd);
        }
        
        public int GetTotalRecordsLocationReportsDevice(int AssetID, System.DateTime dtStart, System.DateTime dtEnd) {
            return base.Channel.GetTotalRecordsLocationReportsDevice(AssetID, dtStart, dtEnd);
        }
        
        public Pelvotra.M1.Core.LocationReport[] GetLocationReportAssetInBetweenDatesAndOtherFilter(int AssetId, int nStartRow, int nNumberOfRecords, System.DateTime dtStart, System.DateTime dtEnd, int nReportFilter, string sLandmark, string reportFilters) {
            return base.Channel.GetLocationReportAssetInBetweenDatesAndOtherFilter(AssetId, nStartRow, nNumberOfRecords, dtStart, dtEnd, nReportFilter, sLandmark, reportFilters);
        }
        
        public Pelvotra.M1.Core.LocationReport[] GetLocationReportDeviceInBetweenDatesAndOtherFilter(int DevId, int nStartRow, int nNumberOfRecords, System.DateTime dtStart, System.DateTime dtEnd, int nReportFilter, string sLandmark, string reportFilters) {
            return base.Channel.GetLocationReportDeviceInBetweenDatesAndOtherFilter(DevId, nStartRow, nNumberOfRecords, dtStart, dtEnd, nReportFilter, sLandmark, reportFilters);
        }
        
        public int GetTotalRecordsLocationReportsAssetBetweenDatesAndOtherFilter(int AssetID, int nStartRow, int nNumberOfRecords, System.DateTime dtStart, System.DateTime dtEnd, int nReportFilter, string sLandmark, string reportFilters) {
            return base.Channel.GetTotalRecordsLocationReportsAssetBetweenDatesAndOtherFilter(AssetID, nStartRow, nNumberOfRecords, dtStart, dtEnd, nReportFilter, sLandmark, reportFilters);
        }
        
        public int GetTotalRecordsLocationReportsDeviceBetweenDatesAndOtherFilter(int DeviceID, int nStartRow, int nNumberOfRecords, System.DateTime dtStart, System.DateTime dtEnd, int nReportFilter, string sLandmark, string reportFilters) {
            return base.Channel.GetTotalRecordsLocationReportsDeviceBetweenDatesAndOtherFilter(DeviceID, nStartRow, nNumberOfRecords, dtStart, dtEnd, nReportFilter, sLandmark, reportFilters);
        }
        
        public Pelvotra.M1.Core.LocationReport[] GetAlertLocationReportAsset(int AssetID, int nStartRow, int nNumberOfRecords) {
            return base.Channel.GetAlertLocationReportAsset(AssetID, nStartRow, nNumberOfRecords);
        }
        
        public Pelvotra.M1.Core.LocationReport[] GetAlertLocationReportDevice(int DevID, int nStartRow, int nNumberOfRecords) {
            return base.Channel.GetAlertLocationReportDevice(DevID, nStartRow, nNumberOfRecords);
        }
        
        public int GetTotalRecordsAlertLocationReportsAsset(int AssetID) {
            return base.Channel.GetTotalRecordsAlertLocationReportsAsset(AssetID);
        }
        
        public int GetTotalRecordsAlertLocationReportsDevice(int DeviceID, bool bIncludeAssetReport) {
            return base.Channel.GetTotalRecordsAlertLocationReportsDevice(DeviceID, bIncludeAssetReport);
        }
        
        public Pelvotra.M1.Core.LocationReport[] GetAlertLocationReportAssetInOtherFilter(int AssetId, int nStartRow, int nNumberOfRecords, int nReportFilter, string sLandmark) {
            return base.Channel.GetAlertLocationReportAssetInOtherFilter(AssetId, nStartRow, nNumberOfRecords, nReportFilter, sLandmark);
        }
        
        public Pelvotra.M1.Core.LocationReport[] GetAlertLocationReportDeviceInOtherFilter(int AssetId, int nStartRow, int nNumberOfRecords, int nReportFilter, string sLandmark) {
            return base.Channel.GetAlertLocationReportDeviceInOtherFilter(AssetId, nStartRow, nNumberOfRecords, nReportFilter, sLandmark);
        }
        
        public int GetTotalRecordsAlertLocationReportsAssetOtherFilter(int AssetID, int nStartRow, int nNumberOfRecords, int nReportFilter, string sLandmark) {
            return base.Channel.GetTotalRecordsAlertLocationReportsAssetOtherFilter(AssetID, nStartRow, nNumberOfRecords, nReportFilter, sLandmark);
        }
        
        public int GetTotalRecordsAlertLocationReportsDeviceOtherFilter(int AssetID, int nStartRow, int nNumberOfRecords, int nReportFilter, string sLandmark) {
            return base.Channel.GetTotalRecordsAlertLocationReportsDeviceOtherFilter(AssetID, nStartRow, nNumberOfRecords, nReportFilter, sLandmark);
        }
        
        public string GetFullStringMessage(out bool bIsGprs, out int nRefId, int smsID) {
            return base.Channel.GetFullStringMessage(out bIsGprs, out nRefId, smsID);
        }
        
        public Pelvotra.M1.Core.LocationReport[] GetLocationReportAssetInBetweenDates(int AssetId, System.DateTime dtStart, System.DateTime dtEnd) {
            return base.Channel.GetLocationReportAssetInBetweenDates(AssetId, dtStart, dtEnd);
        }
        
        public Pelvotra.M1.Core.LocationReport[] GetLocationReportAssetInBetweenDatesAndOtherFilterNoPaging(int AssetId, System.DateTime dtStart, System.DateTime dtEnd, int nReportFilter, string sLandmark) {
            return base.Channel.GetLocationReportAssetInBetweenDatesAndOtherFilterNoPaging(AssetId, dtStart, dtEnd, nReportFilter, sLandmark);
        }
        
        public Pelvotra.M1.Core.LocationReport[] GetLocationReportDeviceInBetweenDatesAndOtherFilterNoPaging(int AssetId, System.DateTime dtStart, System.DateTime dtEnd, int nReportFilter, string sLandmark) {
            return base.Channel.GetLocationReportDeviceInBetweenDatesAndOtherFilterNoPaging(AssetId, dtStart, dtEnd, nReportFilter, sLandmark);
        }
        
        public Pelvotra.M1.Core.LocationReport[] GetLocationReportAssetInBetweenDatesAndOtherFiltersNoPaging(int AssetId, System.DateTime dtStart, System.DateTime dtEnd, int[] nReportFilter, string sLandmark) {
            return base.Channel.GetLocationReportAssetInBetweenDatesAndOtherFiltersNoPaging(AssetId, dtStart, dtEnd, nReportFilter, sLandmark);
        }
        
        public Pelvotra.M1.Core.LocationReport[] GetLocationReportDeviceInBetweenDatesAndOtherFiltersNoPaging(int AssetId, System.DateTime dtStart, System.DateTime dtEnd, int[] nReportFilter, string sLandmark, bool isDateTimeAsc) {
            return base.Channel.GetLocationReportDeviceInBetweenDatesAndOtherFiltersNoPaging(AssetId, dtStart, dtEnd, nReportFilter, sLandmark, isDateTimeAsc);
        }
        
        public Pelvotra.M1.Core.LocationReport InsertLocationReport(Pelvotra.M1.Core.LocationReport lr) {
            return base.Channel.InsertLocationReport(lr);
        }
        
        public Pelvotra.M1.Core.LocationReport GetCurrentLocationAsset(int nAssetID) {
            return base.Channel.GetCurrentLocationAsset(nAssetID);
        }
        
        public Pelvotra.M1.Core.LocationReport GetCurrentLocationDevice(int nDevID) {
            return base.Channel.GetCurrentLocationDevice(nDevID);
        }
        
        public Pelvotra.M1.Core.LocationReport GetLastReport(int nDevID) {
            return base.Channel.GetLastReport(nDevID);
        }
        
        public Pelvotra.M1.Core.LocationReport GetLastTripReport(int nDevID) {
            return base.Channel.GetLastTripReport(nDevID);
        }
        
        public void DeleteLocationReport(int nReportID) {
            base.Channel.DeleteLocationReport(nReportID);
        }
        
        public void RemoveAlertFlag(Pelvotra.M1.Core.LocationReport lr) {
            base.Channel.RemoveAlertFlag(lr);
        }
        
        public void RemoveAlertFlagByUser(Pelvotra.M1.Core.LocationReport lr, int userid) {
            base.Channel.RemoveAlertFlagByUser(lr, userid);
        }
        
        public void MoveToOtherAsset(Pelvotra.M1.Core.LocationReport lr, int nNewAssetID) {
            base.Channel.MoveToOtherAsset(lr, nNewAssetID);
        }
        
        public Pelvotra.M1.Core.LocationReport[] GetAllLastReport(System.DateTime dt) {
            return base.Channel.GetAllLastReport(dt);
        }
        
        public Pelvotra.M1.Core.LocationReport[] GetAllLastLocationReport(System.DateTime dt) {
            return base.Channel.GetAllLastLocationReport(dt);
        }
        
        public void SetLocationReportOtherInfo(Pelvotra.M1.Core.LocationReport lr) {
            base.Channel.SetLocationReportOtherInfo(lr);
        }
        
        public void SetAlertedLocReports_OtherInfo_Clear(int[] devids, string sCustomInfo) {
            base.Channel.SetAlertedLocReports_OtherInfo_Clear(devids, sCustomInfo);
        }
        
        public void SetAlertedLocReports_OtherInfo_Clear_ByUser(int[] devids, string sCustomInfo, int userID) {
            base.Channel.SetAlertedLocReports_OtherInfo_Clear_ByUser(devids, sCustomInfo, userID);
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetCurrentModemAssignment", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetCurrentModemAssignmentRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public int nDeviceID;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public int nUserID;

        public GetCurrentModemAssignmentRequest() {
        }

        public GetCurrentModemAssignmentRequest(int nDeviceID, int nUserID) {
            this.nDeviceID = nDeviceID;
            this.nUserID = nUserID;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetCurrentModemAssignmentResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetCurrentModemAssignmentResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string GetCurrentModemAssignmentResult;

        public GetCurrentModemAssignmentResponse() {
        }

        public GetCurrentModemAssignmentResponse(string GetCurrentModemAssignmentResult) {
            this.GetCurrentModemAssignmentResult = GetCurrentModemAssignmentResult;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/Pelvotra.M1.Core")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class RL_Modem_Device : object, System.ComponentModel.INotifyPropertyChanged {
        private int idField;

        private bool idFieldSpecified;

        private System.Nullable<int> device_IDField;

        private bool device_IDFieldSpecified;

        private string iMEIField;

        private System.Nullable<bool> isCurrentField;

        private bool isCurrentFieldSpecified;

        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public int ID {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
                this.RaisePropertyChanged("ID");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IDSpecified {
            get {
                return this.idFieldSpecified;
            }
            set {
                this.idFieldSpecified = value;
                this.RaisePropertyChanged("IDSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public System.Nullable<int> Device_ID {
            get {
                return this.device_IDField;
            }
            set {
                this.device_IDField = value;
                this.RaisePropertyChanged("Device_ID");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool Device_IDSpecified {
            get {
                return this.device_IDFieldSpecified;
            }
            set {
                this.device_IDFieldSpecified = value;
                this.RaisePropertyChanged("Device_IDSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public string IMEI {
            get {
                return this.iMEIField;
            }
            set {
                this.iMEIField = value;
                this.RaisePropertyChanged("IMEI");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public System.Nullable<bool> IsCurrent {
            get {
                return this.isCurrentField;
            }
            set {
                this.isCurrentField = value;
                this.RaisePropertyChanged("IsCurrent");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsCurrentSpecified {
            get {
                return this.isCurrentFieldSpecified;
            }
            set {
                this.isCurrentFieldSpecified = value;
                this.RaisePropertyChanged("IsCurrentSpecified");
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/Pelvotra.M1.Security")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class User : object, System.ComponentModel.INotifyPropertyChanged {
        
        private System.Nullable<int> account_IDField;
        
        private bool account_IDFieldSpecified;
        
        private string clearTextPasswordField;
        
        private string emailField;
        
        private bool enabledField;
        
        private bool enabledFieldSpecified;
        
        private string first_NameField;
        
        private System.Nullable<bool> flagField;
        
        private bool flagFieldSpecified;
        
        private System.Nullable<bool> isMainAccountAdminField;
        
        private bool isMainAccountAdminFieldSpecified;
        
        private string last_NameField;
        
        private string middle_NameField;
        
        private string mobile_NoField;
        
        private System.Nullable<int> noAccess_FlagField;
        
        private bool noAccess_FlagFieldSpecified;
        
        private string paramsField;
        
        private string passwordField;
        
        private System.Nullable<int> user_Group_IDField;
        
        private bool user_Group_IDFieldSpecified;
        
        private int user_IDField;
        
        private bool user_IDFieldSpecified;
        
        private string usernameField;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public System.Nullable<int> Account_ID {
            get {
                return this.account_IDField;
            }
            set {
                this.account_IDField = value;
                this.RaisePropertyChanged("Account_ID");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool Account_IDSpecified {
            get {
                return this.account_IDFieldSpecified;
            }
            set {
                this.account_IDFieldSpecified = value;
                this.RaisePropertyChanged("Account_IDSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public string ClearTextPassword {
            get {
                return this.clearTextPasswordField;
            }
            set {
                this.clearTextPasswordField = value;
                this.RaisePropertyChanged("ClearTextPassword");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public string Email {
            get {
                return this.emailField;
            }
            set {
                this.emailField = value;
                this.RaisePropertyChanged("Email");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public bool Enabled {
            get {
                return this.enabledField;
            }
            set {
                this.enabledField = value;
                this.RaisePropertyChanged("Enabled");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EnabledSpecified {
            get {
                return this.enabledFieldSpecified;
            }
            set {
                this.enabledFieldSpecified = value;
                this.RaisePropertyChanged("EnabledSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=4)]
        public string First_Name {
            get {
                return this.first_NameField;
            }
            set {
                this.first_NameField = value;
                this.RaisePropertyChanged("First_Name");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=5)]
        public System.Nullable<bool> Flag {
            get {
                return this.flagField;
            }
            set {
                this.flagField = value;
                this.RaisePropertyChanged("Flag");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FlagSpecified {
            get {
                return this.flagFieldSpecified;
            }
            set {
                this.flagFieldSpecified = value;
                this.RaisePropertyChanged("FlagSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=6)]
        public System.Nullable<bool> IsMainAccountAdmin {
            get {
                return this.isMainAccountAdminField;
            }
            set {
                this.isMainAccountAdminField = value;
                this.RaisePropertyChanged("IsMainAccountAdmin");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsMainAccountAdminSpecified {
            get {
                return this.isMainAccountAdminFieldSpecified;
            }
            set {
                this.isMainAccountAdminFieldSpecified = value;
                this.RaisePropertyChanged("IsMainAccountAdminSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=7)]
        public string Last_Name {
            get {
                return this.last_NameField;
            }
            set {
                this.last_NameField = value;
                this.RaisePropertyChanged("Last_Name");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=8)]
        public string Middle_Name {
            get {
                return this.middle_NameField;
            }
            set {
                this.middle_NameField = value;
                this.RaisePropertyChanged("Middle_Name");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=9)]
        public string Mobile_No {
            get {
                return this.mobile_NoField;
            }
            set {
                this.mobile_NoField = value;
                this.RaisePropertyChanged("Mobile_No");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=10)]
        public System.Nullable<int> NoAccess_Flag {
            get {
                return this.noAccess_FlagField;
            }
            set {
                this.noAccess_FlagField = value;
                this.RaisePropertyChanged("NoAccess_Flag");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NoAccess_FlagSpecified {
            get {
                return this.noAccess_FlagFieldSpecified;
            }
            set {
                this.noAccess_FlagFieldSpecified = value;
                this.RaisePropertyChanged("NoAccess_FlagSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=11)]
        public string Params {
            get {
                return this.paramsField;
            }
            set {
                this.paramsField = value;
                this.RaisePropertyChanged("Params");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=12)]
        public string Password {
            get {
                return this.passwordField;
            }
            set {
                this.passwordField = value;
                this.RaisePropertyChanged("Password");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=13)]
        public System.Nullable<int> User_Group_ID {
            get {
                return this.user_Group_IDField;
            }
            set {
                this.user_Group_IDField = value;
                this.RaisePropertyChanged("User_Group_ID");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool User_Group_IDSpecified {
            get {
                return this.user_Group_IDFieldSpecified;
            }
            set {
                this.user_Group_IDFieldSpecified = value;
                this.RaisePropertyChanged("User_Group_IDSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=14)]
        public int User_ID {
            get {
                return this.user_IDField;
            }
            set {
                this.user_IDField = value;
                this.RaisePropertyChanged("User_ID");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool User_IDSpecified {
            get {
                return this.user_IDFieldSpecified;
            }
            set {
                this.user_IDFieldSpecified = value;
                this.RaisePropertyChanged("User_IDSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=15)]
        public string Username {
            get {
                return this.usernameField;
            }
            set {
                this.usernameField = value;
                this.RaisePropertyChanged("Username");
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

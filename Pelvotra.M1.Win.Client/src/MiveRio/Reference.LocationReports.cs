namespace Pelvotra.M1.Win.Client.MiveRio {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/Pelvotra.M1.Core")]
    public class LocationReport : BaseEntity {
        private string driverActualIDField;
        
        private string driverNameField;
        
        private string fullSMSField;
        
        private bool isGPRSField;
        
        private bool isGPRSFieldSpecified;
        
        private int refIdField;
        
        private bool refIdFieldSpecified;
        
        private TempSensor[] tempSensorsDisplayField;
        
        private string usernameClearedField;
        
        private int idField;
        
        private bool idFieldSpecified;
        
        private int device_IDField;
        
        private bool device_IDFieldSpecified;
        
        private int typeField;
        
        private bool typeFieldSpecified;
        
        private string headerStringField;
        
        private System.Nullable<System.DateTime> dateTime_ReceivedField;
        
        private bool dateTime_ReceivedFieldSpecified;
        
        private System.Nullable<System.DateTime> dateTime_ActualField;
        
        private bool dateTime_ActualFieldSpecified;
        
        private bool isOldPositionFlagField;
        
        private bool isOldPositionFlagFieldSpecified;
        
        private string nearestLocationStringsField;
        
        private System.Nullable<int> sMSIdField;
        
        private bool sMSIdFieldSpecified;
        
        private System.Nullable<int> assetIdField;
        
        private bool assetIdFieldSpecified;
        
        private System.Nullable<bool> deleteFlagField;
        
        private bool deleteFlagFieldSpecified;
        
        private System.Nullable<bool> alertFlagField;
        
        private bool alertFlagFieldSpecified;
        
        private string otherInfoField;
        
        private System.Nullable<int> sequenceNumberField;
        
        private bool sequenceNumberFieldSpecified;
        
        private System.Nullable<int> sequenceField;
        
        private bool sequenceFieldSpecified;
        
        private System.Nullable<int> driverIDField;
        
        private bool driverIDFieldSpecified;
        
        private TripReport[] tripReportsField;
        
        private InfoReport[] infoReportsField;
        
        private MainReport[] mainReportsField;
        
        private RL_LocationReport_TempSensor[] rL_LocationReport_TempSensorsField;
        
        private M2M_ReportCompact[] m2M_ReportCompactsField;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public string DriverActualID {
            get {
                return this.driverActualIDField;
            }
            set {
                this.driverActualIDField = value;
                this.RaisePropertyChanged("DriverActualID");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public string DriverName {
            get {
                return this.driverNameField;
            }
            set {
                this.driverNameField = value;
                this.RaisePropertyChanged("DriverName");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public string FullSMS {
            get {
                return this.fullSMSField;
            }
            set {
                this.fullSMSField = value;
                this.RaisePropertyChanged("FullSMS");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public bool IsGPRS {
            get {
                return this.isGPRSField;
            }
            set {
                this.isGPRSField = value;
                this.RaisePropertyChanged("IsGPRS");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsGPRSSpecified {
            get {
                return this.isGPRSFieldSpecified;
            }
            set {
                this.isGPRSFieldSpecified = value;
                this.RaisePropertyChanged("IsGPRSSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public int RefId {
            get {
                return this.refIdField;
            }
            set {
                this.refIdField = value;
                this.RaisePropertyChanged("RefId");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RefIdSpecified {
            get {
                return this.refIdFieldSpecified;
            }
            set {
                this.refIdFieldSpecified = value;
                this.RaisePropertyChanged("RefIdSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=5)]
        public TempSensor[] TempSensorsDisplay {
            get {
                return this.tempSensorsDisplayField;
            }
            set {
                this.tempSensorsDisplayField = value;
                this.RaisePropertyChanged("TempSensorsDisplay");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=6)]
        public string UsernameCleared {
            get {
                return this.usernameClearedField;
            }
            set {
                this.usernameClearedField = value;
                this.RaisePropertyChanged("UsernameCleared");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=7)]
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
        
        [System.Xml.Serialization.XmlElementAttribute(Order=8)]
        public int Device_ID {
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
        
        [System.Xml.Serialization.XmlElementAttribute(Order=9)]
        public int Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
                this.RaisePropertyChanged("Type");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TypeSpecified {
            get {
                return this.typeFieldSpecified;
            }
            set {
                this.typeFieldSpecified = value;
                this.RaisePropertyChanged("TypeSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=10)]
        public string HeaderString {
            get {
                return this.headerStringField;
            }
            set {
                this.headerStringField = value;
                this.RaisePropertyChanged("HeaderString");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=11)]
        public System.Nullable<System.DateTime> DateTime_Received {
            get {
                return this.dateTime_ReceivedField;
            }
            set {
                this.dateTime_ReceivedField = value;
                this.RaisePropertyChanged("DateTime_Received");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DateTime_ReceivedSpecified {
            get {
                return this.dateTime_ReceivedFieldSpecified;
            }
            set {
                this.dateTime_ReceivedFieldSpecified = value;
                this.RaisePropertyChanged("DateTime_ReceivedSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=12)]
        public System.Nullable<System.DateTime> DateTime_Actual {
            get {
                return this.dateTime_ActualField;
            }
            set {
                this.dateTime_ActualField = value;
                this.RaisePropertyChanged("DateTime_Actual");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DateTime_ActualSpecified {
            get {
                return this.dateTime_ActualFieldSpecified;
            }
            set {
                this.dateTime_ActualFieldSpecified = value;
                this.RaisePropertyChanged("DateTime_ActualSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=13)]
        public bool IsOldPositionFlag {
            get {
                return this.isOldPositionFlagField;
            }
            set {
                this.isOldPositionFlagField = value;
                this.RaisePropertyChanged("IsOldPositionFlag");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsOldPositionFlagSpecified {
            get {
                return this.isOldPositionFlagFieldSpecified;
            }
            set {
                this.isOldPositionFlagFieldSpecified = value;
                this.RaisePropertyChanged("IsOldPositionFlagSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=14)]
        public string NearestLocationStrings {
            get {
                return this.nearestLocationStringsField;
            }
            set {
                this.nearestLocationStringsField = value;
                this.RaisePropertyChanged("NearestLocationStrings");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=15)]
        public System.Nullable<int> SMSId {
            get {
                return this.sMSIdField;
            }
            set {
                this.sMSIdField = value;
                this.RaisePropertyChanged("SMSId");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SMSIdSpecified {
            get {
                return this.sMSIdFieldSpecified;
            }
            set {
                this.sMSIdFieldSpecified = value;
                this.RaisePropertyChanged("SMSIdSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=16)]
        public System.Nullable<int> AssetId {
            get {
                return this.assetIdField;
            }
            set {
                this.assetIdField = value;
                this.RaisePropertyChanged("AssetId");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AssetIdSpecified {
            get {
                return this.assetIdFieldSpecified;
            }
            set {
                this.assetIdFieldSpecified = value;
                this.RaisePropertyChanged("AssetIdSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=17)]
        public System.Nullable<bool> DeleteFlag {
            get {
                return this.deleteFlagField;
            }
            set {
                this.deleteFlagField = value;
                this.RaisePropertyChanged("DeleteFlag");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DeleteFlagSpecified {
            get {
                return this.deleteFlagFieldSpecified;
            }
            set {
                this.deleteFlagFieldSpecified = value;
                this.RaisePropertyChanged("DeleteFlagSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=18)]
        public System.Nullable<bool> AlertFlag {
            get {
                return this.alertFlagField;
            }
            set {
                this.alertFlagField = value;
                this.RaisePropertyChanged("AlertFlag");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AlertFlagSpecified {
            get {
                return this.alertFlagFieldSpecified;
            }
            set {
                this.alertFlagFieldSpecified = value;
                this.RaisePropertyChanged("AlertFlagSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=19)]
        public string OtherInfo {
            get {
                return this.otherInfoField;
            }
            set {
                this.otherInfoField = value;
                this.RaisePropertyChanged("OtherInfo");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=20)]
        public System.Nullable<int> SequenceNumber {
            get {
                return this.sequenceNumberField;
            }
            set {
                this.sequenceNumberField = value;
                this.RaisePropertyChanged("SequenceNumber");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SequenceNumberSpecified {
            get {
                return this.sequenceNumberFieldSpecified;
            }
            set {
                this.sequenceNumberFieldSpecified = value;
                this.RaisePropertyChanged("SequenceNumberSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=21)]
        public System.Nullable<int> Sequence {
            get {
                return this.sequenceField;
            }
            set {
                this.sequenceField = value;
                this.RaisePropertyChanged("Sequence");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SequenceSpecified {
            get {
                return this.sequenceFieldSpecified;
            }
            set {
                this.sequenceFieldSpecified = value;
                this.RaisePropertyChanged("SequenceSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=22)]
        public System.Nullable<int> DriverID {
            get {
                return this.driverIDField;
            }
            set {
                this.driverIDField = value;
                this.RaisePropertyChanged("DriverID");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DriverIDSpecified {
            get {
                return this.driverIDFieldSpecified;
            }
            set {
                this.driverIDFieldSpecified = value;
                this.RaisePropertyChanged("DriverIDSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=23)]
        public TripReport[] TripReports {
            get {
                return this.tripReportsField;
            }
            set {
                this.tripReportsField = value;
                this.RaisePropertyChanged("TripReports");
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=24)]
        public InfoReport[] InfoReports {
            get {
                return this.infoReportsField;
            }
            set {
                this.infoReportsField = value;
                this.RaisePropertyChanged("InfoReports");
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=25)]
        public MainReport[] MainReports {
            get {
                return this.mainReportsField;
            }
            set {
                this.mainReportsField = value;
                this.RaisePropertyChanged("MainReports");
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=26)]
        public RL_LocationReport_TempSensor[] RL_LocationReport_TempSensors {
            get {
                return this.rL_LocationReport_TempSensorsField;
            }
            set {
                this.rL_LocationReport_TempSensorsField = value;
                this.RaisePropertyChanged("RL_LocationReport_TempSensors");
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=27)]
        public M2M_ReportCompact[] M2M_ReportCompacts {
            get {
                return this.m2M_ReportCompactsField;
            }
            set {
                this.m2M_ReportCompactsField = value;
                this.RaisePropertyChanged("M2M_ReportCompacts");
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/Pelvotra.M1.Core")]
    public class TempSensor : BaseEntity {
        private double sensorValueField;
        
        private bool sensorValueFieldSpecified;
        
        private int idField;
        
        private bool idFieldSpecified;
        
        private string sensorNameField;
        
        private string sensorIDField;
        
        private RL_LocationReport_TempSensor[] rL_LocationReport_TempSensorsField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public double SensorValue {
            get {
                return this.sensorValueField;
            }
            set {
                this.sensorValueField = value;
                this.RaisePropertyChanged("SensorValue");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SensorValueSpecified {
            get {
                return this.sensorValueFieldSpecified;
            }
            set {
                this.sensorValueFieldSpecified = value;
                this.RaisePropertyChanged("SensorValueSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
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
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public string SensorName {
            get {
                return this.sensorNameField;
            }
            set {
                this.sensorNameField = value;
                this.RaisePropertyChanged("SensorName");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public string SensorID {
            get {
                return this.sensorIDField;
            }
            set {
                this.sensorIDField = value;
                this.RaisePropertyChanged("SensorID");
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=4)]
        public RL_LocationReport_TempSensor[] RL_LocationReport_TempSensors {
            get {
                return this.rL_LocationReport_TempSensorsField;
            }
            set {
                this.rL_LocationReport_TempSensorsField = value;
                this.RaisePropertyChanged("RL_LocationReport_TempSensors");
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/Pelvotra.M1.Core")]
    public class TripReport : BaseEntity {
        private int idField;
        
        private bool idFieldSpecified;
        
        private System.Nullable<int> report_IDField;
        
        private bool report_IDFieldSpecified;
        
        private string start_TimeField;
        
        private System.Nullable<double> start_DistanceField;
        
        private bool start_DistanceFieldSpecified;
        
        private string start_BearingField;
        
        private string start_LandmarkField;
        
        private string start_LatitudeField;
        
        private string start_LongitudeField;
        
        private string end_TimeField;
        
        private System.Nullable<double> end_DistanceField;
        
        private bool end_DistanceFieldSpecified;
        
        private string end_BearingField;
        
        private string end_LandmarkField;
        
        private string end_LatitudeField;
        
        private string end_LongitudeField;
        
        private System.Nullable<double> avg_SpeedField;
        
        private bool avg_SpeedFieldSpecified;
        
        private System.Nullable<double> max_SpeedField;
        
        private bool max_SpeedFieldSpecified;
        
        private string trip_TimeField;
        
        private string idle_TimeField;
        
        private System.Nullable<double> trip_DistanceField;
        
        private bool trip_DistanceFieldSpecified;
        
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
        public System.Nullable<int> Report_ID {
            get {
                return this.report_IDField;
            }
            set {
                this.report_IDField = value;
                this.RaisePropertyChanged("Report_ID");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool Report_IDSpecified {
            get {
                return this.report_IDFieldSpecified;
            }
            set {
                this.report_IDFieldSpecified = value;
                this.RaisePropertyChanged("Report_IDSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public string Start_Time {
            get {
                return this.start_TimeField;
            }
            set {
                this.start_TimeField = value;
                this.RaisePropertyChanged("Start_Time");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public System.Nullable<double> Start_Distance {
            get {
                return this.start_DistanceField;
            }
            set {
                this.start_DistanceField = value;
                this.RaisePropertyChanged("Start_Distance");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool Start_DistanceSpecified {
            get {
                return this.start_DistanceFieldSpecified;
            }
            set {
                this.start_DistanceFieldSpecified = value;
                this.RaisePropertyChanged("Start_DistanceSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=4)]
        public string Start_Bearing {
            get {
                return this.start_BearingField;
            }
            set {
                this.start_BearingField = value;
                this.RaisePropertyChanged("Start_Bearing");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=5)]
        public string Start_Landmark {
            get {
                return this.start_LandmarkField;
            }
            set {
                this.start_LandmarkField = value;
                this.RaisePropertyChanged("Start_Landmark");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=6)]
        public string Start_Latitude {
            get {
                return this.start_LatitudeField;
            }
            set {
                this.start_LatitudeField = value;
                this.RaisePropertyChanged("Start_Latitude");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=7)]
        public string Start_Longitude {
            get {
                return this.start_LongitudeField;
            }
            set {
                this.start_LongitudeField = value;
                this.RaisePropertyChanged("Start_Longitude");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=8)]
        public string End_Time {
            get {
                return this.end_TimeField;
            }
            set {
                this.end_TimeField = value;
                this.RaisePropertyChanged("End_Time");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=9)]
        public System.Nullable<double> End_Distance {
            get {
                return this.end_DistanceField;
            }
            set {
                this.end_DistanceField = value;
                this.RaisePropertyChanged("End_Distance");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool End_DistanceSpecified {
            get {
                return this.end_DistanceFieldSpecified;
            }
            set {
                this.end_DistanceFieldSpecified = value;
                this.RaisePropertyChanged("End_DistanceSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=10)]
        public string End_Bearing {
            get {
                return this.end_BearingField;
            }
            set {
                this.end_BearingField = value;
                this.RaisePropertyChanged("End_Bearing");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=11)]
        public string End_Landmark {
            get {
                return this.end_LandmarkField;
            }
            set {
                this.end_LandmarkField = value;
                this.RaisePropertyChanged("End_Landmark");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=12)]
        public string End_Latitude {
            get {
                return this.end_LatitudeField;
            }
            set {
                this.end_LatitudeField = value;
                this.RaisePropertyChanged("End_Latitude");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=13)]
        public string End_Longitude {
            get {
                return this.end_LongitudeField;
            }
            set {
                this.end_LongitudeField = value;
                this.RaisePropertyChanged("End_Longitude");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=14)]
        public System.Nullable<double> Avg_Speed {
            get {
                return this.avg_SpeedField;
            }
            set {
                this.avg_SpeedField = value;
                this.RaisePropertyChanged("Avg_Speed");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool Avg_SpeedSpecified {
            get {
                return this.avg_SpeedFieldSpecified;
            }
            set {
                this.avg_SpeedFieldSpecified = value;
                this.RaisePropertyChanged("Avg_SpeedSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=15)]
        public System.Nullable<double> Max_Speed {
            get {
                return this.max_SpeedField;
            }
            set {
                this.max_SpeedField = value;
                this.RaisePropertyChanged("Max_Speed");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool Max_SpeedSpecified {
            get {
                return this.max_SpeedFieldSpecified;
            }
            set {
                this.max_SpeedFieldSpecified = value;
                this.RaisePropertyChanged("Max_SpeedSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=16)]
        public string Trip_Time {
            get {
                return this.trip_TimeField;
            }
            set {
                this.trip_TimeField = value;
                this.RaisePropertyChanged("Trip_Time");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=17)]
        public string Idle_Time {
            get {
                return this.idle_TimeField;
            }
            set {
                this.idle_TimeField = value;
                this.RaisePropertyChanged("Idle_Time");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=18)]
        public System.Nullable<double> Trip_Distance {
            get {
                return this.trip_DistanceField;
            }
            set {
                this.trip_DistanceField = value;
                this.RaisePropertyChanged("Trip_Distance");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool Trip_DistanceSpecified {
            get {
                return this.trip_DistanceFieldSpecified;
            }
            set {
                this.trip_DistanceFieldSpecified = value;
                this.RaisePropertyChanged("Trip_DistanceSpecified");
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/Pelvotra.M1.Core")]
    public class InfoReport : BaseEntity {
        private int idField;
        
        private bool idFieldSpecified;
        
        private System.Nullable<int> report_IDField;
        
        private bool report_IDFieldSpecified;
        
        private string info_DetailsField;
        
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
        public System.Nullable<int> Report_ID {
            get {
                return this.report_IDField;
            }
            set {
                this.report_IDField = value;
                this.RaisePropertyChanged("Report_ID");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool Report_IDSpecified {
            get {
                return this.report_IDFieldSpecified;
            }
            set {
                this.report_IDFieldSpecified = value;
                this.RaisePropertyChanged("Report_IDSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public string Info_Details {
            get {
                return this.info_DetailsField;
            }
            set {
                this.info_DetailsField = value;
                this.RaisePropertyChanged("Info_Details");
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/Pelvotra.M1.Core")]
    public class MainReport : BaseEntity {
        private int idField;
        
        private bool idFieldSpecified;
        
        private int report_IDField;
        
        private bool report_IDFieldSpecified;
        
        private System.Nullable<double> distanceField;
        
        private bool distanceFieldSpecified;
        
        private string bearingField;
        
        private string landmarkField;
        
        private string latitudeField;
        
        private string longitudeField;
        
        private System.Nullable<double> speedField;
        
        private bool speedFieldSpecified;
        
        private string directionField;
        
        private string forceField;
        
        private string info_DetailsField;
        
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
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public int Report_ID {
            get {
                return this.report_IDField;
            }
            set {
                this.report_IDField = value;
                this.RaisePropertyChanged("Report_ID");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool Report_IDSpecified {
            get {
                return this.report_IDFieldSpecified;
            }
            set {
                this.report_IDFieldSpecified = value;
                this.RaisePropertyChanged("Report_IDSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public System.Nullable<double> Distance {
            get {
                return this.distanceField;
            }
            set {
                this.distanceField = value;
                this.RaisePropertyChanged("Distance");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DistanceSpecified {
            get {
                return this.distanceFieldSpecified;
            }
            set {
                this.distanceFieldSpecified = value;
                this.RaisePropertyChanged("DistanceSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public string Bearing {
            get {
                return this.bearingField;
            }
            set {
                this.bearingField = value;
                this.RaisePropertyChanged("Bearing");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=4)]
        public string Landmark {
            get {
                return this.landmarkField;
            }
            set {
                this.landmarkField = value;
                this.RaisePropertyChanged("Landmark");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=5)]
        public string Latitude {
            get {
                return this.latitudeField;
            }
            set {
                this.latitudeField = value;
                this.RaisePropertyChanged("Latitude");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=6)]
        public string Longitude {
            get {
                return this.longitudeField;
            }
            set {
                this.longitudeField = value;
                this.RaisePropertyChanged("Longitude");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=7)]
        public System.Nullable<double> Speed {
            get {
                return this.speedField;
            }
            set {
                this.speedField = value;
                this.RaisePropertyChanged("Speed");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SpeedSpecified {
            get {
                return this.speedFieldSpecified;
            }
            set {
                this.speedFieldSpecified = value;
                this.RaisePropertyChanged("SpeedSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=8)]
        public string Direction {
            get {
                return this.directionField;
            }
            set {
                this.directionField = value;
                this.RaisePropertyChanged("Direction");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=9)]
        public string Force {
            get {
                return this.forceField;
            }
            set {
                this.forceField = value;
                this.RaisePropertyChanged("Force");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=10)]
        public string Info_Details {
            get {
                return this.info_DetailsField;
            }
            set {
                this.info_DetailsField = value;
                this.RaisePropertyChanged("Info_Details");
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetRlModemDeviceByDeviceIds", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetRlModemDeviceByDeviceIdsRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays", IsNullable=false)]
        public int[] deviceIds;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public int nUserID;
        
        public GetRlModemDeviceByDeviceIdsRequest() {
        }
        
        public GetRlModemDeviceByDeviceIdsRequest(int[] deviceIds, int nUserID) {
            this.deviceIds = deviceIds;
            this.nUserID = nUserID;
        }
    }
}

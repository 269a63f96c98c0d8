namespace Pelvotra.M1.Win.Client.MiveRio {
    using System.Diagnostics;
    using System.ComponentModel;
    using System.Xml.Serialization;
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/Pelvotra.M1.Core")]
    public partial class DeviceCloud : object, System.ComponentModel.INotifyPropertyChanged {
        
        private int idField;
        
        private bool idFieldSpecified;
        
        private System.Nullable<int> device_IdField;
        
        private bool device_IdFieldSpecified;
        
        private string cloud_IdField;
        
        private System.Nullable<System.DateTime> dateCreatedField;
        
        private bool dateCreatedFieldSpecified;
        
        private System.Nullable<int> flagField;
        
        private bool flagFieldSpecified;
        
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
        public System.Nullable<int> Device_Id {
            get {
                return this.device_IdField;
            }
            set {
                this.device_IdField = value;
                this.RaisePropertyChanged("Device_Id");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool Device_IdSpecified {
            get {
                return this.device_IdFieldSpecified;
            }
            set {
                this.device_IdFieldSpecified = value;
                this.RaisePropertyChanged("Device_IdSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public string Cloud_Id {
            get {
                return this.cloud_IdField;
            }
            set {
                this.cloud_IdField = value;
                this.RaisePropertyChanged("Cloud_Id");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public System.Nullable<System.DateTime> DateCreated {
            get {
                return this.dateCreatedField;
            }
            set {
                this.dateCreatedField = value;
                this.RaisePropertyChanged("DateCreated");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DateCreatedSpecified {
            get {
                return this.dateCreatedFieldSpecified;
            }
            set {
                this.dateCreatedFieldSpecified = value;
                this.RaisePropertyChanged("DateCreatedSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=4)]
        public System.Nullable<int> Flag {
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
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/Pelvotra.M1.Core")]
    public partial class M2M_ReportCompact : object, System.ComponentModel.INotifyPropertyChanged {
        
        private int idField;
        
        private bool idFieldSpecified;
        
        private System.Nullable<int> report_IDField;
        
        private bool report_IDFieldSpecified;
        
        private System.Nullable<int> report_TriggerField;
        
        private bool report_TriggerFieldSpecified;
        
        private System.Nullable<int> state_FlagField;
        
        private bool state_FlagFieldSpecified;
        
        private System.Nullable<double> latitudeField;
        
        private bool latitudeFieldSpecified;
        
        private System.Nullable<double> longitudeField;
        
        private bool longitudeFieldSpecified;
        
        private System.Nullable<int> altitudeField;
        
        private bool altitudeFieldSpecified;
        
        private System.Nullable<int> satellite_FixField;
        
        private bool satellite_FixFieldSpecified;
        
        private System.Nullable<int> satellite_TrackField;
        
        private bool satellite_TrackFieldSpecified;
        
        private System.Nullable<int> gPS_Antenna_StateField;
        
        private bool gPS_Antenna_StateFieldSpecified;
        
        private System.Nullable<int> speedField;
        
        private bool speedFieldSpecified;
        
        private System.Nullable<int> directionField;
        
        private bool directionFieldSpecified;
        
        private System.Nullable<int> distanceField;
        
        private bool distanceFieldSpecified;
        
        private System.Nullable<int> battery_VoltageField;
        
        private bool battery_VoltageFieldSpecified;
        
        private System.Nullable<int> battery_ChargerStatusField;
        
        private bool battery_ChargerStatusFieldSpecified;
        
        private System.Nullable<int> fix_TimeStampField;
        
        private bool fix_TimeStampFieldSpecified;
        
        private System.Nullable<int> status_FlagField;
        
        private bool status_FlagFieldSpecified;
        
        private System.Nullable<int> gSM_MCCField;
        
        private bool gSM_MCCFieldSpecified;
        
        private System.Nullable<int> gSM_MNCField;
        
        private bool gSM_MNCFieldSpecified;
        
        private System.Nullable<int> gSM_LACField;
        
        private bool gSM_LACFieldSpecified;
        
        private System.Nullable<int> gSM_CIDField;
        
        private bool gSM_CIDFieldSpecified;
        
        private System.Nullable<int> gSM_NetworkStatField;
        
        private bool gSM_NetworkStatFieldSpecified;
        
        private System.Nullable<int> gSM_ModuleTempField;
        
        private bool gSM_ModuleTempFieldSpecified;
        
        private System.Nullable<int> max_SpeedField;
        
        private bool max_SpeedFieldSpecified;
        
        private System.Nullable<int> min_SpeedField;
        
        private bool min_SpeedFieldSpecified;
        
        private System.Nullable<int> reservedField;
        
        private bool reservedFieldSpecified;
        
        private System.Nullable<int> tLD_RefIDField;
        
        private bool tLD_RefIDFieldSpecified;
        
        private System.Nullable<int> bearingField;
        
        private bool bearingFieldSpecified;
        
        private System.Nullable<int> distance_RefField;
        
        private bool distance_RefFieldSpecified;
        
        private string country_CodeField;
        
        private string name1Field;
        
        private string name2Field;
        
        private string name3Field;
        
        private System.Nullable<int> analogDataField;
        
        private bool analogDataFieldSpecified;
        
        private System.Nullable<int> odometerDataField;
        
        private bool odometerDataFieldSpecified;
        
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
        public System.Nullable<int> Report_Trigger {
            get {
                return this.report_TriggerField;
            }
            set {
                this.report_TriggerField = value;
                this.RaisePropertyChanged("Report_Trigger");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool Report_TriggerSpecified {
            get {
                return this.report_TriggerFieldSpecified;
            }
            set {
                this.report_TriggerFieldSpecified = value;
                this.RaisePropertyChanged("Report_TriggerSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public System.Nullable<int> State_Flag {
            get {
                return this.state_FlagField;
            }
            set {
                this.state_FlagField = value;
                this.RaisePropertyChanged("State_Flag");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool State_FlagSpecified {
            get {
                return this.state_FlagFieldSpecified;
            }
            set {
                this.state_FlagFieldSpecified = value;
                this.RaisePropertyChanged("State_FlagSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=4)]
        public System.Nullable<double> Latitude {
            get {
                return this.latitudeField;
            }
            set {
                this.latitudeField = value;
                this.RaisePropertyChanged("Latitude");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LatitudeSpecified {
            get {
                return this.latitudeFieldSpecified;
            }
            set {
                this.latitudeFieldSpecified = value;
                this.RaisePropertyChanged("LatitudeSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=5)]
        public System.Nullable<double> Longitude {
            get {
                return this.longitudeField;
            }
            set {
                this.longitudeField = value;
                this.RaisePropertyChanged("Longitude");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LongitudeSpecified {
            get {
                return this.longitudeFieldSpecified;
            }
            set {
                this.longitudeFieldSpecified = value;
                this.RaisePropertyChanged("LongitudeSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=6)]
        public System.Nullable<int> Altitude {
            get {
                return this.altitudeField;
            }
            set {
                this.altitudeField = value;
                this.RaisePropertyChanged("Altitude");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AltitudeSpecified {
            get {
                return this.altitudeFieldSpecified;
            }
            set {
                this.altitudeFieldSpecified = value;
                this.RaisePropertyChanged("AltitudeSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=7)]
        public System.Nullable<int> Satellite_Fix {
            get {
                return this.satellite_FixField;
            }
            set {
                this.satellite_FixField = value;
                this.RaisePropertyChanged("Satellite_Fix");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool Satellite_FixSpecified {
            get {
                return this.satellite_FixFieldSpecified;
            }
            set {
                this.satellite_FixFieldSpecified = value;
                this.RaisePropertyChanged("Satellite_FixSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=8)]
        public System.Nullable<int> Satellite_Track {
            get {
                return this.satellite_TrackField;
            }
            set {
                this.satellite_TrackField = value;
                this.RaisePropertyChanged("Satellite_Track");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool Satellite_TrackSpecified {
            get {
                return this.satellite_TrackFieldSpecified;
            }
            set {
                this.satellite_TrackFieldSpecified = value;
                this.RaisePropertyChanged("Satellite_TrackSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=9)]
        public System.Nullable<int> GPS_Antenna_State {
            get {
                return this.gPS_Antenna_StateField;
            }
            set {
                this.gPS_Antenna_StateField = value;
                this.RaisePropertyChanged("GPS_Antenna_State");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool GPS_Antenna_StateSpecified {
            get {
                return this.gPS_Antenna_StateFieldSpecified;
            }
            set {
                this.gPS_Antenna_StateFieldSpecified = value;
                this.RaisePropertyChanged("GPS_Antenna_StateSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=10)]
        public System.Nullable<int> Speed {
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
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=11)]
        public System.Nullable<int> Direction {
            get {
                return this.directionField;
            }
            set {
                this.directionField = value;
                this.RaisePropertyChanged("Direction");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DirectionSpecified {
            get {
                return this.directionFieldSpecified;
            }
            set {
                this.directionFieldSpecified = value;
                this.RaisePropertyChanged("DirectionSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=12)]
        public System.Nullable<int> Distance {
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
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=13)]
        public System.Nullable<int> Battery_Voltage {
            get {
                return this.battery_VoltageField;
            }
            set {
                this.battery_VoltageField = value;
                this.RaisePropertyChanged("Battery_Voltage");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool Battery_VoltageSpecified {
            get {
                return this.battery_VoltageFieldSpecified;
            }
            set {
                this.battery_VoltageFieldSpecified = value;
                this.RaisePropertyChanged("Battery_VoltageSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=14)]
        public System.Nullable<int> Battery_ChargerStatus {
            get {
                return this.battery_ChargerStatusField;
            }
            set {
                this.battery_ChargerStatusField = value;
                this.RaisePropertyChanged("Battery_ChargerStatus");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool Battery_ChargerStatusSpecified {
            get {
                return this.battery_ChargerStatusFieldSpecified;
            }
            set {
                this.battery_ChargerStatusFieldSpecified = value;
                this.RaisePropertyChanged("Battery_ChargerStatusSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=15)]
        public System.Nullable<int> Fix_TimeStamp {
            get {
                return this.fix_TimeStampField;
            }
            set {
                this.fix_TimeStampField = value;
                this.RaisePropertyChanged("Fix_TimeStamp");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool Fix_TimeStampSpecified {
            get {
                return this.fix_TimeStampFieldSpecified;
            }
            set {
                this.fix_TimeStampFieldSpecified = value;
                this.RaisePropertyChanged("Fix_TimeStampSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=16)]
        public System.Nullable<int> Status_Flag {
            get {
                return this.status_FlagField;
            }
            set {
                this.status_FlagField = value;
                this.RaisePropertyChanged("Status_Flag");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool Status_FlagSpecified {
            get {
                return this.status_FlagFieldSpecified;
            }
            set {
                this.status_FlagFieldSpecified = value;
                this.RaisePropertyChanged("Status_FlagSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=17)]
        public System.Nullable<int> GSM_MCC {
            get {
                return this.gSM_MCCField;
            }
            set {
                this.gSM_MCCField = value;
                this.RaisePropertyChanged("GSM_MCC");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool GSM_MCCSpecified {
            get {
                return this.gSM_MCCFieldSpecified;
            }
            set {
                this.gSM_MCCFieldSpecified = value;
                this.RaisePropertyChanged("GSM_MCCSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=18)]
        public System.Nullable<int> GSM_MNC {
            get {
                return this.gSM_MNCField;
            }
            set {
                this.gSM_MNCField = value;
                this.RaisePropertyChanged("GSM_MNC");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool GSM_MNCSpecified {
            get {
                return this.gSM_MNCFieldSpecified;
            }
            set {
                this.gSM_MNCFieldSpecified = value;
                this.RaisePropertyChanged("GSM_MNCSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=19)]
        public System.Nullable<int> GSM_LAC {
            get {
                return this.gSM_LACField;
            }
            set {
                this.gSM_LACField = value;
                this.RaisePropertyChanged("GSM_LAC");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool GSM_LACSpecified {
            get {
                return this.gSM_LACFieldSpecified;
            }
            set {
                this.gSM_LACFieldSpecified = value;
                this.RaisePropertyChanged("GSM_LACSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=20)]
        public System.Nullable<int> GSM_CID {
            get {
                return this.gSM_CIDField;
            }
            set {
                this.gSM_CIDField = value;
                this.RaisePropertyChanged("GSM_CID");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool GSM_CIDSpecified {
            get {
                return this.gSM_CIDFieldSpecified;
            }
            set {
                this.gSM_CIDFieldSpecified = value;
                this.RaisePropertyChanged("GSM_CIDSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=21)]
        public System.Nullable<int> GSM_NetworkStat {
            get {
                return this.gSM_NetworkStatField;
            }
            set {
                this.gSM_NetworkStatField = value;
                this.RaisePropertyChanged("GSM_NetworkStat");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool GSM_NetworkStatSpecified {
            get {
                return this.gSM_NetworkStatFieldSpecified;
            }
            set {
                this.gSM_NetworkStatFieldSpecified = value;
                this.RaisePropertyChanged("GSM_NetworkStatSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=22)]
        public System.Nullable<int> GSM_ModuleTemp {
            get {
                return this.gSM_ModuleTempField;
            }
            set {
                this.gSM_ModuleTempField = value;
                this.RaisePropertyChanged("GSM_ModuleTemp");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool GSM_ModuleTempSpecified {
            get {
                return this.gSM_ModuleTempFieldSpecified;
            }
            set {
                this.gSM_ModuleTempFieldSpecified = value;
                this.RaisePropertyChanged("GSM_ModuleTempSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=23)]
        public System.Nullable<int> Max_Speed {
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
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=24)]
        public System.Nullable<int> Min_Speed {
            get {
                return this.min_SpeedField;
            }
            set {
                this.min_SpeedField = value;
                this.RaisePropertyChanged("Min_Speed");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool Min_SpeedSpecified {
            get {
                return this.min_SpeedFieldSpecified;
            }
            set {
                this.min_SpeedFieldSpecified = value;
                this.RaisePropertyChanged("Min_SpeedSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=25)]
        public System.Nullable<int> Reserved {
            get {
                return this.reservedField;
            }
            set {
                this.reservedField = value;
                this.RaisePropertyChanged("Reserved");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ReservedSpecified {
            get {
                return this.reservedFieldSpecified;
            }
            set {
                this.reservedFieldSpecified = value;
                this.RaisePropertyChanged("ReservedSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=26)]
        public System.Nullable<int> TLD_RefID {
            get {
                return this.tLD_RefIDField;
            }
            set {
                this.tLD_RefIDField = value;
                this.RaisePropertyChanged("TLD_RefID");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TLD_RefIDSpecified {
            get {
                return this.tLD_RefIDFieldSpecified;
            }
            set {
                this.tLD_RefIDFieldSpecified = value;
                this.RaisePropertyChanged("TLD_RefIDSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=27)]
        public System.Nullable<int> Bearing {
            get {
                return this.bearingField;
            }
            set {
                this.bearingField = value;
                this.RaisePropertyChanged("Bearing");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BearingSpecified {
            get {
                return this.bearingFieldSpecified;
            }
            set {
                this.bearingFieldSpecified = value;
                this.RaisePropertyChanged("BearingSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=28)]
        public System.Nullable<int> Distance_Ref {
            get {
                return this.distance_RefField;
            }
            set {
                this.distance_RefField = value;
                this.RaisePropertyChanged("Distance_Ref");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool Distance_RefSpecified {
            get {
                return this.distance_RefFieldSpecified;
            }
            set {
                this.distance_RefFieldSpecified = value;
                this.RaisePropertyChanged("Distance_RefSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=29)]
        public string Country_Code {
            get {
                return this.country_CodeField;
            }
            set {
                this.country_CodeField = value;
                this.RaisePropertyChanged("Country_Code");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=30)]
        public string Name1 {
            get {
                return this.name1Field;
            }
            set {
                this.name1Field = value;
                this.RaisePropertyChanged("Name1");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=31)]
        public string Name2 {
            get {
                return this.name2Field;
            }
            set {
                this.name2Field = value;
                this.RaisePropertyChanged("Name2");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=32)]
        public string Name3 {
            get {
                return this.name3Field;
            }
            set {
                this.name3Field = value;
                this.RaisePropertyChanged("Name3");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=33)]
        public System.Nullable<int> AnalogData {
            get {
                return this.analogDataField;
            }
            set {
                this.analogDataField = value;
                this.RaisePropertyChanged("AnalogData");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AnalogDataSpecified {
            get {
                return this.analogDataFieldSpecified;
            }
            set {
                this.analogDataFieldSpecified = value;
                this.RaisePropertyChanged("AnalogDataSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=34)]
        public System.Nullable<int> OdometerData {
            get {
                return this.odometerDataField;
            }
            set {
                this.odometerDataField = value;
                this.RaisePropertyChanged("OdometerData");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool OdometerDataSpecified {
            get {
                return this.odometerDataFieldSpecified;
            }
            set {
                this.odometerDataFieldSpecified = value;
                this.RaisePropertyChanged("OdometerDataSpecified");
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/Pelvotra.M1.Core")]
    public partial class RL_LocationReport_TempSensor : object, System.ComponentModel.INotifyPropertyChanged {
        
        private int idField;
        
        private bool idFieldSpecified;
        
        private System.Nullable<int> sensorIDField;
        
        private bool sensorIDFieldSpecified;
        
        private System.Nullable<double> sensorValueField;
        
        private bool sensorValueFieldSpecified;
        
        private System.Nullable<int> reportIDField;
        
        private bool reportIDFieldSpecified;
        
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
        public System.Nullable<int> SensorID {
            get {
                return this.sensorIDField;
            }
            set {
                this.sensorIDField = value;
                this.RaisePropertyChanged("SensorID");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SensorIDSpecified {
            get {
                return this.sensorIDFieldSpecified;
            }
            set {
                this.sensorIDFieldSpecified = value;
                this.RaisePropertyChanged("SensorIDSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public System.Nullable<double> SensorValue {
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
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public System.Nullable<int> ReportID {
            get {
                return this.reportIDField;
            }
            set {
                this.reportIDField = value;
                this.RaisePropertyChanged("ReportID");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ReportIDSpecified {
            get {
                return this.reportIDFieldSpecified;
            }
            set {
                this.reportIDFieldSpecified = value;
                this.RaisePropertyChanged("ReportIDSpecified");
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

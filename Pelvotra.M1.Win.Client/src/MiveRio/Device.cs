namespace Pelvotra.M1.Win.Client.MiveRio {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/Pelvotra.M1.Core")]
    public class Device : BaseEntity {
        
        private int group_ID_BindingField;

        private bool group_ID_BindingFieldSpecified;

        private bool hasGprsField;

        private bool hasGprsFieldSpecified;

        private bool hasModemField;

        private bool hasModemFieldSpecified;

        private string iconFileField;

        private bool sendRegistrationSmsField;

        private bool sendRegistrationSmsFieldSpecified;

        private int idField;

        private bool idFieldSpecified;

        private string iMEIField;

        private System.Nullable<int> group_IDField;

        private bool group_IDFieldSpecified;

        private string nameField;

        private string passwordField;

        private string mobile_NoField;

        private string firmwareField;

        private string lD_NameField;

        private string lD_VersionField;

        private string lF_NameField;

        private string lF_VersionField;

        private System.Nullable<bool> isTripReportField;

        private bool isTripReportFieldSpecified;

        private System.Nullable<bool> isTripStartField;

        private bool isTripStartFieldSpecified;

        private System.Nullable<bool> isPeriodicFindField;

        private bool isPeriodicFindFieldSpecified;

        private System.Nullable<double> pF_DistanceField;

        private bool pF_DistanceFieldSpecified;

        private System.Nullable<int> pF_TimeValueField;

        private bool pF_TimeValueFieldSpecified;

        private System.Nullable<bool> isZoneField;

        private bool isZoneFieldSpecified;

        private System.Nullable<int> zone_DistanceValueField;

        private bool zone_DistanceValueFieldSpecified;

        private string zone_NameField;

        private System.Nullable<bool> isIgnitionField;

        private bool isIgnitionFieldSpecified;

        private System.Nullable<bool> isSpeedField;

        private bool isSpeedFieldSpecified;

        private System.Nullable<bool> isPowerField;

        private bool isPowerFieldSpecified;

        private System.Nullable<int> speed_MaxValueField;

        private bool speed_MaxValueFieldSpecified;

        private System.Nullable<bool> isMotionAlarmField;

        private bool isMotionAlarmFieldSpecified;

        private System.Nullable<bool> isSensorOnField;

        private bool isSensorOnFieldSpecified;

        private System.Nullable<bool> isSensorOffField;

        private bool isSensorOffFieldSpecified;

        private System.Nullable<bool> isAccelerationField;

        private bool isAccelerationFieldSpecified;

        private System.Nullable<bool> isDecelerationField;

        private bool isDecelerationFieldSpecified;

        private System.Nullable<int> accel_ForceField;

        private bool accel_ForceFieldSpecified;

        private System.Nullable<int> decel_ForceField;

        private bool decel_ForceFieldSpecified;

        private System.DateTime dateTimeCreatedField;

        private bool dateTimeCreatedFieldSpecified;

        private System.DateTime dateTimeLastModifiedField;

        private bool dateTimeLastModifiedFieldSpecified;

        private System.Nullable<bool> enabledField;

        private bool enabledFieldSpecified;

        private System.Nullable<bool> flagField;

        private bool flagFieldSpecified;

        private string alertsField;

        private string customInfoField;

        private System.Nullable<int> deviceTypeField;

        private bool deviceTypeFieldSpecified;

        private System.Nullable<int> aPNField;

        private bool aPNFieldSpecified;

        private System.Nullable<int> commMediumField;

        private bool commMediumFieldSpecified;

        private System.Nullable<int> account_IDField;

        private bool account_IDFieldSpecified;

        private System.Nullable<bool> isIdleStartField;

        private bool isIdleStartFieldSpecified;

        private System.Nullable<bool> isIdleEndField;

        private bool isIdleEndFieldSpecified;

        private System.Nullable<int> idle_TimeValueField;

        private bool idle_TimeValueFieldSpecified;

        private System.Nullable<bool> isSpeedEndField;

        private bool isSpeedEndFieldSpecified;

        private System.Nullable<int> speed_TimeValueField;

        private bool speed_TimeValueFieldSpecified;

        private System.Nullable<bool> isPeriodicM2MField;

        private bool isPeriodicM2MFieldSpecified;

        private System.Nullable<double> m2M_DistanceField;

        private bool m2M_DistanceFieldSpecified;

        private System.Nullable<int> m2M_TimeValueField;

        private bool m2M_TimeValueFieldSpecified;

        private string otherSettingsField;

        private DeviceOdometer[] deviceOdometersField;

        private DeviceInitialOdometer[] deviceInitialOdometersField;

        private LocationReport[] locationReportsField;

        private DeviceCloud[] deviceCloudsField;

        private DeviceAnalogFuelSetup[] deviceAnalogFuelSetupsField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public int Group_ID_Binding {
            get {
                return this.group_ID_BindingField;
            }
            set {
                this.group_ID_BindingField = value;
                this.RaisePropertyChanged("Group_ID_Binding");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool Group_ID_BindingSpecified {
            get {
                return this.group_ID_BindingFieldSpecified;
            }
            set {
                this.group_ID_BindingFieldSpecified = value;
                this.RaisePropertyChanged("Group_ID_BindingSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public bool HasGprs {
            get {
                return this.hasGprsField;
            }
            set {
                this.hasGprsField = value;
                this.RaisePropertyChanged("HasGprs");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HasGprsSpecified {
            get {
                return this.hasGprsFieldSpecified;
            }
            set {
                this.hasGprsFieldSpecified = value;
                this.RaisePropertyChanged("HasGprsSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public bool HasModem {
            get {
                return this.hasModemField;
            }
            set {
                this.hasModemField = value;
                this.RaisePropertyChanged("HasModem");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HasModemSpecified {
            get {
                return this.hasModemFieldSpecified;
            }
            set {
                this.hasModemFieldSpecified = value;
                this.RaisePropertyChanged("HasModemSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public string IconFile {
            get {
                return this.iconFileField;
            }
            set {
                this.iconFileField = value;
                this.RaisePropertyChanged("IconFile");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public bool SendRegistrationSms {
            get {
                return this.sendRegistrationSmsField;
            }
            set {
                this.sendRegistrationSmsField = value;
                this.RaisePropertyChanged("SendRegistrationSms");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SendRegistrationSmsSpecified {
            get {
                return this.sendRegistrationSmsFieldSpecified;
            }
            set {
                this.sendRegistrationSmsFieldSpecified = value;
                this.RaisePropertyChanged("SendRegistrationSmsSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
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
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=6)]
        public string IMEI {
            get {
                return this.iMEIField;
            }
            set {
                this.iMEIField = value;
                this.RaisePropertyChanged("IMEI");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=7)]
        public System.Nullable<int> Group_ID {
            get {
                return this.group_IDField;
            }
            set {
                this.group_IDField = value;
                this.RaisePropertyChanged("Group_ID");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool Group_IDSpecified {
            get {
                return this.group_IDFieldSpecified;
            }
            set {
                this.group_IDFieldSpecified = value;
                this.RaisePropertyChanged("Group_IDSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=8)]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
                this.RaisePropertyChanged("Name");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=9)]
        public string Password {
            get {
                return this.passwordField;
            }
            set {
                this.passwordField = value;
                this.RaisePropertyChanged("Password");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=10)]
        public string Mobile_No {
            get {
                return this.mobile_NoField;
            }
            set {
                this.mobile_NoField = value;
                this.RaisePropertyChanged("Mobile_No");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=11)]
        public string Firmware {
            get {
                return this.firmwareField;
            }
            set {
                this.firmwareField = value;
                this.RaisePropertyChanged("Firmware");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=12)]
        public string LD_Name {
            get {
                return this.lD_NameField;
            }
            set {
                this.lD_NameField = value;
                this.RaisePropertyChanged("LD_Name");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=13)]
        public string LD_Version {
            get {
                return this.lD_VersionField;
            }
            set {
                this.lD_VersionField = value;
                this.RaisePropertyChanged("LD_Version");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=14)]
        public string LF_Name {
            get {
                return this.lF_NameField;
            }
            set {
                this.lF_NameField = value;
                this.RaisePropertyChanged("LF_Name");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=15)]
        public string LF_Version {
            get {
                return this.lF_VersionField;
            }
            set {
                this.lF_VersionField = value;
                this.RaisePropertyChanged("LF_Version");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=16)]
        public System.Nullable<bool> IsTripReport {
            get {
                return this.isTripReportField;
            }
            set {
                this.isTripReportField = value;
                this.RaisePropertyChanged("IsTripReport");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsTripReportSpecified {
            get {
                return this.isTripReportFieldSpecified;
            }
            set {
                this.isTripReportFieldSpecified = value;
                this.RaisePropertyChanged("IsTripReportSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=17)]
        public System.Nullable<bool> IsTripStart {
            get {
                return this.isTripStartField;
            }
            set {
                this.isTripStartField = value;
                this.RaisePropertyChanged("IsTripStart");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsTripStartSpecified {
            get {
                return this.isTripStartFieldSpecified;
            }
            set {
                this.isTripStartFieldSpecified = value;
                this.RaisePropertyChanged("IsTripStartSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=18)]
        public System.Nullable<bool> IsPeriodicFind {
            get {
                return this.isPeriodicFindField;
            }
            set {
                this.isPeriodicFindField = value;
                this.RaisePropertyChanged("IsPeriodicFind");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsPeriodicFindSpecified {
            get {
                return this.isPeriodicFindFieldSpecified;
            }
            set {
                this.isPeriodicFindFieldSpecified = value;
                this.RaisePropertyChanged("IsPeriodicFindSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=19)]
        public System.Nullable<double> PF_Distance {
            get {
                return this.pF_DistanceField;
            }
            set {
                this.pF_DistanceField = value;
                this.RaisePropertyChanged("PF_Distance");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PF_DistanceSpecified {
            get {
                return this.pF_DistanceFieldSpecified;
            }
            set {
                this.pF_DistanceFieldSpecified = value;
                this.RaisePropertyChanged("PF_DistanceSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=20)]
        public System.Nullable<int> PF_TimeValue {
            get {
                return this.pF_TimeValueField;
            }
            set {
                this.pF_TimeValueField = value;
                this.RaisePropertyChanged("PF_TimeValue");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PF_TimeValueSpecified {
            get {
                return this.pF_TimeValueFieldSpecified;
            }
            set {
                this.pF_TimeValueFieldSpecified = value;
                this.RaisePropertyChanged("PF_TimeValueSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=21)]
        public System.Nullable<bool> IsZone {
            get {
                return this.isZoneField;
            }
            set {
                this.isZoneField = value;
                this.RaisePropertyChanged("IsZone");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsZoneSpecified {
            get {
                return this.isZoneFieldSpecified;
            }
            set {
                this.isZoneFieldSpecified = value;
                this.RaisePropertyChanged("IsZoneSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=22)]
        public System.Nullable<int> Zone_DistanceValue {
            get {
                return this.zone_DistanceValueField;
            }
            set {
                this.zone_DistanceValueField = value;
                this.RaisePropertyChanged("Zone_DistanceValue");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool Zone_DistanceValueSpecified {
            get {
                return this.zone_DistanceValueFieldSpecified;
            }
            set {
                this.zone_DistanceValueFieldSpecified = value;
                this.RaisePropertyChanged("Zone_DistanceValueSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=23)]
        public string Zone_Name {
            get {
                return this.zone_NameField;
            }
            set {
                this.zone_NameField = value;
                this.RaisePropertyChanged("Zone_Name");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=24)]
        public System.Nullable<bool> IsIgnition {
            get {
                return this.isIgnitionField;
            }
            set {
                this.isIgnitionField = value;
                this.RaisePropertyChanged("IsIgnition");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsIgnitionSpecified {
            get {
                return this.isIgnitionFieldSpecified;
            }
            set {
                this.isIgnitionFieldSpecified = value;
                this.RaisePropertyChanged("IsIgnitionSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=25)]
        public System.Nullable<bool> IsSpeed {
            get {
                return this.isSpeedField;
            }
            set {
                this.isSpeedField = value;
                this.RaisePropertyChanged("IsSpeed");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsSpeedSpecified {
            get {
                return this.isSpeedFieldSpecified;
            }
            set {
                this.isSpeedFieldSpecified = value;
                this.RaisePropertyChanged("IsSpeedSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=26)]
        public System.Nullable<bool> IsPower {
            get {
                return this.isPowerField;
            }
            set {
                this.isPowerField = value;
                this.RaisePropertyChanged("IsPower");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsPowerSpecified {
            get {
                return this.isPowerFieldSpecified;
            }
            set {
                this.isPowerFieldSpecified = value;
                this.RaisePropertyChanged("IsPowerSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=27)]
        public System.Nullable<int> Speed_MaxValue {
            get {
                return this.speed_MaxValueField;
            }
            set {
                this.speed_MaxValueField = value;
                this.RaisePropertyChanged("Speed_MaxValue");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool Speed_MaxValueSpecified {
            get {
                return this.speed_MaxValueFieldSpecified;
            }
            set {
                this.speed_MaxValueFieldSpecified = value;
                this.RaisePropertyChanged("Speed_MaxValueSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=28)]
        public System.Nullable<bool> IsMotionAlarm {
            get {
                return this.isMotionAlarmField;
            }
            set {
                this.isMotionAlarmField = value;
                this.RaisePropertyChanged("IsMotionAlarm");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsMotionAlarmSpecified {
            get {
                return this.isMotionAlarmFieldSpecified;
            }
            set {
                this.isMotionAlarmFieldSpecified = value;
                this.RaisePropertyChanged("IsMotionAlarmSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=29)]
        public System.Nullable<bool> IsSensorOn {
            get {
                return this.isSensorOnField;
            }
            set {
                this.isSensorOnField = value;
                this.RaisePropertyChanged("IsSensorOn");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsSensorOnSpecified {
            get {
                return this.isSensorOnFieldSpecified;
            }
            set {
                this.isSensorOnFieldSpecified = value;
                this.RaisePropertyChanged("IsSensorOnSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=30)]
        public System.Nullable<bool> IsSensorOff {
            get {
                return this.isSensorOffField;
            }
            set {
                this.isSensorOffField = value;
                this.RaisePropertyChanged("IsSensorOff");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsSensorOffSpecified {
            get {
                return this.isSensorOffFieldSpecified;
            }
            set {
                this.isSensorOffFieldSpecified = value;
                this.RaisePropertyChanged("IsSensorOffSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=31)]
        public System.Nullable<bool> IsAcceleration {
            get {
                return this.isAccelerationField;
            }
            set {
                this.isAccelerationField = value;
                this.RaisePropertyChanged("IsAcceleration");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsAccelerationSpecified {
            get {
                return this.isAccelerationFieldSpecified;
            }
            set {
                this.isAccelerationFieldSpecified = value;
                this.RaisePropertyChanged("IsAccelerationSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=32)]
        public System.Nullable<bool> IsDeceleration {
            get {
                return this.isDecelerationField;
            }
            set {
                this.isDecelerationField = value;
                this.RaisePropertyChanged("IsDeceleration");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsDecelerationSpecified {
            get {
                return this.isDecelerationFieldSpecified;
            }
            set {
                this.isDecelerationFieldSpecified = value;
                this.RaisePropertyChanged("IsDecelerationSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=33)]
        public System.Nullable<int> Accel_Force {
            get {
                return this.accel_ForceField;
            }
            set {
                this.accel_ForceField = value;
                this.RaisePropertyChanged("Accel_Force");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool Accel_ForceSpecified {
            get {
                return this.accel_ForceFieldSpecified;
            }
            set {
                this.accel_ForceFieldSpecified = value;
                this.RaisePropertyChanged("Accel_ForceSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=34)]
        public System.Nullable<int> Decel_Force {
            get {
                return this.decel_ForceField;
            }
            set {
                this.decel_ForceField = value;
                this.RaisePropertyChanged("Decel_Force");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool Decel_ForceSpecified {
            get {
                return this.decel_ForceFieldSpecified;
            }
            set {
                this.decel_ForceFieldSpecified = value;
                this.RaisePropertyChanged("Decel_ForceSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=35)]
        public System.DateTime DateTimeCreated {
            get {
                return this.dateTimeCreatedField;
            }
            set {
                this.dateTimeCreatedField = value;
                this.RaisePropertyChanged("DateTimeCreated");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DateTimeCreatedSpecified {
            get {
                return this.dateTimeCreatedFieldSpecified;
            }
            set {
                this.dateTimeCreatedFieldSpecified = value;
                this.RaisePropertyChanged("DateTimeCreatedSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=36)]
        public System.DateTime DateTimeLastModified {
            get {
                return this.dateTimeLastModifiedField;
            }
            set {
                this.dateTimeLastModifiedField = value;
                this.RaisePropertyChanged("DateTimeLastModified");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DateTimeLastModifiedSpecified {
            get {
                return this.dateTimeLastModifiedFieldSpecified;
            }
            set {
                this.dateTimeLastModifiedFieldSpecified = value;
                this.RaisePropertyChanged("DateTimeLastModifiedSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=37)]
        public System.Nullable<bool> Enabled {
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
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=38)]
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
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=39)]
        public string Alerts {
            get {
                return this.alertsField;
            }
            set {
                this.alertsField = value;
                this.RaisePropertyChanged("Alerts");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=40)]
        public string CustomInfo {
            get {
                return this.customInfoField;
            }
            set {
                this.customInfoField = value;
                this.RaisePropertyChanged("CustomInfo");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=41)]
        public System.Nullable<int> DeviceType {
            get {
                return this.deviceTypeField;
            }
            set {
                this.deviceTypeField = value;
                this.RaisePropertyChanged("DeviceType");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DeviceTypeSpecified {
            get {
                return this.deviceTypeFieldSpecified;
            }
            set {
                this.deviceTypeFieldSpecified = value;
                this.RaisePropertyChanged("DeviceTypeSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=42)]
        public System.Nullable<int> APN {
            get {
                return this.aPNField;
            }
            set {
                this.aPNField = value;
                this.RaisePropertyChanged("APN");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool APNSpecified {
            get {
                return this.aPNFieldSpecified;
            }
            set {
                this.aPNFieldSpecified = value;
                this.RaisePropertyChanged("APNSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=43)]
        public System.Nullable<int> CommMedium {
            get {
                return this.commMediumField;
            }
            set {
                this.commMediumField = value;
                this.RaisePropertyChanged("CommMedium");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CommMediumSpecified {
            get {
                return this.commMediumFieldSpecified;
            }
            set {
                this.commMediumFieldSpecified = value;
                this.RaisePropertyChanged("CommMediumSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=44)]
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
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=45)]
        public System.Nullable<bool> IsIdleStart {
            get {
                return this.isIdleStartField;
            }
            set {
                this.isIdleStartField = value;
                this.RaisePropertyChanged("IsIdleStart");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsIdleStartSpecified {
            get {
                return this.isIdleStartFieldSpecified;
            }
            set {
                this.isIdleStartFieldSpecified = value;
                this.RaisePropertyChanged("IsIdleStartSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=46)]
        public System.Nullable<bool> IsIdleEnd {
            get {
                return this.isIdleEndField;
            }
            set {
                this.isIdleEndField = value;
                this.RaisePropertyChanged("IsIdleEnd");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsIdleEndSpecified {
            get {
                return this.isIdleEndFieldSpecified;
            }
            set {
                this.isIdleEndFieldSpecified = value;
                this.RaisePropertyChanged("IsIdleEndSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=47)]
        public System.Nullable<int> Idle_TimeValue {
            get {
                return this.idle_TimeValueField;
            }
            set {
                this.idle_TimeValueField = value;
                this.RaisePropertyChanged("Idle_TimeValue");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool Idle_TimeValueSpecified {
            get {
                return this.idle_TimeValueFieldSpecified;
            }
            set {
                this.idle_TimeValueFieldSpecified = value;
                this.RaisePropertyChanged("Idle_TimeValueSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=48)]
        public System.Nullable<bool> IsSpeedEnd {
            get {
                return this.isSpeedEndField;
            }
            set {
                this.isSpeedEndField = value;
                this.RaisePropertyChanged("IsSpeedEnd");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsSpeedEndSpecified {
            get {
                return this.isSpeedEndFieldSpecified;
            }
            set {
                this.isSpeedEndFieldSpecified = value;
                this.RaisePropertyChanged("IsSpeedEndSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=49)]
        public System.Nullable<int> Speed_TimeValue {
            get {
                return this.speed_TimeValueField;
            }
            set {
                this.speed_TimeValueField = value;
                this.RaisePropertyChanged("Speed_TimeValue");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool Speed_TimeValueSpecified {
            get {
                return this.speed_TimeValueFieldSpecified;
            }
            set {
                this.speed_TimeValueFieldSpecified = value;
                this.RaisePropertyChanged("Speed_TimeValueSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=50)]
        public System.Nullable<bool> IsPeriodicM2M {
            get {
                return this.isPeriodicM2MField;
            }
            set {
                this.isPeriodicM2MField = value;
                this.RaisePropertyChanged("IsPeriodicM2M");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsPeriodicM2MSpecified {
            get {
                return this.isPeriodicM2MFieldSpecified;
            }
            set {
                this.isPeriodicM2MFieldSpecified = value;
                this.RaisePropertyChanged("IsPeriodicM2MSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=51)]
        public System.Nullable<double> M2M_Distance {
            get {
                return this.m2M_DistanceField;
            }
            set {
                this.m2M_DistanceField = value;
                this.RaisePropertyChanged("M2M_Distance");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool M2M_DistanceSpecified {
            get {
                return this.m2M_DistanceFieldSpecified;
            }
            set {
                this.m2M_DistanceFieldSpecified = value;
                this.RaisePropertyChanged("M2M_DistanceSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=52)]
        public System.Nullable<int> M2M_TimeValue {
            get {
                return this.m2M_TimeValueField;
            }
            set {
                this.m2M_TimeValueField = value;
                this.RaisePropertyChanged("M2M_TimeValue");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool M2M_TimeValueSpecified {
            get {
                return this.m2M_TimeValueFieldSpecified;
            }
            set {
                this.m2M_TimeValueFieldSpecified = value;
                this.RaisePropertyChanged("M2M_TimeValueSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=53)]
        public string OtherSettings {
            get {
                return this.otherSettingsField;
            }
            set {
                this.otherSettingsField = value;
                this.RaisePropertyChanged("OtherSettings");
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=54)]
        public DeviceOdometer[] DeviceOdometers {
            get {
                return this.deviceOdometersField;
            }
            set {
                this.deviceOdometersField = value;
                this.RaisePropertyChanged("DeviceOdometers");
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=55)]
        public DeviceInitialOdometer[] DeviceInitialOdometers {
            get {
                return this.deviceInitialOdometersField;
            }
            set {
                this.deviceInitialOdometersField = value;
                this.RaisePropertyChanged("DeviceInitialOdometers");
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=56)]
        public LocationReport[] LocationReports {
            get {
                return this.locationReportsField;
            }
            set {
                this.locationReportsField = value;
                this.RaisePropertyChanged("LocationReports");
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=57)]
        public DeviceCloud[] DeviceClouds {
            get {
                return this.deviceCloudsField;
            }
            set {
                this.deviceCloudsField = value;
                this.RaisePropertyChanged("DeviceClouds");
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=58)]
        public DeviceAnalogFuelSetup[] DeviceAnalogFuelSetups {
            get {
                return this.deviceAnalogFuelSetupsField;
            }
            set {
                this.deviceAnalogFuelSetupsField = value;
                this.RaisePropertyChanged("DeviceAnalogFuelSetups");
            }
        }
    }
}

namespace Pelvotra.M1.Win.Client.MiveRio {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3062.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/Pelvotra.M1.Core")]
    public class ZonePoint : object, System.ComponentModel.INotifyPropertyChanged {
        
        private int idField;
        
        private bool idFieldSpecified;
        
        private System.Nullable<int> zoneIDField;

        private bool zoneIDFieldSpecified;

        private System.Nullable<double> latitudeField;

        private bool latitudeFieldSpecified;

        private System.Nullable<double> longitudeField;

        private bool longitudeFieldSpecified;

        private System.Nullable<int> zIndexField;

        private bool zIndexFieldSpecified;

        private System.Nullable<System.DateTime> dateTimeLastModifiedField;

        private bool dateTimeLastModifiedFieldSpecified;

        private System.Nullable<System.DateTime> dateTimeCreatedField;

        private bool dateTimeCreatedFieldSpecified;
        
        /// <remarks/>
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
        
        /// <remarks/>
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
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public System.Nullable<int> ZoneID {
            get {
                return this.zoneIDField;
            }
            set {
                this.zoneIDField = value;
                this.RaisePropertyChanged("ZoneID");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ZoneIDSpecified {
            get {
                return this.zoneIDFieldSpecified;
            }
            set {
                this.zoneIDFieldSpecified = value;
                this.RaisePropertyChanged("ZoneIDSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public System.Nullable<double> Latitude {
            get {
                return this.latitudeField;
            }
            set {
                this.latitudeField = value;
                this.RaisePropertyChanged("Latitude");
            }
        }
        
        /// <remarks/>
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
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public System.Nullable<double> Longitude {
            get {
                return this.longitudeField;
            }
            set {
                this.longitudeField = value;
                this.RaisePropertyChanged("Longitude");
            }
        }
        
        /// <remarks/>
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
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=4)]
        public System.Nullable<int> ZIndex {
            get {
                return this.zIndexField;
            }
            set {
                this.zIndexField = value;
                this.RaisePropertyChanged("ZIndex");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ZIndexSpecified {
            get {
                return this.zIndexFieldSpecified;
            }
            set {
                this.zIndexFieldSpecified = value;
                this.RaisePropertyChanged("ZIndexSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=5)]
        public System.Nullable<System.DateTime> DateTimeLastModified {
            get {
                return this.dateTimeLastModifiedField;
            }
            set {
                this.dateTimeLastModifiedField = value;
                this.RaisePropertyChanged("DateTimeLastModified");
            }
        }
        
        /// <remarks/>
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
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=6)]
        public System.Nullable<System.DateTime> DateTimeCreated {
            get {
                return this.dateTimeCreatedField;
            }
            set {
                this.dateTimeCreatedField = value;
                this.RaisePropertyChanged("DateTimeCreated");
            }
        }
        
        /// <remarks/>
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
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3062.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/Pelvotra.M1.Core")]
    public class Zone : BaseEntity {
        
        private int[] deviceIdsField;
        
        private int idField;
        
        private bool idFieldSpecified;
        
        private string zoneNameField;
        
        private string zoneDescriptionField;

        private string zoneColorField;

        private System.Nullable<double> zoneRadiusField;

        private bool zoneRadiusFieldSpecified;

        private System.Nullable<int> account_IDField;

        private bool account_IDFieldSpecified;

        private System.Nullable<System.DateTime> dateTimeLastModifiedField;

        private bool dateTimeLastModifiedFieldSpecified;

        private System.Nullable<System.DateTime> dateTimeCreatedField;

        private bool dateTimeCreatedFieldSpecified;

        private System.Nullable<bool> deletedField;

        private bool deletedFieldSpecified;

        private ZonePoint[] zonePointsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays", IsNullable=false)]
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=0)]
        public int[] DeviceIds {
            get {
                return this.deviceIdsField;
            }
            set {
                this.deviceIdsField = value;
                this.RaisePropertyChanged("DeviceIds");
            }
        }
        
        /// <remarks/>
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
        
        /// <remarks/>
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
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public string ZoneName {
            get {
                return this.zoneNameField;
            }
            set {
                this.zoneNameField = value;
                this.RaisePropertyChanged("ZoneName");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public string ZoneDescription {
            get {
                return this.zoneDescriptionField;
            }
            set {
                this.zoneDescriptionField = value;
                this.RaisePropertyChanged("ZoneDescription");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=4)]
        public string ZoneColor {
            get {
                return this.zoneColorField;
            }
            set {
                this.zoneColorField = value;
                this.RaisePropertyChanged("ZoneColor");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=5)]
        public System.Nullable<double> ZoneRadius {
            get {
                return this.zoneRadiusField;
            }
            set {
                this.zoneRadiusField = value;
                this.RaisePropertyChanged("ZoneRadius");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ZoneRadiusSpecified {
            get {
                return this.zoneRadiusFieldSpecified;
            }
            set {
                this.zoneRadiusFieldSpecified = value;
                this.RaisePropertyChanged("ZoneRadiusSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=6)]
        public System.Nullable<int> Account_ID {
            get {
                return this.account_IDField;
            }
            set {
                this.account_IDField = value;
                this.RaisePropertyChanged("Account_ID");
            }
        }
        
        /// <remarks/>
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
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=7)]
        public System.Nullable<System.DateTime> DateTimeLastModified {
            get {
                return this.dateTimeLastModifiedField;
            }
            set {
                this.dateTimeLastModifiedField = value;
                this.RaisePropertyChanged("DateTimeLastModified");
            }
        }
        
        /// <remarks/>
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
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=8)]
        public System.Nullable<System.DateTime> DateTimeCreated {
            get {
                return this.dateTimeCreatedField;
            }
            set {
                this.dateTimeCreatedField = value;
                this.RaisePropertyChanged("DateTimeCreated");
            }
        }
        
        /// <remarks/>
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
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=9)]
        public System.Nullable<bool> Deleted {
            get {
                return this.deletedField;
            }
            set {
                this.deletedField = value;
                this.RaisePropertyChanged("Deleted");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DeletedSpecified {
            get {
                return this.deletedFieldSpecified;
            }
            set {
                this.deletedFieldSpecified = value;
                this.RaisePropertyChanged("DeletedSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=10)]
        public ZonePoint[] ZonePoints {
            get {
                return this.zonePointsField;
            }
            set {
                this.zonePointsField = value;
                this.RaisePropertyChanged("ZonePoints");
            }
        }
    }
}

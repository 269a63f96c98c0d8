// Data contracts that MiveRio/Device.cs, Reference.cs and Reference.LocationReports.cs name and no file held, in the generated form beside them.
namespace Pelvotra.M1.Win.Client.MiveRio {
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(Device))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(LocationReport))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(TempSensor))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(TripReport))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(InfoReport))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(MainReport))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(Zone))]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3062.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/Pelvotra.M1.Business")]
    public partial class BaseEntity : object, System.ComponentModel.INotifyPropertyChanged {
        
        private EEntityStatus entityStatusField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public EEntityStatus EntityStatus {
            get {
                return this.entityStatusField;
            }
            set {
                this.entityStatusField = value;
                this.RaisePropertyChanged("EntityStatus");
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
    public class DeviceOdometer : object, System.ComponentModel.INotifyPropertyChanged {
        
        private int iDField;
        
        private int device_IDField;
        
        private System.Nullable<System.DateTime> dateTimeField;
        
        private System.Nullable<double> odometerValueField;
        
        private System.Nullable<double> fixOdometerValueField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public int ID {
            get {
                return this.iDField;
            }
            set {
                this.iDField = value;
                this.RaisePropertyChanged("ID");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public int Device_ID {
            get {
                return this.device_IDField;
            }
            set {
                this.device_IDField = value;
                this.RaisePropertyChanged("Device_ID");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public System.Nullable<System.DateTime> DateTime {
            get {
                return this.dateTimeField;
            }
            set {
                this.dateTimeField = value;
                this.RaisePropertyChanged("DateTime");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public System.Nullable<double> OdometerValue {
            get {
                return this.odometerValueField;
            }
            set {
                this.odometerValueField = value;
                this.RaisePropertyChanged("OdometerValue");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=4)]
        public System.Nullable<double> FixOdometerValue {
            get {
                return this.fixOdometerValueField;
            }
            set {
                this.fixOdometerValueField = value;
                this.RaisePropertyChanged("FixOdometerValue");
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
    public class DeviceInitialOdometer : object, System.ComponentModel.INotifyPropertyChanged {
        
        private int iDField;
        
        private int device_IDField;
        
        private System.Nullable<System.DateTime> dateTimeField;
        
        private System.Nullable<double> odometerValueField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public int ID {
            get {
                return this.iDField;
            }
            set {
                this.iDField = value;
                this.RaisePropertyChanged("ID");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public int Device_ID {
            get {
                return this.device_IDField;
            }
            set {
                this.device_IDField = value;
                this.RaisePropertyChanged("Device_ID");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public System.Nullable<System.DateTime> DateTime {
            get {
                return this.dateTimeField;
            }
            set {
                this.dateTimeField = value;
                this.RaisePropertyChanged("DateTime");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public System.Nullable<double> OdometerValue {
            get {
                return this.odometerValueField;
            }
            set {
                this.odometerValueField = value;
                this.RaisePropertyChanged("OdometerValue");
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

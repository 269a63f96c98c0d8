using System.ComponentModel;

namespace Pelvotra.M1.Win.Client.MiveRio {
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/Pelvotra.M1.Core")]
    public class DeviceAnalogFuelSetup : object, System.ComponentModel.INotifyPropertyChanged {
        
        private int idField;
        
        private bool idFieldSpecified;
        
        private int device_IDField;
        
        private bool device_IDFieldSpecified;
        
        private System.DateTime dateTimeCreatedField;
        
        private bool dateTimeCreatedFieldSpecified;
        
        private System.DateTime dateTimeModifiedField;
        
        private bool dateTimeModifiedFieldSpecified;
        
        private string analogRangeField;
        
        private string minVoltageField;
        
        private string maxVoltageField;
        
        private string maxFuelRangeField;
        
        private string minFuelRangeField;
        
        private string fuelUnitField;
        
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
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public System.DateTime DateTimeCreated {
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
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public System.DateTime DateTimeModified {
            get {
                return this.dateTimeModifiedField;
            }
            set {
                this.dateTimeModifiedField = value;
                this.RaisePropertyChanged("DateTimeModified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DateTimeModifiedSpecified {
            get {
                return this.dateTimeModifiedFieldSpecified;
            }
            set {
                this.dateTimeModifiedFieldSpecified = value;
                this.RaisePropertyChanged("DateTimeModifiedSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=4)]
        public string AnalogRange {
            get {
                return this.analogRangeField;
            }
            set {
                this.analogRangeField = value;
                this.RaisePropertyChanged("AnalogRange");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=5)]
        public string MinVoltage {
            get {
                return this.minVoltageField;
            }
            set {
                this.minVoltageField = value;
                this.RaisePropertyChanged("MinVoltage");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=6)]
        public string MaxVoltage {
            get {
                return this.maxVoltageField;
            }
            set {
                this.maxVoltageField = value;
                this.RaisePropertyChanged("MaxVoltage");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=7)]
        public string MaxFuelRange {
            get {
                return this.maxFuelRangeField;
            }
            set {
                this.maxFuelRangeField = value;
                this.RaisePropertyChanged("MaxFuelRange");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=8)]
        public string MinFuelRange {
            get {
                return this.minFuelRangeField;
            }
            set {
                this.minFuelRangeField = value;
                this.RaisePropertyChanged("MinFuelRange");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=9)]
        public string FuelUnit {
            get {
                return this.fuelUnitField;
            }
            set {
                this.fuelUnitField = value;
                this.RaisePropertyChanged("FuelUnit");
            }
        }

        /// <remarks/>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        /// <remarks/>
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

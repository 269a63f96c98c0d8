using System.ComponentModel;

namespace Pelvotra.M1.Win.Client.MiveRio
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/Pelvotra.M1.Communication")]
    public class Modem : object, System.ComponentModel.INotifyPropertyChanged
    {
        
        private System.Nullable<bool> activeField;
        
        private bool activeFieldSpecified;
        
        private System.Nullable<int> baudRateField;
        
        private bool baudRateFieldSpecified;
        
        private string currentMobileNoField;
        
        private string currentNetworkField;
        
        private System.Nullable<int> databitsField;
        
        private bool databitsFieldSpecified;
        
        private System.Nullable<int> flowControlField;
        
        private bool flowControlFieldSpecified;
        
        private string iMEIField;
        
        private string iMSIField;
        
        private InboundSMS[] inboundSMSField;
        
        private string manufacturerField;
        
        private System.Nullable<int> messageMemoryField;
        
        private bool messageMemoryFieldSpecified;
        
        private string modelField;
        
        private OutboundSMS[] outboundSMSField;
        
        private System.Nullable<int> parityField;
        
        private bool parityFieldSpecified;
        
        private string portField;
        
        private System.Nullable<int> stopBitsField;
        
        private bool stopBitsFieldSpecified;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public System.Nullable<bool> Active
        {
            get
            {
                return this.activeField;
            }
            set
            {
                this.activeField = value;
                this.RaisePropertyChanged("Active");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ActiveSpecified
        {
            get
            {
                return this.activeFieldSpecified;
            }
            set
            {
                this.activeFieldSpecified = value;
                this.RaisePropertyChanged("ActiveSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public System.Nullable<int> BaudRate
        {
            get
            {
                return this.baudRateField;
            }
            set
            {
                this.baudRateField = value;
                this.RaisePropertyChanged("BaudRate");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BaudRateSpecified
        {
            get
            {
                return this.baudRateFieldSpecified;
            }
            set
            {
                this.baudRateFieldSpecified = value;
                this.RaisePropertyChanged("BaudRateSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public string CurrentMobileNo
        {
            get
            {
                return this.currentMobileNoField;
            }
            set
            {
                this.currentMobileNoField = value;
                this.RaisePropertyChanged("CurrentMobileNo");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public string CurrentNetwork
        {
            get
            {
                return this.currentNetworkField;
            }
            set
            {
                this.currentNetworkField = value;
                this.RaisePropertyChanged("CurrentNetwork");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=4)]
        public System.Nullable<int> Databits
        {
            get
            {
                return this.databitsField;
            }
            set
            {
                this.databitsField = value;
                this.RaisePropertyChanged("Databits");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DatabitsSpecified
        {
            get
            {
                return this.databitsFieldSpecified;
            }
            set
            {
                this.databitsFieldSpecified = value;
                this.RaisePropertyChanged("DatabitsSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=5)]
        public System.Nullable<int> FlowControl
        {
            get
            {
                return this.flowControlField;
            }
            set
            {
                this.flowControlField = value;
                this.RaisePropertyChanged("FlowControl");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FlowControlSpecified
        {
            get
            {
                return this.flowControlFieldSpecified;
            }
            set
            {
                this.flowControlFieldSpecified = value;
                this.RaisePropertyChanged("FlowControlSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=6)]
        public string IMEI
        {
            get
            {
                return this.iMEIField;
            }
            set
            {
                this.iMEIField = value;
                this.RaisePropertyChanged("IMEI");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=7)]
        public string IMSI
        {
            get
            {
                return this.iMSIField;
            }
            set
            {
                this.iMSIField = value;
                this.RaisePropertyChanged("IMSI");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=8)]
        public InboundSMS[] InboundSMS
        {
            get
            {
                return this.inboundSMSField;
            }
            set
            {
                this.inboundSMSField = value;
                this.RaisePropertyChanged("InboundSMS");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=9)]
        public string Manufacturer
        {
            get
            {
                return this.manufacturerField;
            }
            set
            {
                this.manufacturerField = value;
                this.RaisePropertyChanged("Manufacturer");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=10)]
        public System.Nullable<int> MessageMemory
        {
            get
            {
                return this.messageMemoryField;
            }
            set
            {
                this.messageMemoryField = value;
                this.RaisePropertyChanged("MessageMemory");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MessageMemorySpecified
        {
            get
            {
                return this.messageMemoryFieldSpecified;
            }
            set
            {
                this.messageMemoryFieldSpecified = value;
                this.RaisePropertyChanged("MessageMemorySpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=11)]
        public string Model
        {
            get
            {
                return this.modelField;
            }
            set
            {
                this.modelField = value;
                this.RaisePropertyChanged("Model");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=12)]
        public OutboundSMS[] OutboundSMS
        {
            get
            {
                return this.outboundSMSField;
            }
            set
            {
                this.outboundSMSField = value;
                this.RaisePropertyChanged("OutboundSMS");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=13)]
        public System.Nullable<int> Parity
        {
            get
            {
                return this.parityField;
            }
            set
            {
                this.parityField = value;
                this.RaisePropertyChanged("Parity");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ParitySpecified
        {
            get
            {
                return this.parityFieldSpecified;
            }
            set
            {
                this.parityFieldSpecified = value;
                this.RaisePropertyChanged("ParitySpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=14)]
        public string Port
        {
            get
            {
                return this.portField;
            }
            set
            {
                this.portField = value;
                this.RaisePropertyChanged("Port");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=15)]
        public System.Nullable<int> StopBits
        {
            get
            {
                return this.stopBitsField;
            }
            set
            {
                this.stopBitsField = value;
                this.RaisePropertyChanged("StopBits");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool StopBitsSpecified
        {
            get
            {
                return this.stopBitsFieldSpecified;
            }
            set
            {
                this.stopBitsFieldSpecified = value;
                this.RaisePropertyChanged("StopBitsSpecified");
            }
        }

        /// <remarks/>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        /// <remarks/>
        protected void RaisePropertyChanged(string propertyName)
        {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null))
            {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

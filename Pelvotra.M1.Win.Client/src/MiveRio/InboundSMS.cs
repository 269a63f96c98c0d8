using System.ComponentModel;

namespace Pelvotra.M1.Win.Client.MiveRio
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/Pelvotra.M1.Communication")]
    public class InboundSMS : object, System.ComponentModel.INotifyPropertyChanged
    {
        
        private System.Nullable<System.DateTime> dateTimeReceivedField;
        
        private bool dateTimeReceivedFieldSpecified;
        
        private System.Nullable<int> messageNumberField;
        
        private bool messageNumberFieldSpecified;
        
        private string messageTextField;
        
        private Modem modemField;
        
        private int msg_IDField;
        
        private bool msg_IDFieldSpecified;
        
        private string receipientField;
        
        private System.Nullable<int> referenceNumberField;
        
        private bool referenceNumberFieldSpecified;
        
        private string senderField;
        
        private System.Nullable<int> sequenceNumberField;
        
        private bool sequenceNumberFieldSpecified;
        
        private System.Nullable<System.DateTime> timeStampField;
        
        private bool timeStampFieldSpecified;
        
        private string timeStampRFCField;
        
        private System.Nullable<int> timeZoneField;
        
        private bool timeZoneFieldSpecified;
        
        private System.Nullable<int> totalPartsField;
        
        private bool totalPartsFieldSpecified;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public System.Nullable<System.DateTime> DateTimeReceived
        {
            get
            {
                return this.dateTimeReceivedField;
            }
            set
            {
                this.dateTimeReceivedField = value;
                this.RaisePropertyChanged("DateTimeReceived");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DateTimeReceivedSpecified
        {
            get
            {
                return this.dateTimeReceivedFieldSpecified;
            }
            set
            {
                this.dateTimeReceivedFieldSpecified = value;
                this.RaisePropertyChanged("DateTimeReceivedSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public System.Nullable<int> MessageNumber
        {
            get
            {
                return this.messageNumberField;
            }
            set
            {
                this.messageNumberField = value;
                this.RaisePropertyChanged("MessageNumber");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MessageNumberSpecified
        {
            get
            {
                return this.messageNumberFieldSpecified;
            }
            set
            {
                this.messageNumberFieldSpecified = value;
                this.RaisePropertyChanged("MessageNumberSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public string MessageText
        {
            get
            {
                return this.messageTextField;
            }
            set
            {
                this.messageTextField = value;
                this.RaisePropertyChanged("MessageText");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public Modem Modem
        {
            get
            {
                return this.modemField;
            }
            set
            {
                this.modemField = value;
                this.RaisePropertyChanged("Modem");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public int Msg_ID
        {
            get
            {
                return this.msg_IDField;
            }
            set
            {
                this.msg_IDField = value;
                this.RaisePropertyChanged("Msg_ID");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool Msg_IDSpecified
        {
            get
            {
                return this.msg_IDFieldSpecified;
            }
            set
            {
                this.msg_IDFieldSpecified = value;
                this.RaisePropertyChanged("Msg_IDSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=5)]
        public string Receipient
        {
            get
            {
                return this.receipientField;
            }
            set
            {
                this.receipientField = value;
                this.RaisePropertyChanged("Receipient");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=6)]
        public System.Nullable<int> ReferenceNumber
        {
            get
            {
                return this.referenceNumberField;
            }
            set
            {
                this.referenceNumberField = value;
                this.RaisePropertyChanged("ReferenceNumber");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ReferenceNumberSpecified
        {
            get
            {
                return this.referenceNumberFieldSpecified;
            }
            set
            {
                this.referenceNumberFieldSpecified = value;
                this.RaisePropertyChanged("ReferenceNumberSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=7)]
        public string Sender
        {
            get
            {
                return this.senderField;
            }
            set
            {
                this.senderField = value;
                this.RaisePropertyChanged("Sender");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=8)]
        public System.Nullable<int> SequenceNumber
        {
            get
            {
                return this.sequenceNumberField;
            }
            set
            {
                this.sequenceNumberField = value;
                this.RaisePropertyChanged("SequenceNumber");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SequenceNumberSpecified
        {
            get
            {
                return this.sequenceNumberFieldSpecified;
            }
            set
            {
                this.sequenceNumberFieldSpecified = value;
                this.RaisePropertyChanged("SequenceNumberSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=9)]
        public System.Nullable<System.DateTime> TimeStamp
        {
            get
            {
                return this.timeStampField;
            }
            set
            {
                this.timeStampField = value;
                this.RaisePropertyChanged("TimeStamp");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TimeStampSpecified
        {
            get
            {
                return this.timeStampFieldSpecified;
            }
            set
            {
                this.timeStampFieldSpecified = value;
                this.RaisePropertyChanged("TimeStampSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=10)]
        public string TimeStampRFC
        {
            get
            {
                return this.timeStampRFCField;
            }
            set
            {
                this.timeStampRFCField = value;
                this.RaisePropertyChanged("TimeStampRFC");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=11)]
        public System.Nullable<int> TimeZone
        {
            get
            {
                return this.timeZoneField;
            }
            set
            {
                this.timeZoneField = value;
                this.RaisePropertyChanged("TimeZone");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TimeZoneSpecified
        {
            get
            {
                return this.timeZoneFieldSpecified;
            }
            set
            {
                this.timeZoneFieldSpecified = value;
                this.RaisePropertyChanged("TimeZoneSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=12)]
        public System.Nullable<int> TotalParts
        {
            get
            {
                return this.totalPartsField;
            }
            set
            {
                this.totalPartsField = value;
                this.RaisePropertyChanged("TotalParts");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TotalPartsSpecified
        {
            get
            {
                return this.totalPartsFieldSpecified;
            }
            set
            {
                this.totalPartsFieldSpecified = value;
                this.RaisePropertyChanged("TotalPartsSpecified");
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

namespace Pelvotra.M1.Win.Client.MiveRio {
    using System.Data;
    using System;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class CustomLandmarkClient : System.ServiceModel.ClientBase<Pelvotra.M1.Win.Client.MiveRio.ICustomLandmark>, Pelvotra.M1.Win.Client.MiveRio.ICustomLandmark {
        
        public CustomLandmarkClient() {
        }
        
        public CustomLandmarkClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public CustomLandmarkClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public CustomLandmarkClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public CustomLandmarkClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public Pelvotra.M1.Core.CustomLandmark AddLandmark(Pelvotra.M1.Core.CustomLandmark ld) {
            return base.Channel.AddLandmark(ld);
        }
        
        public Pelvotra.M1.Core.CustomLandmark UpdateLandmark(Pelvotra.M1.Core.CustomLandmark ld) {
            return base.Channel.UpdateLandmark(ld);
        }
        
        public void DeleteLandmark(Pelvotra.M1.Core.CustomLandmark ld) {
            base.Channel.DeleteLandmark(ld);
        }
        
        public Pelvotra.M1.Core.CustomLandmark[] GetCustomLandmarks() {
            return base.Channel.GetCustomLandmarks();
        }
        
        public int[] GetAccessibleLDs(int[] nDeviceID) {
            return base.Channel.GetAccessibleLDs(nDeviceID);
        }
        
        public int[] GetAccessibleLDsPaged(int[] nDeviceID, int nStartRow, int nNumberOfRecords) {
            return base.Channel.GetAccessibleLDsPaged(nDeviceID, nStartRow, nNumberOfRecords);
        }
        
        public int[] GetDevicesFromLD(int nLD) {
            return base.Channel.GetDevicesFromLD(nLD);
        }
        
        public void AddDevicesToLD(int[] nDeviceIds, int LDID) {
            base.Channel.AddDevicesToLD(nDeviceIds, LDID);
        }
        
        public void RemoveDevicesToLD(int[] nDeviceIds, int LDID) {
            base.Channel.RemoveDevicesToLD(nDeviceIds, LDID);
        }
        
        public void AddLDDevice(int nDeviceID, int nLDId) {
            base.Channel.AddLDDevice(nDeviceID, nLDId);
        }
        
        public void RemoveLDDevice(int nDeviceID, int nLDId) {
            base.Channel.RemoveLDDevice(nDeviceID, nLDId);
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class ServerComponentServiceClient : System.ServiceModel.ClientBase<Pelvotra.M1.Win.Client.MiveRio.IServerComponentService>, Pelvotra.M1.Win.Client.MiveRio.IServerComponentService {
        
        public ServerComponentServiceClient() {
        }
        
        public ServerComponentServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public ServerComponentServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ServerComponentServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ServerComponentServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public Pelvotra.M1.Core.ServerComponent[] GetServerComponentStatus() {
            return base.Channel.GetServerComponentStatus();
        }
        
        public void UpdateServerComponentStatus(Pelvotra.M1.Core.ServerComponent svc) {
            base.Channel.UpdateServerComponentStatus(svc);
        }
        
        public string GetServerTimeZoneInfo() {
            return base.Channel.GetServerTimeZoneInfo();
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class APNServiceClient : System.ServiceModel.ClientBase<Pelvotra.M1.Win.Client.MiveRio.IAPNService>, Pelvotra.M1.Win.Client.MiveRio.IAPNService {
        
        public APNServiceClient() {
        }
        
        public APNServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public APNServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public APNServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public APNServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public Pelvotra.M1.Core.AccessPointName[] GetAPNs() {
            return base.Channel.GetAPNs();
        }
        
        public Pelvotra.M1.Core.AccessPointName AddNewAPN(string APNName, string Username, string Password, string IMSI, string ProfileName) {
            return base.Channel.AddNewAPN(APNName, Username, Password, IMSI, ProfileName);
        }
        
        public void UpdateAPN(Pelvotra.M1.Core.AccessPointName apn) {
            base.Channel.UpdateAPN(apn);
        }
        
        public void DeleteAPN(Pelvotra.M1.Core.AccessPointName apn) {
            base.Channel.DeleteAPN(apn);
        }
        
        public void AssignAPNToDevice(Pelvotra.M1.Core.AccessPointName apn, Pelvotra.M1.Core.Device dev) {
            base.Channel.AssignAPNToDevice(apn, dev);
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="InsertInboundSMS", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class InsertInboundSMSRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public Pelvotra.M1.Win.Client.MiveRio.InboundSMS sms;
        
        public InsertInboundSMSRequest() {
        }
        
        public InsertInboundSMSRequest(Pelvotra.M1.Win.Client.MiveRio.InboundSMS sms) {
            this.sms = sms;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="InsertInboundSMSResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class InsertInboundSMSResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public Pelvotra.M1.Win.Client.MiveRio.InboundSMS InsertInboundSMSResult;
        
        public InsertInboundSMSResponse() {
        }
        
        public InsertInboundSMSResponse(Pelvotra.M1.Win.Client.MiveRio.InboundSMS InsertInboundSMSResult) {
            this.InsertInboundSMSResult = InsertInboundSMSResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="InsertOutboundSMS", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class InsertOutboundSMSRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string sSMS;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string sModemIMEI;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=2)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string sDestination;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=3)]
        public int nUserID;
        
        public InsertOutboundSMSRequest() {
        }
        
        public InsertOutboundSMSRequest(string sSMS, string sModemIMEI, string sDestination, int nUserID) {
            this.sSMS = sSMS;
            this.sModemIMEI = sModemIMEI;
            this.sDestination = sDestination;
            this.nUserID = nUserID;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="InsertOutboundSMSResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class InsertOutboundSMSResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public int InsertOutboundSMSResult;
        
        public InsertOutboundSMSResponse() {
        }
        
        public InsertOutboundSMSResponse(int InsertOutboundSMSResult) {
            this.InsertOutboundSMSResult = InsertOutboundSMSResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetOutBoundSMS", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetOutBoundSMSRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public System.DateTime dtStart;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public System.DateTime dtEnd;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=2)]
        public int nStartRow;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=3)]
        public int nNumberOfRecords;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=4)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string sNumber;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=5)]
        public int nUserID;
        
        public GetOutBoundSMSRequest() {
        }
        
        public GetOutBoundSMSRequest(System.DateTime dtStart, System.DateTime dtEnd, int nStartRow, int nNumberOfRecords, string sNumber, int nUserID) {
            this.dtStart = dtStart;
            this.dtEnd = dtEnd;
            this.nStartRow = nStartRow;
            this.nNumberOfRecords = nNumberOfRecords;
            this.sNumber = sNumber;
            this.nUserID = nUserID;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetOutBoundSMSResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetOutBoundSMSResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Data.DataTable GetOutBoundSMSResult;
        
        public GetOutBoundSMSResponse() {
        }
        
        public GetOutBoundSMSResponse(System.Data.DataTable GetOutBoundSMSResult) {
            this.GetOutBoundSMSResult = GetOutBoundSMSResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetOutBoundSMSCount", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetOutBoundSMSCountRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public System.DateTime dtStart;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public System.DateTime dtEnd;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=2)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string sNumber;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=3)]
        public int nUserID;
        
        public GetOutBoundSMSCountRequest() {
        }
        
        public GetOutBoundSMSCountRequest(System.DateTime dtStart, System.DateTime dtEnd, string sNumber, int nUserID) {
            this.dtStart = dtStart;
            this.dtEnd = dtEnd;
            this.sNumber = sNumber;
            this.nUserID = nUserID;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetOutBoundSMSCountResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetOutBoundSMSCountResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public int GetOutBoundSMSCountResult;
        
        public GetOutBoundSMSCountResponse() {
        }
        
        public GetOutBoundSMSCountResponse(int GetOutBoundSMSCountResult) {
            this.GetOutBoundSMSCountResult = GetOutBoundSMSCountResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class MsgServiceClient : System.ServiceModel.ClientBase<Pelvotra.M1.Win.Client.MiveRio.IMsgService>, Pelvotra.M1.Win.Client.MiveRio.IMsgService {
        
        public MsgServiceClient() {
        }
        
        public MsgServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public MsgServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public MsgServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public MsgServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Pelvotra.M1.Win.Client.MiveRio.InsertInboundSMSResponse Pelvotra.M1.Win.Client.MiveRio.IMsgService.InsertInboundSMS(Pelvotra.M1.Win.Client.MiveRio.InsertInboundSMSRequest request) {
            return base.Channel.InsertInboundSMS(request);
        }
        
        public Pelvotra.M1.Win.Client.MiveRio.InboundSMS InsertInboundSMS(Pelvotra.M1.Win.Client.MiveRio.InboundSMS sms) {
            Pelvotra.M1.Win.Client.MiveRio.InsertInboundSMSRequest inValue = new Pelvotra.M1.Win.Client.MiveRio.InsertInboundSMSRequest();
            inValue.sms = sms;
            Pelvotra.M1.Win.Client.MiveRio.InsertInboundSMSResponse retVal = ((Pelvotra.M1.Win.Client.MiveRio.IMsgService)(this)).InsertInboundSMS(inValue);
            return retVal.InsertInboundSMSResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Pelvotra.M1.Win.Client.MiveRio.InsertOutboundSMSResponse Pelvotra.M1.Win.Client.MiveRio.IMsgService.InsertOutboundSMS(Pelvotra.M1.Win.Client.MiveRio.InsertOutboundSMSRequest request) {
            return base.Channel.InsertOutboundSMS(request);
        }
        
        public int InsertOutboundSMS(string sSMS, string sModemIMEI, string sDestination, int nUserID) {
            Pelvotra.M1.Win.Client.MiveRio.InsertOutboundSMSRequest inValue = new Pelvotra.M1.Win.Client.MiveRio.InsertOutboundSMSRequest();
            inValue.sSMS = sSMS;
            inValue.sModemIMEI = sModemIMEI;
            inValue.sDestination = sDestination;
            inValue.nUserID = nUserID;
            Pelvotra.M1.Win.Client.MiveRio.InsertOutboundSMSResponse retVal = ((Pelvotra.M1.Win.Client.MiveRio.IMsgService)(this)).InsertOutboundSMS(inValue);
            return retVal.InsertOutboundSMSResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Pelvotra.M1.Win.Client.MiveRio.GetOutBoundSMSResponse Pelvotra.M1.Win.Client.MiveRio.IMsgService.GetOutBoundSMS(Pelvotra.M1.Win.Client.MiveRio.GetOutBoundSMSRequest request) {
            return base.Channel.GetOutBoundSMS(request);
        }
        
        public System.Data.DataTable GetOutBoundSMS(System.DateTime dtStart, System.DateTime dtEnd, int nStartRow, int nNumberOfRecords, string sNumber, int nUserID) {
            Pelvotra.M1.Win.Client.MiveRio.GetOutBoundSMSRequest inValue = new Pelvotra.M1.Win.Client.MiveRio.GetOutBoundSMSRequest();
            inValue.dtStart = dtStart;
            inValue.dtEnd = dtEnd;
            inValue.nStartRow = nStartRow;
            inValue.nNumberOfRecords = nNumberOfRecords;
            inValue.sNumber = sNumber;
            inValue.nUserID = nUserID;
            Pelvotra.M1.Win.Client.MiveRio.GetOutBoundSMSResponse retVal = ((Pelvotra.M1.Win.Client.MiveRio.IMsgService)(this)).GetOutBoundSMS(inValue);
            return retVal.GetOutBoundSMSResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Pelvotra.M1.Win.Client.MiveRio.GetOutBoundSMSCountResponse Pelvotra.M1.Win.Client.MiveRio.IMsgService.GetOutBoundSMSCount(Pelvotra.M1.Win.Client.MiveRio.GetOutBoundSMSCountRequest request) {
            return base.Channel.GetOutBoundSMSCount(request);
        }
        
        public int GetOutBoundSMSCount(System.DateTime dtStart, System.DateTime dtEnd, string sNumber, int nUserID) {
            Pelvotra.M1.Win.Client.MiveRio.GetOutBoundSMSCountRequest inValue = new Pelvotra.M1.Win.Client.MiveRio.GetOutBoundSMSCountRequest();
            inValue.dtStart = dtStart;
            inValue.dtEnd = dtEnd;
            inValue.sNumber = sNumber;
            inValue.nUserID = nUserID;
            Pelvotra.M1.Win.Client.MiveRio.GetOutBoundSMSCountResponse retVal = ((Pelvotra.M1.Win.Client.MiveRio.IMsgService)(this)).GetOutBoundSMSCount(inValue);
            return retVal.GetOutBoundSMSCountResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class DeviceAnalogFuelSetupClient : System.ServiceModel.ClientBase<Pelvotra.M1.Win.Client.MiveRio.IDeviceAnalogFuelSetup>, Pelvotra.M1.Win.Client.MiveRio.IDeviceAnalogFuelSetup {
        
        public DeviceAnalogFuelSetupClient() {
        }
        
        public DeviceAnalogFuelSetupClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public DeviceAnalogFuelSetupClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public DeviceAnalogFuelSetupClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public DeviceAnalogFuelSetupClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public Pelvotra.M1.Core.DeviceAnalogFuelSetup UpdateDeviceAnalogFuelSetup(Pelvotra.M1.Core.DeviceAnalogFuelSetup deviceAnalogFuelSetup) {
            return base.Channel.UpdateDeviceAnalogFuelSetup(deviceAnalogFuelSetup);
        }
        
        public Pelvotra.M1.Core.DeviceAnalogFuelSetup GetDeviceAnalogFuelSetup(int devid) {
            return base.Channel.GetDeviceAnalogFuelSetup(devid);
        }
    }
}

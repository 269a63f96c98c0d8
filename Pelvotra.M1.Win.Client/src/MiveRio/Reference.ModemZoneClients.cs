namespace Pelvotra.M1.Win.Client.MiveRio {
    using System.ServiceModel;
    using System.Data;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAllModemAssignedDevices", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetAllModemAssignedDevicesRequest {
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string sIMEI;
        
        public GetAllModemAssignedDevicesRequest() {
        }
        
        public GetAllModemAssignedDevicesRequest(string sIMEI) {
            this.sIMEI = sIMEI;
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetDeviceCountModem", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetDeviceCountModemRequest {
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string sIMEI;
        
        public GetDeviceCountModemRequest() {
        }
        
        public GetDeviceCountModemRequest(string sIMEI) {
            this.sIMEI = sIMEI;
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetDeviceCountModemResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetDeviceCountModemResponse {
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public int GetDeviceCountModemResult;
        
        public GetDeviceCountModemResponse() {
        }
        
        public GetDeviceCountModemResponse(int GetDeviceCountModemResult) {
            this.GetDeviceCountModemResult = GetDeviceCountModemResult;
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetModemInboundMessagePerMinute", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetModemInboundMessagePerMinuteRequest {
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string sIMEI;
        
        public GetModemInboundMessagePerMinuteRequest() {
        }
        
        public GetModemInboundMessagePerMinuteRequest(string sIMEI) {
            this.sIMEI = sIMEI;
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetRecommendedModemAvailableResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetRecommendedModemAvailableResponse {
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string GetRecommendedModemAvailableResult;
        
        public GetRecommendedModemAvailableResponse() {
        }
        
        public GetRecommendedModemAvailableResponse(string GetRecommendedModemAvailableResult) {
            this.GetRecommendedModemAvailableResult = GetRecommendedModemAvailableResult;
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetModems", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetModemsRequest {
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public int nUserID;
        
        public GetModemsRequest() {
        }
        
        public GetModemsRequest(int nUserID) {
            this.nUserID = nUserID;
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetModemsResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetModemsResponse {
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Data.DataTable GetModemsResult;
        
        public GetModemsResponse() {
        }
        
        public GetModemsResponse(System.Data.DataTable GetModemsResult) {
            this.GetModemsResult = GetModemsResult;
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAllModemsResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetAllModemsResponse {
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Data.DataTable GetAllModemsResult;
        
        public GetAllModemsResponse() {
        }
        
        public GetAllModemsResponse(System.Data.DataTable GetAllModemsResult) {
            this.GetAllModemsResult = GetAllModemsResult;
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="AddNewModem", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class AddNewModemRequest {
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string ComPort;
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public int BaudRate;
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=2)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string sMobileNumber;
        
        public AddNewModemRequest() {
        }
        
        public AddNewModemRequest(string ComPort, int BaudRate, string sMobileNumber) {
            this.ComPort = ComPort;
            this.BaudRate = BaudRate;
            this.sMobileNumber = sMobileNumber;
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="RemoveModem", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class RemoveModemRequest {
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string sIMEI;
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string sNewModemIMEI;
        
        public RemoveModemRequest() {
        }
        
        public RemoveModemRequest(string sIMEI, string sNewModemIMEI) {
            this.sIMEI = sIMEI;
            this.sNewModemIMEI = sNewModemIMEI;
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="AddModemDeviceAssignment", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class AddModemDeviceAssignmentRequest {
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public int nDeviceID;
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string sModemIMEI;
        
        public AddModemDeviceAssignmentRequest() {
        }
        
        public AddModemDeviceAssignmentRequest(int nDeviceID, string sModemIMEI) {
            this.nDeviceID = nDeviceID;
            this.sModemIMEI = sModemIMEI;
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="AddModemDeviceAssignmentResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class AddModemDeviceAssignmentResponse {
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public Pelvotra.M1.Win.Client.MiveRio.RL_Modem_Device AddModemDeviceAssignmentResult;
        
        public AddModemDeviceAssignmentResponse() {
        }
        
        public AddModemDeviceAssignmentResponse(Pelvotra.M1.Win.Client.MiveRio.RL_Modem_Device AddModemDeviceAssignmentResult) {
            this.AddModemDeviceAssignmentResult = AddModemDeviceAssignmentResult;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class RL_Modem_Device_ServiceClient : System.ServiceModel.ClientBase<Pelvotra.M1.Win.Client.MiveRio.IRL_Modem_Device_Service>, Pelvotra.M1.Win.Client.MiveRio.IRL_Modem_Device_Service {
        
        public RL_Modem_Device_ServiceClient() {
        }
        
        public RL_Modem_Device_ServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public RL_Modem_Device_ServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public RL_Modem_Device_ServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public RL_Modem_Device_ServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Pelvotra.M1.Win.Client.MiveRio.GetCurrentModemAssignmentResponse Pelvotra.M1.Win.Client.MiveRio.IRL_Modem_Device_Service.GetCurrentModemAssignment(Pelvotra.M1.Win.Client.MiveRio.GetCurrentModemAssignmentRequest request) {
            return base.Channel.GetCurrentModemAssignment(request);
        }
        
        public string GetCurrentModemAssignment(int nDeviceID, int nUserID) {
            Pelvotra.M1.Win.Client.MiveRio.GetCurrentModemAssignmentRequest inValue = new Pelvotra.M1.Win.Client.MiveRio.GetCurrentModemAssignmentRequest();
            inValue.nDeviceID = nDeviceID;
            inValue.nUserID = nUserID;
            Pelvotra.M1.Win.Client.MiveRio.GetCurrentModemAssignmentResponse retVal = ((Pelvotra.M1.Win.Client.MiveRio.IRL_Modem_Device_Service)(this)).GetCurrentModemAssignment(inValue);
            return retVal.GetCurrentModemAssignmentResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Pelvotra.M1.Win.Client.MiveRio.GetRlModemDeviceByDeviceIdsResponse Pelvotra.M1.Win.Client.MiveRio.IRL_Modem_Device_Service.GetRlModemDeviceByDeviceIds(Pelvotra.M1.Win.Client.MiveRio.GetRlModemDeviceByDeviceIdsRequest request) {
            return base.Channel.GetRlModemDeviceByDeviceIds(request);
        }
        
        public Pelvotra.M1.Win.Client.MiveRio.RL_Modem_Device[] GetRlModemDeviceByDeviceIds(int[] deviceIds, int nUserID) {
            Pelvotra.M1.Win.Client.MiveRio.GetRlModemDeviceByDeviceIdsRequest inValue = new Pelvotra.M1.Win.Client.MiveRio.GetRlModemDeviceByDeviceIdsRequest();
            inValue.deviceIds = deviceIds;
            inValue.nUserID = nUserID;
            Pelvotra.M1.Win.Client.MiveRio.GetRlModemDeviceByDeviceIdsResponse retVal = ((Pelvotra.M1.Win.Client.MiveRio.IRL_Modem_Device_Service)(this)).GetRlModemDeviceByDeviceIds(inValue);
            return retVal.GetRlModemDeviceByDeviceIdsResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Pelvotra.M1.Win.Client.MiveRio.GetAllModemAssignedDevicesResponse Pelvotra.M1.Win.Client.MiveRio.IRL_Modem_Device_Service.GetAllModemAssignedDevices(Pelvotra.M1.Win.Client.MiveRio.GetAllModemAssignedDevicesRequest request) {
            return base.Channel.GetAllModemAssignedDevices(request);
        }
        
        public Pelvotra.M1.Win.Client.MiveRio.Device[] GetAllModemAssignedDevices(string sIMEI) {
            Pelvotra.M1.Win.Client.MiveRio.GetAllModemAssignedDevicesRequest inValue = new Pelvotra.M1.Win.Client.MiveRio.GetAllModemAssignedDevicesRequest();
            inValue.sIMEI = sIMEI;
            Pelvotra.M1.Win.Client.MiveRio.GetAllModemAssignedDevicesResponse retVal = ((Pelvotra.M1.Win.Client.MiveRio.IRL_Modem_Device_Service)(this)).GetAllModemAssignedDevices(inValue);
            return retVal.GetAllModemAssignedDevicesResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Pelvotra.M1.Win.Client.MiveRio.GetDeviceCountModemResponse Pelvotra.M1.Win.Client.MiveRio.IRL_Modem_Device_Service.GetDeviceCountModem(Pelvotra.M1.Win.Client.MiveRio.GetDeviceCountModemRequest request) {
            return base.Channel.GetDeviceCountModem(request);
        }
        
        public int GetDeviceCountModem(string sIMEI) {
            Pelvotra.M1.Win.Client.MiveRio.GetDeviceCountModemRequest inValue = new Pelvotra.M1.Win.Client.MiveRio.GetDeviceCountModemRequest();
            inValue.sIMEI = sIMEI;
            Pelvotra.M1.Win.Client.MiveRio.GetDeviceCountModemResponse retVal = ((Pelvotra.M1.Win.Client.MiveRio.IRL_Modem_Device_Service)(this)).GetDeviceCountModem(inValue);
            return retVal.GetDeviceCountModemResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Pelvotra.M1.Win.Client.MiveRio.GetModemInboundMessagePerMinuteResponse Pelvotra.M1.Win.Client.MiveRio.IRL_Modem_Device_Service.GetModemInboundMessagePerMinute(Pelvotra.M1.Win.Client.MiveRio.GetModemInboundMessagePerMinuteRequest request) {
            return base.Channel.GetModemInboundMessagePerMinute(request);
        }
        
        public int GetModemInboundMessagePerMinute(string sIMEI) {
            Pelvotra.M1.Win.Client.MiveRio.GetModemInboundMessagePerMinuteRequest inValue = new Pelvotra.M1.Win.Client.MiveRio.GetModemInboundMessagePerMinuteRequest();
            inValue.sIMEI = sIMEI;
            Pelvotra.M1.Win.Client.MiveRio.GetModemInboundMessagePerMinuteResponse retVal = ((Pelvotra.M1.Win.Client.MiveRio.IRL_Modem_Device_Service)(this)).GetModemInboundMessagePerMinute(inValue);
            return retVal.GetModemInboundMessagePerMinuteResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Pelvotra.M1.Win.Client.MiveRio.GetRecommendedModemAvailableResponse Pelvotra.M1.Win.Client.MiveRio.IRL_Modem_Device_Service.GetRecommendedModemAvailable(Pelvotra.M1.Win.Client.MiveRio.GetRecommendedModemAvailableRequest request) {
            return base.Channel.GetRecommendedModemAvailable(request);
        }
        
        public string GetRecommendedModemAvailable() {
            Pelvotra.M1.Win.Client.MiveRio.GetRecommendedModemAvailableRequest inValue = new Pelvotra.M1.Win.Client.MiveRio.GetRecommendedModemAvailableRequest();
            Pelvotra.M1.Win.Client.MiveRio.GetRecommendedModemAvailableResponse retVal = ((Pelvotra.M1.Win.Client.MiveRio.IRL_Modem_Device_Service)(this)).GetRecommendedModemAvailable(inValue);
            return retVal.GetRecommendedModemAvailableResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Pelvotra.M1.Win.Client.MiveRio.GetModemsResponse Pelvotra.M1.Win.Client.MiveRio.IRL_Modem_Device_Service.GetModems(Pelvotra.M1.Win.Client.MiveRio.GetModemsRequest request) {
            return base.Channel.GetModems(request);
        }
        
        public System.Data.DataTable GetModems(int nUserID) {
            Pelvotra.M1.Win.Client.MiveRio.GetModemsRequest inValue = new Pelvotra.M1.Win.Client.MiveRio.GetModemsRequest();
            inValue.nUserID = nUserID;
            Pelvotra.M1.Win.Client.MiveRio.GetModemsResponse retVal = ((Pelvotra.M1.Win.Client.MiveRio.IRL_Modem_Device_Service)(this)).GetModems(inValue);
            return retVal.GetModemsResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Pelvotra.M1.Win.Client.MiveRio.GetAllModemsResponse Pelvotra.M1.Win.Client.MiveRio.IRL_Modem_Device_Service.GetAllModems(Pelvotra.M1.Win.Client.MiveRio.GetAllModemsRequest request) {
            return base.Channel.GetAllModems(request);
        }
        
        public System.Data.DataTable GetAllModems(int nUserID) {
            Pelvotra.M1.Win.Client.MiveRio.GetAllModemsRequest inValue = new Pelvotra.M1.Win.Client.MiveRio.GetAllModemsRequest();
            inValue.nUserID = nUserID;
            Pelvotra.M1.Win.Client.MiveRio.GetAllModemsResponse retVal = ((Pelvotra.M1.Win.Client.MiveRio.IRL_Modem_Device_Service)(this)).GetAllModems(inValue);
            return retVal.GetAllModemsResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Pelvotra.M1.Win.Client.MiveRio.AddNewModemResponse Pelvotra.M1.Win.Client.MiveRio.IRL_Modem_Device_Service.AddNewModem(Pelvotra.M1.Win.Client.MiveRio.AddNewModemRequest request) {
            return base.Channel.AddNewModem(request);
        }
        
        public void AddNewModem(string ComPort, int BaudRate, string sMobileNumber) {
            Pelvotra.M1.Win.Client.MiveRio.AddNewModemRequest inValue = new Pelvotra.M1.Win.Client.MiveRio.AddNewModemRequest();
            inValue.ComPort = ComPort;
            inValue.BaudRate = BaudRate;
            inValue.sMobileNumber = sMobileNumber;
            Pelvotra.M1.Win.Client.MiveRio.AddNewModemResponse retVal = ((Pelvotra.M1.Win.Client.MiveRio.IRL_Modem_Device_Service)(this)).AddNewModem(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Pelvotra.M1.Win.Client.MiveRio.RemoveModemResponse Pelvotra.M1.Win.Client.MiveRio.IRL_Modem_Device_Service.RemoveModem(Pelvotra.M1.Win.Client.MiveRio.RemoveModemRequest request) {
            return base.Channel.RemoveModem(request);
        }
        
        public void RemoveModem(string sIMEI, string sNewModemIMEI) {
            Pelvotra.M1.Win.Client.MiveRio.RemoveModemRequest inValue = new Pelvotra.M1.Win.Client.MiveRio.RemoveModemRequest();
            inValue.sIMEI = sIMEI;
            inValue.sNewModemIMEI = sNewModemIMEI;
            Pelvotra.M1.Win.Client.MiveRio.RemoveModemResponse retVal = ((Pelvotra.M1.Win.Client.MiveRio.IRL_Modem_Device_Service)(this)).RemoveModem(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Pelvotra.M1.Win.Client.MiveRio.AddModemDeviceAssignmentResponse Pelvotra.M1.Win.Client.MiveRio.IRL_Modem_Device_Service.AddModemDeviceAssignment(Pelvotra.M1.Win.Client.MiveRio.AddModemDeviceAssignmentRequest request) {
            return base.Channel.AddModemDeviceAssignment(request);
        }
        
        public Pelvotra.M1.Win.Client.MiveRio.RL_Modem_Device AddModemDeviceAssignment(int nDeviceID, string sModemIMEI) {
            Pelvotra.M1.Win.Client.MiveRio.AddModemDeviceAssignmentRequest inValue = new Pelvotra.M1.Win.Client.MiveRio.AddModemDeviceAssignmentRequest();
            inValue.nDeviceID = nDeviceID;
            inValue.sModemIMEI = sModemIMEI;
            Pelvotra.M1.Win.Client.MiveRio.AddModemDeviceAssignmentResponse retVal = ((Pelvotra.M1.Win.Client.MiveRio.IRL_Modem_Device_Service)(this)).AddModemDeviceAssignment(inValue);
            return retVal.AddModemDeviceAssignmentResult;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class SystemServiceClient : System.ServiceModel.ClientBase<Pelvotra.M1.Win.Client.MiveRio.ISystemService>, Pelvotra.M1.Win.Client.MiveRio.ISystemService {
        
        public SystemServiceClient() {
        }
        
        public SystemServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public SystemServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public SystemServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public SystemServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public Pelvotra.M1.Communication.SysLog[] GetSysLogs(int nStartRow, int nNumberOfRecords, System.DateTime dtStart, System.DateTime dtEnd) {
            return base.Channel.GetSysLogs(nStartRow, nNumberOfRecords, dtStart, dtEnd);
        }
        
        public int AddXPermission(int nType, int Value, string nDescription) {
            return base.Channel.AddXPermission(nType, Value, nDescription);
        }
        
        public bool AddRLUserGroupPermission(int AccessID, int GroupID) {
            return base.Channel.AddRLUserGroupPermission(AccessID, GroupID);
        }
        
        public System.Nullable<System.DateTime> GetLastDevGroupUpdateLogs(System.DateTime dtStart, System.DateTime dtEnd) {
            return base.Channel.GetLastDevGroupUpdateLogs(dtStart, dtEnd);
        }
        
        public Pelvotra.M1.Core.GlobalSetting[] GetGlobalSettings(int nType, System.DateTime dt) {
            return base.Channel.GetGlobalSettings(nType, dt);
        }
        
        public void UpdateGlobalSettings(Pelvotra.M1.Core.GlobalSetting settings, System.DateTime dt) {
            base.Channel.UpdateGlobalSettings(settings, dt);
        }
        
        public void InsertGlobalSettings(Pelvotra.M1.Core.GlobalSetting settings, System.DateTime dt) {
            base.Channel.InsertGlobalSettings(settings, dt);
        }
        
        public Pelvotra.M1.Core.RL_Device_GlobalSetting[] GetRLDeviceGlobalSettings(int deviceID, System.DateTime dt) {
            return base.Channel.GetRLDeviceGlobalSettings(deviceID, dt);
        }
        
        public void InsertRLDeviceGlobaSettings(int deviceID, int settingsID, string sValue, System.DateTime dt) {
            base.Channel.InsertRLDeviceGlobaSettings(deviceID, settingsID, sValue, dt);
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class ZoneServiceClient : System.ServiceModel.ClientBase<Pelvotra.M1.Win.Client.MiveRio.IZoneService>, Pelvotra.M1.Win.Client.MiveRio.IZoneService {
        
        public ZoneServiceClient() {
        }
        
        public ZoneServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public ZoneServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ZoneServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ZoneServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public Pelvotra.M1.Core.Zone AddZone(Pelvotra.M1.Core.Zone zon) {
            return base.Channel.AddZone(zon);
        }
        
        public Pelvotra.M1.Core.Zone UpdateZone(Pelvotra.M1.Core.Zone zon) {
            return base.Channel.UpdateZone(zon);
        }
        
        public void DeleteZone(Pelvotra.M1.Core.Zone zon) {
            base.Channel.DeleteZone(zon);
        }
        
        public Pelvotra.M1.Core.Zone[] GetZones(int nUserID) {
            return base.Channel.GetZones(nUserID);
        }
        
        public Pelvotra.M1.Core.ZonePoint[] GetZonePoints(int zone_id) {
            return base.Channel.GetZonePoints(zone_id);
        }
        
        public Pelvotra.M1.Core.ZonePoint[] GetAllZonePoints() {
            return base.Channel.GetAllZonePoints();
        }
        
        public Pelvotra.M1.Core.ZonePoint[] InsertZonePoints(Pelvotra.M1.Core.ZonePoint[] zonepts) {
            return base.Channel.InsertZonePoints(zonepts);
        }
        
        public Pelvotra.M1.Core.RL_Zone_Device[] GetRLZoneDevice() {
            return base.Channel.GetRLZoneDevice();
        }
        
        public void InsertRLZoneDevice(Pelvotra.M1.Core.RL_Zone_Device rlZoneDevice) {
            base.Channel.InsertRLZoneDevice(rlZoneDevice);
        }
        
        public void DeleteRLZoneDevice(Pelvotra.M1.Core.RL_Zone_Device rlZoneDevice) {
            base.Channel.DeleteRLZoneDevice(rlZoneDevice);
        }
        
        public Pelvotra.M1.Core.RL_Zone_LocationReport_Transaction GetSingleZoneTransaction(int nReportID) {
            return base.Channel.GetSingleZoneTransaction(nReportID);
        }
        
        public Pelvotra.M1.Core.ZonePoint[] GetZonePointsPaged(int nStartRow, int nNumberOfRecords) {
            return base.Channel.GetZonePointsPaged(nStartRow, nNumberOfRecords);
        }
        
        public int GetZonePointsTotalCount(int nStartRow, int nNumberOfRecords) {
            return base.Channel.GetZonePointsTotalCount(nStartRow, nNumberOfRecords);
        }
    }
}

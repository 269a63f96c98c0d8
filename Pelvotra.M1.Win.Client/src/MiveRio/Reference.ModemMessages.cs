// Message contracts of IRL_Modem_Device_Service (Reference.ModemZoneContracts.cs) that Reference.ModemZoneClients.cs uses and no file held, in the generated form.
namespace Pelvotra.M1.Win.Client.MiveRio {
    using System.ServiceModel;
    using System.Data;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetRlModemDeviceByDeviceIdsResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetRlModemDeviceByDeviceIdsResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [System.Xml.Serialization.XmlArrayItemAttribute(IsNullable=false)]
        public Pelvotra.M1.Win.Client.MiveRio.RL_Modem_Device[] GetRlModemDeviceByDeviceIdsResult;
        
        public GetRlModemDeviceByDeviceIdsResponse() {
        }
        
        public GetRlModemDeviceByDeviceIdsResponse(Pelvotra.M1.Win.Client.MiveRio.RL_Modem_Device[] GetRlModemDeviceByDeviceIdsResult) {
            this.GetRlModemDeviceByDeviceIdsResult = GetRlModemDeviceByDeviceIdsResult;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAllModemAssignedDevicesResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetAllModemAssignedDevicesResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [System.Xml.Serialization.XmlArrayItemAttribute(IsNullable=false)]
        public Pelvotra.M1.Win.Client.MiveRio.Device[] GetAllModemAssignedDevicesResult;
        
        public GetAllModemAssignedDevicesResponse() {
        }
        
        public GetAllModemAssignedDevicesResponse(Pelvotra.M1.Win.Client.MiveRio.Device[] GetAllModemAssignedDevicesResult) {
            this.GetAllModemAssignedDevicesResult = GetAllModemAssignedDevicesResult;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetModemInboundMessagePerMinuteResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetModemInboundMessagePerMinuteResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public int GetModemInboundMessagePerMinuteResult;
        
        public GetModemInboundMessagePerMinuteResponse() {
        }
        
        public GetModemInboundMessagePerMinuteResponse(int GetModemInboundMessagePerMinuteResult) {
            this.GetModemInboundMessagePerMinuteResult = GetModemInboundMessagePerMinuteResult;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetRecommendedModemAvailable", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetRecommendedModemAvailableRequest {
        
        public GetRecommendedModemAvailableRequest() {
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAllModems", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetAllModemsRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public int nUserID;
        
        public GetAllModemsRequest() {
        }
        
        public GetAllModemsRequest(int nUserID) {
            this.nUserID = nUserID;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="AddNewModemResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class AddNewModemResponse {
        
        public AddNewModemResponse() {
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="RemoveModemResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class RemoveModemResponse {
        
        public RemoveModemResponse() {
        }
    }

}

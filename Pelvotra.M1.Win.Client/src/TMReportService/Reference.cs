namespace Pelvotra.M1.Win.Client.TMReportService {
    using System.Data;
    using System;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetReport", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetReportRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string SQL;
        
        public GetReportRequest() {
        }
        
        public GetReportRequest(string SQL) {
            this.SQL = SQL;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetReportResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetReportResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Data.DataTable GetReportResult;
        
        public GetReportResponse() {
        }
        
        public GetReportResponse(System.Data.DataTable GetReportResult) {
            this.GetReportResult = GetReportResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="TMReportService.IReportGenService")]
    public interface IReportGenService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IReportGenService/GetReport", ReplyAction="http://tempuri.org/IReportGenService/GetReportResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        Pelvotra.M1.Win.Client.TMReportService.GetReportResponse GetReport(Pelvotra.M1.Win.Client.TMReportService.GetReportRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IReportGenService/InsertInitialOdoReading", ReplyAction="http://tempuri.org/IReportGenService/InsertInitialOdoReadingResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        void InsertInitialOdoReading(int nDeviceID, float OdoValue, System.DateTime DateTimeEffective);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IReportGenServiceChannel : Pelvotra.M1.Win.Client.TMReportService.IReportGenService, System.ServiceModel.IClientChannel {
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class ReportGenServiceClient : System.ServiceModel.ClientBase<Pelvotra.M1.Win.Client.TMReportService.IReportGenService>, Pelvotra.M1.Win.Client.TMReportService.IReportGenService {
        
        public ReportGenServiceClient() {
        }
        
        public ReportGenServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public ReportGenServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ReportGenServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ReportGenServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Pelvotra.M1.Win.Client.TMReportService.GetReportResponse Pelvotra.M1.Win.Client.TMReportService.IReportGenService.GetReport(Pelvotra.M1.Win.Client.TMReportService.GetReportRequest request) {
            return base.Channel.GetReport(request);
        }
        
        public System.Data.DataTable GetReport(string SQL) {
            Pelvotra.M1.Win.Client.TMReportService.GetReportRequest inValue = new Pelvotra.M1.Win.Client.TMReportService.GetReportRequest();
            inValue.SQL = SQL;
            Pelvotra.M1.Win.Client.TMReportService.GetReportResponse retVal = ((Pelvotra.M1.Win.Client.TMReportService.IReportGenService)(this)).GetReport(inValue);
            return retVal.GetReportResult;
        }
        
        public void InsertInitialOdoReading(int nDeviceID, float OdoValue, System.DateTime DateTimeEffective) {
            base.Channel.InsertInitialOdoReading(nDeviceID, OdoValue, DateTimeEffective);
        }
    }
}

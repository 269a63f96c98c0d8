namespace Pelvotra.M1.Win.Client.TMReportService {
    using System;



    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="TMReportService.IReportGenService")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IReportGenService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IReportGenService/GetReport", ReplyAction="http://tempuri.org/IReportGenService/GetReportResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetReportResponse GetReport(GetReportRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IReportGenService/InsertInitialOdoReading", ReplyAction="http://tempuri.org/IReportGenService/InsertInitialOdoReadingResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        void InsertInitialOdoReading(int nDeviceID, float OdoValue, System.DateTime DateTimeEffective);
    }
}

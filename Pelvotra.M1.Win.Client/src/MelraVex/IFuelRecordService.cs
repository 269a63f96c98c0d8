using System;
using System.CodeDom.Compiler;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Pelvotra.M1.Business;
using Pelvotra.M1.Win.Client.MiveRio;

namespace Pelvotra.M1.Win.Client.MelraVex
{
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(ConfigurationName = "MelraVex.IFuelRecordService")]
    public interface IFuelRecordService
    {

        [OperationContract(Action="http://tempuri.org/IFuelRecordService/GetFuelRecord", ReplyAction="http://tempuri.org/IFuelRecordService/GetFuelRecordResponse")]
        FuelRecord[] GetFuelRecord(int nAssetID, DateTime dtStart, DateTime dtEnd);

        [OperationContract(Action="http://tempuri.org/IFuelRecordService/AddFuelRecord", ReplyAction="http://tempuri.org/IFuelRecordService/AddFuelRecordResponse")]
        FuelRecord AddFuelRecord(FuelRecord fue);

        [OperationContract(Action="http://tempuri.org/IFuelRecordService/UpdateFuelRecord", ReplyAction="http://tempuri.org/IFuelRecordService/UpdateFuelRecordResponse")]
        FuelRecord UpdateFuelRecord(FuelRecord fue);

        [OperationContract(Action="http://tempuri.org/IFuelRecordService/DeleteFuelRecord", ReplyAction="http://tempuri.org/IFuelRecordService/DeleteFuelRecordResponse")]
        void DeleteFuelRecord(FuelRecord fue);
    }

  
}

using System;
using System.CodeDom.Compiler;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Pelvotra.M1.Business;
using Pelvotra.M1.Win.Client.MiveRio;

namespace Pelvotra.M1.Win.Client.MelraVex
{
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(ConfigurationName = "MelraVex.IVehicleService")]
    public interface IVehicleService
    {

        [OperationContract(Action="http://tempuri.org/IVehicleService/GetAllVehicles", ReplyAction="http://tempuri.org/IVehicleService/GetAllVehiclesResponse")]
        Vehicle[] GetAllVehicles(string sFilter);

        [OperationContract(Action="http://tempuri.org/IVehicleService/UpdateVehicle", ReplyAction="http://tempuri.org/IVehicleService/UpdateVehicleResponse")]
        void UpdateVehicle(Vehicle v);

        [OperationContract(Action="http://tempuri.org/IVehicleService/AddVehicle", ReplyAction="http://tempuri.org/IVehicleService/AddVehicleResponse")]
        Vehicle AddVehicle(Vehicle v);

        [OperationContract(Action="http://tempuri.org/IVehicleService/GetCurrentDriver", ReplyAction="http://tempuri.org/IVehicleService/GetCurrentDriverResponse")]
        Personnel GetCurrentDriver(Vehicle v);

        [OperationContract(Action="http://tempuri.org/IVehicleService/GetCurrentDevice", ReplyAction="http://tempuri.org/IVehicleService/GetCurrentDeviceResponse")]
       Pelvotra.M1.Core.Device GetCurrentDevice(Vehicle v);

        [OperationContract(Action="http://tempuri.org/IVehicleService/GetVehicleWithPlateNo", ReplyAction="http://tempuri.org/IVehicleService/GetVehicleWithPlateNoResponse")]
        Vehicle GetVehicleWithPlateNo(string sPlateNo);

        
    }
}

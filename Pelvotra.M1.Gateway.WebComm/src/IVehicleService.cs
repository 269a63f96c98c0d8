/*
 * Declares the WCF contract for vehicles, covering filtered listing, add and update, the current
 * driver and current device of a vehicle, and lookup by plate number.
 */
using System.Collections.Generic;
using System.ServiceModel;
using Pelvotra.M1.Business;
using Pelvotra.M1.Core;

namespace Pelvotra.M1.Gateway.WebComm
{
    [ServiceContract]
    public interface IVehicleService
    {
        [OperationContract]
        IList<Vehicle> GetAllVehicles(string sFilter);

        [OperationContract]
        void UpdateVehicle(Vehicle v);

        [OperationContract]
        Vehicle AddVehicle(Vehicle v);

        [OperationContract]
        Personnel GetCurrentDriver(Vehicle v);

        [OperationContract]
        Device GetCurrentDevice(Vehicle v);

        [OperationContract]
        Vehicle GetVehicleWithPlateNo(string sPlateNo);
    }
}

/*
 * Declares the WCF contract that reads a device's analog fuel setup by device ID and updates one,
 * with the update returning the resulting setup.
 */
using System.ServiceModel;
using Pelvotra.M1.Core;

namespace Pelvotra.M1.Gateway.WebComm
{
    [ServiceContract]
    public interface IDeviceAnalogFuelSetup
    {
        [OperationContract]
        DeviceAnalogFuelSetup UpdateDeviceAnalogFuelSetup(DeviceAnalogFuelSetup deviceAnalogFuelSetup);

        [OperationContract]
        DeviceAnalogFuelSetup GetDeviceAnalogFuelSetup(int devid);
    }
}

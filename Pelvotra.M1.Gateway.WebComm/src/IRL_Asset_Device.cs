/*
 * Declares the WCF contract for asset-to-device assignments. Each operation takes an asset and a
 * device and returns an assignment record, whether it adds one, disables one or fetches the active
 * one.
 */
using System.ServiceModel;
using Pelvotra.M1.Business;
using Pelvotra.M1.Core;

namespace Pelvotra.M1.Gateway.WebComm
{
    [ServiceContract]
    public interface IRL_Asset_Device
    {
        [OperationContract]
        RL_Asset_Device AddAssetDeviceAssignment(Asset asset, Device dev);

        [OperationContract]
        RL_Asset_Device DisableAssetDeviceAssignment(Asset asset, Device dev);

        [OperationContract]
        RL_Asset_Device GetActiveAssetDeviceAssignment(Asset asset, Device dev);
    }
}

using System;
using System.CodeDom.Compiler;
using System.ServiceModel;
using System.ServiceModel.Channels;


using Pelvotra.M1.Business;
using Pelvotra.M1.Win.Client.MiveRio;
namespace Pelvotra.M1.Win.Client.MelraVex
{
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(ConfigurationName = "MelraVex.IRL_Asset_Device")]
    public interface IRL_Asset_Device
    {

        [OperationContract(Action="http://tempuri.org/IRL_Asset_Device/AddAssetDeviceAssignment", ReplyAction="http://tempuri.org/IRL_Asset_Device/AddAssetDeviceAssignmentResponse")]
       RL_Asset_Device AddAssetDeviceAssignment(Asset asset, Pelvotra.M1.Core.Device dev);

        [OperationContract(Action="http://tempuri.org/IRL_Asset_Device/DisableAssetDeviceAssignment", ReplyAction="http://tempuri.org/IRL_Asset_Device/DisableAssetDeviceAssignmentResponse")]
      RL_Asset_Device DisableAssetDeviceAssignment(Asset asset, Pelvotra.M1.Core.Device dev);

        [OperationContract(Action="http://tempuri.org/IRL_Asset_Device/GetActiveAssetDeviceAssignment", ReplyAction="http://tempuri.org/IRL_Asset_Device/GetActiveAssetDeviceAssignmentResponse")]
      RL_Asset_Device GetActiveAssetDeviceAssignment(Asset asset, Pelvotra.M1.Core.Device dev);
    }

 
}

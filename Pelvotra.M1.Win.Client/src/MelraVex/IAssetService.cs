using System;
using System.CodeDom.Compiler;
using System.ServiceModel;
using Pelvotra.M1.Win.Client.MelraVex;
using Pelvotra.M1.Business;
using Pelvotra.M1.Win.Client.MiveRio;
namespace Pelvotra.M1.Win.Client.MelraVex
{
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(ConfigurationName = "MelraVex.IAssetService")]
    public interface IAssetService
    {

        [OperationContract(Action="http://tempuri.org/IAssetService/GetAllAsset", ReplyAction="http://tempuri.org/IAssetService/GetAllAssetResponse")]
        Asset[] GetAllAsset(string sFilter, int nUserId);

        [OperationContract(Action="http://tempuri.org/IAssetService/UpdateAsset", ReplyAction="http://tempuri.org/IAssetService/UpdateAssetResponse")]
        void UpdateAsset(Asset v);

        [OperationContract(Action="http://tempuri.org/IAssetService/AddAsset", ReplyAction="http://tempuri.org/IAssetService/AddAssetResponse")]
        Asset AddAsset(Asset v);

        [OperationContract(Action="http://tempuri.org/IAssetService/GetAssignedAssetFromDevice", ReplyAction="http://tempuri.org/IAssetService/GetAssignedAssetFromDeviceResponse")]
        Asset GetAssignedAssetFromDevice(int nDeviceID, int nUserID);

        [OperationContract(Action="http://tempuri.org/IAssetService/GetAssignedAssetFromDeviceList", ReplyAction="http://tempuri.org/IAssetService/GetAssignedAssetFromDeviceListResponse")]
        Asset[] GetAssignedAssetFromDeviceList(int[] nDeviceID, int nUserID);

        [OperationContract(Action="http://tempuri.org/IAssetService/GetUnassignedAssets", ReplyAction="http://tempuri.org/IAssetService/GetUnassignedAssetsResponse")]
        Asset[] GetUnassignedAssets(int nUserID);
    }
}

using System;
using System.CodeDom.Compiler;
using System.ServiceModel;
using Pelvotra.M1.Win.Client.MelraVex;
using Pelvotra.M1.Business;
using Pelvotra.M1.Win.Client.MiveRio;

namespace Pelvotra.M1.Win.Client.MelraVex
{
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(ConfigurationName = "MelraVex.IOtherService")]
    public interface IOtherService
    {

        [OperationContract(Action="http://tempuri.org/IOtherService/GetAllOtherAsset", ReplyAction="http://tempuri.org/IOtherService/GetAllOtherAssetResponse")]
        OtherAsset[] GetAllOtherAsset(string sFilter);

        [OperationContract(Action="http://tempuri.org/IOtherService/UpdateOtherAsset", ReplyAction="http://tempuri.org/IOtherService/UpdateOtherAssetResponse")]
        void UpdateOtherAsset(OtherAsset v);

        [OperationContract(Action="http://tempuri.org/IOtherService/AddOtherAsset", ReplyAction="http://tempuri.org/IOtherService/AddOtherAssetResponse")]
        OtherAsset AddOtherAsset(OtherAsset v);

        [OperationContract(Action="http://tempuri.org/IOtherService/GetOtherAssetCurrentDevice", ReplyAction="http://tempuri.org/IOtherService/GetOtherAssetCurrentDeviceResponse")]
        Pelvotra.M1.Core.Device GetOtherAssetCurrentDevice(OtherAsset v);

        [OperationContract(Action="http://tempuri.org/IOtherService/GetOtherAssetWithUIDOrName", ReplyAction="http://tempuri.org/IOtherService/GetOtherAssetWithUIDOrNameResponse")]
        OtherAsset GetOtherAssetWithUIDOrName(string sUID, string sName);
    }
}

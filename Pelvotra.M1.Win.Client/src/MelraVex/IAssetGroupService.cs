using System;
using System.CodeDom.Compiler;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Pelvotra.M1.Win.Client.MelraVex;
using Pelvotra.M1.Business;
using Pelvotra.M1.Win.Client.MiveRio;

namespace Pelvotra.M1.Win.Client.MelraVex
{
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(ConfigurationName = "MelraVex.IAssetGroupService")]
    public interface IAssetGroupService
    {

        [OperationContract(Action="http://tempuri.org/IAssetGroupService/GetAllAssetGroup", ReplyAction="http://tempuri.org/IAssetGroupService/GetAllAssetGroupResponse")]
        AssetGroup[] GetAllAssetGroup(string sFilter, int nUserID);

        [OperationContract(Action="http://tempuri.org/IAssetGroupService/UpdateAssetGroup", ReplyAction="http://tempuri.org/IAssetGroupService/UpdateAssetGroupResponse")]
        bool UpdateAssetGroup(AssetGroup v);

        [OperationContract(Action="http://tempuri.org/IAssetGroupService/AddAssetGroup", ReplyAction="http://tempuri.org/IAssetGroupService/AddAssetGroupResponse")]
        AssetGroup AddAssetGroup(AssetGroup v);

        [OperationContract(Action="http://tempuri.org/IAssetGroupService/DeleteAssetGroup", ReplyAction="http://tempuri.org/IAssetGroupService/DeleteAssetGroupResponse")]
        bool DeleteAssetGroup(AssetGroup v);
    }

  
}

/*
 * Declares the WCF contract for assets, covering filtered listing, add and update, and lookups of
 * assets by one or several device IDs. All operations except the two writes take a user ID.
 */
using System.Collections.Generic;
using System.ServiceModel;
using Pelvotra.M1.Business;

namespace Pelvotra.M1.Gateway.WebComm
{
    [ServiceContract]
    public interface IAssetService
    {
        [OperationContract]
        IList<Asset> GetAllAsset(string sFilter, int nUserId);

        [OperationContract]
        void UpdateAsset(Asset v);

        [OperationContract]
        Asset AddAsset(Asset v);

        [OperationContract]
        Asset GetAssignedAssetFromDevice(int nDeviceID, int nUserID);

        /// <summary>
        /// Takes a List&lt;int&gt; where GetAssignedAssetFromDeviceList takes an int[]. The data
        /// contract serializer sends both as the same collection of integers.
        /// </summary>
        [OperationContract]
        IList<Asset> GetAssetsFromDeviceList(List<int> nDeviceID, int nUserID);

        [OperationContract]
        IList<Asset> GetAssetsFromDeviceListSinceLastModified(List<int> deviceIds, int nUserID, System.DateTime lastModified);

        [OperationContract]
        IList<Asset> GetAssignedAssetFromDeviceList(int[] nDeviceID, int nUserID);

        [OperationContract]
        IList<Asset> GetUnassignedAssets(int nUserID);
    }
}

/*
 * Declares the WCF contract for asset groups, with paged and filtered reads scoped by a user ID
 * plus add, update and delete operations.
 */
using System.Collections.Generic;
using System.ServiceModel;
using Pelvotra.M1.Business;

namespace Pelvotra.M1.Gateway.WebComm
{
    [ServiceContract]
    public interface IAssetGroupService
    {
        [OperationContract]
        IList<AssetGroup> GetAllAssetGroupPage(int nUserID, int startRow, int length);

        /// <summary>
        /// Takes the same paging parameters as GetAllAssetGroupPage, with a lastModified timestamp
        /// added as a further argument.
        /// </summary>
        [OperationContract]
        IList<AssetGroup> GetAllAssetGroupPageSinceLastModified(int nUserID, int startRow, int length, System.DateTime lastModified);

        [OperationContract]
        IList<AssetGroup> GetAllAssetGroup(string sFilter, int nUserID);

        [OperationContract]
        bool UpdateAssetGroup(AssetGroup v);

        [OperationContract]
        AssetGroup AddAssetGroup(AssetGroup v);

        [OperationContract]
        bool DeleteAssetGroup(AssetGroup v);

    }
}

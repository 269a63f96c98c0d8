/*
 * Declares the WCF contract for other assets, covering filtered listing, add and update, the
 * current device of one, and lookup by UID or name.
 */
using System.Collections.Generic;
using System.ServiceModel;
using Pelvotra.M1.Business;
using Pelvotra.M1.Core;

namespace Pelvotra.M1.Gateway.WebComm
{
    [ServiceContract]
    public interface IOtherService
    {
        [OperationContract]
        IList<OtherAsset> GetAllOtherAsset(string sFilter);

        [OperationContract]
        void UpdateOtherAsset(OtherAsset v);

        [OperationContract]
        OtherAsset AddOtherAsset(OtherAsset v);
        
        [OperationContract]
        Device GetOtherAssetCurrentDevice(OtherAsset v);

        [OperationContract]
        OtherAsset GetOtherAssetWithUIDOrName(string sUID, string sName);
    }
}

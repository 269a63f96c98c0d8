/*
 * Declares the WCF contract for access point name records, covering listing, creating one from
 * separate fields, updating, deleting, and assigning one to a device.
 */
using System.Collections.Generic;
using Pelvotra.M1.Core;
using System.ServiceModel;

namespace Pelvotra.M1.Gateway.WebComm
{
    [ServiceContract]
    public interface IAPNService
    {

        [OperationContract]
        IList<AccessPointName> GetAPNs();

        /// <summary>
        /// Builds the record from separate strings and returns it, so the caller gets the service's
        /// copy back.
        /// </summary>
        [OperationContract]
        AccessPointName AddNewAPN(string APNName, string Username, string Password, string IMSI, string ProfileName);

        [OperationContract]
        void UpdateAPN(AccessPointName apn);

        [OperationContract]
        void DeleteAPN(AccessPointName apn);

        [OperationContract]
        void AssignAPNToDevice(AccessPointName apn, Device dev);

    }

}

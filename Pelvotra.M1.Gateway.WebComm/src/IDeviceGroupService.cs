/*
 * Declares the WCF contract for device groups, with paged reads keyed by user ID, a paged read
 * that also takes a lastModified timestamp, a full list, lookup by ID, and add, update and delete.
 */
using System.Collections.Generic;
using System.ServiceModel;
using Pelvotra.M1.Core;

namespace Pelvotra.M1.Gateway.WebComm
{
    [ServiceContract]
    public interface IDeviceGroupService
    {
        [OperationContract]
        IList<Device_Group> GetDeviceGroupPage(int nUserId, int startRow, int length);

        [OperationContract]
        IList<Device_Group> GetDeviceGroupSinceLastModified(int nUserId, int startRow, int length, System.DateTime lastModified);

        [OperationContract]
        IList<Device_Group> GetAllDeviceGroups(int nUserID);

        /// <summary>
        /// Returns nothing, so a caller that needs the stored state must read it back, for example
        /// through GetDeviceGroupByID.
        /// </summary>
        [OperationContract]
        void UpdateDeviceGroup(Device_Group devGroup);

        [OperationContract]
        Device_Group GetDeviceGroupByID(int ID);

        [OperationContract]
        Device_Group AddDeviceGroup(Device_Group dev);

        [OperationContract]
        void DeleteDeviceGroup(Device_Group dev);
    }
}

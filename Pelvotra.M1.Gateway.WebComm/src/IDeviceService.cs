/*
 * Declares the WCF contract for devices. It covers paged and dated listings scoped by user,
 * lookups by ID, name or phone, single and batch updates, adding a device under a user, and
 * reading or clearing alert flags for devices and assets.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using Pelvotra.M1.Core;

namespace Pelvotra.M1.Gateway.WebComm
{
    [ServiceContract]
    public interface IDeviceService
    {
        [OperationContract]
        IList<Device> GetDevicePage(int nUserId, int startRow, int length);

        [OperationContract]
        IList<Device> GetDeviceSinceLastModified(int nUserId, int startRow, int length, System.DateTime lastModified);

        [OperationContract]
        IList<Device> GetAllDevices(int nUserId, DateTime dt);

        [OperationContract]
        bool UpdateDevice(Device dev);

        /// <summary>
        /// Batch form of UpdateDevice that returns a device list instead of a bool and takes an
        /// extra smsRegistrationFormat string.
        /// </summary>
        [OperationContract]
        IList<Device> UpdateDevices(List<Device> dev, string smsRegistrationFormat);
        
        /// <summary>
        /// WebGet also exposes this operation as an HTTP GET on the given URI template, with the
        /// reply serialized as XML. This applies only on an endpoint that uses the WCF web HTTP
        /// behavior.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "/getdevicebyid/{ID}", ResponseFormat = WebMessageFormat.Xml)]
        Device GetDeviceByID(int ID);

        [OperationContract]
        Device GetDeviceByName(string sName);

        [OperationContract]
        Device GetDeviceByPhone(string sPhone);

        [OperationContract]
        Device AddDevice(Device dev, int nUserId);

        [OperationContract]
        IList<Device> GetAllEnabledDevices(int nUserId, DateTime dt);

        [OperationContract]
        IList<Device> GetAllUnassignedDevice(int nUserId, DateTime dt);

        [OperationContract]
        IList<Device> GetAllAssignedDevices(int nUserId, DateTime dt);

        [OperationContract]
        IList<Device> GetUngroupDevices(int nUserId, DateTime dt);

        [OperationContract]
        int[] DeviceIDsWithAlerts(int nUserId);

        [OperationContract]
        int[] AssetIDsWithAlerts(int nUserID);

        [OperationContract]
        bool ClearDeviceAlerts(int DeviceID);

        [OperationContract]
        bool ClearDeviceAlertsByUser(int DeviceID, int UserID);

        [OperationContract]
        bool ClearAssetAlerts(int AssetID);
    }
}

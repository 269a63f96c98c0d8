/*
 * Declares the WCF contract for custom landmarks. It can create, update, delete and list them, and
 * it manages which devices are linked to a landmark, either one device at a time or by arrays of
 * device IDs.
 */
using System.Collections.Generic;
using System.ServiceModel;
using Pelvotra.M1.Core;

namespace Pelvotra.M1.Gateway.WebComm
{
    [ServiceContract]
    public interface ICustomLandmark
    {
        [OperationContract]
        CustomLandmark AddLandmark(CustomLandmark ld);

        [OperationContract]
        CustomLandmark UpdateLandmark(CustomLandmark ld);

        [OperationContract]
        void DeleteLandmark(CustomLandmark ld);

        [OperationContract]
        IList<CustomLandmark> GetCustomLandmarks();

        /// <summary>
        /// Lookups and link operations from here on work on integer IDs rather than on landmark or
        /// device objects. The paged form adds a start row and a record count.
        /// </summary>
        [OperationContract]
        int[] GetAccessibleLDs(int[] nDeviceID);

        [OperationContract]
        int[] GetAccessibleLDsPaged(int[] nDeviceID, int nStartRow, int nNumberOfRecords);

        [OperationContract]
        int[] GetDevicesFromLD(int nLD);

        [OperationContract]
        void AddDevicesToLD(int[] nDeviceIds, int LDID);

        [OperationContract]
        void RemoveDevicesToLD(int[] nDeviceIds, int LDID);

        [OperationContract]
        void AddLDDevice(int nDeviceID, int nLDId);

        [OperationContract]
        void RemoveLDDevice(int nDeviceID, int nLDId);
    }
}

/*
 * Declares a WCF service contract for zones, their points and their links to devices, which remote
 * clients call to add, update, delete and page through zone data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ServiceModel;
using Pelvotra.M1.Core;

namespace Pelvotra.M1.Gateway.WebComm
{
    /// <summary>
    /// Only members marked OperationContract are exposed to clients; a method added here without
    /// that attribute cannot be called remotely.
    /// </summary>
    [ServiceContract]
    public interface IZoneService
    {
        /// <summary>
        /// The Zone sent back by the service is a separate object after crossing the wire, so
        /// callers should use it rather than their argument.
        /// </summary>
        [OperationContract]
        Zone AddZone(Zone zon);

        [OperationContract]
        Zone UpdateZone(Zone zon);

        [OperationContract]
        void DeleteZone(Zone zon);

        [OperationContract]
        IList<Zone> GetZones(int nUserID);

        [OperationContract]
        IList<ZonePoint> GetZonePoints(int zone_id);

        [OperationContract]
        IList<ZonePoint> GetAllZonePoints();

        [OperationContract]
        IList<ZonePoint> InsertZonePoints(IList<ZonePoint> zonepts);

        [OperationContract]
        IList<RL_Zone_Device> GetRLZoneDevice();

        [OperationContract]
        void InsertRLZoneDevice(RL_Zone_Device rlZoneDevice);

        [OperationContract]
        void DeleteRLZoneDevice(RL_Zone_Device rlZoneDevice);

        [OperationContract]
        RL_Zone_LocationReport_Transaction GetSingleZoneTransaction(int nReportID);

        /// <summary>
        /// Paging is set by a start row and a record count.
        /// </summary>
        [OperationContract]
        IList<ZonePoint> GetZonePointsPaged(int nStartRow, int nNumberOfRecords);

        [OperationContract]
        int GetZonePointsTotalCount(int nStartRow, int nNumberOfRecords);

        /// <summary>
        /// Takes a user, a page window and a modification timestamp in one call.
        /// </summary>
        [OperationContract]
        IList<Zone> GetZoneSinceLastModified(int nUserID, int nStartRow, int length, DateTime lastModified);

        [OperationContract]
        IList<int> GetDeletedZones(int[] zoneIds);

        [OperationContract]
        IList<Zone> GetZonePage(int nUserId, int startRow, int length);

    }
}

/*
 * Serves zones, zone points, zone-device links and custom landmarks to web clients from the shared
 * _objLnkDataAccess context. Zone reads are limited by the account that
 * TMSecurityService.GetAccountID returns for the user: with an account, only its zones come back;
 * without one, every zone does. The paged zone reads sort by ZoneName before Skip and Take, then
 * fill each zone's DeviceIds from RL_Zone_Devices with one query per zone. Writes queue inserts or
 * deletes and commit them with SubmitChanges in the same call. Every catch block logs the
 * exception and throws a FaultException with code DataReadError, except in the two batch landmark
 * methods, which rethrow what they catch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pelvotra.M1.Core;
using Pelvotra.M1.Communication;
using System.ServiceModel;

namespace Pelvotra.M1.Gateway.WebComm
{
    public partial class MiveRio : IDeviceService, IDeviceGroupService, ILocationReportService,
        IRL_Modem_Device_Service, ISystemService, IZoneService, ICustomLandmark,
        IServerComponentService, IAPNService, IMsgService, IDeviceAnalogFuelSetup
    {
        #region Zone
        

        /// <summary>
        /// Get list of Zones starting from startRow and length.
        /// </summary>
        /// <param name="nUserId"></param>
        /// <param name="startRow"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public IList<Zone> GetZonePage(int nUserId, int startRow, int length)
        {
            // This call sits outside the try, so a failure here is neither logged nor turned into
            // a fault; the call inside the try repeats it.
            InitializeDataAccess();
            try
            {
                InitializeDataAccess();
                TMSecurityService objSecurityService = new TMSecurityService();
                IList<Zone> zones;
                // When GetAccountID returns no value, the page is drawn from all zones regardless
                // of account.
                int? accountId = objSecurityService.GetAccountID(nUserId);
                if (accountId.HasValue)
                {
                    // Skip and Take apply after the ZoneName sort; for example, startRow 20 and
                    // length 10 returns the 21st to 30th zones by name.
                    zones = _objLnkDataAccess.Zones.Where(z => z.Account_ID == accountId).OrderBy(z => z.ZoneName).Skip(startRow).Take(length).ToList<Zone>();
                }
                else
                {
                    zones = (from z in _objLnkDataAccess.Zones orderby z.ZoneName select z).Skip(startRow).Take(length).ToList<Zone>();
                }

                foreach (Zone z in zones)
                {
                    // DeviceIds holds every device linked to the zone, and link rows with a null
                    // DeviceID are skipped. This runs one extra query for each zone on the page.
                    List<int> zi = (from rlZoneDev in _objLnkDataAccess.RL_Zone_Devices where rlZoneDev.ZoneID == z.ID && rlZoneDev.DeviceID != null select rlZoneDev.DeviceID.Value).ToList<int>();
                    z.DeviceIds = zi;
                }

                return zones;
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetZones: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Same as GetZonePage, but keeps only zones whose DateTimeLastModified is strictly later
        /// than lastModified, so a zone modified exactly at lastModified is left out. The account
        /// rule and paging work the same way.
        /// </summary>
        public IList<Core.Zone> GetZoneSinceLastModified(int nUserID, int nStartRow, int length, DateTime lastModified)
        {
            InitializeDataAccess();
            try
            {
                InitializeDataAccess();
                TMSecurityService objSecurityService = new TMSecurityService();
                IList<Zone> zones;
                // if user has accountId, then get the page of Zones for the account
                int? accountId = objSecurityService.GetAccountID(nUserID);
                if (accountId.HasValue)
                {
                    zones = _objLnkDataAccess.Zones.Where(z => z.Account_ID == accountId
                        && z.DateTimeLastModified > lastModified).OrderBy(z => z.ZoneName).Skip(nStartRow).Take(length).ToList();
                }
                else
                { // if not, return the page of all Zones available
                    zones = (from z in _objLnkDataAccess.Zones where z.DateTimeLastModified > lastModified orderby z.ZoneName select z).Skip(nStartRow).Take(length).ToList();
                }
                List<int> deviceIds;
                foreach (Zone z in zones)
                {
                    // Get the complete list of deviceIds assigned to this zone.
                    deviceIds = (from rlZoneDev in _objLnkDataAccess.RL_Zone_Devices where rlZoneDev.ZoneID == z.ID && rlZoneDev.DeviceID != null select rlZoneDev.DeviceID.Value).ToList<int>();
                    z.DeviceIds = deviceIds;
                }
                return zones;
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetZones: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Get a list of deleted zones.
        /// </summary>
        /// <param name="zoneIds"></param>
        /// <returns></returns>
        public IList<int> GetDeletedZones(int[] zoneIds)
        {
            // Returns the IDs in zoneIds that no longer have a row in Zones. It loads which of
            // them still exist and keeps the rest in input order. Example: zoneIds {3, 7, 9} with
            // zones 3 and 9 present gives {7}. A missing ID that appears twice in the input is
            // returned twice, and no account rule applies.
            InitializeDataAccess();
            try
            {
                InitializeDataAccess();
                TMSecurityService objSecurityService = new TMSecurityService();
                IList<int> zn = (from z in _objLnkDataAccess.Zones
                                 where zoneIds.Contains(z.ID)
                                 select z.ID).ToList();
                // This existence check runs in memory against the list loaded just above, so the
                // database is queried only once.
                List<int> deletedZones = zoneIds.Where(z => !zn.Any(z2 => z2 == z)).ToList<int>();
                return deletedZones;
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetZones: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Get all Zones.
        /// </summary>
        /// <param name="nUserID"></param>
        /// <returns></returns>
        public IList<Zone> GetZones(int nUserID)
        {
            // Returns all zones of the user's account, or every zone when there is no account,
            // unsorted and unpaged; unlike the paged methods, it does not set DeviceIds.
            try
            {
                InitializeDataAccess();
                TMSecurityService objSecurityService = new TMSecurityService();
                IList<Zone> zones;
                // if user has accountId, then get the Zones for the account
                int? accountId = objSecurityService.GetAccountID(nUserID);
                if (accountId.HasValue)
                {
                    zones = _objLnkDataAccess.Zones.Where(z => z.Account_ID == accountId).ToList();
                }
                else
                { // if not, return all Zones available
                    zones = (from  z in _objLnkDataAccess.Zones select z).ToList();
                }

                return zones;
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetZones: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Get Zone Points linked to ZONE ID
        /// </summary>
        /// <param name="zone_id"></param>
        /// <returns></returns>
        public IList<ZonePoint> GetZonePoints(int zone_id)
        {
            // Returns the points of one zone in ZIndex order; a zone_id with no points gives an
            // empty list.
            try
            {
                InitializeDataAccess();

                IList<ZonePoint> zonePoints = _objLnkDataAccess.ZonePoints.Where(z => z.ZoneID == zone_id).OrderBy(z => z.ZIndex).ToList();

                return zonePoints;
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetZonePoints: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Get All Zone Points
        /// </summary>
        /// <returns></returns>
        public IList<ZonePoint> GetAllZonePoints()
        {
            try
            {
                InitializeDataAccess();

                // The result is capped at 5000 points. Because the sort is by ZoneID descending,
                // points of the highest-numbered zones are kept and lower zones past the cap are
                // cut off, possibly partway through a zone.
                int item_count = 5000;

                IList<ZonePoint> zonePoints = _objLnkDataAccess.ZonePoints.OrderByDescending(x => x.ZoneID).Take(item_count).ToList();

                return zonePoints;
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetAllZonePoints: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Gets paged zone points.
        /// </summary>
        /// <param name="nStartRow"></param>
        /// <param name="nNumberOfRecords"></param>
        /// <returns></returns>
        public IList<ZonePoint> GetZonePointsPaged(int nStartRow, int nNumberOfRecords)
        {
            try
            {
                InitializeDataAccess();

                // Pages over the whole zone point table with Skip and Take, with no filter by zone
                // or account.
                IList<ZonePoint> zonePoints = _objLnkDataAccess.ZonePoints.Skip(nStartRow).Take(nNumberOfRecords).ToList();

                return zonePoints;
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetZonePointsPaged: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Gets the total number of Zone Points.
        /// </summary>
        /// <param name="nStartRow"></param>
        /// <param name="nNumberOfRecords"></param>
        /// <returns></returns>
        public int GetZonePointsTotalCount(int nStartRow, int nNumberOfRecords)
        {
            try
            {
                InitializeDataAccess();

                // Counts every zone point in the table; nStartRow and nNumberOfRecords do not
                // affect the result.
                int count = _objLnkDataAccess.ZonePoints.Count();

                return count;
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetZonePointsTotalCount: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Insert Zone pts. Object should not have ids.
        /// </summary>
        /// <param name="zonepts"></param>
        /// <returns></returns>
        public IList<ZonePoint> InsertZonePoints(IList<ZonePoint> zonepts)
        {
            try
            {
                InitializeDataAccess();

                // All points are queued first and committed by the single SubmitChanges below, and
                // the same list instance is returned to the caller.
                foreach (ZonePoint zoneP in zonepts)
                {
                    _objLnkDataAccess.ZonePoints.InsertOnSubmit(zoneP);
                }
                _objLnkDataAccess.SubmitChanges();

                return zonepts;
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.InsertZonePoints: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Insert Zone device.
        /// </summary>
        /// <param name="rlZoneDevice"></param>
        public void InsertRLZoneDevice(RL_Zone_Device rlZoneDevice)
        {
            try
            {
                InitializeDataAccess();

                // Inserts the link row as given and commits at once; nothing here checks for an
                // existing link between the same zone and device.
                _objLnkDataAccess.RL_Zone_Devices.InsertOnSubmit(rlZoneDevice);
                _objLnkDataAccess.SubmitChanges();
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.InsertRLZoneDevice: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Deletion of an RLZoneDevice.
        /// </summary>
        /// <param name="rlZoneDevice"></param>
        public void DeleteRLZoneDevice(RL_Zone_Device rlZoneDevice)
        {
            try
            {
                InitializeDataAccess();
                // Only the ID of the passed row is used: the stored row with that ID is fetched
                // and deleted, and an ID with no stored row does nothing.
                RL_Zone_Device zoneDev = _objLnkDataAccess.RL_Zone_Devices.Where(zdev => zdev.ID == rlZoneDevice.ID).FirstOrDefault();
                if (zoneDev != null)
                {
                    _objLnkDataAccess.RL_Zone_Devices.DeleteOnSubmit(zoneDev);
                    _objLnkDataAccess.SubmitChanges();
                }
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.DeleteRLZoneDevice: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Get list of RL Zone Device elements.
        /// </summary>
        /// <returns></returns>
        public IList<RL_Zone_Device> GetRLZoneDevice()
        {
            try
            {
                InitializeDataAccess();
                // Loads the whole RL_Zone_Devices table with no filter.
                return _objLnkDataAccess.RL_Zone_Devices.ToList<RL_Zone_Device>();
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetRLZoneDevice: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// This is used when there is a zone activity detected, get the information what zones had it.
        /// </summary>
        /// <param name="nReportID"></param>
        /// <returns></returns>
        public RL_Zone_LocationReport_Transaction GetSingleZoneTransaction(int nReportID)
        {
            try
            {
                InitializeDataAccess();
                // Returns the first transaction row for the report, or null when there is none;
                // with several rows, no ordering fixes which one comes first.
                RL_Zone_LocationReport_Transaction transaction = _objLnkDataAccess.RL_Zone_LocationReport_Transactions.Where(t => t.ReportID == nReportID).FirstOrDefault();
                return transaction;
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetSingleZoneTransaction: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }


        #endregion

        #region CustomLandmark

        /// <summary>
        /// Add new landmark.
        /// </summary>
        /// <param name="ld"></param>
        /// <returns></returns>
        public CustomLandmark AddLandmark(CustomLandmark ld)
        {
            try
            {
                // Both timestamps are set from server local time just before the insert,
                // overwriting any the client sent. The two DateTime.Now calls are separate, so the
                // values can differ slightly.
                ld.DateTimeCreated = DateTime.Now;
                ld.DateTimeLastModified = DateTime.Now;
                InitializeDataAccess();
                _objLnkDataAccess.CustomLandmarks.InsertOnSubmit(ld);
                _objLnkDataAccess.SubmitChanges();
                // The same object is returned after the commit.
                return ld;
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.AddLandmark: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Get Reference to a list of ld.
        /// </summary>
        /// <param name="nDeviceID"></param>
        /// <returns></returns>
        public int[] GetAccessibleLDs(int[] nDeviceID)
        {
            try
            {
                InitializeDataAccess();
                // Returns the landmark IDs linked to any device in nDeviceID. No Distinct is
                // applied, so a landmark linked to two listed devices appears twice.
                IQueryable<int> lds = _objLnkDataAccess.RL_CustomLandmark_Devices.Where(ld => nDeviceID.Contains(ld.Device_ID)).Select(ld => ld.LD_ID);
                return lds.ToArray<int>();
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetAccessibleLDs: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        public int[] GetAccessibleLDsPaged(int[] nDeviceID, int nStartRow, int nNumberOfRecords)
        {
            try
            {
                InitializeDataAccess();
                // Same lookup as GetAccessibleLDs with Skip and Take applied to the projected IDs;
                // for example, nStartRow 50 and nNumberOfRecords 25 returns the 51st to 75th link
                // IDs.
                IQueryable<int> lds = _objLnkDataAccess.RL_CustomLandmark_Devices.Where(ld => nDeviceID.Contains(ld.Device_ID)).Select(ld => ld.LD_ID).Skip(nStartRow).Take(nNumberOfRecords);
                return lds.ToArray<int>();
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetAccessibleLDsPaged: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }

        }


        /// <summary>
        /// Get list of deviceIDs under LD.
        /// </summary>
        /// <param name="nLD"></param>
        /// <returns></returns>
        public int[] GetDevicesFromLD(int nLD)
        {
            try
            {
                InitializeDataAccess();
                // Reverse of GetAccessibleLDs: returns the device IDs linked to one landmark.
                IQueryable<int> lds = _objLnkDataAccess.RL_CustomLandmark_Devices.Where(ld => ld.LD_ID == nLD).Select(ld => ld.Device_ID);
                return lds.ToArray<int>();
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetDevicesFromLD: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Removes each listed device from the landmark by calling RemoveLDDevice, which commits on
        /// its own. The first failure is logged and rethrown as is, which ends the loop, and
        /// removals already committed stay in place.
        /// </summary>
        public void RemoveDevicesToLD(int[] nDeviceIds, int LDID)
        {
            for (int i = 0; i < nDeviceIds.Length; i++)
            {
                try
                {
                    this.RemoveLDDevice(nDeviceIds[i], LDID);
                }
                catch (Exception ex)
                {
                    _objMainLogging.Error("Error at MiveRio.RemoveDevicesToLD: " + ex.Message + " " + ex.StackTrace);
                    throw;
                }
            }
        }

        /// <summary>
        /// Follows the same pattern as RemoveDevicesToLD but adds links. Devices handled before a
        /// failure stay linked, and AddLDDevice skips devices that are already linked.
        /// </summary>
        public void AddDevicesToLD(int[] nDeviceIds, int LDID)
        {
            for (int i = 0; i < nDeviceIds.Length; i++)
            {
                try
                {
                    this.AddLDDevice(nDeviceIds[i], LDID);
                }
                catch (Exception ex)
                {
                    _objMainLogging.Error("Error at MiveRio.AddDevicesToLD: " + ex.Message + " " + ex.StackTrace);
                    throw;
                }
            }
        }

        /// <summary>
        /// Remove device from LD.
        /// </summary>
        /// <param name="nDeviceID"></param>
        /// <param name="nLDId"></param>
        public void RemoveLDDevice(int nDeviceID, int nLDId)
        {
            try
            {
                InitializeDataAccess();
                // Deletes every link row for this device and landmark pair, duplicates included;
                // the Count check skips SubmitChanges when there is nothing to delete.
                IQueryable<RL_CustomLandmark_Device> query = _objLnkDataAccess.RL_CustomLandmark_Devices.Where(r => r.Device_ID == nDeviceID && r.LD_ID == nLDId);
                if (query != null && query.Count() > 0)
                {
                    _objLnkDataAccess.RL_CustomLandmark_Devices.DeleteAllOnSubmit(query);
                    _objLnkDataAccess.SubmitChanges();
                }
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.RemoveLDDevice: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Add device to LD.
        /// </summary>
        /// <param name="nDeviceID"></param>
        /// <param name="nLDId"></param>
        public void AddLDDevice(int nDeviceID, int nLDId)
        {
            try
            {
                InitializeDataAccess();
                // The pair is inserted only when no link row for it exists yet, so calling this
                // again for a linked pair changes nothing.
                int count = _objLnkDataAccess.RL_CustomLandmark_Devices.Where(r => r.Device_ID == nDeviceID && r.LD_ID == nLDId).Count();
                if (count == 0)
                {
                    RL_CustomLandmark_Device rlDevice = new RL_CustomLandmark_Device();
                    rlDevice.Device_ID = nDeviceID;
                    rlDevice.LD_ID = nLDId;
                    _objLnkDataAccess.RL_CustomLandmark_Devices.InsertOnSubmit(rlDevice);
                    _objLnkDataAccess.SubmitChanges();
                }
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.AddLDDevice: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        #endregion
    }
}

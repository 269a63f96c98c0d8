/*
 * Adds device-listing queries to the same per-call service class. GetAllUnassignedDevice and
 * GetAllAssignedDevices load all active devices without, or with, a current asset link. They then
 * load the user's Access_Type 4 and 5 permissions and filter the devices in memory; the two
 * methods differ only in the NOT IN or IN of their first query. GetUngroupDevices and
 * GetDeviceByName read the Device table directly with no user filter. Failures are logged and
 * rethrown as DataReadError faults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Security;
using System.ServiceModel.Web;
using Pelvotra.M1.Core;
using Pelvotra.M1.Security;
using Pelvotra.M1.Configuration;
using NLog;
using System.Linq.Expressions;

namespace Pelvotra.M1.Gateway.WebComm
{
    public partial class MiveRio : IDeviceService,
                       IDeviceGroupService,
                       ILocationReportService,

                       IRL_Modem_Device_Service,
                       ISystemService,
                       IZoneService,
                       ICustomLandmark,
                       IServerComponentService,
                       IAPNService,
                       IMsgService,
                       IDeviceAnalogFuelSetup                       
    {
        /// <summary>
        /// Lists active devices that no current RL_Asset_Device row refers to, narrowed by the
        /// user's device and group permissions and sorted by Name. It returns an empty list, not
        /// null, when the user holds neither kind of permission.
        /// </summary>
        public IList<Device> GetAllUnassignedDevice(int nUserId, DateTime dt)
        {
            try
            {
                InitializeDataAccess();

                // A device is left out if it has any current link, and only rows with Flag 1 or
                // null count as active.
                string sSQL = "SELECT * FROM Device WHERE [ID] NOT IN (SELECT Device_ID from RL_Asset_Device where IsCurrent = 1)  and (Flag = 1 or Flag is null)";
                sSQL = string.Format(sSQL);
                IList<Device> lstData = _objLnkDataAccess.ExecuteQuery<Device>(sSQL).ToList();

                // Get all permission
                string sSQLMask = "SELECT * from Permission WHERE Access_ID IN (" +
                 "SELECT Access_ID FROM RL_UserGroup_Permission WHERE " +
                    "UserGroup_ID in (SELECT UserGroup_ID FROM RL_USER_USERGROUP WHERE UserID = " + nUserId.ToString() + ")) and (Access_Type = 4 OR Access_Type = 5)";

                // One query fetches both permission kinds; they are split by Access_Type just
                // below, and a non-numeric Access_Value makes Int32.Parse throw into the
                // DataReadError fault.
                IList<Permission> lstPerm = _objLnkSecurity.ExecuteQuery<Permission>(sSQLMask).ToList();

                IList<int> devValues = lstPerm.Where(pa => pa.Access_Type == 4 && pa.Access_Value != null).Select(pa => Int32.Parse(pa.Access_Value)).ToList();
                IList<int> devGroupValues = lstPerm.Where(pa => pa.Access_Type == 5 && pa.Access_Value != null).Select(pa => Int32.Parse(pa.Access_Value)).ToList();

                IList<Device> newListData = null;
                // Four cases follow: both permission kinds, device IDs only, group IDs only, or
                // none. Device IDs match Device.ID and group IDs match Device.Group_ID.
                if (devValues.Count > 0 && devGroupValues.Count > 0)
                {
                    // Without a 0 in the group list, only devices whose Group_ID is listed
                    // qualify. With a 0, devices with a null Group_ID qualify as well. For
                    // example, groups [0, 3] and devices [7] give device 7, groups 0 and 3, and
                    // all ungrouped devices.
                    if (!(devGroupValues.Contains(0))) //there is permission for group ungroup 
                        newListData = (lstData.Where(d => devValues.Contains(d.ID) || (d.Group_ID != null && devGroupValues.Contains(d.Group_ID.Value)))).OrderBy(d => d.Name).ToList();
                    else
                        newListData = (lstData.Where(d => devValues.Contains(d.ID) || (d.Group_ID == null || devGroupValues.Contains(d.Group_ID.Value)))).OrderBy(d => d.Name).ToList();
                }
                else if (devValues.Count > 0 && devGroupValues.Count <= 0)
                {
                    // With only device permissions, group membership is ignored.
                    newListData = (lstData.Where(d => devValues.Contains(d.ID))).OrderBy(d => d.Name).ToList();
                }
                else if (devValues.Count <= 0 && devGroupValues.Count > 0)
                {
                    // With only group permissions, the same 0 rule for ungrouped devices applies
                    // as in the first case.
                    if (!(devGroupValues.Contains(0))) //there is permission for group ungroup 
                        newListData = (lstData.Where(d => d.Group_ID != null && devGroupValues.Contains(d.Group_ID.Value))).OrderBy(d => d.Name).ToList();
                    else
                        newListData = (lstData.Where(d => (d.Group_ID == null || devGroupValues.Contains(d.Group_ID.Value)))).OrderBy(d => d.Name).ToList();
                }
                else
                {
                    // A user without any Access_Type 4 or 5 permission sees nothing.
                    newListData = new List<Device>();
                }
                return newListData;
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetAllUnassignedDevice: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }
        /// <summary>
        /// Mirrors GetAllUnassignedDevice but starts from active devices that do have a current
        /// asset link; the permission filtering and its four cases are identical.
        /// </summary>
        public IList<Device> GetAllAssignedDevices(int nUserId, DateTime dt)
        {
            try
            {
                InitializeDataAccess();

                // IN instead of NOT IN is the only difference from the unassigned query.
                string sSQL = "SELECT * FROM Device WHERE [ID] IN (SELECT Device_ID from RL_Asset_Device where IsCurrent = 1)  and (Flag = 1 or Flag is null)";
                sSQL = string.Format(sSQL);
                IList<Device> lstData = _objLnkDataAccess.ExecuteQuery<Device>(sSQL).ToList();

                // Get all permission
                string sSQLMask = "SELECT * from Permission WHERE Access_ID IN (" +
                 "SELECT Access_ID FROM RL_UserGroup_Permission WHERE " +
                    "UserGroup_ID in (SELECT UserGroup_ID FROM RL_USER_USERGROUP WHERE UserID = " + nUserId.ToString() + ")) and (Access_Type = 4 OR Access_Type = 5)";

                IList<Permission> lstPerm = _objLnkSecurity.ExecuteQuery<Permission>(sSQLMask).ToList();

                IList<int> devValues = lstPerm.Where(pa => pa.Access_Type == 4 && pa.Access_Value != null).Select(pa => Int32.Parse(pa.Access_Value)).ToList();
                IList<int> devGroupValues = lstPerm.Where(pa => pa.Access_Type == 5 && pa.Access_Value != null).Select(pa => Int32.Parse(pa.Access_Value)).ToList();

                IList<Device> newListData = null;
                // Same four-way permission filter as in GetAllUnassignedDevice, including the rule
                // that a 0 group value also admits devices with a null Group_ID.
                if (devValues.Count > 0 && devGroupValues.Count > 0)
                {
                    if (!(devGroupValues.Contains(0))) //there is permission for group ungroup 
                        newListData = (lstData.Where(d => devValues.Contains(d.ID) || (d.Group_ID != null && devGroupValues.Contains(d.Group_ID.Value)))).OrderBy(d => d.Name).ToList();
                    else
                        newListData = (lstData.Where(d => devValues.Contains(d.ID) || (d.Group_ID == null || devGroupValues.Contains(d.Group_ID.Value)))).OrderBy(d => d.Name).ToList();
                }
                else if (devValues.Count > 0 && devGroupValues.Count <= 0)
                {
                    newListData = (lstData.Where(d => devValues.Contains(d.ID))).OrderBy(d => d.Name).ToList();
                }
                else if (devValues.Count <= 0 && devGroupValues.Count > 0)
                {
                    if (!(devGroupValues.Contains(0))) //there is permission for group ungroup 
                        newListData = (lstData.Where(d => d.Group_ID != null && devGroupValues.Contains(d.Group_ID.Value))).OrderBy(d => d.Name).ToList();
                    else
                        newListData = (lstData.Where(d => (d.Group_ID == null || devGroupValues.Contains(d.Group_ID.Value)))).OrderBy(d => d.Name).ToList();
                }
                else
                {
                    // No device or group permission yields an empty list.
                    newListData = new List<Device>();
                }
                return newListData;
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetAllAssignedDevices: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }
        /// <summary>
        /// Returns every active device with a null Group_ID, ordered by Name; no permission filter
        /// is applied.
        /// </summary>
        public IList<Device> GetUngroupDevices(int nUserId, DateTime dt)
        {
            try
            {
                InitializeDataAccess();
                var qDevices = _objLnkDataAccess.GetTable<Device>().Where(dv => dv.Group_ID == null && (dv.Flag == true || dv.Flag == null)).OrderBy(dv => dv.Name);
                IList<Device> lstData = qDevices.ToList();
                return lstData;
            }
            catch (Exception e)
            {
                _objMainLogging.Error("Error at MiveRio.GetUngroupDevices: " + e.Message + " " + e.StackTrace);
                throw new FaultException(new FaultReason(e.Message), new FaultCode("DataReadError"));
            }
        }
        public Device GetDeviceByName(string sName)
        {
            try
            {
                InitializeDataAccess();
                // SingleOrDefault throws when two active devices share the name, and that surfaces
                // as a DataReadError fault; no match returns null.
                Device dev = _objLnkDataAccess.GetTable<Device>().Where(dv => dv.Name == sName && (dv.Flag == true || dv.Flag == null)).SingleOrDefault();
                if (dev != null)
                    return dev;
                else
                    return null;
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetDeviceByName: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }
    }
}

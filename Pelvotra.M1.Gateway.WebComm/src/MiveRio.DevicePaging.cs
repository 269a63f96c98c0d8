/*
 * Returns pages of devices and device groups that a user may see. Each method first resolves the
 * user through AccountAdmin_AccountID: a positive account ID selects rows of that account, and
 * otherwise the ID lists from GetDeviceIDPermissions and GetDeviceGroupIDPermissions decide what
 * is visible. Results are ordered by Name before Skip and Take, so a given startRow always points
 * into the same sequence. The since-last-modified variants also require DateTimeLastModified to be
 * strictly later than lastModified. InitializeDataAccess runs before _objLnkDataAccess is used,
 * and any failure is logged and rethrown as a FaultException with code DataReadError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.ServiceModel;
using System.ServiceModel.Web;
using Pelvotra.M1.Core;
using Pelvotra.M1.Security;
using Pelvotra.M1.Communication;
using System.ServiceModel.Activation;
using System.Data.Linq;


namespace Pelvotra.M1.Gateway.WebComm
{
    public partial class MiveRio : IDeviceService, IDeviceGroupService, ILocationReportService, IRL_Modem_Device_Service, ISystemService, IZoneService, ICustomLandmark, IServerComponentService, IAPNService, IMsgService, IDeviceAnalogFuelSetup
    {
        #region Device Service implementation

        /// <summary>
        /// Gets the device page since last modified and which is paged.
        /// </summary>
        /// <param name="nUserId">The N user id.</param>
        /// <param name="startRow">The start row.</param>
        /// <param name="length">The length.</param>
        /// <param name="lastModified">The last modified.</param>
        /// <returns></returns>
        public IList<Device> GetDeviceSinceLastModified(int nUserId, int startRow, int length, DateTime lastModified)
        {
            List<Device> lstDevice = new List<Device>();
            // Must run before the try block reads _objLnkDataAccess.
            InitializeDataAccess();

            try
            {
                // A positive value means the user administers that account and sees all of its
                // devices; zero or less falls through to device and group permissions.
                int nAccountID = AccountAdmin_AccountID(nUserId);
                if (nAccountID > 0)
                {
                    // A Flag of true or null counts as active, and false rows are left out.
                    // Ordering by Name before Skip/Take fixes page boundaries, e.g. startRow 20
                    // with length 10 yields the 21st to 30th matching device by name.
                    IList<Device> lstDevices = _objLnkDataAccess.Devices.Where(
                        d => (d.Flag == true || d.Flag == null)
                         && d.Account_ID == nAccountID
                         && d.DateTimeLastModified > lastModified
                        ).OrderBy(d => d.Name).Skip(startRow).Take(length).ToList();

                    return lstDevices;

                }
                else
                {
                    List<Int32> deviceIds = GetDeviceIDPermissions(nUserId).ToList();
                    List<Int32> deviceGroupIds = GetDeviceGroupIDPermissions(nUserId).ToList();
                    // A group ID of 0 in the permission list opens the branch that also admits
                    // ungrouped devices and devices in group 0.
                    if (deviceGroupIds.Contains(0))
                    {
                        // A device must pass two tests. First, it is ungrouped, in group 0, or its
                        // own ID is permitted. Second, it is ungrouped or its group is permitted.
                        // So a permitted device in an unlisted group is excluded, and so is a
                        // device in a listed nonzero group unless its own ID is permitted.
                        lstDevice = _objLnkDataAccess.Devices.Where(d => (d.Flag == true || d.Flag == null)
                            && (d.Group_ID == null || d.Group_ID == 0 || deviceIds.Contains(d.ID))
                            && ((d.Group_ID == null || d.Group_ID != null && deviceGroupIds.Contains(d.Group_ID.Value))
                            && (d.DateTimeLastModified > lastModified))).OrderBy(d => d.Name).Skip(startRow).Take(length).ToList();
                    }
                    else
                    {
                        // Without group 0, a device qualifies when its own ID or its group's ID is
                        // permitted, so an ungrouped device needs an explicit device permission.
                        lstDevice = _objLnkDataAccess.Devices.Where(d => (d.Flag == true || d.Flag == null) && ((deviceIds.Contains(d.ID)
                            || (d.Group_ID != null && deviceGroupIds.Contains(d.Group_ID.Value)))
                            && (d.DateTimeLastModified > lastModified))).OrderBy(d => d.Name).Skip(startRow).Take(length).ToList();

                    }
                }
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetDeviceSinceLastModified: " + ex.Message + " " + ex.StackTrace);
                // The fault carries only the exception message; the stack trace is written to the
                // log alone.
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
            return lstDevice;
        }
        #endregion

        #region Device Group Service implmentation
        #region public methods

        /// <summary>
        /// Returns one page of device groups the user can see, ordered by name, with no
        /// modification-date filter.
        /// </summary>
        public IList<Device_Group> GetDeviceGroupPage(int nUserId, int startRow, int length)
        {
            InitializeDataAccess();
            IList<Device_Group> lstDeviceGroup = new List<Device_Group>();

            try
            {
                int nAccountID = AccountAdmin_AccountID(nUserId);
                if (nAccountID > 0)
                {
                    // The SQL returns every group of the account, and the ordering and paging then
                    // run in memory over those rows, not in the database.
                    lstDeviceGroup = _objLnkDataAccess.ExecuteQuery<Device_Group>("SELECT * FROM Device_Group WHERE (Device_Group.Account_ID IS NOT NULL AND Device_Group.Account_ID = {0})", nAccountID).OrderBy(d => d.Name).Skip(startRow).Take(length).ToList();
                    return lstDeviceGroup;
                }
                else
                {
                    List<Int32> deviceGroupIds = GetDeviceGroupIDPermissions(nUserId).ToList();
                    List<Int32> deviceIds = GetDeviceIDPermissions(nUserId).ToList();
                    // Groups that hold individually permitted devices are added, so a user with
                    // device-level access also sees those devices' groups.
                    if (deviceIds.Count > 0)
                    {
                        List<Int32> deviceGroups = new List<Int32>();
                        // Only groups not already permitted are taken. Several devices in one
                        // group yield that group ID more than once, which does not change the
                        // Contains test below.
                        deviceGroups = (from device in _objLnkDataAccess.Devices
                                        where deviceIds.Contains(device.ID) && device.Group_ID != null && !deviceGroupIds.Contains(device.Group_ID.Value)
                                        select device.Group_ID.Value).ToList();

                        deviceGroupIds.AddRange(deviceGroups);
                    }

                    // An empty deviceGroupIds list matches no group and gives an empty page.
                    lstDeviceGroup = _objLnkDataAccess.Device_Groups.Where(dg => deviceGroupIds.Contains(dg.ID)).OrderBy(d => d.Name).Skip(startRow).Take(length).ToList();
                }
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetDeviceGroupPage: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
            return lstDeviceGroup;
        }

        /// <summary>
        /// Gets the device group page since last modified and which is paged.
        /// </summary>
        /// <param name="nUserId">The N user id.</param>
        /// <param name="startRow">The start row.</param>
        /// <param name="length">The length.</param>
        /// <param name="lastModified">The last modified.</param>
        /// <returns></returns>
        public IList<Device_Group> GetDeviceGroupSinceLastModified(int nUserId, int startRow, int length, DateTime lastModified)
        {
            // Returned as is only if a branch below does not replace it; every branch assigns or
            // returns its own list.
            List<Device_Group> lstDeviceGroup = new List<Device_Group>();
            InitializeDataAccess();

            try
            {
                int nAccountID = AccountAdmin_AccountID(nUserId);
                if (nAccountID > 0)
                {
                    // The date filter, ordering and paging run in memory over all the account's
                    // groups returned by the SQL.
                    lstDeviceGroup = _objLnkDataAccess.ExecuteQuery<Device_Group>("SELECT * FROM Device_Group WHERE (Device_Group.Account_ID IS NOT NULL AND Device_Group.Account_ID = {0})", nAccountID).Where(dg => dg.DateTimeLastModified > lastModified).OrderBy(d => d.Name).Skip(startRow).Take(length).ToList();
                    return lstDeviceGroup;
                }
                else
                {
                    List<Int32> deviceGroupIds = GetDeviceGroupIDPermissions(nUserId).ToList();
                    List<Int32> deviceIds = GetDeviceIDPermissions(nUserId).ToList();
                    if (deviceIds.Count > 0)
                    {
                        List<Int32> deviceGroups = new List<Int32>();
                        // A group is added through its devices only when the device itself changed
                        // after lastModified.
                        deviceGroups = (_objLnkDataAccess.Devices.Where(
                            d => deviceIds.Contains(d.ID)
                            && d.Group_ID != null
                            && !deviceGroupIds.Contains(d.Group_ID.Value)
                            && d.DateTimeLastModified > lastModified)).Select(d => d.Group_ID.Value).ToList();

                        deviceGroupIds.AddRange(deviceGroups);
                    }

                    // A group must also have its own DateTimeLastModified after lastModified. So a
                    // changed device inside an unchanged group does not bring that group back.
                    lstDeviceGroup = _objLnkDataAccess.Device_Groups.Where(dg => deviceGroupIds.Contains(dg.ID) && dg.DateTimeLastModified > lastModified).OrderBy(d => d.Name).Skip(startRow).Take(length).ToList();
                }
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetDeviceGroupSinceLastModified: " + ex.Message + " " + ex.StackTrace);
                // Same DataReadError fault as the other readers, so callers handle one fault code
                // for all paging calls.
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
            return lstDeviceGroup;
        }
        #endregion
        #endregion
    }
}

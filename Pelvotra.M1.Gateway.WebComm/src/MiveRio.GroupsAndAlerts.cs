/*
 * Looks up devices by phone number, lists and clears alert flags on location reports, maintains
 * device groups, and pages an asset's location reports across several data contexts.
 * GetAllDeviceGroups merges the groups of devices the user can see with groups granted through
 * permission rows from the security context. Group writes submit _objLnkDataAccess before
 * _objLnkCommDataAccess. UpdateDeviceGroup then grants the account admin group a stored permission
 * on the edited group through TMSecurityService. GetLocationReportAsset walks the contexts that
 * GetLocationReportDataAccess returns for a date range, moving the start row past each context's
 * row count until enough rows are gathered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Web;
using System.ServiceModel;
using System.Data.Linq;
using Pelvotra.M1.Core;
using System.Security.Permissions;
using System.Net.Mail;
using System.DirectoryServices.AccountManagement;
using NLog;
using Pelvotra.M1.Communication;
using Pelvotra.M1.Security;
using Pelvotra.M1.Configuration;

namespace Pelvotra.M1.Gateway.WebComm
{
    public partial class MiveRio : IDeviceService, IDeviceGroupService, ILocationReportService,
                                 IRL_Modem_Device_Service, ISystemService, IZoneService, ICustomLandmark,
                                 IServerComponentService, IAPNService, IMsgService, IDeviceAnalogFuelSetup
    {
        public Device GetDeviceByPhone(string sPhone)
        {
            try
            {
                InitializeDataAccess();
                Device lstDev = null;
                string sPhoneCompare = sPhone;
                // A number longer than nine characters drops its first two characters and is
                // matched against the end of Mobile_No, e.g. 0712345678 is compared as 12345678.
                // The untrimmed input is also searched for inside IMEI.
                if (sPhoneCompare.Length > 9)
                {
                    sPhoneCompare = sPhoneCompare.Substring(2);
                    lstDev = (from d in _objLnkDataAccess.Devices
                              where (d.Mobile_No.EndsWith(sPhoneCompare) || d.IMEI.Contains(sPhone))
                              && (d.Flag == true || d.Flag == null)
                              select d).FirstOrDefault();
                }
                else
                {
                    // Numbers of nine characters or fewer must equal Mobile_No exactly.
                    lstDev = (from d in _objLnkDataAccess.Devices
                              where d.Mobile_No == sPhoneCompare
                              && (d.Flag == true || d.Flag == null)
                              select d).FirstOrDefault();
                }
                // Null here means no active device matched; the first match wins when several do.
                if (lstDev != null)
                    return lstDev;
                return null;
            }
            catch (Exception e)
            {
                _objMainLogging.Error("Error at MiveRio.GetDeviceByPhone: " + e.Message + " " + e.StackTrace);
                throw new FaultException(new FaultReason(e.Message), new FaultCode("DataReadError"));
            }
        }


        /// <summary>
        /// Returns each device ID that has at least one location report with AlertFlag set, each ID
        /// once.
        /// </summary>
        public int[] DeviceIDsWithAlerts(int nUserId)
        {
            try
            {
                InitializeDataAccess();
                var DeviceIDs =
                    (from i in _objLnkDataAccess.LocationReports where i.AlertFlag == true select i.Device_ID).Distinct();
                return DeviceIDs.ToArray<int>();
            }
            catch(Exception e)
            {
                _objMainLogging.Error("Error at MiveRio.DeviceIDsWithAlerts: " + e.Message + " " + e.StackTrace);
                throw e;
            }
        }

        /// <summary>
        /// Clears every alert flag of the device in one submit. It returns true on success and
        /// raises a fault on error, so it never returns false.
        /// </summary>
        public bool ClearDeviceAlerts(int DeviceID)
        {
            try
            {
                InitializeDataAccess();
                // The foreach enumerates this query and loads all matching reports before their
                // flags change.
                var alertReports = from lrs in _objLnkDataAccess.LocationReports where ((lrs.AlertFlag == true) && (lrs.Device_ID == DeviceID)) select lrs;
                foreach (var ob in alertReports) { ob.AlertFlag = false; }
                _objLnkDataAccess.SubmitChanges();
                return true;
            }
            catch (Exception e)
            {
                _objMainLogging.Error("Error at MiveRio.ClearDeviceAlerts: " + e.Message + " " + e.StackTrace);
                throw new FaultException(new FaultReason(e.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Delegates to ClearDeviceAlerts for the same device.
        /// </summary>
        public bool ClearDeviceAlertsByUser(int DeviceID, int UserID)
        {
            return ClearDeviceAlerts(DeviceID);
        }

        public int[] AssetIDsWithAlerts(int nUserID)
        {
            try
            {
                InitializeDataAccess();
                // Reports without an AssetId are filtered out before Value is read, so the
                // projection cannot fail on null.
                var DeviceIDs =
                    (from i in _objLnkDataAccess.LocationReports where i.AlertFlag == true && i.AssetId != null select i.AssetId.Value).Distinct();
                if (DeviceIDs != null)
                {
                    return DeviceIDs.ToArray<int>();
                }
                else
                {
                    return null;
                }
            }
            catch (Exception e)
            {
                _objMainLogging.Error("Error at MiveRio.AssetIDsWithAlerts: " + e.Message + " " + e.StackTrace);
                throw e;
            }
        }


        public bool ClearAssetAlerts(int AssetID)
        {
            try
            {
                InitializeDataAccess();
                // Comparing the nullable AssetId with AssetID skips reports that have no asset.
                var alertReports = from lrs in _objLnkDataAccess.LocationReports where ((lrs.AlertFlag == true) && (lrs.AssetId == AssetID)) select lrs;
                foreach (var ob in alertReports) { ob.AlertFlag = false; }
                _objLnkDataAccess.SubmitChanges();
                return true;
            }
            catch (Exception e)
            {
                _objMainLogging.Error("Error at MiveRio.ClearAssetAlerts: " + e.Message + " " + e.StackTrace);
                throw new FaultException(new FaultReason(e.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Builds the user's visible groups from two sources: the groups of the devices
        /// GetAllDevices returns, and groups granted through permissions. A group found in both is
        /// listed once.
        /// </summary>
        public IList<Device_Group> GetAllDeviceGroups(int nUserID)
        {
            try
            {
                InitializeDataAccess();
                int accountid = AccountAdmin_AccountID(nUserID);
                var previousdevices = GetAllDevices(nUserID, DateTime.Now);

                var devicegroups = previousdevices.Select(d => d.Group_ID).Distinct().ToList();
                // Null group IDs are removed so the IN list holds only real IDs. With none left,
                // the query below is skipped.
                devicegroups.RemoveAll(item => item.HasValue == false);
                var olddevgroups = new List<Device_Group>();
                if (devicegroups.Count > 0)
                {
                    olddevgroups = _objLnkDataAccess.ExecuteQuery<Device_Group>(
                        "SELECT * FROM Device_Group WHERE Device_Group.ID IN (" +
                        string.Join(",", devicegroups) +
                        ") ORDER BY Device_Group.Name").ToList();
                }

                //Aditional groups from ExtraDeviceGroupAccess
                //----------------------------------------------
                string sExtraDeviceGroupAccessQuery =
                    @"SELECT * from Permission WHERE Access_ID IN (
                                    SELECT Access_ID FROM RL_UserGroup_Permission WHERE
                                    UserGroup_ID in (SELECT UserGroup_ID FROM RL_USER_USERGROUP WHERE UserID = " +
                    nUserID.ToString() + ")) and (Access_Type = 4 OR Access_Type = 5)";
                // Reads Permission rows reached through the user's user groups, limited to
                // Access_Type 4 and 5.
                List<Permission> extraDeviceGroupAccess =
                    _objLnkSecurity.ExecuteQuery<Permission>(sExtraDeviceGroupAccessQuery).ToList();
                List<string> acceptDeviceGrps = new List<string>();
                if (extraDeviceGroupAccess != null)
                {
                    // Only type 5 rows are kept, and their Access_Value strings are later used as
                    // Device_Group IDs.
                    acceptDeviceGrps = (from ex in extraDeviceGroupAccess
                                        where ((ex.Access_Type == 5))
                                        select ex.Access_Value).ToList();
                }

                List<Device_Group> devgroups = new List<Device_Group>();
                // With account ID 0, only the permitted group IDs are loaded, passed as numbered
                // parameters; e.g. three values give IN ({0},{1},{2}).
                if (accountid == 0)
                {
                    // Using custom SQL query (Convert Char to Int32
                    if (acceptDeviceGrps.Count > 0)
                    {
                        devgroups = _objLnkDataAccess.ExecuteQuery<Device_Group>(
                            "SELECT * FROM Device_Group WHERE Device_Group.ID IN (" +
                            string.Join(",", acceptDeviceGrps.Select((s, i) => "{" + i + "}")) + ")",
                            acceptDeviceGrps.Cast<object>().ToArray()).ToList();
                    }
                }
                else
                {
                    // With an account, any type 5 permission adds every group of that account, not
                    // just the listed IDs.
                    if (acceptDeviceGrps.Count > 0)
                    {
                        // All device groups for accountid
                        devgroups = _objLnkDataAccess.ExecuteQuery<Device_Group>(
                            "SELECT * FROM Device_Group WHERE (Device_Group.Account_ID IS NOT NULL AND Device_Group.Account_ID = " + accountid +
                            ")").ToList();
                    }
                }
                // Device-derived groups come first, in name order. Permission groups are appended
                // only when their ID is not already present.
                List<Device_Group> final = olddevgroups.ToList<Device_Group>();
                var groupids = final.Select(s => s.ID).ToList();

                foreach (Device_Group dg in devgroups)
                {
                    if (!groupids.Contains(dg.ID))
                        final.Add(dg);
                }

                return final;
            }
            catch (Exception e)
            {
                _objMainLogging.Error("Error at MiveRio.GetAllDeviceGroups: " + e.Message + " " + e.StackTrace);
                throw new FaultException(new FaultReason(e.Message), new FaultCode("DataReadError"));
            }
        }

        public void UpdateDeviceGroup(Device_Group devGroup)
        {
            try
            {
                InitializeDataAccess();
                // If no group has this ID, nothing is changed, but both contexts are still
                // submitted.
                Device_Group devGrpForEdit = _objLnkDataAccess.Device_Groups.Where(vg => vg.ID == devGroup.ID).FirstOrDefault();
                if (devGrpForEdit != null)
                {
                    devGrpForEdit.Name = devGroup.Name;
                    devGrpForEdit.IconFile = devGroup.IconFile;
                    devGrpForEdit.Description = devGroup.Description;
                    // DateTimeLastModified and Account_ID are taken from the caller, not computed
                    // here.
                    devGrpForEdit.DateTimeLastModified = devGroup.DateTimeLastModified;
                    devGrpForEdit.Account_ID = devGroup.Account_ID;
                }
                // FailOnFirstConflict stops at the first concurrency conflict and throws, which
                // ends in a DataReadError fault.
                _objLnkDataAccess.SubmitChanges(ConflictMode.FailOnFirstConflict);

                _objLnkCommDataAccess.SubmitChanges();

                //Adding permissions on custom device group to account admin group -->

                if (devGrpForEdit != null && devGrpForEdit.Account_ID != null)
                {
                    // Only groups with a positive Account_ID get the admin permission.
                    if (devGrpForEdit.Account_ID.Value > 0)  // Should not be done for Common Device Groups
                    {
                        TMSecurityService ob = new TMSecurityService();

                        // Finds the admin user group of the same account; without one, no
                        // permission is granted.
                        var accountadmingroup =
                            (from grp in _objLnkSecurity.User_Groups where grp.IsAccountAdminGroup == true && grp.Account_ID == devGrpForEdit.Account_ID select grp).FirstOrDefault();
                        if (accountadmingroup != null)
                        {
                            // Looks for a type 6 permission whose Access_Value is the group ID as
                            // text. If none exists, nothing is inserted.
                            var px =
                                (from p in _objLnkSecurity.Permissions
                                 where ((p.Access_Value == devGrpForEdit.ID.ToString()) && (p.Access_Type == 6))
                                 select p).FirstOrDefault();
                            if (px != null)
                            {
                                ob.InsertGroupPermission(px.Access_ID, accountadmingroup.User_Group_ID);
                            }
                        }
                    }
                }
                //<-- end of Adding permissions on custom device group to account admin group
            }
            catch (Exception e)
            {
                _objMainLogging.Error("Error at MiveRio.UpdateDeviceGroup: " + e.Message + " " + e.StackTrace);
                throw new FaultException(new FaultReason(e.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Inserts the caller's object and returns it after the submit. The SysLog entry, event
        /// 9103 with the group name, is written only after the group is stored.
        /// </summary>
        public Device_Group AddDeviceGroup(Device_Group dev)
        {
            try
            {
                InitializeDataAccess();
                _objLnkDataAccess.Device_Groups.InsertOnSubmit(dev);
                _objLnkDataAccess.SubmitChanges(ConflictMode.FailOnFirstConflict);
                SysLog oSysLogEntry = new SysLog();
                oSysLogEntry.EventDateTime = System.DateTime.Now;
                oSysLogEntry.EventID = 9103;
                oSysLogEntry.Parameters = dev.Name;
                _objLnkCommDataAccess.SysLogs.InsertOnSubmit(oSysLogEntry);
                _objLnkCommDataAccess.SubmitChanges();

                return dev;
            }
            catch (Exception e)
            {
                _objMainLogging.Error("Error at MiveRio.AddDeviceGroup: " + e.Message + " " + e.StackTrace);
                throw new FaultException(new FaultReason(e.Message), new FaultCode("DataReadError"));
            }
        }

        public void DeleteDeviceGroup(Device_Group devGroup)
        {
            try
            {
                InitializeDataAccess();
                // Every device in the group is detached before the group row is deleted.
                var objdevInGroup =
                    (from d in _objLnkDataAccess.Devices where d.Group_ID == devGroup.ID select d);
                foreach (Device objActDev in objdevInGroup)
                {
                    objActDev.Group_ID = null;
                }
                // This first submit leaves the devices ungrouped even if the group is then not
                // found or its deletion fails.
                _objLnkDataAccess.SubmitChanges();
                Device_Group objActVG = _objLnkDataAccess.Device_Groups.Where(vg => vg.ID == devGroup.ID).FirstOrDefault();
                if (objActVG != null)
                {
                    _objLnkDataAccess.Device_Groups.DeleteOnSubmit(objActVG);

                    SysLog oSysLogEntry = new SysLog();
                    oSysLogEntry.EventDateTime = System.DateTime.Now;
                    oSysLogEntry.EventID = 9105;
                    oSysLogEntry.Parameters = devGroup.Name;
                    _objLnkCommDataAccess.SysLogs.InsertOnSubmit(oSysLogEntry);
                    // The SysLog entry, event 9105 with the group name, is submitted before the
                    // group deletion itself.
                    _objLnkCommDataAccess.SubmitChanges();
                    _objLnkDataAccess.SubmitChanges();
                }
            }
            catch (Exception e)
            {
                _objMainLogging.Error("Error at MiveRio.DeleteDeviceGroup: " + e.Message + " " + e.StackTrace);
                throw e;
            }
        }

        /// <summary>
        /// nStartRow is an offset across all contexts for the range, not within a single one.
        /// </summary>
        public IList<LocationReport> GetLocationReportAsset(int AssetID, int nStartRow, int nNumberOfRecords, DateTime dtStart, DateTime dtEnd)
        {
            try
            {
                // Gets the contexts to read for dtStart to dtEnd; each may hold part of the
                // asset's reports.
                List<LINQ_SQL_CoreDataContext> objLnkCoreDataContexts = GetLocationReportDataAccess(dtStart, dtEnd);
                List<LocationReport> objLocationReports = new List<LocationReport>();
                int nNumberOfRecordsExit = nNumberOfRecords;

                if (objLnkCoreDataContexts.Count == 1)
                {
                    // With one context, the page is read directly with the caller's start and
                    // length.
                    IList<LocationReport> objLocationReportsSelected = GetLocationReportAssetStatic(AssetID, nStartRow, nNumberOfRecords, dtStart, dtEnd, objLnkCoreDataContexts.FirstOrDefault());
                    objLocationReports.AddRange(objLocationReportsSelected);
                }
                else
                {
                    foreach (LINQ_SQL_CoreDataContext objActCDC in objLnkCoreDataContexts)
                    {
                        // Counts the asset's rows in this context to see whether the offset
                        // reaches into it.
                        int nRowCount = GetTotalRecordsLocationReportsAssetStatic(AssetID, dtStart, dtEnd, objActCDC);
                        // E.g. start row 120 with 100 rows here gives nDiff -20, so this context
                        // is skipped and the next one starts at row 20.
                        int nDiff = nRowCount - nStartRow;

                        if (nDiff > 0)
                        {
                            IList<LocationReport> objLocationReportsSelected = GetLocationReportAssetStatic(AssetID, nStartRow, nNumberOfRecords, dtStart, dtEnd, objActCDC);
                            // The remaining wanted count shrinks by what this context supplied, so
                            // later contexts fetch only the rest.
                            nNumberOfRecords -= objLocationReportsSelected.Count;
                            objLocationReports.AddRange(objLocationReportsSelected);
                            // Once enough rows are gathered they are sorted newest first and the
                            // loop ends. If the contexts run out first, the partial list is
                            // returned in context order, unsorted.
                            if (objLocationReports.Count >= nNumberOfRecordsExit)
                            {
                                objLocationReports = objLocationReports.OrderByDescending(x => x.DateTime_Actual).ToList();
                                break;
                            }
                        }

                        // After the context that supplied rows, the offset drops to zero here, so
                        // the contexts after it are read from their first row.
                        nStartRow -= nRowCount;
                        if (nStartRow < 0)
                        {
                            nStartRow = 0;
                        }
                    }
                }

                return objLocationReports;
            }
            catch (Exception e)
            {
                _objMainLogging.Error("Error at MiveRio.GetLocationReportAsset: " + e.Message + " " + e.StackTrace);
                throw new FaultException(new FaultReason(e.Message), new FaultCode("DataReadError"));
            }
        }
    }
}

/*
 * Serves device records for the service. It reads the devices a user may see, either the whole
 * account for an account admin or those granted through group permissions. It updates devices one
 * at a time or in batches, adds devices while reusing an existing row with a matching IMEI, and
 * fetches a device by ID. Device rows live in _objLnkDataAccess, permissions and user groups in
 * _objLnkSecurity, and audit rows in _objLnkCommDataAccess. Most methods call InitializeDataAccess
 * before touching these contexts. Adds and updates write SysLog events 9101 and 9102 and tie the
 * device's Access_Type 4 permission to user groups, and any exception is logged and rethrown as a
 * FaultException with code DataReadError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pelvotra.M1.Configuration;
using Pelvotra.M1.Communication;
using Pelvotra.M1.Core;
using Pelvotra.M1.Security;
using System.ServiceModel;
using System.Data.Linq;
using System.ServiceModel.Description;
using Pelvotra.M1.Business;

namespace Pelvotra.M1.Gateway.WebComm
{
    public partial class MiveRio : IDeviceService, IDeviceGroupService, ILocationReportService
                            , IRL_Modem_Device_Service
                            , ISystemService
                            , IZoneService, ICustomLandmark
                            , IServerComponentService
                            , IAPNService
                            , IMsgService, IDeviceAnalogFuelSetup {
        #region IDeviceService Members

        /// <summary>
        /// Returns all the device that is flaged as valid
        /// </summary>
        public IList<Device> GetAllDevices(int nUserId, DateTime dt)
        {
            try
            {
                InitializeDataAccess();
                // A positive result means the user administers an account, and the account branch
                // returns before any permission lookup runs.
                int nAccountID = AccountAdmin_AccountID(nUserId);
                //Check For Account First
                IList<Device> objDevices;
                // Devices with Flag true or null count as valid here, and Flag false hides a
                // device from this list.
                if (nAccountID > 0)
                {
                   
                    objDevices = (from d in _objLnkDataAccess.Devices
                                  where (d.Flag == true || d.Flag == null) && d.Account_ID == nAccountID
                                  orderby d.Name 
                                  select d).ToList();

                    return objDevices;
                }

                // Non-admin path: every valid device is loaded into memory, then narrowed by the
                // user's permissions.
                objDevices = null;

                // Action: Get user group
                
                var check = (from d in _objLnkDataAccess.Devices
                             where (d.Flag == true || d.Flag == null)
                            select d).ToList();

                // Collects the permissions of every group the user belongs to, keeping Access_Type
                // 4 (Access_Value is a device ID) and 5 (Access_Value is a device group ID).
                string strSQL = @"SELECT * from Permission WHERE Access_ID IN (
                                    SELECT Access_ID FROM RL_UserGroup_Permission WHERE
                                    UserGroup_ID in (SELECT UserGroup_ID FROM RL_USER_USERGROUP WHERE UserID = " + nUserId.ToString() + ")) and (Access_Type = 4 OR Access_Type = 5)";



                var testPermissions = _objLnkSecurity.ExecuteQuery<Permission>(strSQL).ToList();

                // int.Parse throws on a non-numeric Access_Value, and the catch turns that into a
                // DataReadError fault.
                IList<int> devValues = testPermissions.Where(pa => pa.Access_Type == 4 && pa.Access_Value != null).Select(pa => int.Parse(pa.Access_Value)).ToList();
                IList<int> devGroupValues = testPermissions.Where(pa => pa.Access_Type == 5 && pa.Access_Value != null).Select(pa => int.Parse(pa.Access_Value)).ToList();

                if (devValues.Count > 0 && devGroupValues.Count > 0)
                {
                    // A group value of 0 also admits devices with no Group_ID. For example,
                    // devValues {7} and devGroupValues {0,3} return device 7, every device in
                    // group 3 and every ungrouped device.
                    if (!(devGroupValues.Contains(0)))
                        objDevices = check.Where(d => (devValues.Contains(d.ID) || (d.Group_ID != null && devGroupValues.Contains(d.Group_ID.Value)))).OrderBy(d => d.Name).ToList();
                    else
                        objDevices = check.Where(d => (devValues.Contains(d.ID) || (d.Group_ID != null && devGroupValues.Contains(d.Group_ID.Value)) || d.Group_ID == null)).OrderBy(d => d.Name).ToList();
                }
                else if (devValues.Count > 0 && devGroupValues.Count <= 0)
                {
                    objDevices = check.Where(d => devValues.Contains(d.ID)).OrderBy(d => d.Name).ToList();
                }
                else if (devValues.Count <= 0 && devGroupValues.Count > 0)
                {
                    if (!(devGroupValues.Contains(0)))
                        objDevices = check.Where(d => (d.Group_ID != null && devGroupValues.Contains(d.Group_ID.Value))).OrderBy(d => d.Name).ToList();
                    else
                        objDevices = check.Where(d => (d.Group_ID != null && devGroupValues.Contains(d.Group_ID.Value)) || d.Group_ID == null).OrderBy(d => d.Name).ToList();
                }
                else
                {
                    // A user with no type 4 or 5 permissions gets an empty list rather than null.
                    objDevices = new List<Device>();
                }

                return objDevices;
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetAllDevices: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }

        }

        /// <summary>
        /// Returns all the devices that are enabled
        /// </summary>
        public IList<Device> GetAllEnabledDevices(int nUserId, DateTime dt)
        {
            try
            {
                InitializeDataAccess();

                // Filters only on Enabled, so the result takes no account of Flag, the account or
                // the user's permissions.
                var allEnabledDevices = (from dv in _objLnkDataAccess.GetTable<Device>()
                                         where dv.Enabled == true select dv);

                IList<Device> lstAllEnabledDevices = allEnabledDevices.ToList();
                
                return lstAllEnabledDevices;
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetAllEnabledDevices: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        public bool UpdateDevice(Device dev)
        {
            bool bSuccess = false;
            try
            {
                InitializeDataAccess();
                // The stored row is loaded and modified in place, so SubmitChanges writes only the
                // changed columns.
                Device storedDevice = (from dv in _objLnkDataAccess.GetTable<Device>()
                               where dv.ID == dev.ID
                               select dv).FirstOrDefault<Device>();
                // An unknown ID returns false without throwing, and UpdateDevices relies on that
                // to stop its loop.
                if (storedDevice == null)
                    return bSuccess;
                storedDevice.Accel_Force = dev.Accel_Force;
                storedDevice.Name = dev.Name;
                storedDevice.IMEI = dev.IMEI;
                storedDevice.DateTimeLastModified = DateTime.Now;
                storedDevice.Decel_Force = dev.Decel_Force;
                storedDevice.Firmware = dev.Firmware;
                // A Group_ID of -1 from the caller means remove the device from its group.
                if (dev.Group_ID == -1)
                    storedDevice.Group_ID = null;
                else
                    storedDevice.Group_ID = dev.Group_ID;
                // Nullable settings such as TimeZone, speed-end and idle values are overwritten
                // only when the caller supplies them, and the other fields are copied
                // unconditionally, nulls included.
                if (dev.TimeZone != null)
                    storedDevice.TimeZone = dev.TimeZone;
                storedDevice.IsAcceleration = dev.IsAcceleration;
                storedDevice.IsDeceleration = dev.IsDeceleration;
                storedDevice.IsIgnition = dev.IsIgnition;
                storedDevice.IsMotionAlarm = dev.IsMotionAlarm;
                storedDevice.IsPeriodicFind = dev.IsPeriodicFind;
                storedDevice.IsPeriodicM2M = dev.IsPeriodicM2M;
                storedDevice.IsPower = dev.IsPower;
                storedDevice.IsSensorOff = dev.IsSensorOff;
                storedDevice.IsSensorOn = dev.IsSensorOn;
                storedDevice.IsSpeed = dev.IsSpeed;
                if (dev.IsSpeedEnd != null)
                    storedDevice.IsSpeedEnd = dev.IsSpeedEnd;
                if (dev.Speed_TimeValue != null)
                    storedDevice.Speed_TimeValue = dev.Speed_TimeValue;
                storedDevice.IsTripReport = dev.IsTripReport;
                storedDevice.IsTripStart = dev.IsTripStart;
                storedDevice.IsZone = dev.IsZone;
                storedDevice.LD_Name = dev.LD_Name;
                storedDevice.LD_Version = dev.LD_Version;
                storedDevice.LF_Name = dev.LF_Name;
                storedDevice.LF_Version = dev.LF_Version;
                storedDevice.Mobile_No = dev.Mobile_No;
                storedDevice.Password = dev.Password;
                storedDevice.PF_Distance = dev.PF_Distance;
                storedDevice.PF_TimeValue = dev.PF_TimeValue;
                storedDevice.M2M_Distance = dev.M2M_Distance;
                storedDevice.M2M_TimeValue = dev.M2M_TimeValue;
                if (dev.IsIdleStart != null)
                    storedDevice.IsIdleStart = dev.IsIdleStart;
                if (dev.IsIdleEnd != null)
                    storedDevice.IsIdleEnd = dev.IsIdleEnd;
                if (dev.Idle_TimeValue != null)
                    storedDevice.Idle_TimeValue = dev.Idle_TimeValue;
                storedDevice.Speed_MaxValue = dev.Speed_MaxValue;
                storedDevice.Zone_DistanceValue = dev.Zone_DistanceValue;
                storedDevice.Zone_Name = dev.Zone_Name;
                storedDevice.Alerts = dev.Alerts;
                storedDevice.Flag = dev.Flag;
                storedDevice.APN = dev.APN;
                storedDevice.CustomInfo = dev.CustomInfo;
                storedDevice.CommMedium = dev.CommMedium;
                storedDevice.DeviceType = dev.DeviceType;
                storedDevice.Account_ID = dev.Account_ID;

                if (dev.OtherSettings != null)
                {
                    // Extra settings are merged with the stored value through
                    // DeviceExtraSettings.UpdateSettings rather than replaced.
                    storedDevice.OtherSettings = global::Pelvotra.M1.Core.DeviceExtraSettings.UpdateSettings(dev.OtherSettings, storedDevice.OtherSettings);
                }

                // The device changes are committed before the permission and log steps, so a
                // failure after this line does not undo the update.
                _objLnkDataAccess.SubmitChanges();
                #region permission fill

                // When the device belongs to an account, the account's admin group is linked to
                // the device's Access_Type 4 permission so admins keep access after a
                // reassignment.
                if (dev.Account_ID != null)
                {
                    if (dev.Account_ID.Value > 0)
                    {
                        TMSecurityService sec_serv = new TMSecurityService();
                        User_Group adminGrp = _objLnkSecurity.User_Groups.Where(grp => (grp.IsAccountAdminGroup == true && grp.Account_ID == dev.Account_ID)
                            ).FirstOrDefault();

                        if (adminGrp != null)
                        {
                            Permission pm = _objLnkSecurity.Permissions.Where(px => px.Access_Value == dev.ID.ToString() && px.Access_Type == 4).FirstOrDefault();

                            if (pm != null)
                            {
                                sec_serv.InsertGroupPermission(pm.Access_ID, adminGrp.User_Group_ID);
                            }
                        }
                    }
                }
                #endregion

                // Audit entry 9102 records the update under the device name.
                SysLog objSysLog = new SysLog();
                objSysLog.EventDateTime = DateTime.Now;
                objSysLog.EventID = 9102;
                objSysLog.Parameters = dev.Name;

                _objLnkCommDataAccess.SysLogs.InsertOnSubmit(objSysLog);
                _objLnkCommDataAccess.SubmitChanges();

                bSuccess = true;
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.UpdateDevice: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
            return bSuccess;
        }

        public IList<Device> UpdateDevices(List<Device> devs, string smsRegistrationFormat)
        {
            try
            {
                // Entries are processed in order, and rejections are reported through
                // OperationResult on the same objects that are returned.
                foreach (Device dev in devs)
                {
                    var checkDevice = GetDeviceByName(dev.Name);

                    // A name held by a different device ID rejects this entry, but the device can
                    // keep its own name.
                    if (checkDevice != null && checkDevice.ID != dev.ID)
                    {
                        dev.OperationResult = "Can't update device name. Name already exists.";
                        continue;
                    }

                    // Empty or "UNKNOWN" mobile numbers, compared case-insensitively, skip the
                    // uniqueness check, so many devices can share them.
                    if (!string.IsNullOrEmpty(dev.Mobile_No) && dev.Mobile_No.ToUpper() != "UNKNOWN")
                    {
                        var checkDeviceMobile = GetDeviceByPhone(dev.Mobile_No);

                        if (checkDeviceMobile != null && checkDeviceMobile.ID != dev.ID)
                        {
                            dev.OperationResult = "Can't update mobile number. Number already exists.";
                            continue;
                        }
                    }

                    // A device missing from the database ends the whole batch, so later entries
                    // are neither updated nor given an OperationResult.
                    if (!UpdateDevice(dev))
                        break;
                    
                    // Runs only after a successful update and records the modem IMEI binding for
                    // the device.
                    AddModemDeviceAssignment(dev.ID, dev.ModemImei_Binding);
                }

                return devs;
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.UpdateDevice: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        public Device AddDevice(Device dev, int nUserId)
        {
            try
            {
                InitializeDataAccess();
                TMSecurityService sec_serv = new TMSecurityService();
                dev.DateTimeCreated = DateTime.Now;
                dev.DateTimeLastModified = DateTime.Now;

                // A missing IMEI is stored as "UNKNOWN" and skips the duplicate search.
                if (dev.IMEI == null || (dev.IMEI != null && dev.IMEI.Length <= 0))
                {
                    dev.IMEI = "UNKNOWN";
                }
                else
                {
                    string strExistingDevCheckSQL = "SELECT * FROM Device WHERE IMEI like {0}";
                    string strImeiPattern;
                    // Long IMEIs are matched on their last 8 characters anywhere in the column.
                    // For example, "123456789012345" becomes "%89012345%", while shorter IMEIs are
                    // matched exactly with no wildcards.
                    if (dev.IMEI.Length > 8)
                    {
                        strImeiPattern = "%" + dev.IMEI.Substring(dev.IMEI.Length - 8) + "%";
                    }
                    else
                    {
                        strImeiPattern = dev.IMEI;
                    }

                    // The pattern goes in through the {0} placeholder, which ExecuteQuery sends as
                    // a query parameter.
                    var existingDevice = _objLnkDataAccess.ExecuteQuery<Device>(strExistingDevCheckSQL, strImeiPattern).FirstOrDefault();

                    // A matching row is revived instead of inserted: it is flagged valid and given
                    // the new name, number, password, group and account.
                    if (existingDevice != null)
                    {
                        existingDevice.Name = dev.Name;
                        existingDevice.Mobile_No = dev.Mobile_No;
                        existingDevice.Flag = true;
                        existingDevice.Password = dev.Password;
                        existingDevice.Group_ID = dev.Group_ID;
                        existingDevice.Account_ID = dev.Account_ID;

                        if (dev.TimeZone != null)
                            existingDevice.TimeZone = dev.TimeZone;

                        _objLnkDataAccess.SubmitChanges();
                    }

                    // A reused device returns here, so no new permission, group grant or 9101 log
                    // entry is created for it.
                    if (existingDevice != null)
                        return existingDevice;
                }

                if (dev.Mobile_No == null)
                    dev.Mobile_No = string.Empty;
                
                // The insert is submitted before dev.ID is written into the permission value.
                dev.Flag = true;
                _objLnkDataAccess.Devices.InsertOnSubmit(dev);
                _objLnkDataAccess.SubmitChanges();

                SysLog objSysLog = new SysLog();
                objSysLog.EventDateTime = DateTime.Now;
                objSysLog.EventID = 9101;
                objSysLog.Parameters = dev.Name;
                _objLnkCommDataAccess.SysLogs.InsertOnSubmit(objSysLog);
                _objLnkCommDataAccess.SubmitChanges();

                // An Access_Type 4 permission holds the device ID, the same form that
                // GetAllDevices reads back.
                Permission pm = new Permission();
                pm.Access_Type = 4;
                pm.Access_Value = dev.ID.ToString();
                _objLnkSecurity.Permissions.InsertOnSubmit(pm);
                // Submitted first so pm.Access_ID is available for the group grants below.
                _objLnkSecurity.SubmitChanges();
                int? nAccId = sec_serv.GetAccountID(nUserId);
                IList<RL_User_UserGroup> objUserGroups = sec_serv.GetGroupOfUser(nUserId);
                bool AdminGroupPermExist = false;
                // The device is granted to every group the creating user belongs to, and the loop
                // also notes whether any of those groups is an account-admin group.
                foreach (RL_User_UserGroup objRLUserGroup in objUserGroups)
                {
                    User_Group grp = sec_serv.GetGroup(objRLUserGroup.UserGroup_ID.Value);
                    if (grp != null)
                    {
                        if (grp.IsAccountAdminGroup != null && grp.IsAccountAdminGroup.Value && !AdminGroupPermExist)
                            AdminGroupPermExist = true;
                        sec_serv.InsertGroupPermission(pm.Access_ID, grp.User_Group_ID);
                    }
                }
                // If none of the user's groups was an account admin group, the account's main
                // admin group is granted the device as well.
                if (!AdminGroupPermExist && nAccId != null)
                {
                    User_Group adminGrp = sec_serv.GetMainAccountAdminGroup(nAccId.Value);
                    if (adminGrp != null)
                        sec_serv.InsertGroupPermission(pm.Access_ID, adminGrp.User_Group_ID);
                }


                return dev;
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.AddDevice: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
                
            }

        }

        public Device GetDeviceByID(int ID)
        {
            try
            {
                InitializeDataAccess();
                // SingleOrDefault returns null for a missing or Flag-false device and throws if
                // more than one row matches the ID.
                Device dev = (from dv in _objLnkDataAccess.GetTable<Device>()
                              where (dv.ID == ID && (dv.Flag == true || dv.Flag == null))
                              select dv).SingleOrDefault();
                if (dev != null)
                    return dev;
                else
                    return null;
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetDeviceByID: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }
        #endregion
    }
}

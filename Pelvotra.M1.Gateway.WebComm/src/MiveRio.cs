/*
 * Serves per-call WCF requests for device data and filters devices by what the requesting user may
 * see. GetDevicePage first asks AccountAdmin_AccountID whether the user is in an account-admin
 * group. If so, it pages that account's devices; otherwise it combines the per-device IDs from
 * GetDeviceIDPermissions with the per-group IDs from GetDeviceGroupIDPermissions.
 * GetAssignedAssetFromDevice follows a device's current asset link and attaches the matching
 * vehicle, personnel or other-asset row. Each public query logs its failure through the shared
 * static logger and rethrows it as a FaultException with code DataReadError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Data.SqlClient;
using Pelvotra.M1.Security;
using Pelvotra.M1.Business;
using Pelvotra.M1.Core;
using LinqToSql = System.Data.Linq;
using TM_Types = Pelvotra.M1.Security;
using TM_Core = Pelvotra.M1.Core;

namespace Pelvotra.M1.Gateway.WebComm
{
    [ServiceBehavior(IncludeExceptionDetailInFaults = true, InstanceContextMode = InstanceContextMode.PerCall)]
    public partial class MiveRio : IDeviceService, IDeviceGroupService, ILocationReportService, IRL_Modem_Device_Service, ISystemService, IZoneService, ICustomLandmark, IServerComponentService, IAPNService, IMsgService, IDeviceAnalogFuelSetup
    {
        /// <summary>
        /// Because InstanceContextMode is PerCall, WCF builds a new instance for every request, so
        /// each request gets its own set of these data contexts.
        /// </summary>
        private LINQ_SQL_CoreDataContext _objLnkDataAccess;
        private LINQ_SQL_SecurityDataContext _objLnkSecurity;
        private Pelvotra.M1.Communication.LINQ_SQL_CommunicationDataContext _objLnkCommDataAccess;
        private LINQ_SQL_BusinessDataContext _objBusinessDataAccess;
        /// <summary>
        /// Static, so one logger is shared by every per-call instance; each constructor reassigns
        /// it from TMWebComm.MainLogger.
        /// </summary>
        private static NLog.Logger _objMainLogging;
        private string sConnectionString = string.Empty;
        public MiveRio()
        {
            _objMainLogging = TMWebComm.MainLogger;
        }

        /// <summary>
        /// Finds the asset whose RL_Asset_Device link to the device has IsCurrent true. It sets
        /// CurrentAssignedDeviceId on that asset and adds the type-specific row to the matching
        /// child collection. It returns null when there is no current link, when the linked asset
        /// row is missing, or when the asset Type matches none of the three handled cases.
        /// </summary>
        private Asset GetAssignedAssetFromDevice(int nDeviceID, int nUserID)
        {
            InitializeDataAccess();
            try
            {
                // If several links for the device are current at once, only the first one the
                // database returns is used.
                RL_Asset_Device ass_rl_dev = _objBusinessDataAccess.GetTable<RL_Asset_Device>().Where(asd => asd.Device_ID == nDeviceID && asd.IsCurrent == true).FirstOrDefault();
                if (ass_rl_dev != null)
                {
                    Asset asst = _objBusinessDataAccess.GetTable<Asset>().Where(ass => ass.ID == ass_rl_dev.Asset_ID).FirstOrDefault();
                    if (asst != null)
                    {
                        // Type is stored as an int, so each AssetType case is cast to int before
                        // it is compared.
                        switch (asst.Type)
                        {
                            case (int)(AssetType.VEHICLE):
                                Vehicle v = _objBusinessDataAccess.GetTable<Vehicle>().Where(v1 => v1.Asset_ID == asst.ID).FirstOrDefault();
                                // The device ID is set even when no Vehicle row exists, so the
                                // caller still learns which device the asset is bound to.
                                asst.CurrentAssignedDeviceId = nDeviceID;
                                if (v != null)
                                {
                                    asst.Vehicles.Add(v);
                                }

                                return asst;
                            case (int)(AssetType.PERSONNEL):
                                Personnel p = _objBusinessDataAccess.GetTable<Personnel>().Where(ps => ps.Asset_ID == asst.ID).FirstOrDefault();
                                asst.CurrentAssignedDeviceId = nDeviceID;
                                if (p != null)
                                {
                                    asst.Personnels.Add(p);
                                }

                                return asst;
                            case (int)(AssetType.OTHER):
                                OtherAsset oa = _objBusinessDataAccess.GetTable<OtherAsset>().Where(ass => ass.Asset_ID == asst.ID).FirstOrDefault();
                                asst.CurrentAssignedDeviceId = nDeviceID;
                                if (oa != null)
                                {
                                    asst.OtherAssets.Add(oa);
                                }

                                return asst;
                            // An unhandled Type breaks out of the switch and reaches the final
                            // return null.
                            default:
                                break;
                        }
                    }
                    else
                    {
                        return null;//no result: device not used in Assets
                    }
                }//else device not used in Assets at all
                else
                {
                    return null; //no result
                }
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at " + "MiveRio.GetAssignedAssetFromDevice: " + ex.Message + " " + ex.StackTrace);
                // The full exception and its stack trace go only to the log; the client receives
                // just the message inside the fault.
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
            return null;
        }

        /// <summary>
        /// Returns the Account_ID of the first account-admin group the user belongs to. It returns
        /// 0 when the user has no memberships or none of them is an admin group. GetDevicePage
        /// treats any value above 0 as the account-admin path.
        /// </summary>
        private int AccountAdmin_AccountID(int nUserID)
        {
            try
            {
                int nAccountAdminID = 0;
                // Initializes only when the security context is still unset, so a context already
                // prepared by the calling method is reused.
                if (_objLnkSecurity == null)
                { InitializeDataAccess(); }
                // Memberships carry a nullable UserGroup_ID; the list is sent to the next query as
                // an IN set matched against User_Group_ID.
                List<int?> rlUserGroupIds = _objLnkSecurity.RL_User_UserGroups.Where(rl => rl.UserID == nUserID).Select(rl => rl.UserGroup_ID).ToList();
                if (rlUserGroupIds.Count > 0)
                {
                    User_Group userGroup = _objLnkSecurity.User_Groups.Where(ug => rlUserGroupIds.Contains(ug.User_Group_ID) && ug.IsAccountAdminGroup == true).FirstOrDefault();
                    if (userGroup != null)
                    {
                        // Account_ID is nullable; an admin group without one makes .Value throw,
                        // and the catch below logs that.
                        nAccountAdminID = userGroup.Account_ID.Value;
                    }
                }

                return nAccountAdminID;
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at " + "MiveRio.AccountAdmin_AccountID: " + ex.Message + " " + ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// Returns the Access_Value of every Permission with Access_Type 4 reachable through the
        /// user's group memberships, parsed as integers. GetDevicePage compares these values with
        /// Device.ID. ExecuteQuery turns the {0} placeholder into a command parameter carrying
        /// nUserId.
        /// </summary>
        public IList<int> GetDeviceIDPermissions(int nUserId)
        {
            InitializeDataAccess();
            try
            {
                string sqlCmd = @"SELECT * from Permission WHERE Access_ID IN (
                                    SELECT Access_ID FROM RL_UserGroup_Permission WHERE
                                    UserGroup_ID in (SELECT UserGroup_ID FROM RL_USER_USERGROUP WHERE UserID = {0})) and (Access_Type = 4)";
                List<Pelvotra.M1.Security.Permission> accessPermissions = _objLnkSecurity.ExecuteQuery<Pelvotra.M1.Security.Permission>(sqlCmd, nUserId).ToList(); 
                // Rows with a null Access_Value are skipped. A non-numeric value makes int.Parse
                // throw, and the caller then gets a DataReadError fault instead of a partial list.
                // For example, values "12" and "40" give [12, 40].
                IList<int> accIds = accessPermissions.Where(pa => pa.Access_Type == 4 && pa.Access_Value != null).Select(pa => int.Parse(pa.Access_Value)).ToList(); 
                return accIds;
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at " + "MiveRio.GetDeviceIDPermissions: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Same lookup as GetDeviceIDPermissions but for Access_Type 5; GetDevicePage compares
        /// these values with Device.Group_ID, and a value of 0 widens the device filter there.
        /// </summary>
        public IList<int> GetDeviceGroupIDPermissions(int nUserId)
        {
            InitializeDataAccess();
            try
            {
                string sqlCmd = "SELECT * from Permission WHERE Access_ID IN " +
                                "( SELECT Access_ID FROM RL_UserGroup_Permission WHERE " +
                                "UserGroup_ID in (SELECT UserGroup_ID FROM RL_USER_USERGROUP WHERE UserID = {0})) and (Access_Type = 5)";
                List<Pelvotra.M1.Security.Permission> accessPermissions = _objLnkSecurity.ExecuteQuery<Pelvotra.M1.Security.Permission>(sqlCmd, nUserId).ToList(); 
                IList<int> accIds = accessPermissions.Where(pa => pa.Access_Type == 5 && pa.Access_Value != null).Select(pa => int.Parse(pa.Access_Value)).ToList(); 
                return accIds;
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at " + "MiveRio.GetDeviceGroupIDPermissions: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Returns one page of active devices, where Flag is true or null, ordered by Name.
        /// startRow rows are skipped and at most length rows are taken, so startRow 20 and length
        /// 10 yield the 21st to 30th devices in name order.
        /// </summary>
        public IList<Device> GetDevicePage(int nUserId, int startRow, int length)
        {
            InitializeDataAccess();
            IList<Device> devList = null;

            try
            {
                int nAccountID = AccountAdmin_AccountID(nUserId);
                if (nAccountID > 0)
                {
                    // An account admin sees every active device whose Account_ID equals the admin
                    // group's account; device and group permissions are not consulted on this
                    // path.
                    IList<Device> accountDevs =  _objLnkDataAccess.Devices.Where(d => (d.Flag == true || d.Flag == null) && d.Account_ID == nAccountID).OrderBy(d => d.Name).Skip(startRow).Take(length).ToList();

                    return accountDevs;
                }
                else
                {
                    // For other users, a device qualifies when its ID is listed among the device
                    // permissions or its Group_ID is listed among the group permissions.
                    List<int> deviceIds = GetDeviceIDPermissions(nUserId).ToList(); 
                    List<int> deviceGroupIds = GetDeviceGroupIDPermissions(nUserId).ToList(); 
                    // A 0 among the group permissions also admits devices whose Group_ID is 0 or
                    // null. For example, device IDs [7] and group IDs [0, 3] return device 7,
                    // every device in group 3, and every ungrouped device.
                    if (deviceGroupIds.Contains(0)) 
                        devList = _objLnkDataAccess.Devices.Where(d => (d.Flag == true || d.Flag == null) && (d.Group_ID == 0 || d.Group_ID == null || deviceIds.Contains(d.ID) || (d.Group_ID != null && deviceGroupIds.Contains(d.Group_ID.Value)))).OrderBy(d => d.Name).Skip(startRow).Take(length).ToList();
                    else
                        devList = _objLnkDataAccess.Devices.Where(d => (d.Flag == true || d.Flag == null) && (deviceIds.Contains(d.ID) || (d.Group_ID != null && deviceGroupIds.Contains(d.Group_ID.Value)))).OrderBy(d => d.Name).Skip(startRow).Take(length).ToList();

                    return devList;
                }
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at " + "MiveRio.GetDevicePage: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }
    }
}

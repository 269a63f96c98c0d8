/*
 * Administrative service operations for custom landmarks, server component status, modems, access
 * point names, permissions and a device-group update time. Each public method that touches data
 * calls InitializeDataAccess first and then works through one of three LINQ to SQL contexts:
 * _objLnkDataAccess for landmarks, server components, APNs, devices and modem-device links;
 * _objLnkCommDataAccess for modems, SMS tables and system logs; _objLnkSecurity for permissions
 * and user groups. Changes are committed with SubmitChanges. Failures are logged through
 * _objMainLogging and rethrown, most as a FaultException with code DataReadError, either directly
 * or through ThrowDataError, while the two permission methods rethrow the caught exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Configuration;
using System.Collections;
using System.Security.Cryptography;
using System.Net.Mail;


using Pelvotra.M1.Core;
using Pelvotra.M1.Security;
using Pelvotra.M1.Communication;
using Pelvotra.M1.Configuration;
using System.Diagnostics;
using System.Data.Linq;
using System.Data.SqlClient;
using NLog;

using Pelvotra.M1.Gateway.WebComm;
using System.ServiceModel.Web;


namespace Pelvotra.M1.Gateway.WebComm
{
    public partial class MiveRio :  IDeviceService, IDeviceGroupService, ILocationReportService, IRL_Modem_Device_Service,
        ISystemService, IZoneService, ICustomLandmark, IServerComponentService, IAPNService, IMsgService, IDeviceAnalogFuelSetup    
    {
        /// <summary>
        /// Copies latitude, longitude, place name and other info from ld onto the stored landmark
        /// with the same ID, commits, and returns the ld that was passed in rather than the stored
        /// entity.
        /// </summary>
        public CustomLandmark UpdateLandmark(CustomLandmark ld)
        {
            try
            {
                InitializeDataAccess();
                CustomLandmark clm = _objLnkDataAccess.CustomLandmarks.Where(d => d.ID == ld.ID).FirstOrDefault();

                clm.Latitude = ld.Latitude;
                clm.Longitude = ld.Longitude;
                clm.PlaceName = ld.PlaceName;
                clm.OtherInfo = ld.OtherInfo;
                _objLnkDataAccess.SubmitChanges();
                return ld;
            }

            catch (Exception crr)
            {
                _objMainLogging.Error("Error at MiveRio.UpdateLandmark: " + crr.Message + " " + crr.StackTrace);
                throw new FaultException(new FaultReason(crr.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Queues deletion of the landmark and of every device link whose LD_ID matches it. The
        /// links are queued even when no landmark row is found, and the single SubmitChanges
        /// commits both deletions together.
        /// </summary>
        public void DeleteLandmark(CustomLandmark ld)
        {
            try
            {
                InitializeDataAccess();
                CustomLandmark clm = _objLnkDataAccess.CustomLandmarks.Where(d => d.ID == ld.ID).FirstOrDefault();
                if (clm != null)
                    _objLnkDataAccess.CustomLandmarks.DeleteOnSubmit(clm);

                IQueryable<RL_CustomLandmark_Device> dt = _objLnkDataAccess.RL_CustomLandmark_Devices.Where(c => c.LD_ID == ld.ID);
                if(dt != null)
                    _objLnkDataAccess.RL_CustomLandmark_Devices.DeleteAllOnSubmit(dt);
                
                _objLnkDataAccess.SubmitChanges();
            }
            catch (Exception e)
            {
                _objMainLogging.Error("Error at MiveRio.DeleteLandmark: " + e.Message + " " + e.StackTrace);
                throw new FaultException(new FaultReason(e.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Loads all landmarks into memory, then fills each one's DeviceIds through
        /// GetDevicesFromLD, making one call per landmark.
        /// </summary>
        public IList<CustomLandmark> GetCustomLandmarks()
        {
            try
            {
                InitializeDataAccess();
                List<CustomLandmark> coLdMarks = _objLnkDataAccess.CustomLandmarks.ToList<CustomLandmark>();

                foreach (CustomLandmark cld in coLdMarks)
                {
                    int[] ids = GetDevicesFromLD(cld.ID);
                    cld.DeviceIds = ids;
                }

                return coLdMarks;
            }

            catch (Exception exc)
            {
                _objMainLogging.Error("Error at MiveRio.GetCustomLandmarks: " + exc.Message + " " + exc.StackTrace);
                throw new FaultException(new FaultReason(exc.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Gives every server component row the same three database-wide values: the SQL Server
        /// edition and the data and index sizes reported by sp_spaceused.
        /// </summary>
        public IList<ServerComponent> GetServerComponentStatus()
        {
            try
            {
                InitializeDataAccess();
                // These stay empty when the queries below return nothing usable, so components
                // still come back with blank fields.
                string sDataSize = string.Empty;
                string sIndexSize = string.Empty;
                string sDatabaseVersion = string.Empty;
                List<ServerComponent> svc = _objLnkDataAccess.ServerComponents.ToList<ServerComponent>();

                using (SqlConnection objSQLConn = new SqlConnection(getConnectionString()))
                {
                    objSQLConn.Open();

                    SqlCommand cmdVersion = new SqlCommand("select serverproperty('Edition')", objSQLConn);
                    SqlDataReader rdrVersion = cmdVersion.ExecuteReader();
                    // Each row overwrites the previous one, so the last value read is kept.
                    while (rdrVersion.Read())
                    {
                        sDatabaseVersion = rdrVersion[0].ToString();
                    }
                    rdrVersion.Close();

                    DataSet dsSize = new DataSet();
                    SqlCommand cmdSpaceUsed = new SqlCommand("EXEC sp_spaceused", objSQLConn);
                    SqlDataAdapter daSpaceUsed = new SqlDataAdapter(cmdSpaceUsed);
                    daSpaceUsed.Fill(dsSize);
                    // With no object name, sp_spaceused returns two result sets, and the data and
                    // index_size columns are read from the first row of the second. Any other
                    // table count leaves the sizes empty.
                    if (dsSize.Tables.Count == 2)
                    {
                        DataTable dtLengths = dsSize.Tables[1];
                        sDataSize = dtLengths.Rows[0]["data"].ToString();
                        sIndexSize = dtLengths.Rows[0]["index_size"].ToString();
                    }
                }

                foreach (ServerComponent element in svc)
                {
                    element.DataSize = sDataSize;
                    element.IndexSize = sIndexSize;
                    element.DatabaseVersion = sDatabaseVersion;
                }

                return svc;
            }

            catch (Exception exc)
            {
                _objMainLogging.Error("Error at MiveRio.GetServerComponentStatus: " + exc.Message + " " + exc.StackTrace);
                throw new FaultException(new FaultReason(exc.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Needs no data access and no try block; it returns the server's local time zone in
        /// TimeZoneInfo's serialized string form.
        /// </summary>
        public string GetServerTimeZoneInfo()
        {
            return TimeZoneInfo.Local.ToSerializedString();
        }
        
        /// <summary>
        /// Matches on SystemServerID and copies only CurrentStatus and CurrentVersion. An unknown
        /// ID does nothing and raises no error.
        /// </summary>
        public void UpdateServerComponentStatus(ServerComponent svc)
        {
            try
            {
                InitializeDataAccess();               
                ServerComponent sSvc = _objLnkDataAccess.ServerComponents.Where(s => s.SystemServerID == svc.SystemServerID).FirstOrDefault();
                if (sSvc != null)
                {
                    sSvc.CurrentStatus = svc.CurrentStatus;
                    sSvc.CurrentVersion = svc.CurrentVersion;
                    _objLnkDataAccess.SubmitChanges();
                }               
            }

            catch (Exception exc)
            {
                _objMainLogging.Error("Error at MiveRio.GetServerTimeZoneInfo: " + exc.Message + " " + exc.StackTrace);
                throw new FaultException(new FaultReason(exc.Message), new FaultCode("DataReadError"));
            }

        }
        
        /// <summary>
        /// Registers an inactive modem under a placeholder IMEI of the form UNKNOWN followed by a
        /// number. That number is not yet used as an exact upper-cased IMEI.
        /// </summary>
        public void AddNewModem(string ComPort, int BaudRate, string MobileNumber)
        {
            try
            {
                InitializeDataAccess();

                // The search starts at the count of IMEIs containing UNKNOWN and moves up past
                // taken names. Example: with UNKNOWN0 and UNKNOWN2 present, the count is 2,
                // UNKNOWN2 is taken, and the new modem gets UNKNOWN3.
                int unknownCounter = _objLnkCommDataAccess.Modems.Where(m => m.IMEI.ToUpper().Contains("UNKNOWN")).Count();
                while (_objLnkCommDataAccess.Modems.Where(m => m.IMEI.ToUpper() == "UNKNOWN" + unknownCounter.ToString()).Count() > 0)
                    unknownCounter++;
                Modem nm = new Modem();
                nm.Port = ComPort;
                nm.IMEI = "UNKNOWN" + unknownCounter.ToString();
                nm.BaudRate = BaudRate;
                nm.CurrentMobileNo = MobileNumber;
                nm.Active = false;

                if (_objLnkCommDataAccess != null)
                {
                    _objLnkCommDataAccess.Modems.InsertOnSubmit(nm);
                    _objLnkCommDataAccess.SubmitChanges();
                }
            }
            catch (Exception exc)
            {
                _objMainLogging.Error("Error at MiveRio.AddNewModem: " + exc.Message + " " + exc.StackTrace);
                throw new FaultException(new FaultReason(exc.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Moves every reference from the old modem IMEI to sNewModemIMEI and then deletes the old
        /// modem. References are redirected before the delete.
        /// </summary>
        public void RemoveModem(string sIMEI, string sNewModemIMEI)
        {
            try
            {
                InitializeDataAccess();
                // ExecuteCommand runs at once, outside the SubmitChanges calls below, and passes
                // the {0} and {1} values as parameters. These two updates match the IMEI exactly
                // as given.
                _objLnkCommDataAccess.ExecuteCommand("UPDATE InboundSMS Set Receipient={0} WHERE Receipient={1}", sNewModemIMEI, sIMEI);
                _objLnkCommDataAccess.ExecuteCommand("UPDATE OutboundSMS Set Sender={0} WHERE Sender={1}", sNewModemIMEI, sIMEI);

                // Modem-device links are matched after upper-casing both sides, so an IMEI in a
                // different letter case still matches.
                List<RL_Modem_Device> dt = _objLnkDataAccess.RL_Modem_Devices.Where(dx => dx.IMEI.ToUpper() == sIMEI.ToUpper()).ToList();
                foreach (RL_Modem_Device r in dt)
                {
                    r.IMEI = sNewModemIMEI;
                }
                // The link changes are committed through _objLnkDataAccess before the modem row is
                // removed through the communication context.
                _objLnkDataAccess.SubmitChanges();

                Modem Mdm = _objLnkCommDataAccess.Modems.Where(m => m.IMEI.ToUpper() == sIMEI.ToUpper()).FirstOrDefault();
                if (Mdm != null)
                {
                    _objLnkCommDataAccess.Modems.DeleteOnSubmit(Mdm);
                    _objLnkCommDataAccess.SubmitChanges();
                }
            }
            catch (Exception exc)
            {
                _objMainLogging.Error("Error at MiveRio.RemoveModem: " + exc.Message + " " + exc.StackTrace);
                throw new FaultException(new FaultReason(exc.Message), new FaultCode("DataReadError"));
            }

        }
        

        #region Access Point Names APN's
        /// <summary>
        /// AsEnumerable pulls all APN rows and ToList copies them into a list.
        /// </summary>
        public IList<AccessPointName> GetAPNs()
        {
            try
            {
                InitializeDataAccess();

                return _objLnkDataAccess.AccessPointNames.AsEnumerable().ToList<AccessPointName>();
            }

            catch (Exception exc)
            {
                _objMainLogging.Error("Error at MiveRio.GetAPNs: " + exc.Message + " " + exc.StackTrace);
                ThrowDataError(new FaultReason(exc.Message), new FaultCode("DataReadError"));
            }

            // ThrowDataError always throws, so no caller gets null here. The statement meets C#'s
            // rule that every path returns a value.
            return null;
        }

        /// <summary>
        /// Inserts a new APN built from the given values and returns the entity as it stands after
        /// SubmitChanges.
        /// </summary>
        public AccessPointName AddNewAPN(string APNName, string Username, string Password, string IMSI, string ProfileName)
        {
            try
            {
                InitializeDataAccess();
                AccessPointName newAPN = new AccessPointName();

                newAPN.APNValue = APNName;
                newAPN.Username = Username;
                newAPN.Password = Password;
                newAPN.ProfileName = ProfileName;
                newAPN.IMSI = IMSI;                
                _objLnkDataAccess.AccessPointNames.InsertOnSubmit(newAPN);
                _objLnkDataAccess.SubmitChanges();
                return newAPN;
            }
            catch (Exception exc)
            {
                _objMainLogging.Error("Error at MiveRio.AddNewAPN: " + exc.Message + " " + exc.StackTrace);
                ThrowDataError(new FaultReason(exc.Message), new FaultCode("DataReadError"));
            }

            return null;
        }

        /// <summary>
        /// Overwrites all five editable fields on the stored APN with the same ID. A missing ID
        /// does nothing.
        /// </summary>
        public void UpdateAPN(AccessPointName apn)
        {
            try
            {
                InitializeDataAccess();
                AccessPointName uapn = _objLnkDataAccess.AccessPointNames.Where(a => a.ID == apn.ID).FirstOrDefault();
                if (uapn != null)
                {
                    uapn.APNValue = apn.APNValue;
                    uapn.Username = apn.Username;
                    uapn.Password = apn.Password;
                    uapn.IMSI = apn.IMSI;
                    uapn.ProfileName = apn.ProfileName;
                    _objLnkDataAccess.SubmitChanges();                
                }
            }
            catch (Exception exc)
            {
                _objMainLogging.Error("Error at MiveRio.UpdateAPN: " + exc.Message + " " + exc.StackTrace);
                ThrowDataError(new FaultReason(exc.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Deletes the APN with matching ID if one exists; otherwise it does nothing.
        /// </summary>
        public void DeleteAPN(AccessPointName apn)
        {
            try
            {
                InitializeDataAccess();
                AccessPointName rApn = _objLnkDataAccess.AccessPointNames.Where(a => a.ID == apn.ID).FirstOrDefault();

                if (rApn != null)
                {
                    _objLnkDataAccess.AccessPointNames.DeleteOnSubmit(rApn);
                    _objLnkDataAccess.SubmitChanges();
                }
            }
            catch (Exception exc)
            {
                _objMainLogging.Error("Error at MiveRio.DeleteAPN: " + exc.Message + " " + exc.StackTrace);
                ThrowDataError(new FaultReason(exc.Message), new FaultCode("DataReadError"));
            }   
        }

        /// <summary>
        /// Both the APN and the device are reloaded by ID, and the device's APN field is set to the
        /// stored APN's ID. If either is missing, nothing changes and no error is raised.
        /// </summary>
        public void AssignAPNToDevice(AccessPointName apn, Device dev)
        {
            try
            {
                InitializeDataAccess();
                AccessPointName Apn = _objLnkDataAccess.AccessPointNames.Where(a => a.ID == apn.ID).FirstOrDefault();
                if (Apn != null)
                {
                    Device dvc = _objLnkDataAccess.Devices.Where(dv => dv.ID == dev.ID).FirstOrDefault();
                    if (dvc != null)
                    {
                        dvc.APN = Apn.ID;
                        _objLnkDataAccess.SubmitChanges();
                    }
                }
            }
            catch (Exception exc)
            {
                _objMainLogging.Error("Error at MiveRio.AssignAPNToDevice: " + exc.Message + " " + exc.StackTrace);
                ThrowDataError(new FaultReason(exc.Message), new FaultCode("DataReadError"));
            }
        }


        #endregion Access Point Names APN's


        /// <summary>
        /// Always throws, and lets the APN methods share one way of raising a fault.
        /// </summary>
        private void ThrowDataError(FaultReason fr, FaultCode fc)
        {
            throw new FaultException(fr, fc);
        }

        #region Security

        /// <summary>
        /// Stores Value as a string in Access_Value and returns Access_ID as read after
        /// SubmitChanges.
        /// </summary>
        public int AddXPermission(int nType, int Value, string nDescription)
        {
            try
            {
                InitializeDataAccess();
                Permission px = new Permission();
                px.Access_Notes = nDescription;
                px.Access_Type = nType;
                px.Access_Value = Value.ToString();
                _objLnkSecurity.Permissions.InsertOnSubmit(px);
                _objLnkSecurity.SubmitChanges();
                return px.Access_ID;
            }
            catch (Exception exc)
            {
                _objMainLogging.Error("Error at MiveRio.AddXPermission: " + exc.Message + " " + exc.StackTrace);
                throw exc;
            }            
        }

        /// <summary>
        /// Links the permission to the given group and, when they differ, also to the group
        /// described as administrators. Returns true whenever no exception occurs.
        /// </summary>
        public bool AddRLUserGroupPermission(int AccessID, int GroupID)
        {
            try
            {
                InitializeDataAccess();
                RL_UserGroup_Permission lpx = new RL_UserGroup_Permission();
                lpx.Access_ID = AccessID;
                lpx.UserGroup_ID = GroupID;
                lpx.Enabled = true;
                
                _objLnkSecurity.RL_UserGroup_Permissions.InsertOnSubmit(lpx);
                // This first insert is committed on its own, so it stays in place even if the
                // administrators step below fails.
                _objLnkSecurity.SubmitChanges();

                // ToLower makes the group description match regardless of letter case. The ID
                // check stops a second, duplicate link when GroupID already is the administrators
                // group.
                User_Group ug = _objLnkSecurity.User_Groups.Where(ad => ad.User_Group_Desc.ToLower() == "administrators").FirstOrDefault();
                if (ug != null && ug.User_Group_ID != GroupID)
                {
                    RL_UserGroup_Permission lpr = new RL_UserGroup_Permission();
                    lpr.Access_ID = AccessID;
                    lpr.UserGroup_ID = ug.User_Group_ID;
                    lpr.Enabled = true;
                    
                    _objLnkSecurity.RL_UserGroup_Permissions.InsertOnSubmit(lpr);
                    _objLnkSecurity.SubmitChanges();
                }
                return true;
            }
            catch (Exception exc)
            {
                _objMainLogging.Error("Error at MiveRio.AddRLUserGroupPermission: " + exc.Message + " " + exc.StackTrace);
                throw exc;
            }
        }

        /// <summary>
        /// Returns the time of the newest log entry in the inclusive date range whose EventID is
        /// between 9101 and 9110, or null if there is none.
        /// </summary>
        public DateTime? GetLastDevGroupUpdateLogs(DateTime dtStart, DateTime dtEnd)
        {
            try
            {
                IOrderedQueryable<SysLog> iqLogs;
                // Sets an Expires header one minute ahead, in RFC 1123 form with invariant
                // culture, so the reply may be cached for only a minute.
                WebOperationContext.Current.OutgoingResponse.Headers.Add("Expires", DateTime.Now.AddMinutes(1).ToUniversalTime().ToString("ddd, dd MMM yyyy HH:mm:ss 'GMT'", System.Globalization.CultureInfo.InvariantCulture));
                InitializeDataAccess();
                iqLogs = _objLnkCommDataAccess.GetTable<SysLog>().Where(lg => lg.EventDateTime >= dtStart && lg.EventDateTime <= dtEnd && (lg.EventID >= 9101 && lg.EventID <= 9110)).OrderByDescending(o => o.EventDateTime);
                // The query is sorted newest first, so FirstOrDefault takes the latest match.
                SysLog slog = iqLogs.FirstOrDefault();
                if (slog != null)
                    return slog.EventDateTime;
                else
                    return null;
            }
            catch (Exception exc)
            {
                _objMainLogging.Error("Error at MiveRio.GetLastDevGroupUpdateLogs: " + exc.Message + " " + exc.StackTrace);
                throw new FaultException(new FaultReason(exc.Message), new FaultCode("DataReadError"));
            }
        }

        #endregion Security
    }
}

/*
 * Seeds the security and core databases with the rows the gateway expects, checking before each
 * insert so repeated runs add only what is missing. InsertPermissions builds the security data
 * context on first use and adds permission rows. It then links every permission to an
 * administrators group and makes sure an enabled admin user exists. InsertGlobalSettings adds any
 * of four type-3 global settings that are missing. It does nothing until that security context
 * exists, so it depends on InsertPermissions having run. InsertLatestReport rewrites each flagged
 * device's DeviceLatestReport row from its newest LocationReport rows over a single shared
 * SqlConnection.
 */
using System;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Data.SqlClient;
using System.Security.Principal;
using System.ServiceProcess;
using System.Text;
using System.Linq;
using Pelvotra.M1.Communication;
using Pelvotra.M1.Configuration;
using Pelvotra.M1.Core;
using Pelvotra.M1.IntraComm;
using Pelvotra.M1.Security;
using Pelvotra.M1.Business;
using System.Security.Cryptography;

namespace Pelvotra.M1.Gateway.Service
{
    public partial class TMGateway : ServiceBase
    {

        /// <summary>
        /// Several steps submit each row as they go, so a failure partway keeps the rows already
        /// written. The catch below then reruns the whole method, which skips those rows.
        /// </summary>
        private void InsertPermissions()
        {
            try
            {
                //DataBase configuration initialization
                if (_objLnkSecDataAccess == null)
                {
                    // Used only the first time, when no security context exists yet. Later calls
                    // reuse the context built here.
                    var dbConnSetting = TMDBConnectionSettings.FromConfig();

                    SqlConnectionStringBuilder stringBuilder = new SqlConnectionStringBuilder();
                    stringBuilder.DataSource = dbConnSetting.Server;
                    stringBuilder.InitialCatalog = dbConnSetting.DatabaseName;
                    if (dbConnSetting.UseIntegratedSecurity)
                    {
                        stringBuilder.IntegratedSecurity = dbConnSetting.UseIntegratedSecurity;

                    }
                    else
                    {
                        stringBuilder.UserID = dbConnSetting.Username;
                        // The configured password is stored encrypted and is decrypted with the
                        // configuration's Rijndael constants before it goes into the connection
                        // string.
                        stringBuilder.Password = Utility.DecryptRij(dbConnSetting.Password, Pelvotra.M1.Configuration.Constants.RijPassPhrase, Pelvotra.M1.Configuration.Constants.RijSaltPhrase, Pelvotra.M1.Configuration.Constants.RijAlgo, 2, Pelvotra.M1.Configuration.Constants.RijInitVector, 256);
                    }
                    _objLnkSecDataAccess = new LINQ_SQL_SecurityDataContext(stringBuilder.ConnectionString);
                }


                if (_objLnkSecDataAccess != null)
                {
                    // This snapshot is taken once, so the lookups below compare against the table
                    // as it was at the start. Each value is visited once, so no duplicate is
                    // queued within a run.
                    List<Permission> listPerm = _objLnkSecDataAccess.Permissions.ToList();

                    #region Positions
                    //Positions
                    Permission temp;
                    Permission permPos;     
                    // Covers 2001 through 2024 inclusive, giving up to 24 rows of Access_Type 3.
                    // The comparison is by string because Access_Value is a string.
                    for (int i = 2001; i <= 2024; ++i)
                    {
                        temp = listPerm.Where(p => p.Access_Type == 3 && p.Access_Value == i.ToString()).FirstOrDefault();
                        if (temp == null)
                        {
                            permPos = new Permission();
                            permPos.Access_Type = 3;
                            permPos.Access_Value = i.ToString();
                            _objLnkSecDataAccess.Permissions.InsertOnSubmit(permPos);
                        }

                    }
                    #endregion

                    #region Events
                    //Events
                    Permission permEvents;
                    // The bounds are equal, so this loop runs once, for 3001 only.
                    for (int i = 3001; i <= 3001; i++)
                    {
                        temp = listPerm.Where(p => p.Access_Type == 3 && p.Access_Value == i.ToString()).FirstOrDefault();
                        if (temp == null)
                        {
                            permEvents = new Permission();
                            permEvents.Access_Type = 3;
                            permEvents.Access_Value = i.ToString();
                            _objLnkSecDataAccess.Permissions.InsertOnSubmit(permEvents);
                        }
                    }
                    #endregion

                    // The queued Access_Type 3 rows go to the database in one submit.
                    _objLnkSecDataAccess.SubmitChanges();

                    // Without a core context, only the Access_Type 3 rows are seeded.
                    if (DBcore != null)
                    {

                        #region Devices

                        List<Device> allDevices = DBcore.Devices.ToList();

                        foreach (var d in allDevices)
                        {
                            // Device permissions are Access_Type 4 rows keyed by the device ID as
                            // a string. Each one is submitted as soon as it is queued.
                            var devicePermission = listPerm.Where(p => p.Access_Type == 4 && p.Access_Value == d.ID.ToString()).FirstOrDefault();
                            if (devicePermission == null)
                            {
                                Permission perm = new Permission();
                                perm.Access_Type = 4;
                                perm.Access_Value = d.ID.ToString();
                                _objLnkSecDataAccess.Permissions.InsertOnSubmit(perm);
                                _objLnkSecDataAccess.SubmitChanges();
                            }
                        }
                        

                        #endregion

                        #region Device groups

                        List<Device_Group> allDeviceGroups = DBcore.Device_Groups.ToList();

                        foreach (var dg in allDeviceGroups)
                        {
                            // Device group permissions are Access_Type 5 rows keyed by the group
                            // ID.
                            var groupPermission = listPerm.Where(p => p.Access_Type == 5 && p.Access_Value == dg.ID.ToString()).FirstOrDefault();
                            if (groupPermission == null)
                            {
                                Permission perm = new Permission();
                                perm.Access_Type = 5;
                                perm.Access_Value = dg.ID.ToString();
                                _objLnkSecDataAccess.Permissions.InsertOnSubmit(perm);
                                _objLnkSecDataAccess.SubmitChanges();
                            }
                        }

                        #endregion

                        #region Unassigned devices


                        // An extra Access_Type 5 row with value "0" is added that matches no group
                        // row.
                        Permission unassignedPermission = listPerm.Where(p => p.Access_Type == 5 && p.Access_Value == "0").FirstOrDefault();
                        if (unassignedPermission == null)
                        {
                            Permission perm = new Permission();
                            perm.Access_Type = 5;
                            perm.Access_Value = "0";
                            _objLnkSecDataAccess.Permissions.InsertOnSubmit(perm);
                            _objLnkSecDataAccess.SubmitChanges();
                        }

                        #endregion

                        #region Users and user groups

                        //Check if administrator group is created
                        User_Group userGroupAdmin = _objLnkSecDataAccess.User_Groups.Where(usg => usg.User_Group_Desc.ToLower() == "administrators").FirstOrDefault();

                        // The lookup above lowercases descriptions, so "ADMINISTRATORS" also
                        // matches. A new group is submitted at once so its generated User_Group_ID
                        // can be used for the link rows below.
                        if (userGroupAdmin == null)
                        {
                            User_Group ug = new User_Group();
                            ug.User_Group_Desc = "Administrators";
                            ug.User_Group_Notes = "System Administrators Group";
                            _objLnkSecDataAccess.User_Groups.InsertOnSubmit(ug);
                            _objLnkSecDataAccess.SubmitChanges();
                            userGroupAdmin = ug;
                        }

                        // This reads Permissions from the database again rather than using
                        // listPerm, so rows inserted earlier in this run are linked too. The
                        // administrators group ends up holding every permission, at one query per
                        // permission.
                        foreach (var p in _objLnkSecDataAccess.Permissions.ToList())
                        {
                            RL_UserGroup_Permission userGroupPerm = _objLnkSecDataAccess.RL_UserGroup_Permissions.Where(rl => rl.Access_ID == p.Access_ID && rl.UserGroup_ID == userGroupAdmin.User_Group_ID).FirstOrDefault();

                            if (userGroupPerm == null)
                            {
                                RL_UserGroup_Permission rl = new RL_UserGroup_Permission();
                                rl.Access_ID = p.Access_ID;
                                rl.UserGroup_ID = userGroupAdmin.User_Group_ID;
                                _objLnkSecDataAccess.RL_UserGroup_Permissions.InsertOnSubmit(rl);
                                _objLnkSecDataAccess.SubmitChanges();
                            }
                        }

                        //Check if admin is created
                        User user = _objLnkSecDataAccess.Users.Where(us => us.Username.ToString().ToLower() == "admin" || us.Username.ToString().ToLower() == "administrator").FirstOrDefault();

                        // The match is case-insensitive and accepts either "admin" or
                        // "administrator". A new user is created only when neither exists.
                        if (user == null)
                        {
                            User newUser = new User();
                            newUser.Username = "admin";
                            newUser.First_Name = string.Empty;
                            newUser.Last_Name = string.Empty;
                            newUser.Middle_Name = string.Empty;
                            newUser.Enabled = true;
                            newUser.Flag = true;

                            string passwordAndSalt = "adminadmin";
                            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                            byte[] hashBytes = md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(passwordAndSalt));
                            // BitConverter yields pairs such as "AB-CD-…". Stripping the dashes
                            // and lowercasing gives 32 hex digits.
                            string h = BitConverter.ToString(hashBytes).Replace("-", string.Empty).ToLower();

                            // The stored value has the form "<32 hex digits>:admin".
                            newUser.Password = h + ":" + "admin";
                            _objLnkSecDataAccess.Users.InsertOnSubmit(newUser);
                            // This submit must come before the link row, because it fills in
                            // newUser.User_ID.
                            _objLnkSecDataAccess.SubmitChanges();

                            //Create the relationship between users and user_group
                            RL_User_UserGroup rl = new RL_User_UserGroup();
                            rl.UserGroup_ID = userGroupAdmin.User_Group_ID;
                            rl.UserID = newUser.User_ID;
                            _objLnkSecDataAccess.RL_User_UserGroups.InsertOnSubmit(rl);
                            _objLnkSecDataAccess.SubmitChanges();
                        }
                        else
                        {
                            // An existing admin account is re-enabled and flagged on every run.
                            user.Enabled = true;
                            user.Flag = true;
                            _objLnkSecDataAccess.SubmitChanges();
                        }

                        #endregion
                    }
                }
                    
                }
                catch (Exception)
                {
                    // The flag is only ever set to true here, so just one retry happens. Any later
                    // failure is swallowed with no log entry.
                    if (!bRetryPermisionAlready)
                    {
                        bRetryPermisionAlready = true;
                        InsertPermissions();
                    }
                }
        }

        private void InsertGlobalSettings()
        {
            try
            {
                if (_objLnkSecDataAccess != null)
                {
                    // This is a deferred query, so each Count and Where below sends its own query
                    // to the database.
                    var globalSettings = DBcore.GlobalSettings.Where(d=>d.AppSettingsType == 3);

                    // The block runs when fewer than four type-3 rows exist. If only values 1 and
                    // 3 are present, the count is 2 and only values 2 and 4 are inserted.
                    if (globalSettings == null || (globalSettings != null && globalSettings.Count() < 4 ))
                    {
                        //Email
                        GlobalSetting gs = new GlobalSetting();
                        gs.AppSettingsType = 3;
                        gs.AppSettingsValue = 1;

                        //SMS
                        GlobalSetting gsSms = new GlobalSetting();
                        gsSms.AppSettingsType = 3;
                        gsSms.AppSettingsValue = 2;

                        //Email Flag
                        GlobalSetting gsEmailFlag = new GlobalSetting();
                        gsEmailFlag.AppSettingsType = 3;
                        gsEmailFlag.AppSettingsValue = 3;

                        //SMS Flag
                        GlobalSetting gsSmsFlag = new GlobalSetting();
                        gsSmsFlag.AppSettingsType = 3;
                        gsSmsFlag.AppSettingsValue = 4;

                        // Each candidate row is queued only if its AppSettingsValue is absent, so
                        // existing rows are never duplicated.
                        if (globalSettings.Where(m => m.AppSettingsValue == 1).Count() == 0)
                            DBcore.GlobalSettings.InsertOnSubmit(gs);
                        if (globalSettings.Where(m => m.AppSettingsValue == 2).Count() == 0)
                            DBcore.GlobalSettings.InsertOnSubmit(gsSms);
                        if (globalSettings.Where(m => m.AppSettingsValue == 3).Count() == 0)
                            DBcore.GlobalSettings.InsertOnSubmit(gsEmailFlag);
                        if (globalSettings.Where(m => m.AppSettingsValue == 4).Count() == 0)
                            DBcore.GlobalSettings.InsertOnSubmit(gsSmsFlag);

                        // All queued settings go to the database in one submit.
                        DBcore.SubmitChanges();
                    }

                }

            }
            catch (Exception ex) 
            {
                // Errors are logged and not rethrown, so startup continues without the settings.
                objMainLogging.Error("Error accessing database: " + ex.Message);
            }
        }

        /// <summary>
        /// Unlike InsertPermissions, this method takes its connection details from tmServConfig
        /// rather than reading the configuration again.
        /// </summary>
        private void InsertLatestReport()
        {
            try
            {
                SqlConnectionStringBuilder stringBuilder = new SqlConnectionStringBuilder();
                stringBuilder.DataSource = tmServConfig.DBConnectionSettings.Server;
                stringBuilder.InitialCatalog = tmServConfig.DBConnectionSettings.DatabaseName;

                if (tmServConfig.DBConnectionSettings.UseIntegratedSecurity)
                {
                    stringBuilder.IntegratedSecurity = tmServConfig.DBConnectionSettings.UseIntegratedSecurity;

                }
                else
                {
                    stringBuilder.UserID = tmServConfig.DBConnectionSettings.Username;
                    stringBuilder.Password = Utility.DecryptRij(tmServConfig.DBConnectionSettings.Password, Pelvotra.M1.Configuration.Constants.RijPassPhrase, Pelvotra.M1.Configuration.Constants.RijSaltPhrase, Pelvotra.M1.Configuration.Constants.RijAlgo, 2, Pelvotra.M1.Configuration.Constants.RijInitVector, 256);
                }

                // A timeout of 0 makes SqlClient wait for the connection with no limit. MARS
                // allows more than one active command on the shared connection.
                stringBuilder.ConnectTimeout = 0;
                stringBuilder.MultipleActiveResultSets = true;

                // Only devices whose Flag is true get a latest-report row.
                var devices = DBcore.Devices.Where(dvs => dvs.Flag == true).ToList();

                // A single connection serves every device. It is opened lazily before each command
                // and closed after the loop.
                SqlConnection cnn = new SqlConnection(stringBuilder.ConnectionString);

                foreach (var i in devices)
                {
                    try
                    {
                        // If the device has no DeviceLatestReport row, DeviceID stays 0 and the
                        // insert branch is taken below.
                        SqlCommand cmd = new SqlCommand("SELECT [Device_ID] from DeviceLatestReport \r\n                                                                                  WHERE [Device_ID] = @DeviceID", cnn);
                        cmd.Parameters.AddWithValue("@DeviceID", i.ID);

                        if (cnn.State != System.Data.ConnectionState.Open)
                            cnn.Open();

                        SqlDataReader reader = cmd.ExecuteReader();

                        int DeviceID = 0;
                        int lastRepID = 0;
                        int lastReceivedID = 0;

                        while (reader.Read())
                        {
                            if (reader[0] != DBNull.Value)
                            {
                                DeviceID = int.Parse(reader[0].ToString());
                            }
                        }
                        reader.Close();

                        // The last report is the newest by DateTime_Actual with a non-zero Type.
                        // The last received is the newest by DateTime_Received of any type.
                        SqlCommand cmdLastReport = new SqlCommand("SELECT TOP 1 [ID] From LocationReport WHERE Device_ID = @DeviceID and [Type] != 0 ORDER BY [DateTime_Actual] DESC",cnn);
                        cmdLastReport.Parameters.AddWithValue("@DeviceID", i.ID);
                        SqlCommand cmdLastReceived = new SqlCommand("SELECT TOP 1 [ID] From LocationReport WHERE Device_ID = @DeviceID ORDER BY [DateTime_Received] DESC",cnn);
                        cmdLastReceived.Parameters.AddWithValue("@DeviceID", i.ID);

                        if (cnn.State != System.Data.ConnectionState.Open)
                            cnn.Open();

                        // Each ID stays 0 when the device has no matching LocationReport rows.
                        reader = cmdLastReport.ExecuteReader();

                        while (reader.Read())
                        {
                            if (reader[0] != DBNull.Value)
                            {
                                lastRepID = int.Parse(reader[0].ToString());
                            }
                        }
                        reader.Close();

                        reader = cmdLastReceived.ExecuteReader();

                        while (reader.Read())
                        {
                            if (reader[0] != DBNull.Value)
                            {
                                lastReceivedID = int.Parse(reader[0].ToString());
                            }
                        }
                        reader.Close();

                        // Device 17 with an existing row gets an update. Without one, a row is
                        // inserted holding the two IDs, which may be 0.
                        if (DeviceID != 0)
                        {
                            
                            SqlCommand cmdDeviceLatestReportUpdate = new SqlCommand("UPDATE DeviceLatestReport SET LastLocationReportID = @LastLocationReportID, LastReportReceivedID = @LastReportReceivedID WHERE Device_ID = @DeviceID", cnn);
                            cmdDeviceLatestReportUpdate.Parameters.AddWithValue("@LastLocationReportID", lastRepID);
                            cmdDeviceLatestReportUpdate.Parameters.AddWithValue("@LastReportReceivedID", lastReceivedID);
                            cmdDeviceLatestReportUpdate.Parameters.AddWithValue("@DeviceID", i.ID);


                            if (cnn.State != System.Data.ConnectionState.Open)
                                cnn.Open();

                            cmdDeviceLatestReportUpdate.ExecuteNonQuery();
                        }
                        else
                        {
                            SqlCommand cmdDeviceLatestReportInsert = new SqlCommand("INSERT INTO DeviceLatestReport([Device_ID],[LastLocationReportID],[LastReportReceivedID]) VALUES(@DeviceID,@LastLocationReportID,@LastReportReceivedID)", cnn);
                            cmdDeviceLatestReportInsert.Parameters.AddWithValue("@DeviceID", i.ID);
                            cmdDeviceLatestReportInsert.Parameters.AddWithValue("@LastLocationReportID", lastRepID);
                            cmdDeviceLatestReportInsert.Parameters.AddWithValue("@LastReportReceivedID", lastReceivedID);
                           
                            if (cnn.State != System.Data.ConnectionState.Open)
                                cnn.Open();

                            cmdDeviceLatestReportInsert.ExecuteNonQuery(); 
                            
                        }
                    }
                    catch(Exception ex)
                    {
                        // A failure for one device is logged and the loop moves on to the next
                        // device.
                        objMainLogging.Error("Error updating latest report for device " + i.ID + ": " + ex.Message);
                    }
                }
                
                if (cnn.State != System.Data.ConnectionState.Closed)
                    cnn.Close();
            }
            catch (Exception ex)
            {
                // Reached when the device list or connection setup fails. Nothing is rethrown.
                objMainLogging.Error("Error accessing database: " + ex.Message);
            }
        }
    }

  
}

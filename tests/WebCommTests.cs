/*
 * Drives the WebComm service end to end through SoapClient. One fixture per class means every test
 * shares a single running service and the M1FleetV3 database. Tests make their own rows with
 * random suffixes from Unique, so they do not clash with one another or with rows left by earlier
 * runs. Results are checked both through service calls and by direct SQL through
 * WebCommHost.Scalar. NewUser and NewDevice create their rows through the service, while the
 * report tests insert LocationReport and MainReport rows straight into the database.
 * StopSetsTheComponentStatusBack stops and restarts the shared service, and the other tests need
 * it running again afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Pelvotra.M1.Business;
using Pelvotra.M1.Communication;
using Pelvotra.M1.Core;
using Pelvotra.M1.Security;
using Pelvotra.M1.Tests.WebComm;
using Xunit;

namespace Pelvotra.M1.Tests
{
    /// <summary>
    /// The communication server under mono-service against the SQL Server stand-in, each job
    /// driven as the desktop client drives it: MTOM SOAP calls over HTTP to the four services.
    /// </summary>
    public class WebCommTests : IClassFixture<WebCommHost>
    {
        /// <summary>
        /// Paths of the four services under BaseUri, each also used as the first argument of every
        /// Call.
        /// </summary>
        private const string Core = "miverio.svc", Business = "melravex.svc", Security = "tmsecurityservice.svc", Report = "tmreportservice.svc";
        private readonly WebCommHost _host;
        private readonly SoapClient _soap = new SoapClient(WebCommHost.BaseUri);

        public WebCommTests(WebCommHost host)
        {
            _host = host;
        }

        private static string Unique(string prefix)
        {
            // Adds 8 hex digits, e.g. Unique("dev") gives "dev" followed by something like
            // "a1b2c3d4"; IMEIs and names built this way differ on every run.
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        /// <summary>The password as the client stores it: md5(password + salt) + ':' + salt.</summary>
        private static string HashPassword(string clear, string salt)
        {
            using (var md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(clear + salt));
                // Lowercase hex of the 16-byte hash (32 characters), then ":" and the salt;
                // NewUser uses the user name as the salt.
                return BitConverter.ToString(hash).Replace("-", string.Empty).ToLower() + ":" + salt;
            }
        }

        private int AdminId
        {
            // Looked up by name on each use rather than held as a constant ID.
            get { return Convert.ToInt32(WebCommHost.Scalar("SELECT [User_ID] FROM [User] WHERE [Username] = 'admin'")); }
        }

        private User Login(string user, string password)
        {
            // The clear password is sent as sEncryptedPassword; the tests expect a null User when
            // the login is refused.
            return _soap.Call<User>(Security, "IUserService", "Authenticate", "sUsername", user, "sEncryptedPassword", password);
        }

        private User NewUser(string password)
        {
            string name = Unique("u");
            // Password holds the salted hash, so Login with the clear text is expected to match
            // it.
            var user = new User { Username = name, Password = HashPassword(password, name), First_Name = "F", Last_Name = "L", Middle_Name = "M" };
            return _soap.Call<User>(Security, "IUserService", "AddUser", "_user", user);
        }

        private Device NewDevice(int? groupId = null)
        {
            // Mobile_No is "0917" plus seven random digits; Group_ID stays null unless a group is
            // given.
            var dev = new Device { Name = Unique("dev"), IMEI = Unique("35"), Mobile_No = "0917" + new Random().Next(1000000, 9999999), Group_ID = groupId };
            return _soap.Call<Device>(Core, "IDeviceService", "AddDevice", "dev", dev, "nUserId", AdminId);
        }

        // ---- start and stop ----

        [Fact]
        public void StartPublishesTheFourServicesAndMarksTheComponentRunning()
        {
            foreach (string svc in new[] { Core, Business, Security, Report })
            {
                Assert.Equal(System.Net.HttpStatusCode.OK, WebCommHost.Get(svc + "?wsdl"));
            }
            // The seeded ServerComponent row 1002 is expected to read CurrentStatus 2 while the
            // service runs.
            Assert.Equal(2, Convert.ToInt32(WebCommHost.Scalar("SELECT CurrentStatus FROM ServerComponent WHERE SystemServerID = 1002")));
        }

        [Fact]
        public void StopSetsTheComponentStatusBack()
        {
            // Update polling goes on past a status it does not act on, then marks a requested update as begun.
            WebCommHost.Scalar("UPDATE ServerComponent SET CurrentStatus = NULL WHERE SystemServerID = 1002");
            // The 12-second wait gives the service's status polling time to pass over the NULL
            // status before 3 is written.
            System.Threading.Thread.Sleep(12000);
            WebCommHost.Scalar("UPDATE ServerComponent SET CurrentStatus = 3 WHERE SystemServerID = 1002");
            // Waits up to 60 × 250 ms = 15 s for the status to turn to 5, then asserts it so a
            // timeout fails clearly.
            for (int i = 0; i < 60 && Convert.ToInt32(WebCommHost.Scalar("SELECT CurrentStatus FROM ServerComponent WHERE SystemServerID = 1002")) != 5; i++) System.Threading.Thread.Sleep(250);
            Assert.Equal(5, Convert.ToInt32(WebCommHost.Scalar("SELECT CurrentStatus FROM ServerComponent WHERE SystemServerID = 1002")));

            // Stop sends SIGTERM and waits, so the stop path has finished before the status is
            // read back.
            _host.Stop();
            try
            {
                Assert.Equal(0, Convert.ToInt32(WebCommHost.Scalar("SELECT CurrentStatus FROM ServerComponent WHERE SystemServerID = 1002")));
            }
            finally
            {
                // Restarting in finally keeps the shared service up for the later tests, even if
                // the assertion fails; Start blocks until the WSDLs answer again.
                _host.Start();
            }
        }

        // ---- login and security ----

        [Fact]
        public void SeededAdministratorLogsInWithASessionAndPermissions()
        {
            // The seeded admin account logs in with "admin" as its password.
            User admin = Login("admin", "admin");
            Assert.NotNull(admin);
            // Session must parse as a GUID, and that same value must be stored as a row in
            // [Session].
            Assert.True(Guid.TryParse(admin.Session, out Guid session));
            // UserAccess is expected to hold the group name followed by "|".
            Assert.Contains("Administrators|", admin.UserAccess);
            Assert.Equal(1, Convert.ToInt32(WebCommHost.Scalar("SELECT COUNT(*) FROM [Session] WHERE Session_ID = @s", "@s", admin.Session)));

            var groups = _soap.Call<List<RL_User_UserGroup>>(Security, "IUserService", "GetGroupOfUser", "nUserID", admin.User_ID);
            // groups[0] takes the admin's first group, which must carry at least one permission.
            var permissions = _soap.Call<List<RL_UserGroup_Permission>>(Security, "IUserService", "GetGroupPermissions", "nUserGroupID", groups[0].UserGroup_ID.Value);
            Assert.NotEmpty(permissions);
        }

        [Fact]
        public void WrongPasswordIsRefusedAndCounted()
        {
            User user = NewUser("right");
            Assert.Null(Login(user.Username, "wrong"));
            // One refused login leaves LoginAttempts at 1, and a right one resets it to 0.
            Assert.Equal(1, Convert.ToInt32(WebCommHost.Scalar("SELECT LoginAttempts FROM [User] WHERE [User_ID] = @id", "@id", user.User_ID)));

            Assert.NotNull(Login(user.Username, "right"));
            Assert.Equal(0, Convert.ToInt32(WebCommHost.Scalar("SELECT LoginAttempts FROM [User] WHERE [User_ID] = @id", "@id", user.User_ID)));
        }

        [Fact]
        public void MaxLoginAttemptsFailuresLockTheAccount()
        {
            User user = NewUser("right");
            for (int i = 0; i < 3; i++)
            {
                Assert.Null(Login(user.Username, "wrong"));
            }
            // MaxLoginAttempts is 3: the right password is refused while locked, and not counted.
            Assert.Null(Login(user.Username, "right"));
            // The refused right password leaves the count at 3, not 4.
            Assert.Equal(3, Convert.ToInt32(WebCommHost.Scalar("SELECT LoginAttempts FROM [User] WHERE [User_ID] = @id", "@id", user.User_ID)));

            // After MaxMinutesLocked the lock is over.
            WebCommHost.Scalar("UPDATE [User] SET Locked = @t WHERE [User_ID] = @id", "@t", DateTime.Now.AddMinutes(-31), "@id", user.User_ID);
            Assert.NotNull(Login(user.Username, "right"));
        }

        [Fact]
        public void UsersGroupsAndPermissionsAreAddedChangedAndRemoved()
        {
            var group = _soap.Call<User_Group>(Security, "IUserService", "AddUserGroup", "_usergroup", new User_Group { User_Group_Desc = Unique("g"), Enabled = true });
            group.User_Group_Notes = "changed";
            Assert.True(_soap.Call<bool>(Security, "IUserService", "UpdateUserGroup", "_usergroup", group));

            User user = NewUser("pw");
            Assert.True(_soap.Call<bool>(Security, "IUserService", "InsertGroupOfUser", "nUserGroup", group.User_Group_ID, "UserID", user.User_ID));
            // AddXPermission returns the new Access_ID for a type 4 permission with value 12345.
            int accessId = _soap.Call<int>(Core, "ISystemService", "AddXPermission", "nType", 4, "Value", 12345, "nDescription", "device 12345");
            Assert.True(_soap.Call<bool>(Security, "IUserService", "InsertGroupPermission", "AccessID", accessId, "UserGroupID", group.User_Group_ID));
            var perms = _soap.Call<List<RL_UserGroup_Permission>>(Security, "IUserService", "GetGroupPermissions", "nUserGroupID", group.User_Group_ID);
            // Single: the new group has exactly the one permission just granted.
            Assert.Equal(accessId, perms.Single().Access_ID);

            user.First_Name = "Changed";
            Assert.True(_soap.Call<bool>(Security, "IUserService", "UpdateUser", "_user", user));
            Assert.Equal("Changed", WebCommHost.Scalar("SELECT First_Name FROM [User] WHERE [User_ID] = @id", "@id", user.User_ID));

            Assert.True(_soap.Call<bool>(Security, "IUserService", "DeleteUser", "_user", user));
            // After DeleteUser, a login with the right password is refused.
            Assert.Null(Login(user.Username, "pw"));
            Assert.True(_soap.Call<bool>(Security, "IUserService", "DeleteUserGroup", "_usergroup", group));
            Assert.Equal(0, Convert.ToInt32(WebCommHost.Scalar("SELECT COUNT(*) FROM User_Group WHERE User_Group_ID = @id", "@id", group.User_Group_ID)));
        }

        // ---- devices and device groups ----

        [Fact]
        public void DevicesAndGroupsAreAddedChangedListedFoundAndGroupsDeleted()
        {
            var group = _soap.Call<Device_Group>(Core, "IDeviceGroupService", "AddDeviceGroup", "dev", new Device_Group { Name = Unique("grp") });
            Device dev = NewDevice();
            // The device is moved into the new group and given new CustomInfo in one UpdateDevice
            // call.
            dev.Group_ID = group.ID;
            dev.CustomInfo = "changed";
            Assert.True(_soap.Call<bool>(Core, "IDeviceService", "UpdateDevice", "dev", dev));

            Assert.Equal(dev.ID, _soap.Call<Device>(Core, "IDeviceService", "GetDeviceByPhone", "sPhone", dev.Mobile_No).ID);
            Assert.Equal("changed", _soap.Call<Device>(Core, "IDeviceService", "GetDeviceByName", "sName", dev.Name).CustomInfo);
            Assert.Equal(group.Name, _soap.Call<Device_Group>(Core, "IDeviceGroupService", "GetDeviceGroupByID", "ID", group.ID).Name);

            var all = _soap.Call<List<Device>>(Core, "IDeviceService", "GetAllDevices", "nUserId", AdminId, "dt", DateTime.Now);
            Assert.Contains(all, d => d.ID == dev.ID);

            // The untyped Call is used because the result is ignored; afterwards the group is gone
            // and the device's Group_ID reads DBNull.
            _soap.Call(Core, "IDeviceGroupService", "DeleteDeviceGroup", "dev", group);
            Assert.Null(_soap.Call<Device_Group>(Core, "IDeviceGroupService", "GetDeviceGroupByID", "ID", group.ID));
            Assert.Equal(DBNull.Value, WebCommHost.Scalar("SELECT Group_ID FROM Device WHERE ID = @id", "@id", dev.ID));
        }

        [Fact]
        public void DeviceListsFollowTheCallersPermissions()
        {
            var group = _soap.Call<Device_Group>(Core, "IDeviceGroupService", "AddDeviceGroup", "dev", new Device_Group { Name = Unique("grp") });
            Device seen = NewDevice(group.ID), unseen = NewDevice(group.ID);
            User user = NewUser("pw");
            var userGroup = _soap.Call<User_Group>(Security, "IUserService", "AddUserGroup", "_usergroup", new User_Group { User_Group_Desc = Unique("g"), Enabled = true });
            _soap.Call<bool>(Security, "IUserService", "InsertGroupOfUser", "nUserGroup", userGroup.User_Group_ID, "UserID", user.User_ID);

            // A user whose group has no permissions sees no devices at all.
            Assert.Empty(_soap.Call<List<Device>>(Core, "IDeviceService", "GetAllDevices", "nUserId", user.User_ID, "dt", DateTime.Now));

            // NewDevice is expected to have made a Permission row with Access_Type 4 and the
            // device's ID as text for its value.
            int access = Convert.ToInt32(WebCommHost.Scalar("SELECT Access_ID FROM Permission WHERE Access_Type = 4 AND Access_Value = @v", "@v", seen.ID.ToString()));
            _soap.Call<bool>(Security, "IUserService", "InsertGroupPermission", "AccessID", access, "UserGroupID", userGroup.User_Group_ID);
            var devices = _soap.Call<List<Device>>(Core, "IDeviceService", "GetAllDevices", "nUserId", user.User_ID, "dt", DateTime.Now);
            // Only the permitted device is listed, though both sit in the same device group; that
            // group is then listed once for the user.
            Assert.Equal(new[] { seen.ID }, devices.Select(d => d.ID).ToArray());
            Assert.Equal(new[] { group.ID }, _soap.Call<List<Device_Group>>(Core, "IDeviceGroupService", "GetDeviceGroupPage", "nUserId", user.User_ID, "startRow", 0, "length", 10).Select(g => g.ID).ToArray());
        }

        [Fact]
        public void DevicePagesKeepTheirBounds()
        {
            NewDevice();
            NewDevice();
            // total is the admin's device count, which includes at least the two just made.
            int total = _soap.Call<List<Device>>(Core, "IDeviceService", "GetAllDevices", "nUserId", AdminId, "dt", DateTime.Now).Count;
            Assert.Single(_soap.Call<List<Device>>(Core, "IDeviceService", "GetDevicePage", "nUserId", AdminId, "startRow", 1, "length", 1));
            // startRow is a zero-based offset and length past the end is cut short: with total 12,
            // rows 1 to 11 give 11 rows.
            Assert.Equal(total - 1, _soap.Call<List<Device>>(Core, "IDeviceService", "GetDevicePage", "nUserId", AdminId, "startRow", 1, "length", total + 5).Count);
            // Starting at row total, one past the last, gives an empty page.
            Assert.Empty(_soap.Call<List<Device>>(Core, "IDeviceService", "GetDevicePage", "nUserId", AdminId, "startRow", total, "length", 10));
        }

        // ---- location reports ----

        private static int InsertReport(int deviceId, DateTime at, bool alert, string landmark, string db = "M1FleetV3")
        {
            using (var connection = WebCommHost.OpenDb(db))
            {
                // SCOPE_IDENTITY in the same batch gives the new row's ID; the cast to int lets
                // ExecuteScalar be unboxed as int.
                var insert = new System.Data.SqlClient.SqlCommand("INSERT INTO LocationReport (Device_ID, [Type], DateTime_Received, DateTime_Actual, IsOldPositionFlag, AlertFlag) VALUES (@d, 12, @t, @t, 0, @a); SELECT CAST(SCOPE_IDENTITY() AS int)", connection);
                insert.Parameters.AddWithValue("@d", deviceId);
                insert.Parameters.AddWithValue("@t", at);
                insert.Parameters.AddWithValue("@a", alert);
                int id = (int)insert.ExecuteScalar();
                // The MainReport row shares the report's ID and carries its landmark and position.
                var main = new System.Data.SqlClient.SqlCommand("INSERT INTO MainReport (Report_ID, Landmark, Latitude, Longitude) VALUES (@r, @l, 14.5, 121.0)", connection);
                main.Parameters.AddWithValue("@r", id);
                main.Parameters.AddWithValue("@l", landmark);
                main.ExecuteNonQuery();
                return id;
            }
        }

        [Fact]
        public void LocationReportsAreListedPagedAndFilteredAndAlertsCleared()
        {
            Device dev = NewDevice();
            DateTime day = DateTime.Today.AddDays(-1);
            for (int i = 0; i < 5; i++)
            {
                // Hours 0 to 4; only hour 4 is an alert, and the landmark is Makati on hours 0, 2
                // and 4 and Pasig on 1 and 3.
                InsertReport(dev.ID, day.AddHours(i), i == 4, i % 2 == 0 ? "Makati" : "Pasig");
            }
            // From one minute before hour 0 to hour 6, so all five reports fall inside.
            DateTime from = day.AddMinutes(-1), to = day.AddHours(6);

            Assert.Equal(5, _soap.Call<int>(Core, "ILocationReportService", "GetTotalRecordsLocationReportsDevice", "AssetID", dev.ID, "dtStart", from, "dtEnd", to));
            var page = _soap.Call<List<LocationReport>>(Core, "ILocationReportService", "GetLocationReportDevice", "AssetID", dev.ID, "nStartRow", 1, "nNumberOfRecords", 2, "dtStart", from, "dtEnd", to, "bIncludeAssetReport", false);
            // Newest first with a zero-based start: row 0 is hour 4, so start 1 with two records
            // gives hours 3 and 2.
            Assert.Equal(new[] { day.AddHours(3), day.AddHours(2) }, page.Select(r => r.DateTime_Actual.Value).ToArray());

            var makati = _soap.Call<List<LocationReport>>(Core, "ILocationReportService", "GetLocationReportDeviceInBetweenDatesAndOtherFilter", "DevId", dev.ID, "nStartRow", 0, "nNumberOfRecords", 10, "dtStart", from, "dtEnd", to, "nReportFilter", -1, "sLandmark", "Makati", "reportFilters", "");
            // Filtering on the landmark leaves hours 0, 2 and 4.
            Assert.Equal(3, makati.Count);
            // Pages starting at 0 and 2, two rows each, give hours 4, 3, 2 and 1; hour 0 is row 4
            // and not fetched.
            var pages = new[] { 0, 2 }.SelectMany(start => _soap.Call<List<LocationReport>>(Core, "ILocationReportService", "GetLocationReportDeviceInBetweenDatesAndOtherFilter", "DevId", dev.ID, "nStartRow", start, "nNumberOfRecords", 2, "dtStart", from, "dtEnd", to, "nReportFilter", -1, "sLandmark", "", "reportFilters", ""));
            Assert.Equal(new[] { day.AddHours(4), day.AddHours(3), day.AddHours(2), day.AddHours(1) }, pages.Select(r => r.DateTime_Actual.Value).ToArray());

            var alerts = _soap.Call<List<LocationReport>>(Core, "ILocationReportService", "GetAlertLocationReportDevice", "DevID", dev.ID, "nStartRow", 0, "nNumberOfRecords", 10);
            // Only the hour-4 report carries the alert flag.
            Assert.Single(alerts);
            _soap.Call(Core, "ILocationReportService", "RemoveAlertFlag", "lr", alerts[0]);
            // After RemoveAlertFlag the device's alert count must be 0.
            Assert.Equal(0, _soap.Call<int>(Core, "ILocationReportService", "GetTotalRecordsAlertLocationReportsDevice", "DeviceID", dev.ID, "bIncludeAssetReport", false));

            _soap.Call(Core, "ILocationReportService", "MoveToOtherAsset", "lr", alerts[0], "nNewAssetID", 777);
            // The moved report is checked in its AssetId column, with 777 as the new asset ID.
            Assert.Equal(777, Convert.ToInt32(WebCommHost.Scalar("SELECT AssetId FROM LocationReport WHERE ID = @id", "@id", alerts[0].ID)));

            // All five reports get AssetId dev.ID + 500000, e.g. device 42 gives 500042, and the
            // asset query with nReportFilter 0 must return all five.
            WebCommHost.Scalar("UPDATE LocationReport SET AssetId = @a WHERE Device_ID = @d", "@a", dev.ID + 500000, "@d", dev.ID);
            var assetAlerts = _soap.Call<List<LocationReport>>(Core, "ILocationReportService", "GetLocationReportAssetInBetweenDatesAndOtherFilter", "AssetId", dev.ID + 500000, "nStartRow", 0, "nNumberOfRecords", 10, "dtStart", from, "dtEnd", to, "nReportFilter", 0, "sLandmark", "", "reportFilters", "");
            Assert.Equal(5, assetAlerts.Count);

            // A report without its main report is left out of the unpaged list.
            WebCommHost.Scalar("INSERT INTO LocationReport (Device_ID, [Type], DateTime_Received, DateTime_Actual, IsOldPositionFlag) VALUES (@d, 12, @t, @t, 0)", "@d", dev.ID, "@t", day.AddHours(5));
            var unpaged = _soap.Call<List<LocationReport>>(Core, "ILocationReportService", "GetLocationReportDeviceNoPaging", "AssetID", dev.ID, "dtStart", from, "dtEnd", to, "bIncludeAssetReport", false);
            // Expected hours 4 down to 0; the hour-5 report inserted without a MainReport row is
            // absent.
            Assert.Equal(Enumerable.Range(0, 5).Reverse().Select(h => day.AddHours(h)).ToArray(), unpaged.Select(r => r.DateTime_Actual.Value).ToArray());
        }

        // ---- zones and landmarks ----

        [Fact]
        public void ZonesAndLandmarksAreAddedChangedListedAndDeleted()
        {
            Device dev = NewDevice();
            var zone = _soap.Call<Zone>(Core, "IZoneService", "AddZone", "zon", new Zone { ZoneName = Unique("z"), ZoneRadius = 100 });
            // Two points with ZIndex 0 and 1 are added to the new zone.
            var points = new List<ZonePoint> { new ZonePoint { ZoneID = zone.ID, ZIndex = 0, Latitude = 14.5, Longitude = 121.0 }, new ZonePoint { ZoneID = zone.ID, ZIndex = 1, Latitude = 14.6, Longitude = 121.1 } };
            _soap.Call(Core, "IZoneService", "InsertZonePoints", "zonepts", points);
            _soap.Call(Core, "IZoneService", "InsertRLZoneDevice", "rlZoneDevice", new RL_Zone_Device { ZoneID = zone.ID, DeviceID = dev.ID });

            zone.ZoneName = zone.ZoneName + "x";
            _soap.Call<Zone>(Core, "IZoneService", "UpdateZone", "zon", zone);
            // After UpdateZone, the zone's earlier points are expected to be gone.
            Assert.Empty(_soap.Call<List<ZonePoint>>(Core, "IZoneService", "GetZonePoints", "zone_id", zone.ID));
            // The renamed zone must be listed for the admin under its new name.
            Assert.Contains(_soap.Call<List<Zone>>(Core, "IZoneService", "GetZones", "nUserID", AdminId), z => z.ID == zone.ID && z.ZoneName == zone.ZoneName);

            _soap.Call(Core, "IZoneService", "DeleteZone", "zon", zone);
            // GetDeletedZones, asked about the zone just deleted, returns its ID.
            Assert.Equal(new[] { zone.ID }, _soap.Call<List<int>>(Core, "IZoneService", "GetDeletedZones", "zoneIds", new[] { zone.ID }).ToArray());

            var ld = _soap.Call<CustomLandmark>(Core, "ICustomLandmark", "AddLandmark", "ld", new CustomLandmark { PlaceName = Unique("ld"), Latitude = 14.5, Longitude = 121.0 });
            _soap.Call(Core, "ICustomLandmark", "AddDevicesToLD", "nDeviceIds", new[] { dev.ID }, "LDID", ld.ID);
            // The landmark's device list holds exactly the one device added.
            Assert.Equal(new[] { dev.ID }, _soap.Call<int[]>(Core, "ICustomLandmark", "GetDevicesFromLD", "nLD", ld.ID));
            ld.PlaceName = ld.PlaceName + "x";
            _soap.Call<CustomLandmark>(Core, "ICustomLandmark", "UpdateLandmark", "ld", ld);
            Assert.Contains(_soap.Call<List<CustomLandmark>>(Core, "ICustomLandmark", "GetCustomLandmarks"), l => l.PlaceName == ld.PlaceName);
            _soap.Call(Core, "ICustomLandmark", "DeleteLandmark", "ld", ld);
            // After DeleteLandmark, no landmark with that ID is listed.
            Assert.DoesNotContain(_soap.Call<List<CustomLandmark>>(Core, "ICustomLandmark", "GetCustomLandmarks"), l => l.ID == ld.ID);
        }

        // ---- modems and SMS ----

        [Fact]
        public void ModemsAssignmentsAndTheOutboxWork()
        {
            Device dev = NewDevice();
            string imei = Unique("86");
            // The modem row is inserted directly with port ttyWC and the random IMEI.
            WebCommHost.Scalar("INSERT INTO Modem (IMEI, Port, CurrentMobileNo, Active) VALUES (@i, 'ttyWC', '0918', 1)", "@i", imei);
            // Links the modem to the account with the lowest ID; the test expects it then to
            // appear in the admin's GetModems with ComPort "ttyWC".
            WebCommHost.Scalar("INSERT INTO RL_Account_Modem (Account_ID, IMEI) SELECT MIN(ID), @i FROM Account", "@i", imei);
            DataTable modems = _soap.Call<DataTable>(Core, "IRL_Modem_Device_Service", "GetModems", "nUserID", AdminId);
            Assert.Contains(modems.Rows.Cast<DataRow>(), r => (string)r["IMEI"] == imei && (string)r["ComPort"] == "ttyWC");

            _soap.Call<RL_Modem_Device>(Core, "IRL_Modem_Device_Service", "AddModemDeviceAssignment", "nDeviceID", dev.ID, "sModemIMEI", imei);
            // The assignment string starts with port, IMEI and ":", e.g. "ttyWC:86a1b2c3d4:".
            Assert.StartsWith("ttyWC:" + imei + ":", _soap.Call<string>(Core, "IRL_Modem_Device_Service", "GetCurrentModemAssignment", "nDeviceID", dev.ID, "nUserID", AdminId));
            Assert.Equal(1, _soap.Call<int>(Core, "IRL_Modem_Device_Service", "GetDeviceCountModem", "sIMEI", imei));
            Assert.NotNull(_soap.Call<string>(Core, "IRL_Modem_Device_Service", "GetRecommendedModemAvailable"));

            int id = _soap.Call<int>(Core, "IMsgService", "InsertOutboundSMS", "sSMS", "*FIND*", "sModemIMEI", imei, "sDestination", dev.Mobile_No, "nUserID", AdminId);
            // A newly queued outbound SMS is stored with Status 0.
            Assert.Equal(0, Convert.ToInt32(WebCommHost.Scalar("SELECT Status FROM OutboundSMS WHERE Msg_ID = @id", "@id", id)));

            DateTime from = DateTime.Now.AddMinutes(-5), to = DateTime.Now.AddMinutes(5);
            // sNumber is a comma-separated list with an extra entry that matches nothing, and the
            // count must still be 1.
            Assert.Equal(1, _soap.Call<int>(Core, "IMsgService", "GetOutBoundSMSCount", "dtStart", from, "dtEnd", to, "sNumber", dev.Mobile_No + ",x", "nUserID", AdminId));
            DataTable outbox = _soap.Call<DataTable>(Core, "IMsgService", "GetOutBoundSMS", "dtStart", from, "dtEnd", to, "nStartRow", 0, "nNumberOfRecords", 10, "sNumber", dev.Mobile_No, "nUserID", AdminId);
            // The first outbox row carries the text, the device name and the sending user's name.
            Assert.Equal("*FIND*", outbox.Rows[0]["MessageText"]);
            Assert.Equal(dev.Name, outbox.Rows[0]["Device"]);
            Assert.Equal("admin", outbox.Rows[0]["User"]);
        }

        // ---- system ----

        [Fact]
        public void SettingsLogsComponentsApnAndFuelSetupAreKept()
        {
            Device dev = NewDevice();
            // A random type from 1000 to 999999 keeps this setting apart from other rows, so
            // Single finds just the one inserted.
            int type = new Random().Next(1000, 1000000);
            _soap.Call(Core, "ISystemService", "InsertGlobalSettings", "settings", new GlobalSetting { AppSettingsType = type, AppSettingsValue = 1, CurrentValue = "on" }, "dt", DateTime.Now);
            Assert.Equal("on", _soap.Call<List<GlobalSetting>>(Core, "ISystemService", "GetGlobalSettings", "nType", type, "dt", DateTime.Now).Single().CurrentValue);
            _soap.Call(Core, "ISystemService", "InsertRLDeviceGlobaSettings", "deviceID", dev.ID, "settingsID", 5, "sValue", "1", "dt", DateTime.Now);
            // The device setting's State is read back as the "1" written.
            Assert.Equal("1", _soap.Call<List<RL_Device_GlobalSetting>>(Core, "ISystemService", "GetRLDeviceGlobalSettings", "deviceID", dev.ID, "dt", DateTime.Now).Single().State);

            var logs = _soap.Call<List<SysLog>>(Core, "ISystemService", "GetSysLogs", "nStartRow", 0, "nNumberOfRecords", 50, "dtStart", DateTime.Now.AddMinutes(-5), "dtEnd", DateTime.Now.AddMinutes(5));
            // Adding the device is expected to have logged EventID 9101 with the device name as
            // Parameters.
            Assert.Contains(logs, l => l.EventID == 9101 && l.Parameters == dev.Name);

            // The service's component row 1002 must report CurrentStatus 2.
            Assert.Contains(_soap.Call<List<ServerComponent>>(Core, "IServerComponentService", "GetServerComponentStatus"), c => c.SystemServerID == 1002 && c.CurrentStatus == 2);

            var apn = _soap.Call<AccessPointName>(Core, "IAPNService", "AddNewAPN", "APNName", "internet", "Username", "u", "Password", "p", "IMSI", "", "ProfileName", "p1");
            _soap.Call(Core, "IAPNService", "AssignAPNToDevice", "apn", apn, "dev", dev);
            // The Device.APN column holds the assigned APN's ID.
            Assert.Equal(apn.ID, Convert.ToInt32(WebCommHost.Scalar("SELECT APN FROM Device WHERE ID = @id", "@id", dev.ID)));

            _soap.Call<DeviceAnalogFuelSetup>(Core, "IDeviceAnalogFuelSetup", "UpdateDeviceAnalogFuelSetup", "deviceAnalogFuelSetup", new DeviceAnalogFuelSetup { Device_ID = dev.ID, MaxFuelRange = "60", MinFuelRange = "0", DateTimeCreated = DateTime.Now, DateTimeModified = DateTime.Now });
            // The fuel setup written for the device is read back with MaxFuelRange "60".
            Assert.Equal("60", _soap.Call<DeviceAnalogFuelSetup>(Core, "IDeviceAnalogFuelSetup", "GetDeviceAnalogFuelSetup", "devid", dev.ID).MaxFuelRange);
        }

        // ---- MelraVex ----

        [Fact]
        public void AssetsVehiclesLinksFuelRecordsAndLicenceAreKept()
        {
            Device dev = NewDevice();
            var group = _soap.Call<AssetGroup>(Business, "IAssetGroupService", "AddAssetGroup", "v", new AssetGroup { Name = Unique("ag"), Flag = true });
            Assert.Contains(_soap.Call<List<AssetGroup>>(Business, "IAssetGroupService", "GetAllAssetGroup", "sFilter", "", "nUserID", AdminId), g => g.ID == group.ID);

            // Group takes the new asset group's ID.
            var asset = _soap.Call<Asset>(Business, "IAssetService", "AddAsset", "v", new Asset { Type = (int)AssetType.VEHICLE, Group = group.ID });
            string plate = Unique("P");
            _soap.Call<Vehicle>(Business, "IVehicleService", "AddVehicle", "v", new Vehicle { Asset_ID = asset.ID, PlateNo = plate });
            _soap.Call(Business, "IRL_Asset_Device", "AddAssetDeviceAssignment", "asset", asset, "dev", dev);

            // The asset found through the device must be the one just assigned, with the one
            // vehicle and its plate.
            Asset assigned = _soap.Call<Asset>(Business, "IAssetService", "GetAssignedAssetFromDevice", "nDeviceID", dev.ID, "nUserID", AdminId);
            Assert.Equal(asset.ID, assigned.ID);
            Assert.Equal(plate, assigned.Vehicles.Single().PlateNo);
            var vehicle = _soap.Call<Vehicle>(Business, "IVehicleService", "GetVehicleWithPlateNo", "sPlateNo", plate);
            // The vehicle found by plate leads back to the assigned device.
            Assert.Equal(dev.ID, _soap.Call<Device>(Business, "IVehicleService", "GetCurrentDevice", "v", vehicle).ID);

            _soap.Call<FuelRecord>(Business, "IFuelRecordService", "AddFuelRecord", "fue", new FuelRecord { AssetID = asset.ID, FuelValue = 40, AmountValue = 2000, DateTimePurchased = DateTime.Today });
            // FuelValue is cast to int before comparing, since the record stores 40.
            Assert.Equal(40, (int)_soap.Call<List<FuelRecord>>(Business, "IFuelRecordService", "GetFuelRecord", "nAssetID", asset.ID, "dtStart", DateTime.Today.AddDays(-1), "dtEnd", DateTime.Today.AddDays(1)).Single().FuelValue);

            // The key and code are read back and passed unchanged to UpdateRegistrationDetails.
            string key = _soap.Call<string>(Business, "ILicenseService", "GetRegistrationKeyOfDb");
            string code = _soap.Call<string>(Business, "ILicenseService", "GetLicenseCodeOfDB");
            _soap.Call(Business, "ILicenseService", "UpdateRegistrationDetails", "LicenseCode", code, "DBVersion", "4", "RegistrationKey", key, "OSName", "Linux", "OSCaption", "Debian", "OSArchitecture", "64", "CompanyName", "Fleet Co", "Name", "Ana", "Email", "ana@example.com", "MobileNo", "0917");
            // GetLicenseDetailsOfDB returns the name, company and e-mail just written, in that
            // order.
            Assert.Equal(new[] { "Ana", "Fleet Co", "ana@example.com" }, _soap.Call<string[]>(Business, "ILicenseService", "GetLicenseDetailsOfDB"));
        }

        // ---- reports and request logging ----

        [Fact]
        public void ReportServiceReturnsTheRowsOfTheQuery()
        {
            DataTable rows = _soap.Call<DataTable>(Report, "IReportGenService", "GetReport", "SQL", "SELECT SystemServerID FROM ServerComponent ORDER BY SystemServerID");
            // GetReport runs the given query and returns its rows; the seeded ServerComponent IDs
            // are expected to be 1001, 1002 and 1003.
            Assert.Equal(new[] { 1001, 1002, 1003 }, rows.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r[0])).ToArray());
        }

        [Fact]
        public void RequestHeadersAreLoggedWithTheAuthenticationMasked()
        {
            // The authentication header's value names the log file, so a unique value like
            // "1_admin_" plus 8 hex digits gives a file only this test reads.
            string key = Unique("1_admin_");
            var client = new SoapClient(WebCommHost.BaseUri);
            client.Headers["authentication"] = key;
            client.Headers["X-Client"] = "desktop";
            // The call's answer does not matter here; it only has to pass through the header
            // logging.
            client.Call<string>(Core, "IServerComponentService", "GetServerTimeZoneInfo");

            string log = Path.Combine(_host.LogDir, key + ".log");
            string text = null;
            // Waits up to 20 × 250 ms = 5 s for the service to create the log.
            for (int i = 0; i < 20 && !File.Exists(log); i++) System.Threading.Thread.Sleep(250);
            // ReadWrite sharing lets the file be read while the service may still have it open.
            using (var stream = new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream)) text = reader.ReadToEnd();
            Assert.Contains("X-Client=desktop", text);
            // The authentication header's value is logged as "***", while other headers appear as
            // name=value.
            Assert.Contains("authentication=***", text);
        }
    }
}

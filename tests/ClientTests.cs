/*
 * Exercises the desktop client's own code without its UI. One test hosts the communication server
 * through WebCommHost and drives the user and device service proxies over a custom binding: it
 * signs in, reads permissions, adds a group and a device, then lists devices. A second test parses
 * the release XML in the client's build output. A third writes an XLS file through NPOIUtilities.
 * The tests share no state; the WCF test opens and disposes its own host.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Pelvotra.M1.Tests.Client;
using AppRelease = Pelvotra.M1.Core.AppRelease;
using Pelvotra.M1.Tests.WebComm;
using Device = Pelvotra.M1.Core.Device;
using DeviceServiceClient = Pelvotra.M1.Win.Client.MiveRio.DeviceServiceClient;
using User = Pelvotra.M1.Security.User;
using User_Group = Pelvotra.M1.Security.User_Group;
using UserServiceClient = Pelvotra.M1.Win.Client.TMSecurityService.UserServiceClient;
using Xunit;

namespace Pelvotra.M1.Tests
{
    /// <summary>
    /// The desktop client's own WCF clients against the communication server under
    /// mono-service, over a binding Mono's client can send (see XopTextEncodingBindingElement).
    /// </summary>
    public class ClientTests
    {
        /// <summary>
        /// The transport's MaxReceivedMessageSize is raised to int.MaxValue so that large replies,
        /// such as the full device list, are not refused by WCF's default receive quota.
        /// </summary>
        private static Binding MonoBinding()
        {
            return new CustomBinding(new XopTextEncodingBindingElement(), new HttpTransportBindingElement { MaxReceivedMessageSize = int.MaxValue });
        }

        private static EndpointAddress Address(string service)
        {
            // The service name is appended directly to WebCommHost.BaseUri with no separator
            // added. For example, "miverio.svc" gives the device service's address.
            return new EndpointAddress(WebCommHost.BaseUri + service);
        }

        [Fact]
        public void ServiceClientsSignInAndListTheAddedDevice()
        {
            // The host must be running before either proxy calls it. It is disposed only after the
            // finally block has aborted both proxies.
            using (new WebCommHost())
            {
                var users = new UserServiceClient(MonoBinding(), Address("tmsecurityservice.svc"));
                var devices = new DeviceServiceClient(MonoBinding(), Address("miverio.svc"));
                try
                {
                    // A wrong password is expected to return null rather than raise a fault. The
                    // right password returns a user whose Session field parses as a GUID.
                    Assert.Null(users.Authenticate("admin", "wrong"));
                    User admin = users.Authenticate("admin", "admin");
                    Assert.NotNull(admin);
                    Assert.Equal("admin", admin.Username);
                    Assert.True(Guid.TryParse(admin.Session, out Guid session));
                    Assert.NotEmpty(users.GetAvailablePermissions(admin.User_ID));
                    // Takes the admin's first group. An admin with no group would make index 0
                    // throw here.
                    Assert.NotEmpty(users.GetGroupPermissions(users.GetGroupOfUser(admin.User_ID)[0].UserGroup_ID.Value));

                    // An eight-hex-character random suffix keeps the group and device names unique
                    // across runs against the same database, so the Contains checks match only
                    // this run's rows.
                    string name = "dev" + Guid.NewGuid().ToString("N").Substring(0, 8);
                    User_Group group = users.AddUserGroup(new User_Group { User_Group_Desc = name, Enabled = true });
                    Assert.Contains(users.GetAllUserGroups(admin.User_ID), g => g.User_Group_ID == group.User_Group_ID && g.User_Group_Desc == name);

                    // The IMEI is "35" followed by eight random hex characters, so it differs on
                    // every run.
                    Device added = devices.AddDevice(new Device { Name = name, IMEI = "35" + Guid.NewGuid().ToString("N").Substring(0, 8), Mobile_No = "09171234567" }, admin.User_ID);
                    Assert.True(added.ID > 0);

                    Device[] all = devices.GetAllDevices(admin.User_ID, DateTime.Now);
                    Assert.Contains(all, d => d.ID == added.ID && d.Name == name);
                }
                finally
                {
                    // Abort drops each channel without a closing exchange. Cleanup therefore
                    // cannot itself throw after a failed assertion.
                    users.Abort();
                    devices.Abort();
                }
            }
        }

        [Fact]
        public void ShippedReleaseFileGivesTheReleaseTheSplashReads()
        {
            // Reads the file from the client's Debug output folder, so the client project must
            // have been built before this test runs.
            string file = Path.Combine(Programs.Root, "Pelvotra.M1.Win.Client", "bin", "Debug", "m1fleetenteprise_release.xml");
            AppRelease[] releases = AppRelease.ArrayFromXML(File.ReadAllText(file));

            AppRelease release = Assert.Single(releases);
            Assert.All(new[] { release.ClientVersion, release.DBVersion, release.MsgServerVersion, release.CommServerVersion, release.UpdateVersion }, Assert.NotNull);
            Assert.Equal(new DateTime(2026, 12, 19), release.ReleaseDate);
            Assert.NotEmpty(release.ReleaseInfo);
        }

        [Fact]
        public void XlsExportTakesADeviceNameLongerThanASheetName()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xls");
            var lines = new[] { new[] { "DateTime", "Odometer (km)" }, new[] { "2026-12-19 08:00", "1200.5" } };
            try
            {
                // The sheet title is longer than the 31 characters an Excel sheet name allows. The
                // test only requires that ConvertWithNPOI returns true and writes a non-empty
                // file.
                Assert.True(Pelvotra.M1.Win.Client.NPOIUtilities.ConvertWithNPOI(file, "Delivery Van Number 12 Latest Odometer", lines));
                Assert.True(new FileInfo(file).Length > 0);
            }
            finally
            {
                // The temporary file is deleted in finally, so it is removed even when an
                // assertion fails.
                File.Delete(file);
            }
        }
    }
}

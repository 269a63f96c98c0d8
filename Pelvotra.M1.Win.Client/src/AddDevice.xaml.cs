/*
 * Fills a device form that serves both adding and editing, and saves it through the core service.
 * On load it offers three fixed device lines and fetches the user's device groups, preselecting
 * PreSelectedGroup by name. In Edit mode with DeviceToUpdate set, it also copies that device into
 * the fields. Save reuses DeviceToUpdate when editing, or builds a new Device, then calls
 * UpdateDevice or AddDevice; a newly added device is also linked to AssetSelected. DialogResult
 * becomes true only when these service calls return without throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Windows;
using Pelvotra.M1.Business;
using Pelvotra.M1.Core;
using Pelvotra.M1.Win.Client.MelraVex;
using Pelvotra.M1.Win.Client.MiveRio;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Adds a device (AddDevice of the core service) or edits DeviceToUpdate (UpdateDevice): name, mobile number,
    /// IMEI, device line and group. A new device is assigned to AssetSelected when the caller gives one
    /// (AddAssetDeviceAssignment of the business service). AssetAdded holds an asset added for the device, if any.
    /// </summary>
    public partial class AddDevice : Window
    {
        /// <summary>
        /// A single binding is shared by every service client this window creates.
        /// </summary>
        private BasicHttpBinding binding;

        public AddDevice()
        {
            InitializeComponent();

            binding = Utilities.CreateMtomBinding(655360);
        }

        public ERecordMaintenaceMode RecordMaintenanceMode { get; set; }

        public Device DeviceToUpdate { get; set; }

        public Asset AssetToUpdate { get; set; }

        public Asset AssetSelected { get; set; }

        public Asset AssetAdded { get; set; }

        /// <summary>Name of the group the new device goes to.</summary>
        public string PreSelectedGroup { get; set; }

        private void h_AddDevice_Loaded(object sender, RoutedEventArgs e)
        {
            // Each entry pairs a PelvotraDeviceLine value, as int, with its display text.
            cboDeviceType.ItemsSource = new List<KeyValuePair<int, string>>
            {
                new KeyValuePair<int, string>((int)PelvotraDeviceLine.Pelvotra_T22, "Pelvotra T22"),
                new KeyValuePair<int, string>((int)PelvotraDeviceLine.Pelvotra_T23, "Pelvotra T23"),
                new KeyValuePair<int, string>((int)PelvotraDeviceLine.Pelvotra_Pocket, "Pelvotra Pocket")
            };

            try
            {
                DeviceGroupServiceClient serviceDeviceGrp = new DeviceGroupServiceClient(binding, new EndpointAddress(StaticFields.ServiceCoreHostAddress));
                Device_Group[] groups = serviceDeviceGrp.GetAllDeviceGroups(StaticFields.UserID);
                cboGroup.ItemsSource = groups;
                // If no group has that name, FirstOrDefault gives null and nothing is selected.
                if (!String.IsNullOrEmpty(PreSelectedGroup) && groups != null)
                {
                    cboGroup.SelectedItem = groups.FirstOrDefault(g => g.Name == PreSelectedGroup);
                }
            }
            catch (Exception exc)
            {
                // A failed group fetch is only logged, so the window still opens with no groups
                // and saves a null Group_ID.
                TMClientSettings.Logger.Error("Error on AddDevice.GetAllDeviceGroups: " + exc.Message + " " + exc.StackTrace);
            }

            // The asset box shows AssetToUpdate's ID, or AssetSelected's when that is null, or
            // stays empty when neither is set.
            Asset asset = AssetToUpdate ?? AssetSelected;
            txtAsset.Text = asset != null ? asset.ID.ToString() : string.Empty;

            if (RecordMaintenanceMode == ERecordMaintenaceMode.Edit && DeviceToUpdate != null)
            {
                txtName.Text = DeviceToUpdate.Name;
                txtMobileNo.Text = DeviceToUpdate.Mobile_No;
                txtIMEI.Text = DeviceToUpdate.IMEI;
                // Setting SelectedValue selects the item whose value matches; a DeviceType or
                // Group_ID with no matching entry leaves nothing selected.
                cboDeviceType.SelectedValue = DeviceToUpdate.DeviceType;
                cboGroup.SelectedValue = DeviceToUpdate.Group_ID;
            }
        }

        private void h_btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Only the name is required; the mobile number and IMEI may be saved as empty strings.
            if (String.IsNullOrEmpty(txtName.Text.Trim()))
            {
                MessageBox.Show("Please enter the device name.");
                return;
            }

            // In edit mode the fields are written straight onto DeviceToUpdate, so the caller's
            // object holds the new values even if UpdateDevice then fails.
            Device dev = RecordMaintenanceMode == ERecordMaintenaceMode.Edit && DeviceToUpdate != null ? DeviceToUpdate : new Device();
            dev.Name = txtName.Text.Trim();
            dev.Mobile_No = txtMobileNo.Text.Trim();
            dev.IMEI = txtIMEI.Text.Trim();
            dev.DeviceType = (int?)cboDeviceType.SelectedValue;
            dev.Group_ID = (int?)cboGroup.SelectedValue;

            try
            {
                DeviceServiceClient serviceDevice = new DeviceServiceClient(binding, new EndpointAddress(StaticFields.ServiceCoreHostAddress));
                // This is a reference comparison: it is true only when DeviceToUpdate was reused
                // above, so a new Device always takes the add branch.
                if (dev == DeviceToUpdate)
                {
                    serviceDevice.UpdateDevice(dev);
                }
                else
                {
                    // Only new devices get Enabled and the two timestamps, taken from the local
                    // clock; an update keeps whatever values DeviceToUpdate carried.
                    dev.Enabled = true;
                    dev.DateTimeCreated = DateTime.Now;
                    dev.DateTimeLastModified = DateTime.Now;
                    Device added = serviceDevice.AddDevice(dev, StaticFields.UserID);
                    // The assignment uses the device the service returns, not dev; if AddDevice
                    // returns null, the assignment is skipped but DialogResult is still set to
                    // true.
                    if (added != null && AssetSelected != null)
                    {
                        RL_Asset_DeviceClient assetDeviceClient = new RL_Asset_DeviceClient(binding, new EndpointAddress(StaticFields.ServiceBusinessHostAddress));
                        assetDeviceClient.AddAssetDeviceAssignment(AssetSelected, added);
                    }
                }
                DialogResult = true;
            }
            catch (Exception exc)
            {
                // On any failure the window stays open with its inputs, so the user can change
                // them and save again.
                TMClientSettings.Logger.Error("Error on AddDevice.Save: " + exc.Message + " " + exc.StackTrace);
                MessageBox.Show(exc.Message);
            }
        }
    }
}

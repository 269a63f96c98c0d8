/*
 * Asks the user service for the account list when the window loads and preselects the target's
 * current account. On OK, it writes the chosen account into the target's Core object and sends it
 * to the core service. For a group, it saves the group first and then each of its devices one by
 * one. Failures are logged and shown in a message box, and the window stays open. Device and
 * DeviceGroup must be set before the window loads. When both are set, Device wins.
 */
using System;
using System.ServiceModel;
using System.Windows;
using Pelvotra.M1.Win.Client.MiveRio;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Puts a device, or a device group with its devices, under one account (Account_ID), saved through the core
    /// service (UpdateDevice, UpdateDeviceGroup).
    /// </summary>
    public partial class AssignAccount : Window
    {
        public AssignAccount()
        {
            InitializeComponent();
        }

        public DeviceDisplay Device { get; set; }

        public DeviceGroupDisplay DeviceGroup { get; set; }

        private void h_AssignAccount_Loaded(object sender, RoutedEventArgs e)
        {
            // The heading shows the device name, else the group name, else an empty string when
            // neither target is set.
            txtTarget.Text = Device != null ? Device.DeviceCore.Name : (DeviceGroup != null ? DeviceGroup.Name : string.Empty);
            try
            {
                cboAccounts.ItemsSource = Account.CreateUserServiceClient().GetAccounts();
                // A null Account_ID, or no target, leaves the combo without a selection, so OK
                // does nothing until the user picks an account.
                cboAccounts.SelectedValue = Device != null ? Device.DeviceCore.Account_ID : (DeviceGroup != null ? DeviceGroup.Device_GroupCore.Account_ID : null);
            }
            catch (Exception exc)
            {
                // If loading fails, the combo stays empty and the window stays open, so OK cannot
                // save anything.
                TMClientSettings.Logger.Error("Error on AssignAccount.GetAccounts: " + exc.Message + " " + exc.StackTrace);
                MessageBox.Show(exc.Message);
            }
        }

        private void h_btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Returning here leaves DialogResult unset, so the dialog stays open.
            if (cboAccounts.SelectedValue == null || (Device == null && DeviceGroup == null))
            {
                return;
            }
            // This cast runs outside the try, so the selected value must be a boxed int.
            int nAccountID = (int)cboAccounts.SelectedValue;
            try
            {
                // The two service clients share one binding and one endpoint.
                BasicHttpBinding binding = Utilities.CreateMtomBinding(655360);
                EndpointAddress endpoint = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                DeviceServiceClient serviceDevice = new DeviceServiceClient(binding, endpoint);

                if (Device != null)
                {
                    // The Core object changes before the call, so if the call fails the in-memory
                    // object still keeps the new account.
                    Device.DeviceCore.Account_ID = nAccountID;
                    serviceDevice.UpdateDevice(Device.DeviceCore);
                }
                else
                {
                    // An exception in the loop below stops it, and updates already sent are not
                    // undone here.
                    DeviceGroup.Device_GroupCore.Account_ID = nAccountID;
                    new DeviceGroupServiceClient(binding, endpoint).UpdateDeviceGroup(DeviceGroup.Device_GroupCore);
                    if (DeviceGroup.Devices != null)
                    {
                        foreach (DeviceDisplay dev in DeviceGroup.Devices)
                        {
                            dev.DeviceCore.Account_ID = nAccountID;
                            serviceDevice.UpdateDevice(dev.DeviceCore);
                        }
                    }
                }
                // This is reached only after every update call has returned, and it closes a
                // dialog shown with ShowDialog.
                DialogResult = true;
            }
            catch (Exception exc)
            {
                TMClientSettings.Logger.Error("Error on AssignAccount.Save: " + exc.Message + " " + exc.StackTrace);
                MessageBox.Show(exc.Message);
            }
        }
    }
}

/*
 * Shows one device's name, IMEI, firmware and two name/version pairs in a window, and lets the
 * user change the IMEI. The caller sets DeviceRecord before showing the window. On load, Display
 * replaces that record with a fresh copy fetched by ID from the device service. When the button is
 * clicked and the security token grants the right, UpdateDevice refuses an IMEI already held by
 * another device and otherwise saves the record. The window then closes with DialogResult true.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Pelvotra.M1.Win.Client.MiveRio;
using Pelvotra.M1.Core;
using System.ServiceModel;


namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Interaction logic for DeviceVersion.xaml
    /// </summary>
    public partial class DeviceVersion : Window
    {
        #region Members

        /// <summary>
        /// Record being shown; Display replaces it with the service's copy, so the IMEI edit in
        /// UpdateDevice is applied to that fetched instance.
        /// </summary>
        private Device devSelected;

        #endregion

        #region Contructors

        public DeviceVersion()
        {
            InitializeComponent();
        }        

        #endregion

        #region Properties

        /// <summary>
        /// Must be assigned before the window loads; if it stays null, Display does nothing and
        /// every text box stays empty.
        /// </summary>
        public Device DeviceRecord
        {
            get { return devSelected; }
            set { devSelected = value; }
        }
        #endregion

        #region Methods

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Display();
        }

        private void Display()
        {
            // Fetches the record again by ID and fills the text boxes; the two version boxes join
            // name and version with a comma, so a name "A" with version "2" shows "A,2".
            if (devSelected != null)
            {
                
                EndpointAddress core_endpoint = new EndpointAddress(StaticFields.ServiceCoreHostAddress);

                BasicHttpBinding core_binding = new BasicHttpBinding();
                // The same MTOM encoding, proxy setting and 655360-byte buffer and message limits
                // are repeated in UpdateDevice, so a change here likely belongs there too.
                core_binding.MessageEncoding = WSMessageEncoding.Mtom;
                core_binding.UseDefaultWebProxy = true;
                
                core_binding.TextEncoding = Encoding.UTF8;
                core_binding.MaxBufferSize = 655360;
                core_binding.MaxReceivedMessageSize = 655360;

                DeviceServiceClient client = new DeviceServiceClient(core_binding, core_endpoint);

                try
                {
                    devSelected = client.GetDeviceByID(devSelected.ID);
                }
                finally
                {
                    // A faulted channel cannot be closed cleanly, so it is aborted; otherwise
                    // Close ends it normally.
                    if (client.State == CommunicationState.Faulted) client.Abort(); else client.Close();
                }
                // Reached only after a successful fetch; if GetDeviceByID throws, the exception
                // leaves Display after the finally and no box is filled.
                txtDeviceName.Text = devSelected.Name;
                txtIMEI.Text = devSelected.IMEI;
                txtFirmware.Text = devSelected.Firmware;
                txtLDVersion.Text = devSelected.LD_Name + "," + devSelected.LD_Version;
                txtLFVersion.Text = devSelected.LF_Name + "," + devSelected.LF_Version;
            }
        }

        private void h_btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Saving happens only when the token grants right 2004; without it the dialog still
            // closes with DialogResult true and nothing is sent.
            if (StaticFields.SecToken.HasAccess(2004.ToString()))
            {
                UpdateDevice();
            }
            
            DialogResult = true;
            this.Close();
        }

        private void UpdateDevice()
        {
            // Lists all devices for the logged user as of now, then looks for a device with a
            // different ID whose IMEI equals the typed text by exact string comparison, so case or
            // spacing differences count as distinct.
            try
            {
                EndpointAddress core_endpoint = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                EndpointAddress bussiness_endpoint = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);

                BasicHttpBinding core_binding = new BasicHttpBinding();
                core_binding.MessageEncoding = WSMessageEncoding.Mtom;
                core_binding.UseDefaultWebProxy = true;
                
                core_binding.TextEncoding = Encoding.UTF8;
                core_binding.MaxBufferSize = 655360;
                core_binding.MaxReceivedMessageSize = 655360;

                BasicHttpBinding business_binding = new BasicHttpBinding();
                business_binding.MessageEncoding = WSMessageEncoding.Mtom;
                business_binding.UseDefaultWebProxy = true;
                
                business_binding.TextEncoding = Encoding.UTF8;
                business_binding.MaxBufferSize = 655360;
                business_binding.MaxReceivedMessageSize = 655360;

                DeviceServiceClient core_client = new DeviceServiceClient(core_binding, core_endpoint);

                try
                {
                    Device[] devices = core_client.GetAllDevices(StaticFields.LoggedUser.User_ID, DateTime.Now);
                    var existDevice = (from d in devices
                                      where d.IMEI == txtIMEI.Text && d.ID != devSelected.ID
                                      select d).FirstOrDefault();

                    if (existDevice != null)
                    {
                        MessageBox.Show(this, FindResource("InfoDeviceIMEIExist").ToString(), Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                        // On a duplicate nothing is saved, but the click handler still closes the
                        // window with DialogResult true.
                        return;
                    }
                    
                    // Only the IMEI is taken from the form; the other boxes are display-only.
                    devSelected.IMEI = txtIMEI.Text;
                    core_client.UpdateDevice(devSelected);
                }
                finally
                {
                    if (core_client.State == CommunicationState.Faulted) core_client.Abort(); else core_client.Close();
                }
            }
            catch (Exception ex)
            {                
                // Failures from building endpoints or the service calls reach the click handler,
                // which then never sets DialogResult or closes the window.
                throw ex;
            }
        }
        #endregion

    }
}

/*
 * Lets the user edit a device's custom info text and save it through the device service. On load
 * the text box is filled from the assigned Device. On OK the text is written back into that
 * Device, sent with UpdateDevice over a Basic HTTP binding, and the dialog closes with a true
 * result. DeviceCoreEdit must be set before OK is clicked, since the OK handler uses the device
 * without a null check.
 */
using System;
using System.ServiceModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Pelvotra.M1.Core;
using Pelvotra.M1.Win.Client.MiveRio;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Interaction logic for DeviceCustomInfo.xaml
    /// </summary>
    public partial class DeviceCustomInfo : Window
    {
        /// <summary>
        /// Null until DeviceCoreEdit is set; in that case Window_Loaded leaves the text box empty.
        /// </summary>
        private Device devCore = null;
        public Device DeviceCoreEdit
        {
            get
            {
                return devCore;
            }
            set
            {
                devCore = value;
            }
        }
        public DeviceCustomInfo()
        {
            InitializeComponent();
        }

        private void h_btnOk_Click(object sender, RoutedEventArgs e)
        {
            // The Device object keeps the new text even if the service call below throws.
            devCore.CustomInfo = txtCustomStatus.Text;
            var myEndpoint = new EndpointAddress(StaticFields.ServiceCoreHostAddress);

            BasicHttpBinding myBinding = new BasicHttpBinding();
            // Send and receive timeouts are 10 minutes, with MTOM encoding, UTF-8 text and a
            // 655360-byte limit on buffers and received messages.
            myBinding.SendTimeout = new TimeSpan(0, 10, 0);
            myBinding.ReceiveTimeout = new TimeSpan(0, 10, 0);
            myBinding.MessageEncoding = WSMessageEncoding.Mtom;
            myBinding.UseDefaultWebProxy = true;
            myBinding.TextEncoding = System.Text.Encoding.UTF8;
            myBinding.MaxBufferSize = 655360;
            myBinding.MaxReceivedMessageSize = 655360;
            
            MiveRio.DeviceServiceClient devProxy = new MiveRio.DeviceServiceClient(myBinding, myEndpoint);
            try
            {
                devProxy.UpdateDevice(devCore);
                devProxy.Close();
            }
            catch
            {
                // Abort is used instead of Close because the channel may be faulted. The exception
                // is rethrown, so DialogResult is never set and the window stays open.
                devProxy.Abort();
                throw;
            }
            // Setting DialogResult closes a window shown with ShowDialog.
            this.DialogResult = true;

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (devCore != null)
            {
                txtCustomStatus.Text = devCore.CustomInfo;
            }
        }
    }

}

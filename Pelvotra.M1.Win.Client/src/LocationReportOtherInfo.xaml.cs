/*
 * Edits the free-text "other info" note, either for one location report or for a set of alerted
 * devices, and saves it through the location report service. The caller sets
 * LocationReportToUpdate or AlertedDevicesIDs before showing the window. On load, the window picks
 * its width, title and label from whichever was set, and in single-report mode it fills the text
 * box from the report and loads the user list once into a static field shared by all instances. On
 * OK, the note goes out through a new client with its own binding. DialogResult becomes true only
 * after the service call returns, so a failure keeps the window open, shows a warning and logs the
 * error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.ServiceModel;
using Pelvotra.M1.Win.Client.MiveRio;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Interaction logic for LocationReportOtherInfo.xaml
    /// </summary>
    public partial class LocationReportOtherInfo : Window
    {
        
        /// <summary>
        /// Single-report mode: when this is non-null it takes priority over AlertedDevicesIDs in
        /// both Loaded and OK.
        /// </summary>
        private LocationReportDisplay lrToEdit;
        public LocationReportDisplay LocationReportToUpdate
        {
            get { return this.lrToEdit; }
            set { this.lrToEdit = value;}
        }

        /// <summary>
        /// Multi-device mode, used only when no report is set; if it is also empty, OK does nothing
        /// and the window stays open.
        /// </summary>
        private List<Int32> nAlertedDevicesIds = new List<Int32>();
         
        public List<Int32> AlertedDevicesIDs
        {
            get { return this.nAlertedDevicesIds; }
            set { this.nAlertedDevicesIds = value; }
        }

        /// <summary>
        /// Assigned in h_Window_Loaded; the catch block in h_btnOk_Click depends on that having
        /// run.
        /// </summary>
        NLog.Logger objMainLogging;

        public LocationReportOtherInfo()
        {
            InitializeComponent();
        }

        private void h_btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void h_btnOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.lrToEdit != null)
                {
                    // The note is written into the shared core object before the service call, so
                    // the in-memory report holds the new text even if saving fails.
                    this.lrToEdit.LocationReportCore.OtherInfo = txtAdditionalInfo.Text;

                    EndpointAddress add = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                    //create basicHttpBinding
                    BasicHttpBinding basicHTTPBinding = new BasicHttpBinding();
                    // MaxBufferSize and MaxReceivedMessageSize are kept equal, which buffered WCF
                    // transfer requires. Int32.MaxValue lifts the default 65536-byte limit on the
                    // response.
                    basicHTTPBinding.SendTimeout = TimeSpan.FromMinutes(15);
                    //here we will set the message encoding to MTOM
                    basicHTTPBinding.MessageEncoding = WSMessageEncoding.Mtom;
                    //rest of the code, bypass proxy and timeout settings comes here to complete endpoint configuration ...
                    basicHTTPBinding.UseDefaultWebProxy = true;
                    basicHTTPBinding.TextEncoding = Encoding.UTF8;
                    basicHTTPBinding.MaxBufferSize = Int32.MaxValue;
                    basicHTTPBinding.MaxReceivedMessageSize = Int32.MaxValue;

                    LocationReportServiceClient lrClient = new LocationReportServiceClient(basicHTTPBinding, add);
                    lrClient.SetLocationReportOtherInfo(this.lrToEdit.LocationReportCore);
                    //to indicate the window must be closed
                    this.DialogResult = true;
                }
                else if (this.nAlertedDevicesIds.Count > 0)
                {
                    EndpointAddress add = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                    //create basicHttpBinding
                    BasicHttpBinding basicHTTPBinding = new BasicHttpBinding();
                    basicHTTPBinding.SendTimeout = TimeSpan.FromMinutes(15);
                    //here we will set the message encoding to MTOM
                    basicHTTPBinding.MessageEncoding = WSMessageEncoding.Mtom;
                    //rest of the code, bypass proxy and timeout settings comes here to complete endpoint configuration ...
                    basicHTTPBinding.UseDefaultWebProxy = true;
                    basicHTTPBinding.TextEncoding = Encoding.UTF8;
                    basicHTTPBinding.MaxBufferSize = Int32.MaxValue;
                    basicHTTPBinding.MaxReceivedMessageSize = Int32.MaxValue;

                    LocationReportServiceClient lrClient = new LocationReportServiceClient(basicHTTPBinding, add);

                    // Chooses the per-user variant, which also sends StaticFields.UserID, or the
                    // plain variant; both take the device IDs as an array plus the note text.
                    if (Utilities.HasCommServerAlertByUser())
                    {
                        lrClient.SetAlertedLocReports_OtherInfo_Clear_ByUser(this.nAlertedDevicesIds.ToArray(), txtAdditionalInfo.Text, StaticFields.UserID);
                    }
                    else
                    {
                        lrClient.SetAlertedLocReports_OtherInfo_Clear(this.nAlertedDevicesIds.ToArray(), txtAdditionalInfo.Text);
                    }

                    //to indicate the window must be closed
                    this.DialogResult = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("There was an error updating to database. Please see the logs for more info.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                this.objMainLogging.Error("An error occurred on LocationReportOtherInfo.h_btnOk_Click while saving: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Static cache shared by every instance, so the user list is fetched at most once per
        /// process as long as the call succeeds.
        /// </summary>
        private static Pelvotra.M1.Security.User[] _users;
        private void h_Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.objMainLogging = TMClientSettings.Logger;

            if (this.lrToEdit != null)
            {
                // 446 pixels fits the report label and reviewer panels; the clear-only mode below
                // uses 226.
                this.Width = 446;
                // Exact type comparison: a subclass of these three types matches none of the
                // branches, and the label keeps its XAML text.
                if (this.lrToEdit.GetType() == typeof(Pelvotra.M1.Win.Client.MainReportDisplay))
                {
                    this.lblTxtBlock.Text = ((MainReportDisplay)this.lrToEdit).ToString();
                }
                else if (this.lrToEdit.GetType() == typeof(Pelvotra.M1.Win.Client.TripReportDisplay))
                {
                    this.lblTxtBlock.Text = ((TripReportDisplay)this.lrToEdit).ToString();
                }
                else if (this.lrToEdit.GetType() == typeof(Pelvotra.M1.Win.Client.InfoReportDisplay))
                {
                    this.lblTxtBlock.Text = ((InfoReportDisplay)this.lrToEdit).ToString();
                }

                if (_users == null)
                {
                    // Loaded only in single-report mode.
                    LoadUsers();
                }

                this.txtAdditionalInfo.Text = this.lrToEdit.LocationReportCore.OtherInfo;
                
                this.stckReviewedBy.Visibility = System.Windows.Visibility.Hidden;
                this.stckReviewedDate.Visibility = System.Windows.Visibility.Hidden;
                
                this.Title = this.FindResource("LocationReportAddInfo").ToString();
            }
            else
            {
                this.Width = 226;
                this.Title = this.FindResource("LocationReportAddInfoClear").ToString();
            }
        }
        
        private static void LoadUsers()
        {
            BasicHttpBinding binding = new BasicHttpBinding();
            binding.OpenTimeout = new TimeSpan(0, 30, 0);
            binding.ReceiveTimeout = new TimeSpan(0, 30, 0);
            binding.MessageEncoding = WSMessageEncoding.Mtom;
            //rest of the code, bypass proxy and timeout settings comes here to complete endpoint configuration ...
            binding.UseDefaultWebProxy = true;
            binding.TextEncoding = Encoding.UTF8;
            // 655360 bytes is 10 × 65536; both limits are kept equal for buffered transfer.
            binding.MaxBufferSize = 655360;
            binding.MaxReceivedMessageSize = 655360;


            EndpointAddress add = new EndpointAddress(StaticFields.ServiceSecurityHostAddress);
            TMSecurityService.UserServiceClient gatewayClient = new TMSecurityService.UserServiceClient(binding, add);

            // Requires StaticFields.LoggedUser to be set, so this runs only after login.
            _users = gatewayClient.GetAllUsers(StaticFields.LoggedUser.User_ID);
        }  
    }
}

/*
 * Shows the About dialog. On load it applies the language resources, then a BackgroundWorker
 * fetches the licensee details and registration key from the license web service. The completion
 * handler passes those results to SetText, which also fills in the assembly version and the server
 * versions held in StaticFields. The completion handler relies on DoWork having filled both fields
 * first.
 */
using System;
using System.Windows;
using Pelvotra.M1.Win.Client.MelraVex;
using System.ServiceModel;
using System.ComponentModel;
namespace Pelvotra.M1.Win.Client
{
	/// <summary>
	/// Interaction logic for About.xaml
	/// </summary>
	public partial class About : Window
	{
        #region Constants and Data


		private BackgroundWorker bwRetrieveRegistration;
        /// <summary>
        /// Filled by DoWork from the service. Index 0 is shown as the licensee and index 1 as the
        /// company.
        /// </summary>
        private string[] sLicenseDetails;
		
        /// <summary>
        /// Stays empty until the service call in DoWork returns.
        /// </summary>
        private string sRegKey = string.Empty;

		#endregion

		#region Constructor

		public About()
		{
			this.InitializeComponent();
        }

		#endregion

		#region UI Events

		private void h_Window_Loaded(object sender, RoutedEventArgs e)
		{
            Utilities.SetLanguageResource(this, string.Empty);

            // A new worker is created and started each time the Loaded event fires.
            bwRetrieveRegistration = new BackgroundWorker();
            bwRetrieveRegistration.DoWork += new DoWorkEventHandler(h_bwRetrieveRegistration_DoWork);
            bwRetrieveRegistration.RunWorkerCompleted += new RunWorkerCompletedEventHandler(h_bwRetrieveRegistration_RunWorkerCompleted);
            bwRetrieveRegistration.RunWorkerAsync();
        }

        private void h_bwRetrieveRegistration_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Passes the two license entries and the key fetched in DoWork to the labels through
            // the window's Dispatcher.
            this.Dispatcher.Invoke(new Action<string, string, string>(SetText), sLicenseDetails[0], sLicenseDetails[1], sRegKey);
        }

        private void h_bwRetrieveRegistration_DoWork(object sender, DoWorkEventArgs e)
        {
            // DoWork runs off the UI thread, so label updates go through Dispatcher.Invoke. All
            // three labels show the "Retrieving" resource until the service calls return.
            this.Dispatcher.Invoke(new Action<string, string, string>(SetText), FindResource("Retrieving").ToString(), FindResource("Retrieving").ToString(), FindResource("Retrieving").ToString());

            EndpointAddress endCore = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
            EndpointAddress endBusiness = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);

            BasicHttpBinding BusinessBinding = new BasicHttpBinding();
            BusinessBinding.MessageEncoding = WSMessageEncoding.Mtom;
            BusinessBinding.UseDefaultWebProxy = true;
            BusinessBinding.TextEncoding = System.Text.Encoding.UTF8;
            BusinessBinding.MaxBufferSize = 655360;
            BusinessBinding.MaxReceivedMessageSize = 655360;


            // The binding uses MTOM with UTF-8 text and caps both the buffer and received messages
            // at 655360 bytes. It is paired with the business endpoint address.
            BasicHttpBinding binding = new BasicHttpBinding();
            binding.MessageEncoding = WSMessageEncoding.Mtom;
            binding.UseDefaultWebProxy = true;
            binding.TextEncoding = System.Text.Encoding.UTF8;
            binding.MaxBufferSize = 655360;
            binding.MaxReceivedMessageSize = 655360;

            LicenseServiceClient client = new LicenseServiceClient(binding, endBusiness);
            // Both calls run one after the other on the worker thread, and the completion handler
            // fires only after both.
            sLicenseDetails = client.GetLicenseDetailsOfDB();
            sRegKey = client.GetRegistrationKeyOfDb();
        }

        private void SetText(string sName, string sCompany, string sReg)
        {
            lblLicenseTo.Content = sName;
            lblCompany.Content = sCompany;
            // The registration code is always shown upper-cased.
            lblRegistrationCode.Content = sReg.ToUpper();

            lblVersionValue.Text = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

            // Both GPRS labels are Hidden, which keeps their layout space, unless GPRS is enabled.
            lblGPRSServerValue.Visibility = lblGPRSVersion.Visibility = StaticFields.GPRSEnabled ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            lblCommServerValue.Content = StaticFields.sCommVersion;
            lblMsgServerValue.Content = StaticFields.sMSGVersion;
            lblGPRSServerValue.Content = StaticFields.sGPRSVersion;
        }

		private void h_btnOk_Click(object sender, RoutedEventArgs e)
		{
			// Setting DialogResult closes a window that was opened with ShowDialog.
			this.DialogResult = true;
		}

		private void h_btnRelease_Click(object sender, RoutedEventArgs e)
		{
			// Release notes open modally, and the About window stays open behind them.
			ReleaseNotes RelNotes = new ReleaseNotes();
			RelNotes.ShowDialog();
		}

        

		#endregion
	}

}

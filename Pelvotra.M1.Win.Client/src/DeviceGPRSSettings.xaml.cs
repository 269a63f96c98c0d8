/*
 * Dialog for adding or editing an access point name record through a remote service. The caller
 * sets Mode, and also APNObject when editing, before showing the window. The Loaded handler fills
 * the text boxes from that state. OK sends the box contents to the service and stores the saved
 * record's ID in SelectedID for the caller to read afterwards. Setting DialogResult to true or
 * false closes a window shown with ShowDialog.
 */
#region Directives
using System;
using System.Text;

using System.Windows;
using System.Windows.Controls;
using System.ServiceModel;
using System.Security;

using Pelvotra.M1.Core;
using Pelvotra.M1.Win.Client.MiveRio;
using Pelvotra.M1.Win.Client.MelraVex;
using Pelvotra.M1.Business;
#endregion

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Interaction logic for DeviceGPRSSettings.xaml
    /// </summary>
    public partial class DeviceGPRSSettings : Window
    {
        #region Member variables
        /// <summary>
        /// Chooses both what Loaded puts in the boxes and which service call OK makes.
        /// </summary>
        private ERecordMaintenaceMode eMode;
        /// <summary>
        /// Written by AddNew and Edit after a successful call; until then it holds whatever the
        /// caller assigned.
        /// </summary>
        private int nSelectedID;
        /// <summary>
        /// Edit changes this object in place before sending it, so the caller's reference reflects
        /// the typed values even if the update call then throws.
        /// </summary>
        private AccessPointName _apnObject;

        #endregion

        #region // Constructor

        public DeviceGPRSSettings()
        {
            InitializeComponent();
            
        }
        #endregion Constructor

        #region Properties
        public AccessPointName APNObject
        {
            get { return _apnObject; }
            set { _apnObject = value; }
        }
        public string Profile
        {
            get { return txtProfile.Text; }
            set { txtProfile.Text = value; }
        }
        public string APN
        {
            get { return txtAPN.Text; }
            set { txtAPN.Text = value; }
        }
        public string Username
        {
            get { return txtUsername.Text; }
            set { txtUsername.Text = value; }
        }
        /// <summary>
        /// Reads and writes the PasswordBox directly, so the value lives only in the control.
        /// </summary>
        public string Password
        {
            get { return txtPwd.Password; }
            set { txtPwd.Password = value; }
        }
        public ERecordMaintenaceMode Mode
        {
            get { return eMode; }
            set { eMode = value; }
        }
        /// <summary>
        /// After OK in Add mode, this is the ID the service returned for the new record.
        /// </summary>
        public int SelectedID
        {
            set { nSelectedID = value; }
            get { return nSelectedID; }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Adds a new APN record through the core service
        /// </summary>
        private void AddNew()
        {
            try
            {
                // The business endpoint and binding are built here but no client is created with
                // them; only the core endpoint is used.
                EndpointAddress endpoint = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                EndpointAddress business_endpoint = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);

                BasicHttpBinding auth = new BasicHttpBinding();
                auth.MessageEncoding = WSMessageEncoding.Mtom;
                auth.UseDefaultWebProxy = true;
                auth.TextEncoding = System.Text.Encoding.UTF8;
                // For buffered transfer, BasicHttpBinding needs MaxBufferSize to equal
                // MaxReceivedMessageSize, so both are 655360 bytes, which is 10 × 65536.
                auth.MaxBufferSize = 655360;
                auth.MaxReceivedMessageSize = 655360;

                BasicHttpBinding business = new BasicHttpBinding();
                business.MessageEncoding = WSMessageEncoding.Mtom;
                business.UseDefaultWebProxy = true;
                business.TextEncoding = System.Text.Encoding.UTF8;
                business.MaxBufferSize = 655360;
                business.MaxReceivedMessageSize = 655360;

                APNServiceClient proxy = new APNServiceClient(auth, endpoint);
                try
                {
                    // An empty string is passed in the fourth position, between the password and
                    // the profile name.
                    AccessPointName newAPN = proxy.AddNewAPN(txtAPN.Text, txtUsername.Text, txtPwd.Password, string.Empty, txtProfile.Text);
                    nSelectedID = newAPN.ID;
                }
                finally
                {
                    // A faulted channel must be aborted, because calling Close on it throws;
                    // otherwise Close shuts it down normally.
                    if (proxy.State == CommunicationState.Faulted) proxy.Abort(); else proxy.Close();
                }
            }
            catch (Exception innerException)
            {
                throw innerException;
            }
        }

        /// <summary>
        /// Needs APNObject to be set first, because it writes the box values into that object and
        /// sends the whole object to UpdateAPN.
        /// </summary>
        private void Edit()
        {
            try
            {
                EndpointAddress endpoint = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                EndpointAddress business_endpoint = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);

                BasicHttpBinding auth = new BasicHttpBinding();
                auth.MessageEncoding = WSMessageEncoding.Mtom;
                auth.UseDefaultWebProxy = true;
                auth.TextEncoding = System.Text.Encoding.UTF8;
                auth.MaxBufferSize = 655360;
                auth.MaxReceivedMessageSize = 655360;

                BasicHttpBinding business = new BasicHttpBinding();
                business.MessageEncoding = WSMessageEncoding.Mtom;
                business.UseDefaultWebProxy = true;
                business.TextEncoding = System.Text.Encoding.UTF8;
                business.MaxBufferSize = 655360;
                business.MaxReceivedMessageSize = 655360;

                APNServiceClient proxy = new APNServiceClient(auth, endpoint);
                try
                {
                    _apnObject.ProfileName = txtProfile.Text;
                    _apnObject.APNValue = txtAPN.Text;
                    _apnObject.Username = txtUsername.Text;
                    _apnObject.Password = txtPwd.Password;
                    proxy.UpdateAPN(_apnObject);
                    // The ID comes from the object passed in, so SelectedID matches the record
                    // being edited.
                    nSelectedID = _apnObject.ID;
                }
                finally
                {
                    if (proxy.State == CommunicationState.Faulted) proxy.Abort(); else proxy.Close();
                }
            }
            catch (Exception innerException)
            {
                throw innerException;
            }
        }

        #endregion Methods

        #region // Event Handlers
        /// <summary>
        /// Handeler for UI btnOk button click
        /// </summary>
        /// <param name="sender">object that called the method</param>
        /// <param name="e">event param</param>
        private void h_btnOk_Click(object sender, RoutedEventArgs e)
        {
            // If AddNew or Edit throws, the exception leaves this handler before DialogResult is
            // set, so the window stays open.
            switch (eMode)
            {
                case ERecordMaintenaceMode.Add:
                    AddNew();
                    DialogResult = true;
                    break;
                case ERecordMaintenaceMode.Edit:
                    Edit();
                    DialogResult = true;
                    break;
                // Any other mode makes no call and leaves the dialog open.
                default:
                    break;
            }
        }

        /// <summary>
        /// Returns false to ShowDialog without contacting the service.
        /// </summary>
        private void h_btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// Runs once the window has loaded, so the mode and APN object must be assigned before it
        /// is shown.
        /// </summary>
        private void h_Window_Loaded(object sender, RoutedEventArgs e)
        {
            switch (eMode)
            {
                case ERecordMaintenaceMode.Add:
                    SetText(string.Empty, string.Empty, string.Empty, string.Empty);
                    break;
                case ERecordMaintenaceMode.Edit:
                    // With no object to copy from, Edit mode leaves the boxes as they were,
                    // including any values set through the properties.
                    if (_apnObject != null)
                    {
                        SetText(_apnObject.APNValue, _apnObject.Username, _apnObject.Password, _apnObject.ProfileName);
                    }
                    break;
            }
        }

        /// <summary>
        /// The parameter order differs from the on-screen field order: APN, username, password,
        /// then profile.
        /// </summary>
        private void SetText(string sAPN, string sUsername, string sPassword, string sProfile)
        {
            txtAPN.Text = sAPN;
            txtUsername.Text = sUsername;
            txtPwd.Password = sPassword;
            txtProfile.Text = sProfile;
        }
        #endregion
    }
}

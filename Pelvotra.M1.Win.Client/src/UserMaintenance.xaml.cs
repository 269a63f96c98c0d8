/*
 * Runs a WPF dialog that adds a new user or edits an existing one through a remote user service.
 * On load it fills the group list and the feature permission list from the service. In edit mode
 * it also preselects the user's groups and shows the access those groups grant across the device
 * tree and features. Ticking or unticking a group recomputes that display. OK validates input on
 * the UI thread, copies the fields into private strings, then runs AddUser or EditUser on a
 * BackgroundWorker whose completion handler hides the progress panel and either closes the window
 * or logs the error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.ServiceModel;
using Pelvotra.M1.Win.Client.TMSecurityService;
using Pelvotra.M1.Security;
using System.Security.Cryptography;
using System.Windows.Threading;
using System.ComponentModel;
using NLog;
using Pelvotra.M1.Configuration;
namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Interaction logic for UserMaintenance.xaml
    /// </summary>
    public partial class UserMaintenance : Window
    {
        /// <summary>
        /// Every permission the service returns for the logged-in user, across all access types;
        /// DisplayAccess filters it to map a group's Access_IDs to device groups, devices and
        /// features, so ListPermission must fill it before DisplayAccess runs.
        /// </summary>
        Permission[] usrPermissions;
        /// <summary>
        /// Raw groups from GetAllUserGroups; ListGroups wraps each one in usrGroupsDisplay, which
        /// is the list the UI binds to and the save code reads.
        /// </summary>
        User_Group[] usrGroups;
        /// <summary>
        /// Display wrappers whose IsSelected flag is the only record of which groups are ticked;
        /// AddUser, EditUser and DisplayAccess all read selection from here.
        /// </summary>
        List<UserGroupDisplay> usrGroupsDisplay = new List<UserGroupDisplay>();
        /// <summary>
        /// Device group tree supplied by the caller through DeviceGroupItemSource; it must be set
        /// before the window loads, because ClearAccess and BindTree iterate it.
        /// </summary>
        ObservableCollectionExt<DeviceGroupDisplay> objDeviceItemSource;
        /// <summary>
        /// Flat device list supplied through DevicesItemSource; like the group tree it must be
        /// non-null by load time, since ClearAccess and DisplayAccess iterate it.
        /// </summary>
        DeviceDisplay[] objDeviceItems;
        /// <summary>
        /// Rows for feature permissions (access type 3), rebuilt by ListPermission; at first load
        /// it is still empty, so ClearAccess has nothing to reset here.
        /// </summary>
        List<PermissionDisplay> usrFeaturePermDisplay = new List<PermissionDisplay>();
        //
        private string sUsername = string.Empty;
        /// <summary>
        /// The password as typed, in plain text, copied from the password box on the UI thread so
        /// that AddUser and EditUser can hash it on the worker thread.
        /// </summary>
        private string sPassword = string.Empty;
        private string sFirstName = string.Empty;
        private string sMiddleName = string.Empty;
        private string sLastName = string.Empty;
        private string sEmail = string.Empty;
        /// <summary>
        /// Full text of the last worker exception (e.Error.ToString()); an empty string means the
        /// last run succeeded.
        /// </summary>
        private string sLastError = string.Empty;
        /// <summary>
        /// Read on load and on OK, so the caller must set Mode before showing the window; it
        /// defaults to Add.
        /// </summary>
        private ERecordMaintenaceMode eMode = ERecordMaintenaceMode.Add;
        /// <summary>
        /// Backing value for IsCheckBoxEditable; nothing else in this class reads it.
        /// </summary>
        private bool bIsEditableGroups = true;
        /// <summary>
        /// The record being edited, set through UserRecord; in Edit mode h_btnOk_Click,
        /// UserIDExisting and EditUser all write to or read from this same instance.
        /// </summary>
        private User _objUser;
        //
        Logger objMainLogging;


        #region "Methods"

        /// <summary>
        /// Constructor
        /// </summary>
        public UserMaintenance()
        {
            // InitializeComponent must run first, because the IsCheckBoxEditable setter and every
            // handler touch named controls that it creates.
            this.InitializeComponent();
            // The shared client logger; the two worker completion handlers write their failures
            // here.
            objMainLogging = TMClientSettings.Logger;
        }

        /// <summary>
        /// Event handler - Ok button is pressed, add new user to DB
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void h_btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Only a new user needs an ID and a password; in Edit mode a blank password box means
            // the stored password is kept.
            if (eMode == ERecordMaintenaceMode.Add)
            {
                if (txtUserID.Text.Length == 0 || txtPwd.Password.Length == 0)
                {
                    MessageBox.Show((string)this.FindResource("UserIDPwdReq"), (string)this.FindResource("Warning"), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }

            // The confirm box is compared only when a new password was typed; the fixed mask text
            // that DisplayUserEdit writes into both boxes, or an empty box, skips the check.
            if (txtPwd.Password != "xxxxxxxx" && txtPwd.Password != string.Empty)
            {
                // confirm password
                if (txtConfirmPwd.Password != txtPwd.Password)
                {
                    MessageBox.Show((string)this.FindResource("PasswordMismatch"), (string)this.FindResource("Warning"), MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }


            // Both branches copy the text boxes into fields on the UI thread before starting the
            // worker, because AddUser and EditUser read those fields rather than the controls.
            switch (eMode)
            {
                case ERecordMaintenaceMode.Add:
                    sUsername = txtUserID.Text;
                    sPassword = txtPwd.Password;
                    sLastName = txtLastName.Text;
                    sMiddleName = txtMiddleName.Text;
                    sFirstName = txtFirstName.Text;
                    // The duplicate check runs synchronously on the UI thread before any worker
                    // starts; if it finds a match, nothing is sent to the service.
                    if (UserIDExisting(sUsername))
                    {
                        MessageBox.Show((string)this.FindResource("UserIDExists"), (string)this.FindResource("Warning"), MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    // A fresh worker per click; DoWork shows the progress panel and calls AddUser,
                    // and the completed handler runs once AddUser returns or throws.
                    BackgroundWorker bwAdd = new BackgroundWorker();
                    bwAdd.DoWork += new DoWorkEventHandler(h_bwAdd_DoWork);
                    bwAdd.RunWorkerCompleted += new RunWorkerCompletedEventHandler(h_bwAdd_RunWorkerCompleted);
                    bwAdd.RunWorkerAsync();

                    break;

                case ERecordMaintenaceMode.Edit:
                    sUsername = txtUserID.Text;
                    sPassword = txtPwd.Password;
                    sLastName = txtLastName.Text;
                    sMiddleName = txtMiddleName.Text;
                    sFirstName = txtFirstName.Text;

                    // _objUser.Username is set before the duplicate check, because in Edit mode
                    // UserIDExisting compares against _objUser.Username and not against its
                    // argument.
                    _objUser.Username = this.txtUserID.Text;
                    _objUser.Last_Name = this.txtLastName.Text;
                    _objUser.Middle_Name = this.txtMiddleName.Text;
                    _objUser.First_Name = this.txtFirstName.Text;

                    if (UserIDExisting(sUsername))
                    {
                        MessageBox.Show((string)this.FindResource("UserIDExists"), (string)this.FindResource("Warning"), MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }


                    // Same pattern as the Add branch, but the worker calls EditUser, which updates
                    // _objUser and then replaces its group memberships.
                    BackgroundWorker bwEdit = new BackgroundWorker();
                    bwEdit.DoWork += new DoWorkEventHandler(h_bwEdit_DoWork);
                    bwEdit.RunWorkerCompleted += new RunWorkerCompletedEventHandler(h_bwEdit_RunWorkerCompleted);
                    bwEdit.RunWorkerAsync();
                    break;
            }


        }

        /// <summary>
        /// When completing the edit in Background worker, try to set some properties
        /// and close the window.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void h_bwEdit_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Hides the progress panel first, so it is gone on both the error path and the success
            // path.
            this.Dispatcher.Invoke(new Action<bool>(this.SetVisibilityProgress), false);

            // An exception thrown in DoWork (EditUser rethrows whatever it catches) arrives here
            // as e.Error; on that path the dialog stays open so the user can retry.
            sLastError = (e.Error != null) ? e.Error.ToString() : string.Empty;
            if (sLastError != string.Empty)
            {
                MessageBox.Show("An error occurred. Please see the logs for more info.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                objMainLogging.Error("An error occurred at UserMaintenance.h_bwEdit_RunWorkerCompleted. " + sLastError);
                return;
            }

            // Setting DialogResult throws InvalidOperationException when the window was not opened
            // with ShowDialog; the catch logs that instead of letting it escape.
            try
            {
                this.DialogResult = true;
                this.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("An error occurred. Please see the logs for more info.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                objMainLogging.Error("An error occurred at UserMaintenance.h_bwEdit_RunWorkerCompleted. " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Handle edit user
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void h_bwEdit_DoWork(object sender, DoWorkEventArgs e)
        {
            // DoWork runs on a pool thread, so showing the progress panel has to be marshalled to
            // the window's dispatcher; Invoke blocks until the panel is visible.
            this.Dispatcher.Invoke(new Action<bool>(this.SetVisibilityProgress), true);
            EditUser();

        }

        /// <summary>
        /// When completing the addition in Background worker, try to set some properties
        /// and close the window.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void h_bwAdd_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Hides the progress panel on both outcomes, as in the edit completion handler.
            this.Dispatcher.Invoke(new Action<bool>(this.SetVisibilityProgress), false);

            // e.Error is set when AddUser throws; the dialog then stays open, and the full
            // exception text, stack trace included, goes to the log.
            sLastError = (e.Error != null) ? e.Error.ToString() : string.Empty;
            if (sLastError != string.Empty)
            {
                MessageBox.Show("An error occurred. Please see the logs for more info.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                objMainLogging.Error("An error occurred at UserMaintenance.h_bwAdd_RunWorkerCompleted. " + sLastError);
                return;
            }

            // Success closes the dialog with a true result, which tells a ShowDialog caller that a
            // user was added.
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Handle add user
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void h_bwAdd_DoWork(object sender, DoWorkEventArgs e)
        {
            // The panel is shown from the worker through the dispatcher, because grdProgress
            // belongs to the UI thread.
            this.Dispatcher.Invoke(new Action<bool>(this.SetVisibilityProgress), true);
            AddUser();
        }

        // get all user groups
        private void ListGroups()
        {
            // Runs on the UI thread during Loaded; a service failure propagates out of the Loaded
            // handler.
            try
            {
                EndpointAddress objAdd =
                        new EndpointAddress(
                            StaticFields.ServiceSecurityHostAddress);

                
                // Thirty-minute open and receive timeouts with MTOM encoding; replies are capped
                // at 655360 bytes (640 KiB), and a larger group list fails the call.
                BasicHttpBinding binding = new BasicHttpBinding();
                binding.OpenTimeout = new TimeSpan(0, 30, 0);
                binding.ReceiveTimeout = new TimeSpan(0, 30, 0);
                binding.MessageEncoding = WSMessageEncoding.Mtom;
                binding.UseDefaultWebProxy = true;
                binding.TextEncoding = System.Text.Encoding.UTF8;
                binding.MaxBufferSize = 655360;
                binding.MaxReceivedMessageSize = 655360;


                UserServiceClient objService = new UserServiceClient(binding, objAdd);
                // The list is scoped by the logged-in user's ID, so only groups that user may see
                // are offered.
                usrGroups = objService.GetAllUserGroups(StaticFields.LoggedUser.User_ID);
                objService.Close();

                // Each group is wrapped so it can carry a ticked state; entries are appended to
                // usrGroupsDisplay without clearing it first.
                foreach (User_Group grp in usrGroups)
                {
                    UserGroupDisplay d = new UserGroupDisplay();
                    d.UserGroupCore = grp;
                    usrGroupsDisplay.Add(d);
                }

                // The binding uses this same list instance, so IsSelected changes made by the
                // checkboxes are visible to AddUser, EditUser and DisplayAccess.
                lvUserGroups.ItemsSource = usrGroupsDisplay;
                lvUserGroups.IsEnabled = true;
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        /// <summary>
        /// Event is triggered when selection is changed event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void h_lvUserGrops_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        
        /// <summary>
        /// On loade event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void h_UserMaintenance_Loaded(object sender, RoutedEventArgs e)
        {
            // Resets every device, group and feature flag before anything is shown, so stale
            // HasAccess values from the caller's shared collections do not appear as granted.
            ClearAccess();
            //bind user groups
            tmPelvotraList.IsCheckBoxEditable = false;
            // The tree is read-only here: access is derived from ticked user groups, never set per
            // device.
            tmPelvotraList.BindTree(objDeviceItemSource);
            //list user groups
            ListGroups();
            //list features permission
            ListPermission();
            // Order matters: ListGroups and ListPermission must fill usrGroupsDisplay,
            // usrPermissions and usrFeaturePermDisplay before DisplayUserEdit ticks groups and
            // calls DisplayAccess.
            if (eMode == ERecordMaintenaceMode.Edit)
            {
                // The username cannot be changed while editing, and this overrides whatever
                // IsCheckBoxEditable set.
                txtUserID.IsEnabled = false;
                DisplayUserEdit();
            }
        }

        /// <summary>
        /// List all posible permissions from the portal.
        /// </summary>
        private void ListPermission()
        {
            try
            {
                // Items is cleared before ItemsSource is assigned, because WPF refuses ItemsSource
                // while Items holds entries.
                lvPermissions.Items.Clear();
                EndpointAddress objAdd =
                        new EndpointAddress(
                            StaticFields.ServiceSecurityHostAddress);


                // Unlike the other calls, the size limits here are Int32.MaxValue, because the
                // full permission set can be large.
                BasicHttpBinding binding = new BasicHttpBinding();
                binding.OpenTimeout = new TimeSpan(0, 30, 0);
                binding.ReceiveTimeout = new TimeSpan(0, 30, 0);
                binding.MessageEncoding = WSMessageEncoding.Mtom;
                binding.UseDefaultWebProxy = true;
                binding.TextEncoding = System.Text.Encoding.UTF8;
                binding.MaxBufferSize = Int32.MaxValue;
                binding.MaxReceivedMessageSize = Int32.MaxValue;
                

                UserServiceClient objService = new UserServiceClient(binding, objAdd);
                // When the logged-in user has an Account_ID, permissions are requested for that
                // user's ID; otherwise 0 is sent as the user ID.
                if (StaticFields.LoggedUser.Account_ID != null)
                {
                    usrPermissions = objService.GetAvailablePermissions(StaticFields.LoggedUser.User_ID);
                }
                else
                {
                    usrPermissions = objService.GetAvailablePermissions(0);
                    
                }

                objService.Close();

                //FEature type =3
                var feat = usrPermissions.Where(p => p.Access_Type == 3).ToList();

                // Replaced with a new list on each call, so ClearAccess and DisplayAccess always
                // work on the rows that are currently bound.
                usrFeaturePermDisplay = new List<PermissionDisplay>();

                foreach (Permission f in feat)
                {
                    PermissionDisplay d = new PermissionDisplay();
                    d.Access_ID = f.Access_ID;
                    d.Access_Type = f.Access_Type;
                    // The label comes from a resource keyed "Perm" plus Access_Value (for example
                    // Access_Value "5" looks up "Perm5"); FindResource throws if the key is
                    // missing, and the method rethrows that.
                    d.Access_Notes = (string)this.FindResource("Perm"+f.Access_Value);
                    d.HasAccess = false;
                    usrFeaturePermDisplay.Add(d);
                }

                lvPermissions.ItemsSource = usrFeaturePermDisplay;
            }

            catch (Exception ex)
            {
                throw (ex);
            }
        }

        /// <summary>
        /// When checking a group. Check the access for this group selection. This is based on the whole group,
        /// which means not only one device group itself, but all its children as well. (Determined from webservice)
        /// * Device Group Access
        /// AccessType = 5
        /// * Device Access
        /// AccessType = 4
        /// * Feature
        /// AccessType = 3
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void h_chkGroup_Checked(object sender, RoutedEventArgs e)
        {
            // A tick only adds grants, so DisplayAccess is called without clearing; unticking
            // takes the clear-and-rebuild route in h_chkGroup_Unchecked.
            DisplayAccess();
        }

        /// <summary>
        /// Display access on the whole maintenance screen
        /// </summary>
        private void DisplayAccess()
        {
            // Flags are only ever set to true or null here, never to false, so the result is the
            // union of every ticked group's access; callers must run ClearAccess first to drop
            // grants.
            try
            {
                // get the account group that is selected
                List<UserGroupDisplay> usrGroupCore = usrGroupsDisplay.Where(grpd => grpd.IsSelected == true).ToList();

                // for all account group selected
                foreach (UserGroupDisplay d in usrGroupCore)
                {
                    // get permissions for this group
                    EndpointAddress objAdd =
                            new EndpointAddress(
                                StaticFields.ServiceSecurityHostAddress);
                    
                    BasicHttpBinding binding = new BasicHttpBinding();
                    binding.OpenTimeout = new TimeSpan(0, 30, 0);
                    binding.ReceiveTimeout = new TimeSpan(0, 30, 0);
                    binding.MessageEncoding = WSMessageEncoding.Mtom;
                    binding.UseDefaultWebProxy = true;
                    binding.TextEncoding = System.Text.Encoding.UTF8;
                    binding.MaxBufferSize = Int32.MaxValue;
                    binding.MaxReceivedMessageSize = Int32.MaxValue;

                    UserServiceClient objService = new UserServiceClient(binding, objAdd);
                    RL_UserGroup_Permission[] usrPerms = objService.GetGroupPermissions(d.GroupID);
                    objService.Close();

                    // get access IDs
                    var access_ids = usrPerms.Select(d1 => d1.Access_ID);

                    // all device group IDs which is associated with this account group
                    var pExDevG_IDs = usrPermissions
                                    .Where(p => access_ids.Contains(p.Access_ID) && p.Access_Type == 5)
                                    .Select(p => p.Access_Value);

                    // all device IDs which is associated with this account group
                    var pExDev_IDs = usrPermissions
                                    .Where(p => access_ids.Contains(p.Access_ID) && p.Access_Type == 4)
                                    .Select(p => p.Access_Value);

                    // all features which is associated with this account group
                    List<int> pExFeat_IDs = usrPermissions
                                    .Where(p => access_ids.Contains(p.Access_ID) && p.Access_Type == 3)
                                    .Select(p => p.Access_ID).ToList();

                    // check all device group that are allowed to access
                    List<DeviceGroupDisplay> grp = objDeviceItemSource.Where(dvG => pExDevG_IDs.Contains(dvG.Device_GroupCore.ID.ToString()))
                        .ToList();

                    // Granting a device group also marks every device listed in its Devices
                    // collection; groups with a null Devices list are marked alone.
                    foreach (DeviceGroupDisplay dg in grp)
                    {
                        dg.HasAccess = true;

                        if (dg.Devices != null)
                        {
                            foreach (DeviceDisplay dsp in dg.Devices)
                            {
                                dsp.HasAccess = true;
                            }
                        }
                        
                    }

                    // check all devices that are allowed to access
                    List<DeviceDisplay> dvs = objDeviceItems.Where(dv => pExDev_IDs.Contains(dv.DeviceCore.ID.ToString()))
                        .ToList();

                    // Device IDs are matched through their string form against Access_Value, the
                    // same way device groups are matched above.
                    foreach(DeviceDisplay dvCore in dvs)
                    {
                        dvCore.HasAccess = true;

                        // one nested subgroup will be selected, all super groups will be selected also
                        DeviceGroupDisplay grps = objDeviceItemSource.Where(d1 => d1.Device_GroupCore.ID == dvCore.Group_ID)
                                                                     .FirstOrDefault();
                        // A group that is not fully granted is set to null to show partial access;
                        // a group already set to true stays true. Only the device's own group,
                        // found by Group_ID, is touched.
                        if (grps != null && grps.HasAccess != true)
                        {
                            grps.HasAccess = null;
                        }
                    }

                    // check all features that are allowed to access
                    List<PermissionDisplay> feats = usrFeaturePermDisplay.Where(p => pExFeat_IDs.Contains(p.Access_ID)).ToList();

                    // Features are matched by Access_ID, not by Access_Value as devices are,
                    // because the feature rows store the permission's own ID.
                    foreach (PermissionDisplay fs in feats)
                    {
                        fs.HasAccess = true;
                    }
                } 
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        /// <summary>
        /// Removing a group can take grants away, and DisplayAccess cannot unset flags, so
        /// everything is cleared and rebuilt from the groups still ticked.
        /// </summary>
        private void h_chkGroup_Unchecked(object sender, RoutedEventArgs e)
        {
            ClearAccess();
            DisplayAccess();
        }

        /// <summary>
        /// Edit user
        /// </summary>
        private void EditUser()
        {
            // Runs on the worker thread; the exception is rethrown so that it reaches
            // h_bwEdit_RunWorkerCompleted as e.Error.
            try
            {
                EndpointAddress objAdd =
                       new EndpointAddress(
                           StaticFields.ServiceSecurityHostAddress);


                
                BasicHttpBinding binding = new BasicHttpBinding();
                binding.OpenTimeout = new TimeSpan(0, 30, 0);
                binding.ReceiveTimeout = new TimeSpan(0, 30, 0);
                binding.MessageEncoding = WSMessageEncoding.Mtom;
                binding.UseDefaultWebProxy = true;
                binding.TextEncoding = System.Text.Encoding.UTF8;
                binding.MaxBufferSize = 655360;
                binding.MaxReceivedMessageSize = 655360;

                UserServiceClient objService = new UserServiceClient(binding, objAdd);

                // The password is rehashed only when a new one was typed; otherwise the Password
                // already held in _objUser is sent back unchanged.
                if (this.txtPwd.Password != "xxxxxxxx" && this.txtPwd.Password != string.Empty)
                {
                    // An 8-character random salt is appended before hashing; the MD5 digest is 16
                    // bytes, and BitConverter gives "AB-CD-..." (47 characters), which becomes 32
                    // lowercase hex characters, so the stored "hash:salt" is 32 + 1 + 8 = 41
                    // characters.
                    string randomStr = Utilities.RandomString(8);
                    string strMix = sPassword + randomStr;
                    //Hash code the password
                    byte[] data = System.Text.Encoding.UTF8.GetBytes(strMix);
                    MD5CryptoServiceProvider cryptoService = new MD5CryptoServiceProvider();
                    byte[] postPassHash = cryptoService.ComputeHash(data);
                    string hashPassword = BitConverter.ToString(postPassHash).Replace("-", string.Empty).ToLower();

                    _objUser.Username = sUsername;
                    _objUser.Password = (hashPassword + ":" + randomStr);
                }

                _objUser.First_Name = sFirstName;
                _objUser.Middle_Name = sMiddleName;
                _objUser.Last_Name = sLastName;
                
                // if logged in user is internal
                if (StaticFields.LoggedUser.Account_ID != null && _objUser.Account_ID != null)
                {
                    _objUser.Account_ID = StaticFields.LoggedUser.Account_ID;
                }

                // Group membership is replaced, not merged: all existing links are deleted after
                // the update, then one link is inserted per ticked group, so with no group ticked
                // the user ends up in none.
                objService.UpdateUser(_objUser);
                objService.DeleteAllGroupOfUser(_objUser.User_ID);

                // get account group selected
                List<UserGroupDisplay> grp = usrGroupsDisplay.Where(g => g.IsSelected == true).ToList();

                //clear existing groups of user
                
                // save account group record to database
                foreach (UserGroupDisplay ugd in grp)
                {
                    objService.InsertGroupOfUser(ugd.UserGroupCore.User_Group_ID, _objUser.User_ID);
                }
                objService.Close();


            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        /// <summary>
        /// Add user
        /// </summary>
        private void AddUser()
        {
            // Runs on the worker thread; any failure is rethrown so that
            // h_bwAdd_RunWorkerCompleted sees it in e.Error.
            try
            {
                EndpointAddress objAdd =
                        new EndpointAddress(
                            StaticFields.ServiceSecurityHostAddress);


                BasicHttpBinding binding = new BasicHttpBinding();
                binding.OpenTimeout = new TimeSpan(0, 30, 0);
                binding.ReceiveTimeout = new TimeSpan(0, 30, 0);
                binding.MessageEncoding = WSMessageEncoding.Mtom;
                binding.UseDefaultWebProxy = true;
                binding.TextEncoding = System.Text.Encoding.UTF8;
                binding.MaxBufferSize = 655360;
                binding.MaxReceivedMessageSize = 655360;



                UserServiceClient objService = new UserServiceClient(binding, objAdd);

                // Same salted hash as EditUser: the password plus an 8-character random salt, MD5
                // as 32 lowercase hex characters, then stored as "hash:salt".
                string randomStr = Utilities.RandomString(8);
                string strMix = sPassword + randomStr;
                //Hash code the password
                byte[] data = System.Text.Encoding.UTF8.GetBytes(strMix);
                MD5CryptoServiceProvider cryptoService = new MD5CryptoServiceProvider();
                byte[] postPassHash = cryptoService.ComputeHash(data);
                string hashPassword = BitConverter.ToString(postPassHash).Replace("-", string.Empty).ToLower();

                User objUser = new User();
                objUser.Username = sUsername;
                objUser.Password = (hashPassword + ":" + randomStr);
                objUser.First_Name = sFirstName;
                objUser.Middle_Name = sMiddleName;
                objUser.Last_Name = sLastName;
                // The new user always takes the logged-in user's Account_ID, null included.
                objUser.Account_ID = StaticFields.LoggedUser.Account_ID;


                // The returned record supplies the new User_ID; the group links below need it,
                // because objUser was built without one.
                User rs = objService.AddUser(objUser);

                // get account group selected
                List<UserGroupDisplay> grp = usrGroupsDisplay.Where(g => g.IsSelected == true).ToList();

                // save account group record to database
                foreach (UserGroupDisplay ugd in grp)
                {
                    objService.InsertGroupOfUser(ugd.UserGroupCore.User_Group_ID, rs.User_ID);
                }
                objService.Close();
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        /// <summary>
        /// Clear all checks
        /// </summary>
        private void ClearAccess()
        {
            // Resets all three display sets to false; all three collections must be non-null, so
            // the caller's device properties have to be set before load.
            foreach (DeviceGroupDisplay dg in objDeviceItemSource)
            {
                dg.HasAccess = false;
            }

            foreach (DeviceDisplay dv in objDeviceItems)
            {
                dv.HasAccess = false;
            }

            foreach (PermissionDisplay f in usrFeaturePermDisplay)
            {
                f.HasAccess = false;
            }
        }

        /// <summary>
        /// Determines the mode this form will work on
        /// </summary>
        public ERecordMaintenaceMode Mode
        {
            // Only read on load and on OK, so changing the mode after the window has loaded does
            // not rebuild the form.
            get { return eMode; }
            set { eMode = value; }
        }

        /// <summary>
        /// Checkbox whether the checkboxes in treeview is editable or not
        /// </summary>
        public Boolean IsCheckBoxEditable
        {
            get { return bIsEditableGroups; }
            // The setter also enables or disables the username box, so it must not be called
            // before InitializeComponent; in Edit mode, Loaded disables the box again.
            set 
            { 
                bIsEditableGroups = value;
                txtUserID.IsEnabled = value;
            }
        }

        /// <summary>
        /// DeviceList in display
        /// </summary>
        public DeviceDisplay[] DevicesItemSource
        {
            // Supplied by the caller and changed in place: ClearAccess and DisplayAccess write
            // HasAccess on these same objects.
            get { return objDeviceItems; }
            set { objDeviceItems = value;}
        }

        /// <summary>
        /// DeviceGroup in display
        /// </summary>
        public ObservableCollectionExt<DeviceGroupDisplay> DeviceGroupItemSource
        {
            // The same instance is bound to the tree in Loaded, so HasAccess changes show up
            // there.
            get { return objDeviceItemSource; }
            set { objDeviceItemSource = value; }
        }

        /// <summary>
        /// Sets progress to be visible or hidden
        /// </summary>
        /// <param name="IsVisible"></param>
        private void SetVisibilityProgress(bool IsVisible)
        {
            // Hidden keeps the panel's layout space, unlike Collapsed, so the layout does not
            // shift when progress shows.
            this.grdProgress.Visibility = (IsVisible) ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Must be set before load in Edit mode; if it is null, DisplayUserEdit shows nothing, and
        /// h_btnOk_Click's edit branch cannot proceed.
        /// </summary>
        public User UserRecord
        {
            get { return _objUser; }
            set { _objUser = value; }
        }

        private void DisplayUserEdit()
        {
            // A null record leaves the form blank and no groups are ticked.
            if (_objUser != null)
            {
                this.txtUserID.Text = _objUser.Username;
                // The real password is never shown; both boxes get the same fixed mask text, which
                // h_btnOk_Click and EditUser treat as meaning no change.
                this.txtPwd.Password = "xxxxxxxx";
                this.txtConfirmPwd.Password = "xxxxxxxx";
                this.txtFirstName.Text = _objUser.First_Name;
                this.txtMiddleName.Text = _objUser.Middle_Name;
                this.txtLastName.Text = _objUser.Last_Name;

                EndpointAddress objAdd =
                        new EndpointAddress(
                            StaticFields.ServiceSecurityHostAddress);
                

                BasicHttpBinding binding = new BasicHttpBinding();
                binding.OpenTimeout = new TimeSpan(0, 30, 0);
                binding.ReceiveTimeout = new TimeSpan(0, 30, 0);
                binding.MessageEncoding = WSMessageEncoding.Mtom;
                binding.UseDefaultWebProxy = true;
                binding.TextEncoding = System.Text.Encoding.UTF8;
                binding.MaxBufferSize = 655360;
                binding.MaxReceivedMessageSize = 655360;

                UserServiceClient objService = new UserServiceClient(binding, objAdd);

                RL_User_UserGroup[] grps = objService.GetGroupOfUser(_objUser.User_ID);
                objService.Close();
                // The user's memberships are matched to the already loaded display list by group
                // ID; a membership whose group is not in that list is skipped.
                foreach (RL_User_UserGroup usrG in grps)
                {
                    UserGroupDisplay grp = usrGroupsDisplay.Where(grpd => grpd.GroupID == usrG.UserGroup_ID).FirstOrDefault();
                    if (grp != null)
                    {
                        grp.IsSelected = true;
                    }
                }
                // Runs once after all memberships are ticked, so the initial view is the union of
                // every group's access.
                DisplayAccess();
            }
        }


        /// <summary>
        /// To check whether username is existing or not
        /// </summary>
        /// <param name="username"></param>
        /// <returns></returns>
        private Boolean UserIDExisting(string username)
        {
            // Called synchronously on the UI thread from h_btnOk_Click, so the window waits for
            // the full user list to download.
            try
            {
                EndpointAddress objAdd =
                        new EndpointAddress(
                            StaticFields.ServiceSecurityHostAddress);
                
                BasicHttpBinding binding = new BasicHttpBinding();
                binding.OpenTimeout = new TimeSpan(0, 30, 0);
                binding.ReceiveTimeout = new TimeSpan(0, 30, 0);
                binding.MessageEncoding = WSMessageEncoding.Mtom;
                binding.UseDefaultWebProxy = true;
                binding.TextEncoding = System.Text.Encoding.UTF8;
                binding.MaxBufferSize = 655360;
                binding.MaxReceivedMessageSize = 655360;


                UserServiceClient objService = new UserServiceClient(binding, objAdd);

                // Every user visible to the logged-in user is fetched, and matching is done on the
                // client with a case-sensitive ==.
                User[] usrs = objService.GetAllUsers(StaticFields.LoggedUser.User_ID);
                objService.Close();

                User usr = null;

                // In Add mode any user with that name is a clash; for example, "jdoe" clashes with
                // an existing "jdoe" but not with "JDoe".
                if (eMode == ERecordMaintenaceMode.Add)
                {
                    usr = usrs.Where(u => u.Username == username).FirstOrDefault();
                }
                else
                {
                    // In Edit mode the record's own User_ID is excluded, so saving a user under
                    // their unchanged name is not reported as a duplicate.
                    usr = usrs.Where(u => u.User_ID != _objUser.User_ID && u.Username == _objUser.Username).FirstOrDefault();
                }

                if (usr != null)
                {
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        #endregion

        
    }
}

/*
 * WPF dialog for adding or editing a user group and choosing its device, device-group and feature
 * permissions. On load it binds the device tree, fetches the available permissions from the
 * security service, clears every HasAccess flag and, in Edit mode, re-checks what the group
 * already holds. OK checks that the name is unique within the logged user's account, then a
 * BackgroundWorker creates or updates the group and writes its permissions through
 * SubmitPermissions. The worker reports failure only through sLastError, which the completion
 * handlers read to either close with DialogResult true or warn. Callers must set
 * DeviceGroupItemSource, DevicesItemSource, UserGroupList and MaintenanceMode before the window
 * loads, because the Loaded handler iterates them without null checks.
 */
using System;
using System.ServiceModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Pelvotra.M1.Security;
using Pelvotra.M1.Win.Client.TMSecurityService;
using System.ComponentModel;
using System.Collections.Generic;
using Pelvotra.M1.Configuration;


namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Interaction logic for UserGroup.xaml
    /// </summary>
    public partial class UserGroup : Window
    {
        /// <summary>
        /// Feature permissions (Access_Type 3) shown in lvPermissions; rebuilt by ListPermission,
        /// and its HasAccess flags decide which features SubmitPermissions inserts.
        /// </summary>
        private List<PermissionDisplay> usrFeaturePermDisplay = new List<PermissionDisplay>();
        /// <summary>
        /// Every permission the service offers; type 4 entries are matched to device IDs and type 5
        /// to device group IDs by comparing Access_Value with the ID as a string.
        /// </summary>
        private Permission[] usrPermissions;        
        /// <summary>
        /// Tree groups whose HasAccess is tri-state: true grants the whole group, false nothing,
        /// null means some devices only.
        /// </summary>
        private DeviceGroupDisplay[] objDeviceItemSource;
        private DeviceDisplay[] objDeviceItems;
        /// <summary>
        /// Only Add and Edit do anything on OK; View and any other value leave the dialog open with
        /// nothing saved.
        /// </summary>
        private ERecordMaintenaceMode eMode;        
        /// <summary>
        /// Existing groups, used only for the duplicate-name check on OK.
        /// </summary>
        private User_Group[] _usrGroupList;
        /// <summary>
        /// Edit target; its name and notes are overwritten before the worker runs and restored by
        /// h_bwEdit_RunWorkerCompleted if saving fails.
        /// </summary>
        private User_Group _usrGroupToEdit;
        private NLog.Logger objMainLogging;
        

        /// <summary>
        /// Empty means the last worker run succeeded; AddUserGroup and UpdateUserGroup store the
        /// exception message here, and both completion handlers test it.
        /// </summary>
        String sLastError = String.Empty;
        /// <summary>
        /// In Add mode these hold the input handed to the worker; in Edit mode they hold the
        /// previous values kept for rollback.
        /// </summary>
        String sUGroupName = String.Empty;
        String sUGroupNotes = String.Empty;
        /// <summary>
        /// Set when DisplayEditMode fails; OK then refuses to save, since an update deletes all
        /// group permissions and re-inserts only what is checked, which would replace them with a
        /// half-loaded state.
        /// </summary>
        bool bEditLoadFailed = false;

        public UserGroup()
        {
            InitializeComponent();             
            // The shared client logger from TMClientSettings.
            objMainLogging = TMClientSettings.Logger;
        }

        /// <summary>
        /// Required in Edit mode; the edited name and notes are written into this object itself.
        /// </summary>
        public User_Group UserGroupEdit
        {
            get { return _usrGroupToEdit; }
            set { _usrGroupToEdit = value; }
        }

        /// <summary>
        /// These objects are changed in place, so HasAccess flags set here stay visible to the
        /// caller after the dialog closes.
        /// </summary>
        public DeviceDisplay[] DevicesItemSource
        {
            get { return objDeviceItems; }
            set { objDeviceItems = value; }
        }

        public DeviceGroupDisplay[] DeviceGroupItemSource
        {
            get { return objDeviceItemSource; }
            set { objDeviceItemSource = value; }
        }


        public ERecordMaintenaceMode MaintenanceMode
        {
            get { return eMode; }
            set { eMode = value; }
        }

        public User_Group[] UserGroupList
        {
            get { return _usrGroupList; }
            set { _usrGroupList = value; }
        }

        #region FormLoad
        /// <summary>
        /// Loaded handler: builds the tree, loads permissions, clears every flag, wires tree
        /// events, and only in Edit mode restores the saved state.
        /// </summary>
        private void h_UserGroup_Loaded(object sender, RoutedEventArgs e)
        {          

            tmPelvotraList.BindTree(objDeviceItemSource);

            try
            {
                // A failure is logged here and the dialog still opens; in Edit mode
                // DisplayEditMode then reads usrPermissions and reports its own failure.
                ListPermission();
            }
            catch (Exception exc)
            {
                objMainLogging.Error("An error occurred at UserGroup.h_userGroupLoaded. " + exc.Message + " " + exc.StackTrace);
            }

            // All flags are cleared because the arrays come from the caller and may carry checks
            // from an earlier use; Add starts blank and Edit starts from only the saved
            // permissions.
            foreach (DeviceGroupDisplay dg in objDeviceItemSource)
            {
                dg.HasAccess = false;
            }

            foreach (DeviceDisplay dv in objDeviceItems)
            {
               dv.HasAccess = false;
            }

            foreach (PermissionDisplay pm in usrFeaturePermDisplay)
            {
                pm.HasAccess = false;
            }

            // No handler is attached for a single device being checked, so checking a device does
            // not change its group's flag.
            tmPelvotraList.ItemGroupChecked += new RoutedEventHandler(h_tmPelvotraList_ItemGroupChecked);
            tmPelvotraList.ItemGroupUnchecked += new RoutedEventHandler(h_tmPelvotraList_ItemGroupUnchecked);
            tmPelvotraList.ItemUnchecked += new RoutedEventHandler(h_tmPelvotraList_ItemUnchecked);

            switch (eMode)
            {
                case ERecordMaintenaceMode.View:
                    break;
                case ERecordMaintenaceMode.Add:
                    break;
                case ERecordMaintenaceMode.Edit:
                    DisplayEditMode();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The tree passes the device ID as sender. Unchecking device 5 of group 2 sets group 2 to
        /// null, so SubmitPermissions no longer grants group 2 as a whole, since it only takes
        /// groups whose HasAccess is exactly true.
        /// </summary>
        private void h_tmPelvotraList_ItemUnchecked(object sender, RoutedEventArgs e)
        {
            DeviceDisplay objDv = (from dgrp in objDeviceItems
                                               where dgrp.DeviceCore.ID == (int)sender
                                               select dgrp).FirstOrDefault();
            if (objDv != null)
            {
                DeviceGroupDisplay objGrp = (from dgrp in objDeviceItemSource
                                             where dgrp.ID == objDv.Group_ID
                                             select dgrp).FirstOrDefault();
                if (objGrp != null)
                {
                    objGrp.HasAccess = null;
                }

            }

        }

        /// <summary>
        /// The tree passes the group ID as sender; unchecking a group clears every device inside
        /// it, and groups without a device list are skipped.
        /// </summary>
        private void h_tmPelvotraList_ItemGroupUnchecked(object sender, RoutedEventArgs e)
        {
            var GrpDv = from dgrp in objDeviceItemSource
                        where dgrp.ID == (int)sender
                        select dgrp;
            foreach (var gDv in GrpDv)
            {
                if (gDv.Devices != null)
                {
                    foreach (var d in gDv.Devices)
                    {
                        d.HasAccess = false;
                    }
                }


            }
        }

        /// <summary>
        /// Mirror of the unchecked handler: checking a group checks all of its devices so the
        /// whole-group grant and the device flags agree.
        /// </summary>
        private void h_tmPelvotraList_ItemGroupChecked(object sender, RoutedEventArgs e)
        {
            var GrpDv = from dgrp in objDeviceItemSource
                        where dgrp.ID == (int)sender
                        select dgrp;
            foreach (var gDv in GrpDv)
            {
                if (gDv.Devices != null)
                {
                    foreach (var d in gDv.Devices)
                    {
                        d.HasAccess = true;
                    }
                }

            }
        }

        /// <summary>
        /// Builds its own service client with 30-minute open and receive timeouts, MTOM encoding
        /// and maximum message sizes, the same setup repeated in the other service calls. It asks
        /// for permissions for the logged user's ID when that user has an account, otherwise for ID
        /// 0, then turns the type 3 entries into display rows.
        /// </summary>
        private void ListPermission()
        {
            try
            {

                lvPermissions.Items.Clear();
                EndpointAddress _EndPointAdd = new EndpointAddress(StaticFields.ServiceSecurityHostAddress);
                BasicHttpBinding objMailProcBinding = new BasicHttpBinding();
                objMailProcBinding.OpenTimeout = new TimeSpan(0, 30, 0);
                objMailProcBinding.ReceiveTimeout = new TimeSpan(0, 30, 0);
                objMailProcBinding.MessageEncoding = System.ServiceModel.WSMessageEncoding.Mtom;
                objMailProcBinding.UseDefaultWebProxy = true;
                objMailProcBinding.TextEncoding = System.Text.Encoding.UTF8;
                objMailProcBinding.MaxBufferSize = Int32.MaxValue;
                objMailProcBinding.MaxReceivedMessageSize = 2147483647;
                UserServiceClient objMailProc = new UserServiceClient(objMailProcBinding, _EndPointAdd);

                if (StaticFields.LoggedUser.Account_ID.HasValue)
                    usrPermissions = objMailProc.GetAvailablePermissions(StaticFields.LoggedUser.User_ID);
                else
                    usrPermissions = objMailProc.GetAvailablePermissions(0);
                objMailProc.Close();

                var feature = from p in usrPermissions
                              where p.Access_Type == 3
                              select p;
                usrFeaturePermDisplay = new List<PermissionDisplay>();
                foreach (Permission p in feature)
                {
                    PermissionDisplay pD = new PermissionDisplay();
                    pD.Access_ID = p.Access_ID;
                    pD.Access_Type = p.Access_Type;

                    try
                    {
                        // The label comes from a resource named "Perm" plus Access_Value, e.g.
                        // Access_Value "12" looks up "Perm12"; when no such resource exists
                        // ToString throws on null, and that permission is logged and left out of
                        // the list.
                        pD.Access_Notes = (this.TryFindResource("Perm" + p.Access_Value)).ToString();
                        pD.HasAccess = false;
                        usrFeaturePermDisplay.Add(pD);
                    }
                    catch (Exception exc)
                    {
                        objMainLogging.Error("An error occurred at UserGroup.ListPermission. " + exc.Message + " " + exc.StackTrace);
                    }
                }

                lvPermissions.ItemsSource = usrFeaturePermDisplay;
            }
            catch (Exception exc)
            {
                objMainLogging.Error("An error occurred at UserGroup.ListPermission. " + exc.Message + " " + exc.StackTrace);
                // Rethrown to the Loaded handler, which logs it a second time.
                throw exc;
            }
        }

        /// <summary>
        /// Validates the name, then starts the worker for the current mode; nothing else happens
        /// for View or other modes.
        /// </summary>
        private void h_btnOk_Click(object sender, RoutedEventArgs e)
        {
            User_Group objUG = null;
            switch (eMode)
            {
                case ERecordMaintenaceMode.Add:
                    // Text is copied into fields on the UI thread because the worker thread reads
                    // these fields rather than the controls.
                    sUGroupName = txtName.Text;
                    sUGroupNotes = txtNotes.Text;
                    // Case-insensitive via ToLower and limited to groups of the logged user's
                    // account; two null Account_IDs also count as the same account.
                    objUG = _usrGroupList.Where(usrg => (usrg.User_Group_Desc.ToLower() == sUGroupName.ToLower() )
                        && (usrg.Account_ID == StaticFields.LoggedUser.Account_ID)).FirstOrDefault(); 
                    if (objUG != null)
                    {
                        MessageBox.Show(this.FindResource("InfoDataNameExisting").ToString(), this.FindResource("Warning").ToString(), MessageBoxButton.OK, MessageBoxImage.Warning);
                        return; 
                    }

                    BackgroundWorker bwadd = new BackgroundWorker();
                    bwadd.DoWork += new DoWorkEventHandler(h_bwAdd_DoWork);
                    bwadd.RunWorkerCompleted += new RunWorkerCompletedEventHandler(h_bwAdd_RunWorkerCompleted);
                    bwadd.RunWorkerAsync();
                    break;
                case ERecordMaintenaceMode.Edit:
                    // Same check as Add, but the group being edited is excluded so saving under
                    // its unchanged name is allowed.
                    objUG = _usrGroupList.Where(usrg => (usrg.User_Group_Desc.ToLower() == txtName.Text.ToLower()
                        && usrg.User_Group_ID != _usrGroupToEdit.User_Group_ID )
                        && (usrg.Account_ID == StaticFields.LoggedUser.Account_ID)).FirstOrDefault();
                    if (objUG != null)
                    {
                        MessageBox.Show(this.FindResource("InfoDataNameExisting").ToString(), this.FindResource("Warning").ToString(), MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    if (bEditLoadFailed)
                    {
                        MessageBox.Show("An error occurred. Please see the logs for more info.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    // Old values are saved first, then the object is updated in place so
                    // UpdateUserGroup sends the new name and notes.
                    sUGroupName = _usrGroupToEdit.User_Group_Desc;
                    sUGroupNotes = _usrGroupToEdit.User_Group_Notes;
                    _usrGroupToEdit.User_Group_Desc = txtName.Text;
                    _usrGroupToEdit.User_Group_Notes = txtNotes.Text;
                    BackgroundWorker bwedit = new BackgroundWorker();                    
                    bwedit.DoWork += new DoWorkEventHandler(h_bwEdit_DoWork);
                    bwedit.RunWorkerCompleted += new RunWorkerCompletedEventHandler(h_bwEdit_RunWorkerCompleted);
                    bwedit.RunWorkerAsync();
                    break;
                default:
                    break;
            }



        }

        /// <summary>
        /// Runs on the UI thread after UpdateUserGroup; on failure it puts the previous name and
        /// notes back into the caller's object and keeps the dialog open.
        /// </summary>
        private void h_bwEdit_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            SetVisibilityProgress(false);
            if (sLastError != String.Empty)
            {
                _usrGroupToEdit.User_Group_Desc = sUGroupName;
                _usrGroupToEdit.User_Group_Notes = sUGroupNotes;
                MessageBox.Show("An error occurred. Please see the logs for more info.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                // Setting DialogResult throws when the window was not opened with ShowDialog,
                // hence the try block.
                this.DialogResult = true;
                this.Close();
            }
            catch (Exception exc)
            {
                MessageBox.Show("An error occurred. Please see the logs for more info.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                objMainLogging.Error("An error occurred at UserGroup.h_bwEdit_RunWorkerCompleted. " + exc.Message + " " + exc.StackTrace);
            }

        }

        /// <summary>
        /// Runs on a pool thread, so the progress overlay is shown through the Dispatcher;
        /// sLastError is cleared first so an earlier failure cannot be reported again.
        /// </summary>
        private void h_bwEdit_DoWork(object sender, DoWorkEventArgs e)
        {
            sLastError = String.Empty;
            this.Dispatcher.Invoke(new Action<bool>(SetVisibilityProgress), true);
            UpdateUserGroup();
        }

        /// <summary>
        /// Closes with DialogResult true only when AddUserGroup left sLastError empty.
        /// </summary>
        private void h_bwAdd_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            SetVisibilityProgress(false);
            if (sLastError != String.Empty)
            {
                MessageBox.Show("An error occurred. Please see the logs for more info.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            this.DialogResult = true;
            this.Close();

        }

        private void SetVisibilityProgress(bool IsVisible)
        {
            // Hidden rather than Collapsed, so the grid keeps its place in the layout.
            grdProgress.Visibility = IsVisible ? Visibility.Visible : Visibility.Hidden;
        }

        private void h_bwAdd_DoWork(object sender, DoWorkEventArgs e)
        {
            sLastError = String.Empty;
            this.Dispatcher.Invoke(new Action<bool>(SetVisibilityProgress), true);
            AddUserGroup(sUGroupName, sUGroupNotes);
        }
        #endregion

        // this is for the bw - not the ideal implemetantion
        #region

        // -- Add User Group

        private void AddUserGroup(String sName, String sNotes)
        {
            // Creates the group as enabled in the logged user's account, then uses the group the
            // service returns, which carries the new User_Group_ID, to insert the permissions.
            UserServiceClient objProc = null;
            try
            {
                EndpointAddress _EndPointAdd = new EndpointAddress(StaticFields.ServiceSecurityHostAddress);
                BasicHttpBinding objMailProcBinding = new BasicHttpBinding();
                objMailProcBinding.OpenTimeout = new TimeSpan(0, 30, 0);
                objMailProcBinding.ReceiveTimeout = new TimeSpan(0, 30, 0);
                objMailProcBinding.MessageEncoding = System.ServiceModel.WSMessageEncoding.Mtom;
                objMailProcBinding.UseDefaultWebProxy = true;
                objMailProcBinding.TextEncoding = System.Text.Encoding.UTF8;
                objMailProcBinding.MaxBufferSize = Int32.MaxValue;
                objMailProcBinding.MaxReceivedMessageSize = 2147483647;
                objProc = new UserServiceClient(objMailProcBinding, _EndPointAdd);

                User_Group grp = new User_Group();
                grp.User_Group_Desc = sName;
                grp.User_Group_Notes = sNotes;
                grp.Enabled = true;
                grp.Account_ID = StaticFields.LoggedUser.Account_ID;
                User_Group usrGRp = objProc.AddUserGroup(grp);

                SubmitPermissions(objProc, usrGRp);
                objProc.Close();
            }
            catch (Exception exc)
            {
                // A client that failed mid-call is aborted instead of closed, and the message goes
                // into sLastError for the completion handler.
                if (objProc != null)
                    objProc.Abort();
                objMainLogging.Error("An error occurred at UserGroup.AddUserGroup. " + exc.Message + " " + exc.StackTrace);
                sLastError = exc.Message;
            }


        }

        #endregion


        #region UI Functions
        /// <summary>
        /// Restores the saved permissions of the edited group onto the tree and feature list. It
        /// reads the group's permission links, maps their Access_IDs back to entries in
        /// usrPermissions and splits them by type: 5 for device groups, 4 for devices, 3 for
        /// features. The first two queries are deferred and re-run for each element they are tested
        /// against.
        /// </summary>
        private void DisplayEditMode()
        {
            try
            {
                if (_usrGroupToEdit == null)
                    return;

                txtName.Text = _usrGroupToEdit.User_Group_Desc;
                txtNotes.Text = _usrGroupToEdit.User_Group_Notes;

                EndpointAddress _EndPointAdd = new EndpointAddress(StaticFields.ServiceSecurityHostAddress);
                BasicHttpBinding objMailProcBinding = new BasicHttpBinding();
                objMailProcBinding.OpenTimeout = new TimeSpan(0, 30, 0);
                objMailProcBinding.ReceiveTimeout = new TimeSpan(0, 30, 0);
                objMailProcBinding.MessageEncoding = System.ServiceModel.WSMessageEncoding.Mtom;
                objMailProcBinding.UseDefaultWebProxy = true;
                objMailProcBinding.TextEncoding = System.Text.Encoding.UTF8;
                objMailProcBinding.MaxBufferSize = Int32.MaxValue;
                objMailProcBinding.MaxReceivedMessageSize = 2147483647;
                UserServiceClient objMailProc = new UserServiceClient(objMailProcBinding, _EndPointAdd);

                RL_UserGroup_Permission[] grpPermsExisting = objMailProc.GetGroupPermissions(_usrGroupToEdit.User_Group_ID);
                objMailProc.Close();
                var access_ids = from d in grpPermsExisting 
                                 select d.Access_ID;
                var pExDev_IDs = from p in usrPermissions 
                                 where access_ids.Contains(p.Access_ID) && p.Access_Type == 4
                                 select p.Access_Value;

                var pExDevG_IDs = from p in usrPermissions 
                                  where access_ids.Contains(p.Access_ID) && p.Access_Type == 5
                                  select p.Access_Value;

                var pExFeat_IDs = (from p in usrPermissions
                                   where access_ids.Contains(p.Access_ID) && p.Access_Type == 3
                                   select p.Access_ID).ToList();



                // A permission with Access_Value "7" marks the group whose ID is 7 as fully
                // granted, along with all its devices.
                var grpDevs = (from dvG in objDeviceItemSource
                               where pExDevG_IDs.Contains(dvG.Device_GroupCore.ID.ToString())
                               select dvG).ToList();
                foreach (var dvs in grpDevs)
                {
                    dvs.HasAccess = true;
                    if (dvs.Devices != null)
                    {
                        foreach (var d in dvs.Devices)
                        {
                            d.HasAccess = true;
                        }
                    }

                }


                // Devices are handled after groups so the check below sees groups that are already
                // fully granted; a device granted on its own turns its group to null unless that
                // group is true.
                var grpDev = (from dv in objDeviceItems
                              where pExDev_IDs.Contains(dv.DeviceCore.ID.ToString())
                              select dv).ToList();

                foreach (var dvs in grpDev)
                {
                    dvs.HasAccess = true;

                    var dvGrp = (from d in objDeviceItemSource
                                 where d.Device_GroupCore.ID == dvs.Group_ID
                                 select d).FirstOrDefault();

                    if (dvGrp != null && dvGrp.HasAccess != true)
                    {
                        dvGrp.HasAccess = null;
                    }

                }

                var feature = from p in usrFeaturePermDisplay
                              where pExFeat_IDs.Contains(p.Access_ID)
                              select p;

                foreach (PermissionDisplay p in feature)
                {
                    p.HasAccess = true;
                }


            }
            catch (Exception exc)
            {
                // Blocks saving on OK; see the field.
                bEditLoadFailed = true;
                objMainLogging.Error("An error occurred at UserGroup.DisplayEditMode. " + exc.Message + " " + exc.StackTrace);
                MessageBox.Show("An error occurred. Please see the logs for more info.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }


        }
        #endregion



        #region UpdateDatabase

        /// <summary>
        /// Writes the checked state as permission links for an already saved group. For each fully
        /// checked group with no device set to false it inserts that group's type 5 permission; it
        /// then inserts a type 4 permission for every checked device and the Access_ID of every
        /// checked feature. E.g. group 7 with devices 1 and 2 both checked gets the group
        /// permission plus both device permissions; with device 2 false, only device 1 is inserted.
        /// </summary>
        private void SubmitPermissions(UserServiceClient usrService, User_Group userGroup)
        {
            var chkDevGroups = (from chk in objDeviceItemSource
                                where chk.HasAccess == true
                                select chk).ToList();


            if (chkDevGroups != null)
            {
                foreach (var devGroup in chkDevGroups)
                {

                    // Only an explicit false counts as a denied device; a group without a device
                    // list counts as having none denied.
                    List<DeviceDisplay> devDeniedList = (from dv in devGroup.Devices ?? Enumerable.Empty<DeviceDisplay>()
                                                         where dv.HasAccess == false
                                                         select dv).ToList();

                    if (!(devDeniedList != null && devDeniedList.Count > 0))
                    {

                        var access = (from p in usrPermissions
                                      where p.Access_Type == 5 && p.Access_Value == devGroup.Device_GroupCore.ID.ToString()
                                      select p).FirstOrDefault();

                        // A group with no matching type 5 entry in usrPermissions is skipped
                        // without error.
                        if (access != null)
                            usrService.InsertGroupPermission(access.Access_ID, userGroup.User_Group_ID);
                    }

                }

            }


            RL_UserGroup_Permission[] grpPermsExisting = usrService.GetGroupPermissions(userGroup.User_Group_ID);

            var chkDev = (from chk in objDeviceItems
                          where chk.HasAccess == true
                          select chk).ToList();


            if (chkDev != null)
            {
                foreach (var dv in chkDev)
                {

                    var access = (from p in usrPermissions
                                  where p.Access_Type == 4 && p.Access_Value == dv.DeviceCore.ID.ToString()
                                  select p).FirstOrDefault();

                    if (access != null)
                        usrService.InsertGroupPermission(access.Access_ID, userGroup.User_Group_ID);
                }

            }

            var chkFea = (from ftr in usrFeaturePermDisplay
                          where ftr.HasAccess == true
                          select ftr).ToList();

            if (chkFea != null)
            {
                foreach (var feat in chkFea)
                {
                    usrService.InsertGroupPermission(feat.Access_ID, userGroup.User_Group_ID);
                }
            }


            // Permissions are cascaded only when the group's IsAccountAdminGroup is true and it
            // has an Account_ID; a null flag counts as false.
            if (userGroup.IsAccountAdminGroup.HasValue)
                if (userGroup.IsAccountAdminGroup.Value == true)
                    if (userGroup.Account_ID.HasValue)
                        usrService.CascadePermissionsFromAccountAdmin(userGroup.User_Group_ID);
        }

        /// <summary>
        /// Replaces rather than merges: the group is updated, all of its permission links are
        /// deleted, and the current checks are inserted again.
        /// </summary>
        private void UpdateUserGroup()
        {
            UserServiceClient objProc = null;
            try
            {
                EndpointAddress _EndPointAdd = new EndpointAddress(StaticFields.ServiceSecurityHostAddress);
                BasicHttpBinding objMailProcBinding = new BasicHttpBinding();
                objMailProcBinding.OpenTimeout = new TimeSpan(0, 30, 0);
                objMailProcBinding.ReceiveTimeout = new TimeSpan(0, 30, 0);
                objMailProcBinding.MessageEncoding = System.ServiceModel.WSMessageEncoding.Mtom;
                objMailProcBinding.UseDefaultWebProxy = true;
                objMailProcBinding.TextEncoding = System.Text.Encoding.UTF8;
                objMailProcBinding.MaxBufferSize = Int32.MaxValue;
                objMailProcBinding.MaxReceivedMessageSize = 2147483647;
                objProc = new UserServiceClient(objMailProcBinding, _EndPointAdd);

                // Only a group that already has an account is moved to the logged user's account,
                // and only when that user has one; groups with no account keep a null Account_ID.
                if (_usrGroupToEdit.Account_ID.HasValue)
                {
                    if (StaticFields.LoggedUser.Account_ID.HasValue)
                        _usrGroupToEdit.Account_ID = StaticFields.LoggedUser.Account_ID;
                }

                objProc.UpdateUserGroup(_usrGroupToEdit);
                objProc.DeleteAllUserGroupPermission(_usrGroupToEdit.User_Group_ID);

                SubmitPermissions(objProc, _usrGroupToEdit);
                objProc.Close();
            }
            catch (Exception exc)
            {
                if (objProc != null)
                    objProc.Abort();
                objMainLogging.Error("An error occurred at UserGroup.UpdateUserGroup. " + exc.Message + " " + exc.StackTrace);
                sLastError = exc.Message;
            }
        }




        #endregion

    }
}

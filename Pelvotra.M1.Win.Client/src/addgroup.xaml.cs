/*
 * Backs a WPF dialog that creates or edits a named group with an icon, and saves it through WCF
 * service clients. The caller sets TypeMode, RecordMaintenanceMode and, for edits, the group
 * object before showing the window, because the Loaded handler reads them to fill the fields and
 * build the title. TypeMode chooses the target: a Device_Group saved through the core host, with
 * permission grants through the security host, or an AssetGroup saved through the business host.
 * OK runs the save and closes with DialogResult true only when no service call threw. After an
 * add, GroupReferenceID holds the new group's ID.
 */
#region Using Directives

using System;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;
using System.IO;
using System.ServiceModel;

using Pelvotra.M1.Win.Client.MelraVex;
using Pelvotra.M1.Win.Client.MiveRio;
using Pelvotra.M1.Win.Client.TMSecurityService;
using Pelvotra.M1.Core;
using Pelvotra.M1.Security;
using Pelvotra.M1.Business;
using Microsoft.Win32;

#endregion

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Interaction logic for AddGroup.xaml
    /// </summary>
    public partial class AddGroup : Window
    {
        
        /// <summary>
        /// Read on Loaded to choose the title and initial field contents, and on OK to choose
        /// between adding and editing.
        /// </summary>
        private ERecordMaintenaceMode   eMaintenanceMode; // holds the record maint mode add,edit or delete
        /// <summary>
        /// Site-relative icon path that ShowImage appends to a pack URI and that is saved as the
        /// group's IconFile; it starts at the default group icon until an edited group or a browsed
        /// file replaces it.
        /// </summary>
        private string                  sImageDisplayPath = "/images/asset_icons/_def_group.png";
        /// <summary>
        /// Selects the group kind: the EAdvancedItemTypeMode.Device value means a Device_Group, and
        /// the Vehicle, Personell and Other values mean an AssetGroup. The Loaded handler also maps
        /// the literals 0 to 3 to title suffixes.
        /// </summary>
        private int                     nTypeMode = 0;
        private string                  sSuffix = string.Empty;
        private string                  sServiceHost = string.Empty;
        private Device_Group            devGroupEdit;
        private AssetGroup              assGroupEdit;
        /// <summary>
        /// Set only by AddGroupToDB from the ID the service returns; an edit leaves it at zero.
        /// </summary>
        private int                     nGroupReferenceID;
        /// <summary>
        /// Cleared by the OK handler before saving and set by either save routine's catch block, so
        /// the handler can tell whether to close the dialog.
        /// </summary>
        private bool                    bSaveFailed;

        #region "Constructor: public AddGroup()"
        /// <summary>
        /// Default class contructor.
        /// </summary>
        public AddGroup()
        {
            // Builds the XAML-defined controls (txtGroupName, txtGroupDesc, imgIcon, btnOK) that
            // every other member uses.
            InitializeComponent();
        }
        #endregion "Constructor: public AddGroup()"

        #region "Parameter: public int TypeMode"
        /// <summary>
        /// Gets or Sets value of the current type mode
        /// </summary>
        public int TypeMode
        {
            get { return nTypeMode; }
            set { nTypeMode = value; }
        }
        #endregion "Parameter: public int TypeMode"

        #region "Parameter: public ERecordMaintenaceMode RecordMaintenanceMode"
        /// <summary>
        /// Gets or Set the value of the Maintenance Mode ( Add,Edit,Delete)
        /// </summary>
        public ERecordMaintenaceMode RecordMaintenanceMode
        {
            get { return eMaintenanceMode; }
            set { eMaintenanceMode = value; }
        }
        #endregion

        #region "Parameter: public string TitleSuffix"
        /// <summary>
        /// Gets or Set the Form Tile Suffix, i.e. Add/Edit/Delete User Group
        /// </summary>
        public string TitleSuffix
        {
            get { return sSuffix; }
            set
            {
                sSuffix = value;
                // Each set appends to the current Title, so setting it twice adds two suffixes. In
                // the Add, Edit and Delete cases the Loaded handler replaces Title, which discards
                // a suffix set before the window loads.
                Title = Title + " : " + sSuffix;
            }
        }
        #endregion

        #region Parameter: public string ServiceHostAddress
        /// <summary>
        /// Gets or Sets the Service Host Address
        /// </summary>
        public string ServiceHostAddress
        {
            get { return sServiceHost; }
            set { sServiceHost = value; }
        }
        #endregion

        #region Parameter: public int GroupReferenceID
        /// <summary>
        /// Get's the created group reference id for usage in caller
        /// </summary>
        public int GroupReferenceID
        {
            // Read-only; callers read it after the dialog closes to find the ID of the group just
            // added.
            get { return nGroupReferenceID; }
        }
        #endregion

        #region "Form Operation Routines"

        #region "Routine: private void InitializeAdd()"
        /// <summary>
        /// Initialize the form for Addition
        /// </summary>
        private void InitializeAdd()
        {
            // Clears both fields and shows the default icon held in sImageDisplayPath.
            txtGroupName.Text = string.Empty;
            txtGroupDesc.Text = string.Empty;
            ShowImage();
        }
        #endregion

        #region Parameter: public Device_Group DeviceGroupToEdit
        /// <summary>
        /// Gets or Sets the device group for editing
        /// </summary>
        public Device_Group DeviceGroupToEdit
        {
            get { return devGroupEdit; }
            set { devGroupEdit = value; }
        }
        #endregion

        #region Parameter: public AssetGroup AssetGroupToEdit
        /// <summary>
        /// Gets or Sets the asset group for editing
        /// </summary>
        public AssetGroup AssetGroupToEdit
        {
            get { return assGroupEdit; }
            set { assGroupEdit = value; }
        }
        #endregion

        #region "Routine: private void ShowGroupToEdit()"
        /// <summary>
        /// Shows the Selected device group for editing
        /// </summary>
        private void ShowGroupToEdit()
        {
            // The group object used must match the type mode: a Device mode reads devGroupEdit and
            // every other mode reads assGroupEdit. If the matching object is null, the fields stay
            // empty and the default icon stays unloaded.
            if (nTypeMode == (int)EAdvancedItemTypeMode.Device)
            {
                if (devGroupEdit != null)
                {
                    txtGroupDesc.Text = devGroupEdit.Description;
                    txtGroupName.Text = devGroupEdit.Name;
                    // The stored IconFile replaces the display path, so saving without browsing
                    // writes the same path back.
                    sImageDisplayPath = devGroupEdit.IconFile;
                    ShowImage();
                }
            }
            else
            {
                if (assGroupEdit != null)
                {
                    txtGroupDesc.Text = assGroupEdit.Description;
                    txtGroupName.Text = assGroupEdit.Name;
                    sImageDisplayPath = assGroupEdit.IconFile;
                    ShowImage();
                }
            }
        }
        #endregion

        #region "Routine: private void h_btnBrowseImage_Click( object, RoutedEventArgs)"
        /// <summary>
        /// Asset Icon Browsing event handler
        /// Displays image file dialog for choosing the input asset icon file image
        /// If image file selectet isnt placed in the AssetImages directory of application, 
        /// also copies in the selected image file into that directory to be consistent to all devices using this vehicle type icon
        /// </summary>
        private void h_btnBrowseImage_Click(object sender, RoutedEventArgs e)
        {
            // The image folder is found relative to the executing assembly's directory, and the
            // dialog opens there to make the existing icons quick to pick.
            string sCurDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string sAppImageDir = Path.Combine(sCurDir, "images\\asset_icons");
            OpenFileDialog fld = new OpenFileDialog();
            fld.Multiselect = false;
            fld.Filter = "Image Files|*.jpg;*.gif;*.bmp;*.png;*.jpeg" + "|" + "All Files|*.*";
            fld.InitialDirectory = sAppImageDir;
            //Set file dialog disply folder to alllow quick selection of file

            if ((bool)fld.ShowDialog(this) == true)
            {
                // Files that fail the size check are rejected before any copy, and the shown icon
                // stays unchanged.
                if (Utilities.IsImageFileIconSizeOk(fld.FileName) == false)
                {
                    MessageBox.Show(this, (string)this.FindResource("ImageOver48").ToString(), "", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                // This is a substring test on the directory path, so a file in the image folder,
                // or in any folder whose path contains it, is used in place without copying.
                if (!Path.GetDirectoryName(fld.FileName).Contains(sAppImageDir))
                {
                    try
                    {
                        // A file of the same name that already exists in the image folder is not
                        // overwritten; the path set below then points to that existing file.
                        if (!File.Exists(Path.Combine(sAppImageDir, Path.GetFileName(fld.FileName))))
                        {
                            File.Copy(fld.FileName, Path.Combine(sAppImageDir, Path.GetFileName(fld.FileName)));
                        }
                    }
                    catch (Exception ex)
                    {
                        // If the copy fails, the message is shown and the method returns, so
                        // sImageDisplayPath keeps its previous value.
                        MessageBox.Show(this, (string)this.FindResource("UnableToCopyFileAppDir").ToString() + ex.Message, (string)this.FindResource("Error").ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                }

                // Only the file name is kept, so the saved path always points into the
                // application's icon folder; for example, picking C:\pics\truck.png gives
                // /images/asset_icons/truck.png.
                sImageDisplayPath = "/images/asset_icons/" + Path.GetFileName(fld.FileName);
                ShowImage();
            }
        }
        #endregion

        #region "Routine: private void ShowImage()"
        /// <summary>
        /// Draws the image file as set using the static class image placholder 
        /// </summary>
        private void ShowImage()
        {
            // The path is resolved against the application's site of origin, not the assembly
            // resources.
            try
            {
                // Any load failure is swallowed, which leaves the previous image source in place.
                imgIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://siteoforigin:,,," + sImageDisplayPath));
            }
            catch (Exception)
            { }
        }
        #endregion

        #endregion "Form Operation Routines"

        #region "Event Handler: private void h_AddGroup_Loaded(object, RoutedEventArgs)"
        /// <summary>
        /// Addgroup form loading event handler
        /// Sets form display mode according to the mode switch.
        /// </summary>
        private void h_AddGroup_Loaded(object sender, RoutedEventArgs e)
        {
            // The language resources are applied before the FindResource lookups below, which read
            // the title strings.
            Utilities.SetLanguageResource(this, string.Empty);
            // OK starts disabled, and only the name text-change handler enables it, once the name
            // is not empty.
            btnOK.IsEnabled = false;

            switch (eMaintenanceMode)
            {
                case ERecordMaintenaceMode.Add:
                    Title = (string)this.FindResource("AddGroup").ToString();
                    InitializeAdd();
                    break;
                case ERecordMaintenaceMode.Edit:
                    Title = (string)this.FindResource("EditGroup").ToString();
                    ShowGroupToEdit();
                    break;
                case ERecordMaintenaceMode.Delete:
                    // Delete mode reuses the edit title and fills no fields; SaveGroup has no
                    // Delete branch, so OK in this mode makes no service call.
                    Title = (string)this.FindResource("EditGroup").ToString();
                    break;
            }

            // These are literal values, not the enum names used in the save routines. A type mode
            // outside 0 to 3 gets no suffix, so, for example, an Add in mode 2 gives the AddGroup
            // text, then " : ", then the Personnel text.
            switch (nTypeMode)
            {
                case 0:
                    Title = Title + " : " + (string)this.FindResource("Pelvotra").ToString();
                    break;
                case 1:
                    Title = Title + " : " + (string)this.FindResource("Vehicle").ToString();
                    break;
                case 2:
                    Title = Title + " : " + (string)this.FindResource("Personnel").ToString();
                    break;
                case 3:
                    Title = Title + " : " + (string)this.FindResource("Others").ToString();
                    break;
            }
        }
        #endregion "Event Handler: private void h_AddGroup_Loaded(object, RoutedEventArgs)"

        #region "Event Handler: private void btnCancel_Click( object, RoutedEventArgs)"
        
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window shown with ShowDialog closes it and returns false
            // to the caller.
            DialogResult = false;
        }

        #endregion

        #region "Routine: private void SaveGroup()"
        /// <summary>
        /// Switches group operation mode and acts accordingly.
        /// </summary>
        private void SaveGroup()
        {
            // Each routine below catches its own exceptions and reports failure only through
            // bSaveFailed, so this method never throws to the OK handler.
            switch (eMaintenanceMode)
            {
                case ERecordMaintenaceMode.Add:
                    AddGroupToDB();
                    //Add a new group to database
                    break;
                case ERecordMaintenaceMode.Edit:
                    EditGroupToDB();
                    //Alter the selected group parameters in the database
                    break;
            }
        }
        #endregion

        #region "Event Handler: private void h_txtNameDescription_TextChanged( object, TextChangedEventArgs)"
        /// <summary>
        /// Group name and text change Event Handler.
        /// Enables ok button only if group name is input.
        /// Type mode parameter for screen text as desired.
        /// </summary>
        private void h_txtNameDescription_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The check is on the name only; the description may stay empty.
            if (txtGroupName.Text.Length <= 0)
            {
                btnOK.IsEnabled = false;
            }
            else
            {
                btnOK.IsEnabled = true;
            }
        }
        #endregion

        #region "Routine: private void AddGroupToDB()"
        /// <summary>
        /// Adds the group to database according to the group type.
        /// As shared vehicle groups contain more database entites than personell assets 
        /// Reference groups require additional fields introduction.
        /// Device_Grpup for vehicles and AssetGroup for personelle, other assets
        /// </summary>
        private void AddGroupToDB()
        {
            // All five clients start as null so the finally block can close whichever ones this
            // branch created and pass the rest as null.
            DeviceServiceClient serviceDevice = null;
            DeviceGroupServiceClient serviceDeviceGrp = null;
            SystemServiceClient serviceSystem = null;
            UserServiceClient serviceUser = null;
            AssetGroupServiceClient serviceAssetGrp = null;
            try
            {
                switch (nTypeMode)
                {
                    #region Add_DeviceGroup
                    // A device group takes three steps: create the group on the core host,
                    // register a permission entry for it, then grant that entry to each user group
                    // the logged-in user belongs to.
                    case (int)EAdvancedItemTypeMode.Device: //Device added, so we need to assign it permissions
                        //Refernce Group adding is exceptional in the calls to the server as also handles permission assignments here in the client part

                        #region update Server

                        var endpoint = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                        var binding = new BasicHttpBinding();
                        binding.MessageEncoding = WSMessageEncoding.Mtom;
                        binding.UseDefaultWebProxy = true;
                        binding.TextEncoding = System.Text.Encoding.UTF8;
                        // BasicHttpBinding with buffered transfer needs MaxBufferSize equal to
                        // MaxReceivedMessageSize; both are 655360 bytes (640 KB). The same
                        // settings are repeated for every binding in this file.
                        binding.MaxBufferSize = 655360;
                        binding.MaxReceivedMessageSize = 655360;
                        serviceDevice = new DeviceServiceClient(binding, endpoint);
                        serviceDeviceGrp = new DeviceGroupServiceClient(binding, endpoint);
                        serviceSystem = new SystemServiceClient(binding, endpoint);


                        // User-group membership lives on the security host, so a second endpoint
                        // and binding are built for the user client.
                        var endpoint1 = new EndpointAddress(StaticFields.ServiceSecurityHostAddress);
                        var binding1 = new BasicHttpBinding();
                        binding1.MessageEncoding = WSMessageEncoding.Mtom;
                        binding1.UseDefaultWebProxy = true;
                        binding1.TextEncoding = System.Text.Encoding.UTF8;
                        binding1.MaxBufferSize = 655360;
                        binding1.MaxReceivedMessageSize = 655360;
                        serviceUser = new UserServiceClient(binding1, endpoint1);
                        Device_Group deviceGroup = new Device_Group();

                        deviceGroup.Name = txtGroupName.Text;
                        deviceGroup.Description = txtGroupDesc.Text;
                        deviceGroup.IconFile = sImageDisplayPath;
                        deviceGroup.DateTimeCreated = DateTime.Now;
                        deviceGroup.DateTimeLastModified = DateTime.Now;

                        // Account_ID is copied only when the logged-in user has one; otherwise the
                        // new group keeps its default account value.
                        if (StaticFields.LoggedUser.Account_ID != null)
                        {
                            deviceGroup.Account_ID = StaticFields.LoggedUser.Account_ID;
                        }

                        //Service call
                        nGroupReferenceID = serviceDeviceGrp.AddDeviceGroup(deviceGroup).ID;

                        //Access array is used to grant permissions to the new device group. 
                        Security.Permission ipPermission = new Security.Permission();
                        ipPermission.Access_Notes = deviceGroup.Name;
                        ipPermission.Access_Type = (int)EPermissionSystemType.XVehicleGroup;
                        ipPermission.Access_Value = nGroupReferenceID.ToString();

                        // The permission is registered with the XVehicleGroup type, the new
                        // group's ID and the group name. The returned access ID is the key that
                        // the grants below attach to each user group.
                        int nAccessID = serviceSystem.AddXPermission((int)EPermissionSystemType.XVehicleGroup,
                            nGroupReferenceID, ipPermission.Access_Notes);

                        RL_User_UserGroup[] theUserGroups;
                        // The calls run one after another, and a throw at any point lands in the
                        // catch. A group created above stays on the server, and nGroupReferenceID
                        // keeps its ID, even if a later permission call fails.
                        theUserGroups = serviceUser.GetGroupOfUser(StaticFields.LoggedUser.User_ID);

                        // A null result means no user group gets the grant; the group itself has
                        // already been created.
                        if (theUserGroups != null)
                        {
                            foreach (RL_User_UserGroup rlx in theUserGroups)
                            {
                                serviceSystem.AddRLUserGroupPermission(nAccessID, (int)rlx.UserGroup_ID);
                            }
                        }
                        #endregion update Server
                        break;
                    #endregion
                    #region Add_AssetGroup
                    // Vehicle, personnel and other groups are all stored as AssetGroup records on
                    // the business host, with no permission step.
                    case (int)EAdvancedItemTypeMode.Vehicle:
                    case (int)EAdvancedItemTypeMode.Personell:
                    case (int)EAdvancedItemTypeMode.Other:

                        //Build URI
                        var endpoint2 = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);
                        var binding2 = new BasicHttpBinding();
                        binding2.MessageEncoding = WSMessageEncoding.Mtom;
                        binding2.UseDefaultWebProxy = true;
                        binding2.TextEncoding = System.Text.Encoding.UTF8;
                        binding2.MaxBufferSize = 655360;
                        binding2.MaxReceivedMessageSize = 655360;
                        serviceAssetGrp = new AssetGroupServiceClient(binding2, endpoint2);

                        AssetGroup assetGroup = new AssetGroup();

                        assetGroup.Name = txtGroupName.Text;
                        assetGroup.Description = txtGroupDesc.Text;
                        assetGroup.IconFile = sImageDisplayPath;
                        assetGroup.Flag = true;
                        // The stored Type is the type mode minus one; for example, a type mode of
                        // 3 is saved as Type 2.
                        assetGroup.Type = nTypeMode - 1;

                        //Service call
                        nGroupReferenceID = serviceAssetGrp.AddAssetGroup(assetGroup).ID;

                        break;
                    #endregion
                }
            }
            catch (Exception ex)
            {
                // The error message is shown in this window and the flag keeps the dialog open, so
                // the user can retry or cancel.
                bSaveFailed = true;
                MessageBox.Show(this, ex.Message, (string)this.FindResource("Error").ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // The clients are closed in finally, so connections are released on success and on
                // failure alike.
                Utilities.CloseClients(serviceDevice, serviceDeviceGrp, serviceSystem, serviceUser, serviceAssetGrp);
            }
        }
        #endregion

        #region "Routine: private void EditGroupToDB()"
        /// <summary>
        /// Edits the group in database. As this dialog is used for editing vehicle reference groups, personell and other asset groups, 
        /// The organization of this is like adding this group in the previous one.
        /// </summary>
        private void EditGroupToDB()
        {
            DeviceServiceClient serviceDevice = null;
            DeviceGroupServiceClient serviceDeviceGrp = null;
            AssetGroupServiceClient serviceAssetGrp = null;
            try
            {
                switch (nTypeMode)
                {
                    // Only the core host is contacted for device groups; edits do not change the
                    // permission entry created at add time.
                    case (int)EAdvancedItemTypeMode.Device:

                        #region update Device Associated Records - Core
                        var endpoint = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                        var binding = new BasicHttpBinding();
                        binding.MessageEncoding = WSMessageEncoding.Mtom;
                        binding.UseDefaultWebProxy = true;
                        binding.TextEncoding = System.Text.Encoding.UTF8;
                        binding.MaxBufferSize = 655360;
                        binding.MaxReceivedMessageSize = 655360;
                        serviceDevice = new DeviceServiceClient(binding, endpoint);
                        serviceDeviceGrp = new DeviceGroupServiceClient(binding, endpoint);

                        // The new values are written onto the same object the caller supplied
                        // through DeviceGroupToEdit. That object therefore holds the typed values
                        // even if the update throws. If no object was supplied, the
                        // NullReferenceException is reported through the catch below.
                        devGroupEdit.Name = txtGroupName.Text;
                        devGroupEdit.Description = txtGroupDesc.Text;
                        devGroupEdit.IconFile = sImageDisplayPath;
                        devGroupEdit.DateTimeLastModified = DateTime.Now;

                        serviceDeviceGrp.UpdateDeviceGroup(devGroupEdit);
                        #endregion update Device Associated Records - Core

                        break;

                    case (int)EAdvancedItemTypeMode.Vehicle:
                    case (int)EAdvancedItemTypeMode.Personell:
                    case (int)EAdvancedItemTypeMode.Other:

                        #region update Asset Associated Records - Business
                        // Asset edits go to the business host, just as in AddGroupToDB.
                        var endpoint1 = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);
                        var binding1 = new BasicHttpBinding();
                        binding1.MessageEncoding = WSMessageEncoding.Mtom;
                        binding1.UseDefaultWebProxy = true;
                        binding1.TextEncoding = System.Text.Encoding.UTF8;
                        binding1.MaxBufferSize = 655360;
                        binding1.MaxReceivedMessageSize = 655360;
                        serviceAssetGrp = new AssetGroupServiceClient(binding1, endpoint1);

                        // The caller's AssetGroupToEdit object is updated in place. Unlike the
                        // device branch, no modification time is set here.
                        assGroupEdit.Name = txtGroupName.Text;
                        assGroupEdit.Description = txtGroupDesc.Text;
                        assGroupEdit.IconFile = sImageDisplayPath;

                        serviceAssetGrp.UpdateAssetGroup(assGroupEdit);

                        #endregion update Asset Associated Records - Business
                        break;
                }
            }
            catch (Exception ex)
            {
                // The failure is reported the same way as in AddGroupToDB, so the OK handler
                // leaves the dialog open.
                bSaveFailed = true;
                MessageBox.Show(this, ex.Message, (string)this.FindResource("Error").ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                Utilities.CloseClients(serviceDevice, serviceDeviceGrp, serviceAssetGrp);
            }
        }
        #endregion "Routine: private void EditGroupToDB()"

        #region "Event Handler: private void h_btnOk_Click( object, RoutedEventArgs)"
        private void h_btnOk_Click(object sender, RoutedEventArgs e)
        {
            // The flag is reset on each click, so an earlier failed attempt does not block a later
            // successful save.
            bSaveFailed = false;
            SaveGroup();
            if (bSaveFailed)
                return;

            // This closes the dialog with a true result; callers can then read GroupReferenceID
            // after an add, or the updated group object after an edit.
            DialogResult = true;      
        }
        #endregion

    }
}

/*
 * Dialog window that adds or edits one asset of three kinds (vehicle, personnel or other) and
 * saves it through web service clients. On load it fills the type, vehicle type and group combo
 * boxes and picks the starting type from InitialSelectedAssetType. In Edit mode it then copies
 * AssetRecord and its first detail record into the inputs. The OK and assign-device buttons both
 * validate the required fields, call CommitAsset to copy the inputs into assMain and the matching
 * detail field, persist them with DirectAddAsset or DirectEditAsset, and close with DialogResult
 * true. The nAssetType and sImageDisplayPath fields are shared state: ShowDataEntryUI, the vehicle
 * type handler and the icon picker write them, and CommitAsset reads them into the asset. Callers
 * read the public properties afterward to get the saved records and to learn whether the
 * assign-device button was used.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using System.ServiceModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using Pelvotra.M1.Core;
using NLog;
using Pelvotra.M1.Business;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Interaction logic for AddAsset.xaml
    /// </summary>
    public partial class AddAsset : Window
    {
        #region Internal Variables

        /// <summary>
        /// Asset type index (0 vehicle, 1 personnel, 2 other) that CommitAsset stores in the asset;
        /// it stays -1 until ShowDataEntryUI sees a selected type.
        /// </summary>
        int nAssetType = -1;
        /// <summary>
        /// Icon path relative to the application's site of origin; ShowImage prefixes it with the
        /// pack URI, and CommitAsset saves it as IconFile.
        /// </summary>
        string sImageDisplayPath = "/images/asset_icons/_def_car.png";
        /// <summary>
        /// Per-type group lists built by FillGroup from assAllAssetGroup, each ending with its own
        /// Ungroup entry whose ID is -1.
        /// </summary>
        System.Collections.Generic.List<AssetGroup> assVehicleGroups;
        System.Collections.Generic.List<AssetGroup> assPersonnelGroups;
        System.Collections.Generic.List<AssetGroup> assOtherAssetGroups;
        AssetGroup[] assAllAssetGroup;
        /// <summary>
        /// Group to preselect in all three group combos; when it is null, FillGroup selects the
        /// Ungroup entry instead.
        /// </summary>
        AssetGroup assSelectedGroup;
        /// <summary>
        /// Asset being added or edited; in Add mode CommitAsset replaces it with a new Asset, while
        /// in Edit mode it must be supplied before the window loads.
        /// </summary>
        Pelvotra.M1.Business.Asset assMain;
        /// <summary>
        /// Detail records for each asset type; only the one matching assMain.Type is saved, and in
        /// Edit mode ShowDataToUpdate points it at the first item of the asset's collection.
        /// </summary>
        Pelvotra.M1.Business.Vehicle vehicMain;
        Pelvotra.M1.Business.Personnel persMain;
        Pelvotra.M1.Business.OtherAsset otherMain;
        /// <summary>
        /// When true, the load handler disables the assign-device button.
        /// </summary>
        bool bIsFromDevice;
        /// <summary>
        /// A value of -1 lets the user choose the type with Vehicle preselected; 0, 1 or 2 fixes
        /// the type and locks the combo.
        /// </summary>
        int nInitialSelectedType = -1;
        /// <summary>
        /// Add or Edit; this picks the window title, whether CommitAsset creates new records, and
        /// which save method runs.
        /// </summary>
        ERecordMaintenaceMode eMaintenance;
        /// <summary>
        /// Device linked to this asset, if any; it is only tested for null when the assign-device
        /// button is set up.
        /// </summary>
        Device devRecord;
        /// <summary>
        /// Set to false by OK and to true by the assign-device button, so after the dialog closes
        /// the caller can tell which of the two saved the asset.
        /// </summary>
        bool bIsSaveAndAddDevice = false;
        #endregion

        public AddAsset()
        {
            InitializeComponent();
        }

        #region Properties

        public bool IsSaveAndAddDevice
        {
            get { return bIsSaveAndAddDevice; }
            set { bIsSaveAndAddDevice = value; }
        }

        /// <summary>
        /// Exposes assSelectedGroup; it must be set before the window loads for FillGroup to
        /// preselect it.
        /// </summary>
        public AssetGroup AssetGroup
        {
            get { return assSelectedGroup; }
            set { assSelectedGroup = value; }
        }

        public Device DeviceRecord
        {
            get { return devRecord; }
            set { devRecord = value; }
        }

        /// <summary>
        /// Holds the type last chosen in cboAssetType once ShowDataEntryUI has run, or -1 before
        /// that.
        /// </summary>
        public int AssetType
        {
            get { return nAssetType; }
            set { nAssetType = value; }
        }

        /// <summary>
        /// In Edit mode this must hold an asset with at least one item in the detail collection for
        /// its type before the window loads. After DirectAddAsset it holds the asset the service
        /// returned.
        /// </summary>
        public Asset AssetRecord
        {
            get { return assMain; }
            set { assMain = value; }
        }

        public Vehicle VehicleRecord
        {
            get { return vehicMain; }
            set { vehicMain = value; }
        }

        public Personnel PersonnelRecord
        {
            get { return persMain; }
            set { persMain = value; }
        }

        public OtherAsset OtherAssetRecord
        {
            get { return otherMain; }
            set { otherMain = value; }
        }


        /// <summary>
        /// Read only by the load handler, so it must be set before the window is shown.
        /// </summary>
        public int InitialSelectedAssetType
        {
            get { return nInitialSelectedType; }
            set { nInitialSelectedType = value; }
        }

        public bool IsFromAddDevice
        {
            get { return bIsFromDevice; }
            set { bIsFromDevice = value; }
        }

        /// <summary>
        /// Must be Add or Edit before loading; any other value leaves the title unset and skips
        /// both save paths.
        /// </summary>
        public ERecordMaintenaceMode RecordMaintenanceMode
        {
            get 
            { 
                return eMaintenance; 
            }
            set { 
                eMaintenance = value; 
            }
        }
        #endregion

        #region Utilities
        /// <summary>
        /// Binds the type combo to key/value pairs, so SelectedValue is the int key and the shown
        /// text is the localized resource. Keys 0, 1 and 2 are compared against AssetTypes casts
        /// elsewhere, so they must keep matching those enum values. Hashtable does not keep
        /// insertion order, so the combo's item order is not guaranteed to follow the Add calls.
        /// </summary>
        private void FillAssetType()
        {
            Hashtable htAssetTypes = new Hashtable();
            htAssetTypes.Add(0, FindResource("Vehicle"));
            htAssetTypes.Add(1, FindResource("Personnel"));
            htAssetTypes.Add(2, FindResource("Others"));

            cboAssetType.ItemsSource = htAssetTypes;
            cboAssetType.DisplayMemberPath = "Value";
            cboAssetType.SelectedValuePath = "Key";
        }
        #endregion

        #region Event Handling
        /// <summary>
        /// Sets up the whole form when the window loads. The order matters: ShowDataEntryUI and the
        /// vehicle type selection both reset the icon, so the saved IconFile of an edited asset is
        /// applied last.
        /// </summary>
        void h_AddAsset_Loaded(object sender, RoutedEventArgs e)
        {
            // Gives both pickers a value, because CommitAsset reads SelectedDate.Value for
            // personnel and needs a date there.
            dpBirthDate.SelectedDate = DateTime.Now;
            dpExpiration.SelectedDate = DateTime.Now;
            Utilities.SetLanguageResource(this, string.Empty);
            switch (eMaintenance)
            {
                case ERecordMaintenaceMode.Add:
                    Title = FindResource("AddAsset").ToString();
                    break;
                case ERecordMaintenaceMode.Edit:
                    Title = FindResource("EditAsset").ToString();
                    break;
            }
            if (devRecord != null)
            {
                btnAssignDevice.IsEnabled = false;
            }
            else
            {
                btnAssignDevice.IsEnabled = true;
            }

            // This check sets IsEnabled in both of its branches, so its result is the state the
            // button keeps.
            if (bIsFromDevice)
            {
                btnAssignDevice.IsEnabled = false;
            }
            else
            {
                btnAssignDevice.IsEnabled = true;
            }
            FillAssetType();

            // Setting SelectedValue selects the Hashtable entry with that key. Values other than
            // -1, 0, 1 and 2 match no case and leave the selection as it was.
            switch (nInitialSelectedType)
            {
                case -1:
                    cboAssetType.IsEnabled = true;
                    // With no fixed type, the combo stays enabled and starts on Vehicle.
                    cboAssetType.SelectedValue = (int)AssetTypes.Vehicle;
                    break;
                case 0:
                    cboAssetType.SelectedValue = (int)AssetTypes.Vehicle;
                    cboAssetType.IsEnabled = false;
                    break;
                case 1:
                    cboAssetType.SelectedValue = (int)AssetTypes.Personnel;
                    cboAssetType.IsEnabled = false;
                    break;
                case 2:
                    cboAssetType.SelectedValue = (int)AssetTypes.Other;
                    cboAssetType.IsEnabled = false;
                    break;
            }

            // Chooses the default icon for the selected type; ShowDataEntryUI, called next, sets
            // the same path again and also shows the matching detail group box.
            if ((int)cboAssetType.SelectedValue == (int)AssetTypes.Vehicle)
            {
                sImageDisplayPath = "/images/asset_icons/_def_car.png";
                ShowImage();
            }
            else if ((int)cboAssetType.SelectedValue == (int)AssetTypes.Personnel)
            {
                sImageDisplayPath = "/images/asset_icons/_def_personnel.png";
                ShowImage();
            }
            else if ((int)cboAssetType.SelectedValue == (int)AssetTypes.Other)
            {
                sImageDisplayPath = "/images/asset_icons/_def_other.png";
                ShowImage();
            }
            
            ShowDataEntryUI();
            // FillVehicleType preselects Car, and FillGroup queries the service, so an exception
            // from that call propagates out of this handler.
            FillVehicleType();
            FillGroup();
            // Edit mode copies the existing record into the inputs only after the combos are
            // filled, so the stored vehicle type and group values have items to match.
            if (eMaintenance == ERecordMaintenaceMode.Edit)
            {
                ShowDataToUpdate();
                // The stored icon overrides the type default; any exception from ShowImage while
                // loading it is ignored.
                if (!string.IsNullOrEmpty(assMain.IconFile))
                {
                    sImageDisplayPath = assMain.IconFile;
                    try { ShowImage(); } catch (Exception) { }
                }
            }
        }

        private void ShowImage()
        {
            try
            {
                if (imgIcon != null)
                {
                    imgIcon.Source = new BitmapImage(new Uri(@"pack://siteoforigin:,,," + sImageDisplayPath));
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        private void h_rdbType_Checked(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Rounds the slider value to two decimals, so 12.3456 becomes 12.35. Assigning Value
        /// raises ValueChanged again, but that pass rounds 12.35 to itself, so the value stops
        /// changing and no further event follows.
        /// </summary>
        private void h_sldMaxFuelCapacity_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Slider sldObj = (Slider)sender;
            sldObj.Value = Math.Round(e.NewValue, 2);
        }

        /// <summary>
        /// Binds vehicle types as int keys with localized text and preselects Car. The keys are
        /// cast to int when saving and compared with VehicleTypes in the selection handler, so they
        /// must keep matching that enum.
        /// </summary>
        private void FillVehicleType()
        {
            Hashtable htVehicleTypes = new Hashtable();
            htVehicleTypes.Add(3, FindResource("Boat"));
            htVehicleTypes.Add(2, FindResource("Bike"));
            htVehicleTypes.Add(1, FindResource("Truck"));
            htVehicleTypes.Add(0, FindResource("Car"));

            cboVehicleType.ItemsSource = htVehicleTypes;
            cboVehicleType.DisplayMemberPath = "Value";
            cboVehicleType.SelectedValuePath = "Key";
            cboVehicleType.SelectedValue = (int)VehicleTypes.Car;
        }

        /// <summary>
        /// Fetches every asset group for the current user from the business service and splits them
        /// by Type into three lists, one per group combo. Each list gets its own Ungroup item with
        /// ID -1 appended. CommitAsset turns that item into a null Group, because only IDs above 0
        /// count. The method runs on load and again after a new group is created. Any exception is
        /// rethrown.
        /// </summary>
        private void FillGroup()
        {
            MelraVex.AssetGroupServiceClient clntAssetGroup = null;
            try
            {
                EndpointAddress coreAddress = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                EndpointAddress businessAddress = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);
                // Both bindings use MTOM encoding, UTF-8 text, the default web proxy and a
                // received-message limit of 655360 bytes; only the business binding and address
                // are passed to the client.
                BasicHttpBinding coreBasic = new BasicHttpBinding();
                coreBasic.MessageEncoding = WSMessageEncoding.Mtom;
                coreBasic.UseDefaultWebProxy = true;
                coreBasic.TextEncoding = Encoding.UTF8;
                coreBasic.MaxBufferSize = 655360; //640KB
                coreBasic.MaxReceivedMessageSize = 655360;
                BasicHttpBinding businessBasic = new BasicHttpBinding();
                businessBasic.MessageEncoding = WSMessageEncoding.Mtom;
                businessBasic.UseDefaultWebProxy = true;
                businessBasic.TextEncoding = Encoding.UTF8;
                businessBasic.MaxBufferSize = 655360; //640KB
                businessBasic.MaxReceivedMessageSize = 655360;

                clntAssetGroup = new MelraVex.AssetGroupServiceClient(businessBasic, businessAddress);

                assAllAssetGroup = clntAssetGroup.GetAllAssetGroup(String.Empty, StaticFields.UserID);
                // When the service returns null, none of the group combos get items or a
                // selection.
                if (assAllAssetGroup != null)
                {
                    AssetGroup assUnGroup = new AssetGroup();
                    assUnGroup.Name = FindResource("Ungroup").ToString();
                    assUnGroup.ID = -1;

                    // Filtering by Type keeps each group out of the other two lists, so a group
                    // with Type 1 appears only in the personnel combo.
                    assVehicleGroups = assAllAssetGroup.Where(assgrp => assgrp.Type == (int)AssetTypes.Vehicle).ToList();
                    assVehicleGroups.Add(assUnGroup);

                    AssetGroup assUnGroupPers = new AssetGroup();
                    assUnGroupPers.Name = FindResource("Ungroup").ToString();
                    assUnGroupPers.ID = -1;
                    assPersonnelGroups = assAllAssetGroup.Where(assgrp => assgrp.Type == (int)AssetTypes.Personnel).ToList();
                    assPersonnelGroups.Add(assUnGroupPers);

                    AssetGroup assUnGroupOther = new AssetGroup();
                    assUnGroupOther.Name = FindResource("Ungroup").ToString();
                    assUnGroupOther.ID = -1;
                    assOtherAssetGroups = assAllAssetGroup.Where(assgrp => assgrp.Type == (int)AssetTypes.Other).ToList();
                    assOtherAssetGroups.Add(assUnGroupOther);


                    if (assVehicleGroups != null)
                    {
                        cboVehicleGroup.DisplayMemberPath = "Name";
                        cboVehicleGroup.SelectedValuePath = "ID";
                        cboVehicleGroup.ItemsSource = assVehicleGroups;
                        if (assSelectedGroup == null)
                        {
                            cboVehicleGroup.SelectedValue = -1;
                        }
                        else
                        {
                            cboVehicleGroup.SelectedValue = assSelectedGroup.ID;
                        }
                    }

                    if (assPersonnelGroups != null)
                    {
                        cboPersonnelGroups.DisplayMemberPath = "Name";
                        cboPersonnelGroups.SelectedValuePath = "ID";
                        cboPersonnelGroups.ItemsSource = assPersonnelGroups;
                        cboPersonnelGroups.SelectedValue = -1;
                        if (assSelectedGroup == null)
                        {
                            cboPersonnelGroups.SelectedValue = -1;
                        }
                        else
                        {
                            cboPersonnelGroups.SelectedValue = assSelectedGroup.ID;
                        }
                    }

                    if (assOtherAssetGroups != null)
                    {
                        cboOtherAssetGroups.DisplayMemberPath = "Name";
                        cboOtherAssetGroups.SelectedValuePath = "ID";
                        cboOtherAssetGroups.ItemsSource = assOtherAssetGroups;
                        cboOtherAssetGroups.SelectedValue = -1;
                        if (assSelectedGroup == null)
                        {
                            cboOtherAssetGroups.SelectedValue = -1;
                        }
                        else
                        {
                            cboOtherAssetGroups.SelectedValue = assSelectedGroup.ID;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                // Runs on every path, including when GetAllAssetGroup threw, so the client is
                // always handed to CloseClients.
                Utilities.CloseClients(clntAssetGroup);
            }
        }

        /// <summary>
        /// Switches the default icon to match the chosen vehicle type. An unlisted value keeps the
        /// previous path but still reloads it, and a null SelectedValue is ignored.
        /// </summary>
        void h_cboVehicleType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cboVehicleType.SelectedValue != null)
            {
                if ((int)cboVehicleType.SelectedValue == (int)VehicleTypes.Car)
                {
                    sImageDisplayPath = "/images/asset_icons/_def_car.png";
                }
                else if ((int)cboVehicleType.SelectedValue == (int)VehicleTypes.Truck)
                {
                    sImageDisplayPath = "/images/asset_icons/_def_truck.png";
                }
                else if ((int)cboVehicleType.SelectedValue == (int)VehicleTypes.Bike)
                {
                    sImageDisplayPath = "/images/asset_icons/_def_bike.png";
                }
                else if ((int)cboVehicleType.SelectedValue == (int)VehicleTypes.Boat)
                {
                    sImageDisplayPath = "/images/asset_icons/_def_boat.png";
                }
                ShowImage();
            }
        }

        /// <summary>
        /// Copies the inputs into assMain and into the detail record for nAssetType without saving
        /// them. It shows a warning and returns false when the service reports a duplicate, and
        /// returns true otherwise. In Add mode it creates new Asset and detail objects; in Edit
        /// mode it overwrites the ones loaded by ShowDataToUpdate. Callers check the result before
        /// calling DirectAddAsset or DirectEditAsset. The three clients are closed in finally.
        /// </summary>
        private bool CommitAsset()
        {
            MelraVex.VehicleServiceClient clntVehicle = null;
            MelraVex.PersonnelServiceClient clntPerson = null;
            MelraVex.OtherServiceClient clntOther = null;
            try
            {
                EndpointAddress coreAddress = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                EndpointAddress businessAddress = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);
                BasicHttpBinding coreBasic = new BasicHttpBinding();
                coreBasic.MessageEncoding = WSMessageEncoding.Mtom;
                coreBasic.UseDefaultWebProxy = true;
                coreBasic.TextEncoding = Encoding.UTF8;
                coreBasic.MaxBufferSize = 655360; //640KB
                coreBasic.MaxReceivedMessageSize = 655360;
                BasicHttpBinding businessBasic = new BasicHttpBinding();
                businessBasic.MessageEncoding = WSMessageEncoding.Mtom;
                businessBasic.UseDefaultWebProxy = true;
                businessBasic.TextEncoding = Encoding.UTF8;
                businessBasic.MaxBufferSize = 655360; //640KB
                businessBasic.MaxReceivedMessageSize = 655360;

                clntVehicle = new MelraVex.VehicleServiceClient(businessBasic, businessAddress);
                clntPerson = new MelraVex.PersonnelServiceClient(businessBasic, businessAddress);
                clntOther = new MelraVex.OtherServiceClient(businessBasic, businessAddress);
                if (eMaintenance == ERecordMaintenaceMode.Add)
                {
                    assMain = new Asset();
                }
                assMain.Type = nAssetType;
                // Saves whatever icon is current, whether a type default or a file picked through
                // the change-icon link.
                assMain.IconFile = sImageDisplayPath;
                assMain.Account_ID = StaticFields.LoggedUser.Account_ID;
                switch (assMain.Type)
                {
                    case 0://Vehicle
                        // Looks up any vehicle with the same plate number; in Add mode any match
                        // blocks the save.
                        Vehicle tmpVehicle = clntVehicle.GetVehicleWithPlateNo(txtPlateNo.Text);

                        if ((tmpVehicle != null) && (eMaintenance == ERecordMaintenaceMode.Add))
                        {
                            MessageBox.Show(this, FindResource("InfoDataExisting").ToString(), Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                            return false;
                        }

                        // In Edit mode a match is allowed only when it is the vehicle being
                        // edited, compared by ID against vehicMain as set by ShowDataToUpdate.
                        if ((tmpVehicle != null) && (eMaintenance == ERecordMaintenaceMode.Edit))
                        {
                            if (tmpVehicle.ID != vehicMain.ID)
                            {
                                MessageBox.Show(this, FindResource("InfoDataExisting").ToString(), Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                                return false;
                            }
                        }

                        if (eMaintenance == ERecordMaintenaceMode.Add)
                        {
                            vehicMain = new Vehicle();
                        }
                        vehicMain.PlateNo = txtPlateNo.Text;
                        vehicMain.Model = txtVehicleModel.Text;
                        vehicMain.Make = txtVehicleMake.Text;
                        int nYearModel = 0;
                        // An unparsable year leaves YearModel unchanged, so a new vehicle keeps
                        // its default and an edited one keeps its stored year.
                        if (int.TryParse(txtVehicleYearModel.Text, out nYearModel))
                        {
                            vehicMain.YearModel = nYearModel;
                        }
                        vehicMain.ChasisSerial = txtChassisSerial.Text;
                        // The text in txtBodySerial is stored as EngineSerial, and
                        // ShowDataToUpdate reads EngineSerial back into the same box.
                        vehicMain.EngineSerial = txtBodySerial.Text;
                        double lfuelConusmptionRate = 0.0;
                        // TryParse writes 0 when parsing fails, so text such as abc saves as 0.0;
                        // parsing follows the current culture's number format.
                        double.TryParse(txtFuelConsumptionRate.Text, out lfuelConusmptionRate);
                        vehicMain.FuelRate = lfuelConusmptionRate;
                        double lMaxQfuelCapacity = 0.0;
                        double.TryParse(txtMaxFuelCapacity.Text, out lMaxQfuelCapacity);
                        vehicMain.MaxFuelCapacity = lMaxQfuelCapacity;
                        // Only IDs above 0 are stored as a group, so the Ungroup entry's -1
                        // becomes null. The combo must have a selection here, because
                        // SelectedValue is cast to int.
                        if ((int)cboVehicleGroup.SelectedValue > 0)
                        {
                            assMain.Group = (int)cboVehicleGroup.SelectedValue;
                        }
                        else
                        {
                            assMain.Group = null;
                        }

                        vehicMain.Type = (int)cboVehicleType.SelectedValue;
                        break;
                    case 1://Personnel
                        // Personnel duplicates are matched on all three names and checked only in
                        // Add mode, so an edit is never rejected as a duplicate.
                        Personnel tmpPerson = clntPerson.GetPersonnelWithName(txtFirstName.Text, txtMiddleName.Text, txtLastName.Text);

                        if ((tmpPerson != null) && (eMaintenance == ERecordMaintenaceMode.Add))
                        {
                            MessageBox.Show(this, FindResource("InfoDataExisting").ToString(), Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                            return false;
                        }

                        if (eMaintenance == ERecordMaintenaceMode.Add)
                        {
                            persMain = new Personnel();
                        }
                        persMain.FirstName = txtFirstName.Text;
                        persMain.MiddleName = txtMiddleName.Text;
                        persMain.LastName = txtLastName.Text;
                        persMain.Alias = txtAlias.Text;
                        // Both date pickers must hold a date here, because Value is read directly;
                        // the load handler fills them with the current date.
                        persMain.Birthdate = dpBirthDate.SelectedDate.Value;
                        // IsDriver is always saved as false from this dialog.
                        persMain.IsDriver = false;
                        persMain.LicenseNo = txtLicenseNo.Text;
                        persMain.LicenseExpiration = dpExpiration.SelectedDate.Value;
                        if ((int)cboPersonnelGroups.SelectedValue > 0)
                        {
                            assMain.Group = (int)cboPersonnelGroups.SelectedValue;
                        }
                        else
                        {
                            assMain.Group = null;
                        }
                        persMain.OtherInfo = txtOtherINfo.Text;
                        break;
                    case 2://Other
                        // The lookup matches on UID or name, so an Add is blocked when either one
                        // is already used.
                        OtherAsset tmp = clntOther.GetOtherAssetWithUIDOrName(txtOtherAssetUID.Text, txtOtherAssetName.Text);

                        if ((tmp != null) && (eMaintenance == ERecordMaintenaceMode.Add))
                        {
                            MessageBox.Show(this, FindResource("InfoDataExisting").ToString(), Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                            return false;
                        }

                        // In Edit mode a conflict is reported only when the found record's name
                        // equals the typed name, ignoring case, and its ID differs from the one
                        // being edited. A record matched only through its UID passes.
                        if ((tmp != null) && (eMaintenance == ERecordMaintenaceMode.Edit) && tmp.Name.ToUpper().Equals(txtOtherAssetName.Text.ToUpper()))
                        {
                            if (tmp.ID != otherMain.ID)
                            {
                                MessageBox.Show(this, FindResource("InfoDataExisting").ToString(), Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                                return false;
                            }
                        }

                        if (eMaintenance == ERecordMaintenaceMode.Add)
                        {
                            otherMain = new OtherAsset();
                        }
                        otherMain.UID = this.txtOtherAssetUID.Text;
                        otherMain.Name = txtOtherAssetName.Text;
                        otherMain.OtherInfo = txtOtherAssetOtherInfo.Text;
                        if ((int)cboOtherAssetGroups.SelectedValue > 0)
                        {
                            assMain.Group = (int)cboOtherAssetGroups.SelectedValue;
                        }
                        else
                        {
                            assMain.Group = null;
                        }
                        break;
                }
                return true;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                Utilities.CloseClients(clntVehicle, clntPerson, clntOther);
            }
        }
        
        /// <summary>
        /// Validates the fields required for the selected type, commits the inputs, saves them and
        /// closes the dialog. Here a vehicle needs only a plate number, while the assign-device
        /// button also asks for make and model. Personnel need all three names, and other assets
        /// need both UID and name.
        /// </summary>
        private void h_btnOk_Clik(object sender, RoutedEventArgs e)
        {
            bIsSaveAndAddDevice = false;
            if ((int)cboAssetType.SelectedValue == (int)AssetTypes.Vehicle)
            {
                if (txtPlateNo.Text.Length <= 0)
                {
                    MessageBox.Show(this, FindResource("VehicleMaintenanceRequiredFields").ToString(), Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }
            else if ((int)cboAssetType.SelectedValue == (int)AssetTypes.Personnel)
            {
                if ((txtFirstName.Text.Length <= 0) || (txtMiddleName.Text.Length <= 0) || (txtLastName.Text.Length <= 0))
                {
                    MessageBox.Show(this, FindResource("PersonnelMaintenanceRequiredFields").ToString(), Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }
            else if ((int)cboAssetType.SelectedValue == (int)AssetTypes.Other)
            {
                if ((txtOtherAssetUID.Text.Length <= 0) || (txtOtherAssetName.Text.Length <= 0))
                {
                    MessageBox.Show(this, FindResource("OtherAssetMaintenanceRequiredFields").ToString(), Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }

            // A duplicate found by CommitAsset stops here and leaves the dialog open with nothing
            // saved.
            if (!CommitAsset())
            {
                return;
            }

            // Both branches make the same calls, so bIsFromDevice does not change what is saved
            // here.
            if (bIsFromDevice)
            {
                // Directly update asset record when this method has been called.
                if (eMaintenance == ERecordMaintenaceMode.Add)
                {
                    DirectAddAsset();
                }
                else if (eMaintenance == ERecordMaintenaceMode.Edit)
                {
                    DirectEditAsset();
                }
                // Setting DialogResult closes the window and makes ShowDialog return true to the
                // caller.
                DialogResult = true;
            }
            else
            {
                if (eMaintenance == ERecordMaintenaceMode.Add)
                {
                    DirectAddAsset();
                }
                else if (eMaintenance == ERecordMaintenaceMode.Edit)
                {
                    DirectEditAsset();
                }
                DialogResult = true;
            }
        }

        /// <summary>
        /// Opens AddGroup in Add mode for the current asset type. When it returns true, the handler
        /// reloads all group lists and selects the new group in the combo for nAssetType. TypeMode
        /// gets the asset type plus one, so Personnel (1) is passed as 2. The new group is looked
        /// up by frmGroup.GroupReferenceID. If no list item has that ID, FirstOrDefault returns
        /// null and reading its ID throws.
        /// </summary>
        private void h_btnNewGroup_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                AssetGroup assGrp;
                AddGroup frmGroup = new AddGroup();
                frmGroup.Owner = this;
                frmGroup.RecordMaintenanceMode = ERecordMaintenaceMode.Add;
                frmGroup.TypeMode = nAssetType + 1;
                if (frmGroup.ShowDialog().Value)
                {
                    FillGroup();
                    switch (nAssetType)
                    {
                        case (int)AssetTypes.Vehicle:
                            assGrp = assVehicleGroups.Where(o => o.ID.Equals(frmGroup.GroupReferenceID)).FirstOrDefault();
                            cboVehicleGroup.SelectedValue = assGrp.ID;
                            break;
                        case (int)AssetTypes.Personnel:
                            assGrp = assPersonnelGroups.Where(o => o.ID.Equals(frmGroup.GroupReferenceID)).FirstOrDefault();
                            cboPersonnelGroups.SelectedValue = assGrp.ID;
                            break;
                        case (int)AssetTypes.Other:
                            assGrp = assOtherAssetGroups.Where(o => o.ID.Equals(frmGroup.GroupReferenceID)).FirstOrDefault();
                            cboOtherAssetGroups.SelectedValue = assGrp.ID;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Closes the dialog with a false result and saves nothing.
        /// </summary>
        private void h_btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Saves a new asset first, then saves its detail record under the returned asset ID. The
        /// detail record matching Type is stamped with Asset_ID, sent to its own service, and added
        /// to the asset's collection. An ID of 0 is treated as not saved, and the detail record is
        /// skipped. All four clients are closed in finally.
        /// </summary>
        public void DirectAddAsset()
        {
            MelraVex.AssetServiceClient clntAsset = null;
            MelraVex.VehicleServiceClient clntVehicle = null;
            MelraVex.PersonnelServiceClient clntPerson = null;
            MelraVex.OtherServiceClient clntOther = null;
            try
            {
                EndpointAddress coreAddress = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                EndpointAddress businessAddress = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);
                BasicHttpBinding coreBasic = new BasicHttpBinding();
                coreBasic.MessageEncoding = WSMessageEncoding.Mtom;
                coreBasic.UseDefaultWebProxy = true;
                coreBasic.TextEncoding = Encoding.UTF8;
                coreBasic.MaxBufferSize = 655360; //640KB
                coreBasic.MaxReceivedMessageSize = 655360;
                BasicHttpBinding businessBasic = new BasicHttpBinding();
                businessBasic.MessageEncoding = WSMessageEncoding.Mtom;
                businessBasic.UseDefaultWebProxy = true;
                businessBasic.TextEncoding = Encoding.UTF8;
                businessBasic.MaxBufferSize = 655360; //640KB
                businessBasic.MaxReceivedMessageSize = 655360;

                clntAsset = new MelraVex.AssetServiceClient(businessBasic, businessAddress);
                clntVehicle = new MelraVex.VehicleServiceClient(businessBasic, businessAddress);
                clntPerson = new MelraVex.PersonnelServiceClient(businessBasic, businessAddress);
                clntOther = new MelraVex.OtherServiceClient(businessBasic, businessAddress);

                // Nothing is sent when assMain is null.
                if (assMain != null)
                {
                    assMain.Account_ID = StaticFields.LoggedUser.Account_ID;
                    // AddAsset returns the stored asset, which replaces assMain; its ID decides
                    // whether a detail record is added.
                    assMain = clntAsset.AddAsset(assMain);
                    int _AssetID = assMain.ID;

                    if (_AssetID != 0)
                    {
                        switch (assMain.Type)
                        {
                            case 0://Vehicle
                                
                                if (vehicMain != null)
                                {
                                    vehicMain.Asset_ID = _AssetID;
                                    clntVehicle.AddVehicle(vehicMain);
                                    // Adding the detail to the returned asset's collection means
                                    // AssetRecord carries it after the dialog closes.
                                    assMain.Vehicles.Add(vehicMain);
                                }
                                
                                break;
                            case 1://Personnel

                                if (persMain != null)
                                {
                                    persMain.Asset_ID = _AssetID;
                                    clntPerson.AddPersonnel(persMain);
                                    assMain.Personnels.Add(persMain);
                                }
                                
                                break;
                            case 2://Other
                                if (otherMain != null)
                                {
                                    otherMain.Asset_ID = _AssetID;
                                    clntOther.AddOtherAsset(otherMain);
                                    assMain.OtherAssets.Add(otherMain);
                                }
                                
                                break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                Utilities.CloseClients(clntAsset, clntVehicle, clntPerson, clntOther);
            }
        }
        
        /// <summary>
        /// Updates the asset and then only the detail record that matches assMain.Type, using the
        /// objects CommitAsset filled in. Any exception is rethrown unchanged, and all four clients
        /// are closed in finally.
        /// </summary>
        private void DirectEditAsset()
        {
            MelraVex.AssetServiceClient clntAsset = null;
            MelraVex.VehicleServiceClient clntVehicle = null;
            MelraVex.PersonnelServiceClient clntPerson = null;
            MelraVex.OtherServiceClient clntOther = null;
            try
            {
                EndpointAddress coreAddress = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                EndpointAddress businessAddress = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);
                BasicHttpBinding coreBasic = new BasicHttpBinding();
                coreBasic.MessageEncoding = WSMessageEncoding.Mtom;
                coreBasic.UseDefaultWebProxy = true;
                coreBasic.TextEncoding = Encoding.UTF8;
                coreBasic.MaxBufferSize = 655360; //640KB
                coreBasic.MaxReceivedMessageSize = 655360;
                BasicHttpBinding businessBasic = new BasicHttpBinding();
                businessBasic.MessageEncoding = WSMessageEncoding.Mtom;
                businessBasic.UseDefaultWebProxy = true;
                businessBasic.TextEncoding = Encoding.UTF8;
                businessBasic.MaxBufferSize = 655360; //640KB
                businessBasic.MaxReceivedMessageSize = 655360;

                clntAsset = new MelraVex.AssetServiceClient(businessBasic, businessAddress);
                clntVehicle = new MelraVex.VehicleServiceClient(businessBasic, businessAddress);
                clntPerson = new MelraVex.PersonnelServiceClient(businessBasic, businessAddress);
                clntOther = new MelraVex.OtherServiceClient(businessBasic, businessAddress);

                // The asset is updated before its detail, so if this call throws, no detail update
                // is attempted.
                clntAsset.UpdateAsset(assMain);
                switch (assMain.Type)
                {
                    case 0://Vehicle
                        clntVehicle.UpdateVehicle(vehicMain);
                        break;
                    case 1://Personnel
                        clntPerson.UpdatePersonnel(persMain);
                        break;
                    case 2://Other
                        clntOther.UpdateOtherAsset(otherMain);
                        break;
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                Utilities.CloseClients(clntAsset, clntVehicle, clntPerson, clntOther);
            }
        }

        /// <summary>
        /// Shows the detail panel and default icon for the newly chosen type.
        /// </summary>
        private void h_cboAssetType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ShowDataEntryUI();
        }

        /// <summary>
        /// Records the chosen type in nAssetType, resets the icon to that type's default, and shows
        /// only its group box while collapsing the other two. It returns early while the combo has
        /// no selection, leaving nAssetType unchanged. Because it resets sImageDisplayPath, a
        /// custom icon has to be applied after it runs.
        /// </summary>
        private void ShowDataEntryUI()
        {
            if (cboAssetType.SelectedValue == null)
            {
                return;
            }
            if ((int)cboAssetType.SelectedValue == (int)AssetTypes.Vehicle)
            {
                nAssetType = (int)AssetTypes.Vehicle;
                sImageDisplayPath = "/images/asset_icons/_def_car.png";
                ShowImage();

                grbVehicleDetails.Visibility = Visibility.Visible;
                grbPersonnelDetails.Visibility = Visibility.Collapsed;
                grbOtherAssetDetails.Visibility = Visibility.Collapsed;
            }
            else if ((int)cboAssetType.SelectedValue == (int)AssetTypes.Personnel)
            {
                nAssetType = (int)AssetTypes.Personnel;
                sImageDisplayPath = "/images/asset_icons/_def_personnel.png";
                ShowImage();

                grbVehicleDetails.Visibility = Visibility.Collapsed;
                grbPersonnelDetails.Visibility = Visibility.Visible;
                grbOtherAssetDetails.Visibility = Visibility.Collapsed;
            }
            else if ((int)cboAssetType.SelectedValue == (int)AssetTypes.Other)
            {
                nAssetType = (int)AssetTypes.Other;
                sImageDisplayPath = "/images/asset_icons/_def_other.png";
                ShowImage();

                grbVehicleDetails.Visibility = Visibility.Collapsed;
                grbPersonnelDetails.Visibility = Visibility.Collapsed;
                grbOtherAssetDetails.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Fills the inputs from assMain for Edit mode, reading only the first item of the detail
        /// collection that matches its Type, so that collection must hold at least one item. It
        /// also points vehicMain, persMain or otherMain at that item, which CommitAsset later
        /// changes in place and DirectEditAsset sends back. The group combo changes only when the
        /// asset has a Group value.
        /// </summary>
        private void ShowDataToUpdate()
        {
            // Selecting the stored type and calling ShowDataEntryUI makes nAssetType and the
            // visible panel match the asset before the fields are filled.
            cboAssetType.SelectedValue = assMain.Type;
            ShowDataEntryUI();

            switch (assMain.Type)
            {
                case 0://Vehicle
                    txtPlateNo.Text = assMain.Vehicles[0].PlateNo;
                    txtVehicleMake.Text = assMain.Vehicles[0].Make;
                    txtVehicleModel.Text = assMain.Vehicles[0].Model;
                    txtVehicleYearModel.Text = assMain.Vehicles[0].YearModel.ToString();
                    txtMaxFuelCapacity.Text = assMain.Vehicles[0].MaxFuelCapacity.ToString();
                    txtFuelConsumptionRate.Text = assMain.Vehicles[0].FuelRate.ToString();

                    txtChassisSerial.Text = assMain.Vehicles[0].ChasisSerial;
                    txtBodySerial.Text = assMain.Vehicles[0].EngineSerial;
                    
                    // A stored vehicle type replaces the Car default chosen by FillVehicleType.
                    if (assMain.Vehicles[0].Type.HasValue)
                    {
                        cboVehicleType.SelectedValue = assMain.Vehicles[0].Type;
                    }
                    //By default, Ungroup is selected
                    if (assMain.Group.HasValue)
                    {
                        cboVehicleGroup.SelectedValue = assMain.Group.Value;
                    }
                    vehicMain = assMain.Vehicles[0];
                    break;
                case 1://Personnel

                    txtFirstName.Text = assMain.Personnels[0].FirstName;
                    txtMiddleName.Text = assMain.Personnels[0].MiddleName;
                    txtLastName.Text = assMain.Personnels[0].LastName;
                    txtAlias.Text = assMain.Personnels[0].Alias;
                    txtLicenseNo.Text = assMain.Personnels[0].LicenseNo;
                    txtOtherINfo.Text = assMain.Personnels[0].OtherInfo;

                    dpBirthDate.SelectedDate = assMain.Personnels[0].Birthdate;
                    dpExpiration.SelectedDate = assMain.Personnels[0].LicenseExpiration;
                    //By default, Ungroup is selected
                    
                    persMain = assMain.Personnels[0];
                    if (assMain.Group.HasValue)
                    {
                        cboPersonnelGroups.SelectedValue = assMain.Group.Value;
                    }
                    break;
                case 2://Other

                    txtOtherAssetUID.Text = assMain.OtherAssets[0].UID;
                    txtOtherAssetName.Text = assMain.OtherAssets[0].Name;
                    txtOtherAssetOtherInfo.Text = assMain.OtherAssets[0].OtherInfo;
                    otherMain = assMain.OtherAssets[0];
                    //By default, Ungroup is selected
                    if (assMain.Group.HasValue)
                    {
                        cboOtherAssetGroups.SelectedValue = assMain.Group.Value;
                    }
                    
                    break;
            }
        }

        /// <summary>
        /// Lets the user pick an icon file and checks it with Utilities.IsImageFileIconSizeOk. If
        /// the file lives outside the images\asset_icons folder beside the executing assembly, it
        /// is copied there, and then it is shown. The stored path takes the relative form
        /// /images/asset_icons/ plus the file name, which both ShowImage and a later save use.
        /// </summary>
        void h_lnkChangeIcon_Click(object sender, RoutedEventArgs e)
        {
            string sExecutionPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string sAppIconDir = Path.Combine(sExecutionPath, "images\\asset_icons");


            OpenFileDialog oFileDialog = new OpenFileDialog();
            oFileDialog.Multiselect = false;
            oFileDialog.Filter = @"Image Files|*.jpg;*.gif;*.bmp;*.png;*.jpeg|All Files|*.*";
            oFileDialog.InitialDirectory = sAppIconDir;
            if (oFileDialog.ShowDialog(this).Value)
            {
                // Files that fail the size check are rejected before anything is copied.
                if (!Utilities.IsImageFileIconSizeOk(oFileDialog.FileName))
                {
                    MessageBox.Show(this, FindResource("ImageOver48").ToString(), FindResource("ErrWrongInput").ToString(), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // The folder test is a substring match, so a file in a subfolder of the icon
                // folder also counts as already present and is not copied.
                if (!Path.GetDirectoryName(oFileDialog.FileName).Contains(sAppIconDir))
                {
                    try
                    {
                        // File.Copy without overwrite throws when a file of the same name is
                        // already in the icon folder. That ends here in the error message and
                        // leaves the current icon unchanged.
                        File.Copy(oFileDialog.FileName, Path.Combine(sAppIconDir, Path.GetFileName(oFileDialog.FileName)));
                    }
                    catch (Exception ex)
                    {
                        //Display the error message, if unable to save the File in the Designated Device App Directory 
                        MessageBox.Show(this, FindResource("UnableToCopyFileAppDir").ToString() + ex.Message, FindResource("Error").ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                }
                // Only the file name is kept, so after a copy the path points at the copy in the
                // icon folder.
                sImageDisplayPath = "/images/asset_icons/" + Path.GetFileName(oFileDialog.FileName);
                ShowImage();
            }
        }
        #endregion Event Handling

        #region Functions

        #endregion

        #region Assign Device Buttton Click
        /// <summary>
        /// Saves the asset the same way as OK, but first sets IsSaveAndAddDevice. Here vehicles
        /// need plate, model and make. As with OK, bIsFromDevice does not change which calls run:
        /// each path commits, saves by mode and sets DialogResult to true.
        /// </summary>
        private void h_btnAssignDev_Click(object sender, RoutedEventArgs e)
        {
            // The flag is set before validation, so it stays true even when a check below returns
            // early.
            bIsSaveAndAddDevice = true;

            if ((int)cboAssetType.SelectedValue == (int)AssetTypes.Vehicle)
            {
                if ((txtPlateNo.Text.Length <= 0) || (txtVehicleModel.Text.Length <= 0) || (txtVehicleMake.Text.Length <= 0))
                {
                    MessageBox.Show(this, FindResource("VehicleMaintenanceRequiredFields").ToString(), Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }
            else if ((int)cboAssetType.SelectedValue == (int)AssetTypes.Personnel)
            {
                if ((txtFirstName.Text.Length <= 0) || (txtMiddleName.Text.Length <= 0) || (txtLastName.Text.Length <= 0))
                {
                    MessageBox.Show(this, FindResource("PersonnelMaintenanceRequiredFields").ToString(), Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }
            else if ((int)cboAssetType.SelectedValue == (int)AssetTypes.Other)
            {
                if ((txtOtherAssetUID.Text.Length <= 0) || (txtOtherAssetName.Text.Length <= 0))
                {
                    MessageBox.Show(this, FindResource("OtherAssetMaintenanceRequiredFields").ToString(), Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }

            // A duplicate found by CommitAsset stops here, leaving the dialog open with nothing
            // saved.
            if (!CommitAsset())
            {
                return;
            }

            if (bIsFromDevice)
            {
                DialogResult = true;
                // Directly update asset record when this method has been called.
                if (eMaintenance == ERecordMaintenaceMode.Add)
                {
                    DirectAddAsset();
                    DialogResult = true;
                }
                else if (eMaintenance == ERecordMaintenaceMode.Edit)
                {
                    DirectEditAsset();
                    DialogResult = true;
                }
            }
            else
            {
                // Directly update asset record when this method has been called.
                if (eMaintenance == ERecordMaintenaceMode.Add)
                {
                    DirectAddAsset();
                    DialogResult = true;
                }
                else if (eMaintenance == ERecordMaintenaceMode.Edit)
                {
                    DirectEditAsset();
                    DialogResult = true;
                }
            }
        }
        #endregion
    }
}

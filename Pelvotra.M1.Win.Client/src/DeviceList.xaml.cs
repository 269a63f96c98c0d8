/*
 * A WPF dialog that loads devices from a web service into a list view and lets the user tick
 * several of them or highlight one, optionally with a zone type. Window_Loaded picks the mode from
 * IsGeneralSelect and IsZoneAssignment, so callers set these before showing the window. General
 * and zone modes load all devices through GetAllDevice, minus FilteredDeviceIDS, as DeviceDisplay
 * rows; the other mode loads only unassigned devices through GetUnassignedDevice. Typing in the
 * search box rebuilds the rows and keeps their check state. OK fills DevicesSelected or
 * DevSelected, plus ZoneType in zone mode, and closes with DialogResult true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.ServiceModel;
using Pelvotra.M1.Core;
using System.Collections;
using Pelvotra.M1.Win.Client.MiveRio;


namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Interaction logic for DeviceList.xaml
    /// </summary>
    public partial class DeviceList : Window
    {
        /// <summary>
        /// Every device loaded for this dialog; in GetAllDevice mode it holds all devices not
        /// excluded by FilteredDeviceIDS, not only unassigned ones.
        /// </summary>
        private List<Device> ilUnassignedDevice = new List<Device>();
        /// <summary>
        /// Subset of ilUnassignedDevice whose Name or Mobile_No contains the search text.
        /// </summary>
        private List<Device> ilFilteredUnassignedAssets = new List<Device>();
        private List<Device> lstDevSelected = new List<Device>();
        private EZoneTypeReport eZoneType;

        private bool bIsZoneAssignment;
        /// <summary>
        /// One row per loaded device, including rows hidden by the search. GetUnassignedDevice
        /// leaves it empty until the search text first changes.
        /// </summary>
        private List<DeviceDisplay> dispDevices = new List<DeviceDisplay>();
        private Device devSelect;
        /// <summary>
        /// Device IDs that GetAllDevice leaves out; null means none are left out.
        /// </summary>
        private List<int?> nFilteredDeviceIDS;

        private bool bIsGeneralSelected;

        public DeviceList()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Read only in Window_Loaded and checked before IsZoneAssignment, so it wins when both are
        /// true.
        /// </summary>
        public bool IsGeneralSelect
        {
            get { return bIsGeneralSelected; }
            set { bIsGeneralSelected = value; }
        }

        public bool IsZoneAssignment
        {
            get { return bIsZoneAssignment; }
            set { bIsZoneAssignment = value; }
        }

        public EZoneTypeReport ZoneType
        {
            get { return eZoneType; }
            set { eZoneType = value; }
        }

        public List<int?> FilteredDeviceIDS
        {
            get { return nFilteredDeviceIDS; }
            set { nFilteredDeviceIDS = value; }
        }

        /// <summary>
        /// IDs whose rows start ticked when they are first created; null ticks none.
        /// </summary>
        int[] _preCheckedDevices;
        public int[] PreCheckedDevices
        {
            get { return _preCheckedDevices; }
            set { _preCheckedDevices = value; }
        }

        /// <summary>
        /// Filled by OK from the ticked rows; left empty when a single highlighted device is taken
        /// instead.
        /// </summary>
        public List<Device> DevicesSelected
        {
            get { return lstDevSelected; }
        }

        public Device DevSelected
        {
            get { return devSelect; }
            set { devSelect = value; }
        }
        /// <summary>
        /// Rebuilds rows for every loaded device but binds only those matching the search. A row
        /// that already exists is reused, so ticks survive filtering. Both sides are upper-cased:
        /// "ab" matches the name "Lab 1".
        /// </summary>
        private void h_txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            List<DeviceDisplay> prevDevices = dispDevices;
            dispDevices = new List<DeviceDisplay>();
            ilFilteredUnassignedAssets = ilUnassignedDevice.Where(obj => obj.Name.ToUpper().Contains(txtSearch.Text.ToUpper()) || obj.Mobile_No.ToUpper().Contains(txtSearch.Text.ToUpper())).ToList();
            foreach (Device devc in ilUnassignedDevice)
            {
                // Reuse is looked up with == on the Device, so each row follows the same Device
                // object across searches.
                DeviceDisplay di = prevDevices.FirstOrDefault(p => p.DeviceCore == devc);
                if (di == null)
                {
                    di = new DeviceDisplay();
                    di.DeviceCore = devc;
                    // Only new rows get the pre-check, so a row the user has unticked stays
                    // unticked.
                    if (_preCheckedDevices != null && _preCheckedDevices.Contains(devc.ID))
                    {
                        di.IsChecked = true;
                    }
                }
                dispDevices.Add(di);
            }
            // dispDevices keeps the hidden rows, so their ticks still count when OK is pressed.
            SetBindingListView(dispDevices.Where(d => ilFilteredUnassignedAssets.Contains(d.DeviceCore)).ToList());
        }
        /// <summary>
        /// The filter here is computed again inside the text-changed handler, which is called with
        /// null event args because it does not read them.
        /// </summary>
        private void h_btnSearch_Click(object sender, RoutedEventArgs e)
        {
            ilFilteredUnassignedAssets = ilUnassignedDevice.Where<Device>(obj => obj.Name.ToUpper().Contains(txtSearch.Text.ToUpper()) || obj.Mobile_No.ToUpper().Contains(txtSearch.Text.ToUpper())).ToList();
            h_txtSearch_TextChanged(sender, null);
        }

        private void h_btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void h_btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Includes rows hidden by the current search.
            IEnumerable<DeviceDisplay> lstDevices = dispDevices.Where(d => d.IsChecked);

            // Ticked rows take priority. If none are ticked and nothing is highlighted, both
            // results stay empty and the dialog still returns true. Otherwise the highlighted item
            // is taken, either a bare Device (unassigned mode before any search) or a
            // DeviceDisplay row.
            if (lstDevices.Any() || lvAssetList.SelectedItem == null)
            {
                foreach (DeviceDisplay d in lstDevices)
                {
                    lstDevSelected.Add(d.DeviceCore);
                }
            }
            else
                devSelect = lvAssetList.SelectedItem as Device ?? ((DeviceDisplay)lvAssetList.SelectedItem).DeviceCore;

            if (bIsZoneAssignment)
            {
                // SelectedValue is the int key set by FillZoneType, cast back to the enum.
                this.eZoneType = (EZoneTypeReport)cboZone.SelectedValue;
            }
            
            this.DialogResult = true;
        }

        /// <summary>
        /// Fetches the unassigned devices for the logged-in user at the current time and binds the
        /// Device objects directly, without DeviceDisplay rows.
        /// </summary>
        private void GetUnassignedDevice()
        {
            try
            {
                EndpointAddress hostAdd = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                EndpointAddress businessHostAddress = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);
                // MTOM encoding with size limits at int.MaxValue, so large device lists are not
                // rejected for size.
                BasicHttpBinding binding = new BasicHttpBinding();
                binding.MessageEncoding = WSMessageEncoding.Mtom;
                binding.UseDefaultWebProxy = true;
                binding.TextEncoding = System.Text.Encoding.UTF8;
                binding.MaxBufferSize = int.MaxValue;
                binding.MaxReceivedMessageSize = int.MaxValue;
                BasicHttpBinding userBinding = new BasicHttpBinding();
                userBinding.MessageEncoding = WSMessageEncoding.Mtom;
                userBinding.UseDefaultWebProxy = true;
                userBinding.TextEncoding = System.Text.Encoding.UTF8;
                userBinding.MaxBufferSize = int.MaxValue;
                userBinding.MaxReceivedMessageSize = int.MaxValue;

                DeviceServiceClient client = new DeviceServiceClient(binding, hostAdd);
                Device[] devc;
                try
                {
                    devc = client.GetAllUnassignedDevice(StaticFields.LoggedUser.User_ID, DateTime.Now);
                }
                finally
                {
                    // The client is closed in finally, so it is released even when the call
                    // throws.
                    Utilities.CloseClients(client);
                }
                ilUnassignedDevice = devc.ToList();
                SetBindingListView(ilUnassignedDevice);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Same service setup as GetUnassignedDevice, but it fetches all devices, drops excluded
        /// IDs and binds DeviceDisplay rows with pre-checks applied.
        /// </summary>
        private void GetAllDevice()
        {
            try
            {
                EndpointAddress hostAdd = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                EndpointAddress businessHostAddress = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);
                BasicHttpBinding binding = new BasicHttpBinding();
                binding.MessageEncoding = WSMessageEncoding.Mtom;
                binding.UseDefaultWebProxy = true;
                binding.TextEncoding = System.Text.Encoding.UTF8;
                binding.MaxBufferSize = int.MaxValue;
                binding.MaxReceivedMessageSize = int.MaxValue;
                BasicHttpBinding userBinding = new BasicHttpBinding();
                userBinding.MessageEncoding = WSMessageEncoding.Mtom;
                userBinding.UseDefaultWebProxy = true;
                userBinding.TextEncoding = System.Text.Encoding.UTF8;
                userBinding.MaxBufferSize = int.MaxValue;
                userBinding.MaxReceivedMessageSize = int.MaxValue;

                DeviceServiceClient client = new DeviceServiceClient(binding, hostAdd);
                Device[] devc;
                try
                {
                    devc = client.GetAllDevices(StaticFields.LoggedUser.User_ID, DateTime.Now);
                }
                finally
                {
                    Utilities.CloseClients(client);
                }
                // Example: with FilteredDeviceIDS {3, 5} and devices 1 to 5, the list holds 1, 2
                // and 4.
                if (nFilteredDeviceIDS == null)
                    ilUnassignedDevice = devc.ToList();
                else ilUnassignedDevice = devc.Where(d => !nFilteredDeviceIDS.Contains(d.ID)).ToList();

                foreach (Device devc1 in ilUnassignedDevice)
                {
                    DeviceDisplay di = new DeviceDisplay();
                    di.DeviceCore = devc1;
                    if (_preCheckedDevices != null && _preCheckedDevices.Contains(devc1.ID))
                    {
                        di.IsChecked = true;
                    }
                    // Rows are appended to dispDevices, which starts empty when the window is
                    // created.
                    dispDevices.Add(di);
                }
                SetBindingListView(dispDevices);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// A Binding with no path binds ItemsSource to the DataContext itself, so setting
        /// DataContext to the list is what changes the displayed items.
        /// </summary>
        private void SetBindingListView(object binding)
        {
            System.Windows.Data.Binding bn = new System.Windows.Data.Binding();
            lvAssetList.DataContext = binding;
            lvAssetList.SetBinding(ListView.ItemsSourceProperty, bn);
           

        }
        private void InitializeList()
        {
            

        }

        /// <summary>
        /// Zone mode fills the combo before loading so it has a default value; the other modes hide
        /// it.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Applies localized resources to the window before any zone labels are looked up with
            // FindResource.
            Utilities.SetLanguageResource(this, string.Empty);
            if (bIsGeneralSelected)
            {
                cboZone.Visibility = Visibility.Hidden;
                this.InitializeList();
                this.GetAllDevice();
            }
            else
            {
                if (bIsZoneAssignment)
                {
                    FillZoneType();
                    cboZone.Visibility = Visibility.Visible;
                    this.InitializeList();
                    this.GetAllDevice();
                }
                else
                {
                    cboZone.Visibility = Visibility.Hidden;
                    this.InitializeList();
                    this.GetUnassignedDevice();
                }
            }
            
        }

        private void FillZoneType()
        {
            // Keys are the enum values as int and values are localized labels. A Hashtable
            // enumerates DictionaryEntry items, hence the "Key"/"Value" paths; it does not keep
            // insertion order.
            Hashtable hshListZones = new Hashtable();
            hshListZones.Add((int)EZoneTypeReport.In, FindResource("ZoneIn"));
            hshListZones.Add((int)EZoneTypeReport.Out, FindResource("ZoneOut"));
            hshListZones.Add((int)EZoneTypeReport.Both, FindResource("ZoneInOut"));
            cboZone.ItemsSource = hshListZones;
            cboZone.DisplayMemberPath = "Value";
            cboZone.SelectedValuePath = "Key";
            // Both is preselected, so OK in zone mode has a value to cast.
            cboZone.SelectedValue=(int)EZoneTypeReport.Both ;
        }

        /// <summary>
        /// Applies the Select All state to every row in dispDevices, including rows hidden by the
        /// search.
        /// </summary>
        private void h_chkSelectAll_Check(object sender, RoutedEventArgs e)
        {
            foreach (DeviceDisplay d in dispDevices)
            {
                if (chkSelectAll.IsChecked == true)
                {
                    d.IsChecked = true;
                }
                else
                {
                    d.IsChecked = false;
                }
            }
        }
        
    }
}

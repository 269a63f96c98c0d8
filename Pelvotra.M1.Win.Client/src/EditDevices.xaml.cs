/*
 * Lets the user edit a caller-supplied list of Device objects in one grid and saves them all with
 * a single service call. On load it binds the list to lvDevices and fills the fixed device-type
 * choices. It then runs a chained load: a background worker fetches linked modems and writes their
 * IMEIs into the devices, its completion starts a worker that loads device groups, and that
 * worker's completion loads access point names. The grid's combo boxes bind to this window's list
 * properties, whose setters raise PropertyChanged so each combo fills when its load finishes. OK
 * validates every device and then sends the whole list back, while Cancel closes with false.
 */
using Pelvotra.M1.Core;
using Pelvotra.M1.Win.Client.MiveRio;
using System.Text;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System;
using System.Windows.Controls;
using System.ServiceModel;
using System.Windows.Documents;

namespace Pelvotra.M1.Win.Client
{
    public partial class EditDevices : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// The grid, the modem lookup, the password handler and the save all share this one list,
        /// and every edit changes its Device objects in place.
        /// </summary>
        private List<Device> _devices;
        private List<Device_Group> _deviceGroups;
        private ObservableCollection<KeyValuePair<int, string>> _deviceTypes;
        private ObservableCollection<AccessPointName> _apns;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the event only when a listener is attached. The XAML combos reach DeviceTypes,
        /// DeviceGroups and APNs through this window, so a replaced list reaches them only because
        /// the setters call this.
        /// </summary>
        protected void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Must be assigned before the window loads, because Loaded binds it to lvDevices and the
        /// modem worker enumerates it.
        /// </summary>
        public List<Device> Devices
        {
            get { return _devices; }
            set
            {
                _devices = value;
                NotifyPropertyChanged("Devices");
            }
        }

        public List<Device_Group> DeviceGroups
        {
            get { return _deviceGroups; }
            set
            {
                _deviceGroups = value;
                NotifyPropertyChanged("DeviceGroups");
            }
        }

        public ObservableCollection<KeyValuePair<int, string>> DeviceTypes
        {
            get { return _deviceTypes; }
            set
            {
                _deviceTypes = value;
                NotifyPropertyChanged("DeviceTypes");
            }
        }

        public ObservableCollection<AccessPointName> APNs
        {
            get { return _apns; }
            set
            {
                _apns = value;
                NotifyPropertyChanged("APNs");
            }
        }
        
        public EditDevices()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Takes the owner's icon when there is an owner. initializeModems only starts the
        /// asynchronous modem, group and APN sequence, so the grid and the type list are ready
        /// before any of it returns.
        /// </summary>
        private void h_EditDevices_Loaded(object sender, RoutedEventArgs e)
        {
            if (base.Owner != null)
            {
                this.Icon = base.Owner.Icon;
            }

            inititalizeLvDevices();
            inititalizeDeviceTypes();
            initializeModems();
        }

        private void inititalizeLvDevices()
        {
            lvDevices.DataContext = _devices;
        }

        private void inititalizeDeviceTypes()
        {
            var deviceTypes = new ObservableCollection<KeyValuePair<int, string>>();

            // Each Key is the PelvotraDeviceLine value as an int and is matched to Device_Type_ID
            // through SelectedValuePath. A device whose type is none of these three shows no
            // selection.
            var kTypePelvotraT22 = new KeyValuePair<int, string>((int)PelvotraDeviceLine.Pelvotra_T22, "Pelvotra T22");
            deviceTypes.Add(kTypePelvotraT22);
            var kTypePelvotraT23 = new KeyValuePair<int, string>((int)PelvotraDeviceLine.Pelvotra_T23, "Pelvotra T23");
            deviceTypes.Add(kTypePelvotraT23);
            var kTypePelvotraPocket = new KeyValuePair<int, string>((int)PelvotraDeviceLine.Pelvotra_Pocket, "Pelvotra Pocket");
            deviceTypes.Add(kTypePelvotraPocket);

            DeviceTypes = deviceTypes;
        }

        private void initializeModems()
        {
            BackgroundWorker bwGetModems = new BackgroundWorker();
            bwGetModems.DoWork += new DoWorkEventHandler(h_bwGetModems_DoWork);
            bwGetModems.RunWorkerCompleted += new RunWorkerCompletedEventHandler(h_bwGetModems_RunWorkerCompleted);
            bwGetModems.RunWorkerAsync();
        }

        private void h_bwGetModems_DoWork(object sender, DoWorkEventArgs e)
        {
            // Every service call in this window builds this same BasicHttpBinding, with MTOM and a
            // 655360-byte cap on buffered and received messages.
            var address = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
            var binding = new BasicHttpBinding();
            binding.MessageEncoding = WSMessageEncoding.Mtom;
            binding.UseDefaultWebProxy = true;
            binding.TextEncoding = Encoding.UTF8;
            binding.MaxBufferSize = 655360;
            binding.MaxReceivedMessageSize = 655360;

            int[] deviceIds = _devices.Select(dev => dev.ID).ToArray();
            var proxy = new RL_Modem_Device_ServiceClient(binding, address);
            // All device IDs go in one request, limited to GPRS links.
            var result = proxy.GetRlModemDeviceByDeviceIds(deviceIds, (int)ECommunicationType.GPRS);
            proxy.Close();

            var lResult = new List<RL_Modem_Device>();
            lResult.AddRange(result);

            // Each device takes the IMEI of the first returned record whose Device_ID equals its
            // ID. With devices 7 and 9 and only one record, for 7, only device 7 changes. An empty
            // or missing IMEI leaves the existing ModemImei_Binding as it is.
            foreach (Device dev in _devices)
            {
                string modemImeiBinding = lResult.Where((m) => { return (int)dev.ID == (int?)m.Device_ID; }).Select((modemDevice) =>
                {
                    return modemDevice.IMEI;
                }).FirstOrDefault();

                if (!string.IsNullOrEmpty(modemImeiBinding))
                    dev.ModemImei_Binding = modemImeiBinding;
            }
        }

        /// <summary>
        /// The group load starts only when the modem worker has ended, so the three loads run one
        /// after another rather than in parallel.
        /// </summary>
        private void h_bwGetModems_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                MessageBox.Show(this, e.Error.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            BackgroundWorker bwGetDevGroups = new BackgroundWorker();
            bwGetDevGroups.DoWork += new DoWorkEventHandler(h_bwGetDevGroups_DoWork);
            bwGetDevGroups.RunWorkerCompleted += new RunWorkerCompletedEventHandler(h_bwGetDevGroups_RunWorkerCompleted);
            bwGetDevGroups.RunWorkerAsync();
        }

        private void h_bwGetDevGroups_DoWork(object sender, DoWorkEventArgs e)
        {
            var address = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
            var binding = new BasicHttpBinding();
            binding.MessageEncoding = WSMessageEncoding.Mtom;
            binding.UseDefaultWebProxy = true;
            binding.TextEncoding = Encoding.UTF8;
            binding.MaxBufferSize = 655360;
            binding.MaxReceivedMessageSize = 655360;
            var proxy = new DeviceGroupServiceClient(binding, address);

            var list = proxy.GetAllDeviceGroups(StaticFields.UserID).ToList();
            proxy.Close();
            // Appends an entry with ID -1, named from the "Ungroup" resource, so a device whose
            // Device_Group_ID is -1 has a matching item in the group combo.
            var unGroup = new Device_Group();
            unGroup.Name = (string)this.Dispatcher.Invoke(new Func<string>(() => this.FindResource("Ungroup").ToString()));
            unGroup.ID = -1;
            list.Add(unGroup);
            DeviceGroups = list;
        }

        private void h_bwGetDevGroups_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                MessageBox.Show(this, e.Error.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // APNs load directly in this completion handler, not in a further worker.
            initAPNs();
        }

        /// <summary>
        /// Replaces APNs with a new collection holding only the service's entries with a non-empty
        /// APNValue, the field the combos display. btnSetAPN_Click runs this again after an APN is
        /// added.
        /// </summary>
        private void initAPNs()
        {
            var address = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
            var binding = new BasicHttpBinding();
            binding.MessageEncoding = WSMessageEncoding.Mtom;
            binding.UseDefaultWebProxy = true;
            binding.TextEncoding = Encoding.UTF8;
            binding.MaxBufferSize = 655360;
            binding.MaxReceivedMessageSize = 655360;
            var proxy = new APNServiceClient(binding, address);
            var apns = proxy.GetAPNs().ToArray<AccessPointName>();
            proxy.Close();
            var lApns = new List<AccessPointName>();
            lApns.AddRange(apns);
            lApns = lApns.Where((apn) => { return !string.IsNullOrEmpty(apn.APNValue); }).ToList<AccessPointName>();
            APNs = new ObservableCollection<AccessPointName>(lApns);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes the dialog with false and sends nothing to the service. Edits already bound
            // into the Device objects stay on them.
            DialogResult = false;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {

            // Checks every device before stopping, so each invalid row gets its own
            // OperationResult message. If both checks fail for one device, the mobile-number
            // message overwrites the password one. A missing mobile number counts only when
            // HasModem is true.
            var error = false;
            foreach (var device in _devices)
            {
                if (string.IsNullOrEmpty(device.Password))
                {
                    device.OperationResult = "Invalid password.";
                    error = true;
                }
                if (string.IsNullOrEmpty(device.Mobile_No) && device.HasModem)
                {
                    device.OperationResult = "Invalid mobile number.";
                    error = true;
                }
            }

            // Any error returns before the service call, so the dialog stays open and nothing is
            // saved.
            if (error)
            {
                MessageBox.Show(this, "Please check errors on the form", "Form Errors", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var address = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
            var binding = new BasicHttpBinding();
            binding.MessageEncoding = WSMessageEncoding.Mtom;
            binding.UseDefaultWebProxy = true;
            binding.TextEncoding = Encoding.UTF8;
            binding.MaxBufferSize = 655360;
            binding.MaxReceivedMessageSize = 655360;
            var proxy = new DeviceServiceClient(binding, address);
            // All devices are saved in one UpdateDevices call and its returned list is not used.
            // Setting DialogResult then closes the dialog with true.
            proxy.UpdateDevices(_devices.ToArray<Device>(), null).ToList<Device>();
            proxy.Close();
            DialogResult = true;
        }

        private void btnSetModem_Click(object sender, RoutedEventArgs e)
        {
            // The button sits in a row template, so its DataContext is that row's Device.
            var device = (Device)(sender as FrameworkElement).DataContext;
            var modemWindow = new ModemList();
            modemWindow.SelectedIMEI = device.ModemImei_Binding;
            var result = modemWindow.ShowDialog();
            // ShowDialog returns a nullable bool. The IMEI is replaced only on true, so cancelling
            // keeps the current modem.
            if (result != null && result.Value)
            {
                device.ModemImei_Binding = modemWindow.SelectedIMEI;
            }
        }

        private void btnSetAPN_Click(object sender, RoutedEventArgs e)
        {
            var device = (Device)(sender as FrameworkElement).DataContext;
            DeviceGPRSSettings winGPRSSettings = new Win.Client.DeviceGPRSSettings();
            winGPRSSettings.Owner = this;
            // Opens the settings window in Add mode. On a true result, the new entry's SelectedID
            // becomes this device's APN, and the list reloads so the combos can include that
            // entry.
            winGPRSSettings.Mode = ERecordMaintenaceMode.Add;
            bool apnAdded = (bool)winGPRSSettings.ShowDialog();
            if (apnAdded)
            {
                device.APN = winGPRSSettings.SelectedID;
                initAPNs();
            }
        }

        private void h_txtPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordBox source = (sender as PasswordBox);
            Device device = (Device)source.DataContext;

            string password = source.Password;
            // The PasswordBox has no binding, so this handler is the only way a password reaches
            // the Device. An empty value is ignored and the previous Password stays; one containing
            // a hyphen clears it, and OK then rejects a device whose Password is empty.
            if (string.IsNullOrEmpty(password))
                return;

            device.Password = password.Contains("-") ? string.Empty : password;
        }
    }
}

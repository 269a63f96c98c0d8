/*
 * Lets a user set up analog fuel-level calibration for one device: the minimum and maximum fuel
 * range, the fuel unit, the minimum and maximum voltage, and a table of voltage-to-percentage
 * points. When the window loads, it fetches the stored setup from the core service for
 * DeviceToUpdate's ID and binds the points to the grid. On OK, it validates the points, sends
 * device commands for the values that changed, and then saves the setup through the service. The
 * same points list is shared by the grid, the validation, the range-string builder and the command
 * sender, and the builder adds rows to it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Pelvotra.M1.Configuration;
using Pelvotra.M1.Core;
using Pelvotra.M1.Win.Client.MiveRio;
using NLog;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// One calibration point in the grid, pairing a sensor voltage with the fuel percentage it
    /// stands for.
    /// </summary>
    public class DeviceAnalogFuelSetupDialogAnalogRange
    {
        public double Percentage
        {
            get;
            set;
        }

        public double Volt
        {
            get;
            set;
        }

        /// <summary>
        /// The pair comes from the parsed range string, where Key is the voltage and Value is the
        /// percentage.
        /// </summary>
        public DeviceAnalogFuelSetupDialogAnalogRange(KeyValuePair<double, double> kv)
        { 
            Volt = kv.Key;
            Percentage = kv.Value;
        }

        /// <summary>
        /// The arguments run percentage first and voltage second, which is the reverse of the
        /// KeyValuePair layout above.
        /// </summary>
        public DeviceAnalogFuelSetupDialogAnalogRange(double percentage, double volt)
        {
            Volt = volt;
            Percentage = percentage;
        }

        public DeviceAnalogFuelSetupDialogAnalogRange()
        { 
            Volt = 0.00f;
            Percentage = 0.00f;
        }
    }

    /// <summary>
    /// Interaction logic for DeviceAnalogFuelSetupDialog.xaml
    /// </summary>
    public partial class DeviceAnalogFuelSetupDialog : Window
    {
        #region Class variables

        /// <summary>
        /// Must be set through DeviceToUpdate before the window loads, because its ID is used for
        /// both fetching the setup and sending commands.
        /// </summary>
        private Device _device;
        /// <summary>
        /// Stays null when the service has no stored setup, and sendCommands and the OK handler
        /// read that null as a brand-new setup.
        /// </summary>
        private DeviceAnalogFuelSetup _deviceAnalogFuelSetup;
        /// <summary>
        /// Bound to the grid as its ItemsSource, so rows added or removed here show up in the table
        /// directly.
        /// </summary>
        private ObservableCollectionExt<DeviceAnalogFuelSetupDialogAnalogRange> _analogRangeList;

        // Logging
        private NLog.Logger objMainLogging = TMClientSettings.Logger;
        #endregion

        #region Events

        /// <summary>
        /// Raised with null event args, and only after the service update has succeeded.
        /// </summary>
        public event RoutedEventHandler OnSettingsUpdated;

        #endregion

        #region Proprties

        public Device DeviceToUpdate
        {
            get { return _device; }
            set { _device = value; }
        }

        #endregion

        #region Constructors

        public DeviceAnalogFuelSetupDialog()
        {
            InitializeComponent();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// A new client is built on every call, and the caller has to close it or abort it. The
        /// 655360-byte limits (640 KB) cap both the buffered and the received message size, and a
        /// larger reply fails the call.
        /// </summary>
        private MiveRio.DeviceAnalogFuelSetupClient getDeviceAnalogFuelSetupClient()
        {
            EndpointAddress CoreAddress;

            CoreAddress = new EndpointAddress(StaticFields.ServiceCoreHostAddress);

            BasicHttpBinding httpCoreBinding = new BasicHttpBinding();
            httpCoreBinding.MessageEncoding = System.ServiceModel.WSMessageEncoding.Mtom;
            httpCoreBinding.UseDefaultWebProxy = true;
            httpCoreBinding.TextEncoding = System.Text.Encoding.UTF8;
            httpCoreBinding.MaxBufferSize = 655360;
            httpCoreBinding.MaxReceivedMessageSize = 655360;

            return new MiveRio.DeviceAnalogFuelSetupClient(httpCoreBinding, CoreAddress);
        }

        #endregion

        // +++++ CONTROL EVENTS +++++

        private void h_DeviceAnalogFuelSetupDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // A service failure aborts the client and rethrows, so the window gets no fallback
            // data.
            MiveRio.DeviceAnalogFuelSetupClient client = getDeviceAnalogFuelSetupClient();
            try
            {
                _deviceAnalogFuelSetup = client.GetDeviceAnalogFuelSetup(this._device.ID);
                client.Close();
            }
            catch
            {
                client.Abort();
                throw;
            }
    
            if (_deviceAnalogFuelSetup != null)
            {
                txtMinRange.Text = _deviceAnalogFuelSetup.MinFuelRange;
                txtMaxRange.Text = _deviceAnalogFuelSetup.MaxFuelRange;
                txtFuelUnit.Text = _deviceAnalogFuelSetup.FuelUnit;
                txtMinVoltage.Text = _deviceAnalogFuelSetup.MinVoltage;
                txtMaxVoltage.Text = _deviceAnalogFuelSetup.MaxVoltage;

                // Analog ranges
                if (!String.IsNullOrEmpty(_deviceAnalogFuelSetup.AnalogRange))
                {
                    // The pairs are sorted by Value, which is the percentage, so the grid lists
                    // the points from lowest to highest fuel level.
                    List<KeyValuePair<double, double>> analogRanges = SummaryAnalogFuelDisplay.GetAnalogListFromAnalogRange(_deviceAnalogFuelSetup.AnalogRange);
                    analogRanges = ((IEnumerable)analogRanges)
                            .Cast<KeyValuePair<double, double>>()
                            .OrderBy((kv) => { return kv.Value; })
                            .ToList();

                    _analogRangeList = new ObservableCollectionExt<DeviceAnalogFuelSetupDialogAnalogRange>();

                    foreach (KeyValuePair<double, double> kv in analogRanges)
                    { 
                        _analogRangeList.Add(new DeviceAnalogFuelSetupDialogAnalogRange(kv));
                    }

                }
            }

            // Create defaults if empty
            if (_analogRangeList == null) 
            {
                // With no stored setup or an empty range string, the user starts from an empty
                // table.
                _analogRangeList = new ObservableCollectionExt<DeviceAnalogFuelSetupDialogAnalogRange>();
            }

            dtAnalogRange.ItemsSource = _analogRangeList;
        }

        /// <summary>
        /// Validates the points, pushes commands to the device, and then saves to the service, in
        /// that order. Any exception on the way, including a FormatException from Double.Parse on a
        /// bad entry, is logged and shown as one generic message, and the window stays open.
        /// </summary>
        private void h_btnOk_Clicked(object sender, RoutedEventArgs e)
        {
            MiveRio.DeviceAnalogFuelSetupClient client = null;
            try
            {
                client = getDeviceAnalogFuelSetupClient();

                // Returning here still runs the finally block, which aborts the client because it
                // was never closed.
                if (!isAnalogRangeValid())
                {
                    return;
                }
 
                // Runs before the new setup object is created, because sendCommands uses a null
                // _deviceAnalogFuelSetup to decide that every value must be sent.
                sendCommands();

                // Only a new record gets the creation and modification times and the device ID; an
                // existing one keeps them.
                if (_deviceAnalogFuelSetup == null)
                {
                    _deviceAnalogFuelSetup = new DeviceAnalogFuelSetup();
                    _deviceAnalogFuelSetup.DateTimeCreated = DateTime.Now;
                    _deviceAnalogFuelSetup.DateTimeModified = DateTime.Now;
                    _deviceAnalogFuelSetup.Device_ID = _device.ID;
                }

                _deviceAnalogFuelSetup.MinFuelRange = txtMinRange.Text;
                _deviceAnalogFuelSetup.MaxFuelRange = txtMaxRange.Text;
                _deviceAnalogFuelSetup.FuelUnit = txtFuelUnit.Text;
                _deviceAnalogFuelSetup.MinVoltage = txtMinVoltage.Text;
                _deviceAnalogFuelSetup.MaxVoltage = txtMaxVoltage.Text;
 
                // By now sendCommands has already called buildNewAnalogRange, so the 0% and 100%
                // rows are in the list and no second copy is added.
                _deviceAnalogFuelSetup.AnalogRange = buildNewAnalogRange();

                client.UpdateDeviceAnalogFuelSetup(_deviceAnalogFuelSetup);
                client.Close();

                if (OnSettingsUpdated != null)
                {
                    OnSettingsUpdated(this, null);
                }

                this.Close();
            }
            catch (Exception ex)
            { 
                objMainLogging.Error("An error occurred while saving the fuel calibration data: " + ex.Message);
                MessageBox.Show("An error occurred while saving the fuel calibration data. Please check for invalid entries.");
            }
            finally
            {
                // Whenever the Close call was not reached, whether by the validation return or an
                // exception, the client is aborted.
                if (client != null && client.State != CommunicationState.Closed)
                {
                    client.Abort();
                }
            }
        }

        /// <summary>
        /// Adds a 0% row at the minimum voltage and a 100% row at the maximum voltage when those
        /// rows are missing, and it changes the shared list to do so. It then serialises every row
        /// in list order, with the added rows at the end. For example, rows (50%, 1.5 V) and (0%,
        /// 0.5 V) give "1.500 V (50%)|0.500 V (0%)".
        /// </summary>
        private string buildNewAnalogRange()
        {
            // A row counts only if its percentage is exactly 0. If the voltage box is empty, no
            // row is added.
            if ((from r in (from x in _analogRangeList.Cast<DeviceAnalogFuelSetupDialogAnalogRange>()
                            where x.Percentage == 0
                            select x).ToList()
             select r).Count() == 0)
            {
                if (!String.IsNullOrEmpty(txtMinVoltage.Text))
                {
                    _analogRangeList.Add(new DeviceAnalogFuelSetupDialogAnalogRange(0, Double.Parse(txtMinVoltage.Text)));
                }
            }

            if ((from r in (from x in _analogRangeList.Cast<DeviceAnalogFuelSetupDialogAnalogRange>()
                            where x.Percentage == 100
                            select x).ToList()
                 select r).Count() == 0)
            {
                if (!String.IsNullOrEmpty(txtMaxVoltage.Text))
                {
                    _analogRangeList.Add(new DeviceAnalogFuelSetupDialogAnalogRange(100, Double.Parse(txtMaxVoltage.Text)));
                }
            }

            List<string> strAnalog = new List<string>();

            foreach (DeviceAnalogFuelSetupDialogAnalogRange r in _analogRangeList)
            {
                // No culture is passed here, so the decimal separator follows the current culture,
                // unlike the device commands.
                string s = String.Format("{0:#0.000} V ({1}%)", r.Volt, r.Percentage);
                strAnalog.Add(s);
            }

            if (strAnalog.Count > 0)
            {
                return String.Join("|", strAnalog);
            }
            else
            {
                // A null result leaves AnalogRange null on save and suppresses the range commands
                // in sendCommands.
                return null;
            }
        }

        // Validate by making sure analog ranges are not duplicated and percentage matches voltage       
        private bool isAnalogRangeValid()
        {

            // Each row is counted against the whole list, so with rows 0, 50, 50 the check fails
            // on the first 50.
            foreach (DeviceAnalogFuelSetupDialogAnalogRange f in _analogRangeList)
            {
                if ((from v in (from x in _analogRangeList.Cast<DeviceAnalogFuelSetupDialogAnalogRange>()
                                where x.Percentage == f.Percentage
                                select x).ToList()
                     select v).Count() > 1)
                {
                    MessageBox.Show("Percentage value " + f.Percentage + " is duplicated.");
                    return false;
                }
            }

            // Takes the row at exactly 0%, if there is one. A new row from btnAddRow_Click is 0 V
            // at 0%, so it has to match the minimum voltage too.
            DeviceAnalogFuelSetupDialogAnalogRange r1 = (from x in (from x in _analogRangeList.Cast<DeviceAnalogFuelSetupDialogAnalogRange>()
                                                                   where x.Percentage == 0
                                                                   select x).ToList()
                                                        select x).FirstOrDefault();

            if (r1 != null && !String.IsNullOrEmpty(txtMinVoltage.Text))
            {
                // The comparison is exact double equality after parsing, so 1.5 and 1.50 match,
                // but a rounded value does not.
                if (r1.Volt != Double.Parse(txtMinVoltage.Text))
                {
                    MessageBox.Show("Fuel percentage 0% does not match the min voltage");
                    return false;
                }
            }

            DeviceAnalogFuelSetupDialogAnalogRange r2 = (from x in (from x in _analogRangeList.Cast<DeviceAnalogFuelSetupDialogAnalogRange>()
                                                                   where x.Percentage == 100
                                                                   select x).ToList()
                                                        select x).FirstOrDefault();

            if (r2 != null && !String.IsNullOrEmpty(txtMaxVoltage.Text))
            {
                if (r2.Volt != Double.Parse(txtMaxVoltage.Text))
                {
                    MessageBox.Show("Fuel percentage 100% does not match the max voltage");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// For each setting it builds a device command when the box has text and either nothing is
        /// stored or the parsed value differs from the stored one. With no stored setup, every
        /// non-empty value is sent. An empty box never produces a command, so it cannot clear a
        /// value on the device.
        /// </summary>
        private void sendCommands()
        {
            ArrayList aCommands = new ArrayList();

            bool isNew = false;

            bool minRangeCommand = false;
            bool maxRangeCommand = false;
            bool minVoltCommand = false;
            bool maxVoltCommand = false;
            bool unitCommand = false;
            bool analogRangeCommand = false;

            bool txtMinRangeHas = false;
            bool txtMaxRangeHas = false;
            bool txtMinVoltHas = false;
            bool txtMaxVoltHas = false;
            bool txtAnalogRange = false;
            bool txtUnitHas = false;

            string newRange = null;

            // This has to be read before the OK handler creates the setup object, because that
            // later step makes it non-null.
            isNew = _deviceAnalogFuelSetup == null;

            // Build up analog range string
            if (_analogRangeList != null)
            {
                newRange = buildNewAnalogRange();
            }

            // Min Range
            txtMinRangeHas = !String.IsNullOrEmpty(txtMinRange.Text);
            // The stored value is parsed only when both the box and the stored field have text.
            // Entering 2.50 over a stored 2.5 sends nothing.
            bool hasMinRange = !isNew && !String.IsNullOrEmpty(_deviceAnalogFuelSetup.MinFuelRange);

            // Commands are needed in these two cases
            if ((txtMinRangeHas && !hasMinRange) 
                || (txtMinRangeHas && hasMinRange) && (Double.Parse(txtMinRange.Text) != Double.Parse(_deviceAnalogFuelSetup.MinFuelRange)))
            {
                minRangeCommand = true;
            }

            // Max Range
            txtMaxRangeHas = !String.IsNullOrEmpty(txtMaxRange.Text);
            bool hasMaxRange = !isNew && !String.IsNullOrEmpty(_deviceAnalogFuelSetup.MaxFuelRange);

            // Commands are needed in these two cases
            if ((txtMaxRangeHas && !hasMaxRange)
                || (txtMaxRangeHas && !(Double.Parse(txtMaxRange.Text) == Double.Parse(_deviceAnalogFuelSetup.MaxFuelRange))))
            {
                maxRangeCommand = true;
            }

            // Min Voltage
            txtMinVoltHas = !String.IsNullOrEmpty(txtMinVoltage.Text);
            bool hasMinVoltage = !isNew && !String.IsNullOrEmpty(_deviceAnalogFuelSetup.MinVoltage);

            // Commands are needed in these two cases
            if ((txtMinVoltHas && !hasMinVoltage)
                || (txtMinVoltHas && !(Double.Parse(txtMinVoltage.Text) == Double.Parse(_deviceAnalogFuelSetup.MinVoltage))))
            {
                minVoltCommand = true;
            }

            // Max Voltage
            txtMaxVoltHas = !String.IsNullOrEmpty(txtMaxVoltage.Text);
            bool hasMaxVoltage = !isNew && !String.IsNullOrEmpty(_deviceAnalogFuelSetup.MaxVoltage);

            // Commands are needed in these two cases
            if ((txtMaxVoltHas && !hasMaxVoltage)
                || (txtMaxVoltHas && !(Double.Parse(txtMaxVoltage.Text) == Double.Parse(_deviceAnalogFuelSetup.MaxVoltage))))
            {
                maxVoltCommand = true;
            }

            // txtUnit is needed in these two cases
            txtUnitHas = !String.IsNullOrEmpty(txtFuelUnit.Text);
            bool hasUnit = !isNew && !String.IsNullOrEmpty(_deviceAnalogFuelSetup.FuelUnit);

            if ((txtUnitHas && !hasUnit)
                || (txtUnitHas && txtFuelUnit.Text != _deviceAnalogFuelSetup.FuelUnit))
            {
                unitCommand = true;
            }

            // Analog Range
            txtAnalogRange = !String.IsNullOrEmpty(newRange);

            // The stored string is compared text for text with the rebuilt one, so a different row
            // order or culture formatting counts as a change.
            if (txtAnalogRange && (isNew || _deviceAnalogFuelSetup.AnalogRange != newRange))
            {
                 analogRangeCommand = true;
            }


            // New Analog Setup, send all.
            if (isNew || minRangeCommand)
            { 
                if (txtMinRangeHas) 
                {
                    double minRange = Double.Parse(txtMinRange.Text);
                    // Invariant culture keeps a '.' as the decimal separator in the command, so
                    // 2.5 is sent as "analog,minrange,2.5" whatever the input culture was.
                    aCommands.Add(String.Format(CultureInfo.InvariantCulture, "analog,minrange,{0}", minRange));
                }
            }

            if (isNew || maxRangeCommand)
            { 
                if (txtMaxRangeHas) 
                {
                    double maxRange = Double.Parse(txtMaxRange.Text);
                    aCommands.Add(String.Format(CultureInfo.InvariantCulture, "analog,maxrange,{0}", maxRange));
                }
            }

            if (isNew || minVoltCommand)
            { 
                if (txtMinVoltHas)
                {
                    double minVoltage = Double.Parse(txtMinVoltage.Text);
                    aCommands.Add(String.Format(CultureInfo.InvariantCulture, "analog,minvoltage,{0}", minVoltage));
                }
            }

            if (isNew || maxVoltCommand)
            { 
                if (txtMaxVoltHas)
                {
                    double maxVoltage = Double.Parse(txtMaxVoltage.Text);
                    aCommands.Add(String.Format(CultureInfo.InvariantCulture, "analog,maxvoltage,{0}", maxVoltage));
                }
            }

            if (isNew || unitCommand)
            { 
                if (txtUnitHas)
                {
                    // The unit text is sent as typed, and an existing unit is resent only when the
                    // text differs exactly, case included.
                    aCommands.Add(String.Format("analog,unit,{0}", txtFuelUnit.Text));
                }
            }

            if (isNew || analogRangeCommand)
            { 
                if (txtAnalogRange)
                {
                    // The whole table is replaced: the device's points are cleared, and then one
                    // add per row is sent in list order, with percentage before voltage, as in
                    // "analog,add,50,1.5".
                    aCommands.Add("analog,del,all");

                    foreach (DeviceAnalogFuelSetupDialogAnalogRange r in _analogRangeList)
                    {
                        aCommands.Add(String.Format(CultureInfo.InvariantCulture, "analog,add,{0},{1}", r.Percentage, r.Volt));
                    }
                }
            }

            // The combined commands are sent only when CombineCommands returns a non-null array.
            string[] strCommands = Utilities.CombineCommands(aCommands);

            if (strCommands != null)
            {
                Utilities.SendCommand(this._device, strCommands);
            }         
        }

        private void h_btnCancel_Clicked(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnAddRow_Click(object sender, RoutedEventArgs e)
        {
            // The new row is 0 V at 0%, and the user edits it in the grid.
            _analogRangeList.Add(new DeviceAnalogFuelSetupDialogAnalogRange());
        }

        private void btnDeleteRow_Click(object sender, RoutedEventArgs e)
        {
            // After a delete, the selection moves to the same index, or to the new last row if the
            // old index is past the end. For example, deleting index 2 of 3 rows selects index 1.
            // Nothing is selected once the list is empty.
            int selectedIndex = dtAnalogRange.SelectedIndex;

            if (selectedIndex >= 0)
            {
                _analogRangeList.RemoveAt(selectedIndex);
                if (selectedIndex >= _analogRangeList.Count)
                {
                    selectedIndex = _analogRangeList.Count - 1;
                }

                if (_analogRangeList.Count > 0 && selectedIndex >= 0)
                {
                    dtAnalogRange.SelectedIndex = selectedIndex;
                }
            }
        }

    }
}

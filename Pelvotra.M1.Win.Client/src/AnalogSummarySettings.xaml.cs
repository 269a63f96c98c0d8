/*
 * A WPF dialog for editing reading-filter settings: three change thresholds, a report count and
 * several filter switches. The constructor copies the current values from StaticFields into
 * private fields, and the Loaded handler writes them into the form. The percentage checkbox
 * switches the form between the fraction-based percent thresholds and the absolute fuel-unit
 * thresholds. OK parses the form back into the fields, pushes them to StaticFields, persists them
 * to the executable's appSettings, raises OnSettingsUpdated and closes. Restore Defaults resets
 * the fields from the constants and redraws the form without saving anything.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

using System.Configuration;
using System.IO;
using System.Reflection;
using Pelvotra.M1.Configuration;
using NLog;
namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Interaction logic for AnalogSummarySettings.xaml
    /// </summary>
    public partial class AnalogSummarySettings: Window
    {

        /// <summary>
        /// Default values, used both as field initialisers and by Restore Defaults. Percent
        /// thresholds are stored as fractions, so 0.10 is shown in the form as 10.
        /// </summary>
        public const double PERCENTMAXVERIFIEDCHANGE = 0.10;
        public const double PERCENTREFUELCHANGE = 0.30;
        public const double PERCENTINVALIDCHANGE = 0.10;
        public const double MAXVERIFIEDCHANGEINFUEL = 10;
        public const double REFUELCHANGEINFUEL = 20;
        public const double INVALIDFUELCHANGED = 10;
        public const int REPORTCOUNTSTOVERIFY = 5;
        public const bool SHOULDFILTERUSINGPERCENTAGE = true;
        public const bool SHOULDFILTERINVALIDCHANGE = true;
        public const bool SHOULDFILTERUNVERIFIEDMAXCHANGE = true;
        public const bool SHOULDFILTERREADINGSBASEDONVERFIEDREADINGS = true;

        /// <summary>
        /// Raised with this dialog as sender and null event args, only after OK parses
        /// successfully, even if writing the config file then failed.
        /// </summary>
        public event RoutedEventHandler OnSettingsUpdated;

        /// <summary>
        /// Working copy of the settings. Both the percent set and the fuel-unit set are kept, so
        /// switching the unit checkbox swaps which set is displayed without losing the other.
        /// </summary>
        double _percentMaxVerifiedChange = PERCENTMAXVERIFIEDCHANGE;
        double _percentRefuelChange = PERCENTREFUELCHANGE;
        double _percentInvalidChange = PERCENTINVALIDCHANGE;
        double _maxVerifiedChangeInFuel = MAXVERIFIEDCHANGEINFUEL;
        double _refuelChangeInFuel = REFUELCHANGEINFUEL;
        double _invalidFuelChanged = INVALIDFUELCHANGED;
        int _reportCountsToVerify = REPORTCOUNTSTOVERIFY;

        bool _shouldFilterUsingPercentage = SHOULDFILTERUSINGPERCENTAGE;
        bool _shouldFilterInvalidChange = SHOULDFILTERINVALIDCHANGE;
        bool _shouldFilterUnverifiedMaxChange = SHOULDFILTERUNVERIFIEDMAXCHANGE;
        bool _shouldFilterReadingsBasedOnVerfiedReadings = SHOULDFILTERREADINGSBASEDONVERFIEDREADINGS;

        private Logger objMainLogging;

        public AnalogSummarySettings()
        {
            InitializeComponent();
            // The logger must be assigned before loadConfig, because loadConfig's catch block uses
            // it.
            objMainLogging = TMClientSettings.Logger;
            // If reading StaticFields throws part way through, fields already read keep their
            // configured values and the rest keep the constant defaults.
            loadConfig();
        }

        private void h_AnalogSummarySettings_Loaded(object sender, RoutedEventArgs e)
        {
            // The form is filled here rather than in the constructor, once the window's controls
            // are loaded.
            resolveFormContent();
        }

        /// <summary>
        /// Writes one threshold set into the three shared text boxes and sets their unit labels.
        /// Percent fractions are multiplied by 100 for display, for example 0.30 becomes "30". Any
        /// unsaved text typed into these boxes is overwritten. Setting chkUsePercentage may raise
        /// its Checked or Unchecked handler, which calls back here. WPF raises those events only
        /// when the value actually changes, so the nested call finds the box already matching and
        /// stops.
        /// </summary>
        private void resolveFormContent()
        {
            bool shouldFilterUsingPercentage = _shouldFilterUsingPercentage;
            chkUsePercentage.IsChecked = shouldFilterUsingPercentage;

            if (shouldFilterUsingPercentage == false)
            {
                string fuelUnit = "Fuel Unit";
                txtMaxVerifiedChange.Text = _maxVerifiedChangeInFuel.ToString();
                txtInvalidChange.Text = _invalidFuelChanged.ToString();
                txtRefuelChange.Text = _refuelChangeInFuel.ToString();

                txtJumpFuelUnit.Text = fuelUnit;
                txtInvalidFuelIncreaseFuelUnit.Text = fuelUnit;
                txtRefuelFuelUnit.Text = fuelUnit;
            }
            else
            {
                string percentUnit = "%";
                txtMaxVerifiedChange.Text = (_percentMaxVerifiedChange * 100).ToString();
                txtInvalidChange.Text = (_percentInvalidChange * 100).ToString();
                txtRefuelChange.Text = (_percentRefuelChange * 100).ToString();

                txtJumpFuelUnit.Text = percentUnit;
                txtInvalidFuelIncreaseFuelUnit.Text = percentUnit;
                txtRefuelFuelUnit.Text = percentUnit;
            }
            // The report count and both filter checkboxes do not depend on the unit mode.
            txtReportCountsToVerify.Text = _reportCountsToVerify.ToString();
            chkFilterJumps.IsChecked = _shouldFilterUnverifiedMaxChange;
            chkFilterFuelIncrease.IsChecked = _shouldFilterInvalidChange;
        }

        private void loadConfig()
        {
            try
            {
                _percentMaxVerifiedChange = StaticFields.PercentMaxVerifiedChange;
                _percentRefuelChange = StaticFields.PercentRefuelChange;
                _percentInvalidChange = StaticFields.PercentInvalidChange;
                _maxVerifiedChangeInFuel = StaticFields.MaxVerifiedChangeInFuel;
                _refuelChangeInFuel = StaticFields.RefuelChangeInFuel;
                _invalidFuelChanged = StaticFields.InvalidFuelChanged;
                _reportCountsToVerify = StaticFields.ReportCountsToVerify;
                _shouldFilterUsingPercentage = StaticFields.ShouldFilterUsingPercentage;
                _shouldFilterInvalidChange = StaticFields.ShouldFilterInvalidChange;
                _shouldFilterUnverifiedMaxChange = StaticFields.ShouldFilterUnverifiedMaxChange;
                _shouldFilterReadingsBasedOnVerfiedReadings = StaticFields.ShouldFilterReadingsBasedOnVerfiedReadings;
            }
            catch (Exception ex)
            {
                // Only the message is logged. The dialog still opens with whatever values were
                // read.
                objMainLogging.Error("An error occurred at AnalogSummarySettings.loadConfig. " + ex.Message);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Runs in two phases. Parsing failures keep the dialog open. Save failures are reported,
        /// but the event is still raised and the dialog still closes.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool shouldFilterUsingPercentage = chkUsePercentage.IsChecked.Value;
                _shouldFilterUsingPercentage = shouldFilterUsingPercentage;
                StaticFields.ShouldFilterUsingPercentage = shouldFilterUsingPercentage;

                if (shouldFilterUsingPercentage == false)
                {
                    // Only the set matching the current mode is parsed from the text boxes. The
                    // other set keeps its earlier values and is still written out below.
                    // double.Parse uses the current culture, and empty or non-numeric text throws
                    // into the catch below.
                    _maxVerifiedChangeInFuel = double.Parse(txtMaxVerifiedChange.Text);
                    _invalidFuelChanged = double.Parse(txtInvalidChange.Text);
                    _refuelChangeInFuel = double.Parse(txtRefuelChange.Text);
                }
                else
                {
                    // Percent input is converted back to a fraction, for example "15" becomes
                    // 0.15.
                    _percentMaxVerifiedChange = double.Parse(txtMaxVerifiedChange.Text) / 100;
                    _percentInvalidChange = double.Parse(txtInvalidChange.Text) / 100;
                    _percentRefuelChange = double.Parse(txtRefuelChange.Text) / 100;
                }

                _shouldFilterUnverifiedMaxChange = chkFilterJumps.IsChecked.Value;
                _shouldFilterInvalidChange = chkFilterFuelIncrease.IsChecked.Value;
                // int.Parse rejects values such as "5.5", which lands in the catch.
                _reportCountsToVerify = int.Parse(txtReportCountsToVerify.Text);

                // All six thresholds are pushed to StaticFields regardless of mode, so the
                // inactive set is written back unchanged.
                StaticFields.MaxVerifiedChangeInFuel = _maxVerifiedChangeInFuel;
                StaticFields.InvalidFuelChanged = _invalidFuelChanged;
                StaticFields.RefuelChangeInFuel = _refuelChangeInFuel;
                StaticFields.PercentMaxVerifiedChange = _percentMaxVerifiedChange;
                StaticFields.PercentInvalidChange = _percentInvalidChange;
                StaticFields.PercentRefuelChange = _percentRefuelChange;
                StaticFields.ShouldFilterUnverifiedMaxChange = _shouldFilterUnverifiedMaxChange;
                StaticFields.ShouldFilterInvalidChange = _shouldFilterInvalidChange;
                StaticFields.ReportCountsToVerify = _reportCountsToVerify;
            }
            catch (Exception ex)
            {

                objMainLogging.Error("An error occurred at AnalogSummarySettings.btnOK_Click. " + ex.Message);
                MessageBox.Show("Cannot save settings. Please check supplied info is valid.",
                    "Warning",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);

                // Leaves the dialog open and skips both saving and the OnSettingsUpdated event.
                return;
            }


            // StaticFields has already been updated at this point, so the new values apply for the
            // running session even if this file write fails.
            try
            {
                saveConfigSettings();
            }
            catch (Exception ex)
            {

                objMainLogging.Error("An error occurred at AnalogSummarySettings.btnOK_Click. " + ex.Message);
                MessageBox.Show("Failed to open config file.",
                    "Warning",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
            }
            

            if (OnSettingsUpdated != null)
            {
                OnSettingsUpdated(this, null);
            }
            this.Close();
        }

        private void saveConfigSettings()
        {
            string executablePath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string executable = System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location);
            // Opens the configuration file for the executing assembly's file name, so the settings
            // can be edited and saved back.
            System.Configuration.Configuration config = ConfigurationManager.OpenExeConfiguration(executable);

            // Removing each key before adding it gives it a single new value. Calling Add on an
            // existing key would combine its value with the old one.
            config.AppSettings.Settings.Remove("percentMaxVerifiedChange");
            // Doubles are written with the current culture's ToString, and percent values are
            // written as fractions, for example 0.1.
            config.AppSettings.Settings.Add("percentMaxVerifiedChange", _percentMaxVerifiedChange.ToString());

            config.AppSettings.Settings.Remove("percentRefuelChange");
            config.AppSettings.Settings.Add("percentRefuelChange", _percentRefuelChange.ToString());

            config.AppSettings.Settings.Remove("percentInvalidChange");
            config.AppSettings.Settings.Add("percentInvalidChange", _percentInvalidChange.ToString());

            config.AppSettings.Settings.Remove("maxVerifiedChangeInFuel");
            config.AppSettings.Settings.Add("maxVerifiedChangeInFuel", _maxVerifiedChangeInFuel.ToString());

            config.AppSettings.Settings.Remove("refuelChangeInFuel");
            config.AppSettings.Settings.Add("refuelChangeInFuel", _refuelChangeInFuel.ToString());

            config.AppSettings.Settings.Remove("invalidFuelChanged");
            config.AppSettings.Settings.Add("invalidFuelChanged", _invalidFuelChanged.ToString());

            config.AppSettings.Settings.Remove("reportCountsToVerify");
            config.AppSettings.Settings.Add("reportCountsToVerify", _reportCountsToVerify.ToString());

            config.AppSettings.Settings.Remove("shouldFilterUsingPercentage");
            // Booleans are stored as "1" or "0" rather than True or False.
            config.AppSettings.Settings.Add("shouldFilterUsingPercentage", _shouldFilterUsingPercentage ? "1" : "0");

            config.AppSettings.Settings.Remove("shouldFilterInvalidChange");
            config.AppSettings.Settings.Add("shouldFilterInvalidChange", _shouldFilterInvalidChange ? "1" : "0");

            config.AppSettings.Settings.Remove("shouldFilterUnverfiedMaxChange");
            config.AppSettings.Settings.Add("shouldFilterUnverfiedMaxChange", _shouldFilterUnverifiedMaxChange ? "1" : "0");
            
            // Writes the changes to disk. Any exception here propagates to btnOK_Click, which
            // shows the config-file warning.
            config.Save();
        }

        private void h_chkUsePercentage_Checked(object sender, RoutedEventArgs e)
        {
            // The field is updated before redrawing so that resolveFormContent picks the percent
            // branch.
            _shouldFilterUsingPercentage = true;
            resolveFormContent();
        }

        private void h_chkUsePercentage_Unchecked(object sender, RoutedEventArgs e)
        {
            // The field is updated before redrawing so that resolveFormContent picks the fuel-unit
            // branch.
            _shouldFilterUsingPercentage = false;
            resolveFormContent();
        }

        /// <summary>
        /// Resets only this dialog's fields and redraws the form. StaticFields and the config file
        /// stay unchanged until OK is clicked.
        /// </summary>
        private void btnRestoreDefaults_Click(object sender, RoutedEventArgs e)
        {
            _percentMaxVerifiedChange = PERCENTMAXVERIFIEDCHANGE;
            _percentRefuelChange = PERCENTREFUELCHANGE;
            _percentInvalidChange = PERCENTINVALIDCHANGE;
            _maxVerifiedChangeInFuel = MAXVERIFIEDCHANGEINFUEL;
            _refuelChangeInFuel = REFUELCHANGEINFUEL;
            _invalidFuelChanged = INVALIDFUELCHANGED;
            _reportCountsToVerify = REPORTCOUNTSTOVERIFY;
            _shouldFilterUsingPercentage = SHOULDFILTERUSINGPERCENTAGE;
            _shouldFilterInvalidChange = SHOULDFILTERINVALIDCHANGE;
            _shouldFilterUnverifiedMaxChange = SHOULDFILTERUNVERIFIEDMAXCHANGE;
            _shouldFilterReadingsBasedOnVerfiedReadings = SHOULDFILTERREADINGSBASEDONVERFIEDREADINGS;

            resolveFormContent();
        }

    }
}

/*
 * Runs a WPF dialog for a tracking device's reporting settings: it shows the stored values, turns
 * the user's edits into device text commands and, once those are queued or sent, saves the new
 * settings through a web service. The caller sets DeviceToUpdate before the window loads. On
 * Loaded the four interval combos are filled, and then ShowCurrentDeviceSettings copies the
 * device's stored values into the controls. On OK, CreateCommands compares each control with those
 * same stored values and emits commands only for what changed, grouped into '>'-joined batches.
 * The batches go either over a GPRS socket or, through the device's assigned modem, into an SMS
 * outbox, as bGPRS selects; UpdateDevice writes the controls back into the device and saves it
 * only when the send did not set bSendFailed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ServiceModel;
using Pelvotra.M1.Win.Client.MiveRio;
using System.Collections;
using Pelvotra.M1.Communication;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Pelvotra.M1.Core;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Interaction logic for DeviceSettingsv2.xaml
    /// </summary>
    public partial class DeviceSettingsv2 : Window, IDeviceSettings
    {
        /// <summary>
        /// The device being edited. Until UpdateDevice runs it holds the "before" values that
        /// CreateCommands compares the controls against. UpdateDevice then overwrites its fields in
        /// place, so whoever passed it in through DeviceToUpdate sees the new values on the same
        /// object.
        /// </summary>
        private Device devMain;
        /// <summary>
        /// Chooses the send path in h_btnOk_Click: true sends over the GPRS socket, false queues
        /// SMS through the assigned modem. It starts false and changes only in h_chkGPRS_Checked.
        /// </summary>
        private bool bGPRS = false;
        /// <summary>
        /// Cleared by h_btnOk_Click before each send and set by SendCommand (no modem assigned) or
        /// SendToGPRS (socket error). When it is set, OK returns before UpdateDevice, so the stored
        /// settings stay as they were and the dialog stays open.
        /// </summary>
        private bool bSendFailed = false;

        public DeviceSettingsv2()
        {
            InitializeComponent();
        }
        #region Public Members
        /// <summary>
        /// Must be assigned before the window loads. Loaded and ShowCurrentDeviceSettings skip
        /// their device work when it is null, but CreateCommands and UpdateDevice read devMain
        /// without a check.
        /// </summary>
        public Device DeviceToUpdate
        {
            get { return devMain; }
            set { devMain = value; }
        }
        #endregion
        #region Local Events

        /// <summary>
        /// The order matters here: the combos get their items before ShowCurrentDeviceSettings,
        /// because that method selects entries by key and needs the ItemsSource and
        /// SelectedValuePath already in place.
        /// </summary>
        private void h_DeviceSettings_Loaded(object sender, RoutedEventArgs e)
        {
            //if title is loading from local values, this is the correct place to changet it
            if (this.devMain != null)
            {
                // The "DeviceSettings" resource text is followed by ": " and the device name. The
                // title keeps its XAML value when no device was supplied.
                this.Title = this.FindResource("DeviceSettings").ToString() + ": " + this.devMain.Name;
            }
            // siteoforigin pack URIs resolve against the application's launch location, so these
            // icons are loose files under images/report_icons there rather than resources compiled
            // into the assembly.
            imgTripStart.Source = new BitmapImage(new Uri(@"pack://siteoforigin:,,,/" + @"images/report_icons/Trip_Start.png"));
            imgTripEnd.Source = new BitmapImage(new Uri(@"pack://siteoforigin:,,,/" + @"images/report_icons/Trip.png"));
            imgPeriodicFind.Source = new BitmapImage(new Uri(@"pack://siteoforigin:,,,/" + @"images/report_icons/periodic_find.png"));
            imgIdleTime.Source = new BitmapImage(new Uri(@"pack://siteoforigin:,,,/" + @"images/report_icons/idle.png"));
            imgIgnition.Source = new BitmapImage(new Uri(@"pack://siteoforigin:,,,/" + @"images/report_icons/Ignition_On.png"));
            imgPower.Source = new BitmapImage(new Uri(@"pack://siteoforigin:,,,/" + @"images/report_icons/LowPower.png"));
            imgSpeed.Source = new BitmapImage(new Uri(@"pack://siteoforigin:,,,/" + @"images/report_icons/Speeding.png"));
            imgSensor.Source = new BitmapImage(new Uri(@"pack://siteoforigin:,,,/" + @"images/report_icons/sensor.png"));
            imgZone.Source = new BitmapImage(new Uri(@"pack://siteoforigin:,,,/" + @"images/report_icons/zone.png"));

            // Each Fill method also preselects a default (30, 60, 15, 15).
            // ShowCurrentDeviceSettings overrides these where the device has a stored value.
            FillPeriodicTimeCombo();
            FillM2MReportingCombo();
            FillIdleTimeCombo();
            FillSpeedTimeCombo();
            ShowCurrentDeviceSettings();

            // When GPRS is disabled globally, the checkbox is forced unchecked and hidden, so OK
            // always takes the SMS path.
            if (!StaticFields.GPRSEnabled)
            {
                chkSendGPRS.IsChecked = false;
                chkSendGPRS.Visibility = Visibility.Hidden;
            }
            else
                chkSendGPRS.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Keys are minutes and double as the values stored in PF_TimeValue. For example, 60 is one
        /// hour, 1440 is one day and 10080 is seven days of 1440 minutes. Key 0 means off and key
        /// -1 means "use txtPeriodicTimeCustom". No preset uses either sentinel, so CreateCommands
        /// and UpdateDevice can switch on the key alone.
        /// </summary>
        private void FillPeriodicTimeCombo()
        {
            List<KeyValuePair<int, string>> lTimes = new List<KeyValuePair<int, string>>();
            string sMinute = this.FindResource("Minute").ToString();
            string sMinutes = this.FindResource("Minutes").ToString();
            string sHour = this.FindResource("Hour").ToString();
            string sHours = this.FindResource("Hours").ToString();
            string sDay = this.FindResource("Day").ToString();
            string sWeek = this.FindResource("Week").ToString();
            string sOff = this.FindResource("Off").ToString();
            string sCustom = this.FindResource("CustomMinute").ToString();

            // 0 and -1 are sentinels, not intervals: 0 turns the report off and -1 hands the value
            // over to the custom text box.
            lTimes.Add(new KeyValuePair<int, string>(0, sOff));
            lTimes.Add(new KeyValuePair<int, string>(-1, sCustom));
            lTimes.Add(new KeyValuePair<int, string>(1, "1 " + sMinute));
            lTimes.Add(new KeyValuePair<int, string>(5, "5 " + sMinutes));
            lTimes.Add(new KeyValuePair<int, string>(15, "15 " + sMinutes));
            lTimes.Add(new KeyValuePair<int, string>(30, "30 " + sMinutes));
            lTimes.Add(new KeyValuePair<int, string>(45, "45 " + sMinutes));
            lTimes.Add(new KeyValuePair<int, string>(60, "1 " + sHour));
            lTimes.Add(new KeyValuePair<int, string>(120, "2 " + sHours));
            lTimes.Add(new KeyValuePair<int, string>(240, "4 " + sHours));
            lTimes.Add(new KeyValuePair<int, string>(480, "8 " + sHours));
            lTimes.Add(new KeyValuePair<int, string>(720, "12 " + sHours));
            lTimes.Add(new KeyValuePair<int, string>(1440,sDay));
            lTimes.Add(new KeyValuePair<int, string>(10080,sWeek));

            // DisplayMemberPath shows the label, while SelectedValuePath makes SelectedValue the
            // int key. Assigning SelectedValue therefore selects the item whose key matches, and
            // reading it back needs an (int) cast.
            cboPeriodicFindTime.ItemsSource = lTimes;
            cboPeriodicFindTime.DisplayMemberPath = "Value";
            cboPeriodicFindTime.SelectedValuePath = "Key";
            // The default is 30 minutes, used when the device has no stored value.
            cboPeriodicFindTime.SelectedValue = 30;
        }

        /// <summary>
        /// Same layout as the periodic combo, but the labels count seconds: 60 is shown as one
        /// minute and 3600 as one hour. The Off and minute/hour words come from resources, while
        /// "Second(s)" and "Custom Value" are fixed English text. The default is 60.
        /// </summary>
        private void FillM2MReportingCombo()
        {
            List<KeyValuePair<int, string>> lTimes = new List<KeyValuePair<int, string>>();
            string sMinute = this.FindResource("Minute").ToString();
            string sMinutes = this.FindResource("Minutes").ToString();
            string sHour = this.FindResource("Hour").ToString();
            string sHours = this.FindResource("Hours").ToString();
            string sOff = this.FindResource("Off").ToString();

            lTimes.Add(new KeyValuePair<int, string>(0, sOff));
            lTimes.Add(new KeyValuePair<int, string>(-1, "Custom Value"));
            lTimes.Add(new KeyValuePair<int, string>(1, "1 Second"));
            lTimes.Add(new KeyValuePair<int, string>(5, "5 Seconds"));
            lTimes.Add(new KeyValuePair<int, string>(15, "15 Seconds"));
            lTimes.Add(new KeyValuePair<int, string>(30, "30 Seconds"));
            lTimes.Add(new KeyValuePair<int, string>(45, "45 Seconds"));
            lTimes.Add(new KeyValuePair<int, string>(60, "1 " + sMinute));
            lTimes.Add(new KeyValuePair<int, string>(120, "2 " + sMinutes));
            lTimes.Add(new KeyValuePair<int, string>(240, "4 " + sMinutes));
            lTimes.Add(new KeyValuePair<int, string>(480, "8 " + sMinutes));
            lTimes.Add(new KeyValuePair<int, string>(720, "12 " + sMinutes));
            lTimes.Add(new KeyValuePair<int, string>(3600, "1 " + sHour));

            cboM2MReporting.ItemsSource = lTimes;
            cboM2MReporting.DisplayMemberPath = "Value";
            cboM2MReporting.SelectedValuePath = "Key";
            cboM2MReporting.SelectedValue = 60;
        }

        /// <summary>
        /// Idle alert intervals in minutes, with the same 0 (off) and -1 (custom) sentinels. The
        /// default is 15.
        /// </summary>
        private void FillIdleTimeCombo()
        {
            List<KeyValuePair<int, string>> lTimes = new List<KeyValuePair<int, string>>();
            string sMinute = this.FindResource("Minute").ToString();
            string sMinutes = this.FindResource("Minutes").ToString();
            string sOff = this.FindResource("Off").ToString();
            string sCustom = this.FindResource("CustomMinute").ToString();

            lTimes.Add(new KeyValuePair<int, string>(0, sOff));
            lTimes.Add(new KeyValuePair<int, string>(-1, sCustom));
            lTimes.Add(new KeyValuePair<int, string>(1, "1 " + sMinute));
            lTimes.Add(new KeyValuePair<int, string>(5, "5 " + sMinutes));
            lTimes.Add(new KeyValuePair<int, string>(10, "10 " + sMinutes));
            lTimes.Add(new KeyValuePair<int, string>(15, "15 " + sMinutes));
            lTimes.Add(new KeyValuePair<int, string>(30, "30 " + sMinutes));

            this.cboIdleTime.ItemsSource = lTimes;
            this.cboIdleTime.DisplayMemberPath = "Value";
            this.cboIdleTime.SelectedValuePath = "Key";
            this.cboIdleTime.SelectedValue = 15;
        }

        /// <summary>
        /// Speed alert intervals use the same minute keys and sentinels as the idle combo. The
        /// default is 15.
        /// </summary>
        private void FillSpeedTimeCombo()
        {
            List<KeyValuePair<int, string>> lTime = new List<KeyValuePair<int, string>>();
            string sMinute = this.FindResource("Minute").ToString();
            string sMinutes = this.FindResource("Minutes").ToString();
            string sOff = this.FindResource("Off").ToString();
            string sCustom = this.FindResource("CustomMinute").ToString();

            lTime.Add(new KeyValuePair<int, string>(0, sOff));
            lTime.Add(new KeyValuePair<int, string>(-1, sCustom));
            lTime.Add(new KeyValuePair<int, string>(1, "1 " + sMinute));
            lTime.Add(new KeyValuePair<int, string>(5, "5 " + sMinutes));
            lTime.Add(new KeyValuePair<int, string>(10, "10 " + sMinutes));
            lTime.Add(new KeyValuePair<int, string>(15, "15 " + sMinutes));
            lTime.Add(new KeyValuePair<int, string>(30, "30 " + sMinutes));

            cboSpeedTime.ItemsSource = lTime;
            cboSpeedTime.DisplayMemberPath = "Value";
            cboSpeedTime.SelectedValuePath = "Key";
            cboSpeedTime.SelectedValue = 15;
        }
        #region Events Helpers
        /// <summary>
        /// The custom box is enabled only while the combo sits on the -1 entry. The unchecked cast
        /// expects the combo to already have a selection, which the Fill methods provide before any
        /// device value is applied.
        /// </summary>
        private void h_switchPeriodicFind_Checked(object sender, RoutedEventArgs e)
        {
            cboPeriodicFindTime.IsEnabled = true; 
            if ((int) cboPeriodicFindTime.SelectedValue == -1)
                txtPeriodicTimeCustom.IsEnabled = true;
            else
                txtPeriodicTimeCustom.IsEnabled = false;

            txtPeriodicFindDistance.IsEnabled = true;
            sldPeriodicFindDistance.IsEnabled = true;
        }

        /// <summary>
        /// Disabling keeps the typed text, so checking the switch again brings back the previous
        /// custom value and distance.
        /// </summary>
        private void h_switchPeriodicFind_Unchecked(object sender, RoutedEventArgs e)
        {
            cboPeriodicFindTime.IsEnabled = false;
            txtPeriodicTimeCustom.IsEnabled = false;
            txtPeriodicFindDistance.IsEnabled = false;
            sldPeriodicFindDistance.IsEnabled = false;
        }

        /// <summary>
        /// Mirrors the periodic find handler for M2M reporting: it enables the combo and distance
        /// controls, and enables the custom box only for the -1 entry.
        /// </summary>
        private void h_switchM2MReporting_Checked(object sender, RoutedEventArgs e)
        {
            cboM2MReporting.IsEnabled = true;
            if ((int)cboM2MReporting.SelectedValue == -1)
                txtM2MReportingCustom.IsEnabled = true;
            else
                txtM2MReportingCustom.IsEnabled = false;

            txtM2MReportingDistance.IsEnabled = true;
            sldM2MReportingDistance.IsEnabled = true;
        }

        /// <summary>
        /// Disables every M2M input. Their text stays in place for UpdateDevice, which saves it
        /// even while the switch is off.
        /// </summary>
        private void h_switchM2MReporting_Unchecked(object sender, RoutedEventArgs e)
        {
            cboM2MReporting.IsEnabled = false;
            txtM2MReportingCustom.IsEnabled = false;
            txtM2MReportingDistance.IsEnabled = false;
            sldM2MReportingDistance.IsEnabled = false;
        }

        /// <summary>
        /// Unlike the periodic and M2M handlers, this one tests SelectedValue for null before the
        /// cast, so an idle combo with no selection leaves the custom box disabled.
        /// </summary>
        private void h_switchIdleReport_Checked(object sender, RoutedEventArgs e)
        {
            cboIdleTime.IsEnabled = true;
            if (this.cboIdleTime.SelectedValue != null && (int) cboIdleTime.SelectedValue == -1)
                txtPeriodicIdleTimeCustom.IsEnabled = true;
            else
                txtPeriodicIdleTimeCustom.IsEnabled = false;
        }

        private void h_switchIdleReport_Unchecked(object sender, RoutedEventArgs e)
        {
            cboIdleTime.IsEnabled = false;
            txtPeriodicIdleTimeCustom.IsEnabled = false;
        }

        /// <summary>
        /// The zone distance text box, slider and place name are enabled together with the switch.
        /// </summary>
        private void h_switchZone_Checked(object sender, RoutedEventArgs e)
        {
            txtZoneDistance.IsEnabled = true;
            txtPlaceName.IsEnabled = true;
            sldZoneDistance.IsEnabled = true;
        }

        private void h_switchZone_Unchekced(object sender, RoutedEventArgs e)
        {
            txtZoneDistance.IsEnabled = false;
            txtPlaceName.IsEnabled = false;
            sldZoneDistance.IsEnabled = false;
        }

        /// <summary>
        /// Only the speed limit inputs and the interval combo are toggled here.
        /// txtPeriodicSpeedCustom is enabled or disabled by the combo's SelectionChanged handler.
        /// </summary>
        private void h_switchSpeed_Checked(object sender, RoutedEventArgs e)
        {
            txtMaxSpeed.IsEnabled = true;
            sldMaxSpeed.IsEnabled = true;
            cboSpeedTime.IsEnabled = true;
        }

        private void h_switchSpeed_Unchecked(object sender, RoutedEventArgs e)
        {
            txtMaxSpeed.IsEnabled = false;
            sldMaxSpeed.IsEnabled = false;
            cboSpeedTime.IsEnabled = false;
        }

        /// <summary>
        /// Enables both sensor checkboxes. h_btnOk_Click later demands that at least one of them is
        /// ticked while this switch is on.
        /// </summary>
        private void h_switchSensor_Checked(object sender, RoutedEventArgs e)
        {
            chkSensorOn.IsEnabled = true;
            chkSensorOff.IsEnabled = true;
        }

        /// <summary>
        /// Clearing both checkboxes means UpdateDevice stores false for both sensor flags. When the
        /// device had either flag on, CreateCommands then emits "Sensor,off".
        /// </summary>
        private void h_switchSensor_Unchecked(object sender, RoutedEventArgs e)
        {
            chkSensorOn.IsEnabled = false;
            chkSensorOff.IsEnabled = false;
            chkSensorOn.IsChecked = false;
            chkSensorOff.IsChecked = false;
        }

        /// <summary>
        /// The null guard avoids an invalid cast when the combo has no selection. Choosing Custom
        /// prefills "3". ShowCurrentDeviceSettings relies on this order: it sets SelectedValue to
        /// -1 first and writes the stored value into the text box afterwards, so the stored value
        /// replaces the "3".
        /// </summary>
        private void h_cboPeriodicFindTime_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cboPeriodicFindTime.SelectedValue == null) return;
            if ((int)cboPeriodicFindTime.SelectedValue == -1)
            {
                this.txtPeriodicTimeCustom.IsEnabled = true;
                txtPeriodicTimeCustom.Text = "3";
            }
            else
                this.txtPeriodicTimeCustom.IsEnabled = false;
        }

        /// <summary>
        /// Same rule for the idle combo: -1 enables txtPeriodicIdleTimeCustom and prefills "3",
        /// while any other key disables it.
        /// </summary>
        private void h_cboPeriodicIdleAlert_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cboIdleTime.SelectedValue == null) return;
            if ((int)this.cboIdleTime.SelectedValue == -1)
            {
                txtPeriodicIdleTimeCustom.IsEnabled = true;
                txtPeriodicIdleTimeCustom.Text = "3";
            }
            else
                this.txtPeriodicIdleTimeCustom.IsEnabled = false;
        }

        /// <summary>
        /// Same rule for the M2M combo: Custom enables txtM2MReportingCustom with "3", and any
        /// other key disables it.
        /// </summary>
        private void h_cboM2MReporting_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cboM2MReporting.SelectedValue == null) return;
            if ((int)this.cboM2MReporting.SelectedValue == -1)
            {
                this.txtM2MReportingCustom.IsEnabled = true;
                this.txtM2MReportingCustom.Text = "3";
            }
            else
                this.txtM2MReportingCustom.IsEnabled = false;
        }

        /// <summary>
        /// Same rule for the speed combo: Custom enables txtPeriodicSpeedCustom with "3", and any
        /// other key disables it.
        /// </summary>
        private void h_cboPeriodicSpeedAlert_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.cboSpeedTime.SelectedValue == null)
                return;
            if ((int)cboSpeedTime.SelectedValue == -1)
            {
                this.txtPeriodicSpeedCustom.IsEnabled = true;
                this.txtPeriodicSpeedCustom.Text = "3";
            }
            else
                this.txtPeriodicSpeedCustom.IsEnabled = false;
        }

        /// <summary>
        /// Snaps the slider to one decimal place, so 12.347 becomes 12.3. Assigning Value raises
        /// ValueChanged again, but the rounded number rounds to itself, so the second pass leaves
        /// the value as it is.
        /// </summary>
        private void h_slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Slider sld = (Slider)sender;
            sld.Value = Math.Round(e.NewValue, 1);
        }

        #endregion
        /// <summary>
        /// Copies the stored device settings into the controls. Each nullable field is applied only
        /// when it has a value; otherwise the control keeps its XAML or Fill default. The interval
        /// fields go through a three-way mapping: 0 selects Off, a listed preset selects that
        /// entry, and anything else selects Custom and writes the number into the matching text
        /// box.
        /// </summary>
        private void ShowCurrentDeviceSettings()
        {
            if (this.devMain == null)
                return;

            //Trip Start
            if (devMain.IsTripStart != null)
                switchTripStart.IsChecked = devMain.IsTripStart.Value;

            //Trip End / Report
            if (devMain.IsTripReport != null)
                switchTripEnd.IsChecked = devMain.IsTripReport.Value;

            //Periodic Find
            if (devMain.IsPeriodicFind != null)
                switchPeriodicFind.IsChecked = devMain.IsPeriodicFind.Value;

            // For example, a PF_TimeValue of 240 selects "4 Hours", 0 selects Off, and 90 (not a
            // preset) falls to the default branch.
            if (devMain.PF_TimeValue != null)
            {
                switch (devMain.PF_TimeValue.Value)
                {
                    case 0:
                        cboPeriodicFindTime.SelectedValue = 0;
                        txtPeriodicTimeCustom.IsEnabled = false;
                        break;

                    case 1:
                    case 5:
                    case 15:
                    case 30:
                    case 45:
                    case 60:
                    case 120:
                    case 240:
                    case 480:
                    case 720:
                    case 1440:
                    case 10080:
                        cboPeriodicFindTime.SelectedValue = devMain.PF_TimeValue.Value;
                        break;

                    // SelectedValue is set to -1 before the text is written. The SelectionChanged
                    // handler fires first and puts "3" in the box, and the next line then replaces
                    // it, so a stored 90 ends up as Custom with "90".
                    default:
                        cboPeriodicFindTime.SelectedValue = -1;
                        txtPeriodicTimeCustom.Text = devMain.PF_TimeValue.Value +"";
                        break;
                }
            }
            else
            {
                // A device with no stored periodic time shows Off and leaves the custom box
                // disabled.
                cboPeriodicFindTime.SelectedValue = 0;
                txtPeriodicTimeCustom.IsEnabled = false;
            }
            // The distance is shown as plain number text, for example 0.5 becomes "0.5".
            // CreateCommands later compares this text with the stored value as strings.
            if (devMain.PF_Distance != null)
                txtPeriodicFindDistance.Text = devMain.PF_Distance + "";

            //M2M Reporting
            if (devMain.IsPeriodicM2M != null)
                switchM2MReporting.IsChecked = devMain.IsPeriodicM2M.Value;

            // Same mapping for M2M seconds, with 3600 among the presets. There is no else branch,
            // so a device without M2M_TimeValue keeps the 60-second default from
            // FillM2MReportingCombo.
            if (devMain.M2M_TimeValue != null)
            {
                switch (devMain.M2M_TimeValue.Value)
                {
                    case 0:
                        cboM2MReporting.SelectedValue = 0;
                        txtM2MReportingCustom.IsEnabled = false;
                        break;

                    case 1:
                    case 5:
                    case 15:
                    case 30:
                    case 45:
                    case 60:
                    case 120:
                    case 240:
                    case 480:
                    case 720:
                    case 3600:
                        cboM2MReporting.SelectedValue = devMain.M2M_TimeValue.Value;
                        break;

                    default:
                        cboM2MReporting.SelectedValue = -1;
                        txtM2MReportingCustom.Text = devMain.M2M_TimeValue.Value + "";
                        break;
                }
            }

            if (devMain.M2M_Distance != null)
                txtM2MReportingDistance.Text = devMain.M2M_Distance + "";


            //Idle
            if (devMain.IsIdleStart != null)
                switchIdleReport.IsChecked = devMain.IsIdleStart.Value;
            // Idle start and idle end are separate switches, but both share the single idle
            // interval combo below.
            if (this.devMain.IsIdleEnd != null)
                this.switchIdleReportEnd.IsChecked = this.devMain.IsIdleEnd.Value;

            // Idle mapping: 0 gives Off, the presets 1/5/10/15/30 select their entry, and any
            // other minute count goes to the custom box. A null value shows Off.
            if (devMain.Idle_TimeValue != null)
            {
                switch (devMain.Idle_TimeValue.Value)
                {
                    case 0:
                        cboIdleTime.SelectedValue = 0;
                        txtPeriodicIdleTimeCustom.IsEnabled = false;
                        break;

                    case 1:
                    case 5:
                    case 10:
                    case 15:
                    case 30:
                        cboIdleTime.SelectedValue = devMain.Idle_TimeValue.Value;
                        break;

                    default:
                        cboIdleTime.SelectedValue = -1;
                        txtPeriodicIdleTimeCustom.Text = devMain.Idle_TimeValue.Value + "";
                        break;
                }
            }
            else
            {
                cboIdleTime.SelectedValue = 0;
                txtPeriodicIdleTimeCustom.IsEnabled = false;
            }
            //Zone
            if (devMain.IsZone != null)
                this.switchZone.IsChecked = devMain.IsZone.Value;
            // The stored zone distance is shown as text; UpdateDevice later parses it back as an
            // int.
            if (devMain.Zone_DistanceValue != null)
                this.txtZoneDistance.Text = this.devMain.Zone_DistanceValue+"";

            // A null zone name leaves the place name box as it is.
            if (devMain.Zone_Name != null)
                this.txtPlaceName.Text = this.devMain.Zone_Name;

            // Sensor
            if (devMain.IsSensorOn != null)
                this.chkSensorOn.IsChecked = this.devMain.IsSensorOn.Value;
            else
                this.chkSensorOn.IsChecked = false;

            if (this.devMain.IsSensorOff != null)
                this.chkSensorOff.IsChecked = this.devMain.IsSensorOff.Value;

            // The sensor switch is not stored on the device. It is derived here: on when either
            // sensor checkbox is ticked.
            this.switchSensor.IsChecked = this.chkSensorOn.IsChecked.Value || 
                this.chkSensorOff.IsChecked.Value;

            // Ignition
            if (devMain.IsIgnition != null)
                this.switchIgnition.IsChecked = this.devMain.IsIgnition.Value;

            // Power
            if (devMain.IsPower != null)
                this.switchPower.IsChecked = this.devMain.IsPower.Value;

            // Speeding
            if (this.devMain.IsSpeed != null)
                this.switchSpeed.IsChecked = this.devMain.IsSpeed.Value;
            // The stored maximum speed is shown as text, and CreateCommands compares it with
            // txtMaxSpeed.Text as a string.
            if (this.devMain.Speed_MaxValue != null)
                this.txtMaxSpeed.Text = this.devMain.Speed_MaxValue+"";

            // Speed end has its own switch, independent of the speed alert settings.
            if (this.devMain.IsSpeedEnd != null)
                this.switchSpeedEnd.IsChecked = this.devMain.IsSpeedEnd.Value;
            // Speed interval mapping, the same as for idle: 0 gives Off, 1/5/10/15/30 are presets,
            // other values go to the custom box, and null shows Off.
            if (this.devMain.Speed_TimeValue != null)
            {
                switch (devMain.Speed_TimeValue.Value)
                {
                    case 0:
                        cboSpeedTime.SelectedValue = 0;
                        txtPeriodicSpeedCustom.IsEnabled = false;
                        break;

                    case 1:
                    case 5:
                    case 10:
                    case 15:
                    case 30:
                        cboSpeedTime.SelectedValue = devMain.Speed_TimeValue.Value;
                        break;

                    default:
                        cboSpeedTime.SelectedValue = -1;
                        txtPeriodicSpeedCustom.Text = devMain.Speed_TimeValue.Value + "";
                        break;
                }
            }
            else
            {
                cboSpeedTime.SelectedValue = 0;
                txtPeriodicSpeedCustom.IsEnabled = false;
            }

        }

        /// <summary>
        /// Create the commands depending of the users selections
        /// </summary>
        /// <returns></returns>
        private string[] CreateCommands()
        {
            try
            {
                // Works out which device commands are needed by comparing each control with the
                // stored value in devMain, then batches them. On/off features emit "on" only when
                // the switch is checked and the stored flag is false or null, emit "off" only when
                // the switch is unchecked and the stored flag is true, and emit nothing otherwise,
                // so unchanged features send nothing. Returns null when there is nothing to send.
                bool bSensor = false;
                // lCommands collects single commands for batching; sbSensorCommands builds the one
                // sensor batch, kept apart; alCommandString holds the finished batches that are
                // returned.
                ArrayList lCommands = new ArrayList();
                StringBuilder sb = new StringBuilder();
                StringBuilder sbSensorCommands = new StringBuilder();
                ArrayList alCommandString = new ArrayList();

                #region Comandos

                //Trip Star
                if ((this.switchTripStart.IsChecked && this.devMain.IsTripStart != null && !this.devMain.IsTripStart.Value) ||
                    (this.switchTripStart.IsChecked && this.devMain.IsTripStart == null))
                {
                    // "set,tripstart,1" is sent for a newly enabled trip start and
                    // "set,tripstart,0" for a newly disabled one.
                    lCommands.Add(string.Format("set,tripstart,{0}", "1"));
                }
                else
                {
                    if (!this.switchTripStart.IsChecked && this.devMain.IsTripStart != null && this.devMain.IsTripStart.Value)
                    {
                        lCommands.Add(string.Format("set,tripstart,{0}", "0"));
                    }
                }

                // Trip End
                if ((this.switchTripEnd.IsChecked && this.devMain.IsTripReport != null && !this.devMain.IsTripReport.Value) ||
                    (this.switchTripEnd.IsChecked && this.devMain.IsTripReport == null))
                {
                    // Trip reporting uses its own "trip,on" / "trip,off" syntax.
                    lCommands.Add(string.Format("trip,{0}", "on"));
                }
                else
                {
                    if (!this.switchTripEnd.IsChecked && this.devMain.IsTripReport != null && this.devMain.IsTripReport.Value)
                    {
                        lCommands.Add(string.Format("trip,{0}", "off"));
                    }
                }

                // Periodic find
                bool bPFchanged = false;
                // These strings hold the interval and distance exactly as they will appear in the
                // Find command. Both stay empty when the switch is off, and that emptiness is what
                // the change checks below compare against.
                string sPFTime = string.Empty;
                string sPFDistance = string.Empty;
                if (this.switchPeriodicFind.IsChecked)
                {
                    // -1 takes the raw custom text, 0 gives an empty interval, and a preset gives
                    // its key, so choosing "2 Hours" gives "120".
                    switch ((int)cboPeriodicFindTime.SelectedValue)
                    {
                        case -1:
                            sPFTime = this.txtPeriodicTimeCustom.Text.ToString();
                            break;
                        case 0:
                            sPFTime = "";
                            break;
                        case 1:
                        case 5:
                        case 15:
                        case 30:
                        case 45:
                        case 60:
                        case 120:
                        case 240:
                        case 480:
                        case 720:
                        case 1440:
                        case 10080:
                            sPFTime = this.cboPeriodicFindTime.SelectedValue.ToString();
                        break;
                    }
                    // A blank distance stays empty. A distance of "0" is also turned into empty.
                    // Any other distance is taken untrimmed.
                    if (this.txtPeriodicFindDistance.Text.Trim().Length > 0)
                    {
                        if ((this.txtPeriodicFindDistance.Text.Trim() != "0"))
                            sPFDistance = this.txtPeriodicFindDistance.Text;
                        else
                            sPFDistance = "";
                    }
                }
                // A Find command is needed when periodic find is newly on, or when it stays on and
                // the stored distance or time differs from the new strings. The comparison is
                // textual, so a stored 2 and a typed "2.0" count as different.
                if ((this.switchPeriodicFind.IsChecked && this.devMain.IsPeriodicFind != null && !this.devMain.IsPeriodicFind.Value) ||
                    (this.switchPeriodicFind.IsChecked && this.devMain.IsPeriodicFind == null))
                {
                    bPFchanged = true;
                }
                else
                    if (this.switchPeriodicFind.IsChecked && 
                        this.devMain.IsPeriodicFind != null && 
                        this.devMain.IsPeriodicFind.Value &&
                        ((this.devMain.PF_Distance != null && this.devMain.PF_Distance.ToString() != sPFDistance) ||
                        (this.devMain.PF_TimeValue != null && this.devMain.PF_TimeValue.ToString() != sPFTime)))
                    {
                        // Settings changed while the feature stays on. If there is any interval or
                        // distance, a new Find is sent; if both are empty, periodic find is
                        // switched off with "Find,off,".
                        if (sPFDistance.Length > 0 || sPFTime.Length > 0)
                            bPFchanged = true;
                        else
                        {
                            bPFchanged = false;
                            // The empty second argument leaves a trailing comma, giving
                            // "Find,off,".
                            lCommands.Add(string.Format("Find,{0},{1}", "off", ""));
                        }
                    }
                    else
                        if (!this.switchPeriodicFind.IsChecked && this.devMain.IsPeriodicFind != null && this.devMain.IsPeriodicFind.Value)
                        {
                            bPFchanged = false;
                            // Switching periodic find off clears bPFchanged, so only the off
                            // command is queued.
                            lCommands.Add(string.Format("Find,{0},{1}", "off", ""));
                        }

                // For example, an interval of 30 and a distance of 0.5 give "Find,30,0.5", and an
                // interval of 30 with distance 0 gives "Find,30,".
                if (bPFchanged)
                    lCommands.Add(string.Format("Find,{0},{1}", sPFTime, sPFDistance));

                // Periodic M2M Reporting
                bool bM2Mchanged = false;
                // Same approach for M2M: the interval in seconds and the distance as they will
                // appear in the msgformat command. Both stay empty while the switch is off.
                string sM2MTime = string.Empty;
                string sM2MDistance = string.Empty;
                if (this.switchM2MReporting.IsChecked)
                {
                    // -1 takes the custom text, 0 gives an empty interval, and a listed key gives
                    // its number, so "1 Minute" gives "60".
                    switch ((int)cboM2MReporting.SelectedValue)
                    {
                        case -1:
                            sM2MTime = this.txtM2MReportingCustom.Text.ToString();
                            break;
                        case 0:
                            sM2MTime = "";
                            break;
                        case 1:
                        case 5:
                        case 15:
                        case 30:
                        case 45:
                        case 60:
                        case 120:
                        case 240:
                        case 480:
                        case 720:
                        case 1440:
                        case 10080:
                        case 3600:
                            sM2MTime = this.cboM2MReporting.SelectedValue.ToString();
                            break;
                    }
                    if (this.txtM2MReportingDistance.Text.Trim().Length > 0)
                    {
                        if ((this.txtM2MReportingDistance.Text.Trim() != "0"))
                            sM2MDistance = this.txtM2MReportingDistance.Text;
                        else
                            sM2MDistance = "";
                    }
                }

                // An M2M command is needed when the feature is newly on, or when it stays on and
                // the stored distance or time text differs from the new strings.
                if ((this.switchM2MReporting.IsChecked && this.devMain.IsPeriodicM2M != null && !this.devMain.IsPeriodicM2M.Value) ||
                    (this.switchM2MReporting.IsChecked && this.devMain.IsPeriodicM2M == null))
                {
                    bM2Mchanged = true;
                }
                else
                    if (this.switchM2MReporting.IsChecked &&
                        this.devMain.IsPeriodicM2M != null &&
                        this.devMain.IsPeriodicM2M.Value &&
                        ((this.devMain.M2M_Distance != null && this.devMain.M2M_Distance.ToString() != sM2MDistance) ||
                        (this.devMain.M2M_TimeValue != null && this.devMain.M2M_TimeValue.ToString() != sM2MTime)))
                    {
                        if (sM2MDistance.Length > 0 || sM2MTime.Length > 0)
                            bM2Mchanged = true;
                        else
                        {
                            bM2Mchanged = false;
                            // The extra string.Empty argument has no placeholder, so the command
                            // is always the fixed "gprs,msgformat,0".
                            lCommands.Add(string.Format("gprs,msgformat,0", string.Empty));
                        }
                    }
                    else
                        if (!this.switchM2MReporting.IsChecked && this.devMain.IsPeriodicM2M != null && this.devMain.IsPeriodicM2M.Value)
                        {
                            bM2Mchanged = false;
                            // Turning M2M off sends the same "gprs,msgformat,0" as the
                            // empty-settings case above.
                            lCommands.Add(string.Format("gprs,msgformat,0", string.Empty));
                        }

                // For example, 60 seconds and a distance of 0.5 give "gprs,msgformat,1000,60,0.5".
                if (bM2Mchanged)
                    lCommands.Add(string.Format("gprs,msgformat,1000,{0},{1}", sM2MTime, sM2MDistance));

                // Idle real time
                bool bIdleStart = false;
                bool bIdleEnd = false;
                // Holds the idle interval in minutes, or stays empty when the idle switch is off
                // or Off is selected.
                string sIdleTime = string.Empty;
                if (this.switchIdleReport.IsChecked)
                {
                    // -1 takes the custom text, 0 gives empty, and a preset such as 10 gives "10".
                    switch ((int)cboIdleTime.SelectedValue)
                    {
                        case -1:
                            sIdleTime = this.txtPeriodicIdleTimeCustom.Text.ToString();
                            break;
                        case 0:
                            sIdleTime = "";
                            break;
                        case 1:
                        case 5:
                        case 10:
                        case 15:
                        case 30:
                            sIdleTime = this.cboIdleTime.SelectedValue.ToString();
                            break;
                    }
                }

                // Idle start is sent when the idle switch is newly on (stored false or null).
                if ((this.switchIdleReport.IsChecked && this.devMain.IsIdleStart != null && !this.devMain.IsIdleStart.Value) ||
                    (this.switchIdleReport.IsChecked && this.devMain.IsIdleStart == null))
                {
                    bIdleStart = true;
                }
                else
                    if (this.switchIdleReport.IsChecked && this.devMain.IsIdleStart != null &&
                           this.devMain.IsIdleStart != null && !this.devMain.IsIdleStart.Value ||
                        (this.devMain.Idle_TimeValue != null && this.devMain.Idle_TimeValue.ToString() != sIdleTime && 
                        !string.IsNullOrEmpty(sIdleTime)))
                    {
                        // Because && binds tighter than ||, this block is also reached when the
                        // stored idle time differs from a non-empty sIdleTime. sIdleTime is
                        // non-empty only while switchIdleReport is checked, so a changed interval
                        // with the switch on sends IdleStart again with the new alarm.
                        if (sIdleTime.Length > 0)
                            bIdleStart = true;
                        else
                        {
                            bIdleStart = false;
                            lCommands.Add(string.Format("IdleStart,{0}", "off"));
                            lCommands.Add(string.Format("idlealarm,off"));
                        }
                    }
                    else
                        if (!this.switchIdleReport.IsChecked && this.devMain.IsIdleStart != null && this.devMain.IsIdleStart.Value)
                        {
                            // Switching idle off disables both the idle start report and the idle
                            // alarm.
                            bIdleStart = false;
                            lCommands.Add(string.Format("IdleStart,{0}", "off"));
                            lCommands.Add(string.Format("idlealarm,off"));
                        }

                // For example, an idle time of 15 gives "IdleStart,on" followed by
                // "IdleAlarm,15,30". With Off selected, sIdleTime is empty, TryParse fails, and
                // "idlealarm,off" is sent after "IdleStart,on".
                if (bIdleStart)
                {
                    lCommands.Add(string.Format("IdleStart,{0}", "on"));
                    int alarmTime;
                    if (int.TryParse(sIdleTime, out alarmTime))
                    {
                        // The second IdleAlarm field is always the fixed 30.
                        int stateChangeTime = 30;
                        lCommands.Add(string.Format("IdleAlarm,{0},{1}", alarmTime, stateChangeTime));
                    }
                    else
                    {
                        lCommands.Add(string.Format("idlealarm,off"));
                    }
                }

                // IdleEnd
                if ((this.switchIdleReportEnd.IsChecked && this.devMain.IsIdleEnd != null && !this.devMain.IsIdleEnd.Value) ||
                    (this.switchIdleReportEnd.IsChecked && this.devMain.IsIdleEnd == null))
                {
                    // Idle end follows the plain on/off pattern and does not depend on the
                    // interval.
                    bIdleEnd = true;
                }
                else
                    if (!this.switchIdleReportEnd.IsChecked && this.devMain.IsIdleEnd != null && this.devMain.IsIdleEnd.Value)
                    {
                        bIdleEnd = false;
                        // The extra arguments have no placeholders, so the command is
                        // "IdleEnd,off".
                        lCommands.Add(string.Format("IdleEnd,{0}", "off", ""));
                    }

                if (bIdleEnd)
                    lCommands.Add(string.Format("IdleEnd,{0}", "on"));
                
                // Ignition
                if ((this.switchIgnition.IsChecked && this.devMain.IsIgnition != null && !this.devMain.IsIgnition.Value) ||
                    (this.switchIgnition.IsChecked && this.devMain.IsIgnition == null))
                {
                    // Ignition reports use "Ignition,on" / "Ignition,off" on a change only.
                    lCommands.Add(string.Format("Ignition,{0}", "on"));
                }
                else
                {
                    if (!this.switchIgnition.IsChecked && this.devMain.IsIgnition != null && this.devMain.IsIgnition.Value)
                    {
                        lCommands.Add(string.Format("Ignition,{0}", "off"));
                    }
                }

                // Power
                if ((this.switchPower.IsChecked && this.devMain.IsPower != null && !this.devMain.IsPower.Value) ||
                    (this.switchPower.IsChecked && this.devMain.IsPower == null))
                {
                    // Power reports use "Power,on" / "Power,off" on a change only.
                    lCommands.Add(string.Format("Power,{0}", "on"));
                }
                else
                {
                    if (!this.switchPower.IsChecked && this.devMain.IsPower != null && this.devMain.IsPower.Value)
                    {
                        lCommands.Add(string.Format("Power,{0}", "off"));
                    }
                }

                //Speeding

                //Generar el parámetro del tiempo de control
                string sSpeedTime = string.Empty;
                // Holds the speed alert interval in minutes; it stays empty when the switch is off
                // or Off is selected.
                if (this.switchSpeed.IsChecked)
                {
                    switch ((int)cboSpeedTime.SelectedValue)
                    {
                        case -1:
                            sSpeedTime = this.txtPeriodicSpeedCustom.Text.ToString();
                            break;
                        case 0:
                            sSpeedTime = "";
                            break;
                        case 1:
                        case 5:
                        case 10:
                        case 15:
                        case 30:
                            sSpeedTime = this.cboSpeedTime.SelectedValue.ToString();
                            break;
                    }
                }

                

                // Speed commands are sent when speeding is newly on, or whenever it is on and
                // either the maximum speed text or the interval text differs from the stored
                // value. Both commands are always sent together.
                if ((this.switchSpeed.IsChecked && this.devMain.IsSpeed != null && !this.devMain.IsSpeed.Value) ||
                    (this.switchSpeed.IsChecked && this.devMain.IsSpeed == null) ||
                    (this.switchSpeed.IsChecked && this.devMain.Speed_MaxValue != null && this.devMain.Speed_MaxValue.ToString() != this.txtMaxSpeed.Text) ||
                    (this.switchSpeed.IsChecked && this.devMain.Speed_TimeValue != null && this.devMain.Speed_TimeValue.ToString() != sSpeedTime))
                {
                    // The speed limit text goes in unparsed. For example, a limit of 80 with a
                    // 5-minute interval gives "Speed,80" and "SpeedAlarm,5". With Off or an
                    // unparsable custom interval, the second command is "SpeedAlarm,off".
                    lCommands.Add(string.Format("Speed,{0}", this.txtMaxSpeed.Text.ToString()));
                    int pitime;
                    if (int.TryParse(sSpeedTime, out pitime))
                    {
                        lCommands.Add(string.Format("SpeedAlarm,{0}", pitime));
                    }
                    else
                        lCommands.Add(string.Format("SpeedAlarm,{0}", "off"));
                }
                else
                    if (!this.switchSpeed.IsChecked && this.devMain.IsSpeed != null && this.devMain.IsSpeed.Value)
                    {
                        // Turning speeding off stops both the limit and the periodic alarm.
                        lCommands.Add(string.Format("Speed,{0}", "off")); 
                        lCommands.Add(string.Format("SpeedAlarm,{0}", "off"));
                    }

                // SpeedEnd
                if ((this.switchSpeedEnd.IsChecked && this.devMain.IsSpeedEnd != null && !this.devMain.IsSpeedEnd.Value) ||
                    (this.switchSpeedEnd.IsChecked && this.devMain.IsSpeedEnd == null))
                {
                    // Speed end is sent only as a change, like the other single switches.
                    lCommands.Add(string.Format("SpeedEnd,{0}", "on"));
                }
                else
                    if (!this.switchSpeedEnd.IsChecked && this.devMain.IsSpeedEnd != null && this.devMain.IsSpeedEnd.Value)
                    {
                        // The extra arguments are ignored, so this gives "SpeedEnd,off".
                        lCommands.Add(string.Format("SpeedEnd,{0}", "off",""));
                    }

                // A zone command is needed when zones are newly on, or when they stay on and the
                // stored distance text or place name differs from the text boxes.
                if ((this.switchZone.IsChecked && this.devMain.IsZone != null && !this.devMain.IsZone.Value) ||
                    (this.switchZone.IsChecked && this.devMain.IsZone == null) ||
                    (this.switchZone.IsChecked && this.devMain.IsZone != null && this.devMain.IsZone.Value &&
                    ((this.devMain.Zone_DistanceValue != null &&  this.devMain.Zone_DistanceValue.ToString() != this.txtZoneDistance.Text) ||
                    (this.devMain.Zone_Name != null && this.devMain.Zone_Name != this.txtPlaceName.Text))))
                {
                    // A distance equal to "0" is never empty, so this branch is taken only when
                    // the place name is empty and the distance is "0", and it sends the bare
                    // "Zone,on,".
                    if ((txtPlaceName.Text.Length == 0 || txtZoneDistance.Text.Length == 0) && txtZoneDistance.Text == "0")
                    {
                        lCommands.Add(string.Format("Zone,{0},{1}", "on", ""));
                    }
                    else
                        lCommands.Add(string.Format("Zone,{0},{1}", this.txtZoneDistance.Text, this.txtPlaceName.Text));
                    
                }
                else
                    if (!this.switchZone.IsChecked && this.devMain.IsZone != null && this.devMain.IsZone.Value)
                    {
                        // Turning zones off sends "Zone,off,".
                        lCommands.Add(string.Format("Zone,{0},{1}", "off", ""));
                    }

                //Sensor
                if ((this.switchSensor.IsChecked && ((this.devMain.IsSensorOn != null && !this.devMain.IsSensorOn.Value && this.chkSensorOn.IsChecked == true) ||
                    (this.devMain.IsSensorOff != null && !this.devMain.IsSensorOff.Value && this.chkSensorOff.IsChecked == true))) ||
                    (this.devMain.IsSensorOn == null && this.chkSensorOn.IsChecked == true) ||
                    (this.devMain.IsSensorOff == null && this.chkSensorOff.IsChecked == true))
                {
                    // Sensor commands are built as one '>'-joined unit that always sets both
                    // flags, for example "Sensor,on>SET,SensorOn,1>SET,SensorOff,0". The last two
                    // conditions do not test switchSensor: a null stored flag with its checkbox
                    // ticked is enough.
                    sbSensorCommands.Append(string.Format("Sensor,{0}", "on"));
                    if (this.chkSensorOn.IsChecked == true)
                    {
                        sbSensorCommands.Append(">");
                        sbSensorCommands.Append(string.Format("SET,SensorOn,{0}","1"));
                    }
                    else
                    {
                        sbSensorCommands.Append(">");
                        sbSensorCommands.Append(string.Format("SET,SensorOn,{0}","0"));
                    }
                    if (this.chkSensorOff.IsChecked == true)
                    {
                        sbSensorCommands.Append(">");
                        sbSensorCommands.Append(string.Format("SET,SensorOff,{0}", "1"));
                    }
                    else
                    {
                        sbSensorCommands.Append(">");
                        sbSensorCommands.Append(string.Format("SET,SensorOff,{0}", "0"));
                    }
                    bSensor = true;
                }
                else
                {
                    // The sensor is switched off when the switch is off and either stored flag was
                    // true.
                    if (!this.switchSensor.IsChecked &&
                        ((this.devMain.IsSensorOn != null && this.devMain.IsSensorOn.Value) ||
                        (this.devMain.IsSensorOff != null && this.devMain.IsSensorOff.Value)))
                    {
                        sbSensorCommands.Append(string.Format("Sensor,{0}", "off"));
                        bSensor = true;
                    }
                }

                // Commands are sent in batches of at most four, each followed by ">". For example,
                // six commands a..f give two entries, "a>b>c>d>" and "e>f>". With no commands the
                // loop does not run and no batch is added.
                int iMaxSubCmdLength = 4;
                int iSubCmdsLength = 0;
                for (int i = 0; i < lCommands.Count; i++)
                {
                    string sCmd = lCommands[i].ToString();

                    sb.Append(sCmd + ">");
                    iSubCmdsLength++;

                    // A batch is closed when it reaches four commands or the last command is
                    // reached, so the final batch may hold fewer.
                    if (iSubCmdsLength >= iMaxSubCmdLength || i == lCommands.Count - 1)
                    {
                        alCommandString.Add(sb.ToString());
                        sb.Clear();
                        iSubCmdsLength = 0;
                    }
                }
                // The sensor unit always becomes its own final entry, with no trailing ">", and
                // never shares a batch with other commands.
                if (bSensor)
                {
                    alCommandString.Add(sbSensorCommands.ToString());
                }

                #endregion

                // Null tells h_btnOk_Click that nothing changed, so it neither sends nor saves.
                if (alCommandString.Count > 0)
                    return (string[])alCommandString.ToArray(typeof(string));
                else
                    return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Validates the inputs, builds the commands, sends them, and only after a successful send
        /// saves the device and closes the dialog with DialogResult true. Every early return leaves
        /// the dialog open.
        /// </summary>
        private void h_btnOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A sensor switch with neither direction ticked is rejected before anything is
                // built or sent.
                if (this.switchSensor.IsChecked &&
                    this.chkSensorOn.IsChecked == false && this.chkSensorOff.IsChecked == false)
                {
                    MessageBox.Show(this.FindResource("OneSensorSettingsRequired").ToString(),
                        this.FindResource("Warning").ToString(), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // A custom periodic interval that is empty or "0" is rejected. The check runs
                // whenever Custom is selected, even with the periodic find switch off.
                if ((int)this.cboPeriodicFindTime.SelectedValue == -1)
                {
                    if (this.txtPeriodicTimeCustom.Text.Length == 0 || this.txtPeriodicTimeCustom.Text.Trim() == "0")
                    {
                        MessageBox.Show(this.FindResource("PeriodicFindTimeMinimumValue").ToString(),
                            this.FindResource("Warning").ToString(), MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                }
                // Same check for a custom M2M interval: it must be neither empty nor "0".
                if ((int) this.cboM2MReporting.SelectedValue == -1)
                {
                    if (this.txtM2MReportingCustom.Text.Length == 0 || this.txtM2MReportingCustom.Text.Trim() == "0")
                    {
                        MessageBox.Show(this.FindResource("PeriodicM2MTimeMinimumValue").ToString(),
                            this.FindResource("Warning").ToString(), MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                }

                // With no changes, the method returns without saving, so the dialog stays open and
                // DialogResult stays unset.
                string[] alCommands = this.CreateCommands();
                // There isnt any changes in device settings
                if (alCommands == null)
                    return;

                // The flag is cleared before each attempt so that a failure from an earlier click
                // does not block this one.
                this.bSendFailed = false;
                if (this.bGPRS)
                {
                    // The GPRS path addresses the device by the last eight characters of its IMEI;
                    // a 15-character IMEI gives its characters from index 7 to 14.
                    string lastIMEI8 = this.devMain.IMEI.Substring(this.devMain.IMEI.Length - 8);
                    SendToGPRS(lastIMEI8, alCommands);
                }
                else
                    this.SendCommand(alCommands);
                // If the send failed, the device is not saved and the dialog stays open.
                if (this.bSendFailed)
                    return;

                // Update the device information
                this.UpdateDevice();
                // Setting DialogResult closes the dialog and reports success to the caller.
                this.DialogResult = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Looks up the modem assigned to the device for the current user, then queues each command
        /// batch as one outbound SMS from that modem's number to the device's mobile number. With
        /// no modem, nothing is queued and bSendFailed is set.
        /// </summary>
        private void SendCommand(string[] sCommands)
        {
            // Create a new instance of services
            EndpointAddress coreAddress = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
            EndpointAddress businessAddress = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);

            // An MTOM, UTF-8 basic HTTP binding whose buffer and message limits are 655360 bytes
            // (640 × 1024).
            BasicHttpBinding coreBinding = new BasicHttpBinding();
            coreBinding.MessageEncoding = WSMessageEncoding.Mtom;
            coreBinding.UseDefaultWebProxy = true;
            coreBinding.TextEncoding = System.Text.Encoding.UTF8;
            coreBinding.MaxBufferSize = 655360;
            coreBinding.MaxReceivedMessageSize = 655360;

            BasicHttpBinding businessBinding = new BasicHttpBinding();
            businessBinding.MessageEncoding = WSMessageEncoding.Mtom;
            businessBinding.UseDefaultWebProxy = true;
            businessBinding.TextEncoding = System.Text.Encoding.UTF8;
            businessBinding.MaxBufferSize = 655360;
            businessBinding.MaxReceivedMessageSize = 655360;



            // The modem lookup uses the core address and binding.
            RL_Modem_Device_ServiceClient oCoreProxy = new RL_Modem_Device_ServiceClient(coreBinding, coreAddress);

            string modemID;
            try
            {
                // On success the proxy is closed. On any failure it is aborted instead, because
                // Close on a faulted channel throws, and the exception is rethrown to the caller.
                modemID = oCoreProxy.GetCurrentModemAssignment(this.devMain.ID, StaticFields.UserID);
                oCoreProxy.Close();
            }
            catch
            {
                oCoreProxy.Abort();
                throw;
            }
            // The sender number is the second non-empty ':'-separated field of modemID, so "A:B"
            // gives "B".
            if (modemID != null)
            {
                // Get the modem number 
                string mobNo = modemID.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries)[1];

                // Each batch becomes its own outbox row with status 0 and retry count 0.
                foreach (string sCmd in sCommands)
                {
                    Utilities.SendToOutbox(new OutboundSMS
                    {
                        DateCreated = DateTime.Now,
                        User_ID = StaticFields.UserID,
                        Sender = mobNo,
                        MessageText = sCmd,
                        Destination = this.devMain.Mobile_No,
                        Status = 0,
                        RetryNo = 0
                    });
                }
            }
            else
            {
                // No modem is assigned: nothing is sent, so the device is not saved as if it were.
                this.bSendFailed = true;
                // The warning uses the dialog title as its caption.
                MessageBox.Show(this.FindResource("NoModemFound").ToString(), this.Title, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Copies every control back into devMain and saves it through the device service.
        /// Unparsable numbers become 0. An interval combo on Off stores 0, on Custom stores the
        /// parsed text (or 0), and on a preset stores its key. The object is changed before the
        /// service call, so it already holds the new values even if the call fails.
        /// </summary>
        private void UpdateDevice()
        {
            try
            {
                // Create a new instance of services
                EndpointAddress coreAddress = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                EndpointAddress businessAddress = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);

                BasicHttpBinding coreBinding = new BasicHttpBinding();
                coreBinding.MessageEncoding = WSMessageEncoding.Mtom;
                coreBinding.UseDefaultWebProxy = true;
                coreBinding.TextEncoding = System.Text.Encoding.UTF8;
                coreBinding.MaxBufferSize = 655360;
                coreBinding.MaxReceivedMessageSize = 655360;

                BasicHttpBinding businessBinding = new BasicHttpBinding();
                businessBinding.MessageEncoding = WSMessageEncoding.Mtom;
                businessBinding.UseDefaultWebProxy = true;
                businessBinding.TextEncoding = System.Text.Encoding.UTF8;
                businessBinding.MaxBufferSize = 655360;
                businessBinding.MaxReceivedMessageSize = 655360;

                // The device service uses the same core address and binding as the modem lookup in
                // SendCommand.
                DeviceServiceClient oProxy = new DeviceServiceClient(coreBinding, coreAddress);

                // #########################################################
                // Preencher o objeto com a informação contida no forms
                // Trip Start
                this.devMain.IsTripStart = this.switchTripStart.IsChecked;
                // Trip End
                this.devMain.IsTripReport = this.switchTripEnd.IsChecked;
                // Periodic Find
                this.devMain.IsPeriodicFind = this.switchPeriodicFind.IsChecked;

                // Distances are parsed as double, so "0.5" stores 0.5, while an empty or
                // non-numeric text stores 0.
                double iFindDistance = 0;
                if (txtPeriodicFindDistance.Text.Length > 0 && double.TryParse(txtPeriodicFindDistance.Text, out iFindDistance))
                    this.devMain.PF_Distance = iFindDistance;
                else
                    this.devMain.PF_Distance = 0;
                int iFindPeriodicTime = 0;
                // This is a three-way chain on the key: a preset stores the key, -1 parses the
                // custom box, and 0 stores 0. For example, Custom with "90" stores 90, and Custom
                // with "abc" stores 0.
                if ((int)cboPeriodicFindTime.SelectedValue != -1 && (int)cboPeriodicFindTime.SelectedValue != 0)
                    this.devMain.PF_TimeValue = (int)cboPeriodicFindTime.SelectedValue;
                else
                    if ((int)cboPeriodicFindTime.SelectedValue == -1)
                    {
                        // An empty or non-numeric custom interval is saved as 0, the same value
                        // the Off entry stores.
                        if (txtPeriodicTimeCustom.Text.Length > 0 && int.TryParse(txtPeriodicTimeCustom.Text, out iFindPeriodicTime))
                            this.devMain.PF_TimeValue = iFindPeriodicTime;
                        else
                            this.devMain.PF_TimeValue = 0;
                    }
                else
                    if ((int)cboPeriodicFindTime.SelectedValue == 0)
                        this.devMain.PF_TimeValue = 0;

                // Periodic M2M
                this.devMain.IsPeriodicM2M = this.switchM2MReporting.IsChecked;

                // The M2M distance is parsed the same way as the periodic find distance, with 0 on
                // failure.
                double iM2MDistance = 0;
                if (txtM2MReportingDistance.Text.Length > 0 && double.TryParse(txtM2MReportingDistance.Text, out iM2MDistance))
                    this.devMain.M2M_Distance = iM2MDistance;
                else
                    this.devMain.M2M_Distance = 0;
                int iM2MPeriodicTime = 0;
                // The M2M interval in seconds is stored by the same three-way mapping on the combo
                // key.
                if ((int)cboM2MReporting.SelectedValue != -1 && (int)cboM2MReporting.SelectedValue != 0)
                    this.devMain.M2M_TimeValue = (int)cboM2MReporting.SelectedValue;
                else
                    if ((int)cboM2MReporting.SelectedValue == -1)
                    {
                        if (txtM2MReportingCustom.Text.Length > 0 && int.TryParse(txtM2MReportingCustom.Text, out iM2MPeriodicTime))
                            this.devMain.M2M_TimeValue = iM2MPeriodicTime;
                        else
                            this.devMain.M2M_TimeValue = 0;
                    }
                else
                    if ((int)cboM2MReporting.SelectedValue == 0)
                        this.devMain.M2M_TimeValue = 0;

                // Idle
                this.devMain.IsIdleStart = this.switchIdleReport.IsChecked;
                // Both idle flags are stored from their switches, while a single idle interval
                // serves both.
                this.devMain.IsIdleEnd = this.switchIdleReportEnd.IsChecked;
                // The idle interval uses the same key mapping, and an unparsable custom value
                // becomes 0.
                int iPeriodicTime = 0;
                if ((int)cboIdleTime.SelectedValue != -1 && (int)cboIdleTime.SelectedValue != 0)
                    this.devMain.Idle_TimeValue = (int)cboIdleTime.SelectedValue;
                else
                    if ((int)cboIdleTime.SelectedValue == -1)
                    {
                        if (txtPeriodicIdleTimeCustom.Text.Length > 0 && int.TryParse(txtPeriodicIdleTimeCustom.Text, out iPeriodicTime))
                            this.devMain.Idle_TimeValue = iPeriodicTime;
                        else
                            this.devMain.Idle_TimeValue = 0;
                    }
                else
                    if ((int)cboIdleTime.SelectedValue == 0)
                        this.devMain.Idle_TimeValue = 0;

                //Ignition
                this.devMain.IsIgnition = this.switchIgnition.IsChecked;
                // Power
                this.devMain.IsPower = this.switchPower.IsChecked;
                //Speeding
                this.devMain.IsSpeed = this.switchSpeed.IsChecked;
                // The initial 50 is not kept: TryParse writes 0 to its out argument when it fails,
                // and the else branch stores 0 anyway, so empty or non-numeric text saves 0.
                int iSpeedMax = 50;
                if (txtMaxSpeed.Text.Length > 0 && int.TryParse(txtMaxSpeed.Text, out iSpeedMax))
                    this.devMain.Speed_MaxValue = iSpeedMax;
                else
                    this.devMain.Speed_MaxValue = 0;

                // Speed end is stored from its own switch.
                this.devMain.IsSpeedEnd = this.switchSpeedEnd.IsChecked;

                // Periodic Speeding
                int iSpeedPeriodicTime = 0;
                // The speed interval follows the same preset / custom / off mapping as the other
                // combos.
                if ((int)cboSpeedTime.SelectedValue != -1 && (int)cboSpeedTime.SelectedValue != 0)
                    this.devMain.Speed_TimeValue = (int)cboSpeedTime.SelectedValue;
                else
                    if ((int)cboSpeedTime.SelectedValue == -1)
                    {
                        if (txtPeriodicSpeedCustom.Text.Length > 0 && int.TryParse(txtPeriodicSpeedCustom.Text, out iSpeedPeriodicTime))
                            this.devMain.Speed_TimeValue = iSpeedPeriodicTime;
                        else
                            this.devMain.Speed_TimeValue = 0;
                    }
                else
                    if ((int)cboSpeedTime.SelectedValue == 0)
                        this.devMain.Speed_TimeValue = 0;

                //Zone
                this.devMain.IsZone = this.switchZone.IsChecked;
                // The zone distance is parsed as an int, so "150" stores 150, while "150.5" fails
                // and stores 0.
                int iZoneDistance = 0;
                if (txtZoneDistance.Text.Length > 0 && int.TryParse(txtZoneDistance.Text, out iZoneDistance))
                    this.devMain.Zone_DistanceValue = iZoneDistance;
                else
                    this.devMain.Zone_DistanceValue = 0;
                // The place name is stored as typed, empty text included.
                this.devMain.Zone_Name = this.txtPlaceName.Text;

                // Sensor
                this.devMain.IsSensorOff = this.chkSensorOff.IsChecked;
                // Only the two sensor checkboxes are stored; the sensor switch is derived from
                // them again the next time the dialog loads.
                this.devMain.IsSensorOn = this.chkSensorOn.IsChecked;
                try
                {
                    // Close on success and Abort on failure, as in SendCommand. The exception is
                    // passed on, and h_btnOk_Click then does not set DialogResult.
                    oProxy.UpdateDevice(this.devMain);
                    oProxy.Close();
                }
                catch
                {
                    oProxy.Abort();
                    throw;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Closes the dialog with a false result, without sending or saving anything.
        /// </summary>
        private void h_btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        #region Events Helpers
        /// <summary>
        /// Rounds to two decimals, so 3.14159 becomes 3.14. The rounded value rounds to itself, so
        /// the re-raised ValueChanged changes nothing.
        /// </summary>
        private void h_slider1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Slider sld = (Slider)sender;
            sld.Value = Math.Round(e.NewValue, 2);
        }

        /// <summary>
        /// Copies the checkbox state into bGPRS, which h_btnOk_Click reads to choose between the
        /// socket and the SMS outbox.
        /// </summary>
        private void h_chkGPRS_Checked(object sender, RoutedEventArgs e)
        {
            bGPRS = chkSendGPRS.IsChecked.Value;
        }
        #endregion

        #region GPRS

        /// <summary>
        /// Send a command to the GPRS network through the GPRS service
        /// </summary>
        /// <param name="sLast8IMEI">Last 8 numbers of the IMEI</param>
        /// <param name="sCommands">Commands to send</param>
        private void SendToGPRS(string sLast8IMEI, string[] sCommands)
        {
            try
            {
                // Each batch is sent as its own frame, in order. A socket error stops the loop, so
                // batches sent before it have already gone out while the device is not saved.
                foreach (string sCmd in sCommands)
                {
                    string sBody=string.Empty;

                    // The check ignores case. Only the start of the batch gets the "gprs," prefix,
                    // so "trip,on>Ignition,on>" becomes "gprs,trip,on>Ignition,on>", while an M2M
                    // batch that already starts with "gprs" is left as it is.
                    if (!sCmd.ToLower().StartsWith("gprs"))
                    {
                        sBody += "gprs," + sCmd;
                    }
                    else
                        sBody = sCmd;

                    // The frame is "cmd|<last 8 IMEI chars>|<body>|<user id>", ASCII-encoded, for
                    // example "cmd|12345678|gprs,trip,on>|7".
                    byte[] bToSend = System.Text.Encoding.ASCII.GetBytes(
                        string.Format("cmd|{0}|{1}|{2}", sLast8IMEI, sBody, StaticFields.LoggedUser.User_ID.ToString()));
                    // The socket is a shared static connection owned elsewhere, and this method
                    // neither opens nor closes it.
                    StaticFields.SocketGprsServer.Send(bToSend, bToSend.Length, System.Net.Sockets.SocketFlags.None);
                }
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                // Any socket error marks the send as failed, so h_btnOk_Click skips UpdateDevice
                // and keeps the dialog open.
                this.bSendFailed = true;
                // Winsock reports 10054 when the peer resets the connection, and that case gets
                // the localized lost-connection message; other socket errors show the exception
                // text.
                if (ex.NativeErrorCode.Equals(10054))
                {
                    MessageBox.Show(this.FindResource("LoseGprsConnection").ToString(), this.Title,
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                    MessageBox.Show(ex.Message, this.Title, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion
        

        #endregion
    }
}

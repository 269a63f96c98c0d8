/*
 * Edits one tracking device's reporting settings in a modal WPF dialog and pushes the changes to
 * the device and to the server. The caller sets DeviceToUpdate, which publishes the device as
 * window resources, and on load the form is filled from the device's stored values. On OK,
 * CreateCommands compares the form with those stored values and builds text command batches. The
 * batches go out either as SMS through the outbox, after looking up the assigned modem, or over
 * the shared GPRS socket. Only if sending did not fail does UpdateDevice copy the form back into
 * the same Device object and save it through the device service. Odometer and scheduled-driving
 * settings produce no commands, so a separate flag tracks them and lets them be saved on their
 * own.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.ServiceModel;
using Pelvotra.M1.Core;
using Pelvotra.M1.Communication;
using System.Text;
using System.Collections;

using System.Net.Sockets;

#endregion

namespace Pelvotra.M1.Win.Client
{
	/// <summary>
	/// Interaction logic for DeviceSettings.xaml
	/// </summary>

	public partial class DeviceSettings : Window,IDeviceSettings
	{
			
		#region Member Variables

		/// <summary>
		/// The device being edited, shared by reference with the caller through DeviceToUpdate.
		/// UpdateDevice overwrites its fields with the form values before saving, and the schedule
		/// handlers change its ExtraSettings.TimeRanges directly.
		/// </summary>
		private Device devMain ;
        /// <summary>
        /// Maps each localized weekday name to an index, Monday 0 through Sunday 6. The index
        /// matches the day part of the TimeSpan values used for schedule ranges. The map is
        /// published as the "DayCombo" resource.
        /// </summary>
        private Dictionary<string, int> _dayCombo = new Dictionary<string, int>();
        /// <summary>
        /// Set from the GPRS checkbox. When true, the OK button sends commands over the GPRS socket
        /// instead of the SMS outbox.
        /// </summary>
        bool bGPRS = false;
        /// <summary>
        /// True once an odometer or scheduled-driving setting has changed. These settings produce
        /// no device commands, so this flag is what lets OK save the device when CreateCommands
        /// returns null.
        /// </summary>
        private bool _isOtherSettingsUpdated = false;
        #endregion

		#region Constructor

		public DeviceSettings()
		{
            // Each key expression assigns the looked-up text to Title and yields it as the key;
            // the Loaded handler replaces Title later. The lookups run before InitializeComponent,
            // so they resolve through application-level resources rather than this window's own
            // XAML. The initializer calls Add, so two weekdays resolving to the same text would
            // throw ArgumentException.
            _dayCombo = new Dictionary<string, int>()
            {
                { (Title = this.FindResource("Monday").ToString()), 0 },
                { (Title = this.FindResource("Tuesday").ToString()), 1 },
                { (Title = this.FindResource("Wednesday").ToString()), 2 },
                { (Title = this.FindResource("Thursday").ToString()), 3 },
                { (Title = this.FindResource("Friday").ToString()), 4 },
                { (Title = this.FindResource("Saturday").ToString()), 5 },
                { (Title = this.FindResource("Sunday").ToString()), 6 }
            };
			InitializeComponent();
		}

		#endregion

		#region Properties

		public Device DeviceToUpdate 
		{
			get
			{
				return devMain;
			}
			set 
			{ 
				devMain = value ;

                // ResourceDictionary.Add throws when the key already exists, so this setter can
                // run only once per window. It also reads devMain.ExtraSettings, so a null device
                // throws here even though other methods check devMain for null.
                DeviceSettingsWindow.Resources.Add("DayCombo", _dayCombo);
                DeviceSettingsWindow.Resources.Add("DeviceMain", devMain);
                DeviceSettingsWindow.Resources.Add("DeviceMainExtraSettings", devMain.ExtraSettings);
            }
		}
        #endregion

        #region Eventhandlers

        private void h_DeviceSettings_Loaded(object sender , RoutedEventArgs e)
		{
			if(devMain != null) 
			{
				Title = this.FindResource("DeviceSettings").ToString() + ": " + devMain.Name ;
            }

            // The images load from the site of origin, so these files must exist under the
            // application's launch folder rather than being compiled in.
            imgTripStart.Source = new BitmapImage(new Uri(@"pack://siteoforigin:,,,/" + "images/report_icons/Trip_Start.png"));
            imgTripEnd.Source = new BitmapImage(new Uri(@"pack://siteoforigin:,,,/" + "images/report_icons/Trip.png"));
            imgPeriodicFind.Source = new BitmapImage(new Uri(@"pack://siteoforigin:,,,/" + "images/report_icons/periodic_find.png"));
            imgIgnition.Source  = new BitmapImage(new Uri(@"pack://siteoforigin:,,,/" + "images/report_icons/Ignition_On.png"));
            imgPower.Source = new BitmapImage(new Uri(@"pack://siteoforigin:,,,/" + "images/report_icons/LowPower.png"));
            imgSpeed.Source = new BitmapImage(new Uri(@"pack://siteoforigin:,,,/" + "images/report_icons/Speeding.png"));
            imgOdometer.Source = new BitmapImage(new Uri(@"pack://siteoforigin:,,,/" + "images/report_icons/odometer.png"));
            imgSensor.Source = new BitmapImage(new Uri(@"pack://siteoforigin:,,,/" + "images/report_icons/sensor.png"));
            imgZone.Source = new BitmapImage(new Uri(@"pack://siteoforigin:,,,/" + "images/report_icons/zone.png"));
            imgScheduledDriving.Source = new BitmapImage(new Uri(@"pack://siteoforigin:,,,/" + "images/report_icons/scheduled_driving_on.png"));

            // The combo must have its items before ShowCurrentDeviceSettings selects one by key,
            // so filling it comes first.
            FillPeriodicTimeCombo();
            ShowCurrentDeviceSettings();

            // When GPRS is disabled globally, the option is unchecked and hidden so that it cannot
            // be chosen.
            if ( !StaticFields.GPRSEnabled )
            {
                chkSendGPRS.IsChecked = false;
                chkSendGPRS.Visibility = Visibility.Collapsed;
            }
            else
            {
                chkSendGPRS.Visibility = Visibility.Visible;
            }

            // Cleared last so that no change handler that runs while the stored values are shown
            // counts as a user edit.
            _isOtherSettingsUpdated = false;
        }

        private void FillPeriodicTimeCombo()
        {
            // Keys are minutes and must equal the PeriodicFindTime constants, because selections
            // are compared with them and ShowCurrentDeviceSettings selects by them; -1 is the
            // custom entry. For example, 1440 is one day and 10080 is 7 × 1440, one week.
            List<KeyValuePair<int, string>> list = new List<KeyValuePair<int, string>>();

            list.Add(new KeyValuePair<int, string>(0, this.FindResource("Off").ToString()));
            list.Add(new KeyValuePair<int, string>(-1, this.FindResource("CustomMinute").ToString()));//Custom
            list.Add(new KeyValuePair<int, string>(1, "1 " + this.FindResource("Minute").ToString()));
            list.Add(new KeyValuePair<int, string>(5, "5 " + this.FindResource("Minutes").ToString()));
            list.Add(new KeyValuePair<int, string>(15, "15 " + this.FindResource("Minutes").ToString()));
            list.Add(new KeyValuePair<int, string>(30, "30 " + this.FindResource("Minutes").ToString()));
            list.Add(new KeyValuePair<int, string>(45, "45 " + this.FindResource("Minutes").ToString()));
            list.Add(new KeyValuePair<int, string>(60, "1 " + this.FindResource("Hour").ToString()));
            list.Add(new KeyValuePair<int, string>(120, "2 " + this.FindResource("Hours").ToString()));
            list.Add(new KeyValuePair<int, string>(240, "4 " + this.FindResource("Hours").ToString()));
            list.Add(new KeyValuePair<int, string>(480, "8 " + this.FindResource("Hours").ToString()));
            list.Add(new KeyValuePair<int, string>(720, "12 " + this.FindResource("Hours").ToString()));
            list.Add(new KeyValuePair<int, string>(1440, this.FindResource("Day").ToString()));
            list.Add(new KeyValuePair<int, string>(10080, this.FindResource("Week").ToString()));

            this.cboPeriodicFindTime.ItemsSource = list;
            this.cboPeriodicFindTime.DisplayMemberPath = "Value";
            this.cboPeriodicFindTime.SelectedValuePath = "Key";
            // Starts at 30 minutes; ShowCurrentDeviceSettings replaces this with the device's
            // stored time, or with Off when none is stored.
            this.cboPeriodicFindTime.SelectedValue = 30;
        }

        /// <summary>
        /// Enables the periodic-find inputs. The custom-minutes box is enabled only while the combo
        /// holds the custom entry, the same rule the selection-changed handler applies.
        /// </summary>
        private void h_switchPeriodicFind_Checked(object sender, RoutedEventArgs e)
        {
            cboPeriodicFindTime.IsEnabled = true;
            if((int)(cboPeriodicFindTime.SelectedValue) == PeriodicFindTime.Custom)
            {
                txtPeriodicTimeCustom.IsEnabled = true;
            }
            else
            {
                txtPeriodicTimeCustom.IsEnabled = false;
            }
            txtPeriodicFindDistance.IsEnabled = true;
            sldPeriodicFindDistance.IsEnabled = true;
        }

        private void h_switchPeriodicFind_Unchecked(object sender, RoutedEventArgs e)
        {
            // Only disables the inputs; their values stay and are still saved by UpdateDevice.
            cboPeriodicFindTime.IsEnabled = false;
            txtPeriodicTimeCustom.IsEnabled = false;
            txtPeriodicFindDistance.IsEnabled = false;
            sldPeriodicFindDistance.IsEnabled = false;
        }

        private void h_switchZone_Checked(object sender, RoutedEventArgs e)
        {
            txtZoneDistance.IsEnabled = true;
            txtPlaceName.IsEnabled = true;
            sldZoneDistance.IsEnabled = true;
        }

        private void h_switchZone_Unchekced(object sender, RoutedEventArgs e)
        {
            // The zone distance and place name remain filled in and are still written to the
            // device on save.
            txtZoneDistance.IsEnabled = false;
            txtPlaceName.IsEnabled = false;
            sldZoneDistance.IsEnabled = false;
        }

        private void h_switchScheduledDriving_Checked(object sender, RoutedEventArgs e)
        {
            listTimeRange.IsEnabled = true;

            _isOtherSettingsUpdated = true;

            DeviceExtraSettings extraSet = devMain.ExtraSettings;

            // Seeds a Monday-to-Friday 07:00–17:00 schedule only when none exists. The TimeSpan
            // day component is the weekday index from _dayCombo, so new TimeSpan(2, 7, 0, 0) is
            // Wednesday 07:00. Because listTimeRange is bound to this same collection, the rows
            // appear at once.
            if (extraSet.TimeRanges.Count == 0)
            {
                extraSet.TimeRanges.Add(new TimeRange(new TimeSpan(0, 7, 0, 0), new TimeSpan(0, 17, 0, 0)));  // Monday
                extraSet.TimeRanges.Add(new TimeRange(new TimeSpan(1, 7, 0, 0), new TimeSpan(1, 17, 0, 0)));  // Tuesday
                extraSet.TimeRanges.Add(new TimeRange(new TimeSpan(2, 7, 0, 0), new TimeSpan(2, 17, 0, 0)));  // Wednesday
                extraSet.TimeRanges.Add(new TimeRange(new TimeSpan(3, 7, 0, 0), new TimeSpan(3, 17, 0, 0)));  // Thursday
                extraSet.TimeRanges.Add(new TimeRange(new TimeSpan(4, 7, 0, 0), new TimeSpan(4, 17, 0, 0)));  // Friday
            }
        }

        private void h_switchScheduledDriving_Unchecked(object sender, RoutedEventArgs e)
        {
            // The ranges are kept here; UpdateDevice clears them only when the dialog is saved
            // with the switch off.
            listTimeRange.IsEnabled = false;
            _isOtherSettingsUpdated = true;
        }

        private void h_switchSpeed_Checked(object sender, RoutedEventArgs e)
        {                
            txtMaxSpeed.IsEnabled = true;
            sldMaxSpeed.IsEnabled = true;
        }

        private void h_switchSpeed_Unchecked(object sender, RoutedEventArgs e)
        {
            // The maximum speed text stays as entered and is still parsed and saved by
            // UpdateDevice.
            txtMaxSpeed.IsEnabled = false;
            sldMaxSpeed.IsEnabled = false;
        }

        private void h_switchOdometer_Checked(object sender, RoutedEventArgs e)
        {
            txtOdometerLimit.IsEnabled = true;
        }

        private void h_switchOdometer_Unchecked(object sender, RoutedEventArgs e)
        {
            // UpdateDevice writes the limit only while this switch is on, so a disabled limit
            // keeps its previous stored value.
            txtOdometerLimit.IsEnabled = false;
        }

        private void h_switchSensor_Checked(object sender, RoutedEventArgs e)
        {
            chkSensorOn.IsEnabled = true;
            chkSensorOff.IsEnabled = true;
        }

        private void h_switchSensor_Unchecked(object sender, RoutedEventArgs e)
        {
            chkSensorOn.IsEnabled = false;
            chkSensorOff.IsEnabled = false;
            // Unlike the other switches, this one also clears both boxes. UpdateDevice then saves
            // IsSensorOn and IsSensorOff as false, and CreateCommands sees neither box checked.
            chkSensorOn.IsChecked = false;
            chkSensorOff.IsChecked = false;
        }

        private void h_cboPeriodicFindTime_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedValue can be null, and unboxing null to int would throw.
            if (cboPeriodicFindTime.SelectedValue == null) { return; }

            if ((int)(cboPeriodicFindTime.SelectedValue) == PeriodicFindTime.Custom)
            {
                txtPeriodicTimeCustom.IsEnabled = true;
                // Choosing custom always prefills 3 minutes. When ShowCurrentDeviceSettings
                // selects custom for a stored value, it writes the stored number right after this
                // runs, so the 3 is replaced.
                txtPeriodicTimeCustom.Text = "3";
            }
            else
            {
                txtPeriodicTimeCustom.IsEnabled = false;
            }
        }

        private void h_slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Slider slider = (Slider)sender;
            // Setting Value inside its own ValueChanged raises the event once more with the
            // rounded value, which rounds to itself, so it settles. For example, 12.34 becomes
            // 12.3.
            slider.Value = Math.Round(e.NewValue, 1);
        }
        
        /// <summary>
        /// Copies the stored device values into the form. A null nullable value leaves that control
        /// in its XAML state, except where an else branch sets it explicitly.
        /// </summary>
        private void ShowCurrentDeviceSettings()
        {
            if(devMain == null)
                return;

            #region START trip and END trip
            if (devMain.IsTripStart != null)
            {
                switchTripStart.IsChecked = devMain.IsTripStart.Value;
            }

            if (devMain.IsTripReport != null)
            {
                switchTripEnd.IsChecked = devMain.IsTripReport.Value;
            }
            #endregion

            #region Periodic find
            if ( devMain.IsPeriodicFind != null )
            {
                switchPeriodicFind.IsChecked = (devMain.IsPeriodicFind.Value);
            }

            // A stored preset value selects its own entry. Any other value selects the custom
            // entry and shows the number, so a stored 7 gives custom with "7". A missing value
            // gives Off.
            if(devMain.PF_TimeValue != null )
            {
                switch (devMain.PF_TimeValue.Value)
                {
                    case 0 :
                        cboPeriodicFindTime.SelectedValue = 0;
                        txtPeriodicTimeCustom.IsEnabled = false;
                        break;
                    case 1 :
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
                    default:
                        cboPeriodicFindTime.SelectedValue = -1;
                        txtPeriodicTimeCustom.Text = devMain.PF_TimeValue.Value.ToString();
                        break;
                }    
            }
            else
            {
                cboPeriodicFindTime.SelectedValue = 0;
                txtPeriodicTimeCustom.IsEnabled = false;
            }

            if(devMain.PF_Distance != null)
            {
                // The text is the nullable double's ToString, and CreateCommands later compares
                // the box text with the same ToString. A stored 2.5 therefore matches "2.5" but
                // not "2.50".
                txtPeriodicFindDistance.Text = devMain.PF_Distance.ToString();
            }
            #endregion

            #region Zone
            if(devMain.IsZone != null)
            {
                switchZone.IsChecked = (devMain.IsZone.Value);
            }

            if( devMain.Zone_DistanceValue != null )
            {
                txtZoneDistance.Text = devMain.Zone_DistanceValue.ToString();
            }

            if(devMain.Zone_Name != null)
            {
                txtPlaceName.Text = devMain.Zone_Name;
            }
            #endregion

            #region Sensor

            if (devMain.IsSensorOn != null)
            {
                chkSensorOn.IsChecked = devMain.IsSensorOn.Value;
            }
            else
            {
                chkSensorOn.IsChecked = false;
            }

            if (devMain.IsSensorOff != null)
            {
                chkSensorOff.IsChecked = devMain.IsSensorOff.Value;
            }

            // The sensor switch has no stored value of its own; it is on whenever either sensor
            // box ends up checked.
            if (chkSensorOn.IsChecked == true || chkSensorOff.IsChecked == true)
            {
                switchSensor.IsChecked = true;
            }
            else
            {
                switchSensor.IsChecked = false;
            }

            #endregion

            #region Ignition
            if (devMain.IsIgnition != null)
            {
                switchIgnition.IsChecked = (devMain.IsIgnition.Value);
            }
            #endregion

            #region Power
            if (devMain.IsPower != null)
            {
                switchPower.IsChecked = devMain.IsPower.Value;
            }
            #endregion

            #region Speed
            if (devMain.IsSpeed != null)
            {
                switchSpeed.IsChecked = devMain.IsSpeed.Value;
            }

            if(devMain.Speed_MaxValue != null)
            {
                txtMaxSpeed.Text = devMain.Speed_MaxValue.ToString();
            }

            #endregion

            #region OdometerLimit

            // Only turns the switch on; a disabled limit leaves the switch in its XAML state. A
            // limit of 0 leaves the box text unchanged.
            if (devMain.ExtraSettings.IsOdometerLimitEnabled)
            {
                switchOdometer.IsChecked = true;
            }

            if (devMain.ExtraSettings.OdometerLimit > 0)
            {
                txtOdometerLimit.Text = devMain.ExtraSettings.OdometerLimit.ToString();
            }

            #endregion 

            #region ScheduledDriving
            this.switchScheduledDriving.DataContext = devMain.ExtraSettings;

            switchScheduledDriving.IsChecked = devMain.ExtraSettings.IsScheduledDrivingEnabled;
            // The list is bound to the live TimeRanges collection. The add, delete and seeding
            // handlers therefore edit the device's settings directly, even if the dialog is later
            // cancelled.
            listTimeRange.DataContext = devMain.ExtraSettings.TimeRanges;
            listTimeRange.IsEnabled = devMain.ExtraSettings.IsScheduledDrivingEnabled;
            #endregion ScheduledDriving
        }

        /// <summary>
        /// Builds device commands only for settings whose form state differs from the device's
        /// stored state. It returns them in batches, or null when nothing needs sending. For a
        /// plain on/off setting, switch on with stored false or null gives the on command, and
        /// switch off with stored true gives the off command. All other cases send nothing.
        /// </summary>
        private string[] CreateCommands()
        {
            try
            {
                bool bIsSensor = false;

                ArrayList arrCommandList = new ArrayList();
                StringBuilder sbCommand = new StringBuilder();
                StringBuilder sbSensorPart = new StringBuilder();

                ArrayList arrTemp = new ArrayList();

                #region Tripstart
                // Trip start uses the "set,tripstart,1"/"0" form, while trip end, ignition and
                // power use "on"/"off" words.
                if (switchTripStart.IsChecked && ((devMain.IsTripStart != null && !devMain.IsTripStart.Value) || devMain.IsTripStart == null))
                {
                    arrCommandList.Add(string.Format("{0}",( "set,tripstart," + "1")));
                }
                else if (!switchTripStart.IsChecked)
                {
                    if (devMain.IsTripStart != null)
                        if (devMain.IsTripStart.Value)
                        {
                            arrCommandList.Add(string.Format("{0}", ("set,tripstart," + "0")));
                        }
                }
                #endregion

                #region Tripend
                if (switchTripEnd.IsChecked && ((devMain.IsTripReport != null && !devMain.IsTripReport.Value) || devMain.IsTripReport == null))
                {
                    arrCommandList.Add(string.Format("{0}", ("trip," + "on")));
                }
                else if (!switchTripEnd.IsChecked)
                {
                    if (devMain.IsTripReport != null)
                        if (devMain.IsTripReport.Value)
                        {
                            arrCommandList.Add(string.Format("{0}", ("trip," + "off")));
                        }
                }
                #endregion

                #region Periodic Find
                bool bPeriodicFind = false;
                string sTime = string.Empty;
                string sDistance = string.Empty;

                // The time and distance strings are filled only while periodic find is on. A
                // distance of "0" counts as no distance.
                if ( switchPeriodicFind.IsChecked )
                {
                    switch ((int)cboPeriodicFindTime.SelectedValue)
                    {
                        case PeriodicFindTime.Custom:
                            sTime = txtPeriodicTimeCustom.Text.ToString();
                            break;
                        case PeriodicFindTime.Off:
                            sTime = "";
                            break;
                        case PeriodicFindTime.Min01:
                        case PeriodicFindTime.Min05:
                        case PeriodicFindTime.Min15:
                        case PeriodicFindTime.Min30:
                        case PeriodicFindTime.Min45:
                        case PeriodicFindTime.Hr01:
                        case PeriodicFindTime.Hr02:
                        case PeriodicFindTime.Hr04:
                        case PeriodicFindTime.Hr08:
                        case PeriodicFindTime.Hr12:
                        case PeriodicFindTime.Day:
                        case PeriodicFindTime.Week:
                            sTime = cboPeriodicFindTime.SelectedValue.ToString();
                            break;
                    }

                    if( txtPeriodicFindDistance.Text.Trim().Length > 0 )
                    {
                        if (txtPeriodicFindDistance.Text.Trim() != "0")
                        {
                            sDistance = txtPeriodicFindDistance.Text;
                        }
                        else
                        {
                            sDistance = "";
                        }
                    }
                }

                // Switching on from off or unknown always sends. If the device is already on, it
                // resends only when the stored distance or time, as text, differs from the strings
                // above. For example, stored 30 with 60 selected gives "Find,60,<distance>", while
                // time Off with no distance gives "Find,off,".
                if (switchPeriodicFind.IsChecked && ((devMain.IsPeriodicFind != null && !devMain.IsPeriodicFind.Value) || devMain.IsPeriodicFind == null))
                {
                    bPeriodicFind = true;
                }
                else
                {
                    if ( switchPeriodicFind.IsChecked )
                    {
                        if ( devMain.IsPeriodicFind != null )
                        {
                             
                            if ( devMain.IsPeriodicFind.Value )
                            {
                                if ((devMain.PF_Distance != null && devMain.PF_Distance.ToString() != sDistance) 
                                    || (devMain.PF_TimeValue != null && devMain.PF_TimeValue.ToString() != sTime))
                                {
                                    if (sDistance.Length > 0 || sTime.Length > 0)
                                    {
                                        bPeriodicFind = true;
                                    }
                                    else
                                    {
                                        bPeriodicFind = false;

                                        arrCommandList.Add(string.Format("{0}", ("Find," + "off" + ",")));
                                    }
                                }
                            }
                        }
                    }                 
                    // Switching off a device stored as on sends the off form "Find,off,".
                    if(!switchPeriodicFind.IsChecked)
                    {
                        if ( devMain.IsPeriodicFind != null )
                        {
                            if ( devMain.IsPeriodicFind.Value )
                            {
                                bPeriodicFind = false;
                                arrCommandList.Add(string.Format("{0}", ("Find," + "off" + ",")));
                            }
                        }
                    }
                }

                if( bPeriodicFind )
                {
                    // An empty distance leaves a trailing comma, for example "Find,60,".
                    arrCommandList.Add(string.Format("{0}",( "Find," + sTime + "," + sDistance )));
                }
                #endregion

                #region Ignition
                if (switchIgnition.IsChecked && ((devMain.IsIgnition != null && !devMain.IsIgnition.Value) || devMain.IsIgnition == null))
                {
                    arrCommandList.Add(string.Format("{0}", ("Ignition," + "on")));
                }
                else if (!switchIgnition.IsChecked)
                {
                    if ( devMain.IsIgnition != null )
                        if ( devMain.IsIgnition.Value )
                        {
                            arrCommandList.Add(string.Format("{0}", ("Ignition," + "off")));
                        }
                }
                #endregion Ignition

                #region Power
                if (switchPower.IsChecked && ((devMain.IsPower != null && !devMain.IsPower.Value) || devMain.IsPower == null))
                {
                    arrCommandList.Add(string.Format("{0}", ("Power," + "on")));
                }
                else if (!switchPower.IsChecked)
                {
                    if (devMain.IsPower != null)
                        if (devMain.IsPower.Value)
                        {
                            arrCommandList.Add(string.Format("{0}", ("Power," + "off")));
                        }
                }
                #endregion Power

                #region Speed
                // Besides switching on, an already-on speed alarm is resent when the stored
                // maximum differs from the box text. For example, stored 80 with text "90" gives
                // "Speed,90".
                if (switchSpeed.IsChecked && ((devMain.IsSpeed != null && !devMain.IsSpeed.Value) 
                    || devMain.IsSpeed == null
                    || (devMain.IsSpeed != null && devMain.IsSpeed.Value 
                        && devMain.Speed_MaxValue != null && devMain.Speed_MaxValue.ToString() != txtMaxSpeed.Text)))
                {
                    arrCommandList.Add(string.Format("{0}", ("Speed," + txtMaxSpeed.Text.ToString())));
                }
                else if (!switchSpeed.IsChecked)
                {
                    if (devMain.IsSpeed != null)
                        if (devMain.IsSpeed.Value)
                        {
                            arrCommandList.Add(string.Format("{0}", ("Speed," + "off")));
                        }
                }
                #endregion Speed

                #region Zone and PlaceName
                // Besides switching on, an already-on zone is resent when the stored distance or
                // place name differs from the box text.
                if (switchZone.IsChecked && ((devMain.IsZone != null && !devMain.IsZone.Value) || devMain.IsZone == null 
                    || (devMain.IsZone != null && devMain.IsZone.Value 
                    && ((devMain.Zone_DistanceValue != null && devMain.Zone_DistanceValue.ToString() != txtZoneDistance.Text)
                    || (devMain.Zone_Name != null && devMain.Zone_Name != txtPlaceName.Text)))))
                {
                    // Traced: distance "0" with an empty name gives "Zone,on,". Distance "0" with
                    // name "Home" gives "Zone,0,Home", since "0" is never empty and only the name
                    // test decides.
                    if ((txtPlaceName.Text.Length == 0 || txtZoneDistance.Text.Length == 0) && txtZoneDistance.Text == "0")
                    {
                        arrCommandList.Add(string.Format("{0}", ("Zone," + "on" + ",")));
                    }
                    else
                        arrCommandList.Add(string.Format("{0}", ("Zone," + txtZoneDistance.Text + "," + txtPlaceName.Text)));
                }
                else if (!switchZone.IsChecked)
                {
                    if (devMain.IsZone != null)
                        if (devMain.IsZone.Value)
                        {
                            arrCommandList.Add(string.Format("{0}", ("Zone," + "off" + ",")));
                        }
                }
                #endregion Zone and PlaceName

                #region Sensor
                // Fires when the switch is on and a box is newly checked against a stored false.
                // It also fires, regardless of the switch, when a checked box has no stored value.
                // The parts are joined with ">" into one string, for example
                // "Sensor,on>SET,SensorOn,1>SET,SensorOff,0".
                if ((switchSensor.IsChecked && ((devMain.IsSensorOn != null && !devMain.IsSensorOn.Value && chkSensorOn.IsChecked == true)
                    || (devMain.IsSensorOff != null && !devMain.IsSensorOff.Value && chkSensorOff.IsChecked == true)))
                    || (devMain.IsSensorOn == null && chkSensorOn.IsChecked == true)
                    || (devMain.IsSensorOff == null && chkSensorOff.IsChecked == true))
                {
                    sbSensorPart.Append(string.Format("{0}", ("Sensor," + "on")));

                    if( chkSensorOn.IsChecked.Value )
                    {
                        sbSensorPart.Append(">");
                        sbSensorPart.Append(string.Format("{0}", ("SET,SensorOn,1") ));
                    }
                    else
                    {
                        sbSensorPart.Append(">");
                        sbSensorPart.Append(string.Format("{0}", ("SET,SensorOn,0") ));
                    }

                    if( chkSensorOff.IsChecked.Value )
                    {
                        sbSensorPart.Append(">");
                        sbSensorPart.Append(string.Format("{0}", ("SET,SensorOff,1") ));
                    }
                    else
                    {
                        sbSensorPart.Append(">");
                        sbSensorPart.Append(string.Format("{0}", ("SET,SensorOff,0") ));
                    }

                    bIsSensor = true;
                }
                else if (!switchSensor.IsChecked)
                {
                    // The sensor-off command is sent only if at least one of the two sensor alerts
                    // was stored as on.
                    if ((devMain.IsSensorOn != null && devMain.IsSensorOn.Value)
                        || (devMain.IsSensorOff != null && devMain.IsSensorOff.Value))
                    {
                        sbSensorPart.Append(string.Format("{0}", ("Sensor," + "off")));
                        bIsSensor = true;
                    }
                }
                #endregion Sensor

                // Groups the commands four per message, each followed by ">", so six commands give
                // "a>b>c>d>" and "e>f>". The sensor string, without a trailing ">", is always its
                // own last message.
                int i = 0;
                for (int r = 0; r < arrCommandList.Count; r++)
                {
                    string Command = arrCommandList[r].ToString();

                    sbCommand.Append(Command + ">");
                    i++;

                    if (i >= 4 || r == (arrCommandList.Count - 1))
                    {
                        arrTemp.Add(sbCommand.ToString());
                        sbCommand.Clear();
                        i = 0;
                    }
                }

                if (bIsSensor)
                {
                    arrTemp.Add(sbSensorPart.ToString());
                }

                // Null, not an empty array, signals that there is nothing to send; the OK handler
                // tests for it.
                if( arrTemp.Count == 0 )
                {
                    return null;
                }

                return (string[])arrTemp.ToArray(typeof(string));

            }
            catch (Exception ex)
            { throw ex; }
        }

        private void h_btnOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                #region Check if command valid
                // Each failed check returns with the dialog still open and nothing sent or saved.
                if (switchSensor.IsChecked)
                {
                    if (chkSensorOn.IsChecked.Value == false && chkSensorOff.IsChecked.Value == false)
                    {
                        MessageBox.Show(this.FindResource("OneSensorSettingsRequired").ToString(), this.FindResource("Warning").ToString(), MessageBoxButton.OK, MessageBoxImage.Warning); ;
                        return;
                    }
                }

                // The custom-minutes check runs whether or not periodic find is switched on.
                if((int)cboPeriodicFindTime.SelectedValue == PeriodicFindTime.Custom)
                {
                        if (txtPeriodicTimeCustom.Text.Length == 0 || txtPeriodicTimeCustom.Text.Trim() == "0")
                        {
                            MessageBox.Show(this.FindResource("PeriodicFindTimeMinimumValue").ToString(), this.FindResource("Warning").ToString(), MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }
                }
                #endregion

                string[] sCommands = CreateCommands();


                #region /Check if OdometerLimit or ScheduledDriving have been used.
                // Odometer changes are folded into the other-settings flag. With a stored limit of
                // 0, only a changed switch counts here.
                if (switchOdometer.IsChecked != devMain.ExtraSettings.IsOdometerLimitEnabled ||
                        (devMain.ExtraSettings.OdometerLimit != 0 && devMain.ExtraSettings.OdometerLimit.ToString() != txtOdometerLimit.Text))
                {
                    _isOtherSettingsUpdated = true;
                }
                #endregion


                // With nothing to send and nothing else changed, OK neither saves nor closes the
                // window.
                if (sCommands == null && _isOtherSettingsUpdated == false)
                {
                    return;
                }


                // Reset before sending. SendCommand and SendToGPRS set it on failure, which stops
                // the save below.
                bSendFailed = false;
                if (sCommands != null)
                {
                    if (bGPRS)
                    {
                        string sIMEI = devMain.IMEI;
                        // The GPRS frame carries the last eight IMEI characters, so
                        // "123456789012345" gives "89012345". The invalid-IMEI branch only shows a
                        // message and leaves bSendFailed false, so the device is still saved.
                        bool inValidIMEI = string.IsNullOrEmpty(sIMEI) || sIMEI.Length < 8;
                        if (!inValidIMEI)
                        {
                            SendToGPRS(sIMEI.Substring(sIMEI.Length - 8), sCommands);
                        }
                        else
                        {
                            MessageBox.Show("Error sending command(s). Please check device IMEI is at least 8 digits.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning); ;
                        }
                    }
                    else
                    {
                        SendCommand(sCommands);
                    }
                }
                if (bSendFailed)
                    return;

                // The device is saved only after the commands were handed off, so stored values
                // describe what was sent.
                UpdateDevice();
                
                // Setting DialogResult closes the modal window and makes ShowDialog return true.
                this.DialogResult = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void SendCommand(string[] sCommands)
        {
            EndpointAddress remoteAddressCore = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
            EndpointAddress remoteAddressBusiness = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);

            #region Core binding
            BasicHttpBinding bindingCore = new BasicHttpBinding();

            bindingCore.MessageEncoding = WSMessageEncoding.Mtom;
            bindingCore.UseDefaultWebProxy = true;
            bindingCore.TextEncoding = Encoding.UTF8;
            // 655360 bytes, 640 KiB, caps both the buffer and a received message.
            bindingCore.MaxBufferSize = 655360;
            bindingCore.MaxReceivedMessageSize = 655360;
            #endregion

            #region Business binding
            BasicHttpBinding bindingReport = new BasicHttpBinding();

            bindingReport.MessageEncoding = WSMessageEncoding.Mtom;
            bindingReport.UseDefaultWebProxy = true;
            bindingReport.TextEncoding = Encoding.UTF8;
            bindingReport.MaxBufferSize = 655360;
            bindingReport.MaxReceivedMessageSize = 655360;
            #endregion

            MiveRio.RL_Modem_Device_ServiceClient wsCoreRLModemDevice = new MiveRio.RL_Modem_Device_ServiceClient(bindingCore, remoteAddressCore);

            // The lookup client is closed right after its single call.
            string value = wsCoreRLModemDevice.GetCurrentModemAssignment(devMain.ID, StaticFields.UserID);
            wsCoreRLModemDevice.Close();
            if (value != null)
            {
                // The assignment string is split on ':' with empty parts dropped, and the second
                // part is used as the SMS sender, so "A:B" gives "B". A value with fewer than two
                // parts throws IndexOutOfRangeException.
                string sSender = (value.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries))[1];

                foreach (string sCmd in sCommands)
                {
                    // Each batch becomes one outbox SMS to the device's mobile number, created
                    // with status 0 and retry count 0.
                    Utilities.SendToOutbox(new OutboundSMS
                    {
                        DateCreated = DateTime.Now,
                        User_ID = StaticFields.UserID,
                        Sender = sSender,
                        MessageText = sCmd,
                        Destination = (devMain.Mobile_No),
                        Status = 0,
                        RetryNo = 0
                    });
                }
            }
            else
            {
                // No modem is assigned: nothing is sent, so the device is not saved as if it were.
                bSendFailed = true;
                MessageBox.Show(this.FindResource("NoModemFound").ToString(), Title, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Copies the form into devMain and saves it through the device service. The fields change
        /// before the call, so if the call throws, the caller's Device object already holds the
        /// edited values.
        /// </summary>
        private void UpdateDevice()
        {
            try
            {
                EndpointAddress remoteAddressCore = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                EndpointAddress remoteAddressBusiness = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);

                #region Core binding
                BasicHttpBinding bindingCore = new BasicHttpBinding();

                bindingCore.MessageEncoding = WSMessageEncoding.Mtom;
                bindingCore.UseDefaultWebProxy = true;
                bindingCore.TextEncoding = Encoding.UTF8;
                bindingCore.MaxBufferSize = 655360;
                bindingCore.MaxReceivedMessageSize = 655360;
                #endregion

                #region Business binding
                BasicHttpBinding bindingReport = new BasicHttpBinding();

                bindingReport.MessageEncoding = WSMessageEncoding.Mtom;
                bindingReport.UseDefaultWebProxy = true;
                bindingReport.TextEncoding = Encoding.UTF8;
                bindingReport.MaxBufferSize = 655360;
                bindingReport.MaxReceivedMessageSize = 655360;
                #endregion

                MiveRio.DeviceServiceClient wsCoreDevice = new MiveRio.DeviceServiceClient(bindingCore, remoteAddressCore);

                #region START trip and END trip
                devMain.IsTripStart = switchTripStart.IsChecked;
                devMain.IsTripReport = switchTripEnd.IsChecked;
                #endregion

                #region Periodic find
                devMain.IsPeriodicFind = switchPeriodicFind.IsChecked;

                double dDistance = 0;
                // Empty or unparsable text saves a distance of 0.
                if (txtPeriodicFindDistance.Text.Length > 0 && Double.TryParse(txtPeriodicFindDistance.Text, out dDistance))
                {
                    devMain.PF_Distance = dDistance;
                }
                else
                {
                    devMain.PF_Distance = 0;
                }

                int iTime = 0;
                // A preset entry saves its minute value. Custom saves the parsed box text, or 0
                // when it does not parse. Off saves 0.
                if ((int)cboPeriodicFindTime.SelectedValue != PeriodicFindTime.Custom 
                     && (int)cboPeriodicFindTime.SelectedValue != PeriodicFindTime.Off)
                {
                    devMain.PF_TimeValue = (int)cboPeriodicFindTime.SelectedValue;
                }
                else
                {
                    if ((int)cboPeriodicFindTime.SelectedValue == PeriodicFindTime.Custom)
                    {
                        if (txtPeriodicTimeCustom.Text.Length > 0 && int.TryParse(txtPeriodicTimeCustom.Text, out iTime))
                        {
                            devMain.PF_TimeValue = iTime;
                        }
                        else
                        {
                            devMain.PF_TimeValue = 0;
                        }
                    }
                    else if ((int)cboPeriodicFindTime.SelectedValue == PeriodicFindTime.Off)
                    {
                        devMain.PF_TimeValue = 0;
                    }
                }
                #endregion

                #region Ignition
                devMain.IsIgnition = switchIgnition.IsChecked;
                #endregion

                #region Power
                devMain.IsPower = switchPower.IsChecked;
                #endregion

                #region Speed
                devMain.IsSpeed = switchSpeed.IsChecked;
                int iSpeed = 50;
                // Empty or unparsable speed text saves a maximum of 0.
                if( txtMaxSpeed.Text.Length > 0 && int.TryParse(txtMaxSpeed.Text, out iSpeed) )
                {
                    devMain.Speed_MaxValue = iSpeed;
                }
                else
                {
                    devMain.Speed_MaxValue = 0;
                }
                #endregion

                #region Zone and PlaceName
                devMain.IsZone = switchZone.IsChecked;
                int iZone = 0;
                // The zone distance is parsed as an integer, so text such as "1.5" fails and saves
                // 0.
                if(txtZoneDistance.Text.Length > 0 && int.TryParse( txtZoneDistance.Text, out iZone ) )
                {
                    devMain.Zone_DistanceValue = iZone;
                }
                else
                {
                    devMain.Zone_DistanceValue = 0;
                }
                devMain.Zone_Name = txtPlaceName.Text;
                #endregion Zone and PlaceName

                #region Sensor
                // Saved straight from the checkboxes; when the sensor switch is off, its unchecked
                // handler has already cleared both.
                devMain.IsSensorOff = chkSensorOff.IsChecked;
                devMain.IsSensorOn = chkSensorOn.IsChecked;
                #endregion

                #region OdometerLimit
                // Other methods read ExtraSettings without this check; here a missing one is
                // created before use.
                if (devMain.ExtraSettings == null)
                {
                    devMain.ExtraSettings = new DeviceExtraSettings();
                }

                if (switchOdometer.IsChecked)
                {
                    devMain.ExtraSettings.IsOdometerLimitEnabled = true;

                    int iOdometer = 0;
                    // A limit that does not parse leaves the previous limit in place while still
                    // enabling the feature.
                    if (int.TryParse(txtOdometerLimit.Text, out iOdometer))
                    {
                        devMain.ExtraSettings.OdometerLimit = iOdometer;
                    }
                }
                else
                {
                    devMain.ExtraSettings.IsOdometerLimitEnabled = false;
                }
                #endregion

                #region ScheduledDriving
                if (switchScheduledDriving.IsChecked)
                {
                    devMain.ExtraSettings.IsScheduledDrivingEnabled = true;
                    // The ranges are sorted, then passed to Normalize, and stored in a new
                    // collection. This replaces the instance listTimeRange was bound to, which
                    // matters only if the window stays open.
                    List<TimeRange> timeRanges = devMain.ExtraSettings.TimeRanges.ToList<TimeRange>();
                    timeRanges = TimeRange.SortAsc(timeRanges);
                    timeRanges = TimeRange.Normalize(timeRanges);
                    devMain.ExtraSettings.TimeRanges = new System.Collections.ObjectModel.ObservableCollection<TimeRange>(timeRanges);
                }
                else
                {
                    devMain.ExtraSettings.IsScheduledDrivingEnabled = false;
                    // Disabling scheduled driving discards all ranges on save.
                    devMain.ExtraSettings.TimeRanges.Clear();
                }

                // Runs after every ExtraSettings change above and before the service call, so its
                // result reflects them.
                devMain.SerializeExtraSettings();

                #endregion ScheduledDriving

                wsCoreDevice.UpdateDevice(devMain);
                wsCoreDevice.Close();
            }
            catch (Exception ex)
            { throw ex; }
        }

        /// <summary>
        /// Cancel closes without saving. Schedule rows added, deleted or seeded while the dialog
        /// was open stay changed on the shared device.
        /// </summary>
        private void h_btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void h_slider1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Slider slider = (Slider)sender;
            // Works like h_slider_ValueChanged but rounds to two decimals, so 12.3456 becomes
            // 12.35.
            slider.Value = Math.Round(e.NewValue, 2);
        }

        private void h_chkGPRS_Checked(object sender, RoutedEventArgs e)
        {
            bGPRS = chkSendGPRS.IsChecked.Value;
        }

        /// <summary>
        /// Set by SendCommand and SendToGPRS when sending fails. The OK handler reads it after
        /// sending to skip the save and keep the dialog open.
        /// </summary>
        private bool bSendFailed = false;

        /// <summary>
        /// Sends each batch as one ASCII message on the shared GPRS server socket, framed as
        /// cmd|&lt;last 8 IMEI&gt;|&lt;command&gt;|&lt;user id&gt;. For example, "Speed,90&gt;"
        /// becomes "cmd|89012345|gprs,Speed,90&gt;|&lt;user id&gt;".
        /// </summary>
        private void SendToGPRS(string sLast8IMEI, string[] sCommands)
        {
            try
            {
                string s;
                byte[] arrByte;
                foreach (string sCommand in sCommands)
                {
                    s = string.Empty;
                    // A command not starting with "gprs", in any letter case, gets the "gprs,"
                    // prefix.
                    if (!sCommand.ToLower().StartsWith("gprs"))
                    {
                        s = s + "gprs," + sCommand;
                    }
                    arrByte = Encoding.ASCII.GetBytes(string.Format("cmd|{0}|{1}|{2}", sLast8IMEI, s, StaticFields.LoggedUser.User_ID.ToString()));
                    StaticFields.SocketGprsServer.Send(arrByte, arrByte.Length, SocketFlags.None);
                }
            }
            catch (SocketException sex)
            {
                // Batches sent before the failure have already gone out; marking the failure only
                // stops the save.
                bSendFailed = true;
                // Native error 10054 is the Windows Sockets connection-reset error and gets its
                // own localized message; any other socket error shows the exception text.
                if (sex.NativeErrorCode.Equals(10054))
                {
                    MessageBox.Show(this.FindResource("LoseGprsConnection").ToString(), Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                    MessageBox.Show(sex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        private void h_tcpckScheduledDriving_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Any change in a schedule time picker marks the settings as changed, so OK saves them
            // even without commands.
            _isOtherSettingsUpdated = true;
        }

        private void h_btnScheduleDelete_Click(object sender, RoutedEventArgs e)
        {
            // The button's DataContext is the row's TimeRange, so removing it from the shared
            // collection also drops the row from the list.
            Button btn = sender as Button;
            TimeRange timeRange = btn.DataContext as TimeRange;

            devMain.ExtraSettings.TimeRanges.Remove(timeRange);
            _isOtherSettingsUpdated = true;
        }

        private void h_btnAddSchedule_Click(object sender, RoutedEventArgs e)
        {
            // New rows default to Monday 07:00–17:00, day 0.
            devMain.ExtraSettings.TimeRanges.Add(new TimeRange(new TimeSpan(0, 7, 0, 0), new TimeSpan(0, 17, 0, 0)));
            // The ObservableCollection updates the bound list at once, so the last item is the new
            // row.
            listTimeRange.ScrollIntoView(listTimeRange.Items[listTimeRange.Items.Count-1]);
            _isOtherSettingsUpdated = true;
        }
        #endregion

        #region IDeviceSettings

        /// <summary>
        /// These explicit interface members forward to Window, so callers holding IDeviceSettings
        /// can set the owner and open the dialog modally. ShowDialog returns true only after OK has
        /// sent and saved.
        /// </summary>
        Window IDeviceSettings.Owner 
        {
            get { return base.Owner; }
            set { base.Owner = value; }
        }

        bool? IDeviceSettings.ShowDialog()
        {
            return base.ShowDialog();
        }

        #endregion
	}

    /// <summary>
    /// Periodic-find intervals in minutes. The values must stay equal to the combo keys and to the
    /// cases in ShowCurrentDeviceSettings and CreateCommands. Custom marks the free-entry box
    /// rather than a time; Week is 7 × 1440.
    /// </summary>
    static class PeriodicFindTime
    {
        public const int Custom = -1;
        public const int Off = 0;
        public const int Min01 = 1;
        public const int Min05 = 5;
        public const int Min15 = 15;
        public const int Min30 = 30;
        public const int Min45 = 45;
        public const int Hr01 = 60;
        public const int Hr02 = 120;
        public const int Hr04 = 240;
        public const int Hr08 = 480;
        public const int Hr12 = 720;
        public const int Day = 1440;
        public const int Week = 10080;
    }
}

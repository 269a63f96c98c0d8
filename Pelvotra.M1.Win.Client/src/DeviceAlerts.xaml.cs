/*
 * Edits which report types raise alerts for one device, plus an optional e-mail address, as a
 * dialog window. The caller sets DeviceCore before showing the window. On Loaded, DisplayAlerts
 * splits the device's pipe-separated Alerts string into checkbox states and the e-mail box. On OK,
 * GenerateStringAlert rebuilds that string from the controls, Save writes it back to the device
 * and sends the device through DeviceServiceClient.UpdateDevice, and only then is DialogResult
 * set. The fields devC and objMainLogging are shared by the load, save and error paths.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Pelvotra.M1.Core;
using System.ServiceModel;
using NLog;
using Pelvotra.M1.Configuration;
using Pelvotra.M1.Win.Client.MiveRio;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Interaction logic for DeviceAlerts.xaml
    /// </summary>
    public partial class DeviceAlerts : System.Windows.Window
    {
        /// <summary>
        /// Device being edited; read when the window loads and overwritten in its Alerts property
        /// by Save, so it must be non-null before either runs.
        /// </summary>
        private Device devC;
        private Device_Group devGroup;
        /// <summary>
        /// Taken from the client settings in the constructor and used only to record failures in
        /// Save.
        /// </summary>
        private Logger objMainLogging;

        /// <summary>
        /// Must be assigned before the window is shown, because the Loaded handler reads it once; a
        /// later assignment does not refresh the checkboxes or title.
        /// </summary>
        public Device DeviceCore
        {
            get { return devC; }
            set { devC = value; }
        }

        public DeviceAlerts()
        {
            // The image and checkbox controls referenced below are created here, so SetImages
            // cannot run before this call.
            InitializeComponent();
            objMainLogging = TMClientSettings.Logger;
            SetImages();
        }


        private void SetImages()
        {
            this.imgInfo.Source = new BitmapImage(new Uri("pack://siteoforigin:,,,/images/report_icons/Info.png"));

            this.imgIgnition.Source = new BitmapImage(new Uri("pack://siteoforigin:,,,/images/report_icons/ignition_on.png"));
            this.imgMotionAlarm.Source = new BitmapImage(new Uri("pack://siteoforigin:,,,/images/report_icons/motionalarm.png"));
            this.imgMoving.Source = new BitmapImage(new Uri("pack://siteoforigin:,,,/images/report_icons/speeding.png"));
            this.imgParked.Source = new BitmapImage(new Uri("pack://siteoforigin:,,,/images/report_icons/Parked.png"));
            this.imgPower.Source = new BitmapImage(new Uri("pack://siteoforigin:,,,/images/report_icons/lowpower.png"));
            this.imgSensor.Source = new BitmapImage(new Uri("pack://siteoforigin:,,,/images/report_icons/MotionAlarm.png"));
            this.imgSOS.Source = new BitmapImage(new Uri("pack://siteoforigin:,,,/images/report_icons/sos.png"));
            this.imgSpeed.Source = new BitmapImage(new Uri("pack://siteoforigin:,,,/images/report_icons/speeding.png"));
            this.imgStopped.Source = new BitmapImage(new Uri("pack://siteoforigin:,,,/images/report_icons/Stop.png"));
            this.imgTrip.Source = new BitmapImage(new Uri("pack://siteoforigin:,,,/images/report_icons/trip.png"));
            this.imgTripStart.Source = new BitmapImage(new Uri("pack://siteoforigin:,,,/images/report_icons/trip_start.png"));
            this.imgZone.Source = new BitmapImage(new Uri("pack://siteoforigin:,,,/images/report_icons/zone.png"));
            this.imgTiltAlarm.Source = new BitmapImage(new Uri("pack://siteoforigin:,,,/images/report_icons/tilt.png"));
            this.imgIdleAlarm.Source = new BitmapImage(new Uri("pack://siteoforigin:,,,/images/report_icons/tilt.png"));
            this.imgIdleAlarm_Copy.Source = new BitmapImage(new Uri("pack://siteoforigin:,,,/images/report_icons/idle.png"));
            this.imgDecel.Source = new BitmapImage(new Uri("pack://siteoforigin:,,,/images/report_icons/decel.png"));
            this.imgAcel.Source = new BitmapImage(new Uri("pack://siteoforigin:,,,/images/report_icons/accel.png"));

            // These icons are looked up by the report type's integer value, the same value that
            // GenerateStringAlert writes for the matching checkbox.
            this.imgCustomAlarmOn.Source = Utilities.GetImageReport((int)EReportType.CustomAlarmOn);
            this.imgCustomAlarmOff.Source = Utilities.GetImageReport((int)EReportType.CustomAlarmOff);
            this.imgScheduledDrivingOn.Source = Utilities.GetImageReport((int)EReportType.ScheduledDrivingAlarmOn);
            this.imgScheduledDrivingOff.Source = Utilities.GetImageReport((int)EReportType.ScheduledDrivingAlarmOff);

            this.imgInputOn.Source = Utilities.GetImageReport((int)EReportType.InputOn);
            this.imgInputOff.Source = Utilities.GetImageReport((int)EReportType.InputOff);
        }

        /// <summary>
        /// Save runs before DialogResult is set; if Save throws, the assignment is skipped and the
        /// dialog is not closed with a true result.
        /// </summary>
        void h_btnOk_Click(object sender, RoutedEventArgs e)
        {
            Save();
            DialogResult = true;
        }

        /// <summary>
        /// Nothing is written back; devC.Alerts keeps the value it had when the window opened.
        /// </summary>
        void h_btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private string GenerateStringAlert()
        {
            StringBuilder sb = new StringBuilder();

            // IsChecked is a nullable bool, so comparing with true treats both unchecked and
            // indeterminate as off.
            if (chkMotionAlarmAlert.IsChecked == true)
            {
                sb.Append(((int)EReportType.MotionAlarm).ToString()); sb.Append("|");
            }

            if (chkSOSAlert.IsChecked == true)
            {
                sb.Append(((int)EReportType.SOS).ToString()); sb.Append("|");

            }
            // One checkbox stands for a pair of report types, so both codes are written;
            // DisplayAlerts re-ticks the box when it finds either one.
            if (chkIgnitionAlert.IsChecked == true)
            {
                sb.Append(((int)EReportType.IgnitionOn).ToString()); sb.Append("|");
                sb.Append(((int)EReportType.IgnitionOff).ToString()); sb.Append("|");
            }
            if (chkInfoAlert.IsChecked == true)
            {
                sb.Append(((int)EReportType.Info).ToString()); sb.Append("|");
            }
            if (chkMovingAlert.IsChecked == true)
            {
                sb.Append(((int)EReportType.Moving).ToString()); sb.Append("|");
            }
            if (chkParkedAlert.IsChecked == true)
            {
                sb.Append(((int)EReportType.Parked).ToString()); sb.Append("|");
            }
            if (chkPowerAlert.IsChecked == true)
            {
                sb.Append(((int)EReportType.Power).ToString()); sb.Append("|");
            }
            // Sensor works like Ignition: both the off and on codes are written, and either one
            // ticks the box again on load.
            if (chkSensorAlert.IsChecked == true)
            {
                sb.Append(((int)EReportType.SensorOff).ToString()); sb.Append("|");
                sb.Append(((int)EReportType.SensorOn).ToString()); sb.Append("|");
            }
            // Several speed-related codes are written for this one box, but on load only the Speed
            // code ticks it again; the others match no case in DisplayAlerts and are ignored.
            if (chkSpeedAlert.IsChecked == true)
            {
                sb.Append(((int)EReportType.Speed).ToString()); sb.Append("|");
                sb.Append(((int)EReportType.SpeedStart).ToString()); sb.Append("|");
                sb.Append(((int)EReportType.SpeedEnd).ToString()); sb.Append("|");
                sb.Append(((int)EReportType.SpeedEnd).ToString()); sb.Append("|");
            }
            if (chkStoppedAlert.IsChecked == true)
            {
                sb.Append(((int)EReportType.Stopped).ToString()); sb.Append("|");
            }
            if (chkTripAlert.IsChecked == true)
            {
                sb.Append(((int)EReportType.Trip).ToString()); sb.Append("|");
            }
            if (chkTripStartAlert.IsChecked == true)
            {
                sb.Append(((int)EReportType.TripStart).ToString()); sb.Append("|");
            }
            if (chkZoneAlert.IsChecked == true)
            {
                sb.Append(((int)EReportType.Zone).ToString()); sb.Append("|");
            }
            if (chkTiltAlarm.IsChecked == true)
            {
                sb.Append(((int)EReportType.TiltAlarm).ToString()); sb.Append("|");
            }
            // Four idle codes are written; on load only IdleAlarm ticks the box, and IdleEnd,
            // IdleStart and IdlePeriodic fall through the switch without effect.
            if (chkIdleAlarm.IsChecked == true)
            {
                sb.Append(((int)EReportType.IdleAlarm).ToString()); sb.Append("|");
                sb.Append(((int)EReportType.IdleEnd).ToString()); sb.Append("|");
                sb.Append(((int)EReportType.IdleStart).ToString()); sb.Append("|");
                sb.Append(((int)EReportType.IdlePeriodic).ToString()); sb.Append("|");
            }
            if (chkAccel.IsChecked == true)
            {
                sb.Append(((int)EReportType.Accel).ToString()); sb.Append("|");
            }
            if (chkDecel.IsChecked == true)
            {
                sb.Append(((int)EReportType.Decel).ToString()); sb.Append("|");
            }
            // From here each checkbox maps to exactly one code, and the same code sets that box
            // back in DisplayAlerts.
            if (chkCustomAlarmOff.IsChecked == true)
            {
                sb.Append(((int)EReportType.CustomAlarmOff).ToString()); sb.Append("|");
            }
            if (chkCustomAlarmOn.IsChecked == true)
            {
                sb.Append(((int)EReportType.CustomAlarmOn).ToString()); sb.Append("|");
            }
            if (chkInputOn.IsChecked == true)
            {
                sb.Append(((int)EReportType.InputOn).ToString()); sb.Append("|");
            }
            if (chkInputOff.IsChecked == true)
            {
                sb.Append(((int)EReportType.InputOff).ToString()); sb.Append("|");
            }
            if (chkScheduledDrivingOn.IsChecked == true)
            {
                sb.Append(((int)EReportType.ScheduledDrivingAlarmOn).ToString()); sb.Append("|");
            }
            if (chkScheduledDrivingOff.IsChecked == true)
            {
                sb.Append(((int)EReportType.ScheduledDrivingAlarmOff).ToString()); sb.Append("|");
            }

            // The address is appended last and unvalidated; DisplayAlerts recognises it on load
            // only by the presence of "@".
            if (txtEmail.Text.Length > 0)
            {
                sb.Append(txtEmail.Text);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Restores checkbox and e-mail state from the stored string. Token order does not matter,
        /// and duplicate codes just tick the same box again. Controls are only set to checked,
        /// never cleared, so this relies on the form's default unchecked state.
        /// </summary>
        private void DisplayAlerts(Device dev)
        {
            if (dev.Alerts != null && devC.Alerts.Length > 0)
            {
                // RemoveEmptyEntries drops the empty piece after a trailing "|", so "5|7|" yields
                // two tokens, not three.
                string[] alerts = devC.Alerts.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

                foreach (string alert in alerts)
                {
                    try
                    {
                        // Any token containing "@" is taken as the e-mail address and skips
                        // integer parsing; if several appear, the last one wins.
                        if (alert.Contains("@"))
                        {
                            txtEmail.Text = alert;
                            continue;
                        }

                        // A token that is neither an address nor an integer makes int.Parse throw;
                        // the empty catch below drops that token and continues with the next.
                        int al = int.Parse(alert);
                        // Integers that match no case here, including unknown values, leave every
                        // control unchanged because the switch has no default.
                        switch ((EReportType)al)
                        {
                            case EReportType.Info:
                                chkInfoAlert.IsChecked = true;
                                break;

                            case EReportType.IgnitionOn:
                            case EReportType.IgnitionOff:
                                chkIgnitionAlert.IsChecked = true;
                                break;

                            case EReportType.MotionAlarm:
                                chkMotionAlarmAlert.IsChecked = true;
                                break;

                            case EReportType.Moving:
                                chkMovingAlert.IsChecked = true;
                                break;

                            case EReportType.Parked:
                                chkParkedAlert.IsChecked = true;
                                break;

                            case EReportType.Power:
                                chkPowerAlert.IsChecked = true;
                                break;

                            case EReportType.SensorOff:
                            case EReportType.SensorOn:
                                chkSensorAlert.IsChecked = true;
                                break;

                            case EReportType.SOS:
                                chkSOSAlert.IsChecked = true;
                                break;

                            case EReportType.Speed:
                                chkSpeedAlert.IsChecked = true;
                                break;

                            case EReportType.Stopped:
                                chkStoppedAlert.IsChecked = true;
                                break;

                            case EReportType.Trip:
                                chkTripAlert.IsChecked = true;
                                break;

                            case EReportType.TripStart:
                                chkTripStartAlert.IsChecked = true;
                                break;

                            case EReportType.Zone:
                                chkZoneAlert.IsChecked = true;
                                break;

                            case EReportType.TiltAlarm:
                                chkTiltAlarm.IsChecked = true;
                                break;

                            case EReportType.IdleAlarm:
                                chkIdleAlarm.IsChecked = true;
                                break;

                            case EReportType.Accel:
                                chkAccel.IsChecked = true;
                                break;

                            case EReportType.Decel:
                                chkDecel.IsChecked = true;

                                break;
                            case EReportType.CustomAlarmOn:
                                chkCustomAlarmOn.IsChecked = true;
                                break;
                            case EReportType.CustomAlarmOff:
                                chkCustomAlarmOff.IsChecked = true;
                                break;
                            case EReportType.InputOn:
                                chkInputOn.IsChecked = true;
                                break;
                            case EReportType.InputOff:
                                chkInputOff.IsChecked = true;
                                break;
                            case EReportType.ScheduledDrivingAlarmOn:
                                chkScheduledDrivingOn.IsChecked = true;
                                break;
                            case EReportType.ScheduledDrivingAlarmOff:
                                chkScheduledDrivingOff.IsChecked = true;
                                break;
                        }
                    }
                    catch (Exception)
                    {
                    }

                }

            }

        }

        /// <summary>
        /// Rebuilds the alert string, stores it on devC, and sends the whole device to the device
        /// service. Any failure, including a null devC, is logged with message and stack trace and
        /// rethrown to the caller.
        /// </summary>
        private void Save()
        {
            try
            {
                string strAlerts = GenerateStringAlert();
                // The device object is changed before the service call, so if the call fails the
                // caller's Device already holds the new string.
                devC.Alerts = strAlerts;
                EndpointAddress endpoint = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                EndpointAddress endpointBusiness = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);
                // Binding for the device service call: MTOM message encoding, UTF-8 text, and the
                // system's default web proxy.
                BasicHttpBinding binding = new BasicHttpBinding();
                binding.MessageEncoding = WSMessageEncoding.Mtom;
                binding.UseDefaultWebProxy = true;
                binding.TextEncoding = System.Text.Encoding.UTF8;
                // 655360 bytes is 640 KB. With the binding's buffered transfer, WCF requires
                // MaxBufferSize and MaxReceivedMessageSize to be equal, so both are set to the
                // same value.
                binding.MaxBufferSize = 655360;
                binding.MaxReceivedMessageSize = 655360L;

                BasicHttpBinding dlbinding = new BasicHttpBinding();
                dlbinding.MessageEncoding = WSMessageEncoding.Mtom;
                dlbinding.UseDefaultWebProxy = true;
                dlbinding.TextEncoding = System.Text.Encoding.UTF8;
                dlbinding.MaxBufferSize = 655360;
                dlbinding.MaxReceivedMessageSize = 655360L;

                // The client is built from the core service address and the binding above.
                DeviceServiceClient deviceService = new DeviceServiceClient(binding, endpoint);
                deviceService.UpdateDevice(devC);
            }
            catch (Exception exc)
            {
                objMainLogging.Error("An error occured while saving alert settings: " + exc.Message + exc.StackTrace);
                // Rethrowing makes h_btnOk_Click skip setting DialogResult, so a failed save does
                // not report success.
                throw exc;
            }
        }

        /// <summary>
        /// Runs once when the window is shown and only populates the form if DeviceCore was set
        /// beforehand.
        /// </summary>
        void h_DeviceAlerts_Loaded(object sender, RoutedEventArgs e)
        {
            Utilities.SetLanguageResource(this, string.Empty);

            if (devC != null)
            {
                // The title is the "DeviceAlerts" resource text, a colon, then the device name.
                // For example, resource "R" and name "Van 12" give "R:Van 12". FindResource throws
                // if the key is absent.
                this.Title = this.FindResource("DeviceAlerts") + ":" + devC.Name;
                DisplayAlerts(devC);
            }

        }
    }
}

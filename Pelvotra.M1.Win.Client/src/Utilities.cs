using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using Pelvotra.M1.Core;
using Pelvotra.M1.Win.Client.MiveRio;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Helpers the windows share: language resources, report icons, the outbox, mail, input checks and
    /// formatting.
    /// </summary>
    public static partial class Utilities
    {
        /// <summary>
        /// The icon type of a report, as MainReportDisplay works it out: a moving report (12) gets the code of its
        /// direction, 120 (N) through 127 (NW) clockwise (SO, O, NO read as SW, W, NW); any other type, or an
        /// unknown direction, keeps its type. A report whose location report did not come along counts as moving
        /// (the callers ask it for moving reports).
        /// </summary>
        public static int TransformType(MainReport mainReport)
        {
            int nType = mainReport.LocationReport != null ? mainReport.LocationReport.Type : (int)EReportType.Moving;
            if (nType != (int)EReportType.Moving)
            {
                return nType;
            }

            switch (mainReport.Direction)
            {
                case "N": return 120;
                case "NE": return 121;
                case "E": return 122;
                case "SE": return 123;
                case "S": return 124;
                case "SW": case "SO": return 125;
                case "W": case "O": return 126;
                case "NW": case "NO": return 127;
                default: return nType;
            }
        }

        /// <summary>
        /// Device commands joined for sending as the device settings join them: up to four per message, each ended
        /// by ">"; null when there are none.
        /// </summary>
        public static string[] CombineCommands(System.Collections.ArrayList aCommands)
        {
            List<string> lstMessages = new List<string>();
            StringBuilder sbCommand = new StringBuilder();
            int i = 0;
            for (int r = 0; r < aCommands.Count; r++)
            {
                sbCommand.Append(aCommands[r].ToString() + ">");
                i++;

                if (i >= 4 || r == (aCommands.Count - 1))
                {
                    lstMessages.Add(sbCommand.ToString());
                    sbCommand.Clear();
                    i = 0;
                }
            }

            return lstMessages.Count == 0 ? null : lstMessages.ToArray();
        }

        /// <summary>Whether typed text is digits only.</summary>
        public static bool AreAllValidNumericChars(string sText)
        {
            return sText.All(char.IsDigit);
        }

        /// <summary>
        /// Where a map opens, from the PC's settings: no table of country positions ships with the client, so the
        /// map opens on the meridian of the PC's time zone.
        /// </summary>
        public static GMap.NET.PointLatLng GetCoordinatesCurrentCountryPCSettings()
        {
            return new GMap.NET.PointLatLng(0, TimeZoneInfo.Local.BaseUtcOffset.TotalHours * 15.0);
        }

        /// <summary>Whether typed text can be part of "lat,lng" coordinates.</summary>
        public static bool IsCoordinateCharacter(string sText)
        {
            return sText.All(c => char.IsDigit(c) || c == '.' || c == ',' || c == '-' || c == ' ');
        }

        /// <summary>
        /// A point on the rim of a circle zone: the point <paramref name="dRadiusKm"/> km due east of the centre.
        /// </summary>
        public static GMap.NET.PointLatLng ComputeZoneCircle(double dRadiusKm, GMap.NET.PointLatLng center)
        {
            const double kEarthRadiusKm = 6371.0;
            double dLng = dRadiusKm / (kEarthRadiusKm * Math.Cos(center.Lat * Math.PI / 180.0)) * 180.0 / Math.PI;
            return new GMap.NET.PointLatLng(center.Lat, center.Lng + dLng);
        }

        /// <summary>
        /// Sizes a circle zone for the map's current zoom: its radius in pixels is the distance from its centre to its rim.
        /// </summary>
        public static void UpdateCircle(PelvotraControl.CircleZone circle, GMap.NET.WindowsPresentation.GMapControl map)
        {
            Point pCenter = map.FromLatLngToLocal(circle.Center);
            Point pBound = map.FromLatLngToLocal(circle.Bound);
            double dRadius = Math.Sqrt(Math.Pow(pBound.X - pCenter.X, 2) + Math.Pow(pBound.Y - pCenter.Y, 2));

            circle.Width = circle.Height = dRadius * 2;
            GMap.NET.WindowsPresentation.GMapMarker marker = circle.Tag as GMap.NET.WindowsPresentation.GMapMarker;
            if (marker != null)
            {
                marker.Offset = new Point(-dRadius, -dRadius);
            }
        }

        [Flags]
        public enum InternetConnectionState_e : int
        {
            INTERNET_CONNECTION_MODEM = 0x1,
            INTERNET_CONNECTION_LAN = 0x2,
            INTERNET_CONNECTION_PROXY = 0x4,
            INTERNET_RAS_INSTALLED = 0x10,
            INTERNET_CONNECTION_OFFLINE = 0x20,
            INTERNET_CONNECTION_CONFIGURED = 0x40
        }

        /// <summary>Windows' connectivity check (wininet); not present off Windows.</summary>
        [DllImport("wininet.dll", CharSet = CharSet.Auto)]
        public static extern bool InternetGetConnectedState(ref InternetConnectionState_e lpdwFlags, int dwReserved);

        private static readonly Random objRandom = new Random();

        public static string AssemblyCompanyName
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
                return attributes.Length == 0 ? string.Empty : ((AssemblyCompanyAttribute)attributes[0]).Company;
            }
        }

        /// <summary>The folder of the running client.</summary>
        public static string GetCurrentPath()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        /// <summary>
        /// Puts the language dictionary (Languages/lang.*.xaml beside the client) into the element's
        /// resources in place of the one it had, as Login does; an empty name takes the selected language.
        /// </summary>
        public static void SetLanguageResource(FrameworkElement element, string sResourceFile)
        {
            if (string.IsNullOrEmpty(sResourceFile))
                sResourceFile = StaticFields.LanguageSelected;
            if (string.IsNullOrEmpty(sResourceFile))
                return;

            ResourceDictionary resource = LoadLanguageResource(sResourceFile);
            if (resource == null)
                return;

            resource.Source = new Uri(string.Format("pack://siteoforigin:,,,/languages/{0}", sResourceFile));

            for (int i = element.Resources.MergedDictionaries.Count - 1; i >= 0; i--)
            {
                ResourceDictionary res = element.Resources.MergedDictionaries[i];
                if (res.Source != null && Path.GetFileName(res.Source.ToString()).StartsWith("lang"))
                    element.Resources.MergedDictionaries.RemoveAt(i);
            }
            element.Resources.MergedDictionaries.Add(resource);
        }

        /// <summary>A language file of the Languages folder beside the program, or null when it is not there.</summary>
        public static ResourceDictionary LoadLanguageResource(string sResourceFile)
        {
            string sFile = Path.Combine(Path.Combine(GetCurrentPath(), "Languages"), sResourceFile);
            if (!File.Exists(sFile))
                return null;

            using (FileStream stream = new FileStream(sFile, FileMode.Open, FileAccess.Read))
            {
                return (ResourceDictionary)XamlReader.Load(stream);
            }
        }

        /// <summary>The icon of a report type (EReportType), under images/report_icons as the screens name them.</summary>
        public static string GetImageReportPath(int nReportType)
        {
            string sIcon;
            switch ((EReportType)nReportType)
            {
                case EReportType.Trip: sIcon = "trip.png"; break;
                case EReportType.TripStart: sIcon = "trip_start.png"; break;
                case EReportType.MotionAlarm: sIcon = "motionalarm.png"; break;
                case EReportType.Power: sIcon = "lowpower.png"; break;
                case EReportType.IgnitionOn:
                case EReportType.IgnitionOff: sIcon = "ignition_on.png"; break;
                case EReportType.SensorOn:
                case EReportType.SensorOff: sIcon = "MotionAlarm.png"; break;
                case EReportType.SOS: sIcon = "sos.png"; break;
                case EReportType.Speed:
                case EReportType.Moving: sIcon = "speeding.png"; break;
                case EReportType.Stopped: sIcon = "Stop.png"; break;
                case EReportType.Parked: sIcon = "Parked.png"; break;
                case EReportType.Zone: sIcon = "zone.png"; break;
                case EReportType.TiltAlarm: sIcon = "tilt.png"; break;
                case EReportType.IdleAlarm: sIcon = "idle.png"; break;
                case EReportType.Accel: sIcon = "accel.png"; break;
                case EReportType.Decel: sIcon = "decel.png"; break;
                default: sIcon = "Info.png"; break;
            }
            return "/images/report_icons/" + sIcon;
        }

        public static BitmapImage GetImageReport(int nReportType)
        {
            return new BitmapImage(new Uri("pack://siteoforigin:,,," + GetImageReportPath(nReportType)));
        }

        /// <summary>Icons are at most 48 x 48 pixels.</summary>
        public static bool IsImageFileIconSizeOk(string sFileName)
        {
            BitmapFrame frame = BitmapFrame.Create(new Uri(Path.GetFullPath(sFileName)), BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
            return frame.PixelWidth <= 48 && frame.PixelHeight <= 48;
        }

        /// <summary>
        /// Sends commands to a device by SMS as the device settings do: through the modem the device is assigned
        /// to (its sender number), one outbox message per command.
        /// </summary>
        public static void SendCommand(Pelvotra.M1.Core.Device device, string[] sCommands)
        {
            BasicHttpBinding bindingCore = new BasicHttpBinding();
            bindingCore.MessageEncoding = WSMessageEncoding.Mtom;
            bindingCore.UseDefaultWebProxy = true;
            bindingCore.TextEncoding = Encoding.UTF8;
            bindingCore.MaxBufferSize = 655360;
            bindingCore.MaxReceivedMessageSize = 655360;

            MiveRio.RL_Modem_Device_ServiceClient wsCoreRLModemDevice = new MiveRio.RL_Modem_Device_ServiceClient(bindingCore, new EndpointAddress(StaticFields.ServiceCoreHostAddress));

            string value = wsCoreRLModemDevice.GetCurrentModemAssignment(device.ID, StaticFields.UserID);
            if (value != null)
            {
                string sSender = (value.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries))[1];

                foreach (string sCmd in sCommands)
                {
                    SendToOutbox(new OutboundSMS
                    {
                        DateCreated = DateTime.Now,
                        User_ID = StaticFields.UserID,
                        Sender = sSender,
                        MessageText = sCmd,
                        Destination = device.Mobile_No,
                        Status = 0,
                        RetryNo = 0
                    });
                }
            }
        }

        /// <summary>Queues a message for a device in the server's outbox (MsgService.InsertOutboundSMS).</summary>
        public static void SendToOutbox(OutboundSMS sms)
        {
            BasicHttpBinding binding = TMBasicHttpBinding.Create();
            binding.MessageEncoding = WSMessageEncoding.Mtom;
            binding.TextEncoding = Encoding.UTF8;
            binding.MaxReceivedMessageSize = Int32.MaxValue;
            TMMsgService client = new TMMsgService(binding, new EndpointAddress(StaticFields.ServiceCoreHostAddress));
            client.InsertOutboundSMS(sms.MessageText, sms.Sender, sms.Destination, sms.User_ID ?? StaticFields.UserID);
            client.Close();
        }

        public static bool SendEmailMessage(string sTo, string sFrom, string sSubject, string sBody, string sUsername, string sPassword, string sSmtpServer, int nPort)
        {
            try
            {
                using (MailMessage message = new MailMessage(sFrom, sTo, sSubject, sBody))
                using (SmtpClient smtp = new SmtpClient(sSmtpServer, nPort))
                {
                    if (!string.IsNullOrEmpty(sUsername))
                        smtp.Credentials = new NetworkCredential(sUsername, sPassword);
                    smtp.Send(message);
                }
                return true;
            }
            catch (Exception ex)
            {
                TMClientSettings.Logger.Error("Utilities.SendEmailMessage: " + ex.Message);
                return false;
            }
        }

        /// <summary>The system proxy, with the logged Windows user's credentials.</summary>
        public static IWebProxy GetProxy(HttpWebRequest request)
        {
            IWebProxy proxy = WebRequest.GetSystemWebProxy();
            proxy.Credentials = CredentialCache.DefaultCredentials;
            return proxy;
        }

        public static List<int> BaudRateList()
        {
            return new List<int> { 1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200 };
        }

        public static string RandomString(int nLength)
        {
            const string sChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            StringBuilder sb = new StringBuilder(nLength);
            lock (objRandom)
                for (int i = 0; i < nLength; i++)
                    sb.Append(sChars[objRandom.Next(sChars.Length)]);
            return sb.ToString();
        }

        /// <summary>The text of the page's title element.</summary>
        public static string GetTitle(string sHtml)
        {
            Match m = Regex.Match(sHtml ?? string.Empty, @"<title>\s*(.*?)\s*</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            return m.Success ? m.Groups[1].Value : string.Empty;
        }

        /// <summary>A device's time text ("h:m:s", "hh:mm") as hh:mm:ss, which TimeSpan.Parse reads.</summary>
        public static string TripTimeFormat(string sTime)
        {
            string[] parts = (sTime ?? string.Empty).Trim().Split(':');
            int h = parts.Length > 0 && parts[0].Length > 0 ? int.Parse(parts[0]) : 0;
            int m = parts.Length > 1 ? int.Parse(parts[1]) : 0;
            int s = parts.Length > 2 ? (int)double.Parse(parts[2], StaticFields.EnglishCultureInfo) : 0;
            return string.Format("{0:00}:{1:00}:{2:00}", h, m, s);
        }
    }
}

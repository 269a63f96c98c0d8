/*
 * Part of a Windows service that takes in device reports: it defines the numeric event ids used in
 * its logs, filters harsh acceleration and deceleration reports that repeat within a time window,
 * and turns location reports into JSON messages published to up to two RabbitMQ brokers. The
 * connection builders overwrite the static broker settings from app config, including exchange,
 * routing key and auth token, so they must run before any publish for those settings to take
 * effect. Publishing goes through the channel fields, and each broker is skipped while its channel
 * is null. Smaller helpers find the English language file, convert zone-local times to UTC, check
 * a fixed licence expiry and dispose the service's components.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.IO.Ports;
using System.ServiceProcess;
using System.Timers;
using System.Globalization;
using NLog;
using NLog.Targets;
using System.Configuration.Install;
using System.Configuration;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Pelvotra.M1.Core;
using RabbitMQ.Client;

namespace Pelvotra.M1.Gateway.GPRSServer
{
    /// <summary>
    /// Event ids grouped by kind: 1xxx service status, 2xxx info, 3xxx errors, 4xxx message
    /// handling, 5xxx downloads, 9xxx system errors and 6xxxx packet validation, with 666 for a
    /// fatal error.
    /// </summary>
    public struct ConstantsEventsIDs
    {
        // MAIN erros
        public const int FatalErrorOccured = 666;
        // ERRORS = 3000 available
        public const int ErrorConnectDB = 3001;
        public const int NoComPortFound = 3002;
        public const int NoModemFound = 3003;
        public const int SetModemMemoryError = 3004;
        public const int NotificationSettingsNull = 3005;
        public const int ErrorSendingSMS = 3020;
        public const int ErrorReadingSMS = 3021;
        public const int ErrorInsertDB = 3010;
        public const int ErrorUpdateDB = 3011;
        public const int ErrorDeleteDB = 3012;
        public const int ErrorSendingEmail = 3013;
        public const int ErrorMultipleFW = 3019;
        public const int GPRSStartError = 3020;
        public const int GPRSClientError=3025;
        // INFO = 2000 available
        public const int ModemFound = 2002;
        public const int DBConnectionOK = 2001;
        public const int ProcessingOutbox = 2003;
        public const int ModemFoundInactive = 2004;
        public const int GPRSStart = 2010;
        public const int GPRSConnectionEstablished=2015;
        public const int GPRSClientDisconnection=2014;
        public const int GPRSClientReject=2016;
        public const int GPRSSetAsModem = 2013;
        public const int GPRSFWSet = 2019;
        // SERVICE STATUS = 1000 available
        public const int LogInitialized = 1010;
        public const int TryDBConnection = 1011;
        public const int PortChecking = 1012;
        public const int ClearingModem = 1013;
        public const int SetModemMemory = 1014;
        public const int LoadingLanguage = 1015;
        public const int DetectingModemStarted = 1016;
        public const int DetectingModemFinished = 1017;
        public const int ServiceStarting = 1100;
        public const int ServiceStarted = 1001;
        public const int ServiceStopping = 1200;
        public const int ServiceStopped = 1002;
        // OPERATION STATUS = 4000 available
        public const int MessageReceived = 4001;
        public const int MessageSending = 4002;
        public const int MessageSent = 4003;
        public const int MessageDumped = 4005;
        public const int MessageProcessed = 4004;
        public const int MessageProcessingError = 4010;
        // OK status
        public const int GeneralOK = 1000;
        // SYS errors
        public const int SysErrorSendingSMS = 9001;
        // downloading something
        public const int UpdatesDownload = 5001;
        public const int UpdatesDownloadFinished = 5002;

        //4 GPRS packet validations
        public const int InvalidPacket = 60001;
        public const int InvalidM2MPacket = 60002;
    }

    internal partial class TMGprs : ServiceBase
    {
        // Numbers of the log lines and system log rows the data handler writes
        private const int MESSAGE_RECEIVED = ConstantsEventsIDs.MessageReceived;
        private const int MESSAGE_PROCESSED = ConstantsEventsIDs.MessageProcessed;
        private const int MESSAGE_ACK = ConstantsEventsIDs.MessageSent;
        private const int BAD_M1DATA = ConstantsEventsIDs.MessageDumped;
        private const int LINQ_ERROR = ConstantsEventsIDs.ErrorInsertDB;
        private const int _SYSLOG_MESSAGE_PROCESSED = ConstantsEventsIDs.MessageProcessed;
        private const int _SYSLOG_BAD_BYTES = ConstantsEventsIDs.InvalidPacket;

        private static string _ltfrbDateTimeFormat = "yyyy-MM-dd HH:mm:ss";
        /// <summary>
        /// Used by PublishMessage as the zone when a device has none; while it stays null, only
        /// devices with their own TimeZone get published.
        /// </summary>
        private static string _ltfrbDefaultDateTimeZone = null;

        #region RabbitMQ variables
        /// <summary>
        /// Defaults that stand until GetMQConnection and GetMQConnection2 replace them with app
        /// settings.
        /// </summary>
        private static string _exchangeName = "m1fe_reports";
        private static string _queueName = "zone_in_queue";
        private static string _routingKey = "zone_in";
        private static string _exchangeName2 = "m1fe_reports";
        private static string _queueName2 = "zone_in_queue";
        private static string _routingKey2 = "zone_in";
        
        //Skip FW file check
        private static bool _skipFWFileCheck = false;

        private static string _mqUser = "guest";
        private static string _mqPass = "guest";
        private static string _mqVHost = "/";
        private static string _mqHostName = "localhost";
        private static string _mqPort = "5672";
        private static string _authToken = "";

        private static string _mq2User = "guest";
        private static string _mq2Pass = "guest";
        private static string _mq2VHost = "/";
        private static string _mq2HostName = "localhost";
        private static string _mq2Port = "5672";
        private static string _authToken2 = "";
        #endregion

        // process new location report
        // check if accel decel is valid configuration and is not ignored by timerange
        bool accelDecelValidTimerangeCheck(LocationReport lr, LINQ_SQL_CoreDataContext DBcore_Local)
        {
            // A report with no actual time cannot be placed in a window, so it is rejected
            // outright.
            if (lr == null || lr.DateTime_Actual == null)
            {
                return false;
            }
            // if not set, just bypass this check
            if (_accelDecelIgnoredTimerangeSec == 0)
            {
                return true;
            }

            var vd = lr.Device_ID;
            // The cache step runs only for a real device id; a null or zero id skips it and goes
            // straight to the database count.
            if (vd != null && lr.Device_ID != 0)
            {
                // The cache key joins the harsh accel/decel prefix with the report type, so
                // acceleration and deceleration are tracked apart for each device.
                var cachedReport = reportCache.GetReport((int)lr.Device_ID, ReportCache.CURRENT_HARSH_ACCEL_DECEL_TYPE + lr.Type);
                if (cachedReport != null)
                {
                    // Distance in either direction, so a late report that is older than the cached
                    // one is also caught. For example, with a 60 s window, a cached 10:00:00 and a
                    // new 10:00:30, the difference is 30 and the report is rejected.
                    var timeDiff = Math.Abs(((DateTime)lr.DateTime_Actual).Subtract((DateTime)cachedReport.DateTime_Actual).TotalSeconds);
                    // ignored by timerange, return false
                    if (timeDiff < _accelDecelIgnoredTimerangeSec)
                    {
                        return false;
                    }
                }
                // Reached only when no cached report falls inside the window; the cache keeps
                // whichever report is newer.
                reportCache.CacheIfNewer(lr, ReportCache.CURRENT_HARSH_ACCEL_DECEL_TYPE + lr.Type);
            }

            try
            {
                var ld = (DateTime)lr.DateTime_Actual;
                // The window runs from window-seconds before to window-seconds after the report
                // time. With 60 s and 10:00:30 it spans 10:00:30 − 60 s = 09:59:30 through
                // 10:01:30, and BETWEEN includes both ends.
                var oldestDate = ld.AddSeconds(-1 * _accelDecelIgnoredTimerangeSec);
                var nearestDate = ld.AddSeconds(_accelDecelIgnoredTimerangeSec);
                var oldDateStr = oldestDate.ToString("yyyy-MM-dd HH:mm:ss");
                var nearDateStr = nearestDate.ToString("yyyy-MM-dd HH:mm:ss");
                // The {n} placeholders of ExecuteQuery are sent as query parameters, in the order
                // given after the SQL text.
                string sql = "SELECT count(ID) from LocationReport WHERE Device_ID = {0} AND DateTime_Actual Between {1} AND {2} AND Type={3}";
                int result = DBcore_Local.ExecuteQuery<int>(sql, lr.Device_ID, oldDateStr, nearDateStr, lr.Type).FirstOrDefault();
                // The report is valid only if no stored report of the same device and type falls
                // inside the window.
                return result == 0;
            }
            catch (Exception ex)
            {
                // A failed query is logged and the report is let through, not dropped.
                objMainLogging.Error("Error occurred while checking valid accel decel time range: " + ex.Message);
            }
            return true;
        }

        /* HELPERS */
        private LanguageFile getEnglishLanguageFile()
        {
            // With no language files listed there is nothing to match, so null is returned.
            if (fiLanguages == null)
            {
                return null;
            }
            try
            {
                foreach (FileInfo fi in fiLanguages)
                {
                    // The name is upper-cased before the check, so any casing of "english"
                    // matches. The first such file whose full path equals a loaded LanguageFile's
                    // FilePath is returned.
                    if (fi.Name.ToUpper().Contains("ENGLISH"))
                    {
                        foreach (LanguageFile sLF in StaticLanguageFiles)
                        {
                            if (sLF.FilePath == fi.FullName)
                            {
                                return sLF;
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // On error, or when nothing matches, the result is null, so callers must handle a
                // missing English file.
                objMainLogging.Error("An error occured while getting english language file. " + ex.Message + " " + ex.StackTrace);
            }
            return null;
        }


        /// <summary>
        /// Reads a non-Local DateTime as wall-clock time in the named tz-database zone and returns
        /// the same instant as UTC. With a +08:00 zone, 08:00 becomes 00:00 UTC. An unknown zone id
        /// makes the Tzdb lookup throw.
        /// </summary>
        public static DateTime InZone(DateTime dateTime, string timezone)
        {
            // Local-kind values are returned unconverted.
            if (dateTime.Kind == DateTimeKind.Local) return dateTime;

            var zone = NodaTime.DateTimeZoneProviders.Tzdb[timezone];
            var localTime = NodaTime.LocalDateTime.FromDateTime(dateTime);
            // Lenient mapping never throws on clock changes: a time in a spring-forward gap is
            // shifted forward by the gap, and an ambiguous autumn time takes the earlier offset.
            var zoned = localTime.InZoneLeniently(zone);
            var utcTime = zoned.ToInstant();
            var utcZoned = utcTime.InUtc();
            var utcDatetime = utcZoned.ToDateTimeUtc();
            return utcDatetime;
        }

        /// <summary>
        /// Builds one JSON envelope for a report and sends it to each broker whose channel is open.
        /// Without an actual time or any usable zone, nothing is sent.
        /// </summary>
        private void PublishMessage(Device device, LocationReport lr)
        {
            string timeZone = _ltfrbDefaultDateTimeZone;
            if (!string.IsNullOrEmpty(device.TimeZone))
            {
                timeZone = device.TimeZone;
            }

            if (lr.DateTime_Actual == null)
                return;
            if (string.IsNullOrEmpty(timeZone))
                return;

            var imei = device.IMEI;
            string timeStamp = "";

            // Generated_Utc is taken as already UTC; only the device's local actual time goes
            // through InZone.
            if (lr.Generated_Utc != null)
            {
                timeStamp = ((DateTime)lr.Generated_Utc).ToString("yyyy-MM-dd HH:mm:ss");
            }
            else {
                timeStamp = InZone((DateTime)lr.DateTime_Actual, timeZone).ToString("yyyy-MM-dd HH:mm:ss");
            }

            string latitude = "", longitude = "";

            // Coordinates come from the first non-empty collection in the order main, compact M2M,
            // trip. If all are empty, latitude and longitude stay empty strings.
            if (lr.MainReports.Count > 0)
            {
                var rep = lr.MainReports.FirstOrDefault();
                if (rep != null) {
                    latitude = rep.Latitude;
                    longitude = rep.Longitude;
                }
            }
            else if (lr.M2M_ReportCompacts.Count > 0)
            {
                var rep = lr.M2M_ReportCompacts.FirstOrDefault();
                if (rep != null)
                {
                    latitude = rep.Latitude.ToString();
                    longitude = rep.Longitude.ToString();
                }
            }
            else if (lr.TripReports.Count > 0)
            {
                var rep = lr.TripReports.FirstOrDefault();
                if (rep != null)
                {
                    //Trips use end_latitude/end_longitude
                    latitude = rep.End_Latitude;
                    longitude = rep.End_Longitude;
                }
            }

            var jobjLocation = new JObject();
            jobjLocation["version"] = "1.2";
            jobjLocation["carId"] = "";
            jobjLocation["deviceId"] = device.ID;
            jobjLocation["IMEI"] = imei;
            jobjLocation["timeStamp"] = timeStamp;
            jobjLocation["latitude"] = latitude;
            jobjLocation["longitude"] = longitude;
            jobjLocation["description"] = "";
            // The whole report is serialized under "data", so every public property of
            // LocationReport becomes part of the message.
            jobjLocation["data"] = JObject.FromObject(lr);

            if (_mqChannel != null)
            {
                // Each broker gets its own token. The same JObject is changed before the second
                // send, so the first body must be serialized before that change, as done here.
                jobjLocation["AUTHTOKEN"] = _authToken;
                string messageBodyString = JsonConvert.SerializeObject(jobjLocation);
                // The log line gets a masked copy, so the token is never written to the MQ log.
                objMQLogging.Info(maskAuthToken(jobjLocation));
                byte[] messageBodyBytes = Encoding.UTF8.GetBytes(messageBodyString);

                //Send message
                //to MQ1
                PublishMessage(messageBodyBytes, _routingKey);

            }

            if(_mq2Channel != null)
            {
                jobjLocation["AUTHTOKEN"] = _authToken2;
                string messageBodyString2 = JsonConvert.SerializeObject(jobjLocation);
                objMQLogging.Info(maskAuthToken(jobjLocation));
                byte[] messageBodyBytes2 = Encoding.UTF8.GetBytes(messageBodyString2);

                PublishMessage2(messageBodyBytes2, _routingKey2);
            }

        }

        private static string maskAuthToken(JObject message)
        {
            // The deep clone keeps the caller's object unchanged, so the real token still goes
            // into the published body.
            var logged = (JObject)message.DeepClone();
            logged["AUTHTOKEN"] = "***";
            return JsonConvert.SerializeObject(logged);
        }

        
        private void PublishMessage(byte[] messageBodyBytes, string routingKey)
        {
            // parameter for publishing a message
            if (_mqChannel != null)
            {
                RabbitMQ.Client.IBasicProperties basicProperties = _mqChannel.CreateBasicProperties();
                basicProperties.ContentType = "text/plain";
                // Delivery mode 2 marks the message persistent, so a durable queue keeps it across
                // a broker restart.
                basicProperties.DeliveryMode = 2;//persistent
                _mqChannel.BasicPublish(_exchangeName, routingKey, basicProperties, messageBodyBytes);
            }
        }

        private void PublishMessage2(byte[] messageBodyBytes, string routingKey)
        {
            // parameter for publishing a message
            if (_mq2Channel != null)
            {
                RabbitMQ.Client.IBasicProperties basicProperties = _mq2Channel.CreateBasicProperties();
                basicProperties.ContentType = "text/plain";
                basicProperties.DeliveryMode = 2;//persistent
                _mq2Channel.BasicPublish(_exchangeName2, routingKey, basicProperties, messageBodyBytes);
            }
        }


        private static RabbitMQ.Client.IConnection GetMQConnection()
        {
            // Every key must exist in app settings: a missing one gives null, and ToString on it
            // throws. A non-numeric mq_port makes Convert.ToInt32 throw before any connection is
            // tried.
            _mqUser = ConfigurationManager.AppSettings["mq_user"].ToString();
            _mqPass = ConfigurationManager.AppSettings["mq_pass"].ToString();
            _mqVHost = ConfigurationManager.AppSettings["mq_vhost"].ToString();
            _mqHostName = ConfigurationManager.AppSettings["mq_hostname"].ToString();
            _mqPort = ConfigurationManager.AppSettings["mq_port"].ToString();
            // These static fields are read later by PublishMessage and PublishMessage(byte[],
            // string), which is why this method has to run before publishing.
            _exchangeName = ConfigurationManager.AppSettings["mq_exchangename"].ToString();
            _queueName = ConfigurationManager.AppSettings["mq_queuename"].ToString();
            _routingKey = ConfigurationManager.AppSettings["mq_routingkey"].ToString();
            _authToken = ConfigurationManager.AppSettings["mq_authtoken"].ToString();

            var mqFactory = new RabbitMQ.Client.ConnectionFactory() { UserName = _mqUser, Password = _mqPass, VirtualHost = _mqVHost, HostName = _mqHostName, Port = Convert.ToInt32(_mqPort) };
            RabbitMQ.Client.IConnection mqConnection = mqFactory.CreateConnection();
            return mqConnection;
        }

        /// <summary>
        /// Same as GetMQConnection but for the second broker, from the mq2_ keys, and with the same
        /// exceptions for missing keys or a bad port.
        /// </summary>
        private static RabbitMQ.Client.IConnection GetMQConnection2()
        {
            _mq2User = ConfigurationManager.AppSettings["mq2_user"].ToString();
            _mq2Pass = ConfigurationManager.AppSettings["mq2_pass"].ToString();
            _mq2VHost = ConfigurationManager.AppSettings["mq2_vhost"].ToString();
            _mq2HostName = ConfigurationManager.AppSettings["mq2_hostname"].ToString();
            _mq2Port = ConfigurationManager.AppSettings["mq2_port"].ToString();
            _exchangeName2 = ConfigurationManager.AppSettings["mq2_exchangename"].ToString();
            _queueName2 = ConfigurationManager.AppSettings["mq2_queuename"].ToString();
            _routingKey2 = ConfigurationManager.AppSettings["mq2_routingkey"].ToString();
            _authToken2 = ConfigurationManager.AppSettings["mq2_authtoken"].ToString();

            var mq2Factory = new RabbitMQ.Client.ConnectionFactory() { UserName = _mq2User, Password = _mq2Pass, VirtualHost = _mq2VHost, HostName = _mq2HostName, Port = Convert.ToInt32(_mq2Port) };
            RabbitMQ.Client.IConnection mq2Connection = mq2Factory.CreateConnection();
            return mq2Connection;
        }

        private void closeMQConnection()
        {
            // Each channel is closed before its own connection, so the channel close is sent on a
            // connection that is still open. The fields are not cleared afterwards.
            if (_mqChannel != null)
            {
                // Reply code 200 marks a normal close to the broker.
                _mqChannel.Close(200, "Goodbye");//RabbitMQ.Util.Constants.ReplySuccess = 200
            }

            if (_mqConnection != null)
            {
                _mqConnection.Close();
            }


            if (_mq2Channel != null)
            {
                _mq2Channel.Close();
            }

            if (_mq2Connection != null)
            {
                _mq2Connection.Close();
            }
        }

        /// <summary>
        /// Opens a channel and binds the queue to the exchange with the routing key. Neither is
        /// declared here, so both must already exist on the broker or the bind fails.
        /// </summary>
        private static RabbitMQ.Client.IModel CreateMQChannel(RabbitMQ.Client.IConnection conn, string exchangeName, string queueName, string routingKey)
        {


            RabbitMQ.Client.IModel mqChannel = conn.CreateModel();

            mqChannel.QueueBind(queueName, exchangeName, routingKey, null);

            return mqChannel;
        }
        #region verify service license
        /// <summary>
        /// True only while the current local time is before a fixed expiry moment parsed with the
        /// invariant culture; from that moment on it returns false.
        /// </summary>
        private bool isNotExpired()
        {

            DateTime expiryDate = DateTime.ParseExact("2022-01-01 00:00:00",
                                  "yyyy-MM-dd HH:mm:ss",
                                  CultureInfo.InvariantCulture);
            int result = DateTime.Now.CompareTo(expiryDate);

            return result < 0;
        }
        #endregion
        /// <summary>
        /// Releases the designer component container before the base ServiceBase cleanup; a null
        /// container is skipped.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// ServiceName is the name the Windows service control manager uses for this service.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.ServiceName = "TMGprs";
        }

    }
}

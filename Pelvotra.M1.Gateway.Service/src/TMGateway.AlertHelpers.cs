/*
 * Builds HTML alert text that appends Google Maps and OpenStreetMap links for one or two
 * coordinate pairs. It also filters harsh acceleration and deceleration reports so that only one
 * per device and type is accepted within a configured number of seconds. That filter checks an
 * in-memory report cache first and then counts matching LocationReport rows in the database. The
 * rest of the file covers the service's disposal and its service name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Mail;
using System.Data.Linq;
using System.ServiceProcess;
using System.IO.Ports;
using NLog;
using NLog.Config;

using Pelvotra.M1.Core;
using Pelvotra.M1.Security;
using Pelvotra.M1.Business;
using Pelvotra.M1.Communication;
using Pelvotra.M1.IntraComm;

using mCore;

namespace Pelvotra.M1.Gateway.Service
{
    public partial class TMGateway : ServiceBase
    {
        /// <summary>
        /// Static, so every instance of the service shares one value, which starts as
        /// "NOT_INITIALIZED".
        /// </summary>
        private static string CurrentServiceStatus = "NOT_INITIALIZED";        

        /// <summary>
        /// Generates Google,OpenStreetMap equivalents given 1 coordinate
        /// </summary>
        /// <param name="description">the base description</param>
        string GenerateHTMLEmailAlert(string description, float latitude, float longigute)
        {
            string result = description;
            // If either coordinate is exactly 0, the description comes back unchanged. For
            // example, latitude 0 with longitude 23.5 adds no links.
            if (latitude != 0 && longigute != 0)
            {
                // InvariantCulture makes 37.98f print as "37.98" even on machines whose culture
                // uses a decimal comma. Each anchor's visible text repeats its href, with Google
                // at zoom 15 and OpenStreetMap at zoom 13.
                result += "<br/>Google Link: <a href=\"http://maps.google.com/maps?q=" + latitude.ToString(CultureInfo.InvariantCulture) + "," + longigute.ToString(CultureInfo.InvariantCulture) + "&z=15\">http://maps.google.com/maps?q=" + latitude.ToString(CultureInfo.InvariantCulture) + "," + longigute.ToString(CultureInfo.InvariantCulture) + "&z=15</a>" +
                "<br/> Openstreetmap Link: <a href=\"http://www.openstreetmap.org/?mlat=" + latitude.ToString(CultureInfo.InvariantCulture) + "&mlon=" + longigute.ToString(CultureInfo.InvariantCulture)+ "&zoom=13\">http://www.openstreetmap.org/?mlat=" + latitude.ToString(CultureInfo.InvariantCulture) +"&mlon=" + longigute.ToString(CultureInfo.InvariantCulture) + "&zoom=13</a>";
            }

            return result;
        }

        /// <summary>
        /// Generates Google,OpenStreetMap equivalents given 2 coordinates
        /// </summary>
        /// <param name="description1">base description 1</param>
        /// <param name="description2">base description 2</param>
        string GenerateHTMLEmailAlert(string description1, string description2, float latitude1, float longigute1,float latitude2,float longitude2)
        {
            // Unlike the one-point overload, both coordinate pairs are appended without any zero
            // check, first pair first.
            string result = description1 + "<br/>Google Link: <a href=\"http://maps.google.com/maps?q=" + latitude1.ToString(CultureInfo.InvariantCulture) + "," + longigute1.ToString(CultureInfo.InvariantCulture) + "&z=15\">http://maps.google.com/maps?q=" + latitude1.ToString(CultureInfo.InvariantCulture) + "," + longigute1.ToString(CultureInfo.InvariantCulture) + "&z=15</a>" +
            "<br/> Openstreetmap Link: <a href=\"http://www.openstreetmap.org/?mlat=" + latitude1.ToString(CultureInfo.InvariantCulture) + "&mlon=" + longigute1.ToString(CultureInfo.InvariantCulture) + "&zoom=13\">http://www.openstreetmap.org/?mlat=" + latitude1.ToString(CultureInfo.InvariantCulture) + "&mlon=" + longigute1.ToString(CultureInfo.InvariantCulture) + "&zoom=13</a>" +
            "Google Link: <a href=\"http://maps.google.com/maps?q=" + latitude2.ToString(CultureInfo.InvariantCulture) + "," + longitude2.ToString(CultureInfo.InvariantCulture) + "&z=15\">http://maps.google.com/maps?q=" + latitude2.ToString(CultureInfo.InvariantCulture) + "," + longitude2.ToString(CultureInfo.InvariantCulture) + "&z=15</a>" +
            "<br/> Openstreetmap Link: <a href=\"http://www.openstreetmap.org/?mlat=" + latitude2.ToString(CultureInfo.InvariantCulture) + "&mlon=" + longitude2.ToString(CultureInfo.InvariantCulture) + "&zoom=13\">http://www.openstreetmap.org/?mlat=" + latitude2.ToString(CultureInfo.InvariantCulture) + "&mlon=" + longitude2.ToString(CultureInfo.InvariantCulture) + "&zoom=13</a>";
            return result;
        }

        private void ProcessCloudID(string Message)
        {           
           
        }

        /// <summary>
        /// Validation check for accelerations and decelerations in a given time range
        /// </summary>
        private bool accelDecelValidTimerangeCheck(LocationReport lr, LINQ_SQL_CoreDataContext DBcore_Local)
        {
            // A window of 0 turns the filter off, so every report is accepted.
            if (_accelDecelIgnoredTimerangeSec == 0)
                return true;

            // A report with no actual timestamp cannot be placed in a window and is rejected.
            if (lr == null || lr.DateTime_Actual == null)
                return false;
            
            // Device ID 0 skips the cache and goes straight to the database count.
            if (lr.Device_ID != 0)
            {
                // The key combines the harsh accel/decel constant with the report's Type, so each
                // type is tracked separately per device.
                LocationReport cachedLr = reportCache.GetReport(lr.Device_ID, ReportCache.CURRENT_HARSH_ACCEL_DECEL_TYPE + lr.Type);

                if (cachedLr != null)
                {
                    // The absolute value makes earlier and later reports count alike. With a
                    // window of 10, cached 12:00:00 and new 12:00:07 give 7 < 10, so the report is
                    // rejected.
                    double diffSec = Math.Abs(lr.DateTime_Actual.Value.Subtract(cachedLr.DateTime_Actual.Value).TotalSeconds);
                    if (diffSec < _accelDecelIgnoredTimerangeSec)
                        return false;
                }

                // Only reports that passed the cache test reach here, and they are offered to the
                // cache for the next comparison.
                reportCache.CacheIfNewer(lr, ReportCache.CURRENT_HARSH_ACCEL_DECEL_TYPE + lr.Type);
            }

            try
            {
                DateTime dt = lr.DateTime_Actual.Value;
                // With a window of 30 and a time of 10:00:00, rows from 09:59:30 to 10:00:30 are
                // counted.
                DateTime dtBack = dt.AddSeconds(-1 * _accelDecelIgnoredTimerangeSec);
                DateTime dtForward = dt.AddSeconds(_accelDecelIgnoredTimerangeSec);
                // This format drops fractional seconds from both bounds.
                string dtBackStr = dtBack.ToString("yyyy-MM-dd HH:mm:ss");
                string dtForwardStr = dtForward.ToString("yyyy-MM-dd HH:mm:ss");

                string query = "SELECT count(ID) from LocationReport WHERE Device_ID = {0} AND DateTime_Actual Between {1} AND {2} AND Type={3}";

                // ExecuteQuery turns the {0}..{3} placeholders into SQL parameters filled from
                // these arguments in order.
                IEnumerable<int> count = DBcore_Local.ExecuteQuery<int>(query, lr.Device_ID, dtBackStr, dtForwardStr, lr.Type);
                int countNr = count.FirstOrDefault();
                // The report is accepted only when no stored report of the same device and type
                // falls inside the window.
                return (countNr == 0);
            }
            catch (Exception ex1)
            {
                // A database failure is logged and the report is then accepted.
                this.objMainLogging.Error("Error occurred while checking valid accel decel time range: " + ex1.Message);
            }
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.ServiceName = "Pelvotra Gateway";
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;

namespace Pelvotra.M1.Win.Client
{
    public static partial class Utilities
    {
        /// <summary>
        /// A value as one CSV field: a value holding a comma, a quote or a line break is put in quotes, its quotes
        /// doubled; null is an empty field.
        /// </summary>
        public static string EscapeForCSV(string sValue)
        {
            if (sValue == null)
            {
                return string.Empty;
            }
            if (sValue.IndexOfAny(new char[] { ',', '"', '\r', '\n' }) >= 0)
            {
                return "\"" + sValue.Replace("\"", "\"\"") + "\"";
            }
            return sValue;
        }

        /// <summary>An empty sequence of the given sequence's element type.</summary>
        public static IEnumerable<T> CreateEmptyEnumerable<T>(IEnumerable<T> objSample)
        {
            return Enumerable.Empty<T>();
        }

        /// <summary>The hour (bHour) or the minute of a device's time text ("h:m[:s]", as TripTimeFormat reads it).</summary>
        public static int GetDeviceTimePart(string sTime, bool bHour)
        {
            TimeSpan tsTime = TimeSpan.Parse(TripTimeFormat(sTime));
            return bHour ? tsTime.Hours : tsTime.Minutes;
        }

        /// <summary>The language resource key of a system log event's text: "Event" and the event number.</summary>
        public static string GetResourceKeyStringEventID(int nEventID)
        {
            return "Event" + nEventID.ToString();
        }

        /// <summary>
        /// Whether the communication server clears alerts per user. The server the service references describe
        /// (MiveRio IDeviceService/ILocationReportService) holds ClearDeviceAlertsByUser and RemoveAlertFlagByUser.
        /// </summary>
        public static bool HasCommServerAlertByUser()
        {
            return true;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.ServiceModel;

namespace Pelvotra.M1.Win.Client
{
    public static partial class Utilities
    {
        /// <summary>
        /// Closes each service client given (null ones are skipped); a faulted client, or one whose Close
        /// fails, is aborted instead.
        /// </summary>
        public static void CloseClients(params ICommunicationObject[] clients)
        {
            foreach (ICommunicationObject clnt in clients)
            {
                if (clnt == null)
                {
                    continue;
                }
                try
                {
                    if (clnt.State == CommunicationState.Faulted)
                    {
                        clnt.Abort();
                    }
                    else
                    {
                        clnt.Close();
                    }
                }
                catch (Exception)
                {
                    clnt.Abort();
                }
            }
        }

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

        /// <summary>The values as one CSV line, each escaped as EscapeForCSV does.</summary>
        public static string CsvLine(params string[] values)
        {
            return string.Join(",", values.Select(EscapeForCSV));
        }

        /// <summary>The MTOM binding the windows open the communication server's services with.</summary>
        public static BasicHttpBinding CreateMtomBinding(int nMaxMessageSize)
        {
            BasicHttpBinding binding = new BasicHttpBinding();
            binding.MessageEncoding = WSMessageEncoding.Mtom;
            binding.UseDefaultWebProxy = true;
            binding.TextEncoding = System.Text.Encoding.UTF8;
            binding.MaxBufferSize = nMaxMessageSize;
            binding.MaxReceivedMessageSize = nMaxMessageSize;
            return binding;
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
        /// <summary>The device groups of an old (Access) M1 database: its table with Grp_ID and Grp_Description.</summary>
        public static DataTable GetGroupsFromOldM1DB(string sMDBPath)
        {
            return ReadOldM1DB(sMDBPath, "Grp_Description", null);
        }

        /// <summary>The devices of an old M1 database: its table with the devices' alert settings (Trip, TripStart, ...).</summary>
        public static DataTable GetDevicesFromOldM1DB(string sMDBPath)
        {
            return ReadOldM1DB(sMDBPath, "TripStart", null);
        }

        /// <summary>The received messages of an old M1 database: its table with MessageID, Number, Message and DateCreated.</summary>
        public static DataTable GetReportsFromOldM1DB(string sMDBPath)
        {
            return ReadOldM1DB(sMDBPath, "MessageID", null);
        }

        /// <summary>The received messages of an old M1 database created after the given date.</summary>
        public static DataTable GetReportsFromOldM1DB(string sMDBPath, DateTime dtAfterDate)
        {
            return ReadOldM1DB(sMDBPath, "MessageID", dtAfterDate);
        }

        /// <summary>
        /// All rows of the old database's table that holds the given column (the table is found by the columns the
        /// import reads), those created after dtAfterDate when it is given.
        /// </summary>
        private static DataTable ReadOldM1DB(string sMDBPath, string sColumn, DateTime? dtAfterDate)
        {
            using (OleDbConnection con = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + sMDBPath))
            {
                con.Open();
                DataRow drColumn = con.GetOleDbSchemaTable(OleDbSchemaGuid.Columns, new object[] { null, null, null, sColumn }).Rows[0];
                OleDbCommand cmd = new OleDbCommand("SELECT * FROM [" + drColumn["TABLE_NAME"] + "]", con);
                if (dtAfterDate.HasValue)
                {
                    cmd.CommandText += " WHERE DateCreated > ?";
                    cmd.Parameters.Add("DateCreated", OleDbType.Date).Value = dtAfterDate.Value;
                }
                DataTable dt = new DataTable();
                new OleDbDataAdapter(cmd).Fill(dt);
                return dt;
            }
        }
    }
}

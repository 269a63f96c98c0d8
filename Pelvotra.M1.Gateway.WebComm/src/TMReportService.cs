/*
 * Runs report SQL and writes initial odometer readings, opening a new SqlConnection on each call.
 * Both operations build the connection string the same way from TMDBConnectionSettings, decrypting
 * the stored password with Utility.DecryptRij. GetReport fills a DataTable named ActualData and
 * then passes it to RemoveTimezoneForDataTable. Errors come back as a FaultException carrying only
 * the message, and the connection is closed in finally.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.ServiceModel;
using System.ServiceModel.Web;

using Pelvotra.M1.Configuration;
using Pelvotra.M1.Security;

using NLog;

using System.DirectoryServices.AccountManagement;

using System.ServiceProcess;

namespace Pelvotra.M1.Gateway.WebComm
{
    [ServiceBehavior(IncludeExceptionDetailInFaults = true, InstanceContextMode = InstanceContextMode.PerCall)]
    public class TMReportService: IReportGenService
    {
        /// <summary>
        /// Static, so a logger set through ObjMainLogging is shared by every per-call instance.
        /// </summary>
        private static Logger _objMainLogging;
  
        public Logger ObjMainLogging
        {
            set { _objMainLogging = value; }
        }


      




        /// <summary>
        /// Executes the given text as one command with no parameters and returns the first result
        /// set as a DataTable.
        /// </summary>
        public DataTable GetReport(string SQL)
        {
          
            TMDBConnectionSettings tmConnString = TMDBConnectionSettings.FromConfig();
            SqlConnectionStringBuilder sqlTMBuilder = new SqlConnectionStringBuilder();
            sqlTMBuilder.DataSource = tmConnString.Server;
            sqlTMBuilder.InitialCatalog = tmConnString.DatabaseName;
            if (tmConnString.UseIntegratedSecurity)
            {
                // IntegratedSecurity is set only when configured true; otherwise the builder keeps
                // its default of false.
                sqlTMBuilder.IntegratedSecurity = tmConnString.UseIntegratedSecurity;
            }
            // UserID and the decrypted password are set whether or not integrated security is on.
            sqlTMBuilder.UserID = tmConnString.Username;
            sqlTMBuilder.Password = Utility.DecryptRij(tmConnString.Password, Pelvotra.M1.Configuration.Constants.RijPassPhrase, Pelvotra.M1.Configuration.Constants.RijSaltPhrase, Pelvotra.M1.Configuration.Constants.RijAlgo, 2, Pelvotra.M1.Configuration.Constants.RijInitVector, 256);


            DataTable dtTable = new DataTable("ActualData");
            SqlConnection objConn = new SqlConnection(sqlTMBuilder.ConnectionString);

            try
            {
                objConn.Open();

                SqlCommand objCmd = new SqlCommand(SQL,objConn);


                SqlDataAdapter adapter = new SqlDataAdapter(objCmd);
                adapter.Fill(dtTable);

                // Must run after Fill, because the columns and their types only exist once the
                // adapter has built them.
                TMReportService.RemoveTimezoneForDataTable(dtTable);

                return dtTable;

            }
            catch(Exception ex)
            { 
                // Closing here and again in finally does no harm, because the finally block checks
                // the state and skips a closed connection.
                if (objConn.State == ConnectionState.Open)
                    objConn.Close();

                throw new FaultException(new FaultReason(ex.Message));
            }
            finally
            {
                if (objConn.State == ConnectionState.Open)
                    objConn.Close();
            }
        }


        /// <summary>
        /// Filled DateTime columns default to UnspecifiedLocal; switching them to Unspecified makes
        /// serialized values carry no time-zone offset. Clients in another zone therefore see the
        /// same clock time the database returned. Columns of other types are left alone.
        /// </summary>
        public static void RemoveTimezoneForDataTable(DataTable dt)
        {
            foreach (DataColumn col in dt.Columns)
            {
                if (col.DataType == typeof(DateTime))
                {
                    col.DateTimeMode = DataSetDateTime.Unspecified;
                }              
            }
            
        }

        /// <summary>
        /// Inserts one DeviceInitialOdometer row through named parameters, so values are never
        /// spliced into the SQL text. The table is not checked for an existing row for the device.
        /// </summary>
        public void InsertInitialOdoReading(int nDeviceID, float OdoValue, DateTime DateTimeEffective)
        {
            TMDBConnectionSettings tmConnString = TMDBConnectionSettings.FromConfig();
            SqlConnectionStringBuilder sqlTMBuilder = new SqlConnectionStringBuilder();
            sqlTMBuilder.DataSource = tmConnString.Server;
            sqlTMBuilder.InitialCatalog = tmConnString.DatabaseName;
            if (tmConnString.UseIntegratedSecurity)
            {
                sqlTMBuilder.IntegratedSecurity = tmConnString.UseIntegratedSecurity;
            }
            sqlTMBuilder.UserID = tmConnString.Username;
            sqlTMBuilder.Password = Utility.DecryptRij(tmConnString.Password, Pelvotra.M1.Configuration.Constants.RijPassPhrase, Pelvotra.M1.Configuration.Constants.RijSaltPhrase, Pelvotra.M1.Configuration.Constants.RijAlgo, 2, Pelvotra.M1.Configuration.Constants.RijInitVector, 256);


            SqlConnection objConn = new SqlConnection(sqlTMBuilder.ConnectionString);

            try
            {
                string SQL = "INSERT INTO DeviceInitialOdometer(Device_ID,OdoValue,DateTime_Effective)"
                + "VALUES(@DeviceID,@OdoValue,@DateTimeEffective)";

                objConn.Open();

                SqlCommand objCmd = new SqlCommand(SQL, objConn);
                objCmd.Parameters.AddWithValue("@DeviceID", nDeviceID);
                objCmd.Parameters.AddWithValue("@OdoValue", OdoValue);
                // The effective time is sent as text with whole seconds on a 24-hour clock, so any
                // milliseconds are dropped before the server converts the value to the column
                // type.
                objCmd.Parameters.AddWithValue("@DateTimeEffective", DateTimeEffective.ToString("yyyy-MM-dd HH:mm:ss"));

                objCmd.ExecuteNonQuery();

            }
            catch (Exception ex)
            {
                if (objConn.State == ConnectionState.Open)
                    objConn.Close();

                // Unlike GetReport's caller path, nothing is returned on success; any failure,
                // including a constraint violation, reaches the client as this fault's message.
                throw new FaultException(new FaultReason(ex.Message));
            }
            finally
            {
                if (objConn.State == ConnectionState.Open)
                    objConn.Close();
            }
        }

    }
}

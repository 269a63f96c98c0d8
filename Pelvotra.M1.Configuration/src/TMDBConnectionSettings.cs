/*
 * Holds the SQL Server connection values read from app settings and turns them into a connection
 * string. Either FromConfig overload gathers the five db keys and hands them to FromSettings. The
 * keys come from the running program's config or from the config of the program at a path.
 * FromSettings parses the integrated-security flag and defaults the database name. The stored
 * password stays as read, so callers decrypt it and pass the plain text to GetConnString.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;

namespace Pelvotra.M1.Configuration
{
    public struct TMDBConnectionSettings
    {
        public const string c_sDEFAULT_DATABASE = "M1FleetV3";

        private string sServer;
        private string sUsername;
        private string sPassword;
        private bool bUseIntegratedSecurity;
        private string sDatabaseName;

        public string Server
        {
            get { return sServer; }
            set { sServer = value; }
        }

        public string Username
        {
            get { return sUsername; }
            set { sUsername = value; }
        }

        /// <summary>
        /// The password as stored in the config file (encrypted with Utility.EncryptRij).
        /// </summary>
        public string Password
        {
            get { return sPassword; }
            set { sPassword = value; }
        }

        public bool UseIntegratedSecurity
        {
            get { return bUseIntegratedSecurity; }
            set { bUseIntegratedSecurity = value; }
        }

        public string DatabaseName
        {
            get { return sDatabaseName; }
            set { sDatabaseName = value; }
        }

        /// <summary>
        /// Builds the connection string with the given (decrypted) password.
        /// </summary>
        public string GetConnString(string sPlainPassword)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.DataSource = sServer;
            // The default is applied again here so that a value built by hand with an empty name
            // still targets c_sDEFAULT_DATABASE.
            builder.InitialCatalog = string.IsNullOrEmpty(sDatabaseName) ? c_sDEFAULT_DATABASE : sDatabaseName;
            // With integrated security no user ID or password is written, so sPlainPassword is
            // ignored.
            if (bUseIntegratedSecurity)
            {
                builder.IntegratedSecurity = true;
            }
            else
            {
                builder.UserID = sUsername;
                builder.Password = sPlainPassword;
            }
            return builder.ConnectionString;
        }

        /// <summary>
        /// Reads the db settings of the running program's config file.
        /// </summary>
        public static TMDBConnectionSettings FromConfig()
        {
            return FromSettings(ConfigurationManager.AppSettings["dbservername"], ConfigurationManager.AppSettings["dbusername"],
                ConfigurationManager.AppSettings["dbpassword"], ConfigurationManager.AppSettings["dbuseintegrated"], ConfigurationManager.AppSettings["dbname"]);
        }

        /// <summary>
        /// Reads the db settings of the config file of the program at sPath.
        /// </summary>
        public static TMDBConnectionSettings FromConfig(string sPath)
        {
            // OpenExeConfiguration reads the .config file that belongs to the executable at sPath,
            // not the running program's.
            KeyValueConfigurationCollection settings = ConfigurationManager.OpenExeConfiguration(sPath).AppSettings.Settings;
            // Missing keys yield null, matching what the AppSettings indexer gives in the
            // parameterless overload, so FromSettings sees the same values either way.
            Func<string, string> value = key => settings[key] == null ? null : settings[key].Value;
            return FromSettings(value("dbservername"), value("dbusername"), value("dbpassword"), value("dbuseintegrated"), value("dbname"));
        }

        private static TMDBConnectionSettings FromSettings(string sServer, string sUsername, string sPassword, string sUseIntegrated, string sDatabaseName)
        {
            TMDBConnectionSettings objSettings = new TMDBConnectionSettings();
            objSettings.Server = sServer;
            objSettings.Username = sUsername;
            objSettings.Password = sPassword;
            bool bIntegrated;
            // Boolean.TryParse accepts only "true" or "false" in any letter case, ignoring
            // surrounding spaces; null, "1" or "yes" leave integrated security off.
            objSettings.UseIntegratedSecurity = Boolean.TryParse(sUseIntegrated, out bIntegrated) && bIntegrated;
            objSettings.DatabaseName = string.IsNullOrEmpty(sDatabaseName) ? c_sDEFAULT_DATABASE : sDatabaseName;
            return objSettings;
        }
    }
}

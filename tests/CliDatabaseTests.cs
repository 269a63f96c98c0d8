using System;
using System.Data.SqlClient;
using System.IO;
using Pelvotra.M1.CLITools;
using Xunit;

namespace Pelvotra.M1.Tests
{
    /// <summary>
    /// The CLI's server-level database tasks, run against the SQL Server stand-in.
    /// </summary>
    public class CliDatabaseTests
    {
        private static DbUtilities Db(string dbName)
        {
            return new DbUtilities { SQLServerName = "127.0.0.1", UserName = "sa", DbPassword = Programs.SaPassword, DbName = dbName };
        }

        private static string NewDatabase()
        {
            string name = "T" + Guid.NewGuid().ToString("N").Substring(0, 10);
            Assert.True(Db(name).ExecuteSqlCommand("CREATE DATABASE [" + name + "]"));
            return name;
        }

        private static object Scalar(string sql)
        {
            using (var command = Db("master").GetSqlCommand(sql))
            {
                return command.ExecuteScalar();
            }
        }

        [Fact]
        public void CheckDatabaseEditionPrintsTheServerEdition()
        {
            string output;
            Assert.Equal(0, Programs.Run(Programs.Cli, Programs.DbArgs + "-t CheckDatabaseEdition", out output));
            Assert.Contains("Database Edition: " + Scalar("SELECT serverproperty('Edition')"), output);
        }

        [Fact]
        public void CheckDatabaseSizePrintsTheSizeInMegabytes()
        {
            string name = NewDatabase();
            var db = Db(name);
            db.InitialCatalog = name;
            Assert.True(db.ExecuteSqlCommand("CREATE TABLE Blob (Data nvarchar(max))"));
            using (var command = db.GetSqlCommand("INSERT INTO Blob (Data) VALUES (@data)"))
            {
                command.Parameters.AddWithValue("@data", new string('x', 3 * 1024 * 1024));
                command.ExecuteNonQuery();
            }
            string output;
            Assert.Equal(0, Programs.Run(Programs.Cli, Programs.DbArgs + "-t CheckDatabaseSize -D " + name, out output));
            Assert.Matches("Database Size: ([3-9]|[1-9][0-9])\\b", output);
        }

        [Fact]
        public void ScriptWithAFailingBatchRunsTheOthersAndReportsTheFailure()
        {
            string name = NewDatabase();
            var db = Db(name);
            db.InitialCatalog = name;
            Assert.False(db.ExecuteSqlCommand("CREATE TABLE First (ID int)\nGO\nINSERT INTO NoSuchTable (ID) VALUES (1)\nGO\nCREATE TABLE Last (ID int)"));
            using (var command = db.GetSqlCommand("SELECT COUNT(*) FROM First"))
            {
                Assert.Equal(0, command.ExecuteScalar());
            }
            using (var command = db.GetSqlCommand("SELECT COUNT(*) FROM Last"))
            {
                Assert.Equal(0, command.ExecuteScalar());
            }
        }

        [Fact]
        public void ResetFleetGatewayDbUserRecreatesTheLogin()
        {
            Programs.EnsureM1FleetV3();
            string output;
            Assert.Equal(0, Programs.Run(Programs.Cli, Programs.DbArgs + "-t ResetFleetGatewayDbUser", out output));

            using (var connection = DbUtilities.GetConnection("<fleet-gateway-password>", "127.0.0.1", "fleet_gateway", "M1FleetV3", 15))
            {
                connection.Open();
            }
            var refused = Assert.Throws<SqlException>(() =>
            {
                using (var connection = DbUtilities.GetConnection("wrong", "127.0.0.1", "fleet_gateway", "M1FleetV3", 15))
                {
                    connection.Open();
                }
            });
            Assert.Equal(18456, refused.Number);
        }

        [Fact]
        public void BackupDbWritesTheFileOnceAndRestoreBackupRecreatesTheData()
        {
            string source = NewDatabase();
            Assert.True(Db(source).ExecuteSqlCommand("USE [" + source + "] CREATE TABLE Item (ID int IDENTITY(1,1) PRIMARY KEY, Name nvarchar(50)) INSERT INTO Item (Name) VALUES ('first') INSERT INTO Item (Name) VALUES ('second')"));
            string dir = Path.Combine(Path.GetTempPath(), "m1bak-" + source);
            string backup = "-t BackupDb -D " + source + " -d " + dir + " -o db.bak";
            string output;

            Assert.Equal(0, Programs.Run(Programs.Cli, Programs.DbArgs + backup, out output));
            Assert.True(File.Exists(Path.Combine(dir, "db.bak")));
            Assert.NotEqual(0, Programs.Run(Programs.Cli, Programs.DbArgs + backup, out output));
            Assert.Contains("Path is invalid", output);

            string restored = source + "R";
            Assert.Equal(0, Programs.Run(Programs.Cli, Programs.DbArgs + "-t RestoreBackup -D " + source + " -s " + dir + " -f db.bak -d " + dir + " -o " + restored + " --destinationdb " + restored, out output));
            Assert.Equal("first,second", Scalar("SELECT (SELECT Name FROM [" + restored + "].dbo.Item WHERE ID = 1) + ',' + (SELECT Name FROM [" + restored + "].dbo.Item WHERE ID = 2)"));
            Assert.Equal(2, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM [" + restored + "].dbo.Item")));
        }

        [Fact]
        public void SqlErrorsReachTheCallerWithNumberAndSeverity()
        {
            var error = Assert.Throws<SqlException>(() => Scalar("SELECT * FROM NoSuchTable"));
            Assert.Equal(208, error.Number);
            Assert.Equal(16, error.Class);

            // During a backup the error comes as an info message: the CLI exits with code 5.
            string output;
            string dir = Path.Combine(Path.GetTempPath(), "m1bak-" + Guid.NewGuid().ToString("N"));
            Assert.Equal(5, Programs.Run(Programs.Cli, Programs.DbArgs + "-t BackupDb -D NoSuchDatabase -d " + dir + " -o db.bak", out output));
            Assert.Contains("Fatal Error", output);
        }
    }
}

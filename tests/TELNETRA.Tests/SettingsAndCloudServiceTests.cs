/*
 * The constructor creates a SQLite file, projects.db, holding one Projects row. It then finds a
 * free loopback port and starts a CloudServiceStandIn on it that serves the temporary folder. One
 * test writes ConfigurationItems to a config folder beside the entry assembly and reads it back.
 * Others connect through ServerLocation, and one runs a query through CloudServiceCalls that comes
 * back as rows of strings. Dispose stops the service, empties the SQLite connection pools and
 * deletes the folder.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Microsoft.Data.Sqlite;
using TELNETRA.CloudService.StandIn;
using TELNETRA.ZENDELIA.API.Service;
using Xunit;

namespace TELNETRA.Tests
{
    public class SettingsAndCloudServiceTests : IDisposable
    {
        private readonly string mFolder = Directory.CreateTempSubdirectory("telnetra").FullName;
        private readonly CloudServiceStandIn mService;

        public SettingsAndCloudServiceTests()
        {
            using (SqliteConnection database = new SqliteConnection("Data Source=" + Path.Combine(mFolder, "projects.db")))
            {
                database.Open();
                SqliteCommand create = database.CreateCommand();
                create.CommandText = "CREATE TABLE Projects (Name TEXT, Budget REAL)";
                create.ExecuteNonQuery();
                SqliteCommand insert = database.CreateCommand();
                insert.CommandText = "INSERT INTO Projects VALUES ($name, $budget)";
                insert.Parameters.AddWithValue("$name", "Apollo");
                insert.Parameters.AddWithValue("$budget", 1500.5);
                insert.ExecuteNonQuery();
            }
            // Emptying the connection pools closes the pooled connections to projects.db, so
            // Directory.Delete in Dispose can remove the file.
            SqliteConnection.ClearAllPools();
            // Port 0 lets the operating system pick a free port. The probe is stopped so the
            // service can bind that port itself.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            mService = new CloudServiceStandIn("127.0.0.1", port, mFolder);
        }

        public void Dispose()
        {
            // The service is disposed before the pools are emptied and the folder is deleted.
            mService.Dispose();
            SqliteConnection.ClearAllPools();
            Directory.Delete(mFolder, true);
        }

        [Fact]
        public void SettingsReadBackWhatWasWritten()
        {
            ConfigurationItems items = new ConfigurationItems { DataSource = "db.local", InitialCatalog = "Projects", ConnectTimeout = 30, PollingTime = 20 };
            items.PersonalProjectChangesNotification = true;
            items.ServerLocation = "http://127.0.0.1:1/";
            // WriteObject is given the object to store. The config folder it creates beside the
            // entry assembly is deleted in finally, so later tests start with no saved settings.
            items.WriteObject(items);
            try
            {
                ConfigurationItems back = new ConfigurationItems().ReadObject();
                Assert.Equal("db.local", back.DataSource);
                Assert.Equal("Projects", back.InitialCatalog);
                Assert.Equal(30, back.ConnectTimeout);
                Assert.Equal(20, back.PollingTime);
                Assert.Equal("http://127.0.0.1:1/", back.ServerLocation);
                Assert.True(back.PersonalProjectChangesNotification);
                // AllProjectChangesNotification was never set, so it reads back as false.
                Assert.False(back.AllProjectChangesNotification);
                back.PollingTime = 5;
                back.WriteObject(back);
                // Writing again replaces the stored PollingTime, so the new read returns 5, not
                // 20.
                Assert.Equal(5, new ConfigurationItems().ReadObject().PollingTime);
            }
            finally
            {
                Directory.Delete(Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "config"), true);
            }
        }

        [Fact]
        public void ConnectToDatabaseReachesTheServiceAtServerLocation()
        {
            // InitialCatalog names the database file inside the folder the service was started
            // with.
            ConfigurationItems items = new ConfigurationItems { DataSource = "127.0.0.1", InitialCatalog = "projects.db" };
            items.ServerLocation = mService.Address;
            Assert.True(items.ConnectToDatabase());
            items.WriteObject(items);
            try
            {
                // Settings read back from the file reach the same service.
                Assert.True(new ConfigurationItems().ReadObject().ConnectToDatabase());
            }
            finally
            {
                Directory.Delete(Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "config"), true);
            }
            // With a catalog that has no file in the folder, ConnectToDatabase returns false.
            items.InitialCatalog = "missing.db";
            Assert.False(items.ConnectToDatabase());
        }

        [Fact]
        public void QueryDatabaseReturnsWhatTheDatabaseHolds()
        {
            CloudServiceCalls calls = new CloudServiceCalls { ServerLocation = mService.Address };
            // The second argument is empty, and the connection string names the same source and
            // catalog as the other test.
            Assert.True(calls.ConnectToDatabase("Data Source=127.0.0.1;Initial Catalog=projects.db", ""));
            object[] rows = Assert.IsType<object[]>(calls.QueryDatabase("SELECT Name, Budget FROM Projects"));
            // The single row comes back as an array of strings, with the REAL budget as "1500.5".
            Assert.Equal(new[] { "Apollo", "1500.5" }, Assert.IsType<string[]>(Assert.Single(rows)));
        }
    }
}

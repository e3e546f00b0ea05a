using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SPOnlineReporter;
using Xunit;

namespace Tests.SPOnlineReporter
{
    // The SharePoint reports (ReportViewer through TempTaskRunner, and the runners) keep their rows
    // in the report database that DatabaseSettings opens from the data folder's ServerSettings.xml;
    // the scheduled tasks' runs are listed by TaskHistory from what the runners wrote. The
    // collectors themselves name the WPF MainWindow and ReportViewer, which Mono can't load. The run
    // starts at TempTaskRunner's licence check, which refuses. The data folder (settings.xml) and the
    // credential store are process-wide.
    [Collection("ErrorLog")]
    public class ReportCollectorsTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "spocollect-" + Guid.NewGuid().ToString("N"));
        readonly SettingsXml settingsXml;
        readonly string data;

        public ReportCollectorsTests()
        {
            data = Path.Combine(dir, "data");
            settingsXml = new SettingsXml(data);
            Environment.SetEnvironmentVariable("CREDENTIALMANAGER_DIR", Path.Combine(dir, "credentials"));
            Directory.CreateDirectory(Path.Combine(dir, "credentials"));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("CREDENTIALMANAGER_DIR", null);
            settingsXml.Dispose();
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ReportDatabaseIsTheTenantsSqliteFileWithTheStoredPassword()
        {
            Assert.False(new TempTaskRunner(null, "Inventory Reports", "Specified site only", "siteinventory", "", "admin", "", new List<string>(), new List<string>(), true, "contoso", 0, "admin", "").CheckEval(false, "SharePoint Reports", "6.3"));

            // The settings as the settings window writes them: SQLite (2), its user a stored profile.
            Directory.CreateDirectory(Path.Combine(data, "DB"));
            string settings = Path.Combine(data, "Pelvera Office 365 Management Suite Settings", "ServerSettings.XML");
            Directory.CreateDirectory(Path.GetDirectoryName(settings));
            new XDocument(new XElement("NewDataSet", new XElement("tblSQLServerSettings", new XElement("DBType", "2"), new XElement("SqlServerName", "sql01"), new XElement("AuthenticationMode", "1"), new XElement("UserName", "reports@contoso.com"))))
                .Save(settings);
            Assert.True(new ProfileManager().AddProfile("reports@contoso.com", "S3cret!"));

            short mode = 0, dbType = 0;
            string server = "", user = "", password = "";
            using (var connection = new DatabaseSettings().GetSqlServerSettingsFromXML(settings, ref mode, ref server, ref user, ref password, ref dbType, "contoso") as SQLiteConnection)
            {
                Assert.NotNull(connection);
                Assert.Equal(System.Data.ConnectionState.Open, connection.State);
            }
            Assert.Equal(2, dbType);
            Assert.Equal(1, mode);
            Assert.Equal("S3cret!", password);
            Assert.True(File.Exists(Path.Combine(data, "DB", "contoso.sqlite")));

            // No settings file: nothing is opened and the caller's values stay.
            password = "kept";
            Assert.Null(new DatabaseSettings().GetSqlServerSettingsFromXML(Path.Combine(dir, "none.xml"), ref mode, ref server, ref user, ref password, ref dbType, "contoso"));
            Assert.Equal("kept", password);
        }

        [Fact]
        public void TaskHistoryListsTheRunsTheRunnerWroteNewestFirst()
        {
            foreach (var run in new[] { new[] { "20261201063000", "12/01/2026 06:30:00", "Completed" }, new[] { "20261208063000", "12/08/2026 06:30:00", "Failed" } })
            {
                string folder = Path.Combine(data, "Task History", "SPOnlineReporter", "Weekly Sites", run[0]);
                Directory.CreateDirectory(folder);
                new XDocument(new XElement("NewDataSet", new XElement("TaskHistory", new XElement("TaskName", "Weekly Sites"), new XElement("StartTime", run[1]), new XElement("Result", run[2]))))
                    .Save(Path.Combine(folder, "TaskHistory.xml"));
            }

            var runs = TaskHistory.Runs("Weekly Sites", "sponline");
            Assert.Equal(new[] { "Failed", "Completed" }, runs.Rows.Cast<System.Data.DataRow>().Select(r => r["Result"].ToString()));
            // Another module's tasks are kept in their own folder.
            Assert.Equal(0, TaskHistory.Runs("Weekly Sites", "audit").Rows.Count);
        }
    }
}

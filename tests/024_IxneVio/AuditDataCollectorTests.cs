using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using IxneVio.Audit;
using MailSuite.Support;
using Xunit;

namespace Tests.IxneVio
{
    // Collecting the unified audit log into the audit database (DataCollectorTaskRunner, the dialog
    // that the audit viewer and the event query window show): for each chosen content type and each
    // hour of each day, the Management Activity API's blobs are listed and read (the web endpoints
    // stand-in over the tenant folder's audit records), and their records stored, one table a
    // workload, in the tenant's audit database. Process-wide state (settings.xml, the tenant folder,
    // the credential store, Valuestore): the "ErrorLog" collection.
    [Collection("ErrorLog")]
    public class AuditDataCollectorTests : IDisposable
    {
        readonly TestTenant testTenant = new TestTenant("auditcollect");
        // The data folder as both settings files name it: the collection's (1x) and the report
        // database settings' (6x).
        readonly SettingsXml settingsXml;
        readonly string data;
        readonly DateTime day = DateTime.Today.AddDays(-1);
        readonly WebEndpointsServer server;

        public AuditDataCollectorTests()
        {
            string tenant = testTenant.Tenant;
            // The admin signs in (the ADAL stand-in) as an account of the tenant.
            File.WriteAllText(Path.Combine(tenant, "users.json"), "[{\"UserPrincipalName\":\"admin@contoso.example\"}]");
            File.WriteAllText(Path.Combine(tenant, "auditsubscriptions.json"),
                "[{\"ContentType\":\"Audit.SharePoint\",\"Status\":\"enabled\"},{\"ContentType\":\"Audit.Exchange\",\"Status\":\"enabled\"}]");
            File.WriteAllText(Path.Combine(tenant, "auditrecords.json"), "["
                + Record("sp-1", "adele@contoso.example", "FileAccessed", "SharePoint", 9, 15) + ","
                + Record("sp-2", "alex@contoso.example", "FileDownloaded", "SharePoint", 9, 40) + ","
                + Record("sp-3", "megan@contoso.example", "FileAccessed", "OneDrive", 14, 5) + ","
                + Record("ex-1", "alex@contoso.example", "MailboxLogin", "Exchange", 11, 0) + ","
                + Record("ad-1", "adele@contoso.example", "UserLoggedIn", "AzureActiveDirectory", 12, 0) + "]");

            // The data folder and its settings as the settings window writes them: SQLite (2).
            data = Path.Combine(testTenant.Dir, "data");
            settingsXml = new SettingsXml(data, "1x", "6x");
            string settings = Path.Combine(data, "Pelvera Office 365 Management Suite Settings", "ServerSettings.XML");
            Directory.CreateDirectory(Path.GetDirectoryName(settings));
            Directory.CreateDirectory(Path.Combine(data, "DB", "AuditDB"));
            new XDocument(new XElement("NewDataSet", new XElement("tblSQLServerSettings", new XElement("DBType", "2"), new XElement("SqlServerName", ""), new XElement("AuthenticationMode", "0"), new XElement("UserName", "admin@contoso.example")))).Save(settings);

            Valuestore.TenantName = "contoso";
            Valuestore.TenantId = "contoso-tenant-id";
            Valuestore.UserName = "admin@contoso.example";
            Valuestore.Password = "S3cret!";
            Valuestore.UseMFA = false;
            Valuestore.RecipientCollection = null;
            Valuestore.accessdblocation = Path.Combine(data, "DB", "contoso.mdb");
            Assert.True(ProfileManagerBase.AddProfile(Valuestore.UserName, Valuestore.Password));
            server = new WebEndpointsServer();
        }

        public void Dispose()
        {
            server.Dispose();
            DataCollectorTaskRunner.DCAuthResult = null;
            DataCollectorTaskRunner.DCAccessToken = string.Empty;
            Valuestore.accessdblocation = null;
            settingsXml.Dispose();
            testTenant.Dispose();
        }

        string Record(string id, string user, string operation, string workload, int hour, int minute)
        {
            return "{\"Id\":\"" + id + "\",\"UserId\":\"" + user + "\",\"Operation\":\"" + operation + "\",\"Workload\":\"" + workload
                + "\",\"RecordType\":6,\"CreationTime\":\"" + day.AddHours(hour).AddMinutes(minute).ToString("yyyy-MM-ddTHH:mm:ss") + "\"}";
        }

        [Fact]
        public void RecordsOfSeveralUsersAreCollectedIntoTheAuditDatabaseByWorkload()
        {
            using (var collector = new DataCollectorTaskRunner())
            {
                collector.reportName = "AuditQuery2";
                collector.workloadCollection.Add("Audit.SharePoint");
                collector.workloadCollection.Add("Audit.Exchange");
                collector.fromDate = day;
                collector.endDate = day;
                collector.ShowDialog();
            }

            var rows = new DataTable();
            using (var connection = new SQLiteConnection("Data Source=" + Path.Combine(data, "DB", "AuditDB", "GetAllValues2_contoso.sqlite")))
            using (var adapter = new SQLiteDataAdapter("SELECT 'SharePoint' AS [Table], [Identity], UserId, Operations, CAST([Creation Date] AS TEXT) AS Created FROM SharePointtbl "
                + "UNION ALL SELECT 'Exchange', [Identity], UserId, Operations, CAST([Creation Date] AS TEXT) FROM Exchangetbl ORDER BY [Identity]", connection))
                adapter.Fill(rows);
            Assert.Equal(new[] { "ex-1", "sp-1", "sp-2", "sp-3" }, rows.Rows.Cast<DataRow>().Select(r => (string)r["Identity"]));
            Assert.Equal(new[] { "Exchange", "SharePoint", "SharePoint", "SharePoint" }, rows.Rows.Cast<DataRow>().Select(r => (string)r["Table"]));
            Assert.Equal(new[] { "alex@contoso.example", "adele@contoso.example", "alex@contoso.example", "megan@contoso.example" }, rows.Rows.Cast<DataRow>().Select(r => (string)r["UserId"]));
            Assert.Equal("FileDownloaded", rows.Rows[2]["Operations"]);
            // Dates are kept as the collection writes them: MM/dd/yyyy HH:mm:ss.
            Assert.Equal(day.AddHours(9).AddMinutes(40).ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), rows.Rows[2]["Created"]);
        }

        [Fact]
        public void ARerunFromTheLastCollectedDayStoresThatDaysRecordsOnce()
        {
            for (int run = 0; run < 2; run++)
                using (var collector = new DataCollectorTaskRunner())
                {
                    collector.reportName = "AuditQuery2";
                    collector.workloadCollection.Add("Audit.SharePoint");
                    collector.fromDate = day;
                    collector.endDate = day.AddHours(23).AddMinutes(59).AddSeconds(59);
                    // The rerun resumes at the stored last collected date, as the audit log collection passes it.
                    if (run == 1)
                        collector.collectedDates.Add("SharePointtbl", day.AddHours(14).AddMinutes(5).ToString());
                    collector.ShowDialog();
                }

            using (var connection = new SQLiteConnection("Data Source=" + Path.Combine(data, "DB", "AuditDB", "GetAllValues2_contoso.sqlite")))
            using (var command = new SQLiteCommand("SELECT COUNT(*) FROM SharePointtbl", connection))
            {
                connection.Open();
                Assert.Equal(3L, Convert.ToInt64(command.ExecuteScalar()));
            }
        }
    }
}

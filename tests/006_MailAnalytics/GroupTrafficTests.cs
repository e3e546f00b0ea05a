using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Mail_Analytics.Group_Traffic_Reports;
using MailSuite.Support;
using Xunit;

namespace Tests.MailAnalytics
{
    // Group traffic: the status window's worker (GroupTrafficStatus, after the report window's
    // licence check) lists the group's members through Graph (the Graph REST stand-in) and their
    // message trace day by day through the Exchange Online stand-in into the report database
    // (SQLite). The data folder, the credential store, the tenant folder and the report settings
    // are process-wide.
    [Collection("ErrorLog")]
    public class GroupTrafficTests : IDisposable
    {
        readonly TestTenant testTenant = new TestTenant("grouptraffic");
        readonly string tenant, data;
        readonly SettingsXml settingsXml;
        readonly string user = Valuestore.UserName, tenantName = Valuestore.TenantName, reportId = Valuestore.ReportId, range = Valuestore.strAnalyticsDateRange, value = Valuestore.strAnalyticsDateValue;
        readonly short dbType = Valuestore.DBType;
        readonly System.Collections.Generic.Dictionary<string, string[]> recipients = Valuestore.RecipientCollection;
        WebEndpointsServer server;

        public GroupTrafficTests()
        {
            tenant = testTenant.Tenant;
            data = Path.Combine(testTenant.Dir, "data");
            File.WriteAllText(Path.Combine(tenant, "tenant.json"), "{}");
            File.WriteAllText(Path.Combine(tenant, "users.json"), "[{\"UserPrincipalName\":\"a@contoso.com\",\"DisplayName\":\"Alex\"},{\"UserPrincipalName\":\"b@contoso.com\",\"DisplayName\":\"Bea\"}]");
            File.WriteAllText(Path.Combine(tenant, "groups.json"), "[{\"ExternalDirectoryObjectId\":\"11111111-2222-3333-4444-555555555555\",\"DisplayName\":\"Sales\",\"PrimarySmtpAddress\":\"sales@contoso.com\",\"Members\":[\"a@contoso.com\",\"b@contoso.com\"]}]");
            File.WriteAllText(Path.Combine(tenant, "messagetrace.json"), "[" + Trace("x@fabrikam.com", "a@contoso.com", "2026-12-01T10:00:00", "Quote") + ","
                + Trace("y@fabrikam.com", "b@contoso.com", "2026-12-01T15:00:00", "Order") + "," + Trace("z@fabrikam.com", "b@contoso.com", "2026-12-05T09:00:00", "Later") + ","
                + Trace("a@contoso.com", "x@fabrikam.com", "2026-12-01T11:00:00", "Reply") + "]");
            settingsXml = new SettingsXml(data, "1x", "6x");
            Directory.CreateDirectory(Path.Combine(data, "DB"));
            SettingsXml.ChooseSQLite(data);
            Valuestore.TenantName = "contoso";
            Valuestore.UserName = "admin@contoso.com";
            Valuestore.UseMFA = false;
            Assert.True(ProfileManagerBase.AddProfile("admin@contoso.com", "S3cret!"));
            Valuestore.DBType = 2;
            server = new WebEndpointsServer();
        }

        public void Dispose()
        {
            server.Dispose();
            Valuestore.ReportId = reportId;
            Valuestore.strAnalyticsDateRange = range;
            Valuestore.strAnalyticsDateValue = value;
            Valuestore.DBType = dbType;
            Valuestore.RecipientCollection = recipients;
            Valuestore.UserName = user;
            Valuestore.TenantName = tenantName;
            settingsXml.Dispose();
            testTenant.Dispose();
        }

        static string Trace(string sender, string recipient, string received, string subject)
        {
            return "{\"Organization\":\"contoso.onmicrosoft.com\",\"MessageId\":\"<" + subject + "@mail>\",\"Received\":\"" + received + "\",\"SenderAddress\":\"" + sender
                + "\",\"RecipientAddress\":\"" + recipient + "\",\"Subject\":\"" + subject + "\",\"Status\":\"Delivered\",\"ToIP\":null,\"FromIP\":\"10.0.0.1\",\"StartDate\":\"2026-12-01T00:00:00\",\"EndDate\":\"2026-12-02T23:59:59\",\"Index\":0,\"Size\":2048,\"MessageTraceId\":\"" + Guid.NewGuid() + "\"}";
        }

        [Fact]
        public void MembersReceivedMailOfTheDateRangeIsCollectedPerMember()
        {
            Valuestore.ReportId = "GroupTrafficLogs_Inbound";
            Valuestore.strAnalyticsDateRange = "between";
            Valuestore.strAnalyticsDateValue = "12/01/2026 to 12/02/2026";
            Valuestore.RecipientCollection = new System.Collections.Generic.Dictionary<string, string[]> { { "11111111-2222-3333-4444-555555555555", new[] { "Sales" } } };

            using (var status = new GroupTrafficStatus())
                typeof(GroupTrafficStatus).GetMethod("bgWorker_DoWork", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                    .Invoke(status, new object[] { null, new System.ComponentModel.DoWorkEventArgs(null) });

            var rows = new DataTable();
            using (var lite = new SQLiteConnection("Data Source=" + Path.Combine(data, "DB", "contoso.sqlite")))
            using (var adapter = new SQLiteDataAdapter("SELECT [GroupName], [MailboxName], [SenderAddress], [Subject], [MessageType], [Size] FROM GroupTrafficData ORDER BY [Subject]", lite))
                adapter.Fill(rows);
            Assert.Equal(new[] { "Order", "Quote" }, rows.Rows.Cast<DataRow>().Select(r => (string)r["Subject"]));
            Assert.Equal(new object[] { "Sales", "b@contoso.com", "y@fabrikam.com", "Order", "Inbound" }, rows.Rows[0].ItemArray.Take(5));
            Assert.Equal("a@contoso.com", rows.Rows[1]["MailboxName"]);
            Assert.Equal(2048, Convert.ToInt32(rows.Rows[1]["Size"]));
        }

        [Fact]
        public void AMemberWhoseNameHoldsAnHtmlEntityDoesNotLoseTheGroupsMembers()
        {
            File.WriteAllText(Path.Combine(tenant, "users.json"), "[{\"UserPrincipalName\":\"a@contoso.com\",\"DisplayName\":\"Alex\"},{\"UserPrincipalName\":\"b@contoso.com\",\"DisplayName\":\"Bea &quot;B&quot; Ortiz\"}]");
            Valuestore.ReportId = "GroupTrafficLogs_Inbound";
            Valuestore.strAnalyticsDateRange = "between";
            Valuestore.strAnalyticsDateValue = "12/01/2026 to 12/02/2026";
            Valuestore.RecipientCollection = new System.Collections.Generic.Dictionary<string, string[]> { { "11111111-2222-3333-4444-555555555555", new[] { "Sales" } } };

            using (var status = new GroupTrafficStatus())
                typeof(GroupTrafficStatus).GetMethod("bgWorker_DoWork", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                    .Invoke(status, new object[] { null, new System.ComponentModel.DoWorkEventArgs(null) });

            using (var lite = new SQLiteConnection("Data Source=" + Path.Combine(data, "DB", "contoso.sqlite")))
            {
                lite.Open();
                Assert.Equal(2L, new SQLiteCommand("SELECT COUNT(*) FROM GroupTrafficData", lite).ExecuteScalar());
            }
        }

        [Fact]
        public void ACancelledCollectionDoesNotStopTheNextOne()
        {
            // Cancel pressed in one status window; a later window of the same run collects.
            using (var cancelled = new GroupTrafficStatus())
                typeof(GroupTrafficStatus).GetMethod("btnCancel_Click", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                    .Invoke(cancelled, new object[] { null, EventArgs.Empty });
            Valuestore.ReportId = "GroupTrafficLogs_Inbound";
            Valuestore.strAnalyticsDateRange = "between";
            Valuestore.strAnalyticsDateValue = "12/01/2026 to 12/02/2026";
            Valuestore.RecipientCollection = new System.Collections.Generic.Dictionary<string, string[]> { { "11111111-2222-3333-4444-555555555555", new[] { "Sales" } } };

            using (var status = new GroupTrafficStatus())
                typeof(GroupTrafficStatus).GetMethod("bgWorker_DoWork", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                    .Invoke(status, new object[] { null, new System.ComponentModel.DoWorkEventArgs(null) });

            using (var lite = new SQLiteConnection("Data Source=" + Path.Combine(data, "DB", "contoso.sqlite")))
            {
                lite.Open();
                Assert.Equal(2L, new SQLiteCommand("SELECT COUNT(*) FROM GroupTrafficData", lite).ExecuteScalar());
            }
        }
    }
}

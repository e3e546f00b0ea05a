using System;
using System.Data;
using System.IO;
using System.Linq;
using Mail_Analytics;
using MailSuite.Support;
using Microsoft.Exchange.WebServices.Data;
using Xunit;

using static Tests.Private;
namespace Tests.MailAnalytics
{
    // Response time of a distribution group: the members' inbox mails sent to the group and their
    // replies are collected from a two-mailbox tenant into the report database (SQLite), then
    // matched by message id and sorted against the time limit. The database settings and the
    // tenant folder are process-wide: these tests share the collection.
    [Collection("ErrorLog")]
    public class ResponseTimeTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "response-" + Guid.NewGuid().ToString("N"));
        readonly short dbType = Valuestore.DBType;
        readonly string location = Valuestore.accessdblocation, tenant = Valuestore.TenantName, report = Valuestore.ReportName;

        public ResponseTimeTests()
        {
            Environment.SetEnvironmentVariable("TENANT_STANDIN_DIR", folder);
            Valuestore.DBType = 2;
            Valuestore.accessdblocation = Path.Combine(folder, "report.sqlite");
            Valuestore.TenantName = "contoso";
            Valuestore.ReportName = "ResponseTimeSummaryDistributionGroup";
        }

        public void Dispose()
        {
            Valuestore.DBType = dbType;
            Valuestore.accessdblocation = location;
            Valuestore.TenantName = tenant;
            Valuestore.ReportName = report;
            Environment.SetEnvironmentVariable("TENANT_STANDIN_DIR", null);
            Directory.Delete(folder, true);
        }

        void Mail(string mailbox, string box, string name, string headers, DateTime date)
        {
            string dir = Path.Combine(folder, "mail", mailbox, box);
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, name + ".eml"), headers + "Subject: Offer\r\nDate: " +
                new DateTimeOffset(date).ToString("ddd, d MMM yyyy HH:mm:ss zzz", System.Globalization.CultureInfo.InvariantCulture) + "\r\n\r\nbody\r\n");
        }

        static ExchangeService As(string mailbox)
        {
            return new ExchangeService(ExchangeVersion.Exchange2007_SP1)
            {
                Credentials = new WebCredentials("admin@contoso.com", "x"),
                ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, mailbox)
            };
        }

        DataTable Read(string table)
        {
            var rows = new DataTable();
            using (var lite = new System.Data.SQLite.SQLiteConnection("Data Source=" + Valuestore.accessdblocation))
            using (var adapter = new System.Data.SQLite.SQLiteDataAdapter("SELECT * FROM " + table, lite))
                adapter.Fill(rows);
            return rows;
        }

        [Fact]
        public void GroupMailsAnsweredWithinTheLimitAndUnansweredOnesAreCounted()
        {
            // Two mails to the group in a@'s inbox; b@ answered the first after 30 minutes.
            Mail("a@contoso.com", "Inbox", "m1", "From: x@fabrikam.com\r\nTo: sales@contoso.com\r\nMessage-ID: <m1@fabrikam.com>\r\n", new DateTime(2026, 12, 1, 9, 0, 0));
            Mail("a@contoso.com", "Inbox", "m2", "From: y@fabrikam.com\r\nTo: sales@contoso.com\r\nMessage-ID: <m2@fabrikam.com>\r\n", new DateTime(2026, 12, 1, 10, 0, 0));
            Mail("b@contoso.com", "Sent Items", "r1", "From: b@contoso.com\r\nTo: x@fabrikam.com\r\nMessage-ID: <r1@contoso.com>\r\nIn-Reply-To: <m1@fabrikam.com>\r\n", new DateTime(2026, 12, 1, 9, 30, 0));

            var collection = new AnalyticsDataCollection();
            Call(collection, "GetCollectionMemberinbox_DistributionGroup", true);
            ExchangeService a = As("a@contoso.com"), b = As("b@contoso.com");
            Call(collection, "CollectDistributionGroupMembersInboxMails", a.FindItems(WellKnownFolderName.Inbox, new ItemView(100)).Items.ToList(),
                "A", "a@contoso.com", a, "Sales", "sales@contoso.com", false, false, Folder.Bind(a, WellKnownFolderName.Inbox), "Inbox");
            Call(collection, "GetDisGroupSendAsUserSentMails", b.FindItems(WellKnownFolderName.SentItems, new ItemView(100)).Items.ToList(),
                "Sales", "sales@contoso.com", "b@contoso.com", b, false, false, Folder.Bind(b, WellKnownFolderName.SentItems));
            Call(collection, "CollectDistributionGroupResponseTime", "hours", 1, false, "Sales", "sales@contoso.com", true, a);

            DataTable within = Read("TBL_DistributionMails_WithInExceedTimeLimit_6");
            Assert.Equal(1, within.Rows.Count);
            Assert.Equal("b@contoso.com", within.Rows[0]["Actual Sender Address"]);
            Assert.Equal(30.0, Convert.ToDouble(within.Rows[0]["TotalResponseTimeMinutes"]));
            Assert.Equal(0, Read("TBL_DistributionMails_AfterExceedLimit_6").Rows.Count);
            DataTable none = Read("TBL_DistributionNOResponseMail_4");
            Assert.Equal(1, none.Rows.Count);
            Assert.Equal("y@fabrikam.com", none.Rows[0]["Received Mailbox From Address"]);
            // Each responder's average, read back from the stored minutes.
            DataRow average = Read("TBL_AvgResponseTime_4").Rows.Cast<DataRow>().Single();
            Assert.Equal("b@contoso.com", average["Responded From"]);
            Assert.Equal("30 Minutes", average["Average Response Time"]);
        }

        [Fact]
        public void AWholeHoursResponseTimeReadsInHours()
        {
            // b@ answered after exactly two hours, over the one-hour limit.
            Mail("a@contoso.com", "Inbox", "m1", "From: x@fabrikam.com\r\nTo: sales@contoso.com\r\nMessage-ID: <m1@fabrikam.com>\r\n", new DateTime(2026, 12, 1, 9, 0, 0));
            Mail("b@contoso.com", "Sent Items", "r1", "From: b@contoso.com\r\nTo: x@fabrikam.com\r\nMessage-ID: <r1@contoso.com>\r\nIn-Reply-To: <m1@fabrikam.com>\r\n", new DateTime(2026, 12, 1, 11, 0, 0));

            var collection = new AnalyticsDataCollection();
            Call(collection, "GetCollectionMemberinbox_DistributionGroup", true);
            ExchangeService a = As("a@contoso.com"), b = As("b@contoso.com");
            Call(collection, "CollectDistributionGroupMembersInboxMails", a.FindItems(WellKnownFolderName.Inbox, new ItemView(100)).Items.ToList(),
                "A", "a@contoso.com", a, "Sales", "sales@contoso.com", false, false, Folder.Bind(a, WellKnownFolderName.Inbox), "Inbox");
            Call(collection, "GetDisGroupSendAsUserSentMails", b.FindItems(WellKnownFolderName.SentItems, new ItemView(100)).Items.ToList(),
                "Sales", "sales@contoso.com", "b@contoso.com", b, false, false, Folder.Bind(b, WellKnownFolderName.SentItems));
            Call(collection, "CollectDistributionGroupResponseTime", "hours", 1, false, "Sales", "sales@contoso.com", true, a);

            DataRow exceeded = Read("TBL_DistributionMails_AfterExceedLimit_6").Rows.Cast<DataRow>().Single();
            Assert.Equal("2 Hours", exceeded["Total Response Mail Time Duration"]);
        }
    }
}

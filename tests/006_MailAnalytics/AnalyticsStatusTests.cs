using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Mail_Analytics;
using MailSuite.Support;
using Xunit;

namespace Tests.MailAnalytics
{
    // The status window's collection run (FrmAnalyticsStatus.GetMailboxAnalyticsStatistics, as its
    // worker runs it after the licence check of the report window) over a two-mailbox tenant folder
    // into the report database (SQLite). The report settings and the tenant folder are
    // process-wide: these tests share the collection.
    [Collection("ErrorLog")]
    public class AnalyticsStatusTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "analyticsstatus-" + Guid.NewGuid().ToString("N"));
        readonly short dbType = Valuestore.DBType;
        readonly string location = Valuestore.accessdblocation, tenant = Valuestore.TenantName, report = Valuestore.ReportName, reportId = Valuestore.ReportId, category = Valuestore.ReportCategory;
        readonly bool subfolders = Valuestore.IsSubfoldersIncluded;

        public AnalyticsStatusTests()
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "tenant.json"), "{}");
            File.WriteAllText(Path.Combine(folder, "mailboxes.json"), "[" + Mailbox("a", "Alex") + "," + Mailbox("b", "Bea") + "]");
            Environment.SetEnvironmentVariable("TENANT_STANDIN_DIR", folder);
            Valuestore.DBType = 2;
            Valuestore.accessdblocation = Path.Combine(folder, "report.sqlite");
            Valuestore.TenantName = "contoso";
            Valuestore.UserName = "admin@contoso.com";
            Valuestore.Password = "x";
            Valuestore.UseMFA = false;
        }

        public void Dispose()
        {
            Valuestore.DBType = dbType;
            Valuestore.accessdblocation = location;
            Valuestore.TenantName = tenant;
            Valuestore.ReportName = report;
            Valuestore.ReportId = reportId;
            Valuestore.ReportCategory = category;
            Valuestore.IsSubfoldersIncluded = subfolders;
            Valuestore.UserinboxinputDetails.Clear();
            Valuestore.Userinboxconversationsummary.Clear();
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            Environment.SetEnvironmentVariable("TENANT_STANDIN_DIR", null);
            Directory.Delete(folder, true);
        }

        static string Mailbox(string alias, string name)
        {
            return "{\"WhenCreated\":\"2026-0" + (alias == "a" ? "3" : "5") + "-10T08:00:00\",\"IsShared\":false,\"Identity\":\"" + name + "\",\"Name\":\"" + name + "\",\"Alias\":\"" + alias + "\",\"DisplayName\":\"" + name + "\",\"RecipientTypeDetails\":\"UserMailbox\",\"GrantSendOnBehalfTo\":[],"
                + "\"PrimarySmtpAddress\":\"" + alias + "@contoso.com\",\"UserPrincipalName\":\"" + alias + "@contoso.com\"}";
        }

        void Mail(string mailbox, string box, string name, string headers, DateTime date)
        {
            string dir = Path.Combine(folder, "mail", mailbox, box);
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, name + ".eml"), headers + "Subject: Offer " + name + "\r\nDate: " +
                new DateTimeOffset(date).ToString("ddd, d MMM yyyy HH:mm:ss zzz", System.Globalization.CultureInfo.InvariantCulture) + "\r\n\r\nbody\r\n");
        }

        DataTable Read(string query)
        {
            var rows = new DataTable();
            using (var lite = new System.Data.SQLite.SQLiteConnection("Data Source=" + Valuestore.accessdblocation))
            using (var adapter = new System.Data.SQLite.SQLiteDataAdapter(query, lite))
                adapter.Fill(rows);
            return rows;
        }

        [Fact]
        public void MailboxResponseTimeCountsTheMailsOfTheDateRangeAndTheirAnswers()
        {
            // a@: two mails in the range (one answered after 30 minutes) and one before it;
            // b@: one mail in the range, in a subfolder-free Inbox, unanswered.
            Mail("a@contoso.com", "Inbox", "m1", "From: x@fabrikam.com\r\nTo: a@contoso.com\r\nMessage-ID: <m1@fabrikam.com>\r\n", new DateTime(2026, 12, 1, 9, 0, 0));
            Mail("a@contoso.com", "Inbox", "m2", "From: y@fabrikam.com\r\nTo: a@contoso.com\r\nMessage-ID: <m2@fabrikam.com>\r\n", new DateTime(2026, 12, 2, 10, 0, 0));
            Mail("a@contoso.com", "Inbox", "old", "From: z@fabrikam.com\r\nTo: a@contoso.com\r\nMessage-ID: <old@fabrikam.com>\r\n", new DateTime(2026, 11, 20, 10, 0, 0));
            Mail("a@contoso.com", "Sent Items", "r1", "From: a@contoso.com\r\nTo: x@fabrikam.com\r\nMessage-ID: <r1@contoso.com>\r\nIn-Reply-To: <m1@fabrikam.com>\r\n", new DateTime(2026, 12, 1, 9, 30, 0));
            Mail("b@contoso.com", "Inbox", "m3", "From: x@fabrikam.com\r\nTo: b@contoso.com\r\nMessage-ID: <m3@fabrikam.com>\r\n", new DateTime(2026, 12, 1, 11, 0, 0));

            Valuestore.ReportName = "Resp_Time_Summary";
            Valuestore.ReportId = "Conversation_Reports";
            Valuestore.UserinboxinputDetails.Clear();
            Valuestore.UserinboxinputDetails.Add(new Valuestore.ResponseTimeInputs { DateRange = "Custom", FromDate = new DateTime(2026, 12, 1), ToDate = new DateTime(2026, 12, 2), TimeValue = "1", TimeFormat = "hours" });
            var users = new List<TeamsReceipentCollection>
            {
                new TeamsReceipentCollection { lstEmailAddress = "a@contoso.com", lstName = "Alex" },
                new TeamsReceipentCollection { lstEmailAddress = "b@contoso.com", lstName = "Bea" }
            };
            using (var status = new FrmAnalyticsStatus(users, "mailbox"))
                status.GetMailboxAnalyticsStatistics().Wait();

            DataTable summary = Read("SELECT * FROM TBL_InboxConversation_Analytics_7");
            DataRow a = summary.Rows.Cast<DataRow>().Single(r => (string)r["Email Address"] == "a@contoso.com");
            DataRow b = summary.Rows.Cast<DataRow>().Single(r => (string)r["Email Address"] == "b@contoso.com");
            Assert.Equal(2, Convert.ToInt32(a["Number of Mails Received"]));
            Assert.Equal(1, Convert.ToInt32(a["Number of Mails with Responses"]));
            Assert.Equal(1, Convert.ToInt32(a["Number of Mails within the Response Time limit"]));
            Assert.Equal(1, Convert.ToInt32(b["Number of Mails Received"]));
            Assert.Equal(0, Convert.ToInt32(b["Number of Mails with Responses"]));
        }

        [Fact]
        public void AMailboxThatCannotBeImpersonatedIsSkippedNotFilledWithTheSignedInAccountsMail()
        {
            // c@ has no mailbox folder, so impersonating it fails; the signed-in account's own
            // Inbox holds a mail to c@ that must not be counted as c@'s.
            Mail("a@contoso.com", "Inbox", "m1", "From: x@fabrikam.com\r\nTo: a@contoso.com\r\nMessage-ID: <m1@fabrikam.com>\r\n", new DateTime(2026, 12, 1, 9, 0, 0));
            Mail("admin@contoso.com", "Inbox", "own", "From: x@fabrikam.com\r\nTo: c@contoso.com, admin@contoso.com\r\nMessage-ID: <own@fabrikam.com>\r\n", new DateTime(2026, 12, 1, 10, 0, 0));

            Valuestore.ReportName = "Resp_Time_Summary";
            Valuestore.ReportId = "Conversation_Reports";
            Valuestore.UserinboxinputDetails.Clear();
            Valuestore.UserinboxinputDetails.Add(new Valuestore.ResponseTimeInputs { DateRange = "Custom", FromDate = new DateTime(2026, 12, 1), ToDate = new DateTime(2026, 12, 2), TimeValue = "1", TimeFormat = "hours" });
            var users = new List<TeamsReceipentCollection>
            {
                new TeamsReceipentCollection { lstEmailAddress = "a@contoso.com", lstName = "Alex" },
                new TeamsReceipentCollection { lstEmailAddress = "c@contoso.com", lstName = "Cleo" }
            };
            using (var status = new FrmAnalyticsStatus(users, "mailbox"))
                status.GetMailboxAnalyticsStatistics().Wait();

            DataTable summary = Read("SELECT * FROM TBL_InboxConversation_Analytics_7");
            Assert.Single(summary.Rows.Cast<DataRow>(), r => (string)r["Email Address"] == "a@contoso.com");
            Assert.DoesNotContain(summary.Rows.Cast<DataRow>(), r => (string)r["Email Address"] == "c@contoso.com");
        }

        [Fact]
        public void AMailboxWhoseInboxCannotBeBoundDoesNotStopTheMailboxesAfterIt()
        {
            // The signed-in account is selected first but has no mailbox, so its Inbox cannot be
            // bound; a@ after it is still collected.
            Mail("a@contoso.com", "Inbox", "m1", "From: x@fabrikam.com\r\nTo: a@contoso.com\r\nMessage-ID: <m1@fabrikam.com>\r\n", new DateTime(2026, 12, 1, 9, 0, 0));

            Valuestore.ReportName = "Resp_Time_Summary";
            Valuestore.ReportId = "Conversation_Reports";
            Valuestore.UserinboxinputDetails.Clear();
            Valuestore.UserinboxinputDetails.Add(new Valuestore.ResponseTimeInputs { DateRange = "Custom", FromDate = new DateTime(2026, 12, 1), ToDate = new DateTime(2026, 12, 2), TimeValue = "1", TimeFormat = "hours" });
            var users = new List<TeamsReceipentCollection>
            {
                new TeamsReceipentCollection { lstEmailAddress = "admin@contoso.com", lstName = "Admin" },
                new TeamsReceipentCollection { lstEmailAddress = "a@contoso.com", lstName = "Alex" }
            };
            using (var status = new FrmAnalyticsStatus(users, "mailbox"))
                status.GetMailboxAnalyticsStatistics().Wait();

            DataTable summary = Read("SELECT * FROM TBL_InboxConversation_Analytics_7");
            DataRow a = summary.Rows.Cast<DataRow>().Single(r => (string)r["Email Address"] == "a@contoso.com");
            Assert.Equal(1, Convert.ToInt32(a["Number of Mails Received"]));
        }

        [Fact]
        public void WithSubfoldersIncludedAMailInANestedFolderIsCountedOnce()
        {
            // a@: one mail in the Inbox and one in Inbox\Projects\2026\Q4, a folder that the deep
            // folder search and the walks below Projects and below 2026 all reach.
            Mail("a@contoso.com", "Inbox", "m1", "From: x@fabrikam.com\r\nTo: a@contoso.com\r\nMessage-ID: <m1@fabrikam.com>\r\n", new DateTime(2026, 12, 1, 9, 0, 0));
            Mail("a@contoso.com", Path.Combine("Inbox", "Projects", "2026", "Q4"), "m2", "From: y@fabrikam.com\r\nTo: a@contoso.com\r\nMessage-ID: <m2@fabrikam.com>\r\n", new DateTime(2026, 12, 1, 10, 0, 0));

            Valuestore.ReportName = "Resp_Time_Summary";
            Valuestore.ReportId = "Conversation_Reports";
            Valuestore.IsSubfoldersIncluded = true;
            Valuestore.UserinboxinputDetails.Clear();
            Valuestore.UserinboxinputDetails.Add(new Valuestore.ResponseTimeInputs { DateRange = "Custom", FromDate = new DateTime(2026, 12, 1), ToDate = new DateTime(2026, 12, 2), TimeValue = "1", TimeFormat = "hours" });
            var users = new List<TeamsReceipentCollection> { new TeamsReceipentCollection { lstEmailAddress = "a@contoso.com", lstName = "Alex" } };
            using (var status = new FrmAnalyticsStatus(users, "mailbox"))
                status.GetMailboxAnalyticsStatistics().Wait();

            DataTable summary = Read("SELECT * FROM TBL_InboxConversation_Analytics_7");
            DataRow a = summary.Rows.Cast<DataRow>().Single(r => (string)r["Email Address"] == "a@contoso.com");
            Assert.Equal(2, Convert.ToInt32(a["Number of Mails Received"]));
        }
    
        [Fact]
        public void MailboxGrowthListsEachMailboxWithItsCreationDate()
        {
            // The growth report's collector, as the status window runs it for "mailboxgrowth":
            // the mailboxes through the Exchange Online session, one row each with its creation date.
            Valuestore.ReportCategory = "lstMailGrowthReport";
            Valuestore.ReportId = "mailboxgrowth";
            System.Data.SqlClient.SqlConnection sql;
            System.Data.OleDb.OleDbConnection ole;
            System.Data.SQLite.SQLiteConnection lite;
            Assert.True(Common.OpenSQLConnection("", "", "", 0, "", out sql, out ole, out lite, 2, "Test", Valuestore.accessdblocation));
            System.Management.Automation.Runspaces.Runspace runspace;
            Common.OpenRunspace(Valuestore.UserName, Valuestore.Password, "https://outlook.office365.com/powershell-liveid/", out runspace, null, "WildCard");
            using (runspace)
            using (lite)
                new AnalyticsDataCollection().AnalyticsUserGrowthReport(Valuestore.UserName, Valuestore.Password, runspace, sql, ole, lite, "mailboxgrowth", false);

            DataTable growth = Read("SELECT [Email Address], [Type], [Created Date] FROM tblAnalyticsGrowthReport ORDER BY [Email Address]");
            Assert.Equal(new[] { "a@contoso.com", "b@contoso.com" }, growth.Rows.Cast<DataRow>().Select(r => (string)r[0]));
            Assert.Equal(new DateTime(2026, 3, 10), Convert.ToDateTime(growth.Rows[0][2]).Date);
            Assert.Equal(new DateTime(2026, 5, 10), Convert.ToDateTime(growth.Rows[1][2]).Date);
            Assert.Equal("mailbox", ((string)growth.Rows[0][1]).ToLower());
        }
    }
}

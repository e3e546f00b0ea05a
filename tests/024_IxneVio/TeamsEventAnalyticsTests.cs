using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Mail_Analytics;
using Microsoft.Exchange.WebServices.Data;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;
using Xunit;

namespace Tests.IxneVio
{
    // The Teams event analytics of the main program (FrmTeamsOutputDisplay): each chosen team's
    // calendar (the team's group mailbox, through the EWS stand-in) gives one row a team in the
    // report database. The tenant folder, the settings and the error log are process-wide.
    [Collection("ErrorLog")]
    public class TeamsEventAnalyticsTests : IDisposable
    {
        readonly string tenant = Path.Combine(Path.GetTempPath(), "tenant-" + Guid.NewGuid().ToString("N"));

        public TeamsEventAnalyticsTests()
        {
            Directory.CreateDirectory(tenant);
            Event("sales@contoso.example", "weekly", "Weekly sync", "Mon, 02 Mar 2026 10:00:00 +0000", "Mon, 02 Mar 2026 11:00:00 +0000");
            Event("sales@contoso.example", "review", "Deal review", "Tue, 03 Mar 2026 14:00:00 +0000", "Tue, 03 Mar 2026 14:30:00 +0000");
            Event("marketing@contoso.example", "launch", "Launch plan", "Wed, 04 Mar 2026 09:00:00 +0000", "Wed, 04 Mar 2026 11:00:00 +0000");
            Directory.CreateDirectory(Path.Combine(tenant, "mail", "admin@contoso.example", "Inbox"));
            Environment.SetEnvironmentVariable("TENANT_STANDIN_DIR", tenant);
            ErrorLogWriter log = ErrorLog.CreateErrorLogWriter(LogFileType.TextFile);
            log.ErrorLogPath = Path.Combine(tenant, "Log");
            Valuestore.UserName = "admin@contoso.example";
            Valuestore.Password = "pw";
            Valuestore.Url = "https://outlook.office365.com/powershell-liveid/";
            Valuestore.UseMFA = false;
            Valuestore.DBType = 2;
            Valuestore.accessdblocation = Path.Combine(tenant, "DB", "report.sqlite");
            Valuestore.ReportCategory = "lstteamsanalytics";
            Valuestore.ReportId = "TeamsEventAnalyticsLstBoxItem";
            Valuestore.strAnalyticsDateRange = "anytime";
            Valuestore.SelectedTeamsList.Add(new TeamsReceipentCollection { Tag = "team-sales", lstName = "Sales", lstEmailAddress = "sales@contoso.example" });
            Valuestore.SelectedTeamsList.Add(new TeamsReceipentCollection { Tag = "team-mkt", lstName = "Marketing", lstEmailAddress = "marketing@contoso.example" });
        }

        public void Dispose()
        {
            Valuestore.SelectedTeamsList.Clear();
            Valuestore.accessdblocation = null;
            Environment.SetEnvironmentVariable("TENANT_STANDIN_DIR", null);
            SQLiteConnection.ClearAllPools();
            ErrorLog.CreateErrorLogWriter(LogFileType.TextFile);
            Directory.Delete(tenant, true);
        }

        void Event(string mailbox, string name, string subject, string start, string end)
        {
            string calendar = Path.Combine(tenant, "mail", mailbox, "Calendar");
            Directory.CreateDirectory(calendar);
            File.WriteAllText(Path.Combine(calendar, name + ".eml"), "From: Alex Wilber <alexw@contoso.example>\r\nSubject: " + subject + "\r\n"
                + "Date: " + start + "\r\nX-Item-Class: IPM.Appointment\r\nX-Start: " + start + "\r\nX-End: " + end + "\r\n\r\nAgenda\r\n");
        }

        // The collection dialog itself holds a WPF grid and can't be loaded under Mono: the test takes its
        // steps, each team's calendar through the EWS stand-in, then the row the dialog writes.
        [Fact]
        public void EachChosenTeamGetsItsEventCountAndHours()
        {
            SqlConnection sql;
            OleDbConnection ole;
            SQLiteConnection lite;
            Assert.True(Common.OpenSQLConnection("", "", "", 0, "", out sql, out ole, out lite, 2, "Test", Valuestore.accessdblocation));
            var service = new ExchangeService { Credentials = new WebCredentials(Valuestore.UserName, Valuestore.Password) };
            var collection = new AnalyticsDataCollection();
            foreach (TeamsReceipentCollection team in Valuestore.SelectedTeamsList)
            {
                Assert.True(collection.CheckImpersonation(service, team.lstEmailAddress));
                List<Item> events = Folder.Bind(service, WellKnownFolderName.Calendar).FindItems(new ItemView(100, 0)).Items.ToList();
                collection.GetEventAnalyticsVolume(events, team.lstName, team.lstEmailAddress, team.Tag, sql, ole, lite);
            }

            var rows = new DataTable();
            using (lite)
            using (var adapter = new SQLiteDataAdapter("SELECT * FROM tblEventAnalyticsVolume ORDER BY [Teams Name]", lite))
                adapter.Fill(rows);
            Assert.Equal(new[] { "Marketing", "Sales" }, rows.Rows.Cast<DataRow>().Select(r => (string)r["Teams Name"]));
            Assert.Equal("sales@contoso.example", rows.Rows[1]["Address of Teams"]);
            Assert.Equal(2L, Convert.ToInt64(rows.Rows[1]["Total Number of Meetings"]));
            Assert.Equal(1.5, Convert.ToDouble(rows.Rows[1]["Total Meeting Hours"]));
            Assert.Equal(2.0, Convert.ToDouble(rows.Rows[0]["Total Meeting Hours"]));
            Assert.All(rows.Rows.Cast<DataRow>(), r => Assert.Equal(1L, Convert.ToInt64(r["SessionIndex"])));
        }
    }
}

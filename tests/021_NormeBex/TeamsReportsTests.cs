using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using MailSuite.Support;
using NormeBex;
using Pelvera.Office.Application.Logging;
using Xunit;

namespace Tests.NormeBex
{
    // The Teams reports read Graph over HTTP and write their rows into the report database, as the Teams
    // task runner joins them: the session index of the table, then the report over the chosen teams.
    // Graph is the web endpoints stand-in over a tenant folder with two teams (and a group that isn't
    // one); the folder, the settings and the error log are process-wide: the tests share the collection.
    [Collection("ErrorLog")]
    public class TeamsReportsTests : IDisposable
    {
        const string TeamsInfoTable = "create table TeamsInfo([Display name] nvarchar,[Mail Id] nvarchar,[Description] nvarchar,"
            + "[Created Date] nvarchar,[Visibility] nvarchar,[Number of Channels] nvarchar,[Number of Members] nvarchar,[SessionIndex] int,[CurrentDate] datetime)";
        const string MeetingsTable = "create table TeamsMeetings([Teams Name] nvarchar,[Address of Teams] nvarchar,[Start Time] nvarchar,"
            + "[End Time] nvarchar,[Location] nvarchar,[Subject] nvarchar,[Importance] nvarchar,[Reminder before start (in mins)] nvarchar,"
            + "[Organizer] nvarchar,[Required Attendees] nvarchar,[Optional Attendees] nvarchar,[Recurrence] nvarchar,[SessionIndex] int,[CurrentDate] datetime)";
        const string ChannelsTable = "create table TeamsChannelsGeneral_1([Teams Name] nvarchar,[Address of Teams] nvarchar,[Number of Channels] nvarchar,"
            + "[Channel Name] nvarchar,[Mail Address] nvarchar,[Membership Type] nvarchar,[SessionIndex] int,[CurrentDate] datetime)";
        const string MessagesTable = "create table TeamsMeetingsMessages([Teams Name] nvarchar,[Address of Teams] nvarchar,[Subject] nvarchar,"
            + "[Channel] nvarchar,[Start Time] nvarchar,[End Time] nvarchar,[Location] nvarchar,[Organizer] nvarchar,[Sender] nvarchar,"
            + "[Count] int,[Total Count] nvarchar,[SessionIndex] int,[CurrentDate] datetime)";

        readonly string tenant = Path.Combine(Path.GetTempPath(), "tenant-" + Guid.NewGuid().ToString("N"));
        readonly WebEndpointsServer server;
        SqlConnection sql;
        OleDbConnection ole;
        SQLiteConnection lite;

        public TeamsReportsTests()
        {
            Directory.CreateDirectory(tenant);
            File.WriteAllText(Path.Combine(tenant, "users.json"), "[" + User("alexw", "Alex Wilber") + "," + User("meganb", "Megan Bowen") + ","
                + User("pat_fabrikam.example#EXT#", "Pat Partner") + "]");
            File.WriteAllText(Path.Combine(tenant, "groups.json"), "["
                + "{\"Name\":\"Sales\",\"DisplayName\":\"Sales\",\"PrimarySmtpAddress\":\"sales@contoso.example\",\"ExternalDirectoryObjectId\":\"team-sales\","
                + "\"RecipientTypeDetails\":\"GroupMailbox\",\"AccessType\":\"Private\",\"ResourceProvisioningOptions\":[\"Team\"],"
                + "\"Members\":[\"alexw@contoso.example\",\"meganb@contoso.example\"],\"Owners\":[\"meganb@contoso.example\"],\"Channels\":["
                + "{\"Id\":\"sales-general\",\"DisplayName\":\"General\",\"Messages\":[{\"Id\":\"m1\",\"From\":\"alexw@contoso.example\",\"Body\":\"Weekly sync\","
                + "\"Attachments\":[{\"Id\":\"a1\",\"ContentType\":\"meetingReference\",\"Content\":\"{\\\"eventId\\\":\\\"weekly\\\"}\"}],\"Replies\":["
                + "{\"Id\":\"r1\",\"From\":\"alexw@contoso.example\",\"Body\":\"Agenda\"},{\"Id\":\"r2\",\"From\":\"meganb@contoso.example\",\"Body\":\"Notes\"},"
                + "{\"Id\":\"r3\",\"From\":\"alexw@contoso.example\",\"Body\":\"Thanks\"}]}]},"
                + "{\"Id\":\"sales-deals\",\"DisplayName\":\"Deals\",\"MembershipType\":\"private\"}]},"
                + "{\"Name\":\"Marketing\",\"DisplayName\":\"Marketing\",\"PrimarySmtpAddress\":\"marketing@contoso.example\",\"ExternalDirectoryObjectId\":\"team-mkt\","
                + "\"RecipientTypeDetails\":\"GroupMailbox\",\"AccessType\":\"Public\",\"ResourceProvisioningOptions\":[\"Team\"],"
                + "\"Members\":[\"meganb@contoso.example\",\"pat_fabrikam.example#EXT#@contoso.example\"],\"Channels\":[{\"Id\":\"mkt-general\",\"DisplayName\":\"General\"}]},"
                + "{\"Name\":\"Staff\",\"DisplayName\":\"Staff\",\"PrimarySmtpAddress\":\"staff@contoso.example\",\"RecipientTypeDetails\":\"MailUniversalDistributionGroup\","
                + "\"Members\":[\"alexw@contoso.example\"]}]");
            // The Sales team's calendar: its group mailbox, as the EWS stand-in keeps it.
            string calendar = Path.Combine(tenant, "mail", "sales@contoso.example", "Calendar");
            Directory.CreateDirectory(calendar);
            File.WriteAllText(Path.Combine(calendar, "weekly.eml"), "From: Alex Wilber <alexw@contoso.example>\r\nSubject: Weekly sync\r\n"
                + "Date: Mon, 02 Mar 2026 08:00:00 +0000\r\nImportance: High\r\nX-Item-Class: IPM.Appointment\r\n"
                + "X-Start: Mon, 02 Mar 2026 10:00:00 +0000\r\nX-End: Mon, 02 Mar 2026 11:00:00 +0000\r\nX-Location: Room 1\r\n"
                + "X-RequiredAttendees: Megan Bowen <meganb@contoso.example>\r\nX-ReminderMinutesBeforeStart: 10\r\n"
                + "X-Recurrence: Weekly;Interval=1;Days=Monday;Start=2026-03-02T00:00:00\r\n\r\nAgenda\r\n");
            Environment.SetEnvironmentVariable("TENANT_STANDIN_DIR", tenant);
            Valuestore.accessdblocation = Path.Combine(tenant, "DB", "report.sqlite");
            ErrorLogWriter log = ErrorLog.CreateErrorLogWriter(LogFileType.TextFile);
            log.ErrorLogPath = Path.Combine(tenant, "Log");
            Assert.True(Common.OpenSQLConnection("", "", "", 0, "", out sql, out ole, out lite, 2, "Test", Valuestore.accessdblocation));
            foreach (string table in new[] { TeamsInfoTable, MeetingsTable, MessagesTable })
                Assert.True(Common.ExecuteQuery(table, sql, ole, lite, 2, "Test"));
            server = new WebEndpointsServer();
        }

        public void Dispose()
        {
            server.Dispose();
            lite.Dispose();
            SQLiteConnection.ClearAllPools();
            Environment.SetEnvironmentVariable("TENANT_STANDIN_DIR", null);
            Valuestore.accessdblocation = null;
            Valuestore.SelectedTeamsList.Clear();
            ErrorLog.CreateErrorLogWriter(LogFileType.TextFile);
            Directory.Delete(tenant, true);
        }

        static string User(string alias, string name)
        {
            return "{\"UserPrincipalName\":\"" + alias + "@contoso.example\",\"DisplayName\":\"" + name + "\",\"ExternalDirectoryObjectId\":\"id-" + alias + "\"}";
        }

        DataTable Read(string query)
        {
            DataTable table = new DataTable();
            using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(query, lite))
                adapter.Fill(table);
            return table;
        }

        static void ChooseSales()
        {
            Valuestore.SelectedTeamsList.Add(new TeamsReceipentCollection { Tag = "team-sales", lstName = "Sales", lstEmailAddress = "sales@contoso.example" });
        }

        [Fact]
        public void EveryTeamIsListedWithItsChannelAndMemberCounts()
        {
            Sample.GetSessionIndex("TeamsInfo", sql, ole, lite, 2);
            new Sample().GetTeamsInfo("admin@contoso.example", "pw", "TeamsInfo", null, sql, ole, lite, 2, "", null);

            DataTable rows = Read("SELECT * FROM TeamsInfo ORDER BY [Display name]");
            Assert.Equal(new[] { "Marketing", "Sales" }, rows.Rows.Cast<DataRow>().Select(r => (string)r["Display name"]));
            Assert.Equal("1", rows.Rows[0]["Number of Channels"]);
            Assert.Equal("2", rows.Rows[0]["Number of Members"]);
            Assert.Equal("Public", rows.Rows[0]["Visibility"]);
            Assert.Equal("sales@contoso.example", rows.Rows[1]["Mail Id"]);
            Assert.Equal("2", rows.Rows[1]["Number of Channels"]);
            Assert.Equal(1, Convert.ToInt32(rows.Rows[1]["SessionIndex"]));
        }

        [Fact]
        public void ATeamWhoseMembersSpanSeveralPagesHasItsWholeMemberCountOnEveryRow()
        {
            // 150 members: Graph answers with a page of 100, then one of 50.
            string[] aliases = Enumerable.Range(1, 150).Select(i => "user" + i).ToArray();
            File.WriteAllText(Path.Combine(tenant, "users.json"), "[" + string.Join(",", aliases.Select(a => User(a, a))) + "]");
            File.WriteAllText(Path.Combine(tenant, "groups.json"), "[{\"Name\":\"Everyone\",\"DisplayName\":\"Everyone\",\"PrimarySmtpAddress\":\"everyone@contoso.example\","
                + "\"ExternalDirectoryObjectId\":\"team-all\",\"RecipientTypeDetails\":\"GroupMailbox\",\"ResourceProvisioningOptions\":[\"Team\"],"
                + "\"Members\":[" + string.Join(",", aliases.Select(a => "\"" + a + "@contoso.example\"")) + "]}]");
            Assert.True(Common.ExecuteQuery("create table TeamMembers([Teams Name] nvarchar,[Address of Teams] nvarchar,[Member Name] nvarchar,"
                + "[Number of Members] nvarchar,[Mail Id] nvarchar,[SessionIndex] int,[CurrentDate] datetime)", sql, ole, lite, 2, "Test"));
            Valuestore.SelectedTeamsList.Add(new TeamsReceipentCollection { Tag = "team-all", lstName = "Everyone", lstEmailAddress = "everyone@contoso.example" });
            Sample.GetSessionIndex("TeamMembers", sql, ole, lite, 2);
            new Sample().GetTeamMembersInfo("admin@contoso.example", "pw", "TeamMembers", null, sql, ole, lite, 2, "", null);

            DataTable rows = Read("SELECT * FROM TeamMembers");
            Assert.Equal(150, rows.Rows.Count);
            Assert.All(rows.Rows.Cast<DataRow>(), r => Assert.Equal("150", r["Number of Members"]));
        }

        [Fact]
        public void TheMeetingsOfAChosenTeamAreReadFromItsCalendar()
        {
            ChooseSales();
            Sample.GetSessionIndex("TeamsMeetings", sql, ole, lite, 2);
            new Sample().GetTeamsMeetingsInfo("admin@contoso.example", "pw", "TeamsMeetings", null, sql, ole, lite, 2, "", null);

            DataRow meeting = Read("SELECT * FROM TeamsMeetings").Rows.Cast<DataRow>().Single();
            Assert.Equal("Sales", meeting["Teams Name"]);
            Assert.Equal("Weekly sync", meeting["Subject"]);
            Assert.Equal("Room 1", meeting["Location"]);
            Assert.Equal("high", meeting["Importance"]);
            Assert.Equal("10", meeting["Reminder before start (in mins)"]);
            Assert.Equal("alexw@contoso.example", meeting["Organizer"]);
            Assert.Equal("meganb@contoso.example", meeting["Required Attendees"]);
            Assert.Equal(new DateTime(2026, 3, 2, 10, 0, 0, DateTimeKind.Utc).ToLocalTime().ToString(), meeting["Start Time"]);
            Assert.StartsWith("Occurs every monday @ ", (string)meeting["Recurrence"]);
        }

        [Fact]
        public void AMeetingWhoseSubjectHoldsAnEncodedQuoteIsStillRead()
        {
            File.WriteAllText(Path.Combine(tenant, "mail", "sales@contoso.example", "Calendar", "plan.eml"), "From: Alex Wilber <alexw@contoso.example>\r\n"
                + "Subject: Plan &quot;Q2&quot;\r\nDate: Mon, 02 Mar 2026 08:00:00 +0000\r\nX-Item-Class: IPM.Appointment\r\n"
                + "X-Start: Tue, 03 Mar 2026 10:00:00 +0000\r\nX-End: Tue, 03 Mar 2026 11:00:00 +0000\r\n\r\nPlan\r\n");
            ChooseSales();
            Sample.GetSessionIndex("TeamsMeetings", sql, ole, lite, 2);
            new Sample().GetTeamsMeetingsInfo("admin@contoso.example", "pw", "TeamsMeetings", null, sql, ole, lite, 2, "", null);

            Assert.Equal(new[] { "Plan \"Q2\"", "Weekly sync" }, Read("SELECT * FROM TeamsMeetings ORDER BY [Subject]").Rows.Cast<DataRow>().Select(r => (string)r["Subject"]));
        }

        [Fact]
        public void TheRepliesToAChannelMeetingAreCountedPerSender()
        {
            ChooseSales();
            Sample.GetSessionIndex("TeamsMeetingsMessages", sql, ole, lite, 2);
            new Sample().GetTeamsMeetingsMessagesInfo("admin@contoso.example", "pw", "TeamsMeetingsMessages", null, sql, ole, lite, 2, "", null);

            DataTable rows = Read("SELECT * FROM TeamsMeetingsMessages ORDER BY [Sender]");
            Assert.Equal(new[] { "Alex Wilber:2", "Megan Bowen:1" }, rows.Rows.Cast<DataRow>().Select(r => r["Sender"] + ":" + r["Count"]));
            Assert.All(rows.Rows.Cast<DataRow>(), r =>
            {
                Assert.Equal("General", r["Channel"]);
                Assert.Equal("Weekly sync", r["Subject"]);
                Assert.Equal("alexw@contoso.example", r["Organizer"]);
                Assert.Equal("3", r["Total Count"]);
            });
        }

        [Fact]
        public void AChannelMeetingWhoseBodiesHoldAnEncodedQuoteIsStillCounted()
        {
            string groups = Path.Combine(tenant, "groups.json");
            File.WriteAllText(groups, File.ReadAllText(groups).Replace("\"Body\":\"Weekly sync\"", "\"Body\":\"Weekly &quot;sync&quot;\"")
                .Replace("\"Body\":\"Notes\"", "\"Body\":\"&quot;Notes&quot;\""));
            ChooseSales();
            Sample.GetSessionIndex("TeamsMeetingsMessages", sql, ole, lite, 2);
            new Sample().GetTeamsMeetingsMessagesInfo("admin@contoso.example", "pw", "TeamsMeetingsMessages", null, sql, ole, lite, 2, "", null);

            DataTable rows = Read("SELECT * FROM TeamsMeetingsMessages ORDER BY [Sender]");
            Assert.Equal(new[] { "Alex Wilber:2", "Megan Bowen:1" }, rows.Rows.Cast<DataRow>().Select(r => r["Sender"] + ":" + r["Count"]));
        }

        [Fact]
        public void ATeamThatAnswersWithAnErrorDoesNotStopTheNextTeamsChannels()
        {
            Assert.True(Common.ExecuteQuery(ChannelsTable, sql, ole, lite, 2, "Test"));
            Valuestore.SelectedTeamsList.Add(new TeamsReceipentCollection { Tag = "team-gone", lstName = "Gone", lstEmailAddress = "gone@contoso.example" });
            ChooseSales();
            Sample.GetSessionIndex("TeamsChannelsGeneral_1", sql, ole, lite, 2);
            new Sample().GetTeamsChannelsInfo("admin@contoso.example", "pw", "TeamsChannelsGeneral_1", null, sql, ole, lite, 2, "", null);

            Assert.Equal(new[] { "Sales|Deals", "Sales|General" },
                Read("SELECT * FROM TeamsChannelsGeneral_1 ORDER BY [Channel Name]").Rows.Cast<DataRow>().Select(r => r["Teams Name"] + "|" + r["Channel Name"]));
        }
    }
}

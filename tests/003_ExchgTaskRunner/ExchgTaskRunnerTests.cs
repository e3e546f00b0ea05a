using System;
using System.IO;
using System.Linq;
using System.Reflection;
using MailSuite.Support;
using Xunit;
using Runner = ExchgTaskRunner.ExchgTaskRunner;
using XmlDetails = ExchgTaskRunner.XmlDetails;

namespace Tests.ExchgTaskRunner
{
    // ExchgTaskRunner.exe is started by the main program or the task scheduler with the task's name;
    // its load checks the licence first and closes when it is refused (the evaluator always
    // refuses). Behind the check, the run takes the task the Exchange scheduler wrote and exports
    // its report: here the licence matrix (Graph over the web endpoints stand-in) and the members of
    // the chosen distribution groups (Exchange Online stand-in, into the tenant's SQLite report
    // database). The tenant folder, settings.xml, the credential store and the licence globals are
    // process-wide.
    [Collection("ErrorLog")]
    public class ExchgTaskRunnerTests : IDisposable
    {
        const string Admin = "admin@contoso.example";
        readonly TestTenant testTenant = new TestTenant("exchange");
        readonly SettingsXml settingsXml;
        readonly WebEndpointsServer server;
        readonly StaticState settings = new StaticState(typeof(Valuestore), typeof(global::SPOnlineReporter.SPProduct));

        public ExchgTaskRunnerTests()
        {
            string tenant = testTenant.Tenant;
            // Two users with a licence pack of two service plans.
            File.WriteAllText(Path.Combine(tenant, "tenant.json"), "{\"AccountSkus\":[{\"AccountSkuId\":\"contoso:ENTERPRISEPACK\",\"SkuPartNumber\":\"ENTERPRISEPACK\","
                + "\"SkuId\":\"6fd2c87f-b296-42f0-b197-1e91e994b900\",\"ActiveUnits\":5,\"ServiceStatus\":["
                + "{\"ServicePlan\":{\"ServiceName\":\"TEAMS1\",\"ServicePlanId\":\"57ff2da0-773e-42df-b2af-ffb7a2317929\",\"ServiceType\":\"TeamspaceAPI\",\"TargetClass\":\"User\"}},"
                + "{\"ServicePlan\":{\"ServiceName\":\"EXCHANGE_S_ENTERPRISE\",\"ServicePlanId\":\"efb87545-963c-4e0d-99df-69c6916d9eb0\",\"ServiceType\":\"Exchange\",\"TargetClass\":\"User\"}}]}]}");
            File.WriteAllText(Path.Combine(tenant, "users.json"), "["
                + "{\"Name\":\"Alex Wilber\",\"DisplayName\":\"Alex Wilber\",\"FirstName\":\"Alex\",\"LastName\":\"Wilber\",\"UserPrincipalName\":\"alexw@contoso.example\",\"UsageLocation\":\"US\",\"Identity\":\"Alex Wilber\",\"WhenCreated\":\"2024-01-02T10:00:00\",\"WhenChanged\":\"2024-01-03T10:00:00\","
                + "\"Licenses\":[{\"AccountSkuId\":\"contoso:ENTERPRISEPACK\",\"ServiceStatus\":[{\"ServicePlan\":{\"ServiceName\":\"EXCHANGE_S_ENTERPRISE\"},\"ProvisioningStatus\":\"Disabled\"}]}]},"
                + "{\"Name\":\"Megan Bowen\",\"DisplayName\":\"Megan Bowen\",\"FirstName\":\"Megan\",\"LastName\":\"Bowen\",\"UserPrincipalName\":\"meganb@contoso.example\",\"UsageLocation\":\"DE\",\"Identity\":\"Megan Bowen\",\"WhenCreated\":\"2024-01-02T10:00:00\",\"WhenChanged\":\"2024-01-03T10:00:00\","
                + "\"Licenses\":[{\"AccountSkuId\":\"contoso:ENTERPRISEPACK\"}]}]");
            // Two distribution groups: both users in Project X, Megan alone in Sales Team.
            File.WriteAllText(Path.Combine(tenant, "groups.json"), "["
                + "{\"Name\":\"Project X\",\"DisplayName\":\"Project X\",\"Identity\":\"Project X\",\"Alias\":\"projectx\",\"PrimarySmtpAddress\":\"projectx@contoso.example\",\"GroupType\":\"Universal\",\"RecipientType\":\"MailUniversalDistributionGroup\",\"RecipientTypeDetails\":\"MailUniversalDistributionGroup\",\"HiddenFromAddressListsEnabled\":false,\"RequireSenderAuthenticationEnabled\":true,\"MaxReceiveSize\":\"Unlimited\",\"MaxSendSize\":\"Unlimited\",\"MemberJoinRestriction\":\"Closed\",\"MemberDepartRestriction\":\"Closed\",\"ManagedBy\":[\"alexw\"],\"AcceptMessagesOnlyFrom\":[],\"RejectMessagesFrom\":[],\"GrantSendOnBehalfTo\":[],\"WhenCreated\":\"2024-01-02T10:00:00\",\"WhenChanged\":\"2024-01-03T10:00:00\",\"Members\":[\"alexw@contoso.example\",\"meganb@contoso.example\"]},"
                + "{\"Name\":\"Sales Team\",\"DisplayName\":\"Sales Team\",\"Identity\":\"Sales Team\",\"Alias\":\"sales\",\"PrimarySmtpAddress\":\"sales@contoso.example\",\"GroupType\":\"Universal\",\"RecipientType\":\"MailUniversalDistributionGroup\",\"RecipientTypeDetails\":\"MailUniversalDistributionGroup\",\"HiddenFromAddressListsEnabled\":false,\"RequireSenderAuthenticationEnabled\":true,\"MaxReceiveSize\":\"Unlimited\",\"MaxSendSize\":\"Unlimited\",\"MemberJoinRestriction\":\"Closed\",\"MemberDepartRestriction\":\"Closed\",\"ManagedBy\":[\"alexw\"],\"AcceptMessagesOnlyFrom\":[],\"RejectMessagesFrom\":[],\"GrantSendOnBehalfTo\":[],\"WhenCreated\":\"2024-01-02T10:00:00\",\"WhenChanged\":\"2024-01-03T10:00:00\",\"Members\":[\"meganb@contoso.example\"]}]");
            // The account is stored as the schedulers store it.
            new global::SPOnlineReporter.ProfileManager().AddProfile(Admin, "S3cret!");

            // The data folder that settings.xml names holds the server settings: the report
            // database is the tenant's SQLite file.
            string data = Path.Combine(testTenant.Dir, "data");
            settingsXml = new SettingsXml(data, "6x", "1x");
            Directory.CreateDirectory(Path.Combine(data, "DB"));
            SettingsXml.ChooseSQLite(data);
            Valuestore.TenantName = "contoso";
            Valuestore.UseMFA = false;
            Valuestore.RecipientCollection = null;
            server = new WebEndpointsServer();
        }

        public void Dispose()
        {
            server.Dispose();
            settings.Dispose();
            settingsXml.Dispose();
            testTenant.Dispose();
        }

        // The task as LoadTaskSettings reads it from the scheduler's files (its settings, the chosen
        // recipients), run as the form's load starts it: on a pool thread, the form's window there.
        void Run(string category, string report, string header, string exportPath)
        {
            XmlDetails task = new XmlDetails
            {
                ReportCategory = category, ReportName = report, ReportHeader = header, UserName = Admin, TenantName = "contoso",
                ExportChecked = true, ExportPath = exportPath, OverwriteConditions = "overwrite",
            };
            Runner form = new Runner();
            foreach (var field in new[] { new object[] { "reportDetails", task }, new object[] { "reportCategory", category }, new object[] { "reportIdKey", report }, new object[] { "reportHeader", header } })
                typeof(Runner).GetField((string)field[0], BindingFlags.Instance | BindingFlags.NonPublic).SetValue(form, field[1]);
            Valuestore.UserName = Admin;
            Valuestore.Password = "S3cret!";
            // The run that the collection checks for a cancel, as Load keeps it.
            typeof(Runner).GetField("runnerForm", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(form, new System.Threading.Tasks.TaskCompletionSource<bool>().Task);
            MethodInfo run = typeof(Runner).GetMethod("bgworker_DoWork", BindingFlags.Instance | BindingFlags.NonPublic);
            IntPtr handle = form.Handle;
            System.Threading.Tasks.Task worker = System.Threading.Tasks.Task.Run(() => (System.Threading.Tasks.Task)run.Invoke(form, new object[] { form, EventArgs.Empty }));
            Workers.Pump(worker);
        }

        [Fact]
        public void StartEndsAtTheRefusedLicenceCheck()
        {
            Valuestore.ExchgEvalLimit = 5;

            typeof(Runner).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "Weekly mailboxes" } });

            // Main returned: the form closed at the check, before the task's files were read.
            Assert.Equal("Weekly mailboxes", Runner._TaskName);
            Assert.True(global::SPOnlineReporter.SPProduct.gblnEvalExpired);
            Assert.Equal(0, Valuestore.ExchgEvalLimit);
        }

        [Fact]
        public void LicenceMatrixTaskExportsEveryUsersServicePlans()
        {
            string export = Path.Combine(testTenant.Dir, "matrix.csv");
            Run("license1", "LI10", "License type by Users (Matrix Format)", export);

            string[] lines = File.ReadAllLines(export);
            Assert.Contains(lines, l => l.StartsWith("\"Alex Wilber\",") && l.Contains("\"alexw@contoso.example\"") && l.Contains("\"ENTERPRISEPACK\""));
            Assert.Contains(lines, l => l.StartsWith("\"Megan Bowen\",") && l.Contains("\"meganb@contoso.example\""));
        }

        [Fact]
        public void DistributionGroupMembersTaskCollectsTheChosenGroupsIntoTheReportDatabase()
        {
            // The groups chosen in the scheduler (Recipients.xml), keyed by address, as the load reads them.
            Valuestore.RecipientCollection = new System.Collections.Generic.Dictionary<string, string[]>
            {
                { "sales@contoso.example", new[] { "Sales Team", "sales@contoso.example", "CN=sales", "sales", "Sales Team" } },
                { "projectx@contoso.example", new[] { "Project X", "projectx@contoso.example", "CN=projectx", "projectx", "Project X" } },
            };
            Run("groups1", "DG8", "Members of distribution groups", Path.Combine(testTenant.Dir, "groups.csv"));

            // Under Mono the export's table loader fails at the WPF MainUI.InactiveDays (README); the report's rows are in the store.
            using (var db = new System.Data.SQLite.SQLiteConnection("Data Source=" + Path.Combine(testTenant.Dir, "data", "DB", "contoso.sqlite")))
            {
                db.Open();
                var general = new System.Data.DataTable();
                new System.Data.SQLite.SQLiteDataAdapter("select * from DistributionGroupGeneral", db).Fill(general);
                var members = new System.Data.DataTable();
                new System.Data.SQLite.SQLiteDataAdapter("select * from DistributionGroupMember", db).Fill(members);
                Assert.Equal(new[] { "Project X", "Sales Team" }, general.Rows.Cast<System.Data.DataRow>().Select(r => (string)r["Display Name"]).OrderBy(n => n));
                Assert.Equal(new[] { "projectx@contoso.example alexw@contoso.example 2", "projectx@contoso.example meganb@contoso.example 2", "sales@contoso.example meganb@contoso.example 1" },
                    members.Rows.Cast<System.Data.DataRow>().Select(r => r["Object Path"] + " " + r["E-mail"] + " " + r["Number of members"]).OrderBy(m => m));
            }
        }

        [Fact]
        public void MailVolumeBySubjectTaskCountsEachChosenMailboxsInboxIntoTheReportDatabase()
        {
            // Alex has two mails of one subject in his Inbox, Megan one; Lee has no mailbox folder, so
            // impersonating him fails, and the signed-in account's own Inbox must not be counted as his.
            foreach (var mail in new[] { new[] { "alexw", "a1", "Budget" }, new[] { "alexw", "a2", "Budget" }, new[] { "meganb", "m1", "Offsite" }, new[] { "admin", "own", "Admin only" } })
            {
                string box = Path.Combine(testTenant.Tenant, "mail", mail[0] + "@contoso.example", "Inbox");
                Directory.CreateDirectory(box);
                File.WriteAllText(Path.Combine(box, mail[1] + ".eml"), "From: x@fabrikam.example\r\nTo: " + mail[0] + "@contoso.example\r\nSubject: " + mail[2] + "\r\nDate: Mon, 2 Dec 2024 09:00:00 +0000\r\n\r\nbody\r\n");
            }
            // The task's inputs as the scheduler writes them: the Inbox, any time, no filters.
            Runner._TaskName = "Inbox volume";
            string task = Path.Combine(testTenant.Dir, "data", "Task Settings", "ExchgOnlineReporter", "Inbox volume");
            Directory.CreateDirectory(task);
            File.WriteAllText(Path.Combine(task, "MailboxFolders.xml"), "<NewDataSet><FolderIds><FolderId>inbox</FolderId></FolderIds></NewDataSet>");
            File.WriteAllText(Path.Combine(task, "MailAnalytics.xml"), "<NewDataSet><AnalyticsProperties><SelectedDate>Anytime</SelectedDate><SelectedTime></SelectedTime><DateValue></DateValue><Subject></Subject><Body></Body>"
                + "<SizeCondition></SizeCondition><ItemSizeValue></ItemSizeValue><AttachmentType></AttachmentType><AttachmentSize></AttachmentSize><IncludeShared>false</IncludeShared></AnalyticsProperties></NewDataSet>");
            Valuestore.RecipientCollection = new System.Collections.Generic.Dictionary<string, string[]>
            {
                { "alexw@contoso.example", new[] { "Alex Wilber", "alexw@contoso.example" } },
                { "meganb@contoso.example", new[] { "Megan Bowen", "meganb@contoso.example" } },
                { "leew@contoso.example", new[] { "Lee Gu", "leew@contoso.example" } },
            };
            Run("lstMailVolumeReport", "MA1", "Mail Volume by Subject", Path.Combine(testTenant.Dir, "volume.csv"));

            using (var db = new System.Data.SQLite.SQLiteConnection("Data Source=" + Path.Combine(testTenant.Dir, "data", "DB", "contoso.sqlite")))
            {
                db.Open();
                var rows = new System.Data.DataTable();
                new System.Data.SQLite.SQLiteDataAdapter("select * from tblMailVolumebySubject", db).Fill(rows);
                Assert.Equal(new[] { "alexw@contoso.example Budget 2", "meganb@contoso.example Offsite 1" },
                    rows.Rows.Cast<System.Data.DataRow>().Select(r => r["Email Address"] + " " + r["Message Subject"] + " " + r["Total Mail Count"]).OrderBy(m => m));
            }
        }

        [Fact]
        public void MailVolumeTaskWithAnExactBodyPhraseCountsTheMailsWhoseBodyHoldsIt()
        {
            // Two of Alex's mails hold the phrase in their body, none in its subject; the third holds neither.
            foreach (var mail in new[] { new[] { "a1", "Budget", "The quarterly budget is attached." }, new[] { "a2", "Budget", "See the Quarterly Budget." }, new[] { "a3", "Offsite", "Lunch is at noon." } })
            {
                string box = Path.Combine(testTenant.Tenant, "mail", "alexw@contoso.example", "Inbox");
                Directory.CreateDirectory(box);
                File.WriteAllText(Path.Combine(box, mail[0] + ".eml"), "From: x@fabrikam.example\r\nTo: alexw@contoso.example\r\nSubject: " + mail[1] + "\r\nDate: Mon, 2 Dec 2024 09:00:00 +0000\r\n\r\n" + mail[2] + "\r\n");
            }
            // The body condition as the scheduler writes it: "<condition>:<value>".
            Runner._TaskName = "Budget mails";
            string task = Path.Combine(testTenant.Dir, "data", "Task Settings", "ExchgOnlineReporter", "Budget mails");
            Directory.CreateDirectory(task);
            File.WriteAllText(Path.Combine(task, "MailboxFolders.xml"), "<NewDataSet><FolderIds><FolderId>inbox</FolderId></FolderIds></NewDataSet>");
            File.WriteAllText(Path.Combine(task, "MailAnalytics.xml"), "<NewDataSet><AnalyticsProperties><SelectedDate>Anytime</SelectedDate><SelectedTime></SelectedTime><DateValue></DateValue><Subject></Subject><Body>The Exact Phrase:quarterly budget</Body>"
                + "<SizeCondition></SizeCondition><ItemSizeValue></ItemSizeValue><AttachmentType></AttachmentType><AttachmentSize></AttachmentSize><IncludeShared>false</IncludeShared></AnalyticsProperties></NewDataSet>");
            Valuestore.RecipientCollection = new System.Collections.Generic.Dictionary<string, string[]> { { "alexw@contoso.example", new[] { "Alex Wilber", "alexw@contoso.example" } } };
            Run("lstMailVolumeReport", "MA1", "Mail Volume by Subject", Path.Combine(testTenant.Dir, "volume.csv"));

            using (var db = new System.Data.SQLite.SQLiteConnection("Data Source=" + Path.Combine(testTenant.Dir, "data", "DB", "contoso.sqlite")))
            {
                db.Open();
                var rows = new System.Data.DataTable();
                new System.Data.SQLite.SQLiteDataAdapter("select * from tblMailVolumebySubject", db).Fill(rows);
                Assert.Equal(new[] { "alexw@contoso.example Budget 2" }, rows.Rows.Cast<System.Data.DataRow>().Select(r => r["Email Address"] + " " + r["Message Subject"] + " " + r["Total Mail Count"]));
            }
        }

        [Fact]
        public void ResponseTimeInputsAreReadFromTheDataFolderThatSettingsXmlNames()
        {
            // The scheduler writes the task's response-time inputs under the data folder settings.xml names.
            string task = Path.Combine(testTenant.Dir, "data", "Task Settings", "ExchgOnlineReporter", "Response times");
            Directory.CreateDirectory(task);
            File.WriteAllText(Path.Combine(task, "ResponseTimeSummaryInputs.xml"), "<NewDataSet><ResponseTimeSummaryInputs><DateRangeType>On</DateRangeType>"
                + "<FromDate>2024-03-01T00:00:00</FromDate><ExceedTimeValue>2</ExceedTimeValue><ExceedTimeValueType>Hours</ExceedTimeValueType><IsAutoMailsAdd>false</IsAutoMailsAdd></ResponseTimeSummaryInputs></NewDataSet>");
            Runner._TaskName = "Response times";
            Valuestore.ReportId = "Resp_Time_Summary";

            typeof(Runner).GetMethod("LoadAnalyticsInputs", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(new Runner(), null);

            Assert.Equal(new DateTime(2024, 3, 1), Valuestore.UserinboxinputDetails.Single().FromDate);
        }

        [Fact]
        public void ChartWorkbookInRenameModeIsWrittenUnderATimestampedNameBesideTheLastOne()
        {
            string export = Path.Combine(testTenant.Dir, "export");
            Directory.CreateDirectory(export);
            File.WriteAllText(Path.Combine(export, "Mail growth.xlsx"), "last run");
            var table = new System.Data.DataTable();
            foreach (string column in new[] { "Period", "Jan 2026", "Feb 2026" })
                table.Columns.Add(column);
            table.Rows.Add("Total Count", "3", "5");
            Runner form = new Runner();
            Private.Set(form, "reportDetails", new XmlDetails { ReportHeader = "Mail growth", ExportPath = Path.Combine(export, "Mail growth.xlsx"), OverwriteConditions = "rename" });

            form.CreateExcelFileAndExportChart(table);

            Assert.Equal("last run", File.ReadAllText(Path.Combine(export, "Mail growth.xlsx")));
            Assert.Single(Directory.GetFiles(export, "Mail growth_*.xlsx"));
        }

        [Fact]
        public void FillingTheDistributionInboundReportExportsTheSessionsRowsByDisplayName()
        {
            // Two mails of session 1 as the inbound collection stores them, and one of an older session.
            using (var db = new System.Data.SQLite.SQLiteConnection("Data Source=" + Path.Combine(testTenant.Dir, "data", "DB", "contoso.sqlite")))
            {
                db.Open();
                new System.Data.SQLite.SQLiteCommand("CREATE TABLE GetDistributionInbound_tbl ([Group Name] [nvarchar] NULL, [Display Name] [nvarchar] NULL, [Mail Address][nvarchar] NULL, [Subject] [nvarchar] NULL, [From] [nvarchar] NULL, [To] [nvarchar] NULL, [Received Date] [datetime] NULL, [Sent Date] [datetime] NULL, [Folder Name][nvarchar] NULL, [Folder Path] [nvarchar] NULL, [Size(KB)] [nvarchar] NULL, [HasAttachments] [nvarchar] NULL, [Last Modified Date] [datetime] NULL, [Last Modified By] [nvarchar] NULL, [SessionID] [int] NULL, [Refreshed On] [datetime] NULL)", db).ExecuteNonQuery();
                foreach (var mail in new[] { new object[] { "Megan Bowen", "Offsite", 1 }, new object[] { "Alex Wilber", "Budget", 1 }, new object[] { "Lee Gu", "Old news", 0 } })
                {
                    var insert = new System.Data.SQLite.SQLiteCommand("insert into GetDistributionInbound_tbl ([Group Name], [Display Name], [Subject], [SessionID]) values ('Project X', @name, @subject, @session)", db);
                    insert.Parameters.AddWithValue("@name", mail[0]);
                    insert.Parameters.AddWithValue("@subject", mail[1]);
                    insert.Parameters.AddWithValue("@session", mail[2]);
                    insert.ExecuteNonQuery();
                }
            }
            string export = Path.Combine(testTenant.Dir, "inbound.csv");
            XmlDetails task = new XmlDetails { ReportHeader = "Inbound mails of distribution groups", ExportChecked = true, ExportPath = export, OverwriteConditions = "overwrite" };
            object reader = Private.Field<object>(new Runner(), "reportHandler");

            reader.GetType().GetMethod("FillDistributionInbound").Invoke(reader, new object[] { null, "", 1, task });

            string[] rows = File.ReadAllLines(export).Where(l => l.Contains("\"Project X\"")).ToArray();
            Assert.Equal(2, rows.Length);
            Assert.Contains("\"Alex Wilber\"", rows[0]);
            Assert.Contains("\"Megan Bowen\"", rows[1]);
        }

        [Fact]
        public void FillingTheDistributionOutboundReportExportsTheSessionsRows()
        {
            using (var db = new System.Data.SQLite.SQLiteConnection("Data Source=" + Path.Combine(testTenant.Dir, "data", "DB", "contoso.sqlite")))
            {
                db.Open();
                new System.Data.SQLite.SQLiteCommand("CREATE TABLE GetDistributionOutbound_tbl ([Group Name] [nvarchar] NULL, [Subject] [nvarchar] NULL, [From] [nvarchar] NULL, [To] [nvarchar] NULL, [Received Date] [datetime] NULL, [Sent Date] [datetime] NULL, [Folder Name][nvarchar] NULL, [Folder Path] [nvarchar] NULL, [Size(KB)] [nvarchar] NULL, [HasAttachments] [nvarchar] NULL, [Last Modified Date] [datetime] NULL, [Last Modified By] [nvarchar] NULL, [SessionID] [int] NULL, [Refreshed On] [datetime] NULL)", db).ExecuteNonQuery();
                new System.Data.SQLite.SQLiteCommand("insert into GetDistributionOutbound_tbl ([Group Name], [Subject], [SessionID]) values ('Project X', 'Budget', 1), ('Project X', 'Old news', 0)", db).ExecuteNonQuery();
            }
            string export = Path.Combine(testTenant.Dir, "outbound.csv");
            XmlDetails task = new XmlDetails { ReportHeader = "Outbound mails of distribution groups", ExportChecked = true, ExportPath = export, OverwriteConditions = "overwrite" };
            object reader = Private.Field<object>(new Runner(), "reportHandler");

            reader.GetType().GetMethod("FillDistributionOutbound").Invoke(reader, new object[] { null, "", 1, task });

            Assert.Equal(new[] { "Budget" }, File.ReadAllLines(export).Where(l => l.Contains("\"Project X\"")).Select(l => l.Contains("\"Budget\"") ? "Budget" : l));
        }

        [Fact]
        public void ATaskOfACategoryTheRunnerDoesNotTakeRunsNothing()
        {
            string export = Path.Combine(testTenant.Dir, "matrix.csv");
            Run("License", "LI10", "License type by Users (Matrix Format)", export);

            Assert.False(File.Exists(export));
        }
    }
}

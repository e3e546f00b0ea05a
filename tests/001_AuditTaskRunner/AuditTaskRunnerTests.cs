using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AuditTaskRunner;
using IxneVio.Audit;
using MailSuite.Support;
using Newtonsoft.Json.Linq;
using Pelvera.Office.Application.Logging;
using Xunit;
using Runner = AuditTaskRunner.AuditTaskRunner;

using static Tests.Private;
namespace Tests.AuditTaskRunner
{
    // AuditTaskRunner.exe is started with the task name; its load asks the licence evaluator first, which
    // refuses, so the run ends there. Behind the check, the audit records that the Management Activity API
    // hands over are written into the audit database (one table per workload, SQLite here), and a named
    // report reads the task's events of its date range from there and exports them. settings.xml (the data
    // folder), the tenant folder, the credential store and the licence globals are process-wide.
    [Collection("ErrorLog")]
    public class AuditTaskRunnerTests : IDisposable
    {
        readonly TestTenant testTenant = new TestTenant("audit");
        readonly string dir;
        // The audit database's folder is read through Common.getLogFOlder, from the "1x" settings.xml.
        readonly SettingsXml settingsXml;

        public AuditTaskRunnerTests()
        {
            dir = testTenant.Dir;
            settingsXml = new SettingsXml(Path.Combine(dir, "data"), "6x", "1x");
            Valuestore.RecipientCollection = null;
        }

        public void Dispose()
        {
            Valuestore.RecipientCollection = null;
            settingsXml.Dispose();
            testTenant.Dispose();
        }

        static JObject Record(string id, string user, string operation, string time)
        {
            return JObject.Parse("{\"Id\":\"" + id + "\",\"UserId\":\"" + user + "\",\"Operation\":\"" + operation + "\",\"Workload\":\"Exchange\",\"RecordType\":1,\"CreationTime\":\"" + time + "\"}");
        }

        [Fact]
        public void CollectedRecordsAreStoredAndTheNamedReportExportsTheTasksEvents()
        {
            string export = Path.Combine(dir, "inbox-rules.csv");
            using (Runner form = new Runner())
            {
                IntPtr handle = form.Handle;
                Set(form, "taskDetails", new global::AuditTaskRunner.XmlDetails { TenantName = "contoso", ReportName = "AuditExchange3", ReportCategoryHeader = "Inbox rules", ExportChecked = true, ExportPath = export, OverwriteConditions = "overwrite" });
                Set(form, "fromDate", (DateTime?)new DateTime(2026, 3, 1));
                Set(form, "endDate", (DateTime?)new DateTime(2026, 3, 3));
                Set(form, "eventNames", new List<string> { "New-InboxRule" });

                // The records of one hour's content blob, as the collection stores them.
                ConcurrentBag<RowData> rows = new ConcurrentBag<RowData>();
                AuditAllColumns columns = new AuditAllColumns();
                columns.Fetch(Record("a1", "alexw@contoso.example", "New-InboxRule", "2026-03-02T10:00:00"), ref rows, 0, "03/02/2026 10:00:00", "03/02/2026 10:59:59");
                columns.Fetch(Record("a2", "meganb@contoso.example", "New-InboxRule", "2026-03-02T10:20:00"), ref rows, 1, "03/02/2026 10:00:00", "03/02/2026 10:59:59");
                columns.Fetch(Record("a3", "adelev@contoso.example", "MailItemsAccessed", "2026-03-02T10:30:00"), ref rows, 2, "03/02/2026 10:00:00", "03/02/2026 10:59:59");
                columns.Fetch(Record("a4", "alexw@contoso.example", "New-InboxRule", "2026-02-20T10:00:00"), ref rows, 3, "02/20/2026 10:00:00", "02/20/2026 10:59:59");
                Call(form, "CreateReportTables", 2, new List<ColumnsToCreate>(), "Exchangetbl");
                // The runner names it with Windows separators (one file name under Mono's SQLite).
                string database = Path.Combine(dir, "data") + "\\DB\\AuditDB\\GetAllValues2_contoso.sqlite";
                using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + database))
                {
                    connection.Open();
                    Call(form, "WriteRowsToSqlite", rows, connection);
                    using (SQLiteCommand count = new SQLiteCommand("select count(*) from Exchangetbl", connection))
                        Assert.Equal(4L, (long)count.ExecuteScalar());
                }

                // As the form's report worker runs it, the form's thread answering its progress calls.
                System.Threading.Tasks.Task run = System.Threading.Tasks.Task.Run(() => Call(form, "BackgroundWorkerDoWork", null, null));
                Workers.Pump(run);
            }

            string report = File.ReadAllText(export);
            Assert.Contains("meganb@contoso.example", report);
            // Other operations, and the same operation outside the date range, stay out.
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(report, "alexw@contoso.example"));
            Assert.DoesNotContain("adelev@contoso.example", report);
        }

        [Fact]
        public void TheSiteAdministrationReportOfTwoChosenUsersListsBoth()
        {
            string export = Path.Combine(dir, "site-admin.csv");
            Valuestore.RecipientCollection = new Dictionary<string, string[]> { { "alexw@contoso.example", new string[5] }, { "meganb@contoso.example", new string[5] } };
            using (Runner form = new Runner())
            {
                IntPtr handle = form.Handle;
                var details = new global::AuditTaskRunner.XmlDetails { TenantName = "contoso", ReportName = "AuditsiteAdministration5", ReportCategoryHeader = "Site administration", ExportChecked = true, ExportPath = export, OverwriteConditions = "overwrite" };
                Set(form, "taskDetails", details);
                Set(form, "fromDate", (DateTime?)new DateTime(2026, 3, 1));
                Set(form, "endDate", (DateTime?)new DateTime(2026, 3, 3));
                Set(form, "eventNames", new List<string> { "SiteCollectionAdminAdded" });

                ConcurrentBag<RowData> rows = new ConcurrentBag<RowData>();
                AuditAllColumns columns = new AuditAllColumns();
                foreach (var user in new[] { "alexw@contoso.example", "meganb@contoso.example" })
                    columns.Fetch(JObject.Parse("{\"Id\":\"" + user + "\",\"UserId\":\"" + user + "\",\"Operation\":\"SiteCollectionAdminAdded\",\"Workload\":\"SharePoint\",\"RecordType\":6,\"CreationTime\":\"2026-03-02T10:00:00\"}"), ref rows, rows.Count, "03/02/2026 10:00:00", "03/02/2026 10:59:59");
                Call(form, "CreateReportTables", 2, new List<ColumnsToCreate>(), "SharePointtbl");
                using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + Path.Combine(dir, "data") + "\\DB\\AuditDB\\GetAllValues2_contoso.sqlite"))
                {
                    connection.Open();
                    Call(form, "WriteRowsToSqlite", rows, connection);
                }

                // As the report worker runs it for this report: the SharePoint table only.
                Call(form, "BuildReportData", details, new List<string> { "SharePointtbl" });
            }

            string report = File.ReadAllText(export);
            Assert.Contains("alexw@contoso.example", report);
            Assert.Contains("meganb@contoso.example", report);
        }

        [Fact]
        public void ThePasswordChangeReportListsAUserWhoseNameHoldsAnHtmlEntity()
        {
            // Alex changed his password; Megan, whose display name holds an HTML entity, did not.
            File.WriteAllText(Path.Combine(testTenant.Tenant, "users.json"), "[{\"UserPrincipalName\":\"admin@contoso.example\"},{\"UserPrincipalName\":\"alexw@contoso.example\"},{\"UserPrincipalName\":\"meganb@contoso.example\",\"DisplayName\":\"Megan &quot;Meg&quot; Bowen\"}]");
            Assert.True(ProfileManagerBase.AddProfile("admin@contoso.example", "S3cret!"));
            System.Data.DataTable events = new System.Data.DataTable();
            events.Columns.Add("UserId");
            events.Columns.Add("CreationTime", typeof(DateTime));
            events.Columns.Add("EventDetails");
            events.Rows.Add("alexw@contoso.example", new DateTime(2026, 3, 2, 10, 0, 0), "Change user password.");

            System.Data.DataTable report;
            using (WebEndpointsServer server = new WebEndpointsServer())
            using (Runner form = new Runner())
            {
                Set(form, "taskDetails", new global::AuditTaskRunner.XmlDetails { TenantName = "contoso", UserName = "admin@contoso.example", ReportName = "AuditUser4" });
                report = (System.Data.DataTable)Call(form, "BuildLastLoginReport", events);
            }

            Assert.Contains(report.Rows.Cast<System.Data.DataRow>(), r => (string)r["User Name"] == "meganb@contoso.example" && (string)r["Last Modified Date"] == "Password not changed Recently");
        }

        // An event query task (the task's workloads, from the wizard's day on) as the form's load runs it
        // behind the licence check: the admin of the task signs in, each workload's subscription is started
        // and each hour's content read from the Management Activity API (the web endpoints stand-in).
        string CollectAs(string admin, DateTime day, DateTime? end = null)
        {
            Assert.True(ProfileManagerBase.AddProfile(admin, "S3cret!"));
            // A runner's process starts without the token that the subscription requests keep.
            typeof(OAuthMessageHandler).GetField("cachedResult", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            using (WebEndpointsServer server = new WebEndpointsServer())
            using (Runner form = new Runner())
            {
                IntPtr handle = form.Handle;
                Set(form, "taskDetails", new global::AuditTaskRunner.XmlDetails { TenantName = "contoso", UserName = admin, ReportName = "AuditQuery2", ReportCategoryHeader = "Event query report" });
                Set(form, "workloadCollection", new List<string> { "Audit.Exchange", "Audit.SharePoint" });
                Set(form, "fromDate", (DateTime?)day);
                Set(form, "endDate", (DateTime?)(end ?? day));
                Workers.Pump((System.Threading.Tasks.Task)Call(form, "CollectAuditData"));
            }
            return string.Concat(Directory.GetFiles(Path.Combine(dir, "Log")).Select(File.ReadAllText));
        }

        void WriteTenant(DateTime day)
        {
            File.WriteAllText(Path.Combine(testTenant.Tenant, "users.json"), "[{\"UserPrincipalName\":\"admin@contoso.example\"},{\"UserPrincipalName\":\"alexw@contoso.example\"},{\"UserPrincipalName\":\"meganb@contoso.example\"}]");
            File.WriteAllText(Path.Combine(testTenant.Tenant, "auditrecords.json"), new JArray(
                Record("a1", "alexw@contoso.example", "New-InboxRule", day.AddHours(9).ToString("s")),
                Record("a2", "meganb@contoso.example", "Set-InboxRule", day.AddHours(14).ToString("s")),
                Record("a3", "adelev@contoso.example", "New-InboxRule", day.AddHours(15).ToString("s")),
                Record("a4", "alexw@contoso.example", "MailItemsAccessed", day.AddHours(16).ToString("s")),
                JObject.Parse("{\"Id\":\"s1\",\"UserId\":\"alexw@contoso.example\",\"Operation\":\"FileAccessed\",\"Workload\":\"SharePoint\",\"RecordType\":6,\"CreationTime\":\"" + day.AddHours(10).ToString("s") + "\"}")).ToString());
        }

        [Fact]
        public void AnEventQueryTaskCollectsTheAuditLogAndANamedReportExportsTheChosenUsersEvents()
        {
            DateTime day = DateTime.Today.AddDays(-1);
            WriteTenant(day);
            CollectAs("admin@contoso.example", day);

            string database = Path.Combine(dir, "data") + "\\DB\\AuditDB\\GetAllValues2_contoso.sqlite";
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + database))
            {
                connection.Open();
                Assert.Equal(4L, (long)new SQLiteCommand("select count(*) from Exchangetbl", connection).ExecuteScalar());
                Assert.Equal(1L, (long)new SQLiteCommand("select count(*) from SharePointtbl", connection).ExecuteScalar());
            }

            // The inbox rules report of the two users chosen in the wizard (Recipients.xml).
            string export = Path.Combine(dir, "inbox-rules.csv");
            Valuestore.RecipientCollection = new Dictionary<string, string[]> { { "alexw@contoso.example", new string[5] }, { "meganb@contoso.example", new string[5] } };
            using (Runner form = new Runner())
            {
                IntPtr handle = form.Handle;
                Set(form, "taskDetails", new global::AuditTaskRunner.XmlDetails { TenantName = "contoso", ReportName = "AuditExchange3", ReportCategoryHeader = "Inbox rules", ExportChecked = true, ExportPath = export, OverwriteConditions = "overwrite" });
                Set(form, "fromDate", (DateTime?)day);
                Set(form, "endDate", (DateTime?)day);
                Set(form, "eventNames", new List<string> { "New-InboxRule", "Set-InboxRule" });
                Workers.Pump(System.Threading.Tasks.Task.Run(() => Call(form, "BackgroundWorkerDoWork", null, null)));
            }
            string report = File.ReadAllText(export);
            Assert.Contains("alexw@contoso.example", report);
            Assert.Contains("Set-InboxRule", report);
            // Another user's event of the report, and another event of a chosen user, stay out.
            Assert.DoesNotContain("adelev@contoso.example", report);
            Assert.DoesNotContain("MailItemsAccessed", report);
        }

        [Fact]
        public void ARerunFromTheLastCollectedDayStoresThatDaysRecordsOnce()
        {
            DateTime day = DateTime.Today.AddDays(-1);
            WriteTenant(day);
            DateTime end = day.AddHours(23).AddMinutes(59).AddSeconds(59);
            // The second run resumes at midnight of the stored last collected date.
            CollectAs("admin@contoso.example", day, end);
            CollectAs("admin@contoso.example", day, end);

            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + Path.Combine(dir, "data") + "\\DB\\AuditDB\\GetAllValues2_contoso.sqlite"))
            {
                connection.Open();
                Assert.Equal(4L, (long)new SQLiteCommand("select count(*) from Exchangetbl", connection).ExecuteScalar());
                Assert.Equal(1L, (long)new SQLiteCommand("select count(*) from SharePointtbl", connection).ExecuteScalar());
            }
        }

        [Fact]
        public void AnAccountTheTenantDoesNotHoldIsRefusedAtSignInAndNothingIsCollected()
        {
            DateTime day = DateTime.Today.AddDays(-1);
            WriteTenant(day);

            string log = CollectAs("intruder@contoso.example", day);

            Assert.Contains("AADSTS50034: The user account intruder@contoso.example does not exist", log);
            Assert.False(File.Exists(Path.Combine(testTenant.Tenant, "auditsubscriptions.json")));
        }

        [Fact]
        public void AnIntegerColumnTakesATextWithAFractionRoundedToAWholeNumber()
        {
            using (Runner form = new Runner())
            {
                Assert.Equal(1235L, Call(form, "ConvertValueToDbType", "1,234.50", "System.Int64"));
            }
        }

        [Fact]
        public void StartEndsAtTheRefusedLicenceCheck()
        {
            Valuestore.AuditEvalLimit = 5;

            typeof(Runner).Assembly.EntryPoint.Invoke(null, null);

            Assert.True(global::SPOnlineReporter.SPProduct.gblnEvalExpired);
            Assert.Equal(0, Valuestore.AuditEvalLimit);
        }
    }
}

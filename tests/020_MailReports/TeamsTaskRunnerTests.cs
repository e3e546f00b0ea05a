using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using IxneVio.Teams;
using MailSuite.Support;
using Xunit;
using Runner = TeamsTaskRunner.TeamsTaskRunner;

namespace Tests.MailReports
{
    // TeamsTaskRunner.exe is started with the task name; its load asks the licence evaluator first, which
    // refuses, so the run ends there. Behind the check, the run reads the task that the Teams scheduler
    // wrote (the report and the chosen teams), collects the report from Graph (the web endpoints stand-in
    // over a tenant folder) into the tenant's report database in a new session, loads the report's table of
    // that session from there, and exports and mails it.
    // settings.xml, the tenant folder, the credential store and the licence globals are process-wide.
    [Collection("ErrorLog")]
    public class TeamsTaskRunnerTests : IDisposable
    {
        const string Admin = "admin@contoso.example";
        readonly TestTenant testTenant = new TestTenant("teamsrunner");
        readonly SettingsXml settingsXml;
        readonly StaticState settings = new StaticState(typeof(Valuestore), typeof(global::SPOnlineReporter.SPProduct), typeof(Runner));

        public TeamsTaskRunnerTests()
        {
            string tenant = testTenant.Tenant;
            File.WriteAllText(Path.Combine(tenant, "users.json"), "["
                + "{\"UserPrincipalName\":\"alexw@contoso.example\",\"DisplayName\":\"Alex Wilber\",\"ExternalDirectoryObjectId\":\"id-alexw\"},"
                + "{\"UserPrincipalName\":\"meganb@contoso.example\",\"DisplayName\":\"Megan Bowen\",\"ExternalDirectoryObjectId\":\"id-meganb\"},"
                + "{\"UserPrincipalName\":\"adelev@contoso.example\",\"DisplayName\":\"Adele Vance\",\"ExternalDirectoryObjectId\":\"id-adelev\"}]");
            File.WriteAllText(Path.Combine(tenant, "groups.json"), "["
                + "{\"Name\":\"Sales\",\"DisplayName\":\"Sales\",\"PrimarySmtpAddress\":\"sales@contoso.example\",\"ExternalDirectoryObjectId\":\"team-sales\",\"RecipientTypeDetails\":\"GroupMailbox\","
                + "\"ResourceProvisioningOptions\":[\"Team\"],\"Members\":[\"alexw@contoso.example\",\"meganb@contoso.example\"]},"
                + "{\"Name\":\"Marketing\",\"DisplayName\":\"Marketing\",\"PrimarySmtpAddress\":\"marketing@contoso.example\",\"ExternalDirectoryObjectId\":\"team-mkt\",\"RecipientTypeDetails\":\"GroupMailbox\","
                + "\"ResourceProvisioningOptions\":[\"Team\"],\"Members\":[\"meganb@contoso.example\"]},"
                + "{\"Name\":\"Research\",\"DisplayName\":\"Research\",\"PrimarySmtpAddress\":\"research@contoso.example\",\"ExternalDirectoryObjectId\":\"team-res\",\"RecipientTypeDetails\":\"GroupMailbox\","
                + "\"ResourceProvisioningOptions\":[\"Team\"],\"Members\":[\"adelev@contoso.example\"]}]");
            new global::SPOnlineReporter.ProfileManager().AddProfile(Admin, "S3cret!");

            // The data folder that settings.xml names: the report database is the tenant's SQLite file.
            string data = Path.Combine(testTenant.Dir, "data");
            settingsXml = new SettingsXml(data, "6x", "1x");
            SettingsXml.ChooseSQLite(data);
            Valuestore.TenantName = "contoso";
            Valuestore.UserName = Admin;
            Valuestore.UseMFA = false;
            Valuestore.EmailUserName = "";
        }

        public void Dispose()
        {
            // A runner's process ends with its run. A mail that was not sent keeps its report file open until
            // the attachment is finalized, and a later run of the same report in the same second writes that file.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            settings.Dispose();
            Valuestore.SelectedTeamsList.Clear();
            settingsXml.Dispose();
            testTenant.Dispose();
        }

        [Fact]
        public void StartEndsAtTheRefusedLicenceCheck()
        {
            Valuestore.TeamsRecordsLimit = 5;

            typeof(Runner).Assembly.EntryPoint.Invoke(null, null);

            Assert.True(global::SPOnlineReporter.SPProduct.gblnEvalExpired);
            Assert.Equal(0, Valuestore.TeamsRecordsLimit);
        }

        // The task as the Teams scheduler saves it (the members report over the teams checked), then
        // run behind the licence check as the load runs it: the task's files, then its run on a pool thread.
        void RunTask(string task, string exportPath, Action<XElement> mail, params string[] teams)
        {
            using (TeamsScheduler scheduler = new TeamsScheduler(false, null, ""))
            {
                scheduler.Show();
                scheduler.cboReports.SelectedItem = "List of Teams and its members";
                foreach (TreeNode team in scheduler.tvTeams.Nodes)
                    team.Checked = teams.Contains(team.Text);
                scheduler.scheduleSettUI.txtTaskName.Text = task;
                scheduler.scheduleSettUI.txtExportPath.Text = exportPath;
                scheduler.SaveTask(Admin, "S3cret!");
            }
            // The scheduler offers no mail: its settings are set in the task file as the runner reads them.
            string file = Path.Combine(testTenant.Dir, "data", "Task Settings", "TeamsReports", task, task + ".xml");
            XDocument settings = XDocument.Load(file);
            mail(settings.Root.Element("TaskProperties"));
            settings.Save(file);

            Runner._TaskName = task;
            using (Runner form = new Runner())
            {
                IntPtr handle = form.Handle;
                // The load makes the run's history folder; the run's end writes its TaskHistory.xml there.
                Directory.CreateDirectory(Path.Combine(testTenant.Dir, "data", "Task History", "TeamsReports", task, Private.Field<string>(form, "runTimestamp")));
                Valuestore.SelectedTeamsList.Clear();
                Private.Call(form, "GetInfoFromXml", "", "");
                System.Threading.Tasks.Task run = new System.Threading.Tasks.Task(() => Private.Call(form, "InitilizeTask"));
                Private.Set(form, "reportTask", run);
                run.Start();
                Workers.Pump(run);
            }
        }

        [Fact]
        public void ATeamMembersTaskExportsAndMailsTheChosenTeamsOfThisRunOnly()
        {
            string export = Path.Combine(testTenant.Dir, "teams.csv");
            SmtpListener smtp = new SmtpListener();
            using (WebEndpointsServer server = new WebEndpointsServer())
            {
                // Another task collected the Sales team into the same report table before.
                RunTask("Sales members", "", p => { }, "Sales");
                smtp.Receive(() => RunTask("Team members", export, p =>
                {
                    p.Element("EmailChecked").Value = "true";
                    p.Element("SmtpServer").Value = "localhost";
                    p.Element("EmailFrom").Value = "reports@contoso.example";
                    p.Element("EmailTo").Value = "alexw@contoso.example";
                    p.Element("EmailSubject").Value = "Team members";
                    p.Element("EmailAttachmentFormat").Value = ".csv";
                }, "Marketing", "Research"));
            }

            string[] chosen = { "Marketing,marketing@contoso.example,1,Megan Bowen,meganb@contoso.example", "Research,research@contoso.example,1,Adele Vance,adelev@contoso.example" };
            foreach (string report in new[] { File.ReadAllText(export), smtp.Attachment("List of Teams and its members_") })
            {
                string[] rows = report.Split('\n').Select(l => l.Trim().Replace("\"", "")).Where(l => l.Contains("@contoso.example")).OrderBy(l => l).ToArray();
                Assert.Equal(chosen, rows);
            }
            Assert.Contains("RCPT TO:<alexw@contoso.example>", smtp.Commands);
            Assert.Contains("Subject: Team members", smtp.Message);
        }

        [Fact]
        public void ATaskThatMailsTheSpreadsheetFormatAttachesAWorkbookOfTheChosenTeams()
        {
            SmtpListener smtp = new SmtpListener();
            using (WebEndpointsServer server = new WebEndpointsServer())
            {
                smtp.Receive(() => RunTask("Team members sheet", "", p =>
                {
                    p.Element("EmailChecked").Value = "true";
                    p.Element("SmtpServer").Value = "localhost";
                    p.Element("EmailFrom").Value = "reports@contoso.example";
                    p.Element("EmailTo").Value = "alexw@contoso.example";
                    p.Element("EmailSubject").Value = "Team members";
                    p.Element("EmailAttachmentFormat").Value = ".xlsx";
                }, "Marketing"));
            }

            // The attachment as sent: its name, then its bytes (base64 in the message).
            string mail = smtp.Message;
            int at = mail.IndexOf("name=\"List of Teams and its members_", StringComparison.Ordinal);
            Assert.True(at > 0, mail);
            string name = mail.Substring(at + 6, mail.IndexOf('"', at + 6) - at - 6);
            Assert.EndsWith(".xlsx", name);
            string part = mail.Substring(mail.IndexOf("\r\n\r\n", at, StringComparison.Ordinal) + 4);
            byte[] bytes = Convert.FromBase64String(part.Substring(0, part.IndexOf("--", StringComparison.Ordinal)).Replace("\r\n", ""));
            using (DocumentFormat.OpenXml.Packaging.SpreadsheetDocument book = DocumentFormat.OpenXml.Packaging.SpreadsheetDocument.Open(new MemoryStream(bytes), false))
            {
                string[] cells = book.WorkbookPart.WorksheetParts.SelectMany(w => w.Worksheet.Descendants<DocumentFormat.OpenXml.Spreadsheet.Cell>()).Select(c => c.InnerText).ToArray();
                Assert.Contains("marketing@contoso.example", cells);
                Assert.Contains("meganb@contoso.example", cells);
            }
        }

        [Fact]
        public void ATaskWhoseReportMailIsNotSentIsRecordedAsFailed()
        {
            using (WebEndpointsServer server = new WebEndpointsServer())
            {
                // No mail server answers.
                RunTask("Unsent members", "", p =>
                {
                    p.Element("EmailChecked").Value = "true";
                    p.Element("SmtpServer").Value = "localhost";
                    p.Element("EmailFrom").Value = "reports@contoso.example";
                    p.Element("EmailTo").Value = "alexw@contoso.example";
                    p.Element("EmailSubject").Value = "Team members";
                    p.Element("EmailAttachmentFormat").Value = ".csv";
                }, "Sales");
            }

            string history = Assert.Single(Directory.GetFiles(Path.Combine(testTenant.Dir, "data", "Task History", "TeamsReports", "Unsent members"), "TaskHistory.xml", SearchOption.AllDirectories));
            Assert.Equal("Report Failed", XDocument.Load(history).Root.Element("TaskHistory").Element("TaskResult").Value);
        }

        // MI7 and MI8 (external inbox and sent items) in the report database (SQLite): each table the
        // report lists is created under that name, so a later run finds it.
        [Fact]
        public void TheExternalItemReportsTablesAreCreatedUnderTheirOwnNames()
        {
            Type manager = typeof(Runner).Assembly.GetType("MailReports.ReportTableManager");
            object tables = Activator.CreateInstance(manager, true);
            System.Data.SqlClient.SqlConnection sql;
            System.Data.OleDb.OleDbConnection ole;
            System.Data.SQLite.SQLiteConnection lite;
            Assert.True(Common.OpenSQLConnection("", "", "", 0, "", out sql, out ole, out lite, 2, "Test", Path.Combine(testTenant.Dir, "report.sqlite")));
            using (lite)
            {
                foreach (string report in new[] { "MI7", "MI8" })
                {
                    object[] args = { report, "MailItem", "", null };
                    manager.GetMethod("GetTableNames").Invoke(null, args);
                    foreach (string table in (System.Collections.Generic.List<string>)args[3])
                    {
                        manager.GetMethod("CheckAndCreateTable").Invoke(tables, new object[] { table, sql, ole, lite, (short)2, "" });
                        Assert.True(Common.DoesTableExistInDatabase(table, sql, ole, lite, 2), table);
                    }
                }
            }
        }
    }
}

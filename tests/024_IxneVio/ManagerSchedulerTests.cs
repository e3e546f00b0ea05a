using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using IxneVio;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;
using PelveraTaskScheduler;
using Xunit;

using static Tests.Private;
namespace Tests.IxneVio
{
    // Scheduling a manager report (ManagerScheduler, MainUI's "manager schedule" New Task): Finish asks
    // for the account the task runs as, then writes the task's file, Task Settings\Office365Manager\<task>\
    // <task>.xml of the data folder that settings.xml names, with the elements that ManagerTaskRunner
    // reads (ReadManagerXmlDetails), and its schedule, which starts ManagerTaskRunner with the task's name.
    // This machine has no Task Scheduler: the files are still written.
    // Process-wide state (settings.xml, the credential store, Valuestore): the "ErrorLog" collection.
    [Collection("ErrorLog")]
    public class ManagerSchedulerTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "mgrtask-" + Guid.NewGuid().ToString("N"));
        readonly SettingsXml settingsXml;

        public ManagerSchedulerTests()
        {
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("CREDENTIALMANAGER_DIR", dir);
            ErrorLog.CreateErrorLogWriter(LogFileType.TextFile).ErrorLogPath = Path.Combine(dir, "Log");
            settingsXml = new SettingsXml(Path.Combine(dir, "data"));
            Valuestore.TenantName = "contoso";
            Valuestore.UserName = "admin@contoso.example";
            Valuestore.Password = "S3cret!";
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("CREDENTIALMANAGER_DIR", null);
            ErrorLog.CreateErrorLogWriter(LogFileType.TextFile);
            settingsXml.Dispose();
            Directory.Delete(dir, true);
        }

        [Fact]
        public void AScheduledManagerReportIsWrittenAsItsRunnerReadsIt()
        {
            // The account the task runs as: the credentials dialog that Finish opens is filled and confirmed.
            var answer = new Timer { Interval = 200 };
            answer.Tick += (s, e) =>
            {
                foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f is global::SPOnlineReporter.ScheduleTaskCredentials).ToList())
                {
                    Field<TextBox>(open, "txtTaskUsername").Text = "svc@contoso.example";
                    Field<TextBox>(open, "txtTaskPass").Text = "Pa55word";
                    Field<TextBox>(open, "txtConfirmPass").Text = "Pa55word";
                    Call(open, "btnOk_Click", null, EventArgs.Empty);
                }
            };
            answer.Start();
            string export = Path.Combine(dir, "matrix.csv");
            using (var scheduler = new ManagerScheduler(false, null, "", "", "", "", 0))
            {
                scheduler.Show();
                TreeView reports = Field<TreeView>(scheduler, "treeScheduleReports");
                reports.SelectedNode = reports.Nodes.Cast<TreeNode>().Single(n => n.Name == "license1").Nodes["LI9"];
                Call(scheduler, "btnNext_Click", null, EventArgs.Empty);
                Assert.Equal("License type by Users (Matrix Format)", Field<TextBox>(scheduler, "txtSubject").Text);
                Field<CheckBox>(scheduler, "chkExport").Checked = true;
                Field<TextBox>(scheduler, "txtExportPath").Text = export;
                Field<TextBox>(scheduler, "txtTaskName").Text = "Licence matrix";
                Field<ComboBox>(scheduler, "drpScheduleType").SelectedItem = "Daily";
                Field<NumericUpDown>(scheduler, "UdDay").Value = 3;
                Call(scheduler, "btnFinish_Click", null, EventArgs.Empty);
            }
            answer.Dispose();

            string folder = Path.Combine(dir, "data", "Task Settings", "Office365Manager", "Licence matrix");
            XElement task = XDocument.Load(Path.Combine(folder, "Licence matrix.xml")).Descendants("TaskProperties").Single();
            Assert.Equal("LI9", (string)task.Element("ReportName"));
            Assert.Equal("license1", (string)task.Element("ReportCategory"));
            Assert.Equal("License type by Users (Matrix Format)", (string)task.Element("ReportHeader"));
            Assert.Equal("contoso", (string)task.Element("TenantName"));
            Assert.Equal("admin@contoso.example", (string)task.Element("UserName"));
            Assert.True(bool.Parse((string)task.Element("ExportChecked")));
            Assert.Equal(export, (string)task.Element("ExportPath"));
            Assert.Equal("overwrite", (string)task.Element("OverwriteConditions"));
            Assert.False(bool.Parse((string)task.Element("EmailChecked")));
            Assert.Equal(90, int.Parse((string)task.Element("InactiveDays")));
            // The runner reads the tenant account's password from the credential store.
            Assert.Equal("S3cret!", new global::SPOnlineReporter.ProfileManager().GetNetworkCredential("admin@contoso.example").Password);
            ScheduleTaskSettings schedule = new ScheduleTaskSettings().LoadScheduleSettings("Licence matrix");
            Assert.Equal("svc@contoso.example", schedule.UserName);
            Assert.EndsWith("ManagerTaskRunner.exe", schedule.Actions[0].ScheduleTaskRunnerAbsolutePath);
            Assert.Equal("\"Licence matrix\"", schedule.Actions[0].ScheduleTaskRunnerArguments);
            Assert.Equal(ScheduleTaskRunType.Daily, schedule.Triggers[0].ScheduleRunType);
            Assert.Equal(3, schedule.Triggers[0].DaysInterval);
        }

        [Fact]
        public void AMonthlyTaskOnAWeekdayIsScheduledAsChosen()
        {
            // "The second Tuesday of the month": Monthly, with the week and the weekday chosen.
            using (var scheduler = new ManagerScheduler(false, null, "", "", "", "", 0))
            {
                scheduler.Show();
                Field<TextBox>(scheduler, "txtTaskName").Text = "Patch day";
                Field<ComboBox>(scheduler, "drpScheduleType").SelectedItem = "Monthly";
                Field<RadioButton>(scheduler, "OptThe").Checked = true;
                Field<ComboBox>(scheduler, "cboWeek").SelectedItem = "Second";
                Field<ComboBox>(scheduler, "cboday").SelectedItem = "Tuesday";
                Assert.True((bool)Call(scheduler, "CreateSchedule", "Patch day", "svc@contoso.example", "Pa55word"));
            }
            ScheduleTrigger trigger = new ScheduleTaskSettings().LoadScheduleSettings("Patch day").Triggers.Single();
            Assert.Equal(ScheduleTaskRunType.MonthlyDOW, trigger.ScheduleRunType);
            Assert.Equal("Second", trigger.SelectedWeekParts);
            Assert.Equal("Tuesday", trigger.SelectedWeekDays);
        }

        [Fact]
        public void AnEditedMonthlyTaskOnAWeekdayKeepsItsMonths()
        {
            // The task as saved: the second Tuesday of January and July. The wizard shows it for editing
            // and saves it again unchanged.
            ScheduleTaskSettings saved = new ScheduleTaskSettings { ScheduleTaskName = "Patch day" };
            saved.Triggers.Add(new ScheduleTrigger { ScheduleRunType = ScheduleTaskRunType.MonthlyDOW, SelectedWeekParts = "Second", SelectedWeekDays = "Tuesday", SelectedMonths = "JANUARY | JULY" });
            using (var scheduler = new ManagerScheduler(false, null, "", "", "", "", 0))
            {
                scheduler.Show();
                Call(scheduler, "LoadScheduleProperties", saved);
                Assert.True((bool)Call(scheduler, "CreateSchedule", "Patch day", "svc@contoso.example", "Pa55word"));
            }
            ScheduleTrigger trigger = new ScheduleTaskSettings().LoadScheduleSettings("Patch day").Triggers.Single();
            Assert.Equal(ScheduleTaskRunType.MonthlyDOW, trigger.ScheduleRunType);
            Assert.Equal("JANUARY | JULY", trigger.SelectedMonths);
        }

        [Fact]
        public void AnEditedIdleTaskKeepsItsIdleMinutes()
        {
            // The task as saved: after 30 idle minutes. The wizard shows it for editing and saves it again
            // unchanged.
            ScheduleTaskSettings saved = new ScheduleTaskSettings { ScheduleTaskName = "Idle licences" };
            saved.Triggers.Add(new ScheduleTrigger { ScheduleRunType = ScheduleTaskRunType.OnIdle, IdleInterval = 30 });
            using (var scheduler = new ManagerScheduler(false, null, "", "", "", "", 0))
            {
                scheduler.Show();
                Call(scheduler, "LoadScheduleProperties", saved);
                Assert.True((bool)Call(scheduler, "CreateSchedule", "Idle licences", "svc@contoso.example", "Pa55word"));
            }
            ScheduleTrigger trigger = new ScheduleTaskSettings().LoadScheduleSettings("Idle licences").Triggers.Single();
            Assert.Equal(ScheduleTaskRunType.OnIdle, trigger.ScheduleRunType);
            Assert.Equal(30, trigger.IdleInterval);
        }

        [Fact]
        public void EachCheckedColumnIsListedOnce()
        {
            using (var scheduler = new ManagerScheduler(false, null, "", "", "", "", 0))
            {
                scheduler.Show();
                TreeView reports = Field<TreeView>(scheduler, "treeScheduleReports");
                reports.SelectedNode = reports.Nodes.Cast<TreeNode>().Single(n => n.Name == "Dashboard").Nodes["DS10"];
                Call(scheduler, "btnNext_Click", null, EventArgs.Empty);
                Assert.Equal("User Name,Mail Address,Role Name", Field<string>(scheduler, "SelectedCustomFieldTable1"));
            }
        }

        [Fact]
        public void AUserWhoseNameHoldsAnEncodedQuoteIsCollectedWithTheOthers()
        {
            // The recipients page collects the tenant's users (Graph) into the report database (SQLite).
            string tenant = Path.Combine(dir, "tenant");
            Directory.CreateDirectory(tenant);
            File.WriteAllText(Path.Combine(tenant, "users.json"), "[{\"UserPrincipalName\":\"alexw@contoso.example\",\"DisplayName\":\"Alex &quot;Al&quot; Wilber\"},"
                + "{\"UserPrincipalName\":\"meganb@contoso.example\",\"DisplayName\":\"Megan Bowen\"}]");
            Directory.CreateDirectory(Path.Combine(dir, "data", "DB"));
            SettingsXml.ChooseSQLite(Path.Combine(dir, "data"));
            Environment.SetEnvironmentVariable("TENANT_STANDIN_DIR", tenant);
            try
            {
                using (new WebEndpointsServer())
                using (var scheduler = new ManagerScheduler(false, null, "", "", "", "", 0))
                {
                    IntPtr handle = scheduler.Handle;
                    TreeView reports = Field<TreeView>(scheduler, "treeScheduleReports");
                    reports.SelectedNode = reports.Nodes.Cast<TreeNode>().Single(n => n.Name == "license1").Nodes["LI9"];
                    Call(scheduler, "LoadListView");
                    Call(scheduler, "LoadExistingData");
                    Call(scheduler, "GenerateData");
                    Assert.Equal(new[] { "Alex &quot;Al&quot; Wilber", "Megan Bowen" },
                        Field<System.Data.DataTable>(scheduler, "recordsTable").Rows.Cast<System.Data.DataRow>().Select(r => (string)r["Display Name"]).OrderBy(n => n));
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("TENANT_STANDIN_DIR", null);
                System.Data.SQLite.SQLiteConnection.ClearAllPools();
            }
        }

        [Fact]
        public void TheTenantsMailboxesAreListedForPicking()
        {
            // The recipients page with the mailboxes as its source (Get-Mailbox), collected into the report
            // database (SQLite) and listed for picking.
            string tenant = Path.Combine(dir, "tenant");
            Directory.CreateDirectory(tenant);
            File.WriteAllText(Path.Combine(tenant, "mailboxes.json"), "[{\"Identity\":\"Alex Wilber\",\"Alias\":\"alexw\",\"Name\":\"alexw\",\"DisplayName\":\"Alex Wilber\",\"PrimarySmtpAddress\":\"alexw@contoso.example\",\"DistinguishedName\":\"CN=alexw\",\"RecipientTypeDetails\":\"UserMailbox\"},"
                + "{\"Identity\":\"Megan Bowen\",\"Alias\":\"meganb\",\"Name\":\"meganb\",\"DisplayName\":\"Megan Bowen\",\"PrimarySmtpAddress\":\"meganb@contoso.example\",\"DistinguishedName\":\"CN=meganb\",\"RecipientTypeDetails\":\"UserMailbox\"}]");
            Directory.CreateDirectory(Path.Combine(dir, "data", "DB"));
            SettingsXml.ChooseSQLite(Path.Combine(dir, "data"));
            Environment.SetEnvironmentVariable("TENANT_STANDIN_DIR", tenant);
            try
            {
                using (new WebEndpointsServer())
                using (var scheduler = new ManagerScheduler(false, null, "", "", "", "", 0))
                {
                    IntPtr handle = scheduler.Handle;
                    Assert.Equal(0, Field<int>(scheduler, "Reports"));
                    Call(scheduler, "LoadExistingData");
                    Call(scheduler, "GenerateData");
                    Assert.Equal(new[] { "alexw@contoso.example", "meganb@contoso.example" },
                        Field<ListView>(scheduler, "RecipientsListview").Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text).OrderBy(a => a));
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("TENANT_STANDIN_DIR", null);
                System.Data.SQLite.SQLiteConnection.ClearAllPools();
            }
        }
    }
}

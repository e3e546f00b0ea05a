using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using IxneVio;
using MailSuite.Support;
using PelveraTaskScheduler;
using Xunit;

using static Tests.Private;
namespace Tests.IxneVio
{
    // The Exchange report scheduler (ExchgScheduler, as the task manager opens it for a new task): a
    // report chosen, the tenant's mailboxes collected into the report database (SQLite here, as
    // ServerSettings.xml chooses) and listed for picking, the task scheduled under the account it runs
    // as. Its files go to Task Settings\ExchgOnlineReporter\<task> of the data folder, where
    // ExchgTaskRunner reads them: its recipients and its schedule, which starts ExchgTaskRunner.exe with
    // the quoted task name (the Windows Task Scheduler itself isn't here).
    [Collection("ErrorLog")]
    public class ExchangeSchedulerTests : IDisposable
    {
        readonly TestTenant testTenant = new TestTenant("exchgsched");
        readonly SettingsXml settingsXml;

        public ExchangeSchedulerTests()
        {
            string tenant = testTenant.Tenant;
            File.WriteAllText(Path.Combine(tenant, "mailboxes.json"), "[" + string.Join(",", new[] { "Alex Wilber|alexw", "Megan Bowen|meganb" }.Select(m => m.Split('|')).Select(m =>
                "{\"Identity\":\"" + m[0] + "\",\"Alias\":\"" + m[1] + "\",\"Name\":\"" + m[1] + "\",\"DisplayName\":\"" + m[0] + "\",\"PrimarySmtpAddress\":\"" + m[1]
                + "@contoso.example\",\"DistinguishedName\":\"CN=" + m[1] + "\",\"RecipientTypeDetails\":\"UserMailbox\"}")) + "]");
            File.WriteAllText(Path.Combine(tenant, "users.json"), "[{\"UserPrincipalName\":\"alexw@contoso.example\",\"DisplayName\":\"Alex Wilber\",\"Department\":\"Sales\",\"Manager\":\"meganb@contoso.example\"},"
                + "{\"UserPrincipalName\":\"meganb@contoso.example\",\"DisplayName\":\"Megan Bowen\",\"Department\":\"Marketing\"}]");
            settingsXml = new SettingsXml(Path.Combine(testTenant.Dir, "data"));
            Directory.CreateDirectory(Path.Combine(testTenant.Dir, "data", "DB"));
            SettingsXml.ChooseSQLite(Path.Combine(testTenant.Dir, "data"));
            Valuestore.UserName = "admin@contoso.example";
            Valuestore.Password = "secret";
            Valuestore.TenantName = "contoso";
            Valuestore.UseMFA = false;
        }

        public void Dispose()
        {
            Valuestore.UserName = null;
            Valuestore.Password = null;
            Valuestore.TenantName = null;
            settingsXml.Dispose();
            testTenant.Dispose();
        }

        [Fact]
        public void AScheduledReportsFilesAreWrittenWhereTheRunnerReadsThem()
        {
            using (new WebEndpointsServer())
            using (ExchgScheduler wizard = new ExchgScheduler(false, null, ""))
            {
                IntPtr handle = wizard.Handle;
                Call(wizard, "ExchgScheduler_Load", null, EventArgs.Empty);
                TreeView reports = Field<TreeView>(wizard, "treeScheduleReports");
                reports.SelectedNode = reports.Nodes["mailbox1"].Nodes["MB1"];

                // The recipients page: the tenant's mailboxes, collected into the report database and listed
                // with their managers (Graph).
                Call(wizard, "LoadListView");
                Call(wizard, "LoadExistingData");
                Call(wizard, "GenerateData");
                ListView recipients = Field<ListView>(wizard, "RecipientsListview");
                Assert.Equal(new[] { "alexw@contoso.example|Megan Bowen", "meganb@contoso.example|" }, recipients.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text + "|" + i.SubItems[2].Text).OrderBy(a => a));
                recipients.CheckBoxes = true;
                recipients.Items.Cast<ListViewItem>().Single(i => i.SubItems[1].Text == "meganb@contoso.example").Checked = true;

                Field<CheckBox>(wizard, "chkExport").Checked = true;
                Field<TextBox>(wizard, "txtExportPath").Text = Path.Combine(testTenant.Dir, "Mailboxes.csv");
                Field<ComboBox>(wizard, "drpScheduleType").SelectedItem = "Weekly";
                Field<CheckBox>(wizard, "chkMonday").Checked = true;
                Field<TextBox>(wizard, "txtTaskName").Text = "Weekly mailboxes";

                // Finish's save (ScheduleTaskCreation) also reads the conversation settings window (WPF) and
                // can't run under Mono: the test takes its schedule step, which writes the schedule and recipients.
                Call(wizard, "CreateSchedule", "Weekly mailboxes", "CONTOSO\\reports", "runas");
            }

            string task = Path.Combine(testTenant.Dir, "data", "Task Settings", "ExchgOnlineReporter", "Weekly mailboxes");
            Assert.Equal(new[] { "meganb@contoso.example" }, XDocument.Load(Path.Combine(task, "Recipients.xml")).Descendants("smtpAddress").Select(a => a.Value));

            ScheduleTaskSettings schedule = new ScheduleTaskSettings().LoadScheduleSettings("Weekly mailboxes");
            Assert.Equal("Weekly mailboxes", schedule.ScheduleTaskName);
            Assert.Equal("CONTOSO\\reports", schedule.UserName);
            Assert.EndsWith("ExchgTaskRunner.exe", schedule.Actions.Single().ScheduleTaskRunnerAbsolutePath);
            Assert.Equal("\"Weekly mailboxes\"", schedule.Actions.Single().ScheduleTaskRunnerArguments);
            Assert.Equal(ScheduleTaskRunType.Weekly, schedule.Triggers.Single().ScheduleRunType);
            Assert.Equal("MONDAY", schedule.Triggers.Single().SelectedWeekDays);
        }

        [Fact]
        public void AnEditedMonthlyTaskOnAWeekdayKeepsItsMonths()
        {
            // The task as saved: the last Friday of March, June, September and December. The wizard shows
            // it for editing and its schedule step saves it again unchanged.
            ScheduleTaskSettings saved = new ScheduleTaskSettings { ScheduleTaskName = "Quarter end" };
            saved.Triggers.Add(new ScheduleTrigger { ScheduleRunType = ScheduleTaskRunType.MonthlyDOW, SelectedWeekParts = "Last", SelectedWeekDays = "Friday", SelectedMonths = "MARCH | JUNE | SEPTEMBER | DECEMBER" });
            using (ExchgScheduler wizard = new ExchgScheduler(false, null, ""))
            {
                IntPtr handle = wizard.Handle;
                Call(wizard, "LoadScheduleProperties", saved);
                Call(wizard, "CreateSchedule", "Quarter end", "CONTOSO\\reports", "runas");
            }
            ScheduleTrigger trigger = new ScheduleTaskSettings().LoadScheduleSettings("Quarter end").Triggers.Single();
            Assert.Equal(ScheduleTaskRunType.MonthlyDOW, trigger.ScheduleRunType);
            Assert.Equal("MARCH | JUNE | SEPTEMBER | DECEMBER", trigger.SelectedMonths);
        }

        [Fact]
        public void AMonthlyTaskOnAWeekdayIsScheduledOnThatWeekday()
        {
            // "The last Friday of the month": Monthly, with the week and the weekday chosen.
            using (ExchgScheduler wizard = new ExchgScheduler(false, null, ""))
            {
                IntPtr handle = wizard.Handle;
                Field<TextBox>(wizard, "txtTaskName").Text = "Month end";
                Field<ComboBox>(wizard, "drpScheduleType").SelectedItem = "Monthly";
                Field<RadioButton>(wizard, "OptThe").Checked = true;
                Field<ComboBox>(wizard, "cboWeek").SelectedItem = "Last";
                Field<ComboBox>(wizard, "cboday").SelectedItem = "Friday";
                Call(wizard, "CreateSchedule", "Month end", "CONTOSO\\reports", "runas");
            }
            ScheduleTrigger trigger = new ScheduleTaskSettings().LoadScheduleSettings("Month end").Triggers.Single();
            Assert.Equal(ScheduleTaskRunType.MonthlyDOW, trigger.ScheduleRunType);
            Assert.Equal("Last", trigger.SelectedWeekParts);
            Assert.Equal("Friday", trigger.SelectedWeekDays);
        }

        [Fact]
        public void AnEditedMonthlyTaskKeepsItsDayOfTheMonth()
        {
            // The task as saved: the 15th of every month. The wizard shows it for editing and its
            // schedule step saves it again unchanged.
            ScheduleTaskSettings saved = new ScheduleTaskSettings { ScheduleTaskName = "Mid month" };
            saved.Triggers.Add(new ScheduleTrigger { ScheduleRunType = ScheduleTaskRunType.Monthly, DaysOfMonth = "15", SelectedMonths = "JANUARY | FEBRUARY | MARCH | APRIL | MAY | JUNE | JULY | AUGUST | SEPTEMBER | OCTOBER | NOVEMBER | DECEMBER" });
            using (ExchgScheduler wizard = new ExchgScheduler(false, null, ""))
            {
                IntPtr handle = wizard.Handle;
                Call(wizard, "LoadScheduleProperties", saved);
                Call(wizard, "CreateSchedule", "Mid month", "CONTOSO\\reports", "runas");
            }
            ScheduleTrigger trigger = new ScheduleTaskSettings().LoadScheduleSettings("Mid month").Triggers.Single();
            Assert.Equal(ScheduleTaskRunType.Monthly, trigger.ScheduleRunType);
            Assert.Equal("15", trigger.DaysOfMonth);
        }

        [Fact]
        public void AGrowthReportKeepsItsIncludeSharedOption()
        {
            using (ExchgScheduler wizard = new ExchgScheduler(false, null, ""))
            {
                IntPtr handle = wizard.Handle;
                TreeView reports = Field<TreeView>(wizard, "treeScheduleReports");
                reports.SelectedNode = reports.Nodes["lstMailGrowthReport"].Nodes["mailboxgrowth"];
                Field<CheckBox>(wizard, "ChkIncludeShared").Checked = true;
                Field<TextBox>(wizard, "txtTaskName").Text = "Mailbox growth";
                Call(wizard, "MailAnalyticsDetails", testTenant.Dir);
            }
            XElement properties = XDocument.Load(Path.Combine(testTenant.Dir, "Mailbox growth", "MailAnalytics.xml")).Descendants("AnalyticsProperties").Single();
            Assert.True(bool.Parse((string)properties.Element("IncludeShared")));
        }
    }
}

using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using IxneVio.Teams;
using MailSuite.Support;
using PelveraTaskScheduler;
using Xunit;

namespace Tests.IxneVio
{
    // Scheduling a Teams report (TeamsScheduler, opened by the Teams task manager): the task's files go
    // to Task Settings\TeamsReports\<task> of the data folder that settings.xml names, where the task
    // manager and TeamsTaskRunner read them, and the task starts TeamsTaskRunner with its name. The
    // teams to pick come from Graph (the web endpoints stand-in over a tenant folder). This machine has
    // no Task Scheduler: its refusal is logged and the files are still written. Process-wide state
    // (settings.xml, the tenant folder, Valuestore): the "ErrorLog" collection.
    [Collection("ErrorLog")]
    public class TeamsSchedulerTests : IDisposable
    {
        readonly TestTenant testTenant = new TestTenant("teamstask");
        readonly SettingsXml settingsXml;
        readonly WebEndpointsServer server;

        public TeamsSchedulerTests()
        {
            string tenant = testTenant.Tenant;
            File.WriteAllText(Path.Combine(tenant, "groups.json"), "["
                + "{\"Name\":\"Sales\",\"DisplayName\":\"Sales\",\"PrimarySmtpAddress\":\"sales@contoso.example\",\"ExternalDirectoryObjectId\":\"team-sales\",\"RecipientTypeDetails\":\"GroupMailbox\",\"ResourceProvisioningOptions\":[\"Team\"]},"
                + "{\"Name\":\"Marketing\",\"DisplayName\":\"Marketing\",\"PrimarySmtpAddress\":\"marketing@contoso.example\",\"ExternalDirectoryObjectId\":\"team-mkt\",\"RecipientTypeDetails\":\"GroupMailbox\",\"ResourceProvisioningOptions\":[\"Team\"]},"
                + "{\"Name\":\"Staff\",\"DisplayName\":\"Staff\",\"PrimarySmtpAddress\":\"staff@contoso.example\",\"ExternalDirectoryObjectId\":\"group-staff\",\"RecipientTypeDetails\":\"MailUniversalDistributionGroup\"}]");
            settingsXml = new SettingsXml(Path.Combine(testTenant.Dir, "data"));
            Valuestore.TenantName = "contoso";
            Valuestore.UserName = "admin@contoso.example";
            server = new WebEndpointsServer();
        }

        public void Dispose()
        {
            server.Dispose();
            settingsXml.Dispose();
            testTenant.Dispose();
        }

        [Fact]
        public void AScheduledTeamsReportIsWrittenForItsRunnerAndReadBackForEditing()
        {
            using (var scheduler = new TeamsScheduler(false, null, ""))
            {
                scheduler.Show();
                Assert.Equal(new[] { "Sales", "Marketing" }, scheduler.tvTeams.Nodes.Cast<TreeNode>().Select(n => n.Text));
                scheduler.cboReports.SelectedItem = "List of Teams and its Channels";
                scheduler.tvTeams.Nodes[0].Checked = true;
                scheduler.scheduleSettUI.txtTaskName.Text = "Sales channels";
                scheduler.scheduleSettUI.drpScheduleType.SelectedItem = "Weekly";
                scheduler.scheduleSettUI.UDWeek.Value = 2;
                scheduler.scheduleSettUI.chkMonday.Checked = true;
                scheduler.scheduleSettUI.chkFriday.Checked = true;
                scheduler.SaveTask("svc@contoso.example", "Pa55word");
            }

            string folder = Path.Combine(testTenant.Dir, "data", "Task Settings", "TeamsReports", "Sales channels");
            XElement task = XDocument.Load(Path.Combine(folder, "Sales channels.xml")).Descendants("TaskProperties").Single();
            Assert.Equal("TeamsChannelsLstBoxItem", (string)task.Element("ReportName"));
            Assert.Equal("lstteams", (string)task.Element("ReportCategory"));
            Assert.Equal("contoso", (string)task.Element("TenantName"));
            Assert.False(bool.Parse((string)task.Element("EmailChecked")));
            XElement team = XDocument.Load(Path.Combine(folder, "Recipients.xml")).Descendants("User").Single();
            Assert.Equal(new[] { "Sales", "sales@contoso.example", "team-sales" }, new[] { "displayName", "smtpAddress", "identity" }.Select(n => (string)team.Element(n)));
            ScheduleTaskSettings schedule = new ScheduleTaskSettings().LoadScheduleSettings("Sales channels");
            Assert.Equal("svc@contoso.example", schedule.UserName);
            Assert.EndsWith("TeamsTaskRunner.exe", schedule.Actions[0].ScheduleTaskRunnerAbsolutePath);
            Assert.Equal("\"Sales channels\"", schedule.Actions[0].ScheduleTaskRunnerArguments);
            Assert.Equal(ScheduleTaskRunType.Weekly, schedule.Triggers[0].ScheduleRunType);
            Assert.Equal(2, schedule.Triggers[0].WeeksInterval);
            Assert.Equal("MONDAY | FRIDAY", schedule.Triggers[0].SelectedWeekDays);
            Assert.Contains("Windows Task Scheduler can't be reached", File.ReadAllText(Path.Combine(testTenant.Dir, "Log", "ErrorLog.txt")));

            // Editing it: the report and the teams chosen are shown as saved.
            var details = new TeamsXmlDetails { ReportName = (string)task.Element("ReportName"), ExportPath = "", Description = "" };
            using (var edit = new TeamsScheduler(true, details, "Sales channels"))
            {
                edit.Show();
                Assert.Equal("List of Teams and its Channels", edit.cboReports.SelectedItem);
                Assert.Equal(new[] { true, false }, edit.tvTeams.Nodes.Cast<TreeNode>().Select(n => n.Checked));
                Assert.False(edit.scheduleSettUI.txtTaskName.Enabled);
            }
        }
    }
}

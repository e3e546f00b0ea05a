using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using IxneVio.Audit;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;
using PelveraTaskScheduler;
using Xunit;

using static Tests.Private;
namespace Tests.IxneVio
{
    // Scheduling a named audit report (AuditScheduler, the wizard the audit task manager opens): the
    // report, its search page (here the top-users page, whose events the report fills in), the export
    // and the schedule are written to Task Settings\AuditReports\<task> of the data folder that
    // settings.xml names, as AuditTaskRunner and the task manager read them; the task starts
    // AuditTaskRunner with its name. This machine has no Task Scheduler: its refusal is logged and the
    // files are still written. Process-wide state (settings.xml, Valuestore): the "ErrorLog" collection.
    [Collection("ErrorLog")]
    public class AuditSchedulerTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "audittask-" + Guid.NewGuid().ToString("N"));
        readonly SettingsXml settingsXml;

        public AuditSchedulerTests()
        {
            Directory.CreateDirectory(Path.Combine(dir, "exports"));
            ErrorLogWriter log = ErrorLog.CreateErrorLogWriter(LogFileType.TextFile);
            log.ErrorLogPath = Path.Combine(dir, "Log");
            settingsXml = new SettingsXml(Path.Combine(dir, "data"));
            Valuestore.TenantName = "contoso";
            Valuestore.UserName = "admin@contoso.example";
        }

        public void Dispose()
        {
            ErrorLog.CreateErrorLogWriter(LogFileType.TextFile);
            settingsXml.Dispose();
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ATopUsersReportIsScheduledForTheRunnerAndReadBackForEditing()
        {
            using (var wizard = new AuditScheduler())
            {
                wizard.Show();
                TreeView reports = Field<TreeView>(wizard, "treeScheduleReports");
                reports.SelectedNode = reports.Nodes.Find("AuditFolder9", true).Single();
                Field<Button>(wizard, "btnNext").PerformClick();
                Assert.Equal(3, Field<TabControl>(wizard, "tabScheduleWizard").SelectedIndex);
                CheckedListBox events = Field<CheckedListBox>(wizard, "chkSelectEventsTopReports");
                Assert.Equal(events.Items.Count, events.CheckedItems.Count);
                events.SetItemChecked(0, false);
                Field<NumericUpDown>(wizard, "numericTopReports").Value = 5;
                Field<ComboBox>(wizard, "cmbDateRangeTopReports").SelectedItem = "Last week";
                Field<Button>(wizard, "btnNext").PerformClick();
                Field<TextBox>(wizard, "txtExportPath").Text = Path.Combine(dir, "exports", "top.csv");
                Field<Button>(wizard, "btnNext").PerformClick();
                Assert.Equal(6, Field<TabControl>(wizard, "tabScheduleWizard").SelectedIndex);
                Field<TextBox>(wizard, "txtTaskName").Text = "Top file users";
                Field<ComboBox>(wizard, "drpScheduleType").SelectedItem = "Daily";
                Field<NumericUpDown>(wizard, "UdDay").Value = 3;
                wizard.SaveTask("svc@contoso.example", "Pa55word");
            }

            string folder = Path.Combine(dir, "data", "Task Settings", "AuditReports", "Top file users");
            XElement task = XDocument.Load(Path.Combine(folder, "Top file users.xml")).Descendants("TaskProperties").Single();
            Assert.Equal("AuditFolder9", (string)task.Element("ReportName"));
            Assert.Equal("compliance folder", (string)task.Element("ReportCategory"));
            Assert.Equal("top", (string)task.Element("ScheduleReportType"));
            Assert.Equal("5", (string)task.Element("TopReportsTopUsers"));
            Assert.Equal("Last week", (string)task.Element("TopReportsDateRangeOption"));
            Assert.Equal(Path.Combine(dir, "exports", "top.csv"), (string)task.Element("ExportPath"));
            string[] saved = XDocument.Load(Path.Combine(folder, "Events.xml")).Descendants("Mappings").Elements("Event").Select(e => (string)e.Element("Event")).ToArray();
            Assert.Equal(8, saved.Length);
            Assert.DoesNotContain("FileCheckedIn", saved);
            ScheduleTaskSettings schedule = new ScheduleTaskSettings().LoadScheduleSettings("Top file users");
            Assert.EndsWith("AuditTaskRunner.exe", schedule.Actions[0].ScheduleTaskRunnerAbsolutePath);
            Assert.Equal("\"Top file users\"", schedule.Actions[0].ScheduleTaskRunnerArguments);
            Assert.Equal(ScheduleTaskRunType.Daily, schedule.Triggers[0].ScheduleRunType);
            Assert.Equal(3, schedule.Triggers[0].DaysInterval);

            // Editing it: the report, its top count and its events are shown as saved.
            var details = new XmlDetails { ReportName = "AuditFolder9", ScheduleReportType = "top", TopReportsTopUsers = 5, TopReportsDateRangeOption = "Last week",
                TopReportsStartDate = DateTime.Today, TopReportsEndDate = DateTime.Today, ExportChecked = true, ExportPath = (string)task.Element("ExportPath"), OverwriteConditions = "overwrite", Description = "" };
            using (var edit = new AuditScheduler { isEditMode = true, xmlDetails = details, EditTaskName = "Top file users",
                editSelectedEvents = saved.Select(e => new SelectedCategories { Event = e }).ToList() })
            {
                edit.Show();
                Assert.Equal("AuditFolder9", Field<TreeView>(edit, "treeScheduleReports").SelectedNode.Name);
                Assert.Equal(5, Field<NumericUpDown>(edit, "numericTopReports").Value);
                Assert.Equal(8, Field<CheckedListBox>(edit, "chkSelectEventsTopReports").CheckedItems.Count);
                Assert.Equal(3, Field<NumericUpDown>(edit, "UdDay").Value);
                Assert.False(Field<TextBox>(edit, "txtTaskName").Enabled);
            }
        }

        [Fact]
        public void AMonthlyTaskOnAWeekdayIsScheduledAsChosen()
        {
            // "The second Tuesday of the month": Monthly, with the week and the weekday chosen.
            using (var wizard = new AuditScheduler())
            {
                wizard.Show();
                Field<TextBox>(wizard, "txtTaskName").Text = "Patch audit";
                Field<ComboBox>(wizard, "drpScheduleType").SelectedItem = "Monthly";
                Field<RadioButton>(wizard, "OptThe").Checked = true;
                Field<ComboBox>(wizard, "cboWeek").SelectedItem = "second";
                Field<ComboBox>(wizard, "cboday").SelectedItem = "Tuesday";
                Call(wizard, "CreateSchedule", "Patch audit", "svc@contoso.example", "Pa55word");
            }
            ScheduleTrigger trigger = new ScheduleTaskSettings().LoadScheduleSettings("Patch audit").Triggers.Single();
            Assert.Equal(ScheduleTaskRunType.MonthlyDOW, trigger.ScheduleRunType);
            Assert.Equal("second", trigger.SelectedWeekParts);
            Assert.Equal("Tuesday", trigger.SelectedWeekDays);
        }

        [Fact]
        public void AnEditedMonthlyTaskOnAWeekdayKeepsItsSchedule()
        {
            // The task as saved: the second Tuesday of January and July. The wizard shows it for editing
            // and saves it again unchanged.
            ScheduleTaskSettings saved = new ScheduleTaskSettings { ScheduleTaskName = "Patch audit" };
            saved.Triggers.Add(new ScheduleTrigger { ScheduleRunType = ScheduleTaskRunType.MonthlyDOW, SelectedWeekParts = "second", SelectedWeekDays = "Tuesday", SelectedMonths = "JANUARY | JULY" });
            using (var wizard = new AuditScheduler())
            {
                wizard.Show();
                Call(wizard, "LoadScheduleProperties", saved);
                Call(wizard, "CreateSchedule", "Patch audit", "svc@contoso.example", "Pa55word");
            }
            ScheduleTrigger trigger = new ScheduleTaskSettings().LoadScheduleSettings("Patch audit").Triggers.Single();
            Assert.Equal(ScheduleTaskRunType.MonthlyDOW, trigger.ScheduleRunType);
            Assert.Equal("second", trigger.SelectedWeekParts);
            Assert.Equal("Tuesday", trigger.SelectedWeekDays);
            Assert.Equal("JANUARY | JULY", trigger.SelectedMonths);
        }

        [Theory]
        [InlineData("AuditMicrosoftTeamActivity1", "TeamCreated", "TeamDeleted")]
        [InlineData("AuditMicrosoftTeamActivity3", "OrganizationSettingChanged", "TeamSettingChanged", "ChannelSettingChanged")]
        [InlineData("AuditMicrosoftTeamActivity5", "MemberAdded", "MemberRemoved")]
        [InlineData("Auditmailbox5", "Create", "Update")]
        public void AScheduledReportSavesTheAuditOperationsItsRunnerMatches(string report, params string[] operations)
        {
            string folder = Path.Combine(dir, "events");
            using (var wizard = new AuditScheduler())
            {
                wizard.Show();
                TreeView reports = Field<TreeView>(wizard, "treeScheduleReports");
                reports.SelectedNode = reports.Nodes.Find(report, true).Single();
                Field<TextBox>(wizard, "txtTaskName").Text = "Named";
                Call(wizard, "SaveEvents", folder);
            }

            string[] saved = XDocument.Load(Path.Combine(folder, "Named", "Events.xml")).Descendants("Mappings").Elements("Event").Select(e => (string)e.Element("Event")).ToArray();
            Assert.Equal(operations, saved);
        }

        [Fact]
        public void AnEventListThatIsNotSavedIsNotReportedAsScheduled()
        {
            // No report is chosen in the tree, so the events can't be read and no Events.xml is written.
            string folder = Path.Combine(dir, "events");
            using (var wizard = new AuditScheduler())
            {
                wizard.Show();
                Field<TreeView>(wizard, "treeScheduleReports").SelectedNode = null;
                Field<TextBox>(wizard, "txtTaskName").Text = "Named";
                Assert.ThrowsAny<Exception>(() => Call(wizard, "SaveEvents", folder));
            }

            Assert.False(File.Exists(Path.Combine(folder, "Named", "Events.xml")));
            string log = Path.Combine(dir, "Log", "ErrorLog.txt");
            Assert.DoesNotContain("Task Named is scheduled", File.Exists(log) ? File.ReadAllText(log) : string.Empty);
        }
    }
}

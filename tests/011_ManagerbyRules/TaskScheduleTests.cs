using System;
using System.IO;
using System.Windows.Forms;
using LicenseManager;
using Pelvera.Office.Application.Logging;
using PelveraTaskScheduler;
using Xunit;

using static Tests.Private;
namespace Tests.ManagerbyRules
{
    // The last page of the licensing-by-rules wizard (LicenseManager.ManagerbyRule, hosted in the WPF
    // wizard, whose Finish reads its statics): a task to be scheduled is registered to start
    // LicTaskRunner with its name, and its schedule is kept in ScheduleDetails.xml beside the task's
    // files in the data folder that settings.xml names, where the edit wizard reads it back. This
    // machine has no Task Scheduler: its refusal is logged and the settings are still kept.
    // Process-wide state (settings.xml, the page's statics): the "ErrorLog" collection.
    [Collection("ErrorLog")]
    public class TaskScheduleTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "licrules-" + Guid.NewGuid().ToString("N"));
        readonly SettingsXml settingsXml;

        public TaskScheduleTests()
        {
            Directory.CreateDirectory(dir);
            ErrorLogWriter log = ErrorLog.CreateErrorLogWriter(LogFileType.TextFile);
            log.ErrorLogPath = Path.Combine(dir, "Log");
            settingsXml = new SettingsXml(Path.Combine(dir, "data"));
        }

        public void Dispose()
        {
            ErrorLog.CreateErrorLogWriter(LogFileType.TextFile);
            settingsXml.Dispose();
            Directory.Delete(dir, true);
        }

        [Fact]
        public void AScheduledTaskStartsTheLicenceRunnerAndIsReadBackForEditing()
        {
            var page = new ManagerbyRule("", false);
            Field<TextBox>(page, "txtTaskName").Text = " Sales E3 ";
            Field<TextBox>(page, "txtDescription").Text = "E3 for the sales team";
            Field<CheckBox>(page, "chkSchedule").Checked = true;
            Field<ComboBox>(page, "cmbRunType").SelectedIndex = 1;
            Field<NumericUpDown>(page, "udInterval").Value = 2;
            Field<DateTimePicker>(page, "dtpStart").Value = new DateTime(2030, 3, 4, 6, 30, 0);
            // What the wizard's Finish reads.
            Assert.Equal("Sales E3", ManagerbyRule.TaskName);
            Assert.Equal("E3 for the sales team", ManagerbyRule.taskDescription);
            Assert.True(ManagerbyRule.ScheduleChecked);

            page.CreateSchedule(ManagerbyRule.TaskName, "svc@contoso.example", "Pa55word");

            Assert.True(File.Exists(Path.Combine(dir, "data", "Task Settings", "License Manager", "Sales E3", "ScheduleDetails.xml")));
            ScheduleTaskSettings schedule = new ScheduleTaskSettings().LoadScheduleSettings("Sales E3");
            Assert.Equal("svc@contoso.example", schedule.UserName);
            Assert.EndsWith("LicTaskRunner.exe", schedule.Actions[0].ScheduleTaskRunnerAbsolutePath);
            Assert.Equal("\"Sales E3\"", schedule.Actions[0].ScheduleTaskRunnerArguments);
            Assert.Equal(ScheduleTaskRunType.Weekly, schedule.Triggers[0].ScheduleRunType);
            Assert.Equal(2, schedule.Triggers[0].WeeksInterval);
            Assert.Equal("MONDAY", schedule.Triggers[0].SelectedWeekDays);
            Assert.Contains("Windows Task Scheduler can't be reached", File.ReadAllText(Path.Combine(dir, "Log", "ErrorLog.txt")));

            // Editing the task: its name stays, its schedule is shown as saved.
            var edit = new ManagerbyRule("Sales E3", true);
            edit.SetScheduleProperties(schedule, true);
            Assert.Equal("Sales E3", ManagerbyRule.TaskName);
            Assert.True(Field<TextBox>(edit, "txtTaskName").ReadOnly);
            Assert.True(ManagerbyRule.ScheduleChecked);
            Assert.Equal("Weekly", Field<ComboBox>(edit, "cmbRunType").Text);
            Assert.Equal(2, Field<NumericUpDown>(edit, "udInterval").Value);
        }
    }
}

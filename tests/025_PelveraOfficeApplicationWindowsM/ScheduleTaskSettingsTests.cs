using System;
using System.Collections.Generic;
using System.IO;
using PelveraTaskScheduler;
using Xunit;

namespace Tests.PelveraOfficeApplicationWindowsM
{
    // The wizards of 009, 011, 017 and 024 save a task's schedule: they register it with the Windows
    // Task Scheduler (SaveSettings), then write ScheduleDetails.xml into the task's folder, which the
    // task managers and the edit and copy dialogs read back by task name (LoadScheduleSettings).
    [Collection("ErrorLog")]
    public class ScheduleTaskSettingsTests
    {
        // The wizards' task: the runner started with the quoted task name, run as an account.
        static ScheduleTaskSettings WizardTask(string name)
        {
            var settings = new ScheduleTaskSettings();
            settings.ScheduleTaskName = name;
            settings.UserName = "CONTOSO\\svc-reports";
            settings.Password = "Secret-123";
            settings.EnableSchedule = true;
            settings.Actions = new List<ScheduleTaskAction>();
            settings.Actions.Add(new ScheduleTaskAction { ScheduleTaskRunnerAbsolutePath = "/opt/suite/SPTaskRunner.exe", ScheduleTaskRunnerArguments = "\"" + name + "\"" });
            settings.Triggers = new List<ScheduleTrigger>();
            return settings;
        }

        [Fact]
        public void SavedTaskLoadsBackByNameWithItsTriggersAndAction()
        {
            // The data folder is the one settings.xml names (AppdataFolder/Location), as the wizards find it.
            string root = Path.Combine(Path.GetTempPath(), "sched-" + Guid.NewGuid().ToString("N"));
            SettingsXml settingsXml = new SettingsXml(root);
            try
            {
                // 017's wizard names the weekly kind Weekly_Scheduler, 024's the by-weekday kind Monthlyon_day.
                var task = WizardTask("Weekly Sites");
                var start = new DateTime(2026, 12, 21, 6, 30, 0);
                task.Triggers.Add(new ScheduleTrigger { ScheduleRunType = ScheduleTaskRunType.Weekly_Scheduler, StartDateTime = start, WeeksInterval = 2, SelectedWeekDays = "MONDAY | FRIDAY", EnableSchedule = true });
                task.Triggers.Add(new ScheduleTrigger { ScheduleRunType = ScheduleTaskRunType.Monthlyon_day, StartDateTime = start, SelectedWeekParts = "last", SelectedMonths = "JANUARY | JULY", EnableSchedule = true });
                string file = Path.Combine(root, "Task Settings", "SPOnlineReporter", "Weekly Sites", "ScheduleDetails.xml");
                task.SaveTaskSettingsToXMLFile(file);

                ScheduleTaskSettings loaded = new ScheduleTaskSettings().LoadScheduleSettings("Weekly Sites");

                Assert.Equal("Weekly Sites", loaded.ScheduleTaskName);
                Assert.Equal(2, loaded.Triggers.Count);
                // The readers' names of the same kinds (CopyTask's WEEKLY, ExchgScheduler's MONTHLYDOW).
                Assert.Equal(ScheduleTaskRunType.WEEKLY, loaded.Triggers[0].ScheduleRunType);
                Assert.Equal(start, loaded.Triggers[0].StartDateTime);
                Assert.Equal(2, loaded.Triggers[0].WeeksInterval);
                Assert.Equal("MONDAY | FRIDAY", loaded.Triggers[0].SelectedWeekDays);
                Assert.Equal(ScheduleTaskRunType.MONTHLYDOW, loaded.Triggers[1].ScheduleRunType);
                Assert.Equal("last", loaded.Triggers[1].SelectedWeekParts);
                Assert.Equal("JANUARY | JULY", loaded.Triggers[1].SelectedMonths);
                Assert.Single(loaded.Actions);
                Assert.Equal("/opt/suite/SPTaskRunner.exe", loaded.Actions[0].ScheduleTaskRunnerAbsolutePath);
                Assert.Equal("\"Weekly Sites\"", loaded.Actions[0].ScheduleTaskRunnerArguments);
                Assert.Equal("CONTOSO\\svc-reports", loaded.UserName);
                // The run-as password is not written to the file.
                Assert.DoesNotContain("Secret-123", File.ReadAllText(file));

                // A task with no ScheduleDetails.xml has no schedule to load.
                Assert.Null(new ScheduleTaskSettings().LoadScheduleSettings("Never Saved"));
            }
            finally
            {
                settingsXml.Dispose();
                if (Directory.Exists(root)) Directory.Delete(root, true);
            }
        }

        [Fact]
        public void RegisteringWithoutTheTaskSchedulerReportsFailure()
        {
            // These machines have no Windows Task Scheduler: the wizard is told, with the reason.
            var task = WizardTask("Daily Mail Export");
            task.Triggers.Add(new ScheduleTrigger { ScheduleRunType = ScheduleTaskRunType.Daily, DaysInterval = 1, StartDateTime = new DateTime(2026, 12, 16, 2, 0, 0) });
            string message = null;

            Assert.False(task.SaveSettings(ref message));
            Assert.False(string.IsNullOrEmpty(message));
            // Edit mode deletes the old registration first; there is none to delete.
            Assert.False(task.DeleteTask(task.ScheduleTaskName));
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using MailExport;
using PelveraTaskScheduler;
using Xunit;

using static Tests.Private;
namespace Tests.MailExport
{
    // The export task manager copies a mail export or PST export task (CopyTask): the task folder's
    // files go to a folder of the new name under Task Settings\Mail Export, and the new task is
    // scheduled like the old one, run as the account given, for the runner of its kind with the new
    // name. The data folder is the one settings.xml names, which is process-wide.
    [Collection("ErrorLog")]
    public class CopyTaskTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "mailcopy-" + Guid.NewGuid().ToString("N"));
        readonly SettingsXml settingsXml;
        readonly string logPath = Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.ErrorLogPath;
        readonly string tasks;

        public CopyTaskTests()
        {
            settingsXml = new SettingsXml(dir);
            tasks = Path.Combine(dir, "Task Settings", "Mail Export");
        }

        public void Dispose()
        {
            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logPath;
            settingsXml.Dispose();
            Directory.Delete(dir, true);
        }

        [Theory]
        [InlineData("mailexport", "TaskRunner.exe")]
        [InlineData("pstexport", "PSTTaskRunner.exe")]
        public void CopyTakesTheTaskFilesAndSchedulesItsRunnerUnderTheNewName(string kind, string runner)
        {
            string task = "Inbox " + kind;
            Directory.CreateDirectory(Path.Combine(tasks, task));
            File.WriteAllText(Path.Combine(tasks, task, task + ".xml"), "<DocumentElement><TaskProperties><TaskType>msgtosp</TaskType></TaskProperties></DocumentElement>");
            File.WriteAllText(Path.Combine(tasks, task, "Recipients.xml"), "<Recipients><Mappings><User><smtpAddress>alexw@contoso.example||user</smtpAddress></User></Mappings></Recipients>");
            var start = new DateTime(2026, 12, 21, 6, 30, 0);
            var schedule = new ScheduleTaskSettings { ScheduleTaskName = task, UserName = "CONTOSO\\old", EnableSchedule = true };
            schedule.Actions = new List<ScheduleTaskAction> { new ScheduleTaskAction { ScheduleTaskRunnerAbsolutePath = "/opt/suite/" + runner, ScheduleTaskRunnerArguments = "\"" + task + "\"" } };
            schedule.Triggers = new List<ScheduleTrigger> { new ScheduleTrigger { ScheduleRunType = ScheduleTaskRunType.Daily, StartDateTime = start, DaysInterval = 3, EnableSchedule = true } };
            schedule.SaveTaskSettingsToXMLFile(Path.Combine(tasks, task, "ScheduleDetails.xml"));

            using (var copy = new CopyTask(task, kind, "export"))
            {
                Field<TextBox>(copy, "txtCopySaveAsValue").Text = task + " 2";
                Field<TextBox>(copy, "txtCopyRunAs").Text = "CONTOSO\\svc-export";
                Field<TextBox>(copy, "txtCOpyPass").Text = "Secret-123";
                typeof(CopyTask).GetMethod("btnOk_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(copy, new object[] { null, EventArgs.Empty });
            }

            string copied = Path.Combine(tasks, task + " 2");
            Assert.Equal(File.ReadAllText(Path.Combine(tasks, task, "Recipients.xml")), File.ReadAllText(Path.Combine(copied, "Recipients.xml")));
            // The task's own file takes the new name.
            Assert.True(File.Exists(Path.Combine(copied, task + " 2.xml")));

            ScheduleTaskSettings loaded = new ScheduleTaskSettings().LoadScheduleSettings(task + " 2");
            Assert.Equal("CONTOSO\\svc-export", loaded.UserName);
            Assert.Equal("\"" + task + " 2\"", loaded.Actions[0].ScheduleTaskRunnerArguments);
            Assert.EndsWith("\\" + runner, loaded.Actions[0].ScheduleTaskRunnerAbsolutePath);
            Assert.Equal(ScheduleTaskRunType.Daily, loaded.Triggers[0].ScheduleRunType);
            Assert.Equal(start, loaded.Triggers[0].StartDateTime);
            Assert.Equal(3, loaded.Triggers[0].DaysInterval);
        }
    }
}

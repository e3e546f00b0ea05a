using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Pelvera.Office.Application.Logging;
using TaskRunner;
using Xunit;

namespace Tests.IxneVio
{
    // The export task manager's History (SPOnlineReporter.TaskHistory for a mail export task): the runs
    // of a task saved under Task Settings\Mail Export of the data folder that settings.xml names, each as
    // TaskRunner recorded it when its export ended (Task History\<run>\TaskHistory.xml), newest first.
    [Collection("ErrorLog")]
    public class ExportTaskManagerTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "exporttasks-" + Guid.NewGuid().ToString("N"));
        readonly SettingsXml settingsXml;
        readonly string logPath;

        public ExportTaskManagerTests()
        {
            settingsXml = new SettingsXml(Path.Combine(dir, "data"));
            string task = Path.Combine(dir, "data", "Task Settings", "Mail Export", "Weekly export");
            Directory.CreateDirectory(task);
            new XDocument(new XElement("Task", new XElement("TaskProperties", new XElement("TaskType", "msgtosp"), new XElement("ExportLocation", Path.Combine(dir, "export"))))).Save(Path.Combine(task, "Weekly export.xml"));
            ErrorLog.CreateErrorLogWriter(LogFileType.TextFile);
            logPath = ErrorLog.ActiveErrorLogWriter.ErrorLogPath;
        }

        public void Dispose()
        {
            ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logPath;
            settingsXml.Dispose();
            Directory.Delete(dir, true);
        }

        /// <summary>One run of the task as TaskRunner starts it and ends it.</summary>
        static void Run(string runFolder, bool cancelled)
        {
            using (frmMailExportTaskRunner runner = new frmMailExportTaskRunner())
            {
                Type type = typeof(frmMailExportTaskRunner);
                type.GetField("_TaskName", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, "Weekly export");
                type.GetField("historySubfolder", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(runner, runFolder);
                type.GetMethod("LoadTask", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(runner, null);
                type.GetField("taskCancelled", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(runner, cancelled);
                type.GetMethod("OnWorkerCompleted", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(runner, new object[] { null, new RunWorkerCompletedEventArgs(null, null, cancelled) });
            }
        }

        [Fact]
        public void TheHistoryListsTheRunsThatTheRunnerRecordedNewestFirst()
        {
            Run("20260302100000", false);
            Run("20260309100000", true);

            DataTable runs = global::SPOnlineReporter.TaskHistory.Runs("Weekly export", "export");

            Assert.Equal(new[] { "Export terminated", "Export Complete" }, runs.Rows.Cast<DataRow>().Select(r => (string)r["TaskResult"]).ToArray());
            Assert.All(runs.Rows.Cast<DataRow>(), r => Assert.Equal("Weekly export", r["TaskName"]));
            Assert.Empty(global::SPOnlineReporter.TaskHistory.Runs("Never run", "export").Rows);
        }
    }
}

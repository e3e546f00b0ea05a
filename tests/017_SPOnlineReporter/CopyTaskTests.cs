using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using PelveraTaskScheduler;
using SPOnlineReporter;
using Xunit;

using static Tests.Private;
namespace Tests.SPOnlineReporter
{
    // The SharePoint task manager copies a task (CopyTask): the task's settings and user selections
    // go to a folder of the new name, and the new task is scheduled like the old one, run as the
    // account given, its runner started with the new name. The data folder is the one settings.xml
    // names, which is process-wide.
    [Collection("ErrorLog")]
    public class CopyTaskTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "spocopy-" + Guid.NewGuid().ToString("N"));
        readonly SettingsXml settingsXml;
        readonly string tasks;

        static readonly string[] Properties = { "DestinationUrl", "DestSpAuthenticationType", "DestWndUserName", "FedAuthUrl", "WndCredType", "ReportName", "ReportCategory", "ReportScope", "ScopeList", "IncludeODFilesChecked", "ExportChecked", "ExportPath", "PublishChecked", "PublishSameSite", "PublishDifferentSite", "PublishUrl", "PublishSpAuthenticationType", "PublishWndUserName", "PublishFedAuthUrl", "PublishWndCredType", "PublishLibraryName", "PublishFileName", "PublishFileFormat", "OverwriteConditions", "EmailChecked", "SmtpServer", "EmailFrom", "EmailTo", "EmailSubject", "EmailAttachmentFormat", "EmailCompressChecked", "EmailBodyText", "Description", "TenantName", "ExportOverwrite" };

        public CopyTaskTests()
        {
            settingsXml = new SettingsXml(dir);
            tasks = Path.Combine(dir, "Task Settings", "SPOnlineReporter");
            Directory.CreateDirectory(Path.Combine(tasks, "Weekly Sites"));
        }

        public void Dispose()
        {
            settingsXml.Dispose();
            Directory.Delete(dir, true);
        }

        [Fact]
        public void CopyKeepsTheSettingsAndSelectionsAndSchedulesTheNewTaskTheSameWay()
        {
            // The task as the wizard left it: its settings, a user selection and its schedule.
            var settings = new DataTable("TaskProperties");
            foreach (string p in Properties)
                settings.Columns.Add(p);
            DataRow row = settings.NewRow();
            foreach (string p in Properties)
                row[p] = p.EndsWith("Checked") || p.StartsWith("Publish") && (p.EndsWith("Site")) ? "False" : p.EndsWith("AuthenticationType") ? "0" : "";
            row["DestinationUrl"] = "https://contoso.sharepoint.com/sites/hr";
            row["ReportName"] = "siteinventory";
            row["ReportCategory"] = "Inventory Reports";
            row["ExportChecked"] = "True";
            row["ExportPath"] = "/srv/reports/sites.csv";
            row["TenantName"] = "contoso";
            settings.Rows.Add(row);
            settings.WriteXml(Path.Combine(tasks, "Weekly Sites", "Weekly Sites.xml"));
            File.WriteAllText(Path.Combine(tasks, "Weekly Sites", "SelectedUsers.xml"), "<Users><User>adele@contoso.com</User></Users>");
            var start = new DateTime(2026, 12, 21, 6, 30, 0);
            var schedule = new ScheduleTaskSettings { ScheduleTaskName = "Weekly Sites", UserName = "CONTOSO\\old", EnableSchedule = true };
            schedule.Actions = new List<ScheduleTaskAction> { new ScheduleTaskAction { ScheduleTaskRunnerAbsolutePath = "/opt/suite/SPTaskRunner.exe", ScheduleTaskRunnerArguments = "\"Weekly Sites\"" } };
            schedule.Triggers = new List<ScheduleTrigger> { new ScheduleTrigger { ScheduleRunType = ScheduleTaskRunType.Weekly_Scheduler, StartDateTime = start, WeeksInterval = 2, SelectedWeekDays = "monday | friday", EnableSchedule = true } };
            schedule.SaveTaskSettingsToXMLFile(Path.Combine(tasks, "Weekly Sites", "ScheduleDetails.xml"));

            using (var copy = new CopyTask("Weekly Sites"))
            {
                Field<TextBox>(copy, "txtCopySaveAsValue").Text = "Weekly Sites Copy";
                Field<TextBox>(copy, "txtCopyRunAs").Text = "CONTOSO\\svc-reports";
                Field<TextBox>(copy, "txtCOpyPass").Text = "Secret-123";
                typeof(CopyTask).GetMethod("btnOk_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(copy, new object[] { null, EventArgs.Empty });
            }

            string copied = Path.Combine(tasks, "Weekly Sites Copy");
            XElement props = XDocument.Load(Path.Combine(copied, "Weekly Sites Copy.xml")).Root.Element("TaskProperties");
            Assert.Equal("siteinventory", props.Element("ReportName").Value);
            Assert.Equal("https://contoso.sharepoint.com/sites/hr", props.Element("DestinationUrl").Value);
            Assert.Equal("/srv/reports/sites.csv", props.Element("ExportPath").Value);
            Assert.Equal("<Users><User>adele@contoso.com</User></Users>", File.ReadAllText(Path.Combine(copied, "SelectedUsers.xml")));

            ScheduleTaskSettings loaded = new ScheduleTaskSettings().LoadScheduleSettings("Weekly Sites Copy");
            Assert.Equal("CONTOSO\\svc-reports", loaded.UserName);
            Assert.Equal("\"Weekly Sites Copy\"", loaded.Actions[0].ScheduleTaskRunnerArguments);
            Assert.EndsWith("SPTaskRunner.exe", loaded.Actions[0].ScheduleTaskRunnerAbsolutePath);
            Assert.Equal(ScheduleTaskRunType.WEEKLY, loaded.Triggers[0].ScheduleRunType);
            Assert.Equal(start, loaded.Triggers[0].StartDateTime);
            Assert.Equal(2, loaded.Triggers[0].WeeksInterval);
            Assert.Equal("MONDAY | FRIDAY", loaded.Triggers[0].SelectedWeekDays);
        }

        [Fact]
        public void CopyOfADailyTaskRunsAtTheSameTimeEverySameNumberOfDays()
        {
            Directory.CreateDirectory(Path.Combine(tasks, "Daily Sites"));
            var settings = new DataTable("TaskProperties");
            foreach (string p in Properties)
                settings.Columns.Add(p);
            DataRow row = settings.NewRow();
            foreach (string p in Properties)
                row[p] = p.EndsWith("Checked") || p.StartsWith("Publish") && (p.EndsWith("Site")) ? "False" : p.EndsWith("AuthenticationType") ? "0" : "";
            row["ReportName"] = "siteinventory";
            settings.Rows.Add(row);
            settings.WriteXml(Path.Combine(tasks, "Daily Sites", "Daily Sites.xml"));
            var start = new DateTime(2026, 12, 21, 5, 15, 0);
            var schedule = new ScheduleTaskSettings { ScheduleTaskName = "Daily Sites", UserName = "CONTOSO\\old", EnableSchedule = true };
            schedule.Actions = new List<ScheduleTaskAction> { new ScheduleTaskAction { ScheduleTaskRunnerAbsolutePath = "/opt/suite/SPTaskRunner.exe", ScheduleTaskRunnerArguments = "\"Daily Sites\"" } };
            schedule.Triggers = new List<ScheduleTrigger> { new ScheduleTrigger { ScheduleRunType = ScheduleTaskRunType.Daily_Scheduler, StartDateTime = start, DaysInterval = 3, EnableSchedule = true } };
            schedule.SaveTaskSettingsToXMLFile(Path.Combine(tasks, "Daily Sites", "ScheduleDetails.xml"));

            using (var copy = new CopyTask("Daily Sites"))
            {
                Field<TextBox>(copy, "txtCopySaveAsValue").Text = "Daily Sites Copy";
                Field<TextBox>(copy, "txtCopyRunAs").Text = "CONTOSO\\svc-reports";
                Field<TextBox>(copy, "txtCOpyPass").Text = "Secret-123";
                typeof(CopyTask).GetMethod("btnOk_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(copy, new object[] { null, EventArgs.Empty });
            }

            ScheduleTaskSettings loaded = new ScheduleTaskSettings().LoadScheduleSettings("Daily Sites Copy");
            Assert.Equal(ScheduleTaskRunType.DAILY, loaded.Triggers[0].ScheduleRunType);
            Assert.Equal(start, loaded.Triggers[0].StartDateTime);
            Assert.Equal(3, loaded.Triggers[0].DaysInterval);
        }
    }

    // The SharePoint audit tasks are copied by CopyAuditTask: the files of the task folder, and the new
    // task scheduled like the old one for the audit runner. The dialog also points the error log at
    // the data folder, so it shares the error log's collection.
    [Collection("ErrorLog")]
    public class CopyAuditTaskTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "spoaudit-" + Guid.NewGuid().ToString("N"));
        readonly SettingsXml settingsXml;
        readonly string logPath = Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.ErrorLogPath;

        public CopyAuditTaskTests()
        {
            settingsXml = new SettingsXml(dir);
        }

        public void Dispose()
        {
            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logPath;
            settingsXml.Dispose();
            Directory.Delete(dir, true);
        }

        [Fact]
        public void CopyTakesTheWholeTaskFolderAndSchedulesTheAuditRunnerUnderTheNewName()
        {
            string tasks = Path.Combine(dir, "Task Settings", "SPOnlineReporter");
            Directory.CreateDirectory(Path.Combine(tasks, "Site Audit"));
            File.WriteAllText(Path.Combine(tasks, "Site Audit", "Site Audit.xml"), "<Audit><Event>FileDeleted</Event></Audit>");
            File.WriteAllText(Path.Combine(tasks, "Site Audit", "Sites.xml"), "<Site>https://contoso.sharepoint.com/sites/hr</Site>");
            var start = new DateTime(2026, 12, 22, 7, 0, 0);
            var schedule = new ScheduleTaskSettings { ScheduleTaskName = "Site Audit", UserName = "CONTOSO\\old", EnableSchedule = true };
            schedule.Actions = new List<ScheduleTaskAction> { new ScheduleTaskAction { ScheduleTaskRunnerAbsolutePath = "/opt/suite/AuditTaskRunner.exe", ScheduleTaskRunnerArguments = "\"Site Audit\"" } };
            schedule.Triggers = new List<ScheduleTrigger> { new ScheduleTrigger { ScheduleRunType = ScheduleTaskRunType.Weekly, StartDateTime = start, WeeksInterval = 1, SelectedWeekDays = "tuesday", EnableSchedule = true } };
            schedule.SaveTaskSettingsToXMLFile(Path.Combine(tasks, "Site Audit", "ScheduleDetails.xml"));

            using (var copy = new CopyAuditTask("Site Audit", "mailexport", "auditsp"))
            {
                Field<TextBox>(copy, "txtCopySaveAsValue").Text = "Site Audit 2";
                Field<TextBox>(copy, "txtCopyRunAs").Text = "CONTOSO\\svc-audit";
                Field<TextBox>(copy, "txtCOpyPass").Text = "Secret-123";
                typeof(CopyAuditTask).GetMethod("btnOk_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(copy, new object[] { null, EventArgs.Empty });
            }

            string copied = Path.Combine(tasks, "Site Audit 2");
            // The settings file named after the task takes the new name; the others keep theirs.
            Assert.Equal("<Audit><Event>FileDeleted</Event></Audit>", File.ReadAllText(Path.Combine(copied, "Site Audit 2.xml")));
            Assert.Equal("<Site>https://contoso.sharepoint.com/sites/hr</Site>", File.ReadAllText(Path.Combine(copied, "Sites.xml")));

            ScheduleTaskSettings loaded = new ScheduleTaskSettings().LoadScheduleSettings("Site Audit 2");
            Assert.Equal("CONTOSO\\svc-audit", loaded.UserName);
            Assert.Equal("\"Site Audit 2\"", loaded.Actions[0].ScheduleTaskRunnerArguments);
            Assert.EndsWith("AuditTaskRunner.exe", loaded.Actions[0].ScheduleTaskRunnerAbsolutePath);
            Assert.Equal(ScheduleTaskRunType.Weekly, loaded.Triggers[0].ScheduleRunType);
            Assert.Equal(start, loaded.Triggers[0].StartDateTime);
            Assert.Equal("TUESDAY", loaded.Triggers[0].SelectedWeekDays);
        }
    }
}

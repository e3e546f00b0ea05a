using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using MailExport;
using PelveraTaskScheduler;
using Xunit;

using static Tests.Private;
namespace Tests.IxneVio
{
    // The licence task manager (LicenseTaskManager, MainUI's "Manage Tasks" of the manager module, WPF)
    // copies a licence task with the copy dialog it opens (CopyTask, kind "license"): the new task's files
    // stand where LicTaskRunner reads them under the new name (Task Settings\License Manager\<task>\
    // <task>.xml, SelectedLicenses.xml, SearchAttributes.xml), and its schedule starts LicTaskRunner with
    // that name. The data folder is the one settings.xml names, which is process-wide.
    [Collection("ErrorLog")]
    public class LicenseTaskCopyTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "liccopy-" + Guid.NewGuid().ToString("N"));
        readonly SettingsXml settingsXml;
        readonly string logPath = Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.ErrorLogPath;

        public LicenseTaskCopyTests()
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
        public void ACopiedLicenceTaskIsReadByLicTaskRunnerUnderItsNewName()
        {
            string tasks = Path.Combine(dir, "Task Settings", "License Manager"), task = Path.Combine(tasks, "Sales E3");
            Directory.CreateDirectory(task);
            File.WriteAllText(Path.Combine(task, "Sales E3.xml"), "<DocumentElement><TaskProperties><OnlineUserName>admin@contoso.example</OnlineUserName><LicenseAssignmentRule>add</LicenseAssignmentRule>"
                + "<TenantName>contoso</TenantName><IsAdvancedFeature>False</IsAdvancedFeature><TaskDescription>E3 for sales</TaskDescription></TaskProperties></DocumentElement>");
            File.WriteAllText(Path.Combine(task, "SelectedLicenses.xml"), "<LicenseMappingList><License><LicensePack>ENTERPRISEPACK</LicensePack><DisableOption>TEAMS1</DisableOption><Checked>false</Checked><guid>rule1</guid></License></LicenseMappingList>");
            File.WriteAllText(Path.Combine(task, "SearchAttributes.xml"), "<SearchAttributeList><Attribute><property>Department</property><condition>is equal to</condition><value>Sales</value><guid>rule1</guid></Attribute></SearchAttributeList>");
            var schedule = new ScheduleTaskSettings { ScheduleTaskName = "Sales E3", UserName = "CONTOSO\\old", EnableSchedule = true };
            schedule.Actions = new List<ScheduleTaskAction> { new ScheduleTaskAction { ScheduleTaskRunnerAbsolutePath = "/opt/suite/LicTaskRunner.exe", ScheduleTaskRunnerArguments = "\"Sales E3\"" } };
            schedule.Triggers = new List<ScheduleTrigger> { new ScheduleTrigger { ScheduleRunType = ScheduleTaskRunType.Daily, StartDateTime = new DateTime(2030, 3, 4, 6, 30, 0), DaysInterval = 1, EnableSchedule = true } };
            schedule.SaveTaskSettingsToXMLFile(Path.Combine(task, "ScheduleDetails.xml"));

            // As the task manager's Copy opens it.
            using (var copy = new CopyTask("Sales E3", "mailexport", "license"))
            {
                Field<TextBox>(copy, "txtCopySaveAsValue").Text = "Sales E5";
                Field<TextBox>(copy, "txtCopyRunAs").Text = "CONTOSO\\svc-lic";
                Field<TextBox>(copy, "txtCOpyPass").Text = "Secret-123";
                typeof(CopyTask).GetMethod("btnOk_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(copy, new object[] { null, EventArgs.Empty });
            }

            string copied = Path.Combine(tasks, "Sales E5");
            XElement properties = XDocument.Load(Path.Combine(copied, "Sales E5.xml")).Descendants("TaskProperties").Single();
            Assert.Equal("admin@contoso.example", (string)properties.Element("OnlineUserName"));
            Assert.Equal("ENTERPRISEPACK", (string)XDocument.Load(Path.Combine(copied, "SelectedLicenses.xml")).Descendants("License").Single().Element("LicensePack"));
            Assert.Equal("Sales", (string)XDocument.Load(Path.Combine(copied, "SearchAttributes.xml")).Descendants("value").Single());
            ScheduleTaskSettings loaded = new ScheduleTaskSettings().LoadScheduleSettings("Sales E5");
            Assert.Equal("CONTOSO\\svc-lic", loaded.UserName);
            Assert.EndsWith("\\LicTaskRunner.exe", loaded.Actions[0].ScheduleTaskRunnerAbsolutePath);
            Assert.Equal("\"Sales E5\"", loaded.Actions[0].ScheduleTaskRunnerArguments);
        }
    }
}

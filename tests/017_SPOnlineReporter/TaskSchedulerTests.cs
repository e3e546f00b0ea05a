using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using MailSuite.Support;
using PelveraTaskScheduler;
using SPOnlineReporter;
using Xunit;

using static Tests.Private;
namespace Tests.SPOnlineReporter
{
    // The SharePoint task wizard (TaskScheduler) schedules a OneDrive report: the users picked in
    // OneDriveUserSelection (the tenant's users, from Graph), then Finish's schedule and user list,
    // written where the task manager and the runner read them. Finish itself (CreateSchedule) also
    // reads ReportViewer's WPF statics, so it fails as a whole under Mono: its two steps run here.
    // The data folder (settings.xml), the tenant folder and the error log are process-wide.
    [Collection("ErrorLog")]
    public class TaskSchedulerTests : IDisposable
    {
        readonly TestTenant testTenant = new TestTenant("spotask");
        readonly SettingsXml settingsXml;
        readonly string tasks;

        public TaskSchedulerTests()
        {
            settingsXml = new SettingsXml(testTenant.Dir);
            tasks = Path.Combine(testTenant.Dir, "Task Settings", "SPOnlineReporter");
            File.WriteAllText(Path.Combine(testTenant.Dir, "tenant", "users.json"), "[{\"UserPrincipalName\":\"alexw@contoso.example\",\"DisplayName\":\"Alex Wilber\"},"
                + "{\"UserPrincipalName\":\"meganb@contoso.example\",\"DisplayName\":\"Megan Bowen\"}]");
        }

        public void Dispose()
        {
            settingsXml.Dispose();
            FetchUsers.userInfoColl.Clear();
            TaskScheduler.OneDriveUserColl.Clear();
            testTenant.Dispose();
        }

        [Fact]
        public void OneDriveUserPickListsTheTenantsUsersWithTheEarlierChoiceTicked()
        {
            using (new WebEndpointsServer())
            using (var pick = new OneDriveUserSelection(false, true))
            {
                pick.SelectedUsercoll = new Dictionary<string, string[]> { { "meganb@contoso.example", new[] { "Megan Bowen", "", "", "" } } };
                pick.IncludeOneDriveFiles = true;
                pick.Show();
                ListView users = Field<ListView>(pick, "lvUsers");
                Assert.Equal(new[] { "Alex Wilber", "Megan Bowen" }, users.Items.Cast<ListViewItem>().Select(i => i.Text));
                Assert.Equal(new[] { "meganb@contoso.example" }, users.CheckedItems.Cast<ListViewItem>().Select(i => i.SubItems[1].Text));

                users.Items[0].Checked = true;
                Field<CheckBox>(pick, "chkIncludeODFiles").Checked = false;
                typeof(OneDriveUserSelection).GetMethod("btnOk_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(pick, new object[] { null, EventArgs.Empty });
            }
            Assert.Equal(new[] { "alexw@contoso.example", "meganb@contoso.example" }, OneDriveUserSelection.selectedUsers.Select(u => u.email));
            Assert.All(OneDriveUserSelection.selectedUsers, u => Assert.Equal("user", u.type));
            Assert.False(OneDriveUserSelection.IncludeODFiles);
        }

        [Fact]
        public void PublishUserChoiceFillsThePasswordAndKeepsTheCredentialType()
        {
            string store = Path.Combine(testTenant.Dir, "credentials");
            Directory.CreateDirectory(store);
            Environment.SetEnvironmentVariable("CREDENTIALMANAGER_DIR", store);
            try
            {
                new ProfileManager().AddProfile("publisher@contoso.example", "Publish-456");
                using (var wizard = new TaskScheduler("https://contoso.sharepoint.com", "admin@contoso.example", "pw", 0, false, "", "SP"))
                {
                    ComboBox credentialType = Field<ComboBox>(wizard, "drpPublishCredentialType");
                    credentialType.SelectedItem = "StoredCredentials";
                    ComboBox users = Field<ComboBox>(wizard, "drpPublishUsername");
                    users.Items.Add("publisher@contoso.example");
                    users.SelectedIndex = 0;
                    Assert.Equal("StoredCredentials", credentialType.Text);
                    Assert.Equal("Publish-456", Field<TextBox>(wizard, "txtPublishPassword").Text);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("CREDENTIALMANAGER_DIR", null);
            }
        }

        [Fact]
        public void ScheduledOneDriveReportStartsTheSharePointRunnerWithItsUsers()
        {
            TaskScheduler.OneDriveUserColl = new Dictionary<string, string[]>
            {
                { "alexw@contoso.example", new[] { "Alex Wilber", "", "", "1" } },
                { "meganb@contoso.example", new[] { "Megan Bowen", "", "", "2" } },
            };
            var start = new DateTime(2026, 12, 21, 6, 30, 0);
            using (var wizard = new TaskScheduler("https://contoso.sharepoint.com", "admin@contoso.example", "pw", 0, false, "", "SP"))
            {
                TreeView reports = Field<TreeView>(wizard, "trwReports");
                reports.SelectedNode = reports.Nodes.Cast<TreeNode>().SelectMany(c => c.Nodes.Cast<TreeNode>()).Single(n => n.Name == "SPOD3");
                Field<TextBox>(wizard, "txtTaskName").Text = "OneDrive Storage";
                Field<ComboBox>(wizard, "cmdScheduleType").SelectedItem = "Weekly";
                Field<NumericUpDown>(wizard, "weeklyScheduleWeekSelection").Value = 2;
                Field<CheckBox>(wizard, "chkMonday").Checked = true;
                Field<CheckBox>(wizard, "chkThursday").Checked = true;
                Field<DateTimePicker>(wizard, "startTimePicker").Value = start;
                Call(wizard, "CreateScheduleEntry", "OneDrive Storage", "CONTOSO\\svc-reports", "Secret-123");
                Call(wizard, "TaskScheduleRecipientSave", tasks);
            }

            ScheduleTaskSettings loaded = new ScheduleTaskSettings().LoadScheduleSettings("OneDrive Storage");
            Assert.Equal("CONTOSO\\svc-reports", loaded.UserName);
            Assert.EndsWith("SPTaskRunner.exe", loaded.Actions[0].ScheduleTaskRunnerAbsolutePath);
            Assert.Equal("\"OneDrive Storage\"", loaded.Actions[0].ScheduleTaskRunnerArguments);
            Assert.Equal(ScheduleTaskRunType.WEEKLY, loaded.Triggers[0].ScheduleRunType);
            Assert.Equal(start, loaded.Triggers[0].StartDateTime);
            Assert.Equal(2, loaded.Triggers[0].WeeksInterval);
            Assert.Equal("MONDAY | THURSDAY", loaded.Triggers[0].SelectedWeekDays);
            string folder = Path.Combine(tasks, "OneDrive Storage");
            Assert.True(File.Exists(Path.Combine(folder, "ScheduleDetails.xml")));
            // The users as the wizard's edit and the runner read them back.
            Assert.Equal(new[] { "alexw@contoso.example:Alex Wilber", "meganb@contoso.example:Megan Bowen" },
                XDocument.Load(Path.Combine(folder, "Recipients.xml")).Descendants("User").Select(u => u.Element("smtpAddress").Value + ":" + u.Element("displayName").Value));
        }
    }
}

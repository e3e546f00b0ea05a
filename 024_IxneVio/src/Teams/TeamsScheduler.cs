using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using IxneVio.Audit;
using MailSuite.Support;
using PelveraTaskScheduler;
using SPOnlineReporter;
using Pelvera.Office.Application.Logging;

namespace IxneVio.Teams
{
    /// <summary>
    /// Schedules a Teams report as a task that TeamsTaskRunner.exe runs: the report, the teams it
    /// covers and the schedule (the shared schedule settings form). Finish writes the task's files
    /// under "Task Settings\TeamsReports\&lt;task&gt;" as the task manager and the runner read them
    /// (&lt;task&gt;.xml, Recipients.xml, ScheduleDetails.xml) and registers the scheduled task.
    /// </summary>
    public class TeamsScheduler : Form
    {
        private const string ModuleName = "IxneVio.Teams_TeamsScheduler";

        /// <summary>The Teams reports that the runner collects: id, category, title.</summary>
        internal static readonly string[][] Reports =
        {
            new[] { "TeamsLstBoxItem", "lstteams", "List of Teams" },
            new[] { "TeamsDeletedLstBoxItem", "lstteams", "List of Deleted Teams" },
            new[] { "TeamMembersLstBoxItem", "lstteams", "List of Teams and its members" },
            new[] { "TeamsOwnersLstBoxItem", "lstteams", "List of Teams and its owners" },
            new[] { "TeamsUserMembershipLstBoxItem", "lstteams", "List of users and their membership Teams" },
            new[] { "TeamsUsers", "lstteams", "List of Teams enabled users" },
            new[] { "TeamsChannelsLstBoxItem", "lstteams", "List of Teams and its Channels" },
            new[] { "TeamsMeetingsLstBoxItem", "lstteams", "List of Meetings" },
            new[] { "TeamsApplicationsLstBoxItem", "lstteams", "List of Teams and its applications" },
            new[] { "TeamsTabsLstBoxItem", "lstteams", "List of tabs in all channels of a team" },
            new[] { "TeamExternalMembersLstBoxItem", "lstteamsSecurity", "List of Teams with external users as Members" },
            new[] { "TeamExternalOwnersLstBoxItem", "lstteamsSecurity", "List of Teams with external users as Owners" },
        };

        private readonly bool isEditMode;
        private readonly TeamsXmlDetails editDetails;
        public ComboBox cboReports = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Top };
        public TreeView tvTeams = new TreeView { CheckBoxes = true, Dock = DockStyle.Fill };
        public TextBox txtDescription = new TextBox { Dock = DockStyle.Bottom };
        public ScheduleSettings scheduleSettUI = new ScheduleSettings { TopLevel = false, FormBorderStyle = FormBorderStyle.None, Dock = DockStyle.Fill, Visible = true };
        private Button btnFinish = new Button { Text = "Finish", Dock = DockStyle.Right };
        private Button btnCancel = new Button { Text = "Cancel", Dock = DockStyle.Right, DialogResult = DialogResult.Cancel };

        public TeamsScheduler(bool isEditMode, TeamsXmlDetails taskDetails, string taskName)
        {
            this.isEditMode = isEditMode;
            editDetails = taskDetails;
            InitializeComponent();
            cboReports.Items.AddRange(Reports.Select(r => r[2]).ToArray());
            if (isEditMode && taskDetails != null)
            {
                cboReports.SelectedIndex = Array.FindIndex(Reports, r => r[0] == taskDetails.ReportName);
                scheduleSettUI.txtTaskName.Text = taskName;
                scheduleSettUI.txtTaskName.Enabled = false;
                scheduleSettUI.txtExportPath.Text = taskDetails.ExportPath;
                txtDescription.Text = taskDetails.Description;
            }
        }

        private void InitializeComponent()
        {
            Text = "Schedule Teams Report";
            ClientSize = new System.Drawing.Size(500, 620);
            StartPosition = FormStartPosition.CenterScreen;
            Panel schedule = new Panel { Dock = DockStyle.Bottom, Height = 300 };
            schedule.Controls.Add(scheduleSettUI);
            Panel buttons = new Panel { Dock = DockStyle.Bottom, Height = 30 };
            buttons.Controls.Add(btnFinish);
            buttons.Controls.Add(btnCancel);
            Controls.Add(tvTeams);
            Controls.Add(new Label { Text = "Teams:", Dock = DockStyle.Top });
            Controls.Add(cboReports);
            Controls.Add(new Label { Text = "Report:", Dock = DockStyle.Top });
            Controls.Add(txtDescription);
            Controls.Add(new Label { Text = "Description:", Dock = DockStyle.Bottom });
            Controls.Add(schedule);
            Controls.Add(buttons);
            CancelButton = btnCancel;
            btnFinish.Click += btnFinish_Click;
            Load += TeamsScheduler_Load;
        }

        private void TeamsScheduler_Load(object sender, EventArgs e)
        {
            try
            {
                SPOnlineSupport.GetteamsCollectionFromTenant(tvTeams, Valuestore.TenantName);
                string recipients = Path.Combine(TaskFolder(scheduleSettUI.txtTaskName.Text.Trim()), "Recipients.xml");
                if (isEditMode && File.Exists(recipients))
                {
                    HashSet<string> chosen = new HashSet<string>(XDocument.Load(recipients).Descendants("User").Select(u => (string)u.Element("identity")));
                    foreach (TreeNode node in tvTeams.Nodes)
                    {
                        node.Checked = chosen.Contains(Convert.ToString(node.Tag));
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "TeamsScheduler_Load", ex.Message);
            }
        }

        private void btnFinish_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(scheduleSettUI.txtTaskName.Text.Trim()) || cboReports.SelectedIndex < 0)
            {
                MessageBox.Show("Please enter a task name and select a report.", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            if (!isEditMode && Directory.Exists(TaskFolder(scheduleSettUI.txtTaskName.Text.Trim())))
            {
                MessageBox.Show("A task with this name already exists.", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            using (ScheduleTaskCredentials credentials = new ScheduleTaskCredentials())
            {
                if (credentials.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                SaveTask(credentials.taskUser, credentials.taskPass);
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// The folder of a Teams task: under the data folder of the shared settings.xml, else the
        /// suite's folder in the common documents.
        /// </summary>
        internal static string TaskFolder(string taskName)
        {
            string root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite");
            string settings = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Pelvera\\Pelvera Office 365 Management Suite\\6x\\Config\\settings.xml";
            if (File.Exists(settings))
            {
                foreach (XElement config in XDocument.Load(settings).Descendants("AppdataFolder").Where(c => c.Element("Location") != null))
                {
                    root = config.Element("Location").Value;
                }
            }
            return string.Format("{0}\\{1}\\{2}\\{3}", root, "Task Settings", "TeamsReports", taskName);
        }

        /// <summary>
        /// Writes the task's files and registers its schedule under the given Windows account.
        /// </summary>
        public void SaveTask(string userName, string password)
        {
            string taskName = scheduleSettUI.txtTaskName.Text.Trim();
            try
            {
                string folder = TaskFolder(taskName);
                string[] report = Reports[cboReports.SelectedIndex];
                Directory.CreateDirectory(folder);
                new XDocument(new XElement("TaskSettings", new XElement("TaskProperties",
                    new XElement("ReportName", report[0]),
                    new XElement("ReportCategory", report[1]),
                    new XElement("ReportHeader", report[2]),
                    new XElement("ReportCategoryHeader", report[1] == "lstteamsSecurity" ? "Teams Security Reports" : "Teams Reports"),
                    new XElement("UserName", Valuestore.UserName),
                    new XElement("ExportChecked", !string.IsNullOrEmpty(scheduleSettUI.txtExportPath.Text)),
                    new XElement("ExportPath", scheduleSettUI.txtExportPath.Text),
                    new XElement("OverwriteConditions", "overwrite"),
                    new XElement("EmailChecked", false),
                    new XElement("EmailtoManualChecked", false),
                    new XElement("SmtpServer", ""),
                    new XElement("EmailFrom", ""),
                    new XElement("EmailTo", ""),
                    new XElement("EmailSubject", ""),
                    new XElement("EmailAttachmentFormat", ""),
                    new XElement("EmailCompressChecked", false),
                    new XElement("EmailBodyText", ""),
                    new XElement("Description", txtDescription.Text),
                    new XElement("TenantName", Valuestore.TenantName)))).Save(Path.Combine(folder, taskName + ".xml"));
                new XDocument(new XElement("Users", tvTeams.Nodes.Cast<TreeNode>().Where(n => n.Checked).Select(n => new XElement("User",
                    new XElement("displayName", n.Text),
                    new XElement("smtpAddress", n.Name),
                    new XElement("identity", Convert.ToString(n.Tag)))))).Save(Path.Combine(folder, "Recipients.xml"));

                bool idle;
                ScheduleTrigger trigger = Trigger(out idle);
                ScheduleTaskSettings settings = new ScheduleTaskSettings
                {
                    ScheduleTaskName = taskName,
                    UserName = userName,
                    Password = password,
                    EnableSchedule = true,
                    Actions = new List<ScheduleTaskAction> { new ScheduleTaskAction { ScheduleTaskRunnerAbsolutePath = Application.StartupPath + "\\TeamsTaskRunner.exe", ScheduleTaskRunnerArguments = Common.DoubleQuoted(taskName) } },
                    Triggers = new List<ScheduleTrigger> { trigger },
                };
                if (idle)
                {
                    settings.IsRunOnIdleOnly = true;
                    settings.IdleInterval = scheduleSettUI.UDMin.Value + " Minutes";
                }
                if (isEditMode)
                {
                    settings.DeleteTask(taskName);
                }
                string message = string.Empty;
                if (!settings.SaveSettings(ref message))
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SaveTask", message);
                }
                settings.SaveTaskSettingsToXMLFile(Path.Combine(folder, "ScheduleDetails.xml"));
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SaveTask", ex.Message);
            }
        }

        /// <summary>The trigger that the schedule settings form describes.</summary>
        private ScheduleTrigger Trigger(out bool idle)
        {
            ScheduleSettings ui = scheduleSettUI;
            ScheduleTrigger trigger = new ScheduleTrigger { EnableSchedule = true, StartDateTime = ui.dtpStartTime.Value };
            idle = false;
            switch (ui.drpScheduleType.Text)
            {
                case "Weekly":
                    trigger.ScheduleRunType = ScheduleTaskRunType.Weekly;
                    trigger.WeeksInterval = (int)ui.UDWeek.Value;
                    CheckBox[] days = { ui.chkSunday, ui.chkMonday, ui.chkTuesday, ui.chkWednessday, ui.chkThursday, ui.chkFriday, ui.chkSaturday };
                    string[] names = { "SUNDAY", "MONDAY", "TUESDAY", "WEDNESDAY", "THURSDAY", "FRIDAY", "SATURDAY" };
                    trigger.SelectedWeekDays = string.Join(" | ", names.Where((n, i) => days[i].Checked));
                    break;
                case "Monthly":
                    trigger.ScheduleRunType = ScheduleTaskRunType.MonthlyByDays;
                    trigger.DaysOfMonth = ui.UDMonthDay.Value.ToString();
                    trigger.SelectedMonths = ui._selectedMonths;
                    break;
                case "Once":
                    trigger.ScheduleRunType = ScheduleTaskRunType.Once;
                    trigger.StartDateTime = ui.DtpOnce.Value.Date + ui.dtpStartTime.Value.TimeOfDay;
                    break;
                case "At System startup":
                    trigger.ScheduleRunType = ScheduleTaskRunType.AtSystemstartup;
                    break;
                case "At Logon":
                    trigger.ScheduleRunType = ScheduleTaskRunType.AtLogon;
                    break;
                case "When idle":
                    trigger.ScheduleRunType = ScheduleTaskRunType.WhenIdle;
                    trigger.IdleInterval = (int)ui.UDMin.Value;
                    idle = true;
                    break;
                default:
                    trigger.ScheduleRunType = ScheduleTaskRunType.Daily;
                    trigger.DaysInterval = (int)ui.UdDay.Value;
                    break;
            }
            return trigger;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Xml.Serialization;
using MailSuite.Support;
using Microsoft.VisualBasic;
using PelveraTaskScheduler;
using SPOnlineReporter;
using Pelvera.Office.Application.Logging;
using ProfileManager = MailExport.ProfileManager;

namespace IxneVio.Audit
{
    /// <summary>
    /// The wizard's last steps: Finish, which writes the task as the audit
    /// task manager and AuditTaskRunner read it (&lt;task&gt;.xml, Recipients.xml, Events.xml and
    /// ScheduleDetails.xml under "Task Settings\AuditReports\&lt;task&gt;") and registers it to start
    /// AuditTaskRunner; and, for editing, the saved schedule and events shown again.
    /// </summary>
    public partial class AuditScheduler : Form
    {
        private void btnFinish_Click(object sender, EventArgs e)
        {
            errorProv.Clear();
            if (txtTaskName.Text.Trim() == "")
            {
                errorProv.SetError(txtTaskName, "Task name cannot be empty");
                return;
            }
            if (!isEditMode && Directory.Exists(Path.Combine(TaskSettingsFolder(), txtTaskName.Text.Trim())))
            {
                MessageBox.Show("Scheduled task with the same already exists in Task Scheduler. Provide a different name to save this task.", "Task Scheduler", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            using (ScheduleTaskCredentials credentials = new ScheduleTaskCredentials())
            {
                credentials.StartPosition = FormStartPosition.CenterParent;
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
        /// The folder that holds the audit tasks: under the data folder of the shared settings.xml,
        /// else the suite's folder in the common documents.
        /// </summary>
        private static string TaskSettingsFolder()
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
            return string.Format("{0}\\{1}\\{2}", root, "Task Settings", "AuditReports");
        }

        /// <summary>
        /// The search page that btnNext_Click shows for a report, as the runner's report type.
        /// </summary>
        private static string ScheduleReportType(string reportName)
        {
            switch (reportName)
            {
                case "AuditFolder8":
                case "SharingAccess6":
                    return "specific";
                case "AuditFolder9":
                case "AuditSite6":
                case "Auditmailbox6":
                case "AuditUser5":
                case "AuditGroup3":
                case "AuditRole3":
                    return "top";
                case "AuditUser4":
                case "AuditUser6":
                case "AuditUser7":
                case "AuditUser8":
                case "AuditUser9":
                    return "newuser";
                default:
                    return "others";
            }
        }

        private static string Date(DateTimePicker picker)
        {
            return picker.Value.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Writes the task's files and registers it under the given Windows account.
        /// </summary>
        public void SaveTask(string userName, string password)
        {
            try
            {
                TreeNode report = treeScheduleReports.SelectedNode;
                string type = ScheduleReportType(report.Name);
                DataTable properties = new DataTable("TaskProperties");
                foreach (string column in new[] { "ReportName", "ReportHeader", "ReportCategory", "ReportCategoryHeader", "ScheduleReportType",
                    "OtherReportsDateRangeOption", "OtherReportsStartDate", "OtherReportsEndDate", "OtherReportsUserType", "OtherReportsRecentDays", "UsersTypeSiteAdmin",
                    "SpecificReportsDateRangeOption", "SpecificReportsStartDate", "SpecificReportsEndDate", "SpecificReportsUserType",
                    "TopReportsDateRangeOption", "TopReportsStartDate", "TopReportsEndDate", "TopReportsTopUsers",
                    "NewUserReportsDateRangeOption", "NewUserReportsStartDate", "NewUserReportsEndDate",
                    "ExportChecked", "ExportPath", "OverwriteConditions", "UserName", "EmailChecked", "SmtpServer", "EmailFrom", "EmailTo", "EmailSubject",
                    "EmailAttachmentFormat", "EmailCompressChecked", "EmailBodyText", "Description", "TenantName" })
                {
                    properties.Columns.Add(column);
                }
                DataRow row = properties.NewRow();
                row["ReportName"] = report.Name;
                row["ReportHeader"] = report.Text;
                row["ReportCategory"] = report.Parent.Tag;
                row["ReportCategoryHeader"] = report.Parent.Text;
                row["ScheduleReportType"] = type;
                row["UserName"] = Valuestore.UserName;
                ProfileManager profile = new ProfileManager();
                if (!profile.IsProfileExists(Valuestore.UserName))
                {
                    profile.AddProfile(Valuestore.UserName, Valuestore.Password);
                }
                switch (type)
                {
                    case "others":
                        row["OtherReportsDateRangeOption"] = "";
                        row["OtherReportsRecentDays"] = int.Parse(cmbRecentDateRangeOtherReports.Text);
                        row["OtherReportsUserType"] = rdbAllUsersOtherReports.Checked ? "all" : "specific";
                        row["UsersTypeSiteAdmin"] = rdbAllUsersOtherReports.Checked ? rdbAllUsersOtherReports.Text : rdbSpecificUsersOtherReports.Text;
                        break;
                    case "specific":
                        row["SpecificReportsDateRangeOption"] = cmbDateRangeSpecificReports.Text;
                        row["SpecificReportsStartDate"] = Date(dtFromPickerSpecificReports);
                        row["SpecificReportsEndDate"] = Date(dtToPickerSpecificReports);
                        row["SpecificReportsUserType"] = rdbAllUsersSpecificReports.Checked ? "all" : "specific";
                        break;
                    case "top":
                        row["TopReportsDateRangeOption"] = cmbDateRangeTopReports.Text;
                        row["TopReportsStartDate"] = Date(dtFromPickerTopReports);
                        row["TopReportsEndDate"] = Date(dtToPickerTopReports);
                        row["TopReportsTopUsers"] = (int)numericTopReports.Value;
                        break;
                    case "newuser":
                        row["NewUserReportsDateRangeOption"] = cmbDateRangeNewUserReports.Text;
                        row["NewUserReportsStartDate"] = Date(dtFromPickerNewUserReports);
                        row["NewUserReportsEndDate"] = Date(dtToPickerNewUserReports);
                        break;
                }
                row["ExportChecked"] = true;
                row["ExportPath"] = txtExportPath.Text.Trim();
                row["OverwriteConditions"] = rdbExportOverwrite.Checked ? "overwrite" : "rename";
                row["EmailChecked"] = false;
                row["SmtpServer"] = "";
                row["EmailFrom"] = "";
                row["EmailTo"] = "";
                row["EmailSubject"] = "";
                row["EmailAttachmentFormat"] = "";
                row["EmailCompressChecked"] = false;
                row["EmailBodyText"] = "";
                row["Description"] = txtDescription.Text;
                row["TenantName"] = Valuestore.TenantName;
                properties.Rows.Add(row);

                // The schedule, then ScheduleDetails.xml, Recipients.xml and Events.xml.
                CreateSchedule(txtTaskName.Text.Trim(), userName, password);
                string folder = Path.Combine(TaskSettingsFolder(), txtTaskName.Text.Trim());
                Directory.CreateDirectory(folder);
                properties.WriteXml(Path.Combine(folder, txtTaskName.Text.Trim() + ".xml"));
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SaveTask", ex.Message);
            }
        }

        private void ScheduleSettingsXml(ScheduleTaskSettings scheduleSettings)
        {
            try
            {
                string dataPath = TaskSettingsFolder();
                scheduleSettings.SaveTaskSettingsToXMLFile(dataPath + "\\" + txtTaskName.Text.Trim() + "\\" + "ScheduleDetails.xml");
                SaveRecipients(dataPath);
                SaveEvents(dataPath);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ScheduleSettingsXml", ex.Message);
            }
        }

        /// <summary>
        /// Recipients.xml: the users picked for the task (display name, distinguished name, alias,
        /// identity by position in the shared recipient collection).
        /// </summary>
        private void SaveRecipients(string dataPath)
        {
            try
            {
                MailExport.RecipientMappingList mappingList = new MailExport.RecipientMappingList();
                if (Valuestore.RecipientCollection != null)
                {
                    foreach (KeyValuePair<string, string[]> recipient in Valuestore.RecipientCollection)
                    {
                        mappingList.mappingDetails.Add(new MailExport.RecipientDetails
                        {
                            smtpAddress = recipient.Key,
                            displayName = recipient.Value[0],
                            distinguishedname = recipient.Value.ElementAtOrDefault(1),
                            alias = recipient.Value.ElementAtOrDefault(2),
                            identity = recipient.Value.ElementAtOrDefault(3),
                        });
                    }
                }
                Directory.CreateDirectory(dataPath + "\\" + txtTaskName.Text.Trim());
                using (StreamWriter writer = new StreamWriter(dataPath + "\\" + txtTaskName.Text.Trim() + "\\Recipients.xml"))
                {
                    new XmlSerializer(typeof(MailExport.RecipientMappingList)).Serialize(writer, mappingList);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SaveRecipients", ex.Message);
            }
        }

        /// <summary>
        /// Selects the saved report in the tree and ticks its saved events in the event lists.
        /// </summary>
        private void SelectReport(XmlDetails xmlDetails)
        {
            try
            {
                TreeNode report = treeScheduleReports.Nodes.Find(xmlDetails.ReportName, true).FirstOrDefault();
                if (report != null)
                {
                    treeScheduleReports.SelectedNode = report;
                    LoadItemsInListBox(report.Name);
                }
                foreach (CheckedListBox events in new[] { chkSelectEventsSpecificReports, chkSelectEventsTopReports })
                {
                    for (int i = 0; i < events.Items.Count; i++)
                    {
                        ListBoxItems item = events.Items[i] as ListBoxItems;
                        events.SetItemChecked(i, item != null && editSelectedEvents.Any(s => s.Event == item.EventInternalName));
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SelectReport", ex.Message);
            }
        }

        /// <summary>
        /// Shows a saved schedule: its type, start time and the values of its first trigger.
        /// </summary>
        private void LoadScheduleProperties(ScheduleTaskSettings scheduleDetails)
        {
            try
            {
                ScheduleTrigger trigger = scheduleDetails.Triggers[0];
                txtTaskName.Text = scheduleDetails.ScheduleTaskName;
                dtpStartTime.Value = trigger.StartDateTime;
                switch (trigger.ScheduleRunType)
                {
                    case ScheduleTaskRunType.Weekly:
                        drpScheduleType.Text = "Weekly";
                        UDWeek.Value = trigger.WeeksInterval;
                        CheckBox[] days = { chkSunday, chkMonday, chkTuesday, chkWednessday, chkThursday, chkFriday, chkSaturday };
                        string[] weekDays = Strings.Split(trigger.SelectedWeekDays ?? "", " | ");
                        foreach (CheckBox day in days)
                        {
                            day.Checked = weekDays.Contains(day.Text.ToUpper());
                        }
                        break;
                    case ScheduleTaskRunType.Monthly:
                        drpScheduleType.Text = "Monthly";
                        UDMonthDay.Value = decimal.Parse(trigger.DaysOfMonth);
                        _selectedMonths = trigger.SelectedMonths;
                        break;
                    case ScheduleTaskRunType.MonthlyDOW:
                        drpScheduleType.Text = "Monthly";
                        OptThe.Checked = true;
                        cboWeek.Text = trigger.SelectedWeekParts;
                        cboday.Text = trigger.SelectedWeekDays;
                        _selectedMonths = trigger.SelectedMonths;
                        break;
                    case ScheduleTaskRunType.Once:
                        drpScheduleType.Text = "Once";
                        DtpOnce.Value = trigger.StartDateTime;
                        break;
                    case ScheduleTaskRunType.AtSystemStartup:
                        drpScheduleType.Text = "At System startup";
                        break;
                    case ScheduleTaskRunType.AtLogon:
                        drpScheduleType.Text = "At Logon";
                        break;
                    case ScheduleTaskRunType.OnIdle:
                        drpScheduleType.Text = "When idle";
                        UDMin.Value = trigger.IdleInterval;
                        break;
                    default:
                        drpScheduleType.Text = "Daily";
                        UdDay.Value = trigger.DaysInterval;
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadScheduleProperties", ex.Message);
            }
        }
    }
}

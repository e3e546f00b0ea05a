/*
 * Turns the settings on this scheduler form into a Windows scheduled task, plus a folder of XML
 * files for the runner executable, and handles several control events on the same form.
 * CreateSchedule asks for run-as credentials, resolves the task settings root, checks the task
 * name and copies the form into a one-row TaskProperties table. It then calls CreateScheduleEntry,
 * which builds one action and one trigger, deletes the old task in edit mode, saves through
 * PelveraTaskScheduler and writes ScheduleDetails.xml. The shared isScheduleCreated field carries
 * the outcome back: it is reset before the call, and only when it is still false are the task XML
 * and any report-specific user, recipient or site list files written.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Pelvera.Office.Application.Logging;
using Microsoft.Win32;
using System.Security.Cryptography.X509Certificates;
using System.Data.SQLite;
using Pelvera.Office.Application.Utility;
using System.Xml.Serialization;
using System.Net;
using SPOnlineReporter.RecipientPickers;
using System.Text.RegularExpressions;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using System.Threading.Tasks;
using PelveraTaskScheduler;
using static Pelvera.Office.Application.Logging.ErrorLog;
using frmTenant = IxneVio.frmTenant;
using UserPickerMain = IxneVio.UserPickerMain;



namespace SPOnlineReporter
{
    public partial class TaskScheduler : System.Windows.Forms.Form
    {
        /// <summary>
        /// Entry point for saving a task from the form. Nothing is saved unless the credentials
        /// dialog returns OK. The task name is checked after that prompt, so an empty or duplicate
        /// name is reported only once credentials have been entered. On success the form closes
        /// itself. Any exception not caught by an inner handler ends up in the outer catch, where
        /// it is only logged and the form stays open.
        /// </summary>
        private void CreateSchedule()
        {
            // This local hides the form's strAppName field, so the logging calls below pass the
            // field and this local as two separate arguments.
            string strAppName = "SPTaskCreation";
            try
            {
                // Reset before each attempt. CreateScheduleEntry sets this flag to true when the
                // trigger is invalid or saving the scheduler task throws, and the check further
                // down reads it.
                isScheduleCreated = false;
                // The credentials dialog supplies taskUser and taskPass, which are passed to
                // CreateScheduleEntry as the account the scheduled task runs under.
                ScheduleTaskCredentials objschedulascredentials = new ScheduleTaskCredentials();
                // Set to None before ShowDialog so the check below only sees OK when the dialog
                // itself sets that result.
                objschedulascredentials.DialogResult = DialogResult.None;

                objschedulascredentials.StartPosition = FormStartPosition.CenterScreen;
                objschedulascredentials.ShowDialog();

                if (objschedulascredentials.DialogResult == DialogResult.OK)
                {
                    string strTaskSettingsPath = string.Empty;

                    // Config folder under the machine-wide ProgramData location. It is created
                    // when missing so the settings.xml lookup below has a valid parent.
                    string strTaskSettingsAppDataFile = string.Format(@"{0}\{1}\{2}\{3}\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                    if (!Directory.Exists(strTaskSettingsAppDataFile))
                    {
                        Directory.CreateDirectory(strTaskSettingsAppDataFile);
                    }

                    string strTaskSettingsFile = string.Format(@"{0}\settings.xml", strTaskSettingsAppDataFile);

                    // Picks the root that holds all task folders. With no settings.xml, the root
                    // is "Task Settings\SPOnlineReporter" under the public Documents folder. With
                    // a settings.xml, it is built from each AppdataFolder element's Location.
                    if (!System.IO.File.Exists(strTaskSettingsFile))
                    {
                        strTaskSettingsPath = string.Format(@"{0}\{1}\{2}\{3}",
                        Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments)
                        , "Pelvera Office 365 Management Suite"
                        , "Task Settings", "SPOnlineReporter");
                    }
                    else
                    {
                        XDocument xdoc_taskSettings = XDocument.Load(strTaskSettingsFile);

                        // Every AppdataFolder element overwrites strTaskSettingsPath, so the last
                        // one in the document wins. If the file has none, the path stays empty and
                        // CreateDirectory below throws, and the outer catch logs it.
                        foreach (var element in xdoc_taskSettings.Descendants("AppdataFolder"))
                        {
                            try
                            {
                                // For example, a Location of D:\Data gives D:\Data\Task
                                // Settings\SPOnlineReporter. An element with no Location child
                                // throws NullReferenceException here. That is logged, and the loop
                                // moves on to the next element.
                                strTaskSettingsPath = string.Format(@"{0}\{1}\{2}",
                       element.Element("Location").Value,
                       "Task Settings", "SPOnlineReporter");
                            }
                            catch (Exception ex)
                            {
                                ActiveErrorLogWriter.WriteToLog(this.strAppName, strAppName, ex.Message);
                            }
                        }

                    }

                    // Creates the root on first use. Each task later gets its own subfolder named
                    // after the task.
                    if (!Directory.Exists(strTaskSettingsPath))
                    {
                        Directory.CreateDirectory(strTaskSettingsPath);
                    }

                    if (txtTaskName.Text.Trim() == string.Empty)
                    {
                        System.Windows.Forms.MessageBox.Show("Task name cannot be empty", "Create Task", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    else if (taskExists(strTaskSettingsPath + "\\" + txtTaskName.Text.Trim()) && !isEditMode)
                    {
                        System.Windows.Forms.MessageBox.Show("Task with the same name already exists. Create a Task with an unique name", "Create Task", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    else
                    {
                        // All columns are added without a type, so they are string columns.
                        // Booleans and indexes assigned below are stored as text, for example
                        // "True" or "2". The column names form the layout of the task's XML file.
                        DataTable dttask = new DataTable("TaskProperties");
                        dttask.Columns.Add("DestinationUrl");
                        dttask.Columns.Add("DestSpAuthenticationType");
                        dttask.Columns.Add("DestWndUserName");
                        dttask.Columns.Add("FedAuthUrl");
                        dttask.Columns.Add("WndCredType");
                        dttask.Columns.Add("ReportName");
                        dttask.Columns.Add("ReportCategory");
                        dttask.Columns.Add("ReportScope");
                        dttask.Columns.Add("ScopeList");
                        dttask.Columns.Add("IncludeODFilesChecked");
                        dttask.Columns.Add("TaskType");
                        dttask.Columns.Add("ExportChecked");
                        dttask.Columns.Add("ExportPath");
                        dttask.Columns.Add("PublishChecked");
                        dttask.Columns.Add("PublishSameSite");
                        dttask.Columns.Add("PublishDifferentSite");
                        dttask.Columns.Add("PublishUrl");
                        dttask.Columns.Add("PublishSpAuthenticationType");
                        dttask.Columns.Add("PublishWndUserName");
                        dttask.Columns.Add("PublishFedAuthUrl");
                        dttask.Columns.Add("PublishWndCredType");
                        dttask.Columns.Add("PublishLibraryName");
                        dttask.Columns.Add("PublishFileName");
                        dttask.Columns.Add("PublishFileFormat");
                        dttask.Columns.Add("OverwriteConditions");
                        dttask.Columns.Add("EmailChecked");
                        dttask.Columns.Add("EmailtoOwnerChecked");
                        dttask.Columns.Add("EmailOwnerAttachmentFormat");
                        dttask.Columns.Add("EmailOwnerCompressChecked");
                        dttask.Columns.Add("EmailtoManualChecked");
                        dttask.Columns.Add("SmtpServer");
                        dttask.Columns.Add("EmailFrom");
                        dttask.Columns.Add("EmailTo");
                        dttask.Columns.Add("EmailSubject");
                        dttask.Columns.Add("EmailAttachmentFormat");
                        dttask.Columns.Add("EmailCompressChecked");
                        dttask.Columns.Add("EmailBodyText");
                        dttask.Columns.Add("strCustomFields1");
                        dttask.Columns.Add("Description");
                        dttask.Columns.Add("TenantName");
                        dttask.Columns.Add("ExportOverwrite");
                        // One row describes the whole task. It is added to the table only after
                        // the scheduler save succeeds, further down.
                        DataRow drow = dttask.NewRow();
                        drow["DestinationUrl"] = txtURL.Text.Trim();
                        drow["DestSpAuthenticationType"] = drpAuthenticationType.SelectedIndex;
                        drow["DestWndUserName"] = txtUsername.Text;
                        // FedAuthUrl repeats the destination URL rather than reading a separate
                        // field.
                        drow["FedAuthUrl"] = txtURL.Text.Trim();
                        drow["TenantName"] = txtTenantName.Text.Trim();

                        drow["TaskType"] = "SP";
                        // A blank tenant box falls back to the tenant name held in
                        // MailSuite.Support.Valuestore, overwriting the empty value set just
                        // above.
                        if (txtTenantName.Text.Trim() == "")
                        {
                            drow["TenantName"] = MailSuite.Support.Valuestore.TenantName;
                        }
                        // The comparison ignores case, so "StoredCredentials" maps to "Default".
                        // Any other text, including an empty box, maps to "Entered".
                        if (drpCredentialType.Text.ToLower() == "storedcredentials")
                        {
                            drow["WndCredType"] = "Default";
                        }
                        else
                        {
                            drow["WndCredType"] = "Entered";
                        }


                        // The selected tree node's Name is the report id, and its parent's Text is
                        // the category. Both need a selected node that has a parent, or a
                        // NullReferenceException reaches the outer catch.
                        drow["ReportName"] = trwReports.SelectedNode.Name.Trim();
                        drow["ReportCategory"] = trwReports.SelectedNode.Parent.Text.Trim();
                        // The two user-permission reports take their scope from the static
                        // ReportViewer.reportScopeName. Every other report uses the scope combo
                        // box.
                        if (trwReports.SelectedNode.Name != "usereffectiveperm" && trwReports.SelectedNode.Name != "userbasicperm")
                        {
                            drow["ReportScope"] = cmbScope.Text.Trim();
                        }
                        else
                        {
                            drow["ReportScope"] = UserControls.ReportViewer.reportScopeName;
                        }
                        drow["ScopeList"] = lbxScope.Text.Trim();
                        // The IncludeODFiles flag is kept only for the SPOD1 and MODF1 reports.
                        // Every other report stores false whatever the flag holds.
                        if (trwReports.SelectedNode.Name == "SPOD1" || trwReports.SelectedNode.Name == "MODF1")
                        {
                            if (IncludeODFiles)
                            {
                                drow["IncludeODFilesChecked"] = true;
                            }
                            else
                            {
                                drow["IncludeODFilesChecked"] = false;
                            }
                        }
                        else
                        {
                            drow["IncludeODFilesChecked"] = false;
                        }

                        drow["ExportChecked"] = chkExport.Checked;
                        // The export path is kept only while export is enabled, so a disabled
                        // export saves an empty path.
                        if (chkExport.Checked)
                        {
                            drow["ExportPath"] = txtReportPath.Text;
                        }
                        else
                        {
                            drow["ExportPath"] = string.Empty;
                        }

                        drow["PublishChecked"] = chkSharePointLibrary.Checked;
                        // When publishing is off, the radio states and the auth index are still
                        // saved, but every URL, user, library, file name and format is blanked. A
                        // reader can therefore rely on PublishChecked alone.
                        if (chkSharePointLibrary.Checked)
                        {
                            drow["PublishSameSite"] = rdbSameSite.Checked;
                            drow["PublishDifferentSite"] = rdbDifferentSite.Checked;
                            drow["PublishUrl"] = txtPublishUrl.Text.Trim();
                            drow["PublishSpAuthenticationType"] = drpPublishAuthType.SelectedIndex;
                            drow["PublishWndUserName"] = drpPublishUsername.Text;
                            drow["PublishFedAuthUrl"] = txtPublishUrl.Text.Trim();
                            // Same mapping as the destination credential type: the text
                            // "storedcredentials" in any case gives "Default", anything else gives
                            // "Entered".
                            if (drpPublishCredentialType.Text.ToLower() == "storedcredentials")
                            {
                                drow["PublishWndCredType"] = "Default";
                            }
                            else
                            {
                                drow["PublishWndCredType"] = "Entered";
                            }
                            drow["PublishLibraryName"] = cboPublishLibrary.Text;
                            drow["PublishFileName"] = txtPublishFileName.Text;
                            drow["PublishFileFormat"] = cboPublishFileFormat.Text;
                        }
                        else
                        {
                            drow["PublishSameSite"] = rdbSameSite.Checked;
                            drow["PublishDifferentSite"] = rdbDifferentSite.Checked;
                            drow["PublishUrl"] = "";
                            drow["PublishSpAuthenticationType"] = drpPublishAuthType.SelectedIndex;
                            drow["PublishWndUserName"] = "";
                            drow["PublishFedAuthUrl"] = "";
                            drow["PublishWndCredType"] = "";
                            drow["PublishLibraryName"] = "";
                            drow["PublishFileName"] = "";
                            drow["PublishFileFormat"] = "";
                        }
                        // Both overwrite settings are stored whether or not publishing or export
                        // is enabled. Only the two literal values "overwrite" and "rename" are
                        // written.
                        if (rdbPublishOverwrite.Checked)
                        {
                            drow["OverwriteConditions"] = "overwrite";
                        }
                        else
                        {
                            drow["OverwriteConditions"] = "rename";
                        }
                        if (rdbExportOverwrite.Checked)
                        {
                            drow["ExportOverwrite"] = "overwrite";
                        }
                        else
                        {
                            drow["ExportOverwrite"] = "rename";
                        }
                        drow["EmailChecked"] = chkEmail.Checked;
                        // With email off, the radio and compress checkbox states are still saved,
                        // while server, addresses, subject, body and formats become empty strings.
                        if (chkEmail.Checked)
                        {
                            drow["EmailtoOwnerChecked"] = rdbOwnerEmailOptioins.Checked;
                            drow["EmailOwnerAttachmentFormat"] = cboAttachmentFormat.Text.Trim();
                            drow["EmailOwnerCompressChecked"] = chkOwnerCompressAttachment.Checked;
                            drow["EmailtoManualChecked"] = rdbOtherEmailOptioins.Checked;
                            drow["SmtpServer"] = txtSmtpServer.Text;
                            drow["EmailFrom"] = txtFrom.Text;
                            drow["EmailTo"] = txtTo.Text;
                            drow["EmailSubject"] = txtSubject.Text;
                            drow["EmailAttachmentFormat"] = cboManualAttachmentFormat.Text.Trim();
                            drow["EmailCompressChecked"] = chkManualCompressAttachment.Checked;
                            drow["EmailBodyText"] = txtEmailBodyMesssage.Text;
                        }
                        else
                        {
                            drow["EmailtoOwnerChecked"] = rdbOwnerEmailOptioins.Checked;
                            drow["EmailOwnerAttachmentFormat"] = "";
                            drow["EmailOwnerCompressChecked"] = chkOwnerCompressAttachment.Checked;
                            drow["EmailtoManualChecked"] = rdbOtherEmailOptioins.Checked;
                            drow["SmtpServer"] = "";
                            drow["EmailFrom"] = "";
                            drow["EmailTo"] = "";
                            drow["EmailSubject"] = "";
                            drow["EmailAttachmentFormat"] = "";
                            drow["EmailCompressChecked"] = chkManualCompressAttachment.Checked;
                            drow["EmailBodyText"] = "";
                        }
                        try
                        {
                            // A null or empty customfields value is stored as an empty string, so
                            // the column always holds text.
                            if (!string.IsNullOrEmpty(customfields))
                            {
                                drow["strCustomFields1"] = customfields;
                            }
                            else
                            {
                                drow["strCustomFields1"] = "";
                            }
                        }
                        catch
                        {

                        }
                        drow["Description"] = txtDescription.Text;

                        // For the ExternalSharing5 report, a non-empty strCheckSelection replaces
                        // whatever PublishUrl was set above, including the empty value used when
                        // publishing is off.
                        if ((trwReports.SelectedNode.Name == "ExternalSharing5") && (!string.IsNullOrEmpty(strCheckSelection)))
                        {
                            drow["PublishUrl"] = strCheckSelection;
                        }
                        // Creates or replaces the Windows task. The name is trimmed here and when
                        // the folder is built, so "  Daily  " becomes task "Daily" in folder
                        // "Daily".
                        CreateScheduleEntry(txtTaskName.Text.Trim(), objschedulascredentials.taskUser, objschedulascredentials.taskPass);

                        // Files are written only when the scheduler task was saved. Otherwise
                        // only the warning below appears.
                        if (isScheduleCreated == false)
                        {

                            // Writes <root>\<name>\<name>.xml, creating the task folder first if
                            // it is missing.
                            dttask.Rows.Add(drow);
                            if (!System.IO.Directory.Exists(strTaskSettingsPath + "\\" + txtTaskName.Text.Trim()))
                            {
                                System.IO.Directory.CreateDirectory(strTaskSettingsPath + "\\" + txtTaskName.Text.Trim());
                            }
                            dttask.WriteXml(strTaskSettingsPath + "\\" + txtTaskName.Text.Trim() + "\\" + txtTaskName.Text.Trim() + ".xml");


                            // The two user-permission reports also save the chosen users and
                            // options from static ReportViewer lists. SelectedUsers.xml holds one
                            // UserName row per user, and SelectedUserOptions.xml holds one Option
                            // row per option. A failure here is logged and does not stop the
                            // remaining steps.
                            if ((trwReports.SelectedNode.Name == "usereffectiveperm") || (trwReports.SelectedNode.Name == "userbasicperm"))
                            {
                                try
                                {
                                    DataTable dtRecipientName = new DataTable("UserCollection");
                                    dtRecipientName.Columns.Add("UserName");
                                    foreach (string strUserslist in UserControls.ReportViewer.selectedUsers)
                                    {
                                        DataRow dtrow = dtRecipientName.NewRow();
                                        dtrow["UserName"] = strUserslist;
                                        dtRecipientName.Rows.Add(dtrow);
                                    }
                                    // These two paths use the untrimmed task name, unlike the
                                    // <name>.xml path above, so they share its folder only when
                                    // the name has no surrounding spaces.
                                    dtRecipientName.WriteXml(strTaskSettingsPath + "\\" + txtTaskName.Text + "\\SelectedUsers.xml");

                                    DataTable dtUserOptions = new DataTable("UserOptions");
                                    dtUserOptions.Columns.Add("Option");
                                    foreach (string strUserOption in UserControls.ReportViewer.selectedUserOptions)
                                    {
                                        DataRow dtOptionrow = dtUserOptions.NewRow();
                                        dtOptionrow["Option"] = strUserOption;
                                        dtUserOptions.Rows.Add(dtOptionrow);
                                    }
                                    dtUserOptions.WriteXml(strTaskSettingsPath + "\\" + txtTaskName.Text + "\\SelectedUserOptions.xml");
                                }
                                catch (Exception ex)
                                {
                                    ActiveErrorLogWriter.WriteToLog(this.strAppName, strAppName, ex.Message);
                                }
                            }

                            // OneDrive and sharing-related reports also save Recipients.xml from
                            // OneDriveUserColl. Errors that escape that call are logged without
                            // blocking the steps below.
                            if ((trwReports.SelectedNode.Name == "SPOD1" || trwReports.SelectedNode.Name == "MODF1" || trwReports.SelectedNode.Name == "SPSAP1" || trwReports.SelectedNode.Name == "SPODAP1") || (trwReports.SelectedNode.Name == "SPOD3"))
                            {
                                try
                                {
                                    TaskScheduleRecipientSave(strTaskSettingsPath);
                                }
                                catch (Exception ex)
                                {
                                    ActiveErrorLogWriter.WriteToLog(this.strAppName, strAppName, ex.Message);
                                }
                            }

                            // Any report whose id contains "ExternalSharing" also saves the
                            // selected site list as SiteList.xml.
                            if (
                                (trwReports.SelectedNode.Name.Contains("ExternalSharing"))
                                )
                            {
                                SaveSiteListURL(strTaskSettingsPath);
                            }

                            // The success message is logged before the form closes. It is reached
                            // only when the scheduler save has left isScheduleCreated false.
                            ActiveErrorLogWriter.WriteToLog("TaskSchedule", "TaskScheduler()", "Task " + txtTaskName.Text + " is scheduled");
                            this.Close();
                        }
                        else
                        {
                            // Shown whenever CreateScheduleEntry set the flag. That also happens
                            // for an invalid weekly or monthly trigger, which already showed its
                            // own warning first.
                            System.Windows.Forms.MessageBox.Show("Scheduled task with the same already exists in Task Scheduler. Provide a different name to save this task.", "Task Scheduler", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(this.strAppName, strAppName, ex.Message);
            }
        }

        /// <summary>
        /// Builds the settings, action and single trigger for the Windows task, then saves it
        /// through PelveraTaskScheduler. An invalid weekly or monthly trigger, or an exception
        /// thrown by the save, sets isScheduleCreated to true.
        /// </summary>
        private void CreateScheduleEntry(string scheduleName, string usrName, string password)
        {
            // Errors thrown while the trigger is being built are caught by the outer handler,
            // which only logs them. Only the inner handler around the save sets isScheduleCreated.
            try
            {
                // Stays null unless the Weekly case runs.
                string strWeeks = null;
                PelveraTaskScheduler.ScheduleTaskSettings objsettings = new PelveraTaskScheduler.ScheduleTaskSettings();
                objsettings.ScheduleTaskName = scheduleName;
                objsettings.UserName = usrName;
                objsettings.Password = password;
                objsettings.EnableSchedule = true;

                string exeName = string.Empty;
                // The node Tag chooses the runner. Audit folder and audit site reports run
                // AuditTaskRunner.exe, and every other report runs SPTaskRunner.exe. Both paths
                // are relative to the application's startup folder.
                if ((trwReports.SelectedNode.Tag.ToString() != "audit folder") && (trwReports.SelectedNode.Tag.ToString() != "audit site"))
                {
                    exeName = @"\SPTaskRunner.exe";
                }
                else
                {
                    exeName = "\\AuditTaskRunner.exe";
                }


                PelveraTaskScheduler.ScheduleTaskAction objActions = new PelveraTaskScheduler.ScheduleTaskAction();
                objActions.ScheduleTaskRunnerAbsolutePath = System.Windows.Forms.Application.StartupPath + exeName;
                // The task name is the runner's only argument, passed through DoubleQuoted so that
                // a name with spaces, such as Weekly Audit, arrives as one argument.
                string arg = MailSuite.Support.Common.DoubleQuoted(scheduleName);
                objActions.ScheduleTaskRunnerArguments = arg;

                objsettings.Actions = new List<PelveraTaskScheduler.ScheduleTaskAction>();
                objsettings.Actions.Add(objActions);

                PelveraTaskScheduler.ScheduleTrigger objtrigger = new PelveraTaskScheduler.ScheduleTrigger();
                objtrigger.EnableSchedule = true;

                // The trigger is chosen by the schedule type's visible text. Text that matches no
                // case leaves the trigger with only EnableSchedule set, and the save still goes
                // ahead.
                string strSelectedItem = cmdScheduleType.Text;
                switch (strSelectedItem)
                {
                    case "Daily":
                        objtrigger.ScheduleRunType = PelveraTaskScheduler.ScheduleTaskRunType.Daily_Scheduler;
                        // The NumericUpDown decimal is turned into a string and parsed back. A
                        // value of 3 gives "3" and then an interval of 3 days.
                        objtrigger.DaysInterval = int.Parse(daysNumericUpDown.Value.ToString());
                        objtrigger.StartDateTime = startTimePicker.Value;
                        break;
                    case "Weekly":
                        objtrigger.ScheduleRunType = PelveraTaskScheduler.ScheduleTaskRunType.Weekly_Scheduler;
                        objtrigger.StartDateTime = startTimePicker.Value;
                        objtrigger.WeeksInterval = int.Parse(weeklyScheduleWeekSelection.Value.ToString());
                        strWeeks = string.Empty;
                        // Joins the checked days from Sunday to Saturday, putting " | " before
                        // each day after the first. For example, Monday and Friday checked give
                        // "Monday | Friday", which is saved as "MONDAY | FRIDAY".
                        strWeeks = chkSunday.Checked ? "Sunday" : "";
                        strWeeks += chkMonday.Checked ? (strWeeks != string.Empty ? " | " : "") + "Monday" : "";
                        strWeeks += chkTuesday.Checked ? (strWeeks != string.Empty ? " | " : "") + "Tuesday" : "";
                        strWeeks += chkWednesday.Checked ? (strWeeks != string.Empty ? " | " : "") + "Wednesday" : "";
                        strWeeks += chkThursday.Checked ? (strWeeks != string.Empty ? " | " : "") + "Thursday" : "";
                        strWeeks += chkFriday.Checked ? (strWeeks != string.Empty ? " | " : "") + "Friday" : "";
                        strWeeks += chkSaturday.Checked ? (strWeeks != string.Empty ? " | " : "") + "Saturday" : "";
                        // With no day checked, the task is not saved.
                        if (string.IsNullOrEmpty(strWeeks))
                        {
                            System.Windows.Forms.MessageBox.Show("Invalid Weekly task. Ensure one or more weeks are selected.", "Weekly Selection", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            isScheduleCreated = true;
                            return;
                        }
                        else
                        {
                            objtrigger.SelectedWeekDays = strWeeks.ToUpper();
                        }
                        break;
                    case "Monthly":
                        objtrigger.ScheduleRunType = PelveraTaskScheduler.ScheduleTaskRunType.Monthly_Scheduler;
                        // The day of the month is passed on as text, for example "15". The months
                        // come from the SelectedMonths field, which must be non-empty.
                        objtrigger.DaysOfMonth = monthlyTaskDays.Value.ToString();
                        objtrigger.StartDateTime = startTimePicker.Value;
                        // With no months selected the warning is shown, the flag is set and the
                        // method returns before any task is deleted or saved.
                        if (string.IsNullOrEmpty(SelectedMonths))
                        {
                            System.Windows.Forms.MessageBox.Show("Invalid monthly task. Ensure one or more months are selected.", "Monthly Task", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            isScheduleCreated = true;
                            return;
                        }
                        else
                        {
                            objtrigger.SelectedMonths = SelectedMonths;
                        }
                        break;
                    case "Once":
                        objtrigger.ScheduleRunType = PelveraTaskScheduler.ScheduleTaskRunType.Once_Scheduler;
                        string StartTime = string.Empty;
                        // The date comes from the once-date picker and the time from the
                        // start-time picker. Both are formatted in the current culture, then
                        // parsed back in that culture, so the round trip matches. For example, a
                        // date of 5 March and a time of 14:30 become one DateTime for 5 March at
                        // 14:30.
                        StartTime = onceTaskDatePicker.Value.ToShortDateString() + " " + startTimePicker.Value.ToShortTimeString();
                        objtrigger.StartDateTime = Convert.ToDateTime(StartTime, System.Globalization.CultureInfo.CurrentCulture);
                        break;
                    case "At System startup":
                        objtrigger.ScheduleRunType = PelveraTaskScheduler.ScheduleTaskRunType.AtSystemStartUp_Scheduler;
                        break;
                    case "At Logon":
                        objtrigger.ScheduleRunType = PelveraTaskScheduler.ScheduleTaskRunType.AtLogOn_Scheduler;
                        break;
                    case "When idle":
                        objtrigger.ScheduleRunType = PelveraTaskScheduler.ScheduleTaskRunType.WhenIdle_Scheduler;
                        objtrigger.StartDateTime = startTimePicker.Value;
                        // The idle minutes are read from the control's text. They set the trigger
                        // interval, and as text such as "10 Minutes" they also set the task's idle
                        // setting, together with run-only-when-idle.
                        objtrigger.IdleInterval = int.Parse(numUpDownWhenIdle.Text.ToString());
                        objsettings.IsRunOnIdleOnly = true;
                        objsettings.IdleInterval = numUpDownWhenIdle.Text.ToString() + " Minutes";
                        break;
                }

                // In edit mode the existing task of the same name is deleted first, so
                // SaveSettings creates it again with the new trigger. Validation failures above
                // return before this point, which leaves the old task in place.
                if (isEditMode)
                {
                    objsettings.DeleteTask(objsettings.ScheduleTaskName);
                }

                try
                {
                    string strPrevious = string.Empty;

                    // The task always gets exactly one trigger and one action.
                    objsettings.Triggers = new List<PelveraTaskScheduler.ScheduleTrigger>();
                    objsettings.Triggers.Add(objtrigger);

                    // strPrevious is passed by reference to SaveSettings. Its value is not read
                    // afterwards.
                    objsettings.SaveSettings(ref strPrevious);
                    // ScheduleDetails.xml is written here, before CreateSchedule creates the task
                    // folder and writes the task's own XML.
                    SaveScheduleSettingstoXMLFile(objsettings);
                }
                catch (Exception ex)
                {
                    // Here the flag signals that the save failed. CreateSchedule then skips
                    // writing the task files.
                    isScheduleCreated = true;
                    ActiveErrorLogWriter.WriteToLog("ScheduleCreation", "CreateSchedule", ex.Message);
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog("ScheduleCreation", "CreateSchedule", ex.Message);
            }
        }

        /// <summary>
        /// Lists the site users and groups that are not hidden in the UI from the client context
        /// cCTX, all unselected, and opens the SelectUsers picker with two scope choices. A user or
        /// group that throws while being read is logged and left out. Cancel sets isCancelClicked
        /// to false and any other result sets it to true. Any other exception is swallowed.
        /// </summary>
        private void btnSelectUsers_Click()
        {
            try
            {
                List<string> arrScopeOption = new List<string>();
                List<MainWindow.UserCollectionClass> arrUserCollection = new List<MainWindow.UserCollectionClass>();
                List<MainWindow.GroupCollectionClass> arrGroupCollection = new List<MainWindow.GroupCollectionClass>();
                foreach (Microsoft.SharePoint.Client.User clientuser in cCTX.Web.SiteUsers)
                {
                    try
                    {
                        if (!clientuser.IsHiddenInUI)
                        {
                            MainWindow.UserCollectionClass userdetails = new MainWindow.UserCollectionClass();
                            userdetails.IsSelected = false;
                            userdetails.UserTitle = clientuser.Title;
                            arrUserCollection.Add(userdetails);
                        }
                    }
                    catch (Exception pEx)
                    {
                        ActiveErrorLogWriter.WriteToLog("mainwindow", "getclientcontext_loadusers" , pEx.Message);
                    }
                }
             
                foreach (Microsoft.SharePoint.Client.Group clientGroup in cCTX.Web.SiteGroups)
                {
                    try
                    {
                        if (!clientGroup.IsHiddenInUI)
                        {
                            MainWindow.GroupCollectionClass groupdetails = new MainWindow.GroupCollectionClass();
                            groupdetails.IsSelected = false;
                            groupdetails.GroupTitle = clientGroup.Title;
                            arrGroupCollection.Add(groupdetails);
                        }
                        
                    }
                    catch (Exception pEx)
                    {
                        ActiveErrorLogWriter.WriteToLog("mainwindow", "getclientcontext_loadgroups", pEx.Message);
                    }
                }
             
                   arrScopeOption = new List<string>();
                arrScopeOption.AddRange(new string[] { "Specified site only", "Specified site and its sub-sites"});
                   SelectUsers newuser = new SelectUsers(arrUserCollection, arrGroupCollection, arrScopeOption, cCTX, isEditMode);
                if (newuser.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
                {
                    isCancelClicked = false;
                }
                else 
                { isCancelClicked = true; }
            }
            catch
            {

            }
        }


        /// <summary>
        /// Checks only for a folder at the given path. It does not query Windows Task Scheduler.
        /// </summary>
        public bool taskExists(string filePath)
        {
            if (Directory.Exists(filePath))
                return true;
            else
                return false;
        }
        /// <summary>
        /// Works out the task settings root with the same rules as CreateSchedule: the public
        /// Documents default, or the last AppdataFolder Location in settings.xml. It then has
        /// objsettings write ScheduleDetails.xml into the task's folder under that root. Errors are
        /// logged and not passed to the caller, so a failure here does not set isScheduleCreated.
        /// </summary>
        private void SaveScheduleSettingstoXMLFile(PelveraTaskScheduler.ScheduleTaskSettings objsettings)
        {
            try
            {
                string strTaskSettingsPath = string.Empty;

                string strTaskSettingsAppDataFile = string.Format(@"{0}\{1}\{2}\{3}\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),"Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!Directory.Exists(strTaskSettingsAppDataFile))
                {
                    Directory.CreateDirectory(strTaskSettingsAppDataFile);
                }

                string strTaskSettingsFile = strTaskSettingsAppDataFile + @"\settings.xml";

                if (!System.IO.File.Exists(strTaskSettingsFile))
                {
                    strTaskSettingsPath = string.Format(@"{0}\{1}\{2}\{3}",
                     Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments)
                     , "Pelvera Office 365 Management Suite"
                     , "Task Settings", "SPOnlineReporter");
                   
                }
                else
                {
                    XDocument xdoc_taskSettings = XDocument.Load(strTaskSettingsFile);

                    foreach (var element in xdoc_taskSettings.Descendants("AppdataFolder"))
                    {
                        try
                        {
                            strTaskSettingsPath = string.Format(@"{0}\{1}\{2}",
                     element.Element("Location").Value,
                     "Task Settings", "SPOnlineReporter");
                        }
                        catch (Exception ex)
                        {
                            // A missing Location is logged and the loop moves to the next element.
                            // With no usable element the path stays empty, and the target becomes
                            // "\<name>\ScheduleDetails.xml".
                            ActiveErrorLogWriter.WriteToLog("frmSPDetails", "AppDataFolderRead", ex.Message);
                        }
                    }

                }

                // The folder part uses the trimmed task name, matching the folder CreateSchedule
                // creates.
                objsettings.SaveTaskSettingsToXMLFile(strTaskSettingsPath + "\\" + txtTaskName.Text.Trim() + "\\" + "ScheduleDetails.xml");
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog("frmSPDetails", "ScheduleSettingsXml", ex.Message);
            }
        }

        /// <summary>
        /// Turns the publish user name, credential type and user label back on, then turns them off
        /// again only when authentication index 1 is selected.
        /// </summary>
        private void drpPublishAuthType_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            try
            {
                drpPublishUsername.Enabled = true;
                drpPublishCredentialType.Enabled = true;
                publishUsername.Enabled = true;
                if (drpPublishAuthType.SelectedIndex == 1)
                {
                    drpPublishUsername.Enabled = false;
                    drpPublishCredentialType.Enabled = false;
                    publishUsername.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog("taskscheduler", "drpPublishAuthType_SelectedIndexChanged", ex.Message);
            }
        }


        /// <summary>
        /// Loads the stored network credential for the chosen name through ProfileManager and
        /// copies its user name and password into the publish fields. Failures, including a missing
        /// credential, are only logged.
        /// </summary>
        private void drpPublishUsername_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                ProfileManager profileOperations = new ProfileManager();
                if (drpPublishUsername.Text != "" || drpPublishUsername.Text != null)
                {
                    System.Net.NetworkCredential credential = (System.Net.NetworkCredential)profileOperations.GetNetworkCredential(drpPublishUsername.Text);
                    drpPublishUsername.Text = credential.UserName;
                    txtPublishPassword.Text = credential.Password;
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog("taskscheduler", "drpPublishUsername_SelectedIndexChanged", ex.Message);
            }
        }






        /// <summary>
        /// Opens the tenant configuration dialog in mode 0. Tenant details are reloaded into the
        /// form only when the dialog returns OK, and the dialog is disposed afterwards in both
        /// cases.
        /// </summary>
        private void btnTenantConfig_Click(object sender, EventArgs e)
        {
            
            frmTenant tenantProperties = new frmTenant();
            tenantProperties.WMode = 0;
            tenantProperties.ShowDialog();
            Dictionary<string, string[]> dicTenantdetails = tenantProperties.dicTenantdetails;
            if (tenantProperties.DialogResult == System.Windows.Forms.DialogResult.OK)
            {
                GetTenantDetailsFromXml("");
            }
            tenantProperties.Dispose();
        }

        private void btnPublishBrowse_Click(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Turns OneDriveUserColl into a RecipientMappingList and serializes it to Recipients.xml
        /// in the task folder under strPath. Each key becomes smtpAddress, and value indexes 0 to 3
        /// become display name, distinguished name, alias and identity. An entry with a null key or
        /// display name is skipped, and one whose array is shorter than four is logged and skipped.
        /// With an empty collection the file is still written with no entries.
        /// </summary>
        private void TaskScheduleRecipientSave(string strPath)
        {
            string strAppName = "TaskScheduler";
            try
            {
                RecipientMappingList recipientList = new RecipientMappingList();
         
                if (OneDriveUserColl.Count > 0)
                {
                    foreach (KeyValuePair<string, string[]> item in OneDriveUserColl)
                    {
                        try
                        {
                            RecipientDetails recipientdetail = new RecipientDetails();
                            string strLogName = item.Key;
                            string strDisplayName = item.Value[0];
                            string strDistinguishedname = item.Value[1];
                            string strAlias = item.Value[2];
                            string strIdentity = item.Value[3];
                            if ((strLogName != null) && (strDisplayName != null))
                            {
                                recipientdetail.smtpAddress = strLogName;
                                recipientdetail.displayName = strDisplayName;
                                recipientdetail.distinguishedname = strDistinguishedname;
                                recipientdetail.alias = strAlias;
                                recipientdetail.identity = strIdentity;
                                recipientList.mappingDetails.Add(recipientdetail);
                            }
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog(strAppName, "temptaskcreation_lstRecipientUsers_foreach", ex.Message);
                        }
                    }
                }

                if (recipientList != null)
                {
                    if (!System.IO.Directory.Exists(string.Format(@"{0}\{1}", strPath, txtTaskName.Text)))
                    {
                        System.IO.Directory.CreateDirectory(string.Format(@"{0}\{1}", strPath, txtTaskName.Text));
                    }

                    XmlSerializer serializer = new XmlSerializer(typeof(RecipientMappingList));
                    // The file is overwritten if it already exists. The writer is closed right
                    // after serializing.
                    System.IO.StreamWriter writer = new System.IO.StreamWriter(strPath + "\\" + txtTaskName.Text + "\\" + "Recipients.xml");
                    serializer.Serialize(writer, recipientList);
                    writer.Close();
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(strAppName, "SaveRecipients", ex.Message);
            }
            // This log line sits after the catch, so it is written even when saving failed.
            ActiveErrorLogWriter.WriteToLog(strAppName, "SaveRecipients()", "Task " + txtTaskName.Text + " is scheduled");
        }
        /// <summary>
        /// Saves dicSiteSelection as SiteList.xml in the task folder, reusing the recipient mapping
        /// type. The site key goes into smtpAddress and its value into displayName, while the other
        /// three fields are empty strings. A pair with a null value is skipped. An empty dictionary
        /// still produces a file with no entries.
        /// </summary>
        private void SaveSiteListURL(string strPath)
        {
            try
            {
                RecipientMappingList recipientList = new RecipientMappingList();
                foreach (KeyValuePair<string, string> item in dicSiteSelection)
                {
                    try
                    {
                        RecipientDetails recipientdetail = new RecipientDetails();
                        string strLogName = item.Key;
                        string strDisplayName = item.Value;

                        if ((strLogName != null) && (strDisplayName != null))
                        {
                            recipientdetail.smtpAddress = strLogName;
                            recipientdetail.displayName = strDisplayName;
                            recipientdetail.distinguishedname = string.Empty;
                            recipientdetail.alias = string.Empty;
                            recipientdetail.identity = string.Empty;
                            recipientList.mappingDetails.Add(recipientdetail);
                        }
                    }
                    catch (Exception ex)
                    {
                        ActiveErrorLogWriter.WriteToLog("TaskScheduler", "SaveSiteListURL - I", ex.Message);
                    }
                }
                if (recipientList != null)
                {
                    if (!System.IO.Directory.Exists(string.Format(@"{0}\{1}", strPath, txtTaskName.Text)))
                    {
                        System.IO.Directory.CreateDirectory(string.Format(@"{0}\{1}", strPath, txtTaskName.Text));
                    }

                    XmlSerializer serializer = new XmlSerializer(typeof(RecipientMappingList));
                    System.IO.StreamWriter writer = new System.IO.StreamWriter(strPath + "\\" + txtTaskName.Text + "\\" + "SiteList.xml");
                    serializer.Serialize(writer, recipientList);
                    writer.Close();
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog("TaskScheduler", "SaveSiteListURL - II", ex.Message);
            }
            // Runs after the catch, so the message is logged whether or not the file was written.
            ActiveErrorLogWriter.WriteToLog("TaskScheduler", "SaveRecipients()", "Task " + txtTaskName.Text + " is scheduled");
        }


        /// <summary>
        /// Hides the user picker button, then shows it only when the specified-users option is
        /// checked and the selected report is not AuditsiteAdministration4.
        /// </summary>
        private void rdbAllUsersOtherReports_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                selectUsersOtherReports.Visible = false;
                if (rdbSpecifiedUsersOtherReports.Checked)
                {
                    if (trwReports.SelectedNode.Name == "AuditsiteAdministration4")
                    {
                        selectUsersOtherReports.Visible = false;
                    }
                    else
                    {   selectUsersOtherReports.Visible = true;
                    }
                
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(strAppName, "rdbAllUsersOtherReports_CheckedChanged", ex.Message);
            }
        }

        /// <summary>
        /// Opens the user picker with report setting 5 in external mode, signed in with the user
        /// name and password held in MailSuite.Support.Valuestore. This handler does not read back
        /// what was picked.
        /// </summary>
        private void btnSelectUsersOtherReports_Click(object sender, EventArgs e)
        {
            string funName = "btnSelectUsersOtherReports_Click";
            try
            {
                UserPickerMain objUserpicker = new UserPickerMain(false);
                objUserpicker.Reports = 5;
                objUserpicker.blnExternal = true;
                objUserpicker.UserName = MailSuite.Support.Valuestore.UserName;
                objUserpicker.Password = MailSuite.Support.Valuestore.Password;
                objUserpicker.ShowDialog();
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(strAppName, funName, ex.Message);
            }
        }

        /// <summary>
        /// Both date pickers are disabled first. Index 7 enables only the first picker, index 8
        /// enables both, and any other index leaves both disabled.
        /// </summary>
        private void cmbDateRangeSpecificReports_SelectedIndexChanged(object sender, EventArgs e)
        {
            string funName = "cmbDateRangeSpecificReports_SelectedIndexChanged";
            try
            {
                dtpDateRangeSpecificReports.Enabled = false;
                dtpDateRangeSpecificReportsSecond.Enabled = false;
                if (cmbDateRangeSpecificReports.SelectedIndex == 7)
                {
                    dtpDateRangeSpecificReports.Enabled = true;
                
                }
                else if (cmbDateRangeSpecificReports.SelectedIndex == 8)
                {
                    dtpDateRangeSpecificReports.Enabled = true;
                    dtpDateRangeSpecificReportsSecond.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(strAppName, funName, ex.Message);
            }
        }

        /// <summary>
        /// The picker for specific reports is visible only while the specified-users option is
        /// checked, and hidden otherwise.
        /// </summary>
        private void rdbAllUsersSpecificReports_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                selectSpecificReports.Visible = false;
                if (rdbSpecifiedUsersSpecificReports.Checked)
                {
                    selectSpecificReports.Visible = true;
                   }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(strAppName, "rdbAllUsersSpecificReports_CheckedChanged", ex.Message);
            }
        }
        
      
    }
}

/*
 * Turns the task wizard's controls into a saved scheduled task, and reloads recipients and report
 * rows for the wizard. Finish checks the task name, then ScheduleTaskCreation asks for run-as
 * credentials and finds the task-settings folder, either from settings.xml or from a default under
 * common documents. It fills a one-row TaskProperties table from the report, export and email
 * controls and calls CreateSchedule. CreateSchedule maps the schedule dropdown to a run type
 * through GetScheduleTaskType, builds one action and one trigger, and registers the task.
 * ScheduleSettingsXml then writes ScheduleDetails.xml and SaveRecipients writes Recipients.xml,
 * and only then does the caller write name.xml and close the form. The refresh handler starts a
 * background reload of recipients, and three readers fetch the rows of a table's latest session
 * from SQL Server, SQLite or OLE DB connections.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;

using System.Xml;
using System.IO;
using System.Xml.Linq;
using Microsoft.VisualBasic;
using System.Runtime.CompilerServices;
using System.Globalization;
using System.Data.SqlClient;
using Pelvera.Office.Application.Logging;
using System.Linq;
using System.Management.Automation.Runspaces;
using MailSuite.Support;

namespace IxneVio
{
    public partial class ManagerScheduler : Form
    {
        /// <summary>
        /// Filters keystrokes so only digits and backspace (character code 8) get through. A digit
        /// is also refused once the text already holds four characters. For example, with "1234" in
        /// the box a '5' is swallowed, but backspace still passes because the length check only
        /// applies to digits.
        /// </summary>
        private void UdDay_KeyPress(object sender, KeyPressEventArgs e)
        {
            bool notDigitOrBackspace = !char.IsNumber(e.KeyChar) & !(Strings.Asc(e.KeyChar) == 8);
            if (notDigitOrBackspace)
            {
                e.Handled = true;
                return;
            }
            bool lengthReached = Strings.Len(this.UdDay.Text) == 4 & char.IsNumber(e.KeyChar);
            if (lengthReached)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// OverwritePrompt is off, so choosing an existing file raises no confirmation here. The
        /// dialog result is not checked, so the text box receives whatever FileName holds after the
        /// dialog closes.
        /// </summary>
        private void btnSaveAs_Click(object sender, EventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.OverwritePrompt = false;
            saveFileDialog.Filter = "Csv file (*.csv)|*.csv|Excel file (*.xlsx)|*.xlsx|Web page (*.html)|*.html";
            saveFileDialog.ShowDialog(this);
            txtExportPath.Text = saveFileDialog.FileName;
        }


        /// <summary>
        /// The trimmed task name becomes a folder name and the base of name.xml, so it must be
        /// non-empty and free of invalid file-name characters. An empty name stops here with its
        /// own message before any other check.
        /// </summary>
        private void btnFinish_Click(object sender, EventArgs e)
        {
            bool validTaskName = true;
            if (txtTaskName.Text.Trim() == "")
            {
                MessageBox.Show("Task Name cannot be empty", "Task", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            // A dot is refused as well as the system's invalid file-name characters. For example,
            // "Weekly.Report" is rejected and no credentials dialog is shown.
            if (txtTaskName.Text.Trim().IndexOfAny(Path.GetInvalidFileNameChars()) != -1 || txtTaskName.Text.Trim().Contains('.'))
            {
                validTaskName = false;
            }
            if (validTaskName)
            {
                ScheduleTaskCreation();
            }
            else
            {
                MessageBox.Show("Task name contains some special characters. Remove them and click Finish to save the Task", "Task", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
        }

        /// <summary>
        /// Runs only after Finish has validated the name. It collects credentials, resolves the
        /// data folder, rejects a duplicate name unless in edit mode, gathers every option into a
        /// row, and registers the schedule through CreateSchedule before writing name.xml. Any
        /// exception is logged and the form stays open with no message to the user.
        /// </summary>
        private void ScheduleTaskCreation()
        {
            try
            {

                // The credentials entered here go to CreateSchedule as the account the scheduled
                // task runs under.
                SPOnlineReporter.ScheduleTaskCredentials ScheduleTaskCredentials = new SPOnlineReporter.ScheduleTaskCredentials();
                // DialogResult is reset to None before the dialog is shown, so OK can only come
                // from the dialog itself.
                ScheduleTaskCredentials.DialogResult = System.Windows.Forms.DialogResult.None;
                ScheduleTaskCredentials.StartPosition = FormStartPosition.CenterScreen;
                ScheduleTaskCredentials.ShowDialog();
                if (ScheduleTaskCredentials.DialogResult == System.Windows.Forms.DialogResult.OK)
                {
                    string DataPath = string.Empty;
                    // The config folder under common application data is created if it is missing.
                    // Only settings.xml inside it is read.
                    string ConfigFolderPath = string.Format(@"{0}\{1}\{2}\{3}\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                    if (!System.IO.Directory.Exists(ConfigFolderPath))
                    {
                        System.IO.Directory.CreateDirectory(ConfigFolderPath);
                    }
                    string XmlFilePath = string.Format(@"{0}\settings.xml", ConfigFolderPath);
                    // Without settings.xml the default path under common documents is used.
                    // Otherwise each AppdataFolder element rebuilds DataPath from its Location
                    // child, so the last element wins. An element without Location throws inside
                    // the inner try; that is logged and DataPath keeps its previous value.
                    if (!System.IO.File.Exists(XmlFilePath))
                    {
                        DataPath = string.Format(@"{0}\{1}\{2}\{3}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "Office365Manager");
                    }
                    else
                    {
                        XDocument xdoc = XDocument.Load(XmlFilePath);
                        foreach (XElement xdef in xdoc.Descendants("AppdataFolder"))
                        {
                            try
                            {
                                DataPath = string.Format(@"{0}\{1}\{2}", xdef.Element("Location").Value, "Task Settings", "Office365Manager");
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog("ManagerScheduler", "AppDataFolderRead", ex.Message);
                            }

                        }
                    }
                    if (!System.IO.Directory.Exists(DataPath))
                    {
                        System.IO.Directory.CreateDirectory(DataPath);
                    }
                    // The name is checked again here. The next check treats an existing
                    // DataPath\name folder as an existing task. In edit mode that folder is
                    // allowed, so the saved task is replaced.
                    if (txtTaskName.Text.Trim() == string.Empty)
                    {
                        MessageBox.Show("Task name cannot be empty", "Create Task", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                    else if (taskExists(string.Format(@"{0}\{1}", DataPath, txtTaskName.Text.Trim())) && !isEditMode)
                    {
                        MessageBox.Show("Task with the same name already exists. Create a Task with an unique name", "Create Task", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                    else
                    {
                        // Columns added by name only are string columns, so booleans and numbers
                        // assigned below are stored as their text, for example "True" or "14".
                        // WriteXml later writes the single row under the table name
                        // TaskProperties.
                        DataTable dtTaskDetails = new DataTable("TaskProperties");
                        dtTaskDetails.Columns.Add("ReportName");
                        dtTaskDetails.Columns.Add("ReportHeader");
                        dtTaskDetails.Columns.Add("ReportCategory");
                        dtTaskDetails.Columns.Add("ReportCategoryHeader");
                        dtTaskDetails.Columns.Add("DestinationUrl");
                        dtTaskDetails.Columns.Add("DestSpAuthenticationType");
                        dtTaskDetails.Columns.Add("DestWndUserName");
                        dtTaskDetails.Columns.Add("InactiveDays");
                        dtTaskDetails.Columns.Add("ODFilesChecked");
                        dtTaskDetails.Columns.Add("ExportChecked");
                        dtTaskDetails.Columns.Add("ExportPath");
                        dtTaskDetails.Columns.Add("OverwriteConditions");
                        dtTaskDetails.Columns.Add("UserName");
                        dtTaskDetails.Columns.Add("EmailChecked");
                        dtTaskDetails.Columns.Add("EmailtoOwnerChecked");
                        dtTaskDetails.Columns.Add("EmailOwnerAttachmentFormat");
                        dtTaskDetails.Columns.Add("EmailOwnerCompressChecked");
                        dtTaskDetails.Columns.Add("EmailtoManualChecked");
                        dtTaskDetails.Columns.Add("SmtpServer");
                        dtTaskDetails.Columns.Add("EmailFrom");
                        dtTaskDetails.Columns.Add("EmailTo");
                        dtTaskDetails.Columns.Add("EmailSubject");
                        dtTaskDetails.Columns.Add("EmailAttachmentFormat");
                        dtTaskDetails.Columns.Add("EmailCompressChecked");
                        dtTaskDetails.Columns.Add("EmailBodyText");
                        dtTaskDetails.Columns.Add("strCustomFields1");
                        dtTaskDetails.Columns.Add("strCustomFields2");
                        dtTaskDetails.Columns.Add("Description");
                        dtTaskDetails.Columns.Add("TenantName");
                        DataRow drTaskDetails = dtTaskDetails.NewRow();

                        // The report is the selected tree node and its category is that node's
                        // parent. If there is no selection, or a root node is selected, an
                        // exception reaches the outer catch and no task is created.
                        drTaskDetails["ReportName"] = treeScheduleReports.SelectedNode.Name;
                        drTaskDetails["ReportCategory"] = treeScheduleReports.SelectedNode.Parent.Name;
                        drTaskDetails["ReportHeader"] = treeScheduleReports.SelectedNode.Text;
                        drTaskDetails["ReportCategoryHeader"] = treeScheduleReports.SelectedNode.Parent.Text;
                        drTaskDetails["DestinationUrl"] = txtUrl.Text.Trim();
                        try
                        {
                            // The selected index of the authentication dropdown is stored, which
                            // is -1 when nothing is selected. A failure here is ignored and the
                            // column stays empty.
                            drTaskDetails["DestSpAuthenticationType"] = drpAuthTypes.SelectedIndex;
                        }
                        catch
                        {
                        }

                        drTaskDetails["DestWndUserName"] = drpUserName.Text;
                        // If no profile exists under the session user's name, one is added with
                        // the session password before the task is saved.
                        drTaskDetails["UserName"] = Valuestore.UserName;
                        SPOnlineReporter.ProfileManager profileManager = new SPOnlineReporter.ProfileManager();
                        if (!profileManager.IsProfileExists(Valuestore.UserName))
                        {
                            profileManager.AddProfile(Valuestore.UserName, Valuestore.Password);
                        }
                        // The inactivity window comes from the radio buttons. When none of the 7,
                        // 14, 30 or 60 day options is checked, 90 is stored.
                        if (rdb7days.Checked)
                        {
                            drTaskDetails["InactiveDays"] = 7;
                        }
                        else if (rdb14days.Checked)
                        {
                            drTaskDetails["InactiveDays"] = 14;
                        }
                        else if (rdb30days.Checked)
                        {
                            drTaskDetails["InactiveDays"] = 30;
                        }
                        else if (rdb60days.Checked)
                        {
                            drTaskDetails["InactiveDays"] = 60;
                        }
                        else
                        {

                            drTaskDetails["InactiveDays"] = 90;
                        }
                        drTaskDetails["ODFilesChecked"] = ChkIncludeODFiles.Checked;
                        drTaskDetails["ExportChecked"] = chkExport.Checked;
                        // The export path is kept only while export is enabled; otherwise an empty
                        // string is stored.
                        if (chkExport.Checked)
                        {
                            drTaskDetails["ExportPath"] = txtExportPath.Text;
                        }
                        else
                        {
                            drTaskDetails["ExportPath"] = string.Empty;
                        }
                        // Stores "overwrite" only when that radio button is checked; any other
                        // state stores "rename".
                        if (this.rdbExportOverwrite.Checked)
                        {

                            drTaskDetails["OverwriteConditions"] = "overwrite";

                        }
                        else
                        {
                            drTaskDetails["OverwriteConditions"] = "rename";
                        }

                        drTaskDetails["EmailChecked"] = chkEmail.Checked;
                        // With email off, the text fields are blanked. The two recipient-mode
                        // radio states and both compress check boxes are still recorded in either
                        // case.
                        if (chkEmail.Checked == true)
                        {
                            drTaskDetails["EmailtoOwnerChecked"] = rbtnSendEmailtoOwner.Checked;
                            drTaskDetails["EmailOwnerAttachmentFormat"] = cmbownerAttachment.Text.Trim();
                            drTaskDetails["EmailOwnerCompressChecked"] = chkownerCompress.Checked;
                            drTaskDetails["EmailtoManualChecked"] = rbtnManualEmail.Checked;
                            drTaskDetails["SmtpServer"] = txtSmtp.Text;
                            drTaskDetails["EmailFrom"] = txtFrom.Text;
                            drTaskDetails["EmailTo"] = txtTo.Text;
                            drTaskDetails["EmailSubject"] = txtSubject.Text;
                            drTaskDetails["EmailAttachmentFormat"] = cmbAttachmentFormat.Text.Trim();
                            drTaskDetails["EmailCompressChecked"] = chkCompress.Checked;
                            drTaskDetails["EmailBodyText"] = txtBodyCOntent.Text;
                        }
                        else
                        {
                            drTaskDetails["EmailtoOwnerChecked"] = rbtnSendEmailtoOwner.Checked;
                            drTaskDetails["EmailOwnerAttachmentFormat"] = "";
                            drTaskDetails["EmailOwnerCompressChecked"] = chkownerCompress.Checked;
                            drTaskDetails["EmailtoManualChecked"] = rbtnManualEmail.Checked;
                            drTaskDetails["SmtpServer"] = "";
                            drTaskDetails["EmailFrom"] = "";
                            drTaskDetails["EmailTo"] = "";
                            drTaskDetails["EmailSubject"] = "";
                            drTaskDetails["EmailAttachmentFormat"] = "";
                            drTaskDetails["EmailCompressChecked"] = chkCompress.Checked;
                            drTaskDetails["EmailBodyText"] = "";
                        }
                        try
                        {
                            // SelectedCustomFieldTable1 is stored when it has text; a null or
                            // empty value becomes an empty string.
                            if (!string.IsNullOrEmpty(SelectedCustomFieldTable1))
                            {
                                drTaskDetails["strCustomFields1"] = SelectedCustomFieldTable1;
                            }
                            else
                            {
                                drTaskDetails["strCustomFields1"] = "";
                            }
                        }
                        catch { }

                        drTaskDetails["TenantName"] = Valuestore.TenantName;
                        drTaskDetails["Description"] = txtDescription.Text;
                        // The schedule is registered before the row is added and name.xml is
                        // written. If CreateSchedule returns false, nothing more is written here,
                        // although CreateSchedule may already have registered the task or written
                        // its own files.
                        if (!CreateSchedule(txtTaskName.Text.Trim(), ScheduleTaskCredentials.taskUser, ScheduleTaskCredentials.taskPass))
                            return;
                        dtTaskDetails.Rows.Add(drTaskDetails);
                        // The folder may already exist, because ScheduleSettingsXml creates it
                        // while CreateSchedule runs.
                        if (!System.IO.Directory.Exists(string.Format(@"{0}\{1}", DataPath, txtTaskName.Text.Trim())))
                        {
                            System.IO.Directory.CreateDirectory(string.Format(@"{0}\{1}", DataPath, txtTaskName.Text.Trim()));
                        }
                        // The result is DataPath\name\name.xml, beside ScheduleDetails.xml and
                        // Recipients.xml.
                        dtTaskDetails.WriteXml(DataPath + @"\" + txtTaskName.Text.Trim() + @"\" + txtTaskName.Text.Trim() + ".xml");
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "TaskScheduler()", "Task " + txtTaskName.Text + " is scheduled");
                        // The form closes only after every step above succeeds.
                        Close();
                    }
                }
           }
                        
            catch (Exception ex)
            {
                // Failures anywhere in the flow are only logged, so the user sees no error and the
                // wizard stays open.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "TaskScheduler()", ex.Message);
            }
        }
        /// <summary>
        /// Reports a task as existing when a directory exists at the given path; a plain file at
        /// that path counts as absent.
        /// </summary>
        public bool taskExists(string filePath)
        {
            if (System.IO.Directory.Exists(filePath))
                return true;
            return false;
        }

        /// <summary>
        /// Resolves the data folder the same way ScheduleTaskCreation does, then writes the trigger
        /// and action settings and the recipient list into the task's folder. Its errors are logged
        /// here and do not reach CreateSchedule, so a failed write still lets the schedule count as
        /// created.
        /// </summary>
        private void ScheduleSettingsXml(PelveraTaskScheduler.ScheduleTaskSettings scheduleSettings)
        {
            try
            {

                string DataPath = string.Empty;
                string ConfigFolderPath = string.Format(@"{0}\{1}\{2}\{3}\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!System.IO.Directory.Exists(ConfigFolderPath))
                {
                    System.IO.Directory.CreateDirectory(ConfigFolderPath);
                }
                string XmlFilePath = string.Format(@"{0}\settings.xml", ConfigFolderPath);
                if (!System.IO.File.Exists(XmlFilePath))
                {
                    DataPath = string.Format(@"{0}\{1}\{2}\{3}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "Office365Manager");
                }
                else
                {
                    XDocument xdoc = XDocument.Load(XmlFilePath);
                    foreach (XElement xdef in xdoc.Descendants("AppdataFolder"))
                    {
                        try
                        {
                            DataPath = string.Format(@"{0}\{1}\{2}", xdef.Element("Location").Value, "Task Settings", "Office365manager");
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "AppDataFolderRead", ex.Message);
                        }

                    }
                }
                if (!System.IO.Directory.Exists(string.Format(@"{0}\{1}", DataPath, txtTaskName.Text.Trim())))
                {
                    System.IO.Directory.CreateDirectory(string.Format(@"{0}\{1}", DataPath, txtTaskName.Text.Trim()));
                }
                // SaveTaskSettingsToXMLFile writes ScheduleDetails.xml. SaveRecipients then runs
                // on the same DataPath, so both files land in one folder.
                scheduleSettings.SaveTaskSettingsToXMLFile(DataPath + @"\" + txtTaskName.Text.Trim() + @"\ScheduleDetails.xml");
                SaveRecipients(DataPath);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ScheduleSettingsXml", ex.Message);
            }
        }

        /// <summary>
        /// Serializes the checked rows of the recipients list to Recipients.xml in the task folder.
        /// Columns are read by position: item text is the display name, then sub-items 1 to 4 hold
        /// the SMTP address, distinguished name, alias and identity.
        /// </summary>
        private void SaveRecipients(string dataPath)
        {
            try
            {
                MailExport.RecipientMappingList recipientCollection = new MailExport.RecipientMappingList();
                if (RecipientsListview.Items.Count > 0)
                {
                    // Only checked items are saved. A row with fewer than five columns throws on
                    // SubItems, is logged, and is skipped without stopping the loop.
                    foreach (ListViewItem item in RecipientsListview.CheckedItems)
                    {
                        try
                        {
                            MailExport.RecipientDetails recipientMapping = new MailExport.RecipientDetails();
                            string smtpAddress = item.SubItems[1].Text;
                            string displayName = item.Text;
                            string distinguishedname = item.SubItems[2].Text;
                            string aliasname = item.SubItems[3].Text;
                            string Identity = item.SubItems[4].Text;
                            if (smtpAddress != null & displayName != null)
                            {
                                recipientMapping.smtpAddress = smtpAddress;
                                recipientMapping.displayName = displayName;
                                recipientMapping.distinguishedname = distinguishedname;
                                recipientMapping.alias = aliasname;
                                recipientMapping.identity = Identity;
                                recipientCollection.mappingDetails.Add(recipientMapping);
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "temptaskcreation_lstRecipientUsers_foreach", ex.Message);
                        }
                    }
                }
                // The collection is created just above, so this branch runs and Recipients.xml is
                // written even when no item is checked, producing an empty mapping list.
                if (recipientCollection != null)
                {
                    if (!System.IO.Directory.Exists(string.Format(@"{0}\{1}", dataPath, txtTaskName.Text)))
                    {
                        System.IO.Directory.CreateDirectory(string.Format(@"{0}\{1}", dataPath, txtTaskName.Text));
                    }
                    // XmlSerializer writes the RecipientMappingList through the StreamWriter,
                    // which is closed after Serialize returns to flush the file.
                    System.Xml.Serialization.XmlSerializer mapping = new System.Xml.Serialization.XmlSerializer(typeof(MailExport.RecipientMappingList));
                    StreamWriter Streamwriter = new StreamWriter(dataPath + @"\" + txtTaskName.Text + @"\Recipients.xml");
                    mapping.Serialize(Streamwriter, recipientCollection);
                    Streamwriter.Close();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SaveRecipients", ex.Message);
            }
            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SaveRecipients()", "Task " + txtTaskName.Text + " is scheduled");
        }

        /// <summary>
        /// Maps the schedule-type dropdown text to a run type by exact string match. "Monthly"
        /// becomes MonthDays when OptDay is checked and MonthWeekDays otherwise. Text that matches
        /// no case leaves the enum's default zero value.
        /// </summary>
        private PelveraTaskScheduler.ScheduleTaskRunType GetScheduleTaskType()
        {
            PelveraTaskScheduler.ScheduleTaskRunType scheduleTaskRunType = new PelveraTaskScheduler.ScheduleTaskRunType();

            try
            {
                switch (drpScheduleType.Text)
                {
                    case "Daily":
                        scheduleTaskRunType = PelveraTaskScheduler.ScheduleTaskRunType.Daily;
                        break;
                    case "Once":
                        scheduleTaskRunType = PelveraTaskScheduler.ScheduleTaskRunType.Once;
                        break;
                    case "Weekly":
                        scheduleTaskRunType = PelveraTaskScheduler.ScheduleTaskRunType.Weekly;
                        break;
                    case "Monthly":
                        scheduleTaskRunType = OptDay.Checked ? PelveraTaskScheduler.ScheduleTaskRunType.MonthDays : PelveraTaskScheduler.ScheduleTaskRunType.MonthWeekDays;
                        break;
                    case "At System startup":
                        scheduleTaskRunType = PelveraTaskScheduler.ScheduleTaskRunType.OnSystemStartUp;
                        break;
                    case "At Logon":
                        scheduleTaskRunType = PelveraTaskScheduler.ScheduleTaskRunType.OnLogon;
                        break;
                    case "When idle":
                        scheduleTaskRunType = PelveraTaskScheduler.ScheduleTaskRunType.OnIdle;
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetScheduleTaskType", ex.Message);
            }
            return scheduleTaskRunType;
        }

        /// <summary>
        /// Builds the task registration. The single action runs ManagerTaskRunner.exe from the
        /// application's startup folder, with the double-quoted task name as its only argument. The
        /// single trigger is filled according to the run type. Returns false on a validation
        /// message or on any exception, and true once the settings have been saved.
        /// </summary>
        private bool CreateSchedule(string taskName, string userName, string password)
        {
            PelveraTaskScheduler.ScheduleTaskSettings scheduleTaskSettings = new PelveraTaskScheduler.ScheduleTaskSettings();
            try
            {
                string WeekDays = null;
                scheduleTaskSettings.ScheduleTaskName = taskName;
                scheduleTaskSettings.UserName = userName;
                scheduleTaskSettings.Password = password;
                scheduleTaskSettings.EnableSchedule = true;
                PelveraTaskScheduler.ScheduleTaskAction sa = new PelveraTaskScheduler.ScheduleTaskAction();
                string args = Common.DoubleQuoted(taskName);
                sa.ScheduleTaskRunnerArguments = args;
                sa.ScheduleTaskRunnerAbsolutePath = System.Windows.Forms.Application.StartupPath + @"\ManagerTaskRunner.exe";
                scheduleTaskSettings.Actions = new List<PelveraTaskScheduler.ScheduleTaskAction>();
                scheduleTaskSettings.Actions.Add(sa);
                PelveraTaskScheduler.ScheduleTrigger st = new PelveraTaskScheduler.ScheduleTrigger();
                st.EnableSchedule = true;
                PelveraTaskScheduler.ScheduleTaskRunType sid = GetScheduleTaskType();
                switch (sid)
                {
                    case PelveraTaskScheduler.ScheduleTaskRunType.Daily:
                        st.ScheduleRunType = PelveraTaskScheduler.ScheduleTaskRunType.Daily;
                        // The day interval is parsed from the control's value text. A value with a
                        // fractional part would make int.Parse throw, which the outer catch turns
                        // into a false result.
                        st.DaysInterval = int.Parse(UdDay.Value.ToString());
                        st.StartDateTime = dtpStartTime.Value;
                        break;
                    case PelveraTaskScheduler.ScheduleTaskRunType.Weekly:
                        st.ScheduleRunType = PelveraTaskScheduler.ScheduleTaskRunType.Weekly;
                        st.StartDateTime = dtpStartTime.Value;
                        st.WeeksInterval = int.Parse(UDWeek.Value.ToString());
                        // Checked days are joined with " | " in Sunday-to-Saturday order. For
                        // example, Sunday and Wednesday give "Sunday | Wednesday", stored as
                        // "SUNDAY | WEDNESDAY".
                        WeekDays = string.Empty;
                        if (chkSunday.Checked)
                        {
                            WeekDays = "Sunday";
                        }
                        if (chkMonday.Checked)
                        {
                            WeekDays += (WeekDays != string.Empty ? " | " : "") + "Monday";
                        }
                        if (chkTuesday.Checked)
                        {
                            WeekDays += (WeekDays != string.Empty ? " | " : "") + "Tuesday";
                        }
                        if (chkWednessday.Checked)
                        {
                            WeekDays += (WeekDays != string.Empty ? " | " : "") + "Wednesday";
                        }
                        if (chkThursday.Checked)
                        {
                            WeekDays += (WeekDays != string.Empty ? " | " : "") + "Thursday";
                        }
                        if (chkFriday.Checked)
                        {
                            WeekDays += (WeekDays != string.Empty ? " | " : "") + "Friday";
                        }
                        if (chkSaturday.Checked)
                        {
                            WeekDays += (WeekDays != string.Empty ? " | " : "") + "Saturday";
                        }
                        // A weekly trigger needs at least one day; otherwise the user is warned
                        // and nothing is registered.
                        if (string.IsNullOrEmpty(WeekDays))
                        {
                            MessageBox.Show("Invalid Weekly task. Ensure one or more weeks are selected.", "Weekly Selection", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            return false;
                        }
                        else
                        {
                            st.SelectedWeekDays = WeekDays.ToUpper();
                        }
                        break;
                    case PelveraTaskScheduler.ScheduleTaskRunType.MonthDays:
                        st.ScheduleRunType = PelveraTaskScheduler.ScheduleTaskRunType.MonthDays;
                        // The day of the month is stored as text. The months come from
                        // _selectedMonths, which is filled outside this method, and an empty value
                        // blocks both monthly types.
                        st.DaysOfMonth = UDMonthDay.Value.ToString();
                        st.StartDateTime = dtpStartTime.Value;


                        if (string.IsNullOrEmpty(_selectedMonths))
                        {
                            MessageBox.Show("Invalid monthly task. Ensure one or more months are selected.", "Monthly Task", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            return false;
                        }
                        else
                        {
                            st.SelectedMonths = _selectedMonths;
                        }
                        break;
                    case PelveraTaskScheduler.ScheduleTaskRunType.MonthWeekDays:
                        st.ScheduleRunType = PelveraTaskScheduler.ScheduleTaskRunType.MonthWeekDays;
                        // If either combo box has no selection, SelectedItem is null, the
                        // exception reaches the outer catch, and the method returns false.
                        st.SelectedWeekParts = cboWeek.SelectedItem.ToString();
                        st.SelectedWeekDays = cboday.SelectedItem.ToString();
                        st.StartDateTime = dtpStartTime.Value;
                        if (string.IsNullOrEmpty(_selectedMonths))
                        {
                            MessageBox.Show("Invalid monthly task. Ensure one or more months are selected.", "Monthly Task", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            return false;
                        }
                        else
                        {
                            st.SelectedMonths = _selectedMonths;
                        }
                        break;
                    case PelveraTaskScheduler.ScheduleTaskRunType.Once:
                        st.ScheduleRunType = PelveraTaskScheduler.ScheduleTaskRunType.Once;
                        string sck = string.Empty;
                        // The date comes from DtpOnce and the time of day from dtpStartTime. They
                        // are joined as short strings and parsed back with the same current
                        // culture so the formats match.
                        sck = DtpOnce.Value.ToShortDateString() + " " + dtpStartTime.Value.ToShortTimeString();
                        st.StartDateTime = Convert.ToDateTime(sck, CultureInfo.CurrentCulture);
                        break;
                    case PelveraTaskScheduler.ScheduleTaskRunType.OnSystemStartUp:
                        st.ScheduleRunType = PelveraTaskScheduler.ScheduleTaskRunType.OnSystemStartUp;
                        break;
                    case PelveraTaskScheduler.ScheduleTaskRunType.OnLogon:
                        st.ScheduleRunType = PelveraTaskScheduler.ScheduleTaskRunType.OnLogon;
                        break;
                    case PelveraTaskScheduler.ScheduleTaskRunType.OnIdle:
                        st.ScheduleRunType = PelveraTaskScheduler.ScheduleTaskRunType.OnIdle;
                        st.StartDateTime = dtpStartTime.Value;
                        // The idle wait is parsed from the control's text as minutes and also
                        // stored as text; for example, 10 gives IdleInterval "10 Minutes". The
                        // task is also marked to run only while idle.
                        st.IdleInterval = int.Parse(UDMin.Text.ToString());
                        scheduleTaskSettings.IsRunOnIdleOnly = true;
                        scheduleTaskSettings.IdleInterval = UDMin.Text.ToString() + " Minutes";
                        break;
                }

                // In edit mode the existing registration with the same name is deleted first, so
                // the save below can recreate it with the new settings.
                if (isEditMode)
                {
                    scheduleTaskSettings.DeleteTask(scheduleTaskSettings.ScheduleTaskName);
                }
                try
                {
                    string errorMsg = string.Empty;
                    scheduleTaskSettings.Triggers = new List<PelveraTaskScheduler.ScheduleTrigger>();
                    scheduleTaskSettings.Triggers.Add(st);
                    // SaveSettings registers the task, and ScheduleSettingsXml then writes the
                    // settings and recipient files. Exceptions thrown by SaveSettings are caught
                    // below and give false.
                    scheduleTaskSettings.SaveSettings(ref errorMsg);
                    ScheduleSettingsXml(scheduleTaskSettings);

                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("ScheduleCreation", "CreateSchedule", ex.Message);
                    return false;
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CreateSchedule", ex.Message);
                return false;
            }
            return true;



        }



        /// <summary>
        /// Works only when neither background worker is busy, so a second click during a load is
        /// ignored. Reports selects which check routine runs for values 0 to 4; any other value
        /// runs none. The controls are then disabled, the existing rows and list items are cleared,
        /// and backgroundWorker2 performs the load.
        /// </summary>
        private void btnRefresh_Click_1(object sender, EventArgs e)
        {

            try
            {
                if (!backgroundWorker1.IsBusy && !backgroundWorker2.IsBusy)
                {
                    if (Reports == 0)
                    {
                        CheckMailbox();
                    }
                    else if (Reports == 1)
                    {
                        CheckMailUsers();
                    }
                    else if (Reports == 2)
                    {
                        CheckGroups();
                    }
                    else if (Reports == 3)
                    {
                        CheckMailContacts();
                    }
                    else if (Reports == 4)
                    {
                        CheckPublicFolders();
                    }
                    ShowProgressEx();
                    pgBar.Visible = true;
                    btnNext.Enabled = false;
                    btnFinish.Enabled = false;
                    btnBack.Enabled = false;
                    loadingLabel.Visible = true;
                    btnRefresh.Enabled = false;
                    chkSelectAll.Enabled = false;

                    recordsTable.Rows.Clear();
                    RecipientsListview.Items.Clear();
                    pgBar.Style = ProgressBarStyle.Marquee;
                    InvalidateControls(false);
                    backgroundWorker2.RunWorkerAsync();
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnRefresh_Click_1", ex.Message);
            }


        }
        private void btnRefresh_Click(object sender, EventArgs e)
        {
        }

        private void InvalidateControls(bool Enabled)
        {
        }
        /// <summary>
        /// Selects the rows whose [Session Index] equals the table's highest session index. A
        /// non-empty filterText is appended after AND exactly as given; for example, "[Type] =
        /// 'User'" adds " AND [Type] = 'User'" after the subquery. Pass an empty string for no
        /// filter. A CommandTimeout of 0 removes the time limit. On error the failure is logged and
        /// the empty or partly filled table is returned.
        /// </summary>
        private DataTable getRecordsFromSql(string tableName, SqlConnection sqlConnection, string filterText)
        {
            DataTable result = new DataTable();
            string filterQuery = string.Empty;
            try
            {
                if (filterText != "")
                {
                    filterQuery = string.Format(" AND {0}", filterText);
                }

                SqlDataAdapter sqlda = new SqlDataAdapter(new SqlCommand(string.Format("SELECT * FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0}) {1}", tableName, filterQuery), sqlConnection)
                {
                    CommandTimeout = 0
                });
                sqlda.Fill(result);
                // The connection is closed after Fill whether or not it was open before the call.
                sqlConnection.Close();
                sqlda.Dispose();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getRecordsFromSql", ex.Message);
            }
            return result;
        }
        /// <summary>
        /// This is the SQLite form of the latest-session query, with the same filter rule and the
        /// same close-after-fill behaviour. Errors are logged under the getRecordsFromSql name.
        /// </summary>
        private DataTable getRecordsFromSqlite(string tableName, System.Data.SQLite.SQLiteConnection sqlConnection, string filterText)
        {
            DataTable result = new DataTable();
            string filterQuery = string.Empty;
            try
            {
                if (filterText != "")
                {
                    filterQuery = string.Format(" AND {0}", filterText);
                }

                System.Data.SQLite.SQLiteDataAdapter sqlda = new System.Data.SQLite.SQLiteDataAdapter(new System.Data.SQLite.SQLiteCommand(string.Format("SELECT * FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0}) {1}", tableName, filterQuery), sqlConnection)
                {
                    CommandTimeout = 0
                });
                sqlda.Fill(result);
                sqlConnection.Close();
                sqlda.Dispose();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getRecordsFromSql", ex.Message);
            }
            return result;
        }
        /// <summary>
        /// This is the OLE DB form of the same latest-session query. It closes the connection after
        /// filling, and on failure logs and returns whatever the table holds.
        /// </summary>
        private DataTable getRecordsFromMdb(string tableName, System.Data.OleDb.OleDbConnection sqlConnection, string filterText)
        {
            DataTable result = new DataTable();
            string filterQuery = string.Empty;
            try
            {
                if (filterText != "")
                {
                    filterQuery = string.Format(" AND {0}", filterText);
                }

                System.Data.OleDb.OleDbDataAdapter sqlda = new System.Data.OleDb.OleDbDataAdapter(new System.Data.OleDb.OleDbCommand(string.Format("SELECT * FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0}) {1}", tableName, filterQuery), sqlConnection)
                {
                    CommandTimeout = 0
                });
                sqlda.Fill(result);
                sqlConnection.Close();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getRecordsFromMdb", ex.Message);
            }
            return result;
        }
    }
}

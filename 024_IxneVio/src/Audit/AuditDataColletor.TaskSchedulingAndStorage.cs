/*
 * Creates a scheduled audit-report task from the schedule form and stores its settings as XML
 * files in a per-task folder. It also writes batches of PowerShell results into SQL Server or
 * SQLite tables. ScheduleTaskCreation gets task credentials, resolves the task settings root,
 * validates the form and calls CreateSchedule. CreateSchedule builds one trigger from
 * GetScheduleTaskType, saves the task and, through ScheduleSettingsXml, writes the schedule,
 * recipient and event files before ScheduleTaskCreation writes the task-properties file. The
 * scheduleExists field carries CreateSchedule's outcome back to its caller, and isEditMode allows
 * an existing task of the same name to be deleted and replaced. ExecuteCmdlet repeats a pipeline
 * until it returns an empty batch, passing each batch through WriteToDatabase to WriteToSql or
 * WriteToSqlite, which insert only rows whose Identity the duplicate check does not find.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using SPOnlineReporter;
using ProfileManager = MailExport.ProfileManager;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using System.Xml.Serialization;
namespace IxneVio.Audit
{
    /// <summary>
    /// Interaction logic for AuditDataColletor.xaml
    /// </summary>
    public partial class AuditDataColletor : Window
    {
        #region Task Scheduler Implementation

        /// <summary>
        /// ScheduleTaskCreation - Schedule Task Creation
        /// </summary>
        /// <param name="startDate">starting date for report generation</param>
        /// <param name="endDate">end date for report generation</param>
        private void ScheduleTaskCreation(DateTime startDate, DateTime endDate)
        {
            // Every exception in this method, including one from a folder or XML read, ends in the
            // outer catch, which only logs; the window stays open and the user sees no message.
            try
            {
                // Reset before CreateSchedule runs because CreateSchedule only ever sets it to
                // true; a value left from an earlier attempt on this window would otherwise block
                // saving.
                scheduleExists = false;
                //To get Task credentials
                ScheduleTaskCredentials tCredentials = new ScheduleTaskCredentials();
                tCredentials.DialogResult = System.Windows.Forms.DialogResult.None;
                tCredentials.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
                // ShowDialog blocks until the credentials form closes; its taskUser and taskPass
                // are read later, when CreateSchedule is called.
                tCredentials.ShowDialog();
                // Any result other than OK ends the method without creating folders, a task or
                // files.
                if (tCredentials.DialogResult == System.Windows.Forms.DialogResult.OK)
                {
                    // Stays empty if settings.xml exists but no AppdataFolder element yields a
                    // Location value.
                    string appDataFolder = string.Empty;
                    //To get data folder name
                    string tempFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\" + "Pelvera" + "\\" + "Pelvera Office 365 Management Suite"
                    + "\\" + "6x" + "\\" + "Config";
                    // Only the config folder is created here; settings.xml itself is never written
                    // by this method, only read if present.
                    if (!Directory.Exists(tempFolder))
                    {
                        Directory.CreateDirectory(tempFolder);
                    }
                    string newFileName = (tempFolder + "\\" + "settings.xml");
                    // The same root resolution is repeated in ScheduleSettingsXml, so both must
                    // stay in step or the task's files would be split across two roots.
                    if (!File.Exists(newFileName))
                    {
                        // Without settings.xml the root is a fixed folder under CommonDocuments,
                        // which is shared by all users of the machine.
                        appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + "\\" + "Pelvera Office 365 Management Suite" + "\\" + "Task Settings" + "\\" + "AuditReports";
                    }
                    else
                    {
                        // Every AppdataFolder element anywhere in the document is visited and each
                        // one overwrites appDataFolder, so the last one with a Location child
                        // wins; for example, Locations C:\A then C:\B give C:\B\Task
                        // Settings\AuditReports.
                        IEnumerable<XElement> Employees = XDocument.Load(newFileName).Descendants("AppdataFolder");
                        foreach (XElement employee in Employees)
                        {

                            // An element without a Location child makes Element return null, so
                            // reading Value throws; that element is logged and skipped and the
                            // previous value is kept.
                            try
                            {
                                appDataFolder = employee.Element("Location").Value + "\\" + "Task Settings" + "\\" + "AuditReports";
                            }
                            catch (Exception ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("frmSPDetails", "AppDataFolderRead", ex.Message);
                            }

                        }
                    }
                    // CreateDirectory also creates any missing parent folders, so the whole root
                    // chain exists after this.
                    if (!Directory.Exists(appDataFolder))
                    {
                        Directory.CreateDirectory(appDataFolder);
                    }
                    // The checks run in order and only the first failing one shows a message; none
                    // of them closes the window, so the user can correct the form and retry.
                    if (scheduleSettUI.txtTaskName.Text.Trim() == string.Empty)
                    {
                        // A name made only of spaces counts as empty because the text is trimmed
                        // first.
                        System.Windows.MessageBox.Show("Task name cannot be empty", "Create Task", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }

                    else if (taskExists(appDataFolder + "\\" + scheduleSettUI.txtTaskName.Text.Trim()) && !isEditMode)
                    {
                        // A task counts as existing when its settings folder is already present
                        // under the root, not by asking the Windows task scheduler; in edit mode
                        // the same name is allowed because the task is being replaced.
                        System.Windows.MessageBox.Show("Task with the same name already exists. Create a Task with an unique name", "Create Task", MessageBoxButton.OK, MessageBoxImage.Exclamation);

                    }
                    else if (GetScheduleTaskType() == PelveraTaskScheduler.ScheduleTaskRunType.Weekly && !(scheduleSettUI.chkSunday.Checked || scheduleSettUI.chkMonday.Checked || scheduleSettUI.chkTuesday.Checked || scheduleSettUI.chkWednessday.Checked || scheduleSettUI.chkThursday.Checked || scheduleSettUI.chkFriday.Checked || scheduleSettUI.chkSaturday.Checked))
                    {
                        // This weekly check is repeated inside CreateSchedule, but here it stops
                        // the attempt before any task is touched.
                        System.Windows.MessageBox.Show("Invalid Weekly task. Ensure one or more weeks are selected.", "Weekly Selection", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                    else
                    {
                        // The table holds a single row describing the task; its column names
                        // become the element names that WriteXml writes, so renaming a column
                        // changes the file's format.
                        DataTable dt = new DataTable("TaskProperties");

                        // No DataType is set on these columns, so they are string columns and
                        // values such as the booleans below are stored as text, for example
                        // "True".
                        DataColumn reportName = new DataColumn();
                        reportName.ColumnName = "ReportName";
                        dt.Columns.Add(reportName);

                        DataColumn reportHeader = new DataColumn();
                        reportHeader.ColumnName = "ReportHeader";
                        dt.Columns.Add(reportHeader);

                        DataColumn reportCategory = new DataColumn();
                        reportCategory.ColumnName = "ReportCategory";
                        dt.Columns.Add(reportCategory);

                        DataColumn reportCategory1 = new DataColumn();
                        reportCategory1.ColumnName = "ReportCategoryHeader";
                        dt.Columns.Add(reportCategory1);

                        DataColumn scheduleReport = new DataColumn();
                        scheduleReport.ColumnName = "ScheduleReportType";
                        dt.Columns.Add(scheduleReport);

                        // The OtherReports and TopReports columns are never assigned below, so
                        // they stay DBNull in the row.
                        DataColumn OtherDateRange = new DataColumn();
                        OtherDateRange.ColumnName = "OtherReportsDateRangeOption";
                        dt.Columns.Add(OtherDateRange);

                        DataColumn OtherStartDate = new DataColumn();
                        OtherStartDate.ColumnName = "OtherReportsStartDate";
                        dt.Columns.Add(OtherStartDate);

                        DataColumn OtherEndDate = new DataColumn();
                        OtherEndDate.ColumnName = "OtherReportsEndDate";
                        dt.Columns.Add(OtherEndDate);

                        DataColumn OtherUserType = new DataColumn();
                        OtherUserType.ColumnName = "OtherReportsUserType";
                        dt.Columns.Add(OtherUserType);

                        DataColumn OtherHours = new DataColumn();
                        OtherHours.ColumnName = "OtherReportsRecentDays";
                        dt.Columns.Add(OtherHours);

                        DataColumn SpecificDateRange = new DataColumn();
                        SpecificDateRange.ColumnName = "SpecificReportsDateRangeOption";
                        dt.Columns.Add(SpecificDateRange);

                        DataColumn SpecificStartDate = new DataColumn();
                        SpecificStartDate.ColumnName = "SpecificReportsStartDate";
                        dt.Columns.Add(SpecificStartDate);

                        DataColumn SpecificEndDate = new DataColumn();
                        SpecificEndDate.ColumnName = "SpecificReportsEndDate";
                        dt.Columns.Add(SpecificEndDate);

                        DataColumn SpecificUserType = new DataColumn();
                        SpecificUserType.ColumnName = "SpecificReportsUserType";
                        dt.Columns.Add(SpecificUserType);

                        DataColumn TopDateRange = new DataColumn();
                        TopDateRange.ColumnName = "TopReportsDateRangeOption";
                        dt.Columns.Add(TopDateRange);

                        DataColumn TopStartDate = new DataColumn();
                        TopStartDate.ColumnName = "TopReportsStartDate";
                        dt.Columns.Add(TopStartDate);

                        DataColumn TopEndDate = new DataColumn();
                        TopEndDate.ColumnName = "TopReportsEndDate";
                        dt.Columns.Add(TopEndDate);

                        DataColumn TopUserCount = new DataColumn();
                        TopUserCount.ColumnName = "TopReportsTopUsers";
                        dt.Columns.Add(TopUserCount);

                        DataColumn ExportReport = new DataColumn();
                        ExportReport.ColumnName = "ExportChecked";
                        dt.Columns.Add(ExportReport);

                        DataColumn ExportPath = new DataColumn();
                        ExportPath.ColumnName = "ExportPath";
                        dt.Columns.Add(ExportPath);

                        DataColumn OverwiteConditions = new DataColumn();
                        OverwiteConditions.ColumnName = "OverwriteConditions";
                        dt.Columns.Add(OverwiteConditions);

                        DataColumn UserName = new DataColumn();
                        UserName.ColumnName = "UserName";
                        dt.Columns.Add(UserName);

                        DataColumn Email = new DataColumn();
                        Email.ColumnName = "EmailChecked";
                        dt.Columns.Add(Email);

                        DataColumn Smtp = new DataColumn();
                        Smtp.ColumnName = "SmtpServer";
                        dt.Columns.Add(Smtp);

                        DataColumn From = new DataColumn();
                        From.ColumnName = "EmailFrom";
                        dt.Columns.Add(From);

                        DataColumn To = new DataColumn();
                        To.ColumnName = "EmailTo";
                        dt.Columns.Add(To);

                        DataColumn Subject = new DataColumn();
                        Subject.ColumnName = "EmailSubject";
                        dt.Columns.Add(Subject);

                        DataColumn AttachFormat = new DataColumn();
                        AttachFormat.ColumnName = "EmailAttachmentFormat";
                        dt.Columns.Add(AttachFormat);

                        DataColumn Compress = new DataColumn();
                        Compress.ColumnName = "EmailCompressChecked";
                        dt.Columns.Add(Compress);

                        DataColumn Body = new DataColumn();
                        Body.ColumnName = "EmailBodyText";
                        dt.Columns.Add(Body);

                        DataColumn Description = new DataColumn();
                        Description.ColumnName = "Description";
                        dt.Columns.Add(Description);

                        DataColumn TenantName = new DataColumn();
                        TenantName.ColumnName = "TenantName";
                        dt.Columns.Add(TenantName);

                        // Only this one row is filled, and it is added to the table later, only
                        // when the task was saved or the form is in edit mode.
                        DataRow dr = dt.NewRow();

                        dr["ReportName"] = "";
                        dr["ReportCategory"] = "";
                        // The header and category header texts are fixed, while ReportName and
                        // ReportCategory are left as empty strings.
                        dr["ReportHeader"] = "Custom Report (using Event Name)";
                        dr["ReportCategoryHeader"] = "Event query report";
                        dr["UserName"] = MailSuite.Support.Valuestore.UserName;
                        // Adds a stored profile with the current user name and password only when
                        // none exists for that name; an existing profile is left as it is.
                        ProfileManager prM = new ProfileManager();
                        if (!prM.IsProfileExists(MailSuite.Support.Valuestore.UserName))
                            prM.AddProfile(MailSuite.Support.Valuestore.UserName, MailSuite.Support.Valuestore.Password);
                        // Only the "specific" report fields are filled, matching this
                        // ScheduleReportType value.
                        dr["ScheduleReportType"] = "specific";
                        // The combo box's displayed text is stored, not its selected index.
                        dr["SpecificReportsDateRangeOption"] = cmbDateRange.Text;
                        // The invariant culture with a fixed pattern keeps the text the same on
                        // any machine; a start at 9:30 in the evening is written with 24-hour time
                        // as "21:30:00" after the month/day/year part.
                        dr["SpecificReportsStartDate"] = startDate.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                        dr["SpecificReportsEndDate"] = endDate.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                        // IsChecked is a nullable bool, so comparing with true treats an unset
                        // state the same as unchecked, which stores "specific".
                        if (rdbAllUsers.IsChecked == true)
                        {
                            dr["SpecificReportsUserType"] = "all";

                        }
                        else
                        {
                            dr["SpecificReportsUserType"] = "specific";
                        }
                        // Export is always on with the overwrite condition and e-mail is always
                        // off with empty fields, whatever else the schedule form holds; only
                        // ExportPath comes from the form.
                        dr["ExportChecked"] = true;
                        // The export path is stored as typed, without trimming or a check that the
                        // folder exists.
                        dr["ExportPath"] = scheduleSettUI.txtExportPath.Text;
                        dr["OverwriteConditions"] = "overwrite"; ;
                        dr["EmailChecked"] = false;
                        dr["SmtpServer"] = "";
                        dr["EmailFrom"] = "";
                        dr["EmailTo"] = "";
                        dr["EmailSubject"] = "";
                        dr["EmailAttachmentFormat"] = "";
                        dr["EmailCompressChecked"] = false;
                        dr["EmailBodyText"] = "";
                        dr["TenantName"] = MailSuite.Support.Valuestore.TenantName;
                        dr["Description"] = "";
                        // Creates or replaces the Windows task and writes ScheduleDetails.xml,
                        // Recipients.xml and Events.xml. It sets scheduleExists if the weekly or
                        // monthly trigger has no day or month, or if saving the task throws.
                        CreateSchedule(scheduleSettUI.txtTaskName.Text.Trim(), tCredentials.taskUser, tCredentials.taskPass);

                        // In edit mode the properties file is written even if CreateSchedule set
                        // scheduleExists; outside edit mode a set flag leads to the message below
                        // instead.
                        if (!scheduleExists || isEditMode)
                        {
                            // The row joins the table only on this path, so a rejected attempt
                            // writes nothing here.
                            dt.Rows.Add(dr);
                            // The task folder may already exist, since SaveRecipients and
                            // SaveEvents create it during CreateSchedule.
                            if (!Directory.Exists(appDataFolder + "\\" + scheduleSettUI.txtTaskName.Text.Trim()))
                            {
                                Directory.CreateDirectory(appDataFolder + "\\" + scheduleSettUI.txtTaskName.Text.Trim());
                            }
                            // The file is named after the task inside the task's own folder, so a
                            // task named Weekly gives <root>\Weekly\Weekly.xml beside
                            // ScheduleDetails.xml, Recipients.xml and Events.xml.
                            dt.WriteXml(appDataFolder + "\\" + scheduleSettUI.txtTaskName.Text.Trim() + "\\" + scheduleSettUI.txtTaskName.Text.Trim() + ".xml");
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "TaskScheduler()", "Task " + scheduleSettUI.txtTaskName.Text + " is scheduled");
                            // Closing the window is the only sign of success the user gets; no
                            // confirmation message is shown.
                            this.Close();
                        }
                        else
                        {

                            // This message appears for every case that set scheduleExists,
                            // including a missing month, where CreateSchedule has already shown
                            // its own message, and not only for a name clash.
                            System.Windows.MessageBox.Show("Scheduled task with the same already exists in Task Scheduler. Provide a different name to save this task.", "Task Scheduler", MessageBoxButton.OK, MessageBoxImage.Exclamation);

                        }
                    }
                }


            }
            catch (Exception ex)
            {
                // Only logs; the user gets no message for exceptions caught here.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "TaskScheduler()", (string)ex.Message);
            }
        }
        /// <summary>
        /// taskExists - To Check whether the Task exists or not
        /// </summary>
        /// <param name="filePath">The file path</param>
        /// <returns>The return value</returns>
        public Boolean taskExists(string filePath)
        {
            // Only a directory at the path counts, so a file of the same name returns false; the
            // caller passes <root>\<task name>, making this a check for the task's settings
            // folder.
            if ((Directory.Exists(filePath)))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// SaveRecipients - To Save Recipients to xml file
        /// </summary>
        /// <param name="dataPath">The data path</param>
        private void SaveRecipients(string dataPath)
        {
            try
            {
                // The list is serialized even when nothing is added to it, so Recipients.xml is
                // written with an empty list when there are no recipients.
                MailExport.RecipientMappingList mappingList = new MailExport.RecipientMappingList();
                if (MailSuite.Support.Valuestore.RecipientCollection.Count > 0)
                {
                    // Each entry maps the SMTP address key to an array read by position: 0 display
                    // name, 1 distinguished name, 2 alias, 3 identity. An array shorter than four
                    // throws, and the inner catch logs it and skips only that recipient.
                    foreach (KeyValuePair<string, string[]> recipient in MailSuite.Support.Valuestore.RecipientCollection)
                    {
                        try
                        {
                            MailExport.RecipientDetails recipientDetails = new MailExport.RecipientDetails();

                            var key = recipient.Key;
                            var value = recipient.Value[0];

                            // Entries with a null key or a null display name are skipped without
                            // logging; null values at positions 1 to 3 are copied as they are.
                            if (key != null && value != null)
                            {
                                recipientDetails.smtpAddress = key;
                                recipientDetails.displayName = value;
                                recipientDetails.distinguishedname = recipient.Value[1];
                                recipientDetails.alias = recipient.Value[2];
                                recipientDetails.identity = recipient.Value[3];

                                mappingList.mappingDetails.Add(recipientDetails);
                            }
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SaveRecipients", ex.Message);
                        }
                    }
                }
                if (mappingList != null)
                {
                    // The task folder is created here because this runs inside CreateSchedule,
                    // before ScheduleTaskCreation makes the folder itself.
                    if (!Directory.Exists(dataPath + "\\" + scheduleSettUI.txtTaskName.Text))
                    {
                        Directory.CreateDirectory(dataPath + "\\" + scheduleSettUI.txtTaskName.Text);
                    }
                    XmlSerializer serializer = new XmlSerializer(typeof(MailExport.RecipientMappingList));
                    // A StreamWriter opened on a path replaces any existing file, so saving the
                    // task again replaces its recipient list.
                    StreamWriter writer = new StreamWriter(dataPath + "\\" + scheduleSettUI.txtTaskName.Text + "\\Recipients.xml");
                    serializer.Serialize(writer, mappingList);
                    writer.Close();
                }
            }
            catch (Exception ex)
            {
                // The error is logged and not rethrown, so ScheduleSettingsXml still goes on to
                // SaveEvents.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SaveRecipients", ex.Message);

            }
            // This runs after the try/catch, so the line is logged whether or not the file was
            // written.
            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SaveRecipients()", "Task " + scheduleSettUI.txtTaskName.Text + " is scheduled");
        }
        /// <summary>
        /// SaveEvents - To Save Events
        /// </summary>
        /// <param name="dataPath">The data path</param>
        private void SaveEvents(string dataPath)
        {
            try
            {
                MailArchiver.AuditEventsList mappingList = new MailArchiver.AuditEventsList();
                // Only events held in selectedEvents are written; with none, an empty list is
                // still serialized.
                if (selectedEvents.Count > 0)
                {
                    foreach (SelectedCategories selectedItem in selectedEvents)
                    {
                        try
                        {
                            // Each selected item becomes one entry with its event, category and
                            // display name; a failure on one item is logged and that item is left
                            // out.
                            MailExport.AuditEvents eventDetails = new MailExport.AuditEvents();

                            eventDetails.Event = selectedItem.Event;
                            eventDetails.Category = selectedItem.Category;
                            eventDetails.EventDisplayName = selectedItem.EventDisplayName;
                            mappingList.eventDetails.Add(eventDetails);
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SaveEvents", ex.Message);
                        }
                    }
                }
                if (mappingList != null)
                {
                    // As in SaveRecipients, the folder may not exist yet at this point.
                    if (!Directory.Exists(dataPath + "\\" + scheduleSettUI.txtTaskName.Text))
                    {
                        Directory.CreateDirectory(dataPath + "\\" + scheduleSettUI.txtTaskName.Text);
                    }
                    XmlSerializer serializer = new XmlSerializer(typeof(MailArchiver.AuditEventsList));
                    // Replaces any existing Events.xml for the task.
                    StreamWriter writer = new StreamWriter(dataPath + "\\" + scheduleSettUI.txtTaskName.Text + "\\Events.xml");
                    serializer.Serialize(writer, mappingList);
                    writer.Close();
                }
            }
            catch (Exception ex)
            {
                // Unlike SaveRecipients, the error is rethrown; ScheduleSettingsXml catches and
                // logs it, so it does not reach CreateSchedule and does not set scheduleExists.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SaveEvents", ex.Message);
                throw;
            }
            // Reached only when the event list was written.
            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SaveEvents()", "Task " + scheduleSettUI.txtTaskName.Text + " is scheduled");
        }
        /// <summary>
        /// ScheduleSettingsXml - To Schedule Settings XML
        /// </summary>
        /// <param name="scheduleSettings">The task settings</param>
        private void ScheduleSettingsXml(PelveraTaskScheduler.ScheduleTaskSettings scheduleSettings)
        {
            try
            {
                // Resolved the same way as in ScheduleTaskCreation, so both place their files
                // under the same root.
                string appDataFolder = string.Empty;
                //To get data folder name
                string tempFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\" + "Pelvera" + "\\" + "Pelvera Office 365 Management Suite"
                    + "\\" + "6x" + "\\" + "Config";
                if (!Directory.Exists(tempFolder))
                {
                    Directory.CreateDirectory(tempFolder);
                }
                string newFileName = tempFolder + "\\" + "settings.xml";
                if (!File.Exists(newFileName))
                {
                    appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + "\\" + "Pelvera Office 365 Management Suite" + "\\" + "Task Settings" + "\\" + "AuditReports";
                }
                else
                {
                    IEnumerable<XElement> Employees = XDocument.Load(newFileName).Descendants("AppdataFolder");
                    foreach (XElement employee in Employees)
                    {

                        try
                        {
                            appDataFolder = employee.Element("Location").Value + "\\" + "Task Settings" + "\\" + "AuditReports";
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "AppDataFolderRead", ex.Message);
                        }

                    }
                }
                // The order matters: schedule details first, then recipients, then events. If
                // writing ScheduleDetails.xml throws, neither of the other files is written and
                // the catch below only logs.
                scheduleSettings.SaveTaskSettingsToXMLFile(appDataFolder + "\\" + scheduleSettUI.txtTaskName.Text.Trim() + "\\" + "ScheduleDetails.xml");
                SaveRecipients(appDataFolder);
                SaveEvents(appDataFolder);
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ScheduleSettingsXml", ex.Message);
            }
        }

        /// <summary>
        /// ScheduleTaskType - To Get Schedule Task Type
        /// </summary>
        private PelveraTaskScheduler.ScheduleTaskRunType GetScheduleTaskType()
        {
            // Daily is the fallback for any text not matched below, including empty text; matching
            // is exact and case-sensitive against the drop-down's displayed text.
            PelveraTaskScheduler.ScheduleTaskRunType scheduleTaskRunType = PelveraTaskScheduler.ScheduleTaskRunType.Daily;
            try
            {
                switch (scheduleSettUI.drpScheduleType.Text)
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
                        // The Monthly choice becomes the day-of-month form when OptDay is checked
                        // and the weekday-of-month form otherwise.
                        if (scheduleSettUI.OptDay.Checked)
                        {
                            scheduleTaskRunType = PelveraTaskScheduler.ScheduleTaskRunType.MonthlyOnAParticularDay;
                        }
                        else
                        {
                            scheduleTaskRunType = PelveraTaskScheduler.ScheduleTaskRunType.MonthlyOnAParticularWeekday;
                        }
                        break;
                    case "At System startup":
                        scheduleTaskRunType = PelveraTaskScheduler.ScheduleTaskRunType.AtSystemStartup;
                        break;
                    case "At Logon":
                        scheduleTaskRunType = PelveraTaskScheduler.ScheduleTaskRunType.AtLogon;
                        break;
                    case "When idle":
                        scheduleTaskRunType = PelveraTaskScheduler.ScheduleTaskRunType.OnIdle;
                        break;
                }
            }
            catch (Exception ex)
            {
                // Only logs and still returns the value set so far, Daily unless a case already
                // ran.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetScheduleTaskType", ex.Message);
            }
            return scheduleTaskRunType;
        }
        /// <summary>
        /// CreateSchedule - To create schedule
        /// </summary>
        /// <param name="taskName">The task name</param>
        /// <param name="userName">The user name</param>
        /// <param name="password">The password</param>
        private void CreateSchedule(string taskName, string userName, string password)
        {
            // Created outside the try so the same settings object is used for the trigger, the
            // deletion in edit mode, the save and the XML file.
            PelveraTaskScheduler.ScheduleTaskSettings scheduleSettings = new PelveraTaskScheduler.ScheduleTaskSettings();
            try
            {
                // Stays null except in the weekly case.
                string selectedDayofWeek = null;
                //Task name
                scheduleSettings.ScheduleTaskName = taskName;
                scheduleSettings.UserName = userName;
                // The credentials from the dialog are handed to the settings object together with
                // the task name before the task is saved.
                scheduleSettings.Password = password;
                scheduleSettings.EnableSchedule = true;
                //RuntimeActions
                PelveraTaskScheduler.ScheduleTaskAction actions = new PelveraTaskScheduler.ScheduleTaskAction();
                // The task name is quoted so that a name with spaces reaches AuditTaskRunner.exe
                // as a single argument; the runner is looked up in the running application's
                // startup folder.
                string argument = MailSuite.Support.Common.DoubleQuoted(taskName);
                actions.ScheduleTaskRunnerArguments = argument;
                actions.ScheduleTaskRunnerAbsolutePath = System.Windows.Forms.Application.StartupPath + "\\" + "AuditTaskRunner.exe";
                scheduleSettings.Actions = new List<PelveraTaskScheduler.ScheduleTaskAction>();
                scheduleSettings.Actions.Add(actions);

                //RuntimeTriggers
                PelveraTaskScheduler.ScheduleTrigger triggers = new PelveraTaskScheduler.ScheduleTrigger();
                triggers.EnableSchedule = true;

                // The run type is read from the form again here, with the same mapping the earlier
                // weekly check used.
                PelveraTaskScheduler.ScheduleTaskRunType scheduleType = GetScheduleTaskType();
                switch (scheduleType)
                {
                    case PelveraTaskScheduler.ScheduleTaskRunType.Daily:
                        triggers.ScheduleRunType = PelveraTaskScheduler.ScheduleTaskRunType.Daily;
                        // The up-down's decimal value is parsed through its text, so a value with
                        // a fraction part throws; the outer catch then logs it and no task is
                        // saved.
                        triggers.DaysInterval = int.Parse(scheduleSettUI.UdDay.Value.ToString());
                        // Daily, weekly, both monthly and idle triggers take their start from
                        // dtpStartTime; the Once case builds its own below.
                        triggers.StartDateTime = scheduleSettUI.dtpStartTime.Value;
                        break;
                    case PelveraTaskScheduler.ScheduleTaskRunType.Weekly:
                        triggers.ScheduleRunType = PelveraTaskScheduler.ScheduleTaskRunType.Weekly;
                        triggers.StartDateTime = scheduleSettUI.dtpStartTime.Value;
                        triggers.WeeksInterval = int.Parse(scheduleSettUI.UDWeek.Value.ToString());
                        selectedDayofWeek = string.Empty;
                        // Days are joined in Sunday-to-Saturday order with " | " between them, the
                        // separator being added only when a day came before; for example, Monday
                        // and Friday checked give "Monday | Friday", stored as "MONDAY | FRIDAY".
                        selectedDayofWeek = scheduleSettUI.chkSunday.Checked ? "Sunday" : "";
                        selectedDayofWeek += scheduleSettUI.chkMonday.Checked ? ((String.IsNullOrEmpty(selectedDayofWeek)) ? "" : " | ") + "Monday" : "";
                        selectedDayofWeek += scheduleSettUI.chkTuesday.Checked ? ((String.IsNullOrEmpty(selectedDayofWeek)) ? "" : " | ") + "Tuesday" : "";
                        selectedDayofWeek += scheduleSettUI.chkWednessday.Checked ? ((String.IsNullOrEmpty(selectedDayofWeek)) ? "" : " | ") + "Wednesday" : "";
                        selectedDayofWeek += scheduleSettUI.chkThursday.Checked ? ((String.IsNullOrEmpty(selectedDayofWeek)) ? "" : " | ") + "Thursday" : "";
                        selectedDayofWeek += scheduleSettUI.chkFriday.Checked ? ((String.IsNullOrEmpty(selectedDayofWeek)) ? "" : " | ") + "Friday" : "";
                        selectedDayofWeek += scheduleSettUI.chkSaturday.Checked ? ((String.IsNullOrEmpty(selectedDayofWeek)) ? "" : " | ") + "Saturday" : "";

                        // With no day checked, a message is shown and nothing is saved.
                        if (String.IsNullOrEmpty(selectedDayofWeek))
                        {
                            System.Windows.MessageBox.Show("Invalid Weekly task. Ensure one or more weeks are selected.", "Weekly Selection", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            // Setting scheduleExists makes ScheduleTaskCreation skip the
                            // properties file; returning here also happens before DeleteTask, so
                            // in edit mode the existing task is kept.
                            scheduleExists = true;
                            return;
                        }
                        else
                            triggers.SelectedWeekDays = selectedDayofWeek.ToUpper();
                        break;
                    case PelveraTaskScheduler.ScheduleTaskRunType.MonthlyOnAParticularDay:
                        triggers.ScheduleRunType = PelveraTaskScheduler.ScheduleTaskRunType.MonthlyOnAParticularDay;
                        // The day of month is stored as the up-down's text, so 15 becomes "15".
                        triggers.DaysOfMonth = scheduleSettUI.UDMonthDay.Value.ToString();
                        triggers.StartDateTime = scheduleSettUI.dtpStartTime.Value;
                        // The schedule form's month selection (its Months button) is filled
                        // outside this method. When it is empty, a message is shown and nothing is
                        // saved.
                        if (string.IsNullOrEmpty(scheduleSettUI._selectedMonths))
                        {
                            System.Windows.MessageBox.Show("Invalid monthly task. Ensure one or more months are selected.", "Monthly Task", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            // As in the weekly case, this return comes before DeleteTask, so in
                            // edit mode the old task is left in place.
                            scheduleExists = true;
                            return;
                        }
                        else
                            triggers.SelectedMonths = scheduleSettUI._selectedMonths;

                        break;
                    case PelveraTaskScheduler.ScheduleTaskRunType.MonthlyOnAParticularWeekday:
                        triggers.ScheduleRunType = PelveraTaskScheduler.ScheduleTaskRunType.MonthlyOnAParticularWeekday;
                        // The week part and weekday are taken as the combo boxes' displayed text,
                        // with no check here.
                        triggers.SelectedWeekParts = scheduleSettUI.cboWeek.Text;
                        triggers.SelectedWeekDays = scheduleSettUI.cboday.Text;
                        triggers.StartDateTime = scheduleSettUI.dtpStartTime.Value;
                        if (string.IsNullOrEmpty(scheduleSettUI._selectedMonths))
                        {
                            System.Windows.MessageBox.Show("Invalid monthly task. Ensure one or more months are selected.", "Monthly Task", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            scheduleExists = true;
                            return;
                        }
                        else
                            triggers.SelectedMonths = scheduleSettUI._selectedMonths;
                        break;


                    case PelveraTaskScheduler.ScheduleTaskRunType.Once:
                        triggers.ScheduleRunType = PelveraTaskScheduler.ScheduleTaskRunType.Once;
                        string onceDateTime = string.Empty;
                        // The date from DtpOnce and the time from dtpStartTime are joined as short
                        // strings and parsed back in the current culture; the short time format
                        // usually drops seconds, so the run starts on the whole minute.
                        onceDateTime = scheduleSettUI.DtpOnce.Value.ToShortDateString() + " " + scheduleSettUI.dtpStartTime.Value.ToShortTimeString();
                        triggers.StartDateTime = Convert.ToDateTime(onceDateTime, CultureInfo.CurrentCulture);
                        break;
                    case PelveraTaskScheduler.ScheduleTaskRunType.AtSystemStartup:
                        // Startup and logon triggers get only their run type; no start time is set
                        // for them.
                        triggers.ScheduleRunType = PelveraTaskScheduler.ScheduleTaskRunType.AtSystemStartup;
                        break;
                    case PelveraTaskScheduler.ScheduleTaskRunType.AtLogon:
                        triggers.ScheduleRunType = PelveraTaskScheduler.ScheduleTaskRunType.AtLogon;
                        break;
                    case PelveraTaskScheduler.ScheduleTaskRunType.OnIdle:
                        triggers.ScheduleRunType = PelveraTaskScheduler.ScheduleTaskRunType.OnIdle;
                        triggers.StartDateTime = scheduleSettUI.dtpStartTime.Value;
                        // The idle minutes are parsed from the up-down's text and the same text is
                        // kept on the settings with " Minutes" appended, so 10 gives IdleInterval
                        // 10 on the trigger and "10 Minutes" on the settings.
                        triggers.IdleInterval = int.Parse(scheduleSettUI.UDMin.Text.ToString());
                        scheduleSettings.IsRunOnIdleOnly = true;
                        scheduleSettings.IdleInterval = scheduleSettUI.UDMin.Text.ToString() + " Minutes";
                        break;
                }

                // Deletion comes after every validation return above, so a rejected edit deletes
                // nothing; once deleted, the old task is not restored if the save below throws.
                if (isEditMode)
                {
                    scheduleSettings.DeleteTask(scheduleSettings.ScheduleTaskName);
                }

                try
                {
                    //To schedule the task
                    string message = string.Empty;
                    // The trigger list is built only here, just before saving, so the task always
                    // gets exactly this one trigger.
                    scheduleSettings.Triggers = new List<PelveraTaskScheduler.ScheduleTrigger>();
                    scheduleSettings.Triggers.Add(triggers);
                    // If SaveSettings throws, ScheduleSettingsXml is skipped and no settings files
                    // are written for this attempt.
                    scheduleSettings.SaveSettings(ref message);
                    //To write schedule  settings as XML
                    ScheduleSettingsXml(scheduleSettings);
                }

                catch (Exception ex)
                {
                    // An exception from the save marks the attempt as failed for
                    // ScheduleTaskCreation, which then shows its name-clash message unless in edit
                    // mode.
                    scheduleExists = true;
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CreateSchedule", ex.Message);
                }

            }
            catch (Exception ex)
            {
                // Exceptions caught here, such as a parse failure while building the trigger,
                // leave scheduleExists unchanged.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CreateSchedule", ex.Message);
            }
        }

        #endregion

        private void btnSchedule_Click(object sender, RoutedEventArgs e)
        {

        }

        private void cmbDateRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Both pickers are disabled first so every selection starts from the same state
                // and only the cases below turn them back on.
                dtFromPicker.IsEnabled = false;
                dtToPicker.IsEnabled = false;
                switch (cmbDateRange.SelectedIndex)
                {
                    // Indexes 7 to 9 enable only the start picker, index 10 enables both, and any
                    // other index, including -1 when nothing is selected, leaves both disabled.
                    case 7:
                    case 8:
                    case 9:
                        dtFromPicker.IsEnabled = true;
                        break;
                    case 10:
                        dtFromPicker.IsEnabled = true;
                        dtToPicker.IsEnabled = true;
                        break;
                    default:
                        dtFromPicker.IsEnabled = false;
                        dtToPicker.IsEnabled = false;
                        break;
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "cmbDateRange_SelectionChanged", ex.Message);
            }
        }

        /// <summary>
        /// Each call runs the same pipeline again to fetch the next batch, and the batches
        /// accumulate in currentCount. Recursion continues until a call returns an empty batch,
        /// so a source that keeps returning records keeps recursing.
        /// </summary>
        private void ExecuteCmdlet(ref Collection<PSObject> objectColl, PowerShell pipe, string lstBoxName, short dbType, Object connection, string logFolder, Int32 sessionIndex)
        {
            try
            {

                // Because objectColl is passed by ref, the caller sees the last batch returned,
                // which is the empty one when the recursion ends normally.
                objectColl = pipe.Invoke();
                // currentCount is a field that keeps growing across the recursive calls; it is not
                // reset here.
                currentCount += objectColl.Count;

                // Each batch is written before the next one is fetched, so earlier batches are
                // already stored if a later Invoke throws.
                WriteToDatabase(objectColl, lstBoxName, dbType, connection, logFolder, sessionIndex);

                try
                {
                    // totalCount comes from the ResultCount property of the first object in the
                    // batch; on the final empty batch, indexing element 0 throws, the inner catch
                    // logs it and the method goes on to the stop check.
                    totalCount = int.Parse(objectColl[0].Properties["ResultCount"].Value.ToString());
                }
                catch (Exception ex)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ExecuteCmdlet", ex.Message);
                }

                // An empty batch ends the recursion; an exception from Invoke also ends it,
                // through the outer catch, since WriteToDatabase catches its own errors.
                if (objectColl.Count != 0)
                {
                    // Each non-empty batch adds one stack frame, so a long run of batches deepens
                    // the call stack accordingly.
                    ExecuteCmdlet(ref objectColl, pipe, lstBoxName, dbType, connection, logFolder, sessionIndex);
                }

            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ExecuteCmdlet", ex.Message);
            }
        }
        private void WriteToDatabase(Collection<PSObject> objectColl, string lstBoxName, short dbType, Object connection, string logFolder, Int32 sessionIndex)
        {
            try
            {
                // An empty batch is skipped, so the final empty call from ExecuteCmdlet writes
                // nothing.
                if (objectColl.Count != 0)
                {

                    // A dbType of 1 selects SQL Server and any other value is treated as SQLite;
                    // the connection object must match, or the cast throws and the batch is only
                    // logged.
                    if (dbType == 1)
                    {
                        var sqlConn = (SqlConnection)connection;

                        WriteToSql(objectColl, lstBoxName, sqlConn, sessionIndex);
                    }
                    else
                    {
                        var sqlConn = (SQLiteConnection)connection;

                        WriteToSqlite(objectColl, lstBoxName, sqlConn, sessionIndex);
                    }
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteToDatabase", ex.Message);
            }
        }
        private void WriteToSql(Collection<PSObject> objectColl, string lstBoxName, SqlConnection sqlConn, Int32 sessionIndex)
        {
            try
            {
                // ReturnDataTable turns the batch into rows; without an Identity column every row
                // fails the lookup below and is logged instead of inserted.
                DataTable dt = ReturnDataTable(objectColl, lstBoxName, sessionIndex);

                try
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        try
                        {
                            // The table name is derived from the list box name once for each row.
                            string tableName = GetTableName(lstBoxName);
                            // A row is inserted only when the check finds no existing entry with
                            // its Identity in that table.
                            if (!CheckWhetherItemExists(row["Identity"].ToString(), tableName, null, sqlConn, null))
                            {
                                StringBuilder strBldr = new StringBuilder();
                                // The statement takes the form INSERT INTO [table] ([A], [B] )
                                // VALUES (@p0, @p1 ); names are bracketed and every value goes in
                                // as a parameter.
                                strBldr.Append(string.Format("INSERT INTO [{0}] ", tableName));
                                strBldr.Append("(");
                                foreach (DataColumn dc in dt.Columns)
                                {
                                    try
                                    {
                                        strBldr.Append(string.Format("[{0}], ", dc.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "WritetoDatabase", ex.Message);
                                    }

                                }
                                // Remove(Length - 2, 1) deletes the last comma but keeps the
                                // trailing space, so "([A], [B], " becomes "([A], [B] " before ")"
                                // is added.
                                strBldr.Remove(strBldr.Length - 2, 1);
                                strBldr.Append(")");

                                strBldr.Append(" VALUES (");
                                List<SqlParameter> parameters = new List<SqlParameter>();
                                foreach (DataColumn dc in dt.Columns)
                                {
                                    // DBNull and an empty string both give "" from ToString, so
                                    // either is sent as NULL; any other value is passed as its
                                    // original object, not as text, so 0 stays 0.
                                    string tempVal = row[dc.ColumnName].ToString();
                                    if (tempVal == "")
                                    {
                                        tempVal = null;
                                    }
                                    Object dbValue = tempVal == null ? DBNull.Value : row[dc.ColumnName];
                                    // Parameter names follow column order, @p0 for the first
                                    // column and @p1 for the second, so they line up with the
                                    // column list built above.
                                    string paramName = "@p" + parameters.Count;
                                    parameters.Add(new SqlParameter(paramName, dbValue));

                                    strBldr.Append(string.Format("{0}, ", paramName));
                                }

                                strBldr.Remove(strBldr.Length - 2, 1);

                                string strQuery = strBldr.Append(")").ToString();

                                // A name that already carries brackets, such as "[Name]", becomes
                                // "[[Name]]" above; these replacements collapse doubled brackets
                                // anywhere in the statement.
                                if (strQuery.ToLower().Contains("[["))
                                {
                                    strQuery = strQuery.Replace("[[", "[");
                                }

                                if (strQuery.ToLower().Contains("]]"))
                                {
                                    strQuery = strQuery.Replace("]]", "]");
                                }

                                // With no transaction, each insert stands on its own, so rows
                                // written before a failing row stay in the table.
                                SqlCommand cmd = new SqlCommand(strQuery, sqlConn);
                                cmd.Parameters.AddRange(parameters.ToArray());

                                cmd.ExecuteNonQuery();

                            }


                        }
                        catch (Exception ex)
                        {
                            // A failure on one row is logged and the loop moves on to the next
                            // row.
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteToSql", ex.Message);
                        }

                    }
                }
                catch (Exception ex)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteToSql", ex.Message);
                }

            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteToSql", ex.Message);
            }
        }
        private void WriteToSqlite(Collection<PSObject> objectColl, string lstBoxName, SQLiteConnection sqlConn, Int32 sessionIndex)
        {
            try
            {
                DataTable dt = ReturnDataTable(objectColl, lstBoxName, sessionIndex);

                // Unlike WriteToSql, all inserts of a batch share one transaction and one reused
                // command, committed once after the loop.
                var sqLiteTrans = sqlConn.BeginTransaction();

                var sqLiteCommand = sqlConn.CreateCommand();

                try
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        try
                        {
                            string tableName = GetTableName(lstBoxName);
                            // The same Identity check as in WriteToSql, given the SQLite
                            // connection instead of the SQL Server one.
                            if (!CheckWhetherItemExists(row["Identity"].ToString(), tableName, null, null, sqlConn))
                            {
                                // The statement is built exactly as in WriteToSql, with the same
                                // comma trimming and bracket collapsing.
                                StringBuilder strBldr = new StringBuilder();
                                strBldr.Append(string.Format("INSERT INTO [{0}] ", tableName));
                                strBldr.Append("(");
                                foreach (DataColumn dc in dt.Columns)
                                {
                                    try
                                    {
                                        strBldr.Append(string.Format("[{0}], ", dc.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "WritetoDatabase", ex.Message);
                                    }

                                }
                                strBldr.Remove(strBldr.Length - 2, 1);
                                strBldr.Append(")");

                                strBldr.Append(" VALUES (");
                                List<SQLiteParameter> parameters = new List<SQLiteParameter>();
                                foreach (DataColumn dc in dt.Columns)
                                {
                                    string tempVal = row[dc.ColumnName].ToString();

                                    if (tempVal == "")
                                    {
                                        tempVal = null;
                                    }

                                    Object dbValue = tempVal == null ? DBNull.Value : row[dc.ColumnName];
                                    string paramName = "@p" + parameters.Count;
                                    parameters.Add(new SQLiteParameter(paramName, dbValue));

                                    strBldr.Append(string.Format("{0}, ", paramName));
                                }

                                strBldr.Remove(strBldr.Length - 2, 1);

                                string strQuery = strBldr.Append(")").ToString();

                                if (strQuery.ToLower().Contains("[["))
                                {
                                    strQuery = strQuery.Replace("[[", "[");
                                }

                                if (strQuery.ToLower().Contains("]]"))
                                {
                                    strQuery = strQuery.Replace("]]", "]");
                                }

                                sqLiteCommand.CommandText = strQuery;
                                // Parameters are cleared because the command is reused; without
                                // this, the previous row's parameters would stay attached.
                                sqLiteCommand.Parameters.Clear();
                                sqLiteCommand.Parameters.AddRange(parameters.ToArray());

                                sqLiteCommand.ExecuteNonQuery();

                            }


                        }
                        catch (Exception ex)
                        {
                            // A failing row is logged and skipped; the other rows of the batch are
                            // still committed below.
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteToSql", ex.Message);
                        }

                    }

                    // The commit runs once for the whole batch; if an exception reaches the catch
                    // below before this line, the transaction is not committed.
                    sqLiteTrans.Commit();
                    sqLiteCommand.Dispose();
                }
                catch (Exception ex)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteToSql", ex.Message);
                }

            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteToSql", ex.Message);
            }
        }
    }
}

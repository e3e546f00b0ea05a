/*
 * Validates the export-task form and saves the task in two stages: configuration files on disk,
 * then either a scheduler entry or an immediate run. btnFinish_Click checks the export path, task
 * name and run-as choice, and then hands off to CheckScheduleTask. That method always calls
 * ListViewandatt first, which writes the task folder with its properties XML, Recipients.xml and
 * any selected folder lists. On the scheduled path, a credentials dialog supplies a user and
 * password, and CreateSchedule builds the scheduler action and trigger and has ScheduleSettingsXml
 * write ScheduleDetails.xml; on the other path PSTTaskRunner.exe is started at once.
 * ListViewandatt and ScheduleSettingsXml resolve the same task root from settings.xml. The form
 * fields isTaskCreationError and isEditMode carry state between these steps, and the load handler
 * turns on edit mode.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Xml.Linq;
using System.Globalization;
using PelveraTaskScheduler;
using SPOnlineReporter;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;
using System.Security;
using Microsoft.Exchange.WebServices.Data;
using static MailExport.frmMailExport;
using System.Xml.Serialization;
using System.Data.SQLite;
using System.Windows.Forms.VisualStyles;

namespace MailExport
{
    public partial class frmExportPst : Form
    {
        
        /// <summary>
        /// The checks run in a fixed order and only the first one that fails shows a warning, so
        /// nothing is written to disk or the scheduler until every check passes.
        /// </summary>
        private void btnFinish_Click(object sender, EventArgs e)
        {


            if (txtLocation.Text.Trim() == "")
            {
                MessageBox.Show("Export path cannot be empty", "Export Location", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            else if (txtScheduleName.Text.Trim() == "")
            {
                MessageBox.Show("Task Name cannot be empty", "Task", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            else if (txtScheduleName.Text.Trim().IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) != -1 || txtScheduleName.Text.Trim().Contains('.'))
            {
                MessageBox.Show("Task name contains some special characters. Remove them and click Finish to save the task" , "Create Task", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            else if (cmbRunAs.Text == "")
            {
                // An empty run-as box gets one of two messages, depending on whether the combo has
                // any entries to pick from or has none at all.
                if (cmbRunAs.Items.Count > 0)
                {
                    MessageBox.Show("Select an Outlook profile in Run As to perform export operation.", "Create Task", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else
                {
                    MessageBox.Show("PST Export feature requires at least one Office 365 User/Profile to be configured in Microsoft Outlook. Create a profile, close Outlook and then proceed with the task creation", "Create Task", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            else
            {
                CheckScheduleTask();

            }
        }
                

        /// <summary>
        /// rbtnThis selects the scheduled path. Otherwise the configuration is written and the
        /// runner is launched right away, with no scheduler entry. On both paths ListViewandatt
        /// must succeed before anything further happens.
        /// </summary>
        private void CheckScheduleTask()
        {
            if (rbtnThis.Checked)
            {
                
                // CreateSchedule only ever sets this flag to true, so it is cleared before each
                // attempt. Without the reset, a failure from an earlier click would still be seen
                // after a later successful save.
                isTaskCreationError = false;
                ScheduleTaskCredentials stsRunnerCreds = new ScheduleTaskCredentials();
                stsRunnerCreds.StartPosition = FormStartPosition.CenterScreen;
                stsRunnerCreds.ShowDialog();
                if (stsRunnerCreds.DialogResult == DialogResult.OK)
                {
                    // The configuration files are written before the scheduler entry. If this
                    // returns false (empty name, an existing folder for a new task, or a write
                    // error), no scheduler task is created and the form stays open.
                    bool settings = ListViewandatt();

                    if (settings)
                    {
                        CreateSchedule(txtScheduleName.Text.Trim(), stsRunnerCreds.taskUser, stsRunnerCreds.taskPass);
                        // In edit mode the form closes whatever the flag says. In new-task mode it
                        // closes only when CreateSchedule reported no error.
                        if (isTaskCreationError == false || isEditMode == true)
                        {
                            this.Close();
                        }
                        else
                        {
                            // The form stays open after this warning, so the user can change the
                            // name and click Finish again.
                            MessageBox.Show("Scheduled task with the same already exists in Task Scheduler. Provide a different name to save this task.", "Task Scheduler", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                    }
                }
                else if (stsRunnerCreds.DialogResult == DialogResult.Cancel)
                {
                    // When the credentials dialog is cancelled, nothing has been written yet,
                    // because ListViewandatt only runs after an OK result.
                    stsRunnerCreds.Close();
                }
            }
            else
            {
                bool settings = ListViewandatt();
                if (settings)
                {
                    // The runner gets the trimmed task name as its argument, the same name
                    // ListViewandatt used for the configuration folder it just wrote.
                    Process proc = Process.Start(Application.StartupPath + "\\PSTTaskRunner.exe", txtScheduleName.Text.Trim());
                    this.Close();
                }
            }
        }
        
        /// <summary>
        /// This builds one action and one trigger from the frequency controls and saves them to the
        /// scheduler. In edit mode it first deletes the existing entry with the same name.
        /// isTaskCreationError becomes true when the trigger cannot be built or when the save or
        /// the settings XML write throws. A failure while building the trigger is logged by the
        /// outer catch, which also sets the flag.
        /// </summary>
        private void CreateSchedule(string TaskName, string UserName, string Password)
        {
            // The settings object is declared outside the try block. It carries the name, the
            // credentials and the lists of actions and triggers into SaveSettings.
            ScheduleTaskSettings stsScheduleSettings = new ScheduleTaskSettings();
            try
            {
                string args = null;
                ScheduleTaskAction stsAction = new ScheduleTaskAction();


                // The runner's argument is the task name passed through Common.DoubleQuoted, and
                // the executable path is taken from the application's startup folder.
                string stsRunnerArgs = Common.DoubleQuoted(TaskName);
                stsAction.ScheduleTaskRunnerArguments = stsRunnerArgs;
                stsAction.ScheduleTaskRunnerAbsolutePath = System.Windows.Forms.Application.StartupPath + "\\" + "PSTTaskRunner.exe";

                // The action list is built here and built again with the same action just before
                // saving. The trigger list is attached only after the switch below has filled in
                // the trigger.
                stsScheduleSettings.Actions = new List<ScheduleTaskAction>();
                stsScheduleSettings.Actions.Add(stsAction);

                ScheduleTrigger stsTrigger = new ScheduleTrigger();
                stsTrigger.EnableSchedule = true;
                stsScheduleSettings.ScheduleTaskName = TaskName;
                stsScheduleSettings.UserName = UserName;
                stsScheduleSettings.Password = Password;

                stsScheduleSettings.EnableSchedule = true;
                // getScheduleTaskType turns the frequency combo into a run type. Each case below
                // copies only the control values that this run type uses.
                switch (getScheduleTaskType())
                {
                    case ScheduleTaskRunType.Daily:
                        stsTrigger.ScheduleRunType = ScheduleTaskRunType.Daily;
                        // The up-down control's decimal Value is converted to int through its
                        // string form. A value of 2 gives DaysInterval 2.
                        stsTrigger.DaysInterval = int.Parse(numDays.Value.ToString());
                        stsTrigger.StartDateTime = dtpTime.Value;
                        break;
                    case ScheduleTaskRunType.Weekly:
                        stsTrigger.ScheduleRunType = ScheduleTaskRunType.Weekly;
                        stsTrigger.StartDateTime = dtpTime.Value;
                        // The week interval comes from numweekly in the same way as the day
                        // interval, for example 1 for every week.
                        stsTrigger.WeeksInterval = int.Parse(numweekly.Value.ToString());
                        args = string.Empty;

                        // Each checked box adds its day name, with " | " placed in front of it
                        // only when some text is already there. For example, Monday and Friday
                        // give "Monday | Friday", which is stored below as "MONDAY | FRIDAY".
                        args = chkBoxSunday.Checked ? "Sunday" : "";
                        args += chkBoxMon.Checked ? (args!=string.Empty? " | ":"") + "Monday" : "";
                        args += chkBoxTue.Checked ? (args != string.Empty ? " | " : "") + "Tuesday" : "";
                        args += chkBoxWed.Checked ? (args != string.Empty ? " | " : "") + "Wednesday" : "";
                        args += chkBoxThu.Checked ? (args != string.Empty ? " | " : "") + "Thursday" : "";
                        args += chkBoxFri.Checked ? (args != string.Empty ? " | " : "") + "Friday" : "";
                        args += chkBoxSat.Checked ? (args != string.Empty ? " | " : "") + "Saturday" : "";
                        
                        // When no day is checked, a warning is shown and nothing is saved.
                        if (string.IsNullOrEmpty(args))
                        {
                            MessageBox.Show("Invalid Weekly task. Ensure one or more weeks are selected.", "Weekly Selection", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            isTaskCreationError = true;
                            // This return inside the try block comes before DeleteTask, so in edit
                            // mode the existing scheduler entry is left as it was when no weekday
                            // is chosen.
                            return;
                        }
                        else
                        {
                            stsTrigger.SelectedWeekDays = args.ToUpper();
                        }
                        break;
                    case ScheduleTaskRunType.Monthly:
                        stsTrigger.ScheduleRunType = ScheduleTaskRunType.Monthly;

                        // The day of the month is stored as the up-down's text. A value of 15 is
                        // stored as "15".
                        stsTrigger.DaysOfMonth = numMonthly.Value.ToString();
                        stsTrigger.StartDateTime = dtpTime.Value;
                        // The months come from the field method, not from a control read here. As
                        // with weekly, an empty value shows a warning and nothing is saved.
                        if (string.IsNullOrEmpty(method))
                        {
                            MessageBox.Show("Invalid monthly task. Ensure one or more months are selected.", "Monthly Task", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            isTaskCreationError = true;
                            return;
                        }
                        else
                        {
                            stsTrigger.SelectedMonths = method;
                        }

                        break;
                    case ScheduleTaskRunType.RunOnce:
                        stsTrigger.ScheduleRunType = ScheduleTaskRunType.RunOnce;
                        string strSchTime = string.Empty;
                        // The date is taken from dtpStartDt and the time from dtpTime. Both are
                        // joined as short strings and parsed back with the same culture, so
                        // seconds are dropped: a chosen date with a time of 09:30:45 becomes that
                        // date at 09:30.
                        strSchTime = dtpStartDt.Value.ToShortDateString() + " " + dtpTime.Value.ToShortTimeString();
                        stsTrigger.StartDateTime = Convert.ToDateTime(strSchTime, CultureInfo.CurrentCulture);
                        break;
                    // Startup and logon triggers set only the run type. No start time or interval
                    // is copied for them.
                    case ScheduleTaskRunType.RunOnceAtSystemStartup:
                        stsTrigger.ScheduleRunType = ScheduleTaskRunType.RunOnceAtSystemStartup;
                        break;
                    case ScheduleTaskRunType.RunOnceAtLogon:
                        stsTrigger.ScheduleRunType = ScheduleTaskRunType.RunOnceAtLogon;
                        break;
                    case ScheduleTaskRunType.IdleTimeTrigger:
                        stsTrigger.ScheduleRunType = ScheduleTaskRunType.IdleTimeTrigger;
                        stsTrigger.StartDateTime = dtpTime.Value;

                        // txtStartAfter is free text. A non-numeric or empty value makes int.Parse
                        // throw, and the outer catch logs it and sets the error flag, so no task
                        // is saved.
                        stsTrigger.IdleInterval = int.Parse(txtStartAfter.Text.ToString());

                        // The idle wait is stored twice: as an int on the trigger and as text on
                        // the settings. For example, "10" gives an IdleInterval of 10 and the text
                        // "10 Minutes".
                        stsScheduleSettings.IsRunOnIdleOnly = true;
                        stsScheduleSettings.IdleInterval = txtStartAfter.Text.ToString() + " Minutes";
                        break;
                }

                // The old entry is deleted only after the trigger has been built without error. A
                // parse failure or a missing weekday therefore leaves the existing scheduled task
                // in place, and the save below then reuses the same name.
                if (isEditMode == true)
                {
                    stsScheduleSettings.DeleteTask(stsScheduleSettings.ScheduleTaskName);
                }
                try
                {
                    string ScheduleTaskAbsolutePath = string.Empty;

                    stsScheduleSettings.Triggers = new List<ScheduleTrigger>();
                    stsScheduleSettings.Triggers.Add(stsTrigger);
                    stsScheduleSettings.Actions = new List<ScheduleTaskAction>();
                    stsScheduleSettings.Actions.Add(stsAction);
                    // ScheduleSettingsXml runs only when SaveSettings returns without throwing, so
                    // ScheduleDetails.xml is not written for a task the scheduler refused.
                    stsScheduleSettings.SaveSettings(ref ScheduleTaskAbsolutePath);

                    // Writes ScheduleDetails.xml into the task folder that ListViewandatt created
                    // earlier, under the same task name.
                    ScheduleSettingsXml(stsScheduleSettings);
                   
                }
                catch (Exception ScheduleCreation)
                {
                    // A failure in saving is caught here rather than by the outer catch, so it is
                    // logged under the same source and method names. The flag still tells
                    // CheckScheduleTask to keep the form open.
                    isTaskCreationError = true;

                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("ScheduleCreation", "CreateSchedule", ScheduleCreation.Message);
                    
                }


            }
            catch (Exception ex)
            {
                isTaskCreationError = true;
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("ScheduleCreation", "CreateSchedule", ex.Message);
            }
        }
        

        /// <summary>
        /// Matches the combo text exactly, including case. Text that matches no case, such as an
        /// empty combo, leaves the default Daily in place. Monthly is split by rbtnDayMonth into
        /// Monthly (day of month) or MonthlyDOW.
        /// </summary>
        private ScheduleTaskRunType getScheduleTaskType()
        {
            ScheduleTaskRunType schedultedTask = ScheduleTaskRunType.Daily;
            try
            {
                switch (cmbFrequency.Text)
                {
                    case "Daily":
                        schedultedTask = ScheduleTaskRunType.Daily;
                        break;
                    case "Once":
                        schedultedTask = ScheduleTaskRunType.RunOnce;
                        break;
                    case "Weekly":
                        schedultedTask = ScheduleTaskRunType.Weekly;
                        break;

                    case "Monthly":
                        if (rbtnDayMonth.Checked)
                        {
                            schedultedTask = ScheduleTaskRunType.Monthly;
                        }
                        else
                        {

                            schedultedTask = ScheduleTaskRunType.MonthlyDOW;
                        }
                        break;
                    case "At System startup":
                        schedultedTask = ScheduleTaskRunType.RunOnceAtSystemStartup;
                        break;
                    case "At Logon":
                        schedultedTask = ScheduleTaskRunType.RunOnceAtLogon;
                        break;
                    case "When idle":
                        schedultedTask = ScheduleTaskRunType.IdleTimeTrigger;
                        break;
                }
            }
            catch (Exception ex)
            {
                // If anything throws while reading the controls, the error is logged and Daily is
                // returned, so callers always get a run type.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(this.filename, "GetScheduleTaskType", ex.Message);
            }
            return schedultedTask;
        }

        /// <summary>
        /// Finds the task root in the same way as ListViewandatt and writes the scheduler details
        /// next to the task's other configuration files. All errors are logged here and not
        /// rethrown, so they never set isTaskCreationError.
        /// </summary>
        private void ScheduleSettingsXml(ScheduleTaskSettings stsScheduleSettings)
        {
            try
            {
                string mexFolderPath = string.Empty;

                // The config directory under common application data is created if it is missing,
                // although only settings.xml inside it is read.
                string mexSettingsFilePath = string.Format(@"{0}\{1}\{2}\{3}\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");

                if (!Directory.Exists(mexSettingsFilePath))
                {
                    Directory.CreateDirectory(mexSettingsFilePath);
                }

                string mexSettingsFile = string.Format(@"{0}\settings.xml", mexSettingsFilePath);

                // With no settings.xml, the root is the fixed "Task Settings\Mail Export" folder
                // under the common documents folder.
                if (File.Exists(mexSettingsFile) == false)
                {
                    mexFolderPath = string.Format("{0}\\{1}\\{2}\\{3}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "Mail Export");
                }
                else
                {
                    var mexLogDoc = XDocument.Load(mexSettingsFile);
                    var mexFolder = mexLogDoc.Descendants("AppdataFolder");
                    // When several AppdataFolder elements exist, each one overwrites the path, so
                    // the last one that has a Location wins. An element without Location throws
                    // inside the loop; that error is logged and the path from an earlier element
                    // is kept.
                    foreach (var mexFold in mexFolder)
                    {
                        try
                        {
                            // The root becomes "<Location>\Task Settings\Mail Export", built from
                            // the element's Location value.
                            mexFolderPath = string.Format("{0}\\{1}\\{2}", (mexFold.Element("Location").Value), "Task Settings", "Mail Export");
                        }
                        catch (Exception AppDataFolderRead)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("frmexportpst", "AppDataFolderRead", AppDataFolderRead.Message);
                        }
                    }
                }

                // The file path is "<root>\<trimmed task name>\ScheduleDetails.xml", which is the
                // same folder that holds "<name>.xml" and Recipients.xml.
                stsScheduleSettings.SaveTaskSettingsToXMLFile(mexFolderPath + "\\" + txtScheduleName.Text.Trim() + "\\ScheduleDetails.xml");
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("frmmailexport", "ScheduleSettingsXml", ex.Message);
            }
        }

        
        
        /// <summary>
        /// Writes the task's configuration under &lt;root&gt;\&lt;task name&gt;: the properties
        /// XML, Recipients.xml and, for selected folders, the folder lists. It returns false when
        /// the name is empty, when, for a new task, the folder already exists, or when writing the
        /// configuration throws. Recipient and folder list errors are logged and still return true.
        /// </summary>
        private bool ListViewandatt()
        {

            // The result starts as true and is set to false only by the empty-name check, the
            // duplicate check and the outer catch.
            bool status = true;
            try
            {
                string mexFolderPath = string.Empty;

                string mexSettingsFilePath = string.Format(@"{0}\{1}\{2}\{3}\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");

                if (!Directory.Exists(mexSettingsFilePath))
                {
                    Directory.CreateDirectory(mexSettingsFilePath);
                }

                string mexSettingsFile = string.Format(@"{0}\settings.xml", mexSettingsFilePath);

                if (File.Exists(mexSettingsFile) == false)
                {
                    mexFolderPath = string.Format("{0}\\{1}\\{2}\\{3}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "Mail Export");
                }
                else
                {
                    var mexLogDoc = XDocument.Load(mexSettingsFile);
                    var mexFolder = mexLogDoc.Descendants("AppdataFolder");
                    foreach (var mexFold in mexFolder)
                    {
                        try
                        {
                            mexFolderPath = string.Format("{0}\\{1}\\{2}", (mexFold.Element("Location").Value), "Task Settings", "Mail Export");
                        }
                        catch (Exception AppDataFolderRead)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(this.filename, "AppDataFolderRead", AppDataFolderRead.Message);
                        }
                    }
                }

                // The task root is created if missing, so the duplicate check below and the
                // per-task folder always have a parent directory.
                if (!Directory.Exists(mexFolderPath))
                {
                    Directory.CreateDirectory(mexFolderPath);
                }

                

                string strPath = string.Empty;
                if (txtScheduleName.Text.Trim() == string.Empty)
                {
                    status = false;
                    MessageBox.Show("Task name cannot be empty", "Create Task", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else if (taskExists(string.Format("{0}\\{1}", mexFolderPath, txtScheduleName.Text.Trim())) && isEditMode == false)
                {
                    status = false;
                    MessageBox.Show("Task with the same name already exists. Create a task with an unique name", "Create Task", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else
                {
                    
                    // A single-row table. Every column is given a value before WriteXml, so each
                    // task's properties XML has the same set of elements.
                    DataTable table = new DataTable("TaskProperties");
                    table = new DataTable("TaskProperties");
                    
                    table.Columns.Add("OnlineUserName");
                    table.Columns.Add("ItemFilterSettings");
                    table.Columns.Add("CreateTimeStampFolder");
                    table.Columns.Add("SelectedFolderOption");
                    table.Columns.Add("TemplateName");
                    table.Columns.Add("FolderTimeStamp");
                    table.Columns.Add("ExportLocation");
                    table.Columns.Add("ExportFolderName");
                    table.Columns.Add("ExportFileName");
                    table.Columns.Add("ExportContactName");
                    table.Columns.Add("ExportTaskName");
                    table.Columns.Add("ExportEventName");
                    table.Columns.Add("FileOverwriteCondition");
                    table.Columns.Add("ContactOverwriteCondition");
                    table.Columns.Add("TaskOverwriteCondition");
                    table.Columns.Add("EventOverwriteCondition");
                    table.Columns.Add("AttachmentOverwriteCondition");
                    table.Columns.Add("SaveAttachments");
                    table.Columns.Add("AttachmentName");
                    table.Columns.Add("TaskType");
                    table.Columns.Add("MailBoxType");
                    table.Columns.Add("PublicFolderOption");
                    table.Columns.Add("IncludeSubPublicFolders");
                    table.Columns.Add("ExportType");
                    table.Columns.Add("DataRangeFilterSettings");
                    
                    table.Columns.Add("ViewExportLocation");
                    table.Columns.Add("RunAs");
                    table.Columns.Add("SaveMetadata");
                    table.Columns.Add("AllFolders");
                    table.Columns.Add("RemovePermissions");

                    table.Columns.Add("ExportMailBox");
                    table.Columns.Add("ExportOnlineArchive");
                    table.Columns.Add("ExportPublicFolders");


                    table.Columns.Add("SaveFromCsv");
                    table.Columns.Add("CsvPath");
                    


                    DataRow row = table.NewRow();

                    // These columns are added without a type, so they are string columns and the
                    // checkbox values are stored as "True" or "False".
                    row["RunAs"] = cmbRunAs.Text;
                    row["AllFolders"] = rbtnFetch.Checked;
                    row["RemovePermissions"] = rbtnSkip.Checked;
                    row["ExportMailBox"] = chkMailbox.Checked;
                    row["ExportOnlineArchive"] = chkArchive.Checked;
                    row["ExportPublicFolders"] = chkPublicFolder.Checked;


                    // A CSV path is kept only when users come from a CSV. Otherwise it is stored
                    // as an empty string, with SaveFromCsv false.
                    if (rbtnSave.Checked)
                    {
                        row["SaveFromCsv"] = true;
                        row["CsvPath"] = txtSavecsv.Text.Trim();
                    }
                    else
                    {
                        row["SaveFromCsv"] = false;
                        row["CsvPath"] = string.Empty;
                    }

                    // MailBoxType is "all" when rbtnEnableSoftDelMailbox is checked and "specific"
                    // in every other case.
                    if (rbtnEnableSoftDelMailbox.Checked)
                    {
                        row["MailBoxType"] = "all";
                    }
                    else
                    {
                        row["MailBoxType"] = "specific";
                    }                   
                    
                    // TaskType is a fixed value. Most of the remaining columns get fixed defaults
                    // because this form has no controls for them.
                    row["TaskType"] = "psttosp";
                    row["ExportLocation"] = txtLocation.Text.Trim();
                    // getCombineType stores "use", "rename" or "skip" from the overwrite radio
                    // buttons.
                    row["FileOverwriteCondition"] = getCombineType();
                    
                    // onlineUsername is a form field read as it stands when Finish is clicked.
                    row["OnlineUserName"] = onlineUsername;

                    row["FolderTimeStamp"] = false;
                    row["CreateTimeStampFolder"] = chkCreateTimeStampFolder.Checked;

                    row["ItemFilterSettings"] = string.Empty;
                    
                    
                    row["PublicFolderOption"] = string.Empty;
                    row["IncludeSubPublicFolders"] = false;
                    
                    row["DataRangeFilterSettings"] = string.Empty;
                    
                    row["ViewExportLocation"] = false;
                    row["SaveMetadata"] = false;

                    row["ExportFolderName"] = string.Empty;
                    row["ExportFileName"] = string.Empty;
                    row["ExportContactName"] = string.Empty;
                    row["ExportTaskName"] = string.Empty;
                    row["ExportEventName"] = string.Empty;
                    row["ContactOverwriteCondition"] = string.Empty;
                    row["TaskOverwriteCondition"] = string.Empty;
                    row["EventOverwriteCondition"] = string.Empty;
                    // Attachment overwrite is always stored as "rename", whatever the user chose
                    // for file overwrite.
                    row["AttachmentOverwriteCondition"] = "rename";
                    row["AttachmentName"] = string.Empty;
                    row["SaveAttachments"] = false;

                    row["TemplateName"] = string.Empty;
                    row["SelectedFolderOption"] = string.Empty;
                    row["ExportType"] = string.Empty;

                    table.Rows.Add(row);
                    // The per-task folder is created before writing, because WriteXml does not
                    // create directories. A task named "Weekly" writes "<root>\Weekly\Weekly.xml".
                    if (!Directory.Exists(string.Format("{0}\\{1}", mexFolderPath, txtScheduleName.Text.Trim())))
                    {
                        Directory.CreateDirectory(string.Format("{0}\\{1}", mexFolderPath, txtScheduleName.Text.Trim()));
                    }

                    table.WriteXml(mexFolderPath + "\\" + txtScheduleName.Text.Trim() + "\\" + txtScheduleName.Text.Trim() + ".xml");
                    if (!Directory.Exists(string.Format("{0}\\{1}", mexFolderPath, txtScheduleName.Text.Trim())))
                    {
                        Directory.CreateDirectory(string.Format("{0}\\{1}", mexFolderPath, txtScheduleName.Text.Trim()));
                    }

                    //added for recipient

                    try
                    {
                        // Recipients come from the user grid when rbtnSave is checked and from the
                        // recipient list view otherwise. Either source is stored as one
                        // RecipientMappingList.
                        RecipientMappingList newTaskCreation = new RecipientMappingList();
                        #region to save recipient in folder Configuration
                        if (rbtnSave.Checked)
                        {

                            // Grid cell 1 holds the SMTP address and cell 0 the display name, and
                            // the mode is always "USER". A row with an empty cell throws at
                            // ToString; that row is logged and skipped, and the loop goes on to
                            // the next row.
                            for (int i = 0; i <= dgvUsers.Rows.Count - 1; ++i)
                            {

                                try
                                {

                                    DataGridViewTextBoxCell txtPrimarySmtp = dgvUsers.Rows[i].Cells[1] as DataGridViewTextBoxCell;
                                    DataGridViewTextBoxCell txtDispName = dgvUsers.Rows[i].Cells[0] as DataGridViewTextBoxCell;
                                    RecipientDetails recipmap = new RecipientDetails();
                                    string primarySmtp = txtPrimarySmtp.Value.ToString();
                                    string dispName = txtDispName.Value.ToString();
                                    string mode = "USER";


                                    if ((primarySmtp != null) && (dispName != null))
                                    {
                                        // The address and mode are stored in one field joined by
                                        // "||", for example "<address>||USER". Whatever reads this
                                        // field has to split on "||".
                                        recipmap.smtpAddress = string.Format("{0}||{1}", primarySmtp, mode);
                                        recipmap.displayName = dispName;
                                        newTaskCreation.mappingDetails.Add(recipmap);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(this.filename, "savetaskasxml", ex.Message);
                                }
                            }
                        }
                        else
                        {
                            // The list item's text is the display name, subitem 1 is the SMTP
                            // address and subitem 2 is the mode. An item with too few subitems
                            // throws, and it is logged and skipped.
                            foreach (ListViewItem item in lstRecipientUsers.Items)
                            {
                                try
                                {
                                    RecipientDetails recipmap = new RecipientDetails();
                                    string primarySmtp = item.SubItems[1].Text;
                                    string dispName = item.Text;
                                    string mode = item.SubItems[2].Text;
                                    if ((primarySmtp != null) && (dispName != null))
                                    {
                                        recipmap.smtpAddress = string.Format("{0}||{1}", primarySmtp, mode);
                                        recipmap.displayName = dispName;
                                        newTaskCreation.mappingDetails.Add(recipmap);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(this.filename, "temptaskcreation_lstRecipientUsers_foreach", ex.Message);
                                }
                            }
                        }

                        // newTaskCreation is always assigned above, so Recipients.xml is written
                        // even when no recipient was added, as a list with no entries.
                        if (newTaskCreation != null)
                        {

                            if (!Directory.Exists(string.Format("{0}\\{1}", mexFolderPath, txtScheduleName.Text)))
                            {
                                Directory.CreateDirectory(string.Format("{0}\\{1}", mexFolderPath, txtScheduleName.Text));
                            }

                            XmlSerializer serializer = new XmlSerializer(typeof(RecipientMappingList));

                            // XmlSerializer writes the whole mapping list to Recipients.xml in the
                            // task folder, and the writer is closed after Serialize returns.
                            StreamWriter sw = new StreamWriter(mexFolderPath + "\\" + txtScheduleName.Text + "\\Recipients.xml");

                            serializer.Serialize(sw, newTaskCreation);

                            sw.Close();

                            
                        }
                        #endregion

                        
                    }
                    catch (Exception ex)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(this.filename, "scheduletaskcreation_recdetails", ex.Message);
                    }


                    //folder selection details

                    try
                    {
                        // Folder lists are written only for the selected-folders option. Otherwise
                        // no folder list is written, and in edit mode any list files already in
                        // the folder are left untouched.
                        if (rbtnSelected.Checked)
                        {
                            //select the msg folders and save


                            try
                            {
                                // Mailbox folders are written before public folders. Each method
                                // logs its own errors, so a failure in one does not stop the
                                // other.
                                SelectedMsgFolderstoXml(mexFolderPath);
                                SelectedPublicFolderstoXml(mexFolderPath);


                            }
                            catch (Exception ex)
                            {

                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("frmMailExport", "temptaskcreation_AvailableFolderscreate", ex.Message);

                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(this.filename, "scheduletaskcreation_recdetails", ex.Message);
                    }

                    // This entry is logged once the files are written. On the scheduled path the
                    // scheduler entry itself is created later, by CreateSchedule.
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("TaskSchedule", "TaskScheduler()", "Task " + txtScheduleName.Text + " is scheduled");

                }

            }
            catch (Exception ex)
            {
                // Reached when resolving the root, creating folders or writing the properties XML
                // throws. The caller then writes no scheduler entry and does not start the runner.
                status = false;
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("TaskSchedule", "TaskScheduler()", ex.Message);
            }

            return status;
        }

        /// <summary>
        /// Top-level tree nodes are only containers. Checking starts at their children and
        /// continues down through GetSubNodesTag. Each checked node's FullPath is stored as its
        /// FolderId, with an empty mailbox name.
        /// </summary>
        private void SelectedPublicFolderstoXml(string taskPath)
        {
            try
            {
                List<FolderDetails> folders = new List<FolderDetails>();
                foreach (TreeNode node in tvOnlinePublicFolders.Nodes)
                {
                    try
                    {
                        foreach (TreeNode subNode in node.Nodes)
                        {
                            try
                            {
                                FolderDetails fd = new FolderDetails();
                                if (subNode.Checked)
                                {
                                    fd.FolderId = subNode.FullPath;
                                    fd.MailBox = "";
                                    folders.Add(fd);
                                }
                                if (subNode.Nodes.Count > 0)
                                {
                                    GetSubNodesTag(subNode, ref folders, "");
                                }
                            }
                            catch (Exception WriteSelectedPublicFolderstoXml)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.filename, "WriteSelectedPublicFolderstoXml", WriteSelectedPublicFolderstoXml.Message);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(this.filename, "WriteSelectedPublicFolderstoXml", ex.Message);
                    }
                }
                // The list is written as a FolderIds table with FolderId and MailboxName columns.
                // It is written even when nothing is checked, giving an empty table.
                DataTable folderIds = new DataTable("FolderIds");
                 
                folderIds.Columns.Add("FolderId");
                folderIds.Columns.Add("MailboxName");

                foreach (FolderDetails fd in folders)
                {
                    DataRow row = folderIds.NewRow();
                    row["FolderId"] = fd.FolderId;
                    row["MailboxName"] = fd.MailBox;
                    folderIds.Rows.Add(row);
                }
                // Saved as "<root>\<task name>\SelectedPublicFolders.xml", using the task name as
                // typed, without trimming.
                folderIds.WriteXml(taskPath + "\\" + txtScheduleName.Text + "\\SelectedPublicFolders.xml");
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.filename, "WriteSelectedPublicFolderstoXml", ex.Message);
            }
        }

        /// <summary>
        /// Works like the public-folder writer, except that each second-level node's text is used
        /// as the mailbox name for itself and all nodes below it. If "UserA" sits under a root node
        /// and its checked "Inbox" is below it, the row is "&lt;root
        /// text&gt;&lt;sep&gt;UserA&lt;sep&gt;Inbox" with mailbox "UserA", where &lt;sep&gt; is the
        /// tree's PathSeparator.
        /// </summary>
        private void SelectedMsgFolderstoXml(string taskPath)
        {
            try
            {
                List<FolderDetails> folders = new List<FolderDetails>();
                foreach (TreeNode node in tvOnlineMailboxes.Nodes)
                {
                    try
                    {
                        foreach (TreeNode subNode in node.Nodes)
                        {
                            try
                            {
                                FolderDetails fd = new FolderDetails();
                                if (subNode.Checked)
                                {
                                    fd.FolderId = subNode.FullPath;
                                    fd.MailBox =subNode.Text;
                                    folders.Add(fd);
                                }
                                if (subNode.Nodes.Count > 0)
                                {
                                    GetSubNodesTag(subNode, ref folders, subNode.Text);
                                }
                            }
                            catch (Exception WriteSelectedMsgFolderstoXml)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.filename, "WriteSelectedMsgFolderstoXml", WriteSelectedMsgFolderstoXml.Message);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(this.filename, "WriteSelectedMsgFolderstoXml", ex.Message);
                    }
                }
                DataTable folderIds = new DataTable("FolderIds");
                folderIds.Columns.Add("FolderId");
                folderIds.Columns.Add("MailboxName");

                foreach (FolderDetails fd in folders)
                {
                    DataRow row = folderIds.NewRow();
                    row["FolderId"] = string.Format(@"{0}",fd.FolderId);
                    row["MailboxName"] = fd.MailBox;
                    folderIds.Rows.Add(row);
                }
                // Saved as "<root>\<task name>\SelectedMsgFolders.xml", next to the public-folder
                // list.
                folderIds.WriteXml(taskPath + "\\" + txtScheduleName.Text + "\\SelectedMsgFolders.xml");
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.filename, "WriteSelectedMsgFolderstoXml", ex.Message);
            }
        }

        /// <summary>
        /// Depth-first walk of the tree that adds a parent before its children. Unchecked nodes are
        /// still searched, so a checked folder under an unchecked parent is included. The list is
        /// added to in place, and an error on one node is logged without stopping its siblings.
        /// </summary>
        private void GetSubNodesTag(TreeNode node, ref List<FolderDetails> folders, string mailBox)
        {
            foreach (TreeNode subNode in node.Nodes)
            {
                try
                {
                    FolderDetails fd = new FolderDetails();
                    if (subNode.Checked)
                    {
                        fd.FolderId = subNode.FullPath;
                        fd.MailBox = mailBox;
                        folders.Add(fd);
                    }
                    if (subNode.Nodes.Count > 0)
                    {
                        GetSubNodesTag(subNode, ref folders, mailBox);
                    }
                }
                catch (Exception GetSubNodesTag)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("Exchangeconnector", "GetSubNodesTag", GetSubNodesTag.Message);
                }

            }
        }



        /// <summary>
        /// Checks Overwrite first, then Rename. Any other case, including neither button being
        /// checked, returns "skip".
        /// </summary>
        private object getCombineType()
        {

            if (rbtnOverWrite.Checked == true)
                return "use";

            else if (rbtnRename.Checked == true)
                return "rename";
            else
                return "skip";

        }

        /// <summary>
        /// True only when a directory exists at the path. A plain file with that name returns
        /// false.
        /// </summary>
        public bool taskExists(string filePath)
        {
            if (Directory.Exists(filePath))
            {
                return true;
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// The default export location is "&lt;log folder&gt;\PST Export", and it is created if
        /// missing so the path shown in txtLocation exists.
        /// </summary>
        private void frmMailExport_Load(object sender, EventArgs e)
        {

            logFolder = Common.getLogFOlder();

            string defaultPath =  string.Format("{0}\\PST Export", logFolder);


            btnOAuthSignIn.Enabled = false;
            logOffCurrentSesion.Enabled = false;

            if (!System.IO.Directory.Exists(defaultPath))
            {
                System.IO.Directory.CreateDirectory(defaultPath);
            }


            txtLocation.Text = defaultPath;

            // A non-empty editTaskName turns on edit mode. The name box is then locked, because
            // the configuration folder, the file names and the scheduler entry are all keyed by
            // that name, and the task's saved properties are loaded into the form.
            if(editTaskName != "")
            {
                isEditMode = true;
                txtScheduleName.Enabled = false;
                LoadEditTaskProperties(editTaskName);

            }

        }
        
    }
}

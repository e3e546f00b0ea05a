/*
 * Copies a saved task under a new name and, when the original has a schedule, creates a matching
 * scheduled task for the copy. The constructor resolves the data root (appLocation) from
 * settings.xml or a default under the public documents folder, then sets up the error log.
 * btnOk_Click checks the input and builds the source and target folders as appLocation\Task
 * Settings\<category>\<task name>. It then calls Copy, which hands off to CopyAll, and, if the
 * source folder has ScheduleDetails.xml, calls CreateSchedule, which writes through saveFile. The
 * selectedNode and selectedType fields pick the category folder and the runner executable, and
 * blnExists carries a schedule-save failure back to btnOk_Click.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using MailArchiver;
using MailSuite.Support;
using PelveraTaskScheduler;


using Pelvera.Office.Application.Logging;


namespace SPOnlineReporter
{
    /// <summary>
    /// Modal dialog that asks for the new task name and the account and password the copied
    /// schedule will run under.
    /// </summary>
    public class CopyAuditTask : Form
    {
        /// <summary>
        /// Reset to false at the start of each OK click and set to true only when saving the new
        /// schedule throws inside CreateSchedule; while it is true the dialog stays open and shows
        /// a warning instead of closing.
        /// </summary>
        private bool blnExists;
        private XmlDetails vertex = new XmlDetails();
        /// <summary>
        /// Data root under which each task's settings live as Task
        /// Settings\&lt;category&gt;\&lt;task name&gt;; resolved once in the constructor and used
        /// by every path built in btnOk_Click.
        /// </summary>
        private string appLocation = string.Empty;

        private string taskname = string.Empty;
        /// <summary>
        /// Only the value "mailexport" lets selectedType choose the category; any other value makes
        /// btnOk_Click use the Mail Export folder and makes CreateSchedule use PSTTaskRunner.exe.
        /// </summary>
        private string selectedNode = string.Empty;
        /// <summary>
        /// The values export, manager, exchg, audit and auditsp each select their own settings
        /// folder; any other value falls through to the License Manager folder and
        /// LicTaskRunner.exe.
        /// </summary>
        private string selectedType = string.Empty;


        public CopyAuditTask(string _TaskName, string selectedNodeText, string FeatureType)
        {
            try
            {
                InitializeComponent();
                
                selectedType = FeatureType;
                selectedNode = selectedNodeText; 


                txtCopyRunAs.Text = Environment.UserDomainName + "\\" + Environment.UserName;


                taskname = _TaskName;

                // Config folder under the machine-wide program data folder; a settings.xml file
                // there, when present, decides the data root.
                string classicAppData = string.Format(@"{0}\{1}\{2}\{3}\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");

                if (!Directory.Exists(classicAppData))
                {
                    Directory.CreateDirectory(classicAppData);
                }

                string appDataXmlPath = string.Format(@"{0}\settings.xml", classicAppData);

                if (!File.Exists(appDataXmlPath))
                {

                    // Without settings.xml the data root defaults to a folder under the public
                    // documents folder; CreateSchedule uses the same fallback, so the two stay in
                    // step.
                    appLocation = string.Format(@"{0}\{1}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite");
                }
                else
                {
                    XDocument xdocAppData = XDocument.Load(appDataXmlPath);

                    // Each AppdataFolder element overwrites appLocation, so with several elements
                    // the last readable Location wins; an element with no Location child throws on
                    // .Value, is logged and skipped, and the earlier value is kept.
                    foreach (XElement descendants in xdocAppData.Descendants("AppdataFolder"))
                    {
                        try
                        {
                            appLocation = descendants.Element("Location").Value;
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeConnector", "EvalSiteRead", ex.Message);

                        }
                    }

                }
                // Makes sure the data root exists before any task folder is created under it.
                if (!Directory.Exists(appLocation))
                {
                    Directory.CreateDirectory(appLocation);
                }

                // The log writer is set up only here, after appLocation is known, because its log
                // path sits under appLocation\Log.
                ErrorLog.CreateErrorLogWriter(LogFileType.General);
                ErrorLog.ActiveErrorLogWriter.ProductLongName = "Pelvera Office 365 Management Suite";
                ErrorLog.ActiveErrorLogWriter.ProductName = "Pelvera Office 365 Management Suite "; 
                ErrorLog.ActiveErrorLogWriter.GatewaySignalName = "Pelvera Office 365 Management Suite" + " Gateway";
                ErrorLog.ActiveErrorLogWriter.ProductVersion = "6.3";
                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = appLocation + "\\Log";



                // The read-only box shows the source task name; CopyAll and CreateSchedule read
                // the source name back from this box rather than from taskname.
                txtCopyTaskValue.Text = _TaskName;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("CopyTask", "Initialize()", ex.Message);
            }
        }


        /// <summary>
        /// Save the new task in the specified location
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            try
            {
                bool createTask = true; 
                // Cleared on every click so that a failure from an earlier attempt does not keep
                // the dialog open this time.
                blnExists = false; 


                // The new name becomes both a folder name and the stem of <name>.xml, so it is
                // refused if it has characters that are invalid in file names or any dot; for
                // example "Weekly.Report" and "A/B" are both rejected.
                if (txtCopySaveAsValue.Text.Trim().IndexOfAny(Path.GetInvalidFileNameChars()) != -1 || txtCopySaveAsValue.Text.Trim().Contains('.'))
                {
                    createTask = false; 
                }


                if (createTask)
                {

                    // The name, password and run-as boxes must all be non-blank after trimming;
                    // otherwise the else-if chain below reports only the first empty field,
                    // checked in the order name, user, password.
                    if (txtCopySaveAsValue.Text.Trim() != "" && txtCOpyPass.Text.Trim() != "" && txtCopyRunAs.Text.Trim() != "")
                    {

                        // Source and target differ only in the last path segment; for example type
                        // audit with source Old and name New gives appLocation\Task
                        // Settings\AuditReports\Old and ...\AuditReports\New.
                        if (selectedNode == "mailexport")
                        {

                            string srcDirecteory = String.Empty;
                            string targetDirectory = String.Empty;

                            if (selectedType == "export")
                            {
                                srcDirecteory = String.Format(@"{0}\{1}\{2}\{3}", appLocation, "Task Settings", "Mail Export",
                                    taskname);
                                targetDirectory = String.Format(@"{0}\{1}\{2}\{3}", appLocation, "Task Settings", "Mail Export",
                                    txtCopySaveAsValue.Text.Trim());
                            }
                            else if (selectedType == "manager")
                            {
                                srcDirecteory = String.Format(@"{0}\{1}\{2}\{3}", appLocation, "Task Settings", "Office365Manager",
                                    taskname);
                                targetDirectory = String.Format(@"{0}\{1}\{2}\{3}", appLocation, "Task Settings", "Office365Manager",
                                    txtCopySaveAsValue.Text.Trim());
                            }
                            else if (selectedType == "exchg")
                            {
                                srcDirecteory = String.Format(@"{0}\{1}\{2}\{3}", appLocation, "Task Settings", "ExchgOnlineReporter",
                                    taskname);
                                targetDirectory = String.Format(@"{0}\{1}\{2}\{3}", appLocation, "Task Settings", "ExchgOnlineReporter",
                                    txtCopySaveAsValue.Text.Trim());
                            }
                            else if (selectedType == "audit")
                            {
                                srcDirecteory = String.Format(@"{0}\{1}\{2}\{3}", appLocation, "Task Settings", "AuditReports",
                                    taskname);
                                targetDirectory = String.Format(@"{0}\{1}\{2}\{3}", appLocation, "Task Settings", "AuditReports",
                                    txtCopySaveAsValue.Text.Trim());
                            }
                            else if (selectedType == "auditsp")
                            {
                                srcDirecteory = String.Format(@"{0}\{1}\{2}\{3}", appLocation, "Task Settings", "SPOnlineReporter",
                                    taskname);
                                targetDirectory = String.Format(@"{0}\{1}\{2}\{3}", appLocation, "Task Settings", "SPOnlineReporter",
                                    txtCopySaveAsValue.Text.Trim());
                            }
                            else
                            {
                                srcDirecteory = String.Format(@"{0}\{1}\{2}\{3}", appLocation, "Task Settings", "License Manager",
                                    taskname);
                                targetDirectory = String.Format(@"{0}\{1}\{2}\{3}", appLocation, "Task Settings", "License Manager",
                                    txtCopySaveAsValue.Text.Trim());
                            }

                            // An existing target folder counts as a name clash even when it is
                            // empty, and in that case nothing is copied or scheduled.
                            if (taskExists(targetDirectory))
                            {
                                MessageBox.Show("Task with the same name already exists. Create a task with an unique name",
                                    "Create Task", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                            else
                            {
                                if (!Directory.Exists(targetDirectory))
                                {
                                    Directory.CreateDirectory(targetDirectory);
                                }

                                // Copies only the top-level files of the source folder into the
                                // new one; the file named after the source task is renamed to the
                                // new name.
                                Copy(srcDirecteory, targetDirectory);


                                // The schedule file is looked up in the source task folder, so a
                                // schedule is created only for tasks that already had one.
                                string scheduleFile = "";

                                if (selectedType == "export")
                                    scheduleFile = string.Format(@"{0}\{1}\{2}\{3}\{4}.xml", appLocation, "Task Settings",
                                        "Mail Export", taskname, "ScheduleDetails");
                                else if (selectedType == "exchg")
                                    scheduleFile = string.Format(@"{0}\{1}\{2}\{3}\{4}.xml", appLocation, "Task Settings",
                                        "ExchgOnlineReporter", taskname, "ScheduleDetails");
                                else if (selectedType == "manager")
                                    scheduleFile = string.Format(@"{0}\{1}\{2}\{3}\{4}.xml", appLocation, "Task Settings",
                                        "Office365Manager", taskname, "ScheduleDetails");
                                else if (selectedType == "audit")
                                    scheduleFile = string.Format(@"{0}\{1}\{2}\{3}\{4}.xml", appLocation, "Task Settings",
                                        "AuditReports", taskname, "ScheduleDetails");
                                else if (selectedType == "auditsp")
                                    scheduleFile = string.Format(@"{0}\{1}\{2}\{3}\{4}.xml", appLocation, "Task Settings",
                                        "SPOnlineReporter", taskname, "ScheduleDetails");
                                else
                                    scheduleFile = string.Format(@"{0}\{1}\{2}\{3}\{4}.xml", appLocation, "Task Settings",
                                        "License Manager", taskname, "ScheduleDetails");

                                if (System.IO.File.Exists(scheduleFile))
                                {
                                    CreateSchedule(txtCopySaveAsValue.Text.Trim());
                                }

                                // The dialog closes only on success; after a schedule failure the
                                // copied folder stays in place, so a retry with the same name is
                                // refused by the folder check above.
                                if (!blnExists)
                                {
                                    Close();
                                }

                                else
                                {
                                    MessageBox.Show("Scheduled task with the same already exists in Task Scheduler. Provide a different name to save this task.",
                                        "Task Scheduler", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                }
                            }
                        }
                        else
                        {

                            // Any node other than mailexport always copies within the Mail Export
                            // folder, whatever selectedType holds.
                            string srcDirecteory = String.Empty;
                            string targetDirectory = String.Empty;

                            srcDirecteory = String.Format(@"{0}\{1}\{2}\{3}", appLocation, "Task Settings", "Mail Export",
                                taskname);
                            targetDirectory = String.Format(@"{0}\{1}\{2}\{3}", appLocation, "Task Settings", "Mail Export",
                                txtCopySaveAsValue.Text.Trim());

                            if (taskExists(targetDirectory))
                            {
                                MessageBox.Show("Task with the same name already exists. Create a task with an unique name",
                                    "Create Task", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                            else
                            {
                                if (!Directory.Exists(targetDirectory))
                                {
                                    Directory.CreateDirectory(targetDirectory);
                                }

                                Copy(srcDirecteory, targetDirectory);


                                // Same rule as the branch above: a schedule is created only when
                                // the source folder holds ScheduleDetails.xml.
                                if (
                                    System.IO.File.Exists(String.Format(@"{0}\{1}\{2}\{3}\{4}.xml", appLocation, "Task Settings", "Mail Export", taskname, "ScheduleDetails")))
                                {
                                    CreateSchedule(txtCopySaveAsValue.Text.Trim());
                                }


                                if (!blnExists)
                                {
                                    Close();
                                }

                                else
                                {
                                    MessageBox.Show("Scheduled task with the same already exists in Task Scheduler. Provide a different name to save this task.",
                                        "Task Scheduler", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                }
                            }


                        }
                    }
                    else if (txtCopySaveAsValue.Text.Trim() == "")
                    {
                        // Reached only when one of the three required fields is blank; the first
                        // blank field in this order is the one reported.
                        System.Windows.Forms.MessageBox.Show("Save As value cannot be empty", "Copy Task", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                    }
                    else if (txtCopyRunAs.Text.Trim() == "")
                    {
                        System.Windows.Forms.MessageBox.Show("User Name field cannot be empty", "Copy Task", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);

                    }
                    else if (txtCOpyPass.Text.Trim() == "")
                    {
                        System.Windows.Forms.MessageBox.Show("Password field cannot be empty", "Copy Task", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                    }
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("Task name contains some special characters. Remove them and click OK to save the Task", "Task", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                }



            }
            catch (Exception ex)
            {
                // Any exception during validation, copying or scheduling is only logged, and the
                // dialog stays open.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("CopyTask", "btnOk_Click()", ex.Message);
            }

        }



        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Check if a task with the same name as been specified already exists.
        /// </summary>
        /// <param name="filePath">Saved Task name as folder name.</param>
        public bool taskExists(string filePath)
        {
            // Only a folder counts as a match; a file at that path makes Directory.Exists return
            // false.
            if (Directory.Exists(filePath))
            {
                return true;
            }

            return false; 
        }




        /// <summary>
        /// Builds a schedule for the copied task _Name from the first trigger of the source task's
        /// schedule, with the run-as account and password taken from the dialog. It works out the
        /// category folder (taskFile) the same way the constructor resolved appLocation, picks the
        /// runner executable that matches the category, and saves through SaveSettings and then
        /// saveFile.
        /// </summary>
        private void CreateSchedule(string _Name)
        {
            string taskFile = string.Empty;


            string classicAppData = string.Format(@"{0}\{1}\{2}\{3}\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");

            if (!Directory.Exists(classicAppData))
            {
                Directory.CreateDirectory(classicAppData);
            }

            string appDataXmlPath = string.Format(@"{0}\settings.xml", classicAppData);

            // Without settings.xml the category folder is rebuilt from the public documents
            // default, matching the constructor's fallback for appLocation.
            if (!File.Exists(appDataXmlPath))
            {
                if (selectedNode == "mailexport")
                {
                    if (selectedType == "export")
                    {
                        taskFile = string.Format(@"{0}\{1}\{2}\{3}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "Mail Export");




                    }
                    else if (selectedType == "manager")
                    {
                        taskFile = string.Format(@"{0}\{1}\{2}\{3}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "Office365Manager");




                    }
                    else if (selectedType == "exchg")
                    {
                        taskFile = string.Format(@"{0}\{1}\{2}\{3}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "ExchgOnlineReporter");
                    }
                    else if (selectedType == "audit")
                    {
                        taskFile = string.Format(@"{0}\{1}\{2}\{3}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "AuditReports");
                    }
                    else if (selectedType == "auditsp")
                    {
                        taskFile = string.Format(@"{0}\{1}\{2}\{3}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "SPOnlineReporter");
                    }
                    else
                    {
                        taskFile = string.Format(@"{0}\{1}\{2}\{3}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "License Manager");
                    }




                }
                else
                {
                    taskFile = string.Format(@"{0}\{1}\{2}\{3}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "Mail Export");

                }
            }
            else
            {
                XDocument xdocAppData = XDocument.Load(appDataXmlPath);

                // As in the constructor, each AppdataFolder element overwrites taskFile, so the
                // last readable Location wins; an element with no Location child is logged and
                // skipped.
                foreach (XElement descendants in xdocAppData.Descendants("AppdataFolder"))
                {
                    try
                    {
                        if (selectedNode == "mailexport")
                        {
                            if (selectedType == "export")
                            {
                                taskFile = string.Format(@"{0}\{1}\{2}", descendants.Element("Location").Value, "Task Settings", "Mail Export");
                            }
                            else if (selectedType == "manager")
                            {
                                taskFile = string.Format(@"{0}\{1}\{2}", descendants.Element("Location").Value, "Task Settings", "Office365Manager");
                            }
                            else if (selectedType == "exchg")
                            {
                                taskFile = string.Format(@"{0}\{1}\{2}", descendants.Element("Location").Value, "Task Settings", "ExchgOnlineReporter");
                            }
                            else if (selectedType == "audit")
                            {
                                taskFile = string.Format(@"{0}\{1}\{2}", descendants.Element("Location").Value, "Task Settings", "AuditReports");
                            }
                            else if (selectedType == "auditsp")
                            {
                                taskFile = string.Format(@"{0}\{1}\{2}", descendants.Element("Location").Value, "Task Settings", "SPOnlineReporter");
                            }
                            else
                            {
                                taskFile = string.Format(@"{0}\{1}\{2}", descendants.Element("Location").Value, "Task Settings", "License Manager");
                            }




                        }
                        else
                        {
                            taskFile = string.Format(@"{0}\{1}\{2}", descendants.Element("Location").Value, "Task Settings", "Mail Export");
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("CopyTask", "AppDataFolderRead", ex.Message);

                    }
                }

            }





            ScheduleTaskSettings objScheduleSettings = new ScheduleTaskSettings();
            ScheduleTaskSettings newTask = new ScheduleTaskSettings();

            // The source schedule is loaded by the name in the read-only box, which is the
            // original task name and not _Name.
            objScheduleSettings = objScheduleSettings.LoadScheduleSettings(txtCopyTaskValue.Text.Trim());

            newTask = new ScheduleTaskSettings();
            ScheduleTaskAction Action = new ScheduleTaskAction();

            var quotedTaskName = Common.DoubleQuoted(_Name);
            // The runner argument is built from the new name _Name, so the copied schedule refers
            // to the copy and not to the source task.
            Action.ScheduleTaskRunnerArguments = quotedTaskName;


            try
            {
                // The runner choice mirrors the folder choice. The audit and auditsp types share
                // AuditTaskRunner.exe, unknown types get LicTaskRunner.exe, and nodes other than
                // mailexport get PSTTaskRunner.exe, all in Application.StartupPath.
                if (selectedNode == "mailexport")
                {

                    if (selectedType == "export")
                    {
                        Action.ScheduleTaskRunnerAbsolutePath = Application.StartupPath + "\\TaskRunner.exe";
                    }
                    else if (selectedType == "exchg")
                    {
                        Action.ScheduleTaskRunnerAbsolutePath = Application.StartupPath + "\\ExchgTaskRunner.exe";
                    }
                    else if (selectedType == "manager")
                    {
                        Action.ScheduleTaskRunnerAbsolutePath = Application.StartupPath + "\\ManagerTaskRunner.exe";
                    }
                    else if (selectedType == "audit")
                    {
                        Action.ScheduleTaskRunnerAbsolutePath = Application.StartupPath + "\\AuditTaskRunner.exe";
                    }
                    else if (selectedType == "auditsp")
                    {
                        Action.ScheduleTaskRunnerAbsolutePath = Application.StartupPath + "\\AuditTaskRunner.exe";
                    }
                    else
                    {
                        Action.ScheduleTaskRunnerAbsolutePath = Application.StartupPath + "\\LicTaskRunner.exe";
                    }

                }
                else
                {
                    Action.ScheduleTaskRunnerAbsolutePath = Application.StartupPath + "\\PSTTaskRunner.exe";
                }

                newTask.ScheduleTaskName = _Name;
                // The account and password come from the dialog, not from the source schedule, and
                // both are trimmed first.
                newTask.UserName = txtCopyRunAs.Text.Trim();
                newTask.Password = txtCOpyPass.Text.Trim();
                newTask.EnableSchedule = true;

                ScheduleTrigger Trigger = new ScheduleTrigger();
                Trigger.EnableSchedule = true;

                newTask.Actions = new List<ScheduleTaskAction>();
                newTask.Actions.Add(Action);


                string taskWeekdays = null;


                // Only Triggers[0] of the source is copied into the single new trigger. Run types
                // not listed below leave the trigger at its defaults. An empty trigger list throws
                // here; the outer catch logs it without setting blnExists.
                switch (objScheduleSettings.Triggers[0].ScheduleRunType)
                {

                    case ScheduleTaskRunType.Daily:
                        {
                            Trigger.ScheduleRunType = ScheduleTaskRunType.Daily;
                            // Daily carries over the day interval and the start time; for example,
                            // every 2 days starting at the source's start time.
                            Trigger.DaysInterval = objScheduleSettings.Triggers[0].DaysInterval;
                            Trigger.StartDateTime = objScheduleSettings.Triggers[0].StartDateTime;

                            break;
                        }
                    case ScheduleTaskRunType.Weekly:
                        {
                            Trigger.ScheduleRunType = ScheduleTaskRunType.Weekly;
                            Trigger.StartDateTime = objScheduleSettings.Triggers[0].StartDateTime;
                            Trigger.WeeksInterval = objScheduleSettings.Triggers[0].WeeksInterval;
                            taskWeekdays = string.Empty;

                            // Week days are upper-cased before they are stored; a null or empty
                            // value leaves the new trigger's SelectedWeekDays unset.
                            taskWeekdays = objScheduleSettings.Triggers[0].SelectedWeekDays;

                            if (!string.IsNullOrEmpty(taskWeekdays))
                            {
                                Trigger.SelectedWeekDays = taskWeekdays.ToUpper();
                            }

                            break;
                        }

                    case ScheduleTaskRunType.Monthly:

                        {
                            Trigger.ScheduleRunType = ScheduleTaskRunType.Monthly;

                            // Monthly carries over the days of the month, the selected months and
                            // the start time.
                            Trigger.DaysOfMonth = objScheduleSettings.Triggers[0].DaysOfMonth;

                            Trigger.StartDateTime = objScheduleSettings.Triggers[0].StartDateTime;
                            Trigger.SelectedMonths = objScheduleSettings.Triggers[0].SelectedMonths;

                            break;
                        }
                    case ScheduleTaskRunType.AtLogon:
                        {
                            Trigger.ScheduleRunType = ScheduleTaskRunType.AtLogon;

                            // At-logon keeps only the start time, converted with the current
                            // culture.
                            Trigger.StartDateTime =
                                Convert.ToDateTime(objScheduleSettings.Triggers[0].StartDateTime, CultureInfo.CurrentCulture);

                            break;
                        }
                    case ScheduleTaskRunType.OnStartup:
                        {
                            // Startup and manual run types carry no timing data, only the run
                            // type.
                            Trigger.ScheduleRunType = ScheduleTaskRunType.OnStartup;
                            break;

                        }
                    case ScheduleTaskRunType.ManuallyRun:
                        {
                            Trigger.ScheduleRunType = ScheduleTaskRunType.ManuallyRun;
                            break;

                        }
                    case ScheduleTaskRunType.WhenIdle:
                        {
                            Trigger.ScheduleRunType = ScheduleTaskRunType.WhenIdle;

                            Trigger.StartDateTime = objScheduleSettings.Triggers[0].StartDateTime;

                            // The idle wait is set on both the trigger and the task; on the task
                            // it is text with " Minutes" appended, so 10 becomes "10 Minutes", and
                            // the task is marked to run only when idle.
                            Trigger.IdleInterval = objScheduleSettings.Triggers[0].IdleInterval;
                            newTask.IsRunOnIdleOnly = true;
                            newTask.IdleInterval = objScheduleSettings.Triggers[0].IdleInterval + " " + "Minutes";
                            break;
                        }
                }


                try
                {
                    string message = string.Empty;


                    newTask.Triggers = new List<ScheduleTrigger>();
                    // The new task gets exactly one trigger, the one built above.
                    newTask.Triggers.Add(Trigger);

                    // SaveSettings runs before the XML file is written, so if it throws, saveFile
                    // is skipped and blnExists is set; message is not read afterwards.
                    newTask.SaveSettings(ref message);


                    // Writes the schedule into taskFile\_Name, the new task's folder that Copy has
                    // just filled.
                    saveFile(newTask, taskFile, _Name);
                }
                catch (Exception ex)
                {
                    // A failure here reaches btnOk_Click only through blnExists, which makes it
                    // show the already-exists warning and keep the dialog open.
                    blnExists = true;

                    ErrorLog.ActiveErrorLogWriter.WriteToLog("ScheduleCreation", "CreateSchedule", ex.Message);
                }



            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ScheduleCreation", "CreateSchedule", ex.Message);
            }
        }


        /// <summary>
        /// Writes the schedule to &lt;folder&gt;\&lt;name&gt;\ScheduleDetails.xml and replaces the
        /// copy of the source's file that CopyAll placed there; for example folder ...\Task
        /// Settings\AuditReports and name New give ...\AuditReports\New\ScheduleDetails.xml. Errors
        /// are logged and not rethrown, so a failure here never sets blnExists.
        /// </summary>
        private void saveFile(ScheduleTaskSettings _objScheduleSettings, string _strFolder, string _strFileName)
        {
            try
            {
                string strFullPath = _strFolder + "\\" + _strFileName + "\\ScheduleDetails.xml";

                try
                {
                    // The old file is deleted first; if the delete fails, the failure is logged
                    // and the save below is still attempted.
                    if (System.IO.File.Exists(strFullPath))
                    {
                        System.IO.File.Delete(strFullPath);
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("copytask", "ScheduleSettingsXml", ex.Message);
                }

                // Creates the task folder if needed so the save has a place to write even when
                // Copy did not create it.
                if (!Directory.Exists(string.Format(@"{0}\{1}", _strFolder, _strFileName)))
                {
                    Directory.CreateDirectory(string.Format(@"{0}\{1}", _strFolder, _strFileName));
                }

                _objScheduleSettings.SaveTaskSettingsToXMLFile(_strFolder + "\\" + _strFileName + "\\ScheduleDetails.xml");

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("copytask", "ScheduleSettingsXml", ex.Message);
            }
        }


        /// <summary>
        /// Maps a week name, ignoring case, to an index: firstweek gives 0 up to fourthweek 3, and
        /// lastweek gives 4. Any other text returns 0, the same as firstweek.
        /// </summary>
        private int ReturnWeekofMonth(string ScheduleWeek)
        {
            switch (ScheduleWeek.ToLower())
            {
                case "firstweek":
                    {
                        return 0;
                    }
                case "secondweek":
                    {
                        return 1;
                    }

                case "thirdweek":
                    {
                        return 2; 
                    }
                case "fourthweek":
                    {
                        return 3;
                    }
                case "lastweek":
                    {
                        return 4; 
                    }
            }

            return 0;
        }


        /// <summary>
        /// Maps a day name, ignoring case, to the numbers listed in the switch; for example
        /// "Friday" gives 5 and "Sunday" gives 7. Any other text returns 0, the same as Monday.
        /// </summary>
        private int ReturnWeekofDays(string ScheduleDay)
        {
            switch (ScheduleDay.ToLower())
            {
                case "monday":
                    {
                        return 0;
                    }
                case "tuesday":
                    {
                        return 1;
                    }
                case "wednesday":
                    {
                        return 2;
                    }
                case "thursday":
                    {
                        return 3;
                    }
                case "friday":
                    {
                        return 5;
                    }
                case "saturday":
                    {
                        return 6;
                    }
                case "sunday":
                    {
                        return 7;
                    }
            }

            return 0;

        }


        /// <summary>
        /// Wraps both paths in DirectoryInfo objects for CopyAll; the target folder need not exist
        /// yet.
        /// </summary>
        public void Copy(string sourceDirectory, string targetDirectory)
        {
            DirectoryInfo diSource = new DirectoryInfo(sourceDirectory);
            DirectoryInfo diTarget = new DirectoryInfo(targetDirectory);

            CopyAll(diSource, diTarget);
        }

        /// <summary>
        /// Copies only the files directly inside source, not its subfolders, and overwrites
        /// same-named files in target. The file named &lt;source task&gt;.xml is renamed to &lt;new
        /// name&gt;.xml, so copying Old to New turns Old.xml into New.xml while ScheduleDetails.xml
        /// keeps its name. Both names are read from the text boxes. A missing source folder makes
        /// GetFiles throw, and btnOk_Click's catch logs it.
        /// </summary>
        public void CopyAll(DirectoryInfo source, DirectoryInfo target)
        {
            if (!Directory.Exists(target.FullName))
            {
                Directory.CreateDirectory(target.FullName);
            }

            // Copy each file into the new directory.
            foreach (FileInfo fi in source.GetFiles())
            {
                if (fi.Name == String.Format("{0}.xml", txtCopyTaskValue.Text.Trim()))
                {
                    fi.CopyTo(Path.Combine(target.ToString(), txtCopySaveAsValue.Text.Trim() + ".xml"), true);
                }
                else
                {
                    fi.CopyTo(Path.Combine(target.ToString(), fi.Name), true);
                }

            }
        }

        /// <summary>
        /// The components container stays null in this form, so only the base Form disposal runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout for a fixed, centered dialog: a read-only source name box, a Save As box
        /// limited to 50 characters, a run-as box and a masked password box, with OK set as the
        /// accept button so the Enter key triggers it.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CopyAuditTask));
            this.LblTitle = new System.Windows.Forms.Label();
            this.PanTitle = new System.Windows.Forms.Panel();
            this.lblCopyTask = new System.Windows.Forms.Label();
            this.txtCopyTaskValue = new System.Windows.Forms.TextBox();
            this.lblSaveAs = new System.Windows.Forms.Label();
            this.txtCopySaveAsValue = new System.Windows.Forms.TextBox();
            this.lblRunAs = new System.Windows.Forms.Label();
            this.txtCopyRunAs = new System.Windows.Forms.TextBox();
            this.lblCopyPassword = new System.Windows.Forms.Label();
            this.txtCOpyPass = new System.Windows.Forms.TextBox();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.PicPageIcon = new System.Windows.Forms.PictureBox();
            this.PanTitle.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PicPageIcon)).BeginInit();
            this.SuspendLayout();
            // 
            // LblTitle
            // 
            this.LblTitle.Location = new System.Drawing.Point(37, 1);
            this.LblTitle.Name = "LblTitle";
            this.LblTitle.Size = new System.Drawing.Size(295, 26);
            this.LblTitle.TabIndex = 0;
            this.LblTitle.Text = "Enter a new name for the Task to be created and also the password for the corresponding user.";
            this.LblTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // PanTitle
            // 
            this.PanTitle.BackColor = System.Drawing.Color.White;
            this.PanTitle.Controls.Add(this.PicPageIcon);
            this.PanTitle.Controls.Add(this.LblTitle);
            this.PanTitle.Dock = System.Windows.Forms.DockStyle.Top;
            this.PanTitle.Location = new System.Drawing.Point(0, 0);
            this.PanTitle.Name = "PanTitle";
            this.PanTitle.Size = new System.Drawing.Size(344, 35);
            this.PanTitle.TabIndex = 37;
            // 
            // lblCopyTask
            // 
            this.lblCopyTask.AutoSize = true;
            this.lblCopyTask.Location = new System.Drawing.Point(12, 48);
            this.lblCopyTask.Name = "lblCopyTask";
            this.lblCopyTask.Size = new System.Drawing.Size(34, 13);
            this.lblCopyTask.TabIndex = 38;
            this.lblCopyTask.Text = "Copy:";
            // 
            // txtCopyTaskValue
            // 
            this.txtCopyTaskValue.Location = new System.Drawing.Point(74, 45);
            this.txtCopyTaskValue.Name = "txtCopyTaskValue";
            this.txtCopyTaskValue.ReadOnly = true;
            this.txtCopyTaskValue.Size = new System.Drawing.Size(258, 20);
            this.txtCopyTaskValue.TabIndex = 39;
            // 
            // lblSaveAs
            // 
            this.lblSaveAs.AutoSize = true;
            this.lblSaveAs.Location = new System.Drawing.Point(11, 76);
            this.lblSaveAs.Name = "lblSaveAs";
            this.lblSaveAs.Size = new System.Drawing.Size(50, 13);
            this.lblSaveAs.TabIndex = 40;
            this.lblSaveAs.Text = "Save As:";
            // 
            // txtCopySaveAsValue
            // 
            this.txtCopySaveAsValue.Location = new System.Drawing.Point(74, 73);
            this.txtCopySaveAsValue.MaxLength = 50;
            this.txtCopySaveAsValue.Name = "txtCopySaveAsValue";
            this.txtCopySaveAsValue.Size = new System.Drawing.Size(258, 20);
            this.txtCopySaveAsValue.TabIndex = 41;
            // 
            // lblRunAs
            // 
            this.lblRunAs.AutoSize = true;
            this.lblRunAs.Location = new System.Drawing.Point(12, 104);
            this.lblRunAs.Name = "lblRunAs";
            this.lblRunAs.Size = new System.Drawing.Size(45, 13);
            this.lblRunAs.TabIndex = 42;
            this.lblRunAs.Text = "Run As:";
            // 
            // txtCopyRunAs
            // 
            this.txtCopyRunAs.Location = new System.Drawing.Point(74, 101);
            this.txtCopyRunAs.Name = "txtCopyRunAs";
            this.txtCopyRunAs.Size = new System.Drawing.Size(258, 20);
            this.txtCopyRunAs.TabIndex = 43;
            // 
            // lblCopyPassword
            // 
            this.lblCopyPassword.AutoSize = true;
            this.lblCopyPassword.Location = new System.Drawing.Point(12, 131);
            this.lblCopyPassword.Name = "lblCopyPassword";
            this.lblCopyPassword.Size = new System.Drawing.Size(56, 13);
            this.lblCopyPassword.TabIndex = 44;
            this.lblCopyPassword.Text = "Password:";
            // 
            // txtCOpyPass
            // 
            this.txtCOpyPass.Location = new System.Drawing.Point(74, 128);
            this.txtCOpyPass.Name = "txtCOpyPass";
            this.txtCOpyPass.PasswordChar = '*';
            this.txtCOpyPass.Size = new System.Drawing.Size(258, 20);
            this.txtCOpyPass.TabIndex = 45;
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(176, 154);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 46;
            this.btnOk.Text = "&OK";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(257, 154);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 47;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // PicPageIcon
            // 
            this.PicPageIcon.BackColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.PicPageIcon.Image = ((System.Drawing.Image)(resources.GetObject("PicPageIcon.Image")));
            this.PicPageIcon.Location = new System.Drawing.Point(7, 3);
            this.PicPageIcon.Name = "PicPageIcon";
            this.PicPageIcon.Size = new System.Drawing.Size(24, 24);
            this.PicPageIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.PicPageIcon.TabIndex = 41;
            this.PicPageIcon.TabStop = false;
            // 
            // CopyAuditTask
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(344, 188);
            this.ControlBox = false;
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.txtCOpyPass);
            this.Controls.Add(this.lblCopyPassword);
            this.Controls.Add(this.txtCopyRunAs);
            this.Controls.Add(this.lblRunAs);
            this.Controls.Add(this.txtCopySaveAsValue);
            this.Controls.Add(this.lblSaveAs);
            this.Controls.Add(this.txtCopyTaskValue);
            this.Controls.Add(this.lblCopyTask);
            this.Controls.Add(this.PanTitle);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CopyAuditTask";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Copy Task";
            this.PanTitle.ResumeLayout(false);
            this.PanTitle.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PicPageIcon)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.ComponentModel.IContainer components = null;
        internal System.Windows.Forms.Label LblTitle;
        internal System.Windows.Forms.Panel PanTitle;
        private System.Windows.Forms.Label lblCopyTask;
        /// <summary>
        /// Holds the source task name, which CopyAll and CreateSchedule read back as the original
        /// name.
        /// </summary>
        private System.Windows.Forms.TextBox txtCopyTaskValue;
        private System.Windows.Forms.Label lblSaveAs;
        /// <summary>
        /// The new task name; because of MaxLength it is at most 50 characters, and it is trimmed
        /// everywhere it is used.
        /// </summary>
        private System.Windows.Forms.TextBox txtCopySaveAsValue;
        private System.Windows.Forms.Label lblRunAs;
        private System.Windows.Forms.TextBox txtCopyRunAs;
        private System.Windows.Forms.Label lblCopyPassword;
        private System.Windows.Forms.TextBox txtCOpyPass;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;
        internal System.Windows.Forms.PictureBox PicPageIcon;
    }


}

/*
 * Copies a saved task under a new name inside a modal dialog, together with its schedule if it has
 * one. The constructor finds the data root from the shared settings file and sets up the error
 * log. The OK handler checks the new name and credentials and builds the source and target folder
 * paths from ExportType and selectedNodeText1. It then copies the folder's files and, when the
 * source has a ScheduleDetails.xml, calls CopyScheduleTask to register a schedule for the copy and
 * rewrite that file. CopyScheduleTask reports a failed registration through the statusTask field,
 * which decides whether the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using MailArchiver;
using System.IO;
using System.Xml.Linq;
using System.Globalization;
using Pelvera.Office.Application.Logging;
using System.Linq;
using PelveraTaskScheduler;
using MailSuite.Support;

namespace MailExport
{
    public partial class CopyTask : System.Windows.Forms.Form
    {
        XmlDetails objXD = new XmlDetails();

        /// <summary>
        /// Root folder under which every "Task Settings\&lt;feature&gt;\&lt;task&gt;" path in this
        /// form is built; set once by the constructor.
        /// </summary>
        string AppFolderLocation = string.Empty;
        /// <summary>
        /// Name of the task being copied. Together with AppFolderLocation and the feature subfolder
        /// it locates the source folder.
        /// </summary>
        string TaskName = string.Empty;
        /// <summary>
        /// Only the exact value "mailexport" turns on the per-feature folder and runner choice
        /// driven by ExportType. Any other value uses the "Mail Export" folder and the PST runner.
        /// </summary>
        string selectedNodeText1 = string.Empty;
        /// <summary>
        /// Reset by btnOk_Click and set to true by CopyScheduleTask when saving the schedule
        /// throws. True keeps the dialog open and shows a warning instead of closing.
        /// </summary>
        bool statusTask = false;

        /// <summary>
        /// Feature key passed by the caller. "export", "manager", "exchg", "audit" and "teams" each
        /// map to their own folder and runner, and any other value falls through to the License
        /// Manager ones.
        /// </summary>
        string ExportType = string.Empty;

        /// <summary>
        /// Creates a new instance of the <see cref="CopyTask" /> class.
        /// </summary>
        /// <param name="_TaskName">Name of the task to copy.</param>
        /// <param name="selectedNodeText">Text of the selected node.</param>
        /// <param name="FeatureType">Feature type of the task.</param>
        public CopyTask(string _TaskName, string selectedNodeText, string FeatureType)
        {
            // Any failure while resolving folders or setting up the log is only logged, so the
            // dialog still opens, possibly with AppFolderLocation empty.
            try
            {
                InitializeComponent();
                ExportType = FeatureType;
                selectedNodeText1 = selectedNodeText;

                txtCopyRunAs.Text = Environment.UserDomainName + "\\" + Environment.UserName;

                TaskName = _TaskName;

                // Shared configuration folder under CommonApplicationData. It is created if absent
                // so the settings.xml lookup below has a valid directory to probe.
                string configPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");

                if (!Directory.Exists(configPath))
                {
                    Directory.CreateDirectory(configPath);
                }
                string settingsPath = string.Format("{0}\\settings.xml", configPath);
                // Without settings.xml the data root falls back to the suite folder under the
                // common (public) Documents folder. CopyScheduleTask repeats this same fallback,
                // so the two stay consistent.
                if (!File.Exists(settingsPath))
                {
                    AppFolderLocation = string.Format("{0}\\{1}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite");
                }
                else
                {
                    XDocument xmlsettingDoc = XDocument.Load(settingsPath);
                    // Every AppdataFolder element is visited and each one that has a Location
                    // child overwrites AppFolderLocation, so the last valid one wins.
                    IEnumerable<XElement> appFolder = xmlsettingDoc.Descendants("AppdataFolder");
                    foreach (var item in appFolder)
                    {
                        try
                        {
                            // If an AppdataFolder element lacks a Location child, Element returns
                            // null and .Value throws. That element is logged and skipped, and the
                            // loop moves on.
                            AppFolderLocation = item.Element("Location").Value;
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeConnector", "EvalSiteRead", ex.Message);
                        }
                    }

                }
                // Makes sure the data root exists so later path building and the Log subfolder
                // have a parent.
                if (!Directory.Exists(AppFolderLocation))
                {
                    Directory.CreateDirectory(AppFolderLocation);
                }

                // The shared error log writer is created and pointed at "<data root>\Log" only
                // after the data root is known. Later WriteToLog calls in this form write there.
                ErrorLog.CreateErrorLogWriter(LogFileType.DailyLogFile);
                ErrorLog.ActiveErrorLogWriter.ProductLongName = "Pelvera Office 365 Management Suite";
                ErrorLog.ActiveErrorLogWriter.ProductName = "Pelvera Office 365 Management Suite " ;
                ErrorLog.ActiveErrorLogWriter.GatewaySignalName = "Pelvera Office 365 Management Suite Gateway";
                ErrorLog.ActiveErrorLogWriter.ProductVersion = "6.3";
                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = AppFolderLocation + "\\Log";
                // Shows the source task name in the read-only Copy box. CopyAll and
                // CopyScheduleTask read the source name back from this box, not from TaskName.
                txtCopyTaskValue.Text = _TaskName;
            }

            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("CopyTask", "Initialize()", ex.Message);
            }
        }

        /// <summary>
        /// Defines the click event for Ok Button.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void btnOk_Click(object sender, EventArgs e)
        {
            // Runs validation, path building, copy and scheduling in one pass. Any unexpected
            // exception, such as a missing source folder during the copy, is logged and the dialog
            // stays open.
            try
            {
                bool isValidTaskName = true;
                // Cleared on every press so a failure from an earlier attempt does not block
                // closing on a later one.
                statusTask = false;

                // The trimmed Save As text becomes a folder and file name, so any character
                // Windows forbids in file names rejects it. For example, "A/B" fails here.
                if (txtCopySaveAsValue.Text.Trim().IndexOfAny(Path.GetInvalidFileNameChars()) != -1)
                {
                    isValidTaskName = false;
                }

                // A dot is also rejected, so a name like "Weekly.Backup" is refused even though it
                // is a legal file name.
                if (txtCopySaveAsValue.Text.Trim().Contains('.'))
                {
                    isValidTaskName = false;
                }

                if (isValidTaskName)
                {
                    // All three fields must be non-blank after trimming. Otherwise the branches
                    // below report only the first blank one, checked in the order Save As, Run As,
                    // Password.
                    if (txtCopySaveAsValue.Text.Trim() != "" && txtCOpyPass.Text.Trim() != "" && txtCopyRunAs.Text.Trim() != "")
                    {
                        // The "mailexport" node picks the feature subfolder from ExportType. Every
                        // other node uses the "Mail Export" folder in the else branch below.
                        if (selectedNodeText1 == "mailexport")
                        {
                            string filePath = string.Empty;
                            string filePath1 = string.Empty;
                            if (ExportType == "export")
                            {
                                 // filePath is the source task folder and filePath1 the new one.
                                 // For example, with data root "D:\Data", ExportType "audit" and
                                 // names "Weekly"/"Monthly", the paths are "D:\Data\Task
                                 // Settings\AuditReports\Weekly" and "...\AuditReports\Monthly".
                                 filePath = string.Format("{0}\\{1}\\{2}\\{3}", AppFolderLocation, "Task Settings", "Mail Export", TaskName);
                                 filePath1 = string.Format("{0}\\{1}\\{2}\\{3}", AppFolderLocation, "Task Settings", "Mail Export", txtCopySaveAsValue.Text.Trim());
                            }
                            else if (ExportType == "manager")
                            {
                                filePath = string.Format("{0}\\{1}\\{2}\\{3}", AppFolderLocation, "Task Settings", "Office365Manager", TaskName);
                                filePath1 = string.Format("{0}\\{1}\\{2}\\{3}", AppFolderLocation, "Task Settings", "Office365Manager", txtCopySaveAsValue.Text.Trim());
                            }
                            else if (ExportType == "exchg")
                            {
                                filePath = string.Format("{0}\\{1}\\{2}\\{3}", AppFolderLocation, "Task Settings", "ExchgOnlineReporter", TaskName);
                                filePath1 = string.Format("{0}\\{1}\\{2}\\{3}", AppFolderLocation, "Task Settings", "ExchgOnlineReporter", txtCopySaveAsValue.Text.Trim());
                            }
                            else if (ExportType == "audit")
                            {
                                filePath = string.Format("{0}\\{1}\\{2}\\{3}", AppFolderLocation, "Task Settings", "AuditReports", TaskName);
                                filePath1 = string.Format("{0}\\{1}\\{2}\\{3}", AppFolderLocation, "Task Settings", "AuditReports", txtCopySaveAsValue.Text.Trim());
                            }
                            else if (ExportType == "teams")
                            {
                                filePath = string.Format("{0}\\{1}\\{2}\\{3}", AppFolderLocation, "Task Settings", "TeamsReports", TaskName);
                                filePath1 = string.Format("{0}\\{1}\\{2}\\{3}", AppFolderLocation, "Task Settings", "TeamsReports", txtCopySaveAsValue.Text.Trim());
                            }
                            else
                            {
                                filePath = string.Format("{0}\\{1}\\{2}\\{3}", AppFolderLocation, "Task Settings", "License Manager", TaskName);
                                filePath1 = string.Format("{0}\\{1}\\{2}\\{3}", AppFolderLocation, "Task Settings", "License Manager", txtCopySaveAsValue.Text.Trim());
                            }
                            // A task counts as existing when a folder with the new name already
                            // exists under the same feature. Nothing is copied and the dialog
                            // stays open for another name.
                            bool val = taskExists(filePath1);
                            if (val == true)
                            {
                                MessageBox.Show("Task with the same name already exists. Create a task with an unique name", "Create Task", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                            else
                            {

                                if (!Directory.Exists(filePath1))
                                {
                                    Directory.CreateDirectory(filePath1);
                                }

                                // Copies the source folder's top-level files into the new folder,
                                // renaming the file named after the source task.
                                Copy(filePath, filePath1);
                                string target_Xml = string.Empty;
                                // Builds the path of the source task's ScheduleDetails.xml. The
                                // same file name sits in the copied folder too, because CopyAll
                                // copies it unchanged.
                                if (ExportType == "export")
                                {
                                    target_Xml = string.Format("{0}\\{1}\\{2}\\{3}\\{4}.xml", AppFolderLocation, "Task Settings", "Mail Export", TaskName, "ScheduleDetails");
                                }
                                else if (ExportType == "exchg")
                                {
                                    target_Xml = string.Format("{0}\\{1}\\{2}\\{3}\\{4}.xml", AppFolderLocation, "Task Settings", "ExchgOnlineReporter", TaskName, "ScheduleDetails");
                                }
                                else if (ExportType == "manager")
                                {
                                    target_Xml = string.Format("{0}\\{1}\\{2}\\{3}\\{4}.xml", AppFolderLocation, "Task Settings", "Office365Manager", TaskName, "ScheduleDetails");
                                }
                                else if (ExportType == "audit")
                                {
                                    target_Xml = string.Format("{0}\\{1}\\{2}\\{3}\\{4}.xml", AppFolderLocation, "Task Settings", "AuditReports", TaskName, "ScheduleDetails");
                                }
                                else if (ExportType == "teams")
                                {
                                    target_Xml = string.Format("{0}\\{1}\\{2}\\{3}\\{4}.xml", AppFolderLocation, "Task Settings", "TeamsReports", TaskName, "ScheduleDetails");
                                }
                                else
                                {
                                    target_Xml = string.Format("{0}\\{1}\\{2}\\{3}\\{4}.xml", AppFolderLocation, "Task Settings", "License Manager", TaskName, "ScheduleDetails");
                                }

                                // Only tasks that already have a schedule file get a new scheduled
                                // task. An unscheduled task is copied as plain files and the
                                // dialog closes.
                                if (File.Exists(target_Xml))
                                {
                                    CopyScheduleTask(txtCopySaveAsValue.Text.Trim());
                                }

                                // statusTask is true only when CopyScheduleTask failed to save the
                                // schedule. The copied folder is then already in place, and the
                                // dialog stays open with a warning.
                                if (!statusTask)
                                {
                                    Close();
                                }
                                else
                                {
                                    MessageBox.Show("Scheduled task with the same already exists in Task Scheduler. Provide a different name to save this task.", "Task Scheduler", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                }

                            }
                        }
                        else
                        {
                            // Non-"mailexport" nodes always read and write under "Mail Export",
                            // whatever ExportType holds.
                            string filePath = string.Format("{0}\\{1}\\{2}\\{3}", AppFolderLocation, "Task Settings", "Mail Export", TaskName);
                            string filePath1 = string.Format("{0}\\{1}\\{2}\\{3}", AppFolderLocation, "Task Settings", "Mail Export", txtCopySaveAsValue.Text.Trim());
                            // Same sequence as the branch above: duplicate-folder check, copy,
                            // optional schedule copy, then close unless scheduling failed.
                            bool val = taskExists(filePath1);
                            if (val == true)
                            {
                                MessageBox.Show("Task with the same name already exists. Create a task with an unique name", "Create Task", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                            else
                            {

                                if (!Directory.Exists(filePath1))
                                {
                                    Directory.CreateDirectory(filePath1);
                                }

                                Copy(filePath, filePath1);
                                string target_Xml = string.Format("{0}\\{1}\\{2}\\{3}\\{4}.xml", AppFolderLocation, "Task Settings", "Mail Export", TaskName, "ScheduleDetails");
                                if (File.Exists(target_Xml))
                                {
                                    CopyScheduleTask(txtCopySaveAsValue.Text.Trim());
                                }
                                if (!statusTask)
                                {
                                    Close();
                                }
                                else
                                {
                                    MessageBox.Show("Scheduled task with the same already exists in Task Scheduler. Provide a different name to save this task.", "Task Scheduler", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                }

                            }
                        }
                    }
                    else if (txtCopySaveAsValue.Text.Trim() == "")
                    {
                        // Reached only when one of the three fields is blank after trimming. These
                        // checks run in order, so a blank Save As is reported even if the password
                        // is blank too.
                        MessageBox.Show("Save As value cannot be empty", "Copy Task", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    else if (txtCopyRunAs.Text.Trim() == "")
                    {
                        MessageBox.Show("User Name field cannot be empty", "Copy Task", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    else if (txtCOpyPass.Text.Trim() == "")
                    {
                        MessageBox.Show("Password field cannot be empty", "Copy Task", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
                else
                {
                     // Covers both rejections above, forbidden file-name characters and a dot.
                     MessageBox.Show("Task name contains some special characters. Remove them and click OK to save the Task", "Task", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("CopyTask", "btnOk_Click()", ex.Message);
            }
        }

        /// <summary>
        /// Defines the click event for cancel button.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Closes without copying anything. The designer turns off the control box, so this
            // button and a successful OK are the only ways to close the dialog.
            this.Close();
        }
        /// <summary>
        /// Checks whether the given task exists or not.
        /// </summary>
        /// <param name="filePath">Task with  path.</param>
        /// <returns>
        /// Returns true if task exists.Else returns false if task does not exists.
        /// </returns>
        public bool taskExists(string filePath)
        {

            // Checks only for a directory, so a plain file at that path gives false.
            if (System.IO.Directory.Exists(filePath))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Registers a scheduled task for the copy named objTaskName. It rebuilds the source's
        /// first trigger, runner and the credentials from the dialog, then saves the schedule and
        /// writes a fresh ScheduleDetails.xml into the new task folder. It runs only after the
        /// folder copy, because the new folder must exist for the XML to be written.
        /// </summary>
        private void CopyScheduleTask(string objTaskName)
        {
            string filePath = string.Empty;

            string TaskFoldLocation = string.Empty;
            // Resolves the data root again on its own, instead of using AppFolderLocation, with
            // the same settings.xml and Documents fallback rules as the constructor.
            string configPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");

            if (!Directory.Exists(configPath))
            {
                Directory.CreateDirectory(configPath);
            }
            string settingsPath = string.Format("{0}\\settings.xml", configPath);
            if (!File.Exists(settingsPath))
            {
                // TaskFoldLocation is the feature folder that holds task folders. Only it is
                // passed on, to CreateScheduleSettingsXMLFile, which appends the new task name.
                if (selectedNodeText1 == "mailexport")
                {
                    if (ExportType == "export")
                    {
                        filePath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "Mail Export", txtCopyTaskValue.Text.Trim(), "ScheduleDetails", ".xml");
                        TaskFoldLocation = string.Format("{0}\\{1}\\{2}\\{3}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "Mail Export");
                    }
                    else if (ExportType == "manager")
                    {
                        filePath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "Office365Manager", txtCopyTaskValue.Text.Trim(), "ScheduleDetails", ".xml");
                        TaskFoldLocation = string.Format("{0}\\{1}\\{2}\\{3}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "Office365Manager");
                    }
                    else if (ExportType == "exchg")
                    {
                        filePath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "ExchgOnlineReporter", txtCopyTaskValue.Text.Trim(), "ScheduleDetails", ".xml");
                        TaskFoldLocation = string.Format("{0}\\{1}\\{2}\\{3}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "ExchgOnlineReporter");
                    }
                    else if (ExportType == "audit")
                    {
                        filePath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "AuditReports", txtCopyTaskValue.Text.Trim(), "ScheduleDetails", ".xml");
                        TaskFoldLocation = string.Format("{0}\\{1}\\{2}\\{3}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "AuditReports");
                    }
                    else if (ExportType == "teams")
                    {
                        filePath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "TeamsReports", txtCopyTaskValue.Text.Trim(), "ScheduleDetails", ".xml");
                        TaskFoldLocation = string.Format("{0}\\{1}\\{2}\\{3}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "TeamsReports");
                    }
                    else
                    {
                        filePath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "License Manager", txtCopyTaskValue.Text.Trim(), "ScheduleDetails", ".xml");
                        TaskFoldLocation = string.Format("{0}\\{1}\\{2}\\{3}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "License Manager");
                    }
                }
                else
                {
                    // Non-"mailexport" nodes always use the "Mail Export" feature folder, matching
                    // the copy in btnOk_Click.
                    filePath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "Mail Export", txtCopyTaskValue.Text.Trim(), "ScheduleDetails", ".xml");
                    TaskFoldLocation = string.Format("{0}\\{1}\\{2}\\{3}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "Mail Export");
                }
            }
            else
            {
                XDocument xmlsettingDoc = XDocument.Load(settingsPath);
                IEnumerable<XElement> appFolder = xmlsettingDoc.Descendants("AppdataFolder");
                // As in the constructor, the last AppdataFolder with a Location child decides the
                // paths. An element without Location is logged and skipped.
                foreach (var item in appFolder)
                {
                    try
                    {
                        if (selectedNodeText1 == "mailexport")
                        {
                            if (ExportType == "export")
                            {
                                filePath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}{5}", item.Element("Location").Value, "Task Settings", "Mail Export", txtCopyTaskValue.Text.Trim(), "ScheduleDetails", ".xml");
                                TaskFoldLocation = string.Format("{0}\\{1}\\{2}", item.Element("Location").Value, "Task Settings", "Mail Export");
                            }
                            else if (ExportType == "manager")
                            {
                                filePath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}{5}", item.Element("Location").Value, "Task Settings", "Office365Manager", txtCopyTaskValue.Text.Trim(), "ScheduleDetails", ".xml");
                                TaskFoldLocation = string.Format("{0}\\{1}\\{2}", item.Element("Location").Value, "Task Settings", "Office365Manager");
                            }
                            else if (ExportType == "exchg")
                            {
                                filePath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}{5}", item.Element("Location").Value, "Task Settings", "ExchgOnlineReporter", txtCopyTaskValue.Text.Trim(), "ScheduleDetails", ".xml");
                                TaskFoldLocation = string.Format("{0}\\{1}\\{2}", item.Element("Location").Value, "Task Settings", "ExchgOnlineReporter");
                            }
                            else if (ExportType == "audit")
                            {
                                filePath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}{5}", item.Element("Location").Value, "Task Settings", "AuditReports", txtCopyTaskValue.Text.Trim(), "ScheduleDetails", ".xml");
                                TaskFoldLocation = string.Format("{0}\\{1}\\{2}", item.Element("Location").Value, "Task Settings", "AuditReports");
                            }
                            else if (ExportType == "teams")
                            {
                                filePath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}{5}", item.Element("Location").Value, "Task Settings", "TeamsReports", txtCopyTaskValue.Text.Trim(), "ScheduleDetails", ".xml");
                                TaskFoldLocation = string.Format("{0}\\{1}\\{2}", item.Element("Location").Value, "Task Settings", "TeamsReports");
                            }
                            else
                            {
                                filePath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}{5}", item.Element("Location").Value, "Task Settings", "License Manager", txtCopyTaskValue.Text.Trim(), "ScheduleDetails", ".xml");
                                TaskFoldLocation = string.Format("{0}\\{1}\\{2}", item.Element("Location").Value, "Task Settings", "License Manager");
                            }
                        }
                        else
                        {
                            filePath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}{5}", item.Element("Location").Value, "Task Settings", "Mail Export", txtCopyTaskValue.Text.Trim(), "ScheduleDetails", ".xml");
                            TaskFoldLocation = string.Format("{0}\\{1}\\{2}", item.Element("Location").Value, "Task Settings", "Mail Export");
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("CopyTask", "AppDataFolderRead", ex.Message);
                    }
                }

            }

            ScheduleTaskSettings objscheduletasksettings, objLoaded, MailExportScheduleSettings;
            objscheduletasksettings = new ScheduleTaskSettings();
            objLoaded = new ScheduleTaskSettings();
            // Reads the source task's stored schedule by its name from the read-only Copy box.
            // Only its first trigger is used below.
            objLoaded = objscheduletasksettings.LoadScheduleSettings(txtCopyTaskValue.Text.Trim());
            MailExportScheduleSettings = new ScheduleTaskSettings();

            ScheduleTaskAction mailxporttaskrunnerclass = new ScheduleTaskAction();
            // The runner receives the new task name, quoted, as its only argument. For "My Task"
            // the argument is "\"My Task\"", so names with spaces stay one argument.
            string objargumentString = MailSuite.Support.Common.DoubleQuoted(objTaskName);
            mailxporttaskrunnerclass.ScheduleTaskRunnerArguments = objargumentString;
            try
            {
                // The executable registered as the action sits next to the running application and
                // is picked like the folders: by ExportType under "mailexport", else the PST
                // runner.
                if (selectedNodeText1 == "mailexport")
                {
                    if (ExportType == "export")
                    {
                        mailxporttaskrunnerclass.ScheduleTaskRunnerAbsolutePath = Application.StartupPath + "\\TaskRunner.exe";
                    }
                    else if (ExportType == "exchg")
                    {
                        mailxporttaskrunnerclass.ScheduleTaskRunnerAbsolutePath = Application.StartupPath + "\\ExchgTaskRunner.exe";
                    }
                    else if (ExportType == "manager")
                    {
                        mailxporttaskrunnerclass.ScheduleTaskRunnerAbsolutePath = Application.StartupPath + "\\ManagerTaskRunner.exe";
                    }
                    else if (ExportType == "audit")
                    {
                        mailxporttaskrunnerclass.ScheduleTaskRunnerAbsolutePath = Application.StartupPath + "\\AuditTaskRunner.exe";
                    }
                    else if (ExportType == "teams")
                    {
                        mailxporttaskrunnerclass.ScheduleTaskRunnerAbsolutePath = Application.StartupPath + "\\TeamsTaskRunner.exe";
                    }
                    else
                    {
                        mailxporttaskrunnerclass.ScheduleTaskRunnerAbsolutePath = Application.StartupPath + "\\LicTaskRunner.exe";
                    }
                }
                else
                {
                   mailxporttaskrunnerclass.ScheduleTaskRunnerAbsolutePath = Application.StartupPath + "\\PSTTaskRunner.exe";
                }


                MailExportScheduleSettings.ScheduleTaskName = objTaskName;

                // The new schedule runs as the account and password typed in the dialog, not the
                // ones stored with the source task.
                MailExportScheduleSettings.UserName = txtCopyRunAs.Text.Trim();
                MailExportScheduleSettings.Password = txtCOpyPass.Text.Trim();
                MailExportScheduleSettings.EnableSchedule = true;

                ScheduleTrigger objscheduletrigger;
                objscheduletrigger = new ScheduleTrigger();

                objscheduletrigger.EnableSchedule = true;
                string selectedDay = null;

                MailExportScheduleSettings.Actions = new List<ScheduleTaskAction>();
                MailExportScheduleSettings.Actions.Add(mailxporttaskrunnerclass);
                // Copies only the fields that matter for each run type from the source's first
                // trigger. If the source has no triggers, this index throws. The outer catch only
                // logs that, statusTask stays false, and the dialog closes without a schedule.
                switch (objLoaded.Triggers[0].ScheduleRunType)
                {
                    case ScheduleTaskRunType.Daily:

                        objscheduletrigger.ScheduleRunType = ScheduleTaskRunType.Daily;
                        objscheduletrigger.DaysInterval = objLoaded.Triggers[0].DaysInterval;
                        objscheduletrigger.StartDateTime = objLoaded.Triggers[0].StartDateTime;
                        break;
                    case ScheduleTaskRunType.Weekly:

                        objscheduletrigger.ScheduleRunType = ScheduleTaskRunType.Weekly;
                        objscheduletrigger.StartDateTime = objLoaded.Triggers[0].StartDateTime;
                        objscheduletrigger.WeeksInterval = objLoaded.Triggers[0].WeeksInterval;

                        selectedDay = string.Empty;
                        // Weekdays are kept only when present and are upper-cased, for example
                        // "mon,fri" becomes "MON,FRI". An empty value leaves the new trigger's
                        // default in place.
                        selectedDay = objLoaded.Triggers[0].SelectedWeekDays;

                        if (!string.IsNullOrEmpty(selectedDay))
                        {
                            objscheduletrigger.SelectedWeekDays = selectedDay.ToUpper();
                        }

                        break;
                    case ScheduleTaskRunType.Monthly:
                        objscheduletrigger.ScheduleRunType = ScheduleTaskRunType.Monthly;
                        objscheduletrigger.DaysOfMonth = objLoaded.Triggers[0].DaysOfMonth;
                        objscheduletrigger.StartDateTime = objLoaded.Triggers[0].StartDateTime;
                        objscheduletrigger.SelectedMonths = objLoaded.Triggers[0].SelectedMonths;

                        break;
                    case ScheduleTaskRunType.Once:
                        objscheduletrigger.ScheduleRunType = ScheduleTaskRunType.Once;
                        // The one-time start is passed through Convert.ToDateTime using the
                        // current culture.
                        objscheduletrigger.StartDateTime = Convert.ToDateTime(objLoaded.Triggers[0].StartDateTime, System.Globalization.CultureInfo.CurrentCulture);
                        break;
                    case ScheduleTaskRunType.AtLogon:
                        // Logon and startup triggers need no time fields, so only the run type is
                        // carried over.
                        objscheduletrigger.ScheduleRunType = ScheduleTaskRunType.AtLogon;
                        
                        break;
                    case ScheduleTaskRunType.AtStartUp:
                        objscheduletrigger.ScheduleRunType = ScheduleTaskRunType.AtStartUp;
                    
                        break;
                    case ScheduleTaskRunType.UserIdle:
                        objscheduletrigger.ScheduleRunType = ScheduleTaskRunType.UserIdle;
                        objscheduletrigger.StartDateTime = objLoaded.Triggers[0].StartDateTime;
                        objscheduletrigger.IdleInterval = objLoaded.Triggers[0].IdleInterval;
                        // Idle triggers also set task-level idle settings. The interval is stored
                        // as text with a unit, so 10 becomes "10 Minutes".
                        MailExportScheduleSettings.IsRunOnIdleOnly = true;
                        MailExportScheduleSettings.IdleInterval = objLoaded.Triggers[0].IdleInterval + " Minutes";
                        break;
                }

                // A failure here is the one that sets statusTask, so btnOk_Click keeps the dialog
                // open and warns about a clashing scheduled task. Failures earlier in this method
                // are only logged.
                try
                {
                    string target = string.Empty;
                    MailExportScheduleSettings.Triggers = new List<ScheduleTrigger>();
                    MailExportScheduleSettings.Triggers.Add(objscheduletrigger);
                    // Saves the assembled schedule settings first. The XML snapshot below is
                    // written only if this call returns without throwing.
                    MailExportScheduleSettings.SaveSettings(ref target);
                    CreateScheduleSettingsXMLFile(MailExportScheduleSettings, TaskFoldLocation, objTaskName);
                }
                catch (Exception ex)
                {
                    statusTask = true;
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("ScheduleCreation", "CreateSchedule", ex.Message);
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ScheduleCreation", "CreateSchedule", ex.Message);
            }
        }

        /// <summary>
        /// Method to save the task scheduler settings to "ScheduleDetails.xml"
        /// </summary>
        private void CreateScheduleSettingsXMLFile(ScheduleTaskSettings objScheduleTaskSettings, string objOfficeTool, string taskName)
        {
            // Writes the schedule settings to "<feature folder>\<task>\ScheduleDetails.xml". Every
            // failure is logged and swallowed, so the caller never sees an error from here.
            try
            {
                string objXmlFileName = objOfficeTool + "\\" + taskName + "\\ScheduleDetails.xml";
                try
                {
                    // Removes the ScheduleDetails.xml that CopyAll copied from the source, so the
                    // file reflects the new task. If the delete fails, this is logged and writing
                    // still goes ahead.
                    if (File.Exists(objXmlFileName))
                    {
                        File.Delete(objXmlFileName);
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("copytask", "ScheduleSettingsXml", ex.Message);
                }
                // Creates the task folder if needed, so the write also works when the folder is
                // missing.
                if (!Directory.Exists(string.Format("{0}\\{1}", objOfficeTool, taskName)))
                {
                    Directory.CreateDirectory(string.Format("{0}\\{1}", objOfficeTool, taskName));
                }

                objScheduleTaskSettings.SaveTaskSettingsToXMLFile(objXmlFileName);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("copytask", "ScheduleSettingsXml", ex.Message);
            }

        }

        /// <summary>
        /// Returns the week count selected.
        /// </summary>
        /// <param name="strWeekSelected">Week Selected</param>
        /// <returns>Configured week numeric value</returns>
        private int getWeekCount(string strWeekSelected)
        {
            // Case-insensitive, so "ThirdWeek" and "thirdweek" both give 2. An unrecognised name
            // gives 0, the same as "firstweek", and a null argument throws.
            switch (strWeekSelected.ToLower())
            {
                case "firstweek":
                    return 0;
                case "secondweek":
                    return 1;
                case "thirdweek":
                    return 2;
                case "fourthweek":
                    return 3;
                case "lastweek":
                    return 4;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Returns the day count according to the day given.
        /// </summary>
        /// <param name="dayname">day</param>
        /// <returns>numeric value of day</returns>
        private int getDayCount(string dayname)
        {
            // Case-insensitive mapping of day names. An unrecognised name gives 0, the same as
            // "monday", and a null argument throws.
            switch (dayname.ToLower())
            {
                case "monday":
                    return 0;
                case "tuesday":
                    return 1;
                case "wednesday":
                    return 2;
                case "thursday":
                    return 3;
                case "friday":
                    return 5;
                case "saturday":
                    return 6;
                case "sunday":
                    return 7;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Copies the specified source directory.
        /// </summary>
        /// <param name="sourceDirectory">The source directory.</param>
        /// <param name="targetDirectory">The target directory.</param>
        public void Copy(string sourceDirectory, string targetDirectory)
        {
            // Wraps both paths and delegates. A source folder that does not exist only fails
            // later, inside CopyAll, when its files are listed.
            DirectoryInfo diSource = new DirectoryInfo(sourceDirectory);
            DirectoryInfo diTarget = new DirectoryInfo(targetDirectory);

            CopyAll(diSource, diTarget);
        }

        /// <summary>
        /// Copies All.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="target">The target.</param>
        public void CopyAll(DirectoryInfo source, DirectoryInfo target)
        {
            // Creates the target if needed, then copies only the files directly inside the source.
            // Subfolders and their contents are not copied.
            if (Directory.Exists(target.FullName) == false)
            {
                Directory.CreateDirectory(target.FullName);
            }

            // Files that already exist in the target are overwritten because CopyTo is called with
            // overwrite set to true.
            foreach (FileInfo fi in source.GetFiles())
            {
                // The source and new names come from the dialog's text boxes, not from the
                // parameters. For source "Weekly" and new "Monthly", "Weekly.xml" is copied as
                // "Monthly.xml", while "ScheduleDetails.xml" keeps its name.
                if (fi.Name == txtCopyTaskValue.Text.Trim() + ".xml")
                {
                    fi.CopyTo(Path.Combine(target.ToString(), txtCopySaveAsValue.Text.Trim() + ".xml"), true);
                }
                else
                {
                    fi.CopyTo(Path.Combine(target.ToString(), fi.Name), true);

                }
            }
        }
    }
}

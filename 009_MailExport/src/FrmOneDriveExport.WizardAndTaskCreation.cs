/*
 * Runs a tabbed wizard that collects users, a OneDrive target, credentials and documents, then
 * saves those choices as an export task on disk and either schedules it or starts it at once. Back
 * and Next move through the cfg_selection tabs, and Next only advances when CheckTab accepts the
 * current tab. Finish checks the task name and export location, then TaskCreation calls
 * TempTaskCreation to write the task files before it schedules the task or launches
 * TaskRunner.exe. The task folder is read from the AppdataFolder Location in settings.xml, with a
 * public documents path used when that file is missing. Document choices live in the tree view
 * until validatedocument flattens them into doccheckedNodes, which TempTaskCreation later writes
 * out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Xml.Serialization;

using PelveraTaskScheduler;

using Pelvera.Office.Application.Logging;

using MailSuite.Support;

using SPOnlineReporter;


namespace MailExport
{
    public partial class FrmOneDriveExport : Form
    {
        /// <summary>
        /// Gets the base folder for application data. If settings.xml is missing from the common
        /// application data config folder, a fixed folder under the public documents folder is
        /// used; otherwise the Location of the AppdataFolder elements is used. The chosen folder is
        /// created if absent. Errors are logged and whatever value was reached is returned, which
        /// is an empty string when nothing was assigned.
        /// </summary>
        public static string getLogFOlder()
        {
            string logFolder = string.Empty;
            try
            {
                // The config folder is created first so the settings file path below always has a
                // parent directory, even on a machine where nothing has been saved yet.
                string downLoadLocation = string.Format(@"{0}\{1}\{2}\{3}\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!Directory.Exists(downLoadLocation))
                {
                    Directory.CreateDirectory(downLoadLocation);
                }
                string filepath = string.Format(@"{0}\settings.xml", downLoadLocation);
                if (!File.Exists(filepath))
                {
                    logFolder = string.Format(@"{0}\{1}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite");
                }
                else
                {
                    XDocument xdoc1 = XDocument.Load(filepath);

                    // Every AppdataFolder element overwrites logFolder in document order, so the
                    // last one decides; with no such element logFolder stays empty.
                    System.Collections.Generic.IEnumerable<XElement> loginfo = xdoc1.Descendants("AppdataFolder");

                    foreach (XElement item in loginfo)
                    {
                        try
                        {
                            // An AppdataFolder without a Location child makes Element return null,
                            // so reading Value throws; that is logged and the loop keeps the
                            // previous value.
                            logFolder = item.Element("Location").Value;
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmOneDriveExport", "EvalSiteRead", ex.Message);
                        }
                    }
                }
                // The resolved folder is created here so callers such as LoadCacheSettings can
                // build file paths beneath it without checking again.
                if (!Directory.Exists(logFolder))
                {
                    Directory.CreateDirectory(logFolder);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmOneDriveExport", "getlogfolder()", ex.Message);
            }
            return logFolder;
        }

        /// <summary>
        /// Back handler: steps one tab back without validating anything, then sets the buttons for
        /// the new position. The first tab disables Back and Finish, enables Next and shows PIyE1.
        /// Middle tabs enable Back and Next and disable Finish.
        /// </summary>
        private void btnBack_Click(object sender, EventArgs e)
        {
            cfg_selection.SelectedIndex--;

            btn_back.Enabled = true;

            if (cfg_selection.SelectedIndex == cfg_selection.TabCount - 1)
            {
                btn_next.Enabled = false;
                btn_finish.Enabled = true;
                btn_back.Enabled = true;
            }
            else if (cfg_selection.SelectedIndex == 0)
            {
                PIyE1.Visible = true;
                btn_finish.Enabled = false;
                btn_back.Enabled = false;
                btn_next.Enabled = true;
            }
            else
            {
                btn_finish.Enabled = false;
                btn_back.Enabled = true;
                btn_next.Enabled = true;
            }
            // The banner is refreshed from the new index so its text matches the tab now showing.
            SetBannerText(cfg_selection.SelectedIndex);
        }

        /// <summary>
        /// Awaits CheckTab for the tab being left and advances only on true; on false the tab and
        /// buttons stay as they are. Exceptions, including those after the await, are caught and
        /// logged here because an async void handler would otherwise raise them on the UI thread.
        /// </summary>
        private async void btnNext_Click(object sender, EventArgs e)
        {
            try
            {
                if (await CheckTab(cfg_selection.SelectedIndex))
                {
                    cfg_selection.SelectedIndex++;
                    btn_next.Enabled = true;

                    // The next button is disabled on the last tab and finish becomes available.
                    // Other tabs keep finish disabled.
                    if (cfg_selection.SelectedIndex == cfg_selection.TabCount - 1)
                    {
                        btn_next.Enabled = false;
                        btn_back.Enabled = true;
                        btn_finish.Enabled = true;
                    }
                    else
                    {
                        btn_back.Enabled = true;
                        btn_finish.Enabled = false;
                    }
                    SetBannerText(cfg_selection.SelectedIndex);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmOneDriveExport", "NextButton", ex.Message);
            }
        }

        /// <summary>
        /// Validation keyed by tab index. Tab 0 needs at least one checked user. Tab 1 needs an
        /// absolute http or https URL when a specific OneDrive is chosen. Tab 2 defers to
        /// IsCredentialAvailable. Tab 4 rebuilds the selected document list. Any other index
        /// passes. If an exception is caught here, the method returns whatever status held at that
        /// point.
        /// </summary>
        private async Task<bool> CheckTab(int tabIndex)
        {
            bool status = false;
            try
            {
                // Status starts as true so that tabs without a rule, and the selected-users case
                // on tab 1, pass by default.
                status = true;
                if (tabIndex == 0)
                {
                    if (lvw_users.CheckedItems.Count == 0)
                    {
                        status = false;
                        MessageBox.Show("Select atleast one user to continue", "User Selection", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                }
                else if (tabIndex == 1)
                {
                    if (rbSpecificOd.Checked)
                    {
                        if (cmb_specificOD.Text.Trim() == "")
                        {
                            MessageBox.Show("PLease provide OneDrive URL using the URL picker", "OneDrive Url not configured", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            status = false;
                        }
                        else
                        {
                            try
                            {
                                Uri result;
                                status = (Uri.TryCreate(cmb_specificOD.Text.Trim(), UriKind.Absolute, out result)
                                && (result.Scheme == Uri.UriSchemeHttp || result.Scheme == Uri.UriSchemeHttps));

                                if (status == false)
                                {
                                    MessageBox.Show("OneDrive Url is not in acceptable format. PLease provide OneDrive URL using the URL picker", "Invalid Url", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog("OneDriveExport", "checktab", ex.Message);
                            }
                        }
                    }
                    else if (radSelectedUsers.Checked)
                    {

                        // Selected-users mode needs no URL, because the user roots are built from
                        // the checked list items instead.
                        status = true;
                    }
                }
                else if (tabIndex == 2)
                {
                    // Returns the credential result directly, so tab 2's outcome comes from
                    // IsCredentialAvailable alone and not from the shared status variable.
                    bool isValidated = await IsCredentialAvailable();
                    return isValidated;
                }
                else if (tabIndex == 4)
                {
                    // validatedocument also rebuilds doccheckedNodes from the tree, and that
                    // rebuilt list is what TempTaskCreation writes to SelectedDocuments.xml.
                    status = validatedocument();

                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(className, "CheckTab", ex.Message);
            }
            return status;
        }

        /// <summary>
        /// Finish handler: checks, in order, a non-empty name, a name with no invalid file-name
        /// characters and no dot, and a non-empty export location. It shows the message for the
        /// first check that fails. Example: "Weekly.Backup" is rejected for its dot, while "Weekly
        /// Backup" passes. The name later becomes a folder name, a file name and the TaskRunner
        /// argument.
        /// </summary>
        private void btnFinish_Click(object sender, EventArgs e)
        {
            try
            {
                string taskName = txt_taskName.Text.Trim();
                if (taskName == "")
                {
                    MessageBox.Show("Task Name cannot be empty", "Task", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                else if (taskName.IndexOfAny(Path.GetInvalidFileNameChars()) != -1 || taskName.Contains('.'))
                {
                    MessageBox.Show("Task name contains some special characters. Remove them and click Finish to save the task", "Create Task", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                else if (txtExportLocation.Text.Trim() == "")
                {
                    MessageBox.Show("Export location cannot be empty", "Report Export", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                else
                {
                    // A nonzero ExportMailBoxLimit only triggers an informational message; task
                    // creation still goes ahead.
                    if (Valuestore.ExportMailBoxLimit != 0)
                    {
                        MessageBox.Show(string.Format("This {0} version will export only the contents of {1} user(s)", Valuestore.gstrLicenseType, Valuestore.ExportMailBoxLimit), "Evaluation limit", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                    // TaskCreation closes the form itself on success, so nothing follows this
                    // call.
                    TaskCreation();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(className, "btnFinish_Click", ex.Message);
            }
        }

        /// <summary>
        /// Two paths. With scheduling chosen, credentials are requested, the task files are saved
        /// and a schedule is created; the form then closes unless scheduleFailed is set while
        /// creating a new task. Otherwise the task files are saved, any old schedule is removed in
        /// edit mode, and TaskRunner.exe is started with the task name. If saving returns false,
        /// the form stays open.
        /// </summary>
        private void TaskCreation()
        {
            try
            {
                // Cleared before each attempt so a value left by an earlier Finish click isn't
                // read after the CreateSchedule call below.
                scheduleFailed = false;
                if (rbtn_scheduleTask.Checked)
                {
                    ScheduleTaskCredentials credentialsForm = new ScheduleTaskCredentials();
                    credentialsForm.StartPosition = FormStartPosition.CenterScreen;
                    credentialsForm.ShowDialog();
                    if (credentialsForm.DialogResult == DialogResult.OK)
                    {
                        // The task files are written before the schedule is created, so
                        // CreateSchedule runs against a task whose definition is already on disk.
                        bool isSaved = TempTaskCreation();
                        if (isSaved)
                        {
                            CreateSchedule(txt_taskName.Text.Trim(), credentialsForm.taskUser, credentialsForm.taskPass);
                            // In edit mode the form closes even when scheduleFailed is set, so the
                            // duplicate-name message appears only when creating a new task.
                            if (!scheduleFailed || isEditMode)
                            {
                                Close();
                            }
                            else
                            {
                                MessageBox.Show("Scheduled task with the same already exists in Task Scheduler. Provide a different name to save this task.", "Task Scheduler", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            }
                        }
                    }
                    else if (credentialsForm.DialogResult == DialogResult.Cancel)
                    {
                        // A cancelled credential prompt returns without writing anything and
                        // leaves the wizard open.
                        credentialsForm.Close();
                    }
                }
                else
                {
                    bool isSaved = TempTaskCreation();
                    if (isSaved)
                    {
                        if (isEditMode)
                        {
                            // When an edited task is switched to run now, its stored schedule file
                            // and the scheduler entry with the same name are removed first.
                            CheckScheduleExists();
                        }
                        // The runner is looked up beside the running executable. The name is
                        // wrapped in double quotes so a name with spaces, such as Weekly Export,
                        // reaches it as one argument.
                        Process.Start(Application.StartupPath + "\\TaskRunner.exe", "\"" + txt_taskName.Text.Trim() + "\"");
                        Close();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(className, "taskcreation", ex.Message);
            }
        }

        /// <summary>
        /// Finds the task folder the same way TempTaskCreation does. If &lt;task
        /// folder&gt;\&lt;task name&gt;\ScheduleDetails.xml exists, it deletes that file and then
        /// deletes the scheduler task with the same name. When the file is absent, the scheduler is
        /// not touched.
        /// </summary>
        private void CheckScheduleExists()
        {
            string methodName = "CheckScheduleExists";
            try
            {
                string taskFolder = string.Empty;
                string configFolder = string.Format(@"{0}\{1}\{2}\{3}\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!Directory.Exists(configFolder))
                {
                    Directory.CreateDirectory(configFolder);
                }
                string settingsFile = string.Format(@"{0}\settings.xml", configFolder);
                if (!File.Exists(settingsFile))
                {
                    taskFolder = string.Format(@"{0}\{1}\{2}\{3}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "Mail Export");
                }
                else
                {
                    XDocument settingsDoc = XDocument.Load(settingsFile);
                    IEnumerable<XElement> appDataFolders = settingsDoc.Descendants("AppdataFolder");
                    foreach (XElement folder in appDataFolders)
                    {
                        try
                        {
                            // With several AppdataFolder elements, the last Location read decides
                            // the task folder, matching the rule in TempTaskCreation.
                            taskFolder = string.Format(@"{0}\{1}\{2}", folder.Element("Location").Value, "Task Settings", "Mail Export");
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeConnector", "AppDataFolderRead", ex.Message);
                        }
                    }
                }
                // Example: with a task folder of X:\Data\Task Settings\Mail Export and the name
                // Weekly, this is X:\Data\Task Settings\Mail Export\Weekly\ScheduleDetails.xml.
                string scheduleFile = taskFolder + "\\" + txt_taskName.Text.Trim() + "\\ScheduleDetails.xml";
                if (File.Exists(scheduleFile))
                {
                    File.Delete(scheduleFile);
                    // The file is removed before the scheduler call, and a DeleteTask failure is
                    // logged in its own handler after the file is already gone.
                    try
                    {
                        ScheduleTaskSettings taskSettings = new ScheduleTaskSettings();
                        taskSettings.DeleteTask(txt_taskName.Text.Trim());
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(className, "avAddressCtrl_OnButtonClick", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(className, methodName, ex.Message);
            }
        }

        /// <summary>
        /// Writes the task definition as a folder named after the task containing name.xml,
        /// SelectedDocuments.xml and Recipients.xml. Returns false for an empty name, a name clash
        /// in create mode, or an exception that reaches the outer handler and is logged.
        /// </summary>
        private bool TempTaskCreation()
        {
            // Only the validation branches and the outer handler set false. Failures inside the
            // inner try blocks for SelectedDocuments.xml or Recipients.xml are logged, and the
            // method still returns true.
            bool status = true;
            try
            {
                string taskFolder = string.Empty;
                string configFolder = string.Format(@"{0}\{1}\{2}\{3}\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!Directory.Exists(configFolder))
                {
                    Directory.CreateDirectory(configFolder);
                }
                string settingsFile = string.Format(@"{0}\settings.xml", configFolder);
                if (!File.Exists(settingsFile))
                {
                    taskFolder = string.Format(@"{0}\{1}\{2}\{3}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "Mail Export");
                }
                else
                {
                    XDocument settingsDoc = XDocument.Load(settingsFile);
                    IEnumerable<XElement> appDataFolders = settingsDoc.Descendants("AppdataFolder");
                    foreach (XElement folder in appDataFolders)
                    {
                        try
                        {
                            // The task folder is <Location>\Task Settings\Mail Export, and the
                            // last AppdataFolder read wins, as in CheckScheduleExists.
                            taskFolder = string.Format(@"{0}\{1}\{2}", folder.Element("Location").Value, "Task Settings", "Mail Export");
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmOneDriveExport", "AppDataFolderRead", ex.Message);
                        }
                    }
                }
                // The shared task folder is created before the name check, so it exists even when
                // validation below rejects the task.
                if (!Directory.Exists(taskFolder))
                {
                    Directory.CreateDirectory(taskFolder);
                }

                if (txt_taskName.Text.Trim() == string.Empty)
                {
                    status = false;
                    MessageBox.Show("Task name cannot be empty", "Create Task", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                else if (taskExists(string.Format(@"{0}\{1}", taskFolder, txt_taskName.Text.Trim())) && !isEditMode)
                {
                    status = false;
                    MessageBox.Show("Task with the same name already exists. Create a task with an unique name", "Create Task", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                else
                {
                    // One-row table in the shared task-property layout. Columns that don't apply
                    // to a OneDrive export get empty strings or false so that each one has a value
                    // in the written XML. Columns are added without a type, so they hold strings,
                    // and booleans are stored as text such as True.
                    DataTable taskProperties = new DataTable("TaskProperties");
                    taskProperties.Columns.Add("OnlineUserName");
                    taskProperties.Columns.Add("ItemFilterSettings");
                    taskProperties.Columns.Add("CreateTimeStampFolder");
                    taskProperties.Columns.Add("SelectedFolderOption");
                    taskProperties.Columns.Add("TemplateName");
                    taskProperties.Columns.Add("FolderTimeStamp");
                    taskProperties.Columns.Add("ExportLocation");
                    taskProperties.Columns.Add("ExportFolderName");
                    taskProperties.Columns.Add("ExportFileName");
                    taskProperties.Columns.Add("ExportContactName");
                    taskProperties.Columns.Add("ExportTaskName");
                    taskProperties.Columns.Add("ExportEventName");
                    taskProperties.Columns.Add("FileOverwriteCondition");
                    taskProperties.Columns.Add("ContactOverwriteCondition");
                    taskProperties.Columns.Add("TaskOverwriteCondition");
                    taskProperties.Columns.Add("EventOverwriteCondition");
                    taskProperties.Columns.Add("AttachmentOverwriteCondition");
                    taskProperties.Columns.Add("SaveAttachments");
                    taskProperties.Columns.Add("AttachmentName");
                    taskProperties.Columns.Add("TaskType");
                    taskProperties.Columns.Add("MailBoxType");
                    taskProperties.Columns.Add("PublicFolderOption");
                    taskProperties.Columns.Add("IncludeSubPublicFolders");
                    taskProperties.Columns.Add("ExportType");
                    taskProperties.Columns.Add("DataRangeFilterSettings");
                    taskProperties.Columns.Add("ViewExportLocation");
                    taskProperties.Columns.Add("RunAs");
                    taskProperties.Columns.Add("SaveMetadata");
                    taskProperties.Columns.Add("SelectedTaskType");
                    taskProperties.Columns.Add("ODSpecificUser");
                    taskProperties.Columns.Add("ODSpecificURL");

                    DataRow taskRow = taskProperties.NewRow();
                    taskRow["CreateTimeStampFolder"] = fileNameTimeStamp.Checked;
                    taskRow["MailBoxType"] = "specific";
                    taskRow["ExportLocation"] = txtExportLocation.Text.Trim();
                    taskRow["OnlineUserName"] = onlineUsername;
                    taskRow["TaskType"] = "exportonedrive";
                    // RunAs holds the trimmed tenant URL, which is the value the export is tied to
                    // here.
                    taskRow["RunAs"] = spTenantURL.Trim();
                    // The ODSpecificUser and ODSpecificURL pair records the radio choice: selected
                    // users gives false and an empty URL; otherwise it gives true and the trimmed
                    // URL that tab 1 accepted.
                    if (radSelectedUsers.Checked)
                    {
                        taskRow["ODSpecificUser"] = false;
                        taskRow["ODSpecificURL"] = string.Empty;
                    }
                    else
                    {
                        taskRow["ODSpecificURL"] = cmb_specificOD.Text.Trim();
                        taskRow["ODSpecificUser"] = true;
                    }
                    // Stored as true only when saveMetadataOption is exactly 1; any other value
                    // stores false.
                    taskRow["SaveMetadata"] = saveMetadataOption == 1;
                    try
                    {
                        taskRow["SelectedTaskType"] = "OneDrive Export";
                    }
                    catch
                    {
                    }
                    taskRow["FolderTimeStamp"] = false;
                    taskRow["ItemFilterSettings"] = "";
                    taskRow["PublicFolderOption"] = "";
                    taskRow["IncludeSubPublicFolders"] = false;
                    taskRow["DataRangeFilterSettings"] = "";
                    taskRow["ViewExportLocation"] = false;
                    taskRow["ExportFolderName"] = "";
                    taskRow["ExportFileName"] = "";
                    taskRow["ExportContactName"] = "";
                    taskRow["ExportTaskName"] = "";
                    taskRow["ExportEventName"] = "";
                    taskRow["FileOverwriteCondition"] = "";
                    taskRow["ContactOverwriteCondition"] = "";
                    taskRow["TaskOverwriteCondition"] = "";
                    taskRow["EventOverwriteCondition"] = "";
                    taskRow["AttachmentOverwriteCondition"] = "";
                    taskRow["AttachmentName"] = "";
                    taskRow["SaveAttachments"] = false;
                    taskRow["TemplateName"] = string.Empty;
                    taskRow["SelectedFolderOption"] = "";
                    taskRow["ExportType"] = "";
                    taskProperties.Rows.Add(taskRow);

                    string taskDirectory = string.Format(@"{0}\{1}", taskFolder, txt_taskName.Text.Trim());
                    if (!Directory.Exists(taskDirectory))
                    {
                        Directory.CreateDirectory(taskDirectory);
                    }
                    // The definition file is named after the task inside its own folder. Example:
                    // the name Weekly gives <task folder>\Weekly\Weekly.xml.
                    taskProperties.WriteXml(taskFolder + "\\" + txt_taskName.Text.Trim() + "\\" + txt_taskName.Text.Trim() + ".xml");
                    if (!Directory.Exists(taskDirectory))
                    {
                        Directory.CreateDirectory(taskDirectory);
                    }

                    // Each entry of doccheckedNodes becomes one DocumentName row. An entry is a
                    // node Tag string, such as "<email> | emptynode | emptynode | <tenant URL>"
                    // for a checked user root that was never expanded.
                    DataTable documentIds = new DataTable("DocumentIds");
                    documentIds.Columns.Add("DocumentName");
                    try
                    {
                        foreach (string document in doccheckedNodes)
                        {
                            DataRow documentRow = documentIds.NewRow();
                            documentRow["DocumentName"] = document;
                            documentIds.Rows.Add(documentRow);
                        }
                        documentIds.WriteXml(taskFolder + "\\" + txt_taskName.Text.Trim() + "\\SelectedDocuments.xml");
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("onedriveexport", "temptaskcreation_AvailableDocuments", ex.Message);
                    }

                    try
                    {
                        // Recipients come from the checked list items: the item text is the
                        // display name and the second column is written to smtpAddress.
                        RecipientMappingList recipients = new RecipientMappingList();
                        if (lvw_users.CheckedItems.Count > 0)
                        {
                            foreach (ListViewItem userItem in lvw_users.CheckedItems)
                            {
                                try
                                {
                                    RecipientDetails recipient = new RecipientDetails();
                                    // A checked item without a second column throws here; the
                                    // handler logs it and skips only that user.
                                    string principalName = userItem.SubItems[1].Text;
                                    string displayName = userItem.Text;
                                    if (principalName != null && displayName != null)
                                    {
                                        recipient.smtpAddress = principalName;
                                        recipient.displayName = displayName;
                                        recipients.mappingDetails.Add(recipient);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog("onedriveexport", "temptaskcreation_lstRecipientUsers_foreach", ex.Message);
                                }
                            }
                        }
                        if (recipients != null)
                        {
                            if (!Directory.Exists(taskDirectory))
                            {
                                Directory.CreateDirectory(taskDirectory);
                            }
                            // The list is serialized even when no users are checked, so
                            // Recipients.xml is still written, with an empty mapping list.
                            XmlSerializer serializer = new XmlSerializer(typeof(RecipientMappingList));
                            StreamWriter writer = new StreamWriter(taskFolder + "\\" + txt_taskName.Text.Trim() + "\\Recipients.xml");
                            serializer.Serialize(writer, recipients);
                            writer.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(className, "scheduletaskcreation_recdetails", ex.Message);
                    }
                    // This log line is written on both the scheduled and the run-now paths once
                    // the files have been attempted.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("TaskSchedule", "TaskScheduler()", "Task " + txt_taskName.Text + " is scheduled");
                }
            }
            catch (Exception ex)
            {
                status = false;
                ErrorLog.ActiveErrorLogWriter.WriteToLog("TaskSchedule", "TaskScheduler()", ex.Message);
            }
            return status;
        }

        /// <summary>
        /// True only when a directory exists at the path; a file with that name does not count as
        /// an existing task.
        /// </summary>
        public bool taskExists(string filePath)
        {
            return Directory.Exists(filePath);
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to close this wizard?", "OneDrive export wizard", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                Close();
            }
        }

        /// <summary>
        /// The dialog result is not checked. Cancelling leaves SelectedPath as it was preset, so
        /// the text box gets back its own trimmed value.
        /// </summary>
        private void btnFolderBrowse_Click(object sender, EventArgs e)
        {
            try
            {
                folderBrowserDialog.SelectedPath = txtExportLocation.Text.Trim();
                folderBrowserDialog.ShowDialog();
                txtExportLocation.Text = folderBrowserDialog.SelectedPath;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(className, "btnFOlderBrowse_Click", ex.Message);
            }
        }

        /// <summary>
        /// Clears and disables the document tree and hides the progress bar. It has an
        /// event-handler signature, so any control event can be wired to discard loaded documents.
        /// </summary>
        private void ResetDocumentTree(object sender, EventArgs e)
        {
            trvw_clientUsers.Enabled = false;
            trvw_clientUsers.Nodes.Clear();
            progress_bar.Visible = false;
        }

        /// <summary>
        /// Keeps the tree's root nodes in step with the current choice. In selected-users mode
        /// there is one root per checked user, keyed by the user's email, and roots for unchecked
        /// users are removed. In specific-URL mode a root for webTitle is added if no root has that
        /// text. Each new root gets an "emptynode" placeholder child and a four-part Tag, so a
        /// checked root that was never expanded can still be recorded by validatedocument.
        /// </summary>
        private void AddSelectedUserstoTreeview(string webTitle = "")
        {
            try
            {
                trvw_clientUsers.ImageList = imgList_tree;
                if (radSelectedUsers.Checked)
                {
                    foreach (ListViewItem userItem in lvw_users.Items)
                    {
                        string emailaddr = userItem.SubItems[1].Text.ToString().Trim();
                        // The query is lazy and is evaluated again by each ToList call below,
                        // matching roots on their exact text.
                        IEnumerable<TreeNode> userNodes = trvw_clientUsers.Nodes.Cast<TreeNode>().Where(p => p.Text == emailaddr);
                        if (userItem.Checked)
                        {
                            if (userNodes.ToList().Count == 0)
                            {
                                TreeNode userNode = trvw_clientUsers.Nodes.Add(emailaddr);
                                userNode.ImageIndex = 4;
                                userNode.SelectedImageIndex = 4;
                                userNode.Checked = true;
                                userNode.Nodes.Add("emptynode");
                                userNode.Tag = string.Format("{0} | {1} | {2} | {3}", emailaddr, "emptynode", "emptynode", spTenantURL);
                                userNode.Collapse();
                            }
                        }
                        else if (userNodes.ToList().Count > 0)
                        {
                            // Only the first match is removed; this method never adds a second
                            // root with the same text.
                            trvw_clientUsers.Nodes.Remove(userNodes.ToList()[0]);
                        }
                    }
                }
                else
                {
                    // URL mode only adds roots and never removes them, so roots for earlier titles
                    // remain in the tree.
                    IEnumerable<TreeNode> webNodes = trvw_clientUsers.Nodes.Cast<TreeNode>().Where(p => p.Text == webTitle);
                    if (webNodes.ToList().Count == 0)
                    {
                        TreeNode webNode = trvw_clientUsers.Nodes.Add(webTitle);
                        webNode.ImageIndex = 4;
                        webNode.SelectedImageIndex = 4;
                        webNode.Checked = true;
                        webNode.Nodes.Add("emptynode");
                        webNode.Tag = string.Format("{0} | {1} | {2} | {3}", webTitle, "emptynode", "emptynode", spTenantURL);
                        webNode.Collapse();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(className, "AddSelectedUserstoTreeview", ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds doccheckedNodes from the tree. For each root child: a placeholder child adds
        /// the root's Tag when the root is checked, a checked child adds its own Tag, and deeper
        /// levels go through GetSubNodesTag. Example: a checked root with only its placeholder
        /// gives one entry, the root Tag. A root with two loaded children, one of them checked,
        /// also gives one entry, that child's Tag. An empty result shows a message and returns
        /// false.
        /// </summary>
        private bool validatedocument()
        {
            bool status = true;
            // A new list is built on each call so that repeated Next clicks on this tab don't pile
            // up duplicate entries.
            doccheckedNodes = new List<string>();
            foreach (TreeNode userNode in trvw_clientUsers.Nodes)
            {
                try
                {
                    foreach (TreeNode childNode in userNode.Nodes)
                    {
                        try
                        {
                            if (childNode.Text == "emptynode")
                            {
                                if (userNode.Checked && userNode.Tag != null)
                                {
                                    doccheckedNodes.Add(userNode.Tag.ToString());
                                }
                            }
                            // Placeholder children are added with text only, so their Tag is null
                            // and they never add an entry of their own here.
                            if (childNode.Checked && childNode.Tag != null)
                            {
                                doccheckedNodes.Add(childNode.Tag.ToString());
                            }
                            if (childNode.Nodes.Count > 0)
                            {
                                GetSubNodesTag(childNode, ref doccheckedNodes);
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("onedriveexport", "fldsvalidation_listItem.Nodes", ex.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("onedriveexport", "fldsvalidation_tvExchangeStructure.Nodes", ex.Message);
                }
            }
            if (doccheckedNodes.Count == 0)
            {
                status = false;
                MessageBox.Show("Select atleast one document to continue", "Available Documents", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            return status;
        }

        /// <summary>
        /// Depth-first walk that adds the Tag of every checked node at every level below
        /// parentNode. Unlike validatedocument it does not test Tag for null, so a checked node
        /// without a Tag throws, and that node's subtree is skipped after the error is logged.
        /// </summary>
        private void GetSubNodesTag(TreeNode parentNode, ref List<string> checkedTags)
        {
            foreach (TreeNode childNode in parentNode.Nodes)
            {
                try
                {
                    if (childNode.Checked)
                    {
                        checkedTags.Add(childNode.Tag.ToString());
                    }
                    if (childNode.Nodes.Count > 0)
                    {
                        GetSubNodesTag(childNode, ref checkedTags);
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("onedriveexport", "GetSubNodesTag", ex.Message);
                }
            }
        }

        /// <summary>
        /// Copies isChecked to every descendant of parentNode, depth first. In edit mode it also
        /// adds each node's Tag to documentDetails on check and removes it on uncheck, keeping that
        /// collection in line with the tree.
        /// </summary>
        private void CheckAllChildNodes(TreeNode parentNode, bool isChecked)
        {
            foreach (TreeNode childNode in parentNode.Nodes)
            {
                try
                {
                    if (isEditMode)
                    {
                        if (isChecked)
                            documentDetails.Add(childNode.Tag.ToString());
                        else
                            documentDetails.Remove(childNode.Tag.ToString());
                    }
                    childNode.Checked = isChecked;
                    if (childNode.Nodes.Count > 0)
                    {
                        CheckAllChildNodes(childNode, isChecked);
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(className, "checkallchildnodes", ex.Message);
                }
            }
        }

        /// <summary>
        /// Runs on the BackgroundWorker's thread pool thread, loading cache settings first and
        /// recipients second, away from the UI thread.
        /// </summary>
        private void bgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            LoadCacheSettings();
            LoadRecipients();
        }

        /// <summary>
        /// Reads SQL Server settings for the current tenant from &lt;base folder&gt;\Pelvera Office
        /// 365 Management Suite Settings\ServerSettings.XML and keeps the returned connection in
        /// dbConnection. It then creates or prepares the Cache_User_Mailbox table through
        /// CreateRecipientTable. The ref locals receive values from the call but are not used after
        /// it.
        /// </summary>
        private void LoadCacheSettings()
        {
            DatabaseSettings databaseSettings = new DatabaseSettings();
            // The settings path depends on getLogFOlder, so an empty result there leaves a
            // relative path starting at the settings folder name.
            string logFolder = getLogFOlder();
            string settingsFile = string.Format(@"{0}\{1}\{2}.XML", logFolder, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
            string serverName = string.Empty;
            string userName = string.Empty;
            string password = string.Empty;
            short authenticationType = 0;
            short databaseType = 0;
            dbConnection = databaseSettings.GetSqlServerSettingsFromXML(settingsFile, ref authenticationType, ref serverName, ref userName, ref password, ref databaseType, Valuestore.TenantName);
            recipientTableName = "Cache_User_Mailbox";
            CreateRecipientTable(recipientTableName);
        }
    }


}

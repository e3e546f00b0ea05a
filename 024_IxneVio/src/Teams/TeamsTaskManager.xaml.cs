/*
 * Lists the scheduled report tasks kept as one folder each under Task Settings\TeamsReports, and
 * lets the user create, edit, copy, delete, run and inspect them. The root folder comes from the
 * Location child of the AppdataFolder element in settings.xml, which sits in the common
 * application data config folder; when that file is absent, the root is a folder under common
 * documents. Every method that touches disk repeats this lookup. LoadScheduledTasks reads each
 * task's XML through FillDetails into rows for lvConnections, and most button handlers act on the
 * selected row, then call LoadScheduledTasks again after their modal dialog closes. The
 * taskDetails property is shared state that FillDetails overwrites on every call.
 */
using MailSuite.Support;
using Newtonsoft.Json;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data.SQLite;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
using System.Xml.Linq;
using PelveraTaskScheduler;
using System.Linq;
using System.Windows.Forms;
using Application = System.Windows.Application;
using SPOnlineReporter;
using MailExport;
using CopyTask = MailExport.CopyTask;
using Pelvera.Office.Application.Logging;
using Pelvera.Office.Application;
using System.Reflection;

namespace IxneVio.Teams
{
    public partial class TeamsTaskManager : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Row model bound to lvConnections, one row per task folder. The handlers read taskName
        /// and scheduleType back from the selected row to find that task's files.
        /// </summary>
        public class LoadTileViewDetails
        {
            public string taskName { get; set; }
            public string reportName { get; set; }
            public string reportCategory { get; set; }
            public string taskDescription { get; set; }
            public string taskDestination { get; set; }
            public string taskType { get; set; }
            public string scheduleType { get; set; }
            public string userName { get; set; }
            public string Details { get; set; }
            public string History { get; set; }
            public string detailTag { get; set; }
            public string historyTag { get; set; }
        }
        /// <summary>
        /// Property/value rows handed to the ExportTaskSettings dialog. They live across clicks, so
        /// btnDetails_Click clears all four before the Load*Details methods refill them; otherwise
        /// rows from an earlier task would pile up.
        /// </summary>
        private List<ExportTaskSettings.ConnectionDetailsView> connView = new List<ExportTaskSettings.ConnectionDetailsView>();
        private List<ExportTaskSettings.ExportFolderDetailsView> folderView = new List<ExportTaskSettings.ExportFolderDetailsView>();
        private List<ExportTaskSettings.ScheduleDetailsView> scheView = new List<ExportTaskSettings.ScheduleDetailsView>();
        private List<ExportTaskSettings.ExportFileDetailsView> fileView = new List<ExportTaskSettings.ExportFileDetailsView>();

        /// <summary>
        /// Source name passed to the error log for most entries written by this control.
        /// </summary>
        string ModuleName = "TeamsTaskManager";

        /// <summary>
        /// Holds the result of the most recent FillDetails call. Because FillDetails assigns it as
        /// well as returning it, after LoadScheduledTasks it holds the details of the last folder
        /// read.
        /// </summary>
        public TeamsXmlDetails taskDetails { get; set; }

        public TeamsTaskManager()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Rebuilds the task list from disk. It enables the list and buttons up front, resolves the
        /// settings root and turns each subfolder of Task Settings\TeamsReports into a row. It
        /// hides the list and disables the buttons again when that folder is missing or has no
        /// subfolders.
        /// </summary>
        public void LoadScheduledTasks()
        {
            try
            {
                // Controls are reset to enabled first, so a list left hidden by an earlier empty
                // load becomes usable once tasks exist.
                lvConnections.Visibility = Visibility.Visible;
                btnEditTask.IsEnabled = true;
                btnCopyTask.IsEnabled = true;
                btnDeleteTask.IsEnabled = true;
                btnRunNow.IsEnabled = true;
                btnOpen.IsEnabled = true;
                btnDetails.IsEnabled = true;
                btnHistory.IsEnabled = true;

                string filePath = string.Empty;
                // Config folder that holds settings.xml. It is created if absent so the existence
                // check below has a folder to look in.
                string location = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Pelvera" + "\\" + "Pelvera Office 365 Management Suite" + "\\" + "6x" + "\\" + "Config";
                if (!Directory.Exists(location))
                {
                    Directory.CreateDirectory(location);
                }
                string filePathSettings = string.Format("{0}\\settings.xml", location);
                // Without settings.xml the root is the suite folder under common documents. With
                // it, the root is the Location child of each AppdataFolder element, and the last
                // one found wins; filePath stays empty if there is none.
                if (!File.Exists(filePathSettings))
                {
                    filePath = string.Format("{0}\\{1}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite");
                }
                else
                {
                    XDocument doc = XDocument.Load(filePathSettings);
                    foreach (XElement config in doc.Descendants("AppdataFolder"))
                    {

                        try
                        {
                            filePath = string.Format("{0}", config.Element("Location").Value);
                        }
                        catch (Exception ex)
                        {
                            ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "AppDataFolderRead", ex.Message);
                        }
                    }
                }
                // The root itself is created if absent, so a fresh setup reaches the TeamsReports
                // check below instead of stopping here.
                if (!Directory.Exists(filePath))
                {
                    Directory.CreateDirectory(filePath);
                }
                // Task folders live under <root>\Task Settings\TeamsReports. When that folder is
                // missing there is nothing to list, and the else branch disables the controls.
                if (Directory.Exists(filePath + "\\" + "Task Settings" + "\\" + "TeamsReports"))
                {
                    //First To get the Folder Name from the Taskfolder("Task Settings")
                    string[] dirs = Directory.GetDirectories(string.Format("{0}\\{1}\\{2}", filePath, "Task Settings", "TeamsReports"));
                    List<LoadTileViewDetails> loadDetails = new List<LoadTileViewDetails>();
                    // The folder name is the task name, and FillDetails reads
                    // <taskName>\<taskName>.xml inside it. A folder that throws while its row is
                    // built is logged and skipped, so the list can hold fewer rows than there are
                    // folders.
                    foreach (string dir in dirs)
                    {
                        try
                        {
                            string taskName = new DirectoryInfo(dir).Name;
                            taskDetails = FillDetails(taskName, "schedule");
                            string reportCategory = string.Empty;
                            reportCategory = taskDetails.ReportCategoryHeader.Trim();
                            string taskDestination = string.Empty;
                            // string.Format with a single {0} turns a null ExportPath or
                            // Description into an empty string, so the row never carries null for
                            // these two.
                            taskDestination = string.Format("{0}", taskDetails.ExportPath);
                            string taskDescription = string.Empty;
                            taskDescription = string.Format("{0}", taskDetails.Description);
                            // ReportCategoryHeader fills both taskType and reportCategory.
                            // scheduleType is always schedule, and later handlers pass it back to
                            // FillDetails.
                            loadDetails.Add(new LoadTileViewDetails()
                            {
                                taskDescription = taskDescription,
                                taskName = taskName,
                                taskDestination = taskDestination,
                                taskType = reportCategory,
                                reportCategory = reportCategory,
                                userName = taskDetails.UserName,
                                reportName = taskDetails.ReportHeader,
                                scheduleType = "schedule"
                            });

                        }
                        catch (Exception ex)
                        {
                            ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "loadscheduledtasks", ex.Message);
                        }
                    }
                    // The check is on the folder count, not the row count: with folders present
                    // but none loaded, the list stays visible and empty and the buttons stay
                    // enabled.
                    if (dirs.Length == 0)
                    {
                        lvConnections.Visibility = Visibility.Hidden;
                        btnEditTask.IsEnabled = false;
                        btnCopyTask.IsEnabled = false;
                        btnDeleteTask.IsEnabled = false;
                        btnRunNow.IsEnabled = false;
                        btnOpen.IsEnabled = false;
                        btnDetails.IsEnabled = false;
                        btnHistory.IsEnabled = false;
                    }
                    lvConnections.ItemsSource = loadDetails;
                    // Selecting the first row gives the buttons a target at once, since the
                    // handlers read lvConnections.SelectedValue.
                    if (loadDetails.Count > 0)
                    {
                        lvConnections.SelectedIndex = 0;
                        lvConnections.Focus();
                    }
                }
                else
                {
                    lvConnections.Visibility = Visibility.Hidden;
                    btnEditTask.IsEnabled = false;
                    btnCopyTask.IsEnabled = false;
                    btnDeleteTask.IsEnabled = false;
                    btnRunNow.IsEnabled = false;
                    btnOpen.IsEnabled = false;
                    btnDetails.IsEnabled = false;
                    btnHistory.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadScheduledtasks", ex.Message);
            }
        }

        /// <summary>
        /// Resolves &lt;root&gt;\Task Settings\TeamsReports\&lt;name&gt;\&lt;name&gt;.xml the same
        /// way LoadScheduledTasks resolves the root, then copies each TaskProperties child into a
        /// new TeamsXmlDetails. It always returns an object: if the file cannot be loaded, the
        /// error is logged and the fresh, unfilled instance comes back. For a task named Weekly,
        /// the file is ...\TeamsReports\Weekly\Weekly.xml.
        /// </summary>
        public TeamsXmlDetails FillDetails(string selectedNodeText, string scheduleType)
        {
            // A new instance replaces the shared property before anything is read, so a failed
            // read never returns the previous task's values.
            taskDetails = new TeamsXmlDetails();
            try
            {
                string filePath = string.Empty;
                string location = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Pelvera" + "\\" + "Pelvera Office 365 Management Suite" + "\\" + "6x" + "\\" + "Config";
                if (!Directory.Exists(location))
                {
                    Directory.CreateDirectory(location);
                }
                string filePathSettings = string.Format("{0}\\settings.xml", location);
                if (!File.Exists(filePathSettings))
                {
                    // The format has seven slots because the task name appears twice: once as the
                    // folder and once as the file name before .xml.
                    filePath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "TeamsReports", selectedNodeText, selectedNodeText, ".xml");
                }
                else
                {
                    XDocument doc = XDocument.Load(filePathSettings);
                    foreach (XElement config in doc.Descendants("AppdataFolder"))
                    {

                        try
                        {
                            filePath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}{5}", config.Element("Location").Value, "Task Settings", "TeamsReports", selectedNodeText, selectedNodeText, ".xml");
                        }
                        catch (Exception ex)
                        {
                            ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "AppDataFolderRead", ex.Message);
                        }
                    }
                }
                // If filePath is empty or the file is missing, Load throws and the outer catch
                // logs it, leaving the returned object unfilled.
                XDocument xDocument = XDocument.Load(filePath);
                foreach (XElement config in xDocument.Descendants("TaskProperties"))
                {

                    // Elements are read in order inside one try. A missing element makes .Value
                    // throw on null, the catch logs it, and every property after it keeps its
                    // default. If several TaskProperties elements exist, later ones overwrite
                    // earlier ones.
                    try
                    {
                        taskDetails.ReportName = config.Element("ReportName").Value;
                        taskDetails.ReportCategory = config.Element("ReportCategory").Value;
                        taskDetails.ReportHeader = config.Element("ReportHeader").Value;
                        taskDetails.ReportCategoryHeader = config.Element("ReportCategoryHeader").Value;
                        // bool.Parse accepts only true/false text in any letter case, with
                        // surrounding whitespace allowed; anything else throws into the catch
                        // below and stops the remaining reads.
                        taskDetails.ExportChecked = bool.Parse(config.Element("ExportChecked").Value);
                        taskDetails.ExportPath = config.Element("ExportPath").Value;
                        taskDetails.OverwriteConditions = config.Element("OverwriteConditions").Value;
                        taskDetails.EmailChecked = bool.Parse(config.Element("EmailChecked").Value);
                        // EmailtoManualChecked has its own empty catch, so a file that lacks this
                        // element or holds non-boolean text there still loads the SMTP and email
                        // fields that follow.
                        try
                        {
                            taskDetails.EmailtoManualChecked = bool.Parse(config.Element("EmailtoManualChecked").Value);
                        }
                        catch { }
                        taskDetails.SmtpServer = config.Element("SmtpServer").Value;
                        taskDetails.EmailFrom = config.Element("EmailFrom").Value;
                        taskDetails.EmailTo = config.Element("EmailTo").Value;
                        taskDetails.EmailSubject = config.Element("EmailSubject").Value;
                        taskDetails.EmailAttachmentFormat = config.Element("EmailAttachmentFormat").Value;
                        taskDetails.EmailCompressChecked = bool.Parse(config.Element("EmailCompressChecked").Value);
                        taskDetails.EmailBodyText = config.Element("EmailBodyText").Value;
                        taskDetails.Description = config.Element("Description").Value;
                        taskDetails.TenantName = config.Element("TenantName").Value;
                        taskDetails.UserName = config.Element("UserName").Value;
                    }
                    catch (Exception ex)
                    {
                        ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "FillDetails_TaskDetails", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "FillDetails()", ex.Message);
            }
            return taskDetails;
        }
        /// <summary>
        /// Adds the single Export Location row for the details dialog. A null or empty ExportPath
        /// is added as it is.
        /// </summary>
        private void LoadFolderDetails(TeamsXmlDetails taskDetails)
        {
            try
            {
                folderView.Add(new ExportTaskSettings.ExportFolderDetailsView()
                {
                    Property = "Export Location",
                    Value = taskDetails.ExportPath
                });
            }
            catch (Exception ex)
            {
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog("ExchgTaskManager", "LoadFolderDetails", ex.Message);
            }
        }
        /// <summary>
        /// Adds the Task Name, Task Type and User Name rows. The task name comes from the selected
        /// row rather than from taskDetails, so this must run while a row is selected. The Task
        /// Type value is the fixed text set below, not the category read from the XML.
        /// </summary>
        private void LoadConnectionDetails(TeamsXmlDetails taskDetails)
        {
            try
            {
                string reportType = string.Empty;
                string taskName = ((LoadTileViewDetails)lvConnections.SelectedValue).taskName;
                reportType = "Exchange Report Schedule";
                connView.Add(new ExportTaskSettings.ConnectionDetailsView()
                {
                    Property = "Task Name",
                    Value = taskName
                });
                connView.Add(new ExportTaskSettings.ConnectionDetailsView()
                {
                    Property = "Task Type",
                    Value = reportType
                });
                connView.Add(new ExportTaskSettings.ConnectionDetailsView()
                {
                    Property = "User Name",
                    Value = taskDetails.UserName
                });
            }
            catch (Exception ex)
            {
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog("ExchgTaskManager", "LoadConnectionDetails", ex.Message);
            }
        }
        /// <summary>
        /// Adds Schedule Type and Start Date rows from the task's saved schedule, looked up by task
        /// name through ScheduleTaskSettings.LoadScheduleSettings. If the lookup throws, the catch
        /// logs it and no schedule rows are added, so the dialog still opens with the other
        /// sections.
        /// </summary>
        private void LoadScheduleDetails(TeamsXmlDetails taskDetails)
        {
            try
            {
                ScheduleTaskSettings getScheduleTaskSettings = new ScheduleTaskSettings();
                string taskName = ((LoadTileViewDetails)lvConnections.SelectedValue).taskName;

                string filePath = string.Empty;
                string location = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Pelvera" + "\\" + "Pelvera Office 365 Management Suite" + "\\" + "6x" + "\\" + "Config";
                if (!Directory.Exists(location))
                {
                    Directory.CreateDirectory(location);
                }
                string filePathSettings = string.Format("{0}\\settings.xml", location);
                if (!File.Exists(filePathSettings))
                {
                    filePath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}.xml", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "TeamsReports", taskName, "ScheduleDetails");
                }
                else
                {
                    XDocument doc = XDocument.Load(filePathSettings);
                    foreach (XElement config in doc.Descendants("AppdataFolder"))
                    {

                        try
                        {
                            filePath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}.xml", config.Element("Location").Value, "Task Settings", "TeamsReports", taskName, "ScheduleDetails");
                        }
                        catch (Exception ex)
                        {
                            ErrorLogWriter.ActiveErrorLogWriter.WriteToLog("MainWindow", "AppDataFolderRead", ex.Message);
                        }
                    }
                }

                // Only the first trigger is shown, and further triggers are not listed. An empty
                // trigger list makes the index throw into the catch below.
                ScheduleTrigger scheduleTrigger = getScheduleTaskSettings.LoadScheduleSettings(taskName).Triggers[0];
                scheView.Add(new ExportTaskSettings.ScheduleDetailsView()
                {
                    Property = "Schedule Type",
                    Value = scheduleTrigger.ScheduleRunType.ToString()
                });
                scheView.Add(new ExportTaskSettings.ScheduleDetailsView()
                {
                    Property = "Start Date",
                    Value = scheduleTrigger.StartDateTime.ToString()
                });
            }
            catch (Exception ex)
            {
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "loadscheduledetails", ex.Message);
            }
        }

        /// <summary>
        /// Each time the control is loaded, the list is rebuilt from disk.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            LoadScheduledTasks();
        }

        /// <summary>
        /// Opens TeamsScheduler with false, null details and an empty name, in contrast to the
        /// true, details and name passed by btnEditTask_Click. ShowDialog blocks until the form
        /// closes, so the reload afterwards sees any folder it wrote. No credential check is made
        /// here.
        /// </summary>
        private void btnNewTask_Click(object sender, RoutedEventArgs e)
        {
            TeamsScheduler classObject = new TeamsScheduler(false, null, "");
            classObject.ShowDialog();
            LoadScheduledTasks();
        }

        /// <summary>
        /// Editing needs stored credentials: a user name plus either a password or UseMFA; without
        /// them the settings message is shown. With them, it reads the selected task's XML through
        /// FillDetails, passes that and the task name to TeamsScheduler, and reloads the list once
        /// the modal form closes.
        /// </summary>
        private void btnEditTask_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(Valuestore.UserName))
                {
                    if (!string.IsNullOrEmpty(Valuestore.Password) || Valuestore.UseMFA)
                    {
                        // The wait cursor is cleared after the inner try/catch, which catches
                        // every exception, so the cursor is reset even when loading the details or
                        // the dialog fails.
                        Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                        try
                        {
                            if (lvConnections.SelectedValue != null)
                            {
                                var selectedItem = (LoadTileViewDetails)lvConnections.SelectedValue;
                                TeamsXmlDetails taskDetails = FillDetails(selectedItem.taskName, selectedItem.scheduleType);

                                var teamsScheduler = new TeamsScheduler(true, taskDetails, selectedItem.taskName)
                                {
                                    StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen,
                                };
                                teamsScheduler.ShowDialog();
                                LoadScheduledTasks();
                            }
                            else
                            {
                                System.Windows.MessageBox.Show("Select a valid Task to edit", "Edit Task", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "avAddressCtrl_OnButtonClick--Edit Task", ex.Message);
                        }
                        Mouse.OverrideCursor = null;
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("This Module requires Tenant settings to proceed. Click Configuration module and then click Configuration settings to provide Tenant settings and Exchange settings.", "Office 365 Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
                else
                {
                    System.Windows.MessageBox.Show("This Module requires Tenant settings to proceed. Click Configuration module and then click Configuration settings to provide Tenant settings and Exchange settings.", "Office 365 Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            catch (Exception ex)
            {
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "editConnection_Click", ex.Message);
            }
        }

        /// <summary>
        /// Copy checks for a selection before the credential check, unlike edit and delete, then
        /// hands the task name to CopyTask. The list is reloaded after the dialog closes so a new
        /// copy appears.
        /// </summary>
        private void btnCopyTask_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (lvConnections.SelectedValue != null)
                {
                    var selectedItem = (LoadTileViewDetails)lvConnections.SelectedValue;
                    string taskname = selectedItem.taskName;

                    if (!string.IsNullOrEmpty(Valuestore.UserName))
                    {
                        if (!string.IsNullOrEmpty(Valuestore.Password) || Valuestore.UseMFA)
                        {
                            try
                            {
                                // Guards against a row whose taskName is empty, since such a row
                                // cannot name a folder to copy.
                                if (!string.IsNullOrEmpty(taskname))
                                {
                                    CopyTask copyTask = new CopyTask(taskname, "mailexport", "teams");
                                    copyTask.ShowDialog();
                                    LoadScheduledTasks();
                                }
                                else
                                {
                                    System.Windows.MessageBox.Show("Select a valid Task to copy", "Copy Task", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "avAddressCtrl_OnButtonClick--Copy Task", ex.Message);
                            }
                        }
                        else
                        {
                            System.Windows.MessageBox.Show("This Module requires Tenant settings to proceed. Click Configuration module and then click Configuration settings to provide Tenant settings and Exchange settings.", "Office 365 Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("This Module requires Tenant settings to proceed. Click Configuration module and then click Configuration settings to provide Tenant settings and Exchange settings.", "Office 365 Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
                else
                {
                    System.Windows.MessageBox.Show("Select a valid Task to copy", "Copy Task", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
            catch (Exception ex)
            {
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "copyConnection_Click", ex.Message);
            }
        }

        /// <summary>
        /// Deletes a task after a Yes/No confirmation. It removes the schedule through
        /// ScheduleTaskSettings.DeleteTask when ScheduleDetails.xml exists in the task folder, then
        /// removes the folder and everything in it, then reloads the list. Like edit, it requires a
        /// user name plus a password or UseMFA.
        /// </summary>
        private void btnDeleteTask_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(Valuestore.UserName))
                {
                    if (!string.IsNullOrEmpty(Valuestore.Password) || Valuestore.UseMFA)
                    {
                        Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                        try
                        {
                            var selectedItem = (LoadTileViewDetails)lvConnections.SelectedValue;
                            // A null selection yields a null name, which leads to the
                            // select-a-task message rather than an exception.
                            string taskname = selectedItem != null ? selectedItem.taskName : null;

                            if (taskname != null)
                            {
                                DialogResult dr = System.Windows.Forms.MessageBox.Show("Are you sure you want to delete the selected Task?", "Delete", MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Warning);
                                if (dr == System.Windows.Forms.DialogResult.Yes)
                                {
                                    string filePath = string.Empty;
                                    string location = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Pelvera" + "\\" + "Pelvera Office 365 Management Suite" + "\\" + "6x" + "\\" + "Config";
                                    if (!Directory.Exists(location))
                                    {
                                        Directory.CreateDirectory(location);
                                    }
                                    string filePathSettings = string.Format("{0}\\settings.xml", location);
                                    // Same root resolution as LoadScheduledTasks, but here the
                                    // path ends at the task folder itself rather than at a file.
                                    if (!File.Exists(filePathSettings))
                                    {
                                        filePath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "TeamsReports", taskname);
                                    }
                                    else
                                    {
                                        XDocument doc = XDocument.Load(filePathSettings);
                                        foreach (XElement config in doc.Descendants("AppdataFolder"))
                                        {

                                            try
                                            {
                                                filePath = string.Format("{0}\\{1}\\{2}\\{3}", config.Element("Location").Value, "Task Settings", "TeamsReports", taskname);
                                            }
                                            catch (Exception ex)
                                            {
                                                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "avAddressCtrl_OnButtonClick--AppDataFolderRead-Delete Task", ex.Message);
                                            }
                                        }
                                    }
                                    // The schedule is removed before the folder is deleted, while
                                    // ScheduleDetails.xml still exists to be checked. A failure in
                                    // DeleteTask is logged and does not stop the folder deletion.
                                    if (File.Exists(string.Format("{0}\\{1}.xml", filePath, "ScheduleDetails")))
                                    {
                                        try
                                        {
                                            ScheduleTaskSettings getScheduleTaskSettings = new ScheduleTaskSettings();
                                            getScheduleTaskSettings.DeleteTask(taskname);
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLogWriter.ActiveErrorLogWriter.WriteToLog("mdifrm", "avAddressCtrl_OnButtonClick", ex.Message);
                                        }

                                    }
                                    if (Directory.Exists(filePath))
                                    {
                                        // The recursive flag removes both XML files and any other
                                        // content of the task folder in one call.
                                        Directory.Delete(filePath, true);
                                    }
                                    LoadScheduledTasks();
                                }
                            }
                            else
                            {
                                System.Windows.Forms.MessageBox.Show("Select a valid Task to delete", "Delete Task", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "avAddressCtrl_OnButtonClick--DeleteTask", ex.Message);
                        }
                        Mouse.OverrideCursor = null;
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("This Module requires Tenant settings to proceed. Click Configuration module and then click Configuration settings to provide Tenant settings and Exchange settings.", "Office 365 Suite", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("This Module requires Tenant settings to proceed. Click Configuration module and then click Configuration settings to provide Tenant settings and Exchange settings.", "Office 365 Suite", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnDeleteTask_Click", ex.Message);
            }
        }

        /// <summary>
        /// Asks for confirmation before the credential check, then starts TeamsTaskRunner.exe from
        /// the application startup folder with the task name as its argument. The process is not
        /// awaited and the list is not reloaded afterwards.
        /// </summary>
        private void btnRunNow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MessageBoxResult selectedObjOption = System.Windows.MessageBox.Show("Are you sure you want to run the selected task?", "Task Runner", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (selectedObjOption == MessageBoxResult.Yes)
                {
                    if (!string.IsNullOrEmpty(Valuestore.UserName))
                    {
                        if (!string.IsNullOrEmpty(Valuestore.Password) || Valuestore.UseMFA)
                        {
                            try
                            {
                                var selectedItem = (LoadTileViewDetails)lvConnections.SelectedValue;
                                string taskname = selectedItem.taskName;
                                if (taskname != null)
                                {
                                    // The name is wrapped in double quotes so a task name with
                                    // spaces, such as Daily Usage, reaches the runner as one
                                    // argument.
                                    Process.Start(System.Windows.Forms.Application.StartupPath + "\\TeamsTaskRunner.exe", "\"" + taskname + "\"");
                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "avAddressCtrl_OnButtonClick--Run Now", ex.Message);
                            }
                        }
                        else
                        {
                            System.Windows.MessageBox.Show("This Module requires Tenant settings to proceed. Click Configuration module and then click Configuration settings to provide Tenant settings and Exchange settings.", "Office 365 Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("This Module requires Tenant settings to proceed. Click Configuration module and then click Configuration settings to provide Tenant settings and Exchange settings.", "Office 365 Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnRunNow_Click", ex.Message);
            }
        }

        /// <summary>
        /// Builds the property lists for the selected task and shows them in ExportTaskSettings,
        /// with no credential check. fileView is cleared but nothing here adds to it, so that
        /// section is passed empty.
        /// </summary>
        private void btnDetails_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (lvConnections.SelectedItems.Count > 0)
                {
                    var selectedItem = (LoadTileViewDetails)lvConnections.SelectedValue;

                    taskDetails = FillDetails(selectedItem.taskName, selectedItem.scheduleType);
                    connView.Clear();
                    folderView.Clear();
                    fileView.Clear();
                    scheView.Clear();

                    // LoadConnectionDetails and LoadScheduleDetails read the selected row
                    // themselves, so they depend on the selection still being set. Each loader
                    // logs its own failures, so the dialog opens with whatever rows were added.
                    LoadConnectionDetails(taskDetails);
                    LoadFolderDetails(taskDetails);
                    LoadScheduleDetails(taskDetails);
                    var teamsScheduler = new ExportTaskSettings(connView, folderView, fileView, scheView)
                    {
                        StartPosition = System.Windows.Forms.FormStartPosition.CenterParent,
                    };
                    teamsScheduler.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog("MainWindow", "Hyperlink_Click_1()", ex.Message);
            }
        }

        /// <summary>
        /// Opens TaskHistory for the selected task name with the teams tag, with no credential
        /// check. The FillDetails call only refreshes the shared taskDetails property; the dialog
        /// is not given it.
        /// </summary>
        private void btnHistory_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (lvConnections.SelectedItems.Count > 0)
                {
                    var selectedItem = (LoadTileViewDetails)lvConnections.SelectedValue;
                    taskDetails = FillDetails(selectedItem.taskName, selectedItem.scheduleType);
                    var tasKHistory = new TaskHistory(selectedItem.taskName, "teams")
                    {
                        StartPosition = System.Windows.Forms.FormStartPosition.CenterParent,
                    };
                    tasKHistory.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog("MainWindow", "Hyperlink_Click()", ex.Message);
            }
        }
    }
}

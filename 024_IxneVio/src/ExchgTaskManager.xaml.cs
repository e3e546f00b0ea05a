/*
 * Lists the Exchange report tasks saved on disk as tiles and lets the user create, edit, copy,
 * delete, run and inspect them. Task folders live under a root read from settings.xml in the
 * common application data tree, or under a fixed common documents folder when that file is absent.
 * Each task folder holds <name>.xml with the task properties and may hold ScheduleDetails.xml.
 * LoadScheduledTasks scans the folders, parses each one through FillDetails and binds the tiles to
 * lvConnections; the handlers that create, edit, copy or delete a task call it again afterwards.
 * Most actions first require a stored tenant user name plus either a password or MFA, and the
 * taskDetails property and four row lists are shared state that each call overwrites.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;

using Forms = System.Windows.Forms;
using Common = MailSuite.Support;
using Pelvera.Office.Application.Logging;


namespace IxneVio
{
    /// <summary>
    /// Interaction logic for ExchgTaskManager.xaml
    /// </summary>
    public partial class ExchgTaskManager : UserControl
    {
        /// <summary>
        /// Only builds the XAML tree; the task list is filled later, when the Loaded event calls
        /// LoadScheduledTasks.
        /// </summary>
        public ExchgTaskManager()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Row lists for the details dialog, one per section. They are fields so the details
        /// handlers can clear them, let the Load*Details helpers append rows, and then hand all
        /// four to ExportTaskSettings.
        /// </summary>
        List<ExportTaskSettings.ConnectionDetailsView> connView = new List<ExportTaskSettings.ConnectionDetailsView>();
        List<ExportTaskSettings.ExportFolderDetailsView> folderView = new List<ExportTaskSettings.ExportFolderDetailsView>();
        List<ExportTaskSettings.ExportFileDetailsView> fileView = new List<ExportTaskSettings.ExportFileDetailsView>();
        List<ExportTaskSettings.ScheduleDetailsView> scheView = new List<ExportTaskSettings.ScheduleDetailsView>();
        /// <summary>
        /// Source name that the delete and copy handlers pass to the error log.
        /// </summary>
        private string ModuleName = "ExchgTaskManager";
        /// <summary>
        /// Holds whatever FillDetails read last, because every FillDetails call replaces it. After
        /// LoadScheduledTasks it holds the task from the last folder scanned, not the selected one.
        /// </summary>
        public ExchgXmlDetails taskDetails { get; set; }

        /// <summary>
        /// Rebuilds the tile list from the task folders on disk. The buttons are enabled first and
        /// are switched off only when the task root is missing or has no subfolders. An exception
        /// outside the per-task loop, such as an unreadable settings.xml, is logged; ItemsSource
        /// keeps its earlier value while the buttons stay enabled.
        /// </summary>
        public void LoadScheduledTasks()
        {
            try
            {
                // Optimistic default: each path below that finds nothing to list collapses the
                // list and disables these same seven buttons again.
                lvConnections.Visibility = Visibility.Visible;
                btnEditTask.IsEnabled = true;
                btnCopyTask.IsEnabled = true;
                btnDeleteTask.IsEnabled = true;
                btnRunNow.IsEnabled = true;
                btnOpen.IsEnabled = true;
                btnDetails.IsEnabled = true;
                btnHistory.IsEnabled = true;
               
                string appDataPath = string.Empty;

                // The config folder is created when missing, so it exists after the first load
                // even if settings.xml does not. The same path is built again in FillDetails,
                // LoadScheduleDetails and both delete handlers, and all of them must resolve to
                // the same root.
                string system32Path = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!Directory.Exists(system32Path))
                {
                    Directory.CreateDirectory(system32Path);
                }
                string configpath = string.Format("{0}\\{1}", system32Path, "settings.xml");

                // Without settings.xml the root falls back to a fixed folder under the common
                // documents folder.
                if (!File.Exists(configpath))
                {
                    appDataPath = string.Format("{0}\\{1}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite");
                }
                else
                {
                    XDocument xConfig = XDocument.Load(configpath);
                    // Each AppdataFolder element overwrites appDataPath, so when there are
                    // several, the last one with a Location child wins. An element without
                    // Location throws on .Value; the exception is logged here and the earlier
                    // value is kept.
                    foreach (var elem in xConfig.Descendants("AppdataFolder"))
                    {
                        try
                        {
                            appDataPath = elem.Element("Location").Value;
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("ConnectorParent", "AppDataFolderRead", ex.Message);
                        }
                    }
                }

                // Creates the root on first run. The ExchgOnlineReporter subfolder is not created
                // here, so a fresh root falls through to the collapsed, disabled state in the else
                // branch.
                if (!Directory.Exists(appDataPath))
                {
                    Directory.CreateDirectory(appDataPath);
                }
                if (Directory.Exists(appDataPath + "\\Task Settings\\ExchgOnlineReporter"))
                {
                    // Each subfolder name is taken as a task name. FillDetails then looks for
                    // <root>\Task Settings\ExchgOnlineReporter\<name>\<name>.xml, so the folder
                    // name and the file name must match.
                    string[] subdirectoryEntries = Directory.GetDirectories(string.Format("{0}\\Task Settings\\ExchgOnlineReporter", appDataPath));

                    List<LoadTileViewDetails> lstTileDetails = new List<LoadTileViewDetails>();
                    foreach (string subdirectory in subdirectoryEntries)
                    {
                        // Per-task try: if building one tile throws, for example because a value
                        // the tile needs is missing, the error is logged, that folder is left out,
                        // and the remaining folders still load.
                        try
                        {
                            DirectoryInfo tmp = new DirectoryInfo(subdirectory);
                            string appName = tmp.Name;
                                // Each FillDetails call builds a new ExchgXmlDetails, so the
                                // values captured for this tile do not change when the field is
                                // replaced for the next folder.
                                taskDetails = FillDetails(appName,"schedule");

                                string sTaskName = String.Format("{0}", appName);
                                string sTaskType = string.Empty;
                                sTaskType = taskDetails.ReportCategoryHeader.Trim();
                                string sDestination = string.Empty;
                                sDestination = String.Format("{0}", taskDetails.ExportPath);
                                string sDescription = string.Empty;
                                sDescription = String.Format("{0}", taskDetails.Description);
                                
                                // The report category header fills both taskType and
                                // reportCategory. scheduleType is the fixed key "schedule", which
                                // later handlers pass back to FillDetails.
                                lstTileDetails.Add(new LoadTileViewDetails { taskDescription = sDescription, taskName = appName, taskDestination = sDestination, taskType = sTaskType, reportCategory = sTaskType, userName = taskDetails.UserName, reportName = taskDetails.ReportHeader, scheduleType = "schedule" });
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("ConnectorParent", "loadscheduledtasks", ex.Message);
                        }
                    }
                        // This tests the number of folders, not tiles; folders whose tile failed
                        // to build still count toward it.
                        if (subdirectoryEntries.Length == 0)
                        {
                            lvConnections.Visibility = Visibility.Collapsed;
                            btnEditTask.IsEnabled = false;
                            btnCopyTask.IsEnabled = false;
                            btnDeleteTask.IsEnabled = false;
                            btnRunNow.IsEnabled = false;
                            btnOpen.IsEnabled = false;
                            btnDetails.IsEnabled = false;
                            btnHistory.IsEnabled = false;
                        }
                        // Assigning a new list replaces the old one as a whole, so a reload drops
                        // deleted tasks and picks up new or copied ones.
                        lvConnections.ItemsSource = lstTileDetails;
                        // Selecting the first tile gives the button handlers, which read
                        // SelectedValue, a task to act on as soon as the list appears.
                        if (lstTileDetails.Count > 0)
                        {
                            lvConnections.SelectedIndex = 0;
                            lvConnections.Focus();
                        }
                    
                }
                else
                {
                    // The root has no ExchgOnlineReporter folder yet, so there is nothing to list.
                    lvConnections.Visibility = Visibility.Collapsed;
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
                ErrorLog.ActiveErrorLogWriter.WriteToLog("MainWindow", "LoadScheduledtasks", ex.Message);
            }
        }

        /// <summary>
        /// Reads one task's &lt;name&gt;.xml into a new ExchgXmlDetails, stores it in the
        /// taskDetails field and returns it. No exception leaves this method. A failed load is
        /// logged and returns an object with no values read; a bad field is logged and leaves the
        /// fields after it unread. The scheduleType argument is not consulted when building the
        /// path.
        /// </summary>
        public ExchgXmlDetails FillDetails(string selectedNodeText, string scheduleType)
        {
            taskDetails = new ExchgXmlDetails();
            try
            {
                string appDataPath = string.Empty;

                // Same config lookup as in LoadScheduledTasks; here it yields the full file path
                // rather than the root folder.
                string system32Path = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!Directory.Exists(system32Path))
                {
                    Directory.CreateDirectory(system32Path);
                }
                string configpath = string.Format("{0}\\{1}", system32Path, "settings.xml");

                if (!File.Exists(configpath))
                {
                    // Example: task "Weekly" without settings.xml resolves to <common
                    // documents>\<suite folder>\Task
                    // Settings\ExchgOnlineReporter\Weekly\Weekly.xml.
                    appDataPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "ExchgOnlineReporter", selectedNodeText, selectedNodeText, ".xml");
                }
                else
                {
                    XDocument xConfig = XDocument.Load(configpath);
                    foreach (var elem in xConfig.Descendants("AppdataFolder"))
                    {
                        try
                        {
                            // The full file path is built inside the loop, so again the last
                            // AppdataFolder that has a Location decides which file is read.
                            appDataPath = String.Format("{0}\\{1}\\{2}\\{3}\\{4}{5}", elem.Element("Location").Value, "Task Settings", "ExchgOnlineReporter", selectedNodeText, selectedNodeText, ".xml");
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("ConnectorParent", "AppDataFolderRead", ex.Message);
                        }
                    }
                }

                // A missing or unreadable file throws here and goes to the outer catch, which
                // returns the new, unfilled object.
                XDocument xTaskDet = XDocument.Load(appDataPath);
                // Every TaskProperties element writes into the same object, so if there are
                // several, the later element overwrites field by field.
                foreach (var element in xTaskDet.Descendants("TaskProperties"))
                {
                    // Required fields share this one try. The first missing element (its .Value
                    // access fails) or unparsable value stops reading this element; only the
                    // fields assigned before it keep their values.
                    try
                    {
                        taskDetails.ReportName = element.Element("ReportName").Value;
                        taskDetails.ReportCategory = element.Element("ReportCategory").Value;
                        taskDetails.ReportHeader = element.Element("ReportHeader").Value;
                        taskDetails.ReportCategoryHeader = element.Element("ReportCategoryHeader").Value;
                        taskDetails.StatisticsType = element.Element("StatisticsType").Value;
                        // int.Parse uses the current culture and throws on an empty or non-numeric
                        // value, which ends reading this element here.
                        taskDetails.InactiveDays = int.Parse(element.Element("InactiveDays").Value);
                        // bool.Parse accepts "True" or "False" in any letter case, with spaces
                        // around them allowed; any other text throws.
                        taskDetails.ExportChecked = bool.Parse(element.Element("ExportChecked").Value);
                        taskDetails.ExportPath = element.Element("ExportPath").Value;
                        taskDetails.OverwriteConditions = element.Element("OverwriteConditions").Value;
                        taskDetails.EmailChecked = bool.Parse(element.Element("EmailChecked").Value);

                        // Optional group: a file without these elements still loads. Order
                        // matters, because a missing EmailtoOwnerChecked also leaves the three
                        // fields after it unset, and nothing is logged.
                        try
                        {
                            taskDetails.EmailtoOwnerChecked = bool.Parse(element.Element("EmailtoOwnerChecked").Value);
                            taskDetails.EmailOwnerAttachmentFormat = element.Element("EmailOwnerAttachmentFormat").Value;
                            taskDetails.EmailOwnerCompressChecked = bool.Parse(element.Element("EmailOwnerCompressChecked").Value);
                            taskDetails.EmailtoManualChecked = bool.Parse(element.Element("EmailtoManualChecked").Value);
                        }
                        catch
                        {
                        }
                        
                        // Back in the required block: these mail settings must be present for the
                        // fields from Description onward to be read.
                        taskDetails.SmtpServer = element.Element("SmtpServer").Value;
                        taskDetails.EmailFrom = element.Element("EmailFrom").Value;
                        taskDetails.EmailTo = element.Element("EmailTo").Value;
                        taskDetails.EmailSubject = element.Element("EmailSubject").Value;
                        taskDetails.EmailAttachmentFormat = element.Element("EmailAttachmentFormat").Value;
                        taskDetails.EmailCompressChecked = bool.Parse(element.Element("EmailCompressChecked").Value);
                        taskDetails.EmailBodyText = element.Element("EmailBodyText").Value;

                        // Same optional pattern: if strCustomFields2 is missing, strCustomFields1
                        // is still kept.
                        try
                        {
                            taskDetails.strCustomFields1 = element.Element("strCustomFields1").Value;
                            taskDetails.strCustomFields2 = element.Element("strCustomFields2").Value;
                        }
                        catch
                        { }

                        // Description and UserName feed the tile text in LoadScheduledTasks and
                        // the details dialog.
                        taskDetails.Description = element.Element("Description").Value;
                        taskDetails.TenantName = element.Element("TenantName").Value;

                        taskDetails.UserName = element.Element("UserName").Value;

                        // AllOrOne is parsed as an int. If any of these five fails, the fields
                        // after it stay unset and nothing is logged.
                        try
                        {
                            taskDetails.Exceed = element.Element("Exceed").Value;
                            taskDetails.InternalSignal = element.Element("InternalSignal").Value;
                            taskDetails.RecipientSelection = element.Element("RecipientSelection").Value;
                            taskDetails.AllOrOne = int.Parse(element.Element("AllOrOne").Value);
                            taskDetails.DateSeries = element.Element("DateSeries").Value;
                        }
                        catch
                        {

                        }
                        // Dates are tried in three ways: a general parse in the current culture, which
                        // the scheduler writes them in and the runner reads them with, then
                        // day-dash-month-dash-year, then day-slash-month-slash-year, each with a
                        // 24-hour time. This lets files written under different regional formats
                        // load.
                        try
                        {
                            // If StartDate parses but EndDate throws, the next attempt parses both
                            // again. If that attempt then fails on StartDate, StartDate keeps the
                            // value set here.
                            taskDetails.StartDate = Convert.ToDateTime(element.Element("StartDate").Value, CultureInfo.CurrentCulture);
                            taskDetails.EndDate = Convert.ToDateTime(element.Element("EndDate").Value, CultureInfo.CurrentCulture);
                        }
                        catch 
                        {
                            try
                            {
                                // ParseExact needs an exact match: two-digit day and month,
                                // four-digit year, and a 24-hour time with seconds. A value
                                // without its time part fails this attempt.
                                taskDetails.StartDate = DateTime.ParseExact(element.Element("StartDate").Value,"dd-MM-yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                                taskDetails.EndDate = DateTime.ParseExact(element.Element("EndDate").Value, "dd-MM-yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                            }
                            catch 
                            {
                                try
                                {
                                    // Last format: the same fields as the dash form but separated
                                    // by slashes.
                                    taskDetails.StartDate = DateTime.ParseExact(element.Element("StartDate").Value, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                                    taskDetails.EndDate = DateTime.ParseExact(element.Element("EndDate").Value, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                                }
                                catch (Exception et)
                                {
                                    // Reached only when all three formats fail; the dates then
                                    // keep any value an earlier attempt set. Reading .Value again
                                    // here throws if the element itself is absent, and that
                                    // exception skips the two folder flags below.
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog("FillDet", "Start&End Date", new object[] { et.Message, element.Element("StartDate").Value.ToString(), element.Element("EndDate").Value.ToString(), });
                                }
                            }
                            
                        }
                        
                        // These are read last, so any failure in the required block above leaves
                        // them unset.
                        taskDetails.IncludeSubFolders = bool.Parse(element.Element("IncludeSubFolders").Value);
                        taskDetails.IncludeCustomFolders = bool.Parse(element.Element("IncludeCustomFolders").Value);

                        
                    }
                    catch (Exception ex)
                    {
                        // The partially filled object is still returned to the caller after this
                        // entry is logged.
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("ConnectorParent", "FillDetails_TaskDetails", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ConnectorParent", "FillDetails()", ex.Message);
            }
            return taskDetails;
        }

        /// <summary>
        /// Maps a task-type key to its display label by exact, case-sensitive comparison. Any other
        /// key, null included, gets the message-folders label.
        /// </summary>
        public string GetTaskType(string xmlType)
        {
            if (xmlType == "dbtosp")
                return "Data Source to SharePoint";
            else if (xmlType == "sptodb")
                return "SharePoint to Data Source";
            else if (xmlType == "dbtosplibrary")
                return "Data Source to SharePoint Library";
            else if (xmlType == "extosp")
                return "Exchange to SharePoint";
            return "Message Folders to SharePoint";
        }


        /// <summary>
        /// Row bound to each tile in lvConnections. LoadScheduledTasks creates one per task folder
        /// with scheduleType set to "schedule". The handlers read taskName and scheduleType back
        /// from the selected tile to find the task on disk.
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
        #region events
        /// <summary>
        /// WPF can raise Loaded again when the control is re-added to the visual tree, so the list
        /// is read from disk again each time the control appears.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            LoadScheduledTasks();
        }

        /// <summary>
        /// Starts the task runner for the selected tile without asking for confirmation. It uses
        /// the same tenant check as the other actions: a stored user name plus either a password or
        /// MFA.
        /// </summary>
        private void runConnection_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(Common.Valuestore.UserName))
            {
                if (!string.IsNullOrEmpty(Common.Valuestore.Password) || Common.Valuestore.UseMFA)
                {
                    try
                    {
                        // With nothing selected, the as-cast yields null and .taskName throws; the
                        // catch logs this and shows the user nothing.
                        string tasknew = (lvConnections.SelectedValue as LoadTileViewDetails).taskName;
                        if (tasknew != null)
                        {
                            // The runner is looked up in the folder of the running executable. The
                            // task name is wrapped in quotes so a name with spaces arrives as one
                            // argument. Process.Start does not wait for the runner, and the list
                            // is not refreshed.
                            Process.Start(System.Windows.Forms.Application.StartupPath + "\\ExchgTaskRunner.exe", "\"" + tasknew + "\"");
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchgTaskManager", "avAddressCtrl_OnButtonClick--Run Now", ex.Message);
                    }
                }
                else
                {
                    // Shown when a user name is stored but there is neither a password nor MFA;
                    // the outer else shows the same text when the user name is missing.
                    MessageBox.Show("This Module requires Tenant settings to proceed. Click Configuration module and then click Configuration settings to provide Tenant settings and Exchange settings.", "Office 365 Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            else
            {
                MessageBox.Show("This Module requires Tenant settings to proceed. Click Configuration module and then click Configuration settings to provide Tenant settings and Exchange settings.", "Office 365 Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        private void openLocation_Click(object sender, RoutedEventArgs e)
        {
        }

        private void lvConnections_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Preview events tunnel, so this runs before the tile's own controls handle the click. It
        /// selects the clicked tile first, so buttons or links inside the tile act on that tile.
        /// </summary>
        private void lvConnections_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                FrameworkElement fe = e.OriginalSource as FrameworkElement;
                if (fe != null)
                {
                    // The clicked element inherits the tile's item as its DataContext. Elements
                    // without one fail the as-cast, and the selection is left alone.
                    LoadTileViewDetails data = fe.DataContext as LoadTileViewDetails;
                    if (data != null)
                    {
                        lvConnections.SelectedItem = data;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("MainWindow", "lvConnections_PreviewMouseLeftButtonDown()", ex.Message);
            }
        }

        /// <summary>
        /// Opens the run history of the selected tile in a modal WinForms dialog keyed by the task
        /// name and "exchg". FillDetails runs first and refreshes the taskDetails field, although
        /// the dialog is given only the name.
        /// </summary>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (lvConnections.SelectedItems.Count > 0)
                {
                    LoadTileViewDetails selectedScheduleDetails = (LoadTileViewDetails)lvConnections.SelectedValue;
                    taskDetails = FillDetails(selectedScheduleDetails.taskName, selectedScheduleDetails.scheduleType);
                    Forms.Form form2 = new SPOnlineReporter.TaskHistory(selectedScheduleDetails.taskName, "exchg");
                    form2.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
                    form2.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("MainWindow", "Hyperlink_Click()", ex.Message);
            }
        }

        /// <summary>
        /// Builds the details dialog for the selected tile. The four row lists are reused fields,
        /// so they are cleared before the Load*Details helpers append to them; otherwise rows from
        /// the previously shown task would appear again.
        /// </summary>
        private void Hyperlink_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                if (lvConnections.SelectedItems.Count > 0)
                {
                    LoadTileViewDetails selectedScheduleDetails = (LoadTileViewDetails)lvConnections.SelectedValue;

                    taskDetails = FillDetails(selectedScheduleDetails.taskName,selectedScheduleDetails.scheduleType);
                    string tasknew = selectedScheduleDetails.taskName;
                    connView.Clear();
                    folderView.Clear();
                    fileView.Clear();
                    scheView.Clear();

                    // The connection, folder and schedule helpers each catch their own errors. A
                    // failing section leaves its list short, and the dialog still opens with the
                    // rest.
                    LoadConnectionDetails(taskDetails);
                    LoadFolderDetails(taskDetails);
                    LoadFileDetails(taskDetails);
                    LoadScheduleDetails(taskDetails);

                    // ShowDialog blocks, so the row lists are not cleared or refilled while the
                    // dialog is open.
                    ExportTaskSettings taskSettings = new ExportTaskSettings(connView, folderView, fileView, scheView);
                    taskSettings.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
                    taskSettings.ShowDialog();
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("MainWindow", "Hyperlink_Click_1()", ex.Message);
            }
        }

        private void LoadFileDetails(ExchgXmlDetails taskDetails)
        {

        }

        /// <summary>
        /// Adds a single Export Location row from the parsed ExportPath.
        /// </summary>
        private void LoadFolderDetails(ExchgXmlDetails taskDetails)
        {
            try
            {

                folderView.Add(new ExportTaskSettings.ExportFolderDetailsView { Property = "Export Location", Value = taskDetails.ExportPath });
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchgTaskManager", "LoadFolderDetails", ex.Message);
            }
        }

        /// <summary>
        /// Adds three rows. The task name comes from the selected tile rather than from
        /// taskDetails, so a selection must exist; the task type is a fixed label.
        /// </summary>
        private void LoadConnectionDetails(ExchgXmlDetails taskDetails)
        {
            try
            {
                string sTaskType = string.Empty;
                
                string taskName = ((LoadTileViewDetails)lvConnections.SelectedValue).taskName;
                sTaskType = "Exchange Report Schedule";
                
                connView.Add(new ExportTaskSettings.ConnectionDetailsView { Property = "Task Name", Value = taskName });
                connView.Add(new ExportTaskSettings.ConnectionDetailsView { Property = "Task Type", Value = sTaskType });
                connView.Add(new ExportTaskSettings.ConnectionDetailsView { Property = "User Name", Value = taskDetails.UserName });
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchgTaskManager", "LoadConnectionDetails", ex.Message);
            }
        }

        /// <summary>
        /// Adds the schedule type and start time of the task's first trigger, as the scheduler
        /// library loads them for this task name.
        /// </summary>
        private void LoadScheduleDetails(ExchgXmlDetails taskDetails)
        {
            try
            {
                PelveraTaskScheduler.ScheduleTaskSettings schedulerHandler = new PelveraTaskScheduler.ScheduleTaskSettings();

                string taskName = ((LoadTileViewDetails)lvConnections.SelectedValue).taskName;
                string appDataPath = string.Empty;

                string system32Path = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!Directory.Exists(system32Path))
                {
                    Directory.CreateDirectory(system32Path);
                }
                string configpath = string.Format("{0}\\{1}", system32Path, "settings.xml");

                if (!File.Exists(configpath))
                {
                    appDataPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}.xml", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "ExchgOnlineReporter", taskName, "ScheduleDetails");
                }
                else
                {
                    XDocument xConfig = XDocument.Load(configpath);
                    foreach (var elem in xConfig.Descendants("AppdataFolder"))
                    {
                        try
                        {
                            appDataPath = String.Format("{0}\\{1}\\{2}\\{3}\\{4}.xml", elem.Element("Location").Value, "Task Settings", "ExchgOnlineReporter", taskName, "ScheduleDetails");
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("MainWindow", "AppDataFolderRead", ex.Message);
                        }
                    }
                }

                // Index 0 requires at least one trigger. For a task with none, this throws, the
                // catch logs it, and the schedule section of the dialog stays empty.
                PelveraTaskScheduler.ScheduleTrigger trigger = new PelveraTaskScheduler.ScheduleTaskSettings().LoadScheduleSettings(taskName).Triggers[0];

                scheView.Add(new ExportTaskSettings.ScheduleDetailsView { Property = "Schedule Type", Value = trigger.ScheduleRunType.ToString() });
                // ToString formats the start time with the current culture, so the displayed text
                // follows regional settings.
                scheView.Add(new ExportTaskSettings.ScheduleDetailsView { Property = "Start Date", Value = trigger.StartDateTime.ToString() });
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchgTaskManager", "loadscheduledetails", ex.Message);
            }
        }

        /// <summary>
        /// Opens the scheduler form in edit mode (first argument true) with the parsed details and
        /// task name, and passes it the stored tenant credentials and log folder. It then reloads
        /// the list so that changes saved in the form appear. btnEditTask_Click runs the same
        /// steps.
        /// </summary>
        private void editConnection_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                if (!string.IsNullOrEmpty(Common.Valuestore.UserName))
                {
                    if (!string.IsNullOrEmpty(Common.Valuestore.Password) || Common.Valuestore.UseMFA)
                    {
                        // The wait cursor covers the file reads. The inner try ensures it is reset
                        // even when opening the editor fails, because the reset follows that
                        // catch.
                        Mouse.OverrideCursor = Cursors.Wait;
                        try
                        {
                            if (lvConnections.SelectedValue != null)
                            {
                                LoadTileViewDetails selectedScheduleDetails = (LoadTileViewDetails)lvConnections.SelectedValue;
                                string comboScheduleType = string.Empty;
                                string selectedschedule = selectedScheduleDetails.taskName;
                                // This local shadows the taskDetails field, but FillDetails
                                // overwrites the field as well.
                                ExchgXmlDetails taskDetails = FillDetails(selectedScheduleDetails.taskName, selectedScheduleDetails.scheduleType);

                                string cletter = string.Empty;

                                ExchgScheduler expOnline = new ExchgScheduler(true, taskDetails, selectedScheduleDetails.taskName
                                    );
                                expOnline.onlineUsername = Common.Valuestore.UserName;
                                expOnline.onlinePassword = Common.Valuestore.Password;
                                expOnline.logFolder = Common.Valuestore.PublicFolderPath;
                                expOnline.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
                                // ShowDialog blocks until the form closes, so the reload below
                                // runs after any save.
                                expOnline.ShowDialog();
                                LoadScheduledTasks();
                            }

                            else
                            {
                                MessageBox.Show("Select a valid Task to edit", "Edit Task", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchgTaskManager", "avAddressCtrl_OnButtonClick--Edit Task", ex.Message);
                        }
                        Mouse.OverrideCursor = null;
                    }
                    else
                    {
                        MessageBox.Show("This Module requires Tenant settings to proceed. Click Configuration module and then click Configuration settings to provide Tenant settings and Exchange settings.", "Office 365 Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
                else
                {
                    MessageBox.Show("This Module requires Tenant settings to proceed. Click Configuration module and then click Configuration settings to provide Tenant settings and Exchange settings.", "Office 365 Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchgTaskManager", "editConnection_Click", ex.Message);
            }
        }

        /// <summary>
        /// Deletes the selected task after a Yes/No confirmation: first its scheduler entry, then
        /// its whole folder, then it reloads the list. btnDeleteTask_Click repeats these steps.
        /// </summary>
        private void deleteConnection_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(Common.Valuestore.UserName))
                {
                    if (!string.IsNullOrEmpty(Common.Valuestore.Password) || Common.Valuestore.UseMFA)
                    {
                        Mouse.OverrideCursor = Cursors.Wait;
                        try
                        {
                            // With nothing selected, the cast gives null and .taskName throws to
                            // the catch below. So the "Select a valid Task" message appears only
                            // for a tile whose taskName is null.
                            string delTask = ((LoadTileViewDetails)lvConnections.SelectedValue).taskName;
                            if (delTask != null)
                            {
                                Forms.DialogResult DlgResult = Forms.MessageBox.Show("Are you sure you want to delete the selected Task?", "Delete", Forms.MessageBoxButtons.YesNo, Forms.MessageBoxIcon.Exclamation);
                                // Any answer other than Yes leaves disk and list untouched, and
                                // the cursor is still reset after the try.
                                if (DlgResult == Forms.DialogResult.Yes)
                                {
                                    string appDataPath = string.Empty;

                                    string system32Path = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                                    if (!Directory.Exists(system32Path))
                                    {
                                        Directory.CreateDirectory(system32Path);
                                    }
                                    string configpath = string.Format("{0}\\{1}", system32Path, "settings.xml");

                                    if (!File.Exists(configpath))
                                    {
                                        // This is the task folder, one level above its <name>.xml;
                                        // for task "Weekly" it ends in
                                        // ...\ExchgOnlineReporter\Weekly.
                                        appDataPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "ExchgOnlineReporter", delTask);
                                    }
                                    else
                                    {
                                        XDocument xConfig = XDocument.Load(configpath);
                                        foreach (var elem in xConfig.Descendants("AppdataFolder"))
                                        {
                                            try
                                            {
                                                // Again the last AppdataFolder with a Location
                                                // decides the path, matching how FillDetails
                                                // resolves the same task.
                                                appDataPath = String.Format("{0}\\{1}\\{2}\\{3}", elem.Element("Location").Value, "Task Settings", "ExchgOnlineReporter", delTask);
                                            }
                                            catch (Exception ex)
                                            {
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "avAddressCtrl_OnButtonClick--AppDataFolderRead-Delete Task", ex.Message);
                                            }
                                        }
                                    }

                                    // The presence of ScheduleDetails.xml decides whether the
                                    // scheduler entry is removed. This check must run before the
                                    // folder is deleted, because the file lives inside that
                                    // folder.
                                    if (File.Exists(String.Format("{0}\\{1}.xml", appDataPath, "ScheduleDetails")))
                                    {
                                        try
                                        {
                                            // If removing the scheduler entry fails, the failure
                                            // is logged and the folder is still deleted.
                                            new PelveraTaskScheduler.ScheduleTaskSettings().DeleteTask(delTask);
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog("mdifrm", "avAddressCtrl_OnButtonClick", ex.Message);
                                        }
                                    }
                                    if (Directory.Exists(appDataPath))
                                    {
                                        // Recursive delete removes every file of the task. An I/O
                                        // error here skips the reload and goes to the catch below.
                                        Directory.Delete(appDataPath, true);
                                    }
                                    // Reloading rebinds the list without the deleted task and
                                    // selects the first remaining tile, if there is one.
                                    LoadScheduledTasks();
                                }
                            }
                            else
                            {
                                Forms.MessageBox.Show("Select a valid Task to delete", "Delete Task", Forms.MessageBoxButtons.OK, Forms.MessageBoxIcon.Exclamation);
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "avAddressCtrl_OnButtonClick--DeleteTask", ex.Message);
                        }
                        Mouse.OverrideCursor = null;
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("This Module requires Tenant settings to proceed. Click Configuration module and then click Configuration settings to provide Tenant settings and Exchange settings.", "Office 365 Suite", System.Windows.Forms.MessageBoxButtons.OK, Forms.MessageBoxIcon.Information);
                    }
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("This Module requires Tenant settings to proceed. Click Configuration module and then click Configuration settings to provide Tenant settings and Exchange settings.", "Office 365 Suite", System.Windows.Forms.MessageBoxButtons.OK, Forms.MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnDeleteTask_Click", ex.Message);
            }
        }

        /// <summary>
        /// Checks for a selection before the tenant check, so with nothing selected the user is
        /// told to pick a task first. The copy dialog receives the task name with the "mailexport"
        /// and "exchg" keys; after it closes, the list is reloaded to show the copy.
        /// </summary>
        private void copyConnection_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (lvConnections.SelectedValue != null)
                {
                    string copyTask = ((LoadTileViewDetails)lvConnections.SelectedValue).taskName;
                    if (!string.IsNullOrEmpty(Common.Valuestore.UserName))
                    {
                        if (!string.IsNullOrEmpty(Common.Valuestore.Password) || Common.Valuestore.UseMFA)
                        {
                            try
                            {
                                if (!string.IsNullOrEmpty(copyTask))
                                {
                                    MailExport.CopyTask copytask = new MailExport.CopyTask(copyTask, "mailexport", "exchg");
                                    copytask.ShowDialog();
                                    LoadScheduledTasks();
                                }
                                else
                                {
                                    MessageBox.Show("Select a valid Task to copy", "Copy Task", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "avAddressCtrl_OnButtonClick--Copy Task", ex.Message);
                            }
                        }
                        else
                        {
                            MessageBox.Show("This Module requires Tenant settings to proceed. Click Configuration module and then click Configuration settings to provide Tenant settings and Exchange settings.", "Office 365 Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    }
                    else
                    {
                        MessageBox.Show("This Module requires Tenant settings to proceed. Click Configuration module and then click Configuration settings to provide Tenant settings and Exchange settings.", "Office 365 Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
                else
                {
                    MessageBox.Show("Select a valid Task to copy", "Copy Task", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "copyConnection_Click", ex.Message);
            }
        }




        #endregion

        /// <summary>
        /// Opens the scheduler in create mode with no details and an empty name, then reloads so
        /// the new task appears. No tenant check runs here, and no credentials are set on the form.
        /// </summary>
        private void btnNewTask_Click(object sender, RoutedEventArgs e)
        {

            ExchgScheduler newConnection = new ExchgScheduler(false, null, "");
            newConnection.ShowDialog();
            LoadScheduledTasks();
        }

        /// <summary>
        /// Same steps as editConnection_Click, wired to the toolbar button: tenant check, parse the
        /// selected task, open the editor modally, reload.
        /// </summary>
        private void btnEditTask_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                if (!string.IsNullOrEmpty(Common.Valuestore.UserName))
                {
                    if (!string.IsNullOrEmpty(Common.Valuestore.Password) || Common.Valuestore.UseMFA)
                    {
                        Mouse.OverrideCursor = Cursors.Wait;
                        try
                        {
                            if (lvConnections.SelectedValue != null)
                            {
                                LoadTileViewDetails selectedScheduleDetails = (LoadTileViewDetails)lvConnections.SelectedValue;
                                string comboScheduleType = string.Empty;
                                string selectedschedule = selectedScheduleDetails.taskName;
                                ExchgXmlDetails taskDetails = FillDetails(selectedScheduleDetails.taskName, selectedScheduleDetails.scheduleType);

                                string cletter = string.Empty;

                                ExchgScheduler expOnline = new ExchgScheduler(true, taskDetails, selectedScheduleDetails.taskName
                                    );
                                expOnline.onlineUsername = Common.Valuestore.UserName;
                                expOnline.onlinePassword = Common.Valuestore.Password;
                                expOnline.logFolder = Common.Valuestore.PublicFolderPath;
                                expOnline.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
                                expOnline.ShowDialog();
                                LoadScheduledTasks();
                            }

                            else
                            {
                                MessageBox.Show("Select a valid Task to edit", "Edit Task", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchgTaskManager", "avAddressCtrl_OnButtonClick--Edit Task", ex.Message);
                        }
                        Mouse.OverrideCursor = null;
                    }
                    else
                    {
                        MessageBox.Show("This Module requires Tenant settings to proceed. Click Configuration module and then click Configuration settings to provide Tenant settings and Exchange settings.", "Office 365 Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
                else
                {
                    MessageBox.Show("This Module requires Tenant settings to proceed. Click Configuration module and then click Configuration settings to provide Tenant settings and Exchange settings.", "Office 365 Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchgTaskManager", "editConnection_Click", ex.Message);
            }
        }

        /// <summary>
        /// Same flow as copyConnection_Click, from the toolbar button: selection first, then the
        /// tenant check, then the modal copy dialog and a reload.
        /// </summary>
        private void btnCopyTask_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (lvConnections.SelectedValue != null)
                {
                    string copyTask = ((LoadTileViewDetails)lvConnections.SelectedValue).taskName;
                    if (!string.IsNullOrEmpty(Common.Valuestore.UserName))
                    {
                        if (!string.IsNullOrEmpty(Common.Valuestore.Password) || Common.Valuestore.UseMFA)
                        {
                            try
                            {
                                if (!string.IsNullOrEmpty(copyTask))
                                {
                                    MailExport.CopyTask copytask = new MailExport.CopyTask(copyTask, "mailexport", "exchg");
                                    copytask.ShowDialog();
                                    LoadScheduledTasks();
                                }
                                else
                                {
                                    MessageBox.Show("Select a valid Task to copy", "Copy Task", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "avAddressCtrl_OnButtonClick--Copy Task", ex.Message);
                            }
                        }
                        else
                        {
                            MessageBox.Show("This Module requires Tenant settings to proceed. Click Configuration module and then click Configuration settings to provide Tenant settings and Exchange settings.", "Office 365 Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    }
                    else
                    {
                        MessageBox.Show("This Module requires Tenant settings to proceed. Click Configuration module and then click Configuration settings to provide Tenant settings and Exchange settings.", "Office 365 Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
                else
                {
                    MessageBox.Show("Select a valid Task to copy", "Copy Task", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "copyConnection_Click", ex.Message);
            }
        }

        /// <summary>
        /// Same flow as deleteConnection_Click, for the toolbar button. The path built below must
        /// match the one FillDetails and LoadScheduledTasks use, or a different folder than the
        /// listed task would be removed.
        /// </summary>
        private void btnDeleteTask_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(Common.Valuestore.UserName))
                {
                    if (!string.IsNullOrEmpty(Common.Valuestore.Password) || Common.Valuestore.UseMFA)
                    {
                        Mouse.OverrideCursor = Cursors.Wait;
                        try
                        {
                            string delTask = ((LoadTileViewDetails)lvConnections.SelectedValue).taskName;
                            if (delTask != null)
                            {
                                Forms.DialogResult DlgResult = Forms.MessageBox.Show("Are you sure you want to delete the selected Task?", "Delete", Forms.MessageBoxButtons.YesNo, Forms.MessageBoxIcon.Exclamation);
                                if (DlgResult == Forms.DialogResult.Yes)
                                {
                                    string appDataPath = string.Empty;

                                    string system32Path = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                                    if (!Directory.Exists(system32Path))
                                    {
                                        Directory.CreateDirectory(system32Path);
                                    }
                                    string configpath = string.Format("{0}\\{1}", system32Path, "settings.xml");

                                    if (!File.Exists(configpath))
                                    {
                                        // Fallback root when settings.xml is absent, ending at the
                                        // selected task's folder.
                                        appDataPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "ExchgOnlineReporter", delTask);
                                    }
                                    else
                                    {
                                        XDocument xConfig = XDocument.Load(configpath);
                                        foreach (var elem in xConfig.Descendants("AppdataFolder"))
                                        {
                                            try
                                            {
                                                appDataPath = String.Format("{0}\\{1}\\{2}\\{3}", elem.Element("Location").Value, "Task Settings", "ExchgOnlineReporter", delTask);
                                            }
                                            catch (Exception ex)
                                            {
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "avAddressCtrl_OnButtonClick--AppDataFolderRead-Delete Task", ex.Message);
                                            }
                                        }
                                    }

                                    // As in the tile handler, the scheduler entry is removed
                                    // first, because this file is inside the folder deleted next.
                                    if (File.Exists(String.Format("{0}\\{1}.xml", appDataPath, "ScheduleDetails")))
                                    {
                                        try
                                        {
                                            new PelveraTaskScheduler.ScheduleTaskSettings().DeleteTask(delTask);
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog("mdifrm", "avAddressCtrl_OnButtonClick", ex.Message);
                                        }
                                    }
                                    if (Directory.Exists(appDataPath))
                                    {
                                        Directory.Delete(appDataPath, true);
                                    }
                                    LoadScheduledTasks();
                                }
                            }
                            else
                            {
                                Forms.MessageBox.Show("Select a valid Task to delete", "Delete Task", Forms.MessageBoxButtons.OK, Forms.MessageBoxIcon.Exclamation);
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "avAddressCtrl_OnButtonClick--DeleteTask", ex.Message);
                        }
                        Mouse.OverrideCursor = null;
                    }
                    else
                    {
                        Forms.MessageBox.Show("This Module requires Tenant settings to proceed. Click Configuration module and then click Configuration settings to provide Tenant settings and Exchange settings.", "Office 365 Suite", Forms.MessageBoxButtons.OK, Forms.MessageBoxIcon.Information);
                    }
                }
                else
                {
                    Forms.MessageBox.Show("This Module requires Tenant settings to proceed. Click Configuration module and then click Configuration settings to provide Tenant settings and Exchange settings.", "Office 365 Suite", Forms.MessageBoxButtons.OK, Forms.MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnDeleteTask_Click", ex.Message);
            }
        }

        /// <summary>
        /// Unlike runConnection_Click, this asks for confirmation before the tenant check;
        /// answering No does nothing.
        /// </summary>
        private void btnRunNow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MessageBoxResult _dialogResult = MessageBox.Show("Are you sure you want to run the selected task?", "Task Runner", MessageBoxButton.YesNo, MessageBoxImage.Question);

                if (_dialogResult == MessageBoxResult.Yes)
                {
                    if (!string.IsNullOrEmpty(Common.Valuestore.UserName))
                    {
                        if (!string.IsNullOrEmpty(Common.Valuestore.Password) || Common.Valuestore.UseMFA)
                        {
                            try
                            {
                                // With nothing selected, the as-cast gives null and this throws
                                // into the catch below, which logs it.
                                string tasknew = (lvConnections.SelectedValue as LoadTileViewDetails).taskName;
                                if (tasknew != null)
                                {
                                    // Launches the runner with the quoted task name and returns at
                                    // once without waiting for it to finish.
                                    Process.Start(System.Windows.Forms.Application.StartupPath + "\\ExchgTaskRunner.exe", "\"" + tasknew + "\"");
                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchgTaskManager", "avAddressCtrl_OnButtonClick--Run Now", ex.Message);
                            }
                        }
                        else
                        {
                            MessageBox.Show("This Module requires Tenant settings to proceed. Click Configuration module and then click Configuration settings to provide Tenant settings and Exchange settings.", "Office 365 Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    }
                    else
                    {
                        MessageBox.Show("This Module requires Tenant settings to proceed. Click Configuration module and then click Configuration settings to provide Tenant settings and Exchange settings.", "Office 365 Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnRunNow_Click", ex.Message);
            }
        }

        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Same as Hyperlink_Click_1: clear the reused row lists, refill them from the selected
        /// task and show the details dialog modally.
        /// </summary>
        private void btnDetails_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (lvConnections.SelectedItems.Count > 0)
                {
                    LoadTileViewDetails selectedScheduleDetails = (LoadTileViewDetails)lvConnections.SelectedValue;

                    taskDetails = FillDetails(selectedScheduleDetails.taskName, selectedScheduleDetails.scheduleType);
                    string tasknew = selectedScheduleDetails.taskName;
                    connView.Clear();
                    folderView.Clear();
                    fileView.Clear();
                    scheView.Clear();

                    LoadConnectionDetails(taskDetails);
                    LoadFolderDetails(taskDetails);
                    LoadFileDetails(taskDetails);
                    LoadScheduleDetails(taskDetails);

                    ExportTaskSettings taskSettings = new ExportTaskSettings(connView, folderView, fileView, scheView);
                    taskSettings.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
                    taskSettings.ShowDialog();
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("MainWindow", "Hyperlink_Click_1()", ex.Message);
            }
        }

        /// <summary>
        /// Same as Hyperlink_Click: parse the selected task again, then show its run history keyed
        /// by name and "exchg".
        /// </summary>
        private void btnHistory_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (lvConnections.SelectedItems.Count > 0)
                {
                    LoadTileViewDetails selectedScheduleDetails = (LoadTileViewDetails)lvConnections.SelectedValue;
                    taskDetails = FillDetails(selectedScheduleDetails.taskName, selectedScheduleDetails.scheduleType);
                    Forms.Form form2 = new SPOnlineReporter.TaskHistory(selectedScheduleDetails.taskName, "exchg");
                    form2.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
                    form2.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("MainWindow", "Hyperlink_Click()", ex.Message);
            }
        }
    }
}

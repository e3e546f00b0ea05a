/*
 * Lists saved report tasks in a WPF control and lets the user view details, see history, run,
 * edit, copy, delete and schedule them. Each task is a subfolder of "Task
 * Settings\SPOnlineReporter" holding "<name>\<name>.xml". The base folder comes from the
 * AppdataFolder/Location entry of settings.xml in the common application-data Config folder, or
 * from the common Documents folder when that file is absent. FillDetails reads a task's TaskType,
 * hands off to an SP reader or an audit reader, and both write into the shared oTaskXmlDetails
 * field. Handlers act on the row selected in lvConnections and call LoadScheduledTasks again after
 * any dialog or change.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Pelvera.Office.Application.Logging;
using PelveraTaskScheduler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MailSuite.Support;
using SPOnlineReporter.UserControls;

namespace SPOnlineReporter
{
    /// <summary>
    /// Interaction logic for TaskManager.xaml
    /// </summary>
    public partial class TaskManager : UserControl
    {
        /// <summary>
        /// Shared holder for the details of the task most recently read. FillDetails replaces it
        /// with a new instance on every call, and the SP and audit readers fill that instance in
        /// place, so whatever reads it afterwards sees the last task loaded.
        /// </summary>
        TaskXmlDetails oTaskXmlDetails = new TaskXmlDetails();
        /// <summary>
        /// These detail lists are static, so every TaskManager instance shares them.
        /// PopulateDetails replaces all six with new lists of property/value rows, and
        /// lblName_Click passes them to the TaskSettings dialog.
        /// </summary>
        static List<TaskSettings.ConnectionDetailsView> ConnectionDetails = new List<TaskSettings.ConnectionDetailsView>();
        static List<TaskSettings.SourceDetailsView> SourceDetails = new List<TaskSettings.SourceDetailsView>();
        static List<TaskSettings.EmailDetailsView> EmailDetails = new List<TaskSettings.EmailDetailsView>();
        static List<TaskSettings.PublishDetailsView> PublishDetails = new List<TaskSettings.PublishDetailsView>();
        static List<TaskSettings.ExportDetailsView> ExportDetails = new List<TaskSettings.ExportDetailsView>();
        static List<TaskSettings.ScheduleDetailsView> ScheduleDetails = new List<TaskSettings.ScheduleDetailsView>();
        /// <summary>
        /// Source name used when GetSPXmlDetails, GetAuditXmlDetails and GetDateRange write to the
        /// error log. Other methods pass literal source names instead.
        /// </summary>
        string g_ModuleName = "SPOnlineReporter_TaskManager";
        /// <summary>
        /// Working list of recipients read from the audit users file. GetAuditXmlDetails clears it
        /// and then turns it into the Valuestore recipient dictionary.
        /// </summary>
        List<ColumnMapping.RecipientDetails> RecipientsCollection = new List<ColumnMapping.RecipientDetails>();

        /// <summary>
        /// Receives one entry per Event element in an audit task's Events.xml. GetAuditXmlDetails
        /// appends to it each time it finds that file.
        /// </summary>
        public List<TaskScheduler.SelectedCategories> selectedEvents = new List<TaskScheduler.SelectedCategories>();

        /// <summary>
        /// Static dictionary that GetAuditXmlDetails sets to null when the users file has no
        /// readable users. Elsewhere in this class it is only initialised.
        /// </summary>
        public static Dictionary<string, string[]> RecipientCollection = new Dictionary<string, string[]>();

        /// <summary>
        /// Start of the report date range. It starts at construction time and is overwritten
        /// whenever an audit task's report-type branch works out a range in GetAuditXmlDetails.
        /// </summary>
        public DateTime? fromDate = DateTime.Now;
        public DateTime? endDate = DateTime.Now;

        public TaskManager()
        {
            // InitializeComponent has to run before LoadScheduledTasks, because that method writes
            // to lvConnections and the named buttons, which do not exist until the XAML is loaded.
            InitializeComponent();
            LoadScheduledTasks();
        }

        #region Events

        /// <summary>
        /// Opens the read-only settings dialog for the selected task. It reads the task, has
        /// LoadDetailsView rebuild the static detail lists, and then shows TaskSettings modally
        /// with those lists.
        /// </summary>
        private void lblName_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no selection the click does nothing, which keeps the cast and the taskName
                // read below from running on a null value.
                if (lvConnections.SelectedItems.Count > 0)
                {
                    var arg = (LoadTileViewDetails)lvConnections.SelectedValue;
                    // LoadDetailsView calls FillDetails again for the same row and then fills the
                    // static lists. The dialog created next receives the lists only after that has
                    // happened.
                    oTaskXmlDetails = FillDetails(arg.taskName, arg.scheduleType);
                    LoadDetailsView();
                    string taskName = arg.taskName;
                    // TaskSettings is a Windows Forms form, so StartPosition uses the Forms enum.
                    // ShowDialog blocks until the user closes it.
                    var taskSettings = new TaskSettings(ConnectionDetails, SourceDetails, EmailDetails, PublishDetails, ExportDetails, ScheduleDetails) { StartPosition = System.Windows.Forms.FormStartPosition.CenterParent };
                    taskSettings.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("MainWindow", "Hyperlink_Click_1()", ex.Message);
            }
        }
        /// <summary>
        /// Opens the run history of the selected task. The task name and the fixed key "sponline"
        /// are passed to the TaskHistory form.
        /// </summary>
        private void hlHistory_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (lvConnections.SelectedItems.Count > 0)
                {
                    var arg = (LoadTileViewDetails)lvConnections.SelectedValue;
                    oTaskXmlDetails = FillDetails(arg.taskName, arg.scheduleType);
                    // TaskHistory is also a Windows Forms form, shown modally and centred on its
                    // parent.
                    var viewTaskHistory = new TaskHistory(arg.taskName, "sponline") { StartPosition = System.Windows.Forms.FormStartPosition.CenterParent };
                    viewTaskHistory.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("MainWindow", "Hyperlink_Click()", ex.Message);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Rebuilds the task list from disk. Each subfolder of "&lt;base&gt;\Task
        /// Settings\SPOnlineReporter" becomes one LoadTileViewDetails row. When the folder is
        /// missing or empty, the list is collapsed and every task button is disabled. Any handler
        /// that changes tasks calls this afterwards to refresh the view.
        /// </summary>
        public void LoadScheduledTasks()
        {
            try
            {
                // Every control is enabled first, and the branches below disable them again when
                // there is nothing to show. If an exception escapes to the outer catch, they stay
                // enabled.
                lvConnections.Visibility = Visibility.Visible;
                btnEditTask.IsEnabled = true;
                btnDeleteView.IsEnabled = true;
                btnCopy.IsEnabled = true;
                btnDetailsView.IsEnabled = true;
                btnViewHistory.IsEnabled = true;
                btnRunNow.IsEnabled = true;
                btnAssign.IsEnabled = true;

                #region Task Manager



                //----Get the Path of the folder
                string taskFolderPath = string.Empty;
                string appDataPath = string.Empty;
                string mappingLocation = string.Empty;
                string ScheduleTaskFileLocation = string.Empty;
                string configAppdataFolder = string.Empty;
                // Config folder under the machine-wide CommonApplicationData path. It is created
                // when missing, so the File.Exists check on settings.xml below always has a folder
                // to look in.
                configAppdataFolder = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!Directory.Exists(configAppdataFolder))
                {
                    Directory.CreateDirectory(configAppdataFolder);
                }
                string destFile = configAppdataFolder + "\\settings.xml";
                // Without settings.xml the base is the suite folder under the common Documents
                // folder. With it, the base comes from the AppdataFolder entries of that file.
                if (!File.Exists(destFile))
                {
                    taskFolderPath = string.Format("{0}\\{1}\\{2}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings");
                }
                else
                {
                    // Every AppdataFolder element is visited in document order, and each one
                    // overwrites taskFolderPath, so the last element that has a Location wins.
                    IEnumerable<XElement> catColChild =
                    from querycolchild in XDocument.Load(destFile).Descendants("AppdataFolder")
                    select querycolchild;
                    //Looping to get the appdatatask folder
                    foreach (XElement el in catColChild)
                    {
                        try
                        {
                            // An AppdataFolder with no Location child makes Element return null,
                            // so .Value throws. The catch logs it and keeps any path set by an
                            // earlier element.
                            taskFolderPath = string.Format("{0}\\{1}", el.Element("Location").Value, "Task Settings");
                        }
                        catch (Exception ex)
                        {

                            ErrorLog.ActiveErrorLogWriter.WriteToLog("MainWindow", "AppDataFolderRead", ex.Message);
                        }
                    }
                }

                // If settings.xml has no usable AppdataFolder, taskFolderPath is still empty and
                // CreateDirectory throws for the empty path. The outer catch then logs it and the
                // list is left as it was.
                if (!Directory.Exists(taskFolderPath))
                {
                    Directory.CreateDirectory(taskFolderPath);
                }
                //---------------------
                #region Assign
                if (Directory.Exists(taskFolderPath + "\\SPOnlineReporter"))
                {
                    string[] Folders = Directory.GetDirectories(taskFolderPath + "\\SPOnlineReporter");

                    var records = new List<LoadTileViewDetails>();
                    if (Folders.Length > 0)
                    {
                        // Each folder is read inside its own try, so one unreadable task is logged
                        // and left out while the others are still listed.
                        for (int y = 0; y <= Folders.Length - 1; y++)
                        {
                            try
                            {

                                string folderName = Path.GetFileName(Folders[y]);
                                // FillDetails replaces the shared oTaskXmlDetails field on every
                                // pass. The values below are therefore read straight away, before
                                // the next folder overwrites it.
                                oTaskXmlDetails = FillDetails(folderName, "schedule");
                                string xmlName = string.Format("{0}", folderName);
                                // String.Format with a null argument produces an empty string, so
                                // a missing Description, DestinationUrl or ReportScope shows as
                                // blank instead of null.
                                string description = string.Format("{0}", oTaskXmlDetails.Description);
                                // Trim runs before the lookup, so a ReportCategory that was never
                                // read (still null) throws here. The catch below then leaves that
                                // task out of the list.
                                string reportCategory = getReportCategory(oTaskXmlDetails.ReportCategory.Trim());
                                string destinationURL = string.Format("{0}", oTaskXmlDetails.DestinationUrl);
                                string destinationType = string.Format("{0}", oTaskXmlDetails.ReportScope);

                                // userName, siteURL, publishUrl and exportPath are copied raw and
                                // may be null. scheduleType is fixed to "schedule", and later
                                // handlers pass it back into FillDetails.
                                var record = new LoadTileViewDetails
                                {
                                    taskDescription = description,
                                    reportName = getReportName(oTaskXmlDetails.ReportName),
                                    userName = oTaskXmlDetails.DestWndUserName,
                                    taskName = folderName,
                                    taskSrc = destinationURL,
                                    siteURL = oTaskXmlDetails.DestinationUrl,
                                    taskDestination = destinationType,
                                    taskType = reportCategory,
                                    publishUrl = oTaskXmlDetails.PublishUrl,
                                    exportPath = oTaskXmlDetails.ExportPath,
                                    scheduleType = "schedule",
                                    ScheduleTaskType = oTaskXmlDetails.TaskType
                                };
                                records.Add(record);


                            }
                            catch (Exception ex)
                            {
                                // Logs the failing folder and moves on to the next one. The record
                                // is added only after every field has been read without error.
                                ErrorLog.ActiveErrorLogWriter.WriteToLog("MainWindow", "loadscheduledtasks", ex.Message);
                            }
                        }
                        // These static flags on other windows are set once a task folder with at
                        // least one subfolder has been scanned, even if every folder failed to
                        // load.
                        MainWindow.Showmanager = true;
                        ReportViewer.ManagerShow = true;
                        if (Folders.Length == 0)
                        {
                            lvConnections.Visibility = Visibility.Collapsed;
                            btnEditTask.IsEnabled = false;
                            btnDeleteView.IsEnabled = false;
                            btnCopy.IsEnabled = false;
                            btnDetailsView.IsEnabled = false;
                            btnViewHistory.IsEnabled = false;
                            btnRunNow.IsEnabled = false;
                            btnAssign.IsEnabled = false;
                        }
                        // Bound after the loop, so the view receives the complete list at once. A
                        // new list object is created on every reload.
                        lvConnections.ItemsSource = records;


                        // Selecting the first row means the buttons have a task to act on without
                        // an extra click. Focus moves keyboard input into the list.
                        if (records.Count > 0)
                        {
                            lvConnections.SelectedIndex = 0;
                            lvConnections.Focus();
                        }
                    }
                    else
                    {
                        // The SPOnlineReporter folder exists but holds no task folders, so the
                        // list is hidden and all the task buttons are disabled.
                        lvConnections.Visibility = Visibility.Collapsed;
                        btnEditTask.IsEnabled = false;
                        btnDeleteView.IsEnabled = false;
                        btnCopy.IsEnabled = false;
                        btnDetailsView.IsEnabled = false;
                        btnViewHistory.IsEnabled = false;
                        btnRunNow.IsEnabled = false;
                        btnAssign.IsEnabled = false;
                    }
                }
                else
                {
                    // Same disabled state as above when the SPOnlineReporter folder itself does
                    // not exist yet.
                    lvConnections.Visibility = Visibility.Collapsed;
                    btnEditTask.IsEnabled = false;
                    btnDeleteView.IsEnabled = false;
                    btnCopy.IsEnabled = false;
                    btnDetailsView.IsEnabled = false;
                    btnViewHistory.IsEnabled = false;
                    btnRunNow.IsEnabled = false;
                    btnAssign.IsEnabled = false;
                }
                #endregion




                #endregion

            }
            catch (Exception ex)
            {
                // Catches failures outside the per-folder loop, such as a malformed settings.xml
                // or a failed CreateDirectory. It only logs them.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("MainWindow", "LoadScheduledtasks", ex.Message);

            }
        }


        /// <summary>
        /// Loads the details of one task into a new TaskXmlDetails and returns that same object,
        /// which is also left in the oTaskXmlDetails field. On failure it returns the partly filled
        /// or empty instance instead of throwing.
        /// </summary>
        public TaskXmlDetails FillDetails(string selectedNodeText, string scheduleType)
        {
            // Resetting here means fields from the previously read task cannot carry over into
            // this one, even when the readers below skip elements.
            oTaskXmlDetails = new TaskXmlDetails();
            try
            {
                string xmlPath = string.Empty;
                string taskFolderPath = string.Empty;
                string appDataPath = string.Empty;

                //----Get the Path of the folder
                string configAppdataFolder = string.Empty;
                configAppdataFolder = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!Directory.Exists(configAppdataFolder))
                {
                    Directory.CreateDirectory(configAppdataFolder);
                }
                string destFile = configAppdataFolder + "\\settings.xml";
                if (!File.Exists(destFile))
                {
                    // Example: for task "Weekly" with no settings.xml, this becomes
                    // "<CommonDocuments>\<suite>\Task
                    // Settings\SPOnlineReporter\Weekly\Weekly.xml".
                    taskFolderPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "SPOnlineReporter", selectedNodeText, selectedNodeText, ".xml");
                }
                else
                {
                    IEnumerable<XElement> catColChild =
                    from querycolchild in XDocument.Load(destFile).Descendants("AppdataFolder")
                    select querycolchild;
                    //Looping to get the appdatatask folder
                    foreach (XElement el in catColChild)
                    {
                        try
                        {
                            appDataPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}{5}", el.Element("Location").Value, "Task Settings", "SPOnlineReporter", selectedNodeText, selectedNodeText, ".xml");
                        }
                        catch (Exception ex)
                        {

                            ErrorLog.ActiveErrorLogWriter.WriteToLog("MainWindow", "AppDataFolderRead", ex.Message);
                        }
                    }
                }
                // GetXmlDetails works out every task file path again from selectedNodeText and the
                // same settings.xml. Its result is what this method returns.
                oTaskXmlDetails = GetXmlDetails(configAppdataFolder, destFile, selectedNodeText);
                //------------

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("MainWindow", "FillDetails()", ex.Message);

            }
            // Returns the field, so a caller that assigns the result to oTaskXmlDetails ends up
            // with the same object either way.
            return oTaskXmlDetails;
        }

        //Wrapper method used for getting SPO task and Audit task details
        private TaskXmlDetails GetXmlDetails(string FolderPath, string taskSettingPath, string selectedNodeText)
        {

            // Works out five paths for the task: its main XML and the SelectedUsers and
            // SelectedUserOptions files under SPOnlineReporter, plus Recipients.xml and Events.xml
            // under "Task Settings\AuditReports\<name>". All of them use the same base rule as
            // LoadScheduledTasks.
            string taskFolderPath = string.Empty;
            string selectedUsers = string.Empty;
            string selectedUserOptions = string.Empty;
            string mappingLocation = string.Empty;
            string selectedEvents = string.Empty;
            string destinationPath = string.Empty;
            string configAppdataFolder = string.Empty;
            configAppdataFolder = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
            if (!Directory.Exists(configAppdataFolder))
            {
                Directory.CreateDirectory(configAppdataFolder);
            }
            string destFile = configAppdataFolder + "\\settings.xml";
            if (!File.Exists(destFile))
            {
                // In this no-settings branch the base is the common Documents suite folder. The
                // custom-base branch below builds the same relative paths under Location.
                taskFolderPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "SPOnlineReporter", selectedNodeText, selectedNodeText, ".xml");

                selectedUsers = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "SPOnlineReporter", selectedNodeText, "SelectedUsers", ".xml");
                selectedUserOptions = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "SPOnlineReporter", selectedNodeText, "SelectedUserOptions", ".xml");
                // Audit recipient and event files live under the AuditReports folder, not
                // SPOnlineReporter, even for tasks listed by this control.
                mappingLocation = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "AuditReports", selectedNodeText, "Recipients", ".xml");
                selectedEvents = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "AuditReports", selectedNodeText, "Events", ".xml");
            }
            else
            {
                IEnumerable<XElement> catColChild =
                from querycolchild in XDocument.Load(destFile).Descendants("AppdataFolder")
                select querycolchild;
                //Looping to get the appdatatask folder
                foreach (XElement el in catColChild)
                {
                    try
                    {
                        // As in LoadScheduledTasks, the last AppdataFolder element with a Location
                        // decides every path. A missing Location is logged under a different
                        // source name.
                        taskFolderPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}{5}", el.Element("Location").Value, "Task Settings", "SPOnlineReporter", selectedNodeText, selectedNodeText, ".xml");

                        selectedUsers = string.Format("{0}\\{1}\\{2}\\{3}\\{4}{5}", el.Element("Location").Value, "Task Settings", "SPOnlineReporter", selectedNodeText, "SelectedUsers", ".xml");
                        selectedUserOptions = string.Format("{0}\\{1}\\{2}\\{3}\\{4}{5}", el.Element("Location").Value, "Task Settings", "SPOnlineReporter", selectedNodeText, "SelectedUserOptions", ".xml");
                        mappingLocation = string.Format("{0}\\{1}\\{2}\\{3}\\{4}{5}", el.Element("Location").Value, "Task Settings", "AuditReports", selectedNodeText, "Recipients", ".xml");
                        selectedEvents = string.Format("{0}\\{1}\\{2}\\{3}\\{4}{5}", el.Element("Location").Value, "Task Settings", "AuditReports", selectedNodeText, "Events", ".xml");
                    }
                    catch (Exception ex)
                    {

                        ErrorLog.ActiveErrorLogWriter.WriteToLog("TaskRunnerFOrm", "AppDataFolderRead", ex.Message);
                    }
                }
            }


            // Defaults to "SP", so a task file that cannot be loaded, or that has no
            // TaskProperties, is handed to the SP reader, which then logs its own failure.
            string type = "SP";
            try
            {
                IEnumerable<XElement> catColChild =
                    from querycolchild in XDocument.Load(taskFolderPath).Descendants("TaskProperties")
                    select querycolchild;

                // With several TaskProperties elements, the TaskType of the last one decides. A
                // TaskProperties with no TaskType throws, and the catch keeps the value from
                // earlier elements.
                foreach (XElement el in catColChild)
                {
                    type = el.Element("TaskType").Value;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("Sponlinereporter_taskmanager", "getxmldetails", ex.Message);
            }
            // Only the exact string "SP" selects the SP reader. Any other TaskType, including a
            // different case or "Audit", goes to the audit reader.
            if (type == "SP")
            {
                GetSPXmlDetails(taskFolderPath);
            }
            else
            {
                // The Recipients.xml path fills the audit reader's selectedUsers parameter, and
                // the Events.xml path fills its selectedEvents parameter.
                GetAuditXmlDetails(taskFolderPath, mappingLocation, selectedEvents);
            }


            // Both readers write into the field and return nothing, so the field is the result. An
            // exception from the audit reader skips this return and reaches FillDetails' catch.
            return oTaskXmlDetails;

        }

        //Getting SPO task details
        private void GetSPXmlDetails(string taskFolderPath)
        {

            // Copies every TaskProperties child of an SP task file into oTaskXmlDetails. Required
            // elements are read with .Value, so a missing one raises NullReferenceException, and a
            // bad number or boolean raises FormatException.
            string methodName = "GetSPXmlDetails";
            try
            {

                // The file is loaded inside the try, so a missing or malformed task file is logged
                // and oTaskXmlDetails keeps the defaults FillDetails created.
                IEnumerable<XElement> catColChild =
                from querycolchild in XDocument.Load(taskFolderPath).Descendants("TaskProperties")
                select querycolchild;

                foreach (XElement el in catColChild)
                {
                    //----General Section
                    oTaskXmlDetails.DestinationUrl = el.Element("DestinationUrl").Value;
                    // Int32.Parse and Boolean.Parse accept only text such as "2" or
                    // "True"/"false". An empty element throws and ends reading for this task at
                    // this point.
                    oTaskXmlDetails.DestSpAuthenticationType = Int32.Parse(el.Element("DestSpAuthenticationType").Value);
                    oTaskXmlDetails.DestWndUserName = el.Element("DestWndUserName").Value;
                    oTaskXmlDetails.FedAuthUrl = el.Element("FedAuthUrl").Value;
                    oTaskXmlDetails.WndCredType = el.Element("WndCredType").Value;
                    oTaskXmlDetails.ReportName = el.Element("ReportName").Value;
                    oTaskXmlDetails.ReportCategory = el.Element("ReportCategory").Value;
                    oTaskXmlDetails.ReportScope = el.Element("ReportScope").Value;
                    oTaskXmlDetails.ScopeList = el.Element("ScopeList").Value;
                    oTaskXmlDetails.ExportChecked = Boolean.Parse(el.Element("ExportChecked").Value);

                    //----------Export Section
                    oTaskXmlDetails.ExportPath = el.Element("ExportPath").Value;

                    //---------Publish section
                    oTaskXmlDetails.PublishChecked = Boolean.Parse(el.Element("PublishChecked").Value);
                    oTaskXmlDetails.PublishSameSite = Boolean.Parse(el.Element("PublishSameSite").Value);
                    oTaskXmlDetails.PublishDifferentSite = Boolean.Parse(el.Element("PublishDifferentSite").Value);
                    oTaskXmlDetails.PublishUrl = el.Element("PublishUrl").Value;
                    oTaskXmlDetails.PublishSpAuthenticationType = Int32.Parse(el.Element("PublishSpAuthenticationType").Value);
                    oTaskXmlDetails.PublishWndUserName = el.Element("PublishWndUserName").Value;
                    oTaskXmlDetails.PublishFedAuthUrl = el.Element("PublishFedAuthUrl").Value;
                    oTaskXmlDetails.PublishWndCredType = el.Element("PublishWndCredType").Value;
                    oTaskXmlDetails.PublishLibraryName = el.Element("PublishLibraryName").Value;
                    oTaskXmlDetails.PublishFileName = el.Element("PublishFileName").Value;
                    oTaskXmlDetails.PublishFileFormat = el.Element("PublishFileFormat").Value;
                    oTaskXmlDetails.OverwriteConditions = el.Element("OverwriteConditions").Value;

                    //----------------Email Section
                    oTaskXmlDetails.EmailChecked = Boolean.Parse(el.Element("EmailChecked").Value);
                    // The owner-email settings are optional. If any of these four is missing, the
                    // rest of this group is skipped, but reading continues with SmtpServer.
                    try
                    {
                        oTaskXmlDetails.EmailtoOwnerChecked = Boolean.Parse(el.Element("EmailtoOwnerChecked").Value);
                        oTaskXmlDetails.EmailOwnerAttachmentFormat = el.Element("EmailOwnerAttachmentFormat").Value;
                        oTaskXmlDetails.EmailOwnerCompressChecked = Boolean.Parse(el.Element("EmailOwnerCompressChecked").Value);
                        oTaskXmlDetails.EmailtoManualChecked = Boolean.Parse(el.Element("EmailtoManualChecked").Value);

                    }
                    catch
                    {

                    }
                    oTaskXmlDetails.SmtpServer = el.Element("SmtpServer").Value;
                    oTaskXmlDetails.EmailFrom = el.Element("EmailFrom").Value;
                    oTaskXmlDetails.EmailTo = el.Element("EmailTo").Value;
                    oTaskXmlDetails.EmailSubject = el.Element("EmailSubject").Value;
                    oTaskXmlDetails.EmailAttachmentFormat = el.Element("EmailAttachmentFormat").Value;
                    oTaskXmlDetails.EmailCompressChecked = Boolean.Parse(el.Element("EmailCompressChecked").Value);
                    oTaskXmlDetails.EmailBodyText = el.Element("EmailBodyText").Value;

                    // Optional element. When it is absent the catch leaves strCustomFields1 at
                    // whatever the new TaskXmlDetails instance starts with.
                    try { oTaskXmlDetails.strCustomFields1 = el.Element("strCustomFields1").Value; }
                    catch { }

                    //----------------Others
                    oTaskXmlDetails.Description = el.Element("Description").Value;
                    // Set before the optional read, so tasks saved without IncludeODFilesChecked
                    // read as false. TaskType is forced to "SP", whatever the file says.
                    oTaskXmlDetails.IncludeODFilesChecked = false;
                    oTaskXmlDetails.TaskType = "SP";
                    try
                    {
                        oTaskXmlDetails.IncludeODFilesChecked = Boolean.Parse(el.Element("IncludeODFilesChecked").Value);
                    }
                    catch { }


                }
            }
            catch (Exception ex)
            {
                // One failure stops the rest of the element. Fields read before it keep their
                // values, and later ones keep their defaults, which LoadScheduledTasks and
                // PopulateDetails then show.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(g_ModuleName, methodName, ex.Message);
            }

        }
        //Getting Audit task details
        private void GetAuditXmlDetails(string taskFolderPath, string selectedUsers, string selectedEvents)
        {

            #region TaskProperties
            // Reads an audit task: general settings, a date range chosen by ScheduleReportType,
            // then recipients from the users file and event choices from the events file. Each
            // date branch updates the fromDate and endDate fields as well as oTaskXmlDetails.
            string methodName = "GetAuditXmlDetails";

            // This load is outside any try, so a missing or malformed task file throws out through
            // GetXmlDetails to the catch in FillDetails.
            IEnumerable<XElement> catColChild =
                from querycolchild in XDocument.Load(taskFolderPath).Descendants("TaskProperties")
                select querycolchild;

            foreach (XElement el in catColChild)
            {
                // Each TaskProperties element is read in its own try. A missing required element
                // logs under "getxmldetails" and skips the rest of that element.
                try
                {
                    //-------General
                    oTaskXmlDetails.Description = el.Element("Description").Value;
                    oTaskXmlDetails.EmailAttachmentFormat = el.Element("EmailAttachmentFormat").Value;
                    oTaskXmlDetails.EmailBodyText = el.Element("EmailBodyText").Value;
                    oTaskXmlDetails.EmailChecked = Boolean.Parse(el.Element("EmailChecked").Value);
                    oTaskXmlDetails.EmailCompressChecked = Boolean.Parse(el.Element("EmailCompressChecked").Value);
                    oTaskXmlDetails.EmailFrom = el.Element("EmailFrom").Value;
                    oTaskXmlDetails.EmailSubject = el.Element("EmailSubject").Value;
                    oTaskXmlDetails.EmailTo = el.Element("EmailTo").Value;
                    oTaskXmlDetails.ExportChecked = Boolean.Parse(el.Element("ExportChecked").Value);
                    oTaskXmlDetails.ExportPath = el.Element("ExportPath").Value;
                    oTaskXmlDetails.TaskType = "Audit";
                    try
                    {
                        // ScheduleReportType is compared as held on oTaskXmlDetails at this point.
                        // This method does not read it from the file, so the branch depends on the
                        // value the new instance carries.
                        if (oTaskXmlDetails.ScheduleReportType == "others")
                        {
                            //-------For OtherReportUser
                            oTaskXmlDetails.OtherReportsDateRangeOption = el.Element("OtherReportsDateRangeOption").Value;
                            oTaskXmlDetails.OtherReportsRecentDays = Int32.Parse(el.Element("OtherReportsRecentDays").Value);
                            oTaskXmlDetails.OtherReportsUserType = el.Element("OtherReportsUserType").Value;
                            // Example: OtherReportsRecentDays of 30 gives a start 30 days before
                            // today at midnight and an end of today at midnight.
                            oTaskXmlDetails.OtherReportsStartDate = DateTime.Now.Date.AddDays(-(oTaskXmlDetails.OtherReportsRecentDays));
                            oTaskXmlDetails.OtherReportsEndDate = DateTime.Now.Date;
                            fromDate = oTaskXmlDetails.OtherReportsStartDate;
                            // No local endDate is declared in this block, so the plain name sets
                            // the field. The later branches declare locals and use this.endDate.
                            endDate = oTaskXmlDetails.OtherReportsEndDate;
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(g_ModuleName, "getxmldetails_otherreports", ex.Message);
                    }

                    oTaskXmlDetails.OverwriteConditions = el.Element("OverwriteConditions").Value;
                    oTaskXmlDetails.ReportCategory = el.Element("ReportCategory").Value;
                    oTaskXmlDetails.ReportCategoryHeader = el.Element("ReportCategoryHeader").Value;
                    oTaskXmlDetails.ReportHeader = el.Element("ReportHeader").Value;
                    oTaskXmlDetails.ReportName = el.Element("ReportName").Value;
                    oTaskXmlDetails.SmtpServer = el.Element("SmtpServer").Value;
                    try
                    {
                        // Each report-type branch has its own try, so a malformed date in one is
                        // logged under its own source and the general fields after it are still
                        // read.
                        if (oTaskXmlDetails.ScheduleReportType == "specific")
                        {
                            //-------SpecificUserReports
                            oTaskXmlDetails.SpecificReportsDateRangeOption = el.Element("SpecificReportsDateRangeOption").Value;
                            oTaskXmlDetails.SpecificReportsUserType = el.Element("SpecificReportsUserType").Value;
                            // Invariant culture makes the stored text parse the same way whatever
                            // the machine's regional settings.
                            DateTime tempStartDate = DateTime.Parse(el.Element("SpecificReportsStartDate").Value, System.Globalization.CultureInfo.InvariantCulture);
                            DateTime tempEndDate = DateTime.Parse(el.Element("SpecificReportsEndDate").Value, System.Globalization.CultureInfo.InvariantCulture);
                            //Handling for time option
                            DateTime startDate = DateTime.Now;
                            DateTime endDate = DateTime.Now;
                            // GetDateRange replaces the stored dates with a window relative to now
                            // for named options such as "last week". Any other option returns the
                            // stored start and end unchanged.
                            GetDateRange(oTaskXmlDetails.SpecificReportsDateRangeOption, tempStartDate, tempEndDate, out startDate, out endDate);
                            oTaskXmlDetails.SpecificReportsStartDate = startDate;
                            oTaskXmlDetails.SpecificReportsEndDate = endDate;
                            fromDate = startDate;
                            // The local endDate declared just above hides the field here, hence
                            // the this. prefix.
                            this.endDate = endDate;
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(g_ModuleName, "getxmldetails_specificreports", ex.Message);
                    }
                    try
                    {
                        if (oTaskXmlDetails.ScheduleReportType == "newuser")
                        {
                            //-------NewUserReport
                            oTaskXmlDetails.NewUserReportsDateRangeOption = el.Element("NewUserReportsDateRangeOption").Value;
                            // An empty range option skips date parsing and falls back to a fixed
                            // window. Only a non-empty option reads the stored start and end.
                            if (oTaskXmlDetails.NewUserReportsDateRangeOption != "")
                            {
                                //----- Handling for time option
                                DateTime tempStartDate = DateTime.Parse(el.Element("NewUserReportsStartDate").Value, System.Globalization.CultureInfo.InvariantCulture);
                                DateTime tempEndDate = DateTime.Parse(el.Element("NewUserReportsEndDate").Value, System.Globalization.CultureInfo.InvariantCulture);
                                DateTime startDate = DateTime.Now;
                                DateTime endDate = DateTime.Now;
                                // The range option passed to GetDateRange here is
                                // SpecificReportsDateRangeOption, not
                                // NewUserReportsDateRangeOption.
                                GetDateRange(oTaskXmlDetails.SpecificReportsDateRangeOption, tempStartDate, tempEndDate, out startDate, out endDate);
                                oTaskXmlDetails.NewUserReportsStartDate = startDate;
                                oTaskXmlDetails.NewUserReportsEndDate = endDate;
                                fromDate = startDate;
                                this.endDate = endDate;
                            }
                            else
                            {
                                // Fallback window: 90 days back from today at midnight, ending
                                // today at midnight.
                                oTaskXmlDetails.NewUserReportsStartDate = DateTime.Now.Date.AddDays(-90);
                                oTaskXmlDetails.NewUserReportsEndDate = DateTime.Now.Date;
                                fromDate = oTaskXmlDetails.NewUserReportsStartDate;
                                this.endDate = oTaskXmlDetails.NewUserReportsEndDate;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(g_ModuleName, "getxmldetails_newuserreports", ex.Message);
                    }
                    // Read between the date branches, so a missing TenantName throws into the
                    // outer catch and stops UserName from being read for this element.
                    oTaskXmlDetails.TenantName = el.Element("TenantName").Value;
                    try
                    {
                        if (oTaskXmlDetails.ScheduleReportType == "top")
                        {
                            //-------TopUserReport
                            oTaskXmlDetails.TopReportsDateRangeOption = el.Element("TopReportsDateRangeOption").Value;
                            // Must be a whole number. Empty or non-numeric text throws, and the
                            // top-report dates after it are skipped and logged under
                            // "getxmldetails_topreports".
                            oTaskXmlDetails.TopReportsTopUsers = Int32.Parse(el.Element("TopReportsTopUsers").Value);
                            //----Handling for time option
                            DateTime tempStartDate = DateTime.Parse(el.Element("TopReportsStartDate").Value, System.Globalization.CultureInfo.InvariantCulture);
                            DateTime tempEndDate = DateTime.Parse(el.Element("TopReportsEndDate").Value, System.Globalization.CultureInfo.InvariantCulture);
                            DateTime startDate = DateTime.Now;
                            DateTime endDate = DateTime.Now;
                            // The range option passed to GetDateRange here is also
                            // SpecificReportsDateRangeOption.
                            GetDateRange(oTaskXmlDetails.SpecificReportsDateRangeOption, tempStartDate, tempEndDate, out startDate, out endDate);
                            oTaskXmlDetails.TopReportsStartDate = startDate;
                            oTaskXmlDetails.TopReportsEndDate = endDate;
                            fromDate = startDate;
                            this.endDate = endDate;
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(g_ModuleName, "getxmldetails_topreports", ex.Message);
                    }
                    // Last field of the element. An earlier failure in the outer try leaves it
                    // unset.
                    oTaskXmlDetails.UserName = el.Element("UserName").Value;
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(g_ModuleName, "getxmldetails", ex.Message);
                }

            }
            #endregion

            #region SelectedUsers

            // Without a users file, the recipient collections are left exactly as an earlier call
            // set them.
            if (File.Exists(selectedUsers))
            {
                IEnumerable<XElement> coluserColChild =
                       from querycolchild in XDocument.Load(selectedUsers).Descendants("User")
                       select querycolchild;

                RecipientsCollection.Clear();
                foreach (XElement el in coluserColChild)
                {
                    try
                    {
                        // Each User element needs all five children. One missing child logs the
                        // error and skips that user, and the others are still added.
                        var recipient = new ColumnMapping.RecipientDetails();
                        recipient.displayName = el.Element("displayName").Value;
                        recipient.smtpAddress = el.Element("smtpAddress").Value;
                        recipient.distinguishedname = el.Element("distinguishedname").Value;
                        recipient.alias = el.Element("alias").Value;
                        recipient.identity = el.Element("identity").Value;
                        RecipientsCollection.Add(recipient);

                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(g_ModuleName, methodName, ex.Message);
                    }

                }
                // RecipientsCollection is cleared before the users are read, so opening the same
                // control's details again does not add the same users a second time. A repeated
                // smtpAddress within one file still makes Dictionary.Add throw, and nothing in
                // this method catches that.
                if (RecipientsCollection.Count > 0)
                {
                    MailSuite.Support.Valuestore.RecipientCollection = new Dictionary<string, string[]>();
                    foreach (var item in RecipientsCollection)
                    {
                        // Keyed by smtpAddress. The array always holds displayName, smtpAddress,
                        // distinguishedname, alias and identity in that order.
                        MailSuite.Support.Valuestore.RecipientCollection.Add(item.smtpAddress, new string[] { item.displayName, item.smtpAddress, item.distinguishedname, item.alias, item.identity });
                    }
                }
                else
                {
                    // With a users file but no readable users, both the static dictionary here and
                    // the Valuestore one become null rather than empty.
                    RecipientCollection = null;
                    MailSuite.Support.Valuestore.RecipientCollection = null;
                }

            }

            #endregion

            #region Events
            // Collects display names of the chosen events, in file order, while the full entries
            // go to the public selectedEvents list.
            List<string> eventList = new List<string>();
            if (File.Exists(selectedEvents))
            {
                IEnumerable<XElement> eventColChild =
                       from querycolchild in XDocument.Load(selectedEvents).Descendants("Event")
                       select querycolchild;

                foreach (XElement el in eventColChild)
                {
                    try
                    {
                        // Each Event element needs Category, Event and EventDisplayName. One
                        // missing child skips that event only and logs under GetAuditXmlDetails.
                        var selectedEvent = new TaskScheduler.SelectedCategories();
                        selectedEvent.Category = el.Element("Category").Value;
                        selectedEvent.Event = el.Element("Event").Value;
                        selectedEvent.EventDisplayName = el.Element("EventDisplayName").Value;
                        this.selectedEvents.Add(selectedEvent);
                        eventList.Add(el.Element("EventDisplayName").Value);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(g_ModuleName, methodName, ex.Message);
                    }

                }
                string CustomField1 = string.Join(",", eventList);
            }

            #endregion


        }
        #endregion

        /// <summary>
        /// Runs the selected task now. After a Yes answer it launches a separate runner executable
        /// with the task name as its command-line argument, and then reloads the list.
        /// </summary>
        private void lblEditTask_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var arg = (LoadTileViewDetails)lvConnections.SelectedValue;
                string selectedNodeText = arg.taskName;
                // With no selection, arg is null and reading taskName above throws, so nothing
                // runs and the catch logs it under "runconnection".
                oTaskXmlDetails = FillDetails(arg.taskName, arg.scheduleType);

                if (System.Windows.MessageBox.Show("Are you sure you want to run the selected task?", "Task", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
                {
                    if (oTaskXmlDetails.TaskType == "SP")
                    {
                        // SP tasks go to SPTaskRunner.exe in the application's startup folder.
                        // Every other TaskType goes to AuditTaskRunner.exe in the same folder.
                        Process.Start(System.Windows.Forms.Application.StartupPath + "\\SPTaskRunner.exe", selectedNodeText);
                    }
                    else
                    {
                        Process.Start(System.Windows.Forms.Application.StartupPath + "\\AuditTaskRunner.exe", selectedNodeText);
                    }
                    // Process.Start returns once the runner has started, so this reload can show
                    // the task state from before the run finishes.
                    LoadScheduledTasks();
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("taskmanager", "runconnection", ex.Message);
            }
        }
        /// <summary>
        /// Refills oTaskXmlDetails for the selected row, finds the task's Mappings.xml under a
        /// custom base, loads the task's schedule settings and passes all of it to PopulateDetails.
        /// lblName_Click depends on this to have the static lists ready before it opens the dialog.
        /// </summary>
        private void LoadDetailsView()
        {
            try
            {
                var arg = (LoadTileViewDetails)lvConnections.SelectedValue;
                // Called after lblName_Click has already read the same task, so the details are
                // read twice. Both reads end in the same field.
                oTaskXmlDetails = FillDetails(arg.taskName, arg.scheduleType);
                string selectedNodeText = arg.taskName;
                try
                {
                    string destPath = string.Empty;
                    string mappingLocation = string.Empty;
                    string taskScheduleLocation = string.Empty;
                    //---------
                    //----Get the Path of the folder
                    string filePath = string.Empty;
                    string appDataPath = string.Empty;
                    string configAppdataFolder = string.Empty;
                    configAppdataFolder = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                    if (!Directory.Exists(configAppdataFolder))
                    {
                        Directory.CreateDirectory(configAppdataFolder);
                    }
                    string destFile = configAppdataFolder + "\\settings.xml";
                    if (!File.Exists(destFile))
                    {
                        // In this branch only filePath is set. destPath stays empty, so
                        // PopulateDetails gets an empty mappings path when there is no
                        // settings.xml.
                        filePath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}.xml", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "SPOnlineReporter", selectedNodeText, "ScheduleDetails");
                    }
                    else
                    {
                        IEnumerable<XElement> catColChild =
                        from querycolchild in XDocument.Load(destFile).Descendants("AppdataFolder")
                        select querycolchild;
                        //Looping to get the appdatatask folder
                        foreach (XElement el in catColChild)
                        {
                            try
                            {
                                appDataPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}.xml", el.Element("Location").Value, "Task Settings", "SPOnlineReporter", selectedNodeText, "ScheduleDetails");
                                // Mappings.xml path for the task under the custom base, as used by
                                // PopulateDetails' destPath argument.
                                destPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}{5}", el.Element("Location").Value, "Task Settings", "SPOnlineReporter", selectedNodeText, "Mappings", ".xml");
                            }
                            catch (Exception ex)
                            {

                                ErrorLog.ActiveErrorLogWriter.WriteToLog("MainWindow", "AppDataFolderRead", ex.Message);
                            }
                        }
                    }

                    //-------------
                    ScheduleTaskSettings settings = new ScheduleTaskSettings().LoadScheduleSettings(selectedNodeText);
                    // ScheduleTaskSettings loads the schedule by task name alone. The path worked
                    // out above is not used for that call.
                    PopulateDetails(oTaskXmlDetails, settings, destPath, selectedNodeText);
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("MainWindow", "LoadDetailsView()", ex.Message);
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("MainWindow", "LoadDetailsView()", ex.Message);

            }
        }
        /// <summary>
        /// Turns a task's details and its schedule into property/value rows in the six static lists
        /// that the TaskSettings dialog shows. Empty sections stay as empty lists.
        /// </summary>
        private void PopulateDetails(TaskXmlDetails taskDetails, ScheduleTaskSettings settings, string destPath, string taskName)
        {
            try
            {
                // The first trigger is read before any list is replaced. If this throws, the catch
                // logs it and the static lists keep the rows from the previous call.
                ScheduleTrigger trigger = settings.Triggers[0];
                // New list objects, not Clear, so a dialog already holding the old lists keeps its
                // own copies unchanged.
                ConnectionDetails = new List<TaskSettings.ConnectionDetailsView>();
                SourceDetails = new List<TaskSettings.SourceDetailsView>();
                EmailDetails = new List<TaskSettings.EmailDetailsView>();
                PublishDetails = new List<TaskSettings.PublishDetailsView>();
                ExportDetails = new List<TaskSettings.ExportDetailsView>();
                ScheduleDetails = new List<TaskSettings.ScheduleDetailsView>();

                // The Name row uses the folder name passed in, not any value from the task file.
                ConnectionDetails.Add(new TaskSettings.ConnectionDetailsView() { Property = "Name", Value = taskName });
                ConnectionDetails.Add(new TaskSettings.ConnectionDetailsView() { Property = "Description", Value = taskDetails.Description });
                ConnectionDetails.Add(new TaskSettings.ConnectionDetailsView() { Property = "Report Name", Value = getReportName(taskDetails.ReportName) });
                ConnectionDetails.Add(new TaskSettings.ConnectionDetailsView() { Property = "Report Category", Value = getReportCategory(taskDetails.ReportCategory) });
                ConnectionDetails.Add(new TaskSettings.ConnectionDetailsView() { Property = "Report Scope", Value = taskDetails.ReportScope });
                // A task whose scope was never read (for example an audit task) has a null
                // ReportScope and simply skips the list name.
                if (taskDetails.ReportScope != null && taskDetails.ReportScope.ToLower() == "specific list only")
                {
                    ConnectionDetails.Add(new TaskSettings.ConnectionDetailsView() { Property = "List Name", Value = taskDetails.ScopeList });
                }

                // The task's DestinationUrl is shown here as the source URL, with the login from
                // DestWndUserName.
                SourceDetails.Add(new TaskSettings.SourceDetailsView() { Property = "Source URL", Value = taskDetails.DestinationUrl });
                SourceDetails.Add(new TaskSettings.SourceDetailsView() { Property = "Login Name", Value = taskDetails.DestWndUserName });

                // Email rows are added only when email is enabled for the task. Otherwise
                // EmailDetails stays empty.
                if (taskDetails.EmailChecked)
                {
                    EmailDetails.Add(new TaskSettings.EmailDetailsView() { Property = "SMTP Address", Value = taskDetails.SmtpServer });
                    EmailDetails.Add(new TaskSettings.EmailDetailsView() { Property = "From", Value = taskDetails.EmailFrom });
                    EmailDetails.Add(new TaskSettings.EmailDetailsView() { Property = "To", Value = taskDetails.EmailTo });
                    EmailDetails.Add(new TaskSettings.EmailDetailsView() { Property = "Subject", Value = taskDetails.EmailSubject });
                    EmailDetails.Add(new TaskSettings.EmailDetailsView() { Property = "Attachment Format", Value = taskDetails.EmailAttachmentFormat });
                }

                if (taskDetails.PublishChecked)
                {
                    // Publishing to a different site shows PublishUrl. Otherwise the source site's
                    // DestinationUrl is shown as the publish target.
                    if (taskDetails.PublishDifferentSite)
                        PublishDetails.Add(new TaskSettings.PublishDetailsView() { Property = "URL", Value = taskDetails.PublishUrl });
                    else
                        PublishDetails.Add(new TaskSettings.PublishDetailsView() { Property = "URL", Value = taskDetails.DestinationUrl });
                    PublishDetails.Add(new TaskSettings.PublishDetailsView() { Property = "Login Name", Value = taskDetails.PublishWndUserName });
                    PublishDetails.Add(new TaskSettings.PublishDetailsView() { Property = "List Name", Value = taskDetails.PublishLibraryName });
                    // Name and format are joined with no separator, so the stored format text
                    // decides what sits between them.
                    PublishDetails.Add(new TaskSettings.PublishDetailsView() { Property = "File Name", Value = string.Format("{0}{1}", taskDetails.PublishFileName, taskDetails.PublishFileFormat) });
                }

                if (taskDetails.ExportChecked)
                {
                    ExportDetails.Add(new TaskSettings.ExportDetailsView() { Property = "Location", Value = taskDetails.ExportPath });
                }

                // StartDateTime.ToString uses the current culture, so the start-date text follows
                // the machine's regional format.
                if (settings != null)
                {
                    ScheduleDetails.Add(new TaskSettings.ScheduleDetailsView() { Property = "Schedule Type", Value = trigger.ScheduleRunType.ToString() });
                    ScheduleDetails.Add(new TaskSettings.ScheduleDetailsView() { Property = "Start Date", Value = settings.StartDateTime.ToString() });
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("MainWindow", "ExchangeCOnnectionDetails()", ex.Message);
            }
        }

        /// <summary>
        /// Turns an audit list key into its display label. Example: "lstAuditFolder" becomes
        /// "Folder Activities". Any other value, including an SP category, is returned as it is.
        /// </summary>
        private string getReportCategory(string name)
        {
            switch (name)
            {
                case "lstAuditFile":
                    return "File and Page Activities";
                case "lstAuditFolder":
                    return "Folder Activities";
                case "lstAuditSPAdmin":
                    return "Site Permission";
                case "lstAuditSharing":
                    return "Sharing and access request activities";
                default:
                    return name;
            }


        }

        /// <summary>
        /// Tunnelling handler that makes a click anywhere inside a row select that row first.
        /// Hyperlinks and buttons inside the item template then act on the row that was clicked,
        /// through SelectedValue.
        /// </summary>
        private void lvConnections_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // OriginalSource is the innermost element hit, such as a TextBlock. Elements that
                // are not a FrameworkElement are ignored.
                var arg = e.OriginalSource as FrameworkElement;
                if (arg != null)
                {
                    // Elements inside an item template inherit the row's DataContext, so casting
                    // it back gives the LoadTileViewDetails bound to that row.
                    var dataItem = arg.DataContext as LoadTileViewDetails;

                    if (dataItem != null)
                    {
                        // Set in the Preview phase, so the selection is already in place when the
                        // bubbling click reaches the hyperlink's handler.
                        lvConnections.SelectedItem = dataItem;

                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("MainWindow", "lvConnections_PreviewMouseLeftButtonDown()", ex.Message);

            }


        }

        /// <summary>
        /// Opens the scheduler dialog for the selected task by name, with its stored
        /// ScheduleTaskType, and reloads the list once the modal dialog closes.
        /// </summary>
        private void editConnection_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var arguments = (LoadTileViewDetails)lvConnections.SelectedValue;
                string selectedNodeText = arguments.taskName;
                // Blank site, user and password strings with 1 and true are passed here.
                // schdTask_Click passes ReportViewer's values with false and empty name and type
                // instead.
                var taskSched = new TaskScheduler("", "", "", 1, true, selectedNodeText, arguments.ScheduleTaskType);
                taskSched.ShowDialog();
                LoadScheduledTasks();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("taskmanager", "editConnection_Click", ex.Message);
            }
        }

        /// <summary>
        /// Deletes the selected task after confirmation. The scheduled entry is removed through
        /// ScheduleTaskSettings, then the task's settings folder and history folder are deleted
        /// recursively, and the list is reloaded.
        /// </summary>
        private void deleteConnection_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (lvConnections.SelectedValue != null)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    try
                    {
                        var selectedTaskName = ((LoadTileViewDetails)lvConnections.SelectedValue).taskName;
                        if (System.Windows.MessageBox.Show("Are you sure you want to delete the selected task?", "Delete", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                        {
                            string taskPath = string.Empty;
                            string taskHistoryPath = string.Empty;
                            var taskSettingsFile = new ScheduleTaskSettings();
                            // The schedule entry is deleted before the folders. If that call
                            // throws, the inner catch runs and no folders are deleted.
                            taskSettingsFile.DeleteTask(selectedTaskName);
                            //---------
                            //----Get the Path of the folder
                            string taskFolderPath = string.Empty;
                            string appDataPath = string.Empty;
                            string configAppdataFolder = string.Empty;
                            configAppdataFolder = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                            if (!Directory.Exists(configAppdataFolder))
                            {
                                Directory.CreateDirectory(configAppdataFolder);
                            }
                            string destFile = configAppdataFolder + "\\settings.xml";
                            // History folders sit beside the settings folders under a "Task
                            // History" root, with the same SPOnlineReporter\<name> layout.
                            if (!File.Exists(destFile))
                            {
                                taskPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "SPOnlineReporter", selectedTaskName);
                                taskHistoryPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task History", "SPOnlineReporter", selectedTaskName);
                            }
                            else
                            {
                                IEnumerable<XElement> catColChild =
                                from querycolchild in XDocument.Load(destFile).Descendants("AppdataFolder")
                                select querycolchild;
                                //Looping to get the appdatatask folder
                                foreach (XElement el in catColChild)
                                {
                                    try
                                    {
                                        taskPath = string.Format("{0}\\{1}\\{2}\\{3}", el.Element("Location").Value, "Task Settings", "SPOnlineReporter", selectedTaskName);
                                        taskHistoryPath = string.Format("{0}\\{1}\\{2}\\{3}", el.Element("Location").Value, "Task History", "SPOnlineReporter", selectedTaskName);

                                    }
                                    catch (Exception ex)
                                    {

                                        ErrorLog.ActiveErrorLogWriter.WriteToLog("TaskManager", "deleteConnection_Click", ex.Message);
                                    }
                                }
                            }
                            //-------------
                            if (Directory.Exists(taskPath))
                            {
                                // The Exists checks mean a folder already gone is not an error.
                                // Empty paths, left when no AppdataFolder has a Location, fail the
                                // check and nothing is deleted.
                                Directory.Delete(taskPath, true);
                            }
                            if (Directory.Exists(taskHistoryPath))
                            {
                                Directory.Delete(taskHistoryPath, true);
                            }
                            LoadScheduledTasks();
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("TaskManager", "deleteConnection_Click", ex.Message);
                    }
                    // Restores the normal cursor. Only an exception from the first catch's logging
                    // itself would skip this line.
                    Mouse.OverrideCursor = null;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("TaskManager", "deleteConnection_Click", ex.Message);
            }
        }

        /// <summary>
        /// Copies the selected task through a copy dialog chosen by task type, then reloads the
        /// list so the copy appears.
        /// </summary>
        private void copyTask_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (lvConnections.SelectedValue != null)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    var arg = (LoadTileViewDetails)lvConnections.SelectedValue;
                    // This local hides the field. FillDetails has also stored the same object in
                    // the field, so both refer to the same details.
                    TaskXmlDetails oTaskXmlDetails = FillDetails(arg.taskName, arg.scheduleType);
                    string taskname = arg.taskName;
                    try
                    {
                        // SP tasks use CopyTask. Every other type uses CopyAuditTask with the
                        // fixed keys "mailexport" and "auditsp".
                        if (oTaskXmlDetails.TaskType == "SP")
                        {
                            var copytask = new CopyTask(taskname);
                            copytask.ShowDialog();
                        }
                        else
                        {
                            var copytask = new CopyAuditTask(taskname, "mailexport", "auditsp");
                            copytask.ShowDialog();
                        }
                        LoadScheduledTasks();
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("taskmanager", "copyConnection_Click", ex.Message);
                    }
                    Mouse.OverrideCursor = null;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("taskmanager", "copyConnection_Click", ex.Message);
            }
        }

        private void importTask_Click(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// Turns a stored report key into its display title. The match is exact and case-sensitive,
        /// so "SiteInventory" does not match "siteinventory".
        /// </summary>
        private string getReportName(string key)
        {
            string name = string.Empty;
            try
            {
                // A null key falls through to the default case, because a switch on a null string
                // matches no case label.
                switch (key)
                {
                    case "listinventory":
                        name = "List Inventory";
                        break;
                    case "listiteminventory":
                        name = "List Item Inventory";
                        break;
                    case "siteinventory":
                        name = "Site Inventory";
                        break;
                    case "lstgeneralsettings":
                        name = "List General Settings";
                        break;
                    case "lsttemplates":
                        name = "List Templates";
                        break;
                    case "siteworkflowtemp":
                        name = "Site Collection Workflow Templates";
                        break;
                    case "sitecolumns":
                        name = "Site Columns";
                        break;
                    case "sitecontenttypes":
                        name = "Site Content Types";
                        break;
                    case "sitesettings":
                        name = "Site Settings";
                        break;

                    case "sitetemplates":
                        name = "Site Templates";
                        break;
                    case "siteworkflows":
                        name = "Site Workflows";
                        break;
                    case "webparts":
                        name = "Web Parts";
                        break;
                    case "siteeffectiveperm":
                        name = "Effective Permissions of Sites";
                        break;
                    case "listeffectiveperm":
                        name = "Effective Permissions of Lists";
                        break;
                    case "foldereffectiveperm":
                        name = "Effective Permissions of folders";
                        break;
                    case "listitemeffectiveperm":
                        name = "Effective Permissions of List Items";
                        break;
                    case "usereffectiveperm":
                        name = "Effective Permissions of Users and Groups";
                        break;
                    case "userbasicperm":
                        name = "Basic Permissions of Users and Groups";
                        break;
                    case "consolidatedperm":
                        name = "Consolidated Permissions";
                        break;
                    case "listnounnique":
                        name = "Lists with no unique securable objects";
                        break;
                    case "sitenounique":
                        name = "Sites with no unique securable objects";
                        break;
                    case "emptyperm":
                        name = "Unique securable objects with empty permissions";
                        break;
                    case "groupowners":
                        name = "Group Ownership";
                        break;
                    case "limitedaccess":
                        name = "Limited Access Permissions";
                        break;
                    case "SPOD1":
                        name = "OneDrive User Permissions";
                        break;
                    case "MODF1":
                        name = "OneDrive Non-Owner Permissions";
                        break;
                    case "SPSAP1":
                        name = "Site Collection Administrator Access";
                        break;
                    case "SPODAP1":
                        name = "OneDrive Permissions";
                        break;
                    case "SPOD2":
                        name = "Top OneDrive Users";
                        break;
                    case "SPOD3":
                        name = "OneDrive Storage";
                        break;
                    case "SPOD4":
                        name = "Inactive OneDrive users";
                        break;
                    case "ExternalSharing1":
                        name = "List of Externally Shared Sites";
                        break;
                    case "ExternalSharing2":
                        name = "List of Externally Shared Lists";
                        break;
                    case "ExternalSharing3":
                        name = "External Users having access for Specific Sites";
                        break;
                    case "ExternalSharing4":
                        name = "External Users having access for Specific Lists";
                        break;
                    case "ExternalSharing5":
                        name = "Externally Shared Sites and Lists for Specific Users";
                        break;
                    case "ExternalSharing6":
                        name = "List of External Users";
                        break;
                    case "AuditFolder1":
                        name = "Recently checked in / checked out files /Discarded file check out";
                        break;
                    case "AuditFolder2":
                        name = "Recently copied / moved files";
                        break;
                    case "AuditFolder3":
                        name = "Recently downloaded / uploaded files";
                        break;
                    case "AuditFolder4":
                        name = "Recently accessed / modified / renamed files";
                        break;
                    case "AuditFolder5":
                        name = "Recently deleted / restored files";
                        break;
                    case "AuditFolder6":
                        name = "Top accessed files";
                        break;
                    case "AuditFolder7":
                        name = "Top downloaded files";
                        break;
                    case "AuditFolder8":
                        name = "Specific or All activities on files";
                        break;
                    case "AuditFolder10":
                        name = "Deleted file from Recycle bin/Deleted file from Second Stage Recycle bin";
                        break;
                    case "AuditFolder9":
                        name = "Top N users who had file activities";
                        break;
                    case "AuditFolder11":
                        name = "Recycled all version/Recycled all minor version/Recycled version";
                        break;
                    case "AuditFolder12":
                        name = "Detected malware in file";
                        break;
                    case "AuditFolder13":
                        name = "Viewed page";
                        break;
                    case "AuditSite1":
                        name = "Recently created / deleted / updated group";
                        break;
                    case "AuditSite2":
                        name = "Recently Added site collection admin access";
                        break;
                    case "AuditSite3":
                        name = "Requested site admin permissions";
                        break;
                    case "AuditSite4":
                        name = "Recently Added  / removed user or group to SharePoint group";
                        break;
                    case "AuditSite5":
                        name = "Modified Site permissions";
                        break;
                    case "AuditSite6":
                        name = "Top N users who had site Permission activities";
                        break;
                    case "SharingAccess1":
                        name = "Access request created / accepted / denied";
                        break;
                    case "SharingAccess2":
                        name = "Company link created / used / removed";
                        break;
                    case "SharingAccess3":
                        name = "Sharing Invitation created / accepted / revoked";
                        break;
                    case "SharingAccess4":
                        name = "Anonymous link created / used /  updated / removed";
                        break;
                    case "SharingAccess5":
                        name = "Sharing set / revoked";
                        break;
                    case "SharingAccess6":
                        name = "Specific or All activities on Sharing and Access request";
                        break;

                    // Keys with an "SP" suffix map to titles that match their unsuffixed forms
                    // apart from spacing and capital letters.
                    case "AuditFolder1SP":
                        name = "Recently checked in / checked out files / Discarded file Check out";
                        break;
                    case "AuditFolder2SP":
                        name = "Recently copied / moved files";
                        break;
                    case "AuditFolder3SP":
                        name = "Recently downloaded / uploaded files";
                        break;
                    case "AuditFolder4SP":
                        name = "Recently accessed / modified / renamed files";
                        break;
                    case "AuditFolder5SP":
                        name = "Recently deleted / restored files";
                        break;

                    case "AuditFolder10SP":
                        name = "Deleted file from Recycle bin / Deleted file from Second Stage Recycle bin";
                        break;
                    case "AuditFolder11SP":
                        name = "Recycled all version / Recycled all minor version / Recycled version";
                        break;
                    case "AuditFolder12SP":
                        name = "Detected malware in file";
                        break;
                    case "AuditFolder13SP":
                        name = "Viewed page";
                        break;
                    case "AuditFolder8SP":
                        name = "Specific or All activities on files";
                        break;
                    case "AuditFolder9SP":
                        name = "Top N users who had file activities";
                        break;

                    // Stacked labels give the suffixed and unsuffixed keys one shared title.
                    case "AuditFolders1SP":
                    case "AuditFolders1":
                        name = "Copied / Moved Folder";
                        break;
                    case "AuditFolders2SP":
                    case "AuditFolders2":
                        name = "Modified / Renamed Folder";
                        break;
                    case "AuditFolders3SP":
                    case "AuditFolders3":
                        name = "Created / Deleted / Restored Folder";
                        break;
                    case "AuditFolders4SP":
                    case "AuditFolders4":
                        name = "Deleted folder from recycle bin /Deleted folder from second stage recycle bin";
                        break;

                    case "AuditSharing1SP":
                    case "AuditSharing1":
                        name = "Access request created / accepted / denied";
                        break;
                    case "AuditSharing2SP":
                    case "AuditSharing2":
                        name = "Company Sharable link created / used / removed";
                        break;
                    case "AuditSharing3SP":
                    case "AuditSharing3":
                        name = "Sharing invitation created / accepted";
                        break;
                    case "AuditSharing4SP":
                    case "AuditSharing4":
                        name = "Anonymous link created / used / updated / removed";
                        break;
                    case "AuditSharing5SP":
                    case "AuditSharing5":
                        name = "Share file,folder or site/Unshared file,folder or site";
                        break;
                    case "AuditSharing7SP":
                    case "AuditSharing7":
                        name = "Withdrew Sharing invitation";
                        break;
                    case "AuditSharing8SP":
                    case "AuditSharing8":
                        name = "Added permission level to site collection";
                        break;
                    case "AuditSharing9SP":
                    case "AuditSharing9":
                        name = "Secure link created /deleted/used";
                        break;
                    case "AuditSharing10SP":
                    case "AuditSharing10":
                        name = "User added to secure link/user removed from secure link";
                        break;
                    case "AuditSharing6SP":
                    case "AuditSharing6":
                        name = "Specific or All activities on Sharing and Access requests";
                        break;

                    case "AuditSite1SP":
                        name = "Recently created / deleted / updated group";
                        break;
                    case "AuditSite2SP":
                        name = "Recently added site collection admin access";
                        break;
                    case "AuditSite3SP":
                        name = "Requested Site Admin Permissions";
                        break;
                    case "AuditSite4SP":
                        name = "Recently added  / removed user or group to SharePoint group";
                        break;
                    case "AuditSite5SP":
                        name = "Modified site permissions";
                        break;

                    case "AuditsiteAdministrationSP1":
                    case "AuditsiteAdministration1":
                        name = "Allowed user to create groups";
                        break;
                    case "AuditsiteAdministrationSP2":
                    case "AuditsiteAdministration2":
                        name = "Created site collection / Renamed site / Deleted site";
                        break;
                    case "AuditsiteAdministrationSP3":
                    case "AuditsiteAdministration3":
                        name = "Changed a sharing policy";
                        break;
                    case "AuditsiteAdministrationSP4":
                    case "AuditsiteAdministration4":
                        name = "Inactive / Active Users";
                        break;
                    case "AuditsiteAdministrationSP5":
                    case "AuditsiteAdministration5":
                        name = "Users Activity";
                        break;
                    case "AuditsiteAdministrationSP6":
                    case "AuditsiteAdministration6":
                        name = "Site Visits";
                        break;

                    // Any unrecognised key, including null or empty, gets the same title as
                    // "limitedaccess".
                    default:
                        name = "Limited Access Permissions";
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("taskrunner", "getreportname()", ex.Message);
            }
            return name;
        }

        /// <summary>
        /// Opens the scheduler to create a new task, seeded with ReportViewer's current connection
        /// values, and reloads the list after the modal dialog closes.
        /// </summary>
        private void schdTask_Click(object sender, RoutedEventArgs e)
        {
            // Empty task name and type, with false, which differs from the edit path's values in
            // editConnection_Click.
            TaskScheduler taskSchedule = new TaskScheduler(ReportViewer.SiteUrlTextBox, ReportViewer.UsernameTextBox, ReportViewer.PasswordTextBox, ReportViewer.AuthenticationComboBox, false, "", "");
            taskSchedule.ShowDialog();
            LoadScheduledTasks();
        }

        /// <summary>
        /// Turns a range option into concrete start and end dates. Named options are worked out
        /// from the clock at call time, and any other option returns startValue and endValue
        /// unchanged.
        /// </summary>
        public void GetDateRange(string condition, DateTime startValue, DateTime endValue, out DateTime startDate, out DateTime endDate)
        {
            try
            {
                // Matching is case-insensitive through ToLower. A null condition throws here and
                // goes to the catch, which returns the stored dates.
                switch (condition.ToLower())
                {
                    // Both ends keep the current time of day, one day back. They are not set to
                    // midnight.
                    case "yesterday":
                        DateTime yester = DateTime.Now.AddDays(-1);
                        startDate = yester;
                        endDate = yester;
                        break;
                    case "today":
                        startDate = DateTime.Now;
                        endDate = DateTime.Now;
                        break;
                    // Start is exactly seven days before now, time included, and end is today at
                    // midnight. Example: at 15:00, start is 15:00 seven days ago.
                    case "in the last 7 days":
                        var last7 = DateTime.Now.AddDays(-7);
                        startDate = last7;
                        endDate = DateTime.Now.Date;
                        break;
                    // Steps back from today to the most recent Sunday (today if it is Sunday).
                    // Example: on a Wednesday it steps back three days. The range then runs from
                    // the Sunday before that to the Saturday just before it.
                    case "last week":
                        var week = DayOfWeek.Sunday;
                        var lastweek = DateTime.Today;
                        while (lastweek.DayOfWeek != week)
                        {
                            lastweek = lastweek.AddDays(-1);
                        }
                        startDate = lastweek.AddDays(-7);
                        endDate = lastweek.AddDays(-1);
                        break;
                    // From the most recent Sunday, including today if it is Sunday, to the
                    // Saturday six days later. The end can lie in the future.
                    case "this week":
                        var dateWeek = DayOfWeek.Sunday;
                        var thisweek = DateTime.Today;
                        while (thisweek.DayOfWeek != dateWeek)
                        {
                            thisweek = thisweek.AddDays(-1);
                        }
                        var thisweekend = thisweek.AddDays(6);
                        startDate = thisweek;
                        endDate = thisweekend;
                        break;
                    // AddMonths(-1) handles the year change, so in January this gives all of
                    // December of the previous year. DaysInMonth supplies 28 to 31 for the last
                    // day.
                    case "last month":
                        var previousMonth = DateTime.Now.AddMonths(-1);
                        var month = new DateTime(previousMonth.Year, previousMonth.Month, 1);
                        var monthend = new DateTime(previousMonth.Year, previousMonth.Month, DateTime.DaysInMonth(previousMonth.Year, previousMonth.Month));
                        startDate = month;
                        endDate = monthend;
                        break;
                    // First to last day of the current month, at midnight on both ends. The end
                    // can lie in the future.
                    case "this month":
                        var month1 = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                        var monthend1 = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month));
                        startDate = month1;
                        endDate = monthend1;
                        break;
                    // Options not listed above, such as a custom range, keep the stored start and
                    // end dates.
                    default:
                        startDate = startValue;
                        endDate = endValue;
                        break;

                }
            }
            catch (Exception ex)
            {
                // Out parameters must be assigned on every path, including this catch, so a
                // failure falls back to the stored dates.
                startDate = startValue;
                endDate = endValue;
                ErrorLog.ActiveErrorLogWriter.WriteToLog(g_ModuleName, "GetDateRange", ex.Message);
            }

        }

        /// <summary>
        /// Row model bound to lvConnections. The handlers cast SelectedValue back to this type to
        /// get taskName, scheduleType and ScheduleTaskType.
        /// </summary>
        public class LoadTileViewDetails
        {
            public string taskName { get; set; }
            public string taskDescription { get; set; }
            public string taskSrc { get; set; }
            public string taskDestination { get; set; }
            public string ScheduleTaskType { get; set; }
            public string reportName { get; set; }
            public string siteURL { get; set; }
            public string publishUrl { get; set; }
            public string exportPath { get; set; }
            public string userName { get; set; }
            public string taskType { get; set; }
            /// <summary>
            /// Set to "schedule" by LoadScheduledTasks, and passed back into FillDetails by the
            /// click handlers.
            /// </summary>
            public string scheduleType { get; set; }
            public string typeUsers { get; set; }
        }
    }
}

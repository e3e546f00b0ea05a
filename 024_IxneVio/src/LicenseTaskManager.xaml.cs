/*
 * Lists, inspects, edits, copies, deletes and launches license-assignment tasks. Each task is a
 * folder under "Task Settings\License Manager". That folder sits in the Location given by the
 * AppdataFolder elements of a settings.xml file, or in a fixed folder under the common documents
 * folder when that file is absent. LoadScheduledTasks scans the task folders and reads each task's
 * main XML through LoadSelectedTaskDetails, then binds one summary row per task to lvConnections;
 * the button handlers act on the selected row. The fields taskDetails, selectedAttributes,
 * selectedLicenses and schedulePath are shared state filled in place by the three Load helpers,
 * which must run before a details or edit window is built from them. Most handlers first require a
 * stored user name plus either a password or UseMFA, and reload the list after a dialog that can
 * change tasks.
 */
using System;
using System.Collections.Generic;
using LicenseManager;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.CSharp;
using System.Windows.Input;
using MailSuite.Support;
using ManagerbyRules;
using MigratePermission;

namespace IxneVio
{
    public partial class LicenseTaskManager : UserControl
    {
        /// <summary>
        /// Source name passed to most of this control's error-log calls; several handlers log under
        /// other literal names instead, so searching the log by this value alone does not find
        /// every entry.
        /// </summary>
        private string ModuleName = "LicenseTaskManeger";
        /// <summary>
        /// Shared task record that LoadSelectedTaskDetails overwrites field by field and returns.
        /// The same instance is handed to the details and edit windows, so it always reflects the
        /// task loaded most recently, which after LoadScheduledTasks is the last folder scanned.
        /// </summary>
        LicenseManager.XmlDetails taskDetails = new LicenseManager.XmlDetails();
        /// <summary>
        /// Licenses of the current task; LoadSelectedLicenses clears and refills this same list, so
        /// windows given it earlier see the new contents too.
        /// </summary>
        List<ManagerbyRules.LicenseItemMapping> selectedLicenses = new List<ManagerbyRules.LicenseItemMapping>();
        /// <summary>
        /// Search attributes of the current task; LoadSelectedSearchAttributes clears and refills
        /// this same list instance rather than creating a new one.
        /// </summary>
        List<ManagerbyRules.SearchAttributeMapping> selectedAttributes = new List<ManagerbyRules.SearchAttributeMapping>();
        /// <summary>
        /// Full path of the current task's ScheduleDetails.xml, set only by LoadSelectedTaskDetails
        /// and passed to the edit window; the other loaders use a local variable of the same name
        /// and leave this field alone.
        /// </summary>
        string schedulePath = string.Empty;
        public LicenseTaskManager()
        {

            InitializeComponent();
        }

        /// <summary>
        /// Fills the task list once the control is loaded; any failure is written to the error log
        /// and nothing is shown to the user.
        /// </summary>
        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                LoadScheduledTasks();
            }
            catch (Exception Ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "UserControl_Loaded", Ex.Message);
            }
        }

        /// <summary>
        /// Copies the selected task through the CopyTask dialog, then reloads the list. The
        /// selection is checked before the credential check, so an empty selection gets the
        /// selection message even without tenant settings.
        /// </summary>
        private void btnCopyTask_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // SelectedValue is null when no row is selected; checking it here keeps the cast
                // below from producing a null row.
                if (lvConnections.SelectedValue != null)
                {

                    string TaskName = ((LoadTileViewDetails)lvConnections.SelectedValue).taskName;
                    if (!string.IsNullOrEmpty(MailSuite.Support.Valuestore.UserName))
                    {
                        // Tenant settings count as present when a password is stored or UseMFA is
                        // set; a user name alone is not enough.
                        if (!string.IsNullOrEmpty(MailSuite.Support.Valuestore.Password) || MailSuite.Support.Valuestore.UseMFA)
                        {
                            try
                            {
                                if (!string.IsNullOrEmpty(TaskName))
                                {
                                    // The dialog is constructed with the task name and the two
                                    // literal arguments shown here; it is modal, so the reload
                                    // below runs only after it closes.
                                    MailExport.CopyTask cp = new MailExport.CopyTask(TaskName, "mailexport", "license");
                                    cp.ShowDialog();
                                    // Reloaded so that a task created by the copy dialog appears
                                    // as a new row, with the first row selected again.
                                    LoadScheduledTasks();
                                }
                                else
                                {
                                    MessageBox.Show("Select a valid Task to copy", "Copy Task", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                }

                            }
                            catch (Exception Ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "avAddressCtrl_OnButtonClick--Copy Task", Ex.Message);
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
            catch (Exception Ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "copyConnection_Click", Ex.Message);
            }
        }

        /// <summary>
        /// Deletes the selected task after a Yes/No confirmation. It first unregisters the task's
        /// schedule when the task has a ScheduleDetails.xml, then removes the task folder
        /// recursively, then reloads the list.
        /// </summary>
        private void btnDeleteTask_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(MailSuite.Support.Valuestore.UserName))
                {
                    if (!string.IsNullOrEmpty(MailSuite.Support.Valuestore.Password) || MailSuite.Support.Valuestore.UseMFA)
                    {
                        // Wait cursor for the whole delete; it is cleared after the inner
                        // try/catch, so it is reset even when the delete fails.
                        Mouse.OverrideCursor = Cursors.Wait;
                        try
                        {
                            // With no row selected the cast yields null and reading taskName
                            // throws, which ends in the inner catch as a log entry; the message
                            // further down is reached only for a selected row whose taskName is
                            // null.
                            string TaskName = ((LoadTileViewDetails)lvConnections.SelectedValue).taskName;
                            if (TaskName != null)
                            {
                                // WinForms message box used for confirmation; any answer other
                                // than Yes leaves the task untouched and skips the reload.
                                if (System.Windows.Forms.MessageBox.Show("Are you sure you want to delete the selected Task?", "Delete", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Exclamation) == System.Windows.Forms.DialogResult.Yes)
                                {
                                    string filepath = string.Empty;
                                    // Shared configuration folder under CommonApplicationData; it
                                    // is created when missing so the settings.xml check below can
                                    // run against an existing folder.
                                    string AppDataFile = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                                    if (!Directory.Exists(AppDataFile))
                                    {
                                        Directory.CreateDirectory(AppDataFile);
                                    }
                                    string settingsFile = string.Format(@"{0}\settings.xml", AppDataFile);
                                    if (!(File.Exists(settingsFile)))
                                    {
                                        // Fallback task folder when no settings.xml exists: common
                                        // documents, then the suite folder, "Task Settings",
                                        // "License Manager" and the task name.
                                        filepath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "License Manager", TaskName);
                                    }
                                    else
                                    {
                                        // Each AppdataFolder element overwrites filepath, so the
                                        // last element wins. An element without Location throws on
                                        // .Value; that is logged and filepath keeps the value from
                                        // an earlier element, or stays empty if there was none.
                                        foreach (XElement _Command in XDocument.Load(settingsFile).Descendants("AppdataFolder"))
                                        {
                                            try
                                            {
                                                filepath = string.Format("{0}\\{1}\\{2}\\{3}", _Command.Element("Location").Value, "Task Settings", "License Manager", TaskName);
                                            }
                                            catch (Exception Ex)
                                            {
                                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "avAddressCtrl_OnButtonClick--AppDataFolderRead-Delete Task", Ex.Message);
                                            }
                                        }
                                    }

                                    // A ScheduleDetails.xml in the task folder marks a scheduled
                                    // task, the same test LoadScheduledTasks uses for the
                                    // "schedule" type, so only those tasks are removed from the
                                    // scheduler.
                                    if (File.Exists(string.Format(@"{0}\{1}.xml", filepath, "ScheduleDetails")))
                                    {
                                        try
                                        {
                                            // A scheduler failure is logged and swallowed, so the
                                            // folder below is still deleted even if the scheduled
                                            // task remains registered.
                                            new PelveraTaskScheduler.ScheduleTaskSettings().DeleteTask(TaskName);
                                        }
                                        catch (Exception Ex)
                                        {
                                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("mdifrm", "avAddressCtrl_OnButtonClick", Ex.Message);
                                        }
                                    }
                                    if (Directory.Exists(filepath))
                                    {
                                        // Recursive delete removes the task XML, selected
                                        // licenses, search attributes and schedule files together.
                                        Directory.Delete(filepath, true);

                                    }
                                    // Reload so the deleted task's row disappears and the first
                                    // remaining row is selected, or the list is hidden when no
                                    // task folders remain.
                                    LoadScheduledTasks();
                                }
                            }
                            else
                            {
                                System.Windows.Forms.MessageBox.Show("Select a valid Task to delete", "Delete Task", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                            }
                        }
                        catch (Exception Ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "avAddressCtrl_OnButtonClick--DeleteTask", Ex.Message);
                        }
                        Mouse.OverrideCursor = null;
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("This Module requires Tenant settings to proceed. Click Configuration module and then click Configuration settings to provide Tenant settings", "Office 365 Suite", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                    }
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("This Module requires Tenant settings to proceed. Click Configuration module and then click Configuration settings to provide Tenant settings", "Office 365 Suite", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                }

            }
            catch (Exception Ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnDeleteTask_Click", Ex.Message);
            }
        }

        /// <summary>
        /// Shows a read-only view of the selected task, choosing the advanced or simple window from
        /// the task's IsAdvancedFeature flag.
        /// </summary>
        private void btnDetails_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                MailSuite.Support.FetchLicense fl = new MailSuite.Support.FetchLicense();
                // The FetchLicense dialog is shown only while its static orgInfoColl is empty, so
                // it appears once per session until that collection is filled.
                if(MailSuite.Support.FetchLicense.orgInfoColl.Count == 0)
                {
                   fl.ShowDialog();
                }
                
                // The three loads run in this order and fill taskDetails, selectedAttributes and
                // selectedLicenses, the exact objects passed to the window below.
                var TaskDetails = lvConnections.SelectedItem as LoadTileViewDetails;
                LoadSelectedTaskDetails(TaskDetails.taskName);
                LoadSelectedSearchAttributes(TaskDetails.taskName);
                LoadSelectedLicenses(TaskDetails.taskName);
                // isAdvancedFeature comes from the IsAdvancedFeature element just read. If that
                // read failed, the flag keeps the value of the previously loaded task.
                if (taskDetails.isAdvancedFeature == true)
                {
                    Window wnd = new ManagerbyRules.WndAdvancedLicense(taskDetails, selectedAttributes, selectedLicenses);

                    // The hosting window becomes the owner, so the modal dialog stays above it;
                    // CenterScreen overrides any owner-centered placement.
                    Window pWnd = Window.GetWindow(this);
                    wnd.Owner = pWnd;
                    wnd.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    wnd.ShowDialog();
                }
                else
                {
                    Window wnd = new ManagerbyRules.WndSimpleLicense(taskDetails, selectedAttributes, selectedLicenses);

                    Window pWnd = Window.GetWindow(this);
                    wnd.Owner = pWnd;
                    wnd.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    wnd.ShowDialog();
                }
            }
            catch (Exception Ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnDetails_Click", Ex.Message);
            }
        }

        /// <summary>
        /// Opens the selected task in the task editor, seeded with its stored details, attributes,
        /// licenses and schedule path, and reloads the list when the editor closes.
        /// </summary>
        private void btnEditTask_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(MailSuite.Support.Valuestore.UserName))
                {
                    if (!string.IsNullOrEmpty(MailSuite.Support.Valuestore.Password) || MailSuite.Support.Valuestore.UseMFA)
                    {
                        try
                        {
                            if (lvConnections.SelectedValue != null)
                            {
                                // SelectedItem is used for the cast after SelectedValue was
                                // null-checked; both refer to the same selected row.
                                var TaskName = ((LoadTileViewDetails)lvConnections.SelectedItem).taskName;
                                // Must run before the window is built; it also sets schedulePath,
                                // which is passed to the editor together with the name.
                                LoadSelectedTaskDetails(TaskName);
                                LoadSelectedSearchAttributes(TaskName);
                                LoadSelectedLicenses(TaskName);

                                if (taskDetails.isAdvancedFeature == true)
                                {
                                    // The first flag passed to the editor mirrors the task's
                                    // isAdvancedFeature; both branches otherwise pass the same
                                    // arguments.
                                    Window wnd = new ManagerbyRules.MainWindow(true, true, taskDetails, selectedAttributes, selectedLicenses, schedulePath, TaskName);
                                    wnd.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                    Window pWnd = Window.GetWindow(this);
                                    wnd.Owner = pWnd;
                                    wnd.ShowDialog();
                                }
                                else
                                {
                                    Window wnd = new ManagerbyRules.MainWindow(false, true, taskDetails, selectedAttributes, selectedLicenses, schedulePath, TaskName);
                                    wnd.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                    Window pWnd = Window.GetWindow(this);
                                    wnd.Owner = pWnd;
                                    wnd.ShowDialog();
                                }

                                // Reload after the editor closes so changed descriptions, rules or
                                // schedule types show in the rows.
                                LoadScheduledTasks();
                            }
                            else
                            {
                                MessageBox.Show("Select a valid Task to edit", "Edit Task", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            }
                        }
                        catch (Exception Ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchgTaskManager", "avAddressCtrl_OnButtonClick--Edit Task", Ex.Message);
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
            catch (Exception Ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchgTaskManager", "editConnection_Click", Ex.Message);
            }
        }

        /// <summary>
        /// Opens the WinForms history form for the selected task; with no selection it does
        /// nothing.
        /// </summary>
        private void btnHistory_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (lvConnections.SelectedItems.Count > 0)
                {
                    var TaskDetails = (LoadTileViewDetails)lvConnections.SelectedItem;
                    // Refreshes the shared taskDetails (and schedulePath) for this task, although
                    // only the task name and the literal "license" are passed to the history form.
                    taskDetails = LoadSelectedTaskDetails(TaskDetails.taskName);
                    System.Windows.Forms.Form o = new SPOnlineReporter.TaskHistory(TaskDetails.taskName, "license");
                    // CenterParent places the form over its parent; ShowDialog blocks until it
                    // closes.
                    o.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
                    o.ShowDialog();
                }
            }
            catch (Exception Ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("MainWindow", "Hyperlink_Click()", Ex.Message);
            }
        }

        private void btnOpen_Click(object sender, System.Windows.RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Starts the task runner executable for the selected task as a separate process without
        /// waiting for it; no reload follows.
        /// </summary>
        private void btnRunNow_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(MailSuite.Support.Valuestore.UserName))
                {
                    if (!string.IsNullOrEmpty(MailSuite.Support.Valuestore.Password) || MailSuite.Support.Valuestore.UseMFA)
                    {
                        try
                        {
                            // as-cast: with no selection TaskDetails is null, so reading taskName
                            // throws and the inner catch logs it.
                            var TaskDetails = lvConnections.SelectedItem as LoadTileViewDetails;
                            string TaskName = TaskDetails.taskName;
                            if (TaskName != null)
                            {
                                // Quotes inside the name are stripped before it is wrapped in
                                // quotes, keeping it one argument: a task named Q1 "EU" run
                                // becomes the argument "Q1 EU". The runner is expected beside the
                                // application's startup executable.
                                Process.Start(System.Windows.Forms.Application.StartupPath + "\\LicTaskRunner.exe", "\"" + TaskName.Replace("\"", string.Empty) + "\"");
                            }
                        }
                        catch (Exception Ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchgTaskManager", "avAddressCtrl_OnButtonClick--Run Now", Ex.Message);
                        }
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("This Module requires Tenant settings to proceed. Click Configuration module and then click Configuration settings to provide Tenant settings.", "Office 365 Suite", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    }
                }
                else
                {
                    System.Windows.MessageBox.Show("This Module requires Tenant settings to proceed. Click Configuration module and then click Configuration settings to provide Tenant settings.", "Office 365 Suite", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                }
            }
            catch (Exception Ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnRunNow_Click", Ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds the task list. It resolves the root folder, treats each subfolder of "Task
        /// Settings\License Manager" as one task, reads its details into a row, binds the rows and
        /// selects the first. Buttons start enabled and are disabled with the list hidden when the
        /// task folder is missing or has no subfolders.
        /// </summary>
        public void LoadScheduledTasks()
        {
            try
            {
                // Everything is shown and enabled first; the two branches below hide and disable
                // again when there is nothing to act on.
                lvConnections.Visibility = System.Windows.Visibility.Visible;

                btnEditTask.IsEnabled = true;
                btnCopyTask.IsEnabled = true;
                btnDeleteTask.IsEnabled = true;
                btnRunNow.IsEnabled = true;
                btnOpen.IsEnabled = true;
                btnDetails.IsEnabled = true;
                btnHistory.IsEnabled = true;
                string filepath = string.Empty;
                // Same config location as the delete handler; created when missing so the
                // settings.xml existence check is meaningful.
                string AppDataFile = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!Directory.Exists(AppDataFile))
                {
                    Directory.CreateDirectory(AppDataFile);
                }
                string settingsFile = string.Format(@"{0}\settings.xml", AppDataFile);
                if (!(File.Exists(settingsFile)))
                {
                    // Without settings.xml the root is the suite folder under common documents;
                    // task folders live two levels below it.
                    filepath = string.Format("{0}\\{1}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite");
                }
                else
                {
                    // The last AppdataFolder element with a Location determines the root. A
                    // failing element is logged, and filepath stays empty if no element succeeds.
                    foreach (XElement _Command in XDocument.Load(settingsFile).Descendants("AppdataFolder"))
                    {
                        try
                        {
                            filepath = _Command.Element("Location").Value;
                        }
                        catch (Exception Ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("ConnectorParent", "AppDataFolderRead", Ex.Message);
                        }
                    }
                }

                // The root is created even on first run, so the following Exists check only
                // decides whether the task subfolder is present.
                if (!Directory.Exists(filepath))
                {
                    Directory.CreateDirectory(filepath);
                }

                if (Directory.Exists(filepath + "\\Task Settings\\License Manager"))
                {

                    // Only direct subdirectories count; each folder name is the task name used by
                    // every loader and handler.
                    string[] taskList = Directory.GetDirectories(string.Format("{0}\\Task Settings\\License Manager", filepath));

                    List<LoadTileViewDetails> taskProperties = new List<LoadTileViewDetails>();

                    foreach (string task in taskList)
                    {

                        try
                        {
                            string scheduleType = string.Empty;
                            // The same file test the delete handler uses: with ScheduleDetails.xml
                            // the row reads "schedule", otherwise "interactive".
                            if (File.Exists(string.Format(@"{0}\ScheduleDetails.xml", task)))
                            {
                                scheduleType = "schedule";
                            }
                            else
                            {
                                scheduleType = "interactive";
                            }

                            string Name = (new DirectoryInfo(task)).Name;
                            // Reads the task's XML into the shared taskDetails and returns that
                            // same object, so after the loop taskDetails holds the last folder's
                            // values.
                            taskDetails = LoadSelectedTaskDetails(Name);

                            string TaskType = string.Empty;
                            if (taskDetails.isAdvancedFeature == true)
                            {
                                TaskType = "Advanced";
                            }
                            else
                            {
                                TaskType = "Simple";
                            }
                            string assignmentrule = string.Empty;
                            // Maps the stored rule to display text: "add" and "replace" get their
                            // own wording, and any other value, including an empty or missing one,
                            // shows as "Remove from existing license assignments".
                            if (taskDetails.LicenseAssignmentRule == "add")
                            {
                                assignmentrule = "Add to existing license assignments";
                            }
                            else if (taskDetails.LicenseAssignmentRule == "replace")
                            {
                                assignmentrule = "Replace existing license assignments";
                            }
                            else
                            {
                                assignmentrule = "Remove from existing license assignments";
                            }

                            // Only the seven properties shown are set; Details, History, detailTag
                            // and historyTag stay null on every row.
                            taskProperties.Add(new LoadTileViewDetails
                            {
                                taskDescription = taskDetails.TaskDescription,
                                taskName = Name,
                                AssignmentRule = assignmentrule,
                                scheduleType = scheduleType,
                                UsageLocation = taskDetails.UsageLocation,
                                taskType = TaskType,
                                userName = taskDetails.OnlineUserName,
                            });
                        }
                        catch (Exception Ex)
                        {
                            // Errors are logged per task, so one unreadable folder drops only its
                            // own row and the scan continues.
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("ConnectorParent", "loadscheduledtasks", Ex.Message);
                        }

                    }

                    // The hide-and-disable decision uses the folder count, not the rows added:
                    // folders that all failed to load leave an empty but visible list with buttons
                    // enabled.
                    if (taskList.Length == 0)
                    {
                        lvConnections.Visibility = System.Windows.Visibility.Collapsed;
                        btnEditTask.IsEnabled = false;
                        btnCopyTask.IsEnabled = false;
                        btnDeleteTask.IsEnabled = false;
                        btnRunNow.IsEnabled = false;
                        btnOpen.IsEnabled = false;
                        btnDetails.IsEnabled = false;
                        btnHistory.IsEnabled = false;
                    }
                    // A new list is bound on every call, so rows always match the folders present
                    // at this moment.
                    lvConnections.ItemsSource = taskProperties;
                    if (taskProperties.Count > 0)
                    {
                        // Selecting the first row gives the handlers a selection right after
                        // loading or reloading.
                        lvConnections.SelectedIndex = 0;
                        lvConnections.Focus();
                    }


                }
                else
                {
                    lvConnections.Visibility = System.Windows.Visibility.Collapsed;
                    btnEditTask.IsEnabled = false;
                    btnCopyTask.IsEnabled = false;
                    btnDeleteTask.IsEnabled = false;
                    btnRunNow.IsEnabled = false;
                    btnOpen.IsEnabled = false;
                    btnDetails.IsEnabled = false;
                    btnHistory.IsEnabled = false;
                }

            }
            catch (Exception Ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("MainWindow", "LoadScheduledtasks", Ex.Message);
            }

        }
        /// <summary>
        /// Row model bound to lvConnections; one instance is created per task folder in
        /// LoadScheduledTasks, and the handlers read only taskName back from it.
        /// </summary>
        public class LoadTileViewDetails
        {
            public string taskName { get; set; }
            public string AssignmentRule { get; set; }
            public string UsageLocation { get; set; }
            public string taskDescription { get; set; }
            public string taskType { get; set; }
            public string scheduleType { get; set; }
            public string userName { get; set; }
            public string Details { get; set; }
            public string History { get; set; }
            public string detailTag { get; set; }
            public string historyTag { get; set; }
        }

        /// <summary>
        /// Reads the task's main XML, named after the task inside its own folder, into the shared
        /// taskDetails and returns that instance. It also sets the schedulePath field. Errors are
        /// logged and the record is returned with whatever fields were updated, so callers never
        /// receive null.
        /// </summary>
        private LicenseManager.XmlDetails LoadSelectedTaskDetails(string _TaskName)
        {
            try
            {
                string AppDataFile = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!Directory.Exists(AppDataFile))
                {
                    Directory.CreateDirectory(AppDataFile);
                }
                string settingsFile = string.Format(@"{0}\\settings.xml", AppDataFile);
                string path = string.Empty;
                string searchAttributesPath = string.Empty;
                string selectedPermissionsPath = string.Empty;
                AppDataFile = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!Directory.Exists(AppDataFile))
                {
                    Directory.CreateDirectory(AppDataFile);

                }
                settingsFile = string.Format(@"{0}\\settings.xml", AppDataFile);
                if (!(File.Exists(settingsFile)))
                {
                    // Example: for task "Sales" this gives common documents\<suite folder>\Task
                    // Settings\License Manager\Sales\Sales.xml.
                    path = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "License Manager", _TaskName, _TaskName, ".xml");
                    selectedPermissionsPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "License Manager", _TaskName, "SelectedLicenses", ".xml");
                    searchAttributesPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "License Manager", _TaskName, "SearchAttributes", ".xml");
                    // Assigns the field, not a local, so edit and history calls see the schedule
                    // file of the task loaded here.
                    schedulePath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "License Manager", _TaskName, "ScheduleDetails", ".xml");
                }
                else
                {
                    foreach (XElement _Command in XDocument.Load(settingsFile).Descendants("AppdataFolder"))
                    {
                        try
                        {
                            // Example: with Location D:\Data and task "Sales", path becomes
                            // D:\Data\Task Settings\License Manager\Sales\Sales.xml; each further
                            // AppdataFolder element overwrites it.
                            path = string.Format("{0}\\{1}\\{2}\\{3}\\{4}{5}", _Command.Element("Location").Value, "Task Settings", "License Manager", _TaskName, _TaskName, ".xml");
                            selectedPermissionsPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}{5}", _Command.Element("Location").Value, "Task Settings", "License Manager", _TaskName, "SelectedLicenses", ".xml");
                            searchAttributesPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}{5}", _Command.Element("Location").Value, "Task Settings", "License Manager", _TaskName, "SearchAttributes", ".xml");
                            schedulePath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}{5}", _Command.Element("Location").Value, "Task Settings", "License Manager", _TaskName, "ScheduleDetails", ".xml");
                        }
                        catch (Exception Ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "AppDataFolderRead", Ex.Message);
                        }
                    }
                }
                // When no AppdataFolder element supplied a Location, path is still empty and the
                // load throws; the outer catch logs it and taskDetails is returned unchanged.
                foreach (XElement _Command in XDocument.Load(path).Descendants("TaskProperties"))
                {
                    try
                    {
                        // Elements are read in this order; a missing element throws on .Value, so
                        // the fields after it keep their previous values while the ones before it
                        // are already updated.
                        taskDetails.OnlineUserName = _Command.Element("OnlineUserName").Value;
                        taskDetails.LicenseAssignmentRule = _Command.Element("LicenseAssignmentRule").Value;
                        taskDetails.SearchRule = _Command.Element("SearchRule").Value;
                        taskDetails.TemplateName = _Command.Element("TemplateName").Value;
                        // bool.Parse accepts only "True" or "False", ignoring case and surrounding
                        // whitespace; any other text throws and stops the reads for this element.
                        taskDetails.UsageLocationChecked = bool.Parse(_Command.Element("UsageLocationChecked").Value);
                        taskDetails.UsageLocation = _Command.Element("UsageLocation").Value;
                        taskDetails.TenantName = _Command.Element("TenantName").Value;
                        taskDetails.isAdvancedFeature = bool.Parse(_Command.Element("IsAdvancedFeature").Value);
                        taskDetails.TaskDescription = _Command.Element("TaskDescription").Value;

                    }
                    catch (Exception Ex)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "scheduletaskrunner()", Ex.Message);
                    }

                }
            }
            catch (Exception Ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadSelectedTaskDetails", Ex.Message);
            }
            // Returns the field itself, so callers that assign the result back to taskDetails keep
            // the same instance.
            return taskDetails;
        }

        /// <summary>
        /// Clears and refills the shared selectedAttributes from the task's SearchAttributes.xml
        /// and returns that list. A missing file gives an empty list; a failure part way leaves the
        /// entries read so far.
        /// </summary>
        private List<ManagerbyRules.SearchAttributeMapping> LoadSelectedSearchAttributes(string _TaskName)
        {
            try
            {
                // Cleared first so attributes of the previously loaded task never remain, even
                // when the file below is missing.
                selectedAttributes.Clear();
                string AppDataFile = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!Directory.Exists(AppDataFile))
                {
                    Directory.CreateDirectory(AppDataFile);
                }
                string settingsFile = string.Format(@"{0}\\settings.xml", AppDataFile);
                string curPath = string.Empty;
                // A local that hides the field of the same name; this method never changes the
                // field schedulePath.
                string schedulePath = string.Empty;
                string selectedPermissionsPath = string.Empty;
                string searchAttributesPath = string.Empty;
                AppDataFile = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!Directory.Exists(AppDataFile))
                {
                    Directory.CreateDirectory(AppDataFile);
                }
                settingsFile = string.Format(@"{0}\\settings.xml", AppDataFile);
                if (!(File.Exists(settingsFile)))
                {
                    curPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "License Manager", _TaskName, _TaskName, ".xml");
                    selectedPermissionsPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "License Manager", _TaskName, "SelectedLicenses", ".xml");
                    searchAttributesPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "License Manager", _TaskName, "SearchAttributes", ".xml");
                }
                else
                {
                    // Same last-element-wins resolution as LoadSelectedTaskDetails, only here the
                    // log entries carry this method's name.
                    foreach (XElement _Command in XDocument.Load(settingsFile).Descendants("AppdataFolder"))
                    {
                        try
                        {
                            curPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}{5}", _Command.Element("Location").Value, "Task Settings", "License Manager", _TaskName, _TaskName, ".xml");
                            selectedPermissionsPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}{5}", _Command.Element("Location").Value, "Task Settings", "License Manager", _TaskName, "SelectedLicenses", ".xml");
                            searchAttributesPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}{5}", _Command.Element("Location").Value, "Task Settings", "License Manager", _TaskName, "SearchAttributes", ".xml");
                        }
                        catch (Exception Ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadSelectedSearchAttributes", Ex.Message);
                        }
                    }
                }


                // Missing file is a normal case: the task simply has no search attributes and the
                // list stays empty.
                if (File.Exists(searchAttributesPath))
                {

                    // One mapping per Attribute element; an element missing property, condition,
                    // value or guid is logged and skipped, and the rest are still added.
                    foreach (XElement _Command in XDocument.Load(searchAttributesPath).Descendants("Attribute"))
                    {
                        try
                        {
                            ManagerbyRules.SearchAttributeMapping attr = new ManagerbyRules.SearchAttributeMapping();

                            attr.property = _Command.Element("property").Value;
                            attr.condition = _Command.Element("condition").Value;
                            attr.value = _Command.Element("value").Value;
                            attr.guid = _Command.Element("guid").Value;

                            selectedAttributes.Add(attr);
                        }
                        catch (Exception Ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadSelectedSearchAttributes()", Ex.Message);
                        }

                    }

                }
                



            }
            catch (Exception Ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadSelectedSearchAttributes", Ex.Message);
            }
            return selectedAttributes;
        }

        /// <summary>
        /// Clears and refills the shared selectedLicenses from the task's SelectedLicenses.xml and
        /// returns that list. It resolves paths the same way as the other two loaders, and a
        /// missing file gives an empty list.
        /// </summary>
        private List<ManagerbyRules.LicenseItemMapping> LoadSelectedLicenses(string _TaskName)
        {
            try
            {
                // Cleared first so licenses of another task never carry over into the windows that
                // receive this list.
                selectedLicenses.Clear();
                string AppDataFile = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!Directory.Exists(AppDataFile))
                {
                    Directory.CreateDirectory(AppDataFile);
                }
                string settingsFile = string.Format(@"{0}\\settings.xml", AppDataFile);
                string curPath = string.Empty;
                string selectedPermissionsPath = string.Empty;
                string searchAttributesPath = string.Empty;
                AppDataFile = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!Directory.Exists(AppDataFile))
                {
                    Directory.CreateDirectory(AppDataFile);
                }
                settingsFile = string.Format(@"{0}\\settings.xml", AppDataFile);
                if (!(File.Exists(settingsFile)))
                {
                    curPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "License Manager", _TaskName, _TaskName, ".xml");
                    selectedPermissionsPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "License Manager", _TaskName, "SelectedLicenses", ".xml");
                    searchAttributesPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "License Manager", _TaskName, "SearchAttributes", ".xml");
                }
                else
                {
                    foreach (XElement _Command in XDocument.Load(settingsFile).Descendants("AppdataFolder"))
                    {
                        try
                        {
                            curPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}{5}", _Command.Element("Location").Value, "Task Settings", "License Manager", _TaskName, _TaskName, ".xml");
                            selectedPermissionsPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}{5}", _Command.Element("Location").Value, "Task Settings", "License Manager", _TaskName, "SelectedLicenses", ".xml");
                            searchAttributesPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}{5}", _Command.Element("Location").Value, "Task Settings", "License Manager", _TaskName, "SearchAttributes", ".xml");
                        }
                        catch (Exception Ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadSelectedLicenses", Ex.Message);
                        }
                    }
                }
                // Without this file the task has no stored licenses and the list is returned
                // empty.
                if (File.Exists(selectedPermissionsPath))
                {

                    // One LicenseItemMapping per License element, added in document order.
                    foreach (XElement _Command in XDocument.Load(selectedPermissionsPath).Descendants("License"))
                    {
                        try
                        {

                            ManagerbyRules.LicenseItemMapping License = new ManagerbyRules.LicenseItemMapping();

                            License.LicensePack = _Command.Element("LicensePack").Value;
                            License.DisableOption = _Command.Element("DisableOption").Value;
                            // Checked must be "True" or "False" (any case); other text throws, and
                            // that license is logged and left out while later ones still load.
                            License.Checked = bool.Parse(_Command.Element("Checked").Value);
                            License.guid = _Command.Element("guid").Value;

                            selectedLicenses.Add(License);
                        }

                        catch (Exception Ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadSelectedLicenses()", Ex.Message);
                        }

                    }

                }
            }
            catch (Exception Ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadSelectedLicenses", Ex.Message);
            }
            // Returns the field itself; callers here ignore the return value and use the field
            // directly.
            return selectedLicenses;
        }

    }
}

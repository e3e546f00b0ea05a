/*
 * Runs a two-step wizard that builds a rule-based license task. The first step is a search page,
 * PgSearchAttributes in basic mode or PgSearchAdvanced in advanced mode, where the user enters
 * conditions and license choices. Next then opens a PgTaskCreation page, whose values are later
 * read through LicenseManager.ManagerbyRule. Finish checks the task name, writes the task folder
 * through SaveXmlSettings, and then either creates a schedule with prompted credentials or starts
 * the task runner at once. Most state sits in static fields, so every window in the process shares
 * it, and the constructor must set the mode flags before the pages are used.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using LicenseManager;
using SPOnlineReporter;
using MailSuite.Support;
using System.Management.Automation;
using static Pelvera.Office.Application.Logging.ErrorLog;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Collections;
using PelveraTaskScheduler;

namespace ManagerbyRules
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {

        /// <summary>
        /// Sets the static mode flags, copies the stored task into static fields when editing, and
        /// prepares both search pages. Arguments must come in this order: isAdvanced picks advanced
        /// or basic, isEditModeNew marks an edit, then the stored details, conditions, license
        /// choices, schedule settings path and old task name. The two-argument overload passes
        /// nulls and empty strings for the edit values. Those are used only when isEditModeNew is
        /// true.
        /// </summary>
        public MainWindow(bool isAdvanced, bool isEditModeNew, XmlDetails taskDetails, List<SearchAttributeMapping> selectedAttributesNew, List<LicenseItemMapping> selectedLicensesNew, string schedulePath,string taskName)
        {
            InitializeComponent();
            // These flags are static, so they replace whatever an earlier wizard window in the
            // same process set.
            isAdvancedFeature = isAdvanced;
            isEditMode = isEditModeNew;
            // Clears a task name left in the static field by an earlier edit window. In edit mode
            // it is set again below from taskName.
            scheduleTaskName = "";
            
            // Only edit mode copies the stored task. A new task keeps whatever the static fields
            // already hold.
            if (isEditMode)
            {
                MainWindow.xmlDetails = taskDetails;
                MainWindow.selectedAttributes = selectedAttributesNew;
                MainWindow.selectedLicenses = selectedLicensesNew;
                MainWindow.schedulePropertiesPath = schedulePath;
                // RemoveAffectedSchedule later uses this old name to find the schedule to delete.
                // Its path is built from this name, not from the name typed on the task page, so a
                // renamed task still has its old schedule removed.
                MainWindow.scheduleTaskName = taskName;
            }

            // Must run after isAdvancedFeature is set, because it picks which controls on pgAttr
            // are visible from that flag.
            ShowAdvancedControls();
            // When no organisation info has been fetched yet, the account selection dialog opens
            // modally. Both license combos below are filled from the same collection after it
            // closes.
            if (MailSuite.Support.FetchLicense.orgInfoColl.Count == 0)
            {
                objAccountSelection.ShowDialog();
            }
            // Both pages are filled whatever the mode, so either page can be shown later.
            pgAttr.LoadOrgLicenseInCombo(MailSuite.Support.FetchLicense.orgInfoColl);
            pgSearchAdvanced.LoadOrgLicenseInCombo(MailSuite.Support.FetchLicense.orgInfoColl);
        
        }

        /// <summary>
        /// A new task, basic or advanced, as the main window opens the wizard.
        /// </summary>
        public MainWindow(bool isAdvanced, bool isEditModeNew)
            : this(isAdvanced, isEditModeNew, null, null, null, string.Empty, string.Empty)
        {
        }

        /// <summary>
        /// Page objects are created once for each window. pgTaskCreation is replaced by a new
        /// instance each time Next moves to the task page.
        /// </summary>
        PgSearchAttributes pgAttr = new PgSearchAttributes();
        PgTaskCreation pgTaskCreation = new PgTaskCreation();
        PgSearchAdvanced pgSearchAdvanced = new PgSearchAdvanced();
        /// <summary>
        /// Name of the search template to copy the conditions into. It is static, so a value from
        /// an earlier wizard in the same process stays set, and TaskCreation then does not read
        /// QueryName.SearchQueryName.
        /// </summary>
        public static string SearchQueryName = string.Empty;
        string className = "ManagerbyRules_MainWindow";
        public static bool isEditMode = false;
        /// <summary>
        /// Stored settings of the task being edited. Only the constructor in edit mode sets these
        /// three fields.
        /// </summary>
        public static XmlDetails xmlDetails;
        public static List<SearchAttributeMapping> selectedAttributes;
        public static List<LicenseItemMapping> selectedLicenses;
        /// <summary>
        /// Chooses the advanced page over the basic one. Navigation, validation, saving and the
        /// visibility of controls on pgAttr all branch on it.
        /// </summary>
        public static bool isAdvancedFeature = false;
        /// <summary>
        /// Path of the stored schedule settings. LoadPropertiesOfEditTask only loads the schedule
        /// when a file exists at this path.
        /// </summary>
        public static string schedulePropertiesPath = string.Empty;
        MailSuite.Support.FetchLicense objAccountSelection = new MailSuite.Support.FetchLicense();
        /// <summary>
        /// Name of the scheduled task being edited. It identifies both the schedule file and the
        /// scheduler entry that RemoveAffectedSchedule deletes.
        /// </summary>
        public static string scheduleTaskName = string.Empty;

        /// <summary>
        /// Fills the basic page from the stored task. This only happens when isAdvancedFeature is
        /// true; otherwise nothing is loaded. xmlDetails must not be null, or the exception is only
        /// logged.
        /// </summary>
        private void LoadPropertiesOfEditTask()
        {
            try
            {
                if (isAdvancedFeature)
                {
                    // Any SearchRule other than exactly "and" selects Or. For example, "AND" in
                    // upper case selects Or, because the comparison is case-sensitive.
                    if (xmlDetails.SearchRule == "and")
                    {
                        pgAttr.AndRadio.IsChecked = true;
                    }
                    else
                    {
                        pgAttr.OrRadio.IsChecked = true;
                    }
                    // Checks "add" first, then "replace". Any other value, including empty,
                    // selects Remove.
                    if (xmlDetails.LicenseAssignmentRule == "add")
                    {
                        pgAttr.AddLicenseRadio.IsChecked = true;
                    }
                    else if (xmlDetails.LicenseAssignmentRule == "replace")
                    {
                        pgAttr.ReplaceLicenseRadio.IsChecked = true;
                    }
                    else
                    {
                        pgAttr.RemoveLicenseRadio.IsChecked = true;
                    }
                    pgAttr.UsageLocationCheck.IsChecked = xmlDetails.UsageLocationChecked;
                    pgAttr.UsageLocationCombo.Text = xmlDetails.UsageLocation;

                    // Conditions go in before licenses. Each call catches and logs its own errors,
                    // so a bad condition does not stop the licenses from loading.
                    LoadSearchAttributes(selectedAttributes);
                    LoadLicenses(selectedLicenses);

                    // The schedule settings are only loaded when the file at
                    // schedulePropertiesPath exists. They are looked up by the old task name.
                    PelveraTaskScheduler.ScheduleTaskSettings settings = new PelveraTaskScheduler.ScheduleTaskSettings();
                    if (System.IO.File.Exists(schedulePropertiesPath))
                    {
                        PelveraTaskScheduler.ScheduleTaskSettings settingsobj = new PelveraTaskScheduler.ScheduleTaskSettings();
                        settingsobj.LoadScheduleSettings(scheduleTaskName);
                    }
                }

            }
            catch (Exception ex)
            {
                // Any failure here, such as a null xmlDetails, is logged under the name
                // EditTaskLoadProperties, and the page is left partly filled.
                ActiveErrorLogWriter.WriteToLog(className, "EditTaskLoadProperties", ex.Message);
            }
        }

        /// <summary>
        /// Adds one row to pgAttr.SearchConditionsList for each stored condition, in list order. A
        /// failing entry is logged and skipped, and the loop goes on. A null list throws at the
        /// foreach and is logged by the outer catch.
        /// </summary>
        private void LoadSearchAttributes(List<SearchAttributeMapping> searchAttributes)
        {
            try
            {
                foreach (SearchAttributeMapping mapping in searchAttributes)
                {
                    try
                    {
                        PgSearchAdvanced.SearchCondition obj = new PgSearchAdvanced.SearchCondition();
                        obj.property = mapping.property;
                        obj.condition = mapping.condition;
                        obj.value = mapping.value;
                        // The Tag joins the three fields with no separator. For example, property
                        // "Department", condition "equals" and value "Sales" give
                        // "DepartmentequalsSales".
                        obj.Tag = string.Format("{0}{1}{2}", obj.property, obj.condition, obj.value);
                        pgAttr.SearchConditionsList.Items.Add(obj);
                    }
                    catch (Exception ex)
                    {
                        ActiveErrorLogWriter.WriteToLog(className, "LoadSearchAttributes_foreach", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(className, "LoadSearchAttributes", ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds the check boxes in pgAttr.LicenseListCombo from stored mappings in two passes.
        /// The first pass ticks boxes; the second unticks the disabled options of packs stored as
        /// exclusions. Option boxes carry the pack as their Tag, and each pack's header box carries
        /// "pack|parent". Errors are logged for each mapping, so the other mappings still apply.
        /// </summary>
        private void LoadLicenses(List<LicenseItemMapping> licenseMappingList)
        {
            try
            {
                // This holds the items of every unchecked pack processed.
                List<ComboBoxItem> itemsToUncheck = new List<ComboBoxItem>();
                foreach (LicenseItemMapping license in licenseMappingList)
                {
                    try
                    {
                        // A Checked mapping names one enabled option, so only the box with the
                        // same pack and caption is ticked.
                        if (license.Checked)
                        {
                            IEnumerable<ComboBoxItem> itemsChecked = pgAttr.LicenseListCombo.Items.Cast<ComboBoxItem>().Where(item => item.Tag.ToString() == license.LicensePack && ((CheckBox)item.Content).Content.ToString() == license.DisableOption);
                            if (itemsChecked.ToList().Count > 0)
                            {
                                foreach (ComboBoxItem item in itemsChecked.ToList())
                                {
                                    CheckBox itemCheckBox = (CheckBox)item.Content;
                                    itemCheckBox.IsChecked = true;
                                }
                            }
                        }
                        else
                        {
                            // An unchecked mapping means the pack was stored as a list of disabled
                            // options. All options of the pack are ticked here and remembered, so
                            // the second pass can untick just the ones listed.
                            IEnumerable<ComboBoxItem> items = pgAttr.LicenseListCombo.Items.Cast<ComboBoxItem>().Where(item => item.Tag.ToString() == license.LicensePack);
                            if (items.ToList().Count > 0)
                            {
                                // A pack with several unchecked mappings is added once for each of
                                // them. This only adds duplicate entries to the list, which the
                                // second pass tolerates.
                                itemsToUncheck.AddRange(items.ToList());
                                foreach (ComboBoxItem item in items.ToList())
                                {
                                    CheckBox itemCheckBox = (CheckBox)item.Content;
                                    itemCheckBox.IsChecked = true;
                                }
                            }
                        }
                        // The pack's header box is ticked for every mapping of that pack, whether
                        // it was checked or not.
                        IEnumerable<ComboBoxItem> parentItems = pgAttr.LicenseListCombo.Items.Cast<ComboBoxItem>().Where(item => item.Tag.ToString() == license.LicensePack + "|parent");
                        if (parentItems.ToList().Count > 0)
                        {
                            ((CheckBox)parentItems.ToList()[0].Content).IsChecked = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        ActiveErrorLogWriter.WriteToLog(className, "LoadLicenses_foreach", ex.Message);
                    }
                }
                // Second pass, run after all ticking so later mappings cannot tick these boxes
                // again. For example, pack P has options A, B and C with the stored mapping (P, B,
                // unchecked). The first pass ticks A, B and C, and this pass unticks B, leaving A
                // and C ticked.
                foreach (LicenseItemMapping license in licenseMappingList)
                {
                    try
                    {
                        // Matching is by the mapping's pack and caption.
                        IEnumerable<ComboBoxItem> itemsToFind = itemsToUncheck.Where(item => item.Tag.ToString() == license.LicensePack && ((CheckBox)item.Content).Content.ToString() == license.DisableOption);
                        if (itemsToFind.ToList().Count > 0)
                        {
                            foreach (ComboBoxItem item in itemsToFind.ToList())
                            {
                                CheckBox itemCheckBox = (CheckBox)item.Content;
                                itemCheckBox.IsChecked = false;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ActiveErrorLogWriter.WriteToLog(className, "LoadLicenses", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(className, "LoadLicenses", ex.Message);
            }
        }

        /// <summary>
        /// Switches the basic page between two layouts. In advanced mode it shows the And/Or
        /// radios, the rule label and the multi-license combo, and hides the usage label and the
        /// third license combo. Basic mode does the reverse. It only changes Visibility and never
        /// loads data.
        /// </summary>
        private void ShowAdvancedControls()
        {
            try
            {
                try
                {
                    if (isAdvancedFeature)
                    {
                        pgAttr.AdvancedLabel.Visibility = System.Windows.Visibility.Visible;
                        pgAttr.LicenseLabel.Visibility = System.Windows.Visibility.Visible;
                        pgAttr.AndRadio.Visibility = System.Windows.Visibility.Visible;
                        pgAttr.OrRadio.Visibility = System.Windows.Visibility.Visible;
                        pgAttr.LicenseListCombo.Visibility = System.Windows.Visibility.Visible;
                        pgAttr.UsageLabel.Visibility = System.Windows.Visibility.Collapsed;
                        pgAttr.ThirdLicenseCombo.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    else
                    {
                        pgAttr.AdvancedLabel.Visibility = System.Windows.Visibility.Collapsed;
                        pgAttr.LicenseLabel.Visibility = System.Windows.Visibility.Collapsed;
                        pgAttr.AndRadio.Visibility = System.Windows.Visibility.Collapsed;
                        pgAttr.OrRadio.Visibility = System.Windows.Visibility.Collapsed;
                        pgAttr.LicenseListCombo.Visibility = System.Windows.Visibility.Collapsed;
                        pgAttr.UsageLabel.Visibility = System.Windows.Visibility.Visible;
                        pgAttr.ThirdLicenseCombo.Visibility = System.Windows.Visibility.Visible;
                    }
                }
                catch (Exception ex)
                {
                    // The inner catch logs failures, so the outer catch only sees an exception
                    // thrown by this logging call.
                    ActiveErrorLogWriter.WriteToLog("pgsearchattributes", "chkAdvanced_Checked", ex.Message);
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog("managerbyrules_showadvancedcontrols", "ShowAdvancedControls", ex.Message);
            }
        }



//SearchAttributes UI

        private void rdbSearchAttributes_Checked(object sender, RoutedEventArgs e)
        {
            
            // Nothing is before the search page, so Back stays disabled here.
            BackButton.IsEnabled = false;
            if (isAdvancedFeature)
            {
                // Only the page that matches the mode is shown. Both pages still load their
                // attributes below, so the hidden page is also filled.
                PageFrame.Navigate(pgSearchAdvanced);
            }
            else
            {
                PageFrame.Navigate(pgAttr);
            }
            pgAttr.LoadAttributes(isAdvancedFeature);
            pgSearchAdvanced.LoadAttributes(isAdvancedFeature);
            BackButton.IsEnabled = false;
            CloseButton.IsEnabled = true;
        }

        /// <summary>
        /// Takes one step of the wizard. The label of the Next button holds the step: any label
        /// other than "Finish" means the search page is shown, and "Finish" means the task page is
        /// shown. On the search page it checks that a condition exists, plus a license in advanced
        /// mode, then moves on. On the task page it saves.
        /// </summary>
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {

            // Conditions are checked on the page that matches the mode: SearchConditionsList in
            // basic mode, conditionsList in advanced mode. The check is skipped on the Finish
            // step, where the search page is not shown.
            if (pgAttr.SearchConditionsList.Items.Count == 0 && NextButton.Content.ToString() != "Finish" && !isAdvancedFeature)
            {
                MessageBox.Show("Specify atleast one condition to proceed", "Search Attribute", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            else if (pgSearchAdvanced.conditionsList.Items.Count == 0 && NextButton.Content.ToString() != "Finish" && isAdvancedFeature)
            {
                MessageBox.Show("Specify atleast one condition to proceed", "Search Attribute", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            if (NextButton.Content.ToString() != "Finish")
            {
                if (isAdvancedFeature)
                {                    
                    // Counts every ticked box in the license combo, pack headers included. With
                    // zero ticked, a message is shown and the wizard stays on the search page.
                    int checkedItemsCount = 0;
                    foreach (ComboBoxItem item in pgSearchAdvanced.licensePackCombo.Items)
                    {
                        if (((CheckBox)item.Content).IsChecked == true)
                        {
                            checkedItemsCount++;
                        }
                    }
                    if (checkedItemsCount == 0)
                    {
                        MessageBox.Show("Select atleast one license to apply", "License", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        
                    }
                    else
                    {
                        BackButton.IsEnabled = true;
                        if (isEditMode)
                        {
                            // Each move forward builds a new task page and navigates to it, so the
                            // frame never shows an earlier PgTaskCreation instance.
                            pgTaskCreation = new PgTaskCreation();
                        }
                        else
                        {
                            pgTaskCreation = new PgTaskCreation();
                        }
                        PageFrame.Navigate(pgTaskCreation);
                        if (NextButton.Content.ToString() == "Finish")
                        {
                            SaveTask();
                        }
                        // The label change is what makes the next click take the save branch at
                        // the bottom.
                        NextButton.Content = "Finish";
                    }
                }
                else
                {
                    // Basic mode moves to the task page with no license check, because its license
                    // choices live in each condition's own combo.
                    BackButton.IsEnabled = true;
                    if (isEditMode)
                    {
                        pgTaskCreation = new PgTaskCreation();
                    }
                    else
                    {
                        pgTaskCreation = new PgTaskCreation();
                    }
                    PageFrame.Navigate(pgTaskCreation);
                    if (NextButton.Content.ToString() == "Finish")
                    {
                        SaveTask();
                    }
                    NextButton.Content = "Finish";
                }
            }
            else
            {
                // On the task page, the button works as Finish and runs the save checks.
                SaveTask();
            }
        }

        /// <summary>
        /// Checks LicenseManager.ManagerbyRule.TaskName before anything is written. The name
        /// becomes a folder name and a file name, so it must be non-empty, hold no character
        /// invalid in a file name, and hold no dot. For example, "Sales/Q1" and "Sales.Q1" are both
        /// rejected with a message, and the wizard stays open.
        /// </summary>
        public void SaveTask()
        {
            try
            {
                try
                {
                    
                    if (LicenseManager.ManagerbyRule.TaskName == "")
                    {
                        System.Windows.MessageBox.Show("Task Name cannot be empty", "Task", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                    else if (LicenseManager.ManagerbyRule.TaskName.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) != -1 || LicenseManager.ManagerbyRule.TaskName.Contains('.'))
                    {
                        System.Windows.MessageBox.Show("Task name contains some special characters. Remove them and click Finish to save the task", "Create Task", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                    else
                    {
                        // Only a name that passes all three checks reaches TaskCreation, which
                        // writes the files and closes the window.
                        TaskCreation();
                    }
                }
                catch (Exception ex)
                {
                    ActiveErrorLogWriter.WriteToLog("frmmailexport", "btnFinish_Click", ex.Message);
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog("managerbyrule_mainwindow", "savetask", ex.Message);
            }

        }

        /// <summary>
        /// Saves the task and then schedules it or runs it at once, based on
        /// LicenseManager.ManagerbyRule.ScheduleChecked. The window only closes when
        /// SaveXmlSettings returns true; otherwise it stays open so the user can change the name.
        /// </summary>
        public void TaskCreation()
        {
            try
            {
                if (SearchQueryName == string.Empty)
                {
                    // Picks up the template name set through the Save-as-template dialog, unless a
                    // value is already set.
                    SearchQueryName = QueryName.SearchQueryName;
                }
                if (LicenseManager.ManagerbyRule.ScheduleChecked)
                {
                    // A scheduled task needs credentials to run under, so a modal dialog asks for
                    // them before anything is saved.
                    SPOnlineReporter.ScheduleTaskCredentials obj = new SPOnlineReporter.ScheduleTaskCredentials();
                    obj.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
                    obj.ShowDialog();
                    if (obj.DialogResult == System.Windows.Forms.DialogResult.OK)
                    {
                        // Files are written before the schedule is created, so the schedule never
                        // points at a task folder that is missing.
                        if (SaveXmlSettings())
                        {
                            // Creates the schedule for the new task name with the user and
                            // password typed in the dialog.
                            pgTaskCreation.ruleManager.CreateSchedule(LicenseManager.ManagerbyRule.TaskName, obj.taskUser, obj.taskPass);//CreateSchedule
                            Close();
                        }
                    }
                    else if (obj.DialogResult == System.Windows.Forms.DialogResult.Cancel)
                    {
                        // Cancel closes only the credentials dialog. The wizard stays open, and
                        // nothing is saved.
                        obj.Close();
                    }
                }
                else
                {
                    if (SaveXmlSettings())
                    {
                        if (isEditMode)
                        {
                            // When an edited task is run at once instead of scheduled, its old
                            // schedule file and scheduler entry are removed.
                            RemoveAffectedSchedule();
                        }
                        // Starts the runner executable from the startup folder and passes the task
                        // name as its only argument. The name is wrapped in double quotes, so a
                        // name with spaces, such as "Sales Team", arrives as one argument.
                        Process SrvProcess = Process.Start(System.Windows.Forms.Application.StartupPath + "\\LicTaskRunner.exe", "\"" + LicenseManager.ManagerbyRule.TaskName + "\"");
                        Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any error from the dialog, saving or process start is logged, and the window
                // stays open.
                ActiveErrorLogWriter.WriteToLog("frmmailExport", "taskcreation", ex.Message);
            }
        }

        /// <summary>
        /// Deletes the edited task's schedule file and its scheduler entry. The settings folder
        /// resolves the same way as in SaveXmlSettings.
        /// </summary>
        private void RemoveAffectedSchedule()
        {
            // Names this method in the log when an error reaches the outer catch.
            string methodName = "CheckScheduleExists";
            try
            {
                string settingspath = string.Empty;
                string templatepath = string.Empty;
                // The config folder is created if missing, even though this method only reads
                // settings.xml from it.
                string appFolderPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!System.IO.Directory.Exists(appFolderPath))
                {
                    System.IO.Directory.CreateDirectory(appFolderPath);
                }
                string settingsXml = String.Format("{0}\\settings.xml", appFolderPath);
                // Without settings.xml, task folders live under the shared Common Documents
                // folder. Otherwise the location comes from settings.xml.
                if (!System.IO.File.Exists(settingsXml))
                {
                    settingspath=(System.IO.Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "License Manager"));
                }
                else
                {
                    XDocument xdoc;
                    // Parses settings.xml with DTDs ignored and with no resolver, so no external
                    // resources are fetched while reading.
                    using (XmlReader settingsReader = XmlReader.Create(settingsXml, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
                    {
                        xdoc = XDocument.Load(settingsReader);
                    }
                    XName xname = "AppdataFolder";
                    // Every AppdataFolder element is visited, and each one overwrites
                    // settingspath, so the last one with a Location child wins. An element without
                    // Location throws, and the exception is logged; the earlier value is kept.
                    IEnumerable<XElement> CopyloctionList = xdoc.Descendants(xname);
                    foreach (var item in CopyloctionList)
                    {                        
                        try
                        {
                            settingspath = System.IO.Path.Combine(item.Element("Location").Value, "Task Settings", "License Manager");
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog("ExchangeConnector", "AppDataFolderRead", ex.Message);
                        }
                    }
                }

                // The path comes from the old task name in scheduleTaskName, so this targets the
                // schedule of the task as it was before the edit.
                string schedulePath = settingspath + "\\" + scheduleTaskName + "\\ScheduleDetails.xml";
                if (System.IO.File.Exists(schedulePath))
                {
                    // The file is deleted first. The scheduler entry is only deleted when this
                    // file existed, and a failure there is logged without undoing the file
                    // deletion.
                    System.IO.File.Delete(schedulePath);
                    try
                    {
                        PelveraTaskScheduler.ScheduleTaskSettings scheduleSettings = new PelveraTaskScheduler.ScheduleTaskSettings();
                        scheduleSettings.DeleteTask(scheduleTaskName);
                    }
                    catch (Exception ex)
                    {
                        ActiveErrorLogWriter.WriteToLog(className, "avAddressCtrl_OnButtonClick", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(className, methodName, ex.Message);
            }
        }



        /// <summary>
        /// Writes the task folder and returns false only when the name is empty or already in use
        /// by a new task. The base folder comes from settings.xml or Common Documents, the same way
        /// as in RemoveAffectedSchedule. The task folder config\TaskName then receives
        /// TaskName.xml, SelectedLicenses.xml and SearchAttributes.xml, and a template copy is made
        /// when a template name is set. Errors while writing are logged and do not change the
        /// result.
        /// </summary>
        private bool SaveXmlSettings()
        {

            bool isTaskSaved = true;
            try
            {
                //save the columns in a XML
                string config = string.Empty;
                string templates = string.Empty;
                // Resolves two base folders here: config for task folders and templates for search
                // templates, each under the folder taken from settings.xml or Common Documents.
                string appFolderPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!System.IO.Directory.Exists(appFolderPath))
                {
                    System.IO.Directory.CreateDirectory(appFolderPath);
                }
                string settingsXml = String.Format("{0}\\settings.xml", appFolderPath);
                if (!System.IO.File.Exists(settingsXml))
                {
                    config=(System.IO.Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "License Manager"));
                    templates = (System.IO.Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Search Attributes"));
                }
                else
                {
                    XDocument xdoc;
                    using (XmlReader settingsReader = XmlReader.Create(settingsXml, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
                    {
                        xdoc = XDocument.Load(settingsReader);
                    }
                    XName xname = "AppdataFolder";
                    IEnumerable<XElement> CopyloctionList = xdoc.Descendants(xname);
                    // As in RemoveAffectedSchedule, the last AppdataFolder element with a Location
                    // child sets both folders.
                    foreach (var item in CopyloctionList)
                    {
                        try
                        {
                            config = System.IO.Path.Combine(item.Element("Location").Value, "Task Settings", "License Manager");
                            templates = System.IO.Path.Combine(item.Element("Location").Value, "Search Attributes");
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog("ExchangeConnector", "AppDataFolderRead", ex.Message);
                        }
                    }
                }
                if (!System.IO.Directory.Exists(config))
                {
                    System.IO.Directory.CreateDirectory(config);
                }
                string searchattrpath = string.Empty;
                // The template folder is created up front, before validation, so it exists for the
                // copy at the end of this method.
                if (SearchQueryName != "")
                {
                    searchattrpath = SearchQueryName;
                    if (!System.IO.Directory.Exists(templates))
                    {
                        System.IO.Directory.CreateDirectory(templates);
                    }
                    if (!System.IO.Directory.Exists(System.IO.Path.Combine(templates, searchattrpath)))
                    {
                        System.IO.Directory.CreateDirectory(System.IO.Path.Combine(templates, searchattrpath));
                    }
                }
                // Checks the name again, so a call that bypasses SaveTask still cannot save under
                // an empty name.
                if (LicenseManager.ManagerbyRule.TaskName == string.Empty)
                {
                    isTaskSaved = false;
                    System.Windows.MessageBox.Show("Task name cannot be empty", "Create Task", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                else if (taskExists(System.IO.Path.Combine(config, LicenseManager.ManagerbyRule.TaskName)) && !isEditMode)
                {
                    isTaskSaved = false;
                    System.Windows.MessageBox.Show("Task with the same name already exists. Create a task with an unique name", "Create Task", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                else
                {
                    //creata a task

                    DataTable dt = new DataTable("TaskProperties");
                    dt.Columns.Add("OnlineUserName");

                    dt.Columns.Add("SearchRule");
                    dt.Columns.Add("LicenseAssignmentRule");
                    dt.Columns.Add("UsageLocationChecked");
                    dt.Columns.Add("UsageLocation");
                    dt.Columns.Add("TenantName");
                    dt.Columns.Add("TemplateName");
                    dt.Columns.Add("IsAdvancedFeature");
                    dt.Columns.Add("TaskDescription");

                    DataRow dr = dt.NewRow();

                    dr["OnlineUserName"] = MailSuite.Support.Valuestore.UserName;
                    dr["TaskDescription"] = LicenseManager.ManagerbyRule.taskDescription;

                    // Both branches fill the same columns, but from different pages. The basic
                    // branch reads pgAttr and the advanced branch reads pgSearchAdvanced.
                    if (!isAdvancedFeature)
                    {
                        // Or is saved only when its radio is ticked. Anything else, including
                        // neither radio being ticked, is saved as "and".
                        if (pgAttr.OrRadio.IsChecked == true)
                        {
                            dr["SearchRule"] = "or";
                        }
                        else
                        {
                            dr["SearchRule"] = "and";
                        }

                        // Remove is saved when neither Add nor Replace is ticked.
                        // LoadPropertiesOfEditTask reads the same three strings back.
                        if (pgAttr.AddLicenseRadio.IsChecked == true)
                        {
                            dr["LicenseAssignmentRule"] = "add";
                        }
                        else if (pgAttr.ReplaceLicenseRadio.IsChecked == true)
                        {
                            dr["LicenseAssignmentRule"] = "replace";
                        }
                        else
                        {
                            dr["LicenseAssignmentRule"] = "remove";
                        }
                        dr["IsAdvancedFeature"] = isAdvancedFeature;
                        dr["TenantName"] = MailSuite.Support.Valuestore.TenantName;

                        // A null or empty template name is stored as an empty string.
                        if (SearchQueryName == "" || SearchQueryName==null)
                        {
                            dr["TemplateName"] = string.Empty;
                        }
                        else
                        {
                            dr["TemplateName"] = SearchQueryName;
                        }

                        dr["UsageLocationChecked"] = pgAttr.UsageLocationCheck.IsChecked;
                        dr["UsageLocation"] = pgAttr.UsageLocationCombo.Text;
                    }
                    else
                    {                       
                        if (pgSearchAdvanced.orRadio.IsChecked == true)
                        {
                            dr["SearchRule"] = "or";
                        }
                        else
                        {
                            dr["SearchRule"] = "and";
                        }

                        if (pgSearchAdvanced.addRadio.IsChecked == true)
                        {
                            dr["LicenseAssignmentRule"] = "add";
                        }
                        else if (pgSearchAdvanced.replaceRadio.IsChecked == true)
                        {
                            dr["LicenseAssignmentRule"] = "replace";
                        }
                        else
                        {
                            dr["LicenseAssignmentRule"] = "remove";
                        }
                        dr["IsAdvancedFeature"] = isAdvancedFeature;
                        dr["TenantName"] = MailSuite.Support.Valuestore.TenantName;

                        if (SearchQueryName == "" || SearchQueryName == null)
                        {
                            dr["TemplateName"] = string.Empty;
                        }
                        else
                        {
                            dr["TemplateName"] = SearchQueryName;
                        }

                        dr["UsageLocationChecked"] = pgSearchAdvanced.usageLocationCheck.IsChecked;
                        dr["UsageLocation"] = pgSearchAdvanced.usageLocationCombo.Text;
                    }

                    // The row must be added to the table before WriteXml, or the file would hold
                    // no task row.
                    dt.Rows.Add(dr);
                    if (!System.IO.Directory.Exists(System.IO.Path.Combine(config, LicenseManager.ManagerbyRule.TaskName)))
                    {
                        System.IO.Directory.CreateDirectory(System.IO.Path.Combine(config, LicenseManager.ManagerbyRule.TaskName));
                    }
                    // Writes config\TaskName\TaskName.xml and replaces any file already there,
                    // which is what lets an edit overwrite the stored settings.
                    dt.WriteXml(config + "\\" + LicenseManager.ManagerbyRule.TaskName + "\\" + LicenseManager.ManagerbyRule.TaskName + ".xml");
                    if (!System.IO.Directory.Exists(System.IO.Path.Combine(config, LicenseManager.ManagerbyRule.TaskName)))
                    {
                        System.IO.Directory.CreateDirectory(System.IO.Path.Combine(config, LicenseManager.ManagerbyRule.TaskName));
                    }
                    // In advanced mode, this one GUID tags every license mapping and every search
                    // attribute of the task. That links them all as one group.
                    Guid g = Guid.NewGuid();
                    string randomGuid = g.ToString();
                    try
                    {
                        LicenseMappingList licenseMappingList = new LicenseMappingList();
                        //rule selection xml
                        if (isAdvancedFeature)
                        {
                            foreach (ComboBoxItem cmbItem in pgSearchAdvanced.licensePackCombo.Items)
                            {
                                try
                                {
                                    if (cmbItem.Tag.ToString().Contains("|parent"))
                                    {
                                        if (((CheckBox)cmbItem.Content).IsChecked == true)
                                        {
                                            // Strips the header marker to get the pack key. For
                                            // example, the tag "P1|parent" gives "P1", and the
                                            // pack's options are the entries tagged exactly "P1".
                                            string[] tagValues = cmbItem.Tag.ToString().Split(new string[] { "|parent" }, StringSplitOptions.RemoveEmptyEntries);
                                            IEnumerable<ComboBoxItem> items = ((IEnumerable)pgSearchAdvanced.licensePackCombo.Items).Cast<ComboBoxItem>().Where(item => item.Tag.ToString() == tagValues[0]);
                                            if (items.ToList().Count > 0)
                                            {
                                                foreach (ComboBoxItem item in items.ToList())
                                                {
                                                    CheckBox itemCheckBox = (CheckBox)item.Content;
                                                    if (itemCheckBox.IsChecked == false)
                                                    {
                                                        LicenseItemMapping mapping = new LicenseItemMapping
                                                        {
                                                            LicensePack = tagValues[0],
                                                            DisableOption = itemCheckBox.Content.ToString(),
                                                            Checked = false,
                                                            guid = randomGuid
                                                        };
                                                        licenseMappingList.mappingDetails.Add(mapping);
                                                    }
                                                }

                                                // The count is that of the whole mapping list so
                                                // far, across all packs, not just this pack. Ticked
                                                // options are recorded only while no earlier mapping
                                                // exists.
                                                if (licenseMappingList.mappingDetails.Count == 0)
                                                {
                                                    foreach (ComboBoxItem item in items.ToList())
                                                    {
                                                        CheckBox itemCheckBox = (CheckBox)item.Content;
                                                        if (itemCheckBox.IsChecked == true)
                                                        {
                                                            LicenseItemMapping mapping = new LicenseItemMapping
                                                            {
                                                                LicensePack = tagValues[0],
                                                                DisableOption = itemCheckBox.Content.ToString(),
                                                                Checked = true,
                                                                guid = randomGuid
                                                            };
                                                            licenseMappingList.mappingDetails.Add(mapping);
                                                        }
                                                    }
                                                }

                                            }


                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ActiveErrorLogWriter.WriteToLog("frmMailExport", "temptaskcreation()_lvBasic.Items", ex.Message);
                                }
                            }   
                        }
                       

                        // SelectedLicenses.xml is written even when the list is empty. In basic
                        // mode the block below rewrites it from each condition's own combo.
                        if (licenseMappingList != null)
                        {
                            if (!System.IO.Directory.Exists(System.IO.Path.Combine(config, LicenseManager.ManagerbyRule.TaskName)))
                            {
                                System.IO.Directory.CreateDirectory(System.IO.Path.Combine(config, LicenseManager.ManagerbyRule.TaskName));
                            }
                            XmlSerializer licenseMappingListSerializer = new XmlSerializer(typeof(LicenseMappingList));
                            // A new StreamWriter replaces any existing file, so an edited task's
                            // old license choices are not kept.
                            StreamWriter licenseMappingListStream = new StreamWriter(config + "\\" + LicenseManager.ManagerbyRule.TaskName + "\\SelectedLicenses.xml");
                            licenseMappingListSerializer.Serialize(licenseMappingListStream, licenseMappingList);
                            licenseMappingListStream.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        ActiveErrorLogWriter.WriteToLog("Exchangeconnector", "scheduletaskcreation_itemconditions", ex.Message);
                    }

                    try
                    {
                        // Builds SearchAttributes.xml from the conditions on the page that matches
                        // the mode. In basic mode this also builds the license list.
                        SearchAttributeList attributeCollection = new SearchAttributeList();
                        LicenseMappingList licenseMappingList = new LicenseMappingList();

                        if (!isAdvancedFeature)
                        {
                            foreach (PgSearchAttributes.SearchCondition searchCondition in pgAttr.SearchConditionsList.Items)
                            {
                                try
                                {
                                    // Basic mode gives each condition its own GUID and puts it on
                                    // the condition and on every license mapping built from that
                                    // condition's combo. This lets the runner pair each condition
                                    // with its licenses.
                                    g = Guid.NewGuid();
                                    string randomGuid2 = g.ToString();

                                    SearchAttributeMapping attribute = new SearchAttributeMapping();
                                    attribute.condition = searchCondition.condition;
                                    attribute.property = searchCondition.property;
                                    attribute.value = searchCondition.value;
                                    attribute.guid = randomGuid2;

                                    attributeCollection.mappingDetails.Add(attribute);


                                    try
                                    {
                                        LicenseMappingList licenseMappingListBasic = new LicenseMappingList();

                                        if (!isAdvancedFeature)
                                        {
                                            // Each basic condition carries its own license combo
                                            // data, so the license choices can differ between
                                            // conditions.
                                            foreach (PgSearchAttributes.ComboBoxObjects comboBoxItem in searchCondition.ComboBoxData)
                                            {
                                                try
                                                {
                                                    if (comboBoxItem.Tag.ToString().Contains("|parent"))
                                                    {
                                                        if (comboBoxItem.IsSelected == true)
                                                        {
                                                            string[] tagValues = comboBoxItem.Tag.ToString().Split(new string[] { "|parent" }, StringSplitOptions.RemoveEmptyEntries);
                                                            // Selects every entry whose tag, before any
                                                            // "|parent", equals the pack key. This includes the
                                                            // header entry itself, which the caption check below
                                                            // skips when its caption equals the pack key.
                                                            IEnumerable<PgSearchAttributes.ComboBoxObjects> items = searchCondition.ComboBoxData.Cast<PgSearchAttributes.ComboBoxObjects>().Where(item => item.Tag.ToString().Split(new string[] { "|parent" }, StringSplitOptions.RemoveEmptyEntries)[0] == tagValues[0]);
                                                            // allOptionsChecked is false as soon as any option in the
                                                            // pack is unchecked. Only a pack with every option
                                                            // checked records checked entries.
                                                            bool allOptionsChecked = true;
                                                            // For example, pack P1 has options A and B, and B is
                                                            // unticked. The result is one mapping (P1, B,
                                                            // Checked false), and allOptionsChecked becomes
                                                            // false. With both options ticked, the result is two
                                                            // mappings, A and B, both Checked true.
                                                            if (items.ToList().Count > 0) //to check for license items
                                                            {
                                                                foreach (PgSearchAttributes.ComboBoxObjects item in items.ToList())
                                                                {
                                                                    if (item.IsSelected == false)
                                                                    {
                                                                        if (tagValues[0] != item.CheckText)
                                                                        {
                                                                            allOptionsChecked = false;
                                                                            LicenseItemMapping mapping = new LicenseItemMapping
                                                                            {
                                                                                LicensePack = tagValues[0],
                                                                                DisableOption = item.CheckText,
                                                                                Checked = false,
                                                                                guid = randomGuid2
                                                                            };
                                                                            licenseMappingList.mappingDetails.Add(mapping);
                                                                        }
                                                                    }
                                                                }
                                                                if (allOptionsChecked == true)
                                                                {
                                                                    foreach (PgSearchAttributes.ComboBoxObjects item in items.ToList())
                                                                    {
                                                                        if (item.IsSelected == true)
                                                                        {
                                                                            if (tagValues[0] != item.CheckText)
                                                                            {
                                                                                LicenseItemMapping mapping = new LicenseItemMapping
                                                                                {
                                                                                    LicensePack = tagValues[0],
                                                                                    DisableOption = item.CheckText,
                                                                                    Checked = true,
                                                                                    guid = randomGuid2
                                                                                };
                                                                                licenseMappingList.mappingDetails.Add(mapping);
                                                                            }
                                                                        }
                                                                    }
                                                                }

                                                            }
                                                        }
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    ActiveErrorLogWriter.WriteToLog("frmMailExport", "temptaskcreation()_lvBasic.Items", ex.Message);
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        ActiveErrorLogWriter.WriteToLog("Exchangeconnector", "scheduletaskcreation_itemconditions", ex.Message);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ActiveErrorLogWriter.WriteToLog("frmMailExport", "temptaskcreation()_lvBasic.Items", ex.Message);
                                }
                            }
                            // This rewrite replaces the SelectedLicenses.xml written above with
                            // the mappings of all conditions together.
                            if (licenseMappingList != null)
                            {
                                if (!System.IO.Directory.Exists(System.IO.Path.Combine(config, LicenseManager.ManagerbyRule.TaskName)))
                                {
                                    System.IO.Directory.CreateDirectory(System.IO.Path.Combine(config, LicenseManager.ManagerbyRule.TaskName));
                                }
                                XmlSerializer licenseMappingListSerializer = new XmlSerializer(typeof(LicenseMappingList));
                                StreamWriter licenseMappingListStream = new StreamWriter(config + "\\" + LicenseManager.ManagerbyRule.TaskName + "\\SelectedLicenses.xml");
                                licenseMappingListSerializer.Serialize(licenseMappingListStream, licenseMappingList);
                                licenseMappingListStream.Close();
                            }
                            if (attributeCollection != null)
                            {
                                if (!System.IO.Directory.Exists(System.IO.Path.Combine(config, LicenseManager.ManagerbyRule.TaskName)))
                                {
                                    System.IO.Directory.CreateDirectory(System.IO.Path.Combine(config, LicenseManager.ManagerbyRule.TaskName));
                                }
                                XmlSerializer attributesListSerializer = new XmlSerializer(typeof(SearchAttributeList));
                                StreamWriter attributesListStream = new StreamWriter(config + "\\" + LicenseManager.ManagerbyRule.TaskName + "\\SearchAttributes.xml");
                                attributesListSerializer.Serialize(attributesListStream, attributeCollection);
                                attributesListStream.Close();

                                //copy template
                                if (SearchQueryName != "" && SearchQueryName != null)
                                {
                                    // Copies the saved conditions into the template folder as
                                    // TemplateAttributes.xml and replaces any earlier copy with
                                    // the same template name.
                                    System.IO.File.Copy(string.Format("{0}\\{1}\\{2}", config, LicenseManager.ManagerbyRule.TaskName, "SearchAttributes.xml"), string.Format("{0}\\{1}\\{2}", templates, searchattrpath, "TemplateAttributes.xml"), true);
                                }

                            }
                        }
                        else
                        {                           
                            // Advanced mode has one shared license choice, so every condition gets
                            // the same randomGuid as the license mappings written above.
                            foreach (PgSearchAdvanced.SearchCondition searchCondition in pgSearchAdvanced.conditionsList.Items)
                            {
                                try
                                {
                                    SearchAttributeMapping attribute = new SearchAttributeMapping();
                                    attribute.condition = searchCondition.condition;
                                    attribute.property = searchCondition.property;
                                    attribute.value = searchCondition.value;
                                    attribute.guid = randomGuid;

                                    attributeCollection.mappingDetails.Add(attribute);
                                }
                                catch (Exception ex)
                                {
                                    ActiveErrorLogWriter.WriteToLog("frmMailExport", "temptaskcreation()_lvBasic.Items", ex.Message);
                                }
                            }
                            if (attributeCollection != null)
                            {
                                if (!System.IO.Directory.Exists(System.IO.Path.Combine(config, LicenseManager.ManagerbyRule.TaskName)))
                                {
                                    System.IO.Directory.CreateDirectory(System.IO.Path.Combine(config, LicenseManager.ManagerbyRule.TaskName));
                                }
                                XmlSerializer attributesListSerializer = new XmlSerializer(typeof(SearchAttributeList));
                                StreamWriter attributesListStream = new StreamWriter(config + "\\" + LicenseManager.ManagerbyRule.TaskName + "\\SearchAttributes.xml");
                                attributesListSerializer.Serialize(attributesListStream, attributeCollection);
                                attributesListStream.Close();
                                //copy template
                                if (SearchQueryName != "" && SearchQueryName != null)
                                {
                                    System.IO.File.Copy(string.Format("{0}\\{1}\\{2}", config, LicenseManager.ManagerbyRule.TaskName, "SearchAttributes.xml"), string.Format("{0}\\{1}\\{2}", templates, searchattrpath, "TemplateAttributes.xml"), true);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ActiveErrorLogWriter.WriteToLog("Exchangeconnector", "scheduletaskcreation_itemconditions", ex.Message);
                    }
                    // This message is logged once validation passes, whether or not the inner
                    // writes succeeded and whether or not a schedule is created later.
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("TaskSchedule", "TaskScheduler()", "Task " + LicenseManager.ManagerbyRule.TaskName + " is scheduled");
                }

            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("TaskSchedule", "TaskScheduler()", ex.Message);
            }
            // True unless validation failed. An exception while writing is logged and still
            // returns true.
            return isTaskSaved;
        }

        /// <summary>
        /// Goes back to the search page that matches the mode. It resets the label to "Next", so
        /// the next click validates again instead of saving.
        /// </summary>
        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            BackButton.IsEnabled = false;
            NextButton.Content = "Next";
            if (isAdvancedFeature)
            {
                PageFrame.Navigate(pgSearchAdvanced);
            }
            else
            {
                PageFrame.Navigate(pgAttr);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes only after the user confirms. Nothing is saved.
            if (System.Windows.MessageBox.Show("Are you sure you want to close this wizard?", "License", MessageBoxButton.YesNo, MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes)
            {
                this.Close();
            }
        }

        /// <summary>
        /// Reports whether a folder exists at the path. SaveXmlSettings uses this to tell whether a
        /// task name is taken, because each task is a folder under the config path.
        /// </summary>
        public bool taskExists(string filePath)
        {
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
        /// Opens the template name dialog modally, owned by this window. TaskCreation reads the
        /// name it sets from QueryName.SearchQueryName when SearchQueryName is empty.
        /// </summary>
        private void btnSaveAsTemplate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
            QueryName obj = new QueryName();
            obj.Owner = this;
            obj.ShowDialog();
            }
            catch(Exception ex){
                ActiveErrorLogWriter.WriteToLog("managerbyrules_mainwindow", "btnSaveAsTemplate_Click", ex.Message);
            }
        }
      

    }
}

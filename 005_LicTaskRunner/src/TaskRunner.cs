/*
 * Runs one saved license-assignment task as a window. The constructor reads the task name from the
 * command line and resolves the log folder and task-settings files, either from the
 * AppdataFolder/Location entry in settings.xml or from default paths under the common documents
 * folder. It loads the task properties, the selected licenses and the search attributes into
 * fields, then starts a background worker. The worker opens a PowerShell runspace, with stored
 * credentials or through MFA, and gathers mailbox custom attributes, organization and user license
 * data, and directory group names. It then passes them to the basic or advanced assignment routine
 * and, when MFA is off, closes the runspaces.
 */
#pragma warning disable CS0108, CS0219, CS0309, CS0472, CS1570, CS1574, CS1584, CS1587, CS1589, CS1591, CS1592, CS1598, CS1607, CS1616, CS1629, CS1634, CS1635, CS1668, CS1682, CS1691, CS1712, CS1717, CS1720, CS1723, CS1734, CS1735, CS1750, CS1751, CS1752, CS1769, CS1570, CS1574, CS0108, CS0108, CS0108, CS0108, CS0108, CS0108, CS0108, CS0108, CS0108, CS0108, CS0108, CS0108, CS0108, CS0108, CS0108, CS0108, CS0108, CS0108, CS0108, CS0108, CS0108, CS0108, CS0108, CS0108, BC40008, BC40008, BC42016, BC42021, BC42022, BC42025, BC42029, BC42030, BC42031, BC42032, BC42033, BC42034, BC42035, BC42036, BC42037, BC42040, BC42041, BC42044, BC42045, BC42047, BC42048, BC42049, BC42050, BC42051, BC42052, BC42053, BC42054, BC40008, BC30321, BC40008, BC41008, BC41008, BC41008, BC41008, BC41008, BC41008, BC41008, BC41008, BC41008, BC41008, BC41008, BC41008, BC41008, BC41008, BC41008, BC41008, BC41008, BC41008, BC41008, BC42364, BC31074, BC31074, BC31074, BC42355, BC40008, BC42314, BC42349, BC40000, BC42104, BC42104, BC42302, BC42303, BC32000, BC32000, BC42105, BC40008, BC40008, BC40008, BC40000, BC42104, BC42016, BC42304, BC37284
using System;
using System.IO;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Net;
using ManagerbyRules;
using System.Data;
using System.Diagnostics;
using System.ComponentModel;
using Pelvera.Office.Application.Logging;
using System.Windows.Forms;
using MailSuite.Support;
using Microsoft.Azure.ActiveDirectory.GraphClient;
using Microsoft.Azure.ActiveDirectory.GraphClient.Extensions;
using LicenseManager;
using System.Net.Http;
using System.Threading;
using System.Management.Automation.Runspaces;
using System.Collections.ObjectModel;
using System.Globalization;

namespace LicTaskRunner
{
    public partial class TaskRunner : Form
    {
        #region variable
        /// <summary>
        /// Passed unchanged to Common.OpenRunspace when the runspace is opened with stored
        /// credentials (non-MFA path).
        /// </summary>
        WSManConnectionInfo wsConnectionInfo;
        #endregion
        private IContainer components;
        private Panel headerPanel;
        private TextBox taskNameBox;
        private Label headerLabel;
        private Label dateTimeLabel;
        private Panel contentPanel;
        private Panel footerPanel;
        private Button detailsButton;
        internal Label elapsedTimeTitleLabel;
        internal Label elapsedLabel;
        private Button cancelButton;
        private ProgressBar progressBar;
        private Label statusLabel;
        private Label elapsedLabel2;
        private Label fetchStatusLabel;
        private Label licenseLabel;
        private Label fetchUsersLabel;
        private Label summaryLabel;
        private BackgroundWorker worker;
        private System.Windows.Forms.Timer refreshTimer;

        public string historyCollectionPath { get; set; }  //Maintain task histry
        /// <summary>
        /// Per-run folder for logs and history, set in the constructor; the error log writer writes
        /// to its Log subfolder.
        /// </summary>
        public string logFolder { get; set; }

        /// <summary>
        /// Filled from SelectedLicenses.xml, one entry per readable License element, and passed to
        /// the assignment routines.
        /// </summary>
        List<LicenseItemMapping> licenseMappings = new List<LicenseItemMapping>();
        /// <summary>
        /// Filled from SearchAttributes.xml, one entry per readable Attribute element; gives the
        /// property, condition and value rules used to pick users.
        /// </summary>
        List<SearchAttributeMapping> searchAttributeMappings = new List<SearchAttributeMapping>();
        List<OrganizationInformation> organizations = new List<OrganizationInformation>();
        string logSource = "LicTaskRunner_TaskRunner";
        /// <summary>
        /// Maps directory group ObjectId to DisplayName and is filled by LoadGroupNames. It is
        /// never cleared here, so a key already present keeps its first display name.
        /// </summary>
        Dictionary<string, string> groupLookup = new Dictionary<string, string>();
        /// <summary>
        /// Fixed once when the form is created, so every path built from it in the constructor
        /// names the same per-run folder.
        /// </summary>
        string historyTimestamp = DateTime.Now.ToString("yyyyMMddhhmmss");
        private string endTime = string.Empty;
        List<UsersInformation> userInformation = new List<UsersInformation>();
        /// <summary>
        /// Cache of UPN-to-creation-date pairs rebuilt by FetchCreationDates and searched by
        /// GetUserCreationDate.
        /// </summary>
        List<CreatedDateDetails> creationDates = new List<CreatedDateDetails>();
        /// <summary>
        /// Started just before the worker, so it measures the background run rather than the
        /// settings loading.
        /// </summary>
        Stopwatch runStopwatch = new Stopwatch();
        DateTime taskStartTime = DateTime.MinValue;
        TimeSpan elapsedTime = TimeSpan.Zero;
        TimeSpan pollInterval = TimeSpan.Zero;
        /// <summary>
        /// Receives the TaskProperties values from the task settings file; isAdvancedFeature later
        /// chooses the assignment routine.
        /// </summary>
        XmlDetails licenseSettings = new XmlDetails();
        private string startTime = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);

        private string statusMessage = string.Empty;

        /// <summary>
        /// Static, so one value is shared by every TaskRunner in the process. When it is already
        /// true at construction, the new form refuses to start a run.
        /// </summary>
        public static bool taskCancelled { get; set; }
        /// <summary>
        /// Task name taken from the command line. It is the folder name and file name for the
        /// task's settings and history, so every path below depends on it.
        /// </summary>
        public string _TaskName = string.Empty;
        public TaskRunner()
        {
            InitializeComponent();
            // If the evaluation check fails, the form closes before any folder is created or any
            // setting is read.
            if (!CheckEval(false, "Office 365 Manager", "6.2"))
            {
                this.Close();
                return;
            }

            try
            {
                // A failure to enable visual styles is ignored and does not affect the run.
                Application.EnableVisualStyles();
            }
            catch
            {
                // ignored
            }
            if (!taskCancelled)
            {
                taskCancelled = false;
                try
                {
                    _TaskName = Microsoft.VisualBasic.Interaction.Command();
                    // Quotes become spaces and the ends are trimmed, so "\"Weekly Sync\"" becomes
                    // "Weekly Sync"; a quote inside the name would leave a space in its place.
                    _TaskName = _TaskName.Replace('"', ' ').Trim();
                }
                catch
                {
                    MessageBox.Show("Command line missing", "Task", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                // With no command-line argument the fixed name "test final" is used, and all
                // settings paths then point at that task's folder.
                if (_TaskName == "")
                {
                    _TaskName = "test final";
                }
                // The constructor runs on the UI thread, so the direct assignment in the else
                // branch is the one normally taken.
                if (taskNameBox.InvokeRequired)
                {
                    taskNameBox.Invoke(new MethodInvoker(delegate
                    {
                        taskNameBox.Text = _TaskName ;
                    }));
                }
                else
                {
                    taskNameBox.Text = _TaskName ;
                }
                string sAppDataFolder = string.Format(@"{0}\{1}\{2}\{3}\{4}",
                   Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");

                // The config folder is created if absent; settings.xml inside it is optional and
                // only decides which root folder is used.
                if (!Directory.Exists(sAppDataFolder))
                {
                    Directory.CreateDirectory(sAppDataFolder);
                }

                string settingsfilePath = string.Format(@"{0}\settings.xml", sAppDataFolder);

                // Without settings.xml the log folder is CommonDocuments\<suite>\Task
                // History\License Manager\<task>\<timestamp>. With settings.xml the root is the
                // Location value and the suite segment is dropped.
                if (!File.Exists(settingsfilePath))
                {
                    logFolder = string.Format(@"{0}\{1}\{2}\{3}\{4}\{5}",
            Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task History", "License Manager", _TaskName, historyTimestamp);
                }
                else
                {
                    // Each AppdataFolder element overwrites logFolder, so the last one wins. An
                    // element without Location throws on .Value, and that error is logged instead.
                    foreach (XElement login in XDocument.Load(settingsfilePath).Descendants("AppdataFolder"))
                    {
                        try
                        {
                            logFolder = string.Format(@"{0}\{1}\{2}\{3}\{4}",
                                login.Element("Location").Value, "Task History", "License Manager", _TaskName, historyTimestamp);
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.ErrorLogPath = this.logFolder + "\\Log";
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("TaskRunnerFOrm", "AppDataFolderRead", ex.Message);
                        }
                    }
                }


                // Created before the error log writer is pointed at logFolder\Log, so the writes
                // below have a folder to go into.
                if (!Directory.Exists(logFolder))
                {
                    Directory.CreateDirectory(logFolder);

                }


                ErrorLog.CreateErrorLogWriter(LogFileType.ErrorLog);
                ErrorLog.CreateErrorLogWriter(LogFileType.ErrorLog);

                // add new member details in errorlog.              
                ErrorLog.ActiveErrorLogWriter.ProductLongName = "Pelvera Office 365 Management Suite";
                ErrorLog.ActiveErrorLogWriter.ProductName = "Pelvera Office 365 Management Suite ";
                ErrorLog.ActiveErrorLogWriter.GatewaySignalName = "Pelvera Office 365 Management Suite Gateway";
                ErrorLog.ActiveErrorLogWriter.ProductVersion = "6.3";
                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = this.logFolder+"\\Log";

                #region START SCHEDULED TASK 
                // This is the first log entry of the run and marks the start of the named task.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("Schedule task started: " + _TaskName , "", "");
                dateTimeLabel.Text = "Start Time : " + DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToLongTimeString();
                #endregion

                #region START SCHEDULED TASK
                string folder_to_save_task_settings = string.Empty; // Task settings

                string SelcLicsettingsfilePath = string.Empty;
                string SearchAttributes = string.Empty;

                #region Log Location 
                dateTimeLabel.Text = "Start Time : " + DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToLongTimeString();

                sAppDataFolder = string.Format(@"{0}\{1}\{2}\{3}\{4}",
                  Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");

                if (!Directory.Exists(sAppDataFolder))
                {
                    Directory.CreateDirectory(sAppDataFolder);
                }

                settingsfilePath = string.Format(@"{0}\\settings.xml", sAppDataFolder);

                if (!File.Exists(settingsfilePath))
                {
                    // Example: task "Weekly" gives ...\Task Settings\License
                    // Manager\Weekly\Weekly.xml for the properties, and SelectedLicenses.xml and
                    // SearchAttributes.xml in the same folder.
                    folder_to_save_task_settings = string.Format(@"{0}\{1}\{2}\{3}\{4}\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments),
                                "Pelvera Office 365 Management Suite", "Task Settings", "License Manager", _TaskName, _TaskName, ".xml");
                    SelcLicsettingsfilePath = string.Format(@"{0}\{1}\{2}\{3}\{4}\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", 
                        "License Manager", _TaskName, "SelectedLicenses", ".xml");
                    SearchAttributes = string.Format(@"{0}\{1}\{2}\{3}\{4}\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite",
                        "Task Settings", "License Manager", _TaskName, "SearchAttributes", ".xml");
                }
                else
                {
                    // Same AppdataFolder rule as for the log folder: the Location value is the
                    // root, and the last element wins.
                    foreach (XElement login in XDocument.Load(settingsfilePath).Descendants("AppdataFolder"))
                    {
                        try
                        {
                            folder_to_save_task_settings = string.Format(@"{0}\{1}\{2}\{3}\{4}{5}",
                                login.Element("Location").Value, "Task Settings", "License Manager", _TaskName, _TaskName, ".xml");
                            SelcLicsettingsfilePath = string.Format(@"{0}\{1}\{2}\{3}\{4}{5}",
                                login.Element("Location").Value, "Task Settings", "License Manager", _TaskName, "SelectedLicenses", ".xml");
                            SearchAttributes = string.Format(@"{0}\{1}\{2}\{3}\{4}{5}",
                                login.Element("Location").Value, "Task Settings", "License Manager", _TaskName, "SearchAttributes", ".xml");
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.ErrorLogPath = this.logFolder + "\\Log";
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "AppDataFolderRead", ex.Message);
                        }
                    }
                }

                #endregion
                #region Read Settings xml file
                // This load is outside any try, so a missing or malformed task settings file ends
                // the constructor with an exception. The license and attribute files below are
                // read only if they exist.
                foreach (XElement taskProperty in XDocument.Load(folder_to_save_task_settings).Descendants("TaskProperties"))
                {
                    try
                    {
                        // Fields are read in order. A missing element throws on .Value, so the
                        // fields after it keep their earlier values and the error is logged.
                        licenseSettings.OnlineUserName = taskProperty.Element("OnlineUserName").Value;    
                        licenseSettings.LicenseAssignmentRule = taskProperty.Element("LicenseAssignmentRule").Value;
                        licenseSettings.SearchRule = taskProperty.Element("SearchRule").Value;
                        licenseSettings.TemplateName = taskProperty.Element("TemplateName").Value;
                        // Boolean.Parse accepts only "true" or "false" in any case; any other text
                        // throws and is logged like a missing element.
                        licenseSettings.UsageLocationChecked = Boolean.Parse(taskProperty.Element("UsageLocationChecked").Value);
                        licenseSettings.UsageLocation = taskProperty.Element("UsageLocation").Value;
                        licenseSettings.TenantName = taskProperty.Element("TenantName").Value;
                        licenseSettings.isAdvancedFeature = Boolean.Parse(taskProperty.Element("IsAdvancedFeature").Value);
                        licenseSettings.TaskDescription = taskProperty.Element("TaskDescription").Value;
 
                    }
                    catch(Exception ex)
                    {
                       ErrorLog.ActiveErrorLogWriter.ErrorLogPath = this.logFolder + "\\Log";
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "scheduletaskrunner()", ex.Message);
                    }
                }
                taskNameBox.Text = _TaskName;
                if (File.Exists(SelcLicsettingsfilePath))
                {

                    // Each License element is parsed on its own. A malformed one is logged and
                    // skipped, and the others are still added.
                    foreach (XElement taskProperty in XDocument.Load(SelcLicsettingsfilePath).Descendants("License"))
                    {
                        try
                        {                         
                            LicenseItemMapping tempmapping = new LicenseItemMapping();
                            tempmapping.LicensePack = taskProperty.Element("LicensePack").Value;
                            tempmapping.DisableOption = taskProperty.Element("DisableOption").Value;
                            tempmapping.Checked = Boolean.Parse(taskProperty.Element("Checked").Value);
                            tempmapping.guid = taskProperty.Element("guid").Value;
                            licenseMappings.Add(tempmapping);
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.ErrorLogPath = this.logFolder + "\\Log";
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "scheduletaskrunner()", ex.Message);
                        }
                    }
                }
                if (File.Exists(SearchAttributes))
                {

                    // Each Attribute element is parsed on its own. A malformed one is logged and
                    // skipped.
                    foreach (XElement litasProp in XDocument.Load(SearchAttributes).Descendants("Attribute"))
                    {
                        try
                        {
                            
                            SearchAttributeMapping tempatt = new SearchAttributeMapping();
                            tempatt.property = litasProp.Element("property").Value;
                            tempatt.condition = litasProp.Element("condition").Value;
                            tempatt.value = litasProp.Element("value").Value;
                            tempatt.guid = litasProp.Element("guid").Value;
                            searchAttributeMappings.Add(tempatt);
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.ErrorLogPath = this.logFolder + "\\Log";
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "scheduletaskrunner()", ex.Message);
                        }
                    }
                }



                #endregion
                #endregion

                // Credentials are loaded before the worker starts, because the worker's first step
                // builds a PSCredential from the stored profile.
                LoadTenantCredentials();
                runStopwatch.Start();
                refreshTimer.Start();
                // The rest of the run happens in OnWorkerDoWork on a background thread; the
                // constructor returns while it runs.
                worker.RunWorkerAsync();
                return;
            }
            // Reached only when taskCancelled was already true. The form closes and the user is
            // told to retry later.
            this.Close();
            System.Windows.Forms.MessageBox.Show("Task runner waiting for canceled task to finish. Please try after sometime", "Task Runner", MessageBoxButtons.OK, MessageBoxIcon.Warning);           
        }

        /// <summary>
        /// Cancel Bulk update Operation
        /// </summary>
        private void OnCancelClicked(object sender, EventArgs e)
        {
            // CancelAsync only sets CancellationPending; the work stops only where the DoWork code
            // checks that flag.
            worker.CancelAsync();
            // Marshals to the UI thread when called from another thread, so the label and button
            // are always changed on the thread that owns them.
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(delegate
                {
                    statusLabel.Text = "Cancelling, Please wait...";
                    cancelButton.Enabled = false;
                }));
                return;
            }
            statusLabel.Text = "Cancelling, Please wait...";
            cancelButton.Enabled = false;
        }

        private void HandleFormLoad(object sender, EventArgs e)
        {
           
        }

        /// <summary>
        /// Steps run in a fixed order. LoadCustomAttributes must come first, because it opens
        /// mailboxRunspace, which the assignment routines receive. Organization, user and group
        /// data are loaded next, and isAdvancedFeature then picks the routine.
        /// </summary>
        void OnWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Starts customAttColl as a new empty list, because FetchCustomProperties appends
                // to that field rather than building its own list.
                customAttColl = new List<CustomAttributeInformation>();
                customAttColl = LoadCustomAttributes();
                organizations = new List<OrganizationInformation>();
                organizations = GetLicenseInfoOrganization();
                List<UsersInformation> tempcoll = GetLicenseInfoUsers();
                LoadGroupNames();
                if (licenseSettings.isAdvancedFeature)
                {
                    AssignAdvancedLicenses(licenseSettings, searchAttributeMappings, licenseMappings, tempcoll, mailboxRunspace);
                }
                else
                {
                    AssignBasicLicenses(licenseSettings, searchAttributeMappings, licenseMappings, tempcoll, mailboxRunspace);
                }
            }
            catch (Exception ex)
            {
                // Any error ends the run after logging, and the finally block still runs.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("lictaskrunner_taskrunner", "bgWorker_DoWork", ex.Message);
            }
            finally
            {
                // With MFA the runspace is cached in Valuestore.RegularRunspace for reuse and is
                // left open. Otherwise the per-run runspaces are closed and disposed here.
                if (!MailSuite.Support.Valuestore.UseMFA)
                {
                    mailboxRunspace.Close();
                    mailboxRunspace.Dispose();
                    if (adminRunspace != null)
                    {
                        adminRunspace.Close();
                        adminRunspace.Dispose();
                    }
                }

            }
        }

        #region Additional Methods
        /// <summary>
        /// Fetches mailbox custom attributes only when FetchUsers.customAttColl is empty; otherwise
        /// it returns the current customAttColl unchanged. Its side effect, an open
        /// mailboxRunspace, is what the rest of OnWorkerDoWork relies on.
        /// </summary>
        private List<CustomAttributeInformation> LoadCustomAttributes()
        {
            try
            {
                if (FetchUsers.customAttColl.Count == 0)
                {
                    NetworkCredential networkCredential = null;

                    // The stored profile for the task's online user supplies the credential. Its
                    // password is copied one character at a time into a SecureString because
                    // PSCredential needs that type.
                    if (ProfileManagerBase.IsProfileExist(licenseSettings.OnlineUserName))
                    {
                        networkCredential = (NetworkCredential)ProfileManagerBase.GetNetworkCredentials(licenseSettings.OnlineUserName);
                        System.Security.SecureString secureString = new System.Security.SecureString();
                        string pasword = networkCredential.Password;

                        for (int i = 0; i < pasword.Length; i++)
                        {
                            char p = pasword[i];
                            secureString.AppendChar(p);
                        }

                        adminCredential = new PSCredential(networkCredential.UserName, secureString);

                    }

                    if (!MailSuite.Support.Valuestore.UseMFA)
                    {

                        // Opens a runspace with the profile's user name and plain password against
                        // powerShellUrl. A runspace reported as Closed is opened explicitly before
                        // use.
                        Common.OpenRunspace(adminCredential.UserName, networkCredential.Password, powerShellUrl, out mailboxRunspace, wsConnectionInfo, "");

                        if (mailboxRunspace.RunspaceStateInfo.State == RunspaceState.Closed)
                        {
                            mailboxRunspace.Open();
                        }

                    }
                    else
                    {
                        string intMesage = string.Empty;

                        // With MFA, the interactive sign-in happens only when no runspace is
                        // cached. Later calls reuse the cached one and replace it if it has closed.
                        if (Valuestore.RegularRunspace == null)
                        {
                            Common.ConnectToMFA(ref intMesage, out mailboxRunspace, "");
                            Valuestore.RegularRunspace = mailboxRunspace;
                        }
                        else
                        {
                             mailboxRunspace = (Runspace)Valuestore.RegularRunspace;

                            if (mailboxRunspace.RunspaceStateInfo.State == RunspaceState.Closed)
                            {
                                Common.ConnectToMFA(ref intMesage, out mailboxRunspace, "");
                                Valuestore.RegularRunspace = mailboxRunspace;
                            }

                           
                        }
                    }

                    // Runs Get-Mailbox in whichever runspace the branch above produced.
                    customAttColl = FetchCustomProperties(mailboxRunspace);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and the method still returns customAttColl, which may be
                // empty or partly filled.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GetCustomAttributes", ex.Message);
            }
            finally
            {
                // The per-run runspace stays open for the assignment calls and is released in
                // OnWorkerDoWork. The MFA runspace is left open for reuse.
            }

           
            return customAttColl;
        }
        /// <summary>
        /// Runs Get-Mailbox -ResultSize Unlimited in the given runspace and appends one
        /// CustomAttributeInformation per mailbox to the shared customAttColl, which is also the
        /// return value. Calling it twice without resetting the field would list each mailbox
        /// twice.
        /// </summary>
        private List<CustomAttributeInformation> FetchCustomProperties(Runspace ts)
        {
            try
            {
                PowerShell powerShell = PowerShell.Create();
                PSCommand psCommand = new PSCommand();
                psCommand.AddCommand("Get-Mailbox");
                psCommand.AddParameter("ResultSize", "Unlimited");
                powerShell.Commands = psCommand;
                powerShell.Runspace = ts;
                Collection<PSObject> psObjects = powerShell.Invoke();

                if (psObjects.Count > 0)
                {
                    foreach (PSObject psObject in psObjects)
                    {
                        CustomAttributeInformation customAttribute = new CustomAttributeInformation();
                        // Properties["name"] is null when a mailbox object lacks that property, so
                        // .Value throws. The outer catch then stops the loop, and only the
                        // mailboxes already added are kept.
                        customAttribute.Alias = psObject.Properties["Alias"].Value;
                        customAttribute.DisplayName = psObject.Properties["DisplayName"].Value;
                        // SmtpAddress holds the UserPrincipalName, which is the key
                        // GetUserCreationDate matches on.
                        customAttribute.SmtpAddress = psObject.Properties["UserPrincipalName"].Value;
                        customAttribute.CustomAttributes1 = psObject.Properties["CustomAttribute1"].Value;
                        customAttribute.CustomAttributes2 = psObject.Properties["CustomAttribute2"].Value;
                        customAttribute.CustomAttributes3 = psObject.Properties["CustomAttribute3"].Value;
                        customAttribute.CustomAttributes4 = psObject.Properties["CustomAttribute4"].Value;
                        customAttribute.CustomAttributes5 = psObject.Properties["CustomAttribute5"].Value;
                        customAttribute.CustomAttributes6 = psObject.Properties["CustomAttribute6"].Value;
                        customAttribute.CustomAttributes7 = psObject.Properties["CustomAttribute7"].Value;
                        customAttribute.CustomAttributes8 = psObject.Properties["CustomAttribute8"].Value;
                        customAttribute.CustomAttributes9 = psObject.Properties["CustomAttribute9"].Value;
                        customAttribute.CustomAttributes10 = psObject.Properties["CustomAttribute10"].Value;
                        customAttribute.CustomAttributes11 = psObject.Properties["CustomAttribute11"].Value;
                        customAttribute.CustomAttributes12 = psObject.Properties["CustomAttribute12"].Value;
                        customAttribute.CustomAttributes13 = psObject.Properties["CustomAttribute13"].Value;
                        customAttribute.CustomAttributes14 = psObject.Properties["CustomAttribute14"].Value;
                        customAttribute.CustomAttributes15 = psObject.Properties["CustomAttribute15"].Value;
                        customAttColl.Add(customAttribute);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GetCustomProperties", ex.Message);
            }

            return customAttColl;
        }

        private DateTime GetUserCreationDate(Object sAddress)
        {

            DateTime retDate = DateTime.Now;
            try
            {
                // Convert.ToString turns a null address into an empty string, which matches no
                // entry.
                var uservaluse = from t in creationDates.Cast<CreatedDateDetails>()
                                 where t.SmtpAddress == Convert.ToString(sAddress)
                                 select t.CreatedDate;

                if (uservaluse.ToList().Count > 0)
                {
                    retDate = uservaluse.ToList()[0];
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GetUserCreationDate", ex.Message);
            }
            return retDate;
        }

        /// <summary>
        /// Rebuilds creationDates from Get-User -ResultSize unlimited run in adminRunspace. The
        /// list is cleared first, so a failed call leaves it empty rather than stale.
        /// </summary>
        private void FetchCreationDates()
        {
            try
            {
                creationDates.Clear();

                Command checkcmd = new Command("Get-User");
                checkcmd.Parameters.Add("-ResultSize", "unlimited");

                Pipeline pp = adminRunspace.CreatePipeline();
                pp.Commands.Add(checkcmd);
                Collection<PSObject> psresults = pp.Invoke();

                foreach (PSObject item in psresults)
                {
                    // Each user is converted in its own try, so a user without WhenCreated, or
                    // with an unparsable date, is logged and skipped.
                    try
                    {
                        CreatedDateDetails creatdetails = new CreatedDateDetails();
                        creatdetails.SmtpAddress = item.Properties["UserPrincipalName"].Value.ToString();
                        // A value that is already a DateTime is returned as is; a string is parsed
                        // with the current culture.
                        creatdetails.CreatedDate = Convert.ToDateTime(item.Properties["WhenCreated"].Value,
                            System.Globalization.CultureInfo.CurrentCulture);
                        creationDates.Add(creatdetails);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GetCreationDates", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GetCreationDates", ex.Message);
            }
        }


     

        /// <summary>
        /// Reads every directory group through the Graph client, page by page, and records
        /// ObjectId-to-DisplayName pairs in groupLookup for the assignment routines.
        /// </summary>
        private void LoadGroupNames()
        {
            try
            {
                string jsonState = Common.GetAuthResult();

                HttpClient client = new HttpClient();
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + jsonState);

                ActiveDirectoryClient activeDirectoryClient = Common.GetActiveDirectoryClient();
                List<IGroup> mge = new List<IGroup>();
                // .Result blocks the worker thread until each page arrives; this runs on the
                // background thread, not the UI thread.
                IPagedCollection<IGroup> to = activeDirectoryClient.Groups.ExecuteAsync().Result;
                bool toExit = false;
                // Adds the current page, then fetches the next one while MorePagesAvailable is
                // true. Example: three pages take three passes, and the third pass ends with
                // toExit false.
                do
                {
                    toExit = false;
                    foreach (IGroup value in to.CurrentPage.ToList())
                    {
                        mge.Add(value);
                    }
                    if (to.MorePagesAvailable)
                    {
                        to = to.GetNextPageAsync().Result;
                        toExit = true;
                    }
                } while (toExit);

                if (mge != null && mge.Count > 0)
                {
                    foreach (IGroup item in mge)
                    {
                        try
                        {
                            // Dictionary.Add throws on a repeated ObjectId. The first name is
                            // kept, and the error is logged under both log sources.
                            groupLookup.Add(item.ObjectId, item.DisplayName);
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("lictaskrunner_taskrunner", "getgroups", ex.Message);
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "getgroups", 
                                ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure while fetching pages is logged and leaves groupLookup with whatever
                // groups were added before it.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("lictaskrunner_taskrunner", "getgroups", ex.Message);
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "getgroups", 
                    ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
            }
        }
        #endregion
    }
}

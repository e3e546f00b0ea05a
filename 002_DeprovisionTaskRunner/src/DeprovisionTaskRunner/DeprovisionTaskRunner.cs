/*
 * Runs a saved user de-provisioning task in its own form. The constructor takes the task name from
 * the command line and works out a per-run log folder and the task's settings folder. Both come
 * from the AppdataFolder Location in settings.xml when that file exists, and from the public
 * Documents folder otherwise. It then reads the task's XML into taskDetails and the side
 * collections. Each optional step (replace account, copy role permissions, copy admin roles, copy
 * group membership, forwarding) loads its own XML file only when its TaskProperties flag is true,
 * so those flags must be read first. Finally the selected users go into lstUserDeprovsion, the
 * stopwatch and elapsed timer start, and the BackgroundWorker is launched; EndTaskClick asks that
 * worker to cancel, writes the cancel to task history and closes the form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using Pelvera.Office.Application.Logging;
using System.Security;
using MailSuite;
using System.Xml.Linq;
using System.Diagnostics;
using System.Threading;
using System.Globalization;
using IxneVio.Deprovision_Users;
using DeprovisionTaskRunner;


namespace DeprovisionTaskRunner
{
    public partial class DeprovisionTaskRunner : Form
    {
        #region Fields and Properties

        /// <summary>
        /// Settings for a remote PowerShell runspace over WS-Management. Nothing in the constructor
        /// or EndTaskClick assigns it.
        /// </summary>
        WSManConnectionInfo RunspaceConnectionInfo;

        private IContainer components;
        private Panel headerPanel;
        private TextBox taskNameTextBox;
        private Label taskNameLabel;
        private Label dateTimeLabel;
        private Panel mainPanel;
        private Panel bottomPanel;
        private Button closeButton;
        internal Label elapsedTimeLabel;
        internal Label ElapsedLabel;
        private Button endTaskButton;
        private ProgressBar progressBar;
        private Label statusLabel;
        private Label actionLabel;
        private Label emailLabel;
        private Label errorCountLabel;
        private Label featureNameLabel;
        private Label detailLabel;
        /// <summary>
        /// Runs the task body on a separate thread. It is started as the last step of the
        /// constructor, once every setting below has been loaded, and EndTaskClick asks it to
        /// cancel.
        /// </summary>
        private BackgroundWorker backgroundWorker;
        /// <summary>
        /// WinForms timer that ticks on the UI thread. It is started together with stopwatch just
        /// before the worker, so elapsed time is counted from the worker's start.
        /// </summary>
        private System.Windows.Forms.Timer elapsedTimer;

        /// <summary>
        /// Per-run folder, of the form ...\Task History\De-provision
        /// Users\&lt;task&gt;\&lt;timestamp&gt;. Its Log subfolder becomes ErrorLogPath, so every
        /// log write below lands there.
        /// </summary>
        public string logFolder { get; set; }

        /// <summary>
        /// Static, so one value is shared by every instance in the process. The constructor only
        /// loads settings and starts a worker while it is false; otherwise it closes the form and
        /// shows a warning.
        /// </summary>
        public static bool taskCancelled { get; set; }

        // Fields for powershell connection for user name and password
        public string LogonUsername = string.Empty;

        public string LogonPassword = string.Empty;

        /// <summary>
        /// Captured when the instance is created, before the constructor body runs, and used as the
        /// last folder name of logFolder. "hh" is the 12-hour clock, so 14:05:09 is written as
        /// 020509.
        /// </summary>
        private string logTimestamp = System.DateTime.Now.ToString("yyyyMMddhhmmss");

        private string endTime = string.Empty;
        /// <summary>
        /// Started in the constructor right before the worker, so its reading covers the worker's
        /// run and not the settings loading before it.
        /// </summary>
        Stopwatch stopwatch = new Stopwatch();
        DateTime startTime2 = DateTime.MinValue;
        TimeSpan elapsedTime = TimeSpan.Zero;
        TimeSpan lastElapsedTime = TimeSpan.Zero;

        /// <summary>
        /// Filled from the TaskProperties element of &lt;task&gt;.xml. If the file holds several
        /// TaskProperties elements, the fields of later ones overwrite earlier ones.
        /// </summary>
        XmlDetails taskDetails = new XmlDetails();

        private string configFolder = string.Empty;

        /// <summary>
        /// Task name taken from the command line with its quotes stripped. It names both the Task
        /// History and Task Settings subfolders and the main settings file &lt;name&gt;.xml.
        /// </summary>
        public string _TaskName = string.Empty;

        /// <summary>
        /// Copy-from address mapped to a one-element array holding the copy-to address, read from
        /// CopyRolePermDetails.xml. The constructor replaces it with a fresh dictionary only when
        /// CopyPermissionsChecked is true and the file loads.
        /// </summary>
        public Dictionary<string, string[]> CopyPermissionsColl = new Dictionary<string, string[]>();

        /// <summary>
        /// Same shape as CopyPermissionsColl, read from CopyAdminRolePermDetails.xml when
        /// CopyAdministrationRolesChecked is true.
        /// </summary>
        public Dictionary<string, string[]> CopyAdminPermissionsColl = new Dictionary<string, string[]>();

        /// <summary>
        /// Same shape again, read from CopyGroupMembershipDetails.xml when
        /// CopyGroupMembershipChecked is true.
        /// </summary>
        public Dictionary<string, string[]> CopyGroupMembershipColl = new Dictionary<string, string[]>();

        /// <summary>
        /// Trimmed user entries split on ';' from taskDetails.SelectedDeprovisionUsers, in the
        /// order they appear in the settings file.
        /// </summary>
        public List<string> lstUserDeprovsion = new List<string>();

        public string DeprovisionUserEmailAddress = string.Empty;

        private Dictionary<string, string[]> replaceDetailsColl = new Dictionary<string, string[]>();

        public List<string> lstResetSendEmailAddrColl = new List<string>();

        public List<UserReplaceDeprovsionDetails> Userreplacedeprovisiondetails = new List<UserReplaceDeprovsionDetails>();

        /// <summary>
        /// Forward-from user name mapped to a one-element array holding the forwarding address,
        /// read from ForwardAddressDetails.xml when ForwardEmailAddressChecked is true.
        /// </summary>
        public Dictionary<string, string[]> ForwardColl = new Dictionary<string, string[]>();
        #endregion Fields and Properties

        #region Constructor Members

        /// <summary>
        /// Start time in invariant-culture "MM/dd/yyyy HH:mm:ss" form, so the text does not depend
        /// on the machine's regional settings. It is taken when the instance is created, not when
        /// the worker starts.
        /// </summary>
        string startTime = System.DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>
        /// Does all of the task setup in a fixed order: the task name, then the log folder, then
        /// the log writer, then the settings file and flags, then the per-feature XML files, then
        /// the user list, and last the timers and worker. Later steps build paths from _TaskName
        /// and write to the log configured earlier, so this order has to stay.
        /// </summary>
        public DeprovisionTaskRunner()
        {
            // Creates the designer controls. It must run first because the rest of the constructor
            // writes to taskNameTextBox, dateTimeLabel, the timer and the worker.
            InitializeComponent();

            // When this check returns false, the form is closed and the constructor returns at
            // once. No folder, log, settings or worker is set up in that case.
            if (!CheckEval(false, "Office 365 Manager", "6.2"))
            {
                this.Close();
                return;
            }

            // Any exception from enabling visual styles is ignored, so a styling failure never
            // stops the task from running.
            try
            {
                Application.EnableVisualStyles();
            }
            catch { }
            // The static flag blocks a new run while it is set; only the else branch at the end
            // runs then.
            if (!taskCancelled)
            {
                taskCancelled = false;

                //Getting the taskname from the ScheduleTaskRunner
                #region Get Task Name
                try
                {
                    // Interaction.Command returns the process's command-line arguments without the
                    // program path. The task runner is expected to be launched with the task name
                    // as that argument.
                    _TaskName = Microsoft.VisualBasic.Interaction.Command();
                    // Every double quote becomes a space and the ends are trimmed. A quoted
                    // argument such as "Offboard Sales" becomes Offboard Sales, while a quote
                    // inside the name turns into a space.
                    _TaskName = _TaskName.Replace('"', ' ').Trim();
                }
                catch
                {
                    // If reading the command line throws, only a message box is shown. _TaskName
                    // stays empty, and the check below supplies the fixed default name.
                    MessageBox.Show("Command line missing", "Task", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                // An empty name would give paths without a task folder, so a fixed default task
                // name is used instead and every path below can still be formed.
                if (_TaskName == "")
                {
                    _TaskName = "De-provision_Task_2019-01-11-17.11.02";
                }
                #endregion Get Task Name

                taskNameTextBox.Text = _TaskName;


                #region Get Log Folder from AppData


                // Shared configuration folder under CommonApplicationData (ProgramData on a
                // default Windows install). It is created when missing so the settings.xml lookups
                // below run against a real directory.
                string appDataBasePath = string.Format(@"{0}\{1}\{2}\{3}\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!Directory.Exists(appDataBasePath))
                {
                    Directory.CreateDirectory(appDataBasePath);
                }

                // Whether settings.xml exists picks the storage root. Without it, the public
                // Documents folder is used; with it, each AppdataFolder element's Location is
                // used.
                string appDataKeyPath = string.Format(@"{0}\settings.xml", appDataBasePath);
                if (!File.Exists(appDataKeyPath))
                {
                    // Default layout, for example task "Offboard" run at timestamp T gives <Public
                    // Documents>\<suite>\Task History\De-provision Users\Offboard\T.
                    logFolder = string.Format(@"{0}\{1}\{2}\{3}\{4}\{5}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments),
                                                                                "Pelvera Office 365 Management Suite",
                                                                                "Task History",
                                                                                "De-provision Users",
                                                                                _TaskName,
                                                                                logTimestamp);
                }
                else
                {
                    var appDataKeyPaths = XDocument.Load(appDataKeyPath);
                    var query = from x in appDataKeyPaths.Descendants("AppdataFolder")
                                select x;

                    // Every AppdataFolder element overwrites logFolder, so the last one in
                    // settings.xml decides the folder.
                    foreach (var appDataNode in query)
                    {
                        try
                        {
                            // Location takes the place of the Documents-and-suite prefix:
                            // <Location>\Task History\De-provision Users\<task>\<timestamp>. An
                            // element without Location throws here, and the exception is caught
                            // and logged.
                            logFolder = string.Format(@"{0}\{1}\{2}\{3}\{4}",
                            appDataNode.Element("Location").Value,
                             "Task History",
                            "De-provision Users",
                            _TaskName,
                            logTimestamp);
                        }
                        catch (Exception ex)
                        {
                            // Points the log writer at the Log subfolder of whatever logFolder
                            // holds at that moment before writing the read error.
                            ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("TaskRunnerFOrm", "AppDataFolderRead", ex.Message);
                        }
                    }
                }
                // Creates the whole per-run folder chain, so the Log subfolder path set just below
                // has a parent directory.
                if (!Directory.Exists(logFolder))
                {
                    Directory.CreateDirectory(logFolder);
                }

                #region Log file configuration
                // Sets up the activity log writer that every later WriteToLog call in this form
                // uses. The product fields and ErrorLogPath must be set on ActiveErrorLogWriter
                // before the first entry is written.
                ErrorLog.CreateErrorLogWriter(LogFileType.ActivityLogFile);
                ErrorLog.CreateErrorLogWriter(LogFileType.ActivityLogFile);
                ErrorLog.ActiveErrorLogWriter.ProductLongName = "Pelvera Office 365 Management Suite";
                ErrorLog.ActiveErrorLogWriter.ProductName = "Pelvera Office 365 Management Suite ";
                ErrorLog.ActiveErrorLogWriter.GatewaySignalName = "Pelvera Office 365 Management Suite Gateway";
                ErrorLog.ActiveErrorLogWriter.ProductVersion = "6.3";
                // All later log entries go to <logFolder>\Log.
                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                #endregion Log file configuration

                // First entry of the run, recording the task name before any settings are read.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("Schedule task started: " + _TaskName, "", "");
                this.dateTimeLabel.Text = "Start Time : " + DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToLongTimeString();
                #endregion Get Log Folder from AppData

                #region Read deprovision selected users

                string deprovisiontaskdetailsPath = string.Empty;
                string taskName = string.Empty;
                string siteURL = string.Empty;

                {
                    string TaskLogMsg = string.Empty;
                    dateTimeLabel.Text = "Start Time : " + System.DateTime.Now.ToLongDateString() + " " + System.DateTime.Now.ToLongTimeString();
                    string appDataBasePath1 = string.Format(@"{0}\{1}\{2}\{3}\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                    if (!Directory.Exists(appDataBasePath1))
                    {
                        Directory.CreateDirectory(appDataBasePath1);
                    }

                    // Same settings.xml test as for the log folder, this time to find where the
                    // task's saved settings live.
                    string appDataKeyPath1 = string.Format(@"{0}\\settings.xml", appDataBasePath);
                    if (!File.Exists(appDataKeyPath1))
                    {
                        // Default location of the main settings file, for example task "Offboard"
                        // gives <Public Documents>\<suite>\Task Settings\De-provision
                        // Users\Offboard\Offboard.xml.
                        deprovisiontaskdetailsPath = string.Format(@"{0}\{1}\{2}\{3}\{4}\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments),
                                                                                    "Pelvera Office 365 Management Suite",
                                                                                    "Task Settings",
                                                                                    "De-provision Users",
                                                                                    _TaskName,
                                                                                    _TaskName,
                                                                                    ".xml"
                                                                                    );
                    }
                    else
                    {
                        var appDataKeyPaths1 = XDocument.Load(appDataKeyPath1);
                        var query1 = from x in appDataKeyPaths1.Descendants("AppdataFolder")
                                     select x;

                        // As with the log folder, the last AppdataFolder element's Location wins.
                        // If that element has no Location, the path keeps its earlier value and
                        // the error is logged.
                        foreach (var appDataNode in query1)
                        {
                            try
                            {
                                // Gives <Location>\Task Settings\De-provision
                                // Users\<task>\<task>.xml, the same layout as the default with
                                // Location as the root.
                                deprovisiontaskdetailsPath = string.Format(@"{0}\{1}\{2}\{3}\{4}{5}",
                                appDataNode.Element("Location").Value,
                                "Task Settings",
                                "De-provision Users",
                                _TaskName,
                                _TaskName,
                                ".xml"
                                );
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                                ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "AppDataFolderRead", ex.Message);
                            }
                        }
                    }

                    // Loads the main task settings. This call is not inside a try block in this
                    // constructor, unlike the per-feature files further down.
                    var query = from selectedoptionsDetails in XDocument.Load(deprovisiontaskdetailsPath).Descendants("TaskProperties")
                                select selectedoptionsDetails;
                    foreach (var data in query)
                    {
                        // One try covers the whole element. If any required element is missing
                        // (Element returns null) or a flag is not "true"/"false" in any letter
                        // case, the fields not yet reached keep their previous values and the
                        // error is logged.
                        try
                        {
                            taskDetails.FeatureName = data.Element("FeatureName").Value;
                            taskDetails.OnlineUserName = data.Element("OnlineUserName").Value;
                            taskDetails.SelectedDeprovisionUsers = data.Element("SelectedDeprovisionUsers").Value;
                            taskDetails.SelectedDeprovisionEmailAddress = data.Element("SelectedDeprovisionEmailAddress").Value;

                            taskDetails.ResetUserPasswordChecked = Boolean.Parse(data.Element("ResetUserPasswordChecked").Value);
                            taskDetails.SendEmailResetPassword = Boolean.Parse(data.Element("SendEmailResetPassword").Value);
                            taskDetails.SendEmailAddressCollection = data.Element("SendEmailAddressCollection").Value;
                            taskDetails.ForceUserPasswordChange = Boolean.Parse(data.Element("ForceUserPasswordChange").Value);

                            taskDetails.WipeMobileDevicesChecked = Boolean.Parse(data.Element("WipeMobileDeviceChecked").Value);
                            // Reset to false before its own guarded parse, so a settings file
                            // without RemoveLicenseChecked still loads and the option is simply
                            // off.
                            taskDetails.RemoveLicenseChecked = false;
                            try
                            {
                                taskDetails.RemoveLicenseChecked = Boolean.Parse(data.Element("RemoveLicenseChecked").Value);
                            }
                            catch { }
                            taskDetails.ReplaceAccountChecked = Boolean.Parse(data.Element("ReplaceAccountChecked").Value);
                            taskDetails.GrantFullAccessToUserForAdminChecked = Boolean.Parse(data.Element("GrantFullAccessToUserForAdminChecked").Value);
                            taskDetails.GrantFullAccesstoRunAsAccount = data.Element("GrantFullAccesstoRunAsAccount").Value;

                            taskDetails.ArchiveUserMailboxChecked = Boolean.Parse(data.Element("ArchiveUserMailboxChecked").Value);
                            taskDetails.ArchiveUserRunAsAccountName = data.Element("ArchiveUserRunAsAccountName").Value;
                            taskDetails.ArchiveUserExportLocation = data.Element("ArchiveUserExportLocation").Value;
                            taskDetails.ArchiveUserOverwriteCondition = data.Element("ArchiveUserOverwriteCondition").Value;

                            taskDetails.GrantAccessToUserOneDriveChecked = Boolean.Parse(data.Element("GrantAccessToUserOneDriveChecked").Value);
                            taskDetails.GrantOneDriveAccess = data.Element("GrantOneDriveAccess").Value;
                            taskDetails.ArchiveUserOneDriveChecked = Boolean.Parse(data.Element("ArchiveUserOneDriveChecked").Value);
                            taskDetails.ArchiveOneDriveURL = data.Element("ArchiveOneDriveURL").Value;
                            taskDetails.ArchiveOneDriveLocation = data.Element("ArchiveOneDriveLocation").Value;

                            // These four flags are reset to false before a single shared try.
                            // Parsing stops at the first failure, so a file missing
                            // CopyAdminRolePermissionsChecked also leaves RestrictUser and
                            // CopyGroupMembershipChecked false, even when those elements are
                            // present.
                            taskDetails.CopyPermissionsChecked = false;
                            taskDetails.CopyAdministrationRolesChecked = false;
                            taskDetails.CopyGroupMembershipChecked = false;
                            taskDetails.RestrictUser = false;
                            try
                            {
                                taskDetails.CopyPermissionsChecked = Boolean.Parse(data.Element("CopyRolePermissionsChecked").Value);
                                taskDetails.CopyAdministrationRolesChecked = Boolean.Parse(data.Element("CopyAdminRolePermissionsChecked").Value);
                                taskDetails.RestrictUser = Boolean.Parse(data.Element("RestrictUser").Value);
                                taskDetails.CopyGroupMembershipChecked = Boolean.Parse(data.Element("CopyGroupMembershipChecked").Value);
                            }
                            catch { }

                            // From here to TenantName the parses are again under the outer try, so
                            // a missing flag here skips all fields after it.
                            taskDetails.ForwardEmailAddressChecked = Boolean.Parse(data.Element("ForwardEmailAddressChecked").Value);
                            taskDetails.StopEmailForwardAddress = Boolean.Parse(data.Element("StopForwardAddressChecked").Value);

                            taskDetails.ConvertUsertoSharedMailboxChecked = Boolean.Parse(data.Element("ConvertUsertoSharedMailboxChecked").Value);
                            taskDetails.RemoveUserFromDistributionGroupChecked = Boolean.Parse(data.Element("RemoveUserFromDistributionGroupChecked").Value);
                            taskDetails.RemoveUserFromAdminRoleChecked = Boolean.Parse(data.Element("RemoveUserFromAdminRolesChecked").Value);
                            taskDetails.RemoveUserFromAdministrationRolesChecked = Boolean.Parse(data.Element("RemoveUserFromAdministrationRolesChecked").Value);

                            taskDetails.DeleteUserAccountChecked = Boolean.Parse(data.Element("DeleteUserAccountChecked").Value);
                            taskDetails.DeleteUserfromRecyclebin = Boolean.Parse(data.Element("DeleteUserfromRecyclebin").Value);

                            taskDetails.TaskName = data.Element("TaskName").Value;
                            taskDetails.Description = data.Element("Description").Value;
                            taskDetails.TenantName = data.Element("TenantName").Value;

                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "scheduletaskrunner()", ex.Message);
                        }
                    }

                    #region Get replace account details from app data

                    // Called once after TaskProperties has been read, whether or not any replace
                    // account is selected.
                    LoadTenantCredentials();
                    // The replace-account file is only looked up when its flag is set. Otherwise
                    // LoadReplaceDetails is never called.
                    if (taskDetails.ReplaceAccountChecked)
                    {
                        string ReplaceAccountDetailPath = string.Empty;
                        string taskname1 = "ReplaceDetails";
                        // This section and the copy and forward sections below repeat the
                        // settings.xml root lookup. Each one builds <root>\Task
                        // Settings\De-provision Users\<task>\<FeatureFile>.xml with its own file
                        // name.
                        string appDataKeyPath2 = string.Format(@"{0}\\settings.xml", appDataBasePath);
                        if (!File.Exists(appDataKeyPath2))
                        {
                            ReplaceAccountDetailPath = string.Format(@"{0}\{1}\{2}\{3}\{4}\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments),
                                "Pelvera Office 365 Management Suite",
                                "Task Settings",
                                "De-provision Users",
                                _TaskName,
                                taskname1,
                                ".xml"
                                );
                        }
                        else
                        {
                            var appDataKeyPaths2 = XDocument.Load(appDataKeyPath2);
                            var query2 = from x in appDataKeyPaths2.Descendants("AppdataFolder")
                                         select x;

                            foreach (var appDataNode in query2)
                            {
                                try
                                {
                                    ReplaceAccountDetailPath = string.Format(@"{0}\{1}\{2}\{3}\{4}{5}",
                                        appDataNode.Element("Location").Value,
                                        "Task Settings",
                                        "De-provision Users",
                                        _TaskName,
                                        taskname1,
                                        ".xml"
                                        );
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog("deprovisiontaskrunner", "deprovisiontaskrunner", ex.Message);
                                }
                            }
                        }

                        // Receives the resolved path to ReplaceDetails.xml under the task's
                        // settings folder. This call is not wrapped in a try block here.
                        LoadReplaceDetails(ReplaceAccountDetailPath);
                    }

                    #endregion Get replace account details from app data

                    #region Copy permissions
                    // The outer try catches a missing or unreadable CopyRolePermDetails.xml and
                    // logs it. In that case CopyPermissionsColl keeps its empty initial
                    // dictionary, because the reset below comes after the load.
                    try
                    {
                        if (taskDetails.CopyPermissionsChecked)
                        {
                            string CopyRolePermissionsAccountDetailPath = string.Empty;
                            string taskname1 = "CopyRolePermDetails";
                            string appDataKeyPath3 = string.Format(@"{0}\\settings.xml", appDataBasePath);
                            if (!File.Exists(appDataKeyPath3))
                            {
                                CopyRolePermissionsAccountDetailPath = string.Format(@"{0}\{1}\{2}\{3}\{4}\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments),
                                    "Pelvera Office 365 Management Suite",
                                    "Task Settings",
                                    "De-provision Users",
                                    _TaskName,
                                    taskname1,
                                    ".xml"
                                    );
                            }
                            else
                            {
                                var appDataKeyPaths3 = XDocument.Load(appDataKeyPath3);
                                var query3 = from x in appDataKeyPaths3.Descendants("AppdataFolder")
                                             select x;

                                foreach (var appDataNode in query3)
                                {
                                    try
                                    {
                                        CopyRolePermissionsAccountDetailPath = string.Format(@"{0}\{1}\{2}\{3}\{4}{5}",
                                        appDataNode.Element("Location").Value,
                                        "Task Settings",
                                        "De-provision Users",
                                        _TaskName,
                                        taskname1,
                                        ".xml"
                                        );
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "AppDataFolderRead", ex.Message);
                                    }
                                }
                            }

                            // Reads every CopyRolePermissions element. Each one contributes one
                            // from-to pair.
                            var query4 = from selectedoptionsDetails in XDocument.Load(CopyRolePermissionsAccountDetailPath).Descendants("CopyRolePermissions")
                                         select selectedoptionsDetails;
                            // Replaced only after the file has loaded, so a failed load never
                            // clears an existing collection.
                            CopyPermissionsColl = new Dictionary<string, string[]>();
                            foreach (var data in query4)
                            {
                                try
                                {
                                    string copyFromName = data.Element("SelectedCopyFromAddress").Value;
                                    string copyToName = data.Element("CopyToAddress").Value;
                                    
                                    // Dictionary.Add throws on a repeated copy-from address, and
                                    // the per-element catch logs it. For example, two entries from
                                    // a@x with targets b@x and c@x keep only b@x.
                                    CopyPermissionsColl.Add(copyFromName, new string[] { copyToName });
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog("deprovisiontaskrunner", "deprovisiontaskrunner", ex.Message);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("deprovisiontaskrunner", "deprovisiontaskrunner", ex.Message);
                    }
                    #endregion Copy permissions

                    #region Copy Administration Roles
                    // Same pattern as copy permissions, but for CopyAdminRolePermDetails.xml. Its
                    // entries are also CopyRolePermissions elements.
                    try
                    {
                        if (taskDetails.CopyAdministrationRolesChecked)
                        {
                            string CopyAdminRolePermissionsAccountDetailPath = string.Empty;
                            string taskname2 = "CopyAdminRolePermDetails";
                            string appDataKeyPath3 = string.Format(@"{0}\\settings.xml", appDataBasePath);
                            if (!File.Exists(appDataKeyPath3))
                            {
                                CopyAdminRolePermissionsAccountDetailPath = string.Format(@"{0}\{1}\{2}\{3}\{4}\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments),
                                    "Pelvera Office 365 Management Suite",
                                    "Task Settings",
                                    "De-provision Users",
                                    _TaskName,
                                    taskname2,
                                    ".xml"
                                    );
                            }
                            else
                            {
                                var appDataKeyPaths3 = XDocument.Load(appDataKeyPath3);
                                var query3 = from x in appDataKeyPaths3.Descendants("AppdataFolder")
                                             select x;

                                foreach (var appDataNode in query3)
                                {
                                    try
                                    {
                                        CopyAdminRolePermissionsAccountDetailPath = string.Format(@"{0}\{1}\{2}\{3}\{4}{5}",
                                        appDataNode.Element("Location").Value,
                                        "Task Settings",
                                        "De-provision Users",
                                        _TaskName,
                                        taskname2,
                                        ".xml"
                                        );
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "AppDataFolderRead", ex.Message);
                                    }
                                }
                            }

                            // The admin-roles file uses the same CopyRolePermissions element name
                            // and child names as the role-permissions file.
                            var query4 = from selectedoptionsDetails in XDocument.Load(CopyAdminRolePermissionsAccountDetailPath).Descendants("CopyRolePermissions")
                                         select selectedoptionsDetails;
                            CopyAdminPermissionsColl = new Dictionary<string, string[]>();
                            foreach (var data in query4)
                            {
                                try
                                {
                                    string copyFromName = data.Element("SelectedCopyFromAddress").Value;
                                    string copyToName = data.Element("CopyToAddress").Value;
                                    
                                    // A repeated copy-from address throws on Add and is logged, so
                                    // the first target for that address is kept.
                                    CopyAdminPermissionsColl.Add(copyFromName, new string[] { copyToName });
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog("deprovisiontaskrunner", "deprovisiontaskrunner", ex.Message);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("deprovisiontaskrunner", "deprovisiontaskrunner", ex.Message);
                    }
                    #endregion Copy Administration Roles

                    #region Copy Group membership
                    // Same pattern again for CopyGroupMembershipDetails.xml, whose entries are
                    // also CopyRolePermissions elements with SelectedCopyFromAddress and
                    // CopyToAddress.
                    try
                    {
                        if (taskDetails.CopyGroupMembershipChecked)
                        {
                            string CopyGroupMembershipAccountDetailPath = string.Empty;
                            string taskname2 = "CopyGroupMembershipDetails";
                            string appDataKeyPath3 = string.Format(@"{0}\\settings.xml", appDataBasePath);
                            if (!File.Exists(appDataKeyPath3))
                            {
                                CopyGroupMembershipAccountDetailPath = string.Format(@"{0}\{1}\{2}\{3}\{4}\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments),
                                    "Pelvera Office 365 Management Suite",
                                    "Task Settings",
                                    "De-provision Users",
                                    _TaskName,
                                    taskname2,
                                    ".xml"
                                    );
                            }
                            else
                            {
                                var appDataKeyPaths3 = XDocument.Load(appDataKeyPath3);
                                var query3 = from x in appDataKeyPaths3.Descendants("AppdataFolder")
                                             select x;

                                foreach (var appDataNode in query3)
                                {
                                    try
                                    {
                                        CopyGroupMembershipAccountDetailPath = string.Format(@"{0}\{1}\{2}\{3}\{4}{5}",
                                        appDataNode.Element("Location").Value,
                                        "Task Settings",
                                        "De-provision Users",
                                        _TaskName,
                                        taskname2,
                                        ".xml"
                                        );
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "AppDataFolderRead", ex.Message);
                                    }
                                }
                            }

                            var query4 = from selectedoptionsDetails in XDocument.Load(CopyGroupMembershipAccountDetailPath).Descendants("CopyRolePermissions")
                                         select selectedoptionsDetails;
                            CopyGroupMembershipColl = new Dictionary<string, string[]>();
                            foreach (var data in query4)
                            {
                                try
                                {
                                    string copyFromName = data.Element("SelectedCopyFromAddress").Value;
                                    string copyToName = data.Element("CopyToAddress").Value;
                                    // The first pair for a given copy-from address wins, because a
                                    // duplicate key makes Add throw and that error is logged.
                                    CopyGroupMembershipColl.Add(copyFromName, new string[] { copyToName });
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog("deprovisiontaskrunner", "deprovisiontaskrunner", ex.Message);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("deprovisiontaskrunner", "deprovisiontaskrunner", ex.Message);
                    }

                    #endregion Copy Group membership

                    #region Forward Email Address Details

                    // Unlike the three copy sections, this one has no outer try. A failed load of
                    // ForwardAddressDetails.xml is not caught within this block.
                    if (taskDetails.ForwardEmailAddressChecked)
                    {
                        string ForwardDetailPath = string.Empty;
                        string taskname1 = "ForwardAddressDetails";
                        string appDataKeyPath2 = string.Format(@"{0}\\settings.xml", appDataBasePath);
                        if (!File.Exists(appDataKeyPath2))
                        {
                            ForwardDetailPath = string.Format(@"{0}\{1}\{2}\{3}\{4}\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments),
                                "Pelvera Office 365 Management Suite",
                                "Task Settings",
                                "De-provision Users",
                                _TaskName,
                                taskname1,
                                ".xml"
                                );
                        }
                        else
                        {
                            var appDataKeyPaths2 = XDocument.Load(appDataKeyPath2);
                            var query2 = from x in appDataKeyPaths2.Descendants("AppdataFolder")
                                         select x;

                            foreach (var appDataNode in query2)
                            {
                                try
                                {
                                    ForwardDetailPath = string.Format(@"{0}\{1}\{2}\{3}\{4}{5}",
                            appDataNode.Element("Location").Value,
                            "Task Settings",
                            "De-provision Users",
                            _TaskName,
                            taskname1,
                            ".xml"
                            );
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "AppDataFolderRead", ex.Message);
                                }
                            }
                        }

                        // Each ForwardingProperties element maps SelectedForwardUserName to
                        // ForwardEmailAddress.
                        var query5 = from selectedoptionsDetails in XDocument.Load(ForwardDetailPath).Descendants("ForwardingProperties")
                                     select selectedoptionsDetails;
                        ForwardColl = new Dictionary<string, string[]>();
                        foreach (var data in query5)
                        {
                            try
                            {
                                string forwardFromName = data.Element("SelectedForwardUserName").Value;
                                string forwardToName = data.Element("ForwardEmailAddress").Value;
                                // A duplicate forward-from name or a missing child element is
                                // dropped without any log entry, so only the first valid mapping
                                // per user remains.
                                ForwardColl.Add(forwardFromName, new string[] { forwardToName });
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }

                    #endregion Forward Email Address Details

                    #region De-provision selected users

                    // Users are stored as one ';'-separated string in the settings file. An empty
                    // or null value leaves lstUserDeprovsion empty.
                    string userDeprovision = taskDetails.SelectedDeprovisionUsers;
                    if (!string.IsNullOrEmpty(userDeprovision))
                    {
                        // Every piece of the split is kept, including empty ones. For example
                        // "a@x; b@x;" adds "a@x", "b@x" and "" after trimming.
                        foreach (string userEmail in userDeprovision.Split(';'))
                        {
                            try
                            {
                                lstUserDeprovsion.Add(userEmail.Trim());
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }

                    #endregion De-provision selected users
                }
                #endregion Read deprovision selected users

                #region Start Backgroundworker
                // The same name was already shown earlier in the constructor; this sets the text
                // box again just before the timers and worker start.
                taskNameTextBox.Text = _TaskName;//getting Taskname to display in formname label
                // Stopwatch and elapsed timer start immediately before the worker, so the
                // displayed time covers only the worker's run.
                stopwatch.Start();
                elapsedTimer.Start();
                //start background work in separate thread
                backgroundWorker.RunWorkerAsync();

                #endregion Start Backgroundworker
            }
            else
            {
                // Reached only when the static taskCancelled flag is already true, so no settings
                // are read and no worker is started.
                this.Close();
                MessageBox.Show("Task runner waiting for canceled task to finish. Please try after sometime", "Task Runner", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        #endregion Constructor Members

        #region Event Handlers

        /// <summary>
        /// Asks the worker to stop and then finishes the run from the UI side by writing the cancel
        /// to task history and closing the form.
        /// </summary>
        void EndTaskClick(object sender, EventArgs e)
        {
            // CancelAsync only sets the worker's CancellationPending flag and returns at once. The
            // worker stops only where its own code checks that flag, so the history entry and
            // close below do not wait for it.
            backgroundWorker.CancelAsync();
            try
            {
                // Records "Task Canceled" before closing, so the history entry exists even though
                // the worker may still be running. A failure in either call is logged under
                // btnEndTask_Click instead of being raised.
                WriteTaskHistory("Task Canceled");
                this.Close();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("DeprovisionTaskRunner", "btnEndTask_Click", ex.Message);
            }
        }

        #endregion Event Handlers
    }
}

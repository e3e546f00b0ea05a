/*
 * Runs one scheduled Teams report inside a small progress window and records the outcome as a
 * one-row task history file. Loading the form checks the license. LoadXmlDetails then takes the
 * task name from the command line, reads the task file and the tenant settings on the UI thread,
 * and starts a background task that runs InitilizeTask. That task copies the settings into static
 * fields and Valuestore, opens the report database, makes sure the report's tables exist, collects
 * Teams data over a PowerShell runspace into them, loads the result grid, and exports it, mails
 * it, or both, as the task file asks. Failures in collection, export and mailing are logged and
 * set reportFailed instead of throwing. ScheduleTeamsTaskRunner is then marshalled back to the UI
 * thread, where it stops the clock, writes Report Complete, Report Failed or Report terminated,
 * and closes the form; state passes through static fields and the static Valuestore, so the order
 * of these calls matters.
 */
using ExchangeMailExtractor;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.VisualBasic;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;
using SPOnlineReporter;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;
using NormeBex;
using ZalvaVik;
using Pelvera.ReportServices;
using MailReports;
using Pelvera.Office.Application;
using IxneVio;
using IxneVio.Teams;


namespace TeamsTaskRunner
{
    /// <summary>
    /// The form is both the progress window and the owner of the run's state. It reads everything
    /// from files named after the task, runs the report once, and closes itself when the run ends.
    /// </summary>
    public class TeamsTaskRunner : Form
    {
        #region Variables

        /// <summary>
        /// Background task created by LoadXmlDetails that runs InitilizeTask. It carries the whole
        /// collection, export and mail work, and CollectTeamsData reads its IsCanceled state before
        /// each table.
        /// </summary>
        private System.Threading.Tasks.Task reportTask;

        /// <summary>
        /// PowerShell session used by CollectTeamsData. With a password sign-in it is disposed
        /// after collection. With MFA it is the same object kept in Valuestore.RegularRunspace, so
        /// it outlives this form.
        /// </summary>
        private Runspace runspace;

        private WSManConnectionInfo connectionInfo;

        /// <summary>
        /// Per-run folder &lt;data root&gt;\Task
        /// History\TeamsReports\&lt;task&gt;\&lt;runTimestamp&gt;. The error log writes into its
        /// Log subfolder, and WriteTaskSettings puts TaskHistory.xml directly in it, so both
        /// outputs of one run end up together.
        /// </summary>
        public string logFolder { get; set; }

        public short Report;

        /// <summary>
        /// Assigned only in GetParameters, and handed unchanged to ReportTableManager.GetData.
        /// </summary>
        public static SearchFilter.SearchFilterCollection ItemSearchFilterCollection;
        /// <summary>
        /// Static, so its value outlives this form instance. LoadXmlDetails skips the whole run
        /// while it is true, and ScheduleTeamsTaskRunner resets it to false after recording the
        /// result.
        /// </summary>
        public static bool taskCancelled { get; set; }
        public string historyPath { get; set; }

        /// <summary>
        /// Fixed once when the form is constructed, so the log folder and the history file of one
        /// run share one folder name. The pattern always gives 14 digits and uses the 12-hour hour:
        /// 2:05:09 in the afternoon ends the string in 020509.
        /// </summary>
        private string runTimestamp = DateTime.Now.ToString("yyyyMMddhhmmss");

        public bool SpecificMailbox;
        public bool AllMailbox;

        /// <summary>
        /// These three, like the group from ImportedCsvFileName on, are assigned only in
        /// GetParameters and only forwarded to GetData.
        /// </summary>
        public static string ReportTypeValue;
        public static DateTime StartDate;
        public static DateTime EndDate;

        /// <summary>
        /// Static database settings. TeamsReportSettingsFill first copies them from Valuestore, and
        /// GetInfoForTabs then overwrites them with the values read from ServerSettings.XML for the
        /// task's tenant.
        /// </summary>
        public static string SqlServerName;
        public static string SqlUserName;
        public static string SqlPassword;
        /// <summary>
        /// Instance copy of the database login mode that GetInfoForTabs fills and passes to
        /// OpenSQLConnection and GetData. It is separate from the static SqlAuthentication, which
        /// CollectTeamsData uses for its own connection.
        /// </summary>
        public short SqlAthentication;
        /// <summary>
        /// Passed with the three connection fields to Common.OpenSQLConnection and to every table
        /// helper. GetTenantDetails separately branches on Valuestore.DBType: value 0, or values 1
        /// and 2.
        /// </summary>
        public static short DBType;

        /// <summary>
        /// Run start, captured at construction in invariant MM/dd/yyyy HH:mm:ss form with a 24-hour
        /// clock. It becomes the StartTime column of TaskHistory.xml, and endTime uses the same
        /// format.
        /// </summary>
        private string startTime = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);



        /// <summary>
        /// TenantName is assigned only in GetParameters, and CollectTeamsData names its report
        /// database from it. UserName and Password are set by TeamsReportSettingsFill and then
        /// replaced in CollectTeamsData by the task user's stored credential.
        /// </summary>
        public static string TenantName;
        public static string UserName;
        public static string Password;

        /// <summary>
        /// GetInfoFromXml falls back to the task file's ReportName when this is empty.
        /// TeamsReportSettingsFill then sets it from taskReportName in every case, so the task file
        /// decides the id either way.
        /// </summary>
        public static string ReportId;
        public static string ReportName;
        public static string ReportCategory;
        /// <summary>
        /// All three are out parameters of Common.OpenSQLConnection. They are filled in
        /// GetInfoForTabs and filled again in CollectTeamsData, whose connection replaces the
        /// earlier one, and they are always handed on together with DBType.
        /// </summary>
        public SqlConnection connection = null;
        public OleDbConnection oledbconn = null;
        public SQLiteConnection sqliteConn = null;
        public bool tabdisplay = false;

        /// <summary>
        /// From here through FullAccessPermission, each field is assigned only in GetParameters and
        /// passed straight through to ReportTableManager.GetData.
        /// </summary>
        public static string ImportedCsvFileName;
        public static string ExportedCsvFileName;
        public static string LicensePlanName;
        public static string CurrentLocation;
        public static List<string> lstLicensePlans;
        public static Dictionary<int, string[]> dicLicenseplans;
        public static bool SendAsPermission;
        public static bool FullAccessPermission;

        /// <summary>
        /// The class's own recipient map passed to GetData. CollectTeamsData replaces it through
        /// EnumerateRecipients when AllMailboxes is set. It is a different object from
        /// Valuestore.RecipientCollection, which GetInfoFromXml fills from the recipients file.
        /// </summary>
        public static Dictionary<string, string[]> RecipientCollection = new Dictionary<string, string[]>();

        /// <summary>
        /// Started in LoadXmlDetails and stopped in ScheduleTeamsTaskRunner. elapsedTimer_Tick
        /// reads it only while it runs, so the label freezes at the final duration.
        /// </summary>
        private Stopwatch elapsedWatch = new Stopwatch();

        /// <summary>
        /// Starts as an empty object. GetInfoFromXml fills it from the task file, and every later
        /// step reads it: tenant lookup, database file names, export path and mail settings.
        /// </summary>
        private TeamsXmlDetails taskDetails = new TeamsXmlDetails();

        /// <summary>
        /// Result of GetTenantDetails. It is true whenever ServerSettings.XML holds tenant rows,
        /// even when none of them matches the task's tenant.
        /// </summary>
        private bool tenantDetailsLoaded = true;

        /// <summary>
        /// These three come from the task file in GetInfoFromXml. In TeamsReportSettingsFill they
        /// become ReportCategory, ReportId (from taskReportName) and ReportName (from
        /// taskReportHeader), in that mapping.
        /// </summary>
        private string taskReportCategory = string.Empty;

        private string taskReportName = string.Empty;

        private string taskReportHeader = string.Empty;

        /// <summary>
        /// Empty until ScheduleTeamsTaskRunner sets it. A history row written by the Stop button
        /// before the run finishes therefore has an empty EndTime.
        /// </summary>
        private string endTime = string.Empty;

        /// <summary>
        /// Set to true by GetInfoForTabs, CollectTeamsData, ExportReportData and MailReportData.
        /// Nothing in this class resets it, and ScheduleTeamsTaskRunner turns it into the Report
        /// Failed result.
        /// </summary>
        private bool reportFailed = false;

        /// <summary>
        /// Source name attached to every log entry written by this class.
        /// </summary>
        private string logSource = "ExchgTaskRunner";

        public string ExportQuery = string.Empty;

        public static string Url;
        /// <summary>
        /// Static login mode used only by CollectTeamsData's connection. In this class it is
        /// assigned only in GetParameters.
        /// </summary>
        public static short SqlAuthentication;

        public static string accessdblocation;

        public static bool AllMailboxes;
        public static bool SpecificMailboxes;

        public static Dictionary<short, string[]> dicProxy;

        /// <summary>
        /// Reset to false at the start of CollectTeamsData.
        /// </summary>
        public static bool blnCancel;

        public static string Timestamp;

        /// <summary>
        /// When non-empty, GetInfoForTabs removes every export column whose name, with || replaced
        /// by -, is not in this list. When it is empty, all grid columns are exported and mailed.
        /// </summary>
        public List<string> lstSelectedColumns1 = new List<string>();
        public List<string> lstSelectedColumns2 = new List<string>();

        public List<AllRecordAccord> addnlFilter = new List<AllRecordAccord>();
        public List<ConversationFilterValue> lstProp = new List<ConversationFilterValue>();
        public List<Holiday> lstHollDays = new List<Holiday>();
        public Dictionary<string, string> dicGrpUsrVal = new Dictionary<string, string>();



        public int MailboxOverallSizeinKB;
        public int MailboxOverallCount;
        public int MailboxFolderSizeinKB;
        public int MailboxFolderOverallCount;
        public double TotalSizePercentage;
        public double TotalCountPercentage;



        public string resMbDaterangetype = string.Empty;

        private ExchangeMail exchangeMail = new ExchangeMail();
        private ExchangeService exchangeService = new ExchangeService();

        #endregion

        /// <summary>
        /// Plain holder for one recipient's SMTP address, display name, distinguished name, alias
        /// and identity.
        /// </summary>
        public class RecipientDetails
        {
            public string smtpAddress { get; set; }
            public string displayName { get; set; }
            public string distinguishedname { get; set; }
            public string alias { get; set; }
            public string identity { get; set; }
        }

        /// <summary>
        /// One recipient rule row: recipient type, condition, name and an image name. The
        /// four-argument constructor leaves Tag null.
        /// </summary>
        public class RecipientsName
        {
            public RecipientsName()
            {
            }

            public RecipientsName(string strreciptype, string strcondition, string strrecipname, string strimage)
            {
                RecipientType = strreciptype;
                Condition = strcondition;
                RecipientName = strrecipname;
                AtchDelImage = strimage;
            }

            public string Tag { get; set; }

            public string RecipientType { get; set; }

            public string Condition { get; set; }

            public string RecipientName { get; set; }

            public string AtchDelImage { get; set; }
        }





        /// <summary>
        /// Builds the controls only. The run itself begins in the Load handler, which
        /// InitializeComponent wires to the form's Load event.
        /// </summary>
        public TeamsTaskRunner()
        {
            InitializeComponent();
        }

        /// <summary>
        /// VMMS Taskrunner load
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VMMSTaskRunner_Load(object sender, EventArgs e)
        {
            try
            {
                // License check for the Teams module. Besides returning yes or no, it fills
                // Valuestore.TeamsRecordsLimit, so it must run before that limit is read below. A
                // false result closes the form before any task file is read.
                bool blnlic = CheckEval(false, "Microsoft Teams Reports", "1.1");
                if (!blnlic)
                {
                    this.Close();
                }
                else
                {
                    // A records limit of 0 leaves limitReport false; CheckEval also stores 0 when
                    // the license has no readable limit. Any other value sets it true: a limit of
                    // 500 gives true.
                    if (Valuestore.TeamsRecordsLimit != 0)
                    {
                        limitReport = true;
                    }
                    else
                    {
                        limitReport = false;
                    }
                    // Emptied before LoadXmlDetails reads the recipients file, so this static list
                    // holds only this task's entries.
                    Valuestore.SelectedTeamsList.Clear();
                    // LoadXmlDetails starts the background report task and returns at once, so the
                    // Load handler finishes while the report is still running.
                    taskDetails = this.LoadXmlDetails();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "taskrunner_load", ex.Message);
            }
        }

        /// <summary>
        /// Finds the task's tenant in the ServerSettings.XML given by Common.ApplicationPath and
        /// pushes its sign-in settings into Valuestore. Rows are matched by exact TenantName
        /// against taskDetails, so GetInfoFromXml must have filled it first. Returns true when the
        /// file holds any tblExchServerSettings rows, matched or not, and false when the file is
        /// missing, empty or throws while being read.
        /// </summary>
        private bool GetTenantDetails()
        {
            bool hasTenantRows = false;
            try
            {
                string settingsFile = string.Empty;
                DataSet set = new DataSet();
                DataTable table = new DataTable("tblExchServerSettings");
                table.Columns.Add(new DataColumn("TenantName"));
                table.Columns.Add(new DataColumn("UserName"));
                table.Columns.Add(new DataColumn("URL"));
                table.Columns.Add(new DataColumn("CredValues"));
                table.Columns.Add(new DataColumn("Description"));
                // settingsFile is always empty at this point, so the path always comes from
                // Common.ApplicationPath.
                if (string.IsNullOrEmpty(settingsFile))
                {
                    settingsFile = Common.ApplicationPath("ServerSettings.XML");
                }
                if (File.Exists(settingsFile))
                {
                    set.ReadXml(settingsFile);
                    table = set.Tables["tblExchServerSettings"];
                    if ((table != null) && (table.Rows.Count > 0))
                    {
                        // Holds the matched row with defaults for the optional columns. It is
                        // local to this method, and only the Valuestore values taken from it leave
                        // the method.
                        DataTable tenantAccounts = new DataTable();
                        tenantAccounts.Columns.Add("TenantName");
                        tenantAccounts.Columns.Add("UserName");
                        tenantAccounts.Columns.Add("Description");
                        tenantAccounts.Columns.Add("Authentication");
                        tenantAccounts.Columns.Add("TenantId");
                        tenantAccounts.Columns.Add("ApplicationId");
                        tenantAccounts.Columns.Add("RedirectUrl");
                        foreach (DataRow row in table.Rows)
                        {
                            if (row["TenantName"].ToString() == taskDetails.TenantName)
                            {
                               // Branches on Valuestore.DBType as it is at this moment.
                               // GetInfoForTabs loads the tenant's database settings into
                               // Valuestore.DBType only later, on the report task. Type 0 sets the
                               // tenant id, application id, redirect URL and MFA flag, but not the
                               // user name or password.
                               if (Valuestore.DBType == 0)
                                {
                                    DataRow tenantRow = tenantAccounts.NewRow();
                                    tenantRow["TenantName"] = row["TenantName"].ToString();
                                    tenantRow["UserName"] = row["UserName"].ToString();
                                    tenantRow["Description"] = row["Description"].ToString();
                                    tenantRow["Authentication"] = "Single Factor Authentication";
                                    tenantRow["TenantId"] = string.Empty;
                                    tenantRow["ApplicationId"] = string.Empty;
                                    tenantRow["RedirectUrl"] = string.Empty;
                                    // The last four columns may be absent from a settings file,
                                    // and reading a missing column throws. The empty catch keeps
                                    // the defaults set above, and any column read before the
                                    // missing one keeps its value; for example, a file with
                                    // Authentication but no TenantId keeps the real
                                    // Authentication.
                                    try
                                    {
                                        tenantRow["Authentication"] = row["Authentication"].ToString();
                                        tenantRow["TenantId"] = row["TenantId"].ToString();
                                        tenantRow["ApplicationId"] = row["ApplicationId"].ToString();
                                        tenantRow["RedirectUrl"] = row["RedirectUrl"].ToString();
                                    }
                                    catch
                                    {
                                    }
                                    Valuestore.TenantId = tenantRow["TenantId"].ToString();
                                    Valuestore.ApplicationId = tenantRow["ApplicationId"].ToString();
                                    Valuestore.RedirectUrl = tenantRow["RedirectUrl"].ToString();
                                    // Only the exact text Multi Factor Authentication turns MFA
                                    // on. Any other value, including the default, selects the
                                    // user-name and password sign-in that CollectTeamsData uses
                                    // when UseMFA is false.
                                    if (tenantRow["Authentication"].ToString() == "Multi Factor Authentication")
                                    {
                                        Valuestore.UseMFA = true;
                                    }
                                    else
                                    {
                                        Valuestore.UseMFA = false;
                                    }
                                    tenantAccounts.Rows.Add(tenantRow);
                                    tenantAccounts.AcceptChanges();
                                    continue;
                                }
                                // Types 1 and 2 take the user name, tenant name and URL from the
                                // row, and look up the password in the stored profile of that user
                                // name.
                                if ((Valuestore.DBType == 1) || (Valuestore.DBType == 2))
                                {
                                    Valuestore.UserName = row["UserName"].ToString();
                                    Valuestore.TenantName = row["TenantName"].ToString();
                                    Valuestore.Url = row["URL"].ToString();
                                    string authentication = "Single Factor Authentication";
                                    // Same tolerance for missing columns as above. authentication stays
                                    // "Single Factor Authentication" if Authentication cannot be
                                    // read.
                                    try
                                    {
                                        authentication = row["Authentication"].ToString();
                                        Valuestore.TenantId = row["TenantId"].ToString();
                                        Valuestore.ApplicationId = row["ApplicationId"].ToString();
                                        Valuestore.RedirectUrl = row["RedirectUrl"].ToString();
                                    }
                                    catch
                                    {
                                    }
                                    // authentication keeps its single-factor default when the read
                                    // above throws, so a row without that column always means no
                                    // MFA.
                                    if (authentication == "Multi Factor Authentication")
                                    {
                                        Valuestore.UseMFA = true;
                                    }
                                    else
                                    {
                                        Valuestore.UseMFA = false;
                                    }
                                    if (!string.IsNullOrEmpty(Valuestore.UserName))
                                    {
                                        if (ProfileManagerBase.IsProfileExist(Valuestore.UserName))
                                        {
                                            // The password goes to Valuestore, and the credential
                                            // object's copy is cleared. CollectTeamsData later
                                            // reads the task user's credential again and
                                            // overwrites Valuestore.Password.
                                            NetworkCredential credential = (NetworkCredential)ProfileManagerBase.GetNetworkCredentials(Valuestore.UserName);
                                            Valuestore.Password = credential.Password;
                                            credential.Password = null;
                                        }
                                        else
                                        {
                                            // A missing profile leaves the password empty and logs
                                            // it, and the run continues with an empty password.
                                            Valuestore.Password = string.Empty;
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GetTenantDetails", "Stored profile for the username '" + Valuestore.UserName + "' not available.");
                                        }
                                    }
                                    else
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GetTenantDetails", "No Stored profile for the username '" + Valuestore.UserName + "' is not available.");
                                    }
                                }
                            }
                        }
                        // Set once the file yields rows, whether or not any row matched
                        // taskDetails.TenantName.
                        hasTenantRows = true;
                    }
                }
            }
            catch (Exception exception)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "ServiceTenantCredentials", exception.Message);
            }
            
            return hasTenantRows;
        }

        /// <summary>
        /// load xmldetails
        /// </summary>
        /// <returns>An object value</returns>
        private TeamsXmlDetails LoadXmlDetails()
        {
            // Runs on the UI thread from the Load handler. In order, it names the task, sets up
            // the log, reads the task and tenant settings, starts the clock and hands the rest to
            // a background task. It returns taskDetails, which the caller stores back into the
            // same field.
            try
            {
                
                try
                {
                    System.Windows.Forms.Application.EnableVisualStyles();
                }
                catch { }
                // When taskCancelled is already true, nothing is read or started, and taskDetails
                // is returned as it is.
                if (!taskCancelled)
                {
                    taskCancelled = false;
                    try
                    {
                        // The whole argument string is the task name: double quotes become spaces
                        // and the ends are trimmed, so a quoted "Weekly Teams" becomes Weekly
                        // Teams. A missing or empty argument string falls back to the task name
                        // members below.
                        _TaskName = Interaction.Command();
                        _TaskName = _TaskName.Replace('"', ' ').Trim();
                    }
                    catch
                    {
                        // After the message box the run continues. _TaskName is still empty, so it
                        // becomes members.
                        MessageBox.Show("Command line missing", "Connection", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    if (_TaskName == "")
                    {
                        _TaskName = "members";
                    }
                    txtTaskValue.Text = _TaskName;
                    // Config folder under the all-users application data folder. It is created if
                    // missing, and the settings.xml in it, when present, names the data root in
                    // its AppdataFolder Location elements.
                    string path = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite","6x","Config");
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                    string filename = string.Format("{0}\\settings.xml", path);
                    // Without settings.xml, the data root is the suite folder under the all-users
                    // Documents folder. With it, each AppdataFolder element's Location is used in
                    // turn, so when there are several the last one that reads without error
                    // decides logFolder.
                    if (!File.Exists(filename))
                    {
                        // if settings file is not exists
                        logFolder = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite","Task History","TeamsReports",_TaskName,runTimestamp);
                    }
                    else
                    {
                        // if settings file is exists 
                        XDocument document = XDocument.Load(filename);                        
                        foreach (XElement element in document.Descendants("AppdataFolder"))
                        {
                            try
                            {
                                logFolder = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", element.Element("Location").Value, "Task History", "TeamsReports", _TaskName,runTimestamp);                                 
                            }
                            catch (Exception ex)
                            {
                                // The error log writer is only configured further down, so its
                                // path is set to the current logFolder here before this entry is
                                // written.
                                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "AppDataFolderRead", ex.Message);
                            }
                        }
                    }
                    // method to get history file path
                    this.historyPath = this.GetHistoryPath();
                    //if dir is not exists then create folder
                    if (!Directory.Exists(logFolder))
                    {
                        Directory.CreateDirectory(logFolder);
                    }
                    // log file writing
                    ErrorLog.CreateErrorLogWriter(LogFileType.TextFile);
                    ErrorLog.ActiveErrorLogWriter.ProductLongName = "Pelvera Office 365 Management Suite";
                    ErrorLog.ActiveErrorLogWriter.ProductName = "Pelvera Office 365 Management Suite ";
                    ErrorLog.ActiveErrorLogWriter.GatewaySignalName = "Pelvera Office 365 Management Suite Gateway";
                    ErrorLog.ActiveErrorLogWriter.ProductVersion = "6.3";
                    ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("Schedule task started: " + _TaskName, "", "");
                    // GetInfoFromXml ignores both arguments and rebuilds the same config paths
                    // itself.
                    this.taskDetails = GetInfoFromXml(path, filename);
                    lblTaskSrc.Text = taskDetails.ReportCategoryHeader;
                    lbltask.Text = this.taskDetails.ReportHeader;
                    // The stopwatch feeds the elapsed-time label through ElapsedTimer ticks.
                    // ScheduleTeamsTaskRunner stops both at the end of the run.
                    this.elapsedWatch.Start();
                    this.ElapsedTimer.Start();

                    SPOnlineReporter.ProfileManager profilerpwd = new ProfileManager();
                    System.Net.NetworkCredential credent = profilerpwd.GetNetworkCredential(taskDetails.UserName);

                    // Matches rows on taskDetails.TenantName, filled in above, and must finish
                    // before the report task starts reading Valuestore.
                    tenantDetailsLoaded = GetTenantDetails();

                    // The report runs on a thread-pool task so the window keeps painting and the
                    // Stop button stays live. Code on that task changes controls only through
                    // Invoke when InvokeRequired is true.
                    reportTask = System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        InitilizeTask();
                    });
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "loadxmldetails", ex.Message);
            }
            // Also returned after an exception, holding whatever was read before it.
            return taskDetails;
        }
   


        /// <summary>
        /// get history file path
        /// </summary>
        /// <returns>An string value</returns>
        private string GetHistoryPath()
        {
            // Derives the task's history folder from the same settings.xml rules as the log
            // folder, without the run timestamp. With no settings.xml and task members, it gives
            // <Documents>\<suite folder>\Task History\TeamsReports\\members, since the format puts
            // a doubled separator before the task name. It assigns historyPath itself, and after
            // an exception returns the earlier value.
            try
            {
                string location = string.Empty;
                string path = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                string filename = string.Format("{0}\\settings.xml", path);
                if (!File.Exists(filename))
                {
                    // if settings file is not exists
                    location = string.Format("{0}\\{1}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite");
                }
                else
                {
                    // if settings file is exists 
                    XDocument document = XDocument.Load(filename);
                    // As in LoadXmlDetails, the last AppdataFolder whose Location reads without
                    // error decides the location.
                    foreach (XElement element in document.Descendants("AppdataFolder"))
                    {
                        try
                        {
                            location = string.Format("{0}", element.Element("Location").Value);
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "AppDataFolderRead", ex.Message);
                        }
                    }
                }
                // dir for history folder
                this.historyPath = string.Format("{0}\\{1}\\{2}\\\\{3}", location, "Task History", "TeamsReports", _TaskName);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GetHistoryPath", ex.Message);
            }
            return historyPath;
        }

        /// <summary>
        /// Runs the product license evaluation and publishes the outcome in SPProduct and
        /// Valuestore globals. With blnRegisterProduct it only registers, copying a non-zero key
        /// status into both eval-type fields. Otherwise it evaluates, reads the named module's
        /// limits, fills the license description fields and sets GB_FullVersion. It is called from
        /// the Load handler, ExportReportData and MailReportData, and each call evaluates again.
        /// </summary>
        public bool CheckEval(bool blnRegisterProduct = false, string strModuleName = "", string strModuleVersion = "")
        {
            bool blnLicense = true;
            try
            {
                Vss_LicEvaluation objZalvaVikEval = new Vss_LicEvaluation();

                string strAppPath = string.Format("{0}\\{1}\\{2}\\{3}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite","6x");

                try
                {
                    if (objZalvaVikEval != null)
                    {
                        objZalvaVikEval.SetAppPath(strAppPath);

                        objZalvaVikEval.ProductLongName = "Pelvera Office 365 Management Suite";
                        objZalvaVikEval.ProductShortName = "Office 365 Suite";
                        objZalvaVikEval.ProductVersion = "6.3";
                        objZalvaVikEval.ModuleName = strModuleName;
                        objZalvaVikEval.ModuleVersion = strModuleVersion;
                        string strLogFolder = Common.getLogFOlder();
                        objZalvaVikEval.ProductLogFilePath = string.Format("{0}\\Log\\Pelvera Office 365 Management Suite ErrorLog.txt", strLogFolder);
                        objZalvaVikEval.SetCopyrightString("Copyright © 2015-2021 Pelvera Software Systems Private Limited. All Rights Reserved.");
                        bool blnReset = false;
                        objZalvaVikEval.SetProductTitle("Pelvera Office 365 Management Suite", ref blnReset);

                        if (blnRegisterProduct)
                        {
                            short sKeyStatus;

                            // A status of 0 leaves both eval-type globals as they were; only a
                            // non-zero status is cast into SPProduct and Valuestore.
                            sKeyStatus = (short)objZalvaVikEval.RegisterProduct();

                            if (sKeyStatus != 0)
                            {
                                SPProduct.gVssEvalType = (SPProduct.VSSEvalType)sKeyStatus;
                                Valuestore.gVssEvalType = (Valuestore.VSSEvalType)sKeyStatus;
                            }
                        }
                        else
                        {
                            short iPeriodMode;
                            iPeriodMode = 1;

                            // Only SPProduct.gVssEvalType receives the evaluation result on this
                            // path.
                            SPProduct.gVssEvalType = objZalvaVikEval.Evaluation("Office 365 Suite", "6.3", iPeriodMode);
                            try
                            {
                                // Only the block matching strModuleName runs. A missing key or a
                                // non-numeric value sets that module's limits to 0. For the Teams
                                // module, a records value of 250 gives TeamsRecordsLimit 250.
                                if (strModuleName == "Exchange Reports")
                                {
                                    try
                                    {
                                        Valuestore.ExchgEvalLimit = int.Parse(objZalvaVikEval.LicenseLimit["records"]);
                                    }
                                    catch
                                    {
                                        Valuestore.ExchgEvalLimit = 0;
                                    }
                                }
                                else if (strModuleName == "SharePoint Reports")
                                {
                                    try
                                    {
                                        Valuestore.SPEvalLimit = int.Parse(objZalvaVikEval.LicenseLimit["records"]);
                                    }
                                    catch
                                    {
                                        Valuestore.SPEvalLimit = 0;
                                    }
                                }
                                else if (strModuleName == "Audit and Compliance Reports")
                                {
                                    try
                                    {
                                        Valuestore.AuditEvalLimit = int.Parse(objZalvaVikEval.LicenseLimit["records"]);
                                    }
                                    catch
                                    {
                                        Valuestore.AuditEvalLimit = 0;
                                    }
                                }
                                else if (strModuleName == "Microsoft Teams Reports")
                                {
                                    try
                                    {
                                        Valuestore.TeamsRecordsLimit = int.Parse(objZalvaVikEval.LicenseLimit["records"]);
                                    }
                                    catch
                                    {
                                        Valuestore.TeamsRecordsLimit = 0;
                                    }
                                }
                                else if (strModuleName == "Office 365 Export")
                                {
                                    // One unreadable key zeroes all three export limits, including
                                    // any parsed before it.
                                    try
                                    {
                                        Valuestore.ExportMailBoxLimit = int.Parse(objZalvaVikEval.LicenseLimit["mailboxes"]);
                                        Valuestore.ExportPublicFolderLimit = int.Parse(objZalvaVikEval.LicenseLimit["public folders"]);
                                        Valuestore.ExportSubFolderLimit = int.Parse(objZalvaVikEval.LicenseLimit["subfolders"]);
                                    }
                                    catch
                                    {
                                        Valuestore.ExportMailBoxLimit = 0;
                                        Valuestore.ExportPublicFolderLimit = 0;
                                        Valuestore.ExportSubFolderLimit = 0;
                                    }
                                }
                                else if (strModuleName == "Office 365 Manager")
                                {
                                    // As with export, one unreadable key zeroes all five manager
                                    // limits together.
                                    try
                                    {
                                        Valuestore.MgrMailboxLimit = int.Parse(objZalvaVikEval.LicenseLimit["mailboxes"]);
                                        Valuestore.MgrAdminRolesLimit = int.Parse(objZalvaVikEval.LicenseLimit["admin roles"]);
                                        Valuestore.MgrGroupLimit = int.Parse(objZalvaVikEval.LicenseLimit["groups"]);
                                        Valuestore.MgrRecordsLimit = int.Parse(objZalvaVikEval.LicenseLimit["records"]);
                                        Valuestore.MgrUserAccountLimit = int.Parse(objZalvaVikEval.LicenseLimit["user accounts"]);
                                    }
                                    catch
                                    {
                                        Valuestore.MgrMailboxLimit = 0;
                                        Valuestore.MgrAdminRolesLimit = 0;
                                        Valuestore.MgrGroupLimit = 0;
                                        Valuestore.MgrRecordsLimit = 0;
                                        Valuestore.MgrUserAccountLimit = 0;
                                    }
                                }

                            }
                            catch { }
                            // License type, names and expiry flag are copied for every module on
                            // the evaluation path, after the module-specific limits.
                            SPProduct.gstrLicenseType = objZalvaVikEval.LicenseType;
                            Valuestore.gstrLicenseType = objZalvaVikEval.LicenseType;
                            SPProduct.gstrLicenseDisplayName = objZalvaVikEval.LicenseDisplayName;

                            SPProduct.gstrLicenseDescription = objZalvaVikEval.LicenseDescription;
                            SPProduct.gstrCustomerName = objZalvaVikEval.CustomerName;
                            SPProduct.gblnEvalExpired = objZalvaVikEval.IsEvalPeriodExpired;

                            // An expired evaluation period alone makes the result false, whatever
                            // license type the switch below sees.
                            if (SPProduct.gblnEvalExpired == true)
                            {
                                blnLicense = false;
                            }

                            // The two not-expired evaluation types store the day number only while
                            // the expired flag is false. The time-limited type also builds the
                            // evaluation message. NFRLicense marks the corporate flag.
                            switch (SPProduct.gVssEvalType)
                            {
                                case SPProduct.VSSEvalType.EvalTimeExpired:
                                    SPProduct.giMaxEvalDays = objZalvaVikEval.GetTotalPeriod();
                                    SPProduct.gblnEvalExpired = true;
                                    blnLicense = false;
                                    break;
                                case SPProduct.VSSEvalType.EvalTimeNotExpired:
                                    SPProduct.giMaxEvalDays = objZalvaVikEval.GetTotalPeriod();
                                    if (SPProduct.gblnEvalExpired == false)
                                    {
                                        SPProduct.giNthEvalDay = objZalvaVikEval.GetNthDay();
                                    }
                                    // Example: a total period of 15 gives "This is a 15-day
                                    // evaluation version of Pelvera Office 365 Management Suite."
                                    SPProduct.gStr_EvalMesg = "This is a " + SPProduct.giMaxEvalDays + "-day evaluation version of Pelvera Office 365 Management Suite.";
                                    SPProduct.GStr_EvalExpMesg = SPProduct.gStr_EvalMesg + " ";
                                    break;
                                case SPProduct.VSSEvalType.EvalUserNotExpired:
                                    SPProduct.giMaxEvalDays = objZalvaVikEval.GetTotalPeriod();
                                    if (SPProduct.gblnEvalExpired == false)
                                    {
                                        SPProduct.giNthEvalDay = objZalvaVikEval.GetNthDay();
                                    }
                                    break;
                                case SPProduct.VSSEvalType.NFRLicense:
                                    SPProduct.GB_IsCorporate = true;
                                    break;
                                case SPProduct.VSSEvalType.PaidUserLicense:
                                    SPProduct.GB_FullVersion = true;
                                    break;
                            }
                            objZalvaVikEval = null;

                            // GB_FullVersion ends true for exactly four types (NFRLicense,
                            // PaidUserLicense, EvalUserNotExpired and EvalTimeNotExpired) and
                            // false for every other. This final step decides the value, whatever
                            // the switch set before.
                            if (!((((SPProduct.gVssEvalType == SPProduct.VSSEvalType.NFRLicense) || (SPProduct.gVssEvalType == SPProduct.VSSEvalType.PaidUserLicense)) || (SPProduct.gVssEvalType == SPProduct.VSSEvalType.EvalUserNotExpired)) || (SPProduct.gVssEvalType == SPProduct.VSSEvalType.EvalTimeNotExpired)))
                            {
                                SPProduct.GB_FullVersion = false;
                            }
                            else
                            {
                                SPProduct.GB_FullVersion = true;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Any exception from the evaluation object shows this warning and returns
                    // false. In the Load handler that closes the form; ExportReportData and
                    // MailReportData carry on whatever is returned.
                    MessageBox.Show("System has not been configured properly.", "Pelvera Office 365 Management Suite", MessageBoxButtons.OK, MessageBoxIcon.Warning);                   
                  
                    if (objZalvaVikEval != null)
                    {
                        objZalvaVikEval = null;
                    }
                    blnLicense = false;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "CheckEval", ex.Message);
            }

           
            return blnLicense;
        }


        /// <summary>
        /// get xmldetails
        /// </summary>
        /// <param name="path"></param>
        /// <param name="filename"></param>
        /// <returns>An object value</returns>
        private TeamsXmlDetails GetInfoFromXml(string path, string filename)
        {
            // Reads the task file and the optional recipients file for _TaskName into taskDetails
            // and the Valuestore recipient lists. This is the source of every task setting used
            // later, including TenantName, which GetTenantDetails and GetInfoForTabs need.
            try
            {
                string taskfilename = string.Empty;
                string recipientsFilename = string.Empty;

                // Uses the current time when the task file is read, separate from startTime, which
                // holds the construction time written to the history file.
                this.lblDateTimeVal.Text = "Start Time : " + DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToLongTimeString();

                path = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                filename = string.Format("{0}\\settings.xml", path);
                // Task files live under Task Settings, not Task History. For task members with no
                // settings.xml, they are <Documents>\<suite folder>\Task
                // Settings\TeamsReports\members\members.xml and Recipients.xml in the same folder.
                if (!File.Exists(filename))
                {
                    // if settings file is not exists
                    taskfilename = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite","Task Settings", "TeamsReports",_TaskName, _TaskName, ".xml");
                    recipientsFilename = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite","Task Settings", "TeamsReports", _TaskName,"Recipients", ".xml");
                }
                else
                {
                    // if settings file is exists 
                    XDocument document = XDocument.Load(filename);
                    foreach (XElement element in document.Descendants("AppdataFolder"))
                    {
                        try
                        {
                            // Both paths come from the last AppdataFolder whose Location reads
                            // without error.
                            taskfilename = string.Format("{0}\\{1}\\{2}\\{3}\\{4}{5}", element.Element("Location").Value, "Task Settings","TeamsReports", _TaskName, _TaskName, ".xml");
                            recipientsFilename = string.Format("{0}\\{1}\\{2}\\{3}\\{4}{5}", element.Element("Location").Value, "Task Settings","TeamsReports", _TaskName, "Recipients", ".xml");                            
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "AppDataFolderRead", ex.Message);
                        }
                    }
                }

                // get values from XML taskfile
                XDocument doc = XDocument.Load(taskfilename);
                
                //To Get Report Name and Report Category
                foreach (XElement e in doc.Descendants("TaskProperties"))
                {
                    // Every element is read in order inside one try, so a missing element stops
                    // reading there and leaves the later fields at their earlier values. Only
                    // EmailtoManualChecked has its own try and may be absent. The three boolean
                    // elements must hold text that bool.Parse accepts, such as true or false.
                    try
                    {
                        taskDetails.ReportName = e.Element("ReportName").Value;
                        taskDetails.ReportCategory = e.Element("ReportCategory").Value;
                        taskDetails.ReportHeader = e.Element("ReportHeader").Value;
                        taskDetails.ReportCategoryHeader = e.Element("ReportCategoryHeader").Value;
                        taskDetails.ExportChecked = bool.Parse(e.Element("ExportChecked").Value);
                        taskDetails.ExportPath = e.Element("ExportPath").Value;
                        taskDetails.OverwriteConditions = e.Element("OverwriteConditions").Value;
                        taskDetails.EmailChecked = bool.Parse(e.Element("EmailChecked").Value);
                        try
                        {
                            taskDetails.EmailtoManualChecked = bool.Parse(e.Element("EmailtoManualChecked").Value);
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "getxmldetails", ex.Message);
                        }
                        taskDetails.SmtpServer = e.Element("SmtpServer").Value;
                        taskDetails.EmailFrom = e.Element("EmailFrom").Value;
                        taskDetails.EmailTo = e.Element("EmailTo").Value;
                        taskDetails.EmailSubject = e.Element("EmailSubject").Value;
                        taskDetails.EmailAttachmentFormat = e.Element("EmailAttachmentFormat").Value;
                        taskDetails.EmailCompressChecked = bool.Parse(e.Element("EmailCompressChecked").Value);
                        taskDetails.EmailBodyText = e.Element("EmailBodyText").Value;
                        taskDetails.Description = e.Element("Description").Value;
                        taskDetails.TenantName = e.Element("TenantName").Value;
                        taskDetails.UserName = e.Element("UserName").Value;
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "getxmldetails", ex.Message);
                    }
                }

                // Reached only when the task file loaded. If XDocument.Load threw above, the outer
                // catch logs it and these three fields stay empty strings.
                taskReportCategory = this.taskDetails.ReportCategory;
                taskReportName = this.taskDetails.ReportName;
                taskReportHeader = this.taskDetails.ReportHeader;
                // The recipients file is optional. Without it, Valuestore.RecipientCollection
                // keeps whatever it held, and SelectedTeamsList stays empty after the clear in the
                // Load handler.
                if (File.Exists(recipientsFilename))
                {
                    XDocument document2 = XDocument.Load(recipientsFilename);                     
                    foreach (XElement userElement in document2.Descendants("User"))
                    {
                        try
                        {
                            // Each User needs displayName, smtpAddress and identity. One missing
                            // element throws before Add, so that user is logged and left out, and
                            // the rest are still read.
                            TeamsReceipentCollection selectedobj = new TeamsReceipentCollection();
                            selectedobj.lstName = userElement.Element("displayName").Value;
                            selectedobj.lstEmailAddress = userElement.Element("smtpAddress").Value;
                            selectedobj.Tag = userElement.Element("identity").Value;
                            Valuestore.SelectedTeamsList.Add(selectedobj);
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "scheduletaskrunner()", ex.Message);
                        }
                    }
                    // Keyed by SMTP address: two users with the same smtpAddress make
                    // Dictionary.Add throw, the outer catch logs it, and the ReportId fallback
                    // below is skipped. A file with no valid users leaves RecipientCollection null
                    // rather than empty.
                    if (Valuestore.SelectedTeamsList.Count > 0)
                    {
                        Valuestore.RecipientCollection = new Dictionary<string, string[]>();
                        foreach (TeamsReceipentCollection selobj in Valuestore.SelectedTeamsList)
                        {
                            Valuestore.RecipientCollection.Add(selobj.lstEmailAddress, new string[] { selobj.lstName, selobj.lstEmailAddress, selobj.Tag });
                        }

                    }
                    else
                    {
                        Valuestore.RecipientCollection = null;
                    }

                }
                
                // Only a still-empty ReportId takes the task file's ReportName.
                if (string.IsNullOrEmpty(ReportId))
                {
                    ReportId = this.taskDetails.ReportName;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "TempTaskRunner()", ex.Message);
            }
            return taskDetails;

        }
        /// <summary>
        /// Task name from the command line. It is static, and every path builder in this class uses
        /// it twice in turn: once as a folder and once as the task file's name.
        /// </summary>
        public static string _TaskName = string.Empty;
        /// <summary>
        /// Body of reportTask. Settings, collection, export and mail all run on the background
        /// thread through TeamsReportSettingsFill, and only the closing step is marshalled to the
        /// UI thread. GetInfoForTabs catches its own failures, so ScheduleTeamsTaskRunner still
        /// runs after a failed report and records it.
        /// </summary>
        private void InitilizeTask()
        {
            try
            {
                TeamsReportSettingsFill();

                // On a thread-pool thread InvokeRequired is true once the window handle exists.
                // ScheduleTeamsTaskRunner then runs on the UI thread, where the timer can be
                // stopped and the form closed.
                if (this.InvokeRequired)
                {
                    this.Invoke(new MethodInvoker(delegate
                    {
                        ScheduleTeamsTaskRunner();
                    }));
                }
                else
                {
                    ScheduleTeamsTaskRunner();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "bgworker_dowork", ex.Message);
            }
        }
        /// <summary>
        /// Moves the task-file values into the static report fields and Valuestore, then starts the
        /// report through GetInfoForTabs. ReportId, ReportCategory and ReportName come from the
        /// task file here, replacing anything GetParameters set earlier.
        /// </summary>
        void TeamsReportSettingsFill()
        {
            try
            {
                // GetData receives these values left in Valuestore by GetTenantDetails.
                // CollectTeamsData later replaces UserName and Password with the task user's
                // stored credential.
                UserName = Valuestore.UserName;
                Password = Valuestore.Password;
                ReportId = taskReportName;
                ReportCategory = taskReportCategory;
                ReportName = taskReportHeader;

                // Mirrored into Valuestore so the helpers that read the report identity from there
                // match this run.
                Valuestore.ReportId = ReportId;
                Valuestore.ReportCategory = ReportCategory;
                Valuestore.ReportName = ReportName;

                // Scheduled Teams runs always pass specific-mailbox mode to GetData.
                // CollectTeamsData checks the static AllMailboxes instead of these instance flags.
                AllMailbox = false;
                SpecificMailbox = true;
                // GetInfoForTabs overwrites all five of these values from ServerSettings.XML right
                // after this.
                SqlAthentication = Valuestore.SqlAuthentication;
                SqlServerName = Valuestore.SqlServerName;
                SqlUserName = Valuestore.SqlUserName;
                SqlPassword = Valuestore.SqlPassword;
                DBType = Valuestore.DBType;


                GetInfoForTabs();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "MailBoxReport", ex.Message);
            }
        }
        /// <summary>
        /// Finishing step, run on the UI thread. It stops the clock, picks the result text, writes
        /// the history row and closes the form. The result is Report terminated when taskCancelled
        /// is set, and otherwise Report Failed or Report Complete, depending on reportFailed.
        /// </summary>
        private void ScheduleTeamsTaskRunner()
        {
            elapsedWatch.Stop();
            this.ElapsedTimer.Stop();
            string status = string.Empty;
            try
            {
                if (taskCancelled)
                {
                    if (lblStatus.InvokeRequired)
                    {
                        lblStatus.Invoke(new MethodInvoker(delegate
                        {
                            lblStatus.Text = "Copy terminated.";
                        }));
                    }
                    else
                    {
                        lblStatus.Text = "Report terminated.";
                    }
                    status = "Report terminated";
                    ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "RunWorkerCompletedEventArgs()", "Task Canceled");
                }
                else
                {
                    if (lblStatus.InvokeRequired)
                    {
                        lblStatus.Invoke(new MethodInvoker(delegate
                        {
                            lblStatus.Text = "Completed...";
                        }));
                    }
                    else
                    {
                        lblStatus.Text = "Report Complete...";
                    }
                    status = reportFailed ? "Report Failed" : "Report Complete";
                    ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "RunWorkerCompletedEventArgs()", "Task Completed");
                }

                // Must be set before WriteTaskSettings, which copies it into the EndTime column.
                this.endTime = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                this.WriteTaskSettings(status);
                // Static, so it is reset here; otherwise a later run in the same process would be
                // skipped by LoadXmlDetails.
                taskCancelled = false;
                if (this.InvokeRequired)
                {
                    this.Invoke(new MethodInvoker(delegate
                    {
                        this.Close();
                    }));
                }
                else
                {
                    this.Close();
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "bgWork_RunWorkerCompleted", ex.Message);
            }
        }
        /// <summary>
        /// Main report pipeline, running on the report task. It loads the tenant's database
        /// settings, opens the report database, makes sure the report's tables exist, asks
        /// ReportTableManager.GetData for data, runs CollectTeamsData, then builds the grid table
        /// and exports and mails it as the task asks. A failed connection or any exception stops
        /// the remaining steps and marks the run failed.
        /// </summary>
        public void GetInfoForTabs()
        {
            try
            {                
                string getLogFile = Common.getLogFOlder();
                DatabaseSettings dbSetting = new DatabaseSettings();
                // The database settings file is <log folder>\<suite> Settings\ServerSettings.XML,
                // read for the task's tenant. GetTenantDetails finds its settings file through
                // Common.ApplicationPath instead.
                string filePathVSS = string.Format("{0}\\{1}\\{2}.XML", getLogFile, "Pelvera Office 365 Management Suite Settings", "ServerSettings");

                string sqlServerName = string.Empty;
                string sqlUserName = string.Empty;
                string sqlPassword = string.Empty;
                short sqlAuthentication = 0;
                short dbType = 0;

                dbSetting.GetSqlServerSettingsFromXML(filePathVSS, ref sqlAuthentication, ref sqlServerName, ref sqlUserName, ref sqlPassword, ref dbType, taskDetails.TenantName);

                // Stored both in this class and in Valuestore, so code reading either place sees
                // the tenant's settings.
                this.SqlAthentication = sqlAuthentication;
                SqlServerName = sqlServerName;
                SqlUserName = sqlUserName;
                SqlPassword = sqlPassword;
                DBType = dbType;

                Valuestore.SqlAuthentication = this.SqlAthentication;
                Valuestore.SqlServerName = SqlServerName;
                Valuestore.SqlUserName = SqlUserName;
                Valuestore.SqlPassword = SqlPassword;
                Valuestore.DBType = DBType;

                // Both file paths are named after the tenant under <log folder>\DB: a tenant T
                // gives DB\T.mdb and DB\T.sqlite. They are set together, and DBType goes with them
                // to OpenSQLConnection.
                Valuestore.accessdblocation = string.Format("{0}\\{1}\\{2}.mdb", getLogFile, "DB", taskDetails.TenantName);
                Valuestore.SqliteDbLocation = string.Format("{0}\\{1}\\{2}.sqlite", getLogFile, "DB", taskDetails.TenantName);
                Valuestore.TenantName = taskDetails.TenantName;
                ReportTableManager tR = new ReportTableManager();

                string dbNameToConnect = Common.GetReportDataBaseName(Valuestore.TenantName, string.Empty);

                // If the database cannot be opened, nothing is collected, exported or mailed, and
                // the run is recorded as failed.
                if (Common.OpenSQLConnection(SqlServerName, SqlUserName, SqlPassword, this.SqlAthentication, dbNameToConnect, out connection, out oledbconn, out sqliteConn, DBType, string.Empty, Valuestore.accessdblocation))
                {
                    // One timestamp for the whole run, in the current culture's format. GetData
                    // and every collector in CollectTeamsData receive Valuestore.Timestamp, so all
                    // rows written in this run carry the same value.
                    Valuestore.Timestamp = DateTime.Now.ToString();
                    // To get a list of Tables associated with Report
                    List<String> LIST;
                    // The shared ReportTableManager list decides which tables are checked and
                    // created here. CollectTeamsData picks its collectors from this class's own
                    // GetTableNames.
                    ReportTableManager.GetTableNames(ReportId, ReportCategory, ReportName, out LIST);

                    // To check whether the Tables are present in the database.
                    // If they are not present , it is created
                    foreach (string l in LIST)
                    {
                        tR.CheckAndCreateTable(l, connection, oledbconn, sqliteConn, DBType, string.Empty);
                    }

                    // To get values for the selected Report
                    tR.GetData(Valuestore.TenantName, Valuestore.Url, UserName, Password, SqlServerName, SqlUserName, SqlPassword, this.SqlAthentication, DBType, ReportId, ReportCategory, ReportName, AllMailbox, SpecificMailbox, RecipientCollection, ItemSearchFilterCollection, Valuestore.dicProxy, ReportTypeValue, StartDate, EndDate, Valuestore.Timestamp, ImportedCsvFileName, ExportedCsvFileName, LicensePlanName, CurrentLocation, lstLicensePlans, dicLicenseplans, SendAsPermission, FullAccessPermission);

                    if (this.InvokeRequired)
                    {
                        this.Invoke(new MethodInvoker(delegate
                        {
                            lblStatus.Text = "Collecting report data...";
                            progressBar1.Style = ProgressBarStyle.Marquee;
                        }));
                    }
                    else
                    {
                        lblStatus.Text = "Collecting report data...";
                        progressBar1.Style = ProgressBarStyle.Marquee;
                    }
                    
                    // Runs the PowerShell collection into the report tables. It opens its own
                    // database connection and replaces connection, oledbconn and sqliteConn with
                    // it.
                    CollectTeamsData();

                    ReportGridLoader objVisual = new ReportGridLoader();

                    // The grid table built here is the only source for both the export and the
                    // mail below.
                    DataTable ACLSource = objVisual.LoadGrid();

                    // For the two mailbox access reports, ESMA1 and EMNO1, the table is rebuilt
                    // from its default view; DataView.ToTable returns a new table with the view's
                    // sort and filter applied.
                    if (Valuestore.ReportId == "ESMA1" || Valuestore.ReportId == "EMNO1")
                    {
                        ACLSource = ACLSource.DefaultView.ToTable();
                    }

                    if (Valuestore.ReportId == "ESMA1" || Valuestore.ReportId == "EMNO1")
                    {
                        ACLSource = ACLSource.DefaultView.ToTable();
                    }


                    DataView view1 = new DataView(ACLSource);
                    // The loop below walks the columns of a separate table from view1, not of
                    // ExportSource, so removing columns from ExportSource does not change the
                    // collection being enumerated.
                    DataTable ExportSource = view1.ToTable().Copy();

                    if (lstSelectedColumns1.Count > 0)
                    {
                        foreach (DataColumn col in view1.ToTable().Columns)
                        {
                            // Column names may contain ||, which the selection list writes as -. A
                            // column Team||Owner is kept when the list holds Team-Owner and
                            // removed when it does not.
                            if (!lstSelectedColumns1.Contains(col.ColumnName.Replace("||", "-")))
                            {
                                ExportSource.Columns.Remove(col.ColumnName);
                            }
                        }
                    }
                    // Export runs before mail, and both use the same filtered ExportSource.
                    // ExportReportData catches its own exceptions, so mailing still follows a
                    // failed export.
                    if (taskDetails.ExportChecked)
                    {
                        if (this.InvokeRequired)
                        {
                            this.Invoke(new MethodInvoker(delegate
                            {
                                lblStatus.Text = "Exporting report data...";
                                progressBar1.Style = ProgressBarStyle.Marquee;
                            }));
                        }
                        else
                        {
                            lblStatus.Text = "Exporting report data...";
                            progressBar1.Style = ProgressBarStyle.Marquee;
                        }
                        this.ExportReportData(ExportSource);
                    }
                    if (taskDetails.EmailChecked)
                    {
                        this.MailReportData(ExportSource);
                    }
                }
                else
                {
                    reportFailed = true;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "getinfofortabs", ex.Message);
                reportFailed = true;
            }
        }

        /// <summary>
        /// Mails the filtered table through ReportMailer, using the SMTP server, sender,
        /// recipients, subject, body, attachment format and compression from the task file. It has
        /// no try block; an exception here reaches GetInfoForTabs, which logs it and marks the run
        /// failed.
        /// </summary>
        private void MailReportData(DataTable dataTable)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(delegate
                {
                    lblStatus.Text = "Mailing report data...";
                    progressBar1.Style = ProgressBarStyle.Marquee;
                }));
            }
            else
            {
                lblStatus.Text = "Mailing report data...";
                progressBar1.Style = ProgressBarStyle.Marquee;
            }
            ReportMailer mailer = new ReportMailer();
            bool blnCompressed = taskDetails.EmailCompressChecked;
            bool isTrialSplitFiles = false;
            // Re-runs the license evaluation, which refreshes the SPProduct globals before the
            // split-file decision.
            this.CheckEval(false, "Microsoft Teams Reports" , "1.1");
            // Split files are requested only when Valuestore.gVssEvalType equals
            // EvalTimeNotExpired; every other value sends the table in one piece.
            if (Valuestore.gVssEvalType == Valuestore.VSSEvalType.EvalTimeNotExpired)
            {
                isTrialSplitFiles = true;
            }
            else
            {
                isTrialSplitFiles = false;
            }
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(delegate
                {
                    lblStatus.Text = "Sending E-mail...";
                }));
            }
            else
            {
                lblStatus.Text = "Sending E-mail...";
            }
            // The mailer logs its own errors and only returns false.
            if (!mailer.ExporttoLocal(dataTable, taskDetails.EmailAttachmentFormat, taskDetails.EmailFrom, taskDetails.EmailTo, taskDetails.EmailSubject, taskDetails.EmailBodyText, taskDetails.EmailAttachmentFormat, taskDetails.SmtpServer, blnCompressed, taskDetails.ReportHeader, isTrialSplitFiles))
            {
                reportFailed = true;
            }
        }
        /// <summary>
        /// Writes the filtered table to the task's ExportPath through ReportExporter. Any
        /// exception, including a null OverwriteConditions, is logged under btnOk_Click and marks
        /// the run failed.
        /// </summary>
        private void ExportReportData(DataTable ExportSource)
        {
            try
            {
                ReportExporter exporter = new ReportExporter();

                // Case-insensitive test: Overwrite or OVERWRITE selects
                // OverwriteCondition.overwrite, and any other text, including an empty string,
                // selects rename.
                OverwriteCondition overwriteCondition = taskDetails.OverwriteConditions.ToLower() == "overwrite" ? OverwriteCondition.overwrite : OverwriteCondition.rename;
                bool isTrialSplitFiles = false;
                this.CheckEval(false, "Microsoft Teams Reports", "1.1");
                // As in MailReportData, split files are requested only when
                // Valuestore.gVssEvalType is EvalTimeNotExpired.
                if (Valuestore.gVssEvalType == Valuestore.VSSEvalType.EvalTimeNotExpired)
                {
                    isTrialSplitFiles = true;
                }
                else
                {
                    isTrialSplitFiles = false;
                }
                // Tested again although GetInfoForTabs already checked ExportChecked, so the
                // method does nothing for a task without export.
                if (taskDetails.ExportChecked)
                {                    
                    if (this.InvokeRequired)
                    {
                        this.Invoke(new MethodInvoker(delegate
                        {
                            lblStatus.Text = "Exporting to local drive...";
                        }));
                    }
                    else
                    {
                        lblStatus.Text = "Exporting to local drive...";
                    }
                    exporter.ExporttoLocal(ExportSource, taskDetails.ExportPath, overwriteCondition, taskDetails.ReportHeader, isTrialSplitFiles, string.Empty);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "btnOk_Click", ex.Message);
                reportFailed = true;
            }
        }

        /// <summary>
        /// Static setter for this class's report statics. CollectTeamsData opens its connection
        /// with the statics TenantName, SqlAuthentication and accessdblocation and reads
        /// AllMailboxes and dicProxy, and within this class those are assigned only here. Most of
        /// the other values are only forwarded to GetData.
        /// </summary>
        public static void GetParameters(string TntName,  string url, string UserNme, string Pwd, string SqlServerNme, string SqlUserNme, string SqlPwd, short SqlAuthen, short AccssDbtype, string AccDbloc,  string ReptId, string ReptCategory, string ReptName, bool AllMbxs, bool SpecificMbxs, Dictionary<string, string[]> RecipientColl, Microsoft.Exchange.WebServices.Data.SearchFilter.SearchFilterCollection ItmSearchFilterCollection, Dictionary<short, string[]> dicPrxy, string OthReportTypeValue, DateTime OthStartDate, DateTime OthEndDate, string Tmstmp, string ImpCsvFileName, string ExpCsvFileName, string LinsePlnName, string CurntLocation,List<string> lstLinsePlan, Dictionary<int, string[]> dicLicnseplns,bool SendAsPerm,bool FullAccessPerm )
        {
            TenantName = TntName;
            
            UserName = UserNme;
            Password = Pwd;
            Url = url;
            
            SqlServerName = SqlServerNme;
            SqlUserName = SqlUserNme;
            SqlPassword = SqlPwd;
            SqlAuthentication = SqlAuthen;
            ReportId = ReptId;
            ReportCategory = ReptCategory;
            ReportName = ReptName;
            AllMailboxes = AllMbxs;
            accessdblocation = AccDbloc;
            DBType = AccssDbtype;
            SpecificMailboxes = SpecificMbxs;
            RecipientCollection = RecipientColl;
            ItemSearchFilterCollection = ItmSearchFilterCollection;
            dicProxy = dicPrxy;
            ReportTypeValue= OthReportTypeValue;
            StartDate = OthStartDate;
            EndDate = OthEndDate;
            Timestamp = Tmstmp;
            ImportedCsvFileName = ImpCsvFileName;
            ExportedCsvFileName = ExpCsvFileName;
            LicensePlanName = LinsePlnName;
            CurrentLocation = CurntLocation;
            lstLicensePlans = lstLinsePlan;
            dicLicenseplans = dicLicnseplns;
            SendAsPermission = SendAsPerm;
            FullAccessPermission = FullAccessPerm;
        }

        /// <summary>
        /// Connects to the tenant over a PowerShell runspace. For each table of the report, it
        /// starts a new session index and runs the matching collector, which writes rows stamped
        /// with Valuestore.Timestamp. Credentials come from the task user's stored profile.
        /// Failures are logged and mark the run failed, and the runspace is released in finally
        /// unless MFA is in use.
        /// </summary>
        private void CollectTeamsData()
        {
            blnCancel = false;

            NormeBex.Sample vmmsmailBuilder;


            try
            {
                
                vmmsmailBuilder = new NormeBex.Sample();               
                if (this.InvokeRequired)
                {
                    this.Invoke(new MethodInvoker(delegate
                    {
                        lblStatus.Text = "Processing...";
                        progressBar1.Style = ProgressBarStyle.Marquee;
                    }));
                }
                else
                {
                    lblStatus.Text = "Processing...";
                    progressBar1.Style = ProgressBarStyle.Marquee;
                }

                UserName = taskDetails.UserName;
                // Takes the password stored for the task file's user, replacing the one
                // GetTenantDetails found. GetData, run earlier, still received the earlier value.
                Password = new ProfileManager().GetNetworkCredential(UserName).Password;

                // Pushed back into Valuestore because every collector below takes
                // Valuestore.UserName and Valuestore.Password, not the statics.
                Valuestore.UserName = UserName;
                Valuestore.Password = Password;

                // Fixed remote PowerShell endpoint for the password sign-in. It replaces any Url
                // set by GetParameters; GetData earlier received Valuestore.Url instead.
                Url = "https://outlook.office365.com/powershell-liveid/";

                string dbNameToConnect = Common.GetReportDataBaseName(TenantName, string.Empty);

                // A second connection, opened with the static settings; it overwrites the fields
                // GetInfoForTabs filled. When it cannot be opened, the method collects nothing and
                // does not set reportFailed.
                if (Common.OpenSQLConnection(SqlServerName, SqlUserName, SqlPassword, SqlAuthentication, dbNameToConnect, out connection, out oledbconn,out sqliteConn, DBType, string.Empty, accessdblocation))
                {

                    //To Connect Tenant
                    if (!Valuestore.UseMFA)
                    {
                        // Password sign-in. The runspace returned by OpenRunspace is opened here
                        // if it comes back in the Closed state.
                        Common.OpenRunspace(UserName, Password, Url, out runspace, connectionInfo, string.Empty);

                        if (runspace.RunspaceStateInfo.State == RunspaceState.Closed)
                        {
                            runspace.Open();
                        }
                    }
                    else
                    {

                        string responseval = string.Empty;

                        // An MFA run creates one runspace per process and keeps it in
                        // Valuestore.RegularRunspace, so later runs do not prompt again. A
                        // closed one is replaced by a new connection.
                        if (Valuestore.RegularRunspace == null)
                        {
                            Common.ConnectToMFA(ref responseval, out runspace, string.Empty);
                            Valuestore.RegularRunspace = runspace;
                        }
                        else
                        {
                            runspace = Valuestore.RegularRunspace;

                            if (runspace.RunspaceStateInfo.State == RunspaceState.Closed)
                            {
                                Common.ConnectToMFA(ref responseval, out runspace, string.Empty);
                                Valuestore.RegularRunspace = runspace;
                            }
                        }
                    }
                    
                    // Only when the static AllMailboxes is true does the builder enumerate every
                    // recipient into RecipientCollection, using dicProxy. TeamsReportSettingsFill
                    // sets the instance flags, not this one.
                    if (AllMailboxes == true)
                    {
                        if (this.InvokeRequired)
                        {
                            this.Invoke(new MethodInvoker(delegate
                            {
                                lblStatus.Text = "Enumerating all recipients...";
                            }));
                        }
                        else
                        {
                            lblStatus.Text = "Enumerating all recipients...";
                        }
                        
                        vmmsmailBuilder.EnumerateRecipients(UserName, Password,  runspace, out RecipientCollection, ReportCategory,dicProxy);                        
                    }

                    if (this.InvokeRequired)
                    {
                        this.Invoke(new MethodInvoker(delegate
                        {
                            progressBar1.Style = ProgressBarStyle.Marquee;
                            lblStatus.Text = "Collecting report data...";
                        }));
                    }
                    else
                    {
                        progressBar1.Style = ProgressBarStyle.Marquee;
                        lblStatus.Text = "Collecting report data...";
                    }

                    // Example: category lstteams with id LstTeamChannels gives the single table
                    // TeamsChannelsGeneral_1, which selects GetTeamsChannelsInfo below.
                    var tables = GetTableNames(ReportId, ReportCategory , ReportName);

                    foreach (string tablename in tables)
                    {

                        if (!reportTask.IsCanceled)
                        {
                            // A new session of the table, so the report's latest-session filter keeps this run's rows only.
                            NormeBex.Sample.GetSessionIndex(tablename, this.connection, this.oledbconn, this.sqliteConn, Valuestore.DBType);
                            // Table names are compared exactly. A name with no branch here, such
                            // as any mailbox table, gets a new session index but no collector runs
                            // for it.
                            if (tablename == "TeamsGeneral")
                            {
                                vmmsmailBuilder.GetTeamsInfo(Valuestore.UserName, Valuestore.Password,  tablename, runspace, this.connection, this.oledbconn, this.sqliteConn, Valuestore.DBType, Valuestore.Timestamp, Valuestore.dicProxy);
                            }
                            else if(tablename == "TeamsDeletedGeneral")
                            {
                                vmmsmailBuilder.GetTeamsDeletedInfo(Valuestore.UserName, Valuestore.Password, tablename, runspace, this.connection, this.oledbconn, this.sqliteConn, Valuestore.DBType, Valuestore.Timestamp, Valuestore.dicProxy);
                            }
                            else if (tablename == "TeamsUsers")
                            {
                                vmmsmailBuilder.GetTeamsUsers(Valuestore.UserName, Valuestore.Password, tablename, runspace, this.connection, this.oledbconn, this.sqliteConn, Valuestore.DBType, Valuestore.Timestamp, Valuestore.dicProxy);
                            }
                            else if (tablename == "TeamsUserMembership")
                            {
                                vmmsmailBuilder.GetTeamsUserMembership(Valuestore.UserName, Valuestore.Password, tablename, runspace, this.connection, this.oledbconn, this.sqliteConn, Valuestore.DBType, Valuestore.Timestamp, Valuestore.dicProxy);
                            }
                            else if (tablename == "TeamMembersGeneral")
                            {
                                vmmsmailBuilder.GetTeamMembersInfo(Valuestore.UserName, Valuestore.Password, tablename, runspace, this.connection, this.oledbconn, this.sqliteConn, Valuestore.DBType, Valuestore.Timestamp, Valuestore.dicProxy);
                            }
                            else if (tablename == "TeamExternalMembers")
                            {
                                vmmsmailBuilder.GetExternalTeamMembersInfo(Valuestore.UserName, Valuestore.Password, tablename, runspace, this.connection, this.oledbconn, this.sqliteConn, Valuestore.DBType, Valuestore.Timestamp, Valuestore.dicProxy);
                            }
                            else if (tablename == "TeamExternalOwners")
                            {
                                vmmsmailBuilder.GetExternalTeamOwnersInfo(Valuestore.UserName, Valuestore.Password, tablename, runspace, this.connection, this.oledbconn, this.sqliteConn, Valuestore.DBType, Valuestore.Timestamp, Valuestore.dicProxy);
                            }
                            else if (tablename == "TeamsOwnersGeneral_1")
                            {
                                vmmsmailBuilder.GetTeamsOwnersInfo(Valuestore.UserName, Valuestore.Password, tablename, runspace, this.connection, this.oledbconn, this.sqliteConn, Valuestore.DBType, Valuestore.Timestamp, Valuestore.dicProxy);
                            }
                            else if (tablename == "TeamsOwnersNotMembersGeneral")
                            {
                                vmmsmailBuilder.GetTeamsOwnersNotMembersInfo(Valuestore.UserName, Valuestore.Password, tablename, runspace, this.connection, this.oledbconn, this.sqliteConn, Valuestore.DBType, Valuestore.Timestamp, Valuestore.dicProxy);
                            }
                            else if (tablename == "TeamsChannelsGeneral_1")
                            {
                                vmmsmailBuilder.GetTeamsChannelsInfo(Valuestore.UserName, Valuestore.Password, tablename, runspace, this.connection, this.oledbconn, this.sqliteConn, Valuestore.DBType, Valuestore.Timestamp, Valuestore.dicProxy);
                            }
                            else if (tablename == "TeamsMeetingsGeneral_1")
                            {
                                vmmsmailBuilder.GetTeamsMeetingsInfo(Valuestore.UserName, Valuestore.Password, tablename, runspace, this.connection, this.oledbconn, this.sqliteConn, Valuestore.DBType, Valuestore.Timestamp, Valuestore.dicProxy);
                            }
                            else if (tablename == "TeamsApplicationsGeneral")
                            {
                                vmmsmailBuilder.GetTeamsApplicationsInfo(Valuestore.UserName, Valuestore.Password, tablename, runspace, this.connection, this.oledbconn, this.sqliteConn, Valuestore.DBType, Valuestore.Timestamp, Valuestore.dicProxy);
                            }
                            else if (tablename == "TeamsTabsGeneral")
                            {
                                vmmsmailBuilder.GetTeamsTabsInfo(Valuestore.UserName, Valuestore.Password, tablename, runspace, this.connection, this.oledbconn, this.sqliteConn, Valuestore.DBType, Valuestore.Timestamp, Valuestore.dicProxy);
                            }
                        }


                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GetAllRecipientsInfo()", ex.Message);
                reportFailed = true;
            }
            finally
            {

                try
                {
                    vmmsmailBuilder = null;
                }
                catch (Exception) { }

                try
                {
                    // Under MFA the runspace stays open in Valuestore.RegularRunspace for the next
                    // run. Otherwise it is disposed and dropped. When it was never created, the
                    // resulting null reference ends in the empty catch.
                    if (!Valuestore.UseMFA)
                    {
                        runspace.Dispose();
                        runspace.Close();
                        runspace = null;
                    }
                }
                catch (Exception) { }
            }

        }

        /// <summary>
        /// Maps a report category and id to the names of the report's tables. Several categories
        /// accept more than one spelling. The category tests are separate ifs with exact,
        /// case-sensitive comparisons, so any category or id not listed returns an empty list, and
        /// CollectTeamsData then collects nothing.
        /// </summary>
        public List<string> GetTableNames(string ReportId, string ReportCategory, string ReportName)
        {
            List<String> list = new List<string>();

            // Mailbox family: MB4 to MB9 share the general and quota tables, and MB11 to MB13 and
            // MB16 use the quota table alone.
            if (ReportCategory == "Mailbox" || ReportCategory == "mailbox1")
            {
                switch (ReportId)
                {
                    case "MB1":
                    case "MB2":
                        list.Add("MailboxGeneral");
                        break;
                    case "MB3":
                        list.Add("MailboxGeneral");
                        list.Add("MailboxEmail");
                        break;
                    case "MB4":
                    case "MB5":
                    case "MB6":
                    case "MB7":
                    case "MB8":
                    case "MB9":
                        list.Add("MailboxGeneral");
                        list.Add("MailboxQuota");
                        break;
                    case "MB10":
                        list.Add("MailboxGeneral");
                        list.Add("MailboxPermission");
                        break;
                    case "MB11":
                    case "MB12":
                    case "MB13":
                        list.Add("MailboxQuota");
                        break;
                    case "MB14":
                        list.Add("MailboxGeneral");
                        list.Add("MailboxQuota");
                        list.Add("MailboxSize");
                        break;
                    case "MB15":
                        list.Add("MailboxGeneral");
                        list.Add("MailboxFolderSecurity");
                        break;
                    case "MB16":
                        list.Add("MailboxQuota");
                        break;
                    case "MB17":
                        list.Add("MailboxGeneral");
                        list.Add("MailboxFolderProperties");
                        break;
                    case "MB18":
                        list.Add("MailboxGeneral");
                        list.Add("MailboxFolderAttachment");
                        break;
                    case "MB19":
                        list.Add("MailboxGeneral");
                        list.Add("MailboxSize");
                        break;
                    case "MB20":
                        list.Add("MailboxGeneral");
                        list.Add("InactiveMailboxes");
                        break;
                    case "MBL20":
                        list.Add("MailboxLastLogon");
                        break;
                    default:
                        break;
                }
            }

            if (ReportCategory == "MailUser" || ReportCategory == "users1")
            {
                switch (ReportId)
                {
                    case "MU1":
                    case "MU2":
                        list.Add("MailUserGeneral");
                        break;
                    case "MU4":
                    case "MU5":
                    case "MU6":
                        list.Add("MailUserGeneral");
                        list.Add("MailUserExSettings");
                        break;
                    case "MU7":
                        list.Add("MailUserExSettings");
                        break;
                    case "MU3":
                        list.Add("MailUserGeneral");
                        list.Add("MailUserEmail");
                        break;

                    default:
                        break;
                }
            }

            // Mail item reports pair the general mailbox table with a per-kind item table, except
            // MI12 and MI13, which use a details table only.
            if (ReportCategory == "MailItem" || ReportCategory == "mailitem1")
            {
                switch (ReportId)
                {
                    case "MI1":
                        list.Add("MailboxGeneral");
                        list.Add("ReadMailItem");
                        break;
                    case "MI2":
                        list.Add("MailboxGeneral");
                        list.Add("UnreadMailItem");
                        break;
                    case "MI3":
                        list.Add("MailboxGeneral");
                        list.Add("DeletedMailItem");
                        break;
                    case "DMI3":
                        list.Add("MailboxGeneral");
                        list.Add("RecoverDeletedMailItem");
                        break;
                    case "MI4":
                        list.Add("MailboxGeneral");
                        list.Add("HighMailItem");
                        break;
                    case "MI5":
                        list.Add("MailboxGeneral");
                        list.Add("LowMailItem");
                        break;
                    case "MI6":
                        list.Add("MailboxGeneral");
                        list.Add("JunkMailItem");
                        break;
                    case "MI7":
                        list.Add("MailboxGeneral");
                        list.Add("ExternalInboxItem1");
                        break;
                    case "MI8":
                        list.Add("MailboxGeneral");
                        list.Add("ExternalSentItem1");
                        break;
                    case "MI9":
                        list.Add("MailboxGeneral");
                        list.Add("MailItemSummary");
                        break;
                    case "MI10":
                        list.Add("MailboxGeneral");
                        list.Add("MailSendAs");
                        break;
                    case "MI12":
                    case "MI13":
                        list.Add("MailItemDetails_2");
                        break;

                    default:
                        break;
                }
            }

            if (ReportCategory == "DistributionGroup" || ReportCategory == "groups1")
            {
                switch (ReportId)
                {
                    case "DG1":
                    case "DG2":
                    case "DG4":
                    case "DG5":
                    case "DG6":
                    case "DG7":
                    case "DG9":
                        list.Add("DistributionGroupGeneral");
                        break;
                    case "DG3":
                        list.Add("DistributionGroupEmail");
                        break;
                    case "DG8":
                        list.Add("DistributionGroupGeneral");
                        list.Add("DistributionGroupMember");
                        break;

                    default:
                        break;
                }
            }
            if (ReportCategory == "MailContact" || ReportCategory == "contacts1")
            {
                switch (ReportId)
                {
                    case "MC1":
                    case "MC2":
                    case "MC4":
                    case "MC5":
                    case "MC6":
                    case "MC7":
                        list.Add("MailContactGeneral");
                        break;
                    case "MC3":
                        list.Add("MailContactEmail");
                        break;
                    default:
                        break;
                }
            }

            if (ReportCategory == "PublicFolder" || ReportCategory == "publicfolders1")
            {
                switch (ReportId)
                {
                    case "PF1":
                    case "PF2":
                    case "PF5":
                    case "PF6":
                    case "PF7":
                    case "PF8":
                        list.Add("PublicFolderGeneral");
                        break;
                    case "PF3":
                        list.Add("PublicFolderEmail");
                        break;
                    case "PF4":
                        list.Add("PublicFolderGeneral");
                        list.Add("PublicFolderQuota");
                        break;
                    case "PF9":
                        list.Add("PublicFolderGeneral");
                        list.Add("PublicFolderPermission");
                        break;
                    case "PF10":
                    case "PF11":
                        list.Add("PublicFolderGeneral");
                        list.Add("PublicFolderSize");
                        break;
                    case "PF12":
                        list.Add("PublicFolderQuota");
                        break;
                    default:
                        break;
                }
            }

            if (ReportCategory == "Other" || ReportCategory == "mailboxstats1")
            {
                switch (ReportId)
                {
                    case "OT1":
                        list.Add("OtherMailboxActivity");
                        break;
                    case "OT2":
                        list.Add("OtherGroupActivity");
                        break;
                    case "OT3":
                        list.Add("OtherMailboxUsage");
                        break;
                    case "OT4":
                        list.Add("OtherMailboxDetailUsage");
                        break;
                    default:
                        break;
                }
            }
            // Three category spellings share one switch, and each license id maps to exactly one
            // table.
            if (ReportCategory == "License" || ReportCategory == "license1" || ReportCategory == "license2")
            {
                switch (ReportId)
                {
                    case "L1":
                        list.Add("LicenseinfoOrganization_1");
                        break;
                    case "L2":
                        list.Add("LicenseinfoUsers_2");
                        break;
                    case "L3":
                        list.Add("LicenseinfoUsersByLicense_1");
                        break;
                    case "L4":
                        list.Add("LicenseCountbyLicenseType_1");
                        break;
                    default:
                        break;
                }
            }

            // The four Teams category names share one switch. Most reports answer to both an id
            // ending in LstBoxItem and a Lst id: TeamMembersLstBoxItem and LstTeamsMembers both
            // give TeamMembersGeneral.
            if (ReportCategory == "lstteams" || ReportCategory == "lstteamsSecurity" || ReportCategory == "TeamsGeneralInformation" || ReportCategory == "TeamsSecurityReports")
            {
                switch (ReportId)
                {
                    case "TeamsLstBoxItem":
                    case "LstTeams":
                        list.Add("TeamsGeneral");
                        break;

                    case "TeamsDeletedLstBoxItem":
                    case "LstDeletedTeams":
                        list.Add("TeamsDeletedGeneral");
                        break;

                    case "TeamMembersLstBoxItem":
                    case "LstTeamsMembers":
                        list.Add("TeamMembersGeneral");
                        break;

                    case "TeamsOwnersLstBoxItem":
                    case "LstTeamOwners":
                        list.Add("TeamsOwnersGeneral_1");
                        break;

                    case "TeamsUserMembershipLstBoxItem":
                    case "LstMembership":
                        list.Add("TeamsUserMembership");
                        break;

                    // TeamsUsers is both an id and the table name it maps to.
                    case "TeamsUsers":
                    case "LstEnabledTeams":
                        list.Add("TeamsUsers");
                        break;

                    case "TeamsChannelsLstBoxItem":
                    case "LstTeamChannels":
                        list.Add("TeamsChannelsGeneral_1");
                        break;

                    case "TeamExternalMembersLstBoxItem":
                    case "LstExternalMembers":
                        list.Add("TeamExternalMembers");
                        break;

                    case "TeamExternalOwnersLstBoxItem":
                    case "LstExternalOwners":
                        list.Add("TeamExternalOwners");
                        break;

                    // Owners who are not members have only the Lst id.
                    case "LstOwnersNotMember":
                        list.Add("TeamsOwnersNotMembersGeneral");
                        break;

                    case "TeamsMeetingsLstBoxItem":
                    case "LstMeetings":
                        list.Add("TeamsMeetingsGeneral_1");
                        break;

                    case "TeamsApplicationsLstBoxItem":
                    case "LstTeamApps":
                        list.Add("TeamsApplicationsGeneral");
                        break;

                    case "TeamsTabsLstBoxItem":
                    case "LstChannelTabs":
                        list.Add("TeamsTabsGeneral");
                        break;

                    default:
                        break;
                }
            }

            if (ReportCategory == "Bulk Users")
            {
                switch (ReportId)
                {
                    case "BU1":
                        list.Add("BulkUsers");
                        break;

                    default:
                        break;
                }
            }

            if (ReportCategory == "Shared Mailbox")
            {
                switch (ReportId)
                {
                    case "SM1":
                        list.Add("SharedMailbox");
                        break;

                    default:
                        break;
                }
            }

            if (ReportCategory == "Mailbox Permissions")
            {
                switch (ReportId)
                {
                    case "MP1":
                        list.Add("SetMailboxPermission");
                        break;

                    default:
                        break;
                }
            }

            if (ReportCategory == "Mailbox Folder Permissions")
            {
                switch (ReportId)
                {
                    case "MF1":
                        list.Add("SetMailboxFolderPermission");
                        break;

                    default:
                        break;
                }
            }

            if (ReportCategory == "Migrate Permissions")
            {
                switch (ReportId)
                {
                    case "MGP1":
                        list.Add("SetMigratePermission");
                        break;

                    default:
                        break;
                }
            }

            // These are the two ids whose grid GetInfoForTabs rebuilds from its default view.
            if (ReportCategory == "SecurityImpactReport")
            {
                switch (ReportId)
                {
                    case "EMNO1":
                        list.Add("NonOwnerMailboxAccessReport_1");
                        break;

                    case "ESMA1":
                        list.Add("SharedMailboxAccessReport_1");
                        break;
                    default:
                        break;
                }
            }


            return list;
        }

        /// <summary>
        /// Shows the stopwatch as days.hours:minutes:seconds with at least two digits per part: 1
        /// day, 2 h, 3 min and 4 s read 01.02:03:04. Once the stopwatch stops, the label keeps its
        /// last value.
        /// </summary>
        private void elapsedTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                if (elapsedWatch.IsRunning)
                {
                    TimeSpan ts = elapsedWatch.Elapsed;

                    elapsedTimeValue.Text = String.Format("{0:00}.{1:00}:{2:00}:{3:00}",
                        ts.Days, ts.Hours, ts.Minutes, ts.Seconds);
                }
            }
            catch (Exception ex)
            {
                // A failed update blanks the label and logs the error; the timer keeps ticking.
                elapsedTimeValue.Text = string.Empty;
                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "ElapsedTimer_Tick", ex.Message);
            }
        }

        /// <summary>
        /// Set in the Load handler: true when the Teams records limit is non-zero.
        /// </summary>
        private static bool limitReport = false;

        /// <summary>
        /// Stop button: records Report Canceled in TaskHistory.xml and closes the form. endTime is
        /// still empty unless ScheduleTeamsTaskRunner has already run, so the row's EndTime is
        /// usually empty.
        /// </summary>
        private void btnEndTask_Click(object sender, EventArgs e)
        {
            try
            {
                this.WriteTaskSettings("Report Canceled");
                if (this.InvokeRequired)
                {
                    this.Invoke(new MethodInvoker(delegate
                    {
                        lblStatus.Text = "Cancelling, Please wait...";
                        btnEndTask.Enabled = false;
                    }));
                }
                else
                {
                    lblStatus.Text = "Cancelling, Please wait...";
                    btnEndTask.Enabled = false;
                }
                this.Close();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "btnEndTask_Click", ex.Message);
            }
        }
        public static Dictionary<string, string[]> RecipientCollectionCancel;

        public static List<RecipientsName> lstRecipientsDetails = new List<RecipientsName>();
        public static List<AttachmentFileName> lstAttachmentfileDetails = new List<AttachmentFileName>();
        public static List<string> TablenameRspTimeSummay = new List<string>();
        public static string PreviousReportType = string.Empty;

        /// <summary>
        /// Static field. The foreach in CollectTeamsData declares its own tablename local, which
        /// hides this field inside that loop.
        /// </summary>
        public static string tablename = string.Empty;

        /// <summary>
        /// Writes one TaskHistory row (task name, start time, end time, result) as TaskHistory.xml
        /// into &lt;data root&gt;\Task History\TeamsReports\&lt;task&gt;\&lt;runTimestamp&gt;, the
        /// folder LoadXmlDetails created as logFolder. With several AppdataFolder elements, the
        /// file is written under each Location. Errors are only logged.
        /// </summary>
        private void WriteTaskSettings(string status)
        {
            try
            {
                
                DataTable dataTable = new DataTable("TaskHistory");
                DataRow row = dataTable.NewRow();
                dataTable.Columns.Add("TaskName");
                dataTable.Columns.Add("StartTime");
                dataTable.Columns.Add("EndTime");
                dataTable.Columns.Add("TaskResult");
                row["TaskName"] = _TaskName;
                row["StartTime"] = this.startTime;
                row["EndTime"] = this.endTime;
                row["TaskResult"] = status;
                dataTable.Rows.Add(row);
                dataTable.AcceptChanges();

                string path = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                string filename = string.Format("{0}\\settings.xml", path);
                // Without settings.xml, the file goes under the all-users Documents suite folder,
                // mirroring the log folder rule in LoadXmlDetails.
                if (!File.Exists(filename))
                {
                    // if settings file is not exists
                    dataTable.WriteXml(string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}\\{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task History", "TeamsReports", _TaskName, runTimestamp, "TaskHistory.xml"));
                }
                else
                {
                    XDocument document = XDocument.Load(filename);
                    foreach (XElement element in document.Descendants("AppdataFolder"))
                    {
                        try
                        {
                            // WriteXml replaces any file with this name. runTimestamp is part of
                            // the folder, so each run writes its own file, and the Stop button
                            // followed by the normal finish write to the same one.
                            dataTable.WriteXml(string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}", element.Element("Location").Value, "Task History", "TeamsReports", _TaskName, runTimestamp, "TaskHistory.xml"));
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "AppDataFolderRead", ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "WriteTaskSettings", ex.Message);
            }
        }
        /// <summary>
        /// Disposes the designer's components container, which owns ElapsedTimer, then the form
        /// itself.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TeamsTaskRunner));
            this.ElapsedTimer = new System.Windows.Forms.Timer(this.components);
            this.lblStatus = new System.Windows.Forms.Label();
            this.lblStatusInformation = new System.Windows.Forms.Label();
            this.lbltask = new System.Windows.Forms.Label();
            this.lblTaskDestination = new System.Windows.Forms.Label();
            this.lblTaskSrc = new System.Windows.Forms.Label();
            this.lblCOpyCurrentProgress = new System.Windows.Forms.Label();
            this.elapsedTimeCaption = new System.Windows.Forms.Label();
            this.elapsedTimeValue = new System.Windows.Forms.Label();
            this.btnEndTask = new System.Windows.Forms.Button();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.lblOverallProgress = new System.Windows.Forms.Label();
            this.panel3 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.lblTaskSrcVal = new System.Windows.Forms.Label();
            this.txtTaskValue = new System.Windows.Forms.TextBox();
            this.lblTaskName = new System.Windows.Forms.Label();
            this.lblDateTimeVal = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // ElapsedTimer
            // 
            this.ElapsedTimer.Tick += new System.EventHandler(this.elapsedTimer_Tick);
            // 
            // lblStatus
            // 
            this.lblStatus.AutoSize = true;
            this.lblStatus.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblStatus.Location = new System.Drawing.Point(121, 56);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(70, 13);
            this.lblStatus.TabIndex = 9;
            this.lblStatus.Text = "Processing...";
            // 
            // lblStatusInformation
            // 
            this.lblStatusInformation.AutoSize = true;
            this.lblStatusInformation.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblStatusInformation.Location = new System.Drawing.Point(11, 56);
            this.lblStatusInformation.Name = "lblAction";
            this.lblStatusInformation.Size = new System.Drawing.Size(46, 13);
            this.lblStatusInformation.TabIndex = 2;
            this.lblStatusInformation.Text = "Action:";
            // 
            // lbltask
            // 
            this.lbltask.AutoSize = true;
            this.lbltask.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbltask.Location = new System.Drawing.Point(121, 33);
            this.lbltask.Name = "lblDestProvider";
            this.lbltask.Size = new System.Drawing.Size(34, 13);
            this.lbltask.TabIndex = 8;
            this.lbltask.Text = "Name";
            // 
            // lblTaskDestination
            // 
            this.lblTaskDestination.AutoSize = true;
            this.lblTaskDestination.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTaskDestination.Location = new System.Drawing.Point(11, 33);
            this.lblTaskDestination.Name = "lblTaskDestination";
            this.lblTaskDestination.Size = new System.Drawing.Size(84, 13);
            this.lblTaskDestination.TabIndex = 7;
            this.lblTaskDestination.Text = "Report Name:";
            // 
            // lblTaskSrc
            // 
            this.lblTaskSrc.AutoSize = true;
            this.lblTaskSrc.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTaskSrc.Location = new System.Drawing.Point(121, 9);
            this.lblTaskSrc.Name = "lblSrcProvider";
            this.lblTaskSrc.Size = new System.Drawing.Size(40, 13);
            this.lblTaskSrc.TabIndex = 6;
            this.lblTaskSrc.Text = "Source";
            // 
            // lblCOpyCurrentProgress
            // 
            this.lblCOpyCurrentProgress.AutoSize = true;
            this.lblCOpyCurrentProgress.Location = new System.Drawing.Point(103, 9);
            this.lblCOpyCurrentProgress.Name = "lblCOpyCurrentProgress";
            this.lblCOpyCurrentProgress.Size = new System.Drawing.Size(0, 13);
            this.lblCOpyCurrentProgress.TabIndex = 25;
            // 
            // elapsedTimeCaption
            // 
            this.elapsedTimeCaption.AutoSize = true;
            this.elapsedTimeCaption.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.elapsedTimeCaption.Location = new System.Drawing.Point(15, 62);
            this.elapsedTimeCaption.Name = "ElapsedTimeLabel";
            this.elapsedTimeCaption.Size = new System.Drawing.Size(84, 13);
            this.elapsedTimeCaption.TabIndex = 22;
            this.elapsedTimeCaption.Text = "Elapsed Time:";
            // 
            // elapsedTimeValue
            // 
            this.elapsedTimeValue.AutoSize = true;
            this.elapsedTimeValue.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.elapsedTimeValue.Location = new System.Drawing.Point(103, 62);
            this.elapsedTimeValue.Name = "TimeLabel";
            this.elapsedTimeValue.Size = new System.Drawing.Size(67, 13);
            this.elapsedTimeValue.TabIndex = 21;
            this.elapsedTimeValue.Text = "00.00:00:00";
            // 
            // btnEndTask
            // 
            this.btnEndTask.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnEndTask.Location = new System.Drawing.Point(582, 57);
            this.btnEndTask.Name = "btnEndTask";
            this.btnEndTask.Size = new System.Drawing.Size(75, 23);
            this.btnEndTask.TabIndex = 2;
            this.btnEndTask.Text = "&Stop";
            this.btnEndTask.UseVisualStyleBackColor = true;
            this.btnEndTask.Click += new System.EventHandler(this.btnEndTask_Click);
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(14, 28);
            this.progressBar1.MarqueeAnimationSpeed = 30;
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(643, 23);
            this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.progressBar1.TabIndex = 1;
            // 
            // lblOverallProgress
            // 
            this.lblOverallProgress.AutoSize = true;
            this.lblOverallProgress.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblOverallProgress.Location = new System.Drawing.Point(12, 9);
            this.lblOverallProgress.Name = "lblOverallProgress";
            this.lblOverallProgress.Size = new System.Drawing.Size(77, 13);
            this.lblOverallProgress.TabIndex = 0;
            this.lblOverallProgress.Text = "Processing...";
            // 
            // panel3
            // 
            this.panel3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel3.Controls.Add(this.lblCOpyCurrentProgress);
            this.panel3.Controls.Add(this.elapsedTimeCaption);
            this.panel3.Controls.Add(this.elapsedTimeValue);
            this.panel3.Controls.Add(this.btnEndTask);
            this.panel3.Controls.Add(this.progressBar1);
            this.panel3.Controls.Add(this.lblOverallProgress);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel3.Location = new System.Drawing.Point(0, 87);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(667, 89);
            this.panel3.TabIndex = 10;
            // 
            // panel2
            // 
            this.panel2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel2.Controls.Add(this.panel3);
            this.panel2.Controls.Add(this.lblStatus);
            this.panel2.Controls.Add(this.lblStatusInformation);
            this.panel2.Controls.Add(this.lbltask);
            this.panel2.Controls.Add(this.lblTaskDestination);
            this.panel2.Controls.Add(this.lblTaskSrc);
            this.panel2.Controls.Add(this.lblTaskSrcVal);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 28);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(669, 178);
            this.panel2.TabIndex = 7;
            // 
            // lblTaskSrcVal
            // 
            this.lblTaskSrcVal.AutoSize = true;
            this.lblTaskSrcVal.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTaskSrcVal.Location = new System.Drawing.Point(11, 9);
            this.lblTaskSrcVal.Name = "lblTaskSrc";
            this.lblTaskSrcVal.Size = new System.Drawing.Size(104, 13);
            this.lblTaskSrcVal.TabIndex = 5;
            this.lblTaskSrcVal.Text = "Report Category:";
            // 
            // txtTaskValue
            // 
            this.txtTaskValue.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtTaskValue.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtTaskValue.Location = new System.Drawing.Point(556, 7);
            this.txtTaskValue.Name = "txtTaskValue";
            this.txtTaskValue.ReadOnly = true;
            this.txtTaskValue.Size = new System.Drawing.Size(100, 14);
            this.txtTaskValue.TabIndex = 5;
            // 
            // lblTaskName
            // 
            this.lblTaskName.AutoSize = true;
            this.lblTaskName.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTaskName.Location = new System.Drawing.Point(475, 7);
            this.lblTaskName.Name = "lblTaskName";
            this.lblTaskName.Size = new System.Drawing.Size(72, 13);
            this.lblTaskName.TabIndex = 4;
            this.lblTaskName.Text = "Task Name:";
            // 
            // lblDateTimeVal
            // 
            this.lblDateTimeVal.AutoSize = true;
            this.lblDateTimeVal.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDateTimeVal.Location = new System.Drawing.Point(11, 9);
            this.lblDateTimeVal.Name = "lblDateTime";
            this.lblDateTimeVal.Size = new System.Drawing.Size(89, 13);
            this.lblDateTimeVal.TabIndex = 1;
            this.lblDateTimeVal.Text = "Date and Time";
            // 
            // panel1
            // 
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.txtTaskValue);
            this.panel1.Controls.Add(this.lblTaskName);
            this.panel1.Controls.Add(this.lblDateTimeVal);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(669, 28);
            this.panel1.TabIndex = 6;
            // 
            // TeamsTaskRunner
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(669, 206);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TeamsTaskRunner";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Task Runner - Pelvera Office 365 Management Suite";
            this.Load += new System.EventHandler(this.VMMSTaskRunner_Load);
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);

        }
        

        #endregion

        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Windows Forms timer that ticks on the UI thread with its default Interval. Each tick
        /// refreshes elapsedTimeValue from elapsedWatch.
        /// </summary>
        private System.Windows.Forms.Timer ElapsedTimer;
        /// <summary>
        /// Shows the current step. Background code sets it through Invoke.
        /// </summary>
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.Label lblStatusInformation;
        /// <summary>
        /// Shows the task's ReportHeader, set in LoadXmlDetails.
        /// </summary>
        private System.Windows.Forms.Label lbltask;
        private System.Windows.Forms.Label lblTaskDestination;
        /// <summary>
        /// Shows the task's ReportCategoryHeader. The bold caption beside it is lblTaskSrcVal.
        /// </summary>
        private System.Windows.Forms.Label lblTaskSrc;
        private System.Windows.Forms.Label lblTaskSrcVal;
        private System.Windows.Forms.Label lblCOpyCurrentProgress;
        internal System.Windows.Forms.Label elapsedTimeCaption;
        internal System.Windows.Forms.Label elapsedTimeValue;
        private System.Windows.Forms.Label lblTaskName;
        private System.Windows.Forms.Label lblDateTimeVal;
        /// <summary>
        /// The Stop button, wired to btnEndTask_Click.
        /// </summary>
        private System.Windows.Forms.Button btnEndTask;
        /// <summary>
        /// Set to marquee style at every step, so no numeric progress is ever shown.
        /// </summary>
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Label lblOverallProgress;
        /// <summary>
        /// Read-only; shows the task name taken from the command line.
        /// </summary>
        private System.Windows.Forms.TextBox txtTaskValue;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel panel1;
    }
}

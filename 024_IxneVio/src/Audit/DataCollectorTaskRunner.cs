/*
 * Runs one Office 365 audit-log collection behind a small progress dialog. Loading the form leads
 * to CollectAuditData. For each content type in workloadCollection, that method makes sure a table
 * exists, starts the feed subscription, and for each day up to endDate sends 24 hourly items
 * through a dataflow pipeline that is rebuilt for each day and drained before the next day starts.
 * Each item flows through MoveForward, WriteAuditDataToDb and feedInfo, then checkinRowsToSqlDb or
 * checkinRowsToDb, which skip Identities already stored. These steps share the Stop button's
 * processEnded flag, the RowCount counter and a static token cache; at the end the run is logged,
 * Valuestore.AuditDataCollectionStarted is cleared and the form closes.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using System.Data;
using System.Data.OleDb;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Diagnostics;
using System.Management.Automation;
using System.Management.Automation.Remoting;
using System.Management.Automation.Runspaces;
using System.Reflection;
using System.Timers;
using MailSuite.Support;
using Pelvera.Office.Application.UI;
using Pelvera.Office.Application.Logging;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Net.Http;
using System.Net;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using System.Globalization;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks.Dataflow;
using ThreadTask = System.Threading.Tasks;
using Newtonsoft.Json;

namespace IxneVio.Audit
{
    public class DataCollectorTaskRunner : System.Windows.Forms.Form
    {
        #region Variables
        /// <summary>
        /// Passed as the first argument of most log calls in this class, so this dialog's log lines
        /// can be filtered together; a few calls pass other literal names instead.
        /// </summary>
        private string ModuleName = "IxneVio.Audit_DataCollectorTaskRunner";
        private Pelvera.Office.Application.UI.ProcessStatusUpdater ProcessStatus
            = new Pelvera.Office.Application.UI.ProcessStatusUpdater(true);
        /// <summary>
        /// Started in DataCollectorTaskRunner_Load and stopped in bgWorker_RunWorkerCompleted.
        /// ElapseTimer_Tick shows its value only while it runs, and the completion log reports its
        /// final value.
        /// </summary>
        private System.Diagnostics.Stopwatch stopWatch = new System.Diagnostics.Stopwatch();
        public DataCollectorTaskRunner.UpdateCallback ProcssUpdater;
        /// <summary>
        /// LinkAction replaces both blocks at the start of each day. Items are posted straight to
        /// ActionCost, so BufferCost receives no data; its role is to carry completion. WaitAll
        /// completes it, and the link's PropagateCompletion passes that on to ActionCost.
        /// </summary>
        private BufferBlock<RequiredProperties> BufferCost;
        ActionBlock<RequiredProperties> ActionCost;
        /// <summary>
        /// Raised only by btnEndTask_Click. CollectAuditData checks it before each workload and
        /// each day, and WriteAuditDataToDb checks it before every hourly fetch. A stop therefore
        /// skips pending work but does not interrupt a fetch or insert that is already running.
        /// </summary>
        private bool processEnded = false;
        string url = "https://outlook.office365.com/powershell-liveid/";
        public List<SelectedCategories> selectedEvents = new List<SelectedCategories>();
        private int lstSelectedValue { get; set; }
        public List<string> selectedCategories = new List<string>();
        public string selectedDateOption = string.Empty;
        /// <summary>
        /// Start of the requested range. CollectAuditData moves it forward to no earlier than seven
        /// days before now, and its date part is used when no earlier collection date is known for
        /// a workload.
        /// </summary>
        public DateTime? fromDate = DateTime.Now;
        /// <summary>
        /// Last day to collect, inclusive. EachDay runs up to its date, GetMaxDate ignores stored
        /// dates later than it, and WriteAuditDataToDb puts it into dateRangeValue.
        /// </summary>
        public DateTime? endDate = DateTime.Now;
        private int currentCount;
        private WSManConnectionInfo wsConnectioninfo;
        /// <summary>
        /// Maps a table name such as Exchangetbl to the last collected date as text. GetMaxDate
        /// parses that text so a workload resumes from that day instead of from fromDate.
        /// </summary>
        public Dictionary<string, string> collectedDates = new Dictionary<string, string>();
        public List<string> allListBoxNames = new List<string>();
        /// <summary>
        /// Filled from the keys of Valuestore.RecipientCollection. CheckDateRangeExists joins it
        /// with commas and uses "all" when it is empty.
        /// </summary>
        public List<string> selectedUserids = new List<string>();
        /// <summary>
        /// Rows are written to a database only when this is AuditQuery2 or AuditQuery2SP. For any
        /// other value feedInfo still runs, but its events are not stored.
        /// </summary>
        public string reportName = string.Empty;
        public bool Generate = false;
        public string workLoads = string.Empty;       
        private string dateRangeValue = string.Empty;     
        /// <summary>
        /// Count of events passed to AuditAllColumns.Fetch across every workload and day of this
        /// run. feedInfo increments it and shows it on lblDestProvider, and it is logged after each
        /// day and at completion.
        /// </summary>
        private int RowCount = 0;
        private DateTime currentDate = DateTime.Now;        
        private string splitvaluesAudit = string.Empty;
        public List<string> selectDistinctValuesfrmDatatbl = new List<string>();
        private string lstBox = "collectAuditReport";
        private string totalcount = string.Empty;
        private string invokerequired = string.Empty;
        private string specficContentCount = string.Empty;
        /// <summary>
        /// Static, so a cached token is shared by every instance in the process. feedInfo reuses
        /// DCAuthResult while DCAccessToken is non-empty and DCExpiresOn lies in the future, and
        /// fetches a new token otherwise.
        /// </summary>
        public static string DCAccessToken = string.Empty;
        public static DateTimeOffset DCExpiresOn = DateTimeOffset.Now;
        public static AuthenticationResult DCAuthResult = null;
        /// <summary>
        /// Content types to collect, processed one after another in list order. Each entry picks
        /// the label text, the target table name and the subscription content type.
        /// </summary>
        public List<string> workloadCollection = new List<string>();
        /// <summary>
        /// Filled from the stored profile password when MFA is off. The subscription calls hand it
        /// to OAuthMessageHandler together with the account name.
        /// </summary>
        System.Security.SecureString securePassword = new System.Security.SecureString();

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Label lblCOpyCurrentProgress;
        internal System.Windows.Forms.Label ElapsedTimeLabel;
        internal System.Windows.Forms.Label TimeLabel;
        private System.Windows.Forms.Button btnEndTask;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Label lblOverallProgress;
        private System.Windows.Forms.Timer ElapseTimer;
        private System.Windows.Forms.Label lblDestProvider;
        private System.Windows.Forms.Label lblTaskDestination;
        private System.Windows.Forms.Label lblSrcProvider;
        private System.Windows.Forms.Label lblTaskSrc;

        /// <summary>
        /// Type of the public ProcssUpdater field: a callback that takes no arguments and returns
        /// nothing.
        /// </summary>
        public delegate void UpdateCallback();

        #endregion Variables

        #region Initialize
        /// <summary>
        /// Builds the controls. The flag set here stays true until bgWorker_RunWorkerCompleted
        /// clears it at the end of the run.
        /// </summary>
        public DataCollectorTaskRunner()
        {
            InitializeComponent();
            Valuestore.AuditDataCollectionStarted = true; //To make sure, the data collection does not runs for same profile from sheduler
        }
        #endregion Initialize
        #region Data Collection

        /// <summary>
        /// Drives the whole collection. Every level catches and logs its own exceptions, so a
        /// failing hour, day or workload is skipped and the loop carries on. The method itself does
        /// not throw, which lets bgWorker_DoWork always reach its completion step. Nothing is
        /// collected when no profile exists for Valuestore.UserName.
        /// </summary>
        private async Task CollectAuditData()
        {
            try
            {
                selectedCategories.Clear();
                short dbType = 0;

                try
                {
                    currentDate = DateTime.Now;
                    SPOnlineReporter.DatabaseSettings dbsettings = new SPOnlineReporter.DatabaseSettings();
                    string folderPath = MailSuite.Support.Common.getLogFOlder();
                    string settingsFilePath = string.Format("{0}\\{1}\\{2}.XML", folderPath, "Pelvera Office 365 Management Suite Settings", "ServerSettings");

                    string SqlServerName = string.Empty;
                    string SqlUserName = string.Empty;
                    string SqlPassword = string.Empty;
                    short SqlAuthentication = 0;

                    // The settings call returns a connection as well as the database type. Only
                    // dbType is kept here, and the connection is closed again below. dbType 1
                    // selects SQL Server; any other value selects SQLite.
                    object connection = dbsettings.GetSqlServerSettingsFromXML(settingsFilePath, ref SqlAuthentication, ref SqlServerName, ref SqlUserName, ref SqlPassword, ref dbType, Valuestore.TenantName);

                    try
                    {
                        // The cast matches the connection type returned for each dbType. A cast or
                        // close failure is only logged, and dbType keeps the value already read.
                        if (dbType == 1)
                        {
                            SqlConnection sqlConn = (SqlConnection)connection;
                            if (sqlConn.State == ConnectionState.Open)
                            {
                                sqlConn.Close();
                            }
                        }
                        else
                        {
                            SQLiteConnection liteConn = (SQLiteConnection)connection;
                            if (liteConn.State == ConnectionState.Open)
                            {
                                liteConn.Close();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "collectauditdate - getdbtype", ex.Message);
                    }

                    // Each recipient key becomes a user id for CheckDateRangeExists. The list is
                    // not cleared first, so these keys add to any ids the caller already set.
                    if (Valuestore.RecipientCollection != null)
                    {
                        foreach (KeyValuePair<string, string[]> kvp in Valuestore.RecipientCollection)
                        {
                            try
                            {
                                selectedUserids.Add(kvp.Key);
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnSearchNow_Click", ex.Message);
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnSearchNow_Click", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                            }
                        }
                    }

                    // Collection needs a stored profile. Without one, the method returns having
                    // only cleared selectedCategories and read dbType.
                    if (MailSuite.Support.ProfileManagerBase.IsProfileExist(Valuestore.UserName))
                    {
                        NetworkCredential networkCredential = (NetworkCredential)MailSuite.Support.ProfileManagerBase.GetNetworkCredentials(Valuestore.UserName);
                        // With MFA off, the stored password is copied into securePassword one
                        // character at a time. That is the form OAuthMessageHandler takes in
                        // checkSubscriptionStart and stopSubscription.
                        if (!(Valuestore.UseMFA))
                        {
                            string password = networkCredential.Password;
                            for (int i = 0; i < password.Length; i++)
                            {
                                char c = password[i];
                                securePassword.AppendChar(c);
                            }

                            PSCredential psCredentials = new PSCredential(networkCredential.UserName, securePassword);
                        }


                        try
                        {
                            // When a stop was requested before this point, the whole workload loop
                            // is skipped and the method returns at once.
                            if (!processEnded)
                            {
                                //for lat 7 days
                                if (fromDate <= DateTime.Now.AddDays(-7.000000))
                                {
                                    // Example: a fromDate ten days ago becomes exactly seven days
                                    // before now, while a fromDate three days ago is kept. The
                                    // time part does not matter, because only the date is used
                                    // later.
                                    fromDate = DateTime.Now.AddDays(-7.000000);
                                }

                                // Captured once and passed to every checkSubscriptionStart call of
                                // this run as the time limit that OAuthMessageHandler receives.
                                DateTime CheckAccessTokenTime = DateTime.Now;// This is from Access token time
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Current-Time", CheckAccessTokenTime);
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Diag - Processor Count", Environment.ProcessorCount);
                                // One-based position of the current workload. It is stored in each
                                // hourly item and passed to the subscription call, and it rises
                                // only for workloads processed while no stop is requested.
                                int loadstart = 1;
                                foreach (string load in workloadCollection)
                                {
                                    try
                                    {
                                        // Controls may only be changed on the UI thread, so the
                                        // update goes through Invoke when this code runs on
                                        // another thread.
                                        if (this.InvokeRequired)
                                        {
                                            this.Invoke(new MethodInvoker(() =>
                                            {
                                                lblSrcProvider.Text = GetTitle(load);
                                            }));
                                        }
                                        else
                                        {
                                            lblSrcProvider.Text = GetTitle(load);
                                        }
                                        if (!processEnded)
                                        {
                                            DateTime lastCollectedDate = DateTime.Now;
                                            // When GetMaxDate returns true, collection resumes
                                            // from the stored date; otherwise it starts from
                                            // fromDate. Example: a date two days ago restarts at
                                            // midnight of that day and collects it again, and the
                                            // Identity check on insert drops the rows already
                                            // stored. If the stored date lies after endDate,
                                            // GetMaxDate still returns true but leaves
                                            // lastCollectedDate at now, so only today is
                                            // collected.
                                            bool canProcess = GetMaxDate(load, ref lastCollectedDate);
                                            DateTime dtToProcess = DateTime.Now;

                                            if (canProcess)
                                            {
                                                dtToProcess = lastCollectedDate.Date;
                                            }
                                            else
                                            {
                                                dtToProcess = fromDate.Value.Date;
                                            }

                                            string workloadTrim = load;
                                            string endPointWorkloads = string.Empty;
                                            List<ColumnsToCreate> listofFields = new List<ColumnsToCreate>();

                                            // The table name comes from the content type. DLP.All
                                            // becomes DlpAlltbl, and any other value keeps the
                                            // text after its last dot, so Audit.Exchange becomes
                                            // Exchangetbl. A value without a dot is used whole,
                                            // because LastIndexOf returns -1 and the substring
                                            // starts at 0.
                                            if (workloadTrim == "DLP.All")
                                            {
                                                string firstpart = "DlpAll";
                                                endPointWorkloads = firstpart + "tbl";

                                            }
                                            else
                                            {
                                                string lastpart = workloadTrim.Substring(workloadTrim.LastIndexOf(".") + 1);
                                                endPointWorkloads = lastpart + "tbl";
                                            }

                                            // listofFields is empty here. So this creates the
                                            // table with only its fixed base columns when it is
                                            // missing, and adds nothing to an existing one.
                                            CreateTablesInDb(dbType, listofFields, endPointWorkloads);

                                            // Covers every calendar day from dtToProcess through
                                            // endDate, both ends included. When dtToProcess is
                                            // after endDate, no day is processed.
                                            foreach (DateTime day in EachDay(dtToProcess, endDate.Value))
                                            {
                                                try
                                                {
                                                    if (!processEnded)
                                                    {
                                                        int loadtotalcount = workloadCollection.Count;
                                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WorkLoad -TotalCount", loadtotalcount);
                                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Current-Day", day);
                                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Eachday", dtToProcess);
                                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Eachday", endDate.Value);

                                                        try
                                                        {
                                                            // Posts a subscription start for this content type
                                                            // before each day. The result is ignored and any
                                                            // exception is swallowed, so a failed start does not
                                                            // stop the day's fetches.
                                                            checkSubscriptionStart(load, CheckAccessTokenTime, loadtotalcount, loadstart);
                                                        }
                                                        catch
                                                        {
                                                        }

                                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Current-WorkLoad", load);
                                                        // New blocks are needed for each day because WaitAll
                                                        // completed the previous pair, and a completed block
                                                        // declines any further messages.
                                                        LinkAction();

                                                        // Sends 24 items, one for each hour from 0 to 23.
                                                        // SendAsync waits while ActionCost holds its bounded
                                                        // capacity of ProcessorCount items, so at most that
                                                        // many hours are queued or running at once. With 8
                                                        // processors, the ninth hour waits until one of the
                                                        // first eight finishes.
                                                        for (int hoursCycle = 0; hoursCycle <= 23; hoursCycle++)
                                                        {
                                                            try
                                                            {
                                                                RequiredProperties objResource = new RequiredProperties();
                                                                objResource.CurrentDate = day.Date;
                                                                objResource.DtToProcess = dtToProcess;
                                                                objResource.HoursCycle = hoursCycle;
                                                                objResource.Load = load;
                                                                objResource.LoadStart = loadstart;
                                                                objResource.WorkloadTrim = endPointWorkloads;

                                                                await ActionCost.SendAsync(objResource);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Collectauditdata - foreachhour", ex.Message);
                                                            }
                                                        }
                                                        // Completes the pipeline and waits until all 24
                                                        // hours of this day are written before the next day
                                                        // or workload starts.
                                                        await WaitAll();
                                                    }
                                                    // RowCount is cumulative for the run, so this logs
                                                    // the total reached so far, not the count for this
                                                    // day alone.
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Diag - Current day count:", day.ToString() + " " + RowCount);
                                                }
                                                catch (Exception ex)
                                                {
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CollectAuditDataByDay", ex.Message);
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CollectAuditDataByDay", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CollectAuditDataByDay", ex.Message);
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CollectAuditDataByDay", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                                                }
                                            }

                                            loadstart++;
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadCount", loadstart);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Current-WorkLoad", load);
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CollectAuditDataCurrentLoad", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CollectAuditDataCurrentLoad", ex.Message);
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CollectAuditDataCurrentLoad", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CollectAuditData1", ex.Message);
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CollectAuditData1", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CollectAuditData1", ex.Message);
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CollectAuditData1", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CollectAuditData2", ex.Message);
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CollectAuditData2", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CollectAuditData2", ex.Message);
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CollectAuditData2", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CollectAuditData3", ex.Message);
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CollectAuditData3", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CollectAuditData3", ex.Message);
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CollectAuditData3", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
            }
        }

        /// <summary>
        /// Display text for lblSrcProvider. Any content type not listed, including Audit.General,
        /// shows General Events.
        /// </summary>
        private string GetTitle(string load)
        {
            switch (load)
            {
                case "Audit.SharePoint":
                    return "SharePoint Online";
                case "Audit.AzureActiveDirectory":
                    return "Azure Active Directory";
                case "Audit.Exchange":
                    return "Exchange Online";
                case "DLP.All":
                    return "Data Loss Prevention";
                default:
                    return "General Events";
            }
        }

        /// <summary>
        /// Builds a fresh pipeline. BufferCost may hold twice ProcessorCount items; ActionCost
        /// holds and runs up to ProcessorCount items at once, each through MoveForward. Example: 4
        /// processors give a buffer of 8 and four hours fetched in parallel. PropagateCompletion
        /// makes completing BufferCost complete ActionCost once its queue is empty.
        /// </summary>
        private void LinkAction()
        {
            BufferCost = new BufferBlock<RequiredProperties>(new DataflowBlockOptions()
            {
                BoundedCapacity = Environment.ProcessorCount * 2
            });

            ActionCost = new ActionBlock<RequiredProperties>(info => MoveForward(info), new ExecutionDataflowBlockOptions()
            {
                BoundedCapacity = Environment.ProcessorCount,
                MaxDegreeOfParallelism = Environment.ProcessorCount
            });

            BufferCost.LinkTo(ActionCost, new DataflowLinkOptions { PropagateCompletion = true });
        }

        /// <summary>
        /// Delegate that ActionCost runs for each hour. Exceptions are logged here so the block
        /// does not fault; a faulted ActionBlock would decline the remaining hours and fault the
        /// Completion that WaitAll awaits.
        /// </summary>
        private async Task MoveForward(RequiredProperties objResource)
        {
            try
            {
                await WriteAuditDataToDb(objResource);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "MoveForward", ex.Message);
            }
        }

        /// <summary>
        /// Completing BufferCost lets completion flow through the link to ActionCost, which first
        /// finishes the items it already accepted. Awaiting both Completion tasks therefore returns
        /// after the last hour ends. A fault is logged rather than rethrown.
        /// </summary>
        private async Task WaitAll()
        {
            try
            {
                BufferCost.Complete();

                await ThreadTask.Task.WhenAll(BufferCost.Completion, ActionCost.Completion).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WaitAll", ex.Message);
            }
        }

        /// <summary>
        /// Fetches and stores one hour of one content type. It reads the database settings again on
        /// each call and uses the connection returned by that call. It does nothing once
        /// processEnded is set.
        /// </summary>
        private async Task WriteAuditDataToDb(RequiredProperties objResource)
        {
            try
            {
                if (processEnded == false)
                {
                    SPOnlineReporter.DatabaseSettings dbsettings = new SPOnlineReporter.DatabaseSettings();
                    string folderPath = MailSuite.Support.Common.getLogFOlder();
                    string settingsFilePath = string.Format("{0}\\{1}\\{2}.XML", folderPath, "Pelvera Office 365 Management Suite Settings", "ServerSettings");

                    string SqlServerName = string.Empty;
                    string SqlUserName = string.Empty;
                    string SqlPassword = string.Empty;
                    short SqlAuthentication = 0;
                    short dbType = 0;

                    object connection = dbsettings.GetSqlServerSettingsFromXML(settingsFilePath, ref SqlAuthentication, ref SqlServerName, ref SqlUserName, ref SqlPassword, ref dbType, Valuestore.TenantName);

                    ConcurrentBag<RowData> CheckedRowDataTable = new ConcurrentBag<RowData>();
                    string startTime, endTime;

                    // The window covers the whole hour. Example: HoursCycle 13 gives 13:00:00 to
                    // 13:59:59 on CurrentDate's day. Both ends are written as MM/dd/yyyy HH:mm:ss
                    // in the invariant culture, so the text does not depend on local settings.
                    startTime = objResource.CurrentDate.Date.AddHours(objResource.HoursCycle).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                    endTime = objResource.CurrentDate.Date.AddHours(objResource.HoursCycle).AddMinutes(59).AddSeconds(59).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);

                    var checkedData = await feedInfo(startTime, endTime, objResource.Load);
                    CheckedRowDataTable = checkedData;

                    // Text for the whole requested range, from this item's start day to endDate.
                    // Every item of one workload writes the same value.
                    dateRangeValue = string.Format("{0} to {1}", objResource.DtToProcess.ToString(), endDate.Value.ToString());

                    // Only these two report names store rows; for any other name the fetched
                    // events are discarded.
                    if (reportName == "AuditQuery2" || reportName == "AuditQuery2SP")
                    {
                        string oldTablename = string.Empty;

                        // SQL Server path: rows go through the connection returned by the settings
                        // call, which is closed after the inserts.
                        if (dbType == 1)
                        {
                            SqlConnection sqlConn = (SqlConnection)connection;
                            checkinRowsToSqlDb(CheckedRowDataTable, sqlConn, objResource.WorkloadTrim);
                            if (sqlConn.State == ConnectionState.Open)
                            {
                                sqlConn.Close();
                            }
                        }
                        else
                        {
                            // SQLite path: opens the per-tenant file GetAllValues2_<tenant>.sqlite
                            // in the DB\AuditDB folder under the log folder, with connection type
                            // 2. The rows are written only when the open succeeds.
                            SqlConnection sqlConn = null;
                            OleDbConnection conn = null;
                            SQLiteConnection liteConn = null;
                            oldTablename = "GetAllValues2";
                            string dbFilePath1 = string.Format("{0}\\{1}\\{2}\\{3}_{4}.sqlite", folderPath, "DB", "AuditDB", oldTablename, MailSuite.Support.Valuestore.TenantName);

                            if (MailSuite.Support.Common.OpenSQLConnection("", "", "", 0, "", out sqlConn, out conn, out liteConn, 2, "CreateAuditReportTables", dbFilePath1))
                            {
                                checkinRowsToDb(CheckedRowDataTable, liteConn);
                                if (liteConn.State == ConnectionState.Open)
                                {
                                    liteConn.Close();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteAuditDataToDb", ex.Message);
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteAuditDataToDb", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteAuditDataToDb", objResource.LoadStart);
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteAuditDataToDb", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
            }
        }

        /// <summary>
        /// Returns true only when a stored date for this content type parses. convertedTime changes
        /// only when that date is not after endDate. It becomes the stored date's midnight, or
        /// endDate's date minus seven days when that midnight is at or before seven days ago.
        /// Example: a date 20 days back, with endDate today, gives seven days ago; a date 3 days
        /// back is kept. Unknown content types and missing or unparsable dates return false.
        /// </summary>
        private bool GetMaxDate(string load, ref DateTime convertedTime)
        {
            bool canProcess = false;
            try
            {
                string collectedDate = string.Empty;
                DateTime convertedTimeStamp = fromDate.Value;
                switch (load)
                {
                    case "Audit.SharePoint":
                        collectedDates.TryGetValue("SharePointtbl", out collectedDate);
                        break;
                    case "Audit.AzureActiveDirectory":
                        collectedDates.TryGetValue("AzureActiveDirectorytbl", out collectedDate);
                        break;
                    case "Audit.Exchange":
                        collectedDates.TryGetValue("Exchangetbl", out collectedDate);
                        break;
                    case "Audit.General":
                        collectedDates.TryGetValue("Generaltbl", out collectedDate);
                        break;
                    case "DLP.All":
                        collectedDates.TryGetValue("DlpAlltbl", out collectedDate);
                        break;
                }

                if (!string.IsNullOrEmpty(collectedDate))
                {
                    canProcess = DateTime.TryParse(collectedDate, out convertedTimeStamp);
                    if (canProcess && convertedTimeStamp <= endDate.Value)
                    {
                        convertedTime = convertedTimeStamp.Date;

                        if (convertedTime <= DateTime.Now.AddDays(-7)) // 7 days
                        {
                            convertedTime = endDate.Value.Date.AddDays(-7);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getmaxdate", ex.Message);
            }
            return canProcess;
        }

        /// <summary>
        /// Yields each midnight from the date of from through the date of thru, both included,
        /// ignoring time parts. Example: from Monday 15:00 to Wednesday 09:00 gives Monday, Tuesday
        /// and Wednesday at 00:00. It yields nothing when from is after thru.
        /// </summary>
        public IEnumerable<DateTime> EachDay(DateTime from, DateTime thru)
        {
            for (var day = from.Date; day.Date <= thru.Date; day = day.AddDays(1)) yield return day;
        }

        public void getAllWorkloads()
        {

        }

        /// <summary>
        /// Posts a start request for the content type to the tenant's activity feed subscription
        /// endpoint. The HttpClient's OAuthMessageHandler is given the account, securePassword and
        /// the time limit. The call blocks on .Result with a two-minute timeout. It returns true
        /// only for status 200, so any other 2xx code yields false.
        /// </summary>
        private bool checkSubscriptionStart(string operations, DateTime accessTokentTimeLimit, int loadtotalcount, int loadstart)
        {
            try
            {
                using (var _httpClient = new HttpClient(new OAuthMessageHandler(Valuestore.TenantId, Valuestore.ApplicationId, Valuestore.RedirectUrl, Valuestore.UserName, securePassword, accessTokentTimeLimit, new HttpClientHandler())))
                {
                    try
                    {
                        _httpClient.BaseAddress = new Uri(Valuestore.ManagementResourceUrl);
                        _httpClient.Timeout = new TimeSpan(0, 2, 0);
                        var path = "/api/v1.0/" + Valuestore.TenantId + "/activity/feed/subscriptions/start?contentType=" + operations + "";

                        var contentPost = new HttpRequestMessage() { RequestUri = new Uri(Valuestore.ManagementResourceUrl + path), Method = HttpMethod.Post };

                        var response = _httpClient.SendAsync(contentPost, HttpCompletionOption.ResponseHeadersRead).Result;
                        response.EnsureSuccessStatusCode();



                        var statusCode = (int)response.StatusCode;

                        var content = response.Content;
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Subscription-Sucess-Code", new object[] { statusCode });

                        if (statusCode == 200)
                        {
                            return true;
                        }

                        else
                        {
                            return false;
                        }
                    }
                    catch (HttpRequestException ex)
                    {
                        // A non-success status makes EnsureSuccessStatusCode throw; it is logged
                        // here and reported as false.
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "checkSubscriptionStart", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "checkSubscriptionStart", ex.Message);
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "checkSubscriptionStart", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                        return false;
                    }
                }
            }
            catch (WebException ex)
            {
                // Only a WebException that carries a response is read and logged. One without a
                // response falls through to the final return false.
                if (ex.Response != null)
                {
                    using (WebResponse response = ex.Response)
                    {
                        using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                        {
                            string responseText = reader.ReadToEnd();
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "checkSubscriptionStart", ex.Message);
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "checkSubscriptionStart", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Mirror of checkSubscriptionStart for the stop endpoint, returning true only for status
        /// 200. It has no HttpRequestException handler, so a non-success status from
        /// EnsureSuccessStatusCode leaves the method as an exception; only WebException is caught
        /// here.
        /// </summary>
        private bool stopSubscription(string operation, DateTime tokenlimit)
        {
            try
            {
                using (var _httpClient = new HttpClient(new OAuthMessageHandler(Valuestore.TenantId, Valuestore.ApplicationId, Valuestore.RedirectUrl, Valuestore.UserName, securePassword, tokenlimit, new HttpClientHandler())))
                {
                    _httpClient.BaseAddress = new Uri(Valuestore.ManagementResourceUrl);
                    _httpClient.Timeout = new TimeSpan(0, 2, 0);
                    var path = "/api/v1.0/" + Valuestore.TenantId + "/activity/feed/subscriptions/stop?contentType=" + operation + "";

                    var contentPost = new HttpRequestMessage() { RequestUri = new Uri(Valuestore.ManagementResourceUrl + path), Method = HttpMethod.Post };

                    var response = _httpClient.SendAsync(contentPost, HttpCompletionOption.ResponseHeadersRead).Result;
                    response.EnsureSuccessStatusCode();


                    var statusCode = (int)response.StatusCode;
                    var content = response.Content;

                    if (statusCode == 200)
                    {
                        return true;
                    }

                    else
                    {
                        return false;
                    }
                }
            }
            catch (WebException ex)
            {
                if (ex.Response != null)
                {
                    using (WebResponse response = ex.Response)
                    {
                        using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                        {
                            string responseText = reader.ReadToEnd();
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "stopSubscription", ex.Message);
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "stopSubscription", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the events of one content type for one time window as RowData. It obtains a
        /// bearer token, lists the content blobs for the window, downloads each blob's JSON array
        /// and maps each event with AuditAllColumns.Fetch. A failure outside a single blob ends the
        /// method early with whatever was gathered, possibly an empty bag; nothing is thrown.
        /// </summary>
        private async Task<ConcurrentBag<RowData>> feedInfo(string fromDate, string endDate, string operation)
        {
            ConcurrentBag<RowData> dataTable = new ConcurrentBag<RowData>();
            try
            {
                int count = 0;
                string tenantId = string.Format("https://login.microsoftonline.com/{0}/oauth2/token", Valuestore.TenantId);
                var context = new AuthenticationContext(tenantId, false);

                string resource = Valuestore.ManagementResourceUrl;

                AuthenticationContext authenticationContext = new AuthenticationContext("https://login.microsoftonline.com/" + Valuestore.TenantId);

                AuthenticationResult authResult = null;
                // A token is fetched again when the cache is empty, expired or lacks a result.
                // Otherwise the static cached result is reused, so parallel hours normally share
                // one token.
                if (DCAccessToken == string.Empty || DCExpiresOn <= DateTime.UtcNow || DCAuthResult == null)
                {

                    // Without MFA, the stored user name and password are tried first, then an
                    // interactive prompt with PromptBehavior.Auto, then one that forces a fresh
                    // session. Each later step runs only when the previous one left no access
                    // token. With MFA, the session prompt is used directly.
                    if (!Valuestore.UseMFA)
                    {
                        try
                        {
                            authResult = authenticationContext.AcquireTokenAsync(resource, Valuestore.ApplicationId, new UserPasswordCredential(Valuestore.UserName, Valuestore.Password)).Result;
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "feedinfo - userloginfails", ex.Message);
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "feedinfo - userloginfails", ex.InnerException != null ? ex.InnerException.Message : "");
                        }
                        try
                        {
                            if (authResult == null || string.IsNullOrEmpty(authResult.AccessToken))
                            {
                                authResult = authenticationContext.AcquireTokenAsync(resource, Valuestore.ApplicationId, new Uri(Valuestore.RedirectUrl), new PlatformParameters(PromptBehavior.Auto)).Result;
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "feedinfo - autofails", ex.Message);
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "feedinfo - autofails", ex.InnerException != null ? ex.InnerException.Message : "");
                        }

                        if (authResult == null || string.IsNullOrEmpty(authResult.AccessToken))
                        {
                            authResult = authenticationContext.AcquireTokenAsync(resource, Valuestore.ApplicationId, new Uri(Valuestore.RedirectUrl), new PlatformParameters(PromptBehavior.RefreshSession)).Result;
                        }
                    }
                    else
                    {
                        authResult = authenticationContext.AcquireTokenAsync(resource, Valuestore.ApplicationId, new Uri(Valuestore.RedirectUrl), new PlatformParameters(PromptBehavior.RefreshSession)).Result;
                    }
                    // The token is cached here. If every attempt left authResult null, reading
                    // AccessToken throws; the general catch logs it and an empty bag is returned
                    // for this hour.
                    DCAuthResult = authResult;
                    DCAccessToken = authResult.AccessToken;
                    DCExpiresOn = authResult.ExpiresOn;
                }
                else
                {
                    authResult = DCAuthResult;
                }

                // The listing request names the content type and the window as the MM/dd/yyyy
                // HH:mm:ss strings built in WriteAuditDataToDb, appended to the query string as
                // they are.
                var url = Valuestore.ManagementResourceUrl + "/api/v1.0/" + Valuestore.TenantId + "/activity/feed/subscriptions/content?contentType=" + operation + "" +
                     "&startTime=" + fromDate + "&endTime=" + endDate + "";

                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;

                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "feedInfo - urlstring", url);

                request.Headers.Add("Authorization", "Bearer " + authResult.AccessToken);
                request.ContentType = "application/json";
                request.Method = "GET";

                // Each response is closed once read, so its connection goes back to the pool for
                // the other hours.
                JArray systems;
                using (HttpWebResponse listing = (HttpWebResponse)request.GetResponse())
                    systems = JArray.Parse(new StreamReader(listing.GetResponseStream()).ReadToEnd().ToString());

                DateTime currentTime = DateTime.Now;//This is from current time
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "feedInfo", systems.Count);
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "feedInfo", "feedinfoevnts1");
                totalcount = "Total Notifications: " + systems.Count + " === Start Time: " + currentTime;
                // A WebException for one blob is logged and the loop moves on to the next blob.
                // Any other exception leaves the loop for the outer catch, so the remaining blobs
                // of this hour are not read.
                for (int i = 0; i < systems.Count; i++)
                {
                    try
                    {
                        // Each listing entry names its blob by contentUri. The blob is fetched
                        // with the same bearer token and parsed as a JSON array of events.
                        var _url = systems[i]["contentUri"].ToString();

                        WebRequest _request = WebRequest.Create(_url);

                        _request.Headers.Add("Authorization", "Bearer " + authResult.AccessToken);
                        _request.ContentType = "application/json";
                        _request.Method = "GET";

                        JArray contents;
                        using (HttpWebResponse blob = (HttpWebResponse)_request.GetResponse())
                            contents = JArray.Parse(new StreamReader(blob.GetResponseStream()).ReadToEnd().ToString());

                        DateTime getTimenow = DateTime.Now;
                        specficContentCount = "Total Audit Log Events: " + contents.Count;
                        count = contents.Count;
                        // One AuditAllColumns instance maps every event of this blob. Fetch adds
                        // to dataTable through ref and receives the current RowCount and the
                        // window strings. A failure on one event is logged, and the next event is
                        // tried.
                        AuditAllColumns auditAllColumns = new AuditAllColumns();
                        foreach (var content in contents)
                        {
                            try
                            {
                                auditAllColumns.Fetch((JObject)content, ref dataTable, RowCount, fromDate, endDate);
                                RowCount = RowCount + 1;

                                // Invoke blocks this worker until the UI thread has set the label,
                                // and this happens once for every event.
                                if (this.InvokeRequired)
                                {
                                    this.Invoke(new MethodInvoker(() =>
                                    {
                                        try
                                        {
                                            lblDestProvider.Text = string.Format("Total number of events processed: {0}", RowCount);
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ExecuteCmdlet", ex.Message);
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ExecuteCmdlet", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                                        }
                                    }));
                                }
                                else
                                {
                                    try
                                    {
                                        lblDestProvider.Text = string.Format("Total number of events processed: {0}", RowCount);
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ExecuteCmdlet", ex.Message);
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ExecuteCmdlet", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SpecficContentCount", specficContentCount);
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "RowCount", RowCount);
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Feedinformation", ex.Message);
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Feedinformation", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                            }
                        }
                    }
                    catch (WebException ex)
                    {
                        if (ex.Response != null)
                        {
                            using (WebResponse response = ex.Response)
                            {
                                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                                {

                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EventCountInLoad", count);
                                    string mainNode = reader.ReadToEnd();

                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Feedinformation", ex.Message);
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Feedinformation", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                                }
                            }
                        }
                    }
                }
            }
            catch (WebException ex)
            {
                if (ex.Response != null)
                {
                    using (WebResponse response = ex.Response)
                    {
                        using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                        {
                            string responseText = reader.ReadToEnd();
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Feedinformation", ex.Message);
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Feedinformation", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Feedinformation", ex.Message);
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Feedinformation", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
            }
            // The bag holds everything mapped before any failure. Callers get an empty bag, never
            // null.
            return dataTable;
        }

        #endregion Data Collection

        #region Checkin

        /// <summary>
        /// Inserts a batch into SQLite inside one transaction: either all surviving rows are
        /// committed together or, if an exception escapes the loop, none are. Each row's table
        /// comes from its own Workload: SecurityComplianceCenter goes to Generaltbl, OneDrive to
        /// SharePointtbl, and any other name X to Xtbl. Rows with an empty Workload are skipped.
        /// </summary>
        private void checkinRowsToDb(ConcurrentBag<RowData> CheckedRowDataTable, SQLiteConnection sqlConn)
        {
            string insertistCommand = string.Empty;
            try
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "binddata-Total-count", CheckedRowDataTable.Count);
                using (SQLiteCommand cmd = new SQLiteCommand(sqlConn))
                {
                    using (SQLiteTransaction transaction = sqlConn.BeginTransaction())
                    {
                        cmd.Transaction = transaction;

                        foreach (RowData mainrow in CheckedRowDataTable)
                        {
                            try
                            {
                                string workload = mainrow.Workload;
                                if (workload != string.Empty)
                                {
                                    if (workload == "SecurityComplianceCenter")
                                    {
                                        workload = "General";
                                    }
                                    else if (workload == "OneDrive")
                                    {
                                        workload = "SharePoint";
                                    }

                                    workload = workload + "tbl";
                                    // A row whose Identity is already stored, as on a re-collected day, is skipped.
                                    if (CheckWhetherItemExists(Convert.ToString(mainrow.Identity), workload, null, null, sqlConn))
                                    {
                                        continue;
                                    }
                                    StringBuilder insertCommand = new StringBuilder();
                                    insertCommand.Append(string.Format("INSERT INTO [{0}] ", workload.Replace("]", "]]")));
                                    insertCommand.Append("(");
                                    // Column order and value order both come from this one
                                    // property array, so each @p parameter lines up with its
                                    // column. CreationDate and ResultIndex map to the spaced
                                    // column names that CreateTablesInDb defines.
                                    PropertyInfo[] propertycollection = (mainrow).GetType().GetProperties();

                                    foreach (PropertyInfo ccmsproperty in propertycollection)
                                    {
                                        try
                                        {
                                            string proName = string.Empty;
                                            if (ccmsproperty.Name == "CreationDate")
                                            {
                                                proName = "Creation Date";
                                            }
                                            else if (ccmsproperty.Name == "ResultIndex")
                                            {
                                                proName = "Result Index";
                                            }
                                            else
                                            {
                                                proName = ccmsproperty.Name;
                                            }
                                            insertCommand.Append(string.Format("[{0}], ", proName));
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "WritetoDatabase", ex.Message);
                                        }
                                    }
                                    // Removes the comma of the trailing ", " and keeps the space.
                                    // Example: "([A], [B], " becomes "([A], [B] ", and the next
                                    // line turns it into "([A], [B] )".
                                    insertCommand.Remove(insertCommand.Length - 2, 1);
                                    insertCommand.Append(")");
                                    insertCommand.Append(" VALUES (");
                                    // The command is reused for every row, so the previous row's
                                    // parameters are cleared and numbering restarts at @p0.
                                    cmd.Parameters.Clear();
                                    int paramIndex = 0;
                                    foreach (PropertyInfo ccmsproperty in propertycollection)
                                    {
                                        var getValue = ccmsproperty.GetValue(mainrow);

                                        string primaryValue = string.Empty;
                                        if (getValue == "")
                                        {
                                            getValue = null;
                                            primaryValue = null;
                                        }
                                        else
                                        {
                                            primaryValue = getValue.ToString();
                                        }

                                        // DateTime values are rewritten as MM/dd/yyyy HH:mm:ss in
                                        // the invariant culture, after a round trip through the
                                        // current culture's text form. This matches the format of
                                        // the query window strings.
                                        if (ccmsproperty.PropertyType.FullName == "System.DateTime")
                                        {
                                            primaryValue = Convert.ToDateTime(primaryValue, CultureInfo.CurrentCulture).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                                        }
                                        string paramName = "@p" + paramIndex++;
                                        insertCommand.Append(string.Format("{0}, ", paramName));
                                        // A null value is stored as a database NULL through
                                        // DBNull.Value.
                                        cmd.Parameters.AddWithValue(paramName, (object)primaryValue ?? DBNull.Value);
                                    }
                                    insertCommand.Remove(insertCommand.Length - 2, 1);
                                    insertistCommand = insertCommand.Append(")").ToString();


                                    cmd.CommandText = insertistCommand;
                                    cmd.ExecuteNonQuery();
                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CreateApplicationTable", ex.Message);
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CreateApplicationTable", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                            }
                        }
                        Task.WhenAll();
                        // Rows whose insert failed were logged and skipped inside the loop, so
                        // this commit still covers all the others. An exception outside the
                        // per-row handler reaches the outer catch instead, which logs the last
                        // command text built.
                        transaction.Commit();
                        cmd.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Insertion-Query", insertistCommand);
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CreateApplicationTable", ex.Message);
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CreateApplicationTable", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
            }
        }

        /// <summary>
        /// SQL Server counterpart of checkinRowsToDb, with the same table mapping, skip rule and
        /// column building, but without a transaction. Each row is inserted by its own command, so
        /// a failure affects only that row. The table comes from each row's Workload, not from the
        /// workloads argument.
        /// </summary>
        private void checkinRowsToSqlDb(ConcurrentBag<RowData> bindSqldata, SqlConnection sqlConn, string workloads)
        {
            try
            {
                foreach (RowData sqlrow in bindSqldata)
                {
                    try
                    {
                        string workload = sqlrow.Workload;
                        if (workload == "SecurityComplianceCenter")
                        {
                            workload = "General";
                        }
                        else if (workload == "OneDrive")
                        {
                            workload = "SharePoint";
                        }

                        workload = workload + "tbl";
                        // A row whose Identity is already stored, as on a re-collected day, is skipped.
                        if (CheckWhetherItemExists(Convert.ToString(sqlrow.Identity), workload, null, sqlConn, null))
                        {
                            continue;
                        }
                        StringBuilder insertCommand = new StringBuilder();

                        insertCommand.Append(string.Format("INSERT INTO [{0}] ", workload.Replace("]", "]]")));
                        insertCommand.Append("(");

                        PropertyInfo[] propertycollection = (sqlrow).GetType().GetProperties();

                        foreach (PropertyInfo ccmsproperty in propertycollection)
                        {
                            try
                            {
                                string proName = string.Empty;
                                if (ccmsproperty.Name == "CreationDate")
                                {
                                    proName = "Creation Date";
                                }
                                else if (ccmsproperty.Name == "ResultIndex")
                                {
                                    proName = "Result Index";
                                }
                                else
                                {
                                    proName = ccmsproperty.Name;
                                }

                                insertCommand.Append(string.Format("[{0}], ", proName));

                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "WritetoDatabase", ex.Message);

                            }
                        }
                        insertCommand.Remove(insertCommand.Length - 2, 1);
                        insertCommand.Append(")");
                        insertCommand.Append(" VALUES (");

                        List<SqlParameter> insertParameters = new List<SqlParameter>();
                        foreach (PropertyInfo ccmsproperty in propertycollection)
                        {
                            var getValue = ccmsproperty.GetValue(sqlrow);
                            string primaryValue = string.Empty;
                            if (getValue == "")
                            {
                                getValue = null;
                                primaryValue = null;
                            }
                            else
                            {
                                primaryValue = getValue.ToString();
                            }

                            if (ccmsproperty.PropertyType.FullName == "System.DateTime")
                            {
                                primaryValue = Convert.ToDateTime(primaryValue, CultureInfo.CurrentCulture).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                            }
                            // Parameter names follow the list length, giving @p0, @p1 and so on in
                            // column order.
                            string paramName = "@p" + insertParameters.Count;
                            insertCommand.Append(string.Format("{0}, ", paramName));
                            insertParameters.Add(new SqlParameter(paramName, (object)primaryValue ?? DBNull.Value));
                        }
                        insertCommand.Remove(insertCommand.Length - 2, 1);
                        string insertistCommand = insertCommand.Append(")").ToString();

                        using (SqlCommand insertCmd = new SqlCommand(insertistCommand, sqlConn))
                        {
                            insertCmd.Parameters.AddRange(insertParameters.ToArray());
                            insertCmd.ExecuteNonQuery();
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CreateSqlTable", ex.Message);
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CreateSqlTable", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CreateSqlTable", ex.Message);
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CreateSqlTable", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
            }
        }

        /// <summary>
        /// Reports whether a row exists for this collected date, operation list, tenant and user
        /// list. dbType 0 selects OleDb, 1 SQL Server and any other value SQLite; the OleDb branch
        /// runs no query and returns false. The SQL Server query matches an OperationsArray column,
        /// the SQLite query an Operations column. Users is selectedUserids joined with commas, or
        /// "all" when none are selected. Any error gives false.
        /// </summary>
        private bool CheckDateRangeExists(string idValue, string tableName, object Connection, int dbType, string operationArray)
        {
            bool recordExists = false;
            SqlConnection sqlConn = null;
            OleDbConnection oledbConn = null;
            SQLiteConnection liteConn = null;

            string methodName = "CheckDateRangeExists";
            try
            {
                var Users = string.Join(",", selectedUserids);
                if (Users == string.Empty)
                {
                    Users = "all";
                }

                if (dbType == 0)
                {
                    oledbConn = (OleDbConnection)Connection;
                }
                else if (dbType == 1)
                {
                    sqlConn = (SqlConnection)Connection;
                }
                else
                {
                    liteConn = (SQLiteConnection)Connection;
                }

                if (sqlConn != null)
                {
                    using (SqlCommand Existcmd = new SqlCommand($"SELECT TOP 1 * FROM [dbo].[{tableName}] WHERE ([dbo].[{tableName}].[CollectedDate] = @collectedDate AND [dbo].[{tableName}].[OperationsArray] = @operationArray AND [dbo].[{tableName}].[TenantName] = @tenantName AND [dbo].[{tableName}].[UserArray] = @userArray)", sqlConn))
                    {
                        try
                        {
                            Existcmd.Parameters.AddWithValue("@collectedDate", idValue ?? string.Empty);
                            Existcmd.Parameters.AddWithValue("@operationArray", operationArray ?? string.Empty);
                            Existcmd.Parameters.AddWithValue("@tenantName", Valuestore.TenantName ?? string.Empty);
                            Existcmd.Parameters.AddWithValue("@userArray", Users);
                            if (Existcmd.ExecuteScalar() != null)
                            {
                                recordExists = true;
                            }
                            else
                            {
                                recordExists = false;
                            }
                        }
                        catch (Exception ex)
                        {
                            recordExists = false;
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckDateRangeExists", ex.Message);
                        }
                    }
                }
                else if (liteConn != null)
                {
                    using (SQLiteCommand Existcmd = new SQLiteCommand($"SELECT [{tableName}].[CollectedDate] FROM [{tableName}] WHERE ([{tableName}].[CollectedDate] = @collectedDate AND [{tableName}].[Operations] = @operationArray AND [{tableName}].[TenantName] = @tenantName AND [{tableName}].[UserArray] = @userArray) limit 1", liteConn))
                    {
                        try
                        {
                            Existcmd.Parameters.AddWithValue("@collectedDate", idValue ?? string.Empty);
                            Existcmd.Parameters.AddWithValue("@operationArray", operationArray ?? string.Empty);
                            Existcmd.Parameters.AddWithValue("@tenantName", Valuestore.TenantName ?? string.Empty);
                            Existcmd.Parameters.AddWithValue("@userArray", Users);
                            string exists = Existcmd.ExecuteScalar().ToString();
                            if (exists != null)
                            {
                                recordExists = true;
                            }
                            else
                            {
                                recordExists = false;
                            }
                        }
                        catch (Exception ex)
                        {
                            recordExists = false;
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckDateRangeExists", ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, methodName, ex.Message);
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, methodName, ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
            }

            return recordExists;
        }

        /// <summary>
        /// Returns true when a row with this Identity exists in tableName. It uses the first
        /// non-null connection in the order OleDb, SQL Server, SQLite. Any error, including a
        /// missing table, gives false, so callers then insert the row. With all three connections
        /// null it returns false.
        /// </summary>
        private bool CheckWhetherItemExists(string idValue, string tableName, OleDbConnection oledbConn = null, SqlConnection sqlConn = null, SQLiteConnection liteConn = null)
        {
            bool recordExists = false;
            try
            {
                if (oledbConn != null)
                {
                    // OleDb binds parameters by position, so the ? placeholder takes the first
                    // parameter whatever its name.
                    using (OleDbCommand Existcmd = new OleDbCommand(string.Format("SELECT TOP 1 [{0}].[Identity] FROM [{0}] WHERE [{0}].[Identity] = ?", tableName), oledbConn))
                    {
                        try
                        {
                            Existcmd.Parameters.AddWithValue("@identity", idValue ?? string.Empty);
                            if (Existcmd.ExecuteScalar() != null)
                            {
                                recordExists = true;
                            }
                            else
                            {
                                recordExists = false;
                            }
                        }
                        catch (Exception)
                        {
                            recordExists = false;
                        }
                    }
                }
                else if (sqlConn != null)
                {
                    using (SqlCommand Existcmd = new SqlCommand(string.Format("SELECT TOP 1 * FROM [dbo].[{0}] WHERE [dbo].[{0}].[Identity] = @identity", tableName), sqlConn))
                    {
                        try
                        {
                            Existcmd.Parameters.AddWithValue("@identity", idValue ?? string.Empty);
                            if (Existcmd.ExecuteScalar() != null)
                            {
                                recordExists = true;
                            }
                            else
                            {
                                recordExists = false;
                            }
                        }
                        catch (Exception ex)
                        {
                            recordExists = false;
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckWhetherItemExists", ex.Message);
                        }
                    }
                }
                else if (liteConn != null)
                {
                    using (SQLiteCommand Existcmd = new SQLiteCommand(string.Format("SELECT [{0}].[Identity] FROM [{0}] WHERE [{0}].[Identity] = @identity limit 1", tableName), liteConn))
                    {
                        try
                        {
                            Existcmd.Parameters.AddWithValue("@identity", idValue ?? string.Empty);
                            string exists = Existcmd.ExecuteScalar().ToString();
                            if (exists != null)
                            {
                                recordExists = true;
                            }
                            else
                            {
                                recordExists = false;
                            }
                        }
                        catch (Exception)
                        {
                            recordExists = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckWhetherItemExists", ex.Message);
            }

            return recordExists;
        }

        /// <summary>
        /// Makes sure the table named lstBoxName exists in the target store. A missing table is
        /// created with nine fixed columns plus one text column for each entry in listofFields; for
        /// an existing table, only entries not yet among its columns are added with ALTER TABLE.
        /// dbType 1 opens SQL Server with the Valuestore settings and the tenant's database name.
        /// Any other value opens the per-tenant GetAllValues2 SQLite file in the AuditDB folder
        /// beside Valuestore.accessdblocation. Failures are logged and leave the table as it was.
        /// </summary>
        private void CreateTablesInDb(int dbType, List<ColumnsToCreate> listofFields, string lstBoxName)
        {
            try
            {
                string tablename = lstBoxName;
                if (dbType == 1)
                {
                    SqlConnection sqlConnection = null;
                    OleDbConnection oledbConn = null;
                    SQLiteConnection liteConn = null;

                    string dbname = MailSuite.Support.Common.GetReportDataBaseName(MailSuite.Support.Valuestore.TenantName, "");
                    if (MailSuite.Support.Common.OpenSQLConnection(MailSuite.Support.Valuestore.SqlServerName, MailSuite.Support.Valuestore.SqlUserName, MailSuite.Support.Valuestore.SqlPassword, MailSuite.Support.Valuestore.SqlAuthentication, dbname, out sqlConnection, out oledbConn, out liteConn, 1) == true)
                    {
                        if (sqlConnection != null && sqlConnection.State == ConnectionState.Open)
                        {
                            List<string> allTablenames = MailSuite.Support.Common.GetAllTableNamesinDB(sqlConnection, oledbConn, liteConn, 1);
                            try
                            {
                                if (!allTablenames.Contains(tablename))
                                {
                                    StringBuilder columnNames = new StringBuilder();
                                    // Nine fixed columns shared by every audit table. Creation
                                    // Date and Result Index contain spaces to match the names that
                                    // checkinRowsToSqlDb writes.
                                    columnNames.Append("[Identity] nvarchar(max),[UserId] nvarchar(max),[Operations] nvarchar(max),[Workload] nvarchar(max),[CurrentDate] nvarchar(max),[CollectedDate] nvarchar(max),[Creation Date] DateTime,[Result Index] int,[EventDetails] nvarchar(max)");

                                    foreach (var ccmsproperty in listofFields)
                                    {
                                        columnNames.Append(string.Format("[{0}] nvarchar(max), ", ccmsproperty.ColumnName));
                                    }

                                    // Trim and then TrimEnd(',') strip the trailing ", " left by
                                    // the loop. Example: "[A] nvarchar(max), [B] nvarchar(max), "
                                    // becomes "[A] nvarchar(max), [B] nvarchar(max)".
                                    string Columns = columnNames.ToString().Trim().TrimEnd(',');
                                    string query = string.Format("create table {0}({1})", tablename, Columns);
                                    MailSuite.Support.Common.ExecuteQuery(query, sqlConnection, oledbConn, liteConn, 1, "CreateAuditReportTables");
                                }
                                else
                                {
                                    string[] alreadyExistsColumns = getColumnsNameFromSQL(sqlConnection, tablename);
                                    StringBuilder columnNames = new StringBuilder();

                                    foreach (var ccmsproperty in listofFields)
                                    {
                                        if (!alreadyExistsColumns.Contains(ccmsproperty.ColumnName))
                                        {

                                            columnNames.Append(string.Format("[{0}] nvarchar(max), ", ccmsproperty.ColumnName));
                                        }
                                    }

                                    string Columns = columnNames.ToString().Trim().TrimEnd(',');
                                    // An empty list means every field already exists, so no ALTER
                                    // statement is sent.
                                    if (Columns != "")
                                    {
                                        string query = string.Format("alter table {0} add {1}", tablename, Columns);
                                        MailSuite.Support.Common.ExecuteQuery(query, sqlConnection, oledbConn, liteConn, 1, "CreateAuditReportTables");
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "createcommontables", ex.Message);
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "createcommontables", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                            }
                        }
                    }
                }
                else
                {
                    SqlConnection sqlConnection = null;
                    OleDbConnection oledbConn = null;
                    SQLiteConnection liteConn = null;

                    var folderPath = Path.GetDirectoryName(MailSuite.Support.Valuestore.accessdblocation);

                    try
                    {
                        string dbFilePath1 = string.Format("{0}\\{1}\\{2}_{3}.sqlite", folderPath, "AuditDB", "GetAllValues2", MailSuite.Support.Valuestore.TenantName);

                        if (MailSuite.Support.Common.OpenSQLConnection("", "", "", 0, "", out sqlConnection, out oledbConn, out liteConn, 2, "CreateAuditReportTables", dbFilePath1) == true)
                        {
                            if (liteConn != null && liteConn.State == ConnectionState.Open)
                            {
                                // Table names are read from the open database, so an existing
                                // table is extended rather than created again.
                                List<string> allTablenames = MailSuite.Support.Common.GetAllTableNamesinDB(sqlConnection, oledbConn, liteConn, 2);
                                if (!allTablenames.Contains(tablename))
                                {
                                    StringBuilder columnNames = new StringBuilder();
                                    // SQLite forms of the same nine fixed columns, using the
                                    // nvarchar and datetime type names.
                                    columnNames.Append("[Identity] nvarchar,[UserId] nvarchar,[Operations] nvarchar,[Workload] nvarchar,[CurrentDate] nvarchar,[CollectedDate] nvarchar,[Creation Date] datetime,[Result Index] int,[EventDetails] nvarchar");

                                    foreach (var ccmsproperty in listofFields)
                                    {
                                        columnNames.Append(string.Format("[{0}] nvarchar, ", ccmsproperty.ColumnName));
                                    }

                                    string Columns = columnNames.ToString().Trim().TrimEnd(',');
                                    string query = string.Format("create table {0}({1})", tablename, Columns);
                                    MailSuite.Support.Common.ExecuteQuery(query, sqlConnection, oledbConn, liteConn, 2, "CreateAuditReportTables");
                                }
                                else
                                {
                                    string[] alreadyExistsColumns = getColumnsNameFromSQLite(liteConn, tablename);
                                    StringBuilder columnNames = new StringBuilder();

                                    foreach (var ccmsproperty in listofFields)
                                    {                                            
                                        if (!alreadyExistsColumns.Contains(ccmsproperty.ColumnName))
                                        {

                                            columnNames.Append(string.Format("[{0}] nvarchar, ", ccmsproperty.ColumnName));
                                        }
                                    }

                                    string Columns = columnNames.ToString().Trim().TrimEnd(',');
                                    if (Columns != "")
                                    {
                                        string query = string.Format("alter table {0} add {1}", tablename, Columns);
                                        MailSuite.Support.Common.ExecuteQuery(query, sqlConnection, oledbConn, liteConn, 2, "CreateAuditReportTables");
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CreateAuditReportTables", ex.Message);
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CreateAuditReportTables", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CreateAllRreportsTable", ex.Message);
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CreateAllRreportsTable", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
            }
        }

        /// <summary>
        /// Returns the names of all columns of the user table tableName from sys.columns, opening
        /// the connection first when it is closed. On error it returns the names read so far,
        /// possibly none, which makes CreateTablesInDb treat every field as missing.
        /// </summary>
        private string[] getColumnsNameFromSQL(SqlConnection Connection, string tableName)
        {
            List<string> columns = new List<string>();
            try
            {
                using (var command = Connection.CreateCommand())
                {
                    command.CommandText = "select c.name from sys.columns c inner join sys.tables t on t.object_id = c.object_id and t.name = @tableName and t.type = 'U'";
                    command.Parameters.AddWithValue("@tableName", tableName ?? string.Empty);
                    if (Connection.State == ConnectionState.Closed)
                    {
                        Connection.Open();
                    }

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            columns.Add(reader.GetString(0));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CreateAuditReportTables", ex.Message);
            }

            return columns.ToArray();
        }

        private string[] getColumnsNameFromSQLite(SQLiteConnection Connection, string tableName)
        {
            List<string> columns = new List<string>();
            try
            {
                using (SQLiteCommand command = new SQLiteCommand(string.Format("PRAGMA table_info('{0}');", (tableName ?? string.Empty).Replace("'", "''")), Connection))
                {
                    if (Connection.State == ConnectionState.Closed)
                    {
                        Connection.Open();
                    }
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            columns.Add(reader.GetString(1));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CreateAuditReportTables", ex.Message);
            }

            return columns.ToArray();
        }

        #endregion Checkin

        #region Events

        /// <summary>
        /// Runs the collection and then the completion step. CollectAuditData catches its own
        /// exceptions, so the completion step, which closes the form, runs even after failures or a
        /// stop.
        /// </summary>
        private async Task bgWorker_DoWork()
        {
            try
            {
                await CollectAuditData();
                bgWorker_RunWorkerCompleted();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "bgWorker_DoWork", ex.Message);
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "bgWorker_DoWork", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "bgWorker_DoWork", ex.Message);
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "bgWorker_DoWork", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
            }
        }

        /// <summary>
        /// Ends the run. It stops the stopwatch and timer and logs the event total and the elapsed
        /// time as days.hours:minutes:seconds; 1 hour 5 minutes 9 seconds logs 00.01:05:09. It then
        /// clears AuditDataCollectionStarted so another collection may start, and closes the form,
        /// which raises FormClosed.
        /// </summary>
        private void bgWorker_RunWorkerCompleted()
        {
            try
            {
                stopWatch.Stop();
                ElapseTimer.Stop();
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "bgWorker_RunWorkerCompleted", "Data collection completed successfully.");
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "bgWorker_RunWorkerCompleted", "Number of events processed: " + RowCount);
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "bgWorker_RunWorkerCompleted", "Elapsed time: " + string.Format("{0:00}.{1:00}:{2:00}:{3:00}", stopWatch.Elapsed.Days, stopWatch.Elapsed.Hours, stopWatch.Elapsed.Minutes, stopWatch.Elapsed.Seconds));
                Valuestore.AuditDataCollectionStarted = false;
                this.Close();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "bgWorker_RunWorkerCompleted", ex.Message);
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "bgWorker_RunWorkerCompleted", ex.Message);
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "bgWorker_RunWorkerCompleted", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
            }

        }

        /// <summary>
        /// Starts timing before the work, so the elapsed label covers the whole run. LoadOperation
        /// returns to this handler at the first await that does not finish at once. The steps
        /// before that point, such as the settings read and the first subscription call, run on the
        /// UI thread.
        /// </summary>
        private void DataCollectorTaskRunner_Load(object sender, EventArgs e)
        {
            try
            {
                stopWatch.Start();
                ElapseTimer.Start();
                LoadOperation();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "DataCollectorTaskRunner_Load", ex.Message);
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "DataCollectorTaskRunner_Load", ex.Message);
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "DataCollectorTaskRunner_Load", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
            }
        }

        /// <summary>
        /// Declared async void so the Load handler can call it. Exceptions from the awaited work
        /// are caught here, because an exception escaping an async void method would be raised on
        /// the UI synchronization context.
        /// </summary>
        private async void LoadOperation()
        {
            try
            {
                await bgWorker_DoWork();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadOperation", ex.Message);
            }
        }

        /// <summary>
        /// Refreshes TimeLabel as days.hours:minutes:seconds while the stopwatch runs. The timer's
        /// interval is not set, so it ticks at the Windows Forms default of 100 ms.
        /// </summary>
        private void ElapseTimer_Tick(System.Object sender, System.EventArgs e)
        {
            try
            {
                if ((stopWatch.IsRunning == true))
                {
                    TimeSpan ts = stopWatch.Elapsed;
                    TimeLabel.Text = string.Format("{0:00}.{1:00}:{2:00}:{3:00}", ts.Days, ts.Hours, ts.Minutes, ts.Seconds);
                }
            }
            catch (Exception ex)
            {
                TimeLabel.Text = string.Empty;
                ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "ElapsedTimer_Tick", ex.Message);
            }
        }

        /// <summary>
        /// Requests a stop. processEnded makes the loops skip the remaining days and workloads, and
        /// hours already queued return without fetching. The form closes later through
        /// bgWorker_RunWorkerCompleted, once the current day's pipeline has drained. Disabling the
        /// button prevents repeated requests.
        /// </summary>
        private void btnEndTask_Click(System.Object sender, System.EventArgs e)
        {
            try
            {
                processEnded = true;
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnEndTask_Click", "Data collection cancelled.");
                if (this.InvokeRequired == true)
                {
                    this.Invoke(new MethodInvoker(() =>
                    {
                        lblOverallProgress.Text = "Cancelling, Please wait...";
                        btnEndTask.Enabled = false;
                    }));
                }
                else
                {
                    lblOverallProgress.Text = "Cancelling, Please wait...";
                    btnEndTask.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnEndTask_Click", ex.Message);
            }
        }

        private void DataCollectorTaskRunner_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {

        }
              
        /// <summary>
        /// Closing this dialog also closes the window held in AuditDataColletor.windowtoClose. Any
        /// failure there, such as no window being set, is only logged.
        /// </summary>
        private void DataCollectorTaskRunner_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
        {
            try
            {
                Audit.AuditDataColletor.windowtoClose.Close();
            }
            catch(Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "DataCollectorTaskRunner_FormClosed", ex.Message);
            }
        }
        #endregion Events

        #region Designer

        /// <summary>
        /// Disposes the component container, which owns ElapseTimer, before the base form's own
        /// cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the fixed-size dialog and wires its events. Load starts the run, the Stop
        /// button calls btnEndTask_Click, the timer calls ElapseTimer_Tick, and FormClosing and
        /// FormClosed are attached. The progress bar uses marquee style, so it animates without any
        /// value being set. lblSrcProvider and lblDestProvider are the two labels that the
        /// collection updates.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.lblDestProvider = new System.Windows.Forms.Label();
            this.lblTaskDestination = new System.Windows.Forms.Label();
            this.lblSrcProvider = new System.Windows.Forms.Label();
            this.lblTaskSrc = new System.Windows.Forms.Label();
            this.lblCOpyCurrentProgress = new System.Windows.Forms.Label();
            this.ElapsedTimeLabel = new System.Windows.Forms.Label();
            this.TimeLabel = new System.Windows.Forms.Label();
            this.btnEndTask = new System.Windows.Forms.Button();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.lblOverallProgress = new System.Windows.Forms.Label();
            this.ElapseTimer = new System.Windows.Forms.Timer(this.components);
            this.panel2.SuspendLayout();
            this.panel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel2
            // 
            this.panel2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel2.Controls.Add(this.panel3);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(384, 142);
            this.panel2.TabIndex = 5;
            // 
            // panel3
            // 
            this.panel3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel3.Controls.Add(this.lblDestProvider);
            this.panel3.Controls.Add(this.lblTaskDestination);
            this.panel3.Controls.Add(this.lblSrcProvider);
            this.panel3.Controls.Add(this.lblTaskSrc);
            this.panel3.Controls.Add(this.lblCOpyCurrentProgress);
            this.panel3.Controls.Add(this.ElapsedTimeLabel);
            this.panel3.Controls.Add(this.TimeLabel);
            this.panel3.Controls.Add(this.btnEndTask);
            this.panel3.Controls.Add(this.progressBar1);
            this.panel3.Controls.Add(this.lblOverallProgress);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel3.Location = new System.Drawing.Point(0, 0);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(382, 140);
            this.panel3.TabIndex = 10;
            // 
            // lblDestProvider
            // 
            this.lblDestProvider.AutoSize = true;
            this.lblDestProvider.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDestProvider.Location = new System.Drawing.Point(87, 31);
            this.lblDestProvider.Name = "lblDestProvider";
            this.lblDestProvider.Size = new System.Drawing.Size(70, 13);
            this.lblDestProvider.TabIndex = 29;
            this.lblDestProvider.Text = "Processing...";
            // 
            // lblTaskDestination
            // 
            this.lblTaskDestination.AutoSize = true;
            this.lblTaskDestination.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTaskDestination.Location = new System.Drawing.Point(13, 31);
            this.lblTaskDestination.Name = "lblTaskDestination";
            this.lblTaskDestination.Size = new System.Drawing.Size(53, 13);
            this.lblTaskDestination.TabIndex = 28;
            this.lblTaskDestination.Text = "Status:  ";
            // 
            // lblSrcProvider
            // 
            this.lblSrcProvider.AutoSize = true;
            this.lblSrcProvider.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblSrcProvider.Location = new System.Drawing.Point(87, 7);
            this.lblSrcProvider.Name = "lblSrcProvider";
            this.lblSrcProvider.Size = new System.Drawing.Size(113, 13);
            this.lblSrcProvider.TabIndex = 27;
            this.lblSrcProvider.Text = "Fetching categories...";
            // 
            // lblTaskSrc
            // 
            this.lblTaskSrc.AutoSize = true;
            this.lblTaskSrc.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTaskSrc.Location = new System.Drawing.Point(13, 7);
            this.lblTaskSrc.Name = "lblTaskSrc";
            this.lblTaskSrc.Size = new System.Drawing.Size(68, 13);
            this.lblTaskSrc.TabIndex = 26;
            this.lblTaskSrc.Text = "Category:  ";
            // 
            // lblCOpyCurrentProgress
            // 
            this.lblCOpyCurrentProgress.AutoSize = true;
            this.lblCOpyCurrentProgress.Location = new System.Drawing.Point(101, 56);
            this.lblCOpyCurrentProgress.Name = "lblCOpyCurrentProgress";
            this.lblCOpyCurrentProgress.Size = new System.Drawing.Size(0, 13);
            this.lblCOpyCurrentProgress.TabIndex = 25;
            // 
            // ElapsedTimeLabel
            // 
            this.ElapsedTimeLabel.AutoSize = true;
            this.ElapsedTimeLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ElapsedTimeLabel.Location = new System.Drawing.Point(13, 109);
            this.ElapsedTimeLabel.Name = "ElapsedTimeLabel";
            this.ElapsedTimeLabel.Size = new System.Drawing.Size(84, 13);
            this.ElapsedTimeLabel.TabIndex = 22;
            this.ElapsedTimeLabel.Text = "Elapsed Time:";
            // 
            // TimeLabel
            // 
            this.TimeLabel.AutoSize = true;
            this.TimeLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.TimeLabel.Location = new System.Drawing.Point(101, 109);
            this.TimeLabel.Name = "TimeLabel";
            this.TimeLabel.Size = new System.Drawing.Size(67, 13);
            this.TimeLabel.TabIndex = 21;
            this.TimeLabel.Text = "00.00:00:00";
            // 
            // btnEndTask
            // 
            this.btnEndTask.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnEndTask.Location = new System.Drawing.Point(294, 104);
            this.btnEndTask.Name = "btnEndTask";
            this.btnEndTask.Size = new System.Drawing.Size(75, 23);
            this.btnEndTask.TabIndex = 2;
            this.btnEndTask.Text = "&Stop";
            this.btnEndTask.UseVisualStyleBackColor = true;
            this.btnEndTask.Click += new System.EventHandler(this.btnEndTask_Click);
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(12, 75);
            this.progressBar1.MarqueeAnimationSpeed = 30;
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(357, 23);
            this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.progressBar1.TabIndex = 1;
            // 
            // lblOverallProgress
            // 
            this.lblOverallProgress.AutoSize = true;
            this.lblOverallProgress.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblOverallProgress.Location = new System.Drawing.Point(10, 56);
            this.lblOverallProgress.Name = "lblOverallProgress";
            this.lblOverallProgress.Size = new System.Drawing.Size(146, 13);
            this.lblOverallProgress.TabIndex = 0;
            this.lblOverallProgress.Text = "Collecting event traces...";
            // 
            // ElapseTimer
            // 
            this.ElapseTimer.Tick += new System.EventHandler(this.ElapseTimer_Tick);
            // 
            // DataCollectorTaskRunner
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(384, 142);
            this.Controls.Add(this.panel2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DataCollectorTaskRunner";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Audit Log Search";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DataCollectorTaskRunner_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.DataCollectorTaskRunner_FormClosed);
            this.Load += new System.EventHandler(this.DataCollectorTaskRunner_Load);
            this.panel2.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion Designer
    }
}

/*
 * Runs the collection of Teams event analytics as a progress window. On load it starts one of two
 * background workers and closes itself when that worker completes. With the first-time flag,
 * backgroundWorker2 opens the report database, and GetTeamsAnalyticsStatistics sets up a shared
 * EWS ExchangeService for Exchange Online. It then hands off to GetTeamsAnalyticsEventsDetails,
 * which opens a PowerShell runspace and calls EnumerateItems for each team in
 * Valuestore.SelectedTeamsList. EnumerateItems turns the date-range setting into EWS filters,
 * pages through the team's calendar items and passes them with the open connections to
 * GetEventAnalyticsVolume. Labels and the bar are updated through Invoke when off the UI thread,
 * and errors are logged and recorded once each in Valuestore.errorMessages instead of being
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Text;
using System.Data.Sql;
using System.Data.SqlClient; 
using System.Data.SqlTypes; 
using System.Data.OleDb;
using System.Data.SQLite;
using Microsoft.Win32;
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Globalization;
using System.Management;
using Microsoft.Exchange.WebServices.Auth;
using Microsoft.Exchange.WebServices.Auth.Validation;
using Microsoft.Exchange.WebServices.Data;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Threading;
using MailSuite.Support;
using Mail_Analytics;
using ExchangeMailExtractor;
using NormeBex;
using DataTable = System.Data.DataTable;
using ErrorLog = Pelvera.Office.Application.Logging.ErrorLog;
using MailboxReceipentCollection = MailSuite.Support.TeamsReceipentCollection;

namespace IxneVio.Teams
{
    public partial class FrmTeamsOutputDisplay : System.Windows.Forms.Form
    {
        /// <summary>
        /// Set only by the bool constructor. In Load it picks which worker runs: true runs the team
        /// collection on backgroundWorker2 and false runs BuildAnalyticsQuery on backgroundWorker1.
        /// It also decides what Cancel does.
        /// </summary>
        private bool _isFirstTimeLoad;
        public DataTable recordsTable = new DataTable();
        internal static bool IsFiltered;
        public string FilterQuery = string.Empty;
        private string ReportName = string.Empty;
        private StringBuilder strAttachmentQuery = new StringBuilder("");
        AnalyticsDataCollection objDataColl = new AnalyticsDataCollection();
        /// <summary>
        /// Configured once in GetTeamsAnalyticsStatistics and then shared by the public-folder
        /// lookup and by EnumerateItems, which resets its ImpersonatedUserId for every team before
        /// searching.
        /// </summary>
        ExchangeService Service = new ExchangeService();
        /// <summary>
        /// Given the same user name and password as Service, then connected through Service before
        /// the per-team walk starts.
        /// </summary>
        ExchangeMail mailExtractor = new ExchangeMail();
        /// <summary>
        /// Static, so the value is shared by every instance of this form; it is set to true on each
        /// first-time load.
        /// </summary>
        private static bool alreadyLoaded;
        public bool isCancelled;
        /// <summary>
        /// Filled in GetTeamsAnalyticsEventsDetails. With MFA it is the cached
        /// Valuestore.RegularRunspace and stays open; without MFA it is created per run and torn
        /// down in that method's finally block.
        /// </summary>
        private Runspace runspace;
        /// <summary>
        /// Set to true when the folder selection contains messagefoldersrecursive; nothing in this
        /// form sets it back to false.
        /// </summary>
        public bool IncludeFoldersRecursive;
        string ReportObjectType = string.Empty;
        /// <summary>
        /// Recomputed for every team in EnumerateItems, so after the walk they hold the values of
        /// the last team processed.
        /// </summary>
        public double TotalSizePercentage;
        public double TotalCountPercentage;
        /// <summary>
        /// Divisors for the two percentages. At 0, the double division gives Infinity, or NaN when
        /// the numerator is also 0, rather than throwing.
        /// </summary>
        public int MailboxOverallSizeinKB;
        public int MailboxOverallCount;
        string Reporttype = string.Empty;
        public List<MailboxReceipentCollection> usercon = new List<MailboxReceipentCollection>();
        private int responsetimeusercount;

        /// <summary>
        /// Leaves _isFirstTimeLoad false, so Load runs backgroundWorker1.
        /// </summary>
        public FrmTeamsOutputDisplay()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Passing true makes Load run the full team collection on backgroundWorker2.
        /// </summary>
        public FrmTeamsOutputDisplay(bool isFirstTimeLoad)
        {
            InitializeComponent();
            _isFirstTimeLoad = isFirstTimeLoad;
        }
        /// <summary>
        /// Stores only the report name; _isFirstTimeLoad stays false, so this path also runs
        /// backgroundWorker1.
        /// </summary>
        public FrmTeamsOutputDisplay(string reportNameFromUIConversation)
        {
            InitializeComponent();
            this.ReportName = reportNameFromUIConversation;
        }
        /// <summary>
        /// Both branches switch the bar to marquee before starting a worker. The InvokeRequired
        /// checks let the same statements run correctly from any thread.
        /// </summary>
        private void FrmTeamsOutputDisplay_Load(object sender, EventArgs e)
        {
            if (_isFirstTimeLoad)
            {
                alreadyLoaded = true;
                if (this.InvokeRequired)
                {
                    this.Invoke((MethodInvoker)(() => { label1.Text = "Collecting report data..."; progressBar1.Style = ProgressBarStyle.Marquee; }));
                }
                else
                {
                    label1.Text = "Collecting report data...";
                    progressBar1.Style = ProgressBarStyle.Marquee;
                }
                // Returns at once. DoWork runs on a thread-pool thread, and RunWorkerCompleted
                // closes the form afterwards.
                backgroundWorker2.RunWorkerAsync();
            }
            else
            {
                if (this.InvokeRequired)
                {
                    this.Invoke((MethodInvoker)(() => { progressBar1.Style = ProgressBarStyle.Marquee; }));
                }
                else
                {
                    progressBar1.Style = ProgressBarStyle.Marquee;
                }
                backgroundWorker1.RunWorkerAsync();
            }
        }
        /// <summary>
        /// Runs on the worker thread; however BuildAnalyticsQuery ends, the completion handler
        /// closes the form.
        /// </summary>
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            BuildAnalyticsQuery(dgvExchangeReports);
        }

        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Closing on completion ties the window's life to the work, including after
            // cancellation or an exception in DoWork.
            this.Close();
        }
        /// <summary>
        /// Opens the tenant's report database, primes the progress UI for the selected teams, then
        /// runs the collection. If the open returns false, collection is skipped without a message.
        /// Exceptions are logged and recorded here, so they never reach RunWorkerCompleted through
        /// e.Error.
        /// </summary>
        private void backgroundWorker2_DoWork(object sender, DoWorkEventArgs e)
        {
            string strQuery = string.Empty;
            string strprefill = string.Empty;
            string strUserID = string.Empty;

            try
            {
                Sample clsObj = new Sample();
                if (this.InvokeRequired)
                {
                    this.Invoke((MethodInvoker)(() => { label1.Text = "Processing..."; progressBar1.Style = ProgressBarStyle.Marquee; }));
                }
                else
                {
                    label1.Text = "Processing...";
                    progressBar1.Style = ProgressBarStyle.Marquee;
                }
                var db = Common.GetReportDataBaseName(Valuestore.TenantName, "");
                // On success this fills connection, oledbconn and sqliteconn, which EnumerateItems
                // later passes unchanged to GetEventAnalyticsVolume.
                if (Common.OpenSQLConnection(Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication, db, out connection, out oledbconn, out sqliteconn, Valuestore.DBType, "", Valuestore.accessdblocation))
                {
                    if (Valuestore.SelectedTeamsList != null)
                    {
                        if (this.InvokeRequired)
                        {
                            this.Invoke((MethodInvoker)(() =>
                            {
                                label1.Text = "";
                                label2.Text = "";
                                label3.Text = "";
                                progressBar1.Style = ProgressBarStyle.Marquee;
                                progressBar1.Value = 0;
                                // The maximum is the team count so that progressBar1.Value =
                                // iCount in the team loop stays in range. For example, 3 teams set
                                // values 1, 2 and 3.
                                progressBar1.Maximum = Valuestore.SelectedTeamsList.Count;
                                label1.Text = "Collecting report data...";
                            }));
                        }
                        else
                        {
                            label1.Text = "";
                            label2.Text = "";
                            label3.Text = "";
                            progressBar1.Style = ProgressBarStyle.Marquee;
                            progressBar1.Value = 0;
                            progressBar1.Maximum = Valuestore.SelectedTeamsList.Count;
                            label1.Text = "Collecting report data...";
                        }
                    }
                    // Runs even when SelectedTeamsList is null; GetTeamsAnalyticsEventsDetails
                    // checks for null again before looping.
                    GetTeamsAnalyticsStatistics();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAllMailItemInfo()", ex.Message);
                // Adding a message only when it is not already present keeps
                // Valuestore.errorMessages free of repeats when many teams fail the same way.
                if (!Valuestore.errorMessages.Contains(ex.Message.ToString()))
                    Valuestore.errorMessages.Add(ex.Message);
            }
        }
        private void backgroundWorker2_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                this.Close();

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "bgWorker_RunWorkerCompleted", ex.Message);
                if (!Valuestore.errorMessages.Contains(ex.Message.ToString()))
                    Valuestore.errorMessages.Add(ex.Message);
            }
        }

        /// <summary>
        /// In the first-time path, Cancel requests cancellation, raises the shared flags
        /// Valuestore.IsCancelClicked and Sample.blnCancel, and closes at once. In the other path
        /// it only requests cancellation, and the form closes when backgroundWorker1 completes. If
        /// the worker does not support cancellation, CancelAsync throws, and the catch logs and
        /// closes.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            try
            {
                if (_isFirstTimeLoad)
                {
                    // CancelAsync only sets CancellationPending. The team and folder loops poll it
                    // between items, so an EWS call already under way still finishes.
                    this.backgroundWorker2.CancelAsync();
                    MailSuite.Support.Valuestore.IsCancelClicked = true;
                    Sample.blnCancel = true;
                    this.Close();
                }
                else
                    this.backgroundWorker1.CancelAsync();
            }
            catch (Exception ex)
            {
                // The log entry records which path was active when Cancel failed.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "button1_Click-cancel", $"isFirstTimeLoad = {_isFirstTimeLoad.ToString()}", ex.Message);
                this.Close();
            }
        }

        /// <summary>
        /// Points Service at Exchange Online with the stored credentials and proxy, connects
        /// mailExtractor through it, then runs the per-team walk. A failure anywhere here,
        /// including authentication, is logged and recorded, and the walk does not run.
        /// </summary>
        public void GetTeamsAnalyticsStatistics()
            {
            DataTable mailTable = new DataTable();
            try
            {
                this.isCancelled = false;
                // This callback is process-wide: every HTTPS request that goes through
                // ServicePointManager in the process is checked by Validate from now on.
                System.Net.ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(Validate);
                string strServer = string.Empty;
                string strMailbox = string.Empty;
                string strPassword = string.Empty;
                string strserversplit = string.Empty;
                    strMailbox = Valuestore.UserName;
                    strPassword = Valuestore.Password;
                System.Net.ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(Validate);
                Service.Credentials = new WebCredentials(strMailbox, strPassword);
                Service.WebProxy = setProxy();
                // The timeout is in milliseconds: 300000 ms is five minutes per EWS request.
                Service.Timeout = 300000;
                Service.TraceEnabled = false;
                // SCP lookup only matters for autodiscover, and autodiscover is not needed because
                // Url is set directly below.
                Service.EnableScpLookup = false;

                // Fixed EWS endpoint of Exchange Online, so the service does not depend on the
                // on-premises server settings.
                Service.Url = new Uri("https://outlook.office365.com/EWS/Exchange.asmx");
                mailExtractor.Username = strMailbox;
                mailExtractor.Domainname = String.Empty;
                mailExtractor.password = strPassword;
                mailExtractor.Servername = String.Empty;

                // Called after the extractor's properties are set; Connect receives the Service
                // configured above.
                mailExtractor.GetInput();
                mailExtractor.Connect(Service);
                GetTeamsAnalyticsEventsDetails(mailExtractor);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, nameof(GetTeamsAnalyticsStatistics), ex.Message);
                if (!Valuestore.errorMessages.Contains(ex.Message.ToString()))
                    Valuestore.errorMessages.Add(ex.Message);
            }
        }
        /// <summary>
        /// Accepts a server certificate only when the TLS policy check reports no errors. A name
        /// mismatch, an untrusted chain or a missing certificate fails the connection.
        /// </summary>
        private bool Validate(object sender,
           X509Certificate cert,
           X509Chain chain,
           SslPolicyErrors ssPolicy)
        {
            return ssPolicy == SslPolicyErrors.None;
        }
        /// <summary>
        /// Reads the system default proxy. When that proxy has an address, it attaches the current
        /// user's network credentials and installs a copy as WebRequest.DefaultWebProxy. The same
        /// object is returned for Service.WebProxy, and with no address it is returned unchanged.
        /// Exceptions are only logged.
        /// </summary>
        private static WebProxy setProxy()
        {
            WebProxy DefaultProxy = WebProxy.GetDefaultProxy();
            try
            {
                if (DefaultProxy.Address != null)
                {
                    DefaultProxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                    WebRequest.DefaultWebProxy = new WebProxy(DefaultProxy.Address, DefaultProxy.BypassProxyOnLocal, DefaultProxy.BypassList, DefaultProxy.Credentials);
                }
            }
            catch (Exception exp)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchgReportViewer", "setProxy()", exp.Message);
            }
            return DefaultProxy;
        }
        /// <summary>
        /// Opens or reuses a runspace, switches the bar to block style, then updates the labels for
        /// each selected team and calls EnumerateItems. That call happens once per public folder
        /// found, or once for the team. Cancellation is checked before each team and each folder,
        /// and a skipped team does not advance iCount.
        /// </summary>
        private void GetTeamsAnalyticsEventsDetails(ExchangeMail mailExtractor)
        {
            string functions = "GetTeamsAnalyticsEventsDetails";
            try
            {
                List<SearchFilter> searchFilterCollection = new List<SearchFilter>();
                List<string> IncludeFolders = new List<string>();
                IncludeFolders = objDataColl.GetSelectedFolders(Valuestore.lstAnalyticsMailboxFolder);
                if (Valuestore.lstAnalyticsMailboxFolder.Contains("messagefoldersrecursive"))
                    IncludeFoldersRecursive = true;
                string localServerName = string.Empty;
                // Without MFA, a fresh runspace is built from the stored user name, password and
                // Url on every call and opened if it comes back closed.
                if (!Valuestore.UseMFA)
                {
                    WSManConnectionInfo connectionInfo = null;
                    Common.OpenRunspace(MailSuite.Support.Valuestore.UserName, MailSuite.Support.Valuestore.Password, MailSuite.Support.Valuestore.Url, out runspace, connectionInfo, localServerName);
                    if (runspace.RunspaceStateInfo.State == RunspaceState.Closed)
                    {
                        runspace.Open();
                    }
                }
                else
                {
                    string url = string.Empty;

                    // With MFA, the runspace is cached in Valuestore.RegularRunspace and
                    // reconnected only when its state is Closed, so later runs reuse the same
                    // session.
                    if (MailSuite.Support.Valuestore.RegularRunspace == null)
                    {
                        Common.ConnectToMFA(ref url, out runspace, localServerName);
                        MailSuite.Support.Valuestore.RegularRunspace = runspace;
                    }
                    else
                    {
                        runspace = MailSuite.Support.Valuestore.RegularRunspace;
                        if (runspace.RunspaceStateInfo.State == RunspaceState.Closed)
                        {
                            Common.ConnectToMFA(ref url, out runspace, localServerName);
                            MailSuite.Support.Valuestore.RegularRunspace = runspace;
                        }
                    }
                }
                if (this.InvokeRequired)
                {
                    // Block style makes the bar show Value against the team count set in
                    // backgroundWorker2_DoWork.
                    this.Invoke((MethodInvoker)(() => { progressBar1.Style = ProgressBarStyle.Blocks; label1.Text = "Collecting report data..."; }));
                }
                else
                {
                    progressBar1.Style = ProgressBarStyle.Blocks;
                    label1.Text = "Collecting report data...";
                }
                // Starts at 1 so the first of three teams reads "Processing event: 1 in 3" and
                // sets the bar to 1.
                int iCount = 1;
                string strQuery = string.Empty;
                string strprefill = string.Empty;
                string strUserID = string.Empty;
                string currentObject = "event";
                // An empty or null selection skips the loop, and only the finally block runs.
                if (Valuestore.SelectedTeamsList != null && Valuestore.SelectedTeamsList.Count > 0)
                {
                    foreach (TeamsReceipentCollection TeamsName in Valuestore.SelectedTeamsList)
                    {
                        if (!backgroundWorker2.CancellationPending)
                        {
                            string MailboxName = TeamsName.lstName;
                            string MailBoxrecordstype = TeamsName.Tag;
                            string MailBoxrecordscount = TeamsName.lstEmailAddress;

                            if (this.InvokeRequired)
                            {
                                this.Invoke((MethodInvoker)(() =>
                                {
                                    label2.Text = string.Format("Current {0}: {1}", currentObject, MailboxName);
                                    label4.Text = string.Format("Current {0}: {1}", "folder", "collecting folders...");
                                    label3.Text = string.Format("Processing {0}: {1} in {2}", currentObject, iCount, Valuestore.SelectedTeamsList.Count);
                                    progressBar1.Value = iCount;
                                }));
                            }
                            else
                            {
                                label2.Text = string.Format("Current {0}: {1}", currentObject, MailboxName);
                                label4.Text = string.Format("Current {0}: {1}", "folder", "collecting folders...");
                                label3.Text = string.Format("Processing {0}: {1} in {2}", currentObject, iCount, Valuestore.SelectedTeamsList.Count);
                                progressBar1.Value = iCount;
                            }
                            // When public folders are selected, only one page of up to 100 folders
                            // (offset 0) under that root is listed. EnumerateItems then runs once
                            // per folder for the same team, and only the folder label changes.
                            if (IncludeFolders.Contains("publicfolders"))
                            {
                                int offset = 0;
                                int PageSize = 100;
                                Collection<Folder> folders = new Collection<Folder>();
                                FolderView view = new FolderView(PageSize, offset);
                                Folder.Bind(Service, objDataColl.folderObjectType("publicfolders"));
                                folders = Service.FindFolders(objDataColl.folderObjectType("publicfolders"), view).Folders;
        
                                foreach (Folder folder in folders)
                                {
                                    // A failure for one folder is logged, and the loop moves on to
                                    // the next folder.
                                    try
                                    {
                                        // Checked per folder, so a Cancel stops a long folder list
                                        // between EnumerateItems calls.
                                        if (!backgroundWorker2.CancellationPending)
                                        {
                                            try
                                            {
                                                string columnName = null;
                                                if (this.InvokeRequired)
                                                {
                                                    this.Invoke((MethodInvoker)(() =>
                                                    {
                                                        label4.Text = string.Format("Current {0}: {1}", "folder", folder.DisplayName);
                                                    }));
                                                }
                                                else
                                                {
                                                    label4.Text = string.Format("Current {0}: {1}", "folder", folder.DisplayName);
                                                }
                                                EnumerateItems(TeamsName);
                                            }
                                            catch (Exception ex)
                                            {
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "RunExchangetoSP_foldertypeselse_filteredCollection", ex.Message);
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, functions, ex.Message);
                                    }
                                }
                            }
                            else
                            {
                                if (!backgroundWorker2.CancellationPending)
                                {
                                    try
                                    {
                                        EnumerateItems(TeamsName);
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "RunExchangetoSP_foldertypeselse_filteredCollection", ex.Message);
                                        if (!Valuestore.errorMessages.Contains(ex.Message.ToString()))
                                            Valuestore.errorMessages.Add(ex.Message);
                                    }
                                }
                            }
                            // Incremented only for teams that were processed, which keeps
                            // progressBar1.Value within the maximum.
                            iCount++;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, nameof(GetTeamsAnalyticsEventsDetails), ex.Message);
                if (!Valuestore.errorMessages.Contains(ex.Message.ToString()))
                    Valuestore.errorMessages.Add(ex.Message);
            }
            finally
            {
                // Only the per-run non-MFA runspace is released here; the MFA one stays cached in
                // Valuestore.RegularRunspace.
                if (!Valuestore.UseMFA)
                {
                    runspace.Dispose();
                    runspace.Close();
                    runspace = null;
                }
            }

        }
        /// <summary>
        /// Turns Valuestore.strAnalyticsDateRange, compared in lower case, into EWS filters and
        /// fetches the team's calendar items in pages. It computes size and count percentages
        /// against the mailbox totals and, for the listed report ids, passes the items on with the
        /// open connections. Exceptions are logged and recorded, so one team's failure does not
        /// stop the walk.
        /// </summary>
        private void EnumerateItems(TeamsReceipentCollection MailboxName)
        {
            try
            {
                SearchFilter searchCondition = null;
                string isWithinScope = string.Empty;
                List<Item> allItems = new List<Item>();
                List<SearchFilter> andFilterscope = new List<SearchFilter>();
                ExtendedPropertyDefinition extendedProperty = new ExtendedPropertyDefinition(0x0C1A, MapiPropertyType.StringArray);

                // objSerchfsrch collects AND windows that are built only for lstResourceMailbox.
                // searchCondition is a single bound that is set for every category in the "on or
                // after" and "on or before" cases.
                List<SearchFilter> objSerchfsrch = new List<SearchFilter>();              
                List<SearchFilter> objSerchFilterEvent = new List<SearchFilter>();
                Dictionary<string, string[]> DatewiseFilterKeyValue = new Dictionary<string, string[]>();
                // "anytime" adds no filter, so every calendar item is fetched.
                if (Valuestore.strAnalyticsDateRange.ToLower() != "anytime")
                {
                    DateTime fromDate;
                    DateTime toDate;
                    // "on" spans the whole given day: a value at midnight yields 00:00:00 through
                    // 23:59:59 of that day.
                    if (Valuestore.strAnalyticsDateRange.ToLower() == "on")
                    {
                        fromDate = DateTime.Parse(Valuestore.strAnalyticsDateValue, CultureInfo.InvariantCulture);
                        toDate = fromDate.AddHours(23).AddMinutes(59).AddSeconds(59);

                        // For other categories "on" builds no filter, so the fetch below is
                        // unfiltered.
                        if (Valuestore.ReportCategory == "lstResourceMailbox")
                        {

                            SearchFilter sFilterDT_ExactStart = new SearchFilter.IsGreaterThanOrEqualTo(GetAppSchema(Valuestore.RoomEventSelectedDate), fromDate);
                            SearchFilter sFilterDT_ExactEnd = new SearchFilter.IsLessThanOrEqualTo(GetAppSchema(Valuestore.RoomEventSelectedDate), toDate);
                            objSerchFilterEvent.Add(sFilterDT_ExactStart);
                            objSerchFilterEvent.Add(sFilterDT_ExactEnd);
                            SearchFilter sFilter2 = new SearchFilter.SearchFilterCollection(LogicalOperator.And, objSerchFilterEvent);
                            objSerchfsrch.Add(sFilter2);
                        }
                    }
                    else if (Valuestore.strAnalyticsDateRange.ToLower() == "on or after")
                    {
                        // "on or after" is an inclusive received-date bound. For
                        // lstResourceMailbox it is replaced by the same bound on the property from
                        // GetAppSchema(Valuestore.RoomEventSelectedDate).
                        searchCondition = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, DateTime.Parse(Valuestore.strAnalyticsDateValue, CultureInfo.InvariantCulture));

                        if (Valuestore.ReportCategory == "lstResourceMailbox")
                        {
                            searchCondition = new SearchFilter.IsGreaterThanOrEqualTo(GetAppSchema(Valuestore.RoomEventSelectedDate), DateTime.Parse(Valuestore.strAnalyticsDateValue, CultureInfo.InvariantCulture));
                            andFilterscope.Add(searchCondition);
                        }
                    }
                    else if (Valuestore.strAnalyticsDateRange.ToLower() == "on or before")
                    {
                        // "on or before" is an inclusive upper bound, replaced in the same way for
                        // lstResourceMailbox. Because the value is parsed as given, a date with no
                        // time ends at that day's midnight.
                        searchCondition = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, DateTime.Parse(Valuestore.strAnalyticsDateValue, CultureInfo.InvariantCulture));

                        if (Valuestore.ReportCategory == "lstResourceMailbox")
                        {
                            searchCondition = new SearchFilter.IsLessThanOrEqualTo(GetAppSchema(Valuestore.RoomEventSelectedDate), DateTime.Parse(Valuestore.strAnalyticsDateValue, CultureInfo.InvariantCulture));
                        }
                    }
                    else if (Valuestore.strAnalyticsDateRange.ToLower() == "between")
                    {
                        // Expects text of the form "A to B". Splitting on "to" gives "A " and "
                        // B", and DateTime.Parse accepts the surrounding spaces. With fewer than
                        // two parts, dateValues[1] throws, and the catch below records the error.
                        string[] dateValues = Valuestore.strAnalyticsDateValue.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                        DateTime fromDatetobind = DateTime.Parse(dateValues[0], CultureInfo.InvariantCulture);
                        DateTime toDatetobind = DateTime.Parse(dateValues[1], CultureInfo.InvariantCulture);
                        // Extending the end to 23:59:59 makes the last day count in full.
                        toDatetobind = toDatetobind.AddHours(23).AddMinutes(59).AddSeconds(59);

                        if (Valuestore.ReportCategory == "lstResourceMailbox")
                        {
                            SearchFilter sFilterDT_ExactStart = new SearchFilter.IsGreaterThanOrEqualTo(GetAppSchema(Valuestore.RoomEventSelectedDate), fromDatetobind);
                            SearchFilter sFilterDT_ExactEnd = new SearchFilter.IsLessThanOrEqualTo(GetAppSchema(Valuestore.RoomEventSelectedDate), toDatetobind);
                            objSerchFilterEvent.Add(sFilterDT_ExactStart);
                            objSerchFilterEvent.Add(sFilterDT_ExactEnd);
                            SearchFilter sFilter2 = new SearchFilter.SearchFilterCollection(LogicalOperator.And, objSerchFilterEvent);
                            objSerchfsrch.Add(sFilter2);
                        }
                    }
                    else
                    {
                        // Any other value is a named range that GetRequiredDate turns into pairs
                        // of start text and end text. These are parsed with the current culture,
                        // unlike the invariant culture used above. Filters come from them only for
                        // lstResourceMailbox.
                        DatewiseFilterKeyValue = AnalyticsDataCollection.GetRequiredDate(Valuestore.strAnalyticsDateRange);
                        DateTime DatewiseFilterFromDate = DateTime.Now;
                        DateTime DatewiseFilterToDate = DateTime.Now;
                        if (DatewiseFilterKeyValue.Count > 0)
                        {
                            foreach (KeyValuePair<string, string[]> datecombination in DatewiseFilterKeyValue)
                            {
                                // Each pair gives one window. The key is the start, and the first
                                // array element is the end.
                                DatewiseFilterFromDate = Convert.ToDateTime(datecombination.Key, CultureInfo.CurrentCulture);
                                DatewiseFilterToDate = Convert.ToDateTime(datecombination.Value[0], CultureInfo.CurrentCulture);

                                if (Valuestore.ReportCategory == "lstResourceMailbox")
                                {

                                    // For this report the named range's dates are replaced by the
                                    // single day in strAnalyticsDateValue, from 00:00:00 to
                                    // 23:59:59.
                                    if (Valuestore.ReportId == "Mails_ON_Nw_Hours")
                                    {
                                        DatewiseFilterFromDate = DateTime.Parse(Valuestore.strAnalyticsDateValue, CultureInfo.InvariantCulture);
                                        DatewiseFilterToDate = DatewiseFilterFromDate.AddHours(23).AddMinutes(59).AddSeconds(59);
                                    }
                                    SearchFilter sFilterDT_ExactStart = new SearchFilter.IsGreaterThanOrEqualTo(GetAppSchema(Valuestore.RoomEventSelectedDate), DatewiseFilterFromDate);
                                    SearchFilter sFilterDT_ExactEnd = new SearchFilter.IsLessThanOrEqualTo(GetAppSchema(Valuestore.RoomEventSelectedDate), DatewiseFilterToDate);
                                    objSerchFilterEvent.Add(sFilterDT_ExactStart);
                                    objSerchFilterEvent.Add(sFilterDT_ExactEnd);
                                    SearchFilter sFilter2 = new SearchFilter.SearchFilterCollection(LogicalOperator.And, objSerchFilterEvent);
                                    objSerchfsrch.Add(sFilter2);
                                }
                            }
                        }
                    }
                }
                // The team's events: the items of its group mailbox's calendar, within the date
                // filters above, 100 at a time.
                Service.ImpersonatedUserId = objDataColl.CheckImpersonation(Service, MailboxName.lstEmailAddress) ? new ImpersonatedUserId(ConnectingIdType.SmtpAddress, MailboxName.lstEmailAddress) : null;
                // Copying objSerchfsrch and appending searchCondition puts every active bound into
                // one AND list. When the list is empty, the unfiltered FindItems overload is used.
                List<SearchFilter> scope = new List<SearchFilter>(objSerchfsrch);
                if (searchCondition != null)
                    scope.Add(searchCondition);
                // Binds the calendar of the impersonated team mailbox, or of the signed-in account
                // when impersonation was cleared above.
                Folder calendar = Folder.Bind(Service, WellKnownFolderName.Calendar);
                // Requests offsets 0, 100, 200 and so on until EWS reports MoreAvailable as false.
                // For example, 250 matching items take three requests.
                for (int offset = 0; ; offset += 100)
                {
                    FindItemsResults<Item> page = scope.Count > 0 ? calendar.FindItems(new SearchFilter.SearchFilterCollection(LogicalOperator.And, scope), new ItemView(100, offset)) : calendar.FindItems(new ItemView(100, offset));
                    allItems.AddRange(page.Items);
                    if (!page.MoreAvailable)
                        break;
                }
                // The totals restart at zero for each team. Each item's size is added in KB: an
                // item of 2048 bytes adds 2.0.
                double TotalSize = 0.0;
                TotalSizePercentage = 0.0;
                TotalCountPercentage = 0.0;
                if (allItems.Count > 0)
                {
                    foreach (Item item in allItems)
                    {
                        //Here item.Size gets in bytes
                        TotalSize += double.Parse(item.Size.ToString()) / 1024;
                    }
                }
                //Here we get both total size in KB
                TotalSizePercentage = (TotalSize / double.Parse(MailboxOverallSizeinKB.ToString())) * 100;
                // For example, 25 items against a MailboxOverallCount of 200 give 12.5. A count of
                // 0 against a total of 0 gives NaN.
                int Count = 0;
                Count = allItems.Count;
                TotalCountPercentage = (double.Parse(Count.ToString()) / double.Parse(MailboxOverallCount.ToString())) * 100;

                // GetEventAnalyticsVolume is called only for these categories and report ids; any
                // other combination fetches and measures the items without passing them on.
                if (Valuestore.ReportCategory == "lstMailVolumeReport" || Valuestore.ReportCategory == "lstteamsanalytics")
                {
                    if (Valuestore.ReportId == "mailinbound" || Valuestore.ReportId == "mailoutbound" || Valuestore.ReportId == "mailinoutbound" || Valuestore.ReportId == "TeamsEventAnalyticsLstBoxItem")
                    {
                        // Receives the team's lstName, lstEmailAddress and Tag, together with the
                        // three connections opened in backgroundWorker2_DoWork.
                        objDataColl.GetEventAnalyticsVolume(allItems, MailboxName.lstName, MailboxName.lstEmailAddress, MailboxName.Tag, connection, oledbconn, sqliteconn);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Enumerateitems", ex.Message);
                if (!Valuestore.errorMessages.Contains(ex.Message.ToString()))
                    Valuestore.errorMessages.Add(ex.Message);
            }
        }
    }
}

/*
 * Hosts one of ten reports in a WPF user control and, for the inactive distribution group report,
 * gathers data over remote PowerShell and saves it to a configured database. The constructor picks
 * the report from its integer argument and starts a status updater whose start and cancel events
 * it subscribes to. CollectDistributionGroupData gets a connection from the settings XML, works
 * out the next session number from the highest one stored, lists distribution groups and asks for
 * each group's message trace over the last 30 days. The rows go to SQL Server by bulk copy, or to
 * OLE DB or SQLite by one INSERT per row. Then the report is filled or a no-data panel shown,
 * unless the call is only an empty check, which sets a flag on MainUI instead.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using System.Text;
using System.Windows;
using Pelvera.Office.Application;
using Pelvera.Office.Application.Logging;
using System.Text.RegularExpressions;
using System.IO;
using System.Windows.Controls;
using MailSuite.Support;
using System.Globalization;
using SPOnlineReporter;

namespace IxneVio
{
    /// <summary>
    /// Interaction logic for ChartingReportfive.xaml
    /// </summary>
    public partial class ChartingReportFive : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Passed as the first argument of every ErrorLog entry written by this class.
        /// </summary>
        private string logSource = "ChartingReportFive";
        Label NoDataLabel = new Label();
        string userDateTimeSelection { get; set; }
        StackPanel summaryPanel = new StackPanel();
        Label FooterLabel = new Label();
        Label messageLabel = new Label();
        string currentUserDisplayName = string.Empty;
        List<string> selectedColumns = new List<string>();
        List<string> secondaryKeptColumns = new List<string>();
        /// <summary>
        /// Replaced in each constructor branch by a fresh updater, so this instance only remains
        /// when the constructor argument is outside 1 to 10.
        /// </summary>
        Pelvera.Office.Application.UI.ProcessStatusUpdater thread = new Pelvera.Office.Application.UI.ProcessStatusUpdater(true);
        Dictionary<string, string[]> columnMappings = new Dictionary<string, string[]>();
        string pendingStatus = string.Empty;
        public string txtDateTime { get; set; }
        string reportKey;
        string reportTitle = String.Empty;
        /// <summary>
        /// cancelRequested is only read in the shown code; once true, the group loop keeps
        /// iterating but skips the message trace and row building for the remaining groups.
        /// </summary>
        bool isMailboxReport, cancelRequested;
        bool NeedsInitialization;
        bool isBusy;
        /// <summary>
        /// Counts successful save passes, not rows; CollectDistributionGroupData reads it to choose
        /// between filling the report and showing the no-data panel.
        /// </summary>
        int processedCount;
        public System.Management.Automation.Runspaces.Runspace Msolrunspace;
        /// <summary>
        /// Set to the most recently constructed instance, so code that has no reference to the
        /// control can still reach it.
        /// </summary>
        public static ChartingReportFive chartFive;
        DataTable displayTable;
        DataTable cachedTable;
        DataTable cachedTable2 = new DataTable();
        DataTable reportData = new DataTable();
        /// <summary>
        /// x selects the report: 1 to 10 each set a report key, a title, whether it is a mailbox
        /// report, and a process code for the updater. Any other value leaves reportKey null and
        /// starts nothing. Exceptions are logged and swallowed, so a failing InitializeComponent
        /// still yields a constructed but incomplete control.
        /// </summary>
        public ChartingReportFive(int x)
        {
            try
            {
                InitializeComponent();
                // Assigned before any branch runs, so the static reference already points here
                // when StartProcess raises events.
                chartFive = this;
                if (x == 1)
                {
                    reportKey = "InactiveDistribution";
                    isMailboxReport = false;
                    reportTitle = "Inactive Distribution Groups";
                    // Each branch builds a new updater and subscribes both handlers before
                    // StartProcess, so the start and cancel events cannot fire before anything is
                    // listening.
                    thread = new Pelvera.Office.Application.UI.ProcessStatusUpdater(true);
                    thread.ProcessStart += thread_ProcessStart;
                    thread.ProcessCancel += thread_ProcessCancel;
                    // The second argument differs per report (E1, E4, E6 and so on) and is the
                    // only per-report value passed to the updater here.
                    thread.StartProcess(null, "E1", null);
                }
                else if (x == 2)
                {
                    reportKey = "ArchiveMailbox";
                    isMailboxReport = false;
                    reportTitle = "Users with Archived Mailbox";
                    thread = new Pelvera.Office.Application.UI.ProcessStatusUpdater(true);
                    thread.ProcessStart += thread_ProcessStart;
                    thread.ProcessCancel += thread_ProcessCancel;
                    thread.StartProcess(null, "E4", null);
                }
                else if (x == 3)
                {
                    reportKey = "MailboxAudit";
                    isMailboxReport = true;
                    reportTitle = "Mailbox Audit";
                    thread = new Pelvera.Office.Application.UI.ProcessStatusUpdater(true);
                    thread.ProcessStart += thread_ProcessStart;
                    thread.ProcessCancel += thread_ProcessCancel;
                    thread.StartProcess(null, "E6", null);
                }
                else if (x == 4)
                {
                    reportKey = "MailboxRetention";
                    isMailboxReport = true;
                    reportTitle = "User Retention Policy";
                    thread = new Pelvera.Office.Application.UI.ProcessStatusUpdater(true);
                    thread.ProcessStart += thread_ProcessStart;
                    thread.ProcessCancel += thread_ProcessCancel;
                    thread.StartProcess(null, "E8", null);
                }
                else if (x == 5)
                {
                    reportKey = "ManagePassword";
                    isMailboxReport = true;
                    reportTitle = "User Password Settings";
                    thread = new Pelvera.Office.Application.UI.ProcessStatusUpdater(true);
                    thread.ProcessStart += thread_ProcessStart;
                    thread.ProcessCancel += thread_ProcessCancel;
                    thread.StartProcess(null, "E10", null);
                }
                else if (x == 6)
                {
                    reportKey = "ExternalGroup";
                    isMailboxReport = false;
                    reportTitle = "Groups Accepting External Mails";
                    thread = new Pelvera.Office.Application.UI.ProcessStatusUpdater(true);
                    thread.ProcessStart += thread_ProcessStart;
                    thread.ProcessCancel += thread_ProcessCancel;
                    thread.StartProcess(null, "E12", null);
                }
                else if (x == 7)
                {
                    reportKey = "UserForward";
                    isMailboxReport = false;
                    reportTitle = "Users with Forward Set";
                    thread = new Pelvera.Office.Application.UI.ProcessStatusUpdater(true);
                    thread.ProcessStart += thread_ProcessStart;
                    thread.ProcessCancel += thread_ProcessCancel;
                    thread.StartProcess(null, "E14", null);
                }
                else if (x == 8)
                {
                    reportKey = "OneDriveStorage";
                    isMailboxReport = true;
                    reportTitle = "OneDrive Storage";
                    thread = new Pelvera.Office.Application.UI.ProcessStatusUpdater(true);
                    thread.ProcessStart += thread_ProcessStart;
                    thread.ProcessCancel += thread_ProcessCancel;
                    thread.StartProcess(null, "E15", null);
                }
                else if (x == 9)
                {
                    reportKey = "InActiveOneDrive";
                    isMailboxReport = true;
                    reportTitle = "Inactive OneDrive Users";
                    thread = new Pelvera.Office.Application.UI.ProcessStatusUpdater(true);
                    thread.ProcessStart += thread_ProcessStart;
                    thread.ProcessCancel += thread_ProcessCancel;
                    thread.StartProcess(null, "E18", null);
                }
                else if (x == 10)
                {
                    reportKey = "SiteCollSettings";
                    isMailboxReport = true;
                    reportTitle = "Sites Configured for External Sharing";
                    thread = new Pelvera.Office.Application.UI.ProcessStatusUpdater(true);
                    thread.ProcessStart += thread_ProcessStart;
                    thread.ProcessCancel += thread_ProcessCancel;
                    thread.StartProcess(null, "E19", null);
                }

            }
            catch (Exception er)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "ChartingReportFive", er.Message);
            }
        }

        #region "Enumerate Data"

        /// <summary>
        /// Collects inactive distribution group data and stores it. blnProgressbar controls the
        /// loading panel; emptyCheck true means only probe for data: no report or no-data panel is
        /// shown, and MainUI.chkEmptyStatus8 is set when nothing is found or the connection fails.
        /// Failures at each stage are logged rather than thrown, so the caller always gets control
        /// back.
        /// </summary>
        private void CollectDistributionGroupData(string userName, string passWord, bool blnProgressbar, bool emptyCheck)
        {
            if (blnProgressbar)
            {
                LoadingPanelStart();
            }
            try
            {
                // BeginInvoke queues the status update on the control's dispatcher thread and does
                // not wait, so collection continues at once.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
                {
                    thread.OnProcessStatusUpdate("Collecting report data...");

                }));


            }
            catch (Exception e)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateInactiveDistributionGroup - Collecting Data ", e.Message);
            }

            // Column order matters: SqlBulkCopy below has no column mappings and so maps by
            // position, and the INSERT statements list columns in this same order.
            DataTable dtInactiveDistribution = new DataTable();
            dtInactiveDistribution.Columns.Add("Group Name");
            dtInactiveDistribution.Columns.Add("Identity");
            dtInactiveDistribution.Columns.Add("Display Name");
            dtInactiveDistribution.Columns.Add("Recipient Type");
            dtInactiveDistribution.Columns.Add("Group Type");
            dtInactiveDistribution.Columns.Add("Created Date");
            dtInactiveDistribution.Columns.Add("Last Accessed Date");
            // Typed as DateTime so a group with no trace can hold DBNull here; columns without an
            // explicit type are strings.
            dtInactiveDistribution.Columns["Last Accessed Date"].DataType = typeof(DateTime);
            dtInactiveDistribution.Columns.Add("Sender Address");
            dtInactiveDistribution.Columns.Add("MSession IndexID");
            // Int32 is the one type the INSERT builders pass through as a typed value instead of
            // formatting it as text.
            dtInactiveDistribution.Columns["MSession IndexID"].DataType = typeof(int);
            dtInactiveDistribution.Columns.Add("Refreshed On");
            // Starts as an empty string so that, if sqlAuthentication matches none of the three
            // backends, the session check below still sees an empty value and uses session 1.
            object intsession = "";
            string tableName = "GetInactiveDistributionGroup_tbl";
            // refreshedOn is the same value stamped on every row of this run and is also the end
            // of the message trace window.
            object refreshedOn = ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
            // Start of the trace window: midnight 30 days before today, so the window covers
            // roughly the last 30 days up to the current time.
            object createdon = ConvertValueToDbType(DateTime.Today.AddDays(-30).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
            DatabaseSettings databasesettings = new DatabaseSettings();
            var logfolder = getLogFOlder();
            // The settings file lives in a fixed subfolder under the folder returned by
            // getLogFOlder.
            var Server = logfolder + "\\" + "Pelvera Office 365 Management Suite Settings" + "\\" + "ServerSettings.XML";
            string sqlservername = string.Empty;
            string sqldatabasename = string.Empty;
            string sqluserId = string.Empty;
            Int16 ConnectionMode = 0;
            short sqlAuthentication = 0;
            // Returns the connection object and fills the ref values; sqlAuthentication picks the
            // backend: 0 OLE DB, 1 SQL Server, 2 SQLite. The commands below run without calling
            // Open, so the returned connection must already be open.
            object conProperties = databasesettings.GetSqlServerSettingsFromXML(Server, ref ConnectionMode, ref sqlservername, ref sqldatabasename, ref sqluserId, ref sqlAuthentication, MailSuite.Support.Valuestore.TenantName);
            if (sqlAuthentication == 0)
            {
                OleDbConnection APCon = (OleDbConnection)conProperties;
                // MAX over the session column gives the highest session stored; on an empty table
                // it returns DBNull.
                using (OleDbCommand OLEAPMaxCommand = new OleDbCommand("select MAX([MSession IndexID]) from " + tableName, APCon))
                {
                    intsession = OLEAPMaxCommand.ExecuteScalar();
                }
            }
            else if (sqlAuthentication == 1)
            {
                SqlConnection con = (SqlConnection)conProperties;

                using (SqlCommand coustCommand = new SqlCommand("select MAX([MSession IndexID]) from " + tableName, con))
                {
                    intsession = coustCommand.ExecuteScalar();
                }

            }
            else if (sqlAuthentication == 2)
            {
                SQLiteConnection myCon = (SQLiteConnection)conProperties;
                using (SQLiteCommand oMaxRecord = new SQLiteCommand("select MAX([MSession IndexID]) from " + tableName, myCon))
                {
                    intsession = oMaxRecord.ExecuteScalar();
                }
            }

            int msession;
            // DBNull and an empty string both print as empty, so an empty table starts at session
            // 1. If the stored maximum is 7, this run uses 8, and every row saved below carries
            // that number.
            if (!string.IsNullOrEmpty(intsession.ToString()))
            {
                int insession = int.Parse(intsession.ToString());
                msession = insession;
                msession = msession + 1;
            }
            else
            {
                msession = 1;
            }

            // First create a secure string based on you password of the Office365 Admin
            try
            {
                // The plain password is copied character by character into a SecureString because
                // PSCredential takes the password only in that form.
                SecureString password = new SecureString();
                foreach (char c in passWord)
                {
                    password.AppendChar(c);
                }
                // Next create a credential string using the Office365 Admin UserName and Password
                PSCredential credential = new PSCredential(userName, password);
                // Remote PowerShell connection to the Exchange Online endpoint using the
                // Microsoft.Exchange configuration, with the admin credential supplied by the
                // caller.
                WSManConnectionInfo connectionString = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", credential);
                // Basic authentication sends the username and password built above instead of
                // negotiating a Windows identity.
                connectionString.AuthenticationMechanism = AuthenticationMechanism.Basic;
                // When getproxy reports true, the WinRM client uses the Internet Explorer proxy
                // settings for this connection.
                if (getproxy() == true)
                {
                    connectionString.ProxyAccessType = System.Management.Automation.Remoting.ProxyAccessType.IEConfig;
                }
                // Certificate revocation is not checked, but the certificate authority and the
                // host name on the certificate are still checked.
                connectionString.SkipRevocationCheck = true;
                connectionString.SkipCACheck = false;
                connectionString.SkipCNCheck = false;
                // Allows the service to redirect the connection up to four times before the open
                // fails.
                connectionString.MaximumConnectionRedirectionCount = 4;
                // Both timeouts are in milliseconds, so 50 seconds each for opening and for each
                // operation.
                connectionString.OpenTimeout = 50000;
                connectionString.OperationTimeout = 50000;
                // Creating the runspace does not connect; the connection is made by Open in the
                // inner try, so a failed connection ends in its catch blocks and still reaches the
                // finally block.
                Runspace runspace = RunspaceFactory.CreateRunspace(connectionString);
                PowerShell powerShell = null;

                try
                {
                    // A PSRemotingTransportException from Open or Invoke is handled by the first
                    // catch below, which shows the connection error instead of the no-data panel.
                    runspace.Open();
                    powerShell = PowerShell.Create();

                    PSCommand commands = new PSCommand();

                    // Add a remote command
                    commands.AddCommand("Get-DistributionGroup");
                    // Without ResultSize Unlimited the cmdlet returns only a limited number of
                    // groups.
                    commands.AddParameter("ResultSize", "Unlimited");
                    powerShell.Commands = commands;
                    powerShell.Runspace = runspace;
                    // Execute all of remote commands and store its result
                    Collection<PSObject> results = powerShell.Invoke();

                    // No groups at all goes straight to the no-data handling, or to the empty flag
                    // during an empty check.
                    if (results.Count > 0)
                    {
                        foreach (PSObject result in results)
                        {
                           // Each group's primary SMTP address is both the status text and the
                           // recipient filter for its message trace.
                           var grpSMTP = (string)ConvertValueToDbType(result.Properties["PrimarySmtpAddress"].Value, "System.String");
                            try
                            {
                                // grpSMTP is declared inside the loop body, so each queued
                                // delegate shows its own group's address even if it runs after the
                                // loop has moved on.
                                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
                                {
                                    thread.OnProcessStatusUpdate("Processing date for " + grpSMTP);

                                }));


                            }
                            catch (Exception er)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateInactiveDistributionGroup - Progress Bar Name ", er.Message);
                            }
                            try
                            {
                                // The updater's cancel request is forwarded to CancelProcess; the
                                // loop itself only stops doing work through the cancelRequested
                                // field.
                                if (thread.IsCancelRequested)
                                {
                                    thread.CancelProcess();
                                }
                                if (cancelRequested == false)
                                {
                                    PSCommand commandTMR = new PSCommand();
                                    // The same PowerShell object and runspace are reused for each
                                    // group by replacing its Commands before every Invoke.
                                    commandTMR.AddCommand("Get-MessageTrace");
                                    commandTMR.AddParameter("RecipientAddress", grpSMTP);
                                    // Both ends of the window are passed as the text of the
                                    // converted values, with no explicit format.
                                    commandTMR.AddParameter("StartDate", createdon.ToString());
                                    commandTMR.AddParameter("EndDate", refreshedOn.ToString());
                                    powerShell.Commands = commandTMR;
                                    powerShell.Runspace = runspace;
                                    Collection<PSObject> resultsTrace = powerShell.Invoke();

                                    // Each trace entry becomes its own row, so a group that
                                    // received five messages in the window yields five rows, each
                                    // holding one received time and sender.
                                    if (resultsTrace.Count > 0)
                                    {
                                        foreach (PSObject resultrc in resultsTrace)
                                        {
                                            try
                                            {
                                                // A failure on one trace row is silently dropped
                                                // while the group's other rows are still added.
                                                DataRow workerRow = dtInactiveDistribution.NewRow();
                                                workerRow["Group Name"] = ConvertValueToDbType(result.Properties["Name"].Value, "System.String");
                                                workerRow["Identity"] = ConvertValueToDbType(result.Properties["Identity"].Value, "System.String");
                                                workerRow["Display Name"] = ConvertValueToDbType(result.Properties["DisplayName"].Value, "System.String");
                                                workerRow["Recipient Type"] = ConvertValueToDbType(result.Properties["RecipientType"].Value, "System.String");
                                                workerRow["Group Type"] = ConvertValueToDbType(result.Properties["GroupType"].Value, "System.String");
                                                // WhenCreated is stored unconverted, unlike the
                                                // string properties, which go through
                                                // ConvertValueToDbType.
                                                workerRow["Created Date"] = result.Properties["WhenCreated"].Value;
                                                workerRow["Last Accessed Date"] = resultrc.Properties["Received"].Value;
                                                workerRow["Sender Address"] = ConvertValueToDbType(resultrc.Properties["SenderAddress"].Value, "System.String");
                                                workerRow["MSession IndexID"] = msession;
                                                workerRow["Refreshed On"] = refreshedOn;

                                                dtInactiveDistribution.Rows.Add(workerRow);
                                                // AcceptChanges marks each row as unchanged; it does
                                                // not stop the rows from being written, because the
                                                // save below reads the table directly.
                                                dtInactiveDistribution.AcceptChanges();
                                            }
                                            catch (Exception)
                                            {

                                            }

                                        }
                                    }
                                    else
                                    {
                                        // A group with no trace in the window still gets one row,
                                        // with no last accessed date and an empty sender; such
                                        // rows are how an inactive group shows up in the data.
                                        DataRow workerRow = dtInactiveDistribution.NewRow();
                                        workerRow["Group Name"] = ConvertValueToDbType(result.Properties["Name"].Value, "System.String");
                                        workerRow["Identity"] = ConvertValueToDbType(result.Properties["Identity"].Value, "System.String");
                                        workerRow["Display Name"] = ConvertValueToDbType(result.Properties["DisplayName"].Value, "System.String");
                                        workerRow["Recipient Type"] = ConvertValueToDbType(result.Properties["RecipientType"].Value, "System.String");
                                        workerRow["Group Type"] = ConvertValueToDbType(result.Properties["GroupType"].Value, "System.String");
                                        workerRow["Created Date"] = result.Properties["WhenCreated"].Value;
                                        // The empty sender and this DBNull both print as empty, so
                                        // the INSERT builders below write a literal Null for them.
                                        workerRow["Last Accessed Date"] = DBNull.Value;
                                        workerRow["Sender Address"] = "";
                                        workerRow["MSession IndexID"] = msession;
                                        workerRow["Refreshed On"] = refreshedOn;

                                        dtInactiveDistribution.Rows.Add(workerRow);
                                        dtInactiveDistribution.AcceptChanges();
                                    }
                                }

                            }
                            catch (Exception er)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateInactiveDistributionGroup - Foreach", er.Message);

                            }
                        }
                        // Nothing is saved and processedCount stays unchanged when every group
                        // failed or was skipped.
                        if (dtInactiveDistribution.Rows.Count > 0)
                        {
                            // The backend is picked here from the connection's ToString, which for
                            // these connection types contains the type name, not from
                            // sqlAuthentication as in the MAX query.
                            if (conProperties.ToString().ToLower().Contains("sqlconnection"))
                            {
                                SqlConnection APcopyConection = (SqlConnection)conProperties;
                                // WriteToServer copies every row in the table; without column
                                // mappings the DataTable columns must line up by position with the
                                // destination table's columns.
                                using (SqlBulkCopy sbcp1 = new SqlBulkCopy(APcopyConection))
                                {
                                    // Rows are sent in batches of 100, and a timeout of 0 lets the
                                    // copy run without a time limit.
                                    sbcp1.BatchSize = 100;
                                    sbcp1.BulkCopyTimeout = 0;
                                    sbcp1.DestinationTableName = tableName;
                                    sbcp1.WriteToServer(dtInactiveDistribution);
                                }
                            }
                            else if (conProperties.ToString().ToLower().Contains("oledbconnection"))
                            {
                                // OLE DB and SQLite get one INSERT per row; a failing row is
                                // logged and the loop goes on to the next row, so a save can be
                                // partial.
                                OleDbConnection oleOtherDbConnection = (OleDbConnection)conProperties;
                                foreach (DataRow dr in dtInactiveDistribution.Rows)
                                {
                                    try
                                    {
                                        OleDbCommand savedatas = new OleDbCommand();
                                        StringBuilder sql = new StringBuilder();
                                        // Builds INSERT INTO [table] ([col], ...) VALUES (...);
                                        // column names are wrapped in brackets because they
                                        // contain spaces.
                                        sql.Append(String.Format("INSERT INTO [{0}] ", tableName));
                                        sql.Append("(");
                                        foreach (DataColumn dcfield in dtInactiveDistribution.Columns)
                                        {
                                            try
                                            {
                                                sql.Append(String.Format("[{0}], ", dcfield.ColumnName));
                                            }
                                            catch (Exception err)
                                            {
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "InactiveDistributionGroup - GetUsersInList", err.Message);
                                            }
                                        }
                                        // Removes the comma of the trailing ", ", leaving the
                                        // space: "[Identity], [Refreshed On], " becomes
                                        // "[Identity], [Refreshed On] " before the closing bracket
                                        // is added.
                                        sql.Remove(sql.Length - 2, 1);
                                        sql.Append(")");
                                        sql.Append(" VALUES (");
                                        // Values are visited in the same column order as the
                                        // column list, so each value lines up with its column.
                                        foreach (DataColumn dcfield in dtInactiveDistribution.Columns)
                                        {
                                            string dataText = dr[dcfield.ColumnName].ToString();
                                            // Empty text, which includes DBNull, or the text Null
                                            // is written as a SQL Null literal instead of a
                                            // parameter, so only non-null columns consume a
                                            // placeholder.
                                            if (dataText == "" || dataText == "Null")
                                                dataText = null;
                                            object value = ConvertValueToDbType(dataText, dcfield.DataType.FullName);
                                            if (dataText != null)
                                            {
                                                // OLE DB placeholders are positional, so parameters
                                                // must be added in exactly the order their question
                                                // marks appear.
                                                sql.Append("?, ");
                                                // Every column except the Int32 session number is
                                                // sent as text via String.Format, including the
                                                // DateTime columns.
                                                if (dcfield.DataType.FullName != "System.Int32")
                                                {
                                                    savedatas.Parameters.AddWithValue("?", String.Format("{0}", value));
                                                }
                                                else
                                                {
                                                    savedatas.Parameters.AddWithValue("?", value ?? DBNull.Value);
                                                }
                                            }
                                            else
                                            {
                                                sql.Append(String.Format("{0}, ", "Null"));
                                            }
                                        }
                                        sql.Remove(sql.Length - 2, 1);
                                        string query = sql.Append(")").ToString();
                                        // Collapses doubled brackets, which would appear if a
                                        // column or table name already carried its own brackets.
                                        if (query.ToLower().Contains("[["))
                                        {
                                            query = query.Replace("[[", "[");
                                        }
                                        if (query.ToLower().Contains("]]"))
                                        {
                                            query = query.Replace("]]", "]");
                                        }
                                        savedatas.CommandText = query;
                                        savedatas.Connection = oleOtherDbConnection;
                                        // The connection is the shared one from the settings; it
                                        // is not closed here.
                                        savedatas.ExecuteNonQuery();
                                    }
                                    catch (Exception err)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GetUsersInList", err.Message);
                                    }
                                }
                            }
                            else
                            {
                                // Any connection that is neither SQL Server nor OLE DB is treated
                                // as SQLite.
                                SQLiteConnection mysqlcon = (SQLiteConnection)conProperties;
                                foreach (DataRow dr in dtInactiveDistribution.Rows)
                                {
                                    try
                                    {
                                        SQLiteCommand sqlitecommdata = new SQLiteCommand(mysqlcon);
                                        StringBuilder sql = new StringBuilder();
                                        sql.Append(String.Format("INSERT INTO [{0}] ", tableName));
                                        sql.Append("(");
                                        foreach (DataColumn dcfield in dtInactiveDistribution.Columns)
                                        {
                                            try
                                            {
                                                sql.Append(String.Format("[{0}], ", dcfield.ColumnName));
                                            }
                                            catch (Exception err)
                                            {
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "InactiveDistributionGroup - GetUsersInList", err.Message);
                                            }
                                        }
                                        sql.Remove(sql.Length - 2, 1);
                                        sql.Append(")");
                                        sql.Append(" VALUES (");
                                        foreach (DataColumn dcfield in dtInactiveDistribution.Columns)
                                        {
                                            string dataText = dr[dcfield.ColumnName].ToString();
                                            if (dataText == "" || dataText == "Null")
                                                dataText = null;
                                            object value = ConvertValueToDbType(dataText, dcfield.DataType.FullName);
                                            if (dataText != null)
                                            {
                                                // Names are numbered by the current parameter count,
                                                // so skipped null columns leave no gaps: with Last
                                                // Accessed Date and Sender Address null, MSession
                                                // IndexID becomes @p6 rather than @p8.
                                                string paramName = "@p" + sqlitecommdata.Parameters.Count;
                                                sql.Append(String.Format("{0}, ", paramName));
                                                // Same rule as the OLE DB path: only the Int32
                                                // column keeps its typed value.
                                                if (dcfield.DataType.FullName != "System.Int32")
                                                {
                                                    sqlitecommdata.Parameters.AddWithValue(paramName, String.Format("{0}", value));
                                                }
                                                else
                                                {
                                                    sqlitecommdata.Parameters.AddWithValue(paramName, value ?? DBNull.Value);
                                                }
                                            }
                                            else
                                            {
                                                sql.Append(String.Format("{0}, ", "Null"));
                                            }
                                        }
                                        // Same trailing ", " trim as for the column list, applied
                                        // to the value list.
                                        sql.Remove(sql.Length - 2, 1);
                                        string query = sql.Append(")").ToString();
                                        if (query.ToLower().Contains("[["))
                                        {
                                            query = query.Replace("[[", "[");
                                        }
                                        if (query.ToLower().Contains("]]"))
                                        {
                                            query = query.Replace("]]", "]");
                                        }
                                        sqlitecommdata.CommandText = query;
                                        sqlitecommdata.ExecuteNonQuery();
                                    }
                                    catch (Exception err)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GetUsersInList", err.Message);
                                    }

                                }
                            }
                            // Counts a successful save pass rather than rows. Only a nonzero count
                            // lets the report be shown.
                            processedCount++;
                        }
                        // Only a normal run shows a result; an empty check with data found leaves
                        // chkEmptyStatus8 untouched.
                        if (emptyCheck == false)
                        {
                            // processedCount is shared across calls, so an earlier successful save
                            // also lets this call fill the report.
                            if (processedCount != 0)
                            {
                                FillInactiveDistributionGroup(false);
                            }
                            else
                            {
                                NodataPanel();
                            }
                        }
                    }
                    else
                    {
                        if (emptyCheck == false)
                        {
                            NodataPanel();
                        }
                        else
                        {
                            // Signals to the main UI that this report had no groups to list.
                            MainUI.chkEmptyStatus8 = true;
                        }
                    }
                }
                catch (System.Management.Automation.Remoting.PSRemotingTransportException er)
                {
                    // A transport failure, such as a failed connection or authentication, shows
                    // the connection error in a normal run and sets the empty flag during an empty
                    // check; it is logged in both cases.
                    if (emptyCheck == false)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateInactiveDistributionGroup - PSRemotingTransportException", er.Message);
                        ShowConnectionError();
                    }
                    else
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateInactiveDistributionGroup - PSRemotingTransportException", er.Message);
                        MainUI.chkEmptyStatus8 = true;
                    }
                }
                catch (Exception er)
                {
                    // Any other failure in the remote session is logged and treated as no data.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateInactiveDistributionGroup - RunSpaceOpen", er.Message);
                    if (emptyCheck == true)
                    {
                        MainUI.chkEmptyStatus8 = true;
                    }
                    else
                    {
                        NodataPanel();
                    }
                }
                finally
                {
                    // Clean-up runs whether collection succeeded or not; each step shares one try,
                    // so a failure part way is logged and the remaining steps are skipped.
                    try
                    {
                        runspace.Close();
                        runspace.Dispose();
                        runspace = null;
                        powerShell.Dispose();
                        powerShell = null;
                        credential = null;

                    }
                    catch (Exception er)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateInactiveDistributionGroup - RunSpaceClose", er.Message);
                    }
                }
            }
            catch (Exception er)
            {
                // Catches failures building the credential or the connection settings, before any
                // runspace exists.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateInactiveDistributionGroup - PsCredentials", er.Message);
            }
            // The loading panel is stopped whatever was saved; the no-data or connection-error
            // panel keeps its message in place of the grid.
            if (blnProgressbar)
            {
                LoadingPanelStop(false);
            }
        }
        #endregion
    }
}

/*
 * Collects message traces for every member of each selected group over a chosen date range, stores
 * them in an Access, SQL Server or SQLite table, and shows a borderless progress dialog while it
 * works. Loading the form starts a stopwatch, a UI timer and a background worker. The worker loads
 * database settings, makes sure the table exists, then runs the inbound pass, the outbound pass or
 * both. Each pass resolves group members over HTTP and queries traces per member, per day and per
 * half day, in pages of up to 1000, writing each page before fetching the next. One remote
 * PowerShell runspace is carried through the loop and rebuilt when it ages or stops answering. The
 * worker and the UI timer share currentActivity, and Cancel sets a static flag that the paging
 * loop checks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web;
using System.Windows.Forms;
using Newtonsoft.Json;
using Pelvera.Office.Application.Logging;
using SPOnlineReporter;
using MailSuite.Support;

namespace Mail_Analytics.Group_Traffic_Reports
{
    /// <summary>
    /// Runs one collection per shown instance. Work begins in the Load handler, and the form closes
    /// itself when the worker completes, whether the collection finished, was cancelled or failed.
    /// It always closes because every exception inside the worker is caught and logged, so the
    /// completion handler always runs.
    /// </summary>
    public class GroupTrafficStatus : Form
    {
        private IContainer components;
        private Label lblMailboxName;
        internal Label ElapsedTimeLabel;
        internal Label TimeLabel;
        private ProgressBar pgBar;
        private Button btnClose;
        /// <summary>
        /// Ticks on the UI thread to refresh the elapsed-time and activity labels. It is started in
        /// the Load handler and stopped in the completion handler.
        /// </summary>
        private System.Windows.Forms.Timer timer1;
        /// <summary>
        /// Runs bgWorker_DoWork off the UI thread, so the blocking HTTP, PowerShell and database
        /// calls below never freeze the dialog.
        /// </summary>
        private BackgroundWorker bgWorker;
        /// <summary>
        /// Sent with every log entry from this form. The second argument of each WriteToLog call
        /// names the step that logged, which is how a log line is traced back to its place here.
        /// </summary>
        private string logCategory = "Mail_Analytics.Group_Traffic_Reports_GroupTrafficStatus";
        /// <summary>
        /// Measures total time since Load for TimeLabel. It is never reset, unlike
        /// collectionStartTime, which restarts on each runspace refresh.
        /// </summary>
        private Stopwatch timee = new Stopwatch();
        /// <summary>
        /// Remote PowerShell endpoint used by both runspace-opening paths when MFA is off. The MFA
        /// path connects through Common.ConnectToMFA instead and does not use this value.
        /// </summary>
        private string serviceUrl = "https://outlook.office365.com/powershell-liveid/";
        /// <summary>
        /// The one table that all three stores create and insert into. It is spliced into the
        /// CREATE and INSERT text rather than passed as a parameter, so it must stay a plain
        /// identifier.
        /// </summary>
        private string tableName = "GroupTrafficData";
        /// <summary>
        /// Running total of traces fetched, summed over every page, group and direction. It is
        /// static, so it spans dialog instances, and this class only ever adds to it.
        /// </summary>
        public static int itemsProcessed;
        /// <summary>
        /// Serves two purposes: it is the age reference for the runspace refresh in the paging
        /// loop, and it is the stamp written to every row's CurrentDate. Because the refresh resets
        /// it, rows fetched after a refresh carry the refresh time.
        /// </summary>
        public DateTime collectionStartTime = DateTime.Now;
        /// <summary>
        /// Runspace age limit in seconds. 870 s is 14 min 30 s; once the runspace has been open
        /// that long, the paging loop closes it and a new one is built before the next query.
        /// </summary>
        private int runspaceTimeInterval = 870;
        /// <summary>
        /// This flag is static and is reset to false when a dialog is created, so Cancel stops
        /// only the collection of the dialog that is open.
        /// </summary>
        private static bool stopProcessing;
        /// <summary>
        /// Written by the worker thread and read by timer1_Tick on the UI thread. The label picks
        /// up whatever text was last assigned, at most once every five elapsed seconds.
        /// </summary>
        private string currentActivity = "Collecting mails...";
        /// <summary>
        /// Only builds the controls. Collection does not start here but in the Load handler.
        /// </summary>
        public GroupTrafficStatus()
        {
            InitializeComponent();
            stopProcessing = false;
        }
        /// <summary>
        /// Order matters here. The SQL Server settings must be copied into Valuestore before the
        /// table step and the writes, because both read them from there. The table must exist
        /// before any page is inserted.
        /// </summary>
        private void bgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Restarted here so that both the runspace age and the rows' CurrentDate count
                // from the start of the work, not from construction.
                collectionStartTime = DateTime.Now;
                DatabaseSettings dbsettings = new DatabaseSettings();
                string strlogfolder = Common.getLogFOlder();
                // With log folder L this reads L\<settings folder>\ServerSettings.XML, and the
                // tenant name is passed to pick out the settings.
                string filePath = string.Format("{0}\\{1}\\{2}.XML", strlogfolder, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                string strServerName = string.Empty;
                string strUserName = string.Empty;
                string strPassword = string.Empty;
                short shAuth = 0x0;
                short shType = 0x0;
                // The ref values start as empty strings and zeros. If the reader leaves them
                // untouched, the table step below uses store type 0, the Access file.
                dbsettings.GetSqlServerSettingsFromXML(filePath, ref shAuth, ref strServerName, ref strUserName, ref strPassword, ref shType, Valuestore.TenantName);
                // Copied into shared Valuestore fields because CreateTrafficLogTables and
                // WriteToSql read the server, user, password and authentication mode from there,
                // not from these locals.
                Valuestore.SqlAuthentication = shAuth;
                Valuestore.SqlServerName = strServerName;
                Valuestore.SqlUserName = strUserName;
                Valuestore.SqlPassword = strPassword;
                // Chooses its store from shType, read from the settings file. Each page write
                // later chooses its store from Valuestore.DBType.
                CreateTrafficLogTables(shType);
                // Exact, case-sensitive match. Any report id other than the two named ones runs
                // both passes, inbound first and then outbound, into the same table.
                if (Valuestore.ReportId == "GroupTrafficLogs_Inbound")
                {
                    CollectTrafficData("GroupTrafficLogs_Inbound");
                }
                else if (Valuestore.ReportId == "GroupTrafficLogs_Outbound")
                {
                    CollectTrafficData("GroupTrafficLogs_Outbound");
                }
                else
                {
                    CollectTrafficData("GroupTrafficLogs_Inbound");
                    CollectTrafficData("GroupTrafficLogs_Outbound");
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged. The worker then ends normally, so the completion
                // handler still closes the form.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logCategory, "bgWorker_DoWork", ex.Message);
            }
        }
        /// <summary>
        /// Creates tableName in the store picked by DBType (0 is the Access .mdb file, 1 is SQL
        /// Server, anything else is the SQLite file), but only when the table does not already
        /// exist. An existing table is never altered, so a column added to ReturnDataTable does not
        /// reach databases that already hold the table, and inserts naming that column will fail
        /// there.
        /// </summary>
        private void CreateTrafficLogTables(short DBType)
        {
            try
            {
                // For tenant T and log folder L the Access file is L\DB\T.mdb, the same path
                // WriteToAccess opens.
                if (DBType == 0)
                {
                    SqlConnection sqlConn = null;
                    OleDbConnection oleDbConn = null;
                    SQLiteConnection sqliteConn = null;
                    try
                    {
                        string strdbPath = string.Format("{0}\\{1}\\{2}.mdb", Common.getLogFOlder(), "DB", Valuestore.TenantName);
                        // With type 0 only the OLE DB connection is expected, so the success flag
                        // is followed by a check that oleDbConn is actually open.
                        if (Common.OpenSQLConnection("", "", "", 0, "", out sqlConn, out oleDbConn, out sqliteConn, 0, "CreateTrafficReportTables", strdbPath))
                        {
                            if (oleDbConn != null && oleDbConn.State == ConnectionState.Open)
                            {
                                // Table names are matched exactly through List.Contains, so a
                                // table differing only in letter case counts as absent and a
                                // create is attempted.
                                if (Common.GetAllTableNamesinDB(sqlConn, oleDbConn, sqliteConn, 0).Contains(tableName) == false)
                                {
                                    StringBuilder columnBuilder = new StringBuilder();
                                    // These column names must match ReturnDataTable one for one,
                                    // because every writer inserts each DataTable column by name.
                                    // Text columns use the Access LONGTEXT type.
                                    columnBuilder.Append("[Organization] LONGTEXT, [GroupName] LONGTEXT, [MailboxName] LONGTEXT, [MessageId] LONGTEXT, [MessageType] LONGTEXT, [Received Date] datetime, [SenderAddress] LONGTEXT, [RecipientAddress] LONGTEXT, [Subject] LONGTEXT, [Status] LONGTEXT, [ToIP] LONGTEXT, [FromIP] LONGTEXT, [Size] integer, [MessageTraceId] LONGTEXT, [Start Date] datetime, [End Date] datetime, [Index] integer, [CurrentDate] datetime, [TenantName] LONGTEXT");
                                    string columns = columnBuilder.ToString().Trim();
                                    Common.ExecuteQuery(string.Format("create table {0}({1})", tableName, columns), sqlConn, oleDbConn, sqliteConn, 0, "CreateTrafficLogTables");
                                }
                                // The connection is closed only on the path where it was found
                                // open. If the create throws, the outer catch logs it and skips
                                // these two calls.
                                oleDbConn.Close();
                                oleDbConn.Dispose();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logCategory, "CreateTrafficLogTables", ex.Message);
                    }
                }
                else if (DBType == 1)
                {
                    SqlConnection sqlConn = null;
                    OleDbConnection oleDbConn = null;
                    SQLiteConnection sqliteConn = null;
                    // The report database name comes from the tenant name. OpenSQLConnection
                    // receives it together with the server settings copied into Valuestore in
                    // bgWorker_DoWork.
                    string databaseName = Common.GetReportDataBaseName(Valuestore.TenantName, string.Empty);
                    try
                    {
                        // Requires both the success flag and an open sqlConn. Otherwise nothing is
                        // created and nothing is logged on this path.
                        if (Common.OpenSQLConnection(Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication, databaseName, out sqlConn, out oleDbConn, out sqliteConn, 1, "", "") && sqlConn != null && sqlConn.State == ConnectionState.Open)
                        {
                            List<string> tables = Common.GetAllTableNamesinDB(sqlConn, oleDbConn, sqliteConn, 1);
                            try
                            {
                                if (tables.Contains(tableName) == false)
                                {
                                    StringBuilder columnBuilder = new StringBuilder();
                                    // Same columns as the other stores, with SQL Server types:
                                    // nvarchar(max) for text, int and datetime elsewhere.
                                    columnBuilder.Append("[Organization] nvarchar(max), [GroupName] nvarchar(max), [MailboxName] nvarchar(max), [MessageId] nvarchar(max), [MessageType] nvarchar(max), [Received Date] datetime, [SenderAddress] nvarchar(max), [RecipientAddress] nvarchar(max), [Subject] nvarchar(max), [Status] nvarchar(max), [ToIP] nvarchar(max), [FromIP] nvarchar(max), [Size] int, [MessageTraceId] nvarchar(max), [Start Date] datetime, [End Date] datetime, [Index] int, [CurrentDate] datetime, [TenantName] nvarchar(max)");
                                    string columns = columnBuilder.ToString().Trim();
                                    Common.ExecuteQuery(string.Format("create table {0}({1})", tableName, columns), sqlConn, oleDbConn, sqliteConn, 1, "CreateTrafficLogTables");
                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logCategory, "CreateTrafficLogTables", ex.Message);
                            }
                            // Reached even when the create failed, because the inner catch has
                            // already handled that failure, so the connection is released either
                            // way.
                            sqlConn.Close();
                            sqlConn.Dispose();
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logCategory, "CreateTrafficLogTables", ex.Message);
                    }
                }
                else
                {
                    // Any DBType other than 0 or 1 lands here. This matches WriteToDatabase, which
                    // also sends every other value to SQLite.
                    SqlConnection sqlConn = null;
                    OleDbConnection oleDbConn = null;
                    SQLiteConnection sqliteConn = null;
                    try
                    {
                        // The SQLite file sits beside the Access one, as L\DB\T.sqlite, and
                        // WriteToSqlite opens the same path.
                        string strdbPath = string.Format("{0}\\{1}\\{2}.sqlite", Common.getLogFOlder(), "DB", Valuestore.TenantName);
                        if (Common.OpenSQLConnection("", "", "", 0, "", out sqlConn, out oleDbConn, out sqliteConn, 2, "CreateTrafficReportTables", strdbPath))
                        {
                            if (sqliteConn != null && sqliteConn.State == ConnectionState.Open)
                            {
                                if (Common.GetAllTableNamesinDB(sqlConn, oleDbConn, sqliteConn, 2).Contains(tableName) == false)
                                {
                                    StringBuilder columnBuilder = new StringBuilder();
                                    // SQLite accepts the bracketed names and the loose
                                    // nvarchar/int/datetime type names as declared types.
                                    columnBuilder.Append("[Organization] nvarchar, [GroupName] nvarchar, [MailboxName] nvarchar, [MessageId] nvarchar, [MessageType] nvarchar, [Received Date] datetime, [SenderAddress] nvarchar, [RecipientAddress] nvarchar, [Subject] nvarchar, [Status] nvarchar, [ToIP] nvarchar, [FromIP] nvarchar, [Size] int, [MessageTraceId] nvarchar, [Start Date] datetime, [End Date] datetime, [Index] int, [CurrentDate] datetime, [TenantName] nvarchar");
                                    // Removes surrounding whitespace and any trailing comma. This
                                    // list has no trailing comma, so only whitespace would change.
                                    string columns = columnBuilder.ToString().Trim().TrimEnd(',');
                                    Common.ExecuteQuery(string.Format("create table {0}({1})", tableName, columns), sqlConn, oleDbConn, sqliteConn, 2, "CreateTrafficLogTables");
                                }
                                sqliteConn.Close();
                                sqliteConn.Dispose();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logCategory, "CreateTrafficLogTables", ex.Message);
                    }
                }


            }
            catch (Exception ex)
            {
                // Catches anything thrown outside the per-store try blocks, such as the
                // string.Format or path building that precedes them.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logCategory, "CreateTablesInDb", ex.Message);
            }
        }
        /// <summary>
        /// Runs one direction of collection. It fixes the date window, opens or reuses a runspace,
        /// and then walks groups, then members, then days, then two half-day windows, then pages.
        /// Each non-empty page is mapped into the shared DataTable, written through WriteToDatabase
        /// and cleared, so at most one page of rows is held at once. Failures are caught at each
        /// level and skip only that level's unit: a failed page ends its half day, a failed group
        /// ends that group, and the remaining units still run.
        /// </summary>
        private void CollectTrafficData(string reportIdentifier)
        {
            DataTable dataTable = new DataTable();
            try
            {
                string resultFolder = Common.getLogFOlder();
                // One table shape for the whole pass. It is reused for every page and emptied
                // after each write.
                dataTable = ReturnDataTable();
                DateTime startDate = DateTime.Now;
                DateTime endDate = DateTime.Now;
                // Fallback window: midnight ten days ago through 23:59:59 today, which is eleven
                // calendar days. The switch below replaces it unless parsing throws first or a
                // "between" value does not split into two parts.
                startDate = DateTime.Now.AddDays(-10);
                startDate = startDate.Date;
                endDate = DateTime.Now;
                endDate = endDate.Date;
                endDate = endDate.AddHours(23);
                endDate = endDate.AddMinutes(59);
                endDate = endDate.AddSeconds(59);
                try
                {
                    // now is today's midnight, so yesterday is one second earlier, 23:59:59 on the
                    // previous day. Only its date part is used.
                    DateTime now = DateTime.Today;
                    DateTime yesterday = now.AddSeconds(-1);

                    // Matched exactly and in lower case. Any value other than the four named ones
                    // falls to default, which reads strAnalyticsDateValue as a single day.
                    string range = Valuestore.strAnalyticsDateRange;
                    switch (range)
                    {

                        // Starts six days back at midnight and ends at 23:59:59 today: seven
                        // calendar days, today included.
                        case "last 7 days":
                            endDate = DateTime.Now.Date;
                            endDate = endDate.AddHours(23);
                            endDate = endDate.AddMinutes(59);
                            endDate = endDate.AddSeconds(59);
                            startDate = DateTime.Now.AddDays(-6);
                            startDate = startDate.Date;
                            break;
                        case "today":
                            // now is already midnight, so the window runs from 00:00:00 to
                            // 23:59:59 today.
                            startDate = now.Date;
                            endDate = now.AddHours(23);
                            endDate = endDate.AddMinutes(59);
                            endDate = endDate.AddSeconds(59);
                            break;
                        case "yesterday":
                            startDate = yesterday.Date;
                            // yesterday.Date is midnight at the start of the previous day, so
                            // adding 23:59:59 ends the window at 23:59:59 on that same day.
                            endDate = yesterday.Date.AddHours(23);
                            endDate = endDate.AddMinutes(59);
                            endDate = endDate.AddSeconds(59);
                            break;
                        case "between":
                            {
                                // Expects the text "<start> to <end>". Each half is parsed with
                                // the invariant culture, so month-first forms such as MM/dd/yyyy
                                // are read as written.
                                string[] parts = Valuestore.strAnalyticsDateValue.Split(new[] { " to " }, StringSplitOptions.RemoveEmptyEntries);

                                // Any split other than exactly two parts leaves the eleven-day
                                // fallback window in place, without logging anything.
                                if (parts.Length == 2)
                                {
                                    startDate = Convert.ToDateTime(parts[0], CultureInfo.InvariantCulture);
                                    startDate = startDate.Date;
                                    endDate = Convert.ToDateTime(parts[1], CultureInfo.InvariantCulture);
                                    endDate = endDate.Date;
                                    endDate = endDate.AddHours(23);
                                    endDate = endDate.AddMinutes(59);
                                    endDate = endDate.AddSeconds(59);
                                }
                                break;
                            }
                        default:
                            {
                                // A single day: the same value gives both ends, and its midnight
                                // through 23:59:59 becomes the window.
                                startDate = Convert.ToDateTime(Valuestore.strAnalyticsDateValue, CultureInfo.InvariantCulture);
                                startDate = startDate.Date;
                                endDate = Convert.ToDateTime(Valuestore.strAnalyticsDateValue, CultureInfo.InvariantCulture);
                                endDate = endDate.Date;
                                endDate = endDate.AddHours(23);
                                endDate = endDate.AddMinutes(59);
                                endDate = endDate.AddSeconds(59);
                                break;
                            }
                    }
                }
                catch (Exception ex)
                {
                    // A parse failure keeps whatever was already assigned. If the start date fails
                    // in default or between, both ends keep the fallback; if only the end date
                    // fails, the new start is paired with the fallback end.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logCategory, "collecttrafficdata - getdaterange", ex.Message);
                }

                // runSpaceInstance is declared outside the loops so that refreshes and
                // revalidation can replace it in place. powerShellInstance ends up holding the
                // last pipeline created.
                PowerShell powerShellInstance = null;
                Runspace runSpaceInstance = null;
                try
                {
                    // Without a saved profile no runspace is opened here and the variable stays
                    // null. CheckIfRunspaceIsValid then tries CreateRunspaceInstance, which
                    // depends on the same profile.
                    if (ProfileManagerBase.IsProfileExist(Valuestore.UserName))
                    {
                        NetworkCredential networkCredential = (NetworkCredential)ProfileManagerBase.GetNetworkCredentials(Valuestore.UserName);
                        PSCredential credential = null;
                        if (!Valuestore.UseMFA)
                        {
                            // PSCredential takes a SecureString, so the stored plain password is
                            // copied into one character by character.
                            var securestring = new System.Security.SecureString();
                            foreach (char c in networkCredential.Password)
                            {
                                securestring.AppendChar(c);
                            }
                            credential = new PSCredential(networkCredential.UserName, securestring);
                            // Targets the Exchange remote shell schema on serviceUrl. The
                            // connection info is handed to Common.OpenRunspace, which produces the
                            // runspace through its out parameter.
                            var connectionInfo = new WSManConnectionInfo(new Uri(serviceUrl), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", credential);
                            Common.OpenRunspace(networkCredential.UserName, networkCredential.Password, serviceUrl, out runSpaceInstance, connectionInfo, "WildCard");
                            // The runspace is opened here only if it is still in BeforeOpen, so a
                            // runspace that OpenRunspace already opened is not opened a second
                            // time.
                            if (runSpaceInstance.RunspaceStateInfo.State == RunspaceState.BeforeOpen)
                            {
                                runSpaceInstance.Open();
                            }
                        }
                        else
                        {
                            string emailAddress = string.Empty;
                            // With MFA, one runspace is shared through Valuestore.RegularRunspace
                            // and reused across calls. That is why the cleanup at the end closes
                            // the runspace only when MFA is off. A closed one cannot reopen, so it
                            // is replaced by a new connection.
                            if (Valuestore.RegularRunspace == null || Valuestore.RegularRunspace.RunspaceStateInfo.State == RunspaceState.Closed)
                            {
                                Common.ConnectToMFA(ref emailAddress, out runSpaceInstance, "WildCard");
                                Valuestore.RegularRunspace = runSpaceInstance;
                            }
                            else
                            {
                                runSpaceInstance = Valuestore.RegularRunspace;
                                if (runSpaceInstance.RunspaceStateInfo.State == RunspaceState.BeforeOpen)
                                {
                                    try
                                    {
                                        runSpaceInstance.Open();
                                    }
                                    catch { }
                                }
                            }
                        }

                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logCategory, "CollectTrafficData - openrunspace", ex.Message);
                }
                // Each entry's Key is passed on as the group id for member lookup, and its
                // Value[0] is stored as the row's GroupName.
                foreach (var recepients in Valuestore.RecipientCollection)
                {
                    try
                    {
                        // GetGroupMembers returns an empty list on any failure, so such a group
                        // yields no rows and the loop moves on to the next group.
                        var Groupuser = GetGroupMembers(recepients.Key, runSpaceInstance);
                        foreach (var mailbox in Groupuser)
                        {
                            if (reportIdentifier == "GroupTrafficLogs_Inbound")
                            {
                                // Updated once per member, so the dialog shows which mailbox is
                                // being queried. With two passes, the received wording is followed
                                // later by the sent wording.
                                currentActivity = string.Format("Collecting received mails for: {0}", mailbox);
                            }
                            else
                            {
                                currentActivity = string.Format("Collecting sent mails for: {0}", mailbox);
                            }
                            // Every calendar day from the start date through the end date,
                            // inclusive. The seven-day range gives seven iterations per member.
                            foreach (DateTime eachday in EachDay(startDate, endDate))
                            {
                                try
                                {
                                    // Splits each day into two queries: 00:00:00 to 12:00:00, then
                                    // 12:00:00 to 23:59:59. Each half has its own paging and its
                                    // own page cap.
                                    for (int hourLoop = 0; hourLoop <= 1; hourLoop++)
                                    {
                                        try
                                        {
                                            bool hasMoreResults = true;
                                            int pageNum = 1;
                                            string sDate = string.Empty;
                                            string eDate = string.Empty;
                                            if (hourLoop == 0)
                                            {
                                                // Times are sent as MM/dd/yyyy HH:mm:ss with the
                                                // invariant culture, so the text does not depend on
                                                // the machine's locale.
                                                sDate = eachday.Date.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                                                eDate = eachday.Date.AddHours(12).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                                            }
                                            else
                                            {
                                                sDate = eachday.Date.AddHours(12).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                                                eDate = eachday.Date.AddHours(23).AddMinutes(59).AddSeconds(59).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                                            }
                                            // Paging ends on the first empty page, on Cancel, or
                                            // after page 1000. At PageSize 1000 that caps one half
                                            // day for one mailbox at 1,000,000 traces.
                                            while (hasMoreResults && !stopProcessing && pageNum <= 1000)
                                            {
                                                try
                                                {
                                                    // Checked before every page. Once the runspace is
                                                    // 870 s old, the clock restarts and the runspace is
                                                    // torn down here, and the validity check that
                                                    // follows builds a replacement.
                                                    if ((DateTime.Now - collectionStartTime).TotalSeconds >= runspaceTimeInterval)
                                                    {
                                                        collectionStartTime = DateTime.Now;
                                                        if (Valuestore.UseMFA)
                                                        {
                                                            // Clearing the shared reference makes
                                                            // CreateRunspaceInstance connect afresh instead of
                                                            // handing back the instance that is about to be
                                                            // closed.
                                                            Valuestore.RegularRunspace = null;
                                                        }
                                                        runSpaceInstance.Close();
                                                        runSpaceInstance.Dispose();
                                                        runSpaceInstance = null;
                                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logCategory, "CollectTrafficData_Runspace 15", "Runspace open for 15 minutes, trying to create new runspace");
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logCategory, "CollectTrafficData_Runspace 15", ex.Message);
                                                }
                                                // Runs before every page and may swap
                                                // runSpaceInstance for a new instance through ref.
                                                // It also rebuilds when the variable is null, which
                                                // covers the refresh above and a failed first open.
                                                CheckIfRunspaceIsValid(ref runSpaceInstance);
                                                string commandText = string.Empty;
                                                // Doubling single quotes keeps the value inside the
                                                // single-quoted argument, so a'b is sent as 'a''b'.
                                                // A null member name becomes an empty string.
                                                string quotedMailbox = (mailbox ?? string.Empty).Replace("'", "''");
                                                if (reportIdentifier == "GroupTrafficLogs_Inbound")
                                                {
                                                    // The inbound pass filters by recipient and the
                                                    // outbound pass by sender. With any other identifier
                                                    // the command text stays empty.
                                                    commandText = string.Format("Get-MessageTrace -RecipientAddress '{0}' -StartDate '{1}' -EndDate '{2}' -PageSize 1000 -Page {3}", quotedMailbox, sDate, eDate, pageNum);
                                                }
                                                else if (reportIdentifier == "GroupTrafficLogs_Outbound")
                                                {
                                                    commandText = string.Format("Get-MessageTrace -SenderAddress '{0}' -StartDate '{1}' -EndDate '{2}' -PageSize 1000 -Page {3}", quotedMailbox, sDate, eDate, pageNum);
                                                }
                                                // The full command text, page number included, is
                                                // logged before each call, which shows in the log
                                                // where a run stopped.
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logCategory, "Diag - CollectTrafficData_CommandText", commandText);
                                                powerShellInstance = PowerShell.Create().AddScript(commandText);
                                                powerShellInstance.Runspace = runSpaceInstance;
                                                // If Invoke throws, the "12 hrs" catch below ends
                                                // this half day and moves on. Errors the command
                                                // writes to its error stream do not throw; they are
                                                // only logged below.
                                                Collection<PSObject> outputCollection = powerShellInstance.Invoke();
                                                try
                                                {
                                                    if (powerShellInstance.Streams.Error.Count > 0)
                                                    {
                                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logCategory, "Diag - CollectTrafficData_GetErrors_HadErrors", "True");
                                                        foreach (var error in powerShellInstance.Streams.Error)
                                                        {
                                                            if (error != null && error.Exception != null)
                                                            {
                                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logCategory, "Diag - CollectTrafficData_GetErrors_foreach", error.Exception.Message);
                                                            }
                                                        }
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logCategory, "CollectTrafficData_GetErrors", ex.Message);
                                                }
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logCategory, "Diag - ResultCount", outputCollection.Count);
                                                // An empty result ends paging for this half day,
                                                // including when the command failed and wrote only
                                                // errors.
                                                if (outputCollection.Count > 0)
                                                {
                                                    // Counts traces returned, not rows written. A row
                                                    // that fails mapping or insertion is still counted
                                                    // here.
                                                    itemsProcessed = itemsProcessed + outputCollection.Count;
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logCategory, "Diag - ItemsProcessed", itemsProcessed);
                                                    foreach (PSObject outputItem in outputCollection)
                                                    {
                                                        try
                                                        {
                                                            DataRow dr = dataTable.NewRow();
                                                            // A trace that lacks one of the read properties
                                                            // makes Properties[...] return null and .Value
                                                            // throw, which drops that trace through the catch
                                                            // below while the rest of the page continues.
                                                            dr["Organization"] = outputItem.Properties["Organization"].Value;
                                                            dr["MessageId"] = outputItem.Properties["MessageId"].Value;
                                                            // The raw value goes first into a DateTime column,
                                                            // which must accept it. A successful conversion then
                                                            // overwrites it with local time, and a failed one
                                                            // leaves the raw value in place.
                                                            dr["Received Date"] = outputItem.Properties["Received"].Value;
                                                            DateTime value = DateTime.Now;
                                                            try
                                                            {
                                                                value = Convert.ToDateTime(outputItem.Properties["Received"].Value, CultureInfo.InvariantCulture);
                                                                // ToLocalTime treats a UTC or unspecified value as
                                                                // UTC and shifts it to the machine's zone. A value
                                                                // already marked local is left unchanged.
                                                                dr["Received Date"] = value.ToLocalTime();
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logCategory, "CollectTrafficData_foreach_received", ex.Message);
                                                            }
                                                            dr["SenderAddress"] = outputItem.Properties["SenderAddress"].Value;
                                                            dr["MailboxName"] = mailbox;
                                                            // The group's display value from
                                                            // RecipientCollection, not the id that was used to
                                                            // look up its members.
                                                            dr["GroupName"] = recepients.Value[0];
                                                            if (reportIdentifier == "GroupTrafficLogs_Inbound")
                                                            {
                                                                dr["MessageType"] = "Inbound";
                                                            }
                                                            else if (reportIdentifier == "GroupTrafficLogs_Outbound")
                                                            {
                                                                dr["MessageType"] = "Outbound";
                                                            }
                                                            dr["RecipientAddress"] = outputItem.Properties["RecipientAddress"].Value;
                                                            dr["Subject"] = outputItem.Properties["Subject"].Value;
                                                            dr["Status"] = outputItem.Properties["Status"].Value;
                                                            dr["ToIP"] = outputItem.Properties["ToIP"].Value;
                                                            dr["FromIP"] = outputItem.Properties["FromIP"].Value;
                                                            dr["Size"] = outputItem.Properties["Size"].Value;
                                                            try
                                                            {
                                                                // Assigning the raw value above already needs an
                                                                // int-compatible type. This parse then replaces it
                                                                // with an int built from its text, and a parse
                                                                // failure is only logged.
                                                                dr["Size"] = int.Parse(outputItem.Properties["Size"].Value.ToString());
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logCategory, "CollectTrafficData_foreach_size", ex.Message);
                                                            }
                                                            dr["MessageTraceId"] = outputItem.Properties["MessageTraceId"].Value;
                                                            dr["Start Date"] = outputItem.Properties["StartDate"].Value;
                                                            DateTime value2 = DateTime.Now;
                                                            try
                                                            {
                                                                // Unlike Received, StartDate and EndDate are stored
                                                                // as converted, with no shift to local time.
                                                                value2 = Convert.ToDateTime(outputItem.Properties["StartDate"].Value, CultureInfo.InvariantCulture);
                                                                dr["Start Date"] = value2;
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logCategory, "CollectTrafficData_foreach_start", ex.Message);
                                                            }
                                                            dr["End Date"] = outputItem.Properties["EndDate"].Value;
                                                            DateTime value3 = DateTime.Now;
                                                            try
                                                            {
                                                                value3 = Convert.ToDateTime(outputItem.Properties["EndDate"].Value, CultureInfo.InvariantCulture);
                                                                dr["End Date"] = value3;
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logCategory, "CollectTrafficData_foreach_end", ex.Message);
                                                            }
                                                            dr["Index"] = outputItem.Properties["Index"].Value;
                                                            try
                                                            {
                                                                // Same pattern as Size: the raw value first, then
                                                                // the int parsed from its text.
                                                                dr["Index"] = int.Parse(outputItem.Properties["Index"].Value.ToString());
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logCategory, "CollectTrafficData_foreach_Index", ex.Message);
                                                            }
                                                            // The run stamp, not the fetch time. After a
                                                            // runspace refresh it takes the refresh moment
                                                            // instead.
                                                            dr["CurrentDate"] = collectionStartTime;
                                                            dr["TenantName"] = Valuestore.TenantName;
                                                            dataTable.Rows.Add(dr);
                                                            // Marks the row unchanged. The writers enumerate
                                                            // every row in Rows whatever its state, so this does
                                                            // not affect what gets written.
                                                            dataTable.AcceptChanges();
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logCategory, "CollectTrafficData_foreach", ex.Message);
                                                        }
                                                    }
                                                    // The page number moves on before the write, so a
                                                    // failed write does not cause the same page to be
                                                    // requested again.
                                                    pageNum++;
                                                    // The store is chosen by Valuestore.DBType at write
                                                    // time, and WriteToDatabase swallows and logs its
                                                    // own failures, so the page loop goes on either way.
                                                    WriteToDatabase(dataTable, Valuestore.DBType, resultFolder);
                                                    // Emptying the table after each write keeps memory
                                                    // to one page and stops rows from being written
                                                    // twice.
                                                    dataTable.Rows.Clear();
                                                }
                                                else
                                                {
                                                    hasMoreResults = false;
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logCategory, "CollectTrafficData - foreachdate - 12 hrs", ex.Message);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logCategory, "CollectTrafficData - foreachdate", ex.Message);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logCategory, "CollectTrafficData - foreachrecipient", ex.Message);
                    }
                }
                try
                {
                    // A non-MFA runspace belongs to this pass and is closed here. Under MFA the
                    // shared runspace is left open in Valuestore.RegularRunspace for later passes
                    // and calls.
                    if (!Valuestore.UseMFA && runSpaceInstance != null)
                    {
                        runSpaceInstance.Close();
                        runSpaceInstance.Dispose();
                        runSpaceInstance = null;
                    }
                    powerShellInstance.Dispose();
                    powerShellInstance = null;

                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logCategory, "CollectTrafficData - runspace", ex.Message);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logCategory, "CollectTrafficData", ex.Message);
            }
        }
        /// <summary>
        /// Lists the userPrincipalName of every member of one group by calling the groups members
        /// endpoint under Valuestore.AzureResourceUrl with a bearer token. It follows nextPage
        /// links until none is returned. The runspace parameter is not read. Any failure is logged
        /// and ends in an empty or partial list, never an exception.
        /// </summary>
        private List<string> GetGroupMembers(string GroupID, Runspace runSpaceInstance)
        {
            List<string> Members = new List<string>();
            try
            {
                var members = new MailSuite.Support.GraphProperties.RootObject();
                List<MailSuite.Support.GraphProperties.PropertyBag> groups = new List<MailSuite.Support.GraphProperties.PropertyBag>();
                // One token is fetched per call and reused for every page of this group.
                string access_token = Common.GetAuthResult();
                var client = new HttpClient();
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + access_token);
                var uri = string.Format(Valuestore.AzureResourceUrl + "/beta/groups/{0}/members", GroupID);
                do
                {
                    // The first request uses the built uri. Every later request uses the nextPage
                    // link taken from the previous response as it stands.
                    if (!string.IsNullOrEmpty(members.nextPage))
                    {
                        uri = members.nextPage;
                    }
                    // .Result blocks until the response arrives. This runs on the worker thread,
                    // so the dialog keeps repainting meanwhile.
                    var result = client.GetAsync(uri, HttpCompletionOption.ResponseContentRead).Result;
                    var resultString = result.Content.ReadAsStringAsync().Result;
                    try
                    {
                        if (result.IsSuccessStatusCode == false)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logCategory, "enemerategroup", result.ReasonPhrase);
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logCategory, "enemerategroup", resultString);
                        }
                    }
                    catch { }
                    // The body is parsed as it is. A failed
                    // response is still parsed, and the whole method falls to its catch if that
                    // body has no value list.
                    members = JsonConvert.DeserializeObject<MailSuite.Support.GraphProperties.RootObject>(resultString);
                    foreach (var member in members.value)
                    {
                        try
                        {
                            groups.Add(member);
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logCategory, "Enumerategroup", ex.Message);
                        }
                    }

                } while (!string.IsNullOrEmpty(members.nextPage));
                // Members is filled only after every page has been read, so a failure partway
                // through paging returns an empty list rather than the pages already read.
                if (groups != null && groups.Count > 0)
                {
                    foreach (var group in groups)
                    {
                        try
                        {
                            // A member without a userPrincipalName is added as null. The paging
                            // loop's quoting step turns it into an empty address.
                            Members.Add(group.userPrincipalName);
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logCategory, "GetGroupMembers", ex.Message);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logCategory, "GetGroupMembers", ex.Message);
            }
            return Members;
        }

        /// <summary>
        /// Runs on the UI thread once DoWork returns. It stops both clocks and closes the dialog.
        /// </summary>
        private void bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            timee.Stop();
            timer1.Stop();
            Close();

        }
        /// <summary>
        /// Yields each midnight from from.Date through thru.Date inclusive; time parts are ignored.
        /// A start later than the end yields nothing. Days are produced lazily as the caller
        /// iterates.
        /// </summary>
        public IEnumerable<DateTime> EachDay(DateTime from, DateTime thru)
        {
            for (var day = @from.Date; day.Date <= thru.Date; day = day.AddDays(1))
                yield return day;
        }
        /// <summary>
        /// Defines the row shape for every page. The writers build their column and value lists
        /// from this table, so names and order here fix the INSERT text and must match the CREATE
        /// statements. Columns added without a type hold strings.
        /// </summary>
        private DataTable ReturnDataTable()
        {
            DataTable dtMailDetail = new DataTable();
            try
            {
                dtMailDetail.Columns.Add("Organization");
                dtMailDetail.Columns.Add("GroupName");
                dtMailDetail.Columns.Add("MailboxName");
                dtMailDetail.Columns.Add("MessageId");
                dtMailDetail.Columns.Add("MessageType");
                dtMailDetail.Columns.Add("Received Date", typeof(DateTime));
                dtMailDetail.Columns.Add("SenderAddress");
                dtMailDetail.Columns.Add("RecipientAddress");
                dtMailDetail.Columns.Add("Subject");
                dtMailDetail.Columns.Add("Status");
                dtMailDetail.Columns.Add("ToIP");
                dtMailDetail.Columns.Add("FromIP");
                dtMailDetail.Columns.Add("Size", typeof(int));
                dtMailDetail.Columns.Add("MessageTraceId");
                dtMailDetail.Columns.Add("Start Date", typeof(DateTime));
                dtMailDetail.Columns.Add("End Date", typeof(DateTime));
                dtMailDetail.Columns.Add("Index", typeof(int));
                dtMailDetail.Columns.Add("CurrentDate", typeof(DateTime));
                dtMailDetail.Columns.Add("TenantName");
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logCategory, "ReturnDataTable", ex.Message);
            }
            return dtMailDetail;
        }
        /// <summary>
        /// Shows the stopwatch as days.hours:minutes:seconds: an elapsed time of 1 h 2 min 5 s
        /// shows as 00.01:02:05.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            try
            {
                if (timee.IsRunning)
                {
                    TimeSpan ts = timee.Elapsed;
                    TimeLabel.Text = String.Format("{0:00}.{1:00}:{2:00}:{3:00}", ts.Days, ts.Hours, ts.Minutes, ts.Seconds);
                    // The activity label refreshes only in elapsed seconds divisible by five (0,
                    // 5, 10 and so on), so it can trail the worker by a few seconds.
                    if (ts.Seconds % 5 == 0)
                    {
                        lblMailboxName.Text = currentActivity;
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed update blanks the time label instead of leaving stale text, and the
                // ticking carries on.
                TimeLabel.Text = string.Empty;
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logCategory, "ElapsedTimer_Tick", ex.Message);
            }
        }
        /// <summary>
        /// Starts the stopwatch, then the label timer, then the worker. The completion handler
        /// stops the first two, which ties the shown time to the length of the collection.
        /// </summary>
        private void MailDeliveryStatus_Load(object sender, EventArgs e)
        {
            try
            {
                timee.Start();
                timer1.Start();
                bgWorker.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logCategory, "MailDeliveryStatus_Load", ex.Message);
            }
        }
        /// <summary>
        /// Sets the flag only; the worker is not cancelled through its own API. The running
        /// Get-MessageTrace call finishes, the paging loop then stops, and the outer loops still
        /// walk the remaining groups, members and days, fetching member lists but sending no
        /// further trace queries.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            stopProcessing = true;
        }
        /// <summary>
        /// Writes nothing for an empty table. DBType 1 goes to SQL Server and 0 to the .mdb file
        /// that CreateTrafficLogTables made; any other DBType goes to the SQLite file.
        /// </summary>
        private void WriteToDatabase(DataTable dtDataTable, short DBType, string resultsfolder)
        {
            try
            {
                if (dtDataTable.Rows.Count != 0)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logCategory, "Diag - CollectTrafficData_Dbtype", DBType);
                    if (DBType == 1)
                    {
                        WriteToSql(dtDataTable);
                    }
                    else if (DBType == 0)
                    {
                        WriteToAccess(dtDataTable);
                    }
                    else
                    {
                        WriteToSqlite(dtDataTable);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logCategory, "WriteToDatabase", ex.Message);
            }
        }
        /// <summary>
        /// Inserts a page into the tenant's SQLite file inside one transaction, one parameterised
        /// INSERT per row. A row that throws is logged and counted as failed, and the others are
        /// still committed. The written, failed and skipped counts are logged at the end, or zeros
        /// when the connection did not open.
        /// </summary>
        private void WriteToSqlite(DataTable dtDataTable)
        {

            try
            {
                int tracesWritten = 0;
                int tracesFailed = 0;
                int tracesSkipped = 0;
                SqlConnection sqlConn = null;
                OleDbConnection oleDbConn = null;
                SQLiteConnection sqliteConn = null;
                string strdbPath = string.Format("{0}\\{1}\\{2}.sqlite", Common.getLogFOlder(), "DB", Valuestore.TenantName);
                if (Common.OpenSQLConnection("", "", "", 0, "", out sqlConn, out oleDbConn, out sqliteConn, 2, "TrafficDataCollector", strdbPath))
                {
                    if (sqliteConn != null && sqliteConn.State == ConnectionState.Open)
                    {
                        SQLiteCommand cmd = sqliteConn.CreateCommand();
                        // One transaction per page, so a page of up to 1000 rows is committed in a
                        // single step.
                        SQLiteTransaction myTransaction = sqliteConn.BeginTransaction();
                        foreach (DataRow row in dtDataTable.Rows)
                        {
                            try
                            {
                                row["SenderAddress"].ToString();
                                row["RecipientAddress"].ToString();
                                // Of these calls, only this conversion can throw. A row whose
                                // Received Date is empty converts from an empty string, fails, and
                                // is counted in tracesFailed without being written.
                                DateTime receivedTime = Convert.ToDateTime(row["Received Date"].ToString(), CultureInfo.CurrentCulture);
                                receivedTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                                row["MessageTraceId"].ToString();
                                // bStatus starts false and nothing changes it, so every row goes
                                // to the insert branch.
                                bool bStatus = false;
                                if (bStatus == false)
                                {
                                    // The command is shared across rows, so its parameters are
                                    // cleared before each row's set is added.
                                    cmd.Parameters.Clear();
                                    StringBuilder cmdstring = new StringBuilder();
                                    cmdstring.Append(string.Format("INSERT INTO [{0}] ", tableName));
                                    cmdstring.Append("(");
                                    foreach (DataColumn column in dtDataTable.Columns)
                                    {
                                        try
                                        {
                                            cmdstring.Append(string.Format("[{0}], ", column.ColumnName));
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "WritetoDatabase", ex.Message);
                                        }
                                    }
                                    // Removes the comma of the final ", ", leaving a space, so
                                    // "[TenantName], " becomes "[TenantName] " before ")" is
                                    // added.
                                    cmdstring.Remove(cmdstring.Length - 2, 1);
                                    cmdstring.Append(")");
                                    cmdstring.Append(" VALUES (");
                                    int parameterIndex = 0;
                                    foreach (DataColumn item in dtDataTable.Columns)
                                    {
                                        string columnValue = row[item.ColumnName].ToString();
                                        // An empty cell, including DBNull whose text is empty,
                                        // becomes null and is bound below as DBNull.
                                        if (columnValue == "")
                                        {
                                            columnValue = null;
                                        }
                                        if (item.DataType.FullName == "System.DateTime")
                                        {
                                            // The cell's text is read back in the current culture,
                                            // the same culture DataRow.ToString used to write it,
                                            // and sent as MM/dd/yyyy HH:mm:ss. A null here
                                            // converts to DateTime.MinValue, not NULL.
                                            columnValue = Convert.ToDateTime(columnValue, CultureInfo.CurrentCulture).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                                        }
                                        // Parameters are numbered in column order, @p0 to @p18 for
                                        // the 19 columns, matching the VALUES list built alongside
                                        // them.
                                        string parameterName = string.Format("@p{0}", parameterIndex++);
                                        cmd.Parameters.AddWithValue(parameterName, (object)columnValue ?? DBNull.Value);
                                        cmdstring.Append(string.Format("{0}, ", parameterName));
                                    }
                                    cmdstring.Remove(cmdstring.Length - 2, 1);
                                    string query = cmdstring.Append(")").ToString();
                                    // Collapses doubled brackets, which would appear only if a
                                    // column name already carried its own brackets.
                                    if (query.ToLower().Contains("[["))
                                    {
                                        query = query.Replace("[[", "[");
                                    }
                                    if (query.ToLower().Contains("]]"))
                                    {
                                        query = query.Replace("]]", "]");
                                    }
                                    cmd.CommandText = query;

                                    // Only an affected-row count above zero counts as written.
                                    int status = cmd.ExecuteNonQuery();
                                    if (status > 0)
                                    {
                                        tracesWritten++;

                                    }
                                }
                                else
                                {
                                    tracesSkipped++;
                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logCategory, "WriteToSqlite", ex.Message);
                                tracesFailed++;
                            }
                        }
                        //Committing the transaction.
                        myTransaction.Commit();
                        cmd.Dispose();
                        sqliteConn.Close();
                        sqliteConn.Dispose();
                    }
                }
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logCategory, "Diag - CollectTrafficData_WriteToSQlite_written", tracesWritten);
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logCategory, "Diag - CollectTrafficData_WriteToSQlite_failed", tracesFailed);
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logCategory, "Diag - CollectTrafficData_WriteToSQlite_skipped", tracesSkipped);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logCategory, "WriteToSqlite", ex.Message);
            }
        }
        /// <summary>
        /// Inserts a page into the tenant's SQL Server report database, building the same
        /// parameterised INSERT as WriteToSqlite. Each row runs in its own command with no
        /// surrounding transaction, so rows before a failure stay written. Counts are logged as in
        /// the SQLite writer.
        /// </summary>
        private void WriteToSql(DataTable dtDataTable)
        {
            try
            {
                SqlConnection sqlConn = null;
                int tracesWritten = 0;
                int tracesFailed = 0;
                int tracesSkipped = 0;
                OleDbConnection oleDbConn = null;
                SQLiteConnection sqliteConn = null;
                string databaseName = Common.GetReportDataBaseName(Valuestore.TenantName, string.Empty);
                if (Common.OpenSQLConnection(Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication, databaseName, out sqlConn, out oleDbConn, out sqliteConn, 1, "", "") && sqlConn != null && sqlConn.State == ConnectionState.Open)
                {
                    foreach (DataRow row in dtDataTable.Rows)
                    {
                        try
                        {
                            row["SenderAddress"].ToString();
                            row["RecipientAddress"].ToString();
                            // As in the SQLite writer, this conversion is the only call here that
                            // matters: an empty Received Date fails the row.
                            DateTime receivedTime = Convert.ToDateTime(row["Received Date"].ToString(), CultureInfo.CurrentCulture);
                            receivedTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                            row["MessageTraceId"].ToString();
                            bool bStatus = false;
                            if (bStatus == false)
                            {
                                // A new parameter list and a new command are made per row, so no
                                // parameters carry over from one row to the next.
                                List<SqlParameter> parameters = new List<SqlParameter>();
                                StringBuilder cmdstring = new StringBuilder();
                                cmdstring.Append(string.Format("INSERT INTO [{0}] ", tableName));
                                cmdstring.Append("(");
                                foreach (DataColumn column in dtDataTable.Columns)
                                {
                                    try
                                    {
                                        cmdstring.Append(string.Format("[{0}], ", column.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logCategory, "WriteToSql", ex.Message);
                                    }
                                }
                                cmdstring.Remove(cmdstring.Length - 2, 1);
                                cmdstring.Append(")");
                                cmdstring.Append(" VALUES (");
                                foreach (DataColumn item in dtDataTable.Columns)
                                {
                                    string columnValue = row[item.ColumnName].ToString();
                                    if (columnValue == "")
                                    {
                                        columnValue = null;
                                    }
                                    if (item.DataType.FullName == "System.DateTime")
                                    {
                                        // Dates are sent as invariant MM/dd/yyyy HH:mm:ss text,
                                        // which SQL Server converts to datetime on insert.
                                        columnValue = Convert.ToDateTime(columnValue, CultureInfo.CurrentCulture).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                                    }
                                    // Names come from the list's current count, giving @p0 through
                                    // @p18 in column order.
                                    string parameterName = string.Format("@p{0}", parameters.Count);
                                    parameters.Add(new SqlParameter(parameterName, (object)columnValue ?? DBNull.Value));
                                    cmdstring.Append(string.Format("{0}, ", parameterName));
                                }
                                cmdstring.Remove(cmdstring.Length - 2, 1);
                                string query = cmdstring.Append(")").ToString();
                                if (query.ToLower().Contains("[["))
                                {
                                    query = query.Replace("[[", "[");
                                }
                                if (query.ToLower().Contains("]]"))
                                {
                                    query = query.Replace("]]", "]");
                                }
                                SqlCommand cmd = new SqlCommand(query, sqlConn);
                                cmd.Parameters.AddRange(parameters.ToArray());
                                int statuss = cmd.ExecuteNonQuery();
                                if (statuss > 0)
                                {
                                    tracesWritten++;

                                }
                            }
                            else
                            {
                                tracesSkipped++;
                            }

                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logCategory, "WriteToSql", ex.Message);
                            tracesFailed++;
                        }
                    }
                    // Closed only when the connection opened. If it did not, the counts below are
                    // all zero.
                    sqlConn.Close();
                    sqlConn.Dispose();
                }
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logCategory, "Diag - CollectTrafficData_WriteToSQl_written", tracesWritten);
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logCategory, "Diag - CollectTrafficData_WriteToSQl_failed", tracesFailed);
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logCategory, "Diag - CollectTrafficData_WriteToSQl_skipped", tracesSkipped);

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logCategory, "WriteToSql", ex.Message);
            }
        }
        /// <summary>
        /// Inserts each row into the tenant's .mdb file, whose table CreateTrafficLogTables made,
        /// one statement per row as WriteToSql does.
        /// </summary>
        private void WriteToAccess(DataTable dtDataTable)
        {
            try
            {
                SqlConnection sqlConn = null;
                OleDbConnection oleDbConn = null;
                SQLiteConnection sqliteConn = null;
                // Same path that CreateTrafficLogTables uses for type 0, so the insert finds the
                // table created there.
                string strdbPath = string.Format("{0}\\{1}\\{2}.mdb", Common.getLogFOlder(), "DB", Valuestore.TenantName);
                if (Common.OpenSQLConnection("", "", "", 0, "", out sqlConn, out oleDbConn, out sqliteConn, 0, "TrafficDataCollector", strdbPath) && oleDbConn != null && oleDbConn.State == ConnectionState.Open)
                {
                    foreach (DataRow row in dtDataTable.Rows)
                    {
                        try
                        {
                            StringBuilder columns = new StringBuilder();
                            StringBuilder values = new StringBuilder();
                            using (OleDbCommand cmd = new OleDbCommand(string.Empty, oleDbConn))
                            {
                                // OLE DB parameters are positional: one "?" per column, in column
                                // order. Dates are sent as dates, and an empty cell as NULL.
                                foreach (DataColumn item in dtDataTable.Columns)
                                {
                                    // Dates are converted back from the row's current-culture text
                                    // into DateTime objects, so OLE DB receives real dates rather
                                    // than formatted strings.
                                    string columnValue = row[item.ColumnName].ToString();
                                    columns.Append(string.Format("[{0}], ", item.ColumnName));
                                    values.Append("?, ");
                                    cmd.Parameters.AddWithValue(string.Format("@p{0}", item.Ordinal), columnValue == "" ? DBNull.Value : item.DataType.FullName == "System.DateTime" ? (object)Convert.ToDateTime(columnValue, CultureInfo.CurrentCulture) : columnValue);
                                }
                                // TrimEnd removes the trailing ", " from both lists, giving
                                // ([Organization], ..., [TenantName]) VALUES (?, ..., ?).
                                cmd.CommandText = string.Format("INSERT INTO [{0}] ({1}) VALUES ({2})", tableName, columns.ToString().TrimEnd(',', ' '), values.ToString().TrimEnd(',', ' '));
                                cmd.ExecuteNonQuery();
                            }
                        }
                        catch (Exception ex)
                        {
                            // Failures are logged per row only. Unlike the other writers, this one
                            // keeps no counts.
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logCategory, "WriteToAccess", ex.Message);
                        }
                    }
                    oleDbConn.Close();
                    oleDbConn.Dispose();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logCategory, "WriteToAccess", ex.Message);
            }
        }
        /// <summary>
        /// Makes sure the ref runspace can take the next command, replacing it through
        /// CreateRunspaceInstance when it is null, not Opened, or reports no available session. A
        /// runspace in the Opened state is probed with Get-PSSession, and only the first session's
        /// Availability is looked at. Every close and rebuild failure is logged and swallowed, so
        /// the caller always goes on to the query.
        /// </summary>
        private void CheckIfRunspaceIsValid(ref Runspace runspaceInstance)
        {
            try
            {
                if (runspaceInstance != null)
                {
                    // Any state other than Opened, such as BeforeOpen, Broken or Closed, is
                    // handled by closing, disposing and rebuilding.
                    if (runspaceInstance.RunspaceStateInfo.State != RunspaceState.Opened)
                    {
                        try
                        {
                            try
                            {
                                runspaceInstance.Close();
                                runspaceInstance.Dispose();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logCategory, "CheckIfRunspaceIsValid - open 1", ex.Message);
                            }
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logCategory, "CheckIfRunspaceIsValid - open 1", "Runspace not open, creating new runspace");
                            CreateRunspaceInstance(ref runspaceInstance);
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logCategory, "CheckIfRunspaceIsValid - open", ex.Message);
                        }
                    }
                    else
                    {
                        // A one-command pipeline on the same runspace checks that the remote
                        // session is still alive before the next page is requested.
                        using (PowerShell powerShell = PowerShell.Create())
                        {
                            PSCommand psCmd1 = new PSCommand();
                            psCmd1.AddCommand("Get-PSSession");
                            powerShell.Commands = psCmd1;
                            powerShell.Runspace = runspaceInstance;
                            Collection<PSObject> outputCollection1 = powerShell.Invoke();
                            if (outputCollection1 != null && outputCollection1.Count > 0)
                            {
                                // Read as dynamic. A missing Availability property leaves the
                                // value null, which the next check treats as not available.
                                dynamic availabilityStatus = outputCollection1[0].Properties["Availability"].Value;
                                // Anything other than the exact text "Available" leads to a
                                // rebuild.
                                if (availabilityStatus == null || availabilityStatus.ToString() != "Available")
                                {
                                    try
                                    {
                                        try
                                        {
                                            runspaceInstance.Close();
                                            runspaceInstance.Dispose();
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logCategory, "CheckIfRunspaceIsValid - close 1", ex.Message);
                                        }
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logCategory, "CheckIfRunspaceIsValid - open 1", "Runspace not available, creating new runspace");
                                        CreateRunspaceInstance(ref runspaceInstance);
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logCategory, "CheckIfRunspaceIsValid - close", ex.Message);
                                    }
                                }
                            }
                            else
                            {
                                // An Opened runspace that lists no sessions is rebuilt as well.
                                try
                                {
                                    try
                                    {
                                        runspaceInstance.Close();
                                        runspaceInstance.Dispose();
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logCategory, "CheckIfRunspaceIsValid - count 1", ex.Message);
                                    }
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logCategory, "CheckIfRunspaceIsValid - open 1", "Session empty, creating new one");
                                    CreateRunspaceInstance(ref runspaceInstance);
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logCategory, "CheckIfRunspaceIsValid - count 0", ex.Message);
                                }
                            }
                        }
                    }
                }
                else
                {
                    try
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logCategory, "CheckIfRunspaceIsValid - open 1", "Runspace is null, creating new one");
                        CreateRunspaceInstance(ref runspaceInstance);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logCategory, "CheckIfRunspaceIsValid - runspace null", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logCategory, "CheckIfRunspaceIsValid", ex.Message);
            }
        }
        /// <summary>
        /// Builds or reuses a runspace and hands it back through ref, by the same route as the
        /// opening step in CollectTrafficData. With no saved profile for Valuestore.UserName
        /// nothing is assigned, and the caller keeps the reference it passed in, which may be null
        /// or already disposed.
        /// </summary>
        private void CreateRunspaceInstance(ref Runspace runSpaceInstance)
        {
            try
            {
                if (ProfileManagerBase.IsProfileExist(Valuestore.UserName))
                {
                    NetworkCredential networkCredential = (NetworkCredential)ProfileManagerBase.GetNetworkCredentials(Valuestore.UserName);
                    PSCredential credential = null;
                    if (!Valuestore.UseMFA)
                    {
                        var securestring = new System.Security.SecureString();
                        foreach (char c in networkCredential.Password)
                        {
                            securestring.AppendChar(c);
                        }
                        credential = new PSCredential(networkCredential.UserName, securestring);
                        var connectionInfo = new WSManConnectionInfo(new Uri(serviceUrl), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", credential);
                        // The ref parameter is passed straight on as the out target, so the
                        // caller's variable gets the new runspace.
                        Common.OpenRunspace(networkCredential.UserName, networkCredential.Password, serviceUrl, out runSpaceInstance, connectionInfo, "WildCard");
                        if (runSpaceInstance.RunspaceStateInfo.State == RunspaceState.BeforeOpen)
                        {
                            // Opened only from BeforeOpen, matching the opening step in
                            // CollectTrafficData.
                            runSpaceInstance.Open();
                        }
                    }
                    else
                    {
                        string emailAddress = string.Empty;
                        // Under MFA, an existing shared runspace is reused even if it is not
                        // BeforeOpen, unless it is closed: then a new one is connected. A broken
                        // shared session is therefore handed back rather than rebuilt from here.
                        if (Valuestore.RegularRunspace == null || Valuestore.RegularRunspace.RunspaceStateInfo.State == RunspaceState.Closed)
                        {
                            Common.ConnectToMFA(ref emailAddress, out runSpaceInstance, "WildCard");
                            Valuestore.RegularRunspace = runSpaceInstance;
                        }
                        else
                        {
                            runSpaceInstance = Valuestore.RegularRunspace;
                            if (runSpaceInstance.RunspaceStateInfo.State == RunspaceState.BeforeOpen)
                            {
                                try
                                {
                                    runSpaceInstance.Open();
                                }
                                catch { }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logCategory, "OpenRunspace", ex.Message);
            }
        }
        /// <summary>
        /// The component container owns timer1, so disposing it also stops and releases the timer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Builds the borderless, centered dialog, kept out of the taskbar: a marquee progress bar
        /// that shows activity but no percentage, the activity and time labels, and a Cancel button
        /// wired to btnCancel_Click. Load is wired to start the work, and the worker's DoWork and
        /// completion handlers are attached here.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.lblMailboxName = new System.Windows.Forms.Label();
            this.ElapsedTimeLabel = new System.Windows.Forms.Label();
            this.TimeLabel = new System.Windows.Forms.Label();
            this.pgBar = new System.Windows.Forms.ProgressBar();
            this.btnClose = new System.Windows.Forms.Button();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.bgWorker = new System.ComponentModel.BackgroundWorker();
            this.SuspendLayout();
            // 
            // lblMailboxName
            // 
            this.lblMailboxName.AutoSize = true;
            this.lblMailboxName.Location = new System.Drawing.Point(6, 7);
            this.lblMailboxName.Name = "lblMailboxName";
            this.lblMailboxName.Size = new System.Drawing.Size(82, 13);
            this.lblMailboxName.TabIndex = 42;
            this.lblMailboxName.Text = "Collecting mails:";
            // 
            // ElapsedTimeLabel
            // 
            this.ElapsedTimeLabel.AutoSize = true;
            this.ElapsedTimeLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ElapsedTimeLabel.Location = new System.Drawing.Point(7, 61);
            this.ElapsedTimeLabel.Name = "ElapsedTimeLabel";
            this.ElapsedTimeLabel.Size = new System.Drawing.Size(84, 13);
            this.ElapsedTimeLabel.TabIndex = 40;
            this.ElapsedTimeLabel.Text = "Elapsed Time:";
            // 
            // TimeLabel
            // 
            this.TimeLabel.AutoSize = true;
            this.TimeLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.TimeLabel.Location = new System.Drawing.Point(95, 61);
            this.TimeLabel.Name = "TimeLabel";
            this.TimeLabel.Size = new System.Drawing.Size(67, 13);
            this.TimeLabel.TabIndex = 39;
            this.TimeLabel.Text = "00.00:00:00";
            // 
            // pgBar
            // 
            this.pgBar.Location = new System.Drawing.Point(1, 32);
            this.pgBar.Name = "pgBar";
            this.pgBar.Size = new System.Drawing.Size(439, 21);
            this.pgBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.pgBar.TabIndex = 38;
            // 
            // btnClose
            // 
            this.btnClose.Location = new System.Drawing.Point(361, 56);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 23);
            this.btnClose.TabIndex = 37;
            this.btnClose.Text = "Cancel";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // timer1
            // 
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // bgWorker
            // 
            this.bgWorker.WorkerReportsProgress = true;
            this.bgWorker.WorkerSupportsCancellation = true;
            this.bgWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgWorker_DoWork);
            this.bgWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgWorker_RunWorkerCompleted);
            // 
            // GroupTrafficStatus
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(441, 93);
            this.Controls.Add(this.lblMailboxName);
            this.Controls.Add(this.ElapsedTimeLabel);
            this.Controls.Add(this.TimeLabel);
            this.Controls.Add(this.pgBar);
            this.Controls.Add(this.btnClose);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "GroupTrafficStatus";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "GroupTrafficStatus";
            this.Load += new System.EventHandler(this.MailDeliveryStatus_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

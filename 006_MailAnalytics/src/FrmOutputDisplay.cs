/*
 * Runs a response-time report behind a progress dialog. Loading the form starts a marquee progress
 * bar and the background worker. The worker's handler either loads one of four response-time
 * reports or passes the grid to BuildAnalyticsQuery, and the form closes itself when the work
 * completes. For response-time reports, a fresh connection set is opened and recordsTable is bound
 * to a WPF DataGrid on the UI thread, then stored in Valuestore. GetDataFromDB picks a SELECT from
 * the report name and table name, limits it to one SessionIndex, and appends the rows to
 * recordsTable. Errors in these methods are logged, not rethrown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.Windows.Controls.DataVisualization.Charting;
using System.Drawing.Drawing2D;
using System.Windows.Controls;
using System.Data.OleDb;
using System.Data.SqlClient;
using MailSuite.Support;
using System.Data.SQLite;
using Pelvera.Office.Application.Logging;

namespace Mail_Analytics
{
    public partial class FrmOutputDisplay : Form
    {
        /// <summary>
        /// Source name passed to every error-log call in this form, together with a per-method
        /// label.
        /// </summary>
        const string vw = "FrmOutputDisplay";
        /// <summary>
        /// These two values are compared with Valuestore.DBType in GetDataFromDB to choose between
        /// the SqlClient and SQLite paths. Any other DBType skips the query entirely and leaves
        /// recordsTable unchanged.
        /// </summary>
        const int SqlServerDbType = 1;
        const int SQLiteDbType = 2;
        /// <summary>
        /// The three connection fields are filled together through the out parameters of
        /// Common.OpenSQLConnection. GetDataFromDB then uses connection or sqliteconn according to
        /// DBType.
        /// </summary>
        public SqlConnection connection;
        public OleDbConnection oledbconn;
        public SQLiteConnection sqliteconn;

        public System.Windows.Controls.DataGrid dgvExchangeReports;
        public System.Windows.Controls.DataGrid DataGridConversationsummary;
        private System.ComponentModel.IContainer components;
        public System.Windows.Forms.Label label3;
        public System.Windows.Forms.ProgressBar progressBar1;
        public System.Windows.Forms.Button button1;
        public System.Windows.Forms.Label label2;
        public System.Windows.Forms.Label label1;
        private System.ComponentModel.BackgroundWorker wb;
        private System.Windows.Forms.Label label4;

        /// <summary>
        /// Shared result table: GetDataFromDB appends rows to it with DataAdapter.Fill,
        /// PopulateDataGrid binds its DefaultView to the grid, and ResponseTimeReports stores this
        /// same instance in Valuestore. Fill adds to any rows already present, so repeated loads
        /// accumulate rather than replace.
        /// </summary>
        public DataTable recordsTable = new DataTable();
        public DataTable GrowthChartTable = new DataTable();
        public DataTable CumulativeGrowthChartTable = new DataTable();

        StringBuilder sb1 = new StringBuilder("");
        public string TrafficView = string.Empty;
        public string FilterQuery = string.Empty;
        string remarksreportquery = string.Empty;
        Dictionary<string, string> queries = new Dictionary<string, string>();

        List<string> headerscoll = new List<string>();
        List<string> headers2 = new List<string>();
        public List<string> Tablenames = new List<string>();

        /// <summary>
        /// reportName holds the report name passed to the constructor and
        /// stays empty when the parameterless constructor is used.
        /// </summary>
        internal static bool hasSavedFilter;
        string reportName = string.Empty;
        public FrmOutputDisplay()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The stored name is compared with fixed strings in wb_DoWork and GetDataFromDB. For
        /// example, "Resp_Time_Summary" takes the response-time path, while an empty name goes to
        /// BuildAnalyticsQuery.
        /// </summary>
        public FrmOutputDisplay(string reportNameFromUIConversation)
        {
            InitializeComponent();
            reportName = reportNameFromUIConversation;
        }

        /// <summary>
        /// Load normally runs on the UI thread, so the Invoke branch is a guard only. The marquee
        /// style is set before the worker starts so the bar animates for the whole run, since no
        /// progress percentage is reported here.
        /// </summary>
        private void FrmOutputDisplay_Load(object sender, EventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() =>
                {
                    this.progressBar1.Style = ProgressBarStyle.Marquee;

                }));
            }
            else
            {
                this.progressBar1.Style = ProgressBarStyle.Marquee;
            }
            this.wb.RunWorkerAsync();

        }
        /// <summary>
        /// Runs on a worker thread, not the UI thread. The four report names are matched exactly
        /// and case-sensitively; the early return keeps BuildAnalyticsQuery from also running for
        /// them.
        /// </summary>
        void wb_DoWork(object sender, DoWorkEventArgs e)
        {


            if (reportName == "Resp_Time_Summary" || reportName == "ResponseTimeSummaryDistributionGroup" || reportName == "Response_Time_Shared_Mailbox_Summary" || reportName == "ResponseTimeformailsfromExternalusers")
            {
                ResponseTimeReports();
                return;

            }

            BuildAnalyticsQuery(this.dgvExchangeReports);

        }
        /// <summary>
        /// The dialog closes once work ends, whether it succeeded or not; e.Error and e.Cancelled
        /// are not inspected here.
        /// </summary>
        void wb_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

            this.Close();
        }
        /// <summary>
        /// Order matters here: reset the connections, open them, read the table names, bind the
        /// grid, then publish recordsTable. Any exception stops the sequence and is only logged.
        /// </summary>
        public void ResponseTimeReports()
        {
            try
            {
                // Clearing all three fields makes the check below always true, so every run opens
                // its own connection set instead of reusing one from an earlier run.
                connection = null;
                oledbconn = null;
                sqliteconn = null;

                // The report database name is derived from the tenant name, and OpenSQLConnection
                // uses it for this run.
                string databasename = Common.GetReportDataBaseName(Valuestore.TenantName, "");

                DataTable dt;


                // An empty table is placed in Valuestore first. If a later step throws before the
                // final assignment, the store holds an empty table instead of rows from a previous
                // report.
                Valuestore.ReponseTimeReportrecordstable = new DataTable();
                if (connection == null && oledbconn == null && sqliteconn == null)
                    Common.OpenSQLConnection(Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication, databasename, out connection, out oledbconn, out sqliteconn, Valuestore.DBType, "", Valuestore.accessdblocation);

                List<string> tabs = new List<string>();
                // Fills the public Tablenames list, passed by reference, with the table names for
                // the current report.
                GetResponseReportTableNames(Tablenames);
                string tableName = string.Empty, query = string.Empty;
                // Binds whatever recordsTable holds at this point; this method does not reload it
                // first.
                PopulateDataGrid();
                Valuestore.ReponseTimeReportrecordstable = recordsTable;
            }
            catch (Exception ex)
            {
                // Only the message is logged, so the stack trace is lost. Execution then returns
                // normally to wb_DoWork.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(vw, "ResponseTimeReports", ex.Message);
            }
        }
        /// <summary>
        /// Rebinds DataGridConversationsummary to recordsTable. The Invoke branch is taken when the
        /// call comes from the worker thread through ResponseTimeReports.
        /// </summary>
        private void PopulateDataGrid()
        {
            try
            {
                // Invoke is synchronous, so the worker thread waits here until the grid has been
                // rebuilt on the UI thread.
                if (this.InvokeRequired)
                {
                    this.Invoke(new MethodInvoker(() =>
                        {
                            // Columns are cleared and the source detached before new columns are
                            // added and the view is reattached. This stops columns from a
                            // previously bound table from staying next to the new ones.
                            DataGridConversationsummary.Columns.Clear();
                            DataGridConversationsummary.ItemsSource = null;
                            AddcolumnstoDataGrid(DataGridConversationsummary, recordsTable);
                            DataGridConversationsummary.ItemsSource = recordsTable.DefaultView;

                        }));

                }
                else
                {
                    // Same rebuild as the Invoke branch, run directly when already on the UI
                    // thread.
                    DataGridConversationsummary.Columns.Clear();
                    DataGridConversationsummary.ItemsSource = null;
                    AddcolumnstoDataGrid(DataGridConversationsummary, recordsTable);
                    DataGridConversationsummary.ItemsSource = recordsTable.DefaultView;

                }
            }
            catch (Exception ex)
            {
                // The log label here is "PopulateDataGridValues", not the method name; search logs
                // for that text.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(vw, "PopulateDataGridValues", ex.Message);
            }
        }
        /// <summary>
        /// Chooses a SELECT for the given table under the current report, runs it against SQL
        /// Server or SQLite, and appends the rows to recordsTable. The query argument is
        /// overwritten only when a branch matches. Otherwise the caller's text runs as given.
        /// </summary>
        private void GetDataFromDB(string table, string query)
        {
            try
            {
                string tablename = string.Empty;
                // Picks the table used to look up the session. For example,
                // "ResponseTimeformailsfromExternalusers" uses TBL_InboxConversation_Analytics_7,
                // while "ResponseTimeSummaryDistributionGroup" and any other unmatched name fall
                // to TBL_DistributionAnalytics_Summary_4.
                if (reportName == "Resp_Time_Summary" || reportName == "ResponseTimeformailsfromExternalusers")
                {
                    tablename = "TBL_InboxConversation_Analytics_7";
                }
                else if (reportName == "Response_Time_Shared_Mailbox_Summary")
                {
                    tablename = "TBL_AnalyticsSummary_SharedMB_1";
                }
                else
                {
                    tablename = "TBL_DistributionAnalytics_Summary_4";
                }
                // The session lookup uses the connection fields as they are on entry, before the
                // open step below.
                int SessionIndex = GetSessionIndex(tablename, connection, oledbconn, sqliteconn, Valuestore.DBType);

                DataTable dt = new DataTable();


                string databasename = Common.GetReportDataBaseName(Valuestore.TenantName, "");

                // This condition is true whenever any one of the three fields is null. A new set
                // is opened unless all three are already populated.
                if (connection == null || oledbconn == null || sqliteconn == null)
                    Common.OpenSQLConnection(Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication, databasename, out connection, out oledbconn, out sqliteconn, Valuestore.DBType, "", Valuestore.accessdblocation);
                if (Valuestore.DBType == SqlServerDbType || Valuestore.DBType == SQLiteDbType)
                {
                    // All report names except the shared-mailbox one use the user-mailbox and
                    // distribution tables below; the shared-mailbox tables are handled in the else
                    // branch.
                    if (reportName != "Response_Time_Shared_Mailbox_Summary")
                    {
                        // Summary tables. Each column is aliased to its grid header; for example,
                        // [Number of Mails Received] is shown as [Number of Received Mails].
                        if (table == "TBL_InboxConversation_Analytics_7" || table == "TBL_DistributionAnalytics_Summary_4")
                        {
                            if (reportName == "ResponseTimeSummaryDistributionGroup")
                            {
                                // The distribution-group summary leaves out the unresponded user
                                // mail and automatic reply columns that the other reports show.
                                query = string.Format("SELECT [Mailbox Name],[Email Address],[Number of Mails Received] as [Number of Received Mails],[Number of Mails with Responses] as [Number of Responded Mails],[Total Number of Mails without Responses] as [Number of Unresponded Mails],[Number of Mails within the Response Time limit],[Number of Mails exceeding the Response Time limit] ,[Average Response Time] FROM [{0}] where [SessionIndex] = {1}", table, SessionIndex);
                            }
                            else
                            {
                                query = string.Format("SELECT [Mailbox Name],[Email Address],[Number of Mails Received] as [Number of Received Mails],[Number of Mails with Responses] as [Number of Responded Mails],[Total Number of Mails without Responses] as [Number of Unresponded Mails],[Actual Mails without Responses] as [Number of Unresponded User Mails],[Number of Automatic Replies] as [Number of Unresponsed Automatic Mails],[Number of Mails within the Response Time limit],[Number of Mails exceeding the Response Time limit],[Average Response Time] FROM [{0}] where [SessionIndex] = {1}", table, SessionIndex);
                            }
                        }
                        else if (table == "TBL_InboxConversation_Analytics_ExceedTime_8" || table == "TBL_DistributionMails_AfterExceedLimit_6")
                        {
                            // Mails that exceeded the response time limit. Both report cases
                            // select the same aliased columns, including total and working-hours
                            // response durations.
                            if (reportName == "ResponseTimeSummaryDistributionGroup")
                            {
                                query = string.Format("SELECT [User Mailbox Name] as [Mailbox Name],[User Email Address] as [Email Address],[Received Mail From Address] as [From],[Received Mail To Address] as [To],[Received Mail CC] as [Cc],[Received Mail Subject] as [Subject],[Received Mail ReceivedTime] as [Received Mail Time],[Actual Sender Address],[Sent Mail From Address] as [Responded From],[Sent Mail To Address] as [Responded To],[Sent Mail CC] as [Responded Cc],[Sent Mail Subject] as [Responded Subject],[Sent Mail Time] as [Responded On],[Total Response Mail Time Duration] as [Total Response Time (including non-working hours)], [Actual Response Mail Time Duration] as [Actual Response Time (working hours only)] FROM [{0}] where [SessionIndex] = {1}", table, SessionIndex);
                            }
                            else
                            {
                                query = string.Format("SELECT [User Mailbox Name] as [Mailbox Name],[User Email Address] as [Email Address],[Received Mail From Address] as [From],[Received Mail To Address] as [To],[Received Mail CC] as [Cc],[Received Mail Subject] as [Subject],[Received Mail ReceivedTime] as [Received Mail Time],[Actual Sender Address],[Sent Mail From Address] as [Responded From],[Sent Mail To Address] as [Responded To],[Sent Mail CC] as [Responded Cc],[Sent Mail Subject] as [Responded Subject],[Sent Mail Time] as [Responded On],[Total Response Mail Time Duration] as [Total Response Time (including non-working hours)], [Actual Response Mail Time Duration] as [Actual Response Time (working hours only)] FROM [{0}] where [SessionIndex] = {1}", table, SessionIndex);
                            }

                        }
                        else if (table == "TBL_InboxConversation_Analtics_NOnExceedTime_8" || table == "TBL_DistributionMails_WithInExceedTimeLimit_6")
                        {
                            // Mails answered within the limit, with the same column list and
                            // aliases as the exceeded-limit tables.
                            if (reportName == "ResponseTimeSummaryDistributionGroup")
                            {
                                query = string.Format("SELECT [User Mailbox Name] as [Mailbox Name],[User Email Address] as [Email Address],[Received Mail From Address] as [From],[Received Mail To Address] as [To],[Received Mail CC] as [Cc],[Received Mail Subject] as [Subject],[Received Mail ReceivedTime] as [Received Mail Time],[Actual Sender Address],[Sent Mail From Address] as [Responded From],[Sent Mail To Address] as [Responded To],[Sent Mail CC] as [Responded Cc],[Sent Mail Subject] as [Responded Subject],[Sent Mail Time] as [Responded On],[Total Response Mail Time Duration] as [Total Response Time (including non-working hours)], [Actual Response Mail Time Duration] as [Actual Response Time (working hours only)] FROM [{0}] where [SessionIndex] = {1}", table, SessionIndex);
                            }
                            else
                            {
                                query = string.Format("SELECT [User Mailbox Name] as [Mailbox Name],[User Email Address] as [Email Address],[Received Mail From Address] as [From],[Received Mail To Address] as [To],[Received Mail CC] as [Cc],[Received Mail Subject] as [Subject],[Received Mail ReceivedTime] as [Received Mail Time],[Actual Sender Address],[Sent Mail From Address] as [Responded From],[Sent Mail To Address] as [Responded To],[Sent Mail CC] as [Responded Cc],[Sent Mail Subject] as [Responded Subject],[Sent Mail Time] as [Responded On],[Total Response Mail Time Duration] as [Total Response Time (including non-working hours)], [Actual Response Mail Time Duration] as [Actual Response Time (working hours only)] FROM [{0}] where [SessionIndex] = {1}", table, SessionIndex);
                            }
                        }
                        else if (table == "TBL_NOResponseMail_7" || table == "TBL_DistributionNOResponseMail_4")
                        {
                            // The row set is chosen by ResponseTimeSummarySelectedMailType. If it
                            // matches none of the three strings, query keeps the value passed in.
                            if (Valuestore.ResponseTimeSummarySelectedMailType == "Unresponded Mails")
                            {
                                query = string.Format("SELECT [User Mailbox Name] as [Mailbox Name],[User Email Address] as [Email Address],[Received Mailbox From Address] as [From],[Received Mail To Address] as [To],[Received Mail CC] as [Cc],[Received Mail Subject] as [Subject],[Received Mail Time] as [Received on]\tFROM {1} where [SessionIndex] = {0}", SessionIndex, table);
                            }
                            else if (Valuestore.ResponseTimeSummarySelectedMailType == "Unresponded User Mails")
                            {
                                // The single quotes are part of the value because it is formatted
                                // straight into the SQL as a string literal. This selects rows
                                // whose Reply Type is HumanReply.
                                string Replytype = "'HumanReply'";
                                query = string.Format("SELECT [User Mailbox Name] as [Mailbox Name],[User Email Address] as [Email Address],[Received Mailbox From Address] as [From],[Received Mail To Address] as [To],[Received Mail CC] as [Cc],[Received Mail Subject] as [Subject],[Received Mail Time] as [Received on] FROM [TBL_NOResponseMail_7] where [Reply Type] = {0} And [SessionIndex] = {1} ", Replytype, SessionIndex);
                            }
                            else if (Valuestore.ResponseTimeSummarySelectedMailType == "Unresponded Automatic Mails")
                            {
                                string Replytype = "'AutoReply'";
                                query = string.Format("SELECT [User Mailbox Name] as [Mailbox Name],[User Email Address] as [Email Address],[Received Mailbox From Address] as [From],[Received Mail To Address] as [To],[Received Mail CC] as [Cc],[Received Mail Subject] as [Subject],[Received Mail Time] as [Received on] FROM [TBL_NOResponseMail_7] where [Reply Type] = {0} And [SessionIndex] = {1}", Replytype, SessionIndex);
                            }
                        }
                        else if (table == "TBL_FullCoversation_8")
                        {
                            // Full conversation rows are ordered by received time, so the grid
                            // shows them in mail order.
                            query = string.Format("SELECT [Mailbox Name],[Folder Name],[Folder Path],[From Address] as [From],[To Address] as [To],[CC],[Subject],[Received Mail Time] as [Received On],[Has Responses],[Actual Sender Address],[Responded Mail From Address] as [Responded From],[Responded Mail To Address] as [Responded To],[Responded Mail CC] as [Responded Cc],[Responded Mail Subject] as [Responded Subject],[Responded Mail Sent Time] as [Responded on] FROM {0} where [SessionIndex] = {1} order by [Received Mail Time]", table, SessionIndex);
                        }
                        else if (table == "TBL_DistributionFullCoversation_5")
                        {
                            query = string.Format("SELECT [Mailbox Name],[Folder Name],[Folder Path],[From Address] as [From],[To Address] as [To],[CC],[Subject],[Received Mail Time] as [Received On],[Has Responses],[Actual Sender Address],[Responded Mail From Address] as [Responded From],[Responded Mail To Address] as [Responded To],[Responded Mail CC] as [Responded Cc],[Responded Mail Subject] as [Responded Subject],[Responded Mail Sent Time] as [Responded on]FROM {0} where [SessionIndex] = {1} order by [Received Mail Time]", table, SessionIndex);
                        }
                        else if (table == "TBL_AvgResponseTime_4" || table == "TBL_AverageResponseTime_UsermailBox_7")
                        {
                            // Here SessionIndex is format argument 0 and the table name is
                            // argument 1, the reverse of most other queries in this method.
                            query = string.Format("SELECT [Mailbox Name],[Mailbox Address],[Number of Mails Received],[Number of Responses] as [Number of Responded Mails],[Responded From],[Number of Responses by user],[Average Response Time],[Longest Response Time],[Shortest Response Time]FROM [{1}] where\t[SessionIndex] = {0}", SessionIndex, table);
                        }
                    }
                    else
                    {
                        // Shared-mailbox report: each shared-mailbox table maps to its own fixed
                        // query, and the table name is written into the SQL text rather than taken
                        // from the argument.
                        if (table == "TBL_AnalyticsSummary_SharedMB_1")
                        {
                            query = string.Format("SELECT [Mailbox Name],[Email Address],[Number of Mails Received] as [Number of Received Mails],[Number of Mails with Responses] as [Number of Responded Mails],[Total Number of Mails without Responses] as [Number of UnResponded Mails],[Actual Mails without Responses] as [Number of Unresponded User Mails],[Number of Automatic Replies] as [Number of Unresponsed Automatic Mails],[Number of Mails within the Response Time limit],[Number of Mails exceeding the Response Time limit],[Average Response Time] FROM [TBL_AnalyticsSummary_SharedMB_1] Where [Sessionindex] = {0}", SessionIndex);
                        }
                        else if (table == "TBL_Fullconv_SharedMb_2")
                        {
                            query = string.Format("SELECT [Mailbox Name],[From Address] as [From],[To Address]  as [To],[Folder Name],[Folder Path],[Subject],[CC],[Received Mail Time] as [Received On],[Has Responses],[Responded Mail From Address]  as [Responded From],[Responded Mail To Address]  as [Responded To],[Responded Mail Subject]  as [Responded Subject],[Responded Mail CC]  as [Responded Cc],[Responded Mail Sent Time]  as [Responded On] FROM [TBL_Fullconv_SharedMb_2] where [SessionIndex] = {0} order by [Received Mail Time]", SessionIndex);
                        }
                        else if (table == "TBL_AutoReplyMails_SharedMB_1")
                        {
                            query = string.Format("SELECT [User Mailbox Name] as [Mailbox Name],[Received Mailbox From Address]  as [From],[Received Mail To Address]  as [To],[Received Mail CC]  as [Cc],[Received Mail Subject]  as [Subject],[Received Mail Time]  as [Received On] FROM [TBL_AutoReplyMails_SharedMB_1] where [SessionIndex] = {0}", SessionIndex);
                        }
                        else if (table == "TBL_NonExceedTime_SharedMB_4")
                        {
                            query = string.Format("SELECT [User Mailbox Name] as [Mailbox Name],[User Email Address] as [Email Address],[Received Mail From Address] as [From],[Received Mail To Address] as [To],[Received Mail CC] as [Cc],[Received Mail Subject]  as [Subject],[Received Mail Time]  as [Received On],[Sent Mail From Address]  as [Responded From],[Sent Mail To Address] as [Responded To],[Sent Mail CC] as [Responded Cc],[Sent Mail Subject]  as [Responded Subject],[Sent Mail Time] as [Responded On],[Total Response Mail Time Duration] as [Total Response Time (including non-working hours)], [Actual Response Mail Time Duration] as [Actual Response Time (working hours only)] FROM [TBL_NonExceedTime_SharedMB_4] where [SessionIndex] = {0}", SessionIndex);
                        }
                        else if (table == "TBL_ExceedTime_SharedMB_4")
                        {
                            query = string.Format("SELECT [User Mailbox Name] as [Mailbox Name],[User Email Address] as [Email Address],[Received Mail From Address] as [From],[Received Mail To Address] as [To],[Received Mail CC] as [Cc],[Received Mail Subject]  as [Subject],[Received Mail Time] as [Received On],[Sent Mail From Address]  as [Responded From],[Sent Mail To Address] as [Responded To],[Sent Mail CC] as [Responded Cc],[Sent Mail Subject]  as [Responded Subject],[Sent Mail Time] as [Responded On],[Total Response Mail Time Duration] as [Total Response Time (including non-working hours)], [Actual Response Mail Time Duration] as [Actual Response Time (working hours only)] FROM [TBL_ExceedTime_SharedMB_4] where [SessionIndex] = {0}", SessionIndex);
                        }
                        else if (table == "TBL_NOResponseMail_SharedMB_1")
                        {
                            // The default selects every unresponded row for the session. The check
                            // below replaces it with a HumanReply-only query when "Unresponded
                            // User Mails" is selected.
                            query = string.Format("SELECT [User Mailbox Name] as [Mailbox Name],[User Email Address] as [Email Address],[Received Mailbox From Address] as [From],[Received Mail To Address] as [To],[Received Mail CC] as [Cc],[Received Mail Subject] as [Subject],[Received Mail Time] as [Received On] FROM [TBL_NOResponseMail_SharedMB_1] where [SessionIndex] = {0}", SessionIndex);
                            if (Valuestore.ResponseTimeSummarySelectedMailType == "Unresponded User Mails")
                            {
                                string Replytype = "'HumanReply'";
                                query = string.Format("SELECT [User Mailbox Name] as [Mailbox Name],[User Email Address] as [Email Address],[Received Mailbox From Address] as [From],[Received Mail To Address] as [To],[Received Mail CC] as [Cc],[Received Mail Subject] as [Subject],[Received Mail Time] as [Received On] FROM [TBL_NOResponseMail_SharedMB_1] where [Reply Type] = {0} And [SessionIndex] = {1} ", Replytype, SessionIndex);
                            }
                        }
                        else if (table == "TBL_AverageResponseTime_SharedMB_1")
                        {
                            // Same columns as the user-mailbox average query, but Mailbox Address
                            // comes first, so the grid column order differs.
                            query = string.Format("SELECT [Mailbox Address],[Mailbox Name],[Number of Mails Received],[Number of Responses] as [Number of Responded Mails],[Responded From],[Number of Responses by user],[Average Response Time],[Longest Response Time],[Shortest Response Time]FROM [{1}] where\t[SessionIndex] = {0}", SessionIndex, table);
                        }
                    }
                    dt.Rows.Clear();
                    // SQL Server path: the adapter opens the connection if it is closed and fills
                    // recordsTable.
                    if (Valuestore.DBType == SqlServerDbType)
                    {
                        SqlCommand cmd = new SqlCommand(query, connection);
                        // A CommandTimeout of 0 on SqlCommand means the command waits with no time
                        // limit, which lets large session tables finish loading.
                        cmd.CommandTimeout = 0;
                        SqlDataAdapter da = new SqlDataAdapter(cmd);
                        da.Fill(recordsTable);
                        // The connection stays open only when "Responded Mails" is the selected
                        // mail type; every other type closes it after the fill.
                        if (Valuestore.ResponseTimeSummarySelectedMailType != "Responded Mails")
                        {
                            connection.Close();
                        }
                        da.Dispose();
                    }
                    else if (Valuestore.DBType == SQLiteDbType)
                    {
                        // SQLite path, following the SQL Server path: same unlimited timeout, fill
                        // into recordsTable, and a close for every mail type except "Responded
                        // Mails".
                        SQLiteCommand cmd = new SQLiteCommand(query, sqliteconn);
                        cmd.CommandTimeout = 0;
                        
                            SQLiteDataAdapter da = new SQLiteDataAdapter(cmd);
                            da.Fill(recordsTable);
                            if (Valuestore.ResponseTimeSummarySelectedMailType != "Responded Mails")
                            {
                                sqliteconn.Close();
                            }
                            da.Dispose();
                    }

                }
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so recordsTable keeps any rows added
                // before the failure.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(vw, "GetDataFromDB", ex.Message);

            }
        }


    }
}

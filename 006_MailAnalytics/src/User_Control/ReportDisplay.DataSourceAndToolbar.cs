/*
 * Loads one session's report rows from SQLite, SQL Server or OLE DB sources into a DataTable, and
 * handles the report toolbar's export, email, filter and refresh buttons. Each GetSqlDataSource
 * overload picks a column list by table name, restricts rows to one SessionIndex and returns the
 * table through its ref parameter. The no-response table is first read into a scratch table so
 * that rows whose Reply Type contains "Auto" can be dropped when the shared
 * ReportSummaryExcludeAutoMails setting is on. The toolbar handlers store the current report's
 * category, id and name in the shared Valuestore before opening the email, filter or selection
 * windows. Filtering rebuilds dtChartTable from the grid and reloads the chart, while refresh
 * either reopens the input window or reloads content directly, depending on the report id and
 * category.
 */
using Microsoft.Exchange.WebServices.Data;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using Pelvera.Office.Application.Logging;

namespace Mail_Analytics.User_Control
{
    /// <summary>
    /// Interaction logic for ReportDisplay.xaml
    /// </summary>
    public partial class ReportDisplay : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Fills LocalDatatable for SessionIndex from strTableName over a SQLite connection. The
        /// two conversation-analytics tables are read straight into LocalDatatable with thirteen
        /// columns. The no-response table is rebuilt row by row with seven text columns. Any other
        /// name leaves the query empty. The whole body is wrapped in a try with an empty catch, so
        /// on any failure the caller gets LocalDatatable as it stood at that point.
        /// </summary>
        private void GetSqlDataSource(string strTableName, SQLiteConnection connection, ref DataTable LocalDatatable, int SessionIndex)
        {
            try
            {
                DataTable dataTable = new DataTable();
                // The ref argument is replaced, not cleared, so the caller's variable ends up
                // pointing at this new table and the old table object is left untouched.
                LocalDatatable = new DataTable();
                string SelectQuery = string.Empty;
                // The comparison is exact and case-sensitive, so a name differing only in case
                // falls through to the empty query.
                if (strTableName == "TBL_InboxConversation_Analytics_ExceedTime_8" || strTableName == "TBL_InboxConversation_Analtics_NOnExceedTime_8")
                {
                    SelectQuery = string.Empty;
                    // The table name and SessionIndex are formatted straight into the SQL text.
                    // Because SessionIndex is an int, it always renders as a number; for example,
                    // session 4 produces where [SessionIndex] = 4.
                    SelectQuery = string.Format("SELECT [User Mailbox Name],[User Email Address],[Sent Mail Subject],[Sent Mail From Address],[Sent Mail To Address],[Sent Mail CC],[Sent Mail Time],[Response Mail Time Duration],[Received Mail Subject],[Received Mail From Address],[Received Mail To Address],[Received Mail CC],[Received Mail ReceivedTime] From {0} where [SessionIndex] = {1}", strTableName, SessionIndex);
                }
                else if (strTableName == "TBL_NOResponseMail_7")
                {
                    SelectQuery = string.Empty;
                    // Reply Type is selected only so that the auto-mail filter below can read it.
                    // It is not copied into the rebuilt output table.
                    SelectQuery = string.Format("SELECT [User Mailbox Name],[User Email Address],[Received Mailbox From Address],[Received Mail To Address],[Received Mail CC],[Received Mail Subject],[Received Mail Time],[Reply Type] From {0} where [SessionIndex] = {1}", strTableName, SessionIndex);
                    // The rows go into the scratch dataTable rather than LocalDatatable, because
                    // the output is rebuilt below with a different column set.
                    SQLiteDataAdapter adapter = new SQLiteDataAdapter(new SQLiteCommand(SelectQuery, connection) { CommandTimeout = 0 });
                    adapter.Fill(dataTable);
                    adapter.Dispose();
                    // When the shared setting is on, rows are kept only if Reply Type does not
                    // contain "Auto". The match is ordinal and case-sensitive: "AutoReply" is
                    // dropped, while "auto reply" and "Manual" are kept.
                    if (MailSuite.Support.Valuestore.ReportSummaryExcludeAutoMails == true)
                    {
                        // The query is lazy. The Where, the Select and the Field<DateTime> casts
                        // run when ToList is called below, and run again in the foreach.
                        var RowResult = dataTable.AsEnumerable().Where(p => !p.Field<string>("Reply Type").Contains("Auto")).Select(p => new { mailboxusername = p.Field<string>("User Mailbox Name"), MailboxEmailAddress = p.Field<string>("User Email Address"), ReceivedMailFromAddress = p.Field<string>("Received Mailbox From Address"), ReceivedMailToAddress = p.Field<string>("Received Mail To Address"), ReceivedMailCC = p.Field<string>("Received Mail CC"), ReceivedMailSubject = p.Field<string>("Received Mail Subject"), ReceivedMailTime = p.Field<DateTime>("Received Mail Time") });
                        LocalDatatable.Clear();
                        // Columns added by name alone are string-typed, so Received Mail Time is
                        // stored as text here rather than as a DateTime.
                        LocalDatatable.Columns.Add("User Mailbox Name");
                        LocalDatatable.Columns.Add("User Email Address");
                        LocalDatatable.Columns.Add("Received Mailbox From Address");
                        LocalDatatable.Columns.Add("Received Mail To Address");
                        LocalDatatable.Columns.Add("Received Mail CC");
                        LocalDatatable.Columns.Add("Received Mail Subject");
                        LocalDatatable.Columns.Add("Received Mail Time");
                        // This check only guards the loop. When no rows match, the output still
                        // has all seven columns and zero rows.
                        if (RowResult.ToList().Count != 0)
                        {
                            foreach (var Result in RowResult)
                            {
                                DataRow dr = LocalDatatable.NewRow();
                                dr["User Mailbox Name"] = Result.mailboxusername;
                                dr["User Email Address"] = Result.MailboxEmailAddress;
                                dr["Received Mailbox From Address"] = Result.ReceivedMailFromAddress;
                                dr["Received Mail To Address"] = Result.ReceivedMailToAddress;
                                dr["Received Mail CC"] = Result.ReceivedMailCC;
                                dr["Received Mail Subject"] = Result.ReceivedMailSubject;
                                dr["Received Mail Time"] = Result.ReceivedMailTime;
                                LocalDatatable.Rows.Add(dr);
                            }
                        }
                    }
                    else
                    {
                        // This is the same projection without the Reply Type filter, so every
                        // fetched row is copied into the output.
                        var RowResult = dataTable.AsEnumerable().Select(p => new { mailboxusername = p.Field<string>("User Mailbox Name"), MailboxEmailAddress = p.Field<string>("User Email Address"), ReceivedMailFromAddress = p.Field<string>("Received Mailbox From Address"), ReceivedMailToAddress = p.Field<string>("Received Mail To Address"), ReceivedMailCC = p.Field<string>("Received Mail CC"), ReceivedMailSubject = p.Field<string>("Received Mail Subject"), ReceivedMailTime = p.Field<DateTime>("Received Mail Time") });
                        LocalDatatable.Clear();
                        LocalDatatable.Columns.Add("User Mailbox Name");
                        LocalDatatable.Columns.Add("User Email Address");
                        LocalDatatable.Columns.Add("Received Mailbox From Address");
                        LocalDatatable.Columns.Add("Received Mail To Address");
                        LocalDatatable.Columns.Add("Received Mail CC");
                        LocalDatatable.Columns.Add("Received Mail Subject");
                        LocalDatatable.Columns.Add("Received Mail Time");
                        if (RowResult.ToList().Count != 0)
                        {
                            foreach (var Result in RowResult)
                            {
                                DataRow dr = LocalDatatable.NewRow();
                                dr["User Mailbox Name"] = Result.mailboxusername;
                                dr["User Email Address"] = Result.MailboxEmailAddress;
                                dr["Received Mailbox From Address"] = Result.ReceivedMailFromAddress;
                                dr["Received Mail To Address"] = Result.ReceivedMailToAddress;
                                dr["Received Mail CC"] = Result.ReceivedMailCC;
                                dr["Received Mail Subject"] = Result.ReceivedMailSubject;
                                dr["Received Mail Time"] = Result.ReceivedMailTime;
                                LocalDatatable.Rows.Add(dr);
                            }
                        }
                    }
                }
                // The no-response table is already built from the scratch read, so only the other
                // table names need a direct fill. These keep the columns and types the provider
                // returns.
                if (strTableName != "TBL_NOResponseMail_7")
                {
                    SQLiteDataAdapter adapter = new SQLiteDataAdapter(new SQLiteCommand(SelectQuery, connection) { CommandTimeout = 0 });
                    adapter.Fill(LocalDatatable);
                    adapter.Dispose();
                }
                // On every path that gets through the fills, the caller's connection is closed
                // here, so it must be reopened before it is used again.
                connection.Close();
            }
            catch { }
        }
        /// <summary>
        /// Follows the same selection and rebuild as the SQLite overload, but over a SQL Server
        /// connection. This overload has no try, so query, cast or column errors propagate to the
        /// caller. For the direct-fill tables, the connection is closed after the fill and before
        /// the adapter is disposed.
        /// </summary>
        private void GetSqlDataSource(string strTableName, SqlConnection connection, ref DataTable LocalDatatable, int SessionIndex)
        {
            DataTable dataTable = new DataTable();
            LocalDatatable = new DataTable();
            string SelectQuery = string.Empty;
            if (strTableName == "TBL_InboxConversation_Analytics_ExceedTime_8" || strTableName == "TBL_InboxConversation_Analtics_NOnExceedTime_8")
            {
                SelectQuery = string.Format("SELECT [User Mailbox Name],[User Email Address],[Sent Mail Subject],[Sent Mail From Address],[Sent Mail To Address],[Sent Mail CC],[Sent Mail Time],[Response Mail Time Duration],[Received Mail Subject],[Received Mail From Address],[Received Mail To Address],[Received Mail CC],[Received Mail ReceivedTime] From {0} where [SessionIndex] = {1}", strTableName, SessionIndex);
            }
            else if (strTableName == "TBL_NOResponseMail_7")
            {
                SelectQuery = string.Format("SELECT [User Mailbox Name],[User Email Address],[Received Mailbox From Address],[Received Mail To Address],[Received Mail CC],[Received Mail Subject],[Received Mail Time] From {0} where [SessionIndex] = {1}", strTableName, SessionIndex);
                SelectQuery = string.Empty;
                // Reply Type is fetched only for the auto-mail filter and is left out of the
                // rebuilt table.
                SelectQuery = string.Format("SELECT [User Mailbox Name],[User Email Address],[Received Mailbox From Address],[Received Mail To Address],[Received Mail CC],[Received Mail Subject],[Received Mail Time],[Reply Type] From {0} where [SessionIndex] = {1}", strTableName, SessionIndex);

                // For SqlCommand, a CommandTimeout of 0 means the query may run with no time
                // limit.
                SqlDataAdapter adapter = new SqlDataAdapter(new SqlCommand(SelectQuery, connection) { CommandTimeout = 0 });
                adapter.Fill(dataTable);
                adapter.Dispose();
                // When the setting is on, any row whose Reply Type contains "Auto"
                // (case-sensitive) is skipped. Field<DateTime> requires Received Mail Time to come
                // back as a date value; a different type throws when the query is enumerated.
                if (MailSuite.Support.Valuestore.ReportSummaryExcludeAutoMails == true)
                {
                    var RowResult = dataTable.AsEnumerable().Where(p => !p.Field<string>("Reply Type").Contains("Auto")).Select(p => new { mailboxusername = p.Field<string>("User Mailbox Name"), MailboxEmailAddress = p.Field<string>("User Email Address"), ReceivedMailFromAddress = p.Field<string>("Received Mailbox From Address"), ReceivedMailToAddress = p.Field<string>("Received Mail To Address"), ReceivedMailCC = p.Field<string>("Received Mail CC"), ReceivedMailSubject = p.Field<string>("Received Mail Subject"), ReceivedMailTime = p.Field<DateTime>("Received Mail Time") });
                    LocalDatatable.Clear();
                    LocalDatatable.Columns.Add("User Mailbox Name");
                    LocalDatatable.Columns.Add("User Email Address");
                    LocalDatatable.Columns.Add("Received Mailbox From Address");
                    LocalDatatable.Columns.Add("Received Mail To Address");
                    LocalDatatable.Columns.Add("Received Mail CC");
                    LocalDatatable.Columns.Add("Received Mail Subject");
                    LocalDatatable.Columns.Add("Received Mail Time");
                    if (RowResult.ToList().Count != 0)
                    {
                        foreach (var Result in RowResult)
                        {
                            DataRow dr = LocalDatatable.NewRow();
                            dr["User Mailbox Name"] = Result.mailboxusername;
                            dr["User Email Address"] = Result.MailboxEmailAddress;
                            dr["Received Mailbox From Address"] = Result.ReceivedMailFromAddress;
                            dr["Received Mail To Address"] = Result.ReceivedMailToAddress;
                            dr["Received Mail CC"] = Result.ReceivedMailCC;
                            dr["Received Mail Subject"] = Result.ReceivedMailSubject;
                            dr["Received Mail Time"] = Result.ReceivedMailTime;
                            LocalDatatable.Rows.Add(dr);
                        }
                    }
                } else {
                    // This branch copies every row, using the same seven text columns as the
                    // filtered branch.
                    var RowResult = dataTable.AsEnumerable().Select(p => new { mailboxusername = p.Field<string>("User Mailbox Name"), MailboxEmailAddress = p.Field<string>("User Email Address"), ReceivedMailFromAddress = p.Field<string>("Received Mailbox From Address"), ReceivedMailToAddress = p.Field<string>("Received Mail To Address"), ReceivedMailCC = p.Field<string>("Received Mail CC"), ReceivedMailSubject = p.Field<string>("Received Mail Subject"), ReceivedMailTime = p.Field<DateTime>("Received Mail Time") });
                    LocalDatatable.Clear();
                    LocalDatatable.Columns.Add("User Mailbox Name");
                    LocalDatatable.Columns.Add("User Email Address");
                    LocalDatatable.Columns.Add("Received Mailbox From Address");
                    LocalDatatable.Columns.Add("Received Mail To Address");
                    LocalDatatable.Columns.Add("Received Mail CC");
                    LocalDatatable.Columns.Add("Received Mail Subject");
                    LocalDatatable.Columns.Add("Received Mail Time");
                    // With zero rows, the table keeps its seven columns and stays empty.
                    if (RowResult.ToList().Count != 0)
                    {
                        foreach (var Result in RowResult)
                        {
                            DataRow dr = LocalDatatable.NewRow();
                            dr["User Mailbox Name"] = Result.mailboxusername;
                            dr["User Email Address"] = Result.MailboxEmailAddress;
                            dr["Received Mailbox From Address"] = Result.ReceivedMailFromAddress;
                            dr["Received Mail To Address"] = Result.ReceivedMailToAddress;
                            dr["Received Mail CC"] = Result.ReceivedMailCC;
                            dr["Received Mail Subject"] = Result.ReceivedMailSubject;
                            dr["Received Mail Time"] = Result.ReceivedMailTime;
                            LocalDatatable.Rows.Add(dr);
                        }
                    }
                }
            }
            // The conversation tables are filled directly, keeping the provider's columns, and the
            // connection is closed after the fill.
            if (strTableName != "TBL_NOResponseMail_7")
            {
                SqlDataAdapter adapter = new SqlDataAdapter(new SqlCommand(SelectQuery, connection) { CommandTimeout = 0 });
                adapter.Fill(LocalDatatable);
                connection.Close();
                adapter.Dispose();
            }
        }
        /// <summary>
        /// Mirrors the SQL Server overload for OLE DB sources, using the same table names, column
        /// lists, auto-mail filter and seven-column rebuild. Errors are not caught here and reach
        /// the caller.
        /// </summary>
        private void GetSqlDataSource(string strTableName, OleDbConnection connection, ref DataTable LocalDatatable, int SessionIndex)
        {
            DataTable dataTable = new DataTable();
            LocalDatatable = new DataTable();
            string SelectQuery = string.Empty;
            if (strTableName == "TBL_InboxConversation_Analytics_ExceedTime_8" || strTableName == "TBL_InboxConversation_Analtics_NOnExceedTime_8")
            {
                SelectQuery = string.Format("SELECT [User Mailbox Name],[User Email Address],[Sent Mail Subject],[Sent Mail From Address],[Sent Mail To Address],[Sent Mail CC],[Sent Mail Time],[Response Mail Time Duration],[Received Mail Subject],[Received Mail From Address],[Received Mail To Address],[Received Mail CC],[Received Mail ReceivedTime] From {0} where [SessionIndex] = {1}", strTableName, SessionIndex);
            }
            else if (strTableName == "TBL_NOResponseMail_7")
            {
                SelectQuery = string.Format("SELECT [User Mailbox Name],[User Email Address],[Received Mailbox From Address],[Received Mail To Address],[Received Mail CC],[Received Mail Subject],[Received Mail Time] From {0} where [SessionIndex] = {1}", strTableName, SessionIndex);
                SelectQuery = string.Empty;
                // Reply Type is needed only for the filter below and is not carried into the
                // output.
                SelectQuery = string.Format("SELECT [User Mailbox Name],[User Email Address],[Received Mailbox From Address],[Received Mail To Address],[Received Mail CC],[Received Mail Subject],[Received Mail Time],[Reply Type] From {0} where [SessionIndex] = {1}", strTableName, SessionIndex);

                OleDbDataAdapter adapter = new OleDbDataAdapter(new OleDbCommand(SelectQuery, connection) { CommandTimeout = 0 });
                adapter.Fill(dataTable);
                adapter.Dispose();
                // Rows whose Reply Type contains "Auto" are dropped only while the shared setting
                // is true.
                if (MailSuite.Support.Valuestore.ReportSummaryExcludeAutoMails == true)
                {
                    var RowResult = dataTable.AsEnumerable().Where(p => !p.Field<string>("Reply Type").Contains("Auto")).Select(p => new { mailboxusername = p.Field<string>("User Mailbox Name"), MailboxEmailAddress = p.Field<string>("User Email Address"), ReceivedMailFromAddress = p.Field<string>("Received Mailbox From Address"), ReceivedMailToAddress = p.Field<string>("Received Mail To Address"), ReceivedMailCC = p.Field<string>("Received Mail CC"), ReceivedMailSubject = p.Field<string>("Received Mail Subject"), ReceivedMailTime = p.Field<DateTime>("Received Mail Time") });
                    LocalDatatable.Clear();
                    LocalDatatable.Columns.Add("User Mailbox Name");
                    LocalDatatable.Columns.Add("User Email Address");
                    LocalDatatable.Columns.Add("Received Mailbox From Address");
                    LocalDatatable.Columns.Add("Received Mail To Address");
                    LocalDatatable.Columns.Add("Received Mail CC");
                    LocalDatatable.Columns.Add("Received Mail Subject");
                    LocalDatatable.Columns.Add("Received Mail Time");
                    if (RowResult.ToList().Count != 0)
                    {
                        foreach (var Result in RowResult)
                        {
                            DataRow dr = LocalDatatable.NewRow();
                            dr["User Mailbox Name"] = Result.mailboxusername;
                            dr["User Email Address"] = Result.MailboxEmailAddress;
                            dr["Received Mailbox From Address"] = Result.ReceivedMailFromAddress;
                            dr["Received Mail To Address"] = Result.ReceivedMailToAddress;
                            dr["Received Mail CC"] = Result.ReceivedMailCC;
                            dr["Received Mail Subject"] = Result.ReceivedMailSubject;
                            dr["Received Mail Time"] = Result.ReceivedMailTime;
                            LocalDatatable.Rows.Add(dr);
                        }
                    }
                } else {
                    // This unfiltered branch copies every row fetched for the session.
                    var RowResult1 = dataTable.AsEnumerable().Select(p => new { mailboxusername = p.Field<string>("User Mailbox Name"), MailboxEmailAddress = p.Field<string>("User Email Address"), ReceivedMailFromAddress = p.Field<string>("Received Mailbox From Address"), ReceivedMailToAddress = p.Field<string>("Received Mail To Address"), ReceivedMailCC = p.Field<string>("Received Mail CC"), ReceivedMailSubject = p.Field<string>("Received Mail Subject"), ReceivedMailTime = p.Field<DateTime>("Received Mail Time") });
                    LocalDatatable.Clear();
                    LocalDatatable.Columns.Add("User Mailbox Name");
                    LocalDatatable.Columns.Add("User Email Address");
                    LocalDatatable.Columns.Add("Received Mailbox From Address");
                    LocalDatatable.Columns.Add("Received Mail To Address");
                    LocalDatatable.Columns.Add("Received Mail CC");
                    LocalDatatable.Columns.Add("Received Mail Subject");
                    LocalDatatable.Columns.Add("Received Mail Time");
                    if (RowResult1.ToList().Count != 0)
                    {
                        foreach (var Result in RowResult1)
                        {
                            DataRow dr = LocalDatatable.NewRow();
                            dr["User Mailbox Name"] = Result.mailboxusername;
                            dr["User Email Address"] = Result.MailboxEmailAddress;
                            dr["Received Mailbox From Address"] = Result.ReceivedMailFromAddress;
                            dr["Received Mail To Address"] = Result.ReceivedMailToAddress;
                            dr["Received Mail CC"] = Result.ReceivedMailCC;
                            dr["Received Mail Subject"] = Result.ReceivedMailSubject;
                            dr["Received Mail Time"] = Result.ReceivedMailTime;
                            LocalDatatable.Rows.Add(dr);
                        }
                    }
                }

            }
            // For the conversation tables, the direct fill keeps the provider's columns, and the
            // connection is closed after it.
            if (strTableName != "TBL_NOResponseMail_7")
            {
                OleDbDataAdapter adapter = new OleDbDataAdapter(new OleDbCommand(SelectQuery, connection) { CommandTimeout = 0 });
                adapter.Fill(LocalDatatable);
                connection.Close();
                adapter.Dispose();
            }
        }
        /// <summary>
        /// Writes table, together with the mcChart chart and strReportName, to FilePath through
        /// ExportAnalyitcsExch. It passes a licensed flag that is true only when gVssEvalType is
        /// License. A confirmation box appears only when FilePath exists afterwards and the report
        /// is not "Response Time Summary". Errors are logged and not rethrown.
        /// </summary>
        private void ExportFile(DataTable table, string FilePath)
        {
            try
            {
                ExportAnalyitcsExch exp = new ExportAnalyitcsExch();

                OverwriteCondition overwriteStatus = OverwriteCondition.overwrite;
                // This second assignment replaces the first, so every export uses
                // OverwriteCondition.rename.
                overwriteStatus = OverwriteCondition.rename;
                bool isLicensed = false;
                // The evaluation check runs before gVssEvalType is read below to set isLicensed.
                CheckEval(false, "Exchange Reports", "6.3");
                if (MailSuite.Support.Valuestore.gVssEvalType == MailSuite.Support.Valuestore.VSSEvalType.License)
                    isLicensed = true;
                else
                    isLicensed = false;
                exp.ExporttoLocal(table, mcChart, FilePath, overwriteStatus, strReportName, isLicensed, "");
                if (File.Exists(FilePath) && strReportName != "Response Time Summary")
                {
                    System.Windows.MessageBox.Show("Exported successfully", "Report Export", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ExportFile", "btnOk_Click", ex.Message);
            }
        }
        /// <summary>
        /// Emails the grid's current rows, limited to the columns in selectedColumns. The report
        /// category, id and name are first stored in the shared Valuestore, and the name passed to
        /// FrmAnalyticsEmail is read back from there. Errors are logged and not rethrown.
        /// </summary>
        private void BtnEmail_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MailSuite.Support.Valuestore.ReportCategory = strReportCategory;
                MailSuite.Support.Valuestore.ReportId = strReportId;
                MailSuite.Support.Valuestore.ReportName = strReportName;

                // ToTable copies the DataView's rows in view order, so any row filter or sort on
                // the view carries into what is emailed.
                DataTable dt = (this.dgvExchangeReports.ItemsSource as System.Data.DataView).ToTable();
                // The loop enumerates dt's columns and removes from dtCopy, because removing from
                // the collection being enumerated would throw.
                DataTable dtCopy = dt.Copy();

                // An empty selection means no trimming, so every column is sent. For example,
                // columns A, B and C with selectedColumns {A, C} leave A and C in dtCopy.
                if (selectedColumns.Count > 0)
                {
                    foreach (DataColumn col in dt.Columns)
                    {
                        if (!selectedColumns.Contains(col.ColumnName))
                        {
                            dtCopy.Columns.Remove(col.ColumnName);
                        }
                    }
                }


                FrmAnalyticsEmail objAnalytics = new FrmAnalyticsEmail(dtCopy, null, MailSuite.Support.Valuestore.ReportName, "");
                // ShowDialog blocks until the email window closes, and the form is then disposed.
                objAnalytics.ShowDialog();
                objAnalytics.Dispose();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnEmail_Click()", ex.Message);
            }
        }
        /// <summary>
        /// Opens FrmAnalyticsFilter with the selected columns and the volume and time-range
        /// strings, showing a wait cursor while it runs. If filters were applied, it lets
        /// FrmOutputDisplay repopulate the grid, then rebuilds dtChartTable, resets the chart type
        /// and view, reloads the chart and toggles the filter-applied badge. Errors are logged and
        /// not rethrown.
        /// </summary>
        private void btnfilter_click(object sender, RoutedEventArgs e)
        {
            try
            {
                MailSuite.Support.Valuestore.ReportCategory = strReportCategory;
                MailSuite.Support.Valuestore.ReportId = strReportId;
                MailSuite.Support.Valuestore.ReportName = strReportName;
                MailSuite.Support.Valuestore.RecipientCollection = RecipientCollection;
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                FrmAnalyticsFilter objAnalytics = new FrmAnalyticsFilter(selectedColumns);
                objAnalytics.strVolumeSizeRangeDistribution = strVolumeSizeRangeDistribution;
                objAnalytics.strMailVolumeTimeRange = StrTimeRangeValues;
                System.Windows.Forms.DialogResult result = objAnalytics.ShowDialog();
                // The filter count and sFilter are read before Dispose releases the dialog.
                int filterCount = objAnalytics.lbFilter.Items.Count;
                bool sFilter = objAnalytics.sFilter;
                objAnalytics.Dispose();
                // The grid is only reloaded after an OK result with at least one filter entry or
                // with sFilter set. Cancel, or OK with nothing chosen, leaves the grid and chart
                // as they were.
                if (result == System.Windows.Forms.DialogResult.OK && (filterCount > 0 || sFilter == true))
                {
                    FrmOutputDisplay discreteDataView = new FrmOutputDisplay();
                    discreteDataView.TrafficView = reportType;
                    // ItemsSource is cleared before the grid control itself is handed to
                    // FrmOutputDisplay, which receives a reference to the control, not a copy of
                    // its data.
                    dgvExchangeReports.ItemsSource = null;
                    discreteDataView.dgvExchangeReports = dgvExchangeReports;
                    discreteDataView.ShowDialog();

                    string FilterQuery = discreteDataView.FilterQuery;
                    discreteDataView.Dispose();

                    // The cast uses as, so if ItemsSource is not a DataView after the dialog, this
                    // gives null and the next line throws into the catch.
                    System.Data.DataView dataView = dgvExchangeReports.ItemsSource as System.Data.DataView;
                    // The chart table is copied through the underlying table's DefaultView, so it
                    // follows that view's filter and sort rather than any separate one on
                    // dataView.
                    dtChartTable = dataView.Table.DefaultView.ToTable();
                    // The handler is detached while SelectedIndex is reset to 0, so the reset does
                    // not run ChartTypeDisplay_SelectionChanged. It is then reattached for later
                    // user changes.
                    ChartTypeDisplay.SelectionChanged -= ChartTypeDisplay_SelectionChanged;
                    ChartTypeDisplay.SelectedIndex = 0;
                    ChartTypeDisplay.SelectionChanged += ChartTypeDisplay_SelectionChanged;
                    grdChartView.Visibility = Visibility.Collapsed;
                    // Raising the Click routed events runs those buttons' handlers as if they had
                    // been clicked, in this order, before the chart data is reloaded.
                    BtnOverview.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                    OverView.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                    LoadAnalyticsChartData();
                    // The badge shows only when FrmOutputDisplay returned a non-empty FilterQuery.
                    if (!string.IsNullOrEmpty(FilterQuery))
                    {
                        spFilterApplied.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        spFilterApplied.Visibility = Visibility.Collapsed;
                    }
                    LoadEmptyPanel();
                }
                Mouse.OverrideCursor = null;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnfilter_click", ex.Message);
            }
        }
        /// <summary>
        /// Re-runs the current report. Most reports reopen the MainWindow selection dialog,
        /// pre-filled with the current choices, and reload only if recipients come back.
        /// Resource-mailbox, conversation and group-traffic reports reload content directly, and
        /// MA8, MA9, MA10 and MAS2 rerun the input step without the dialog. Afterwards the date
        /// stamp is refreshed from the collection time.
        /// </summary>
        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            // These lists are replaced before the try, so they are emptied even if the refresh
            // later fails.
            MailSuite.Support.Valuestore.ListofMailsOnNonWorkingHourscollection = new List<string>();
            MailSuite.Support.Valuestore.DateListMailsOnNonWorkingHours = new List<DateTime>();
            try
            {
                // For example, id "MA9" fails this test, fails the next one unless its category
                // matches, and reaches the last branch. Id "Conversation_Reports" fails this test
                // and passes the next.
                if (strReportId != "MA8" && strReportId != "MA9" && strReportId != "MA10" && strReportId != "MAS2" && strReportCategory != "lstResourceMailbox" && strReportId != "Conversation_Reports" && strReportCategory != "group_traffic_logs")
                {
                    // The dialog is pre-filled with the current recipients, date and time range,
                    // folders, and subject and body keywords. It is owned by the application's
                    // main window and uses the credentials held in the shared Valuestore.
                    MainWindow mainwindow = new MainWindow(strReportName, strReportId, strReportCategory)
                    {
                        Reports = 5,
                        MailboxReport = true,
                        UseUsers = true,
                        UserSelectionColl = RecipientCollection,
                        strSelectedDateRange = StrDateRangeFormat,
                        strSelectedDateValue = StrDateRangeValue,
                        strSelectedTimeValue = StrTimeRangeValues,
                        lstSelectedMailbox = lstSelectedMailboxFolders,
                        lstSelectedSubject = lstSubjectText,
                        lstSelectedBody = lstBodyKeywordText,
                        Owner = System.Windows.Application.Current.MainWindow,
                        UserName = MailSuite.Support.Valuestore.UserName,
                        Password = MailSuite.Support.Valuestore.Password
                    };
                    mainwindow.ShowDialog();
                    // The dialog's collection is written back even when it is null or empty. Only
                    // a non-empty collection triggers the reload below.
                    MailSuite.Support.Valuestore.RecipientCollection = mainwindow.Recipientcollection;
                    if (mainwindow.Recipientcollection != null && mainwindow.Recipientcollection.Count > 0)
                    {
                        blnIsLoaded = false;
                        MailSuite.Support.Valuestore.RecipientCollection = mainwindow.Recipientcollection;
                        MailAnalyticsInputdetails();
                    }
                }
                else if (strReportCategory == "lstResourceMailbox" || strReportId == "Conversation_Reports" || strReportCategory == "group_traffic_logs")
                {
                    // These categories and this id reload the content directly, without asking for
                    // a new selection.
                    MailAnalyticsLoadContet();
                }
                else
                {
                    // Reaches here only for MA8, MA9, MA10 or MAS2, outside the three categories
                    // handled above.
                    MailAnalyticsInputdetails();
                }
                // blnIsLoaded is reset on every path, including when the selection window was dismissed.
                blnIsLoaded = false;
                // The stamp shows dateCollectionTime in its default string form, whichever branch
                // ran.
                date.Text = AnalyticsDataCollection.dateCollectionTime.ToString();
            }
            catch(Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnRefresh_Click", ex.Message);
            }
        }
    }
}

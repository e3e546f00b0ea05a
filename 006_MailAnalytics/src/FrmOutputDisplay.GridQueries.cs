/*
 * Finds the database tables behind the selected mail report, builds SQL SELECT text for them and
 * binds the results to WPF DataGrid controls hosted in a Windows Forms form.
 * GetResponseReportTableNames turns reportName and the selected mail type into a list of tables,
 * resets recordsTable and fetches each table through GetDataFromDB. BuildAnalyticsQuery opens the
 * connections when needed and gets its table list from ShowGridData. It uses the last table's
 * mapped columns either to build a top-10 query or to hand off to a fill method chosen by report
 * id or category. FillResourceMailboxGrid reads filtered records for the active database type,
 * groups them and binds them to dgvExchangeReports. These methods share the connection fields,
 * recordsTable, FilterQuery and hasSavedFilter, so each one's result depends on what earlier calls
 * left in them.
 */
using MailSuite.Support;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Data;
using System.Text;
using Pelvera.Office.Application.Logging;
using System.Threading;
using static Mail_Analytics.FrmOutputDisplay;
using Microsoft.Exchange.WebServices.Data;
using System.Linq;

namespace Mail_Analytics
{
    public partial class FrmOutputDisplay : System.Windows.Forms.Form
    {
        /// <summary>
        /// Adds one wrapping text column to the grid for each column of dt, in dt's column order.
        /// Each column is built inside its own try, so if one column throws, the error is logged
        /// and the loop goes on to add the rest. The grid's existing columns are kept, so calling
        /// this twice on the same grid gives duplicate columns.
        /// </summary>
        private void AddcolumnstoDataGrid(System.Windows.Controls.DataGrid dataGridControl, DataTable dt)
        {
            foreach (DataColumn col in dt.Columns)
            {
                try
                {

                    DataGridTextColumn column = new DataGridTextColumn();
                    // SizeToHeader sizes the column to its header text, and the Min and Max widths
                    // below then clamp it to between 100 and 150 pixels.
                    column.Width = new DataGridLength(1.0, DataGridLengthUnitType.SizeToHeader);
                    column.MaxWidth = 150;
                    column.MinWidth = 100;
                    // Cell text wraps inside the 150-pixel cap, so long values make the row taller
                    // instead of being cut off.
                    Style elementStyle = new Style(typeof(TextBlock));
                    elementStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                    column.ElementStyle = elementStyle;

                    // The editing TextBox gets the same wrapping, so a cell keeps its layout when
                    // it goes into edit mode.
                    Style editingStyle = new Style(typeof(System.Windows.Controls.TextBox));
                    editingStyle.Setters.Add(new Setter(System.Windows.Controls.TextBox.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                    column.EditingElementStyle = editingStyle;

                    string colName = col.Caption;
                    // The binding path is the column's Caption. Caption is the same as ColumnName
                    // unless it was set separately, so the path normally names the row field
                    // itself.
                    column.Binding = new System.Windows.Data.Binding(colName);
                    // Only the display header changes: a caption "Total_Mail_Count" shows as
                    // "Total Mail Count", while the binding still uses the underscored name.
                    column.Header = colName.Replace('_', ' ');

                    dataGridControl.Columns.Add(column);
                }
                catch (Exception ex)
                {
                   // Only the exception message is logged. The stack trace is dropped and nothing
                   // is rethrown to the caller.
                   ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmOutputDisplay", "AddcolumnstoDataGrid", ex.Message);
                }
            }
        }
        #region Mail Response Time Studio
        /// <summary>
        /// This method identifies the table names which are used to fetch data from database based on Selection 
        /// </summary>
        public void GetResponseReportTableNames(List<string> Tablenames)
        {

            // The caller's list is cleared and filled in place, so after the call it holds only
            // the tables for the current selection.
            Tablenames.Clear();
            // Only these four report names are handled. For any other reportName the list stays
            // empty, and recordsTable and the database are not touched.
            if (reportName == "Resp_Time_Summary" || reportName == "ResponseTimeSummaryDistributionGroup" || reportName == "Response_Time_Shared_Mailbox_Summary" || reportName == "ResponseTimeformailsfromExternalusers")
            {
                // An empty mail type picks the summary table for the report. The final else covers
                // both Resp_Time_Summary and ResponseTimeformailsfromExternalusers.
                if (Valuestore.ResponseTimeSummarySelectedMailType == "")
                {
                    if (reportName == "ResponseTimeSummaryDistributionGroup")
                        Tablenames.Add("TBL_DistributionAnalytics_Summary_4");
                    else if (reportName == "Response_Time_Shared_Mailbox_Summary")
                        Tablenames.Add("TBL_AnalyticsSummary_SharedMB_1");
                    else
                        Tablenames.Add("TBL_InboxConversation_Analytics_7");
                }
                else if (Valuestore.ResponseTimeSummarySelectedMailType == "Responded Mails")
                {
                    // "Responded Mails" is the only type that adds two tables, the exceeding-limit
                    // table and the within-limit table, so both are fetched one after the other
                    // below.
                    if (reportName == "ResponseTimeSummaryDistributionGroup")
                    {
                        Tablenames.Add("TBL_DistributionMails_AfterExceedLimit_6");
                        Tablenames.Add("TBL_DistributionMails_WithInExceedTimeLimit_6");
                    }
                    else if (reportName == "Response_Time_Shared_Mailbox_Summary")
                    {
                        Tablenames.Add("TBL_NonExceedTime_SharedMB_4");
                        Tablenames.Add("TBL_ExceedTime_SharedMB_4");
                    }
                    else
                    {
                        Tablenames.Add("TBL_InboxConversation_Analytics_ExceedTime_8");
                        Tablenames.Add("TBL_InboxConversation_Analtics_NOnExceedTime_8");
                    }
                }
                else if (Valuestore.ResponseTimeSummarySelectedMailType.ToLower() == "none")
                {
                    // This is the only mail type compared after ToLower, so "None" and "NONE" also
                    // land here. Every other label must match exactly, including its case.
                    if (reportName == "ResponseTimeSummaryDistributionGroup")
                        Tablenames.Add("TBL_DistributionFullCoversation_5");
                    else if (reportName == "Response_Time_Shared_Mailbox_Summary")
                        Tablenames.Add("TBL_Fullconv_SharedMb_2");
                    else
                        Tablenames.Add("TBL_FullCoversation_8");
                }
                else if (Valuestore.ResponseTimeSummarySelectedMailType == "Unresponded Mails")
                {
                    // Unresponded mail has a separate table for each of the three report kinds.
                    if (reportName == "ResponseTimeSummaryDistributionGroup")
                        Tablenames.Add("TBL_DistributionNOResponseMail_4");
                    else if (reportName == "Response_Time_Shared_Mailbox_Summary")
                        Tablenames.Add("TBL_NOResponseMail_SharedMB_1");
                    else
                        Tablenames.Add("TBL_NOResponseMail_7");
                }
                else if (Valuestore.ResponseTimeSummarySelectedMailType == "Unresponded User Mails")
                {
                    // No branch here checks for the distribution-group report, so it goes to the
                    // else and reads TBL_NOResponseMail_7, the same table as the user-mailbox
                    // reports.
                    if (reportName == "Response_Time_Shared_Mailbox_Summary")
                        Tablenames.Add("TBL_NOResponseMail_SharedMB_1");
                    else
                        Tablenames.Add("TBL_NOResponseMail_7");
                }
                else if (Valuestore.ResponseTimeSummarySelectedMailType == "Unresponded Automatic Mails")
                {
                    // Only the shared-mailbox report has a separate table for automatic replies.
                    // Every other report reads the same unresponded table as the "Unresponded User
                    // Mails" case.
                    if (reportName == "Response_Time_Shared_Mailbox_Summary")
                        Tablenames.Add("TBL_AutoReplyMails_SharedMB_1");
                    else
                        Tablenames.Add("TBL_NOResponseMail_7");
                }
                else if (Valuestore.ResponseTimeSummarySelectedMailType == "Responses within Response Time Limit")
                {
                    // Each of these single-table cases matches one half of the "Responded Mails"
                    // pair, for example TBL_NonExceedTime_SharedMB_4 for the shared mailbox.
                    if (reportName == "ResponseTimeSummaryDistributionGroup")
                        Tablenames.Add("TBL_DistributionMails_WithInExceedTimeLimit_6");
                    else if (reportName == "Response_Time_Shared_Mailbox_Summary")
                        Tablenames.Add("TBL_NonExceedTime_SharedMB_4");
                    else
                        Tablenames.Add("TBL_InboxConversation_Analtics_NOnExceedTime_8");
                }
                else if (Valuestore.ResponseTimeSummarySelectedMailType == "Responses Exceeding Response Time Limit")
                {
                    // This is the exceeding-limit half of the "Responded Mails" pair, chosen on
                    // its own.
                    if (reportName == "ResponseTimeSummaryDistributionGroup")
                        Tablenames.Add("TBL_DistributionMails_AfterExceedLimit_6");
                    else if (reportName == "Response_Time_Shared_Mailbox_Summary")
                        Tablenames.Add("TBL_ExceedTime_SharedMB_4");
                    else
                        Tablenames.Add("TBL_InboxConversation_Analytics_ExceedTime_8");
                }
                else if (Valuestore.ResponseTimeSummarySelectedMailType == "Average Response Time")
                {
                    // All four report names are checked explicitly here, so the order of the tests
                    // does not change which table is chosen.
                    if (reportName == "Response_Time_Shared_Mailbox_Summary")
                        Tablenames.Add("TBL_AverageResponseTime_SharedMB_1");
                    else if (reportName == "ResponseTimeSummaryDistributionGroup")
                        Tablenames.Add("TBL_AvgResponseTime_4");
                    else if (reportName == "Resp_Time_Summary" || reportName == "ResponseTimeformailsfromExternalusers")
                        Tablenames.Add("TBL_AverageResponseTime_UsermailBox_7");
                }

                // Every fetch below gets this empty SessionIndex string rather than a session
                // number.
                string SessionIndex = string.Empty;
                // recordsTable is replaced before the loop even when Tablenames is empty. A mail
                // type that matches no branch therefore leaves an empty recordsTable and makes no
                // database call.
                recordsTable = new DataTable();
                foreach (string tableName in Tablenames)
                {
                    // Tables are fetched in list order. For "Responded Mails" on a distribution
                    // group, that means the exceeding-limit table first and then the within-limit
                    // table.
                    GetDataFromDB(tableName, SessionIndex);
                }
            }
        }

        #endregion

        /// <summary>
        /// Builds the query for the current Valuestore report and sends it to the matching fill
        /// method. Any exception along the way, including one from an empty table list, is caught
        /// and logged, and the grid is then left unfilled.
        /// </summary>
        private void BuildAnalyticsQuery(System.Windows.Controls.DataGrid Grid)
        {


            // Tablenames is only assigned through ShowGridData's out parameter below.
            List<string> Tablenames;

            // Despite its name, UnmappedColumns holds the table names copied from Tablenames.
            string[] UnmappedColumns = null;
            string[] mappedcolumns;
            StringBuilder bindColumns = new StringBuilder("");
            string strQuery = string.Empty;

            try
            {
                // The report database name comes from the tenant name. It is only used if the
                // connections need to be opened below.
                string DbName = Common.GetReportDataBaseName(Valuestore.TenantName, "");
                // If any one of the three connections is null, the call reopens all three through
                // its out parameters, replacing the other two as well.
                if (connection == null || oledbconn == null || sqliteconn == null)
                {
                    Common.OpenSQLConnection(Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication, DbName, out connection, out oledbconn, out sqliteconn, Valuestore.DBType, "", Valuestore.accessdblocation);
                }

                // ShowGridData supplies the table list. The lines below index into it without a
                // length check, so an empty list throws IndexOutOfRangeException, which the catch
                // at the end of the method logs.
                ShowGridData(Valuestore.ReportId, Valuestore.ReportCategory, Valuestore.ReportName, out Tablenames);

                UnmappedColumns = Tablenames.ToArray();

                // Only the last table is queried: with three tables, i is 2 and the third table is
                // used.
                int i = UnmappedColumns.Length - 1;
                string TableName = UnmappedColumns[i];
                // The mapped field names for that table, report id and category become the SELECT
                // column list.
                mappedcolumns = GetFieldsForRecipientTableName(UnmappedColumns[i], Valuestore.ReportId, Valuestore.ReportCategory);

                // The fields are joined with commas and no trailing separator, so {"a", "b", "c"}
                // becomes "a,b,c".
                for (int k = 0; k <= mappedcolumns.Length - 1; k++)
                {
                    if (string.IsNullOrEmpty(bindColumns.ToString()))
                        bindColumns.Append(mappedcolumns[k]);
                    else
                        bindColumns.Append("," + mappedcolumns[k]);
                }
                // These five report ids get a top-10 ranking query limited to the latest session.
                // ProcessIndex is the session number read from the table.
                if (Valuestore.ReportId == "MA8" || Valuestore.ReportId == "MA9" || Valuestore.ReportId == "MA10" || Valuestore.ReportId == "MAS2" || Valuestore.ReportId == "MA11")
                {
                    int ProcessIndex = GetSessionIndex(TableName, connection, oledbconn, sqliteconn, Valuestore.DBType);
                    // Every one of the five ids handled below assigns its own strQuery, replacing
                    // this DISTINCT form.
                    strQuery = "SELECT DISTINCT " + bindColumns.ToString() + " FROM " + TableName;
                    // The saved filter for the report sets FilterQuery and hasSavedFilter. Both
                    // are fields, so later code reads the values set here.
                    FilterQuery = GetFilterQuery(Valuestore.ReportId);
                    if (string.IsNullOrEmpty(FilterQuery))
                        hasSavedFilter = false;
                    else
                        hasSavedFilter = true;

                    // MA8 ranks rows by [Total Mail Count], highest first.
                    if (Valuestore.ReportId == "MA8")
                    {
                        if (!hasSavedFilter)
                        {
                            // Access and SQL Server take the row cap as a TOP 10 prefix, while
                            // other database types get a LIMIT 10 suffix. With ProcessIndex 3 and
                            // no filter this gives "SELECT TOP 10 a,b FROM T WHERE [SessionIndex]
                            // = 3 Order By [Total Mail Count] DESC".
                            if (Valuestore.DBType == Database_Type.Microsoft_Access || Valuestore.DBType == Database_Type.Microsoft_SQL)
                                strQuery = string.Format("SELECT TOP 10 {0} FROM {1} WHERE [SessionIndex] = {2} Order By [Total Mail Count] DESC", bindColumns.ToString(), TableName, ProcessIndex);
                            else
                                strQuery = string.Format("SELECT {0} FROM {1} WHERE [SessionIndex] = {2} Order By [Total Mail Count] DESC LIMIT 10", bindColumns.ToString(), TableName, ProcessIndex);
                        }
                        else
                        {
                            // The saved filter text is placed after "and" exactly as stored, with
                            // no brackets of its own.
                            if (Valuestore.DBType == Database_Type.Microsoft_Access || Valuestore.DBType == Database_Type.Microsoft_SQL)
                                strQuery = string.Format("SELECT TOP 10 {0} FROM {1} WHERE [SessionIndex] = {2} and {3} Order By [Total Mail Count] DESC", bindColumns.ToString(), TableName, ProcessIndex, FilterQuery);
                            else
                                strQuery = string.Format("SELECT {0} FROM {1} WHERE [SessionIndex] = {2} and {3} Order By [Total Mail Count] DESC LIMIT 10", bindColumns.ToString(), TableName, ProcessIndex, FilterQuery);
                        }
                    }
                    else if (Valuestore.ReportId == "MAS2")
                    {
                        // MAS2 uses the same shape as MA8 but ranks by [Total Mail Size(MB)]
                        // instead of mail count.
                        if (!hasSavedFilter)
                        {
                            if (Valuestore.DBType == Database_Type.Microsoft_Access || Valuestore.DBType == Database_Type.Microsoft_SQL)
                                strQuery = string.Format("SELECT TOP 10 {0} FROM {1} WHERE [SessionIndex] = {2} Order By [Total Mail Size(MB)] DESC", bindColumns.ToString(), TableName, ProcessIndex);
                            else
                                strQuery = string.Format("SELECT {0} FROM {1} WHERE [SessionIndex] = {2} Order By [Total Mail Size(MB)] DESC LIMIT 10", bindColumns.ToString(), TableName, ProcessIndex);
                        }
                        else
                        {
                            if (Valuestore.DBType == Database_Type.Microsoft_Access || Valuestore.DBType == Database_Type.Microsoft_SQL)
                                strQuery = string.Format("SELECT TOP 10 {0} FROM {1} WHERE [SessionIndex] = {2} and {3} Order By [Total Mail Size(MB)] DESC", bindColumns.ToString(), TableName, ProcessIndex, FilterQuery);
                            else
                                strQuery = string.Format("SELECT {0} FROM {1} WHERE [SessionIndex] = {2} and {3} Order By [Total Mail Size(MB)] DESC LIMIT 10", bindColumns.ToString(), TableName, ProcessIndex, FilterQuery);
                        }
                    }
                    else
                    {
                        // MA9 keeps only rows whose [Direction] is 'Outgoing', ranked by mail
                        // count.
                        if (Valuestore.ReportId == "MA9")
                        {
                            if (!hasSavedFilter)
                            {
                                if (Valuestore.DBType == Database_Type.Microsoft_Access || Valuestore.DBType == Database_Type.Microsoft_SQL)
                                    strQuery = string.Format("SELECT TOP 10 {0} FROM {1} WHERE ([SessionIndex] = {2} AND [Direction] = 'Outgoing') Order By [Total Mail Count] DESC", bindColumns.ToString(), TableName, ProcessIndex);
                                else
                                    strQuery = string.Format("SELECT {0} FROM {1} WHERE ([SessionIndex] = {2} AND [Direction] = 'Outgoing') Order By [Total Mail Count] DESC LIMIT 10", bindColumns.ToString(), TableName, ProcessIndex);
                            }
                            else
                            {
                                // Here the filter sits inside the same parentheses as the session
                                // and direction conditions.
                                if (Valuestore.DBType == Database_Type.Microsoft_Access || Valuestore.DBType == Database_Type.Microsoft_SQL)
                                    strQuery = string.Format("SELECT TOP 10 {0} FROM {1} WHERE ([SessionIndex] = {2} and {3} AND [Direction] = 'Outgoing') Order By [Total Mail Count] DESC", bindColumns.ToString(), TableName, ProcessIndex, FilterQuery);
                                else
                                    strQuery = string.Format("SELECT {0} FROM {1} WHERE ([SessionIndex] = {2} and {3} AND [Direction] = 'Outgoing') Order By [Total Mail Count] DESC LIMIT 10", bindColumns.ToString(), TableName, ProcessIndex, FilterQuery);
                            }
                        }
                        else if (Valuestore.ReportId == "MA10")
                        {
                            // MA10 is the same as MA9 but keeps only 'Incoming' rows.
                            if (!hasSavedFilter)
                            {

                                if (Valuestore.DBType == Database_Type.Microsoft_Access || Valuestore.DBType == Database_Type.Microsoft_SQL)
                                    strQuery = string.Format("SELECT TOP 10 {0} FROM {1} WHERE ([SessionIndex] = {2} AND [Direction] = 'Incoming') Order By [Total Mail Count] DESC", bindColumns.ToString(), TableName, ProcessIndex);
                                else
                                    strQuery = string.Format("SELECT {0} FROM {1} WHERE ([SessionIndex] = {2} AND [Direction] = 'Incoming') Order By [Total Mail Count] DESC LIMIT 10", bindColumns.ToString(), TableName, ProcessIndex);
                            }
                            else
                            {
                                if (Valuestore.DBType == Database_Type.Microsoft_Access || Valuestore.DBType == Database_Type.Microsoft_SQL)
                                    strQuery = string.Format("SELECT TOP 10 {0} FROM {1} WHERE ([SessionIndex] = {2} and {3} AND [Direction] = 'Incoming') Order By [Total Mail Count] DESC", bindColumns.ToString(), TableName, ProcessIndex, FilterQuery);
                                else
                                    strQuery = string.Format("SELECT {0} FROM {1} WHERE ([SessionIndex] = {2} and {3} AND [Direction] = 'Incoming') Order By [Total Mail Count] DESC LIMIT 10", bindColumns.ToString(), TableName, ProcessIndex, FilterQuery);
                            }
                        }
                        else if (Valuestore.ReportId == "MA11")
                        {
                            // MA11 narrows outgoing rows further to [AccountType] 'group'.
                            if (!hasSavedFilter)
                            {
                                if (Valuestore.DBType == Database_Type.Microsoft_Access || Valuestore.DBType == Database_Type.Microsoft_SQL)
                                    strQuery = string.Format("SELECT TOP 10 {0} FROM {1} WHERE ([SessionIndex] = {2} AND [Direction] = 'Outgoing' AND [AccountType] = 'group') Order By [Total Mail Count] DESC", bindColumns.ToString(), TableName, ProcessIndex);
                                else
                                    strQuery = string.Format("SELECT {0} FROM {1} WHERE ([SessionIndex] = {2} AND [Direction] = 'Outgoing' AND [AccountType] = 'group') Order By [Total Mail Count] DESC LIMIT 10", bindColumns.ToString(), TableName, ProcessIndex);
                            }
                            else
                            {
                                if (Valuestore.DBType == Database_Type.Microsoft_Access || Valuestore.DBType == Database_Type.Microsoft_SQL)
                                    strQuery = string.Format("SELECT TOP 10 {0} FROM {1} WHERE ([SessionIndex] = {2} and {3} AND [Direction] = 'Outgoing' AND [AccountType] = 'group') Order By [Total Mail Count] DESC", bindColumns.ToString(), TableName, ProcessIndex, FilterQuery);
                                else
                                    strQuery = string.Format("SELECT {0} FROM {1} WHERE ([SessionIndex] = {2} and {3} AND [Direction] = 'Outgoing' AND [AccountType] = 'group') Order By [Total Mail Count] DESC LIMIT 10", bindColumns.ToString(), TableName, ProcessIndex, FilterQuery);
                            }
                        }
                    }
                    // The finished top-10 query runs through LoadExistingDataintoDataGrid rather
                    // than through the Grid parameter.
                    LoadExistingDataintoDataGrid(strQuery);

                }
                else if (Valuestore.ReportId == "mailinbound" || Valuestore.ReportId == "mailoutbound" || Valuestore.ReportId == "mailinoutbound" || Valuestore.ReportId == "Mails_ON_Nw_Hours" || Valuestore.ReportId == "Conversation_Reports")
                {
                    // At this point strQuery is still empty. The fill method gets the table name
                    // and the column list so it can read the data itself.
                    FillExchangeReportGrid(strQuery, Grid, connection, oledbconn, sqliteconn, Valuestore.DBType, TableName, bindColumns.ToString());
                }
                else if (Valuestore.ReportCategory == "lstMailGrowthReport" && Valuestore.ReportId != "Conversation_Reports")
                {
                    // Growth reports build their chart table from the in-memory recordsTable and
                    // run no query here.
                    GrowthChartTable = GetGrowthofAnalyticsfromDatatable(recordsTable, TableName);
                }
                else if (Valuestore.ReportId == "lbiRoomUsage")
                {
                    // Room-usage reports go to FillResourceMailboxGrid, which reads and groups the
                    // table's records itself.
                    FillResourceMailboxGrid(strQuery, Grid, connection, oledbconn, sqliteconn, Valuestore.DBType, TableName, bindColumns.ToString());
                }
                else if (Valuestore.ReportId == "lbiRoomTopUsers")
                {
                    // Top users for resource mailboxes have their own fill method, which gets the
                    // same arguments.
                    FillTopUsersOnResourceMailbox(strQuery, Grid, connection, oledbconn, sqliteconn, Valuestore.DBType, TableName, bindColumns.ToString());
                }
                else
                {
                    // Any other report gets a DISTINCT listing of the mapped columns from the
                    // table.
                    strQuery = "SELECT DISTINCT " + bindColumns.ToString() + " FROM " + TableName;

                    // The filter state set here is also left in the FilterQuery and hasSavedFilter
                    // fields for later readers.
                    FilterQuery = GetFilterQuery(Valuestore.ReportId);
                    if (string.IsNullOrEmpty(FilterQuery))
                        hasSavedFilter = false;
                    else
                        hasSavedFilter = true;

                    // A saved filter is wrapped in brackets, so "SELECT DISTINCT a,b FROM T" with
                    // filter "x" becomes "SELECT DISTINCT a,b FROM T WHERE (x)".
                    if (!string.IsNullOrEmpty(FilterQuery))
                    {
                        strQuery = string.Format("{0} WHERE ({1})", strQuery, FilterQuery);
                    }

                    // The full query, the table name and the column list are passed on together,
                    // so the fill method can use whichever it needs.
                    FillAnalyticsGrid(strQuery, Grid, connection, oledbconn, sqliteconn, Valuestore.DBType, TableName, bindColumns.ToString());
                }
            }
            catch (Exception ex)
            {
                // Errors are logged with the method name and message, and are not rethrown.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmOutputDisplay", "BuildAnalyticsQuery()", ex.Message);
            }
        }
        /// <summary>
        /// Fills dgvExchangeReports with resource-mailbox records. It clears the grid first, reads
        /// filtered records for Valuestore.DBType into recordsTable, groups them with
        /// GetGroupedTableForResourceMailbox, then adds columns and binds the grouped view. The
        /// control is only touched directly on the form's thread; from any other thread the change
        /// is marshalled through Invoke.
        /// </summary>
        public void FillResourceMailboxGrid(string DisQuery, System.Windows.Controls.DataGrid grd, SqlConnection connection, OleDbConnection oledbconn, SQLiteConnection sqliteconn, short p1, string TableName, string p2)
        {
            // The grid is reset before any data is read, so an error later on leaves it empty
            // instead of showing the previous report.
            if (this.InvokeRequired)
            {
                this.Invoke(new System.Windows.Forms.MethodInvoker(() =>
                {
                    dgvExchangeReports.Columns.Clear();
                    dgvExchangeReports.ItemsSource = null;
                }));
            }
            else
            {
                dgvExchangeReports.Columns.Clear();
                dgvExchangeReports.ItemsSource = null;
            }
            try
            {
                // Blocks the calling thread for one second before any data is read.
                System.Threading.Thread.Sleep(1000);
                DataTable dtable = new DataTable();
                List<string> unmappedColumns = new List<string>();
                // Columns whose lowercased caption matches either of these names get no grid
                // column. For example, "SessionIndex" becomes "sessionindex" and is hidden.
                unmappedColumns.AddRange(new string[] { "sessionindex", "currentdate" });
                // The session index returned here is not used by the rest of this method.
                GetSessionIndex(TableName, connection, oledbconn, sqliteconn, Valuestore.DBType);
                if (Valuestore.DBType == Database_Type.Microsoft_Access)
                {
                    // The Access branch reads the report's saved filter first and passes it on to
                    // the record query.
                    FilterQuery = GetFilterQuery(Valuestore.ReportId);
                    if (string.IsNullOrEmpty(FilterQuery))
                        hasSavedFilter = false;
                    else
                        hasSavedFilter = true;

                    // Records from the Access table, narrowed by the saved filter, are written
                    // into the shared recordsTable through ref.
                    getRecordsFromMdb(TableName, oledbconn, FilterQuery, ref recordsTable);

                    // The grouped table, not the raw records, is what gets shown.
                    dtable = GetGroupedTableForResourceMailbox(recordsTable);

                    if (dtable != null)
                    {
                        // Off the form's thread, this only sets ItemsSource and builds no columns.
                        // Columns are added only in the else, when this runs on the form's own
                        // thread.
                        if (this.InvokeRequired)
                        {
                            this.Invoke(new System.Windows.Forms.MethodInvoker(() =>
                            { dgvExchangeReports.ItemsSource = dtable.DefaultView; }));
                        }
                        else
                        {
                            // Columns were cleared at the start of the method, so on this pass
                            // Count is 0 and the full set is built from the grouped table.
                            if (dgvExchangeReports.Columns.Count == 0)
                            {
                                foreach (DataColumn col in dtable.Columns)
                                {
                                    DataGridTextColumn column = new DataGridTextColumn();
                                    // Unlike AddcolumnstoDataGrid, these columns size to their
                                    // cell content and can grow to 300 pixels.
                                    column.Width = new DataGridLength(1.0, DataGridLengthUnitType.SizeToCells);
                                    column.MaxWidth = 300;
                                    column.MinWidth = 100;
                                    Style elementStyle = new Style(typeof(TextBlock));
                                    elementStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                                    column.ElementStyle = elementStyle;

                                    Style editingStyle = new Style(typeof(System.Windows.Controls.TextBox));
                                    editingStyle.Setters.Add(new Setter(System.Windows.Controls.TextBox.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                    column.EditingElementStyle = editingStyle;

                                    string colName = col.Caption;
                                    // The hidden-column test uses the lowercased caption, so any
                                    // casing of the two names is skipped.
                                    if (!unmappedColumns.Contains(colName.ToLower()))
                                    {
                                        column.Binding = new System.Windows.Data.Binding(colName);
                                        column.Header = colName.Replace('_', ' ');
                                        dgvExchangeReports.Columns.Add(column);
                                    }
                                }
                            }
                        }
                    }
                }
                else if (Valuestore.DBType == Database_Type.Microsoft_SQL)
                {
                    // The SQL Server branch repeats the Access steps, using the SqlConnection and
                    // getRecordsFromSql.
                    FilterQuery = GetFilterQuery(Valuestore.ReportId);
                    if (string.IsNullOrEmpty(FilterQuery))
                        hasSavedFilter = false;
                    else
                        hasSavedFilter = true;

                    // The SQL Server records land in the same shared recordsTable through ref.
                    getRecordsFromSql(TableName, connection, FilterQuery, ref recordsTable);

                    dtable = GetGroupedTableForResourceMailbox(recordsTable);

                    if (dtable != null)
                    {
                        if (this.InvokeRequired)
                        {
                            this.Invoke(new System.Windows.Forms.MethodInvoker(() =>
                            { dgvExchangeReports.ItemsSource = dtable.DefaultView; }));
                        }
                        else
                        {
                            // As in the Access branch, columns are only built on the form's thread
                            // and only while the grid has none.
                            if (dgvExchangeReports.Columns.Count == 0)
                            {
                                foreach (DataColumn col in dtable.Columns)
                                {
                                    DataGridTextColumn column = new DataGridTextColumn();
                                    column.Width = new DataGridLength(1.0, DataGridLengthUnitType.SizeToCells);
                                    column.MaxWidth = 300;
                                    column.MinWidth = 100;
                                    Style elementStyle = new Style(typeof(TextBlock));
                                    elementStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                                    column.ElementStyle = elementStyle;

                                    Style editingStyle = new Style(typeof(System.Windows.Controls.TextBox));
                                    editingStyle.Setters.Add(new Setter(System.Windows.Controls.TextBox.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                    column.EditingElementStyle = editingStyle;

                                    string colName = col.Caption;
                                    if (!unmappedColumns.Contains(colName.ToLower()))
                                    {
                                        column.Binding = new System.Windows.Data.Binding(colName);
                                        column.Header = colName.Replace('_', ' ');
                                        dgvExchangeReports.Columns.Add(column);
                                    }
                                }
                            }
                        }
                    }
                }
                else if (Valuestore.DBType == Database_Type.SQLite)
                {
                    // The SQLite branch follows the same steps, using the SQLiteConnection.
                    FilterQuery = GetFilterQuery(Valuestore.ReportId);
                    if (string.IsNullOrEmpty(FilterQuery))
                        hasSavedFilter = false;
                    else
                        hasSavedFilter = true;

                    // The SQLite records also replace the contents of recordsTable through ref.
                    getRecordsFromSqlite(TableName, sqliteconn, FilterQuery, ref recordsTable);

                    dtable = GetGroupedTableForResourceMailbox(recordsTable);

                    if (dtable != null)
                    {
                        if (this.InvokeRequired)
                        {
                            this.Invoke(new System.Windows.Forms.MethodInvoker(() =>
                            { dgvExchangeReports.ItemsSource = dtable.DefaultView; }));
                        }
                        else
                        {
                            // Column building for SQLite matches the other two branches.
                            if (dgvExchangeReports.Columns.Count == 0)
                            {
                                foreach (DataColumn col in dtable.Columns)
                                {
                                    DataGridTextColumn column = new DataGridTextColumn();
                                    column.Width = new DataGridLength(1.0, DataGridLengthUnitType.SizeToCells);
                                    column.MaxWidth = 300;
                                    column.MinWidth = 100;
                                    Style elementStyle = new Style(typeof(TextBlock));
                                    elementStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                                    column.ElementStyle = elementStyle;

                                    Style editingStyle = new Style(typeof(System.Windows.Controls.TextBox));
                                    editingStyle.Setters.Add(new Setter(System.Windows.Controls.TextBox.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                    column.EditingElementStyle = editingStyle;

                                    string colName = col.Caption;
                                    if (!unmappedColumns.Contains(colName.ToLower()))
                                    {
                                        column.Binding = new System.Windows.Data.Binding(colName);
                                        column.Header = colName.Replace('_', ' ');
                                        dgvExchangeReports.Columns.Add(column);
                                    }
                                }
                            }
                        }
                    }
                }
                // This final bind runs whatever branch ran before it. If grouping returned null,
                // dtable.DefaultView throws and the catch logs it. For any other database type,
                // dtable is still the empty table created above, so an empty view is bound.
                if (this.InvokeRequired)
                {
                    this.Invoke(new System.Windows.Forms.MethodInvoker(() =>
                    { dgvExchangeReports.ItemsSource = dtable.DefaultView; }));
                }
                else
                {
                    dgvExchangeReports.ItemsSource = dtable.DefaultView;
                }
            }
            catch (Exception ex)
            {
                // Errors from this method are logged under the name "FillAnalyticsGrid", so look
                // for that label in the log.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmOutputDisplay", "FillAnalyticsGrid", ex.Message);
            }
        }
    }
}

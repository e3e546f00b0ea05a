/*
 * Builds the DataTable behind an analytics report grid. The report id and category in Valuestore
 * choose a source table and a column list. One of three backends is then queried: OleDb when
 * DBType is 0, SqlClient when it is 1, SQLite when it is 2. The rows are reshaped into per-mailbox
 * counts by hour, weekday, day, week, month or year. LoadGrid calls ExecuteAnalyticsQueryinSQL,
 * which routes to LoadExistingData, GetDataFromDataBase, GetGrowthofAnalyticsfromDatatable or
 * FillAnalyticsGrid, and each of these fills or replaces the shared dtAnalyticTable field. The
 * public filter fields must be set before LoadGrid. Failures are logged and swallowed, which
 * leaves an empty or partial table.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Text;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;
using Mail_Analytics;

namespace ExchgTaskRunner
{
    public class AnalyticsDisplayTable
    {
        #region Variable Declaration

        /// <summary>
        /// Source name that some of the log calls pass to ErrorLog; the other calls pass literal
        /// names instead.
        /// </summary>
        private const string THISCLASS = "AnalyticsDisplayTable";
        /// <summary>
        /// Shared result table. FillAnalyticsGrid and LoadExistingData call DataTable.Load on it,
        /// which merges rows into whatever schema and rows it already holds. GetDataFromDataBase
        /// and the growth route replace it with a new table instead. LoadGrid returns a copy of its
        /// DefaultView, so any RowFilter set on it decides which rows reach the grid.
        /// </summary>
        public DataTable dtAnalyticTable = new DataTable();
        /// <summary>
        /// Holds the attachment condition text for MAA3, MAA4 and MAA5. GetAttachmentQuery replaces
        /// it with a new builder on every call and returns that same instance, so the text never
        /// carries over from one recipient to the next.
        /// </summary>
        StringBuilder sbFilters = new StringBuilder(string.Empty);
        /// <summary>
        /// Attachment size rule that GetAttachmentQuery reads for MAA5. It is a condition, a colon,
        /// then a size with a unit, for example "greater than: 2 MB" or "between: 100 KB to 1 MB".
        /// An empty string adds no size condition.
        /// </summary>
        public string strAttchSizeLimits = string.Empty;
        /// <summary>
        /// Connections for the three backends. ExecuteAnalyticsQueryinSQL reopens all three through
        /// Common.OpenSQLConnection when any one of them is null. After that, each query uses only
        /// the one that matches Valuestore.DBType.
        /// </summary>
        public SqlConnection connection;
        public OleDbConnection oledbconn;
        public SQLiteConnection Sqliteconn;
        public List<ExchgTaskRunner.RecipientsName> lstRecipientsCollDetails = new List<ExchgTaskRunner.RecipientsName>();
        /// <summary>
        /// Attachment file name conditions for MAA3. Each entry supplies a condition word and a
        /// file name, and GetAttachmentQuery joins all entries with OR inside one AND group.
        /// </summary>
        public List<AttachmentFileName> lstAttachmentfileDetails = new List<AttachmentFileName>();
        /// <summary>
        /// Extension category keys for MAA4, such as "pdffile" or "zipfile". An empty list, or one
        /// that contains "allfiletypes", leaves the extension filter out.
        /// </summary>
        public List<string> lstAttchFileExtension = new List<string>();
        /// <summary>
        /// For MA2, switches both the table and the column list between the distribution sub-range
        /// layout and the custom size layout. GetTableNameForReport and
        /// GetFieldsForRecipientTableName compare it case-insensitively against the same phrase, so
        /// the chosen columns exist in the chosen table.
        /// </summary>
        public string strVolumeSizeRangeDistribution = string.Empty;
        /// <summary>
        /// Time bucket name, read case-insensitively by three places: the default layout of
        /// GetDetailedGridViewDatasFromDataTable, the growth report, and the MA7 table and field
        /// choice. The summarized layout and the MailsON-NWHrs and ResMBUsage layouts read
        /// Valuestore.strAnalyticsTimeValue instead.
        /// </summary>
        public string strMailVolumeTimeRange = string.Empty;
        /// <summary>
        /// Date mode for the growth report. "on" reads one day from DateRangeValue, and "between"
        /// reads a range from it. Any other value is handed to
        /// AnalyticsDataCollection.GetRequiredDate to produce the window.
        /// </summary>
        public string strMailVolumeDateRange = string.Empty;
        /// <summary>
        /// Extra condition that the GetRecords methods append with AND when it is non-empty.
        /// ExecuteAnalyticsQueryinSQL (on its default route) and GetDataFromDataBase clear it
        /// before use; the growth route passes its current value through.
        /// </summary>
        public string FilterQuery = string.Empty;
        /// <summary>
        /// Date text parsed with the invariant culture. It holds a single date for the growth "on"
        /// mode. For the growth "between" mode and for week buckets in the default detailed layout,
        /// it holds a start and an end joined by "to".
        /// </summary>
        public string DateRangeValue = string.Empty;
        /// <summary>
        /// Account type that the growth report filters on. GetGrowthofAnalyticsfromDatatable sets
        /// it from ReportId before fetching, because the GetRecords methods put it into their WHERE
        /// [Type] clause. An unmatched ReportId keeps the previous value, which starts empty.
        /// </summary>
        private string strGrowthType = string.Empty;
        /// <summary>
        /// When this equals "Summary", the three inbound and outbound report ids use the summarized
        /// layout on SQL Server and SQLite. Any other value, and every OleDb load, uses the
        /// detailed layout.
        /// </summary>
        public string TrafficView = string.Empty;
        /// <summary>
        /// For mailboxgrowth, widens the growth type from "mailbox" to "mailbox and shared"; the
        /// other growth reports ignore it.
        /// </summary>
        public bool blnSharedAnalytic = false;

        #endregion
        /// <summary>
        /// Loads the report data and returns a detached copy of dtAnalyticTable's default view.
        /// When a SessionIndex column is present, only the rows of the highest session are kept and
        /// the column is removed. For example, a table that holds sessions 3, 4 and 4 comes back
        /// with the two rows from session 4 and no SessionIndex column.
        /// </summary>
        public DataTable LoadGrid()
        {
            // Runs outside the try block. It catches and logs its own failures, so the steps below
            // still run on whatever it left in dtAnalyticTable.
            ExecuteAnalyticsQueryinSQL();
            try
            {
                // Stays 0 when the column is missing, in which case the view keeps any filter an
                // earlier step set.
                int sessionIndex = 0;
                // The layouts built by GetDataFromDataBase and the growth route have no
                // SessionIndex column, so a Type RowFilter they set on the view survives into the
                // final copy.
                if (dtAnalyticTable.Columns.Contains("SessionIndex"))
                {
                    // Field<int> needs an integer, non-null value in every row. On an empty table
                    // Max throws; the outer catch logs it, and the column is then neither filtered
                    // nor removed.
                    sessionIndex = int.Parse(dtAnalyticTable.AsEnumerable().Max(x => x.Field<int>("SessionIndex")).ToString());
                    if (sessionIndex != 0)
                    {
                        // A maximum of 0 leaves the view unfiltered. Otherwise the filter text
                        // reads, for example, "SessionIndex = 4".
                        dtAnalyticTable.DefaultView.RowFilter = string.Format("SessionIndex = {0}", sessionIndex);
                    }
                    try
                    {
                        // Dropped so the grid does not show it; the row filter has already been
                        // set. A failed removal is logged and the column stays.
                        dtAnalyticTable.Columns.Remove("SessionIndex");
                    }
                    catch (Exception ex) 
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("displayname", "LoadGrid", ex.Message);
                    }
                }
            }
            catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog("displayname", "LoadGrid", ex.Message); }
            // ToTable copies only the rows that pass the view's RowFilter, in view order. With no
            // filter it copies every row.
            return dtAnalyticTable.DefaultView.ToTable();
        }

        /// <summary>
        /// Resolves the table and field list for the current report and dispatches to the loader
        /// that matches the report id or category. Every exception ends in the single log entry at
        /// the end. This includes failures from an empty table list or a null field list.
        /// </summary>
        private void ExecuteAnalyticsQueryinSQL()
        {
            List<string> lstFiles;
            StringBuilder sbFields = new StringBuilder(string.Empty);
            StringBuilder sbFilter = new StringBuilder(string.Empty);
            StringBuilder sbQuery = new StringBuilder(string.Empty);
            String strSqlconn = string.Empty;
            string queryexc = string.Empty;
            try
            {
                // Report database name derived from the tenant. It is used only when the
                // connections are reopened.
                string strReportDB = Common.GetReportDataBaseName(Valuestore.TenantName, "");
                // If any one connection is missing, all three out parameters are reassigned, which
                // replaces the connections that were already set.
                if (connection == null || oledbconn == null || Sqliteconn == null)
                    Common.OpenSQLConnection(Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication, strReportDB, out connection, out oledbconn, out Sqliteconn, Valuestore.DBType, "", Valuestore.accessdblocation);
                // Fills lstFiles with one or more table names. An unmatched category and id leaves
                // the list empty; the index below then becomes -1, and the array access throws to
                // the catch at the end.
                GetTableNameForReport(Valuestore.ReportId, Valuestore.ReportCategory, Valuestore.ReportName, out lstFiles);
                string[] strFielTable = lstFiles.ToArray();
                // Only the last table name is used. For RespTimeSummary, which adds four names,
                // that is the fourth.
                int index = strFielTable.Length - 1;
                string strActiveSheetFieldNames = strFielTable[index];
                // Returns null for report ids without a case. Reading Length on null then throws,
                // and the method ends at its catch.
                string[] strFields = GetFieldsForRecipientTableName(strFielTable[index], Valuestore.ReportId, Valuestore.ReportCategory);
                string strfieldBuiler = string.Empty;
                // Joins the bracketed names with commas. For example, ["[Mailbox Name]", "[Email
                // Address]"] becomes "[Mailbox Name],[Email Address]", and an empty array leaves
                // the list empty.
                for (int i = 0; i < strFields.Length; i++)
                {
                    if (string.IsNullOrEmpty(sbFields.ToString()))
                    {
                        sbFields.Append(strFields[i]);
                    }
                    else
                    {
                        sbFields.Append("," + strFields[i]);
                    }
                }
                // Top-ten reports: the query is built here with the highest SessionIndex and
                // handed straight to LoadExistingData.
                if (Valuestore.ReportId == "MA8" || Valuestore.ReportId == "MA9" || Valuestore.ReportId == "MA10" || Valuestore.ReportId == "MAS2" || Valuestore.ReportId == "MA11")
                {
                    // Falls back to 1 when the lookup fails or the table is empty.
                    int sessionindex = GetSessionIndex(strActiveSheetFieldNames, connection, oledbconn, Sqliteconn, Valuestore.DBType);
                    string GetAnalyticsDataQuery = string.Empty;
                    strSqlconn = string.Empty;
                    if (Valuestore.ReportId == "MA8")
                    {
                        // DBType 0 and 1 use TOP 10; every other DBType puts LIMIT 10 at the end
                        // instead. For MA8 with session 5 on SQLite, the text becomes: SELECT
                        // [Mailbox Name],[Email Address],[Total Mail Count],[SessionIndex] FROM
                        // tblTopUsersbyMailboxCountandSize WHERE [SessionIndex] = 5 Order By
                        // [Total Mail Count] DESC LIMIT 10.
                        if (Valuestore.DBType == 0 || Valuestore.DBType == 1)
                        {
                            GetAnalyticsDataQuery = string.Format("SELECT TOP 10 {0} FROM {1} WHERE [SessionIndex] = {2} Order By [Total Mail Count] DESC", sbFields.ToString(), strActiveSheetFieldNames, sessionindex);
                        }
                        else
                        {
                            GetAnalyticsDataQuery = string.Format("SELECT {0} FROM {1} WHERE [SessionIndex] = {2} Order By [Total Mail Count] DESC LIMIT 10", sbFields.ToString(), strActiveSheetFieldNames, sessionindex);
                        }
                    }
                    else if (Valuestore.ReportId == "MAS2")
                    {
                        // MAS2 reads the same table as MA8 but ranks by total mail size instead of
                        // count.
                        if (Valuestore.DBType == 0 || Valuestore.DBType == 1)
                        {
                            GetAnalyticsDataQuery = string.Format("SELECT TOP 10 {0} FROM {1} WHERE [SessionIndex] = {2} Order By [Total Mail Size(MB)] DESC", sbFields.ToString(), strActiveSheetFieldNames, sessionindex);
                        }
                        else
                        {
                            GetAnalyticsDataQuery = string.Format("SELECT {0} FROM {1} WHERE [SessionIndex] = {2} Order By [Total Mail Size(MB)] DESC LIMIT 10", sbFields.ToString(), strActiveSheetFieldNames, sessionindex);
                        }
                    }
                    else if (Valuestore.ReportId == "MA9")
                    {
                        // MA9, MA10 and MA11 share one table and differ only in the Direction
                        // filter. MA11 is also restricted to rows whose AccountType is group.
                        if (Valuestore.DBType == 0 || Valuestore.DBType == 1)
                        {
                            GetAnalyticsDataQuery = string.Format("SELECT TOP 10 {0} FROM {1} WHERE ([SessionIndex] = {2} AND [Direction] = 'Outgoing') Order By [Total Mail Count] DESC", sbFields.ToString(), strActiveSheetFieldNames, sessionindex);
                        }
                        else
                        {
                            GetAnalyticsDataQuery = string.Format("SELECT {0} FROM {1} WHERE ([SessionIndex] = {2} AND [Direction] = 'Outgoing') Order By [Total Mail Count] DESC LIMIT 10", sbFields.ToString(), strActiveSheetFieldNames, sessionindex);
                        }
                    }
                    else if (Valuestore.ReportId == "MA10")
                    {
                        if (Valuestore.DBType == 0 || Valuestore.DBType == 1)
                        {
                            GetAnalyticsDataQuery = string.Format("SELECT TOP 10 {0} FROM {1} WHERE ([SessionIndex] = {2} AND [Direction] = 'Incoming') Order By [Total Mail Count] DESC", sbFields.ToString(), strActiveSheetFieldNames, sessionindex);
                        }
                        else
                        {
                            GetAnalyticsDataQuery = string.Format("SELECT {0} FROM {1} WHERE ([SessionIndex] = {2} AND [Direction] = 'Incoming') Order By [Total Mail Count] DESC LIMIT 10", sbFields.ToString(), strActiveSheetFieldNames, sessionindex);
                        }
                    }
                    else if (Valuestore.ReportId == "MA11")
                    {
                        if (Valuestore.DBType == 0 || Valuestore.DBType == 1)
                        {
                            GetAnalyticsDataQuery = string.Format("SELECT TOP 10 {0} FROM {1} WHERE ([SessionIndex] = {2} AND [Direction] = 'Outgoing' AND [AccountType] = 'group') Order By [Total Mail Count] DESC", sbFields.ToString(), strActiveSheetFieldNames, sessionindex);
                        }
                        else
                        {
                            GetAnalyticsDataQuery = string.Format("SELECT {0} FROM {1} WHERE ([SessionIndex] = {2} AND [Direction] = 'Outgoing' AND [AccountType] = 'group') Order By [Total Mail Count] DESC LIMIT 10", sbFields.ToString(), strActiveSheetFieldNames, sessionindex);
                        }
                    }
                    // LoadExistingData merges the result into dtAnalyticTable. SessionIndex is in
                    // the field list, so LoadGrid can still filter on it and drop it.
                    LoadExistingData(GetAnalyticsDataQuery);
                }
                else if (Valuestore.ReportId == "mailinbound" || Valuestore.ReportId == "mailoutbound" || Valuestore.ReportId == "mailinoutbound" || Valuestore.ReportId == "MailsON-NWHrs")
                {
                    // queryexc is always empty here; GetDataFromDataBase builds its own SELECT *
                    // from the table name.
                    GetDataFromDataBase(queryexc, connection, oledbconn, Sqliteconn, Valuestore.DBType, strActiveSheetFieldNames, sbFields.ToString());
                }
                else if (Valuestore.ReportCategory == "lstMailGrowthReport")
                {
                    // Replaces dtAnalyticTable with a new table of bucket labels and counts.
                    dtAnalyticTable = GetGrowthofAnalyticsfromDatatable(strActiveSheetFieldNames);

                }
                else if (Valuestore.ReportId == "ResMBGenReports")
                {
                    // ResMBGenReports, ResMBUsage and Top10UsersResMB share this loader. The
                    // per-report layout is chosen inside GetDataFromDataBase and
                    // GetDetailedGridViewDatasFromDataTable.
                    GetDataFromDataBase(queryexc, connection, oledbconn, Sqliteconn, Valuestore.DBType, strActiveSheetFieldNames, sbFields.ToString());
                }
                else if (Valuestore.ReportId == "ResMBUsage")
                {
                    GetDataFromDataBase(queryexc, connection, oledbconn, Sqliteconn, Valuestore.DBType, strActiveSheetFieldNames, sbFields.ToString());
                }
                else if (Valuestore.ReportId == "Top10UsersResMB")
                {
                    GetDataFromDataBase(queryexc, connection, oledbconn, Sqliteconn, Valuestore.DBType, strActiveSheetFieldNames, sbFields.ToString());
                }
                else
                {
                    // Default route: a DISTINCT select of the report's columns with no WHERE
                    // clause. FillAnalyticsGrid adds the per-recipient conditions.
                    sbQuery = new StringBuilder(string.Concat("SELECT DISTINCT ", sbFields.ToString(), " FROM " + strActiveSheetFieldNames));
                    FilterQuery = string.Empty;

                    if (!string.IsNullOrEmpty(FilterQuery))
                    {
                        sbQuery = new StringBuilder(string.Format("{0} WHERE ({1})", sbQuery.ToString(), FilterQuery));
                    }

                    FillAnalyticsGrid(sbQuery.ToString(), connection, oledbconn, Sqliteconn, Valuestore.DBType, strActiveSheetFieldNames, sbFields.ToString()); 
                }
            }
            catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog("AnalyticsDisplayTable", "BuildAnalyticsQuery()", ex.Message); }
        }
        /// <summary>
        /// Runs the base query once per entry of Valuestore.RecipientCollection, each time narrowed
        /// to that entry's key as [Email Address]. Every result is merged into dtAnalyticTable with
        /// DataTable.Load, so the first non-empty result sets the columns and later ones append
        /// rows. For MAA3, MAA4 and MAA5, the attachment conditions from GetAttachmentQuery are
        /// appended after the address condition.
        /// </summary>
        private void FillAnalyticsGrid(string queryforanalytics, SqlConnection conn, OleDbConnection oledbconn, SQLiteConnection Sqliteconn, short dbtype, string strActiveSheetFieldNames, string strFields)
        {
            String strSqlconn = string.Empty;
            string strlstRecipientName = string.Empty;
            SqlDataReader readDetailTableData = null; SQLiteDataReader readDetailTableData_sqlit = null;
            string additionalfilters = string.Empty;
            try
            {
                // A null collection is logged and nothing is loaded. An empty collection simply
                // runs no queries.
                if (Valuestore.RecipientCollection == null)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(THISCLASS, "FillAnalyticsGrid", "recipientcollectionvaluezero.");
                    return;
                }

                // Each entry's key is the email address placed in the WHERE condition for that
                // pass.
                foreach (KeyValuePair<string, string[]> item in Valuestore.RecipientCollection)
                {
                    string strRecipientName = item.Key;
                    string[] value = item.Value;
                    string strRoomNames = string.Empty;
                    if (value.Length != 0)
                    {
                        strRoomNames = value[0];
                    }
                    // Attachment reports need both the address condition and the attachment
                    // condition in the same query.
                    if (Valuestore.ReportId == "MAA3" || Valuestore.ReportId == "MAA4" || Valuestore.ReportId == "MAA5")
                    {
                        if (!string.IsNullOrEmpty(strRecipientName))
                        {
                            // Rebuilt for every recipient. The fragment either starts with " AND"
                            // or is empty, so it can follow the address condition directly.
                            sbFilters = GetAttachmentQuery();
                            additionalfilters = string.Empty;
                            // The base query from ExecuteAnalyticsQueryinSQL has no WHERE, so the
                            // first form is taken. Single quotes in the key are doubled so the
                            // literal stays closed; for example, the key x'y becomes [Email
                            // Address]='x''y'.
                            if (!queryforanalytics.Contains("WHERE"))
                            {
                                additionalfilters = queryforanalytics + " WHERE " + "[Email Address]='" + strRecipientName.Replace("'", "''") + "'" + sbFilters.ToString();
                            }
                            else
                            {
                                additionalfilters = queryforanalytics + " And " + "[Email Address]='" + strRecipientName.Replace("'", "''") + "'" + sbFilters.ToString();
                            }
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(strRecipientName))
                        {
                            additionalfilters = string.Empty;
                            if (!queryforanalytics.Contains("WHERE"))
                            {
                                additionalfilters = queryforanalytics + " WHERE " + "[Email Address]='" + strRecipientName.Replace("'", "''") + "'";
                            }
                            else
                            {
                                additionalfilters = queryforanalytics + " And " + "[Email Address]='" + strRecipientName.Replace("'", "''") + "'";
                            }
                        }
                    }
                    List<string> lstoperations = new List<string>();
                    lstoperations.AddRange(new string[]{ "sessionindex", "currentdate", "message type" });
                    // DBType selects the reader: 0 for OleDb, 1 for SqlClient, 2 for SQLite. In
                    // each branch the reader is closed after loading, whether Load succeeds or
                    // fails. A reader with no rows is closed without loading.
                    if (dbtype == 0)
                    {
                        OleDbDataReader readDetailTableData_mdb = null;
                        readDetailTableData_mdb = Common.OpenOleDataReaderWithQuery(additionalfilters, oledbconn, true, "");
                        if (readDetailTableData_mdb != null && readDetailTableData_mdb.HasRows)
                        {
                            try
                            {
                                try
                                {
                                    // A Load failure is logged, and the loop moves on to the next
                                    // recipient.
                                    dtAnalyticTable.Load(readDetailTableData_mdb);
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog("AnalyticsDisplayTable", "FillAnalyticsGrid - Datatable", ex.Message);
                                }
                            }
                            finally
                            {
                                readDetailTableData_mdb.Close();
                            }
                        }
                        else if (readDetailTableData_mdb != null)
                        {
                            readDetailTableData_mdb.Close();
                        }
                    }
                    else if (dbtype == 1)
                    {

                        // A null reader skips both loading and closing.
                        readDetailTableData = Common.OpenDataReaderWithQuery(additionalfilters, conn, "");
                        if (readDetailTableData != null && readDetailTableData.HasRows)
                        {
                            try
                            {
                                try
                                {                               
                                    dtAnalyticTable.Load(readDetailTableData);
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog("AnalyticsDisplayTable", "FillAnalyticsGrid - Datatable", ex.Message);
                                }
                            }
                            finally
                            {
                              readDetailTableData.Close();
                            }
                        }
                        else if (readDetailTableData != null)
                        {
                            readDetailTableData.Close();
                        }
                    }
                    else if (dbtype == 2)
                    {
                            // Same pattern as the other two branches. A DBType outside 0 to 2 runs
                            // no query for any recipient.
                            readDetailTableData_sqlit = Common.OpenLiteDataReaderWithQuery(additionalfilters, Sqliteconn, "");
                            if (readDetailTableData_sqlit != null && readDetailTableData_sqlit.HasRows)
                            {
                                try
                                {
                                    try
                                    {
                                        dtAnalyticTable.Load(readDetailTableData_sqlit);
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog("AnalyticsDisplayTable", "FillAnalyticsGrid - Datatable", ex.Message);
                                    }
                                }
                                finally
                                {
                                    readDetailTableData_sqlit.Close();
                                }
                            }
                            else if (readDetailTableData_sqlit != null)
                            {
                                readDetailTableData_sqlit.Close();
                            }
                    }
                }

            }
            catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog("AnalyticsDisplayTable", "FillAnalyticsGrid", ex.Message); }
        }
        /// <summary>
        /// Fetches every row of the report table into a new table, using the GetRecords method for
        /// the backend. It then reshapes the rows with GetSummarizedGridViewDatasFromDataTable or
        /// GetDetailedGridViewDatasFromDataTable and stores the result in dtAnalyticTable. For
        /// mailinbound and mailoutbound it also sets a Type row filter on the view, which LoadGrid
        /// applies when copying.
        /// </summary>
        private void GetDataFromDataBase(string queryforanalytics, SqlConnection conn, OleDbConnection oledbconn, SQLiteConnection Sqliteconn, short dbtype, string strActiveSheetFieldNames, string strFields)
        {
            string SqlStr = string.Empty;
            string additionalfilters = string.Empty;
            try
            {
                #region Function Declaration and Variables
                DataTable dtrecipTable = new DataTable();
                String strSqlconn = string.Empty;
                List<string> lstoperations = new List<string>();
                lstoperations.AddRange(new string[] { "sessionindex", "currentdate", "message type" });
                int sessionindex = GetSessionIndex(strActiveSheetFieldNames, conn, oledbconn, Sqliteconn, Valuestore.DBType);
                DataTable AnalyticsTable = new DataTable();
                #endregion
                // On OleDb, every report goes through the detailed layout and TrafficView is not
                // consulted. The detailed method itself passes ResMBGenReports and Top10UsersResMB
                // tables through unchanged.
                if (dbtype == 0)
                {
                    // Cleared so that the fetch adds no AND condition and returns the rows of the
                    // highest SessionIndex.
                    FilterQuery = string.Empty;
                    GetRecordsFromMDB(strActiveSheetFieldNames, oledbconn, FilterQuery, ref AnalyticsTable);
           
                    dtAnalyticTable = GetDetailedGridViewDatasFromDataTable(AnalyticsTable);

                    if (dtAnalyticTable != null)
                    {
                        try
                        {
                            // Only layouts that keep a Type column get a filter. mailinbound keeps
                            // rows typed Inbound, mailoutbound keeps rows typed Outbound, and
                            // mailinoutbound keeps both. The MailsON-NWHrs layout has no Type
                            // column and stays unfiltered.
                            if (dtAnalyticTable.Columns.Contains("Type"))
                            {
                                if (Valuestore.ReportId == "mailinbound")
                                {
                                    dtAnalyticTable.DefaultView.RowFilter = string.Format("Type = '{0}'", "Inbound");
                                }
                                else if (Valuestore.ReportId == "mailoutbound")
                                {
                                    dtAnalyticTable.DefaultView.RowFilter = string.Format("Type = '{0}'", "Outbound");
                                }
                            }                      
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("AnalyticsDisplayTable", "FillAnalyticsGrid - Datatable", ex.Message);
                        }
                    }
                }
                else if (dbtype == 1)
                {
                    // With an empty filter, the fetch returns only the rows of the highest
                    // SessionIndex.
                    additionalfilters = string.Empty;
                    GetRecordsFromSql(strActiveSheetFieldNames, conn, additionalfilters, ref AnalyticsTable);

                    if (Valuestore.ReportId == "mailinbound" || Valuestore.ReportId == "mailoutbound" || Valuestore.ReportId == "mailinoutbound")
                    {
                        // Summary gives one row per mailbox, address and type. Any other
                        // TrafficView value also splits the rows by folder.
                        if (TrafficView == "Summary")
                        {
                            dtAnalyticTable = GetSummarizedGridViewDatasFromDataTable(AnalyticsTable);
                        }
                        else
                        {
                            dtAnalyticTable = GetDetailedGridViewDatasFromDataTable(AnalyticsTable);
                        }
                    }
                    else if (Valuestore.ReportId == "ResMBGenReports")
                    {
                        // These two reports are shown with every column of the fetched table. If
                        // it includes SessionIndex, LoadGrid filters on it and removes it.
                        dtAnalyticTable = AnalyticsTable;
                    }
                    else if (Valuestore.ReportId == "Top10UsersResMB")
                    {
                        dtAnalyticTable = AnalyticsTable;
                    }
                    else
                    {
                        dtAnalyticTable = GetDetailedGridViewDatasFromDataTable(AnalyticsTable);
                    }
                    if (dtAnalyticTable != null)
                    {
                        try
                        {
                            if (dtAnalyticTable.Columns.Contains("Type"))
                            {
                                if (Valuestore.ReportId == "mailinbound")
                                {
                                    dtAnalyticTable.DefaultView.RowFilter = string.Format("Type = '{0}'", "Inbound");
                                }
                                else if (Valuestore.ReportId == "mailoutbound")
                                {
                                    dtAnalyticTable.DefaultView.RowFilter = string.Format("Type = '{0}'", "Outbound");
                                }
                            }
                            
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("AnalyticsDisplayTable", "FillAnalyticsGrid - Datatable", ex.Message);
                        }
                    }
                }
                else if (dbtype == 2)
                {
                    // The SQLite branch mirrors the SQL Server branch and differs only in the
                    // fetch method.
                    additionalfilters = string.Empty;
                    GetRecordsFromSqlite(strActiveSheetFieldNames, Sqliteconn, additionalfilters, ref AnalyticsTable);

                    if (Valuestore.ReportId == "mailinbound" || Valuestore.ReportId == "mailoutbound" || Valuestore.ReportId == "mailinoutbound")
                    {
                        if (TrafficView == "Summary")
                        {
                            dtAnalyticTable = GetSummarizedGridViewDatasFromDataTable(AnalyticsTable); 
                        }
                        else
                        {
                            dtAnalyticTable = GetDetailedGridViewDatasFromDataTable(AnalyticsTable); 
                        }
                    }
                    else if (Valuestore.ReportId == "ResMBGenReports")
                    {
                        dtAnalyticTable = AnalyticsTable;
                    }
                    else if (Valuestore.ReportId == "Top10UsersResMB")
                    {
                        dtAnalyticTable = AnalyticsTable;
                    }
                    else
                    {
                        dtAnalyticTable = GetDetailedGridViewDatasFromDataTable(AnalyticsTable);
                    }
                    if (dtAnalyticTable != null)
                    {
                        try
                        {
                            if (dtAnalyticTable.Columns.Contains("Type"))
                            {
                                if (Valuestore.ReportId == "mailinbound")
                                {
                                    dtAnalyticTable.DefaultView.RowFilter = string.Format("Type = '{0}'", "Inbound");
                                }
                                else if (Valuestore.ReportId == "mailoutbound")
                                {
                                    dtAnalyticTable.DefaultView.RowFilter = string.Format("Type = '{0}'", "Outbound");
                                }
                            }
                           
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("AnalyticsDisplayTable", "FillAnalyticsGrid - Datatable", ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog("AnalyticsDisplayTable", "FillAnalyticsGrid", ex.Message); }
        }

        /// <summary>
        /// Builds one row per distinct mailbox name, email address and Type whose address is a key
        /// of Valuestore.RecipientCollection. Each row counts source rows bucketed by
        /// Valuestore.strAnalyticsTimeValue: 24 hour columns, seven weekday columns, one row per
        /// received day, one row per Saturday-ending week, or a single total. The source needs
        /// Mailbox Name, Email Address, Type and Received Date columns. Any exception is logged,
        /// and the rows built so far are returned.
        /// </summary>
        private DataTable GetSummarizedGridViewDatasFromDataTable(DataTable dt)
        {
            DataTable summaryTable = new DataTable();
            try
            {
                // Distinct on an anonymous type compares all three properties by value, so each
                // mailbox, address and type combination appears once.
                var distinctRows = (from DataRow dRow in dt.AsEnumerable() select new { MailboxName = dRow.Field<string>("Mailbox Name"), EmailAddr = dRow.Field<string>("Email Address"), FType = dRow.Field<string>("Type") }).Distinct();
                summaryTable.Columns.Add("Mailbox Name", typeof(string));
                summaryTable.Columns.Add("Email Address", typeof(string));
                summaryTable.Columns.Add("Type", typeof(string));
                // Bucket names are compared after ToLower, so "Hour of Day" also matches. A null
                // strAnalyticsTimeValue throws and is logged.
                if (Valuestore.strAnalyticsTimeValue.ToLower() == "hour of day")
                {
                    for (var h = 0; h <= 23; h++)
                    {
                        // Column names are not zero-padded (for example "9:00 to 9:59"), unlike
                        // the MA7 field names. They are typed double but hold whole counts.
                        summaryTable.Columns.Add(h + ":00 to " + h + ":59", typeof(double));
                    }
                    summaryTable.Columns.Add("Total Mail Count", typeof(int));
                    var hasRows = distinctRows.ToList().Count > 0;
                    if (hasRows)
                    {
                        foreach (var Mail in distinctRows)
                        {
                            // Addresses missing from the recipient keys get no row. A null address
                            // makes ToString throw, which ends the build at the catch.
                            if (Valuestore.RecipientCollection.ContainsKey(Mail.EmailAddr.ToString()))
                            {
                                DataRow row = summaryTable.NewRow();
                                row["Mailbox Name"] = Mail.MailboxName;
                                row["Email Address"] = Mail.EmailAddr;
                                row["Type"] = Mail.FType;
                                int sum = 0;
                                for (var h = 0; h <= 23; h++)
                                {
                                    var vals = 0;
                                    // Each bucket rescans the whole source, so the work grows with
                                    // rows × keys × 24. A row received at 14:05 counts toward
                                    // "14:00 to 14:59". A null Received Date makes Field<DateTime>
                                    // throw.
                                    vals = dt.Rows.Cast<DataRow>().Where(i => (i.Field<DateTime>("Received Date")).Hour == h && ((i["Email Address"].ToString() == Mail.EmailAddr) && (i["Type"].ToString() == Mail.FType))).Count();
                                    row[h + ":00 to " + h + ":59"] = vals;
                                    sum = sum + vals;
                                }
                                // The total equals the sum of the 24 bucket counts for this key.
                                row["Total Mail Count"] = sum;
                                summaryTable.Rows.Add(row);
                            }
                        }
                    }
                }
                else if (Valuestore.strAnalyticsTimeValue.ToLower() == "day of week")
                {
                    // These names match DayOfWeek.ToString(), which returns the English enum names
                    // regardless of culture, so the comparison below works in any locale.
                    var days = new string[] { "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" };
                    foreach (var dy in days)
                    {
                        summaryTable.Columns.Add(dy, typeof(int));
                    }
                    summaryTable.Columns.Add("Total Mail Count", typeof(int));
                    var hasRows = distinctRows.ToList().Count > 0;
                    if (hasRows)
                    {
                        foreach (var Mail in distinctRows)
                        {
                            if (Valuestore.RecipientCollection.ContainsKey(Mail.EmailAddr.ToString()))
                            {
                                DataRow row = summaryTable.NewRow();
                                row["Mailbox Name"] = Mail.MailboxName;
                                row["Email Address"] = Mail.EmailAddr;
                                row["Type"] = Mail.FType;
                                int sum = 0;
                                foreach (var day in days)
                                {
                                    var vals = 0;
                                    vals = dt.Rows.Cast<DataRow>().Where(i => (i.Field<DateTime>("Received Date").DayOfWeek.ToString() == day) && ((i["Email Address"].ToString() == Mail.EmailAddr) && (i["Type"].ToString() == Mail.FType))).Count();
                                    row[day] = vals;
                                    sum = sum + vals;
                                }
                                row["Total Mail Count"] = sum;
                                summaryTable.Rows.Add(row);
                            }
                        }
                    }
                }
                else if (Valuestore.strAnalyticsTimeValue.ToLower() == "day")
                {
                    // One output row per distinct received day of each key; days with no mail get
                    // no row.
                    summaryTable.Columns.Add("Date", typeof(string));
                    summaryTable.Columns.Add("Total Mail Count", typeof(int));
                    var hasRows = distinctRows.ToList().Count > 0;
                    if (hasRows)
                    {
                        foreach (var Mail in distinctRows)
                        {
                            if (Valuestore.RecipientCollection.ContainsKey(Mail.EmailAddr.ToString()))
                            {
                                // ToShortDateString uses the current culture on both sides of the
                                // comparison, so matching is consistent within one run.
                                var dts_rcvd = (from DataRow dRow in dt.AsEnumerable()
                                                where (dRow["Email Address"].ToString() == Mail.EmailAddr) && (dRow["Type"].ToString() == Mail.FType)
                                                select new { ReceivedDate = dRow.Field<DateTime>("Received Date").ToShortDateString() }).Distinct();
                                var hasrows = dts_rcvd.ToList().Count > 0;
                                if (hasrows)
                                {
                                    foreach (var dts in dts_rcvd)
                                    {
                                        var vals = 0;
                                        vals = dt.Rows.Cast<DataRow>().Where(i => (i.Field<DateTime>("Received Date").ToShortDateString() == dts.ReceivedDate.ToString()) && ((i["Email Address"].ToString() == Mail.EmailAddr) && (i["Type"].ToString() == Mail.FType))).Count();
                                        DataRow row = summaryTable.NewRow();
                                        row["Mailbox Name"] = Mail.MailboxName;
                                        row["Email Address"] = Mail.EmailAddr;
                                        row["Type"] = Mail.FType;
                                        row["Date"] = dts.ReceivedDate.ToString();
                                        row["Total Mail Count"] = vals;
                                        summaryTable.Rows.Add(row);
                                    }
                                }
                            }
                        }
                    }
                }
                else if (Valuestore.strAnalyticsTimeValue.ToLower() == "week")
                {
                    summaryTable.Columns.Add("Date", typeof(string));
                    summaryTable.Columns.Add("Total Mail Count", typeof(int));
                    var hasRows = distinctRows.ToList().Count > 0;
                    if (hasRows)
                    {
                        // Both ends default to the current time. They are replaced only when
                        // Valuestore.strAnalyticsDateValue contains "to"; without it, only the
                        // columns are created and no rows are added.
                        DateTime dtStartDateValue = System.DateTime.Now;
                        DateTime dtEndDate = System.DateTime.Now;
                        if (Valuestore.strAnalyticsDateValue.Contains("to"))
                        {
                            string[] dtVal = Valuestore.strAnalyticsDateValue.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                            dtStartDateValue = DateTime.Parse(dtVal[0], CultureInfo.InvariantCulture);
                            dtEndDate = DateTime.Parse(dtVal[1], CultureInfo.InvariantCulture);

                            // Weeks end on Saturday. Take a range from a Wednesday 00:00 to the
                            // next Wednesday 00:00. The first window runs from Wednesday 00:00 to
                            // Saturday 23:59:59. The second runs from Sunday 00:00 to Saturday
                            // 23:59:59, which is clamped to Wednesday 00:00. The loop then stops
                            // because the next start is past the end.
                            DayOfWeek enmCurrDayOfWeek = DayOfWeek.Saturday;
                            DateTime dtItrDateVal = dtStartDateValue;
                            // Each key whose address is in the recipient collection gets its own
                            // series of week rows, including weeks with a zero count.
                            foreach (var Mail in distinctRows)
                            {
                                if (Valuestore.RecipientCollection.ContainsKey(Mail.EmailAddr.ToString()))
                                {
                                    // Restarted from the range start for every key, so each key
                                    // walks the whole range.
                                    dtStartDateValue = DateTime.Parse(dtVal[0], CultureInfo.InvariantCulture);
                                    dtItrDateVal = dtStartDateValue;
                                    while (dtStartDateValue < dtEndDate)
                                    {
                                        // Moves forward day by day to the Saturday that closes the
                                        // current week. A start that already falls on a Saturday
                                        // stays put.
                                        while (dtStartDateValue.DayOfWeek != enmCurrDayOfWeek)
                                            dtStartDateValue = dtStartDateValue.AddDays(1);
                                        var dtStartDate = dtItrDateVal;
                                        var dtEndDateValue = dtStartDateValue.AddHours(23).AddMinutes(59).AddSeconds(59);
                                        // The last window is clamped to the range end, so a
                                        // partial final week still gets a row.
                                        if (dtEndDateValue >= dtEndDate)
                                        {
                                            dtEndDateValue = dtEndDate;
                                        }
                                        var vals = 0;
                                        // Both bounds are inclusive, and a row must also match the
                                        // key's address and Type.
                                        vals = dt.Rows.Cast<DataRow>().Where(i => (i.Field<DateTime>("Received Date") >= dtStartDate) && (i.Field<DateTime>("Received Date") <= dtEndDateValue) && ((i["Email Address"].ToString() == Mail.EmailAddr) && (i["Type"].ToString() == Mail.FType))).Count();
                                        DataRow row = summaryTable.NewRow();
                                        row["Mailbox Name"] = Mail.MailboxName;
                                        row["Email Address"] = Mail.EmailAddr;
                                        row["Type"] = Mail.FType;
                                        // Both ends are formatted as two-digit day, abbreviated
                                        // month and two-digit year, joined by "  To  ". The month
                                        // abbreviation follows the current culture.
                                        string day = dtStartDate.Date.ToString("dd-MMM-yy") + "  To  " + dtEndDateValue.Date.ToString("dd-MMM-yy");
                                        row["Date"] = day;
                                        row["Total Mail Count"] = vals;
                                        summaryTable.Rows.Add(row);
                                        // The next week starts one second after this one ends, at
                                        // 00:00:00 on Sunday, so no instant is counted twice.
                                        dtItrDateVal = dtEndDateValue.AddSeconds(1);
                                        dtStartDateValue = dtItrDateVal;
                                    }
                                }
                            }

                        }
                    }
                }
                else
                {

                    // Any other bucket value gives one row per key with its total row count.
                    summaryTable.Columns.Add("Total Mail Count", typeof(int));
                    var hasRows = distinctRows.ToList().Count > 0;
                    if (hasRows)
                    {
                        foreach (var fold in distinctRows)
                        {
                            if (Valuestore.RecipientCollection.ContainsKey(fold.EmailAddr.ToString()))
                            {
                                var vals = 0;
                                vals = dt.Rows.Cast<DataRow>().Where(i => (i["Email Address"].ToString() == fold.EmailAddr) && ((i["Type"].ToString() == fold.FType))).Count();
                                DataRow row = summaryTable.NewRow();
                                row["Mailbox Name"] = fold.MailboxName;
                                row["Email Address"] = fold.EmailAddr;
                                row["Type"] = fold.FType;
                                row["Total Mail Count"] = vals;
                                summaryTable.Rows.Add(row);
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("AnalyticsDisplayTable", "GetSummarizedGridViewDatasFromDataTable", ex.Message);
            }
            return summaryTable;
        }
        /// <summary>
        /// Chooses a layout from Valuestore.ReportId. MailsON-NWHrs groups by mailbox and folder,
        /// with buckets from Valuestore.strAnalyticsTimeValue. ResMBGenReports and Top10UsersResMB
        /// return the source table itself. ResMBUsage counts room events per recipient, by the date
        /// column that KDisplayName picks. All other reports group by mailbox, folder and Type,
        /// with buckets from strMailVolumeTimeRange. Only that last branch has its own catch, and
        /// it logs nothing; exceptions in the other branches reach the caller.
        /// </summary>
        private DataTable GetDetailedGridViewDatasFromDataTable(DataTable dt)
        {
            DataTable detailsummaryTable = new DataTable();
            string fun = "GetGridViewDatasFromDataTable";
            if (MailSuite.Support.Valuestore.ReportId == "MailsON-NWHrs")
            {
                // Distinct keys for the MailsON-NWHrs layout: mailbox, address, folder path and
                // folder name.
                var distinctRows = (from DataRow dRow in dt.AsEnumerable() select new { MailboxName = dRow.Field<string>("Mailbox Name"), EmailAddr = dRow.Field<string>("Email Address"), FolderPath = dRow.Field<string>("Folder Path"), FolderName = dRow.Field<string>("Folder Name") }).Distinct();
                // Full per-message column set, kept only when no bucket matches. Each bucket
                // branch below clears it and adds its own columns.
                detailsummaryTable.Columns.Add("Mailbox Name", typeof(string));
                detailsummaryTable.Columns.Add("Email Address", typeof(string));
                detailsummaryTable.Columns.Add("Folder Path", typeof(string));
                detailsummaryTable.Columns.Add("Folder Name", typeof(string));
                detailsummaryTable.Columns.Add("Sent Time", typeof(DateTime));
                detailsummaryTable.Columns.Add("Received Time", typeof(DateTime));
                detailsummaryTable.Columns.Add("Created Time", typeof(DateTime));
                detailsummaryTable.Columns.Add("Modified Time", typeof(DateTime));
                detailsummaryTable.Columns.Add("From", typeof(string));
                detailsummaryTable.Columns.Add("To", typeof(string));
                detailsummaryTable.Columns.Add("Cc", typeof(string));
                detailsummaryTable.Columns.Add("Bcc", typeof(string));
                detailsummaryTable.Columns.Add("Subject", typeof(string));
                detailsummaryTable.Columns.Add("Attachments", typeof(string));

                // Bucket selection reads Valuestore.strAnalyticsTimeValue after ToLower, as in the
                // summarized layout.
                if (Valuestore.strAnalyticsTimeValue.ToLower() == "hour of day")
                {
                    detailsummaryTable.Columns.Clear();
                    detailsummaryTable.Columns.Add("Mailbox Name", typeof(string));
                    detailsummaryTable.Columns.Add("Email Address", typeof(string));
                    detailsummaryTable.Columns.Add("Folder Path", typeof(string));
                    detailsummaryTable.Columns.Add("Folder Name", typeof(string));

                    for (var h = 0; h <= 23; h++)
                    {
                        detailsummaryTable.Columns.Add(h + ":00 to " + h + ":59", typeof(double));
                    }
                    detailsummaryTable.Columns.Add("Total Mail Count", typeof(int));
                    var hasRows = distinctRows.ToList().Count > 0;
                    if (hasRows)
                    {
                        foreach (var Mail in distinctRows)
                        {
                            // Only addresses that are keys of Valuestore.RecipientCollection get a
                            // row.
                            if (Valuestore.RecipientCollection.ContainsKey(Mail.EmailAddr.ToString()))
                            {
                                DataRow row = detailsummaryTable.NewRow();
                                row["Mailbox Name"] = Mail.MailboxName;
                                row["Email Address"] = Mail.EmailAddr;
                                row["Folder Path"] = Mail.FolderPath;
                                row["Folder Name"] = Mail.FolderName;
                                int sum = 0;
                                for (var h = 0; h <= 23; h++)
                                {
                                    var vals = 0;
                                    // Counts match on address and Folder Name only, with Received
                                    // Time as the bucket source. A row at 08:30 adds to "8:00 to
                                    // 8:59".
                                    vals = dt.Rows.Cast<DataRow>().Where(i => (i.Field<DateTime>("Received Time")).Hour == h && ((i["Email Address"].ToString() == Mail.EmailAddr) && (i["Folder Name"].ToString() == Mail.FolderName))).Count();
                                    row[h + ":00 to " + h + ":59"] = vals;
                                    sum = sum + vals;
                                }
                                row["Total Mail Count"] = sum;
                                detailsummaryTable.Rows.Add(row);
                            }
                        }
                    }
                }
                else if (Valuestore.strAnalyticsTimeValue.ToLower() == "day of week")
                {
                    // Weekday columns carry the English names that DayOfWeek.ToString() returns,
                    // so the text comparison below lines up.
                    detailsummaryTable.Columns.Clear();
                    detailsummaryTable.Columns.Add("Mailbox Name", typeof(string));
                    detailsummaryTable.Columns.Add("Email Address", typeof(string));
                    detailsummaryTable.Columns.Add("Folder Path", typeof(string));
                    detailsummaryTable.Columns.Add("Folder Name", typeof(string));
                    var days = new string[] { "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" };
                    foreach (var dy in days)
                    {
                        detailsummaryTable.Columns.Add(dy, typeof(int));
                    }
                    detailsummaryTable.Columns.Add("Total Mail Count", typeof(int));
                    var hasRows = distinctRows.ToList().Count > 0;
                    if (hasRows)
                    {
                        foreach (var Mail in distinctRows)
                        {
                            if (Valuestore.RecipientCollection.ContainsKey(Mail.EmailAddr.ToString()))
                            {
                                DataRow row = detailsummaryTable.NewRow();
                                row["Mailbox Name"] = Mail.MailboxName;
                                row["Email Address"] = Mail.EmailAddr;
                                row["Folder Path"] = Mail.FolderPath;
                                row["Folder Name"] = Mail.FolderName;
                                int sum = 0;
                                foreach (var day in days)
                                {
                                    var vals = 0;
                                    vals = dt.Rows.Cast<DataRow>().Where(i => (i.Field<DateTime>("Received Time").DayOfWeek.ToString() == day) && ((i["Email Address"].ToString() == Mail.EmailAddr) && (i["Folder Name"].ToString() == Mail.FolderName))).Count();
                                    row[day] = vals;
                                    sum = sum + vals;
                                }
                                row["Total Mail Count"] = sum;
                                detailsummaryTable.Rows.Add(row);
                            }
                        }
                    }
                }
                else if (Valuestore.strAnalyticsTimeValue.ToLower() == "day")
                {
                    detailsummaryTable.Columns.Clear();
                    detailsummaryTable.Columns.Add("Mailbox Name", typeof(string));
                    detailsummaryTable.Columns.Add("Email Address", typeof(string));
                    detailsummaryTable.Columns.Add("Folder Path", typeof(string));
                    detailsummaryTable.Columns.Add("Folder Name", typeof(string));
                    detailsummaryTable.Columns.Add("Received Time", typeof(string));
                    detailsummaryTable.Columns.Add("Total Mail Count", typeof(int));
                    // Here the distinct key also holds the received day, so each mailbox, folder
                    // and day is a candidate. The inner loop adds a row only when its day equals
                    // the candidate's day, which gives one row per folder and day. For example, a
                    // folder with mail on two days yields two candidates, and each adds exactly
                    // one row.
                    var distinctRows1 = (from DataRow dRow in dt.AsEnumerable() select new { MailboxName = dRow.Field<string>("Mailbox Name"), EmailAddr = dRow.Field<string>("Email Address"), FolderPath = dRow.Field<string>("Folder Path"), FolderName = dRow.Field<string>("Folder Name"), ReceivedTime = dRow.Field<DateTime>("Received Time").ToShortDateString() }).Distinct();
                    var hasRows = distinctRows1.ToList().Count > 0;
                    if (hasRows)
                    {
                        foreach (var Mail in distinctRows1)
                        {
                            if (Valuestore.RecipientCollection.ContainsKey(Mail.EmailAddr.ToString()))
                            {
                                int sum = 0;
                                var dts_rcvd = (from DataRow dRow in dt.AsEnumerable()
                                                where (dRow["Email Address"].ToString() == Mail.EmailAddr) && (dRow["Folder Name"].ToString() == Mail.FolderName)
                                                select new { ReceivedDate = dRow.Field<DateTime>("Received Time").ToShortDateString() }).Distinct();
                                var hasrows = dts_rcvd.ToList().Count > 0;
                                if (hasrows)
                                {
                                    foreach (var dts in dts_rcvd)
                                    {
                                        // Rows are compared as short date strings under the
                                        // current culture, so times within the day are ignored.
                                        sum = dt.Rows.Cast<DataRow>().Where(i => (i.Field<DateTime>("Received Time").ToShortDateString() == (Convert.ToDateTime(dts.ReceivedDate.ToString())).ToShortDateString()) && ((i["Email Address"].ToString() == Mail.EmailAddr) && (i["Folder Name"].ToString() == Mail.FolderName))).Count();
                                        DataRow row = detailsummaryTable.NewRow();
                                        row["Mailbox Name"] = Mail.MailboxName;
                                        row["Email Address"] = Mail.EmailAddr;
                                        row["Folder Path"] = Mail.FolderPath;
                                        row["Folder Name"] = Mail.FolderName;
                                        row["Received Time"] = Mail.ReceivedTime;
                                        row["Total Mail Count"] = sum;
                                        if (Mail.ReceivedTime == dts.ReceivedDate)
                                        {
                                            detailsummaryTable.Rows.Add(row);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else if (Valuestore.strAnalyticsTimeValue.ToLower() == "week")
                {
                    detailsummaryTable.Columns.Clear();
                    detailsummaryTable.Columns.Add("Mailbox Name", typeof(string));
                    detailsummaryTable.Columns.Add("Email Address", typeof(string));
                    detailsummaryTable.Columns.Add("Folder Path", typeof(string));
                    detailsummaryTable.Columns.Add("Folder Name", typeof(string));
                    detailsummaryTable.Columns.Add("Date", typeof(string));
                    detailsummaryTable.Columns.Add("Total Mail Count", typeof(int));
                    // The distinct key includes the full Received Time, so a folder appears once
                    // per distinct time; the check further down keeps one row per week.
                    var distinctRows1 = (from DataRow dRow in dt.AsEnumerable() select new { MailboxName = dRow.Field<string>("Mailbox Name"), EmailAddr = dRow.Field<string>("Email Address"), FolderPath = dRow.Field<string>("Folder Path"), FolderName = dRow.Field<string>("Folder Name"), ReceivedTime = dRow.Field<DateTime>("Received Time") }).Distinct();
                    var hasRows = distinctRows1.ToList().Count > 0;
                    if (hasRows)
                    {
                        DateTime dtStartDateValue = System.DateTime.Now;
                        DateTime dtEndDate = System.DateTime.Now;
                        if (Valuestore.strAnalyticsDateValue.Contains("to"))
                        {
                            string[] dtVal = Valuestore.strAnalyticsDateValue.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                            dtStartDateValue = DateTime.Parse(dtVal[0], CultureInfo.InvariantCulture);
                            dtEndDate = DateTime.Parse(dtVal[1], CultureInfo.InvariantCulture);

                            // Weeks end on Saturday and are computed as in the summarized layout,
                            // but here the counts match on address and Folder Name.
                            DayOfWeek enmCurrDayOfWeek = DayOfWeek.Saturday;
                            DateTime dtItrDateVal = dtStartDateValue;
                            foreach (var Mail in distinctRows1)
                            {
                                if (Valuestore.RecipientCollection.ContainsKey(Mail.EmailAddr.ToString()))
                                {
                                    // Restarted from the range start for every key, so each key
                                    // walks the whole range.
                                    dtStartDateValue = DateTime.Parse(dtVal[0], CultureInfo.InvariantCulture);
                                    dtItrDateVal = dtStartDateValue;
                                    while (dtStartDateValue < dtEndDate)
                                    {
                                        while (dtStartDateValue.DayOfWeek != enmCurrDayOfWeek)
                                            dtStartDateValue = dtStartDateValue.AddDays(1);
                                        var dtStartDate = dtItrDateVal;
                                        var dtEndDateValue = dtStartDateValue.AddHours(23).AddMinutes(59).AddSeconds(59);
                                        if (dtEndDateValue >= dtEndDate)
                                        {
                                            dtEndDateValue = dtEndDate;
                                        }
                                        var vals = 0;
                                        vals = dt.Rows.Cast<DataRow>().Where(i => (i.Field<DateTime>("Received Time") >= dtStartDate) && (i.Field<DateTime>("Received Time") <= dtEndDateValue) && (i["Email Address"].ToString() == Mail.EmailAddr && i["Folder Name"].ToString() == Mail.FolderName)).Count();
                                        DataRow row = detailsummaryTable.NewRow();
                                        row["Mailbox Name"] = Mail.MailboxName;
                                        row["Email Address"] = Mail.EmailAddr;
                                        row["Folder Path"] = Mail.FolderPath;
                                        row["Folder Name"] = Mail.FolderName;
                                        // Week labels use dd-MMM-yy on both ends with "  To  "
                                        // between, so the check below recognises a week by its
                                        // label.
                                        string day = string.Format("{0}  To  {1}", dtStartDate.Date.ToString("dd-MMM-yy"), dtEndDateValue.Date.ToString("dd-MMM-yy"));
                                        row["Date"] = day;
                                        row["Total Mail Count"] = vals;
                                        // The same week label for the same address and folder is
                                        // added only once, even though the loop visits one entry
                                        // per mail time. Each folder keeps its own row per week.
                                        if (!detailsummaryTable.AsEnumerable().Any(r => day == r.Field<string>("Date") && Mail.EmailAddr == r.Field<string>("Email Address") && Mail.FolderName == r.Field<string>("Folder Name")))
                                        {
                                            detailsummaryTable.Rows.Add(row);
                                        }
                                        // The next week starts one second after this one ends, so
                                        // the windows never overlap.
                                        dtItrDateVal = dtEndDateValue.AddSeconds(1);
                                        dtStartDateValue = dtItrDateVal;
                                    }
                                }
                            }

                        }
                    }
                }
                else
                {
                    // Without a bucket, the result is one row per distinct message. Every listed
                    // column must exist in the source, and Field<DateTime> throws on a null time.
                    var distinctRows1 = (from DataRow dRow in dt.AsEnumerable() select new { MailboxName = dRow.Field<string>("Mailbox Name"), EmailAddr = dRow.Field<string>("Email Address"), FolderPath = dRow.Field<string>("Folder Path"), FolderName = dRow.Field<string>("Folder Name"), SentTime = dRow.Field<DateTime>("Sent Time"), ReceivedTime = dRow.Field<DateTime>("Received Time"), CreatedTime = dRow.Field<DateTime>("Created Time"), ModifiedTime = dRow.Field<DateTime>("Modified Time"), From = dRow.Field<string>("From"), To = dRow.Field<string>("To"), Cc = dRow.Field<string>("Cc"), Bcc = dRow.Field<string>("Bcc"), Subject = dRow.Field<string>("Subject"), Attachments = dRow.Field<string>("Attachments") }).Distinct();
                    var hasRows = distinctRows1.ToList().Count > 0;
                    if (hasRows)
                    {
                        foreach (var fold in distinctRows1)
                        {
                            // Only addresses that are keys of Valuestore.RecipientCollection are
                            // listed.
                            if (Valuestore.RecipientCollection.ContainsKey(fold.EmailAddr.ToString()))
                            {
                                int vals = dt.Rows.Cast<DataRow>().Where(i => (i["Email Address"].ToString() == fold.EmailAddr) && (i["Folder Name"].ToString() == fold.FolderName ) && (i["Sent Time"].ToString() == fold.SentTime.ToLongTimeString()) && (i["Received Time"].ToString() == fold.ReceivedTime.ToLongTimeString()) && (i["Modified Time"].ToString() == fold.ModifiedTime.ToLongTimeString()) && (i["Created Time"].ToString() == fold.CreatedTime.ToLongTimeString()) && (i["From"].ToString() == fold.From) && (i["To"].ToString() == fold.To) && (i["Cc"].ToString() == fold.Cc) && (i["Bcc"].ToString() == fold.Bcc) && (i["Subject"].ToString() == fold.Subject) && (i["Attachments"].ToString() == fold.Attachments)).Count();
                                DataRow row = detailsummaryTable.NewRow();
                                row["Mailbox Name"] = fold.MailboxName;
                                row["Email Address"] = fold.EmailAddr;
                                row["Folder Path"] = fold.FolderPath;
                                row["Folder Name"] = fold.FolderName;
                                row["Sent Time"] = fold.SentTime;
                                row["Created Time"] = fold.CreatedTime;
                                row["Modified Time"] = fold.ModifiedTime;
                                row["Received Time"] = fold.ReceivedTime;
                                row["From"] = fold.From;
                                row["To"] = fold.To;
                                row["Cc"] = fold.Cc;
                                row["Bcc"] = fold.Bcc;
                                row["Subject"] = fold.Subject;
                                row["Attachments"] = fold.Attachments;
                                detailsummaryTable.Rows.Add(row);
                            }
                        }

                    }
                }
            }
            else if (MailSuite.Support.Valuestore.ReportId == "ResMBGenReports")
            {
                // Returned as-is, so the result is the same object as the fetched table.
                detailsummaryTable = dt;
            }
            else if (MailSuite.Support.Valuestore.ReportId == "ResMBUsage")
            {
                // Columns here are added without a type, so they default to string and the counts
                // are stored as text. Each key of Valuestore.RecipientCollection gets a row, with
                // zeros when it has no events.
                if (Valuestore.strAnalyticsTimeValue.ToLower() == "hour of day")
                {
                    detailsummaryTable.Columns.Add("Mailbox Name");
                    detailsummaryTable.Columns.Add("Email Address");
                    for (int i = 0; i <= 23; i++)
                    {
                        if (!detailsummaryTable.Columns.Contains(string.Format("{0}:00 to {0}:59", i)))
                        {
                            detailsummaryTable.Columns.Add(string.Format("{0}:00 to {0}:59", i));
                        }
                    }
                    detailsummaryTable.Columns.Add("Total Mail Count");

                    // Mailbox Name comes from the first value of the entry. An entry with an empty
                    // array throws IndexOutOfRangeException, and the catch below skips that
                    // recipient.
                    foreach (KeyValuePair<string, string[]> currentRecipient in MailSuite.Support.Valuestore.RecipientCollection)
                    {
                        try
                        {
                            DataRow newrows = detailsummaryTable.NewRow();
                            newrows["Mailbox Name"] = currentRecipient.Value[0];
                            newrows["Email Address"] = currentRecipient.Key;

                            // Groups the events by hour of the chosen date column, address and
                            // mailbox name. The query is deferred, so it is re-run on every
                            // Where(...).ToList() below: once per hour per recipient.
                            var records = from row in dt.AsEnumerable()
                                          group row by new { Hour = row.Field<DateTime>(KDisplayName(MailSuite.Support.Valuestore.RoomEventSelectedDate)).Hour, Operation = row.Field<string>("Email Address"), Mailbox = row.Field<string>("Mailbox Name") } into g
                                          select new { Hour = g.Key.Hour, Count = g.Count(), Operation = g.Key.Operation, Mailbox = g.Key.Mailbox };

                            int sum = 0;
                            for (int i = 0; i <= 23; i++)
                            {
                                try
                                {
                                    string columnName = string.Format("{0}:00 to {0}:59", i);
                                    // Counts from every mailbox name that shares the address are
                                    // added together.
                                    var records1 = records.Where(conslist => conslist.Hour == i && conslist.Operation == currentRecipient.Key);
                                    int no = 0;
                                    foreach (var data in records1.ToList())
                                    {
                                        no += data.Count;
                                    }
                                    sum = sum + no;
                                    // Each hour column receives the summed count, and the running
                                    // total goes to Total Mail Count after the 24 hours.
                                    newrows[string.Format("{0}:00 to {0}:59", i)] = no;
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog("AnalyticsDisplayTable", fun, ex.Message);
                                }
                            }
                            newrows["Total Mail Count"] = sum;
                            detailsummaryTable.Rows.Add(newrows);
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("AnalyticsDisplayTable", fun, ex.Message);
                        }
                    }
                }
                else if (Valuestore.strAnalyticsTimeValue.ToLower() == "day of week")
                {
                    // Column names come from DayOfWeek.ToString(), matching the enum values
                    // compared below.
                    DayOfWeek[] Days = { DayOfWeek.Sunday, DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday, DayOfWeek.Saturday };
                    detailsummaryTable.Columns.Clear();
                    detailsummaryTable.Columns.Add("Mailbox Name");
                    detailsummaryTable.Columns.Add("Email Address");
                    foreach (DayOfWeek day in Days)
                    {
                        if (!detailsummaryTable.Columns.Contains(day.ToString()))
                        {
                            detailsummaryTable.Columns.Add(day.ToString());
                        }
                    }

                    detailsummaryTable.Columns.Add("Total Mail Count");
                    foreach (KeyValuePair<string, string[]> currentRecipient in MailSuite.Support.Valuestore.RecipientCollection)
                    {
                        try
                        {
                            DataRow newrows = detailsummaryTable.NewRow();

                            // In this query, the property named Hour holds the day of week.
                            var records = from row in dt.AsEnumerable()
                                          group row by new { Hour = row.Field<DateTime>(KDisplayName(MailSuite.Support.Valuestore.RoomEventSelectedDate)).DayOfWeek, Operation = row.Field<string>("Email Address"), Mailbox = row.Field<string>("Mailbox Name") } into g
                                          select new { Hour = g.Key.Hour, Count = g.Count(), Operation = g.Key.Operation, Mailbox = g.Key.Mailbox };

                            int sum = 0;
                            foreach (DayOfWeek day in Days)
                            {
                                try
                                {
                                    newrows["Mailbox Name"] = currentRecipient.Value[0];
                                    newrows["Email Address"] = currentRecipient.Key;
                                    string columnName = day.ToString();
                                    var records1 = records.Where(conslist => conslist.Hour == day && conslist.Operation == currentRecipient.Key);
                                    int no = 0;
                                    foreach (var data in records1.ToList())
                                    {
                                        no += data.Count;
                                    }
                                    sum = sum + no;
                                    newrows[day.ToString()] = no;
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog("AnalyticsDisplayTable", fun, ex.Message);
                                }
                            }
                            newrows["Total Mail Count"] = sum;
                            detailsummaryTable.Rows.Add(newrows);
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("AnalyticsDisplayTable", fun, ex.Message);
                        }
                    }
                }
                else if (Valuestore.strAnalyticsTimeValue.ToLower() == "day")
                {
                    // The day layout names its count column "Total Date Count". It emits one row
                    // per date, address and mailbox group, including addresses that are not in the
                    // recipient collection.
                    detailsummaryTable.Columns.Clear();
                    detailsummaryTable.Columns.Add("Mailbox Name");
                    detailsummaryTable.Columns.Add("Email Address");
                    detailsummaryTable.Columns.Add("Date");
                    detailsummaryTable.Columns.Add("Total Date Count");
                    var records = from row in dt.AsEnumerable()
                                  group row by new { Date = row.Field<DateTime>(KDisplayName(MailSuite.Support.Valuestore.RoomEventSelectedDate)).Date, Operation = row.Field<string>("Email Address"), Mailbox = row.Field<string>("Mailbox Name") } into g
                                  select new { Date = g.Key.Date, Count = g.Count(), Operation = g.Key.Operation, Mailbox = g.Key.Mailbox };

                    foreach (var data in records)
                    {
                        try
                        {
                            DataRow newrows = detailsummaryTable.NewRow();
                            // Mailbox Name is looked up by matching the address to a recipient
                            // key; with no match it stays empty (DBNull). A null address throws,
                            // and the catch skips that group.
                            foreach (KeyValuePair<string, string[]> currentRecipient in MailSuite.Support.Valuestore.RecipientCollection)
                            {
                                if (currentRecipient.Key.ToString() == data.Operation.ToString())
                                {
                                    newrows["Mailbox Name"] = currentRecipient.Value[0];
                                }
                            }
                            newrows["Email Address"] = data.Operation;
                            // Date is written in the current culture's short date format.
                            newrows["Date"] = data.Date.ToShortDateString();
                            newrows["Total Date Count"] = data.Count;
                            detailsummaryTable.Rows.Add(newrows);
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("AnalyticsDisplayTable", fun, ex.Message);
                        }
                    }
                }
                else if (Valuestore.strAnalyticsTimeValue.ToLower() == "month")
                {

                    // Twelve month columns. Events from different years in the same month add into
                    // the same column.
                    String[] strMonths = new String[] { "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" };
                    detailsummaryTable.Columns.Clear();
                    detailsummaryTable.Columns.Add("Mailbox Name");
                    detailsummaryTable.Columns.Add("Email Address");
                    for (int i = 0; i < 12; i++)
                    {
                        if (!detailsummaryTable.Columns.Contains(strMonths[i]))
                        {
                            detailsummaryTable.Columns.Add(strMonths[i]);
                        }
                    }
                    detailsummaryTable.Columns.Add("Total Mail Count");
                    // Groups events by month number of the chosen date column, address and
                    // mailbox; the property named Hour holds that month number.
                    var records = from row in dt.AsEnumerable()
                                  group row by new { Hour = row.Field<DateTime>(KDisplayName(MailSuite.Support.Valuestore.RoomEventSelectedDate)).Month, Operation = row.Field<string>("Email Address"), Mailbox = row.Field<string>("Mailbox Name") } into g
                                  select new { Hour = g.Key.Hour, Count = g.Count(), Operation = g.Key.Operation, Mailbox = g.Key.Mailbox };
                    foreach (KeyValuePair<string, string[]> currentRecipient in MailSuite.Support.Valuestore.RecipientCollection)
                    {
                        try
                        {
                            DataRow newrows = detailsummaryTable.NewRow();
                            int sum = 0;
                            for (int i = 0; i < 12; i++)
                            {
                                newrows["Mailbox Name"] = currentRecipient.Value[0];
                                newrows["Email Address"] = currentRecipient.Key;
                                // DateTime.Month is 1-based while the array is 0-based, so index i
                                // is compared with month i + 1. For example, an event in March has
                                // Month 3 and lands in strMonths[2], "March".
                                var records1 = records.Where(conslist => conslist.Hour == i + 1 && conslist.Operation == currentRecipient.Key);
                                int no = 0;
                                foreach (var data in records1.ToList())
                                {
                                    no += data.Count;
                                }
                                sum = sum + no;
                                newrows[strMonths[i]] = no;
                            }
                            newrows["Total Mail Count"] = sum;
                            detailsummaryTable.Rows.Add(newrows);
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("AnalyticsDisplayTable", fun, ex.Message);
                        }
                    }
                }
                else
                {
                    // Any other bucket value shows the raw events.
                    detailsummaryTable = dt;
                }
            }
            else if (MailSuite.Support.Valuestore.ReportId == "Top10UsersResMB")
            {
                // Returned as fetched.
                detailsummaryTable = dt;
            }
            else
            {

                try
                {
                    // Default layout keyed by mailbox, address, folder path, folder name and Type.
                    // Unlike the other grouped layouts, its rows are not limited to keys of
                    // Valuestore.RecipientCollection.
                    var distinctRows = (from DataRow dRow in dt.AsEnumerable() select new { MailboxName = dRow.Field<string>("Mailbox Name"), EmailAddr = dRow.Field<string>("Email Address"), FolderPath = dRow.Field<string>("Folder Path"), FolderName = dRow.Field<string>("Folder Name"), FType = dRow.Field<string>("Type") }).Distinct();
                    detailsummaryTable.Columns.Add("Mailbox Name", typeof(string));
                    detailsummaryTable.Columns.Add("Email Address", typeof(string));
                    detailsummaryTable.Columns.Add("Folder Path", typeof(string));
                    detailsummaryTable.Columns.Add("Folder Name", typeof(string));
                    detailsummaryTable.Columns.Add("Type", typeof(string));
                    // Reads the instance field strMailVolumeTimeRange, not
                    // Valuestore.strAnalyticsTimeValue.
                    if (strMailVolumeTimeRange.ToLower() == "hour of day")
                    {
                        for (var h = 0; h <= 23; h++)
                        {
                            detailsummaryTable.Columns.Add(h + ":00 to " + h + ":59", typeof(double));
                        }
                        detailsummaryTable.Columns.Add("Total Mail Count", typeof(int));
                        var hasRows = distinctRows.ToList().Count > 0;
                        if (hasRows)
                        {
                            foreach (var Mail in distinctRows)
                            {
                                DataRow row = detailsummaryTable.NewRow();
                                row["Mailbox Name"] = Mail.MailboxName;
                                row["Email Address"] = Mail.EmailAddr;
                                row["Folder Path"] = Mail.FolderPath;
                                row["Folder Name"] = Mail.FolderName;
                                row["Type"] = Mail.FType;
                                int sum = 0;
                                for (var h = 0; h <= 23; h++)
                                {
                                    var vals = 0;
                                    // Counts match on address, Folder Name and Type, bucketed by
                                    // the hour of Received Date.
                                    vals = dt.Rows.Cast<DataRow>().Where(i => (i.Field<DateTime>("Received Date")).Hour == h && ((i["Email Address"].ToString() == Mail.EmailAddr) && (i["Folder Name"].ToString() == Mail.FolderName) && (i["Type"].ToString() == Mail.FType))).Count();
                                    row[h + ":00 to " + h + ":59"] = vals;
                                    sum = sum + vals;
                                }
                                row["Total Mail Count"] = sum;
                                detailsummaryTable.Rows.Add(row);
                            }
                        }

                    }
                    else if (strMailVolumeTimeRange.ToLower() == "day of week")
                    {
                        var days = new string[] { "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" };
                        foreach (var dy in days)
                        {
                            detailsummaryTable.Columns.Add(dy, typeof(int));
                        }
                        detailsummaryTable.Columns.Add("Total Mail Count", typeof(int));
                        var hasRows = distinctRows.ToList().Count > 0;
                        if (hasRows)
                        {
                            foreach (var Mail in distinctRows)
                            {
                                DataRow row = detailsummaryTable.NewRow();
                                row["Mailbox Name"] = Mail.MailboxName;
                                row["Email Address"] = Mail.EmailAddr;
                                row["Folder Path"] = Mail.FolderPath;
                                row["Folder Name"] = Mail.FolderName;
                                row["Type"] = Mail.FType;
                                int sum = 0;
                                foreach (var day in days)
                                {
                                    var vals = 0;
                                    // Weekday buckets compare DayOfWeek.ToString() with the
                                    // English names in the days array.
                                    vals = dt.Rows.Cast<DataRow>().Where(i => (i.Field<DateTime>("Received Date").DayOfWeek.ToString() == day) && ((i["Email Address"].ToString() == Mail.EmailAddr) && (i["Folder Name"].ToString() == Mail.FolderName) && (i["Type"].ToString() == Mail.FType))).Count();
                                    row[day] = vals;
                                    sum = sum + vals;
                                }
                                row["Total Mail Count"] = sum;
                                detailsummaryTable.Rows.Add(row);
                            }
                        }
                    }
                    else if (strMailVolumeTimeRange.ToLower() == "day")
                    {

                        // One row per distinct received day of each key, labelled with the current
                        // culture's short date.
                        detailsummaryTable.Columns.Add("Date", typeof(string));
                        detailsummaryTable.Columns.Add("Total Mail Count", typeof(int));
                        var hasRows = distinctRows.ToList().Count > 0;
                        if (hasRows)
                        {
                            foreach (var Mail in distinctRows)
                            {
                                var dts_rcvd = (from DataRow dRow in dt.AsEnumerable()
                                                where (dRow["Email Address"].ToString() == Mail.EmailAddr) && (dRow["Folder Name"].ToString() == Mail.FolderName) && (dRow["Type"].ToString() == Mail.FType)
                                                select new { ReceivedDate = dRow.Field<DateTime>("Received Date").ToShortDateString() }).Distinct();
                                var hasrows = dts_rcvd.ToList().Count > 0;
                                if (hasrows)
                                {
                                    foreach (var dts in dts_rcvd)
                                    {
                                        var vals = 0;
                                        // Both sides are compared as short date strings, so times
                                        // within the day are ignored.
                                        vals = dt.Rows.Cast<DataRow>().Where(i => (i.Field<DateTime>("Received Date").ToShortDateString() == dts.ReceivedDate.ToString()) && ((i["Email Address"].ToString() == Mail.EmailAddr) && (i["Folder Name"].ToString() == Mail.FolderName) && (i["Type"].ToString() == Mail.FType))).Count();
                                        DataRow row = detailsummaryTable.NewRow();
                                        row["Mailbox Name"] = Mail.MailboxName;
                                        row["Email Address"] = Mail.EmailAddr;
                                        row["Folder Path"] = Mail.FolderPath;
                                        row["Folder Name"] = Mail.FolderName;
                                        row["Type"] = Mail.FType;
                                        row["Date"] = dts.ReceivedDate.ToString();
                                        row["Total Mail Count"] = vals;
                                        detailsummaryTable.Rows.Add(row);
                                    }
                                }
                            }
                        }
                    }
                    else if (strMailVolumeTimeRange.ToLower() == "week")
                    {
                        detailsummaryTable.Columns.Add("Date", typeof(string));
                        detailsummaryTable.Columns.Add("Total Mail Count", typeof(int));
                        var hasRows = distinctRows.ToList().Count > 0;
                        if (hasRows)
                        {
                            DateTime dtStartDateValue = System.DateTime.Now;
                            DateTime dtEndDate = System.DateTime.Now;
                            // Week ranges come from the instance field DateRangeValue, not
                            // Valuestore.strAnalyticsDateValue. Without "to", no rows are added.
                            if (DateRangeValue.Contains("to"))
                            {
                                string[] dtVal = DateRangeValue.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                                dtStartDateValue = DateTime.Parse(dtVal[0], CultureInfo.InvariantCulture);
                                dtEndDate = DateTime.Parse(dtVal[1], CultureInfo.InvariantCulture);

                                // Saturday-ending weeks as in the summarized layout, restarted
                                // from the range start for each key.
                                DayOfWeek enmCurrDayOfWeek = DayOfWeek.Saturday;
                                DateTime dtItrDateVal = dtStartDateValue;
                                foreach (var Mail in distinctRows)
                                {
                                    dtStartDateValue = DateTime.Parse(dtVal[0], CultureInfo.InvariantCulture);
                                    dtItrDateVal = dtStartDateValue;
                                    while (dtStartDateValue < dtEndDate)
                                    {
                                        while (dtStartDateValue.DayOfWeek != enmCurrDayOfWeek)
                                            dtStartDateValue = dtStartDateValue.AddDays(1);
                                        var dtStartDate = dtItrDateVal;
                                        var dtEndDateValue = dtStartDateValue.AddHours(23).AddMinutes(59).AddSeconds(59);
                                        if (dtEndDateValue >= dtEndDate)
                                        {
                                            dtEndDateValue = dtEndDate;
                                        }
                                        var vals = 0;
                                        // Both bounds are inclusive, and a row must match the
                                        // key's address, Folder Name and Type.
                                        vals = dt.Rows.Cast<DataRow>().Where(i => (i.Field<DateTime>("Received Date") >= dtStartDate) && (i.Field<DateTime>("Received Date") <= dtEndDateValue) && (i["Email Address"].ToString() == Mail.EmailAddr && i["Folder Name"].ToString() == Mail.FolderName) && (i["Type"].ToString() == Mail.FType)).Count();
                                        DataRow row = detailsummaryTable.NewRow();
                                        row["Mailbox Name"] = Mail.MailboxName;
                                        row["Email Address"] = Mail.EmailAddr;
                                        row["Folder Path"] = Mail.FolderPath;
                                        row["Folder Name"] = Mail.FolderName;
                                        row["Type"] = Mail.FType;
                                        // This layout labels weeks with short dates joined by " to
                                        // ", unlike the "dd-MMM-yy  To  dd-MMM-yy" label of the
                                        // other week layouts.
                                        string day = string.Format("{0} to {1}", dtStartDate.ToShortDateString(), dtEndDateValue.ToShortDateString());
                                        row["Date"] = day;
                                        row["Total Mail Count"] = vals;
                                        detailsummaryTable.Rows.Add(row);
                                        dtItrDateVal = dtEndDateValue.AddSeconds(1);
                                        dtStartDateValue = dtItrDateVal;
                                    }
                                }

                            }
                        }
                    }
                    else
                    {
                        // Any other time range gives one total per key.
                        detailsummaryTable.Columns.Add("Total Mail Count", typeof(int));
                        var hasRows = distinctRows.ToList().Count > 0;
                        if (hasRows)
                        {
                            foreach (var fold in distinctRows)
                            {

                                var vals = 0;
                                vals = dt.Rows.Cast<DataRow>().Where(i => (i["Email Address"].ToString() == fold.EmailAddr) && (i["Folder Name"].ToString() == fold.FolderName) && (i["Type"].ToString() == fold.FType)).Count();
                                DataRow row = detailsummaryTable.NewRow();
                                row["Mailbox Name"] = fold.MailboxName;
                                row["Email Address"] = fold.EmailAddr;
                                row["Folder Path"] = fold.FolderPath;
                                row["Folder Name"] = fold.FolderName;
                                row["Type"] = fold.FType;
                                row["Total Mail Count"] = vals;
                                detailsummaryTable.Rows.Add(row);
                            }
                        }
                    }
                }
                catch (Exception) { }
            }
            return detailsummaryTable;
        }

        /// <summary>
        /// Maps Valuestore.RoomEventSelectedDate to the ResMBUsage column used for bucketing.
        /// "Start" gives "Start Date" and "End" gives "End Date". Any other value, null included,
        /// gives "Created Date". The comparison is case-sensitive.
        /// </summary>
        private string KDisplayName(string eventname)
        {
            if (eventname == "Start")
            {
                return "Start Date";
            }
            else if (eventname == "End")
            {
                return "End Date";
            }
            else
            {
                return "Created Date";
            }

        }

        /// <summary>
        /// Produces a two-column table of bucket labels and counts of growth records whose Created
        /// Date falls in each bucket. The steps run in a fixed order. First it sets strGrowthType
        /// from the report id, then fetches the records filtered on that type and keeps only the
        /// highest SessionIndex. Next it works out the date window from strMailVolumeDateRange and
        /// DateRangeValue. Finally it counts by strMailVolumeTimeRange.
        /// </summary>
        private DataTable GetGrowthofAnalyticsfromDatatable(string analytictable)
        {
            #region Variable Declaration and Intialization

            DataTable chartResult = new DataTable();
            DateTime startDate = DateTime.Now;
            DateTime endDate = DateTime.Now;

            #endregion

            #region Getting tables

            // Must run before the fetch, because the GetRecords methods read strGrowthType for
            // their WHERE [Type] clause.
            if (MailSuite.Support.Valuestore.ReportId == "usergrowth")
            {
                strGrowthType = "user";
            }
            else if (MailSuite.Support.Valuestore.ReportId == "groupgrowth")
            {
                strGrowthType = "group";
            }
            else if (MailSuite.Support.Valuestore.ReportId == "distgroupgrowth")
            {
                strGrowthType = "distribution group";
            }
            else if (MailSuite.Support.Valuestore.ReportId == "secgroupgrowth")
            {
                strGrowthType = "security group";
            }
            else if (MailSuite.Support.Valuestore.ReportId == "mailboxgrowth")
            {
                strGrowthType = "mailbox";
                if (blnSharedAnalytic)
                {
                    strGrowthType = "mailbox and shared";
                }
            }
            else if (MailSuite.Support.Valuestore.ReportId == "sharedmailboxgrowth")
            {
                strGrowthType = "shared mailbox";
            }
            else if (MailSuite.Support.Valuestore.ReportId == "publicfoldergrowth")
            {
                strGrowthType = "public folder";
            }

            DataTable filename = new DataTable();

            // DBType selects the fetch; a value outside 0 to 2 leaves the table empty.
            if (MailSuite.Support.Valuestore.DBType == 0)
            {
                GetRecordsFromMDB(analytictable, oledbconn, FilterQuery, ref filename);
            }
            else if (MailSuite.Support.Valuestore.DBType == 1)
            {
                GetRecordsFromSql(analytictable, connection, FilterQuery, ref filename);
            }
            else if (MailSuite.Support.Valuestore.DBType == 2)
            {
                GetRecordsFromSqlite(analytictable, Sqliteconn, FilterQuery, ref filename);
            }
            // This sits outside the try below. An empty fetch makes Max throw, and the exception
            // reaches ExecuteAnalyticsQueryinSQL, which logs it and leaves dtAnalyticTable
            // unchanged. A null SessionIndex also throws.
            int sessionIndex = int.Parse(filename.AsEnumerable().Max(x => x.Field<int>("SessionIndex")).ToString());
            if (sessionIndex != 0)
            {
                filename.DefaultView.RowFilter = string.Format("SessionIndex = {0}", sessionIndex);
                // Materialised so the counts below see only the latest session's rows. A maximum
                // of 0 keeps every row.
                filename = filename.DefaultView.ToTable();
            }

            // The date mode is read from strMailVolumeDateRange. Both ends start at the current
            // time until a mode replaces them.
            string dateRange = strMailVolumeDateRange;
            bool IsDayOfWeek = true;
            startDate = System.DateTime.Now;
            endDate = System.DateTime.Now;
            #endregion

            // "on" covers one day. A DateRangeValue that is a date with no time gives a window
            // from 00:00:00 to 23:59:59 of that day.
            if (dateRange.ToLower() == "on")
            {
                startDate = DateTime.Parse(DateRangeValue, CultureInfo.InvariantCulture);
                endDate = startDate.AddHours(23).AddMinutes(59).AddSeconds(59);
            }
            else if (dateRange.ToLower() == "between")
            {
                // "between" splits DateRangeValue on "to" and extends the end to 23:59:59 of its
                // day, so the last day is counted in full.
                string[] dtVal = DateRangeValue.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                startDate = DateTime.Parse(dtVal[0], CultureInfo.InvariantCulture);
                endDate = DateTime.Parse(dtVal[1], CultureInfo.InvariantCulture);
                endDate = endDate.AddHours(23).AddMinutes(59).AddSeconds(59);
            }
            else
            {
                // Other modes take the window from GetRequiredDate. Its key is parsed as the start
                // and its first value as the end, both with the current culture. If the dictionary
                // has several pairs, the last one wins; if it is empty, both ends stay at the
                // current time.
                Dictionary<string, string[]> dates = new Dictionary<string, string[]>();
             
                dates = AnalyticsDataCollection.GetRequiredDate(dateRange);

                if (dates.Count > 0)
                {
                    foreach (KeyValuePair<string, string[]> pair in dates)
                    {
                        startDate = Convert.ToDateTime(pair.Key, CultureInfo.CurrentCulture);
                        endDate = Convert.ToDateTime(pair.Value[0], CultureInfo.CurrentCulture);
                    }
                }
            }

            #region Preparation of grid

            try
            {
                #region GetGrowthvaluetogrid
                // Used only to check whether any row of the growth type exists, comparing after
                // ToLower. The counts below scan filename, which the fetch already limited to the
                // growth type. A null Type throws and is logged by the catch at the end.
                var distinctRows = (from DataRow dRow in filename.AsEnumerable().Where(names => names.Field<string>("Type").ToLower() == strGrowthType) select new { MailboxName = dRow.Field<string>("Display Name"), EmailAddr = dRow.Field<string>("Email Address"), FType = dRow.Field<string>("Type") }).Distinct();

                #endregion
                DataRow row;
                // Hour gives 24 rows, one per hour of day. Each counts records inside the window
                // whose Created Date has that hour, so records from different days in the same
                // hour add together.
                if (strMailVolumeTimeRange.ToLower() == "hour")
                {
                    var hasRows = distinctRows.ToList().Count > 0;
                    if (hasRows)
                    {
                        chartResult.Columns.Add("Hour", typeof(string));
                        chartResult.Columns.Add("Total Count", typeof(int));
                        int sum = 0;
                        for (int h = 0; h <= 23; h++)
                        {
                            int val = 0;
                            if (IsDayOfWeek)
                            {
                                val = (from DataRow data in filename.Rows
                                       where (data.Field<DateTime>("Created Date") >= startDate && data.Field<DateTime>("Created Date") <= endDate)
                                               && (data.Field<DateTime>("Created Date").Hour == h)
                                       select data).Count();
                            }
                            else
                            {
                                val = (from DataRow data in filename.Rows
                                       where data.Field<DateTime>("Created Date") <= startDate
                                       select data).Count();
                                int newval = 0;
                                newval = (from DataRow data in filename.Rows
                                          where (data.Field<DateTime>("Created Date") >= startDate && data.Field<DateTime>("Created Date") <= endDate)
                                                  && (data.Field<DateTime>("Created Date").Hour <= h)
                                          select data).Count();
                                val = val + newval;
                            }
                            row = chartResult.NewRow();
                            // Labels are not zero-padded; for example, "7:00 to 7:59".
                            row["Hour"] = string.Format("{0}:00 to {0}:59", h);
                            row["Total Count"] = val;
                            sum = sum + val;
                            chartResult.Rows.Add(row);
                        }
                    }
                }
                else if (strMailVolumeTimeRange.ToLower() == "day")
                {
                    var hasRows = distinctRows.ToList().Count > 0;
                    if (hasRows)
                    {
                        chartResult.Columns.Add("Day", typeof(string));
                        chartResult.Columns.Add("Total Count", typeof(int));
                        // One row per day from the window start. With "between" over three whole
                        // days, the loop emits those three days and stops once the next start
                        // passes the end. Counts compare short date strings, so the time of day is
                        // ignored.
                        while (startDate < endDate)
                        {
                            var dayEnd = startDate.AddHours(23).AddMinutes(59).AddSeconds(59);
                            var val = 0;
                            if (IsDayOfWeek)
                            {
                                val = (from DataRow data in filename.Rows
                                       where data.Field<DateTime>("Created Date").ToShortDateString() == startDate.Date.ToShortDateString()
                                       select data).Count();
                            }
                            else
                            {
                                val = (from DataRow data in filename.Rows
                                       where data.Field<DateTime>("Created Date").Date <= startDate.Date
                                       select data).Count();
                            }
                            row = chartResult.NewRow();
                            // Day labels use dd-MMM-yy here, while the fallback branch at the end
                            // uses the short date format.
                            row["Day"] = startDate.Date.ToString("dd-MMM-yy");
                            row["Total Count"] = val;
                            chartResult.Rows.Add(row);
                            // Advancing one day at a time keeps the start's time of day. With
                            // "between" the start is midnight, so each step lands on the next
                            // midnight.
                            startDate = dayEnd.AddSeconds(1);
                        }
                    }
                }
                else if (strMailVolumeTimeRange.ToLower() == "week")
                {
                    // The week columns are added even when no rows of the type exist, unlike the
                    // hour and day branches. In that case the table has columns but no rows.
                    chartResult.Columns.Add("Week", typeof(string));
                    chartResult.Columns.Add("Total Count", typeof(int));
                    var hasRows = distinctRows.ToList().Count > 0;
                    if (hasRows)
                    {
                        // Saturday-ending weeks. Each window starts at the previous window's end
                        // plus one second and ends at 23:59:59 on the next Saturday, clamped to
                        // the overall end.
                        DayOfWeek EnmCurrDayOfWeek = DayOfWeek.Saturday;
                        DateTime dtItrDateVal = startDate;
                        while (startDate < endDate)
                        {
                            while (startDate.DayOfWeek != EnmCurrDayOfWeek)
                                startDate = startDate.AddDays(1);
                            var dtStartDate = dtItrDateVal;
                            var dtEndDateValue = startDate.AddHours(23).AddMinutes(59).AddSeconds(59);
                            if (dtEndDateValue >= endDate)
                            {
                                dtEndDateValue = endDate;
                            }
                            var vals = 0;
                            var weekDay = string.Empty;
                            if (IsDayOfWeek)
                            {
                                vals = (from DataRow data in filename.Rows
                                        where data.Field<DateTime>("Created Date") >= dtStartDate && data.Field<DateTime>("Created Date") <= dtEndDateValue
                                        select data).Count();
                                // Week labels have three spaces on each side of "To".
                                weekDay = string.Format("{0}   To   {1}", dtStartDate.Date.ToString("dd-MMM-yy"), dtEndDateValue.Date.ToString("dd-MMM-yy"));
                            }
                            else
                            {
                                vals = (from DataRow data in filename.Rows
                                        where data.Field<DateTime>("Created Date").Date <= dtEndDateValue
                                        select data).Count();
                                weekDay = dtEndDateValue.Date.ToString("dd-MMM-yy");
                            }
                            row = chartResult.NewRow();
                            row["Week"] = weekDay;
                            row["Total Count"] = vals;
                            chartResult.Rows.Add(row);
                            startDate = dtEndDateValue.AddSeconds(1);
                            dtItrDateVal = startDate;
                        }
                    }
                }
                else if (strMailVolumeTimeRange.ToLower() == "month")
                {
                    chartResult.Columns.Add("Month", typeof(string));
                    chartResult.Columns.Add("Total Count", typeof(int));
                    var hasRows = distinctRows.ToList().Count > 0;
                    if (hasRows)
                    {
                        // Monthly windows. The first starts at the window start's date and runs to
                        // the last day of that month at 23:59:59; each later one starts at 00:00
                        // on the first of the next month. So a window from the 15th gives a
                        // partial first month, then whole months, with the last one clamped to the
                        // end.
                        var today = startDate;
                        while (startDate < endDate)
                        {
                            DataRow newrows;
                            // The start drops its time of day, so records earlier on the first day
                            // still count.
                            DateTime dtStartDateValue = new DateTime(startDate.Year, startDate.Month, startDate.Day);
                            DateTime dtEndDate = new DateTime(startDate.Year, startDate.Month, DateTime.DaysInMonth(startDate.Year, startDate.Month));
                            var dtEndDateValue = dtEndDate.AddHours(23).AddMinutes(59).AddSeconds(59);
                            int vals = 0;
                            if (dtEndDateValue >= endDate)
                            {
                                dtEndDateValue = endDate;
                            }
                            string value = string.Empty;
                            if (IsDayOfWeek)
                            {
                                vals = (from DataRow data in filename.Rows
                                        where (data.Field<DateTime>("Created Date") >= dtStartDateValue && data.Field<DateTime>("Created Date") <= dtEndDateValue)
                                        select data).Count();
                                value = string.Format("{0}   To   {1}", dtStartDateValue.Date.ToString("dd-MMM-yy"), dtEndDateValue.Date.ToString("dd-MMM-yy"));
                            }
                            else
                            {
                                vals = (from DataRow data in filename.Rows
                                        where (data.Field<DateTime>("Created Date").Date <= dtEndDateValue)
                                        select data).Count(); value = dtEndDateValue.Date.ToString("dd-MMM-yy");
                            }
                            newrows = chartResult.NewRow();
                            newrows["Month"] = value;
                            newrows["Total Count"] = vals;
                            chartResult.Rows.Add(newrows);
                            // The next month starts one second after this window ends.
                            startDate = dtEndDateValue.AddSeconds(1);
                        }
                    }
                }
                else if (strMailVolumeTimeRange.ToLower() == "year")
                {
                    chartResult.Columns.Add("Year", typeof(string));
                    chartResult.Columns.Add("Total Count", typeof(int));
                    var hasRows = distinctRows.ToList().Count > 0;
                    if (hasRows)
                    {
                        var today = startDate;
                        while (startDate < endDate)
                        {
                            DataRow newrows;
                            DateTime dtStartDateValue = new DateTime(startDate.Year, startDate.Month, startDate.Day);
                            // Yearly windows run to 31 December at 23:59:59, clamped to the
                            // overall end, so the first and last years can be partial.
                            DateTime dtEndDate = new DateTime(startDate.Year, 12, DateTime.DaysInMonth(startDate.Year, 12));
                            var dtEndDateValue = dtEndDate.AddHours(23).AddMinutes(59).AddSeconds(59);
                            int vals = 0;
                            if (dtEndDateValue >= endDate)
                            {
                                dtEndDateValue = endDate;
                            }
                            string value = string.Empty;
                            if (IsDayOfWeek)
                            {
                                vals = (from DataRow data in filename.Rows
                                        where data.Field<DateTime>("Created Date") >= dtStartDateValue && data.Field<DateTime>("Created Date") <= dtEndDateValue
                                        select data).Count();
                                value = string.Format("{0}   To   {1}", dtStartDateValue.Date.ToString("dd-MMM-yy"), dtEndDateValue.Date.ToString("dd-MMM-yy"));

                            }
                            else
                            {

                                vals = (from DataRow data in filename.Rows where (data.Field<DateTime>("Created Date").Date <= dtEndDateValue) select data).Count();
                                value = dtEndDateValue.Date.ToString("dd-MMM-yy");
                            }
                            newrows = chartResult.NewRow();
                            newrows["Year"] = value;
                            newrows["Total Count"] = vals;


                            chartResult.Rows.Add(newrows);
                            startDate = dtEndDateValue.AddSeconds(1);
                        }
                    }
                }
                else if (strMailVolumeTimeRange.ToLower() == "day of week")
                {
                    var hasRows = distinctRows.ToList().Count > 0;
                    if (hasRows)
                    {
                        // Seven rows, each counting the records inside the window whose Created
                        // Date falls on that English weekday name.
                        var days = new string[] { "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" };
                        chartResult.Columns.Add("Day of Week", typeof(string));
                        chartResult.Columns.Add("Total Count", typeof(int));
                        foreach (var day in days)
                        {
                            DataRow newrows = chartResult.NewRow();
                            int vals = 0;
                            if (IsDayOfWeek)
                            {
                                vals = (from DataRow data in filename.Rows
                                        where (data.Field<DateTime>("Created Date") >= startDate && data.Field<DateTime>("Created Date") <= endDate)
                                                && (data.Field<DateTime>("Created Date").DayOfWeek.ToString() == day)
                                        select data).Count();
                            }
                            else
                            {
                                vals = (from DataRow data in filename.Rows
                                        where (data.Field<DateTime>("Created Date") <= endDate)
                                                && (data.Field<DateTime>("Created Date").DayOfWeek.ToString() == day)
                                        select data).Count();
                            }
                            newrows["Day of Week"] = day;
                            newrows["Total Count"] = vals;
                            chartResult.Rows.Add(newrows);
                        }
                    }
                }
                else if (strMailVolumeTimeRange.ToLower() == "month of year")
                {
                    String[] month = new String[] { "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" };
                    chartResult.Columns.Add("Month of Year", typeof(string));
                    chartResult.Columns.Add("Total Count", typeof(int));
                    var hasRows = distinctRows.ToList().Count > 0;
                    if (hasRows)
                    {
                        // Twelve rows. i runs from 1 to 12 to match DateTime.Month, and month[i -
                        // 1] supplies the label.
                        for (int i = 1; i <= month.ToList().Count; i++)
                        {
                            DataRow newrows = chartResult.NewRow();
                            int vals = 0;
                            if (IsDayOfWeek)
                            {
                                vals = (from DataRow data in filename.Rows
                                        where (data.Field<DateTime>("Created Date") >= startDate && data.Field<DateTime>("Created Date") <= endDate)
                                                && (data.Field<DateTime>("Created Date").Month == i)
                                        select data).Count();
                            }
                            else
                            {
                                vals = (from DataRow data in filename.Rows
                                        where (data.Field<DateTime>("Created Date") <= endDate)
                                                && (data.Field<DateTime>("Created Date").Month == i)
                                        select data).Count();
                            }
                            newrows["Month of Year"] = month[i - 1];
                            newrows["Total Count"] = vals;
                            chartResult.Rows.Add(newrows);
                        }
                    }
                }
                else
                {
                    var hasRows = distinctRows.ToList().Count > 0;
                    if (hasRows)
                    {
                        // Any other time range falls back to one row per day, labelled with the
                        // current culture's short date.
                        chartResult.Columns.Add("Day", typeof(string));
                        chartResult.Columns.Add("Total Count", typeof(int));
                        while (startDate < endDate)
                        {
                            var dayEnd = startDate.AddHours(23).AddMinutes(59).AddSeconds(59);
                            var val = 0;
                            if (IsDayOfWeek)
                            {
                                val = (from DataRow data in filename.Rows
                                       where data.Field<DateTime>("Created Date").ToShortDateString() == startDate.Date.ToShortDateString()
                                       select data).Count();
                            }
                            else
                            {
                                val = (from DataRow data in filename.Rows
                                       where data.Field<DateTime>("Created Date").Date <= startDate.Date
                                       select data).Count();
                            }
                            row = chartResult.NewRow();
                            row["Day"] = startDate.Date.ToShortDateString();
                            row["Total Count"] = val;
                            chartResult.Rows.Add(row);
                            startDate = dayEnd.AddSeconds(1);
                        }
                    }
                }
            }
            catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(THISCLASS, "GetGrowthofAnalyticsfromDatatable", ex.Message); }
            return chartResult;
            #endregion
        }
        /// <summary>
        /// Runs a complete query on the backend selected by Valuestore.DBType and merges the rows
        /// into dtAnalyticTable with DataTable.Load. A null reader loads nothing, and any exception
        /// is logged.
        /// </summary>
        private void LoadExistingData(string query)
        {
            try
            {
                SqlDataReader datareader = null; OleDbDataReader datareadermdb = null;
                // DBType 0 and 1 open their readers here; DBType 2 opens its reader in its own
                // branch below.
                if (Valuestore.DBType == 1)
                {
                    datareader = Common.OpenDataReaderWithQuery(query, connection, "");
                }
                else if(Valuestore.DBType == 0)
                {
                    datareadermdb = Common.OpenOleDataReaderWithQuery(query, oledbconn, true, "");
                }
                // For SQL Server, the first reader serves only as a non-null check. It is closed,
                // and the query runs a second time before loading.
                if (Valuestore.DBType == 1)
                {
                    if (datareader != null)
                    {
                        datareader.Close();
                        datareader = Common.OpenDataReaderWithQuery(query, connection, "");
                        if (datareader != null)
                        {
                            dtAnalyticTable.Load(datareader);
                            datareader.Close();
                        }
                    }
                }
                else if(Valuestore.DBType == 0)
                {
                    if (datareadermdb != null)
                    {
                        dtAnalyticTable.Load(datareadermdb);
                        datareadermdb.Close();
                    }
                }
                else if (Valuestore.DBType == 2)
                {
                    // The SQLite reader is closed after loading, like the other two.
                    SQLiteDataReader datareadersqlite = Common.OpenLiteDataReaderWithQuery(query, Sqliteconn, "");
                    if (datareadersqlite != null)
                    {
                        dtAnalyticTable.Load(datareadersqlite);
                        datareadersqlite.Close();
                    }
                }
            }

            catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog("DisplayTable", "LoadExistingData", ex.Message); }
        }

        /// <summary>
        /// Fills AnalyticsTable with every column of the table. For the growth category it takes
        /// the rows whose Type equals strGrowthType; otherwise it takes the rows of the highest
        /// SessionIndex. A non-empty filter is appended with AND, and failures are logged.
        /// </summary>
        private void GetRecordsFromSqlite(string strActiveSheetFieldNames, SQLiteConnection Sqliteconn, string additionalfilters, ref DataTable AnalyticsTable)
        {
            string sqlquery = string.Empty;
            string sqlwhere = string.Empty;
            try
            {
                string extraSql = string.Empty;
                if (additionalfilters != "")
                {
                   extraSql = string.Format(" AND {0}", additionalfilters);
                }
                if (MailSuite.Support.Valuestore.ReportCategory == "lstMailGrowthReport")
                {
                    // With no extra filter, the text is, for example, SELECT * FROM
                    // tblAnalyticsGrowthReport where [Type] = 'user'  COLLATE NOCASE. The trailing
                    // COLLATE then applies to the type comparison, so that comparison ignores
                    // case.
                    sqlquery = string.Format("SELECT * FROM {0} where [Type] = '{1}' {2} COLLATE NOCASE", strActiveSheetFieldNames, strGrowthType, extraSql);
                }
                else
                {
                    // The subquery selects the highest SessionIndex in the same table, so only the
                    // latest session is returned; an empty table returns no rows.
                    sqlquery = string.Format("SELECT * FROM {0} where [SessionIndex] in (select MAX ([SessionIndex]) as 'SessionIndex' FROM {0}) {1} COLLATE NOCASE", strActiveSheetFieldNames, extraSql);
                }
                SQLiteDataAdapter adaptersql = new SQLiteDataAdapter(new SQLiteCommand(sqlquery, Sqliteconn) { CommandTimeout = 0 });
                adaptersql.Fill(AnalyticsTable);
                // The connection is closed after Fill, so any later command on it must reopen it.
                Sqliteconn.Close();
                adaptersql.Dispose();
            }
            catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmOutputDisplay", "getRecordsFromSqlite", ex.Message); }
        }
        /// <summary>
        /// SQL Server version of the same fetch. It builds the same two query forms without
        /// COLLATE, so case handling of the type match follows the database collation.
        /// </summary>
        private void GetRecordsFromSql(string strActiveSheetFieldNames, SqlConnection conn, string additionalfilters, ref DataTable AnalyticsTable)
        {
            string sqlquery = string.Empty; 
            string sqlwhere = string.Empty;
            try
            {
                string extraSql = string.Empty;
                if (additionalfilters != "")
                {
                   extraSql = string.Format(" AND {0}", additionalfilters);
                }
                if (MailSuite.Support.Valuestore.ReportCategory == "lstMailGrowthReport")
                {
                    sqlquery = string.Format("SELECT * FROM {0} where [Type] = '{1}' {2}", strActiveSheetFieldNames, strGrowthType, extraSql);
                }
                else
                {
                    sqlquery = string.Format("SELECT * FROM {0} where [SessionIndex] in (select MAX ([SessionIndex]) as 'SessionIndex' FROM {0}) {1}", strActiveSheetFieldNames, extraSql);
                }
                                      
                // A CommandTimeout of 0 lets the SqlCommand run without a time limit. The
                // connection is closed after Fill.
                SqlDataAdapter adaptersql = new SqlDataAdapter(new SqlCommand(sqlquery, conn) { CommandTimeout = 0 });
                adaptersql.Fill(AnalyticsTable);
                conn.Close();
                adaptersql.Dispose();
            }
            catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmOutputDisplay", "getRecordsFromSql", ex.Message); }
        }
        /// <summary>
        /// OleDb version of the same fetch, with the same growth and latest-session query forms.
        /// </summary>
        private void GetRecordsFromMDB(string strActiveSheetFieldNames, OleDbConnection conn, string additionalfilters, ref DataTable AnalyticsTable)
        {
            string sqlquery = string.Empty;
            string sqlwhere = string.Empty;
            try
            {
                string extraSql = string.Empty;
                if (additionalfilters != "")
                {
                   extraSql = string.Format(" AND {0}", additionalfilters);
                }
                if (MailSuite.Support.Valuestore.ReportCategory == "lstMailGrowthReport")
                {
                    sqlquery = string.Format("SELECT * FROM {0} where [Type] = '{1}' {2}", strActiveSheetFieldNames, strGrowthType, extraSql);
                }
                else
                {
                    sqlquery = string.Format("SELECT * FROM {0} where [SessionIndex] in (select MAX ([SessionIndex]) as 'SessionIndex' FROM {0}) {1}", strActiveSheetFieldNames, extraSql);
                }

                // Fill runs the query on the OleDb connection, which is closed afterwards.
                OleDbDataAdapter adapter = new OleDbDataAdapter(new OleDbCommand(sqlquery, conn) { CommandTimeout = 0 });
                adapter.Fill(AnalyticsTable);
                conn.Close();
            }
            catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmOutputDisplay", "getRecordsFromMdb", ex.Message); }
        }

        /// <summary>
        /// Returns the bracketed column list for a report id, or null for an id without a case. MA7
        /// with a non-empty time range other than hour of day, day, week or day of week also yields
        /// null. Most lists end with [SessionIndex] so that LoadGrid can keep the latest session;
        /// MailsON-NWHrs, RespTimeSummary and Top10UsersResMB do not include it.
        /// </summary>
        private string[] GetFieldsForRecipientTableName(string recipientworksheet, string reportid, string reportcategory)
        {
            string[] fields = null;
            try
            {
                switch (reportid)
                {
                    case "mailinbound":
                    case "mailoutbound":
                    case "mailinoutbound":
                        fields = new string[] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Type]", "[SessionIndex]" };
                        break;

                    case "MA1":
                        fields = new string[] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Type]", "[Message Subject]", "[Total Mail Count]", "[SessionIndex]" };
                        break;
                    case "MA2":
                        // Must choose the same layout as GetTableNameForReport, which tests the
                        // same phrase, so that the columns exist in the chosen table.
                        if (strVolumeSizeRangeDistribution.ToLower() == "show item count with distribution sub-range size")
                        {
                            fields = new string[] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Type]", "[Less than 50 KB]", "[50 KB - 250 KB]", "[250 KB - 500 KB]", "[500 KB - 1 MB]", "[Greater than 1 MB]", "[Total Mail Count]", "[% of Total Count]", "[% of Total Size]", "[SessionIndex]" };
                        }
                        else
                        {
                            fields = new string[] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Type]", "[Message Size Range]", "[Total Message Count]", "[% of Total Count]", "[% of Total Size]", "[SessionIndex]" };

                        }
                        break;
                    case "MA3":
                        fields = new string[] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Type]", "[Body Keyword]", "[Total Mail Count]", "[SessionIndex]" };
                        break;
                    case "MA4":
                        fields = new string[] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Total Mail Count]", "[SessionIndex]" };
                        break;
                    case "MA5":
                        fields = new string[] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Type]", "[Read Mail Count]", "[Unread Mail Count]", "[Total Count]", "[SessionIndex]" };
                        break;
                    case "MA6":
                        fields = new string[] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Type]", "[High Importance Count]", "[Low Importance Count]", "[Normal Importance Count]", "[Total Count]", "[SessionIndex]" };
                        break;
                    case "MailsON-NWHrs":
                        fields = new string[] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Session Index]", "[Sent Time]", "[Received Time]", "[Modified Time]", "[Created Time]", "[From]", "[To]", "[Cc]", "[Bcc]", "[Subject]", "[Attachments]" };
                        break;                    
                    case "RespTimeSummary":
                        fields = new string[] { "Mailbox" };
                        break;
                    case "MA7":
                        // MA7's columns depend on the time range, in step with the table choice in
                        // GetTableNameForReport. An empty range selects the plain daily list.
                        if (!string.IsNullOrEmpty(strMailVolumeTimeRange))
                        {
                            if (strMailVolumeTimeRange.ToLower() == "hour of day")
                            {
                                fields = new string[] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Date]", "[00:00 to 00:59]", "[01:00 to 01:59]", "[02:00 to 02:59]", "[03:00 to 03:59]", "[04:00 to 04:59]", "[05:00 to 05:59]", "[06:00 to 06:59]", "[07:00 to 07:59]", "[08:00 to 08:59]", "[09:00 to 09:59]", "[10:00 to 10:59]", "[11:00 to 11:59]", "[12:00 to 12:59]", "[13:00 to 13:59]", "[14:00 to 14:59]", "[15:00 to 15:59]", "[16:00 to 16:59]", "[17:00 to 17:59]", "[18:00 to 18:59]", "[19:00 to 19:59]", "[20:00 to 20:59]", "[21:00 to 21:59]", "[22:00 to 22:59]", "[23:00 to 23:59]", "[Total Mail Count]", "[SessionIndex]" };
                            }
                            else if (strMailVolumeTimeRange.ToLower() == "day" || strMailVolumeTimeRange.ToLower() == "week")
                            {
                                fields = new string[] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Date]", "[Total Mail Count]", "[SessionIndex]" };
                            }
                            else if (strMailVolumeTimeRange.ToLower() == "day of week")
                            {
                                fields = new string[] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Date]", "[Average on Sunday]", "[Average on Monday]", "[Average on Tuesday]", "[Average on Wednesday]", "[Average on Thursday]", "[Average on Friday]", "[Average on Saturday]", "[SessionIndex]" };
                            }
                        }
                        else
                        {
                            fields = new string[] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Date]", "[Total Mail Count]", "[SessionIndex]" };
                        }
                        break;
                    case "MA8":
                        fields = new string[] { "[Mailbox Name]", "[Email Address]", "[Total Mail Count]", "[SessionIndex]" };
                        break;
                    case "MA9": case "MA10": case "MA11":
                        fields = new string[] { "[Mailbox Name]", "[Email Address]", "[Total Mail Count]", "[SessionIndex]" };
                        break;
                    case "MAS1":
                        fields = new string[] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Type]", "[Message Subject]", "[Message Size (Bytes)]", "[Message Size (KB)]", "[Message Size (MB)]", "[SessionIndex]" };
                        break;
                    case "MAS2":
                        fields = new string[] { "[Mailbox Name]", "[Email Address]", "[Total Mail Size(MB)]", "[SessionIndex]" };
                        break;
                    case "MAA1":
                        fields = new string[] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Type]", "[Total Attachment Count]", "[SessionIndex]" };
                        break;
                    case "MAA2":
                        fields = new string[] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Type]", "[Message Subject]", "[Total Message Count]", "[Total Message Size (KB)]", "[SessionIndex]" };
                        break;
                    case "MAA3":
                        fields = new string[] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Type]", "[Message Subject]", "[Attachment File Name]", "[Total Attachment Count]", "[Total Attachment Size (KB)]", "[SessionIndex]" };
                        break;
                    case "MAA5":
                        fields = new string[] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Type]", "[Message Subject]", "[Message Size (KB)]", "[Attachment File Name]", "[Attachment Size (KB)]", "[SessionIndex]" };
                        break;
                    case "MAA4":
                        fields = new string[] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Type]", "[Message Subject]", "[Message Size (KB)]", "[Attachment File Name]", "[Attachment File Extension]", "[Attachment Size (KB)]", "[SessionIndex]" };
                        break;
                    // All growth report ids share one field list and one table.
                    case "usergrowth": case "groupgrowth": case "distgroupgrowth": case "secgroupgrowth": case "mailboxgrowth": case "sharedmailboxgrowth": case "publicfoldergrowth":
                        fields = new string[] { "[Display Name]", "[Email Address]", "[Type]", "[SessionIndex]" };
                        break;
                    case "ResMBUsage":
                        fields = new string[] { "[Mailbox Name]", "[Email Address]", "[Subject]", "[Organizer]", "[Created Date]", "[Start Date]", "[End Date]", "[Duration (in Hours)]", "[Location]", "[Required Attendees]", "[Optional Attendees]", "[Is Reminder Set]", "[Reminder Date]", "[Is Canceled]", "[Is Meeting]", "[Is Online Meeting]", "[Is Recurring]", "[SessionIndex]" };
                        break;
                    case "Top10UsersResMB":
                        fields = new string[] { "[Mailbox Name]", "[Email Address]", "[Total Count]" };
                        break;
                    case "ResMBGenReports":
                        fields = new string[] { "[Mailbox Name]", "[Email Address]", "[Automate Processing]", "[Allow Conflicts]", "[Booking Window (in Days)]", "[Maximum Duration (in Hours)]", "[Allow Repeating Meetings]", "[Schedule Only During Work Hours]", "[Add Organizer to Subject]", "[Delete Non Calendar Items]", "[Delegates]", "[SessionIndex]" };
                        break;
                }
            }
            catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog("AnalyticsDisplayTable", "GetFieldsForRecipientTableName()", ex.Message); }
            return fields;
        }

        /// <summary>
        /// Builds the extra condition appended to each recipient query for the attachment reports.
        /// It stores the result in sbFilters and also returns it. Every non-empty result starts
        /// with " AND". Other report ids, empty lists or an empty size rule give an empty builder.
        /// A parse failure is logged, and whatever was appended so far is returned.
        /// </summary>
        private StringBuilder GetAttachmentQuery()
        {
            sbFilters = new StringBuilder();
            try
            {
                if (MailSuite.Support.Valuestore.ReportId == "MAA3" || MailSuite.Support.Valuestore.ReportId == "MAA4" || MailSuite.Support.Valuestore.ReportId == "MAA5")
                {
                    if (MailSuite.Support.Valuestore.ReportId == "MAA3")
                    {
                        // MAA3: each entry becomes one comparison on [Attachment File Name], and
                        // all are joined with OR inside one parenthesised group. For example,
                        // entries equals a.pdf and contains inv give " AND (  [Attachment File
                        // Name] = 'a.pdf' OR [Attachment File Name] like '%inv%')".
                        if (lstAttachmentfileDetails.Count > 0)
                        {
                            bool append = false;
                            sbFilters.Append(" AND (");
                            foreach (AttachmentFileName item in lstAttachmentfileDetails)
                            {
                                string strsbuilder = string.Empty;
                                string condition = item.AtchCondition;
                                // Single quotes in the name are doubled so the literal stays
                                // closed; a null name counts as empty.
                                string filename = (item.AtchFileName ?? string.Empty).Replace("'", "''");
                                string tempStr = string.Empty;
                                if (append)
                                {
                                    tempStr = "OR";
                                }
                                // Condition words are matched after ToLower, so "Contains" and
                                // "contains" behave the same.
                                if (condition.ToLower() == "equals")
                                {
                                    strsbuilder = string.Format(" {0} [Attachment File Name] = '{1}'", tempStr, filename);
                                }
                                else if (condition.ToLower() == "not equals")
                                {
                                    strsbuilder = string.Format(" {0} [Attachment File Name] <> '{1}'", tempStr, filename);
                                }
                                else if (condition.ToLower() == "contains")
                                {
                                    strsbuilder = string.Format(" {0} [Attachment File Name] like '%{1}%'", tempStr, filename);
                                }
                                else if (condition.ToLower() == "starts with")
                                {
                                    strsbuilder = string.Format(" {0} [Attachment File Name] like '{1}%'", tempStr, filename);
                                }
                                else if (condition.ToLower() == "does not starts with")
                                {
                                    strsbuilder = string.Format(" {0} [Attachment File Name] not like '{1}%'", tempStr, filename);
                                }
                                else if (condition.ToLower() == "ends with")
                                {
                                    strsbuilder = string.Format(" {0} [Attachment File Name] like '%{1}'", tempStr, filename);
                                }
                                else if (condition.ToLower() == "does not ends with")
                                {
                                    strsbuilder = string.Format(" {0} [Attachment File Name] not like '%{1}'", tempStr, filename);
                                }
                                sbFilters.Append(strsbuilder);
                                append = true;
                            }
                            sbFilters.Append(")");
                        }
                    }
                    else if (MailSuite.Support.Valuestore.ReportId == "MAA4")
                    {
                        // MAA4: each key maps to an [Extension Type] value, and all are joined
                        // with OR. For example, pdffile and zipfile give " AND (  [Extension Type]
                        // = 'PDF' OR [Extension Type] = 'ZIP')".
                        if (lstAttchFileExtension.Count > 0 && !lstAttchFileExtension.Contains("allfiletypes"))
                        {
                            bool append = false;
                            sbFilters.Append(" AND (");
                            foreach (string item in lstAttchFileExtension)
                            {
                                string strsbuilder = string.Empty;
                                string tempStr = string.Empty;
                                if (append)
                                {
                                    tempStr = "OR";
                                }
                                if (item == "pdffile")
                                {
                                    strsbuilder = "PDF";
                                }
                                else if (item == "imagefile")
                                {
                                    strsbuilder = "Image";
                                }
                                else if (item == "officefile")
                                {
                                    strsbuilder = "Office";
                                }
                                else if (item == "zipfile")
                                {
                                    strsbuilder = "ZIP";
                                }
                                else if (item == "othertype")
                                {
                                    strsbuilder = "Other";
                                }
                                sbFilters.Append(string.Format(" {0} [Extension Type] = '{1}'", tempStr, strsbuilder));
                                append = true;
                            }
                            sbFilters.Append(")");
                        }
                    }
                    else if (MailSuite.Support.Valuestore.ReportId == "MAA5")
                    {
                        if (!string.IsNullOrEmpty(strAttchSizeLimits))
                        {
                            // The rule is split on ':' into a condition and a size text. The size
                            // is a number and a unit separated by a space.
                            string[] size_limits = strAttchSizeLimits.Split(new char[] { ':' });
                            string size_condition = size_limits[0].Trim().ToLower();
                            string size_range = size_limits[1].Trim();
                            int from = 0;
                            int to = 0;
                            if (size_condition != "between")
                            {
                                string[] size = size_range.Trim().Split(' ');
                                string comp = size[0].Trim();

                                // KB values are used as given; any other unit is multiplied by
                                // 1024. So "greater than: 2 MB" gives " AND [Attachment Size (KB)]
                                // > 2048". A missing unit or a non-integer number throws, and
                                // nothing is appended.
                                if (size[1].Trim().ToUpper() == "KB")
                                {
                                    from = int.Parse(comp);
                                }
                                else
                                {
                                    from = int.Parse(comp) * 1024;
                                }
                                // "equals (approximately)" is written as an exact equality on the
                                // KB column.
                                if (size_condition == "equals (approximately)")
                                {
                                    sbFilters.Append(string.Format(" AND [Attachment Size (KB)] = {0}", from));
                                }
                                else if (size_condition == "greater than")
                                {
                                    sbFilters.Append(string.Format(" AND [Attachment Size (KB)] > {0}", from));
                                }
                                else if (size_condition == "greater than or equal to")
                                {
                                    sbFilters.Append(string.Format(" AND [Attachment Size (KB)] >= {0}", from));
                                }
                                else if (size_condition == "less than")
                                {
                                    sbFilters.Append(string.Format(" AND [Attachment Size (KB)] < {0}", from));
                                }
                                else if (size_condition == "less than or equal to")
                                {
                                    sbFilters.Append(string.Format(" AND [Attachment Size (KB)] <= {0}", from));
                                }
                            }
                            else if (size_condition == "between")
                            {
                                // A between rule splits on "to" into two sizes, each converted as
                                // above. For example, "between: 100 KB to 1 MB" gives " AND
                                // ([Attachment Size (KB)] >= 100 AND [Attachment Size (KB)] <=
                                // 1024)".
                                string[] sizeBetween = size_range.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                                string[] sizefrom = sizeBetween[0].Trim().Split(' ');
                                string compf = sizefrom[0].Trim();
                                if (sizefrom[1].Trim().ToUpper() == "KB")
                                {
                                    from = int.Parse(compf);
                                }
                                else
                                {
                                    from = int.Parse(compf) * 1024;
                                }
                                string[] sizeTo = sizeBetween[1].Trim().Split(' ');
                                string comp2 = sizeTo[0].Trim();
                                if (sizeTo[1].Trim().ToUpper() == "KB")
                                {
                                    to = int.Parse(comp2);
                                }
                                else
                                {
                                    to = int.Parse(comp2) * 1024;
                                }
                                sbFilters.Append(string.Format(" AND ([Attachment Size (KB)] >= {0} AND [Attachment Size (KB)] <= {1})", from, to));
                            }
                        }
                    }
                }
            }
            catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog("AnalyticsDisplayTable", "GetAttachmentQuery", ex.Message); }
            return sbFilters;
        }
        /// <summary>
        /// Maps a report category and id to the table names to read, adding nothing for a
        /// combination without a case; the caller uses the last name added. Some ids share a table:
        /// MA8 and MAS2, MA9 to MA11, MAA4 and MAA5, and all the growth ids.
        /// </summary>
        private void GetTableNameForReport(string reportid, string reportcategory, string reportname, out List<string> lstFiles)
        {
            // A new list on every call, so nothing carries over from an earlier report.
            lstFiles = new List<string>();
            switch (reportcategory)
            {
                case "lstMailVolumeReport":
                    switch (reportid)
                    {
                        case "mailinbound": case "mailoutbound": case "mailinoutbound":
                            lstFiles.Add("tblInboundOutboundVolume");
                            break;
                        case "MA1":
                            lstFiles.Add("tblMailVolumebySubject");
                            break;
                        case "MA2":
                            if (strVolumeSizeRangeDistribution.ToLower() == "show item count with distribution sub-range size")
                            {
                                lstFiles.Add("tblMailVolumebyDistributionSize");
                            }
                            else
                            {
                                lstFiles.Add("tblMailVolumebyCustomSize");
                            }
                            break;
                        case "MA3":
                            lstFiles.Add("tblMailVolumebyBodyKeywords");
                            break;
                        case "MailsON-NWHrs":
                            lstFiles.Add("TblMailsOnNonWorkingHours");
                            break;
                        case "MA7":
                            // MA7 picks its table from strMailVolumeTimeRange, matching the
                            // columns GetFieldsForRecipientTableName returns. A non-empty range
                            // outside the four known values adds no table.
                            if (!string.IsNullOrEmpty(strMailVolumeTimeRange))
                            {
                                if (strMailVolumeTimeRange.ToLower() == "hour of day")
                                {
                                    lstFiles.Add("tblMailFoldersTimeHoursVolumeCount");
                                }
                                else if (strMailVolumeTimeRange.ToLower() == "day" || strMailVolumeTimeRange.ToLower() == "week")
                                {
                                    lstFiles.Add("tblMailFoldersTimeDailyVolumeCount");
                                }
                                else if (strMailVolumeTimeRange.ToLower() == "day of week")
                                {
                                    lstFiles.Add("tblMailFoldersTimeDayOfWeekVolumeCount");
                                }
                            }
                            else
                            {
                                lstFiles.Add("tblMailFoldersVolumeCount");
                            }
                            break;
                        case "MA4":
                            lstFiles.Add("tblMailFoldersRecipientsCount");
                            break;

                        case "MA5":
                            lstFiles.Add("tblMailVolumeReadUnreadCount");
                            break;
                        case "MA6":
                            lstFiles.Add("tblMailVolumeImportanceCount");
                            break;
                        case "MA8":
                            lstFiles.Add("tblTopUsersbyMailboxCountandSize");
                            break;
                        case "MA9": case "MA10": case "MA11":
                            lstFiles.Add("tblTopSendersReceiversbyMailCount");
                            break;

                        // RespTimeSummary adds four names; ExecuteAnalyticsQueryinSQL reads only
                        // the last.
                        case "RespTimeSummary":
                            lstFiles.Add("TBL_NOResponseMail_7");
                            lstFiles.Add("TBL_InboxConversation_Analtics_NOnExceedTime_8");
                            lstFiles.Add("TBL_InboxConversation_Analytics_ExceedTime_8");
                            lstFiles.Add("TBL_InboxConversation_Analtics_NOnExceedTime_8");
                            break;
                    }
                    break;

                case "lstMailSizeReport":
                    switch (reportid)
                    {
                        case "MAS1":
                            lstFiles.Add("tblMailSizebyMessageSubject");
                            break;
                        case "MAS2":
                            lstFiles.Add("tblTopUsersbyMailboxCountandSize");
                            break;
                    }
                    break;
                case "lstMailAttachmentReports":
                    switch (reportid)
                    {
                        case "MAA1":
                            lstFiles.Add("tblMailVolumebyAttachments");
                            break;
                        case "MAA2":
                            lstFiles.Add("tblMailAttachmentsbySubject");
                            break;
                        case "MAA3":
                            lstFiles.Add("tblMailAttachmentsbyFileName");
                            break;
                        case "MAA4": case "MAA5":
                            lstFiles.Add("tblMailAttachmentsbyKeywords");
                            break;
                    }
                    break;
                case "lstMailGrowthReport":
                    switch (reportid)
                    {
                        case "usergrowth": case "groupgrowth": case "distgroupgrowth": case "secgroupgrowth": case "mailboxgrowth": case "sharedmailboxgrowth": case "publicfoldergrowth":
                            lstFiles.Add("tblAnalyticsGrowthReport");
                            break;
                    }
                    break;
                case "ResMBReports":
                    switch (reportid)
                    {
                        case "ResMBUsage":
                            lstFiles.Add("tblRoomEvents_1");
                            break;
                        case "Top10UsersResMB":
                            lstFiles.Add("tblTopUsersONResourceMailBox");
                            break;
                        case "ResMBGenReports":
                            lstFiles.Add("tblRoomDetails_1");
                            break;
                    }
                    break;
            }
        }
        /// <summary>
        /// Returns the largest SessionIndex in the table on the backend chosen by dbtype. It
        /// returns 1 when the query fails, the table is empty, or dbtype is outside 0 to 2. The
        /// connection must already be open, since ExecuteScalar does not open it.
        /// </summary>
        private int GetSessionIndex(string tableName, SqlConnection conn, OleDbConnection oledbconn, SQLiteConnection Sqliteconn, short dbtype)
        {
            int sessionindex = 1;
            try
            {
                if (dbtype == 0)
                {
                    using (OleDbCommand cmd = new OleDbCommand(string.Format("SELECT Max([SessionIndex]) FROM [{0}]", tableName), oledbconn))
                    {
                        try
                        {
                            // On an empty table MAX returns NULL and the cast from DBNull throws;
                            // the catch logs it and leaves the default of 1.
                            sessionindex = (int)cmd.ExecuteScalar();
                        }
                        catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog("AnalyticsDisplayTable", "GetSessionIndex", ex.Message); }
                    }
                }
                else if (dbtype == 1)
                {
                    // The SQL Server query qualifies the table with the dbo schema. Failures are
                    // ignored without a log entry and keep 1.
                    using (SqlCommand cmd = new SqlCommand(string.Format("SELECT Max([SessionIndex]) FROM [dbo].[{0}]", tableName), conn))
                    {
                        try
                        {
                            sessionindex = (int)cmd.ExecuteScalar();
                        }
                        catch { }
                    }
                  
                }
                else if (dbtype == 2)
                {
                    using(var cmd = new SQLiteCommand(string.Format("SELECT Max([SessionIndex]) FROM [{0}]", tableName), Sqliteconn))
                    {
                        try
                        {
                            // SQLite may return the maximum as a 64-bit integer, so it is parsed
                            // from text. A NULL result becomes an empty string, int.Parse throws,
                            // and the default of 1 is kept.
                            sessionindex = int.Parse(cmd.ExecuteScalar().ToString());
                        }
                        catch
                        {

                        }
                    }
                }
            }
            catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog("AnalyticsDisplayTable", "GetSessionIndex()", ex.Message); }
            return sessionindex;
        }
        private string ConvertTimeZone(string recvtime)
        {
            string convtime = string.Empty;
            return convtime;
        }
    }
}

/*
 * Builds a DataTable of report rows for the report selected in Valuestore, reading report tables
 * from a SQL Server, OLE DB or SQLite database chosen by Valuestore.DBType (1, 0 or 2). LoadGrid
 * is the entry point. For three named reports it sends every recipient and every report table
 * through ConsolidateQuery, which fetches the table into MainTable and writes it into
 * dgvExchangeReports as a header row plus data rows. For all other reports ConsolidateExCheck
 * builds one multi-table select from the column lists of GetColumsWithWhere and the fragments of
 * GetFindExceptQuery, runs it per recipient or per sender, and copies hits into a consolidate
 * table through ConsQuery. Every path appends to the shared dgvExchangeReports field and reuses
 * the lazily opened connection fields; errors are mostly logged and swallowed, so a failed step
 * keeps the rows already loaded.
 */
using App.Strings;
using MailSuite.Support;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Linq;
using System.Text;
using System.Threading;
using IxneVio;

namespace SPTaskRunner
{
    /// <summary>
    /// Holds the state for one report load: the result table, the three connection objects, and the
    /// query texts that ConsolidateExCheck builds and the Execute methods read back. Nothing here
    /// clears dgvExchangeReports between calls, so a second LoadGrid call on the same instance adds
    /// its rows to those of the first call.
    /// </summary>
    public class ManagerDisplayTable
    {
        /// <summary>
        /// Result table that every load path appends to, through DataTable.Load or Rows.Add.
        /// LoadGrid returns a filtered copy taken through DefaultView, so this table keeps all its
        /// rows and its row filter after the call.
        /// </summary>
        public DataTable dgvExchangeReports = new DataTable();
        /// <summary>
        /// The three connection fields are filled through out parameters of
        /// Common.OpenSQLConnection the first time a load path finds them null, then reused by
        /// every later query of this instance. Valuestore.DBType picks which one a query runs on: 1
        /// for this SqlConnection, 0 for the OleDb connection, 2 for the SQLite connection.
        /// </summary>
        public SqlConnection connection;
        public OleDbConnection oledbconn;
        public SQLiteConnection sqliteConn;
        /// <summary>
        /// Statement text that sends the first matching result into the table named by
        /// ConsolidateTable. ConsolidateExCheck clears and rebuilds it. ExecuteFindExpression may
        /// append recipient conditions to it, and both ExecuteFindExpression and ExecuteSenderQuery
        /// run it on the first hit.
        /// </summary>
        public string ConsQuery;
        /// <summary>
        /// Consolidate table name: GetText061, then Valuestore.ReportCategory, then TextSegment147,
        /// then Valuestore.ReportId. Later hits are sent into this table by statements of the form
        /// TextSegment215 + ConsolidateTable + TextSegment216 + query.
        /// </summary>
        public string ConsolidateTable;
        /// <summary>
        /// Filter text. ConsolidateExCheck sets it to empty before each query is assembled, so
        /// every query form that reads it takes its empty-filter branch.
        /// </summary>
        public string FilterQuery = string.Empty;
        /// <summary>
        /// Scratch table for one report table inside ConsolidateQuery. Each call replaces it with a
        /// new DataTable, one of the Consolidate*Exchange methods fills it, and its cells are then
        /// copied one by one into dgvExchangeReports.
        /// </summary>
        public DataTable MainTable = new DataTable();
        private const string ClassName = "ManagerDisplayTable";
        /// <summary>
        /// To integrate multiple Sheets
        /// </summary>
        /// <returns></returns>
        public DataTable LoadGrid()
        {
            // Three report names take the per-recipient, per-table path through ConsolidateQuery,
            // and every other report goes through ConsolidateExCheck. This dispatch and the loop
            // below sit outside the try block, so an exception raised directly here leaves
            // LoadGrid instead of being logged.
            if (Valuestore.ReportName == StringTable.TextSegment128() || Valuestore.ReportName == StringTable.SecondReportName() || Valuestore.ReportName == StringTable.ThirdReportName())
            {
                // tableList is filled by GetTableNames through its out parameter. Values is
                // reused: it first holds the recipient's array and then the table list.
                List<string> tableList;
                string[] Values = null;
                string tableName = string.Empty;
                // With no recipient collection this path loads nothing, and the key-column step
                // below runs on whatever dgvExchangeReports already holds.
                if (Valuestore.RecipientCollection != null)
                {
                    foreach (KeyValuePair<string, string[]> recipient in Valuestore.RecipientCollection)
                    {
                        // These are declared inside the loop, so each recipient starts with empty
                        // values.
                        string TransporterId = string.Empty;
                        string Senders = string.Empty;

                        //To all the email Addresses
                        Senders = recipient.Key;
                        // Each recipient maps a key, passed on as Senders, to a string array. An
                        // empty array makes Values[0] throw IndexOutOfRangeException, and that
                        // exception leaves LoadGrid.
                        Values = recipient.Value;

                        // The first element of the recipient's array is taken as the transporter
                        // id. ConsolidateQuery later formats it into the row labels and query
                        // texts.
                        TransporterId = Values[0];

                        //To get Table Name
                        FunctionsOfMA.GetTableNames(Valuestore.ReportId, Valuestore.ReportCategory, Valuestore.ReportName, out tableList);
                        // One extra entry is appended. The loop below stops at Values.Length - 1,
                        // so that last entry is never passed to ConsolidateQuery, while every
                        // table from GetTableNames is. Example: three tables plus the appended
                        // entry give Length 4, and the loop visits indices 0, 1 and 2.
                        tableList.Add(StringTable.LoadString015());

                        Values = tableList.ToArray();
                        for (int tabCount = 0; tabCount < Values.Length - 1; tabCount++)
                        {
                            tableName = Values[tabCount];
                            // Each call adds rows for one table and one recipient to
                            // dgvExchangeReports: either a header row plus data rows, or a header
                            // row plus a placeholder row.
                            ConsolidateQuery(tableName, TransporterId, Senders);
                        }
                    }
                }
            }
            else
            {
                // Builds the multi-table query from the report's column lists and runs it, loading
                // the results into dgvExchangeReports.
                ConsolidateExCheck();
            }

            try
            {
                int count = 0;
                // Two key columns are tried in turn. When the primary one exists it alone decides
                // the filter, and the secondary one is not examined.
                if (dgvExchangeReports.Columns.Contains(StringTable.PrimaryKeyColumn()))
                {
                    // Field<int> reads the key column as int, and Max throws
                    // InvalidOperationException on a table with no rows. That exception reaches
                    // the outer catch, so no filter is set and the key column is kept. Example:
                    // key values 1, 2, 2 give count 2, and the filter is formatted with that 2.
                    count = dgvExchangeReports.AsEnumerable().Max(r => r.Field<int>(StringTable.PrimaryKeyColumn()));
                    // A maximum of zero sets no filter, so every row goes into the returned copy.
                    if (count != 0)
                    {
                        dgvExchangeReports.DefaultView.RowFilter = string.Format(StringTable.GetText067(), count);
                    }
                    // The key column is dropped only after the filter text has been set. Its own
                    // try swallows a failed removal, so the table is still returned.
                    try
                    {
                        dgvExchangeReports.Columns.Remove(StringTable.PrimaryKeyColumn());
                    }
                    catch
                    {
                        //ignore
                    }
                }
                else
                {
                    // The secondary key path works like the primary one but also removes two more
                    // columns.
                    if (dgvExchangeReports.Columns.Contains(StringTable.SecondaryKeyColumn()))
                    {
                        count = dgvExchangeReports.AsEnumerable().Max(r => r.Field<int>(StringTable.SecondaryKeyColumn()));
                        if (count != 0)
                        {
                            dgvExchangeReports.DefaultView.RowFilter = string.Format(StringTable.GetText068(), count);
                        }
                        try
                        {
                            // The three removals share one try, so if the first one fails the
                            // other two are skipped.
                            dgvExchangeReports.Columns.Remove(StringTable.SecondaryKeyColumn());
                            dgvExchangeReports.Columns.Remove(StringTable.GetText069());
                            dgvExchangeReports.Columns.Remove(StringTable.GetText070());
                        }
                        catch
                        {
                            //ignore.
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from the key-column step are logged, and the table is returned as it
                // stands.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(StringTable.TextSegment218(), StringTable.GetText071(), ex.Message);
            }
            // DefaultView.ToTable copies only the rows that pass the current RowFilter, in view
            // order, into a new DataTable. Callers therefore get a table that is separate from
            // dgvExchangeReports.
            return dgvExchangeReports.DefaultView.ToTable();
        }


        /// <summary>
        /// Builds one select over all of the report's tables and runs it. For table i the column
        /// list gets entries of the form prefix + i + LoadString364 + column, and the table list
        /// gets table + GetText050 + i, so the alias number ties each column to its table. Example:
        /// tables A and B become aliases 0 and 1. For the first category group it also builds
        /// ConsQuery and ExportQuery and runs the query per recipient or for all senders. For the
        /// second group it runs the query once and loads its rows directly.
        /// </summary>
        private void ConsolidateExCheck()
        {
            StringBuilder selectquery = new StringBuilder(string.Empty);
            List<string> tableList;
            StringBuilder selectFindExpCol = new StringBuilder(string.Empty);
            StringBuilder selectColumnName = new StringBuilder(string.Empty);
            int i;
            string[] Values = null;
            string[] whereexpr;
            string query = string.Empty;
            // Both texts are reset, so a previous run of this instance leaves no statement or
            // filter behind. As a result, the check on ConsQuery further down always finds it
            // empty and rebuilds it.
            ConsQuery = string.Empty;
            FilterQuery = string.Empty;
            try
            {
                //To open SQL Connection
                string selectDatabaseName = Common.GetReportDataBaseName(Valuestore.TenantName, "");
                // The connection is opened once per instance. The out parameters fill the
                // SqlConnection, OleDb and SQLite fields together.
                if (connection == null || oledbconn == null)
                {
                    Common.OpenSQLConnection(Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication, selectDatabaseName, out connection, out oledbconn, out sqliteConn, Valuestore.DBType, "", Valuestore.accessdblocation);
                }

                // First category group: queries may carry find fragments, and hits are copied into
                // a consolidate table. The first six categories listed here are also the first
                // chain in GetColumsWithWhere, which supplies the column lists used below.
                if (Valuestore.ReportCategory == StringTable.TextSegment013() || Valuestore.ReportCategory == StringTable.LoadString326() || Valuestore.ReportCategory == StringTable.TextSegment034() || Valuestore.ReportCategory == StringTable.LoadString336() || Valuestore.ReportCategory == StringTable.TextSegment042() || Valuestore.ReportCategory == StringTable.LoadString327() || Valuestore.ReportCategory == StringTable.TextSegment059() || Valuestore.ReportCategory == StringTable.LoadString330() || Valuestore.ReportCategory == StringTable.TextSegment069() || Valuestore.ReportCategory == StringTable.LoadString334() || Valuestore.ReportCategory == StringTable.TextSegment077() || Valuestore.ReportCategory == StringTable.LoadString332() || Valuestore.ReportCategory == StringTable.TextSegment115() || Valuestore.ReportCategory == StringTable.TextSegment116())
                {
                    // The table order from GetTableNames fixes the alias numbers. Index 0 is the
                    // first table and gets the first-table form of each fragment.
                    FunctionsOfMA.GetTableNames(Valuestore.ReportId, Valuestore.ReportCategory, Valuestore.ReportName, out tableList);
                    Values = tableList.ToArray();
                    for (i = 0; i <= Values.Length - 1; i++)
                    {
                        // GetColumsWithWhere returns null when no branch matches the table.
                        // whereexpr.Length then throws NullReferenceException, which the outer
                        // catch logs, and no query runs.
                        whereexpr = GetColumsWithWhere(Values[i], Valuestore.ReportId, Valuestore.ReportCategory);
                        for (int j = 0; j <= whereexpr.Length - 1; j++)
                        {
                            // The first column entry uses the GetText048 form and every later
                            // entry the GetText049 form. Example: two tables with 4 and 20 listed
                            // columns give 24 entries, one in the first form and 23 in the second.
                            if (string.IsNullOrEmpty(selectColumnName.ToString()))
                            {
                                selectColumnName.Append(StringTable.GetText048() + i + StringTable.LoadString364() + whereexpr[j]);
                            }
                            else
                            {
                                selectColumnName.Append(StringTable.GetText049() + i + StringTable.LoadString364() + whereexpr[j]);
                            }
                        }
                        // In the same way, the first table is written bare and each later table is
                        // preceded by LoadString363.
                        if (string.IsNullOrEmpty(selectquery.ToString()))
                        {
                            selectquery.Append(Values[i] + StringTable.GetText050() + i);
                        }
                        else
                        {
                            selectquery.Append(StringTable.LoadString363() + Values[i] + StringTable.GetText050() + i);
                        }
                        // For report TextSegment033, the find fragment is requested only while
                        // walking table DecodeAt18018Len34; for every other report it is requested
                        // for each table. The query variable keeps its value between passes, so a
                        // fragment set on an earlier pass is still non-empty on later passes.
                        if (Valuestore.ReportId != StringTable.TextSegment033())
                        {
                            query = GetFindExceptQuery(Valuestore.ReportId);
                        }
                        else
                        {
                            if (Values[i] == StringTable.DecodeAt18018Len34())
                            {
                                query = GetFindExceptQuery(Valuestore.ReportId);
                            }
                        }
                        // Non-empty fragments are appended to selectFindExpCol exactly as
                        // returned, with no separator added at this point.
                        if (!string.IsNullOrEmpty(query))
                        {
                            selectFindExpCol.Append(query);
                        }
                        // From the second table on, a fragment naming alias i is added. When no
                        // find text exists yet, report TextSegment023 uses the
                        // GetText051/GetText052 form and other reports the GetText053/GetText054
                        // form. Otherwise the GetText055/GetText054 form follows the existing
                        // text.
                        if (i > 0)
                        {
                            if (string.IsNullOrEmpty(selectFindExpCol.ToString()))
                            {
                                if (Valuestore.ReportId == StringTable.TextSegment023())
                                {
                                    selectFindExpCol.Append(StringTable.GetText051() + i + StringTable.GetText052());
                                }
                                else
                                {
                                    selectFindExpCol.Append(StringTable.GetText053() + i + StringTable.GetText054());
                                }
                            }
                            else if (Values[i] == StringTable.DecodeAt10162Len22())
                            {
                                selectFindExpCol.Append(StringTable.GetText055() + i + StringTable.GetText054());
                            }
                            else
                            {
                                selectFindExpCol.Append(StringTable.GetText055() + i + StringTable.GetText054());
                            }
                        }
                    }
                    // FilterQuery is emptied just before these checks, so the no-filter forms are
                    // the ones built. That means the column list and table list, followed by
                    // GetText060 and selectFindExpCol when any find text was collected.
                    FilterQuery = "";
                    if (selectFindExpCol.Length > 0)
                    {
                        if (!string.IsNullOrEmpty(FilterQuery))
                        {
                            query = StringTable.GetText056() + selectColumnName.ToString() + StringTable.GetText057() + selectquery.ToString() + StringTable.GetText058() + selectFindExpCol.ToString() + StringTable.GetText059() + FilterQuery + StringTable.LoadString280();
                        }
                        else
                        {
                            query = StringTable.GetText056() + selectColumnName.ToString() + StringTable.GetText057() + selectquery.ToString() + StringTable.GetText060() + selectFindExpCol.ToString();
                        }
                    }
                    else
                    {
                        query = StringTable.GetText056() + selectColumnName.ToString() + StringTable.GetText057() + selectquery.ToString();
                        if (!string.IsNullOrEmpty(FilterQuery))
                        {
                            query = query + StringTable.GetText060() + FilterQuery;
                        }
                    }

                    if (string.IsNullOrEmpty(ConsQuery))
                    {
                        // The consolidate table name comes from category and id. The same name is
                        // stored in Valuestore.strPreviousReportConsolidateTableName for code
                        // outside this class.
                        ConsolidateTable = StringTable.GetText061() + Valuestore.ReportCategory + StringTable.TextSegment147() + Valuestore.ReportId;

                        Valuestore.strPreviousReportConsolidateTableName = ConsolidateTable;

                        // ConsQuery mirrors query but places ConsolidateTable's name between the
                        // column list and the table list, using GetText062 and GetText063. Both
                        // statements therefore select the same columns from the same aliases with
                        // the same find text.
                        if (selectFindExpCol.Length > 0)
                        {
                            if (!string.IsNullOrEmpty(FilterQuery))
                            {
                                ConsQuery = StringTable.GetText056() + selectColumnName.ToString() + StringTable.GetText062() + ConsolidateTable + StringTable.GetText063() + selectquery.ToString() + StringTable.GetText058() + selectFindExpCol.ToString() + StringTable.GetText059() + FilterQuery + StringTable.LoadString280();
                            }
                            else
                            {
                                ConsQuery = StringTable.GetText056() + selectColumnName.ToString() + StringTable.GetText062() + ConsolidateTable + StringTable.GetText063() + selectquery.ToString() + StringTable.GetText060() + selectFindExpCol.ToString();
                            }
                        }
                        else
                        {
                            ConsQuery = StringTable.GetText056() + selectColumnName.ToString() + StringTable.GetText062() + ConsolidateTable + StringTable.GetText063() + selectquery.ToString();
                            if (!string.IsNullOrEmpty(FilterQuery))
                            {
                                ConsQuery = ConsQuery + StringTable.GetText060() + FilterQuery;
                            }
                        }
                    }

                    // Exports read the consolidate table by name rather than running the
                    // multi-table query again.
                    Valuestore.ExportQuery = StringTable.GetText064() + ConsolidateTable;

                    // Reports LoadString012 and LoadString013 on DBType 1 put every recipient key
                    // into one query and run it once through ExecuteSenderQuery. On other database
                    // types, and for all other reports, ExecuteFindExpression runs one query per
                    // recipient.
                    if (Valuestore.ReportId == StringTable.LoadString012() || Valuestore.ReportId == StringTable.LoadString013())
                    {
                        if (Valuestore.DBType == 1)
                        {
                            foreach (KeyValuePair<string, string[]> Recipient in Valuestore.RecipientCollection)
                            {
                                string senders = Recipient.Key;

                                // The marker test is made against the query as it has grown so
                                // far, so the fragment chosen for each sender depends on what
                                // earlier passes appended. Each key goes through EscapeSqlValue
                                // before it is placed between the fragment and ValueTerminator. A
                                // null RecipientCollection throws here, and the outer catch logs
                                // it.
                                if (!query.Contains(StringTable.TextSegment251()))
                                {
                                    query = query + StringTable.TextSegment256() + EscapeSqlValue(senders) + StringTable.ValueTerminator();
                                }
                                else
                                {
                                    query = query + StringTable.GetText065() + EscapeSqlValue(senders) + StringTable.ValueTerminator();
                                }
                            }

                            // The combined query with all sender conditions runs once. Its rows go
                            // into dgvExchangeReports, and ConsQuery runs when it returns rows.
                            ExecuteSenderQuery(query);
                        }
                        else
                        {
                            // On non-SqlClient databases the same two reports fall back to the
                            // per-recipient path.
                            ExecuteFindExpression(query, connection, oledbconn, sqliteConn, Valuestore.DBType);
                        }
                    }
                    else
                    {
                        ExecuteFindExpression(query, connection, oledbconn, sqliteConn, Valuestore.DBType);
                    }
                }
                else
                {
                    // Second category group: no find fragments and no consolidate table. The query
                    // runs once and its rows are loaded straight into dgvExchangeReports.
                    if (Valuestore.ReportCategory == StringTable.TextSegment090() || Valuestore.ReportCategory == StringTable.TextSegment091() || Valuestore.ReportCategory == StringTable.TextSegment096() || Valuestore.ReportCategory == StringTable.TextSegment097() || Valuestore.ReportCategory == StringTable.TextSegment098())
                    {
                        FunctionsOfMA.GetTableNames(Valuestore.ReportId, Valuestore.ReportCategory, Valuestore.ReportName, out tableList);
                        Values = tableList.ToArray();
                        // The full query is rebuilt after each table, so after the last pass it
                        // covers every table. selectFindExpCol is never appended in this branch,
                        // so it stays empty and the plain column-list plus table-list form is
                        // used.
                        for (i = 0; i <= Values.Length - 1; i++)
                        {
                            whereexpr = GetColumsWithWhere(Values[i], Valuestore.ReportId, Valuestore.ReportCategory);
                            for (int j = 0; j <= whereexpr.Length - 1; j++)
                            {
                                if (string.IsNullOrEmpty(selectColumnName.ToString()))
                                {
                                    selectColumnName.Append(StringTable.GetText048() + i + StringTable.LoadString364() + whereexpr[j]);
                                }
                                else
                                {
                                    selectColumnName.Append(StringTable.GetText049() + i + StringTable.LoadString364() + whereexpr[j]);
                                }
                            }
                            if (string.IsNullOrEmpty(selectquery.ToString()))
                            {
                                selectquery.Append(Values[i] + StringTable.GetText050() + i);
                            }
                            else
                            {
                                selectquery.Append(StringTable.LoadString363() + Values[i] + StringTable.GetText050() + i);
                            }

                            // FilterQuery is emptied on every pass, so Valuestore.ExportFilter
                            // ends false for this branch.
                            FilterQuery = "";

                            if (!string.IsNullOrEmpty(FilterQuery))
                            {
                                Valuestore.ExportFilter = true;
                            }
                            else
                            {
                                Valuestore.ExportFilter = false;
                            }
                            if (selectFindExpCol.Length > 0)
                            {
                                if (!string.IsNullOrEmpty(FilterQuery))
                                {
                                    query = StringTable.GetText056() + selectColumnName.ToString() + StringTable.GetText057() + selectquery.ToString() + StringTable.GetText058() + selectFindExpCol.ToString() + StringTable.GetText059() + FilterQuery + StringTable.LoadString280();
                                }
                                else
                                {
                                    query = StringTable.GetText056() + selectColumnName.ToString() + StringTable.GetText057() + selectquery.ToString() + StringTable.GetText060() + selectFindExpCol.ToString();
                                }
                            }
                            else
                            {
                                query = StringTable.GetText056() + selectColumnName.ToString() + StringTable.GetText057() + selectquery.ToString();
                                if (!string.IsNullOrEmpty(FilterQuery))
                                {
                                    query = query + StringTable.GetText060() + FilterQuery;
                                }
                            }
                        }

                        // Unlike the first group, the export query here is the select itself.
                        Valuestore.ExportQuery = query;

                        SqlDataReader selectConfigReader = null;
                        OleDbDataReader selectConfigOleReader = null;
                        SQLiteDataReader selectConfigLiteReader = null;

                        // Only the reader that matches DBType is opened. For any other DBType
                        // value none is opened and nothing is loaded. A null reader from a Common
                        // helper makes HasRows throw, and the outer catch logs that.
                        if (Valuestore.DBType == 1)
                        {
                            selectConfigReader = Common.OpenDataReaderWithQuery(query, connection, "");
                        }
                        else if (Valuestore.DBType == 0)
                        {
                            selectConfigOleReader = Common.OpenOleDataReaderWithQuery(query, oledbconn, true, "");
                        }
                        else if (Valuestore.DBType == 2)
                        {
                            selectConfigLiteReader = Common.OpenLiteDataReaderWithQuery(query, sqliteConn, "");
                        }

                        // Rows are loaded only when the reader has some, so an empty result adds
                        // neither rows nor the result's columns to dgvExchangeReports.
                        if (Valuestore.DBType == 1)
                        {
                            if (selectConfigReader.HasRows)
                            {
                                dgvExchangeReports.Load(selectConfigReader);
                            }
                        }
                        else if (Valuestore.DBType == 0)
                        {
                            if (selectConfigOleReader.HasRows)
                            {
                                dgvExchangeReports.Load(selectConfigOleReader);
                            }
                        }
                        else if (Valuestore.DBType == 2)
                        {
                            if (selectConfigLiteReader.HasRows)
                            {
                                dgvExchangeReports.Load(selectConfigLiteReader);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while building or running the query is logged, and
                // dgvExchangeReports keeps whatever it already held.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(StringTable.TextSegment218(), StringTable.GetText066(), ex.Message);
            }
        }

        /// <summary>
        /// to get columns along with wherecondition in table wise
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="reportId"></param>
        /// <param name="reportCategory"></param>
        /// <returns></returns>
        private string[] GetColumsWithWhere(string tableName, string reportId, string reportCategory)
        {
            // The column list for one table is chosen by nested comparisons of category, report id
            // and table name. Each matching branch assigns a new array, and the last assignment
            // reached is returned. When nothing matches, the method returns null.
            string[] columnname = null;
            try
            {
                // First category group. Report ids are mostly tested in pairs, and both ids of a
                // pair share the same lists. Many ids have one list for DecodeAt10334Len28 and
                // another for the report's other tables.
                if (reportCategory == StringTable.TextSegment013() || reportCategory == StringTable.LoadString326() || reportCategory == StringTable.TextSegment034() || reportCategory == StringTable.LoadString336() || reportCategory == StringTable.TextSegment042() || reportCategory == StringTable.LoadString327())
                {
                    if (reportId == StringTable.TextSegment014() || reportId == StringTable.TextSegment035())
                    {
                        if (tableName == StringTable.DecodeAt10334Len28())
                        {
                            // Twenty-seven entries, TextSegment265 through TextSegment291. In
                            // ConsolidateExCheck each entry becomes one aliased column of the
                            // select.
                            columnname = new string[] { StringTable.TextSegment265(), StringTable.TextSegment266(), StringTable.TextSegment267(), StringTable.TextSegment268(), StringTable.TextSegment269(), StringTable.TextSegment270(), StringTable.TextSegment271(), StringTable.TextSegment272(), StringTable.TextSegment273(), StringTable.TextSegment274(), StringTable.TextSegment275(), StringTable.TextSegment276(), StringTable.TextSegment277(), StringTable.TextSegment278(), StringTable.TextSegment279(), StringTable.TextSegment280(), StringTable.TextSegment281(), StringTable.TextSegment282(), StringTable.TextSegment283(), StringTable.TextSegment284(), StringTable.TextSegment285(), StringTable.TextSegment286(), StringTable.TextSegment287(), StringTable.TextSegment288(), StringTable.TextSegment289(), StringTable.TextSegment290(), StringTable.TextSegment291() };
                        }
                        else
                        {
                            columnname = new string[] { StringTable.TextSegment265(), StringTable.TextSegment266(), StringTable.TextSegment267(), StringTable.TextSegment268(), StringTable.TextSegment269(), StringTable.TextSegment270(), StringTable.TextSegment271(), StringTable.TextSegment272(), StringTable.TextSegment273(), StringTable.TextSegment274(), StringTable.TextSegment275(), StringTable.TextSegment276(), StringTable.TextSegment277(), StringTable.TextSegment278(), StringTable.TextSegment279(), StringTable.TextSegment280(), StringTable.TextSegment281(), StringTable.TextSegment282(), StringTable.TextSegment283(), StringTable.TextSegment284(), StringTable.TextSegment285(), StringTable.TextSegment286(), StringTable.TextSegment287(), StringTable.TextSegment288(), StringTable.TextSegment289(), StringTable.TextSegment290(), StringTable.TextSegment291() };
                        }
                    }
                    else if (reportId == StringTable.TextSegment015() || reportId == StringTable.TextSegment036())
                    {
                        // Six entries for both branches: the first four shared entries plus
                        // TextSegment292 and TextSegment293.
                        if (tableName == StringTable.DecodeAt10334Len28())
                        {
                            columnname = new string[] { StringTable.TextSegment265(), StringTable.TextSegment266(), StringTable.TextSegment267(), StringTable.TextSegment268(), StringTable.TextSegment292(), StringTable.TextSegment293() };
                        }
                        else
                        {
                            columnname = new string[] { StringTable.TextSegment265(), StringTable.TextSegment266(), StringTable.TextSegment267(), StringTable.TextSegment268(), StringTable.TextSegment292(), StringTable.TextSegment293() };
                        }
                    }
                    else if (reportId == StringTable.TextSegment016() || reportId == StringTable.TextSegment041())
                    {
                        if (tableName == StringTable.DecodeAt10334Len28())
                        {
                            columnname = new string[] { StringTable.TextSegment265(), StringTable.TextSegment266(), StringTable.TextSegment267(), StringTable.TextSegment268() };
                        }
                        // This if is not chained to the one above, so it is tested even after the
                        // first test matched, and a match here would replace the earlier list. A
                        // table matching neither test leaves columnname null.
                        if (tableName == StringTable.DecodeAt37604Len24() || tableName == StringTable.DecodeAt16654Len26())
                        {
                            columnname = new string[] { StringTable.TextSegment294(), StringTable.TextSegment295(), StringTable.TextSegment296() };
                        }
                    }
                    else if (reportId == StringTable.TextSegment017() || reportId == StringTable.TextSegment037())
                    {
                        if (tableName == StringTable.DecodeAt10334Len28())
                        {
                            columnname = new string[] { StringTable.TextSegment265(), StringTable.TextSegment266(), StringTable.TextSegment267(), StringTable.TextSegment268() };
                        }
                        else if (tableName == StringTable.DecodeAt31240Len24())
                        {
                            // Twenty entries, TextSegment294 and TextSegment297 through
                            // TextSegment315. Report TextSegment017's table DecodeAt12148Len36
                            // gets a ten-entry subset of them below.
                            columnname = new string[] { StringTable.TextSegment294(), StringTable.TextSegment297(), StringTable.TextSegment298(), StringTable.TextSegment299(), StringTable.TextSegment300(), StringTable.TextSegment301(), StringTable.TextSegment302(), StringTable.TextSegment303(), StringTable.TextSegment304(), StringTable.TextSegment305(), StringTable.TextSegment306(), StringTable.TextSegment307(), StringTable.TextSegment308(), StringTable.TextSegment309(), StringTable.TextSegment310(), StringTable.TextSegment311(), StringTable.TextSegment312(), StringTable.TextSegment313(), StringTable.TextSegment314(), StringTable.TextSegment315() };
                        }
                        else if (tableName == StringTable.DecodeAt12148Len36())
                        {
                            columnname = new string[] { StringTable.TextSegment294(), StringTable.TextSegment300(), StringTable.TextSegment301(), StringTable.TextSegment302(), StringTable.TextSegment303(), StringTable.TextSegment304(), StringTable.TextSegment311(), StringTable.TextSegment312(), StringTable.TextSegment314(), StringTable.TextSegment315() };
                        }
                    }
                    else if (reportId == StringTable.TextSegment018() || reportId == StringTable.TextSegment038())
                    {
                        if (tableName == StringTable.DecodeAt10334Len28())
                        {
                            columnname = new string[] { StringTable.TextSegment265(), StringTable.TextSegment266(), StringTable.TextSegment267(), StringTable.TextSegment268() };
                        }
                        else if (tableName == StringTable.DecodeAt31240Len24() || tableName == StringTable.DecodeAt12148Len36())
                        {
                            columnname = new string[] { StringTable.TextSegment294(), StringTable.TextSegment300(), StringTable.TextSegment301() };
                        }
                    }
                    else if (reportId == StringTable.TextSegment019() || reportId == StringTable.TextSegment039())
                    {
                        if (tableName == StringTable.DecodeAt10334Len28())
                        {
                            columnname = new string[] { StringTable.TextSegment265(), StringTable.TextSegment266(), StringTable.TextSegment267(), StringTable.TextSegment268() };
                        }
                        else if (tableName == StringTable.DecodeAt31240Len24() || tableName == StringTable.DecodeAt12148Len36())
                        {
                            columnname = new string[] { StringTable.TextSegment294(), StringTable.TextSegment302(), StringTable.TextSegment303(), StringTable.TextSegment304() };
                        }
                    }
                    else if (reportId == StringTable.TextSegment020())
                    {
                        if (tableName == StringTable.DecodeAt10334Len28())
                        {
                            columnname = new string[] { StringTable.TextSegment265(), StringTable.TextSegment266(), StringTable.TextSegment267(), StringTable.TextSegment268() };
                        }
                        else if (tableName == StringTable.DecodeAt31240Len24())
                        {
                            columnname = new string[] { StringTable.TextSegment294(), StringTable.TextSegment297(), StringTable.TextSegment298(), StringTable.TextSegment299() };
                        }
                    }
                    else if (reportId == StringTable.TextSegment021())
                    {
                        if (tableName == StringTable.DecodeAt10334Len28())
                        {
                            columnname = new string[] { StringTable.TextSegment265(), StringTable.TextSegment266(), StringTable.TextSegment267(), StringTable.TextSegment268() };
                        }
                        else if (tableName == StringTable.DecodeAt31240Len24())
                        {
                            columnname = new string[] { StringTable.TextSegment294(), StringTable.TextSegment305(), StringTable.TextSegment306(), StringTable.TextSegment307(), StringTable.TextSegment308(), StringTable.TextSegment309(), StringTable.TextSegment310(), StringTable.TextSegment313() };
                        }
                    }
                    else if (reportId == StringTable.TextSegment022())
                    {
                        if (tableName == StringTable.DecodeAt10334Len28())
                        {
                            columnname = new string[] { StringTable.TextSegment265(), StringTable.TextSegment266(), StringTable.TextSegment267(), StringTable.TextSegment268() };
                        }
                        else if (tableName == StringTable.DecodeAt31240Len24())
                        {
                            columnname = new string[] { StringTable.TextSegment294(), StringTable.TextSegment311(), StringTable.TextSegment312(), StringTable.TextSegment314(), StringTable.TextSegment315() };
                        }
                    }
                    else if (reportId == StringTable.TextSegment023())
                    {
                        // TextSegment023 is the report id for which ConsolidateExCheck and
                        // ExecuteFindExpression pick their own fragment forms. Here it lists
                        // columns for DecodeAt8230Len34.
                        if (tableName == StringTable.DecodeAt10334Len28())
                        {
                            columnname = new string[] { StringTable.TextSegment265(), StringTable.TextSegment266(), StringTable.TextSegment267(), StringTable.TextSegment268() };
                        }
                        else if (tableName == StringTable.DecodeAt8230Len34())
                        {
                            columnname = new string[] { StringTable.TextSegment316(), StringTable.TextSegment317(), StringTable.TextSegment318(), StringTable.TextSegment319(), StringTable.TextSegment320(), StringTable.TextSegment321() };
                        }
                    }
                    else if (reportId == StringTable.TextSegment024() || reportId == StringTable.TextSegment040())
                    {
                        // Ids TextSegment024 and TextSegment040 have no list for
                        // DecodeAt10334Len28, so that table, if listed for them, yields null.
                        if (tableName == StringTable.DecodeAt31240Len24() || tableName == StringTable.DecodeAt12148Len36())
                        {
                            columnname = new string[] { StringTable.TextSegment265(), StringTable.TextSegment266(), StringTable.TextSegment294() };
                        }
                    }
                    else if (reportId == StringTable.TextSegment025())
                    {
                        if (tableName == StringTable.DecodeAt31240Len24())
                        {
                            columnname = new string[] { StringTable.TextSegment265(), StringTable.TextSegment266(), StringTable.TextSegment294() };
                        }
                    }
                    else if (reportId == StringTable.TextSegment026())
                    {
                        // Ids TextSegment025, TextSegment026 and TextSegment029 list columns only
                        // for DecodeAt31240Len24. GetFindExceptQuery also gives each of these ids
                        // its own fragment.
                        if (tableName == StringTable.DecodeAt31240Len24())
                        {
                            columnname = new string[] { StringTable.TextSegment265(), StringTable.TextSegment266(), StringTable.TextSegment294(), StringTable.TextSegment305(), StringTable.TextSegment322(), StringTable.TextSegment306(), StringTable.TextSegment307(), StringTable.TextSegment308() };
                        }
                    }
                    else if (reportId == StringTable.TextSegment027())
                    {
                        if (tableName == StringTable.DecodeAt10334Len28())
                        {
                            columnname = new string[] { StringTable.TextSegment265(), StringTable.TextSegment266(), StringTable.TextSegment283(), StringTable.TextSegment267(), StringTable.TextSegment268() };
                        }
                        // This test starts a new if/else-if chain, separate from the test above.
                        // The table-name tests below are therefore made again after
                        // DecodeAt10334Len28 has matched.
                        if (tableName == StringTable.DecodeAt31240Len24())
                        {
                            columnname = new string[] { StringTable.TextSegment294(), StringTable.TextSegment305(), StringTable.TextSegment322(), StringTable.TextSegment306(), StringTable.TextSegment307(), StringTable.TextSegment308() };
                        }
                        else if (tableName == StringTable.DecodeAt10162Len22())
                        {
                            // Eleven entries, TextSegment323 through TextSegment333. Reports
                            // TextSegment032 and TextSegment033 use the same list for their own
                            // tables.
                            columnname = new string[] { StringTable.TextSegment323(), StringTable.TextSegment324(), StringTable.TextSegment325(), StringTable.TextSegment326(), StringTable.TextSegment327(), StringTable.TextSegment328(), StringTable.TextSegment329(), StringTable.TextSegment330(), StringTable.TextSegment331(), StringTable.TextSegment332(), StringTable.TextSegment333() };
                        }
                    }
                    else if (reportId == StringTable.TextSegment028())
                    {
                        if (tableName == StringTable.DecodeAt10334Len28())
                        {
                            columnname = new string[] { StringTable.TextSegment265(), StringTable.TextSegment266(), StringTable.TextSegment283(), StringTable.TextSegment267(), StringTable.TextSegment268() };
                        }
                        else if (tableName == StringTable.DecodeAt90858Len42())
                        {
                            columnname = new string[] { StringTable.TextSegment334(), StringTable.TextSegment335(), StringTable.TextSegment336(), StringTable.TextSegment337() };
                        }
                    }
                    else if (reportId == StringTable.TextSegment029())
                    {
                        if (tableName == StringTable.DecodeAt31240Len24())
                        {
                            columnname = new string[] { StringTable.TextSegment265(), StringTable.TextSegment266(), StringTable.TextSegment283(), StringTable.TextSegment294(), StringTable.TextSegment305(), StringTable.TextSegment322(), StringTable.TextSegment306(), StringTable.TextSegment307(), StringTable.TextSegment308() };
                        }
                    }
                    else if (reportId == StringTable.TextSegment030())
                    {
                        if (tableName == StringTable.DecodeAt10334Len28())
                        {
                            columnname = new string[] { StringTable.TextSegment265(), StringTable.TextSegment266(), StringTable.TextSegment283(), StringTable.TextSegment267(), StringTable.TextSegment268() };
                        }
                        else if (tableName == StringTable.DecodeAt73578Len46())
                        {
                            columnname = new string[] { StringTable.TextSegment334(), StringTable.TextSegment335(), StringTable.TextSegment325(), StringTable.TextSegment338(), StringTable.TextSegment339(), StringTable.TextSegment340(), StringTable.TextSegment341(), StringTable.TextSegment342(), StringTable.TextSegment343() };
                        }
                    }
                    else if (reportId == StringTable.TextSegment031())
                    {
                        if (tableName == StringTable.DecodeAt10334Len28())
                        {
                            columnname = new string[] { StringTable.TextSegment265(), StringTable.TextSegment266(), StringTable.TextSegment283(), StringTable.TextSegment267(), StringTable.TextSegment268() };
                        }
                        else if (tableName == StringTable.DecodeAt250Len46())
                        {
                            columnname = new string[] { StringTable.TextSegment334(), StringTable.TextSegment335(), StringTable.TextSegment344(), StringTable.TextSegment345(), StringTable.TextSegment346(), StringTable.TextSegment347(), StringTable.TextSegment348() };
                        }
                    }
                    else if (reportId == StringTable.TextSegment032())
                    {
                        if (tableName == StringTable.DecodeAt10334Len28())
                        {
                            columnname = new string[] { StringTable.TextSegment265(), StringTable.TextSegment266(), StringTable.TextSegment283(), StringTable.TextSegment267(), StringTable.TextSegment268() };
                        }
                        else if (tableName == StringTable.DecodeAt10162Len22())
                        {
                            columnname = new string[] { StringTable.TextSegment323(), StringTable.TextSegment324(), StringTable.TextSegment325(), StringTable.TextSegment326(), StringTable.TextSegment327(), StringTable.TextSegment328(), StringTable.TextSegment329(), StringTable.TextSegment330(), StringTable.TextSegment331(), StringTable.TextSegment332(), StringTable.TextSegment333() };
                        }
                    }
                    else if (reportId == StringTable.TextSegment033())
                    {
                        if (tableName == StringTable.DecodeAt10334Len28())
                        {
                            // For TextSegment033, table DecodeAt18018Len34 is the same name
                            // ConsolidateExCheck checks before asking GetFindExceptQuery for this
                            // report's date fragment.
                            columnname = new string[] { StringTable.TextSegment265(), StringTable.TextSegment266(), StringTable.TextSegment283(), StringTable.TextSegment267(), StringTable.TextSegment268() };
                        }
                        else if (tableName == StringTable.DecodeAt18018Len34())
                        {
                            columnname = new string[] { StringTable.TextSegment323(), StringTable.TextSegment324(), StringTable.TextSegment325(), StringTable.TextSegment326(), StringTable.TextSegment327(), StringTable.TextSegment328(), StringTable.TextSegment329(), StringTable.TextSegment330(), StringTable.TextSegment331(), StringTable.TextSegment332(), StringTable.TextSegment333() };
                        }
                    }
                    else if (reportId == StringTable.TextSegment043() || reportId == StringTable.TextSegment044() || reportId == StringTable.TextSegment045() || reportId == StringTable.TextSegment046() || reportId == StringTable.TextSegment047() || reportId == StringTable.TextSegment048() || reportId == StringTable.TextSegment049() || reportId == StringTable.TextSegment054() || reportId == StringTable.TextSegment264())
                    {
                        // Nine ids share this branch. Six of its tables get the same
                        // fourteen-entry list, which ends with TextSegment349 like several other
                        // lists in this method.
                        if (tableName == StringTable.DecodeAt10334Len28())
                        {
                            columnname = new string[] { StringTable.TextSegment265(), StringTable.TextSegment266(), StringTable.TextSegment283(), StringTable.TextSegment267(), StringTable.TextSegment268(), StringTable.TextSegment349() };
                        }
                        else if (tableName == StringTable.DecodeAt41998Len24())
                        {
                            columnname = new string[] { StringTable.TextSegment334(), StringTable.TextSegment335(), StringTable.TextSegment350(), StringTable.TextSegment351(), StringTable.TextSegment352(), StringTable.TextSegment353(), StringTable.TextSegment354(), StringTable.TextSegment355(), StringTable.TextSegment356(), StringTable.TextSegment357(), StringTable.TextSegment358(), StringTable.TextSegment359(), StringTable.TextSegment360(), StringTable.TextSegment349() };
                        }
                        else if (tableName == StringTable.DecodeAt3018Len28())
                        {
                            columnname = new string[] { StringTable.TextSegment334(), StringTable.TextSegment335(), StringTable.TextSegment350(), StringTable.TextSegment351(), StringTable.TextSegment352(), StringTable.TextSegment353(), StringTable.TextSegment354(), StringTable.TextSegment355(), StringTable.TextSegment356(), StringTable.TextSegment357(), StringTable.TextSegment358(), StringTable.TextSegment359(), StringTable.TextSegment360(), StringTable.TextSegment349() };
                        }
                        else if (tableName == StringTable.DecodeAt28780Len30())
                        {
                            columnname = new string[] { StringTable.TextSegment334(), StringTable.TextSegment335(), StringTable.TextSegment350(), StringTable.TextSegment351(), StringTable.TextSegment352(), StringTable.TextSegment353(), StringTable.TextSegment354(), StringTable.TextSegment355(), StringTable.TextSegment356(), StringTable.TextSegment357(), StringTable.TextSegment358(), StringTable.TextSegment359(), StringTable.TextSegment360(), StringTable.TextSegment349() };
                        }
                        else if (tableName == StringTable.DecodeAt62006Len24())
                        {
                            columnname = new string[] { StringTable.TextSegment334(), StringTable.TextSegment335(), StringTable.TextSegment350(), StringTable.TextSegment351(), StringTable.TextSegment352(), StringTable.TextSegment353(), StringTable.TextSegment354(), StringTable.TextSegment355(), StringTable.TextSegment356(), StringTable.TextSegment357(), StringTable.TextSegment358(), StringTable.TextSegment359(), StringTable.TextSegment360(), StringTable.TextSegment349() };
                        }
                        else if (tableName == StringTable.DecodeAt21604Len22())
                        {
                            columnname = new string[] { StringTable.TextSegment334(), StringTable.TextSegment335(), StringTable.TextSegment350(), StringTable.TextSegment351(), StringTable.TextSegment352(), StringTable.TextSegment353(), StringTable.TextSegment354(), StringTable.TextSegment355(), StringTable.TextSegment356(), StringTable.TextSegment357(), StringTable.TextSegment358(), StringTable.TextSegment359(), StringTable.TextSegment360(), StringTable.TextSegment349() };
                        }
                        else if (tableName == StringTable.DecodeAt9086Len24())
                        {
                            columnname = new string[] { StringTable.TextSegment334(), StringTable.TextSegment335(), StringTable.TextSegment350(), StringTable.TextSegment351(), StringTable.TextSegment352(), StringTable.TextSegment353(), StringTable.TextSegment354(), StringTable.TextSegment355(), StringTable.TextSegment356(), StringTable.TextSegment357(), StringTable.TextSegment358(), StringTable.TextSegment359(), StringTable.TextSegment360(), StringTable.TextSegment349() };
                        }
                        else if (tableName == StringTable.DecodeAt42596Len30())
                        {
                            columnname = new string[] { StringTable.TextSegment296(), StringTable.TextSegment361(), StringTable.TextSegment326(), StringTable.TextSegment362(), StringTable.TextSegment363(), StringTable.TextSegment364(), StringTable.TextSegment365(), StringTable.TextSegment366(), StringTable.TextSegment367(), StringTable.TextSegment368(), StringTable.TextSegment369(), StringTable.TextSegment370(), StringTable.TextSegment371(), StringTable.TextSegment372(), StringTable.TextSegment349() };
                        }
                        else if (tableName == StringTable.DecodeAt34252Len34())
                        {
                            // The longest list in this method, with twenty-two entries. It mixes
                            // the fourteen-entry list above with TextSegment296, TextSegment373 to
                            // TextSegment378 and TextSegment344.
                            columnname = new string[] { StringTable.TextSegment296(), StringTable.TextSegment334(), StringTable.TextSegment335(), StringTable.TextSegment350(), StringTable.TextSegment351(), StringTable.TextSegment373(), StringTable.TextSegment352(), StringTable.TextSegment374(), StringTable.TextSegment375(), StringTable.TextSegment376(), StringTable.TextSegment353(), StringTable.TextSegment354(), StringTable.TextSegment355(), StringTable.TextSegment344(), StringTable.TextSegment377(), StringTable.TextSegment378(), StringTable.TextSegment356(), StringTable.TextSegment357(), StringTable.TextSegment358(), StringTable.TextSegment359(), StringTable.TextSegment360(), StringTable.TextSegment349() };
                        }
                    }
                }
                else if (reportCategory == StringTable.TextSegment059() || reportCategory == StringTable.LoadString330() || reportCategory == StringTable.TextSegment069() || reportCategory == StringTable.LoadString334())
                {
                    // Categories TextSegment059, LoadString330, TextSegment069 and LoadString334
                    // also belong to ConsolidateExCheck's first group. Most ids here give tables
                    // DecodeAt26490Len48 and DecodeAt15008Len36 the same list.
                    if (reportId == StringTable.TextSegment060() || reportId == StringTable.TextSegment070())
                    {
                        // Two separate if tests follow: the second runs even after the first
                        // matched.
                        if (tableName == StringTable.DecodeAt26490Len48())
                        {
                            columnname = new string[] { StringTable.TextSegment265(), StringTable.TextSegment266(), StringTable.TextSegment294(), StringTable.TextSegment283(), StringTable.TextSegment379(), StringTable.TextSegment380(), StringTable.TextSegment381() };
                        }
                        if (tableName == StringTable.DecodeAt15008Len36())
                        {
                            columnname = new string[] { StringTable.TextSegment265(), StringTable.TextSegment266(), StringTable.TextSegment294(), StringTable.TextSegment283(), StringTable.TextSegment379(), StringTable.TextSegment382(), StringTable.TextSegment383(), StringTable.TextSegment384(), StringTable.TextSegment385(), StringTable.TextSegment386() };
                        }
                    }
                    else if (reportId == StringTable.TextSegment061() || reportId == StringTable.TextSegment071())
                    {
                        if (tableName == StringTable.DecodeAt26490Len48() || tableName == StringTable.DecodeAt15008Len36())
                        {
                            columnname = new string[] { StringTable.TextSegment265(), StringTable.TextSegment266(), StringTable.TextSegment294(), StringTable.TextSegment283(), StringTable.TextSegment292(), StringTable.TextSegment293() };
                        }
                    }
                    else if (reportId == StringTable.TextSegment067() || reportId == StringTable.TextSegment076())
                    {
                        if (tableName == StringTable.DecodeAt8116Len44() || tableName == StringTable.DecodeAt6854Len32())
                        {
                            columnname = new string[] { StringTable.TextSegment265(), StringTable.TextSegment266(), StringTable.TextSegment294(), StringTable.TextSegment295(), StringTable.TextSegment296() };
                        }
                    }
                    else if (reportId == StringTable.TextSegment062() || reportId == StringTable.TextSegment072())
                    {
                        if (tableName == StringTable.DecodeAt26490Len48() || tableName == StringTable.DecodeAt15008Len36())
                        {
                            columnname = new string[] { StringTable.TextSegment265(), StringTable.TextSegment266(), StringTable.TextSegment283(), StringTable.TextSegment294(), StringTable.TextSegment300(), StringTable.TextSegment301(), StringTable.TextSegment302(), StringTable.TextSegment303(), StringTable.TextSegment304() };
                        }
                    }
                    else if (reportId == StringTable.TextSegment063() || reportId == StringTable.TextSegment073())
                    {
                        if (tableName == StringTable.DecodeAt26490Len48() || tableName == StringTable.DecodeAt15008Len36())
                        {
                            columnname = new string[] { StringTable.TextSegment265(), StringTable.TextSegment266(), StringTable.TextSegment294(), StringTable.TextSegment300(), StringTable.TextSegment301() };
                        }
                    }
                    else if (reportId == StringTable.TextSegment064() || reportId == StringTable.TextSegment074())
                    {
                        if (tableName == StringTable.DecodeAt26490Len48() || tableName == StringTable.DecodeAt15008Len36())
                        {
                            columnname = new string[] { StringTable.TextSegment265(), StringTable.TextSegment266(), StringTable.TextSegment294(), StringTable.TextSegment302(), StringTable.TextSegment303(), StringTable.TextSegment304() };
                        }
                    }
                    else if (reportId == StringTable.TextSegment065() || reportId == StringTable.TextSegment075())
                    {
                        if (tableName == StringTable.DecodeAt26490Len48() || tableName == StringTable.DecodeAt15008Len36())
                        {
                            columnname = new string[] { StringTable.TextSegment265(), StringTable.TextSegment266(), StringTable.TextSegment294(), StringTable.TextSegment283() };
                        }
                    }
                    else if (reportId == StringTable.TextSegment068())
                    {
                        // Report TextSegment068 uses a two-entry list for DecodeAt26490Len48 and a
                        // seven-entry list for DecodeAt5922Len46.
                        if (tableName == StringTable.DecodeAt26490Len48())
                        {
                            columnname = new string[] { StringTable.TextSegment265(), StringTable.TextSegment266() };
                        }
                        else if (tableName == StringTable.DecodeAt5922Len46())
                        {
                            columnname = new string[] { StringTable.TextSegment387(), StringTable.TextSegment388(), StringTable.TextSegment267(), StringTable.TextSegment268(), StringTable.TextSegment294(), StringTable.TextSegment283(), StringTable.TextSegment274() };
                        }
                    }
                    else if (reportId == StringTable.TextSegment066())
                    {
                        if (tableName == StringTable.DecodeAt26490Len48())
                        {
                            columnname = new string[] { StringTable.TextSegment265(), StringTable.TextSegment266(), StringTable.TextSegment294(), StringTable.TextSegment283(), StringTable.TextSegment389(), StringTable.TextSegment390() };
                        }
                    }
                }

                // This category test starts a new if chain instead of continuing the else-if
                // above, so it runs even after a first-group category matched. A category string
                // present in both chains would have its first array replaced here.
                if (reportCategory == StringTable.TextSegment077() || reportCategory == StringTable.LoadString332())
                {
                    if (reportId == StringTable.TextSegment078())
                    {
                        if (tableName == StringTable.DecodeAt13514Len38())
                        {
                            columnname = new string[] { StringTable.TextSegment265(), StringTable.TextSegment391(), StringTable.TextSegment392(), StringTable.TextSegment393(), StringTable.TextSegment367(), StringTable.TextSegment394(), StringTable.TextSegment395() };
                        }
                    }
                    else if (reportId == StringTable.TextSegment079())
                    {
                        if (tableName == StringTable.DecodeAt13514Len38())
                        {
                            columnname = new string[] { StringTable.TextSegment265(), StringTable.TextSegment391(), StringTable.TextSegment392(), StringTable.TextSegment393(), StringTable.TextSegment367(), StringTable.TextSegment292(), StringTable.TextSegment293() };
                        }
                    }
                    else if (reportId == StringTable.TextSegment084())
                    {
                        // Report TextSegment084 lists columns for DecodeAt67936Len34 rather than
                        // DecodeAt13514Len38, which most ids of this category use.
                        if (tableName == StringTable.DecodeAt67936Len34())
                        {
                            columnname = new string[] { StringTable.TextSegment265(), StringTable.TextSegment391(), StringTable.TextSegment392(), StringTable.TextSegment367(), StringTable.TextSegment396(), StringTable.TextSegment393() };
                        }
                    }
                    else if (reportId == StringTable.TextSegment085())
                    {
                        if (tableName == StringTable.DecodeAt13514Len38())
                        {
                            columnname = new string[] { StringTable.TextSegment265(), StringTable.TextSegment391(), StringTable.TextSegment392(), StringTable.TextSegment393(), StringTable.TextSegment394() };
                        }
                        // Not chained to the test above, so it runs even after DecodeAt13514Len38
                        // matched.
                        if (tableName == StringTable.DecodeAt3836Len34())
                        {
                            columnname = new string[] { StringTable.TextSegment367(), StringTable.TextSegment368(), StringTable.TextSegment397(), StringTable.TextSegment398(), StringTable.TextSegment399(), StringTable.TextSegment400(), StringTable.TextSegment401() };
                        }
                    }
                    else if (reportId == StringTable.TextSegment080())
                    {
                        if (tableName == StringTable.DecodeAt13514Len38())
                        {
                            columnname = new string[] { StringTable.TextSegment265(), StringTable.TextSegment391(), StringTable.TextSegment392(), StringTable.TextSegment393(), StringTable.TextSegment367(), StringTable.TextSegment402(), StringTable.TextSegment403(), StringTable.TextSegment404(), StringTable.TextSegment405(), StringTable.TextSegment406(), StringTable.TextSegment407(), StringTable.TextSegment408(), StringTable.TextSegment409() };
                        }
                    }
                    else if (reportId == StringTable.TextSegment081())
                    {
                        if (tableName == StringTable.DecodeAt13514Len38())
                        {
                            columnname = new string[] { StringTable.TextSegment265(), StringTable.TextSegment391(), StringTable.TextSegment392(), StringTable.TextSegment393(), StringTable.TextSegment367(), StringTable.TextSegment402(), StringTable.TextSegment403() };
                        }
                    }
                    else if (reportId == StringTable.TextSegment082())
                    {
                        if (tableName == StringTable.DecodeAt13514Len38())
                        {
                            columnname = new string[] { StringTable.TextSegment410(), StringTable.TextSegment391(), StringTable.TextSegment392(), StringTable.TextSegment393(), StringTable.TextSegment367(), StringTable.TextSegment404(), StringTable.TextSegment405(), StringTable.TextSegment304() };
                        }
                    }
                    else if (reportId == StringTable.TextSegment083())
                    {
                        if (tableName == StringTable.DecodeAt13514Len38())
                        {
                            columnname = new string[] { StringTable.TextSegment265(), StringTable.TextSegment391(), StringTable.TextSegment392(), StringTable.TextSegment393(), StringTable.TextSegment367() };
                        }
                    }
                    else if (reportId == StringTable.TextSegment086())
                    {
                        if (tableName == StringTable.DecodeAt13514Len38())
                        {
                            columnname = new string[] { StringTable.TextSegment265(), StringTable.TextSegment391(), StringTable.TextSegment392(), StringTable.TextSegment393() };
                        }
                        // Separate if again: for TextSegment086 both table tests always run.
                        if (tableName == StringTable.DecodeAt66226Len44())
                        {
                            columnname = new string[] { StringTable.TextSegment367(), StringTable.TextSegment368(), StringTable.TextSegment411() };
                        }
                    }
                    else if (reportId == StringTable.TextSegment087() || reportId == StringTable.TextSegment088())
                    {
                        if (tableName == StringTable.DecodeAt13514Len38())
                        {
                            columnname = new string[] { StringTable.TextSegment265(), StringTable.TextSegment391(), StringTable.TextSegment392(), StringTable.TextSegment393() };
                        }
                        else if (tableName == StringTable.DecodeAt4962Len32())
                        {
                            columnname = new string[] { StringTable.TextSegment367(), StringTable.TextSegment368(), StringTable.TextSegment412(), StringTable.TextSegment413(), StringTable.TextSegment325(), StringTable.TextSegment326(), StringTable.TextSegment414(), StringTable.TextSegment415(), StringTable.TextSegment329(), StringTable.TextSegment331(), StringTable.TextSegment332() };
                        }
                    }
                    else if (reportId == StringTable.TextSegment089())
                    {
                        if (tableName == StringTable.DecodeAt13514Len38())
                        {
                            columnname = new string[] { StringTable.TextSegment265(), StringTable.TextSegment391(), StringTable.TextSegment392(), StringTable.TextSegment393(), StringTable.TextSegment367(), StringTable.TextSegment368() };
                        }
                    }
                }
                else if (reportCategory == StringTable.TextSegment090() || reportCategory == StringTable.TextSegment091())
                {
                    // These categories, together with TextSegment096 to TextSegment098 below, form
                    // ConsolidateExCheck's second group, whose query runs once without find
                    // fragments.
                    if (reportId == StringTable.TextSegment092())
                    {
                        if (tableName == StringTable.DecodeAt58146Len40())
                        {
                            columnname = new string[] { StringTable.TextSegment416(), StringTable.TextSegment417(), StringTable.TextSegment418(), StringTable.TextSegment419(), StringTable.TextSegment420() };
                        }
                    }
                    else if (reportId == StringTable.TextSegment093())
                    {
                        if (tableName == StringTable.DecodeAt15070Len36())
                        {
                            columnname = new string[] { StringTable.TextSegment421(), StringTable.TextSegment417(), StringTable.TextSegment422(), StringTable.TextSegment423() };
                        }
                    }
                    else if (reportId == StringTable.TextSegment094())
                    {
                        if (tableName == StringTable.DecodeAt92618Len34())
                        {
                            columnname = new string[] { StringTable.TextSegment421(), StringTable.TextSegment417(), StringTable.TextSegment424(), StringTable.TextSegment425(), StringTable.TextSegment426(), StringTable.GetText001() };
                        }
                    }
                    else if (reportId == StringTable.TextSegment095())
                    {
                        if (tableName == StringTable.DecodeAt35898Len46())
                        {
                            columnname = new string[] { StringTable.GetText002(), StringTable.TextSegment393(), StringTable.GetText003(), StringTable.TextSegment421(), StringTable.TextSegment417(), StringTable.GetText004(), StringTable.GetText005(), StringTable.GetText006(), StringTable.GetText007(), StringTable.GetText008(), StringTable.GetText009() };
                        }
                    }
                }
                else if (reportCategory == StringTable.TextSegment096() || reportCategory == StringTable.TextSegment097() || reportCategory == StringTable.TextSegment098())
                {
                    if (reportId == StringTable.TextSegment099())
                    {
                        if (tableName == StringTable.DecodeAt55440Len50())
                        {
                            columnname = new string[] { StringTable.GetText010(), StringTable.GetText011(), StringTable.GetText012(), StringTable.GetText013(), StringTable.GetText014(), StringTable.GetText015(), StringTable.GetText016(), StringTable.GetText017(), StringTable.GetText018(), StringTable.GetText019(), StringTable.GetText020(), StringTable.GetText021(), StringTable.GetText022(), StringTable.TextSegment349() };
                        }
                    }
                    else if (reportId == StringTable.TextSegment100())
                    {
                        if (tableName == StringTable.DecodeAt22778Len36())
                        {
                            columnname = new string[] { StringTable.TextSegment391(), StringTable.GetText023(), StringTable.GetText024(), StringTable.TextSegment393(), StringTable.TextSegment277(), StringTable.TextSegment273(), StringTable.GetText025(), StringTable.GetText010(), StringTable.GetText011(), StringTable.GetText019(), StringTable.GetText021(), StringTable.GetText026(), StringTable.TextSegment349() };
                        }
                    }
                    else if (reportId == StringTable.TextSegment101())
                    {
                        // For TextSegment101 and TextSegment102 the list is set without checking
                        // the table name, so every table of those reports gets the same columns.
                        columnname = new string[] { StringTable.GetText027(), StringTable.GetText028(), StringTable.GetText029(), StringTable.TextSegment391(), StringTable.GetText023(), StringTable.GetText024(), StringTable.TextSegment393(), StringTable.GetText030(), StringTable.GetText025(), StringTable.GetText026() };
                    }
                    else if (reportId == StringTable.TextSegment102())
                    {
                        columnname = new string[] { StringTable.GetText031(), StringTable.GetText032(), StringTable.GetText027(), StringTable.GetText028(), StringTable.GetText029(), StringTable.GetText033() };
                    }
                }
                else if (reportCategory == StringTable.TextSegment115() || reportCategory == StringTable.GetText034() || reportCategory == StringTable.TextSegment116())
                {
                    // Category GetText034 is accepted here along with TextSegment115 and
                    // TextSegment116.
                    if (reportId == StringTable.TextSegment118() || reportId == StringTable.TextSegment120() || reportId == StringTable.TextSegment119() || reportId == StringTable.TextSegment121())
                    {
                        // Four report ids share one eight-entry list for two tables.
                        if (tableName == StringTable.DecodeAt101856Len58() || tableName == StringTable.DecodeAt18418Len54())
                        {
                            columnname = new string[] { StringTable.GetText035(), StringTable.GetText036(), StringTable.GetText037(), StringTable.GetText038(), StringTable.GetText039(), StringTable.GetText040(), StringTable.GetText041(), StringTable.TextSegment349() };
                        }
                    }
                    else if (reportId == StringTable.TextSegment122() || reportId == StringTable.LoadString012())
                    {
                        // LoadString012 and LoadString013 are the ids ConsolidateExCheck sends
                        // down the single sender query on DBType 1. Their lists here do not depend
                        // on the table name.
                        columnname = new string[] { StringTable.GetText042(), StringTable.GetText043(), StringTable.GetText044(), StringTable.GetText045(), StringTable.TextSegment349() };
                    }
                    else if (reportId == StringTable.TextSegment123() || reportId == StringTable.LoadString013())
                    {
                        columnname = new string[] { StringTable.GetText042(), StringTable.GetText043(), StringTable.GetText044(), StringTable.GetText038(), StringTable.TextSegment296(), StringTable.TextSegment317(), StringTable.GetText046(), StringTable.TextSegment349() };
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and the method still returns, giving null unless a list
                // was assigned before the failure.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(StringTable.TextSegment218(), StringTable.GetText047(), ex.Message);
            }
            return columnname;
        }


        /// <summary>
        /// to get query for inactive users find expression and column name
        /// </summary>
        /// <param name="reportId"></param>
        /// <returns></returns>
        private string GetFindExceptQuery(string reportId)
        {
            // Returns the extra find text for a report id, or an empty string when the id is not
            // listed. ConsolidateExCheck appends the text only when it is non-empty.
            string query = string.Empty;

            // Five ids from different report groups share fragment TextSegment259.
            if (reportId == StringTable.TextSegment024() || reportId == StringTable.TextSegment040() || reportId == StringTable.TextSegment065() || reportId == StringTable.TextSegment075() || reportId == StringTable.TextSegment083())
            {
                query = StringTable.TextSegment259();
            }
            else if (reportId == StringTable.TextSegment025())
            {
                query = StringTable.TextSegment260();
            }
            else if (reportId == StringTable.TextSegment026())
            {
                query = StringTable.TextSegment261();
            }
            else if (reportId == StringTable.TextSegment029())
            {
                query = StringTable.TextSegment262();
            }
            else if (reportId == StringTable.TextSegment033())
            {
                // The cutoff is DateTime.Now minus MainUI.InactiveDays days, cut to midnight by
                // .Date. With InactiveDays 30 it is the start of the day thirty days before today;
                // a negative value moves it into the future.
                DateTime inactiveDate = DateTime.Now.AddDays(-MainUI.InactiveDays).Date;
                // The cutoff is written in the LoadString370 format and passed to the
                // TextSegment263 template as argument {0}.
                query = string.Format(StringTable.TextSegment263(), inactiveDate.ToString(StringTable.LoadString370()));
            }

            // Ids not listed above return an empty string.
            return query;

        }

        private static string EscapeSqlValue(string value)
        {
            // Doubles every single quote so the value can sit inside a single-quoted SQL literal:
            // "it's" becomes "it''s". Null is returned as null, and string concatenation by the
            // callers then treats it as empty.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Runs the find query once per recipient with a recipient condition appended, and loads
        /// each result into dgvExchangeReports. The first recipient with rows runs ConsQuery; later
        /// ones run TextSegment215 + ConsolidateTable + TextSegment216 + Query. ConsQuery and
        /// ConsolidateTable must be set by ConsolidateExCheck first.
        /// </summary>
        private void ExecuteFindExpression(string findexp, SqlConnection cons, OleDbConnection oconn, SQLiteConnection sconn, short DatabaseTypeValue)
        {
            string transporterid = string.Empty;
            string sender = string.Empty;
            string split = string.Empty;

            SqlDataReader reader = null;
            SQLiteDataReader SLiteReader = null;
            string Query = string.Empty;
            // slNo on the OleDb path rises only after ExecuteQuery succeeds, so a failed first
            // copy makes the next hit try ConsQuery again. initialCount on the other paths rises
            // before the copy runs, so a failed first copy there is not retried.
            int initialCount = 0;
            int slNo = 1;
            try
            {
                // A null collection is logged with fixed messages, and the method returns before
                // any query runs.
                if (Valuestore.RecipientCollection == null)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(StringTable.TextSegment218(), StringTable.TextSegment247(), StringTable.TextSegment248());
                    return;
                }
                foreach (KeyValuePair<string, string[]> Recipient in Valuestore.RecipientCollection)
                {
                    sender = Recipient.Key;

                    string[] Values = Recipient.Value;
                    // transporterid and split are declared outside the loop, so a recipient with
                    // an empty array keeps the previous recipient's values. Arrays shorter than
                    // four elements, or five in the shifted case, throw, and the outer catch then
                    // ends the whole loop.
                    if (Values.Length != 0)
                    {

                        if (Valuestore.ReportCategory == StringTable.LoadString326())
                        {
                            // For category LoadString326, when element 3 contains both markers,
                            // the fields are read one position later: element 3 is the transporter
                            // id and element 4 the split value. Otherwise elements 2 and 3 are
                            // used, as in every other category.
                            if (Values[3].Contains(StringTable.TextSegment249()) && Values[3].Contains(StringTable.TextSegment250()))
                            {
                                transporterid = Values[3];
                                split = Values[4];
                            }
                            else
                            {
                                transporterid = Values[2];
                                split = Values[3];
                            }
                        }
                        else
                        {
                            transporterid = Values[2];
                            split = Values[3];
                        }
                    }

                    // Without a transporter id, Query keeps its previous value (empty for the
                    // first recipient) unless the report-name branch below sets it.
                    if (!string.IsNullOrEmpty(transporterid))
                    {
                        Query = string.Empty;
                        // When findexp lacks the TextSegment251 marker, the same condition is
                        // appended to Query and to ConsQuery: TextSegment252 for category
                        // TextSegment115, TextSegment253 otherwise. ConsQuery grows on every such
                        // pass, so when it first runs it carries the conditions of every recipient
                        // processed so far.
                        if (!findexp.ToString().Contains(StringTable.TextSegment251()))
                        {
                            if (Valuestore.ReportCategory == StringTable.TextSegment115())
                            {
                                Query = findexp + StringTable.TextSegment252() + EscapeSqlValue(transporterid) + StringTable.ValueTerminator();
                                ConsQuery = ConsQuery + StringTable.TextSegment252() + EscapeSqlValue(transporterid) + StringTable.ValueTerminator();
                            }
                            else
                            {
                                Query = findexp + StringTable.TextSegment253() + EscapeSqlValue(transporterid) + StringTable.ValueTerminator();
                                ConsQuery = ConsQuery + StringTable.TextSegment253() + EscapeSqlValue(transporterid) + StringTable.ValueTerminator();
                            }
                        }
                        else
                        {
                            // With the marker present, report TextSegment023 filters on the split
                            // value and other reports on the transporter id. ConsQuery is not
                            // extended in this branch.
                            if (Valuestore.ReportId == StringTable.TextSegment023())
                            {
                                Query = findexp + StringTable.TextSegment254() + EscapeSqlValue(split) + StringTable.ValueTerminator();
                            }
                            else
                            {
                                Query = findexp + StringTable.TextSegment255() + EscapeSqlValue(transporterid) + StringTable.ValueTerminator();
                            }
                        }
                    }

                    // For two report names, the sender condition replaces any Query built from the
                    // transporter id. TextSegment256 or TextSegment257 is chosen by the same
                    // marker test.
                    if (Valuestore.ReportName == StringTable.FourthReportName() || Valuestore.ReportName == StringTable.FifthReportName())
                    {
                        if (!findexp.ToString().Contains(StringTable.TextSegment251()))
                        {
                            Query = findexp + StringTable.TextSegment256() + EscapeSqlValue(sender) + StringTable.ValueTerminator();
                        }
                        else
                        {
                            Query = findexp + StringTable.TextSegment257() + EscapeSqlValue(sender) + StringTable.ValueTerminator();
                        }
                    }

                    // DBType 0 reads through OleDb, 1 through SqlClient, and any other value
                    // through SQLite. The copy statements always pass the sqliteConn field,
                    // alongside the connections given as arguments.
                    if (DatabaseTypeValue == 0)
                    {
                        OleDbDataReader dataReader = null;

                        // Each OleDb query waits 500 ms first, so 20 recipients add ten seconds
                        // before their results arrive.
                        Thread.Sleep(500);
                        dataReader = Common.OpenOleDataReaderWithQuery(Query, oconn, true, "");

                        if (dataReader != null)
                        {
                            if (dataReader.HasRows)
                            {
                                try
                                {
                                    string query;
                                    // The first successful hit runs ConsQuery; later hits send
                                    // this recipient's Query into ConsolidateTable. A failed copy
                                    // is logged here, and the recipient's rows are still loaded
                                    // below.
                                    if (slNo == 1)
                                    {
                                        query = ConsQuery;
                                    }
                                    else
                                    {
                                        query = StringTable.TextSegment215() + ConsolidateTable + StringTable.TextSegment216() + Query;
                                    }
                                    // Common.ExecuteQuery receives all three connections plus
                                    // Valuestore.DBType, so it is not limited to the OleDb
                                    // connection this read used.
                                    Common.ExecuteQuery(query, cons, oconn, sqliteConn, Valuestore.DBType, StringTable.TextSegment258());
                                    slNo = slNo + 1;
                                }
                                catch (Exception ex)
                                {
                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(StringTable.TextSegment218(), StringTable.TextSegment247(), ex.Message);
                                }
                            }
                            // Load runs even when the reader has no rows; then it can add the
                            // result's columns without rows. DataTable.Load also merges rows by
                            // primary key when dgvExchangeReports has one.
                            dgvExchangeReports.Load(dataReader);
                            dataReader.Close();
                        }
                    }
                    else if (DatabaseTypeValue == 1)
                    {
                        // A null reader skips this recipient; a query that fails inside
                        // OpenDataReaderWithQuery without returning null throws to the outer
                        // catch.
                        reader = Common.OpenDataReaderWithQuery(Query, cons, "");
                        if (reader != null)
                        {
                            if (reader.HasRows)
                            {
                                string query;
                                // The pre-increment makes this test true only for the first reader
                                // with rows in this call.
                                if (++initialCount == 1)
                                {
                                    query = ConsQuery;
                                }
                                else
                                {
                                    query = StringTable.TextSegment215() + ConsolidateTable + StringTable.TextSegment216() + Query;
                                }
                                Common.ExecuteQuery(query, cons, oconn, sqliteConn, Valuestore.DBType, StringTable.TextSegment258());
                            }
                            // Rows are loaded for every recipient whose reader opened, whether or
                            // not the copy ran.
                            dgvExchangeReports.Load(reader);
                            reader.Close();
                        }
                    }
                    else
                    {
                        // Any DBType other than 0 or 1 ends up here, reading through the
                        // sqliteConn field rather than the sconn argument.
                        SLiteReader = Common.OpenLiteDataReaderWithQuery(Query, sqliteConn, "");
                        if (SLiteReader != null)
                        {
                            if (SLiteReader.HasRows)
                            {
                                string query;
                                if (++initialCount == 1)
                                {
                                    query = ConsQuery;
                                }
                                else
                                {
                                    query = StringTable.TextSegment215() + ConsolidateTable + StringTable.TextSegment216() + Query;
                                }
                                Common.ExecuteQuery(query, cons, oconn, sqliteConn, Valuestore.DBType, StringTable.TextSegment258());
                            }
                            dgvExchangeReports.Load(SLiteReader);
                            SLiteReader.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception stops the remaining recipients. Rows loaded for earlier recipients
                // stay in dgvExchangeReports.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(StringTable.TextSegment218(), StringTable.TextSegment247(), ex.Message);
            }
        }

        /// <summary>
        /// to integrate exchange reports
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="transporterID"></param>
        /// <param name="Senders"></param>
        private void ConsolidateQuery(string tableName, string transporterID, string Senders)
        {
            // For one table and one recipient, fetches the table into MainTable and writes it into
            // dgvExchangeReports. Each row written starts with a recipient label in cell 0 and a
            // table label in cell 1. Only categories TextSegment115 and TextSegment116 write rows;
            // other categories just open the connection when needed and return.
            try
            {
                string selectDatabaseName = Common.GetReportDataBaseName(Valuestore.TenantName, "");
                // Connections are opened again when any of the three fields is null. The
                // Consolidate*Exchange methods close the connection they used, but
                // DataAdapter.Fill reopens a closed connection on the next call.
                if (connection == null || oledbconn == null || sqliteConn == null)
                {
                    Common.OpenSQLConnection(Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication, selectDatabaseName, out connection, out oledbconn, out sqliteConn, Valuestore.DBType, "", Valuestore.accessdblocation);
                }

                string commandQuery = string.Empty;

                // Every ValueTerminator in the transporter id is replaced by LoadString349 before
                // the id is formatted into the texts and labels below.
                if (transporterID.ToString().Contains(StringTable.ValueTerminator()))
                {
                    transporterID = transporterID.ToString().Replace(StringTable.ValueTerminator(), StringTable.LoadString349());
                }
                if (Valuestore.ReportCategory == StringTable.TextSegment115() || Valuestore.ReportCategory == StringTable.TextSegment116())
                {
                    //Create new row based on number of columns
                    MainTable = new DataTable();

                    // This row is replaced before any cell is set, once MainTable has been filled.
                    DataRow newRow = dgvExchangeReports.NewRow();

                    string slno = string.Empty;
                    List<string> columnNames;
                    // Each known table ensures a run of numbered columns, TextSegment232 + 1..N,
                    // adding only the missing ones. N is 8 for most tables and 7, 9 or 13 for the
                    // others. The grid keeps the widest run seen: after a 9-column table, an
                    // 8-column table leaves column 9 empty.
                    const int nvalue = 8;
                    if (tableName == StringTable.DecodeAt96298Len52())
                    {
                        slno = StringTable.TextSegment130();
                        for (int i = 1; i <= nvalue; i++)
                        {
                            string colname = StringTable.TextSegment232() + i.ToString();
                            if (!dgvExchangeReports.Columns.Contains(colname))
                            {
                                dgvExchangeReports.Columns.Add(colname, Type.GetType(StringTable.LoadString348()));
                            }
                        }
                        // Each known table also picks its table label and builds its filter text
                        // from the escaped sender placed before ValueTerminator.
                        commandQuery = string.Format(StringTable.TextSegment233() + EscapeSqlValue(Senders) + StringTable.ValueTerminator());
                    }

                    else if (tableName == StringTable.DecodeAt23698Len60())
                    {
                        slno = StringTable.TextSegment234();
                        for (int i = 1; i <= nvalue; i++)
                        {
                            string colname = StringTable.TextSegment232() + i.ToString();
                            if (!dgvExchangeReports.Columns.Contains(colname))
                            {
                                dgvExchangeReports.Columns.Add(colname, Type.GetType(StringTable.LoadString348()));
                            }
                        }
                        commandQuery = string.Format(StringTable.TextSegment233() + EscapeSqlValue(Senders) + StringTable.ValueTerminator());
                    }
                    else if (tableName == StringTable.DecodeAt64940Len52())
                    {
                        slno = StringTable.TextSegment235();
                        for (int i = 1; i <= 7; i++)
                        {
                            string colname = StringTable.TextSegment232() + i.ToString();
                            if (!dgvExchangeReports.Columns.Contains(colname))
                            {
                                dgvExchangeReports.Columns.Add(colname, Type.GetType(StringTable.LoadString348()));
                            }
                        }
                        commandQuery = string.Format(StringTable.TextSegment233() + EscapeSqlValue(Senders) + StringTable.ValueTerminator());
                    }
                    else if (tableName == StringTable.DecodeAt3146Len46())
                    {
                        slno = StringTable.TextSegment236();
                        for (int i = 1; i <= nvalue; i++)
                        {
                            string colname = StringTable.TextSegment232() + i.ToString();
                            if (!dgvExchangeReports.Columns.Contains(colname))
                            {
                                dgvExchangeReports.Columns.Add(colname, Type.GetType(StringTable.LoadString348()));
                            }
                        }
                        commandQuery = string.Format(StringTable.TextSegment237() + EscapeSqlValue(Senders) + StringTable.ValueTerminator());
                    }
                    else if (tableName == StringTable.DecodeAt21024Len58())
                    {
                        slno = StringTable.TextSegment238();
                        for (int i = 1; i <= nvalue; i++)
                        {
                            string colname = StringTable.TextSegment232() + i.ToString();
                            if (!dgvExchangeReports.Columns.Contains(colname))
                            {
                                dgvExchangeReports.Columns.Add(colname, Type.GetType(StringTable.LoadString348()));
                            }
                        }
                        commandQuery = string.Format(StringTable.TextSegment237() + EscapeSqlValue(Senders) + StringTable.ValueTerminator());
                    }
                    else if (tableName == StringTable.DecodeAt80462Len56())
                    {
                        slno = StringTable.TextSegment239();
                        for (int i = 1; i <= nvalue; i++)
                        {
                            string colname = StringTable.TextSegment232() + i.ToString();
                            if (!dgvExchangeReports.Columns.Contains(colname))
                            {
                                dgvExchangeReports.Columns.Add(colname, Type.GetType(StringTable.LoadString348()));
                            }
                        }
                        commandQuery = string.Format(StringTable.TextSegment240() + EscapeSqlValue(Senders) + StringTable.ValueTerminator());
                    }
                    else if (tableName == StringTable.DecodeAt24994Len56())
                    {
                        slno = StringTable.TextSegment241();
                        for (int i = 1; i <= 9; i++)
                        {
                            string colname = StringTable.TextSegment232() + i.ToString();
                            if (!dgvExchangeReports.Columns.Contains(colname))
                            {
                                dgvExchangeReports.Columns.Add(colname, Type.GetType(StringTable.LoadString348()));
                            }
                        }
                        commandQuery = string.Format(StringTable.TextSegment233() + EscapeSqlValue(Senders) + StringTable.ValueTerminator());
                    }
                    else if (tableName == StringTable.LoadString337())
                    {
                        // Table LoadString337 widens the grid to 13 numbered columns but builds no
                        // filter text, so commandQuery stays empty for it.
                        slno = StringTable.TextSegment131();
                        for (int i = 1; i <= 13; i++)
                        {
                            string colname = StringTable.TextSegment232() + i.ToString();
                            if (!dgvExchangeReports.Columns.Contains(colname))
                            {
                                dgvExchangeReports.Columns.Add(colname, Type.GetType(StringTable.LoadString348()));
                            }
                        }
                    }
                    // The fill method is chosen by DBType. With any other value MainTable stays
                    // empty, and the header and placeholder rows below are written.
                    if (Valuestore.DBType == 0)
                    {
                        ConsolidateOleExchange(tableName, oledbconn, transporterID, Senders, commandQuery, ref MainTable);
                    }
                    else if (Valuestore.DBType == 1)
                    {
                        ConsolidateExchange(tableName, connection, transporterID, Senders, commandQuery, ref MainTable);
                    }
                    else if (Valuestore.DBType == 2)
                    {
                        ConsolidateLiteExchange(tableName, sqliteConn, transporterID, Senders, commandQuery, ref MainTable);
                    }

                    // columnNames lists names to skip when the header row is written for report
                    // TextSegment128. The other two report names fill the list but copy every
                    // column.
                    columnNames = new List<string>();

                    if (Valuestore.ReportName == StringTable.ThirdReportName())
                    {
                        columnNames.AddRange(new[] { StringTable.PrimaryKeyColumn(), StringTable.TextSegment242(), StringTable.TextSegment243(), StringTable.TextSegment244() });
                    }
                    else if (Valuestore.ReportName == StringTable.SecondReportName())
                    {
                        columnNames.AddRange(new[] { StringTable.LoadString290(), StringTable.PrimaryKeyColumn(), StringTable.TextSegment242(), StringTable.TextSegment243(), StringTable.TextSegment244() });
                    }
                    else if (Valuestore.ReportName == StringTable.TextSegment128())
                    {
                        columnNames.AddRange(new[] { StringTable.PrimaryKeyColumn(), StringTable.TextSegment242() });
                    }

                    // The recipient label is TextSegment220 with the transporter id as {0} and the
                    // unescaped sender as {1}. It fills cell 0 of every row written for this
                    // table.
                    commandQuery = string.Format(StringTable.TextSegment220(), transporterID, Senders);
                    newRow = dgvExchangeReports.NewRow();

                    // The header row writes MainTable's column names from cell 2 on, so the grid
                    // needs at least MainTable.Columns.Count + 2 columns. With only eight numbered
                    // columns, a table of up to six columns fits; a wider one throws
                    // IndexOutOfRangeException, which the catch logs after any rows already added.
                    if (MainTable.Rows.Count > 0)
                    {
                        // Column names are taken in MainTable's order, so header cells and data
                        // cells line up.
                        string[] columns = MainTable.Columns.Cast<DataColumn>().Select(r => r.ColumnName).ToArray();
                        int m = 0;
                        newRow[0] = commandQuery;
                        newRow[1] = slno;
                        if (Valuestore.ReportName == StringTable.ThirdReportName() || Valuestore.ReportName == StringTable.SecondReportName())
                        {
                            int j = 2;
                            m = 0;
                            for (; m < MainTable.Columns.Count; m++)
                            {
                                newRow[j] = columns[m];
                                j++;
                            }
                        }
                        else if (Valuestore.ReportName == StringTable.TextSegment128())
                        {
                            // For report TextSegment128, cells 2 to Columns.Count - 1 are
                            // considered, two fewer than the table has columns. m moves on only
                            // after a name is written, so names found in columnNames are not
                            // written.
                            for (int j = 2; j < MainTable.Columns.Count; j++)
                            {
                                if (!columnNames.Contains(columns[m]))
                                {
                                    newRow[j] = columns[m];
                                    m++;
                                }
                            }
                        }

                        // The header row goes in before the data rows, so each table's block in
                        // the grid starts with its column names.
                        dgvExchangeReports.Rows.Add(newRow);

                        if (Valuestore.ReportName == StringTable.ThirdReportName() || Valuestore.ReportName == StringTable.SecondReportName())
                        {
                            // Each data row copies every item of the source row into cells 2
                            // onward, in source column order.
                            foreach (DataRow dr in MainTable.Rows)
                            {
                                int count = 0;
                                newRow = dgvExchangeReports.NewRow();
                                newRow[0] = commandQuery;
                                newRow[1] = slno;

                                int j = 2;
                                count = 0;
                                for (; count < MainTable.Columns.Count; count++)
                                {
                                    newRow[j] = dr.ItemArray[count];
                                    j++;
                                }
                                dgvExchangeReports.Rows.Add(newRow);
                            }
                        }
                        else if (Valuestore.ReportName == StringTable.TextSegment128())
                        {
                            foreach (DataRow dr in MainTable.Rows)
                            {
                                int count = 0;
                                newRow = dgvExchangeReports.NewRow();
                                newRow[0] = commandQuery;
                                newRow[1] = slno;
                                // For TextSegment128, source items 0 to Columns.Count - 3 go into
                                // cells 2 to Columns.Count - 1. With six source columns, items 0
                                // to 3 fill cells 2 to 5, and the last two items are not copied.
                                for (int j = 2; j < MainTable.Columns.Count; j++)
                                {
                                    newRow[j] = dr.ItemArray[count];
                                    count++;
                                }
                                dgvExchangeReports.Rows.Add(newRow);
                            }
                        }
                    }
                    else
                    {
                        // to fill data table with no Rows
                        string[] columnsTrans = MainTable.Columns.Cast<DataColumn>().Select(x => x.ColumnName).ToArray();
                        // With no rows fetched, a header is still written from MainTable's
                        // columns, which may be none if the fill failed. The table therefore still
                        // appears in the grid without data.
                        int j = 0;
                        newRow[0] = commandQuery;
                        newRow[1] = slno;
                        if (Valuestore.ReportName == StringTable.ThirdReportName() || Valuestore.ReportName == StringTable.SecondReportName())
                        {
                            int p = 2;
                            j = 0;
                            for (; j < MainTable.Columns.Count; j++)
                            {
                                newRow[p] = columnsTrans[j];
                                p++;
                            }
                        }
                        else if (Valuestore.ReportName == StringTable.TextSegment128())
                        {
                            for (int p = 2; p < MainTable.Columns.Count; p++)
                            {
                                if (!columnNames.Contains(columnsTrans[j]))
                                {
                                    newRow[p] = columnsTrans[j];
                                    j++;
                                }
                            }
                        }
                        dgvExchangeReports.Rows.Add(newRow);

                        // to show period data row with empty values
                        j = 0;
                        // Placeholder row: cell 2 gets the transporter id and each further cell
                        // TextSegment245, across as many cells as the header. For TextSegment128
                        // the loop covers cells 2 to Columns.Count - 1, so with two or fewer
                        // columns only the labels are set.
                        newRow = dgvExchangeReports.NewRow();
                        newRow[0] = commandQuery;
                        newRow[1] = slno;
                        if (Valuestore.ReportName == StringTable.ThirdReportName() || Valuestore.ReportName == StringTable.SecondReportName())
                        {
                            int p = 2;
                            j = 0;
                            for (; j < MainTable.Columns.Count; j++)
                            {
                                if (p == 2)
                                {
                                    newRow[p] = transporterID;
                                }
                                else
                                {
                                    newRow[p] = StringTable.TextSegment245();
                                }
                                p++;
                            }
                        }
                        else if (Valuestore.ReportName == StringTable.TextSegment128())
                        {
                            for (int p = 2; p < MainTable.Columns.Count; p++)
                            {
                                if (p == 2)
                                {
                                    newRow[p] = transporterID;
                                }
                                else
                                {
                                    newRow[p] = StringTable.TextSegment245();
                                }
                            }
                        }
                        // Exactly two rows are added when the fetch returned nothing: the header
                        // and the placeholder.
                        dgvExchangeReports.Rows.Add(newRow);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged, and rows already added for this table remain in the grid.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(StringTable.TextSegment218(), StringTable.TextSegment246(), ex.Message);
            }
        }

        private void ConsolidateExchange(string tableName, SqlConnection cons, string transporterID, string emailAdd, string query, ref DataTable dt)
        {
            // SqlClient fill used by ConsolidateQuery: builds the command text from the report
            // name, fills dt (which is MainTable) and closes the connection. The SQLite and OleDb
            // versions below follow the same steps with their own templates.
            try
            {
                string commandQuery = string.Empty;
                // An empty transporter id, or a report name matching none of the three, leaves
                // commandQuery empty. Fill then fails on the empty command text, and the error is
                // logged with dt unchanged.
                if (transporterID != "")
                {
                    if (Valuestore.ReportName == StringTable.ThirdReportName())
                    {
                        // For the third report name, the transporter id is first combined with the
                        // escaped address through TextSegment220 and then wrapped by
                        // TextSegment221. The result goes into TextSegment231 as {1}, with the
                        // table name as {0}. The caller's query argument is not used on this path.
                        transporterID = string.Format(StringTable.TextSegment220(), transporterID, EscapeSqlValue(emailAdd));
                        query = string.Format(StringTable.TextSegment221(), transporterID);
                        commandQuery = string.Format(StringTable.TextSegment231(), tableName, query);
                    }
                    else if (Valuestore.ReportName == StringTable.SecondReportName())
                    {
                        // Second report name: the filter is the escaped address between
                        // TextSegment223 and ValueTerminator, placed into TextSegment224 with the
                        // table name.
                        query = string.Format(StringTable.TextSegment223() + EscapeSqlValue(emailAdd) + StringTable.ValueTerminator());
                        commandQuery = string.Format(StringTable.TextSegment224(), tableName, query);
                    }
                    else if (Valuestore.ReportName == StringTable.TextSegment128())
                    {
                        // Report TextSegment128 uses the filter text ConsolidateQuery built for
                        // this table, which already holds the escaped sender.
                        commandQuery = string.Format(StringTable.TextSegment225(), tableName, query);
                    }
                }

                // CommandTimeout 0 lets the command run with no time limit. Fill appends rows to
                // dt and creates dt's columns when it has none.
                SqlDataAdapter selectConfigAdapter = new SqlDataAdapter(new SqlCommand(commandQuery, cons) { CommandTimeout = 0 });
                selectConfigAdapter.Fill(dt);
                // The connection is closed after every fill. Fill opens a closed connection
                // itself, so the next table's fill still works.
                cons.Close();
                selectConfigAdapter.Dispose();
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(StringTable.TextSegment218(), StringTable.TextSegment230(), ex.Message);
            }
        }

        private void ConsolidateLiteExchange(string tableName, SQLiteConnection cons, string transporterID, string emailAdd, string query, ref DataTable dt)
        {
            // SQLite counterpart of ConsolidateExchange. It uses templates TextSegment227,
            // TextSegment228 and TextSegment229 in place of the SqlClient ones, and an empty
            // command text fails and is logged in the same way.
            try
            {
                string commandQuery = string.Empty;
                if (transporterID != "")
                {
                    if (Valuestore.ReportName == StringTable.ThirdReportName())
                    {
                        transporterID = string.Format(StringTable.TextSegment220(), transporterID, EscapeSqlValue(emailAdd));
                        query = string.Format(StringTable.TextSegment221(), transporterID);
                        commandQuery = string.Format(StringTable.TextSegment227(), tableName, query);
                    }
                    else if (Valuestore.ReportName == StringTable.SecondReportName())
                    {
                        query = string.Format(StringTable.TextSegment223() + EscapeSqlValue(emailAdd) + StringTable.ValueTerminator());
                        commandQuery = string.Format(StringTable.TextSegment228(), tableName, query);
                    }
                    else if (Valuestore.ReportName == StringTable.TextSegment128())
                    {
                        commandQuery = string.Format(StringTable.TextSegment229(), tableName, query);
                    }
                }
                // The connection used is the one passed in, which ConsolidateQuery supplies from
                // the sqliteConn field.
                SQLiteDataAdapter selectConfigAdapter = new SQLiteDataAdapter(new SQLiteCommand(commandQuery, cons) { CommandTimeout = 0 });
                selectConfigAdapter.Fill(dt);
                cons.Close();
                selectConfigAdapter.Dispose();
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(StringTable.TextSegment218(), StringTable.TextSegment230(), ex.Message);
            }
        }

        private void ConsolidateOleExchange(string tableName, OleDbConnection cons, string transporterID, string emailAdd, string query, ref DataTable dt)
        {
            // OleDb counterpart. It shares TextSegment224 and TextSegment225 with the SqlClient
            // version, uses TextSegment222 for the third report name, and logs failures with
            // TextSegment226.
            try
            {
                string commandQuery = string.Empty;
                if (transporterID != "")
                {
                    if (Valuestore.ReportName == StringTable.ThirdReportName())
                    {
                        transporterID = string.Format(StringTable.TextSegment220(), transporterID, EscapeSqlValue(emailAdd));
                        query = string.Format(StringTable.TextSegment221(), transporterID);
                        commandQuery = string.Format(StringTable.TextSegment222(), tableName, query);
                    }
                    else if (Valuestore.ReportName == StringTable.SecondReportName())
                    {
                        query = string.Format(StringTable.TextSegment223() + EscapeSqlValue(emailAdd) + StringTable.ValueTerminator());
                        commandQuery = string.Format(StringTable.TextSegment224(), tableName, query);
                    }
                    else if (Valuestore.ReportName == StringTable.TextSegment128())
                    {
                        commandQuery = string.Format(StringTable.TextSegment225(), tableName, query);
                    }
                }
                // The OleDb fill also appends to dt and is followed by closing the connection, as
                // in the other two versions.
                OleDbDataAdapter selectConfigAdapter = new OleDbDataAdapter(new OleDbCommand(commandQuery, cons) { CommandTimeout = 0 });
                selectConfigAdapter.Fill(dt);
                cons.Close();
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(StringTable.TextSegment218(), StringTable.TextSegment226(), ex.Message);
            }
        }


        private void ExecuteSenderQuery(string query)
        {
            // Runs the combined sender query built in ConsolidateExCheck once, loads its rows into
            // dgvExchangeReports and, when it returns rows, runs ConsQuery. The counters start
            // fresh on each call, so within one call the ConsQuery branch is the one taken.
            try
            {
                SqlDataReader dataReaders = null;
                OleDbDataReader dataReaderOle = null;
                SQLiteDataReader dataReadLite = null;
                int initialCount = 0;
                int slNo = 1;
                // Only the reader matching DBType is opened. With any other value nothing is read
                // and the method returns without loading.
                if (Valuestore.DBType == 1)
                {
                    dataReaders = Common.OpenDataReaderWithQuery(query, connection, "");
                }
                else if (Valuestore.DBType == 0)
                {
                    dataReaderOle = Common.OpenOleDataReaderWithQuery(query, oledbconn, true, "");
                }
                else if (Valuestore.DBType == 2)
                {
                    dataReadLite = Common.OpenLiteDataReaderWithQuery(query, sqliteConn, "");
                }
                if (Valuestore.DBType == 1)
                {
                    if (dataReaders != null)
                    {
                        // The first SqlClient reader only shows that the query opens. It is closed
                        // and the query runs again, and the second reader is the one tested and
                        // loaded. The SQLite path below does the same.
                        dataReaders.Close();
                        dataReaders = Common.OpenDataReaderWithQuery(query, connection, "");
                        if (dataReaders != null)
                        {
                            if (dataReaders.HasRows)
                            {
                                string query1;
                                if (++initialCount == 1)
                                {
                                    query1 = ConsQuery;
                                }
                                else
                                {
                                    query1 = StringTable.TextSegment215() + ConsolidateTable + StringTable.TextSegment216() + query;
                                }
                                // The copy runs before the reader is loaded, so a copy that throws
                                // sends control to the outer catch and this result is not loaded.
                                Common.ExecuteQuery(query1, connection, oledbconn, sqliteConn, Valuestore.DBType, StringTable.TextSegment217());
                            }
                            dgvExchangeReports.Load(dataReaders);
                            dataReaders.Close();
                        }
                    }
                }
                else if (Valuestore.DBType == 0)
                {
                    // OleDb keeps the first reader. A failed copy is logged inside its own try, so
                    // the rows are still loaded.
                    if (dataReaderOle != null)
                    {
                        if (dataReaderOle.HasRows)
                        {
                            try
                            {
                                string query1;
                                if (slNo == 1)
                                {
                                    query1 = ConsQuery;
                                }
                                else
                                {
                                    query1 = StringTable.TextSegment215() + ConsolidateTable + StringTable.TextSegment216() + query;
                                }
                                Common.ExecuteQuery(query1, connection, oledbconn, sqliteConn, Valuestore.DBType, StringTable.TextSegment217());
                                slNo = slNo + 1;
                            }
                            catch (Exception ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(StringTable.TextSegment218(), StringTable.TextSegment219(), ex.Message);
                            }
                        }
                        dgvExchangeReports.Load(dataReaderOle);
                        dataReaderOle.Close();
                    }
                }
                else if (dataReadLite != null)
                {
                    dataReadLite.Close();
                    dataReadLite = Common.OpenLiteDataReaderWithQuery(query, sqliteConn, "");
                    if (dataReadLite != null)
                    {
                        if (dataReadLite.HasRows)
                        {
                            string query1;
                            if (++initialCount == 1)
                            {
                                query1 = ConsQuery;
                            }
                            else
                            {
                                query1 = StringTable.TextSegment215() + ConsolidateTable + StringTable.TextSegment216() + query;
                            }
                            Common.ExecuteQuery(query1, connection, oledbconn, sqliteConn, Valuestore.DBType, StringTable.TextSegment217());
                        }
                        dgvExchangeReports.Load(dataReadLite);
                        dataReadLite.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged, and rows already loaded remain in dgvExchangeReports.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(StringTable.TextSegment218(), StringTable.TextSegment219(), ex.Message);
            }
        }
    }
}

/*
 * Builds an audit report DataTable from stored events and picks the store by DBType: per-category
 * .mdb files over OLE DB (0), a tenant SqlClient database configured from XML (1), or per-category
 * .sqlite files (2). For each selected category it keeps the stored Operations values that match
 * the chosen events. It then queries rows in an inclusive whole-day date range, optionally limited
 * to given users. Rows are appended to the shared results table, or, for some report names,
 * replaced by a summary from a GetAggregated helper that reads taskDetails and
 * selectedEventsFromUI, both set first by BuildAuditReportQuery. Failures are logged and skipped,
 * so results may come back empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.IO;
using System.Data;
using ErrorLog = Pelvera.Office.Application.Logging.ErrorLog;
using System.Data.OleDb;
using System.Management.Automation;
using MailSuite.Support;
using System.Data.SQLite;
using System.Net;
using Newtonsoft.Json.Linq;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using System.Net.Http;
using System.Web;
using AuditTaskRunner;
using Newtonsoft.Json;
using System.Globalization;
using MailSuite.Support.GraphProperties;
using SPOnlineReporter;

namespace AuditTaskRunner
{
    /// <summary>
    /// Instances keep state that BuildAuditReportQuery shares with its helpers: the working tables,
    /// the task details, the UI selection and AggregatedDate. One instance can serve repeated
    /// calls, because BuildAuditReportQuery gives results and results1 new tables before it reads
    /// anything.
    /// </summary>
    public class GetCollectedDataFromDb
    {
        /// <summary>
        /// Source tag written with every log entry from this class, next to a method label.
        /// </summary>
        string fileName = "AuditTaskRunner_GetCollectedDataFromDb";

        /// <summary>
        /// Holds the raw rows of the current table's query. It is recreated before each query, so
        /// rows of one table are not mixed with those of the previous one, and its columns come
        /// from whatever schema the reader hands to Load.
        /// </summary>
        DataTable results1 = new DataTable();
        /// <summary>
        /// Table returned by BuildAuditReportQuery. For plain reports it gathers the union of
        /// columns and the rows of every queried table. For aggregate report names it is swapped
        /// for a freshly built summary table after each table's query.
        /// </summary>
        DataTable results = new DataTable();
        /// <summary>
        /// Text of the CurrentDate column in the last row handed to an aggregate helper. When that
        /// input has no rows, the row lookup throws before the assignment, so the earlier value is
        /// kept.
        /// </summary>
        public string AggregatedDate = string.Empty;
        /// <summary>
        /// Replaced by the taskDetails argument at the start of BuildAuditReportQuery. The helpers
        /// read ReportName and TopReportsTopUsers from it, so calling them before that assignment
        /// would use this empty default.
        /// </summary>
        XmlDetails taskDetails = new XmlDetails();
        /// <summary>
        /// Event selection from the UI, assigned at the start of BuildAuditReportQuery. It decides
        /// which categories and operations are queried, and the aggregate helpers use its
        /// EventDisplayName values as column headers.
        /// </summary>
        List<SelectedCategories> selectedEventsFromUI = new List<SelectedCategories>();
        /// <summary>
        /// Checked only by the DBType 0 branch. Any value other than "AuditQuery2", including this
        /// empty default, sends each table down the per-table .mdb path; that exact value selects
        /// the combined getallreportstbl query instead.
        /// </summary>
        string fromCommand = string.Empty;
        /// <summary>
        /// Fourteen list names, processed in this order. GetTableName turns each into a storage
        /// table name, and GetTabelNameFromClassName turns that back into the same list name, so
        /// selected categories are matched against these strings directly. Order matters for
        /// aggregate reports, where the last table with matching events decides the output.
        /// </summary>
        string[] tables = new string[] { "lstAuditFile", "lstAuditFolder", "lstAuditSharing", "lstAuditSync", "lstAuditSPAdmin", "lstAuditMailbox", "lstAuditUser", "lstAuditGroup", "lstAuditApplication", "lstAuditRole", "lstAuditDirectory", "lstAuditMicrosoftTeam", "lstAuditeDiscovery", "lstAuditSitePermission" };


        /// <summary>
        /// Static, so shared by every instance; the DBType 1 branch overwrites them with values
        /// read from the tenant's settings XML.
        /// </summary>
        public static string SqlServerName, SqlUserName, SqlPassword;
        /// <summary>
        /// Instance copy of the authentication mode, set in the DBType 1 branch before it is passed
        /// on to Valuestore.
        /// </summary>
        public short SqlAthentication;
        /// <summary>
        /// Static store type. Inside BuildAuditReportQuery a parameter with the same name hides
        /// this field, so an assignment to DBType there changes the parameter, not this field.
        /// </summary>
        public static short DBType;
        /// <summary>
        /// Written through out arguments by the DBType 1 branch and by the paths that pass
        /// this.connection. The DBType 0 and DBType 2 branches declare a local with the same name,
        /// which hides this field inside them.
        /// </summary>
        public SqlConnection connection;
        /// <summary>
        /// Filled by OpenSQLConnection where this.oledbconn or the unhidden name is passed. The
        /// per-table .mdb path uses its own local of the same name instead.
        /// </summary>
        public OleDbConnection oledbconn;
        /// <summary>
        /// Hidden in every branch that declares a local liteConn. The DBType 1 branch has no such
        /// local, so it passes this field as its out target.
        /// </summary>
        public SQLiteConnection liteConn;


        /// <summary>
        /// Returns the report table for taskDetails over whole days from startDateValue to
        /// endDateValue, optionally limited to selectedUserIds. Both dates need values and
        /// selectedUserIds must be a list: a missing date throws when a query is formatted, and the
        /// nearest catch logs it, which leaves that table out. A DBType other than 0, 1 or 2 runs
        /// no branch and returns the empty table created below.
        /// </summary>
        public DataTable BuildAuditReportQuery(XmlDetails taskDetails, short DBType, List<SelectedCategories> selectedEventsFromUI, DateTime? startDateValue, DateTime? endDateValue, List<string> selectedUserIds)
        {
            try
            {
                // Collects the keys of Valuestore.RecipientCollection. A null collection is
                // skipped, and a failure on one key is logged without stopping the report.
                List<string> recipientKeys = new List<string>();
                this.taskDetails = taskDetails;
                this.selectedEventsFromUI = selectedEventsFromUI;
                // Database name derived from the tenant. Only the SqlClient connections below
                // receive it; the file-based stores build their own paths from the log folder.
                string reportDB = Common.GetReportDataBaseName(taskDetails.TenantName, "");

                // Fresh tables for every call, so rows and columns from a previous call on this
                // instance are not carried into the new report. A table returned earlier keeps its
                // contents, because only the field is reassigned.
                results = new DataTable();
                results1 = new DataTable();

                try
                {
                    // A null collection simply leaves recipientKeys empty.
                    if (Valuestore.RecipientCollection != null)
                    {
                        foreach (KeyValuePair<string, string[]> kvp in Valuestore.RecipientCollection)
                        {
                            try
                            {
                                recipientKeys.Add(kvp.Key);
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "btnSearchNow_Click", ex.Message);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "BuildAuditReportQuery", ex.Message);
                }

                // Store type 0: each category lives in its own .mdb file reached over OLE DB, and
                // date bounds are written as #...# literals.
                if (DBType == 0)
                {
                    // Locals that hide the fields of the same names; OpenSQLConnection fills them
                    // for each table file in this branch.
                    SqlConnection connection = null;
                    OleDbConnection oledbconn = null;
                    SQLiteConnection liteConn = null;

                    // Visits every list name. Each table is opened and queried on its own, and its
                    // output reaches results before the next table is read.
                    foreach (var lstBoxTable in tables)
                    {

                        // With fromCommand at its default, the per-table path runs. "AuditQuery2"
                        // switches to a combined query on getallreportstbl, which runs once per
                        // pass of this loop.
                        if (fromCommand != "AuditQuery2")
                        {
                            {
                                // Storage name for the list entry, for example "lstAuditSPAdmin"
                                // becomes "AuditSiteAdmin". It names both the .mdb file and the
                                // table queried inside it.
                                string lstBoxTableName = GetTableName(lstBoxTable);

                                string reportLogFolderPath = Common.getLogFOlder();
                                // Path pattern <log folder>\DB\AuditDB\<table>_<tenant>.mdb. For
                                // table AuditSiteAdmin and tenant T the path ends in
                                // \DB\AuditDB\AuditSiteAdmin_T.mdb.
                                string filePath = string.Format("{0}\\{1}\\{2}\\{3}_{4}.mdb", reportLogFolderPath, "DB", "AuditDB", lstBoxTableName, taskDetails.TenantName);

                                // Selected items for this category. The name round-trips
                                // ("lstAuditSPAdmin" to "AuditSiteAdmin" and back to
                                // "lstAuditSPAdmin"), so Category must hold the list name. The
                                // query is deferred and is re-run on every ToList call below.
                                var selectedlist = (from w in selectedEventsFromUI.Cast<SelectedCategories>() where w.Category == GetTabelNameFromClassName(lstBoxTableName) select w);
                                // A category with no selected item opens no file. The connection
                                // is opened only when at least one item matches, and a failed open
                                // skips the table without a log entry from this method.
                                if(selectedlist.ToList().Count>0)
                                if (Common.OpenSQLConnection("", "", "", 0, "", out connection, out oledbconn, out liteConn, 0, "BuildAuditReportQuery", filePath))
                                {

                                    // Reads one Category value from the table. Any failure, such
                                    // as a missing table, is logged under a fixed label and the
                                    // table is still processed.
                                    string events = string.Format("select top 1 [Category] from [{0}]", lstBoxTableName);
                                    string isFileSharing = string.Empty;
                                    using (OleDbCommand cmd_Check_Type = new OleDbCommand(events, oledbconn))
                                    {
                                        try
                                        {
                                            isFileSharing = (string)cmd_Check_Type.ExecuteScalar();
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "listinventorytablecreate", ex.Message);
                                        }
                                    }

                                    // Distinct operation names stored in this table. If the fill
                                    // fails, eventDt stays empty, no operation is selected and the
                                    // table adds nothing to the report.
                                    string eventquery = string.Format("select distinct [Operations] from [{0}]", lstBoxTableName);
                                    System.Data.DataTable eventDt = new System.Data.DataTable();

                                    using (OleDbCommand cmdeventDt = new OleDbCommand(eventquery, oledbconn))
                                    {
                                        try
                                        {
                                            OleDbDataAdapter daeventName = new OleDbDataAdapter(cmdeventDt);
                                            daeventName.Fill(eventDt);
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "buildauditreportquery", ex.Message);
                                        }
                                    }
                                    // Keeps each stored operation that equals the Event or
                                    // EventDisplayName of a selected item in this category. Unlike
                                    // the aggregate helpers, nothing is lower-cased here, so a
                                    // stored "FileAccessed" does not match an item that only
                                    // carries "fileaccessed".
                                    List<string> selectedEvents = new List<string>();
                                    foreach (DataRow dRow in eventDt.Rows)
                                    {
                                        try
                                        {
                                            if (selectedlist.ToList().Count > 0)
                                            {
                                                var selData = (from w in selectedlist.ToList().Cast<SelectedCategories>() where w.Event == dRow[0].ToString() || w.EventDisplayName == dRow[0].ToString() select w);
                                                if (selData.ToList().Count > 0)
                                                {
                                                    selectedEvents.Add(dRow[0].ToString());
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "buildauditreportquery", ex.Message);
                                        }
                                    }

                                    try
                                    {
                                        // A table with no matching operation is not queried and
                                        // leaves results as it was.
                                        if (selectedEvents.Count > 0)
                                        {
                                            results1 = new DataTable();

                                            string reportQuery = string.Empty;

                                            // Two query shapes. Without users, only operations and
                                            // dates filter the rows; with users, an OR list of
                                            // [User Id] comparisons is added with AND.
                                            if (selectedUserIds.Count == 0)
                                            {
                                                // Bounds are inclusive whole days. The start value
                                                // is cut to 00:00:00, and the end value's date is
                                                // moved to 23:59:59; both are written as yyyy-MM-dd
                                                // HH:mm:ss inside # delimiters. A start at 09:15 and
                                                // an end at 08:00 two days later therefore cover
                                                // three full days.
                                                reportQuery = string.Format("select * from [{0}] where ({1}) and [Creation Date] >= #{2}# and [Creation Date] <= #{3}#", lstBoxTableName, GetOperationsString(selectedEvents), startDateValue.Value.Date.ToString("yyyy-MM-dd HH:mm:ss"), endDateValue.Value.Date.AddHours(23).AddMinutes(59).AddSeconds(59).ToString("yyyy-MM-dd HH:mm:ss"));
                                            }
                                            else
                                            {
                                                // Same filters, with the user clause from
                                                // GetUsersOperationsString appended in its own
                                                // parentheses so that its ORs stay inside the AND
                                                // chain.
                                                reportQuery = string.Format("select * from [{0}] where ({1}) and [Creation Date] >= #{2}# and [Creation Date] <= #{3}# and ({4})", lstBoxTableName, GetOperationsString(selectedEvents), startDateValue.Value.Date.ToString("yyyy-MM-dd HH:mm:ss"), endDateValue.Value.Date.AddHours(23).AddMinutes(59).AddSeconds(59).ToString("yyyy-MM-dd HH:mm:ss"), GetUsersOperationsString(selectedUserIds));
                                            }

                                            // The reader comes from the Common helper. The column
                                            // union below runs only when this reader reports rows,
                                            // so an empty table adds no columns.
                                            OleDbDataReader oledrdr = Common.OpenOleDataReaderWithQuery(reportQuery, oledbconn, false, "BuildAuditReportQuery");
                                            if (oledrdr.HasRows)
                                            {
                                                // Adds each reader column not yet present in
                                                // results, using the reader's field type. Example:
                                                // if an earlier table added Creation Date, User id
                                                // and Operations, a table returning User id,
                                                // Operations and ObjectId adds only ObjectId, as a
                                                // new last column.
                                                for (int iCol = 0; iCol <= oledrdr.FieldCount - 1; iCol++)
                                                {
                                                    string colName = oledrdr.GetName(iCol);
                                                    if (!results.Columns.Contains(colName))
                                                    {
                                                        results.Columns.Add(colName, Type.GetType(oledrdr.GetFieldType(iCol).FullName));
                                                    }
                                                }
                                            }
                                            // Load drains the reader into results1, which then has
                                            // exactly the columns, and the column order, of this
                                            // query.
                                            results1.Load(oledrdr);

                                            // The report name decides the output shape. The names
                                            // listed in this chain turn results1 into a summary
                                            // that replaces results; any other name appends the
                                            // raw rows.
                                            if (taskDetails.ReportName == "AuditFolder6" || taskDetails.ReportName == "AuditFolder7")
                                            {

                                                System.Data.DataTable accessedInfo_table = new System.Data.DataTable();
                                                if (taskDetails.ReportName == "AuditFolder6" || taskDetails.ReportName == "AuditFolder7")
                                                {
                                                    // GetAggregatedTable counts events per ObjectId and
                                                    // returns file name, URL and one count column whose
                                                    // header depends on the report name.
                                                    accessedInfo_table = GetAggregatedTable(results1.DefaultView.ToTable());
                                                }

                                                // Replacing results drops everything gathered from
                                                // earlier tables, so for these report names only the
                                                // last table with matching events reaches the
                                                // caller.
                                                results = new DataTable();

                                                // The same three string columns, in the same order,
                                                // that GetAggregatedTable builds, so the copy by
                                                // index below lines up value for value.
                                                results.Columns.Add("File Name");
                                                results.Columns.Add("File Url");
                                                if (taskDetails.ReportName == "AuditFolder6")
                                                {
                                                    results.Columns.Add("File Accessed count");
                                                }
                                                else if (taskDetails.ReportName == "AuditFolder7")
                                                {
                                                    results.Columns.Add("File Downloaded count");
                                                }
                                                // Copies each summary row by column index. A row
                                                // that fails to copy is logged and skipped, and the
                                                // remaining rows still go in.
                                                foreach (DataRow dRow in accessedInfo_table.DefaultView.ToTable().Rows)
                                                {
                                                    try
                                                    {
                                                        int colCount = 0;
                                                        DataRow workRow = results.NewRow();
                                                        for (colCount = 0; colCount < accessedInfo_table.Columns.Count; colCount++)
                                                        {
                                                            workRow[colCount] = dRow.ItemArray[colCount];
                                                        }
                                                        results.Rows.Add(workRow);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "buildauditreportquery", ex.Message);
                                                    }
                                                }
                                            }
                                            else if (taskDetails.ReportName == "AuditFolder9")
                                            {
                                                // Per-user file activity summary: the top users, one
                                                // column per selected event, and a total.
                                                System.Data.DataTable accessedInfo_table = new System.Data.DataTable();

                                                accessedInfo_table = GetAggregatedFileTable(results1.DefaultView.ToTable());

                                                results = new DataTable();

                                                try
                                                {
                                                    // Only the column names are copied, so every column
                                                    // of the new results is a string column whatever the
                                                    // summary held; counts arrive as text.
                                                    foreach (DataColumn dc in accessedInfo_table.DefaultView.ToTable().Columns)
                                                    {
                                                        results.Columns.Add(dc.ColumnName);
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "buildauditreportquery", ex.Message);
                                                }

                                                // The copy by index works because results was just
                                                // built from the same column list, in the same
                                                // order.
                                                foreach (DataRow dRow in accessedInfo_table.DefaultView.ToTable().Rows)
                                                {
                                                    try
                                                    {
                                                        int colCount = 0;
                                                        DataRow workRow = results.NewRow();
                                                        for (colCount = 0; colCount < accessedInfo_table.Columns.Count; colCount++)
                                                        {
                                                            workRow[colCount] = dRow.ItemArray[colCount];
                                                        }
                                                        results.Rows.Add(workRow);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "buildauditreportquery", ex.Message);
                                                    }
                                                }
                                            }
                                            else if (taskDetails.ReportName == "AuditSite6")
                                            {
                                                // The site-admin summary replaces results here,
                                                // following the same rebuild-and-copy pattern as
                                                // AuditFolder9.
                                                System.Data.DataTable accessedInfo_table = new System.Data.DataTable();

                                                accessedInfo_table = GetAggregatedSiteTable(results1.DefaultView.ToTable());
                                                results = new DataTable();

                                                try
                                                {
                                                    foreach (DataColumn dc in accessedInfo_table.DefaultView.ToTable().Columns)
                                                    {
                                                        results.Columns.Add(dc.ColumnName);
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "buildauditreportquery", ex.Message);
                                                }

                                                foreach (DataRow dRow in accessedInfo_table.DefaultView.ToTable().Rows)
                                                {
                                                    try
                                                    {
                                                        int colCount = 0;
                                                        DataRow workRow = results.NewRow();
                                                        for (colCount = 0; colCount < accessedInfo_table.Columns.Count; colCount++)
                                                        {
                                                            workRow[colCount] = dRow.ItemArray[colCount];
                                                        }
                                                        results.Rows.Add(workRow);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "buildauditreportquery", ex.Message);
                                                    }
                                                }
                                            }
                                            else if (taskDetails.ReportName == "Auditmailbox6")
                                            {
                                                // Mailbox activity summary; results is rebuilt from
                                                // its column names and filled by index.
                                                System.Data.DataTable accessedInfo_table = new System.Data.DataTable();

                                                accessedInfo_table = GetAggregatedMailboxTable(results1.DefaultView.ToTable());

                                                results = new DataTable();

                                                try
                                                {
                                                    foreach (DataColumn dc in accessedInfo_table.DefaultView.ToTable().Columns)
                                                    {
                                                        results.Columns.Add(dc.ColumnName);
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "buildauditreportquery", ex.Message);
                                                }

                                                foreach (DataRow dRow in accessedInfo_table.DefaultView.ToTable().Rows)
                                                {
                                                    try
                                                    {
                                                        int colCount = 0;
                                                        DataRow workRow = results.NewRow();
                                                        for (colCount = 0; colCount < accessedInfo_table.Columns.Count; colCount++)
                                                        {
                                                            workRow[colCount] = dRow.ItemArray[colCount];
                                                        }
                                                        results.Rows.Add(workRow);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "buildauditreportquery", ex.Message);
                                                    }
                                                }
                                            }
                                            else if (taskDetails.ReportName == "AuditUser5")
                                            {
                                                // User-admin activity summary, rebuilt into results
                                                // the same way.
                                                System.Data.DataTable accessedInfo_table = new System.Data.DataTable();

                                                accessedInfo_table = GetAggregatedUserTable(results1.DefaultView.ToTable());
                                                results = new DataTable();

                                                try
                                                {
                                                    foreach (DataColumn dc in accessedInfo_table.DefaultView.ToTable().Columns)
                                                    {
                                                        results.Columns.Add(dc.ColumnName);
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "buildauditreportquery", ex.Message);
                                                }

                                                foreach (DataRow dRow in accessedInfo_table.DefaultView.ToTable().Rows)
                                                {
                                                    try
                                                    {
                                                        int colCount = 0;
                                                        DataRow workRow = results.NewRow();
                                                        for (colCount = 0; colCount < accessedInfo_table.Columns.Count; colCount++)
                                                        {
                                                            workRow[colCount] = dRow.ItemArray[colCount];
                                                        }
                                                        results.Rows.Add(workRow);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "buildauditreportquery", ex.Message);
                                                    }
                                                }
                                            }

                                            else if (taskDetails.ReportName == "AuditUser7")
                                            {
                                                // Last-login summary. Besides grouping results1, the
                                                // helper fetches the directory user list over the
                                                // network, so this branch can be noticeably slower.
                                                System.Data.DataTable accessedInfo_table = new System.Data.DataTable();

                                                accessedInfo_table = GetAggregatedLastLoginTable(results1.DefaultView.ToTable());
                                                results = new DataTable();

                                                try
                                                {
                                                    foreach (DataColumn dc in accessedInfo_table.DefaultView.ToTable().Columns)
                                                    {
                                                        results.Columns.Add(dc.ColumnName);
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "buildauditreportquery", ex.Message);
                                                }

                                                foreach (DataRow dRow in accessedInfo_table.DefaultView.ToTable().Rows)
                                                {
                                                    try
                                                    {
                                                        int colCount = 0;
                                                        DataRow workRow = results.NewRow();
                                                        for (colCount = 0; colCount < accessedInfo_table.Columns.Count; colCount++)
                                                        {
                                                            workRow[colCount] = dRow.ItemArray[colCount];
                                                        }
                                                        results.Rows.Add(workRow);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "buildauditreportquery", ex.Message);
                                                    }
                                                }
                                            }


                                            else if (taskDetails.ReportName == "AuditGroup3")
                                            {
                                                // Group-admin activity summary, rebuilt into results
                                                // the same way.
                                                System.Data.DataTable accessedInfo_table = new System.Data.DataTable();

                                                accessedInfo_table = GetAggregatedGroupTable(results1.DefaultView.ToTable());
                                                results = new DataTable();

                                                try
                                                {
                                                    foreach (DataColumn dc in accessedInfo_table.DefaultView.ToTable().Columns)
                                                    {
                                                        results.Columns.Add(dc.ColumnName);
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "buildauditreportquery", ex.Message);
                                                }

                                                foreach (DataRow dRow in accessedInfo_table.DefaultView.ToTable().Rows)
                                                {
                                                    try
                                                    {
                                                        int colCount = 0;
                                                        DataRow workRow = results.NewRow();
                                                        for (colCount = 0; colCount < accessedInfo_table.Columns.Count; colCount++)
                                                        {
                                                            workRow[colCount] = dRow.ItemArray[colCount];
                                                        }
                                                        results.Rows.Add(workRow);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "buildauditreportquery", ex.Message);
                                                    }
                                                }
                                            }
                                            else if (taskDetails.ReportName == "AuditRole3")
                                            {
                                                // Role-admin activity summary, rebuilt into results
                                                // the same way.
                                                System.Data.DataTable accessedInfo_table = new System.Data.DataTable();

                                                accessedInfo_table = GetAggregatedRoleTable(results1.DefaultView.ToTable());
                                                results = new DataTable();

                                                try
                                                {
                                                    foreach (DataColumn dc in accessedInfo_table.DefaultView.ToTable().Columns)
                                                    {
                                                        results.Columns.Add(dc.ColumnName);
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "buildauditreportquery", ex.Message);
                                                }

                                                foreach (DataRow dRow in accessedInfo_table.DefaultView.ToTable().Rows)
                                                {
                                                    try
                                                    {
                                                        int colCount = 0;
                                                        DataRow workRow = results.NewRow();
                                                        for (colCount = 0; colCount < accessedInfo_table.Columns.Count; colCount++)
                                                        {
                                                            workRow[colCount] = dRow.ItemArray[colCount];
                                                        }
                                                        results.Rows.Add(workRow);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "buildauditreportquery", ex.Message);
                                                    }
                                                }
                                            }

                                            else
                                            {
                                                // Plain report: rows are copied by position from
                                                // results1 into results. This depends on results1's
                                                // columns matching the leading columns of results in
                                                // order. Columns that came only from other tables
                                                // stay DBNull, and a value that cannot convert to
                                                // its target column causes that row to be logged and
                                                // skipped.
                                                foreach (DataRow dRow in results1.DefaultView.ToTable().Rows)
                                                {
                                                    try
                                                    {
                                                        int colCount = 0;
                                                        DataRow workRow = results.NewRow();
                                                        for (colCount = 0; colCount < results1.Columns.Count; colCount++)
                                                        {
                                                            workRow[colCount] = dRow.ItemArray[colCount];
                                                        }
                                                        results.Rows.Add(workRow);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "buildauditreportquery", ex.Message);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // Any failure in query, load or aggregation for this table
                                        // is logged here, and the loop moves on to the next table.
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "buildauditreportquery", ex.Message);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Combined path: opens reportDB with the Valuestore settings, stores
                            // the SqlClient and OLE DB connections in the fields, and reads
                            // getallreportstbl instead of a per-category table.
                            if (Common.OpenSQLConnection(Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication, reportDB, out this.connection, out this.oledbconn, out liteConn, Valuestore.DBType, "", Valuestore.accessdblocation))
                            {
                                // Reads one Operations value from the list-named table over
                                // SqlClient. A failure is logged and does not stop the combined
                                // query.
                                string getTableName = string.Format("select top 1 [Operations] from [{0}]", lstBoxTable);
                                string columnName = string.Empty;
                                using (SqlCommand cmdGetTableName = new SqlCommand(getTableName, this.connection))
                                {
                                    try
                                    {
                                        columnName = (string)cmdGetTableName.ExecuteScalar();
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "gettablename", ex.Message);
                                    }
                                }

                                // Fresh table for the combined rows of this pass.
                                results1 = new DataTable();
                                string startDateEndDateRange = string.Empty;

                                if (selectedUserIds.Count == 0)
                                {
                                    // No Operations filter here: every event in getallreportstbl
                                    // inside the whole-day range is returned, using the same #...#
                                    // date literals as the .mdb queries.
                                    startDateEndDateRange = string.Format("select * from [{0}] where  [Creation Date] >= #{1}# and [Creation Date] <= #{2}#", "getallreportstbl", startDateValue.Value.Date.ToString("yyyy-MM-dd HH:mm:ss"), endDateValue.Value.Date.AddHours(23).AddMinutes(59).AddSeconds(59).ToString("yyyy-MM-dd HH:mm:ss"));
                                }
                                else
                                {
                                    // The user filter is added with AND in its own parentheses, as
                                    // in the per-table queries.
                                    startDateEndDateRange = string.Format("select * from [{0}] where  [Creation Date] >= #{1}# and [Creation Date] <= #{2}# and ({3})", "getallreportstbl", startDateValue.Value.Date.ToString("yyyy-MM-dd HH:mm:ss"), endDateValue.Value.Date.AddHours(23).AddMinutes(59).AddSeconds(59).ToString("yyyy-MM-dd HH:mm:ss"), GetUsersOperationsString(selectedUserIds));
                                }

                                // The query text runs through the OLE DB reader helper on the
                                // oledbconn visible in this scope.
                                OleDbDataReader oledrdr = Common.OpenOleDataReaderWithQuery(startDateEndDateRange, oledbconn, false, "BuildAuditReportQuery");

                                // Columns are merged into results exactly as in the per-table
                                // path, and only when the reader has rows.
                                if (oledrdr.HasRows)
                                {
                                    for (int iCol = 0; iCol <= oledrdr.FieldCount - 1; iCol++)
                                    {
                                        string colName = oledrdr.GetName(iCol);
                                        if (!results.Columns.Contains(colName))
                                        {
                                            results.Columns.Add(colName, Type.GetType(oledrdr.GetFieldType(iCol).FullName));
                                        }
                                    }
                                }
                                results1.Load(oledrdr);

                                // Raw rows are appended by position; this path never aggregates,
                                // whatever ReportName says.
                                foreach (DataRow dRow in results1.DefaultView.ToTable().Rows)
                                {
                                    try
                                    {
                                        int colCount = 0;
                                        DataRow workRow = results.NewRow();
                                        for (colCount = 0; colCount < results1.Columns.Count; colCount++)
                                        {
                                            workRow[colCount] = dRow.ItemArray[colCount];
                                        }
                                        results.Rows.Add(workRow);
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "buildauditreportquery", ex.Message);
                                    }
                                }
                            }
                        }
                    }
                }
                else if (DBType == 1)
                {
                    // Store type 1: a server database whose connection settings are read from the
                    // tenant's settings XML on every call.
                    DatabaseSettings clsDBSettings = new DatabaseSettings();
                    string UserSettingsFolderPath = Common.getLogFOlder();
                    // Settings file path: <log folder>\<settings folder>\ServerSettings.XML.
                    string DbSettingsFile = string.Format("{0}\\{1}\\{2}.XML", UserSettingsFolderPath, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                    string SqlServerName1 = string.Empty, SqlUserName1 = string.Empty, SqlPassword1 = string.Empty;
                    // These defaults of zero and empty strings remain if the XML reader leaves the
                    // ref values untouched.
                    Int16 SqlAthentication1 = 0, DBType1 = 0;
                    // Reads the authentication mode, server, user, password and store type for
                    // this tenant into the ref locals.
                    clsDBSettings.GetSqlServerSettingsFromXML(DbSettingsFile, ref SqlAthentication1, ref SqlServerName1, ref SqlUserName1, ref SqlPassword1, ref DBType1, taskDetails.TenantName);

                    // The settings are copied into the fields and then into Valuestore. The
                    // OpenSQLConnection calls below read the Valuestore values, so these copies
                    // must happen before the loop.
                    SqlAthentication = SqlAthentication1;
                    SqlServerName = SqlServerName1;
                    SqlUserName = SqlUserName1;
                    SqlPassword = SqlPassword1;
                    // Here DBType is the method parameter, which hides the static field. The
                    // parameter takes the XML value and is then copied to Valuestore.DBType; the
                    // branch already chosen does not change.
                    DBType = DBType1;

                    Valuestore.SqlAuthentication = SqlAthentication;
                    Valuestore.SqlServerName = SqlServerName;
                    Valuestore.SqlUserName = SqlUserName;
                    Valuestore.SqlPassword = SqlPassword;
                    Valuestore.DBType = DBType;


                    // One pass per list name, opening a new connection for each selected category.
                    foreach (var lstBoxTable in tables)
                    {
                        // With an empty UI selection, the else branch reads the combined table on
                        // the first pass and ends the loop with break.
                        if ((selectedEventsFromUI.Count != 0))
                        {
                            string lstBoxTableName = GetTableName(lstBoxTable);

                            // Same category match as the .mdb path; the round-tripped name equals
                            // the list name itself.
                            var selectedlist = (from w in selectedEventsFromUI.Cast<SelectedCategories>() where w.Category == GetTabelNameFromClassName(lstBoxTableName) select w);

                            // The connection is opened only for a selected category, and its
                            // success gates every read for this table.
                            if (selectedlist.ToList().Count > 0)
                                if (Common.OpenSQLConnection(Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication, reportDB, out connection, out oledbconn, out liteConn, Valuestore.DBType, "", Valuestore.accessdblocation))
                                {

                                    // Reads one Category value through SqlClient. A failure is
                                    // logged and the table is still processed.
                                    string events = string.Format("select top 1 [Category] from [{0}]", lstBoxTableName);
                                    string isFileSharing = string.Empty;
                                    using (SqlCommand cmdGetTableName = new SqlCommand(events, connection))
                                    {
                                        try
                                        {
                                            isFileSharing = (string)cmdGetTableName.ExecuteScalar();
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "listinventorytablecreate", ex.Message);
                                        }
                                    }

                                    // Distinct operation values via SqlDataAdapter. A failed fill
                                    // leaves eventDt empty, and the table adds nothing.
                                    string eventquery = string.Format("select distinct [Operations] from [{0}]", lstBoxTableName);
                                    var eventDt = new DataTable();

                                    using (SqlCommand cmdeventDt = new SqlCommand(eventquery, connection))
                                    {
                                        try
                                        {
                                            SqlDataAdapter daeventName = new SqlDataAdapter(cmdeventDt);
                                            daeventName.Fill(eventDt);
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "buildauditreportquery", ex.Message);
                                        }
                                    }
                                    // Same exact match against Event or EventDisplayName as in the
                                    // .mdb path.
                                    List<string> selectedEvents = new List<string>();
                                    foreach (DataRow dRow in eventDt.Rows)
                                    {
                                        try
                                        {
                                            if (selectedlist.ToList().Count > 0)
                                            {
                                                var selData = (from w in selectedlist.ToList().Cast<SelectedCategories>() where w.Event == dRow[0].ToString() || w.EventDisplayName == dRow[0].ToString() select w);
                                                if (selData.ToList().Count > 0)
                                                {
                                                    selectedEvents.Add(dRow[0].ToString());
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "buildauditreportquery", ex.Message);
                                        }
                                    }

                                    try
                                    {
                                        // A table with no matching operation is not queried.
                                        if (selectedEvents.Count > 0)
                                        {
                                            results1 = new DataTable();

                                            string reportQuery = string.Empty;

                                            if (selectedUserIds.Count == 0)
                                            {
                                                // SqlClient form of the whole-day range. Dates are
                                                // quoted strings in yyyy-MM-dd HH:mm:ss rather than
                                                // #...# literals, and both bounds are inclusive, so
                                                // an end on day D becomes 'D 23:59:59'.
                                                reportQuery = string.Format("select * from [{0}] where ({1}) and [Creation Date] >= '{2}' and [Creation Date] <= '{3}'", lstBoxTableName, GetOperationsString(selectedEvents), startDateValue.Value.Date.ToString("yyyy-MM-dd HH:mm:ss"), endDateValue.Value.Date.AddHours(23).AddMinutes(59).AddSeconds(59).ToString("yyyy-MM-dd HH:mm:ss"));
                                            }
                                            else
                                            {
                                                // The user clause is added with AND inside its own
                                                // parentheses.
                                                reportQuery = string.Format("select * from [{0}] where ({1}) and [Creation Date] >= '{2}' and [Creation Date] <= '{3}' and ({4})", lstBoxTableName, GetOperationsString(selectedEvents), startDateValue.Value.Date.ToString("yyyy-MM-dd HH:mm:ss"), endDateValue.Value.Date.AddHours(23).AddMinutes(59).AddSeconds(59).ToString("yyyy-MM-dd HH:mm:ss"), GetUsersOperationsString(selectedUserIds));
                                            }

                                            // SqlDataReader from the Common helper on this table's
                                            // connection.
                                            SqlDataReader sqldr = Common.OpenDataReaderWithQuery(reportQuery, connection, "BuildAuditReportQuery");

                                            // Adds unseen columns to results, with the reader's
                                            // field types, only when rows exist.
                                            if (sqldr.HasRows)
                                            {
                                                for (int iCol = 0; iCol <= sqldr.FieldCount - 1; iCol++)
                                                {
                                                    string colName = sqldr.GetName(iCol);
                                                    if (!results.Columns.Contains(colName))
                                                    {
                                                        results.Columns.Add(colName, Type.GetType(sqldr.GetFieldType(iCol).FullName));
                                                    }
                                                }
                                            }

                                            // Load gives results1 this query's columns and rows.
                                            results1.Load(sqldr);

                                            // Same report-name dispatch as the .mdb path; each
                                            // summary replaces results.
                                            if (taskDetails.ReportName == "AuditFolder6" || taskDetails.ReportName == "AuditFolder7")
                                            {

                                                System.Data.DataTable accessedInfo_table = new System.Data.DataTable();
                                                if (taskDetails.ReportName == "AuditFolder6" || taskDetails.ReportName == "AuditFolder7")
                                                {
                                                    accessedInfo_table = GetAggregatedTable(results1.DefaultView.ToTable());
                                                }

                                                // Output from earlier tables is dropped here, so
                                                // only the last matching table survives for these
                                                // report names.
                                                results = new DataTable();

                                                // The column layout matches GetAggregatedTable, so
                                                // values copy across by index.
                                                results.Columns.Add("File Name");
                                                results.Columns.Add("File Url");
                                                if (taskDetails.ReportName == "AuditFolder6")
                                                {
                                                    results.Columns.Add("File Accessed count");
                                                }
                                                else if (taskDetails.ReportName == "AuditFolder7")
                                                {
                                                    results.Columns.Add("File Downloaded count");
                                                }
                                                foreach (DataRow dRow in accessedInfo_table.DefaultView.ToTable().Rows)
                                                {
                                                    try
                                                    {
                                                        int colCount = 0;
                                                        DataRow workRow = results.NewRow();
                                                        for (colCount = 0; colCount < accessedInfo_table.Columns.Count; colCount++)
                                                        {
                                                            workRow[colCount] = dRow.ItemArray[colCount];
                                                        }
                                                        results.Rows.Add(workRow);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "buildauditreportquery", ex.Message);
                                                    }
                                                }
                                            }
                                            else if (taskDetails.ReportName == "AuditFolder9")
                                            {
                                                System.Data.DataTable accessedInfo_table = new System.Data.DataTable();

                                                // File activity per user, limited to the top users
                                                // by total count.
                                                accessedInfo_table = GetAggregatedFileTable(results1.DefaultView.ToTable());

                                                results = new DataTable();

                                                try
                                                {
                                                    // Names only, so every rebuilt column holds text.
                                                    foreach (DataColumn dc in accessedInfo_table.DefaultView.ToTable().Columns)
                                                    {
                                                        results.Columns.Add(dc.ColumnName);
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "buildauditreportquery", ex.Message);
                                                }

                                                foreach (DataRow dRow in accessedInfo_table.DefaultView.ToTable().Rows)
                                                {
                                                    try
                                                    {
                                                        int colCount = 0;
                                                        DataRow workRow = results.NewRow();
                                                        for (colCount = 0; colCount < accessedInfo_table.Columns.Count; colCount++)
                                                        {
                                                            workRow[colCount] = dRow.ItemArray[colCount];
                                                        }
                                                        results.Rows.Add(workRow);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "buildauditreportquery", ex.Message);
                                                    }
                                                }
                                            }
                                            else if (taskDetails.ReportName == "AuditSite6")
                                            {
                                                System.Data.DataTable accessedInfo_table = new System.Data.DataTable();

                                                // Site-admin summary, replacing results.
                                                accessedInfo_table = GetAggregatedSiteTable(results1.DefaultView.ToTable());
                                                results = new DataTable();

                                                try
                                                {
                                                    foreach (DataColumn dc in accessedInfo_table.DefaultView.ToTable().Columns)
                                                    {
                                                        results.Columns.Add(dc.ColumnName);
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "buildauditreportquery", ex.Message);
                                                }

                                                foreach (DataRow dRow in accessedInfo_table.DefaultView.ToTable().Rows)
                                                {
                                                    try
                                                    {
                                                        int colCount = 0;
                                                        DataRow workRow = results.NewRow();
                                                        for (colCount = 0; colCount < accessedInfo_table.Columns.Count; colCount++)
                                                        {
                                                            workRow[colCount] = dRow.ItemArray[colCount];
                                                        }
                                                        results.Rows.Add(workRow);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "buildauditreportquery", ex.Message);
                                                    }
                                                }
                                            }
                                            else if (taskDetails.ReportName == "Auditmailbox6")
                                            {
                                                System.Data.DataTable accessedInfo_table = new System.Data.DataTable();

                                                // Mailbox summary, replacing results.
                                                accessedInfo_table = GetAggregatedMailboxTable(results1.DefaultView.ToTable());

                                                results = new DataTable();

                                                try
                                                {
                                                    foreach (DataColumn dc in accessedInfo_table.DefaultView.ToTable().Columns)
                                                    {
                                                        results.Columns.Add(dc.ColumnName);
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "buildauditreportquery", ex.Message);
                                                }

                                                foreach (DataRow dRow in accessedInfo_table.DefaultView.ToTable().Rows)
                                                {
                                                    try
                                                    {
                                                        int colCount = 0;
                                                        DataRow workRow = results.NewRow();
                                                        for (colCount = 0; colCount < accessedInfo_table.Columns.Count; colCount++)
                                                        {
                                                            workRow[colCount] = dRow.ItemArray[colCount];
                                                        }
                                                        results.Rows.Add(workRow);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "buildauditreportquery", ex.Message);
                                                    }
                                                }
                                            }
                                            else if (taskDetails.ReportName == "AuditUser5")
                                            {
                                                System.Data.DataTable accessedInfo_table = new System.Data.DataTable();

                                                // User-admin summary, replacing results.
                                                accessedInfo_table = GetAggregatedUserTable(results1.DefaultView.ToTable());
                                                results = new DataTable();

                                                try
                                                {
                                                    foreach (DataColumn dc in accessedInfo_table.DefaultView.ToTable().Columns)
                                                    {
                                                        results.Columns.Add(dc.ColumnName);
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "buildauditreportquery", ex.Message);
                                                }

                                                foreach (DataRow dRow in accessedInfo_table.DefaultView.ToTable().Rows)
                                                {
                                                    try
                                                    {
                                                        int colCount = 0;
                                                        DataRow workRow = results.NewRow();
                                                        for (colCount = 0; colCount < accessedInfo_table.Columns.Count; colCount++)
                                                        {
                                                            workRow[colCount] = dRow.ItemArray[colCount];
                                                        }
                                                        results.Rows.Add(workRow);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "buildauditreportquery", ex.Message);
                                                    }
                                                }
                                            }

                                            else if (taskDetails.ReportName == "AuditUser7")
                                            {
                                                System.Data.DataTable accessedInfo_table = new System.Data.DataTable();

                                                // Last-login summary; this call also queries the
                                                // directory users endpoint.
                                                accessedInfo_table = GetAggregatedLastLoginTable(results1.DefaultView.ToTable());
                                                results = new DataTable();

                                                try
                                                {
                                                    foreach (DataColumn dc in accessedInfo_table.DefaultView.ToTable().Columns)
                                                    {
                                                        results.Columns.Add(dc.ColumnName);
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "buildauditreportquery", ex.Message);
                                                }

                                                foreach (DataRow dRow in accessedInfo_table.DefaultView.ToTable().Rows)
                                                {
                                                    try
                                                    {
                                                        int colCount = 0;
                                                        DataRow workRow = results.NewRow();
                                                        for (colCount = 0; colCount < accessedInfo_table.Columns.Count; colCount++)
                                                        {
                                                            workRow[colCount] = dRow.ItemArray[colCount];
                                                        }
                                                        results.Rows.Add(workRow);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "buildauditreportquery", ex.Message);
                                                    }
                                                }
                                            }


                                            else if (taskDetails.ReportName == "AuditGroup3")
                                            {
                                                System.Data.DataTable accessedInfo_table = new System.Data.DataTable();

                                                // Group-admin summary, replacing results.
                                                accessedInfo_table = GetAggregatedGroupTable(results1.DefaultView.ToTable());
                                                results = new DataTable();

                                                try
                                                {
                                                    foreach (DataColumn dc in accessedInfo_table.DefaultView.ToTable().Columns)
                                                    {
                                                        results.Columns.Add(dc.ColumnName);
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "buildauditreportquery", ex.Message);
                                                }

                                                foreach (DataRow dRow in accessedInfo_table.DefaultView.ToTable().Rows)
                                                {
                                                    try
                                                    {
                                                        int colCount = 0;
                                                        DataRow workRow = results.NewRow();
                                                        for (colCount = 0; colCount < accessedInfo_table.Columns.Count; colCount++)
                                                        {
                                                            workRow[colCount] = dRow.ItemArray[colCount];
                                                        }
                                                        results.Rows.Add(workRow);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "buildauditreportquery", ex.Message);
                                                    }
                                                }
                                            }
                                            else if (taskDetails.ReportName == "AuditRole3")
                                            {
                                                System.Data.DataTable accessedInfo_table = new System.Data.DataTable();

                                                // Role-admin summary, replacing results.
                                                accessedInfo_table = GetAggregatedRoleTable(results1.DefaultView.ToTable());
                                                results = new DataTable();

                                                try
                                                {
                                                    foreach (DataColumn dc in accessedInfo_table.DefaultView.ToTable().Columns)
                                                    {
                                                        results.Columns.Add(dc.ColumnName);
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "buildauditreportquery", ex.Message);
                                                }

                                                foreach (DataRow dRow in accessedInfo_table.DefaultView.ToTable().Rows)
                                                {
                                                    try
                                                    {
                                                        int colCount = 0;
                                                        DataRow workRow = results.NewRow();
                                                        for (colCount = 0; colCount < accessedInfo_table.Columns.Count; colCount++)
                                                        {
                                                            workRow[colCount] = dRow.ItemArray[colCount];
                                                        }
                                                        results.Rows.Add(workRow);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "buildauditreportquery", ex.Message);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Raw rows are appended by position, under the same
                                                // column-order assumption as the .mdb path.
                                                foreach (DataRow dRow in results1.DefaultView.ToTable().Rows)
                                                {
                                                    try
                                                    {
                                                        int colCount = 0;
                                                        DataRow workRow = results.NewRow();
                                                        for (colCount = 0; colCount < results1.Columns.Count; colCount++)
                                                        {
                                                            workRow[colCount] = dRow.ItemArray[colCount];
                                                        }
                                                        results.Rows.Add(workRow);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "buildauditreportquery", ex.Message);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // Failures for this table are logged, and the connection
                                        // is still closed below.
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "buildauditreportquery", ex.Message);
                                    }
                                    // Closes this table's connection before the next pass opens
                                    // another. It sits inside the block that runs after a
                                    // successful open, so nothing is closed when the open failed.
                                    connection.Close();
                                }
                        }
                        else
                        {
                            // Combined path for an empty selection: opens reportDB and reads
                            // getallreportstbl.
                            if (Common.OpenSQLConnection(Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication, reportDB, out connection, out oledbconn, out liteConn, Valuestore.DBType, "", Valuestore.accessdblocation))
                            {
                                string events = string.Format("select top 1 [Operations] from [{0}]", lstBoxTable);
                                string isSPAdmin = string.Empty;
                                using (SqlCommand cmdGetTableName = new SqlCommand(events, connection))
                                {
                                }

                                // Fresh table for the combined rows.
                                results1 = new DataTable();
                                string startDateEndDateRange = string.Empty;

                                // Formatting is guarded. If it throws, for example on a missing
                                // date, startDateEndDateRange stays empty and is still handed to
                                // the reader helper.
                                try
                                {
                                    if (selectedUserIds.Count == 0)
                                    {
                                        // All events in the whole-day range, with no Operations
                                        // filter, using quoted SqlClient date strings.
                                        startDateEndDateRange = string.Format("select * from [{0}] where  [Creation Date] >= '{1}' and [Creation Date] <= '{2}'", "getallreportstbl", startDateValue.Value.Date.ToString("yyyy-MM-dd HH:mm:ss"), endDateValue.Value.Date.AddHours(23).AddMinutes(59).AddSeconds(59).ToString("yyyy-MM-dd HH:mm:ss"));
                                    }
                                    else
                                    {
                                        startDateEndDateRange = string.Format("select * from [{0}] where  [Creation Date] >= '{1}' and [Creation Date]  <= '{2}' and ({3})", "getallreportstbl", startDateValue.Value.Date.ToString("yyyy-MM-dd HH:mm:ss"), endDateValue.Value.Date.AddHours(23).AddMinutes(59).AddSeconds(59).ToString("yyyy-MM-dd HH:mm:ss"), GetUsersOperationsString(selectedUserIds));
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "gettablename", ex.Message);
                                }

                                // Runs the combined query on the connection opened just above.
                                SqlDataReader sqldr = Common.OpenDataReaderWithQuery(startDateEndDateRange, connection, "BuildAuditReportQuery");

                                // Merges the combined table's columns into results when it has
                                // rows.
                                if (sqldr.HasRows)
                                {
                                    for (int iCol = 0; iCol <= sqldr.FieldCount - 1; iCol++)
                                    {
                                        string colName = sqldr.GetName(iCol);
                                        if (!results.Columns.Contains(colName))
                                        {
                                            results.Columns.Add(colName, Type.GetType(sqldr.GetFieldType(iCol).FullName));
                                        }
                                    }
                                }

                                results1.Load(sqldr);

                                // Raw rows are appended by position; no report-name aggregation
                                // applies here.
                                foreach (DataRow dRow in results1.DefaultView.ToTable().Rows)
                                {
                                    try
                                    {
                                        int colCount = 0;
                                        DataRow workRow = results.NewRow();
                                        for (colCount = 0; colCount < results1.Columns.Count; colCount++)
                                        {
                                            workRow[colCount] = dRow.ItemArray[colCount];
                                        }
                                        results.Rows.Add(workRow);
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "buildauditreportquery", ex.Message);
                                    }
                                }
                            }
                            // Ends the loop after the first pass, so the combined table is read
                            // once. The break runs even when the connection did not open.
                            break;
                        }
                    }
                }
                else if (DBType == 2)
                {
                    // Store type 2: one .sqlite file per category, read with System.Data.SQLite;
                    // these locals hide the connection fields.
                    SqlConnection connection = null;
                    OleDbConnection oledbconn = null;
                    SQLiteConnection liteConn = null;

                    foreach (var lstBoxTable in tables)
                    {
                        // An empty selection leads to the combined getallreportstbl file instead.
                        if (selectedEventsFromUI.Count != 0)
                        {
                            {
                                
                                // Storage name that forms both the file name and the table name
                                // inside it.
                                string lstBoxTableName = GetTableName(lstBoxTable);

                                string reportLogFolderPath = Common.getLogFOlder();
                                // Same pattern as the .mdb path with a .sqlite extension, for
                                // example ...\DB\AuditDB\AuditSiteAdmin_T.sqlite for tenant T.
                                string filePath = string.Format("{0}\\{1}\\{2}\\{3}_{4}.sqlite", reportLogFolderPath, "DB", "AuditDB", lstBoxTableName, taskDetails.TenantName);
                               
                                // The file is opened before the category check, so every table
                                // file is opened when any event is selected, including categories
                                // with no selected item.
                                if (Common.OpenSQLConnection("", "", "", 0, "",out connection, out oledbconn, out liteConn, 2, "BuildAuditReportQuery", filePath))
                                {
                                    // Same round-trip category match as the other stores.
                                    var selectedlist = (from w in selectedEventsFromUI.Cast<SelectedCategories>() where w.Category == GetTabelNameFromClassName(lstBoxTableName) select w);
                                    if (selectedlist.ToList().Count > 0)
                                    {
                                        // SQLite takes limit 1 where the other stores use top 1; a
                                        // failure here is only logged.
                                        string events = string.Format("select [Category] from [{0}] limit 1", lstBoxTableName);
                                        string isFileSharing = string.Empty;
                                        using (SQLiteCommand cmd_Check_Type = new SQLiteCommand(events, liteConn))
                                        {
                                            try
                                            {
                                                isFileSharing = (string)cmd_Check_Type.ExecuteScalar();
                                            }
                                            catch (Exception ex)
                                            {
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "listinventorytablecreate", ex.Message);
                                            }
                                        }

                                        // Distinct operation values. A failed fill leaves eventDt
                                        // empty, and the table is skipped further down.
                                        string eventquery = string.Format("select distinct [Operations] from [{0}]", lstBoxTableName);
                                        DataTable eventDt = new DataTable();

                                        using (SQLiteCommand cmdeventDt = new SQLiteCommand(eventquery, liteConn))
                                        {
                                            try
                                            {
                                                SQLiteDataAdapter daeventName = new SQLiteDataAdapter(cmdeventDt);
                                                daeventName.Fill(eventDt);
                                            }
                                            catch (Exception ex)
                                            {
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "buildauditreportquery", ex.Message);
                                            }
                                        }
                                        // Same exact match against Event or EventDisplayName as
                                        // the other stores.
                                        List<string> selectedEvents = new List<string>();
                                        foreach (DataRow dRow in eventDt.Rows)
                                        {
                                            try
                                            {
                                                if (selectedlist.ToList().Count > 0)
                                                {
                                                    var selData = (from w in selectedlist.ToList().Cast<SelectedCategories>() where w.Event == dRow[0].ToString() || w.EventDisplayName == dRow[0].ToString() select w);
                                                    if (selData.ToList().Count > 0)
                                                    {
                                                        selectedEvents.Add(dRow[0].ToString());
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "buildauditreportquery", ex.Message);
                                            }
                                        }

                                        try
                                        {
                                            // No matching operation means no query for this table.
                                            if (selectedEvents.Count > 0)
                                            {
                                                results1 = new DataTable();

                                                string reportQuery = string.Empty;

                                                if (selectedUserIds.Count == 0)
                                                {
                                                    // Dates are compared as quoted text in yyyy-MM-dd
                                                    // HH:mm:ss. That format sorts the same way as text
                                                    // and as time, which the range depends on when
                                                    // values are stored as text. COLLATE NOCASE is
                                                    // appended after the upper bound.
                                                    reportQuery = string.Format("select * from [{0}] where ({1}) and [Creation Date] >= '{2}' and [Creation Date] <= '{3}' COLLATE NOCASE", lstBoxTableName, GetOperationsString(selectedEvents), startDateValue.Value.Date.ToString("yyyy-MM-dd HH:mm:ss"), endDateValue.Value.Date.AddHours(23).AddMinutes(59).AddSeconds(59).ToString("yyyy-MM-dd HH:mm:ss"));
                                                }
                                                else
                                                {
                                                    // Same query with the user clause inside parentheses
                                                    // and COLLATE NOCASE appended after it.
                                                    reportQuery = string.Format("select * from [{0}] where ({1}) and [Creation Date] >= '{2}' and [Creation Date] <= '{3}' and ({4} COLLATE NOCASE)", lstBoxTableName, GetOperationsString(selectedEvents), startDateValue.Value.Date.ToString("yyyy-MM-dd HH:mm:ss"), endDateValue.Value.Date.AddHours(23).AddMinutes(59).AddSeconds(59).ToString("yyyy-MM-dd HH:mm:ss"), GetUsersOperationsString(selectedUserIds));
                                                }

                                                // SQLite reader from the Common helper on this
                                                // table's connection.
                                                var oledrdr = Common.OpenLiteDataReaderWithQuery(reportQuery, liteConn, "BuildAuditReportQuery");

                                                // Adds unseen columns to results with the reader's
                                                // field types, only when rows exist.
                                                if (oledrdr.HasRows)
                                                {
                                                    for (int iCol = 0; iCol <= oledrdr.FieldCount - 1; iCol++)
                                                    {
                                                        string colName = oledrdr.GetName(iCol);
                                                        if (!results.Columns.Contains(colName))
                                                        {
                                                            results.Columns.Add(colName, Type.GetType(oledrdr.GetFieldType(iCol).FullName));
                                                        }
                                                    }
                                                }

                                                // Load gives results1 this query's schema and rows.
                                                results1.Load(oledrdr);

                                                // Same report-name dispatch as the other stores.
                                                if (taskDetails.ReportName == "AuditFolder6" || taskDetails.ReportName == "AuditFolder7")
                                                {

                                                    System.Data.DataTable accessedInfo_table = new System.Data.DataTable();
                                                    if (taskDetails.ReportName == "AuditFolder6" || taskDetails.ReportName == "AuditFolder7")
                                                    {
                                                        accessedInfo_table = GetAggregatedTable(results1.DefaultView.ToTable());
                                                    }

                                                    // Earlier tables' output is discarded, so the last
                                                    // matching table decides the summary.
                                                    results = new DataTable();

                                                    results.Columns.Add("File Name");
                                                    results.Columns.Add("File Url");
                                                    if (taskDetails.ReportName == "AuditFolder6")
                                                    {
                                                        results.Columns.Add("File Accessed count");
                                                    }
                                                    else if (taskDetails.ReportName == "AuditFolder7")
                                                    {
                                                        results.Columns.Add("File Downloaded count");
                                                    }
                                                    foreach (DataRow dRow in accessedInfo_table.DefaultView.ToTable().Rows)
                                                    {
                                                        try
                                                        {
                                                            int colCount = 0;
                                                            DataRow workRow = results.NewRow();
                                                            for (colCount = 0; colCount < accessedInfo_table.Columns.Count; colCount++)
                                                            {
                                                                workRow[colCount] = dRow.ItemArray[colCount];
                                                            }
                                                            results.Rows.Add(workRow);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "buildauditreportquery", ex.Message);
                                                        }
                                                    }
                                                }
                                                else if (taskDetails.ReportName == "AuditFolder9")
                                                {
                                                    System.Data.DataTable accessedInfo_table = new System.Data.DataTable();

                                                    // File activity per top user, replacing results.
                                                    accessedInfo_table = GetAggregatedFileTable(results1.DefaultView.ToTable());

                                                    results = new DataTable();

                                                    try
                                                    {
                                                        foreach (DataColumn dc in accessedInfo_table.DefaultView.ToTable().Columns)
                                                        {
                                                            results.Columns.Add(dc.ColumnName);
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "buildauditreportquery", ex.Message);
                                                    }

                                                    foreach (DataRow dRow in accessedInfo_table.DefaultView.ToTable().Rows)
                                                    {
                                                        try
                                                        {
                                                            int colCount = 0;
                                                            DataRow workRow = results.NewRow();
                                                            for (colCount = 0; colCount < accessedInfo_table.Columns.Count; colCount++)
                                                            {
                                                                workRow[colCount] = dRow.ItemArray[colCount];
                                                            }
                                                            results.Rows.Add(workRow);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "buildauditreportquery", ex.Message);
                                                        }
                                                    }
                                                }
                                                else if (taskDetails.ReportName == "AuditSite6")
                                                {
                                                    System.Data.DataTable accessedInfo_table = new System.Data.DataTable();

                                                    // Site-admin summary, replacing results.
                                                    accessedInfo_table = GetAggregatedSiteTable(results1.DefaultView.ToTable());
                                                    results = new DataTable();

                                                    try
                                                    {
                                                        foreach (DataColumn dc in accessedInfo_table.DefaultView.ToTable().Columns)
                                                        {
                                                            results.Columns.Add(dc.ColumnName);
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "buildauditreportquery", ex.Message);
                                                    }

                                                    foreach (DataRow dRow in accessedInfo_table.DefaultView.ToTable().Rows)
                                                    {
                                                        try
                                                        {
                                                            int colCount = 0;
                                                            DataRow workRow = results.NewRow();
                                                            for (colCount = 0; colCount < accessedInfo_table.Columns.Count; colCount++)
                                                            {
                                                                workRow[colCount] = dRow.ItemArray[colCount];
                                                            }
                                                            results.Rows.Add(workRow);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "buildauditreportquery", ex.Message);
                                                        }
                                                    }
                                                }
                                                else if (taskDetails.ReportName == "Auditmailbox6")
                                                {
                                                    System.Data.DataTable accessedInfo_table = new System.Data.DataTable();

                                                    // Mailbox summary, replacing results.
                                                    accessedInfo_table = GetAggregatedMailboxTable(results1.DefaultView.ToTable());

                                                    results = new DataTable();

                                                    try
                                                    {
                                                        foreach (DataColumn dc in accessedInfo_table.DefaultView.ToTable().Columns)
                                                        {
                                                            results.Columns.Add(dc.ColumnName);
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "buildauditreportquery", ex.Message);
                                                    }

                                                    foreach (DataRow dRow in accessedInfo_table.DefaultView.ToTable().Rows)
                                                    {
                                                        try
                                                        {
                                                            int colCount = 0;
                                                            DataRow workRow = results.NewRow();
                                                            for (colCount = 0; colCount < accessedInfo_table.Columns.Count; colCount++)
                                                            {
                                                                workRow[colCount] = dRow.ItemArray[colCount];
                                                            }
                                                            results.Rows.Add(workRow);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "buildauditreportquery", ex.Message);
                                                        }
                                                    }
                                                }
                                                else if (taskDetails.ReportName == "AuditUser5")
                                                {
                                                    System.Data.DataTable accessedInfo_table = new System.Data.DataTable();

                                                    // User-admin summary, replacing results.
                                                    accessedInfo_table = GetAggregatedUserTable(results1.DefaultView.ToTable());
                                                    results = new DataTable();

                                                    try
                                                    {
                                                        foreach (DataColumn dc in accessedInfo_table.DefaultView.ToTable().Columns)
                                                        {
                                                            results.Columns.Add(dc.ColumnName);
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "buildauditreportquery", ex.Message);
                                                    }

                                                    foreach (DataRow dRow in accessedInfo_table.DefaultView.ToTable().Rows)
                                                    {
                                                        try
                                                        {
                                                            int colCount = 0;
                                                            DataRow workRow = results.NewRow();
                                                            for (colCount = 0; colCount < accessedInfo_table.Columns.Count; colCount++)
                                                            {
                                                                workRow[colCount] = dRow.ItemArray[colCount];
                                                            }
                                                            results.Rows.Add(workRow);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "buildauditreportquery", ex.Message);
                                                        }
                                                    }
                                                }
                                                else if (taskDetails.ReportName == "AuditUser7")
                                                {
                                                    System.Data.DataTable accessedInfo_table = new System.Data.DataTable();

                                                    // Last-login summary, which also pages through the
                                                    // directory users.
                                                    accessedInfo_table = GetAggregatedLastLoginTable(results1.DefaultView.ToTable());
                                                    results = new DataTable();

                                                    try
                                                    {
                                                        foreach (DataColumn dc in accessedInfo_table.DefaultView.ToTable().Columns)
                                                        {
                                                            results.Columns.Add(dc.ColumnName);
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "buildauditreportquery", ex.Message);
                                                    }

                                                    foreach (DataRow dRow in accessedInfo_table.DefaultView.ToTable().Rows)
                                                    {
                                                        try
                                                        {
                                                            int colCount = 0;
                                                            DataRow workRow = results.NewRow();
                                                            for (colCount = 0; colCount < accessedInfo_table.Columns.Count; colCount++)
                                                            {
                                                                workRow[colCount] = dRow.ItemArray[colCount];
                                                            }
                                                            results.Rows.Add(workRow);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "buildauditreportquery", ex.Message);
                                                        }
                                                    }
                                                }


                                                else if (taskDetails.ReportName == "AuditGroup3")
                                                {
                                                    System.Data.DataTable accessedInfo_table = new System.Data.DataTable();

                                                    // Group-admin summary, replacing results.
                                                    accessedInfo_table = GetAggregatedGroupTable(results1.DefaultView.ToTable());
                                                    results = new DataTable();

                                                    try
                                                    {
                                                        foreach (DataColumn dc in accessedInfo_table.DefaultView.ToTable().Columns)
                                                        {
                                                            results.Columns.Add(dc.ColumnName);
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "buildauditreportquery", ex.Message);
                                                    }

                                                    foreach (DataRow dRow in accessedInfo_table.DefaultView.ToTable().Rows)
                                                    {
                                                        try
                                                        {
                                                            int colCount = 0;
                                                            DataRow workRow = results.NewRow();
                                                            for (colCount = 0; colCount < accessedInfo_table.Columns.Count; colCount++)
                                                            {
                                                                workRow[colCount] = dRow.ItemArray[colCount];
                                                            }
                                                            results.Rows.Add(workRow);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "buildauditreportquery", ex.Message);
                                                        }
                                                    }
                                                }
                                                else if (taskDetails.ReportName == "AuditRole3")
                                                {
                                                    System.Data.DataTable accessedInfo_table = new System.Data.DataTable();

                                                    // Role-admin summary, replacing results.
                                                    accessedInfo_table = GetAggregatedRoleTable(results1.DefaultView.ToTable());
                                                    results = new DataTable();

                                                    try
                                                    {
                                                        foreach (DataColumn dc in accessedInfo_table.DefaultView.ToTable().Columns)
                                                        {
                                                            results.Columns.Add(dc.ColumnName);
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "buildauditreportquery", ex.Message);
                                                    }

                                                    foreach (DataRow dRow in accessedInfo_table.DefaultView.ToTable().Rows)
                                                    {
                                                        try
                                                        {
                                                            int colCount = 0;
                                                            DataRow workRow = results.NewRow();
                                                            for (colCount = 0; colCount < accessedInfo_table.Columns.Count; colCount++)
                                                            {
                                                                workRow[colCount] = dRow.ItemArray[colCount];
                                                            }
                                                            results.Rows.Add(workRow);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "buildauditreportquery", ex.Message);
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // Raw rows are appended by position into the merged
                                                    // columns of results.
                                                    foreach (DataRow dRow in results1.DefaultView.ToTable().Rows)
                                                    {
                                                        try
                                                        {
                                                            int colCount = 0;
                                                            DataRow workRow = results.NewRow();
                                                            for (colCount = 0; colCount < results1.Columns.Count; colCount++)
                                                            {
                                                                workRow[colCount] = dRow.ItemArray[colCount];
                                                            }
                                                            results.Rows.Add(workRow);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "buildauditreportquery", ex.Message);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // Failures for this table are logged, and the loop
                                            // continues with the next list name.
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "buildauditreportquery", ex.Message);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // The combined path uses getallreportstbl as both file and table name,
                            // giving ...\DB\AuditDB\getallreportstbl_T.sqlite for tenant T.
                            string lstBoxTableName = "getallreportstbl";

                            string reportLogFolderPath = Common.getLogFOlder();
                            string filePath = string.Format("{0}\\{1}\\{2}\\{3}_{4}.sqlite", reportLogFolderPath, "DB", "AuditDB", lstBoxTableName, taskDetails.TenantName);

                            // Opens the combined file. The SqlClient and OLE DB outputs go to the
                            // fields, and the SQLite one to the local.
                            if (Common.OpenSQLConnection("", "", "", 0, "", out this.connection, out this.oledbconn, out liteConn, 2, "BuildAuditReportQuery", filePath))
                            {
                                string events = string.Format("select top 1 [Operations] from [{0}]", "getallreportstbl");
                                string columnName = string.Empty;

                                results1 = new DataTable();
                                string startDateEndDateRange = string.Empty;

                                if (selectedUserIds.Count == 0)
                                {
                                    // All events in the whole-day range, with no Operations
                                    // filter.
                                    startDateEndDateRange = string.Format("select * from [{0}] where  [Creation Date] >= '{1}' and [Creation Date] <= '{2}' COLLATE NOCASE", lstBoxTableName, startDateValue.Value.Date.ToString("yyyy-MM-dd HH:mm:ss"), endDateValue.Value.Date.AddHours(23).AddMinutes(59).AddSeconds(59).ToString("yyyy-MM-dd HH:mm:ss"));
                                }
                                else
                                {
                                    // Same range with the user clause and COLLATE NOCASE inside
                                    // parentheses.
                                    startDateEndDateRange = string.Format("select * from [{0}] where  [Creation Date] >= '{1}' and [Creation Date] <= '{2}' and ({3} COLLATE NOCASE)", "getallreportstbl", startDateValue.Value.Date.ToString("yyyy-MM-dd HH:mm:ss"), endDateValue.Value.Date.AddHours(23).AddMinutes(59).AddSeconds(59).ToString("yyyy-MM-dd HH:mm:ss"), GetUsersOperationsString(selectedUserIds));
                                }

                                // Opens the same file again, this time into the locals; the reader
                                // below uses the liteConn set by this call.
                                Common.OpenSQLConnection("", "", "", 0, "", out connection, out oledbconn, out liteConn, 2, "BuildAuditReportQuery", filePath);
                                // Runs the combined query through the SQLite reader helper.
                                var sqldr = Common.OpenLiteDataReaderWithQuery(startDateEndDateRange, liteConn, "BuildAuditReportQuery");

                                // Merges columns into results when rows exist.
                                if (sqldr.HasRows)
                                {
                                    for (int iCol = 0; iCol <= sqldr.FieldCount - 1; iCol++)
                                    {
                                        string colName = sqldr.GetName(iCol);
                                        if (!results.Columns.Contains(colName))
                                        {
                                            results.Columns.Add(colName, Type.GetType(sqldr.GetFieldType(iCol).FullName));
                                        }
                                    }
                                }

                                results1.Load(sqldr);

                                // Raw rows are appended by position.
                                foreach (DataRow dRow in results1.DefaultView.ToTable().Rows)
                                {
                                    try
                                    {
                                        int colCount = 0;
                                        DataRow workRow = results.NewRow();
                                        for (colCount = 0; colCount < results1.Columns.Count; colCount++)
                                        {
                                            workRow[colCount] = dRow.ItemArray[colCount];
                                        }
                                        results.Rows.Add(workRow);
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "buildauditreportquery", ex.Message);
                                    }
                                }
                            }
                            // Stops the loop after the first pass, so the combined file is read
                            // once per call.
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Anything not caught closer, such as a failure while reading the settings XML,
                // ends here; results is returned as far as it was built.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "BuildAuditReportQuery", ex.Message);
            }
            // The returned reference is the field's current table; the next call assigns a new
            // table, so this one is not cleared later.
            return results;
        }

        /// <summary>
        /// Builds one row per user with the latest Creation Date split into date and time, plus the
        /// Event Details of that latest event. It then adds a placeholder row for each directory
        /// user who has no event in the input. The input needs User id, Creation Date and Event
        /// Details columns.
        /// </summary>
        private DataTable GetAggregatedLastLoginTable(DataTable dtbl)
        {
            string methodName = "GetAggregatedLastLoginTable";
            DataTable resultDtbl = new DataTable();
            try
            {
                // All four columns are string columns, so dates and times are stored as text.
                resultDtbl.Columns.Add("User Name");
                resultDtbl.Columns.Add("Login Date");
                resultDtbl.Columns.Add("Login Time");
                resultDtbl.Columns.Add("Details");

                // Groups by lower-cased User id, so "A@x" and "a@x" become one user. Example: rows
                // at 08:00 and 17:30 on the same day give one group whose latest time is 17:30,
                // shown through ToShortTimeString as "17:30" or "5:30 PM" depending on the current
                // culture.
                var data = (from r in dtbl.AsEnumerable() group r by r.Field<String>("User id").ToLower() into grp
                            select new
                            {
                                // The lower-cased key becomes the displayed user name.
                                UserName = grp.Key,
                                EventDate = Convert.ToDateTime(grp.Max(r => r["Creation Date"]), CultureInfo.InvariantCulture),
                                EventDate1  = Convert.ToDateTime(grp.Max(r => r["Creation Date"]), CultureInfo.InvariantCulture).ToShortDateString(),
                                EventTime = Convert.ToDateTime(grp.Max(r => r["Creation Date"]), CultureInfo.InvariantCulture).ToShortTimeString(),
                                EventDetails = grp.Where(r => Convert.ToDateTime(r["Creation Date"]) == Convert.ToDateTime(grp.Max(r1 => r1["Creation Date"]), CultureInfo.InvariantCulture)).Select(r => r.Field<String>("Event Details")).ToList()[0],
                            });

                // Enumerating the deferred query runs the grouping. A missing column throws here,
                // outside the inner try, so the outer catch logs it and the directory-user step is
                // skipped.
                foreach (var dataValue in data)
                {
                    try
                    {
                        DataRow dRow = resultDtbl.NewRow();
                        dRow["User Name"] = dataValue.UserName;
                        // The full DateTime value is stored into the string column, so it arrives
                        // as text.
                        dRow["Login Date"] = dataValue.EventDate;
                        dRow["Login Time"] = dataValue.EventTime;
                        dRow["Details"] = dataValue.EventDetails;
                        resultDtbl.Rows.Add(dRow);
                        // Accepting after each add leaves every row in the unchanged state.
                        resultDtbl.AcceptChanges();
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, methodName, ex.Message);
                    }
                }
                
              // User principal names from the directory; on any failure the list is empty and no
              // placeholder rows are added.
              var othereventusers = GetLicenseInfoUsers();

                foreach (string userval in othereventusers)
                {
                    // Adds a placeholder row for each directory user that has no event in the
                    // input. Because data is a deferred query, each check runs the whole grouping
                    // over dtbl again.
                    try
                    {
                        // Group keys are lower-cased, so Graph names are compared without regard
                        // to case.
                        if (data.Where(x => string.Equals(x.UserName, userval, StringComparison.OrdinalIgnoreCase)).ToList().Count == 0)
                        {
                            // Users without activity get blank date and time and a fixed text in
                            // Details.
                            DataRow dRow = resultDtbl.NewRow();
                            dRow["User Name"] = userval;
                            dRow["Login Date"] = "";
                            dRow["Login Time"] = "";
                            dRow["Details"] = "\n User not logged in for the past 90 days\n";
                            resultDtbl.Rows.Add(dRow);
                            resultDtbl.AcceptChanges();
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, methodName, ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, methodName, ex.Message);
            }
            return resultDtbl;
        }

        /// <summary>
        /// Pages through the users endpoint with a bearer token and returns each user's
        /// userPrincipalName. Errors are logged, and the list built so far is returned.
        /// </summary>
        public List<string> GetLicenseInfoUsers()
        {
            List<string> userList = new List<string>();
            try
            {
                RootObject dataObject = new RootObject();
                List<PropertyBag> userValues = new List<PropertyBag>();
                // Token text from the Common helper, sent as a bearer token on every page request.
                string authResult = Common.GetAuthResult();
                var httpClient = new HttpClient();
                // The header is set once on the client, so it applies to every paged request.
                httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + authResult);
                // The beta users endpoint under the configured resource URL.
                string apiUrl = Valuestore.AzureResourceUrl + "/beta/users";
                // Keeps requesting until a response has no nextPage. The first request uses the
                // base URL unless nextPage is already set.
                do
                {
                    if (!string.IsNullOrEmpty(dataObject.nextPage))
                    {
                        apiUrl = dataObject.nextPage;
                    }
                    // ResponseContentRead makes the task finish only after the whole body has been
                    // buffered.
                    var response = httpClient.GetAsync(apiUrl, HttpCompletionOption.ResponseContentRead).Result; // Blocking call!      
                    string jsonResult = response.Content.ReadAsStringAsync().Result;
                    try
                    {
                        // A failed status is logged with its reason phrase and body. Processing
                        // still continues with that body.
                        if (!response.IsSuccessStatusCode)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "enemerategetuser", response.ReasonPhrase);
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "enemerategetuser", jsonResult);
                        }
                    }
                    catch
                    {
                    }
                    // The body is deserialized as it is, so escaped characters inside string
                    // values are decoded.
                    dataObject = (RootObject)Newtonsoft.Json.JsonConvert.DeserializeObject(jsonResult, typeof(RootObject));
                    // A body without a value list throws here; the outer catch then ends paging.
                    foreach (PropertyBag value in dataObject.value)
                    {
                        try
                        {
                            userValues.Add(value);
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "enumerategetuser", ex.Message);

                        }
                    }
                } while (!string.IsNullOrEmpty(dataObject.nextPage));
                // Names are copied only after the last page, so an exception while paging returns
                // an empty list even if some pages were read.
                if (userValues != null && userValues.Count > 0)
                {
                    foreach (PropertyBag dataObject1 in userValues)
                    {
                        try
                        {
                            // A user without a principal name adds a null entry.
                            userList.Add(dataObject1.userPrincipalName);
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "getlicenseinfousers", ex.Message);

                        }
                    }

                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "GetLicenseInfoUsers", ex.Message);
            }
            return userList;
        }

        /// <summary>
        /// Summarises group-admin activity for the top users. Example with TopReportsTopUsers 1:
        /// rows "A@x" "Add member" twice and "a@x" "Remove member" once give user a@x with columns
        /// Add member 2, Remove member 1 and a total of 3, provided those display names are
        /// selected.
        /// </summary>
        private DataTable GetAggregatedGroupTable(DataTable dtbl)
        {
            string methodName = "GetAggregatedGroupTable";
            DataTable resultDtbl = new DataTable();
            try
            {
                // The first column holds the lower-cased user key.
                resultDtbl.Columns.Add("User Name");

                // Users are ranked by event count, highest first; ties keep the order in which
                // users first appear. Take limits the list to TopReportsTopUsers, and zero or a
                // negative value gives no rows. A null User id throws in the grouping and leaves
                // only the header.
                foreach (var accessedTime in (from r in dtbl.AsEnumerable() group r by r.Field<String>("User id").ToLower() into grp orderby grp.Count() descending select new { UserName = grp.Key, ActivityHits = grp.Count() }).Take(taskDetails.TopReportsTopUsers))
                {
                    try
                    {
                        DataRow dRow = resultDtbl.NewRow();
                        dRow["User Name"] = accessedTime.UserName;
                        // Counts this user's events per lower-cased operation, most frequent
                        // first.
                        foreach (var topCount in from r in dtbl.AsEnumerable().Where(x => x["User id"].ToString().ToLower() == accessedTime.UserName.ToLower()) group r by r.Field<String>("Operations").ToLower() into grp orderby grp.Count() descending select new { activityName = grp.Key, topHits = grp.Count() })
                        {
                            // Maps the operation to a selected EventDisplayName without regard to
                            // case. Operations matched only through Event count toward the total
                            // but get no column of their own.
                            var enventname = from w in selectedEventsFromUI.Cast<SelectedCategories>() where w.EventDisplayName.ToLower() == topCount.activityName select w.EventDisplayName;

                            if (enventname.ToList().Count > 0)
                            {
                                // A column is created the first time any user has that event.
                                // Users without it keep an empty cell.
                                if (!resultDtbl.Columns.Contains(enventname.ToList()[0]))
                                {
                                    resultDtbl.Columns.Add(enventname.ToList()[0]);
                                }
                                dRow[enventname.ToList()[0]] = topCount.topHits;
                            }
                        }
                        // The total column is added after the first user's event columns, so
                        // events first seen for later users appear to its right.
                        if (!resultDtbl.Columns.Contains("Total Group admin Activity count"))
                        {
                            resultDtbl.Columns.Add("Total Group admin Activity count");
                        }
                        dRow["Total Group admin Activity count"] = accessedTime.ActivityHits;
                        // A failure anywhere in this user's block, such as a null Operations
                        // value, leaves the user out and is logged.
                        resultDtbl.Rows.Add(dRow);
                        resultDtbl.AcceptChanges();
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, methodName, ex.Message);
                    }
                }
                // Records the CurrentDate of the last input row; an empty input throws here and is
                // logged.
                AggregatedDate = dtbl.Rows[dtbl.Rows.Count - 1]["CurrentDate"].ToString();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, methodName, ex.Message);
            }
            return resultDtbl;
        }

        /// <summary>
        /// Summarises role-admin activity for the top users, with one count column per matched
        /// selected event and a total. The ranking, matching and column rules are those of the
        /// group summary; only the total header differs.
        /// </summary>
        private DataTable GetAggregatedRoleTable(DataTable dtbl)
        {
            string methodName = "GetAggregatedRoleTable";
            DataTable resultDtbl = new DataTable();
            try
            {
                resultDtbl.Columns.Add("User Name");

                // Top users by event count, limited by TopReportsTopUsers; the keys are
                // lower-cased user ids.
                foreach (var accessedTime in (from r in dtbl.AsEnumerable() group r by r.Field<String>("User id").ToLower() into grp orderby grp.Count() descending select new { UserName = grp.Key, ActivityHits = grp.Count() }).Take(taskDetails.TopReportsTopUsers))
                {
                    try
                    {
                        DataRow dRow = resultDtbl.NewRow();
                        dRow["User Name"] = accessedTime.UserName;
                        // Per-operation counts for this user, compared in lower case.
                        foreach (var topCount in from r in dtbl.AsEnumerable().Where(x => x["User id"].ToString().ToLower() == accessedTime.UserName.ToLower()) group r by r.Field<String>("Operations").ToLower() into grp orderby grp.Count() descending select new { activityName = grp.Key, topHits = grp.Count() })
                        {
                            // A column exists only for operations whose lower-cased name equals a
                            // selected EventDisplayName.
                            var enventname = from w in selectedEventsFromUI.Cast<SelectedCategories>() where w.EventDisplayName.ToLower() == topCount.activityName select w.EventDisplayName;

                            if (enventname.ToList().Count > 0)
                            {
                                if (!resultDtbl.Columns.Contains(enventname.ToList()[0]))
                                {
                                    resultDtbl.Columns.Add(enventname.ToList()[0]);
                                }
                                dRow[enventname.ToList()[0]] = topCount.topHits;
                            }
                        }
                        // The total header is created once, after the first user's event columns.
                        if (!resultDtbl.Columns.Contains("Total Role admin Activity count"))
                        {
                            resultDtbl.Columns.Add("Total Role admin Activity count");
                        }
                        dRow["Total Role admin Activity count"] = accessedTime.ActivityHits;
                        resultDtbl.Rows.Add(dRow);
                        resultDtbl.AcceptChanges();
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, methodName, ex.Message);
                    }
                }
                // Stores the last input row's CurrentDate for the caller; it is not reached on
                // empty input.
                AggregatedDate = dtbl.Rows[dtbl.Rows.Count - 1]["CurrentDate"].ToString();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, methodName, ex.Message);
            }
            return resultDtbl;
        }

        /// <summary>
        /// Summarises user-admin activity for the top users in the same shape as the group summary,
        /// with a user-admin total column. The log label used here is the mailbox one.
        /// </summary>
        private DataTable GetAggregatedUserTable(DataTable dtbl)
        {
            string methodName = "GetAggregatedMailboxTable";
            DataTable resultDtbl = new DataTable();
            try
            {
                resultDtbl.Columns.Add("User Name");

                // Ranks users by lower-cased id and event count, and keeps the first
                // TopReportsTopUsers.
                foreach (var accessedTime in (from r in dtbl.AsEnumerable() group r by r.Field<String>("User id").ToLower() into grp orderby grp.Count() descending select new { UserName = grp.Key, ActivityHits = grp.Count() }).Take(taskDetails.TopReportsTopUsers))
                {
                    try
                    {
                        DataRow dRow = resultDtbl.NewRow();
                        dRow["User Name"] = accessedTime.UserName;
                        // Counts this user's operations in lower case, highest first.
                        foreach (var topCount in from r in dtbl.AsEnumerable().Where(x => x["User id"].ToString().ToLower() == accessedTime.UserName.ToLower()) group r by r.Field<String>("Operations").ToLower() into grp orderby grp.Count() descending select new { activityName = grp.Key, topHits = grp.Count() })
                        {
                            // The first selected EventDisplayName with the same lower-cased text
                            // becomes the column header.
                            var enventname = from w in selectedEventsFromUI.Cast<SelectedCategories>() where w.EventDisplayName.ToLower() == topCount.activityName select w.EventDisplayName;

                            if (enventname.ToList().Count > 0)
                            {
                                if (!resultDtbl.Columns.Contains(enventname.ToList()[0]))
                                {
                                    resultDtbl.Columns.Add(enventname.ToList()[0]);
                                }
                                dRow[enventname.ToList()[0]] = topCount.topHits;
                            }
                        }
                        // The user-admin total column is added on the first processed user.
                        if (!resultDtbl.Columns.Contains("Total User admin Activity count"))
                        {
                            resultDtbl.Columns.Add("Total User admin Activity count");
                        }
                        dRow["Total User admin Activity count"] = accessedTime.ActivityHits;
                        resultDtbl.Rows.Add(dRow);
                        resultDtbl.AcceptChanges();
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, methodName, ex.Message);
                    }
                }
                // CurrentDate of the last input row; an empty input is logged instead.
                AggregatedDate = dtbl.Rows[dtbl.Rows.Count - 1]["CurrentDate"].ToString();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, methodName, ex.Message);
            }
            return resultDtbl;
        }

        /// <summary>
        /// Summarises mailbox activity for the top users, with per-event columns and an Exchange
        /// mailbox total.
        /// </summary>
        private DataTable GetAggregatedMailboxTable(DataTable dtbl)
        {
            string methodName = "GetAggregatedMailboxTable";
            DataTable resultDtbl = new DataTable();
            try
            {
                resultDtbl.Columns.Add("User Name");

                // Top users by count, limited by TopReportsTopUsers.
                foreach (var accessedTime in (from r in dtbl.AsEnumerable() group r by r.Field<String>("User id").ToLower() into grp orderby grp.Count() descending select new { UserName = grp.Key, ActivityHits = grp.Count() }).Take(taskDetails.TopReportsTopUsers))
                {
                    try
                    {
                        DataRow dRow = resultDtbl.NewRow();
                        dRow["User Name"] = accessedTime.UserName;
                        // Per-operation counts for this user in lower case.
                        foreach (var topCount in from r in dtbl.AsEnumerable().Where(x => x["User id"].ToString().ToLower() == accessedTime.UserName.ToLower()) group r by r.Field<String>("Operations").ToLower() into grp orderby grp.Count() descending select new { activityName = grp.Key, topHits = grp.Count() })
                        {
                            // Maps operations to selected display names without regard to case.
                            var enventname = from w in selectedEventsFromUI.Cast<SelectedCategories>() where w.EventDisplayName.ToLower() == topCount.activityName select w.EventDisplayName;

                            if (enventname.ToList().Count > 0)
                            {
                                if (!resultDtbl.Columns.Contains(enventname.ToList()[0]))
                                {
                                    resultDtbl.Columns.Add(enventname.ToList()[0]);
                                }
                                dRow[enventname.ToList()[0]] = topCount.topHits;
                            }
                        }
                        // The mailbox total column is created once, after the first user's event
                        // columns.
                        if (!resultDtbl.Columns.Contains("Total Exchange mailbox Activity count"))
                        {
                            resultDtbl.Columns.Add("Total Exchange mailbox Activity count");
                        }
                        dRow["Total Exchange mailbox Activity count"] = accessedTime.ActivityHits;
                        resultDtbl.Rows.Add(dRow);
                        resultDtbl.AcceptChanges();
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, methodName, ex.Message);
                    }
                }
                // Sets AggregatedDate from the last row; on empty input it throws and is logged.
                AggregatedDate = dtbl.Rows[dtbl.Rows.Count - 1]["CurrentDate"].ToString();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, methodName, ex.Message);
            }
            return resultDtbl;
        }

        /// <summary>
        /// Summarises site-admin activity for the top users, with per-event columns and a
        /// site-admin total.
        /// </summary>
        private DataTable GetAggregatedSiteTable(DataTable dtbl)
        {
            string methodName = "GetAggregatedSiteTable";
            DataTable resultDtbl = new DataTable();
            try
            {
                resultDtbl.Columns.Add("User Name");

                // Ranks lower-cased user ids by event count and keeps TopReportsTopUsers of them.
                foreach (var accessedTime in (from r in dtbl.AsEnumerable() group r by r.Field<String>("User id").ToLower() into grp orderby grp.Count() descending select new { UserName = grp.Key, ActivityHits = grp.Count() }).Take(taskDetails.TopReportsTopUsers))
                {
                    try
                    {
                        DataRow dRow = resultDtbl.NewRow();
                        dRow["User Name"] = accessedTime.UserName;
                        // Groups this user's events by lower-cased operation, most frequent first.
                        foreach (var topCount in (from r in dtbl.AsEnumerable().Where(x => x["User id"].ToString().ToLower() == accessedTime.UserName.ToLower()) group r by r.Field<String>("Operations").ToLower() into grp orderby grp.Count() descending select new { activityName = grp.Key, topHits = grp.Count() }))
                        {
                            // Finds the selected display name whose lower-cased text equals the
                            // operation.
                            var enventname = from w in selectedEventsFromUI.Cast<SelectedCategories>() where w.EventDisplayName.ToLower() == topCount.activityName select w.EventDisplayName;


                            if (enventname.ToList().Count > 0)
                            {
                                if (!resultDtbl.Columns.Contains(enventname.ToList()[0]))
                                {
                                    resultDtbl.Columns.Add(enventname.ToList()[0]);
                                }
                                dRow[enventname.ToList()[0]] = topCount.topHits;
                            }
                        }
                        // The site-admin total header is added on the first user processed.
                        if (!resultDtbl.Columns.Contains("Total Site Admin Activity count"))
                        {
                            resultDtbl.Columns.Add("Total Site Admin Activity count");
                        }
                        dRow["Total Site Admin Activity count"] = accessedTime.ActivityHits;
                        resultDtbl.Rows.Add(dRow);
                        resultDtbl.AcceptChanges();
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, methodName, ex.Message);
                    }
                }
                // Takes CurrentDate from the last input row; it is not reached when the input is
                // empty.
                AggregatedDate = dtbl.Rows[dtbl.Rows.Count - 1]["CurrentDate"].ToString();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, methodName, ex.Message);
            }
            return resultDtbl;
        }

        /// <summary>
        /// Joins the operations into an OR clause, doubling single quotes. Example: ["A", "B'C"]
        /// gives "[Operations] = 'A' or [Operations] = 'B''C'". An empty list gives an empty
        /// string, and a null entry becomes ''.
        /// </summary>
        private string GetOperationsString(List<string> operationslist)
        {
            string operationString = string.Empty;
            try
            {
                foreach (string operationValue in operationslist)
                {
                    operationString += string.Format("[Operations] = '{0}' or ", (operationValue ?? string.Empty).Replace("'", "''"));
                }

                // The appended separator sits at the very end, so LastIndexOf finds it even when a
                // value itself contains " or ".
                int lastIndex = operationString.LastIndexOf(" or ");
                if (lastIndex != -1)
                {
                    operationString = operationString.Substring(0, lastIndex);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "GetOperationsString", ex.Message);
            }
            // Formatting with "{0}" returns the text unchanged.
            operationString = string.Format("{0}", operationString);
            return operationString;
        }

        /// <summary>
        /// Same construction as GetOperationsString for the [User Id] column. Example: ["u1", "u2"]
        /// gives "[User Id] = 'u1' or [User Id] = 'u2'".
        /// </summary>
        private string GetUsersOperationsString(List<string> operationslist)
        {
            string operationString = string.Empty;
            try
            {
                foreach (string operationValue in operationslist)
                {
                    // Quotes are doubled so an id containing ' stays inside its literal.
                    operationString += string.Format("[User Id] = '{0}' or ", (operationValue ?? string.Empty).Replace("'", "''"));
                }

                // Trims the trailing " or " added by the last iteration.
                int lastIndex = operationString.LastIndexOf(" or ");
                if (lastIndex != -1)
                {
                    operationString = operationString.Substring(0, lastIndex);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, "GetOperationsString", ex.Message);
            }
            operationString = string.Format("{0}", operationString);
            return operationString;
        }

        /// <summary>
        /// Counts events per ObjectId for AuditFolder6 (accessed) or AuditFolder7 (downloaded). It
        /// returns file name, URL and the count, most frequent first, with every file listed.
        /// </summary>
        private DataTable GetAggregatedTable(DataTable dtbl)
        {
            string methodName = "GetAggregatedTable";
            DataTable resultDtbl = new DataTable();
            try
            {
                // Same three-column layout that BuildAuditReportQuery rebuilds in results.
                resultDtbl.Columns.Add("File Name");
                resultDtbl.Columns.Add("File Url");
                if (taskDetails.ReportName == "AuditFolder6")
                {
                    resultDtbl.Columns.Add("File Accessed count");
                }
                else if (taskDetails.ReportName == "AuditFolder7")
                {
                    resultDtbl.Columns.Add("File Downloaded count");
                }

                // Any other report name leaves the table with its two name columns and no rows.
                if (taskDetails.ReportName == "AuditFolder6" || taskDetails.ReportName == "AuditFolder7")
                {
                    // Groups on the exact ObjectId text, so URLs differing only in case count
                    // separately.
                    foreach (var accessedTime in (from r in dtbl.AsEnumerable() group r by r.Field<String>("ObjectId") into grp orderby grp.Count() descending select new { FileUrl = grp.Key, AccessedHits = grp.Count() }))
                    {
                        try
                        {
                            DataRow fileRow = resultDtbl.NewRow();
                            // The file name is the text after the last slash or backslash, for
                            // example "/sites/a/docs/report.docx" gives "report.docx".
                            fileRow["File Name"] = Path.GetFileName(accessedTime.FileUrl);
                            fileRow["File Url"] = accessedTime.FileUrl;

                            if (taskDetails.ReportName == "AuditFolder6")
                            {
                                fileRow["File Accessed count"] = accessedTime.AccessedHits;
                            }
                            else if (taskDetails.ReportName == "AuditFolder7")
                            {
                                fileRow["File Downloaded count"] = accessedTime.AccessedHits;
                            }
                            resultDtbl.Rows.Add(fileRow);
                            resultDtbl.AcceptChanges();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, methodName, ex.Message);
                        }
                    }
                }
                // Records the last input row's CurrentDate; an empty input is logged instead.
                AggregatedDate = dtbl.Rows[dtbl.Rows.Count - 1]["CurrentDate"].ToString();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, methodName, ex.Message);
            }
            return resultDtbl;
        }

        /// <summary>
        /// Summarises file activity for the top users, with per-event columns and a file total.
        /// Ranking, matching and column rules follow the group summary.
        /// </summary>
        private DataTable GetAggregatedFileTable(DataTable dtbl)
        {
            string methodName = "GetAggregatedFileTable";
            DataTable resultDtbl = new DataTable();
            try
            {
                resultDtbl.Columns.Add("User Name");

                // Ranks lower-cased user ids by event count and takes TopReportsTopUsers of them.
                foreach (var accessedTime in (from r in dtbl.AsEnumerable() group r by r.Field<String>("User id").ToLower() into grp orderby grp.Count() descending select new { UserName = grp.Key, ActivityHits = grp.Count() }).Take(taskDetails.TopReportsTopUsers))
                {
                    try
                    {
                        DataRow dRow = resultDtbl.NewRow();
                        dRow["User Name"] = accessedTime.UserName;
                        // Counts this user's operations in lower case, highest first.
                        foreach (var topCount in (from r in dtbl.AsEnumerable().Where(x => x["User id"].ToString().ToLower() == accessedTime.UserName.ToLower()) group r by r.Field<String>("Operations").ToLower() into grp orderby grp.Count() descending select new { activityName = grp.Key, topHits = grp.Count() }))
                        {
                            // Selected display names, compared in lower case, supply the column
                            // headers.
                            var enventname = from w in selectedEventsFromUI.Cast<SelectedCategories>() where w.EventDisplayName.ToLower() == topCount.activityName select w.EventDisplayName;


                            if (enventname.ToList().Count > 0)
                            {
                                if (!resultDtbl.Columns.Contains(enventname.ToList()[0]))
                                {
                                    resultDtbl.Columns.Add(enventname.ToList()[0]);
                                }
                                dRow[enventname.ToList()[0]] = topCount.topHits;
                            }
                        }
                        // The file total column is added after the first user's event columns.
                        if (!resultDtbl.Columns.Contains("Total File Activity count"))
                        {
                            resultDtbl.Columns.Add("Total File Activity count");
                        }
                        dRow["Total File Activity count"] = accessedTime.ActivityHits;
                        resultDtbl.Rows.Add(dRow);
                        resultDtbl.AcceptChanges();
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, methodName, ex.Message);
                    }
                }
                // Stores CurrentDate from the last input row; on empty input it throws and is
                // logged.
                AggregatedDate = dtbl.Rows[dtbl.Rows.Count - 1]["CurrentDate"].ToString();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(fileName, methodName, ex.Message);
            }
            return resultDtbl;
        }

        /// <summary>
        /// Maps a storage table name back to its list name; the result is compared with
        /// SelectedCategories.Category.
        /// </summary>
        private string GetTabelNameFromClassName(string lstBoxTable)
        {
            string TableName = string.Empty;
            switch (lstBoxTable)
            {
                case "AuditFile":
                    TableName = "lstAuditFile";
                    break;
                case "AuditSharing":
                    TableName = "lstAuditSharing";
                    break;
                case "AuditSync":
                    TableName = "lstAuditSync";
                    break;
                case "AuditSiteAdmin":
                    TableName = "lstAuditSPAdmin";
                    break;
                case "AuditMailbox":
                    TableName = "lstAuditMailbox";
                    break;
                case "AuditUser":
                    TableName = "lstAuditUser";
                    break;
                case "AuditGroup":
                    TableName = "lstAuditGroup";
                    break;
                case "AuditAppAdmin":
                    TableName = "lstAuditApplication";
                    break;
                case "AuditRole":
                    TableName = "lstAuditRole";
                    break;
                case "AuditMicrosoft":
                    TableName = "lstAuditMicrosoftTeam";
                    break;
                case "AuditeDiscovery":
                    TableName = "lstAuditeDiscovery";
                    break;
                case "AuditFolder":
                    TableName = "lstAuditFolder";
                    break;
                case "AuditSitePermission":
                    TableName = "lstAuditSitePermission";
                    break;
                // Any unlisted name, including "AuditDirectory", maps to "lstAuditDirectory".
                default:
                    TableName = "lstAuditDirectory";
                    break;

            }
            return TableName;
        }

        /// <summary>
        /// Maps a list name to the storage table name used in file names and queries; for every
        /// entry of tables, GetTabelNameFromClassName maps the result back to the same list name.
        /// </summary>
        private string GetTableName(string lstBoxTable)
        {
            string TableName = string.Empty;
            switch (lstBoxTable)
            {
                case "lstAuditFile":
                    TableName = "AuditFile";
                    break;
                case "lstAuditSharing":
                    TableName = "AuditSharing";
                    break;
                case "lstAuditSync":
                    TableName = "AuditSync";
                    break;
                case "lstAuditSPAdmin":
                    TableName = "AuditSiteAdmin";
                    break;
                case "lstAuditMailbox":
                    TableName = "AuditMailbox";
                    break;
                case "lstAuditUser":
                    TableName = "AuditUser";
                    break;
                case "lstAuditGroup":
                    TableName = "AuditGroup";
                    break;
                case "lstAuditApplication":
                    TableName = "AuditAppAdmin";
                    break;
                case "lstAuditRole":
                    TableName = "AuditRole";
                    break;
                case "lstAuditMicrosoftTeam":
                    TableName = "AuditMicrosoft";
                    break;
                case "lstAuditeDiscovery":
                    TableName = "AuditeDiscovery";
                    break;
                case "lstAuditFolder":
                    TableName = "AuditFolder";
                    break;
                case "lstAuditSitePermission":
                    TableName = "AuditSitePermission";
                    break;
                // Any unlisted name, including "lstAuditDirectory", maps to "AuditDirectory".
                default:
                    TableName = "AuditDirectory";
                    break;

            }
            return TableName;
        }
    }
}

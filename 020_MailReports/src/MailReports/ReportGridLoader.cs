/*
 * Builds SQL for the selected report from its table list and per-table column lists, runs it
 * against whichever of three databases Valuestore.DBType selects, and loads the rows into a
 * DataTable for display. LoadGrid is the entry point. It calls BuildQuery, which opens connections
 * when needed and composes a SELECT DISTINCT over tables aliased T0, T1 and so on. BuildQuery then
 * either reads that query once or hands it to FillGrid, which runs it per recipient in
 * Valuestore.RecipientCollection and copies matching rows into a consolidated table. LoadGrid then
 * keeps only rows of the highest SessionIndex and drops the index columns. State is shared through
 * the public fields and Valuestore's static report settings, which BuildQuery reads and partly
 * writes back.
 */
namespace MailReports {
    using System.Data;
    using System.Data.SqlClient;
    using System.Data.OleDb;
    using System.Data.SQLite;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using MailSuite.Support;
    using Pelvera.Office.Application.Logging;
    using Common = MailSuite.Support.Common;
    using Valuestore = MailSuite.Support.Valuestore;
    using System.Text;
    using System.Windows.Forms;
    
    /// <summary>
    /// Holds the state of one report load in public fields. Callers may set FilterQuery and the
    /// three connections before LoadGrid, and read dgvExchangeReports, ConsQuery and
    /// ConsolidateTable afterwards. Nothing in this class clears dgvExchangeReports, so a second
    /// LoadGrid call on the same instance adds its rows to those already loaded.
    /// </summary>
    internal class ReportGridLoader
    {
        /// <summary>
        /// Receives every row read by BuildQuery and FillGrid. DataTable.Load appends rows when the
        /// table has no primary key, so rows from several recipients accumulate here. LoadGrid's
        /// session filter then works on the combined set.
        /// </summary>
        public DataTable dgvExchangeReports = new DataTable();
        /// <summary>
        /// SQL Server connection, used when Valuestore.DBType is 1. All three connections are
        /// produced together by Common.OpenSQLConnection whenever any of them is still null, so
        /// setting only this one beforehand does not prevent that call.
        /// </summary>
        public SqlConnection connection;
        /// <summary>
        /// OLE DB connection, used when Valuestore.DBType is 0; on this path FillGrid pauses before
        /// every recipient query.
        /// </summary>
        public OleDbConnection oledbconn;
        /// <summary>
        /// SQLite connection, used when Valuestore.DBType is 2; FillGrid's consolidation statements
        /// pass this field rather than the connection parameter, which BuildQuery sets to the same
        /// object.
        /// </summary>
        public SQLiteConnection sqlLiteCOnn;
        /// <summary>
        /// Extra predicate text inserted into the WHERE clause exactly as given, for example
        /// T1.[Alias] = 'x', so it must use the T0, T1 aliases in the order of the report's table
        /// list. BuildQuery turns null into an empty string, and an empty string means no filter.
        /// </summary>
        public string FilterQuery = string.Empty;
        /// <summary>
        /// Statement that creates the consolidated table. BuildQuery clears and rebuilds it on each
        /// call, and FillGrid may replace it with a recipient-narrowed copy before running it for
        /// the first recipient that returns rows.
        /// </summary>
        public string ConsQuery;
        /// <summary>
        /// Source name attached to log entries from BuildQuery, GetFieldsForRecipientTableName and
        /// FillGrid; LoadGrid logs under its own literal instead.
        /// </summary>
        private const string LogSource = "ManagerDisplayTable";
        public DataTable MainTable = new DataTable();
        /// <summary>
        /// Name of the consolidated table, built as tblReport_ plus the category, an underscore and
        /// the report id, for example tblReport_Mailbox_MB8. FillGrid creates it for the first
        /// recipient with rows and inserts into it for later ones.
        /// </summary>
        public string ConsolidateTable;

        #region method

        /// <summary>
        /// Loads the grid.
        /// </summary>
        /// <returns></returns>
        public DataTable LoadGrid()
        {
            // BuildQuery fills dgvExchangeReports before anything is read here. It logs its own
            // failures instead of raising them, so after a failed build this method simply sees an
            // empty or partly filled table.
            BuildQuery();
            DataTable dtGrid = new DataTable();
            try
            { 
                int maximumSessionNumber = 0;

                // dtGrid starts as the same object as dgvExchangeReports, so the first row filter
                // and column removal act on the loaded table itself. Each ToTable call below then
                // gives dtGrid a new, separate table, and later blocks work on that copy.
                dtGrid = dgvExchangeReports;
                // Rows loaded from several sessions carry different SessionIndex values, and this
                // block keeps only the latest. Example: rows with SessionIndex 3, 3 and 5 give a
                // maximum of 5, the filter becomes SessionIndex = 5, and only the third row
                // survives the copy.
                if (dgvExchangeReports.Columns.Contains("SessionIndex"))
                {
                    // Field<int> requires every value in the column to be a non-null int. On a
                    // table that has the column but no rows, Max throws InvalidOperationException;
                    // the outer catch logs it and the method returns the loaded table without
                    // filtering.
                    maximumSessionNumber = dgvExchangeReports.AsEnumerable().Max(r => r.Field<int>("SessionIndex"));

                    // A maximum of 0 sets no filter, so every row is kept; the column is still
                    // removed and the view still copied.
                    if (maximumSessionNumber !=0)
                    {
                        // The filter is set on the table's DefaultView, not on the table, so it
                        // takes effect only through the ToTable copy below.
                        dtGrid.DefaultView.RowFilter = string.Format("SessionIndex = {0}", maximumSessionNumber);
                    }
                    try
                    {
                        // The index column is dropped so it does not appear in the grid. If
                        // removal fails, the error is logged and the view is still copied, so the
                        // returned table may then still show the column.
                        dtGrid.Columns.Remove("SessionIndex");                                           
                    }
                    catch (Exception e)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("displayname", "LoadGrid", e.Message);
                    }
                    // ToTable copies the rows that pass the view's filter, with the table's
                    // remaining columns, into a new DataTable that dtGrid now refers to.
                    dtGrid = dtGrid.DefaultView.ToTable();
                }

                // When a loaded table has two columns named SessionIndex, the second one gets a 1
                // suffix; this block repeats the same latest-session filter on that copy, which
                // belongs to the second joined table.
                if (dgvExchangeReports.Columns.Contains("SessionIndex1"))
                {

                    // The maximum is taken from dgvExchangeReports, which still holds every loaded
                    // row, while the filter below is set on dtGrid, which may already be the
                    // filtered copy from the first block.
                    maximumSessionNumber = dgvExchangeReports.AsEnumerable().Max(r => r.Field<int>("SessionIndex1"));

                    if (maximumSessionNumber != 0)
                    {
                        // Filtering again on the suffixed copy keeps rows whose second table also
                        // belongs to the latest session of that table.
                        dtGrid.DefaultView.RowFilter = string.Format("SessionIndex1 = {0}", maximumSessionNumber);
                    }

                    try
                    {
                                         
                        // Only the suffixed copy is removed here; the unsuffixed column was
                        // already taken off by the first block when present.
                        dtGrid.Columns.Remove("SessionIndex1");
                    }
                    catch (Exception e)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("displayname", "LoadGrid", e.Message);
                    }
                    // A second copy is needed because the filter just set lives on dtGrid's view
                    // and is otherwise not applied to the returned table.
                    dtGrid = dtGrid.DefaultView.ToTable();
                }

                // Handles index columns that arrive prefixed with their table alias. The maximum
                // of T0.SessionIndex alone decides which rows stay, and the T1 and T2 copies are
                // then removed without being filtered on.
                if (dgvExchangeReports.Columns.Contains("T0.SessionIndex"))
                {
                    maximumSessionNumber = dgvExchangeReports.AsEnumerable().Max(r => r.Field<int>("T0.SessionIndex"));

                    if (maximumSessionNumber != 0)
                    {
                        dtGrid.DefaultView.RowFilter = string.Format("T0.SessionIndex = {0}", maximumSessionNumber);
                    }
                    try
                    {

                        // Columns are removed in the order T0, T1, T2. If a later one is absent,
                        // Remove throws ArgumentException, the earlier removals stay done, and the
                        // catch logs it before the copy below still runs.
                        dtGrid.Columns.Remove("T0.SessionIndex");
                        dtGrid.Columns.Remove("T1.SessionIndex");
                        dtGrid.Columns.Remove("T2.SessionIndex");
                    }
                    catch (Exception e)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("displayname", "LoadGrid", e.Message);
                    }
                    // The copy applies the T0 filter and gives the final table returned to the
                    // caller.
                    dtGrid = dtGrid.DefaultView.ToTable();

                }
            }
            catch (Exception ex)
            {
                // Any failure in the filtering steps is logged, and the method returns whatever
                // dtGrid held at that moment: the loaded table itself or one of the filtered
                // copies.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("displayname", "LoadGrid", ex.Message);
            }
            return dtGrid;
        }

        /// <summary>
        /// Builds the report query and loads the report data.
        /// </summary>
        private void BuildQuery()
        {
            // Collects the SELECT list, for example T0.[Object Name],T0.[Display Name],T1.[Alias],
            // with every column qualified by its table alias.
            StringBuilder columnnames = new StringBuilder("");
            List<string> tablenames;
            // Collects the FROM list with aliases, for example MailboxGeneral T0,MailboxQuota T1;
            // listing the tables with commas makes the WHERE text the only join between them.
            StringBuilder tablenameswithIndex = new StringBuilder("");
            // Collects the WHERE text that ties each later table to T0, plus any report-specific
            // condition; it is filled only for the recipient-based categories.
            StringBuilder joinquery = new StringBuilder("");
            // Replaced by the table list from GetTableNames before it is read, so its initial size
            // does not limit the number of tables.
            string[] strTypeTable = new string[6];
            // First holds the report condition from GetReportCondition and is later overwritten
            // with the full grid query that FillGrid or the direct reader runs.
            string TableName = string.Empty;
            string FilterWhere = string.Empty;
            // Cleared on each call, so the check before the consolidation statement always finds
            // it empty and rebuilds it for the current report.
            ConsQuery = string.Empty;
            // Null is turned into an empty string so every later IsNullOrEmpty check and
            // concatenation treats no filter the same way.
            FilterQuery = FilterQuery ?? string.Empty;
            try
            {              
                // The database name is derived from the tenant name in Valuestore and is used only
                // if connections have to be opened below.
                string strDatabaseName = Common.GetReportDataBaseName(Valuestore.TenantName, "");
                // If any of the three connections is missing, all three are replaced through the
                // out parameters, so connections a caller set are overwritten in that case.
                if (connection == null || oledbconn == null || sqlLiteCOnn == null)
                {
                    Common.OpenSQLConnection(Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication, strDatabaseName, out connection, out oledbconn, out sqlLiteCOnn, Valuestore.DBType, "", Valuestore.accessdblocation);
                }
              

                // Recipient-based categories: their tables are joined per object, and the rows are
                // fetched one recipient at a time by FillGrid. A category in neither list does
                // nothing here, leaving dgvExchangeReports as it was.
                if (Valuestore.ReportCategory == "Mailbox" || Valuestore.ReportCategory == "mailbox1" || Valuestore.ReportCategory == "MailUser" || Valuestore.ReportCategory == "users1" || Valuestore.ReportCategory == "MailItem" || Valuestore.ReportCategory == "mailitem1" || Valuestore.ReportCategory == "DistributionGroup" || Valuestore.ReportCategory == "groups1" || Valuestore.ReportCategory == "MailContact" || Valuestore.ReportCategory == "contacts1" || Valuestore.ReportCategory == "PublicFolder" || Valuestore.ReportCategory == "publicfolders1" || Valuestore.ReportCategory == "SecurityImpactReport")
                {
                   
                    // The returned order fixes the aliases. The first table becomes T0, the base
                    // every other table is joined to, and also the table whose columns FillGrid's
                    // recipient predicates name.
                    ReportTableManager.GetTableNames(Valuestore.ReportId, Valuestore.ReportCategory, Valuestore.ReportName, out tablenames);
                    strTypeTable = tablenames.ToArray();
                    for (int k = 0; k <= strTypeTable.Length - 1; k++)
                    {
                        // If no column list matches this table and report, the lookup returns null
                        // and reading Length throws. The outer catch logs it, and nothing is
                        // loaded for this call.
                        string[] strFields = GetFieldsForRecipientTableName(strTypeTable[k], Valuestore.ReportId, Valuestore.ReportCategory);
                        for (int i = 0; i <= strFields.Length - 1; i++)
                        {

                            // The comma goes before every entry except the very first, across all
                            // tables, so the list never starts or ends with a comma.
                            if (string.IsNullOrEmpty(columnnames.ToString()))
                            {
                                // Qualifying each column with its alias keeps equal names apart,
                                // for example T0.[SessionIndex] and T1.[SessionIndex], which
                                // LoadGrid later sees as SessionIndex and SessionIndex1.
                                columnnames.Append("T" + k + "." + strFields[i]);
                            }
                            else
                            {
                                columnnames.Append(",T" + k + "." + strFields[i]);
                            }
                        }

                        if (string.IsNullOrEmpty(tablenameswithIndex.ToString()))
                        {
                            // The table appears with its alias, for example MailboxQuota T1,
                            // matching the prefix used for its columns above.
                            tablenameswithIndex.Append(strTypeTable[k] + " " + "T" + k);
                        }
                        else
                        {
                            tablenameswithIndex.Append("," + strTypeTable[k] + " " + "T" + k);
                        }


                        // For every report except MB20 the report's condition is looked up on each
                        // pass. For MB20 it is looked up only when the current table is
                        // InactiveMailboxes, and until then TableName stays empty.
                        if (Valuestore.ReportId != "MB20")
                        {
                            TableName = GetReportCondition(Valuestore.ReportId);
                        }
                        else if (strTypeTable[k] == "InactiveMailboxes")
                        {
                            TableName = GetReportCondition(Valuestore.ReportId);
                        }
                        // Reports without a condition get an empty string back, so nothing is
                        // appended for them.
                        if (!string.IsNullOrEmpty(TableName))
                        {
                            joinquery.Append(TableName);
                        }
                        // T0 needs no link to itself; each later table is tied to T0.
                        if (k > 0)
                        {
                            if (string.IsNullOrEmpty(joinquery.ToString()))
                            {
                                // With no text yet, the link is written without AND. MB10 links
                                // its tables on [Object Name]; every other report links them on
                                // [Object Path].
                                if (Valuestore.ReportId == "MB10")
                                {
                                    joinquery.Append("T0.[Object Name] = T" + k + ".[Object Name]");
                                }
                                else
                                {
                                    joinquery.Append("T0.[Object Path] = T" + k + ".[Object Path]");
                                }
                            }
                            else
                            {
                                // With text already present, the link is added with AND so it
                                // combines with the report condition or earlier links. Example
                                // with three tables and no condition: T0.[Object Path] =
                                // T1.[Object Path] AND T0.[Object Path] = T2.[Object Path].
                                if (strTypeTable[k] == "MailboxSize")
                                {
                                    joinquery.Append(" AND " + "T0.[Object Path] = T" + k + ".[Object Path]");
                                }
                                else
                                {
                                    joinquery.Append(" AND " + "T0.[Object Path] = T" + k + ".[Object Path]");
                                }
                            }
                        }
                    }

                    // FilterQuery holds any filter the caller set before LoadGrid, so the filter
                    // branches are reached when it is not empty.
                    FilterWhere = FilterQuery;
                    // The filter is wrapped in parentheses beside the join text so an OR inside
                    // either part cannot change how the other applies. Example: join T0.[Object
                    // Path] = T1.[Object Path] and filter T1.[Alias] = 'x' give WHERE (T0.[Object
                    // Path] = T1.[Object Path]) AND (T1.[Alias] = 'x').
                    if (joinquery.Length > 0)
                    {
                        if (!string.IsNullOrEmpty(FilterWhere))
                        {
                            TableName = "SELECT DISTINCT " + columnnames.ToString() + " FROM " + tablenameswithIndex.ToString() + " WHERE (" + joinquery.ToString() + ") AND (" + FilterWhere + ")";
                        }
                        else
                        {
                            TableName = "SELECT DISTINCT " + columnnames.ToString() + " FROM " + tablenameswithIndex.ToString() + " WHERE " + joinquery.ToString();
                        }
                    }
                    else
                    {
                        // With a single table and no report condition there is no join text, so
                        // the filter alone, if set, forms the WHERE clause; FillGrid then starts
                        // its own WHERE clause when the filter is empty.
                        TableName = "SELECT DISTINCT " + columnnames.ToString() + " FROM " + tablenameswithIndex.ToString();
                        if (!string.IsNullOrEmpty(FilterWhere))
                        {
                            TableName = TableName + " WHERE " + FilterWhere;
                        }
                    }
                    // ConsQuery was cleared at the top of this method, so this block runs on every
                    // call and rebuilds the statement for the current report.
                    if (string.IsNullOrEmpty(ConsQuery))
                    {
                        // Example: category Mailbox and report MB8 give tblReport_Mailbox_MB8.
                        ConsolidateTable = "tblReport_" + Valuestore.ReportCategory + "_" + Valuestore.ReportId;
                        // Valuestore keeps the name so other code reading Valuestore can find the
                        // table built by this load.
                        Valuestore.strPreviousReportConsolidateTableName = ConsolidateTable;
                        // For DG3, DG8 and DG9 the consolidation statement is the plain grid query
                        // without INTO. Every other report copies its rows into the named table
                        // with SELECT ... INTO.
                        if (Valuestore.ReportId != "DG3" && Valuestore.ReportId != "DG8" && Valuestore.ReportId != "DG9")
                        {
                            if (joinquery.Length > 0)
                            { 
                                if (!string.IsNullOrEmpty(FilterWhere))
                                {
                                    // SELECT ... INTO creates the named table from the query
                                    // result, using the same column list and conditions as the
                                    // grid query, so the table's columns line up with the later
                                    // INSERT INTO statements in FillGrid.
                                    ConsQuery = "SELECT DISTINCT " + columnnames.ToString() + " INTO  [" + ConsolidateTable + "] FROM " + tablenameswithIndex.ToString() + " WHERE (" + joinquery.ToString() + ") AND (" + FilterWhere + ")";
                                }
                                else
                                {
                                    ConsQuery = "SELECT DISTINCT " + columnnames.ToString() + " INTO  [" + ConsolidateTable + "] FROM " + tablenameswithIndex.ToString() + " WHERE " + joinquery.ToString();
                                }
                            }
                            else
                            {
                                // Without join text, the statement is the single-table copy,
                                // narrowed only by the filter when one is set.
                                ConsQuery = "SELECT DISTINCT " + columnnames.ToString() + " INTO  [" + ConsolidateTable + "] FROM " + tablenameswithIndex.ToString();
                                if (!string.IsNullOrEmpty(FilterWhere))
                                {
                                    ConsQuery = ConsQuery + " WHERE " + FilterWhere;
                                }
                            }
                        }
                        else
                        {
                            ConsQuery = TableName;
                        }
                    }
                    // Export reads from the consolidated table rather than the source tables,
                    // selecting [Object Name] first and then every column.
                    Valuestore.ExportQuery = "Select Distinct [Object Name],* From " + ConsolidateTable;
                     // FillGrid narrows the grid query to each recipient in turn, loads the rows
                     // into dgvExchangeReports and builds the consolidated table as it goes.
                     FillGrid(TableName, connection, oledbconn,sqlLiteCOnn,Valuestore.DBType);
                }
                else if (Valuestore.ReportCategory == "Other" || Valuestore.ReportCategory == "mailboxstats1" || Valuestore.ReportCategory == "License" || Valuestore.ReportCategory == "license1" || Valuestore.ReportCategory == "license2" || Valuestore.ReportCategory == "lstteams" || Valuestore.ReportCategory == "lstteamsSecurity" || Valuestore.ReportCategory == "TeamsGeneralInformation" || Valuestore.ReportCategory == "TeamsSecurityReports")
                {
                    // As above, the table order fixes the aliases T0, T1 and so on, and a null
                    // column list makes the loop fail and log.
                    ReportTableManager.GetTableNames(Valuestore.ReportId, Valuestore.ReportCategory, Valuestore.ReportName, out tablenames);
                    strTypeTable = tablenames.ToArray();
                    for (int k = 0; k <= strTypeTable.Length - 1; k++)
                    {
                        string[] strFields = GetFieldsForRecipientTableName(strTypeTable[k], Valuestore.ReportId, Valuestore.ReportCategory);
                        for (int i = 0; i <= strFields.Length - 1; i++)
                        {

                            if (string.IsNullOrEmpty(columnnames.ToString()))
                            {
                                columnnames.Append("T" + k + "." + strFields[i]);
                            }
                            else
                            {
                                columnnames.Append(",T" + k + "." + strFields[i]);
                            }
                        }

                        if (string.IsNullOrEmpty(tablenameswithIndex.ToString()))
                        {
                            tablenameswithIndex.Append(strTypeTable[k] + " " + "T" + k);
                        }
                        else
                        {
                            tablenameswithIndex.Append("," + strTypeTable[k] + " " + "T" + k);
                        }
                        // The filter and the query are recomputed on every pass, so only the text
                        // from the last pass, which covers every table, is used below.
                        FilterWhere = FilterQuery;
                        if (!string.IsNullOrEmpty(FilterWhere))
                        {
                            // ExportFilter records whether a caller filter is part of the query
                            // that ExportQuery will hold.
                            Valuestore.ExportFilter = true;
                        }
                        else
                        {
                            Valuestore.ExportFilter = false;
                        }
                        // joinquery is never appended to in this branch, so the query always takes
                        // the form without join text: all tables listed after FROM, with only the
                        // filter, if any, as WHERE.
                        if (joinquery.Length > 0)
                        {
                            if (!string.IsNullOrEmpty(FilterWhere))
                            {
                                TableName = "SELECT DISTINCT " + columnnames.ToString() + " FROM " + tablenameswithIndex.ToString() + " WHERE (" + joinquery.ToString() + ") AND (" + FilterWhere + ")";
                            }
                            else
                            {
                                TableName = "SELECT DISTINCT " + columnnames.ToString() + " FROM " + tablenameswithIndex.ToString() + " WHERE " + joinquery.ToString();
                            }
                        }
                        else
                        {
                            TableName = "SELECT DISTINCT " + columnnames.ToString() + " FROM " + tablenameswithIndex.ToString();
                            if (!string.IsNullOrEmpty(FilterWhere))
                            {
                                TableName = TableName + " WHERE " + FilterWhere;
                            }
                        }
                    }

                    // Here ExportQuery is the grid query itself, since no consolidated table is
                    // built for these categories.
                    Valuestore.ExportQuery = TableName;
                    SqlDataReader myReaderExport = null;
                    OleDbDataReader myReaderExportOLEDB = null;
                    SQLiteDataReader myReaderExportOLEDBSQLLITE = null;
                    // DBType selects the provider: 1 opens a SQL Server reader, 0 an OLE DB reader
                    // and 2 a SQLite reader. Any other value opens no reader and loads nothing.
                    if (Valuestore.DBType==1)
                    {
                         myReaderExport = Common.OpenDataReaderWithQuery(TableName, connection, "");
                    }
                   
                    else if (Valuestore.DBType==0)
                    {
                         myReaderExportOLEDB = Common.OpenOleDataReaderWithQuery(TableName, oledbconn, true, "");
                    }
                    else if (Valuestore.DBType == 2)
                    {
                        myReaderExportOLEDBSQLLITE = Common.OpenLiteDataReaderWithQuery(TableName, sqlLiteCOnn, "");
                    }
                    // If the selected helper returns null, reading HasRows throws and the outer
                    // catch logs it. Rows are loaded only when the reader reports at least one
                    // row.
                    if (Valuestore.DBType==1)
                    {
                        if (myReaderExport.HasRows)
                        {
                            dgvExchangeReports.Load(myReaderExport);
                        }
					}
					else if (Valuestore.DBType == 0)
					{
						if (myReaderExportOLEDB.HasRows)
						{
							dgvExchangeReports.Load(myReaderExportOLEDB);
						}
					}
					else if (Valuestore.DBType == 2)
					{
						if (myReaderExportOLEDBSQLLITE.HasRows)
						{
							dgvExchangeReports.Load(myReaderExportOLEDBSQLLITE);
						}
					}
                }
            }

            catch (Exception ex)
            {
                // Every failure in building or running the query is logged rather than raised, so
                // LoadGrid continues with whatever dgvExchangeReports holds at that point.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(LogSource, "BuildQuery", ex.Message);
            }
        }


        /// <summary>
        /// Gets the fields of the specified table for the report.
        /// </summary>
        /// <param name="strtab">The strtab.</param>
        /// <param name="strReportId">The string report identifier.</param>
        /// <param name="strReportType">Type of the string report.</param>
        /// <returns></returns>
        private string[] GetFieldsForRecipientTableName(string strtab, string strReportId, string strReportType)
        {
            // Returns the bracketed column list for one table of a report, chosen by category
            // group, then report id, then table name. It stays null when no case matches, and the
            // caller then fails on Length and logs the error.
            string[] Field = null;
            try
            {
                // Square brackets quote names with spaces or parentheses, such as [Issue warning
                // at (KB)], so they can go straight into the SELECT list. Most lists end with
                // [SessionIndex], which LoadGrid uses to keep only the latest session.
                if (strReportType == "Mailbox" || strReportType == "mailbox1" || strReportType == "MailUser" || strReportType == "users1" || strReportType == "MailItem" || strReportType == "mailitem1")
                {
                    // Mailbox and mail-user ids that share a case return the same columns, and the
                    // table name picks between the general list and the type-specific list.
                    switch (strReportId)
                    {
                        case "MB1":
                        case "MU1":
                            // Both branches give the same list, so MB1 and MU1 return these
                            // contact columns for any table name.
                            if (strtab == "MailboxGeneral")
                            {
                                Field = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]", "[Initials]", "[Office]", "[Manager]", "[Assistant Name]", "[Department]", "[Company]", "[Phone]", "[Home Phone]", "[Mobile Phone]", "[Fax]", "[Pager]", "[Other Home Phone]", "[Other Mobile Phone]", "[Other Fax]", "[E-mail]", "[Notes]", "[Web Page]", "[Street Address]", "[State or Province]", "[Postal Code]", "[Post Office Box]", "[City]", "[Country or Region]", "[SessionIndex]" };
                            }
                            else
                            {
                                Field = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]", "[Initials]", "[Office]", "[Manager]", "[Assistant Name]", "[Department]", "[Company]", "[Phone]", "[Home Phone]", "[Mobile Phone]", "[Fax]", "[Pager]", "[Other Home Phone]", "[Other Mobile Phone]", "[Other Fax]", "[E-mail]", "[Notes]", "[Web Page]", "[Street Address]", "[State or Province]", "[Postal Code]", "[Post Office Box]", "[City]", "[Country or Region]", "[SessionIndex]" };
                            }
                            break;
                        case "MB2":
                        case "MU2":
                            if (strtab == "MailboxGeneral")
                            {
                                Field = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]", "[Created]", "[Modified]", "[SessionIndex]" };
                            }
                            else
                            {
                                Field = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]", "[Created]", "[Modified]", "[SessionIndex]" };
                            }
                            break;
                        // MB3 and MU3 pair a general table with an address table; any other table
                        // name leaves Field null.
                        case "MB3":
                        case "MU3":
                            if (strtab == "MailboxGeneral")
                            {
                                Field = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]", "[SessionIndex]" };
                            }
                            else if (strtab == "MailboxEmail" || strtab == "MailUserEmail")
                            {
                                Field = new string[] { "[Alias]", "[Email Address Type]", "[Email Address]", "[SessionIndex]" };
                            }
                            break;
                        // MB4 and MU4 read settings from MailboxQuota for mailboxes and from
                        // MailUserExSettings for mail users. The mail-user list has no retention,
                        // home server or storage limit columns.
                        case "MB4":
                        case "MU4":
                            if (strtab == "MailboxGeneral")
                            {
                                Field = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]", "[SessionIndex]" };
                            }
                            else if (strtab == "MailUserGeneral")
                            {
                                Field = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]", "[SessionIndex]" };
                            }
                            else if (strtab == "MailboxQuota")
                            {
                                Field = new string[] { "[Alias]", "[Managed Folder Mailbox Policy]", "[Retention Start Date]", "[Retention End Date]", "[Outgoing Message Size (KB)]", "[Incoming Message Size (KB)]", "[Accept Messages From]", "[Reject Messages From]", "[Require That All Senders Are Authenticated]", "[Home Server]", "[Issue warning at (KB)]", "[Prohibit send at (KB)]", "[Prohibit send and receive at (KB)]", "[Deleted Item Retention Settings]", "[Keep Deleted Item For (days)]", "[Forwarding Address To]", "[Give Send On Behalf Of Permission To]", "[Do Not Permanently Delete Items]", "[Deliver Messages To Both Forwarding Address And Mailbox]", "[Recipient Limits]", "[SessionIndex]" };
                            }
                            else if (strtab == "MailUserExSettings")
                            {
                                Field = new string[] { "[Alias]", "[Outgoing Message Size (KB)]", "[Incoming Message Size (KB)]", "[Accept Messages From]", "[Reject Messages From]", "[Require That All Senders Are Authenticated]", "[Forwarding Address To]", "[Give Send On Behalf Of Permission To]", "[Deliver Messages To Both Forwarding Address And Mailbox]", "[Recipient Limits]", "[SessionIndex]" };
                            }
                            break;
                        case "MB5":
                        case "MU5":
                            if (strtab == "MailboxGeneral")
                            {
                                Field = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]", "[SessionIndex]" };
                            }
                            else if (strtab == "MailUserGeneral")
                            {
                                Field = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]", "[SessionIndex]" };
                            }
                            else if (strtab == "MailboxQuota" || strtab == "MailUserExSettings")
                            {
                                Field = new string[] { "[Alias]", "[Outgoing Message Size (KB)]", "[Incoming Message Size (KB)]", "[SessionIndex]" };
                            }
                            break;
                        case "MB6":
                        case "MU6":
                            if (strtab == "MailboxGeneral")
                            {
                                Field = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]", "[SessionIndex]" };
                            }
                            else if (strtab == "MailUserGeneral")
                            {
                                Field = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]", "[SessionIndex]" };
                            }
                            else if (strtab == "MailboxQuota" || strtab == "MailUserExSettings")
                            {
                                Field = new string[] { "[Alias]", "[Accept Messages From]", "[Reject Messages From]", "[Require That All Senders Are Authenticated]", "[SessionIndex]" };
                            }
                            break;
                        case "MB7":
                            if (strtab == "MailboxGeneral")
                            {
                                Field = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]", "[SessionIndex]" };
                            }
                            else if (strtab == "MailUserGeneral")
                            {
                                Field = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]", "[SessionIndex]" };
                            }
                            else if (strtab == "MailboxQuota")
                            {
                                Field = new string[] { "[Alias]", "[Managed Folder Mailbox Policy]", "[Retention Start Date]", "[Retention End Date]", "[SessionIndex]" };
                            }
                            break;
                        case "MB8":
                            if (strtab == "MailboxGeneral")
                            {
                                Field = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]", "[SessionIndex]" };
                            }
                            else if (strtab == "MailboxQuota")
                            {
                                Field = new string[] { "[Alias]", "[Home Server]", "[Issue warning at (KB)]", "[Prohibit send at (KB)]", "[Prohibit send and receive at (KB)]", "[Deleted Item Retention Settings]", "[Keep Deleted Item For (days)]", "[Do Not Permanently Delete Items]", "[SessionIndex]" };
                            }
                            break;
                        case "MB9":
                            if (strtab == "MailboxGeneral")
                            {
                                Field = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]", "[SessionIndex]" };
                            }
                            else if (strtab == "MailboxQuota")
                            {
                                Field = new string[] { "[Alias]", "[Forwarding Address To]", "[Give Send On Behalf Of Permission To]", "[Deliver Messages To Both Forwarding Address And Mailbox]", "[Recipient Limits]", "[SessionIndex]" };
                            }
                            break;
                        case "MB10":
                            if (strtab == "MailboxGeneral")
                            {
                                Field = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]", "[SessionIndex]" };
                            }
                            else if (strtab == "MailboxPermission")
                            {
                                Field = new string[] { "[User]", "[Type]", "[Permission]", "[Inherited]", "[State]", "[Inheritance Type]", "[SessionIndex]" };
                            }
                            break;
                        // These reports read one table that also supplies [Object Name] and
                        // [Display Name]. GetReportCondition adds the hidden-from-address-book
                        // condition for MB11 and MU7.
                        case "MB11":
                        case "MU7":

                            if (strtab == "MailboxQuota" || strtab == "MailUserExSettings")
                            {
                                Field = new string[] { "[Object Name]", "[Display Name]", "[Alias]", "[SessionIndex]" };
                            }
                            break;
                        // MB12 reads MailboxQuota alone; its condition keeps rows whose display
                        // name is shared with another object.
                        case "MB12":

                            if (strtab == "MailboxQuota")
                            {
                                Field = new string[] { "[Object Name]", "[Display Name]", "[Alias]", "[SessionIndex]" };
                            }
                            break;
                        // MB13 reads MailboxQuota alone, with the custom-quota condition from
                        // GetReportCondition.
                        case "MB13":

                            if (strtab == "MailboxQuota")
                            {
                                Field = new string[] { "[Object Name]", "[Display Name]", "[Alias]", "[Home Server]", "[Mailbox Plan]", "[Issue warning at (KB)]", "[Prohibit send at (KB)]", "[Prohibit send and receive at (KB)]", "[SessionIndex]" };
                            }
                            break;
                        case "MB14":
                            if (strtab == "MailboxGeneral")
                            {
                                Field = new string[] { "[Object Name]", "[Display Name]", "[E-mail]", "[First Name]", "[Last Name]", "[SessionIndex]" };
                            }
                            if (strtab == "MailboxQuota")
                            {
                                Field = new string[] { "[Alias]", "[Home Server]", "[Mailbox Plan]", "[Issue warning at (KB)]", "[Prohibit send at (KB)]", "[Prohibit send and receive at (KB)]", "[SessionIndex]" };
                            }
                            else if (strtab == "MailboxSize")
                            {
                                Field = new string[] { "[Mailbox Type]", "[Database Name]", "[Total Size (KB)]", "[Total number of items]", "[Last Logon Time]", "[Last Logoff Time]", "[Deleted Items (KB)]", "[Storage Limits]", "[Total number of associated messages]", "[Total number of deleted items]", "[Last Logged On User Account]", "[SessionIndex]" };
                            }
                            break;
                        case "MB15":

                            if (strtab == "MailboxGeneral")
                            {
                                Field = new string[] { "[Object Name]", "[Display Name]", "[E-mail]", "[First Name]", "[Last Name]", "[SessionIndex]" };
                            }
                            else if (strtab == "MailboxFolderSecurity")
                            {
                                Field = new string[] { "[Folder Name]", "[Folder Path]", "[Account Name]", "[Permission Level]", "[SessionIndex]" };
                            }
                            break;
                        // MB16 reads MailboxQuota alone, and GetReportCondition leaves out
                        // disabled accounts.
                        case "MB16":

                            if (strtab == "MailboxQuota")
                            {
                                Field = new string[] { "[Object Name]", "[Display Name]", "[E-mail]", "[Alias]", "[Home Server]", "[Mailbox Plan]", "[Issue warning at (KB)]", "[Prohibit send at (KB)]", "[Prohibit send and receive at (KB)]", "[SessionIndex]" };
                            }
                            break;
                        case "MB17":
                            if (strtab == "MailboxGeneral")
                            {
                                Field = new string[] { "[Object Name]", "[Display Name]", "[E-mail]", "[First Name]", "[Last Name]", "[SessionIndex]" };
                            }
                            else if (strtab == "MailboxFolderProperties")
                            {
                                Field = new string[] { "[Folder Name]", "[Folder Path]", "[Total Size (KB)]", "[Created Date]", "[Folder Type]", "[Items in Folder]", "[Deleted Items in Folder]", "[Items in Folder and Subfolders]", "[Deleted Items in Folder and Subfolders]", "[SessionIndex]" };
                            }
                            break;
                        case "MB18":
                            if (strtab == "MailboxGeneral")
                            {
                                Field = new string[] { "[Object Name]", "[Display Name]", "[E-mail]", "[First Name]", "[Last Name]", "[SessionIndex]" };
                            }
                            else if (strtab == "MailboxFolderAttachment")
                            {
                                Field = new string[] { "[Folder Name]", "[Folder Path]", "[Attachment Name]", "[Attachment Extension]", "[Attachment Path]", "[Attachment Size]", "[Last Access Time]", "[SessionIndex]" };
                            }
                            break;
                        case "MB19":
                            if (strtab == "MailboxGeneral")
                            {
                                Field = new string[] { "[Object Name]", "[Display Name]", "[E-mail]", "[First Name]", "[Last Name]", "[SessionIndex]" };
                            }
                            else if (strtab == "MailboxSize")
                            {
                                Field = new string[] { "[Mailbox Type]", "[Database Name]", "[Total Size (KB)]", "[Total number of items]", "[Last Logon Time]", "[Last Logoff Time]", "[Deleted Items (KB)]", "[Storage Limits]", "[Total number of associated messages]", "[Total number of deleted items]", "[Last Logged On User Account]", "[SessionIndex]" };
                            }
                            break;

                        // MBL20 reads one table; FillGrid matches its rows on [Object Name] rather
                        // than [Object Path].
                        case "MBL20":

                            if (strtab == "MailboxLastLogon")
                            {
                                Field = new string[] { "[Object Name]", "[Display Name]", "[Alias]", "[Email Address]", "[Last Logon Time]", "[Last Logoff Time]", "[Created Date]", "[Modified Date]", "[SessionIndex]" };
                            }
                            break;

                        // MB20 joins MailboxGeneral to InactiveMailboxes, and BuildQuery adds the
                        // last-logon cutoff once it reaches InactiveMailboxes.
                        case "MB20":
                            if (strtab == "MailboxGeneral")
                            {
                                Field = new string[] { "[Object Name]", "[Display Name]", "[E-mail]", "[First Name]", "[Last Name]", "[SessionIndex]" };
                            }
                            else if (strtab == "InactiveMailboxes")
                            {
                                Field = new string[] { "[Mailbox Type]", "[Database Name]", "[Total Size (KB)]", "[Total number of items]", "[Last Logon Time]", "[Last Logoff Time]", "[Deleted Items (KB)]", "[Storage Limits]", "[Total number of associated messages]", "[Total number of deleted items]", "[Last Logged On User Account]", "[SessionIndex]" };
                            }
                            break;
                        // All mail item ids share this case, so the table name alone picks the
                        // columns. Most item tables return the same item columns, such as From,
                        // To, Subject, size and dates.
                        case "MI1":
                        case "MI2":
                        case "MI3":
                        case "DMI3":
                        case "MI4":
                        case "MI5":
                        case "MI6":
                        case "MI7":
                        case "MI8":
                        case "MI9":
                        case "MI10":
                        case "MI11":
                        case "MI12":
                        case "MI13":
                            if (strtab == "MailboxGeneral")
                            {
                                Field = new string[] { "[Object Name]", "[Display Name]", "[E-mail]", "[First Name]", "[Last Name]", "[SessionIndex]" };
                            }
                            else if (strtab == "ReadMailItem")
                            {
                                Field = new string[] { "[Folder Name]", "[Folder Path]", "[Count]", "[From]", "[To]", "[Subject]", "[Item Size (KB)]", "[Has Attachments]", "[Item Created Date]", "[Item Received Date]", "[Item Sent Date]", "[Item Last Modified Name]", "[Item Last Modified Time]", "[SessionIndex]" };
                            }
                            else if (strtab == "UnreadMailItem")
                            {
                                Field = new string[] { "[Folder Name]", "[Folder Path]", "[Count]", "[From]", "[To]", "[Subject]", "[Item Size (KB)]", "[Has Attachments]", "[Item Created Date]", "[Item Received Date]", "[Item Sent Date]", "[Item Last Modified Name]", "[Item Last Modified Time]", "[SessionIndex]" };
                            }
                            else if (strtab == "DeletedMailItem")
                            {
                                Field = new string[] { "[Folder Name]", "[Folder Path]", "[Count]", "[From]", "[To]", "[Subject]", "[Item Size (KB)]", "[Has Attachments]", "[Item Created Date]", "[Item Received Date]", "[Item Sent Date]", "[Item Last Modified Name]", "[Item Last Modified Time]", "[SessionIndex]" };
                            }
                            else if (strtab == "RecoverDeletedMailItem")
                            {
                                Field = new string[] { "[Folder Name]", "[Folder Path]", "[Count]", "[From]", "[To]", "[Subject]", "[Item Size (KB)]", "[Has Attachments]", "[Item Created Date]", "[Item Received Date]", "[Item Sent Date]", "[Item Last Modified Name]", "[Item Last Modified Time]", "[SessionIndex]" };
                            }
                            else if (strtab == "HighMailItem")
                            {
                                Field = new string[] { "[Folder Name]", "[Folder Path]", "[Count]", "[From]", "[To]", "[Subject]", "[Item Size (KB)]", "[Has Attachments]", "[Item Created Date]", "[Item Received Date]", "[Item Sent Date]", "[Item Last Modified Name]", "[Item Last Modified Time]", "[SessionIndex]" };
                            }
                            else if (strtab == "LowMailItem")
                            {
                                Field = new string[] { "[Folder Name]", "[Folder Path]", "[Count]", "[From]", "[To]", "[Subject]", "[Item Size (KB)]", "[Has Attachments]", "[Item Created Date]", "[Item Received Date]", "[Item Sent Date]", "[Item Last Modified Name]", "[Item Last Modified Time]", "[SessionIndex]" };
                            }
                            else if (strtab == "JunkMailItem")
                            {
                                Field = new string[] { "[Folder Name]", "[Folder Path]", "[Count]", "[From]", "[To]", "[Subject]", "[Item Size (KB)]", "[Has Attachments]", "[Item Created Date]", "[Item Received Date]", "[Item Sent Date]", "[Item Last Modified Name]", "[Item Last Modified Time]", "[SessionIndex]" };
                            }
                            else if (strtab == "MailItemSummary")
                            {
                                // MailItemSummary carries per-mailbox totals together with
                                // per-folder counts in one row layout.
                                Field = new string[] { "[Email Address]", "[Total number of folders]", "[Total number of items]", "[Total number of read items]", "[Total number of unread items]", "[Total number of appointments]", "[Total Number of tasks]", "[Total Number of contacts]", "[Folder name]", "[Folder path]", "[Number of Subfolders]", "[Number of items]", "[Number of read items]", "[Number of unread items]", "[SessionIndex]" };
                            }
                            else if (strtab == "ExternalInboxItem1")
                            {
                                Field = new string[] { "[From]", "[To]", "[Subject]", "[Folder Name]", "[Folder Path]", "[Item Size (KB)]", "[Has Attachments]", "[Item Created Date]", "[Item Received Date]", "[Item Sent Date]", "[Item Last Modified Name]", "[Item Last Modified Time]", "[SessionIndex]" };
                            }
                            else if (strtab == "ExternalSentItem1")
                            {
                                Field = new string[] { "[From]", "[To]", "[Subject]", "[Folder Name]", "[Folder Path]", "[Item Size (KB)]", "[Has Attachments]", "[Item Created Date]", "[Item Received Date]", "[Item Sent Date]", "[Item Last Modified Name]", "[Item Last Modified Time]", "[SessionIndex]" };
                            }
                            else if (strtab == "MailSendAs")
                            {
                                Field = new string[] { "[Folder Name]", "[Folder Path]", "[Count]", "[From]", "[To]", "[Subject]", "[Item Size (KB)]", "[Has Attachments]", "[Item Created Date]", "[Item Received Date]", "[Item Sent Date]", "[Item Last Modified Name]", "[Item Last Modified Time]", "[SessionIndex]" };
                            }
                            else if (strtab == "MailVolumeCountSentAndReceived")
                            {
                                // One column per hour of the day, 24 in all, followed by [Total
                                // Count].
                                Field = new string[] { "[Display Name]", "[E-mail Address]", "[Folder Path]", "[Folder Name]", "[Date]", "[00:00 to 00:59]", "[01:00 to 01:59]", "[02:00 to 02:59]", "[03:00 to 03:59]", "[04:00 to 04:59]", "[05:00 to 05:59]", "[06:00 to 06:59]", "[07:00 to 07:59]", "[08:00 to 08:59]", "[09:00 to 09:59]", "[10:00 to 10:59]", "[11:00 to 11:59]", "[12:00 to 12:59]", "[13:00 to 13:59]", "[14:00 to 14:59]", "[15:00 to 15:59]", "[16:00 to 16:59]", "[17:00 to 17:59]", "[18:00 to 18:59]", "[19:00 to 19:59]", "[20:00 to 20:59]", "[21:00 to 21:59]", "[22:00 to 22:59]", "[23:00 to 23:59]", "[Total Count]", "[SessionIndex]" };
                            }
                            else if (strtab == "MailItemDetails_2")
                            {
                                // MailItemDetails_2 supplies [Email Address], the column FillGrid
                                // matches for MI12, MI13 and the reports named Mail Item Details
                                // and Mail Attachments.
                                Field = new string[] { "[Email Address]", "[Folder Name]", "[Folder Path]", "[Count]", "[From]", "[From Address]", "[To]", "[To Address]", "[Cc]", "[Cc Address]", "[Subject]", "[Item Size (KB)]", "[Has Attachments]", "[Attachment Name]", "[Attachment Size (KB)]", "[Is Read]", "[Item Created Date]", "[Item Received Date]", "[Item Sent Date]", "[Item Last Modified Name]", "[Item Last Modified Time]", "[SessionIndex]" };
                            }
                            break;
                    }
                }
                // Group and contact ids are paired by number, DG1 with MC1 and so on; the table
                // name picks the list where the two kinds differ.
                if (strReportType == "DistributionGroup" || strReportType == "groups1" || strReportType == "MailContact" || strReportType == "contacts1")
                {
                    switch (strReportId)
                    {
                        case "DG1":
                        case "MC1":

                            // These are two separate checks, but one table name can match at most
                            // one of them.
                            if (strtab == "DistributionGroupGeneral")
                            {
                                Field = new string[] { "[Object Name]", "[Display Name]", "[Alias]", "[E-mail]", "[Recipient Type]", "[Group Type]", "[Managed By]", "[SessionIndex]" };
                            }
                            if (strtab == "MailContactGeneral")
                            {
                                Field = new string[] { "[Object Name]", "[Display Name]", "[Alias]", "[E-mail]", "[Recipient Type]", "[Max Recipient Per Message]", "[Use Mapi Rich Text Format]", "[Use Prefer Message Format]", "[Message Format]", "[Message Body Format]", "[SessionIndex]" };
                            }
                            break;
                        case "DG2":
                        case "MC2":

                            if (strtab == "DistributionGroupGeneral" || strtab == "MailContactGeneral")
                            {
                                Field = new string[] { "[Object Name]", "[Display Name]", "[Alias]", "[E-mail]", "[Created]", "[Modified]", "[SessionIndex]" };
                            }
                            break;
                        // DG3, DG8 and DG9 are the reports whose consolidation statement is built
                        // without INTO in BuildQuery.
                        case "DG3":
                        case "MC3":

                            if (strtab == "DistributionGroupEmail" || strtab == "MailContactEmail")
                            {
                                Field = new string[] { "[Object Name]", "[Display Name]", "[Alias]", "[Email Address Type]", "[Email Address]", "[SessionIndex]" };
                            }
                            break;
                        case "DG4":
                        case "MC4":

                            if (strtab == "DistributionGroupGeneral" || strtab == "MailContactGeneral")
                            {
                                Field = new string[] { "[Object Name]", "[Display Name]", "[E-mail]", "[Alias]", "[Outgoing Message Size (KB)]", "[Incoming Message Size (KB)]", "[Accept Messages From]", "[Reject Messages From]", "[Require That All Senders Are Authenticated]", "[SessionIndex]" };
                            }
                            break;
                        case "DG5":
                        case "MC5":

                            if (strtab == "DistributionGroupGeneral" || strtab == "MailContactGeneral")
                            {
                                Field = new string[] { "[Object Name]", "[Display Name]", "[Alias]", "[Outgoing Message Size (KB)]", "[Incoming Message Size (KB)]", "[SessionIndex]" };
                            }
                            break;
                        case "DG6":
                        case "MC6":

                            if (strtab == "DistributionGroupGeneral" || strtab == "MailContactGeneral")
                            {
                                Field = new string[] { "[Object Name]", "[Display Name]", "[Alias]", "[Accept Messages From]", "[Reject Messages From]", "[Require That All Senders Are Authenticated]", "[SessionIndex]" };
                            }
                            break;

                        case "DG7":
                        case "MC7":
                            if (strtab == "DistributionGroupGeneral" || strtab == "MailContactGeneral")
                            {
                                Field = new string[] { "[Object Name]", "[Display Name]", "[Alias]", "[E-mail]", "[SessionIndex]" };
                            }
                            break;
                        // DG8 joins the group table to its member table, so a group's name is
                        // repeated on every member row.
                        case "DG8":
                            if (strtab == "DistributionGroupGeneral")
                            {
                                Field = new string[] { "[Object Name]", "[Display Name]", "[SessionIndex]" };
                            }
                            else if (strtab == "DistributionGroupMember")
                            {
                                Field = new string[] { "[Number of members]", "[Member Name]", "[First Name]", "[Last Name]", "[Alias]", "[E-mail]", "[Company]", "[SessionIndex]" };
                            }
                            break;
                        case "DG9":

                            if (strtab == "DistributionGroupGeneral")
                            {
                                Field = new string[] { "[Object Name]", "[Display Name]", "[Alias]", "[E-mail]", "[Member Join Restriction]", "[Member Depart Restriction]", "[SessionIndex]" };
                            }
                            break;
                    }
                }
                // Public folder reports read PublicFolderGeneral for most ids. PF3, PF4, PF9, PF10
                // and PF11 add email, quota, permission or size tables.
                if (strReportType == "PublicFolder" || strReportType == "publicfolders1")
                {
                    switch (strReportId)
                    {
                        case "PF1":

                            if (strtab == "PublicFolderGeneral")
                            {
                                Field = new string[] { "[Object Name]", "[Display name]", "[Alias name]", "[E-mail address]", "[Folder name]", "[Recipient type]", "[Address list membership]", "[SessionIndex]" };
                            }
                            break;
                        case "PF2":

                            if (strtab == "PublicFolderGeneral")
                            {
                                Field = new string[] { "[Object Name]", "[Display name]", "[Alias name]", "[E-mail address]", "[Folder name]", "[Created]", "[Modified]", "[SessionIndex]" };
                            }
                            break;
                        case "PF3":

                            if (strtab == "PublicFolderEmail")
                            {
                                Field = new string[] { "[Object Name]", "[Display name]", "[Alias name]", "[Folder name]", "[E-mail address type]", "[E-mail address]", "[SessionIndex]" };
                            }
                            break;
                        case "PF4":

                            if (strtab == "PublicFolderGeneral")
                            {
                                Field = new string[] { "[Object Name]", "[Display name]", "[Alias name]", "[E-mail address]", "[Recipient type]", "[SessionIndex]" };
                            }
                            if (strtab == "PublicFolderQuota")
                            {
                                Field = new string[] { "[Folder name]", "[Folder path]", "[Issue warning quota at (KB)]", "[Prohibit post quota at (KB)]", "[Maximum item size]", "[Age limit]", "[Keep deleted item for (days)]", "[SessionIndex]" };
                            }
                            break;
                        case "PF5":

                            if (strtab == "PublicFolderGeneral")
                            {
                                Field = new string[] { "[Object Name]", "[Display name]", "[Alias name]", "[E-mail address]", "[Folder name]", "[Outgoing message size (KB)]", "[Incoming message size (KB)]", "[Accept messages from]", "[Reject messages from]", "[Require that all senders are authenticated]", "[Forwarding address to]", "[Give send on behalf of permission to]", "[Deliver messages to both forwarding address and mailbox]", "[SessionIndex]" };
                            }
                            break;
                        case "PF6":

                            if (strtab == "PublicFolderGeneral")
                            {
                                Field = new string[] { "[Object Name]", "[Display name]", "[Alias name]", "[E-mail address]", "[Folder name]", "[Outgoing message size (KB)]", "[Incoming message size (KB)]", "[SessionIndex]" };
                            }
                            break;
                        case "PF7":

                            if (strtab == "PublicFolderGeneral")
                            {
                                Field = new string[] { "[Object name]", "[Display name]", "[Alias name]", "[E-mail address]", "[Folder name]", "[Accept messages from]", "[Reject messages from]", "[Require That All Senders Are Authenticated]", "[SessionIndex]" };
                            }
                            break;
                        case "PF8":

                            if (strtab == "PublicFolderGeneral")
                            {
                                Field = new string[] { "[Object Name]", "[Display name]", "[Alias name]", "[E-mail address]", "[Folder name]", "[SessionIndex]" };
                            }
                            break;
                        case "PF9":

                            if (strtab == "PublicFolderGeneral")
                            {
                                Field = new string[] { "[Object Name]", "[Display name]", "[Alias name]", "[E-mail address]", "[SessionIndex]" };
                            }
                            else if (strtab == "PublicFolderPermission")
                            {
                                Field = new string[] { "[Folder name]", "[Folder path]", "[Permissions]", "[SessionIndex]" };
                            }
                            break;
                        // PF10 and PF11 return the same columns for both of their tables.
                        case "PF10":
                        case "PF11":
                            if (strtab == "PublicFolderGeneral")
                            {
                                Field = new string[] { "[Object Name]", "[Display name]", "[Alias name]", "[E-mail address]", "[SessionIndex]" };
                            }
                            else if (strtab == "PublicFolderSize")
                            {
                                Field = new string[] { "[Folder name]", "[Folder path]", "[Owner count]", "[Contact count]", "[Total Size (KB)]", "[Total number of items]", "[Created time]", "[Last Modified Time]", "[Deleted Items (KB)]", "[Total number of associated messages]", "[Total number of deleted items]", "[SessionIndex]" };
                            }
                            break;
                        case "PF12":

                            if (strtab == "PublicFolderGeneral")
                            {
                                Field = new string[] { "[Object Name]", "[Display name]", "[Alias name]", "[E-mail address]", "[Folder name]", "[Folder path]", "[SessionIndex]" };
                            }
                            break;
                    }
                }
                // Each activity or usage report reads one table; any other table name leaves Field
                // null.
                if (strReportType == "Other" || strReportType == "mailboxstats1")
                {
                    switch (strReportId)
                    {
                        case "OT1":

                            if (strtab == "OtherMailboxActivity")
                            {
                                Field = new string[] { "[Tenant Name]", "[Date]", "[Total number of active mailboxes]", "[Number of accounts created]", "[Number of accounts deleted]", "[SessionIndex]" };
                            }
                            break;
                        case "OT2":

                            if (strtab == "OtherGroupActivity")
                            {
                                Field = new string[] { "[Tenant name]", "[Date]", "[Group created]", "[Group deleted]", "[SessionIndex]" };
                            }
                            break;
                        case "OT3":

                            if (strtab == "OtherMailboxUsage")
                            {
                                Field = new string[] { "[Tenant name]", "[Date]", "[Total number of mailboxes]", "[Total number of inactive mailboxes]", "[Number of mailboxes exceeded warning size]", "[Number of mailboxes which uses less than 25% of its quota]", "[SessionIndex]" };
                            }
                            break;
                        case "OT4":

                            if (strtab == "OtherMailboxDetailUsage")
                            {
                                Field = new string[] { "[User name]", "[E-mail address]", "[Mailbox plan]", "[Tenant name]", "[Date]", "[Mailbox size (bytes)]", "[Current mailbox size (bytes)]", "[Percentage used]", "[Inactive]", "[Issue warning when exceeds (bytes)]", "[Exceeded warning quota]", "[SessionIndex]" };
                            }
                            break;
                    }
                }
                // License ids come in groups of three that share a list. The L3 and L4 groups
                // return their list for any table name, because no table check surrounds them.
                if (strReportType == "License" || strReportType == "license1" || strReportType == "license2")
                {
                    switch (strReportId)
                    {
                        case "L1":
                        case "LI1":
                        case "LI5":
                            if (strtab == "LicenseinfoOrganization_1")
                            {
                                Field = new string[] { "[Sku Part Number]", "[Sku id]", "[License Id]", "[License Applies To]", "[Capability Status]", "[Active Units]", "[Consumed Units]", "[Suspended units]", "[Warning units]", "[Service Plan Name]", "[Service Plan Id]", "[Provisioning Status]", "[Service Applies To]", "[SessionIndex]" };
                            }
                            break;
                        case "L2":
                        case "LI2":
                        case "LI6":

                           if (strtab == "LicenseinfoUsers_2")
                            {
                                Field = new string[] { "[Display name]", "[First name]", "[Last name]", "[E-mail address]", "[Mobile Phone]", "[Department]", "[Licensed]", "[Sku Part Number]", "[Sku id]", "[Service Plan Name]", "[Provisioning Status]", "[Usage location]", "[SessionIndex]" };
                            }
                            break;
                        case "L3":
                        case "LI3":
                        case "LI7":

                           
                                Field = new string[] { "[Sku Part Number]", "[Sku id]", "[Service Plan Name]", "[Provisioning Status]", "[Display name]", "[First name]", "[Last name]", "[E-mail address]", "[Mobile Phone]", "[Department]", "[Licensed]", "[Usage location]", "[SessionIndex]" };
                            
                            break;
                        case "L4":
                        case "LI4":
                        case "LI8":

                                Field = new string[] { "[Sku Part Number], [Service name]", "[Service status]", "[Assigned License Count]", "[SessionIndex]" };
                        
                            break;
                        case "L11":
                        case "LI11":
                        case "LI12":
                            // This list has no [SessionIndex], so LoadGrid finds no index column
                            // for these reports and keeps every row.
                            Field = new string[] { "[Group Name]", "[Group Address]", "[Service Plan Name]", "[Sku Part Number]", "[Total Count]" };
                            break;

                    }
                }
                // Each team report accepts two ids, and each pair is tied to a single table name.
                if (strReportType == "lstteams" || strReportType == "lstteamsSecurity" || strReportType == "TeamsGeneralInformation" || strReportType == "TeamsSecurityReports")
                {
                    switch (strReportId)
                    {
                        case "TeamsLstBoxItem":
                        case "LstTeams":
                            if (strtab == "TeamsGeneral")
                            {
                                Field = new string[] { "[Display Name]", "[Mail Id]", "[Description]", "[Created Date]", "[Visibility]", "[Number of Channels]", "[Number of Members]", "[SessionIndex]" };
                            }
                            break;
                        case "TeamsDeletedLstBoxItem":
                        case "LstDeletedTeams":
                            if (strtab == "TeamsDeletedGeneral")
                            {
                                Field = new string[] { "[Display Name]", "[Mail Address]", "[Description]", "[Created Date]", "[Deleted Date]", "[Visibility]", "[SessionIndex]" };
                            }
                            break;
                        case "TeamMembersLstBoxItem":
                        case "LstTeamsMembers":
                            if (strtab == "TeamMembersGeneral")
                            {
                                Field = new string[] { "[Teams Name]", "[Address of Teams]", "[Number of Members]", "[Member Name]", "[Mail Id]", "[SessionIndex]" };
                            }
                            break;
                        case "TeamsOwnersLstBoxItem":
                        case "LstTeamOwners":
                            if (strtab == "TeamsOwnersGeneral_1")
                            {
                                Field = new string[] { "[Teams Name]", "[Address of Teams]", "[Number of Owners]", "[Owner Name]", "[Mail Address]", "[SessionIndex]" };
                            }
                            break;
                        case "TeamsUserMembershipLstBoxItem":
                        case "LstMembership":
                            if (strtab == "TeamsUserMembership")
                            {
                                Field = new string[] { "[User Name]", "[Mail Address]", "[Name of the Teams]", "[Address of the Teams]", "[SessionIndex]" };
                            }
                            break;
                        case "TeamsUsers":
                        case "LstEnabledTeams":
                            if (strtab == "TeamsUsers")
                            {
                                Field = new string[] { "[User Name]", "[Mail Address]", "[SessionIndex]" };
                            }
                            break;
                        case "TeamsChannelsLstBoxItem":
                        case "LstTeamChannels":
                            if (strtab == "TeamsChannelsGeneral_1")
                            {
                                Field = new string[] { "[Teams Name]", "[Address of Teams]", "[Number of Channels]", "[Channel Name]", "[Mail Address]", "[Membership Type]", "[SessionIndex]" };
                            }
                            break;
                        case "TeamExternalMembersLstBoxItem":
                        case "LstExternalMembers":
                            if (strtab == "TeamExternalMembers")
                            {
                                Field = new string[] { "[Teams Name]", "[Address of Teams]", "[Member Name]", "[Mail Id]", "[SessionIndex]" };
                            }
                            break;
                        case "TeamExternalOwnersLstBoxItem":
                        case "LstExternalOwners":
                            if (strtab == "TeamExternalOwners")
                            {
                                Field = new string[] { "[Teams Name]", "[Address of Teams]", "[Owner Name]", "[Mail Id]", "[SessionIndex]" };
                            }
                            break;
                        case "LstOwnersNotMember":
                            if (strtab == "TeamsOwnersNotMembersGeneral")
                            {
                                Field = new string[] { "[Teams Name]", "[Address of Teams]", "[Owner Name]", "[Mail Address]", "[SessionIndex]" };
                            }
                            break;
                        case "TeamsMeetingsLstBoxItem":
                        case "LstMeetings":
                            if (strtab == "TeamsMeetingsGeneral_1")
                            {
                                Field = new string[] { "[Subject]", "[Start Time]", "[End Time]", "[Recurrence]", "[Location]", "[Organizer]", "[Required Attendees]", "[Optional Attendees]", "[Importance]", "[Reminder before start (in mins)]", "[SessionIndex]" };
                            }
                            break;
                        case "TeamsApplicationsLstBoxItem":
                        case "LstTeamApps":
                            if (strtab == "TeamsApplicationsGeneral")
                            {
                                Field = new string[] { "[Teams Name]", "[Application Name]", "[Version]", "[SessionIndex]" };
                            }
                            break;
                        case "TeamsTabsLstBoxItem":
                        case "LstChannelTabs":
                            if (strtab == "TeamsTabsGeneral")
                            {
                                Field = new string[] { "[Teams Name]", "[Channel Name]", "[Tab Name]", "[Tab Type]", "[Web Url]", "[Content Url]", "[Distribution Method]", "[SessionIndex]" };
                            }
                            break;
                    }
                }
                // This group accepts two category names besides SecurityImpactReport, but
                // BuildQuery routes only SecurityImpactReport to the recipient path.
                if (strReportType == "SecurityImpactReport" || strReportType == "ExchangeSecurityReport" || strReportType == "SharepointOneDriveReport")
                {
                    switch (strReportId)
                    {
                        case "MNO1":
                        case "SMA1":
                        case "EMNO1":
                        case "ESMA1":
                            if (strtab == "NonOwnerMailboxAccessReport_1" || strtab == "SharedMailboxAccessReport_1")
                            {
                                Field = new string[] { "[Mailbox Name]", "[Mailbox E-mail Address]", "[Identity]", "[User or Group Name]", "[Account Type]", "[User or Group E-mail Address]", "[Access Rights]", "[SessionIndex]" };
                            }
                            break;
                        // Site reports return their columns for any table name.
                        case "MSAP1":
                        case "SPSAP1":
                            Field = new string[] { "[Personal Site Of (User)]", "[Personal Site Email]", "[Personal Site URL]", "[Site Admin Access]", "[SessionIndex]" };
                            break;
                        case "MODAP1":
                        case "SPODAP1":

                            Field = new string[] { "[Personal Site Of (User)]", "[Personal Site Email]", "[Personal Site URL]", "[User or Group Name]", "[Email Address]", "[Type]", "[Permission Levels]", "[SessionIndex]" };

                            break;
                        // MOPU1 and MONPU1 return identical user columns; which users appear
                        // depends on the tables GetTableNames gives each of them.
                        case "MOPU1":
                            Field = new string[] { "[Display Name]", "[First Name]", "[Last Name]", "[E-mail Address]", "[Identity]", "[Mobile Phone]", "[Fax]", "[Office]", "[Title]", "[Department]", "[Blackberry User]", "[Licensed]", "[Street Address]", "[Postal Code]", "[City]", "[State or Province]", "[Country or Region]", "[Usage Location]", "[Last Password Change]", "[Created Date]", "[Modified Date]", "[SessionIndex]" };
                            break;
                        case "MONPU1":
                           
                            Field = new string[] { "[Display Name]", "[First Name]", "[Last Name]", "[E-mail Address]", "[Identity]", "[Mobile Phone]", "[Fax]", "[Office]", "[Title]", "[Department]", "[Blackberry User]", "[Licensed]", "[Street Address]", "[Postal Code]", "[City]", "[State or Province]", "[Country or Region]", "[Usage Location]", "[Last Password Change]", "[Created Date]", "[Modified Date]", "[SessionIndex]" };
                         
                            break;
                
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and null is returned, the same result as no match.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(LogSource, "GetFieldsForRecipientTableName()", ex.Message);
            }
            return Field;
        }


        /// <summary>
        /// Gets the report specific condition for the specified report identifier.
        /// </summary>
        /// <param name="strreportid">The strreportid.</param>
        /// <returns></returns>
        private string GetReportCondition(string strreportid)
        {
            // Returns a WHERE fragment for reports that need one and an empty string for every
            // other id. BuildQuery appends the fragment to its join text, so it may refer to alias
            // T0.
            string TableName = string.Empty;
            switch (strreportid)
            {
                case "MB11":
                case "MU7":
                case "DG7":
                case "MC7":
                case "PF8":
                    // The flag is stored as text, so it is compared with the string 'True' rather
                    // than a boolean.
                    TableName = "T0.[Mailboxes hidden from Address Book] = 'True'";
                    break;
                case "MB12":
                    // Correlated subquery: a T0 row is kept when MailboxQuota has another row with
                    // the same [Display Name] under a different [Object Path], that is, a display
                    // name used by more than one object.
                    TableName = "[Display Name] IN (SELECT DISTINCT [Display Name] from [MailboxQuota] T1 WHERE T0.[OBJECT Path] <> T1.[OBJECT Path])";
                    break;
                case "MB13":
                    // Picks mailboxes that do not use the database default quota and whose warning
                    // level is 0.
                    TableName = "T0.[Use Default DB Quota] = 'False' And T0.[Issue warning at (KB)] = 0";
                    break;
                case "MB16":
                    // Keeps only rows flagged 'False', leaving disabled accounts out of the
                    // report.
                    TableName = "T0.[Account is disabled] = 'False'";
                    break;
                case "MB20":
                    DateTime finalday;
                    // The cutoff is the start of the day InactiveDays days before now. With
                    // InactiveDays 30, any time on the current day gives midnight 30 days earlier,
                    // so the time part is always 00:00:00.
                    DateTime day = DateTime.Now;
                    day = day.AddDays(-IxneVio.MainUI.InactiveDays);
                    finalday = day.Date;
                    // The value is wrapped in # signs, a date-literal form some SQL dialects
                    // accept. The column is unqualified, so it refers to whichever listed table
                    // holds [Last Logon Time].
                    TableName = string.Format("[Last Logon Time] < #{0}#", finalday.ToString("yyyy-MM-dd HH:mm:ss"));
                    break;
            }

            return TableName;
        }


        /// <summary>
        /// Escapes a value for use inside a quoted SQL literal.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        private static string EscapeSqlValue(string value)
        {
            // Doubles each single quote so the value stays a single string inside a '...' literal;
            // for example it's becomes it''s. Null passes through as null.
            return value == null ? null : value.Replace("'", "''");
        }


        /// <summary>
        /// Fills the grid for each selected recipient.
        /// </summary>
        /// <param name="TableName">Name of the table.</param>
        /// <param name="myConnection">My connection.</param>
        /// <param name="myConnectionOLEDB">My connection oledb.</param>
        /// <param name="myConnectionLite">My connection SQLite.</param>
        /// <param name="dbtype">The database type.</param>
        private void FillGrid(string TableName, SqlConnection myConnection, OleDbConnection myConnectionOLEDB,SQLiteConnection myConnectionLite, short dbtype)
        {
            // Runs the grid query once per recipient, narrowed to that recipient, and loads the
            // rows into dgvExchangeReports. It also builds the consolidated table: the first
            // recipient with rows runs ConsQuery, and each later one appends with INSERT INTO.
            string recipientId = string.Empty;
            string recipientPath = string.Empty;
            string[] ID;
            SqlDataReader myReader = null;
            SQLiteDataReader myReaderLite = null;
            string SelectQuery = string.Empty;
            // Starts at 1 and grows by one for each recipient whose query returned rows. It
            // decides between creating the consolidated table and appending to it.
            int before = 1;
            // Keeps the unnarrowed statement so each recipient's predicate is added to the base
            // text rather than to the previous recipient's version.
            string ConsBaseQuery = ConsQuery;
            try
            {
                // Without a recipient collection nothing is queried, and the table keeps whatever
                // rows it already had.
                if (Valuestore.RecipientCollection == null)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(LogSource, "FillGrid", "recipientcollectionvaluezero.");
                    return;
                }
                string strqry;
                foreach (KeyValuePair<string, string[]>
                    e in Valuestore.RecipientCollection)
                {
                    // The key is the recipient's object path, escaped so it can sit inside a
                    // quoted literal.
                    recipientPath = EscapeSqlValue(e.Key);

                    // The value array carries the recipient's identifiers at fixed positions.
                    ID = e.Value;
                    recipientId = string.Empty;
                    // When a recipient's value array is empty, recipientId stays empty and the recipient
                    // is skipped.
                    if (ID.Length != 0)
                    {
                        // The identifier comes from index 3 for MB10 and index 2 otherwise. A
                        // shorter array throws IndexOutOfRangeException, which reaches the outer
                        // catch and ends the loop.
                        if (Valuestore.ReportId == "MB10") recipientId = EscapeSqlValue(ID[3]);
                        else recipientId = EscapeSqlValue(ID[2]);
                    }
                    // When no identifier is found, the recipient is skipped so no earlier query
                    // runs again.
                    if (string.IsNullOrEmpty(recipientId))
                    {
                        continue;
                    }
                    if (!string.IsNullOrEmpty(recipientId))
                    {
                        // Cleared per recipient so no predicate from an earlier recipient carries
                        // over.
                        SelectQuery = string.Empty;
                        // Without a WHERE clause the recipient predicate starts one; otherwise it
                        // is joined with AND. The test is case-sensitive and also matches a WHERE
                        // inside a condition's subquery, as in MB12's.
                        if (!TableName.Contains("WHERE"))
                        {
                            if (Valuestore.ReportCategory == "SecurityImpactReport")
                            {
                                // Security reports match the recipient on T0.[Identity] using the
                                // identifier from the value array rather than the path.
                                SelectQuery = TableName + " WHERE T0.[Identity]='" + recipientId + "'";
                                // ConsQuery gains the same recipient predicate as the grid query,
                                // so the consolidated table holds the same rows the grid shows.
                                // Each recipient's predicate is added to the base consolidation
                                // query.
                                ConsQuery = ConsBaseQuery + " WHERE T0.[Identity]='" + recipientId + "'";
                            }
                            else if (Valuestore.ReportId == "MBL20")
                            {
                                SelectQuery = TableName + " WHERE T0.[Object Name]='" + EscapeSqlValue(ID[2]) + "'";
                                // The grid query and the consolidated query both match this
                                // report on Object Name using the same recipient value.
                                ConsQuery = ConsBaseQuery + " WHERE T0.[Object Name]='" + EscapeSqlValue(ID[2]) + "'";
                            }
                            else if (Valuestore.ReportId == "MI10")
                            {
                                // For MI10 ConsQuery is left without a recipient condition.
                                SelectQuery = TableName + " WHERE T0.[Object Path]='" + recipientPath + "'";
                            }
                            else if (Valuestore.ReportId == "MI12" || Valuestore.ReportName == "Mail Item Details" || Valuestore.ReportName == "Mail Attachments" || Valuestore.ReportId=="MI13")
                            {
                                // These reports match on the unqualified [Email Address] column
                                // using the recipient's key, not the identifier from the array.
                                SelectQuery = TableName + " WHERE [Email Address]='" + recipientPath + "'";
                                ConsQuery = ConsBaseQuery + " WHERE [Email Address]='" + recipientPath + "'";
                            }
                            else
                            {
                                // Default case: match on the object path, for example SELECT
                                // DISTINCT T0.[Object Name],... FROM MailboxQuota T0 WHERE
                                // T0.[Object Path]='path'.
                                SelectQuery = TableName + " WHERE T0.[Object Path]='" + recipientPath + "'";
                                ConsQuery = ConsBaseQuery + " WHERE T0.[Object Path]='" + recipientPath + "'";
                            }
                        }
                        else
                        {
                            // When a WHERE clause already exists, ConsQuery keeps its current text
                            // and only the grid query gains the recipient predicate.
                            if (Valuestore.ReportId == "MB10" || Valuestore.ReportId == "MBL20")
                            {
                                // MB10 and MBL20 match on [Object Name] using the value at index 2
                                // of the array.
                                SelectQuery = TableName + " And T0.[Object Name]='" + EscapeSqlValue(ID[2]) +"'";
                            }
                            else if (Valuestore.ReportId == "MI12" || Valuestore.ReportName == "Mail Item Details" || Valuestore.ReportName == "Mail Attachments" || Valuestore.ReportId == "MI13")
                            {
                                SelectQuery = TableName + " And [Email Address]='" + recipientPath + "'";
                            }
                            else
                            {
                                // The path predicate is added to the existing WHERE clause, so it
                                // also applies alongside any join text and caller filter.
                                SelectQuery = TableName + " And T0.[Object Path]='" + recipientPath + "'";
                            }
                        }
                    }
                    // dbtype chooses which reader is opened. Consolidation statements run through
                    // Common.ExecuteQuery with the field SQLite connection and Valuestore.DBType,
                    // which match what BuildQuery passes in.
                    if (dbtype == 0)
                    {
                        OleDbDataReader myReaderOLEDB = null;
                        // Waits half a second before each OLE DB query, so 40 recipients add at
                        // least 20 seconds on this path.
                        System.Threading.Thread.Sleep(500);
                        myReaderOLEDB = Common.OpenOleDataReaderWithQuery(SelectQuery, myConnectionOLEDB, true, "");
                       
                        // A null reader skips this recipient without loading rows or touching the
                        // consolidated table.
                        if (myReaderOLEDB != null)
                       
                        {
                            if (myReaderOLEDB.HasRows)
                            {
                                
                                try
                                {
                                    // Example: recipient A returns no rows, then B and C return
                                    // rows. A changes nothing, B runs ConsQuery to create the
                                    // table and sets before to 2, and C runs INSERT INTO with its
                                    // own SelectQuery.
                                    if (before == 1)
                                    {
                                        strqry = ConsQuery;
                                    }
                                    else
                                    {
                                        // INSERT INTO followed by the recipient's SELECT appends
                                        // its rows. The column list matches the created table
                                        // because both statements share the same SELECT list.
                                        strqry = "INSERT INTO [" + ConsolidateTable + "] " + SelectQuery;
                                    }
                                    // The statement runs while the reader is still open. On this
                                    // path errors are logged locally, and the loop goes on to load
                                    // this recipient and the next.
                                    Common.ExecuteQuery(strqry, myConnection, myConnectionOLEDB,sqlLiteCOnn,Valuestore.DBType, "FrmDisplay-FillGrid");
                                    before=before + 1;
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(LogSource, "FillGrid", ex.Message);
                                }
                            }
                            // Rows are loaded after the consolidation step, then the reader is
                            // closed before the next recipient's query.
                            dgvExchangeReports.Load(myReaderOLEDB);
                            myReaderOLEDB.Close();
                        }
                    }
                    else if (dbtype == 1)
                    {
                        // Unlike the OLE DB path, there is no pause and no local catch. A failing
                        // ExecuteQuery goes to the outer catch, which logs it and stops the loop,
                        // so later recipients are not loaded.
                        myReader = Common.OpenDataReaderWithQuery(SelectQuery, myConnection, "");
                       
                        if (myReader != null)
                        {
                            if (myReader.HasRows)
                            {
                                if (before == 1)
                                {
                                    // As on the other paths, only the first recipient with rows
                                    // runs ConsQuery; later ones append to the table it created.
                                    strqry = ConsQuery;
                                }
                                else
                                {
                                    strqry = "INSERT INTO [" + ConsolidateTable + "] " + SelectQuery;
                                }
                               
                              Common.ExecuteQuery(strqry, myConnection, myConnectionOLEDB, sqlLiteCOnn, Valuestore.DBType, "FrmDisplay-FillGrid");
                              before = before + 1;
                            }
                            // Rows accumulate in dgvExchangeReports across recipients, and
                            // LoadGrid filters the combined set by session afterwards.
                            dgvExchangeReports.Load(myReader);
                            myReader.Close();
                        }

                    }
                    else if (dbtype == 2)
                    {
                        // The SQLite path follows the SQL Server one: no pause, and a failing
                        // consolidation statement ends the loop through the outer catch.
                        myReaderLite = Common.OpenLiteDataReaderWithQuery(SelectQuery, myConnectionLite, "");

                        if (myReaderLite != null)
                        {
                            if (myReaderLite.HasRows)
                            {
                                if (before == 1)
                                {
                                    strqry = ConsQuery;
                                }
                                else
                                {
                                    strqry = "INSERT INTO [" + ConsolidateTable + "] " + SelectQuery;
                                }

                                Common.ExecuteQuery(strqry, myConnection, myConnectionOLEDB, sqlLiteCOnn, Valuestore.DBType, "FrmDisplay-FillGrid");
                                before = before + 1;
                            }
                            // Loaded rows join those of earlier recipients, and the reader is
                            // closed before the next recipient's query.
                            dgvExchangeReports.Load(myReaderLite);
                            myReaderLite.Close();
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure that reaches here stops the remaining recipients. Rows already
                // loaded stay in dgvExchangeReports, and statements already run keep their effect
                // on the consolidated table.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(LogSource, "FillGrid", ex.Message);
            }
        }
        #endregion
    }
}

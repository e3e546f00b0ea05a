/*
 * Builds report queries over a database reached through SQL Server, OLE DB or SQLite, chosen by
 * Valuestore.DBType, and gathers the results in dgvExchangeReports, which LoadGrid returns.
 * LoadGrid sends four per-user report names through the three-argument ManagerBuildQuery, once per
 * recipient and table, which adds labelled sections of rows; other reports go through the
 * parameterless overload, which joins the report's tables as T0, T1 and so on. FillGrid and
 * FillSecurityReportsGrid load most joined results and copy them into a consolidate table.
 * LoadGrid then keeps only the newest session's rows.
 */
using System;
using System.Linq;
using System.Data;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Threading;
using System.Data.OleDb;
using System.Data.SqlClient;
using ManagerTaskRunner;
using System.Data.SQLite;
using System.Globalization;
using MailSuite.Support;

namespace ManagerTaskRunner
{
    public class ManagerDisplayTable
    {
        #region Declarations

        /// <summary>
        /// Tag passed as the first argument of the error-log entries written by this class, except
        /// in FillSecurityReportsGrid, which writes its own tag.
        /// </summary>
        private const string bo = "ManagerDisplayTable";

        /// <summary>
        /// One connection per database kind, picked by Valuestore.DBType: this one for 1, oledbconn
        /// for 0 and sqliteConn for 2. Both ManagerBuildQuery overloads open them through
        /// Common.OpenSQLConnection when their null check fails, and later calls reuse them.
        /// </summary>
        public SqlConnection connection;
        public OleDbConnection oledbconn;
        public SQLiteConnection sqliteConn;
        
        /// <summary>
        /// SELECT ... INTO statement that creates the consolidate table. The parameterless
        /// ManagerBuildQuery writes it, FillGrid narrows it per recipient, and the fill methods run
        /// it instead of an INSERT INTO when their first-time check holds.
        /// </summary>
        public string ConsQuery;
        /// <summary>
        /// Built as tblReport_ plus category, underscore and report id; category
        /// SecurityImpactReport with id MSAP1 gives tblReport_SecurityImpactReport_MSAP1. Only the
        /// first category branch of the parameterless ManagerBuildQuery sets it.
        /// </summary>
        public string ConsolidateTable;

        /// <summary>
        /// Holds one section query result in the three-argument ManagerBuildQuery; each
        /// security-report call replaces it with a new table, so it never holds more than one
        /// section.
        /// </summary>
        public DataTable MainTable = new DataTable();
        /// <summary>
        /// Accumulating result table: every loader appends to it through DataTable.Load or
        /// Rows.Add, and LoadGrid returns a filtered copy of its default view. Nothing in this
        /// class clears its rows, so rows from earlier calls on the same instance stay in it.
        /// </summary>
        public DataTable dgvExchangeReports = new DataTable();

        /// <summary>
        /// WHERE fragment from GetFilterString for the current report id; the parameterless
        /// ManagerBuildQuery resets it at its start and reassigns it per table.
        /// </summary>
        public string FilterQuery = string.Empty;
        #endregion

        //Doubles the single quotes of a value that is placed inside a quoted SQL literal
        private static string EscapeSqlValue(string value)
        {
            // A value such as a'b becomes a''b, so the quote no longer ends the SQL literal; null
            // comes back as null, and a caller that concatenates it gets an empty piece of text in
            // its place.
            return value == null ? null : value.Replace("'", "''");
        }

        //This method will load all the reports into the datagrid
        public DataTable LoadGrid()
        {
            // These four report names are built as per-recipient sections: each entry of
            // Valuestore.RecipientCollection supplies its key and the first string of its value,
            // and the three-argument ManagerBuildQuery adds the rows. Every other report goes
            // through the parameterless overload.
            if (Valuestore.ReportName == "Security Impact Report for Users" || Valuestore.ReportName == "OneDrive User Permissions" || Valuestore.ReportName == "OneDrive Non-Owner Permissions" || Valuestore.ReportName == "OneDrive Site Report")
            {
                // With no recipient collection these four reports add no rows, and the method goes
                // straight on to the session filter.
                if (Valuestore.RecipientCollection != null)
                {
                    foreach (KeyValuePair<string, string[]> keyValue in Valuestore.RecipientCollection)
                    {
                        string email = string.Empty;
                        string[] valarray = keyValue.Value;
                        string key = keyValue.Key;
                        // The first string of the value is passed on as SM and the key as other.
                        // No catch surrounds this loop, so an empty value array throws out of
                        // LoadGrid itself.
                        email = keyValue.Value[0];
                        List<string> strTable;
                        // The table list is fetched again for each recipient, so every recipient
                        // gets one section per table.
                        IxneVio.FunctionsOfMA.GetTableNames(Valuestore.ReportId, Valuestore.ReportCategory, Valuestore.ReportName, out strTable);
                        //To get the group membership information from the Consolidate Table.
                        strTable.Add("CommonGridForSecurityReport");
                        string[] arTable = strTable.ToArray();
                        string strTableNameMain = string.Empty;
                        // The loop stops at Length - 2, so the name appended just above, the last
                        // entry, is never passed on; with tables A and B the list becomes A, B,
                        // CommonGridForSecurityReport and only A and B are queried.
                        for (int i = 0; i <= arTable.Length - 2; i++)
                        {
                            strTableNameMain = arTable[i];
                            // Each call appends that table's section rows to dgvExchangeReports,
                            // so sections come out in recipient order and, within one recipient,
                            // in table order.
                            ManagerBuildQuery(strTableNameMain, email, key);
                        }
                    }
                }
            }
            else
            {
                // The parameterless builder loads its rows into dgvExchangeReports itself; this
                // method only filters them afterwards.
                ManagerBuildQuery();
            }

            try
            {
                int incrVal = 0;
                // Only the newest session is kept: the highest SessionIndex becomes the view's
                // RowFilter. With indexes 3, 5 and 5 in the table the filter is SessionIndex = 5,
                // and the session 3 row drops out of the returned copy.
                if (dgvExchangeReports.Columns.Contains("SessionIndex"))
                {
                    // Max over an empty table, or over a null SessionIndex cell, throws; the catch
                    // below logs it, and the column stays in place with no row filter.
                    incrVal = dgvExchangeReports.AsEnumerable().Max(i => i.Field<Int32>("SessionIndex"));
                    // A highest index of 0 sets no filter, so every row is returned.
                    if (incrVal != 0)
                    {
                        dgvExchangeReports.DefaultView.RowFilter = string.Format("SessionIndex = {0}", incrVal);
                    }
                    try
                    {
                        // The column only drives the filter and is dropped from the output; a
                        // failure while removing it is ignored.
                        dgvExchangeReports.Columns.Remove("SessionIndex");
                    }
                    catch { }
                }
                else if(dgvExchangeReports.Columns.Contains("T0.SessionIndex"))
                {
                    // Joined queries can return the column named with its table alias; the T0 copy
                    // drives the filter, and the T0, T1 and T2 copies are removed in that order,
                    // stopping at the first one that is missing.
                    incrVal = dgvExchangeReports.AsEnumerable().Max(i => i.Field<Int32>("T0.SessionIndex"));
                    if (incrVal != 0)
                    {
                        dgvExchangeReports.DefaultView.RowFilter = string.Format("T0.SessionIndex = {0}", incrVal);
                    }
                    try{dgvExchangeReports.Columns.Remove("T0.SessionIndex"); dgvExchangeReports.Columns.Remove("T1.SessionIndex"); dgvExchangeReports.Columns.Remove("T2.SessionIndex");} catch { }
                }
            }
            catch (Exception ex1)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(bo, "LoadGrid", ex1.Message);
            }
            // ToTable copies only the rows that pass the RowFilter, so the caller gets a new table
            // while dgvExchangeReports itself keeps the rows of every session.
            return dgvExchangeReports.DefaultView.ToTable();
        }

        //This method will build the query to display all the reports in the datagrid
        private void ManagerBuildQuery()
        {
            string FinalQuery = "";
            List<string> strTable;
            StringBuilder QueryColumn = new StringBuilder("");
            StringBuilder QueryTable = new StringBuilder("");
            StringBuilder QueryCondition = new StringBuilder("");
            int i;
            string[] arTable;
            string[] fields;

            // Both shared strings are reset so nothing from an earlier report carries into this
            // one; an empty ConsQuery is what lets the consolidate statement below be rebuilt.
            ConsQuery = string.Empty;
            FilterQuery = string.Empty;

            string DBName;

            try
            {
                // The database name comes from the tenant name; the connections are opened only
                // when connection or oledbconn is still null, and otherwise the existing ones are
                // reused.
                DBName = Common.GetReportDataBaseName(Valuestore.TenantName, "");
                if (connection == null || oledbconn == null)
                {
                    Common.OpenSQLConnection(Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication, DBName, out connection, out oledbconn, out sqliteConn, Valuestore.DBType, "", Valuestore.accessdblocation);
                }

                // Categories whose tables are joined on a shared key and filtered, with results
                // going through FillGrid or FillSecurityReportsGrid. The next else-if covers a
                // second group; a category in neither group builds no query and loads nothing.
                if (Valuestore.ReportCategory == "Mailbox" || Valuestore.ReportCategory == "mailbox1" || Valuestore.ReportCategory == "MailUser" || Valuestore.ReportCategory == "users1" || Valuestore.ReportCategory == "MailItem" || Valuestore.ReportCategory == "mailitem1" || Valuestore.ReportCategory == "DistributionGroup" || Valuestore.ReportCategory == "groups1" || Valuestore.ReportCategory == "MailContact" || Valuestore.ReportCategory == "contacts1" || Valuestore.ReportCategory == "PublicFolder" || Valuestore.ReportCategory == "publicfolders1" || Valuestore.ReportCategory == "SecurityImpactReport" || Valuestore.ReportCategory == "SharepointOneDriveReport")
                {
                    IxneVio.FunctionsOfMA.GetTableNames(Valuestore.ReportId, Valuestore.ReportCategory, Valuestore.ReportName, out strTable);
                    arTable = strTable.ToArray();
                    for (i = 0; i <= arTable.Length - 1; i++)
                    {
                        // GetRecipientFields returns bracketed column names; if it returns null
                        // for this table, reading Length throws, and the catch at the end logs it
                        // and skips the rest of the build.
                        fields = GetRecipientFields(arTable[i], Valuestore.ReportId, Valuestore.ReportCategory);
                        for (int j = 0; j <= fields.Length - 1; j++)
                        {
                            if (string.IsNullOrEmpty(QueryColumn.ToString()))
                            {
                                // Columns carry the alias of their table, T0 for the first and T1,
                                // T2 and so on after it. With tables A and B each giving [X], the
                                // column list becomes T0.[X],T1.[X] and the FROM part A T0,B T1.
                                QueryColumn.Append("T" + i + "." + fields[j] + "");
                            }
                            else
                            {
                                QueryColumn.Append(",T" + i + "." + fields[j] + "");
                            }
                        }

                        if (string.IsNullOrEmpty(QueryTable.ToString()))
                        {
                            QueryTable.Append("" + arTable[i] + " T" + i + "");
                        }
                        else
                        {
                            QueryTable.Append("," + arTable[i] + " T" + i + "");
                        }

                        // Report MB20 takes its filter only once the InactiveMailboxes table is
                        // reached; other ids fetch the same filter for every table. An empty
                        // filter adds nothing, and a filter already in the condition is not added
                        // twice.
                        if (Valuestore.ReportId != "MB20")
                        {
                            FilterQuery = GetFilterString(Valuestore.ReportId);
                        }
                        else
                        {
                            if (arTable[i] == "InactiveMailboxes")
                                FilterQuery = GetFilterString(Valuestore.ReportId);
                        }
                        if (!string.IsNullOrEmpty(FilterQuery) && !QueryCondition.ToString().Contains(FilterQuery))
                        {
                            if (QueryCondition.Length > 0)
                                QueryCondition.Append(" AND ");
                            QueryCondition.Append(FilterQuery);
                        }
                        //to makeup Query1
                        if (i > 0)
                        {
                            // Every table after the first is joined to T0: on [Object Name] for
                            // report MB10 when no condition exists yet, otherwise on [Object
                            // Path]. For A T0,B T1,C T2 with no filter this gives T0.[Object Path]
                            // = T1.[Object Path] AND T0.[Object Path] = T2.[Object Path].
                            if (string.IsNullOrEmpty(QueryCondition.ToString()))
                            {
                                if (Valuestore.ReportId == "MB10")
                                    QueryCondition.Append("T0.[Object Name] = T" + i + ".[Object Name]");
                                else
                                    QueryCondition.Append("T0.[Object Path] = T" + i + ".[Object Path]");
                            }
                            else
                            {
                                if (arTable[i] == "MailboxSize")
                                    QueryCondition.Append(" AND T0.[Object Path] = T" + i + ".[Object Path]");
                                else
                                    QueryCondition.Append(" AND T0.[Object Path] = T" + i + ".[Object Path]");
                            }
                        }
                    }

                    // The filter has already been folded into QueryCondition, so from here on the
                    // condition alone forms the WHERE clause.
                    FilterQuery = "";

                    // DISTINCT drops repeated rows that the joins can produce, giving for example
                    // SELECT DISTINCT T0.[X],T1.[X] FROM A T0,B T1 WHERE T0.[Object Path] =
                    // T1.[Object Path].
                    if (QueryCondition.Length > 0)
                    {
                        if (!string.IsNullOrEmpty(FilterQuery))
                        {
                            FinalQuery = "SELECT DISTINCT " + QueryColumn.ToString() + " FROM " + QueryTable.ToString() + " WHERE (" + QueryCondition.ToString() + ") AND (" + FilterQuery + ")";
                        }
                        else
                        {
                            FinalQuery = "SELECT DISTINCT " + QueryColumn.ToString() + " FROM " + QueryTable.ToString() + " WHERE " + QueryCondition.ToString();
                        }
                    }
                    else
                    {
                        FinalQuery = "SELECT DISTINCT " + QueryColumn.ToString() + " FROM " + QueryTable.ToString();
                        if (!string.IsNullOrEmpty(FilterQuery))
                        {
                            FinalQuery = FinalQuery + " WHERE " + FilterQuery;
                        }
                    }

                    // The consolidate statement uses the same columns, tables and condition as
                    // FinalQuery but adds INTO, so running it creates the table from the query's
                    // rows.
                    if (string.IsNullOrEmpty(ConsQuery))
                    {
                        ConsolidateTable = "tblReport_" + Valuestore.ReportCategory + "_" + Valuestore.ReportId;
                        // Also stored in Valuestore.strPreviousReportConsolidateTableName, so the
                        // name outlives this instance.
                        Valuestore.strPreviousReportConsolidateTableName = ConsolidateTable;

                        if (QueryCondition.Length > 0)
                        {
                            if (!string.IsNullOrEmpty(FilterQuery))
                            {
                                ConsQuery = "SELECT DISTINCT " + QueryColumn.ToString() + " INTO  [" + ConsolidateTable + "] FROM " + QueryTable.ToString() + " WHERE (" + QueryCondition.ToString() + ") AND (" + FilterQuery + ")";
                            }
                            else
                            {
                                ConsQuery = "SELECT DISTINCT " + QueryColumn.ToString() + " INTO  [" + ConsolidateTable + "] FROM " + QueryTable.ToString() + " WHERE " + QueryCondition.ToString();
                            }
                        }
                        else
                        {
                            ConsQuery = "SELECT DISTINCT " + QueryColumn.ToString() + " INTO  [" + ConsolidateTable + "] FROM " + QueryTable.ToString();
                            if (!string.IsNullOrEmpty(FilterQuery))
                            {
                                ConsQuery = ConsQuery + " WHERE " + FilterQuery;
                            }
                        }
                    }
                    // The export query reads back the consolidate table, listing [Object Name]
                    // first and then every column.
                    Valuestore.ExportQuery = "Select Distinct [Object Name],* From " + ConsolidateTable;
                    // Security reports split three ways: the two report names checked here on
                    // DBType 1 first get one OR condition per recipient key and go to
                    // FillSecurityReportsGrid; those two names on another database type go to
                    // FillGrid, which adds a condition per recipient; any other security report
                    // runs FinalQuery unchanged through FillSecurityReportsGrid.
                    if (Valuestore.ReportCategory == "SecurityImpactReport")
                    {
                        if (Valuestore.ReportName == "Site Collection Administrator Access" || Valuestore.ReportName == "OneDrive Permissions")
                        {
                            if (Valuestore.DBType == 1)
                            {
                                // With no WHERE yet and keys k1 and k2 this yields WHERE
                                // T0.[Personal Site Email]='k1' OR T0.[Personal Site Email]='k2',
                                // each key escaped first. A null RecipientCollection throws here,
                                // and the catch at the end logs it.
                                foreach (var keyValue in Valuestore.RecipientCollection)
                                {
                                    string key = EscapeSqlValue(keyValue.Key);
                                    if (!FinalQuery.Contains("WHERE"))
                                        FinalQuery = FinalQuery + " WHERE T0.[Personal Site Email]='" + key + "'";
                                    else
                                        FinalQuery = FinalQuery + " OR T0.[Personal Site Email]='" + key + "'";
                                }
                                FillSecurityReportsGrid(FinalQuery);
                            }
                            else
                            {
                                FillGrid(FinalQuery, connection, oledbconn, sqliteConn, Valuestore.DBType);
                            }
                        }
                        else
                        {
                            FillSecurityReportsGrid(FinalQuery);
                        }
                    }
                    else
                    {
                        // Non-security categories in this group use FillGrid, which runs the query
                        // once per recipient.
                        FillGrid(FinalQuery, connection, oledbconn, sqliteConn, Valuestore.DBType);
                    }
                }
                else if (Valuestore.ReportCategory == "Other" || Valuestore.ReportCategory == "mailboxstats1" || Valuestore.ReportCategory == "License" || Valuestore.ReportCategory == "license1" || Valuestore.ReportCategory == "license2")
                {
                    IxneVio.FunctionsOfMA.GetTableNames(Valuestore.ReportId, Valuestore.ReportCategory, Valuestore.ReportName, out strTable);
                    arTable = strTable.ToArray();
                    for (i = 0; i <= arTable.Length - 1; i++)
                    {
                        fields = GetRecipientFields(arTable[i], Valuestore.ReportId, Valuestore.ReportCategory);
                        for (int j = 0; j <= fields.Length - 1; j++)
                        {
                            if (string.IsNullOrEmpty(QueryColumn.ToString()))
                            {
                                QueryColumn.Append("T" + i + "." + fields[j] + "");
                            }
                            else
                            {
                                QueryColumn.Append(",T" + i + "." + fields[j] + "");
                            }
                        }

                        if (string.IsNullOrEmpty(QueryTable.ToString()))
                        {
                            QueryTable.Append("" + arTable[i] + " T" + i + "");
                        }
                        else
                        {
                            QueryTable.Append("," + arTable[i] + " T" + i + "");
                        }

                        // ExportFilter records in shared state whether the export carries a
                        // filter; FilterQuery has just been emptied here, so it is set to false.
                        FilterQuery = "";
                        if (!string.IsNullOrEmpty(FilterQuery))
                        {
                            Valuestore.ExportFilter = true;
                        }
                        else
                        {
                            Valuestore.ExportFilter = false;
                        }

                        //to makeup Query1
                        if (QueryCondition.Length > 0)
                        {
                            if (!string.IsNullOrEmpty(FilterQuery))
                            {
                                FinalQuery = "SELECT DISTINCT " + QueryColumn.ToString() + " FROM " + QueryTable.ToString() + " WHERE (" + QueryCondition.ToString() + ") AND (" + FilterQuery + ")";
                            }
                            else
                            {
                                FinalQuery = "SELECT DISTINCT " + QueryColumn.ToString() + " FROM " + QueryTable.ToString() + " WHERE " + QueryCondition.ToString();
                            }
                        }
                        else
                        {
                            FinalQuery = "SELECT DISTINCT " + QueryColumn.ToString() + " FROM " + QueryTable.ToString();
                            if (!string.IsNullOrEmpty(FilterQuery))
                            {
                                FinalQuery = FinalQuery + " WHERE " + FilterQuery;
                            }
                        }
                    }

                    // FinalQuery was rebuilt on every pass from the growing builders, so the text
                    // kept here is the last one and covers every table.
                    Valuestore.ExportQuery = FinalQuery;

                    SqlDataReader dreader1 = null;
                    OleDbDataReader odreader1 = null;
                    SQLiteDataReader sredader = null;

                    // The reader is picked by DBType: 1 uses the SQL Server connection, 0 the OLE
                    // DB one and 2 the SQLite one; any other value opens none and loads nothing.
                    if (Valuestore.DBType == 1)
                    {
                        dreader1 = Common.OpenDataReaderWithQuery(FinalQuery, connection, "");
                    }
                    else if (Valuestore.DBType == 0)
                    {
                        odreader1 = Common.OpenOleDataReaderWithQuery(FinalQuery, oledbconn, true, "");
                    }
                    else if (Valuestore.DBType == 2)
                    {
                        sredader = Common.OpenLiteDataReaderWithQuery(FinalQuery, sqliteConn, "");
                    }

                    // Load runs only when the reader has rows, so an empty result adds none of
                    // this report's columns to dgvExchangeReports, and unless earlier loads added
                    // one, LoadGrid then finds no SessionIndex column.
                    if (Valuestore.DBType == 1)
                    {
                        if (dreader1.HasRows)
                        {
                            dgvExchangeReports.Load(dreader1);
                        }
                    }
                    else if (Valuestore.DBType == 0)
                    {
                        if (odreader1.HasRows)
                        {
                            dgvExchangeReports.Load(odreader1);
                        }
                    }
                    else if (Valuestore.DBType == 2)
                    {
                        if (sredader.HasRows)
                        {
                            dgvExchangeReports.Load(sredader);
                        }
                    }
                }
            }
            catch (Exception ex1)
            {
                // Any failure while building, opening or loading is only logged under BuildQuery,
                // and the grid keeps whatever rows were added before it.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(bo, "BuildQuery", ex1.Message);
            }
        }

        //This method will populate the grid
        private void FillGrid(string query, SqlConnection sqlconnnew, OleDbConnection oleDbconnnew, SQLiteConnection sqliteConnnew, Int16 dbtype)
        {
            String recipientPath = string.Empty;
            String email = string.Empty;
            String topreport = string.Empty;
            String sqlquery = string.Empty;
            SqlDataReader dreader1 = null;
            SQLiteDataReader sqlitereader = null;
            int x = 0;
            int count1 = 1;
            // The base consolidate statement is set aside because ConsQuery is overwritten per
            // recipient below; each rewrite starts from this copy, so conditions never stack up.
            string ConsBaseQuery = ConsQuery;
            try
            {
                // Runs the query once per recipient, each time with that recipient's condition
                // added, and appends every result to dgvExchangeReports. A null collection is only
                // logged, and nothing is loaded.
                if (Valuestore.RecipientCollection != null)
                {
                    foreach (KeyValuePair<string, string[]> keyValue in Valuestore.RecipientCollection)
                    {
                        email = EscapeSqlValue(keyValue.Key);
                        string dataValue = string.Empty;
                        string[] valarray = keyValue.Value;
                        recipientPath = string.Empty;

                        // Value layout read here: for category mailbox1, when the string at index
                        // 3 holds both DC= and OU= parts, the path is index 3 and the object name
                        // used for MB10 is index 4; otherwise they are indexes 2 and 3. A
                        // non-empty array too short for these indexes throws, and the outer catch
                        // then stops the loop for the remaining recipients.
                        if (valarray.Length > 0)
                        {
                            if (Valuestore.ReportCategory == "mailbox1")
                            {
                                if (valarray[3].Contains("DC=") && valarray[3].Contains("OU="))
                                {
                                    recipientPath = EscapeSqlValue(valarray[3]);
                                    topreport = EscapeSqlValue(valarray[4]);
                                }
                                else
                                {
                                    recipientPath = EscapeSqlValue(valarray[2]);
                                    topreport = EscapeSqlValue(valarray[3]);
                                }
                            }
                            else
                            {
                                recipientPath = EscapeSqlValue(valarray[2]);
                                topreport = EscapeSqlValue(valarray[3]);
                            }
                        }
                        // recipientPath is cleared for each recipient, so an entry with no values
                        // queries no earlier recipient's path.
                        if (!string.IsNullOrEmpty(recipientPath))
                        {
                            dataValue = string.Empty;
                            // The first condition needs WHERE, and later ones are joined with AND.
                            // ConsQuery is built from its base query with the same condition so
                            // the table it creates holds the first recipient's rows.
                            if (!query.Contains("WHERE"))
                            {
                                if (Valuestore.ReportCategory == "SecurityImpactReport")
                                {
                                    dataValue = query + " WHERE T0.[Identity]='" + recipientPath + "'";
                                    ConsQuery = ConsBaseQuery + " WHERE T0.[Identity]='" + recipientPath + "'";
                                }
                                else
                                {
                                    dataValue = query + " WHERE T0.[Object Path]='" + recipientPath + "'";
                                    ConsQuery = ConsBaseQuery + " WHERE T0.[Object Path]='" + recipientPath + "'";
                                }
                            }
                            else
                            {
                                // When the query already has a WHERE, the recipient's condition is
                                // joined with And: report MB10 matches T0.[Object Name] to the
                                // stored object name, other reports match T0.[Object Path].
                                // ConsQuery keeps its earlier text in this case.
                                if (Valuestore.ReportId == "MB10")
                                {
                                    dataValue = query + " And T0.[Object Name]='" + topreport + "'";
                                }
                                else
                                {
                                    dataValue = query + " And T0.[Object Path]='" + recipientPath + "'";
                                }
                            }
                        }
                        // For these two report names the condition built above is replaced by a
                        // match on T0.[Personal Site Email] against the escaped key, whether or
                        // not a path was found.
                        if (Valuestore.ReportName == "Site Collection Administrator Access" || Valuestore.ReportName == "OneDrive Permissions")
                        {
                            if (!query.Contains("WHERE"))
                            {
                                dataValue = query + " WHERE T0.[Personal Site Email]='" + email + "'";
                            }
                            else
                            {
                                dataValue = query + " AND T0.[Personal Site Email]='" + email + "'";
                            }
                        }

                        // dbtype 0 is the OLE DB path: the first recipient whose result has rows
                        // runs ConsQuery, creating the consolidate table, and each later recipient
                        // with rows runs INSERT INTO the table followed by its own SELECT. With
                        // three recipients all returning rows that is ConsQuery, then two INSERTs.
                        if (dbtype == 0)
                        {
                            OleDbDataReader odreader1 = null;
                            // Each OLE DB recipient waits half a second before its query, so 20
                            // recipients add about 10 seconds.
                            Thread.Sleep(500);
                            odreader1 = Common.OpenOleDataReaderWithQuery(dataValue, oleDbconnnew, true, "");
                            if (odreader1 != null)
                            {
                                if (odreader1.HasRows)
                                {
                                    try
                                    {
                                        if (count1 == 1)
                                        {
                                            sqlquery = ConsQuery;
                                        }
                                        else
                                        {
                                            sqlquery = "INSERT INTO [" + ConsolidateTable + "] " + dataValue;
                                        }
                                        Common.ExecuteQuery(sqlquery, sqlconnnew, oleDbconnnew, sqliteConnnew, Valuestore.DBType, "FrmDisplay-FillGrid");
                                        // The counter moves on only after ExecuteQuery returns; if
                                        // it throws, the next recipient with rows runs ConsQuery
                                        // again.
                                        count1 = count1 + 1;
                                    }
                                    catch (Exception ex1)
                                    {
                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(bo, "FillGrid", ex1.Message);
                                    }
                                }

                                // Rows are loaded whether or not the consolidate step ran, and
                                // Load appends them after the rows of earlier recipients.
                                dgvExchangeReports.Load(odreader1);
                                odreader1.Close();
                            }
                        }
                        else if (dbtype == 1)
                        {
                            // On the SQL Server path, and on the SQLite one below, the statement
                            // is ConsQuery only when x is 1 and otherwise INSERT INTO the
                            // consolidate table with this recipient's query; no inner try
                            // surrounds it, so a failure ends the whole loop through the outer
                            // catch.
                            dreader1 = Common.OpenDataReaderWithQuery(dataValue, sqlconnnew, "");
                            if (dreader1 != null)
                            {
                                if (dreader1.HasRows)
                                {
                                    if (x == 1)
                                    {
                                        sqlquery = ConsQuery;
                                    }
                                    else
                                    {
                                        sqlquery = "INSERT INTO [" + ConsolidateTable + "] " + dataValue;
                                    }
                                    Common.ExecuteQuery(sqlquery, sqlconnnew, oleDbconnnew, sqliteConnnew, Valuestore.DBType, "FrmDisplay-FillGrid");
                                }
                                dgvExchangeReports.Load(dreader1);
                                dreader1.Close();
                            }
                        }
                        else
                        {
                            // Any dbtype other than 0 and 1 takes the SQLite path.
                            sqlitereader = Common.OpenLiteDataReaderWithQuery(dataValue, sqliteConnnew, "");
                            if (sqlitereader != null)
                            {
                                if (sqlitereader.HasRows)
                                {
                                    if (x == 1)
                                    {
                                        sqlquery = ConsQuery;
                                    }
                                    else
                                    {
                                        sqlquery = "INSERT INTO [" + ConsolidateTable + "] " + dataValue;
                                    }
                                    Common.ExecuteQuery(sqlquery, sqlconnnew, oleDbconnnew, sqliteConnnew, Valuestore.DBType, "FrmDisplay-FillGrid");
                                }
                                dgvExchangeReports.Load(sqlitereader);
                                sqlitereader.Close();
                            }
                        }
                    }
                }
                else
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(bo, "FillGrid", "recipientcollectionvaluezero.");
                }
            }
            catch (Exception ex1)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(bo, "FillGrid", ex1.Message);
            }
        }

        //This method will return columns with respect to the tables(based on mailbox report selection)
        private string[] GetRecipientFields(string table, string Id, string ReportCategory)
        {
            // Starts as null and stays null for any category, id or table not matched below,
            // including every category outside the license and security groups; the callers read
            // its Length directly.
            string[] fields = null;
            try
            {
                if (ReportCategory == "License" || ReportCategory == "license1" || ReportCategory== "license2")
                {
                    // License ids: L1 and L2 return a list only for their one table name, while L3
                    // and L4 return theirs for any table. Each list holds [SessionIndex], which is
                    // the column LoadGrid's session filter looks for.
                    switch (Id)
                    {
                        case "L1":
                            if (table == "LicenseinfoOrganization_1")
                                fields = new string[] { "[Sku Part Number]", "[Sku id]", "[License Id]", "[License Applies To]", "[Capability Status]", "[Active units]", "[Consumed units]", "[Suspended units]", "[Warning units]", "[Service Plan Name]", "[Service Plan Id]", "[Provisioning Status]", "[Service Applies To]", "[SessionIndex]", "[CurrentDate]" };
                            break;
                        case "L2":
                            if (table == "LicenseinfoUsers_2")
                                fields = new string[] { "[Display name]", "[First name]", "[Last name]", "[E-mail address]", "[Mobile Phone]", "[Department]", "[Licensed]", "[Sku Part Number]", "[Sku id]", "[Service Plan Name]", "[Provisioning Status]", "[Usage location]", "[SessionIndex]" };
                            break;
                        case "L3":
                            fields = new string[] { "[Sku Part Number]", "[Sku id]", "[Service Plan Name]", "[Provisioning Status]", "[Display name]", "[First name]", "[Last name]", "[E-mail address]", "[Mobile Phone]", "[Department]", "[Licensed]", "[Usage location]", "[SessionIndex]" };
                            break;
                        case "L4":
                            fields = new string[] { "[Sku Part Number], [Service name]", "[Service status]", "[Assigned License Count]", "[SessionIndex]" };
                            break;
                    }
                }
                else if(ReportCategory=="SecurityImpactReport" || ReportCategory == "SharepointOneDriveReport")
                {
                    // Security ids come in pairs or fours sharing one list; the four mailbox
                    // access ids return theirs only for the two table names listed, while the
                    // other ids return theirs for any table.
                    switch (Id)
                    {
                        case "MNO1":
                        case "SMA1":
                        case "EMNO1":
                        case "ESMA1":
                            if (table == "NonOwnerMailboxAccessReport_1" || table == "SharedMailboxAccessReport_1")
                                fields = new string[] { "[Mailbox Name]", "[Mailbox E-mail Address]", "[Identity]", "[User or Group Name]", "[Account Type]", "[User or Group E-mail Address]", "[Access Rights]", "[SessionIndex]" };
                            break;
                        case "MSAP1":
                        case "SPSAP1":
                            fields = new string[] { "[Personal Site Of (User)]", "[Personal Site Email]", "[Personal Site URL]", "[Site Admin Access]", "[SessionIndex]" };
                            break;
                        case "MODAP1":
                        case "SPODAP1":
                            fields = new string[] { "[Personal Site Of (User)]", "[Personal Site Email]", "[Personal Site URL]", "[User or Group Name]", "[Email Address]", "[Type]", "[Permission Levels]", "[SessionIndex]" };
                            break;
                    }
                }
            }
            catch (Exception ex1)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(bo, "GetFieldsForRecipientTableName()", ex1.Message);
            }
            return fields;
        }

        //Based on the mailbox reports, this method will return the filter strings
        private string GetFilterString(string Id)
        {
            // A local of the same name hides the FilterQuery field, so this method only returns
            // the text and the caller decides where it goes. Ids not listed return an empty
            // string, which the caller treats as no filter.
            string FilterQuery = string.Empty;

            switch (Id)
            {
                case "MB11":
                case "MU7":
                case "DG7":
                case "MC7":
                case "PF8":
                    // Five ids across different object kinds share one filter: the
                    // hidden-from-address-book column equal to the text True.
                    FilterQuery = "T0.[Mailboxes hidden from Address Book] = 'True'";
                    break;
                case "MB12":
                    // Keeps rows whose display name also appears in MailboxQuota under a different
                    // object path, that is, display names held by more than one object.
                    FilterQuery = "[Display Name] IN (SELECT DISTINCT [Display Name] from [MailboxQuota] T1 WHERE T0.[OBJECT Path] <> T1.[OBJECT Path])";
                    break;
                case "MB13":
                    // Keeps mailboxes that do not use the database default quota and also have a
                    // warning level of 0 KB.
                    FilterQuery = "T0.[Use Default DB Quota] = 'False' And T0.[Issue warning at (KB)] = 0";
                    break;
                case "MB16":
                    // Keeps only accounts whose disabled flag is the text False.
                    FilterQuery = "T0.[Account is disabled] = 'False'";
                    break;
                case "MB20":
                    // Both branches compute the same cutoff: the given number of days back,
                    // truncated to midnight. It is written as an
                    // Access #date# literal.
                    if (IxneVio.MainUI.InactiveDays == 90)
                    {
                        System.DateTime now = System.DateTime.Now;
                        now = now.AddDays(-90);
                        System.DateTime days = now.Date;
                        FilterQuery= string.Format("[Last Logon Time] < #{0}#", days.ToString("yyyy-MM-dd HH:mm:ss"));
                    }
                    else
                    {
                        System.DateTime cutoffTime = System.DateTime.Now;
                        // With InactiveDays of 30 the cutoff is midnight at the start of the day
                        // 30 days back, and rows whose [Last Logon Time] is earlier match. The
                        // column carries no table alias.
                        cutoffTime = cutoffTime.AddDays(-IxneVio.MainUI.InactiveDays);
                        System.DateTime cutoffDate = cutoffTime.Date;
                        FilterQuery = string.Format("[Last Logon Time] < #{0}#", cutoffDate.ToString("yyyy-MM-dd HH:mm:ss"));
                    }
                    break;
            }
            return FilterQuery;
        }

        /// <summary>
        /// Builds one section of the per-user report for one table and one recipient: sqlstring is
        /// the table name, and SM and other come from the recipient entry. Only category
        /// SecurityImpactReport adds rows. A section is a label row of MainTable's column names
        /// followed by one row per result row, or by a placeholder row when the query returns
        /// nothing; the first two cells of each row hold SM (other) and the section name.
        /// </summary>
        private void ManagerBuildQuery(string sqlstring, string SM, string other)
        {
            string DBName;

            try
            {
                DBName = Common.GetReportDataBaseName(Valuestore.TenantName, "");
                // Here all three connections must be non-null for the reopen to be skipped.
                if (connection == null || oledbconn == null || sqliteConn == null)
                {
                    Common.OpenSQLConnection(Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication, DBName, out connection, out oledbconn, out sqliteConn, Valuestore.DBType, "", Valuestore.accessdblocation);
                }

                string filter = string.Empty;
                // Single quotes in SM are doubled here; the doubled text is what both the row
                // label and the record query receive.
                if (SM.Contains("'"))
                {
                    SM = SM.Replace("'", "''");
                }

                if (Valuestore.ReportCategory == "SecurityImpactReport")
                {
                   // Replaced on each call, so it holds only this section's result.
                   MainTable = new DataTable();
                   DataRow dr = dgvExchangeReports.NewRow();
                   string pType = string.Empty;

                   // Each known table gives a section name and a count of Header1 to HeaderN text
                   // columns, added only when missing so repeated calls share them: 8 for most, 7
                   // for administration roles, 9 for licenses and 13 for the last. All but the
                   // last also set a filter matching other against an address column.
                   if (sqlstring == "ManagerGroupSecurityReport")
                    {
                        pType = "Group Membership";
                        // i is the fixed count and j runs from 1 to i, giving Header1 to Header8.
                        for (int i = 8, j = 1; j <= i; j++)
                        {
                            string colName = "Header" + j.ToString();
                            if (!dgvExchangeReports.Columns.Contains(colName))
                                dgvExchangeReports.Columns.Add(colName, Type.GetType("System.String"));
                        }
                        // string.Format receives text that is already concatenated, so it only
                        // passes it through; a brace in the address would make Format throw into
                        // the catch.
                        filter = string.Format(" AND [E-mail Address] = '" + EscapeSqlValue(other) + "'");
                    }
                    else if (sqlstring == "ManagerDistGroupSecurityReport")
                    {
                        pType = "Distribution Group Membership";
                        for (int i = 8, j = 1; j <= i; j++)
                        {
                            string colName = "Header" + j.ToString();
                            if (!dgvExchangeReports.Columns.Contains(colName))
                                dgvExchangeReports.Columns.Add(colName, Type.GetType("System.String"));
                        }
                        filter = string.Format(" AND [E-mail Address] = '" + EscapeSqlValue(other) + "'");
                    }
                    else if (sqlstring == "ManagerAdminSecurityReport")
                    {
                        pType = "Administration Roles";
                        for (int i = 7, j = 1; j <= i; j++)
                        {
                            string colName = "Header" + j.ToString();
                            if (!dgvExchangeReports.Columns.Contains(colName))
                                dgvExchangeReports.Columns.Add(colName, Type.GetType("System.String"));
                        }
                        filter = string.Format(" AND [E-mail Address] = '" + EscapeSqlValue(other) + "'");
                    }
                    else if (sqlstring == "ManagerMBSecurityReport")
                    {
                        pType = "Other User Mailbox Access";
                        for (int i = 8, j = 1; j <= i; j++)
                        {
                            string colName = "Header" + j.ToString();
                            if (!dgvExchangeReports.Columns.Contains(colName))
                                dgvExchangeReports.Columns.Add(colName, Type.GetType("System.String"));
                        }
                        filter = string.Format(" AND [User E-mail Address] = '" + EscapeSqlValue(other) + "'");
                    }
                    else if (sqlstring == "ManagerSharesMBSecurityReport")
                    {
                        pType = "Shared Mailbox Access";
                        for (int i = 8, j = 1; j <= i; j++)
                        {
                            string colName = "Header" + j.ToString();
                            if (!dgvExchangeReports.Columns.Contains(colName))
                                dgvExchangeReports.Columns.Add(colName, Type.GetType("System.String"));
                        }
                        filter = string.Format(" AND [User E-mail Address] = '" + EscapeSqlValue(other) + "'");
                    }
                    else if (sqlstring == "ManagerPubFoldSecurityReport")
                    {
                        pType = "Public Folder Access";
                        for (int i = 8, j = 1; j <= i; j++)
                        {
                            string colName = "Header" + j.ToString();
                            if (!dgvExchangeReports.Columns.Contains(colName))
                                dgvExchangeReports.Columns.Add(colName, Type.GetType("System.String"));
                        }
                        filter = string.Format(" AND [User E-mail Address] = '" + EscapeSqlValue(other) + "'");
                    }
                    else if (sqlstring == "ManagerLicenseSecurityReport")
                    {
                        pType = "License Granted for the User";
                        for (int i = 9, j = 1; j <= i; j++)
                        {
                            string colName = "Header" + j.ToString();
                            if (!dgvExchangeReports.Columns.Contains(colName))
                                dgvExchangeReports.Columns.Add(colName, Type.GetType("System.String"));
                        }
                        filter = string.Format(" AND [E-mail Address] = '" + EscapeSqlValue(other) + "'");
                    }
                    else if (sqlstring == "ManagerOneDriveSecurityReport")
                    {
                        // This section sets no filter; for the two permission report names the
                        // record query builds its own.
                        pType = "OneDrive Access";
                        for (int i = 13, j = 1; j <= i; j++)
                        {
                            string colName = "Header" + j.ToString();
                            if (!dgvExchangeReports.Columns.Contains(colName))
                                dgvExchangeReports.Columns.Add(colName, Type.GetType("System.String"));
                        }
                    }

                    // The record query is picked by DBType as elsewhere; the argument order hands
                    // SM over as the reader's by and other as its SM. Each reader fills MainTable
                    // and then closes the connection it was given.
                    if (Valuestore.DBType == 0)
                    {
                        getRecordsFromMdb(sqlstring, oledbconn, SM, other, filter, ref MainTable);
                    }
                    else if (Valuestore.DBType == 1)
                    {
                        getRecordsFromSql(sqlstring, connection, SM, other, filter, ref MainTable);
                    }
                    else if (Valuestore.DBType == 2)
                    {
                        getRecordsFromLite(sqlstring, sqliteConn, SM, other, filter, ref MainTable);
                    }

                    // Column names left out of the label row; the list is consulted only when
                    // building rows for Security Impact Report for Users.
                    List<string> filterValues = new List<string>();

                    if (Valuestore.ReportName == "OneDrive Non-Owner Permissions")
                        filterValues.AddRange(new string[] { "SessionIndex", "CurrentDate", "User DisplayName", "External" });
                    else if (Valuestore.ReportName == "OneDrive User Permissions")
                        filterValues.AddRange(new string[] { "Account Type", "SessionIndex", "CurrentDate", "User DisplayName", "External" });
                    else if (Valuestore.ReportName == "Security Impact Report for Users")
                        filterValues.AddRange(new string[] { "SessionIndex", "CurrentDate" });

                    // Label for the first cell of every row of this section; with SM A and other B
                    // it reads A (B).
                    string mailBoxDetails = string.Format("{0} ({1})", SM, other);
                    // The row created at the start of the branch is replaced here, so only rows
                    // made from this point on get added.
                    dr = dgvExchangeReports.NewRow();
                    if (MainTable.Rows.Count > 0)
                    {
                        string[] mainColumns = MainTable.Columns.Cast<DataColumn>().Select(x => x.ColumnName).ToArray();
                        int m = 0;

                        dr[0] = mailBoxDetails;
                        dr[1] = pType;
                        // For the two permission report names the label row holds every MainTable
                        // column name from index 2 on; with 10 columns it fills indexes 2 to 11.
                        if (Valuestore.ReportName == "OneDrive Non-Owner Permissions" || Valuestore.ReportName == "OneDrive User Permissions")
                        {
                            int indxColm = 2;
                            for (m = 0; m < MainTable.Columns.Count; m++)
                            {
                                dr[indxColm] = mainColumns[m];
                                indxColm++;
                            }
                        }
                        else if (Valuestore.ReportName == "Security Impact Report for Users")
                        {
                            // For Security Impact Report for Users the target index runs from 2 up
                            // to MainTable's column count minus one, a name is written only if it
                            // is not in filterValues, and the source index m moves on only when a
                            // name is written.
                            for (int indxColm = 2; indxColm < MainTable.Columns.Count; indxColm++)
                            {
                                if (!filterValues.Contains(mainColumns[m]))
                                {
                                    dr[indxColm] = mainColumns[m];
                                    m++;
                                }
                            }
                        }

                        dgvExchangeReports.Rows.Add(dr);

                        if (Valuestore.ReportName == "OneDrive Non-Owner Permissions" || Valuestore.ReportName == "OneDrive User Permissions")
                        {
                            // Data rows copy MainTable's cells in order from index 2; a MainTable
                            // wider than the columns left after index 2 makes the indexer throw,
                            // and the catch ends the section there.
                            foreach (DataRow drow in MainTable.Rows)
                            {
                                int indxColm = 2;

                                dr = dgvExchangeReports.NewRow();
                                dr[0] = mailBoxDetails;
                                dr[1] = pType;

                                for (int indexColm = 0; indexColm < MainTable.Columns.Count; indexColm++)
                                {
                                    dr[indxColm] = drow.ItemArray[indexColm];
                                    indxColm++;
                                }
                                dgvExchangeReports.Rows.Add(dr);
                            }
                        }
                        else if (Valuestore.ReportName == "Security Impact Report for Users")
                        {
                            foreach (DataRow drow in MainTable.Rows)
                            {
                                int indexColm = 0;

                                dr = dgvExchangeReports.NewRow();
                                dr[0] = mailBoxDetails;
                                dr[1] = pType;

                                // Here indexes 2 to count minus 1 take cells 0 to count minus 3,
                                // so with 12 columns cells 0 to 9 fill indexes 2 to 11 and the
                                // last two cells of each result row are not shown.
                                for (int indxColm = 2; indxColm < MainTable.Columns.Count; indxColm++)
                                {
                                    dr[indxColm] = drow.ItemArray[indexColm];
                                    indexColm++;
                                }
                                dgvExchangeReports.Rows.Add(dr);
                            }
                        }
                    }
                    else
                    {
                        // No rows came back, but the adapter fill still adds the result's columns,
                        // so the names are known and a label row is written, then a placeholder
                        // row with SM at index 2 and --NA-- in the rest. If the query itself
                        // failed, MainTable has no columns and both rows carry only the label and
                        // the section name.
                        string[] orgColumns = MainTable.Columns.Cast<DataColumn>().Select(x => x.ColumnName).ToArray();
                        int n = 0;

                        dr[0] = mailBoxDetails;
                        dr[1] = pType;
                        if (Valuestore.ReportName == "OneDrive Non-Owner Permissions" || Valuestore.ReportName == "OneDrive User Permissions")
                        {
                            int indxColm = 2;
                            for (n = 0; n < MainTable.Columns.Count; n++)
                            {
                                dr[indxColm] = orgColumns[n];
                                indxColm++;
                            }
                        }
                        else if (Valuestore.ReportName == "Security Impact Report for Users")
                        {
                            for (int indxColm = 2; indxColm < MainTable.Columns.Count; indxColm++)
                            {
                                if (!filterValues.Contains(orgColumns[n]))
                                {
                                    dr[indxColm] = orgColumns[n];
                                    n++;
                                }
                            }
                        }
                        dgvExchangeReports.Rows.Add(dr);

                        int count = 0;
                        dr = dgvExchangeReports.NewRow();
                        dr[0] = mailBoxDetails;
                        dr[1] = pType;
                        // The permission report names get one placeholder cell per MainTable
                        // column from index 2; Security Impact Report for Users gets indexes 2 to
                        // count minus 1.
                        if (Valuestore.ReportName == "OneDrive Non-Owner Permissions" || Valuestore.ReportName == "OneDrive User Permissions")
                        {
                            int indxColm = 2;
                            for (count = 0; count < MainTable.Columns.Count; count++)
                            {
                                if (indxColm == 2)
                                {
                                    dr[indxColm] = SM;
                                }
                                else
                                {
                                    dr[indxColm] = "--NA--";
                                }
                                indxColm++;
                            }
                        }
                        else if (Valuestore.ReportName == "Security Impact Report for Users")
                        {
                            for (int indxColm = 2; indxColm < MainTable.Columns.Count; indxColm++)
                            {
                                if (indxColm == 2)
                                {
                                    dr[indxColm] = SM;
                                }
                                else
                                {
                                    dr[indxColm] = "--NA--";
                                }
                            }
                        }
                        dgvExchangeReports.Rows.Add(dr);
                    }
                }
            }
            catch (Exception ex1)
            {
                // Failures are logged under BuildManagerUserReportQuery, and rows added before the
                // failure stay in dgvExchangeReports.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(bo, "BuildManagerUserReportQuery", ex1.Message);
            }
        }

        /// <summary>
        /// Fills dt with the newest session's rows of table sqlstring for one recipient. The WHERE
        /// keeps rows whose SessionIndex equals the table's highest, so sessions 1 to 4 keep only
        /// 4, and the filter text follows it. When by is empty, or the report name is none of the
        /// three, sqlText stays empty, the fill throws into the catch and dt is left unchanged.
        /// </summary>
        private void getRecordsFromSql(string sqlstring, SqlConnection sqlconn, string by, string SM, string filter, ref DataTable dt)
        {
            try
            {
                string sqlText = string.Empty;

                if (by != "")
                {
                    // For this report name the incoming filter is replaced by a match on [User
                    // DisplayName] against by (SM) with SM escaped: by A and SM B give [User
                    // DisplayName] = 'A (B)'.
                    if (Valuestore.ReportName == "OneDrive Non-Owner Permissions")
                    {
                        by = string.Format("{0} ({1})", by, EscapeSqlValue(SM));
                        filter = string.Format(" AND [User DisplayName] = '{0}'", by);
                        sqlText = string.Format("SELECT [Folder or File Name],[Object Type],[Folder or File URL],[Account Name], [Email Address] [Account Type],[Permission Type],[Permission Level],[Author],[Editor],[Size (in MB)] FROM {0} where [SessionIndex] in (select MAX ([SessionIndex]) as 'SessionIndex' FROM {0}) {1}", sqlstring, filter);
                    }
                    else if (Valuestore.ReportName == "OneDrive User Permissions")
                    {
                        // This report name matches [Email Address] against the escaped SM instead
                        // of using the caller's filter.
                        filter = string.Format(" AND [Email Address] = '" + EscapeSqlValue(SM) + "'");
                        sqlText = string.Format("SELECT [Account Name], [Email Address], [Folder or File Name],[Object Type],[Folder or File URL],[Permission Type],[Permission Level],[Author],[Editor],[Size (in MB)] FROM {0} where [SessionIndex] in (select MAX ([SessionIndex]) as 'SessionIndex' FROM {0}) {1}", sqlstring, filter);
                    }
                    else if (Valuestore.ReportName == "Security Impact Report for Users")
                    {
                        // Here the caller's filter, such as AND [E-mail Address] = '...', is kept
                        // as given.
                        sqlText = string.Format("SELECT * FROM {0} where [SessionIndex] in (select MAX ([SessionIndex]) as 'SessionIndex' FROM {0}) {1}", sqlstring, filter);
                    }
                }

                // A CommandTimeout of 0 lets the query run with no time limit.
                SqlCommand Sqlcom = new SqlCommand(sqlText, sqlconn) { CommandTimeout = 0 };
                SqlDataAdapter sda1 = new SqlDataAdapter(Sqlcom);
                sda1.Fill(dt);
                // The adapter opens a closed connection by itself for the fill, and the connection
                // is closed again afterwards.
                sqlconn.Close();
                sda1.Dispose();
            }
            catch (Exception ex1)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(bo, "getRecordsFromSql", ex1.Message);
            }
        }
        /// <summary>
        /// SQLite form of getRecordsFromSql with the same session filter and report forms, each
        /// ending in COLLATE NOCASE, which makes the comparison it follows, normally the filter's
        /// text match, ignore ASCII case.
        /// </summary>
        private void getRecordsFromLite(string sqlstring, SQLiteConnection sqlconn, string by, string SM, string filter, ref DataTable dt)
        {
            try
            {
                string sqlText = string.Empty;

                if (by != "")
                {
                    if (Valuestore.ReportName == "OneDrive Non-Owner Permissions")
                    {
                        by = string.Format("{0} ({1})", by, EscapeSqlValue(SM));
                        filter = string.Format(" AND [User DisplayName] = '{0}'", by);
                        sqlText = string.Format("SELECT [Folder or File Name],[Object Type],[Folder or File URL],[Account Name], [Email Address] [Account Type],[Permission Type],[Permission Level],[Author],[Editor],[Size (in MB)] FROM {0} where [SessionIndex] in (select MAX ([SessionIndex]) as 'SessionIndex' FROM {0}) {1} COLLATE NOCASE", sqlstring, filter);
                    }
                    else if (Valuestore.ReportName == "OneDrive User Permissions")
                    {
                        filter = string.Format(" AND [Email Address] = '" + EscapeSqlValue(SM) + "'");
                        sqlText = string.Format("SELECT [Account Name], [Email Address], [Folder or File Name],[Object Type],[Folder or File URL],[Permission Type],[Permission Level],[Author],[Editor],[Size (in MB)] FROM {0} where [SessionIndex] in (select MAX ([SessionIndex]) as 'SessionIndex' FROM {0}) {1} COLLATE NOCASE", sqlstring, filter);
                    }
                    else if (Valuestore.ReportName == "Security Impact Report for Users")
                    {
                        sqlText = string.Format("SELECT * FROM {0} where [SessionIndex] in (select MAX ([SessionIndex]) as 'SessionIndex' FROM {0}) {1} COLLATE NOCASE", sqlstring, filter);
                    }
                }

                SQLiteCommand Sqlcom = new SQLiteCommand(sqlText, sqlconn) { CommandTimeout = 0 };
                SQLiteDataAdapter sda1 = new SQLiteDataAdapter(Sqlcom);
                sda1.Fill(dt);
                sqlconn.Close();
                sda1.Dispose();
            }
            catch (Exception ex1)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(bo, "getRecordsFromSql", ex1.Message);
            }
        }
        /// <summary>
        /// OLE DB form of getRecordsFromSql with the same session filter, the same three report
        /// forms and the same empty-text outcome when by is empty or the report name is not
        /// matched.
        /// </summary>
        private void getRecordsFromMdb(string sqlstring, OleDbConnection sqlconn, string by, string SM, string filter, ref DataTable dt)
        {
            try
            {
                string sqlText = string.Empty;

                if (by != "")
                {
                    if (Valuestore.ReportName == "OneDrive Non-Owner Permissions")
                    {
                        by = string.Format("{0} ({1})", by, EscapeSqlValue(SM));
                        filter = string.Format(" AND [User DisplayName] = '{0}'", by);
                        sqlText = string.Format("SELECT [Folder or File Name],[Object Type],[Folder or File URL], [Account Name], [Email Address], [Account Type], [Permission Type],[Permission Level],[Author],[Editor],[Size (in MB)] FROM {0} where [SessionIndex] in (select MAX ([SessionIndex]) as 'SessionIndex' FROM {0}) {1}", sqlstring, filter);
                    }
                    else if (Valuestore.ReportName == "OneDrive User Permissions")
                    {
                        filter = string.Format(" AND [Email Address] = '" + EscapeSqlValue(SM) + "'");
                        sqlText = string.Format("SELECT [Account Name], [Email Address],[Folder or File Name],[Object Type],[Folder or File URL],[Permission Type],[Permission Level],[Author],[Editor],[Size (in MB)] FROM {0} where [SessionIndex] in (select MAX ([SessionIndex]) as 'SessionIndex' FROM {0}) {1}", sqlstring, filter);
                    }
                    else if (Valuestore.ReportName == "Security Impact Report for Users")
                    {
                        sqlText = string.Format("SELECT * FROM {0} where [SessionIndex] in (select MAX ([SessionIndex]) as 'SessionIndex' FROM {0}) {1}", sqlstring, filter);
                    }
                }

                // The adapter wraps a new command with no time limit and fills dt, and the
                // connection is closed afterwards.
                OleDbDataAdapter OleDb = new OleDbDataAdapter(new OleDbCommand(sqlText, sqlconn) { CommandTimeout = 0 });
                OleDb.Fill(dt);
                sqlconn.Close();
            }
            catch (Exception ex1)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(bo, "getRecordsFromMdb", ex1.Message);
            }
        }

        /// <summary>
        /// Runs one finished query, appends its rows to dgvExchangeReports and writes them to the
        /// consolidate table: ConsQuery when the first-time check holds, otherwise INSERT INTO the
        /// consolidate table followed by the query. Unlike FillGrid it adds no per-recipient
        /// condition.
        /// </summary>
        private void FillSecurityReportsGrid(string FinalQuery)
        {
            try
            {
                SqlDataReader dreader1 = null;
                OleDbDataReader odreader1 = null;
                SQLiteDataReader sqlitereader = null;
                int x = 0;
                int count1 = 1;

                // A reader is opened once per DBType here; on the SQL Server and SQLite paths that
                // reader is only checked for null, and a second reader on the same query is the
                // one loaded.
                if (Valuestore.DBType == 1)
                {
                    dreader1 = Common.OpenDataReaderWithQuery(FinalQuery, connection, "");
                }
                else if (Valuestore.DBType == 0)
                {
                    odreader1 = Common.OpenOleDataReaderWithQuery(FinalQuery, oledbconn, true, "");
                }
                else if (Valuestore.DBType == 2)
                {
                    sqlitereader = Common.OpenLiteDataReaderWithQuery(FinalQuery, sqliteConn, "");
                }

                string sqlquery;
                if (Valuestore.DBType == 1)
                {
                    if (dreader1 != null)
                    {
                        dreader1 = Common.OpenDataReaderWithQuery(FinalQuery, connection, "");
                        if (dreader1 != null)
                        {
                            if (dreader1.HasRows)
                            {
                                if (x == 1)
                                {
                                    sqlquery = ConsQuery;
                                }
                                else
                                {
                                    sqlquery = "INSERT INTO [" + ConsolidateTable + "] " + FinalQuery;
                                }
                                Common.ExecuteQuery(sqlquery, connection, oledbconn, sqliteConn, Valuestore.DBType, "DisplayTable-FillSecurityReportsGrid");
                            }
                            dgvExchangeReports.Load(dreader1);
                            dreader1.Close();
                        }
                    }
                }
                else if (Valuestore.DBType == 2)
                {
                    if (sqlitereader != null)
                    {
                        sqlitereader = Common.OpenLiteDataReaderWithQuery(FinalQuery, sqliteConn, "");
                        if (sqlitereader != null)
                        {
                            if (sqlitereader.HasRows)
                            {
                                if (x == 1)
                                {
                                    sqlquery = ConsQuery;
                                }
                                else
                                {
                                    sqlquery = "INSERT INTO [" + ConsolidateTable + "] " + FinalQuery;
                                }
                                Common.ExecuteQuery(sqlquery, connection, oledbconn, sqliteConn, Valuestore.DBType, "DisplayTable-FillSecurityReportsGrid");
                            }
                            dgvExchangeReports.Load(sqlitereader);
                            sqlitereader.Close();
                        }
                    }
                }
                else if (Valuestore.DBType == 0)
                {
                    // On the OLE DB path count1 starts at 1, so ConsQuery runs and creates the
                    // consolidate table; a failure there is ignored and the rows are still loaded.
                    if (odreader1 != null)
                    {
                        if (odreader1.HasRows)
                        {
                            try
                            {
                                if (count1 == 1)
                                {
                                    sqlquery = ConsQuery;
                                }
                                else
                                {
                                    sqlquery = "INSERT INTO [" + ConsolidateTable + "] " + FinalQuery;
                                }
                                Common.ExecuteQuery(sqlquery, connection, oledbconn, sqliteConn, Valuestore.DBType, "DisplayTable-FillSecurityReportsGrid");
                                count1 = count1 + 1;
                            }
                            catch (Exception)
                            {
                            }
                        }
                        dgvExchangeReports.Load(odreader1);
                        odreader1.Close();
                    }
                }
            }
            catch (Exception ex1)
            {
                // Logged under the tag DisplayTable rather than bo.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("DisplayTable", "FillSecurityReportsGrid", ex1.Message);
            }
        }
    }
}

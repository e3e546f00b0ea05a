using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data;
using System.Globalization;
using System.Linq;
using MailSuite.Support;
using IxneVio;
using Pelvera.ReportServices;
using System.Threading;
using System.Windows.Forms;
using Pelvera.Office.Application.Logging;
using System.Data.SQLite;
using System.Text;
using FunctionsOfMA = ManagerTaskRunner.ManagerFunctions;

namespace ExchgTaskRunner
{
   /// <summary>
   /// Instances carry the connections, the built statements and the result table from buildQuery
   /// into the fill methods. LoadGrid is the only public method; the public fields let a caller
   /// supply connections or a filter before calling it, and read ConsQuery, ConsolidateTable or the
   /// raw rows afterwards.
   /// </summary>
   public class DisplayTable
    {
        #region Variable
        private const string ModuleName = "FrmDisplay";
        /// <summary>
        /// The three connections are passed to the Common helpers together, and DBType decides
        /// which one is used. If any of them is null when buildQuery runs, all three are assigned
        /// again through the out parameters of Common.OpenSQLConnection, which replaces connections
        /// a caller had already set.
        /// </summary>
        public SqlConnection connection;
        public OleDbConnection oledbconn;
        public SQLiteConnection sqlLiteCOnn;
        /// <summary>
        /// Statement whose first run fills ConsolidateTable. buildQuery clears and rebuilds it on
        /// every call. FillGrid adds a per-recipient WHERE to a saved copy of it, so each
        /// recipient's version starts from the same base.
        /// </summary>
        public string ConsQuery;
        /// <summary>
        /// Name of the table that collects the report rows. It is built as tblReport_ followed by
        /// the category, an underscore and the report id, for example tblReport_Mailbox_MB1 for
        /// category Mailbox and id MB1.
        /// </summary>
        public string ConsolidateTable;
        /// <summary>
        /// Extra condition text from the caller. It is put into the WHERE clause exactly as given,
        /// inside parentheses when it is joined with the join conditions. buildQuery turns a null
        /// value into an empty string before any of the checks.
        /// </summary>
        public string FilterQuery = string.Empty;
        /// <summary>
        /// Receives every row loaded by the fill steps. It is created once per instance, so rows
        /// from repeated LoadGrid calls on the same instance are added to the rows already there.
        /// LoadGrid also removes the session columns from this table.
        /// </summary>
        public DataTable dgvExchangeReports = new DataTable();
        #endregion
        #region Methods

        /// <summary>
        /// To Load the Report Records to the DataGridView
        /// </summary>
        public DataTable LoadGrid()
        {
            // buildQuery runs first and fills dgvExchangeReports, and everything below works on
            // that table. buildQuery logs its own failures and does not rethrow them, so an empty
            // table here can also mean that the build or the query failed.
            buildQuery();
            DataTable dtGrid = new DataTable();
            try
            {
                // Zero means that no session filter is applied. The value stays zero unless one of
                // the three blocks below finds a newest session or a stored session index.
                int maxsessionindex = 0;
                // dtGrid refers to the same DataTable object, not a copy. The RowFilter set and
                // the columns removed below therefore act on dgvExchangeReports itself until
                // dtGrid is replaced by the ToTable result.
                dtGrid = dgvExchangeReports;

                // Each of the three blocks handles one name under which the session index column
                // can appear. More than one block can run, and each later block narrows the result
                // of the one before it.
                if (dgvExchangeReports.Columns.Contains("SessionIndex"))
                {
                    // Max needs at least one row and a non-null int in every row. An empty table
                    // or a DBNull value makes it throw; the outer catch then logs the error and
                    // returns the table without a session filter. Example: rows holding 3, 5 and 5
                    // give 5.
                    maxsessionindex = dgvExchangeReports.AsEnumerable().Max(r => r.Field<int>("SessionIndex"));
                    // For these two categories the session comes from
                    // Valuestore.MailItemReportSessionIndex and not from the newest value in the
                    // data, so an older session can be shown.
                    if (Valuestore.ReportCategory == "lstteams" || Valuestore.ReportCategory == "lstteamsSecurity")
                    {
                        maxsessionindex = Valuestore.MailItemReportSessionIndex;
                    }

                    // A value of 0 sets no filter, so the rows of every session stay in the grid
                    // and only the session column is removed.
                    if (maxsessionindex != 0)
                    {
                        // With a newest session of 5 the filter text is SessionIndex = 5, and the
                        // default view then shows only the rows of that session.
                        dtGrid.DefaultView.RowFilter = string.Format("SessionIndex = {0}", maxsessionindex);
                    }

                    // The session column is dropped so that it is not displayed. A failure to drop
                    // it is only logged, and the filtered copy below is still made.
                    try
                    {
                        dtGrid.Columns.Remove("SessionIndex");
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("displayname", "LoadGrid", ex.Message);
                    }

                    // ToTable copies the rows visible in the filtered view into a new table. From
                    // here on dtGrid no longer shares rows or columns with dgvExchangeReports.
                    dtGrid = dtGrid.DefaultView.ToTable();
                }

                // The column test and the maximum use dgvExchangeReports, while the filter and the
                // removal apply to dtGrid, which may already be a filtered copy made by the block
                // above.
                if (dgvExchangeReports.Columns.Contains("SessionIndex1"))
                {
                    maxsessionindex = dgvExchangeReports.AsEnumerable().Max(r => r.Field<int>("SessionIndex1"));
                    if (Valuestore.ReportCategory == "lstteams" || Valuestore.ReportCategory == "lstteamsSecurity")
                    {
                        maxsessionindex = Valuestore.MailItemReportSessionIndex;
                    }

                    if (maxsessionindex != 0)
                    {
                        // Example: a newest SessionIndex1 of 7 gives the filter SessionIndex1 = 7
                        // on dtGrid's default view.
                        dtGrid.DefaultView.RowFilter = string.Format("SessionIndex1 = {0}", maxsessionindex);
                    }

                    try
                    {
                        dtGrid.Columns.Remove("SessionIndex1");
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("displayname", "LoadGrid", ex.Message);
                    }

                    // Copies the remaining rows again, so the table returned no longer has the
                    // SessionIndex1 column.
                    dtGrid = dtGrid.DefaultView.ToTable();
                }
                // Handles a result whose session column carries the T0 prefix in its name. The
                // maximum and the optional stored index are chosen in the same way as for the two
                // names above.
                if (dgvExchangeReports.Columns.Contains("T0.SessionIndex"))
                {
                    maxsessionindex = dgvExchangeReports.AsEnumerable().Max(r => r.Field<int>("T0.SessionIndex"));
                    if (Valuestore.ReportCategory == "lstteams" || Valuestore.ReportCategory == "lstteamsSecurity")
                    {
                        maxsessionindex = Valuestore.MailItemReportSessionIndex;
                    }

                    if (maxsessionindex != 0)
                    {
                        dtGrid.DefaultView.RowFilter = string.Format("T0.SessionIndex = {0}", maxsessionindex);
                    }
                    // Besides the T0 column, the T1 and T2 session columns are removed. If one of
                    // them is absent, Remove throws, the catch logs it, and the columns removed
                    // before the throw stay removed.
                    try
                    {
                        dtGrid.Columns.Remove("T0.SessionIndex");
                        dtGrid.Columns.Remove("T1.SessionIndex");
                        dtGrid.Columns.Remove("T2.SessionIndex");
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("displayname", "LoadGrid", ex.Message);
                    }

                    dtGrid = dtGrid.DefaultView.ToTable();
                }
            }
            catch (Exception ex)
            {
                // Any exception above, including Max on an empty table, stops the processing here.
                // dtGrid is then returned as it stood at that moment, which can still be the
                // unfiltered dgvExchangeReports.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("displayname", "LoadGrid", ex.Message);
            }

            return dtGrid;
        }

        /// <summary>
        /// To Build Query for Filtering resports
        /// </summary>
        private void buildQuery()
        {
            // sbInput collects the select list, sbTables the FROM list and sbWhere the join and
            // filter conditions. Each is filled table by table in the loops below and then joined
            // into the final statements.
            StringBuilder sbInput = new StringBuilder("");

            List<string> tables;

            StringBuilder sbTables = new StringBuilder("");

            StringBuilder sbWhere = new StringBuilder("");

            // i is declared here because both branches use it as the table index, and that index
            // also becomes the alias number, so table 0 is T0 and table 1 is T1.
            int i;

            string[] fields = null;

            string[] tablename = null;

            string query = string.Empty;

            string strwhere = string.Empty;

            // ConsQuery is cleared so that the consolidation statement further down is rebuilt on
            // each call and not kept from an earlier report.
            ConsQuery = string.Empty;

            // A null filter becomes empty, so the IsNullOrEmpty checks and the string joins below
            // treat it as no filter.
            FilterQuery = FilterQuery ?? string.Empty;

            try
            {
                // The report database name is derived from the tenant name. It is used only when
                // the connections have to be opened below.
                string reportdb = Common.GetReportDataBaseName(Valuestore.TenantName, "");

                // All three connections are opened together if any one is missing, because the
                // later steps pass all three to the Common helpers and pick one by DBType.
                if ((connection == null) || (oledbconn == null) || (sqlLiteCOnn == null))
                {
                    Common.OpenSQLConnection(Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication, reportdb, out connection, out oledbconn, out sqlLiteCOnn, Valuestore.DBType, "", Valuestore.accessdblocation);
                }

                // Recipient-style categories (mailbox, user, mail item, group, contact, public
                // folder and security impact). Each table's columns are selected under its own
                // alias, the tables are joined by WHERE conditions, and the rows are then fetched
                // per recipient or once and copied into the consolidation table.
                if ((Valuestore.ReportCategory == "Mailbox") || (Valuestore.ReportCategory == "mailbox1") || (Valuestore.ReportCategory == "MailUser") || (Valuestore.ReportCategory == "users1") || (Valuestore.ReportCategory == "MailItem") || (Valuestore.ReportCategory == "mailitem1") || (Valuestore.ReportCategory == "DistributionGroup") || (Valuestore.ReportCategory == "groups1") || (Valuestore.ReportCategory == "MailContact") || (Valuestore.ReportCategory == "contacts1") || (Valuestore.ReportCategory == "PublicFolder") || (Valuestore.ReportCategory == "publicfolders1") || (Valuestore.ReportCategory == "SecurityImpactReport"))
                {
                    // GetTableNames supplies the source tables for the report. Their order sets
                    // the aliases, and the first table becomes T0, to which every join condition
                    // refers back.
                    FunctionsOfMA.GetTableNames(Valuestore.ReportId, Valuestore.ReportCategory, Valuestore.ReportName, out tables);
                    tablename = tables.ToArray();
                    for (i = 0; i <= tablename.Length - 1; i++)
                    {
                        // A null field list, returned when the id and table match no case, makes
                        // fields.Length throw. The catch at the end of this method logs that, and
                        // no query is run.
                        fields = GetFieldsForRecipientTableName(tablename[i], Valuestore.ReportId, Valuestore.ReportCategory);

                        // Example: for table index 1 with fields [Alias] and [Home Server] this
                        // adds ,T1.[Alias],T1.[Home Server] to the select list. The leading comma
                        // is left off only for the very first column of the query.
                        for (int j = 0; j <= fields.Length - 1; j++)
                        {
                            if (string.IsNullOrEmpty(sbInput.ToString()))
                            {
                                sbInput.Append("T" + i + "." + fields[j]);
                            }
                            else
                            {
                                sbInput.Append(",T" + i + "." + fields[j]);
                            }
                        }

                        // Tables are listed with commas and their aliases, for example
                        // MailboxGeneral T0,MailboxQuota T1. The WHERE conditions added below turn
                        // this list into an inner join.
                        if (string.IsNullOrEmpty(sbTables.ToString()))
                        {
                            sbTables.Append(tablename[i] + " T" + i);
                        }
                        else
                        {
                            sbTables.Append("," + tablename[i] + " T" + i);
                        }

                        // For MB20 the report filter is fetched only when the current table is
                        // InactiveMailboxes. For other ids it is fetched again on every table
                        // pass.
                        if (Valuestore.ReportId != "MB20")
                        {
                            strwhere = GetReportFilter(Valuestore.ReportId);
                        }
                        else
                        {
                            if (tablename[i] == "InactiveMailboxes")
                            {
                                strwhere = GetReportFilter(Valuestore.ReportId);
                            }
                        }

                        // The filter text is appended as it is. GetReportFilter returns an empty
                        // string for ids that have no filter, and that adds nothing.
                        if (!string.IsNullOrEmpty(strwhere))
                        {
                            sbWhere.Append(strwhere);
                        }

                        // The first table needs no join. Each later table is tied to T0 by a key
                        // chosen from the report id, and whether sbWhere already has text decides
                        // whether the condition needs a leading AND.
                        if (i > 0)
                        {
                            if (string.IsNullOrEmpty(sbWhere.ToString()))
                            {
                                // With an empty sbWhere the key depends on the report. MB10
                                // matches by object name, DG8 matches the T0 e-mail to the joined
                                // table's object path, and MB14 and the default case match object
                                // paths.
                                if (Valuestore.ReportId == "MB10")
                                {
                                    sbWhere.Append("T0.[Object Name] = T" + i + ".[Object Name]");
                                }
                                else if (Valuestore.ReportId == "DG8")
                                {
                                    sbWhere.Append("T0.[E-mail] = T" + i + ".[Object Path]");
                                }
                                else if (Valuestore.ReportId == "MB14")
                                {
                                    sbWhere.Append("T0.[Object Path] = T" + i + ".[Object Path]");
                                }
                                else if (Valuestore.ReportId == "MI1" || Valuestore.ReportId == "MI2" || Valuestore.ReportId == "MI3" || Valuestore.ReportId == "DMI3" || Valuestore.ReportId == "MI9" || Valuestore.ReportId == "MI6" || Valuestore.ReportId == "MI5" || Valuestore.ReportId == "MI4")
                                {
                                    // These mail item ids match the T0 e-mail to the joined
                                    // table's [Email Address]. MI8 and MI7, below, use its [From]
                                    // and [To] columns instead.
                                    sbWhere.Append("T0.[E-mail] = T" + i + ".[Email Address]");
                                }
                                else if (Valuestore.ReportId == "MI8")
                                {
                                    sbWhere.Append("T0.[E-mail] = T" + i + ".[From]");
                                }
                                else if (Valuestore.ReportId == "MI7")
                                {
                                    sbWhere.Append("T0.[E-mail] = T" + i + ".[To]");
                                }
                                else
                                {
                                    // Example for MB8 with tables MailboxGeneral and MailboxQuota:
                                    // MB8 has no report filter, so on the second pass sbWhere is
                                    // empty and receives T0.[Object Path] = T1.[Object Path].
                                    sbWhere.Append("T0.[Object Path] = T" + i + ".[Object Path]");
                                }
                            }
                            else
                            {
                                // Once sbWhere holds text, each join gets a leading AND. Example
                                // for MB20 with MailboxGeneral and then InactiveMailboxes: the
                                // second pass first appends the last-logon filter and then AND
                                // T0.[Object Path] = T1.[Object Path].
                                if (tablename[i] == "MailboxSize")
                                {
                                    // A MailboxSize table is joined on the T0 e-mail, whatever the
                                    // report id.
                                    sbWhere.Append(" AND T0.[E-mail] = T" + i + ".[Object Path]");
                                }
                                else if (Valuestore.ReportId == "DG8")
                                {
                                    sbWhere.Append(" AND T0.[E-mail] = T" + i + ".[Object Path]");
                                }
                                else if (Valuestore.ReportId == "MB14")
                                {
                                    sbWhere.Append(" AND T0.[E-mail] = T" + i + ".[Object Path]");
                                }
                                else
                                {
                                    sbWhere.Append(" AND T0.[Object Path] = T" + i + ".[Object Path]");
                                }
                            }
                        }
                    }
                    // FilterQuery holds any filter the caller set before LoadGrid, so the filter
                    // branches below are taken when it is not empty.
                    if (sbWhere.Length > 0)
                    {
                        // The join and filter part is wrapped in parentheses before the caller's
                        // filter is added with AND, so an OR inside either part stays grouped with
                        // its own side.
                        if (!string.IsNullOrEmpty(FilterQuery))
                        {
                            // Example for MB8 with the filter T1.[Alias] = 'x': SELECT DISTINCT
                            // T0.[Object Name],...,T1.[SessionIndex] FROM MailboxGeneral
                            // T0,MailboxQuota T1 WHERE (T0.[Object Path] = T1.[Object Path]) AND
                            // (T1.[Alias] = 'x').
                            query = "SELECT DISTINCT " + sbInput.ToString() + " FROM " + sbTables.ToString() + " WHERE (" + sbWhere.ToString() + ") AND (" + FilterQuery + ")";
                        }
                        else
                        {
                            query = "SELECT DISTINCT " + sbInput.ToString() + " FROM " + sbTables.ToString() + " WHERE " + sbWhere.ToString() + "";
                        }
                    }
                    else
                    {
                        // With no join and no report filter, the caller's filter alone forms the
                        // WHERE clause. For example, a single-table report with the filter
                        // T0.[Alias] = 'x' ends in WHERE T0.[Alias] = 'x'.
                        query = "SELECT DISTINCT " + sbInput.ToString() + " FROM " + sbTables.ToString() + "";
                        if (!string.IsNullOrEmpty(FilterQuery))
                        {
                            query += " WHERE " + FilterQuery + "";
                        }
                    }

                    // ConsQuery was cleared at the start of this method, so this block runs on
                    // every build of these categories.
                    if (string.IsNullOrEmpty(ConsQuery))
                    {
                        // Example: category Mailbox and id MB1 give tblReport_Mailbox_MB1. The
                        // same name is recorded in Valuestore as well.
                        ConsolidateTable = "tblReport_" + Valuestore.ReportCategory + "_" + Valuestore.ReportId;
                        Valuestore.strPreviousReportConsolidateTableName = ConsolidateTable;
                        // For every id except DG3, DG8 and DG9, ConsQuery is the same SELECT with
                        // INTO [table] placed between the select list and FROM. Running it creates
                        // the consolidation table from the result.
                        if (Valuestore.ReportId != "DG3" && Valuestore.ReportId != "DG8" && Valuestore.ReportId != "DG9")
                        {
                            if (sbWhere.Length > 0)
                            {
                                if (!string.IsNullOrEmpty(FilterQuery))
                                {
                                    // Example: ... INTO [tblReport_Mailbox_MB8] FROM
                                    // MailboxGeneral T0,MailboxQuota T1 WHERE (...) AND (...). The
                                    // WHERE part matches the displayed query exactly, so the rows
                                    // written and the rows shown come from the same conditions.
                                    ConsQuery = "SELECT DISTINCT " + sbInput.ToString() + " INTO  [" + ConsolidateTable + "] FROM " + sbTables.ToString() + " WHERE (" + sbWhere.ToString() + ") AND (" + FilterQuery + ")";
                                }
                                else
                                {
                                    ConsQuery = "SELECT DISTINCT " + sbInput.ToString() + " INTO  [" + ConsolidateTable + "] FROM " + sbTables.ToString() + " WHERE " + sbWhere.ToString() + "";
                                }
                            }
                            else
                            {
                                ConsQuery = "SELECT DISTINCT " + sbInput.ToString() + " INTO  [" + ConsolidateTable + "] FROM " + sbTables.ToString() + "";
                                if (!string.IsNullOrEmpty(FilterQuery))
                                {
                                    ConsQuery += " WHERE " + FilterQuery + "";
                                }
                            }                           
                        }
                        else
                        {
                            // For DG3, DG8 and DG9 ConsQuery is the plain SELECT without INTO, the
                            // same text as the displayed query.
                            ConsQuery = query;
                        }
                    }
                    // The export reads back from the consolidation table and does not run the join
                    // again. [Object Name] is listed ahead of all the table's columns.
                    Valuestore.ExportQuery = "Select Distinct [Object Name],* From " + ConsolidateTable;

                    // Security impact reports and DG3, DG8 and DG9 run the query once over all
                    // rows. The other reports go to FillGrid, which runs it once per recipient
                    // with an extra condition.
                    if (Valuestore.ReportCategory == "SecurityImpactReport")
                    {
                        FillSecurityReportsGrid(query);
                    }
                    else
                    {
                        if (Valuestore.ReportId != "DG3" && Valuestore.ReportId != "DG8" && Valuestore.ReportId != "DG9")
                        {
                            FillGrid(query, connection, oledbconn, sqlLiteCOnn, Valuestore.DBType);
                        }
                        else
                        {
                            FillSecurityReportsGrid(query);
                        }
                    }
                }
                else if ((Valuestore.ReportCategory == "Other") || (Valuestore.ReportCategory == "mailboxstats1") || (Valuestore.ReportCategory == "License") || (Valuestore.ReportCategory == "license1") || (Valuestore.ReportCategory == "license2"))
                {
                    FunctionsOfMA.GetTableNames(Valuestore.ReportId, Valuestore.ReportCategory, Valuestore.ReportName, out tables);
                    tablename = tables.ToArray();
                    // The same select and FROM lists are built as above, with aliases numbered by
                    // i.
                    for (i = 0; i <= tablename.Length - 1; i++)
                    {
                        fields = GetFieldsForRecipientTableName(tablename[i], Valuestore.ReportId, Valuestore.ReportCategory);
                        for (int j = 0; j <= fields.Length - 1; j++)
                        {
                            if (string.IsNullOrEmpty(sbInput.ToString()))
                            {
                                sbInput.Append("T" + i + "." + fields[j]);
                            }
                            else
                            {
                                sbInput.Append(",T" + i + "." + fields[j]);
                            }
                        }

                        if (string.IsNullOrEmpty(sbTables.ToString()))
                        {
                            sbTables.Append(tablename[i] + " T" + i);
                        }
                        else
                        {
                            sbTables.Append("," + tablename[i] + " T" + i);
                        }

                        // ExportFilter is true when the caller set a filter before LoadGrid.
                        if (!string.IsNullOrEmpty(FilterQuery))
                        {
                            Valuestore.ExportFilter = true;
                        }
                        else
                        {
                            Valuestore.ExportFilter = false;
                        }

                        // query is rebuilt on each pass from the lists gathered so far, so after
                        // the loop it covers all tables; the versions built on earlier passes are
                        // discarded.
                        if (sbWhere.Length > 0)
                        {
                            if (!string.IsNullOrEmpty(FilterQuery))
                            {
                                query = "SELECT DISTINCT " + sbInput.ToString() + " FROM " + sbTables.ToString() + " WHERE (" + sbWhere.ToString() + ") AND (" + FilterQuery + ")";
                            }
                            else
                            {
                                query = "SELECT DISTINCT " + sbInput.ToString() + " FROM " + sbTables.ToString() + " WHERE " + sbWhere.ToString() + "";
                            }
                        }
                        else
                        {
                            query = "SELECT DISTINCT " + sbInput.ToString() + " FROM " + sbTables.ToString() + "";
                            if (!string.IsNullOrEmpty(FilterQuery))
                            {
                                query += " WHERE " + FilterQuery + "";
                            }
                        }                        
                    }

                    // The export for these categories runs this same query again, because no
                    // consolidation table is written here.
                    Valuestore.ExportQuery = query;
                    SqlDataReader sqldr = null;
                    OleDbDataReader oledbdr = null;
                    SQLiteDataReader sqlitedr = null;
                    // DBType selects the provider: 1 uses SqlClient, 0 uses OLE DB and 2 uses
                    // SQLite. Any other value opens no reader and loads nothing.
                    if (Valuestore.DBType == 1)
                    {
                        sqldr = Common.OpenDataReaderWithQuery(query, connection, "");
                    }
                    else if (Valuestore.DBType == 0)
                    {
                        oledbdr = Common.OpenOleDataReaderWithQuery(query, oledbconn, true, "");
                    }
                    else if (Valuestore.DBType == 2)
                    {
                        sqlitedr = Common.OpenLiteDataReaderWithQuery(query, sqlLiteCOnn, "");
                    }

                    // Rows are loaded only when the reader reports that it has rows. Load reads
                    // the reader to its end and appends the rows to dgvExchangeReports.
                    if (Valuestore.DBType == 1)
                    {
                        if (sqldr.HasRows)
                        {
                            dgvExchangeReports.Load(sqldr);
                        }
                    }
                    else if (Valuestore.DBType == 0)
                    {
                        if (oledbdr.HasRows)
                        {
                            dgvExchangeReports.Load(oledbdr);
                        }
                    }
                    else if (Valuestore.DBType == 2)
                    {
                        if (sqlitedr.HasRows)
                        {
                            dgvExchangeReports.Load(sqlitedr);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Any failure while building or running the query is logged and swallowed.
                // LoadGrid then works on whatever dgvExchangeReports already holds.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmDisplay", "BuildQuery", ex.Message);
            }
        }

        /// <summary>
        /// Gets the Fields for the Recipient Table names
        /// </summary>
        private string[] GetFieldsForRecipientTableName(string tablename, string ReportId, string ReportCategory)
        {
            // Maps a report id and a source table to the bracketed column names to select. The
            // brackets let names that contain spaces, parentheses, hyphens or colons pass as
            // single identifiers. The result stays null when the category, the id or the table
            // matches no case.
            string[] fields = null;
            try
            {
                // The category tests below are separate if statements, but the category strings
                // are all different, so at most one block sets fields.
                if ((ReportCategory == "Mailbox") || (ReportCategory == "mailbox1") || (ReportCategory == "MailUser") || (ReportCategory == "users1") || (ReportCategory == "MailItem") || (ReportCategory == "mailitem1"))
                {
                    switch (ReportId)
                    {
                        // Most lists end with [SessionIndex]. LoadGrid later uses that column to
                        // keep only one session and then removes it from the display.
                        case "MB1":
                        case "MU1":
                            if (tablename == "MailboxGeneral")
                            {
                                fields = new string[]{"[Object Name]", "[Display Name]", "[First Name]", "[Last Name]", "[Initials]", "[Office]", "[Manager]", "[Assistant Name]", "[Department]", "[Company]", "[Phone]", "[Home Phone]", "[Mobile Phone]", "[Fax]", "[Pager]", "[Other Home Phone]", "[Other Mobile Phone]", "[Other Fax]", "[E-mail]", "[Notes]", "[Web Page]", "[Street Address]", "[State or Province]", "[Postal Code]", "[Post Office Box]", "[City]", "[Country or Region]", "[SessionIndex]"};
                            }
                            else
                            {
                                fields = new[]{"[Object Name]", "[Display Name]", "[First Name]", "[Last Name]", "[Initials]", "[Office]", "[Manager]", "[Assistant Name]", "[Department]", "[Company]", "[Phone]", "[Home Phone]", "[Mobile Phone]", "[Fax]", "[Pager]", "[Other Home Phone]", "[Other Mobile Phone]", "[Other Fax]", "[E-mail]", "[Notes]", "[Web Page]", "[Street Address]", "[State or Province]", "[Postal Code]", "[Post Office Box]", "[City]", "[Country or Region]", "[SessionIndex]"};
                            }
                            break;
                        case "MB2":
                        case "MU2":
                            if (tablename == "MailboxGeneral")
                            {
                                fields = new[]{"[Object Name]", "[Display Name]", "[First Name]", "[Last Name]", "[Created]", "[Modified]", "[SessionIndex]"};
                            }
                            else
                            {
                                fields = new[]{"[Object Name]", "[Display Name]", "[First Name]", "[Last Name]", "[Created]", "[Modified]", "[SessionIndex]"};
                            }
                            break;
                        case "MB3":
                        case "MU3":
                            if (tablename == "MailboxGeneral")
                            {
                                fields = new[]{"[Object Name]", "[Display Name]", "[First Name]", "[Last Name]", "[SessionIndex]"};
                            }
                            else if ((tablename == "MailboxEmail") || (tablename == "MailUserEmail"))
                            {
                                fields = new[]{"[Alias]", "[Email Address Type]", "[Email Address]", "[SessionIndex]"};
                            }
                            break;
                        case "MB4":
                        case "MU4":
                            if (tablename == "MailboxGeneral")
                            {
                                fields = new[]{"[Object Name]", "[Display Name]", "[First Name]", "[Last Name]", "[SessionIndex]"};
                            }
                            else if (tablename == "MailUserGeneral")
                            {
                                fields = new[]{"[Object Name]", "[Display Name]", "[First Name]", "[Last Name]", "[SessionIndex]"};
                            }
                            else if (tablename == "MailboxQuota")
                            {
                                fields = new[]{"[Alias]", "[Managed Folder Mailbox Policy]", "[Retention Start Date]", "[Retention End Date]", "[Outgoing Message Size (KB)]", "[Incoming Message Size (KB)]", "[Accept Messages From]", "[Reject Messages From]", "[Require That All Senders Are Authenticated]", "[Home Server]", "[Issue warning at (KB)]", "[Prohibit send at (KB)]", "[Prohibit send and receive at (KB)]", "[Deleted Item Retention Settings]", "[Keep Deleted Item For (days)]", "[Forwarding Address To]", "[Give Send On Behalf Of Permission To]", "[Do Not Permanently Delete Items]", "[Deliver Messages To Both Forwarding Address And Mailbox]", "[Recipient Limits]", "[SessionIndex]"};
                            }
                            else if (tablename == "MailUserExSettings")
                            {
                                fields = new[]{"[Alias]", "[Outgoing Message Size (KB)]", "[Incoming Message Size (KB)]", "[Accept Messages From]", "[Reject Messages From]", "[Require That All Senders Are Authenticated]", "[Forwarding Address To]", "[Give Send On Behalf Of Permission To]", "[Deliver Messages To Both Forwarding Address And Mailbox]", "[Recipient Limits]", "[SessionIndex]"};
                            }
                            break;
                        case "MB5":
                        case "MU5":
                            if (tablename == "MailboxGeneral")
                            {
                                fields = new[]{"[Object Name]", "[Display Name]", "[First Name]", "[Last Name]", "[SessionIndex]"};
                            }
                            else if (tablename == "MailUserGeneral")
                            {
                                fields = new[]{"[Object Name]", "[Display Name]", "[First Name]", "[Last Name]", "[SessionIndex]"};
                            }
                            else if ((tablename == "MailboxQuota") || (tablename == "MailUserExSettings"))
                            {
                                fields = new[]{"[Alias]", "[Outgoing Message Size (KB)]", "[Incoming Message Size (KB)]", "[SessionIndex]"};
                            }
                            break;
                        case "MB6":
                        case "MU6":
                            if (tablename == "MailboxGeneral")
                            {
                                fields = new[]{"[Object Name]", "[Display Name]", "[First Name]", "[Last Name]", "[SessionIndex]"};
                            }
                            else if (tablename == "MailUserGeneral")
                            {
                                fields = new[]{"[Object Name]", "[Display Name]", "[First Name]", "[Last Name]", "[SessionIndex]"};
                            }
                            else if ((tablename == "MailboxQuota") || (tablename == "MailUserExSettings"))
                            {
                                fields = new[]{"[Alias]", "[Accept Messages From]", "[Reject Messages From]", "[Require That All Senders Are Authenticated]", "[SessionIndex]"};
                            }
                            break;
                        case "MB7":
                            if (tablename == "MailboxGeneral")
                            {
                                fields = new[]{"[Object Name]", "[Display Name]", "[First Name]", "[Last Name]", "[SessionIndex]"};
                            }
                            else if (tablename == "MailUserGeneral")
                            {
                                fields = new[]{"[Object Name]", "[Display Name]", "[First Name]", "[Last Name]", "[SessionIndex]"};
                            }
                            else if (tablename == "MailboxQuota")
                            {
                                fields = new[]{"[Alias]", "[Managed Folder Mailbox Policy]", "[Retention Start Date]", "[Retention End Date]", "[SessionIndex]"};
                            }
                            break;
                        case "MB8":
                            if (tablename == "MailboxGeneral")
                            {
                                fields = new[]{"[Object Name]", "[Display Name]", "[First Name]", "[Last Name]", "[SessionIndex]"};
                            }
                            else if (tablename == "MailboxQuota")
                            {
                                fields = new[]{"[Alias]", "[Home Server]", "[Issue warning at (KB)]", "[Prohibit send at (KB)]", "[Prohibit send and receive at (KB)]", "[Deleted Item Retention Settings]", "[Keep Deleted Item For (days)]", "[Do Not Permanently Delete Items]", "[SessionIndex]"};
                            }
                            break;
                        case "MB9":
                            if (tablename == "MailboxGeneral")
                            {
                                fields = new[]{"[Object Name]", "[Display Name]", "[First Name]", "[Last Name]", "[SessionIndex]"};
                            }
                            else if (tablename == "MailboxQuota")
                            {
                                fields = new[]{"[Alias]", "[Forwarding Address To]", "[Give Send On Behalf Of Permission To]", "[Deliver Messages To Both Forwarding Address And Mailbox]", "[Recipient Limits]", "[SessionIndex]"};
                            }
                            break;
                        case "MB10":
                            if (tablename == "MailboxGeneral")
                            {
                                fields = new[]{"[Object Name]", "[Display Name]", "[First Name]", "[Last Name]", "[SessionIndex]"};
                            }
                            else if (tablename == "MailboxPermission")
                            {
                                fields = new[]{"[User]", "[Type]", "[Permission]", "[Inherited]", "[State]", "[Inheritance Type]", "[SessionIndex]"};
                            }
                            break;
                        case "MB11":
                        case "MU7":
                            // Here [Object Name] and [Display Name] come from the quota or
                            // settings table itself and not from a General table.
                            if ((tablename == "MailboxQuota") || (tablename == "MailUserExSettings"))
                            {
                                fields = new[]{"[Object Name]", "[Display Name]", "[Alias]", "[SessionIndex]"};
                            }
                            break;

                        case "MB12":
                            if (tablename == "MailboxQuota")
                            {
                                fields = new[]{"[Object Name]", "[Display Name]", "[Alias]", "[SessionIndex]"};
                            }
                            break;
                        case "MB13":
                            if (tablename == "MailboxQuota")
                            {
                                fields = new[]{"[Object Name]", "[Display Name]", "[Alias]", "[Home Server]", "[Mailbox Plan]", "[Issue warning at (KB)]", "[Prohibit send at (KB)]", "[Prohibit send and receive at (KB)]", "[SessionIndex]"};
                            }
                            break;
                        case "MB14":
                            if (tablename == "MailboxGeneral")
                            {
                                fields = new[]{"[Object Name]", "[Display Name]", "[E-mail]", "[First Name]", "[Last Name]", "[SessionIndex]"};
                            }
                            if (tablename == "MailboxQuota")
                            {
                                fields = new[]{"[Alias]", "[Home Server]", "[Mailbox Plan]", "[Issue warning at (KB)]", "[Prohibit send at (KB)]", "[Prohibit send and receive at (KB)]", "[SessionIndex]"};
                            }
                            else if (tablename == "MailboxSize")
                            {
                                fields = new[]{"[Mailbox Type]", "[Database Name]", "[Total Size (KB)]", "[Total number of items]", "[Last Logon Time]", "[Last Logoff Time]", "[Deleted Items (KB)]", "[Storage Limits]", "[Total number of associated messages]", "[Total number of deleted items]", "[Last Logged On User Account]", "[SessionIndex]"};
                            }
                            break;
                        case "MB15":
                            if (tablename == "MailboxGeneral")
                            {
                                fields = new[]{"[Object Name]", "[Display Name]", "[E-mail]", "[First Name]", "[Last Name]", "[SessionIndex]"};
                            }
                            else if (tablename == "MailboxFolderSecurity")
                            {
                                fields = new[]{"[Folder Name]", "[Folder Path]", "[Account Name]", "[Permission Level]", "[SessionIndex]"};
                            }
                            break;
                        case "MB16":
                            if (tablename == "MailboxQuota")
                            {
                                fields = new[]{"[Object Name]", "[Display Name]", "[E-mail]", "[Alias]", "[Home Server]", "[Mailbox Plan]", "[Issue warning at (KB)]", "[Prohibit send at (KB)]", "[Prohibit send and receive at (KB)]", "[SessionIndex]"};
                            }
                            break;
                        case "MB17":
                            if (tablename == "MailboxGeneral")
                            {
                                fields = new[]{"[Object Name]", "[Display Name]", "[E-mail]", "[First Name]", "[Last Name]", "[SessionIndex]"};
                            }
                            else if (tablename == "MailboxFolderProperties")
                            {
                                fields = new[]{"[Folder Name]", "[Folder Path]", "[Total Size (KB)]", "[Created Date]", "[Folder Type]", "[Items in Folder]", "[Deleted Items in Folder]", "[Items in Folder and Subfolders]", "[Deleted Items in Folder and Subfolders]", "[SessionIndex]"};
                            }
                            break;
                        case "MB18":
                            if (tablename == "MailboxGeneral")
                            {
                                fields = new[]{"[Object Name]", "[Display Name]", "[E-mail]", "[First Name]", "[Last Name]", "[SessionIndex]"};
                            }
                            else if (tablename == "MailboxFolderAttachment")
                            {
                                fields = new[]{"[Folder Name]", "[Folder Path]", "[Attachment Name]", "[Attachment Extension]", "[Attachment Path]", "[Attachment Size]", "[Last Access Time]", "[SessionIndex]"};
                            }
                            break;
                        case "MB19":
                            if (tablename == "MailboxGeneral")
                            {
                                fields = new[]{"[Object Name]", "[Display Name]", "[E-mail]", "[First Name]", "[Last Name]", "[SessionIndex]"};
                            }
                            else if (tablename == "MailboxSize")
                            {
                                fields = new[]{"[Mailbox Type]", "[Database Name]", "[Total Size (KB)]", "[Total number of items]", "[Last Logon Time]", "[Last Logoff Time]", "[Deleted Items (KB)]", "[Storage Limits]", "[Total number of associated messages]", "[Total number of deleted items]", "[Last Logged On User Account]", "[SessionIndex]"};
                            }
                            break;
                        case "MBL20":
                            if (tablename == "MailboxLastLogon")
                            {
                                fields = new[]{"[Object Name]", "[Display Name]", "[Alias]", "[Email Address]", "[Last Logon Time]", "[Last Logoff Time]", "[Created Date]", "[Modified Date]", "[SessionIndex]"};
                            }
                            break;

                        // The InactiveMailboxes list has the same columns as the MailboxSize list
                        // used for MB19. buildQuery adds the last-logon filter for this report
                        // only on the InactiveMailboxes pass.
                        case "MB20":
                            if (tablename == "MailboxGeneral")
                            {
                                fields = new[]{"[Object Name]", "[Display Name]", "[E-mail]", "[First Name]", "[Last Name]", "[SessionIndex]"};
                            }
                            else if (tablename == "InactiveMailboxes")
                            {
                                fields = new[]{"[Mailbox Type]", "[Database Name]", "[Total Size (KB)]", "[Total number of items]", "[Last Logon Time]", "[Last Logoff Time]", "[Deleted Items (KB)]", "[Storage Limits]", "[Total number of associated messages]", "[Total number of deleted items]", "[Last Logged On User Account]", "[SessionIndex]"};
                            }
                            break;
                        // All the mail item ids share these lists, so only the table name decides
                        // the columns. The join key for each of these ids is chosen in buildQuery.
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
                            if (tablename == "MailboxGeneral")
                            {
                                fields = new[]{"[Object Name]", "[Display Name]", "[E-mail]", "[First Name]", "[Last Name]", "[SessionIndex]"};
                            }
                            else if (tablename == "ReadMailItem")
                            {
                                fields = new[]{"[Folder Name]", "[Folder Path]", "[Count]", "[From]", "[To]", "[Subject]", "[Item Size (KB)]", "[Has Attachments]", "[Item Created Date]", "[Item Received Date]", "[Item Sent Date]", "[Item Last Modified Name]", "[Item Last Modified Time]", "[SessionIndex]"};
                            }
                            else if (tablename == "UnreadMailItem")
                            {
                                fields = new[]{"[Folder Name]", "[Folder Path]", "[Count]", "[From]", "[To]", "[Subject]", "[Item Size (KB)]", "[Has Attachments]", "[Item Created Date]", "[Item Received Date]", "[Item Sent Date]", "[Item Last Modified Name]", "[Item Last Modified Time]", "[SessionIndex]"};
                            }
                            else if (tablename == "DeletedMailItem")
                            {
                                fields = new[]{"[Folder Name]", "[Folder Path]", "[Count]", "[From]", "[To]", "[Subject]", "[Item Size (KB)]", "[Has Attachments]", "[Item Created Date]", "[Item Received Date]", "[Item Sent Date]", "[Item Last Modified Name]", "[Item Last Modified Time]", "[SessionIndex]"};
                            }
                            else if (tablename == "RecoverDeletedMailItem")
                            {
                                fields = new[]{"[Folder Name]", "[Folder Path]", "[Count]", "[From]", "[To]", "[Subject]", "[Item Size (KB)]", "[Has Attachments]", "[Item Created Date]", "[Item Received Date]", "[Item Sent Date]", "[Item Last Modified Name]", "[Item Last Modified Time]", "[SessionIndex]"};
                            }
                            else if (tablename == "HighMailItem")
                            {
                                fields = new[]{"[Folder Name]", "[Folder Path]", "[Count]", "[From]", "[To]", "[Subject]", "[Item Size (KB)]", "[Has Attachments]", "[Item Created Date]", "[Item Received Date]", "[Item Sent Date]", "[Item Last Modified Name]", "[Item Last Modified Time]", "[SessionIndex]"};
                            }
                            else if (tablename == "LowMailItem")
                            {
                                fields = new[]{"[Folder Name]", "[Folder Path]", "[Count]", "[From]", "[To]", "[Subject]", "[Item Size (KB)]", "[Has Attachments]", "[Item Created Date]", "[Item Received Date]", "[Item Sent Date]", "[Item Last Modified Name]", "[Item Last Modified Time]", "[SessionIndex]"};
                            }
                            else if (tablename == "JunkMailItem")
                            {
                                fields = new[]{"[Folder Name]", "[Folder Path]", "[Count]", "[From]", "[To]", "[Subject]", "[Item Size (KB)]", "[Has Attachments]", "[Item Created Date]", "[Item Received Date]", "[Item Sent Date]", "[Item Last Modified Name]", "[Item Last Modified Time]", "[SessionIndex]"};
                            }
                            else if (tablename == "MailItemSummary")
                            {
                                fields = new[]{"[Email Address]", "[Total number of folders]", "[Total number of items]", "[Total number of read items]", "[Total number of unread items]", "[Total number of appointments]", "[Total Number of tasks]", "[Total Number of contacts]", "[Folder name]", "[Folder path]", "[Number of Subfolders]", "[Number of items]", "[Number of read items]", "[Number of unread items]", "[SessionIndex]"};
                            }
                            else if (tablename == "ExternalInboxItem1")
                            {
                                fields = new[]{"[From]", "[To]", "[Subject]", "[Folder Name]", "[Folder Path]", "[Item Size (KB)]", "[Has Attachments]", "[Item Created Date]", "[Item Received Date]", "[Item Sent Date]", "[Item Last Modified Name]", "[Item Last Modified Time]", "[SessionIndex]"};
                            }
                            else if (tablename == "ExternalSentItem1")
                            {
                                fields = new[]{"[From]", "[To]", "[Subject]", "[Folder Name]", "[Folder Path]", "[Item Size (KB)]", "[Has Attachments]", "[Item Created Date]", "[Item Received Date]", "[Item Sent Date]", "[Item Last Modified Name]", "[Item Last Modified Time]", "[SessionIndex]"};
                            }
                            else if (tablename == "MailSendAs")
                            {
                                fields = new[]{"[Folder Name]", "[Folder Path]", "[Count]", "[From]", "[To]", "[Subject]", "[Item Size (KB)]", "[Has Attachments]", "[Item Created Date]", "[Item Received Date]", "[Item Sent Date]", "[Item Last Modified Name]", "[Item Last Modified Time]", "[SessionIndex]"};
                            }
                            else if (tablename == "MailVolumeCountSentAndReceived")
                            {
                                // After the name, address, folder and date columns, the list has
                                // 24 hour-range columns from 00:00 to 23:59, followed by [Total
                                // Count].
                                fields = new[]{"[Display Name]", "[E-mail Address]", "[Folder Path]", "[Folder Name]", "[Date]", "[00:00 to 00:59]", "[01:00 to 01:59]", "[02:00 to 02:59]", "[03:00 to 03:59]", "[04:00 to 04:59]", "[05:00 to 05:59]", "[06:00 to 06:59]", "[07:00 to 07:59]", "[08:00 to 08:59]", "[09:00 to 09:59]", "[10:00 to 10:59]", "[11:00 to 11:59]", "[12:00 to 12:59]", "[13:00 to 13:59]", "[14:00 to 14:59]", "[15:00 to 15:59]", "[16:00 to 16:59]", "[17:00 to 17:59]", "[18:00 to 18:59]", "[19:00 to 19:59]", "[20:00 to 20:59]", "[21:00 to 21:59]", "[22:00 to 22:59]", "[23:00 to 23:59]", "[Total Count]", "[SessionIndex]"};
                            }
                            else if (tablename == "MailItemDetails_2")
                            {
                                fields = new[]{"[Email Address]", "[Folder Name]", "[Folder Path]", "[Count]", "[From]", "[From Address]", "[To]", "[To Address]", "[Cc]", "[Cc Address]", "[Subject]", "[Item Size (KB)]", "[Has Attachments]", "[Attachment Name]", "[Attachment Size (KB)]", "[Is Read]", "[Item Created Date]", "[Item Received Date]", "[Item Sent Date]", "[Item Last Modified Name]", "[Item Last Modified Time]", "[SessionIndex]"};
                            }
                            break;
                    }
                }
                else if ((ReportCategory == "DistributionGroup") || (ReportCategory == "groups1") || (ReportCategory == "MailContact") || (ReportCategory == "contacts1"))
                {
                    // Distribution group and mail contact ids are paired, DG1 with MC1 and so on,
                    // and the table name decides whether the group or the contact column set is
                    // used.
                    switch (ReportId)
                    {
                        case "DG1":
                        case "MC1":
                            if (tablename == "DistributionGroupGeneral")
                            {
                                fields = new[]{"[Object Name]", "[Display Name]", "[Alias]", "[E-mail]", "[Recipient Type]", "[Group Type]", "[Managed By]", "[SessionIndex]"};
                            }
                            if (tablename == "MailContactGeneral")
                            {
                                fields = new[]{"[Object Name]", "[Display Name]", "[Alias]", "[E-mail]", "[Recipient Type]", "[Max Recipient Per Message]", "[Use Mapi Rich Text Format]", "[Use Prefer Message Format]", "[Message Format]", "[Message Body Format]", "[SessionIndex]"};
                            }
                            break;
                        case "DG2":
                        case "MC2":
                            if (tablename == "DistributionGroupGeneral" || tablename == "MailContactGeneral")
                            {
                                fields = new[]{"[Object Name]", "[Display Name]", "[Alias]", "[E-mail]", "[Created]", "[Modified]", "[SessionIndex]"};
                            }
                            break;
                        case "DG3":
                        case "MC3":
                            if (tablename == "DistributionGroupEmail" || tablename == "MailContactEmail")
                            {
                                fields = new[]{"[Object Name]", "[Display Name]", "[Alias]", "[Email Address Type]", "[Email Address]", "[SessionIndex]"};
                            }
                            break;
                        case "DG4":
                        case "MC4":
                            if (tablename == "DistributionGroupGeneral" || tablename == "MailContactGeneral")
                            {
                                fields = new[]{"[Object Name]", "[Display Name]", "[E-mail]", "[Alias]", "[Outgoing Message Size (KB)]", "[Incoming Message Size (KB)]", "[Accept Messages From]", "[Reject Messages From]", "[Require That All Senders Are Authenticated]", "[SessionIndex]"};
                            }
                            break;
                        case "DG5":
                        case "MC5":
                            if (tablename == "DistributionGroupGeneral" || tablename == "MailContactGeneral")
                            {
                                fields = new[]{"[Object Name]", "[Display Name]", "[Alias]", "[Outgoing Message Size (KB)]", "[Incoming Message Size (KB)]", "[SessionIndex]"};
                            }
                            break;
                        case "DG6":
                        case "MC6":
                            if (tablename == "DistributionGroupGeneral" || tablename == "MailContactGeneral")
                            {
                                fields = new[]{"[Object Name]", "[Display Name]", "[Alias]", "[Accept Messages From]", "[Reject Messages From]", "[Require That All Senders Are Authenticated]", "[SessionIndex]"};
                            }
                            break;
                        case "DG7":
                        case "MC7":
                            if (tablename == "DistributionGroupGeneral" || tablename == "MailContactGeneral")
                            {
                                fields = new[]{"[Object Name]", "[Display Name]", "[Alias]", "[E-mail]", "[SessionIndex]"};
                            }
                            break;
                        // buildQuery joins the DG8 member table to T0 by matching T0.[E-mail] to
                        // the member table's [Object Path].
                        case "DG8":
                            if (tablename == "DistributionGroupGeneral")
                            {
                                fields = new[]{"[Object Name]", "[Display Name]", "[SessionIndex]"};
                            }
                            else if (tablename == "DistributionGroupMember")
                            {
                                fields = new[]{"[Number of members]", "[Member Name]", "[First Name]", "[Last Name]", "[Alias]", "[E-mail]", "[Company]", "[SessionIndex]"};
                            }
                            break;
                        case "DG9":
                            if (tablename == "DistributionGroupGeneral")
                            {
                                fields = new[]{"[Object Name]", "[Display Name]", "[Alias]", "[E-mail]", "[Member Join Restriction]", "[Member Depart Restriction]", "[SessionIndex]"};
                            }
                            break;
                    }
                }
                // The public folder lists use their own casing, such as [Display name] and [E-mail
                // address], and these names are passed into the query exactly as written.
                if ((ReportCategory == "PublicFolder") || (ReportCategory == "publicfolders1"))
                {
                    switch (ReportId)
                    {
                        case "PF1":
                            if (tablename == "PublicFolderGeneral")
                            {
                                fields = new[]{"[Object Name]", "[Display name]", "[Alias name]", "[E-mail address]", "[Folder name]", "[Recipient type]", "[Address list membership]", "[SessionIndex]"};
                            }
                            break;
                        case "PF2":
                            if (tablename == "PublicFolderGeneral")
                            {
                                fields = new[]{"[Object Name]", "[Display name]", "[Alias name]", "[E-mail address]", "[Folder name]", "[Created]", "[Modified]", "[SessionIndex]"};
                            }
                            break;
                        case "PF3":
                            if (tablename == "PublicFolderEmail")
                            {
                                fields = new[]{"[Object Name]", "[Display name]", "[Alias name]", "[Folder name]", "[E-mail address type]", "[E-mail address]", "[SessionIndex]"};
                            }
                            break;
                        case "PF4":
                            if (tablename == "PublicFolderGeneral")
                            {
                                fields = new[]{"[Object Name]", "[Display name]", "[Alias name]", "[E-mail address]", "[Recipient type]", "[SessionIndex]"};
                            }
                            if (tablename == "PublicFolderQuota")
                            {
                                fields = new[]{"[Folder name]", "[Folder path]", "[Issue warning quota at (KB)]", "[Prohibit post quota at (KB)]", "[Maximum item size]", "[Age limit]", "[Keep deleted item for (days)]", "[SessionIndex]"};
                            }
                            break;
                        case "PF5":
                            if (tablename == "PublicFolderGeneral")
                            {
                                fields = new[]{"[Object Name]", "[Display name]", "[Alias name]", "[E-mail address]", "[Folder name]", "[Outgoing message size (KB)]", "[Incoming message size (KB)]", "[Accept messages from]", "[Reject messages from]", "[Require that all senders are authenticated]", "[Forwarding address to]", "[Give send on behalf of permission to]", "[Deliver messages to both forwarding address and mailbox]", "[SessionIndex]"};
                            }
                            break;
                        case "PF6":
                            if (tablename == "PublicFolderGeneral")
                            {
                                fields = new[]{"[Object Name]", "[Display name]", "[Alias name]", "[E-mail address]", "[Folder name]", "[Outgoing message size (KB)]", "[Incoming message size (KB)]", "[SessionIndex]"};
                            }
                            break;
                        case "PF7":
                            if (tablename == "PublicFolderGeneral")
                            {
                                fields = new[]{"[Object name]", "[Display name]", "[Alias name]", "[E-mail address]", "[Folder name]", "[Accept messages from]", "[Reject messages from]", "[Require That All Senders Are Authenticated]", "[SessionIndex]"};
                            }
                            break;
                        case "PF8":
                            if (tablename == "PublicFolderGeneral")
                            {
                                fields = new[]{"[Object Name]", "[Display name]", "[Alias name]", "[E-mail address]", "[Folder name]", "[SessionIndex]"};
                            }
                            break;
                        case "PF9":
                            if (tablename == "PublicFolderGeneral")
                            {
                                fields = new[]{"[Object Name]", "[Display name]", "[Alias name]", "[E-mail address]", "[SessionIndex]"};
                            }
                            else if (tablename == "PublicFolderPermission")
                            {
                                fields = new[]{"[Folder name]", "[Folder path]", "[Permissions]", "[SessionIndex]"};
                            }
                            break;
                        case "PF10":
                        case "PF11":
                            if (tablename == "PublicFolderGeneral")
                            {
                                fields = new[]{"[Object Name]", "[Display name]", "[Alias name]", "[E-mail address]", "[SessionIndex]"};
                            }
                            else if (tablename == "PublicFolderSize")
                            {
                                fields = new[]{"[Folder name]", "[Folder path]", "[Owner count]", "[Contact count]", "[Total Size (KB)]", "[Total number of items]", "[Created time]", "[Last Modified Time]", "[Deleted Items (KB)]", "[Total number of associated messages]", "[Total number of deleted items]", "[SessionIndex]"};
                            }
                            break;
                        case "PF12":
                            if (tablename == "PublicFolderGeneral")
                            {
                                fields = new[]{"[Object Name]", "[Display name]", "[Alias name]", "[E-mail address]", "[Folder name]", "[Folder path]", "[SessionIndex]"};
                            }
                            break;
                    }
                }
                // These lists are used by the second branch of buildQuery, where the tables are
                // not joined by any condition.
                if ((ReportCategory == "Other") || (ReportCategory == "mailboxstats1"))
                {
                    switch (ReportId)
                    {
                        case "OT1":
                            if (tablename == "OtherMailboxActivity")
                            {
                                fields = new[]{"[Tenant Name]", "[Date]", "[Total number of active mailboxes]", "[Number of accounts created]", "[Number of accounts deleted]", "[SessionIndex]"};
                            }
                            break;
                        case "OT2":
                            if (tablename == "OtherGroupActivity")
                            {
                                fields = new[]{"[Tenant name]", "[Date]", "[Group created]", "[Group deleted]", "[SessionIndex]"};
                            }
                            break;
                        case "OT3":
                            if (tablename == "OtherMailboxUsage")
                            {
                                fields = new[]{"[Tenant name]", "[Date]", "[Total number of mailboxes]", "[Total number of inactive mailboxes]", "[Number of mailboxes exceeded warning size]", "[Number of mailboxes which uses less than 25% of its quota]", "[SessionIndex]"};
                            }
                            break;
                        case "OT4":
                            if (tablename == "OtherMailboxDetailUsage")
                            {
                                fields = new[]{"[User name]", "[E-mail address]", "[Mailbox plan]", "[Tenant name]", "[Date]", "[Mailbox size (bytes)]", "[Current mailbox size (bytes)]", "[Percentage used]", "[Inactive]", "[Issue warning when exceeds (bytes)]", "[Exceeded warning quota]", "[SessionIndex]"};
                            }
                            break;
                    }
                }

                if ((ReportCategory == "License") || (ReportCategory == "license1") || (ReportCategory == "license2"))
                {
                    switch (ReportId)
                    {
                        // Each list here is shared by three ids, for example L1, LI1 and LI5.
                        case "L1":
                        case "LI1":
                        case "LI5":                            
                            if (tablename == "LicenseinfoOrganization_1")
                            {
                                fields = new[]{"[Sku Part Number]", "[Sku id]", "[License Id]", "[License Applies To]", "[Capability Status]", "[Active Units]", "[Consumed Units]", "[Suspended units]", "[Warning units]", "[Service Plan Name]", "[Service Plan Id]", "[Provisioning Status]", "[Service Applies To]", "[SessionIndex]"};
                            }
                            break;
                        case "L2":
                        case "LI2":
                        case "LI6":
                            if (tablename == "LicenseinfoUsers_2")
                            {
                                fields = new[]{"[Display name]", "[First name]", "[Last name]", "[E-mail address]", "[Mobile Phone]", "[Department]", "[Licensed]", "[Sku Part Number]", "[Sku id]", "[Service Plan Name]", "[Provisioning Status]", "[Usage location]", "[SessionIndex]"};
                            }
                            
                            break;
                        // For these ids the list does not depend on the table name, so every table
                        // of the report gets the same columns.
                        case "L3":
                        case "LI3":
                        case "LI7":
                            fields = new[] { "[Sku Part Number]", "[Sku id]", "[Service Plan Name]", "[Provisioning Status]", "[Display name]", "[First name]", "[Last name]", "[E-mail address]", "[Mobile Phone]", "[Department]", "[Licensed]", "[Usage location]", "[SessionIndex]" };
                            break;
                        case "L4":
                        case "LI4":
                        case "LI8":
                            fields = new[] { "[Sku Part Number], [Service name]", "[Service status]", "[Assigned License Count]", "[SessionIndex]" };
                            break;
                        case "L11":
                        case "LI11":
                        case "LI12":
                        case "L12":
                            // This list has no [SessionIndex], so LoadGrid finds no session column
                            // and leaves these rows without a session filter.
                            fields = new[] { "[Group Name]", "[Group Address]", "[Service Plan Name]", "[Sku Part Number]", "[Total Count]" };
                            break;
                    }
                }
                if (ReportCategory == "SecurityImpactReport" || ReportCategory == "ExchangeSecurityReport" || ReportCategory == "SharepointOneDriveReport")
                {
                    // The mailbox access ids match only the two access report tables. The site and
                    // user ids return their list for any table name.
                    switch (ReportId)
                    {
                        case "MNO1":
                        case "SMA1":
                        case "EMNO1":
                        case "ESMA1":
                            if (tablename == "NonOwnerMailboxAccessReport_1" || tablename == "SharedMailboxAccessReport_1")
                            {
                                fields = new[] { "[Mailbox Name]", "[Mailbox E-mail Address]", "[Identity]", "[User or Group Name]", "[Account Type]", "[User or Group E-mail Address]", "[Access Rights]", "[SessionIndex]" };
                            }
                            break;
                        case "MSAP1":
                        case "SPSAP1":
                            fields = new[] { "[Personal Site Of (User)]", "[Personal Site Email]", "[Personal Site URL]", "[Site Admin Access]", "[SessionIndex]" };
                            break;
                        case "MODAP1":
                        case "SPODAP1":
                            fields = new[] { "[Personal Site Of (User)]", "[Personal Site Email]", "[Personal Site URL]", "[User or Group Name]", "[Email Address]", "[Type]", "[Permission Levels]", "[SessionIndex]" };
                            break;
                        case "MOPU1":
                        case "MONPU1":
                            fields = new[] { "[Display Name]", "[First Name]", "[Last Name]", "[E-mail Address]", "[Identity]", "[Mobile Phone]", "[Fax]", "[Office]", "[Title]", "[Department]", "[Blackberry User]", "[Licensed]", "[Street Address]", "[Postal Code]", "[City]", "[State or Province]", "[Country or Region]", "[Usage Location]", "[Last Password Change]", "[Created Date]", "[Modified Date]", "[SessionIndex]" };
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmDisplay", "GetFieldsForRecipientTableName()", ex.Message);
            }

            return fields;
        }


        /// <summary>
        /// To get the Filters for Reports
        /// </summary>
        private string GetReportFilter(string ReportId)
        {
            // Returns a WHERE fragment for the id, or an empty string when the id has no filter.
            // Most fragments name the T0 alias, so they fit the joined query that buildQuery
            // builds.
            string strwhere = string.Empty;

            switch (ReportId)
            {
                case "MB11":
                case "MU7":
                case "DG7":
                case "MC7":
                case "PF8":
                    // Boolean flags are stored and compared as the text 'True' or 'False'.
                    strwhere = "T0.[Mailboxes hidden from Address Book] = 'True'";
                    break;
                case "MB12":
                    // The subquery gives MailboxQuota its own alias T1 and compares it with the
                    // outer T0. It keeps rows whose display name also appears on a different
                    // object path.
                    strwhere = "[Display Name] IN (SELECT DISTINCT [Display Name] from [MailboxQuota] T1 WHERE T0.[OBJECT Path] <> T1.[OBJECT Path])";
                    break;
                case "MB13":
                    // Selects mailboxes that do not use the default database quota and whose
                    // warning level is 0.
                    strwhere = "T0.[Use Default DB Quota] = 'False' And T0.[Issue warning at (KB)] = 0";
                    break;
                case "MB16":
                    // Keeps only accounts that are not disabled.
                    strwhere = "T0.[Account is disabled] = 'False'";
                    break;
                case "MB20":
                    DateTime lastlogon;
                    // The cutoff is the start of the day that lies MainUI.InactiveDays days before
                    // now. Example: with 30 days, it is midnight 30 days ago. Taking the date
                    // part drops the time of day.
                    DateTime Today = System.DateTime.Now;
                    // InactiveDays is negated, so a positive setting moves the date back. A
                    // setting of 0 gives midnight of the current day.
                    Today = Today.AddDays(-(MainUI.InactiveDays));
                    // The date part is taken directly, so no culture-dependent text is parsed.
                    lastlogon = Today.Date;
                    // The # marks around the value are the date literal syntax of Access SQL. The
                    // fixed yyyy-MM-dd HH:mm:ss pattern keeps the text independent of the current
                    // culture, and because the cutoff is at midnight the time part is always
                    // 00:00:00.
                    strwhere = string.Format("[Last Logon Time] < #{0}#", lastlogon.ToString("yyyy-MM-dd HH:mm:ss"));
                    break;
            }

            return strwhere;
        }

        /// <summary>
        /// Doubles single quotes so that a value can be placed inside a quoted SQL literal
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            // Example: the value it's becomes it''s, which the quoted literal reads back as a
            // single quote. A null value is returned unchanged, and string concatenation then
            // treats it as empty, giving ''.
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// To Fill the Grid from the Reports
        /// </summary>
        private void FillGrid(string query, SqlConnection connection, OleDbConnection oldbConn, SQLiteConnection SQLiteCon, short DBType)
        {
            // Runs the report query once for each entry of Valuestore.RecipientCollection, each
            // time narrowed to that recipient. It loads the rows into dgvExchangeReports and
            // copies them into ConsolidateTable, whose first write is the consolidation statement.
            string email = string.Empty;
            string objectname = string.Empty;
            string whereclause = string.Empty;
            SqlDataReader sqldr = null;
            SQLiteDataReader sqlitedr = null;
            string strQry = string.Empty;

            int firstTime = 0;
            // Counts the OLE DB writes. While it is 1, the first write runs ConsQuery, which
            // creates ConsolidateTable; after that, rows are added with INSERT INTO.
            int macIAMtime2 = 1;
            // consBase keeps the consolidation statement as buildQuery left it. Each recipient's
            // ConsQuery is this base plus that recipient's condition, so conditions do not pile up
            // from one recipient to the next.
            string consBase = ConsQuery;

            try
            {
                //Getting the recipient collection
                if (Valuestore.RecipientCollection == null)
                {
                    // Without a recipient collection nothing is queried, and the grid keeps
                    // whatever rows it had.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmDisplay", "FillGrid", "recipientcollectionvaluezero.");
                    return;
                }

                foreach (KeyValuePair<string, string[]> kvp in Valuestore.RecipientCollection)
                {
                    // The key is matched as the object path or the e-mail address in the recipient
                    // condition, and the value array holds further details.
                    objectname = kvp.Key;
                    string[] valuecoll = kvp.Value;
                    // MB10 reads index 3 and the other reports read index 2, so the array must
                    // reach that index. A shorter array throws, and the outer catch logs it and
                    // ends the loop.
                    if (valuecoll.Length != 0)
                    {
                        if (Valuestore.ReportId == "MB10")
                        {
                            email = valuecoll[3];
                        }
                        else
                        {
                            email = valuecoll[2];
                        }
                    }

                    //Addition of filter for particular objects in the recipient collection
                    if (!string.IsNullOrEmpty(email))
                    {
                        whereclause = string.Empty;
                        // Contains is case-sensitive. buildQuery writes WHERE in capitals, so a
                        // query that already has a join or filter takes the And branch below.
                        if (!query.Contains("WHERE"))
                        {
                            // Without an existing WHERE, the recipient condition starts the
                            // clause. The same condition is added to ConsQuery, so the
                            // consolidation write receives only this recipient's rows.
                            if (Valuestore.ReportCategory == "SecurityImpactReport")
                            {
                                whereclause = query + " WHERE T0.[Identity]='" + EscapeSqlValue(email) + "'";
                                // Security impact reports match the recipient's e-mail against
                                // T0.[Identity] and not against an object path.
                                ConsQuery = consBase + " WHERE T0.[Identity]='" + EscapeSqlValue(email) + "'";
                            }
                            else if (Valuestore.ReportId == "MBL20")
                            {
                                // The displayed query and ConsQuery both match T0.[Object Name]
                                // against valuecoll[2].
                                whereclause = query + " WHERE T0.[Object Name]='" + EscapeSqlValue(valuecoll[2]) + "'";
                                ConsQuery = consBase + " WHERE T0.[Object Name]='" + EscapeSqlValue(valuecoll[2]) + "'";
                            }
                            else if (Valuestore.ReportId == "MI10")
                            {
                                whereclause = query + " WHERE T0.[Object Path]='" + EscapeSqlValue(objectname) + "'";
                                ConsQuery = consBase + " WHERE T0.[Object Path]='" + EscapeSqlValue(objectname) + "'";
                            }
                            else if (Valuestore.ReportId == "MI12" || Valuestore.ReportName == "Mail Item Details" || Valuestore.ReportName == "Mail Attachments" || Valuestore.ReportId == "MI13")
                            {
                                // These reports match an unaliased [Email Address] column against
                                // the key. The test accepts either the two ids or the two report
                                // names.
                                whereclause = query + " WHERE [Email Address]='" + EscapeSqlValue(objectname) + "'";
                                ConsQuery = consBase + " WHERE [Email Address]='" + EscapeSqlValue(objectname) + "'";
                            }
                            else
                            {
                                // Example: a key of X gives the query followed by WHERE T0.[Object
                                // Path]='X', and ConsQuery ends with the same condition.
                                whereclause = query + " WHERE T0.[Object Path]='" + EscapeSqlValue(objectname) + "'";
                                ConsQuery = consBase + " WHERE T0.[Object Path]='" + EscapeSqlValue(objectname) + "'";
                            }
                        }
                        else
                        {
                            // With a WHERE already present, the recipient condition is added with
                            // And. MB10 and MBL20 match [Object Name] against index 2 of the value
                            // array.
                            if (Valuestore.ReportId == "MB10" || Valuestore.ReportId == "MBL20")
                            {
                                whereclause = query + " And T0.[Object Name]='" + EscapeSqlValue(valuecoll[2]) + "'";
                            }
                            else if (Valuestore.ReportId == "MI12" || Valuestore.ReportName == "Mail Item Details" || Valuestore.ReportName == "Mail Attachments" || Valuestore.ReportId == "MI13")
                            {
                                whereclause = query + " And [Email Address]='" + EscapeSqlValue(objectname) + "'";
                            }
                            else
                            {
                                whereclause = query + " And T0.[Object Path]='" + EscapeSqlValue(objectname) + "'";
                            }
                        }
                    }

                    if (DBType == 0)
                    {
                        OleDbDataReader oledrMailbox = null;

                        // A half-second pause comes before each OLE DB query, so 40 recipients add
                        // at least 20 seconds to the load.
                        Thread.Sleep(500);
                        oledrMailbox = Common.OpenOleDataReaderWithQuery(whereclause, oldbConn, true, "");

                        // A null reader skips this recipient, and the loop continues with the next
                        // one.
                        if (oledrMailbox != null)
                        {
                            if (oledrMailbox.HasRows)
                            {
                                try
                                {
                                    // Example with three recipients that all have rows: the first
                                    // runs ConsQuery, the SELECT INTO that creates
                                    // ConsolidateTable, and the second and third run INSERT INTO
                                    // [ConsolidateTable] followed by their own SELECT.
                                    if (macIAMtime2 == 1)
                                    {
                                        strQry = ConsQuery;
                                    }
                                    else
                                    {
                                        strQry = "INSERT INTO [" + ConsolidateTable + "] " + whereclause + "";
                                    }
                                    Common.ExecuteQuery(strQry, connection, oldbConn, sqlLiteCOnn, Valuestore.DBType, "FrmDisplay-FillGrid");

                                    // The counter advances only after a successful write. If
                                    // ExecuteQuery throws, the catch logs it, and the next
                                    // recipient with rows runs ConsQuery again.
                                    macIAMtime2++;
                                }
                                catch (Exception Ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmDisplay", "FillGrid", Ex.Message);
                                }
                            }

                            // Load reads the reader's rows and appends them to the grid table. It
                            // also runs when HasRows was false, which adds no rows, and the reader
                            // is closed afterwards.
                            dgvExchangeReports.Load(oledrMailbox);
                            oledrMailbox.Close();
                        }
                    }
                    else if (DBType == 1)
                    {
                        // The SQL Server path writes each recipient that has rows into the
                        // consolidation table through ExecuteQuery, then loads that recipient's
                        // rows and closes the reader, as the OLE DB path does.
                        sqldr = Common.OpenDataReaderWithQuery(whereclause, connection, "");
                        if (sqldr != null)
                        {
                            if (sqldr.HasRows)
                            {
                                if (firstTime == 1)
                                {
                                    strQry = ConsQuery;
                                }
                                else
                                {
                                    strQry = "INSERT INTO [" + ConsolidateTable + "] " + whereclause + "";
                                }
                                Common.ExecuteQuery(strQry, connection, oldbConn, sqlLiteCOnn, Valuestore.DBType, "FrmDisplay-FillGrid");
                            }
                            dgvExchangeReports.Load(sqldr);
                            sqldr.Close();
                        }
                    }
                    else if (DBType == 2)
                    {
                        // The SQLite path follows the same steps as the SQL Server path, with the
                        // SQLite connection and reader.
                        sqlitedr = Common.OpenLiteDataReaderWithQuery(whereclause, SQLiteCon, "");
                        if (sqlitedr != null)
                        {
                            if (sqlitedr.HasRows)
                            {
                                if (firstTime == 1)
                                {
                                    strQry = ConsQuery;
                                }
                                else
                                {
                                    strQry = "INSERT INTO [" + ConsolidateTable + "] " + whereclause + "";
                                }
                                Common.ExecuteQuery(strQry, connection, oldbConn, sqlLiteCOnn, Valuestore.DBType, "FrmDisplay-FillGrid");
                            }
                            dgvExchangeReports.Load(sqlitedr);
                            sqlitedr.Close();
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                // A failure for one recipient ends the loop. Rows already loaded into the grid or
                // written to the consolidation table stay.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmDisplay", "FillGrid", Ex.Message);
            }
        }

        /// <summary>
        /// To Fill the Security Reports
        /// </summary>
        private void FillSecurityReportsGrid(string query)
        {
            // Runs the query once, with no recipient condition, loads the result into
            // dgvExchangeReports and, when rows exist, writes them into the consolidation table.
            try
            {
                SqlDataReader myDataReader = null;
                OleDbDataReader oledrMailbox = null;
                SQLiteDataReader sqldr_DBType3 = null;
                int firstTime = 0;
                int macIAMtime2 = 1;
                string strQry = string.Empty;

                // The first reader is opened according to DBType. For SQL Server and SQLite a
                // non-null result only lets the code below open the query again, and the rows are
                // read from that second reader.
                if (Valuestore.DBType == 1)
                {
                    myDataReader = Common.OpenDataReaderWithQuery(query, connection, "");
                }
                else if (Valuestore.DBType == 0)
                {
                    oledrMailbox = Common.OpenOleDataReaderWithQuery(query, oledbconn, true, "");
                }
                else if (Valuestore.DBType == 2)
                {
                    sqldr_DBType3 = Common.OpenLiteDataReaderWithQuery(query, sqlLiteCOnn, "");
                }

                if (Valuestore.DBType == 1)
                {
                    if (myDataReader != null)
                    {
                        myDataReader = Common.OpenDataReaderWithQuery(query, connection, "");
                        if (myDataReader != null)
                        {
                            if (myDataReader.HasRows)
                            {
                                if (firstTime == 1)
                                {
                                    strQry = ConsQuery;
                                }
                                else
                                {
                                    // The INSERT form adds the query's rows to ConsolidateTable,
                                    // which must already exist with matching columns.
                                    strQry = "INSERT INTO [" + ConsolidateTable + "] " + query + "";
                                }
                                Common.ExecuteQuery(strQry, connection, oledbconn, sqlLiteCOnn, Valuestore.DBType, "DisplayTable-FillSecurityReportsGrid");
                            }
                            dgvExchangeReports.Load(myDataReader);
                            myDataReader.Close();
                        }
                    }
                }
                else if (Valuestore.DBType == 2)
                {
                    if (sqldr_DBType3 != null)
                    {
                        sqldr_DBType3 = Common.OpenLiteDataReaderWithQuery(query, sqlLiteCOnn, "");
                        if (sqldr_DBType3 != null)
                        {
                            if (sqldr_DBType3.HasRows)
                            {

                                if (firstTime == 1)
                                {
                                    strQry = ConsQuery;
                                }
                                else
                                {
                                    strQry = "INSERT INTO [" + ConsolidateTable + "] " + query + "";
                                }
                                // SQLite writes through the same ExecuteQuery call, which picks
                                // the connection by Valuestore.DBType.
                                Common.ExecuteQuery(strQry, connection, oledbconn, sqlLiteCOnn, Valuestore.DBType, "DisplayTable-FillSecurityReportsGrid");
                            }
                            dgvExchangeReports.Load(sqldr_DBType3);
                            sqldr_DBType3.Close();
                        }
                    }
                }
                else if (Valuestore.DBType == 0)
                {
                    // For OLE DB the counter is 1 on this single pass, so the write is ConsQuery.
                    // A failed write is logged, and the rows are still loaded into the grid.
                    if (oledrMailbox != null)
                    {
                        if (oledrMailbox.HasRows)
                        {
                            try
                            {
                                if (macIAMtime2 == 1)
                                {
                                    strQry = ConsQuery;
                                }
                                else
                                {
                                    strQry = "INSERT INTO [" + ConsolidateTable + "] " + query + "";
                                }
                                Common.ExecuteQuery(strQry, connection, oledbconn, sqlLiteCOnn, Valuestore.DBType, "DisplayTable-FillSecurityReportsGrid");

                                macIAMtime2++;
                            }
                            catch (Exception Ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmDisplay", "FillSecurityReportsGrid", Ex.Message);
                            }
                        }

                        // Load runs whether or not rows were found, and the reader is closed
                        // afterwards.
                        dgvExchangeReports.Load(oledrMailbox);
                        oledrMailbox.Close();

                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged here. dgvExchangeReports keeps any rows loaded before the
                // failure, and LoadGrid continues with them.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("DisplayTable", "FillSecurityReportsGrid", ex.Message);
            }
        }
        #endregion
    }
}

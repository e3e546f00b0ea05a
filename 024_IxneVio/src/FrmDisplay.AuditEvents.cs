/*
 * Reads audit events for the current tenant from an Access, SQL Server or SQLite audit store and
 * reduces event rows to one last-login row per user. GetEventValuesFromDb picks the store from
 * Valuestore.DBType. In the SQL Server and SQLite branches it appends four columns of each table
 * in sqltbl to the form-level SourceLoginTable and returns a 16-column table of rows that match
 * the starttime/endtime range and each operation in geteventtbl, narrowed to the
 * RecipientCollection ids when that collection is set. GetAggregatedLastLoginTable groups rows by
 * lowercase user name, keeps each user's latest event, then adds a placeholder for each license
 * user with no event, checking backgroundWorker1 for cancellation as it goes. Both methods log
 * errors through ErrorLog and return the table built so far.
 */
namespace IxneVio
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.OleDb;
    using System.Data.SQLite;
    using System.Data.SqlClient;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Management.Automation;
    using System.Windows.Forms;
    using ErrorLog = Pelvera.Office.Application.Logging.ErrorLog;

    public partial class FrmDisplay : Form
    {
        /// <summary>
        /// Uses the Access branch for the Access value of DBType, the SQL Server branch for the
        /// SQLServer value and the SQLite branch for any other value. Each branch assigns a fresh
        /// dt, so only the chosen branch's rows come back. This method only appends to
        /// SourceLoginTable and never clears it, so its rows add to whatever the table already
        /// holds.
        /// </summary>
        private DataTable GetEventValuesFromDb()
        {
            // This empty table is what comes back when the settings lookup throws before any
            // branch replaces dt.
            DataTable dt = new DataTable();
            try
            {
                SqlCommand sqlcom = null;
                short databaseAuthentication = 0;
                SqlDataReader sqldr = null;
                SQLiteCommand sqlitecom = null;
                SQLiteDataReader sqlitedr = null;
                SPOnlineReporter.DatabaseSettings databaseSettingsObj = new SPOnlineReporter.DatabaseSettings();
                var xmlpath = MailSuite.Support.Common.getLogFOlder();
                var sqlserverPath = string.Format(@"{0}\{1}\{2}.XML", xmlpath, "Pelvera Office 365 Management Suite Settings", "ServerSettings");

                string databaseServer = string.Empty;
                string databaseUserName = string.Empty;
                string databasePassword = string.Empty;
                short databaseType = 0;
                // Typed as object because it starts as a DateTime and the SQLite branch later
                // assigns it string values.
                object eDate = DateTime.Now;
                var sDate = DateTime.Now;

                // Fills the five ref locals from the settings file for the current tenant. The SQL
                // Server branch below takes its server, user name, password and authentication
                // from Valuestore.
                databaseSettingsObj.GetSqlServerSettingsFromXML(sqlserverPath, ref databaseType, ref databaseServer, ref databaseUserName, ref databasePassword, ref databaseAuthentication, MailSuite.Support.Valuestore.TenantName);

                if (MailSuite.Support.Valuestore.DBType == (int)MailSuite.Support.DBType.Access)
                {
                    SqlConnection sqlcon = null;
                    OleDbConnection accesscon = null;
                    SQLiteConnection sqlitecon = null;
                    // GetDirectoryName keeps only the folder. With accessdblocation
                    // "D:\App\main.mdb" and tenant "t1", the path below becomes
                    // "D:\App\AuditDB\GetAllValues2_t1.mdb".
                    var dpath1 = Path.GetDirectoryName(MailSuite.Support.Valuestore.accessdblocation);
                    var dbName1 = "GetAllValues2";

                    dt = new DataTable();
                    var access_DatabasePath = string.Format("{0}\\{1}\\{2}_{3}.mdb", dpath1, "AuditDB", dbName1, MailSuite.Support.Valuestore.TenantName);
                    // Passes empty server details, mode 0, the table-set name and the .mdb path.
                    // Only accesscon is checked afterwards.
                    var value = MailSuite.Support.Common.OpenSQLConnection("", "", "", 0, "", out sqlcon, out accesscon, out sqlitecon, 0, "CreateAuditReportTables", access_DatabasePath);

                    // The using statement disposes accesscon when the branch ends. If accesscon is
                    // null, using accepts it and simply skips the dispose.
                    using (accesscon)
                    if (value)
                    {
                        if (accesscon != null && accesscon.State == ConnectionState.Open)
                        {
                            foreach (var g in geteventtbl)
                            {
                                try
                                {
                                    foreach (var s in sqltbl)
                                    {
                                        if (MailSuite.Support.Valuestore.RecipientCollection == null)
                                        {

                                        }
                                        else if (MailSuite.Support.Valuestore.RecipientCollection != null)
                                        {

                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getvaluesfromdb", ex.Message);
                                }
                            }

                        }
                    }
                }
                else if (MailSuite.Support.Valuestore.DBType == (int)MailSuite.Support.DBType.SQLServer)
                {
                    SqlConnection sqlcon = null;
                    OleDbConnection accesscon = null;
                    SQLiteConnection sqlitecon = null;
                    var dbName = "";
                    // The report database name is derived from the tenant name, so each tenant
                    // reads its own database on the server.
                    dbName = MailSuite.Support.Common.GetReportDataBaseName(MailSuite.Support.Valuestore.TenantName, "");

                    dt = new DataTable();
                    SqlDataReader rd = null;

                    // Mode 1 with the server name, user, password and authentication mode held in
                    // Valuestore. A true result with a null or closed sqlcon still skips all
                    // reading, because of the state check below.
                    var openConnection = MailSuite.Support.Common.OpenSQLConnection(MailSuite.Support.Valuestore.SqlServerName, MailSuite.Support.Valuestore.SqlUserName, MailSuite.Support.Valuestore.SqlPassword, MailSuite.Support.Valuestore.SqlAuthentication, dbName, out sqlcon, out accesscon, out sqlitecon, 1, "", "");

                    // Disposing sqlcon here also closes the connection when an exception leaves
                    // the branch for the outer catch.
                    using (sqlcon)
                    if (openConnection)
                    {
                        if (sqlcon != null && sqlcon.State == ConnectionState.Open)
                        {
                            // Table names cannot be bound as SQL parameters, so each entry of
                            // sqltbl is placed into the statement text as it stands. The dates,
                            // operation and user id go through parameters instead.
                            foreach (var x in sqltbl)
                            {
                                // With no recipient collection, every row of the table is copied
                                // and the operation queries are not filtered by user.
                                if (MailSuite.Support.Valuestore.RecipientCollection == null)
                                {
                                    sqlcom = new SqlCommand("Select distinct * from " + x + "", sqlcon);
                                    rd = sqlcom.ExecuteReader();

                                    // The schema is added only while the table has no columns, so
                                    // later tables and later calls reuse it. These four names line
                                    // up with reader ordinals 1 to 4.
                                    if (SourceLoginTable.Columns.Count == 0)
                                    {
                                        SourceLoginTable.Columns.Add("Operations", typeof(string));
                                        SourceLoginTable.Columns.Add("Creation Date", typeof(DateTime));
                                        SourceLoginTable.Columns.Add("Event Date", typeof(string));
                                        SourceLoginTable.Columns.Add("Event Time", typeof(string));
                                    }

                                    while (rd.Read())
                                    {
                                        // Ordinal 0 is not copied. Ordinal 2 must convert to
                                        // DateTime; a value that cannot convert throws, and this
                                        // branch has no inner catch, so the outer catch ends the
                                        // whole method with the rows added so far.
                                        SourceLoginTable.Rows.Add(rd[1], rd[2], rd[3], rd[4]);
                                    }

                                    // SqlConnection allows only one open reader unless multiple
                                    // active result sets are enabled, so this reader must be
                                    // closed before the next ExecuteReader on sqlcon.
                                    rd.Close();

                                    foreach (var g in geteventtbl)
                                    {
                                        // Both range ends are inclusive, so an event stamped
                                        // exactly at endtime is included.
                                        sqlcom = new SqlCommand("select * from " + x + " where [Creation Date] >= @starttime and [Creation Date] <= @endtime and [Operations] = @operation", sqlcon);
                                        // A null starttime or endtime is bound as an empty string
                                        // rather than left unbound, which would make the command
                                        // fail.
                                        sqlcom.Parameters.AddWithValue("@starttime", starttime ?? string.Empty);
                                        sqlcom.Parameters.AddWithValue("@endtime", endtime ?? string.Empty);
                                        sqlcom.Parameters.AddWithValue("@operation", g ?? string.Empty);
                                        sqldr = sqlcom.ExecuteReader();
                                        // The first operation query that reaches this point adds
                                        // the 16 columns. Their order must match reader ordinals 1
                                        // to 16 in the Add below.
                                        if (dt.Columns.Count == 0)
                                        {
                                            dt.Columns.Add("Operations", typeof(string));
                                            dt.Columns.Add("Creation Date", typeof(DateTime));
                                            dt.Columns.Add("Event Date", typeof(string));
                                            dt.Columns.Add("Event Time", typeof(string));
                                            dt.Columns.Add("User Name", typeof(string));
                                            dt.Columns.Add("Result Index", typeof(int));
                                            dt.Columns.Add("Result Count", typeof(int));
                                            dt.Columns.Add("Identity", typeof(string));
                                            dt.Columns.Add("SessionIndex", typeof(int));
                                            dt.Columns.Add("CurrentDate", typeof(DateTime));
                                            dt.Columns.Add("CollectedDate", typeof(string));
                                            dt.Columns.Add("OperationsArray", typeof(string));
                                            dt.Columns.Add("UserArray", typeof(string));
                                            dt.Columns.Add("TenantName", typeof(string));
                                            dt.Columns.Add("Event Details", typeof(string));
                                            dt.Columns.Add("Workload", typeof(string));
                                        }

                                        while (sqldr.Read())
                                        {
                                            // Maps reader ordinal n to dt column n-1, so sqldr[1]
                                            // goes to Operations and sqldr[16] to Workload. The
                                            // source table therefore needs at least 17 columns,
                                            // otherwise the indexer throws.
                                            dt.Rows.Add(sqldr[1], sqldr[2], sqldr[3], sqldr[4], sqldr[5], sqldr[6], sqldr[7], sqldr[8], sqldr[9], sqldr[10], sqldr[11], sqldr[12], sqldr[13], sqldr[14], sqldr[15], sqldr[16]);
                                        }

                                        // The reader and the command are closed after every
                                        // operation query.
                                        sqldr.Close();
                                        sqlcom.Dispose();
                                    }
                                }
                                else if (MailSuite.Support.Valuestore.RecipientCollection != null)
                                {
                                    // The list is rebuilt for every table. The user loop below
                                    // queries once per table, per user and per operation.
                                    selectedUserids.Clear();
                                    foreach (var k in MailSuite.Support.Valuestore.RecipientCollection)
                                    {
                                        try
                                        {
                                            // Keys are stored in lower case. A failure on one key
                                            // is logged under the name btnSearchNow_Click, and the
                                            // next key is still tried.
                                            selectedUserids.Add(k.Key.ToLower());
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnSearchNow_Click", ex.Message);
                                        }
                                    }

                                        // This loop runs after all recipient ids of this pass
                                        // have been collected.
                                        foreach (var s in selectedUserids)
                                        {
                                            var user = s.ToLower();

                                            // Copies each selected user's rows into
                                            // SourceLoginTable once per table. With 2 tables and 2
                                            // users, that is 4 copy queries.
                                            sqlcom = new SqlCommand("Select distinct * from " + x + " where [User Id] = @userid", sqlcon);
                                            sqlcom.Parameters.AddWithValue("@userid", user);
                                            rd = sqlcom.ExecuteReader();

                                            if (SourceLoginTable.Columns.Count == 0)
                                            {
                                                SourceLoginTable.Columns.Add("Operations", typeof(string));
                                                SourceLoginTable.Columns.Add("Creation Date", typeof(DateTime));
                                                SourceLoginTable.Columns.Add("Event Date", typeof(string));
                                                SourceLoginTable.Columns.Add("Event Time", typeof(string));
                                            }

                                            while (rd.Read())
                                            {
                                                SourceLoginTable.Rows.Add(rd[1], rd[2], rd[3], rd[4]);
                                            }

                                            rd.Close();

                                            foreach (var g in geteventtbl)
                                            {
                                                // Adds the user filter to the range and operation
                                                // filters. With 2 tables, 2 users and 3 operations,
                                                // this runs 12 times.
                                                sqlcom = new SqlCommand("select * from " + x + " where [Creation Date] >= @starttime and [Creation Date] <= @endtime and [Operations] = @operation and [User Id] = @userid", sqlcon);
                                                sqlcom.Parameters.AddWithValue("@starttime", starttime ?? string.Empty);
                                                sqlcom.Parameters.AddWithValue("@endtime", endtime ?? string.Empty);
                                                sqlcom.Parameters.AddWithValue("@operation", g ?? string.Empty);
                                                sqlcom.Parameters.AddWithValue("@userid", user);
                                                sqldr = sqlcom.ExecuteReader();
                                                if (dt.Columns.Count == 0)
                                                {
                                                    dt.Columns.Add("Operations", typeof(string));
                                                    dt.Columns.Add("Creation Date", typeof(DateTime));
                                                    dt.Columns.Add("Event Date", typeof(string));
                                                    dt.Columns.Add("Event Time", typeof(string));
                                                    dt.Columns.Add("User Name", typeof(string));
                                                    dt.Columns.Add("Result Index", typeof(int));
                                                    dt.Columns.Add("Result Count", typeof(int));
                                                    dt.Columns.Add("Identity", typeof(string));
                                                    dt.Columns.Add("SessionIndex", typeof(int));
                                                    dt.Columns.Add("CurrentDate", typeof(DateTime));
                                                    dt.Columns.Add("CollectedDate", typeof(string));
                                                    dt.Columns.Add("OperationsArray", typeof(string));
                                                    dt.Columns.Add("UserArray", typeof(string));
                                                    dt.Columns.Add("TenantName", typeof(string));
                                                    dt.Columns.Add("Event Details", typeof(string));
                                                    dt.Columns.Add("Workload", typeof(string));
                                                }
                                                while (sqldr.Read())
                                                {
                                                    dt.Rows.Add(sqldr[1], sqldr[2], sqldr[3], sqldr[4], sqldr[5], sqldr[6], sqldr[7], sqldr[8], sqldr[9], sqldr[10], sqldr[11], sqldr[12], sqldr[13], sqldr[14], sqldr[15], sqldr[16]);
                                                }

                                                // Closing the reader and disposing the command here
                                                // frees the connection for the next user's or
                                                // operation's reader.
                                                sqldr.Close();
                                                sqlcom.Dispose();
                                            }
                                        }
                                }
                            }
                        }
                    }
                }
                else
                {
                    SqlConnection sqlcon = null;
                    OleDbConnection accesscon = null;
                    SQLiteConnection sqlitecon = null;

                    var dpath = Path.GetDirectoryName(MailSuite.Support.Valuestore.accessdblocation);
                    var dbName = "GetAllValues2";

                    dt = new DataTable();
                    // With accessdblocation "D:\App\main.mdb" and tenant "t1", this gives
                    // "D:\App\AuditDB\GetAllValues2_t1.sqlite", beside the Access file of the
                    // other branch.
                    var dbPath3 = string.Format("{0}\\{1}\\{2}_{3}.sqlite", dpath, "AuditDB", dbName, MailSuite.Support.Valuestore.TenantName);

                    // For "Today", eDate becomes tomorrow's date written as yyyy-MM-dd with the
                    // invariant culture and passed through ConvertValueToDbtype with an empty
                    // second argument.
                    if (cmbDateText == "Today")
                    {
                        var tomorrow = DateTime.Now;
                        tomorrow = tomorrow.AddDays(1);

                        eDate = ConvertValueToDbtype(tomorrow.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), "");
                    }

                    // Mode 2 with the .sqlite path and the same table-set name as the Access
                    // branch. Only sqlitecon is checked afterwards.
                    var value = MailSuite.Support.Common.OpenSQLConnection("", "", "", 0, "", out sqlcon, out accesscon, out sqlitecon, 2, "CreateAuditReportTables", dbPath3);

                    // Disposes sqlitecon when the branch ends, including when the catch below ends
                    // the loop early.
                    using (sqlitecon)
                    if (value)
                    {
                        if (sqlitecon != null && sqlitecon.State == ConnectionState.Open)
                        {
                            try
                            {
                                // In the SQLite branch the operation loop sits outside the
                                // recipient check. The full-table copy into SourceLoginTable is
                                // kept only from the first selected operation.
                                foreach (var x in sqltbl)
                                {
                                    // Reset for each table, so every table contributes its source
                                    // rows once per call.
                                    var sourceRowsCopied = false;
                                    foreach (var g in geteventtbl)
                                    {
                                        if (MailSuite.Support.Valuestore.RecipientCollection == null)
                                        {
                                            // This full-table query still runs for every
                                            // operation. After the first operation the loop below
                                            // reads nothing from it.
                                            sqlitecom = new SQLiteCommand("Select distinct * from " + x + "", sqlitecon);
                                            sqlitedr = sqlitecom.ExecuteReader();

                                            if (SourceLoginTable.Columns.Count == 0)
                                            {
                                                SourceLoginTable.Columns.Add("Operations", typeof(string));
                                                SourceLoginTable.Columns.Add("Creation Date", typeof(DateTime));
                                                SourceLoginTable.Columns.Add("Event Date", typeof(string));
                                                SourceLoginTable.Columns.Add("Event Time", typeof(string));
                                            }

                                            // Checking the flag before Read means no rows are
                                            // consumed once the flag is true, and the reader is
                                            // closed unread.
                                            while (!sourceRowsCopied && sqlitedr.Read())
                                            {
                                                SourceLoginTable.Rows.Add(sqlitedr[1], sqlitedr[2], sqlitedr[3], sqlitedr[4]);
                                            }

                                            sqlitedr.Close();
                                            sourceRowsCopied = true;

                                            // BETWEEN is inclusive at both ends, so this statement
                                            // matches the same rows as the >= and <= form in the
                                            // else branch. Both bind the same three parameters
                                            // below.
                                            if (cmbDateText == "Today")
                                            {
                                                eDate = eDate.ToString();
                                                sqlitecom = new SQLiteCommand("select * from " + x + " where [Creation Date] between @starttime and @endtime and [Operations] = @operation", sqlitecon);
                                            }
                                            else
                                            {
                                                sqlitecom = new SQLiteCommand("select * from " + x + " where [Creation Date] >= @starttime and [Creation Date] <= @endtime and [Operations] = @operation", sqlitecon);
                                            }

                                            sqlitecom.Parameters.AddWithValue("@starttime", starttime ?? string.Empty);
                                            sqlitecom.Parameters.AddWithValue("@endtime", endtime ?? string.Empty);
                                            sqlitecom.Parameters.AddWithValue("@operation", g ?? string.Empty);
                                            sqlitedr = sqlitecom.ExecuteReader();
                                            if (dt.Columns.Count == 0)
                                            {
                                                dt.Columns.Add("Operations", typeof(string));
                                                dt.Columns.Add("Creation Date", typeof(DateTime));
                                                dt.Columns.Add("Event Date", typeof(string));
                                                dt.Columns.Add("Event Time", typeof(string));
                                                dt.Columns.Add("User Name", typeof(string));
                                                dt.Columns.Add("Result Index", typeof(int));
                                                dt.Columns.Add("Result Count", typeof(int));
                                                dt.Columns.Add("Identity", typeof(string));
                                                dt.Columns.Add("SessionIndex", typeof(int));
                                                dt.Columns.Add("CurrentDate", typeof(DateTime));
                                                dt.Columns.Add("CollectedDate", typeof(string));
                                                dt.Columns.Add("OperationsArray", typeof(string));
                                                dt.Columns.Add("UserArray", typeof(string));
                                                dt.Columns.Add("TenantName", typeof(string));
                                                dt.Columns.Add("Event Details", typeof(string));
                                                dt.Columns.Add("Workload", typeof(string));
                                            }

                                            // An empty result skips the read loop, but the reader
                                            // is still closed and the command disposed below.
                                            if (sqlitedr.HasRows)
                                            {
                                                while (sqlitedr.Read())
                                                {
                                                    // The try sits inside the loop, so a row that fails
                                                    // to convert into dt, such as a non-integer in
                                                    // Result Index, is logged and skipped, and reading
                                                    // goes on with the next row.
                                                    try
                                                    {
                                                        dt.Rows.Add(sqlitedr[1], sqlitedr[2], sqlitedr[3], sqlitedr[4], sqlitedr[5], sqlitedr[6], sqlitedr[7], sqlitedr[8], sqlitedr[9], sqlitedr[10], sqlitedr[11], sqlitedr[12], sqlitedr[13], sqlitedr[14], sqlitedr[15], sqlitedr[16]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getvaluesfromdb", ex.Message);
                                                    }
                                                }
                                            }

                                            sqlitedr.Close();
                                            sqlitecom.Dispose();
                                        }
                                        else if (MailSuite.Support.Valuestore.RecipientCollection != null)
                                        {
                                            // Keys go into the list in their original case and are
                                            // lowercased per user below. For example, key "UserA"
                                            // is queried as "usera".
                                            selectedUserids.Clear();
                                            foreach (var k in MailSuite.Support.Valuestore.RecipientCollection)
                                            {
                                                try
                                                {
                                                    selectedUserids.Add(k.Key);
                                                }
                                                catch (Exception ex)
                                                {
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnSearchNow_Click", ex.Message);
                                                }
                                            }

                                            // This runs once for each table and each operation.
                                            // Each pass rebuilds the recipient list before the
                                            // users are queried.
                                            foreach (var s in selectedUserids)
                                            {
                                                var user = s.ToLower();

                                                sqlitecom = new SQLiteCommand("Select distinct * from " + x + " where [User Id] = @userid", sqlitecon);
                                                sqlitecom.Parameters.AddWithValue("@userid", user);
                                                sqlitedr = sqlitecom.ExecuteReader();

                                                if (SourceLoginTable.Columns.Count == 0)
                                                {
                                                    SourceLoginTable.Columns.Add("Operations", typeof(string));
                                                    SourceLoginTable.Columns.Add("Creation Date", typeof(DateTime));
                                                    SourceLoginTable.Columns.Add("Event Date", typeof(string));
                                                    SourceLoginTable.Columns.Add("Event Time", typeof(string));
                                                }

                                                // During the first operation the flag is still false
                                                // for every user, because it is set only after the
                                                // user loop. So all users' rows are copied once per
                                                // table.
                                                while (!sourceRowsCopied && sqlitedr.Read())
                                                {
                                                    SourceLoginTable.Rows.Add(sqlitedr[1], sqlitedr[2], sqlitedr[3], sqlitedr[4]);
                                                }

                                                sqlitedr.Close();

                                                // This query has no separate Today form; the range
                                                // is always >= and <=, which gives the same
                                                // inclusive result.
                                                sqlitecom = new SQLiteCommand("select * from " + x + " where [Creation Date] >= @starttime and [Creation Date] <= @endtime and [Operations] = @operation and [User Id] = @userid", sqlitecon);
                                                sqlitecom.Parameters.AddWithValue("@starttime", starttime ?? string.Empty);
                                                sqlitecom.Parameters.AddWithValue("@endtime", endtime ?? string.Empty);
                                                sqlitecom.Parameters.AddWithValue("@operation", g ?? string.Empty);
                                                sqlitecom.Parameters.AddWithValue("@userid", user);
                                                sqlitedr = sqlitecom.ExecuteReader();
                                                if (dt.Columns.Count == 0)
                                                {
                                                    dt.Columns.Add("Operations", typeof(string));
                                                    dt.Columns.Add("Creation Date", typeof(DateTime));
                                                    dt.Columns.Add("Event Date", typeof(string));
                                                    dt.Columns.Add("Event Time", typeof(string));
                                                    dt.Columns.Add("User Name", typeof(string));
                                                    dt.Columns.Add("Result Index", typeof(int));
                                                    dt.Columns.Add("Result Count", typeof(int));
                                                    dt.Columns.Add("Identity", typeof(string));
                                                    dt.Columns.Add("SessionIndex", typeof(int));
                                                    dt.Columns.Add("CurrentDate", typeof(DateTime));
                                                    dt.Columns.Add("CollectedDate", typeof(string));
                                                    dt.Columns.Add("OperationsArray", typeof(string));
                                                    dt.Columns.Add("UserArray", typeof(string));
                                                    dt.Columns.Add("TenantName", typeof(string));
                                                    dt.Columns.Add("Event Details", typeof(string));
                                                    dt.Columns.Add("Workload", typeof(string));
                                                }
                                                if (sqlitedr.HasRows)
                                                {
                                                    // Unlike the no-recipient path, the try wraps the
                                                    // whole loop. The first row that fails stops reading
                                                    // that user's result, and rows already added stay in
                                                    // dt.
                                                    try
                                                    {
                                                        while (sqlitedr.Read())
                                                        {
                                                            dt.Rows.Add(sqlitedr[1], sqlitedr[2], sqlitedr[3], sqlitedr[4], sqlitedr[5], sqlitedr[6], sqlitedr[7], sqlitedr[8], sqlitedr[9], sqlitedr[10], sqlitedr[11], sqlitedr[12], sqlitedr[13], sqlitedr[14], sqlitedr[15], sqlitedr[16]);
                                                        }
                                                    }
                                                    catch (Exception ea)
                                                    {
                                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getvaluesfromdb", ea.Message);
                                                    }
                                                }

                                                sqlitedr.Close();
                                                sqlitecom.Dispose();
                                            }
                                            // Set after the user loop rather than inside it, so
                                            // every user's source rows from the first operation
                                            // are kept.
                                            sourceRowsCopied = true;
                                        }
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                // An exception here skips all remaining tables, operations and
                                // users. dt keeps the rows added before it and is returned.
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getvaluesfromdb", e.Message);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception not caught inside a branch ends here. The method then returns dt
                // with whatever the branch had added.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetEventValuesFromDb", ex.Message);
            }

            return dt;
        }

        /// <summary>
        /// originalTable must have columns named exactly "User Name", "Creation Date" and
        /// "EventDetails". The result lists grouped users first, in the order each name first
        /// appears, then placeholder rows in the order GetLicenseInfoUsers returns them. Errors are
        /// logged and the partly built table is returned.
        /// </summary>
        internal DataTable GetAggregatedLastLoginTable(DataTable originalTable)
        {
            string mn = "GetAggregatedLastLoginTable";
            DataTable aggregatedTable = new DataTable();
            try
            {
                // Columns added without a type hold strings, so every value stored below is kept
                // as text.
                aggregatedTable.Columns.Add("User Name");
                aggregatedTable.Columns.Add("Login Date");
                aggregatedTable.Columns.Add("Login Time");
                aggregatedTable.Columns.Add("EventDetails");
                // The query is deferred. It runs when the foreach below enumerates it, and runs
                // again at each later Where on grpRes. Grouping on the lowercased name merges
                // "ADMIN" and "admin" into one key. A null User Name throws during enumeration.
                var grpRes = from row in originalTable.AsEnumerable()
                             group row by row.Field<string>("User Name").ToLower() into grp
                             select new
                             {
                                 UserName = grp.Key, //Selecting all distnt user names
                                 EventDate = Convert.ToDateTime(grp.Max(x => x["Creation Date"]), CultureInfo.InvariantCulture),
                                 EventShortDate = Convert.ToDateTime(grp.Max(x => x["Creation Date"]), CultureInfo.InvariantCulture).ToShortDateString(),
                                 EventTime = Convert.ToDateTime(grp.Max(x => x["Creation Date"]), CultureInfo.InvariantCulture).ToShortTimeString(),
                                 EventDetails = grp.Where(row => Convert.ToDateTime(row["Creation Date"]) == Convert.ToDateTime(grp.Max(x => x["Creation Date"]), CultureInfo.InvariantCulture)).Select(row => row.Field<string>("EventDetails")).ToList()[0]
                             };

                PSCredential cred;
                // An exception raised while the grouping runs comes from the enumeration itself,
                // which is outside the inner try, so it goes to the outer catch and no
                // license-user rows are added.
                foreach (var val in grpRes)
                {
                    try
                    {
                        // Once cancellation is pending, the loop still walks every group but adds
                        // no more rows.
                        if (!backgroundWorker1.CancellationPending)
                        {

                            DataRow newRow = aggregatedTable.NewRow();
                            newRow["User Name"] = val.UserName;
                            // The DateTime is stored as text, because the column holds strings.
                            newRow["Login Date"] = val.EventDate;
                            // ToShortTimeString uses the current culture, so the time format
                            // follows the machine's settings.
                            newRow["Login Time"] = val.EventTime;
                            newRow["EventDetails"] = val.EventDetails;
                            aggregatedTable.Rows.Add(newRow);
                            // Committing each row at once leaves no rows in the Added state when
                            // the table is returned.
                            aggregatedTable.AcceptChanges();
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, mn, ex.Message);
                    }
                }

                cred = null;
                // cred stays null unless a profile exists for Valuestore.UserName. In that case
                // null user name and password are passed on below.
                if (MailSuite.Support.ProfileManagerBase.IsProfileExist(MailSuite.Support.Valuestore.UserName))
                {
                    // The explicit cast throws if the stored credential is some other type. That
                    // exception, or a null result, reaches the outer catch and skips the
                    // placeholder step.
                    var credentials = (System.Net.NetworkCredential)MailSuite.Support.ProfileManagerBase.GetNetworkCredentials(MailSuite.Support.Valuestore.UserName);
                    System.Security.SecureString password = new System.Security.SecureString();
                    var passwordString = credentials.Password;
                    // PSCredential takes a SecureString, so the plain password is copied into one
                    // character by character.
                    foreach (char c in passwordString)
                        password.AppendChar(c);

                    cred = new PSCredential(credentials.UserName, password);
                }

                // Starts empty so that a pending cancellation leaves nothing to loop over below.
                var userNames = new List<string>();

                if (!backgroundWorker1.CancellationPending)
                {
                    // Skipped when cancellation is pending, which leaves userNames empty so no
                    // placeholder rows are added. cred is filled only when a profile exists for
                    // the current user name; the lookup reads the users through the
                    // application's Graph client, so it runs without one too.
                    userNames = GetLicenseInfoUsers(cred?.UserName, cred?.Password);
                }

                if (!backgroundWorker1.CancellationPending)
                {
                    foreach (var userName in userNames)
                    {
                        try
                        {
                            if (!backgroundWorker1.CancellationPending)
                            {
                                // Compares lowercase to lowercase. With grouped key "admin",
                                // license users "Admin" and "UserB" produce a placeholder only for
                                // "UserB". grpRes is not materialized, so each check re-runs the
                                // grouping over originalTable.
                                if (grpRes.Where(objName => objName.UserName.ToLower() == userName.ToLower()).ToList().Count == 0)
                                {
                                    DataRow newRow = aggregatedTable.NewRow();
                                    // The license name keeps its own case here, while grouped rows
                                    // carry the lowercased key.
                                    newRow["User Name"] = userName;
                                    newRow["Login Date"] = "";
                                    newRow["Login Time"] = "";
                                    // Placeholder rows leave the date and time empty and carry
                                    // only this fixed text.
                                    newRow["EventDetails"] = "\n User not logged in for the past 7 days\n";
                                    aggregatedTable.Rows.Add(newRow);
                                    aggregatedTable.AcceptChanges();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure for one license user, such as a null name, is logged, and
                            // the next user is still checked.
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, mn, ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Anything that escapes the inner catches, such as a missing column or a failed
                // credential lookup, ends here. The rows added before it are returned.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, mn, ex.Message);
            }

            return aggregatedTable;
        }
    }
}

/*
 * Pulls Exchange Online message trace records through a remote PowerShell runspace and stores
 * them, day by day, in a table named TrafficData_1. The store is SQL Server, an Access file or a
 * SQLite file, chosen by the database type read from the server settings XML.
 * InitiateDataCollection loads those settings into Valuestore, creates the table if it is absent,
 * then hands off to CollectTrafficData, which works out the date range, obtains a runspace and
 * pages through Get-MessageTrace. Each page is mapped into the DataTable built by ReturnDataTable
 * and passed to WriteToDatabase, whose writers skip rows already stored with the same sender,
 * recipient, received time and trace id. The runspace is checked before every page and recycled
 * after a configurable number of seconds, while two static fields expose cancellation and progress
 * to other code.
 */
using ExchangeMailExtractor;
using MailSuite.Support;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Globalization;
using System.Management.Automation;
using System.Management.Automation.Remoting;
using System.Management.Automation.Runspaces;
using System.Net;
using System.Security;
using System.Text;
using Pelvera.Office.Application.Logging;

namespace NormeBex
{
    /// <summary>
    /// Holds one collection run's settings in instance fields. The UI choices are copied in by
    /// InitiateDataCollection and read by CollectTrafficData, so a run has to start through
    /// InitiateDataCollection.
    /// </summary>
    public class TrafficDataCollector
    {
        /// <summary>
        /// Read before each Get-MessageTrace page. Once it is set, every remaining half-day loop
        /// ends before fetching, but a page already fetched is still written. Being static, it is
        /// shared by every instance.
        /// </summary>
        public static bool processCancelled;
        /// <summary>
        /// Running total of result objects returned by Get-MessageTrace in the current run, reset
        /// to 0 when CollectTrafficData starts. It counts objects before mapping, so rows that fail
        /// to map or are later skipped as duplicates are still counted.
        /// </summary>
        public static int itemsProcessed;
        /// <summary>
        /// Source name passed to every log call in this class.
        /// </summary>
        private string strClassName = "VmmsDataCollection_TrafficDataCollector";
        /// <summary>
        /// Passed to Common.OpenRunspace; the WSManConnectionInfo built next to that call uses the
        /// same address as a literal.
        /// </summary>
        private string connectionUrl = "https://outlook.office365.com/powershell-liveid/";
        /// <summary>
        /// Subfolder under the DB folder that holds both the Access and the SQLite files.
        /// </summary>
        private string trafficLogfolderName = "TrafficLogs";
        /// <summary>
        /// Used as the table name in every query and, with the tenant name appended, as the Access
        /// and SQLite file name, e.g. TrafficData_1_&lt;tenant&gt;.sqlite.
        /// </summary>
        private string trafficDataTableNameInDB = "TrafficData_1";
        /// <summary>
        /// Start of the interval compared against maxMinutesTimeRunspace. It is set when the object
        /// is built and reset only when the runspace is recycled, not when CollectTrafficData first
        /// opens one.
        /// </summary>
        private DateTime openRunspaceTime = DateTime.Now;

        /// <summary>
        /// These four are copied from InitiateDataCollection's arguments; CollectTrafficData reads
        /// them to pick the date range and to decide whether to resume from the newest stored date.
        /// </summary>
        string selectedDateOptionFromUI = string.Empty;
        DateTime selectedStartDateFromUI = DateTime.Now;
        DateTime selectedEndDataFromUI = DateTime.Now;
        bool incrementalDataCollectionFromUI = true;

        /// <summary>
        /// Compared against elapsed seconds, not minutes, so the default 870 recycles the runspace
        /// after 14.5 minutes. CheckXmlRetryValue may replace it with the RetrySeconds setting.
        /// </summary>
        int maxMinutesTimeRunspace = 870;
        /// <summary>
        /// Entry point for a run. The retry setting is read first, then the UI choices are stored;
        /// everything else runs only when a profile exists for Valuestore.UserName. Any exception
        /// is logged and swallowed, so callers get no failure signal.
        /// </summary>
        public void InitiateDataCollection(string selectedDateOptionFromUI, DateTime selectedStartDateFromUI, DateTime selectedEndDataFromUI, bool incrementalDataCollectionFromUI)
        {
            try
            {
                CheckXmlRetryValue();
                this.selectedDateOptionFromUI = selectedDateOptionFromUI;
                this.selectedStartDateFromUI = selectedStartDateFromUI;
                this.selectedEndDataFromUI = selectedEndDataFromUI;
                this.incrementalDataCollectionFromUI = incrementalDataCollectionFromUI;
                // Without a stored profile nothing is collected; the same check guards runspace
                // creation later.
                if (ProfileManagerBase.IsProfileExist(Valuestore.UserName))
                {
                    #region Getting_the_DB_name

                    SPOnlineReporter.DatabaseSettings objSet = new SPOnlineReporter.DatabaseSettings();
                    string strMailSuiteDirectoryPath = Common.getLogFOlder();
                    // Resolves to <log folder>\Pelvera Office 365 Management Suite
                    // Settings\ServerSettings.XML, the file that GetSqlServerSettingsFromXML reads
                    // for the current tenant.
                    string filePath = string.Format("{0}\\{1}\\{2}.XML", strMailSuiteDirectoryPath, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                    string strServerName = string.Empty; string strUsername = string.Empty; string strPassword = string.Empty;
                    short shortSqlAuthentication = 0; short shortDBType = 0;
                    // Fills the locals by ref. shortDBType then decides which store every later
                    // step reads and writes.
                    objSet.GetSqlServerSettingsFromXML(filePath, ref shortSqlAuthentication, ref strServerName, ref strUsername, ref strPassword, ref shortDBType, Valuestore.TenantName);
                    // Stored in Valuestore because WriteToSql, CreateTablesInDb and ReturnMaxDate
                    // take the SQL Server settings from there rather than from parameters. These
                    // assignments have to happen before CreateTablesInDb runs.
                    Valuestore.SqlAuthentication = shortSqlAuthentication;
                    Valuestore.SqlServerName = strServerName;
                    Valuestore.SqlUserName = strUsername;
                    Valuestore.SqlPassword = strPassword;

                    // The table must exist before CollectTrafficData asks for its newest date and
                    // inserts pages into it.
                    CreateTablesInDb(shortDBType);
                    CollectTrafficData(shortDBType, strMailSuiteDirectoryPath);

                    #endregion
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(strClassName, "InitiateDataCollection", ex.Message);
            }
        }

        #region "Traffic Retry time check"
        /// <summary>
        /// Loads the runspace recycle interval from TrafficRetrySettings.xml in the settings
        /// folder. On the first run the file does not exist, so it is written with RetrySeconds 870
        /// and the field keeps its default. On later runs each TaskProperties element is parsed and
        /// the last one wins. A missing element or a non-numeric value throws, is logged, and
        /// leaves the field as it was.
        /// </summary>
        private void CheckXmlRetryValue()
        {
            try
            {
                string strMailsuitefolder = Common.getLogFOlder();
                string RetryfilePath = string.Format("{0}\\{1}\\{2}.xml", strMailsuitefolder, "Pelvera Office 365 Management Suite Settings", "TrafficRetrySettings");
                //createting file first time
                if (!System.IO.File.Exists(RetryfilePath))
                {
                    // DataTable.WriteXml names each row element after the table, TaskProperties,
                    // with RetrySeconds as a child element, which is the shape the read branch
                    // below looks for.
                    DataTable taskSchedulerDt = new DataTable("TaskProperties") { Columns = { "RetrySeconds" } };
                    DataRow taskEntryDr = taskSchedulerDt.NewRow();
                    taskEntryDr["RetrySeconds"] = "870";
                    taskSchedulerDt.Rows.Add(taskEntryDr);
                    taskSchedulerDt.WriteXml(RetryfilePath);
                }
                else
                {
                    System.Xml.Linq.XDocument xDocument = System.Xml.Linq.XDocument.Load(RetryfilePath);
                    foreach (var element in xDocument.Descendants("TaskProperties"))
                    {
                        // int.Parse accepts only an integer; e.g. "600" makes the runspace recycle
                        // every 10 minutes.
                        maxMinutesTimeRunspace = int.Parse(element.Element("RetrySeconds").Value);
                    }

                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(strClassName, "CheckXmlRetryValue()", ex.Message);
            }
        }

        #endregion
        #region "Write to DB"

        #region Main function

        /// <summary>
        /// Routes one page of rows to the writer for the configured store, and does nothing for an
        /// empty table. Errors are logged rather than thrown, so the page loop in
        /// CollectTrafficData carries on.
        /// </summary>
        private void WriteToDatabase(DataTable dataToInsert, short shortDbType, string selectedStartDate)
        {
            try
            {
                if (dataToInsert.Rows.Count > 0)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(strClassName, "Diag - CollectTrafficData_Dbtype", shortDbType);
                    // Type 1 goes to SQL Server and type 0 to the Access file that CreateTablesInDb
                    // made. Every other type value is written through WriteToSqlite.
                    if (shortDbType == (short)MailSuite.Support.DBType.SQLServer)
                    {
                        WriteToSql(dataToInsert);
                    }
                    else if (shortDbType == (short)MailSuite.Support.DBType.Access)
                    {
                        WriteToAccess(dataToInsert);
                    }
                    else
                    {
                        WriteToSqlite(dataToInsert);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(strClassName, "WriteToDatabase", ex.Message);
            }
        }

        #endregion

        #region Write to Sqlite

        /// <summary>
        /// Appends one page to the tenant's SQLite file, opening a fresh connection for each page.
        /// Each row is first checked for an existing match and, if there is none, inserted with one
        /// parameter per DataTable column. A row error is logged and counted as failed without
        /// stopping the batch. The written, failed and skipped counts are logged at the end.
        /// </summary>
        private void WriteToSqlite(DataTable dataToInsert)
        {
            try
            {
                int writtenItems = 0;
                int failedItems = 0;
                int skippedItems = 0;
                SqlConnection sqlCon = null;
                OleDbConnection sqlCeCon = null;
                SQLiteConnection sqlliteCon = null;
                // Resolves to <log folder>\DB\TrafficLogs\TrafficData_1_<tenant>.sqlite, the same
                // path that CreateTablesInDb and ReturnMaxDate build.
                string filePath = string.Format("{0}\\{1}\\{2}\\{3}_{4}.sqlite", Common.getLogFOlder(), "DB", trafficLogfolderName, trafficDataTableNameInDB, Valuestore.TenantName);
                // The literal 2 is the code passed for SQLite throughout this class; the SQLite
                // connection comes back through the third out parameter.
                if (Common.OpenSQLConnection(string.Empty, string.Empty, string.Empty, 0, string.Empty, out sqlCon, out sqlCeCon, out sqlliteCon, 2, "TrafficDataCollector", filePath))
                {
                    // If the open fails or the connection is not Open, the page is dropped and all
                    // three counters are logged as zero.
                    if (sqlliteCon != null && sqlliteCon.State == ConnectionState.Open)
                    {
                        // One command object serves every row and has its parameters cleared for
                        // each row below. The transaction begun next wraps the whole page, so the
                        // inserts are committed together after the loop.
                        SQLiteCommand sqlCmd = sqlliteCon.CreateCommand();
                        //Perform the insert function
                        SQLiteTransaction transaction = sqlliteCon.BeginTransaction();
                        foreach (DataRow drRow in dataToInsert.Rows)
                        {
                            try
                            {
                                string senderaddress = drRow["SenderAddress"].ToString();
                                string recipientaddress = drRow["RecipientAddress"].ToString();
                                // Round-trips the cell through current-culture text into the
                                // yyyy-MM-dd HH:mm:ss form that the duplicate check compares,
                                // dropping fractions of a second; e.g. 14:05:09.7 becomes
                                // 14:05:09. A DBNull cell gives empty text, the conversion throws,
                                // and the row counts as failed.
                                string received = Convert.ToDateTime(drRow["Received Date"].ToString(), System.Globalization.CultureInfo.CurrentCulture).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                                string messagetrace = drRow["MessageTraceId"].ToString();
                                // All four values must match for a row to be treated as already
                                // stored; such rows are counted as skipped.
                                if (!CheckWhetherItemExists(senderaddress, recipientaddress, received, messagetrace, trafficDataTableNameInDB, null, null, sqlliteCon))
                                {
                                    // Builds INSERT INTO [TrafficData_1] ([Organization], ...,
                                    // [TenantName] ) VALUES (@p0, ..., @p15 ) from the DataTable's
                                    // own columns, so the column order set in ReturnDataTable
                                    // fixes the parameter order.
                                    StringBuilder sbInsertSql = new StringBuilder();
                                    sbInsertSql.Append(string.Format("INSERT INTO [{0}] ", trafficDataTableNameInDB));
                                    sbInsertSql.Append("(");
                                    foreach (DataColumn dataCol in dataToInsert.Columns)
                                    {
                                        try
                                        {
                                            sbInsertSql.Append(string.Format("[{0}], ", dataCol.ColumnName));
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "WritetoDatabase", ex.Message);
                                        }
                                    }
                                    // Removes only the comma of the trailing ", " and leaves the
                                    // space, e.g. "[A], [B], " becomes "[A], [B] " before the
                                    // closing bracket is added.
                                    sbInsertSql.Remove(sbInsertSql.Length - 2, 1);
                                    sbInsertSql.Append(")");
                                    sbInsertSql.Append(" VALUES (");
                                    // Parameters from the previous row have to be cleared because
                                    // the command is shared across rows.
                                    sqlCmd.Parameters.Clear();
                                    int paramIndex = 0;
                                    foreach (DataColumn dataCol in dataToInsert.Columns)
                                    {
                                        string paramName = "@p" + paramIndex;
                                        paramIndex++;
                                        // GetInsertParameterValue turns empty text into DBNull,
                                        // trims dates to whole seconds and keeps integer columns
                                        // typed.
                                        sqlCmd.Parameters.AddWithValue(paramName, GetInsertParameterValue(drRow, dataCol));
                                        sbInsertSql.Append(string.Format("{0}, ", paramName));
                                    }
                                    sbInsertSql.Remove(sbInsertSql.Length - 2, 1);
                                    string insertQuery = sbInsertSql.Append(")").ToString();
                                    // Collapses doubled brackets, so a column name that already
                                    // carried brackets ends up wrapped once; e.g. [[Size]] becomes
                                    // [Size].
                                    if (insertQuery.ToLower().Contains("[["))
                                    {
                                        insertQuery = insertQuery.Replace("[[", "[");
                                    }
                                    if (insertQuery.ToLower().Contains("]]"))
                                    {
                                        insertQuery = insertQuery.Replace("]]", "]");
                                    }
                                    sqlCmd.CommandText = insertQuery;
                                    // Only a positive affected-row count adds to the written
                                    // total; a zero count adds to no counter.
                                    if (sqlCmd.ExecuteNonQuery() > 0)
                                    {
                                        writtenItems++;
                                    }
                                }
                                else
                                {
                                    skippedItems++;
                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(strClassName, "WriteToSqlite", ex.Message);
                                failedItems++;
                            }
                        }
                        // Commits every successful insert of the page at once. The connection is
                        // then closed, so the next page opens its own.
                        transaction.Commit();
                        sqlCmd.Dispose();
                        sqlliteCon.Close();
                        sqlliteCon.Dispose();
                    }
                }
                // The three totals add up to the page's row count unless an insert reported zero
                // affected rows.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(strClassName, "Diag - CollectTrafficData_WriteToSQlite_written", writtenItems);
                ErrorLog.ActiveErrorLogWriter.WriteToLog(strClassName, "Diag - CollectTrafficData_WriteToSQlite_failed", failedItems);
                ErrorLog.ActiveErrorLogWriter.WriteToLog(strClassName, "Diag - CollectTrafficData_WriteToSQlite_skipped", skippedItems);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(strClassName, "WriteToSqlite", ex.Message);
            }
        } 
        #endregion

        /// <summary>
        /// Reports whether a row with the same sender, recipient, received time and trace id is
        /// already in dbTableName, using whichever connection is non-null, checked in the order OLE
        /// DB, SQL Server, SQLite. received must be in yyyy-MM-dd HH:mm:ss form: the Access and SQL
        /// Server branches parse it back into a DateTime, while SQLite compares it as text. Any
        /// query error gives false, so the caller goes on to attempt the insert. With no connection
        /// at all the result is also false.
        /// </summary>
        private bool CheckWhetherItemExists(string senderaddress,string recipientaddress,string received,string messagetrace,string dbTableName,OleDbConnection sqlCeCon = null, SqlConnection sqlCon = null,SQLiteConnection SqlLiteCon=null)
        {
            bool isFind = false;
            try
            {
                if (sqlCeCon != null)
                {
                    // TOP 1 stops at the first match. The four ? markers are bound in the order
                    // the parameters are added, so that order must stay sender, recipient,
                    // received, trace id, as in the WHERE clause.
                    using (OleDbCommand sqlCmd = new OleDbCommand(string.Format("SELECT TOP 1 [{0}].[Received Date] FROM [{0}] WHERE [{0}].[SenderAddress] = ? and [RecipientAddress] = ? and [Received Date] = ? and [MessageTraceId] = ?", dbTableName), sqlCeCon))
                    {
                        sqlCmd.Parameters.AddWithValue("@sender", senderaddress);
                        sqlCmd.Parameters.AddWithValue("@recipient", recipientaddress);
                        // The date column is compared with a date, as on SQL Server, and the
                        // scalar found is that date, so it is tested for null, not cast to text.
                        sqlCmd.Parameters.AddWithValue("@received", DateTime.ParseExact(received, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
                        sqlCmd.Parameters.AddWithValue("@messagetrace", messagetrace);
                        try
                        {
                            if (sqlCmd.ExecuteScalar() != null)
                            {
                                isFind = true;
                            }
                            else
                            {
                                isFind = false;
                            }
                        }
                        catch
                        {
                            isFind = false;
                        }
                    }
                    return isFind;
                }
                if (sqlCon != null)
                {
                    // SQL Server binds parameters by name, so the order in which they are added
                    // below does not have to follow the WHERE clause.
                    using (SqlCommand sqlCmd = new SqlCommand(string.Format("SELECT TOP 1 * FROM [dbo].[{0}] WHERE [dbo].[{0}].[Received Date] = @received and [dbo].[{0}].[SenderAddress] = @sender and [dbo].[{0}].[RecipientAddress] = @recipient and [dbo].[{0}].[MessageTraceId] = @messagetrace", dbTableName), sqlCon))
                    {
                        sqlCmd.Parameters.AddWithValue("@received", DateTime.ParseExact(received, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
                        sqlCmd.Parameters.AddWithValue("@sender", senderaddress);
                        sqlCmd.Parameters.AddWithValue("@recipient", recipientaddress);
                        sqlCmd.Parameters.AddWithValue("@messagetrace", messagetrace);
                        try
                        {
                            // A non-null scalar, which is the first column of the first matching
                            // row, counts as a match.
                            if((string)sqlCmd.ExecuteScalar() != null)
                            {
                                isFind = true;
                            }
                            else
                            {
                                isFind = false;
                            }
                        }
                        catch
                        {
                            isFind = false;
                        }
                    }
                    return isFind;
                }
                if (SqlLiteCon != null)
                {
                    // Received Date is matched here as text against the yyyy-MM-dd HH:mm:ss string
                    // built by the caller. COLLATE NOCASE makes every comparison case-insensitive,
                    // so addresses that differ only in letter case count as the same message.
                    using (SQLiteCommand sqlCmd = new SQLiteCommand(string.Format("SELECT [{0}].[Received Date] FROM [{0}] WHERE [{0}].[Received Date] = @received COLLATE NOCASE and [{0}].[SenderAddress] = @sender COLLATE NOCASE and [{0}].[RecipientAddress] = @recipient COLLATE NOCASE and [{0}].[MessageTraceId] = @messagetrace COLLATE NOCASE limit 1", dbTableName), SqlLiteCon))
                    {
                        // Passed as a string, not a DateTime, so that the comparison above is a
                        // text comparison.
                        sqlCmd.Parameters.AddWithValue("@received", received);
                        sqlCmd.Parameters.AddWithValue("@sender", senderaddress);
                        sqlCmd.Parameters.AddWithValue("@recipient", recipientaddress);
                        sqlCmd.Parameters.AddWithValue("@messagetrace", messagetrace);
                        try
                        {
                            // When no row matches, ExecuteScalar returns null and ToString throws;
                            // the catch below turns that into false, while any found value gives
                            // true.
                            if(sqlCmd.ExecuteScalar().ToString() != null)
                            {
                                isFind = true;
                            }
                            else
                            {
                                isFind = false;
                            }
                        }
                        catch
                        {
                            isFind = false;
                        }

                    }
                }

            }
            catch(Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(strClassName, "CheckWhetherItemExists", ex.Message);
            }
            // Reached after the SQLite branch and when no connection was supplied.
            return isFind;

        }

        #region Write to SQl

        /// <summary>
        /// Inserts one page into TrafficData_1 in the tenant's report database on SQL Server, using
        /// the server, login and authentication mode that InitiateDataCollection stored in
        /// Valuestore. It follows the same check-then-insert flow as WriteToSqlite but without a
        /// transaction, so each insert stands on its own and a failure part way leaves earlier rows
        /// stored. Row errors are logged and counted, and the totals are logged at the end.
        /// </summary>
        private void WriteToSql(DataTable dataToInsert)
        {
            try
            {
                SqlConnection sqlCon = null;
                int writtenItems = 0;
                int failedItems = 0;
                int skippedItems = 0;
                OleDbConnection sqlCeCon = null;
                SQLiteConnection sqllitecon = null;
                #region "Database Connection"
                // The database name is derived from the tenant by the same call that
                // CreateTablesInDb and ReturnMaxDate use, so all three reach the same database.
                string dbName = Common.GetReportDataBaseName(Valuestore.TenantName, string.Empty);
                // The literal 1 is the code passed for SQL Server throughout this class; the
                // connection comes back through the first out parameter.
                if (Common.OpenSQLConnection(Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication, dbName, out sqlCon, out sqlCeCon, out sqllitecon, 1))
                {
                    if (sqlCon != null && sqlCon.State == ConnectionState.Open)
                    {
                        foreach (DataRow drRow in dataToInsert.Rows)
                        {
                            try
                            {
                                string senderaddress = drRow["SenderAddress"].ToString();
                                string recipientaddress = drRow["RecipientAddress"].ToString();
                                // Same normalisation as in WriteToSqlite; the SQL Server check
                                // parses this text back into a DateTime, so the lookup matches the
                                // second-trimmed value that the insert stores.
                                string received = Convert.ToDateTime(drRow["Received Date"].ToString(), System.Globalization.CultureInfo.CurrentCulture).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                                string messagetrace = drRow["MessageTraceId"].ToString();
                                // The optional parameters are positional: null for the OLE DB
                                // connection, then the SQL Server connection.
                                if (!CheckWhetherItemExists(senderaddress, recipientaddress, received, messagetrace, trafficDataTableNameInDB,null,sqlCon))
                                {
                                    StringBuilder sbInsertSql = new StringBuilder();
                                    sbInsertSql.Append(string.Format("INSERT INTO [{0}] ", trafficDataTableNameInDB));
                                    sbInsertSql.Append("(");
                                    foreach (DataColumn dataCol in dataToInsert.Columns)
                                    {
                                        try
                                        {
                                            sbInsertSql.Append(string.Format("[{0}], ", dataCol.ColumnName));
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(strClassName, "WriteToSql", ex.Message);
                                        }
                                    }
                                    sbInsertSql.Remove(sbInsertSql.Length - 2, 1);
                                    sbInsertSql.Append(")");
                                    sbInsertSql.Append(" VALUES (");
                                    // Parameters are collected per row and attached to a new
                                    // command, so nothing has to be cleared between rows as in the
                                    // SQLite writer.
                                    List<SqlParameter> insertParameters = new List<SqlParameter>();
                                    int paramIndex = 0;
                                    foreach (DataColumn dataCol in dataToInsert.Columns)
                                    {
                                        string paramName = "@p" + paramIndex;
                                        paramIndex++;
                                        insertParameters.Add(new SqlParameter(paramName, GetInsertParameterValue(drRow, dataCol)));
                                        sbInsertSql.Append(string.Format("{0}, ", paramName));
                                    }
                                    sbInsertSql.Remove(sbInsertSql.Length - 2, 1);
                                    string insertQuery = sbInsertSql.Append(")").ToString();
                                    if (insertQuery.ToLower().Contains("[["))
                                    {
                                        insertQuery = insertQuery.Replace("[[", "[");
                                    }
                                    if (insertQuery.ToLower().Contains("]]"))
                                    {
                                        insertQuery = insertQuery.Replace("]]", "]");
                                    }
                                    SqlCommand sqlCmd = new SqlCommand(insertQuery, sqlCon);
                                    sqlCmd.Parameters.AddRange(insertParameters.ToArray());
                                    if (sqlCmd.ExecuteNonQuery() > 0)
                                    {
                                        writtenItems++;
                                    }
                                }
                                else
                                {
                                    skippedItems++;
                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(strClassName, "WriteToSql", ex.Message);
                                failedItems++;
                            }
                        }
                        // Closed only after the whole page, so one connection serves every row of
                        // the page.
                        sqlCon.Close();
                        sqlCon.Dispose();
                    }
                }
                #endregion
                ErrorLog.ActiveErrorLogWriter.WriteToLog(strClassName, "Diag - CollectTrafficData_WriteToSQl_written", writtenItems);
                ErrorLog.ActiveErrorLogWriter.WriteToLog(strClassName, "Diag - CollectTrafficData_WriteToSQl_failed", failedItems);
                ErrorLog.ActiveErrorLogWriter.WriteToLog(strClassName, "Diag - CollectTrafficData_WriteToSQl_skipped", skippedItems);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(strClassName, "WriteToSql", ex.Message);
            }
        }

        #endregion

        #region Write to Access

        /// <summary>
        /// Inserts the page into the tenant's Access file under DB\TrafficLogs row by row, skipping
        /// duplicates, as WriteToSql does.
        /// </summary>
        private void WriteToAccess(DataTable dataToInsert)
        {
            try
            {
                SqlConnection sqlCon = null;
                OleDbConnection sqlCeCon = null;
                SQLiteConnection sqllitecon = null;
                // Same folder and naming as the SQLite file but with an .mdb extension;
                // CreateTablesInDb creates the table in this file.
                string filePath = string.Format("{0}\\{1}\\{2}\\{3}_{4}.mdb", Common.getLogFOlder(), "DB", trafficLogfolderName, trafficDataTableNameInDB, Valuestore.TenantName);
                // The literal 0 is the code passed for Access throughout this class; the OLE DB
                // connection comes back through the second out parameter.
                if (Common.OpenSQLConnection(string.Empty, string.Empty, string.Empty, 0, string.Empty, out sqlCon, out sqlCeCon, out sqllitecon, 0, "TrafficDataCollector", filePath))
                {
                    if (sqlCeCon != null && sqlCeCon.State == ConnectionState.Open)
                    {
                        foreach (DataRow drRow in dataToInsert.Rows)
                        {
                            try
                            {
                                // Normalised to yyyy-MM-dd HH:mm:ss because the existence check
                                // parses exactly that pattern back into a DateTime.
                                string received = Convert.ToDateTime(drRow["Received Date"].ToString(), System.Globalization.CultureInfo.CurrentCulture).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                                // Passing sqlCeCon as the first optional argument selects the OLE
                                // DB branch of the check.
                                if (!CheckWhetherItemExists(drRow["SenderAddress"].ToString(), drRow["RecipientAddress"].ToString(), received, drRow["MessageTraceId"].ToString(), trafficDataTableNameInDB, sqlCeCon))
                                {
                                    StringBuilder sbColumns = new StringBuilder();
                                    StringBuilder sbValues = new StringBuilder();
                                    using (OleDbCommand sqlCmd = new OleDbCommand(string.Empty, sqlCeCon))
                                    {
                                        // OLE DB parameters are positional: one "?" per column, in
                                        // DataTable column order.
                                        foreach (DataColumn dataCol in dataToInsert.Columns)
                                        {
                                            sbColumns.Append(string.Format("[{0}], ", dataCol.ColumnName));
                                            sbValues.Append("?, ");
                                            sqlCmd.Parameters.AddWithValue("@p" + dataCol.Ordinal, GetInsertParameterValue(drRow, dataCol));
                                        }
                                        // TrimEnd strips the trailing ", " from both lists, e.g.
                                        // "[A], [B], " becomes "[A], [B]" and "?, ?, " becomes "?,
                                        // ?".
                                        sqlCmd.CommandText = string.Format("INSERT INTO [{0}] ({1}) VALUES ({2})", trafficDataTableNameInDB, sbColumns.ToString().TrimEnd(',', ' '), sbValues.ToString().TrimEnd(',', ' '));
                                        // The affected-row count is not checked here, and unlike
                                        // the other two writers this one logs no totals.
                                        sqlCmd.ExecuteNonQuery();
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(strClassName, "WriteToAccess", ex.Message);
                            }
                        }
                        sqlCeCon.Close();
                        sqlCeCon.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(strClassName, "WriteToAccess", ex.Message);
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Converts one cell into the value bound for an insert, according to the column's declared
        /// type. Empty text, which includes DBNull, becomes null first. A null date reaches
        /// Convert.ToDateTime, which returns DateTime.MinValue rather than DBNull. Any other null
        /// becomes DBNull. Int32 columns return the original boxed integer, and every other column
        /// is sent as text.
        /// </summary>
        private static object GetInsertParameterValue(DataRow drRow, DataColumn dataCol)
        {
            string dataValue = drRow[dataCol.ColumnName].ToString();
            if (dataValue == "")
            {
                dataValue = null;
            }
            if (dataCol.DataType.FullName == "System.DateTime")
            {
                DateTime dateValue = Convert.ToDateTime(dataValue, System.Globalization.CultureInfo.CurrentCulture);
                // Ticks modulo TicksPerSecond (10,000,000) is the sub-second part, so subtracting
                // it keeps dates at one-second precision; e.g. a time of 14:05:09.7 loses
                // 7,000,000 ticks.
                return dateValue.AddTicks(-(dateValue.Ticks % TimeSpan.TicksPerSecond));
            }
            if (dataValue == null)
            {
                return DBNull.Value;
            }
            if (dataCol.DataType.FullName == "System.Int32")
            {
                return drRow[dataCol.ColumnName];
            }
            return dataValue;
        }

        /// <summary>
        /// Lazily yields midnight of every calendar day from from through thru inclusive, ignoring
        /// both times; e.g. 10:30 on one day through 23:59:59 two days later yields three dates. If
        /// from falls on a later day than thru, nothing is yielded.
        /// </summary>
        public IEnumerable<DateTime> EachDay(DateTime from, DateTime thru)
        {
            for (var day = from.Date; day.Date <= thru.Date; day = day.AddDays(1))
            {
                yield return day;
            }        
        }
        #region "Collect data"

        /// <summary>
        /// Runs the whole fetch. It chooses the start and end times, optionally resumes from the
        /// newest stored Received Date, and obtains a runspace. Then, for each day, it queries
        /// Get-MessageTrace in 12-hour halves, page by page, handing each non-empty page to
        /// WriteToDatabase and clearing the table for the next page. An error inside a page ends
        /// that half-day, and the next half or day carries on; errors at the day and run levels are
        /// logged too.
        /// </summary>
        private void CollectTrafficData(short shortDBType, string strMailSuiteprojFilesDir)
        {
            DataTable dataTable = new DataTable();
            // Reset per run, so progress read from the static counter covers only this run.
            itemsProcessed = 0;
            try
            {
                dataTable = ReturnDataTable();
                // Captured once, so every row stored in this run carries the same CurrentDate.
                DateTime itemDateTime = DateTime.Now;
                DateTime startTime = DateTime.Now;
                DateTime endTime = DateTime.Now;
                // Fallback range of the last ten days through the end of today; every branch of
                // the switch below overwrites it.
                startTime = DateTime.Now.AddDays(-10).Date;
                endTime = DateTime.Now.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                // Preset options are matched exactly, letter case included, and any other string
                // uses the UI start and end dates. For example, "last 3 days" gives midnight three
                // days ago through 23:59:59 today.
                switch (selectedDateOptionFromUI)
                {
                    case "last 1 day":
                        startTime = DateTime.Now.AddDays(-1).Date;
                        endTime = DateTime.Now.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                        break;
                    case "last 3 days":
                        startTime = DateTime.Now.AddDays(-3).Date;
                        endTime = DateTime.Now.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                        break;
                    case "last 7 days":
                        startTime = DateTime.Now.AddDays(-7).Date;
                        endTime = DateTime.Now.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                        break;
                    case "last 10 days":
                        startTime = DateTime.Now.AddDays(-10).Date;
                        endTime = DateTime.Now.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                        break;
                    default:
                        startTime = selectedStartDateFromUI.Date;
                        // The end is moved to 23:59:59 so the chosen end day is included in full.
                        endTime = selectedEndDataFromUI.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                        break;
                }
                
                #region  Get Max received date irrespective of any condition

                // Null when the table is empty, when the query fails, or when the type is none of
                // the three that ReturnMaxDate handles.
                DateTime? maxReceivedDate = ReturnMaxDate(shortDBType);
                try
                {
                    // Incremental mode resumes at the newest stored time. Because EachDay works on
                    // whole days, all of that day is fetched again and its stored rows are skipped
                    // on insert. If the newest time is more than ten days before the end of today,
                    // the start is clamped to midnight ten days ago; e.g. a newest row twelve days
                    // old gives a ten-day range.
                    if (maxReceivedDate != null && incrementalDataCollectionFromUI)
                    {
                        startTime = maxReceivedDate.Value;
                        var dateTime = DateTime.Now.Date.AddHours(23).AddMinutes(59);
                        if ((dateTime.AddSeconds(59) - maxReceivedDate.Value).TotalDays > 10)
                        {
                            startTime = DateTime.Now.AddDays(-10).Date;
                        }
                        // A custom end date earlier than the resumed start would yield no days, so
                        // the end is moved to the end of today.
                        if (startTime > endTime)
                        {
                            endTime = DateTime.Now.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                        }
                    }
                }
                catch(Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(strClassName, "CollectTrafficData - max date calculation", ex.Message);
                }
                #endregion
                // ps is replaced for every page, and the object left from the last page is
                // disposed after the loop.
                System.Management.Automation.PowerShell ps = null;
                Runspace runSpace = null;
                try
                {
                    if (ProfileManagerBase.IsProfileExist(Valuestore.UserName))
                    {
                        NetworkCredential networkCredential = (NetworkCredential)ProfileManagerBase.GetNetworkCredentials(Valuestore.UserName);
                        PSCredential creds = null;
                        // Without MFA, a new runspace is opened over WSMan from the stored user
                        // name and password, and it is closed at the end of this method.
                        if (!Valuestore.UseMFA)
                        {
                            SecureString securePassword = new SecureString();
                            string password = networkCredential.Password;
                            // Copies the stored plain password into a SecureString one character
                            // at a time, because PSCredential takes a SecureString.
                            foreach (char c in password)
                            {
                                securePassword.AppendChar(c);
                            }
                            creds = new PSCredential(networkCredential.UserName, securePassword);
                            WSManConnectionInfo powerShellConnection = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"),
                            "http://schemas.microsoft.com/powershell/Microsoft.Exchange", creds);

                            Common.OpenRunspace(networkCredential.UserName, networkCredential.Password, connectionUrl, out runSpace,
                                powerShellConnection, "WildCard");
                            // Opened here only if Common.OpenRunspace returned it still in the
                            // Closed state.
                            if (runSpace.RunspaceStateInfo.State == RunspaceState.Closed)
                            {
                                runSpace.Open();
                            }
                        }
                        else
                        {
                            string azureConnectionUrl = string.Empty;
                            if (Valuestore.RegularRunspace == null)
                            {
                                // The MFA runspace is created once and cached in
                                // Valuestore.RegularRunspace. Later calls reuse it and replace it
                                // if it has closed.
                                Common.ConnectToMFA(ref azureConnectionUrl, out runSpace, "WildCard");
                                Valuestore.RegularRunspace = runSpace;
                            }
                            else
                            {
                                runSpace = Valuestore.RegularRunspace;
                                if (runSpace.RunspaceStateInfo.State == RunspaceState.Closed)
                                {
                                    Common.ConnectToMFA(ref azureConnectionUrl, out runSpace, "WildCard");
                                    Valuestore.RegularRunspace = runSpace;
                                }

                            }
                        }

                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(strClassName, "CollectTrafficData - openrunspace", ex.Message);
                }
                // If no runspace could be obtained above, runSpace is still null here, and
                // CheckIfRunspaceIsValid opens one before the first page.
                foreach (DateTime day in EachDay(startTime, endTime))
                {
                    try
                    {
                        // Each day is fetched in two halves, 00:00–12:00 and 12:00–next 00:00. The
                        // 12:00 boundary belongs to both queries, so any overlap is removed by the
                        // duplicate check on insert.
                        for(int iTemp=0;iTemp<=1; iTemp++)
                        {
                            try
                            {
                                // pageCounter restarts at 1 for each half-day, and
                                // isWhileLoopCondition turns false at the first empty page.
                                bool isWhileLoopCondition=true;
                                int pageCounter = 1;
                                string dateAlone = string.Empty;
                                string dateAlone1 = string.Empty;
                                if(iTemp==0)
                                {
                                    // The pattern pairs a 24-hour hour with an AM/PM designator,
                                    // so midnight is written as "00:00 AM" and noon as "12:00 PM"
                                    // after the date. The invariant culture keeps the month-first
                                    // order whatever the machine's locale.
                                    dateAlone = day.Date.ToString("MM/dd/yyyy HH:mm tt", CultureInfo.InvariantCulture);
                                    dateAlone1 = day.Date.AddHours(12).ToString("MM/dd/yyyy HH:mm tt", CultureInfo.InvariantCulture);

                                }
                                else
                                {
                                    dateAlone = day.Date.AddHours(12).ToString("MM/dd/yyyy HH:mm tt", CultureInfo.InvariantCulture);
                                    // The format drops seconds, so this end bound is sent as
                                    // the next day's 00:00.
                                    dateAlone1 = day.Date.AddDays(1).ToString("MM/dd/yyyy HH:mm tt", CultureInfo.InvariantCulture);

                                }
                                // Ends when a page comes back empty, when processCancelled is set,
                                // or after page 1000. pageCounter advances only after a non-empty
                                // page.
                                while (isWhileLoopCondition && !processCancelled && pageCounter <= 1000)
                                {
                                    try
                                    {
                                        // Recycles the runspace once it has been open
                                        // maxMinutesTimeRunspace seconds, measured from
                                        // openRunspaceTime; e.g. with 870, the recycle happens at
                                        // the first page fetched 14.5 minutes or more after the
                                        // last reset.
                                        if ((DateTime.Now - openRunspaceTime).TotalSeconds >= maxMinutesTimeRunspace)
                                        {
                                            openRunspaceTime = DateTime.Now;
                                            // Clears the MFA cache when it holds this runspace, so
                                            // OpenRunspace connects again instead of handing back
                                            // the disposed object.
                                            if (Valuestore.RegularRunspace == runSpace)
                                            {
                                                Valuestore.RegularRunspace = null;
                                            }
                                            runSpace.Close();
                                            runSpace.Dispose();
                                            // Leaving it null makes CheckIfRunspaceIsValid below
                                            // open a new one.
                                            runSpace = null;
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(strClassName, "CollectTrafficData_Runspace 15", "Runspace open for 15 minutes, trying to create new runspace");
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(strClassName, "CollectTrafficData_Runspace 15", ex.Message);
                                    }
                                    // Runs before every page: a null, non-open or unavailable
                                    // runspace is replaced, and the new one comes back through
                                    // ref.
                                    CheckIfRunspaceIsValid(ref runSpace);
                                    // The date bounds are wrapped in single quotes inside the
                                    // script text. PageSize 1000 together with the 1000-page cap
                                    // bounds a half-day at 1,000,000 rows.
                                    String commandText = string.Format("Get-MessageTrace -StartDate '{0}' -EndDate '{1}' -PageSize 1000 -Page {2}", dateAlone, dateAlone1, pageCounter);
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(strClassName, "Diag - CollectTrafficData_CommandText", commandText);
                                    ps = PowerShell.Create().AddScript(commandText);
                                    ps.Runspace = runSpace;
                                    // Non-terminating cmdlet errors do not throw; they land in
                                    // ps.Streams.Error, which is logged below, and the call still
                                    // returns whatever objects it produced.
                                    Collection<PSObject> reportResultsCol = ps.Invoke();
                                    try
                                    {
                                        if (ps.Streams.Error.Count > 0)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(strClassName, "Diag - CollectTrafficData_GetErrors_HadErrors", "True");
                                            foreach(ErrorRecord errRecord in ps.Streams.Error)
                                            {
                                                if (errRecord != null && errRecord.Exception != null)
                                                {
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(strClassName, "Diag - CollectTrafficData_GetErrors_foreach", errRecord.Exception.Message);

                                                }

                                            }
                                        }
                                    }
                                    catch(Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(strClassName, "CollectTrafficData_GetErrors", ex.Message);
                                    }
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(strClassName, "Diag - ResultCount", reportResultsCol.Count);
                                    // An empty result ends this half-day, including when the call
                                    // failed and returned nothing.
                                    if (reportResultsCol.Count > 0)
                                    {
                                        itemsProcessed += reportResultsCol.Count;
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(strClassName, "Diag - ItemsProcessed", itemsProcessed);
                                        foreach (PSObject item in reportResultsCol)
                                        {
                                            try
                                            {
                                                DataRow row = dataTable.NewRow();
                                                // A property missing from a result object makes the
                                                // indexer return null and the Value access throw,
                                                // which drops only that row through the catch below.
                                                row["Organization"] = item.Properties["Organization"].Value;
                                                row["MessageId"] = item.Properties["MessageId"].Value;
                                                // The raw value is assigned first so the column is
                                                // still filled if the conversion below fails.
                                                row["Received Date"] = item.Properties["Received"].Value;
                                                DateTime tempReceived = DateTime.Now;
                                                try
                                                {
                                                    tempReceived = Convert.ToDateTime(item.Properties["Received"].Value, CultureInfo.InvariantCulture);
                                                    // Parsed with the invariant culture and converted to
                                                    // local time, so stored received times are local.
                                                    // The duplicate key and the newest-date query both
                                                    // work on these local values.
                                                    row["Received Date"] = tempReceived.ToLocalTime();
                                                }
                                                catch(Exception ex)
                                                {
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(strClassName, "CollectTrafficData_foreach_received", ex.Message);
                                                }
                                                row["SenderAddress"] = item.Properties["SenderAddress"].Value;
                                                row["RecipientAddress"] = item.Properties["RecipientAddress"].Value;
                                                row["Subject"] = item.Properties["Subject"].Value;
                                                row["Status"] = item.Properties["Status"].Value;
                                                row["ToIP"] = item.Properties["ToIP"].Value;
                                                row["FromIP"] = item.Properties["FromIP"].Value;
                                                // Assigned raw first, then replaced by an explicit
                                                // Int32 parse of its text; if the parse fails, the
                                                // raw assignment stands. Index below follows the
                                                // same pattern.
                                                row["Size"] = item.Properties["Size"].Value;
                                                try
                                                {
                                                    row["Size"] = Int32.Parse((item.Properties["Size"].Value).ToString());
                                                }
                                                catch(Exception ex)
                                                {
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(strClassName, "CollectTrafficData_foreach_size", ex.Message);
                                                }
                                                row["MessageTraceId"] = item.Properties["MessageTraceId"].Value;
                                                row["Start Date"] = item.Properties["StartDate"].Value;
                                                DateTime startDate = DateTime.Now;
                                                try
                                                {
                                                    // Unlike Received Date, Start Date and End Date are
                                                    // stored as parsed, without ToLocalTime.
                                                    startDate = Convert.ToDateTime(item.Properties["StartDate"].Value, CultureInfo.InvariantCulture);
                                                    row["Start Date"] = startDate;
                                                }
                                                catch(Exception ex)
                                                {
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(strClassName, "CollectTrafficData_foreach_start", ex.Message);
                                                }
                                                row["End Date"] = item.Properties["EndDate"].Value;
                                                DateTime endDate = DateTime.Now;
                                                try
                                                {
                                                    endDate = Convert.ToDateTime(item.Properties["EndDate"].Value, CultureInfo.InvariantCulture);
                                                    row["End Date"] = endDate;
                                                }
                                                catch(Exception ex)
                                                {
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(strClassName, "CollectTrafficData_foreach_end", ex.Message);
                                                }
                                                row["Index"] = item.Properties["Index"].Value;
                                                try
                                                {
                                                    row["Index"] = Int32.Parse((item.Properties["Index"].Value).ToString());
                                                }
                                                catch(Exception ex)
                                                {
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(strClassName, "CollectTrafficData_foreach_Index", ex.Message);
                                                }
                                                row["CurrentDate"] = itemDateTime;
                                                row["TenantName"] = Valuestore.TenantName;
                                                dataTable.Rows.Add(row);
                                                // Marks the row unchanged; the writers read every
                                                // row in the table whatever its state.
                                                dataTable.AcceptChanges();
                                            }
                                            catch (Exception ex)
                                            {
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(strClassName, "CollectTrafficData_foreach", ex.Message);
                                            }
                                        }

                                        // Advanced before writing, so a write failure, which
                                        // WriteToDatabase logs and swallows, still moves on to the
                                        // next page.
                                        pageCounter++;
                                        WriteToDatabase(dataTable, shortDBType, strMailSuiteprojFilesDir);
                                        // Cleared after each page so that each write call sees
                                        // only the latest page.
                                        dataTable.Rows.Clear();
                                    }
                                    else
                                    {
                                        isWhileLoopCondition = false;
                                    }
                                }
                            }
                            catch(Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(strClassName, "CollectTrafficData - foreachdate - 12 hrs", ex.Message);
                            }
                        }
                    }
                    catch(Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(strClassName, "CollectTrafficData - foreachdate", ex.Message);
                    }
                }
                try
                {
                    // Only a non-MFA runspace is closed; an MFA runspace stays in
                    // Valuestore.RegularRunspace for the next run to reuse.
                    if (!Valuestore.UseMFA && runSpace != null)
                    {
                        runSpace.Close();
                        runSpace.Dispose();
                        runSpace = null;
                    }

                    ps.Dispose();
                    ps = null;
                }
                catch(Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(strClassName, "CollectTrafficData - runspace", ex.Message);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(strClassName, "CollectTrafficData", ex.Message);
            }
        }
        /// <summary>
        /// Makes sure runSpace is usable before a page is fetched and replaces it through the ref
        /// parameter. A null runspace is opened, and one that is not in the Opened state is closed,
        /// disposed and reopened. An opened one is probed with Get-PSSession and reopened when no
        /// session comes back or the first session's Availability is not "Available". Errors are
        /// logged at each step rather than thrown.
        /// </summary>
        private void CheckIfRunspaceIsValid(ref Runspace runSpace)
        {
            try
            {
                if (runSpace != null)
                {
                    if (runSpace.RunspaceStateInfo.State != RunspaceState.Opened)
                    {
                        try
                        {
                            try
                            {
                                // Closing before reopening matters under MFA, because OpenRunspace
                                // reuses the cached runspace unless its state is Closed.
                                runSpace.Close();
                                runSpace.Dispose();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(strClassName, "CheckIfRunspaceIsValid - open 1", ex.Message);
                            }
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(strClassName, "CheckIfRunspaceIsValid - open 1", "Runspace not open, creating new runspace");
                            OpenRunspace(ref runSpace);
                        }
                        catch(Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(strClassName, "CheckIfRunspaceIsValid - open", ex.Message);
                        }
                    }
                    else
                    {
                        using (System.Management.Automation.PowerShell session = System.Management.Automation.PowerShell.Create())
                        {
                            PSCommand command = new PSCommand();
                            command.AddCommand("Get-PSSession");

                            session.Commands = command;
                            session.Runspace = runSpace;

                            Collection<PSObject> exchangeSession = session.Invoke();

                            if (exchangeSession != null && exchangeSession.Count > 0)
                            {
                                // Only the first session returned is examined, and its
                                // Availability text must equal "Available" exactly; a null value
                                // also triggers a reconnect.
                                object availability = exchangeSession[0].Properties["Availability"].Value;

                                if (availability == null || availability.ToString() != "Available")
                                {
                                    try
                                    {
                                        try
                                        {
                                            runSpace.Close();
                                            runSpace.Dispose();
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(strClassName, "CheckIfRunspaceIsValid - close 1", ex.Message);
                                        }
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(strClassName, "CheckIfRunspaceIsValid - open 1", "Runspace not available, creating new runspace");
                                        OpenRunspace(ref runSpace);

                                    }
                                    catch(Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(strClassName, "CheckIfRunspaceIsValid - close", ex.Message);
                                    }
                                }
                            }
                            else
                            {
                                try
                                {
                                    try
                                    {
                                        runSpace.Close();
                                        runSpace.Dispose();
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(strClassName, "CheckIfRunspaceIsValid - count 1", ex.Message);
                                    }
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(strClassName, "CheckIfRunspaceIsValid - open 1", "Session empty, creating new one");
                                    OpenRunspace(ref runSpace);

                                }
                                catch(Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(strClassName, "CheckIfRunspaceIsValid - count 0", ex.Message);
                                }
                            }
                        }
                    }
                }
                else
                {
                    try
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(strClassName, "CheckIfRunspaceIsValid - open 1", "Runspace is null, creating new one");
                        OpenRunspace(ref runSpace);
                    }
                    catch(Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(strClassName, "CheckIfRunspaceIsValid - runspace null", ex.Message);
                    }
                }
            }
            catch(Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(strClassName, "CheckIfRunspaceIsValid", ex.Message);
            }
        }

        /// <summary>
        /// Creates or fetches a runspace and returns it through the ref parameter. It takes the
        /// same two paths as the start of CollectTrafficData: a fresh WSMan runspace from the
        /// stored password without MFA, or the cached Valuestore.RegularRunspace under MFA,
        /// reconnecting when the cache is empty or Closed. If no profile exists for
        /// Valuestore.UserName, runSpace is left as it was passed in.
        /// </summary>
        private void OpenRunspace(ref Runspace runSpace)
        {
            try
            {
                if (ProfileManagerBase.IsProfileExist(Valuestore.UserName))
                {
                    NetworkCredential networkCredential = (NetworkCredential)ProfileManagerBase.GetNetworkCredentials(Valuestore.UserName);
                    PSCredential creds = null;
                    if (!Valuestore.UseMFA)
                    {
                        SecureString securePassword = new SecureString();
                        string password = networkCredential.Password;
                        foreach (char c in password)
                        {
                            securePassword.AppendChar(c);
                        }
                        creds = new PSCredential(networkCredential.UserName, securePassword);
                        WSManConnectionInfo powerShellConnection = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"),
                            "http://schemas.microsoft.com/powershell/Microsoft.Exchange", creds);

                        Common.OpenRunspace(networkCredential.UserName, networkCredential.Password, connectionUrl, out runSpace,
                            powerShellConnection, "WildCard");
                        if (runSpace.RunspaceStateInfo.State == RunspaceState.Closed)
                        {
                            runSpace.Open();
                        }
                    }
                    else
                    {
                        string azureConnectionUrl = string.Empty;
                        if (Valuestore.RegularRunspace == null)
                        {
                            Common.ConnectToMFA(ref azureConnectionUrl, out runSpace, "WildCard");
                            Valuestore.RegularRunspace = runSpace;
                        }
                        else
                        {
                            runSpace = Valuestore.RegularRunspace;
                            // Only a Closed cached runspace triggers a reconnect; any other state,
                            // such as Broken, returns the cached object as it is.
                            if (runSpace.RunspaceStateInfo.State == RunspaceState.Closed)
                            {
                                Common.ConnectToMFA(ref azureConnectionUrl, out runSpace, "WildCard");
                                Valuestore.RegularRunspace = runSpace;
                            }

                        }
                    }

                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(strClassName, "OpenRunspace", ex.Message);
            }

        }
        #endregion
        /// <summary>
        /// Builds the empty page table whose column names, order and types drive every writer. The
        /// inserts list its columns in order, the Access insert binds parameters by that order, and
        /// GetInsertParameterValue converts values by these types. The names match the columns that
        /// CreateTablesInDb creates in all three stores, so a column added here needs a matching
        /// change there. Columns added without a type hold strings.
        /// </summary>
        private DataTable ReturnDataTable()
        {
            DataTable dataTable = new DataTable();
            try
            {
                dataTable.Columns.Add("Organization");
                dataTable.Columns.Add("MessageId");
                // Received Date, Start Date, End Date and CurrentDate are DateTime, and Size and
                // Index are Int32, so GetInsertParameterValue trims the dates and keeps the
                // integers typed.
                dataTable.Columns.Add("Received Date", Type.GetType("System.DateTime"));
                dataTable.Columns.Add("SenderAddress");
                dataTable.Columns.Add("RecipientAddress");
                dataTable.Columns.Add("Subject");
                dataTable.Columns.Add("Status");
                dataTable.Columns.Add("ToIP");
                dataTable.Columns.Add("FromIP");
                dataTable.Columns.Add("Size", Type.GetType("System.Int32"));
                dataTable.Columns.Add("MessageTraceId");
                dataTable.Columns.Add("Start Date", Type.GetType("System.DateTime"));
                dataTable.Columns.Add("End Date", Type.GetType("System.DateTime"));
                dataTable.Columns.Add("Index", Type.GetType("System.Int32"));
                dataTable.Columns.Add("CurrentDate", Type.GetType("System.DateTime"));
                dataTable.Columns.Add("TenantName");
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(strClassName, "ReturnDataTable", ex.Message);
            }
            return dataTable;
        }
        #region Create organizationsettings table in db
        /// <summary>
        /// Creates TrafficData_1 with the same sixteen columns if it is not already there: in an
        /// .mdb file for Access, in the tenant's report database for SQL Server, and in a .sqlite
        /// file for any other code. Each branch opens its own connection and closes it afterwards.
        /// An existing table is left untouched, so column changes made here reach only newly
        /// created tables.
        /// </summary>
        private void CreateTablesInDb(short shortDBType)
        {
            try
            {
                if (shortDBType == (short)MailSuite.Support.DBType.Access)
                {
                    #region Access Region
                    SqlConnection sqlCon = null;
                    OleDbConnection sqlCeCon = null;
                    SQLiteConnection sqlCliteCon = null;
                    try
                    {
                        string filePath = string.Format("{0}\\{1}\\{2}\\{3}_{4}.mdb", Common.getLogFOlder(), "DB", trafficLogfolderName, trafficDataTableNameInDB, Valuestore.TenantName);
                        if (Common.OpenSQLConnection(string.Empty, string.Empty, string.Empty, 0, string.Empty, out sqlCon, out sqlCeCon, out sqlCliteCon, 0, "CreateTrafficReportTables", filePath))
                        {
                            if (sqlCeCon != null && sqlCeCon.State == ConnectionState.Open)
                            {
                                #region  Table creation
                                // The name test is List<string>.Contains, an exact case-sensitive
                                // match on the table name.
                                if (!Common.GetAllTableNamesinDB(sqlCon, sqlCeCon, sqlCliteCon, 0).Contains(trafficDataTableNameInDB))
                                {
                                    StringBuilder sbTableCreationColumns = new StringBuilder();
                                    // Access text columns use LONGTEXT, and the brackets keep the
                                    // names containing spaces, such as Received Date, usable.
                                    sbTableCreationColumns.Append("[Organization] LONGTEXT,[MessageId] LONGTEXT, [Received Date] datetime, [SenderAddress] LONGTEXT, [RecipientAddress] LONGTEXT, [Subject] LONGTEXT, [Status] LONGTEXT, [ToIP] LONGTEXT, [FromIP] LONGTEXT, [Size] integer, [MessageTraceId] LONGTEXT, [Start Date] datetime, [End Date] datetime, [Index] integer, [CurrentDate] datetime, [TenantName] LONGTEXT");
                                    string strQuery = sbTableCreationColumns.ToString().Trim();
                                    Common.ExecuteQuery(string.Format("create table {0}({1})", trafficDataTableNameInDB, strQuery), sqlCon, sqlCeCon, sqlCliteCon, 0, "CreateTrafficLogTables");
                                }
                                #endregion
                                sqlCeCon.Close();
                                sqlCeCon.Dispose();

                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(strClassName, "CreateTrafficLogTables", ex.Message);
                    }
                    #endregion
                }
                else if (shortDBType == (short)MailSuite.Support.DBType.SQLServer)
                {
                    #region Sql Region
                    SqlConnection sqlCon = null;
                    OleDbConnection sqlCeCon = null;
                    SQLiteConnection sqlCliteCon = null;
                    string dbName = Common.GetReportDataBaseName(Valuestore.TenantName, string.Empty);
                    try
                    {
                        if (Common.OpenSQLConnection(Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication, dbName, out sqlCon, out sqlCeCon, out sqlCliteCon, 1))
                        {
                            if (sqlCon != null && sqlCon.State == ConnectionState.Open)
                            {
                                List<string> lstTableNames = Common.GetAllTableNamesinDB(sqlCon, sqlCeCon, sqlCliteCon, 1);
                                //Table creation
                                try
                                {
                                    if (!lstTableNames.Contains(trafficDataTableNameInDB))
                                    {
                                        StringBuilder sbTableCreationColumns = new StringBuilder();
                                        // Text columns are nvarchar(max), dates are datetime and
                                        // the two counters are int.
                                        sbTableCreationColumns.Append("[Organization] nvarchar(max),[MessageId] nvarchar(max), [Received Date] datetime, [SenderAddress] nvarchar(max), [RecipientAddress] nvarchar(max), [Subject] nvarchar(max), [Status] nvarchar(max), [ToIP] nvarchar(max), [FromIP] nvarchar(max), [Size] int, [MessageTraceId] nvarchar(max), [Start Date] datetime, [End Date] datetime, [Index] int, [CurrentDate] datetime, [TenantName] nvarchar(max)");
                                        string strQuery = sbTableCreationColumns.ToString().Trim();
                                        Common.ExecuteQuery(string.Format("create table {0}({1})", trafficDataTableNameInDB, strQuery), sqlCon, sqlCeCon, sqlCliteCon, 1, "CreateTrafficLogTables");
                                    }

                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(strClassName, "CreateTrafficLogTables", ex.Message);
                                }
                                sqlCon.Close();
                                sqlCon.Dispose();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(strClassName, "CreateTrafficLogTables", ex.Message);
                    }
                    #endregion
                }
                else
                {
                    #region  SqlLite Region
                    SqlConnection sqlCon = null;
                    OleDbConnection sqlCeCon = null;
                    SQLiteConnection sqlCliteCon = null;
                    try
                    {
                        string filePath = string.Format("{0}\\{1}\\{2}\\{3}_{4}.sqlite", Common.getLogFOlder(), "DB", trafficLogfolderName, trafficDataTableNameInDB, Valuestore.TenantName);
                        if (Common.OpenSQLConnection(string.Empty, string.Empty, string.Empty, 0, string.Empty, out sqlCon, out sqlCeCon, out sqlCliteCon, 2, "CreateTrafficReportTables", filePath))
                        {
                            if (sqlCliteCon != null && sqlCliteCon.State == ConnectionState.Open)
                            {
                                #region  Table creation
                                if (!Common.GetAllTableNamesinDB(sqlCon, sqlCeCon, sqlCliteCon, 2).Contains(trafficDataTableNameInDB))
                                {
                                    StringBuilder sbTableCreationColumns = new StringBuilder();
                                    // SQLite treats these declared types as column affinities
                                    // rather than strict types.
                                    sbTableCreationColumns.Append("[Organization] nvarchar,[MessageId] nvarchar, [Received Date] datetime, [SenderAddress] nvarchar, [RecipientAddress] nvarchar, [Subject] nvarchar, [Status] nvarchar, [ToIP] nvarchar, [FromIP] nvarchar, [Size] int, [MessageTraceId] nvarchar, [Start Date] datetime, [End Date] datetime, [Index] int, [CurrentDate] datetime, [TenantName] nvarchar");
                                    string strQuery = sbTableCreationColumns.ToString().Trim().TrimEnd(',');
                                    Common.ExecuteQuery(string.Format("create table {0}({1})", trafficDataTableNameInDB, strQuery), sqlCon, sqlCeCon, sqlCliteCon, 2, "CreateTrafficLogTables");
                                }
                                #endregion
                                sqlCliteCon.Close();
                                sqlCliteCon.Dispose();

                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(strClassName, "CreateTrafficLogTables", ex.Message);
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(strClassName, "CreateTablesInDb", ex.Message);
            }
        }

        #endregion

        #region ReturnmaxDate

        /// <summary>
        /// Returns the newest Received Date stored for the configured store. It returns null when
        /// the table is empty, when the read fails, or when shortDbType is none of Access, SQL
        /// Server and SQLite. On an empty table MAX returns DBNull, which fails the DateTime cast
        /// or parse inside the empty catch blocks and leaves the result null.
        /// </summary>
        private DateTime? ReturnMaxDate(short shortDbType)
        {
            DateTime? retreceived = null;
            try
            {
                if (shortDbType == (short)MailSuite.Support.DBType.Access)
                {
                    string fetchQuery = "SELECT Max([Received Date]) FROM [" + trafficDataTableNameInDB + "]";
                    SqlConnection sqlCon = null;
                    OleDbConnection sqlCeCon = null;
                    SQLiteConnection sqlcliteCon = null;
                    try
                    {
                        string filePath = string.Format("{0}\\{1}\\{2}\\{3}_{4}.mdb", Common.getLogFOlder(), "DB", trafficLogfolderName, trafficDataTableNameInDB, Valuestore.TenantName);
                        if (Common.OpenSQLConnection(string.Empty, string.Empty, string.Empty, 0, string.Empty, out sqlCon, out sqlCeCon, out sqlcliteCon, 0, "CreateTrafficReportTables", filePath))
                        {
                            if (sqlCeCon != null && sqlCeCon.State == ConnectionState.Open)
                            {
                                using (OleDbCommand sqlcmd = new OleDbCommand(fetchQuery, sqlCeCon))
                                {
                                    try
                                    {
                                        // A direct cast: anything other than a boxed DateTime,
                                        // including DBNull, throws and leaves the result null.
                                        retreceived = (DateTime)sqlcmd.ExecuteScalar();
                                    }
                                    catch { }
                                }
                                sqlCeCon.Close();
                                sqlCeCon.Dispose();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(strClassName, "GetMaxDate", ex.Message);
                    }
                }
                else if (shortDbType == (short)MailSuite.Support.DBType.SQLServer)
                {
                    SqlConnection sqlCon = null;
                    OleDbConnection sqlCeCon = null;
                    SQLiteConnection sqlcliteCon = null;
                    string dbName = Common.GetReportDataBaseName(Valuestore.TenantName, string.Empty);
                    try
                    {
                        if (Common.OpenSQLConnection(Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication, dbName, out sqlCon, out sqlCeCon, out sqlcliteCon, 1))
                        {
                            if (sqlCon != null && sqlCon.State == ConnectionState.Open)
                            {
                                // Addresses the table as [dbo].[TrafficData_1]; as in the Access
                                // branch, an empty table makes the cast fail and the result stays
                                // null.
                                using (SqlCommand sqlcmd = new SqlCommand("SELECT Max([Received Date]) FROM [dbo].[" + trafficDataTableNameInDB + "]", sqlCon))
                                {
                                    try
                                    {
                                        retreceived = (DateTime)sqlcmd.ExecuteScalar();
                                    }
                                    catch { }
                                }
                                sqlCon.Close();
                                sqlCon.Dispose();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(strClassName, "GetMaxDate", ex.Message);
                    }
                }
                else if (shortDbType == (short)MailSuite.Support.DBType.SQLite)
                {
                    SqlConnection sqlCon = null;
                    OleDbConnection sqlCeCon = null;
                    SQLiteConnection sqlcliteCon = null;
                    try
                    {
                        string filePath = string.Format("{0}\\{1}\\{2}\\{3}_{4}.sqlite", Common.getLogFOlder(), "DB", trafficLogfolderName, trafficDataTableNameInDB, Valuestore.TenantName);
                        if (Common.OpenSQLConnection(string.Empty, string.Empty, string.Empty, 0, string.Empty, out sqlCon, out sqlCeCon, out sqlcliteCon, 2, "CreateTrafficReportTables", filePath))
                        {
                            if (sqlcliteCon != null && sqlcliteCon.State == ConnectionState.Open)
                            {
                                using (SQLiteCommand sqlcmd = new SQLiteCommand("SELECT Max([Received Date]) FROM [" + trafficDataTableNameInDB + "]", sqlcliteCon))
                                {
                                    try
                                    {
                                        // Whatever comes back is turned into text and parsed with
                                        // the current culture; DBNull's empty text fails to parse,
                                        // so an empty table gives null.
                                        retreceived = DateTime.Parse(sqlcmd.ExecuteScalar().ToString());
                                    }
                                    catch { }
                                }
                                sqlcliteCon.Close();
                                sqlcliteCon.Dispose();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(strClassName, "GetMaxDate", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(strClassName, "GetMaxDate", ex.Message);
            }
            return retreceived;
        }
        #endregion
    }
}

/*
 * Converts values for database columns, exports or emails report tables, works out date ranges,
 * and reads existence and column metadata from OLE DB, SQL Server or SQLite connections, all as
 * part of the task-runner form. OnFormLoad checks the evaluation state, loads taskDetails and then
 * the tenant settings, and starts the stopwatch and refresh timer. It then starts either the event
 * query path or reportWorker. The worker's DoWork calls LoadReportTables, which fills
 * selectedWorkloads from the report database and passes it to BuildReportData. The completion
 * handler stops the timers, writes task history and closes the form. The methods share form fields
 * such as taskDetails, selectedWorkloads, exportParameters and logSource, plus static Valuestore
 * settings.
 */
using Microsoft.Win32;
using MailSuite.Support;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;
using Pelvera.Office.Application.Logging;
using IxneVio;
using SPOnlineReporter;
using AuditTaskRunner;

namespace AuditTaskRunner
{
    public partial class AuditTaskRunner : Form
    {
        /// <summary>
        /// Turns value into a form suited to a column whose .NET type name is given in type. Null
        /// usually becomes the matching Sql* null. Numeric and boolean types become typed values,
        /// while date, time, single, byte, Guid and unlisted types come back as strings. Byte
        /// arrays stay byte arrays. Exceptions are logged and not rethrown, so the caller always
        /// gets an object back.
        /// </summary>
        private object ConvertValueToDbType(object value, string type)
        {
            object converted;
            try
            {
                if (value != null)
                {
                    // Single quotes are doubled only when type is exactly "System.String", so
                    // "it's" becomes "it''s". No case below matches that name, so the doubled text
                    // leaves through the default branch.
                    if (type == "System.String")
                    {
                        if (value.ToString().Contains("'"))
                        {
                            value = value.ToString().Replace("'", "''");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure while doubling quotes is only logged, and the unchanged value goes on
                // to the conversion below.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("GetConfiguration", "convertvaluetodbtype_singlequote", ex.Message);
            }
            // converted starts as the possibly quote-doubled value, so a failing conversion below still
            // returns that value.
            converted = value;
            try
            {
                // The match on type is exact and case-sensitive, so "system.int32" is not an Int32
                // here. It falls to the default branch and comes back as a string.
                switch (type)
                {
                    case "System.Int64":
                        if (value == null)
                        { converted = SqlInt64.Null; }
                        else
                        {
                            // Commas are stripped and "." is read as the decimal point; a fraction
                            // is rounded to the nearest whole number, halves away from zero. For
                            // example, "1,234.50" becomes 1235 and "12.4" becomes 12.
                            if (value.ToString().Contains(","))
                            {
                                value = value.ToString().Replace(",", "");
                            }
                            if (value.ToString().Contains("."))
                            {
                                // The rounded decimal is turned back into a string so that the
                                // Convert.ToInt64 below parses a whole number and not a fraction.
                                value = Math.Round(Convert.ToDecimal(value.ToString(), CultureInfo.InvariantCulture), MidpointRounding.AwayFromZero);
                            }

                            // Without a ".", the text is parsed as it stands. Non-numeric text
                            // such as "abc" throws a FormatException, which the catch at the end
                            // of the method handles.
                            converted = Convert.ToInt64(value.ToString());
                        }
                        break;
                    case "System.Byte[]":
                        if (value == null)
                        { converted = SqlBytes.Null; }
                        else
                        {
                            // A byte array is passed on as it is; any other value is ASCII-encoded.
                            // The result is the bytes themselves, not the array's type name.
                            converted = Encoding.ASCII.GetBytes(value.ToString());
                            converted = value as byte[] ?? (byte[])converted;
                        }
                        break;
                    case "System.Boolean":
                        if (value == null)
                        { converted = SqlBoolean.Null; }
                        else
                        {
                            // The four checks run in order and ignore case, so "YES" and "1" both
                            // become "true". Convert.ToBoolean accepts only "true" or "false" in
                            // any case, so text such as "y" or "2" throws. The method then returns
                            // the value it had before the switch.
                            if (value.ToString().ToLower() == "yes") { value = "true"; }
                            if (value.ToString().ToLower() == "no") { value = "false"; }
                            if (value.ToString().ToLower() == "1") { value = "true"; }
                            if (value.ToString().ToLower() == "0") { value = "false"; }

                            converted = Convert.ToBoolean(value.ToString());
                        }
                        break;
                    case "System.DateTime":
                        if (value == null)
                        { converted = SqlDateTime.Null; }
                        else
                        {
                            // The value is read with the invariant culture and written back as
                            // "yyyy-MM-dd HH:mm:ss" text, so fractional seconds are dropped. The
                            // result is a string, not a DateTime.
                            converted = Convert.ToDateTime(value, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                            converted = string.Format("{0}", converted);
                        }
                        break;
                    case "System.DateTimeOffset":
                        if (value == null)
                        { converted = SqlDateTime.Null; }
                        else
                        {
                            // Handled exactly like System.DateTime, so an offset column gets the
                            // same plain date-time text. Null also gives SqlDateTime.Null.
                            converted = Convert.ToDateTime(value, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                            converted = string.Format("{0}", converted);
                        }
                        break;
                    case "System.Decimal":
                        if (value == null)
                        { converted = SqlDecimal.Null; }
                        else
                        {
                            // Commas are stripped and "." is read as the decimal point, so "3.75"
                            // becomes 3.75m and "1,000" becomes 1000m.
                            if (value.ToString().Contains(","))
                            {
                                value = value.ToString().Replace(",", "");
                            }
                            converted = Convert.ToDecimal(value.ToString(), CultureInfo.InvariantCulture);
                        }
                        break;
                    case "System.Double":
                        if (value == null)
                        { converted = SqlDouble.Null; }
                        else
                        {
                            // Commas are stripped and "." is read as the decimal point, so "2.5"
                            // stays 2.5.
                            if (value.ToString().Contains(","))
                            {
                                value = value.ToString().Replace(",", "");
                            }
                            converted = Convert.ToDouble(value.ToString(), CultureInfo.InvariantCulture);
                        }
                        break;
                    case "System.Int32":
                        if (value == null)
                        { converted = SqlInt32.Null; }
                        else
                        {
                            // Rounded as for Int64, so "1,024" becomes 1024 and "2.5" 3. A
                            // result beyond Int32 range throws an OverflowException, which is
                            // logged, and the stripped string is returned instead.
                            if (value.ToString().Contains(","))
                            {
                                value = value.ToString().Replace(",", "");
                            }
                            if (value.ToString().Contains("."))
                            {
                                value = Math.Round(Convert.ToDecimal(value.ToString(), CultureInfo.InvariantCulture), MidpointRounding.AwayFromZero);
                            }
                            converted = Convert.ToInt32(value.ToString());
                        }
                        break;
                    case "System.Single":
                        if (value == null)
                        { converted = SqlSingle.Null; }
                        else
                        {
                            // Convert.ToSingle parses with the current culture, unlike the Decimal
                            // and Double branches, which use the invariant culture. The parsed
                            // number is then returned as text, so "2.5" comes back as "2.5" and
                            // not as a float.
                            converted = Convert.ToSingle(value.ToString());
                            converted = string.Format("{0}", converted);
                        }
                        break;
                    case "System.Int16":
                        if (value == null)
                        { converted = SqlInt16.Null; }
                        else
                        {
                            // Rounded as for Int64, so "40,000" becomes 40000.
                            // That is above Int16's 32767, so it overflows, is logged, and the
                            // stripped string is returned.
                            if (value.ToString().Contains(","))
                            {
                                value = value.ToString().Replace(",", "");
                            }
                            if (value.ToString().Contains("."))
                            {
                                value = Math.Round(Convert.ToDecimal(value.ToString(), CultureInfo.InvariantCulture), MidpointRounding.AwayFromZero);
                            }
                            converted = Convert.ToInt16(value.ToString());
                        }
                        break;
                    case "System.TimeSpan":
                        // This is the only branch where null gives a real value, TimeSpan.Zero,
                        // and not a SQL null.
                        if (value == null)
                        { converted = TimeSpan.Zero; }
                        else
                        {
                            // TimeSpan.Parse reads "1:30" as one hour thirty minutes, so the
                            // returned string is "01:30:00".
                            converted = TimeSpan.Parse(value.ToString());
                            converted = string.Format("{0}", converted);
                        }
                        break;
                    case "System.Byte":
                        if (value == null)
                        { converted = SqlByte.Null; }
                        else
                        {
                            // byte.Parse accepts only 0 to 255, so "300" throws and the value from
                            // before the switch is returned. A valid input such as "7" comes back
                            // as the string "7".
                            converted = byte.Parse(value.ToString());
                            converted = string.Format("{0}", Convert.ToByte(converted));
                        }
                        break;
                    case "System.Guid":
                        if (value == null)
                        { converted = SqlGuid.Null; }
                        else
                        {
                            // Guid.Parse accepts braces, hyphens or plain hex digits. The result
                            // is always written back in the lowercase hyphenated form, 36
                            // characters long.
                            converted = Guid.Parse(value.ToString());
                            converted = string.Format("{0}", Convert.ToString(converted));
                        }
                        break;
                    default:
                        if (value == null)
                        {
                            converted = SqlString.Null;
                        }
                        else
                        {
                            // Every unlisted type name, including System.String, returns the
                            // value's text from Convert.ToString, which keeps any doubled quotes.
                            // Null gives SqlString.Null.
                            converted = value;
                            converted = string.Format("{0}", Convert.ToString(converted));
                        }
                        break;

                }
            }
            catch (Exception ex)
            {
                // Each case assigns converted only at its final conversion call, and reassigning
                // value inside a case never changes converted. So when a conversion throws, the
                // method returns the value as it stood before the switch. For example, an Int16
                // input of "40,000" comes back as "40,000", commas included.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "ConvertValueToDbType", ex.Message);
            }
            return converted;
        }

        /// <summary>
        /// Emails the table through ExchgEmailFile.ExporttoLocal, taking the sender, recipients,
        /// subject, body, SMTP server and attachment format from taskDetails. The attachment is
        /// compressed when EmailCompressChecked is set, and the taskmodule flag is true only when
        /// the evaluation type is Trial.
        /// </summary>
        void SendReportByEmail(System.Data.DataTable dt)
        {
            ExchgEmailFile exportExchgEmailFileobj = new ExchgEmailFile();
            bool compress = taskDetails.EmailCompressChecked;
            bool taskmodule = false;

            // CheckEval runs before the evaluation type is read, so it sets
            // Valuestore.gFennodexEvalType. A Trial result marks the export as a task-module
            // export.
            CheckEval(false, "Audit and Compliance Reports", "3.2");
            if (Valuestore.gFennodexEvalType == Valuestore.FENNODEXEvalType.Trial)
            {
                taskmodule = true;
            }
            else
            {
                taskmodule = false;
            }


            // Invoke runs the label update on the thread that owns the form, so this method can be
            // called off that thread. Invoke waits for the update to finish before the email is
            // sent.
            this.Invoke(new MethodInvoker(() =>
            {
                StatusLabel.Text = "Sending E-mail...";
            }));

            exportExchgEmailFileobj.ExporttoLocal(dt, taskDetails.EmailAttachmentFormat, taskDetails.EmailFrom, taskDetails.EmailTo, taskDetails.EmailSubject, taskDetails.EmailBodyText, taskDetails.EmailAttachmentFormat, taskDetails.SmtpServer, compress, taskDetails.ReportHeader, taskmodule, exportParameters, "");
        }

        /// <summary>
        /// Removes the listed columns from dt in place, so the caller's table loses them too. When
        /// ExportChecked is set, it then writes what remains to taskDetails.ExportPath.
        /// </summary>
        void ExportTableToFile(System.Data.DataTable dt)
        {
            try
            {
                string procedurename = "ExportTableToFile";
                ExportExchg exportExchgEmailFileobj = new ExportExchg();
                // Columns.Contains finds a column regardless of letter case, so "UserId" is
                // removed as well as "userid". "useragent" appears twice in the list, and the
                // second pass skips it because the column is already gone.
                string[] hiddenColumns = { "category", "tenantname", "operationsarray", "result index", "result count", "identity", "sessionindex", "current date", "creationtime", "id", "operationss", "organizationid", "recordtype", "userkey", "usertype", "version", "workload", "clientip", "userid", "eventsource", "listitemuniqueid", "site", "useragent", "webid", "azureactivedirectoryeventtype", "actorcontextid", "intersystemsid", "intrasystemid", "targetcontextid", "currentdate", "collecteddate", "creations date", "userarray", "useragent" };

                try
                {
                    foreach (string hiddenColumn in hiddenColumns)
                    {
                        // Each removal has its own try, so a column that can't be removed is
                        // logged and the loop goes on with the next name.
                        try
                        {
                            if (dt.Columns.Contains(hiddenColumn))
                            {
                                dt.Columns.Remove(hiddenColumn);
                            }
                        }
                        catch (Exception ex)
                        { ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, procedurename, ex.Message); }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, procedurename, ex.Message);
                }

                OverwriteCondition ox;
                // The comparison ignores case, so "Overwrite" selects overwrite and any other text
                // selects none. A null setting throws here, and the outer catch ends the method
                // before anything is exported.
                if (taskDetails.OverwriteConditions.ToLower() == "overwrite")
                {
                    ox = OverwriteCondition.overwrite;
                }
                else
                {
                    ox = OverwriteCondition.none;
                }

                bool taskmodule = false;
                CheckEval(false, "Audit and Compliance Reports", "3.2");
                if (Valuestore.gFennodexEvalType == Valuestore.FENNODEXEvalType.Trial)
                {
                    taskmodule = true;
                }
                else
                {
                    taskmodule = false;
                }
                // An empty workload list is only logged. The export below still runs on whatever
                // dt holds.
                if (selectedWorkloads.Count == 0)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(procedurename, "ScheduleTaskRunner", "Datacollection has not been done.");
                }

                // Without ExportChecked, removing the columns is the method's only effect.
                if (taskDetails.ExportChecked == true)
                {
                    this.Invoke(new MethodInvoker(() =>
                    {
                        StatusLabel.Text = "Exporting to local drive...";
                    }));
                    exportExchgEmailFileobj.ExporttoLocal(dt, taskDetails.ExportPath, ox, taskDetails.ReportCategoryHeader, taskmodule, exportParameters, "");
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ExportFile", "btnOk_Click", ex.Message);
            }
        }
        /// <summary>
        /// Turns a named range into start and end dates, ignoring the case of condition.
        /// Unrecognised names return startValue and endValue unchanged. Named ranges use the local
        /// clock, and the week ranges run from Sunday to Saturday.
        /// </summary>
        public void GetDateRange(string condition, DateTime startValue, DateTime endValue, out DateTime startDate, out DateTime endDate)
        {
            try
            {
                switch (condition.ToLower())
                {
                    case "yesterday":
                        // Start and end are the same instant and keep the current time of day, not
                        // midnight.
                        startDate = endDate = DateTime.Now.AddDays(-1);
                        break;
                    case "today":
                        startDate = endDate = DateTime.Now;
                        break;
                    case "in the last 7 days":
                        // The start keeps the current time of day seven days back, while the end
                        // is midnight today. At 15:00, for example, the range starts at 15:00 a
                        // week earlier.
                        startDate = DateTime.Now.AddDays(-7);
                        endDate = DateTime.Now.Date;
                        break;
                    case "last week":
                        {
                            // The loop steps back to the most recent Sunday, or stays on today if
                            // today is Sunday. From a Wednesday it reaches the Sunday three days
                            // back. The range then starts on the Sunday ten days back and ends on
                            // the Saturday four days back, both at midnight.
                            var day = DayOfWeek.Sunday;
                            var dt = DateTime.Today;
                            while (dt.DayOfWeek != day)
                            {
                                dt = dt.AddDays(-1);
                            }
                            startDate = dt.AddDays(-7);
                            endDate = dt.AddDays(-1);
                        }
                        break;
                    case "this week":
                        {
                            var day = DayOfWeek.Sunday;
                            var dt = DateTime.Today;
                            while (dt.DayOfWeek != day)
                            {
                                dt = dt.AddDays(-1);
                            }
                            // The range covers the Sunday-to-Saturday week containing today, both
                            // at midnight, so the end can lie in the future.
                            var end = dt.AddDays(6);
                            startDate = dt;
                            endDate = end;
                        }
                        break;
                    case "last month":
                        {
                            // AddMonths(-1) crosses year boundaries, so in January this yields
                            // December of the previous year. DaysInMonth supplies the last day,
                            // for example 29 for February in a leap year. Both dates are at
                            // midnight.
                            var lastMonth = DateTime.Now.AddMonths(-1);
                            var dt = new DateTime(lastMonth.Year, lastMonth.Month, 1);
                            var end = new DateTime(lastMonth.Year, lastMonth.Month, DateTime.DaysInMonth(lastMonth.Year, lastMonth.Month));
                            startDate = dt;
                            endDate = end;
                        }
                        break;
                    case "this month":
                        {
                            var dt = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                            var end = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month));
                            startDate = dt;
                            endDate = end;
                        }
                        break;
                    default:
                        // Any unrecognised condition, including an empty string, returns the
                        // caller's own dates.
                        startDate = startValue;
                        endDate = endValue;
                        break;
                }
            }
            catch (Exception ex)
            {
                // A null condition makes ToLower throw, and the out values are set here so the
                // caller still gets the supplied range.
                startDate = startValue; endDate = endValue;
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GetDateRange", ex.Message);
            }
        }

        /// <summary>
        /// Uses the first connection that isn't null, in the order OLE DB, SQL Server, then SQLite.
        /// It reports whether a row has the given Identity. With no connection, or on any query
        /// error, it returns false.
        /// </summary>
        private bool CheckWhetherItemExists(string Identity, string tablename, OleDbConnection oleConnection = null, SqlConnection sqlConnection = null, SQLiteConnection sqliteConnection = null)
        {

            bool isItemExist = false;
            try
            {
                if (oleConnection != null)
                {
                    // A table name can't be a parameter, so it goes into the bracketed
                    // identifiers. Identity is passed as a parameter, with null sent as an empty
                    // string. OLE DB binds "?" by position, so only the parameter's position
                    // matters, not its name.
                    using (OleDbCommand sqloleCommandCheck = new OleDbCommand(String.Format("SELECT TOP 1 [{0}].[Identity] FROM [{0}] WHERE [{0}].[Identity] = ?", tablename), oleConnection))
                    {
                        sqloleCommandCheck.Parameters.AddWithValue("@Identity", Identity ?? string.Empty);
                        try
                        {
                            // ExecuteScalar returns null when no row matches. A matching row whose
                            // Identity is DBNull or not a string makes the cast throw, and the
                            // catch below turns that into false.
                            if (((string)(sqloleCommandCheck.ExecuteScalar())) != null)
                            {
                                isItemExist = true;
                            }
                            else
                            {
                                isItemExist = false;
                            }
                        }
                        catch (Exception x) { isItemExist = false; }

                    }
                }

                else if (sqlConnection != null)
                {
                    // With "SELECT TOP 1 *", ExecuteScalar returns the table's first column, which
                    // need not be Identity. The cast to string then works only when that column
                    // holds text.
                    using (SqlCommand sqlCommandCheck = new SqlCommand(String.Format("SELECT TOP 1 * FROM [dbo].[{0}] WHERE [dbo].[{0}].[Identity] = @Identity", tablename), sqlConnection))
                    {
                        sqlCommandCheck.Parameters.AddWithValue("@Identity", Identity ?? string.Empty);
                        try
                        {
                            if (((string)(sqlCommandCheck.ExecuteScalar())) != null)
                            {
                                isItemExist = true;
                            }
                            else
                            {
                                isItemExist = false;
                            }
                        }
                        catch (Exception x) { isItemExist = false; }
                    }

                }
                else if (sqliteConnection != null)
                {
                    using (SQLiteCommand sqloleCommandCheck = new SQLiteCommand(String.Format("SELECT [{0}].[Identity] FROM [{0}] WHERE [{0}].[Identity] = @Identity limit 1", tablename), sqliteConnection))
                    {
                        sqloleCommandCheck.Parameters.AddWithValue("@Identity", Identity ?? string.Empty);
                        try
                        {
                            // With no matching row, ExecuteScalar returns null, so ToString throws
                            // and the catch gives false. For any matching row ToString returns a
                            // string, so the result is true.
                            if (sqloleCommandCheck.ExecuteScalar().ToString() != null)
                            {
                                isItemExist = true;
                            }
                            else { isItemExist = false; }
                        }
                        catch (Exception x) { isItemExist = false; }
                    }
                }
            }
            catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "CheckWhetherItemExists", ex.Message); }
            return isItemExist;
        }
        /// <summary>
        /// Returns the column names of a SQLite table in table order. Opening the connection is
        /// part of the job.
        /// </summary>
        private string[] GetSqliteColumnNames(SQLiteConnection sqliteConnection, string table)
        {
            List<string> paratable = new List<string>();

            try
            {

                using (var command = new SQLiteCommand(string.Format("PRAGMA table_info('{0}');", (table ?? string.Empty).Replace("'", "''")), sqliteConnection))
                {
                    // A closed connection is opened here and stays open after the method returns.
                    if (sqliteConnection.State == ConnectionState.Closed) { sqliteConnection.Open(); }
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // table_info returns the columns cid, name, type, notnull, dflt_value
                            // and pk, so ordinal 1 holds the column name.
                            paratable.Add(reader.GetString(1));
                        }
                    }

                }
            }
            catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "CreateAuditReportTables", ex.Message); }

            // An unknown table gives no rows and so an empty array. After an error, the names read
            // so far are returned.
            return paratable.ToArray();
        }


        /// <summary>
        /// Despite its name, the parameter sqliteConnection holds a SQL Server connection. The
        /// method reads the column names of the user table named by table.
        /// </summary>
        private string[] GetSqlColumnNames(SqlConnection sqliteConnection, string table)
        {
            List<string> paratable = new List<string>();

            try
            {

                using (var command = sqliteConnection.CreateCommand())
                {

                    // The t.type = 'U' filter limits the search to user tables. The table name is
                    // matched in every schema, so tables with the same name in two schemas give
                    // one merged list. There is no ORDER BY, so the order of names is not fixed.
                    command.CommandText = "select c.name from sys.columns c inner join sys.tables t on t.object_id = c.object_id and t.name = @tableName and t.type = 'U'";
                    command.Parameters.AddWithValue("@tableName", table ?? string.Empty);

                    if (sqliteConnection.State == ConnectionState.Closed) { sqliteConnection.Open(); }
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            paratable.Add(reader.GetString(0));
                        }
                    }

                }
            }
            catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "CreateAuditReportTables", ex.Message); }

            return paratable.ToArray();
        }
        /// <summary>
        /// Reads column names for an OLE DB table from the provider's schema rowset.
        /// </summary>
        private string[] GetOleDbColumnNames(OleDbConnection oleDbConnection, string tableName)
        {
            List<string> columns = new List<string>();
            try
            {
                // The restriction array stands for catalog, schema and table. The two nulls mean
                // any catalog and any schema.
                var dataTableWithColumnNames = oleDbConnection.GetOleDbSchemaTable(OleDbSchemaGuid.Columns, new object[] { null, null, tableName });
                if (dataTableWithColumnNames == null)
                {
                    // This path returns null, while an exception returns an empty or partial
                    // array, so a caller may get either.
                    return null;
                }

                var columnNameColumnOrdinal = dataTableWithColumnNames.Columns["COLUMN_NAME"].Ordinal;
                // COLUMN_NAME is found by ordinal once, then read from each row as a string.
                columns = dataTableWithColumnNames.Rows.Cast<DataRow>().Select(row => (string)row[columnNameColumnOrdinal]).ToList();
            }
            catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "CreateAuditReportTables", ex.Message); }
            return columns.ToArray();
        }

        /// <summary>
        /// Runs on the worker thread. LoadReportTables catches and logs its own exceptions, so none
        /// of them reach RunWorkerCompletedEventArgs.Error.
        /// </summary>
        private void BackgroundWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            LoadReportTables();

        }
        /// <summary>
        /// Reads the database settings for the task's tenant and opens the report database. It
        /// fills selectedWorkloads with the table names to report on, then calls BuildReportData
        /// with them.
        /// </summary>
        private void LoadReportTables()
        {
            try
            {
                List<string> tableNames;
                SqlDataReader reader = null;
                SPOnlineReporter.DatabaseSettings settingsXML = new SPOnlineReporter.DatabaseSettings();
                string strAppFolderPathcommon = Common.getLogFOlder();
                // The settings file is ServerSettings.XML inside a fixed settings folder under the
                // folder returned by Common.getLogFOlder.
                string sqlsettingsfileName = string.Format("{0}\\{1}\\{2}.XML", strAppFolderPathcommon, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                string DBServerName = string.Empty;
                string DBUserName = string.Empty;
                string DBPassword = string.Empty;
                short UseWindowsAuthentication = 0;
                // The ref arguments receive the server, credentials, authentication flag and the
                // DatabaseType field, which chooses between the two branches below.
                settingsXML.GetSqlServerSettingsFromXML(sqlsettingsfileName, ref UseWindowsAuthentication, ref DBServerName, ref DBUserName, ref DBPassword, ref DatabaseType, taskDetails.TenantName);

                if (DatabaseType == (short)DataSource.SqlServer)
                {
                    SqlConnection sqlConnection = null; OleDbConnection oleConnection = null; SQLiteConnection sqLiteConnection = null;
                    string databasename = Common.GetReportDataBaseName(taskDetails.TenantName, "");
                    // Only an open sqlConnection is used afterwards. If the call fails or returns
                    // a closed connection, selectedWorkloads is not replaced.
                    if (Common.OpenSQLConnection(DBServerName, DBUserName, DBPassword, UseWindowsAuthentication, databasename, out sqlConnection, out oleConnection, out sqLiteConnection, 1, "", ""))
                    {
                        if (sqlConnection != null && sqlConnection.State == ConnectionState.Open)
                        {
                            // Lists each table that has a column named Workload, sorted by table
                            // name.
                            SqlCommand getDataTablesCmd = new SqlCommand("select TABLE_NAME from INFORMATION_SCHEMA.COLUMNS where COLUMN_NAME = 'Workload' order by TABLE_NAME", sqlConnection);
                            reader = getDataTablesCmd.ExecuteReader();
                            // The command is disposed straight after ExecuteReader, and the reader
                            // is read afterwards.
                            getDataTablesCmd.Dispose();

                            selectedWorkloads = new List<string>();
                            // These three report names read from a single fixed table and call
                            // LoadGraphUsers, so the rows returned by the reader are not used.
                            if (taskDetails.ReportName == "AuditsiteAdministration4" || taskDetails.ReportName == "AuditsiteAdministration5" || taskDetails.ReportName == "AuditsiteAdministration6")
                            {
                                selectedWorkloads.Add("SharePointtbl");
                                LoadGraphUsers();
                            }
                            else
                            {
                                if (reader.HasRows)
                                {
                                    while (reader.Read())
                                    {
                                        selectedWorkloads.Add(reader[0].ToString());
                                    }
                                }
                            }
                        }
                    }

                }
                else
                {
                    // Every DatabaseType other than SqlServer takes this SQLite path.
                    SqlConnection sqlConnection = null; OleDbConnection oleConnection = null; SQLiteConnection sqLiteConnection = null;
                    string procedurename = "GetAllValues2";

                    // The file sits under the DB\AuditDB folder of the common folder. For tenant
                    // "t1", for example, the name is "GetAllValues2_t1.sqlite".
                    string sqliteFile = string.Format("{0}\\{1}\\{2}\\{3}_{4}.sqlite", strAppFolderPathcommon, "DB", "AuditDB", procedurename, taskDetails.TenantName);


                    if (Common.OpenSQLConnection("", "", "", 0, "", out sqlConnection, out oleConnection, out sqLiteConnection, 2, "CreateAuditReportTables", sqliteFile))
                    {
                        if (sqLiteConnection != null && sqLiteConnection.State == ConnectionState.Open)
                        {
                            // Unlike the SQL Server branch, this takes every table in the file
                            // with no Workload filter.
                            tableNames = Common.GetAllTableNamesinDB(sqlConnection, oleConnection, sqLiteConnection, 2);
                            if (taskDetails.ReportName == "AuditsiteAdministration4" || taskDetails.ReportName == "AuditsiteAdministration5" || taskDetails.ReportName == "AuditsiteAdministration6")
                            {
                                tableNames.Clear();
                                tableNames.Add("SharePointtbl");
                                LoadGraphUsers();
                            }
                            // ToList copies the names, so selectedWorkloads doesn't share the list
                            // object with tableNames.
                            selectedWorkloads = tableNames.ToList();

                        }
                    }
                }
                // This call runs even when no connection opened, and then uses whatever
                // selectedWorkloads already held.
                BuildReportData(taskDetails, selectedWorkloads);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "otherreportsgenerate", ex.Message);
            }
        }


        /// <summary>
        /// Report worker completed event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnReportWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

            try
            {
                // Stops the stopwatch and refresh timer before stamping completionTime in
                // invariant "MM/dd/yyyy HH:mm:ss" form. It writes "Report Complete" without
                // reading e, so a worker error or cancellation is recorded the same way.
                reportStopwatch.Stop();
                refreshTimer.Stop();
                completionTime = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);

                Valuestore.AuditDataCollectionStarted = false;
                string status = "Report Complete";
                WriteTaskHistory(status);
                // Closing comes last so that the history entry is written first.
                Close();

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "bgWorker_RunWorkerCompleted", ex.Message);
            }
        }


        private void OnReportProgressChanged(object sender, ProgressChangedEventArgs e)
        {

        }

        private void OnFormLoad(object sender, EventArgs e)
        {
            try
            {
                try
                {
                    // When CheckEval fails, the form closes and no settings are loaded, no timers
                    // started and no work begun.
                    if (CheckEval(false, "Audit and Compliance Reports", "3.2") == false)
                    {
                        this.Close();
                    }
                    else
                    {
                        if (Valuestore.AuditEvalLimit != 0)
                        {
                            isEvaluationLimited = true;
                        }
                        else
                        {
                            isEvaluationLimited = false;
                        }

                        // LoadTenantSettings matches rows against taskDetails.TenantName, so
                        // LoadTaskDetails must run first. autoRefresh gets LoadTenantSettings'
                        // result, which is true when the settings file held any rows.
                        taskDetails = LoadTaskDetails();
                        autoRefresh = LoadTenantSettings();
                        reportStopwatch.Start();
                        refreshTimer.Start();
                        // Only the exact category text "Event query report" takes the event query
                        // path. Every other category runs on reportWorker.
                        if (taskDetails.ReportCategoryHeader == "Event query report")
                        {
                            RunEventQueryReportAsync();
                        }
                        else
                        {
                            reportWorker.RunWorkerAsync();
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("taskrunner", "taskrunner_load", ex.Message);
                }
            }
            catch (Exception ex)
            {
                // This outer catch only sees exceptions thrown by the inner catch's own logging.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "DataCollectorTaskRunner_Load", ex.Message);

            }
        }


        /// <summary>
        /// Performs the same completion sequence as OnReportWorkerCompleted: stop the timers, stamp
        /// the time, clear the flag, write history, close the form.
        /// </summary>
        private void FinishAuditRun()
        {
            try
            {
                reportStopwatch.Stop();
                refreshTimer.Stop();
                completionTime = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                Valuestore.AuditDataCollectionStarted = false;
                string status = "Report Complete";
                WriteTaskHistory(status);
                Close();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "AuditCompleted", ex.Message);
            }
        }
        #region ConfigurationDetails

        /// <summary>
        /// Loads the tenant settings and stored credentials
        /// </summary>
        private bool LoadTenantSettings()
        {
            // The @ prefix lets the keyword return serve as a variable name.
            bool @return = false;
            try
            {

                string filename = String.Empty;
                DataSet xmldataset = new System.Data.DataSet();
                DataTable dtPath = new System.Data.DataTable("tblExchServerSettings");
                DataColumn taskid = new DataColumn("TenantName");
                dtPath.Columns.Add(taskid);
                taskid = new DataColumn("UserName");
                dtPath.Columns.Add(taskid);
                taskid = new DataColumn("URL");
                dtPath.Columns.Add(taskid);
                taskid = new DataColumn("CredValues");
                dtPath.Columns.Add(taskid);
                taskid = new DataColumn("Description");
                dtPath.Columns.Add(taskid);

                if (string.IsNullOrEmpty(filename))
                {
                    // The file name is empty at this point, so the settings path comes from
                    // Common.ApplicationPath.
                    filename = Common.ApplicationPath("ServerSettings.XML");
                }
                if (File.Exists(filename))
                {
                    xmldataset.ReadXml(filename);
                    // The table read from the XML replaces the one built above. It is null when
                    // the file has no tblExchServerSettings table.
                    dtPath = xmldataset.Tables["tblExchServerSettings"];
                    if (dtPath != null)
                    {
                        if (dtPath.Rows.Count > 0)
                        {
                            DataTable dt = new DataTable();
                            dt.Columns.Add("TenantName");
                            dt.Columns.Add("UserName");
                            dt.Columns.Add("Description");
                            dt.Columns.Add("Authentication");
                            dt.Columns.Add("TenantId");
                            dt.Columns.Add("ApplicationId");
                            dt.Columns.Add("RedirectUrl");

                            foreach (DataRow dr in dtPath.Rows)
                            {

                                // The match is exact and case-sensitive. If several rows match,
                                // each one overwrites the Valuestore values, so the last matching
                                // row wins.
                                if (dr["TenantName"].ToString() == taskDetails.TenantName)
                                {

                                    // Valuestore.DBType chooses the branch. A row whose DBType is
                                    // neither Access, SqlServer nor Sqlite changes nothing.
                                    if (Valuestore.DBType == (short)DataSource.Access)
                                    {
                                        DataRow drnew = dt.NewRow();
                                        drnew["TenantName"] = dr["TenantName"].ToString();
                                        drnew["UserName"] = dr["UserName"].ToString();
                                        drnew["Description"] = dr["Description"].ToString();
                                        drnew["Authentication"] = "Single Factor Authentication";
                                        drnew["TenantId"] = string.Empty;
                                        drnew["ApplicationId"] = string.Empty;
                                        drnew["RedirectUrl"] = string.Empty;

                                        // An older file may lack these columns. Reading a missing
                                        // column throws, so the remaining assignments are skipped
                                        // and the defaults above stay. For example, a row with
                                        // Authentication but no TenantId keeps its Authentication
                                        // value and gets empty strings for the rest.
                                        try
                                        {
                                            drnew["Authentication"] = dr["Authentication"].ToString();
                                            drnew["TenantId"] = dr["TenantId"].ToString();
                                            drnew["ApplicationId"] = dr["ApplicationId"].ToString();
                                            drnew["RedirectUrl"] = dr["RedirectUrl"].ToString();
                                        }
                                        catch
                                        {

                                        }
                                        Valuestore.TenantId = drnew["TenantId"].ToString();
                                        Valuestore.ApplicationId = drnew["ApplicationId"].ToString();
                                        Valuestore.RedirectUrl = drnew["RedirectUrl"].ToString();


                                        // MFA is turned on only by this exact text. Any other
                                        // value, including different letter case, leaves it off.
                                        if (drnew["Authentication"].ToString() == "Multi Factor Authentication")
                                        {
                                            Valuestore.UseMFA = true;
                                        }
                                        else
                                        {
                                            Valuestore.UseMFA = false;
                                        }
                                        dt.Rows.Add(drnew);
                                        dt.AcceptChanges();
                                    }
                                    else if (Valuestore.DBType == (short)DataSource.SqlServer || Valuestore.DBType == (short)DataSource.Sqlite)
                                    {
                                        Valuestore.UserName = dr["UserName"].ToString();
                                        Valuestore.TenantName = dr["TenantName"].ToString();
                                        Valuestore.Url = dr["URL"].ToString();
                                        string authenticationtype = "Single Factor Authentication";
                                        // Here the Valuestore tenant, application and redirect
                                        // values are set only inside the try. If the
                                        // Authentication column is missing, they keep whatever
                                        // values they held before.
                                        try
                                        {
                                            authenticationtype = dr["Authentication"].ToString();
                                            Valuestore.TenantId = dr["TenantId"].ToString();
                                            Valuestore.ApplicationId = dr["ApplicationId"].ToString();
                                            Valuestore.RedirectUrl = dr["RedirectUrl"].ToString();
                                        }
                                        catch
                                        {

                                        }
                                        if (authenticationtype == "Multi Factor Authentication")
                                        {
                                            Valuestore.UseMFA = true;
                                        }
                                        else
                                        {
                                            Valuestore.UseMFA = false;
                                        }
                                        if (!string.IsNullOrEmpty(Valuestore.UserName))
                                        {
                                            if (ProfileManagerBase.IsProfileExist(Valuestore.UserName))
                                            {
                                                // The password is copied into Valuestore, then
                                                // cleared on the credential object.
                                                NetworkCredential nCred = (NetworkCredential)ProfileManagerBase.GetNetworkCredentials(Valuestore.UserName);
                                                Valuestore.Password = nCred.Password;
                                                nCred.Password = null;

                                            }
                                            else
                                            {
                                                Valuestore.Password = string.Empty;
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GetTenantDetails", "Stored profile for the username '" + Valuestore.UserName + "' not available.");
                                            }
                                        }
                                        else
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GetTenantDetails", "No Stored profile for the username '" + Valuestore.UserName + "' is not available.");

                                        }
                                    }
                                }
                            }
                            // The result is true whenever the table has rows, even if no row
                            // matched the tenant. It is false when the file or table is missing,
                            // the table is empty, or an error occurs.
                            @return = true;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("TaskRunnerFOrm", "ServiceTenantCredentials", ex.Message);
            }
            return @return;

        }




        /// <summary>
        /// find whether the task is an audit report or SPOnlinereporter task
        /// </summary>
        private void FindTaskType()
        {
            // Sets reportFolderName to "SPOnlineReporter" when a folder named after taskName
            // exists under the shared documents task-settings path, and to "AuditReports"
            // otherwise. Directory.Exists returns false for a bad path instead of throwing, so
            // that case also gives "AuditReports".
            string procedureName = "FindTaskType";
            try
            {
                string directoryPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "SPOnlineReporter", taskName);
                if (Directory.Exists(directoryPath))
                {
                    reportFolderName = "SPOnlineReporter";
                }
                else
                {
                    reportFolderName = "AuditReports";
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, procedureName, ex.Message);

            }
        }
        #endregion
    }
}

/*
 * Helpers for one partial Sample class that turn values into SQL-ready form, copy the rows of
 * reportTable into an OLE DB or SQLite table, and work out date ranges from option phrases such as
 * "last week". InsertIntoMdb and InsertIntoSqlite build one INSERT per row with the same column
 * list. Each row's values pass through ToParameterValue and are bound as parameters, so they are
 * never pasted into the SQL. GetDateRange returns midnight timestamps formatted as MM/dd/yyyy
 * HH:mm:ss, two of them joined by " to " for spans. GetDateRangeMap parses those strings back,
 * moves the end to 23:59:59, and returns the span as a single dictionary entry. The file also
 * holds shared static status fields and plain data classes for user, service and non-owner
 * permission details.
 */
using ExchangeMailExtractor;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Graph;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.UserProfiles;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Windows.Forms;
using System.Data.SqlTypes;
using System.Net.Http.Headers;
using MailSuite.Support;

namespace NormeBex
{
    public partial class Sample
    {
        /// <summary>
        /// These static fields belong to the type, not to an instance, so every Sample object reads
        /// and writes the same copies.
        /// </summary>
        public static int sessionIndex = 1;

        /// <summary>
        /// Set once, when the type is first initialised, and not refreshed on each use, so it keeps
        /// that first moment unless code assigns it again.
        /// </summary>
        public static DateTime dateCollectionTime = DateTime.Now;

        private static String exportFolderPath = String.Empty;

        private static String savedUserName = String.Empty;

        private static bool isExporting = false;

        private static String outputPath = String.Empty;

        private static String logFilePath = String.Empty;

        public static String taskStatus = String.Empty;

        public static String taskStatusAdditional = String.Empty;

        public static int itmNumber = 0;

        public static bool emptypanelgrid = false;

        /// <summary>
        /// Returns value in a form for a SQL literal of the .NET type named by Type. Numbers and
        /// booleans come back as parsed values. Dates, floats and some other types come back as
        /// strings, quoted for TimeSpan, Byte, Guid, byte arrays and text. A null input gives the
        /// matching SqlTypes Null, except for TimeSpan.
        /// </summary>
        private object ConvertValueToDbType(object value, string Type)
        {
            object result = null;
            try
            {
                // Doubles every single quote before any type handling, so the text branches get
                // the escaped string; for example O'Neil becomes O''Neil. A null value skips this
                // step.
                if (value != null)
                {
                    if (value.ToString().Contains("'"))
                        value = value.ToString().Replace("'", "''");
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(Sample.ModuleName, "convertvaluetodbtype_singlequote", ex.Message);
            }
            // result starts as the escaped input. If a parse below throws, the catch returns this
            // value unconverted.
            result = value;
            try
            {
                // Type is compared exactly and case-sensitively with full .NET type names. Any
                // other name, including null, falls through to the default text branch.
                switch (Type)
                {
                    case "System.Int64":
                        // A null value becomes SqlInt64.Null rather than DBNull.Value, and the
                        // other branches do the same with their own SqlTypes.
                        if (value == null)
                            result = System.Data.SqlTypes.SqlInt64.Null;
                        else
                        {
                            // Both commas and dots are stripped before the integer parse, so
                            // "1,234" becomes 1234. Text that still isn't a whole number throws,
                            // and the catch returns the escaped input.
                            if (value.ToString().Contains(","))
                                value = value.ToString().Replace(",", "");
                            if (value.ToString().Contains("."))
                                value = value.ToString().Replace(".", "");
                            result = Int64.Parse(value.ToString());
                        }
                        break;

                    case "System.Byte[]":
                        if (value == null)
                            result = System.Data.SqlTypes.SqlBytes.Null;
                        else
                        {
                            // The value is encoded as ASCII bytes and then written as a quoted hex
                            // string. For example, "AB" gives the bytes 0x41 0x42, which become
                            // '4142'.
                            result = System.Text.Encoding.ASCII.GetBytes(value.ToString());
                            result = string.Format("'{0}'", BitConverter.ToString((byte[])result).Replace("-", ""));
                        }
                        break;

                    case "System.Boolean":
                        if (value == null)
                            result = System.Data.SqlTypes.SqlBoolean.Null;
                        else
                        {
                            // The checks are case-insensitive. yes and 1 map to true, and no and 0
                            // map to false. Anything else goes to Boolean.Parse, which accepts
                            // only true or false, in any case.
                            if (value.ToString().ToLower() == "yes")
                                value = "true";
                            if (value.ToString().ToLower() == "no")
                                value = "false";
                            if (value.ToString().ToLower() == "1")
                                value = "true";
                            if (value.ToString().ToLower() == "0")
                                value = "false";
                            result = Boolean.Parse(value.ToString());
                        }
                        break;


                    case "System.DateTime":
                        if (value != null)
                        {
                            // Parsed with the invariant culture and returned as unquoted
                            // yyyy-MM-dd HH:mm:ss text. The assignment to value after it has no
                            // effect on result.
                            result = Convert.ToDateTime(value, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                            value = string.Format("{0}", result);
                        }
                        else
                        {
                            result = System.Data.SqlTypes.SqlDateTime.Null;
                        }
                        break;

                    case "System.DateTimeOffset":
                        if (value == null)
                            result = System.Data.SqlTypes.SqlDateTime.Null;
                        else
                        {
                            // A DateTimeOffset is read through Convert.ToDateTime, and its result
                            // is formatted just like a plain DateTime.
                            result = Convert.ToDateTime(value, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                            value = string.Format("{0}", result);
                        }
                        break;

                    case "System.Decimal":
                        if (value == null)
                            result = System.Data.SqlTypes.SqlDecimal.Null;
                        else
                        {
                            // Commas are removed as thousands separators, and the invariant parse
                            // reads the dot as the decimal point, so "1,234.50" gives 1234.50.
                            if (value.ToString().Contains(","))
                                value = value.ToString().Replace(",", "");
                            result = decimal.Parse(value.ToString(), CultureInfo.InvariantCulture);
                        }
                        break;

                    case "System.Double":
                        if (value == null)
                            result = System.Data.SqlTypes.SqlDouble.Null;
                        else
                        {
                            // The same handling as the decimal branch, but it yields a double.
                            if (value.ToString().Contains(","))
                                value = value.ToString().Replace(",", "");
                            result = double.Parse(value.ToString(), CultureInfo.InvariantCulture);
                        }
                        break;

                    case "System.Int32":
                        if (value == null)
                            result = System.Data.SqlTypes.SqlInt32.Null;
                        else
                        {
                            // The same stripping as Int64. A number outside the Int32 range throws
                            // OverflowException, which lands in the catch.
                            if (value.ToString().Contains(","))
                                value = value.ToString().Replace(",", "");
                            if (value.ToString().Contains("."))
                                value = value.ToString().Replace(".", "");
                            result = Int32.Parse(value.ToString());
                        }
                        break;


                    case "System.Single":
                        if (value == null)
                            result = System.Data.SqlTypes.SqlSingle.Null;
                        else
                        {
                            // Unlike the decimal and double branches, this parse uses the current
                            // culture, and the number is returned as unquoted text.
                            result = float.Parse(value.ToString());
                            result = string.Format("{0}", result);
                        }
                        break;

                    case "System.Int16":
                        if (value == null)
                            result = System.Data.SqlTypes.SqlInt16.Null;
                        else
                        {
                            if (value.ToString().Contains(","))
                                value = value.ToString().Replace(",", "");
                            if (value.ToString().Contains("."))
                                value = value.ToString().Replace(".", "");
                            // Only values from -32768 to 32767 parse here. Anything larger throws
                            // and returns the escaped input unconverted.
                            result = Int16.Parse(value.ToString());
                        }
                        break;

                    case "System.TimeSpan":
                        // A null TimeSpan becomes TimeSpan.Zero, an actual value, and not a SQL
                        // null.
                        if (value == null)
                            result = TimeSpan.Zero;
                        else
                        {
                            // The parsed span is re-printed in its standard form and wrapped in
                            // single quotes.
                            result = TimeSpan.Parse(value.ToString());
                            result = string.Format("'{0}'", result);
                        }
                        break;

                    case "System.Byte":
                        if (value == null)
                            result = System.Data.SqlTypes.SqlByte.Null;
                        else
                        {
                            // The value must be 0 to 255 to parse, and is then returned quoted as
                            // text.
                            result = Byte.Parse(value.ToString());
                            result = string.Format("'{0}'", result);
                        }
                        break;

                    case "System.Guid":
                        if (value == null)
                            result = System.Data.SqlTypes.SqlGuid.Null;
                        else
                        {
                            // Guid.Parse accepts several layouts. Formatting the parsed Guid gives
                            // the hyphenated lowercase form, which is then quoted.
                            result = Guid.Parse(value.ToString());
                            result = string.Format("'{0}'", result);
                        }
                        break;


                    default:
                        if (value == null)
                            result = System.Data.SqlTypes.SqlString.Null;
                        else
                        {
                            // Text is wrapped in single quotes after the earlier escaping, so
                            // O'Neil is returned as 'O''Neil'.
                            result = value;
                            result = string.Format("'{0}'", result);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("sample", "ConvertValueToDbType", ex.Message);
                return result;
            }
            return result;
        }

        /// <summary>
        /// Normalises a cell value before it is bound as an INSERT parameter. Null, DBNull, and any
        /// value whose string form is empty all become DBNull.Value, so an empty text cell is
        /// stored as NULL.
        /// </summary>
        private static object ToParameterValue(object value)
        {
            if (value == null || value == DBNull.Value || value.ToString() == "")
                return DBNull.Value;
            if (value is DateTime)
                return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            // The DateTime property keeps the clock time as it was recorded and drops the offset.
            if (value is DateTimeOffset)
                return ((DateTimeOffset)value).DateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            if (value is TimeSpan || value is Guid)
                return value.ToString();
            // Any other value is passed on unchanged, and the provider maps its type.
            return value;
        }

        /// <summary>
        /// Writes every row of reportTable into TableName with one parameterised INSERT per row. A
        /// row that fails is logged and skipped, so the remaining rows are still written.
        /// </summary>
        private void InsertIntoMdb(OleDbConnection oledbConn, String TableName)
        {
            foreach (DataRow item in reportTable.Rows)
            {
                try
                {
                    StringBuilder sbInsert = new StringBuilder();
                    // The table name is put inside square brackets, so names with spaces still
                    // work in the INSERT.
                    sbInsert.Append(string.Format("INSERT INTO [{0}] ", TableName));
                    sbInsert.Append("(");
                    foreach (DataColumn col in reportTable.Columns)
                    {
                        try
                        {
                            sbInsert.Append(string.Format("[{0}], ", col.ColumnName));
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("TempTaskRunner", "PerformSelectedOperation_Update", ex.Message);
                        }
                    }
                    // This removes only the comma of the last ", " and leaves its space. For
                    // columns A and B, "[A], [B], " becomes "[A], [B] ", which is still valid SQL
                    // once ")" is added.
                    sbInsert.Remove(sbInsert.Length - 2, 1).ToString();
                    sbInsert.Append(")");
                    sbInsert.Append(" VALUES (");
                    List<object> values = new List<object>();
                    // Placeholders and values are added in the same column order. OLE DB binds "?"
                    // parameters by position, so the two lists must stay aligned.
                    foreach (DataColumn col in reportTable.Columns)
                    {
                        sbInsert.Append("?, ");
                        values.Add(ToParameterValue(item[col.ColumnName]));
                    }
                    sbInsert.Remove(sbInsert.Length - 2, 1).ToString();
                    var insertValuesSQL = sbInsert.Append(")").ToString();

                    // Collapses doubled brackets across the whole statement. A column already
                    // named [Date] is wrapped as [[Date]] above, and this turns it back into
                    // [Date].
                    if (insertValuesSQL.ToLower().Contains("[["))
                    {
                        insertValuesSQL = insertValuesSQL.Replace("[[", "[");
                    }
                    if (insertValuesSQL.ToLower().Contains("]]"))
                    {
                        insertValuesSQL = insertValuesSQL.Replace("]]", "]");
                    }

                    // The command runs on the caller's connection, which must already be open.
                    // Each row is executed by itself.
                    using (OleDbCommand cmd = new OleDbCommand(insertValuesSQL, oledbConn))
                    {
                        foreach (object value in values)
                            cmd.Parameters.AddWithValue("?", value);
                        var rowsAffected = cmd.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("sample", "loadinmdb", ex.Message);
                }
            }
        }


        /// <summary>
        /// Maps a phrase, in any case, to midnight timestamps in the MM/dd/yyyy HH:mm:ss pattern.
        /// It returns a single time for today and yesterday, and "start to end" for spans.
        /// GetDateRangeMap relies on this output shape.
        /// </summary>
        public string GetDateRange(string condition)
        {
            string value = string.Empty;
            try
            {
                // A null condition throws here. The exception is logged, and the method returns an
                // empty string.
                switch (condition.ToLower())
                {
                    case "yesterday":
                        // The day before today, taken at midnight.
                        DateTime aDayBefore = DateTime.Now.AddDays(-1);
                        aDayBefore = aDayBefore.Date;
                        value = aDayBefore.ToString("MM/dd/yyyy HH:mm:ss");
                        break;
                    case "today":
                        DateTime today1 = DateTime.Now;
                        today1 = today1.Date;
                        value = today1.ToString("MM/dd/yyyy HH:mm:ss");
                        break;
                    case "in the last 7 days":
                        // This runs from midnight seven days ago to midnight today. For example, a
                        // run on a Wednesday gives the previous Wednesday to this Wednesday.
                        DateTime aWeekBefore = DateTime.Now.AddDays(-7);
                        DateTime ifin = DateTime.Now;
                        string rangeIn = @"{0} to {1}";
                        aWeekBefore = aWeekBefore.Date;
                        string tmpIn = aWeekBefore.ToString("MM/dd/yyyy HH:mm:ss");
                        ifin = ifin.Date;
                        value = string.Format(rangeIn, tmpIn.ToString(), ifin.ToString("MM/dd/yyyy HH:mm:ss"));
                        break;
                    case "last week":
                        // The loop steps back to the latest Sunday, which is today if today is a
                        // Sunday. The range is then the full week before it, Sunday to Saturday.
                        // Run on a Wednesday, it goes from ten days ago to four days ago.
                        System.DayOfWeek lastSunday1 = System.DayOfWeek.Sunday;
                        DateTime lastSunday = DateTime.Today;
                        while (lastSunday.DayOfWeek != lastSunday1)
                            lastSunday = lastSunday.AddDays(-1);
                        DateTime endDate = lastSunday.AddDays(-7);
                        DateTime startDate = lastSunday.AddDays(-1);
                        string range = @"{0} to {1}";
                        endDate = endDate.Date;
                        startDate = startDate.Date;
                        value = string.Format(range, endDate.ToString("MM/dd/yyyy HH:mm:ss"), startDate.ToString("MM/dd/yyyy HH:mm:ss"));
                        break;
                    case "this week":
                        // From the latest Sunday through the Saturday six days later, so it can
                        // include days that have not come yet.
                        System.DayOfWeek lastSunday2 = System.DayOfWeek.Sunday;
                        DateTime lastSunday3 = DateTime.Today;
                        while (lastSunday3.DayOfWeek != lastSunday2)
                            lastSunday3 = lastSunday3.AddDays(-1);
                        DateTime startThisWeek = lastSunday3;
                        DateTime endThisWeek = lastSunday3.AddDays(6);
                        string rangeThisWeek = @"{0} to {1}";
                        startThisWeek = startThisWeek.Date;
                        string tmpStartThisWeek = startThisWeek.ToString("MM/dd/yyyy HH:mm:ss");
                        endThisWeek = endThisWeek.Date;
                        value = string.Format(rangeThisWeek, tmpStartThisWeek.ToString(), endThisWeek.ToString("MM/dd/yyyy HH:mm:ss"));
                        break;
                    case "last month":
                        // The first to the last day of the previous calendar month. Run in
                        // January, this gives 1 December to 31 December of the year before,
                        // because AddMonths handles the year change.
                        DateTime lastMonthDate = DateTime.Now.AddMonths(-1);
                        DateTime first = new DateTime(lastMonthDate.Year, lastMonthDate.Month, 1);
                        DateTime last = new DateTime(lastMonthDate.Year, lastMonthDate.Month, DateTime.DaysInMonth(lastMonthDate.Year, lastMonthDate.Month));
                        string range1 = @"{0} to {1}";
                        first = first.Date;
                        string tmplfirst = first.ToString("MM/dd/yyyy HH:mm:ss");
                        last = last.Date;
                        value = string.Format(range1, tmplfirst.ToString(), last.ToString("MM/dd/yyyy HH:mm:ss"));
                        break;
                    case "this month":
                        // The whole current month, from the 1st to its last day, including future
                        // days.
                        DateTime first1 = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                        DateTime last1 = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month));
                        string range2 = @"{0} to {1}";
                        first1 = first1.Date;
                        string tmpfirst = first1.ToString("MM/dd/yyyy HH:mm:ss");
                        last1 = last1.Date;
                        value = string.Format(range2, tmpfirst.ToString(), last1.ToString("MM/dd/yyyy HH:mm:ss"));
                        break;
                    case "last 3 months":
                        // The three whole months before this one: run in May, this gives 1
                        // February to 30 April.
                        DateTime first3 = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                        value = string.Format(@"{0} to {1}", first3.AddMonths(-3).ToString("MM/dd/yyyy HH:mm:ss"), first3.AddDays(-1).ToString("MM/dd/yyyy HH:mm:ss"));
                        break;
                    case "last 6 months":
                        // The six whole months before the current one. Run in May, this gives 1
                        // November to 30 April.
                        DateTime first6 = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                        value = string.Format(@"{0} to {1}", first6.AddMonths(-6).ToString("MM/dd/yyyy HH:mm:ss"), first6.AddDays(-1).ToString("MM/dd/yyyy HH:mm:ss"));
                        break;
                    default:
                        // Any other phrase, including "last 7 days", returns only the current
                        // moment in the current culture's default format, with no " to " part.
                        DateTime d = DateTime.Now;
                        value = d.ToString();
                        break;
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(Sample.ModuleName, "GetDateRange", ex.Message);
            }
            return value;
        }

        /// <summary>
        /// Works like InsertIntoMdb, but uses SQLite named parameters. A row that fails is logged
        /// and skipped, so the remaining rows are still written.
        /// </summary>
        private void InsertIntoSqlite(SQLiteConnection sqliteConn, String TableName)
        {
            foreach (DataRow item in reportTable.Rows)
            {
                try
                {
                    StringBuilder sbInsert = new StringBuilder();
                    sbInsert.Append(string.Format("INSERT INTO [{0}] ", TableName));
                    sbInsert.Append("(");
                    foreach (DataColumn col in reportTable.Columns)
                    {
                        try
                        {
                            sbInsert.Append(string.Format("[{0}], ", col.ColumnName));
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("TempTaskRunner", "PerformSelectedOperation_Update", ex.Message);
                        }
                    }
                    sbInsert.Remove(sbInsert.Length - 2, 1).ToString();
                    sbInsert.Append(")");
                    sbInsert.Append(" VALUES (");
                    List<object> values = new List<object>();
                    foreach (DataColumn col in reportTable.Columns)
                    {
                        // Each placeholder is named from the current count of values, so the
                        // columns get @p0, @p1 and so on. The number in each name matches the
                        // index of its value.
                        sbInsert.Append(string.Format("@p{0}, ", values.Count));
                        values.Add(ToParameterValue(item[col.ColumnName]));
                    }
                    sbInsert.Remove(sbInsert.Length - 2, 1).ToString();
                    var insertValuesSQL = sbInsert.Append(")").ToString();
                    if (insertValuesSQL.ToLower().Contains("[["))
                    {
                        insertValuesSQL = insertValuesSQL.Replace("[[", "[");
                    }
                    if (insertValuesSQL.ToLower().Contains("]]"))
                    {
                        insertValuesSQL = insertValuesSQL.Replace("]]", "]");
                    }
                    using (SQLiteCommand cmd = new SQLiteCommand(insertValuesSQL, sqliteConn))
                    {
                        // Each parameter is bound by the same @p name that was written into the
                        // SQL, so it matches its column by name rather than by order of addition.
                        for (int i = 0; i < values.Count; i++)
                            cmd.Parameters.AddWithValue(string.Format("@p{0}", i), values[i]);
                        var rowsAffected = cmd.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("sample", "loadinmdb", ex.Message);
                }
            }
        }

        #region USERPERMISSIONS
        private System.Data.DataTable rolePermissionsTable = new System.Data.DataTable();


        /// <summary>
        /// Holds one user's profile and licence details as strings. The per-service entries are
        /// kept in the ServiceInformation list, which is null until it is assigned.
        /// </summary>
        public class UsersInformation
        {
            public string DisplayName { get; set; }
            public string ObjectId { get; set; }
            public string FirstName { get; set; }
            public string LastName { get; set; }
            public string EmailAddress { get; set; }
            public string MobilePhone { get; set; }
            public string Fax { get; set; }
            public string Office { get; set; }
            public string Department { get; set; }
            public string StreetAddress { get; set; }
            public string PostalCode { get; set; }
            public string City { get; set; }
            public string State { get; set; }
            public string Country { get; set; }
            public string BlackberryUser { get; set; }
            public string AccountSKUId { get; set; }
            public string Licensed { get; set; }
            public List<ServiceDetails> ServiceInformation { get; set; }
            public string UsageLocation { get; set; }
        }

        /// <summary>
        /// One service entry of a user, with its name, type, status, licence SKU and target class.
        /// </summary>
        public class ServiceDetails
        {
            public string ServiceName { get; set; }
            public string ServiceType { get; set; }
            public string ServiceStatus { get; set; }
            public string AccountSKUId { get; set; }
            public string TargetClass { get; set; }
        }

        private List<UsersInformation> users = new List<UsersInformation>();

        private string pendingMessage = string.Empty;

        /// <summary>
        /// Turns a date option into a dictionary with one entry. The key is the start time and the
        /// value is a one-element array holding the end time, set to 23:59:59 on the last day. Both
        /// are written with DateTime.ToString in the current culture. An unknown option gives an
        /// empty dictionary, and a null option throws inside the try, is logged, and also gives an
        /// empty dictionary.
        /// </summary>
        private Dictionary<string, string[]> GetDateRangeMap(string _dateOption)
        {
            Dictionary<string, string[]> keyvalues = new Dictionary<string, string[]>();
            try
            {
                DateTime startDate;
                DateTime endDate;
                if (_dateOption.ToLower() == "today")
                {
                    // Today and yesterday cover a single day. The parsed midnight plus 23 hours,
                    // 59 minutes and 59 seconds gives that day's end, for example 00:00:00 to
                    // 23:59:59.
                    startDate = DateTime.Parse(GetDateRange(_dateOption), CultureInfo.InvariantCulture);
                    DateTime e_startDate = startDate.AddHours(23);
                    e_startDate = e_startDate.AddMinutes(59);
                    endDate = e_startDate.AddSeconds(59);
                    keyvalues.Add(startDate.ToString(), new string[] { endDate.ToString() });
                }
                else if (_dateOption.ToLower() == "yesterday")
                {
                    DateTime start = DateTime.Parse(GetDateRange(_dateOption), CultureInfo.InvariantCulture);
                    DateTime sEnd = start.AddHours(23);
                    sEnd = sEnd.AddMinutes(59);
                    DateTime sEnd1 = sEnd.AddSeconds(59);
                    keyvalues.Add(start.ToString(), new string[] { sEnd1.ToString() });
                }
                else if (_dateOption.ToLower() == "last 7 days" || _dateOption.ToLower() == "in the last 7 days")
                {
                    // Both spellings are handled by asking GetDateRange for "in the last 7 days",
                    // because its default branch would not give a range for "last 7 days".
                    string[] s = GetDateRange("in the last 7 days").Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                    DateTime _start = DateTime.Parse(s[0], CultureInfo.InvariantCulture);
                    DateTime _sEnd = DateTime.Parse(s[1], CultureInfo.InvariantCulture);
                    _sEnd = _sEnd.AddHours(23);
                    _sEnd = _sEnd.AddMinutes(59);
                    DateTime _sEnd1 = _sEnd.AddSeconds(59);
                    keyvalues.Add(_start.ToString(), new string[] { _sEnd1.ToString() });
                }
                else if (_dateOption.ToLower() == "this week")
                {
                    // The split on "to" leaves spaces around each part, and DateTime.Parse accepts
                    // them. The parts are read with the invariant culture, which matches the
                    // MM/dd/yyyy order GetDateRange writes. The second part becomes the end day at
                    // 23:59:59.
                    string[] l = GetDateRange(_dateOption).Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                    DateTime _start = DateTime.Parse(l[0], CultureInfo.InvariantCulture);
                    DateTime _sEnd = DateTime.Parse(l[1], CultureInfo.InvariantCulture);
                    _sEnd = _sEnd.AddHours(23);
                    _sEnd = _sEnd.AddMinutes(59);
                    DateTime _sEnd1 = _sEnd.AddSeconds(59);
                    keyvalues.Add(_start.ToString(), new string[] { _sEnd1.ToString() });
                }
                else if (_dateOption.ToLower() == "last week")
                {
                    string[] m = GetDateRange(_dateOption).Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                    DateTime _start = DateTime.Parse(m[0], CultureInfo.InvariantCulture);
                    DateTime _sEnd = DateTime.Parse(m[1], CultureInfo.InvariantCulture);
                    _sEnd = _sEnd.AddHours(23);
                    _sEnd = _sEnd.AddMinutes(59);
                    DateTime _sEnd1 = _sEnd.AddSeconds(59);
                    keyvalues.Add(_start.ToString(), new string[] { _sEnd1.ToString() });
                }
                else if (_dateOption.ToLower() == "this month")
                {
                    string[] n = GetDateRange(_dateOption).Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                    DateTime _start = DateTime.Parse(n[0], CultureInfo.InvariantCulture);
                    DateTime _sEnd = DateTime.Parse(n[1], CultureInfo.InvariantCulture);
                    _sEnd = _sEnd.AddHours(23);
                    _sEnd = _sEnd.AddMinutes(59);
                    DateTime _sEnd1 = _sEnd.AddSeconds(59);
                    keyvalues.Add(_start.ToString(), new string[] { _sEnd1.ToString() });
                }
                else if (_dateOption.ToLower() == "last month")
                {
                    string[] o = GetDateRange(_dateOption).Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                    DateTime _start = DateTime.Parse(o[0], CultureInfo.InvariantCulture);
                    DateTime _sEnd = DateTime.Parse(o[1], CultureInfo.InvariantCulture);
                    _sEnd = _sEnd.AddHours(23);
                    _sEnd = _sEnd.AddMinutes(59);
                    DateTime _sEnd1 = _sEnd.AddSeconds(59);
                    keyvalues.Add(_start.ToString(), new string[] { _sEnd1.ToString() });
                }
                else if (_dateOption.ToLower() == "last 3 months")
                {
                    // For example, run in May, this gives 1 February 00:00:00 as the start and 30
                    // April 23:59:59 as the end.
                    string[] p = GetDateRange(_dateOption).Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                    DateTime _start = DateTime.Parse(p[0], CultureInfo.InvariantCulture);
                    DateTime _sEnd = DateTime.Parse(p[1], CultureInfo.InvariantCulture);
                    _sEnd = _sEnd.AddHours(23);
                    _sEnd = _sEnd.AddMinutes(59);
                    DateTime _sEnd1 = _sEnd.AddSeconds(59);
                    keyvalues.Add(_start.ToString(), new string[] { _sEnd1.ToString() });
                }
                else if (_dateOption.ToLower() == "last 6 months")
                {
                    string[] q = GetDateRange(_dateOption).Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                    DateTime _start = DateTime.Parse(q[0], CultureInfo.InvariantCulture);
                    DateTime _sEnd = DateTime.Parse(q[1], CultureInfo.InvariantCulture);
                    _sEnd = _sEnd.AddHours(23);
                    _sEnd = _sEnd.AddMinutes(59);
                    DateTime _sEnd1 = _sEnd.AddSeconds(59);
                    keyvalues.Add(_start.ToString(), new string[] { _sEnd1.ToString() });
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(Sample.ModuleName, "GetRequiredDate()", ex.Message);
            }
            return keyvalues;
        }

        #endregion

        #region EXCHANGE NON OWNER PERMISSION COLLECTION
        /// <summary>
        /// Holds one mailbox permission holder as a display name and an SMTP address.
        /// </summary>
        public class NonOwnerPermissionsCollection
        {
            public string DisplayName { get; set; }
            public string SmtpAddress { get; set; }
        }
        #endregion
    }
}

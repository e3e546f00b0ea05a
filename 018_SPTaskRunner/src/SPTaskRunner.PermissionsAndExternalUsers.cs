/*
 * Builds report tables from a configured database and passes any non-empty result to ExportReport
 * and EmailReport, as the taskDetails flags select. Each query method gets a connection object
 * plus a numeric database kind: 0 for OleDb, 1 for SQL Server, 2 for SQLite. The kind comes either
 * from GetDatabaseConnection or from reading the XML settings directly, and it decides which
 * ADO.NET classes run the query. FillUsersFromGraph pages through a users endpoint and keeps the
 * users whose principal name contains a marker. It stores them under a new session index and time,
 * then calls FillExternalUser to read that session back and report it. The report methods log
 * exceptions through ErrorLog and return without rethrowing.
 */
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Globalization;
using System.Net.Http;
using System.Web;
using System.Windows.Forms;
using Newtonsoft.Json;
using IxneVio;
using Pelvera.Office.Application.Logging;
using MailSuite.Support.GraphProperties;
using App.Strings;

namespace SPTaskRunner
{
    public partial class SPTaskRunner : Form
    {
        /// <summary>
        /// Reads the session table named by LoadString284 and strips three columns from a copy of
        /// the result. It then exports and/or emails that copy. If the database kind is not 0, 1 or
        /// 2, no query runs, the table stays empty and nothing is reported.
        /// </summary>
        private void RunReportQuery(TaskXmlDetails details)
        {
            try
            {
                var data = new DataTable();
                var SessionTable = StringTable.LoadString284();
                // Starts at 0 but is passed by ref, so GetDatabaseConnection overwrites it with
                // the configured kind before the branch below reads it.
                short dbType = 0;
                var allDetails = GetDatabaseConnection(ref dbType);
                // The table name is spliced in twice between fixed fragments.
                // FillAllListPermission builds its query the same way with another table name.
                var Query = StringTable.LoadStringSelectPrefix() + SessionTable + StringTable.LoadString247() + SessionTable + StringTable.LoadString280();
                if (dbType == 0)
                {
                    // The cast assumes the settings returned an OleDbConnection for kind 0. A
                    // mismatch throws InvalidCastException, which the outer catch logs.
                    var oleDbconn = (OleDbConnection)allDetails;
                    using (var cmd = new OleDbCommand(Query, oleDbconn))
                    {
                        using (var da = new OleDbDataAdapter(cmd))
                        {
                            // DbDataAdapter.Fill opens a closed connection itself and closes it
                            // again afterwards, so the caller does not have to open it.
                            da.Fill(data);
                        }
                    }
                }
                else if (dbType == 1)
                {
                    var sqlDbCon = (SqlConnection)allDetails;
                    using (var cmd = new SqlCommand(Query, sqlDbCon))
                    {
                        using (var da = new SqlDataAdapter(cmd))
                        {
                            da.Fill(data);
                        }
                    }
                }
                else if (dbType == 2)
                {
                    var sqliteCon = (SQLiteConnection)allDetails;
                    using (var cmd = new SQLiteCommand(Query, sqliteCon))
                    {
                        using (var da = new SQLiteDataAdapter(cmd))
                        {
                            da.Fill(data);
                        }
                    }
                }
                // An empty result ends the method silently, with no export and no email.
                if (data.Rows.Count > 0)
                {
                    // Columns are removed from a copy, so the fetched table keeps its full schema.
                    var newData = data.Copy();
                    newData.Columns.RemoveColumns(new string[]{
                        StringTable.LoadString217(),
                        StringTable.LoadStringIdColumn(),
                        StringTable.LoadString257()
                    });
                    // The flags come from the taskDetails field, not the details argument. When
                    // both are set, the same table is exported first and emailed second.
                    if (taskDetails.ExportChecked)
                    {
                        ExportReport(newData);
                    }
                    if (taskDetails.EmailChecked)
                    {
                        EmailReport(newData);
                    }
                }
            }
            catch (Exception exc)
            {
                // Only the exception message is logged, under the LoadString285 source text. The
                // stack trace is not kept.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, StringTable.LoadString285(), exc.Message);
            }
        }

        /// <summary>
        /// Follows the same fetch, trim and report path as RunReportQuery, but reads the
        /// LoadString279 table and logs under a different text. It is public, so it can be called
        /// from outside the form.
        /// </summary>
        public void FillAllListPermission(TaskXmlDetails details)
        {
            try
            {
                var alllistData = new DataTable();
                var SessionTable = StringTable.LoadString279();
                short dbType = 0;
                var allDetails = GetDatabaseConnection(ref dbType);
                // This query shape is the same as in RunReportQuery; only SessionTable differs, so
                // the two methods stay in step only if both are edited together.
                var Query = StringTable.LoadStringSelectPrefix() + SessionTable + StringTable.LoadString247() + SessionTable + StringTable.LoadString280();
                if (dbType == 0)
                {
                    var oleDbconn = (OleDbConnection)allDetails;
                    using (var cmd = new OleDbCommand(Query, oleDbconn))
                    {
                        using (var da = new OleDbDataAdapter(cmd))
                        {
                            da.Fill(alllistData);
                        }
                    }
                }
                else if (dbType == 1)
                {
                    var sqlDbCon = (SqlConnection)allDetails;
                    using (var cmd = new SqlCommand(Query, sqlDbCon))
                    {
                        using (var da = new SqlDataAdapter(cmd))
                        {
                            da.Fill(alllistData);
                        }
                    }
                }
                else if (dbType == 2)
                {
                    var sqliteCon = (SQLiteConnection)allDetails;
                    using (var cmd = new SQLiteCommand(Query, sqliteCon))
                    {
                        using (var da = new SQLiteDataAdapter(cmd))
                        {
                            da.Fill(alllistData);
                        }
                    }
                }
                // Nothing is reported when the query returns no rows or the database kind matched
                // none of the three branches.
                if (alllistData.Rows.Count > 0)
                {
                    DataTable dtReport = alllistData.Copy();
                    // The same three columns are dropped as in RunReportQuery. If that list
                    // changes in one method, the other should change with it.
                    dtReport.Columns.RemoveColumns(new string[]
                    {
                    StringTable.LoadString217(),
                    StringTable.LoadStringIdColumn(),
                    StringTable.LoadString257()
                    });
                    if (taskDetails.ExportChecked)
                    {
                        ExportReport(dtReport);
                    }
                    if (taskDetails.EmailChecked)
                    {
                        EmailReport(dtReport);
                    }
                }

            }
            catch (Exception exc)
            {
                // Any failure is logged here, from loading settings to the cast, fill, export or
                // email, and the method then returns normally.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, StringTable.LoadString281(), exc.Message);
            }
        }

        /// <summary>
        /// Reads the external-user session table for one session index and reports its rows with
        /// two columns removed. The stored scalar from LoadString025 replaces the sessionIndex
        /// argument whenever it yields non-empty text. The argument therefore only counts when the
        /// scalar is empty or its query fails. For example, a call with 5 where the scalar returns
        /// 7 loads session 7.
        /// </summary>
        public void FillExternalUser(int sessionIndex)
        {
            try
            {
                try
                {
                    string SessionTable = StringTable.LoadString250();
                    // externalUsers is a field that is replaced on every call, so rows from an
                    // earlier call never leak into this report.
                    externalUsers = new DataTable();
                    SPOnlineReporter.DatabaseSettings databaseSettings = new SPOnlineReporter.DatabaseSettings();
                    string PrgLocation = MailSuite.Support.Common.getLogFOlder();
                    // The settings path is built from the log folder plus two string-table parts.
                    // This is the same path GetDatabaseConnection builds, except that it uses the
                    // Common.getLogFOlder helper.
                    string strXmlPath = string.Format(StringTable.LoadString003(), PrgLocation, StringTable.LoadString004(), StringTable.LoadString005());
                    string srvname = string.Empty;
                    string uname = string.Empty;
                    string pwd = string.Empty;
                    short AuthMode = 0;
                    short DbType = 0;
                    object allDetails = databaseSettings.GetSqlServerSettingsFromXML(strXmlPath, ref AuthMode, ref srvname, ref uname, ref pwd, ref DbType, MailSuite.Support.Valuestore.TenantName);

                    // Starts as an empty string, so if no branch runs, the ToString check below
                    // sees "" and keeps the argument.
                    object maxSessionValue = "";
                    try
                    {
                        if (DbType == 0)
                        {
                            OleDbConnection coneDb = (OleDbConnection)allDetails;
                            SqlConnection Sqlconn = new SqlConnection();
                            using (OleDbCommand cmd = new OleDbCommand(StringTable.LoadString025() + SessionTable, coneDb))
                            {
                                maxSessionValue = cmd.ExecuteScalar();
                            }
                        }
                        else if (DbType == 1)
                        {
                            SqlConnection coneDb = (SqlConnection)allDetails;
                            OleDbConnection oleconn = new OleDbConnection();
                            using (SqlCommand cmd = new SqlCommand(StringTable.LoadString025() + SessionTable, coneDb))
                            {
                                maxSessionValue = cmd.ExecuteScalar();
                            }
                        }
                        else if (DbType == 2)
                        {
                            SQLiteConnection sqliteconn = (SQLiteConnection)allDetails;
                            OleDbConnection oleconn = new OleDbConnection();
                            using (SQLiteCommand cmd = new SQLiteCommand(StringTable.LoadString025() + SessionTable, sqliteconn))
                            {
                                maxSessionValue = cmd.ExecuteScalar();
                            }
                        }
                        // A DBNull scalar turns into "" and keeps the argument. A null scalar
                        // makes ToString throw; the catch below logs that and the argument is
                        // kept.
                        if (!string.IsNullOrEmpty(maxSessionValue.ToString()))
                        {
                            // int.Parse throws on text that is not an integer. That is also caught
                            // below, leaving sessionIndex as passed in.
                            sessionIndex = int.Parse(maxSessionValue.ToString());
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, StringTable.LoadString272(), ex.Message);
                    }
                    // The table is checked and created only for SQL Server and SQLite, each with
                    // its own create statement (LoadString251 or LoadString252).
                    // DoesTableExistInDatabase takes all three connection types, but only the one
                    // matching DbType carries the configured connection; the others are new,
                    // unconnected instances.
                    if (DbType == 1)
                    {
                        SqlConnection sqlConn = (SqlConnection)allDetails;
                        OleDbConnection oleConn = new OleDbConnection();
                        SQLiteConnection sqliteConn = new SQLiteConnection();

                        if (!DoesTableExistInDatabase(SessionTable, sqlConn, oleConn, sqliteConn, DbType))
                        {
                            // string.Format puts the table name into the SQL Server create
                            // statement, which runs only when the table is missing.
                            using (SqlCommand command = new SqlCommand(string.Format(StringTable.LoadString251(), SessionTable), sqlConn))
                            {
                                command.ExecuteNonQuery();
                            }
                        }
                    }
                    else if (DbType == 2)
                    {
                        SqlConnection sqlConn = new SqlConnection();
                        OleDbConnection oleConn = new OleDbConnection();
                        SQLiteConnection sqliteConn = (SQLiteConnection)allDetails;

                        if (!DoesTableExistInDatabase(SessionTable, sqlConn, oleConn, sqliteConn, DbType))
                        {
                            using (SQLiteCommand command = new SQLiteCommand(string.Format(StringTable.LoadString252(), SessionTable), sqliteConn))
                            {
                                command.ExecuteNonQuery();
                            }
                        }
                    }
                    // -1 means no session is known, so nothing is loaded. There is no OleDb branch
                    // here, so for kind 0 externalUsers stays empty and no report is produced.
                    if (sessionIndex != -1)
                    {
                        if (DbType == 1)
                        {
                            SqlConnection con = (SqlConnection)allDetails;
                            // The session index is appended to the query as integer text. For
                            // index 7 the query ends in the LoadString274 fragment followed by
                            // "7".
                            using (SqlCommand da = new SqlCommand(StringTable.LoadString273() + SessionTable + StringTable.LoadString274() + sessionIndex, con))
                            {
                                using (SqlDataAdapter adapter = new SqlDataAdapter(da))
                                {
                                    adapter.Fill(externalUsers);
                                }
                            }
                        }
                        else if (DbType == 2)
                        {
                            SQLiteConnection sqliteconn = (SQLiteConnection)allDetails;
                            using (SQLiteCommand da = new SQLiteCommand(StringTable.LoadString273() + SessionTable + StringTable.LoadString274() + sessionIndex, sqliteconn))
                            {
                                using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(da))
                                {
                                    adapter.Fill(externalUsers);
                                }
                            }
                        }

                    }
                }
                catch (Exception exc)
                {
                    // This inner catch lets the method carry on to the report step with whatever
                    // externalUsers holds at that point.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, StringTable.LoadString275(), exc.Message);
                }
                // This check assumes externalUsers was assigned above. If it was not, the outer
                // catch logs the resulting error.
                if (externalUsers.Rows.Count != 0)
                {
                    DataTable dtReport = externalUsers.Copy();
                    // Only two columns are removed here, so the LoadString257 column that the
                    // permission reports drop stays in this report.
                    dtReport.Columns.RemoveColumns(new string[]
                    {
                        StringTable.LoadString217(),
                        StringTable.LoadStringIdColumn()
                    });
                    if (taskDetails.ExportChecked)
                    {
                        ExportReport(dtReport);
                    }
                    if (taskDetails.EmailChecked)
                    {
                        EmailReport(dtReport);
                    }
                }
            }
            catch (Exception exc)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, StringTable.LoadString276(), exc.Message);
            }
        }


        /// <summary>
        /// Collects external users from a paged HTTP endpoint and records them as a new session in
        /// the LoadString250 table, then reports that session through FillExternalUser. The session
        /// index is one more than the stored scalar, or 1 when there is none. Every row written in
        /// one run shares that index and a single timestamp.
        /// </summary>
        private void FillUsersFromGraph(string sessionValue, string PostUrl, TaskXmlDetails details)
        {
            try
            {
                int sessionIndex = -1;
                object max = "";
                string SessionTable = StringTable.LoadString250();
                SPOnlineReporter.DatabaseSettings databaseSettings = new SPOnlineReporter.DatabaseSettings();
                string PrgLocation = MailSuite.Support.Common.getLogFOlder();
                string strXmlPath = string.Format(StringTable.LoadString003(), PrgLocation, StringTable.LoadString004(), StringTable.LoadString005());
                string srvname = string.Empty;
                string uname = string.Empty;
                string pwd = string.Empty;
                short AuthMode = 0;
                short dbType = 0;
                object allDetails = databaseSettings.GetSqlServerSettingsFromXML(strXmlPath, ref AuthMode, ref srvname, ref uname, ref pwd, ref dbType, MailSuite.Support.Valuestore.TenantName);
                // Captured once, so every row stored in this run carries the same session time.
                DateTime now = DateTime.Now;
                MailSuite.Support.Common.ConvertValueToDbtype(now.ToString(StringTable.LoadString021(), CultureInfo.InvariantCulture), StringTable.LoadString022(), dbType);
                try
                {
                    // The table is created before the scalar query, so on SQL Server and SQLite a
                    // first run reads from an empty table rather than failing on a missing one.
                    if (dbType == 1)
                    {
                        SqlConnection sqlConn = (SqlConnection)allDetails;
                        OleDbConnection oleConn = new OleDbConnection();
                        SQLiteConnection sqliteConn = new SQLiteConnection();

                        if (!DoesTableExistInDatabase(SessionTable, sqlConn, oleConn, sqliteConn, 1))
                        {
                            using (SqlCommand command = new SqlCommand(string.Format(StringTable.LoadString251(), SessionTable), sqlConn))
                            {
                                command.ExecuteNonQuery();
                            }
                        }
                    }
                    else if (dbType == 2)
                    {
                        SqlConnection sqlConn = new SqlConnection();
                        OleDbConnection oleConn = new OleDbConnection();
                        SQLiteConnection sqliteConn = (SQLiteConnection)allDetails;

                        if (!DoesTableExistInDatabase(SessionTable, sqlConn, oleConn, sqliteConn, dbType))
                        {
                            using (SQLiteCommand command = new SQLiteCommand(string.Format(StringTable.LoadString252(), SessionTable), sqliteConn))
                            {
                                command.ExecuteNonQuery();
                            }
                        }
                    }
                    // The scalar is read for all three kinds, including OleDb, even though only
                    // kinds 1 and 2 get the table created above.
                    if (dbType == 0)
                    {
                        OleDbConnection coneDb = (OleDbConnection)allDetails;
                        SqlConnection Sqlconn = new SqlConnection();
                        using (OleDbCommand cmd = new OleDbCommand(StringTable.LoadString025() + SessionTable, coneDb))
                        {
                            max = cmd.ExecuteScalar();
                        }
                    }
                    else if (dbType == 1)
                    {
                        SqlConnection coneDb = (SqlConnection)allDetails;
                        OleDbConnection oleconn = new OleDbConnection();
                        using (SqlCommand cmd = new SqlCommand(StringTable.LoadString025() + SessionTable, coneDb))
                        {
                            max = cmd.ExecuteScalar();
                        }
                    }
                    else if (dbType == 2)
                    {
                        SQLiteConnection sqliteconn = (SQLiteConnection)allDetails;
                        OleDbConnection oleconn = new OleDbConnection();
                        using (SQLiteCommand cmd = new SQLiteCommand(StringTable.LoadString025() + SessionTable, sqliteconn))
                        {
                            max = cmd.ExecuteScalar();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // After a failed scalar query, max is still "", which leads below to session
                    // index 1.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, StringTable.LoadString253(), ex.Message);
                }
                // Worked example: a stored value of "4" gives index 5, while DBNull or "" gives 1.
                // A null scalar throws on ToString and is caught by the outermost handler, which
                // ends the run.
                if (!string.IsNullOrEmpty(max.ToString()))
                {
                    sessionIndex = int.Parse(max.ToString());
                    sessionIndex++;
                }
                else
                {
                    sessionIndex = 1;
                }
                // A fresh RootObject starts with no nextPage, so the first request goes to the
                // configured users URL.
                RootObject userList = new RootObject();
                List<PropertyBag> Users = new List<PropertyBag>();
                // Every column here is text except the LoadString265 created date, the int session
                // index and the session time. Column order follows these Add calls.
                DataTable dtExternalUsers = new DataTable();
                dtExternalUsers.Columns.Add(StringTable.LoadString254());
                dtExternalUsers.Columns.Add(StringTable.LoadString028());
                dtExternalUsers.Columns.Add(StringTable.LoadString255());
                dtExternalUsers.Columns.Add(StringTable.LoadStringGivenNameColumn());
                dtExternalUsers.Columns.Add(StringTable.LoadStringSurnameColumn());
                dtExternalUsers.Columns.Add(StringTable.LoadString256());
                dtExternalUsers.Columns.Add(StringTable.LoadString257());
                dtExternalUsers.Columns.Add(StringTable.LoadString258());
                dtExternalUsers.Columns.Add(StringTable.LoadStringDepartmentColumn());
                dtExternalUsers.Columns.Add(StringTable.LoadString259());
                dtExternalUsers.Columns.Add(StringTable.LoadString260());
                dtExternalUsers.Columns.Add(StringTable.LoadString261());
                dtExternalUsers.Columns.Add(StringTable.LoadString262());
                dtExternalUsers.Columns.Add(StringTable.LoadString263());
                dtExternalUsers.Columns.Add(StringTable.LoadString264());
                dtExternalUsers.Columns.Add(StringTable.LoadString265(), typeof(DateTime));
                dtExternalUsers.Columns.Add(StringTable.LoadString266());
                dtExternalUsers.Columns.Add(StringTable.LoadStringSessionIndexColumn(), typeof(int));
                dtExternalUsers.Columns.Add(StringTable.LoadStringSessionTimeColumn(), typeof(DateTime));

                try
                {
                    // The token from GetAuthResult goes into the header after the
                    // LoadStringAuthScheme prefix. The same header is sent on every page request.
                    string Token = MailSuite.Support.Common.GetAuthResult();
                    HttpClient client = new HttpClient();
                    client.DefaultRequestHeaders.Add(StringTable.LoadStringAuthHeader(), StringTable.LoadStringAuthScheme() + Token);
                    string nextpage = StringTable.LoadStringUsersRequestUrl();
                    // Each response replaces userList. The loop follows nextPage links until one
                    // comes back empty, gathering all pages into Users.
                    do
                    {
                        if (!string.IsNullOrEmpty(userList.nextPage))
                        {
                            nextpage = userList.nextPage;
                        }
                        // .Result blocks the calling thread until the whole response body has been
                        // read.
                        HttpResponseMessage js = client.GetAsync(nextpage, HttpCompletionOption.ResponseContentRead).Result;
                        // The body is HTML-decoded before it is logged or deserialized.
                        string json = HttpUtility.HtmlDecode(js.Content.ReadAsStringAsync().Result);
                        try
                        {
                            // A failed status is only logged, with its reason and body.
                            // Deserialization still runs on that body.
                            if (!js.IsSuccessStatusCode)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, StringTable.LoadString267(), js.ReasonPhrase);
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, StringTable.LoadString267(), json);
                            }
                        }
                        catch
                        { }
                        // The LoadStringJsonNoise text is removed from the JSON before
                        // Newtonsoft.Json maps it onto RootObject.
                        userList = JsonConvert.DeserializeObject<RootObject>(json.Replace(StringTable.LoadStringJsonNoise(), ""));
                        foreach (var val in userList.value)
                        {
                            try
                            {
                                Users.Add(val);
                            }
                            catch (Exception exc)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, StringTable.LoadString253(), exc.Message);
                            }
                        }
                    }
                    while (!(string.IsNullOrEmpty(userList.nextPage)));
                    // Filtering only starts after all pages are fetched, so a failure partway
                    // through paging loses every page, and the outer catch logs it.
                    if (Users.Count > 0)
                    {
                        foreach (var us in Users)
                        {
                            try
                            {
                                // The principal name is lower-cased but the marker is not, so the
                                // marker must itself be lower case to match. A user with no
                                // principal name throws here and is skipped by the per-user catch.
                                if (us.userPrincipalName.ToLower().Contains(StringTable.LoadStringExternalUserMarker()))
                                {
                                    DataRow raw = dtExternalUsers.NewRow();
                                    raw[StringTable.LoadString254()] = us.displayName;
                                    raw[StringTable.LoadString028()] = us.userPrincipalName;
                                    raw[StringTable.LoadString255()] = us.mail;
                                    raw[StringTable.LoadStringGivenNameColumn()] = us.givenName;
                                    raw[StringTable.LoadStringSurnameColumn()] = us.surname;
                                    raw[StringTable.LoadString256()] = us.accountEnabled;
                                    raw[StringTable.LoadString257()] = us.userType;
                                    raw[StringTable.LoadString258()] = us.officeLocation;
                                    raw[StringTable.LoadStringDepartmentColumn()] = us.department;
                                    raw[StringTable.LoadString259()] = us.jobTitle;
                                    // The license column holds one of two fixed labels,
                                    // LoadString268 for a non-empty license list and LoadString269
                                    // otherwise, rather than the licenses themselves.
                                    if ((List<object>)us.assignedLicenses != null && ((List<object>)us.assignedLicenses).Count > 0)
                                    {
                                        raw[StringTable.LoadString260()] = StringTable.LoadString268();
                                    }
                                    else
                                    {
                                        raw[StringTable.LoadString260()] = StringTable.LoadString269();
                                    }
                                    raw[StringTable.LoadString261()] = us.mobilePhone;
                                    raw[StringTable.LoadString262()] = us.city;
                                    raw[StringTable.LoadString263()] = us.country;
                                    raw[StringTable.LoadString264()] = us.usageLocation;
                                    // RoundtripKind keeps the parsed value's UTC, local or
                                    // unspecified kind as written in the text. A missing or
                                    // unparsable created date throws and drops this user.
                                    raw[StringTable.LoadString265()] = DateTime.Parse(us.createdDateTime, null, DateTimeStyles.RoundtripKind);
                                    // The deleted-date column is cleared first, so a user with no
                                    // deletion time, or one that fails to parse, is still added.
                                    raw[StringTable.LoadString266()] = null;
                                    try
                                    {
                                        // Parse errors for the deleted date are swallowed here,
                                        // unlike the created date, so only this value is lost, not
                                        // the whole user.
                                        if (us.deletedDateTime != null)
                                        {
                                            raw[StringTable.LoadString266()] = DateTime.Parse(us.deletedDateTime, null, DateTimeStyles.RoundtripKind);
                                        }
                                    }
                                    catch
                                    { }
                                    // The session index and time tie each row to this run, which
                                    // lets FillExternalUser select the rows again by index.
                                    raw[StringTable.LoadStringSessionIndexColumn()] = sessionIndex;
                                    raw[StringTable.LoadStringSessionTimeColumn()] = now;
                                    dtExternalUsers.Rows.Add(raw);
                                }
                            }
                            catch (Exception exc)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, StringTable.LoadString270(), exc.Message);
                            }
                        }
                    }
                    // Rows are written and read back only when at least one external user matched.
                    // For example, with a stored maximum of 4 the rows go in under 5, and
                    // FillExternalUser reads 5 back as the new maximum.
                    if (dtExternalUsers.Rows.Count > 0)
                    {
                        InsertRowsIntoTable(allDetails, dtExternalUsers, SessionTable);
                        FillExternalUser(sessionIndex);
                    }
                }
                catch (Exception exc)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, StringTable.LoadString271(), exc.Message);
                }
            }
            catch (Exception exc)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, StringTable.LoadString270(), exc.Message);
            }
        }

        /// <summary>
        /// Loads the LoadString246 table, appends the caller's shareResultTbl rows and reports the
        /// combined table. If the query returns nothing, or the kind matches no branch, only the
        /// caller's rows are reported.
        /// </summary>
        private void MergeAndProcessTable(DataTable shareResultTbl, TaskXmlDetails details)
        {
            try
            {
                DataTable sharerptRslt = new DataTable();
                string SessionTable = StringTable.LoadString246();
                short ShortDbType = 0;
                object allDetails = GetDatabaseConnection(ref ShortDbType);
                if (ShortDbType == 0)
                {
                    OleDbConnection coneDb = (OleDbConnection)allDetails;
                    using (OleDbCommand cmd = new OleDbCommand(StringTable.LoadStringSelectPrefix() + SessionTable + StringTable.LoadString247() + SessionTable + StringTable.LoadString248(), coneDb))
                    {
                        using (OleDbDataAdapter adapter = new OleDbDataAdapter(cmd))
                        {
                            adapter.Fill(sharerptRslt);
                        }
                    }
                }
                else if (ShortDbType == 1)
                {
                    SqlConnection con = (SqlConnection)allDetails;
                    using (SqlCommand da = new SqlCommand(StringTable.LoadStringSelectPrefix() + SessionTable + StringTable.LoadString247() + SessionTable + StringTable.LoadString248(), con))
                    {
                        using (SqlDataAdapter adapter = new SqlDataAdapter(da))
                        {
                            adapter.Fill(sharerptRslt);
                        }
                    }
                }
                else if (ShortDbType == 2)
                {
                    SQLiteConnection sqliteconn = (SQLiteConnection)allDetails;
                    using (SQLiteCommand da = new SQLiteCommand(StringTable.LoadStringSelectPrefix() + SessionTable + StringTable.LoadString247() + SessionTable + StringTable.LoadString248(), sqliteconn))
                    {
                        using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(da))
                        {
                            adapter.Fill(sharerptRslt);
                        }
                    }
                }
                // The filled table has no primary key, so Merge appends the incoming rows instead
                // of updating matching ones. Columns found only in shareResultTbl are added to the
                // schema.
                sharerptRslt.Merge(shareResultTbl);
                if (sharerptRslt.Rows.Count > 0)
                {
                    DataTable dtReport = sharerptRslt.Copy();
                    // The same two columns are dropped as in FillExternalUser, so the
                    // LoadString257 column survives in this report.
                    dtReport.Columns.RemoveColumns(new string[]{
                        StringTable.LoadString217(),
                        StringTable.LoadStringIdColumn() });
                    if (taskDetails.ExportChecked)
                    {
                        ExportReport(dtReport);
                    }
                    if (taskDetails.EmailChecked)
                    {
                        EmailReport(dtReport);
                    }
                }
            }
            catch (Exception exc)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, StringTable.LoadString249(), exc.Message);
            }
        }

        /// <summary>
        /// Runs one query per input row, filtering on that row's id column and its lower-cased
        /// filter column, and returns every hit merged into one table. A row that fails is logged
        /// and skipped. The result is empty when the input has no rows or the connection cannot be
        /// obtained.
        /// </summary>
        private DataTable QueryRowsByFilter(DataTable recipientTablein, string MailboxTableIn)
        {
            DataTable recipient = new DataTable();
            try
            {
                short ShortDbType = 0;
                object allDetails = GetDatabaseConnection(ref ShortDbType);

                DataTable MailboxTable = new DataTable();
                // Waits a fixed one second before the first query.
                System.Threading.Thread.Sleep(1000);
                foreach (DataRow row in recipientTablein.Rows)
                {
                    try
                    {
                        // Clearing drops the previous row's hits but keeps the schema, so each hit
                        // is merged into recipient only once.
                        MailboxTable.Clear();
                        if (ShortDbType == 0)
                        {
                            OleDbConnection connMailbox = (OleDbConnection)allDetails;
                            // The id value goes into the WHERE text as written, and the filter
                            // value is lower-cased first. Both are spliced between the
                            // LoadStringWhere fragments.
                            using (OleDbCommand cmd = new OleDbCommand(StringTable.LoadStringSelectPrefix() + MailboxTableIn + StringTable.LoadStringWhereFirst() + row[StringTable.LoadStringIdColumn()] + StringTable.LoadStringWhereSecond() + row[StringTable.LoadStringFilterColumn()].ToString().ToLower() + StringTable.LoadStringWhereEnd(), connMailbox))
                            {
                                using (OleDbDataAdapter da = new OleDbDataAdapter(cmd))
                                {
                                    da.Fill(MailboxTable);
                                }
                            }
                            // The connection is closed after each row. The next Fill reopens it,
                            // so the loop works on every pass and the connection ends up closed.
                            connMailbox.Close();
                        }
                        else if (ShortDbType == 1)
                        {
                            SqlConnection conndescription = (SqlConnection)allDetails;
                            using (SqlCommand cmd = new SqlCommand(StringTable.LoadStringSelectPrefix() + MailboxTableIn + StringTable.LoadStringWhereFirst() + row[StringTable.LoadStringIdColumn()] + StringTable.LoadStringWhereSecond() + row[StringTable.LoadStringFilterColumn()].ToString().ToLower() + StringTable.LoadStringWhereEnd(), conndescription))
                            {
                                using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                                {
                                    da.Fill(MailboxTable);
                                }
                            }
                            conndescription.Close();
                        }
                        else if (ShortDbType == 2)
                        {
                            SQLiteConnection conndescription = (SQLiteConnection)allDetails;
                            using (SQLiteCommand cmd = new SQLiteCommand(StringTable.LoadStringSelectPrefix() + MailboxTableIn + StringTable.LoadStringWhereFirst() + row[StringTable.LoadStringIdColumn()] + StringTable.LoadStringWhereSecond() + row[StringTable.LoadStringFilterColumn()].ToString().ToLower() + StringTable.LoadStringWhereEnd(), conndescription))
                            {
                                using (SQLiteDataAdapter da = new SQLiteDataAdapter(cmd))
                                {
                                    da.Fill(MailboxTable);
                                }
                            }
                            conndescription.Close();
                        }
                        // Merge adds this row's hits to the result. Merge also takes
                        // MailboxTable's schema the first time, since recipient starts with no
                        // columns.
                        recipient.Merge(MailboxTable);
                    }
                    catch (Exception exc)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, StringTable.LoadStringRowQueryLogSource(), exc.Message);
                    }
                }
            }
            catch (Exception exc)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, StringTable.LoadStringRecipientQueryLogSource(), exc.Message);
            }
            // Returns whatever was gathered before any failure, so callers can get partial
            // results.
            return recipient;
        }

        /// <summary>
        /// Reads the database settings from the XML file under the log folder for the current
        /// tenant. It returns the connection object, which callers cast according to DbType. DbType
        /// is set through ref, while the server, user, password and authentication values read
        /// alongside it are thrown away. It has no catch, so a failure to read the settings reaches
        /// the caller.
        /// </summary>
        private object GetDatabaseConnection(ref short DbType)
        {
            SPOnlineReporter.DatabaseSettings databaseSettings = new SPOnlineReporter.DatabaseSettings();
            string PrgLocation = getLogFOlder();
            string strXmlPath = string.Format(StringTable.LoadString003(), PrgLocation, StringTable.LoadString004(), StringTable.LoadString005());
            string srvname = string.Empty;
            string uname = string.Empty;
            string pwd = string.Empty;
            short AuthMode = 0;
            object allDetails = databaseSettings.GetSqlServerSettingsFromXML(strXmlPath, ref AuthMode, ref srvname, ref uname, ref pwd, ref DbType, MailSuite.Support.Valuestore.TenantName);
            return allDetails;
        }

        /// <summary>
        /// Copies every argument into a static member of the class, one assignment per parameter,
        /// so later code can read them without passing them around. AccssDbtype goes to DBType and
        /// AccDbloc to accessdblocation. Reference-typed arguments such as RecipientColl, dicPrxy
        /// and lstLinsePlan are stored as references, so later changes by the caller show through.
        /// </summary>
        public static void GetParameters(string TntName, string url, string UserNme, string Pwd, string SqlServerNme, string SqlUserNme, string SqlPwd, short SqlAuthen, short AccssDbtype, string AccDbloc, string ReptId, string ReptCategory, string ReptName, bool AllMbxs, bool SpecificMbxs, Dictionary<string, string[]> RecipientColl, SearchFilter.SearchFilterCollection ItmSearchFilterCollection, Dictionary<short, string[]> dicPrxy, string OthReportTypeValue, DateTime OthStartDate, DateTime OthEndDate, string Tmstmp, string ImpCsvFileName, string ExpCsvFileName, string LinsePlnName, string CurntLocation, List<string> lstLinsePlan, Dictionary<int, string[]> dicLicnseplns, bool SendAsPerm, bool FullAccessPerm)
        {
            TenantName = TntName;
            UserName = UserNme;
            Password = Pwd;
            Url = url;
            SqlServerName = SqlServerNme;
            SqlUserName = SqlUserNme;
            SqlPassword = SqlPwd;
            SqlAuthentication = SqlAuthen;
            ReportId = ReptId;
            ReportCategory = ReptCategory;
            ReportName = ReptName;
            AllMailboxes = AllMbxs;
            accessdblocation = AccDbloc;
            DBType = AccssDbtype;
            SpecificMailboxes = SpecificMbxs;
            RecipientCollection = RecipientColl;
            ItemSearchFilterCollection = ItmSearchFilterCollection;
            dicProxy = dicPrxy;
            ReportTypeValue = OthReportTypeValue;
            StartDate = OthStartDate;
            EndDate = OthEndDate;
            Timestamp = Tmstmp;
            ImportedCsvFileName = ImpCsvFileName;
            ExportedCsvFileName = ExpCsvFileName;
            LicensePlanName = LinsePlnName;
            CurrentLocation = CurntLocation;
            lstLicensePlans = lstLinsePlan;
            dicLicenseplans = dicLicnseplns;
            SendAsPermission = SendAsPerm;
            FullAccessPermission = FullAccessPerm;
        }
    }
}

/*
 * Builds one report table from stored audit events and then passes it to export and mail. Server
 * settings for the tenant are read first, and they also set DatabaseType. That value sends the
 * work either to a SQL Server report database or to a per-tenant SQLite file. Each backend has a
 * path for all users and a path that narrows the queries to the keys of
 * Valuestore.RecipientCollection. The query paths fill the shared resultTable field, whose columns
 * depend on taskDetails.ReportName. At the end that table, or for AuditUser4 the output of
 * BuildLastLoginReport, goes to ExportTableToFile and SendReportByEmail when the task asks for
 * them, with status text set on the UI thread first.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Windows.Forms;
using SPOnlineReporter;
using MailSuite.Support;
using ErrorLog = Pelvera.Office.Application.Logging.ErrorLog;
using System.Collections.Generic;
using Pelvera.Office.Application;
using System.Diagnostics;
using System.Data.SQLite;
using Newtonsoft.Json.Linq;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using System.Runtime.InteropServices;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using System.Dynamic;


namespace AuditTaskRunner
{
    public partial class AuditTaskRunner : Form
    {
        /// <summary>
        /// Fills resultTable and then exports or mails it. tablesToFilter holds the table names to
        /// query, and every query path loops over it with foreach, so a null list, which is the
        /// default, throws NullReferenceException at the first such loop. On the two paths without
        /// a recipient collection that exception is not caught here and leaves the method. On the
        /// recipient paths it is caught and logged once per event name. The method reads and writes
        /// the form fields resultTable, lastActivityByUser, selectedUserids, reportStartText and
        /// retryCount. It does not reset the last three itself, so their contents carry over
        /// between calls.
        /// </summary>
        private void BuildReportData(XmlDetails xmlDetails, List<string> tablesToFilter = null)
        {
            // The command and reader variables are declared once at method level so that every
            // branch can reuse them. On the SQLite all-users path, the finally block of each table
            // pass disposes whatever cmd held last.
            SqlCommand command = null;
            SqlDataReader reader = null;
            SQLiteCommand cmd = null;
            SQLiteDataReader reader1 = null;

            // dbSettings reads the tenant's connection settings and the backend choice from the
            // suite settings XML file built below.
            SPOnlineReporter.DatabaseSettings dbSettings = new SPOnlineReporter.DatabaseSettings();
            // The log folder is the root for both the settings file and the SQLite database path
            // used further down.
            string sLogFolder = Common.getLogFOlder();
            // The server settings are read from <log folder>\Pelvera Office 365 Management Suite
            // Settings\ServerSettings.xml. The same file and tenant name decide both the
            // connection and DatabaseType.
            string sSuiteSettingsFile = string.Format("{0}\\{1}\\{2}.XML", sLogFolder, "Pelvera Office 365 Management Suite Settings", "ServerSettings");

            // The server name, user, password and authentication type start empty or zero, and the
            // XML reader overwrites them through ref arguments.
            string sServerName = string.Empty;
            string sUserName = string.Empty;
            string sPassword = string.Empty;
            short isAuthenticationType = 0;

            // sEventOperation is assigned only inside the server path that runs without a
            // recipient collection. On every other path it keeps this empty value, so the
            // @eventOperation parameter there is the empty string.
            string sEventOperation = string.Empty;
            // The call fills the four connection values and also the DatabaseType field through
            // ref, all for taskDetails.TenantName. DatabaseType is the value tested just below to
            // choose between SQL Server and SQLite, so this call must run first.
            dbSettings.GetSqlServerSettingsFromXML(sSuiteSettingsFile, ref isAuthenticationType, ref sServerName, ref sUserName, ref sPassword, ref DatabaseType, taskDetails.TenantName);



            // filtertbl is the table finally handed to export and mail. It is assigned after both
            // backend branches have finished.
            DataTable filtertbl;

            // Only the SqlServer value of DataSource takes this branch. Any other DatabaseType
            // value falls through to the SQLite branch in the else.
            if (DatabaseType == (short)DataSource.SqlServer)
            {
                // OpenSQLConnection returns all three connection kinds through out parameters.
                // This branch asks for SqlServer and uses only connection.
                SqlConnection connection = null;
                System.Data.OleDb.OleDbConnection OleConnection = null;
                SQLiteConnection sqlconn = null;


                // The report database name comes from the tenant name, so each tenant's events
                // live in their own database.
                string dbName = Common.GetReportDataBaseName(taskDetails.TenantName, "");
                // resultTable is replaced with an empty table only on this path. If the connection
                // fails, this empty table is still what reaches export and mail at the end.
                resultTable = new DataTable();
                if (Common.OpenSQLConnection(sServerName, sUserName, sPassword, isAuthenticationType, dbName, out connection, out OleConnection, out sqlconn, (short)DataSource.SqlServer, "", "") == true)
                {
                    // Queries run only when the returned SqlConnection exists and is already open.
                    // Otherwise the branch does nothing and the method goes straight on to export
                    // and mail.
                    if (connection != null && connection.State == System.Data.ConnectionState.Open)
                    {
                        // A null recipient collection means the report covers all users. A
                        // non-null one limits the queries to the users it lists, in the else-if
                        // below.
                        if (Valuestore.RecipientCollection == null)
                        {
                            // The outer loop walks the event names and the inner loop walks the
                            // table names. A break in the special report branches leaves only the
                            // inner loop, so the outer loop still moves to the next event name and
                            // runs the branch again.
                            foreach (string Table in eventNames)
                            {
                                foreach (string tablename in tablesToFilter)
                                {
                                    // A MailboxLogin event also matches rows whose operation is
                                    // UserLoggedIn. Other event names match only their own
                                    // operation.
                                    if (Table == "MailboxLogin")
                                    {
                                        sEventOperation = "UserLoggedIn";
                                    }
                                    else
                                    {
                                        sEventOperation = string.Empty;
                                    }
                                    // Both date strings stay empty unless fromDate and endDate
                                    // both have values. The queries below still embed whatever
                                    // these strings hold.
                                    string fromDateString = String.Empty;
                                    string endDateString = String.Empty;
                                    if(fromDate.HasValue && endDate.HasValue)
                                    {
                                        fromDateString = fromDate.Value.Date.ToString("yyyy-MM-dd");
                                        // The end bound is the day after endDate at midnight, and
                                        // the queries compare it with <=. For example, an end date
                                        // on the 10th at 15:00 gives the string for the 11th. That
                                        // way every row on the 10th falls inside the range,
                                        // whatever its time of day.
                                        endDateString = endDate.Value.AddDays(1).Date.ToString("yyyy-MM-dd");
                                    }
                                    
                                    // The report names chosen here each rebuild resultTable with
                                    // their own columns. The default branch instead appends rows
                                    // across every event name and table pair.
                                    if (taskDetails.ReportName == "AuditsiteAdministration4")
                                    {
                                        // Once an earlier event name or table has produced rows
                                        // for this report, later passes skip the rebuild. This
                                        // keeps the first result instead of clearing it again.
                                        if (resultTable.Rows.Count > 0)
                                            continue;
                                        // reportStartText decides between the Inactive layout and
                                        // the other layout just below. retryCount is also copied
                                        // from the task details before the branch.
                                        reportStartText = taskDetails.UsersTypeSiteAdmin;
                                        retryCount = taskDetails.OtherReportsRecentDays;
                                        // Columns and rows are both cleared because the two
                                        // layouts below differ in the type of the Last Activity
                                        // Date column.
                                        resultTable.Columns.Clear();
                                        resultTable.Rows.Clear();
                                        if (reportStartText == "Inactive")
                                        {
                                            // In the Inactive layout, Last Activity Date is a
                                            // string column. That lets it hold either a stored
                                            // date or the placeholder text for users with no
                                            // activity.
                                            resultTable.Columns.Add("User Name", typeof(string));
                                            resultTable.Columns.Add("Last Activity Date", typeof(string));
                                            resultTable.Columns.Add("Operations", typeof(string));
                                            string date = string.Empty;
                                            string ops = string.Empty;
                                            string id = string.Empty;

                                            // row_number partitions the rows by UserId and numbers
                                            // them newest first, so rn = 1 keeps each user's
                                            // latest row. The outer filter keeps users whose
                                            // latest row falls on or after fromDateString. Only
                                            // their ids are collected below, to mark them as
                                            // recently active.
                                            SqlCommand cmd1 = new SqlCommand("select [UserId],[Creation Date],[Operations] from ( select [UserId],[Creation Date],[Operations],row_number() over(partition by [UserId] order by [Creation Date] desc) as rn from SharePointtbl) as t where rn =1 and [Creation Date]  >= '" + fromDateString + "'", connection);
                                            SqlDataReader reader2 = cmd1.ExecuteReader();
                                            List<string> userIdsList = new List<string>();
                                            if (reader2.HasRows)
                                            {
                                                try
                                                {
                                                    while (reader2.Read())
                                                    {
                                                        // The ids are lowercased so that the later Contains
                                                        // checks against lowercased email addresses ignore
                                                        // case.
                                                        userIdsList.Add(reader2[0].ToString().ToLower());
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "getvaluesfromdb", ex.Message);
                                                }
                                            }

                                            // reader2 is closed before the next ExecuteReader on
                                            // the same connection. SqlClient allows only one open
                                            // reader per connection unless multiple active result
                                            // sets are turned on.
                                            reader2.Close();

                                            // The same latest-row query is run, but this time it
                                            // keeps users whose latest row falls on or before
                                            // fromDateString. A user whose latest row equals the
                                            // bound exactly matches both this query and the recent
                                            // one.
                                            command = new SqlCommand("select [UserId],[Creation Date],[Operations] from ( select [UserId],[Creation Date],[Operations],row_number() over(partition by [UserId] order by [Creation Date] desc) as rn from SharePointtbl) as t where rn =1 and [Creation Date]  <= '" + fromDateString + "'", connection);
                                            reader = command.ExecuteReader();
                                            if (reader.HasRows)
                                            {
                                                try
                                                {
                                                    while (reader.Read())
                                                    {
                                                        id = reader[0].ToString();
                                                        date = reader[1].ToString();
                                                        ops = reader[2].ToString();
                                                        // The dictionary's Add throws when a key is already
                                                        // present, for example left over from an earlier
                                                        // call. The try sits outside the while loop, so the
                                                        // first such exception is logged and ends the
                                                        // reading of the remaining rows.
                                                        lastActivityByUser.Add(id.ToLower(), new ReportInfo { SettingValue = date, SettingOwner = ops });
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "getvaluesfromdb", ex.Message);
                                                }
                                            }
                                            else
                                            {
                                                // When no user's latest activity falls at or before
                                                // the bound, each known email address that is not
                                                // recently active gets the placeholder text instead
                                                // of a date.
                                                foreach (string u in emailAddresses)
                                                {
                                                    if (!userIdsList.Contains(u.ToLower()))
                                                    {
                                                        date = "No activites performed by this user recently";
                                                        ops = "";
                                                        lastActivityByUser.Add(u.ToLower(), new ReportInfo { SettingValue = date, SettingOwner = ops });
                                                    }
                                                }
                                            }
                                            // This second pass adds any email address that is
                                            // still neither in the dictionary nor recently active.
                                            // For example, take addresses a, b and c, where a was
                                            // active after the bound, b's latest row is earlier,
                                            // and c has no rows. Then only b is in the dictionary,
                                            // 1 is less than 3, a is skipped as recent, and c gets
                                            // the placeholder. The report ends with rows for b and
                                            // c.
                                            if (lastActivityByUser.Count < emailAddresses.Count)
                                            {
                                                foreach (string u in emailAddresses)
                                                {
                                                    if (!(lastActivityByUser.ContainsKey(u.ToLower()) || userIdsList.Contains(u.ToLower())))
                                                    {
                                                        date = "No activites performed by this user recently";
                                                        ops = "";
                                                        lastActivityByUser.Add(u.ToLower(), new ReportInfo { SettingValue = date, SettingOwner = ops });
                                                    }
                                                }
                                            }

                                            // Each dictionary entry becomes one row of user, date
                                            // or placeholder, and operations. A row that fails to
                                            // add is logged and skipped.
                                            foreach (KeyValuePair<string, ReportInfo> row in lastActivityByUser)
                                            {
                                                try
                                                {
                                                    resultTable.Rows.Add(row.Key, row.Value.SettingValue, row.Value.SettingOwner);
                                                }
                                                catch (Exception ex)
                                                {
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "getvaluesfromdb", ex.Message);
                                                }
                                            }
                                            // Only the command is disposed here. The reader from
                                            // the second query is not closed in this branch.
                                            command.Dispose();

                                        }
                                        else
                                        {
                                            // In the other layout, Last Activity Date is typed
                                            // DateTime. So only values that the DataTable can
                                            // store as dates get in, and a row that fails is
                                            // logged and skipped.
                                            resultTable.Columns.Add("User Name", typeof(string));
                                            resultTable.Columns.Add("Last Activity Date", typeof(DateTime));
                                            resultTable.Columns.Add("Operations", typeof(string));

                                            // This is the same latest-row-per-user query with the
                                            // on-or-after bound used for the recent list. Here its
                                            // rows go straight into the table: user, latest date,
                                            // and the operations of that latest row.
                                            command = new SqlCommand("select [UserId],[Creation Date],[Operations] from ( select [UserId],[Creation Date],[Operations],row_number() over(partition by [UserId] order by [Creation Date] desc) as rn from SharePointtbl) as t where rn =1 and [Creation Date]  >= '" + fromDateString + "'", connection);
                                            reader = command.ExecuteReader();
                                            if (reader.HasRows)
                                            {
                                                while (reader.Read())
                                                {
                                                    try
                                                    {
                                                        resultTable.Rows.Add(reader[0], reader[1], reader[2]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "getvaluesfromdb", ex.Message);
                                                    }
                                                }
                                            }
                                            command.Dispose();
                                        }
                                        // The break leaves the table-name loop. The outer
                                        // event-name loop then meets the Rows.Count check above on
                                        // its next pass.
                                        break;
                                    }
                                    else if (taskDetails.ReportName == "AuditsiteAdministration5")
                                    {
                                        // This query uses neither the event name nor the table
                                        // name, so each outer pass clears the table and refills it
                                        // with the same rows. The table ends up holding one copy
                                        // of them.
                                        resultTable.Columns.Clear();
                                        resultTable.Rows.Clear();
                                        try
                                        {
                                            resultTable.Columns.Add("User Name", typeof(string));
                                            resultTable.Columns.Add("Operations", typeof(string));
                                            resultTable.Columns.Add("Last Accessed Date", typeof(DateTime));
                                            resultTable.Columns.Add("EventDetails", typeof(string));
                                            // The query takes every row inside the date window,
                                            // with no filter on operation or user.
                                            command = new SqlCommand("select [UserId],[Operations],[Creation Date],[EventDetails] from SharePointtbl where [Creation Date] >= '" + fromDateString + "' and [Creation Date] <='" + endDateString + "'", connection);
                                            reader = command.ExecuteReader();
                                            if (reader.HasRows)
                                            {
                                                while (reader.Read())
                                                {
                                                    try
                                                    {
                                                        // Rows are added in the query's column order: user,
                                                        // operations, date and event details.
                                                        resultTable.Rows.Add(reader[0], reader[1], reader[2], reader[3]);

                                                        

                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // A row whose date cannot be stored in the DateTime
                                                        // column is logged here, and reading goes on with
                                                        // the next row.
                                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "getvaluesfromdb", ex.Message);
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "getvaluesfromdb", ex.Message);
                                        }
                                        // The command is disposed after the try. If the SqlCommand
                                        // constructor line was never reached, the variable still
                                        // holds an earlier command or null.
                                        command.Dispose();
                                        break;
                                    }
                                    else if (taskDetails.ReportName == "AuditsiteAdministration6")
                                    {
                                        resultTable.Columns.Clear();
                                        resultTable.Rows.Clear();
                                        try
                                        {
                                            // This layout has six columns, and two of them, the
                                            // site URL and the object id, are derived from the
                                            // event details text.
                                            resultTable.Columns.Add("SiteUrl", typeof(string));
                                            resultTable.Columns.Add("ObjectId", typeof(string));
                                            resultTable.Columns.Add("Operations", typeof(string));
                                            resultTable.Columns.Add("Last Accessed User", typeof(string));
                                            resultTable.Columns.Add("Last Activity Date", typeof(DateTime));
                                            resultTable.Columns.Add("EventDetails", typeof(string));
                                            // The like pattern keeps rows whose Operations text
                                            // contains FileAccessed anywhere, not only as an exact
                                            // match.
                                            command = new SqlCommand("select [UserId],[Operations],[Creation Date],[EventDetails] from SharePointtbl where [Creation Date] >= '" + fromDateString + "' and [Creation Date] <='" + endDateString + "' and [Operations] like '%FileAccessed%'", connection);
                                            reader = command.ExecuteReader();
                                            if (reader.HasRows)
                                            {
                                                while (reader.Read())
                                                {
                                                    try
                                                    {
                                                        string eventDetails = reader[3].ToString();
                                                        // ExtractSiteUrl and ExtractObjectId both parse the
                                                        // same EventDetails string. An exception from either
                                                        // one is logged and drops only that row.
                                                        string siteurl = ExtractSiteUrl(eventDetails);
                                                        string objectid = ExtractObjectId(eventDetails);
                                                        // The values are reordered to fit the columns: site
                                                        // URL, object id, Operations, UserId as the last
                                                        // accessed user, Creation Date and the raw details.
                                                        resultTable.Rows.Add(siteurl, objectid, reader[1], reader[0], reader[2], reader[3]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "getvaluesfromdb", ex.Message);
                                                    }

                                                    
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "getvaluesfromdb", ex.Message);
                                        }
                                        command.Dispose();
                                        // As with the other special reports, the break returns
                                        // control to the event-name loop, which clears the table
                                        // and runs the same query again.
                                        break;
                                    }
                                    else
                                    {
                                        // The table name is joined into the text. The date bounds
                                        // use the yyyy-MM-dd strings with the extended end day.
                                        // Only the two operation values are passed as parameters.
                                        command = new SqlCommand("select [UserId],[Operations],[Creation Date],[EventDetails] from " + tablename + " where [Creation Date] >= '" + fromDateString + "' and [Creation Date] <='" + endDateString + "'" + " and ([Operations] = @operation or [Operations] = @eventOperation)", connection);
                                        command.Parameters.AddWithValue("@operation", Table);
                                        // For MailboxLogin this also matches rows whose operation
                                        // is UserLoggedIn. For other event names it matches rows
                                        // whose Operations is the empty string.
                                        command.Parameters.AddWithValue("@eventOperation", sEventOperation);
                                        reader = command.ExecuteReader();
                                        // The columns are added after the reader is opened but
                                        // before any row is read, so the first pair defines the
                                        // layout and later pairs reuse it.
                                        if (resultTable.Columns.Count == 0)
                                        {
                                            resultTable.Columns.Add("User Name", typeof(string));
                                            resultTable.Columns.Add("Operations", typeof(string));
                                            resultTable.Columns.Add("Creation Date", typeof(DateTime));
                                            resultTable.Columns.Add("EventDetails", typeof(string));
                                        }
                                        if (reader.HasRows)
                                        {
                                            while (reader.Read())
                                            {
                                                // There is no per-row try in this branch. A value
                                                // that cannot be stored in the Creation Date column
                                                // throws out of the whole method, because no catch
                                                // surrounds this path.
                                                resultTable.Rows.Add(reader[0], reader[1], reader[2], reader[3]);
                                            }
                                        }
                                        // Closing the reader frees the connection for the next
                                        // ExecuteReader on the following pair.
                                        reader.Close();
                                        command.Dispose();
                                    }

                                }
                            }
                        }
                        else if (Valuestore.RecipientCollection != null)
                        {
                            // The date strings are built once for the recipient path, with the
                            // same rules and the same day-after end bound as above.
                            string fromDateString = String.Empty;
                            string endDateString = String.Empty;
                            if (fromDate.HasValue && endDate.HasValue)
                            {
                                fromDateString = fromDate.Value.Date.ToString("yyyy-MM-dd");
                                endDateString = endDate.Value.AddDays(1).Date.ToString("yyyy-MM-dd");
                            }
                            // Each recipient key is lowercased before it is added to
                            // selectedUserids. selectedUserids is not cleared here, so ids from
                            // earlier calls stay in it.
                            foreach (KeyValuePair<string, string[]> pair in Valuestore.RecipientCollection)
                            {
                                try
                                {
                                    selectedUserids.Add(pair.Key.ToLower());
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "btnSearchNow_Click", ex.Message);
                                }
                            }
                            // Three nested loops run one query per event name, table name and
                            // selected user. An exception in one user's query is logged and the
                            // loop moves on to the next user.
                            foreach (string Table in eventNames)
                            {
                                try
                                {
                                    foreach (string tablename in tablesToFilter)
                                    {
                                        foreach (string selectedUserid in selectedUserids)
                                        {
                                            try
                                            {
                                                // On this path the stored ids are already lowercase,
                                                // so Userid and selectedUserid are equal and the two
                                                // UserId tests check the same value.
                                                string Userid = selectedUserid.ToLower();
                                                // This variant has no clear and no break, and its
                                                // query uses neither the event name nor the table
                                                // name. Every event name and table pair therefore
                                                // appends each user's rows again.
                                                if (taskDetails.ReportName == "AuditsiteAdministration5")
                                                {
                                                    if (resultTable.Columns.Count == 0)
                                                    {
                                                        resultTable.Columns.Add("User Name", typeof(string));
                                                        resultTable.Columns.Add("Operations", typeof(string));
                                                        resultTable.Columns.Add("Last Accessed Date", typeof(DateTime));
                                                        resultTable.Columns.Add("EventDetails", typeof(string));
                                                    }
                                                    // The date window and the user match are combined,
                                                    // and the user values are passed as parameters.
                                                    command = new SqlCommand("select [UserId],[Operations],[Creation Date],[EventDetails] from SharePointtbl where [Creation Date] >= '" + fromDateString + "' and [Creation Date] <='" + endDateString + "' and ([UserId]= @userId or [UserId]= @selectedUserId)", connection);
                                                    command.Parameters.AddWithValue("@userId", Userid);
                                                    command.Parameters.AddWithValue("@selectedUserId", selectedUserid);
                                                    reader = command.ExecuteReader();
                                                    
                                                }
                                                else
                                                {
                                                    // The default recipient query adds the operation
                                                    // match and the user match to the date window.
                                                    // sEventOperation is still empty here, because only
                                                    // the all-users loop assigns it.
                                                    command = new SqlCommand("select [UserId],[Operations],[Creation Date],[EventDetails] from " + tablename + " where [Creation Date] >= '" + fromDateString + "' and [Creation Date] <='" + endDateString + "'" + " and ([Operations] = @operation or [Operations] = @eventOperation) and ([UserId]= @userId or [UserId]= @selectedUserId)", connection);
                                                    command.Parameters.AddWithValue("@operation", Table);
                                                    command.Parameters.AddWithValue("@eventOperation", sEventOperation);
                                                    command.Parameters.AddWithValue("@userId", Userid.ToLower());
                                                    command.Parameters.AddWithValue("@selectedUserId", selectedUserid);
                                                    reader = command.ExecuteReader();
                                                    // The columns are created on the first pass only.
                                                    // Every later pass adds its rows under the same four
                                                    // columns.
                                                    if (resultTable.Columns.Count == 0)
                                                    {
                                                        resultTable.Columns.Add("User Name", typeof(string));
                                                        resultTable.Columns.Add("Operations", typeof(string));
                                                        resultTable.Columns.Add("Creation Date", typeof(DateTime));
                                                        resultTable.Columns.Add("EventDetails", typeof(string));
                                                    }
                                                }
                                                // The read loop is shared by both variants above,
                                                // since both select the same four columns in the
                                                // same order.
                                                if (reader.HasRows)
                                                {
                                                    while (reader.Read() == true)
                                                    {
                                                        resultTable.Rows.Add(reader[0], reader[1], reader[2], reader[3]);
                                                    }
                                                }
                                                // Closing the reader before the next user's query
                                                // keeps a single open reader on the connection.
                                                reader.Close();
                                                command.Dispose();
                                            }
                                            catch (Exception ex)
                                            {
                                                // A failure for one user, such as a row that does
                                                // not fit the DateTime column, is logged. It also
                                                // skips that reader's Close and that command's
                                                // Dispose.
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "btnSearchNow_Click", ex.Message);
                                            }

                                        }

                                    }

                                }
                                catch (Exception ex)
                                {
                                    // This catch takes exceptions from the table and user loops,
                                    // such as a null tablesToFilter. It logs them and moves on to
                                    // the next event name.
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "btnSearchNow_Click", ex.Message);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                SqlConnection connection = null;
                System.Data.OleDb.OleDbConnection OleConnection = null;
                SQLiteConnection sqlconn = null;
                // The fixed name and the tenant name together form the SQLite file name. A tenant
                // T gives the file GetAllValues2_T.sqlite under the DB\AuditDB folder beneath the
                // log folder.
                string dbName = "GetAllValues2";

                string sDBPath = string.Format("{0}\\{1}\\{2}\\{3}_{4}.sqlite", sLogFolder, "DB", "AuditDB", dbName, taskDetails.TenantName);
                // For SQLite the server values are empty. The file path and the table-creation
                // name passed here are what identify the store. Queries run only when the call
                // succeeds and sqlconn is not null.
                if (Common.OpenSQLConnection("", "", "", 0, "", out connection, out OleConnection, out sqlconn, (short)DataSource.Sqlite, "CreateAuditReportTables", sDBPath) == true && sqlconn != null)
                {
                    // As on the server path, a null recipient collection means all users.
                    if (Valuestore.RecipientCollection == null)
                    {
                        // The loops are nested the other way round from the server path. Here
                        // Table is the table name and Table1 is the event name, so a break leaves
                        // the event-name loop and the next table name runs the branch again.
                        foreach (string Table in tablesToFilter)
                        {
                            try
                            {
                                foreach (string Table1 in eventNames)
                                {
                                    string fromDateString = String.Empty;
                                    string endDateString = String.Empty;
                                    if (fromDate.HasValue && endDate.HasValue)
                                    {
                                        fromDateString = fromDate.Value.Date.ToString("yyyy-MM-dd");
                                        endDateString = endDate.Value.AddDays(1).Date.ToString("yyyy-MM-dd");
                                    }
                                    // Unlike the server path, there is no Rows.Count check here.
                                    // Each table name clears the table and rebuilds the report.
                                    if (taskDetails.ReportName == "AuditsiteAdministration4")
                                    {
                                        // As on the server path, the task's setting chooses the
                                        // Inactive layout or the other layout.
                                        reportStartText = taskDetails.UsersTypeSiteAdmin;
                                        retryCount = taskDetails.OtherReportsRecentDays;
                                        resultTable.Columns.Clear();
                                        resultTable.Rows.Clear();
                                        if (reportStartText == "Inactive")
                                        {
                                            resultTable.Columns.Add("User Name", typeof(string));
                                            resultTable.Columns.Add("Last Activity Date", typeof(string));
                                            resultTable.Columns.Add("Operations", typeof(string));
                                            string date = string.Empty;
                                            string ops = string.Empty;
                                            string id = string.Empty;

                                            // In SQLite, when max() is the only aggregate, the
                                            // bare Operations column comes from the row holding
                                            // that maximum. So this returns each user's latest
                                            // operation, keeping users whose latest row falls on
                                            // or after the bound.
                                            SQLiteCommand cmd1 = new SQLiteCommand(string.Format("select [UserId], max([Creation Date]),[Operations] from SharePointtbl group by [UserId] having max([Creation Date]) >= '{0}'", fromDateString), sqlconn);
                                            SQLiteDataReader reader2 = cmd1.ExecuteReader();
                                            List<string> userIdsList = new List<string>();
                                            // SQLite readers on the same connection do not block
                                            // each other, so reader2 stays open while the next
                                            // query runs.
                                            if (reader2.HasRows)
                                            {
                                                try
                                                {
                                                    while (reader2.Read())
                                                    {
                                                        userIdsList.Add(reader2[0].ToString().ToLower());
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "getvaluesfromdb", ex.Message);
                                                }
                                            }


                                            // This second query keeps users whose latest Creation
                                            // Date is at or before the bound. They are listed with
                                            // their latest date and operation, as on the server
                                            // path.
                                            cmd = new SQLiteCommand(string.Format("select [UserId], max([Creation Date]),[Operations] from SharePointtbl group by [UserId] having max([Creation Date]) <= '{0}'", fromDateString), sqlconn);
                                            reader1 = cmd.ExecuteReader();
                                            if (reader1.HasRows)
                                            {
                                                try
                                                {
                                                    while (reader1.Read())
                                                    {
                                                        id = reader1[0].ToString();
                                                        date = reader1[1].ToString();
                                                        ops = reader1[2].ToString();
                                                        // lastActivityByUser is not cleared between table
                                                        // passes. A second pass that adds the same user
                                                        // throws, and the catch then logs the exception and
                                                        // stops reading.
                                                        lastActivityByUser.Add(id.ToLower(), new ReportInfo { SettingValue = date, SettingOwner = ops });
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "getvaluesfromdb", ex.Message);
                                                }
                                            }
                                            else
                                            {
                                                foreach (string u in emailAddresses)
                                                {
                                                    if (!userIdsList.Contains(u.ToLower()))
                                                    {
                                                        date = "No activites performed by this user recently";
                                                        ops = "";
                                                        // Here the indexer assigns the placeholder, so an
                                                        // address already in the dictionary is overwritten
                                                        // instead of throwing.
                                                        lastActivityByUser[u.ToLower()] = new ReportInfo { SettingValue = date, SettingOwner = ops };
                                                    }
                                                }
                                            }
                                            // Any address that is neither listed nor recently
                                            // active gets the placeholder, in the same way as the
                                            // trace on the server path.
                                            if (lastActivityByUser.Count < emailAddresses.Count)
                                            {
                                                foreach (string u in emailAddresses)
                                                {
                                                    if (!(lastActivityByUser.ContainsKey(u.ToLower()) || userIdsList.Contains(u.ToLower())))
                                                    {
                                                        date = "No activites performed by this user recently";
                                                        ops = "";
                                                        lastActivityByUser.Add(u.ToLower(), new ReportInfo { SettingValue = date, SettingOwner = ops });
                                                    }
                                                }
                                            }

                                            // Each dictionary entry is copied into the three
                                            // string columns, and a failed row is logged.
                                            foreach (KeyValuePair<string, ReportInfo> row in lastActivityByUser)
                                            {
                                                try
                                                {
                                                    resultTable.Rows.Add(row.Key, row.Value.SettingValue, row.Value.SettingOwner);
                                                }
                                                catch (Exception ex)
                                                {
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "getvaluesfromdb", ex.Message);
                                                }
                                            }


                                        }
                                        else
                                        {
                                            resultTable.Columns.Add("User Name", typeof(string));
                                            resultTable.Columns.Add("Last Activity Date", typeof(DateTime));
                                            resultTable.Columns.Add("Operations", typeof(string));

                                            // MAX with group by gives one row per user: the latest
                                            // Creation Date on or after the bound, with the
                                            // operations of that row.
                                            cmd = new SQLiteCommand("select [UserId],MAX([Creation Date]),[Operations] from SharePointtbl  where [Creation Date] >= '" + fromDateString + "'group by [UserId]", sqlconn);
                                            reader1 = cmd.ExecuteReader();
                                            if (reader1.HasRows)
                                            {
                                                while (reader1.Read())
                                                {
                                                    try
                                                    {
                                                        resultTable.Rows.Add(reader1[0], reader1[1], reader1[2]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "getvaluesfromdb", ex.Message);
                                                    }
                                                }
                                            }
                                        }
                                        // Disposing and breaking here ends the event-name loop for
                                        // this table. The finally below then disposes cmd a second
                                        // time.
                                        cmd.Dispose();
                                        break;
                                    }
                                    else if (taskDetails.ReportName == "AuditsiteAdministration5")
                                    {
                                        resultTable.Columns.Clear();
                                        resultTable.Rows.Clear();
                                        try
                                        {
                                            resultTable.Columns.Add("User Name", typeof(string));
                                            resultTable.Columns.Add("Operations", typeof(string));
                                            resultTable.Columns.Add("Last Accessed Date", typeof(DateTime));
                                            resultTable.Columns.Add("EventDetails", typeof(string));
                                            // group by [Identity] collapses rows that share an
                                            // Identity into one result row. Its other columns come
                                            // from one of the rows in that group.
                                            cmd = new SQLiteCommand("select [UserId],[Operations],[Creation Date],[EventDetails] from SharePointtbl where [Creation Date] >= '" + fromDateString + "' and [Creation Date] <='" + endDateString + "' group by [Identity]", sqlconn);
                                            reader1 = cmd.ExecuteReader();
                                            if (reader1.HasRows)
                                            {
                                                while (reader1.Read())
                                                {
                                                    try
                                                    {
                                                        
                                                        // Rows that do not fit the DateTime column are
                                                        // logged and skipped, one row at a time.
                                                        resultTable.Rows.Add(reader1[0], reader1[1], reader1[2], reader1[3]);


                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "getvaluesfromdb", ex.Message);
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "getvaluesfromdb", ex.Message);
                                        }
                                        cmd.Dispose();
                                        break;
                                    }
                                    else if (taskDetails.ReportName == "AuditsiteAdministration6")
                                    {
                                        resultTable.Columns.Clear();
                                        resultTable.Rows.Clear();
                                        try
                                        {
                                            resultTable.Columns.Add("SiteUrl", typeof(string));
                                            resultTable.Columns.Add("ObjectId", typeof(string));
                                            resultTable.Columns.Add("Operations", typeof(string));
                                            resultTable.Columns.Add("Last Accessed User", typeof(string));
                                            resultTable.Columns.Add("Last Activity Date", typeof(DateTime));
                                            resultTable.Columns.Add("EventDetails", typeof(string));
                                            // This combines the FileAccessed substring filter with
                                            // the Identity grouping, so each Identity appears
                                            // once.
                                            cmd = new SQLiteCommand("select [UserId],[Operations],[Creation Date],[EventDetails] from SharePointtbl where [Creation Date] >= '" + fromDateString + "' and [Creation Date] <='" + endDateString + "' and [Operations] like '%FileAccessed%' group by [Identity]", sqlconn);
                                            reader1 = cmd.ExecuteReader();
                                            if (reader1.HasRows)
                                            {
                                                while (reader1.Read())
                                                {
                                                    try
                                                    {
                                                        string eventDetails = reader1[3].ToString();
                                                        string siteurl = ExtractSiteUrl(eventDetails);
                                                        string objectid = ExtractObjectId(eventDetails);
                                                        // The column order matches the server version: site
                                                        // URL, object id, operations, user, date and
                                                        // details.
                                                        resultTable.Rows.Add(siteurl, objectid, reader1[1], reader1[0], reader1[2], reader1[3]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "getvaluesfromdb", ex.Message);
                                                    }
                                                }
                                            }
                                        }

                                        catch (Exception ex)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "getvaluesfromdb", ex.Message);
                                        }

                                        cmd.Dispose();
                                        break;
                                    }
                                    else if (taskDetails.ReportName == "AuditUser4")
                                    {
                                        // This report keeps its columns across passes and has no
                                        // break, so every table and event name pair appends rows.
                                        // BuildLastLoginReport reshapes the result at the end.
                                        if (resultTable.Columns.Count == 0)
                                        {
                                            resultTable.Columns.Add("User Name", typeof(string));
                                            resultTable.Columns.Add("Operations", typeof(string));
                                            resultTable.Columns.Add("Creation Date", typeof(DateTime));
                                            resultTable.Columns.Add("EventDetails", typeof(string));
                                        }

                                        // The window runs from 90 days before now up to today,
                                        // both formatted as yyyy-MM-dd in the invariant culture.
                                        // It ignores fromDate and endDate. Run on the 100th day of
                                        // a year, the window starts on the 10th day.
                                        DateTime now = DateTime.Now;
                                        object date1 = ConvertValueToDbType(now.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture), "");
                                        now = DateTime.Now;
                                        now = now.AddDays(-90);
                                        object date2 = ConvertValueToDbType(now.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture), "");
                                        // The values returned by ConvertValueToDbType are joined
                                        // into the text. Here only the event name is passed as a
                                        // parameter, with no second operation test.
                                        cmd = new SQLiteCommand("select [UserId],[Operations],[Creation Date],[EventDetails] from " + Table + " where [Creation Date] >= '" + date2 + "' and [Creation Date] <='" + date1 + "'" + " and ([Operations] = @operation) group by [Identity]", sqlconn);
                                        cmd.Parameters.AddWithValue("@operation", Table1);
                                        reader1 = cmd.ExecuteReader();
                                        if (reader1.HasRows)
                                        {
                                            while (reader1.Read())
                                            {
                                                try
                                                {
                                                    resultTable.Rows.Add(reader1[0], reader1[1], reader1[2], reader1[3]);
                                                }
                                                catch (Exception ex)
                                                {
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "getvaluesfromdb", ex.Message);
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // The default SQLite query matches the event name or the
                                        // empty sEventOperation, and groups by Identity, within
                                        // the usual window.
                                        cmd = new SQLiteCommand("select [UserId],[Operations],[Creation Date],[EventDetails] from " + Table + " where [Creation Date] >= '" + fromDateString + "' and [Creation Date] <='" + endDateString + "'" + " and ([Operations] = @operation or [Operations] = @eventOperation) group by [Identity]", sqlconn);
                                        cmd.Parameters.AddWithValue("@operation", Table1);
                                        cmd.Parameters.AddWithValue("@eventOperation", sEventOperation);
                                        reader1 = cmd.ExecuteReader();
                                        // The first pass sets the four-column layout, and every
                                        // later table and event pair appends to it.
                                        if (resultTable.Columns.Count == 0)
                                        {
                                            resultTable.Columns.Add("User Name", typeof(string));
                                            resultTable.Columns.Add("Operations", typeof(string));
                                            resultTable.Columns.Add("Creation Date", typeof(DateTime));
                                            resultTable.Columns.Add("EventDetails", typeof(string));
                                        }
                                        if (reader1.HasRows)
                                        {
                                            while (reader1.Read())
                                            {
                                                try
                                                {
                                                    resultTable.Rows.Add(reader1[0], reader1[1], reader1[2], reader1[3]);
                                                }
                                                catch (Exception ex)
                                                {
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "getvaluesfromdb", ex.Message);
                                                }
                                            }
                                        }
                                        // Each pass disposes its own command. The finally disposes
                                        // the last one again after the event-name loop ends.
                                        cmd.Dispose();

                                    }


                                }
                            }
                            catch (Exception ex)
                            {
                                // An exception anywhere in a table's pass is logged, and the loop
                                // continues with the next table name.
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "getvaluesfromdb", ex.Message);
                            }
                            finally
                            {
                                // The finally disposes whatever cmd references at the end of each
                                // table pass, whether the pass ended normally or by exception.
                                cmd.Dispose();
                            }

                        }
                    }
                    else if (Valuestore.RecipientCollection != null)
                    {
                        // The date strings follow the same rules as on the other paths.
                        string fromDateString = String.Empty;
                        string endDateString = String.Empty;
                        if (fromDate.HasValue && endDate.HasValue)
                        {
                            fromDateString = fromDate.Value.Date.ToString("yyyy-MM-dd");
                            endDateString = endDate.Value.AddDays(1).Date.ToString("yyyy-MM-dd");
                        }
                        foreach (KeyValuePair<string, string[]> pair in Valuestore.RecipientCollection)
                        {
                            try
                            {
                                // The keys are added without lowercasing on this path. For a key
                                // MixedCase, Userid is mixedcase and selectedUserid stays
                                // MixedCase, so the query matches either spelling.
                                selectedUserids.Add(pair.Key);
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "btnSearchNow_Click", ex.Message);
                            }
                        }
                        // As on the server recipient path, the outer loop is event names, then
                        // table names, then users. A failure is logged at the table level or at
                        // the event-name level.
                        foreach (string Table in eventNames)
                        {
                            try
                            {
                                foreach (string tablename in tablesToFilter)
                                {
                                    try
                                    {
                                        foreach (string selectedUserid in selectedUserids)
                                        {
                                            string Userid = selectedUserid.ToLower();
                                            // This variant ignores both the event name and the
                                            // table name, so each pair appends every user's
                                            // grouped rows again.
                                            if (taskDetails.ReportName == "AuditsiteAdministration5")
                                            {
                                                if (resultTable.Columns.Count == 0)
                                                {
                                                    resultTable.Columns.Add("User Name", typeof(string));
                                                    resultTable.Columns.Add("Operations", typeof(string));
                                                    resultTable.Columns.Add("Last Accessed Date", typeof(DateTime));
                                                    resultTable.Columns.Add("EventDetails", typeof(string));
                                                }
                                                // Grouping by Identity collapses rows that share an
                                                // Identity for this user within the window.
                                                cmd = new SQLiteCommand("select [UserId],[Operations],[Creation Date],[EventDetails] from SharePointtbl where [Creation Date] >= '" + fromDateString + "' and [Creation Date] <='" + endDateString + "' and ([UserId]= @userId or [UserId]= @selectedUserId) group by [Identity]", sqlconn);
                                                cmd.Parameters.AddWithValue("@userId", Userid);
                                                cmd.Parameters.AddWithValue("@selectedUserId", selectedUserid);
                                                reader1 = cmd.ExecuteReader();
                                            }
                                            else
                                            {
                                                // As on the server path, the SQLite query uses the
                                                // yyyy-MM-dd strings with the extended end day.
                                                cmd = new SQLiteCommand("select [UserId],[Operations],[Creation Date],[EventDetails] from " + tablename + " where [Creation Date] >= '" + fromDateString + "' and [Creation Date] <='" + endDateString + "'" + "and ([Operations] = @operation or [Operations] = @eventOperation) and ([UserId]= @userId or [UserId]= @selectedUserId) group by [Identity]", sqlconn);
                                                cmd.Parameters.AddWithValue("@operation", Table);
                                                cmd.Parameters.AddWithValue("@eventOperation", sEventOperation);
                                                cmd.Parameters.AddWithValue("@userId", Userid.ToLower());
                                                cmd.Parameters.AddWithValue("@selectedUserId", selectedUserid);
                                                reader1 = cmd.ExecuteReader();
                                                if (resultTable.Columns.Count == 0)
                                                {
                                                    resultTable.Columns.Add("User Name", typeof(string));
                                                    resultTable.Columns.Add("Operations", typeof(string));
                                                    resultTable.Columns.Add("Creation Date", typeof(DateTime));
                                                    resultTable.Columns.Add("EventDetails", typeof(string));
                                                }
                                            }
                                            // An exception while reading is logged, and the
                                            // command is still disposed below.
                                            if (reader1.HasRows)
                                            {
                                                try
                                                {
                                                    while (reader1.Read() == true)
                                                    {
                                                        resultTable.Rows.Add(reader1[0], reader1[1], reader1[2], reader1[3]);
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "getvaluesfromdb", ex.Message);
                                                }
                                            }

                                            // Each user's command is disposed before the next one
                                            // is built. The reader is left for disposal with its
                                            // command.
                                            cmd.Dispose();
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "getvaluesfromdb", ex.Message);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "getvaluesfromdb", ex.Message);
                            }
                        }
                    }
                }
            }
            // AuditUser4 needs a further pass over the raw rows. Every other report is sent
            // exactly as it was built.
            filtertbl = new DataTable();
            if (taskDetails.ReportName == "AuditUser4")
            {
                filtertbl = BuildLastLoginReport(resultTable);
            }
            else
            {
                filtertbl = resultTable;
            }
            // Export runs before mail when both are chosen. Each step first sets the status label
            // and a marquee progress bar.
            if (taskDetails.ExportChecked)
            {
                // WinForms controls must be touched on their own thread. When this runs on a
                // worker thread, Invoke sends the update to the UI thread and waits for it to
                // finish.
                if (this.InvokeRequired)
                    this.Invoke((MethodInvoker)(() => { StatusLabel.Text = "Exporting report data..."; progressBar.Style = ProgressBarStyle.Marquee; }));
                else
                { StatusLabel.Text = "Exporting report data..."; progressBar.Style = ProgressBarStyle.Marquee; }
                // The exporter receives the same table object that mail will use next.
                ExportTableToFile(filtertbl);
            }
            // Mail is checked on its own, so a task can mail without exporting.
            if (taskDetails.EmailChecked)
            {
                if (this.InvokeRequired)
                    this.Invoke((MethodInvoker)(() => { StatusLabel.Text = "Mailing report data..."; progressBar.Style = ProgressBarStyle.Marquee; }));
                else
                { StatusLabel.Text = "Mailing report data..."; progressBar.Style = ProgressBarStyle.Marquee; }
                // The table is sent after the status update, whether or not it was exported first.
                SendReportByEmail(filtertbl);
            }
        }
    }
}

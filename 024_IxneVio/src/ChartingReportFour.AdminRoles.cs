/*
 * Collects the users who hold privileged admin roles through the Graph API, saves them as a
 * numbered session in a report table, and shows one session in the grdUser grid. FillAdminRole
 * reads a stored session and ensures the table exists. It then either binds that session's rows to
 * the grid or calls EnumerateAdminRole when no session is known or the shown one is older than the
 * retention setting. EnumerateAdminRole pages through roles, assignments and users, writes one row
 * per assignment through WritetoDatabase, then calls FillAdminRole with the new session so the
 * fresh rows appear. Both methods get their connection and DBType (0 OleDb, 1 SQL Server, 2
 * SQLite) from the same settings file.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using System;
using System.Security;
using System.Globalization;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Net.Http;
using System.Text;
using System.Web;
using MailSuite.Support.GraphProperties;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Label = System.Windows.Controls.Label;
using DataGrid = System.Windows.Controls.DataGrid;

namespace IxneVio
{
    public partial class ChartingReportFour
    {
        /// <summary>
        /// Runs a full collection pass synchronously. Every HTTP call blocks on .Result, so the
        /// method returns only after all pages and users are fetched and saved. doCheck controls
        /// both starting and stopping the loading panel. Almost every failure is logged and
        /// swallowed, so callers never see an exception.
        /// </summary>
        private void EnumerateAdminRole(string UserName, string Password, bool doCheck, bool doHide)
        {
            try
            {

                // Only callers that pass doCheck get the loading panel. FillAdminRole passes false
                // because it manages the panel itself.
                if (doCheck)
                {
                    LoadingPanelStart();
                }
                try
                {
                    // BeginInvoke queues the status text on the UI thread and does not wait. A
                    // failure to queue is only logged, and the collection goes on.
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                    {
                        objStatusUpdater.OnProcessStatusUpdate("Collecting report data...");
                    }));
                }
                catch (Exception ex)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateAdminRole - Collecting Data ", ex.Message);
                }
                int sessionIndex;
                // Starting as an empty string means that if the MAX query below throws, the check
                // further down still sees an empty value and picks session 1.
                object lastRun = "";
                // Must match the table name in FillAdminRole. Both methods read and write the same
                // table.
                const string tabName1 = "GetAdminRole_tbl_1";
                // Taken once, so every row from this run carries the same timestamp. The same
                // value is passed to FillAdminRole, where it drives the retention-age check.
                DateTime currentDate = DateTime.Now;
                SPOnlineReporter.DatabaseSettings DBClass = new SPOnlineReporter.DatabaseSettings();
                string logfolder = MailSuite.Support.Common.getLogFOlder();
                string DBSettingFile = $@"{logfolder}\{"Pelvera Office 365 Management Suite Settings"}\{"ServerSettings"}.XML";
                string authentication = string.Empty;
                string username = string.Empty;
                string passwordEncri = string.Empty;
                short portNumber = 0;
                short DBType = 0;
                // Returns the connection object and sets DBType through the ref arguments. The
                // other ref values are filled but not read afterwards in this method.
                var Connection = DBClass.GetSqlServerSettingsFromXML(DBSettingFile, ref portNumber, ref authentication, ref username, ref passwordEncri, ref DBType, MailSuite.Support.Valuestore.TenantName);


                var format = MailSuite.Support.Common.ConvertValueToDbtype( DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture),"System.DateTime", DBType);

                try
                {
                    // Each branch casts the shared connection to the provider matching DBType. A
                    // DBType outside 0 to 2 runs no query, and lastRun stays empty.
                    if (DBType == 0)
                    {
                        OleDbConnection accessConnection = (OleDbConnection)Connection;
                        var sqlConnection = new SqlConnection();
                        using (var sqlCmd = new OleDbCommand("select MAX([Session Index]) from " + tabName1, accessConnection))
                        {
                            // MAX over an empty table returns DBNull, whose string form is empty.
                            // The check below then treats it the same as a failed query.
                            lastRun = sqlCmd.ExecuteScalar();
                        }
                    }
                    else if (DBType == 1)
                    {
                        SqlConnection sqlConnection = (SqlConnection)Connection;
                        var accessConnection = new OleDbConnection();
                        using (var sqlCmd = new SqlCommand("select MAX([Session Index]) from " + tabName1, sqlConnection))
                        {
                            lastRun = sqlCmd.ExecuteScalar();
                        }
                    }
                    else if (DBType == 2)
                    {
                        SQLiteConnection sqlConnection = (SQLiteConnection)Connection;
                        var accessConnection = new OleDbConnection();
                        using (var sqlCmd = new SQLiteCommand("select MAX([Session Index]) from " + tabName1, sqlConnection))
                        {
                            lastRun = sqlCmd.ExecuteScalar();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "enumerateadminrole", ex.Message);
                }
                // Example: a stored maximum of 4 gives sessionIndex 5, and an empty table gives 1.
                // int.Parse on a non-integer value throws to the outermost catch, and the run ends
                // with only a log entry.
                if (!string.IsNullOrEmpty(lastRun.ToString()))
                {
                    sessionIndex = int.Parse(lastRun.ToString());
                    sessionIndex++;
                }
                else
                {
                    sessionIndex = 1;
                }
                
                 // Holds every role from every page. The assignment requests start only after the
                 // role paging has fully finished.
                 var aadGroupRoles = new List<RolePropertyBag>();

                RoleRootObject adminRoleList = new RoleRootObject();
                // Declared outside the role loop, so it is shared by all roles. Each role's paging
                // loop ends with nextPage empty, which lets the next role start from its own
                // assignments URL rather than a leftover page link.
                RoleMemberRootObject adminRoleMemberList = new RoleMemberRootObject();
                PropertyBag rootObject = new PropertyBag();
                // Columns added by name only default to string, so values are stored as text.
                // WritetoDatabase uses these names directly as the INSERT column list, so they
                // must match the columns of GetAdminRole_tbl_1.
                DataTable UserListTable = new DataTable();
                UserListTable.Columns.Add("User Name");
                UserListTable.Columns.Add("Role Name");
                UserListTable.Columns.Add("Mail Address");
                UserListTable.Columns.Add("Session Index");
                UserListTable.Columns.Add("Current Date");

                try
                {

                    // One token is used as the bearer credential for every request in this run,
                    // including all pages and all user lookups.
                    string dtGraphClient = MailSuite.Support.Common.GetAuthResult();
                    var httpClient1 = new HttpClient();
                    httpClient1.DefaultRequestHeaders.Add("Authorization", "Bearer " + dtGraphClient);

                    // Only the first request uses this URL. Later iterations switch to the
                    // nextPage link returned by the previous page.
                    string apiUrl = MailSuite.Support.Valuestore.AzureResourceUrl + "/beta/privilegedRoles";
                    do
                    {
                        // On the first pass the new RoleRootObject has no nextPage, so the base
                        // URL is kept.
                        if (!string.IsNullOrEmpty(adminRoleList.nextPage))
                        {
                            apiUrl = adminRoleList.nextPage;
                        }
                        HttpResponseMessage responseMsg1 = httpClient1.GetAsync(apiUrl, HttpCompletionOption.ResponseContentRead).Result;
                        // The body is HTML-decoded here and parsed as it is. The body is still
                        // parsed when the status is not a success; a body without a value list
                        // then makes the foreach throw, and the outer catch ends the whole
                        // collection.
                        string content1 = HttpUtility.HtmlDecode(responseMsg1.Content.ReadAsStringAsync().Result);
                        // A non-success status is only logged, and the body is still deserialized
                        // below. The empty catch keeps a logging failure from stopping the loop.
                        try
                        {
                            if (!responseMsg1.IsSuccessStatusCode)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Enumerateadminrole", responseMsg1.ReasonPhrase);
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Enumerateadminrole", content1);
                            }
                        }
                        catch
                        {
                        }
                        // Replacing adminRoleList with the current page makes the loop condition
                        // test this page's nextPage. Paging stops at the first page without one.
                        adminRoleList = JsonConvert.DeserializeObject<RoleRootObject>(content1);
                        foreach (var role in adminRoleList.value)
                        {
                            try
                            {
                                // The role list is gathered in memory. Nothing is written to the
                                // database until all roles and members have been processed.
                                aadGroupRoles.Add(role);
                            }
                            catch (Exception ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "enumerateadminrole", ex.Message);
                            }
                        }
                    } while (!string.IsNullOrEmpty(adminRoleList.nextPage));

                    // With no roles, no further requests are made, no rows are built, and the
                    // later Rows.Count check skips the database write.
                    if (aadGroupRoles.Count > 0)
                    {
                        foreach (var AADGroup in aadGroupRoles)
                        {
                            // A failure anywhere in one role's paging is caught here. That role's
                            // remaining pages are skipped and the loop moves on to the next role.
                            try
                            {
                                // Builds the assignments URL from the role's id. The beta endpoint
                                // is used here, while user lookups go to v1.0.
                                string apiUrl1 = string.Format(MailSuite.Support.Valuestore.AzureResourceUrl + "/beta/privilegedRoles/{0}/assignments", AADGroup.id);
                                do
                                {
                                    if (!string.IsNullOrEmpty(adminRoleMemberList.nextPage))
                                    {
                                        apiUrl1 = adminRoleMemberList.nextPage;
                                    }
                                    // Same blocking request and log-only status handling as the
                                    // role pages. The decoded body is deserialized whatever the
                                    // status.
                                    HttpResponseMessage responseMsg2 = httpClient1.GetAsync(apiUrl1, HttpCompletionOption.ResponseContentRead).Result;
                                    string content2 = HttpUtility.HtmlDecode(responseMsg2.Content.ReadAsStringAsync().Result);
                                    try
                                    {
                                        if (!responseMsg2.IsSuccessStatusCode)
                                        {
                                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Enumerateadminrole", responseMsg2.ReasonPhrase);
                                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Enumerateadminrole", content2);
                                        }
                                    }
                                    catch
                                    {

                                    }
                                    // Overwrites the shared member list with this page. Its
                                    // nextPage decides whether this role needs another request.
                                    adminRoleMemberList = JsonConvert.DeserializeObject<RoleMemberRootObject>(content2);
                                    // Each assignment costs one more GET for its user, so a run
                                    // makes one request per assignment on top of the paged role
                                    // and assignment calls.
                                    foreach (var grpMember in adminRoleMemberList.value)
                                    {
                                        try
                                        {
                                            string apiUrl2 = string.Format(MailSuite.Support.Valuestore.AzureResourceUrl + "/v1.0/users/{0}", grpMember.userId);
                                            HttpResponseMessage responseMsg3 = httpClient1.GetAsync(apiUrl2, HttpCompletionOption.ResponseContentRead).Result;
                                            // Unlike the role and assignment bodies, the user body
                                            // is not HTML-decoded before it is deserialized.
                                            string content3 = responseMsg3.Content.ReadAsStringAsync().Result;
                                            try
                                            {
                                                if (!responseMsg3.IsSuccessStatusCode)
                                                {
                                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Enumerateadminrole", responseMsg3.ReasonPhrase);
                                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Enumerateadminrole", content3);
                                                }
                                            }
                                            catch
                                            { }
                                            // If this user's response cannot be deserialized or
                                            // lacks fields, the inner catch logs it and only this
                                            // member is skipped.
                                            rootObject = JsonConvert.DeserializeObject<PropertyBag>(content3);
                                            // One row per assignment. A user holding two roles
                                            // produces two rows, differing only in Role Name.
                                            DataRow dr = UserListTable.NewRow();
                                            dr["User Name"] = rootObject.displayName;
                                            dr["Mail Address"] = rootObject.userPrincipalName;
                                            dr["Role Name"] = AADGroup.name;
                                            // All rows from this run share this session index,
                                            // which FillAdminRole later uses to select exactly
                                            // this run's rows.
                                            dr["Session Index"] = sessionIndex;
                                            dr["Current Date"] = currentDate;
                                            UserListTable.Rows.Add(dr);
                                            // Marks all rows as unchanged. WritetoDatabase walks
                                            // the Rows collection directly, so row state does not
                                            // affect what is inserted.
                                            UserListTable.AcceptChanges();

                                        }
                                        catch (Exception ex)
                                        {
                                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "enumerateadminrole", ex.Message);
                                        }

                                    }

                                } while (!string.IsNullOrEmpty(adminRoleMemberList.nextPage));
                            }
                            catch (Exception ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "enumerateadminrole", ex.Message);
                            }
                        }
                    }
                    // With no rows, nothing is saved and FillAdminRole is not called. The grid
                    // keeps its previous contents, and DataNotAvailable is not reached from this
                    // path.
                    if (UserListTable.Rows.Count > 0)
                    {

                        // Rows are saved before FillAdminRole runs, because FillAdminRole reloads
                        // the grid from the database by session index, not from UserListTable.
                        WritetoDatabase(Connection, UserListTable, tabName1);

                        // doStart is false, so FillAdminRole uses the given session and timestamp.
                        // Because currentDate is only moments old, the retention check there
                        // normally shows the rows rather than collecting again.
                        FillAdminRole(false, sessionIndex, currentDate);
                    }
                }
                catch (Exception ex)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName,
                        "EnumerateAdminrole - PsCredentials ", ex.Message);
                }

                // When cancellation has been flagged through isProcessEnded, the panel is left for
                // the cancellation path to handle.
                if (doCheck && !isProcessEnded)
                {
                    LoadingPanelStop(false);
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "enumerateadminrole", ex.Message);
            }
        }
        /// <summary>
        /// Inserts every row of the given table into tblName, one INSERT per row, with values
        /// passed as positional parameters. The branch is chosen by connection type: SqlConnection
        /// gets per-row commands, and everything else is cast to SQLiteConnection and written
        /// inside one transaction. Errors are logged, not thrown.
        /// </summary>
        private void WritetoDatabase(object connection, DataTable publicFolderTable, string tblName)
        {
            try
            {
                // An object's ToString here yields its type name. For example,
                // "System.Data.SqlClient.SqlConnection" lowercased contains "sqlconnection", but
                // "sqliteconnection" does not. Any non-SQL Server connection therefore takes the
                // else branch, where a cast failure lands in the outer catch.
                if (connection.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection sqlConnection = (SqlConnection)connection;
                    try
                    {
                        foreach (DataRow dataRow in publicFolderTable.Rows)
                        {
                            // The column list is rebuilt for every row, although it is the same
                            // for each row of the table.
                            StringBuilder sbInsertQuery = new StringBuilder();
                            sbInsertQuery.Append($"INSERT INTO [{tblName}] ");
                            sbInsertQuery.Append("(");
                            foreach (DataColumn column in publicFolderTable.Columns)
                            {
                                try
                                {
                                    sbInsertQuery.Append($"[{column.ColumnName}], ");
                                }
                                catch (Exception ex)
                                {
                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WritetoDatabase", ex.Message);
                                }
                            }
                            // Removes only the trailing comma and leaves its space. Example:
                            // "([User Name], [Role Name], " becomes "([User Name], [Role Name] "
                            // and then "([User Name], [Role Name] )".
                            sbInsertQuery.Remove(sbInsertQuery.Length - 2, 1);
                            sbInsertQuery.Append(")");

                            sbInsertQuery.Append(" VALUES (");
                            // A new command per row, so the parameter collection starts empty each
                            // time.
                            SqlCommand insertCmd = new SqlCommand();
                            int parameterIndex = 0;
                            foreach (DataColumn column in publicFolderTable.Columns)
                            {
                                string columnValue = dataRow[column.ColumnName].ToString();
                                // An empty value, which includes DBNull after ToString, becomes
                                // null here and is sent as DBNull.Value below. Empty text is
                                // therefore stored as NULL, not as an empty string.
                                if (columnValue == "")
                                {
                                    columnValue = null;
                                }
                                // Applies only to columns typed DateTime. It reparses the text in
                                // the current culture and rewrites it as MM/dd/yyyy HH:mm:ss in
                                // the invariant culture.
                                if (column.DataType.FullName == "System.DateTime")
                                {
                                    if (columnValue != null)
                                    {
                                        columnValue = Convert.ToDateTime(columnValue, CultureInfo.CurrentCulture)
                                            .ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                                    }
                                    else
                                    {
                                        columnValue = null;
                                    }
                                }
                                // Parameters are named @p0, @p1 and so on, in column order. The
                                // VALUES list is appended in the same loop, so names and columns
                                // stay aligned.
                                string parameterName = "@p" + parameterIndex++;
                                insertCmd.Parameters.AddWithValue(parameterName, (object)columnValue ?? DBNull.Value);
                                sbInsertQuery.Append($"{parameterName}, ");
                            }
                            sbInsertQuery.Remove(sbInsertQuery.Length - 2, 1);
                            var insertQuery = sbInsertQuery.Append(")").ToString();
                            insertCmd.CommandText = insertQuery;
                            insertCmd.Connection = sqlConnection;
                            // Each row commits on its own. The catch sits outside the row loop, so
                            // a failing row stops all later rows while earlier rows stay saved.
                            insertCmd.ExecuteNonQuery();
                        }
                    }
                    catch (Exception ex)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "writetodatabase", ex.Message);
                    }
                }
                else
                {
                    var sqLiteConnection = (SQLiteConnection)connection;
                    try
                    {
                        SQLiteCommand sqlite_cmd;
                        // A single command is reused for all rows, which is why its parameters are
                        // cleared at the start of each row.
                        sqlite_cmd = sqLiteConnection.CreateCommand();
                        // All inserts run in one transaction. If any row throws, the catch is
                        // reached before Commit, so the batch is not committed.
                        var transaction = sqLiteConnection.BeginTransaction();
                        foreach (DataRow dataRow in publicFolderTable.Rows)
                        {
                            StringBuilder sbInsertQuery = new StringBuilder();
                            sbInsertQuery.Append($"INSERT INTO [{tblName}] ");
                            sbInsertQuery.Append("(");
                            foreach (DataColumn column in publicFolderTable.Columns)
                            {
                                try
                                {
                                    sbInsertQuery.Append($"[{column.ColumnName}], ");
                                }
                                catch (Exception ex)
                                {
                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WritetoDatabase", ex.Message);
                                }
                            }
                            sbInsertQuery.Remove(sbInsertQuery.Length - 2, 1);
                            sbInsertQuery.Append(")");

                            sbInsertQuery.Append(" VALUES (");
                            sqlite_cmd.Parameters.Clear();
                            int parameterIndex = 0;
                            foreach (DataColumn column in publicFolderTable.Columns)
                            {
                                string columnValue = dataRow[column.ColumnName].ToString();
                                if (columnValue == "")
                                {
                                    columnValue = null;
                                }
                                if (column.DataType.FullName == "System.DateTime")
                                {
                                    columnValue = Convert.ToDateTime(columnValue, CultureInfo.CurrentCulture).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                                }
                                string parameterName = "@p" + parameterIndex++;
                                sqlite_cmd.Parameters.AddWithValue(parameterName, (object)columnValue ?? DBNull.Value);
                                sbInsertQuery.Append($"{parameterName}, ");
                            }
                            sbInsertQuery.Remove(sbInsertQuery.Length - 2, 1);
                            var insertQuery = sbInsertQuery.Append(")").ToString();
                            // A column name that already carries brackets, such as "[X]", comes
                            // out as "[[X]]" after wrapping. These replacements collapse it back
                            // to "[X]". Values are parameters and never appear in this text.
                            if (insertQuery.ToLower().Contains("[["))
                                insertQuery = insertQuery.Replace("[[", "[");
                            if (insertQuery.ToLower().Contains("]]"))
                                insertQuery = insertQuery.Replace("]]", "]");

                            sqlite_cmd.CommandText = insertQuery;
                            sqlite_cmd.ExecuteNonQuery();
                        }
                        // Commit happens only after every row has executed without an exception.
                        transaction.Commit();
                        sqlite_cmd.Dispose();
                    }
                    catch (Exception ex)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "writetodatabase", ex.Message);
                    }
                }

            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WritetoDatabase", ex.Message);
            }
        }
        /// <summary>
        /// sessionIndex -1 means no session is known yet. currentDate defaults to
        /// DateTime.MinValue. With doStart, the session is looked up in the database and the
        /// loading panel is stopped at the end. Without doStart, the given session and timestamp
        /// are used as they are.
        /// </summary>
        public void FillAdminRole(bool doStart, int sessionIndex = -1, DateTime currentDate = new DateTime())
        {
            try
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    // Status text priority: doStart wins, then cancellation, then the normal
                    // loading message.
                    if (doStart)
                    {
                        objStatusUpdater.OnProcessStatusUpdate("Checking report data from last run...");
                    }
                    else if (isProcessEnded)
                    {
                        objStatusUpdater.OnProcessStatusUpdate("Cancellation in process...");
                    }
                    else
                    {
                        objStatusUpdater.OnProcessStatusUpdate("Loading report data...");
                    }

                }));
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FillAdminRole - Loading Data ", ex.Message);
            }
            try
            {
                const string tabName1 = "GetAdminRole_tbl_1";
                // Only the rows are cleared. The columns stay, and the adapter Fill below adds any
                // columns the table lacks.
                grdUserTable.Rows.Clear();

                SPOnlineReporter.DatabaseSettings DBClass = new SPOnlineReporter.DatabaseSettings();
                string logfolder = MailSuite.Support.Common.getLogFOlder();
                string DBSettingFile = $@"{logfolder}\{"Pelvera Office 365 Management Suite Settings"}\{"ServerSettings"}.XML";
                string authentication = string.Empty;
                string username = string.Empty;
                string passwordEncri = string.Empty;
                short portNumber = 0;
                short DBType = 0;
                var Connection = DBClass.GetSqlServerSettingsFromXML(DBSettingFile, ref portNumber, ref authentication, ref username, ref passwordEncri, ref DBType, MailSuite.Support.Valuestore.TenantName);

                object lastRun = "";
                try
                {
                    // Only a starting call asks for the latest session. Other callers supply the
                    // session they just wrote.
                    if (doStart)
                    {
                        if (DBType == 0)
                        {
                            OleDbConnection accessConnection = (OleDbConnection)Connection;
                            var sqlConnection = new SqlConnection();
                            using (var sqlCmd = new OleDbCommand("select MAX([Session Index]) from " + tabName1, accessConnection))
                            {
                                lastRun = sqlCmd.ExecuteScalar();
                            }
                        }
                        else if (DBType == 1)
                        {
                            SqlConnection sqlConnection = (SqlConnection)Connection;
                            var accessConnection = new OleDbConnection();
                            using (var sqlCmd = new SqlCommand("select MAX([Session Index]) from " + tabName1, sqlConnection))
                            {
                                lastRun = sqlCmd.ExecuteScalar();
                            }
                        }
                        else if (DBType == 2)
                        {
                            SQLiteConnection sqlConnection = (SQLiteConnection)Connection;
                            var accessConnection = new OleDbConnection();
                            using (var sqlCmd = new SQLiteCommand("select MAX([Session Index]) from " + tabName1, sqlConnection))
                            {
                                lastRun = sqlCmd.ExecuteScalar();
                            }
                        }
                        if (!string.IsNullOrEmpty(lastRun.ToString()))
                        {
                            // Unlike EnumerateAdminRole, the maximum is not incremented, so the
                            // most recent stored session is shown. An empty table returns DBNull,
                            // and sessionIndex stays -1.
                            sessionIndex = int.Parse(lastRun.ToString());
                        }
                    }
                }
                catch (Exception ex)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FillMailcountchart", ex.Message);
                }
                // The table is created for SQL Server and SQLite only. This step runs after the
                // MAX query, so on a first run that query throws and sessionIndex stays -1. The
                // table is then created here, and the -1 check below starts a collection.
                if (DBType == 1)
                {
                    SqlConnection sqlConnection = (SqlConnection)Connection;
                    var accessConnection = new OleDbConnection();
                    var sqliteConnection = new SQLiteConnection();
                    // The helper takes one connection of each provider plus a type code. New,
                    // unconnected objects fill the two slots that do not match the current
                    // database.
                    var isTblExists = DoesTableExistInDatabase(tabName1, sqlConnection, accessConnection, sqliteConnection, 1);
                    if (!isTblExists)
                    {
                        // create table if not exist
                        using (var sqlCmd = new SqlCommand("CREATE TABLE " + tabName1 + " ([User Name] [nvarchar](max) NULL, [Role Name][nvarchar](max) NULL, [Mail Address][nvarchar](max) NULL, [Session Index] [int] NULL, [Current Date] [datetime] NULL)", sqlConnection))
                        {
                            sqlCmd.ExecuteNonQuery();
                        }
                    }
                }
                else if (DBType == 2)
                {
                    var sqlConnection = new SqlConnection();
                    var accessConnection = new OleDbConnection();
                    SQLiteConnection sqliteConnection = (SQLiteConnection)Connection;
                    var isTblExists = DoesTableExistInDatabase(tabName1, sqlConnection, accessConnection, sqliteConnection, DBType);
                    if (!isTblExists)
                    {
                        // create table if not exist
                        using (var sqlCmd = new SQLiteCommand("CREATE TABLE " + tabName1 + " ([User Name] [nvarchar] NULL, [Role Name][nvarchar] NULL, [Mail Address][nvarchar] NULL, [Session Index] [int] NULL, [Current Date] [datetime] NULL)", sqliteConnection))
                        {
                            sqlCmd.ExecuteNonQuery();
                        }
                    }
                }



                // Reaching the else branch with -1 triggers a fresh collection instead of a load.
                if (sessionIndex != -1)
                {
                    if (DBType == 0)
                    {
                        OleDbConnection accessConnection = (OleDbConnection)Connection;
                        // sessionIndex is an int, so concatenating it puts only a number into the
                        // WHERE clause.
                        using (
                            var cmd =
                                new OleDbCommand(
                                    "select [User Name], [Mail Address], [Role Name] from " + tabName1 +
                                    " where [Session Index] = " + sessionIndex, accessConnection))
                        {
                            using (var dataAdapter = new OleDbDataAdapter(cmd))
                            {
                                dataAdapter.Fill(grdUserTable);
                            }
                        }
                    }
                    else if (DBType == 1)
                    {
                        SqlConnection sqlConnection = (SqlConnection)Connection;
                        using (
                            var cmd =
                                new SqlCommand(
                                    "select [User Name], [Mail Address], [Role Name] from " + tabName1 +
                                    " where [Session Index] = " + sessionIndex, sqlConnection))
                        {
                            using (var dataAdapter = new SqlDataAdapter(cmd))
                            {
                                dataAdapter.Fill(grdUserTable);
                            }
                        }
                    }
                    else if (DBType == 2)
                    {
                        SQLiteConnection sqlconConnection = (SQLiteConnection)Connection;
                        using (
                            var cmd =
                                new SQLiteCommand(
                                    "select [User Name], [Mail Address], [Role Name] from " + tabName1 +
                                    " where [Session Index] = " + sessionIndex, sqlconConnection))
                        {
                            using (var dataAdapter = new SQLiteDataAdapter(cmd))
                            {
                                dataAdapter.Fill(grdUserTable);
                            }
                        }
                    }
                    // No matching rows means there is nothing to show for this session, and
                    // DataNotAvailable is called instead of a collection.
                    if (grdUserTable.Rows.Count != 0)
                    {
                        // Export and email are enabled as soon as stored rows exist, even when the
                        // age check below then starts a new collection.
                        Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                        {
                            btnExport.IsEnabled = true;
                            btnEmail.IsEnabled = true;
                        }));
                        // Compares whole-day age with the retention setting. Example: with the
                        // default currentDate of year 1, the age is over 700,000 days, so unless
                        // the setting is larger, a starting call always re-collects. After
                        // EnumerateAdminRole, the age is near zero and the grid is shown.
                        if ((DateTime.Now - currentDate).TotalDays < MailSuite.Support.Valuestore.DataRetentionSettings)
                        {
                            Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                            {
                                
                                // Columns are rebuilt from grdUserTable on every load, so the grid
                                // always matches the three selected fields.
                                grdUser.Columns.Clear();
                                grdUser.ItemsSource = null;
                                foreach (DataColumn column in grdUserTable.Columns)
                                {
                                    try
                                    {
                                        var dataGridTextColumn = new DataGridTextColumn();
                                        dataGridTextColumn.Header = column.ColumnName;
                                        dataGridTextColumn.Binding = new Binding(column.ColumnName);
                                        // Size-to-cells widths with a 150 to 300 pixel clamp. Text
                                        // that would exceed 300 pixels wraps through the element
                                        // styles set next.
                                        dataGridTextColumn.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                                        dataGridTextColumn.MaxWidth = 300;
                                        dataGridTextColumn.MinWidth = 150;
                                        Style textblockStyle = new Style(typeof(TextBlock));
                                        textblockStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                                        dataGridTextColumn.ElementStyle = textblockStyle;
                                        Style textboxStyle = new Style(typeof(TextBox));
                                        textboxStyle.Setters.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap));
                                        // The editing style gets the same wrapping, so the cell
                                        // keeps its layout while being edited.
                                        dataGridTextColumn.EditingElementStyle = textboxStyle;
                                        grdUser.Columns.Add(dataGridTextColumn);
                                    }
                                    catch (Exception ex)
                                    {
                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "filladminrole", ex.Message);
                                    }
                                }
                                var data = grdUserTable.DefaultView;
                                // Binding the DataTable's default view shows rows in the order the
                                // adapter returned them.
                                grdUser.ItemsSource = data;
                                lblNumDays1.Content = "List of Users with Admin Roles";
                                try
                                {
                                    // MAX([Current Date]) spans the whole table, not just the
                                    // loaded session. The label shows the newest collection time
                                    // stored.
                                    object lastRefresh = null;
                                    if (DBType == 0)
                                    {
                                        OleDbConnection accessConnection = (OleDbConnection)Connection;
                                        var sqlConnection = new SqlConnection();
                                        using (var sqlCmd = new OleDbCommand("select MAX([Current Date]) from " + tabName1, accessConnection))
                                        {
                                            lastRefresh = sqlCmd.ExecuteScalar();
                                        }
                                    }
                                    else if (DBType == 1)
                                    {
                                        SqlConnection sqlConnection = (SqlConnection)Connection;
                                        var accessConnection = new OleDbConnection();
                                        using (var sqlCmd = new SqlCommand("select MAX([Current Date]) from " + tabName1, sqlConnection))
                                        {
                                            lastRefresh = sqlCmd.ExecuteScalar();
                                        }
                                    }
                                    else if (DBType == 2)
                                    {
                                        SQLiteConnection sqlConnection = (SQLiteConnection)Connection;
                                        var accessConnection = new OleDbConnection();
                                        using (var sqlCmd = new SQLiteCommand("select MAX([Current Date]) from " + tabName1, sqlConnection))
                                        {
                                            lastRefresh = sqlCmd.ExecuteScalar();
                                        }
                                    }
                                    // DBNull becomes an empty string, which leaves the label
                                    // blank. Otherwise the value is parsed and shown in the
                                    // current culture's date format.
                                    if (!string.IsNullOrEmpty(lastRefresh.ToString()))
                                    {
                                        lastRefresh = DateTime.Parse(lastRefresh.ToString());
                                    }
                                    lblChartRefreshText.Text = lastRefresh.ToString();
                                }
                                catch (Exception ex)
                                {
                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Filladminrole", ex.Message);
                                }
                            }));
                        }
                        else
                        {
                            // The stored data is older than the retention limit, so a new pass
                            // runs without doCheck. That pass calls back into this method with the
                            // new session.
                            EnumerateAdminRole(MailSuite.Support.Valuestore.UserName.ToString(), MailSuite.Support.Valuestore.Password.ToString(),
                               false, false);
                        }
                    }
                    else
                    {
                        // No rows for the session. The grid stays empty, and handling is left to
                        // DataNotAvailable.
                        DataNotAvailable();
                    }
                }
                else
                {
                    // No session could be found, because the table is empty or the lookup failed,
                    // so data is collected from scratch.
                    EnumerateAdminRole(MailSuite.Support.Valuestore.UserName.ToString(), MailSuite.Support.Valuestore.Password.ToString(), false,
                        false);
                }
                // Runs after any nested collection has returned, because EnumerateAdminRole is
                // called directly and blocks until it is done.
                if (doStart)
                {
                    LoadingPanelStop(false);
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FillAdminRole - End", ex.Message);
            }
        }
    }
}

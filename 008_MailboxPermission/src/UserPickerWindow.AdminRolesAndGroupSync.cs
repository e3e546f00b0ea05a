/*
 * Builds cached directory tables for the picker window from two sources, Graph-style REST calls
 * under Valuestore.AzureResourceUrl and Exchange cmdlets run in a PowerShell runspace. For admin
 * roles, EnumerateUserID pages through the assignments of each role ID and fills adminRoleMembers
 * with user ID to role name. It then hands that map to GenerateAdminRoleData, which looks up each
 * user and writes one row per user. For groups, SyncGroups lists every distribution group and
 * calls executeMailMsg per group to store its members, then stores the group rows. Every writer
 * shares the connection, cacheTableName, SessionID, sourceRows and lastFetchTime fields, and picks
 * SqlBulkCopy or per-row parameterized INSERTs run by ExecuteInsert.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Globalization;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net.Http;
using System.Text;
using System.Web;
using System.Windows;
using MailSuite.Support;
using GraphProperties = MailSuite.Support.GraphProperties;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Pelvera.Office.Application.Logging;

namespace MailboxPermission {
    public partial class UserPickerWindow : Window, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector {
        #region Add Admin Role Members
        // Fetches the admin role members
        private void EnumerateUserID(Dictionary<string, string> devMails) {
            // The keys of devMails are put into the assignments URL, and the value under the
            // current key is stored as the role name for every user that request returns.
            // adminRoleMembers is a field, so users already in it from earlier calls keep their
            // earlier role.
            try {
                // Gets every role name from devMails once, in dictionary order, and is then passed
                // on to GenerateAdminRoleData.
                List<string> configurationList = new List<string>();
                // Declared outside the loops, so it always holds the most recently parsed page.
                JObject UserRows = null;
                // Each role ID is handled on its own, and one role's failure does not stop the
                // others.
                foreach (string UserID in devMails.Keys) {
                   
                        try {                            
                            // A token is fetched and a new HttpClient is built for every role ID,
                            // so every role's requests use a fresh bearer header.
                            string GraphToken = Common.GetAuthResult();
                            var httpClient = new HttpClient();
                            httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + GraphToken);
                            string requestUrl = string.Format(Valuestore.AzureResourceUrl + "/beta/privilegedroles/{0}/assignments", UserID);
                           
                            // Only nextPage is used from this object. It starts empty, so the
                            // first pass requests the URL built from the role ID, and later passes
                            // follow the link taken from the previous page.
                            GraphProperties.RootObject dBRooter = new GraphProperties.RootObject();
                            do {
                                if (!string.IsNullOrEmpty(dBRooter.nextPage)) {
                                    requestUrl = dBRooter.nextPage;
                                }
                                // .Result blocks the calling thread until the whole body is read,
                                // so pages are fetched one after another.
                                HttpResponseMessage response = httpClient.GetAsync(requestUrl, HttpCompletionOption.ResponseContentRead).Result;
                                // HtmlDecode turns HTML entities such as &amp; back into plain
                                // characters before the text is parsed as JSON.
                                var result = HttpUtility.HtmlDecode(response.Content.ReadAsStringAsync().Result);
                                try {
                                    // A failed status is only logged. The body is still parsed
                                    // below, and an error body without a "value" array makes the
                                    // foreach throw, which the outer catch logs before moving to
                                    // the next role ID.
                                    if (!response.IsSuccessStatusCode) {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateAdminRole", response.ReasonPhrase);
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateAdminRole", result);
                                    }
                                }
                                catch {};
                                // The body is parsed as returned, so escape sequences in the
                                // payload are interpreted rather than removed. The string is
                                // deserialized, turned back into text, and then parsed as a
                                // JObject.
                                UserRows = JObject.Parse(JsonConvert.DeserializeObject(result).ToString());
                                // Casting a missing property gives null, so the last page ends the
                                // do-while loop.
                                dBRooter.nextPage = (string)UserRows["@odata.nextLink"];
                                // Adds only while the list is shorter than the dictionary.
                                // Example: with 3 roles the first page adds 3 names. After that 3
                                // > 3 is false, so later pages and roles add nothing.
                                if (devMails.Values.Count > configurationList.Count) {
                                    foreach (string role in devMails.Values) {
                                        configurationList.Add(role);
                                    }
                                }
                                // Each item must carry userId and roleId. If either is missing,
                                // ToString throws, the item is logged and skipped, and the rest of
                                // the page goes on.
                                foreach (JToken rowData in UserRows["value"]) {
                                    try {
                                        // The user ID becomes the dictionary key that
                                        // GenerateAdminRoleData later puts into the /users/{id}
                                        // URL.
                                        string UserName = rowData["userId"].ToString();
                                        string RoleID = rowData["roleId"].ToString();
                                        // A user is kept once, with the first role seen for
                                        // that user. Later assignments for the same user are
                                        // skipped.
                                        if (!adminRoleMembers.ContainsKey(UserName)) {
                                            adminRoleMembers.Add(UserName, devMails[UserID]);
                                        }
                                    }
                                    catch (Exception ex) {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSpecificIdValue()", ex.Message);
                                    }
                                }
                            } while (!string.IsNullOrEmpty(dBRooter.nextPage));
                           
                        }
                        catch (Exception ex) {
                            // Catches network, status and parse failures for this role ID. Users
                            // already added from earlier pages of the same role stay in
                            // adminRoleMembers.
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSpecificIdValue()", ex.Message);
                        }
                    
                }
                // Runs even when every role failed. In that case adminRoleMembers may be empty and no rows are
                // written.
                GenerateAdminRoleData(adminRoleMembers, configurationList);
            }
            catch (Exception ex) {
                // Only failures outside the per-role handling land here, including any exception
                // GenerateAdminRoleData lets escape.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateAdminRoleData()", ex.Message);
            }
        }
        /// <summary>
        /// Looks up each collected user, builds one row per user, caches the rows in
        /// Cache_Admin1_RoleMembers on whichever backend connection is, then shows the run time in lblLastSync.
        /// </summary>
        private void GenerateAdminRoleData(Dictionary<string, string> DictObjs, List<string> configurationList) {
            try {
                // Taken once, so every row of this run and the lblLastSync text share one
                // timestamp.
                DateTime QDate = DateTime.Now;
                // cacheTableName is a shared field. It stays set after this method returns, and
                // executeMailMsg writes to whatever it names.
                cacheTableName = "Cache_Admin1_RoleMembers";
                JObject UserRows = null;
                // These values are declared outside the user loop. Displayname and Email are
                // cleared before each user's details are read, so a missing field leaves that
                // cell empty.
                string Displayname = string.Empty, Email = string.Empty, RoleName = string.Empty;
                // All columns are untyped strings. Distinguished Name and Role Member Type are
                // never filled here, so the OLE DB and SQLite paths store them as DBNull.
                DataTable dtData = new DataTable();
                dtData.Columns.Add("Display Name");
                dtData.Columns.Add("E-mail Address");
                dtData.Columns.Add("Distinguished Name");
                dtData.Columns.Add("Role Name");
                dtData.Columns.Add("Role Member Type");
                dtData.Columns.Add("Session Index");
                dtData.Columns.Add("Current Date");
                try {
                    // With UseMFA on, no user is looked up. The table stays empty and only the
                    // timestamp and label are updated.
                    if (!Valuestore.UseMFA) {
                        // Each key of DictObjs is a user ID. Its value is the role name that is
                        // copied into the row.
                        foreach (string UserID in DictObjs.Keys) {
                            try {                               
                                // As in EnumerateUserID, every user gets its own token and
                                // HttpClient.
                                string GraphToken = Common.GetAuthResult();
                                var httpClient = new HttpClient();
                                httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + GraphToken);
                                string requestUrl = string.Format(Valuestore.AzureResourceUrl + "/v1.0/users/{0}", UserID);
                               
                                GraphProperties.RootObject dBRooter = new GraphProperties.RootObject();
                                // Nothing in this loop assigns dBRooter.nextPage, so the body runs
                                // once per user.
                                do {
                                    if (!string.IsNullOrEmpty(dBRooter.nextPage)) {
                                        requestUrl = dBRooter.nextPage;
                                    }
                                    HttpResponseMessage response = httpClient.GetAsync(requestUrl, HttpCompletionOption.ResponseContentRead).Result;
                                    // Unlike the assignments call, this body is parsed without
                                    // HtmlDecode.
                                    var result = response.Content.ReadAsStringAsync().Result;
                                    try {
                                        if (!response.IsSuccessStatusCode) {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateAdminRole", response.ReasonPhrase);
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateAdminRole", result);
                                        }
                                    }
                                    catch {};
                                    // An error body that is still valid JSON parses fine and lacks
                                    // displayName, so its row is added with only the role name.
                                    // Text that is not JSON throws, and that user is skipped by
                                    // the catch below.
                                    UserRows = JObject.Parse(JsonConvert.DeserializeObject(result).ToString());
                                    RoleName = DictObjs[UserID];
                                    Displayname = string.Empty;
                                    Email = string.Empty;
                                    // Scans only top-level properties and matches the key names
                                    // exactly, case included.
                                    foreach (KeyValuePair<string, JToken> row in UserRows) {
                                        try {
                                            if (row.Key == "displayName") {
                                                Displayname = row.Value.ToString();
                                            }
                                            if (row.Key == "userPrincipalName") {
                                                Email = row.Value.ToString();
                                            }
                                        }
                                        catch (Exception ex) {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateAdminRoleData()", ex.Message);
                                        }
                                    }
                                    DataRow dr = dtData.NewRow();
                                    dr["Display Name"] = Displayname;
                                    dr["E-mail Address"] = Email;
                                    dr["Role Name"] = RoleName;
                                    // Rows are stamped with the next session number (SessionID + 1)
                                    // rather than the current one.
                                    dr["Session Index"] = SessionID + 1;
                                    // The date is formatted with the invariant culture as
                                    // month/day/year and 24-hour time, so the text given to
                                    // convertvaluetodbtype does not depend on the machine's locale.
                                    dr["Current Date"] = convertvaluetodbtype(QDate.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                    // Exactly one row per user that parsed, so a user in DictObjs
                                    // can appear at most once.
                                    dtData.Rows.Add(dr);
                                    dtData.AcceptChanges();
                                } while (!string.IsNullOrEmpty(dBRooter.nextPage));
                               
                            }
                            catch (Exception ex) {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateAdminRoleData()", ex.Message);
                            }
                        }
                    }
                }
                catch (Exception ex) {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAdminRoleMembers", ex.Message);
                }
                // Both branches record the run time and update the label. Only a non-empty table
                // is written to the database.
                if (dtData.Rows.Count > 0) {
                    
                   
                    // The backend is picked from the text of the connection object, which names
                    // its type, such as SqlConnection or OleDbConnection. "sqliteconnection" does
                    // not contain "sqlconnection", and any other type falls through to the SQLite
                    // cast.
                    if (connection.ToString().ToLower().Contains("sqlconnection")) {
                        SqlConnection conn = (SqlConnection)connection;
                        try {
                            // An error from Open, such as the connection already being open, is
                            // swallowed, and the writes below go ahead on the connection as it
                            // stands.
                            conn.Open();
                        }
                        catch { };
                        // No column mappings are set, so columns match by position. The target
                        // table needs these seven columns in this order. BatchSize 100 sends rows
                        // in groups of 100, and a timeout of 0 means no time limit.
                        using (SqlBulkCopy sqlBulkCopy = new SqlBulkCopy(conn)) {
                            sqlBulkCopy.BatchSize = 100;
                            sqlBulkCopy.BulkCopyTimeout = 0;
                            sqlBulkCopy.DestinationTableName = cacheTableName;
                            sqlBulkCopy.WriteToServer(dtData);
                        }
                        // The cached table is read back into sourceRows after the insert, so sourceRows reflects
                        // the stored rows.
                        sourceRows = getRecordsFromSql(string.Format("[dbo].[{0}]", cacheTableName), conn, "") as DataTable;
                    }
                    else if (connection.ToString().ToLower().Contains("oledbconnection")) {
                        // OLE DB has no bulk copy here, so each row is sent as its own
                        // parameterized INSERT.
                        OleDbConnection conn = (OleDbConnection)connection;
                        try {
                            conn.Open();
                        }
                        catch { };
                        foreach (DataRow dr1 in dtData.Rows) {
                            try {
                                var stringBuilder = new StringBuilder();
                                // The table name goes into the SQL text in brackets, and the
                                // values go in as parameters.
                                stringBuilder.Append(string.Format("INSERT INTO [{0}] ", cacheTableName));
                                stringBuilder.Append("(");

                                foreach (DataColumn dc in dtData.Columns) {
                                    try {
                                        // Every column name is wrapped in brackets and followed by
                                        // ", ".
                                        stringBuilder.Append(string.Format("[{0}], ", dc.ColumnName));
                                    }
                                    catch (Exception ex) {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAdminRoleMembers", ex.Message);
                                    }
                                }

                                // Removes only the comma of the trailing ", ", so the list ends
                                // "[A], [B] )" and the space stays, which SQL accepts.
                                stringBuilder.Remove(stringBuilder.Length - 2, 1);
                                stringBuilder.Append(")");
                                stringBuilder.Append(" VALUES (");

                                // Built in column order, so the nth value lines up with the nth
                                // placeholder.
                                List<object> values = new List<object>();
                                foreach (DataColumn dc in dtData.Columns) {
                                    string strData = dr1[dc.ColumnName].ToString();
                                    // An empty cell and a DBNull cell both give "" from ToString,
                                    // and both are stored as DBNull.
                                    if (strData == "") {
                                        strData = null;
                                    }
                                    // OLE DB text commands bind "?" markers by position, so the @p
                                    // names that ExecuteInsert gives are not used for matching.
                                    stringBuilder.Append("?, ");
                                    values.Add((object)strData ?? DBNull.Value);

                                }

                                stringBuilder.Remove(stringBuilder.Length - 2, 1);
                                string SQL = stringBuilder.Append(")").ToString();
                                // Collapses doubled brackets, as in "[[Name]]", which would appear
                                // if a name were already bracketed.
                                if (SQL.ToLower().Contains("[[")) {
                                    SQL = SQL.Replace("[[", "[");
                                }
                                if (SQL.ToLower().Contains("]]")) {
                                    SQL = SQL.Replace("]]", "]");
                                }
                                // One command per row. A failed row is logged and the next row is
                                // still tried.
                                ExecuteInsert(new OleDbCommand(SQL, conn), values);
                            }
                            catch (Exception ex) {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAdminRoleMembers", ex.Message);
                            }
                        }

                        // Reloads the whole cache table into sourceRows after the inserts.
                        sourceRows = getRecordsFromMdb(cacheTableName, conn, "") as DataTable;
                    }
                    else {
                        // The SQLite path builds the same INSERT but uses named placeholders.
                        SQLiteConnection conn = (SQLiteConnection)connection;
                        try {
                            conn.Open();
                        }
                        catch { };
                        foreach (DataRow dr1 in dtData.Rows) {
                            try {
                                var stringBuilder = new StringBuilder();
                                stringBuilder.Append(string.Format("INSERT INTO [{0}] ", cacheTableName));
                                stringBuilder.Append("(");

                                foreach (DataColumn dc in dtData.Columns) {
                                    try {
                                        stringBuilder.Append(string.Format("[{0}], ", dc.ColumnName));
                                    }
                                    catch (Exception ex) {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAdminRoleMembers", ex.Message);
                                    }
                                }

                                stringBuilder.Remove(stringBuilder.Length - 2, 1);
                                stringBuilder.Append(")");
                                stringBuilder.Append(" VALUES (");

                                List<object> values = new List<object>();
                                foreach (DataColumn dc in dtData.Columns) {
                                    string strData = dr1[dc.ColumnName].ToString();
                                    if (strData == "") {
                                        strData = null;
                                    }
                                    // The placeholder index is taken before the value is added.
                                    // Example: seven columns give @p0 to @p6, and these are the
                                    // same names ExecuteInsert gives a fresh command.
                                    stringBuilder.Append(string.Format("@p{0}, ", values.Count));
                                    values.Add((object)strData ?? DBNull.Value);

                                }

                                stringBuilder.Remove(stringBuilder.Length - 2, 1);
                              
                                {
                                  
                                    string SQL = stringBuilder.Append(")").ToString();
                                    if (SQL.ToLower().Contains("[[")) {
                                        SQL = SQL.Replace("[[", "[");
                                    }
                                    if (SQL.ToLower().Contains("]]")) {
                                        SQL = SQL.Replace("]]", "]");
                                    }
                                    ExecuteInsert(new SQLiteCommand(SQL, conn), values);
                                }
                            }
                            catch (Exception ex) {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAdminRoleMembers", ex.Message);
                            }
                        }
                        // Reloads the SQLite cache table into sourceRows, the same as the other
                        // two backends.
                        sourceRows = getRecordsFromSqlite(cacheTableName, conn, "") as DataTable;
                    }
                    // lastFetchTime gets this run's timestamp. The label is set through the Dispatcher
                    // because this code may run off the UI thread, and Invoke waits until the
                    // label is set.
                    lastFetchTime = QDate;
                    // lblLastSync shows the run start time in the current culture's default
                    // format.
                    this.Dispatcher.Invoke(new Action(() => {
                        lblLastSync.Content = lastFetchTime.ToString();
                    }));
                }
                else {
                    // The time is recorded even when nothing was written, so the label still moves
                    // forward after an empty or failed run.
                    lastFetchTime = QDate;
                    this.Dispatcher.Invoke(new Action(() => {
                        lblLastSync.Content = lastFetchTime.ToString();
                    }));
                }
            }
            catch (Exception ex) {
                // Catches failures in the database writes, such as a failed cast or bulk copy, and
                // the label is then not updated.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAdminRoleMembers", ex.Message);
            }
        }

        #endregion
        #region Add Distribution List  
        /// <summary>
        /// dtData is replaced, not filled in place, so through ref the caller gets a new table
        /// holding only group rows. myRun must already be open and connected for the cmdlets to
        /// run.
        /// </summary>
        private void SyncGroups(string who, string scope, string wss, WSManConnectionInfo connectionInfo, ref DataTable dtData, Runspace myRun) {
            try {
                // One timestamp for every group row of this call. Each executeMailMsg call takes
                // its own.
                DateTime runTime = DateTime.Now;
                PowerShell shell = null;
                // Invoke runs on the UI thread and waits, so the progress bar is visible before
                // the cmdlet starts.
                this.Dispatcher.Invoke(new Action(() => {
                    pbLoading.Visibility = Visibility.Visible;
                    pbLoading.IsIndeterminate = true;
                }));
                dtData = new DataTable();
                dtData.Columns.Add("Display Name");
                dtData.Columns.Add("E-mail Address");
                dtData.Columns.Add("Distinguished Name");
                dtData.Columns.Add("Alias");
                dtData.Columns.Add("Identity");
                dtData.Columns.Add("ObjectType");
                dtData.Columns.Add("Recipient Type");
                dtData.Columns.Add("Created Date");
                dtData.Columns.Add("Modified Date");
                dtData.Columns.Add("Session Index");
                dtData.Columns.Add("Current Date");
                dtData.Columns.Add("Context Login");
                try {
                    try {
                        // ResultSize unlimited asks for every distribution group, not a
                        // default-limited page.
                        shell = PowerShell.Create().AddCommand("Get-DistributionGroup");
                        shell.AddParameter("-ResultSize", "unlimited");
                        shell.Runspace = myRun;
                        // Runs synchronously on the runspace and returns all groups at once.
                        Collection<PSObject> result1 = shell.Invoke();
                        if (result1 != null && result1.Count > 0) {
                            foreach (var group in result1) {
                                DataRow dr = dtData.NewRow();
                                // A missing or null property makes ToString throw. That ends the
                                // loop for the remaining groups, but the rows already added are
                                // still written below.
                                dr["Display Name"] = group.Properties["DisplayName"].Value.ToString();
                                dr["E-mail Address"] = group.Properties["primarysmtpaddress"].Value.ToString();
                                dr["Distinguished Name"] = group.Properties["DistinguishedName"].Value.ToString();
                                dr["Alias"] = group.Properties["Alias"].Value.ToString();
                                dr["Identity"] = group.Properties["Identity"].Value.ToString();
                                dr["ObjectType"] = "group";
                                dr["Recipient Type"] = group.Properties["RecipientType"].Value.ToString();
                                // The dates are stored as the objects the cmdlet returns, and the
                                // string column converts them to text.
                                dr["Created Date"] = group.Properties["WhenCreated"].Value;
                                dr["Modified Date"] = group.Properties["WhenChanged"].Value;
                                // Group rows and their member rows both get SessionID + 1, which
                                // groups them into one session.
                                dr["Session Index"] = SessionID + 1;
                                dr["Current Date"] = convertvaluetodbtype(runTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                dr["Context Login"] = Environment.UserDomainName + "\\" + Environment.UserName;
                                dtData.Rows.Add(dr);
                                dtData.AcceptChanges();
                                // Each group's members are fetched and written right away on the
                                // same runspace, before any group row reaches the database.
                                executeMailMsg(group.Properties["Identity"].Value.ToString(), wss, connectionInfo, myRun);
                            }
                        }
                    }
                    catch (Exception ex) {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetGroups", ex.Message);
                    }
                    finally {
                        // Without MFA the runspace is closed here, so the caller cannot reuse it.
                        // Setting myRun to null changes only this method's copy of the reference.
                        // With MFA the runspace is left open.
                        if (!Valuestore.UseMFA) {
                            myRun.Dispose();
                            myRun.Close();
                            myRun = null;
                        }
                        shell.Dispose();
                        shell = null;
                    }
                    // Nothing is written and lastFetchTime is left alone when no group was read.
                    if (dtData.Rows.Count > 0) {
                        // The table name is set only after all groups are enumerated. The member
                        // writes made earlier in executeMailMsg go to whichever table cacheTableName named
                        // at that time.
                        cacheTableName = "Cache_Groups";
                        // Same backend choice as for admin roles. The bulk copy maps these twelve
                        // columns by position to Cache_Groups.
                        if (connection.ToString().ToLower().Contains("sqlconnection")) {
                            SqlConnection conn = (SqlConnection)connection;
                            try {
                                conn.Open();
                            }
                            catch { };
                            using (SqlBulkCopy sqlBulkCopy = new SqlBulkCopy(conn)) {
                                sqlBulkCopy.BatchSize = 100;
                                sqlBulkCopy.BulkCopyTimeout = 0;
                                sqlBulkCopy.DestinationTableName = cacheTableName;
                                sqlBulkCopy.WriteToServer(dtData);
                            }
                        }
                        else if (connection.ToString().ToLower().Contains("oledbconnection")) {
                            // One parameterized INSERT with "?" markers per group row. A failed
                            // row is logged and skipped.
                            OleDbConnection conn = (OleDbConnection)connection;
                            try {
                                conn.Open();
                            }
                            catch { };
                            foreach (DataRow dr1 in dtData.Rows) {
                                try {
                                    var stringBuilder = new StringBuilder();
                                    stringBuilder.Append(string.Format("INSERT INTO [{0}] ", cacheTableName));
                                    stringBuilder.Append("(");

                                    foreach (DataColumn dc in dtData.Columns) {
                                        try {
                                            stringBuilder.Append(string.Format("[{0}], ", dc.ColumnName));
                                        }
                                        catch (Exception ex) {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetGroups", ex.Message);
                                        }
                                    }

                                    stringBuilder.Remove(stringBuilder.Length - 2, 1);
                                    stringBuilder.Append(")");
                                    stringBuilder.Append(" VALUES (");

                                    List<object> values = new List<object>();
                                    foreach (DataColumn dc in dtData.Columns) {
                                        string strData = dr1[dc.ColumnName].ToString();
                                        if (strData == "") {
                                            strData = null;
                                        }
                                        stringBuilder.Append("?, ");
                                        values.Add((object)strData ?? DBNull.Value);

                                    }

                                    stringBuilder.Remove(stringBuilder.Length - 2, 1);
                                    string SQL = stringBuilder.Append(")").ToString();
                                    if (SQL.ToLower().Contains("[[")) {
                                        SQL = SQL.Replace("[[", "[");
                                    }
                                    if (SQL.ToLower().Contains("]]")) {
                                        SQL = SQL.Replace("]]", "]");
                                    }
                                    ExecuteInsert(new OleDbCommand(SQL, conn), values);
                                }
                                catch (Exception ex) {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetGroups", ex.Message);
                                }
                            }
                        }
                        else {
                            // SQLite gets named @p placeholders that match the parameter names
                            // ExecuteInsert assigns.
                            SQLiteConnection conn = (SQLiteConnection)connection;
                            try {
                                conn.Open();
                            }
                            catch { };
                            foreach (DataRow dr1 in dtData.Rows) {
                                try {
                                    var stringBuilder = new StringBuilder();
                                    stringBuilder.Append(string.Format("INSERT INTO [{0}] ", cacheTableName));
                                    stringBuilder.Append("(");

                                    foreach (DataColumn dc in dtData.Columns) {
                                        try {
                                            stringBuilder.Append(string.Format("[{0}], ", dc.ColumnName));
                                        }
                                        catch (Exception ex) {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetGroups", ex.Message);
                                        }
                                    }

                                    stringBuilder.Remove(stringBuilder.Length - 2, 1);
                                    stringBuilder.Append(")");
                                    stringBuilder.Append(" VALUES (");

                                    List<object> values = new List<object>();
                                    foreach (DataColumn dc in dtData.Columns) {
                                        string strData = dr1[dc.ColumnName].ToString();
                                        if (strData == "") {
                                            strData = null;
                                        }
                                        stringBuilder.Append(string.Format("@p{0}, ", values.Count));
                                        values.Add((object)strData ?? DBNull.Value);

                                    }

                                    stringBuilder.Remove(stringBuilder.Length - 2, 1);
                                    {
                                        string SQL = stringBuilder.Append(")").ToString();
                                        if (SQL.ToLower().Contains("[[")) {
                                            SQL = SQL.Replace("[[", "[");
                                        }
                                        if (SQL.ToLower().Contains("]]")) {
                                            SQL = SQL.Replace("]]", "]");
                                        }
                                        ExecuteInsert(new SQLiteCommand(SQL, conn), values);
                                    }
                                }
                                catch (Exception ex) {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetGroups", ex.Message);
                                }
                            }
                        }
                        // Unlike the other writers, this path does not reload sourceRows after inserting.
                        lastFetchTime = runTime;

                    }
                }
                catch (Exception ex) {
                    // A failure while writing the group rows lands here, and lastFetchTime then
                    // keeps the value executeMailMsg last set.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetGroups", ex.Message);
                }
            }
            catch (Exception ex) {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetGroups", ex.Message);
            }
        }
        private static void ExecuteInsert(IDbCommand command, List<object> values) {
            foreach (object value in values) {
                IDbDataParameter parameter = command.CreateParameter();
                parameter.ParameterName = "@p" + command.Parameters.Count;
                parameter.Value = value;
                command.Parameters.Add(parameter);
            }
            command.ExecuteNonQuery();
        }
        /// <summary>
        /// Fetches the members of one group and caches them in the table named by cacheTableName, stamped
        /// with the same session number as the group rows.
        /// </summary>
        private void executeMailMsg(string Identity, string wss, WSManConnectionInfo connectionInfo, Runspace myRun) {
            try {
                // Saves the session number before PrepareSession runs and restores it afterwards,
                // so whatever PrepareSession does to SessionID is undone and members share the
                // group's Session Index.
                int indexes1 = SessionID;
                PrepareSession();
                SessionID = indexes1;
                DateTime runTime;

                // Taken per call, so each group's members carry their own Current Date.
                runTime = DateTime.Now;
                DataTable dtData = new DataTable();
                dtData.Columns.Add("Display Name");
                dtData.Columns.Add("E-mail Address");
                dtData.Columns.Add("Distinguished Name");
                dtData.Columns.Add("Alias");
                dtData.Columns.Add("Identity");
                dtData.Columns.Add("ObjectType");
                dtData.Columns.Add("Recipient Type");
                dtData.Columns.Add("Created Date");
                dtData.Columns.Add("Modified Date");
                dtData.Columns.Add("Session Index");
                dtData.Columns.Add("Current Date");
                dtData.Columns.Add("Context Login");
                try {
                    // Runs on the caller's runspace and asks for all members of the one group
                    // named by Identity.
                    PowerShell run = PowerShell.Create().AddCommand("Get-DistributionGroupMember");
                    run.AddParameter("-Identity", Identity);
                    run.AddParameter("-ResultSize", "unlimited");
                    run.Runspace = myRun;
                    Collection<PSObject> result1 = run.Invoke();
                    if (result1 != null && result1.Count > 0) {
                        foreach (PSObject member in result1) {
                            DataRow dr = dtData.NewRow();
                            dr["Display Name"] = member.Properties["DisplayName"].Value.ToString();
                            // A missing or null property makes ToString throw. The catch below
                            // then drops this member and all later ones, but earlier rows are
                            // still written.
                            string email = member.Properties["primarysmtpaddress"].Value.ToString();
                            if (!string.IsNullOrEmpty(email)) {
                                dr["E-mail Address"] = email;
                            }
                            else {
                                // Used only when the primary SMTP address is empty.
                                dr["E-mail Address"] = member.Properties["WindowsLiveId"].Value.ToString();
                            }
                            dr["Distinguished Name"] = member.Properties["DistinguishedName"].Value.ToString();
                            dr["Alias"] = member.Properties["Alias"].Value.ToString();
                            dr["Identity"] = member.Properties["Identity"].Value.ToString();
                            // ObjectType holds the parent group's Identity, which matches the
                            // Identity column of that group's row in Cache_Groups.
                            dr["ObjectType"] = Identity;
                            // An empty string, so the OLE DB and SQLite writers store it as
                            // DBNull.
                            dr["Recipient Type"] = "";
                            // A DateTime value is returned as is. A string is parsed using the
                            // current culture, and a parse failure ends the member loop through
                            // the catch.
                            dr["Created Date"] = Convert.ToDateTime(member.Properties["WhenCreated"].Value, CultureInfo.CurrentCulture);
                            dr["Modified Date"] = Convert.ToDateTime(member.Properties["WhenChanged"].Value, CultureInfo.CurrentCulture);
                            // Because SessionID was restored above, this equals the value stamped
                            // on the parent group's row.
                            dr["Session Index"] = SessionID + 1;
                            dr["Current Date"] = convertvaluetodbtype(runTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                            dr["Context Login"] = Environment.UserDomainName + "\\" + Environment.UserName;
                            dtData.Rows.Add(dr);
                            dtData.AcceptChanges();
                        }
                    }
                }
                catch (Exception ex) {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", ex.Message);
                }
                // This method never sets cacheTableName, so the target is whatever table name the
                // field holds when it is called.
                if (dtData.Rows.Count > 0) {
                    if (connection.ToString().ToLower().Contains("sqlconnection")) {
                        SqlConnection conn = (SqlConnection)connection;
                        try {
                            conn.Open();
                        }
                        catch { };
                        // Columns map by position, so the target table must list these twelve
                        // columns in this order.
                        using (SqlBulkCopy sqlBulkCopy = new SqlBulkCopy(conn)) {
                            sqlBulkCopy.BatchSize = 100;
                            sqlBulkCopy.BulkCopyTimeout = 0;
                            sqlBulkCopy.DestinationTableName = cacheTableName;
                            sqlBulkCopy.WriteToServer(dtData);
                        }
                        // sourceRows is reloaded after each group, so after the last group it
                        // holds that table's full contents.
                        sourceRows = getRecordsFromSql(string.Format("[dbo].[{0}]", cacheTableName), conn, "") as DataTable;
                    }
                    else if (connection.ToString().ToLower().Contains("oledbconnection")) {
                        OleDbConnection conn = (OleDbConnection)connection;
                        try {
                            conn.Open();
                        }
                        catch { };
                        // The OLE DB and SQLite branches insert row by row with the same comma
                        // trimming and DBNull rules as the other writers.
                        foreach (DataRow dr1 in dtData.Rows) {
                            try {
                                var stringBuilder = new StringBuilder();
                                stringBuilder.Append(string.Format("INSERT INTO [{0}] ", cacheTableName));
                                stringBuilder.Append("(");

                                foreach (DataColumn dc in dtData.Columns) {
                                    try {
                                        stringBuilder.Append(string.Format("[{0}], ", dc.ColumnName));
                                    }
                                    catch (Exception ex) {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", ex.Message);
                                    }
                                }

                                stringBuilder.Remove(stringBuilder.Length - 2, 1);
                                stringBuilder.Append(")");
                                stringBuilder.Append(" VALUES (");

                                List<object> values = new List<object>();
                                foreach (DataColumn dc in dtData.Columns) {
                                    string strData = dr1[dc.ColumnName].ToString();
                                    if (strData == "") {
                                        strData = null;
                                    }
                                    stringBuilder.Append("?, ");
                                    values.Add((object)strData ?? DBNull.Value);

                                }

                                stringBuilder.Remove(stringBuilder.Length - 2, 1);
                                string SQL = stringBuilder.Append(")").ToString();
                                if (SQL.ToLower().Contains("[[")) {
                                    SQL = SQL.Replace("[[", "[");
                                }
                                if (SQL.ToLower().Contains("]]")) {
                                    SQL = SQL.Replace("]]", "]");
                                }
                                ExecuteInsert(new OleDbCommand(SQL, conn), values);
                            }
                            catch (Exception ex) {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", ex.Message);
                            }
                        }
                        sourceRows = getRecordsFromMdb(cacheTableName, conn, "") as DataTable;
                    }
                    else {
                        SQLiteConnection conn = (SQLiteConnection)connection;
                        try {
                            conn.Open();
                        }
                        catch { };
                        foreach (DataRow dr1 in dtData.Rows) {
                            try {
                                var stringBuilder = new StringBuilder();
                                stringBuilder.Append(string.Format("INSERT INTO [{0}] ", cacheTableName));
                                stringBuilder.Append("(");

                                foreach (DataColumn dc in dtData.Columns) {
                                    try {
                                        stringBuilder.Append(string.Format("[{0}], ", dc.ColumnName));
                                    }
                                    catch (Exception ex) {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", ex.Message);
                                    }
                                }

                                stringBuilder.Remove(stringBuilder.Length - 2, 1);
                                stringBuilder.Append(")");
                                stringBuilder.Append(" VALUES (");

                                List<object> values = new List<object>();
                                foreach (DataColumn dc in dtData.Columns) {
                                    string strData = dr1[dc.ColumnName].ToString();
                                    if (strData == "") {
                                        strData = null;
                                    }
                                    stringBuilder.Append(string.Format("@p{0}, ", values.Count));
                                    values.Add((object)strData ?? DBNull.Value);

                                }

                                stringBuilder.Remove(stringBuilder.Length - 2, 1);
                                {
                                    string SQL = stringBuilder.Append(")").ToString();
                                    if (SQL.ToLower().Contains("[[")) {
                                        SQL = SQL.Replace("[[", "[");
                                    }
                                    if (SQL.ToLower().Contains("]]")) {
                                        SQL = SQL.Replace("]]", "]");
                                    }
                                    ExecuteInsert(new SQLiteCommand(SQL, conn), values);
                                }
                            }
                            catch (Exception ex) {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", ex.Message);
                            }
                        }
                        // The SQLite cache table is reloaded the same way after each group's
                        // members are written.
                        sourceRows = getRecordsFromSqlite(cacheTableName, conn, "") as DataTable;
                    }
                    // lastFetchTime moves to this call's timestamp, so after SyncGroups it reflects the
                    // last group processed.
                    lastFetchTime = runTime;
                }
            }
            catch (Exception ex) {
                // Catches failures in the database writes, such as a failed cast or bulk copy, so
                // one group's failure does not stop SyncGroups from going on to the next group.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", ex.Message);
            }
        }
        #endregion
    }
}

/*
 * Builds the user picker's list from two sources: admin role membership read through Microsoft
 * Graph, and mobile-device users loaded by GetMobileDevicesUsers using a remote Exchange Online
 * PowerShell connection. It also has a reader for cached group users. For admin roles the chain
 * runs GenerateAdminRoleData, then GetSpecificIdValue, then GetAdminRoleMembers: roles are listed,
 * each role's assignments map a user id to one role name, each user is fetched, and the rows are
 * written to a cache table in whichever database the Connection field holds (SQL Server, OLE DB or
 * SQLite), then read back into recordsTable. The generate methods only go to the network when
 * recordsTable is empty; otherwise they ask whether to keep the cached rows. Both then turn
 * recordsTable into ListviewCol items sorted by name. Shared window state carries results between
 * the steps: recordsTable, roleswithusers, tableName, the Refresh flags and dateCollectionTime,
 * with every control change sent through the Dispatcher.
 */
using Newtonsoft.Json.Linq;
using SPOnlineReporter;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net;
using System.Net.Http;
using System.Security;
using System.Text;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static Pelvera.Office.Application.Logging.ErrorLog;

namespace IxneVio
{
    /// <summary>
    /// Interaction logic for UserPickerMain.xaml
    /// </summary>
    public partial class UserPickerMain : Window
    {
        /// <summary>
        /// Fills the list of admin role users. An empty recordsTable triggers a fresh load through
        /// Graph and the database cache; a non-empty one leads to the reuse prompt below unless
        /// RefreshAdminRoleUsers is already set. Any exception not handled inside ends in the outer
        /// catch, which hides the progress bar and shows the no-object label.
        /// </summary>
        private void GenerateAdminRoleData()
        {
            try
            {
                // Only an empty table causes network calls. GetAdminRoleMembers refills
                // recordsTable from the cache table, and the list below is built from that.
                if (recordsTable.Rows.Count == 0)
                {
                    MailSuite.Support.GraphProperties.RootObject collectionPage = new MailSuite.Support.GraphProperties.RootObject();
                    string urlitem = string.Empty;
                    JObject response = null;

                    // Dispatcher.Invoke runs the block on the window's UI thread and waits for it,
                    // so the controls can be touched even when this method runs on a worker
                    // thread.
                    this.Dispatcher.Invoke(() =>
                    {
                        lblProgress.Visibility = Visibility.Collapsed;
                        Userprogrssbar.Visibility = Visibility.Visible;
                        Userprogrssbar.IsIndeterminate = true;
                        lblLoadingText.Visibility = Visibility.Visible;
                        lblLoadingText.Content = "Loading admin role users...";
                    });

                    // Maps role id to role name. GetSpecificIdValue iterates its keys and stores
                    // its values as the role name per user.
                    Dictionary<string, string> roleIds = new Dictionary<string, string>();

                    // A fresh token and HttpClient are made for this listing, and each request
                    // carries the token as a bearer header.
                    string authResult = MailSuite.Support.Common.GetAuthResult();
                    var httpClient = new HttpClient();
                    httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + authResult);

                    // The privileged-role listing is a beta Graph endpoint under AzureResourceUrl.
                    var url = MailSuite.Support.Valuestore.AzureResourceUrl + "/beta/privilegedroles";

                    // collectionPage starts with no next page, so the first pass requests the base
                    // url. response keeps only the body parsed last, and the role list below reads
                    // that.
                    do
                    {
                        if (!string.IsNullOrEmpty(collectionPage.nextPage))
                        {
                            url = collectionPage.nextPage;
                        }

                        // .Result blocks until the request and the body read finish; a failure
                        // surfaces as an AggregateException and lands in the outer catch.
                        var httpResponseMessage = httpClient.GetAsync(url, HttpCompletionOption.ResponseContentRead).Result;
                        // The body is HTML-decoded first. Its backslashes are kept for parsing,
                        // so escaped characters inside JSON strings keep their escape.
                        string responsecontent = HttpUtility.HtmlDecode(httpResponseMessage.Content.ReadAsStringAsync().Result);

                        try
                        {
                            // A failed status is logged with its body but not treated as an error
                            // here. The body is still parsed next, and if it has no value array,
                            // the foreach below throws into the outer catch.
                            if (!httpResponseMessage.IsSuccessStatusCode)
                            {
                                ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateAdminRole", httpResponseMessage.ReasonPhrase);
                                ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateAdminRole", responsecontent);
                            }
                        }
                        catch { }

                        // The body is parsed twice: into a dynamic object, then from its text into
                        // a JObject. A body that is not a JSON object makes JObject.Parse throw,
                        // which ends the whole method in the outer catch.
                        dynamic json = Newtonsoft.Json.JsonConvert.DeserializeObject(responsecontent);
                        response = JObject.Parse(json.ToString());
                    } while (!string.IsNullOrEmpty(collectionPage.nextPage));

                    foreach (var value in response["value"])
                    {
                        try
                        {
                            // The role's id becomes the key despite the variable name. A second
                            // entry with the same id makes Add throw, so the first name is kept
                            // and the error is logged; an entry lacking id or name is logged and
                            // skipped the same way.
                            string principalType = value["id"].ToString();
                            string displayName = value["name"].ToString();
                            roleIds.Add(principalType, displayName);
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateAdminRoleData()", ex.Message);
                        }
                    }

                    // Runs the assignment lookups, user lookups and cache write synchronously. The
                    // flag is set afterwards so the reuse prompt below is skipped for this fresh
                    // load, even if that chain wrote nothing.
                    GetSpecificIdValue(roleIds);
                    RefreshAdminRoleUsers = true;
                }

                // The flag is clear here only when rows were already cached and nothing earlier
                // set it. Answering No clears the table and calls this method again, which now
                // takes the network path and shows the list; when it returns, this call carries on
                // and builds the list once more from the reloaded table. Answering Yes keeps the
                // cached rows.
                if (RefreshAdminRoleUsers == false)
                {
                    if (MessageBox.Show("Do you want to load users from local database?", "Admin Role Users", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    {
                        recordsTable.Clear();
                        GenerateAdminRoleData();
                    }
                    else
                    {
                        RefreshAdminRoleUsers = true;
                    }
                }

                // Rows become list items. An empty table, for example when every request failed,
                // shows the no-object label instead.
                if (recordsTable.Rows.Count > 0)
                {
                    List<ListviewCol> Listviewcollection = new List<ListviewCol>();
                    // Holds addresses already added, and a row whose address was seen before is
                    // skipped. For rows (A, a@x) then (B, a@x) only A is listed, and rows with an
                    // empty address collapse to the first of them.
                    List<string> tempPrimarySMTPAdder = new List<string>();
                    foreach (DataRow row in recordsTable.Rows)
                    {
                        try
                        {
                            bool lstItem = false;
                            // Column 0 is the name and column 1 the address, while column 3 goes
                            // into the distinguished-name field; the mobile path reads index 2 for
                            // that field. A row with fewer than four columns throws, is logged and
                            // is skipped.
                            string lstName = row[0].ToString();
                            string lstEmailAddr = row[1].ToString();
                            string lstColor = "No";
                            string lstAccountType = "";
                            string lstIdentity = "";
                            string lstDistName = row[3].ToString();
                            string lstAlias = "";

                            if (!tempPrimarySMTPAdder.Contains(lstEmailAddr))
                            {
                                tempPrimarySMTPAdder.Add(lstEmailAddr);
                                // Each item is created on the UI thread. The list itself is local
                                // and is only handed to the control after the loop.
                                this.Dispatcher.Invoke(() =>
                                {
                                    ListviewCol myListviewCol = new ListviewCol()
                                    {
                                        Tag = lstEmailAddr,
                                        MBItem = lstItem,
                                        MBName = lstName,
                                        MBEmailAddress = lstEmailAddr,
                                        MBDistingName = lstDistName,
                                        MBAlias = lstAlias,
                                        MBIdentity = lstIdentity,
                                        MBType = lstAccountType,
                                        MBColor = lstColor,
                                    };

                                    Listviewcollection.Add(myListviewCol);

                                });
                            }
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateAdminRoleData()", ex.Message);
                        }
                    }

                    this.Dispatcher.Invoke(() =>
                    {
                        // OrderBy is lazy, so the control enumerates and sorts when it reads
                        // ItemsSource. Items with equal names keep their table order.
                        lvwSelectedUsers.ItemsSource = Listviewcollection.OrderBy(User => User.MBName);
                    });

                    this.Dispatcher.Invoke(() =>
                    {
                        btnOk.IsEnabled = true;
                        ChkSelectAll.IsEnabled = true;
                        lblstatus.Visibility = Visibility.Visible;
                        lblProgress.Visibility = Visibility.Visible;
                        Userprogrssbar.Visibility = Visibility.Hidden;
                        // The selected count comes from UserCollection, which this method does not
                        // change. The found count is read back from the control after its source
                        // was set.
                        lblProgress.Content = "" + UserCollection.Count + " user(s) selected.";
                        lblstatus.Content = "" + lvwSelectedUsers.Items.Count + " user(s) found.";
                    });
                }
                else
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        lblNoobject.Visibility = Visibility.Visible;
                    });
                }
            }
            catch (Exception ex)
            {
                // Failures such as a throwing token call, an unparsable body or a missing value
                // array end here with the loading indicators hidden.
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateAdminRoleData()", ex.Message);
                this.Dispatcher.Invoke(() =>
                {
                    Userprogrssbar.Visibility = Visibility.Hidden;
                    lblLoadingText.Visibility = Visibility.Hidden;
                    lblNoobject.Visibility = Visibility.Visible;
                });
            }
        }

        /// <summary>
        /// Collects role assignments for every role id and keeps one role name per user in
        /// roleswithusers. It then hands off to GetAdminRoleMembers even if every request failed.
        /// </summary>
        private void GetSpecificIdValue(Dictionary<string, string> roleIds)
        {
            try
            {
                // Filled once with every role name and passed on to GetAdminRoleMembers.
                List<string> roleNames = new List<string>();
                string urlitem = string.Empty;
                JObject response = null;

                foreach (var roleId in roleIds.Keys)
                {
                    try
                    {
                        // Each role gets its own token and HttpClient, so if one role fails, the
                        // catch below logs it and the next role is still tried.
                        string authResult = MailSuite.Support.Common.GetAuthResult();
                        var httpClient = new HttpClient();
                        httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + authResult);
                        // Each role's assignments come from their own beta endpoint keyed by the
                        // role id.
                        var url = $"{MailSuite.Support.Valuestore.AzureResourceUrl}/beta/privilegedroles/{roleId}/assignments";
                        MailSuite.Support.GraphProperties.RootObject collectionPage = new MailSuite.Support.GraphProperties.RootObject();

                        // Pages are followed through @odata.nextLink. After each page, nextPage
                        // takes that link, and the loop repeats until a page has none. For
                        // example, 250 assignments served 100 per page take three requests.
                        do
                        {
                            if (!string.IsNullOrEmpty(collectionPage.nextPage))
                            {
                                url = collectionPage.nextPage;
                            }

                            var httpResponseMessage = httpClient.GetAsync(url, HttpCompletionOption.ResponseContentRead).Result;
                            string responsecontent = HttpUtility.HtmlDecode(httpResponseMessage.Content.ReadAsStringAsync().Result);

                            try
                            {
                                if (!httpResponseMessage.IsSuccessStatusCode)
                                {
                                    ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateAdminRole", httpResponseMessage.ReasonPhrase);
                                    ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateAdminRole", responsecontent);
                                }
                            }
                            catch { }

                            dynamic json = Newtonsoft.Json.JsonConvert.DeserializeObject(responsecontent);
                            response = JObject.Parse(json.ToString());
                            // A missing nextLink casts to null, which ends the loop after this
                            // page.
                            collectionPage.nextPage = (string)response["@odata.nextLink"];
                            // True only while roleNames is still empty, that is on the first page
                            // of the first role. With three roles it receives the three names
                            // once, and the counts then stay equal.
                            if (roleIds.Values.Count > roleNames.Count)
                            {
                                foreach (var roleName in roleIds.Values)
                                {
                                    roleNames.Add(roleName);
                                }
                            }

                            // roleswithusers is a window field that this method adds to but never
                            // clears, so a user recorded earlier also keeps any later role name
                            // from being stored.
                            foreach (var value in response["value"])
                            {
                                try
                                {
                                    // An entry missing userId or roleId throws on ToString, is
                                    // logged and is skipped. The roleId read is not used further;
                                    // the name comes from the role being iterated.
                                    string userId = value["userId"].ToString();
                                    string id = value["roleId"].ToString();

                                    // A user assigned to several roles keeps only the first role
                                    // seen. Later assignments are dropped, not merged.
                                    if (roleswithusers.ContainsKey(userId) == false)
                                    {
                                        roleswithusers.Add(userId, roleIds[roleId]);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSpecificIdValue()", ex.Message);
                                }
                            }
                        } while (!string.IsNullOrEmpty(collectionPage.nextPage));
                    }
                    catch (Exception ex) {
                        // A failure for one role, including a non-JSON body, drops that role's
                        // remaining pages but keeps what its earlier pages added.
                        ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSpecificIdValue()", ex.Message);
                    }
                }

                // Hands over the shared field itself, so GetAdminRoleMembers reads every user
                // recorded so far.
                GetAdminRoleMembers(roleswithusers, roleNames);
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateAdminRoleData()", ex.Message);
            }
        }

        /// <summary>
        /// Looks up each user id and builds one row per user with display name, UPN and role name.
        /// It inserts the rows into the cache table of the database type held in Connection and
        /// reloads recordsTable from that table. The timestamp taken at the start is shared by all
        /// rows and shown as the collection time, even when no row was built.
        /// </summary>
        private void GetAdminRoleMembers(Dictionary<string, string> roleswithuserid, List<string> rolesnames)
        {
            try
            {
                DateTime dateValue = DateTime.Now;
                // tableName is a window field, and every write and read-back below uses it.
                tableName = @"Cache_Admin1_RoleMembers";
                
                JObject users = null;
                string urlitem = string.Empty;
                string displayName = string.Empty;
                string upn = string.Empty;
                string roleName = string.Empty;

                // Seven columns in this order. Distinguished Name and Role Member Type are never
                // set and stay DBNull. The bulk copy below maps columns by position, so the cache
                // table's columns must follow this order.
                DataTable GetsqlrecordsTable = new DataTable();
                GetsqlrecordsTable.Columns.Add("Display Name");
                GetsqlrecordsTable.Columns.Add("E-mail Address");
                GetsqlrecordsTable.Columns.Add("Distinguished Name");
                GetsqlrecordsTable.Columns.Add("Role Name");
                GetsqlrecordsTable.Columns.Add("Role Member Type");
                GetsqlrecordsTable.Columns.Add("Session Index");
                GetsqlrecordsTable.Columns.Add("Current Date");

                try
                {
                    // Despite the loop variable's name, the keys are user ids from the
                    // assignments, so each pass fetches one user object.
                    foreach (var roleid in roleswithuserid.Keys)
                    {
                        try
                        {
                            string authResult = MailSuite.Support.Common.GetAuthResult();
                            var httpClient = new HttpClient();
                            httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + authResult);
                            // Users are read from the v1.0 endpoint, one request per user id.
                            var url = $@"{MailSuite.Support.Valuestore.AzureResourceUrl}/v1.0/users/{roleid}";
                            MailSuite.Support.GraphProperties.RootObject collectionPage = new MailSuite.Support.GraphProperties.RootObject();

                            do
                            {
                                if (!string.IsNullOrEmpty(collectionPage.nextPage))
                                {
                                    url = collectionPage.nextPage;
                                }

                                var httpResponseMessage = httpClient.GetAsync(url, HttpCompletionOption.ResponseContentRead).Result;
                                // Unlike the role requests, this body is not HTML-decoded.
                                string responsecontent = httpResponseMessage.Content.ReadAsStringAsync().Result;   
                                try
                                {
                                    if (!httpResponseMessage.IsSuccessStatusCode)
                                    {
                                        ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateAdminRole", httpResponseMessage.ReasonPhrase);
                                        ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateAdminRole", responsecontent);
                                    }
                                }
                                catch { }


                                dynamic json = Newtonsoft.Json.JsonConvert.DeserializeObject(responsecontent);
                                users = JObject.Parse(json.ToString());

                                roleName = roleswithuserid[roleid];

                                // Only the top-level displayName and userPrincipalName properties
                                // are read. These variables live outside the user loop and are not
                                // reset, so a response lacking either key keeps the value from the
                                // previous user.
                                foreach (KeyValuePair<string, JToken> item in users)
                                {
                                    try
                                    {
                                        if (item.Key == "displayName")
                                        {
                                            displayName = item.Value.ToString();
                                        }

                                        if (item.Key == "userPrincipalName")
                                        {
                                            upn = item.Value.ToString();
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateAdminRoleData()", ex.Message);
                                    }
                                }

                                var GetsqlrecordsrefItem = GetsqlrecordsTable.NewRow();

                                GetsqlrecordsrefItem["Display Name"] = displayName;
                                GetsqlrecordsrefItem["E-mail Address"] = upn;
                                GetsqlrecordsrefItem["Role Name"] = roleName;
                                // sessionIndex is read but not changed here; a field value of 4
                                // stores 5 in every row.
                                GetsqlrecordsrefItem["Session Index"] = sessionIndex + 1;
                                // The timestamp is formatted with the invariant culture as
                                // month/day/year with a 24-hour clock, so the text does not depend
                                // on the machine's locale. It is then handed to
                                // ConvertValueToDbtype with the DateTime type name.
                                GetsqlrecordsrefItem["Current Date"] = ConvertValueToDbtype(dateValue.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");

                                GetsqlrecordsTable.Rows.Add(GetsqlrecordsrefItem);
                                // AcceptChanges marks the added row unchanged, and the row stays
                                // in the table for the inserts below.
                                GetsqlrecordsTable.AcceptChanges();

                            } while (!string.IsNullOrEmpty(collectionPage.nextPage));
                        }
                        catch (Exception ex)
                        {
                            // A failing user, for example through an HTTP or parse error, is
                            // logged and skipped, and the other users still get rows.
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateAdminRoleData()", ex.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAdminRoleMembers", ex.Message);
                }

                #region Get Records

                // With no rows built, nothing is written and recordsTable is left as it was.
                if (GetsqlrecordsTable.Rows.Count > 0)
                {
                    // The database type is picked from the connection's string form, which carries
                    // its type name. Anything neither SQL Server nor OLE DB is cast to
                    // SQLiteConnection, and any other type throws into the outer catch.
                    if (Connection.ToString().ToLower().Contains(@"sqlconnection"))
                    {
                        var connection = (SqlConnection)Connection;

                        // Open throws on an already open connection. The exception is ignored, so
                        // this line works either way.
                        try {connection.Open(); } catch { }

                        // Without column mappings, SqlBulkCopy pairs source and destination
                        // columns by position. Rows go in batches of 100, and a timeout of 0 means
                        // no time limit.
                        using (var bulkCopy = new SqlBulkCopy(connection))
                        {
                            bulkCopy.BatchSize = 100;
                            bulkCopy.BulkCopyTimeout = 0;
                            bulkCopy.DestinationTableName = tableName;
                            bulkCopy.WriteToServer(GetsqlrecordsTable);
                        }

                        // The rows are read back from the database rather than taken from
                        // GetsqlrecordsTable, so recordsTable holds what the cache table returns.
                        recordsTable = getRecordsFromSql(string.Format(@"[dbo].[{0}]", tableName), connection, "");
                    }
                    else if (Connection.ToString().ToLower().Contains(@"oledbconnection"))
                    {
                        var connection = (OleDbConnection)Connection;

                        try { connection.Open(); } catch { }

                        foreach (DataRow recordsRow in GetsqlrecordsTable.Rows)
                        {
                            try
                            {
                                // Builds, per row, INSERT INTO [tableName] ([Display Name], ...,
                                // [Current Date] ) VALUES (?, ?, ?, ?, ?, ?, ? ) with one
                                // placeholder per column.
                                var sqlqueryBuilder = new StringBuilder();
                                var parameterValues = new List<object>();
                                sqlqueryBuilder.Append(String.Format(@"INSERT INTO [{0}] ", tableName));
                                sqlqueryBuilder.Append("(");
                                foreach (DataColumn recordsColumn in GetsqlrecordsTable.Columns)
                                {
                                    try
                                    {
                                        sqlqueryBuilder.Append(String.Format("[{0}], ", recordsColumn.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAdminRoleMembers", ex.Message);
                                    }
                                }

                                // Removing one character at length minus two drops the final comma
                                // but keeps its space, so "[Current Date], " becomes "[Current
                                // Date] " before the parenthesis.
                                sqlqueryBuilder.Remove(sqlqueryBuilder.Length - 2, 1);
                                sqlqueryBuilder.Append(")");
                                sqlqueryBuilder.Append(" VALUES (");

                                foreach (DataColumn recordsColumn in GetsqlrecordsTable.Columns)
                                {
                                    var propValue = recordsRow[recordsColumn.ColumnName].ToString();

                                    // Empty text is sent as DBNull. A DBNull cell also becomes
                                    // empty text through ToString and ends up as DBNull too.
                                    if (propValue == "") { propValue = null; }
                                    parameterValues.Add((object)propValue ?? DBNull.Value);

                                    sqlqueryBuilder.Append("?, ");
                                }

                                sqlqueryBuilder.Remove(sqlqueryBuilder.Length - 2, 1);
                                var sqlQuery = sqlqueryBuilder.Append(")").ToString();

                                // Collapses doubled brackets, which appear when tableName or a
                                // column name already carries its own brackets.
                                if (sqlQuery.ToLower().Contains("[[")) { sqlQuery = sqlQuery.Replace("[[", "["); }
                                if (sqlQuery.ToLower().Contains("]]")) { sqlQuery = sqlQuery.Replace("]]", "]"); }

                                var command = new OleDbCommand(sqlQuery, connection);
                                foreach (var parameterValue in parameterValues)
                                {
                                    // OLE DB placeholders are positional, so parameters must be
                                    // added in column order; the "?" name plays no part in
                                    // matching.
                                    command.Parameters.AddWithValue("?", parameterValue);
                                }
                                command.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                // A failed insert is logged and the remaining rows are still
                                // tried. This path has no transaction, so rows already inserted
                                // stay.
                                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAdminRoleMembers", ex.Message);
                            }
                        }

                        recordsTable = getRecordsFromMdb(tableName, connection, "");
                    }
                    else
                    {
                        var connection = (SQLiteConnection)Connection;

                        try { connection.Open(); } catch { }

                        // All inserts share one transaction and one command whose parameters are
                        // cleared per row. A failing row is logged and skipped, and the rest
                        // commit together.
                        var transaction = connection.BeginTransaction();
                        var cmd = connection.CreateCommand();
                       
                        foreach (DataRow recordsRow in GetsqlrecordsTable.Rows)
                        {
                            try
                            {
                                cmd.Parameters.Clear();
                                var sqlqueryBuilder = new StringBuilder();
                                sqlqueryBuilder.Append(String.Format(@"INSERT INTO [{0}] ", tableName));
                                sqlqueryBuilder.Append("(");
                                foreach (DataColumn recordsColumn in GetsqlrecordsTable.Columns)
                                {
                                    try
                                    {
                                        sqlqueryBuilder.Append(String.Format("[{0}], ", recordsColumn.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAdminRoleMembers", ex.Message);
                                    }
                                }

                                sqlqueryBuilder.Remove(sqlqueryBuilder.Length - 2, 1);
                                sqlqueryBuilder.Append(")");
                                sqlqueryBuilder.Append(" VALUES (");

                                foreach (DataColumn recordsColumn in GetsqlrecordsTable.Columns)
                                {
                                    var propValue = recordsRow[recordsColumn.ColumnName].ToString();

                                    if (propValue == "") { propValue = null; }
                                    // Names follow the parameter count, so after Clear the seven
                                    // columns get @p0 to @p6 in order.
                                    var parameterName = "@p" + cmd.Parameters.Count;
                                    cmd.Parameters.AddWithValue(parameterName, (object)propValue ?? DBNull.Value);

                                    sqlqueryBuilder.Append(String.Format(@"{0}, ", parameterName));
                                }

                                sqlqueryBuilder.Remove(sqlqueryBuilder.Length - 2, 1);
                                var sqlQuery = sqlqueryBuilder.Append(")").ToString();

                                if (sqlQuery.ToLower().Contains("[[")) { sqlQuery = sqlQuery.Replace("[[", "["); }
                                if (sqlQuery.ToLower().Contains("]]")) { sqlQuery = sqlQuery.Replace("]]", "]"); }

                                cmd.CommandText = sqlQuery;
                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAdminRoleMembers", ex.Message);
                            }
                        }

                        transaction.Commit();
                        cmd.Dispose();

                        recordsTable = getRecordsFromSqlite(tableName, connection, "");
                    }

                    // dateCollectionTime gets the start-of-run timestamp in both branches and is
                    // shown in the label.
                    dateCollectionTime = dateValue;
                    
                    this.Dispatcher.Invoke(() =>
                    {
                        lblDataCollectionTime.Content = dateCollectionTime.ToString();
                    });
                }
                else
                {
                    dateCollectionTime = dateValue;
                    
                    this.Dispatcher.Invoke(() =>
                    {
                        lblDataCollectionTime.Content = dateCollectionTime.ToString();
                    });
                }
                #endregion
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAdminRoleMembers", ex.Message);
            }
        }

        /// <summary>
        /// Reads cached group users through a connection rebuilt from the settings XML, picking the
        /// reader by the connection's type name. The ref parameter recordsTable hides the window
        /// field of the same name, so only the caller's variable is replaced. On any failure it
        /// keeps its value and the error is logged.
        /// </summary>
        private void GetUsersFromGroups(string queryText, ref DataTable recordsTable)
        {
            try
            {
                string logtxtpath = GetInventory.getLogFOlder();
                // The settings file sits in a fixed subfolder of the log folder.
                string XmlPath = logtxtpath + "\\" + "Pelvera Office 365 Management Suite Settings" + "\\ServerSettings.XML";

                string ServerName = string.Empty;
                DatabaseSettings dbSettings = new DatabaseSettings();
                string databasename = string.Empty, Tenantname = string.Empty;
                short AuthenticationMode1 = 0, EncrMode1 = 0;
                // The ref arguments receive the server, database, tenant and mode values read from
                // the file; only the returned connection is used here.
                var connection = dbSettings.GetSqlServerSettingsFromXML(XmlPath, ref AuthenticationMode1, ref ServerName, ref databasename, ref Tenantname, ref EncrMode1, MailSuite.Support.Valuestore.TenantName);

                if (connection.ToString().ToLower().Contains(@"sqlconnection"))
                {
                    var sqlconnection = (SqlConnection)connection;

                    // SQL Server names the table with the dbo schema, while the other two readers
                    // take the bracketed name alone. queryText is passed through unchanged to each
                    // reader.
                    recordsTable = getRecordsFromSql("[dbo].[Cache_GroupUsers]", sqlconnection, queryText);
                }
                else if (connection.ToString().ToLower().Contains(@"oledbconnection"))
                {
                    var oleDbConnection = (OleDbConnection)connection;
                    recordsTable = getRecordsFromMdb("[Cache_GroupUsers]", oleDbConnection, queryText);
                }
                else
                {
                    var sqliteconnection = (SQLiteConnection)connection;

                    recordsTable = getRecordsFromSqlite("[Cache_GroupUsers]", sqliteconnection, queryText);
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetUsersFromGroups", ex.Message);
            }
        }

        /// <summary>
        /// When a BackgroundWorker raises DoWork, this runs on a pool thread, which is why the load
        /// reaches controls only through the Dispatcher.
        /// </summary>
        private void backgroundworkerMobile_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            GenerateUsersForMobileDevices();
        }

        private void backgroundworkerMobile_ProcessChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {

        }

        /// <summary>
        /// Hides the progress display once the worker finishes. GenerateUsersForMobileDevices
        /// catches its own exceptions, so this runs after failures too.
        /// </summary>
        private void backgroundworkerMobile_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            HideProgressEx();
        }

        /// <summary>
        /// Follows the same flow as GenerateAdminRoleData, but the fresh load goes through
        /// GetMobileDevicesUsers, and the distinguished-name field comes from column 2.
        /// </summary>
        private void GenerateUsersForMobileDevices()
        {
            try
            {
                if (recordsTable.Rows.Count == 0)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        lblProgress.Visibility = Visibility.Collapsed;
                        Userprogrssbar.Visibility = Visibility.Visible;
                        Userprogrssbar.IsIndeterminate = true;
                        lblLoadingText.Visibility = Visibility.Visible;
                        lblLoadingText.Content = "Loading mobile device access...";
                    });

                    // The password is copied one character at a time into a SecureString, the form
                    // PSCredential takes.
                    SecureString passWordSecured = new SecureString();
                    for (int i = 0; i < this.Password.Length; i++)
                    {
                        passWordSecured.AppendChar(this.Password[i]);
                    }

                    PSCredential pscreds = new PSCredential(this.UserName, passWordSecured);

                    // The connection description targets the Exchange Online remote PowerShell
                    // endpoint with the Exchange configuration schema and these credentials. It is
                    // passed to GetMobileDevicesUsers together with the plain user name and
                    // password.
                    WSManConnectionInfo wsManConnectionInfo = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", pscreds);

                    DateTime dateValue = DateTime.Now;

                    string webServiceUri = "https://outlook.office365.com/powershell-liveid/";

                    GetMobileDevicesUsers(UserName, Password,webServiceUri,wsManConnectionInfo);
                    RefreshMobileDeviceUsers = true;
                }

                // Same prompt as for admin roles: No clears the table and reloads through the
                // recursive call, after which this call builds the list again; Yes keeps the
                // cached rows.
                if (RefreshMobileDeviceUsers == false)
                {
                    if (MessageBox.Show("Do you want to load users from local database?", "Mobile Device Access", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    {
                        recordsTable.Clear();
                        GenerateUsersForMobileDevices();
                    }
                    else
                    {
                        RefreshMobileDeviceUsers = true;
                    }
                }

                if (recordsTable.Rows.Count > 0)
                {
                    List<ListviewCol> Listviewcollection = new List<ListviewCol>();
                    List<string> tempPrimarySMTPAdder = new List<string>();
                    // Same de-duplication by address as the admin path: the first row per address
                    // wins, and a row with fewer than three columns is logged and skipped.
                    foreach (DataRow row in recordsTable.Rows)
                    {
                        try
                        {
                            bool lstItem = false;
                            string lstName = row[0].ToString();
                            string lstEmailAddr = row[1].ToString();
                            string lstColor = "No";
                            string lstAccountType = "";
                            string lstIdentity = "";
                            string lstDistName = row[2].ToString();
                            string lstAlias = "";

                            if (!tempPrimarySMTPAdder.Contains(lstEmailAddr))
                            {
                                tempPrimarySMTPAdder.Add(lstEmailAddr);
                                this.Dispatcher.Invoke(() =>
                                {
                                    ListviewCol myListviewCol = new ListviewCol()
                                    {
                                        Tag = lstEmailAddr,
                                        MBItem = lstItem,
                                        MBName = lstName,
                                        MBEmailAddress = lstEmailAddr,
                                        MBDistingName = lstDistName,
                                        MBAlias = lstAlias,
                                        MBIdentity = lstIdentity,
                                        MBType = lstAccountType,
                                        MBColor = lstColor,
                                    };

                                    Listviewcollection.Add(myListviewCol);

                                });
                            }
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateUsersForMobileDevices()", ex.Message);
                        }
                    }

                    this.Dispatcher.Invoke(() =>
                    {
                        lvwSelectedUsers.ItemsSource = Listviewcollection.OrderBy(User => User.MBName);
                    });

                    this.Dispatcher.Invoke(() =>
                    {
                        btnOk.IsEnabled = true;
                        ChkSelectAll.IsEnabled = true;
                        lblstatus.Visibility = Visibility.Visible;
                        lblProgress.Visibility = Visibility.Visible;
                        Userprogrssbar.Visibility = Visibility.Hidden;
                        lblProgress.Content = "" + UserCollection.Count + " user(s) selected.";
                        lblstatus.Content = "" + lvwSelectedUsers.Items.Count + " user(s) found.";
                    });
                }
                else
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        lblNoobject.Visibility = Visibility.Visible;
                    });
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged here. Unlike the admin path, the loading indicators and
                // the no-object label are left as they were.
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateUsersForMobileDevices()", ex.Message);
            }
        }
    }
}

/*
 * Loads administrator-role membership and distribution groups into local cache tables, and shows
 * the role members in the picker. GenerateAdminRoleData drives the role path. When recordsTable is
 * empty it lists privileged roles from Graph, and GetSpecificIdValue gathers each role's
 * assignments into roleswithusers. GetAdminRoleMembers then looks up each user, writes rows to
 * Cache_Admin1_RoleMembers through whichever of SQL Server, OLE DB or SQLite Connection is, and
 * reloads recordsTable, which GenerateAdminRoleData turns into list items. GetGroups runs
 * Get-DistributionGroup in a supplied runspace, hands each group to WriteGroupUserstoDB and writes
 * the groups to Cache_Groups, touching the UI only through Dispatcher.Invoke so it can run off the
 * UI thread.
 */
using System;
using System.Collections.Generic;

using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Microsoft.Win32;
using System.Windows.Input;
using System.Net.Mail;
using System.Net;
using System.Management.Automation;
using Microsoft.Exchange.WebServices.Data;
using System.Globalization;
using System.Security;
using System.Management;
using Pelvera.Office.Application.Logging;
using System.Net.Http;

using System.Management.Automation.Runspaces;

using System.Net.WebSockets;

using System.Management.Automation.Remoting;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Text;
using System.ComponentModel;
using System.Collections.ObjectModel;
using MailSuite.Support;
using GraphProperties = MailSuite.Support.GraphProperties;
using System.Net.Http.Headers;

namespace IxneVio
{
    /// <summary>
    /// Interaction logic for AdvancedUserPicker.xaml
    /// </summary>
    public partial class AdvancedUserPicker : Window
    {
        /// <summary>
        /// Fills the admin role list, either from a fresh Graph fetch or from rows already in
        /// recordsTable. An empty recordsTable starts the fetch chain, which ends with
        /// GetAdminRoleMembers replacing recordsTable; a non-empty one leads to a prompt about
        /// using the cached rows. Rows are then deduplicated by e-mail address and bound, sorted by
        /// name, to lvwSelectedUsers, while an empty result shows lblNoobject instead.
        /// </summary>
        private void GenerateAdminRoleData()
        {
            try
            {
                // An empty table is the signal to fetch; with rows already present the fetch is
                // skipped and the prompt below decides what happens.
                if (recordsTable.Rows.Count == 0)
                {
                    // Switches the status area to an indeterminate progress bar with a loading
                    // message while the network calls run.
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        lblProgress.Visibility = System.Windows.Visibility.Hidden;
                        Userprogrssbar.Visibility = System.Windows.Visibility.Visible;
                        Userprogrssbar.IsIndeterminate = true;
                        lblLoadingText.Visibility = System.Windows.Visibility.Visible;
                        lblLoadingText.Content = "Loading admin role users...";
                    }));
                    // Only nextPage of this object is read here; a new instance has no next link,
                    // so the first request goes to the built getUrl.
                    GraphProperties.RootObject pagingstatus = new GraphProperties.RootObject();
                    string consistency = string.Empty;
                    JObject get = null;
                    #region Get Role Users

                    // Maps each role id to its name; GetSpecificIdValue uses the ids in request
                    // paths and the names as the role recorded for each user.
                    Dictionary<string, string> roleswithId = new Dictionary<string, string>();
                    // With Valuestore.UseMFA set, no Graph calls are made here, recordsTable stays
                    // empty and the method ends by showing lblNoobject.
                    if (!Valuestore.UseMFA)
                    {
                        // The value returned by GetAuthResult is sent as the bearer token on every
                        // request made through this client.
                        string authenticationResult = Common.GetAuthResult();
                        System.Net.Http.HttpClient client = new System.Net.Http.HttpClient();
                        client.DefaultRequestHeaders.Add("Authorization", "Bearer " + authenticationResult);

                        // Beta Graph endpoint that lists privileged roles; the base address comes
                        // from Valuestore.AzureResourceUrl.
                        string getUrl = Valuestore.AzureResourceUrl + "/beta/privilegedroles";
                        do
                        {
                            // On a later pass the server's next-page link replaces the built URL,
                            // so paging follows that link exactly as given.
                            if (!string.IsNullOrEmpty(pagingstatus.nextPage))
                            {
                                getUrl = pagingstatus.nextPage;
                            }

                            // Blocks on .Result, so the calling thread waits for the whole
                            // response body before anything is parsed.
                            System.Net.Http.HttpResponseMessage response = client.GetAsync(getUrl, System.Net.Http.HttpCompletionOption.ResponseContentRead).Result;
                            string result = System.Web.HttpUtility.HtmlDecode(response.Content.ReadAsStringAsync().Result);

                            try
                            {
                                // A failed response is logged twice, first with the reason phrase
                                // and then with the body, and parsing still goes ahead; a body
                                // that is not a JSON object makes JObject.Parse throw into the
                                // outer catch.
                                if (!response.IsSuccessStatusCode)
                                {
                                    ErrorLogWriter ewri1 = ErrorLog.ActiveErrorLogWriter;
                                    ewri1.WriteToLog(ModuleName, "EnumerateAdminRole", response.ReasonPhrase);
                                    ErrorLogWriter ewri = ErrorLog.ActiveErrorLogWriter;
                                    ewri.WriteToLog(ModuleName, "EnumerateAdminRole", result);
                                }
                            }
                            catch { }
                            // The body is parsed as it is, and the parsed value is then re-parsed
                            // as a JObject before "value" is read.
                            get = JObject.Parse((JsonConvert.DeserializeObject(result).ToString()));

                            // A response without a "value" array fails in the outer catch, whereas
                            // an item lacking id or name only fails its own iteration and is
                            // logged.
                            foreach (var item in get["value"])//Get Admin Role Users
                            {
                                try
                                {
                                    string id = item["id"].ToString();
                                    string name = item["name"].ToString();

                                    // Dictionary.Add throws on a repeated id, which the catch
                                    // below logs, so the first name seen for an id is the one
                                    // kept.
                                    roleswithId.Add(id, name);
                                }
                                catch (Exception ex)
                                {
                                    ErrorLogWriter ewri1 = ErrorLog.ActiveErrorLogWriter;
                                    ewri1.WriteToLog(ModuleName, "GenerateAdminRoleData()", ex.Message);
                                }
                            }
                        }
                        while (!string.IsNullOrEmpty(pagingstatus.nextPage));
                        // Runs the assignment and user lookup chain, which ends by reloading
                        // recordsTable from the cache table it writes.
                        GetSpecificIdValue(roleswithId);

                    }

                    #endregion
                    // Marks the data as fresh so the cache prompt below is skipped for this call;
                    // this is set even when nothing was fetched.
                    RefreshAdminRoleUsers = true;
                }


                // Reached with the flag still false only when recordsTable already held rows on
                // entry, that is, data from an earlier load.
                if (!RefreshAdminRoleUsers)
                {
                    // Answering No clears the rows in memory and re-enters this method, which now
                    // sees an empty table and fetches again; when that nested call returns, this
                    // call carries on and builds the list from whatever recordsTable then holds.
                    if (System.Windows.MessageBox.Show("Do you want to load users from local database?", "Admin Role Users", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    {
                        // Clearing first is what makes the nested call take the fetch branch at
                        // the top.
                        recordsTable.Clear();
                        GenerateAdminRoleData();
                    }
                    else
                    {
                        // Yes keeps the cached rows and sets the flag so later calls do not ask
                        // again.
                        RefreshAdminRoleUsers = true;
                    }
                }
                // recordsTable columns are read by position: 0 is the display name, 1 the e-mail
                // address and 2 the distinguished name.
                if (recordsTable.Rows.Count > 0)
                {
                    List<ListviewCol> Listviewcollection = new List<ListviewCol>();
                    // Tracks addresses already added, so two rows with the same e-mail address
                    // produce a single list item, the first one met.
                    List<string> emailaddresses = new List<string>();
                    foreach (DataRow dr in recordsTable.Rows)
                    {

                        try
                        {
                            // Alias, identity and account type have no source in the role data, so
                            // they stay empty, and each item starts unselected with color "No".
                            bool lstItem = false;
                            string lstName = dr[0].ToString();
                            string lstEmailAddr = dr[1].ToString();
                            string lstDistName = dr[2].ToString();
                            string lstAlias = "";
                            string lstIdentity = "";
                            string lstAccountType = "";
                            string lstColor = "No";
                            if (!emailaddresses.Contains(lstEmailAddr))
                            {
                                emailaddresses.Add(lstEmailAddr);
                                // The item is built on the UI thread; Invoke waits for it, so
                                // Listviewcollection is complete before it is bound below.
                                this.Dispatcher.Invoke((Action)(() =>
                                {
                                    ListviewCol list = new ListviewCol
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
                                    Listviewcollection.Add(list);

                                }));
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLogWriter ewri1 = ErrorLog.ActiveErrorLogWriter;
                            ewri1.WriteToLog(ModuleName, "GenerateAdminRoleData()", ex.Message);
                        }                       
                    }
                    // Binding happens only after the loop, so the view is refreshed once instead
                    // of per row.
                    this.Dispatcher.Invoke((Action)(() =>
                     {
                         // Binds a LINQ query rather than a copy; it is evaluated when the view
                         // reads it, which orders the items by MBName.
                         lvwSelectedUsers.ItemsSource = from User in Listviewcollection
                                          orderby User.MBName
                                          select User;
                     }));
                    // Re-enables selection controls and swaps the progress bar for the status
                    // labels now that the list is in place.
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        btnOk.IsEnabled = true;
                        ChkSelectAll.IsEnabled = true;
                        lblstatus.Visibility = System.Windows.Visibility.Visible;
                        lblProgress.Visibility = System.Windows.Visibility.Visible;
                        Userprogrssbar.Visibility = System.Windows.Visibility.Hidden;
                        // UserCollection is a class field, so the selected count reflects it,
                        // while the found count comes from the items just bound.
                        lblProgress.Content = string.Format("{0} user(s) selected.", UserCollection.Count);
                        lblstatus.Content = lvwSelectedUsers.Items.Count + " user(s) found.";
                    }));
                   
                }
                else
                {
                    // Shows the empty-result marker only; the progress bar and loading label shown
                    // earlier are left as they are.
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        lblNoobject.Visibility = System.Windows.Visibility.Visible;
                    }));
                }
            }
            catch (Exception ex)
            {
                // Any failure not handled lower down, such as an unparseable Graph response, is
                // logged and the status area switches to the empty-result state.
                ErrorLogWriter ewri1 = ErrorLog.ActiveErrorLogWriter;
                ewri1.WriteToLog(ModuleName, "GenerateAdminRoleData()", ex.Message);
                this.Dispatcher.Invoke((Action)(() =>
                {
                    Userprogrssbar.Visibility = System.Windows.Visibility.Hidden;
                    lblLoadingText.Visibility = System.Windows.Visibility.Hidden;
                    lblNoobject.Visibility = System.Windows.Visibility.Visible;
                }));
            }
        }

        /// <summary>
        /// Fetches the assignments of each role id and records, in the roleswithusers field, one
        /// role name per user id. It then passes that map and the list of all role names to
        /// GetAdminRoleMembers. A failure for one role is logged and the next role is tried.
        /// </summary>
        private void GetSpecificIdValue(Dictionary<string, string> roleIds)
        {
            try
            {
                // Filled with every role name once; the size check below stops later pages and
                // roles from adding the names again.
                List<string> roId = new List<string>();
                string consistency = string.Empty;
                JObject get = null;
                foreach (string key in roleIds.Keys)
                {
                    try
                    {
                        #region Get Role Users
                        // A new client and token are obtained for every role.
                        string authenticationResult = Common.GetAuthResult();
                        System.Net.Http.HttpClient client = new System.Net.Http.HttpClient();
                        client.DefaultRequestHeaders.Add("Authorization", "Bearer " + authenticationResult);
                        // The role id is placed into the assignments path of the beta endpoint.
                        string getUrl = string.Format(Valuestore.AzureResourceUrl + "/beta/privilegedroles/{0}/assignments", key);
                        // Created fresh per role so each role's paging starts from its own first
                        // page.
                        GraphProperties.RootObject pagingstatus = new GraphProperties.RootObject();
                        do
                        {
                            if (!string.IsNullOrEmpty(pagingstatus.nextPage))
                            {
                                getUrl = pagingstatus.nextPage;
                            }

                            System.Net.Http.HttpResponseMessage response = client.GetAsync(getUrl, System.Net.Http.HttpCompletionOption.ResponseContentRead).Result;
                            string result = System.Web.HttpUtility.HtmlDecode(response.Content.ReadAsStringAsync().Result);

                            try
                            {
                                if (!response.IsSuccessStatusCode)
                                {
                                    ErrorLogWriter ewri1 = ErrorLog.ActiveErrorLogWriter;
                                    ewri1.WriteToLog(ModuleName, "EnumerateAdminRole", response.ReasonPhrase);
                                    ErrorLogWriter ewri = ErrorLog.ActiveErrorLogWriter;
                                    ewri.WriteToLog(ModuleName, "EnumerateAdminRole", result);
                                }
                            }
                            catch { }
                            get = JObject.Parse((JsonConvert.DeserializeObject(result).ToString()));
                            // A missing @odata.nextLink casts to null, which ends the do loop
                            // after this page.
                            pagingstatus.nextPage = (string)get["@odata.nextLink"];
                            {
                                // Example with three roles: roId is empty on the first page, so 3
                                // > 0 adds all three names; on every later page or role 3 > 3 is
                                // false, so nothing is added twice.
                                if (roleIds.Values.Count > roId.Count)
                                {
                                    foreach (string values in roleIds.Values)
                                    {
                                        roId.Add(values);
                                    }
                                }

                                foreach (var item in get["value"])//Get Admin Role Users
                                {
                                    try
                                    {
                                        string userid = item["userId"].ToString();
                                        string roleId = item["roleId"].ToString();

                                        // A user holding several roles keeps only the first role
                                        // processed; later assignments for that user are ignored,
                                        // and entries already in roleswithusers from earlier runs
                                        // also stay.
                                        if (!roleswithusers.ContainsKey(userid))
                                        {
                                            // The stored value is the role name looked up through
                                            // the current key, not the roleId field of the
                                            // assignment.
                                            roleswithusers.Add(userid, roleIds[key]);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLogWriter ewri1 = ErrorLog.ActiveErrorLogWriter;
                                        ewri1.WriteToLog(ModuleName, "GetSpecificIdValue()", ex.Message);
                                    }
                                }
                            }
                        }
                        while (!string.IsNullOrEmpty(pagingstatus.nextPage));
                        #endregion
                    }
                    catch (Exception ex)
                    {
                        ErrorLogWriter ewri1 = ErrorLog.ActiveErrorLogWriter;
                        ewri1.WriteToLog(ModuleName, "GetSpecificIdValue()", ex.Message);
                    }
                }
                // Called even when every role request failed, in which case it receives whatever
                // roleswithusers already holds.
                GetAdminRoleMembers(roleswithusers, roId);
            }
            catch (Exception ex)
            {
                ErrorLogWriter ewri1 = ErrorLog.ActiveErrorLogWriter;
                ewri1.WriteToLog(ModuleName, "GenerateAdminRoleData()", ex.Message);
            }
        }
        /// <summary>
        /// Looks up each user id on the v1.0 users endpoint and builds one row for each user that
        /// has both a display name and a user principal name. The rows are written to
        /// Cache_Admin1_RoleMembers on the active connection and then read back into recordsTable.
        /// dateCollectionTime and its label are set whether or not any row was written.
        /// </summary>
        void GetAdminRoleMembers(Dictionary<string, string> roleswithuserid, List<string> rolesnames)
        {
            try
            {
                DateTime currentTime = DateTime.Now;
                // tableName is a shared field, so this also changes the table name seen by any
                // other method that reads it.
                tableName = "Cache_Admin1_RoleMembers";
                string consistency = string.Empty;
                JObject get = null;
                string userdisplayName = string.Empty;
                string useremailaddress = string.Empty;
                string rolename = string.Empty;
                // Column names must match the cache table; SqlBulkCopy without mappings matches by
                // position, so the order of these Add calls must also be the column order of that
                // table.
                DataTable dt = new DataTable();
                dt.Columns.Add("Display Name");
                dt.Columns.Add("E-mail Address");
                dt.Columns.Add("Distinguished Name");
                dt.Columns.Add("Role Name");
                dt.Columns.Add("Role Member Type");
                dt.Columns.Add("Session Index");
                dt.Columns.Add("Current Date");                
                try
                {
                    // Under MFA no lookups happen, dt stays empty and only the collection time is
                    // updated.
                    if (!Valuestore.UseMFA)
                    {
                        foreach (string userid in roleswithuserid.Keys)
                        {
                            try
                            {
                                string authenticationResult = Common.GetAuthResult();
                                System.Net.Http.HttpClient client = new System.Net.Http.HttpClient();
                                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + authenticationResult);
                                // Single-user endpoint; the reply is one object, so the paging
                                // loop normally runs once.
                                string getUrl = string.Format(Valuestore.AzureResourceUrl + "/v1.0/users/{0}", userid);
                                GraphProperties.RootObject pagingstatus = new GraphProperties.RootObject();
                                do
                                {
                                    if (!string.IsNullOrEmpty(pagingstatus.nextPage))
                                    {
                                        getUrl = pagingstatus.nextPage;
                                    }
                                    System.Net.Http.HttpResponseMessage response = client.GetAsync(getUrl, System.Net.Http.HttpCompletionOption.ResponseContentRead).Result;
                                    // Unlike the role requests, this body is not HTML-decoded
                                    // before parsing.
                                    string result = response.Content.ReadAsStringAsync().Result;
                                    try
                                    {
                                        if (!response.IsSuccessStatusCode)
                                        {
                                            ErrorLogWriter ewri1 = ErrorLog.ActiveErrorLogWriter;
                                            ewri1.WriteToLog(ModuleName, "EnumerateAdminRole", response.ReasonPhrase);
                                            ErrorLogWriter ewri = ErrorLog.ActiveErrorLogWriter;
                                            ewri.WriteToLog(ModuleName, "EnumerateAdminRole", result);
                                        }
                                    }
                                    catch { }
                                    get = JObject.Parse((JsonConvert.DeserializeObject(result).ToString()));
                                    {
                                        // The role name comes from the map built by
                                        // GetSpecificIdValue.
                                        rolename = roleswithuserid[userid];
                                        // The user response is a single JSON object, so its
                                        // top-level properties are scanned for the two fields
                                        // needed. userdisplayName and useremailaddress are
                                        // declared outside the loop, so they are cleared first.
                                        // A failed lookup or a missing field adds no row.
                                        userdisplayName = string.Empty;
                                        useremailaddress = string.Empty;
                                        foreach (var item in get)//Get All Role Users
                                        {
                                            try
                                            {
                                                if (item.Key == "displayName")
                                                {
                                                    userdisplayName = item.Value.ToString();
                                                }
                                                if (item.Key == "userPrincipalName")
                                                {
                                                    useremailaddress = item.Value.ToString();
                                                }

                                            }
                                            catch (Exception ex)
                                            {
                                                ErrorLogWriter ewri1 = ErrorLog.ActiveErrorLogWriter;
                                                ewri1.WriteToLog(ModuleName, "GenerateAdminRoleData()", ex.Message);
                                            }
                                        }
                                        // break leaves the do loop for this user only; the foreach
                                        // then moves on to the next user id.
                                        if (!response.IsSuccessStatusCode || string.IsNullOrEmpty(userdisplayName) || string.IsNullOrEmpty(useremailaddress))
                                        {
                                            break;
                                        }
                                        // Distinguished Name and Role Member Type are never set,
                                        // so they stay DBNull; the OLE DB and SQLite paths read
                                        // them as empty text and send DBNull again.
                                        DataRow dr1 = dt.NewRow();
                                        dr1["Display Name"] = userdisplayName;
                                        dr1["E-mail Address"] = useremailaddress;
                                        dr1["Role Name"] = rolename;
                                        // sessionIndex is a field; rows are stamped with the next
                                        // index, e.g. 4 when sessionIndex is 3.
                                        dr1["Session Index"] = sessionIndex + 1;
                                        // Every row of one run shares a single timestamp, taken at
                                        // the start of the method and formatted with invariant
                                        // culture before ConvertValueToDbtype converts it to the
                                        // target type.
                                        dr1["Current Date"] = ConvertValueToDbtype(currentTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                        dt.Rows.Add(dr1);
                                        dt.AcceptChanges();
                                    }
                                }
                                while (!string.IsNullOrEmpty(pagingstatus.nextPage));
                            }
                            catch (Exception ex)
                            {
                                ErrorLogWriter ewri1 = ErrorLog.ActiveErrorLogWriter;
                                ewri1.WriteToLog(ModuleName, "GenerateAdminRoleData()", ex.Message);
                            }
                        
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLogWriter ewri = ErrorLog.ActiveErrorLogWriter;
                    ewri.WriteToLog(ModuleName, "GetAdminRoleMembers", ex.Message);
                }
                #region Common Connect
                // When no user produced a row, nothing is written and recordsTable is not
                // reloaded.
                if (dt.Rows.Count > 0)
                {
                    // The provider is chosen from the connection's ToString, which for an unsited
                    // connection is its full type name; "System.Data.SQLite.SQLiteConnection"
                    // lowered gives "sqliteconnection", which does not contain "sqlconnection", so
                    // SQLite falls through to the last branch.
                    if (Connection.ToString().ToLower().Contains("sqlconnection"))
                    {
                        SqlConnection con = (SqlConnection)Connection;
                        try
                        {
                            // Open throws on a connection that is already open; the empty catch
                            // lets such a connection be reused as it is.
                            con.Open();
                        }
                        catch { }
                        using (SqlBulkCopy sqlBulkCopy = new SqlBulkCopy(con))
                        {
                            // Rows are sent in batches of 100, and a timeout of 0 means the copy
                            // is never cut off by time.
                            sqlBulkCopy.BatchSize = 100;
                            sqlBulkCopy.BulkCopyTimeout = 0;
                            sqlBulkCopy.DestinationTableName = tableName;
                            sqlBulkCopy.WriteToServer(dt);
                        }

                        // recordsTable is replaced from the table just written, using the
                        // schema-qualified name; this is what GenerateAdminRoleData later
                        // displays.
                        recordsTable = getRecordsFromSql(String.Format("[dbo].[{0}]", tableName), con, "");
                    }
                    else if (Connection.ToString().ToLower().Contains("oledbconnection"))
                    {
                        // Same open-and-ignore step as above, so an already open OLE DB connection
                        // is reused.
                        System.Data.OleDb.OleDbConnection con = (System.Data.OleDb.OleDbConnection)Connection;
                        try
                        {
                            con.Open();
                        }
                        catch { }
                        // Rows are inserted one at a time; a failing row is logged and the
                        // remaining rows still go in.
                        foreach (DataRow dr in dt.Rows)
                        {
                            try
                            {
                                StringBuilder InsertStatement = new StringBuilder();
                                // Builds text such as INSERT INTO [Cache_Admin1_RoleMembers]
                                // ([Display Name], ..., [Current Date] ) VALUES (?, ..., ?), with
                                // names bracketed because they contain spaces.
                                InsertStatement.Append(string.Format("INSERT INTO [{0}] ", tableName));
                                InsertStatement.Append("(");
                                foreach (DataColumn dc in dt.Columns)
                                {
                                    try
                                    {
                                        InsertStatement.Append(string.Format("[{0}], ", dc.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLogWriter ewri1 = ErrorLog.ActiveErrorLogWriter;
                                        ewri1.WriteToLog(ModuleName, "GetAdminRoleMembers", ex.Message);
                                    }
                                }
                                // Removes the comma of the trailing ", ": the text ends "[Current
                                // Date], ", Length-2 points at the comma, and removing one
                                // character leaves "[Current Date] ".
                                InsertStatement.Remove(InsertStatement.Length - 2, 1);
                                InsertStatement.Append(")");
                                InsertStatement.Append(" VALUES (");
                                List<object> columnValues = new List<object>();
                                foreach (DataColumn dc in dt.Columns)
                                {
                                    string columnValue = dr[dc.ColumnName].ToString();
                                    // Empty text becomes DBNull so the column gets NULL instead of
                                    // an empty string; a DBNull cell reads as "" and so also ends
                                    // up as DBNull.
                                    if (columnValue == "")
                                    {
                                        columnValue = null;
                                    }
                                    columnValues.Add((object)columnValue ?? DBNull.Value);
                                    // OLE DB parameters are positional, so values must be added in
                                    // the same order as the ? markers; the "?" names given to
                                    // AddWithValue play no part in matching.
                                    InsertStatement.Append("?, ");
                                }
                                InsertStatement.Remove(InsertStatement.Length - 2, 1);
                                string insertStatement = InsertStatement.Append(")").ToString();
                                // Collapses doubled brackets, which would appear if a table or
                                // column name already carried its own brackets.
                                if (insertStatement.ToLower().Contains("[["))
                                {
                                    insertStatement = insertStatement.Replace("[[", "[");
                                }
                                if (insertStatement.ToLower().Contains("]]"))
                                {
                                    insertStatement = insertStatement.Replace("]]", "]");
                                }
                                System.Data.OleDb.OleDbCommand myComm = new System.Data.OleDb.OleDbCommand(insertStatement, con);
                                foreach (object parameterValue in columnValues)
                                {
                                    myComm.Parameters.AddWithValue("?", parameterValue);
                                }
                                myComm.ExecuteNonQuery();

                            }
                            catch (Exception ex)
                            {
                                ErrorLogWriter ewri1 = ErrorLog.ActiveErrorLogWriter;
                                ewri1.WriteToLog(ModuleName, "GetAdminRoleMembers", ex.Message);
                            }
                        }
                        // Reloads recordsTable through the OLE DB reader using the bare table
                        // name.
                        recordsTable = getRecordsFromMdb(tableName, con, "");
                    }
                    else
                    {
                        // Any connection that matched neither name above is cast to
                        // SQLiteConnection here.
                        SQLiteConnection con = (SQLiteConnection)Connection;
                        try
                        {
                            con.Open();
                        }
                        catch { }
                        foreach (DataRow dr in dt.Rows)
                        {
                            try
                            {
                                StringBuilder InsertStatement = new StringBuilder();
                                InsertStatement.Append(string.Format("INSERT INTO [{0}] ", tableName));
                                InsertStatement.Append("(");
                                foreach (DataColumn dc in dt.Columns)
                                {

                                    try
                                    {
                                        InsertStatement.Append(string.Format("[{0}], ", dc.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLogWriter ewri1 = ErrorLog.ActiveErrorLogWriter;
                                        ewri1.WriteToLog(ModuleName, "GetAdminRoleMembers", ex.Message);
                                    }
                                }
                                InsertStatement.Remove(InsertStatement.Length - 2, 1);
                                InsertStatement.Append(")");
                                InsertStatement.Append(" VALUES (");
                                List<object> columnValues = new List<object>();
                                foreach (DataColumn dc in dt.Columns)
                                {
                                    string columnValue = dr[dc.ColumnName].ToString();
                                    if (columnValue == "")
                                    {
                                        columnValue = null;
                                    }
                                    // The marker is numbered before its value is added, so the
                                    // first column gets @p0 and the count always matches the next
                                    // marker; seven columns give @p0 to @p6.
                                    InsertStatement.Append("@p" + columnValues.Count + ", ");
                                    columnValues.Add((object)columnValue ?? DBNull.Value);
                                }
                                InsertStatement.Remove(InsertStatement.Length - 2, 1);
                                string insertStatement = InsertStatement.Append(")").ToString();
                                if (insertStatement.ToLower().Contains("[["))
                                {
                                    insertStatement = insertStatement.Replace("[[", "[");
                                }
                                if (insertStatement.ToLower().Contains("]]"))
                                {
                                    insertStatement = insertStatement.Replace("]]", "]");
                                }
                                System.Data.SQLite.SQLiteCommand myComm = new System.Data.SQLite.SQLiteCommand(insertStatement, con);
                                for (int i = 0; i < columnValues.Count; i++)
                                {
                                    // Parameter names are rebuilt from the same index, so they
                                    // line up with the markers in the statement.
                                    myComm.Parameters.AddWithValue("@p" + i, columnValues[i]);
                                }
                                myComm.ExecuteNonQuery();

                            }
                            catch (Exception ex)
                            {
                                ErrorLogWriter ewri1 = ErrorLog.ActiveErrorLogWriter;
                                ewri1.WriteToLog(ModuleName, "GetAdminRoleMembers", ex.Message);
                            }
                        }

                        // Reloads recordsTable through the SQLite reader using the bare table
                        // name.
                        recordsTable = getRecordsFromSqlite(tableName, con, "");
                    }
                    // The collection time and its label update in both branches, so a run that
                    // found nothing still shows when it ran.
                    dateCollectionTime = currentTime;
                    this.Dispatcher.Invoke(new Action(() => { lblDataCollectionTime.Content = dateCollectionTime.ToString(); }));
                }
                else
                {
                    dateCollectionTime = currentTime;
                    this.Dispatcher.Invoke(new Action(() => { lblDataCollectionTime.Content = dateCollectionTime.ToString(); }));
                }
                #endregion
            }
            catch (Exception ex)
            {
                ErrorLogWriter ewri = ErrorLog.ActiveErrorLogWriter;
                ewri.WriteToLog(ModuleName, "GetAdminRoleMembers", ex.Message);
            }
        }

        /// <summary>
        /// Reads every distribution group through the given PowerShell runspace into dbTable and
        /// calls WriteGroupUserstoDB for each group as it goes. It then disposes the runspace
        /// unless MFA is in use and writes the groups to Cache_Groups. dbTable is replaced, so the
        /// caller's variable receives the new table through ref.
        /// </summary>
        private void GetGroups(string UserName, string Password, string url, WSManConnectionInfo connInfo, ref DataTable dbTable, Runspace runspace)
        {
            try
            {
                DateTime currentTime = DateTime.Now;
                
                PowerShell psSession = null;

                this.Dispatcher.Invoke(new Action(() =>
                {
                    Userprogrssbar.Visibility = System.Windows.Visibility.Visible;
                    Userprogrssbar.IsIndeterminate = true;
                }));

                // Columns must stay in this order for the SQL Server bulk copy, which matches them
                // by position.
                dbTable = new DataTable();
                dbTable.Columns.Add("Display Name");
                dbTable.Columns.Add("E-mail Address");
                dbTable.Columns.Add("Distinguished Name");
                dbTable.Columns.Add("Alias");
                dbTable.Columns.Add("Identity");
                dbTable.Columns.Add("ObjectType");
                dbTable.Columns.Add("Recipient Type");
                dbTable.Columns.Add("Created Date");
                dbTable.Columns.Add("Modified Date");
                dbTable.Columns.Add("Session Index");
                dbTable.Columns.Add("Current Date");
                dbTable.Columns.Add("Context Login");
                try
                {
                    try
                    {
                        // ResultSize set to unlimited asks the cmdlet for all groups rather than a
                        // limited first batch.
                        psSession = PowerShell.Create().AddCommand("Get-DistributionGroup");
                        psSession.AddParameter("-ResultSize", "unlimited");
                        // The command runs in the caller's runspace, which holds the session the
                        // groups are read from.
                        psSession.Runspace = runspace;
                        Collection<PSObject> results = psSession.Invoke();
                        if (results != null && results.Count > 0)
                        {
                            // A missing property makes .Value.ToString() throw, which ends the
                            // loop in the catch below; groups already added are kept and still
                            // written to the database.
                            foreach (PSObject result in results)
                            {
                                DataRow dr = dbTable.NewRow();
                                dr["Display Name"] = ((PSMemberInfo)result.Properties["DisplayName"]).Value.ToString();
                                // PSObject property lookup ignores case, so this lower-case name
                                // still finds the address property.
                                dr["E-mail Address"] = ((PSMemberInfo)result.Properties["primarysmtpaddress"]).Value.ToString();
                                dr["Distinguished Name"] = ((PSMemberInfo)result.Properties["DistinguishedName"]).Value.ToString();
                                dr["Alias"] = ((PSMemberInfo)result.Properties["Alias"]).Value.ToString();
                                dr["Identity"] = ((PSMemberInfo)result.Properties["Identity"]).Value.ToString();
                                dr["ObjectType"] = "group";
                                dr["Recipient Type"] = ((PSMemberInfo)result.Properties["RecipientType"]).Value.ToString();
                                // The dates are stored as the objects returned, not converted to
                                // text first.
                                dr["Created Date"] = ((PSMemberInfo)result.Properties["WhenCreated"]).Value;
                                dr["Modified Date"] = ((PSMemberInfo)result.Properties["WhenChanged"]).Value;
                                dr["Session Index"] = sessionIndex + 1;
                                dr["Current Date"] = ConvertValueToDbtype(currentTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                dr["Context Login"] = Environment.UserDomainName + '\\' + Environment.UserName;
                                dbTable.Rows.Add(dr);
                                dbTable.AcceptChanges();
                                // Member writes happen per group inside this loop because the
                                // runspace is disposed in the finally block below;
                                // WriteGroupUserstoDB receives it while it is still open.
                                WriteGroupUserstoDB(((PSMemberInfo)result.Properties["Identity"]).Value.ToString(), url, connInfo, runspace);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLogWriter ewri = ErrorLog.ActiveErrorLogWriter;
                        ewri.WriteToLog(ModuleName, "GetGroups", ex.Message);
                    }
                }
                finally
                {
                    // Under MFA the runspace is left open for the caller; otherwise it is disposed
                    // here and cannot be used again.
                    if (!Valuestore.UseMFA)
                    {
                        runspace.Dispose();
                        runspace.Close();
                        runspace = null;
                    }
                    psSession.Dispose();
                    psSession = null;
                }

                // Unlike GetAdminRoleMembers, the group rows are not read back into recordsTable,
                // and dateCollectionTime changes only when at least one group was found.
                if (dbTable.Rows.Count > 0)
                {
                    // Sets the shared tableName field, which GetAdminRoleMembers also sets.
                    tableName = "Cache_Groups";
                    if (Connection.ToString().ToLower().Contains("sqlconnection"))
                    {
                        SqlConnection con = (SqlConnection)Connection;
                        try
                        {
                            con.Open();
                        }
                        catch { }
                        using (SqlBulkCopy sqlBulkCopy = new SqlBulkCopy(con))
                        {
                            sqlBulkCopy.BatchSize = 100;
                            sqlBulkCopy.BulkCopyTimeout = 0;
                            sqlBulkCopy.DestinationTableName = tableName;
                            sqlBulkCopy.WriteToServer(dbTable);
                        }

                    }
                    else if (Connection.ToString().ToLower().Contains("oledbconnection"))
                    {
                        // An already open OLE DB connection is reused because the Open failure is
                        // ignored.
                        System.Data.OleDb.OleDbConnection con = (System.Data.OleDb.OleDbConnection)Connection;
                        try
                        {
                            con.Open();
                        }
                        catch { }
                        // Same row-by-row parameterized insert as for role members: a failing
                        // group is logged and skipped.
                        foreach (DataRow dr in dbTable.Rows)
                        {
                            try
                            {
                                StringBuilder InsertStatement = new StringBuilder();
                                InsertStatement.Append(string.Format("INSERT INTO [{0}] ", tableName));
                                InsertStatement.Append("(");
                                foreach (DataColumn dc in dbTable.Columns)
                                {
                                    try
                                    {
                                        InsertStatement.Append(string.Format("[{0}], ", dc.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLogWriter ewri1 = ErrorLog.ActiveErrorLogWriter;
                                        ewri1.WriteToLog(ModuleName, "GetGroups", ex.Message);
                                    }
                                }
                                // Strips the comma of the last ", " in the column list, as in the
                                // role member insert.
                                InsertStatement.Remove(InsertStatement.Length - 2, 1);
                                InsertStatement.Append(")");
                                InsertStatement.Append(" VALUES (");
                                List<object> columnValues = new List<object>();
                                foreach (DataColumn dc in dbTable.Columns)
                                {
                                    string columnValue = dr[dc.ColumnName].ToString();
                                    if (columnValue == "")
                                    {
                                        columnValue = null;
                                    }
                                    columnValues.Add((object)columnValue ?? DBNull.Value);
                                    InsertStatement.Append("?, ");
                                }
                                InsertStatement.Remove(InsertStatement.Length - 2, 1);
                                string insertStatement = InsertStatement.Append(")").ToString(); 
                                
                                if (insertStatement.ToLower().Contains("[["))
                                {
                                    insertStatement = insertStatement.Replace("[[", "[");
                                }
                                if (insertStatement.ToLower().Contains("]]"))
                                {
                                    insertStatement = insertStatement.Replace("]]", "]");
                                }
                                System.Data.OleDb.OleDbCommand myComm = new System.Data.OleDb.OleDbCommand(insertStatement, con);
                                foreach (object parameterValue in columnValues)
                                {
                                    myComm.Parameters.AddWithValue("?", parameterValue);
                                }
                                // Each group is its own command execution; no transaction ties the
                                // inserts together.
                                myComm.ExecuteNonQuery();

                            }
                            catch (Exception ex)
                            {
                                ErrorLogWriter ewri1 = ErrorLog.ActiveErrorLogWriter;
                                ewri1.WriteToLog(ModuleName, "GetGroups", ex.Message);
                            }
                        }
                    }
                    else
                    {
                        // Any connection that matched neither provider name is treated as SQLite.
                        SQLiteConnection con = (SQLiteConnection)Connection;
                        try
                        {
                            con.Open();
                        }
                        catch { }
                        // SQLite path using named markers starting at @p0.
                        foreach (DataRow dr in dbTable.Rows)
                        {
                            try
                            {
                                StringBuilder InsertStatement = new StringBuilder();
                                InsertStatement.Append(string.Format("INSERT INTO [{0}] ", tableName));
                                InsertStatement.Append("(");
                                foreach (DataColumn dc in dbTable.Columns)
                                {

                                    try
                                    {
                                        InsertStatement.Append(string.Format("[{0}], ", dc.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLogWriter ewri1 = ErrorLog.ActiveErrorLogWriter;
                                        ewri1.WriteToLog(ModuleName, "GetGroups", ex.Message);
                                    }
                                }
                                InsertStatement.Remove(InsertStatement.Length - 2, 1);
                                InsertStatement.Append(")");
                                InsertStatement.Append(" VALUES (");
                                List<object> columnValues = new List<object>();
                                foreach (DataColumn dc in dbTable.Columns)
                                {
                                    string columnValue = dr[dc.ColumnName].ToString();
                                    if (columnValue == "")
                                    {
                                        columnValue = null;
                                    }
                                    // With the twelve columns defined above, the markers run from
                                    // @p0 to @p11.
                                    InsertStatement.Append("@p" + columnValues.Count + ", ");
                                    columnValues.Add((object)columnValue ?? DBNull.Value);
                                }
                                InsertStatement.Remove(InsertStatement.Length - 2, 1);
                                string insertStatement = InsertStatement.Append(")").ToString();
                                if (insertStatement.ToLower().Contains("[["))
                                {
                                    insertStatement = insertStatement.Replace("[[", "[");
                                }
                                if (insertStatement.ToLower().Contains("]]"))
                                {
                                    insertStatement = insertStatement.Replace("]]", "]");
                                }
                                System.Data.SQLite.SQLiteCommand myComm = new System.Data.SQLite.SQLiteCommand(insertStatement, con);
                                for (int i = 0; i < columnValues.Count; i++)
                                {
                                    myComm.Parameters.AddWithValue("@p" + i, columnValues[i]);
                                }
                                myComm.ExecuteNonQuery();

                                
                            }
                            catch (Exception ex)
                            {
                                ErrorLogWriter ewri1 = ErrorLog.ActiveErrorLogWriter;
                                ewri1.WriteToLog(ModuleName, "GetGroups", ex.Message);
                            }
                        }

                    }
                    // Recorded only on this branch, so an empty group result leaves the previous
                    // collection time shown.
                    dateCollectionTime = currentTime;
                    this.Dispatcher.Invoke(new Action(() => { lblDataCollectionTime.Content = dateCollectionTime.ToString(); }));
                }

            }
            catch (Exception ex)
            {
                // Failures outside the inner handlers, such as a failed connection cast or bulk
                // copy, are logged and end the method.
                ErrorLogWriter ewri = ErrorLog.ActiveErrorLogWriter;
                ewri.WriteToLog(ModuleName, "GetGroups", ex.Message);
            }

        }
    }
}

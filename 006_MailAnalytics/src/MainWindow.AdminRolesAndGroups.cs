/*
 * Loads administrator role members and distribution groups for the main window and keeps a copy of
 * them in a local cache database. DB_Connect builds ConnObj once and reads the cache table named
 * by StrCacheTable into dt_GetAdminRoleMem. GenerateAdminRoleData then shows those cached rows.
 * When the table is empty or the user declines it, the chain runs instead: the role listing, then
 * GenerateAdminRoleMemberIds for each role's assignments, then GetAdminRoleMembers for each
 * assigned user. GetAdminRoleMembers and GetGroups write their rows through SqlBulkCopy, OLE DB or
 * SQLite, chosen by the type of ConnObj. Control changes go through Dispatcher.Invoke, and the
 * shared fields StrCacheTable, DictAd, dt_time and RefreshAdminRoleUsers carry state from one call
 * to the next.
 */
using ListviewCol = IxneVio.ListviewCol;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.IO;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Forms;
using static Pelvera.Office.Application.Logging.ErrorLog;
using Mail_Analytics;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using System.Web;
using System.Linq;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Automation;
using Microsoft.Graph;
using Newtonsoft.Json;
using System.Security;
namespace Mail_Analytics
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region AdminRoleUsers
        /// <summary>
        /// Makes sure ConnObj exists, then fills dt_GetAdminRoleMem from the table currently named
        /// by StrCacheTable. ConnObj is built only while it is null, so later calls reuse the same
        /// connection object and do not read the settings file again. Any failure is logged under
        /// the label EnumerateRecipients. If the failure comes before the read, dt_GetAdminRoleMem
        /// keeps its old value.
        /// </summary>
        private void DB_Connect()
        {
            try
            {
                if (ConnObj == null)
                {
                    SPOnlineReporter.DatabaseSettings ServerSettings = new SPOnlineReporter.DatabaseSettings();
                    string path = getLogFOlder();
                    // The settings path is the log folder, then the suite's settings folder, then
                    // ServerSettings.XML.
                    string configFile = string.Format("{0}\\{1}\\{2}.XML", path, "Contoso Office 365 Management Suite Settings", "ServerSettings");
                    string HostName = string.Empty;
                    string DatabaseName = string.Empty;
                    string UserName = string.Empty;
                    // Port, host, database, user and the encryption flag are filled by reference
                    // but are discarded when this block ends. Only the returned connection object
                    // is kept.
                    short Port = 0;
                    short Encrypt = 0;
                    // The returned object becomes ConnObj and decides which storage branch every
                    // later cache read and write takes.
                    ConnObj = ServerSettings.GetSqlServerSettingsFromXML(configFile, ref Port, ref HostName, ref DatabaseName, ref UserName, ref Encrypt, MailSuite.Support.Valuestore.TenantName);
                }
                // Runs with the same StrCacheTable value that the read below uses, so both act on
                // one table name.
                CreateACCMailboxDT(StrCacheTable);
                // Get the table contents from corresponding cache storage
                if (ConnObj.ToString().ToLower().Contains("sqlconnection"))
                {
                    // The branch is picked by lower-cased text in ConnObj.ToString(). The text
                    // "sqliteconnection" does not contain "sqlconnection", so a SQLite object
                    // falls through to the last branch.
                    SqlConnection SQLDBconnObj = (SqlConnection)ConnObj;

                    // The SQL Server table name is schema-qualified as [dbo].[table]. The OLE DB
                    // and SQLite reads use only [table].
                    dt_GetAdminRoleMem = GetRecordsFromSQL(string.Format("[dbo].[{0}]", StrCacheTable), SQLDBconnObj, "");
                }
                else if (ConnObj.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection OLEDBconnObj = (OleDbConnection)ConnObj;

                    dt_GetAdminRoleMem = GetRecordsFromMDB(string.Format("[{0}]", StrCacheTable), OLEDBconnObj, "");
                }
                else
                {
                    // Any object that is neither SQL Server nor OLE DB is cast to
                    // SQLiteConnection. Any other type would throw InvalidCastException here, and
                    // the catch below logs it.
                    SQLiteConnection OLEDBconnObj = (SQLiteConnection)ConnObj;

                    dt_GetAdminRoleMem = GetRecordsFromSQLite(string.Format("[{0}]", StrCacheTable), OLEDBconnObj, "");

                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateRecipients", ex.Message);
            }
        }
        /// <summary>
        /// Iterate admin role user recursively
        /// </summary>
        private void GenerateAdminRoleData()
        {
            // Works in three phases: a live load when the cached table is empty, a prompt offering
            // the cache otherwise, and then a display of whatever dt_GetAdminRoleMem holds. A null
            // dt_GetAdminRoleMem throws at the first check and is only logged, so DB_Connect has
            // to run first.
            try
            {
                // An empty cache forces a live load. The flag set after it means the cache prompt
                // is not shown for data that was just fetched.
                if (dt_GetAdminRoleMem.Rows.Count == 0)
                {
                    MailSuite.Support.GraphProperties.RootObject _root = new MailSuite.Support.GraphProperties.RootObject();
                    string response = string.Empty;
                    JObject json = null;
                    // The status label and progress bar are changed on the UI thread. The bar is
                    // indeterminate because the number of roles is not known in advance.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        this.lblRowCount.Visibility = System.Windows.Visibility.Collapsed;
                        pbStatus.Visibility = System.Windows.Visibility.Visible;
                        pbStatus.IsIndeterminate = true;
                        lblStatus.Visibility = System.Windows.Visibility.Visible;
                        lblStatus.Content = "Loading admin role users...";
                    }));
                    // RoleIds maps role id to role name. Under MFA it stays empty and no request
                    // is made, so the flag change below is the only effect on that path.
                    Dictionary<string, string> RoleIds = new Dictionary<string, string>();
                    if (!MailSuite.Support.Valuestore.UseMFA)
                    {
                        // One token is fetched for the whole role listing and sent as a Bearer
                        // header on the client's default headers.
                        string mod_acccessToken = MailSuite.Support.Common.GetAuthResult();

                        HttpClient client = new HttpClient();
                        client.DefaultRequestHeaders.Add("Authorization", "Bearer " + mod_acccessToken);
                        // Roles come from the beta privilegedroles endpoint under the configured
                        // resource URL, giving <AzureResourceUrl>/beta/privilegedroles.
                        string URl = MailSuite.Support.Valuestore.AzureResourceUrl + "/beta/privilegedroles";
                        do
                        {
                            // When nextPage holds a URL, it replaces the request URL. The loop
                            // ends once nextPage is empty.
                            if (!string.IsNullOrEmpty(_root.nextPage))
                            {
                                URl = _root.nextPage;
                            }
                            // The .Result calls block the calling thread until the whole response
                            // body has been read.
                            HttpResponseMessage response1 = client.GetAsync(URl, HttpCompletionOption.ResponseContentRead).Result;
                            // The body is HTML-decoded before parsing, so entity-encoded
                            // characters such as &amp; reach the JSON parser as plain characters.
                            response = System.Web.HttpUtility.HtmlDecode(response1.Content.ReadAsStringAsync().Result);
                            try
                            {
                                // A failed status is only logged, with the reason phrase and the
                                // body. Parsing still goes ahead; an error body with no value
                                // array makes the foreach below throw into the outer catch.
                                if (!response1.IsSuccessStatusCode)
                                {
                                    ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateAdminRole", response1.ReasonPhrase);
                                    ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateAdminRole", response);
                                }
                            }
                            catch { }
                            // The text is deserialized once before being parsed as an object.
                            // This handles a body that arrives as a JSON string wrapping the real
                            // object.
                            json = JObject.Parse(JsonConvert.DeserializeObject(response).ToString());
                        }
                        while (!string.IsNullOrEmpty(_root.nextPage));
                        // Each role entry supplies an id and a name. A repeated id makes
                        // Dictionary.Add throw; that entry alone is logged and skipped, and the
                        // other roles are kept.
                        foreach (var UPN in json["value"])
                        {
                            try
                            {
                                string RoleId = UPN["id"].ToString();
                                string RoleName = UPN["name"].ToString();
                                RoleIds.Add(RoleId, RoleName);
                            }
                            catch (Exception ex)
                            {
                                ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateAdminRoleData()", ex.Message);
                            }
                        }
                        // Gathers member ids and loads the users in one chain. When this returns,
                        // dt_GetAdminRoleMem has been reloaded from the cache if any user rows
                        // were written.
                        GenerateAdminRoleMemberIds(RoleIds);
                    }
                    // The flag is set on both the MFA and non-MFA paths, so after an empty cache
                    // the question below is skipped.
                    RefreshAdminRoleUsers = true;
                }
                // The flag is false here only when the cache already had rows and no refresh has
                // happened yet. Nothing in this code sets it back to false, so once it is true
                // every later call shows the cache without asking.
                if (!RefreshAdminRoleUsers)
                {
                    // Answering No empties the table and calls this method again, which now takes
                    // the live-load branch. Answering Yes keeps the cached rows and sets the flag.
                    if (System.Windows.MessageBox.Show("Do you want to load users from local database?",
                        "Admin Role Users", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question)
                        == System.Windows.MessageBoxResult.No)
                    {
                        dt_GetAdminRoleMem.Clear();
                        // After the recursive call has loaded and shown the data, this call still
                        // goes on to the display step below with the same table.
                        GenerateAdminRoleData();
                    }
                    else
                    {
                        RefreshAdminRoleUsers = true;
                    }
                }
                // Builds one list item for each distinct e-mail address. With no rows at all, the
                // no-data label is shown instead.
                if (dt_GetAdminRoleMem.Rows.Count > 0)
                {
                    List<ListviewCol> Listviewcollection = new List<ListviewCol>();
                    List<string> entries = new List<string>();
                    foreach (DataRow row in dt_GetAdminRoleMem.Rows)
                    {
                        try
                        {
                            // Columns are read by position: 0 is the display name, 1 the address
                            // and 2 the distinguished name, which is the order GetAdminRoleMembers
                            // creates them in. The address is also used as Tag; alias, identity
                            // and type stay empty, and MBItem is false.
                            ListviewCol disp_class = new ListviewCol() { Tag = row[1].ToString(), MBItem = false, MBName = row[0].ToString(), MBEmailAddress = row[1].ToString(), MBDistingName = row[2].ToString(), MBAlias = "", MBIdentity = "", MBType = "", MBColor = "No" };
                            // Duplicates are dropped by address with a linear List.Contains, so
                            // the first row for an address wins. Rows (A, x@y), (B, x@y) and (C,
                            // z@y) give two items, A and C.
                            if (!entries.Contains(disp_class.MBEmailAddress))
                            {
                                entries.Add(disp_class.MBEmailAddress);
                                // The list is a local variable, but each add still goes through
                                // the dispatcher like the other UI work.
                                Dispatcher.Invoke(new Action(() => Listviewcollection.Add(disp_class)));
                            }
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateAdminRoleData()", ex.Message);
                        }
                    }
                    // ItemsSource is replaced with a new List<T>. A List<T> raises no change
                    // events, so the view only reflects items present when it is assigned.
                    Dispatcher.Invoke(new Action(() => { lvwSelectedUsers.ItemsSource = Listviewcollection; }));
                    Dispatcher.Invoke(new Action(() =>
                    {
                        generatebutton.IsEnabled = true;
                        ChkSelectAll.IsEnabled = true;
                        this.lblRowCount.Visibility = System.Windows.Visibility.Visible;
                        pbStatus.Visibility = System.Windows.Visibility.Hidden;
                        // The selected number comes from UserCollection and the total from the
                        // ListView's items. With nothing selected and two items, the label reads
                        // "0 selected of 2.".
                        this.lblRowCount.Content = string.Format("{0} selected of {1}.", UserCollection.Count, lvwSelectedUsers.Items.Count);
                    }));
                }
                else
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        // Shown when neither the cache nor the live load produced any rows.
                        this.lblNoDataFound.Visibility = System.Windows.Visibility.Visible;
                    }));
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateAdminRoleData()", ex.Message);
            }
        }
        /// <summary>
        /// Collects the assignments for every role into DictAd, mapping a user id to a
        /// role id, then loads those users.
        /// </summary>
        private void GenerateAdminRoleMemberIds(Dictionary<string, string> AdminRoleId)
        {
            try
            {
                // RoleUnique collects role names (the dictionary's values), not role ids, and is
                // passed on to GetAdminRoleMembers.
                List<string> RoleUnique = new List<string>();
                string response = string.Empty;
                JObject json = null;
                // Each role id gets its own request chain with a fresh token and HttpClient. A
                // failure for one role is logged by the inner catch, and the remaining roles are
                // still queried.
                foreach (var item in AdminRoleId.Keys)
                {
                    try
                    {
                        string mod_acccessToken = MailSuite.Support.Common.GetAuthResult();

                        HttpClient client = new HttpClient();
                        client.DefaultRequestHeaders.Add("Authorization", "Bearer " + mod_acccessToken);
                        // Role id r1 gives <AzureResourceUrl>/beta/privilegedroles/r1/assignments.
                        string URl = string.Format(MailSuite.Support.Valuestore.AzureResourceUrl + "/beta/privilegedroles/{0}/assignments", item);
                        MailSuite.Support.GraphProperties.RootObject _root = new MailSuite.Support.GraphProperties.RootObject();
                        do
                        {
                            if (!string.IsNullOrEmpty(_root.nextPage))
                            {
                                URl = _root.nextPage;
                            }
                            HttpResponseMessage response1 = client.GetAsync(URl, HttpCompletionOption.ResponseContentRead).Result;
                            response = System.Web.HttpUtility.HtmlDecode(response1.Content.ReadAsStringAsync().Result);
                            try
                            {
                                if (!response1.IsSuccessStatusCode)
                                {
                                    ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateAdminRole", response1.ReasonPhrase);
                                    ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateAdminRole", response);
                                }
                            }
                            catch { }
                            // Uses the same double parse as the role listing: deserialize first,
                            // then parse the resulting text as an object.
                            json = JObject.Parse(JsonConvert.DeserializeObject(response).ToString());
                            // Fills RoleUnique once. On the first parsed page it has fewer entries
                            // than there are roles, so all names are copied; after that the counts
                            // match and nothing more is added. With 3 roles, RoleUnique ends with
                            // exactly those 3 names, duplicates included.
                            if (AdminRoleId.Values.Count > RoleUnique.Count)
                            {
                                foreach (string roleitem in AdminRoleId.Values)
                                {
                                    RoleUnique.Add(roleitem);
                                }
                            }
                            // Each assignment links a userId to a roleId. Only the first role seen
                            // for a user is kept, so a user found under r1 and then r2 maps to r1
                            // and is looked up once later.
                            foreach (var UPN in json["value"])
                            {
                                try
                                {
                                    string UserId = UPN["userId"].ToString();
                                    string RoleId = UPN["roleId"].ToString();
                                    if (!DictAd.ContainsKey(UserId))
                                    {
                                        DictAd.Add(UserId, RoleId);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSpecificIdValue()", ex.Message);
                                }
                            }
                        }
                        while (!string.IsNullOrEmpty(_root.nextPage));
                    }
                    catch (Exception ex)
                    {
                        ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSpecificIdValue()", ex.Message);
                    }
                }
                // DictAd is a field, so users from an earlier call stay in it and are
                // loaded again along with new ones.
                GetAdminRoleMembers(DictAd, RoleUnique);
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateAdminRoleData()", ex.Message);
            }
        }
        /// <summary>
        /// Looks up each user id key, builds one row for each successful lookup tagged with the
        /// role id stored for that user, writes the rows to Cache_Admin1_RoleMembers and reloads
        /// dt_GetAdminRoleMem. RoleUnique only guards the role lookup. Under MFA no lookups run, no
        /// rows are built, and only the last-updated label changes.
        /// </summary>
        private void GetAdminRoleMembers(Dictionary<string,string> AdminIdValues, List<string> RoleUnique)
        {
            try
            {
                // One timestamp taken here is used for every row's Current Date and for the
                // last-updated label, so a whole run shares one time.
                System.DateTime Session_ts = System.DateTime.Now;
                // Sets the shared StrCacheTable field, which DB_Connect and the inserts below
                // read. GetGroups changes it to Cache_Groups, so its value depends on which method
                // ran last.
                StrCacheTable = "Cache_Admin1_RoleMembers";
                string response = string.Empty;
                JObject json = null;
                string displayName = string.Empty;
                string userPrincipalName = string.Empty;
                string Rolename = string.Empty;
                // Create the DataTable 
                DataTable dt_AdminRoleMembers = new DataTable();

                // Column order matters for two reasons: SqlBulkCopy without column mappings
                // matches columns by position, and GenerateAdminRoleData reads positions 0 to 2.
                // Distinguished Name and Role Member Type are never filled here and stay DBNull.
                dt_AdminRoleMembers.Columns.Add("Display Name");
                dt_AdminRoleMembers.Columns.Add("E-mail Address");
                dt_AdminRoleMembers.Columns.Add("Distinguished Name");
                dt_AdminRoleMembers.Columns.Add("Role Name");
                dt_AdminRoleMembers.Columns.Add("Role Member Type");
                dt_AdminRoleMembers.Columns.Add("Session Index");
                dt_AdminRoleMembers.Columns.Add("Current Date");
                try
                {
                    if (!MailSuite.Support.Valuestore.UseMFA)
                    {
                        foreach (var item in AdminIdValues.Keys)
                        {
                            try
                            {
                                string mod_acccessToken = MailSuite.Support.Common.GetAuthResult();

                                HttpClient client = new HttpClient();
                                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + mod_acccessToken);
                                // The user id is a key from the dictionary, giving
                                // <AzureResourceUrl>/v1.0/users/u1. The reply is a single user
                                // object, not a list.
                                string URl = string.Format(MailSuite.Support.Valuestore.AzureResourceUrl + "/v1.0/users/{0}", item);
                                MailSuite.Support.GraphProperties.RootObject _root = new MailSuite.Support.GraphProperties.RootObject();
                                do
                                {
                                    if (!string.IsNullOrEmpty(_root.nextPage))
                                    {
                                        URl = _root.nextPage;
                                    }
                                    HttpResponseMessage response1 = client.GetAsync(URl, HttpCompletionOption.ResponseContentRead).Result;
                                    response = System.Web.HttpUtility.HtmlDecode(response1.Content.ReadAsStringAsync().Result);
                                    try
                                    {
                                        // A failed lookup adds no row for this user; the empty
                                        // nextPage ends the loop, and the next user follows.
                                        if (!response1.IsSuccessStatusCode)
                                        {
                                            ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateAdminRole", response1.ReasonPhrase);
                                            ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateAdminRole", response);
                                            continue;
                                        }
                                    }
                                    catch { }
                                    json = JObject.Parse(JsonConvert.DeserializeObject(response).ToString());

                                    // The row is tagged with the role id the user was collected
                                    // under. If RoleUnique is empty, Rolename keeps its previous value.
                                    foreach (var RoleId in RoleUnique)
                                    {
                                        try
                                        {
                                            // Rolename receives the role id stored for this user,
                                            // not a role name. The body runs once and then breaks.
                                            Rolename = AdminIdValues[item];
                                            break;
                                        }
                                        catch (Exception ex)
                                        {
                                            ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateAdminRoleData()", ex.Message);
                                        }
                                    }
                                    // The user's top-level properties are scanned. A property
                                    // that is absent stays empty, not the previous user's value.
                                    displayName = string.Empty;
                                    userPrincipalName = string.Empty;
                                    // Walks the user object's top-level properties and keeps only
                                    // displayName and userPrincipalName.
                                    foreach (var UPN in json)
                                    {
                                        try
                                        {
                                            if (UPN.Key == "displayName")
                                            {
                                                displayName = UPN.Value.ToString();
                                            }
                                            if (UPN.Key == "userPrincipalName")
                                            {
                                                userPrincipalName = UPN.Value.ToString();
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateAdminRoleData()", ex.Message);
                                        }

                                    }
                                    System.Data.DataRow dr;
                                    dr = dt_AdminRoleMembers.NewRow();
                                    dr["Display Name"] = displayName;
                                    // The user principal name fills the E-mail Address column,
                                    // which is the value the list later deduplicates on.
                                    dr["E-mail Address"] = userPrincipalName;
                                    dr["Role Name"] = Rolename;
                                    // Every row in the run gets i_sessionKeyAdminRoleMem + 1; the
                                    // field itself is not incremented here.
                                    dr["Session Index"] = i_sessionKeyAdminRoleMem + 1;
                                    // The time is formatted with the invariant culture as
                                    // MM/dd/yyyy HH:mm:ss and then converted to a DateTime value
                                    // for the database, so the local date format does not change
                                    // what is stored.
                                    dr["Current Date"] = AnalyticsDataCollection.ConvertValueToDbtype(Session_ts.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");

                                    dt_AdminRoleMembers.Rows.Add(dr);
                                    // AcceptChanges marks the row Unchanged. The bulk copy and the
                                    // insert loops below still read every row.
                                    dt_AdminRoleMembers.AcceptChanges();
                                }
                                while (!string.IsNullOrEmpty(_root.nextPage));
                            }
                            catch (Exception ex)
                            {
                                ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateAdminRoleData()", ex.Message);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAdminRoleMembers", ex.Message);
                }
                #region Database Storage to Cache
                // Nothing is written when no user produced a row, but the else branch still
                // updates the last-updated time.
                if (dt_AdminRoleMembers.Rows.Count > 0)
                {
                    if (ConnObj.ToString().ToLower().Contains("sqlconnection"))
                    {
                        SqlConnection conn = (SqlConnection)ConnObj;
                        // Errors from Open are swallowed, which covers a connection left open by
                        // an earlier call. A connection that truly cannot open makes WriteToServer
                        // throw, and the outer catch logs it.
                        try { conn.Open(); }
                        catch { }
                        // Simple inserts to the cache database to record admin role members
                        using (SqlBulkCopy sqlBulk = new SqlBulkCopy(conn))
                        {
                            // Rows are sent in batches of 100. A timeout of 0 means the copy never
                            // times out.
                            sqlBulk.BatchSize = 100;
                            sqlBulk.BulkCopyTimeout = 0;
                            sqlBulk.DestinationTableName = StrCacheTable;
                            sqlBulk.WriteToServer(dt_AdminRoleMembers);
                        }
                        // The table is read back into dt_GetAdminRoleMem, and
                        // GenerateAdminRoleData then displays it.
                        dt_GetAdminRoleMem = GetRecordsFromSQL(string.Format("[dbo].[{0}]", StrCacheTable), conn, "");
                    }
                    else if (ConnObj.ToString().ToLower().Contains("oledbconnection"))
                    {
                        OleDbConnection conn = (OleDbConnection)ConnObj;
                        try { conn.Open(); }
                        catch { }
                        // Runs one INSERT per row. A failing row is logged and the other rows
                        // continue, so the table can end up partly written.
                        foreach (System.Data.DataRow Row in dt_AdminRoleMembers.Rows)
                        {
                            try
                            {
                                // Record admin role members into respective cache database
                                System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
                                stringBuilder.Append(string.Format("INSERT INTO [{0}] ", StrCacheTable));
                                stringBuilder.Append("(");

                                foreach (DataColumn col in dt_AdminRoleMembers.Columns)
                                {
                                    try
                                    {
                                        stringBuilder.Append(string.Format("[{0}], ", col.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAdminRoleMembers", ex.Message);
                                    }
                                }
                                // Removes the comma before the trailing space, so "[A], [B], "
                                // becomes "[A], [B] " and ")" then closes the list. The ToString
                                // result is discarded because Remove has already changed the
                                // builder.
                                stringBuilder.Remove(stringBuilder.Length - 2, 1).ToString();
                                stringBuilder.Append(")");
                                stringBuilder.Append(" VALUES (");
                                List<object> paramValues = new List<object>();
                                foreach (DataColumn col in dt_AdminRoleMembers.Columns)
                                {
                                    string value = Row[col.ColumnName].ToString();
                                    // Empty strings are stored as DBNull, so the cache cannot tell
                                    // an empty value from a missing one.
                                    if (value == "")
                                    {
                                        value = null;
                                    }
                                    paramValues.Add(value != null ? (object)value : DBNull.Value);
                                    // OLE DB uses positional "?" markers, so parameters must be
                                    // added in the same column order as the column list.
                                    stringBuilder.Append("?, ");
                                }
                                stringBuilder.Remove(stringBuilder.Length - 2, 1).ToString();
                                string StrCache_Insertion = stringBuilder.Append(")").ToString();

                                // Collapses doubled brackets, which appear if the table or a
                                // column name already carried its own brackets; [[Cache]] becomes
                                // [Cache]. Values are parameters, so they are not touched.
                                if (StrCache_Insertion.ToLower().Contains("[["))
                                {
                                    StrCache_Insertion = StrCache_Insertion.Replace("[[", "[");
                                }
                                if (StrCache_Insertion.ToLower().Contains("]]"))
                                {
                                    StrCache_Insertion = StrCache_Insertion.Replace("]]", "]");
                                }
                                OleDbCommand SourceCommand = new OleDbCommand(StrCache_Insertion, conn);
                                foreach (object paramValue in paramValues)
                                {
                                    // Every value is sent as VarWChar text, including Session
                                    // Index and Current Date, whatever the column type.
                                    SourceCommand.Parameters.Add(new OleDbParameter("?", OleDbType.VarWChar) { Value = paramValue });
                                }

                                SourceCommand.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAdminRoleMembers", ex.Message);
                            }
                        }
                        dt_GetAdminRoleMem = GetRecordsFromMDB(StrCacheTable, conn, "");
                    }
                    else
                    {
                        SQLiteConnection conn = (SQLiteConnection)ConnObj;
                        try
                        {
                            conn.Open();
                        }
                        catch { }
                        // The SQLite path builds the same statement, but with named markers in
                        // place of "?".
                        foreach (System.Data.DataRow Row in dt_AdminRoleMembers.Rows)
                        {
                            try
                            {
                                System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
                                stringBuilder.Append(string.Format("INSERT INTO [{0}] ", StrCacheTable));
                                stringBuilder.Append("(");

                                foreach (DataColumn col in dt_AdminRoleMembers.Columns)
                                {
                                    try
                                    {
                                        stringBuilder.Append(string.Format("[{0}], ", col.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAdminRoleMembers", ex.Message);
                                    }
                                }
                                stringBuilder.Remove(stringBuilder.Length - 2, 1).ToString();
                                stringBuilder.Append(")");
                                stringBuilder.Append(" VALUES (");
                                List<object> paramValues = new List<object>();
                                foreach (DataColumn col in dt_AdminRoleMembers.Columns)
                                {
                                    string value = Row[col.ColumnName].ToString();
                                    if (value == "")
                                    {
                                        value = null;
                                    }
                                    // Each marker's number is taken from paramValues.Count before
                                    // the add. With seven columns they run @p0 to @p6, matching
                                    // the AddWithValue names below.
                                    stringBuilder.Append(string.Format("@p{0}, ", paramValues.Count));
                                    paramValues.Add(value != null ? (object)value : DBNull.Value);
                                }
                                stringBuilder.Remove(stringBuilder.Length - 2, 1).ToString();
                                string StrCache_Insertion = stringBuilder.Append(")").ToString();

                                if (StrCache_Insertion.ToLower().Contains("[["))
                                {
                                    StrCache_Insertion = StrCache_Insertion.Replace("[[", "[");
                                }
                                if (StrCache_Insertion.ToLower().Contains("]]"))
                                {
                                    StrCache_Insertion = StrCache_Insertion.Replace("]]", "]");
                                }

                                SQLiteCommand SourceCommand = new SQLiteCommand(StrCache_Insertion, conn);
                                for (int p = 0; p < paramValues.Count; p++)
                                {
                                    SourceCommand.Parameters.AddWithValue("@p" + p, paramValues[p]);
                                }

                                SourceCommand.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAdminRoleMembers", ex.Message);
                            }
                        }
                        dt_GetAdminRoleMem = GetRecordsFromSQLite(StrCacheTable, conn, "");
                    }
                    // dt_time is a field that the dispatched lambda reads, so it is set first and
                    // the label shows this run's start time.
                    dt_time = Session_ts;
                    Dispatcher.Invoke(new Action(() =>
                    {
                        lblLastUpdatedTime.Content = dt_time.ToString();
                    }));
                }
                else
                {
                    // Applies the same label update when nothing was stored, so the time still
                    // moves forward after an empty run.
                    dt_time = Session_ts;
                    Dispatcher.Invoke(new Action(() =>
                    {
                        lblLastUpdatedTime.Content = dt_time.ToString();
                    }));
                }
                #endregion Database Storage to Cache
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAdminRoleMembers", ex.Message);
            }
        }
        /// <summary>
        /// Runs Get-DistributionGroup on the given runspace and builds one row per group into
        /// dt_get_Groups. The table is replaced before any work, so the caller gets a new table
        /// even on failure. Each group's identity is passed to WriteGroupUserstoDB, and the rows
        /// are stored in Cache_Groups. Without MFA the runspace is disposed before returning; under
        /// MFA it is left open.
        /// </summary>
        private void GetGroups(string domain, string searchText, string SearchFilter, WSManConnectionInfo connectionInfo, ref DataTable dt_get_Groups, Runspace runspace)
        {
            try
            {
                // getting current datetime to assign session based cache
                System.DateTime Session_ts = System.DateTime.Now;

                // Declared outside the try so that the finally block can dispose it.
                PowerShell powershell = null;
                // Add the responsiveness to the work done
                Dispatcher.Invoke(new Action(() =>
                {
                    // Assign visibility to progress control to determine the action performed
                    pbStatus.Visibility = System.Windows.Visibility.Visible;
                    pbStatus.IsIndeterminate = true;
                }));
                // Create the DataTable 
                dt_get_Groups = new DataTable();

                // The twelve columns define the row layout and also the position-based mapping
                // into Cache_Groups on the SQL Server path.
                dt_get_Groups.Columns.Add("Display Name");
                dt_get_Groups.Columns.Add("E-mail Address");
                dt_get_Groups.Columns.Add("Distinguished Name");
                dt_get_Groups.Columns.Add("Alias");
                dt_get_Groups.Columns.Add("Identity");
                dt_get_Groups.Columns.Add("ObjectType");
                dt_get_Groups.Columns.Add("Recipient Type");
                dt_get_Groups.Columns.Add("Created Date");
                dt_get_Groups.Columns.Add("Modified Date");
                dt_get_Groups.Columns.Add("Session Index");
                dt_get_Groups.Columns.Add("Current Date");
                dt_get_Groups.Columns.Add("Context Login");
                try
                {
                    // Asks for every distribution group in one call with ResultSize unlimited. The
                    // whole collection is held in memory before any row is built.
                    powershell = PowerShell.Create().AddCommand("Get-DistributionGroup");
                    powershell.AddParameter("-ResultSize", "unlimited");
                    powershell.Runspace = runspace;
                    Collection<PSObject> AdminCollection = powershell.Invoke();
                    if (AdminCollection != null && AdminCollection.Count > 0)
                    {
                        // Property values are read with .Value.ToString(), so a null value throws.
                        // The catch below logs it and the loop stops at that group; later groups
                        // are skipped, while rows already added are still stored.
                        foreach (PSObject psObject in AdminCollection)
                        {
                            System.Data.DataRow dr;
                            dr = dt_get_Groups.NewRow();
                            dr["Display Name"] = psObject.Properties["DisplayName"].Value.ToString();
                            dr["E-mail Address"] = psObject.Properties["primarysmtpaddress"].Value.ToString();
                            dr["Distinguished Name"] = psObject.Properties["DistinguishedName"].Value.ToString();
                            dr["Alias"] = psObject.Properties["Alias"].Value.ToString();
                            dr["Identity"] = psObject.Properties["Identity"].Value.ToString();
                            // ObjectType is always "group". WhenCreated and WhenChanged are stored
                            // as their raw values rather than as text.
                            dr["ObjectType"] = "group";
                            dr["Recipient Type"] = psObject.Properties["RecipientType"].Value.ToString();
                            dr["Created Date"] = psObject.Properties["WhenCreated"].Value;
                            dr["Modified Date"] = psObject.Properties["WhenChanged"].Value;
                            dr["Session Index"] = i_sessionKeyAdminRoleMem + 1;
                            dr["Current Date"] = AnalyticsDataCollection.ConvertValueToDbtype(Session_ts.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                            dr["Context Login"] = System.Environment.UserDomainName + "\\" + System.Environment.UserName;

                            dt_get_Groups.Rows.Add(dr);
                            dt_get_Groups.AcceptChanges();
                            // Each group's identity goes to WriteGroupUserstoDB with the same
                            // runspace. This has to happen before the finally block disposes that
                            // runspace.
                            WriteGroupUserstoDB(psObject.Properties["Identity"].Value.ToString(), SearchFilter, connectionInfo, runspace);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ActiveErrorLogWriter.WriteToLog(ModuleName, "GetGroups", ex.Message);
                }
                finally
                {
                    // The runspace is torn down only without MFA. Setting it to null changes only
                    // this method's copy, because runspace is not passed by ref.
                    if (!MailSuite.Support.Valuestore.UseMFA)
                    {
                        runspace.Dispose();
                        runspace.Close();
                        runspace = null;
                    }
                    // Disposes the PowerShell object whether Invoke succeeded or threw.
                    powershell.Dispose();
                    powershell = null;
                }
                #region Database Storage to Cache
                if (dt_get_Groups.Rows.Count > 0)
                {
                    // Sets the shared StrCacheTable field to Cache_Groups. A later DB_Connect
                    // reads this table until another method changes the field.
                    StrCacheTable = "Cache_Groups";
                    // Get connection object
                    if (ConnObj.ToString().ToLower().Contains("sqlconnection"))
                    {
                        SqlConnection conn = (SqlConnection)ConnObj;
                        // Perform insertion into Cache datastore
                        try { conn.Open(); }
                        catch { }
                        // Uses the same bulk settings as the admin role members: batches of 100,
                        // no timeout, and columns matched by position. Unlike that path, nothing
                        // is read back afterwards.
                        using (SqlBulkCopy sqlBulk = new SqlBulkCopy(conn))
                        {
                            sqlBulk.BatchSize = 100;
                            sqlBulk.BulkCopyTimeout = 0;
                            sqlBulk.DestinationTableName = StrCacheTable;
                            sqlBulk.WriteToServer(dt_get_Groups);
                        }
                    }
                    else if (ConnObj.ToString().ToLower().Contains("oledbconnection"))
                    {
                        OleDbConnection conn = (OleDbConnection)ConnObj;
                        // Perform insertion into Cache datastore
                        try { conn.Open(); }
                        catch { }
                        // Runs one parameterized INSERT per row, built like the admin-role
                        // version: "?" markers, empty strings as DBNull, and all values as
                        // VarWChar. A failing row is logged and skipped.
                        foreach (System.Data.DataRow Row in dt_get_Groups.Rows)
                        {
                            try
                            {
                                System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
                                stringBuilder.Append(string.Format("INSERT INTO [{0}] ", StrCacheTable));
                                stringBuilder.Append("(");

                                foreach (DataColumn col in dt_get_Groups.Columns)
                                {
                                    try
                                    {
                                        stringBuilder.Append(string.Format("[{0}], ", col.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        ActiveErrorLogWriter.WriteToLog(ModuleName, "GetGroups", ex.Message);
                                    }
                                }
                                // Removes the last comma; the space after it stays.
                                stringBuilder.Remove(stringBuilder.Length - 2, 1).ToString();
                                stringBuilder.Append(")");
                                stringBuilder.Append(" VALUES (");
                                List<object> paramValues = new List<object>();
                                foreach (DataColumn col in dt_get_Groups.Columns)
                                {
                                    string value = Row[col.ColumnName].ToString();
                                    if (value == "")
                                    {
                                        value = null;
                                    }
                                    paramValues.Add(value != null ? (object)value : DBNull.Value);
                                    stringBuilder.Append("?, ");
                                }
                                stringBuilder.Remove(stringBuilder.Length - 2, 1).ToString();
                                string StrCache_Insertion = stringBuilder.Append(")").ToString();

                                // Collapses doubled brackets from names that already carried
                                // brackets. Parameter values are not affected.
                                if (StrCache_Insertion.ToLower().Contains("[["))
                                {
                                    StrCache_Insertion = StrCache_Insertion.Replace("[[", "[");
                                }
                                if (StrCache_Insertion.ToLower().Contains("]]"))
                                {
                                    StrCache_Insertion = StrCache_Insertion.Replace("]]", "]");
                                }
                                OleDbCommand SourceCommand = new OleDbCommand(StrCache_Insertion, conn);
                                foreach (object paramValue in paramValues)
                                {
                                    SourceCommand.Parameters.Add(new OleDbParameter("?", OleDbType.VarWChar) { Value = paramValue });
                                }

                                SourceCommand.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetGroups", ex.Message);
                            }
                        }
                    }
                    else
                    {
                        SQLiteConnection conn = (SQLiteConnection)ConnObj;
                        // Perform insertion into Cache datastore
                        try
                        {
                            conn.Open();
                        }
                        catch { }
                        // The SQLite path uses named @pN markers with AddWithValue instead of
                        // positional "?" markers.
                        foreach (System.Data.DataRow Row in dt_get_Groups.Rows)
                        {
                            try
                            {
                                System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
                                stringBuilder.Append(string.Format("INSERT INTO [{0}] ", StrCacheTable));
                                stringBuilder.Append("(");

                                foreach (DataColumn col in dt_get_Groups.Columns)
                                {
                                    try
                                    {
                                        stringBuilder.Append(string.Format("[{0}], ", col.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        ActiveErrorLogWriter.WriteToLog(ModuleName, "GetGroups", ex.Message);
                                    }
                                }
                                stringBuilder.Remove(stringBuilder.Length - 2, 1).ToString();
                                stringBuilder.Append(")");
                                stringBuilder.Append(" VALUES (");
                                List<object> paramValues = new List<object>();
                                foreach (DataColumn col in dt_get_Groups.Columns)
                                {
                                    string value = Row[col.ColumnName].ToString();
                                    if (value == "")
                                    {
                                        value = null;
                                    }
                                    // The number in each marker equals that value's index in
                                    // paramValues, which the loop below relies on when it names
                                    // the parameters.
                                    stringBuilder.Append(string.Format("@p{0}, ", paramValues.Count));
                                    paramValues.Add(value != null ? (object)value : DBNull.Value);
                                }
                                stringBuilder.Remove(stringBuilder.Length - 2, 1).ToString();
                                string StrCache_Insertion = stringBuilder.Append(")").ToString();

                                if (StrCache_Insertion.ToLower().Contains("[["))
                                {
                                    StrCache_Insertion = StrCache_Insertion.Replace("[[", "[");
                                }
                                if (StrCache_Insertion.ToLower().Contains("]]"))
                                {
                                    StrCache_Insertion = StrCache_Insertion.Replace("]]", "]");
                                }
                                SQLiteCommand SourceCommand = new SQLiteCommand(StrCache_Insertion, conn);
                                for (int p = 0; p < paramValues.Count; p++)
                                {
                                    SourceCommand.Parameters.AddWithValue("@p" + p, paramValues[p]);
                                }

                                SourceCommand.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetGroups", ex.Message);
                            }
                        }
                    }
                    // Assign session index values
                    dt_time = Session_ts;


                    // Deploy UI controls and information for summary
                    Dispatcher.Invoke(new Action(() =>
                    {
                        // Updated only when groups were stored; with no rows the label keeps its
                        // previous value.
                        lblLastUpdatedTime.Content = dt_time.ToString();
                    }));
                }
                #endregion Database Storage to Cache
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetGroups", ex.Message);
            }
        }
        #endregion
    }
}

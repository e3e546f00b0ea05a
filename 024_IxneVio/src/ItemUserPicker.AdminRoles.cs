/*
 * Loads the users that hold Azure AD privileged roles into the picker's list, reading them from a
 * local cache table or fetching them from the Graph service first. GenerateAdminRoleData drives
 * the flow: when recordsTable is empty it lists the roles, GetSpecificIdValue maps each assigned
 * user id to a role name, and GetAdminRoleMembers looks each user up, writes the rows to the cache
 * table and reloads recordsTable from it. GenerateAdminRoleData then turns recordsTable into list
 * items on the UI thread. The network and database work blocks on each call and marshals every
 * control update through Dispatcher.Invoke. GetGroups separately stores distribution groups from a
 * PowerShell runspace in a cache table, using the same three database backends.
 */
using System;
using Microsoft.VisualBasic;
using System.Windows.Controls;
using System.Windows.Input;
using Forms = System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Text;
using SPOnlineReporter;
using System.Windows.Threading;
using ErrorLog = Pelvera.Office.Application.Logging.ErrorLog;
using MailSuite.Support;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using System.Web;
using Newtonsoft.Json;
using System.DirectoryServices;
using Microsoft.Exchange.WebServices.Data;
using System.Net.Http.Headers;

namespace IxneVio
{
    /// <summary>
    /// Interaction logic for ItemUserPicker.xaml
    /// </summary>
    public partial class ItemUserPicker : Window
    {
        #region Generate AdminRole Data

        /// <summary>
        /// Entry point for the admin role view. It fetches from the service only when recordsTable
        /// has no rows; otherwise it asks whether to reuse the cached rows. Either way it ends by
        /// filling lvwSelectedUsers from recordsTable, or by showing lblNoobject when there are no
        /// rows. Any exception that escapes the inner handlers reaches the outer catch, which hides
        /// the progress controls.
        /// </summary>
        private void GenerateAdminRoleData()
        {
            try
            {
                // An empty recordsTable means nothing is cached, so the data is fetched and
                // written to the cache, and recordsTable is reloaded from the cache by
                // GetAdminRoleMembers further down the call chain.
                if (recordsTable.Rows.Count == 0)
                {
                    MailSuite.Support.GraphProperties.RootObject privilegedusers = new MailSuite.Support.GraphProperties.RootObject();
                    // Initial request  
                    string nextPage = string.Empty;
                    JObject jsonObj = null;
                    // Invoke is synchronous, so the loading indicator is visible before the first
                    // network request starts.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        lblProgress.Visibility = Visibility.Hidden;
                        Userprogrssbar.Visibility = Visibility.Visible;
                        Userprogrssbar.IsIndeterminate = true;
                        lblLoadingText.Visibility = Visibility.Visible;
                        lblLoadingText.Content = "Loading admin role users...";
                    }));
                    /* Now we have to go through all the privileged users.First we have to
                     * get RoleId then with the help of RoleId we have to get userid. */
                    Dictionary<string, string> privilegedroleids = new Dictionary<string, string>();
                    // The role lookup runs only when UseMFA is off; with MFA on, no request is
                    // made and recordsTable stays as it was.
                    if (!Valuestore.UseMFA)
                    {
                        // Azure AD accessToken                        
                        string access_token = MailSuite.Support.Common.GetAuthResult();
                        // The bearer token is read once and set as a default header, so every page
                        // request in the loop reuses it.
                        System.Net.Http.HttpClient client = new System.Net.Http.HttpClient();
                        client.DefaultRequestHeaders.Add("Authorization", "Bearer " + access_token);
                        // Create the HttpClient              
                        string apiUrlGroup = Valuestore.AzureResourceUrl + "/beta/privilegedroles";
                        do
                        {
                            // On later passes the next request goes to the page link kept in
                            // privilegedusers instead of the base role list URL.
                            if (!string.IsNullOrEmpty(privilegedusers.nextPage))
                            {
                                apiUrlGroup = privilegedusers.nextPage;
                            }
                            // .Result blocks until the whole body has been read, so each page is
                            // complete before it is parsed.
                            HttpResponseMessage responseGroup = client.GetAsync(apiUrlGroup, HttpCompletionOption.ResponseContentRead).Result;
                            // HtmlDecode turns HTML entities in the body back into characters
                            // before parsing, for example "&amp;" into "&".
                            string sptotal = HttpUtility.HtmlDecode(responseGroup.Content.ReadAsStringAsync().Result);

                            try
                            {
                                // A failed status is only logged with its reason phrase and body;
                                // parsing still goes ahead. A body without a "value" array then
                                // makes the foreach below throw, and the outer catch handles it.
                                if (!responseGroup.IsSuccessStatusCode)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateAdminRole", responseGroup.ReasonPhrase);
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateAdminRole", sptotal);
                                }
                            }
                            catch
                            {

                            }

                            // The body is parsed as it is, so escape sequences inside string
                            // values are kept.
                            jsonObj = JObject.Parse(JsonConvert.DeserializeObject(sptotal).ToString());
                        } while (!string.IsNullOrEmpty(privilegedusers.nextPage));
                        // Iterate over the "value" array in the JSON response
                        foreach (var value in jsonObj["value"])
                        {
                            // Each role is handled in its own try, so one malformed entry is
                            // logged and skipped without losing the rest of the roles.
                            try
                            {
                                string id = value["id"].ToString();
                                string rolename = value["name"].ToString();
                                // Dictionary.Add throws on a repeated role id; the catch logs it,
                                // and the first name seen for that id is kept.
                                privilegedroleids.Add(id, rolename);
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateAdminRoleData()", ex.Message);
                            }
                        }

                        // Get userid with the help of roleid.
                        GetSpecificIdValue(privilegedroleids);
                    }

                    // Set after a fetch so that the prompt below is skipped; the rows just loaded
                    // are shown without asking.
                    RefreshAdminRoleUsers = true;
                }

                // Reached with the flag still false only when recordsTable already had rows on
                // entry, which means cached data from an earlier load.
                if (!RefreshAdminRoleUsers)
                {
                    // Choosing No discards the cache and runs the method again. With recordsTable
                    // empty, the recursive call takes the fetch path and sets the flag, so it does
                    // not prompt a second time. That inner call also fills the list, and this
                    // outer call then goes on to fill it again from the same recordsTable.
                    if (System.Windows.MessageBox.Show("Do you want to load users from local database?", "Admin Role Users", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    {
                        recordsTable.Clear();
                        GenerateAdminRoleData();
                    }
                    else
                    {
                        RefreshAdminRoleUsers = true;
                    }
                }

                // Column positions 0, 1 and 2 are read below as name, e-mail address and
                // distinguished name. The table written by GetAdminRoleMembers declares its first
                // three columns in that order.
                if (recordsTable.Rows.Count > 0)
                {
                    List<ListviewCol> Listviewcollection = new List<ListviewCol>();

                    List<string> saverows = new List<string>();

                    // Each row is converted in its own try, so a bad row is logged and the others
                    // are still listed.
                    foreach (DataRow row in recordsTable.Rows)
                    {
                        try
                        {
                            bool lstItem = false;

                            string lstName = row[0].ToString();

                            string lstEmailAddr = row[1].ToString();
                            string lstDistName = row[2].ToString();
                            string lstAlias = "";
                            string lstIdentity = "";
                            string lstAccountType = "";
                            string lstColor = "No";
                            // Rows are de-duplicated by e-mail address, with the first occurrence
                            // kept. For example, two rows for the same address under two role
                            // names give one list item.
                            if (!saverows.Contains(lstEmailAddr))
                            {
                                saverows.Add(lstEmailAddr);
                                // The item is created and added on the UI thread. The collection
                                // is bound to the control only after the loop has finished.
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    ListviewCol objList = new ListviewCol
                                    {
                                        Tag = lstEmailAddr,
                                        MBItem = lstItem,
                                        MBName = lstName,
                                        MBEmailAddress = lstEmailAddr,
                                        MBDistingName = lstDistName,
                                        MBAlias = lstAlias,
                                        MBIdentity = lstIdentity,
                                        MBType = lstAccountType,
                                        MBColor = lstColor
                                    };
                                    Listviewcollection.Add(objList);
                                }));
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateAdminRoleData()", ex.Message);
                        }
                    }
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        // OrderBy is lazy, so the list view enumerates a sorted view of
                        // Listviewcollection when it binds.
                        lvwSelectedUsers.ItemsSource = Listviewcollection.OrderBy(User => User.MBName);
                    }));

                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        btnOk.IsEnabled = true;
                        ChkSelectAll.IsEnabled = true;
                        lblstatus.Visibility = Visibility.Visible;
                        lblProgress.Visibility = Visibility.Visible;
                        Userprogrssbar.Visibility = Visibility.Collapsed;
                        // The selected count comes from UserCollection, while the found count is
                        // read back from the bound list view after binding.
                        lblProgress.Content = string.Format("{0} user(s) selected.", UserCollection.Count);
                        lblstatus.Content = lvwSelectedUsers.Items.Count + " user(s) found.";
                    }));
                }
                else
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        lblNoobject.Visibility = Visibility.Visible;
                    }));
                }
            }
            catch (Exception ex)
            {
                // Any failure that escapes the inner handlers, including a failed fetch, ends
                // here. It hides the progress bar and loading text and shows the empty-result
                // label instead of leaving the spinner running.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateAdminRoleData()", ex.Message);
                this.Dispatcher.Invoke(new Action(() =>
                {
                    Userprogrssbar.Visibility = Visibility.Collapsed;
                    lblLoadingText.Visibility = Visibility.Collapsed;
                    lblNoobject.Visibility = Visibility.Visible;
                }));
            }
        }

        /// <summary>
        /// For each role id, this reads the role's assignments and maps each user id to one role
        /// name. It then passes the full map on to GetAdminRoleMembers.
        /// </summary>
        private void GetSpecificIdValue(Dictionary<string, string> roleIds)
        {
            // Each role is processed in its own try, so a failed request for one role is logged
            // and the loop moves on to the next role. GetAdminRoleMembers still runs with whatever
            // was collected.
            try
            {
                // Collects the role names that are passed to GetAdminRoleMembers alongside the
                // user map.
                List<string> privilegedrolename = new List<string>();
                string nextPage = string.Empty;
                JObject jsonObj = null;
                // One request chain runs per role id, following its paging links until the service
                // returns none.
                foreach (var roleId in roleIds.Keys)
                {
                    try
                    {
                        // A fresh token and client are created for every role, so each role's
                        // requests use a token read just before them.
                        string access_token = MailSuite.Support.Common.GetAuthResult();
                        System.Net.Http.HttpClient client = new System.Net.Http.HttpClient();
                        client.DefaultRequestHeaders.Add("Authorization", "Bearer " + access_token);
                        // Create the HttpClient              
                        string apiUrlGroup = $"{Valuestore.AzureResourceUrl}/beta/privilegedroles/{roleId}/assignments";
                        MailSuite.Support.GraphProperties.RootObject privilegedusers = new MailSuite.Support.GraphProperties.RootObject();
                        do
                        {
                            // The first pass uses the assignments URL; each later pass uses the
                            // @odata.nextLink saved from the previous page.
                            if (!string.IsNullOrEmpty(privilegedusers.nextPage))
                            {
                                apiUrlGroup = privilegedusers.nextPage;
                            }
                            HttpResponseMessage responseGroup = client.GetAsync(apiUrlGroup, HttpCompletionOption.ResponseContentRead).Result;
                            string sptotal = HttpUtility.HtmlDecode(responseGroup.Content.ReadAsStringAsync().Result);

                            try
                            {
                                if (!responseGroup.IsSuccessStatusCode)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateAdminRole", responseGroup.ReasonPhrase);
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateAdminRole", sptotal);
                                }
                            }
                            catch
                            {

                            }

                            // Parse the JSON response
                            jsonObj = JObject.Parse(JsonConvert.DeserializeObject(sptotal).ToString());
                            // The cast gives null when the response has no next link, which ends
                            // the do-while for this role.
                            privilegedusers.nextPage = (string)jsonObj["@odata.nextLink"];
                            // Fills the list once: on the first page all role names are appended,
                            // and after that the counts are equal. For example, with 3 roles, the
                            // first page adds 3 names and every later check is 3 > 3, which is
                            // false.
                            if (roleIds.Values.Count > privilegedrolename.Count)
                            {
                                foreach (var value in roleIds.Values)
                                {
                                    privilegedrolename.Add(value);
                                }
                            }
                            // Iterate over the "value" array in the JSON response
                            foreach (var value in jsonObj["value"])
                            {
                                try
                                {
                                    string userId = value["userId"].ToString();
                                    string Roleid = value["roleId"].ToString();
                                    // A user keeps only the first role name recorded for them. A
                                    // user assigned to two roles is stored under whichever role is
                                    // processed first. Because roleswithusers is a field, users
                                    // already present in it from earlier calls are also skipped.
                                    if (!roleswithusers.ContainsKey(userId))
                                    {
                                        // The role name is taken from the role id being iterated,
                                        // not from the roleId field of the assignment.
                                        roleswithusers.Add(userId, roleIds[roleId]);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSpecificIdValue()", ex.Message);
                                }
                            }
                        }
                        while (!string.IsNullOrEmpty(privilegedusers.nextPage));
                    }
                    catch (Exception ex)
                    {
                        // A failure for one role is logged under the caller's name, and the
                        // foreach continues with the next role id.
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateAdminRoleData()", ex.Message);
                    }

                }
                // The map passed here is the shared roleswithusers field, which includes every
                // user gathered across all roles.
                GetAdminRoleMembers(roleswithusers, privilegedrolename);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateAdminRoleData()", ex.Message);
            }
        }

        #endregion

        #region "Get Different Recipient Type Mail Boxes From Cloud"

        #region "Azure-Get Mailboxes"
        // Getting distribution groups        
        private void GetGroups(string UserName, string Password, string url, WSManConnectionInfo connInfo, ref DataTable dbTable, Runspace runspace = null)
        {
            // Exceptions from the table setup, the save, or the label update are logged by the
            // outer catch; the PowerShell call has its own handler.
            try
            {
                DateTime dtCollectedTime = DateTime.Now;
                PowerShell ps = null;
                this.Dispatcher.Invoke(new Action(() =>
                {
                    Userprogrssbar.Visibility = Visibility.Visible;
                    Userprogrssbar.IsIndeterminate = true;
                }));

                // A new table is assigned to the ref parameter, so the caller's variable points at
                // this method's result even when no groups are returned.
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

                // The last three columns record bookkeeping for each row: the session number, when
                // the collection ran, and the Windows account that ran it.
                dbTable.Columns.Add("Session Index");
                dbTable.Columns.Add("Current Date");
                dbTable.Columns.Add("Context Login");
                try
                {
                    // ResultSize unlimited returns every distribution group, not just the first
                    // page of results.
                    ps = PowerShell.Create().AddCommand("Get-DistributionGroup");
                    ps.AddParameter("-ResultSize", "unlimited");
                    // The command runs in the runspace the caller supplied; this method does not
                    // open a session itself.
                    ps.Runspace = runspace;

                    var results = ps.Invoke();
                    if (results != null && results.Count > 0)
                    {
                        // Every group becomes one row with ObjectType fixed to "group", and its
                        // members are then written by WriteGroupUserstoDB using the group's
                        // Identity.
                        foreach (PSObject result in results)
                        {
                            DataRow dbRow;
                            dbRow = dbTable.NewRow();
                            dbRow["Display Name"] = result.Properties["DisplayName"].Value.ToString();
                            dbRow["E-mail Address"] = result.Properties["primarysmtpaddress"].Value.ToString();
                            dbRow["Distinguished Name"] = result.Properties["DistinguishedName"].Value.ToString();
                            dbRow["Alias"] = result.Properties["Alias"].Value.ToString();
                            dbRow["Identity"] = result.Properties["Identity"].Value.ToString();
                            dbRow["ObjectType"] = "group";
                            dbRow["Recipient Type"] = result.Properties["RecipientType"].Value.ToString();
                            dbRow["Created Date"] = result.Properties["WhenCreated"].Value;
                            dbRow["Modified Date"] = result.Properties["WhenChanged"].Value;
                            // The stored value is one more than the current sessionIndex field.
                            dbRow["Session Index"] = sessionIndex + 1;
                            // The collection time is formatted with the invariant culture as
                            // MM/dd/yyyy HH:mm:ss before conversion, so the text does not depend
                            // on the machine's regional settings.
                            dbRow["Current Date"] = ConvertValueToDbtype(dtCollectedTime.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                            // Stored as DOMAIN\name from the Windows session that runs the
                            // program.
                            dbRow["Context Login"] = System.Environment.UserDomainName + "\\" + System.Environment.UserName;
                            dbTable.Rows.Add(dbRow);
                            dbTable.AcceptChanges();
                            WriteGroupUserstoDB(result.Properties["Identity"].Value.ToString(), url, connInfo, runspace);
                        }
                    }

                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetGroups", ex.Message);
                }
                finally
                {
                    // The runspace is disposed here only when UseMFA is off; with MFA on it is
                    // left open for the caller.
                    if (!Valuestore.UseMFA)
                    {
                        runspace.Dispose();
                        runspace.Close();
                        runspace = null;
                    }
                    ps.Dispose();
                    ps = null;
                }

                // The cache is written only when at least one group was read. With no groups,
                // dateCollectionTime and its label stay unchanged.
                if (dbTable.Rows.Count > 0)
                {
                    //Save to database
                    tableName = "Cache_Groups";
                    // The backend is chosen by the connection's type name from ToString:
                    // SqlConnection gets a bulk copy, OleDbConnection and everything else get
                    // row-by-row parameterised inserts, with SQLite in the last branch.
                    if (Connection.ToString().ToLower().Contains("sqlconnection"))
                    {
                        SqlConnection cn = (SqlConnection)Connection;
                        try
                        {
                            // Open throws when the connection is already open; the empty catch
                            // lets an already open connection be reused.
                            cn.Open();
                        }
                        catch { }
                        using (SqlBulkCopy sqlsbc = new SqlBulkCopy(cn))
                        {
                            // BatchSize 100 sends rows to the server in groups of 100, and
                            // BulkCopyTimeout 0 removes the time limit for the copy.
                            sqlsbc.BatchSize = 100;
                            sqlsbc.BulkCopyTimeout = 0;
                            sqlsbc.DestinationTableName = tableName;
                            sqlsbc.WriteToServer(dbTable);
                        }
                    }
                    else if (Connection.ToString().ToLower().Contains("oledbconnection"))
                    {
                        OleDbConnection cn = (OleDbConnection)Connection;
                        try
                        {
                            cn.Open();
                        }
                        catch { }

                        foreach (DataRow dr in dbTable.Rows)
                        {
                            try
                            {
                                // The INSERT is rebuilt for each row, so a failing row is logged
                                // and the remaining rows are still inserted.
                                StringBuilder sbRow = new StringBuilder();
                                sbRow.Append(string.Format("INSERT INTO [{0}] ", tableName));
                                sbRow.Append("(");

                                foreach (DataColumn dc in dbTable.Columns)
                                {
                                    try
                                    {
                                        sbRow.Append(string.Format("[{0}], ", dc.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetGroups", ex.Message);
                                    }
                                }

                                // Removes only the comma of the trailing ", ", leaving a space
                                // before the parenthesis. For example, "([A], [B], " becomes
                                // "([A], [B] " and then "([A], [B] )".
                                sbRow.Remove(sbRow.Length - 2, 1);
                                sbRow.Append(")");

                                OleDbCommand cmd = new OleDbCommand();
                                cmd.Connection = cn;
                                sbRow.Append(" VALUES (");
                                foreach (DataColumn dc in dbTable.Columns)
                                {
                                    string valString = dr[dc.ColumnName].ToString();
                                    // Empty strings, including those from DBNull cells, are stored
                                    // as DBNull.Value instead of an empty text.
                                    if (valString == "")
                                    {
                                        valString = null;
                                    }
                                    sbRow.Append("?, ");
                                    // OleDb parameters are positional, so every placeholder is "?"
                                    // and the values are added in the same column order as the
                                    // column list.
                                    cmd.Parameters.AddWithValue("?", (object)valString ?? DBNull.Value);
                                }
                                sbRow.Remove(sbRow.Length - 2, 1);
                                string sqlcmd = sbRow.Append(")").ToString();

                                // Collapses doubled brackets in the finished command to single
                                // ones.
                                if (sqlcmd.ToLower().Contains("[["))
                                {
                                    sqlcmd = sqlcmd.Replace("[[", "[");
                                }
                                if (sqlcmd.ToLower().Contains("]]"))
                                {
                                    sqlcmd = sqlcmd.Replace("]]", "]");
                                }

                                cmd.CommandText = sqlcmd;
                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetGroups", ex.Message);
                            }
                        }
                    }
                    else
                    {
                        // The SQLite branch names its parameters @p0, @p1 and so on, instead of
                        // using positional "?" placeholders.
                        SQLiteConnection cn = (SQLiteConnection)Connection;
                        try
                        {
                            cn.Open();
                        }
                        catch { }
                        foreach (DataRow dr in dbTable.Rows)
                        {
                            try
                            {
                                StringBuilder sbRow = new StringBuilder();
                                sbRow.Append(string.Format("INSERT INTO [{0}] ", tableName));
                                sbRow.Append("(");

                                foreach (DataColumn dc in dbTable.Columns)
                                {
                                    try
                                    {
                                        sbRow.Append(string.Format("[{0}], ", dc.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetGroups", ex.Message);
                                    }
                                }

                                sbRow.Remove(sbRow.Length - 2, 1);
                                sbRow.Append(")");

                                SQLiteCommand cmd = new SQLiteCommand(cn);
                                sbRow.Append(" VALUES (");
                                foreach (DataColumn dc in dbTable.Columns)
                                {
                                    string valString = dr[dc.ColumnName].ToString();
                                    if (valString == "")
                                    {
                                        valString = null;
                                    }
                                    // The name comes from the current parameter count, so for 12
                                    // columns the placeholders run from @p0 to @p11, in column
                                    // order.
                                    string paramName = "@p" + cmd.Parameters.Count;
                                    sbRow.Append(paramName + ", ");
                                    cmd.Parameters.AddWithValue(paramName, (object)valString ?? DBNull.Value);
                                }
                                sbRow.Remove(sbRow.Length - 2, 1);
                                string sqlcmd = sbRow.Append(")").ToString();

                                if (sqlcmd.ToLower().Contains("[["))
                                {
                                    sqlcmd = sqlcmd.Replace("[[", "[");
                                }
                                if (sqlcmd.ToLower().Contains("]]"))
                                {
                                    sqlcmd = sqlcmd.Replace("]]", "]");
                                }

                                cmd.CommandText = sqlcmd;
                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetGroups", ex.Message);
                            }
                        }
                    }
                    // The collection time is recorded and shown only after a save; it is the
                    // timestamp taken at the start of the method.
                    dateCollectionTime = dtCollectedTime;
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        lblDataCollectionTime.Content = dateCollectionTime.ToString();
                    }));
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetGroups", ex.Message);
            }
        }

        /// <summary>
        /// Looks up each user id in the map on the Graph users endpoint, builds one row per user
        /// with their display name, user principal name and role name, and writes the rows to the
        /// Cache_Admin1_RoleMembers table. It then reloads recordsTable from that table with the
        /// backend's reader, which is how GenerateAdminRoleData gets the rows it displays. The
        /// rolesnames argument is not read. When UseMFA is on, no user is looked up, the table
        /// stays empty and only the collection time is updated.
        /// </summary>
        private void GetAdminRoleMembers(Dictionary<string, string> roleswithuserid, List<string> rolesnames)
        {
            try
            {
                DateTime dtCollectedTime = DateTime.Now;
                // tableName is a shared field, so the save below and the reload use this table
                // name.
                tableName = "Cache_Admin1_RoleMembers";

                // Initial request  
                string nextPage = string.Empty;
                JObject jsonObj = null;

                string displayname = string.Empty;
                string UserPrincipalName = string.Empty;
                string userRoleName = string.Empty;
                // Distinguished Name and Role Member Type are declared but not filled below, so
                // they stay DBNull. In the OleDb and SQLite branches, DBNull gives an empty string
                // that is stored as DBNull again.
                DataTable dbTable = new DataTable();
                dbTable.Columns.Add("Display Name");
                dbTable.Columns.Add("E-mail Address");
                dbTable.Columns.Add("Distinguished Name");
                dbTable.Columns.Add("Role Name");
                dbTable.Columns.Add("Role Member Type");
                dbTable.Columns.Add("Session Index");
                dbTable.Columns.Add("Current Date");
                try
                {

                    // One request is made per user id, in the order of the map's keys.
                    foreach (var userid in roleswithuserid.Keys)
                    {
                        // The check runs inside the loop, so with MFA on every user is skipped and
                        // dbTable stays empty.
                        if (!Valuestore.UseMFA)
                        {
                            try
                            {
                                string access_token = MailSuite.Support.Common.GetAuthResult();
                                System.Net.Http.HttpClient client = new System.Net.Http.HttpClient();
                                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + access_token);
                                // Create the HttpClient              
                                string apiUrlGroup = $"{Valuestore.AzureResourceUrl}/v1.0/users/{userid}";
                                MailSuite.Support.GraphProperties.RootObject privilegedusers = new MailSuite.Support.GraphProperties.RootObject();
                                do
                                {
                                    if (!string.IsNullOrEmpty(privilegedusers.nextPage))
                                    {
                                        apiUrlGroup = privilegedusers.nextPage;
                                    }
                                    HttpResponseMessage responseGroup = client.GetAsync(apiUrlGroup, HttpCompletionOption.ResponseContentRead).Result;
                                    // Unlike the role requests, this body is parsed without HTML
                                    // decoding.
                                    string sptotal = responseGroup.Content.ReadAsStringAsync().Result;

                                    try
                                    {
                                        if (!responseGroup.IsSuccessStatusCode)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateAdminRole", responseGroup.ReasonPhrase);
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateAdminRole", sptotal);
                                        }
                                    }
                                    catch
                                    {

                                    }

                                    jsonObj = JObject.Parse(JsonConvert.DeserializeObject(sptotal).ToString());
                                    DataRow dbRow;
                                    // The role name comes from the map built by
                                    // GetSpecificIdValue, which is one role per user.
                                    userRoleName = roleswithuserid[userid];
                                    // Iterate over the properties in the jsonObj
                                    foreach (var property in jsonObj)
                                    {
                                        try
                                        {
                                            // Check if the property key is "displayName"
                                            if (property.Key == "displayName")
                                            {
                                                displayname = property.Value.ToString();
                                            }

                                            if (property.Key == "userPrincipalName")
                                            {
                                                UserPrincipalName = property.Value.ToString();
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateAdminRoleData()", ex.Message);
                                        }
                                    }
                                    // The row is added after all top-level properties have been
                                    // scanned, so it takes whichever displayName and
                                    // userPrincipalName values were last assigned.
                                    dbRow = dbTable.NewRow();
                                    dbRow["Display Name"] = displayname;
                                    // The E-mail Address column holds the user principal name;
                                    // this is the value GenerateAdminRoleData later de-duplicates
                                    // on.
                                    dbRow["E-mail Address"] = UserPrincipalName;
                                    dbRow["Role Name"] = userRoleName;
                                    // Uses the same session numbering and invariant time format as
                                    // the group cache rows.
                                    dbRow["Session Index"] = sessionIndex + 1;
                                    dbRow["Current Date"] = ConvertValueToDbtype(dtCollectedTime.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                                    dbTable.Rows.Add(dbRow);
                                    dbTable.AcceptChanges();
                                }
                                while (!string.IsNullOrEmpty(privilegedusers.nextPage));
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateAdminRoleData()", ex.Message);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAdminRoleMembers", ex.Message);
                }

                // With no rows, nothing is written and recordsTable is not reloaded; only the
                // collection time is updated in the else branch.
                if (dbTable.Rows.Count > 0)
                {
                    //Save to database

                    if (Connection.ToString().ToLower().Contains("sqlconnection"))
                    {
                        SqlConnection cn = (SqlConnection)Connection;
                        try
                        {
                            cn.Open();
                        }
                        catch { }
                        using (SqlBulkCopy sqlsbc = new SqlBulkCopy(cn))
                        {
                            sqlsbc.BatchSize = 100;
                            sqlsbc.BulkCopyTimeout = 0;
                            sqlsbc.DestinationTableName = tableName;
                            sqlsbc.WriteToServer(dbTable);
                        }
                        // The SQL Server reload uses the dbo-qualified table name, while the OleDb
                        // and SQLite reloads pass the bare table name.
                        recordsTable = getRecordsFromSql("[dbo].[" + tableName + "]", cn, "");
                    }
                    else if (Connection.ToString().ToLower().Contains("oledbconnection"))
                    {
                        OleDbConnection cn = (OleDbConnection)Connection;
                        try
                        {
                            cn.Open();
                        }
                        catch { }

                        foreach (DataRow dr in dbTable.Rows)
                        {
                            try
                            {
                                StringBuilder sbRow = new StringBuilder();
                                sbRow.Append(string.Format("INSERT INTO [{0}] ", tableName));
                                sbRow.Append("(");

                                foreach (DataColumn dc in dbTable.Columns)
                                {
                                    try
                                    {
                                        sbRow.Append(string.Format("[{0}], ", dc.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAdminRoleMembers", ex.Message);
                                    }
                                }

                                sbRow.Remove(sbRow.Length - 2, 1);
                                sbRow.Append(")");

                                OleDbCommand cmd = new OleDbCommand();
                                cmd.Connection = cn;
                                sbRow.Append(" VALUES (");
                                foreach (DataColumn dc in dbTable.Columns)
                                {
                                    string valString = dr[dc.ColumnName].ToString();
                                    if (valString == "")
                                    {
                                        valString = null;
                                    }
                                    sbRow.Append("?, ");
                                    cmd.Parameters.AddWithValue("?", (object)valString ?? DBNull.Value);
                                }
                                sbRow.Remove(sbRow.Length - 2, 1);
                                string sqlcmd = sbRow.Append(")").ToString();

                                if (sqlcmd.ToLower().Contains("[["))
                                {
                                    sqlcmd = sqlcmd.Replace("[[", "[");
                                }
                                if (sqlcmd.ToLower().Contains("]]"))
                                {
                                    sqlcmd = sqlcmd.Replace("]]", "]");
                                }

                                cmd.CommandText = sqlcmd;
                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAdminRoleMembers", ex.Message);
                            }
                        }
                        // Reloading after the inserts means recordsTable reflects the whole cache
                        // table, not only the rows added in this run.
                        recordsTable = getRecordsFromMdb(tableName, cn, "");
                    }
                    else
                    {
                        SQLiteConnection cn = (SQLiteConnection)Connection;
                        try
                        {
                            cn.Open();
                        }
                        catch { }
                        // All SQLite inserts run between this BeginTransaction and the Commit
                        // below, using one command that is reused for every row.
                        var trans = cn.BeginTransaction();
                        var cmm = cn.CreateCommand();

                        foreach (DataRow dr in dbTable.Rows)
                        {
                            try
                            {
                                StringBuilder sbRow = new StringBuilder();
                                sbRow.Append(string.Format("INSERT INTO [{0}] ", tableName));
                                sbRow.Append("(");

                                foreach (DataColumn dc in dbTable.Columns)
                                {
                                    try
                                    {
                                        sbRow.Append(string.Format("[{0}], ", dc.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAdminRoleMembers", ex.Message);
                                    }
                                }

                                sbRow.Remove(sbRow.Length - 2, 1);
                                sbRow.Append(")");

                                // The reused command still holds the previous row's parameters, so
                                // they are cleared before this row's parameters are added; the @pN
                                // names then start again from @p0.
                                cmm.Parameters.Clear();
                                sbRow.Append(" VALUES (");
                                foreach (DataColumn dc in dbTable.Columns)
                                {
                                    string valString = dr[dc.ColumnName].ToString();
                                    if (valString == "")
                                    {
                                        valString = null;
                                    }
                                    // For the 7 columns of this table the placeholders run from
                                    // @p0 to @p6.
                                    string paramName = "@p" + cmm.Parameters.Count;
                                    sbRow.Append(paramName + ", ");
                                    cmm.Parameters.AddWithValue(paramName, (object)valString ?? DBNull.Value);
                                }
                                sbRow.Remove(sbRow.Length - 2, 1);
                                string sqlcmd = sbRow.Append(")").ToString();

                                if (sqlcmd.ToLower().Contains("[["))
                                {
                                    sqlcmd = sqlcmd.Replace("[[", "[");
                                }
                                if (sqlcmd.ToLower().Contains("]]"))
                                {
                                    sqlcmd = sqlcmd.Replace("]]", "]");
                                }
                                cmm.CommandText = sqlcmd;
                                cmm.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAdminRoleMembers", ex.Message);
                            }
                        }
                        // Rows that failed are only logged inside the loop, so the commit still
                        // applies every row that did insert.
                        trans.Commit();
                        cmm.Dispose();
                        // recordsTable is replaced by the SQLite reader's result for the cache
                        // table, which GenerateAdminRoleData then lists.
                        recordsTable = getRecordsFromSqlite(tableName, cn, "");
                    }
                    dateCollectionTime = dtCollectedTime;
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        lblDataCollectionTime.Content = dateCollectionTime.ToString();
                    }));
                }
                else
                {
                    // The collection time is set even when nothing was fetched or saved, so the
                    // label shows when this attempt ran.
                    dateCollectionTime = dtCollectedTime;

                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        lblDataCollectionTime.Content = dateCollectionTime.ToString();
                    }));
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAdminRoleMembers", ex.Message);
            }
        }
        #endregion "Azure-Get Mailboxes"
        #endregion "Get Different Recipient type Mail Boxes From Cloud"
    }
}

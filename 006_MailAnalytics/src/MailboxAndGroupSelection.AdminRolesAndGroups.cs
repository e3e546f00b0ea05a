/*
 * Lets the user pick admin role members or mobile device users in the selection window. Data is
 * loaded from online services into a local cache table and then into the list view. When
 * dtgetcache is empty, GetAdminRoleMembers reads the privileged roles from Microsoft Graph,
 * getidvalue collects each role's assignments into dctAttribute, and GetUserData fetches each
 * assigned user, stores the rows in the cache database and reloads dtgetcache from it. The mobile
 * device path has the same shape but gets its data through Exchange Online remote PowerShell, run
 * from BackgroundWorker handlers. Both paths then fill lvwSelectedUsers from dtgetcache, one entry
 * per e-mail address, and first ask whether to reuse a cache that is already filled.
 * GetUsersFromGroups separately reads the group users cache table with a filter.
 */
using Microsoft;
using MailSuite.Support;
using MailSuite.Support.GraphProperties;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SPOnlineReporter;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using System.Management.Automation;
using System.Net;
using System.Net.Http;
using System.Security;
using System.Text;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using static Pelvera.Office.Application.Logging.ErrorLog;
using ListviewCol = IxneVio.ListviewCol;

namespace Mail_Analytics
{
    public partial class MailboxAndGroupSelection : System.Windows.Window {

        #region Get Admin Role Members
        
        /// <summary>
        /// Fills the list view with admin role members. Fresh data is fetched only when dtgetcache
        /// holds no rows; otherwise the existing rows are reused after the user confirms. Any error
        /// that escapes the inner handlers is logged and leaves the list as it was.
        /// </summary>
        private void GetAdminRoleMembers()
        {
            try
            {
                // An empty cache table means nothing has been loaded yet, so the online fetch
                // runs. The prompt below is then skipped, because RefreshAdminRoleUsers is set to
                // true at the end of this block.
                if (dtgetcache.Rows.Count == 0)
                {
                    // Only its nextPage value is used, as the paging link for the role list.
                    MailSuite.Support.GraphProperties.RootObject AdminRootObject = new MailSuite.Support.GraphProperties.RootObject();

                    string roleid = string.Empty;
                    JObject adminrole = null;

                    // Controls are changed only through the dispatcher, so this code can run off
                    // the UI thread. The selection count is hidden and an indeterminate progress
                    // bar with status text is shown while loading.
                    this.Dispatcher.Invoke(() =>
                    {
                        lblSelectionCount.Visibility = Visibility.Collapsed;
                        progressBar.Visibility = Visibility.Visible;
                        progressBar.IsIndeterminate = true;
                        status.Visibility = Visibility.Visible;
                        status.Content = "Loading admin role users...";
                    });
                    // Maps role id to role display name. It is the input for getidvalue, which
                    // fetches the assignments for each key.
                    Dictionary<string, string> adminroledata = new Dictionary<string, string>();

                    // When MFA is in use none of the Graph calls run, so dtgetcache stays empty
                    // and the list ends with the no-data label.
                    if (!MailSuite.Support.Valuestore.UseMFA)
                    {
                        // A bearer token is taken for the role list. getidvalue and GetUserData
                        // take their own tokens for each role or user.
                        string auth_result = Common.GetAuthResult();
                        HttpClient client = new HttpClient();
                        client.DefaultRequestHeaders.Add("Authorization", "Bearer " + auth_result);

                        // The beta privilegedroles endpoint lists the directory roles, and each
                        // item carries the id and name read below.
                        string URL = Valuestore.AzureResourceUrl + "/beta/privilegedroles";
                        // The request goes to URL and repeats while AdminRootObject.nextPage is
                        // non-empty, switching to that link when it is set.
                        do
                        {
                            if (!string.IsNullOrEmpty(AdminRootObject.nextPage))
                                URL = AdminRootObject.nextPage;

                           

                            // Blocking with .Result holds the calling thread until the whole
                            // response body has been read.
                            HttpResponseMessage adminresponse = client.GetAsync(URL, HttpCompletionOption.ResponseContentRead).Result;
                            // The body is HTML-decoded and then parsed as it is.
                            // It is read even on a failed status, so the error text can be logged.
                            string resultadminrole = HttpUtility.HtmlDecode(adminresponse.Content.ReadAsStringAsync().Result);

                            // This block only logs. An error status does not stop processing, so
                            // an error body still goes on to the parse below.
                            try
                            {
                                if (!adminresponse.IsSuccessStatusCode)
                                {
                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateAdminRole", adminresponse.ReasonPhrase);
                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateAdminRole", resultadminrole);
                                }
                            }
                            catch
                            {
                            }

                            // The body is parsed twice: first to a generic object, then, through
                            // its text, to a JObject. A body that is not JSON throws here, and the
                            // whole load drops to the outer catch.
                            var rawJSONadminrole = JsonConvert.DeserializeObject(resultadminrole);
                            adminrole = JObject.Parse(rawJSONadminrole.ToString());

                        } while (!string.IsNullOrEmpty(AdminRootObject.nextPage));

                        // Each item of the value array becomes one dictionary entry. A response
                        // without a value array makes this loop throw, and that error also ends up
                        // in the outer catch.
                        foreach (var eachadmin in adminrole["value"])
                        {
                            try
                            {
                                string id = eachadmin["id"].ToString();
                                string displayname = eachadmin["name"].ToString();

                                // Dictionary.Add throws on a repeated id, so a duplicate role is
                                // logged and only its first name is kept. A missing id or name is
                                // logged the same way, and that role is skipped.
                                adminroledata.Add(id, displayname);
                            }
                            catch (Exception ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateAdminRoleData()", ex.Message);
                            }
                        }

                        // getidvalue in turn calls GetUserData, which writes the cache table and
                        // reloads dtgetcache. The rows are therefore ready by the time this call
                        // returns.
                        getidvalue(adminroledata);
                    }

                    // This is set even when MFA skipped the fetch, so the confirmation prompt
                    // below does not appear right after a load attempt.
                    RefreshAdminRoleUsers = true;
                }

                // The flag can only be false here when the cache already held rows on entry and
                // has not been confirmed yet.
                if(!RefreshAdminRoleUsers)
                {
                    if (MessageBox.Show("Do you want to load users from local database?", "Admin Role Users", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    {
                        // Answering No empties the cache and calls this method again, which then
                        // takes the fetch path because the row count is zero.
                        dtgetcache.Clear();
                        GetAdminRoleMembers();
                    }
                    else
                    {
                        // Answering Yes keeps the cached rows and suppresses the prompt on later
                        // calls while the flag stays true.
                        RefreshAdminRoleUsers = true;
                    }
                }

                // However the cache was filled, the view is rebuilt from dtgetcache here.
                if (dtgetcache.Rows.Count > 0)
                {
                    List<ListviewCol> attributes = new List<ListviewCol>();

                    // Tracks the e-mail addresses already listed, so a user with several cache
                    // rows appears only once. Example: two rows for a@x and one for b@x give two
                    // list entries.
                    List<string> adupns = new List<string>();
                    foreach (DataRow eachrow in dtgetcache.Rows)
                    {
                        try
                        {
                            ListviewCol lstatt = new ListviewCol();
                            lstatt.MBItem = false;
                            // Cache columns are read by position: 0 is Display Name, 1 is E-mail
                            // Address and 2 is Distinguished Name, matching the column order
                            // GetUserData writes.
                            lstatt.MBName = eachrow[0].ToString();
                            lstatt.MBEmailAddress = eachrow[1].ToString();
                            lstatt.Tag = lstatt.MBEmailAddress;
                            lstatt.MBDistingName = eachrow[2].ToString();
                            lstatt.MBAlias = "";
                            lstatt.MBIdentity = "";
                            lstatt.MBType = "";
                            lstatt.MBColor = "No";
                            if (!adupns.Contains(lstatt.MBEmailAddress))
                            {
                                adupns.Add(lstatt.MBEmailAddress);
                                // The add runs on the UI thread through the dispatcher. attributes
                                // is a local list that is bound only after the loop.
                                this.Dispatcher.Invoke(() => attributes.Add(lstatt));
                            }
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateAdminRoleData()", ex.Message);
                        }
                    }
                    // The binding is replaced, not merged, so entries shown before are dropped
                    // from the view.
                    this.Dispatcher.Invoke(() => { lvwSelectedUsers.ItemsSource = attributes; });
                    this.Dispatcher.Invoke(() =>
                    {
                        btnNext.IsEnabled = true;
                        chkSelectAll.IsEnabled = true;
                        lblSelectionCount.Visibility = Visibility.Visible;
                        progressBar.Visibility = Visibility.Hidden;
                        // Shows how many users are already in TrafficUserCollection against the
                        // number of entries now listed, for example "2 selected of 5.".
                        lblSelectionCount.Content = string.Format("{0} selected of {1}.", TrafficUserCollection.Count.ToString(), lvwSelectedUsers.Items.Count.ToString());
                    });

                }
                else
                {
                    // No rows after the fetch or the prompt shows the no-data label.
                    this.Dispatcher.Invoke(() =>
                    {
                        lblNoDataFound.Visibility = System.Windows.Visibility.Visible;
                    });
                }
            }
            catch (Exception ex)
            {
                // Errors from the whole load, including a failed fetch or parse, end here and are
                // only logged.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateAdminRoleData()", ex.Message);
            }
        }

        #endregion

        #region Get the id value for the Ids got from MSgraph
        /// <summary>
        /// This collects role assignments for each role id into dctAttribute and then builds the user rows. A
        /// failure on one role is logged and the remaining roles are still processed.
        /// </summary>
        void getidvalue(Dictionary<string,string> dictionary)
        {
            // Errors outside the per-role handling, such as one thrown from GetUserData, are
            // logged here.
            try
            {
                // Receives the role names from the dictionary. GetUserData only needs it to be
                // non-empty before tagging rows with a role.
                List<string> valuelist = new List<string>();
                string auth_result = string.Empty;
                JObject roleassignments = null;
                // Each role id is queried on its own with a fresh token and client, so a failure
                // on one role leaves the others untouched.
                foreach (string key in dictionary.Keys) 
                { 
                    try
                    {
                        //Generate Token
                        auth_result = Common.GetAuthResult();
                        HttpClient client = new HttpClient();
                        client.DefaultRequestHeaders.Add("Authorization", "Bearer " + auth_result);

                        // The role id goes into the path. For id r1 the request is
                        // AzureResourceUrl + "/beta/privilegedroles/r1/assignments".
                        string URL = string.Format(Valuestore.AzureResourceUrl + "/beta/privilegedroles/{0}/assignments", key);
                        RootObject Rootobject = new RootObject();
                        // Pages are followed through @odata.nextLink. After each response, its
                        // link is stored in Rootobject.nextPage, and the loop ends on the first
                        // page that has none.
                        do
                        {
                            if (!string.IsNullOrEmpty(Rootobject.nextPage))
                                URL = Rootobject.nextPage;

                            HttpResponseMessage responserole = client.GetAsync(URL, HttpCompletionOption.ResponseContentRead).Result;
                            string resultrole = HttpUtility.HtmlDecode(responserole.Content.ReadAsStringAsync().Result);

                            try
                            {
                                if (!responserole.IsSuccessStatusCode)
                                {
                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateAdminRole", responserole.ReasonPhrase);
                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateAdminRole", resultrole);
                                }
                            }
                            catch
                            {
                            }
                            
                            // A body that is not JSON throws here; the per-role catch logs it and
                            // moves on to the next role.
                            var rawJSONrole = JsonConvert.DeserializeObject(resultrole);
                            roleassignments = JObject.Parse(rawJSONrole.ToString());
                            // A missing nextLink casts to null, which ends the loop for this role.
                            Rootobject.nextPage = (string)roleassignments["@odata.nextLink"];

                            // The role names are copied in only once. On the first page the counts
                            // differ; afterwards they are equal, so later pages and roles add
                            // nothing. Example: three roles give a three-item valuelist however
                            // many pages are read.
                            if (dictionary.Values.Count > valuelist.Count)
                            {
                                foreach (string value in dictionary.Values)
                                {
                                    valuelist.Add(value);
                                }
                            }

                            // Each assignment supplies a user id and a role id; an item without
                            // either is logged and skipped.
                            foreach (var eachrole in roleassignments["value"])
                            {
                                try
                                {
                                    string principalid = eachrole["userId"].ToString();
                                    string roleid = eachrole["roleId"].ToString();

                                    // dctAttribute is keyed by user id and keeps the first role
                                    // seen, so a user assigned to r1 and then r2 is recorded under
                                    // r1 only. It is a shared field that is not cleared here, so
                                    // entries from an earlier run stay as they were.
                                    if (!dctAttribute.ContainsKey(principalid))
                                        dctAttribute.Add(principalid, roleid);
                                }
                                catch (Exception exp)
                                {
                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSpecificIdValue()", exp.Message);
                                }
                            }
                        } while (!string.IsNullOrEmpty(Rootobject.nextPage));
                        
                    }
                    catch(Exception ex)
                    {
                        // A failed role is logged, and the loop continues with the next role id.
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSpecificIdValue()", ex.Message);
                    }
                }

                // Runs once after all roles, with every user collected so far, even if some roles
                // failed.
                GetUserData(dctAttribute, valuelist);
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateAdminRoleData()", ex.Message);
            }
        }
        #endregion
        #region Get user data for roleids: MS Graph
        /// <summary>
        /// Fetches each user in dict from Graph and builds one row per user. The rows are appended
        /// to the admin role cache table in whichever database cacheConnection points at, and
        /// dtgetcache is reloaded from that table. dict maps user id to role id.
        /// </summary>
        private void GetUserData(Dictionary<string, string> dict, List<string> names)
        {
            try
            {
                // One timestamp is taken at the start and stamped on every row and on the cache
                // label, so all rows of a run share the same date.
                DateTime datepart = DateTime.Now;
                // Sets the shared cacheTableName field, which the inserts and reloads below use as
                // their target.
                cacheTableName = "Cache_Admin1_RoleMembers";
                JObject usermember = null;
                // These are declared outside the user loop, so a user whose response lacks
                // displayName or userPrincipalName keeps the previous user's value.
                string displayName=string.Empty;
                string uprinci = string.Empty;
                string roleassignment = string.Empty;
                // Column order matters. The SQL Server path copies columns by position, and
                // GetAdminRoleMembers reads columns 0 to 2 by position.
                DataTable fetchalldata = new DataTable();
                fetchalldata.Columns.Add("Display Name");
                fetchalldata.Columns.Add("E-mail Address");
                fetchalldata.Columns.Add("Distinguished Name");
                fetchalldata.Columns.Add("Role Name");
                fetchalldata.Columns.Add("Role Member Type");
                fetchalldata.Columns.Add("Session Index");
                fetchalldata.Columns.Add("Current Date");
                try
                {
                    // Under MFA no users are fetched, the table stays empty, and only the cache
                    // label is updated below.
                    if (!MailSuite.Support.Valuestore.UseMFA)
                    {
                        // Each user is fetched separately with its own token and client. A failure
                        // is logged, and that user gets no row.
                        foreach (string userid in dict.Keys)
                        {
                            try
                            {
                                //Generate Token
                                {
                                    string auth_result = Common.GetAuthResult();
                                    HttpClient client = new HttpClient();
                                    client.DefaultRequestHeaders.Add("Authorization", "Bearer " + auth_result);

                                    // Requests the v1.0 user object by id, for example
                                    // AzureResourceUrl + "/v1.0/users/u1".
                                    string URL = string.Format(Valuestore.AzureResourceUrl + "/v1.0/users/{0}", userid);
                                    RootObject Rootobject = new RootObject();
                                    // Each pass reads one user object and adds one row. The loop
                                    // repeats only while Rootobject.nextPage is non-empty.
                                    do
                                    {
                                        if (!string.IsNullOrEmpty(Rootobject.nextPage))
                                            URL = Rootobject.nextPage;

                                        HttpResponseMessage responseuser = client.GetAsync(URL, HttpCompletionOption.ResponseContentRead).Result;
                                        string resultuser = HttpUtility.HtmlDecode(responseuser.Content.ReadAsStringAsync().Result);

                                        try
                                        {
                                            if (!responseuser.IsSuccessStatusCode)
                                            {
                                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateAdminRole", responseuser.ReasonPhrase);
                                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateAdminRole", resultuser);
                                            }
                                        }
                                        catch
                                        {
                                        }
                                        // A body that is not JSON throws here, and the catch below
                                        // skips that user.
                                        var rawJSONuser = JsonConvert.DeserializeObject(resultuser);
                                        usermember = JObject.Parse(rawJSONuser.ToString());

                                        // The row is tagged with the role id the user was collected
                                        // under. It stays as it was if names is empty.
                                        foreach (string value in names)
                                        {
                                            try
                                            {
                                                roleassignment = dict[userid];
                                                break;
                                            }
                                            catch (Exception ex)
                                            {
                                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateAdminRoleData()", ex.Message);
                                            }
                                        }

                                        // Only the top-level displayName and userPrincipalName
                                        // properties are taken; all other properties are ignored.
                                        foreach (KeyValuePair<string, JToken> keypair in usermember)
                                        {
                                            try
                                            {
                                                if (keypair.Key == ("displayName"))
                                                {
                                                    displayName = keypair.Value.ToString();
                                                }

                                                if (keypair.Key == ("userPrincipalName"))
                                                {
                                                    uprinci = keypair.Value.ToString();
                                                }

                                            }
                                            catch(Exception ex)
                                            {
                                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateAdminRoleData()", ex.Message);
                                            }
                                        }
                                        // Distinguished Name and Role Member Type are left unset,
                                        // so they hold DBNull in the table.
                                        DataRow eachrow = fetchalldata.NewRow();
                                        eachrow["Display Name"] = displayName;
                                        // The user principal name fills the e-mail column, which
                                        // GetAdminRoleMembers later uses to drop duplicate
                                        // entries.
                                        eachrow["E-mail Address"] = uprinci;
                                        // Role Name receives the role id from dict, not the
                                        // display name from the roles dictionary.
                                        eachrow["Role Name"] = roleassignment;
                                        // The session index stored is always one above the current
                                        // sessionIndex value.
                                        eachrow["Session Index"] = sessionIndex + 1;
                                        // The date is formatted with the invariant culture in a
                                        // fixed month/day/year 24-hour pattern, so the text passed
                                        // on has the same form whatever the machine's regional
                                        // settings.
                                        eachrow["Current Date"] = AnalyticsDataCollection.ConvertValueToDbtype(datepart.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                        fetchalldata.Rows.Add(eachrow);
                                        fetchalldata.AcceptChanges();

                                    } while (!string.IsNullOrEmpty(Rootobject.nextPage));
                                }
                            }
                            catch(Exception ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateAdminRoleData()", ex.Message);
                            }
                        }
                    }
                }
                catch (Exception ex1)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAdminRoleMembers", ex1.Message);
                }

                // With no rows, nothing is written and dtgetcache keeps its rows; only the date
                // label is updated.
                if (fetchalldata.Rows.Count > 0)
                {
                    // The backend is chosen by the text of cacheConnection.ToString(): first SQL
                    // Server, then OLE DB, and anything else is cast to a SQLite connection.
                    if (cacheConnection.ToString().ToLower().Contains("sqlconnection"))
                    {
                        SqlConnection sqlconn = (SqlConnection)cacheConnection;

                        // An error from Open, such as the connection already being open, is
                        // ignored. A real connection failure then surfaces at the bulk copy.
                        try
                        {
                            sqlconn.Open();
                        }
                        catch
                        {
                        }
                        // SqlBulkCopy appends all rows in batches of 100. Without column mappings
                        // it matches columns by position, so the destination table must have these
                        // seven columns in this order. A timeout of 0 removes the time limit.
                        using (SqlBulkCopy bulkCopy = new SqlBulkCopy(sqlconn))
                        {
                            bulkCopy.BatchSize = 100;
                            bulkCopy.BulkCopyTimeout = 0;
                            bulkCopy.DestinationTableName = cacheTableName;

                            bulkCopy.WriteToServer(fetchalldata);
                        }

                        // dtgetcache is replaced by the whole cache table with no filter, so rows
                        // stored by earlier runs come back as well.
                        dtgetcache = GetRecordsFromSql(string.Format("[dbo].[{0}]", cacheTableName), (SqlConnection)sqlconn, "");
                    }
                    else if (cacheConnection.ToString().ToLower().Contains("oledbconnection"))
                    {
                        System.Data.OleDb.OleDbConnection oleconn = (System.Data.OleDb.OleDbConnection)cacheConnection;
                        try
                        {
                            // Errors from Open are ignored here too; a connection that cannot open
                            // fails at the first insert.
                            oleconn.Open();
                        }
                        catch
                        {
                        }
                        // Rows are inserted one at a time. A failing row is logged and skipped,
                        // and the remaining rows still go in.
                        foreach (System.Data.DataRow r in fetchalldata.Rows)
                        {
                            try
                            {
                                StringBuilder cmdstr = new StringBuilder();
                                // Table and column names are wrapped in brackets, so names with
                                // spaces such as "E-mail Address" are valid identifiers.
                                cmdstr.Append(string.Format("INSERT INTO [{0}] ", cacheTableName));
                                cmdstr.Append("(");
                                foreach (DataColumn c in fetchalldata.Columns)
                                {
                                    try
                                    {
                                        cmdstr.Append(string.Format("[{0}], ", c.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAdminRoleMembers", ex.Message);
                                    }
                                }
                                // Removes the comma of the trailing ", " but keeps the space,
                                // giving for example "([Display Name], [Current Date] )".
                                cmdstr.Remove(cmdstr.Length - 2, 1);
                                cmdstr.Append(")");
                                cmdstr.Append(" VALUES (");
                                List<object> values = new List<object>();
                                foreach (DataColumn c in fetchalldata.Columns)
                                {
                                    string s = r[c.ColumnName].ToString();

                                    // Empty text is stored as NULL, so empty cells become DBNull
                                    // rather than an empty string.
                                    if (s == "")
                                        s = null;

                                    values.Add(s != null ? (object)s : DBNull.Value);
                                    // One placeholder is written per column in the same loop that
                                    // collects values, so the placeholders and values stay
                                    // aligned.
                                    cmdstr.Append("?, ");
                                }
                                cmdstr.Remove(cmdstr.Length - 2, 1);
                                string finalcmdstr = cmdstr.Append(")").ToString();
                                // Collapses doubled brackets, which would appear if a table or
                                // column name already carried its own brackets. For "[[Cache]]"
                                // the text becomes "[Cache]".
                                if (finalcmdstr.ToLower().Contains("[["))
                                {
                                    finalcmdstr = finalcmdstr.Replace("[[", "[");
                                }
                                if (finalcmdstr.ToLower().Contains("]]"))
                                {
                                    finalcmdstr = finalcmdstr.Replace("]]", "]");
                                }
                                using (System.Data.OleDb.OleDbCommand olecmd = new System.Data.OleDb.OleDbCommand(finalcmdstr, oleconn))
                                {
                                    foreach (object v in values)
                                    {
                                        // The name "?" is only a label. OLE DB binds these
                                        // parameters by position, so the order of values must
                                        // follow the column order.
                                        olecmd.Parameters.AddWithValue("?", v);
                                    }
                                    olecmd.ExecuteNonQuery();
                                }
                            }
                            catch (Exception ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAdminRoleMembers", ex.Message);
                            }
                        }
                        // Reloads the whole table, in the same way as the SQL Server path.
                        dtgetcache = GetRecordsFromMdb(cacheTableName, oleconn, "");
                    }
                    else
                    {
                        System.Data.SQLite.SQLiteConnection sqliteconn = (System.Data.SQLite.SQLiteConnection)cacheConnection;
                        try
                        {
                            // Errors from Open are ignored; a closed connection then fails when
                            // the transaction starts.
                            sqliteconn.Open();
                        }
                        catch
                        {
                        }
                        // All SQLite inserts run inside one transaction that is committed after
                        // the loop, rather than one commit per row.
                        SQLiteTransaction TRANSACTION = sqliteconn.BeginTransaction();
                        // One command is reused for every row. Its parameters are cleared at the
                        // start of each row, so no values carry over from the previous row.
                        SQLiteCommand COMMAND = sqliteconn.CreateCommand();
                        foreach (DataRow r in fetchalldata.Rows)
                        {
                            try
                            {
                                StringBuilder cmdstr = new StringBuilder();
                                cmdstr.Append(string.Format("INSERT INTO [{0}] ", cacheTableName));
                                cmdstr.Append("(");
                                foreach (DataColumn c in fetchalldata.Columns)
                                {
                                    try
                                    {
                                        cmdstr.Append(string.Format("[{0}], ", c.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAdminRoleMembers", ex.Message);
                                    }
                                }
                                cmdstr.Remove(cmdstr.Length - 2, 1);
                                cmdstr.Append(")");
                                cmdstr.Append(" VALUES (");
                                COMMAND.Parameters.Clear();
                                int paramIndex = 0;
                                foreach (DataColumn c in fetchalldata.Columns)
                                {
                                    string s = r[c.ColumnName].ToString();

                                    if (s == "")
                                        s = null;

                                    // Named parameters @p0 to @p6 follow the column order; the
                                    // first column's placeholder is "@p0".
                                    string paramName = "@p" + paramIndex.ToString(CultureInfo.InvariantCulture);
                                    paramIndex++;
                                    COMMAND.Parameters.AddWithValue(paramName, s != null ? (object)s : DBNull.Value);
                                    cmdstr.Append(string.Format("{0}, ", paramName));
                                }
                                cmdstr.Remove(cmdstr.Length - 2, 1);
                                string finalcmdstr = cmdstr.Append(")").ToString();
                                if (finalcmdstr.ToLower().Contains("[["))
                                {
                                    finalcmdstr = finalcmdstr.Replace("[[", "[");
                                }
                                if (finalcmdstr.ToLower().Contains("]]"))
                                {
                                    finalcmdstr = finalcmdstr.Replace("]]", "]");
                                }
                                COMMAND.CommandText = finalcmdstr;
                                COMMAND.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                // A failed row is logged and the loop goes on; the transaction
                                // stays open for the next rows.
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAdminRoleMembers", ex.Message);
                            }
                        }

                        // The commit runs even if some rows failed, which keeps the rows that were
                        // inserted.
                        TRANSACTION.Commit();
                        COMMAND.Dispose();

                        // Reloads the whole table into dtgetcache.
                        dtgetcache = GetRecordsFromSQLite(cacheTableName, sqliteconn, "");
                    }
                    // currentdate records when this run started, and the cache label shows it.
                    currentdate = datepart;
                    this.Dispatcher.Invoke(() =>
                    {
                        lblExchangeMailboxCache.Content = currentdate.ToString();
                    });
                }
                else
                {
                    // Set the same way when nothing was written, so the label still shows the time
                    // of this attempt.
                    currentdate = datepart;
                    this.Dispatcher.Invoke(() =>
                    {
                        lblExchangeMailboxCache.Content = currentdate.ToString();
                    });
                }
            }
            catch(Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAdminRoleMembers", ex.Message);
            }
        }
        #endregion
        #region Get Users From Groups
        
        /// <summary>
        /// Reads the rows of the group users cache table that match condition into usersTable. The
        /// connection comes from the server settings file for the current tenant, not from
        /// cacheConnection. On any error usersTable keeps its earlier value and the error is
        /// logged.
        /// </summary>
        private void GetUsersFromGroups(string condition, ref DataTable usersTable)
        {
            try
            {
                string sConfigfilepath = SPOnlineReporter.GetInventory.getLogFOlder();
                // The settings file is ServerSettings.XML in a settings subfolder of the log
                // folder.
                string configfilepath = string.Format("{0}\\{1}\\{2}.XML", sConfigfilepath, "Pelvera Office 365 Management Suite Settings", "ServerSettings");

                string GetConnectionMethod = "";
                SPOnlineReporter.DatabaseSettings dbsetting = new SPOnlineReporter.DatabaseSettings();
                string DBAuthMethod = "";
                string Username = "";
                short ConnectSQLDBBy = 0;
                short IsRemoved = 0;
                // Returns the connection object for the tenant. The ref arguments receive further
                // settings that this method does not use.
                object o = dbsetting.GetSqlServerSettingsFromXML(configfilepath, ref ConnectSQLDBBy, ref GetConnectionMethod, ref DBAuthMethod, ref Username, ref IsRemoved, MailSuite.Support.Valuestore.TenantName);

                // The backend is chosen by the text of the connection's ToString(); anything that
                // is not SQL Server or OLE DB is treated as SQLite.
                if (o.ToString().ToLower().Contains("sqlconnection"))
                {
                    System.Data.SqlClient.SqlConnection sqlconn = (System.Data.SqlClient.SqlConnection)o;
                    // SQL Server gets the schema-qualified name; the other backends get the
                    // bracketed table name alone.
                    usersTable = GetRecordsFromSql("[dbo].[Cache_GroupUsers]", (System.Data.SqlClient.SqlConnection)sqlconn, condition);
                }
                else if (o.ToString().ToLower().Contains("oledbconnection"))
                {
                    System.Data.OleDb.OleDbConnection sqlconn = (System.Data.OleDb.OleDbConnection)o;
                    usersTable = GetRecordsFromMdb("[Cache_GroupUsers]", sqlconn, condition);
                }
                else
                {
                    System.Data.SQLite.SQLiteConnection sqlconn = (System.Data.SQLite.SQLiteConnection)o;
                    usersTable = GetRecordsFromSQLite("[Cache_GroupUsers]", sqlconn, condition);
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetUsersFromGroups", ex.Message);
            }
        }

        #endregion

        #region Generate users for mobile devices
        /// <summary>
        /// Matches the BackgroundWorker DoWork signature, so GenerateMDList runs on the worker
        /// thread and touches controls only through the dispatcher.
        /// </summary>
        private void GenerateUsersForMobileDevices(object sender, DoWorkEventArgs e)
        {
            GenerateMDList();
        }

        /// <summary>
        /// This overload takes completion arguments and runs after the work ends, showing the
        /// recipients-loaded state.
        /// </summary>
        private void GenerateUsersForMobileDevices(object sender, RunWorkerCompletedEventArgs e)
        {
            ShowRecipientsLoaded();
        }

        /// <summary>
        /// Follows the same flow as GetAdminRoleMembers for mobile device users. It fetches when
        /// dtgetcache is empty, otherwise asks whether to reuse the cache, then fills the list view
        /// with one entry per e-mail address.
        /// </summary>
        private void GenerateMDList()
        {
            try
            {
                // An empty cache triggers the remote PowerShell fetch; the reuse prompt is skipped
                // afterwards because the flag is set.
                if (dtgetcache.Rows.Count == 0)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        lblSelectionCount.Visibility = Visibility.Collapsed;
                        progressBar.Visibility = Visibility.Visible;
                        progressBar.IsIndeterminate = true;
                        status.Visibility = Visibility.Visible;
                        status.Content = "Loading mobile device access...";
                    });

                    // The plain Password text is copied character by character into a
                    // SecureString, which the PSCredential requires.
                    var password = new SecureString();

                    foreach (char c in Password.ToCharArray())
                    {
                        password.AppendChar(c);
                    }

                    PSCredential cred = new PSCredential(UserName, password);
                    // Targets the Exchange Online remote PowerShell endpoint with the Exchange
                    // schema and the credential just built.
                    System.Management.Automation.Runspaces.WSManConnectionInfo connectionInfo = new System.Management.Automation.Runspaces.WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", cred);
                    DateTime todaydatetime = DateTime.Now;
                    string url = "https://outlook.office365.com/powershell-liveid/";

                    // The user name, password, URL and connection info are passed on, and
                    // dtgetcache is read once this call returns.
                    GetMobileDevicesUsers(UserName, Password, url, connectionInfo);
                    // Set after the fetch so the reuse prompt below is skipped.
                    RefreshMobileDeviceUsers = true;
                }

                // This is the same prompt as for admin roles. No clears the cache and reloads
                // through a recursive call; Yes keeps the rows and stops further prompts.
                if (!RefreshMobileDeviceUsers)
                {
                    if (MessageBox.Show("Do you want to load users from local database?", "Mobile Device Access", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    {
                        dtgetcache.Clear();
                        GenerateMDList();
                    }
                    else
                    {
                        RefreshMobileDeviceUsers = true;
                    }
                }

                // However the cache was filled, the view is rebuilt from dtgetcache here.
                if (dtgetcache.Rows.Count > 0)
                {
                    List<ListviewCol> attributes = new List<ListviewCol>();

                    List<string> adupns = new List<string>();
                    foreach (DataRow eachrow in dtgetcache.Rows)
                    {
                        try
                        {
                            ListviewCol lstatt = new ListviewCol();
                            lstatt.MBItem = false;
                            lstatt.MBName = eachrow[0].ToString();
                            lstatt.MBEmailAddress = eachrow[1].ToString();
                            lstatt.Tag = lstatt.MBEmailAddress;
                            // Only columns 0 and 1 are read for mobile device rows, so the
                            // distinguished name is left empty.
                            lstatt.MBDistingName = "";
                            lstatt.MBAlias = "";
                            lstatt.MBIdentity = "";
                            lstatt.MBType = "";
                            lstatt.MBColor = "No";
                            if (!adupns.Contains(lstatt.MBEmailAddress))
                            {
                                adupns.Add(lstatt.MBEmailAddress);
                                this.Dispatcher.Invoke(() => attributes.Add(lstatt));
                            }
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateUsersForMobileDevices()", ex.Message);
                        }
                    }
                    // The binding is replaced, so entries shown before are dropped from the view.
                    this.Dispatcher.Invoke(() => { lvwSelectedUsers.ItemsSource = attributes; });
                    this.Dispatcher.Invoke(() =>
                    {
                        btnNext.IsEnabled = true;
                        chkSelectAll.IsEnabled = true;
                        lblSelectionCount.Visibility = Visibility.Visible;
                        progressBar.Visibility = Visibility.Hidden;
                        lblSelectionCount.Content = string.Format("{0} selected of {1}.", TrafficUserCollection.Count.ToString(), lvwSelectedUsers.Items.Count.ToString());
                    });

                }
                else
                {
                    // No rows after the fetch or the prompt shows the no-data label.
                    this.Dispatcher.Invoke(() =>
                    {
                        lblNoDataFound.Visibility = System.Windows.Visibility.Visible;
                    });
                }
            }
            catch (Exception ex)
            {
                // Any error from the fetch or the list build is logged here.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateUsersForMobileDevices()", ex.Message);
            }
        }
        #endregion
    }
}

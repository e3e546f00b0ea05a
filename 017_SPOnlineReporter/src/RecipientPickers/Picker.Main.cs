/*
 * Loads administrator-role users and distribution groups into local cache tables and shows the
 * role users in the picker's list. GenerateAdminRoleData is the entry point for roles. When the
 * aus table is empty, it pages through privileged roles at the REST endpoint in AzureResourceUrl.
 * EnumerateAdminRoleMembers then pages each role's assignments into the shared avc dictionary, and
 * GetAdminRoleMembers looks up each user, writes rows to the table named in owp0eZ and reloads aus
 * from it. GenerateGroupData lists groups through a PowerShell runspace into a second cache table;
 * both writers choose SQL Server, OLE DB or SQLite by the runtime type of the shared connection
 * aur.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net.Http;
using System.Security;
using System.Text;
using System.Windows;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Pelvera.Office.Application.Logging;
using System.Web;
using MailSuite.Support.GraphProperties;
using ListviewCol = IxneVio.ListviewCol;

namespace SPOnlineReporter.RecipientPickers
{
    public partial class UserPickerMain : Window
    {
        /// <summary>
        /// Fills the admin-role list view from aus, the cached table of role users. When aus is
        /// empty it fetches every privileged role page by page and builds an id-to-name map. It
        /// hands that map to EnumerateAdminRoleMembers, which refills aus through
        /// GetAdminRoleMembers, and then sets RefreshAdminRoleUsers so the rows are shown without a
        /// prompt. Every exception is logged to ErrorLogWriter and swallowed, so nothing is thrown
        /// back to the caller.
        /// </summary>
        private void GenerateAdminRoleData()
        {
            try
            {
                // Downloading happens only when aus has no rows; a non-empty aus goes straight to
                // the reload prompt or to the display.
                if (aus.Rows.Count == 0)
                {
                    var _Json = new RootObject();
                    String tempJson = String.Empty;

                    JObject OutPut = null;
                    // Dispatcher.Invoke runs the control changes on the window's dispatcher
                    // thread, which keeps them valid when this method runs on a worker thread.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        ZGlIo.Visibility = Visibility.Collapsed;
                        avo.Visibility = Visibility.Visible;
                        avo.IsIndeterminate = true;
                        avp.Visibility = Visibility.Visible;
                        avp.Content = "Loading admin role users...";
                    }));

                    SecureString password = new SecureString();
                    foreach (char c in Password)
                        password.AppendChar(c);

                    Dictionary<string, string> AdminRoleDic = new Dictionary<string, string>();
                    List<JToken> roleTokens = new List<JToken>();


                    // One token and one HttpClient serve every page of the role listing.
                    var tt = MailSuite.Support.Common.GetAuthResult();
                    HttpClient httpClient = new HttpClient();
                    httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + tt);

                    // The first request goes to the role collection. Each later request uses the
                    // nextPage link that RootObject deserializes from the previous response, and
                    // the loop ends once that link is null or empty.
                    string next = MailSuite.Support.Valuestore.AzureResourceUrl + "/beta/privilegedroles";
                    do
                    {
                        if (!string.IsNullOrEmpty(_Json.nextPage))
                            next = _Json.nextPage;

                        // Result blocks the calling thread until the whole response body has
                        // arrived. HtmlDecode turns HTML entities such as &amp; back into
                        // characters before the JSON is parsed.
                        HttpResponseMessage msg = httpClient.GetAsync(next, HttpCompletionOption.ResponseContentRead).Result;
                        String tests = HttpUtility.HtmlDecode(msg.Content.ReadAsStringAsync().Result);

                        try
                        {
                            // A failed status is only logged. The body is still parsed below, so
                            // an error payload without a "value" array throws there and ends in
                            // the outer catch.
                            if (!msg.IsSuccessStatusCode)
                            {
                                ErrorLogWriter _stErrorLog = ErrorLogWriter.ActiveErrorLogWriter;
                                _stErrorLog.WriteToLog(ModuleName, "EnumerateAdminRole", msg.ReasonPhrase);
                                _stErrorLog.WriteToLog(ModuleName, "EnumerateAdminRole", tests);
                            }
                        }
                        catch
                        {

                        }
                        // The body is parsed as returned, so JSON escapes are kept. The text is
                        // then round-tripped through JsonConvert and parsed again as a JObject.
                        // Each page's roles are kept in roleTokens and its link in _Json.
                        tempJson = JsonConvert.DeserializeObject(tests).ToString();
                        OutPut = JObject.Parse(tempJson);
                        _Json = JsonConvert.DeserializeObject<RootObject>(tempJson);
                        roleTokens.AddRange(OutPut["value"]);

                    } while (!string.IsNullOrEmpty(_Json.nextPage));
                    // A missing "value" member on any page makes the paging loop throw. That is caught by the
                    // method-level handler, so no role members are loaded and the empty-list
                    // indicator is not shown either.
                    foreach (JToken token in roleTokens)
                    {
                        try
                        {
                            // A token missing id or name throws here and is only logged, so that
                            // role is skipped. A repeated id makes Dictionary.Add throw, so the
                            // first name seen for an id is kept.
                            String id = token["id"].ToString();
                            String name = token["name"].ToString();
                            AdminRoleDic.Add(id, name);
                        }
                        catch (Exception ex)
                        {
                            ErrorLogWriter _stErrorLog = ErrorLogWriter.ActiveErrorLogWriter;
                            _stErrorLog.WriteToLog(ModuleName, "GenerateAdminRoleData()", ex.Message);
                        }

                    }
                    // Through EnumerateAdminRoleMembers this ends in GetAdminRoleMembers, which
                    // replaces aus with rows read back from the cache table. The flag set next
                    // records that aus was just refreshed.
                    EnumerateAdminRoleMembers(AdminRoleDic);
                    RefreshAdminRoleUsers = true;
                }

                // The flag is false here only when aus already held rows on entry and has not been
                // refreshed; the user then picks between those cached rows and a fresh download.
                if (!RefreshAdminRoleUsers)
                {
                    if (System.Windows.MessageBox.Show("Do you want to load users from local database?", "Admin Role Users", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    {
                        // Clearing aus makes the recursive call take the download branch. When the
                        // recursive call returns, this call continues and builds the list once
                        // more from the same refreshed aus.
                        aus.Clear();
                        GenerateAdminRoleData();
                    }
                    else
                        RefreshAdminRoleUsers = true;
                }
                // Each aus row is read by position: column 0 as the name, 1 as the e-mail address
                // and 2 as the distinguished name. The remaining list fields get fixed blank
                // values, and each item starts unchecked.
                if (aus.Rows.Count > 0)
                {
                    List<ListviewCol> Listviewcollection = new List<ListviewCol>();
                    List<string> CheckDuplicateEMail = new List<string>();
                    foreach (DataRow _dr in aus.Rows)
                    {
                        try
                        {
                            ListviewCol _ListviewCol = new ListviewCol();
                            _ListviewCol.lstItem = false;
                            _ListviewCol.lstName = _dr[0].ToString();
                            _ListviewCol.lstEmailAddr = _dr[1].ToString();
                            _ListviewCol.lstDistName = _dr[2].ToString();
                            _ListviewCol.lstAlias = "";
                            _ListviewCol.lstIdentity = "";
                            _ListviewCol.lstAccountType = "";
                            _ListviewCol.lstColor = "No";


                            if (!CheckDuplicateEMail.Contains(_ListviewCol.lstEmailAddr))
                            {
                                CheckDuplicateEMail.Add(_ListviewCol.lstEmailAddr);
                                Dispatcher.Invoke(new Action(() => { Listviewcollection.Add(_ListviewCol); }));
                            }

                        }

                        catch (Exception ex)
                        {
                            ErrorLogWriter _stErrorLog = ErrorLogWriter.ActiveErrorLogWriter;
                            _stErrorLog.WriteToLog(ModuleName, "GenerateAdminRoleData()", ex.Message);
                        }
                    }
                    // ItemsSource is set once, after all rows are built, so the view binds to the
                    // finished collection.
                    Dispatcher.Invoke(new Action(() => { FptNH.ItemsSource = Listviewcollection; }));
                    Dispatcher.Invoke(new Action(() =>
                    {
                        ff2ZC.IsEnabled = true;
                        NmbxF.IsEnabled = true;
                        k3hrq.Visibility = Visibility.Visible;
                        ZGlIo.Visibility = Visibility.Visible;
                        avo.Visibility = Visibility.Hidden;
                        // The selected count comes from UserCollection, which is not changed here;
                        // the found count comes from the items now bound to FptNH.
                        ZGlIo.Content = string.Format("{0} user(s) selected.", UserCollection.Count);
                        k3hrq.Content = FptNH.Items.Count + " user(s) found.";
                    }));
                }
                else
                {
                    // Reached when aus is still empty after any download, for example when no role
                    // has assignments or when UseMFA is true, since GetAdminRoleMembers writes
                    // nothing in that case.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        avm.Visibility = Visibility.Visible;
                    }));
                }

            }
            catch (Exception ex)
            {
                ErrorLogWriter _stErrorLog = ErrorLogWriter.ActiveErrorLogWriter;
                _stErrorLog.WriteToLog(ModuleName, "GenerateAdminRoleData()", ex.Message);
            }
        }

        /// <summary>
        /// Reads every assignment page at privilegedroles/{id}/assignments for each role id in the
        /// map and records each user id with its role id in the avc field. avc is not cleared here,
        /// so entries from earlier calls remain. A user assigned to several roles keeps the first
        /// role id stored. A role whose request or parsing fails is logged and skipped, and the
        /// remaining roles are still read before GetAdminRoleMembers is called.
        /// </summary>
        private void EnumerateAdminRoleMembers(Dictionary<string, string> AdminRoleIdDic)
        {
            List<String> UserIdList = new List<string>();
            String tempJson = String.Empty;

            JObject OutPut = null;

            foreach (String id in AdminRoleIdDic.Keys)
            {
                try
                {
                    // Each role gets its own freshly fetched token and HttpClient.
                    var tt = MailSuite.Support.Common.GetAuthResult();
                    HttpClient httpClient = new HttpClient();
                    httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + tt);


                    string next = string.Format(MailSuite.Support.Valuestore.AzureResourceUrl + "/beta/privilegedroles/{0}/assignments", id);

                    // _Json is recreated for each role, so a nextPage left over from a role that
                    // failed mid-paging cannot be followed for the next role.
                    RootObject _Json = new RootObject();
                    do
                    {
                        if (!string.IsNullOrEmpty(_Json.nextPage))
                            next = _Json.nextPage;

                        HttpResponseMessage msg = httpClient.GetAsync(next, HttpCompletionOption.ResponseContentRead).Result;
                        String tests = HttpUtility.HtmlDecode(msg.Content.ReadAsStringAsync().Result);


                        try
                        {
                            if (!msg.IsSuccessStatusCode)
                            {
                                ErrorLogWriter _stErrorLog = ErrorLogWriter.ActiveErrorLogWriter;
                                _stErrorLog.WriteToLog(ModuleName, "EnumerateAdminRole", msg.ReasonPhrase);
                                _stErrorLog.WriteToLog(ModuleName, "EnumerateAdminRole", tests);
                            }
                        }
                        catch
                        {

                        }
                        tempJson = JsonConvert.DeserializeObject(tests).ToString();
                        OutPut = JObject.Parse(tempJson);
                        _Json = JsonConvert.DeserializeObject<RootObject>(tempJson);


                        // Role names, not user ids, are copied into UserIdList, and only once.
                        // After the first copy both counts are equal, so later pages and roles add
                        // nothing. For example, three roles put three names in the list on the
                        // first page read.
                        if (AdminRoleIdDic.Values.Count > UserIdList.Count)
                        {
                            foreach (String siteName in AdminRoleIdDic.Values)
                            {
                                UserIdList.Add(siteName);
                            }
                        }

                        // If a page has no "value" member, this loop throws, and the per-role
                        // handler logs it and ends that role's paging.
                        foreach (JToken token in OutPut["value"])
                        {

                            try
                            {
                                String userId = token["userId"].ToString();
                                String roleId = token["roleId"].ToString();
                                // Only the first role id recorded for a user is kept; later
                                // assignments of the same user are ignored.
                                if (!avc.ContainsKey(userId))
                                {
                                    avc.Add(userId, roleId);
                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorLogWriter _stErrorLog = ErrorLogWriter.ActiveErrorLogWriter;
                                _stErrorLog.WriteToLog(ModuleName, "GetSpecificIdValue()", ex.Message);
                            }
                        }

                    } while (!string.IsNullOrEmpty(_Json.nextPage));

                }
                catch (Exception ex)
                {
                    ErrorLogWriter _stErrorLog = ErrorLogWriter.ActiveErrorLogWriter;
                    _stErrorLog.WriteToLog(ModuleName, "GetSpecificIdValue()", ex.Message);
                }
            }

            // GetAdminRoleMembers only checks whether UserIdList has any entries; its contents are
            // not read there.
            GetAdminRoleMembers(avc, UserIdList);
        }

        /// <summary>
        /// Looks up each collected user id and builds one row per user in a local table. It writes
        /// those rows to the "Cache_Admin1_RoleMembers" table through whichever database aur
        /// connects to, then reloads aus from that table. Lookups run only when UseMFA is false.
        /// Otherwise no rows are built, aus keeps its previous contents, and only the last-run time
        /// is updated. The start time taken on entry stamps every row and becomes kqIef.
        /// </summary>
        private void GetAdminRoleMembers(Dictionary<string, string> UserCollectionDic, List<String> AdminRoleIdColleciton)
        {
            try
            {
                DateTime startTime = DateTime.Now;
                // owp0eZ is a shared field that GenerateGroupData sets to another table name, so
                // this assignment must come before the writes below.
                owp0eZ = "Cache_Admin1_RoleMembers";

                String tempJson = String.Empty;

                JObject OutPut = null;
                // These values are declared outside the user loop. They are reset for each user,
                // so a profile lacking displayName or userPrincipalName leaves that value empty.
                String emailaddress = string.Empty;
                String upn = string.Empty;
                String roleName = string.Empty;

                // Only Display Name, E-mail Address, Role Name, Session Index and Current Date get
                // values. Distinguished Name and Role Member Type stay DBNull and are written as
                // nulls.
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

                    // With UseMFA true the whole lookup is skipped and dt stays empty, which leads
                    // to the branch that only records the time.
                    if (MailSuite.Support.Valuestore.UseMFA == false)
                    {
                        foreach (String keys in UserCollectionDic.Keys)
                        {

                            try
                            {
                                // Each user lookup fetches its own token and builds a new
                                // HttpClient.
                                var tt = MailSuite.Support.Common.GetAuthResult();
                                HttpClient httpClient = new HttpClient();
                                httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + tt);


                                // The collected user id becomes the path segment of a single-user
                                // request, so each request returns one user object, not a list
                                // page.
                                string next = string.Format(MailSuite.Support.Valuestore.AzureResourceUrl + "/v1.0/users/{0}", keys);

                                RootObject self_Json = new RootObject();
                                do
                                {
                                    if (!string.IsNullOrEmpty(self_Json.nextPage))
                                        next = self_Json.nextPage;

                                    HttpResponseMessage msg = httpClient.GetAsync(next, HttpCompletionOption.ResponseContentRead).Result;
                                    String tests = HttpUtility.HtmlDecode(msg.Content.ReadAsStringAsync().Result);

                                    try
                                    {
                                        if (!msg.IsSuccessStatusCode)
                                        {
                                            ErrorLogWriter _stErrorLog = ErrorLogWriter.ActiveErrorLogWriter;
                                            _stErrorLog.WriteToLog(ModuleName, "EnumerateAdminRole", msg.ReasonPhrase);
                                            _stErrorLog.WriteToLog(ModuleName, "EnumerateAdminRole", tests);
                                        }
                                    }
                                    catch
                                    {

                                    }
                                    // In a do-while, continue jumps to the while test, so a failed
                                    // lookup adds no row for that user. self_Json is never
                                    // reassigned inside this loop, so the test reads the nextPage
                                    // it was constructed with.
                                    if (!msg.IsSuccessStatusCode)
                                        continue;
                                    emailaddress = string.Empty;
                                    upn = string.Empty;
                                    tempJson = JsonConvert.DeserializeObject(tests).ToString();
                                    OutPut = JObject.Parse(tempJson);
                                    // The row is tagged with the role id the user was collected
                                    // under, as IxneVio.UserPickerMain does. If the list is empty,
                                    // roleName keeps its previous value, which starts empty.
                                    foreach (String ids in AdminRoleIdColleciton)
                                    {
                                        try
                                        {
                                            roleName = UserCollectionDic[keys];
                                            break;
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLogWriter _stErrorLog = ErrorLogWriter.ActiveErrorLogWriter;
                                            _stErrorLog.WriteToLog(ModuleName, "GenerateAdminRoleData()", ex.Message);
                                        }
                                    }

                                    // Only the top-level displayName and userPrincipalName members
                                    // are copied. For example,
                                    // {"displayName":"Ann","userPrincipalName":"ann@x"} gives
                                    // Display Name "Ann" and E-mail Address "ann@x".
                                    foreach (KeyValuePair<String, JToken> keyvalues in OutPut)
                                    {
                                        try
                                        {
                                            if (keyvalues.Key == "displayName")
                                            {
                                                emailaddress = keyvalues.Value.ToString();
                                            }
                                            if (keyvalues.Key == "userPrincipalName")
                                            {
                                                upn = keyvalues.Value.ToString();
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLogWriter _stErrorLog = ErrorLogWriter.ActiveErrorLogWriter;
                                            _stErrorLog.WriteToLog(ModuleName, "GenerateAdminRoleData()", ex.Message);
                                        }
                                    }
                                    DataRow _drDest = dt.NewRow();
                                    _drDest["Display Name"] = emailaddress;
                                    _drDest["E-mail Address"] = upn;
                                    _drDest["Role Name"] = roleName;
                                    // Session Index is one more than MHpLPZ. Current Date is the
                                    // same invariant-format start time for every row of this run,
                                    // passed through GetValueFormat as a System.DateTime value.
                                    _drDest["Session Index"] = MHpLPZ + 1;
                                    _drDest["Current Date"] = GetValueFormat(startTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");

                                    dt.Rows.Add(_drDest);
                                    // AcceptChanges marks each row unchanged right after it is
                                    // added.
                                    dt.AcceptChanges();
                                } while (!string.IsNullOrEmpty(self_Json.nextPage));
                            }

                            catch (Exception ex)
                            {
                                ErrorLogWriter _stErrorLog = ErrorLogWriter.ActiveErrorLogWriter;
                                _stErrorLog.WriteToLog(ModuleName, "GenerateAdminRoleData()", ex.Message);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLogWriter _stErrorLog = ErrorLogWriter.ActiveErrorLogWriter;
                    _stErrorLog.WriteToLog(ModuleName, "GetAdminRoleMembers", ex.Message);
                }


                // The writer is chosen from the lowercased string form of aur. Text containing
                // "sqlconnection" selects SQL Server and "oledbconnection" selects OLE DB.
                // Anything else is cast to SQLiteConnection, and a different type throws there and
                // is logged by the outer handler.
                if (dt.Rows.Count > 0)
                {
                    if (aur.ToString().ToLower().Contains("sqlconnection"))
                    {
                        var connection = (SqlConnection)aur;
                        try
                        {
                            // Open throws if the connection is already open; swallowing that lets
                            // a connection left open by an earlier call be reused.
                            connection.Open();
                        }
                        catch
                        {

                        }
                        // With no column mappings, SqlBulkCopy matches columns by position, so the
                        // cache table's columns must follow dt's seven in order. BulkCopyTimeout 0
                        // removes the time limit, and rows go in batches of 100.
                        using (SqlBulkCopy bulkCopy = new SqlBulkCopy(connection))
                        {
                            bulkCopy.BatchSize = 100;
                            bulkCopy.BulkCopyTimeout = 0;
                            bulkCopy.DestinationTableName = owp0eZ;
                            bulkCopy.WriteToServer(dt);
                        }

                        // For SQL Server the name is passed already bracketed with the dbo schema,
                        // while the other branches pass the bare table name.
                        aus = GetRecords(string.Format("[dbo].[{0}]", owp0eZ), connection, "");
                    }
                    else if (aur.ToString().ToLower().Contains("oledbconnection"))
                    {
                        var connection = (OleDbConnection)aur;
                        try
                        {
                            connection.Open();
                        }
                        catch
                        {

                        }

                        // Each row gets its own OLE DB command and no transaction, so a failing
                        // row is logged and skipped while the rest are still inserted.
                        foreach (DataRow dr in dt.Rows)
                        {
                            try
                            {
                                StringBuilder sbInsertSQL = new StringBuilder();
                                sbInsertSQL.Append(string.Format("INSERT INTO [{0}] ", owp0eZ));
                                sbInsertSQL.Append("(");
                                foreach (DataColumn dc in dt.Columns)
                                {
                                    try
                                    {
                                        sbInsertSQL.Append(string.Format("[{0}], ", dc.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLogWriter _stErrorLog = ErrorLogWriter.ActiveErrorLogWriter;
                                        _stErrorLog.WriteToLog(ModuleName, "GetAdminRoleMembers", ex.Message);
                                    }

                                }
                                // Remove deletes only the comma of the trailing ", ", so the list
                                // ends "[Current Date] )"; the leftover space is still valid SQL.
                                sbInsertSQL.Remove(sbInsertSQL.Length - 2, 1);
                                sbInsertSQL.Append(")");

                                sbInsertSQL.Append(" VALUES (");
                                List<object> insertValues = new List<object>();
                                foreach (DataColumn dc in dt.Columns)
                                {
                                    var currentVal = dr[dc.ColumnName].ToString();
                                    // Every value is sent as text. Empty strings, including DBNull
                                    // cells whose ToString is empty, become DBNull and are stored
                                    // as nulls.
                                    if (currentVal == "")
                                    {
                                        currentVal = null;
                                    }
                                    sbInsertSQL.Append("?, ");
                                    insertValues.Add((object)currentVal ?? DBNull.Value);
                                }
                                sbInsertSQL.Remove(sbInsertSQL.Length - 2, 1);
                                var a = sbInsertSQL.Append(")").ToString();
                                // These replacements collapse doubled brackets, which appear when
                                // owp0eZ or a column name already carries its own brackets; for
                                // example, "[[Cache]]" becomes "[Cache]".
                                if (a.ToLower().Contains("[["))
                                {
                                    a = a.Replace("[[", "[");
                                }
                                if (a.ToLower().Contains("]]"))
                                {
                                    a = a.Replace("]]", "]");
                                }
                                OleDbCommand command = new OleDbCommand(a, connection);
                                // OLE DB binds "?" markers by position, so values must be added in
                                // the same column order used to build the statement.
                                foreach (object insertValue in insertValues)
                                {
                                    command.Parameters.AddWithValue("?", insertValue);
                                }
                                command.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                ErrorLogWriter _stErrorLog = ErrorLogWriter.ActiveErrorLogWriter;
                                _stErrorLog.WriteToLog(ModuleName, "GetAdminRoleMembers", ex.Message);
                            }
                        }
                        // The OLE DB and SQLite branches reload aus through table readers that
                        // take the bare name held in owp0eZ.
                        aus = GetRecordsFromTable(owp0eZ, connection, "");
                    }
                    else
                    {
                        var connection = (SQLiteConnection)aur;

                        try
                        {
                            connection.Open();
                        }
                        catch
                        {

                        }

                        // All SQLite inserts share one transaction and one reused command and are
                        // committed together after the loop. A failing row is logged, and the rest
                        // still commit.
                        var insertTransaction = connection.BeginTransaction();
                        var insertCommand = connection.CreateCommand();
                        foreach (DataRow dr in dt.Rows)
                        {
                            try
                            {
                                StringBuilder sbInsertSQL = new StringBuilder();
                                sbInsertSQL.Append(string.Format("INSERT INTO [{0}] ", owp0eZ));
                                sbInsertSQL.Append("(");
                                foreach (DataColumn dc in dt.Columns)
                                {
                                    try
                                    {
                                        sbInsertSQL.Append(string.Format("[{0}], ", dc.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLogWriter _stErrorLog = ErrorLogWriter.ActiveErrorLogWriter;
                                        _stErrorLog.WriteToLog(ModuleName, "GetAdminRoleMembers", ex.Message);
                                    }

                                }
                                sbInsertSQL.Remove(sbInsertSQL.Length - 2, 1);
                                sbInsertSQL.Append(")");

                                sbInsertSQL.Append(" VALUES (");
                                // Clearing the parameters lets one command serve every row. Names
                                // run from @p0 to @p6 in column order; for example, Role Name is
                                // @p3.
                                insertCommand.Parameters.Clear();
                                int paramIndex = 0;
                                foreach (DataColumn dc in dt.Columns)
                                {
                                    var currentVal = dr[dc.ColumnName].ToString();
                                    if (currentVal == "")
                                    {
                                        currentVal = null;
                                    }
                                    string paramName = "@p" + paramIndex++;
                                    sbInsertSQL.Append(string.Format("{0}, ", paramName));
                                    insertCommand.Parameters.AddWithValue(paramName, (object)currentVal ?? DBNull.Value);
                                }
                                sbInsertSQL.Remove(sbInsertSQL.Length - 2, 1);
                                var a = sbInsertSQL.Append(")").ToString();
                                if (a.ToLower().Contains("[["))
                                {
                                    a = a.Replace("[[", "[");
                                }
                                if (a.ToLower().Contains("]]"))
                                {
                                    a = a.Replace("]]", "]");
                                }
                                insertCommand.CommandText = a;
                                insertCommand.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                ErrorLogWriter _stErrorLog = ErrorLogWriter.ActiveErrorLogWriter;
                                _stErrorLog.WriteToLog(ModuleName, "GetAdminRoleMembers", ex.Message);
                            }
                        }
                        insertTransaction.Commit();
                        insertCommand.Dispose();

                        aus = GetRecordsFromTableSQLite(owp0eZ, connection, "");
                    }
                    // kqIef and the label are set in both branches, so the shown last-run time
                    // updates even when nothing was written.
                    kqIef = startTime;
                    Dispatcher.Invoke(new Action(() =>
                    {
                        MYQIOZ.Content = kqIef.ToString();
                    }));
                }
                else
                {
                    kqIef = startTime;
                    Dispatcher.Invoke(new Action(() =>
                    {
                        MYQIOZ.Content = kqIef.ToString();
                    }));
                }

            }
            catch (Exception ex)
            {
                ErrorLogWriter _stErrorLog = ErrorLogWriter.ActiveErrorLogWriter;
                _stErrorLog.WriteToLog(ModuleName, "GetAdminRoleMembers", ex.Message);
            }
        }

        /// <summary>
        /// Lists distribution groups with Get-DistributionGroup -ResultSize unlimited on the
        /// supplied runspace and adds one row per group to UserTable. It writes those rows to the
        /// "Cache_Groups" table through the same three database paths as GetAdminRoleMembers.
        /// Unlike the admin path, aus is not reloaded afterwards. kqIef changes only when at least
        /// one group was found.
        /// </summary>
        private void GenerateGroupData(String userName, String password, String RootDir, WSManConnectionInfo connectionInfo, ref DataTable UserTable, Runspace _Runspace)
        {
            try
            {
                DateTime startTime = DateTime.Now;
                PowerShell ps = null;
                Dispatcher.Invoke(new Action(() =>
                {
                    avo.Visibility = Visibility.Visible;
                    avo.IsIndeterminate = true;
                }));
                // UserTable is passed by ref, so this new twelve-column table replaces the
                // caller's table even if the group lookup later fails.
                UserTable = new DataTable();
                UserTable.Columns.Add("Display Name");
                UserTable.Columns.Add("E-mail Address");
                UserTable.Columns.Add("Distinguished Name");
                UserTable.Columns.Add("Alias");
                UserTable.Columns.Add("Identity");
                UserTable.Columns.Add("ObjectType");
                UserTable.Columns.Add("Recipient Type");
                UserTable.Columns.Add("Created Date");
                UserTable.Columns.Add("Modified Date");
                UserTable.Columns.Add("Session Index");
                UserTable.Columns.Add("Current Date");
                UserTable.Columns.Add("Context Login");
                try
                {
                    try
                    {
                        ps = PowerShell.Create().AddCommand("Get-DistributionGroup");
                        ps.AddParameter("-ResultSize", "unlimited");
                        // The command runs in the runspace the caller passed in, so it uses that
                        // existing session.
                        ps.Runspace = _Runspace;
                        Collection<PSObject> groupInfo = ps.Invoke();


                        if (groupInfo != null && groupInfo.Count > 0)
                        {
                            foreach (PSObject obj in groupInfo)
                            {
                                DataRow _drDest = UserTable.NewRow();
                                // PowerShell property lookup by name ignores case, which is why
                                // "primarysmtpaddress" matches. A missing property or null value
                                // throws here, and the catch below stops the remaining groups
                                // while rows already added stay.
                                _drDest["Display Name"] = ((PSMemberInfo)obj.Properties["DisplayName"]).Value.ToString();
                                _drDest["E-mail Address"] = ((PSMemberInfo)obj.Properties["primarysmtpaddress"]).Value.ToString();
                                _drDest["Distinguished Name"] = ((PSMemberInfo)obj.Properties["DistinguishedName"]).Value.ToString();
                                _drDest["Alias"] = ((PSMemberInfo)obj.Properties["Alias"]).Value.ToString();
                                _drDest["Identity"] = ((PSMemberInfo)obj.Properties["Identity"]).Value.ToString();
                                _drDest["ObjectType"] = "group";
                                _drDest["Recipient Type"] = ((PSMemberInfo)obj.Properties["RecipientType"]).Value.ToString();
                                // The dates are stored as the objects PowerShell returns, not as
                                // text; the OLE DB and SQLite paths later turn them into strings
                                // with ToString.
                                _drDest["Created Date"] = ((PSMemberInfo)obj.Properties["WhenCreated"]).Value;
                                _drDest["Modified Date"] = ((PSMemberInfo)obj.Properties["WhenChanged"]).Value;
                                _drDest["Session Index"] = MHpLPZ + 1;
                                _drDest["Current Date"] = GetValueFormat(startTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                _drDest["Context Login"] = System.Environment.UserDomainName + "\\" + System.Environment.UserName;
                                UserTable.Rows.Add(_drDest);
                                UserTable.AcceptChanges();

                                // GetGroupMembers runs for each group while the runspace is still
                                // open; the runspace is disposed only in the finally block below.
                                GetGroupMembers(((PSMemberInfo)obj.Properties["Identity"]).Value.ToString(), RootDir, connectionInfo, _Runspace);
                            }
                        }


                    }
                    catch (Exception ex)
                    {
                        ErrorLogWriter _stErrorLog = ErrorLogWriter.ActiveErrorLogWriter;
                        _stErrorLog.WriteToLog(ModuleName, "GetGroups", ex.Message);
                    }
                }
                finally
                {
                    // The runspace is disposed only when UseMFA is false; with MFA on, the
                    // caller's runspace stays usable after this call. Setting the parameter to
                    // null affects only this method's copy.
                    if (MailSuite.Support.Valuestore.UseMFA == false)
                    {
                        _Runspace.Dispose();
                        _Runspace.Close();
                        _Runspace = null;
                    }

                    ps.Dispose();
                    ps = null;
                }

                if (UserTable.Rows.Count > 0)
                {
                    // owp0eZ is switched to the group table here, and it still holds that name
                    // when GetAdminRoleMembers next assigns it.
                    owp0eZ = "Cache_Groups";
                    if (aur.ToString().ToLower().Contains("sqlconnection"))
                    {
                        var connection = (SqlConnection)aur;
                        try
                        {
                            connection.Open();
                        }
                        catch
                        {

                        }
                        // With no column mappings, columns are matched by position, so the
                        // "Cache_Groups" table must follow UserTable's twelve columns in order.
                        using (SqlBulkCopy bulkCopy = new SqlBulkCopy(connection))
                        {
                            bulkCopy.BatchSize = 100;
                            bulkCopy.BulkCopyTimeout = 0;
                            bulkCopy.DestinationTableName = owp0eZ;
                            bulkCopy.WriteToServer(UserTable);
                        }
                    }
                    else if (aur.ToString().ToLower().Contains("oledbconnection"))
                    {
                        var connection = (OleDbConnection)aur;
                        try
                        {
                            connection.Open();
                        }
                        catch
                        {

                        }
                        // As in the admin path, each OLE DB row is inserted by its own command
                        // with positional "?" markers, and a failing row is logged and skipped.
                        foreach (DataRow dr in UserTable.Rows)
                        {
                            try
                            {
                                StringBuilder sbInsertSQL = new StringBuilder();
                                sbInsertSQL.Append(string.Format("INSERT INTO [{0}] ", owp0eZ));
                                sbInsertSQL.Append("(");
                                foreach (DataColumn dc in UserTable.Columns)
                                {
                                    try
                                    {
                                        sbInsertSQL.Append(string.Format("[{0}], ", dc.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLogWriter _stErrorLog = ErrorLogWriter.ActiveErrorLogWriter;
                                        _stErrorLog.WriteToLog(ModuleName, "GetGroups", ex.Message);
                                    }
                                }

                                sbInsertSQL.Remove(sbInsertSQL.Length - 2, 1);
                                sbInsertSQL.Append(")");

                                sbInsertSQL.Append(" VALUES (");
                                List<object> insertValues = new List<object>();
                                foreach (DataColumn dc in UserTable.Columns)
                                {
                                    var currentVal = dr[dc.ColumnName].ToString();
                                    if (currentVal == "")
                                    {
                                        currentVal = null;
                                    }
                                    sbInsertSQL.Append("?, ");
                                    insertValues.Add((object)currentVal ?? DBNull.Value);
                                }
                                sbInsertSQL.Remove(sbInsertSQL.Length - 2, 1);
                                var a = sbInsertSQL.Append(")").ToString();
                                if (a.ToLower().Contains("[["))
                                {
                                    a = a.Replace("[[", "[");
                                }
                                if (a.ToLower().Contains("]]"))
                                {
                                    a = a.Replace("]]", "]");
                                }
                                OleDbCommand command = new OleDbCommand(a, connection);
                                foreach (object insertValue in insertValues)
                                {
                                    command.Parameters.AddWithValue("?", insertValue);
                                }
                                command.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                ErrorLogWriter _stErrorLog = ErrorLogWriter.ActiveErrorLogWriter;
                                _stErrorLog.WriteToLog(ModuleName, "GetGroups", ex.Message);
                            }
                        }
                    }
                    else
                    {
                        var connection = (SQLiteConnection)aur;
                        try
                        {
                            connection.Open();
                        }
                        catch
                        {

                        }
                        // The SQLite group path builds a new command for each row and uses no
                        // transaction, so every insert commits on its own.
                        foreach (DataRow dr in UserTable.Rows)
                        {
                            try
                            {
                                StringBuilder sbInsertSQL = new StringBuilder();
                                sbInsertSQL.Append(string.Format("INSERT INTO [{0}] ", owp0eZ));
                                sbInsertSQL.Append("(");
                                foreach (DataColumn dc in UserTable.Columns)
                                {
                                    try
                                    {
                                        sbInsertSQL.Append(string.Format("[{0}], ", dc.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLogWriter _stErrorLog = ErrorLogWriter.ActiveErrorLogWriter;
                                        _stErrorLog.WriteToLog(ModuleName, "GetGroups", ex.Message);
                                    }
                                }
                                sbInsertSQL.Remove(sbInsertSQL.Length - 2, 1);
                                sbInsertSQL.Append(")");
                                sbInsertSQL.Append(" VALUES (");
                                List<object> insertValues = new List<object>();
                                foreach (DataColumn dc in UserTable.Columns)
                                {
                                    var currentVal = dr[dc.ColumnName].ToString();
                                    if (currentVal == "")
                                    {
                                        currentVal = null;
                                    }
                                    // Parameter names come from the count of values already added.
                                    // The first column gets @p0 because insertValues is empty, and
                                    // the twelfth gets @p11.
                                    sbInsertSQL.Append(string.Format("@p{0}, ", insertValues.Count));
                                    insertValues.Add((object)currentVal ?? DBNull.Value);
                                }
                                sbInsertSQL.Remove(sbInsertSQL.Length - 2, 1);
                                var a = sbInsertSQL.Append(")").ToString();
                                if (a.ToLower().Contains("[["))
                                {
                                    a = a.Replace("[[", "[");
                                }
                                if (a.ToLower().Contains("]]"))
                                {
                                    a = a.Replace("]]", "]");
                                }
                                SQLiteCommand command = new SQLiteCommand(a, connection);
                                for (int i = 0; i < insertValues.Count; i++)
                                {
                                    command.Parameters.AddWithValue("@p" + i, insertValues[i]);
                                }
                                command.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                ErrorLogWriter _stErrorLog = ErrorLogWriter.ActiveErrorLogWriter;
                                _stErrorLog.WriteToLog(ModuleName, "GetGroups", ex.Message);
                            }
                        }
                    }

                    // The last-run time is recorded only in this branch, so a run that finds no
                    // groups leaves the earlier time displayed.
                    kqIef = startTime;
                    Dispatcher.Invoke(new Action(() =>
                    {
                        MYQIOZ.Content = kqIef.ToString();
                    }));
                }
            }
            catch (Exception ex)
            {
                ErrorLogWriter _stErrorLog = ErrorLogWriter.ActiveErrorLogWriter;
                _stErrorLog.WriteToLog(ModuleName, "GetGroups", ex.Message);
            }
        }
    }
}

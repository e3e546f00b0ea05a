/*
 * Loads a tenant's administrative role members and its distribution groups into cache tables, and
 * fills the page's selection list from them. GenerateAdminRoleData downloads only when
 * recordsTable is empty and UseMFA is off. It lists privileged roles from the endpoints under
 * Valuestore.AzureResourceUrl. GetSpecificIdValue then gathers each role's assignments into the
 * shared roleswithusers dictionary, and GetAdminRoleMembers resolves each user, writes rows to
 * Cache_Admin1_RoleMembers and reloads recordsTable. GenerateAdminRoleData then turns recordsTable
 * into list items on the dispatcher thread. GetGroups separately reads distribution groups through
 * a PowerShell runspace into Cache_Groups. Both writers pick a SQL Server, OLE DB or SQLite path
 * from Connection's type text, and both set the tableName and dateCollectionTime fields.
 */
#region Using Directives
using Microsoft.Graph;
using MigratePermission;
using MailSuite.Support;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Pelvera.Office.Application.Logging;
using SPOnlineReporter;

using System.ComponentModel;
using Microsoft.SharePoint.Client;
using Microsoft.Online.SharePoint.TenantAdministration;
using System.Collections.ObjectModel;
using Pelvera.Office.Application.WindowsManagement;
using System.Net.Http;

using Microsoft.Azure.ActiveDirectory.GraphClient;


using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using Microsoft.Exchange.WebServices.Data;

using Newtonsoft.Json;
using System.Web;
using System.Net;
using MailArchiver;
using O365Planning.Common;
using Common = MailSuite.Support.Common;

using System.IO;
#endregion

namespace IxneVio
{
    public partial class PgUserConversation : Page
    {
        #region Generate Admin role data function

        /// <summary>
        /// Fills lvwSelectedConversation with admin role users. If recordsTable already has rows,
        /// they are shown without any web request. Otherwise the roles are downloaded first, and
        /// the download reloads recordsTable through GetSpecificIdValue and GetAdminRoleMembers.
        /// Each UI change goes through Dispatcher.Invoke, which waits until the dispatcher thread
        /// has run it, so the steps keep their order.
        /// </summary>
        private void GenerateAdminRoleData()
        {
            try
            {
                // The download runs only on an empty table, so a page that already holds cached
                // rows is shown as is; clearing recordsTable is what forces a new download.
                if (recordsTable.Rows.Count == 0)
                {
                   
                    // Unlike the assignment requests, nothing in this loop stores @odata.nextLink
                    // into rootObject.nextPage, so the loop condition only ever sees the value
                    // rootObject was created with.
                    MailSuite.Support.GraphProperties.RootObject rootObject = new MailSuite.Support.GraphProperties.RootObject();
                    Newtonsoft.Json.Linq.JObject jObject = null;
                    // Shows an indeterminate progress bar and a loading message before the
                    // requests start; both are hidden again at the end of this method or in its
                    // catch.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        Userprogrssbar.Visibility = Visibility.Visible;
                        Userprogrssbar.IsIndeterminate = true;
                        this.lblProgress.Visibility = Visibility.Visible;
                        lblProgress.Content = "Loading admin role users...";
                    }));
                    {
                        // items maps role id to role name and is handed to GetSpecificIdValue.
                        Dictionary<string, string> items = new Dictionary<string, string>();
                        // With UseMFA set, no request is made, so recordsTable stays empty and the
                        // method ends by showing lblNoobject.
                        if (!Valuestore.UseMFA)
                        {
                            // A token from Common.GetAuthResult is sent as a Bearer header; the
                            // assignment and user lookups fetch their own tokens the same way.
                            string access_Token1 = Common.GetAuthResult();
                            HttpClient httpClient1 = new HttpClient();
                            httpClient1.DefaultRequestHeaders.Add("Authorization", "Bearer " + access_Token1);
                            string url1 = Valuestore.AzureResourceUrl + "/beta/privilegedroles";
                            do
                            {
                                if (!string.IsNullOrEmpty(rootObject.nextPage))
                                {
                                    url1 = rootObject.nextPage;
                                }
                                // .Result makes the calling thread wait for the whole response,
                                // since ResponseContentRead is passed, so UI changes from here on
                                // have to go through Dispatcher.
                                var response = httpClient1.GetAsync(
    url1,
    HttpCompletionOption.ResponseContentRead).Result;
                                // The body is HTML-decoded before parsing, so entities such as
                                // &amp; in the JSON text become plain characters.
                                string resultContent = System.Web.HttpUtility.HtmlDecode(response.Content.ReadAsStringAsync().Result);
                                // Failures while logging are swallowed so they cannot stop the
                                // request loop.
                                try
                                {
                                    // A failed status is only logged, with reason phrase and body.
                                    // The body is still parsed below, so an error reply without a
                                    // value array makes the foreach throw into the outer catch.
                                    if (!response.IsSuccessStatusCode)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateAdminRole", response.ReasonPhrase);
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateAdminRole", resultContent);
                                    }
                                }
                                catch
                                {
                                }
                                // The body is deserialized as it is and re-parsed into a JObject,
                                // so escaped characters in the JSON keep their escapes. The
                                // JObject from the last request is the one read below.
                                jObject = Newtonsoft.Json.Linq.JObject.Parse(JsonConvert.DeserializeObject(resultContent).ToString());
                            }
                            while (!string.IsNullOrEmpty(rootObject.nextPage));


                            // Each entry's id and name become one role id to role name pair.
                            foreach (var result in jObject["value"])
                            {
                                try
                                {
                                    string id = result["id"].ToString();
                                    string displayName = result["name"].ToString();
                                    // A duplicate id makes Dictionary.Add throw, and the catch
                                    // logs it and keeps the first name. An entry missing id or
                                    // name throws on ToString and is skipped the same way.
                                    items.Add(id, displayName);
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateAdminRoleData()", ex.Message);
                                }
                            }


                            // When this returns, recordsTable has been reloaded from the cache
                            // table if any member rows were written.
                            GetSpecificIdValue(items); 
                        }

                       
                    }
                }
                // Checked again after the download because GetAdminRoleMembers may have replaced
                // recordsTable.
                if (recordsTable.Rows.Count > 0)
                {
                    List<ListviewCol> Listviewcollection = new List<ListviewCol>();
                    // litsName holds names already listed, so rows sharing a first-column value
                    // appear once, showing the second column of the first such row.
                    List<string> litsName = new List<string>();
                    foreach (DataRow dr in recordsTable.Rows)
                    {
                        try
                        {
                            // Only the first two columns of each row are used; the other list
                            // fields start empty, unchecked and with colour No.
                            bool lstItem = false;
                            string lstName = dr[0].ToString();
                            string lstEmailAddr = dr[1].ToString();
                            string lstDistName = "";
                            string lstAlias = "";
                            string lstIdentity = "";
                            string lstAccountType = "";
                            string lstColor = "No";
                            if (!litsName.Contains(lstName))
                            {
                                litsName.Add(lstName);
                                // The ListviewCol is built on the dispatcher thread. Because
                                // lstName and the other locals are declared inside the loop body,
                                // each lambda captures its own copies.
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    ListviewCol lstvwCol = new ListviewCol
                                    {
                                        Tag = lstName,
                                        MBItem = lstItem,
                                        MBName = lstName,
                                        MBEmailAddress = lstEmailAddr,
                                        MBDistingName = lstDistName,
                                        MBAlias = lstAlias,
                                        MBIdentity = lstIdentity,
                                        MBType = lstAccountType,
                                        MBColor = lstColor
                                    };
                                    Listviewcollection.Add(lstvwCol);
                                }));
                            }
                            
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateAdminRoleData()", ex.Message);
                        }
                    }
                   
                    // OrderBy is lazy, so the items are sorted by MBName when the ListView
                    // enumerates them.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        this.lvwSelectedConversation.ItemsSource = Listviewcollection.OrderBy(UserName => UserName.MBName);
                        ChkSelectAll.IsEnabled = true;
                    }));
                }
                else
                {
                    // No rows at all, whether from an empty cache, a failed download or UseMFA,
                    // shows the no-object label and leaves the list as it was.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        this.lblNoobject.Visibility = Visibility.Visible;
                    }));
                }
                Dispatcher.Invoke(new Action(() =>
                {
                    this.lblProgress.Visibility = Visibility.Hidden;
                    this.Userprogrssbar.Visibility = Visibility.Hidden;
                    this.lblUserCount.Visibility = Visibility.Visible;
                    // The count is read from the ListView after ItemsSource is set, so it counts
                    // distinct names, not table rows; on the empty path it reflects whatever the
                    // list already held.
                    this.lblUserCount.Content = string.Format("{0} user(s) found.", this.lvwSelectedConversation.Items.Count);
                }));
            }
            catch (Exception ex)
            {
                // Any exception not caught inside, such as a failed request or a body that is not
                // JSON, hides the progress UI and shows the no-object label; the user count label
                // is left unchanged.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateAdminRoleData()", ex.Message);
                Dispatcher.Invoke(new Action(() =>
                {
                    this.lblProgress.Visibility = Visibility.Hidden;
                    this.Userprogrssbar.Visibility = Visibility.Hidden;
                    this.lblNoobject.Visibility = Visibility.Visible;
                }));
            }
        }
        #endregion
        /// <summary>
        /// For each role id, reads its assignments and records user id to role name in the
        /// roleswithusers field. It then loads the member details and caches them.
        /// </summary>
        private void GetSpecificIdValue(Dictionary<string, string> roleIds)
        {
            try
            {
                // roleNames is filled once with every role name and passed on to
                // GetAdminRoleMembers.
                List<string> roleNames = new List<string>();    
                Newtonsoft.Json.Linq.JObject jObject = null;

                // Roles are queried one after another, and each role's assignments are read page
                // by page.
                foreach (string idkey in roleIds.Keys)
                {
                    try
                    {
                        // Each role gets its own token, HttpClient and RootObject, so paging state
                        // from one role never carries into the next.
                        string access_Token2 = Common.GetAuthResult();
                        HttpClient httpClient2 = new HttpClient();
                        httpClient2.DefaultRequestHeaders.Add("Authorization", "Bearer " + access_Token2);
                        // The role id is placed into the path, for example id abc gives
                        // /beta/privilegedroles/abc/assignments under AzureResourceUrl.
                        string url2 = string.Format(Valuestore.AzureResourceUrl + "/beta/privilegedroles/{0}/assignments",idkey);
                        MailSuite.Support.GraphProperties.RootObject rootObject = new MailSuite.Support.GraphProperties.RootObject();
                        do
                        {
                            // On the first pass nextPage holds the new RootObject's value; on
                            // later passes it holds the link stored from the previous page.
                            if (!string.IsNullOrEmpty(rootObject.nextPage))
                            {
                                url2 = rootObject.nextPage;
                            }
                            var response = httpClient2.GetAsync(
 url2,
 HttpCompletionOption.ResponseContentRead).Result;
                            string resultContent = System.Web.HttpUtility.HtmlDecode(response.Content.ReadAsStringAsync().Result);
                            try
                            {
                                if (!response.IsSuccessStatusCode)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateAdminRole", response.ReasonPhrase);
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateAdminRole", resultContent);
                                }
                            }
                            catch
                            {
                            }
                            // Same parse and re-parse as the role list request. A
                            // parse failure skips only this role, through the catch below.
                            jObject = Newtonsoft.Json.Linq.JObject.Parse(JsonConvert.DeserializeObject(resultContent).ToString());
                            // The last page has no @odata.nextLink, so the cast yields null and
                            // the do-while stops once that page has been processed.
                            rootObject.nextPage = (string)jObject["@odata.nextLink"];
                       
                        
                        // On the first page processed, roleNames is empty, so all role names are
                        // copied in; for three roles it then holds three names. After that the
                        // counts are equal and nothing more is added.
                        if (roleIds.Values.Count > roleNames.Count)
                        {
                            foreach (string value in roleIds.Values)
                            {
                                roleNames.Add(value);
                            }
                        }
                        // The role name written for each user comes from roleIds[idkey], the role
                        // being queried, not from the entry itself.
                        foreach (var result in jObject["value"])
                        {
                            try
                            {
                                // An entry without userId or roleId throws on ToString; the catch
                                // logs it and only that entry is skipped.
                                string userId = result["userId"].ToString();
                                string roleId = result["roleId"].ToString();
                                // roleswithusers is keyed by user id, so a user assigned to
                                // several roles keeps only the first role seen. The field is
                                // never cleared here, so entries from earlier calls remain.
                                if (!roleswithusers.ContainsKey(userId))
                                {
                                    roleswithusers.Add(userId, roleIds[idkey]);
                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSpecificIdValue()", ex.Message);
                            }
                        }
                        }
                        while (!string.IsNullOrEmpty(rootObject.nextPage));
                    }
                    
                    catch (Exception ex)
                    {
                        // A request or parse failure for one role is logged here and the next role
                        // is tried.
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSpecificIdValue()", ex.Message);
                    }
                }
                // Runs even when every role failed, so an empty or partly filled roleswithusers
                // still reaches the member lookup, which writes only what it has.
                GetAdminRoleMembers(roleswithusers,roleNames);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateAdminRoleData()", ex.Message);
            }
        }
        #region Get Group Information
      
        /// <summary>
        /// Looks up each user id through the users endpoint and builds one row per user. The rows
        /// are written to Cache_Admin1_RoleMembers, recordsTable is reloaded from that table, and
        /// the collection time is shown. Each key of roleswithuserid is a user id and its value is
        /// that user's role name.
        /// </summary>
        private void GetAdminRoleMembers(Dictionary<string,string> roleswithuserid, List<string> rolesnames)
        {
            try
            {
                // One timestamp is taken for the whole run, so every row of this batch carries the
                // same Current Date, and the page shows that time.
                DateTime dateCollectionTime = DateTime.Now;
                // tableName is a shared field; setting it here picks the destination table for the
                // writes below.
                tableName = "Cache_Admin1_RoleMembers";
                Newtonsoft.Json.Linq.JObject jObject = null;
                string displayName = string.Empty;
                string userPrincipalName = string.Empty;
                string roleNames = string.Empty;

                // Column order matters: SqlBulkCopy without column mappings maps by position, and
                // the inserts list columns in this order. Distinguished Name and Role Member Type
                // are never set, so they stay DBNull.
                System.Data.DataTable loc_RecordsTable = new System.Data.DataTable();
                loc_RecordsTable.Columns.Add("Display Name");
                loc_RecordsTable.Columns.Add("E-mail Address");
                loc_RecordsTable.Columns.Add("Distinguished Name");
                loc_RecordsTable.Columns.Add("Role Name");
                loc_RecordsTable.Columns.Add("Role Member Type");
                loc_RecordsTable.Columns.Add("Session Index");
                loc_RecordsTable.Columns.Add("Current Date");
                try
                {
                    // With UseMFA set, no user is looked up and only the collection time is
                    // updated below.
                    if (!Valuestore.UseMFA)
                    {
                        // One GET per user id; a failure for one user is logged and the loop moves
                        // on.
                        foreach (string id in roleswithuserid.Keys)
                        {
                            try
                            {
                                string access_Token3 = Common.GetAuthResult();
                                HttpClient httpClient3 = new HttpClient();
                                httpClient3.DefaultRequestHeaders.Add("Authorization", "Bearer " + access_Token3);
                                // The users endpoint returns a single user object rather than a
                                // list, so its top-level properties are scanned below.
                                string url3 = string.Format(Valuestore.AzureResourceUrl + "/v1.0/users/{0}",id);
                                MailSuite.Support.GraphProperties.RootObject rootObject = new MailSuite.Support.GraphProperties.RootObject();

                                // Each pass adds one row. nextPage is never set from this
                                // response, so repeating depends only on the new RootObject's
                                // initial value.
                                do
                                {
                                    if (!string.IsNullOrEmpty(rootObject.nextPage))
                                    {
                                        url3 = rootObject.nextPage;
                                    }
                                    var response = httpClient3.GetAsync(
url3,
HttpCompletionOption.ResponseContentRead).Result;
                                    // Unlike the role requests, this body is not HTML-decoded.
                                    string resultContent = response.Content.ReadAsStringAsync().Result;
                                    try
                                    {
                                        if (!response.IsSuccessStatusCode)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateAdminRole", response.ReasonPhrase);
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateAdminRole", resultContent);
                                        }
                                    }
                                    catch
                                    {
                                    }
                                    // A failed lookup whose body is still JSON is parsed too, and
                                    // it still produces a row.
                                    jObject = Newtonsoft.Json.Linq.JObject.Parse(JsonConvert.DeserializeObject(resultContent).ToString());
                                    roleNames = roleswithuserid[id];
                                    // displayName and userPrincipalName are declared outside the
                                    // user loop. A response lacking one of them reuses the
                                    // previous user's value, or an empty string for the first
                                    // user.
                                    foreach (var result in jObject)
                                    {
                                        try
                                        {
                                            if (result.Key == "displayName")
                                            {
                                                displayName = result.Value.ToString();
                                            }
                                            if (result.Key == "userPrincipalName")
                                            {
                                                userPrincipalName = result.Value.ToString();
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateAdminRoleData()", ex.Message);
                                        }
                                    }
                                    // The principal name fills E-mail Address, and Session Index
                                    // is one more than the page's current sessionIndex.
                                    DataRow dr1 = loc_RecordsTable.NewRow();
                                    dr1["Display Name"] = displayName;
                                    dr1["E-mail Address"] = userPrincipalName;
                                    dr1["Role Name"] = roleNames;
                                    dr1["Session Index"] = this.sessionIndex + 1;
                                    // The shared timestamp is formatted with the invariant culture
                                    // as MM/dd/yyyy HH:mm:ss and passed to ConvertValueToDbtype
                                    // with the type name System.DateTime.
                                    dr1["Current Date"] = ConvertValueToDbtype(dateCollectionTime.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                                    loc_RecordsTable.Rows.Add(dr1);
                                    loc_RecordsTable.AcceptChanges();
                                }
                                while (!string.IsNullOrEmpty(rootObject.nextPage));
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

                // Writes happen only if at least one user row was built; otherwise recordsTable
                // keeps its old contents and only the collection time changes.
                if (loc_RecordsTable.Rows.Count > 0)
                {
                    #region sqlconnection
                    // The backend is chosen from the lower-cased ToString of Connection. The text
                    // sqliteconnection does not contain sqlconnection, so this first test does not
                    // match SQLite. A type matching none of the three tests writes nothing but
                    // still updates the time.
                    if (Connection.ToString().ToLower().Contains("sqlconnection"))
                    {
                        SqlConnection dbConn = (SqlConnection)Connection;
                        // Open throws if the connection is already open. The empty catch lets the
                        // same code run on an open or a closed connection, and any other open
                        // failure shows up at the write.
                        try
                        {
                            dbConn.Open();
                        }
                        catch
                        {
                        }
                        using (SqlBulkCopy bcp = new SqlBulkCopy(dbConn))
                        {
                            // Rows are sent in batches of 100, and a BulkCopyTimeout of 0 means
                            // the copy has no time limit.
                            bcp.BatchSize = 100;
                            bcp.BulkCopyTimeout = 0;
                            bcp.DestinationTableName = tableName;
                            bcp.WriteToServer(loc_RecordsTable);
                        }
                        // After the copy, recordsTable is reloaded through getRecordsFromSql using
                        // the dbo-qualified bracketed table name.
                        recordsTable = getRecordsFromSql(string.Format("[dbo].[{0}]", tableName), dbConn, "");
                    }
                    #endregion
                    #region oledbconnection
                    else if (Connection.ToString().ToLower().Contains("oledbconnection"))
                    {
                        OleDbConnection dbConn = (OleDbConnection)Connection;
                        try
                        {
                            dbConn.Open();
                        }
                        catch
                        { }
                        // One INSERT per row; a failing row is logged and the remaining rows are
                        // still inserted.
                        foreach (DataRow dr in loc_RecordsTable.Rows)
                        {
                            try
                            {
                                StringBuilder sb = new StringBuilder();
                                sb.Append(string.Format("INSERT INTO [{0}] ", tableName));
                                sb.Append("(");
                                foreach (DataColumn dc in loc_RecordsTable.Columns)
                                {
                                    try
                                    {
                                        sb.Append(string.Format("[{0}], ", dc.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAdminRoleMembers", ex.Message);
                                    }
                                }
                                // Removes the comma of the last ', ' so the list ends in a space;
                                // '[Current Date], ' becomes '[Current Date] ' before ')' is
                                // appended.
                                sb.Remove(sb.Length - 2, 1);
                                sb.Append(")");
                                sb.Append(" VALUES (");
                                List<object> dbValues = new List<object>();
                                foreach (DataColumn dc in loc_RecordsTable.Columns)
                                {
                                    string value = dr[dc.ColumnName].ToString();
                                    // Empty strings, including DBNull cells whose text is empty,
                                    // are stored as DBNull.
                                    dbValues.Add(value == "" ? (object)DBNull.Value : value);
                                    sb.Append("?, ");
                                }
                                sb.Remove(sb.Length - 2, 1);
                                string sqlstr = sb.Append(")").ToString();
                                // Collapses doubled brackets that appear when a name already
                                // carries its own, so [[Role Name]] would become [Role Name].
                                if (sqlstr.ToLower().Contains("[["))
                                {
                                    sqlstr = sqlstr.Replace("[[", "[");
                                }
                                if (sqlstr.ToLower().Contains("]]"))
                                {
                                    sqlstr = sqlstr.Replace("]]", "]");
                                }
                                OleDbCommand cmd = new OleDbCommand(sqlstr, dbConn);
                                foreach (object dbValue in dbValues)
                                {
                                    // OLE DB binds ? markers by position and ignores the parameter
                                    // names, so dbValues must stay in column order.
                                    cmd.Parameters.AddWithValue("?", dbValue);
                                }
                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAdminRoleMembers", ex.Message);
                            }
                        }
                        // recordsTable is reloaded through getRecordsFromMdb after all rows have
                        // been tried.
                        recordsTable = getRecordsFromMdb(tableName, dbConn, "");
                    }
                    #endregion
                    #region sqliteconnection
                    else if (Connection.ToString().ToLower().Contains("sqliteconnection"))
                    {
                        SQLiteConnection dbConn = (SQLiteConnection)Connection;
                        try
                        {
                            dbConn.Open();
                        }
                        catch
                        { }
                        // Same row-by-row insert as the OLE DB path, but with named parameters.
                        foreach (DataRow dr in loc_RecordsTable.Rows)
                        {
                            try
                            {
                                StringBuilder sb = new StringBuilder();
                                sb.Append(string.Format("INSERT INTO [{0}] ", tableName));
                                sb.Append("(");
                                foreach (DataColumn dc in loc_RecordsTable.Columns)
                                {
                                    try
                                    {
                                        sb.Append(string.Format("[{0}], ", dc.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAdminRoleMembers", ex.Message);
                                    }
                                }
                                sb.Remove(sb.Length - 2, 1);
                                sb.Append(")");
                                sb.Append(" VALUES (");
                                List<object> dbValues = new List<object>();
                                foreach (DataColumn dc in loc_RecordsTable.Columns)
                                {
                                    string value = dr[dc.ColumnName].ToString();
                                    // The name is taken from dbValues.Count before the value is
                                    // added. Display Name gets @p0 and Current Date @p6, matching
                                    // the AddWithValue loop below.
                                    sb.Append(string.Format("@p{0}, ", dbValues.Count));
                                    dbValues.Add(value == "" ? (object)DBNull.Value : value);
                                }
                                sb.Remove(sb.Length - 2, 1);
                                string sqlstr = sb.Append(")").ToString();
                                if (sqlstr.ToLower().Contains("[["))
                                {
                                    sqlstr = sqlstr.Replace("[[", "[");
                                }
                                if (sqlstr.ToLower().Contains("]]"))
                                {
                                    sqlstr = sqlstr.Replace("]]", "]");
                                }
                                SQLiteCommand cmd = new SQLiteCommand(sqlstr, dbConn);
                                for (int i = 0; i < dbValues.Count; i++)
                                {
                                    cmd.Parameters.AddWithValue("@p" + i, dbValues[i]);
                                }
                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAdminRoleMembers", ex.Message);
                            }
                        }

                        // recordsTable is reloaded through getRecordsFromSQLite.
                        recordsTable = getRecordsFromSQLite(tableName, dbConn, "");
                    }
                    #endregion
                    // The field and the label are set on both branches, so the page always shows
                    // when collection last ran, even when nothing was found.
                    this.dateCollectionTime = dateCollectionTime;
                    Dispatcher.Invoke(new Action(() =>
                    {
                        lblDataCollectionTime.Content = this.dateCollectionTime.ToString();
                    }));
                }
                else
                {
                    this.dateCollectionTime = dateCollectionTime;
                    Dispatcher.Invoke(new Action(() =>
                    {
                        lblDataCollectionTime.Content = this.dateCollectionTime.ToString();
                    }));
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAdminRoleMembers", ex.Message);
            }
        }
        /// <summary>
        /// Reads distribution groups with Get-DistributionGroup on the given runspace and writes
        /// them to Cache_Groups, calling WriteGroupUserstoDB for each group as it goes. dbTable is
        /// replaced by a new table through ref, so the caller gets the collected rows. recordsTable
        /// and the collection time label are left alone; only the dateCollectionTime field is set.
        /// </summary>
        private void GetGroups(string UserName, string Password, string url, System.Management.Automation.Runspaces.WSManConnectionInfo connInfo, ref System.Data.DataTable dbTable, System.Management.Automation.Runspaces.Runspace runspace)
        {
            try
            {
                // One timestamp is shared by every group row.
                DateTime dateCollectionTime = DateTime.Now;
                PowerShell PowerShellInstance = null;
                // The progress bar is shown here, but this method never hides it.
                Dispatcher.Invoke(new Action(() =>
                {
                    Userprogrssbar.Visibility = Visibility.Visible;
                    Userprogrssbar.IsIndeterminate = true;
                }));
                // The twelve columns are in the order the Cache_Groups writes below depend on;
                // SqlBulkCopy maps them by position.
                dbTable = new System.Data.DataTable();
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
                    {
                        #region Get-DistributionGroup
                        try
                        {
                            // ResultSize unlimited asks the cmdlet for every group rather than a
                            // capped number.
                            PowerShellInstance = PowerShell.Create().AddCommand("Get-DistributionGroup");
                            PowerShellInstance.AddParameter("-ResultSize", "unlimited");
                            // The caller's runspace is used as given; this method does not open
                            // it.
                            PowerShellInstance.Runspace = runspace;
                            Collection<PSObject> PSOutput = PowerShellInstance.Invoke();
                            // A null or empty output leaves dbTable with columns only, so nothing
                            // is written later.
                            if (PSOutput != null)
                            {
                                if (PSOutput.Count > 0)
                                {
                                    // A missing or null property makes .Value.ToString() throw.
                                    // The catch sits outside the loop, so that group and all later
                                    // groups are dropped, while rows already added remain.
                                    foreach (PSObject group in PSOutput)
                                    {
                                        DataRow dr = dbTable.NewRow();
                                        dr["Display Name"] = group.Properties["DisplayName"].Value.ToString();
                                        dr["E-mail Address"] = group.Properties["primarysmtpaddress"].Value.ToString();
                                        dr["Distinguished Name"] = group.Properties["DistinguishedName"].Value.ToString();
                                        dr["Alias"] = group.Properties["Alias"].Value.ToString();
                                        dr["Identity"] = group.Properties["Identity"].Value.ToString();
                                        dr["ObjectType"] = "group";
                                        dr["Recipient Type"] = group.Properties["RecipientType"].Value.ToString();
                                        // Created and Modified Date take the raw property values,
                                        // not strings.
                                        dr["Created Date"] = group.Properties["WhenCreated"].Value;
                                        dr["Modified Date"] = group.Properties["WhenChanged"].Value;
                                        dr["Session Index"] = this.sessionIndex + 1;
                                        dr["Current Date"] = ConvertValueToDbtype(dateCollectionTime.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                                        dr["Context Login"] = Environment.UserDomainName + "\\" + Environment.UserName;
                                        
                                        dbTable.Rows.Add(dr);
                                        dbTable.AcceptChanges();
                                        // Each group's members are handled by WriteGroupUserstoDB
                                        // on the same runspace, so that work finishes before the
                                        // finally below closes the runspace.
                                        WriteGroupUserstoDB(group.Properties["Identity"].Value.ToString(), url, connInfo, runspace);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetGroups", ex.Message);
                        }
                        #endregion

                    }
                }
                finally
                {
                    // Without MFA the runspace is disposed and closed here; with MFA it is left
                    // open for the caller to reuse.
                    if (!Valuestore.UseMFA)
                    {
                        runspace.Dispose();
                        runspace.Close();
                        runspace = null;
                    }
                    PowerShellInstance.Dispose();
                    PowerShellInstance = null;
                }
                // Only a non-empty table is written, and nothing reloads recordsTable afterwards.
                if (dbTable.Rows.Count > 0)
                {
                    // tableName is the shared field, so after this call it names Cache_Groups
                    // instead of any earlier table.
                    tableName = "Cache_Groups";
                    #region sqlconnection
                    // Backend choice, open handling and row inserts follow the same pattern as
                    // GetAdminRoleMembers.
                    if (Connection.ToString().ToLower().Contains("sqlconnection"))
                    {
                        SqlConnection dbConn = (SqlConnection)Connection;
                        try
                        {
                            dbConn.Open();
                        }
                        catch
                        {
                        }
                        // Bulk copy in batches of 100 with no time limit, with columns mapped by
                        // position into Cache_Groups.
                        using (SqlBulkCopy bcp = new SqlBulkCopy(dbConn))
                        {
                            bcp.BatchSize = 100;
                            bcp.BulkCopyTimeout = 0;
                            bcp.DestinationTableName = tableName;
                            bcp.WriteToServer(dbTable);
                        }

                    }
                    #endregion
                    #region oledbconnection
                    else if (Connection.ToString().ToLower().Contains("oledbconnection"))
                    {
                        OleDbConnection dbConn = (OleDbConnection)Connection;
                        try
                        {
                            dbConn.Open();
                        }
                        catch
                        { }
                        // Each group row is inserted with its own command; a failed row is logged
                        // and skipped.
                        foreach (DataRow dr in dbTable.Rows)
                        {
                            try
                            {
                                StringBuilder sb = new StringBuilder();
                                sb.Append(string.Format("INSERT INTO [{0}] ", tableName));
                                sb.Append("(");
                                foreach (DataColumn dc in dbTable.Columns)
                                {
                                    try
                                    {
                                        sb.Append(string.Format("[{0}], ", dc.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetGroups", ex.Message);
                                    }
                                }
                                // Strips the comma of the trailing ', ', so '[Context Login], '
                                // becomes '[Context Login] '.
                                sb.Remove(sb.Length - 2, 1);
                                sb.Append(")");
                                sb.Append(" VALUES (");
                                List<object> dbValues = new List<object>();
                                foreach (DataColumn dc in dbTable.Columns)
                                {
                                    string value = dr[dc.ColumnName].ToString();
                                    // Blank values, including DBNull dates whose text is empty,
                                    // become DBNull.
                                    dbValues.Add(value == "" ? (object)DBNull.Value : value);
                                    sb.Append("?, ");
                                }
                                sb.Remove(sb.Length - 2, 1);
                                string sqlstr = sb.Append(")").ToString();
                                if (sqlstr.ToLower().Contains("[["))
                                {
                                    sqlstr = sqlstr.Replace("[[", "[");
                                }
                                if (sqlstr.ToLower().Contains("]]"))
                                {
                                    sqlstr = sqlstr.Replace("]]", "]");
                                }
                                OleDbCommand cmd = new OleDbCommand(sqlstr, dbConn);
                                foreach (object dbValue in dbValues)
                                {
                                    // Values are bound in column order because OLE DB matches ?
                                    // markers by position.
                                    cmd.Parameters.AddWithValue("?", dbValue);
                                }
                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetGroups", ex.Message);
                            }
                        }
                    }
                    #endregion
                    #region sqliteconnection
                    else if (Connection.ToString().ToLower().Contains("sqliteconnection"))
                    {
                        SQLiteConnection dbConn = (SQLiteConnection)Connection;
                        try
                        {
                            dbConn.Open();
                        }
                        catch
                        { }
                        foreach (DataRow dr in dbTable.Rows)
                        {
                            try
                            {
                                StringBuilder sb = new StringBuilder();
                                sb.Append(string.Format("INSERT INTO [{0}] ", tableName));
                                sb.Append("(");
                                foreach (DataColumn dc in dbTable.Columns)
                                {
                                    try
                                    {
                                        sb.Append(string.Format("[{0}], ", dc.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetGroups", ex.Message);
                                    }
                                }
                                sb.Remove(sb.Length - 2, 1);
                                sb.Append(")");
                                sb.Append(" VALUES (");
                                List<object> dbValues = new List<object>();
                                foreach (DataColumn dc in dbTable.Columns)
                                {
                                    string value = dr[dc.ColumnName].ToString();
                                    // The index comes from dbValues.Count before the add, so the
                                    // twelve columns bind @p0 through @p11.
                                    sb.Append(string.Format("@p{0}, ", dbValues.Count));
                                    dbValues.Add(value == "" ? (object)DBNull.Value : value);
                                }
                                sb.Remove(sb.Length - 2, 1);
                                string sqlstr = sb.Append(")").ToString();
                                if (sqlstr.ToLower().Contains("[["))
                                {
                                    sqlstr = sqlstr.Replace("[[", "[");
                                }
                                if (sqlstr.ToLower().Contains("]]"))
                                {
                                    sqlstr = sqlstr.Replace("]]", "]");
                                }
                                SQLiteCommand cmd = new SQLiteCommand(sqlstr, dbConn);
                                for (int i = 0; i < dbValues.Count; i++)
                                {
                                    cmd.Parameters.AddWithValue("@p" + i, dbValues[i]);
                                }
                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetGroups", ex.Message);
                            }
                        }
                    }
                    #endregion
                    // Only the field is set here and no label is refreshed; an empty result leaves
                    // dateCollectionTime unchanged.
                    this.dateCollectionTime = dateCollectionTime;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the finally block or the setup before the writes end up here and
                // are only logged.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetGroups", ex.Message);
            }
        }
        #endregion
    }
}

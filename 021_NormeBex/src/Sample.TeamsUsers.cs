/*
 * Builds three Microsoft Teams reports from Microsoft Graph: deleted groups provisioned as Teams,
 * users holding a Teams service plan, and the Teams that each selected user belongs to. Each
 * method resets the shared progress fields, builds the shared reportTable and gets a bearer token
 * from Common.GetAuthResult. It then pages through Graph by following nextPage until that value is
 * empty, and adds one row per matching entry. A finally block copies the rows to SQL Server,
 * Access or SQLite, chosen by DBType, and then clears the table. Because of that block, rows
 * gathered before a failure are still written.
 */
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Graph;
using Microsoft.SharePoint.Client;
using MailSuite.Support;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using System.Windows.Forms;
using static Pelvera.Office.Application.Logging.ErrorLog;
using Microsoft.SharePoint.Client.UserProfiles;
using System.Net;
using System.Globalization;

namespace NormeBex
{
    public partial class Sample
    {
        /// <summary>
        /// Lists deleted directory groups and keeps those whose resourceProvisioningOptions contain
        /// "Team", one row each. It adds nothing per entry beyond what that group page returns.
        /// UserName, Password, runspace, Timestamp and dicProxy are not read here; the token comes
        /// from Common.GetAuthResult.
        /// </summary>
        public void GetTeamsDeletedInfo(string UserName, string Password, string TableName, Runspace runspace, SqlConnection Connection, OleDbConnection oledbconn, SQLiteConnection sqliteConn, short DBType, string Timestamp, Dictionary<short, string[]> dicProxy)
        {
            try
            {
                // taskStatus and taskStatusAdditional are shared fields holding progress text.
                // They are emptied first so text left by an earlier run does not show while this
                // one starts.
                taskStatus = string.Empty;
                taskStatusAdditional = string.Empty;
                //Create a new table to store the updated teams information.  
                reportTable = new DataTable();
                // The column set comes from the number passed. The row assignments below need that
                // set to hold every column they name, such as "Deleted Date" or "Visibility". A
                // missing column makes the DataRow indexer throw, and the per-entry catch then
                // logs and skips that entry.
                AddReportColumns(reportTable, 38);
                object cDate = null;
                try
                {
                    // The timestamp is formatted with the invariant culture, month first and with
                    // a 24-hour clock, so the text ConvertValueToDbType parses is the same on any
                    // machine locale. If conversion fails, cDate stays null and rows are still
                    // written without a value there.
                    cDate = ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                }
                catch { }
                DataRow dRow;
                try
                {
                    // The token is fetched once and set as a default header, so every page
                    // request, including the nextPage URLs, carries the same bearer token.
                    string result = Common.GetAuthResult();
                    var client = new HttpClient();
                    client.DefaultRequestHeaders.Add("Authorization", "Bearer " + result);
                    var emailTarr = Valuestore.SelectedTeamsList;
                    // The group cast segment limits the deleted-items query to groups. Whether a
                    // group is a Team is decided per entry below.
                    string url = Valuestore.AzureResourceUrl + "/v1.0/directory/deletedItems/microsoft.graph.group";
                    taskStatus = string.Format("Processing deleted teams...");

                    MailSuite.Support.GraphProperties.GroupRootObject rootObject1 = new MailSuite.Support.GraphProperties.GroupRootObject();
                    List<MailSuite.Support.GraphProperties.GroupPropertyBag> listPBag = new List<MailSuite.Support.GraphProperties.GroupPropertyBag>();

                    // On the first pass rootObject1 is a fresh object with no nextPage, so the
                    // base URL is used. Each later pass uses the nextPage link from the previous
                    // response, and the loop ends when a page comes back without one.
                    do
                    {
                        if (!String.IsNullOrEmpty(rootObject1.nextPage))
                        {
                            url = rootObject1.nextPage;
                        }

                        HttpResponseMessage response = client.GetAsync(url, HttpCompletionOption.ResponseContentRead).Result;
                        // Graph's body is HTML-decoded before parsing, so any entity such as &amp;
                        // in the text becomes its character before Json.NET reads it.
                        string jsonText = System.Web.HttpUtility.HtmlDecode(response.Content.ReadAsStringAsync().Result);

                        try
                        {
                            // A failed status is only logged, reason phrase and body. Parsing
                            // still goes ahead on the error body, and what happens next depends on
                            // what that body deserializes to.
                            if (response.IsSuccessStatusCode == false)
                            {
                                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsDeletedInfo", response.ReasonPhrase);
                                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsDeletedInfo", jsonText);
                            }

                        }
                        catch { }
                        // The body is deserialized as returned. If that fails, the catch below
                        // logs the failure and retries with the same text.

                        try
                        {
                            rootObject1 = Newtonsoft.Json.JsonConvert.DeserializeObject<MailSuite.Support.GraphProperties.GroupRootObject>(jsonText);
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsDeletedInfo-jsonText", ex.Message);
                            rootObject1 = Newtonsoft.Json.JsonConvert.DeserializeObject<MailSuite.Support.GraphProperties.GroupRootObject>(jsonText);
                        }

                        // If deserialization gives a null object or a null value list, reading
                        // value throws. The catch further out then ends paging, and rows already
                        // added still reach the finally block.
                        foreach (MailSuite.Support.GraphProperties.GroupPropertyBag ent in rootObject1.value)
                        {
                            try
                            {
                                // Only groups whose provisioning options list "Team" are reported.
                                // An entry whose options are null throws here and is logged and
                                // skipped, without stopping the page.
                                if (ent.resourceProvisioningOptions.Contains("Team"))
                                {
                                    listPBag.Add(ent);

                                    taskStatusAdditional = String.Format("Getting information of '{0}'...", ent.displayName);
                                    dRow = reportTable.NewRow();
                                    dRow["Display Name"] = ent.displayName;
                                    dRow["Mail Address"] = ent.mail;
                                    dRow["Description"] = ent.description;
                                    dRow["Created Date"] = ent.createdDateTime;
                                    dRow["Deleted Date"] = ent.deletedDateTime;
                                    dRow["Visibility"] = ent.visibility;
                                    // sessionIndex and the single cDate computed above are stamped
                                    // on every row, so all rows from one run share the same
                                    // session and timestamp.
                                    dRow["SessionIndex"] = sessionIndex;
                                    dRow["CurrentDate"] = cDate;
                                    reportTable.Rows.Add(dRow);
                                }
                            }
                            catch (Exception ex)
                            {
                                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsDeletedInfo", ex.Message);
                            }
                        }

                    } while (!String.IsNullOrEmpty(rootObject1.nextPage));
                }
                catch (Exception ex)
                {
                    // This catch covers the token, requests and paging. Errors in setting up the
                    // table are caught by the outer catch, and either way the finally block still
                    // runs.
                    ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsDeletedInfo", ex.Message);
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsDeletedInfo", ex.Message);
            }
            finally
            {
                //Copy all teams information to the selected database with specific table name
                try
                {
                    // Only the SQL Server path checks for an empty table. The Access and SQLite
                    // helpers get no table argument and are called whatever the row count is, so
                    // reportTable must still be set when they run.
                    if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                    {
                        if (reportTable.Rows.Count > 0) { BulkCopyToSql(TableName, reportTable, Connection); }
                    }
                    else if (DBType == (short)MailSuite.Support.DBType.Access) { InsertIntoMdb(oledbconn, TableName); }
                    else { InsertIntoSqlite(sqliteConn, TableName); }
                }
                catch (Exception ex)
                {
                    ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsDeletedInfo", "SqlCopy-Method " + ex.Message);
                }

                //Disposing data table
                try
                {
                    // The table is cleared and nulled only after the copy step, since the helpers
                    // above depend on the shared field. If reportTable is already null, the
                    // exception is swallowed.
                    reportTable.Rows.Clear(); reportTable = null;
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Reads every user from the Graph beta users endpoint, then keeps those with an assigned
        /// plan whose service is teamspaceapi. It writes one row per such user, with display name
        /// and mail. All pages are gathered into listPBag before any filtering starts.
        /// </summary>
        public void GetTeamsUsers(string UserName, string Password, string TableName, Runspace runspace, SqlConnection Connection, OleDbConnection oledbconn, SQLiteConnection sqliteConn, short DBType, string Timestamp, Dictionary<short, string[]> dicProxy)
        {
            try
            {
                taskStatus = string.Empty;
                taskStatusAdditional = string.Empty;
                //Create a new table to store the updated teams information.  
                reportTable = new DataTable();
                AddReportColumns(reportTable, 36);
                object cDate = null;
                try
                {
                    cDate = ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                }
                catch { }
                DataRow dRow;
                try
                {
                    string result = Common.GetAuthResult();
                    var client = new HttpClient();
                    client.DefaultRequestHeaders.Add("Authorization", "Bearer " + result);
                    // The beta endpoint is used here, unlike the v1.0 URLs in the other two
                    // methods. The shared column set must contain "User Name" and "Mail Address".
                    string url = Valuestore.AzureResourceUrl + "/beta/users";

                    MailSuite.Support.GraphProperties.RootObject rootObject = new MailSuite.Support.GraphProperties.RootObject();
                    List<MailSuite.Support.GraphProperties.PropertyBag> listPBag = new List<MailSuite.Support.GraphProperties.PropertyBag>();

                    // The same nextPage paging as above, but here the pages only fill listPBag. If
                    // a later page fails, the outer catch skips the filtering loop entirely, so no
                    // user rows are added for that run.
                    do
                    {
                        taskStatus = "Getting the list of Teams enabled users...";
                        if (!String.IsNullOrEmpty(rootObject.nextPage))
                        {
                            url = rootObject.nextPage;
                        }

                        HttpResponseMessage response = client.GetAsync(url, HttpCompletionOption.ResponseContentRead).Result;
                        // This body is parsed as returned, without the HTML decoding the other two
                        // methods apply.
                        string jsonText = response.Content.ReadAsStringAsync().Result;

                        try
                        {
                            if (response.IsSuccessStatusCode == false)
                            {
                                // Failed responses and per-entry errors in this paging loop are
                                // logged under the GetLicenseInfoUsers label, so that is the name
                                // to search for in the log.
                                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", response.ReasonPhrase);
                                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", jsonText);
                            }

                        }
                        catch { }

                        try
                        {
                            rootObject = Newtonsoft.Json.JsonConvert.DeserializeObject<MailSuite.Support.GraphProperties.RootObject>(jsonText);
                        }
                        catch (Exception ex)
                        {
                            // Deserialization failures here are logged under the
                            // GetTeamsDeletedInfo-jsonText label, even though they come from this
                            // method.
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsDeletedInfo-jsonText", ex.Message);
                            rootObject = Newtonsoft.Json.JsonConvert.DeserializeObject<MailSuite.Support.GraphProperties.RootObject>(jsonText);
                        }

                        foreach (MailSuite.Support.GraphProperties.PropertyBag ent in rootObject.value)
                        {
                            try
                            {
                                listPBag.Add(ent);
                            }
                            catch (Exception ex)
                            {
                                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", ex.Message);
                            }
                        }
                    } while (!String.IsNullOrEmpty(rootObject.nextPage));

                    //Filter the users with teams enabled
                    foreach (MailSuite.Support.GraphProperties.PropertyBag ent in listPBag)
                    {
                        try
                        {
                            bool hasTeamsPlan = false;
                            // Each plan is turned back into text and parsed as a JObject, then
                            // read through dynamic, so any plan shape that Graph returns can be
                            // checked by its service property.
                            foreach (object planEntry in ent.assignedPlans)
                            {
                                dynamic assignedPlan = JObject.Parse(planEntry.ToString());
                                // The service name is lowercased before the comparison, so
                                // "TeamspaceAPI" and "teamspaceapi" both match. The first match
                                // sets the flag and ends the scan.
                                if (assignedPlan.service.ToString().ToLower() == "teamspaceapi")
                                {
                                    hasTeamsPlan = true;
                                    break;
                                }
                            }

                            // Users without a matching plan, including those with an empty plan
                            // list, get no row. Any exception while reading a user's plans skips
                            // only that user after it is logged.
                            if (hasTeamsPlan)
                            {
                                taskStatusAdditional = String.Empty;
                                dRow = reportTable.NewRow();
                                dRow["User Name"] = ent.displayName;
                                dRow["Mail Address"] = ent.mail;
                                dRow["SessionIndex"] = sessionIndex;
                                dRow["CurrentDate"] = cDate;
                                reportTable.Rows.Add(dRow);
                            }

                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsUsers", ex.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsUsers", ex.Message);
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsUsers", ex.Message);
            }
            finally
            {
                //Copy all teams information to the selected database with specific table name
                try
                {
                    // Same persistence rule as the other methods: a bulk copy for SQL Server only
                    // when rows exist, and otherwise the Access or SQLite helper with the table
                    // name.
                    if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                    {
                        if (reportTable.Rows.Count > 0) { BulkCopyToSql(TableName, reportTable, Connection); }
                    }
                    else if (DBType == (short)MailSuite.Support.DBType.Access) { InsertIntoMdb(oledbconn, TableName); }
                    else { InsertIntoSqlite(sqliteConn, TableName); }
                }
                catch (Exception ex)
                {
                    ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsUsers", "SqlCopy " + ex.Message);
                }

                //Disposing data table
                try
                {
                    reportTable.Rows.Clear(); reportTable = null;
                }
                catch (Exception ex)
                {
                    ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsUsers", ex.Message);
                }
            }
        }

        /// <summary>
        /// For each user in Valuestore.SelectedTeamsList, pages through that user's memberOf list.
        /// It writes one row per group provisioned as a Team, pairing the user's lstName and
        /// lstEmailAddress with the group's name and mail.
        /// </summary>
        public void GetTeamsUserMembership(string UserName, string Password, string TableName, Runspace runspace, SqlConnection Connection, OleDbConnection oledbconn, SQLiteConnection sqliteConn, short DBType, string Timestamp, Dictionary<short, string[]> dicProxy)
        {
            try
            {
                taskStatus = string.Empty;
                taskStatusAdditional = string.Empty;
                //Create a new table to store the updated teams information.  
                reportTable = new DataTable();
                AddReportColumns(reportTable, 34);

                object cDate = null;
                try
                {
                    cDate = ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                }
                catch { }
                DataRow dRow;
                try
                {
                    string result = Common.GetAuthResult();
                    var client = new HttpClient();
                    client.DefaultRequestHeaders.Add("Authorization", "Bearer " + result);

                    // One root object is shared across all selected users. It is reset at the start
                    // of each user, so every user always starts from its own memberOf URL.
                    MailSuite.Support.GraphProperties.GroupRootObject rootObject1 = new MailSuite.Support.GraphProperties.GroupRootObject();
                    // Each user has its own try/catch, so a failed request or parse for one user
                    // is logged and the loop goes on to the next user.
                    foreach (TeamsReceipentCollection emailT in Valuestore.SelectedTeamsList)
                    {
                        try
                        {
                            rootObject1 = new MailSuite.Support.GraphProperties.GroupRootObject();
                            // The user's Tag value is put directly into the memberOf path. A user
                            // with several pages of memberships is fetched through the nextPage
                            // links below.
                            string url = Valuestore.AzureResourceUrl + "/v1.0/users/" + emailT.Tag + "/memberOf";

                            taskStatus = String.Format("Processing user: '{0}'...", emailT.lstName);

                            // Paging is per user. The loop ends when this user's last page has no
                            // nextPage, and the next user starts again from its own URL.
                            do
                            {
                                if (!String.IsNullOrEmpty(rootObject1.nextPage))
                                {
                                    url = rootObject1.nextPage;
                                }

                                HttpResponseMessage response = client.GetAsync(url, HttpCompletionOption.ResponseContentRead).Result;
                                string jsonText = System.Web.HttpUtility.HtmlDecode(response.Content.ReadAsStringAsync().Result);

                                try
                                {
                                    if (response.IsSuccessStatusCode == false)
                                    {
                                        ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsUserMembership", response.ReasonPhrase);
                                        ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsUserMembership", jsonText);
                                    }
                                }
                                catch { }

                                try
                                {
                                    rootObject1 = Newtonsoft.Json.JsonConvert.DeserializeObject<MailSuite.Support.GraphProperties.GroupRootObject>(jsonText);
                                }
                                catch (Exception ex)
                                {
                                    ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsUserMembership-jsonText", ex.Message);
                                    rootObject1 = Newtonsoft.Json.JsonConvert.DeserializeObject<MailSuite.Support.GraphProperties.GroupRootObject>(jsonText);
                                }

                                foreach (MailSuite.Support.GraphProperties.GroupPropertyBag ent in rootObject1.value)
                                {
                                    try
                                    {
                                        // memberOf can return groups and other directory objects.
                                        // Only entries whose provisioning options list "Team"
                                        // become rows, and an entry with no options throws and is
                                        // skipped here.
                                        if (ent.resourceProvisioningOptions.Contains("Team"))
                                        {

                                            taskStatusAdditional = String.Empty;
                                            dRow = reportTable.NewRow();
                                            dRow["User Name"] = emailT.lstName;
                                            dRow["Mail Address"] = emailT.lstEmailAddress;
                                            dRow["Name of the Teams"] = ent.displayName;
                                            dRow["Address of the Teams"] = ent.mail;
                                            dRow["SessionIndex"] = sessionIndex;
                                            dRow["CurrentDate"] = cDate;
                                            reportTable.Rows.Add(dRow);

                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsUserMembership", ex.Message);
                                    }
                                }
                            } while (!String.IsNullOrEmpty(rootObject1.nextPage));

                        }
                        catch (Exception ex)
                        {
                            // A user whose paging fails keeps any rows already added from earlier
                            // pages, because rows go straight into reportTable rather than into a
                            // per-user buffer.
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsUserMembership", ex.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsUserMembership", ex.Message);
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsUserMembership", ex.Message);
            }
            finally
            {
                //Copy all teams information to the selected database with specific table name
                try
                {
                    // Runs even when every user failed. SQL Server then gets no bulk copy, while
                    // the Access or SQLite helper is still called.
                    if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                    {
                        if (reportTable.Rows.Count > 0) { BulkCopyToSql(TableName, reportTable, Connection); }
                    }
                    else if (DBType == (short)MailSuite.Support.DBType.Access) { InsertIntoMdb(oledbconn, TableName); }
                    else { InsertIntoSqlite(sqliteConn, TableName); }
                }
                catch (Exception ex)
                {
                    ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsUserMembership", "SqlCopy-Method " + ex.Message);
                }

                //Disposing data table
                try
                {
                    // Clearing comes after the copy step because the copy helpers read the shared
                    // reportTable field. Errors here are logged with the "SqlCopy " prefix.
                    reportTable.Rows.Clear(); reportTable = null;
                }
                catch (Exception ex)
                {
                    ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsUserMembership", "SqlCopy " + ex.Message);
                }
            }



        }
    }
}

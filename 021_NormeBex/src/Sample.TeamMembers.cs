/*
 * Reads Microsoft Graph group member lists for Teams and turns each member into a row of the
 * shared reportTable, which is then written to the database that DBType selects.
 * GetTeamMembersInfo walks the teams held in Valuestore.SelectedTeamsList.
 * GetExternalTeamMembersInfo first fetches groups provisioned as Teams and keeps only members
 * whose principal name contains "#ext#". Both follow each member page's next-page link until none
 * remains, blocking on every HTTP call. Both rebuild reportTable at the start and null it in
 * finally, so one call must end before another uses that field; errors are logged and swallowed,
 * and the save step still runs with whatever rows were collected.
 */
using System;
using GraphProperties = MailSuite.Support.GraphProperties;
using System.Data;
using System.Management.Automation.Runspaces;
using MailSuite.Support;
using System.Net.Http.Headers;
using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Net;
using System.Data.OleDb;
using Microsoft.CSharp.RuntimeBinder;
using Binder = Microsoft.CSharp.RuntimeBinder.Binder;
using System.Linq;
using System.Data.SQLite;
using System.Globalization;
using Newtonsoft.Json;
using System.Web;

namespace NormeBex
{
    public partial class Sample
    {
        #region Method to get members information of all teams 
        /// <summary>
        /// Builds one row per member of each selected team, tagged with the team's name and
        /// address, the session index and a shared timestamp, then saves the rows; UserName,
        /// Password, runspace, Timestamp and dicProxy are not read here.
        /// </summary>
        public void GetTeamMembersInfo(string UserName, string Password, string TableName, Runspace runspace, SqlConnection Connection, OleDbConnection oledbconn, SQLiteConnection sqliteConn, Int16 DBType, string Timestamp, Dictionary<Int16, string[]> dicProxy)
        {
            try
            {
                // Both status fields are reset so text left by an earlier run is not shown while
                // this one starts.
                taskStatus = string.Empty;
                taskStatusAdditional = string.Empty;

                reportTable = new DataTable();
                AddReportColumns(reportTable, 33);

                object CurrentDate = null;
                try
                {
                    // The time is formatted with the invariant culture and converted once, so
                    // every row of this run carries the same value; if the conversion throws,
                    // CurrentDate stays null and the rows get null.
                    CurrentDate = ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                }
                catch { }

                try
                {
                    // One bearer token and one client serve every team and page in this run.
                    string token = MailSuite.Support.Common.GetAuthResult();
                    HttpClient _client = new HttpClient();
                    _client.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);
                    //iterating below loop to get all teams members information
                    foreach (var group in Valuestore.SelectedTeamsList)
                    {
                        // group.Tag holds the group id used in the Graph members path, and lstName
                        // and lstEmailAddress fill the team columns below.
                        string url = Valuestore.AzureResourceUrl + "/v1.0/groups/" + group.Tag + "/members";
                        taskStatus = string.Format("Processing team: '{0}'...", group.lstName);
                        GraphProperties.RootObject root = new GraphProperties.RootObject();
                        List<GraphProperties.PropertyBag> membersDatas = new List<GraphProperties.PropertyBag>();
                        // Records where this team's rows begin, so the member count set after
                        // paging touches only this team's rows and leaves earlier teams alone.
                        int firstRow = reportTable.Rows.Count;
                        do
                        {
                            // On the first pass the team's own members url is used; afterwards the
                            // url becomes the next-page link from the previous response.
                            if (!string.IsNullOrEmpty(root.nextPage))
                            {
                                url = root.nextPage;
                            }
                            //Calling of GraphMethod
                            HttpResponseMessage response = _client.GetAsync(url, HttpCompletionOption.ResponseContentRead).Result;
                            // The body is read even on a failed status, so the error text from
                            // Graph can be logged next to the reason phrase.
                            string jsonText = response.Content.ReadAsStringAsync().Result;
                            try
                            {
                                // A failed status is only logged; the same body still goes on to
                                // be parsed, and if it has no member list the loop below throws
                                // and ends the whole collection.
                                if (!response.IsSuccessStatusCode)
                                {
                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamMembersInfo", response.ReasonPhrase);
                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamMembersInfo", jsonText);
                                }
                            }
                            catch
                            { }
                            // The text is parsed as returned. If it does not parse, the catch
                            // retries on the same text. A failure there leaves the catch and
                            // ends the whole collection.
                            try
                            {
                                root = JsonConvert.DeserializeObject<GraphProperties.RootObject>(jsonText);
                            }
                            catch (Exception jsonEx)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamMembersInfo-jsonText", jsonEx.Message);
                                root = JsonConvert.DeserializeObject<GraphProperties.RootObject>(jsonText);
                            }
                            // There is no try around each team, so an exception here, or in
                            // paging, leaves every later team unread and jumps to the outer catch.
                            foreach (GraphProperties.PropertyBag data in root.value)
                            {
                                try
                                {
                                    // The member is counted before its row is built, so a member
                                    // whose row fails to add is still in the count.
                                    membersDatas.Add(data);
                                    #region Binding Values from graph to datatble

                                    // Set once per member with the same text, so the status shows
                                    // the current team while its pages are read.
                                    taskStatusAdditional = string.Format("Getting '{0}' team's member information", group.lstName);
                                    var row = reportTable.NewRow();
                                    row["Teams Name"] = group.lstName;
                                    row["Address of Teams"] = group.lstEmailAddress;
                                    row["Member Name"] = data.displayName;
                                    row["Mail Id"] = data.userPrincipalName;
                                    row["SessionIndex"] = sessionIndex;
                                    row["CurrentDate"] = CurrentDate;
                                    reportTable.Rows.Add(row);
                                    #endregion
                                }
                                catch (Exception ex)
                                {
                                    // A failure on one member is logged and the loop moves on to
                                    // the next member of the same page.
                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamMembersInfo", ex.Message);
                                }
                            }
                        }
                        while (!string.IsNullOrEmpty(root.nextPage));
                        // Every row of the team gets the count of members over all its pages.
                        foreach (DataRow row in reportTable.Rows.Cast<DataRow>().Skip(firstRow))
                            row["Number of Members"] = membersDatas.Count.ToString();
                    }
                }
                catch (Exception ex)
                {
                    // Reached when a request, a parse or the member list fails; teams already read
                    // keep their rows and are still saved in finally.
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamMembersInfo", ex.Message);
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamMembersInfo", ex.Message);
            }
            finally
            {
                try
                {
                    // For SQL Server an empty table is skipped, while the Access and SQLite paths
                    // are called even when no rows were collected.
                    if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                    {
                        if (reportTable.Rows.Count > 0)
                        {
                            BulkCopyToSql(TableName, reportTable, Connection);
                        }
                    }
                    else if (DBType == (short)MailSuite.Support.DBType.Access)
                    {
                        // Only the connection and table name are passed, so reportTable must still
                        // be set at this point; it is cleared only after this block.
                        InsertIntoMdb(oledbconn, TableName);
                    }
                    else
                    {
                        InsertIntoSqlite(sqliteConn, TableName); //SQLite
                    }
                }
                catch (Exception e) { Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamMembersInfo", "SqlCopy-Method " + e.Message); }
                try
                {
                    // The rows are cleared and the field nulled after saving so the next report
                    // starts from a new table built in its own method.
                    reportTable.Rows.Clear();
                    reportTable = null;
                }
                catch (Exception) { }
            }
        }
        #endregion

        #region Method to get members info from External Teams
        /// <summary>
        /// Lists every group provisioned as a Team, then records only the members whose principal
        /// name marks them as external, with the same save and cleanup as GetTeamMembersInfo but
        /// without a member count column.
        /// </summary>
        public void GetExternalTeamMembersInfo(string UserName, string Password, string TableName, Runspace runspace, SqlConnection Connection, OleDbConnection oledbconn, SQLiteConnection sqliteConn, Int16 DBType, string Timestamp, Dictionary<Int16, string[]> dicProxy)
        {
            try
            {
                reportTable = new DataTable();
                // Uses a different column layout from GetTeamMembersInfo, which passes 33.
                AddReportColumns(reportTable, 39);

                object CurrentDate = null;
                try
                {
                    CurrentDate = ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                }
                catch { }

                try
                {
                    string token = MailSuite.Support.Common.GetAuthResult();
                    HttpClient _client = new HttpClient();
                    _client.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);
                    //filtered the teams information
                    string url = Valuestore.AzureResourceUrl + "/beta/groups?$filter=resourceProvisioningOptions/Any(x:x eq 'Team')";
                    //Calling of GraphMethod
                    HttpResponseMessage response = _client.GetAsync(url, HttpCompletionOption.ResponseContentRead).Result;
                    // Only this group list is HTML-decoded before parsing; the member pages below
                    // are parsed as returned.
                    string jsonText = HttpUtility.HtmlDecode(response.Content.ReadAsStringAsync().Result);
                    // The groups response is requested once here, and its next-page link is not
                    // followed, so only the teams on the first page are processed.
                    taskStatus = string.Format("Processing external team members...");
                    try
                    {
                        if (!response.IsSuccessStatusCode)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetExternalTeamMembersInfo", response.ReasonPhrase);
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetExternalTeamMembersInfo", jsonText);
                        }
                    }
                    catch { }

                    // This uses the same two-step parse as the member pages: the text as
                    // returned, then the same text once more if that fails.
                    dynamic jsObjRobject = null;
                    try
                    {
                        jsObjRobject = JObject.Parse(jsonText);
                    }
                    catch (Exception jsonEx)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetExternalTeamMembersInfo-jsonText", jsonEx.Message);
                        jsObjRobject = JObject.Parse(jsonText);
                    }
                    // Copying the dynamic JSON items into typed objects means a malformed group is
                    // logged and skipped before any member request is made for it.
                    List<GraphProperties.GroupPropertyBag> datas = new List<GraphProperties.GroupPropertyBag>();
                    foreach (var item in jsObjRobject["value"])
                    {
                        try
                        {
                            GraphProperties.GroupPropertyBag graphProperties = new GraphProperties.GroupPropertyBag();
                            // Each value comes through dynamic binding on the JSON token, so a
                            // value that cannot convert to the field's type throws and drops just
                            // this group.
                            graphProperties.displayName = item.displayName;
                            graphProperties.mail = item.mail;
                            graphProperties.description = item.description;
                            graphProperties.id = item.id;
                            graphProperties.createdDateTime = item.createdDateTime;
                            graphProperties.visibility = item.visibility;
                            datas.Add(graphProperties);
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetExternalTeamMembersInfo", ex.Message);
                        }
                    }
                    // Each group has its own try, so a failure in one team's paging is logged and
                    // the next team is still processed, unlike GetTeamMembersInfo.
                    foreach (var group in datas)
                    {
                        try
                        {
                            string url1 = Valuestore.AzureResourceUrl + "/v1.0/groups/" + group.id + "/members";
                            // Only the detail status changes per team; taskStatus keeps the
                            // general message set above and is not reset at the start of this
                            // method.
                            taskStatusAdditional = string.Format("Getting external members information of team '{0}' ", group.displayName);
                            GraphProperties.RootObject root = new GraphProperties.RootObject();
                            // These collected members are not read after paging.
                            List<GraphProperties.PropertyBag> membersDatas = new List<GraphProperties.PropertyBag>();
                            // Paging works as in GetTeamMembersInfo: the url is swapped for the
                            // next-page link after the first response and the loop ends when a
                            // page has none.
                            do
                            {
                                if (!string.IsNullOrEmpty(root.nextPage))
                                {
                                    url1 = root.nextPage;
                                }
                                //Calling of GraphMethod
                                HttpResponseMessage getListResponse = _client.GetAsync(url1, HttpCompletionOption.ResponseContentRead).Result;
                                string getListText = getListResponse.Content.ReadAsStringAsync().Result;
                                try
                                {
                                    if (!getListResponse.IsSuccessStatusCode)
                                    {
                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetExternalTeamMembersInfo", getListResponse.ReasonPhrase);
                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetExternalTeamMembersInfo", getListText);
                                    }
                                }
                                catch
                                { }
                                try
                                {
                                    root = JsonConvert.DeserializeObject<GraphProperties.RootObject>(getListText);
                                }
                                catch (Exception jsonEx)
                                {
                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetExternalTeamMembersInfo-jsonText", jsonEx.Message);
                                    root = JsonConvert.DeserializeObject<GraphProperties.RootObject>(getListText);
                                }
                                foreach (GraphProperties.PropertyBag data in root.value)
                                {
                                    try
                                    {
                                        #region filter the external members in that teams
                                        // The principal name is lower-cased before the search, so
                                        // the marker is found whatever its case; a member with no
                                        // principal name throws here and is logged and skipped.
                                        if (data.userPrincipalName.ToLower().Contains("#ext#"))
                                        {
                                            membersDatas.Add(data);
                                            #region Binding Values from graph to datatble

                                            var row = reportTable.NewRow();
                                            // The team columns come from the group list fields
                                            // displayName and mail rather than from the selected
                                            // teams list.
                                            row["Teams Name"] = group.displayName;
                                            row["Address of Teams"] = group.mail;
                                            row["Member Name"] = data.displayName;
                                            row["Mail Id"] = data.userPrincipalName;
                                            row["SessionIndex"] = sessionIndex;
                                            row["CurrentDate"] = CurrentDate;
                                            reportTable.Rows.Add(row);

                                            #endregion
                                        }
                                        #endregion
                                    }
                                    catch (Exception ex)
                                    {
                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetExternalTeamMembersInfo", ex.Message);
                                    }
                                }
                            }
                            while (!string.IsNullOrEmpty(root.nextPage));
                        }
                        catch (Exception ex)
                        {
                            // A failure for one team, such as a body without a member list, stops
                            // only that team's pages; rows added from its earlier pages stay in
                            // the table.
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetExternalTeamMembersInfo", ex.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetExternalTeamMembersInfo", ex.Message);
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetExternalTeamMembersInfo", ex.Message);
            }
            finally
            {
                try
                {
                    // The save follows the same rules as GetTeamMembersInfo: SQL Server skips an
                    // empty table, Access and SQLite are always called.
                    if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                    {
                        if (reportTable.Rows.Count > 0)
                        {
                            BulkCopyToSql(TableName, reportTable, Connection);
                        }
                    }
                    else if (DBType == (short)MailSuite.Support.DBType.Access)
                    {
                        InsertIntoMdb(oledbconn, TableName);
                    }
                    else
                    {
                        InsertIntoSqlite(sqliteConn, TableName); //SQLite
                    }
                }
                catch (Exception e) { Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetExternalTeamMembersInfo", "SqlCopy-Method " + e.Message); }
                try
                {
                    // If reportTable were already null here, the exception is swallowed and the
                    // field is left null.
                    reportTable.Rows.Clear();
                    reportTable = null;
                }
                catch (Exception) { }
            }
        }
        #endregion
    }
}

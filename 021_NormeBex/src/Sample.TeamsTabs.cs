/*
 * Builds a report of the tabs in each selected Teams team by calling Microsoft Graph and adding
 * one row per tab to the shared reportTable. GetTeamsTabsInfo gets one bearer token, pages through
 * each team's channels, and for every channel pages through its tabs with the Teams app expanded,
 * following @odata.nextLink until it is empty. Errors are logged and skipped at the tab, channel,
 * team and whole-run levels, so one bad response does not stop the remaining teams. The finally
 * block then passes the collected rows to the SQL Server, Access or SQLite writer chosen by
 * DBType, and clears and drops the table.
 */
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Graph;
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

using System;
using System.Data;
using System.Net.Http;
using System.Data.SqlClient;
using Pelvera.Office.Application.Logging;

using MailSuite;
using MailSuite.Support;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security.Policy;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Collections.Generic;
using System.Data.OleDb;
using Microsoft.Exchange.WebServices.Data;
using System.Net;

using System.Diagnostics.Eventing.Reader;
using System.Globalization;
using Microsoft.SharePoint.Client.UserProfiles;
using SPOnlineReporter;
using System.Security.Cryptography;
using System.Data.SQLite;
using System.Windows.Forms;

using ExchangeMailExtractor;
using System.Linq;
using System.Security;

namespace NormeBex
{    
    public partial class Sample
    {
        /// <summary>
        /// reportTable is recreated on entry and set to null on exit, so callers cannot read the
        /// rows after this returns; they exist only in the chosen database. Every log entry from
        /// this method is tagged "GetTeamsApplicationsInfo", so search the log under that name.
        /// </summary>
        public void GetTeamsTabsInfo(string UserName, string Password, string TableName, Runspace runspace, SqlConnection Connection, OleDbConnection oledbconn, SQLiteConnection sqliteConn, short DBType, string Timestamp, Dictionary<short, string[]> dicProxy)
        {
            try
            {                
                // Resets the shared status fields so that messages from an earlier run do not show
                // while this one starts.
                taskStatus = string.Empty;
                taskStatusAdditional = string.Empty;                
                reportTable = new DataTable();
                // Rows below set their cells by column name, so the layout chosen by 43 must
                // include every name used there; a missing column throws inside the per-tab catch,
                // and that tab is only logged.
                AddReportColumns(reportTable, 43);
                object currentDate = null;
                try
                {
                    // The date is formatted with the invariant culture before conversion, so the
                    // result does not depend on the machine's locale; if conversion throws,
                    // currentDate stays null for every row.
                    currentDate = ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                }
                catch { }

                try
                {
                    // One token serves the whole run; it is not refreshed between teams or pages.
                    string authToken = MailSuite.Support.Common.GetAuthResult();
                    // A single client, with the Authorization header set once, carries every
                    // channel and tab request.
                    var httpClientHost = new HttpClient();
                    httpClientHost.DefaultRequestHeaders.Add("Authorization", "Bearer " + authToken);

                    var teamsList = MailSuite.Support.Valuestore.SelectedTeamsList;
                    foreach (TeamsReceipentCollection teams in teamsList)
                    {
                        try
                        {                            
                            // The team's Tag is placed in the path where Graph expects the team
                            // id.
                            var requestURI = Valuestore.AzureResourceUrl + "/v1.0/teams/" + teams.Tag + "/channels";
                            var nextlink = "";
                            do
                            {
                                // The first pass uses the URI built above; each later pass uses
                                // the absolute nextLink URL returned by the previous page.
                                if(!string.IsNullOrEmpty(nextlink)) requestURI= nextlink;

                                // .Result blocks the calling thread until the response body is
                                // fully read.
                                var message = httpClientHost.GetAsync($"{requestURI}", HttpCompletionOption.ResponseContentRead).Result;
                                // The body is HTML-decoded before it is parsed as JSON.
                                var content = System.Web.HttpUtility.HtmlDecode(message.Content.ReadAsStringAsync().Result);
                                taskStatus = string.Format("Getting the list of tabs from the team '{0}'...", teams.lstName);

                                try
                                {
                                    // A failed status is only logged; parsing still goes ahead. An
                                    // error body has no "value" array, so the foreach below
                                    // throws, and that team ends in the team-level catch.
                                    if (!message.IsSuccessStatusCode)
                                    {
                                        ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsApplicationsInfo", message.ReasonPhrase);
                                        ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsApplicationsInfo", content);
                                    }
                                }
                                catch
                                {
                                }

                                dynamic jsonObject = Newtonsoft.Json.Linq.JObject.Parse(content);
                                // A missing "@odata.nextLink" yields null, which ends the
                                // do-while; it is read before the channels are walked, so a throw
                                // while reading a channel does not change which page comes next.
                                nextlink = jsonObject["@odata.nextLink"];
                                foreach (var channelValue in jsonObject["value"])
                                {
                                    try
                                    {
                                        // $expand=teamsApp makes each tab carry its app's
                                        // displayName and distributionMethod, so no further
                                        // request per tab is needed.
                                        string requestTabURI = Valuestore.AzureResourceUrl + "/v1.0/teams/" + teams.Tag + "/channels/" + channelValue.id + "/tabs?$expand=teamsApp";
                                        var nextTablink = "";
                                        do
                                        {
                                            // Same paging scheme as the channel loop: the built
                                            // URI first, then each nextLink until none is
                                            // returned.
                                            if (!string.IsNullOrEmpty(nextTablink)) requestTabURI = nextTablink;

                                            var tabMessage = httpClientHost.GetAsync($"{requestTabURI}", HttpCompletionOption.ResponseContentRead).Result;
                                            var tabContent = System.Web.HttpUtility.HtmlDecode(tabMessage.Content.ReadAsStringAsync().Result);
                                            try
                                            {
                                                // As with channels, a failed tab request is only
                                                // logged; its missing "value" array throws, and that
                                                // channel is logged and skipped in the catch further
                                                // down.
                                                if (!tabMessage.IsSuccessStatusCode)
                                                {
                                                    ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsApplicationsInfo", tabMessage.ReasonPhrase);
                                                    ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsApplicationsInfo", tabContent);
                                                }
                                            }
                                            catch
                                            {
                                            }

                                            dynamic jsonTabObj = Newtonsoft.Json.Linq.JObject.Parse(tabContent);
                                            nextTablink = jsonTabObj["@odata.nextLink"];
                                            foreach (var tabValue in jsonTabObj["value"])
                                            {
                                                try
                                                {
                                                    DataRow dr;
                                                    // The row is added only after every cell is set; a
                                                    // throw on any field discards that tab's row and
                                                    // leaves the rows already added.
                                                    dr = reportTable.NewRow();                                                    
                                                    dr["Teams Name"] = teams.lstName;
                                                    dr["Channel Name"] = channelValue.displayName;
                                                    dr["Tab Name"] = tabValue["displayName"];
                                                    dr["Web Url"] = tabValue["webUrl"];
                                                    // teamsApp comes from the $expand above; if it is
                                                    // absent, indexing it throws and the tab is skipped.
                                                    dynamic teamsApp = tabValue["teamsApp"];
                                                    dynamic teamsAppDisplayName = teamsApp["displayName"];
                                                    dynamic distributionMethod = teamsApp["distributionMethod"];
                                                    dr["Tab Type"] = teamsAppDisplayName;
                                                    dr["Distribution Method"] = distributionMethod;
                                                    dynamic configuration = tabValue["configuration"];
                                                    dynamic contentUrl = configuration["contentUrl"];
                                                    // A tab whose configuration has no contentUrl is
                                                    // stored as an empty string; if configuration itself
                                                    // is absent, indexing it throws and the tab is
                                                    // logged and skipped.
                                                    if (contentUrl == null) dr["Content Url"] = "";
                                                    else dr["Content Url"] = contentUrl;
                                                    
                                                    // sessionIndex is a class field shared by all rows
                                                    // of this run.
                                                    dr["SessionIndex"] = sessionIndex;
                                                    dr["CurrentDate"] = currentDate;
                                                    
                                                    reportTable.Rows.Add(dr);
                                                    taskStatusAdditional = string.Empty;
                                                }
                                                catch (Exception ex)
                                                {
                                                    ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsApplicationsInfo", ex.Message);
                                                }
                                            }
                                        }
                                        while (!string.IsNullOrEmpty(nextTablink)); 
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsApplicationsInfo", ex.Message);
                                    }
                                }
                            }
                            while (!string.IsNullOrEmpty(nextlink));                            
                        }
                        catch (Exception ex)
                        {
                            ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsApplicationsInfo", ex.Message);
                        }
                    }

                }
                catch (Exception ex)
                {                    
                    ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsApplicationsInfo", ex.Message);
                }
                // This return still runs the finally block, so the rows are saved on success and
                // after a logged failure alike.
                return;
            }
            catch (Exception ex) 
            {                
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsApplicationsInfo", ex.Message);
                return;
            }
            finally
            {
                try
                {
                    // The SQL Server bulk copy runs only when rows exist, while the Access and
                    // SQLite writers are called even for an empty table; those two take only the
                    // connection and table name.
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
                        InsertIntoSqlite(sqliteConn, TableName);
                    }
                }
                catch (Exception ex)
                {
                    // A write failure is logged with a "SqlCopy-Method" prefix, and the table is
                    // still cleared below.
                    ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsApplicationsInfo", "SqlCopy-Method " + ex.Message);
                }
                try
                {
                    // Clearing and nulling the shared table frees its rows; any exception from
                    // this cleanup is swallowed.
                    reportTable.Rows.Clear();
                    reportTable = null;
                }
                catch (Exception)
                {

                }
            }
        }
    }
}

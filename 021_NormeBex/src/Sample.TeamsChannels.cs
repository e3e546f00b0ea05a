/*
 * Reads the channel list of each selected team from the beta teams endpoint under
 * Valuestore.AzureResourceUrl, follows next-page links, and adds one report row per channel to the
 * shared reportTable field. Each row carries the team name and address, the channel fields,
 * sessionIndex and one timestamp for the run. After all of a team's pages are read, that team's
 * rows get its channel total. A finally block then saves the table through the writer chosen by
 * DBType and releases it, whether collection finished or stopped on an error. Errors go to the log
 * and are not thrown to the caller.
 */
using Microsoft.Exchange.WebServices.Data;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.UserProfiles;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Globalization;
using System.Management.Automation.Runspaces;
using System.Net.Http;
using System.Web;
using System.Windows.Forms;
using System.Xml.Serialization;
using Pelvera.Office.Application.Logging;
using Microsoft.Online.SharePoint.TenantAdministration;
using System.Dynamic;
using Microsoft.Graph;
using MailSuite.Support;
using MailSuite.Support.GraphProperties;
using SPOnlineReporter;
using ExchangeMailExtractor;

namespace NormeBex
{
    public partial class Sample
    {
        /// <summary>
        /// Pulls the channels of every team in Valuestore.SelectedTeamsList into reportTable, one
        /// row per channel, and saves them when done. DBType 1 writes to the server connection, 0
        /// to the desktop file through oledbconn, and any other value to sqliteConn.
        /// </summary>
        public void GetTeamsChannelsInfo(string UserName, string Password, string TableName, Runspace runspace, SqlConnection Connection, OleDbConnection oledbconn, SQLiteConnection sqliteConn, short DBType, string Timestamp, Dictionary<short, string[]> dicProxy)
        {
            try
            {
                taskStatus = string.Empty;
                taskStatusAdditional = string.Empty;

                // A new table is made on each call, so rows from an earlier run are never saved
                // again.
                reportTable = new DataTable();

                AddReportColumns(reportTable, 35);

                object dtToday = null;

                try
                {
                    // The timestamp is taken once, so every row of this run gets the same
                    // CurrentDate. If the conversion throws, the value stays null and the rows get
                    // a null date.
                    dtToday = ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                }
                catch
                {
                }
                try
                {
                    // One client with one bearer header serves every team and every page. The
                    // token is fetched only once, at the start of the call.
                    var auth_result = MailSuite.Support.Common.GetAuthResult();
                    HttpClient client = new HttpClient();
                    client.DefaultRequestHeaders.Add("Authorization", "Bearer " + auth_result);

                    DataRow dr;
                    foreach (var team_collection_object in Valuestore.SelectedTeamsList)
                    {
                        string visit_URL = Valuestore.AzureResourceUrl + "/beta/teams/" + team_collection_object.Tag + "/channels";
                        ChannelRootObject team = new ChannelRootObject();
                        List<ChannelPropertyBag> objectList = new List<ChannelPropertyBag>();
                        // This remembers where this team's rows begin, so the channel total can be
                        // written back to just these rows after paging ends.
                        int firstRow = reportTable.Rows.Count;

                        // taskStatus is reset for each team, and taskStatusAdditional is set for
                        // each channel below.
                        taskStatus = string.Empty;

                        do
                        {
                            // The URL changes only when the previous response gave a next page.
                            // Otherwise the team's base channels URL is used.
                            if (!string.IsNullOrEmpty(team.nextPage))
                            {
                                visit_URL = team.nextPage;
                            }


                            // Blocking on .Result makes each page wait for the one before it. A
                            // network exception here skips to the outer catch, which ends all
                            // remaining teams.
                            HttpResponseMessage response = client.GetAsync(visit_URL, HttpCompletionOption.ResponseContentRead).Result;
                            // The body is HTML-decoded before it is parsed and before it is
                            // logged.
                            string jsonText = HttpUtility.HtmlDecode(response.Content.ReadAsStringAsync().Result);
                            try
                            {
                                // A failed status is only logged, and the body is still passed on
                                // to be parsed.
                                if (!response.IsSuccessStatusCode)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsChannelsInfo", response.ReasonPhrase);
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsChannelsInfo", jsonText);
                                }
                            }
                            catch
                            {
                            }
                            // The text is parsed as returned, escaped quotes included. If that
                            // fails, the catch below logs it and parses the same text again.
                            try
                            {
                                team = JsonConvert.DeserializeObject<ChannelRootObject>(jsonText);
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsChannelsInfo-jsonText", ex.Message);
                                team = JsonConvert.DeserializeObject<ChannelRootObject>(jsonText);
                            }

                            // A failed request still reaches this point. If the error body has no
                            // value list, this team is left and the loop moves to the next team.
                            if (team == null || team.value == null)
                            {
                                // break leaves only the do-while for this team. Its total is still
                                // written, and the next team is read.
                                break;
                            }
                            foreach (var team_object in team.value)
                            {
                                try
                                {
                                    // The channel is counted before its row is built. If building
                                    // the row fails, the channel still counts toward the total, so
                                    // the total can be larger than the number of rows.
                                    objectList.Add(team_object);

                                    taskStatusAdditional = string.Format("Getting channel information of '{0}' in team '{1}'...", team_object.displayName, team_collection_object.lstName);

                                    dr = reportTable.NewRow();
                                    dr["Teams Name"] = team_collection_object.lstName;
                                    dr["Address of Teams"] = team_collection_object.lstEmailAddress;
                                    dr["Channel Name"] = team_object.displayName;
                                    dr["Mail Address"] = team_object.email;
                                    dr["Membership Type"] = team_object.membershipType;
                                    dr["SessionIndex"] = sessionIndex;
                                    dr["CurrentDate"] = dtToday;
                                    reportTable.Rows.Add(dr);

                                }
                                catch (Exception ex)
                                {
                                    // Only this channel's row is lost. The loop goes on with the
                                    // next channel in the page.
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsChannelsInfo", ex.Message);
                                }
                            }
                        } while (!string.IsNullOrEmpty(team.nextPage));
                        // Every row of the team gets the count of channels over all its pages.
                        for (int i = firstRow; i < reportTable.Rows.Count; i++)
                            reportTable.Rows[i]["Number of Channels"] = objectList.Count.ToString();
                    }
                }
                catch (Exception ex)
                {
                    // Teams already read keep their rows, and the finally block still saves them.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsChannelsInfo", ex.Message);
                }
                // The finally block runs after this return, so saving does not depend on which
                // path leaves the method.
                return;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsChannelsInfo", ex.Message);
                return;
            }
            finally
            {
                try
                {
                    // Only the SQL Server branch checks for an empty table. The other two writers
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
                        InsertIntoMdb(oledbconn, TableName);
                    }
                    else
                    {
                        InsertIntoSqlite(sqliteConn, TableName);
                    }
                }
                catch (Exception ex)
                {
                    // A save failure is logged with a prefix that tells it apart from fetch
                    // errors, and the table is still released below.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsChannelsInfo", "SqlCopy-Method " + ex.Message);
                }
                try
                {
                    // reportTable is cleared and set to null only after the insert has been
                    // called, so the rows must be read before this point.
                    reportTable.Rows.Clear();
                    // After this point, code that reads reportTable before a new call assigns it
                    // will find it null.
                    reportTable = null;
                }
                catch (Exception)
                {
                }
            }
        }
    }
}

/*
 * Collects the apps installed in each selected Teams team through the Microsoft Graph REST API and
 * writes one report row per app to SQL Server, Access or SQLite. GetTeamsApplicationsInfo resets
 * the shared status strings and the shared reportTable, sends authorized requests for each team,
 * and follows @odata.nextLink until every page of results has been read. The finally block stores
 * whatever rows were gathered, even after an error, and then clears and nulls reportTable, so it
 * cannot be read after the method returns.
 */
using System;
using System.Net.Http;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security.Cryptography;
using System.Data.OleDb;
using System.Collections.Generic;
using Pelvera.Office.Application.Logging;
using Microsoft.Graph;
using MailSuite.Support;
using Microsoft.SharePoint.Client.Sharing;
using System.Data.SQLite;
using System.Globalization;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace NormeBex
{
    public partial class Sample
    {
        public void GetTeamsApplicationsInfo(string UserName, string Password, string TableName, Runspace runspace,
            SqlConnection Connection, OleDbConnection oledbconn, SQLiteConnection sqliteConn, short DBType, string Timestamp, Dictionary<short, string[]> dicProxy)
        {
            try
            {
                taskStatus = string.Empty;
                taskStatusAdditional = string.Empty;

                reportTable = new DataTable();
                // The row code below writes to columns by name ("Teams Name", "Application Name",
                // "Version", "SessionIndex", "CurrentDate"), so AddReportColumns must define them.
                // A missing column throws inside the per-item try and that app is skipped.
                AddReportColumns(reportTable, 42);

                object CurrentDate = null;

                try
                {
                    // One invariant-culture timestamp is shared by every row of this run. If the
                    // conversion fails, the error is swallowed and CurrentDate stays null.
                    CurrentDate = ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                }
                catch { }

                DataRow objRow;
                try
                {
                    var authToken = MailSuite.Support.Common.GetAuthResult();

                    var client = new HttpClient();

                    client.DefaultRequestHeaders.Add("Authorization", "Bearer " + authToken);

                    foreach (TeamsReceipentCollection team in MailSuite.Support.Valuestore.SelectedTeamsList)
                    {
                        string resp = string.Empty;

                        try
                        {
                            // team.Tag is used as the team id in the path.
                            // $expand=teamsAppDefinition puts each app's displayName and version
                            // into the same response, so no further call is needed per app.
                            var reqUrl = Valuestore.AzureResourceUrl + "/v1.0/teams/" + team.Tag + "/installedApps" + "?$expand=teamsAppDefinition";

                            string nextLink = string.Empty;

                            // The first pass uses the URL built above, and later passes replace it
                            // with the returned nextLink. The loop ends when a page has no
                            // @odata.nextLink, because the dynamic null becomes a null string.
                            do
                            {
                                if (!string.IsNullOrEmpty(nextLink))
                                {
                                    reqUrl = nextLink;
                                }

                                // .Result blocks until the whole response body has been read.
                                var response = client.GetAsync(reqUrl, HttpCompletionOption.ResponseContentRead).Result;

                                // The body is HTML-decoded before it is parsed as JSON.
                                resp = HttpUtility.HtmlDecode(response.Content.ReadAsStringAsync().Result);

                                taskStatus = string.Format("Processing team: '{0}'", team.lstName);

                                try
                                {
                                    // A failed status is only logged, and the body is still parsed
                                    // below. An error body has no "value" array, so the foreach
                                    // throws and the outer catch logs it and moves on to the next
                                    // team.
                                    if (!response.IsSuccessStatusCode)
                                    {
                                        ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsApplicationsInfo", response.ReasonPhrase);
                                        ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsApplicationsInfo", resp);
                                    }
                                }
                                catch { }

                                dynamic content = JObject.Parse(resp);

                                nextLink = content["@odata.nextLink"];

                                foreach (var item in content["value"])
                                {
                                    // This per-item try means one malformed app entry is logged
                                    // and skipped, while the rest of the page is still added.
                                    try
                                    {
                                        objRow = reportTable.NewRow();

                                        objRow["Teams Name"] = team.lstName;

                                        var vTemp = item["teamsAppDefinition"];

                                        objRow["Application Name"] = vTemp["displayName"].ToString();
                                        objRow["Version"] = vTemp["version"].ToString();

                                        objRow["SessionIndex"] = sessionIndex;
                                        objRow["CurrentDate"] = CurrentDate;

                                        reportTable.Rows.Add(objRow);

                                        taskStatusAdditional = string.Format("Getting application information of '{0}'...", vTemp["displayName"].ToString(), team.lstName);
                                    }
                                    catch (Exception e1)
                                    {
                                        ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsApplicationsInfo", e1.Message);
                                    }
                                }
                            }
                            while (!string.IsNullOrEmpty(nextLink));
                        }
                        catch (Exception e1)
                        {
                            ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsApplicationsInfo", e1.Message);
                        }
                    }
                }
                catch (Exception e1)
                {
                    ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsApplicationsInfo", e1.Message);
                }
                // Both returns still pass through the finally block, so rows gathered before an
                // exception are saved.
                return;
            }
            catch (Exception ex)
            {
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsApplicationsInfo", ex.Message);
                return;
            }
            finally
            {
                // insert collection in database

                try
                {
                    // For SQL Server, bulk copy runs only when there are rows. The Access branch
                    // runs whatever the row count. Any DBType other than SQL Server or Access goes
                    // to the SQLite branch.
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
                catch (Exception msgex)
                {
                    // A failed save is logged with this prefix so it can be told apart from errors
                    // during collection.
                    ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsApplicationsInfo", "SqlCopy-Method " + msgex.Message);
                }

                // dispose DataTable

                try
                {
                    // Clearing runs only after the save above, so the insert still sees the data.
                    // Nulling the shared field means any later use needs a new call to set it up
                    // again.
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

/*
 * Builds a report of Teams whose owners are not also listed among that team's members, reading
 * groups, owners and members over the Microsoft Graph REST API and saving the rows to one of three
 * database kinds. The method pages through every group provisioned as a Team, then for each team
 * pages through its owners and its members, and adds a row to the shared reportTable field for
 * each owner whose display name matches no member. Progress text goes into the shared taskStatus
 * field, and failures are written to the error log rather than passed to the caller. The finally
 * block stores whatever rows were gathered and then releases the table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Management.Automation.Runspaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Pelvera.Office.Application.Logging;
using MailSuite.Support.GraphProperties;

namespace NormeBex
{
    public partial class Sample
    {
        /// <summary>
        /// Gives the caller no result and no exception; the outcome is the rows stored in TableName
        /// plus log entries. DBType picks which one of Connection, oledbconn or sqliteConn is used.
        /// </summary>
        public void GetTeamsOwnersNotMembersInfo(string UserName, string Password, string TableName, Runspace runspace, SqlConnection Connection, System.Data.OleDb.OleDbConnection oledbconn, SQLiteConnection sqliteConn, short DBType, string Timestamp, Dictionary<short, string[]> dicProxy)
        {
            try
            {
                // Both status fields are cleared at the start so text left over from a previous
                // run is not shown while this one starts.
                taskStatus = string.Empty;
                taskStatusAdditional = string.Empty;

                // A fresh table is needed on every call because the finally block sets reportTable
                // to null. The columns filled below ("Teams Name", "Owner Name" and the rest) must
                // be among those AddReportColumns creates, or the row indexer throws and that team
                // is skipped by the catch at 202.
                reportTable = new DataTable();
                AddReportColumns(reportTable, 44);

                object CurrentDate = null;
                try
                {
                    // The text is formatted with the invariant culture so the conversion always
                    // receives month-first text. The time is taken once, so every row of the run
                    // shares it. If the conversion throws, CurrentDate stays null for all rows.
                    CurrentDate = ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                }
                catch { }

                try
                {
                    // One token is fetched and attached as a bearer header to every request made
                    // through this client.
                    string accessToken = MailSuite.Support.Common.GetAuthResult();
                    using (var httpClient = new HttpClient())
                    {
                        httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + accessToken);
                        // The filter keeps only groups whose resourceProvisioningOptions contain
                        // 'Team', so plain groups never reach the report. This listing uses the
                        // beta endpoint, while owners and members use v1.0.
                        string requestUri = MailSuite.Support.Valuestore.AzureResourceUrl + "/beta/groups?$filter=resourceProvisioningOptions/Any(x:x eq 'Team')";
                        string nextPage = string.Empty;
                        // The first pass uses the filter URI; each later pass uses the nextLink of
                        // the page before. The loop ends on a page with no nextLink.
                        do
                        {
                            if (!string.IsNullOrEmpty(nextPage))
                            {
                                requestUri = nextPage;
                            }
                            // Each call blocks on .Result, so all requests run one after another.
                            // For example, one page of 3 teams whose owners and members each fit
                            // on one page takes 1 + 3 × 2 = 7 requests.
                            var response = httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead).Result;
                            // Only the group listing is HTML-decoded; the owner and member bodies
                            // are parsed as received.
                            string responseText = HttpUtility.HtmlDecode(response.Content.ReadAsStringAsync().Result);
                            taskStatus = string.Empty;
                            try
                            {
                                // A failed status is logged, but its body is still parsed below.
                                // Such a body has no value array, so iterating it at 83 fails, and
                                // the catch at 210 ends collection for this and all later pages.
                                if (!response.IsSuccessStatusCode)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsOwnersNotMembersInfo", response.ReasonPhrase);
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsOwnersNotMembersInfo", responseText);
                                }
                            }
                            catch { }

                            // The text is parsed as returned. If that fails, it is parsed once
                            // more, and an error there ends collection for the whole run.
                            dynamic groupsPage = null;
                            try
                            {
                                groupsPage = JObject.Parse(responseText);
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsOwnersNotMembersInfo1-jsonText", ex.Message);
                                groupsPage = JObject.Parse(responseText);
                                
                            }

                            // The next link is read before the teams are processed, so the loop
                            // test at the end sees this page's link. When the key is absent the
                            // value is null, which ends the loop.
                            nextPage = groupsPage["@odata.nextLink"];
                            List<GroupPropertyBag> groupMember = new List<GroupPropertyBag>();

                            foreach (var member in groupsPage.value)
                            {
                                try
                                {
                                    // taskStatus names the team in progress; it is replaced for
                                    // each team and cleared again for each group page.
                                    taskStatus = "Processing team: '" + String.Format("{0}", member.displayName) + "'";
                                    List<GroupPropertyBag> GroupLists = new List<GroupPropertyBag>();
                                    List<GroupPropertyBag> GroupOwners = new List<GroupPropertyBag>();

                                    // The team's id is placed into the URI, so owners are read per
                                    // team.
                                    string portalUri = MailSuite.Support.Valuestore.AzureResourceUrl + "/v1.0/groups/" + member.id + "/owners";
                                    GroupRootObject groupownerRootObj = new GroupRootObject();
                                    List<GroupPropertyBag> groupOwners = new List<GroupPropertyBag>();
                                    // groupownerRootObj is created anew for each team, so the
                                    // first request uses portalUri. After that, the loop follows
                                    // the nextPage of the last deserialized page until a page has
                                    // none.
                                    do
                                    {
                                        if (!string.IsNullOrEmpty(groupownerRootObj.nextPage))
                                        {
                                            portalUri = groupownerRootObj.nextPage;
                                        }
                                        var Ownerresponse = httpClient.GetAsync(portalUri, HttpCompletionOption.ResponseContentRead).Result;
                                        string ownerResponseText = Ownerresponse.Content.ReadAsStringAsync().Result;
                                        try
                                        {
                                            if (!Ownerresponse.IsSuccessStatusCode)
                                            {
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsOwnersNotMembersInfo", Ownerresponse.ReasonPhrase);
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsOwnersNotMembersInfo", ownerResponseText);
                                            }
                                        }
                                        catch { }

                                        try
                                        {
                                            groupownerRootObj = JsonConvert.DeserializeObject<GroupRootObject>(ownerResponseText);
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsOwnersNotMembersInfo2-jsonText", ex.Message);
                                            // Fallback to the same text when the first parse
                                            // failed.
                                            groupownerRootObj = JsonConvert.DeserializeObject<GroupRootObject>(ownerResponseText);
                                        }

                                        // Owners from every page are added to one list. An error
                                        // on one owner is logged, and the loop goes on with the
                                        // next owner.
                                        foreach (var owner in groupownerRootObj.value)
                                        {
                                            try
                                            {
                                                var member_userType = owner.displayName;
                                                var member_userPrincilpalName = owner.mail;
                                                groupOwners.Add(owner);
                                            }
                                            catch (Exception exp)
                                            {
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsOwnersNotMembersInfo", exp.Message);
                                            }
                                        }
                                    } while (!string.IsNullOrEmpty(groupownerRootObj.nextPage));

                                    // Members are paged the same way as owners, into a separate
                                    // list that the comparison below reads.
                                    string portalUriForMembers = MailSuite.Support.Valuestore.AzureResourceUrl + "/v1.0/groups/" + member.id + "/members";
                                    GroupRootObject groupmemberRootObj = new GroupRootObject();
                                    List<GroupPropertyBag> groupMembers = new List<GroupPropertyBag>();
                                    do
                                    {
                                        if (!string.IsNullOrEmpty(groupmemberRootObj.nextPage))
                                        {
                                            portalUriForMembers = groupmemberRootObj.nextPage;
                                        }
                                        var Memberresponse = httpClient.GetAsync(portalUriForMembers, HttpCompletionOption.ResponseContentRead).Result;
                                        string memberResponseText = Memberresponse.Content.ReadAsStringAsync().Result;
                                        try
                                        {
                                            if (!Memberresponse.IsSuccessStatusCode)
                                            {
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsOwnersNotMembersInfo", Memberresponse.ReasonPhrase);
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsOwnersNotMembersInfo", memberResponseText);
                                            }
                                        }
                                        catch { }

                                        try
                                        {
                                            groupmemberRootObj = JsonConvert.DeserializeObject<GroupRootObject>(memberResponseText);
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsOwnersNotMembersInfo3-jsonText", ex.Message);
                                            groupmemberRootObj = JsonConvert.DeserializeObject<GroupRootObject>(memberResponseText);
                                        }

                                        foreach (var groupmember in groupmemberRootObj.value)
                                        {
                                            try
                                            {
                                                var member_userType = groupmember.displayName;
                                                groupMembers.Add(groupmember);
                                            }
                                            catch (Exception exp)
                                            {
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsOwnersNotMembersInfo", exp.Message);
                                            }
                                        }
                                    } while (!string.IsNullOrEmpty(groupmemberRootObj.nextPage));

                                    // Owners and members are matched by displayName with ordinal
                                    // string equality, not by id. For example, owners {A, B} and
                                    // members {A, C} give one row, for B. Two different users with
                                    // the same display name count as a match, so that owner is not
                                    // reported.
                                    foreach (var ownername in groupOwners)
                                    {
                                        if (groupMembers.Cast<GroupPropertyBag>().Where(x => x.displayName == ownername.displayName).ToList().Count == 0)
                                        {
                                            taskStatusAdditional = string.Empty;
                                            DataRow dr = reportTable.NewRow();
                                            dr["Teams Name"] = member.displayName;
                                            dr["Address of Teams"] = member.mail;
                                            // sessionIndex is a shared field, so every row of the
                                            // run carries the same value.
                                            dr["SessionIndex"] = sessionIndex;
                                            dr["CurrentDate"] = CurrentDate;
                                            dr["Owner Name"] = ownername.displayName;
                                            dr["Mail Address"] = ownername.mail;
                                            reportTable.Rows.Add(dr);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failure inside one team is logged, that team adds no
                                    // further rows, and processing moves on to the next team on
                                    // the page.
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsOwnersNotMembersInfo", ex.Message);
                                }
                            }
                        } while (!string.IsNullOrEmpty(nextPage));
                    }
                }
                catch (Exception ex)
                {
                    // An error in the group paging or the token request ends the whole collection.
                    // Rows already added are still stored by the finally block.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsOwnersNotMembersInfo", ex.Message);
                }
                // Both this return and the one in the outer catch still run the finally block, so
                // storing happens on every path.
                return;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsOwnersNotMembersInfo", ex.Message);
                return;
            }
            finally
            {
                try
                {
                    // For SQL Server the bulk copy runs only when rows exist. Access and SQLite
                    // are called whatever the row count. Any DBType other than SQLServer or Access
                    // goes to SQLite.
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
                    // A storage failure is logged with a "SqlCopy-Method" prefix and is not
                    // rethrown to the caller.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsOwnersNotMembersInfo", "SqlCopy-Method " + ex.Message);
                }
                try
                {
                    // Clearing the rows and dropping the field leaves reportTable null after every
                    // call. Any code that reads it later sees null until the next run creates a
                    // new table.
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

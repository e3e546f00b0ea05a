/*
 * Builds a report of teams by querying the groups, channels and members REST endpoints under
 * Valuestore.AzureResourceUrl, then saves one row per team to the chosen database. GetTeamsInfo
 * pages through the groups that are provisioned as teams. For each team it follows the paged
 * channel and member lists to count them, and fills a row of the shared reportTable field. It
 * updates the status text in taskStatus and taskStatusAdditional as it goes. Whatever rows were
 * collected, even after an error, are written out in the finally block, after which reportTable is
 * cleared and set to null.
 */
namespace NormeBex
{
    #region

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

    using MailSuite.Support;

    using Pelvera.Office.Application.Logging;

    using DataRow = System.Data.DataRow;
    using DataTable = System.Data.DataTable;

    using GroupPropertyBag = MailSuite.Support.GraphProperties.GroupPropertyBag;
    using GroupRootObject = MailSuite.Support.GraphProperties.GroupRootObject;

    #endregion

    /// <summary>
    ///     The sample.
    /// </summary>
    public partial class Sample
    {

        /// <summary>
        /// Gets the team informations.
        /// </summary>
        /// <param name="UserName">Name of the user.</param>
        /// <param name="Password">The password.</param>
        /// <param name="TableName">Name of the table.</param>
        /// <param name="runspace">The runspace.</param>
        /// <param name="Connection">The connection.</param>
        /// <param name="DBType">Type of the database.</param>
        public void GetTeamsInfo(string UserName, string Password, string TableName, Runspace runspace, SqlConnection Connection, OleDbConnection oledbconn, SQLiteConnection sqliteConn, short DBType, string Timestamp, Dictionary<short, string[]> dicProxy)
        {
            // There are two nested handlers: the inner one around the HTTP work logs an error and
            // abandons the remaining pages, and the outer one covers table setup. In both cases
            // the finally block still saves whatever reportTable holds.
            try
            {
                // Both status strings are reset first, so text from an earlier run is not shown
                // while the first request is still outstanding.
                taskStatus = string.Empty;
                taskStatusAdditional = string.Empty;

                reportTable = new DataTable();

                // The row assignments below use names such as "Display name" and "Number of
                // Members". Those must be among the columns AddReportColumns creates; otherwise
                // the per-team catch logs the error and drops that team.
                AddReportColumns(reportTable, 32);

                DataRow row;

                object currentDT = null;

                try
                {
                    // The timestamp is taken once, so every row from this run carries the same
                    // CurrentDate. It is formatted with the invariant culture so the pattern does
                    // not follow the machine's locale. A conversion failure is swallowed and
                    // leaves currentDT null.
                    currentDT = ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                }
                catch
                {

                }



                try
                {
                    var auth = MailSuite.Support.Common.GetAuthResult();

                    // The filter keeps only groups whose resourceProvisioningOptions contain
                    // 'Team'. Later pages replace this URL with the nextLink of the previous page.
                    var baseUrl = Valuestore.AzureResourceUrl + "/beta/groups?$filter=resourceProvisioningOptions/Any(x:x eq 'Team')";

                    var request = string.Empty;
                    // One client carrying the bearer header is reused for the team, channel and
                    // member requests, so every call shares the single token fetched before paging
                    // starts.
                    var client = new HttpClient();
                    client.DefaultRequestHeaders.Add("Authorization", "Bearer " + auth);

                    do
                    {

                        // request is empty on the first pass. After that it holds the nextLink
                        // read from the previous page.
                        if (!string.IsNullOrEmpty(request))
                            baseUrl = request;

                        var responseTask = client.GetAsync(baseUrl, HttpCompletionOption.ResponseContentRead);
                        // Blocking on .Result waits for the full response on the calling thread.
                        // The status code is only logged, so the body of a failed response is
                        // still parsed below.
                        var responseResult = responseTask.Result;
                        // HTML entities in the body are decoded to plain characters before the
                        // JSON is parsed.
                        var jsonText = HttpUtility.HtmlDecode(responseResult.Content.ReadAsStringAsync().Result);


                        try
                        {
                            if (!responseResult.IsSuccessStatusCode)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsInfo", responseResult.ReasonPhrase);
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsInfo", jsonText);
                            }
                        }
                        catch { }

                        // The decoded text is parsed as returned, escapes included; if it fails to
                        // parse, the catch logs it and parses the same text again.


                        dynamic jsonObj;
                        // If the second parse in the catch also throws, the exception leaves the
                        // page loop and reaches the outer handler. Later pages are then not
                        // fetched, but rows already added are still saved.
                        try
                        {
                            jsonObj = Newtonsoft.Json.Linq.JObject.Parse(jsonText);
                        }
                        catch (Exception jsonError)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsInfo-jsonText", jsonError.Message);
                            jsonObj = Newtonsoft.Json.Linq.JObject.Parse(jsonText);

                        }



                        // A page without "@odata.nextLink" yields null, which ends the do-while
                        // after this page. For example, with three pages request is set twice and
                        // becomes null on the third.
                        request = jsonObj["@odata.nextLink"];

                        var resultGroupsList = new List<GroupPropertyBag>();


                        foreach (var value in jsonObj["value"])
                        {
                            // Any failure for one team is logged and only that team is skipped.
                            // Its row is added to the table only at the end of this block, so a
                            // partly filled row is discarded and the next team still runs.
                            try
                            {

                                taskStatus = "Processing " + value.displayName + "...";

                                var resultGroups = new GroupPropertyBag();

                                resultGroups.displayName = value.displayName;
                                resultGroups.mail = value.mail;
                                resultGroups.description = value.description;
                                resultGroups.id = value.id;
                                resultGroups.createdDateTime = value.createdDateTime;
                                resultGroups.visibility = value.visibility;

                                resultGroupsList.Add(resultGroups);

                                row = reportTable.NewRow();
                                row["Display name"] = value.displayName;
                                row["Mail Id"] = value.mail;
                                row["Description"] = value.description;
                                row["Created Date"] = value.createdDateTime;
                                row["Visibility"] = value.visibility;
                                // sessionIndex is a class field that is not set here, so every row
                                // gets whatever value it holds when this method runs.
                                row["SessionIndex"] = sessionIndex;
                                row["CurrentDate"] = currentDT;

                                // Channels are read from the teams path while members are read
                                // from the groups path, both keyed by the same id.
                                string channelaseUrl = Valuestore.AzureResourceUrl + "/v1.0/teams/" + value.id + "/channels";


                                GroupRootObject groupRootObject = new GroupRootObject();
                                List<GroupPropertyBag> groupList = new List<GroupPropertyBag>();

                                // groupRootObject starts with no nextPage, so the first pass uses
                                // the channel URL. Each deserialized page replaces the object, and
                                // the loop stops at the first page without nextPage.
                                do
                                {
                                    if (!string.IsNullOrEmpty(groupRootObject.nextPage))
                                        channelaseUrl = groupRootObject.nextPage;

                                    var channelResponseTask = client.GetAsync(channelaseUrl, HttpCompletionOption.ResponseContentRead);
                                    var channelResponseResult = channelResponseTask.Result;
                                    var channelJsonText = HttpUtility.HtmlDecode(channelResponseResult.Content.ReadAsStringAsync().Result);


                                    try
                                    {
                                        if (!channelResponseResult.IsSuccessStatusCode)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsInfo", channelResponseResult.ReasonPhrase);
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsInfo", channelJsonText);
                                        }
                                    }
                                    catch { }


                                    try
                                    {
                                        // The same fallback as for the team list applies: the
                                        // text is tried as returned, then once more.
                                        groupRootObject = Newtonsoft.Json.JsonConvert.DeserializeObject<GroupRootObject>(channelJsonText);
                                    }
                                    catch (Exception jsonError)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsInfo-jsonText", jsonError.Message);

                                        // If this second attempt also throws, the exception
                                        // reaches the per-team catch and the team gets no row.
                                        groupRootObject = Newtonsoft.Json.JsonConvert.DeserializeObject<GroupRootObject>(channelJsonText);
                                    }


                                    foreach (var group in groupRootObject.value)
                                    {
                                        try
                                        {


                                            groupList.Add(group);
                                        }
                                        catch (Exception error)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsInfo", error.Message);
                                        }
                                    }

                                } while (!string.IsNullOrEmpty(groupRootObject.nextPage));

                                taskStatusAdditional = "Getting channel information from '" + value.displayName + "'...";

                                // The count covers all channel pages together; for example, pages
                                // of 20 and 5 channels store "25" as text.
                                row["Number of Channels"] = groupList.Count.ToString();

                                // Members are fetched only after the channel paging for this team
                                // has finished, so the requests for one team run one after
                                // another.
                                string membersUrl = Valuestore.AzureResourceUrl + "/v1.0/groups/" + value.id + "/members";


                                GroupRootObject groupRootObjectMem = new GroupRootObject();
                                List<GroupPropertyBag> groupListMem = new List<GroupPropertyBag>();

                                do
                                {
                                    if (!string.IsNullOrEmpty(groupRootObjectMem.nextPage))
                                        membersUrl = groupRootObjectMem.nextPage;

                                    var memberResponseTask = client.GetAsync(membersUrl, HttpCompletionOption.ResponseContentRead);
                                    var memberResponseResult = memberResponseTask.Result;
                                    // Unlike the team and channel bodies, the member body is
                                    // deserialized without HTML decoding.
                                    var memberJsonText = memberResponseResult.Content.ReadAsStringAsync().Result;


                                    try
                                    {
                                        if (!memberResponseResult.IsSuccessStatusCode)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsInfo", memberResponseResult.ReasonPhrase);
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsInfo", memberJsonText);
                                        }
                                    }
                                    catch { }



                                    try
                                    {
                                        // The fallback here is the same as for channels: a second
                                        // failure skips the team through the per-team catch.
                                        groupRootObjectMem = Newtonsoft.Json.JsonConvert.DeserializeObject<GroupRootObject>(memberJsonText);
                                    }
                                    catch (Exception jsonError)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsInfo-jsonText", jsonError.Message);

                                        groupRootObjectMem = Newtonsoft.Json.JsonConvert.DeserializeObject<GroupRootObject>(memberJsonText);
                                    }




                                    foreach (var group in groupRootObjectMem.value)
                                    {
                                        try
                                        {
                                            groupListMem.Add(group);
                                        }
                                        catch (Exception error)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsInfo", error.Message);
                                        }
                                    }

                                } while (!string.IsNullOrEmpty(groupRootObjectMem.nextPage));

                                taskStatusAdditional = "Getting member information from '" + value.displayName + "'...";

                                // The count includes every member object returned across all
                                // pages, stored as text like the channel count.
                                row["Number of Members"] = groupListMem.Count.ToString();

                                // A row reaches the table only after both counts are filled, so no
                                // stored row lacks either count.
                                reportTable.Rows.Add(row);
                            }
                            catch (Exception error)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsInfo", error.Message);
                            }
                        }
                    }
                    while (!string.IsNullOrEmpty(request));


                }
                catch (Exception error)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsInfo", error.Message);
                }
            }
            catch (Exception error)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsInfo", error.Message);

            }

            finally
            {

                try
                {
                    // SQL Server bulk-copies only when there are rows, while the Access and SQLite
                    // paths are called even for an empty table. Any DBType other than SQLServer or
                    // Access falls through to SQLite.
                    if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                    {
                        if (reportTable.Rows.Count > 0)
                            BulkCopyToSql(TableName, reportTable, Connection);
                    }
                    else if (DBType == (short)MailSuite.Support.DBType.Access)
                    {
                        // InsertIntoMdb and InsertIntoSqlite take no table argument and rely on
                        // reportTable still being set, so they must run before it is cleared
                        // below.
                        InsertIntoMdb(oledbconn, TableName);
                    }
                    else
                    {
                        InsertIntoSqlite(sqliteConn, TableName);
                    }

                }
                catch (Exception error)
                {
                    // A save failure is logged with a prefix and does not stop the cleanup below.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsInfo", "SqlCopy-Method " + error.Message);
                }


                try
                {

                    // The rows are cleared and the field set to null after saving. A later call
                    // creates a fresh table at its start, so no rows carry over between runs.
                    reportTable.Rows.Clear();
                    reportTable = null;
                }
                catch (Exception error)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsInfo", error.Message);
                }

            }
        }

    }
}

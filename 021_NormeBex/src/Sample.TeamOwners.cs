/*
 * Builds two owner reports for Microsoft Teams from Microsoft Graph and stores them in the
 * configured database. Both methods follow the same path. Each rebuilds the shared reportTable
 * field and takes one bearer token from Common.GetAuthResult. It then calls the Graph owners
 * endpoint for each team, follows nextPage links, and adds one row per owner. The first method
 * finds the teams itself and keeps only guest owners; the second walks
 * Valuestore.SelectedTeamsList, keeps every owner and adds an owner count. Both use the one
 * reportTable field, so a call started before another finishes would replace the table that call
 * is filling.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net.Http;
using System.Web;
using System.Windows.Forms;
using MailSuite.Support;
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static NormeBex.Sample;
using Microsoft.Graph;
using Console = System.Console;

namespace NormeBex
{
    public partial class Sample
    {
        /// <summary>
        /// Lists the owners of every Graph group provisioned as a team and reports those whose user
        /// principal name carries the #EXT# marker used for guest accounts. Errors are logged, not
        /// thrown. A failure while reading one team's owners is logged and the next team is still
        /// processed. The finally block saves the rows gathered so far whatever happened.
        /// </summary>
        public void GetExternalTeamOwnersInfo(string UserName, string Password, string TableName, Runspace runspace, SqlConnection Connection, OleDbConnection oledbconn, SQLiteConnection sqliteConn, Int16 DBType, string Timestamp, Dictionary<Int16, string[]> dicProxy)
        {
            try
            {
                // reportTable is rebuilt here and set to null again in finally, so it holds rows
                // only during a call. AddReportColumns supplies its columns, which must include
                // every column name written below; otherwise adding that row throws, and the error
                // is logged.
                reportTable = new DataTable();
                AddReportColumns(reportTable, 40);
                object timestamp = null;
                try
                {
                    // The time is formatted with the invariant culture, so the MM/dd/yyyy text is
                    // the same on any machine locale, and ConvertValueToDbType then turns it into
                    // a DateTime value. If that throws, timestamp stays null. Every row of this
                    // call shares this one value.
                    timestamp = ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                }
                catch { }
                DataRow dr;
                #region GetMemberCount By Team Details
                try
                {
                    // The token is fetched once per call and is not refreshed while teams and
                    // pages are read.
                    string AppToken = Common.GetAuthResult();

                    HttpClient client = new HttpClient();
                    // Putting the token in the default headers sends it with every request below,
                    // including the nextPage URLs.
                    client.DefaultRequestHeaders.Add("Authorization", "Bearer " + AppToken);
                    // The OData filter keeps groups whose resourceProvisioningOptions contain
                    // 'Team', which is how Graph marks groups that back a team. The team list uses
                    // the beta endpoint, while owners are read from v1.0.
                    string uri = Valuestore.AzureResourceUrl + "/beta/groups?$filter=resourceProvisioningOptions/Any(x:x eq 'Team')";
                    // .Result blocks until the whole body is read, and an exception here leaves
                    // the section through its outer catch with no rows. The body is then
                    // HTML-decoded, so entities such as &amp; become plain characters before
                    // parsing. The owner responses below are not decoded.
                    HttpResponseMessage response = client.GetAsync(uri, HttpCompletionOption.ResponseContentRead).Result;
                    // Parse the JSON string
                    string responseContent = HttpUtility.HtmlDecode(response.Content.ReadAsStringAsync().Result);

                    taskStatus = string.Format("Processing teams external owners...");

                    try
                    {
                        // A failed status is only logged, with its reason and body, and parsing
                        // still goes ahead. An error body with no value array makes the loop below
                        // throw, which ends the section.
                        if (!response.IsSuccessStatusCode)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetExternalTeamOwnersInfo", response.ReasonPhrase);
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetExternalTeamOwnersInfo", responseContent);
                        }
                    }
                    catch
                    {
                    }

                    // The decoded content is parsed as it came, JSON escapes included; if that
                    // fails, the catch below parses it once more.
                    dynamic jsonObj = null;

                    try
                    {
                        jsonObj = JObject.Parse(responseContent);
                    }
                    catch (Exception ex)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetExternalTeamOwnersInfo-jsonText", ex.Message);
                        jsonObj = JObject.Parse(responseContent);
                    }

                    List<MailSuite.Support.GraphProperties.GroupPropertyBag> propertyList = new List<MailSuite.Support.GraphProperties.GroupPropertyBag>();
                    // Each value element is read through dynamic access. A team whose fields fail
                    // to convert is logged and left out, and the rest are kept.
                    foreach (var teamItem in jsonObj["value"])
                    {
                        try
                        {
                            MailSuite.Support.GraphProperties.GroupPropertyBag prop = new MailSuite.Support.GraphProperties.GroupPropertyBag();
                            prop.displayName = teamItem.displayName;
                            prop.mail = teamItem.mail;
                            prop.description = teamItem.description;
                            prop.id = teamItem.id;
                            prop.createdDateTime = teamItem.createdDateTime;
                            prop.visibility = teamItem.visibility;

                            propertyList.Add(prop);
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetExternalTeamOwnersInfo", ex.Message);
                        }
                    }
                    // Teams are handled in list order. The try inside the loop means a failing
                    // request, parse or page for one team is logged and the loop goes on to the
                    // next team.
                    foreach(var itm in propertyList)
                    {
                        try
                        {
                            string uri2 = Valuestore.AzureResourceUrl + "/v1.0/groups/" + itm.id + "/owners";

                            // A fresh RootObject per team starts with no nextPage, so the first
                            // pass uses the owners URL built above.
                            MailSuite.Support.GraphProperties.RootObject PropertyList = new MailSuite.Support.GraphProperties.RootObject();
                            List<MailSuite.Support.GraphProperties.PropertyBag> showingTheDetails = new List<MailSuite.Support.GraphProperties.PropertyBag>();

                            taskStatusAdditional = string.Format("Getting external owners of team '{0}' ", itm.displayName);
                            // Pages are fetched until a deserialized page has no nextPage.
                            // Example: owners split over two pages cause one request to uri2, one
                            // to the link from page one, and then the loop ends.
                            do
                            {
                                if (!string.IsNullOrEmpty(PropertyList.nextPage))
                                {
                                    uri2 = PropertyList.nextPage;
                                }

                                HttpResponseMessage response2 = client.GetAsync(uri2, HttpCompletionOption.ResponseContentRead).Result;
                                // Parse the JSON string
                                string responseContent2 = response2.Content.ReadAsStringAsync().Result;
                                try
                                {
                                    if (!response2.IsSuccessStatusCode)
                                    {
                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetExternalTeamOwnersInfo", response2.ReasonPhrase);
                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetExternalTeamOwnersInfo", responseContent2);
                                    }
                                }
                                catch
                                {
                                }

                                try
                                {
                                    PropertyList = Newtonsoft.Json.JsonConvert.DeserializeObject<MailSuite.Support.GraphProperties.RootObject>(responseContent2);
                                }
                                catch (Exception ex)
                                {
                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetExternalTeamOwnersInfo-jsonText", ex.Message);
                                    PropertyList = Newtonsoft.Json.JsonConvert.DeserializeObject<MailSuite.Support.GraphProperties.RootObject>(responseContent2);
                                }


                                // If a page deserializes without a value list, this loop throws
                                // and the team is dropped at that point. Rows already added for it
                                // stay in the table.
                                foreach (var row in PropertyList.value)
                                {
                                    try
                                    {
                                        // Lower-casing before Contains makes the test ignore case,
                                        // so the usual upper-case #EXT# matches. A null
                                        // userPrincipalName throws here; that owner is logged and
                                        // skipped.
                                        if (row.userPrincipalName.ToLower().Contains("#ext#"))
                                        {
                                            showingTheDetails.Add(row);

                                            // Only the team name and address and the owner's name
                                            // and UPN are filled. SessionIndex comes from the
                                            // shared sessionIndex field and CurrentDate from this
                                            // call's timestamp. Other columns keep their defaults.
                                            dr = reportTable.NewRow();
                                            dr["Teams Name"] = itm.displayName;
                                            dr["Address of Teams"] = itm.mail;
                                            dr["Member Name"] = row.displayName;
                                            dr["Mail Id"] = row.userPrincipalName;
                                            dr["SessionIndex"] = sessionIndex;
                                            dr["CurrentDate"] = timestamp;
                                            reportTable.Rows.Add(dr);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetExternalTeamOwnersInfo", ex.Message);
                                    }
                                }

                            }
                            while (!string.IsNullOrEmpty(PropertyList.nextPage));
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetExternalTeamOwnersInfo", ex.Message);
                        }
                    }
                }
                catch (Exception itemx)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetExternalTeamOwnersInfo", itemx.Message);
                }
                #endregion GetMemberCount By Team Details
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetExternalTeamOwnersInfo", ex.Message);
            }
            finally
            {
                try
                {
                    // The finally block runs even after an exception, so rows gathered before a
                    // failure are still written. SQL Server gets a bulk copy of reportTable only
                    // when it has rows. The Access and SQLite calls run even for an empty table
                    // and receive only the connection and table name.
                    if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                    {
                        if (reportTable.Rows.Count > 0)
                            BulkCopyToSql(TableName, reportTable, Connection);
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
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetExternalTeamOwnersInfo", "SqlCopy-" + "Method " + ex.Message);
                }
                try
                {
                    // Clearing and nulling come after the database write, so the rows are saved
                    // before they are dropped; the next call builds a new table.
                    reportTable.Rows.Clear();
                    reportTable = null;
                }
                catch (Exception ex)
                {
                }

            }
        }

        /// <summary>
        /// Reports every owner of the teams chosen in Valuestore.SelectedTeamsList, one row per
        /// owner, each carrying the team's total owner count. Unlike the external-owner report, the
        /// whole team loop sits in one try, so an error in one team stops the remaining teams. Rows
        /// already added are still saved in finally.
        /// </summary>
        public void GetTeamsOwnersInfo(string UserName, string Password, string TableName, Runspace runspace, SqlConnection Connection, OleDbConnection oledbconn, SQLiteConnection sqliteConn, Int16 DBType, string Timestamp, Dictionary<Int16, string[]> dicProxy)
        {
            try
            {
                // The progress fields are reset first so they hold no text from an earlier call.
                taskStatus = string.Empty;
                taskStatusAdditional = string.Empty;
                reportTable = new DataTable();
                AddReportColumns(reportTable, 37);
                object timestamp = null;
                try
                {
                    timestamp = ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                }
                catch { }
                DataRow dr;

                try
                {
                    string AppToken = Common.GetAuthResult();

                    HttpClient client = new HttpClient();
                    client.DefaultRequestHeaders.Add("Authorization", "Bearer " + AppToken);

                    var selteams = Valuestore.SelectedTeamsList;
                    foreach (TeamsReceipentCollection Eachteam in Valuestore.SelectedTeamsList)
                    {
                        // Tag is used as the group id in the owners URL, while lstName and
                        // lstEmailAddress fill the team columns of each row.
                        string uri = Valuestore.AzureResourceUrl + "/v1.0/groups/" + Eachteam.Tag + "/owners";

                        MailSuite.Support.GraphProperties.RootObject PropertyList = new MailSuite.Support.GraphProperties.RootObject();
                        List<MailSuite.Support.GraphProperties.PropertyBag> showingTheDetails = new List<MailSuite.Support.GraphProperties.PropertyBag>();

                        taskStatus = string.Format("Processing '{0}' team owners...", Eachteam.lstName);
                        // firstRow marks where this team's rows begin in the shared table, so the
                        // count loop after paging touches only them. Example: with 10 rows from
                        // earlier teams and 5 owners over two pages, rows 10 to 14 are filled and
                        // each gets "5".
                        int firstRow = reportTable.Rows.Count;
                        do
                        {
                            if (!string.IsNullOrEmpty(PropertyList.nextPage))
                            {
                                uri = PropertyList.nextPage;
                            }

                            // As above, the request blocks on .Result and reuses the one client
                            // and token for every team and page.
                            HttpResponseMessage response = client.GetAsync(uri, HttpCompletionOption.ResponseContentRead).Result;

                            // Parse the JSON string
                            string responseContent = response.Content.ReadAsStringAsync().Result;
                            try
                            {
                                if (!response.IsSuccessStatusCode)
                                {
                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsOwnersInfo", response.ReasonPhrase);
                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsOwnersInfo", responseContent);
                                }
                            }
                            catch
                            {
                            }
                            // Parsed as above, with the same content as the fallback when
                            // parsing fails.
                            try
                            {
                                // A failed status was only logged, so an error body is still
                                // deserialized. If it has no value list, the loop below throws and
                                // processing of all remaining teams ends.
                                PropertyList = JsonConvert.DeserializeObject<MailSuite.Support.GraphProperties.RootObject>(responseContent);
                            }
                            catch (Exception ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsOwnersInfo-jsonText", ex.Message);
                                PropertyList = JsonConvert.DeserializeObject<MailSuite.Support.GraphProperties.RootObject>(responseContent);
                            }

                            foreach (var row in PropertyList.value)
                            {
                                try
                                {
                                    taskStatusAdditional = string.Empty;
                                    // The owner is counted before its row is built, so an owner
                                    // whose row fails is still in the count even though it has no
                                    // row.
                                    showingTheDetails.Add(row);

                                    dr = reportTable.NewRow();
                                    dr["Teams Name"] = Eachteam.lstName;
                                    dr["Address of Teams"] = Eachteam.lstEmailAddress;
                                    dr["Owner Name"] = row.displayName;
                                    dr["Mail Address"] = row.userPrincipalName;
                                    dr["SessionIndex"] = sessionIndex;
                                    dr["CurrentDate"] = timestamp;
                                    reportTable.Rows.Add(dr);
                                }
                                catch (Exception itemx)
                                {
                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsOwnersInfo", itemx.Message);
                                }
                            }

                        }
                        while (!string.IsNullOrEmpty(PropertyList.nextPage));
                        // Every row of the team gets the count of owners over all its pages.
                        for (int i = firstRow; i < reportTable.Rows.Count; i++)
                            reportTable.Rows[i]["Number of Owners"] = showingTheDetails.Count.ToString();
                    }
                }
                catch(Exception ex)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsOwnersInfo", ex.Message);
                }

            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsOwnersInfo", ex.Message);
            }
            finally
            {
                try
                {
                    // Persistence works as in the external-owner report: a bulk copy to SQL Server
                    // only when rows exist, otherwise the Access or SQLite insert runs with the
                    // connection and table name.
                    if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                    {
                        if (reportTable.Rows.Count > 0)
                            BulkCopyToSql(TableName, reportTable, Connection);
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
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsOwnersInfo", "SqlCopy-" + "Method " + ex.Message);
                }
                try
                {
                    // The table is cleared and released only after the write above, so a failed
                    // write still leaves nothing behind for the next call.
                    reportTable.Rows.Clear();
                    reportTable = null;
                }
                catch (Exception ex)
                {
                }

            }

        }
    }
}

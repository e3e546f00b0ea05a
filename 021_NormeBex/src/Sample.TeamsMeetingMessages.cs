/*
 * Builds a report of Teams channel meeting messages and the people who replied to them, then
 * writes it to the database that DBType selects. For each selected team, it uses Microsoft Graph
 * to page through the team's channels, each channel's messages and each message's replies,
 * following @odata.nextLink for every list. For each message, it also reads the calendar event
 * that the message's first attachment points to. Each message gives one row per distinct reply
 * sender, with that sender's reply count, or a single row with an empty sender when no sender was
 * read. Rows collect in the shared reportTable field, which is rebuilt at the start, written in
 * the finally block and then cleared, so the write runs even when fetching stops part way.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security;
using Microsoft.Graph;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.UserProfiles;
using Microsoft.Online.SharePoint.TenantAdministration;
using Microsoft.Online.SharePoint.TenantManagement;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows.Forms;
using Pelvera.Office.Application;
using Pelvera.Office.Application.Logging;
using System.Web;

namespace NormeBex
{
    public partial class Sample
    {
        /// <summary>
        /// Only TableName, the three connections and DBType are used in the body; the results land
        /// in reportTable and in the database, not in a return value.
        /// </summary>
        public void GetTeamsMeetingsMessagesInfo(string UserName, string Password, string TableName, Runspace runspace, SqlConnection Connection, OleDbConnection oledbconn, SQLiteConnection sqliteConn, short DBType, string Timestamp, Dictionary<short, string[]> dicProxy)
        {
            // This outer try only catches failures in the setup below, because the work from
            // authentication onward has its own catch. The finally block runs after either path,
            // including after the early return.
            try
            {
                // A new table is built on each call, so rows from an earlier run never carry over.
                // taskStatus and taskStatusAdditional are shared fields that are reset here, and
                // taskStatus is overwritten below with the team and channel being processed.
                reportTable = new DataTable();
                taskStatus = string.Empty;
                taskStatusAdditional = string.Empty;
                AddReportColumns(reportTable, 48);
                // cDate stays null if the conversion below fails, and every row then stores null
                // in CurrentDate.
                var cDate = default(object);
                try
                {
                    // The current local time is formatted once, with a fixed month-first pattern
                    // and the invariant culture, so the text does not depend on the machine's
                    // culture. Every row from this run shares that one timestamp.
                    cDate = ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                }
                catch
                {
                }

                DataRow row;
                try
                {
                    string result = string.Empty;
                    // The token from GetAuthResult is used unchanged as a bearer token on every
                    // Graph request. A failure here is caught by the catch that logs -2, and no
                    // rows are produced.
                    result = MailSuite.Support.Common.GetAuthResult();
                    // A single client and header serve all requests in the run. Each call below
                    // blocks on .Result, so teams, channels, messages, events and replies are
                    // fetched one after another.
                    var client = new HttpClient();
                    client.DefaultRequestHeaders.Add("Authorization", "Bearer " + result);
                    // For each selected team, Tag is used as both the team id and the group id in
                    // the URLs below, and lstName and lstEmailAddress are copied into its rows.
                    var tmplRecepients = MailSuite.Support.Valuestore.SelectedTeamsList;
                    foreach (MailSuite.Support.TeamsReceipentCollection tmplCollection in tmplRecepients)
                    {
                        // A failure anywhere inside one team is logged as -3 and the loop moves to
                        // the next team. Rows already added for that team stay in reportTable.
                        try
                        {
                            // $select trims each channel to id and displayName, which are the only
                            // channel fields read below.
                            string url = string.Format(MailSuite.Support.Valuestore.AzureResourceUrl + "/beta/teams/{0}/channels?$select=id,displayName", tmplCollection.Tag);
                            string urlkeypair = string.Empty;
                            do
                            {
                                // On the first pass urlkeypair is empty, so the initial URL is
                                // used. Later passes use the full nextLink URL that Graph
                                // returned, which already carries its own paging query.
                                if (!string.IsNullOrEmpty(urlkeypair))
                                {
                                    url = urlkeypair;
                                }

                                HttpResponseMessage resultantMessagetest = client.GetAsync(url, HttpCompletionOption.ResponseContentRead).Result;
                                // The body is HTML-decoded before it is parsed. This happens only
                                // for the channel list, not for messages, events or replies.
                                var resulttest = HttpUtility.HtmlDecode(resultantMessagetest.Content.ReadAsStringAsync().Result);
                                taskStatus = string.Format("Processing '{0}' team channels...", tmplCollection.lstName);
                                try
                                {
                                    // A failed status is only logged here. The body is still
                                    // parsed below, and if it has no value array the enumeration
                                    // throws and the team's catch (-3) ends that team.
                                    if (resultantMessagetest.IsSuccessStatusCode == false)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsMeetingsMessagesInfo", resultantMessagetest.ReasonPhrase);
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsMeetingsMessagesInfo", resulttest);
                                    }
                                }
                                catch
                                {
                                }

                                dynamic dynObj = JObject.Parse(resulttest);
                                // When the page has no nextLink, urlkeypair ends up empty and the
                                // do-while stops after this page's channels.
                                urlkeypair = Convert.ToString(dynObj["@odata.nextLink"]);
                                foreach (dynamic channel in dynObj["value"])
                                {
                                    // Each channel has its own catch (-4), so a failure while
                                    // paging one channel's messages leaves the rest of that
                                    // channel unread and moves to the next channel.
                                    try
                                    {
                                        string urlchannel = MailSuite.Support.Valuestore.AzureResourceUrl + "/beta/teams/" + tmplCollection.Tag + "/channels/" + channel.id + "/messages";
                                        // The unpaged channel messages URL is kept because
                                        // urlchannel is replaced by nextLink URLs below, and the
                                        // replies URL must be built from the plain path.
                                        string urlchannelbase = urlchannel;
                                        string urlmessages = string.Empty;
                                        do
                                        {
                                            // This follows the same paging pattern as the channel
                                            // list: the first request uses the built URL, and
                                            // later requests use the returned nextLink.
                                            if (!string.IsNullOrEmpty(urlmessages))
                                            {
                                                urlchannel = urlmessages;
                                            }

                                            HttpResponseMessage resultantMessage = client.GetAsync(urlchannel, HttpCompletionOption.ResponseContentRead).Result;
                                            var resultmessage = resultantMessage.Content.ReadAsStringAsync().Result;
                                            // taskStatus now names both the team and the channel,
                                            // and it is refreshed for each page of messages.
                                            taskStatus = string.Format("Processing '{0}' team '{1}' channel...", tmplCollection.lstName, channel.displayName);
                                            try
                                            {
                                                if (resultantMessage.IsSuccessStatusCode == false)
                                                {
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsMeetingsMessagesInfo", resultantMessage.ReasonPhrase);
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsMeetingsMessagesInfo", resultmessage);
                                                }
                                            }
                                            catch
                                            {
                                            }

                                            dynamic dynobj = JObject.Parse(resultmessage);
                                            // The message pages loop until a page comes back
                                            // without a nextLink.
                                            urlmessages = Convert.ToString(dynobj["@odata.nextLink"]);
                                            foreach (dynamic mmsg in dynobj["value"])
                                            {
                                                // Each message has its own catch (-5). A message
                                                // with no attachments makes attachments[0] throw, so
                                                // it is skipped without a row, and the same happens
                                                // when the split below has fewer than four parts.
                                                try
                                                {
                                                    // These start empty, so any event field that cannot
                                                    // be read is stored as an empty string in the rows.
                                                    string messageInfo = string.Empty;
                                                    string startTime = string.Empty;
                                                    string endTime = string.Empty;
                                                    string location = string.Empty;
                                                    string organizer = string.Empty;
                                                    // The attachment content is split on double quotes
                                                    // rather than parsed. For content that begins
                                                    // {"key":"value", the parts are {, key, : and value,
                                                    // so index 3 holds the first property's value, which
                                                    // is used as the event id.
                                                    string[] idAttachments = Convert.ToString(mmsg.attachments[0].content.ToString()).Split('"');
                                                    // The event is read from the v1.0 groups endpoint,
                                                    // using the team's Tag as the group id, while
                                                    // channels and messages come from the beta endpoint.
                                                    var urleventMsg = MailSuite.Support.Valuestore.AzureResourceUrl + "/v1.0/groups/" + tmplCollection.Tag + "/events/" + idAttachments[3];
                                                    HttpResponseMessage resultantEventMsg = client.GetAsync(urleventMsg, HttpCompletionOption.ResponseContentRead).Result;
                                                    var resulteventMsg = resultantEventMsg.Content.ReadAsStringAsync().Result;
                                                    try
                                                    {
                                                        if (resultantEventMsg.IsSuccessStatusCode == false)
                                                        {
                                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsMeetingsMessagesInfo", resultantEventMsg.ReasonPhrase);
                                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsMeetingsMessagesInfo", resulteventMsg);
                                                        }
                                                    }
                                                    catch
                                                    {
                                                    }

                                                    // Rows are only produced when the event lookup
                                                    // succeeds. On a failed lookup, the message's
                                                    // replies are not requested and the message adds
                                                    // nothing to the report.
                                                    if (resultantEventMsg.IsSuccessStatusCode == true)
                                                    {
                                                        dynamic arrEventMsg = JObject.Parse(resulteventMsg);
                                                        try
                                                        {
                                                            // The dynamic JToken is converted to DateTime here.
                                                            // If start or end is missing or not a date, both
                                                            // times stay empty and -12 is logged.
                                                            DateTime utcStarttime = arrEventMsg["start"]["dateTime"];
                                                            DateTime utcEndtime = arrEventMsg["end"]["dateTime"];
                                                            // ToLocalTime converts from UTC when the parsed
                                                            // value is UTC or has an unspecified kind. ToString
                                                            // then uses the current culture, so the stored text
                                                            // varies with machine settings.
                                                            startTime = utcStarttime.ToLocalTime().ToString();
                                                            endTime = utcEndtime.ToLocalTime().ToString();
                                                        }
                                                        catch (Exception ev)
                                                        {
                                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsMeetingsMessagesInfo-12", ev.Message);
                                                        }

                                                        // Subject, location and organizer share one try
                                                        // block, kept apart from the times so that a missing
                                                        // field here does not blank the start and end. A
                                                        // throw on location leaves organizer empty, but
                                                        // subject has already been set.
                                                        try
                                                        {
                                                            messageInfo = arrEventMsg["subject"];
                                                            location = arrEventMsg["location"]["displayName"];
                                                            organizer = arrEventMsg["organizer"]["emailAddress"]["address"].ToString();
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsMeetingsMessagesInfo-11", ex.Message);
                                                        }

                                                        // The replies URL is built from the saved base path
                                                        // and the message id. Its paging cursor is
                                                        // urldetailedmessage, which is separate from the
                                                        // channel and message cursors.
                                                        string urlkeymessages = urlchannelbase + "/" + mmsg.id + "/replies";
                                                        string urldetailedmessage = string.Empty;
                                                        // A new list for each message, so reply counts never
                                                        // mix across messages.
                                                        List<string> SenderList = new List<string>();
                                                        do
                                                        {
                                                            // This is the same first-URL-then-nextLink paging as
                                                            // above, applied to the replies of one message.
                                                            if (!string.IsNullOrEmpty(urldetailedmessage))
                                                            {
                                                                urlkeymessages = urldetailedmessage;
                                                            }

                                                            HttpResponseMessage resultantMessageDetailed = client.GetAsync(urlkeymessages, HttpCompletionOption.ResponseContentRead).Result;
                                                            var resultmessageDetailed = resultantMessageDetailed.Content.ReadAsStringAsync().Result;
                                                            try
                                                            {
                                                                if (resultantMessageDetailed.IsSuccessStatusCode == false)
                                                                {
                                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsMeetingsMessagesInfo", resultantMessageDetailed.ReasonPhrase);
                                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsMeetingsMessagesInfo", resultmessageDetailed);
                                                                }
                                                            }
                                                            catch
                                                            {
                                                            }

                                                            dynamic dynobjmsgdetailed = JObject.Parse(resultmessageDetailed);
                                                            urldetailedmessage = Convert.ToString(dynobjmsgdetailed["@odata.nextLink"]);
                                                            // SenderList collects senders across all pages of
                                                            // replies, and rows are written once the last page
                                                            // has been read.
                                                            foreach (dynamic msgDetail in dynobjmsgdetailed["value"])
                                                            {
                                                                try
                                                                {
                                                                    // A reply whose from.user is missing or null throws
                                                                    // here. It is logged as -8 and left out of
                                                                    // SenderList.
                                                                    string strSenderMessage = msgDetail["from"]["user"]["displayName"].ToString();
                                                                    SenderList.Add(strSenderMessage);
                                                                }
                                                                catch (Exception ec)
                                                                {
                                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsMeetingsMessagesInfo-8", ec.Message);
                                                                }
                                                            }

                                                            // Inside a do-while, continue jumps to the while
                                                            // condition. The condition is true because
                                                            // urldetailedmessage is not empty, so the next page
                                                            // of replies is fetched before any row is built.
                                                            if (!string.IsNullOrEmpty(urldetailedmessage))
                                                            {
                                                                continue;
                                                            }

                                                            // uniqueList records senders that already have a
                                                            // row. List.Contains compares names exactly as
                                                            // stored.
                                                            var uniqueList = new List<string>();
                                                            // A message with no readable senders still produces a
                                                            // single row with empty Sender and zero counts. This
                                                            // keeps meetings with no replies in the report.
                                                            if (SenderList.Count > 0)
                                                            {
                                                                // SenderList keeps reply order, so rows come out in
                                                                // the order each sender first appears among the
                                                                // replies.
                                                                foreach (string strSender in SenderList)
                                                                {
                                                                    // The anonymous object only wraps the name, and
                                                                    // ss.sender is that same string.
                                                                    var ss = new { sender = strSender };
                                                                    if (uniqueList.Contains(ss.sender) == false)
                                                                    {
                                                                        try
                                                                        {
                                                                            uniqueList.Add(ss.sender);
                                                                            // This holds the number of replies to this message from
                                                                            // this sender. Total Count is the number of replies
                                                                            // to the message that had a readable sender, so a reply
                                                                            // without a from.user is left out of both.
                                                                            IEnumerable<string> filteredAlertsDetailed = (from string s1 in SenderList select s1).Where(s1 => string.Equals(ss.sender, s1, StringComparison.OrdinalIgnoreCase));
                                                                            // Example: if the replies come from Ann, Bob and
                                                                            // Ann, this adds two rows: Ann with Count 2 and Bob
                                                                            // with Count 1, both with Total Count 3.
                                                                            row = reportTable.NewRow();
                                                                            row["Teams Name"] = tmplCollection.lstName;
                                                                            row["Address of Teams"] = tmplCollection.lstEmailAddress;
                                                                            row["Subject"] = messageInfo;
                                                                            row["Channel"] = channel.displayName;
                                                                            row["Start Time"] = startTime;
                                                                            row["End Time"] = endTime;
                                                                            row["Location"] = location;
                                                                            row["Organizer"] = organizer;
                                                                            row["Sender"] = ss.sender;
                                                                            // Count() runs the case-insensitive filter over the
                                                                            // whole SenderList each time, so it counts every
                                                                            // reply from this sender across all pages.
                                                                            row["Count"] = filteredAlertsDetailed.Count();
                                                                            // Total Count is the same for every row of one
                                                                            // message, so summing Count over those rows gives it
                                                                            // back.
                                                                            row["Total Count"] = Convert.ToString(SenderList.Count);
                                                                            // sessionIndex is a shared field that is not set in
                                                                            // this method, and each row takes whatever value it
                                                                            // holds at this point.
                                                                            row["SessionIndex"] = sessionIndex;
                                                                            row["CurrentDate"] = cDate;
                                                                            reportTable.Rows.Add(row);
                                                                        }
                                                                        catch (Exception ex)
                                                                        {
                                                                            // A failure while filling or adding one row is
                                                                            // logged as -7, and the other senders' rows are
                                                                            // still built.
                                                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsMeetingsMessagesInfo-7", ex.Message);
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            else
                                                            {
                                                                try
                                                                {
                                                                    row = reportTable.NewRow();
                                                                    row["Teams Name"] = tmplCollection.lstName;
                                                                    row["Address of Teams"] = tmplCollection.lstEmailAddress;
                                                                    row["Subject"] = messageInfo;
                                                                    row["Channel"] = channel.displayName;
                                                                    row["Start Time"] = startTime;
                                                                    row["End Time"] = endTime;
                                                                    row["Location"] = location;
                                                                    row["Organizer"] = organizer;
                                                                    row["Sender"] = string.Empty;
                                                                    row["Count"] = 0;
                                                                    // Count and Total Count are zero here, so a meeting
                                                                    // with no counted replies can be told apart from one
                                                                    // that has replies.
                                                                    row["Total Count"] = 0;
                                                                    row["SessionIndex"] = sessionIndex;
                                                                    row["CurrentDate"] = cDate;
                                                                    reportTable.Rows.Add(row);
                                                                }
                                                                catch (Exception eo)
                                                                {
                                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsMeetingsMessagesInfo-6", eo.Message);
                                                                }
                                                            }
                                                        }
                                                        while (!string.IsNullOrEmpty(urldetailedmessage));
                                                    }
                                                }
                                                catch (Exception ec)
                                                {
                                                    // Rows already added for this message stay in the
                                                    // table when a later step for it fails.
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsMeetingsMessagesInfo-5", ec.Message);
                                                }
                                            }
                                        }
                                        while (!string.IsNullOrEmpty(urlmessages));
                                    }
                                    catch (Exception ec)
                                    {
                                        // Logging -4 ends the current channel only. The next
                                        // channel on the same page is still processed.
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsMeetingsMessagesInfo-4", ec.Message);
                                    }
                                }
                            }
                            while (!string.IsNullOrEmpty(urlkeypair));
                        }
                        catch (Exception ex)
                        {
                            // Logging -3 leaves other teams unaffected, and the foreach continues
                            // with the next selected team.
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsMeetingsMessagesInfo-3", ex.Message);
                        }
                    }
                }
                catch (Exception ev)
                {
                    // This catch covers failures outside any single team, such as getting the
                    // token, reading the selected list, or the -3 logging itself throwing.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsMeetingsMessagesInfo-2", ev.Message);
                }

                // The return still passes through the finally block below, so the database write
                // also happens on the normal path.
                return;
            }
            catch (Exception ev)
            {
                // Logged as -1, this catches only setup failures, such as AddReportColumns
                // throwing before the inner try starts.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsMeetingsMessagesInfo-1", ev.Message);
            }
            finally
            {
                try
                {
                    // DBType selects the target: 1 is SQL Server, 0 is Access via OleDb, and any
                    // other value is SQLite. Only the SQL Server path skips an empty table. The
                    // other two are always called, and they take the table name without
                    // reportTable as an argument.
                    if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                    {
                        // The row count check means an empty report makes no bulk copy call.
                        if (reportTable.Rows.Count > 0)
                        {
                            BulkCopyToSql(TableName, reportTable, Connection);
                        }
                    }
                    else if (DBType == (short)MailSuite.Support.DBType.Access)
                    {
                        // InsertIntoMdb gets the connection and table name but not reportTable.
                        InsertIntoMdb(oledbconn, TableName);
                    }
                    else
                    {
                        InsertIntoSqlite(sqliteConn, TableName);
                    }
                }
                catch (Exception ex)
                {
                    // A failure in any of the three write paths is logged under a different method
                    // name than the fetch errors. Cleanup below still runs.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsMeetingsInfo", "SqlCopy-Method " + ex.Message);
                }
                
                try
                {
                    // If reportTable was never assigned, clearing it throws, and the empty catch
                    // hides that.
                    reportTable.Rows.Clear();
                    // The table is cleared only after the write above has finished, because
                    // clearing it first would leave nothing to store. Setting it to null releases
                    // the rows until the next call builds a new table.
                    reportTable = null;
                }
                catch (Exception)
                {
                }
            }
        }
    }
}

/*
 * Builds a calendar-event report for each team in Valuestore.SelectedTeamsList. It calls the
 * "/v1.0/groups/{Tag}/events" endpoint under Valuestore.AzureResourceUrl with a bearer token,
 * follows "@odata.nextLink" pages, and turns each event into one row of the shared reportTable
 * field. A row holds the team's name and address, local start and end times, location, subject,
 * importance, reminder, organizer, attendee lists, a readable recurrence text, the sessionIndex
 * field and the run timestamp. Errors are caught and logged per event section, per team and at
 * method level, so a failure loses only the part it hits. A finally block then stores the table in
 * SQL Server, Access or SQLite according to DBType, empties it and sets the field to null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Globalization;
using System.Net.Http;
using MailSuite.Support;

namespace NormeBex
{
    public partial class Sample
    { 
        /// <summary>
        /// Returns nothing and lets no exception out, because every level below catches and logs.
        /// Its results are the rows written through the storage helper chosen by DBType, using
        /// TableName and the connection that matches that type, plus progress text left in the
        /// taskStatus field while it runs.
        /// </summary>
        public void GetTeamsMeetingsInfo(string UserName, string Password, string TableName, System.Management.Automation.Runspaces.Runspace runspace, SqlConnection Connection, OleDbConnection oledbconn, SQLiteConnection sqliteConn, short DBType, string Timestamp, Dictionary<short, string[]> dicProxy)
        {
            // Each of the nested try blocks catches and logs under the same module and method
            // label. A failure at any level stops collection at that level, and the outer finally
            // still stores whatever rows were already added.
            try
            {
                try
                {

                    try
                    {
                        // A new table is created on each call, replacing whatever the field held.
                        // The status fields are reset so that text from an earlier run does not
                        // linger.
                        reportTable = new System.Data.DataTable();
                        taskStatus = string.Empty;
                        taskStatusAdditional = string.Empty;

                        // The columns must exist before any row is filled. Every cell below is set
                        // by column name, and assigning a name that AddReportColumns did not add
                        // throws.
                        AddReportColumns(reportTable, 41);

                        // The run timestamp is taken once, formatted with the invariant culture as
                        // MM/dd/yyyy HH:mm:ss, and converted by ConvertValueToDbType. If that
                        // conversion throws, currentDate stays null, and null is what each row is
                        // given.
                        object currentDate = null;
                        try
                        {
                            currentDate = ConvertValueToDbType(System.DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                        }
                        catch
                        {
                        }

                        try
                        {
                            DataRow dtRow;
                            // The token from Common.GetAuthResult is attached once as a bearer
                            // header to one HttpClient, which then serves every team and every
                            // page. All requests in this call therefore carry the same token.
                            string authResult = Common.GetAuthResult();

                            var http = new HttpClient();
                            http.DefaultRequestHeaders.Add("Authorization", "Bearer " + authResult);

                            var selectedTeamsList = Valuestore.SelectedTeamsList;

                            // Each selected team is handled on its own. Its Tag goes into the
                            // request URL, and its lstName and lstEmailAddress go into every row
                            // built from its events. An exception while handling it is logged by
                            // the catch at the end of this loop, and the next team starts.
                            foreach (TeamsReceipentCollection collList in Valuestore.SelectedTeamsList)
                            {
                                try
                                {
                                    string apiUrl = Valuestore.AzureResourceUrl + "/v1.0/groups/" + collList.Tag + "/events";
                                    // nextLink starts empty, so the first pass requests the team's
                                    // base events URL. Each later pass uses the link that the
                                    // previous page returned.
                                    string nextLink = string.Empty;

                                    // The do-while sends at least one request per team and repeats
                                    // while a page carries "@odata.nextLink". When that property
                                    // is absent the indexer yields null and the loop ends.
                                    // Example: a team whose events span three pages makes three
                                    // requests, and the third page returns no next link.
                                    do
                                    {
                                        if (!string.IsNullOrEmpty(nextLink))
                                        {
                                            apiUrl = nextLink;
                                        }

                                        // Blocks on .Result for both the request and the body. A
                                        // network failure surfaces here as an exception that the
                                        // per-team handler catches, so that page adds no rows.
                                        var response = http.GetAsync(apiUrl, HttpCompletionOption.ResponseContentRead).Result;
                                        // The body is parsed as JSON as received. The subject and
                                        // location are HTML-decoded afterwards, so entity-encoded
                                        // characters in them reach the row as plain text.
                                        string content = response.Content.ReadAsStringAsync().Result;

                                        // Set on every page, so taskStatus names the team
                                        // currently being fetched.
                                        taskStatus = string.Format("Processing '{0}' team events...", collList.lstName);

                                        try
                                        {
                                            // A failed status is only logged, with both the reason
                                            // phrase and the body. Parsing still goes on. If the
                                            // body is not JSON, or has no "value" array, the parse
                                            // or the loop over it throws, and the per-team catch
                                            // logs that and moves on to the next team.
                                            if (!(response.IsSuccessStatusCode))
                                            {
                                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsMeetingsInfo", response.ReasonPhrase);
                                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsMeetingsInfo", content);
                                            }
                                        }
                                        catch
                                        {
                                        }

                                        dynamic jObj = Newtonsoft.Json.Linq.JObject.Parse(content);

                                        nextLink = jObj["@odata.nextLink"];

                                        // Each element of "value" becomes one row. The organizer,
                                        // attendee and recurrence sections each have their own
                                        // try, so a failure there is logged, leaves only that
                                        // section's columns unset, and the row is still added.
                                        foreach (var item in jObj["value"])
                                        {
                                            dtRow = reportTable.NewRow();
                                            dtRow["Teams Name"] = collList.lstName;
                                            dtRow["Address of Teams"] = collList.lstEmailAddress;
                                            // The dateTime values are converted to DateTime
                                            // through the dynamic binder. These lines sit outside
                                            // any section try, so a missing or unconvertible value
                                            // is caught by the per-team handler and ends that
                                            // team's processing.
                                            DateTime startDate = item.start["dateTime"];
                                            DateTime endDate = item.end["dateTime"];

                                            // ToLocalTime treats a DateTime of Unspecified kind as
                                            // UTC and converts it to the machine's zone. The
                                            // result is formatted with the current culture's
                                            // default pattern, unlike the invariant pattern used
                                            // for currentDate.
                                            dtRow["Start Time"] = startDate.ToLocalTime().ToString();
                                            dtRow["End Time"] = endDate.ToLocalTime().ToString();
                                            // Cast to string first, so that HtmlDecode receives
                                            // text rather than a JSON token.
                                            dtRow["Location"] = System.Web.HttpUtility.HtmlDecode((string)item.location["displayName"]);
                                            dtRow["Subject"] = System.Web.HttpUtility.HtmlDecode((string)item.subject);
                                            // Importance and reminder minutes are assigned
                                            // straight from the JSON tokens, with no explicit
                                            // conversion in this method.
                                            dtRow["Importance"] = item.importance;
                                            dtRow["Reminder before start (in mins)"] = item.reminderMinutesBeforeStart;
                                            try
                                            {
                                                // Builds a comma-separated list by putting ", "
                                                // before each value and then trimming the leading
                                                // comma and the spaces. Each property of the
                                                // organizer object is visited and its "address" is
                                                // read. Example: one property holding address x
                                                // gives ", x", which becomes "x".
                                                string organizerName = string.Empty;
                                                foreach (var organizerProperty in item.organizer)
                                                {
                                                    {
                                                        organizerName += ", " + organizerProperty.Value["address"];
                                                    }
                                                }
                                                string org = organizerName.TrimStart(',').Trim();
                                                dtRow["Organizer"] = org;
                                            }
                                            catch (Exception ex)
                                            {
                                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsMeetingsInfo - getparentlicense", ex.Message);
                                            }

                                            try
                                            {
                                                // Attendees whose type is "required" or "optional"
                                                // go to the matching list, and any other type is
                                                // left out of both. Example: required r1 and r2 and
                                                // optional o1 build ", r1, r2" and ", o1", which are
                                                // trimmed to "r1, r2" and "o1".
                                                string requiredAttendees = string.Empty;
                                                string optionalAttendees = string.Empty;
                                                foreach (var attendee in item.attendees)
                                                {
                                                    string attendeeType = attendee.type;
                                                    if (attendeeType == "required")
                                                    {
                                                        requiredAttendees += ", " + attendee["emailAddress"]["address"];                                                        
                                                    }
                                                    else if (attendeeType == "optional")
                                                    {
                                                        optionalAttendees += ", " + attendee["emailAddress"]["address"];
                                                    }
                                                }

                                                string rAtt = requiredAttendees.TrimStart(',').Trim();
                                                string oAtt = optionalAttendees.TrimStart(',').Trim();

                                                taskStatusAdditional = string.Empty;
                                                dtRow["Required Attendees"] = rAtt;
                                                dtRow["Optional Attendees"] = oAtt;
                                            }
                                            catch (Exception ex)
                                            {
                                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsMeetingsInfo - getparentlicense", ex.Message);
                                            }

                                            try
                                            {
                                                // recurrence holds the pattern text and
                                                // endDateChoice holds the range end. Both start
                                                // empty, so an event with no recognized pattern or
                                                // range gets an empty Recurrence column.
                                                string recurrence = string.Empty;
                                                string recur = string.Empty, interval = string.Empty, month = string.Empty, dayOfMonth = string.Empty, firstDayOfWeek = string.Empty, index = string.Empty;
                                                string endDateChoice = string.Empty;
                                                string callDate, callTime = string.Empty;
                                                taskStatusAdditional = string.Empty;
                                                // Each child property of the recurrence object is
                                                // visited, and its "type" picks the branch. Pattern
                                                // types build the readable text, while "noEnd" and
                                                // "endDate" only record range fields. The two kinds
                                                // write different variables, so the order of the
                                                // properties does not change the result.
                                                foreach (var jRecurrence in item.recurrence)
                                                {
                                                    string type = jRecurrence.Value["type"];

                                                    // Example: interval 2 with a local start of 08:00
                                                    // gives "Occurs every 2 day @ 08:00". In every
                                                    // branch, the time shown is the event's own start
                                                    // converted to local time.
                                                    if (type == "daily")
                                                    {
                                                        interval = jRecurrence.Value["interval"];
                                                        month = jRecurrence.Value["month"];
                                                        dayOfMonth = jRecurrence.Value["dayOfMonth"];
                                                        firstDayOfWeek = jRecurrence.Value["firstDayOfWeek"];
                                                        index = jRecurrence.Value["index"];

                                                        recurrence = "Occurs every " + interval + " day" + " @ " + startDate.ToLocalTime().ToString("HH:mm");
                                                    }
                                                    else if (type == "relativeMonthly")
                                                    {
                                                        interval = jRecurrence.Value["interval"];
                                                        month = jRecurrence.Value["month"];
                                                        dayOfMonth = jRecurrence.Value["dayOfMonth"];
                                                        string daysOfWeek = string.Empty;
                                                        firstDayOfWeek = jRecurrence.Value["firstDayOfWeek"];
                                                        index = jRecurrence.Value["index"];

                                                        // The weekday names are joined with nothing between
                                                        // them, so a single day such as "tuesday" is kept as
                                                        // it is.
                                                        foreach (var day in jRecurrence.Value["daysOfWeek"])
                                                        {
                                                            daysOfWeek += day.Value;
                                                        }

                                                        // Three cases apply. Interval 1 with index "third"
                                                        // and only Wednesday gets a fixed phrase. Any other
                                                        // interval of 1 names the index and the day.
                                                        // Otherwise the interval is added. Example: interval
                                                        // 2, index "first", day "monday" and start 14:00
                                                        // give "Occurs every 2 month on first monday @
                                                        // 14:00".
                                                        if (interval == "1" && index == "third" && daysOfWeek == "wednesday")
                                                        {
                                                            recurrence = "Every third Wednesday" + " @ " + startDate.ToLocalTime().ToString("HH:mm");
                                                        }
                                                        else if (interval == "1")
                                                        {
                                                            recurrence = "Occurs every month on " + index + " " + daysOfWeek +
                                                                " @ " + startDate.ToLocalTime().ToString("HH:mm");
                                                        }
                                                        else
                                                        {
                                                            recurrence = "Occurs every " + interval + " month on " + index + " " + daysOfWeek +
                                                                " @ " + startDate.ToLocalTime().ToString("HH:mm");
                                                        }
                                                    }
                                                    else if (type == "absoluteMonthly")
                                                    {
                                                        interval = jRecurrence.Value["interval"];
                                                        month = jRecurrence.Value["month"];
                                                        dayOfMonth = jRecurrence.Value["dayOfMonth"];
                                                        firstDayOfWeek = jRecurrence.Value["firstDayOfWeek"];
                                                        index = jRecurrence.Value["index"];

                                                        // Example: interval 1, dayOfMonth 15 and start 09:00
                                                        // give "Occurs every month on day 15 @ 09:00". Other
                                                        // intervals put the interval before "month".
                                                        if (interval == "1")
                                                        {
                                                            recurrence = "Occurs every month on day " + dayOfMonth + " @ " + startDate.ToLocalTime().ToString("HH:mm");
                                                        }
                                                        else
                                                        {
                                                            recurrence = "Occurs every " + interval + "month on day " + dayOfMonth + " @ " + startDate.ToLocalTime().ToString("HH:mm");
                                                        }

                                                    }
                                                    else if (type == "weekly")
                                                    {
                                                        interval = jRecurrence.Value["interval"];
                                                        month = jRecurrence.Value["month"];
                                                        dayOfMonth = jRecurrence.Value["dayOfMonth"];
                                                        string daysOfWeek = string.Empty;
                                                        firstDayOfWeek = jRecurrence.Value["firstDayOfWeek"];
                                                        index = jRecurrence.Value["index"];

                                                        // Weekly days are joined with ", " and the leading
                                                        // comma is trimmed. Example: monday and wednesday
                                                        // with interval 1 and start 09:30 build ", monday,
                                                        // wednesday" and give "Occurs every monday,
                                                        // wednesday @ 09:30". With interval 2 the text
                                                        // starts "Occurs 2 weeks on".
                                                        foreach (var day in jRecurrence.Value["daysOfWeek"])
                                                        {
                                                            daysOfWeek += ", " + day.Value;
                                                        }

                                                        if (interval == "1")
                                                        {
                                                            recurrence = "Occurs every " +
                                                                daysOfWeek.TrimStart(',').Trim() + " @ " + startDate.ToLocalTime().ToString("HH:mm");
                                                        }
                                                        else
                                                        {
                                                            recurrence = "Occurs " + interval + " weeks on " +
                                                                daysOfWeek.TrimStart(',').Trim() + " @ " + startDate.ToLocalTime().ToString("HH:mm");
                                                        }
                                                    }
                                                    else if (type == "absoluteYearly")
                                                    {
                                                        interval = jRecurrence.Value["interval"];
                                                        month = jRecurrence.Value["month"];
                                                        dayOfMonth = jRecurrence.Value["dayOfMonth"];
                                                        firstDayOfWeek = jRecurrence.Value["firstDayOfWeek"];
                                                        index = jRecurrence.Value["index"];

                                                        string mth = string.Empty;
                                                        // Maps the month number, read as text, to a month
                                                        // name. A value outside "1" to "12" leaves mth
                                                        // empty, and the text then has no month. Example:
                                                        // month 3, dayOfMonth 15 and start 09:00 give
                                                        // "Occurs every March 15 @ 09:00".
                                                        switch (month)
                                                        {
                                                            case "1":
                                                                mth = "January";
                                                                break;
                                                            case "2":
                                                                mth = "Febraury";
                                                                break;
                                                            case "3":
                                                                mth = "March";
                                                                break;
                                                            case "4":
                                                                mth = "April";
                                                                break;
                                                            case "5":
                                                                mth = "May";
                                                                break;
                                                            case "6":
                                                                mth = "June";
                                                                break;
                                                            case "7":
                                                                mth = "July";
                                                                break;
                                                            case "8":
                                                                mth = "August";
                                                                break;
                                                            case "9":
                                                                mth = "September";
                                                                break;
                                                            case "10":
                                                                mth = "October";
                                                                break;
                                                            case "11":
                                                                mth = "November";
                                                                break;
                                                            case "12":
                                                                mth = "December";
                                                                break;
                                                        }

                                                        recurrence = "Occurs every " + mth + " " + dayOfMonth + " @ " +
                                                                startDate.ToLocalTime().ToString("HH:mm");
                                                    }
                                                    else if (type == "relativeYearly")
                                                    {
                                                        interval = jRecurrence.Value["interval"];
                                                        month = jRecurrence.Value["month"];
                                                        dayOfMonth = jRecurrence.Value["dayOfMonth"];
                                                        firstDayOfWeek = jRecurrence.Value["firstDayOfWeek"];
                                                        index = jRecurrence.Value["index"];

                                                        string mth = string.Empty;
                                                        // Uses the same month mapping as the branch above,
                                                        // and takes the weekday from firstDayOfWeek.
                                                        // Example: interval 1, index "first", firstDayOfWeek
                                                        // "sunday", month 6 and start 10:00 give "Occurs
                                                        // every first sunday of June @ 10:00".
                                                        switch (month)
                                                        {
                                                            case "1":
                                                                mth = "January";
                                                                break;
                                                            case "2":
                                                                mth = "Febraury";
                                                                break;
                                                            case "3":
                                                                mth = "March";
                                                                break;
                                                            case "4":
                                                                mth = "April";
                                                                break;
                                                            case "5":
                                                                mth = "May";
                                                                break;
                                                            case "6":
                                                                mth = "June";
                                                                break;
                                                            case "7":
                                                                mth = "July";
                                                                break;
                                                            case "8":
                                                                mth = "August";
                                                                break;
                                                            case "9":
                                                                mth = "September";
                                                                break;
                                                            case "10":
                                                                mth = "October";
                                                                break;
                                                            case "11":
                                                                mth = "November";
                                                                break;
                                                            case "12":
                                                                mth = "December";
                                                                break;
                                                        }

                                                        if (interval == "1")
                                                        {
                                                            recurrence = "Occurs every " + index + " " + firstDayOfWeek + " of " + mth + " @ " +
                                                            startDate.ToLocalTime().ToString("HH:mm");
                                                        }
                                                        else
                                                        {
                                                            recurrence = "Occurs every " + interval + " year on the" + index + " " + firstDayOfWeek + " @ " +
                                                            startDate.ToLocalTime().ToString("HH:mm");
                                                        }
                                                    }
                                                    else if (type == "noEnd")
                                                    {
                                                        // Range entries fill only endDateChoice, callDate
                                                        // and callTime and leave the pattern text untouched.
                                                        // The end date is applied to the text after the
                                                        // loop.
                                                        callDate = jRecurrence.Value["startDate"];
                                                        endDateChoice = jRecurrence.Value["endDate"];
                                                        callTime = jRecurrence.Value["recurrenceTimeZone"];
                                                        string numger = jRecurrence.Value["numberOfOccurrences"];
                                                    }
                                                    else if (type == "endDate")
                                                    {
                                                        callDate = jRecurrence.Value["startDate"];
                                                        endDateChoice = jRecurrence.Value["endDate"];
                                                        callTime = jRecurrence.Value["recurrenceTimeZone"];
                                                        string numger = jRecurrence.Value["numberOfOccurrences"];
                                                    }
                                                }
                                                
                                                // An end date of "0001-01-01" is taken to mean the
                                                // series has no end, so only the pattern text is
                                                // kept. An empty end date, as with no range entry or
                                                // a numbered range, also keeps only the pattern text.
                                                // Any other value adds " until " and that value.
                                                if (endDateChoice == "0001-01-01" || string.IsNullOrEmpty(endDateChoice))
                                                {
                                                    recur = recurrence;
                                                }
                                                else if (endDateChoice != "0001-01-01")
                                                {
                                                    recur = recurrence + " until " + endDateChoice + " ";
                                                }

                                                // Reached only if every step of this section
                                                // succeeded. A throw anywhere above leaves the
                                                // Recurrence column unset for this row.
                                                dtRow["Recurrence"] = recur;                                                
                                            }
                                            catch (Exception ex)
                                            {
                                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getlicenseinfouser - getparentlicense", ex.Message);
                                            }

                                            // Both values are the same for every row built in this
                                            // call.
                                            dtRow["SessionIndex"] = sessionIndex;
                                            dtRow["CurrentDate"] = currentDate;

                                            // The row is added only here, after all sections. An
                                            // exception thrown outside the section tries, for
                                            // example from the start or end time, leaves this
                                            // event out entirely.
                                            reportTable.Rows.Add(dtRow);
                                        }
                                    }
                                    while (!string.IsNullOrEmpty(nextLink));

                                }
                                catch (Exception ex)
                                {
                                    // Logs the error and continues with the next team. Rows
                                    // already added for this team, from earlier pages or from
                                    // earlier events on the failing page, stay in the table.
                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsMeetingsInfo", ex.Message);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsMeetingsInfo", ex.Message);
                        }
                    }
                    catch (Exception ex)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsMeetingsInfo", ex.Message);
                    }
                }
                catch (Exception ex)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsMeetingsInfo", ex.Message);
                }                
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsMeetingsInfo", ex.Message);
            }
            finally
            {
                try
                {
                    // The finally runs after any outcome above, so rows gathered before a failure
                    // are still stored. SQL Server gets a bulk copy only when the table has rows.
                    // The Access and SQLite helpers are called even with no rows and receive only
                    // the connection and the table name.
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
                    // A storage failure is logged with a "SqlCopy-Method" prefix, which tells it
                    // apart from collection errors. The inner finally still runs.
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsMeetingsInfo", "SqlCopy-Method " + ex.Message);
                }
                finally
                {
                    try
                    {
                        // Clearing and nulling happen only after the storage calls return, so
                        // those calls see the full table. Afterwards the field stays null until
                        // the next call creates a new table, and the empty catch keeps any failure
                        // here inside the method.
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
}

/*
 * Fetches calendar events for each selected team from the groups events endpoint and turns each
 * event into one row of the shared reportTable field, following the "@odata.nextLink" paging until
 * a page has no next link. Each row gets the team name and address, the start and end times,
 * location, subject, importance, reminder, organizer, attendees split into required and optional,
 * and a readable recurrence text. Progress goes into the taskStatus and taskStatusAdditional
 * fields, and errors are written to the shared error log instead of being thrown. A finally block
 * then writes the collected rows to SQL Server, Access or SQLite according to DBType, and clears
 * the table and sets it to null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Globalization;
using System.Management.Automation.Runspaces;
using System.Net.Http;

namespace NormeBex
{
    public partial class Sample
    {
        /// <summary>
        /// Nothing is thrown to the caller, because each level catches and logs. The finally block
        /// runs the database write even when fetching stops partway, so rows already collected for
        /// earlier teams are still saved.
        /// </summary>
        public void GetTeamsEventAnalyticsInfo(string UserName, string Password, string TableName, Runspace runspace, SqlConnection Connection, OleDbConnection oledbconn,
            SQLiteConnection sqliteConn, Int16 DBType, string Timestamp, Dictionary<Int16, string[]> dicProxy)
        {
            try
            {

                #region Excel File for Reporting

                // A new table replaces the shared field on each call, so rows from an earlier run
                // are never mixed in.
                reportTable = new DataTable();

                // The columns must exist before NewRow is called below, because every cell is set
                // by column name, and an unknown name would throw.
                AddReportColumns(reportTable, 45);
                // If the conversion fails, this stays null and every row's CurrentDate cell is
                // null.
                object currentTimeStampValue = null;
                try
                {
                    // The timestamp is formatted with the invariant culture as month/day/year with
                    // 24-hour time, so the text does not depend on the machine's regional settings
                    // before it is converted.
                    currentTimeStampValue = ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                }
                catch { }
                DataRow dr;
                try
                {
                    // One bearer token and one client serve every team and every page of this run.
                    string AuthResult = MailSuite.Support.Common.GetAuthResult();
                    HttpClient client = new HttpClient();
                    client.DefaultRequestHeaders.Add("Authorization", "Bearer " + AuthResult);

                    // Each team's Tag is put into the URL as the group id, and lstName and
                    // lstEmailAddress fill the name columns.
                    foreach (var teams in MailSuite.Support.Valuestore.SelectedTeamsList)
                    {
                        try
                        {
                            // This URL is used only for the first page. Later pages replace it
                            // with the next link, which is a full URL already.
                            var url = MailSuite.Support.Valuestore.AzureResourceUrl + "/v1.0/groups/" + teams.Tag + "/events";

                            // Result1 holds the next-page link. It is empty on the first pass, so
                            // the built URL is requested first.
                            string  Result1 = string.Empty;
                            // The row count before this team's first event marks where its rows
                            // start, so the total can be filled in after paging ends.
                            int teamFirstRow = reportTable.Rows.Count;
                            do
                            {
                                if (!string.IsNullOrEmpty(Result1))
                                {
                                    url = Result1;
                                }
                                // The call blocks on .Result, so teams and pages are fetched one
                                // after another on the calling thread.
                                HttpResponseMessage response = client.GetAsync(url, HttpCompletionOption.ResponseContentRead).Result;
                                // The body is parsed as returned, so entities inside field values
                                // stay as they are.
                                var outputresult = response.Content.ReadAsStringAsync().Result;
                                // The progress text is set once per page, before the page's rows
                                // are built.
                                taskStatus = string.Format("Processing '{0}' team events...", teams.lstName);
                                try
                                {
                                    // A failed status is only logged. The body is still parsed
                                    // below, and an error body with no "value" array makes the
                                    // foreach throw, which ends this team at the team-level catch.
                                    if (!response.IsSuccessStatusCode)
                                    {
                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsMeetingsInfo", response.ReasonPhrase);
                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsMeetingsInfo", outputresult);
                                    }
                                }
                                catch
                                {

                                }
                                // The parse is dynamic, so every property access below is resolved
                                // at run time, and a missing property yields null or a binder
                                // exception.
                                dynamic result = Newtonsoft.Json.Linq.JObject.Parse(outputresult);
                                // When the page has no next link this becomes null, and the
                                // do-while ends after this page.
                                Result1 = result["@odata.nextLink"];
                                foreach (var EventData in result.value)
                                {
                                    dr = reportTable.NewRow();
                                    dr["Teams Name"] = teams.lstName;
                                    dr["Address of Teams"] = teams.lstEmailAddress;
                                    // This is first the event count of the current page; after the
                                    // last page, every row of the team is set to the team's total.
                                    dr["Total Number of Meetings"] = result.value.Count;
                                    dr["Total Meeting Hours"] = EventData.start.dateTime;
                                    dr["Total Meeting Hours (per day)"] = EventData.start.dateTime;
                                    dr["Active User"] = EventData.start.dateTime;
                                    // The dynamic value is converted to DateTime. ToLocalTime
                                    // treats a value of Unspecified kind as UTC, and ToString uses
                                    // the current culture's format.
                                    DateTime start = EventData.start.dateTime;
                                    DateTime end = EventData.end.dateTime;
                                    dr["Start Time"] = start.ToLocalTime().ToString();
                                    dr["End Time"] = end.ToLocalTime().ToString();
                                    dr["Location"] = EventData.location.displayName;
                                    dr["Subject"] = EventData.subject;
                                    dr["Importance"] = EventData.importance;
                                    dr["Reminder before start (in mins)"] = EventData.reminderMinutesBeforeStart;
                            

                                    //organizer

                                    try
                                    {
                                        string result1 = string.Empty;
                                        // Enumerating the organizer object yields its properties,
                                        // and the address is read from each property's value.
                                        foreach (var organizer in EventData.organizer)
                                        {
                                            result1 += ", " + organizer.Value["address"];
                                        }
                                        // Each value is added with a leading separator. For two
                                        // values A and B the text is ", A, B", and TrimStart(',')
                                        // plus Trim gives "A, B". With no values the result is
                                        // empty.
                                        string Organizer = result1.TrimStart(',').Trim();
                                        dr["Organizer"] = Organizer;

                                    }
                                    catch (Exception ex)
                                    {
                                        // A failure here leaves the Organizer cell empty, but the
                                        // row is still added below.
                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsMeetingsInfo - getparentlicense", ex.Message);
                                    }

                                    //RequiredAttendees

                                    try
                                    {
                                        string Requiredattendese = string.Empty;
                                        string Optionalattendees = string.Empty;
                                        // Only the types "required" and "optional" are collected.
                                        // Attendees of any other type appear in neither column.
                                        foreach (var attendees in EventData.attendees)
                                        {
                                            string attendeeType = attendees.type;
                                            if (attendeeType == "required")
                                            {
                                                Requiredattendese += ", " + attendees.emailAddress.address;

                                            }

                                            else if (attendeeType == "optional")
                                            {
                                                Optionalattendees += ", " + attendees.emailAddress.address;
                                            }
                                        }
                                        // The same trimming as for the organizer turns ", A, B"
                                        // into "A, B".
                                        string requiredattendees = Requiredattendese.TrimStart(',').Trim();

                                        string optionalattendees = Optionalattendees.TrimStart(',').Trim();

                                        taskStatusAdditional = string.Format("Getting event type of team '{0}' ", teams.lstName);

                                    
                                        dr["Required Attendees"] = requiredattendees;
                                     
                                        dr["Optional Attendees"] = optionalattendees;



                                    }
                                    catch (Exception ex)
                                    {
                                        // Only the attendee cells are left empty on failure. The
                                        // other fields of the row are kept.
                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsMeetingsInfo - getparentlicense", ex.Message);
                                    }

                                    try
                                    {

                                        // These locals are declared fresh for each event, so
                                        // recurrence text from one event never carries over to the
                                        // next.
                                        string Metting = string.Empty;
                                        string Metting1 = string.Empty;
                                        string rangeType = string.Empty;
                                        string interval = string.Empty;
                                        string month = string.Empty;
                                        string dayofmonth = string.Empty;
                                        dynamic daysofweek = null;
                                        string firstdayofweek = string.Empty;
                                        string index = string.Empty;
                                        string type = string.Empty;
                                        string startDate = string.Empty;
                                        string endDate = string.Empty;
                                        string recurrenceTimeZone = string.Empty;
                                        string numberOfOccurrences = string.Empty;

                                        taskStatusAdditional = string.Format("Getting the event recurrence information of team '{0}'", teams.lstName);
                                        // Enumerating the recurrence object yields its child
                                        // properties, and each one's "type" is matched against the
                                        // branches below. Pattern types build Metting, and range
                                        // types set endDate. For an event without recurrence the
                                        // foreach throws, and the catch below leaves the
                                        // Recurrence cell empty.
                                        foreach (var Recurrence in EventData.recurrence)
                                        {

                                            type = Recurrence.Value["type"];

                                            // Only daily, relativeMonthly, weekly and
                                            // absoluteYearly patterns build text. Any other
                                            // pattern type leaves Metting empty.
                                            if (type == "daily")
                                            {
                                                interval = Recurrence.Value["interval"];
                                                month = Recurrence.Value["month"];
                                                dayofmonth = Recurrence.Value["dayOfMonth"];
                                                firstdayofweek = Recurrence.Value["firstDayOfWeek"];
                                                index = Recurrence.Value["index"];
                                                // Interval 2 gives "Occurs every other 2 day".
                                                Metting = "Occurs every other " + interval + " day";
                                            }
                                            else if (type == "relativeMonthly")
                                            {
                                                interval = Recurrence.Value["interval"];
                                                month = Recurrence.Value["month"];
                                                dayofmonth = Recurrence.Value["dayOfMonth"];
                                                daysofweek = Recurrence.Value["daysOfWeek"];

                                                string days = string.Empty;
                                                foreach (var daysofweeks in daysofweek)
                                                {
                                                    // Day names are joined with no separator. Index
                                                    // "first" with days "monday" gives "Every first
                                                    // monday". String.Format with a single argument
                                                    // returns the name unchanged unless it contains
                                                    // braces.
                                                    days += string.Format(daysofweeks.Value);
                                                }
                                                firstdayofweek = Recurrence.Value["firstDayOfWeek"];
                                                index = Recurrence.Value["index"];
                                                Metting = "Every " + index + " " + days;
                                            }

                                            else if (type == "weekly")
                                            {
                                                interval = Recurrence.Value["interval"];
                                                month = Recurrence.Value["month"];
                                                dayofmonth = Recurrence.Value["dayOfMonth"];
                                                daysofweek = Recurrence.Value["daysOfWeek"];

                                                string days = string.Empty;
                                                foreach (var daysofweeks in daysofweek)
                                                {
                                                    // Days "monday" and "wednesday" give ", monday,
                                                    // wednesday", and the trim below makes "Occurs every
                                                    // other monday, wednesday".
                                                    days += ", " + string.Format(daysofweeks.Value);
                                                }
                                                firstdayofweek = Recurrence.Value["firstDayOfWeek"];
                                                index = Recurrence.Value["index"];
                                              
                                                Metting = "Occurs every other " + days.TrimStart(',').Trim();
                                            }
                                            else if (type == "absoluteYearly")
                                            {
                                                interval = Recurrence.Value["interval"];
                                                month = Recurrence.Value["month"];
                                                string monted = string.Empty;
                                                // The month number is compared as text. Month 3 with
                                                // day 15 gives "Occurs every March 15", and any
                                                // value outside 1 to 12 leaves the month name empty.
                                                switch (month)
                                                {
                                                    case "1":
                                                        monted = "January";
                                                        break;
                                                    case "2":
                                                        monted = "February";
                                                        break;
                                                    case "3":
                                                        monted = "March";
                                                        break;
                                                    case "4":
                                                        monted = "April";
                                                        break;
                                                    case "5":
                                                        monted = "May";
                                                        break;
                                                    case "6":
                                                        monted = "June";
                                                        break;
                                                    case "7":
                                                        monted = "July";
                                                        break;
                                                    case "8":
                                                        monted = "August";
                                                        break;
                                                    case "9":
                                                        monted = "September";
                                                        break;
                                                    case "10":
                                                        monted = "October";
                                                        break;
                                                    case "11":
                                                        monted = "November";
                                                        break;
                                                    case "12":
                                                        monted = "December";
                                                        break;
                                                }
                                                dayofmonth = Recurrence.Value["dayOfMonth"];
                                                firstdayofweek = Recurrence.Value["firstDayOfWeek"];

                                                index = Recurrence.Value["index"];
                                                
                                                Metting = "Occurs every " + monted + " " + dayofmonth;
                                            }
                                            else if (type == "noEnd")
                                            {
                                                // Both range branches read the same fields. Only
                                                // endDate is used afterwards, and a range type other
                                                // than these two leaves it empty.
                                                rangeType = Recurrence.Value["type"];
                                                startDate = Recurrence.Value["startDate"];
                                                endDate = Recurrence.Value["endDate"];
                                                recurrenceTimeZone = Recurrence.Value["recurrenceTimeZone"];
                                                numberOfOccurrences = Recurrence.Value["numberOfOccurrences"];
                                            }
                                            else if (type == "endDate")
                                            {
                                                rangeType = Recurrence.Value["type"];
                                                startDate = Recurrence.Value["startDate"];
                                                endDate = Recurrence.Value["endDate"];
                                                recurrenceTimeZone = Recurrence.Value["recurrenceTimeZone"];
                                                numberOfOccurrences = Recurrence.Value["numberOfOccurrences"];
                                            }

                                        }

                                        // An empty endDate, or the placeholder date 0001-01-01,
                                        // means the text has no end. A weekly pattern with a real
                                        // endDate gives "Occurs every other monday until " plus
                                        // the date and a trailing space.
                                        if (string.IsNullOrEmpty(endDate) || endDate == "0001-01-01")
                                        {
                                            Metting1 = Metting;
                                        }
                                        else if (endDate != "0001-01-01")
                                        {

                                            Metting1 = Metting + " until " + endDate + " ";
                                        }
                                        dr["Recurrence"] = Metting1;
                                    }
                                    catch (Exception ex)
                                    {
                                        // A recurrence failure only leaves the Recurrence cell
                                        // unset.
                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getlicenseinfouser - getparentlicense", ex.Message);
                                    }

                                    // The row is added only here, after all the guarded
                                    // sub-blocks, so one failing section loses one cell and not
                                    // the whole event.
                                    dr["SessionIndex"] = sessionIndex;
                                    dr["CurrentDate"] = currentTimeStampValue;
                                    // An exception thrown before this line, outside the inner try
                                    // blocks, stops the current page and drops the row being
                                    // built.
                                    reportTable.Rows.Add(dr);


                                }
                            } while (!string.IsNullOrEmpty(Result1));
                            // The per-page counts are replaced with the team's total. If
                            // teamFirstRow is 20 and two pages hold 10 and 4 events, rows 20 to 33
                            // each get 14.
                            for (int i = teamFirstRow; i < reportTable.Rows.Count; i++)
                                reportTable.Rows[i]["Total Number of Meetings"] = reportTable.Rows.Count - teamFirstRow;


                        }
                        catch (Exception ex)
                        {
                            // After a team fails, the loop moves on to the next team. Rows already
                            // added for the failed team stay in the table, but their total is not
                            // filled in.
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsMeetingsInfo", ex.Message);
                        }
                        }

                }

                catch (Exception ex)
                {
                    // Reached when getting the token or setting up the client fails. In that case
                    // no team is fetched, and the finally block still runs.
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsMeetingsInfo", ex.Message);
                }

                #endregion “Excel File for Reporting”
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsMeetingsInfo", ex.Message);
            }
            finally
            {
                try
                {
                    // Only the SQL Server path checks for rows first. The Access and SQLite
                    // inserts are called even when the table is empty.
                    if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                    {
                        if (reportTable.Rows.Count > 0)
                        {

                            BulkCopyToSql(TableName, reportTable, Connection);
                        }
                    }
                    else if (DBType == (short)MailSuite.Support.DBType.Access)
                        
                    {
                            // These inserts receive only a connection and a table name, and they
                            // run before the table is cleared below.
                            InsertIntoMdb(oledbconn, TableName);
                       

                    }
                    else
                    {
                            InsertIntoSqlite(sqliteConn, TableName);
                      
                    }
                }
                catch (Exception ex)
                {
                    // Write errors are logged with their own prefix, so they can be told apart
                    // from fetch errors.
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsMeetingsInfo", "SqlCopy-Method " + ex.Message);
                }
                try
                {
                    // Clearing and then setting the field to null releases the rows, and the next
                    // call builds a new table.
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

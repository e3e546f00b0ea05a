/*
 * Builds response-time statistics for one distribution group from mail already stored in the
 * report database. Received group mails and reply mails are loaded first. Each received mail is
 * matched to the replies whose "In Reply To" equals its "Internet Message Id". Each received mail,
 * or each reply, then yields a conversation row, plus either a no-response row or a within-limit
 * or exceeding-limit row. Every row is written as soon as it is added. The stored limit rows are
 * then read back to build one average row per responder and one summary row for the group. All
 * writes share the reportTableName field, sessionIndex and the three report connection fields.
 */
#region Namespaces
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using Pelvera.Office.Application.Logging;
using Microsoft.Exchange.WebServices.Data;
using MailSuite.Support;
using System.Text.RegularExpressions;
using System.Collections.Concurrent;
#endregion

namespace Mail_Analytics
{
    public partial class AnalyticsDataCollection
    {
        /// <summary>
        /// timeUnit must be "minutes"/"mins", "hours"/"hrs", "days" or "weeks"/"Weeks"; with any
        /// other value a reply is put in neither the within nor the exceeding table and raises
        /// neither counter. timeLimit is compared in that unit. groupName selects the received rows
        /// to process, and groupAddress selects the stored limit rows read back at the end. When
        /// loadSettings is true, CreateTablesInboxConversationSummary runs once before any table is
        /// built.
        /// </summary>
        internal void CollectDistributionGroupResponseTime(string timeUnit, int timeLimit, bool flag, string groupName, string groupAddress, bool loadSettings, ExchangeService service)
        {
            // The loop below reads inboxMails as received mails, keyed by "Internet Message Id".
            // It reads responseMails as replies, keyed by "In Reply To".
            List<string> sourceTables = new List<string>() { "TBL_DistributionMemberInboxMails_1", "TBL_DisGroupSendAsUserSentMailsTable" };
            DataTable inboxMails = new DataTable();
            DataTable responseMails = new DataTable();
            DataTable exceedTable = new DataTable();
            DataTable withinTable = new DataTable();
            DataTable noResponseTable = new DataTable();
            DataTable conversationTable = new DataTable();
            DataTable averageTable = new DataTable();
            // This call sits outside the try below, so an exception thrown here leaves the method
            // before any table is built.
            GetMailsFromDB(sourceTables, inboxMails, responseMails, groupName);
            try
            {
                // The five strings and the map are passed by reference only when loadSettings is
                // true. Otherwise they stay empty.
                Dictionary<string, string> settingsMap = new Dictionary<string, string>();
                settingsMap.Clear();
                string firstSetting = string.Empty;
                string secondSetting = string.Empty;
                string thirdSetting = string.Empty;
                string fourthSetting = string.Empty;
                string fifthSetting = string.Empty;
                if (loadSettings == true)
                {
                    CreateTablesInboxConversationSummary(reportSqliteConnection, reportOleDbConnection, reportSqlConnection, settingsMap, ref firstSetting, ref secondSetting, ref thirdSetting, ref fourthSetting, ref fifthSetting);
                }
                #region Create response datatable
                // Holds one row per responder. Each row carries that responder's reply count and
                // average, longest and shortest response times. It is written to
                // TBL_AvgResponseTime_4.
                averageTable = new DataTable();

                averageTable.Columns.Add("Mailbox Address");
                averageTable.Columns.Add("Mailbox Name");
                averageTable.Columns.Add("Number of Mails Received");
                averageTable.Columns.Add("Number of Responses");
                averageTable.Columns.Add("Responded From");
                averageTable.Columns.Add("Number of Responses by user");
                averageTable.Columns.Add("Average Response Time");
                averageTable.Columns.Add("Longest Response Time");
                averageTable.Columns.Add("Shortest Response Time");
                averageTable.Columns.Add("Current Date");
                averageTable.Columns.Add("SessionIndex");
                #endregion
                #region Distibution File Create
                // Gets one row for each received mail that has no reply, or one row for each reply
                // to a mail. So a mail with three replies yields three rows that repeat the
                // received-mail columns.
                conversationTable = new DataTable();
                conversationTable.Columns.Add("Mailbox Name");
                conversationTable.Columns.Add("From Address");
                conversationTable.Columns.Add("To Address");
                conversationTable.Columns.Add("Folder Name");
                conversationTable.Columns.Add("Folder Path");
                conversationTable.Columns.Add("Subject");
                conversationTable.Columns.Add("CC");
                conversationTable.Columns.Add("Received Mail Time");
                conversationTable.Columns.Add("Has Responses");
                // "Actual Sender Address" is left out for the four mailbox and external-sender
                // report names, so the column set depends on Valuestore.ReportName at call time.
                if (MailSuite.Support.Valuestore.ReportName != "Resp_Time_Summary" && MailSuite.Support.Valuestore.ReportName != "Response Time Summary for Mailbox" && MailSuite.Support.Valuestore.ReportName != "ResponseTimeformailsfromExternalusers" && MailSuite.Support.Valuestore.ReportName != "Response Time for mails from External users")
                {
                    conversationTable.Columns.Add("Actual Sender Address");
                }
                conversationTable.Columns.Add("Responded Mail From Address");
                conversationTable.Columns.Add("Responded Mail To Address");
                conversationTable.Columns.Add("Responded Mail Folder Name");
                conversationTable.Columns.Add("Responded Mail Subject");
                conversationTable.Columns.Add("Responded Mail CC");
                conversationTable.Columns.Add("Responded Mail Sent Time");
                conversationTable.Columns.Add("CurrentDate", typeof(string));
                conversationTable.Columns.Add("SessionIndex", typeof(int));
                #endregion
                #region Distribution Response File Create

                // reportTable is a class field, not a local, so other members of the class can
                // reach the table rebuilt here. It receives a single summary row at the end of
                // this method.
                reportTable = new DataTable();

                reportTable.Columns.Add("Mailbox Name");
                reportTable.Columns.Add("Email Address");
                reportTable.Columns.Add("Number of Mails Received");
                reportTable.Columns.Add("Number of Mails with Responses");
                reportTable.Columns.Add("Total Number of Mails without Responses");
                // The summary row at the end never fills these two extra columns, so for other
                // report names they hold no value.
                if (MailSuite.Support.Valuestore.ReportName != "ResponseTimeSummaryDistributionGroup")
                {
                    reportTable.Columns.Add("Number of Automatic Replies");
                    reportTable.Columns.Add("Actual Mails without Responses");
                }
                reportTable.Columns.Add("Number of Mails within the Response Time limit");
                reportTable.Columns.Add("Number of Mails exceeding the Response Time limit");
                reportTable.Columns.Add("Average Response Time");
                reportTable.Columns.Add("Current Date");
                reportTable.Columns.Add("SessionIndex");
                #endregion
                #region Distribution No Response Mails sheet
                // Gets a row only for received mails with no matching reply. Rows go to
                // TBL_DistributionNOResponseMail_4.
                noResponseTable = new DataTable();

                noResponseTable.Columns.Add("User Mailbox Name");
                noResponseTable.Columns.Add("User Email Address");
                noResponseTable.Columns.Add("Received Mailbox From Address");
                noResponseTable.Columns.Add("Received Mail To Address");
                noResponseTable.Columns.Add("Received Mail Time", typeof(string));
                noResponseTable.Columns.Add("Received Mail CC");
                noResponseTable.Columns.Add("Received Mail Subject");
                // "Reply Type" is added for other report names. No shown code assigns it.
                if (MailSuite.Support.Valuestore.ReportName != "ResponseTimeSummaryDistributionGroup" && MailSuite.Support.Valuestore.ReportName != "Response Time Summary for Distribution Group")
                {
                    noResponseTable.Columns.Add("Reply Type");
                }
                noResponseTable.Columns.Add("Current Date", typeof(string));
                noResponseTable.Columns.Add("SessionIndex", typeof(int));
                #endregion
                #region Distribution Exceeding Time
                // Has the same column layout as withinTable, so the two row-writing helpers fill
                // identical columns whichever side a reply lands on.
                exceedTable = new DataTable();

                exceedTable.Columns.Add("User Mailbox Name");
                exceedTable.Columns.Add("User Email Address");
                exceedTable.Columns.Add("Received Mail From Address");
                exceedTable.Columns.Add("Received Mail To Address");
                exceedTable.Columns.Add("Received Mail CC");
                exceedTable.Columns.Add("Received Mail Subject");
                exceedTable.Columns.Add("Received Mail ReceivedTime", typeof(string));
                if (MailSuite.Support.Valuestore.ReportName != "Resp_Time_Summary" && MailSuite.Support.Valuestore.ReportName != "Response Time Summary for Mailbox" && MailSuite.Support.Valuestore.ReportName != "ResponseTimeformailsfromExternalusers" && MailSuite.Support.Valuestore.ReportName != "Response Time for mails from External users")
                {
                    exceedTable.Columns.Add("Actual Sender Address");
                }
                exceedTable.Columns.Add("Sent Mail From Address");
                exceedTable.Columns.Add("Sent Mail To Address");
                exceedTable.Columns.Add("Sent Mail CC");
                exceedTable.Columns.Add("Sent Mail Subject");
                exceedTable.Columns.Add("Sent Mail Time", typeof(string));
                exceedTable.Columns.Add("Total Response Mail Time Duration");
                exceedTable.Columns.Add("TotalResponseTimeMinutes");
                exceedTable.Columns.Add("Actual Response Mail Time Duration");
                exceedTable.Columns.Add("ActualResponseTimeMinutes");
                exceedTable.Columns.Add("Current Date", typeof(string));
                exceedTable.Columns.Add("SessionIndex", typeof(int));
                #endregion
                #region Distribution Within Time
                withinTable = new DataTable();

                withinTable.Columns.Add("User Mailbox Name");
                withinTable.Columns.Add("User Email Address");
                withinTable.Columns.Add("Received Mail From Address");
                withinTable.Columns.Add("Received Mail To Address");
                withinTable.Columns.Add("Received Mail CC");
                withinTable.Columns.Add("Received Mail Subject");
                withinTable.Columns.Add("Received Mail ReceivedTime", typeof(string));
                if (MailSuite.Support.Valuestore.ReportName != "Resp_Time_Summary" && MailSuite.Support.Valuestore.ReportName != "Response Time Summary for Mailbox" && MailSuite.Support.Valuestore.ReportName != "ResponseTimeformailsfromExternalusers" && MailSuite.Support.Valuestore.ReportName != "Response Time for mails from External users")
                {
                    withinTable.Columns.Add("Actual Sender Address");
                }
                withinTable.Columns.Add("Sent Mail From Address");
                withinTable.Columns.Add("Sent Mail To Address");
                withinTable.Columns.Add("Sent Mail CC");
                withinTable.Columns.Add("Sent Mail Subject");
                withinTable.Columns.Add("Sent Mail Time", typeof(string));
                withinTable.Columns.Add("Total Response Mail Time Duration");
                withinTable.Columns.Add("TotalResponseTimeMinutes");
                withinTable.Columns.Add("Actual Response Mail Time Duration");
                withinTable.Columns.Add("ActualResponseTimeMinutes");
                withinTable.Columns.Add("Current Date", typeof(string));
                withinTable.Columns.Add("SessionIndex", typeof(int));
                #endregion
            }
            catch (Exception ex)
            {
                // A failure while building columns is logged and the method goes on with the
                // tables as far as they were built.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateDistribution", ex.Message);
            }

            // mailCount counts received mails of this group. respondedCount counts mails with at
            // least one reply. withinLimitCount and exceedLimitCount count replies, not mails. For
            // example, one mail with three replies gives respondedCount 1, while within plus
            // exceeding can reach 3.
            int mailCount = 0, noResponseCount = 0, withinLimitCount = 0, exceedLimitCount = 0, respondedCount = 0;
            // These start as the arguments but are overwritten from each matching row. The summary
            // row therefore shows the values of the last matching row, or the arguments when no
            // row matched.
            string currentGroupName = groupName;
            string currentGroupAddress = groupAddress;
            foreach (DataRow inboxRow in inboxMails.Rows)
            {
                // Rows are filtered again by an exact, case-sensitive comparison with groupName.
                // Rows of any other group are skipped and not counted.
                if (groupName == inboxRow.Field<string>("Group Name").ToString())
                {
                    mailCount++;
                    currentGroupName = inboxRow.Field<string>("Group Name").ToString();
                    currentGroupAddress = inboxRow.Field<string>("Group Email Address");
                    string mailboxName = inboxRow.Field<string>("Mailbox Name");
                    string mailboxAddress = inboxRow.Field<string>("Email Address");
                    string folderName = inboxRow.Field<string>("Folder Name");
                    string folderPath = inboxRow.Field<string>("Folder Path");
                    string parentInternetMessage = inboxRow.Field<string>("Internet Message Id");
                    // Field<DateTime> needs a stored DateTime in "Mail Received Time". The value
                    // is later formatted and subtracted from each reply's sent time.
                    DateTime receivedTime = inboxRow.Field<DateTime>("Mail Received Time");
                    string receivedFrom = inboxRow.Field<string>("From");
                    string receivedTo = inboxRow.Field<string>("To");
                    string receivedCc = inboxRow.Field<string>("Cc");
                    string receivedSubject = inboxRow.Field<string>("Subject");
                    // This row is prepared with the received-mail fields before replies are known.
                    // It is completed either by the first reply or by the no-reply branch.
                    DataRow conversationRow = conversationTable.NewRow();
                    conversationRow["Mailbox Name"] = currentGroupName;
                    conversationRow["From Address"] = receivedFrom;
                    conversationRow["To Address"] = receivedTo;
                    conversationRow["Folder Name"] = folderName;
                    conversationRow["Folder Path"] = folderPath;
                    conversationRow["Subject"] = receivedSubject;
                    conversationRow["CC"] = receivedCc;
                    // Times are formatted with the invariant culture as MM/dd/yyyy HH:mm:ss before
                    // ConvertValueToDbtype turns them into the column value. The machine's locale
                    // therefore does not change the text.
                    conversationRow["Received Mail Time"] = ConvertValueToDbtype(receivedTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");

                    // Built for every received mail, but added and written only in the no-reply
                    // branch.
                    DataRow noResponseRow = noResponseTable.NewRow();
                    noResponseRow["User Mailbox Name"] = currentGroupName;
                    noResponseRow["User Email Address"] = currentGroupAddress;
                    noResponseRow["Received Mailbox From Address"] = receivedFrom;
                    noResponseRow["Received Mail To Address"] = receivedTo;
                    noResponseRow["Received Mail Time"] = ConvertValueToDbtype(receivedTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                    noResponseRow["Received Mail CC"] = receivedCc;
                    noResponseRow["Received Mail Subject"] = receivedSubject;

                    //Get the responses from a single mail
                    var responses = responseMails.AsEnumerable()
                                                 .Where(mail => mail.Field<string>("In Reply To") == parentInternetMessage)
                                                 .Select(mail => mail);
                    // responses is a deferred query. Count() scans all of responseMails here, and
                    // ToList() below scans it again. Matching uses plain string equality, so a
                    // null message id matches replies whose "In Reply To" is also null.
                    int responseCount = responses.Count();
                    string hasResponses = string.Empty;
                    // The first reply completes the row prepared above. Each later reply gets a
                    // new row with the received-mail fields copied again.
                    bool isFirstResponse = true;

                    if (responseCount != 0)
                    {

                        hasResponses = "Yes";
                        conversationRow["Has Responses"] = hasResponses;
                        // Incremented once per mail, before any reply is processed, so the count
                        // stands even if every reply below fails.
                        respondedCount++;
                        foreach (DataRow responseRow in responses.ToList())
                        {
                            // An exception for one reply is logged and skips only that reply. The
                            // other replies of the same mail are still processed.
                            try
                            {
                                string respondedFolder = string.Empty;
                                string responseGroupName = responseRow.Field<string>("Group Name").ToString();
                                string responseGroupAddress = responseRow.Field<string>("Group Email Address");
                                string actualSender = responseRow.Field<string>("User Email Address");
                                // If the reply table has no "Folder Name" column, Field throws and
                                // the folder falls back to an empty string.
                                try
                                {
                                    respondedFolder = responseRow.Field<string>("Folder Name");
                                }
                                catch
                                {
                                    respondedFolder = string.Empty;
                                }
                                string inReplyTo = responseRow.Field<string>("In Reply To");
                                DateTime sentTime = responseRow.Field<DateTime>("Mail Sent Time");
                                string sentFrom = responseRow.Field<string>("From");
                                string sentTo = responseRow.Field<string>("To");
                                string sentCc = responseRow.Field<string>("Cc");
                                string sentSubject = responseRow.Field<string>("Subject");
                                // Only the second and later replies reach this block, because
                                // isFirstResponse is cleared right after it.
                                if (isFirstResponse == false)
                                {
                                    conversationRow = conversationTable.NewRow();
                                    conversationRow["Mailbox Name"] = currentGroupName;
                                    conversationRow["From Address"] = receivedFrom;
                                    conversationRow["To Address"] = receivedTo;
                                    conversationRow["Folder Name"] = folderName;
                                    conversationRow["Folder Path"] = folderPath;
                                    conversationRow["Subject"] = receivedSubject;
                                    conversationRow["CC"] = receivedCc;
                                    conversationRow["Received Mail Time"] = ConvertValueToDbtype(receivedTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                    conversationRow["Has Responses"] = "Yes";
                                }
                                isFirstResponse = false;

                                conversationRow["Actual Sender Address"] = actualSender;
                                conversationRow["Responded Mail From Address"] = sentFrom;
                                conversationRow["Responded Mail To Address"] = sentTo;
                                try
                                {
                                    conversationRow["Responded Mail Folder Name"] = respondedFolder;
                                }
                                catch
                                {

                                }
                                conversationRow["Responded Mail Subject"] = sentSubject;
                                conversationRow["Responded Mail CC"] = sentCc;
                                conversationRow["Responded Mail Sent Time"] = ConvertValueToDbtype(sentTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                conversationRow["CurrentDate"] = ConvertValueToDbtype(System.DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                conversationRow["SessionIndex"] = sessionIndex;
                                conversationTable.Rows.Add(conversationRow);
                                // WritetoDatabase takes no table name argument, so the target name
                                // is put in the shared reportTableName field just before each
                                // call.
                                reportTableName = "TBL_DistributionFullCoversation_5";
                                WritetoDatabase(conversationRow, reportSqlConnection, reportOleDbConnection, reportSqliteConnection, conversationTable);

                                // totalDuration is wall-clock time from receipt to reply.
                                // businessDuration is the span that is compared with the limit.
                                TimeSpan businessDuration = new TimeSpan();
                                TimeSpan totalDuration = new TimeSpan();
                                // Business time is used when any holiday list is non-empty or a
                                // start time is set. With holidays but an empty start time,
                                // Split(':') returns one part, so the whole-day 0:00–23:59 branch
                                // runs.
                                if (MailSuite.Support.Valuestore.WeeklyHolidays.Count > 0 || MailSuite.Support.Valuestore.OtherHolidays.Count > 0 || MailSuite.Support.Valuestore.WorkingHourStartTime != string.Empty)
                                {
                                    string[] startParts = MailSuite.Support.Valuestore.WorkingHourStartTime.Split(':');
                                    string[] endParts = MailSuite.Support.Valuestore.WorkingHourEndTime.Split(':');
                                    // The start and end times must each split into exactly two
                                    // parts, hour and minute, such as "9:30". Anything else falls
                                    // back to a whole day, 00:00 to 23:59. A non-numeric part
                                    // makes int.Parse throw, and the catch below then logs and
                                    // skips this reply.
                                    if (startParts.Length == 2 && endParts.Length == 2)
                                    {
                                        businessDuration = MailSuite.Support.WorkingHours.BusinessTimeDelta(receivedTime, sentTime, MailSuite.Support.Valuestore.OtherHolidays, MailSuite.Support.Valuestore.WeeklyHolidays, int.Parse(startParts[0]), int.Parse(startParts[1]), int.Parse(endParts[0]), int.Parse(endParts[1]));
                                    }
                                    else
                                    {
                                        businessDuration = MailSuite.Support.WorkingHours.BusinessTimeDelta(receivedTime, sentTime, MailSuite.Support.Valuestore.OtherHolidays, MailSuite.Support.Valuestore.WeeklyHolidays, 0, 0, 23, 59);
                                    }

                                    // The wall-clock span is kept apart from the business span, so
                                    // both can be shown in the row. A reply stamped before its
                                    // received mail gives a negative span.
                                    totalDuration = sentTime - receivedTime;
                                }
                                else
                                {
                                    totalDuration = sentTime - receivedTime;
                                    // With no calendar settings both spans are the same wall-clock
                                    // value.
                                    businessDuration = totalDuration;
                                }

                                // The test is strictly less than, so a reply exactly at the limit
                                // counts as exceeding. With timeLimit 60, a business span of 59.5
                                // minutes is within and 60.0 minutes is exceeding.
                                if (timeUnit == "minutes" || timeUnit == "mins")
                                {
                                    if (businessDuration.TotalMinutes < timeLimit)
                                    {
                                        AddItemToRow_DistributionGroup(withinTable, ref withinLimitCount, currentGroupName, currentGroupAddress, receivedTime, receivedFrom, receivedTo, receivedCc, receivedSubject, sentTime, sentFrom, sentTo, sentCc, sentSubject, ref totalDuration, ref businessDuration, actualSender);
                                    }
                                    else
                                    {
                                        WriteExceedLimitRow(exceedTable, ref exceedLimitCount, currentGroupName, currentGroupAddress, receivedTime, receivedFrom, receivedTo, receivedCc, receivedSubject, sentTime, sentFrom, sentTo, sentCc, sentSubject, ref totalDuration, ref businessDuration, actualSender);
                                    }
                                }
                                else if (timeUnit == "hours" || timeUnit == "hrs")
                                {
                                    // Fractional hours are compared. A span of 2 h 30 min gives
                                    // TotalHours 2.5, which is within a limit of 3.
                                    if (businessDuration.TotalHours < timeLimit)
                                    {
                                        AddItemToRow_DistributionGroup(withinTable, ref withinLimitCount, currentGroupName, currentGroupAddress, receivedTime, receivedFrom, receivedTo, receivedCc, receivedSubject, sentTime, sentFrom, sentTo, sentCc, sentSubject, ref totalDuration, ref businessDuration, actualSender);
                                    }
                                    else
                                    {
                                        WriteExceedLimitRow(exceedTable, ref exceedLimitCount, currentGroupName, currentGroupAddress, receivedTime, receivedFrom, receivedTo, receivedCc, receivedSubject, sentTime, sentFrom, sentTo, sentCc, sentSubject, ref totalDuration, ref businessDuration, actualSender);
                                    }
                                }
                                else if (timeUnit == "days")
                                {
                                    // TotalDays is fractional. A span of 36 hours gives 1.5, which
                                    // exceeds a limit of 1.
                                    if (businessDuration.TotalDays < timeLimit)
                                    {
                                        AddItemToRow_DistributionGroup(withinTable, ref withinLimitCount, currentGroupName, currentGroupAddress, receivedTime, receivedFrom, receivedTo, receivedCc, receivedSubject, sentTime, sentFrom, sentTo, sentCc, sentSubject, ref totalDuration, ref businessDuration, actualSender);
                                    }
                                    else
                                    {
                                        WriteExceedLimitRow(exceedTable, ref exceedLimitCount, currentGroupName, currentGroupAddress, receivedTime, receivedFrom, receivedTo, receivedCc, receivedSubject, sentTime, sentFrom, sentTo, sentCc, sentSubject, ref totalDuration, ref businessDuration, actualSender);
                                    }
                                }
                                else if (timeUnit == "weeks" || timeUnit == "Weeks")
                                {
                                    // A business span of 3.5 days gives 0.5 weeks.
                                    double weeks = businessDuration.TotalDays / 7;
                                    // Unlike the other units, a span of exactly zero fails the
                                    // weeks != 0 test and is counted as exceeding.
                                    if (weeks < timeLimit && weeks != 0)
                                    {
                                        AddItemToRow_DistributionGroup(withinTable, ref withinLimitCount, currentGroupName, currentGroupAddress, receivedTime, receivedFrom, receivedTo, receivedCc, receivedSubject, sentTime, sentFrom, sentTo, sentCc, sentSubject, ref totalDuration, ref businessDuration, actualSender);
                                    }
                                    else
                                    {
                                        WriteExceedLimitRow(exceedTable, ref exceedLimitCount, currentGroupName, currentGroupAddress, receivedTime, receivedFrom, receivedTo, receivedCc, receivedSubject, sentTime, sentFrom, sentTo, sentCc, sentSubject, ref totalDuration, ref businessDuration, actualSender);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateDistribution", ex.Message);
                            }
                        }
                    }
                    else
                    {
                        // With no reply, the prepared conversation row is written with its reply
                        // columns empty. The received mail is then also recorded as a no-response
                        // row.
                        hasResponses = "No";
                        conversationRow["Has Responses"] = hasResponses;
                        conversationRow["CurrentDate"] = ConvertValueToDbtype(System.DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                        conversationRow["SessionIndex"] = sessionIndex;
                        conversationTable.Rows.Add(conversationRow);
                        reportTableName = "TBL_DistributionFullCoversation_5";
                        WritetoDatabase(conversationRow, reportSqlConnection, reportOleDbConnection, reportSqliteConnection, conversationTable);
                        noResponseCount++;
                        noResponseRow["Current Date"] = ConvertValueToDbtype(System.DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                        noResponseRow["SessionIndex"] = sessionIndex;
                        noResponseTable.Rows.Add(noResponseRow);
                        reportTableName = "TBL_DistributionNOResponseMail_4";
                        WritetoDatabase(noResponseRow, reportSqlConnection, reportOleDbConnection, reportSqliteConnection, noResponseTable);
                    }
                }
            }
            #region Inserting into response Table
            // The stored limit rows are read back, filtered by groupAddress rather than groupName.
            // The per-responder figures therefore come from what GetMailsFromDB returns, not from
            // the in-memory withinTable.
            List<string> limitTables = new List<string>() { "TBL_DistributionMails_WithInExceedTimeLimit_6", "TBL_DistributionMails_AfterExceedLimit_6" };
            DataTable exceedLimitMails = new DataTable();
            DataTable withinLimitMails = new DataTable();
            decimal overallAverage = 0;
            GetMailsFromDB(limitTables, withinLimitMails, exceedLimitMails, groupAddress);
            // Groups within-limit rows by responder and mailbox. Count and average use
            // TotalResponseTimeMinutes, read as decimal. For example, one responder with replies
            // of 30 and 90 minutes gets count 2 and average 60. The query runs when ToList() is
            // called below.
            var userAverages = (from mailrow in withinLimitMails.AsEnumerable()
                                group mailrow by new { Sender = mailrow.Field<string>("Actual Sender Address"), Mailbox = mailrow.Field<string>("User Email Address") } into userGroup
                                select new { Senderaddress = userGroup.Key.Sender, matches = userGroup.Key.Mailbox, count = userGroup.Count(), average = userGroup.Average(m => m.Field<decimal>("TotalResponseTimeMinutes")) });

            string averageText = string.Empty;
            int durationDays = 0;
            int durationHours = 0;
            int durationMinutes = 0;
            string longestText = string.Empty;
            string shortestText = string.Empty;
            var userAverageList = userAverages.ToList();
            foreach (var distintusr in userAverageList)
            {
                // Any failure for one responder skips that responder's row without logging.
                try
                {
                    // The day, hour and minute parts are cleared before each responder, because
                    // ConverttoDay receives them by reference.
                    durationDays = 0;
                    durationHours = 0;
                    durationMinutes = 0;
                    // Longest and shortest are filtered by responder only, not by mailbox. If one
                    // responder appears under two mailboxes, both rows get the extremes taken
                    // across both. Max and Min compare the boxed column values.
                    object longest = withinLimitMails.AsEnumerable()
                                                     .Where(row => row.Field<string>("Actual Sender Address") == distintusr.Senderaddress)
                                                     .Max(row => row["TotalResponseTimeMinutes"]);

                    object shortest = withinLimitMails.AsEnumerable()
                                                      .Where(row => row.Field<string>("Actual Sender Address") == distintusr.Senderaddress)
                                                      .Min(row => row["TotalResponseTimeMinutes"]);

                    longestText = string.Empty;
                    ConverttoDay(ref durationDays, ref durationHours, ref durationMinutes, longest, ref longestText);
                    shortestText = string.Empty;
                    ConverttoDay(ref durationDays, ref durationHours, ref durationMinutes, shortest, ref shortestText);
                    ConverttoDay(ref durationDays, ref durationHours, ref durationMinutes, distintusr.average, ref averageText);
                    DataRow averageRow = averageTable.NewRow();
                    averageRow["Mailbox Address"] = groupAddress;
                    averageRow["Mailbox Name"] = groupName;
                    // The group-wide totals are repeated on every responder row. They are not
                    // per-responder figures.
                    averageRow["Number of Mails Received"] = mailCount;
                    averageRow["Number of Responses"] = respondedCount;
                    averageRow["Responded From"] = distintusr.Senderaddress;
                    averageRow["Number of Responses by user"] = distintusr.count.ToString();
                    averageRow["Average Response Time"] = averageText;
                    averageRow["Longest Response Time"] = longestText;
                    averageRow["Shortest Response Time"] = shortestText;
                    averageRow["Current Date"] = ConvertValueToDbtype(System.DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                    averageRow["SessionIndex"] = sessionIndex;
                    averageTable.Rows.Add(averageRow);
                    if (averageTable.Rows.Count != 0)
                    {
                        reportTableName = string.Empty;
                        reportTableName = "TBL_AvgResponseTime_4";
                        WritetoDatabase(averageRow, reportSqlConnection, reportOleDbConnection, reportSqliteConnection, averageTable);
                    }
                }
                catch
                {

                }
                //export average datatatable
            }
            //export over all average
            if (responseMails.Rows.Count != 0)
            {
                // The overall average uses only positive TotalResponseTimeMinutes values. For 0,
                // 30 and 90 it averages 30 and 90, giving 60. If no positive value exists, Average
                // throws, the exception is swallowed, and overallAverage stays 0.
                try
                {
                    overallAverage = Convert.ToDecimal((from mailRow in withinLimitMails.Select() where (mailRow.Field<decimal>("TotalResponseTimeMinutes") > 0) select mailRow.Field<decimal>("TotalResponseTimeMinutes")).Average());
                }
                catch (Exception)
                {
                }
            }
            else
            {

                // With no reply rows at all, the summary shows a zero average.
                overallAverage = 0;
            }
            // Cleared so that parts left over from the last responder do not carry into the
            // summary text.
            durationDays = 0;
            durationHours = 0;
            durationMinutes = 0;
            string summaryAverage = string.Empty;
            ConverttoDay(ref durationDays, ref durationHours, ref durationMinutes, overallAverage, ref summaryAverage);
            // Name and address come from the last matching received row, while the average rows
            // above use the groupName and groupAddress arguments directly.
            DataRow summaryRow = reportTable.NewRow();
            summaryRow["Mailbox Name"] = currentGroupName;
            summaryRow["Email Address"] = currentGroupAddress;
            summaryRow["Number of Mails Received"] = mailCount;
            summaryRow["Number of Mails with Responses"] = respondedCount;
            summaryRow["Total Number of Mails without Responses"] = noResponseCount;
            // The within and exceeding counts are stored as text, while the other counts are
            // stored as integers.
            summaryRow["Number of Mails within the Response Time limit"] = withinLimitCount.ToString();
            summaryRow["Number of Mails exceeding the Response Time limit"] = exceedLimitCount.ToString();
            summaryRow["Average Response Time"] = summaryAverage;
            summaryRow["Current Date"] = ConvertValueToDbtype(System.DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
            summaryRow["SessionIndex"] = sessionIndex;
            reportTable.Rows.Add(summaryRow);
            if (reportTable.Rows.Count != 0)
            {
                reportTableName = string.Empty;
                reportTableName = "TBL_DistributionAnalytics_Summary_4";
                WritetoDatabase(summaryRow, reportSqlConnection, reportOleDbConnection, reportSqliteConnection, reportTable);
            }

            #endregion
        }

        private void oi(int first, int second, int third, int fourth, int fifth, string sixth, string seventh)
        {

        }

        /// <summary>
        /// Counts and writes one reply that missed the limit. The row uses the within/exceeding
        /// column layout, including "Actual Sender Address", so the given table must have those
        /// columns. The row goes to TBL_DistributionMails_AfterExceedLimit_6 and is also returned.
        /// </summary>
        private DataRow WriteExceedLimitRow(DataTable table, ref int counter, string mailboxName, string mailboxAddress, DateTime receivedTime, string receivedFrom, string receivedTo, string receivedCc, string receivedSubject, DateTime sentTime, string sentFrom, string sentTo, string sentCc, string sentSubject, ref TimeSpan totalDuration, ref TimeSpan actualDuration, string actualSender)
        {
            // The counter is raised before the row is built. A later exception in this method
            // therefore still leaves the reply counted.
            counter++;
            DataRow row = table.NewRow();
            row["Actual Sender Address"] = actualSender;
            row["User Mailbox Name"] = mailboxName;
            row["User Email Address"] = mailboxAddress;
            row["Received Mail From Address"] = receivedFrom;
            string totalDurationText = string.Empty;
            string actualDurationText = string.Empty;
            // Days, Hours and Minutes are the components of the span, not its totals, and seconds
            // are dropped. For 1 day 2 h 30 min 45 s they are 1, 2 and 30.
            int totalDays = totalDuration.Days;
            int totalMinutes = totalDuration.Minutes;
            int totalHours = totalDuration.Hours;
            int actualDays = actualDuration.Days;
            int actualMinutes = actualDuration.Minutes;
            int actualHours = actualDuration.Hours;
            // Each unit is shown only when non-zero. For example, 1.00:05 matches the
            // days-and-minutes branch and gives "1 Days,5 Minutes". Spans under one minute fall to
            // the last branch.
            if (totalDays != 0 && totalHours != 0 && totalMinutes != 0)
            {
                totalDurationText = string.Format("{0}{1},{2}{3},{4}{5}", totalDays.ToString(), " Days", totalHours.ToString(), " Hours", totalMinutes.ToString(), " Minutes");
            }
            else if (totalDays == 0 && totalHours != 0 && totalMinutes != 0)
            {
                totalDurationText = string.Format("{0}{1},{2}{3}", totalHours.ToString(), " Hours", totalMinutes.ToString(), " Minutes");
            }
            else if (totalDays == 0 && totalHours == 0 && totalMinutes != 0)
            {
                totalDurationText = string.Format("{0}{1}", totalMinutes.ToString(), " Minutes");
            }
            else if (totalDays != 0 && totalHours == 0 && totalMinutes != 0)
            {
                totalDurationText = string.Format("{0}{1},{2}{3}", totalDays.ToString(), " Days", totalMinutes.ToString(), " Minutes");
            }
            else if (totalDays != 0 && totalHours != 0 && totalMinutes == 0)
            {
                totalDurationText = string.Format("{0}{1},{2}{3}", totalDays.ToString(), " Days", totalHours.ToString(), " Hours");
            }
            else if (totalDays != 0 && totalHours == 0 && totalMinutes == 0)
            {
                totalDurationText = string.Format("{0}{1}", totalDays.ToString(), " Days");
            }
            else if (totalDays == 0 && totalHours != 0 && totalMinutes == 0)
            {
                totalDurationText = string.Format("{0}{1}", totalHours.ToString(), " Hours");
            }
            else
            {
                totalDurationText = "Less than 1 minute";
            }
            // The same rules are applied to actualDuration, which the caller passes as the
            // business-time span. A reply can show "2 Days" in total but "9 Hours" in business
            // time.
            if (actualDays != 0 && actualHours != 0 && actualMinutes != 0)
            {
                actualDurationText = string.Format("{0}{1},{2}{3},{4}{5}", actualDays.ToString(), " Days", actualHours.ToString(), " Hours", actualMinutes.ToString(), " Minutes");
            }
            else if (actualDays == 0 && actualHours != 0 && actualMinutes != 0)
            {
                actualDurationText = string.Format("{0}{1},{2}{3}", actualHours.ToString(), " Hours", actualMinutes.ToString(), " Minutes");
            }
            else if (actualDays == 0 && actualHours == 0 && actualMinutes != 0)
            {
                actualDurationText = string.Format("{0}{1}", actualMinutes.ToString(), " Minutes");
            }
            else if (actualDays != 0 && actualHours == 0 && actualMinutes != 0)
            {
                actualDurationText = string.Format("{0}{1},{2}{3}", actualDays.ToString(), " Days", actualMinutes.ToString(), " Minutes");
            }
            else if (actualDays != 0 && actualHours != 0 && actualMinutes == 0)
            {
                actualDurationText = string.Format("{0}{1},{2}{3}", actualDays.ToString(), " Days", actualHours.ToString(), " Hours");
            }
            else if (actualDays != 0 && actualHours == 0 && actualMinutes == 0)
            {
                actualDurationText = string.Format("{0}{1}", actualDays.ToString(), " Days");
            }
            else if (actualDays == 0 && actualHours != 0 && actualMinutes == 0)
            {
                actualDurationText = string.Format("{0}{1}", actualHours.ToString(), " Hours");
            }
            else
            {
                actualDurationText = "Less than 1 minute";
            }
            row["Total Response Mail Time Duration"] = totalDurationText;
            // The numeric columns keep full fractional minutes. A span of 1 day 5 min stores 1445,
            // and these values feed the averages read back later.
            row["TotalResponseTimeMinutes"] = totalDuration.TotalMinutes;
            row["Actual Response Mail Time Duration"] = actualDurationText;
            row["ActualResponseTimeMinutes"] = actualDuration.TotalMinutes;
            row["Received Mail To Address"] = receivedTo;
            row["Received Mail CC"] = receivedCc;
            row["Received Mail Subject"] = receivedSubject;
            // Stored in the same invariant MM/dd/yyyy HH:mm:ss form as the other tables, so rows
            // for the same mail line up across tables.
            row["Received Mail ReceivedTime"] = ConvertValueToDbtype(receivedTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
            row["Sent Mail From Address"] = sentFrom;
            row["Sent Mail To Address"] = sentTo;
            row["Sent Mail CC"] = sentCc;
            row["Sent Mail Subject"] = sentSubject;
            row["Sent Mail Time"] = ConvertValueToDbtype(sentTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
            row["Current Date"] = ConvertValueToDbtype(System.DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
            row["SessionIndex"] = sessionIndex;
            table.Rows.Add(row);
            if (table.Rows.Count != 0)
            {
                // The target name is set just before the write, as elsewhere, because
                // WritetoDatabase is given no table name.
                reportTableName = "TBL_DistributionMails_AfterExceedLimit_6";
                WritetoDatabase(row, reportSqlConnection, reportOleDbConnection, reportSqliteConnection, table);
            }
            return row;
        }
    }
}

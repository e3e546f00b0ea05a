/*
 * Measures how quickly one mailbox answers the mail in its inbox and stores the results in
 * whichever database connections are passed in. For the mailbox, the collector first records its
 * sent mail under a working table name, then reads those records back. It matches each received
 * item to replies whose "In Reply To" value equals the item's InternetMessageId. Each matched
 * reply is written as a full-conversation row and as a timed analytics row, and a set of by-ref
 * counters is advanced. The caller passes those counters across calls for successive mailboxes. On
 * the call where mailboxnumber reaches mailboxcounter, the stored timed rows are read back and
 * grouped into per-sender and per-mailbox summary rows.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management.Automation.Runspaces;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using MailSuite.Support;
using Microsoft.Exchange.WebServices.Data;

#region AnalyticDataCollections
namespace Mail_Analytics
{
public partial class AnalyticsDataCollection
{


        #region Private Members

 /// <summary>
 /// Runs once per mailbox. The ref counters belong to the caller and are never reset here, so
 /// values such as day, groupcount, keepcount, exceedcount and Exceed keep growing across calls
 /// until the final aggregation reads them. Failures are logged rather than rethrown: one catch
 /// covers setup, one covers each item, and one covers everything after setup.
 /// </summary>
 internal void CollectInboxConversationSummary(ExchangeService service, List<Item> Items, string timeCategory,
            int time, string userids, string Useremailaddress, SQLiteConnection Sqlitecon, OleDbConnection Accessconnection, SqlConnection Sqlconnection, SearchFilter searchFilter, Folder folder, ref bool Isresponse,
            ref int keepcount, ref int groupcount, ref int more, ref int noorresponsebefore,
            ref int Exceed, ref int exceedcount, ref int day, ref int prog, ref int mailboxnumber, ref int mailboxcounter,
            Runspace runspace, string Subject)
        {
            // Counted before any work, so the final-aggregation check further down sees this call
            // included. For example, with mailboxcounter 3, only the third call runs the
            // aggregation.
            mailboxnumber++;

            // Passed as the scope argument to every error-log call in this method except the setup
            // catch.
            string ModuleScope = "InboxConversationSummary";
            // Declared outside the first try so the second try can still use them if setup throws
            // partway.
            DataTable dataTable = new DataTable();
            DataTable ANAlytics = new DataTable();
            DataTable exceedanalytics = new DataTable();
            DataTable dataTable_FullCoversation = new DataTable();

            try
            {
                {
                    // A fresh dictionary for each call, handed to table creation along with the
                    // ref date strings.
                    Dictionary<string, string> Dates = new Dictionary<string, string>();

                    Dates.Clear();

                    string startDate = string.Empty;
                    string endDate = string.Empty;
                    string startAndendDate = string.Empty;
                    string startDateEMS = string.Empty;
                    string endDateEMS = string.Empty;

                    // Creates the report's tables; the ref strings take their create statements
                    // and are not used later in this method.
                    CreateTablesInboxConversationSummary(Sqlitecon, Accessconnection, Sqlconnection, Dates, ref startDate, ref endDate, ref startAndendDate, ref startDateEMS, ref endDateEMS);

                    // Holds one row per received item and reply pair. Rows are written one at a
                    // time as they are filled.
                    dataTable_FullCoversation = new DataTable();
                    dataTable_FullCoversation.Columns.Add("Mailbox Name");
                    dataTable_FullCoversation.Columns.Add("From Address");
                    dataTable_FullCoversation.Columns.Add("To Address");
                    dataTable_FullCoversation.Columns.Add("Folder Name");
                    dataTable_FullCoversation.Columns.Add("Folder Path");
                    dataTable_FullCoversation.Columns.Add("Subject");
                    dataTable_FullCoversation.Columns.Add("CC");
                    dataTable_FullCoversation.Columns.Add("Received Mail Time");
                    dataTable_FullCoversation.Columns.Add("Has Responses");
                    dataTable_FullCoversation.Columns.Add("Actual Sender Address");
                    dataTable_FullCoversation.Columns.Add("Responded Mail From Address");
                    dataTable_FullCoversation.Columns.Add("Responded Mail To Address");
                    dataTable_FullCoversation.Columns.Add("Responded Mail Folder Name");
                    dataTable_FullCoversation.Columns.Add("Responded Mail Subject");
                    dataTable_FullCoversation.Columns.Add("Responded Mail CC");
                    dataTable_FullCoversation.Columns.Add("Responded Mail Sent Time");
                    dataTable_FullCoversation.Columns.Add("CurrentDate", typeof(string));
                    dataTable_FullCoversation.Columns.Add("SessionIndex", typeof(Int32));

                    // reportTable is a class field, not a local, so it is rebuilt here on every
                    // call and holds only this mailbox's summary row.
                    reportTable = new DataTable();
                    reportTable.Columns.Add("Mailbox Name");
                    reportTable.Columns.Add("Email Address");
                    reportTable.Columns.Add("Number of Mails Received");
                    reportTable.Columns.Add("Number of Mails with Responses");
                    reportTable.Columns.Add("Total Number of Mails without Responses");

                    // The same report-name test guards filling these two columns in the summary
                    // row. Both places must change together, or the row will write to a column
                    // that does not exist.
                    if (Valuestore.ReportName != "ResponseTimeSummaryDistributionGroup")
                    {
                        reportTable.Columns.Add("Number of Automatic Replies");
                        reportTable.Columns.Add("Actual Mails without Responses");
                    }

                    reportTable.Columns.Add("Number of Mails within the Response Time limit");
                    reportTable.Columns.Add("Number of Mails exceeding the Response Time limit");

                    reportTable.Columns.Add("Average Response Time");
                    reportTable.Columns.Add("Current Date");
                    reportTable.Columns.Add("SessionIndex");

                    dataTable = new DataTable();
                    dataTable.Columns.Add("User Mailbox Name");
                    dataTable.Columns.Add("User Email Address");
                    dataTable.Columns.Add("Received Mailbox From Address");
                    dataTable.Columns.Add("Received Mail To Address");
                    dataTable.Columns.Add("Received Mail Time", typeof(string));
                    dataTable.Columns.Add("Received Mail CC");
                    dataTable.Columns.Add("Received Mail Subject");

                    // Checks two spellings of the distribution-group report name, whereas the
                    // reportTable columns above check only the first spelling.
                    if (Valuestore.ReportName != "ResponseTimeSummaryDistributionGroup" && Valuestore.ReportName != "Response Time Summary for Distribution Group")
                    {
                        dataTable.Columns.Add("Reply Type");
                    }

                    dataTable.Columns.Add("Current Date", typeof(string));
                    dataTable.Columns.Add("SessionIndex", typeof(Int32));
                    // Same schema as exceedanalytics below. This table is passed to
                    // WriteExceedTimeConversation and exceedanalytics to
                    // WriteNonExceedTimeConversation.
                    ANAlytics = new DataTable();
                    ANAlytics.Columns.Add("User Mailbox Name");
                    ANAlytics.Columns.Add("User Email Address");
                    ANAlytics.Columns.Add("Received Mail From Address");
                    ANAlytics.Columns.Add("Received Mail To Address");
                    ANAlytics.Columns.Add("Received Mail CC");
                    ANAlytics.Columns.Add("Received Mail Subject");
                    ANAlytics.Columns.Add("Received Mail ReceivedTime", typeof(string));
                    ANAlytics.Columns.Add("Actual Sender Address");
                    ANAlytics.Columns.Add("Sent Mail From Address");
                    ANAlytics.Columns.Add("Sent Mail To Address");
                    ANAlytics.Columns.Add("Sent Mail CC");
                    ANAlytics.Columns.Add("Sent Mail Subject");
                    ANAlytics.Columns.Add("Sent Mail Time", typeof(string));
                    ANAlytics.Columns.Add("Total Response Mail Time Duration");
                    ANAlytics.Columns.Add("Actual Response Mail Time Duration");
                    ANAlytics.Columns.Add("TotalResponseTimeMinutes");
                    ANAlytics.Columns.Add("ActualResponseTimeMinutes");
                    ANAlytics.Columns.Add("Current Date", typeof(string));
                    ANAlytics.Columns.Add("SessionIndex", typeof(Int32));


                    exceedanalytics = new DataTable();
                    exceedanalytics.Columns.Add("User Mailbox Name");
                    exceedanalytics.Columns.Add("User Email Address");
                    exceedanalytics.Columns.Add("Received Mail From Address");
                    exceedanalytics.Columns.Add("Received Mail To Address");
                    exceedanalytics.Columns.Add("Received Mail CC");
                    exceedanalytics.Columns.Add("Received Mail Subject");
                    exceedanalytics.Columns.Add("Received Mail ReceivedTime", typeof(string));
                    exceedanalytics.Columns.Add("Actual Sender Address");
                    exceedanalytics.Columns.Add("Sent Mail From Address");
                    exceedanalytics.Columns.Add("Sent Mail To Address");
                    exceedanalytics.Columns.Add("Sent Mail CC");
                    exceedanalytics.Columns.Add("Sent Mail Subject");
                    exceedanalytics.Columns.Add("Sent Mail Time", typeof(string));
                    exceedanalytics.Columns.Add("Total Response Mail Time Duration");
                    exceedanalytics.Columns.Add("Actual Response Mail Time Duration");
                    exceedanalytics.Columns.Add("TotalResponseTimeMinutes");
                    exceedanalytics.Columns.Add("ActualResponseTimeMinutes");
                    exceedanalytics.Columns.Add("Current Date", typeof(string));
                    exceedanalytics.Columns.Add("SessionIndex", typeof(Int32));


                    // The working table name that GetMailboxResponseTimeSentItems receives here
                    // and GetsentMailRecords reads from after setup. The two names must stay
                    // identical.
                    string mailboxsent=string.Concat("Table_MailboxSentUserNames_2");

                    GetMailboxResponseTimeSentItems(userids, Useremailaddress, service, Sqlitecon, Accessconnection, Sqlconnection,mailboxsent, searchFilter, runspace);

                }

            }
            catch (Exception t)
            {
                // A setup failure is logged, and execution still continues into the item loop with
                // whatever tables were built.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(AnalyticsDataCollection.ModuleName, "Inboxconversationsummary", t.Message);
            }
            try
            {


                DataTable dataTablemailboxsent = new DataTable();
                // Loads the sent-mail records for reply matching. Later code reads the columns "In
                // Reply To", "Mailbox Name", "Folder Name", "Actual Sender Address", "From
                // Address", "To Address", "CC", "Sent Time" (as DateTime) and "Subject" from these
                // rows.
                GetsentMailRecords(dataTablemailboxsent, Sqlitecon, Sqlconnection, Accessconnection, "Table_MailboxSentUserNames_2");




                #region Impersonation

                // When impersonation applies, each EWS call that follows acts as the user's SMTP
                // address.
                if (CheckImpersonation(service, userids))
                {
                    service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, userids);
                    try
                    {
                        // Removing before adding keeps exactly one X-AnchorMailbox header when the
                        // same service object is reused for another mailbox. Any failure changing
                        // headers is ignored.
                        service.HttpHeaders.Remove("X-AnchorMailbox");
                        service.HttpHeaders.Add("X-AnchorMailbox", userids);
                    }
                    catch { }

                }
                else
                    service.ImpersonatedUserId = null;
                #endregion
                // Progress position within this call's Items, shown in the Processingmailitem text
                // as prog/Items.Count.
                prog = 0;
                foreach (Item item in Items)
                {

                    // Each item has its own try, so a bad item is logged and the loop moves to the
                    // next one.
                    try
                    {

                        prog = prog + 1;

                        #region "Isexternal"

                        bool isexternal = false;
                        // Only the external-mail report filters by domain. Every other report sets
                        // isexternal to true, so all items go through.
                        if (Valuestore.ReportName == "ResponseTimeformailsfromExternalusers" || Valuestore.ReportName == "Response Time for mails from External users")
                        {
                            // Binds the full message so that Sender and CcRecipients are
                            // available. An address without '@' makes Split('@')[1] throw, and the
                            // per-item catch then logs the error and skips the item.
                            EmailMessage mail = EmailMessage.Bind(service, item.Id);
                            string externalmail = Valuestore.UserName.Split('@')[1].ToLower().Trim();
                            var senderdomain = mail.ToRecipients;
                            // A sender whose domain differs from the domain of Valuestore.UserName
                            // makes the item external, compared case-insensitively after trimming.
                            if (mail.Sender.Address.ToString().Split('@')[1].ToLower().Trim() != externalmail)
                            {
                                isexternal = true;
                            }
                            else
                            {
                                isexternal = false;
                            }

                            if (!isexternal)
                            {
                                // A mail from an internal sender still counts as external when any
                                // CC recipient has a different domain, unless CC recipients are
                                // excluded. The first such recipient ends the scan.
                                if (Valuestore.ExcludeCcRecipient == false)
                                {
                                    string externalmail2 = Valuestore.UserName.Split('@')[1].ToLower().Trim();
                                    var senderdomain1 = mail.CcRecipients;
                                    foreach (EmailAddress email in senderdomain1)
                                    {
                                        if (email.Address.ToString().Split('@')[1].ToLower().Trim() != externalmail2)
                                        {
                                            isexternal = true;
                                            break;
                                        }
                                    }
                                }
                            }

                        }
                        else
                        {
                            isexternal = true;
                        }

                        // Starts as true, so the item is processed unless the exclusion block
                        // below sets it to false.
                        bool No_Grp_forexternal_exchange = true;
                        if (isexternal)
                        {
                            #region "Excludeinternalconversation"

                            // Casts the item rather than binding it, so Sender and From are read
                            // from the item as it arrived in the Items list.
                            if (Valuestore.ExcludeInternalConversations)
                            {
                                EmailMessage message1 = item as EmailMessage;

                                string sender = String.Empty;
                                // Both branches produce the trimmed From address.
                                if (message1.Sender.Address.Trim() == message1.From.Address.Trim())
                                { sender = message1.Sender.Address.Trim(); }
                                else
                                { sender = message1.From.Address.Trim(); }

                                bool Isoutboundmailinternal = false;

                                string user_email = message1.Sender.Address.Split('@')[1].Trim();
                                string mailbox_email = Valuestore.UserName.Split('@')[1].Trim();
                                if (user_email.ToLower() != mailbox_email.ToLower()) { Isoutboundmailinternal = true; }

                                // The item is kept only when two things hold: the sender's domain
                                // differs from the configured user's domain, and ResolveName finds
                                // no match for the sender. Every other case drops the item.
                                if (service.ResolveName(sender).Count == 0 && Isoutboundmailinternal) { No_Grp_forexternal_exchange = true; }

                                else { No_Grp_forexternal_exchange = false; }

                            }
                            #endregion
                            #endregion

                            if (No_Grp_forexternal_exchange)
                            {
                                #region External or Internal conversation

                                // day counts every processed item across calls and becomes "Number
                                // of Mails Received" in both summary rows.
                                day = day + 1;
                                Processingmailitem = string.Format("Processing item : {0}/{1}", prog.ToString(), Items.Count);
                                bool isResponsemail = false;

                                var ReceivedmailTime = DateTime.Now;

                                // The received time used for response timing comes from this bound
                                // message, not from the list item.
                                EmailMessage message = EmailMessage.Bind(service, item.Id);

                                string receivedmailfrom = message.From.Address;
                                string internetmsgid = message.InternetMessageId;
                                string receivedsubject = message.Subject;
                                ReceivedmailTime = message.DateTimeReceived;

                                var mailfolder2 = item.DateTimeReceived;
                                // The CC list is joined with commas, and TrimEnd removes the
                                // trailing comma. An empty list gives an empty string.
                                var Mailrecipients1 = message.CcRecipients; StringBuilder sb19 = new StringBuilder(); foreach (EmailAddress email in Mailrecipients1) { sb19.Append(email.Address).Append(","); }
                                string receivedmailcc = sb19.ToString().TrimEnd(',');

                                // Unlike the CC list, which takes each Address, the entries here
                                // use each EmailAddress object's own string form.
                                var Mailrecipients = message.ToRecipients; StringBuilder sb10 = new StringBuilder(); foreach (EmailAddress email in Mailrecipients) { sb10.Append(email).Append(","); }
                                string receivedmailto = sb10.ToString().TrimEnd(',');

                                string sourceuseraddress = message.From.Address;

                                var receivedsubject1 = message.Subject;
                                var foldername1 = folder.DisplayName;



                                // This row is filled with the item's own columns first.
                                // ResponseTimeMailboxHasResponseOrNot then receives it along with
                                // the matching replies.
                                DataRow dr = dataTable_FullCoversation.NewRow();
                                #region FSCP_V_6_2


                                // The first matching reply fills the row already prepared before
                                // ResponseTimeMailboxHasResponseOrNot. Each later reply to the same message gets a
                                // fresh row, so every reply produces its own full-conversation
                                // record.
                                bool method_Done = false;

                                try
                                {
                                    FillMailRow(Useremailaddress, message, dr, folder, Subject, userids);

                                    // Deferred query: the lookup is re-evaluated each time it is
                                    // enumerated, both inside ResponseTimeMailboxHasResponseOrNot
                                    // and by the ToList below.
                                    var SearchResult1 = dataTablemailboxsent.AsEnumerable().Where(s => s.Field<string>("In Reply To") == internetmsgid);

                                    // Sets isResponsemail through ref and may advance keepcount,
                                    // groupcount and more. These feed the reply loop below and the
                                    // summary row.
                                    ResponseTimeMailboxHasResponseOrNot(Sqlitecon, Accessconnection, Sqlconnection, dataTable_FullCoversation, ref keepcount, ref groupcount, ref isResponsemail, dr, SearchResult1, message, dataTable, Useremailaddress, userids, ref more);

                                    #region with response

                                    // Only items with a matched reply produce full-conversation
                                    // and timed rows. Items without a reply contribute only
                                    // through the counters updated above.
                                    if (isResponsemail)
                                    {

                                        foreach (DataRow row in SearchResult1.ToList())
                                        {

                                            string mailboxname = string.Empty;
                                            string Foldername = string.Empty;
                                            string msubject1 = string.Empty;
                                            string from = string.Empty;
                                            string to = string.Empty;
                                            string cc = string.Empty;
                                            DateTime Sentimetime = DateTime.Now;
                                            string msubjectfull = string.Empty;

                                            DateTime endtime = DateTime.Now;



                                            #region Messages

                                            // A null Mailbox Name, From Address, To Address,
                                            // Actual Sender Address or Subject makes ToString
                                            // throw. A null Sent Time makes Field<DateTime> throw.
                                            // Either way the remaining replies of this item are
                                            // skipped.
                                            mailboxname = row.Field<string>("Mailbox Name").ToString();

                                            try
                                            {
                                                // Folder Name is optional: a missing or null value
                                                // leaves Foldername empty.
                                                Foldername = row.Field<string>("Folder Name").ToString();

                                            }
                                            catch
                                            { }

                                            msubjectfull = row.Field<string>("Actual Sender Address").ToString();

                                            from = row.Field<string>("From Address").ToString();
                                            to = row.Field<string>("To Address").ToString();
                                            cc = string.Empty;

                                            try
                                            {
                                                // CC is optional in the same way and falls back to
                                                // an empty string.
                                                cc = row.Field<string>("CC").ToString();

                                            }
                                            catch { cc = ""; }
                                            Sentimetime = row.Field<DateTime>("Sent Time");
                                            msubject1 = row.Field<string>("Subject").ToString();
                                            // Captured per reply and stored as the row's
                                            // CurrentDate.
                                            endtime = DateTime.Now;

                                            #endregion
                                            if (method_Done)
                                            {
                                                dr = dataTable_FullCoversation.NewRow();
                                                // Rows after the first are new, so they are marked
                                                // as answered here and refilled with the received
                                                // mail's columns.
                                                dr["Has Responses"] = "Yes";

                                                FillMailRow(Useremailaddress, message, dr, folder, Subject, userids);

                                            }

                                            method_Done = true;

                                            #region fill the row
                                            dr["Actual Sender Address"] = msubjectfull;
                                            dr["Responded Mail From Address"] = from;
                                            dr["Responded Mail To Address"] = to;
                                            try
                                            {
                                                dr["Responded Mail Folder Name"] = Foldername;
                                            }
                                            catch { }


                                            dr["Responded Mail Subject"] = msubject1;
                                            dr["Responded Mail CC"] = cc;
                                            dr["Responded Mail Sent Time"] = Sentimetime;
                                            // The timestamp is first formatted with the invariant
                                            // culture as MM/dd/yyyy HH:mm:ss, so the text is the
                                            // same on any machine locale, and then converted for
                                            // the database column.
                                            dr["CurrentDate"] = ConvertValueToDbtype(endtime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                            dr["SessionIndex"] = sessionIndex;


                                            dataTable_FullCoversation.Rows.Add(dr);

                                            if (dataTable_FullCoversation.Rows.Count != 0)
                                            {
                                                // The shared reportTableName field is set
                                                // immediately before each WritetoDatabase call in
                                                // this method. Keep that pairing when adding or
                                                // moving writes.
                                                reportTableName = String.Empty;
                                                reportTableName = string.Concat("TBL_FullCoversation_8");
                                                WritetoDatabase(dr, Sqlconnection, Accessconnection, Sqlitecon, dataTable_FullCoversation);

                                            }


                                            TimeSpan actualresponsetime1=new TimeSpan();
                                            TimeSpan totalresponsetime1= new TimeSpan();


                                            // Business-time rules apply when any weekly or other
                                            // holiday is configured, or when a working-hour start
                                            // time is set. Otherwise the actual time equals the
                                            // elapsed time.
                                            if (Valuestore.WeeklyHolidays.Count > 0 || Valuestore.OtherHolidays.Count > 0 || Valuestore.WorkingHourStartTime != "")
                                            {

                                                string[] starttimehrs = Valuestore.WorkingHourStartTime.Split(':');
                                                string[] endtimehrs = Valuestore.WorkingHourEndTime.Split(':');




                                                // Both times must split into exactly two parts on
                                                // ':'. A non-numeric part makes int.Parse throw,
                                                // which the catch logs, skipping this item's
                                                // remaining replies.
                                                if (starttimehrs.Length == 2 && endtimehrs.Length == 2)
                                                {
                                                    actualresponsetime1 = WorkingHours.BusinessTimeDelta(ReceivedmailTime, Sentimetime, Valuestore.OtherHolidays, Valuestore.WeeklyHolidays, int.Parse(starttimehrs[0]), int.Parse(starttimehrs[1]), int.Parse(endtimehrs[0]), int.Parse(endtimehrs[1]));
                                                }
                                                else
                                                {
                                                    // Without a usable working-hour window, the whole
                                                    // day from 0:00 to 23:59 is treated as working time,
                                                    // so only holidays are removed from the elapsed
                                                    // time.
                                                    actualresponsetime1 = WorkingHours.BusinessTimeDelta(ReceivedmailTime, Sentimetime, Valuestore.OtherHolidays, Valuestore.WeeklyHolidays, 0, 0, 23, 59);
                                                }




                                                // The total response time is always wall-clock
                                                // elapsed time, even when the actual time is reduced
                                                // by business hours. Example: a mail received Friday
                                                // 17:00 and answered Monday 09:00 gives a total of
                                                // 64 hours.
                                                totalresponsetime1 = Sentimetime - ReceivedmailTime;
                                            }
                                            else
                                            {
                                                totalresponsetime1 = Sentimetime - ReceivedmailTime;
                                                actualresponsetime1 = totalresponsetime1;

                                            }




                                            // The word "exceed" is reversed in these names.
                                            // Replies under the limit increment exceedcount and go
                                            // through WriteNonExceedTimeConversation, while replies at
                                            // or over it increment Exceed. The summary row maps
                                            // exceedcount to "within" and Exceed to "exceeding",
                                            // so renaming one side requires renaming the other. A
                                            // reply exactly equal to the limit counts as
                                            // exceeding.
                                            if (timeCategory == "minutes" || timeCategory == "mins")
                                            {
                                                // Example: time 30 in minutes with an actual reply
                                                // time of 29.5 minutes counts as within the limit,
                                                // while 30.0 counts as exceeding.
                                                if (actualresponsetime1.TotalMinutes < time)
                                                {
                                                    exceedcount = exceedcount + 1; WriteNonExceedTimeConversation(userids, Useremailaddress, Sqlitecon, Accessconnection, Sqlconnection, exceedanalytics, message, ReceivedmailTime, from, to, cc, msubject1, totalresponsetime1, actualresponsetime1, Sentimetime, msubjectfull);
                                                }
                                                else
                                                {
                                                    Exceed = Exceed + 1; WriteExceedTimeConversation(userids, Useremailaddress, Sqlitecon, Accessconnection, Sqlconnection, ANAlytics, message, ReceivedmailTime, from, to, cc, msubject1, totalresponsetime1, actualresponsetime1, Sentimetime, msubjectfull);
                                                }
                                            }
                                            else if (timeCategory == "hours" || timeCategory == "hrs")
                                            {
                                                if (actualresponsetime1.TotalHours < time)
                                                {
                                                    exceedcount = exceedcount + 1; WriteNonExceedTimeConversation(userids, Useremailaddress, Sqlitecon, Accessconnection, Sqlconnection, exceedanalytics, message, ReceivedmailTime, from, to, cc, msubject1, totalresponsetime1, actualresponsetime1, Sentimetime, msubjectfull);
                                                }
                                                else
                                                {
                                                    Exceed = Exceed + 1; WriteExceedTimeConversation(userids, Useremailaddress, Sqlitecon, Accessconnection, Sqlconnection, ANAlytics, message, ReceivedmailTime, from, to, cc, msubject1, totalresponsetime1, actualresponsetime1, Sentimetime, msubjectfull);
                                                }
                                            }
                                            else if (timeCategory == "days")
                                            {
                                                // Whole and fractional days are compared. For
                                                // example, with time 2, an actual time of 1.9 days
                                                // counts as within and 2.0 as exceeding.
                                                if (actualresponsetime1.TotalDays < time)
                                                {
                                                    exceedcount = exceedcount + 1; WriteNonExceedTimeConversation(userids, Useremailaddress, Sqlitecon, Accessconnection, Sqlconnection, exceedanalytics, message, ReceivedmailTime, from, to, cc, msubject1, totalresponsetime1, actualresponsetime1, Sentimetime, msubjectfull);
                                                }
                                                else
                                                {
                                                    Exceed = Exceed + 1; WriteExceedTimeConversation(userids, Useremailaddress, Sqlitecon, Accessconnection, Sqlconnection, ANAlytics, message, ReceivedmailTime, from, to, cc, msubject1, totalresponsetime1, actualresponsetime1, Sentimetime, msubjectfull);
                                                }
                                            }
                                            else if (timeCategory == "weeks" || timeCategory == "Weeks")
                                            {
                                                // Days are converted to fractional weeks: 3 days
                                                // gives about 0.43. With time 1 that counts as
                                                // within, but an actual time of exactly zero counts
                                                // as exceeding here, unlike in the other units.
                                                double timeweek = actualresponsetime1.TotalDays / 7;
                                                if (timeweek < time && timeweek != 0)
                                                {
                                                    exceedcount = exceedcount + 1; WriteNonExceedTimeConversation(userids, Useremailaddress, Sqlitecon, Accessconnection, Sqlconnection, exceedanalytics, message, ReceivedmailTime, from, to, cc, msubject1, totalresponsetime1, actualresponsetime1, Sentimetime, msubjectfull);
                                                }
                                                else
                                                {
                                                    Exceed = Exceed + 1; WriteExceedTimeConversation(userids, Useremailaddress, Sqlitecon, Accessconnection, Sqlconnection, ANAlytics, message, ReceivedmailTime, from, to, cc, msubject1, totalresponsetime1, actualresponsetime1, Sentimetime, msubjectfull);
                                                }
                                            }

                                            #endregion

                                        }

                                    }
                                    #endregion
                                }
                                catch (Exception ex)
                                {
                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(AnalyticsDataCollection.ModuleName, ModuleScope, ex.Message);
                                }

                                #endregion

                                #endregion
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Catches failures from binding and from the domain checks before the
                        // inner try, so one bad item does not stop the loop.
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(AnalyticsDataCollection.ModuleName, ModuleScope, ex.Message);

                    }


                }



                // The analytics tables are read back from the database only on the call where the
                // caller's mailbox count reaches its total. Earlier calls only write rows.
                if (mailboxnumber == mailboxcounter)
                {



                    #region "Write the dataTable stuffsTable_InboxConversation_Analytics"

                    List<string> tablelist = new List<string>();
                    tablelist.Add("TBL_InboxConversation_Analytics_ExceedTime_8");
                    tablelist.Add("TBL_InboxConversation_Analtics_NOnExceedTime_8");
                    DataTable mails = new DataTable();
                    DataTable Analyticsmail = new DataTable();

                    // Receives both timed-analytics table names and userids. The grouping below
                    // reads only Analyticsmail.
                    GetMailsFromDB(tablelist, Analyticsmail, mails, userids);



                    // Groups the stored timed rows by mailbox address and by the address the mail
                    // came from, then counts them and averages their minutes. Average skips null
                    // values, so rows whose minutes are missing or unparsable are left out.
                    // Example: values 30, missing and 90 give a count of 3 and an average of 60.
                    var SearchResult4 = Analyticsmail.AsEnumerable().GroupBy(x => new { mailboxaddress = x.Field<string>("User Email Address"), name = x.Field<string>("Received Mail From Address") }).
                        Select(grp => new { Mailboxaddress = grp.Key.mailboxaddress, Respondedfrom = grp.Key.name, count = grp.Count(), average = grp.Average(x => ReadResponseMinutes(x)) }).ToList();




                    // Declared outside the loop. Each group's ConverttoDay call overwrites it
                    // before it is written.
                    string averagetime = string.Empty;

                    foreach (var distintusr in SearchResult4)
                    {
                        try
                        {
                            // The same three counters are passed to all three ConverttoDay calls
                            // for a group in turn.
                            int days = 0;
                            int hours = 0;
                            int minutes = 0;
                            // Despite the names, maxDate and minDate hold the largest and smallest
                            // ActualResponseTimeMinutes values of this group. Rows whose value
                            // prints as "NULL" are excluded.
                            var maxDate = (Analyticsmail.AsEnumerable().Where(row => row.Field<string>("User Email Address") == distintusr.Mailboxaddress && row.Field<string>("Received Mail From Address") == distintusr.Respondedfrom && Convert.ToString(row["ActualResponseTimeMinutes"]) != "NULL")
                                .Max(row => row.Field<object>("ActualResponseTimeMinutes")));

                            var minDate = (Analyticsmail.AsEnumerable().Where(row => row.Field<string>("User Email Address") == distintusr.Mailboxaddress && row.Field<string>("Received Mail From Address") == distintusr.Respondedfrom && Convert.ToString(row["ActualResponseTimeMinutes"]) != "NULL")
                            .Min(row => row.Field<object>("ActualResponseTimeMinutes")));

                            string maxrespondtime = string.Empty;
                            ConverttoDay(ref days, ref hours, ref minutes, maxDate, ref maxrespondtime);

                            string minresponddtime = string.Empty;
                            ConverttoDay(ref days, ref hours, ref minutes, minDate, ref minresponddtime);

                            ConverttoDay(ref days, ref hours, ref minutes, distintusr.average, ref averagetime);

                            // Rebuilt for each group with a per-sender schema, so each
                            // WritetoDatabase call receives a table holding only this one row.
                            exceedanalytics = new DataTable();
                            exceedanalytics.Columns.Add("Mailbox Address");
                            exceedanalytics.Columns.Add("Mailbox Name");
                            exceedanalytics.Columns.Add("Number of Mails Received");
                            exceedanalytics.Columns.Add("Number of Responses");
                            exceedanalytics.Columns.Add("Responded From");
                            exceedanalytics.Columns.Add("Number of Responses by user");
                            exceedanalytics.Columns.Add("Average Response Time");


                            exceedanalytics.Columns.Add("Longest Response Time");
                            exceedanalytics.Columns.Add("Shortest Response Time");
                            exceedanalytics.Columns.Add("Current Date");
                            exceedanalytics.Columns.Add("SessionIndex");

                            DataRow row1 = exceedanalytics.NewRow();

                            row1["Mailbox Address"] = Useremailaddress;

                            row1["Mailbox Name"] = userids;
                            // day and groupcount are the caller's running totals, so every sender
                            // row from this call repeats the same mailbox-wide values.
                            row1["Number of Mails Received"] = day;
                            row1["Number of Responses"] = groupcount;
                            row1["Responded From"] = distintusr.Respondedfrom;
                            // Only this count and the three times below differ from one sender row
                            // to the next.
                            row1["Number of Responses by user"] = distintusr.count;

                            row1["Average Response Time"] = averagetime;
                            row1["Longest Response Time"] = maxrespondtime;

                            row1["Shortest Response Time"] = minresponddtime;


                            row1["Current Date"] = ConvertValueToDbtype(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                            row1["SessionIndex"] = sessionIndex;
                            exceedanalytics.Rows.Add(row1);

                            if (exceedanalytics.Rows.Count != 0)
                            {
                                reportTableName = String.Empty;
                                reportTableName = string.Concat("TBL_AverageResponseTime_UsermailBox_7");
                                WritetoDatabase(row1, Sqlconnection, Accessconnection, Sqlitecon, exceedanalytics);

                            }
                        }
                        catch { }

                    }

                    try
                    {

                        // Same averaging as above, but grouped by mailbox address alone, giving
                        // one group per mailbox present in the stored rows.
                        var SearchResult4distinctmmbox = Analyticsmail.AsEnumerable().GroupBy(x => new
                        {

                            mailboxaddress = x.Field<string>("User Email Address"),
                        }).
                            Select(grp => new { Mailboxaddress = grp.Key.mailboxaddress, count = grp.Count(), average = grp.Average(x => ReadResponseMinutes(x)) });



                        Thread.Sleep(1000);






                        // Each group overwrites this value, so after the loop it holds the
                        // formatted average of the last group enumerated.
                        string averagetimenew = string.Empty;
                        try
                        {


                            foreach (var distintusr in SearchResult4distinctmmbox)
                            {
                                int days = 0;
                                int hours = 0;
                                int minutes = 0;

                                ConverttoDay(ref days, ref hours, ref minutes, distintusr.average, ref averagetimenew);

                            }




                        }
                        catch
                        {
                        }

                        // The summary row pairs Useremailaddress with "Mailbox Name" and userids
                        // with "Email Address", the reverse of the per-sender row above.
                        DataRow row = reportTable.NewRow();
                        row["Mailbox Name"] = Useremailaddress;
                        row["Email Address"] = userids;

                        row["Number of Mails Received"] = day;
                        row["Number of Mails with Responses"] = groupcount.ToString();

                        if (Valuestore.ReportName != "ResponseTimeSummaryDistributionGroup")
                        {
                            row["Number of Automatic Replies"] = more.ToString();
                            // Mails without a response, minus automatic replies. Example:
                            // keepcount 10 and more 3 give 7.
                            row["Actual Mails without Responses"] = (keepcount - more).ToString();
                        }
                        row["Total Number of Mails without Responses"] = keepcount.ToString();

                        row["Number of Mails within the Response Time limit"] = exceedcount.ToString();
                        row["Number of Mails exceeding the Response Time limit"] = Exceed.ToString();
                        row["Average Response Time"] = averagetimenew;
                        row["Current Date"] = ConvertValueToDbtype(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");





                        row["SessionIndex"] = sessionIndex;

                        reportTable.Rows.Add(row);
                        if (reportTable.Rows.Count != 0)
                        {
                            reportTableName = String.Empty;
                            reportTableName = string.Concat("TBL_InboxConversation_Analytics_7");

                            WritetoDatabase(row, Sqlconnection, Accessconnection, Sqlitecon, reportTable);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure building the mailbox summary is logged, and the per-sender
                        // rows already written stay in place.
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(AnalyticsDataCollection.ModuleName, ModuleScope, ex.Message);
                    }






                    #endregion




                }

            }
            catch (Exception ex)
            {
                // Catches failures from loading sent records, from impersonation and from reading
                // stored analytics, so the caller is not interrupted.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(AnalyticsDataCollection.ModuleName, ModuleScope, ex.Message);

            }
        }

        /// <summary>
        /// Turns a stored minutes value into a nullable decimal for averaging. A null or DBNull
        /// value gives null, a decimal is returned as is, and anything else is parsed from its
        /// string form with the current culture. Text that does not parse also gives null, so
        /// Average ignores it instead of throwing. Example: the string "45.5" gives 45.5, and "n/a"
        /// gives null.
        /// </summary>
        private static decimal? ReadResponseMinutes(DataRow row)
        {
            object value = row["ActualResponseTimeMinutes"];
            if (value == null || value == DBNull.Value) return null;
            if (value is decimal) return (decimal)value;
            decimal parsed;
            return decimal.TryParse(Convert.ToString(value), out parsed) ? parsed : (decimal?)null;
        }

        #endregion
    }
}
#endregion

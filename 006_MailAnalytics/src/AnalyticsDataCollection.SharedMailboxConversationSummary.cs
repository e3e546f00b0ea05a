/*
 * Measures how quickly a shared mailbox answers the mail it receives and stores the results
 * through WritetoDatabase. InboxSharedmailboxconversationsummary walks a list of received items
 * and can keep only external senders that the directory does not resolve. It binds each message
 * and searches connectorsTable for sent rows that are later than the receipt and addressed to the
 * sender. Each match is timed in plain and business time, classed against the configured limit and
 * written to an exceed or non-exceed table. Unmatched mail counts as no reply, or as an automatic
 * reply when flagged auto-submitted. The counters are ref parameters carried across calls, and
 * once day reaches foldercount the stored timings are re-read to write a mailbox summary row and
 * per-responder rows.
 */
using Microsoft.Exchange.WebServices.Data;
using MailSuite.Support;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Linq;
using System.Text;
using Pelvera.Office.Application.Logging;
using System.Globalization;

namespace Mail_Analytics
{
    public partial class AnalyticsDataCollection
    {
        /// <summary>
        /// Processes one folder's items for one mailbox. The ref counters are running totals owned
        /// by the caller: this method adds to them and never resets them, so the caller must pass
        /// the same variables on every folder call. The per-mailbox summary is written only on the
        /// call where day, incremented on entry, equals foldercount. Failures for a single item are
        /// logged and that item is skipped. A failure outside the item loop ends the call after
        /// logging.
        /// </summary>
        private void InboxSharedmailboxconversationsummary(ExchangeService exchange, List<Item> Itemlist, DataTable connectorsTable, string username, SQLiteConnection sqllitecon, SqlConnection sqlcon, OleDbConnection acclsconn, string ResponseTimeValue, string ResponseTimeFromat, string fullName, SearchFilter searchfilter, ref int InboxMails, ref int TotalRecievedwithReply, ref int TotalNoReply, ref int TotalAutomaticReplies, ref int SentMails, ref int TotalWithinLimit, ref int TotalExceedLimit, ref int day, ref int foldercount, Folder folder, string Session_Index)
        {
            try
            {
               
                // These tables live only for this call. CreateDataTableColumnsSharedMailbox gives
                // them their columns before any row is created from them.
                DataTable ProcessedSharedMailboxRecordsTable = new DataTable();
                DataTable ProcessedSharedMailboxRecordsTable_Insert = new DataTable();
                DataTable ProcessedSharedMailboxRecordsTable_Update = new DataTable();
                DataTable AutoreplyTable = new DataTable();
                DataTable ExceedTimeTable = new DataTable();
                DataTable NonExceedTimeTable = new DataTable();
                DataTable AverageResponseTime_SharedMB = new DataTable();

                CreateDataTableColumnsSharedMailbox(ProcessedSharedMailboxRecordsTable, ProcessedSharedMailboxRecordsTable_Update, AutoreplyTable, ExceedTimeTable, NonExceedTimeTable, ProcessedSharedMailboxRecordsTable_Insert, AverageResponseTime_SharedMB);

                // Carries the last result of GetResponseorNot between items. Each item passes it
                // in and then overwrites it with the returned value.
                bool AlreadyExists = false;

                string mailboxAddress = string.Empty;
                string mailboxName = string.Empty;
                string fromAdrress = string.Empty;
                string incomingAddress = string.Empty;
                string foldername = string.Empty;
                string subject = string.Empty;
                string fromcc = string.Empty;
                // Holds the received time of the current message once InitializeEmailParameters
                // has run. Every response time below is measured from this value, and the
                // connector query compares sent times against it.
                DateTime CSVdatewithMilliSeconds = DateTime.Now;
                // Numbers only the items that pass the internal-conversation check. With filtering
                // on, the progress text can therefore end below Itemlist.Count, for example
                // "Process item 7/10" when three items were skipped.
                int PersonalItemCount = 1;
                bool FoundAResponse = false;
                // Incremented before any item is processed, so a first call that starts with day =
                // 0 and foldercount = 1 reaches the summary at the end of that same call.
                day = day + 1;
                foreach (Item items in Itemlist)
                {
                    try
                    {
                        bool isInternalConversation = true;
                        // With the setting off, every item is counted. With it on, an item is
                        // counted only when the sender's domain differs from the domain of
                        // Valuestore.UserName and ResolveName finds no match for the From address.
                        // Every other item is skipped without touching any counter.
                        if (MailSuite.Support.Valuestore.ExcludeInternalConversations)
                        {
                            // The as cast gives null for items that are not email messages. The
                            // next line then throws, and the outer catch logs the item and moves
                            // on.
                            EmailMessage email = items as EmailMessage;
                            string fromAddress = string.Empty;
                            // When Sender and From are equal either branch yields the same text,
                            // so fromAddress always ends up as the trimmed From address.
                            if (email.Sender.Address.Trim() == email.From.Address.Trim())
                            {
                                fromAddress = email.Sender.Address.Trim();
                            }
                            else
                            {
                                fromAddress = email.From.Address.Trim();
                            }

                            //Check if the mail is external or internal to the tenant
                            bool IsExternalMail = false;
                            // Takes the text after the first '@' of the Sender address, not the
                            // From address. An address without '@' throws IndexOutOfRangeException
                            // and the item is skipped by the outer catch.
                            string leftdomain = email.Sender.Address.Split('@')[1].Trim();
                            string rightdomain = MailSuite.Support.Valuestore.UserName.Split('@')[1].Trim();
                            // The domains are compared case-insensitively, so "Example.COM" and
                            // "example.com" count as the same tenant.
                            if (leftdomain.ToLower() != rightdomain.ToLower())
                            {
                                IsExternalMail = true;
                            }

                            // The single & does not short-circuit, so ResolveName is sent to the
                            // server for every item, including same-domain senders that cannot
                            // pass the test.
                            if (exchange.ResolveName(fromAddress).Count == 0 & IsExternalMail)
                            {
                                isInternalConversation = true;
                            }
                            else
                            {
                                isInternalConversation = false;
                            }

                        }
                        if (isInternalConversation == true)
                        {
                            // InboxMails counts every item that passes the filter, before any
                            // lookup. It stays counted even if later steps for the item fail and
                            // are logged.
                            InboxMails++;
                            DataRow emailrow = ProcessedSharedMailboxRecordsTable.NewRow();
                            DataRow autoreplyrow = AutoreplyTable.NewRow();

                            // Reloads the message from the server by its Id. All later reads for
                            // this item, such as headers, recipients and received time, come from
                            // this bound copy and not from the list item.
                            EmailMessage email = EmailMessage.Bind(exchange, items.Id);
                            // Fills the per-item strings and the received time through ref
                            // parameters. It must run before the connector query, which reads
                            // fromAdrress and CSVdatewithMilliSeconds.
                            InitializeEmailParameters(username, fullName, ref mailboxAddress, ref mailboxName, ref fromAdrress, ref incomingAddress, ref foldername, ref subject, ref fromcc, ref CSVdatewithMilliSeconds, email);

                            string InternetMessageHeader = email.InternetMessageId;
                            Processingmailitem = string.Format("Process item {0}/{1}", PersonalItemCount++, Itemlist.Count);
                            bool AutoresponseChecker = email.InternetMessageHeaders.Select(x => x.Name.Equals("Auto-Submitted", StringComparison.InvariantCultureIgnoreCase) && (x.Value.Equals("auto-generated", StringComparison.InvariantCultureIgnoreCase) || x.Value.Equals("auto-replied", StringComparison.InvariantCultureIgnoreCase))).Contains(true);//To check Auto Response
                            // Set to true for every counted item and cleared only on the
                            // auto-reply path. It decides whether an item without a match adds to
                            // TotalNoReply.
                            FoundAResponse = true;
                            // Fills emailrow and autoreplyrow before the lookup, so
                            // GetResponseorNot receives rows that already hold the received mail's
                            // data.
                            FullConversationInboxRecords(username, emailrow, email, autoreplyrow, fullName, folder, Session_Index);
                            try
                            {
                                // Deferred LINQ query: the filter runs again each time it is
                                // enumerated, once inside GetResponseorNot and again at ToList
                                // below. A sent row matches only if it was sent strictly after the
                                // receipt and one of its ';'-separated To entries equals the From
                                // address exactly. The match is case-sensitive, with no trimming
                                // around the separators.
                                EnumerableRowCollection<DataRow> Notfoundquery = from t in connectorsTable.AsEnumerable()
                                                                                 where t.Field<DateTime>("Sent Time") > CSVdatewithMilliSeconds
                                                                                 && t.Field<string>("To Address").Split(';').Contains(fromAdrress)
                                                                                 select t;

                                // GetResponseorNot decides whether a response was found. The
                                // counters are passed by value, so it cannot change the totals
                                // kept here.
                                AlreadyExists = GetResponseorNot(sqllitecon, sqlcon, acclsconn, ProcessedSharedMailboxRecordsTable, AlreadyExists, emailrow, Notfoundquery, TotalRecievedwithReply, TotalNoReply, autoreplyrow, AutoreplyTable, AutoresponseChecker);
                               
                                // actualCount counts timed matches for this message, and firstitem
                                // makes sure the received mail is counted as replied at most once.
                                int actualCount = 0;
                                bool firstitem = true;
                                // An auto-submitted message with no match is logged to the
                                // auto-reply table and counted as an automatic reply. Clearing
                                // FoundAResponse then keeps it out of TotalNoReply.
                                if (AutoresponseChecker == true && AlreadyExists == false)
                                {
                                    Autoreplymailfilter(username, sqllitecon, sqlcon, acclsconn, ProcessedSharedMailboxRecordsTable_Insert, email);
                                    TotalAutomaticReplies++;
                                    FoundAResponse = false;
                                }
                                if (AlreadyExists)
                                {
                                    // Each matching sent row becomes one timed response. For
                                    // example, three replies to one message add 1 to
                                    // TotalRecievedwithReply but write three timing rows.
                                    foreach (DataRow dt in Notfoundquery.ToList())
                                    {
                                        //stores fromdate and todate
                                        DateTime receivedDate = dt.Field<DateTime>("Sent Time");
                                        if (firstitem)
                                        {
                                            // Only the first match adds to TotalRecievedwithReply,
                                            // so the count is per received message and not per
                                            // reply.
                                            TotalRecievedwithReply++;
                                            firstitem = false;
                                        }

                                        // The first match reuses the row filled above. Every later
                                        // match gets a fresh row from FullConversationInboxRecords, so
                                        // that one DataRow is never updated twice.
                                        if (actualCount > 0)
                                        {
                                            // Rows after the first are rebuilt from the same
                                            // message, and Has Responses is set on this path only.
                                            emailrow = ProcessedSharedMailboxRecordsTable.NewRow();
                                            FullConversationInboxRecords(username, emailrow, email, autoreplyrow, fullName, folder, Session_Index);
                                            emailrow["Has Responses"] = "Yes";//Display as "Yes" when Responded to recieved mail
                                        }

                                        TimeSpan Bussinesshourres;

                                        TimeSpan totalres;

                                        // Business time is computed if any holidays exist or a
                                        // working start time is set. Otherwise it equals the plain
                                        // elapsed time, so a reply 2 h 30 min after receipt gives
                                        // 150 minutes for both values.
                                        if (MailSuite.Support.Valuestore.WeeklyHolidays.Count > 0 || MailSuite.Support.Valuestore.OtherHolidays.Count > 0 || MailSuite.Support.Valuestore.WorkingHourStartTime != string.Empty)
                                        {
                                            // Get the Business hours from Settings
                                            string[] bussinesstimes = MailSuite.Support.Valuestore.WorkingHourStartTime.Split(':');
                                            string[] bussinesstimesend = MailSuite.Support.Valuestore.WorkingHourEndTime.Split(':');

                                            // A start and end given as "H:M" set the working
                                            // window. Any other shape, such as an empty end time,
                                            // falls back to a 00:00–23:59 window that still
                                            // honours the holiday lists. int.Parse throws on
                                            // non-numeric parts, and the item's catch then logs
                                            // it.
                                            if (bussinesstimes.Length == 2 && bussinesstimesend.Length == 2)
                                            {
                                                Bussinesshourres = WorkingHours.BusinessTimeDelta(CSVdatewithMilliSeconds, receivedDate, MailSuite.Support.Valuestore.OtherHolidays, MailSuite.Support.Valuestore.WeeklyHolidays, int.Parse(bussinesstimes[0]), int.Parse(bussinesstimes[1]), int.Parse(bussinesstimesend[0]), int.Parse(bussinesstimesend[1]));

                                            }
                                            else
                                            {
                                                Bussinesshourres = WorkingHours.BusinessTimeDelta(CSVdatewithMilliSeconds, receivedDate, MailSuite.Support.Valuestore.OtherHolidays, MailSuite.Support.Valuestore.WeeklyHolidays, 00, 00, 23, 59);

                                            }
                                            //Get Total Time
                                            totalres = receivedDate - CSVdatewithMilliSeconds;
                                        }
                                        else
                                        {
                                            //Get Total Time
                                            totalres = receivedDate - CSVdatewithMilliSeconds;
                                            Bussinesshourres = totalres;
                                        }

                                        // Counted before the row is written, so the next match in
                                        // this loop builds a fresh emailrow.
                                        actualCount = actualCount + 1;
                                        // Passes the matched sent row along with the current
                                        // emailrow, so that row's write reflects the reply being
                                        // timed here.
                                        FullConversationSecondRecords(sqllitecon, sqlcon, acclsconn, ProcessedSharedMailboxRecordsTable, emailrow, dt);

                                        // Two candidate rows are created per match, but only the
                                        // one for the chosen branch is filled and added to its
                                        // table.
                                        DataRow row_Insert = NonExceedTimeTable.NewRow();
                                        DataRow row_Update = ExceedTimeTable.NewRow();
                                        // The limit is compared in business time with a strict
                                        // less-than, so a reply exactly at the limit is counted as
                                        // exceeding. For example, a 120-minute limit with a reply
                                        // after exactly 120 business minutes goes to the exceed
                                        // table. The format strings are matched case-sensitively,
                                        // and an unknown format times nothing and counts nothing.
                                        if (ResponseTimeFromat == "minutes" || ResponseTimeFromat == "mins")
                                        {
                                            if (Bussinesshourres.TotalMinutes < Convert.ToInt64(ResponseTimeValue))
                                            {
                                                // The counter rises here. ResponseWithinLimit takes
                                                // it by ref but does not change it.
                                                TotalWithinLimit++;
                                                ResponseWithinLimit(username, fullName, ref TotalWithinLimit, fromAdrress, incomingAddress, subject, fromcc, CSVdatewithMilliSeconds, dt, ref totalres, ref Bussinesshourres, row_Insert, NonExceedTimeTable);
                                                // The table keeps every row added during this call,
                                                // so the count is non-zero once any row has been
                                                // added. reportTableName is assigned right before
                                                // every WritetoDatabase call, so the call sees the
                                                // name set just before it.
                                                if (NonExceedTimeTable.Rows.Count != 0)
                                                {
                                                    reportTableName = "TBL_NonExceedTime_SharedMB_4";
                                                    WritetoDatabase(row_Insert, sqlcon, acclsconn, sqllitecon, NonExceedTimeTable);
                                                }
                                            }
                                            else
                                            {
                                                // As in the within-limit branch, the counter rises
                                                // here and ResponseExceedTimeLimit leaves it
                                                // unchanged.
                                                TotalExceedLimit++;
                                                ResponseExceedTimeLimit(username, fullName, ref TotalExceedLimit, fromAdrress, incomingAddress, subject, fromcc, CSVdatewithMilliSeconds, dt, ref totalres, ref Bussinesshourres, row_Update, ExceedTimeTable);
                                                if (ExceedTimeTable.Rows.Count != 0)
                                                {
                                                    reportTableName = "TBL_ExceedTime_SharedMB_4";
                                                    WritetoDatabase(row_Update, sqlcon, acclsconn, sqllitecon, ExceedTimeTable);
                                                }
                                            }
                                        }
                                        else if (ResponseTimeFromat == "hours" || ResponseTimeFromat == "hrs")
                                        {
                                            // TotalHours is fractional, so with a limit of 4, a
                                            // reply after 3 h 59 min gives 3.98 and is within the
                                            // limit.
                                            if (Bussinesshourres.TotalHours < Convert.ToInt64(ResponseTimeValue))
                                            {
                                                TotalWithinLimit++;
                                                ResponseWithinLimit(username, fullName, ref TotalWithinLimit, fromAdrress, incomingAddress, subject, fromcc, CSVdatewithMilliSeconds, dt, ref totalres, ref Bussinesshourres, row_Insert, NonExceedTimeTable);
                                                if (NonExceedTimeTable.Rows.Count != 0)
                                                {
                                                    reportTableName = "TBL_NonExceedTime_SharedMB_4";
                                                    WritetoDatabase(row_Insert, sqlcon, acclsconn, sqllitecon, NonExceedTimeTable);
                                                }
                                            }
                                            else
                                            {
                                                TotalExceedLimit++;
                                                ResponseExceedTimeLimit(username, fullName, ref TotalExceedLimit, fromAdrress, incomingAddress, subject, fromcc, CSVdatewithMilliSeconds, dt, ref totalres, ref Bussinesshourres, row_Update, ExceedTimeTable);
                                                if (ExceedTimeTable.Rows.Count != 0)
                                                {
                                                    reportTableName = "TBL_ExceedTime_SharedMB_4";
                                                    WritetoDatabase(row_Update, sqlcon, acclsconn, sqllitecon, ExceedTimeTable);
                                                }
                                            }
                                        }
                                        else if (ResponseTimeFromat == "days")
                                        {
                                            // TotalDays is fractional: 36 business hours give 1.5,
                                            // which passes a limit of 2 but not a limit of 1.
                                            if (Bussinesshourres.TotalDays < Convert.ToInt64(ResponseTimeValue))
                                            {
                                                TotalWithinLimit++;
                                                ResponseWithinLimit(username, fullName, ref TotalWithinLimit, fromAdrress, incomingAddress, subject, fromcc, CSVdatewithMilliSeconds, dt, ref totalres, ref Bussinesshourres, row_Insert, NonExceedTimeTable);
                                                if (NonExceedTimeTable.Rows.Count != 0)
                                                {
                                                    reportTableName = "TBL_NonExceedTime_SharedMB_4";
                                                    WritetoDatabase(row_Insert, sqlcon, acclsconn, sqllitecon, NonExceedTimeTable);
                                                }
                                            }
                                            else
                                            {
                                                TotalExceedLimit++;
                                                ResponseExceedTimeLimit(username, fullName, ref TotalExceedLimit, fromAdrress, incomingAddress, subject, fromcc, CSVdatewithMilliSeconds, dt, ref totalres, ref Bussinesshourres, row_Update, ExceedTimeTable);
                                                if (ExceedTimeTable.Rows.Count != 0)
                                                {
                                                    reportTableName = "TBL_ExceedTime_SharedMB_4";
                                                    WritetoDatabase(row_Update, sqlcon, acclsconn, sqllitecon, ExceedTimeTable);
                                                }
                                            }
                                        }
                                        else if (ResponseTimeFromat == "weeks" || ResponseTimeFromat == "Weeks")
                                        {
                                            // Weeks are business days divided by seven, so 10.5
                                            // business days give 1.5 weeks.
                                            double weekvalue = Bussinesshourres.TotalDays / 7;
                                            // A zero week value fails this test, so a reply with
                                            // no business time between receipt and response, for
                                            // example one sent on a holiday, is classed as
                                            // exceeding.
                                            if (weekvalue < Convert.ToInt64(ResponseTimeValue) && weekvalue != 0)
                                            {
                                                TotalWithinLimit++;
                                                ResponseWithinLimit(username, fullName, ref TotalWithinLimit, fromAdrress, incomingAddress, subject, fromcc, CSVdatewithMilliSeconds, dt, ref totalres, ref Bussinesshourres, row_Insert, NonExceedTimeTable);
                                                if (NonExceedTimeTable.Rows.Count != 0)
                                                {
                                                    reportTableName = "TBL_NonExceedTime_SharedMB_4";
                                                    WritetoDatabase(row_Insert, sqlcon, acclsconn, sqllitecon, NonExceedTimeTable);
                                                }
                                            }
                                            else
                                            {
                                                TotalExceedLimit++;
                                                ResponseExceedTimeLimit(username, fullName, ref TotalExceedLimit, fromAdrress, incomingAddress, subject, fromcc, CSVdatewithMilliSeconds, dt, ref totalres, ref Bussinesshourres, row_Update, ExceedTimeTable);
                                                if (ExceedTimeTable.Rows.Count != 0)
                                                {
                                                    reportTableName = "TBL_ExceedTime_SharedMB_4";
                                                    WritetoDatabase(row_Update, sqlcon, acclsconn, sqllitecon, ExceedTimeTable);
                                                }
                                            }
                                        }
                                    }
                                }
                                else if (FoundAResponse)
                                {
                                    TotalNoReply++;
                                }
                            }
                            catch (Exception ex)
                            {
                                // Errors in matching, timing or writing are logged and the loop
                                // goes on to the next item. Counters and rows already changed for
                                // this item are kept.
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "InboxSharedmailboxconversationsummary() - Itemscollection(Sent Mails)", ex.Message);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Catches failures in filtering, binding or reading the message, such as a
                        // non-email item or a sender without '@'.
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "InboxSharedmailboxconversationsummary() - Itemscollection(Inbox Mails)", ex.Message);
                    }
                }//end item

                // The summary runs once per mailbox, after the folder whose call brings day up to
                // foldercount.
                if (day == foldercount)
                {
                    // Names the two timing tables written in the item loop. They are the sources
                    // read back for the summary.
                    List<string> lstdt = new List<string>();
                    lstdt.Add("TBL_ExceedTime_SharedMB_4");
                    lstdt.Add("TBL_NonExceedTime_SharedMB_4");

                    DataTable distinctData = new DataTable();
                    DataTable unionTables = new DataTable();

                    int averageDays = default(int);
                    int averageMinutes = default(int);
                    int averageHours = default(int);
                    string Avgrs = string.Empty;

                    decimal averageResponse = default(decimal);

                    // GetMailsFromDB fills unionTables from the two timing tables for this mailbox.
                    // Both the overall average and the per-responder groups below read from it.
                    GetMailsFromDB(lstdt, unionTables, distinctData, fullName);
                    // Writes one overall summary row from the running counters, with an average
                    // taken over the stored business-time minutes. The ref results are not used
                    // afterwards here.
                    Responsetimerecorder(username, sqllitecon, sqlcon, acclsconn, fullName, ProcessedSharedMailboxRecordsTable_Update, InboxMails, TotalRecievedwithReply, TotalNoReply, TotalAutomaticReplies, TotalWithinLimit, TotalExceedLimit, unionTables, ref averageDays, ref averageHours, ref averageMinutes, ref Avgrs, ref averageResponse);
                    // Groups the stored timings by mailbox address and the address the received
                    // mail came from. Each group gives a row count and the mean of
                    // TotalResponseTimeMinutes, which is plain elapsed time, not business time.
                    var distinctResponders = unionTables.AsEnumerable().GroupBy(dr => new
                    {
                        distintUsers = dr.Field<string>("User Email Address"),
                        distintReceiverUsers = dr.Field<string>("Received Mail From Address")
                    }).Select(chunk => new
                    {
                        distintusr = chunk.Key.distintUsers,
                        Senderaddress = chunk.Key.distintReceiverUsers,
                        count = chunk.Count(),
                        average = chunk.Average(dr => Convert.ToDecimal(dr["TotalResponseTimeMinutes"]))
                    }).ToList();

                    foreach (var distinctdataset in distinctResponders)
                    {
                        try
                        {
                            int logestdays = 0;
                            int logestHours = 0;
                            int logestMinutes = 0;
                            string logeststring = string.Empty;

                            int Shortestdays = 0;
                            int ShortestHours = 0;
                            int ShortestMinutes = 0;
                            string Shoretststring = string.Empty;

                            int avarageDays = 0;
                            int avarageHours = 0;
                            int avarageMinutes = 0;
                            string avaraging = string.Empty;

                            //Max and Min
                            object ObjLongestResponseTime = unionTables.AsEnumerable().Where(r => r.Field<string>("User Email Address") == distinctdataset.distintusr && r.Field<string>("Received Mail From Address") == distinctdataset.Senderaddress).Max(r => r.Field<object>("TotalResponseTimeMinutes"));
                            ConverttoDay(ref logestdays, ref logestHours, ref logestMinutes, ObjLongestResponseTime, ref logeststring);

                            object ObjShotestResponseTime = unionTables.AsEnumerable().Where(r => r.Field<string>("User Email Address") == distinctdataset.distintusr && r.Field<string>("Received Mail From Address") == distinctdataset.Senderaddress).Min(r => r.Field<object>("TotalResponseTimeMinutes"));
                            ConverttoDay(ref Shortestdays, ref ShortestHours, ref ShortestMinutes, ObjShotestResponseTime, ref Shoretststring);

                            // The group average is formatted the same way as the longest and
                            // shortest values. For example, 90.4 minutes becomes "1 Hours,30
                            // Minutes".
                            ConverttoDay(ref avarageDays, ref avarageHours, ref avarageMinutes, distinctdataset.average, ref avaraging);

                            // Insert the result into database
                            AverageResponseTime_SharedMB = new DataTable();
                            AverageResponseTime_SharedMB.Columns.Add("Mailbox Address");//0
                            AverageResponseTime_SharedMB.Columns.Add("Mailbox Name");//1
                            AverageResponseTime_SharedMB.Columns.Add("Number of Mails Received");//2
                            AverageResponseTime_SharedMB.Columns.Add("Number of Responses");//3
                            AverageResponseTime_SharedMB.Columns.Add("Responded From");//4
                            AverageResponseTime_SharedMB.Columns.Add("Number of Responses by user");//5
                            AverageResponseTime_SharedMB.Columns.Add("Average Response Time");//6
                            AverageResponseTime_SharedMB.Columns.Add("Longest Response Time");//7
                            AverageResponseTime_SharedMB.Columns.Add("Shortest Response Time");//8
                            AverageResponseTime_SharedMB.Columns.Add("Current Date");
                            AverageResponseTime_SharedMB.Columns.Add("SessionIndex");

                            DataRow row = AverageResponseTime_SharedMB.NewRow();
                            row["Mailbox Address"] = username;
                            row["Mailbox Name"] = fullName;
                            // The mailbox-wide totals are repeated on every per-responder row.
                            // Only Responded From and the three timing strings differ between
                            // groups.
                            row["Number of Mails Received"] = InboxMails;
                            row["Number of Responses"] = TotalRecievedwithReply;
                            // Holds the address the received mail came from, as grouped above.
                            row["Responded From"] = distinctdataset.Senderaddress;
                            row["Number of Responses by user"] = distinctdataset.count.ToString();
                            row["Average Response Time"] = avaraging;
                            row["Longest Response Time"] = logeststring;
                            row["Shortest Response Time"] = Shoretststring;
                            // Formats the current time with invariant culture and passes the type
                            // name "System.DateTime" so ConvertValueToDbtype can convert it for
                            // the target database.
                            row["Current Date"] = ConvertValueToDbtype(DateTime.Now.ToString(@"MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), typeof(DateTime).ToString());
                            //For Session Index
                            row["SessionIndex"] = sessionIndex;
                            AverageResponseTime_SharedMB.Rows.Add(row);

                            if (AverageResponseTime_SharedMB.Rows.Count > 0)
                            {
                                reportTableName = string.Empty;
                                reportTableName = "TBL_AverageResponseTime_SharedMB_1";
                                WritetoDatabase(row, sqlcon, acclsconn, sqllitecon, AverageResponseTime_SharedMB);
                            }
                        }
                        catch(Exception ex)
                        {
                            // A failure for one responder group is logged and the remaining groups
                            // are still written.
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "PopulateShareMaiboxRecords() - AverageResponseTime", ex.Message);
                        }
                    }
                }
            }

            catch (Exception ax)
            {
                // Catches failures outside the per-item and per-group handlers, such as in table
                // setup, GetMailsFromDB or the grouping. The rest of the call is then skipped.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "PopulateShareMaiboxRecords() - AverageResponseTime", ax.Message);
            }
        }

        /// <summary>
        /// Converts a minute count held in an object into days, hours, minutes and display text.
        /// For example, 1530.5 minutes gives 1 day, 1 hour, 30 minutes and "1 Days,1 Hours,30
        /// Minutes". Seconds are dropped. A null value leaves every output as it was, which is the
        /// initial zeros and empty string at the shown call sites.
        /// </summary>
        private static void ConverttoDay(ref int avarageDays, ref int avarageHours, ref int avarageMinutes, object objwithholi, ref string avaraging)
        {
            if (objwithholi != null)
            {
                avarageDays = 0;
                avarageHours = 0;
                avarageMinutes = 0;
                // The value is turned into text and parsed back as a double, so any value whose
                // text parses as a number is accepted. Text that does not parse throws to the
                // caller's catch.
                TimeSpan avgress = TimeSpan.FromMinutes(Convert.ToDouble(objwithholi.ToString()));
                avarageDays = avgress.Days;
                avarageHours = avgress.Hours;
                avarageMinutes = avgress.Minutes;
                avaraging = convertiontoDaysHours(avaraging, avarageDays, avarageMinutes, avarageHours);
            }
        }

        /// <summary>
        /// Builds and writes the mailbox summary row into the given table using the counters passed
        /// by value. The average is the mean of ActualResponseTimeMinutes over stored rows with a
        /// positive value.
        /// </summary>
        private void Responsetimerecorder(string username, SQLiteConnection sqllitecon, SqlConnection sqlcon, OleDbConnection acclsconn, string bussunitname, DataTable AverageResponseTable_O365_Last12Months,
            int TotalInboxMails, int TotalInboxMailswithAnyReply, int TotalActualNoReply, int TotalAutomaticReplies, int TotalWithinLimit, int TotalExceedLimit, DataTable dtResponsedetails_Union, ref int AverageDays, ref int AverageHours, ref int AverageMinutes, ref string AverageResponseTimeText, ref decimal averageResponseTime)
        {
            DataRow newrow;
            try
            {
                // Rows with zero or negative business time are left out of the average. If none
                // remain, or the column is not decimal, Average or Field throws. The catch then
                // leaves the day, hour and minute outputs unchanged and sets the text to empty.
                averageResponseTime = dtResponsedetails_Union.Select().Where(r => r.Field<decimal>("ActualResponseTimeMinutes") > 0).Select(r => r.Field<decimal>("ActualResponseTimeMinutes")).Average();

                // For example, an average of 200.0 minutes gives 0 days, 3 hours, 20 minutes and
                // the text "3 Hours,20 Minutes".
                TimeSpan ts = TimeSpan.FromMinutes(Convert.ToDouble(averageResponseTime));
                AverageDays = ts.Days;
                AverageHours = ts.Hours;
                AverageMinutes = ts.Minutes;

                AverageResponseTimeText = convertiontoDaysHours(AverageResponseTimeText, AverageDays, AverageMinutes, AverageHours);
            }
            catch
            {
                AverageResponseTimeText = "";
            }
            // The row is built and written even if the average failed, so the summary always
            // carries the counters.
            newrow = AverageResponseTable_O365_Last12Months.NewRow();
            newrow["Mailbox Name"] = bussunitname;
            newrow["Email Address"] = username;
            newrow["Number of Mails Received"] = TotalInboxMails;
            newrow["Number of Mails with Responses"] = TotalInboxMailswithAnyReply;
            newrow["Number of Automatic Replies"] = TotalAutomaticReplies;
            newrow["Actual Mails without Responses"] = TotalActualNoReply.ToString();
            // Mail without a human reply is the sum of the two counts, so 3 unanswered plus 2
            // automatic replies is stored as "5".
            newrow["Total Number of Mails without Responses"] = (TotalActualNoReply + TotalAutomaticReplies).ToString();
            newrow["Number of Mails within the Response Time limit"] = TotalWithinLimit.ToString();
            newrow["Number of Mails exceeding the Response Time limit"] = TotalExceedLimit.ToString();
            newrow["Average Response Time"] = AverageResponseTimeText;

            newrow["Current Date"] = ConvertValueToDbtype(DateTime.Now.ToString(@"MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), typeof(DateTime).ToString());
            //For Session Index
            newrow["SessionIndex"] = sessionIndex;
            AverageResponseTable_O365_Last12Months.Rows.Add(newrow);
            if (AverageResponseTable_O365_Last12Months.Rows.Count != 0)
            {
                reportTableName = string.Empty;
                reportTableName = "TBL_AnalyticsSummary_SharedMB_1";
                WritetoDatabase(newrow, sqlcon, acclsconn, sqllitecon, AverageResponseTable_O365_Last12Months);
            }

        }

        /// <summary>
        /// Copies the fields of one received message that the timing rows reuse. Recipients are
        /// joined with commas and the trailing comma is trimmed, so two To addresses give "a,b" and
        /// no recipients give an empty string. The folder name is always set to "Inbox", whatever
        /// folder the message came from.
        /// </summary>
        private static void InitializeEmailParameters(string username, string fullName, ref string mailboxAddress, ref string mailboxName, ref string fromAdrress, ref string incomingAddress, ref string foldername, ref string subject, ref string fromcc, ref DateTime CSVdatewithMilliSeconds, EmailMessage email)
        {
            mailboxAddress = username;
            mailboxName = fullName;
            fromAdrress = email.From.Address;

            //To Address
            EmailAddressCollection toaddress = email.ToRecipients;
            StringBuilder to = new StringBuilder();
            foreach (EmailAddress toemail in toaddress)
            {
                to.Append(toemail.Address).Append(",");
            }
            incomingAddress = to.ToString().TrimEnd(',');
            foldername = "Inbox";
            subject = email.Subject;

            //To CC
            EmailAddressCollection cccollection = email.CcRecipients;
            StringBuilder cclist = new StringBuilder();
            foreach (EmailAddress emailadd in cccollection)
            {
                cclist.Append(emailadd.Address).Append(",");
            }
            fromcc = cclist.ToString().TrimEnd(',');
            // The receipt time set here is the start point of every response-time calculation for
            // this message.
            CSVdatewithMilliSeconds = email.DateTimeReceived;
        }

        // Exe resposne time exceeding time limit
        private static void ResponseExceedTimeLimit(string username, string fullName, ref int TotalExceedLimit, string fromAdrress, string incomingAddress, string subject, string fromcc, DateTime CSVdatewithMilliSeconds, DataRow dt, ref TimeSpan totalres, ref TimeSpan Bussinesshourres, DataRow row, DataTable dtResponseDetails)
        {
            try
            {
                row["User Mailbox Name"] = fullName;
                row["User Email Address"] = username;
                row["Received Mail From Address"] = fromAdrress;
                row["Received Mail To Address"] = incomingAddress;
                row["Received Mail CC"] = fromcc;
                row["Received Mail Subject"] = subject;
                //To Get The Dateformat for CSV
                row["Received Mail Time"] = ConvertValueToDbtype(CSVdatewithMilliSeconds.ToString(@"MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), typeof(DateTime).ToString());
                row["Sent Mail From Address"] = dt.Field<string>("From Address").ToString();
                row["Sent Mail To Address"] = dt.Field<string>("To Address").ToString();
                // A null CC makes ToString throw, and a missing CC column throws as well. Either
                // way the cell is stored as an empty string instead of failing the row.
                try
                {
                    row["Sent Mail CC"] = dt.Field<string>("CC").ToString();
                }
                catch
                {
                    row["Sent Mail CC"] = string.Empty;
                }

                row["Sent Mail Subject"] = dt.Field<string>("Subject").ToString();
                row["Sent Mail Time"] = ConvertValueToDbtype(dt.Field<DateTime>("Sent Time").ToString(@"MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), typeof(DateTime).ToString());

                //Calculate Days, Minutes and Hours and Formate with Text as "dd days mm minutes, hh hours" from Timespan
                string totalTimetext = string.Empty;
                string actualResponsetext = string.Empty;

                // Only the Days, Hours and Minutes parts are used, so a span of 1 day 0 h 45 min
                // 50 s is shown as "1 Days,45 Minutes" and its seconds are dropped from the text.
                int totalDays = totalres.Days;
                int totalMinutes = totalres.Minutes;
                int totalHours = totalres.Hours;

                int ActualDays = Bussinesshourres.Days;
                int ActualMinutes = Bussinesshourres.Minutes;
                int ActualHours = Bussinesshourres.Hours;

                totalTimetext = convertiontoDaysHours(totalTimetext, totalDays, totalMinutes, totalHours);
                actualResponsetext = convertiontoDaysHours(actualResponsetext, ActualDays, ActualMinutes, ActualHours);

                row["Total Response Mail Time Duration"] = totalTimetext;
                // The exact fractional minutes are stored next to the text. The summary code reads
                // these numeric columns, not the text.
                row["TotalResponseTimeMinutes"] = totalres.TotalMinutes;
                row["Actual Response Mail Time Duration"] = actualResponsetext;
                row["ActualResponseTimeMinutes"] = Bussinesshourres.TotalMinutes;
                row["Current Date"] = ConvertValueToDbtype(DateTime.Now.ToString(@"MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), typeof(DateTime).ToString());
                //For Session Index
                row["SessionIndex"] = sessionIndex;
                dtResponseDetails.Rows.Add(row);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ResponseExceedTimeLimit()", ex.Message);
            }
        }


        /// <summary>
        /// Same column layout as ResponseExceedTimeLimit, but the row is added to the within-limit
        /// table. The by-ref counter is likewise left untouched, and any failure is logged without
        /// adding the row.
        /// </summary>
        private static void ResponseWithinLimit(string username, string fullName, ref int TotalWithinLimit, string fromAdrress, string incomingAddress, string subject, string fromcc, DateTime CSVdatewithMilliSeconds, DataRow dt, ref TimeSpan totalres, ref TimeSpan Bussinesshourres, DataRow row, DataTable dtResponseDetails)
        {
            try
            {
                row["User Mailbox Name"] = fullName;
                row["User Email Address"] = username;
                row["Received Mail From Address"] = fromAdrress;
                row["Received Mail To Address"] = incomingAddress;
                row["Received Mail CC"] = fromcc;
                row["Received Mail Subject"] = subject;
                //To Get The Dateformat for CSV
                row["Received Mail Time"] = ConvertValueToDbtype(CSVdatewithMilliSeconds.ToString(@"MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), typeof(DateTime).ToString());
                row["Sent Mail From Address"] = dt.Field<string>("From Address").ToString();
                row["Sent Mail To Address"] = dt.Field<string>("To Address").ToString();

                // Falls back to an empty CC cell when the sent row has none.
                try
                {
                    row["Sent Mail CC"] = dt.Field<string>("CC").ToString();
                }
                catch
                {
                    row["Sent Mail CC"] = string.Empty;
                }

                row["Sent Mail Subject"] = dt.Field<string>("Subject").ToString();
                row["Sent Mail Time"] = ConvertValueToDbtype(dt.Field<DateTime>("Sent Time").ToString(@"MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), typeof(DateTime).ToString());

                //Calculate Days, Minutes and Hours and Formate with Text as "dd days mm minutes, hh hours" from Timespan
                string totalTimetext = string.Empty;
                string actualResponsetext = string.Empty;

                int totalDays = totalres.Days;
                int totalMinutes = totalres.Minutes;
                int totalHours = totalres.Hours;

                totalTimetext = convertiontoDaysHours(totalTimetext, totalDays, totalMinutes, totalHours);

                int ActualDays = Bussinesshourres.Days;
                int ActualMinutes = Bussinesshourres.Minutes;
                int ActualHours = Bussinesshourres.Hours;


                actualResponsetext = convertiontoDaysHours(actualResponsetext, ActualDays, ActualMinutes, ActualHours);

                row["Total Response Mail Time Duration"] = totalTimetext;
                // Plain elapsed minutes, used for the per-responder longest, shortest and average
                // figures.
                row["TotalResponseTimeMinutes"] = totalres.TotalMinutes;
                row["Actual Response Mail Time Duration"] = actualResponsetext;
                // Business-time minutes, used for the mailbox-wide average in
                // Responsetimerecorder.
                row["ActualResponseTimeMinutes"] = Bussinesshourres.TotalMinutes;
                row["Current Date"] = ConvertValueToDbtype(DateTime.Now.ToString(@"MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), typeof(DateTime).ToString());
                //For Session Index
                row["SessionIndex"] = sessionIndex;
                dtResponseDetails.Rows.Add(row);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Responsewithinlimit()", ex.Message);
            }
        }

        /// <summary>
        /// Builds the duration text from whole days, hours and minutes; the incoming string is
        /// always overwritten. The parameter order is days, minutes, hours. For example, 2 days, 0
        /// hours, 0 minutes gives "2 Days". 0 days, 5 hours, 0 minutes skips every branch that
        /// needs minutes and gives "5 Hours". All zeros give "Less than 1 minute".
        /// </summary>
        private static string convertiontoDaysHours(string logeststring, int logestdays, int logestMinutes, int logestHours)
        {
            if (logestdays != 0 && logestHours != 0 && logestMinutes != 0)
            {
                logeststring = string.Format("{0}{1},{2}{3},{4}{5}", logestdays.ToString(), " Days", logestHours.ToString(), " Hours", logestMinutes.ToString(), " Minutes");
            }
            else if (logestdays == 0 && logestHours != 0 && logestMinutes != 0)
            {
                logeststring = string.Format("{0}{1},{2}{3}", logestHours.ToString(), " Hours", logestMinutes.ToString(), " Minutes");
            }
            else if (logestdays == 0 && logestHours == 0 && logestMinutes != 0)
            {
                logeststring = string.Format("{0}{1}", logestMinutes.ToString(), " Minutes");
            }
            else if (logestdays != 0 && logestHours == 0 && logestMinutes != 0)
            {
                logeststring = string.Format("{0}{1},{2}{3}", logestdays.ToString(), " Days", logestMinutes.ToString(), " Minutes");
            }
            else if (logestdays != 0 && logestHours != 0)
            {
                logeststring = string.Format("{0}{1},{2}{3}", logestdays.ToString(), " Days", logestHours.ToString(), " Hours");
            }
            else if (logestdays != 0 || logestHours != 0)
            {
                logeststring = logestdays != 0 ? string.Format("{0}{1}", logestdays.ToString(), " Days") : string.Format("{0}{1}", logestHours.ToString(), " Hours");
            }
            else
            {
                logeststring = "Less than 1 minute";
            }
            return logeststring;
        }


        /// <summary>
        /// Writes one auto-reply row straight away for the given message. The table it adds to is
        /// the caller's insert table, which keeps every row added during the call. Failures are
        /// logged and nothing is counted here, since the caller increments TotalAutomaticReplies.
        /// </summary>
        private void Autoreplymailfilter(string username, SQLiteConnection sqllitecon, SqlConnection sqlcon, OleDbConnection acclsconn, DataTable dtAutoreply, EmailMessage email)
        {
            try
            {
                DataRow emailrow = dtAutoreply.NewRow();

                // The mailbox address, not a display name, goes into the name column.
                emailrow["User Mailbox Name"] = username;
                emailrow["Received Mailbox From Address"] = email.From.Address;
                //To Address
                EmailAddressCollection toaddress = email.ToRecipients;
                StringBuilder to = new StringBuilder();

                foreach (EmailAddress toemail in toaddress)
                {
                    // The EmailAddress object is appended, so the text is whatever
                    // EmailAddress.ToString returns. InitializeEmailParameters appends only the
                    // Address property.
                    to.Append(toemail);
                    to.Append(",");
                }

                emailrow["Received Mail To Address"] = to.ToString().TrimEnd(',');
                emailrow["Received Mail Subject"] = email.Subject;//get the subject from received mail					
                EmailAddressCollection cccollection = email.CcRecipients;
                StringBuilder cclist = new StringBuilder();

                foreach (EmailAddress emailadd in cccollection)
                {
                    cclist.Append(emailadd);
                    cclist.Append(",");
                }

                emailrow["Received Mail CC"] = cclist.ToString().TrimEnd(',');
                emailrow["Received Mail Time"] = ConvertValueToDbtype(email.DateTimeReceived.ToString(@"MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), typeof(DateTime).ToString());
                //To Get The Dateformat for CSV				
                emailrow["Current Date"] = ConvertValueToDbtype(DateTime.Now.ToString(@"MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), typeof(DateTime).ToString());
                //For Session Index
                emailrow["SessionIndex"] = sessionIndex;
                dtAutoreply.Rows.Add(emailrow);
                reportTableName = string.Empty;
                reportTableName = "TBL_AutoReplyMails_SharedMB_1";
                // reportTableName is set right before this call, as with every other write in this
                // class.
                WritetoDatabase(emailrow, sqlcon, acclsconn, sqllitecon, dtAutoreply);

            }

            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "AutoReplyMails()", ex.Message);
            }
        }
    }
}

/*
 * Builds a per-conversation mail response report from database tables and publishes it twice: as
 * AllConversation entries in a bindable observable collection, and as a flat four-column DataTable
 * returned to the caller. SaveIntoTreeview uses GetDBConnection to pick the provider. It loads
 * conversation information, response rows and, for the "CON3" report only, an extra table. It then
 * groups responses by SubConID and derives senders, timestamps, counts and longest or shortest
 * response times through the comparison and counting helpers. The mailbox type and selected user
 * come from a shared static selection string, and report-specific overrides come from static
 * Valuestore members. Entries are added under the lock registered for WPF collection
 * synchronization, so additions may come from a background thread.
 */
using MailSuite.Support;
using SPOnlineReporter;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data;
using System.Linq;
using System.Windows.Data;
using System.Xml.Linq;
using Pelvera.Office.Application.Logging;
using Valuestore = MailSuite.Support.Valuestore;
using System.Data.SQLite;
using System.IO;

namespace IxneVio
{
    /// <summary>
    /// View model whose AllConv collection is filled by SaveIntoTreeview. RaisePropertyChanged
    /// comes from ViewModelBase, and this class calls it only when the whole collection is
    /// replaced.
    /// </summary>
    public class AllConvCollection : ViewModelBase
    {
        public AllConvCollection()
        {
            // The collection must exist before the next line registers it for synchronization.
            _allConv = new ObservableCollection<AllConversation>();
            // Registers bckHoldObj as the lock that WPF takes when bound views read this
            // collection. Every writer must lock the same object, as SaveIntoTreeview does, for
            // additions from another thread to reach the views without cross-thread errors.
            BindingOperations.EnableCollectionSynchronization(_allConv, bckHoldObj);
        }

        #region Variables

        /// <summary>
        /// Lock object shared by the WPF collection synchronization and both _allConv.Add calls in
        /// this class. It must stay the same instance for the object's lifetime.
        /// </summary>
        object bckHoldObj = new object();

        /// <summary>
        /// Backing list of conversations. SaveIntoTreeview only appends to it and nothing here
        /// clears it, so repeated calls accumulate entries.
        /// </summary>
        private ObservableCollection<AllConversation> _allConv;

        /// <summary>
        /// Module name passed to the error log writer so that entries from this class can be told
        /// apart. The static helpers pass their own literals instead.
        /// </summary>
        private string ModuleName = "AllConvCollection";

        #endregion

        #region Properties
        public ObservableCollection<AllConversation> AllConv
        {
            get { return _allConv; }
            set
            {
                // Replacing the collection raises a change for AllConv so that bound views pick up
                // the new instance, and later SaveIntoTreeview calls add to whichever instance is
                // current. The constructor registered only the first instance for synchronization
                // with bckHoldObj.
                _allConv = value;
                RaisePropertyChanged("AllConv");
            }
        }
        #endregion 

        #region Public Methods
        /// <summary>
        /// Loads the report tables and builds one AllConversation per SubConID found in the
        /// response table, subject to the sender filters. It returns the same items as flat rows.
        /// lstRecordAccord holds the first and last sender filters and is ignored when empty.
        /// exceedVal is the threshold text for GetNumCount. lstAllHolidays is read only for the
        /// CON3 report. Errors are logged rather than thrown, so a caller always gets a table,
        /// possibly one with only its columns.
        /// </summary>
        public DataTable SaveIntoTreeview(Dictionary<string, string> dicNewValue, List<AllRecordAccord> lstRecordAccord, string exceedVal, List<Holiday> lstAllHolidays)
        {
            // Result layout: Header1 is the selected user, Header2 the "Subject: ..." title,
            // Header3 an item label and Header4 its value. One row is written per item, below.
            DataTable dt = new DataTable();
            dt.Columns.Add("Header1", typeof(string));
            dt.Columns.Add("Header2", typeof(string));
            dt.Columns.Add("Header3", typeof(string));
            dt.Columns.Add("Header4", typeof(string));
            // Set by GetDBConnection through ref. The casts below require 0 for OleDb, 1 for
            // SqlClient and 2 for SQLite. Any other value loads no tables, so the loop has nothing
            // to iterate and the table stays empty.
            short dbType = 0;
            DataTable dtIF = new DataTable();
            DataTable dtRF = new DataTable();
            DataTable dtTbl = new DataTable();
            try
            {
                string strSelectedUser = "";
                // When reading the settings fails, GetDBConnection returns an empty string and
                // dbType stays 0. The OleDb cast below then throws, the outer handler logs it, and
                // the returned table has no rows.
                object objCon = GetDBConnection(ref dbType);
                // Each provider branch runs the same three selects, so a changed query must be
                // changed in all three. Fill opens a closed connection for the call and closes it
                // again, and it leaves an already open connection open.
                if (dbType == 0)
                {
                    OleDbConnection Conn = (OleDbConnection)objCon;
                    using (OleDbCommand cmd = new OleDbCommand("select * from ConversationInformation_tbl", Conn))
                    {
                        using (OleDbDataAdapter da = new OleDbDataAdapter(cmd))
                        {
                            da.Fill(dtIF);
                        }
                    }
                    using (OleDbCommand cmd = new OleDbCommand("select * from ConversationResponse_tbl", Conn))
                    {
                        using (OleDbDataAdapter da = new OleDbDataAdapter(cmd))
                        {
                            da.Fill(dtRF);
                        }
                    }
                    // Table1 is loaded only for the "CON3" report. For other reports dtTbl stays
                    // an empty table, so the later loops over its rows do nothing.
                    if (Valuestore.ReportName == "CON3")
                    {
                        using (OleDbCommand cmd = new OleDbCommand("select * from " + "Table1", Conn))
                        {
                            using (OleDbDataAdapter da = new OleDbDataAdapter(cmd))
                            {
                                da.Fill(dtTbl);
                            }
                        }
                    }
                }
                else if (dbType == 1)
                {
                    SqlConnection Conn = (SqlConnection)objCon;
                    using (SqlCommand cmd = new SqlCommand("select * from ConversationInformation_tbl", Conn))
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                        {
                            da.Fill(dtIF);
                        }
                    }
                    using (SqlCommand cmd = new SqlCommand("select * from ConversationResponse_tbl", Conn))
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                        {
                            da.Fill(dtRF);
                        }
                    }
                    if (Valuestore.ReportName == "CON3")
                    {
                        using (SqlCommand cmd = new SqlCommand("select * from " + "Table1", Conn))
                        {
                            using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                            {
                                da.Fill(dtTbl);
                            }
                        }
                    }
                }
                else if (dbType == 2)
                {
                    SQLiteConnection Conn = (SQLiteConnection)objCon;
                    using (SQLiteCommand cmd = new SQLiteCommand("select * from ConversationInformation_tbl", Conn))
                    {
                        using (SQLiteDataAdapter da = new SQLiteDataAdapter(cmd))
                        {
                            da.Fill(dtIF);
                        }
                    }
                    using (SQLiteCommand cmd = new SQLiteCommand("select * from ConversationResponse_tbl", Conn))
                    {
                        using (SQLiteDataAdapter da = new SQLiteDataAdapter(cmd))
                        {
                            da.Fill(dtRF);
                        }
                    }
                    if (Valuestore.ReportName == "CON3")
                    {
                        using (SQLiteCommand cmd = new SQLiteCommand("select * from " + "Table1", Conn))
                        {
                            using (SQLiteDataAdapter da = new SQLiteDataAdapter(cmd))
                            {
                                da.Fill(dtTbl);
                            }
                        }
                    }
                }
                // Distinct SubConID values from the response table, in first-seen order. The loop
                // is driven by this list, so a conversation that appears only in
                // ConversationInformation_tbl is never reported.
                var allClone = from s in dtRF.AsEnumerable()
                               group s by new
                               {
                                   SubConID = s.Field<string>("SubConID")
                               }
                               into g
                               select new { ConSubID = g.Key.SubConID };
                // The first '%'-separated segment of the selection holds a mailbox type and a user
                // joined by "[VSS]"; for example, "Shared[VSS]u%..." gives "Shared" and "u". If
                // the segment lacks "[VSS]", the second lookup throws and the outer handler
                // catches it before any conversation is processed.
                var mailBoxType = PgConversationInitial.strUserSelection.Split('%')[0].Split(new string[] { "[VSS]" }, StringSplitOptions.None)[0];
                strSelectedUser = PgConversationInitial.strUserSelection.Split('%')[0].Split(new string[] { "[VSS]" }, StringSplitOptions.None)[1];
                try
                {
                    // Conversations with information rows get full statistics inside a
                    // per-conversation try, so one failure is logged and that conversation is
                    // skipped. Conversations without information rows go to the else branch, which
                    // has no handler of its own, so an error there ends the whole loop through the
                    // catch below.
                    foreach (var objK in allClone)
                    {
                        // This Any check chooses between the full statistics (conID "One") and the
                        // no-response entry (conID "Zero") built in the else branch.
                        if (dtIF.AsEnumerable().Any(x => x.Field<string>("SubConID") == objK.ConSubID))
                        {
                            try
                            {
                                // responseTimes and newArrTime apply the same filter to the same
                                // rows, so index i in one matches index i in the other.
                                // GetNumCount relies on that pairing to find the arrival time of
                                // each counted response. Rows whose ResponseTime is "Nil" or
                                // contains "Sent" are left out of both lists.
                                var responseTimes = dtRF.AsEnumerable().Where(x => x.Field<string>("SubConID") == objK.ConSubID && x.Field<string>("ResponseTime") != "Nil" && !x.Field<string>("ResponseTime").Contains("Sent")).Select(x => x.Field<string>("ResponseTime")).ToList();
                                var newArrTime = dtRF.AsEnumerable().Where(x => x.Field<string>("SubConID") == objK.ConSubID &&
                                x.Field<string>("ResponseTime") != "Nil" && !x.Field<string>("ResponseTime").Contains("Sent")).Select(x => x.Field<DateTime>("ArrivedOn")).ToList();
                                // Rows marked "Nil" are counted as mails without a response. The
                                // Distributed branch below discards this value and recounts from
                                // timestamps.
                                var SentTime = dtRF.AsEnumerable().Where(x => x.Field<string>("SubConID") == objK.ConSubID &&
                                x.Field<string>("ResponseTime") == "Nil").Count();
                                var LastResponse = dtIF.AsEnumerable().Where(x => x.Field<string>("SubConID") == objK.ConSubID).Select(x => x.Field<string>("LastResponse")).ToList();
                                // LastResponse values are sorted as strings, so the chosen value
                                // is the last one in text order. SentLast then takes the
                                // UserMailID of the last row that holds exactly that text.
                                var CleaLast = LastResponse.OrderBy(n => n).ToList().LastOrDefault();
                                var SentLast = dtIF.AsEnumerable().Where(x => x.Field<string>("SubConID") == objK.ConSubID && x.Field<string>("LastResponse") == CleaLast).Select(y => y.Field<string>("UserMailID")).LastOrDefault();
                                var FirstResponse = dtIF.AsEnumerable().Where(x => x.Field<string>("SubConID") == objK.ConSubID).Select(x => x.Field<string>("FirstResponse")).ToList();
                                // CleaFirst is the first FirstResponse in table row order, with no
                                // sorting. SentFirst is the UserMailID of the first row that
                                // carries that same text.
                                var CleaFirst = FirstResponse.FirstOrDefault();
                                var SentFirst = dtIF.AsEnumerable().Where(x => x.Field<string>("SubConID") == objK.ConSubID && x.Field<string>("FirstResponse") == CleaFirst).Select(y => y.Field<string>("UserMailID")).FirstOrDefault();
                                // These four lookups sort the conversation's response rows by
                                // ArrivedOn. The sort is stable, so rows with equal times keep
                                // their table order. The first and last rows give the first and
                                // last senders, and their times are formatted with "dd-MMM-yy
                                // HH:mm:ss", which uses a two-digit year.
                                var strSenderAD = dtRF.AsEnumerable().Where(y => y.Field<string>("SubConID") == objK.ConSubID).OrderBy(y => y.Field<DateTime>("ArrivedOn")).Select(y => y.Field<string>("Sender")).FirstOrDefault();
                                var ADghClea = dtRF.AsEnumerable().Where(y => y.Field<string>("SubConID") == objK.ConSubID).OrderBy(y => y.Field<DateTime>("ArrivedOn")).Select(y => y.Field<DateTime>("ArrivedOn")).ToList().Select(x => x.ToString("dd-MMM-yy HH:mm:ss")).FirstOrDefault();
                                var strLastSenderAD = dtRF.AsEnumerable().Where(y => y.Field<string>("SubConID") == objK.ConSubID).OrderBy(y => y.Field<DateTime>("ArrivedOn")).Select(x => x.Field<string>("Sender")).ToList().LastOrDefault();
                                var LastOn = dtRF.AsEnumerable().Where(y => y.Field<string>("SubConID") == objK.ConSubID).OrderBy(y => y.Field<DateTime>("ArrivedOn")).Select(y => y.Field<DateTime>("ArrivedOn")).ToList().Select(x => x.ToString("dd-MMM-yy HH:mm:ss")).LastOrDefault();
                                // The subject comes from the conversation's first response row in
                                // table order, not from the earliest arrival.
                                var subject = dtRF.AsEnumerable().Where(x => x.Field<string>("SubConID") == objK.ConSubID).Select(x => x.Field<string>("Subject")).FirstOrDefault();
                                var temp = dtIF.AsEnumerable().Where(x => x.Field<string>("SubConID") == objK.ConSubID).Select(x => x.Field<string>("PeriodOfTopMost")).ToList();
                                // PeriodOfTopMost and PeriodOfLeastResponse hold "Arrived: ...
                                // (Replied: ...)" text. GetDateTimeComparison keeps the entry with
                                // the largest or smallest replied-minus-arrived span and returns
                                // it unchanged, or returns an empty string when no entry parses.
                                var TimePeriod = GetDateTimeComparison(temp, "Max");
                                var timingTp = dtIF.AsEnumerable().Where(x => x.Field<string>("SubConID") == objK.ConSubID).Select(x => x.Field<string>("PeriodOfLeastResponse")).ToList();
                                var timingTp2 = GetDateTimeComparison(timingTp, "Min");
                                var tempTp = dtIF.AsEnumerable().Where(x => x.Field<string>("SubConID") == objK.ConSubID).Select(x => x.Field<string>("TopmostResponseTime")).ToList();
                                // TopmostResponseTime holds duration text such as "2 hrs" or "1
                                // days,3 hrs". The longest is chosen, and userMail comes from the
                                // first information row whose text equals it exactly, so equal
                                // durations written differently do not match.
                                var TimeTopPeriod = GetTimeSpanComparison(tempTp, "Max");
                                var userMail = dtIF.AsEnumerable().Where(x => x.Field<string>("SubConID") == objK.ConSubID && x.Field<string>("TopmostResponseTime") == TimeTopPeriod).Select(y => y.Field<string>("UserMailID")).FirstOrDefault();
                                var TimeOnTmzeTemp = dtIF.AsEnumerable().Where(x => x.Field<string>("SubConID") == objK.ConSubID).Select(x => x.Field<string>("LifeOfConversation")).ToList();
                                var ULOT = string.Empty;
                                // For Shared mailboxes, the last LifeOfConversation in row order
                                // is taken as it is, or "None" when the conversation has no
                                // information rows. Other mailbox types take the longest duration
                                // through GetTimeSpanComparison.
                                if (mailBoxType == "Shared")
                                {
                                    if (TimeOnTmzeTemp.Count == 0)
                                    {
                                        ULOT = "None";
                                    }
                                    else
                                    {
                                        foreach (var newVar in TimeOnTmzeTemp)
                                        {
                                            ULOT = newVar;
                                        }
                                    }
                                }
                                else
                                {
                                    ULOT = GetTimeSpanComparison(TimeOnTmzeTemp, "Max");
                                }
                                // Takes the shortest LeastResponseTime, then takes allClQMR from
                                // the first information row that holds exactly that text. Both
                                // steps mirror the longest-response lookups above.
                                var tempTm = dtIF.AsEnumerable().Where(x => x.Field<string>("SubConID") == objK.ConSubID).Select(x => x.Field<string>("LeastResponseTime")).ToList();
                                var TimeLeastPeriod = GetTimeSpanComparison(tempTm, "Min");
                                var allClQMR = dtIF.AsEnumerable().Where(y => y.Field<string>("SubConID") == objK.ConSubID && y.Field<string>("LeastResponseTime") == TimeLeastPeriod).Select(y => y.Field<string>("UserMailID")).FirstOrDefault();
                                // A one-word threshold gains a leading "0 " so that it has the "N
                                // unit" form GetNumCount splits; for example, "hrs" becomes "0
                                // hrs". exceedVal is a parameter, so the change carries into later
                                // conversations, where it already has two words and is left alone.
                                if (exceedVal.Trim().Split(' ').Count() == 1)
                                {
                                    exceedVal = "0 " + exceedVal.Trim();
                                }
                                // countTemp is the number of responses at or above the threshold.
                                // For the CON3 report on Distributed or Shared mailboxes, it may
                                // be replaced from Valuestore further down.
                                var countTemp = GetNumCount(responseTimes, exceedVal, newArrTime, objK.ConSubID);
                                var sentItems = 0;
                                // Outside Distributed mailboxes, mails sent by the sender are the
                                // "Nil" rows plus the rows marked exactly "SentIN".
                                if (mailBoxType != "Distributed")
                                {
                                    var allNums = dtRF.AsEnumerable().Where(y => y.Field<string>("SubConID") == objK.ConSubID && y.Field<string>("ResponseTime") == "Nil").Count();
                                    var recvNums = dtRF.AsEnumerable().Where(y => y.Field<string>("SubConID") == objK.ConSubID && y.Field<string>("ResponseTime") == "SentIN").Count();
                                    sentItems = allNums + recvNums;
                                }
                                else
                                {
                                    // For Distributed mailboxes, mails from anyone other than the
                                    // selected user are counted by distinct arrival minute, so
                                    // several mails in the same minute count once. For example,
                                    // arrivals at 10:00:05 and 10:00:40 count as one.
                                    sentItems = dtRF.AsEnumerable().Where(y => y.Field<string>("SubConID") == objK.ConSubID && y.Field<string>("Sender") != strSelectedUser).Select(y => y.Field<DateTime>("ArrivedOn").ToString("dd-MMM-yy HH:mm")).Distinct().Count();
                                    SentTime = 0;
                                    // These minute strings are ordered by their DateTime value,
                                    // which the comparisons below rely on.
                                    var counterNumsAD = dtRF.AsEnumerable().Where(y => y.Field<string>("SubConID") == objK.ConSubID && y.Field<string>("Sender") != strSelectedUser).Select(x => x.Field<DateTime>("ArrivedOn").ToString("dd-MMM-yy HH:mm")).Distinct().OrderBy(x => Convert.ToDateTime(x));
                                    var timesArrivedAD = dtRF.AsEnumerable().Where(y => y.Field<string>("SubConID") == objK.ConSubID && y.Field<string>("Sender") == strSelectedUser).Select(x => x.Field<DateTime>("ArrivedOn").ToString("dd-MMM-yy HH:mm")).Distinct().OrderBy(x => Convert.ToDateTime(x));
                                    // An outside mail minute counts as unanswered unless it is the
                                    // latest outside mail before the user's next later mail.
                                    // Example: outside mails at 10:00 and 10:05, a user mail at
                                    // 10:10, then an outside mail at 10:20. The 10:00 mail has a
                                    // reply at 10:10, but the latest outside mail before that
                                    // reply is 10:05, so +1. The 10:05 mail is that latest one, so
                                    // no count. The 10:20 mail has no later user mail, so +1.
                                    // SentTime ends at 2.
                                    if (counterNumsAD.Count() != 0)
                                    {
                                        foreach (var newVar in counterNumsAD)
                                        {
                                            var tolVal = newVar;
                                            // A minute string that fails to convert is skipped by
                                            // the empty catch; it neither counts nor stops the
                                            // loop.
                                            try
                                            {
                                                // Only user mails strictly after the outside minute
                                                // count as replies, so a reply within the same
                                                // minute is not treated as one.
                                                var isok = timesArrivedAD.Where(x => Convert.ToDateTime(x) > Convert.ToDateTime(tolVal)).Select(x => x).FirstOrDefault();
                                                if (isok != null)
                                                {
                                                    var tolClenT = counterNumsAD.Where(x => Convert.ToDateTime(x) < Convert.ToDateTime(isok)).Select(x => x).OrderByDescending(m => Convert.ToDateTime(m));
                                                    var allCleans = tolClenT.FirstOrDefault();
                                                    if (Convert.ToDateTime(tolVal) != Convert.ToDateTime(allCleans))
                                                    {
                                                        SentTime = SentTime + 1;
                                                    }
                                                }
                                                else
                                                {
                                                    SentTime = SentTime + 1;
                                                }
                                            }
                                            catch (Exception)
                                            {
                                            }
                                        }
                                    }
                                }
                                // A ULOT that is empty or reads "null" in any case becomes "None",
                                // which later selects the shorter item lists. Outside Shared
                                // mailboxes, a bare number is taken as minutes and rounded to two
                                // places; for example, "12.345" becomes "12.35 mins".
                                if (ULOT.ToLower().Trim() != "null" && !string.IsNullOrEmpty(ULOT))
                                {
                                    if (mailBoxType != "Shared")
                                    {
                                        if (ULOT.Trim().Split(' ').Count() == 1)
                                        {
                                            ULOT = Math.Round(Convert.ToDecimal(ULOT), 2) + " mins";
                                        }
                                    }
                                }
                                else
                                {
                                    ULOT = "None";
                                }
                                // When the longest time is missing or "0", the longest entry and
                                // the first response time become "None" and the longest period
                                // becomes empty. A bare number outside Shared mailboxes is rounded
                                // to two places and given " mins", as with the duration above.
                                if (!string.IsNullOrEmpty(TimeTopPeriod) && TimeTopPeriod.Trim() != "0")
                                {
                                    if (mailBoxType != "Shared")
                                    {
                                        if (TimeTopPeriod.Trim().Split(' ').Count() == 1)
                                        {
                                            TimeTopPeriod = Math.Round(Convert.ToDecimal(TimeTopPeriod), 2) + " mins";
                                        }
                                    }
                                }
                                else
                                {
                                    TimeTopPeriod = "None";
                                    CleaFirst = "None";
                                    TimePeriod = "";
                                }
                                // Same rule for the shortest time. Here the missing or "0" case
                                // empties the shortest period and sets the last response time, not
                                // the first, to "None".
                                if (!string.IsNullOrEmpty(TimeLeastPeriod) && TimeLeastPeriod.Trim() != "0")
                                {
                                    if (mailBoxType != "Shared")
                                    {
                                        if (TimeLeastPeriod.Trim().Split(' ').Count() == 1)
                                        {
                                            TimeLeastPeriod = Math.Round(Convert.ToDecimal(TimeLeastPeriod), 2) + " mins";
                                        }
                                    }
                                }
                                else
                                {

                                    TimeLeastPeriod = "None";
                                    CleaLast = "None";
                                    timingTp2 = "";
                                }
                                // With no filter rules every conversation is kept. Otherwise
                                // GetAddlFilterRecords decides from the first and last senders
                                // found above.
                                bool flagRecord = true;
                                if (lstRecordAccord.Count() != 0)
                                {
                                    flagRecord = GetAddlFilterRecords(strSenderAD, strLastSenderAD, lstRecordAccord);
                                }
                                if (flagRecord)
                                {
                                    if (exceedVal.Trim().Split(' ').Count() == 1)
                                    {
                                        exceedVal = "0 " + exceedVal.Trim();
                                    }
                                    // conID "One" marks a conversation that has information rows.
                                    // The else branch uses "Zero" for conversations without them.
                                    AllConversation objConv = new AllConversation();
                                    objConv.conID = "One";
                                    objConv.conSubID = objK.ConSubID;
                                    objConv.conTitle = "Subject: " + subject;
                                    // Mailbox types other than Distributed and Shared get twelve
                                    // items. With a known duration, every item is written to the
                                    // table. With ULOT "None", the entry keeps the same twelve
                                    // items, but only the first two reach the table and more of
                                    // them are collapsed.
                                    if (mailBoxType != "Distributed" && mailBoxType != "Shared")
                                    {
                                        if (ULOT != "None")
                                        {
                                            // TagItem joins the trimmed SubConID and a label with
                                            // "@" for items that carry one, and the other items
                                            // carry "Nil".
                                            var v = new ConverseHeader
                                            {
                                                ConItemID = objK.ConSubID,
                                                ConSubject = "Subject: " + subject,
                                                Items = new List<ConItem>
                                                {
                                                    new ConItem { LHSVal = "Sender of the first mail", RHSVal = strSenderAD, VisVal="Collapsed", TagItem="Nil"},
                                                    new ConItem { LHSVal = "Datetime of the first mail", RHSVal = ADghClea, VisVal="Visible", TagItem=objK.ConSubID.Trim()+"@First Arrived"},
                                                    new ConItem { LHSVal = "Sender of the last mail", RHSVal = strLastSenderAD, VisVal="Collapsed", TagItem="Nil"},
                                                    new ConItem { LHSVal = "Datetime of the last mail", RHSVal = LastOn, VisVal="Visible", TagItem=objK.ConSubID.Trim()+"@Last Arrived"},
                                                    new ConItem { LHSVal = "Number of mails sent by the sender", RHSVal = Convert.ToString(sentItems), VisVal="Collapsed", TagItem="Nil" },
                                                    new ConItem { LHSVal = "Number of mails with response time exceeding "+exceedVal, RHSVal = Convert.ToString(countTemp), VisVal="Collapsed", TagItem=objK.ConSubID.Trim()+"@Exceed One" },
                                                    new ConItem { LHSVal = "Number of mails without responses", RHSVal = Convert.ToString(SentTime) , VisVal="Collapsed", TagItem=objK.ConSubID.Trim()+"@Exceed Zero" },
                                                    new ConItem { LHSVal = "First Response DateTime", RHSVal = CleaFirst, VisVal="Visible", TagItem=objK.ConSubID.Trim()+"@First Sent" },
                                                    new ConItem { LHSVal = "Last Response DateTime", RHSVal = CleaLast, VisVal="Collapsed", TagItem="Nil" },
                                                    new ConItem { LHSVal = "Longest mail response time", RHSVal = TimeTopPeriod+ " "+TimePeriod, VisVal="Visible", TagItem=objK.ConSubID.Trim()+"@Long Response" },
                                                    new ConItem { LHSVal = "Shortest mail response time", RHSVal = TimeLeastPeriod + " "+timingTp2, VisVal="Visible", TagItem=objK.ConSubID.Trim()+"@Short Response" },
                                                    new ConItem { LHSVal = "Total duration of conversation", RHSVal = ULOT, VisVal="Collapsed", TagItem="Nil" }
                                                }
                                            };
                                            // Each item becomes one table row under the same user
                                            // and subject, in list order.
                                            foreach (var newVar in v.Items)
                                            {
                                                DataRow dr = dt.NewRow();
                                                dr["Header1"] = strSelectedUser;
                                                dr["Header2"] = "Subject: " + subject;
                                                dr["Header3"] = newVar.LHSVal;
                                                dr["Header4"] = newVar.RHSVal;
                                                dt.Rows.Add(dr);
                                            }
                                            objConv.Items = v.Items;
                                        }
                                        else
                                        {
                                            var v = new ConverseHeader
                                            {
                                                ConItemID = objK.ConSubID,
                                                ConSubject = "Subject: " + subject,
                                                Items = new List<ConItem>
                                                {
                                                    new ConItem { LHSVal = "Sender of the first mail", RHSVal = strSenderAD, VisVal="Collapsed", TagItem="Nil"},
                                                    new ConItem { LHSVal = "Datetime of the first mail", RHSVal = ADghClea, VisVal="Visible", TagItem=objK.ConSubID.Trim()+"@First Arrived"},
                                                    new ConItem { LHSVal = "Sender of the last mail", RHSVal = strLastSenderAD, VisVal="Collapsed", TagItem="Nil"},
                                                    new ConItem { LHSVal = "Datetime of the last mail", RHSVal = LastOn, VisVal="Collapsed", TagItem=objK.ConSubID.Trim()+"@Last Arrived"},
                                                    new ConItem { LHSVal = "Number of mails sent by the sender", RHSVal = Convert.ToString(sentItems), VisVal="Collapsed", TagItem="Nil" },
                                                    new ConItem { LHSVal = "Number of mails with response time exceeding "+exceedVal, RHSVal = Convert.ToString(countTemp), VisVal="Collapsed", TagItem=objK.ConSubID.Trim()+"@Exceed One" },
                                                    new ConItem { LHSVal = "Number of mails without responses", RHSVal = Convert.ToString(SentTime) , VisVal="Collapsed", TagItem=objK.ConSubID.Trim()+"@Exceed Zero" },
                                                    new ConItem { LHSVal = "First Response DateTime", RHSVal = CleaFirst, VisVal="Collapsed", TagItem=objK.ConSubID.Trim()+"@First Sent" },
                                                    new ConItem { LHSVal = "Last Response DateTime", RHSVal = CleaLast, VisVal="Collapsed", TagItem="Nil" },
                                                    new ConItem { LHSVal = "Longest mail response time", RHSVal = TimeTopPeriod + " "+TimePeriod, VisVal="Collapsed", TagItem=objK.ConSubID.Trim()+"@Long Response" },
                                                    new ConItem { LHSVal = "Shortest mail response time", RHSVal = TimeLeastPeriod + " "+timingTp2, VisVal="Collapsed", TagItem=objK.ConSubID.Trim()+"@Short Response" },
                                                    new ConItem { LHSVal = "Total duration of conversation", RHSVal = ULOT, VisVal="Collapsed", TagItem="Nil" }
                                                }
                                            };
                                            // Only the sender and time of the first mail reach the
                                            // table in this case, although objConv keeps all
                                            // twelve items.
                                            foreach (var newVar in v.Items.Take(2))
                                            {
                                                DataRow dr = dt.NewRow();
                                                dr["Header1"] = strSelectedUser;
                                                dr["Header2"] = "Subject: " + subject;
                                                dr["Header3"] = newVar.LHSVal;
                                                dr["Header4"] = newVar.RHSVal;
                                                dt.Rows.Add(dr);
                                            }
                                            objConv.Items = v.Items;
                                        }
                                    }
                                    else if (mailBoxType == "Distributed" || mailBoxType == "Shared")
                                    {
                                        // Distributed and Shared mailboxes with a known duration
                                        // get the response-sender items. For the CON3 report, the
                                        // senders and the exceed count are first replaced from
                                        // positional columns, Table1 and Valuestore.
                                        if (ULOT != "None")
                                        {
                                            if (Valuestore.ReportName == "CON3")
                                            {
                                                // Columns are read by position, so these indexes
                                                // depend on the column order that select * returns.
                                                // For each pair of this conversation's information
                                                // and response rows, a response whose column 6
                                                // equals information column 6 supplies userMail from
                                                // response column 4. A response whose column 6
                                                // equals information column 8 supplies allClQMR.
                                                // Later matches overwrite earlier ones.
                                                foreach (DataRow dtr in dtIF.Rows)
                                                {
                                                    if (objK.ConSubID == dtr[2].ToString())
                                                    {
                                                        foreach (DataRow dtr2 in dtRF.Rows)
                                                        {
                                                            if (objK.ConSubID == dtr2[2].ToString())
                                                            {
                                                                var newArD = dtr[6].ToString();
                                                                var newAl = dtr[8].ToString();
                                                                var newTem = dtr2[6].ToString();
                                                                if (newArD == newTem)
                                                                {
                                                                    userMail = dtr2[4].ToString();
                                                                }
                                                                if (newAl == newTem)
                                                                {
                                                                    allClQMR = dtr2[4].ToString();
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                // Table1 rows of this conversation whose column 3
                                                // reads "first sent" or "last sent", in any case,
                                                // replace SentFirst or SentLast with column 0. The
                                                // last matching row wins.
                                                foreach (DataRow dtr1 in dtTbl.Rows)
                                                {
                                                    if (objK.ConSubID == dtr1[2].ToString())
                                                    {
                                                        if (dtr1[3].ToString().ToLower() == "first sent")
                                                        {
                                                            SentFirst = dtr1[0].ToString();
                                                        }
                                                        if (dtr1[3].ToString().ToLower() == "last sent")
                                                        {
                                                            SentLast = dtr1[0].ToString();
                                                        }
                                                    }
                                                }
                                                // An entry whose key equals this SubConID replaces
                                                // countTemp with its value, which overrides the
                                                // count from GetNumCount.
                                                foreach (var ax in Valuestore.sharemailboxexceedtimecount)
                                                {
                                                    if (objK.ConSubID == ax.Key)
                                                    {
                                                        countTemp = ax.Value;
                                                    }
                                                }
                                            }
                                            // v is replaced in both branches below; this empty
                                            // header only gives the variable its type beforehand.
                                            var v = new ConverseHeader();
                                            if (Valuestore.ReportName == "CON3")
                                            {
                                                // The working-hours spans stay zero when there are
                                                // no holiday settings or when GetWorkingHours
                                                // throws. The error is logged and the items are
                                                // still built, only without the working-hours rows.
                                                TimeSpan iwC = new TimeSpan();
                                                TimeSpan iwM = new TimeSpan();
                                                try
                                                {
                                                    if (lstAllHolidays.Count > 0)
                                                    {
                                                        iwC = GetWorkingHours(lstAllHolidays, TimePeriod);
                                                        iwM = GetWorkingHours(lstAllHolidays, timingTp2);
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadConversation - 1", ex.Message);
                                                }
                                                // The CON3 list has no "Number of mails without
                                                // responses" item, wraps each period in parentheses
                                                // and may hold up to two working-hours items, so it
                                                // has between 15 and 17 items.
                                                v = new ConverseHeader
                                                {
                                                    ConItemID = objK.ConSubID,
                                                    ConSubject = "Subject: " + subject,
                                                    Items = new List<ConItem>()
                                                };
                                                v.Items.Add(new ConItem { LHSVal = "Sender of the first mail", RHSVal = strSenderAD, VisVal = "Collapsed", TagItem = "Nil" });
                                                v.Items.Add(new ConItem { LHSVal = "Datetime of the first mail", RHSVal = ADghClea, VisVal = "Visible", TagItem = objK.ConSubID.Trim() + "@First Arrived" });
                                                v.Items.Add(new ConItem { LHSVal = "Sender of the last mail", RHSVal = strLastSenderAD, VisVal = "Collapsed", TagItem = "Nil" });
                                                v.Items.Add(new ConItem { LHSVal = "Datetime of the last mail", RHSVal = LastOn, VisVal = "Visible", TagItem = objK.ConSubID.Trim() + "@Last Arrived" });
                                                v.Items.Add(new ConItem { LHSVal = "Number of mails sent by the sender", RHSVal = Convert.ToString(sentItems), VisVal = "Collapsed", TagItem = "Nil" });
                                                v.Items.Add(new ConItem { LHSVal = "Number of mails with response time exceeding " + exceedVal, RHSVal = Convert.ToString(countTemp), VisVal = "Collapsed", TagItem = objK.ConSubID.Trim() + "@Exceed One" });
                                                v.Items.Add(new ConItem { LHSVal = "Sender of First Response", RHSVal = SentFirst, VisVal = "Collapsed", TagItem = "Nil" });
                                                v.Items.Add(new ConItem { LHSVal = "First Response DateTime", RHSVal = CleaFirst, VisVal = "Visible", TagItem = objK.ConSubID.Trim() + "@First Sent" });
                                                v.Items.Add(new ConItem { LHSVal = "Sender of Last Response", RHSVal = SentLast, VisVal = "Collapsed", TagItem = "Nil" });
                                                v.Items.Add(new ConItem { LHSVal = "Last Response DateTime", RHSVal = CleaLast, VisVal = "Collapsed", TagItem = "Nil" });
                                                v.Items.Add(new ConItem { LHSVal = "Sender of Long mail Response", RHSVal = userMail, VisVal = "Collapsed", TagItem = "Nil" });
                                                v.Items.Add(new ConItem { LHSVal = "Longest mail response time", RHSVal = TimeTopPeriod + " (" + TimePeriod + ")", VisVal = "Visible", TagItem = objK.ConSubID.Trim() + "@Long Response" });
                                                // The working-hours row is added only for a positive
                                                // span and is shown in hours rounded to two places;
                                                // for example, 90 minutes of working time shows "1.5
                                                // Hrs".
                                                if (iwC.Ticks > 0 && lstAllHolidays.Count > 0)
                                                {
                                                    try
                                                    {
                                                        var secondValue = Math.Round(iwC.TotalHours, 2);
                                                        v.Items.Add(new ConItem { LHSVal = "Working hours in longest mail response time", RHSVal = secondValue.ToString() + " Hrs", VisVal = "Visible", TagItem = "Nil" });
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadConversation - DoubleStart", ex.Message);
                                                    }
                                                }
                                                v.Items.Add(new ConItem { LHSVal = "Sender of Short mail Response", RHSVal = allClQMR, VisVal = "Collapsed", TagItem = "Nil" });
                                                v.Items.Add(new ConItem { LHSVal = "Shortest mail response time", RHSVal = TimeLeastPeriod + " (" + timingTp2 + ")", VisVal = "Visible", TagItem = objK.ConSubID.Trim() + "@Short Response" });
                                                if (iwM.Ticks > 0 && lstAllHolidays.Count > 0)
                                                {
                                                    try
                                                    {
                                                        var secondValue = Math.Round(iwM.TotalHours, 2);
                                                        v.Items.Add(new ConItem { LHSVal = "Working hours in shortest mail response time", RHSVal = secondValue.ToString() + " Hrs", VisVal = "Visible", TagItem = "Nil" });
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadConversation - DoubleEnd", ex.Message);
                                                    }
                                                }
                                                v.Items.Add(new ConItem { LHSVal = "Total duration of conversation", RHSVal = ULOT, VisVal = "Collapsed", TagItem = "Nil" });
                                            }
                                            else
                                            {
                                                // Other reports on these mailbox types get a fixed
                                                // list of sixteen items, including the response
                                                // senders and the count of mails without responses.
                                                v = new ConverseHeader
                                                {
                                                    ConItemID = objK.ConSubID,
                                                    ConSubject = "Subject: " + subject,
                                                    Items = new List<ConItem>
                                                    {
                                                        new ConItem { LHSVal = "Sender of the first mail", RHSVal = strSenderAD, VisVal="Collapsed", TagItem="Nil"},
                                                        new ConItem { LHSVal = "Datetime of the first mail", RHSVal = ADghClea, VisVal="Visible", TagItem=objK.ConSubID.Trim()+"@First Arrived"},
                                                        new ConItem { LHSVal = "Sender of the last mail", RHSVal = strLastSenderAD, VisVal="Collapsed", TagItem="Nil"},
                                                        new ConItem { LHSVal = "Datetime of the last mail", RHSVal = LastOn, VisVal="Visible", TagItem=objK.ConSubID.Trim()+"@Last Arrived"},
                                                        new ConItem { LHSVal = "Number of mails sent by the sender", RHSVal = Convert.ToString(sentItems), VisVal="Collapsed", TagItem="Nil" },
                                                        new ConItem { LHSVal = "Number of mails with response time exceeding "+exceedVal, RHSVal = Convert.ToString(countTemp), VisVal="Collapsed", TagItem=objK.ConSubID.Trim()+"@Exceed One" },
                                                        new ConItem { LHSVal = "Number of mails without responses", RHSVal = Convert.ToString(SentTime) , VisVal="Collapsed", TagItem=objK.ConSubID.Trim()+"@Exceed Zero" },
                                                        new ConItem { LHSVal = "Sender of First Response", RHSVal = SentFirst, VisVal="Collapsed", TagItem="Nil" },
                                                        new ConItem { LHSVal = "First Response DateTime", RHSVal = CleaFirst, VisVal="Visible", TagItem=objK.ConSubID.Trim()+"@First Sent" },
                                                        new ConItem { LHSVal = "Sender of Last Response", RHSVal = SentLast, VisVal="Collapsed", TagItem="Nil" },
                                                        new ConItem { LHSVal = "Last Response DateTime", RHSVal = CleaLast, VisVal="Collapsed", TagItem="Nil" },
                                                        new ConItem { LHSVal = "Sender of Long mail Response", RHSVal = userMail, VisVal="Collapsed", TagItem="Nil" },
                                                        new ConItem { LHSVal = "Longest mail response time", RHSVal = TimeTopPeriod + " "+TimePeriod, VisVal="Visible", TagItem=objK.ConSubID.Trim()+"@Long Response" },
                                                        new ConItem { LHSVal = "Sender of Short mail Response", RHSVal = allClQMR, VisVal="Collapsed", TagItem="Nil" },
                                                        new ConItem { LHSVal = "Shortest mail response time", RHSVal = TimeLeastPeriod + " "+timingTp2, VisVal="Visible", TagItem=objK.ConSubID.Trim()+"@Short Response" },
                                                        new ConItem { LHSVal = "Total duration of conversation", RHSVal = ULOT, VisVal="Collapsed", TagItem="Nil" }
                                                    }
                                                };
                                            }
                                            // Every item of whichever list was built becomes a
                                            // table row, so the table matches the entry's items
                                            // here.
                                            foreach (var newVar in v.Items)
                                            {
                                                DataRow dr = dt.NewRow();
                                                dr["Header1"] = strSelectedUser;
                                                dr["Header2"] = "Subject: " + subject;
                                                dr["Header3"] = newVar.LHSVal;
                                                dr["Header4"] = newVar.RHSVal;
                                                dt.Rows.Add(dr);
                                            }
                                            objConv.Items = v.Items;
                                        }
                                        else
                                        {
                                            // Without a known duration, these mailbox types get
                                            // six items: the first and last mail senders and
                                            // times, the sent count and the unanswered count. All
                                            // six are written to the table.
                                            var v = new ConverseHeader
                                            {
                                                ConItemID = objK.ConSubID,
                                                ConSubject = "Subject: " + subject,
                                                Items = new List<ConItem>
                                                {
                                                    new ConItem { LHSVal = "Sender of the first mail", RHSVal = strSenderAD, VisVal="Collapsed", TagItem="Nil"},
                                                    new ConItem { LHSVal = "Datetime of the first mail", RHSVal = ADghClea, VisVal="Visible", TagItem=objK.ConSubID.Trim()+"@First Arrived"},
                                                    new ConItem { LHSVal = "Sender of the last mail", RHSVal = strLastSenderAD, VisVal="Collapsed", TagItem="Nil"},
                                                    new ConItem { LHSVal = "Datetime of the last mail", RHSVal = LastOn, VisVal="Visible", TagItem=objK.ConSubID.Trim()+"@Last Arrived"},
                                                    new ConItem { LHSVal = "Number of mails sent by the sender", RHSVal = Convert.ToString(sentItems), VisVal="Collapsed", TagItem="Nil" },
                                                    new ConItem { LHSVal = "Number of mails without responses", RHSVal = Convert.ToString(SentTime) , VisVal="Collapsed", TagItem=objK.ConSubID.Trim()+"@Exceed Zero" }
                                                }
                                            };
                                            foreach (var newVar in v.Items)
                                            {
                                                DataRow dr = dt.NewRow();
                                                dr["Header1"] = strSelectedUser;
                                                dr["Header2"] = "Subject: " + subject;
                                                dr["Header3"] = newVar.LHSVal;
                                                dr["Header4"] = newVar.RHSVal;
                                                dt.Rows.Add(dr);
                                            }
                                            objConv.Items = v.Items;
                                        }
                                    }
                                    // The add must hold the lock registered in the constructor, so
                                    // that WPF does not read the collection while it changes.
                                    lock (bckHoldObj)
                                    {
                                        _allConv.Add(objConv);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadConversation - I", ex.Message);
                            }
                        }
                        else
                        {
                            // Conversations that have responses but no information rows are shown
                            // with a "(No Response found)" title and only the first mail's sender
                            // and time. This branch is outside the per-conversation try, so a
                            // failure here ends the loop for all remaining conversations.
                            var subject = dtRF.AsEnumerable().Where(x => x.Field<string>("SubConID") == objK.ConSubID).Select(x => x.Field<string>("Subject")).ToList().FirstOrDefault();
                            var strSenderAD = "";
                            var ADghClea = "";
                            // For the CON3 report, a Table1 row of this conversation whose column
                            // 3 reads "first arrived" supplies the subject (column 5), sender
                            // (column 0) and time (column 6). Later matches overwrite earlier
                            // ones, and without a match the sender and time stay empty.
                            if (Valuestore.ReportName == "CON3")
                            {
                                foreach (DataRow dtr1 in dtTbl.Rows)
                                {
                                    if (dtr1[3].ToString().ToLower() == "first arrived" && objK.ConSubID == dtr1[2].ToString())
                                    {
                                        subject = dtr1[5].ToString();
                                        strSenderAD = dtr1[0].ToString();
                                        ADghClea = dtr1[6].ToString();
                                    }
                                }
                            }
                            AllConversation objConv = new AllConversation();
                            objConv.conID = "Zero";
                            objConv.conSubID = objK.ConSubID;
                            objConv.conTitle = "Subject: " + subject + "     (No Response found)";
                            // Other reports take the sender and formatted time of the earliest
                            // response row, as the full branch does.
                            if (Valuestore.ReportName != "CON3")
                            {
                                strSenderAD = dtRF.AsEnumerable().Where(y => y.Field<string>("SubConID") == objK.ConSubID).OrderBy(y => y.Field<DateTime>("ArrivedOn")).Select(y => y.Field<string>("Sender")).FirstOrDefault();
                                ADghClea = dtRF.AsEnumerable().Where(y => y.Field<string>("SubConID") == objK.ConSubID).OrderBy(y => y.Field<DateTime>("ArrivedOn")).Select(y => y.Field<DateTime>("ArrivedOn")).ToList().Select(x => x.ToString("dd-MMM-yy HH:mm:ss")).FirstOrDefault();
                            }
                            var v = new ConverseHeader
                            {
                                ConItemID = objK.ConSubID,
                                ConSubject = "Subject: " + subject,
                                Items = new List<ConItem>
                                {
                                    new ConItem { LHSVal = "Sender of the first mail", RHSVal = strSenderAD, VisVal="Collapsed", TagItem="Nil"},
                                    new ConItem { LHSVal = "Datetime of the first mail", RHSVal = ADghClea, VisVal="Visible", TagItem=objK.ConSubID.Trim()+"@First Arrived"}
                                }
                            };
                            // Both items reach the table, so each conversation without responses
                            // adds exactly two rows.
                            foreach (var newVar in v.Items)
                            {
                                DataRow dr = dt.NewRow();
                                dr["Header1"] = strSelectedUser;
                                dr["Header2"] = "Subject: " + subject;
                                dr["Header3"] = newVar.LHSVal;
                                dr["Header4"] = newVar.RHSVal;
                                dt.Rows.Add(dr);
                            }
                            objConv.Items = v.Items;
                            // Same lock as the other add, for the same reason.
                            lock (bckHoldObj)
                            {
                                _allConv.Add(objConv);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Reached by errors outside the per-conversation handler, such as those in the
                    // no-information branch. The remaining conversations are then skipped, but the
                    // rows and entries already added stay.
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadConversation - III", ex.Message);
                }
            }
            catch (Exception ex)
            {
                // Reached when connecting, loading the tables or parsing the user selection fails.
                // Nothing has been added at that point, so the table has only its columns.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadConversation - IV", ex.Message);
            }
            // The table covers only this call, while AllConv also keeps entries from earlier
            // calls.
            return dt;
        }



        /// <summary>
        /// Computes the working time between the arrival and reply timestamps in one "Arrived: ...
        /// Replied: ..." string, using only the first holiday entry's settings. The caller checks
        /// that the list is non-empty. If the string does not split into exactly two parts, a zero
        /// span is returned; for example, the empty TopPeriod that the caller sets when no longest
        /// time exists gives zero and no working-hours row.
        /// </summary>
        private TimeSpan GetWorkingHours(List<Holiday> lstAllHolidays, string TopPeriod)
        {
            var userGraphDateTimeExp = TopPeriod.Split(new string[] { "Arrived: ", "Replied: " }, StringSplitOptions.RemoveEmptyEntries); //Arrived: 04-Apr-23 16:49 (Replied: 04-Apr-23 17:08)  
            TimeSpan getWk = new TimeSpan();
            // These defaults make the working window the whole day, 00:00 to 23:59, when the first
            // entry does not give exactly two WorkHours values. When it does, the first value sets
            // the start and the second the end.
            int sHours = 0;
            int sMins = 0;
            int eHours = 23;
            int eMins = 59;
            List<DayOfWeek> newLs = new List<DayOfWeek>();
            if (userGraphDateTimeExp.Length == 2)
            {
                var newDeC = Convert.ToDateTime(userGraphDateTimeExp[0]);
                var newSysT = Convert.ToDateTime(userGraphDateTimeExp[1]);
                if (lstAllHolidays[0].WorkHours.Length == 2)
                {
                    var WH1 = lstAllHolidays[0].WorkHours[0];
                    sHours = WH1.Hours;
                    sMins = WH1.Minutes;
                    var EN1 = lstAllHolidays[0].WorkHours[1];
                    eHours = EN1.Hours;
                    eMins = EN1.Minutes;
                }
                // Week-off days are copied one by one into a new list, and only the seven named
                // DayOfWeek values are copied.
                if (lstAllHolidays[0].WeekOff.Count > 0)
                {
                    foreach (var newVar in lstAllHolidays[0].WeekOff)
                    {
                        switch (newVar)
                        {
                            case DayOfWeek.Sunday:
                                newLs.Add(DayOfWeek.Sunday);
                                break;
                            case DayOfWeek.Monday:
                                newLs.Add(DayOfWeek.Monday);
                                break;
                            case DayOfWeek.Tuesday:
                                newLs.Add(DayOfWeek.Tuesday);
                                break;
                            case DayOfWeek.Wednesday:
                                newLs.Add(DayOfWeek.Wednesday);
                                break;
                            case DayOfWeek.Thursday:
                                newLs.Add(DayOfWeek.Thursday);
                                break;
                            case DayOfWeek.Friday:
                                newLs.Add(DayOfWeek.Friday);
                                break;
                            case DayOfWeek.Saturday:
                                newLs.Add(DayOfWeek.Saturday);
                                break;
                        }
                    }
                }
                // The parsed times, the window, the week-off days and the first entry's DatesPack
                // are passed to the library's CalculateBusinessHours, and its result is returned
                // as it is.
                getWk = MailSuite.Support.WorkingHours.CalculateBusinessHours(newDeC, newSysT, sHours, sMins, eHours, eMins, newLs, lstAllHolidays[0].DatesPack);
            }
            return getWk;
        }
        /// <summary>
        /// Decides whether a conversation passes the sender filters. Each flag is true when any
        /// rule of its kind matches, ignoring case. howMany 0 requires both flags, and any other
        /// value requires either one. For example, with howMany 0 and only a matching "First
        /// Sender" rule, the last-sender flag is false, so the conversation is dropped.
        /// </summary>
        private Boolean GetAddlFilterRecords(string FirstName, string LastName, List<AllRecordAccord> lstRecordAccord)
        {
            Boolean blnFiler = false;
            List<Boolean> lsttllAcord = new List<bool>();
            // A null sender name throws on ToLower; the caller's per-conversation handler then
            // logs the error and skips that conversation.
            var filterNames = lstRecordAccord.Where(x => x.ObjName == "First Sender").ToList().Where(y => y.ObjValue.ToLower() == FirstName.ToLower()).Any();
            var filterLNames = lstRecordAccord.Where(x => x.ObjName == "Last Sender").ToList().Where(y => y.ObjValue.ToLower() == LastName.ToLower()).Any();
            lsttllAcord.Add(filterNames);
            lsttllAcord.Add(filterLNames);
            if (ConversationSettings.howMany == 0)
            {
                blnFiler = lsttllAcord.All(x => x == true);
            }
            else
            {
                blnFiler = lsttllAcord.Any(x => x == true);
            }
            return blnFiler;
        }
        /// <summary>
        /// Counts responses with a part at or above the threshold. The threshold is "N unit", and its
        /// unit must be plural: mins, hrs, days or weeks. A part in a larger unit always counts,
        /// while a part in the same unit compares the numbers. For example, with "2 hrs", "3 hrs"
        /// and "1 days" count but "45 mins" does not. Each counted response uses its own arrival time
        /// in lstDatetime. Any error is logged, and the count reached so far is returned.
        /// </summary>
        private int GetNumCount(List<string> lstItem, string Comparer, List<DateTime> lstDatetime, string ConCode)
        {
            int numCount = 0;
            string dcDel = ";";
            try
            {
                // itemIndex tracks the position in lstItem so that the same position in
                // lstDatetime can be used. Both lists must have the same length and order, or the
                // lookup throws and counting stops.
                int itemIndex = -1;
                foreach (var aiItem in lstItem)
                {
                    itemIndex = itemIndex + 1;
                    // A response time may have several comma-separated parts, and each is read as
                    // "number unit" split on single spaces, so the unit must sit at index 1. Parts
                    // are judged one at a time, not summed. For example, "1 days,4 hrs" against "2
                    // days" is not counted: 1 is below 2, and hrs is a smaller unit.
                    var poTl = aiItem.Split(',');
                    var lastTItem = Comparer.Split(' ')[1].Trim();
                    // startCount lets a response count at most once. As soon as one part counts,
                    // the remaining parts are skipped.
                    var startCount = numCount;
                    foreach (var plaIt in poTl)
                    {
                        if (numCount > startCount)
                        {
                            break;
                        }
                        // A unit spelled any other way matches no case, so that part is ignored.
                        var newVal = plaIt.Split(' ')[1];
                        switch (newVal)
                        {
                            // A weeks part counts against any smaller threshold unit. Against a
                            // weeks threshold, its number must be at least the threshold's; for
                            // example, "2 weeks" against "3 weeks" does not count.
                            case "weeks":
                            case "week":
                                if (lastTItem == "mins" || lastTItem == "hrs" || lastTItem == "days")
                                {
                                    dcDel = dcDel + lstDatetime[itemIndex].ToString("dd-MMM-yyyy HH:mm:ss") + ";";
                                    numCount = numCount + 1;
                                }
                                else if ((lastTItem == "weeks") && (Convert.ToInt32(plaIt.Split(' ')[0]) >= Convert.ToInt32(Comparer.Split(' ')[0])))
                                {
                                    dcDel = dcDel + lstDatetime[itemIndex].ToString("dd-MMM-yyyy HH:mm:ss") + ";";
                                    numCount = numCount + 1;
                                }
                                break;

                            case "days":
                            case "day":
                                if (lastTItem == "mins" || lastTItem == "hrs")
                                {
                                    dcDel = dcDel + lstDatetime[itemIndex].ToString("dd-MMM-yyyy HH:mm:ss") + ";";
                                    numCount = numCount + 1;
                                }
                                else if ((lastTItem == "days") && (Convert.ToInt32(plaIt.Split(' ')[0]) >= Convert.ToInt32(Comparer.Split(' ')[0])))
                                {
                                    dcDel = dcDel + lstDatetime[itemIndex].ToString("dd-MMM-yyyy HH:mm:ss") + ";";
                                    numCount = numCount + 1;
                                }
                                break;
                            case "hrs":
                            case "hr":
                                if (lastTItem == "mins")
                                {
                                    dcDel = dcDel + lstDatetime[itemIndex].ToString("dd-MMM-yyyy HH:mm:ss") + ";";
                                    numCount = numCount + 1;
                                }
                                else if ((lastTItem == "hrs") && (Convert.ToInt32(plaIt.Split(' ')[0]) >= Convert.ToInt32(Comparer.Split(' ')[0])))
                                {
                                    dcDel = dcDel + lstDatetime[itemIndex].ToString("dd-MMM-yyyy HH:mm:ss") + ";";
                                    numCount = numCount + 1;
                                }
                                break;
                            case "mins":
                            case "min":
                                // Minutes count only against a minutes threshold. For example, "45
                                // mins" counts against "30 mins" but not against "1 hrs".
                                if ((lastTItem == "mins") && (Convert.ToInt32(plaIt.Split(' ')[0]) >= Convert.ToInt32(Comparer.Split(' ')[0])))
                                {
                                    dcDel = dcDel + lstDatetime[itemIndex].ToString("dd-MMM-yyyy HH:mm:ss") + ";";
                                    numCount = numCount + 1;
                                }
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetDBConnection", ex.Message);
            }
            return numCount;
        }
        #endregion

        #region GeneralPurposeMethodsInvocation

        /// <summary>
        /// Returns the configured connection as an object and reports its provider through dbType.
        /// The caller casts the object by that value. On any error, the log gets an entry and the
        /// empty-string initial value is returned.
        /// </summary>
        private object GetDBConnection(ref short dbType)
        {
            object objCon = "";
            try
            {
                SPOnlineReporter.DatabaseSettings objDatabaseSetting = new SPOnlineReporter.DatabaseSettings();
                short action = 0;
                String localFolder = getLogFOlder();
                string serverAddress = string.Empty;
                string databaseName = string.Empty;
                string authorizeMode = string.Empty;
                // The settings file is ServerSettings.XML in a fixed subfolder of the folder that
                // getLogFOlder returns.
                string xmlPath = string.Format(@"{0}\{1}\{2}.XML", localFolder, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                // The settings reader fills dbType and the other values by ref and selects the
                // connection for the current Valuestore.TenantName. Of those values, only dbType
                // is used here.
                objCon = objDatabaseSetting.GetSqlServerSettingsFromXML(xmlPath, ref action, ref serverAddress, ref databaseName, ref authorizeMode, ref dbType, Valuestore.TenantName);
            }
            catch (Exception _Error)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetDBConnection", _Error.Message);
            }
            return objCon;
        }
        /// <summary>
        /// Returns, unchanged, the entry whose replied time minus arrived time is largest ("Max")
        /// or smallest ("Min"). For example, entries spanning 45 minutes and 2 hours give the
        /// 2-hour entry for "Max". The first parsable entry seeds the comparison and ties keep the
        /// earlier entry. An empty list, or one with no parsable entry, gives an empty string.
        /// </summary>
        private string GetDateTimeComparison(List<string> lstDate, string strDirection)
        {
            string StrResult = string.Empty;
            try
            {
                double? mainVal = null;
                foreach (var lstVal in lstDate)
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(lstVal) || lstVal != "Null")
                        {
                            // Outer parentheses and spaces are trimmed, then the text is split at
                            // "Replied:", and the part after "Arrived:" is the arrival time. An
                            // entry in any other form throws inside the inner try and is skipped.
                            var cleanDataTime = lstVal.Trim('(', ')', ' ').Split(new string[] { "Replied:" }, StringSplitOptions.None);
                            var first = cleanDataTime[0].Split(new string[] { "Arrived:" }, StringSplitOptions.None)[1].Trim();
                            var second = cleanDataTime[1].Trim();
                            DateTime arrivalTime = Convert.ToDateTime(first);
                            DateTime repliedTime = Convert.ToDateTime(second);
                            TimeSpan timeSpan = repliedTime - arrivalTime;
                            double totalMinutes = timeSpan.TotalMinutes;
                            if (!mainVal.HasValue)
                            {
                                mainVal = totalMinutes;
                                StrResult = lstVal;
                            }
                            else if (strDirection == "Max")
                            {
                                if (totalMinutes > mainVal.Value)
                                {
                                    mainVal = totalMinutes;
                                    StrResult = lstVal;
                                }
                            }
                            else if (strDirection == "Min")
                            {
                                if (totalMinutes < mainVal.Value)
                                {
                                    mainVal = totalMinutes;
                                    StrResult = lstVal;
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception _Error)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetDateTimeComparison", _Error.Message);
            }
            return StrResult;
        }
        /// <summary>
        /// Parses duration text made of comma-separated "number unit" parts into a TimeSpan and
        /// returns the longest ("Max") or shortest ("Min") entry as written. Empty and "null"
        /// entries are skipped, and ties keep the earlier entry. For example, "1 days,3 hrs" (27
        /// hours) against "20 hrs" gives the first entry for "Max" and the second for "Min".
        /// </summary>
        private string GetTimeSpanComparison(List<string> lstItem, string strCode)
        {
            string StrResult = string.Empty;
            try
            {
                TimeSpan? newT = null;
                foreach (var lstVal in lstItem)
                {
                    if (!string.IsNullOrEmpty(lstVal) && lstVal.ToLower() != "null")
                    {
                        var splittedValAr = lstVal.Split(',');
                        var returningTotaldays = 0;
                        var returningHours = 0;
                        var returningminues = 0;
                        foreach (var newAr in splittedValAr)
                        {
                            var plaIt1 = newAr.Split(' ')[1];
                            // Parts whose unit is none of these are ignored, so an entry made only
                            // of such parts reads as a zero span.
                            switch (plaIt1)
                            {
                                case "weeks":
                                case "week":
                                    // A weeks part sets the day total to seven times its number,
                                    // and a later days part adds to it. For example, "1 weeks,2
                                    // days" gives 9 days.
                                    returningTotaldays = Convert.ToInt32(newAr.Split(' ')[0].Trim()) * 7;
                                    break;
                                case "days":
                                case "day":
                                    returningTotaldays = returningTotaldays + Convert.ToInt32(newAr.Split(' ')[0].Trim());
                                    break;
                                case "hrs":
                                case "hr":
                                    returningHours = Convert.ToInt32(newAr.Split(' ')[0].Trim());
                                    break;
                                case "mins":
                                case "min":
                                    returningminues = Convert.ToInt32(newAr.Split(' ')[0].Trim());
                                    break;
                            }
                        }
                        // Unlike GetDateTimeComparison, there is no per-entry handler here. An
                        // entry that fails to parse ends the scan, and the best entry found before
                        // it is returned.
                        if (!newT.HasValue)
                        {
                            newT = new TimeSpan(returningTotaldays, returningHours, returningminues, 0);
                            StrResult = lstVal;
                        }
                        else
                        {
                            TimeSpan time = new TimeSpan(returningTotaldays, returningHours, returningminues, 0);
                            if (strCode == "Max")
                            {
                                if (time.Ticks > newT.Value.Ticks)
                                {
                                    newT = new TimeSpan(returningTotaldays, returningHours, returningminues, 0);
                                    StrResult = lstVal;
                                }
                            }
                            else if (strCode == "Min")
                            {
                                if (time.Ticks < newT.Value.Ticks)
                                {
                                    newT = new TimeSpan(returningTotaldays, returningHours, returningminues, 0);
                                    StrResult = lstVal;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception _Error)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTimeSpanComparison", _Error.Message);
            }
            return StrResult;
        }
        /// <summary>
        /// Returns the earliest DateTime in lstDate, formatted "dd-MMM-yyyy HH:mm:ss" with a
        /// four-digit year, or an empty string for an empty list.
        /// </summary>
        private string GetTopDateTime(List<DateTime> lstDate, string strDirection)
        {
            string StrResult = string.Empty;
            DateTime newDateTime = new DateTime();
            try
            {
                foreach (var newVal in lstDate)
                {
                    try
                    {
                        // newDateTime starts at its default value, whose Date is
                        // DateTime.MinValue, so the first value always seeds the result.
                        if (newDateTime.Date == DateTime.MinValue)
                        {
                            newDateTime = newVal;
                            StrResult = newVal.ToString("dd-MMM-yyyy HH:mm:ss");
                        }
                        else
                        {
                            if (newVal < newDateTime)
                            {
                                newDateTime = newVal;
                                StrResult = newVal.ToString("dd-MMM-yyyy HH:mm:ss");
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception _Error)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTopDateTime", _Error.Message);
            }
            return StrResult;
        }
        /// <summary>
        /// Resolves the data folder that holds the settings files. It makes sure a fixed Config
        /// folder exists under the common application data folder. Without a settings.xml there, a
        /// fixed folder under the common documents folder is used; otherwise the Location of the
        /// AppdataFolder element is used. Any error is logged and the path found so far, possibly
        /// empty, is returned.
        /// </summary>
        public static string getLogFOlder()
        {
            string destFolderPath = String.Empty;
            try
            {
                string strConfFolderpath = "";
                string strConfigPath = "";
                strConfFolderpath = string.Format(@"{0}\{1}\{2}\{3}\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "1x", "Config");
                if (!System.IO.Directory.Exists(strConfFolderpath))
                {
                    System.IO.Directory.CreateDirectory(strConfFolderpath);
                }
                strConfigPath = strConfFolderpath + @"\settings.xml";
                if (!System.IO.File.Exists(strConfigPath))
                {
                    destFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + @"\" + "Pelvera Office 365 Management Suite";
                }
                else
                {
                    XDocument xdoc = XDocument.Load(strConfigPath);
                    // Each AppdataFolder element overwrites the result, so the last one wins. An
                    // element without a Location child throws, is logged, and leaves the previous
                    // value in place.
                    foreach (XElement xeFldr in xdoc.Descendants("AppdataFolder"))
                    {
                        try
                        {
                            destFolderPath = xeFldr.Element("Location").Value;
                        }
                        catch (Exception _Error)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("AllConvCollection", "getLogFOlder - I", _Error.Message);
                        }
                    }
                }
                // If the XML has no AppdataFolder element, the path is empty and CreateDirectory
                // rejects it. The outer handler then logs the error and the empty string is
                // returned.
                if (!System.IO.Directory.Exists(destFolderPath))
                {
                    System.IO.Directory.CreateDirectory(destFolderPath);
                }
            }
            catch (Exception _Error)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("AllConvCollection", "getlogfolder - II", _Error.Message);
            }
            return destFolderPath;
        }

        /// <summary>
        /// Builds a single-quoted SQL string literal by doubling any embedded quotes; for example,
        /// it's becomes 'it''s'. Null or empty input gives an empty string rather than '', so
        /// callers must handle that case themselves.
        /// </summary>
        public static string Quotes(string varData)
        {
            if (!string.IsNullOrEmpty(varData))
            {
                return "'" + varData.Replace("'", "''") + "'";
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Reports whether a table named TableName exists, using whichever connection DBType
        /// selects; the other two connection arguments are ignored. Errors are logged and give
        /// false unless a match was already found.
        /// </summary>
        public static bool DoesTableExistInDatabase(string TableName, SqlConnection connection, System.Data.OleDb.OleDbConnection oledbconn, SQLiteConnection liteConn, short DBType)
        {
            bool status = false;
            object val = null;
            try
            {
                if (DBType == 0)
                {
                    // Each provider is checked only when its connection is non-null and already
                    // open. This method never opens a connection; in any other case it returns
                    // false.
                    if (oledbconn != null && oledbconn.State == System.Data.ConnectionState.Open)
                    {
                        DataTable schema = null;
                        schema = oledbconn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);
                        for (int i = 0; i < schema.Rows.Count; i++)
                        {
                            // Only schema rows of type "TABLE" count, and the name must equal
                            // TableName exactly, case included, under string equality.
                            if (schema.Rows[i].ItemArray[schema.Columns.IndexOf("TABLE_TYPE")].ToString() == "TABLE" &&
                              schema.Rows[i].ItemArray[schema.Columns.IndexOf("TABLE_NAME")].ToString() == TableName)
                            {
                                status = true;
                            }
                        }
                    }
                }
                else if (DBType == 1)
                {
                    if (connection != null && connection.State == System.Data.ConnectionState.Open)
                    {
                        // The name is passed as a parameter. ExecuteScalar returns the first
                        // matching name or null, and the result must also equal TableName by
                        // CompareTo before status is set.
                        SqlCommand cmdExists = new SqlCommand("SELECT name FROM SYS.TABLES WHERE [name]=@TableName", connection);
                        cmdExists.Parameters.AddWithValue("@TableName", TableName);
                        val = cmdExists.ExecuteScalar();
                        cmdExists.Dispose();
                        if ((val != null) && (TableName.CompareTo(val) == 0))
                        {
                            status = true;
                        }
                    }
                }
                else if (DBType == 2)
                {
                    if (liteConn != null && liteConn.State == System.Data.ConnectionState.Open)
                    {
                        // The SQLite check follows the same pattern against sqlite_master,
                        // restricted to entries of type 'table'.
                        SQLiteCommand _liteCommand = new SQLiteCommand("SELECT name FROM sqlite_master WHERE type = 'table' and name = @TableName ORDER BY 1", liteConn);
                        _liteCommand.Parameters.AddWithValue("@TableName", TableName);
                        val = _liteCommand.ExecuteScalar();
                        _liteCommand.Dispose();
                        if ((val != null) && (TableName.CompareTo(val) == 0))
                        {
                            status = true;
                        }
                    }
                }
            }
            catch (Exception _Error)
            {
                // Errors here are logged under a different module name than this class's
                // ModuleName, and status keeps whatever value it had before the error.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ConversationViewer", "DoesTableExistsInDatabase", _Error.Message);
            }
            return status;
        }

        #endregion
    }
}

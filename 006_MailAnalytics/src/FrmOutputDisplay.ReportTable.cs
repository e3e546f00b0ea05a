/*
 * Turns a raw mail-analytics DataTable into a new display table whose columns and rows depend on
 * Valuestore.ReportId and Valuestore.strAnalyticsTimeValue. Input rows are grouped by mailbox,
 * email address, folder path and folder name (columns 0, 1, 2 and 4). The folder report also
 * groups by column 5. Groups whose address is not a key in Valuestore.RecipientCollection are
 * dropped. Each time mode then counts the group's input rows per hour, weekday, date or
 * Saturday-ending week by scanning the whole input again for every bucket. Any exception is logged
 * and the partly built table is still returned.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using Pelvera.Office.Application.Logging;
using System.Data.SQLite;
using System.Media;
using Microsoft.Win32;
using System.Globalization;
using MailSuite.Support;
using System.Xml.Serialization;
using System.Data.SqlClient;

namespace Mail_Analytics
{
    public partial class FrmOutputDisplay : Form
    {
        /// <summary>
        /// Builds the grid table from dataTable according to the current Valuestore report and time
        /// settings. Work grows with groups × buckets × input rows, because every count re-filters
        /// all of dataTable. It reads columns by position, so the input's column order has to match
        /// what each branch expects.
        /// </summary>
        private System.Data.DataTable BuildReportTable(System.Data.DataTable dataTable)
        {
            // Created before the try block so that the catch path can still return it, with
            // whatever columns and rows were added before the failure.
            System.Data.DataTable BindGrid = new System.Data.DataTable();
            try
            {
                // Report with per-message columns. Which input column holds the hour, weekday or
                // date text differs between this branch and the folder/type branch further down.
                if (Valuestore.ReportId == "Mails_ON_Nw_Hours")
                {
                    // The projection leaves out column 3, so rows that differ only in column 3
                    // fall into the same group. Distinct on these anonymous objects compares every
                    // property by value.
                    var Mail = from DataRow in dataTable.AsEnumerable()
                               select new { Mailboxname = DataRow[0].ToString(), EmailAddr = DataRow[1].ToString(), Folpath = DataRow[2].ToString(), Folname = DataRow[4].ToString() };


                    // Full per-message layout. Each time mode below except the last clears it and
                    // builds its own columns, so these 13 columns only reach the output in the
                    // final else.
                    BindGrid.Columns.Add("Mailbox Name", typeof(string));
                    BindGrid.Columns.Add("Email Address", typeof(string));
                    BindGrid.Columns.Add("Folder Path", typeof(string));
                    BindGrid.Columns.Add("Folder Name", typeof(string));
                    BindGrid.Columns.Add("Sent Time", typeof(DateTime));
                    BindGrid.Columns.Add("Received Time", typeof(DateTime));
                    BindGrid.Columns.Add("Created Time", typeof(DateTime));
                    BindGrid.Columns.Add("Modified Time", typeof(DateTime));
                    BindGrid.Columns.Add("From", typeof(string));
                    BindGrid.Columns.Add("To", typeof(string));
                    BindGrid.Columns.Add("Cc", typeof(string));
                    BindGrid.Columns.Add("Subject", typeof(string));
                    BindGrid.Columns.Add("Attachments", typeof(string));

                    // ToLower makes the mode match case-insensitive. Any value other than the four
                    // listed modes falls through to the per-message listing.
                    if (Valuestore.strAnalyticsTimeValue.ToLower() == "hour of day")
                    {
                        #region Analysis by hour of day
                        // Drops the per-message columns added above so the hourly layout starts
                        // with just the four key columns.
                        BindGrid.Columns.Clear();
                        BindGrid.Columns.Add("Mailbox Name", typeof(string));
                        BindGrid.Columns.Add("Email Address", typeof(string));
                        BindGrid.Columns.Add("Folder Path", typeof(string));
                        BindGrid.Columns.Add("Folder Name", typeof(string));

                        // Column names have no zero padding: "0:00 to 0:59" up to "23:00 to
                        // 23:59". The same string is rebuilt below to address each cell, so the
                        // two formats must stay identical.
                        for (int j = 0; j <= 23; j++)
                        {
                            BindGrid.Columns.Add(j + ":00 to " + j + ":59", typeof(double));
                        }
                        BindGrid.Columns.Add("Total Mail Count", typeof(int));

                        // With no input rows the table is returned with columns only. The distinct
                        // query is lazy and is enumerated again by the foreach.
                        if (Mail.Distinct().ToList().Count > 0)
                        {
                            foreach (var Info in Mail.Distinct())
                            {
                                #region Mail
                                // Only addresses present as keys in RecipientCollection get a row.
                                // Other groups are skipped without any output.
                                if (Valuestore.RecipientCollection.ContainsKey(Info.EmailAddr.ToString()))
                                {
                                    DataRow row = BindGrid.NewRow();
                                    row["Mailbox Name"] = Info.Mailboxname;
                                    row["Email Address"] = Info.EmailAddr;
                                    row["Folder Path"] = Info.Folpath;
                                    row["Folder Name"] = Info.Folname;
                                    // Running total of the 24 hourly counts. It becomes the row's
                                    // Total Mail Count, so the total always equals the sum of the
                                    // hour cells.
                                    int Everyday = 0;
                                    for (int h = 0; h <= 23; h++)
                                    {
                                        int hourDayCount = 0;
                                        // Compares column 5 as text against h.ToString(), so
                                        // column 5 must hold the bare hour ("0" to "23"). Example:
                                        // a group whose column 5 values are "9", "9" and "14" gets
                                        // 2 in "9:00 to 9:59", 1 in "14:00 to 14:59" and 0
                                        // everywhere else.
                                        hourDayCount = dataTable.Rows.Cast<DataRow>().Where(r => r.ItemArray[0].ToString() == Info.Mailboxname && r.ItemArray[1].ToString() == Info.EmailAddr && r.ItemArray[2].ToString() == Info.Folpath && r.ItemArray[4].ToString() == Info.Folname && r.ItemArray[5].ToString() == h.ToString()).Count();
                                        row[h + ":00 to " + h + ":59"] = hourDayCount;
                                        Everyday = Everyday + hourDayCount;
                                    }
                                    // Example: the group above ends with a Total Mail Count of 3.
                                    row["Total Mail Count"] = Everyday;
                                    BindGrid.Rows.Add(row);
                                }
                                #endregion
                            }
                        }
                        #endregion
                    }
                    else if (Valuestore.strAnalyticsTimeValue.ToLower() == "day of week")
                    {
                        #region Analysis by day of week
                        // Same rebuild as the hourly mode, but with seven weekday columns instead
                        // of 24 hour columns.
                        BindGrid.Columns.Clear();
                        BindGrid.Columns.Add("Mailbox Name", typeof(string));
                        BindGrid.Columns.Add("Email Address", typeof(string));
                        BindGrid.Columns.Add("Folder Path", typeof(string));
                        BindGrid.Columns.Add("Folder Name", typeof(string));

                        // These English names are both the column headers and the exact,
                        // case-sensitive text matched against input column 8.
                        string[] dayCollectionArray = new string[] { "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" };
                        foreach (string itemDay in dayCollectionArray)
                        {
                            BindGrid.Columns.Add(itemDay, typeof(int));
                        }
                        BindGrid.Columns.Add("Total Mail Count", typeof(int));

                        if (Mail.Distinct().ToList().Count > 0)
                        {
                            foreach (var Info in Mail.Distinct())
                            {
                                #region Mail
                                if (Valuestore.RecipientCollection.ContainsKey(Info.EmailAddr.ToString()))
                                {
                                    DataRow row = BindGrid.NewRow();
                                    row["Mailbox Name"] = Info.Mailboxname;
                                    row["Email Address"] = Info.EmailAddr;
                                    row["Folder Path"] = Info.Folpath;
                                    row["Folder Name"] = Info.Folname;
                                    int Everyday = 0;
                                    foreach (string itemDay in dayCollectionArray)
                                    {
                                        int dayCount = 0;
                                        // Counts the group's rows whose column 8 text equals this
                                        // weekday name. A row whose column 8 holds any other
                                        // spelling is not counted under any day.
                                        dayCount = dataTable.Rows.Cast<DataRow>().Where(r => r.ItemArray[0].ToString() == Info.Mailboxname && r.ItemArray[1].ToString() == Info.EmailAddr && r.ItemArray[2].ToString() == Info.Folpath && r.ItemArray[4].ToString() == Info.Folname && r.ItemArray[8].ToString() == itemDay).Count();
                                        row[itemDay] = dayCount;
                                        Everyday = Everyday + dayCount;
                                    }
                                    row["Total Mail Count"] = Everyday;
                                    BindGrid.Rows.Add(row);
                                }
                                #endregion
                            }
                        }
                        #endregion
                    }
                    else if (Valuestore.strAnalyticsTimeValue.ToLower() == "day")
                    {
                        #region Analysis by day
                        // Per-date layout: one row per group and received value, with its count.
                        // The Received Time column is text, not DateTime.
                        BindGrid.Columns.Clear();
                        BindGrid.Columns.Add("Mailbox Name", typeof(string));
                        BindGrid.Columns.Add("Email Address", typeof(string));
                        BindGrid.Columns.Add("Folder Path", typeof(string));
                        BindGrid.Columns.Add("Folder Name", typeof(string));
                        BindGrid.Columns.Add("Received Time", typeof(string));
                        BindGrid.Columns.Add("Total Mail Count", typeof(int));

                        // Adds column 9 to the distinct key, so every distinct column 9 value
                        // within a group is visited separately.
                        var Date = from DataRow in dataTable.AsEnumerable()
                                   select new { Mailboxname = DataRow[0].ToString(), EmailAddr = DataRow[1].ToString(), Folpath = DataRow[2].ToString(), Folname = DataRow[4].ToString(), RecTime = DataRow[9].ToString() };

                        if (Date.Distinct().ToList().Count > 0)
                        {
                            foreach (var myinfo in Date.Distinct())
                            {
                                #region Particular Email address.
                                if (Valuestore.RecipientCollection.ContainsKey(myinfo.EmailAddr.ToString()))
                                {
                                    int count = 0;
                                    // Collects the distinct column 13 values for the same group. A
                                    // row is written only where one of these equals the current
                                    // column 9 value (see below).
                                    var Total = from DataRow in dataTable.AsEnumerable()
                                                where DataRow[0].ToString() == myinfo.Mailboxname && DataRow[1].ToString() == myinfo.EmailAddr && DataRow[2].ToString() == myinfo.Folpath && DataRow[4].ToString() == myinfo.Folname
                                                select new { RecDate = DataRow[13].ToString() };

                                    if (Total.Distinct().ToList().Count > 0)
                                    {
                                        foreach (var myinfo_S in Total.Distinct())
                                        {
                                            count = 0;
                                            // Number of group rows whose column 13 equals this
                                            // RecDate. This count is computed for every RecDate,
                                            // even those that are then discarded.
                                            count = dataTable.Rows.Cast<DataRow>().Where(r => r.ItemArray[0].ToString() == myinfo.Mailboxname && r.ItemArray[1].ToString() == myinfo.EmailAddr && r.ItemArray[2].ToString() == myinfo.Folpath && r.ItemArray[4].ToString() == myinfo.Folname && r.ItemArray[13].ToString() == myinfo_S.RecDate).Count();
                                            DataRow row = BindGrid.NewRow();
                                            row["Mailbox Name"] = myinfo.Mailboxname;
                                            row["Email Address"] = myinfo.EmailAddr;
                                            row["Folder Path"] = myinfo.Folpath;
                                            row["Folder Name"] = myinfo.Folname;
                                            row["Received Time"] = myinfo.RecTime;
                                            row["Total Mail Count"] = count;
                                            // Keeps only the pass where column 9 text equals
                                            // column 13 text. Example: a group with column 9 "A"
                                            // and column 13 values "A", "A", "B" yields one row,
                                            // Received Time "A", with count 2. A column 9 value
                                            // that never appears in column 13 gives no row.
                                            if (myinfo.RecTime == myinfo_S.RecDate)
                                            {
                                                BindGrid.Rows.Add(row);
                                            }
                                        }
                                    }
                                }
                                #endregion
                            }
                        }
                        #endregion
                    }
                    else if (Valuestore.strAnalyticsTimeValue.ToLower() == "week")
                    {
                        #region Week
                        // Weekly layout: one row per group and week bucket. The Date column holds
                        // the bucket's label text.
                        BindGrid.Columns.Clear();
                        BindGrid.Columns.Add("Mailbox Name", typeof(string));
                        BindGrid.Columns.Add("Email Address", typeof(string));
                        BindGrid.Columns.Add("Folder Path", typeof(string));
                        BindGrid.Columns.Add("Folder Name", typeof(string));
                        BindGrid.Columns.Add("Date", typeof(string));
                        BindGrid.Columns.Add("Total Mail Count", typeof(int));

                        // Column 9 is converted to DateTime here. A value that cannot be converted
                        // throws, the catch logs it, and the partial table is returned.
                        var Date = from DataRow in dataTable.AsEnumerable()
                                   select new { Mailboxname = DataRow[0].ToString(), EmailAddr = DataRow[1].ToString(), Folpath = DataRow[2].ToString(), Folname = DataRow[4].ToString(), RecTime = Convert.ToDateTime(DataRow[9]) };

                        if (Date.Distinct().ToList().Count > 0)
                        {
                            // These defaults are only placeholders. When the date setting lacks
                            // "to", no buckets are built and the table keeps its columns with no
                            // rows.
                            DateTime dtStart = System.DateTime.Now, dtEnd = System.DateTime.Now;
                            if (Valuestore.strAnalyticsDateValue.Contains("to"))
                            {
                                // Splits on the substring "to". The first piece is parsed as the
                                // start of the range and the second as the end.
                                string[] strActualDateRange = Valuestore.strAnalyticsDateValue.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                                dtStart = DateTime.Parse(strActualDateRange[0], CultureInfo.InvariantCulture);
                                dtEnd = DateTime.Parse(strActualDateRange[1], CultureInfo.InvariantCulture);
                                // An end given without a time of day is pushed to 23:59:59, so the
                                // whole last day counts.
                                if (dtEnd.TimeOfDay == TimeSpan.Zero)
                                    dtEnd = dtEnd.AddHours(23).AddMinutes(59).AddSeconds(59);
                                // Weeks close on Saturday. Each bucket runs from its start to the
                                // next Saturday at 23:59:59.
                                var FromDt_DayOfWeek = DayOfWeek.Saturday;
                                var FromDt_timeofday = dtStart;

                                foreach (var myinfo in Date.Distinct())
                                {
                                    // Each group restarts the walk at the range start. Without
                                    // this reset, dtStart would still be past dtEnd from the
                                    // previous group and the loop would add nothing.
                                    FromDt_DayOfWeek = DayOfWeek.Saturday;
                                    dtStart = DateTime.Parse(strActualDateRange[0], CultureInfo.InvariantCulture);
                                    FromDt_timeofday = dtStart;
                                    #region Particular Email address.
                                    if (Valuestore.RecipientCollection.ContainsKey(myinfo.EmailAddr.ToString()))
                                    {
                                        dtStart = DateTime.Parse(strActualDateRange[0], CultureInfo.InvariantCulture);
                                        FromDt_timeofday = dtStart;
                                        // After a bucket that was clamped to dtEnd, dtStart
                                        // becomes dtEnd plus one second, which ends the loop.
                                        while (dtStart < dtEnd)
                                        {
                                            // Moves dtStart forward one day at a time until it
                                            // reaches Saturday. If the range starts on a Saturday
                                            // it does not move, so the first bucket covers that
                                            // single day.
                                            while (dtStart.DayOfWeek != FromDt_DayOfWeek)
                                            {
                                                dtStart = dtStart.AddDays(1);
                                            }
                                            // The bucket's lower bound is the moment the walk
                                            // resumed: the range start for the first bucket, and
                                            // the Sunday 00:00:00 after the previous bucket for
                                            // the rest.
                                            DateTime dtStartDateValue = FromDt_timeofday;
                                            // Example: a range starting on a Wednesday at midnight
                                            // gives a first bucket from that Wednesday to Saturday
                                            // 23:59:59. The next bucket runs Sunday 00:00:00 to
                                            // Saturday 23:59:59, and so on.
                                            DateTime dtEndDate = dtStart.AddHours(23).AddMinutes(59).AddSeconds(59);
                                            // Clamps the final, partial week so that no bucket
                                            // extends past the requested end.
                                            if (dtEndDate >= dtEnd)
                                            {
                                                dtEndDate = dtEnd;
                                            }

                                            int count = 0;
                                            // Inclusive on both ends. Because each bucket starts
                                            // exactly one second after the previous one ends, a
                                            // whole-second timestamp falls into only one bucket.
                                            count = dataTable.Rows.Cast<DataRow>().Where(r => r.ItemArray[0].ToString() == myinfo.Mailboxname && r.ItemArray[1].ToString() == myinfo.EmailAddr && r.ItemArray[2].ToString() == myinfo.Folpath && r.ItemArray[4].ToString() == myinfo.Folname && Convert.ToDateTime(r.ItemArray[9]) >= dtStartDateValue && Convert.ToDateTime(r.ItemArray[9]) <= dtEndDate).Count();
                                            DataRow row = BindGrid.NewRow();
                                            row["Mailbox Name"] = myinfo.Mailboxname;
                                            row["Email Address"] = myinfo.EmailAddr;
                                            row["Folder Path"] = myinfo.Folpath;
                                            row["Folder Name"] = myinfo.Folname;
                                            // The label shows only the dates, with two spaces on
                                            // each side of "To". It is also used as the key in the
                                            // duplicate check below.
                                            string DateRange = string.Format("{0}  To  {1}", dtStartDateValue.Date.ToString("dd-MMM-yy"), dtEndDate.Date.ToString("dd-MMM-yy"));
                                            row["Date"] = DateRange;

                                            row["Total Mail Count"] = count;

                                            // Matches an existing output row with the same group
                                            // key and week label.
                                            Func<DataRow, bool> fnDateFilter = DataRow => DataRow.Field<string>("Mailbox Name") == myinfo.Mailboxname && DataRow.Field<string>("Email Address") == myinfo.EmailAddr && DataRow.Field<string>("Folder Path") == myinfo.Folpath && DataRow.Field<string>("Folder Name") == myinfo.Folname && DataRow.Field<string>("Date") == DateRange;

                                            // The distinct source includes column 9, so one group
                                            // can be visited once per distinct received time and
                                            // would produce the same buckets again. This check
                                            // keeps a single row per group and week.
                                            if (!(BindGrid.AsEnumerable().Any(fnDateFilter)))
                                            {
                                                BindGrid.Rows.Add(row);
                                            }
                                            // Sets the next bucket to start one second after this
                                            // one ends. Example: Saturday 23:59:59 becomes Sunday
                                            // 00:00:00.
                                            dtStart = dtEndDate.AddSeconds(1);
                                            FromDt_timeofday = dtStart;
                                        }
                                    }
                                    #endregion
                                }
                            }
                        }
                        #endregion
                    }
                    else
                    {
                        // Fallback mode: lists distinct messages and keeps the 13 columns added at
                        // the top. Columns 5 to 8 are converted to DateTime, so an unconvertible
                        // value throws and ends the build through the catch.
                        var FolAsso_F = from DataRow in dataTable.AsEnumerable()
                                        select new
                                        {
                                            Mailboxname = DataRow[0].ToString(),
                                            EmailAddr = DataRow[1].ToString(),
                                            Folpath = DataRow[2].ToString(),
                                            Folname = DataRow[4].ToString(),
                                            SentTime = Convert.ToDateTime(DataRow[5]),
                                            ReceivedTime = Convert.ToDateTime(DataRow[6]),
                                            CreatedTime = Convert.ToDateTime(DataRow[7]),
                                            ModifiedTime = Convert.ToDateTime(DataRow[8]),
                                            From = DataRow[9].ToString(),
                                            To = DataRow[10].ToString(),
                                            Cc = DataRow[11].ToString(),
                                            Subject = DataRow[14].ToString(),
                                            Attachments = DataRow[16].ToString()
                                        };

                        // Rows whose listed fields are all equal collapse into one output row.
                        // Columns outside the projection, such as 3, 12, 13 and 15, do not affect
                        // this.
                        if (FolAsso_F.Distinct().ToList().Count > 0)
                        {
                            foreach (var myinfo in FolAsso_F.Distinct())
                            {
                                #region Particular Email address.
                                if (Valuestore.RecipientCollection.ContainsKey(myinfo.EmailAddr.ToString()))
                                {
                                    int count = 0;
                                    count = dataTable.Rows.Cast<DataRow>().Where(r => r.ItemArray[0].ToString() == myinfo.Mailboxname && r.ItemArray[1].ToString() == myinfo.EmailAddr && r.ItemArray[2].ToString() == myinfo.Folpath && r.ItemArray[4].ToString() == myinfo.Folname).Count();
                                    
                                    // Fills one row per distinct message. The assignment order
                                    // does not matter because each cell is set by column name.
                                    DataRow row = BindGrid.NewRow();
                                    row["Mailbox Name"] = myinfo.Mailboxname;
                                    row["Email Address"] = myinfo.EmailAddr;
                                    row["Folder Path"] = myinfo.Folpath;
                                    row["Folder Name"] = myinfo.Folname;
                                    row["Sent Time"] = myinfo.SentTime;
                                    row["Created Time"] = myinfo.CreatedTime;
                                    row["Modified Time"] = myinfo.ModifiedTime;
                                    row["Received Time"] = myinfo.ReceivedTime;
                                    row["From"] = myinfo.From;
                                    row["To"] = myinfo.To;
                                    row["Cc"] = myinfo.Cc;
                                    row["Subject"] = myinfo.Subject;
                                    row["Attachments"] = myinfo.Attachments;

                                    BindGrid.Rows.Add(row);
                                }
                                #endregion
                            }
                        }
                    }
                }
                else if (Valuestore.ReportId == "Conversation_Reports")
                {
                    // Conversation summary report: takes input columns 0 to 8 as text and copies
                    // them with no counting.
                    var Result = from DataRow in dataTable.AsEnumerable()
                                 select new
                                 {
                                     MailboxName = DataRow[0].ToString(),
                                     EmailAddress = DataRow[1].ToString(),
                                     Totalmailcount = DataRow[2].ToString(),
                                     MailswithResponse = DataRow[3].ToString(),
                                     MAilswithoutresponse = DataRow[4].ToString(),
                                     MailswithAutoResponse = DataRow[5].ToString(),
                                     ActualHumanresponse = DataRow[6].ToString(),
                                     ResponsebeforeExceedingTime = DataRow[7].ToString(),
                                     ResponseafterExceedingTime = DataRow[8].ToString()
                                 };

                    // Added without a type, so these columns default to string and the numbers are
                    // shown as text.
                    BindGrid.Columns.Add("Mailbox Name");
                    BindGrid.Columns.Add("Email Address");
                    BindGrid.Columns.Add("Number of Mails Received");
                    BindGrid.Columns.Add("Number of Mails with Responses");
                    BindGrid.Columns.Add("Total Number of Mails without Responses");
                    BindGrid.Columns.Add("Number of Automatic Replies");
                    BindGrid.Columns.Add("Actual Mails without Responses");
                    BindGrid.Columns.Add("Number of Mails within the Response Time limit");
                    BindGrid.Columns.Add("Number of Mails exceeding the Response Time limit");

                    // Unlike the other reports, there is no RecipientCollection filter here. Every
                    // distinct input row appears, and identical rows are shown only once.
                    if (Result.Distinct().ToList().Count > 0)
                    {
                        foreach (var Info in Result.Distinct())
                        {
                            DataRow row = BindGrid.NewRow();
                            row["Mailbox Name"] = Info.MailboxName;
                            row["Email Address"] = Info.EmailAddress;
                            // Input columns map to headers in order 0 to 8, except that column 4
                            // goes to the third count column. Columns 5 and 6 are shown after it,
                            // matching the header order above.
                            row["Number of Mails Received"] = Info.Totalmailcount;
                            row["Number of Mails with Responses"] = Info.MailswithResponse;
                            row["Number of Automatic Replies"] = Info.MailswithAutoResponse;
                            row["Actual Mails without Responses"] = Info.ActualHumanresponse;
                            row["Total Number of Mails without Responses"] = Info.MAilswithoutresponse;
                            row["Number of Mails within the Response Time limit"] = Info.ResponsebeforeExceedingTime;
                            row["Number of Mails exceeding the Response Time limit"] = Info.ResponseafterExceedingTime;
                            BindGrid.Rows.Add(row);
                        }
                    }
                }
                else
                {
                    // Folder/type report: the grouping key also includes column 5, shown as Type.
                    // The time fields therefore sit one position later than in the first report.
                    var FolAsso_F = from DataRow in dataTable.AsEnumerable()
                                    select new { Mailboxname = DataRow[0].ToString(), EmailAddr = DataRow[1].ToString(), Folpath = DataRow[2].ToString(), Folname = DataRow[4].ToString(), Ftype = DataRow[5].ToString() };

                    // These five key columns stay in place, and each time mode appends its own
                    // columns after them.
                    BindGrid.Columns.Add("Mailbox Name", typeof(string));
                    BindGrid.Columns.Add("Email Address", typeof(string));
                    BindGrid.Columns.Add("Folder Path", typeof(string));
                    BindGrid.Columns.Add("Folder Name", typeof(string));
                    BindGrid.Columns.Add("Type", typeof(string));
                    // Same 24 hour columns as the first report, but the hour is read from column
                    // 6.
                    if (Valuestore.strAnalyticsTimeValue.ToLower() == "hour of day")
                    {
                        #region Analysis by hour of day
                        for (int j = 0; j <= 23; j++)
                        {
                            BindGrid.Columns.Add(j + ":00 to " + j + ":59", typeof(double));
                        }
                        BindGrid.Columns.Add("Total Mail Count", typeof(int));

                        if (FolAsso_F.Distinct().ToList().Count > 0)
                        {
                            foreach (var Info in FolAsso_F.Distinct())
                            {
                                #region Mail
                                if (Valuestore.RecipientCollection.ContainsKey(Info.EmailAddr.ToString()))
                                {
                                    DataRow row = BindGrid.NewRow();
                                    row["Mailbox Name"] = Info.Mailboxname;
                                    row["Email Address"] = Info.EmailAddr;
                                    row["Folder Path"] = Info.Folpath;
                                    row["Folder Name"] = Info.Folname;
                                    row["Type"] = Info.Ftype;
                                    int Everyday = 0;
                                    for (int h = 0; h <= 23; h++)
                                    {
                                        int hourDayCount = 0;
                                        // Requires the column 5 type to match as well, then
                                        // compares column 6 text with the bare hour ("0" to "23").
                                        hourDayCount = dataTable.Rows.Cast<DataRow>().Where(r => r.ItemArray[0].ToString() == Info.Mailboxname && r.ItemArray[1].ToString() == Info.EmailAddr && r.ItemArray[2].ToString() == Info.Folpath && r.ItemArray[4].ToString() == Info.Folname && r.ItemArray[5].ToString() == Info.Ftype && r.ItemArray[6].ToString() == h.ToString()).Count();
                                        row[h + ":00 to " + h + ":59"] = hourDayCount;
                                        Everyday = Everyday + hourDayCount;
                                    }
                                    row["Total Mail Count"] = Everyday;
                                    BindGrid.Rows.Add(row);
                                }
                                #endregion
                            }
                        }
                        #endregion
                    }
                    else if (Valuestore.strAnalyticsTimeValue.ToLower() == "day of week")
                    {
                        #region Analysis by day of week
                        // The weekday names must match input column 7 exactly.
                        string[] dayCollectionArray = new string[] { "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" };
                        foreach (string itemDay in dayCollectionArray)
                        {
                            BindGrid.Columns.Add(itemDay, typeof(int));
                        }
                        BindGrid.Columns.Add("Total Mail Count", typeof(int));

                        if (FolAsso_F.Distinct().ToList().Count > 0)
                        {
                            foreach (var Info in FolAsso_F.Distinct())
                            {
                                #region Mail
                                if (Valuestore.RecipientCollection.ContainsKey(Info.EmailAddr.ToString()))
                                {
                                    DataRow row = BindGrid.NewRow();
                                    row["Mailbox Name"] = Info.Mailboxname;
                                    row["Email Address"] = Info.EmailAddr;
                                    row["Folder Path"] = Info.Folpath;
                                    row["Folder Name"] = Info.Folname;
                                    row["Type"] = Info.Ftype;
                                    int Everyday = 0;
                                    foreach (string itemDay in dayCollectionArray)
                                    {
                                        int dayCount = 0;
                                        // Counts the group's rows whose column 7 text equals this
                                        // weekday name. Other spellings are not counted.
                                        dayCount = dataTable.Rows.Cast<DataRow>().Where(r => r.ItemArray[0].ToString() == Info.Mailboxname && r.ItemArray[1].ToString() == Info.EmailAddr && r.ItemArray[2].ToString() == Info.Folpath && r.ItemArray[4].ToString() == Info.Folname && r.ItemArray[5].ToString() == Info.Ftype && r.ItemArray[7].ToString() == itemDay).Count();
                                        row[itemDay] = dayCount;
                                        Everyday = Everyday + dayCount;
                                    }
                                    row["Total Mail Count"] = Everyday;
                                    BindGrid.Rows.Add(row);
                                }
                                #endregion
                            }
                        }
                        #endregion
                    }
                    else if (Valuestore.strAnalyticsTimeValue.ToLower() == "day")
                    {
                        #region Day
                        // One row per group and distinct column 8 text. There is no equality
                        // filter like the one in the first report's per-date mode.
                        BindGrid.Columns.Add("Date", typeof(string));
                        BindGrid.Columns.Add("Total Mail Count", typeof(int));

                        if (FolAsso_F.Distinct().ToList().Count > 0)
                        {
                            foreach (var myinfo in FolAsso_F.Distinct())
                            {
                                #region Particular Email address.
                                if (Valuestore.RecipientCollection.ContainsKey(myinfo.EmailAddr.ToString()))
                                {
                                    // Distinct column 8 values for this group. Each one becomes
                                    // its own output row.
                                    var Total = from DataRow in dataTable.AsEnumerable()
                                                where DataRow[0].ToString() == myinfo.Mailboxname && DataRow[1].ToString() == myinfo.EmailAddr && DataRow[2].ToString() == myinfo.Folpath && DataRow[4].ToString() == myinfo.Folname && DataRow[5].ToString() == myinfo.Ftype
                                                select new { RecDate = DataRow[8].ToString() };

                                    if (Total.Distinct().ToList().Count > 0)
                                    {
                                        foreach (var myinfo_S in Total.Distinct())
                                        {
                                            int count = 0;
                                            // Example: a group whose column 8 values are "A", "A"
                                            // and "B" yields two rows, "A" with count 2 and "B"
                                            // with count 1.
                                            count = dataTable.Rows.Cast<DataRow>().Where(r => r.ItemArray[0].ToString() == myinfo.Mailboxname && r.ItemArray[1].ToString() == myinfo.EmailAddr && r.ItemArray[2].ToString() == myinfo.Folpath && r.ItemArray[4].ToString() == myinfo.Folname && r.ItemArray[5].ToString() == myinfo.Ftype && r.ItemArray[8].ToString() == myinfo_S.RecDate).Count();
                                            DataRow row = BindGrid.NewRow();
                                            row["Mailbox Name"] = myinfo.Mailboxname;
                                            row["Email Address"] = myinfo.EmailAddr;
                                            row["Folder Path"] = myinfo.Folpath;
                                            row["Folder Name"] = myinfo.Folname;
                                            row["Type"] = myinfo.Ftype;
                                            row["Date"] = myinfo_S.RecDate;
                                            row["Total Mail Count"] = count;
                                            BindGrid.Rows.Add(row);
                                        }
                                    }
                                }
                                #endregion
                            }
                        }
                        #endregion
                    }
                    else if (Valuestore.strAnalyticsTimeValue.ToLower() == "week")
                    {
                        #region Week
                        // Same Saturday-ending week walk as the first report, but the timestamps
                        // come from column 8.
                        BindGrid.Columns.Add("Date", typeof(string));
                        BindGrid.Columns.Add("Total Mail Count", typeof(int));

                        if (FolAsso_F.Distinct().ToList().Count > 0)
                        {
                            // Placeholders only. Without "to" in the date setting, no weekly rows
                            // are produced.
                            DateTime dtStart = System.DateTime.Now, dtEnd = System.DateTime.Now;
                            if (Valuestore.strAnalyticsDateValue.Contains("to"))
                            {
                                string[] strActualDateRange = Valuestore.strAnalyticsDateValue.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                                dtStart = DateTime.Parse(strActualDateRange[0], CultureInfo.InvariantCulture);
                                dtEnd = DateTime.Parse(strActualDateRange[1], CultureInfo.InvariantCulture);
                                if (dtEnd.TimeOfDay == TimeSpan.Zero)
                                    dtEnd = dtEnd.AddHours(23).AddMinutes(59).AddSeconds(59);
                                var FromDt_DayOfWeek = DayOfWeek.Saturday;
                                var FromDt_timeofday = dtStart;

                                // This distinct source holds only key fields, so each group is
                                // visited once and needs no duplicate-row check.
                                foreach (var myinfo in FolAsso_F.Distinct())
                                {
                                    #region Particular Email address.
                                    if (Valuestore.RecipientCollection.ContainsKey(myinfo.EmailAddr.ToString()))
                                    {
                                        // Resets the walk for each group so that every group gets
                                        // the full set of buckets from the range start.
                                        FromDt_DayOfWeek = DayOfWeek.Saturday;
                                        dtStart = DateTime.Parse(strActualDateRange[0], CultureInfo.InvariantCulture);
                                        FromDt_timeofday = dtStart;
                                        while (dtStart < dtEnd)
                                        {
                                            while (dtStart.DayOfWeek != FromDt_DayOfWeek)
                                            {
                                                dtStart = dtStart.AddDays(1);
                                            }
                                            DateTime dtStartDateValue = FromDt_timeofday;
                                            DateTime dtEndDate = dtStart.AddHours(23).AddMinutes(59).AddSeconds(59);
                                            if (dtEndDate >= dtEnd)
                                            {
                                                dtEndDate = dtEnd;
                                            }

                                            int count = 0;
                                            // Converts column 8 of every scanned row. Any row that
                                            // fails conversion, even one in another group, throws
                                            // and ends the build.
                                            count = dataTable.Rows.Cast<DataRow>().Where(r => r.ItemArray[0].ToString() == myinfo.Mailboxname && r.ItemArray[1].ToString() == myinfo.EmailAddr && r.ItemArray[2].ToString() == myinfo.Folpath && r.ItemArray[4].ToString() == myinfo.Folname && r.ItemArray[5].ToString() == myinfo.Ftype && Convert.ToDateTime(r.ItemArray[8]) >= dtStartDateValue && Convert.ToDateTime(r.ItemArray[8]) <= dtEndDate).Count();
                                            DataRow row = BindGrid.NewRow();
                                            row["Mailbox Name"] = myinfo.Mailboxname;
                                            row["Email Address"] = myinfo.EmailAddr;
                                            row["Folder Path"] = myinfo.Folpath;
                                            row["Folder Name"] = myinfo.Folname;
                                            row["Type"] = myinfo.Ftype;
                                            string DateRange = string.Format("{0}  To  {1}", dtStartDateValue.Date.ToString("dd-MMM-yy"), dtEndDate.Date.ToString("dd-MMM-yy"));
                                            row["Date"] = DateRange;
                                            row["Total Mail Count"] = count;
                                            // Added without a duplicate check, since each group
                                            // and bucket pair occurs only once here.
                                            BindGrid.Rows.Add(row);

                                            // The next bucket starts one second after this one's
                                            // end, so consecutive buckets neither overlap nor
                                            // leave a gap.
                                            dtStart = dtEndDate.AddSeconds(1);
                                            FromDt_timeofday = dtStart;
                                        }
                                    }
                                    #endregion
                                }
                            }
                        }
                        #endregion
                    }
                    else
                    {
                        // With no recognised time mode, each group gets just its total row count.
                        BindGrid.Columns.Add("Total Mail Count", typeof(int));

                        if (FolAsso_F.Distinct().ToList().Count > 0)
                        {
                            foreach (var myinfo in FolAsso_F.Distinct())
                            {
                                #region Particular Email address.
                                if (Valuestore.RecipientCollection.ContainsKey(myinfo.EmailAddr.ToString()))
                                {
                                    int count = 0;
                                    // Counts every input row that matches all five key columns.
                                    count = dataTable.Rows.Cast<DataRow>().Where(r => r.ItemArray[0].ToString() == myinfo.Mailboxname && r.ItemArray[1].ToString() == myinfo.EmailAddr && r.ItemArray[2].ToString() == myinfo.Folpath && r.ItemArray[4].ToString() == myinfo.Folname && r.ItemArray[5].ToString() == myinfo.Ftype).Count();
                                    DataRow row = BindGrid.NewRow();
                                    row["Mailbox Name"] = myinfo.Mailboxname;
                                    row["Email Address"] = myinfo.EmailAddr;
                                    row["Folder Path"] = myinfo.Folpath;
                                    row["Folder Name"] = myinfo.Folname;
                                    row["Type"] = myinfo.Ftype;
                                    row["Total Mail Count"] = count;
                                    BindGrid.Rows.Add(row);
                                }
                                #endregion
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, under the name
                // "GetGridViewDatasFromDataTable". No exception reaches the caller, so a failure
                // looks like a short or empty table.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmOutputDisplay", "GetGridViewDatasFromDataTable", ex.Message);                
            }
            // Returned on both the success path and the failure path. On failure the table may
            // have columns but only some of its rows.
            return BindGrid;
        }
    }
}

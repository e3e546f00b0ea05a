/*
 * Turns a flat table of mail rows into the summary table shown in the Teams output grid. The
 * layout is chosen from the report id and the analytics time mode held in Valuestore. The
 * conversation report copies its precomputed counts across unchanged. The other reports group rows
 * by mailbox, address and folder, adding Type outside the mail-hours report, and keep a group only
 * when RecipientCollection has its address. Those groups are counted per hour of day, per weekday,
 * per calendar day, per Saturday-ending week, or in total; the mail-hours detail mode instead
 * copies one row per distinct mail. Every count rescans the whole input table, and any exception
 * is logged and ends the work, returning the table as far as it was built.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Forms;
using Pelvera.Office.Application.Logging;
using System.Data.SqlClient;
using System.Globalization;
using Pelvera.Office.Application;
using MailSuite.Support;
using System.Windows;
using Pelvera.Office.Application.WindowsManagement;
using System.Management.Automation.Runspaces;
using System.Management.Automation;
using Microsoft.Graph;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Management.Automation.Host;
using System.Security;

namespace IxneVio.Teams
{
    public partial class FrmTeamsOutputDisplay : Form
    {

        /// <summary>
        /// Reads ReportId and strAnalyticsTimeValue from Valuestore, strAnalyticsDateValue in week
        /// mode and RecipientCollection in the filtered branches, so these must be set before the
        /// call. The input is only read, never changed, and must carry the columns the chosen
        /// branch reads: Received Time for the mail-hours report, Type and Received Date for the
        /// other reports. The mode is lowercased before comparing, so "Hour Of Day" and "hour of
        /// day" pick the same layout. A null mode throws inside the try and is logged.
        /// </summary>
        private DataTable GetGridViewDatasFromDataTable(DataTable datatable)
        {
            // Created before the try so the catch path still returns a table: empty, or holding
            // whatever columns and rows were added before a failure.
            DataTable gridViewDt = new DataTable();
            try
            {

                // Mail-hours report: groups are keyed by mailbox name, address, folder path and
                // folder name, and time values come from the Received Time column.
                if (MailSuite.Support.Valuestore.ReportId == "Mails_ON_Nw_Hours")
                {
                    // Distinct on an anonymous type compares every property by value, so this
                    // yields one entry per mailbox, address, path and name combination, however
                    // many mails share it. The query is lazy and is evaluated again at each ToList
                    // and foreach below.
                    var folderwisemails = datatable.AsEnumerable().Select(names =>
                                       new
                                       {
                                           MailBoxName = names.Field<string>("Mailbox Name"),
                                           EmailAddr = names.Field<string>("Email Address"),
                                           FolderPath = names.Field<string>("Folder Path"),
                                           FolderName = names.Field<string>("Folder Name"),
                                       }).Distinct();

                    // This thirteen-column schema is the detail layout; each named time mode below
                    // clears it and builds its own, so it survives only into the final else branch
                    // of this report.
                    gridViewDt.Columns.Add("Mailbox Name", typeof(string));
                    gridViewDt.Columns.Add("Email Address", typeof(string));
                    gridViewDt.Columns.Add("Folder Path", typeof(string));
                    gridViewDt.Columns.Add("Folder Name", typeof(string));
                    gridViewDt.Columns.Add("Sent Time", typeof(System.DateTime));
                    gridViewDt.Columns.Add("Received Time", typeof(System.DateTime));
                    gridViewDt.Columns.Add("Created Time", typeof(System.DateTime));
                    gridViewDt.Columns.Add("Modified Time", typeof(System.DateTime));
                    gridViewDt.Columns.Add("From", typeof(string));
                    gridViewDt.Columns.Add("To", typeof(string));
                    gridViewDt.Columns.Add("Cc", typeof(string));
                    gridViewDt.Columns.Add("Subject", typeof(string));
                    gridViewDt.Columns.Add("Attachments", typeof(string));
                    // Only these four lowercased mode names get their own layout; any other value,
                    // including an empty one, falls to the detail branch.
                    if (MailSuite.Support.Valuestore.strAnalyticsTimeValue.ToLower() == "hour of day")
                    {
                        gridViewDt.Columns.Clear();
                        gridViewDt.Columns.Add("Mailbox Name", typeof(string));
                        gridViewDt.Columns.Add("Email Address", typeof(string));
                        gridViewDt.Columns.Add("Folder Path", typeof(string));
                        gridViewDt.Columns.Add("Folder Name", typeof(string));

                        // Adds 24 bucket columns labelled without zero padding: i = 9 gives "9:00
                        // to 9:59" and i = 23 gives "23:00 to 23:59". The fill loop below rebuilds
                        // the same label to index the row, so both string forms must stay
                        // identical or the row lookup throws.
                        for (int i = 0; i <= 23; i++)
                        {
                            gridViewDt.Columns.Add(i + ":" + "00" + " to " + i + ":" + "59", typeof(System.Double));
                        }

                        gridViewDt.Columns.Add("Total Mail Count", typeof(System.Int32));

                        // An empty group list leaves a table with columns and no rows.
                        if (folderwisemails.ToList().Count > 0)
                        {
                            foreach (var Mail in folderwisemails)
                            {
                                // Only groups whose address has an entry in RecipientCollection
                                // get a row. A null address makes ToString throw, which ends the
                                // whole method through the catch.
                                if (MailSuite.Support.Valuestore.RecipientCollection.ContainsKey(Mail.EmailAddr.ToString()))
                                {
                                    DataRow row = gridViewDt.NewRow();
                                    row["Mailbox Name"] = Mail.MailBoxName;
                                    row["Email Address"] = Mail.EmailAddr;
                                    row["Folder Path"] = Mail.FolderPath;
                                    row["Folder Name"] = Mail.FolderName;
                                    int count = 0;
                                    // j runs 0 to 23, the full range of DateTime.Hour, so each
                                    // counted mail lands in exactly one bucket and the buckets sum
                                    // to the group's row count.
                                    for (int j = 0; j <= 23; j++)
                                    {
                                        int countValue = 0;
                                        // Rescans every input row for each hour, matching the four
                                        // group fields and the hour of Received Time; a mail
                                        // received at 14:05 counts in the "14:00 to 14:59" bucket.
                                        // Convert.ToDateTime throws on a value it cannot convert,
                                        // which aborts through the catch.
                                        countValue = (from DataRow dr in datatable.Rows where (dr["Mailbox Name"].ToString() == Mail.MailBoxName) && dr["Email Address"].ToString() == Mail.EmailAddr && dr["Folder Path"].ToString() == Mail.FolderPath && dr["Folder Name"].ToString() == Mail.FolderName && Convert.ToDateTime(dr["Received Time"]).Hour == j select dr).Count();
                                        row[j + ":" + "00" + " to " + j + ":" + "59"] = countValue;
                                        count += countValue;

                                    }
                                    // The running total is the sum of the 24 buckets.
                                    row["Total Mail Count"] = count;
                                    gridViewDt.Rows.Add(row);
                                }
                            }
                        }
                    }
                    else if (MailSuite.Support.Valuestore.strAnalyticsTimeValue.ToLower() == "day of week")
                    {
                        // Replaces the detail schema with the weekday layout.
                        gridViewDt.Columns.Clear();

                        gridViewDt.Columns.Add("Mailbox Name", typeof(string));
                        gridViewDt.Columns.Add("Email Address", typeof(string));
                        gridViewDt.Columns.Add("Folder Path", typeof(string));
                        gridViewDt.Columns.Add("Folder Name", typeof(string));

                        // Spelled exactly as the DayOfWeek enum names, because the count below
                        // compares DayOfWeek.ToString() against these strings. The
                        // Sunday-to-Saturday order matches the enum and sets the column order.
                        string[] weekDayName =  {"Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday"};
                        
                        foreach (string day in weekDayName)
                        {
                            gridViewDt.Columns.Add(day, typeof(System.Int32));
                        }

                        gridViewDt.Columns.Add("Total Mail Count", typeof(System.Int32));

                        if (folderwisemails.ToList().Count > 0)
                        {
                            foreach (var Mail in folderwisemails)
                            {
                                if (MailSuite.Support.Valuestore.RecipientCollection.ContainsKey(Mail.EmailAddr.ToString()))
                                {
                                    DataRow row = gridViewDt.NewRow();
                                    row["Mailbox Name"] = Mail.MailBoxName;
                                    row["Email Address"] = Mail.EmailAddr;
                                    row["Folder Path"] = Mail.FolderPath;
                                    row["Folder Name"] = Mail.FolderName;
                                    int count = 0;
                                    foreach (string day in weekDayName)
                                    {
                                        int countValue = 0;
                                        // Counts group rows whose Received Time falls on this
                                        // weekday. A mail received on any Tuesday adds one to the
                                        // Tuesday column, whatever week it is in.
                                        countValue = (from DataRow dr in datatable.Rows where (dr["Mailbox Name"].ToString() == Mail.MailBoxName) && dr["Email Address"].ToString() == Mail.EmailAddr && dr["Folder Path"].ToString() == Mail.FolderPath && dr["Folder Name"].ToString() == Mail.FolderName && Convert.ToDateTime(dr["Received Time"]).DayOfWeek.ToString() == day select dr).Count();
                                        row[day] = countValue;
                                        count += countValue;

                                    }
                                    row["Total Mail Count"] = count;
                                    gridViewDt.Rows.Add(row);
                                }
                            }
                        }
                    }
                    else if (MailSuite.Support.Valuestore.strAnalyticsTimeValue.ToLower() == "day")
                    {
                        // Day layout: one row per group and calendar day, with the day stored as a
                        // short-date string.
                        gridViewDt.Columns.Clear();

                        gridViewDt.Columns.Add("Mailbox Name", typeof(string));
                        gridViewDt.Columns.Add("Email Address", typeof(string));
                        gridViewDt.Columns.Add("Folder Path", typeof(string));
                        gridViewDt.Columns.Add("Folder Name", typeof(string));
                        // Here Received Time is a string column holding the short date, not a
                        // DateTime.
                        gridViewDt.Columns.Add("Received Time", typeof(string));
                        gridViewDt.Columns.Add("Total Mail Count", typeof(System.Int32));
                        // Adding the short date of Received Time to the key makes each entry a
                        // group-day pair; a folder with mails on two days gives two entries.
                        // Field<DateTime> throws on a null Received Time, ending the method via
                        // the catch.
                        var emailaddresses = datatable.AsEnumerable().Select(names =>
                                      new
                                      {
                                          MailboxName = names.Field<string>("Mailbox Name"),
                                          EmailAddr = names.Field<string>("Email Address"),
                                          FolderPath = names.Field<string>("Folder Path"),
                                          FolderName = names.Field<string>("Folder Name"),
                                          ReceviedTime = names.Field<DateTime>("Received Time").ToShortDateString(),
                                      }).Distinct();
                        // Materialises the query only to test for emptiness; the foreach evaluates
                        // it again.
                        if (emailaddresses.ToList().Count > 0)
                        {
                            foreach (var Mail in emailaddresses)
                            {
                                if (MailSuite.Support.Valuestore.RecipientCollection.ContainsKey(Mail.EmailAddr.ToString()))
                                {
                                    int count = 0;
                                    // Lists every distinct short date of this entry's group, not
                                    // just the entry's own date.
                                    var dates = datatable.AsEnumerable().Where(names => names.Field<String>("Mailbox Name") == Mail.MailboxName.ToString() && names.Field<String>("Email Address") == Mail.EmailAddr.ToString() && names.Field<String>("Folder Path") == Mail.FolderPath.ToString() && names.Field<String>("Folder Name") == Mail.FolderName.ToString()).Select(item => new
                                    {
                                        ReceivedDate = item.Field<DateTime>("Received Time").ToShortDateString(),
                                    }).Distinct();
                                    if (dates.ToList().Count > 0)
                                    {
                                        foreach (var Date in dates)
                                        {
                                            // Counts the group's rows on this date by comparing
                                            // short-date strings. ToShortDateString follows the
                                            // current culture, and both sides format the same way,
                                            // so the comparison holds within one run.
                                            count = (from DataRow dr in datatable.Rows where (dr["Mailbox Name"].ToString() == Mail.MailboxName && dr["Email Address"].ToString() == Mail.EmailAddr && dr["Folder Path"].ToString() == Mail.FolderPath && dr["Folder Name"].ToString() == Mail.FolderName && ((DateTime)dr["Received Time"]).ToShortDateString() == Date.ReceivedDate) select dr).Count();
                                            DataRow row = gridViewDt.NewRow();
                                            row["Mailbox Name"] = Mail.MailboxName;
                                            row["Email Address"] = Mail.EmailAddr;
                                            row["Folder Path"] = Mail.FolderPath;
                                            row["Folder Name"] = Mail.FolderName;
                                            // The label comes from the entry's own short date,
                                            // which the check below requires to equal the date
                                            // just counted.
                                            row["Received Time"] = Mail.ReceviedTime;
                                            row["Total Mail Count"] = count;
                                            // Keeps only the date that matches this entry's own
                                            // day, so each group-day pair is added once even
                                            // though the inner loop visits all of the group's
                                            // dates. With the two-day folder above, each of the
                                            // two entries walks both dates and adds one row,
                                            // giving two rows in all.
                                            if (Mail.ReceviedTime == Date.ReceivedDate)
                                            {
                                                gridViewDt.Rows.Add(row);
                                            }
                                        }
                                    }
                                }

                            }
                        }

                    }
                    else if (MailSuite.Support.Valuestore.strAnalyticsTimeValue.ToLower() == "week")
                    {
                        // Week layout: one row per group and per week slice of the chosen date
                        // range, labelled in the Date column.
                        gridViewDt.Columns.Clear();

                        gridViewDt.Columns.Add("Mailbox Name", typeof(string));
                        gridViewDt.Columns.Add("Email Address", typeof(string));
                        gridViewDt.Columns.Add("Folder Path", typeof(string));
                        gridViewDt.Columns.Add("Folder Name", typeof(string));
                        // Date holds a text range label, not a DateTime.
                        gridViewDt.Columns.Add("Date", typeof(string));
                        gridViewDt.Columns.Add("Total Mail Count", typeof(System.Int32));
                        // The key holds the full Received Time, so a group appears once per
                        // distinct timestamp. The duplicate check before Rows.Add collapses the
                        // repeats.
                        var allmails = datatable.AsEnumerable().Select(names =>
                               new
                               {
                                   MailboxName = names.Field<string>("Mailbox Name"),
                                   EmailAddr = names.Field<string>("Email Address"),
                                   FolderPath = names.Field<string>("Folder Path"),
                                   FolderName = names.Field<string>("Folder Name"),
                                   ReceviedTime = names.Field<DateTime>("Received Time"),
                               }).Distinct();
                        if (allmails.ToList().Count > 0)
                        {
                            // Rows are produced only when strAnalyticsDateValue holds a range
                            // containing "to"; otherwise the table keeps its columns and has no
                            // rows.
                            DateTime fromDateValue = DateTime.Now;
                            DateTime todateValue = DateTime.Now;
                            if (MailSuite.Support.Valuestore.strAnalyticsDateValue.Contains("to"))
                            {
                                string[] dateString;
                                // Splits on the literal "to" and drops empty pieces. Fewer than
                                // two pieces, or a piece the parse below rejects, throws and is
                                // logged by the catch.
                                dateString = MailSuite.Support.Valuestore.strAnalyticsDateValue.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries); ;
                                fromDateValue = DateTime.Parse(dateString[0], CultureInfo.InvariantCulture);
                                todateValue = DateTime.Parse(dateString[1], CultureInfo.InvariantCulture);
                                // Each week slice ends on a Saturday.
                                System.DayOfWeek day = System.DayOfWeek.Saturday;
                                DateTime dtStartDateValue = fromDateValue;
                                foreach (var Mail in allmails)
                                {
                                    if (MailSuite.Support.Valuestore.RecipientCollection.ContainsKey(Mail.EmailAddr.ToString()))
                                    {

                                        // The range start is re-parsed for every group because the
                                        // week loop consumes fromDateValue; without the reset,
                                        // only the first qualifying group would get rows.
                                        fromDateValue = DateTime.Parse(dateString[0], CultureInfo.InvariantCulture);
                                        dtStartDateValue = fromDateValue;
                                        // Walks the range in slices until the start reaches the
                                        // range end. A range whose start is not before its end
                                        // gives the group no rows.
                                        while (fromDateValue < todateValue)
                                        {
                                            // Empty-bodied loop that moves fromDateValue forward a
                                            // day at a time until it lands on a Saturday, leaving
                                            // it unchanged if it already is one. The time of day
                                            // is kept.
                                            for (; fromDateValue.DayOfWeek != day; fromDateValue = fromDateValue.AddDays(1)) ;
                                            // The slice end is that Saturday plus 23:59:59, which
                                            // is the last second of Saturday when the start was at
                                            // midnight. It is then clamped to the range end.
                                            // Example: a range starting on a Wednesday at midnight
                                            // gives a first slice from Wednesday to Saturday
                                            // 23:59:59.
                                            DateTime dtEndDate = fromDateValue.AddHours(23).AddMinutes(59).AddSeconds(59);
                                            if (dtEndDate >= todateValue)
                                                dtEndDate = todateValue;
                                            // Counts the group's rows whose received date, taken
                                            // at midnight, lies between slice start and end
                                            // inclusive. Because the date is truncated, a mail
                                            // late on the range's last day still counts when the
                                            // range end is that day's midnight.
                                            int count = (from DataRow dr in datatable.Rows where (dr["Mailbox Name"].ToString() == Mail.MailboxName && dr["Email Address"].ToString() == Mail.EmailAddr && dr["Folder Path"].ToString() == Mail.FolderPath && dr["Folder Name"].ToString() == Mail.FolderName && Convert.ToDateTime(Convert.ToDateTime(dr["Received Time"]).Date) >= dtStartDateValue && Convert.ToDateTime(Convert.ToDateTime(dr["Received Time"]).Date) <= dtEndDate) select dr).Count();
                                            DataRow row = gridViewDt.NewRow();
                                            row["Mailbox Name"] = Mail.MailboxName;
                                            row["Email Address"] = Mail.EmailAddr;
                                            row["Folder Path"] = Mail.FolderPath;
                                            row["Folder Name"] = Mail.FolderName;
                                            // Formats both ends as two-digit day, abbreviated
                                            // month and two-digit year, joined by "To" with two
                                            // spaces on each side; the month abbreviation follows
                                            // the current culture.
                                            string DateRange = string.Format("{0}" + "  To  {1}", dtStartDateValue.Date.ToString("dd-MMM-yy"), dtEndDate.Date.ToString("dd-MMM-yy"));
                                            row["Date"] = DateRange;
                                            row["Total Mail Count"] = count;
                                            // Skips the row when one with the same group fields
                                            // and date label already exists. This is how a group's
                                            // repeated per-timestamp entries collapse to one set
                                            // of week rows.
                                            if (!gridViewDt.AsEnumerable().Any(t => Convert.ToString(t["Mailbox Name"]) == Convert.ToString(Mail.MailboxName) && Convert.ToString(t["Email Address"]) == Convert.ToString(Mail.EmailAddr) && Convert.ToString(t["Folder Path"]) == Convert.ToString(Mail.FolderPath) && Convert.ToString(t["Folder Name"]) == Convert.ToString(Mail.FolderName) && Convert.ToString(t["Date"]) == Convert.ToString(DateRange)))
                                                gridViewDt.Rows.Add(row);
                                            // The next slice starts one second after the end, so
                                            // Sunday 00:00:00 follows a full week. After a clamped
                                            // slice this passes the range end and stops the loop.
                                            fromDateValue = dtEndDate.AddSeconds(1);
                                            dtStartDateValue = fromDateValue;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Detail mode: one row per distinct mail, keyed on all thirteen fields, so
                        // exact duplicate input rows show once. Every time field is read with
                        // Field<DateTime>, which throws on a null.
                        var allmails = datatable.AsEnumerable().Select(names =>
                              new
                              {
                                  MailboxName = names.Field<string>("Mailbox Name"),
                                  EmailAddr = names.Field<string>("Email Address"),
                                  FolderPath = names.Field<string>("Folder Path"),
                                  FolderName = names.Field<string>("Folder Name"),
                                  SentTime = names.Field<DateTime>("Sent Time"),
                                  ReceviedTime = names.Field<DateTime>("Received Time"),
                                  CreatedTime = names.Field<DateTime>("Created Time"),
                                  ModifiedTime = names.Field<DateTime>("Modified Time"),
                                  From = names.Field<string>("From"),
                                  To = names.Field<string>("To"),
                                  Cc = names.Field<string>("Cc"),
                                  Subject = names.Field<string>("Subject"),
                                  Attachments = names.Field<string>("Attachments"),
                              }).Distinct();
                        // An empty result leaves the thirteen detail columns with no rows.
                        if (allmails.ToList().Count > 0)
                        {
                            foreach (var Mail in allmails)
                            {
                                if (MailSuite.Support.Valuestore.RecipientCollection.ContainsKey(Mail.EmailAddr.ToString()))
                                {
                                    int count = (from DataRow dr in datatable.Rows where (dr["Mailbox Name"].ToString() == Mail.MailboxName && dr["Email Address"].ToString() == Mail.EmailAddr && dr["Folder Path"].ToString() == Mail.FolderPath && dr["Folder Name"].ToString() == Mail.FolderName && ((DateTime)dr["Sent Time"]) == Mail.SentTime && ((DateTime)dr["Received Time"]) == Mail.ReceviedTime && ((DateTime)dr["Created Time"]) == Mail.CreatedTime && ((DateTime)dr["Modified Time"]) == Mail.ModifiedTime && dr["From"].ToString() == Mail.From && dr["To"].ToString() == Mail.To && dr["Cc"].ToString() == Mail.Cc && dr["Subject"].ToString() == Mail.Subject && dr["Attachments"].ToString() == Mail.Attachments) select dr).Count();
                                    DataRow row = gridViewDt.NewRow();
                                    row["Mailbox Name"] = Mail.MailboxName;
                                    row["Email Address"] = Mail.EmailAddr;
                                    row["Folder Path"] = Mail.FolderPath;
                                    row["Folder Name"] = Mail.FolderName;
                                    row["Sent Time"] = Mail.SentTime;
                                    row["Created Time"] = Mail.CreatedTime;
                                    row["Modified Time"] = Mail.ModifiedTime;
                                    row["Received Time"] = Mail.ReceviedTime;
                                    row["From"] = Mail.From;
                                    row["To"] = Mail.To;
                                    row["Cc"] = Mail.Cc;
                                    row["Subject"] = Mail.Subject;
                                    row["Attachments"] = Mail.Attachments;
                                    gridViewDt.Rows.Add(row);
                                }
                            }
                        }
                    }
                }
                else if (MailSuite.Support.Valuestore.ReportId == "Conversation_Reports")
                {
                    // Conversation report: the input already holds the counts, so rows are copied
                    // rather than counted, and no RecipientCollection filter applies.
                    // Field<string> requires each of these columns to hold strings or nulls.
                    var folderwisemails = datatable.AsEnumerable().Select(names =>
                                       new
                                       {
                                           MailBoxName = names.Field<string>("Mailbox Name"),
                                           EmailAddr = names.Field<string>("Email Address"),
                                           Mails = names.Field<string>("Number of Mails Received"),
                                           MailsWithResponse = names.Field<string>("Number of Mails with Responses"),
                                           MailsWithoutResponse = names.Field<string>("Number of Automatic Replies"),
                                           MailsWithoutActualResponse = names.Field<string>("Actual Mails without Responses"),
                                           MailsWithNoResponse = names.Field<string>("Total Number of Mails without Responses"),
                                           MailsWithinResponseTime = names.Field<string>("Number of Mails within the Response Time limit"),
                                           MailsNotWithinResponseTime = names.Field<string>("Number of Mails exceeding the Response Time limit")
                                       }).Distinct();

                    // Columns added without a type default to string. This order, with the
                    // no-response total third, sets the grid's column order independently of the
                    // key above.
                    gridViewDt.Columns.Add("Mailbox Name");
                    gridViewDt.Columns.Add("Email Address");
                    gridViewDt.Columns.Add("Number of Mails Received");
                    gridViewDt.Columns.Add("Number of Mails with Responses");
                    gridViewDt.Columns.Add("Total Number of Mails without Responses");
                    gridViewDt.Columns.Add("Number of Automatic Replies");
                    gridViewDt.Columns.Add("Actual Mails without Responses");
                    gridViewDt.Columns.Add("Number of Mails within the Response Time limit");
                    gridViewDt.Columns.Add("Number of Mails exceeding the Response Time limit");
                    if (folderwisemails.ToList().Count > 0)
                    {
                        foreach (var Mail in folderwisemails)
                        {
                            // Each distinct combination of all nine values becomes one row, so
                            // identical input rows show once.
                            DataRow row = gridViewDt.NewRow();
                            row["Mailbox Name"] = Mail.MailBoxName;
                            row["Email Address"] = Mail.EmailAddr;
                            row["Number of Mails Received"] = Mail.Mails;
                            row["Number of Mails with Responses"] = Mail.MailsWithResponse;
                            row["Number of Automatic Replies"] = Mail.MailsWithoutResponse;
                            row["Actual Mails without Responses"] = Mail.MailsWithoutActualResponse;
                            row["Total Number of Mails without Responses"] = Mail.MailsWithNoResponse;
                            row["Number of Mails within the Response Time limit"] = Mail.MailsWithinResponseTime;
                            row["Number of Mails exceeding the Response Time limit"] = Mail.MailsNotWithinResponseTime;
                            gridViewDt.Rows.Add(row);

                        }
                    }
                }
                else
                {
                    // Other reports: groups also carry Type, and time values come from the
                    // Received Date column instead of Received Time. Unlike the mail-hours branch,
                    // the five base columns stay, and each mode appends its own columns after
                    // them.
                    var allmails = datatable.AsEnumerable().Select(names =>
                                                  new
                                                  {
                                                      MailBoxName = names.Field<string>("Mailbox Name"),
                                                      EmailAddr = names.Field<string>("Email Address"),
                                                      FolderPath = names.Field<string>("Folder Path"),
                                                      FolderName = names.Field<string>("Folder Name"),
                                                      FType = names.Field<string>("Type"),
                                                  }).Distinct();
                    gridViewDt.Columns.Add("Mailbox Name", typeof(string));
                    gridViewDt.Columns.Add("Email Address", typeof(string));
                    gridViewDt.Columns.Add("Folder Path", typeof(string));
                    gridViewDt.Columns.Add("Folder Name", typeof(string));
                    gridViewDt.Columns.Add("Type", typeof(string));
                    // Same four mode names as the mail-hours report; an unmatched value falls to
                    // the total-only layout at the end.
                    if (MailSuite.Support.Valuestore.strAnalyticsTimeValue.ToLower() == "hour of day")
                    {
                        // Same unpadded hour labels as the mail-hours branch; the fill loop
                        // rebuilds them to index the row.
                        for (int i = 0; i <= 23; i++)
                        {
                            gridViewDt.Columns.Add(i + ":" + "00" + " to " + i + ":" + "59", typeof(System.Double));
                        }

                        gridViewDt.Columns.Add("Total Mail Count", typeof(System.Int32));

                        if (allmails.ToList().Count > 0)
                        {
                            foreach (var Mail in allmails)
                            {
                                // Rows are kept only for addresses present in RecipientCollection.
                                if (MailSuite.Support.Valuestore.RecipientCollection.ContainsKey(Mail.EmailAddr.ToString()))
                                {
                                    DataRow row = gridViewDt.NewRow();
                                    row["Mailbox Name"] = Mail.MailBoxName;
                                    row["Email Address"] = Mail.EmailAddr;
                                    row["Folder Path"] = Mail.FolderPath;
                                    row["Folder Name"] = Mail.FolderName;
                                    row["Type"] = Mail.FType;
                                    int count = 0;
                                    for (int j = 0; j <= 23; j++)
                                    {
                                        int countValue = 0;
                                        // Same hourly count as the mail-hours branch, with Type as
                                        // a fifth match field and Received Date as the time
                                        // source.
                                        countValue = (from DataRow dr in datatable.Rows where (dr["Mailbox Name"].ToString() == Mail.MailBoxName) && dr["Email Address"].ToString() == Mail.EmailAddr && dr["Folder Path"].ToString() == Mail.FolderPath && dr["Folder Name"].ToString() == Mail.FolderName && dr["Type"].ToString() == Mail.FType && Convert.ToDateTime(dr["Received Date"]).Hour == j select dr).Count();
                                        row[j + ":" + "00" + " to " + j + ":" + "59"] = countValue;
                                        count += countValue;

                                    }
                                    row["Total Mail Count"] = count;
                                    gridViewDt.Rows.Add(row);
                                }
                            }
                        }
                    }
                    else if (MailSuite.Support.Valuestore.strAnalyticsTimeValue.ToLower() == "day of week")
                    {
                        // Must match the DayOfWeek names, as in the mail-hours branch.
                        string[] weekDayName = { "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" };
                        foreach (string day in weekDayName)
                        {
                            gridViewDt.Columns.Add(day, typeof(System.Int32));
                        }

                        gridViewDt.Columns.Add("Total Mail Count", typeof(System.Int32));

                        if (allmails.ToList().Count > 0)
                        {
                            foreach (var Mail in allmails)
                            {
                                if (MailSuite.Support.Valuestore.RecipientCollection.ContainsKey(Mail.EmailAddr.ToString()))
                                {
                                    DataRow row = gridViewDt.NewRow();
                                    row["Mailbox Name"] = Mail.MailBoxName;
                                    row["Email Address"] = Mail.EmailAddr;
                                    row["Folder Path"] = Mail.FolderPath;
                                    row["Folder Name"] = Mail.FolderName;
                                    row["Type"] = Mail.FType;
                                    int count = 0;
                                    foreach (string day in weekDayName)
                                    {
                                        int countValue = 0;
                                        // A row counts toward the weekday of its Received Date.
                                        countValue = (from DataRow dr in datatable.Rows where dr["Mailbox Name"].ToString() == Mail.MailBoxName && dr["Email Address"].ToString() == Mail.EmailAddr && dr["Folder Path"].ToString() == Mail.FolderPath && dr["Folder Name"].ToString() == Mail.FolderName && dr["Type"].ToString() == Mail.FType && Convert.ToDateTime(dr["Received Date"]).DayOfWeek.ToString() == day select dr).Count();
                                        row[day] = countValue;
                                        count += countValue;

                                    }
                                    row["Total Mail Count"] = count;
                                    gridViewDt.Rows.Add(row);
                                }
                            }
                        }

                    }
                    else if (MailSuite.Support.Valuestore.strAnalyticsTimeValue.ToLower() == "day")
                    {
                        // The day layout uses a separate string Date column rather than reusing
                        // Received Time.
                        gridViewDt.Columns.Add("Date", typeof(string));
                        gridViewDt.Columns.Add("Total Mail Count", typeof(System.Int32));
                        if (allmails.ToList().Count > 0)
                        {
                            foreach (var Mail in allmails)
                            {
                                if (MailSuite.Support.Valuestore.RecipientCollection.ContainsKey(Mail.EmailAddr.ToString()))
                                {

                                    // allmails has no date in its key, so each group is visited
                                    // once. This list then drives one row per distinct short date,
                                    // so no own-date check is needed as in the mail-hours day
                                    // mode.
                                    var dates = datatable.AsEnumerable().Where(item => item.Field<String>("Mailbox Name") == Mail.MailBoxName.ToString() && item.Field<String>("Email Address") == Mail.EmailAddr.ToString() && item.Field<String>("Folder Path") == Mail.FolderPath.ToString() && item.Field<String>("Folder Name") == Mail.FolderName.ToString() && item.Field<String>("Type") == Mail.FType.ToString()).Select(item => new
                                    {
                                        ReceivedDate = item.Field<DateTime>("Received Date").ToShortDateString(),
                                    }).Distinct();
                                    if (dates.ToList().Count > 0)
                                    {
                                        foreach (var Date in dates)
                                        {
                                            // Short-date string compare, consistent under the
                                            // current culture because both sides format the same
                                            // way.
                                            int count = (from DataRow dr in datatable.Rows where (dr["Mailbox Name"].ToString() == Mail.MailBoxName && dr["Email Address"].ToString() == Mail.EmailAddr && dr["Folder Path"].ToString() == Mail.FolderPath && dr["Folder Name"].ToString() == Mail.FolderName && dr["Type"].ToString() == Mail.FType && ((DateTime)dr["Received Date"]).ToShortDateString() == Date.ReceivedDate) select dr).Count();
                                            DataRow row = gridViewDt.NewRow();
                                            row["Mailbox Name"] = Mail.MailBoxName;
                                            row["Email Address"] = Mail.EmailAddr;
                                            row["Folder Path"] = Mail.FolderPath;
                                            row["Folder Name"] = Mail.FolderName;
                                            row["Type"] = Mail.FType;
                                            // The label is the short-date string of the date just
                                            // counted.
                                            row["Date"] = Date.ReceivedDate.ToString();
                                            row["Total Mail Count"] = count;
                                            gridViewDt.Rows.Add(row);
                                        }
                                    }
                                }

                            }
                        }
                    }
                    else if (MailSuite.Support.Valuestore.strAnalyticsTimeValue.ToLower() == "week")
                    {
                        // Week layout appends a text Date label and a total after the five base
                        // columns.
                        gridViewDt.Columns.Add("Date", typeof(string));
                        gridViewDt.Columns.Add("Total Mail Count", typeof(System.Int32));
                        if (allmails.ToList().Count > 0)
                        {
                            DateTime fromDateValue = DateTime.Now;
                            DateTime todateValue = DateTime.Now;
                            // Uses the same range parsing and Saturday-ending slicing as the
                            // mail-hours week mode; without "to" in the range no rows are added.
                            if (MailSuite.Support.Valuestore.strAnalyticsDateValue.Contains("to"))
                            {
                                string[] dateString = MailSuite.Support.Valuestore.strAnalyticsDateValue.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                                fromDateValue = DateTime.Parse(dateString[0], CultureInfo.InvariantCulture);
                                todateValue = DateTime.Parse(dateString[1], CultureInfo.InvariantCulture);
                                System.DayOfWeek day = System.DayOfWeek.Saturday;
                                DateTime dtStartDateValue = fromDateValue;
                                // Each group occurs once in allmails here, since no timestamp is
                                // part of the key, so rows are added without a duplicate check.
                                foreach (var Mail in allmails)
                                {

                                    if (MailSuite.Support.Valuestore.RecipientCollection.ContainsKey(Mail.EmailAddr.ToString()))
                                    {
                                        // Reset for each group, because the slicing loop below
                                        // advances fromDateValue to the range end.
                                        fromDateValue = DateTime.Parse(dateString[0], CultureInfo.InvariantCulture);
                                        dtStartDateValue = fromDateValue;
                                        while (fromDateValue < todateValue)
                                        {
                                            // Advances to the first Saturday on or after the slice
                                            // start.
                                            for (; fromDateValue.DayOfWeek != day; fromDateValue = fromDateValue.AddDays(1)) ;
                                            DateTime dtEndDate = fromDateValue.AddHours(23).AddMinutes(59).AddSeconds(59);
                                            if (dtEndDate >= todateValue)
                                                dtEndDate = todateValue;
                                            // Slice count with Type as an extra match field.
                                            // Received dates are compared at midnight, inclusive
                                            // at both ends.
                                            int count = (from DataRow dr in datatable.Rows where (dr["Mailbox Name"].ToString() == Mail.MailBoxName && dr["Email Address"].ToString() == Mail.EmailAddr && dr["Folder Path"].ToString() == Mail.FolderPath && dr["Folder Name"].ToString() == Mail.FolderName && dr["Type"].ToString() == Mail.FType && Convert.ToDateTime(Convert.ToDateTime(dr["Received Date"]).Date) >= dtStartDateValue && Convert.ToDateTime(Convert.ToDateTime(dr["Received Date"]).Date) <= dtEndDate) select dr).Count();
                                            DataRow row = gridViewDt.NewRow();
                                            row["Mailbox Name"] = Mail.MailBoxName;
                                            row["Email Address"] = Mail.EmailAddr;
                                            row["Folder Path"] = Mail.FolderPath;
                                            row["Folder Name"] = Mail.FolderName;
                                            row["Type"] = Mail.FType;
                                            // Same day, abbreviated month and two-digit year label
                                            // as the mail-hours week mode, with current-culture
                                            // month names.
                                            string DateRange = string.Format("{0}" + "  To  {1}", dtStartDateValue.Date.ToString("dd-MMM-yy"), dtEndDate.Date.ToString("dd-MMM-yy"));
                                            row["Date"] = DateRange;
                                            row["Total Mail Count"] = count;
                                            gridViewDt.Rows.Add(row);
                                            // Moves to the second after the slice end, as in the
                                            // mail-hours branch, so the while condition ends the
                                            // walk after a clamped slice.
                                            fromDateValue = (dtEndDate.AddSeconds(1));
                                            dtStartDateValue = fromDateValue;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Fallback: a single total per group, with no time breakdown.
                        gridViewDt.Columns.Add("Total Mail Count", typeof(System.Int32));
                        if (allmails.ToList().Count > 0)
                        {
                            foreach (var Mail in allmails)
                            {

                                if (MailSuite.Support.Valuestore.RecipientCollection.ContainsKey(Mail.EmailAddr.ToString()))
                                {
                                    // Counts every input row matching the five group fields,
                                    // whatever its date.
                                    int count = (from DataRow dr in datatable.Rows where (dr["Mailbox Name"].ToString() == Mail.MailBoxName && dr["Email Address"].ToString() == Mail.EmailAddr && dr["Folder Path"].ToString() == Mail.FolderPath && dr["Folder Name"].ToString() == Mail.FolderName && dr["Type"].ToString() == Mail.FType) select dr).Count();

                                    DataRow row = gridViewDt.NewRow();
                                    row["Mailbox Name"] = Mail.MailBoxName;
                                    row["Email Address"] = Mail.EmailAddr;
                                    row["Folder Path"] = Mail.FolderPath;
                                    row["Folder Name"] = Mail.FolderName;
                                    row["Type"] = Mail.FType;
                                    row["Total Mail Count"] = count;
                                    gridViewDt.Rows.Add(row);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs only the message, under ModuleName and this method's name. Execution then
                // falls through to return the partly built table, so the return value alone does
                // not show that a failure occurred.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetGridViewDatasFromDataTable", ex.Message);
            }
            // The returned table is never null; on failure it holds whatever was added before the
            // exception.
            return gridViewDt;
        }
    }
}

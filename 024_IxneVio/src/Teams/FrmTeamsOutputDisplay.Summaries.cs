/*
 * Turns a detailed Teams event table into the summary table shown in the report grid, picking the
 * column layout from the shared analytics time setting in MailSuite.Support.Valuestore: hour of
 * day, day of week, day, week, or a default totals view. Both summary methods first take the
 * distinct pairs of "Teams Name" and "Address of Teams". For each pair they then count or sum the
 * matching source rows per time bucket, so the source is scanned once per bucket per pair. On an
 * exception they log it, record its message once in the shared errorMessages list, and return
 * whatever table they had built so far. getRecordsFromSql fills a caller's DataTable from SQL
 * Server, choosing the query from the shared report category, the report id and the current
 * session index.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using static Pelvera.Office.Application.Logging.ErrorLog;

namespace IxneVio.Teams
{
    public partial class FrmTeamsOutputDisplay : Form
    {
        /// <summary>
        /// Reads strAnalyticsTimeValue with no null check, so a null setting throws inside the try,
        /// is logged, and leaves an empty table to return. Its day-of-week branch formats weekday
        /// names with the current culture, where the other summary method uses the invariant
        /// culture.
        /// </summary>
        private DataTable GetSummarizedGridViewDatasFromDataTable1(DataTable datatable)
        {
            // The column set depends on which branch runs, and a branch that adds no columns
            // returns a table with no schema at all, so callers must not assume fixed column
            // names.
            DataTable dtSummaryData = new DataTable();
            try
            {
                // Distinct on the anonymous type compares both fields by value. Source rows (A,x),
                // (A,x), (A,y) give the two pairs (A,x) and (A,y), so one team name with two
                // addresses becomes two summary rows. The query is deferred and is re-run by each
                // ToList and foreach below.
                var getTeams = datatable.AsEnumerable()
                  .Select(names => new
                  {
                      Mailboxnames = names.Field<object>("Teams Name"),
                      Emailaddress = names.Field<object>("Address of Teams")
                  }).Distinct();

                // ToLower makes the match case-insensitive, but the text must otherwise equal one
                // of the exact phrases; any other value falls through to the totals layout in the
                // final else.
                if (MailSuite.Support.Valuestore.strAnalyticsTimeValue.ToLower() == "hour of day")
                {
                    dtSummaryData.Columns.Add("Teams Name", typeof(System.String));
                    dtSummaryData.Columns.Add("Address of Teams", typeof(System.String));
                    // Creates 24 bucket columns named "0:00 to 0:59" through "23:00 to 23:59". The
                    // per-hour loop below must build the same names, or the cell assignment
                    // throws.
                    for (int i = 0; i <= 23; i++)
                    {
                        dtSummaryData.Columns.Add(i + ":00 to " + i + ":59", typeof(double));
                    }
                    dtSummaryData.Columns.Add("Total Number of Events", typeof(int));
                    // When there are no pairs, the table keeps its header columns and has no rows.
                    if (getTeams.ToList().Count > 0)
                    {
                        foreach (var Mail in getTeams)
                        {
                            DataRow _row = dtSummaryData.NewRow();
                            _row["Teams Name"] = Mail.Mailboxnames;
                            _row["Address of Teams"] = Mail.Emailaddress;
                            int total = 0;
                            for (int h = 0; h <= 23; h++)
                            {
                                int count = 0;
                                // string.Equals(object) is true only when the pair value is a
                                // string with the same text. "Event times" must hold TimeSpan
                                // values, and its Hours component picks the bucket: 14:35 counts
                                // under "14:00 to 14:59". A span over a day uses only the hour
                                // part, so 1.02:00 counts under hour 2.
                                count = datatable.Rows.Cast<DataRow>().Where(
                                    x => x.Field<object>("Teams Name").ToString().Equals(Mail.Mailboxnames)
                                    && x.Field<object>("Address of Teams").ToString().Equals(Mail.Emailaddress)
                                    && x.Field<TimeSpan>("Event times").Hours == h
                                    ).Count();
                                _row[h + ":00 to " + h + ":59"] = count;
                                // Every hour from 0 to 23 is visited, so the total equals the
                                // number of source rows for the pair that have an event time.
                                total += count;
                            }
                            _row["Total Number of Events"] = total;
                            dtSummaryData.Rows.Add(_row);
                        }
                    }
                }
                else if (MailSuite.Support.Valuestore.strAnalyticsTimeValue.ToLower() == "day of week")
                {
                    dtSummaryData.Columns.Add("Teams Name", typeof(System.String));
                    dtSummaryData.Columns.Add("Address of Teams", typeof(System.String));
                    // The weekday names are English. A match below succeeds only when the
                    // formatted "StartTime" weekday produces the same text, which here depends on
                    // the current culture.
                    string[] days = { "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" };
                    foreach (var day in days)
                    {
                        dtSummaryData.Columns.Add(day, typeof(System.Int32));
                    }
                    dtSummaryData.Columns.Add("Total Number of Events", typeof(int));
                    if (getTeams.ToList().Count > 0)
                    {
                        foreach (var Mail in getTeams)
                        {
                            DataRow _row = dtSummaryData.NewRow();
                            _row["Teams Name"] = Mail.Mailboxnames;
                            _row["Address of Teams"] = Mail.Emailaddress;
                            int total = 0;
                            foreach (var day in days)
                            {
                                // A failure for one weekday is swallowed here, so that cell stays
                                // unset and its count is left out of the row total, while the
                                // other days are still counted.
                                try
                                {
                                    int count = 0;
                                    count = datatable.Rows.Cast<DataRow>().Where(x => x.Field<object>("Teams Name").ToString().Equals(Mail.Mailboxnames)
                                      && x.Field<object>("Address of Teams").ToString().Equals(Mail.Emailaddress)
                                      && x.Field<DateTime>("StartTime").ToString("dddd").Equals(day)).Count();
                                    _row[day] = count;
                                    total += count;
                                }
                                catch (Exception ex)
                                {
                                }
                            }
                            _row["Total Number of Events"] = total;
                            dtSummaryData.Rows.Add(_row);
                        }
                    }
                }
                else if (MailSuite.Support.Valuestore.strAnalyticsTimeValue.ToLower() == "day")
                {
                    dtSummaryData.Columns.Add("Date", typeof(string));
                    dtSummaryData.Columns.Add("Total Mail Count", typeof(int));
                    
                    if (getTeams.ToList().Count > 0)
                    {
                        foreach (var Mail in getTeams)
                        {
                            var containsKey = MailSuite.Support.Valuestore.RecipientCollection.ContainsKey(Mail.Emailaddress.ToString());
                        }
                    }
                }
                else if (MailSuite.Support.Valuestore.strAnalyticsTimeValue.ToLower() == "week")
                {
                    // The week layout needs at least one pair and a date value containing "to";
                    // otherwise no columns are added and a schema-less table is returned.
                    if (getTeams.ToList().Count > 0)
                    {
                        DateTime startDateValue = System.DateTime.Now;
                        DateTime endDateValue = System.DateTime.Now;
                        // The date setting is expected as "start to end". Splitting on "to" gives
                        // the two parts, and DateTime.Parse ignores the spaces around them.
                        if (MailSuite.Support.Valuestore.strAnalyticsDateValue.Contains("to"))
                        {
                            dtSummaryData.Columns.Add("Teams Name", typeof(System.String));
                            dtSummaryData.Columns.Add("Address of Teams", typeof(System.String));
                            dtSummaryData.Columns.Add("Date", typeof(System.String));
                            dtSummaryData.Columns.Add("Total Event Count", typeof(System.Int32));
                            string[] dates = MailSuite.Support.Valuestore.strAnalyticsDateValue.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                            startDateValue = DateTime.Parse(dates[0], System.Globalization.CultureInfo.InvariantCulture);
                            endDateValue = DateTime.Parse(dates[1], System.Globalization.CultureInfo.InvariantCulture);
                            // Weeks close on Saturday, so every bucket ends at the end of a
                            // Saturday or at the range end, whichever comes first.
                            DayOfWeek weekdate = DayOfWeek.Saturday;
                            DateTime weeklyStartDate = startDateValue;
                            foreach (var Mail in getTeams)
                            {
                                // The start is re-parsed for every pair, so each pair gets the
                                // same sequence of week buckets.
                                startDateValue = DateTime.Parse(dates[0], System.Globalization.CultureInfo.InvariantCulture);
                                weeklyStartDate = startDateValue;
                                while (startDateValue < endDateValue)
                                {
                                    DateTime dtStartDateValue;
                                    DateTime dtEndDate;
                                    // Moves forward to the Saturday on or after the current start.
                                    // A range starting on a Wednesday gives a first bucket of
                                    // Wednesday through Saturday, and then full Sunday-to-Saturday
                                    // weeks.
                                    while (startDateValue.DayOfWeek != weekdate)
                                        startDateValue = startDateValue.AddDays(1);
                                    dtStartDateValue = weeklyStartDate;
                                    // The bucket end is 23:59:59 on that Saturday, capped at the
                                    // range end. The range end was parsed from a date string, so
                                    // the last bucket ends at midnight of the final day, and the
                                    // date-only test below still includes that whole day.
                                    dtEndDate = (startDateValue.AddHours(23).AddMinutes(59).AddSeconds(59));
                                    if (dtEndDate >= endDateValue)
                                    {
                                        dtEndDate = endDateValue;
                                    }
                                    int count = 0;
                                    // Unlike the other branches, this compares with object.Equals
                                    // rather than ToString. "FirstStartTime" is converted with
                                    // Convert.ToDateTime, and both bounds are compared by date
                                    // only, so the first and last days of the bucket are included
                                    // in full.
                                    count = datatable.Rows.Cast<DataRow>().Where(x => x.Field<object>("Teams Name").Equals(Mail.Mailboxnames)
                                    && x.Field<object>("Address of Teams").Equals(Mail.Emailaddress)
                                    && Convert.ToDateTime(x.Field<object>("FirstStartTime")).Date >= Convert.ToDateTime(dtStartDateValue).Date
                                    && Convert.ToDateTime(x.Field<object>("FirstStartTime")).Date <= Convert.ToDateTime(dtEndDate).Date).Count();
                                    DataRow _row = dtSummaryData.NewRow();
                                    _row["Teams Name"] = Mail.Mailboxnames;
                                    _row["Address of Teams"] = Mail.Emailaddress;
                                    // The label has the form "dd-MMM-yy  To  dd-MMM-yy" with two
                                    // spaces on each side of To. The month abbreviation follows
                                    // the current culture.
                                    _row["Date"] = string.Format("{0}  To  {1}", dtStartDateValue.Date.ToString("dd-MMM-yy"),
                                        dtEndDate.Date.ToString("dd-MMM-yy"));
                                    _row["Total Event Count"] = count;
                                    dtSummaryData.Rows.Add(_row);
                                    // Adding one second to Saturday 23:59:59 makes the next bucket
                                    // start at Sunday 00:00:00. Once the capped end has been
                                    // reached, the start passes the range end and the loop stops.
                                    startDateValue = dtEndDate.AddSeconds(1);
                                    weeklyStartDate = startDateValue;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The totals layout expects the source rows to be pre-aggregated, with an
                    // Int32 "Total Number of Meetings" and a double "Total Meeting Hours".
                    // Field<T> casts to exactly these types and throws on any other stored type.
                    dtSummaryData.Columns.Add("Teams Name", typeof(System.String));
                    dtSummaryData.Columns.Add("Address of Teams", typeof(System.String));
                    dtSummaryData.Columns.Add("Total Number of Events", typeof(System.Int32));
                    dtSummaryData.Columns.Add("Total Meeting Hours", typeof(System.Double));
                    dtSummaryData.Columns.Add("Average Meeting Hours (per day)", typeof(System.Double));
                    if (getTeams.ToList().Count > 0)
                    {
                        foreach (var Mail in getTeams)
                        {
                            DataRow _row = dtSummaryData.NewRow();
                            _row["Teams Name"] = Mail.Mailboxnames;
                            _row["Address of Teams"] = Mail.Emailaddress;
                            int count = datatable
                            .AsEnumerable()
                            .Where(x => x.Field<object>("Teams Name").Equals(Mail.Mailboxnames)
                            && x.Field<object>("Address of Teams").Equals(Mail.Emailaddress))
                            .Sum(x => x.Field<Int32>("Total Number of Meetings"));
                            _row["Total Number of Events"] = count;
                            double TotalMeetingHours = datatable
                            .AsEnumerable()
                            .Where(x => x.Field<object>("Teams Name").Equals(Mail.Mailboxnames)
                            && x.Field<object>("Address of Teams").Equals(Mail.Emailaddress))
                            .Sum(x => x.Field<double>("Total Meeting Hours"));
                            // Only the displayed total is rounded. The average below divides the
                            // unrounded sum.
                            _row["Total Meeting Hours"] = Math.Round(TotalMeetingHours, 2);
                            Dictionary<string, string[]> dates = new Dictionary<string, string[]>();
                            DateTime startdate = System.DateTime.Now;
                            DateTime enddate = System.DateTime.Now;
                            // strAnalyticsDateRange chooses how the span for the per-day average
                            // is found. In "between" mode the value is split on whitespace and
                            // index 2 is taken as the end, so it must have the form "start word
                            // end", and the end is pushed to 23:59:59 of that day.
                            if (MailSuite.Support.Valuestore.strAnalyticsDateRange.ToLower() == "between")
                            {
                                string[] dateValues = MailSuite.Support.Valuestore.strAnalyticsDateValue.Split();
                                startdate = Convert.ToDateTime(dateValues[0]);
                                enddate = Convert.ToDateTime(dateValues[2]);
                                enddate = enddate.AddHours(23).AddMinutes(59);
                                enddate = enddate.AddSeconds(59);
                            }
                            else if (MailSuite.Support.Valuestore.strAnalyticsDateRange.ToLower() == "on")
                            {
                                // In "on" mode the span is a single day ending at 23:59:59, just
                                // under one day, so the average roughly equals the total. For
                                // example, 5 hours divided by 0.99999 rounds to 5.
                                startdate = System.DateTime.Parse(MailSuite.Support.Valuestore.strAnalyticsDateValue, System.Globalization.CultureInfo.InvariantCulture);
                                enddate = startdate.AddHours(23).AddMinutes(59);
                                enddate = enddate.AddSeconds(59);
                            }
                            else
                            {
                                // Any other range name is resolved by GetRequiredDate. The loop
                                // keeps the key of the last entry as the start and the first
                                // element of its value as the end.
                                dates = Mail_Analytics.AnalyticsDataCollection.GetRequiredDate(MailSuite.Support.Valuestore.strAnalyticsDateRange);
                                foreach (KeyValuePair<string, string[]> row in dates)
                                {
                                    startdate = Convert.ToDateTime(row.Key, System.Globalization.CultureInfo.CurrentCulture);
                                    enddate = Convert.ToDateTime(row.Value[0], System.Globalization.CultureInfo.CurrentCulture);
                                }
                            }
                            // The span in days is fractional. With "between" from a Monday to the
                            // Friday of the same week, it is just under 5 days, so 10 meeting
                            // hours give an average of 2.
                            double diffOfDates = (enddate - startdate).TotalDays;
                            double averageMeetings = TotalMeetingHours / diffOfDates;
                            averageMeetings = Math.Round(averageMeetings, 2);
                            _row["Average Meeting Hours (per day)"] = averageMeetings;
                            dtSummaryData.Rows.Add(_row);
                        }
                    }
                }
            }
            catch (Exception e1)
            {
                // Logs under the same method name as the other summary method. The message is
                // added to errorMessages only if that exact text is not already there, so repeated
                // failures are not listed twice.
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSummarizedGridViewDatasFromDataTable", e1.Message);
                if (!MailSuite.Support.Valuestore.errorMessages.Contains(e1.Message.ToString()))
                {
                    MailSuite.Support.Valuestore.errorMessages.Add(e1.Message);
                }
            }
            // After a failure, the table comes back with the columns and rows it had before the
            // exception.
            return dtSummaryData;
        }
        /// <summary>
        /// Uses the same bucket logic as the method above, with three differences. The time setting
        /// is read null-safely, weekday names are formatted in the invariant culture, and the "day"
        /// setting produces one row per pair and calendar day.
        /// </summary>
        private DataTable GetSummarizedGridViewDatasFromDataTable(DataTable datatable)
        {
            DataTable dtSummaryData = new DataTable();
            try
            {
                var getTeams = datatable.AsEnumerable()
                  .Select(names => new
                  {
                      Mailboxnames = names.Field<object>("Teams Name"),
                      Emailaddress = names.Field<object>("Address of Teams")
                  }).Distinct();

                // With a null setting, ?. yields null, every comparison fails, and the totals
                // layout in the final else is used.
                if (MailSuite.Support.Valuestore.strAnalyticsTimeValue?.ToLower() == "hour of day")
                {
                    dtSummaryData.Columns.Add("Teams Name", typeof(System.String));
                    dtSummaryData.Columns.Add("Address of Teams", typeof(System.String));
                    for (int i = 0; i <= 23; i++)
                    {
                        dtSummaryData.Columns.Add(i + ":00 to " + i + ":59", typeof(double));
                    }
                    dtSummaryData.Columns.Add("Total Number of Events", typeof(int));
                    if (getTeams.ToList().Count > 0)
                    {
                        foreach (var Mail in getTeams)
                        {
                            DataRow _row = dtSummaryData.NewRow();
                            _row["Teams Name"] = Mail.Mailboxnames;
                            _row["Address of Teams"] = Mail.Emailaddress;
                            int total = 0;
                            for (int h = 0; h <= 23; h++)
                            {
                                int count = 0;
                                count = datatable.Rows.Cast<DataRow>().Where(
                                    x => x.Field<object>("Teams Name").ToString().Equals(Mail.Mailboxnames)
                                    && x.Field<object>("Address of Teams").ToString().Equals(Mail.Emailaddress)
                                    && x.Field<TimeSpan>("Event times").Hours == h
                                    ).Count();
                                _row[h + ":00 to " + h + ":59"] = count;
                                total += count;
                            }
                            _row["Total Number of Events"] = total;
                            dtSummaryData.Rows.Add(_row);
                        }
                    }
                }
                else if (MailSuite.Support.Valuestore.strAnalyticsTimeValue?.ToLower() == "day of week")
                {
                    dtSummaryData.Columns.Add("Teams Name", typeof(System.String));
                    dtSummaryData.Columns.Add("Address of Teams", typeof(System.String));
                    string[] days = { "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" };
                    foreach (var day in days)
                    {
                        dtSummaryData.Columns.Add(day, typeof(System.Int32));
                    }
                    dtSummaryData.Columns.Add("Total Number of Events", typeof(int));
                    if (getTeams.ToList().Count > 0)
                    {
                        foreach (var Mail in getTeams)
                        {
                            DataRow _row = dtSummaryData.NewRow();
                            _row["Teams Name"] = Mail.Mailboxnames;
                            _row["Address of Teams"] = Mail.Emailaddress;
                            int total = 0;
                            foreach (var day in days)
                            {
                                try
                                {
                                    int count = 0;
                                    count = datatable.Rows.Cast<DataRow>().Where(x => x.Field<object>("Teams Name").ToString().Equals(Mail.Mailboxnames)
                                      && x.Field<object>("Address of Teams").ToString().Equals(Mail.Emailaddress)
                                      && x.Field<DateTime>("StartTime").ToString("dddd", System.Globalization.CultureInfo.InvariantCulture).Equals(day)).Count();
                                    _row[day] = count;
                                    total += count;
                                }
                                catch (Exception ex)
                                {
                                }
                            }
                            _row["Total Number of Events"] = total;
                            dtSummaryData.Rows.Add(_row);
                        }
                    }
                }
                else if (MailSuite.Support.Valuestore.strAnalyticsTimeValue?.ToLower() == "day")
                {
                    dtSummaryData.Columns.Add("Teams Name", typeof(System.String));
                    dtSummaryData.Columns.Add("Address of Teams", typeof(System.String));
                    // The "Date" column is typed DateTime, so the short-date string assigned below
                    // must convert back into a date when it is set.
                    dtSummaryData.Columns.Add("Date", typeof(System.DateTime));
                    dtSummaryData.Columns.Add("Total Event Count", typeof(int));
                    if (getTeams.ToList().Count > 0)
                    {
                        foreach (var Mail in getTeams)
                        {

                            // Collects the distinct calendar days of one pair. ToShortDateString
                            // drops the time, so several events on the same day give one entry.
                            // "Event Dates" must hold DateTime values.
                            var datetimes = datatable.AsEnumerable().Where(item => item.Field<object>("Teams Name")
                                .Equals(Mail.Mailboxnames) && item.Field<object>("Address of Teams")
                                .Equals(Mail.Emailaddress))
                                        .Select(item => new
                                        {
                                            ReceivedDate = item.Field<DateTime>("Event Dates").ToShortDateString(),
                                        }).Distinct();
                            if (datetimes.ToList().Count > 0)
                            {
                                foreach (var Date in datetimes)
                                {
                                    int count = 0;
                                    // Compares short-date strings, so every event of that pair on
                                    // that calendar day is counted, whatever its time.
                                    count = datatable.Rows.Cast<DataRow>().Where(
                                        x => x.Field<object>("Teams Name").ToString().Equals(Mail.Mailboxnames) &&
                                        x.Field<object>("Address of Teams").ToString().Equals(Mail.Emailaddress)
                                        && x.Field<DateTime>("Event Dates").ToShortDateString().Equals(Date.ReceivedDate)).Count();
                                    // Each pair gets one row per day that has events. Days without
                                    // events get no row.
                                    DataRow _row = dtSummaryData.NewRow();
                                    _row["Teams Name"] = Mail.Mailboxnames;
                                    _row["Address of Teams"] = Mail.Emailaddress;
                                    _row["Date"] = Date.ReceivedDate.ToString(); ;
                                    _row["Total Event Count"] = count;
                                    dtSummaryData.Rows.Add(_row);
                                }
                            }
                        }
                    }
                }
                else if (MailSuite.Support.Valuestore.strAnalyticsTimeValue?.ToLower() == "week")
                {
                    if (getTeams.ToList().Count > 0)
                    {
                        DateTime startDateValue = System.DateTime.Now;
                        DateTime endDateValue = System.DateTime.Now;
                        if (MailSuite.Support.Valuestore.strAnalyticsDateValue.Contains("to"))
                        {
                            dtSummaryData.Columns.Add("Teams Name", typeof(System.String));
                            dtSummaryData.Columns.Add("Address of Teams", typeof(System.String));
                            dtSummaryData.Columns.Add("Date", typeof(System.String));
                            dtSummaryData.Columns.Add("Total Event Count", typeof(System.Int32));
                            string[] dates = MailSuite.Support.Valuestore.strAnalyticsDateValue.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                            startDateValue = DateTime.Parse(dates[0], System.Globalization.CultureInfo.InvariantCulture);
                            endDateValue = DateTime.Parse(dates[1], System.Globalization.CultureInfo.InvariantCulture);
                            // The week split is fixed to end on Saturday, as in the first method,
                            // and does not follow the culture's first day of the week.
                            DayOfWeek weekdate = DayOfWeek.Saturday;
                            DateTime weeklyStartDate = startDateValue;
                            foreach (var Mail in getTeams)
                            {
                                startDateValue = DateTime.Parse(dates[0], System.Globalization.CultureInfo.InvariantCulture);
                                weeklyStartDate = startDateValue;
                                while (startDateValue < endDateValue)
                                {
                                    DateTime dtStartDateValue;
                                    DateTime dtEndDate;
                                    while (startDateValue.DayOfWeek != weekdate)
                                        startDateValue = startDateValue.AddDays(1);
                                    dtStartDateValue = weeklyStartDate;
                                    dtEndDate = (startDateValue.AddHours(23).AddMinutes(59).AddSeconds(59));
                                    // The cap keeps the last bucket from running past the selected
                                    // range, so a range ending midweek gives a shorter final
                                    // bucket.
                                    if (dtEndDate >= endDateValue)
                                    {
                                        dtEndDate = endDateValue;
                                    }
                                    int count = 0;
                                    count = datatable.Rows.Cast<DataRow>().Where(x => x.Field<object>("Teams Name").Equals(Mail.Mailboxnames)
                                    && x.Field<object>("Address of Teams").Equals(Mail.Emailaddress)
                                    && Convert.ToDateTime(x.Field<object>("FirstStartTime")).Date >= Convert.ToDateTime(dtStartDateValue).Date
                                    && Convert.ToDateTime(x.Field<object>("FirstStartTime")).Date <= Convert.ToDateTime(dtEndDate).Date).Count();
                                    DataRow _row = dtSummaryData.NewRow();
                                    _row["Teams Name"] = Mail.Mailboxnames;
                                    _row["Address of Teams"] = Mail.Emailaddress;
                                    // Both ends of the label show dates only, so the first bucket
                                    // shows the range start date and not a Sunday.
                                    _row["Date"] = string.Format("{0}  To  {1}", dtStartDateValue.Date.ToString("dd-MMM-yy"),
                                        dtEndDate.Date.ToString("dd-MMM-yy"));
                                    _row["Total Event Count"] = count;
                                    dtSummaryData.Rows.Add(_row);
                                    startDateValue = dtEndDate.AddSeconds(1);
                                    weeklyStartDate = startDateValue;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Produces one row per pair, with the event count and meeting hours summed
                    // over all of its source rows, plus hours per day across the selected date
                    // span.
                    dtSummaryData.Columns.Add("Teams Name", typeof(System.String));
                    dtSummaryData.Columns.Add("Address of Teams", typeof(System.String));
                    dtSummaryData.Columns.Add("Total Number of Events", typeof(System.Int32));
                    dtSummaryData.Columns.Add("Total Meeting Hours", typeof(System.Double));
                    dtSummaryData.Columns.Add("Average Meeting Hours (per day)", typeof(System.Double));
                    if (getTeams.ToList().Count > 0)
                    {
                        foreach (var Mail in getTeams)
                        {
                            DataRow _row = dtSummaryData.NewRow();
                            _row["Teams Name"] = Mail.Mailboxnames;
                            _row["Address of Teams"] = Mail.Emailaddress;
                            int count = datatable
                            .AsEnumerable()
                            .Where(x => x.Field<object>("Teams Name").Equals(Mail.Mailboxnames)
                            && x.Field<object>("Address of Teams").Equals(Mail.Emailaddress))
                            .Sum(x => x.Field<Int32>("Total Number of Meetings"));
                            _row["Total Number of Events"] = count;
                            double TotalMeetingHours = datatable
                            .AsEnumerable()
                            .Where(x => x.Field<object>("Teams Name").Equals(Mail.Mailboxnames)
                            && x.Field<object>("Address of Teams").Equals(Mail.Emailaddress))
                            .Sum(x => x.Field<double>("Total Meeting Hours"));
                            _row["Total Meeting Hours"] = Math.Round(TotalMeetingHours, 2);
                            Dictionary<string, string[]> dates = new Dictionary<string, string[]>();
                            DateTime startdate = System.DateTime.Now;
                            DateTime enddate = System.DateTime.Now;
                            // strAnalyticsDateRange is read without a null check, so a null value
                            // throws and the error handler at the end takes over.
                            if (MailSuite.Support.Valuestore.strAnalyticsDateRange.ToLower() == "between")
                            {
                                string[] dateValues = MailSuite.Support.Valuestore.strAnalyticsDateValue.Split();
                                startdate = Convert.ToDateTime(dateValues[0]);
                                enddate = Convert.ToDateTime(dateValues[2]);
                                enddate = enddate.AddHours(23).AddMinutes(59);
                                enddate = enddate.AddSeconds(59);
                            }
                            else if (MailSuite.Support.Valuestore.strAnalyticsDateRange.ToLower() == "on")
                            {
                                startdate = System.DateTime.Parse(MailSuite.Support.Valuestore.strAnalyticsDateValue, System.Globalization.CultureInfo.InvariantCulture);
                                enddate = startdate.AddHours(23).AddMinutes(59);
                                enddate = enddate.AddSeconds(59);
                            }
                            else
                            {
                                // The date strings from GetRequiredDate are parsed with the
                                // current culture, so they must be in that culture's format.
                                dates = Mail_Analytics.AnalyticsDataCollection.GetRequiredDate(MailSuite.Support.Valuestore.strAnalyticsDateRange);
                                foreach (KeyValuePair<string, string[]> row in dates)
                                {
                                    startdate = Convert.ToDateTime(row.Key, System.Globalization.CultureInfo.CurrentCulture);
                                    enddate = Convert.ToDateTime(row.Value[0], System.Globalization.CultureInfo.CurrentCulture);
                                }
                            }
                            // The average is hours divided by the fractional day count, rounded to
                            // two decimals. 12 hours over a 2-day span ending at 23:59:59 gives 12
                            // / 1.99999, which rounds to 6.
                            double diffOfDates = (enddate - startdate).TotalDays;
                            double averageMeetings = TotalMeetingHours / diffOfDates;
                            averageMeetings = Math.Round(averageMeetings, 2);
                            _row["Average Meeting Hours (per day)"] = averageMeetings;
                            dtSummaryData.Rows.Add(_row);
                        }
                    }
                }
            }
            catch (Exception e1)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSummarizedGridViewDatasFromDataTable", e1.Message);
                if (!MailSuite.Support.Valuestore.errorMessages.Contains(e1.Message.ToString()))
                {
                    MailSuite.Support.Valuestore.errorMessages.Add(e1.Message);
                }
            }
            return dtSummaryData;
        }
        /// <summary>
        /// Fills the caller's recordsTable in place, adding rows to any it already holds; the ref
        /// lets the caller see the filled table. On success the connection is closed afterwards,
        /// even if the caller had opened it.
        /// </summary>
        private void getRecordsFromSql(string tableName, SqlConnection sqlConnection, string filterquery,
                                       ref DataTable recordsTable)
        {
            string addFilterquery = string.Empty;
            try
            {
                string sqlCommand = string.Empty;
                // An empty filter adds nothing; any other filter is appended as " AND filter" to
                // the WHERE clause of the first and third queries.
                if(filterquery!="")
                    addFilterquery = string.Format(" AND {0}", filterquery);
                // Mail growth reports other than Conversation_Reports filter on the [Type]
                // parameter only, with no session index.
                if (MailSuite.Support.Valuestore.ReportCategory == "lstMailGrowthReport" && MailSuite.Support.Valuestore.ReportId !="Conversation_Reports")
                {
                    sqlCommand = string.Format("SELECT * FROM {0} where [Type] = @Type {1}", tableName, addFilterquery);
                }
                else if(MailSuite.Support.Valuestore.ReportCategory == "lstResourceMailbox" && MailSuite.Support.Valuestore.ReportId == "lbiRoomTopUsers")
                {
                    // For room top users, takes the 10 rows with the highest [Total Count] for the
                    // current session, and the extra filter is not used.
                    sqlCommand = string.Format("SELECT Top 10 * FROM {0} Where [sessionindex] = {1} Order by [Total Count] desc", tableName, Mail_Analytics.AnalyticsDataCollection.sessionIndex);
                }
                else
                {
                    // The default query filters on the current session index. The filter string
                    // already starts with a space, so none is needed before it.
                    sqlCommand = string.Format("SELECT * FROM {0} where [SessionIndex] = {1}{2}", tableName, Mail_Analytics.AnalyticsDataCollection.sessionIndex,addFilterquery);
                }
                // A CommandTimeout of 0 makes ADO.NET wait for the query without any time limit.
                SqlCommand command = new SqlCommand(sqlCommand, sqlConnection) { CommandTimeout = 0 };
                // @Type is always added, with a null Reporttype passed as an empty string. Only
                // the mail growth query refers to it.
                command.Parameters.AddWithValue("@Type", Reporttype ?? string.Empty);
                SqlDataAdapter adapter = new SqlDataAdapter(command);
                // Fill opens the connection itself if it is closed.
                adapter.Fill(recordsTable);
                sqlConnection.Close();
                adapter.Dispose();
            }
            catch (Exception e1)
            {
                // Errors are only logged here and are not added to errorMessages. recordsTable
                // keeps whatever rows it held when the exception occurred.
                ActiveErrorLogWriter.WriteToLog(ModuleName, "getRecordsFromSql", e1.Message);
            }
        }
    }
}

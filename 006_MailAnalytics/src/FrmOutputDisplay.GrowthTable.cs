/*
 * Builds a two-column table of counts, a time-bucket label and "Total Count", for the growth
 * chart. It counts source rows whose "<type>created" timestamp falls in each bucket. The steps run
 * in a fixed order. First the report kind is mapped to a type word, which is stored in the shared
 * StrReportType field. Then the rows are reloaded from the configured database and cut down to the
 * newest session. A start and end time are worked out from GrowthChartDisplay's range settings,
 * and the rows are then grouped by hour, day, week, month, year, weekday or month of year. It
 * reads its settings from the static Valuestore and GrowthChartDisplay members and uses the form's
 * connection fields and FilterQuery.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Linq;
using System.Windows.Forms;
using System.Data.OleDb;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Mail_Analytics.User_Control;
using Microsoft.Win32;
using PelveraTaskScheduler;
using MailArchiver;
using MailSuite.Support;
using ExchangeMailExtractor;
using System.Windows.Media.Animation;
using Pelvera.Office.Application.Logging;
using System.Web.UI.WebControls;
using System.Web.Security.AntiXss;
using System.Security.Principal;
using System.Globalization;
using System.Security.Cryptography;


namespace Mail_Analytics
{
    public partial class FrmOutputDisplay : Form
    {
        #region GetGrowthofAnalyticsfromDatatable

        /// <summary>
        /// Returns the grouped counts table. When the source holds no rows of the chosen type, or a
        /// step inside the try block fails, the result may have no columns, only columns, or only
        /// some rows. StrReportId is handed to the loaders, but the type word comes from
        /// Valuestore.ReportId, not from this parameter.
        /// </summary>
        private DataTable GetGrowthofAnalyticsfromDatatable(DataTable dtsource, string StrReportId)
        {
            DateTime dtstartDate;
            DateTime dtEndDate;
            DataTable dtable = new DataTable();
            #region Variabledefinition
            // The type word is lowercased text. It serves twice: it is matched against each row's
            // lowercased Type, and it prefixes the timestamp column name. For example,
            // "usergrowth" gives "user", so the counts read the "usercreated" column. An unmatched
            // ReportId leaves StrReportType at whatever an earlier call set.
            if (Valuestore.ReportId == "usergrowth")
            {
                StrReportType = "user";
            }
            else if (Valuestore.ReportId == "groupgrowth")
            {
                StrReportType = "group";
            }
            else if (Valuestore.ReportId == "distgroupgrowth")
            {
                StrReportType = "distribution group";
            }
            else if (Valuestore.ReportId == "secgroupgrowth")
            {
                StrReportType = "security group";
            }
            else if (Valuestore.ReportId == "mailboxgrowth")
            {
                StrReportType = "mailbox";
                // With the shared-mailbox flag on, the mailbox report switches to the combined
                // type, so both the Type match and the column become "mailbox and shared…".
                if ((GrowthChartDisplay.blnSharedMailbox))
                {
                    StrReportType = "mailbox and shared";
                }
            }
            else if (Valuestore.ReportId == "sharedmailboxgrowth")
            {
                StrReportType = "shared mailbox";
            }
            else if (Valuestore.ReportId == "publicfoldergrowth")
            {
                StrReportType = "public folder";
            }
            #endregion
            #region Datatableretrieve
            // Each loader gets dtsource by ref and may replace it with freshly queried rows. If
            // DBType matches none of the three cases, the table passed in is used as it is.
            if (Valuestore.DBType == Database_Type.Microsoft_Access)
            {
                getRecordsFromMdb(StrReportId, oledbconn, FilterQuery, ref dtsource);
            }
            else if (Valuestore.DBType == Database_Type.Microsoft_SQL)
            {
                getRecordsFromSql(StrReportId, connection, FilterQuery, ref dtsource);
            }
            else if (Valuestore.DBType == Database_Type.SQLite)
            {
                getRecordsFromSqlite(StrReportId, sqliteconn, FilterQuery, ref dtsource);
            }
            #endregion
            #region SessionIndex
            // This runs outside the try block. An empty source table gives a maximum of 0. A null
            // SessionIndex cell makes Max throw, because Field<int> cannot hold DBNull, and that
            // exception goes to the caller instead of the error log.
            int SessionIndex = dtsource.AsEnumerable().Select(row => row.Field<int>("SessionIndex")).DefaultIfEmpty(0).Max();
            // A maximum of 0 skips the filter and keeps every row. Otherwise only the latest
            // session survives: with indices 1, 2, 2 and 3, only the rows with index 3 are kept.
            if (SessionIndex != 0)
            {
                // The filter is set on the default view of the table dtsource points to at this
                // moment, so that table stays filtered for any other holder. ToTable then gives a
                // new table that holds just the matching rows.
                dtsource.DefaultView.RowFilter = string.Format("SessionIndex = {0}", (SessionIndex));
                dtsource = dtsource.DefaultView.ToTable();
            }
            #endregion
            #region DateRange
            // This whole range step sits outside the try block. A null range format or value, or
            // an unparseable date, throws to the caller instead of being logged.
            string StrDateRangeFormat = "";
            StrDateRangeFormat = GrowthChartDisplay.StrDateRangeFormat;
            // The flag is true and is not reassigned in this method, so each grouping below takes
            // its first counting branch.
            bool boolOutDateRange = true;
            dtstartDate = DateTime.Now;
            dtEndDate = DateTime.Now;
            // "on" covers one full day. A value parsed as midnight gives a range from midnight
            // through 23:59:59 of the same day. A value that carries a time shifts both ends by
            // that time.
            if (StrDateRangeFormat.ToLower() == "on")
            {
                dtstartDate = DateTime.Parse(GrowthChartDisplay.StrDateRangeValue, System.Globalization.CultureInfo.InvariantCulture);
                dtEndDate = dtstartDate.AddHours(23).AddMinutes(59).AddSeconds(59);
            }
            else if (StrDateRangeFormat.ToLower() == "between")
            {
                // "between" splits the value on the text "to" and parses the first two pieces with
                // the invariant culture. A value without a second piece throws
                // IndexOutOfRangeException. The end is pushed to 23:59:59 so that the last day is
                // counted in full.
                string[] StrRange = GrowthChartDisplay.StrDateRangeValue.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                dtstartDate = DateTime.Parse(StrRange[0], System.Globalization.CultureInfo.InvariantCulture);
                dtEndDate = DateTime.Parse(StrRange[1], System.Globalization.CultureInfo.InvariantCulture);
                dtEndDate = dtEndDate.AddHours(23).AddMinutes(59).AddSeconds(59);
            }
            else
            {
                // Any other format asks GetRequiredDate for key/value pairs. Each pair overwrites
                // the range, so the last pair enumerated wins, and these strings are parsed with
                // the current culture. An empty dictionary leaves both ends at the clock time read
                // a moment apart, so the day, week, month, year and fallback groupings produce no
                // rows.
                Dictionary<string, string[]> dctPostHistory = new Dictionary<string, string[]>();
                dctPostHistory = AnalyticsDataCollection.GetRequiredDate(GrowthChartDisplay.StrDateRangeFormat);
                if (dctPostHistory.Count > 0)
                {
                    foreach (KeyValuePair<string, string[]> keyvalpair in dctPostHistory)
                    {
                        dtstartDate = Convert.ToDateTime(keyvalpair.Key, CultureInfo.CurrentCulture);
                        dtEndDate = Convert.ToDateTime(keyvalpair.Value[0], CultureInfo.CurrentCulture);
                    }
                }
            }
            #endregion
            #region Traffic&Growthcalculation
            try
            {
                // The query runs each time ToList is called, inside the try block, so a null Type
                // cell throws there and is logged. Its only use is as a gate: the counts below run
                // over every row of dtsource, not just the rows of this type.
                var allnames = (from names in dtsource.AsEnumerable() where names.Field<string>("Type").ToLower() == StrReportType select new { ObjectName = names.Field<string>("Name"), FirstSync = names.Field<string>("FirstSync"), LastSync = names.Field<string>("LastSync") }).Distinct();

                DataRow dtrow;

                #region Hourssegment

                // Hour, day, weekday and fallback groupings add their columns only when the gate
                // passes, so they can return a table with no columns. The week, month, year and
                // month-of-year groupings add columns first.
                if (GrowthChartDisplay.GrowthReportType.ToLower() == "hour")
                {
                    if (allnames.ToList().Count > 0)
                    {
                        dtable.Columns.Add("Hour", typeof(string));
                        dtable.Columns.Add("Total Count", typeof(int));
                        int Totalcount = 0;
                        // Always 24 rows, one per hour from 0 to 23. Hour 9 is labelled "9:00 to
                        // 9:59", and the hour comes from the parsed created time, so days are
                        // folded together.
                        for (int Hour = 0; Hour <= 23; Hour++)
                        {
                            int intCount = 0;
                            if (boolOutDateRange)
                            {
                                // The created column is parsed with the current culture. A value
                                // that does not parse throws, and the exception is caught below.
                                // Each hour row counts the objects created within the date range
                                // in that hour of the day, on any day of the range.
                                intCount = dtsource.Rows.Cast<DataRow>().Where(dtrow1 => (DateTime.Compare(dtEndDate, DateTime.Parse(dtrow1[StrReportType + "created"].ToString())) >= 0 &&
                                    DateTime.Compare(dtstartDate, DateTime.Parse(dtrow1[StrReportType + "created"].ToString())) <= 0 && DateTime.Parse(dtrow1[StrReportType + "created"].ToString()).Hour == Hour)).Count();
                            }
                            else
                            {
                                intCount = dtsource.Rows.Cast<DataRow>().Where(dtrow1 => (DateTime.Compare(dtEndDate, DateTime.Parse(dtrow1[StrReportType + "created"].ToString())) >= 0 &&
                                    DateTime.Compare(dtstartDate, DateTime.Parse(dtrow1[StrReportType + "created"].ToString())) <= 0)).Count();
                                int intSecondCount = 0;
                                intSecondCount = dtsource.Rows.Cast<DataRow>().Where(dtrow1 => (DateTime.Compare(dtEndDate, Convert.ToDateTime(dtrow1[StrReportType + "deleted"].ToString())) <= 0)).Count();
                                intCount = intCount + intSecondCount;
                            }
                            dtrow = dtable.NewRow();
                            dtrow["Hour"] = string.Format("{0}:00 to {0}:59", Hour);
                            dtrow["Total Count"] = intCount;
                            Totalcount = (Totalcount + intCount);
                            dtable.Rows.Add(dtrow);
                        }
                    }
                }
                #endregion
                #region Daysegment
                else if (GrowthChartDisplay.GrowthReportType.ToLower() == "day")
                {

                    if (allnames.ToList().Count > 0)
                    {
                        dtable.Columns.Add("Day", typeof(string));
                        dtable.Columns.Add("Total Count", typeof(int));

                        // Steps one day at a time. The label comes from the bucket start, and the
                        // count is the objects created within that day.
                        while (dtstartDate < dtEndDate)
                        {
                            // Each day bucket runs from the step start to 23:59:59 after it,
                            // bounds included. If the range start carries a time, such as 08:00,
                            // every bucket spans 08:00 to 07:59:59 of the next day.
                            DateTime dtStartDateValue = dtstartDate;
                            DateTime dtEndDateValue = dtstartDate.AddHours(23).AddMinutes(59).AddSeconds(59);
                            int intCount = 0;
                            if (boolOutDateRange)
                            {
                                intCount = dtsource.Rows.Cast<DataRow>().Where(dtrow1 => (DateTime.Compare(dtEndDateValue, DateTime.Parse(dtrow1[StrReportType + "created"].ToString())) >= 0 &&
                                    DateTime.Compare(dtStartDateValue, DateTime.Parse(dtrow1[StrReportType + "created"].ToString())) <= 0)).Count();
                            }
                            else
                            {
                                intCount = dtsource.Rows.Cast<DataRow>().Where(dtrow1 => (DateTime.Compare(dtEndDate, DateTime.Parse(dtrow1[StrReportType + "created"].ToString())) >= 0 &&
                                    DateTime.Compare(dtstartDate, DateTime.Parse(dtrow1[StrReportType + "created"].ToString())) <= 0)).Count();
                            }

                            DataRow secondsrow = dtable.NewRow();
                            // "dd-MMM-yy" takes its month abbreviation from the current culture.
                            secondsrow["Day"] = dtstartDate.Date.ToString("dd-MMM-yy");
                            secondsrow["Total Count"] = intCount;
                            dtable.Rows.Add(secondsrow);
                            // The next bucket starts one second after this one ends. A range from
                            // midnight on one day to 23:59:59 two days later gives three rows, and
                            // the loop ends once the start passes the end.
                            dtstartDate = dtEndDateValue.AddSeconds(1);

                        }
                    }

                }
                #endregion
                #region Weeksegment
                else if (GrowthChartDisplay.GrowthReportType.ToLower() == "week")
                {
                    dtable.Columns.Add("Week", typeof(string));
                    dtable.Columns.Add("Total Count", typeof(int));
                    if (allnames.ToList().Count > 0)
                    {
                        // Weeks end on Saturday. Each bucket runs from its start moment through
                        // the end of the next Saturday, or through that same Saturday when the
                        // start already falls on one.
                        DayOfWeek GrowthWeekStart = DayOfWeek.Saturday;
                        DateTime dtStartDateValue = dtstartDate;
                        while (dtstartDate < dtEndDate)
                        {

                            // This moves only dtstartDate forward. dtStartDateValue keeps the
                            // bucket's first moment, so the partial first week is still counted
                            // from the real range start.
                            while (dtstartDate.DayOfWeek != GrowthWeekStart)
                            {
                                dtstartDate = dtstartDate.AddDays(1);
                            }
                            dtStartDateValue = dtStartDateValue;
                            DateTime dtEndDateValue = dtstartDate.AddHours(23).AddMinutes(59).AddSeconds(59);
                            // Clamping to the range end trims the last week. For a range from a
                            // Wednesday to the following Tuesday, the first row covers Wednesday
                            // to Saturday and the second Sunday to Tuesday. The second bucket is
                            // clamped because its Saturday lies past the range end.
                            if (dtEndDateValue >= dtEndDate)
                            {
                                dtEndDateValue = dtEndDate;
                            }
                            int intCount = 0;
                            string Range = string.Empty;
                            if (boolOutDateRange)
                            {
                                intCount = dtsource.Rows.Cast<DataRow>().Where(dtrow1 => (DateTime.Compare(dtEndDateValue, DateTime.Parse(dtrow1[StrReportType + "created"].ToString())) >= 0 &&
                                    DateTime.Compare(dtStartDateValue, DateTime.Parse(dtrow1[StrReportType + "created"].ToString())) <= 0)).Count();
                                // The label shows both bucket ends as dates only, separated by "
                                // To   ".
                                Range = String.Format("{0}   To   {1}", dtStartDateValue.Date.ToString("dd-MMM-yy"), dtEndDateValue.Date.ToString("dd-MMM-yy"));
                            }
                            else
                            {
                                intCount = dtsource.Rows.Cast<DataRow>().Where(dtrow1 => (DateTime.Compare(dtEndDateValue, DateTime.Parse(dtrow1[StrReportType + "created"].ToString())) >= 0)
                                     ).Count();
                                Range = dtEndDateValue.Date.ToString("dd-MMM-yy");
                            }
                            dtrow = dtable.NewRow();
                            dtrow["Week"] = Range;
                            dtrow["Total Count"] = intCount;
                            dtable.Rows.Add(dtrow);
                            // Starting one second after the clamped end puts the next start past
                            // dtEndDate, which ends the loop after the last partial week.
                            dtstartDate = dtEndDateValue.AddSeconds(1); ;
                            dtStartDateValue = dtstartDate;
                        }

                    }

                }
                #endregion
                #region Monthsegment
                else if (GrowthChartDisplay.GrowthReportType.ToLower() == "month")
                {
                    dtable.Columns.Add("Month", typeof(string));
                    dtable.Columns.Add("Total Count", typeof(int));
                    if (allnames.ToList().Count > 0)
                    {
                        DateTime dtStartDateValue = dtstartDate;
                        while (dtstartDate < dtEndDate)
                        {
                            int intCount = 0;
                            // The time of day is dropped, so the first month bucket counts from
                            // midnight of the range's start day, even when a time was parsed.
                            DateTime dtStartDateOfMonth = new DateTime(dtstartDate.Year, dtstartDate.Month, dtstartDate.Day);
                            // The bucket ends on the last calendar day of the start's month, using
                            // DaysInMonth to allow for 28- to 31-day months and leap years.
                            DateTime dtEndDateOfMonth = new DateTime(dtstartDate.Year, dtstartDate.Month, DateTime.DaysInMonth(dtstartDate.Year, dtstartDate.Month));
                            dtStartDateValue = dtStartDateOfMonth;
                            dtEndDateOfMonth = dtEndDateOfMonth.AddHours(23).AddMinutes(59).AddSeconds(59);
                            // The bucket end is clamped to the range end. A range from the 15th of
                            // one month to the 10th two months later gives three rows: the 15th to
                            // month end, the whole next month, and the 1st to the 10th.
                            if (dtEndDateOfMonth >= dtEndDate)
                            {
                                dtEndDateOfMonth = dtEndDate;
                            }
                            string Months = string.Empty;
                            if (boolOutDateRange)
                            {
                                intCount = dtsource.Rows.Cast<DataRow>().Where(dtrow1 => (DateTime.Compare(dtEndDateOfMonth, DateTime.Parse(dtrow1[StrReportType + "created"].ToString())) >= 0 &&
                                 DateTime.Compare(dtStartDateValue, DateTime.Parse(dtrow1[StrReportType + "created"].ToString())) <= 0)).Count();
                                Months = String.Format("{0}   To   {1}", dtStartDateValue.Date.ToString("dd-MMM-yy"), dtEndDateOfMonth.Date.ToString("dd-MMM-yy"));
                            }
                            else
                            {
                                intCount = dtsource.Rows.Cast<DataRow>().Where(dtrow1 => (DateTime.Compare(dtEndDateOfMonth, DateTime.Parse(dtrow1[StrReportType + "created"].ToString())) >= 0)).Count();
                                Months = dtEndDateOfMonth.Date.ToString("dd-MMM-yy"); ;
                            }
                            DataRow thirdsrow = dtable.NewRow();
                            thirdsrow["Month"] = Months;
                            thirdsrow["Total Count"] = intCount;
                            dtable.Rows.Add(thirdsrow);
                            // One second past 23:59:59 on the month's last day is midnight on the
                            // 1st of the next month, so later buckets are whole calendar months.
                            dtstartDate = dtEndDateOfMonth.AddSeconds(1);
                        }
                    }

                }
                #endregion
                #region Year
                else if (GrowthChartDisplay.GrowthReportType.ToLower() == "year")
                {
                    dtable.Columns.Add("Year", typeof(string));
                    dtable.Columns.Add("Total Count", typeof(int));
                    if (allnames.ToList().Count > 0)
                    {
                        DateTime dtStartDateValue = dtstartDate;

                        while (dtstartDate < dtEndDate)
                        {
                            int intCount = 0;
                            // As with months, the first bucket starts at midnight of the start
                            // day. Its end is 31 December of that year at 23:59:59, clamped to the
                            // range end.
                            DateTime dtStartDateOfMonth = new DateTime(dtstartDate.Year, dtstartDate.Month, dtstartDate.Day);
                            DateTime dtEndDateOfMonth = new DateTime(dtstartDate.Year, 12, DateTime.DaysInMonth(dtstartDate.Year, 12));
                            dtStartDateValue = dtStartDateOfMonth;
                            dtEndDateOfMonth = dtEndDateOfMonth.AddHours(23).AddMinutes(59).AddSeconds(59);
                            if (dtEndDateOfMonth >= dtEndDate)
                            {
                                dtEndDateOfMonth = dtEndDate;
                            }
                            string Month = string.Empty;
                            if (boolOutDateRange)
                            {
                                intCount = dtsource.Rows.Cast<DataRow>().Where(dtrow1 => (DateTime.Compare(dtEndDateOfMonth, DateTime.Parse(dtrow1[StrReportType + "created"].ToString())) >= 0 &&
                                 DateTime.Compare(dtStartDateValue, DateTime.Parse(dtrow1[StrReportType + "created"].ToString())) <= 0)).Count();
                                Month = String.Format("{0}   To   {1}", dtStartDateValue.Date.ToString("dd-MMM-yy"), dtEndDateOfMonth.Date.ToString("dd-MMM-yy"));
                            }
                            else
                            {
                                intCount = dtsource.Rows.Cast<DataRow>().Where(dtrow1 => (DateTime.Compare(dtEndDateOfMonth, DateTime.Parse(dtrow1[StrReportType + "created"].ToString())) >= 0)).Count();
                                Month = dtEndDateOfMonth.Date.ToString("dd-MMM-yy"); ;
                            }
                            DataRow ystsrow = dtable.NewRow();
                            ystsrow["Year"] = Month;
                            ystsrow["Total Count"] = intCount;
                            dtable.Rows.Add(ystsrow);
                            // Later buckets begin on 1 January, so a range running across three
                            // calendar years gives up to three rows, the first and last of them
                            // partial.
                            dtstartDate = dtEndDateOfMonth.AddSeconds(1);
                        }
                    }
                }
                #endregion
                #region DayOfWeek
                else if (GrowthChartDisplay.GrowthReportType.ToLower() == "day of week")
                {
                    if (allnames.ToList().Count > 0)
                    {
                        // These names are matched against DayOfWeek.ToString(), which gives the
                        // English enum names whatever the culture. The seven rows run from Sunday
                        // to Saturday even when their counts are zero.
                        string[] dayofweekarray = new string[] { "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" };
                        dtable.Columns.Add("Day of Week", typeof(string));
                        dtable.Columns.Add("Total Count", typeof(int));

                        foreach (string day in dayofweekarray)
                        {
                            dtrow = dtable.NewRow();
                            int intcount = 0;
                            if (boolOutDateRange)
                            {
                                // This counts the objects created within the date range on
                                // that weekday.
                                intcount = dtsource.Rows.Cast<DataRow>().Where(dtrow1 => (DateTime.Compare(dtEndDate, DateTime.Parse(dtrow1[StrReportType + "created"].ToString())) >= 0 &&
                                    DateTime.Compare(dtstartDate, DateTime.Parse(dtrow1[StrReportType + "created"].ToString())) <= 0 && String.Compare(day, DateTime.Parse(dtrow1[StrReportType + "created"].ToString()).DayOfWeek.ToString()) == 0)).Count();
                            }
                            else
                            {
                                intcount = dtsource.Rows.Cast<DataRow>().Where(dtrow1 => (DateTime.Compare(dtEndDate, DateTime.Parse(dtrow1[StrReportType + "created"].ToString())) >= 0)).Count();
                            }
                            dtrow["Day of Week"] = day;
                            dtrow["Total Count"] = intcount;
                            dtable.Rows.Add(dtrow);
                        }
                    }
                }
                #endregion
                #region MonthOfYear
                else if (GrowthChartDisplay.GrowthReportType.ToLower() == "month of year")
                {
                    string[] monthsofyear = new string[] { "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" };
                    dtable.Columns.Add("Month of Year", typeof(string));
                    dtable.Columns.Add("Total Count", typeof(int));
                    if (allnames.ToList().Count > 0)
                    {
                        // The loop index 1 to 12 is compared with DateTime.Month and picks the
                        // label at index month - 1. For example, 3 matches March creations and is
                        // labelled "March".
                        for (int month = 1; month <= monthsofyear.ToList().Count; month++)
                        {
                            dtrow = dtable.NewRow();
                            int intcount = 0;
                            if (boolOutDateRange)
                            {
                                // Like the weekday grouping, this counts the objects created
                                // within the date range in that month.
                                intcount = dtsource.Rows.Cast<DataRow>().Where(dtrow1 => (DateTime.Compare(dtEndDate, DateTime.Parse(dtrow1[StrReportType + "created"].ToString())) >= 0 &&
                                    DateTime.Compare(dtstartDate, DateTime.Parse(dtrow1[StrReportType + "created"].ToString())) <= 0 && month == DateTime.Parse(dtrow1[StrReportType + "created"].ToString()).Month)).Count();
                            }
                            else
                            {
                                intcount = dtsource.Rows.Cast<DataRow>().Where(dtrow1 => (DateTime.Compare(dtEndDate, DateTime.Parse(dtrow1[StrReportType + "created"].ToString())) >= 0)).Count();
                            }
                            dtrow["Month of Year"] = monthsofyear[month - 1];
                            dtrow["Total Count"] = intcount;
                            dtable.Rows.Add(dtrow);
                        }
                    }
                }
                #endregion
                else
                {
                    // Any other grouping text falls back to daily buckets. The logic is the same
                    // as for "day", but the labels come from ToShortDateString in the current
                    // culture's short date format.
                    if (allnames.ToList().Count > 0)
                    {
                        dtable.Columns.Add("Day", typeof(string));
                        dtable.Columns.Add("Total Count", typeof(int));

                        while (dtstartDate < dtEndDate)
                        {
                            DateTime dtStartDateValue = dtstartDate;
                            DateTime dtEndDateValue = dtstartDate.AddHours(23).AddMinutes(59).AddSeconds(59);
                            int intCount = 0;
                            if (boolOutDateRange)
                            {
                                intCount = dtsource.Rows.Cast<DataRow>().Where(dtrow1 => (DateTime.Compare(dtEndDateValue, DateTime.Parse(dtrow1[StrReportType + "created"].ToString())) >= 0 &&
                                    DateTime.Compare(dtStartDateValue, DateTime.Parse(dtrow1[StrReportType + "created"].ToString())) <= 0)).Count();
                            }
                            else
                            {
                                intCount = dtsource.Rows.Cast<DataRow>().Where(dtrow1 => (DateTime.Compare(dtEndDate, DateTime.Parse(dtrow1[StrReportType + "created"].ToString())) >= 0 &&
                                    DateTime.Compare(dtstartDate, DateTime.Parse(dtrow1[StrReportType + "created"].ToString())) <= 0)).Count();
                            }
                            DataRow secondsrow = dtable.NewRow();
                            secondsrow["Day"] = dtstartDate.ToShortDateString();
                            secondsrow["Total Count"] = intCount;
                            dtable.Rows.Add(secondsrow);
                            dtstartDate = dtEndDateValue.AddSeconds(1);
                        }
                    }
                }

            }
            catch(Exception ex)
            {
                // Only the exception message is logged, and execution goes on to the return. Rows
                // already added stay: a created value that fails to parse during hour 5 leaves the
                // hourly table with rows for hours 0 to 4.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmOutputDisplay", "GetGrowthofAnalyticsfromDatatable", ex.Message);
            }
            #endregion
            // The caller gets whatever was built. Any bucket whose label and count were written
            // before a failure is kept in the table.
            return dtable;
        }
        #endregion
    }
}

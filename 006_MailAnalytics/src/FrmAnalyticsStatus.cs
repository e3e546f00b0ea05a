/*
 * Turns the stored inbox input settings into Exchange Web Services search filters on each item's
 * received time, and passes the chosen time format and value back to the caller.
 * GetResponseTimeInputs walks Valuestore.UserinboxinputDetails and works out calendar boundaries
 * from today's date. It then matches the DateRange label to build a lower bound, an upper bound
 * and an And collection of them, all returned through ref parameters. Errors raised while handling
 * an entry are caught and written to the error log, and the filters keep whatever they held
 * before.
 */
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Windows.Forms;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;

namespace Mail_Analytics
{
    public partial class FrmAnalyticsStatus : Form
    {
        /// <summary>
        /// Callers pass existing filters and strings by ref. With an empty input list nothing is
        /// changed. With several entries each one overwrites the outputs, so the last entry's
        /// values are what come back. Labels are compared after ToLower, so "Last Week" and "last
        /// week" both match.
        /// </summary>
        public static void GetResponseTimeInputs(ref SearchFilter Greaterthan, ref SearchFilter Lessthan, ref SearchFilter Filter, ref string timeformat, ref string timevalue)
        {
            foreach (var setinput in Valuestore.UserinboxinputDetails)
            {
                // These are set before the try block, so the time settings are returned even when
                // the date label matches no branch or a date fails to convert.
                timeformat = setinput.TimeFormat;
                timevalue = setinput.TimeValue;
                var today = DateTime.Today;
                var yesterday = today.AddDays(-1);
                // DayOfWeek counts Sunday as 0, so weeks start on Sunday: a Wednesday (3) steps
                // back three days.
                var CurrentweekSDate = today.AddDays(-(int)(today.DayOfWeek));
                // This is one second before the next Sunday, which is Saturday 23:59:59.
                var CurrentweekEDate = CurrentweekSDate.AddDays(7).AddSeconds(-1);
                var lastweekSDate = CurrentweekSDate.AddDays(-7);
                var lastweekEDate = CurrentweekSDate.AddSeconds(-1);
                // Subtracting Day - 1 lands on the first of the month: the 15th steps back 14
                // days.
                var CurrmonthSDate = today.AddDays(-(int)(today.Day - 1));
                // AddMonths copes with months of 28 to 31 days, and the end is the last second
                // before the next month's first.
                var CurrmonthEDate = CurrmonthSDate.AddMonths(1).AddSeconds(-1);
                var LastmonthSDate = CurrmonthSDate.AddMonths(-1);
                var LastmonthEDate = CurrmonthSDate.AddSeconds(-1);

                var Todate = today;
                DateTime FromDate;
                DateTime ToDate;

                try
                {
                    // In this branch ToDate holds the lower bound (midnight six days ago) and
                    // FromDate the upper bound (today 23:59:59). That spans seven calendar days,
                    // counting today.
                    if (setinput.DateRange.ToLower() == "last 7 days")
                    {
                        FromDate = today;
                        ToDate = Convert.ToDateTime(today.AddDays(-6)).Date;
                        FromDate = Convert.ToDateTime(FromDate).Date;
                        // Truncating with .Date and then adding one day less one second turns a
                        // midnight value into 23:59:59 of the same day. Most upper bounds below
                        // are set this way.
                        FromDate = FromDate.AddDays(1).AddSeconds(-1);
                        ToDate = Convert.ToDateTime(ToDate).Date;
                        Greaterthan = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, ToDate);
                        Lessthan = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, FromDate);
                        Filter = new SearchFilter.SearchFilterCollection(LogicalOperator.And,
                            Greaterthan, Lessthan);
                    }
                    else if (setinput.DateRange.ToLower() == "today")
                    {
                        FromDate = today;
                        // Todate is pushed to 23:59:59, but the .Date call below truncates it back
                        // to midnight. The range is therefore today 00:00:00 (ToDate) to today
                        // 23:59:59 (FromDate).
                        Todate = Todate.AddHours(23).AddMinutes(59).AddSeconds(59);
                        ToDate = Todate;
                        FromDate = Convert.ToDateTime(FromDate).Date;
                        FromDate = FromDate.AddDays(1).AddSeconds(-1);
                        ToDate = Convert.ToDateTime(ToDate).Date;
                        Greaterthan = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, ToDate);
                        Lessthan = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, FromDate);
                        Filter = new SearchFilter.SearchFilterCollection(LogicalOperator.And,
                            Greaterthan, Lessthan);
                    }
                    else if (setinput.DateRange.ToLower() == "yesterday")
                    {
                        FromDate = yesterday;
                        // The same steps as "today", shifted one day back: the range is yesterday
                        // 00:00:00 to 23:59:59.
                        Todate = yesterday.AddHours(23).AddMinutes(59).AddSeconds(59);
                        ToDate = Todate;
                        FromDate = Convert.ToDateTime(FromDate).Date;
                        FromDate = FromDate.AddDays(1).AddSeconds(-1);
                        ToDate = Convert.ToDateTime(ToDate).Date;
                        Greaterthan = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, ToDate);
                        Lessthan = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, FromDate);
                        Filter = new SearchFilter.SearchFilterCollection(LogicalOperator.And,
                            Greaterthan, Lessthan);
                    }
                    else if (setinput.DateRange.ToLower() == "thisweek" || setinput.DateRange.ToLower() == "this week")
                    {
                        FromDate = CurrentweekSDate;
                        ToDate = CurrentweekEDate;
                        ToDate = Convert.ToDateTime(ToDate).Date;
                        FromDate = Convert.ToDateTime(FromDate).Date;
                        // Re-extending after .Date keeps the Saturday 23:59:59 end, although
                        // CurrentweekEDate already carried that time.
                        ToDate = ToDate.AddDays(1).AddSeconds(-1);
                        Greaterthan = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, FromDate);
                        Lessthan = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, ToDate);
                        Filter = new SearchFilter.SearchFilterCollection(LogicalOperator.And,
                            Greaterthan, Lessthan);
                    }
                    else if (setinput.DateRange.ToLower() == "lastweek" || setinput.DateRange.ToLower() == "last week")
                    {
                        // The range runs from the Sunday seven days before this week's start to
                        // the Saturday just before it.
                        FromDate = lastweekSDate;
                        ToDate = lastweekEDate;
                        ToDate = Convert.ToDateTime(ToDate).Date;
                        FromDate = Convert.ToDateTime(FromDate).Date;
                        ToDate = ToDate.AddDays(1).AddSeconds(-1);
                        Greaterthan = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, FromDate);
                        Lessthan = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, ToDate);
                        Filter = new SearchFilter.SearchFilterCollection(LogicalOperator.And,
                            Greaterthan, Lessthan);
                    }
                    else if (setinput.DateRange.ToLower() == "thismonth" || setinput.DateRange.ToLower() == "this month")
                    {
                        FromDate = CurrmonthSDate;
                        ToDate = CurrmonthEDate;
                        ToDate = Convert.ToDateTime(ToDate).Date;
                        FromDate = Convert.ToDateTime(FromDate).Date;
                        ToDate = ToDate.AddDays(1).AddSeconds(-1);
                        Greaterthan = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, FromDate);
                        Lessthan = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, ToDate);
                        Filter = new SearchFilter.SearchFilterCollection(LogicalOperator.And,
                            Greaterthan, Lessthan);
                    }
                    else if (setinput.DateRange.ToLower() == "lastmonth" || setinput.DateRange.ToLower() == "last month")
                    {
                        // The range is the first to the last day of the previous month. In
                        // January, AddMonths(-1) gives December of the year before.
                        FromDate = LastmonthSDate;
                        ToDate = LastmonthEDate;
                        ToDate = Convert.ToDateTime(ToDate).Date;
                        FromDate = Convert.ToDateTime(FromDate).Date;
                        ToDate = ToDate.AddDays(1).AddSeconds(-1);
                        Greaterthan = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, FromDate);
                        Lessthan = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, ToDate);
                        Filter = new SearchFilter.SearchFilterCollection(LogicalOperator.And,
                            Greaterthan, Lessthan);
                    }
                    else if (setinput.DateRange.ToLower() == "between" || setinput.DateRange.ToLower() == "custom")
                    {
                        // The label is logged before any parsing, so the log shows the custom
                        // range that was attempted even if a conversion below throws.
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "custom-1", setinput.DateRange.ToLower());
                        // A value that cannot be converted throws, and the catch below logs it.
                        // The ref filters keep what they held, because they are assigned only
                        // after both dates convert.
                        ToDate = Convert.ToDateTime(setinput.ToDate);
                        ToDate = Convert.ToDateTime(ToDate).Date;
                        ToDate = ToDate.AddDays(1).AddSeconds(-1);
                        FromDate = Convert.ToDateTime(setinput.FromDate);
                        FromDate = Convert.ToDateTime(FromDate).Date;
                        Greaterthan = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, FromDate);
                        Lessthan = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, ToDate);
                        Filter = new SearchFilter.SearchFilterCollection(LogicalOperator.And,
                            Greaterthan, Lessthan);
                    }
                    else if (setinput.DateRange.ToLower() == "on or before")
                    {
                        // This option reads the single chosen day from FromDate, and the upper
                        // bound becomes that day's 23:59:59.
                        ToDate = Convert.ToDateTime(setinput.FromDate);
                        ToDate = Convert.ToDateTime(ToDate).Date;
                        ToDate = ToDate.AddDays(1).AddSeconds(-1);
                        FromDate = ToDate.AddYears(-10);
                        FromDate = Convert.ToDateTime(FromDate).Date;
                        Lessthan = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, ToDate);
                        Greaterthan = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, FromDate);
                        // The collection wraps only the upper bound, so the search has no lower
                        // limit on received time.
                        Filter = new SearchFilter.SearchFilterCollection(LogicalOperator.And,
                             Lessthan);
                    }
                    else if (setinput.DateRange.ToLower() == "on or after")
                    {
                        FromDate = Convert.ToDateTime(setinput.FromDate);
                        FromDate = Convert.ToDateTime(FromDate).Date;
                        ToDate = DateTime.Now;
                        Greaterthan = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, FromDate);
                        Lessthan = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, ToDate);
                        // Only the lower bound goes into the collection, so items received after
                        // the moment of the call still match.
                        Filter = new SearchFilter.SearchFilterCollection(LogicalOperator.And,
                            Greaterthan);
                    }
                    else if (setinput.DateRange.ToLower() == "on")
                    {
                        // The range covers the whole chosen day, from midnight to 23:59:59.
                        FromDate = Convert.ToDateTime(setinput.FromDate);
                        FromDate = Convert.ToDateTime(FromDate).Date;
                        ToDate = FromDate;
                        ToDate = ToDate.Date;
                        ToDate = ToDate.AddDays(1).AddSeconds(-1);
                        Greaterthan = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, FromDate);
                        Lessthan = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, ToDate);
                        Filter = new SearchFilter.SearchFilterCollection(LogicalOperator.And,
                              Greaterthan, Lessthan);
                    }
                }
                catch (System.Exception ex)
                {
                    // The catch sits inside the loop, so later entries are still processed after
                    // one fails.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Getconversationreportinbox", ex.Message);
                }
            }
        }
    }
}

/*
 * Turns a named reporting period into a from/to date pair and records the dates that count as
 * non-working for mail reports. SetPeriodRange picks the range from a case-insensitive keyword and
 * adds the day itself for one-day periods. Except for the resource mailbox usage report, it then
 * hands the range to AddNonWorkingDates. That method walks every calendar day in the range and,
 * for each dayNames entry, adds the days whose weekday ResolveDayOfWeek names. All additions go
 * into the shared Valuestore.DateListMailsOnNonWorkingHours collection.
 */
using System;
using System.Linq;
using Pelvera.Office.Application.Logging;
using MailSuite.Support;
using System.Windows.Forms;

namespace ExchgTaskRunner
{
    public partial class ExchgTaskRunner : Form
    {
        /// <summary>
        /// An unrecognised keyword leaves FromDate and ToDate both at today's midnight, and a null
        /// WeekValue throws on ToLower. DateValue1 is read only by "on" and "between", and
        /// DateValue2 only by "between".
        /// </summary>
        private void SetPeriodRange(string WeekValue, string DateValue1, string DateValue2)
        {
            DateTime Today_Date = System.DateTime.Today;
            DateTime Yesterday_Date = new DateTime(Today_Date.Year, Today_Date.Month, Today_Date.Day).Date.AddSeconds(-1);
            // DayOfWeek counts Sunday as 0, so on a Wednesday this subtracts 3 days and lands on
            // the Sunday that opens the week.
            DateTime Week_StartDate = System.DateTime.Today.AddDays(-(int)Today_Date.DayOfWeek);
            DateTime Week_EndDate = Week_StartDate.AddDays(7).AddSeconds(-1);
            DateTime LastWeek_StartDate = Week_StartDate.AddDays(-7);
            DateTime LastWeek_EndDate = Week_StartDate.AddSeconds(-1);
            // On the 14th, AddDays(1 - 14) goes back 13 days to the 1st. The month end is one
            // second before the next month's 1st.
            DateTime Month_StartDate = Today_Date.AddDays(1 - Today_Date.Day);
            DateTime Month_EndDate = Month_StartDate.AddMonths(1).AddSeconds(-1);
            DateTime LastMonth_StartDate = Month_StartDate.AddMonths(-1);
            DateTime LastMonth_EndDate = Month_StartDate.AddSeconds(-1);
            DateTime FromDate = Today_Date;
            DateTime ToDate = Today_Date;

            // Month_EndDate serves only as a temporary here. With today as day 0, going back 6
            // days gives a seven-day span that ends today.
            if (WeekValue.ToLower() == "last 7 days")
            {
                ToDate = new DateTime(Today_Date.Year, Today_Date.Month, Today_Date.Day).Date;
                Month_EndDate = Today_Date.AddDays(-6);

                FromDate = new DateTime(Month_EndDate.Year, Month_EndDate.Month, Month_EndDate.Day).Date;
            }
            else if (WeekValue.ToLower() == "today")
            {
                FromDate = new DateTime(Today_Date.Year, Today_Date.Month, Today_Date.Day).Date;
                // Adding 23 h, 59 min and 59 s to midnight makes ToDate the last second of the
                // day.
                Month_EndDate = Today_Date.AddHours(23);
                Month_EndDate = Month_EndDate.AddMinutes(59);
                ToDate = Month_EndDate.AddSeconds(59);
                // The single day is added to the shared list directly, whether or not its weekday
                // appears in dayNames.
                Valuestore.DateListMailsOnNonWorkingHours.Add(FromDate.Date);
            }
            else if (WeekValue.ToLower() == "yesterday")
            {
                FromDate = new DateTime(Yesterday_Date.Year, Yesterday_Date.Month, Yesterday_Date.Day).Date;
                Month_EndDate = FromDate.AddHours(23);
                Month_EndDate = Month_EndDate.AddMinutes(59);
                ToDate = Month_EndDate.AddSeconds(59);
                Valuestore.DateListMailsOnNonWorkingHours.Add(FromDate.Date);
            }
            else if (WeekValue.ToLower() == "on")
            {
                // Convert.ToDateTime parses with the current culture and throws FormatException
                // for text it can't read.
                Week_EndDate = Convert.ToDateTime(DateValue1);
                FromDate = new DateTime(Week_EndDate.Year, Week_EndDate.Month, Week_EndDate.Day).Date;
                Week_EndDate = FromDate.AddHours(23);
                Week_EndDate = Week_EndDate.AddMinutes(59);
                ToDate = Week_EndDate.AddSeconds(59);
                Valuestore.DateListMailsOnNonWorkingHours.Add(FromDate.Date);
            }
            else if (WeekValue.ToLower() == "thisweek" || WeekValue.ToLower() == "this week")
            {
                FromDate = new DateTime(Week_StartDate.Year, Week_StartDate.Month, Week_StartDate.Day).Date;
                // The week end of Saturday 23:59:59 is cut to Saturday's date, so ToDate is
                // Saturday at midnight. AddNonWorkingDates compares dates only, so Saturday is
                // still included there.
                ToDate = new DateTime(Week_EndDate.Year, Week_EndDate.Month, Week_EndDate.Day).Date;
            }
            else if (WeekValue.ToLower() == "lastweek" || WeekValue.ToLower() == "last week")
            {
                FromDate = new DateTime(LastWeek_StartDate.Year, LastWeek_StartDate.Month, LastWeek_StartDate.Day).Date;
                ToDate = new DateTime(LastWeek_EndDate.Year, LastWeek_EndDate.Month, LastWeek_EndDate.Day).Date;
            }
            else if (WeekValue.ToLower() == "thismonth" || WeekValue.ToLower() == "this month")
            {
                FromDate = new DateTime(Month_StartDate.Year, Month_StartDate.Month, Month_StartDate.Day).Date;
                ToDate = new DateTime(Month_EndDate.Year, Month_EndDate.Month, Month_EndDate.Day).Date;
            }
            else if (WeekValue.ToLower() == "lastmonth" || WeekValue.ToLower() == "last month")
            {
                FromDate = new DateTime(LastMonth_StartDate.Year, LastMonth_StartDate.Month, LastMonth_StartDate.Day).Date;
                ToDate = new DateTime(LastMonth_EndDate.Year, LastMonth_EndDate.Month, LastMonth_EndDate.Day).Date;
            }
            else if (WeekValue.ToLower() == "between")
            {
                // The order of the two dates is not checked. If DateValue2 falls two or more days
                // before DateValue1, the day count in AddNonWorkingDates goes negative and
                // Enumerable.Range throws.
                Week_EndDate = Convert.ToDateTime(DateValue1);
                FromDate = new DateTime(Week_EndDate.Year, Week_EndDate.Month, Week_EndDate.Day).Date;
                Week_EndDate = Convert.ToDateTime(DateValue2);
                ToDate = new DateTime(Week_EndDate.Year, Week_EndDate.Month, Week_EndDate.Day).Date;

            }
            // The resource mailbox usage report skips the weekday scan, so for it only the
            // single-day additions above reach the list.
            if (ExchgTaskRunner.ReportName != "Resource Mailbox Usage")
                AddNonWorkingDates(FromDate, ToDate);
        }
        private void AddNonWorkingDates(DateTime fromDate, DateTime toDate)
        {
            string LOGMETHODNAME = "WeekHolidaysDateEnumeration";
            // Each dayNames entry must contain a weekday name. Otherwise day stays empty, and
            // Enum.Parse in the filter throws ArgumentException outside the try below.
            foreach (string days in this.dayNames)
            {
                DateTime firstDay = new DateTime(fromDate.Year, fromDate.Month, fromDate.Day).Date;
                DateTime lastDay = new DateTime(toDate.Year, toDate.Month, toDate.Day).Date;
                string day = string.Empty;
                ResolveDayOfWeek(days, ref day);
                // Both ends are inclusive: a Sunday-to-Saturday range gives 1 + 6 = 7 dates, and a
                // Saturday entry lets exactly one of them through the filter.
                foreach (DateTime nonWorkingDay in (from first in Enumerable.Range(0, 1 + lastDay.Subtract(firstDay).Days).Select(delegate (int d)
                                                                                                                      {
                                                                                                                          return firstDay.AddDays(d);
                                                                                                                      }).ToArray<DateTime>()
                                               where first.DayOfWeek == (DayOfWeek)Enum.Parse(typeof(DayOfWeek), day)
                                               select first).ToList<DateTime>())
                {
                    // A failed Add is logged under the fixed method name, and the loop moves on to
                    // the next date.
                    try
                    {
                        Valuestore.DateListMailsOnNonWorkingHours.Add(nonWorkingDay.Date);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(this.logSource, LOGMETHODNAME, ex.Message);
                    }
                }
            }
        }
        private void ResolveDayOfWeek(string _days, ref string DateList_Days)
        {
            // Matching is a case-insensitive substring test checked from Sunday onward, so an
            // entry holding two day names resolves to the earlier one in this order. With no
            // match, DateList_Days keeps the value passed in.
            if (_days.ToLower().Contains("sunday"))
                DateList_Days = DayOfWeek.Sunday.ToString();
            else if (_days.ToLower().Contains("monday"))
                DateList_Days = DayOfWeek.Monday.ToString();
            else if (_days.ToLower().Contains("tuesday"))
                DateList_Days = DayOfWeek.Tuesday.ToString();
            else if (_days.ToLower().Contains("wednesday"))
                DateList_Days = DayOfWeek.Wednesday.ToString();
            else if (_days.ToLower().Contains("thursday"))
                DateList_Days = DayOfWeek.Thursday.ToString();
            else if (_days.ToLower().Contains("friday"))
                DateList_Days = DayOfWeek.Friday.ToString();
            else if (_days.ToLower().Contains("saturday"))
                DateList_Days = DayOfWeek.Saturday.ToString();
        }
    }
}

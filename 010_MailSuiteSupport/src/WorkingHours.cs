using System;
using System.Collections.Generic;
using System.Linq;

namespace MailSuite.Support
{
    public class WorkingHours
    {
        /// <summary>
        /// Elapsed working time between two moments, in whole minutes because seconds are dropped.
        /// Returns zero when dtStart is after dtEnd.
        /// </summary>
        public static TimeSpan CalculateBusinessHours(DateTime dtStart, DateTime dtEnd, int StartHour, int StartMin, int EndHour, int EndMin, List<DayOfWeek> WeeklyHolidays, List<DateTime> PublicHolidays)
        {
            TimeSpan rtnTime = new TimeSpan();
            if (dtStart > dtEnd)
                return rtnTime;

            // Widens the range to whole days so GetBusinessDays counts both end days.
            DateTime workingDtEnd = new DateTime(dtEnd.Year, dtEnd.Month, dtEnd.Day, 23, 59, 59);
            DateTime workingDt = new DateTime(dtStart.Year, dtStart.Month, dtStart.Day, 0, 0, 0);
            int days = 0;

            // Compares midnight with 23:59:59, and those always differ.
            bool isSameDay = (workingDt == workingDtEnd);

            days = GetBusinessDays(workingDt, workingDtEnd, WeeklyHolidays, PublicHolidays);
            TimeSpan t1 = new TimeSpan(0, dtStart.Hour, dtStart.Minute, 0);
            workingDt = workingDt + t1;

            t1 = new TimeSpan(0, dtEnd.Hour, dtEnd.Minute, 0);
            workingDtEnd = workingDtEnd + t1;

            // The first day is measured from the later of the start moment and opening time up to
            // closing time.
            DateTime firstDayEndDate = new DateTime(workingDt.Year, workingDt.Month, workingDt.Day, EndHour, EndMin, 0); //E+
            DateTime firstDayStartDate = new DateTime(workingDt.Year, workingDt.Month, workingDt.Day, StartHour, StartMin, 0); //S+
            int firstDayWorkingPeriod = GetWorkingPeriodPerDay(workingDt, firstDayEndDate, firstDayStartDate);

            DateTime lastDayEndDate = new DateTime(workingDtEnd.Year, workingDtEnd.Month, workingDtEnd.Day, EndHour, EndMin, 0); //E+
            // This bound uses StartHour with zero minutes.
            DateTime lastDayStartDate = new DateTime(workingDtEnd.Year, workingDtEnd.Month, workingDtEnd.Day, StartHour, 0, 0); //S+
            int lastDayworkperiod = GetWorkingPeriodLastDay(workingDtEnd, lastDayEndDate, lastDayStartDate);

            int totalTimeDiff = 0;
            if (isSameDay)
            {
                if (days != 0)
                {
                    TimeSpan startEnd = firstDayEndDate - firstDayStartDate;

                    // Length of one working day in seconds, e.g. 09:00 to 17:30 gives 30600.
                    int workingDaySeconds = startEnd.Days * 24 * 60 * 60 + startEnd.Hours * 60 * 60 + startEnd.Minutes * 60 + startEnd.Seconds;

                    totalTimeDiff = firstDayWorkingPeriod + lastDayworkperiod - workingDaySeconds;
                }
            }
            else if (days > 1)
            {
                // Days between the first and last count a fixed 32400 seconds each, e.g. 4
                // business days with 2 full middle days add 64800 to the two end-day amounts.
                totalTimeDiff = (days - 2) * (9 * 60 * 60) + firstDayWorkingPeriod + lastDayworkperiod;
            }

            rtnTime = TimeSpan.FromSeconds(totalTimeDiff);
            return rtnTime;

        }

        /// <summary>
        /// Full weeks count five days each; only the remaining days are checked against
        /// WeeklyHolidays. For example 10 dates give 5 for one week plus a weekday check of 3
        /// further days.
        /// </summary>
        static int GetBusinessDays(DateTime originalStart, DateTime originalEnd, List<DayOfWeek> WeeklyHolidays, List<DateTime> PublicHolidays)
        {
            //	e.g. start date = 26 Jun, end date = 28 Jun (same working week)
            //	e.g. start date = 24 Jun (Wed), end date = 1 Jul (Mon) (different week)

            TimeSpan span = originalEnd - originalStart;
            // Inclusive count; a span of 3 days means 4 dates.
            int noOfDates = span.Days + 1;
            int businessDays = (noOfDates / 7) * 5;
            int extraDays = noOfDates % 7;

            while (extraDays > 0)
            {
                // Steps forward from the start, so after the loop originalStart points past the
                // days checked.
                DayOfWeek dayOfWeek = (DayOfWeek)Enum.Parse(typeof(DayOfWeek), originalStart.DayOfWeek.ToString());

                if (!WeeklyHolidays.Contains(dayOfWeek))
                    businessDays += 1;

                TimeSpan oneDay = new TimeSpan(1, 0, 0, 0);
                originalStart = originalStart + oneDay;
                extraDays--;
            }

            if (PublicHolidays.Count > 0)
            {
                foreach (DateTime Pholiday in PublicHolidays)
                {
                    // Holidays are tested against the advanced start and against originalEnd.
                    if (Pholiday >= originalStart && Pholiday < originalEnd)
                        businessDays -= 1;
                }
            }

            return businessDays;
        }

        /// <summary>
        /// Seconds from the later of start and opening time up to stop; zero when stop is before
        /// start.
        /// </summary>
        static int GetWorkingPeriodPerDay(DateTime start, DateTime stop, DateTime sStartTime)
        {
            if (stop < start)
                return 0;

            int dayOfWeek = (int)Enum.Parse(typeof(DayOfWeek), start.DayOfWeek.ToString());
            if ((dayOfWeek == 1) && (dayOfWeek == 7))
                return 0;

            if (start < sStartTime)
                start = sStartTime;

            TimeSpan span = stop - start;

            return span.Days * 24 * 60 * 60 + span.Hours * 60 * 60 + span.Minutes * 60 + span.Seconds;
        }

        /// <summary>
        /// Seconds from the given bound up to the earlier of start and stop; zero when the bound is
        /// after start.
        /// </summary>
        static int GetWorkingPeriodLastDay(DateTime start, DateTime stop, DateTime sEndTime)
        {
            if (sEndTime > start)
                return 0;

            int dayOfWeek = (int)Enum.Parse(typeof(DayOfWeek), start.DayOfWeek.ToString());
            if ((dayOfWeek == 1) && (dayOfWeek == 7))
                return 0;

            if (start > stop)
                start = stop;

            TimeSpan span = start - sEndTime;

            return span.Days * 24 * 60 * 60 + span.Hours * 60 * 60 + span.Minutes * 60 + span.Seconds;
        }



        /// <summary>
        /// Working time between two moments in either order. Days in dates or days are skipped, and
        /// both ends are clamped to opening hours.
        /// </summary>
        public static TimeSpan BusinessTimeDelta(DateTime start, DateTime stop, List<DateTime> dates, List<DayOfWeek> days, int startHour, int startMin, int endHour, int endMin)
        {
            // Return a zero timespan if the dates are equal (nothing elapsed)
            if (start == stop) return TimeSpan.Zero;

            // In case the end time is before the start time, reverse the order
            if (start > stop)
            {
                DateTime swap = start;
                start = stop;
                stop = swap;
            }

            // Calculate start bound 
            // This is used for comparisons against the date in question
            DateTime OpenAtStart = StartOfBusiness(start, startHour, startMin);
            // Open and close bounds are taken from the start date and reused below for the daily
            // length.
            DateTime CloseAtStart = CloseOfBusiness(start, endHour, endMin);

            // None business time from start also needs to be removed
            if (start < OpenAtStart)
                start = OpenAtStart;

            // None business time from stop also needs to be removed
            if (start > CloseAtStart)
                start = CloseAtStart;

            // In case start in working time, click remaining working time
            TimeSpan remainingStart = CloseAtStart - start;
            bool isStartWorkday = true;

            // If starting on a non-workday, do not clock any time
            if (!IsWorkday(start, dates, days))
            {
                isStartWorkday = false;
                remainingStart = TimeSpan.Zero;
            }

            // Calculate end bound 
            // This is used for comparisons against the date in question
            DateTime OpenAtStop = StartOfBusiness(stop, startHour, startMin);
            DateTime CloseAtStop = CloseOfBusiness(stop, endHour, endMin);

            // None business time from start also needs to be removed
            if (stop < OpenAtStop)
                stop = OpenAtStop;

            // None business time from stop also needs to be removed
            if (stop > CloseAtStop)
                stop = CloseAtStop;

            // in case stop is in working time, click time between start of day and now
            TimeSpan timeToStop;
            // When stop sits exactly at opening time, a whole day after opening is counted.
            timeToStop = default(TimeSpan);
            if (stop > OpenAtStop)
            {
                timeToStop = stop - OpenAtStop;
            }
            else
            {
                // Stop equals OpenAtStop here, so this adds 24 hours.
                timeToStop = stop.AddDays(1) - OpenAtStop;
            }

            // If stop is on a non-workday, no additional time needs to be clocked
            if (!IsWorkday(stop, dates, days))
                timeToStop = TimeSpan.Zero;

            // Return early in case start and stop are on the same day
            if (start.Date == stop.Date)
            {
                // Same-day ranges ignore holiday status of the stop day and use clamped start and
                // stop directly.
                if (!isStartWorkday) return TimeSpan.Zero;
                return stop - start;
            }

            // Sum up the time on days between start and stop
            TimeSpan inBetweenDays = TimeSpan.Zero;
            TimeSpan businessDay = TimeSpan.Zero;

            // When do the business hours end each day?
            if (CloseAtStart > OpenAtStart)
            {
                // When closing is not after opening, hours are treated as running past midnight,
                // e.g. 22:00 to 06:00 gives 8 hours.
                businessDay = CloseAtStart - OpenAtStart;
            }
            else
            {
                businessDay = CloseAtStart.AddDays(1) - OpenAtStart;
            }

            // Counts only whole days strictly between the start and stop days.
            for (DateTime day = OpenAtStart.AddDays(1); day < OpenAtStop; day = day.AddDays(1))
            {
                if (IsWorkday(day, dates, days))
                    inBetweenDays += businessDay;
            }

            // Calculate the total time in business hours from start to end
            return remainingStart + timeToStop + inBetweenDays;
        }

        /// <summary>
        /// A day is a workday unless its weekday is listed or its date, ignoring time, is in dates.
        /// </summary>
        public static bool IsWorkday(DateTime date, List<DateTime> dates, List<DayOfWeek> days)
        {
            // Start by checking if the day is a holiday
            if (days.Contains(date.DayOfWeek))
                return false;

            // Closings are always full day. No need to check time boundaries.
            if (dates.Contains(date.Date))
                return false;

            // Nothing found. So it must be a workday!
            return true;
        }

        /// <summary>
        /// Keeps the date, drops its time and sets seconds to zero; out-of-range hour or minute
        /// values throw.
        /// </summary>
        public static DateTime StartOfBusiness(DateTime date, int startHour, int startMin)
        {
            return new DateTime(date.Year, date.Month, date.Day, startHour, startMin, 0);
        }
        public static DateTime CloseOfBusiness(DateTime date, int endHour, int endMin)
        {
            return new DateTime(date.Year, date.Month, date.Day, endHour, endMin, 0);
        }
    }
}

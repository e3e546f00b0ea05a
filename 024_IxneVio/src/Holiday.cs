/*
 * Carries one holiday setup: chosen dates, week-off days, and work hours stored end first, then
 * start.
 */
using System;
using System.Collections.Generic;
using static Pelvera.Office.Application.Logging.ErrorLog;

namespace IxneVio
{
    public class Holiday
    {
        public List<DateTime> DatesPack { get; set; }
        public List<DayOfWeek> WeekOff { get; set; }
        public TimeSpan[] WorkHours { get; set; }
    }
}

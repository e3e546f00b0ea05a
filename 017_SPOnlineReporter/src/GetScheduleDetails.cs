/*
 * Holds one set of schedule settings as plain text, in a data-only class of string properties;
 * callers fill and read each value directly, and nothing here converts or checks them.
 */
namespace SPOnlineReporter
{
    /// <summary>
    /// Every property is null until it is set, and any string is accepted.
    /// </summary>
    public class GetScheduleDetails
    {

        public string TaskName { get; set; }
        public string EnableDefaultScheduleParameter { get; set; }
        public string StopTaskIfStillRunning { get; set; }
        public string RepeatedDuration { get; set; }
        public string RepeatedCount { get; set; }
        /// <summary>
        /// Yes/no values like this one are strings, so any test against them depends on the exact
        /// text stored.
        /// </summary>
        public string IsRepeated { get; set; }
        public string HasEndDate { get; set; }
        /// <summary>
        /// Dates and times are kept as text, with no format enforced.
        /// </summary>
        public string StartDate { get; set; }
        public string IdleInterval { get; set; }
        public string WeeksInterval { get; set; }
        public string StartTime { get; set; }
        public string DaysInterval { get; set; }
        public string DayOfMonth { get; set; }
        public string UserName { get; set; }
        public string EnableSchedule { get; set; }
        public string ScheduleTaskType { get; set; }
        public string ScheduleParameter { get; set; }
        public string ScheduleRunType { get; set; }
        public string SelectedWeekDays { get; set; }
        public string WeekDays { get; set; }
        public string WeekPart { get; set; }
        public string SelectedMonths { get; set; }
        public string OptDayChecked { get; set; }
        public string ScheduleType { get; set; }
    }
}

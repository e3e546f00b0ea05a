using System;

namespace PelveraTaskScheduler
{
    /// <summary>
    /// When a scheduled task runs. Which members count depends on ScheduleRunType.
    /// </summary>
    public class ScheduleTrigger
    {
        public ScheduleTrigger()
        {
            StartDateTime = DateTime.Now;
            DaysInterval = 1;
            WeeksInterval = 1;
            EnableSchedule = true;
        }

        public ScheduleTaskRunType ScheduleRunType { get; set; }

        /// <summary>
        /// First run (date and time of day).
        /// </summary>
        public DateTime StartDateTime { get; set; }

        public int DaysInterval { get; set; }

        public int WeeksInterval { get; set; }

        /// <summary>
        /// Day names, e.g. "MONDAY | FRIDAY".
        /// </summary>
        public string SelectedWeekDays { get; set; }

        /// <summary>
        /// Day(s) of the month, e.g. "15".
        /// </summary>
        public string DaysOfMonth { get; set; }

        /// <summary>
        /// Month names, e.g. "JANUARY | JULY".
        /// </summary>
        public string SelectedMonths { get; set; }

        /// <summary>
        /// Week of the month: first, second, third, fourth or last.
        /// </summary>
        public string SelectedWeekParts { get; set; }

        public bool EnableSchedule { get; set; }

        /// <summary>
        /// Idle minutes before the task starts.
        /// </summary>
        public int IdleInterval { get; set; }
    }
}

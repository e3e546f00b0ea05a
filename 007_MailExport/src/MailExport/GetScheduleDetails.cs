/*
 * Holds the settings of one schedule as a plain bag of string auto-properties, with no checks,
 * conversion or behaviour, so every flag, date, count and interval arrives and leaves as text that
 * callers must read and parse themselves.
 */
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using MailExport;
namespace MailExport
{
    /// <summary>
    /// Every property starts as null until set, and no property constrains or depends on another.
    /// </summary>
    public class GetScheduleDetails
    {
        public string TaskName
        {
            get;
            set ;
        }
        /// <summary>
        /// Yes/no settings like this one are strings rather than bools, so any value, including
        /// empty text, is accepted unchanged.
        /// </summary>
        public string EnableDefaultScheduleParameter
        {
            get;
            set;
        }
        public string StopTaskIfStillRunning
        {
            get;
            set;
        }
        /// <summary>
        /// Neither the duration nor the count below carries a unit or range here; interpreting them
        /// falls to whoever reads them.
        /// </summary>
        public string RepeatedDuration
        {
            get;
            set;
        }
        public string RepeatedCount
        {
            get;
            set;
        }
        public string IsRepeated
        {
            get;
            set;
        }
        public string HasEndDate
        {
            get;
            set;
        }
        /// <summary>
        /// No date or time format is enforced on this value or on StartTime.
        /// </summary>
        public string StartDate
        {
            get;
            set;
        }
        public string IdleInterval
        {
            get;
            set;
        }
        public string WeeksInterval
        {
            get;
            set;
        }
        public string StartTime
        {
            get;
            set;
        }
        public string DaysInterval
        {
            get;
            set;
        }
        public string DayOfMonth
        {
            get;
            set;
        }
        public string UserName
        {
            get;
            set;
        }
        public string EnableSchedule
        {
            get;
            set;
        }
        public string ScheduleTaskType
        {
            get;
            set;
        }
        public string ScheduleParameter
        {
            get;
            set;
        }
        public string ScheduleRunType
        {
            get;
            set;
        }
        /// <summary>
        /// This property and WeekDays are stored independently; nothing keeps them consistent.
        /// </summary>
        public string SelectedWeekDays
        {
            get;
            set;
        }
        public string WeekDays
        {
            get;
            set;
        }
        public string WeekPart
        {
            get;
            set;
        }
        public string SelectedMonths
        {
            get;
            set;
        }
        public string OptDayChecked
        {
            get;
            set;
        }
        /// <summary>
        /// This property is kept apart from ScheduleTaskType and ScheduleRunType, with no link
        /// between them in this class.
        /// </summary>
        public string ScheduleType
        {
            get;
            set;
        }
    }
}

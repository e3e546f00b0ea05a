namespace PelveraTaskScheduler
{
    /// <summary>
    /// The kinds of schedule a task runs on. The wizards name each kind in several ways; every other
    /// name is an alias of the kind's first member.
    /// </summary>
    public enum ScheduleTaskRunType
    {
        /// <summary>Once, at StartDateTime.</summary>
        Once = 0,
        OneTime = Once,
        ONETIME = Once,
        ONCE = Once,
        RunOnce = Once,
        OnTime = Once,
        OnDate = Once,
        TASK_TIME_TRIGGER_ONCE = Once,
        Once_Scheduler = Once,

        /// <summary>Every DaysInterval days, at the time of StartDateTime.</summary>
        Daily = 1,
        DAILY = Daily,
        OnDaily = Daily,
        DailyRecurring = Daily,
        Days = Daily,
        EveryDay = Daily,
        TASK_TRIGGER_DAILY = Daily,
        Daily_Scheduler = Daily,

        /// <summary>On SelectedWeekDays of every WeeksInterval weeks.</summary>
        Weekly = 2,
        WEEKLY = Weekly,
        OnWeekly = Weekly,
        Weeks = Weekly,
        TASK_TRIGGER_WEEKLY = Weekly,
        Weekly_Scheduler = Weekly,

        /// <summary>On DaysOfMonth of SelectedMonths.</summary>
        Monthly = 3,
        MONTHLY = Monthly,
        OnMonthly = Monthly,
        Months = Monthly,
        MonthDays = Monthly,
        MonthlyByDays = Monthly,
        MonthlyOnAParticularDay = Monthly,
        Monthly_on = Monthly,
        Monthly_Scheduler = Monthly,

        /// <summary>On SelectedWeekDays of the SelectedWeekParts week (first … last) of SelectedMonths.</summary>
        MonthlyDOW = 4,
        MONTHLYDOW = MonthlyDOW,
        MonthWeekDays = MonthlyDOW,
        MonthlyByWeeks = MonthlyDOW,
        MonthlyByDayWeek = MonthlyDOW,
        Monthly_DayofWeek = MonthlyDOW,
        MonthlyRelative = MonthlyDOW,
        MonthlyOnAParticularWeekday = MonthlyDOW,
        MonthlyDayOccurence = MonthlyDOW,
        Monthlyoccur = MonthlyDOW,
        OnMonthlyWeekDays = MonthlyDOW,
        Monthlyon_day = MonthlyDOW,
        MonthlyDay = MonthlyDOW,
        Hourly = MonthlyDOW,

        /// <summary>When the system starts.</summary>
        AtSystemStartup = 5,
        AtSystemstartup = AtSystemStartup,
        AtSystemStart = AtSystemStartup,
        At_System_Startup = AtSystemStartup,
        OnSystemStartUp = AtSystemStartup,
        OnSystemStart = AtSystemStartup,
        StartsAtSystemStartup = AtSystemStartup,
        RunOnceAtSystemStartup = AtSystemStartup,
        AtStartUp = AtSystemStartup,
        AtStartup = AtSystemStartup,
        OnStartup = AtSystemStartup,
        Startup = AtSystemStartup,
        SYSTEM_STARTUP = AtSystemStartup,
        ONSHUTDOWN = AtSystemStartup,
        AtSystemStartUp_Scheduler = AtSystemStartup,

        /// <summary>When the user logs on.</summary>
        AtLogon = 6,
        OnLogon = AtLogon,
        ONLOGON = AtLogon,
        Logon = AtLogon,
        LOGON = AtLogon,
        At_Logon = AtLogon,
        StartsAtLogon = AtLogon,
        RunOnceAtLogon = AtLogon,
        AtLogOn_Scheduler = AtLogon,

        /// <summary>When the computer has been idle for IdleInterval minutes.</summary>
        OnIdle = 7,
        Onidle = OnIdle,
        ONIDLE = OnIdle,
        Idle = OnIdle,
        IDLE = OnIdle,
        WhenIdle = OnIdle,
        When_Idle = OnIdle,
        OnlyWhenIdle = OnIdle,
        UserIdle = OnIdle,
        StartsAtIdle = OnIdle,
        IdleTimeTrigger = OnIdle,
        WhenIdle_Scheduler = OnIdle,

        /// <summary>Only when started by hand: no trigger.</summary>
        ManuallyRun = 8
    }
}

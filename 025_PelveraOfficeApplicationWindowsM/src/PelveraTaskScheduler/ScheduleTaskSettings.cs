using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Win32.TaskScheduler;

namespace PelveraTaskScheduler
{
    /// <summary>
    /// A scheduled task that starts a task runner: its name, the account it runs as, its triggers and
    /// actions. SaveSettings registers it with the Windows Task Scheduler; the wizards also keep it as
    /// ScheduleDetails.xml in the task's settings folder, which LoadScheduleSettings reads back.
    /// </summary>
    public class ScheduleTaskSettings
    {
        /// <summary>
        /// Product folder under CommonDocuments, and the config folder under CommonApplicationData
        /// whose settings.xml may move the data folder (AppdataFolder/Location).
        /// </summary>
        private const string ProductFolderName = "Pelvera Office 365 Management Suite";
        private const string SettingsFileName = "ScheduleDetails.xml";

        public ScheduleTaskSettings()
        {
            Triggers = new List<ScheduleTrigger>();
            Actions = new List<ScheduleTaskAction>();
            StartDateTime = DateTime.Now;
            EnableSchedule = true;
        }

        public string ScheduleTaskName { get; set; }

        /// <summary>
        /// Account the task runs as; empty runs it as the user who is logged on.
        /// </summary>
        public string UserName { get; set; }

        public string Password { get; set; }

        public bool EnableSchedule { get; set; }

        /// <summary>
        /// Runs the task only while the computer is idle.
        /// </summary>
        public bool IsRunOnIdleOnly { get; set; }

        /// <summary>
        /// Idle time the task waits for, e.g. "10 Minutes".
        /// </summary>
        public string IdleInterval { get; set; }

        public DateTime StartDateTime { get; set; }

        public List<ScheduleTrigger> Triggers { get; set; }

        public List<ScheduleTaskAction> Actions { get; set; }

        /// <summary>
        /// Registers the task with the Windows Task Scheduler, replacing one of the same name.
        /// Returns false with the reason in message where that fails (no scheduler, access denied, …).
        /// </summary>
        public bool SaveSettings(ref string message)
        {
            try
            {
                using (TaskService service = Connect())
                {
                    TaskDefinition definition = service.NewTask();
                    definition.RegistrationInfo.Description = ScheduleTaskName;
                    definition.Settings.Enabled = EnableSchedule;
                    if (IsRunOnIdleOnly)
                    {
                        definition.Settings.RunOnlyIfIdle = true;
                        definition.Settings.IdleSettings.IdleDuration = ParseIdleInterval(IdleInterval);
                    }
                    foreach (ScheduleTrigger trigger in Triggers)
                    {
                        Trigger newTrigger = CreateTrigger(trigger);
                        if (newTrigger != null)
                        {
                            definition.Triggers.Add(newTrigger);
                        }
                    }
                    foreach (ScheduleTaskAction action in Actions)
                    {
                        definition.Actions.Add(new ExecAction(action.ScheduleTaskRunnerAbsolutePath, action.ScheduleTaskRunnerArguments, Path.GetDirectoryName(action.ScheduleTaskRunnerAbsolutePath)));
                    }
                    if (string.IsNullOrEmpty(UserName))
                    {
                        service.RootFolder.RegisterTaskDefinition(ScheduleTaskName, definition, TaskCreation.CreateOrUpdate, null, null, TaskLogonType.InteractiveToken);
                    }
                    else
                    {
                        service.RootFolder.RegisterTaskDefinition(ScheduleTaskName, definition, TaskCreation.CreateOrUpdate, UserName, Password, TaskLogonType.Password);
                    }
                }
                message = string.Empty;
                return true;
            }
            catch (Exception ex)
            {
                message = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Removes the task of this name from the Windows Task Scheduler. False where there is none
        /// or the scheduler can't be reached.
        /// </summary>
        public bool DeleteTask(string taskName)
        {
            try
            {
                using (TaskService service = Connect())
                {
                    if (service.GetTask(taskName) == null)
                    {
                        return false;
                    }
                    service.RootFolder.DeleteTask(taskName, false);
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The local Windows Task Scheduler. Elsewhere the package can't reach one and a TaskService
        /// made there fails again in its finalizer, which ends the process, so none is made.
        /// </summary>
        private static TaskService Connect()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                throw new PlatformNotSupportedException("The Windows Task Scheduler can't be reached on this system.");
            }
            return new TaskService();
        }

        /// <summary>
        /// Writes these settings (all but the password) to the XML file at filePath.
        /// </summary>
        public void SaveTaskSettingsToXMLFile(string filePath)
        {
            XElement triggers = new XElement("Triggers",
                Triggers.Select(t => new XElement("ScheduleTrigger",
                    new XElement("ScheduleRunType", RunTypeName(t.ScheduleRunType)),
                    new XElement("StartDateTime", t.StartDateTime.ToString("s", CultureInfo.InvariantCulture)),
                    new XElement("DaysInterval", t.DaysInterval),
                    new XElement("WeeksInterval", t.WeeksInterval),
                    new XElement("SelectedWeekDays", t.SelectedWeekDays),
                    new XElement("DaysOfMonth", t.DaysOfMonth),
                    new XElement("SelectedMonths", t.SelectedMonths),
                    new XElement("SelectedWeekParts", t.SelectedWeekParts),
                    new XElement("EnableSchedule", t.EnableSchedule),
                    new XElement("IdleInterval", t.IdleInterval))));
            XElement actions = new XElement("Actions",
                Actions.Select(a => new XElement("ScheduleTaskAction",
                    new XElement("ScheduleTaskRunnerAbsolutePath", a.ScheduleTaskRunnerAbsolutePath),
                    new XElement("ScheduleTaskRunnerArguments", a.ScheduleTaskRunnerArguments))));
            XDocument document = new XDocument(new XElement("ScheduleTaskSettings",
                new XElement("ScheduleTaskName", ScheduleTaskName),
                new XElement("UserName", UserName),
                new XElement("EnableSchedule", EnableSchedule),
                new XElement("IsRunOnIdleOnly", IsRunOnIdleOnly),
                new XElement("IdleInterval", IdleInterval),
                new XElement("StartDateTime", StartDateTime.ToString("s", CultureInfo.InvariantCulture)),
                triggers,
                actions));
            string folder = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            document.Save(filePath);
        }

        /// <summary>
        /// Reads back the settings of the task of this name from its ScheduleDetails.xml, which the
        /// wizards keep in the task's folder under "Task Settings". Null where there is none.
        /// </summary>
        public ScheduleTaskSettings LoadScheduleSettings(string taskName)
        {
            string filePath = FindSettingsFile(taskName);
            if (filePath == null)
            {
                return null;
            }
            XElement root = XDocument.Load(filePath).Root;
            ScheduleTaskSettings settings = new ScheduleTaskSettings();
            settings.ScheduleTaskName = (string)root.Element("ScheduleTaskName") ?? taskName;
            settings.UserName = (string)root.Element("UserName");
            settings.EnableSchedule = (bool?)root.Element("EnableSchedule") ?? true;
            settings.IsRunOnIdleOnly = (bool?)root.Element("IsRunOnIdleOnly") ?? false;
            settings.IdleInterval = (string)root.Element("IdleInterval");
            settings.StartDateTime = (DateTime?)root.Element("StartDateTime") ?? settings.StartDateTime;
            foreach (XElement t in root.Elements("Triggers").Elements("ScheduleTrigger"))
            {
                ScheduleTrigger trigger = new ScheduleTrigger();
                trigger.ScheduleRunType = (ScheduleTaskRunType)Enum.Parse(typeof(ScheduleTaskRunType), (string)t.Element("ScheduleRunType"));
                trigger.StartDateTime = (DateTime?)t.Element("StartDateTime") ?? trigger.StartDateTime;
                trigger.DaysInterval = (int?)t.Element("DaysInterval") ?? trigger.DaysInterval;
                trigger.WeeksInterval = (int?)t.Element("WeeksInterval") ?? trigger.WeeksInterval;
                trigger.SelectedWeekDays = (string)t.Element("SelectedWeekDays");
                trigger.DaysOfMonth = (string)t.Element("DaysOfMonth");
                trigger.SelectedMonths = (string)t.Element("SelectedMonths");
                trigger.SelectedWeekParts = (string)t.Element("SelectedWeekParts");
                trigger.EnableSchedule = (bool?)t.Element("EnableSchedule") ?? true;
                trigger.IdleInterval = (int?)t.Element("IdleInterval") ?? 0;
                settings.Triggers.Add(trigger);
            }
            foreach (XElement a in root.Elements("Actions").Elements("ScheduleTaskAction"))
            {
                settings.Actions.Add(new ScheduleTaskAction
                {
                    ScheduleTaskRunnerAbsolutePath = (string)a.Element("ScheduleTaskRunnerAbsolutePath"),
                    ScheduleTaskRunnerArguments = (string)a.Element("ScheduleTaskRunnerArguments")
                });
            }
            return settings;
        }

        /// <summary>
        /// The task's ScheduleDetails.xml: "Task Settings\&lt;kind&gt;\&lt;task&gt;\" under the data folder
        /// that settings.xml names, else under CommonDocuments.
        /// </summary>
        private static string FindSettingsFile(string taskName)
        {
            List<string> roots = new List<string>();
            string configFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", ProductFolderName, "6x", "Config", "settings.xml");
            if (File.Exists(configFile))
            {
                roots.AddRange(XDocument.Load(configFile).Descendants("AppdataFolder").Select(e => (string)e.Element("Location")).Where(l => !string.IsNullOrEmpty(l)));
            }
            roots.Add(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), ProductFolderName));
            foreach (string root in roots)
            {
                string taskSettings = Path.Combine(root, "Task Settings");
                if (!Directory.Exists(taskSettings))
                {
                    continue;
                }
                foreach (string kind in Directory.GetDirectories(taskSettings))
                {
                    string filePath = Path.Combine(kind, taskName, SettingsFileName);
                    if (File.Exists(filePath))
                    {
                        return filePath;
                    }
                }
            }
            return null;
        }

        private static string RunTypeName(ScheduleTaskRunType runType)
        {
            switch (runType)
            {
                case ScheduleTaskRunType.Once: return nameof(ScheduleTaskRunType.Once);
                case ScheduleTaskRunType.Daily: return nameof(ScheduleTaskRunType.Daily);
                case ScheduleTaskRunType.Weekly: return nameof(ScheduleTaskRunType.Weekly);
                case ScheduleTaskRunType.Monthly: return nameof(ScheduleTaskRunType.Monthly);
                case ScheduleTaskRunType.MonthlyDOW: return nameof(ScheduleTaskRunType.MonthlyDOW);
                case ScheduleTaskRunType.AtSystemStartup: return nameof(ScheduleTaskRunType.AtSystemStartup);
                case ScheduleTaskRunType.AtLogon: return nameof(ScheduleTaskRunType.AtLogon);
                case ScheduleTaskRunType.OnIdle: return nameof(ScheduleTaskRunType.OnIdle);
                default: return nameof(ScheduleTaskRunType.ManuallyRun);
            }
        }

        /// <summary>
        /// The Task Scheduler trigger for one ScheduleTrigger; none for a task that is only run by hand.
        /// </summary>
        private static Trigger CreateTrigger(ScheduleTrigger trigger)
        {
            Trigger newTrigger;
            switch (trigger.ScheduleRunType)
            {
                case ScheduleTaskRunType.Once:
                    newTrigger = new TimeTrigger(trigger.StartDateTime);
                    break;
                case ScheduleTaskRunType.Daily:
                    newTrigger = new DailyTrigger((short)Math.Max(1, trigger.DaysInterval));
                    break;
                case ScheduleTaskRunType.Weekly:
                    newTrigger = new WeeklyTrigger(ParseWeekDays(trigger.SelectedWeekDays), (short)Math.Max(1, trigger.WeeksInterval));
                    break;
                case ScheduleTaskRunType.Monthly:
                    MonthlyTrigger monthly = new MonthlyTrigger(1, ParseMonths(trigger.SelectedMonths));
                    monthly.DaysOfMonth = (trigger.DaysOfMonth ?? "1").Split(new[] { ',', '|', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(d => int.Parse(d, CultureInfo.InvariantCulture)).ToArray();
                    newTrigger = monthly;
                    break;
                case ScheduleTaskRunType.MonthlyDOW:
                    newTrigger = new MonthlyDOWTrigger(ParseWeekDays(trigger.SelectedWeekDays), ParseMonths(trigger.SelectedMonths), ParseWeekPart(trigger.SelectedWeekParts));
                    break;
                case ScheduleTaskRunType.AtSystemStartup:
                    newTrigger = new BootTrigger();
                    break;
                case ScheduleTaskRunType.AtLogon:
                    newTrigger = new LogonTrigger();
                    break;
                case ScheduleTaskRunType.OnIdle:
                    newTrigger = new IdleTrigger();
                    break;
                default:
                    return null;
            }
            if (trigger.ScheduleRunType != ScheduleTaskRunType.AtSystemStartup && trigger.ScheduleRunType != ScheduleTaskRunType.AtLogon)
            {
                newTrigger.StartBoundary = trigger.StartDateTime;
            }
            newTrigger.Enabled = trigger.EnableSchedule;
            return newTrigger;
        }

        /// <summary>
        /// "MONDAY | FRIDAY" (or comma-separated); all days where none is given.
        /// </summary>
        private static DaysOfTheWeek ParseWeekDays(string weekDays)
        {
            DaysOfTheWeek days = 0;
            foreach (string day in SplitNames(weekDays))
            {
                foreach (DaysOfTheWeek value in new[] { DaysOfTheWeek.Sunday, DaysOfTheWeek.Monday, DaysOfTheWeek.Tuesday, DaysOfTheWeek.Wednesday, DaysOfTheWeek.Thursday, DaysOfTheWeek.Friday, DaysOfTheWeek.Saturday })
                {
                    if (value.ToString().StartsWith(day.Substring(0, Math.Min(3, day.Length)), StringComparison.OrdinalIgnoreCase))
                    {
                        days |= value;
                    }
                }
            }
            return days == 0 ? DaysOfTheWeek.AllDays : days;
        }

        /// <summary>
        /// "JANUARY | JULY" (or comma-separated); all months where none is given.
        /// </summary>
        private static MonthsOfTheYear ParseMonths(string months)
        {
            MonthsOfTheYear result = 0;
            foreach (string month in SplitNames(months))
            {
                for (int i = 1; i <= 12; i++)
                {
                    string name = CultureInfo.InvariantCulture.DateTimeFormat.GetMonthName(i);
                    if (name.StartsWith(month.Substring(0, Math.Min(3, month.Length)), StringComparison.OrdinalIgnoreCase))
                    {
                        result |= (MonthsOfTheYear)(1 << (i - 1));
                    }
                }
            }
            return result == 0 ? MonthsOfTheYear.AllMonths : result;
        }

        private static WhichWeek ParseWeekPart(string weekPart)
        {
            switch ((weekPart ?? string.Empty).Trim().ToLowerInvariant())
            {
                case "second": return WhichWeek.SecondWeek;
                case "third": return WhichWeek.ThirdWeek;
                case "fourth": return WhichWeek.FourthWeek;
                case "last": return WhichWeek.LastWeek;
                default: return WhichWeek.FirstWeek;
            }
        }

        private static IEnumerable<string> SplitNames(string names)
        {
            return (names ?? string.Empty).Split(new[] { '|', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(n => n.Trim()).Where(n => n.Length > 0);
        }

        /// <summary>
        /// "10 Minutes" (or a bare number of minutes) as a time span; ten minutes where unreadable.
        /// </summary>
        private static TimeSpan ParseIdleInterval(string idleInterval)
        {
            int minutes;
            string number = (idleInterval ?? string.Empty).Trim().Split(' ')[0];
            return TimeSpan.FromMinutes(int.TryParse(number, out minutes) && minutes > 0 ? minutes : 10);
        }
    }
}

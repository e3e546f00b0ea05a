/*
 * Loads a saved report task and its schedule back into the TaskScheduler form for editing.
 * LoadFromXml passes the task name in editName to GetXMLDetails. GetXMLDetails finds the task,
 * recipients and events files, either under the Location given in settings.xml or under a fixed
 * folder in the common documents folder. It then fills the shared taskDetails, taskRecipients,
 * taskEvents, fromDate and endDate fields, plus a recipient dictionary in Valuestore. SelectReport
 * uses the loaded category header and report name to select a node in trwReports, while
 * LoadFromXmlNew loads the schedule for editName and FillScheduleProperties shows its first
 * trigger. Most methods catch exceptions and write them to ErrorLog instead of rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using MailSuite.Support;
using PelveraTaskScheduler;
using ErrorLog = Pelvera.Office.Application.Logging.ErrorLog;


namespace SPOnlineReporter
{

    public partial class TaskScheduler : Form
    {

        #region FillTaskDetails

        /// <summary>
        /// To fill saved task in xml file.
        /// </summary>
        private TaskXmlDetails GetXMLDetails(string Filepath, string settingspath, string name)
        {
            string methodName = "GetXmlDetails";
            try
            {
                // Reset the shared results first so taskDetails and both lists hold only this
                // task's data. If a later step throws, the caller gets this fresh object plus
                // whatever was filled before the failure.
                taskDetails = new TaskXmlDetails();
                taskEvents.Clear();
                taskRecipients.Clear();

                string tasksettingpath = string.Empty;
                string RecipientSettingpath = string.Empty;
                string EventsSettings = string.Empty;

                // Filepath and settingspath are rebuilt here from the common application data
                // folder, so the values the caller passes in do not change which files are read.
                // The config folder is created if it is missing.
                Filepath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera",
                                    "Pelvera Office 365 Management Suite", "6x", "Config");

                if (!Directory.Exists(Filepath))
                    Directory.CreateDirectory(Filepath);

                settingspath = string.Format("{0}\\settings.xml", Filepath);

                // Without settings.xml, all three files sit in a folder named after the task under
                // the common documents folder. For name "Report1" they are Report1\Report1.xml,
                // Report1\Recipients.xml and Report1\Events.xml.
                if (!File.Exists(settingspath))
                {


                    tasksettingpath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "SPOnlineReporter", name, name, ".xml");
                    RecipientSettingpath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "SPOnlineReporter", name, "Recipients", ".xml");
                    EventsSettings = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "SPOnlineReporter", name, "Events", ".xml");


                }
                else
                {
                    XDocument xdoc = XDocument.Load(settingspath);
                    // Each AppdataFolder element overwrites the three paths, so the last one with
                    // a readable Location wins. An element without Location is logged and keeps
                    // the earlier paths. With no such element the paths stay empty, the Load below
                    // throws, and the outer catch ends the method.
                    foreach (XElement xEmail in xdoc.Descendants("AppdataFolder"))
                    {
                        try
                        {
                            tasksettingpath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}{5}", xEmail.Element("Location").Value, "Task Settings", "SPOnlineReporter", name, name, ".xml");
                            RecipientSettingpath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}{5}", xEmail.Element("Location").Value, "Task Settings", "SPOnlineReporter", name, "Recipients", ".xml");
                            EventsSettings = string.Format("{0}\\{1}\\{2}\\{3}\\{4}{5}", xEmail.Element("Location").Value, "Task Settings", "SPOnlineReporter", name, "Events", ".xml");

                        }
                        catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, methodName, ex.Message); }
                    }
                }

                // Unlike the recipients and events files, the task file is loaded without an
                // existence check. A missing file goes straight to the outer catch, and the caller
                // gets the default taskDetails.
                XDocument document = XDocument.Load(tasksettingpath);
                // Every TaskProperties element is read into the same object, so later elements
                // overwrite earlier ones. Fields are read in order. A missing required element
                // (its Value throws) or a bool.Parse on text other than true/false stops this
                // element at that field: earlier fields are kept and later ones keep their
                // defaults.
                foreach (XElement xTask in document.Descendants("TaskProperties"))
                {
                    try
                    {
                        taskDetails.Description = xTask.Element("Description").Value;

                        taskDetails.EmailAttachmentFormat = xTask.Element("EmailAttachmentFormat").Value;

                        taskDetails.EmailBodyText = xTask.Element("EmailBodyText").Value;

                        // strCustomFields1 is optional; when the element is missing, the exception
                        // is swallowed without a log entry.
                        try
                        {
                            taskDetails.strCustomFields1 = xTask.Element("strCustomFields1").Value;
                        }
                        catch (Exception)
                        {
                        }
                        taskDetails.EmailChecked = bool.Parse(xTask.Element("EmailChecked").Value);

                        // These four owner and manual options are read as a group. The first
                        // missing or invalid value silently skips the rest. For example, a missing
                        // EmailOwnerAttachmentFormat leaves EmailOwnerCompressChecked and
                        // EmailtoManualChecked unset, although EmailtoOwnerChecked was already
                        // set.
                        try
                        {
                            taskDetails.EmailtoOwnerChecked = bool.Parse(xTask.Element("EmailtoOwnerChecked").Value);
                            taskDetails.EmailOwnerAttachmentFormat = xTask.Element("EmailOwnerAttachmentFormat").Value;
                            taskDetails.EmailOwnerCompressChecked = bool.Parse(xTask.Element("EmailOwnerCompressChecked").Value);
                            taskDetails.EmailtoManualChecked = bool.Parse(xTask.Element("EmailtoManualChecked").Value);
                        }
                        catch (Exception)
                        {
                        }


                        taskDetails.EmailCompressChecked = bool.Parse(xTask.Element("EmailCompressChecked").Value);

                        taskDetails.EmailFrom = xTask.Element("EmailFrom").Value;

                        taskDetails.EmailSubject = xTask.Element("EmailSubject").Value;

                        taskDetails.EmailTo = xTask.Element("EmailTo").Value;

                        taskDetails.ExportChecked = bool.Parse(xTask.Element("ExportChecked").Value);

                        taskDetails.ExportPath = xTask.Element("ExportPath").Value;

                        taskDetails.ScheduleReportType = xTask.Element("ScheduleReportType").Value;

                        try
                        {
                            // ScheduleReportType is compared case-sensitively against "others",
                            // "specific", "newuser" and "top", so at most one of the date blocks
                            // below runs. Each block sets the shared fromDate and endDate. A
                            // failure inside a block is logged under its own name and leaves those
                            // fields as they were.
                            if (taskDetails.ScheduleReportType == "others")
                            {
                                taskDetails.OtherReportsDateRangeOption = xTask.Element("OtherReportsDateRangeOption").Value;
                                taskDetails.OtherReportsRecentDays = int.Parse(xTask.Element("OtherReportsRecentDays").Value);
                                taskDetails.OtherReportsUserType = xTask.Element("OtherReportsUserType").Value;
                                taskDetails.UsersTypeSiteAdmin = xTask.Element("UsersTypeSiteAdmin").Value;
                                // This range is always relative to today's midnight, and no stored
                                // dates are read. With OtherReportsRecentDays 30, the start is
                                // midnight 30 days before today and the end is today's midnight.
                                taskDetails.OtherReportsStartDate = DateTime.Now.Date.AddDays(-taskDetails.OtherReportsRecentDays);
                                taskDetails.OtherReportsEndDate = DateTime.Now.Date;
                                fromDate = taskDetails.OtherReportsStartDate;
                                endDate = taskDetails.OtherReportsEndDate;
                            }
                        }
                        catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "getxmldetails_otherreports", ex.Message); }

                        taskDetails.OverwriteConditions = xTask.Element("OverwriteConditions").Value;

                        taskDetails.ReportCategory = xTask.Element("ReportCategory").Value;

                        taskDetails.ReportCategoryHeader = xTask.Element("ReportCategoryHeader").Value;

                        taskDetails.ReportHeader = xTask.Element("ReportHeader").Value;

                        taskDetails.ReportName = xTask.Element("ReportName").Value;

                        taskDetails.SmtpServer = xTask.Element("SmtpServer").Value;

                        try
                        {
                            if (taskDetails.ScheduleReportType == "specific")
                            {
                                taskDetails.SpecificReportsDateRangeOption = xTask.Element("SpecificReportsDateRangeOption").Value;
                                taskDetails.SpecificReportsUserType = xTask.Element("SpecificReportsUserType").Value;
                                taskDetails.UsersTypeSiteAdmin = xTask.Element("UsersTypeSiteAdmin").Value;
                                // The stored dates are parsed with the invariant culture, so the
                                // same file reads the same way on any machine locale. The option
                                // and both dates go to GetDateRange, and its two out values become
                                // the task's range.
                                DateTime startDate = DateTime.Parse(xTask.Element("SpecificReportsStartDate").Value, CultureInfo.InvariantCulture);
                                DateTime enddate = DateTime.Parse(xTask.Element("SpecificReportsEndDate").Value, CultureInfo.InvariantCulture);
                                // These DateTime.Now values are only initial values; the out
                                // parameters of GetDateRange replace them.
                                DateTime sdt = DateTime.Now;
                                DateTime edt = DateTime.Now;
                                GetDateRange(taskDetails.SpecificReportsDateRangeOption, startDate, enddate, out sdt, out edt);
                                taskDetails.SpecificReportsStartDate = sdt;
                                taskDetails.SpecificReportsEndDate = edt;
                                fromDate = sdt;
                                endDate = edt;
                            }
                        }
                        catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "getxmldetails_specificreports", ex.Message); }

                        try
                        {
                            if (taskDetails.ScheduleReportType == "newuser")
                            {
                                taskDetails.NewUserReportsDateRangeOption = xTask.Element("NewUserReportsDateRangeOption").Value;
                                // An empty option means a default range: the 90 days up to today's
                                // midnight. In that case the stored start and end dates are not
                                // read at all.
                                if (taskDetails.NewUserReportsDateRangeOption != "")
                                {
                                    DateTime startDate = DateTime.Parse(xTask.Element("NewUserReportsStartDate").Value, CultureInfo.InvariantCulture);
                                    DateTime enddate = DateTime.Parse(xTask.Element("NewUserReportsEndDate").Value, CultureInfo.InvariantCulture);
                                    DateTime sdt = DateTime.Now;
                                    DateTime edt = DateTime.Now;
                                    GetDateRange(taskDetails.NewUserReportsDateRangeOption, startDate, enddate, out sdt, out edt);
                                    taskDetails.NewUserReportsStartDate = sdt;
                                    taskDetails.NewUserReportsEndDate = edt;
                                    fromDate = sdt;
                                    endDate = edt;
                                }
                                else
                                {
                                    taskDetails.NewUserReportsStartDate = DateTime.Now.Date.AddDays(-90);
                                    taskDetails.NewUserReportsEndDate = DateTime.Now.Date;
                                    fromDate = taskDetails.NewUserReportsStartDate;
                                    endDate = taskDetails.NewUserReportsEndDate;
                                }
                            }
                        }
                        catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "getxmldetails_newuserreports", ex.Message); }

                        taskDetails.TenantName = xTask.Element("TenantName").Value;

                        try
                        {
                            if (taskDetails.ScheduleReportType == "top")
                            {
                                taskDetails.TopReportsDateRangeOption = xTask.Element("TopReportsDateRangeOption").Value;
                                // An invalid TopReportsTopUsers number makes int.Parse throw. The
                                // rest of this block is then skipped, including the dates, so
                                // fromDate and endDate keep their earlier values.
                                taskDetails.TopReportsTopUsers = int.Parse(xTask.Element("TopReportsTopUsers").Value);
                                DateTime startDate = DateTime.Parse(xTask.Element("TopReportsStartDate").Value, CultureInfo.InvariantCulture);
                                DateTime enddate = DateTime.Parse(xTask.Element("TopReportsEndDate").Value, CultureInfo.InvariantCulture);
                                DateTime sdt = DateTime.Now;
                                DateTime edt = DateTime.Now;
                                GetDateRange(taskDetails.TopReportsDateRangeOption, startDate, enddate, out sdt, out edt);
                                taskDetails.TopReportsStartDate = sdt;
                                taskDetails.TopReportsEndDate = edt;
                                fromDate = sdt;
                                endDate = edt;
                            }
                        }
                        catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "getxmldetails_topreports", ex.Message); }

                        // UserName is read last. It stays unset whenever an earlier required field
                        // stopped reading this element.
                        taskDetails.UserName = xTask.Element("UserName").Value;
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "getxmldetails", ex.Message);
                    }
                }


                //For Recipients selection

                if (File.Exists(RecipientSettingpath))
                {

                    // The recipients file is optional. When it is missing, taskRecipients stays
                    // empty and Valuestore.RecipientCollection keeps whatever value it had before.
                    XDocument documentSelectedrecipients = XDocument.Load(RecipientSettingpath);
                    // Each User element needs all five children. One missing any of them is logged
                    // and skipped, while the other users still load.
                    foreach (XElement xEmail in documentSelectedrecipients.Descendants("User"))
                    {
                        try
                        {
                            RecipientDetails selectUser = new RecipientDetails();
                            selectUser.displayName = xEmail.Element("displayName").Value;
                            selectUser.smtpAddress = xEmail.Element("smtpAddress").Value;
                            selectUser.distinguishedname = xEmail.Element("distinguishedname").Value;
                            selectUser.alias = xEmail.Element("alias").Value;
                            selectUser.identity = xEmail.Element("identity").Value;
                            taskRecipients.Add(selectUser);
                        }
                        catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, methodName, ex.Message); }
                    }

                    if (taskRecipients.Count > 0)
                    {
                        // The shared dictionary is rebuilt and keyed by smtpAddress, with values
                        // ordered displayName, smtpAddress, distinguishedname, alias, identity.
                        // Two users with the same smtpAddress make Add throw. The outer catch then
                        // ends the method, so events are not loaded.
                        MailSuite.Support.Valuestore.RecipientCollection = new Dictionary<string, string[]>();
                        foreach (RecipientDetails sr in taskRecipients)
                        {
                            MailSuite.Support.Valuestore.RecipientCollection.Add(sr.smtpAddress, new string[] { sr.displayName, sr.smtpAddress, sr.distinguishedname, sr.alias, sr.identity });
                        }
                    }
                    else
                    {
                        // A recipients file with no valid User sets both this form's
                        // RecipientCollection and the shared one to null, not to an empty
                        // dictionary.
                        RecipientCollection = null;
                        MailSuite.Support.Valuestore.RecipientCollection = null;
                    }
                }

                //Category & Event Settings


                List<string> events = new List<string>();
                // When there is no events file, taskEvents stays empty after the Clear above.
                if (File.Exists(EventsSettings))
                {

                    XDocument documentselectedevents = XDocument.Load(EventsSettings);
                    // Each Event element needs Category, Event and EventDisplayName. Incomplete
                    // ones are logged and skipped. The events list collects the display names in
                    // file order.
                    foreach (XElement xEmail in documentselectedevents.Descendants("Event"))
                    {
                        try
                        {
                            SelectedCategories selectCategories = new SelectedCategories();
                            selectCategories.Category = xEmail.Element("Category").Value;
                            selectCategories.Event = xEmail.Element("Event").Value;
                            selectCategories.EventDisplayName = xEmail.Element("EventDisplayName").Value;
                            taskEvents.Add(selectCategories);
                            events.Add(xEmail.Element("EventDisplayName").Value);
                        }
                        catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, methodName, ex.Message); }
                    }
                    string SelectedEventName = string.Join(",", events);
                }

            }
            catch (Exception ex)
            {
                // This catches failures to load any of the three files and duplicate recipient
                // keys. The method still returns taskDetails with whatever was filled up to that
                // point.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, methodName, ex.Message);
            }
            return taskDetails;
        }



        #region TreeViewSelectionChange
        /// <summary>
        /// To select the report in report treeview.
        /// </summary>
        private void SelectReport(TaskXmlDetails xmlDetails)
        {

            try
            {
                // Only top-level nodes are searched. Their trimmed text must equal the trimmed
                // ReportCategoryHeader exactly, case included. A null header throws, and the error
                // is logged.
                var categoryList = trwReports.Nodes.Cast<TreeNode>().Where(n => n.Text.Trim() == xmlDetails.ReportCategoryHeader.Trim());

                if (categoryList.ToList().Count > 0)
                {
                    // The first matching category is used, and inside it the first child whose
                    // trimmed text equals the trimmed ReportName. No match at either level leaves
                    // the tree selection unchanged.
                    var reportList = categoryList.ToList()[0].Nodes.Cast<TreeNode>().Where(n => n.Text.Trim() == xmlDetails.ReportName.Trim());
                    if (reportList.ToList().Count > 0)
                    {
                        trwReports.SelectedNode = reportList.ToList()[0];
                        // Focusing the tree after setting SelectedNode lets the user see the
                        // selected report.
                        trwReports.Select();
                    }
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "selectreport", ex.Message);
            }
        }
        #endregion


        #region FillTaskProperties

        /// <summary>
        /// Loads the scheduler settings stored under editName and shows them in the schedule
        /// controls. It also creates the config folder if it is missing.
        /// </summary>
        private void LoadFromXmlNew()
        {
            string ApppDataPath = string.Empty;
            string TaskxmlPath = string.Empty;



            ApppDataPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera",
                                   "Pelvera Office 365 Management Suite", "6x", "Config");

            if (!Directory.Exists(ApppDataPath))
                Directory.CreateDirectory(ApppDataPath);

            TaskxmlPath = string.Format("{0}\\settings.xml", ApppDataPath);

            if (!File.Exists(TaskxmlPath))
            {
                TaskxmlPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}.xml", Environment.GetFolderPath((Environment.SpecialFolder.CommonDocuments)), "Pelvera Office 365 Management Suite",
               "Task Settings", "SPOnlineReporter", editName, "ScheduleDetails");

            }
            else
            {
                XDocument xDoc = XDocument.Load(TaskxmlPath);

                foreach (XElement xEmail in xDoc.Descendants("AppdataFolder"))
                {
                    try
                    {

                        TaskxmlPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}.xml", xEmail.Element("Location").Value, "Task Settings", "SPOnlineReporter", editName, "ScheduleDetails");

                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeConnector", "AppDataFolderRead", ex.Message);
                    }
                }

            }


            ScheduleTaskSettings TaskList = new ScheduleTaskSettings();
            ScheduleTaskSettings taskSettings = new ScheduleTaskSettings();

            // This call is outside any try block, so any exception it raises reaches the caller.
            // FillScheduleProperties, by contrast, logs its own errors.
            taskSettings = TaskList.LoadScheduleSettings(editName);
            FillScheduleProperties(taskSettings);



        }



        /// <summary>
        /// Only the first trigger is shown. Empty Triggers or Actions collections throw on the
        /// index, and the error is logged with the controls left as they were.
        /// </summary>
        private void FillScheduleProperties(ScheduleTaskSettings currentItem)
        {

            try
            {
                ScheduleTrigger trigger = currentItem.Triggers[0];
                ScheduleTaskAction action = currentItem.Actions[0];


                string scheduleTypeString = GetScheduleTypeInString(trigger.ScheduleRunType);

                // The label from GetScheduleTypeInString must match a combo item exactly. No match
                // gives -1, which clears the combo selection; for example, Hourly maps to an empty
                // string.
                int Taskindex = cmdScheduleType.Items.IndexOf(scheduleTypeString);

                cmdScheduleType.SelectedIndex = Taskindex;


                // All five panels are hidden before the switch, so at most one panel shows
                // afterwards. The task name and the Finish button are set whatever the run type.
                pnlDaily.Visible = false;
                pnlWeekly.Visible = false;
                pnlMonthly.Visible = false;
                pnlOnce.Visible = false;
                pnlIdle.Visible = false;
                txtTaskName.Text = currentItem.ScheduleTaskName;
                btnFinish.Enabled = true;

                // A start time outside the picker's MinDate to MaxDate makes the assignment throw.
                // The catch then logs it, and the switch below does not run.
                startTimePicker.Value = trigger.StartDateTime;

                switch (trigger.ScheduleRunType)
                {
                    case ScheduleTaskRunType.Daily:
                        pnlDaily.Visible = true;
                        pnlDaily.Dock = DockStyle.Fill;
                        pnlDaily.BringToFront();
                        // DaysInterval goes through a string into a decimal. A value outside the
                        // control's Minimum to Maximum range throws, and the error is logged.
                        daysNumericUpDown.Value = decimal.Parse(trigger.DaysInterval.ToString());
                        break;
                    case ScheduleTaskRunType.Monthly:
                        pnlMonthly.Visible = true;
                        pnlMonthly.Dock = DockStyle.Fill;
                        pnlMonthly.BringToFront();
                        daysNumericUpDown.Value = decimal.Parse(trigger.DaysOfMonth);
                        break;

                    case ScheduleTaskRunType.Hourly:
                        pnlMonthly.Visible = true;
                        pnlMonthly.Dock = DockStyle.Fill;
                        pnlMonthly.BringToFront();
                        chkOnWeeks.Checked = true;
                        zz.Text = trigger.SelectedWeekParts;
                        aac.Text = trigger.SelectedWeekDays;
                        break;

                    case ScheduleTaskRunType.Weekly:
                        // All seven day boxes are cleared first, so days from a previously shown
                        // schedule do not stay checked.
                        chkMonday.Checked = false;
                        chkTuesday.Checked = false;
                        chkWednesday.Checked = false;
                        chkThursday.Checked = false;
                        chkFriday.Checked = false;
                        chkSaturday.Checked = false;
                        chkSunday.Checked = false;

                        // Days are split on " | " with the spaces included. "Monday | Friday"
                        // checks Monday and Friday. A null value becomes one empty token and
                        // checks nothing. Only all-caps or capitalised English names match, so
                        // "monday" or "Monday|Friday" without spaces check no box.
                        string[] weekDays = (trigger.SelectedWeekDays ?? string.Empty).Split(new string[] { " | " }, StringSplitOptions.None);
                        foreach (string weekDay in weekDays)
                        {
                            switch (weekDay)
                            {
                                case "MONDAY":
                                case "Monday":
                                    chkMonday.Checked = true;
                                    break;
                                case "TUESDAY":
                                case "Tuesday":
                                    chkTuesday.Checked = true;
                                    break;
                                case "WEDNESDAY":
                                case "Wednesday":
                                    chkWednesday.Checked = true;
                                    break;
                                case "THURSDAY":
                                case "Thursday":
                                    chkThursday.Checked = true;
                                    break;
                                case "FRIDAY":
                                case "Friday":
                                    chkFriday.Checked = true;
                                    break;
                                case "SATURDAY":
                                case "Saturday":
                                    chkSaturday.Checked = true;
                                    break;
                                case "SUNDAY":
                                case "Sunday":
                                    chkSunday.Checked = true;
                                    break;
                            }
                        }

                        pnlWeekly.Visible = true;
                        pnlWeekly.Dock = DockStyle.Fill;
                        pnlWeekly.BringToFront();
                        // WeeksInterval takes the same string-to-decimal route and is subject to
                        // the same range check as the daily interval.
                        weeklyScheduleWeekSelection.Value = decimal.Parse(trigger.WeeksInterval.ToString());
                        break;

                    case ScheduleTaskRunType.Once:
                        pnlOnce.Visible = true;
                        pnlOnce.Dock = DockStyle.Fill;
                        pnlOnce.BringToFront();
                        // The once picker gets the full StartDateTime; startTimePicker was already
                        // set above.
                        onceTaskDatePicker.Value = trigger.StartDateTime;
                        break;

                    case ScheduleTaskRunType.WhenIdle:
                        pnlIdle.Visible = true;
                        pnlIdle.Dock = DockStyle.Fill;
                        pnlIdle.BringToFront();
                        break;

                    // Startup and logon schedules have no panel of their own, so all panels stay
                    // hidden for them.
                    case ScheduleTaskRunType.AtSystemStartup:
                        break;

                    case ScheduleTaskRunType.AtLogon:
                        break;
                    // Any run type not listed above falls back to the daily panel with
                    // DaysInterval.
                    default:
                        pnlDaily.Visible = true;
                        pnlDaily.Dock = DockStyle.Fill;
                        pnlDaily.BringToFront();
                        daysNumericUpDown.Value = decimal.Parse(trigger.DaysInterval.ToString());
                        break;

                }



            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("taskscheduler", "fillscheduleproperties", ex.Message);
            }

        }


        /// <summary>
        /// Turns a run type into the label used in cmdScheduleType, so these strings must match the
        /// combo items character for character. Run types with no case here, such as Hourly, return
        /// an empty string.
        /// </summary>
        private string GetScheduleTypeInString(PelveraTaskScheduler.ScheduleTaskRunType task)
        {
            string scheduleType = string.Empty;

            try
            {

                switch (task)
                {

                    case PelveraTaskScheduler.ScheduleTaskRunType.Daily:
                        scheduleType = "Daily";
                        break;

                    case PelveraTaskScheduler.ScheduleTaskRunType.Weekly:
                        scheduleType = "Weekly";
                        break;

                    case PelveraTaskScheduler.ScheduleTaskRunType.Monthly:
                        scheduleType = "Monthly";
                        break;

                    case PelveraTaskScheduler.ScheduleTaskRunType.Once:
                        scheduleType = "Once";
                        break;

                    case PelveraTaskScheduler.ScheduleTaskRunType.AtSystemStartup:
                        scheduleType = "At System startup";
                        break;

                    case PelveraTaskScheduler.ScheduleTaskRunType.AtLogon:
                        scheduleType = "At Logon";
                        break;

                    case PelveraTaskScheduler.ScheduleTaskRunType.WhenIdle:
                        scheduleType = "When idle";
                        break;


                }
            }
            catch (Exception ex)
            {

                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GetScheduleTypeInString", ex.Message);
            }
            return scheduleType;

        }





        private int GetReportMappingNode(string category)
        {
            // The category is trimmed and lower-cased, so "  Security Reports " returns 1. Any
            // other text returns 2. This method has no try block, so a null category throws to the
            // caller.
            switch (category.Trim().ToLower())
            {
                case "configuration reports":
                    return 0;

                case "security reports":
                    return 1;

                case "onedrive":
                    return 3;

                case "external sharing":
                    return 6;


            }
            return 2;
        }
        #endregion
        #endregion

        #region Method ToLoadXml

        /// <summary>
        /// To load the task details from automation tool xml
        /// </summary>
        private TaskXmlDetails LoadFromXml()
        {
            // This empty object is what the caller gets if anything below throws.
            TaskXmlDetails xmlDetails = new TaskXmlDetails();
            try
            {

                string ApppDataPath = string.Empty;
                string SettingspFilePath = string.Empty;
                string XmlPath = string.Empty;

                // The config folder is created if missing before GetXMLDetails runs. GetXMLDetails
                // rebuilds both paths itself, so only editName decides which task is loaded.
                ApppDataPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera",
                                    "Pelvera Office 365 Management Suite", "6x", "Config");

                if (!Directory.Exists(ApppDataPath))
                    Directory.CreateDirectory(ApppDataPath);

                SettingspFilePath = string.Format("{0}\\settings.xml", ApppDataPath);

                XmlPath = string.Format("{0}\\{1}\\{2}\\{3}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera",
                                    "Pelvera Office 365 Management Suite", "6x");

                xmlDetails = GetXMLDetails(ApppDataPath, SettingspFilePath, editName);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("TaskScheduler", "LoadFromXml", ex.Message);
            }
            return xmlDetails;
        }
        #endregion
    }
}

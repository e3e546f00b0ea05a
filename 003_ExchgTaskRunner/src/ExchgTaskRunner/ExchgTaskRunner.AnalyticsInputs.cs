/*
 * Builds the analytics inputs for the current report from per-task XML files and loads them into
 * the `analytics` object, the `MailSuite.Support.Valuestore` static store and several form-level
 * lists. First it picks a base folder. If no settings.xml exists, it uses a fixed folder under the
 * common documents folder. Otherwise it uses the `Location` of each `AppdataFolder` entry in
 * settings.xml. Which optional files are read depends on the report id, name and category held in
 * `Valuestore`. The files are then read in a fixed order: response time, resource mailbox, mailbox
 * folders, non-working hours, recipients, attachment names, then mail analytics. Values that
 * several files set end up with the last writer's value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Pelvera.Office.Application.Logging;

namespace ExchgTaskRunner
{
    public partial class ExchgTaskRunner : Form
    {
        /// <summary>
        /// Takes no arguments and returns nothing. It sets `_TaskName`-specific paths, then fills
        /// `analytics`, `Valuestore` and the lists `resMBreportsinputs`, `timeRanges`, `dayNames`,
        /// `holidayDates`, `lstRecipientsDetails` and `lstAttachmentfileDetails`. The form's
        /// `fromDate` and `toDate` fields are also overwritten. Every exception is logged, never
        /// rethrown, so the caller cannot tell a partial load from a full one.
        /// </summary>
        private void LoadAnalyticsInputs()
        {
            try
            {
                // The folder under the common application data path is created if missing. An
                // empty new folder still has no settings.xml, so the default-path branch below is
                // taken on a first run.
                string settingsFolder = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!Directory.Exists(settingsFolder))
                {
                    Directory.CreateDirectory(settingsFolder);
                }
                string settingsFile = string.Format("{0}\\settings.xml", settingsFolder);
                // An empty path means "do not read this file". Each read block further down checks
                // `IsNullOrEmpty` before `File.Exists`, so inputs not chosen for this report stay
                // unread.
                string mailboxFolders = string.Empty;
                string mailAnalyticsSett = string.Empty;
                string anaRecipientProf = string.Empty;
                string sttachmentFileName = string.Empty;
                string nonWorkingHoursInputs = string.Empty;
                string resourceMB = string.Empty;
                string responseTime = string.Empty;
                // These three lists are only assigned just before the mail analytics block. They
                // are declared here so they can be shared across all `AnalyticsProperties`
                // elements of that file.
                List<string> bodyTexts, subject, attachmentType;
                // The base path decides the file layout. Without settings.xml, each file is
                // `<CommonDocuments>\<suite folder>\Task
                // Settings\ExchgOnlineReporter\<_TaskName>\<name>.xml`. With settings.xml, the
                // suite folder is replaced by the configured `Location`.
                if (!File.Exists(settingsFile))
                {
                    mailboxFolders = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}.xml", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "ExchgOnlineReporter", _TaskName, "MailboxFolders");
                    mailAnalyticsSett = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}.xml", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "ExchgOnlineReporter", _TaskName, "MailAnalytics");
                    anaRecipientProf = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}.xml", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "ExchgOnlineReporter", _TaskName, "AnalyticsRecipients");
                    sttachmentFileName = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}.xml", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "ExchgOnlineReporter", _TaskName, "AttachmentFileName");
                    // The non-working-hours input is chosen for this report id, and also for the
                    // five response-time ids checked below.
                    if (MailSuite.Support.Valuestore.ReportId == "MailsON-NWHrs")
                    {
                        nonWorkingHoursInputs = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}.xml", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "ExchgOnlineReporter", _TaskName, "MailsNwHrsInputs");
                    }
                    // `&&` binds tighter than `||`, so this is true only when the category is
                    // "ResMBReports" and the name is one of the two listed report names.
                    if (MailSuite.Support.Valuestore.ReportName == "Resource Mailbox Usage" && MailSuite.Support.Valuestore.ReportCategory == "ResMBReports" || MailSuite.Support.Valuestore.ReportCategory == "ResMBReports" && MailSuite.Support.Valuestore.ReportName == "Top 10 Users by Mailbox Usage")
                    {
                        resourceMB = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}.xml", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "ExchgOnlineReporter", _TaskName, "ResourceMailboxInputs");
                    }
                    // The response-time reports need two files. They take their own inputs and
                    // also the non-working-hours file, which later supplies weekly holidays, other
                    // holidays and working hours.
                    if (MailSuite.Support.Valuestore.ReportId == "RespTimeSummary" || MailSuite.Support.Valuestore.ReportId == "Resp_Time_Summary" || MailSuite.Support.Valuestore.ReportId == "ResponseTimeSummaryDistributionGroup" || MailSuite.Support.Valuestore.ReportId == "Response_Time_Shared_Mailbox_Summary" || MailSuite.Support.Valuestore.ReportId == "ResponseTimeformailsfromExternalusers")
                    {
                        responseTime = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}.xml", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "ExchgOnlineReporter", _TaskName, "ResponseTimeSummaryInputs");
                        nonWorkingHoursInputs = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}.xml", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "ExchgOnlineReporter", _TaskName, "MailsNwHrsInputs");
                    }
                }
                else
                {
                    // Each `AppdataFolder` element overwrites the same path variables, so the last
                    // element that has a `Location` wins. With no such elements all paths stay
                    // empty and nothing further is read.
                    var productlist = XDocument.Load(settingsFile).Descendants("AppdataFolder");
                    foreach (var prlist in productlist)
                    {
                        // A missing `Location` makes `Element("Location").Value` throw before any
                        // assignment in this pass. Paths from an earlier element are kept, and the
                        // error is logged.
                        try
                        {
                            mailboxFolders = string.Format("{0}\\{1}\\{2}\\{3}\\{4}.xml", prlist.Element("Location").Value, "Task Settings", "ExchgOnlineReporter", _TaskName, "MailboxFolders");
                            mailAnalyticsSett = string.Format("{0}\\{1}\\{2}\\{3}\\{4}.xml", prlist.Element("Location").Value, "Task Settings", "ExchgOnlineReporter", _TaskName, "MailAnalytics");
                            anaRecipientProf = string.Format("{0}\\{1}\\{2}\\{3}\\{4}.xml", prlist.Element("Location").Value, "Task Settings", "ExchgOnlineReporter", _TaskName, "AnalyticsRecipients");
                            sttachmentFileName = string.Format("{0}\\{1}\\{2}\\{3}\\{4}.xml", prlist.Element("Location").Value, "Task Settings", "ExchgOnlineReporter", _TaskName, "AttachmentFileName");
                            if (MailSuite.Support.Valuestore.ReportId == "MailsON-NWHrs")
                            {
                                // In this branch the non-working-hours, resource mailbox and
                                // response-time paths use the Location from settings.xml, the
                                // same as the four common files.
                                nonWorkingHoursInputs = string.Format("{0}\\{1}\\{2}\\{3}\\{4}.xml", prlist.Element("Location").Value, "Task Settings", "ExchgOnlineReporter", _TaskName, "MailsNwHrsInputs");
                            }
                            if (MailSuite.Support.Valuestore.ReportName == "Resource Mailbox Usage" && MailSuite.Support.Valuestore.ReportCategory == "ResMBReports" || MailSuite.Support.Valuestore.ReportCategory == "ResMBReports" && MailSuite.Support.Valuestore.ReportName == "Top 10 Users by Mailbox Usage")
                            {
                                resourceMB = string.Format("{0}\\{1}\\{2}\\{3}\\{4}.xml", prlist.Element("Location").Value, "Task Settings", "ExchgOnlineReporter", _TaskName, "ResourceMailboxInputs");
                            }
                            if (MailSuite.Support.Valuestore.ReportId == "RespTimeSummary" || MailSuite.Support.Valuestore.ReportId == "Resp_Time_Summary" || MailSuite.Support.Valuestore.ReportId == "ResponseTimeSummaryDistributionGroup" || MailSuite.Support.Valuestore.ReportId == "Response_Time_Shared_Mailbox_Summary" || MailSuite.Support.Valuestore.ReportId == "ResponseTimeformailsfromExternalusers")
                            {
                                responseTime = string.Format("{0}\\{1}\\{2}\\{3}\\{4}.xml", prlist.Element("Location").Value, "Task Settings", "ExchgOnlineReporter", _TaskName, "ResponseTimeSummaryInputs");
                                nonWorkingHoursInputs = string.Format("{0}\\{1}\\{2}\\{3}\\{4}.xml", prlist.Element("Location").Value, "Task Settings", "ExchgOnlineReporter", _TaskName, "MailsNwHrsInputs");
                            }
                        }
                        catch (Exception ex)
                        {
                            // The log path is set right before each write, built from `logFolder`
                            // plus "\Log", so the writer targets that folder whatever it held
                            // before.
                            ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("TaskRunnerFOrm", "AppDataFolderRead", ex.Message);
                        }
                    }
                }
                // The report identity is copied into `analytics` unconditionally, even if none of
                // the input files below exist.
                analytics.ReportName = MailSuite.Support.Valuestore.ReportName;
                analytics.ReportId = MailSuite.Support.Valuestore.ReportId;
                analytics.ReportCategory = MailSuite.Support.Valuestore.ReportCategory;
                // The response-time block rebuilds `UserinboxinputDetails` with one
                // `ResponseTimeInputs` per `ResponseTimeSummaryInputs` element. Any failure inside
                // it stops the remaining elements but keeps those already added.
                if (!string.IsNullOrEmpty(responseTime) && File.Exists(responseTime))
                {
                    try
                    {
                        IEnumerable<XElement> resTimecollection = XDocument.Load(responseTime).Descendants("ResponseTimeSummaryInputs");
                        MailSuite.Support.Valuestore.UserinboxinputDetails = new List<MailSuite.Support.Valuestore.ResponseTimeInputs>();
                        foreach (var responseTimeInputDetails in resTimecollection)
                        {
                            // A missing `DateRangeType` element throws here. That is caught by the
                            // block's outer handler, which ends the whole response-time load.
                            string _DateRange = responseTimeInputDetails.Element("DateRangeType").Value;
                            string _toDate = string.Empty;
                            try
                            {
                                // The comparison is case-insensitive through `ToLower`. The three
                                // single-date range types ("on", "on or after", "on or before")
                                // leave `_toDate` empty, so the record below is built without a
                                // `ToDate`.
                                if (_DateRange.ToLower() == "on" || _DateRange.ToLower() == "on or after" || _DateRange.ToLower() == "on or before")
                                {
                                    _toDate = "";
                                }
                                else
                                {
                                    // If `ToDate` is absent the exception is swallowed and
                                    // `_toDate` stays empty. A two-date range type then yields a
                                    // single-date record.
                                    _toDate = responseTimeInputDetails.Element("ToDate").Value;
                                }
                            }
                            catch
                            {
                            }
                            // A missing `FromDate`, `ExceedTimeValue`, `ExceedTimeValueType` or
                            // `IsAutoMailsAdd` element throws and ends the response-time load at
                            // the outer catch.
                            string _fromDate = responseTimeInputDetails.Element("FromDate").Value;
                            string _exceedTimeValue = responseTimeInputDetails.Element("ExceedTimeValue").Value;
                            string _timeFormat = responseTimeInputDetails.Element("ExceedTimeValueType").Value;
                            string _Addautomails = responseTimeInputDetails.Element("IsAutoMailsAdd").Value;
                            try
                            {
                                // The match is case-sensitive on exactly "true". The list is split
                                // on commas without trimming or dropping empties, so "a,,b" adds
                                // "a", "" and "b".
                                if (_Addautomails == "true")
                                {
                                    foreach (var allmail in responseTimeInputDetails.Element("AutoMailsList").Value.Split(new char[] { ',' }))
                                    {
                                        // `AutomatedMailsItems` is appended to and is not cleared
                                        // in this method. Entries from several elements, or from
                                        // repeated calls, accumulate.
                                        MailSuite.Support.Valuestore.AutomatedMailsItems.Add(allmail);
                                    }
                                }
                            }
                            catch (Exception Ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog("GetAnalyticsInputXmlDetails", "Resourcemailboxreports", Ex.Message);
                            }
                            // All four flags are reset to false first, because the parses below
                            // stop at the first missing or non-boolean element. For example, if
                            // `ExcludeCcRecipient` parses but `ExcludeInternalConversations` is
                            // absent, the last three flags stay false.
                            MailSuite.Support.Valuestore.ExcludeCcRecipient = false;
                            MailSuite.Support.Valuestore.ExcludeInternalConversations = false;
                            MailSuite.Support.Valuestore.IsSubfoldersIncluded = false;
                            MailSuite.Support.Valuestore.IsCustomfoldersIncluded = false;
                            try
                            {
                                MailSuite.Support.Valuestore.ExcludeCcRecipient = bool.Parse(responseTimeInputDetails.Element("ExcludeCcRecipient").Value);
                                MailSuite.Support.Valuestore.ExcludeInternalConversations = bool.Parse(responseTimeInputDetails.Element("ExcludeInternalConversations").Value);
                                MailSuite.Support.Valuestore.IsSubfoldersIncluded = bool.Parse(responseTimeInputDetails.Element("IncludeSubFolders").Value);
                                MailSuite.Support.Valuestore.IsCustomfoldersIncluded = bool.Parse(responseTimeInputDetails.Element("IncludeCustomFolders").Value);
                            }
                            catch
                            {
                            }
                            // This instance is always replaced by one of the two branches below.
                            // `Convert.ToDateTime` parses with the current culture, and an
                            // unparsable date throws to the outer catch.
                            var RESPdetails = new MailSuite.Support.Valuestore.ResponseTimeInputs();
                            if (_toDate != "")
                            {
                                RESPdetails = new MailSuite.Support.Valuestore.ResponseTimeInputs() { DateRange = _DateRange, FromDate = Convert.ToDateTime(_fromDate), ToDate = Convert.ToDateTime(_toDate), TimeValue = _exceedTimeValue, TimeFormat = _timeFormat, Addautomails = _Addautomails };
                            }
                            else
                            {
                                RESPdetails = new MailSuite.Support.Valuestore.ResponseTimeInputs() { DateRange = _DateRange, FromDate = Convert.ToDateTime(_fromDate), TimeValue = _exceedTimeValue, TimeFormat = _timeFormat, Addautomails = _Addautomails };
                            }
                            // These values are added to `Valuestore` and are not assigned to
                            // `analytics`.
                            MailSuite.Support.Valuestore.UserinboxinputDetails.Add(RESPdetails);
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("GetAnalyticsInputXmlDetails", "Resourcemailboxreports", ex.Message);
                    }
                }
                // The resource mailbox block rebuilds `resMBreportsinputs` with one entry per
                // element. The shared values it sets on `analytics`, `Valuestore` and the form's
                // `fromDate`/`toDate` end with the last element's values.
                if (!string.IsNullOrEmpty(resourceMB) && File.Exists(resourceMB))
                {
                    try
                    {
                        var resMBcollection = XDocument.Load(resourceMB).Descendants("ResourceMailboxInputs");
                        resMBreportsinputs = new List<ResourceMailbox>();
                        foreach (var prlist in resMBcollection)
                        {
                            string _calEvent = prlist.Element("CalenderEventBasedOn").Value;
                            // `analytics.DateRange` set here is overwritten later by the mail
                            // analytics block if that file has a `SelectedDate`.
                            analytics.DateRange = prlist.Element("DateRange").Value;
                            string _fromDateandToDate = prlist.Element("SelectedDateRange").Value;
                            analytics.DateValue = _fromDateandToDate;
                            string _summarizeby = prlist.Element("SummarizeBy").Value;
                            fromDate = prlist.Element("FromDate").Value;
                            toDate = prlist.Element("ToDate").Value;
                            MailSuite.Support.Valuestore.strAnalyticsDateRange = analytics.DateRange;
                            MailSuite.Support.Valuestore.resMbFromDate = fromDate.ToString();
                            MailSuite.Support.Valuestore.resmbtoDate = toDate.ToString();
                            MailSuite.Support.Valuestore.RoomEventSelectedDate = _calEvent;
                            // `strAnalyticsTimeValue` is also written by the non-working-hours and
                            // mail analytics blocks. Because those run later, their values win
                            // when their files are present.
                            MailSuite.Support.Valuestore.strAnalyticsTimeValue = _summarizeby;
                            var resMBreports = new ResourceMailbox() { CalEventType = _calEvent, Daterange = analytics.DateRange, FromDateandToDate = _fromDateandToDate, summarizetime = _summarizeby, FromDate = fromDate, ToDate = toDate };
                            resMBreportsinputs.Add(resMBreports);
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("GetAnalyticsInputXmlDetails", "Resourcemailboxreports", ex.Message);
                    }
                }
                // `XDocument.Load` here is outside any inner try. A malformed file jumps to the
                // method's outer catch and skips every block after this one.
                if (!string.IsNullOrEmpty(mailboxFolders) && File.Exists(mailboxFolders))
                {
                    var mailboxInput = XDocument.Load(mailboxFolders).Descendants("FolderIds");
                    var _folderIds = new List<string>();
                    // Entries without a `FolderId` child are skipped silently. The remaining ids
                    // keep their file order.
                    foreach (var plist in mailboxInput)
                    {
                        try
                        {
                            _folderIds.Add(plist.Element("FolderId").Value);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    // This is replaced even when no ids were found, so `SelectedMailboxFolders`
                    // becomes an empty list rather than keeping an earlier value.
                    analytics.SelectedMailboxFolders = _folderIds;
                }
                // This block is also outside an inner try for the load itself. The two
                // `Valuestore` lists are reset here, but `timeRanges`, `dayNames` and
                // `holidayDates` are only appended to in this method.
                if (!string.IsNullOrEmpty(nonWorkingHoursInputs) && File.Exists(nonWorkingHoursInputs))
                {
                    var manalytics = XDocument.Load(nonWorkingHoursInputs).Descendants("MailsNwHrsInputs");
                    MailSuite.Support.Valuestore.ListofMailsOnNonWorkingHourscollection = new List<string>();
                    MailSuite.Support.Valuestore.DateListMailsOnNonWorkingHours = new List<DateTime>();
                    foreach (var prlist in manalytics)
                    {
                        // A failure partway through an element, such as a missing child or an
                        // unparsable holiday date, is swallowed. Items already added from that
                        // element stay in the lists.
                        try
                        {
                            string _time = prlist.Element("TimeRange").Value;
                            string _weekly = prlist.Element("WeeklyHolidays").Value;
                            string _holidays = prlist.Element("OtherHolidays").Value;
                            // These overwrite the form's `fromDate` and `toDate`, replacing any
                            // values set by the resource mailbox block.
                            fromDate = prlist.Element("FromDate").Value;
                            toDate = prlist.Element("ToDate").Value;
                            MailSuite.Support.Valuestore.strAnalyticsTimeValue = prlist.Element("SummarizeBy").Value;
                            string[] separator = new string[] { "," };
                            // `RemoveEmptyEntries` drops blank items, so "a,,b" yields "a" and
                            // "b". Entries are not trimmed.
                            foreach (var timevalue in _time.Split(separator, StringSplitOptions.RemoveEmptyEntries))
                            {
                                timeRanges.Add(timevalue);
                                MailSuite.Support.Valuestore.ListofMailsOnNonWorkingHourscollection.Add(timevalue);
                            }
                            foreach (var week in _weekly.Split(separator, StringSplitOptions.RemoveEmptyEntries))
                            {
                                dayNames.Add(week);
                            }
                            foreach (var date in _holidays.Split(separator, StringSplitOptions.RemoveEmptyEntries))
                            {
                                // Only the text before the first space is parsed as the date, so
                                // an entry of the form "<date> <time>" keeps just the date part.
                                // It is stored both as a short date string and as a `DateTime` at
                                // midnight.
                                string[] dates = date.Split(new char[] { ' ' });
                                holidayDates.Add(Convert.ToDateTime(dates[0]).ToShortDateString());
                                MailSuite.Support.Valuestore.DateListMailsOnNonWorkingHours.Add(Convert.ToDateTime(dates[0]).Date);
                            }
                        }
                        catch
                        {
                        }
                    }
                    // The working-day settings are derived only for the same five response-time
                    // report ids that chose this file's path above.
                    if (MailSuite.Support.Valuestore.ReportId == "RespTimeSummary" || MailSuite.Support.Valuestore.ReportId == "Resp_Time_Summary" || MailSuite.Support.Valuestore.ReportId == "ResponseTimeSummaryDistributionGroup" || MailSuite.Support.Valuestore.ReportId == "Response_Time_Shared_Mailbox_Summary" || MailSuite.Support.Valuestore.ReportId == "ResponseTimeformailsfromExternalusers")
                    {
                        MailSuite.Support.Valuestore.OtherHolidays = new List<DateTime>();
                        MailSuite.Support.Valuestore.WeeklyHolidays = new List<DayOfWeek>();
                        MailSuite.Support.Valuestore.WorkingHourStartTime = string.Empty;
                        MailSuite.Support.Valuestore.WorkingHourEndTime = string.Empty;
                        // After this assignment `OtherHolidays` refers to the same list object as
                        // `DateListMailsOnNonWorkingHours`. Changes made through either name are
                        // seen through both.
                        MailSuite.Support.Valuestore.OtherHolidays = MailSuite.Support.Valuestore.DateListMailsOnNonWorkingHours;
                        foreach (var week in dayNames)
                        {
                            // Matching is exact and case-sensitive. "Saturday" and any text not
                            // listed, such as "monday", all map to `DayOfWeek.Saturday`.
                            switch (week)
                            {
                                case "Sunday":
                                    MailSuite.Support.Valuestore.WeeklyHolidays.Add(DayOfWeek.Sunday);
                                    break;
                                case "Monday":
                                    MailSuite.Support.Valuestore.WeeklyHolidays.Add(DayOfWeek.Monday);
                                    break;
                                case "Tuesday":
                                    MailSuite.Support.Valuestore.WeeklyHolidays.Add(DayOfWeek.Tuesday);
                                    break;
                                case "Wednesday":
                                    MailSuite.Support.Valuestore.WeeklyHolidays.Add(DayOfWeek.Wednesday);
                                    break;
                                case "Thursday":
                                    MailSuite.Support.Valuestore.WeeklyHolidays.Add(DayOfWeek.Thursday);
                                    break;
                                case "Friday":
                                    MailSuite.Support.Valuestore.WeeklyHolidays.Add(DayOfWeek.Friday);
                                    break;
                                default:
                                    MailSuite.Support.Valuestore.WeeklyHolidays.Add(DayOfWeek.Saturday);
                                    break;
                            }
                        }
                        // Only the first collected time range is used. For example, "09:00 To
                        // 18:00" splits into start "09:00" and end "18:00".
                        string[] _time1 = { " To " };
                        if (MailSuite.Support.Valuestore.ListofMailsOnNonWorkingHourscollection.Count > 0)
                        {
                            string[] sptime = MailSuite.Support.Valuestore.ListofMailsOnNonWorkingHourscollection[0].Split(_time1, StringSplitOptions.RemoveEmptyEntries);
                            // Both working-hour values stay empty unless the split yields exactly
                            // two parts, such as when " To " is missing or appears twice.
                            if (sptime.Length == 2)
                            {
                                MailSuite.Support.Valuestore.WorkingHourStartTime = sptime[0];
                                MailSuite.Support.Valuestore.WorkingHourEndTime = sptime[1];
                            }
                        }
                    }
                }
                // Each recipient is appended to `lstRecipientsDetails`, which is not cleared here.
                // An element missing any of the three children is logged and skipped.
                if (!string.IsNullOrEmpty(anaRecipientProf) && File.Exists(anaRecipientProf))
                {
                    var prlist = XDocument.Load(anaRecipientProf).Descendants("AnalyticsRecipients");
                    foreach (var recipientlist in prlist)
                    {
                        try
                        {
                            var lstRecipient = new RecipientsName();
                            // In these element names `_x0020_` is the XML name encoding of a
                            // space. They match columns whose names contain a space.
                            lstRecipient.RecipientType = recipientlist.Element("Recipient_x0020_Type").Value;
                            lstRecipient.Condition = recipientlist.Element("Condition").Value;
                            lstRecipient.RecipientName = recipientlist.Element("Recipient_x0020_Name").Value;
                            // The tag joins the three values with no separator. For example, type
                            // "A", condition "B" and name "C" give "ABC", so different splits of
                            // the same text produce equal tags.
                            lstRecipient.Tag = string.Format("{0}{1}{2}", lstRecipient.RecipientType, lstRecipient.Condition, lstRecipient.RecipientName);
                            lstRecipientsDetails.Add(lstRecipient);
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "AnalyticsRecipients.xml", ex.Message);
                        }
                    }
                }
                // The attachment file-name rules are appended to `lstAttachmentfileDetails` in the
                // same way. A failing element is logged and skipped.
                if (!string.IsNullOrEmpty(sttachmentFileName) && File.Exists(sttachmentFileName))
                {
                    var prlist = XDocument.Load(sttachmentFileName).Descendants("AttachmentFileName");
                    foreach (var allist in prlist)
                    {
                        try
                        {
                            var lstfileName = new MailSuite.Support.AttachmentFileName();
                            lstfileName.AtchCondition = allist.Element("Condition").Value;
                            lstfileName.AtchFileName = allist.Element("File_x0020_Name").Value;
                            // The condition and file name are joined without a separator to form
                            // the tag.
                            lstfileName.Tag = string.Format("{0}{1}", lstfileName.AtchCondition, lstfileName.AtchFileName);
                            lstAttachmentfileDetails.Add(lstfileName);
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "AttachmentFileName.xml", ex.Message);
                        }
                    }
                }
                // These lists are created once per call and shared by every `AnalyticsProperties`
                // element. Subjects and bodies therefore accumulate across elements, while
                // `attachmentType` is replaced by each non-empty list.
                subject = new List<string>();
                bodyTexts = new List<string>();
                attachmentType = new List<string>();
                if (!string.IsNullOrEmpty(mailAnalyticsSett) && File.Exists(mailAnalyticsSett))
                {
                    var productlist = XDocument.Load(mailAnalyticsSett).Descendants("AnalyticsProperties");
                    foreach (var prlist in productlist)
                    {
                        try
                        {
                            // This block runs last, so its date range, time value and date value
                            // override those from the resource mailbox and non-working-hours
                            // blocks.
                            analytics.DateRange = prlist.Element("SelectedDate").Value;
                            analytics.TimeValue = prlist.Element("SelectedTime").Value;
                            analytics.DateValue = prlist.Element("DateValue").Value;
                            MailSuite.Support.Valuestore.strAnalyticsTimeValue = analytics.TimeValue;
                            MailSuite.Support.Valuestore.strAnalyticsDateValue = analytics.DateValue;
                            string subjec = prlist.Element("Subject").Value;
                            // Both branches assign the same list reference. `SubjectText` is set
                            // even when this element's subject is empty, and the same holds for
                            // `BodyText` below.
                            if (!string.IsNullOrEmpty(subjec))
                            {
                                subject.Add(subjec);
                                analytics.SubjectText = subject;
                            }
                            else
                            {
                                analytics.SubjectText = subject;
                            }
                            string body = prlist.Element("Body").Value;
                            if (!string.IsNullOrEmpty(body))
                            {
                                bodyTexts.Add(body);
                                analytics.BodyText = bodyTexts;
                            }
                            else
                            {
                                analytics.BodyText = bodyTexts;
                            }
                            analytics.SizeCondition = prlist.Element("SizeCondition").Value;
                            analytics.SizeValues = prlist.Element("ItemSizeValue").Value;
                            string attachmentfileExt = prlist.Element("AttachmentType").Value;
                            if (!string.IsNullOrEmpty(attachmentfileExt))
                            {
                                // The split neither trims nor drops empties. "pdf, docx" yields
                                // "pdf" and " docx".
                                attachmentType = attachmentfileExt.Split(new char[] { ',' }).ToList();
                                analytics.AttachFileExt = attachmentType;
                            }
                            else
                            {
                                analytics.AttachFileExt = attachmentType;
                            }
                            analytics.AttachmentSize = prlist.Element("AttachmentSize").Value;
                            // `bool.Parse` accepts only "true" or "false" (case-insensitive). Any
                            // other text throws and is logged. Fields already set from this
                            // element keep their new values.
                            analytics.blnIncludeShared = bool.Parse(prlist.Element("IncludeShared").Value);
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "AnalyticsProperties.xml", ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // This catches failures from the path setup and from the unguarded
                // `XDocument.Load` calls. After it, the blocks not yet reached have loaded
                // nothing.
                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GetAnalyticsInputXMLDetails()", ex.Message);
            }
        }
    }
}

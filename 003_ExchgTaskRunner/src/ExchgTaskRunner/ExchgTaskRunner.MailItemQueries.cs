/*
 * Loads a scheduled task's saved analytics inputs from per-task XML files into the shared
 * analytics object and the static Valuestore. It also maps response-time report options to table
 * names and builds the SQL SELECT text for each table. The option labels added here are the same
 * strings that the table-name mapper and the query builder compare against. The query builder
 * stores the chosen label in Valuestore before choosing a query, because its unresponded branches
 * read the label back from there. Every query keeps only rows for the current session index. The
 * loader, query builder and exporter log exceptions and return instead of throwing.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.Xml.Linq;
using Pelvera.Office.Application.Logging;
namespace ExchgTaskRunner
{
    public partial class ExchgTaskRunner : Form
    {
        /// <summary>
        /// Reads three XML files for _TaskName: MailAnalytics (date and time selection),
        /// MailboxFolders (folder ids) and AttachmentFileName (attachment conditions). Each sits
        /// under Task Settings\ExchgOnlineReporter\&lt;task&gt;, and its root folder comes from
        /// settings.xml or, without that file, from the common documents folder. A missing file
        /// leaves its targets untouched. A malformed file makes XDocument.Load throw, which skips
        /// every later file and is logged by the outer catch.
        /// </summary>
        private void GetMailItemInputDetails2()
        {
            try
            {
                // The config folder is created if absent, and only settings.xml inside it is read
                // here. A missing settings.xml is an expected case that selects the default root
                // below.
                string appDataFileLocation = string.Format(@"{0}\{1}\{2}\{3}\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!Directory.Exists(appDataFileLocation))
                {
                    Directory.CreateDirectory(appDataFileLocation);
                }
                string appsettingsFilename = string.Format(@"{0}\{1}", appDataFileLocation, "settings.xml");
                string taskSettingsPath = string.Empty;
                string MailboxFolder = string.Empty;
                string AttachmentFile = string.Empty;
                // Without settings.xml the three paths sit under the common documents folder. For
                // a task named "Weekly", the folder ids come from <CommonDocuments>\...\Task
                // Settings\ExchgOnlineReporter\Weekly\MailboxFolders.xml.
                if (!File.Exists(appsettingsFilename))
                {
                    taskSettingsPath = string.Format(@"{0}\{1}\{2}\{3}\{4}\{5}.xml", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "ExchgOnlineReporter", _TaskName, "MailAnalytics");
                    MailboxFolder = string.Format(@"{0}\{1}\{2}\{3}\{4}\{5}.xml", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "ExchgOnlineReporter", _TaskName, "MailboxFolders");
                    AttachmentFile = string.Format(@"{0}\{1}\{2}\{3}\{4}\{5}.xml", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "ExchgOnlineReporter", _TaskName, "AttachmentFileName");
                }
                else
                {
                    // Each AppdataFolder element overwrites all three paths, so with several
                    // elements the last readable one wins. An element without a Location child
                    // throws at .Value before any path is set; that is logged and the loop moves
                    // on, keeping the paths from earlier elements. If no element is readable, the
                    // paths stay empty and the checks below skip every file.
                    IEnumerable<XElement> appdataFolders = XDocument.Load(appsettingsFilename).Descendants("AppdataFolder");
                    foreach (XElement appdatafolder in appdataFolders)
                    {
                        try
                        {
                            taskSettingsPath = string.Format(@"{0}\{1}\{2}\{3}\{4}.xml", appdatafolder.Element("Location").Value, "Task Settings", "ExchgOnlineReporter", _TaskName, "MailAnalytics");
                            MailboxFolder = string.Format(@"{0}\{1}\{2}\{3}\{4}.xml", appdatafolder.Element("Location").Value, "Task Settings", "ExchgOnlineReporter", _TaskName, "MailboxFolders");
                            AttachmentFile = string.Format(@"{0}\{1}\{2}\{3}\{4}.xml", appdatafolder.Element("Location").Value, "Task Settings", "ExchgOnlineReporter", _TaskName, "AttachmentFileName");
                        }
                        catch (Exception ex)
                        {
                            // ErrorLogPath is set before every write, so these entries land under
                            // logFolder\Log.
                            ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GetMailItemInputDetails", ex.Message);
                        }
                    }
                }
                // The report identity is copied before any task file is read, so it is set even
                // when none of the files exist.
                analytics.ReportName = MailSuite.Support.Valuestore.ReportName;
                analytics.ReportId = MailSuite.Support.Valuestore.ReportId;
                analytics.ReportCategory = MailSuite.Support.Valuestore.ReportCategory;
                // Each AnalyticsProperties element overwrites the date and time values, so the
                // last one wins. The assignments run in order, so a missing child stops the loop
                // body partway. If SelectedTime is absent, DateRange and MailItemDateOption are
                // already updated but the time and date values keep their previous contents.
                if (!string.IsNullOrEmpty(taskSettingsPath) && File.Exists(taskSettingsPath))
                {
                    IEnumerable<XElement> analyticsProperties = XDocument.Load(taskSettingsPath).Descendants("AnalyticsProperties");
                    foreach (XElement option in analyticsProperties)
                    {
                        try
                        {
                            analytics.DateRange = option.Element("SelectedDate").Value;
                            MailSuite.Support.Valuestore.MailItemDateOption = analytics.DateRange;
                            analytics.TimeValue = option.Element("SelectedTime").Value;
                            analytics.DateValue = option.Element("DateValue").Value;
                            MailSuite.Support.Valuestore.MailItemDateValue = analytics.DateValue;
                            MailSuite.Support.Valuestore.strAnalyticsTimeValue = analytics.TimeValue;
                            MailSuite.Support.Valuestore.strAnalyticsDateValue = analytics.DateValue;
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GetMailItemInputDetails", ex.Message);
                        }
                    }
                }
                // Folder ids are gathered into a fresh list, and FolderIds entries without a
                // FolderId child are dropped silently. An existing file with no entries yields an
                // empty list. A missing file leaves both the analytics object and Valuestore with
                // whatever list they held before.
                if (!string.IsNullOrEmpty(MailboxFolder) && File.Exists(MailboxFolder))
                {
                    IEnumerable<XElement> folder = XDocument.Load(MailboxFolder).Descendants("FolderIds");
                    List<string> foldrId = new List<string>();
                    foreach (XElement option2 in folder)
                    {
                        try
                        {
                            foldrId.Add(option2.Element("FolderId").Value);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    analytics.SelectedMailboxFolders = foldrId;
                    // Both targets receive the same list instance, so a change made through one is
                    // seen through the other.
                    MailSuite.Support.Valuestore.lstAnalyticsMailboxFolder = foldrId;
                }
                // Each AttachmentFileName element becomes one entry whose Tag is the condition and
                // the file name joined with no separator. For example, condition "A" and name
                // "b.pdf" give Tag "Ab.pdf". Entries are added to whatever
                // lstAttachmentfileDetails already holds, and Valuestore is given that same list.
                if (!string.IsNullOrEmpty(AttachmentFile) && File.Exists(AttachmentFile))
                {
                    IEnumerable<XElement> attachmentFile = XDocument.Load(AttachmentFile).Descendants("AttachmentFileName");
                    foreach (XElement option3 in attachmentFile)
                    {
                        try
                        {
                            MailSuite.Support.AttachmentFileName atcFileDetails = new MailSuite.Support.AttachmentFileName();
                            atcFileDetails.AtchCondition = option3.Element("Condition").Value;
                            // _x0020_ is the XmlConvert escape for a space, so this matches an
                            // element written for a column named "File Name".
                            atcFileDetails.AtchFileName = option3.Element("File_x0020_Name").Value;
                            atcFileDetails.Tag = $"{atcFileDetails.AtchCondition}{atcFileDetails.AtchFileName}";
                            lstAttachmentfileDetails.Add(atcFileDetails);
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "AttachmentFileName.xml", ex.Message);
                        }
                    }
                    MailSuite.Support.Valuestore.lstAttachmentfileDetails = lstAttachmentfileDetails;
                }
            }
            catch (Exception ex)
            {
                // Any exception not caught per element ends the method here, leaving all values
                // assigned before it in place. This includes a malformed XML file and a failure to
                // create the config folder.
                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GetMailItemInputDetails()", ex.Message);
            }
        }
        /// <summary>
        /// Appends seven labels in a fixed order to the caller's list and does not clear it first.
        /// Each label is a key that AddReportTableNames matches; "Summary" and "None" map to the
        /// summary and full-conversation tables. This set has no separate user and automatic
        /// unresponded labels.
        /// </summary>
        private void AddSummaryOptions(List<string> dbList)
        {
            dbList.Add("Summary");
            dbList.Add("None");
            dbList.Add("Responded Mails");
            dbList.Add("Unresponded Mails");
            dbList.Add("Average Response Time");
            dbList.Add("Responses within Response Time Limit");
            dbList.Add("Responses Exceeding Response Time Limit");
        }
        /// <summary>
        /// Maps one mail-type label to the table or tables holding its rows. The branch is chosen
        /// by Valuestore.ReportId: distribution group, shared mailbox, or anything else as the
        /// user-mailbox case. "Responded Mails" adds the two tables that the within-limit and
        /// exceeding-limit labels add separately. A label that a branch does not list adds nothing.
        /// The list is never cleared, so names build up across calls.
        /// </summary>
        private void AddReportTableNames(List<string> dbFunction, string value)
        {
            if (MailSuite.Support.Valuestore.ReportId == "ResponseTimeSummaryDistributionGroup")
            {
                if (value == "Responded Mails")
                {
                    dbFunction.Add("TBL_DistributionMails_WithInExceedTimeLimit_6");
                    dbFunction.Add("TBL_DistributionMails_AfterExceedLimit_6");
                    return;
                }
                if (value == "None")
                {
                    dbFunction.Add("TBL_DistributionFullCoversation_5");
                    return;
                }
                if (value == "Summary")
                {
                    dbFunction.Add("TBL_DistributionAnalytics_Summary_4");
                    return;
                }
                // The distribution-group branch has no entries for "Unresponded User Mails" or
                // "Unresponded Automatic Mails", so those labels add no table here.
                if (value == "Unresponded Mails")
                {
                    dbFunction.Add("TBL_DistributionNOResponseMail_4");
                    return;
                }
                if (value == "Responses within Response Time Limit")
                {
                    dbFunction.Add("TBL_DistributionMails_WithInExceedTimeLimit_6");
                    return;
                }
                if (value == "Responses Exceeding Response Time Limit")
                {
                    dbFunction.Add("TBL_DistributionMails_AfterExceedLimit_6");
                    return;
                }
                if (value == "Average Response Time")
                {
                    dbFunction.Add("TBL_AvgResponseTime_4");
                    return;
                }
            }
            else if (MailSuite.Support.Valuestore.ReportId == "Response_Time_Shared_Mailbox_Summary")
            {
                if (value == "Summary")
                {
                    dbFunction.Add("TBL_AnalyticsSummary_SharedMB_1");
                    return;
                }
                if (value == "None")
                {
                    dbFunction.Add("TBL_Fullconv_SharedMb_2");
                    return;
                }
                if (value == "Responded Mails")
                {
                    dbFunction.Add("TBL_NonExceedTime_SharedMB_4");
                    dbFunction.Add("TBL_ExceedTime_SharedMB_4");
                    return;
                }
                // Shared-mailbox unresponded rows are spread over two tables. The user label below
                // adds TBL_NOResponseMail_SharedMB_1 and the automatic label adds
                // TBL_AutoReplyMails_SharedMB_1, so the combined label adds both.
                if (value == "Unresponded Mails")
                {
                    dbFunction.Add("TBL_NOResponseMail_SharedMB_1");
                    dbFunction.Add("TBL_AutoReplyMails_SharedMB_1");
                    return;
                }
                if (value == "Unresponded User Mails")
                {
                    dbFunction.Add("TBL_NOResponseMail_SharedMB_1");
                    return;
                }
                if (value == "Unresponded Automatic Mails")
                {
                    dbFunction.Add("TBL_AutoReplyMails_SharedMB_1");
                    return;
                }
                if (value == "Responses within Response Time Limit")
                {
                    dbFunction.Add("TBL_NonExceedTime_SharedMB_4");
                    return;
                }
                if (value == "Responses Exceeding Response Time Limit")
                {
                    dbFunction.Add("TBL_ExceedTime_SharedMB_4");
                    return;
                }
                if (value == "Average Response Time")
                {
                    dbFunction.Add("TBL_AverageResponseTime_SharedMB_1");
                    return;
                }
            }
            else
            {
                if (value == "Responded Mails")
                {
                    dbFunction.Add("TBL_InboxConversation_Analytics_ExceedTime_8");
                    dbFunction.Add("TBL_InboxConversation_Analtics_NOnExceedTime_8");
                    return;
                }
                if (value == "None")
                {
                    dbFunction.Add("TBL_FullCoversation_8");
                    return;
                }
                if (value == "Summary")
                {
                    dbFunction.Add("TBL_InboxConversation_Analytics_7");
                    return;
                }
                if (value == "Unresponded Mails")
                {
                    dbFunction.Add("TBL_NOResponseMail_7");
                    return;
                }
                // In this branch all three unresponded labels map to the same
                // TBL_NOResponseMail_7. BuildSelectQuery tells them apart with a [Reply Type]
                // filter chosen from the stored mail type.
                if (value == "Unresponded User Mails")
                {
                    dbFunction.Add("TBL_NOResponseMail_7");
                    return;
                }
                if (value == "Unresponded Automatic Mails")
                {
                    dbFunction.Add("TBL_NOResponseMail_7");
                    return;
                }
                if (value == "Responses within Response Time Limit")
                {
                    dbFunction.Add("TBL_InboxConversation_Analtics_NOnExceedTime_8");
                    return;
                }
                if (value == "Responses Exceeding Response Time Limit")
                {
                    dbFunction.Add("TBL_InboxConversation_Analytics_ExceedTime_8");
                }
            }
        }
        /// <summary>
        /// Tests the form's ReportName field rather than Valuestore. The shared-mailbox display
        /// name adds nine labels ending with "Average Response Time", and any other name adds the
        /// first eight. The list is not cleared first.
        /// </summary>
        private void AddMailTypeOptions(List<string> selectReport)
        {
            if (ReportName == "Response Time Summary for Shared Mailbox")
            {
                selectReport.Add("Summary");
                selectReport.Add("None");
                selectReport.Add("Responded Mails");
                selectReport.Add("Unresponded Mails");
                selectReport.Add("Unresponded User Mails");
                selectReport.Add("Unresponded Automatic Mails");
                selectReport.Add("Responses within Response Time Limit");
                selectReport.Add("Responses Exceeding Response Time Limit");
                selectReport.Add("Average Response Time");
                return;
            }
            selectReport.Add("Summary");
            selectReport.Add("None");
            selectReport.Add("Responded Mails");
            selectReport.Add("Unresponded Mails");
            selectReport.Add("Unresponded User Mails");
            selectReport.Add("Unresponded Automatic Mails");
            selectReport.Add("Responses within Response Time Limit");
            selectReport.Add("Responses Exceeding Response Time Limit");
        }
        /// <summary>
        /// Writes into tmpQuery the SELECT for one table name. Source columns are renamed to
        /// display headers with "as", and rows are limited to the current session index. A table
        /// name that no branch matches leaves tmpQuery as the caller passed it. selectedval is the
        /// mail-type label, and it changes the query only for the unresponded tables.
        /// </summary>
        private void BuildSelectQuery(String datasheet, ref string tmpQuery, string selectedval)
        {
            int currentSessionindex = 0;
            // The session index is read once, so every branch of this call uses the same value.
            // For example, sessionIndex 3 gives "... where [SessionIndex] = 3".
            currentSessionindex = Mail_Analytics.AnalyticsDataCollection.sessionIndex;
            // After this check the stored mail type always equals selectedval, whether it was
            // empty, different or already equal. The unresponded branches below read it back from
            // Valuestore rather than from the parameter.
            if (string.IsNullOrEmpty(MailSuite.Support.Valuestore.ResponseTimeSummarySelectedMailType) || MailSuite.Support.Valuestore.ResponseTimeSummarySelectedMailType != selectedval)
            {
                MailSuite.Support.Valuestore.ResponseTimeSummarySelectedMailType = selectedval;
            }
            try
            {
                // The branch is chosen by Valuestore.ReportName, tested against both the id-style
                // and the display form of the shared-mailbox name. Every other report, the
                // distribution group included, takes this first branch, where the table name
                // decides the query.
                if (MailSuite.Support.Valuestore.ReportName != "Response_Time_Shared_Mailbox_Summary" && MailSuite.Support.Valuestore.ReportName != "Response Time Summary for Shared Mailbox")
                {
                    // The user-mailbox and distribution summary tables share this branch. The
                    // distribution form leaves out the two columns that split unresponded mails
                    // into user and automatic counts, matching the absence of those labels for
                    // distribution groups in AddReportTableNames.
                    if (datasheet == "TBL_InboxConversation_Analytics_7" || datasheet == "TBL_DistributionAnalytics_Summary_4")
                    {
                        if (MailSuite.Support.Valuestore.ReportName == "ResponseTimeSummaryDistributionGroup")
                        {
                            tmpQuery = string.Format("SELECT [Mailbox Name],[Email Address],[Number of Mails Received] as [Number of Received Mails],[Number of Mails with Responses] as [Number of Responded Mails],[Total Number of Mails without Responses] as [Number of Unresponded Mails],[Number of Mails within the Response Time limit],[Number of Mails exceeding the Response Time limit] ,[Average Response Time] FROM [{0}] where [SessionIndex] = {1}", datasheet, currentSessionindex);
                        }
                        else
                        {
                            tmpQuery = string.Format("SELECT [Mailbox Name],[Email Address],[Number of Mails Received] as [Number of Received Mails],[Number of Mails with Responses] as [Number of Responded Mails],[Total Number of Mails without Responses] as [Number of Unresponded Mails],[Actual Mails without Responses] as [Number of Unresponded User Mails],[Number of Automatic Replies] as [Number of Unresponsed Automatic Mails],[Number of Mails within the Response Time limit],[Number of Mails exceeding the Response Time limit],[Average Response Time] FROM [{0}] where [SessionIndex] = {1}", datasheet, currentSessionindex);
                        }
                    }
                    else if (datasheet == "TBL_InboxConversation_Analytics_ExceedTime_8" || datasheet == "TBL_DistributionMails_AfterExceedLimit_6")
                    {
                        if (MailSuite.Support.Valuestore.ReportName == "ResponseTimeSummaryDistributionGroup")
                        {
                            tmpQuery = string.Format("SELECT [User Mailbox Name] as [Mailbox Name],[User Email Address] as [Email Address],[Received Mail From Address] as [From],[Received Mail To Address] as [To],[Received Mail CC] as [Cc],[Received Mail Subject] as [Subject],[Received Mail ReceivedTime] as [Received Mail Time],[Actual Sender Address],[Sent Mail From Address] as [Responded From],[Sent Mail To Address] as [Responded To],[Sent Mail CC] as [Responded Cc],[Sent Mail Subject] as [Responded Subject],[Sent Mail Time] as [Responded On],[Total Response Mail Time Duration] as [Total Response Time (including non-working hours)], [Actual Response Mail Time Duration] as [Actual Response Time (working hours only)] FROM [{0}] where [SessionIndex] = {1}", datasheet, currentSessionindex);
                        }
                        else
                        {
                            tmpQuery = string.Format("SELECT [User Mailbox Name] as [Mailbox Name],[User Email Address] as [Email Address],[Received Mail From Address] as [From],[Received Mail To Address] as [To],[Received Mail CC] as [Cc],[Received Mail Subject] as [Subject],[Received Mail ReceivedTime] as [Received Mail Time],[Actual Sender Address],[Sent Mail From Address] as [Responded From],[Sent Mail To Address] as [Responded To],[Sent Mail CC] as [Responded Cc],[Sent Mail Subject] as [Responded Subject],[Sent Mail Time] as [Responded On],[Total Response Mail Time Duration] as [Total Response Time (including non-working hours)], [Actual Response Mail Time Duration] as [Actual Response Time (working hours only)] FROM [{0}] where [SessionIndex] = {1}", datasheet, currentSessionindex);
                        }
                    }
                    else if (datasheet == "TBL_InboxConversation_Analtics_NOnExceedTime_8" || datasheet == "TBL_DistributionMails_WithInExceedTimeLimit_6")
                    {
                        if (MailSuite.Support.Valuestore.ReportName == "ResponseTimeSummaryDistributionGroup")
                        {
                            tmpQuery = string.Format("SELECT [User Mailbox Name] as [Mailbox Name],[User Email Address] as [Email Address],[Received Mail From Address] as [From],[Received Mail To Address] as [To],[Received Mail CC] as [Cc],[Received Mail Subject] as [Subject],[Received Mail ReceivedTime] as [Received Mail Time],[Actual Sender Address],[Sent Mail From Address] as [Responded From],[Sent Mail To Address] as [Responded To],[Sent Mail CC] as [Responded Cc],[Sent Mail Subject] as [Responded Subject],[Sent Mail Time] as [Responded On],[Total Response Mail Time Duration] as [Total Response Time (including non-working hours)], [Actual Response Mail Time Duration] as [Actual Response Time (working hours only)] FROM [{0}] where [SessionIndex] = {1}", datasheet, currentSessionindex);
                        }
                        else
                        {
                            tmpQuery = string.Format("SELECT [User Mailbox Name] as [Mailbox Name],[User Email Address] as [Email Address],[Received Mail From Address] as [From],[Received Mail To Address] as [To],[Received Mail CC] as [Cc],[Received Mail Subject] as [Subject],[Received Mail ReceivedTime] as [Received Mail Time],[Actual Sender Address],[Sent Mail From Address] as [Responded From],[Sent Mail To Address] as [Responded To],[Sent Mail CC] as [Responded Cc],[Sent Mail Subject] as [Responded Subject],[Sent Mail Time] as [Responded On],[Total Response Mail Time Duration] as [Total Response Time (including non-working hours)], [Actual Response Mail Time Duration] as [Actual Response Time (working hours only)] FROM [{0}] where [SessionIndex] = {1}", datasheet, currentSessionindex);
                        }
                    }
                    else if (datasheet == "TBL_NOResponseMail_7" || datasheet == "TBL_DistributionNOResponseMail_4")
                    {
                        // Which query is built depends on the stored label, not on the table.
                        // "Unresponded Mails" reads datasheet unfiltered. The user and automatic
                        // labels query TBL_NOResponseMail_7 by name with [Reply Type] set to
                        // 'HumanReply' or 'AutoReply'. Any other label leaves tmpQuery unchanged.
                        // For example, "Unresponded Automatic Mails" with session 2 gives "...
                        // FROM [TBL_NOResponseMail_7] where [Reply Type] = 'AutoReply' And
                        // [SessionIndex] = 2".
                        if (MailSuite.Support.Valuestore.ResponseTimeSummarySelectedMailType == "Unresponded Mails")
                        {
                            // The arguments are passed session first, so {0} is the index and {1}
                            // is the table, which is inserted here without brackets.
                            tmpQuery = string.Format("SELECT [User Mailbox Name] as [Mailbox Name],[User Email Address] as [Email Address],[Received Mailbox From Address] as [From],[Received Mail To Address] as [To],[Received Mail CC] as [Cc],[Received Mail Subject] as [Subject],[Received Mail Time] as [Received on]	FROM {1} where [SessionIndex] = {0}", currentSessionindex, datasheet);
                        }
                        else if (MailSuite.Support.Valuestore.ResponseTimeSummarySelectedMailType == "Unresponded User Mails")
                        {
                            // The single quotes belong to replyType itself, so the value lands in
                            // the SQL as a string literal.
                            string replyType = "'HumanReply'";
                            tmpQuery = string.Format("SELECT [User Mailbox Name] as [Mailbox Name],[User Email Address] as [Email Address],[Received Mailbox From Address] as [From],[Received Mail To Address] as [To],[Received Mail CC] as [Cc],[Received Mail Subject] as [Subject],[Received Mail Time] as [Received on] FROM [TBL_NOResponseMail_7] where [Reply Type] = {0} And [SessionIndex] = {1} ", replyType, currentSessionindex);
                        }
                        else if (MailSuite.Support.Valuestore.ResponseTimeSummarySelectedMailType == "Unresponded Automatic Mails")
                        {
                            string replyType = "'AutoReply'";
                            tmpQuery = string.Format("SELECT [User Mailbox Name] as [Mailbox Name],[User Email Address] as [Email Address],[Received Mailbox From Address] as [From],[Received Mail To Address] as [To],[Received Mail CC] as [Cc],[Received Mail Subject] as [Subject],[Received Mail Time] as [Received on] FROM [TBL_NOResponseMail_7] where [Reply Type] = {0} And [SessionIndex] = {1}", replyType, currentSessionindex);
                        }
                    }
                    else if (datasheet == "TBL_FullCoversation_8")
                    {
                        // The full-conversation queries, here and for the distribution and shared
                        // mailboxes, are the only ones with an ORDER BY, and they sort rows by
                        // received mail time.
                        tmpQuery = string.Format("SELECT [Mailbox Name],[Folder Name],[Folder Path],[From Address] as [From],[To Address] as [To],[CC],[Subject],[Received Mail Time] as [Received On],[Has Responses],[Actual Sender Address],[Responded Mail From Address] as [Responded From],[Responded Mail To Address] as [Responded To],[Responded Mail CC] as [Responded Cc],[Responded Mail Subject] as [Responded Subject],[Responded Mail Sent Time] as [Responded on] FROM {0} where [SessionIndex] = {1} order by [Received Mail Time]", datasheet, currentSessionindex);
                    }
                    else if (datasheet == "TBL_DistributionFullCoversation_5")
                    {
                        tmpQuery = string.Format("SELECT [Mailbox Name],[Folder Name],[Folder Path],[From Address] as [From],[To Address] as [To],[CC],[Subject],[Received Mail Time] as [Received On],[Has Responses],[Actual Sender Address],[Responded Mail From Address] as [Responded From],[Responded Mail To Address] as [Responded To],[Responded Mail CC] as [Responded Cc],[Responded Mail Subject] as [Responded Subject],[Responded Mail Sent Time] as [Responded on]FROM {0} where [SessionIndex] = {1} order by [Received Mail Time]", datasheet, currentSessionindex);
                    }
                    else if (datasheet == "TBL_AvgResponseTime_4" || datasheet == "TBL_AverageResponseTime_UsermailBox_7")
                    {
                        // This query serves both average-response tables named in the test. As at
                        // the unresponded query, {0} is the session index and {1} is the table.
                        tmpQuery = string.Format("SELECT [Mailbox Name],[Mailbox Address],[Number of Mails Received],[Number of Responses] as [Number of Responded Mails],[Responded From],[Number of Responses by user],[Average Response Time],[Longest Response Time],[Shortest Response Time]FROM [{1}] where	[SessionIndex] = {0}", currentSessionindex, datasheet);
                    }
                }
                else if (datasheet == "TBL_AnalyticsSummary_SharedMB_1")
                {
                    // The shared-mailbox queries write their table name into the SQL text, so only
                    // the session index is substituted. The average-response query is the one
                    // exception, since it formats datasheet in as {1}.
                    tmpQuery = string.Format("SELECT [Mailbox Name],[Email Address],[Number of Mails Received] as [Number of Received Mails],[Number of Mails with Responses] as [Number of Responded Mails],[Total Number of Mails without Responses] as [Number of UnResponded Mails],[Actual Mails without Responses] as [Number of Unresponded User Mails],[Number of Automatic Replies] as [Number of Unresponsed Automatic Mails],[Number of Mails within the Response Time limit],[Number of Mails exceeding the Response Time limit],[Average Response Time] FROM [TBL_AnalyticsSummary_SharedMB_1] Where [Sessionindex] = {0}", currentSessionindex);
                }
                else if (datasheet == "TBL_Fullconv_SharedMb_2")
                {
                    tmpQuery = string.Format("SELECT [Mailbox Name],[From Address] as [From],[To Address]  as [To],[Folder Name],[Folder Path],[Subject],[CC],[Received Mail Time] as [Received On],[Has Responses],[Responded Mail From Address]  as [Responded From],[Responded Mail To Address]  as [Responded To],[Responded Mail Subject]  as [Responded Subject],[Responded Mail CC]  as [Responded Cc],[Responded Mail Sent Time]  as [Responded On] FROM [TBL_Fullconv_SharedMb_2] where [SessionIndex] = {0} order by [Received Mail Time]", currentSessionindex);
                }
                else if (datasheet == "TBL_AutoReplyMails_SharedMB_1")
                {
                    tmpQuery = string.Format("SELECT [User Mailbox Name] as [Mailbox Name],[Received Mailbox From Address]  as [From],[Received Mail To Address]  as [To],[Received Mail CC]  as [Cc],[Received Mail Subject]  as [Subject],[Received Mail Time]  as [Received On] FROM [TBL_AutoReplyMails_SharedMB_1] where [SessionIndex] = {0}", currentSessionindex);
                }
                else if (datasheet == "TBL_NonExceedTime_SharedMB_4")
                {
                    tmpQuery = string.Format("SELECT [User Mailbox Name] as [Mailbox Name],[User Email Address] as [Email Address],[Received Mail From Address] as [From],[Received Mail To Address] as [To],[Received Mail CC] as [Cc],[Received Mail Subject]  as [Subject],[Received Mail Time]  as [Received On],[Sent Mail From Address]  as [Responded From],[Sent Mail To Address] as [Responded To],[Sent Mail CC] as [Responded Cc],[Sent Mail Subject]  as [Responded Subject],[Sent Mail Time] as [Responded On],[Total Response Mail Time Duration] as [Total Response Time (including non-working hours)], [Actual Response Mail Time Duration] as [Actual Response Time (working hours only)] FROM [TBL_NonExceedTime_SharedMB_4] where [SessionIndex] = {0}", currentSessionindex);
                }
                else if (datasheet == "TBL_ExceedTime_SharedMB_4")
                {
                    tmpQuery = string.Format("SELECT [User Mailbox Name] as [Mailbox Name],[User Email Address] as [Email Address],[Received Mail From Address] as [From],[Received Mail To Address] as [To],[Received Mail CC] as [Cc],[Received Mail Subject]  as [Subject],[Received Mail Time] as [Received On],[Sent Mail From Address]  as [Responded From],[Sent Mail To Address] as [Responded To],[Sent Mail CC] as [Responded Cc],[Sent Mail Subject]  as [Responded Subject],[Sent Mail Time] as [Responded On],[Total Response Mail Time Duration] as [Total Response Time (including non-working hours)], [Actual Response Mail Time Duration] as [Actual Response Time (working hours only)] FROM [TBL_ExceedTime_SharedMB_4] where [SessionIndex] = {0}", currentSessionindex);
                }
                else if (datasheet == "TBL_NOResponseMail_SharedMB_1")
                {
                    // The unfiltered query is built first and is replaced by a 'HumanReply'
                    // filtered one when the stored label is "Unresponded User Mails". Automatic
                    // replies need no filter case here, because AddReportTableNames maps the
                    // automatic label to TBL_AutoReplyMails_SharedMB_1.
                    tmpQuery = string.Format("SELECT [User Mailbox Name] as [Mailbox Name],[User Email Address] as [Email Address],[Received Mailbox From Address] as [From],[Received Mail To Address] as [To],[Received Mail CC] as [Cc],[Received Mail Subject] as [Subject],[Received Mail Time] as [Received On] FROM [TBL_NOResponseMail_SharedMB_1] where [SessionIndex] = {0}", currentSessionindex);
                    if (MailSuite.Support.Valuestore.ResponseTimeSummarySelectedMailType == "Unresponded User Mails")
                    {
                        string replyType = "'HumanReply'";
                        tmpQuery = string.Format("SELECT [User Mailbox Name] as [Mailbox Name],[User Email Address] as [Email Address],[Received Mailbox From Address] as [From],[Received Mail To Address] as [To],[Received Mail CC] as [Cc],[Received Mail Subject] as [Subject],[Received Mail Time] as [Received On] FROM [TBL_NOResponseMail_SharedMB_1] where [Reply Type] = {0} And [SessionIndex] = {1} ", replyType, currentSessionindex);
                    }
                }
                else if (datasheet == "TBL_AverageResponseTime_SharedMB_1")
                {
                    tmpQuery = string.Format("SELECT [Mailbox Address],[Mailbox Name],[Number of Mails Received],[Number of Responses] as [Number of Responded Mails],[Responded From],[Number of Responses by user],[Average Response Time],[Longest Response Time],[Shortest Response Time]FROM [{1}] where	[SessionIndex] = {0}", currentSessionindex, datasheet);
                }
            }
            catch (Exception ex)
            {
                // This catch does not set ErrorLogPath, so the entry goes to whatever path the
                // writer already holds. tmpQuery keeps the caller's value or whatever was assigned
                // before the failure.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "Selectquery", ex.Message);
            }
        }
        /// <summary>
        /// Resolves the export folder from settings.xml, falling back to the common documents
        /// folder, and creates it if needed. It then prepares the workbook name according to the
        /// overwrite setting and writes the table and its chart there.
        /// </summary>
        public void CreateExcelFileAndExportChart(DataTable dttable)
        {
            try
            {
                // The lookup follows the settings.xml pattern of GetMailItemInputDetails2: the
                // last AppdataFolder with a readable Location gives Location\Export, and without
                // settings.xml the common documents Export folder is used. If no Location is
                // readable, the folder stays empty. Directory.Exists("") is false and
                // CreateDirectory("") throws ArgumentException, which the outer catch logs before
                // any workbook is written.
                string exportChartFolder = string.Empty;
                string appDataFileLocation = string.Format(@"{0}\{1}\{2}\{3}\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!Directory.Exists(appDataFileLocation))
                {
                    Directory.CreateDirectory(appDataFileLocation);
                }
                string appsettingsFilename = string.Format(@"{0}\{1}", appDataFileLocation, "settings.xml");
                if (!File.Exists(appsettingsFilename))
                {
                    exportChartFolder = string.Format(@"{0}\{1}\{2}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Export");
                }
                else
                {
                    IEnumerable<XElement> appdataFolders = XDocument.Load(appsettingsFilename).Descendants("AppdataFolder");
                    foreach (XElement appdatafolder in appdataFolders)
                    {
                        try
                        {
                            exportChartFolder = string.Format(@"{0}\{1}", appdatafolder.Element("Location").Value, "Export");
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("PublishFile", "AppDataFolderRead", ex.Message);
                        }
                    }
                }
                if (!Directory.Exists(exportChartFolder))
                {
                    Directory.CreateDirectory(exportChartFolder);
                }
                // The workbook path comes from reportDetails rather than from the export folder
                // above. It is the directory part of ExportPath, with spaces and trailing
                // backslashes trimmed, plus ReportHeader. For example, ExportPath
                // "C:\Reports\out.xlsx" with header "Summary" gives "C:\Reports\Summary.xlsx". A
                // null directory, from a null or root ExportPath, makes Trim throw, and that is
                // logged below.
                string folderPath = Path.GetDirectoryName(reportDetails.ExportPath);
                folderPath = folderPath.Trim().TrimEnd('\\');
                string fileName = string.Format("{0}\\{1}.xlsx", folderPath, reportDetails.ReportHeader);
                // "rename" is matched without regard to case and keeps the earlier workbook by
                // adding a timestamp suffix. The suffix uses hh, the 12-hour clock with no AM/PM
                // marker. Any other setting deletes the existing workbook first, and File.Delete
                // does nothing when the file is absent. A null OverwriteConditions throws at
                // ToLower and is logged.
                if (reportDetails.OverwriteConditions.ToLower() == "rename")
                {
                    fileName = string.Format("{0}\\{1}_{2}.xlsx", folderPath, reportDetails.ReportHeader, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
                }
                else
                {
                    File.Delete(fileName);
                }
                // The writer receives the final name, so under "rename" each export is a new file,
                // and otherwise it replaces the file just deleted.
                CreateOpenXmlDocumentToExcelExport(dttable, fileName);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "CreateExcelFileAndExportChart()", ex.Message);
            }
        }
    }
}

/*
 * Loads a saved mail export job into this wizard form and keeps the form's controls in step with
 * what the user picks. On load, exchgConnType chooses mailbox or public-folder mode and the form
 * sets a default export folder. When strMailBoxHashKeyName names a job, LoadMailExportSettings
 * finds that job's XML files, fills an XmlDetails from its TaskProperties element, and applies the
 * values to radio buttons, text boxes, the recipient list and, through LoadScheduleProperties, the
 * schedule page. assignPFOptinToGui then turns the stored public-folder option into a wizardTabs
 * index, and ShowPageBanner runs last for that index. The other handlers add and remove
 * recipients, switch folder tabs and panels, and start the folderLoader worker or a status updater
 * that collects users.
 */
#region NameSpaces

using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using Pelvera.Office.Application.Common;
using Pelvera.Office.Application.Logging;
using Pelvera.Office.Application.UI;
using PelveraTaskScheduler;
using SPOnlineReporter;
using System.Xml.Linq;
using System.IO;
using System.Linq;
using Pelvera.Office.Application.Utilities;
using MailArchiver;
using ExchangeMailExtractor;
using Pelvera.Office.Application.Encryption;
using Microsoft.VisualBasic;

#endregion

namespace MailExport
{
    public partial class FrmNewExportToPst : Form
    {
        #region Variables/Properties

        /// <summary>
        /// Callback that takes no arguments; ProcessStatus_ProcessStart stores LoadUserDetailsList
        /// in ProcssUpdater as one of these.
        /// </summary>
        public delegate void UpdateCallback();

        #endregion

        #region Event Handlers


        /// <summary>
        /// Opens the connector configuration dialog as a modal window centred on this form. Its
        /// result is not read here; the call only blocks until the dialog closes.
        /// </summary>
        private void btnConfigureExchServerDetails_Click(object sender, EventArgs e)
        {
            ConnectorParent oConnectorParent = new ConnectorParent();
            oConnectorParent.StartPosition = FormStartPosition.CenterParent;
            oConnectorParent.ShowDialog();
        }

        /// <summary>
        /// Reads the saved job named jobname, returns its settings and applies them to this form's
        /// controls along the way. The job's files sit in a folder named after the job, and jobname
        /// appears twice in the main file's path, once as the folder and once as the file name: a
        /// job called Weekly is read from ...\Mail Export\Weekly\Weekly.xml. The load of that main
        /// file has no try around it, so an exception there goes back to the caller, which is
        /// frmExportToPst_Load and logs it.
        /// </summary>
        private MailArchiver.XmlDetails LoadMailExportSettings(string jobname)
        {
            MailArchiver.XmlDetails xd = new XmlDetails();

            // The task name box shows jobname for now; LoadScheduleProperties overwrites it with
            // the schedule's own task name when a schedule file exists.
            txtTaskName.Text = jobname;
            // Draws the banner for the tab that is selected now; frmExportToPst_Load draws it
            // again after assignPFOptinToGui may have moved to another tab.
            ShowPageBanner(wizardTabs.SelectedIndex);
            // Stays a fresh default instance unless the ScheduleDetails file exists further down.
            ScheduleTaskSettings scheduleSettings = new ScheduleTaskSettings();

            // Every path starts empty and is filled by one of the two branches below; if
            // settings.xml has no AppdataFolder element with a Location, they stay empty.
            string scheduleTaskFolder = string.Empty;
            string TaskSettingsPath = string.Empty;
            string ScheduleDetailsFileName = string.Empty;
            string folderConditionsFileName = string.Empty;
            string itemConditionsFileName = string.Empty;
            string selectedFoldersFN = string.Empty;
            string recipientFN = string.Empty;

            // Builds the Config folder under CommonApplicationData and creates it if missing, so
            // it exists after this point.
            string strLogFolder = string.Format(@"{0}\{1}\{2}\{3}\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");

            if (!Directory.Exists(strLogFolder))
            {
                Directory.CreateDirectory(strLogFolder);
            }
            // Whether settings.xml exists decides where task settings are kept: without it, a
            // fixed tree under CommonDocuments is used; with it, the Location of its AppdataFolder
            // elements is the base.
            string firstrunFile = string.Format(@"{0}\settings.xml", strLogFolder);
            if (!File.Exists(firstrunFile))
            {
                // Default layout is CommonDocuments\<suite folder>\Task Settings\Mail
                // Export\<jobname>\, with one fixed file name plus .xml per kind of setting. The
                // "{5}{6}" formats below yield the same shape as "{5}.xml": "ItemConditions" and
                // ".xml" give ItemConditions.xml.
                scheduleTaskFolder = string.Format(@"{0}\{1}\{2}\{3}\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "Mail Export", jobname);

                TaskSettingsPath = string.Format(@"{0}\{1}\{2}\{3}\{4}\{5}.xml", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "Mail Export", jobname, jobname);

                ScheduleDetailsFileName = string.Format(@"{0}\{1}\{2}\{3}\{4}\{5}.xml", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "Mail Export", jobname, "ScheduleDetails");

                folderConditionsFileName = string.Format(@"{0}\{1}\{2}\{3}\{4}\{5}.xml", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "Mail Export", jobname, "FolderConditions");

                itemConditionsFileName = string.Format(@"{0}\{1}\{2}\{3}\{4}\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "Mail Export", jobname, "ItemConditions", ".xml");

                selectedFoldersFN = string.Format(@"{0}\{1}\{2}\{3}\{4}\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "Mail Export", jobname, "SelectedFolders", ".xml");

                recipientFN = string.Format(@"{0}\{1}\{2}\{3}\{4}\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "Mail Export", jobname, "Recipients", ".xml");


            }
            else
            {

                // Each AppdataFolder element overwrites all seven paths, so with several elements
                // the last one that has a Location wins.
                XDocument taskSettingsDoc = XDocument.Load(firstrunFile);
                var data = from r in taskSettingsDoc.Descendants("AppdataFolder")
                           select r;
                foreach (XElement info in data)
                {
                    try
                    {
                        // No suite folder name is added in this branch; Location is taken as the
                        // folder right above "Task Settings". An element with no Location throws
                        // at .Value, the error is logged, and the paths keep whatever they held
                        // before.
                        scheduleTaskFolder = string.Format(@"{0}\{1}\{2}\{3}", info.Element("Location").Value, "Task Settings", "Mail Export", jobname);

                        TaskSettingsPath = string.Format(@"{0}\{1}\{2}\{3}\{4}.xml", info.Element("Location").Value, "Task Settings", "Mail Export", jobname, jobname);

                        ScheduleDetailsFileName = string.Format(@"{0}\{1}\{2}\{3}\{4}.xml", info.Element("Location").Value, "Task Settings", "Mail Export", jobname, "ScheduleDetails");

                        folderConditionsFileName = string.Format(@"{0}\{1}\{2}\{3}\{4}.xml", info.Element("Location").Value, "Task Settings", "Mail Export", jobname, "FolderConditions");

                        itemConditionsFileName = string.Format(@"{0}\{1}\{2}\{3}\{4}.xml", info.Element("Location").Value, "Task Settings", "Mail Export", jobname, "ItemConditions");

                        selectedFoldersFN = string.Format(@"{0}\{1}\{2}\{3}\{4}.xml", info.Element("Location").Value, "Task Settings", "Mail Export", jobname, "SelectedFolders");

                        recipientFN = string.Format(@"{0}\{1}\{2}\{3}\{4}.xml", info.Element("Location").Value, "Task Settings", "Mail Export", jobname, "Recipients");

                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeConnector", "AppDataFolderRead", ex.Message);
                    }
                }
            }
            ////read task settings
            XDocument taskSettingsFile = XDocument.Load(TaskSettingsPath);
            // Every TaskProperties element writes into the same xd, so when there are several,
            // later ones overwrite values set by earlier ones.
            var taskInfo = from r in taskSettingsFile.Descendants("TaskProperties")
                           select r;
            foreach (XElement info in taskInfo)
            {
                // Required elements are read through Element(...).Value, which throws when the
                // element is missing, as Boolean.Parse does on text that is not a boolean. Such an
                // error stops filling xd at that point, without logging: fields set before it keep
                // their values and the rest keep XmlDetails defaults.
                try
                {
                    string selectedTaskType = string.Empty;
                    // SelectedTaskType is optional and stays empty when missing. It is read first
                    // but stored in xd only near the end, so an error in between leaves
                    // xd.SelectedTaskType unset.
                    try
                    {
                        selectedTaskType = info.Element("SelectedTaskType").Value;
                    }
                    catch { }
                    xd.ItemFilterSettings = info.Element("ItemFilterSettings").Value;
                    xd.SelectedFolderOption = info.Element("SelectedFolderOption").Value;
                    xd.AttachmentName = info.Element("AttachmentName").Value;
                    xd.AttachmentOverwriteCondition = info.Element("AttachmentOverwriteCondition").Value;

                    xd.ExportFileName = info.Element("ExportFileName").Value;
                    xd.ExportContactName = info.Element("ExportContactName").Value;
                    xd.ExportEventName = info.Element("ExportEventName").Value;
                    xd.ExportTaskName = info.Element("ExportTaskName").Value;
                    xd.ExportFolderName = info.Element("ExportFolderName").Value;

                    xd.ExportLocation = info.Element("ExportLocation").Value;



                    xd.FileOverwriteCondition = info.Element("FileOverwriteCondition").Value;
                    xd.ContactOverwriteCondition = info.Element("ContactOverwriteCondition").Value;
                    xd.TaskOverwriteCondition = info.Element("TaskOverwriteCondition").Value;
                    xd.EventOverwriteCondition = info.Element("EventOverwriteCondition").Value;
                    // Boolean.Parse accepts "True" or "False" in any case, with surrounding white
                    // space; any other text throws FormatException, which the outer catch takes.
                    xd.FolderTimeStamp = Boolean.Parse(info.Element("FolderTimeStamp").Value);
                    xd.OnlineUserName = info.Element("OnlineUserName").Value;


                    xd.SaveAttachments = Boolean.Parse(info.Element("SaveAttachments").Value);

                    xd.TemplateName = info.Element("TemplateName").Value;

                    xd.MailBoxType = info.Element("MailBoxType").Value;
                    xd.PublicFolderOption = info.Element("PublicFolderOption").Value;

                    xd.CreateTimeStampFolder = Boolean.Parse(info.Element("CreateTimeStampFolder").Value);
                    xd.ExportType = info.Element("ExportType").Value;
                    xd.DataRangeFilterSettings = info.Element("DataRangeFilterSettings").Value;

                    // Defaults are set before the optional reads, so a file with no CsvPath or
                    // SaveFromCsv loads as a recipient-list job. If CsvPath exists but SaveFromCsv
                    // does not, the path is kept and SaveFromCsv stays false.
                    xd.SaveFromCsv = false;
                    xd.CsvPath = string.Empty;
                    try
                    {
                        xd.CsvPath = info.Element("CsvPath").Value;
                        xd.SaveFromCsv = Boolean.Parse(info.Element("SaveFromCsv").Value);
                    }
                    catch (Exception)
                    {
                    }
                    // IncludeSubPublicFolders is required: a missing element throws here and ends
                    // parsing of this TaskProperties element.
                    string tempvalue = info.Element("IncludeSubPublicFolders").Value;

                    try
                    {
                        // SaveMetadata is optional; a missing or non-boolean value leaves the
                        // XmlDetails default.
                        xd.SaveMetadata = Boolean.Parse(info.Element("SaveMetadata").Value);
                    }
                    catch { }

                    try
                    {
                        xd.SelectedTaskType = selectedTaskType;
                    }
                    catch
                    {
                    }
                    if (tempvalue != null)
                    {
                        xd.IncludeSubPublicFolders = bool.Parse(tempvalue);
                    }
                    else
                    {
                        xd.IncludeSubPublicFolders = false;
                    }


                }
                catch { }
            }
            // Copies the public-folder options into the form fields that assignPFOptinToGui reads;
            // frmExportToPst_Load calls that method after this one returns.
            IncludeSubPublicFolders = xd.IncludeSubPublicFolders;
            PublicFolderOption = xd.PublicFolderOption;



            // Each saved choice picks one of a pair of controls. For MailBoxType, any value other
            // than "all", including one left empty by a parsing error, selects filtered users; for
            // ExportType, anything other than "full" selects incremental.
            if (xd.CreateTimeStampFolder)
            {
                chkCreateNewExportFolder.Checked = true;
            }
            else
            {
                rdoSameFolder.Checked = true;
            }

            // The recipient list is filled only after this choice is set; the mailbox radio
            // handlers in this file clear lstFilteredUsers whenever they run.
            if (xd.MailBoxType == "all")
            {
                radTaskAllMailbox.Checked = true;
            }
            else
            {
                radTaskFilterUsers.Checked = true;
            }

            if (xd.ExportType == "full")
            {
                radFullExportOption.Checked = true;
            }
            else
            {
                radIncrementalExportOption.Checked = true;
            }

            txtExportLocation.Text = xd.ExportLocation;





            // Two separate tests: a value that matches neither string leaves both folder radio
            // buttons as they were.
            if (xd.SelectedFolderOption == "availablefolders")
            {
                rdoavfolders.Checked = true;
            }
            if (xd.SelectedFolderOption == "foldertypes")
            {
                rdofoldertypes.Checked = true;
            }

            // Compared after ToLower, so "AND" and "And" both select all conditions; any other
            // value selects any condition.
            if (xd.ItemFilterSettings.ToLower() == "and")
            {
                radOptionAll.Checked = true;
            }
            else
            {
                anyCondition.Checked = true;
            }

            // Recipient-list jobs read their mailboxes from Recipients.xml; CSV jobs only restore
            // the CSV path.
            if (xd.SaveFromCsv == false)
            {
                chkRecipientSelection.Checked = true;
                List<RecipientDetails> mailboxList = new List<RecipientDetails>();
                //read recipient list
                try
                {
                    // A missing or unreadable Recipients.xml is logged and leaves mailboxList
                    // empty; a User element without smtpAddress or displayName is logged and
                    // skipped.
                    XDocument recipientFile = XDocument.Load(recipientFN);
                    var recipientInfo = from r in recipientFile.Descendants("User")
                                        select r;
                    foreach (XElement info in recipientInfo)
                    {
                        try
                        {
                            RecipientDetails recipient = new RecipientDetails();
                            recipient.smtpAddress = info.Element("smtpAddress").Value;
                            recipient.displayName = info.Element("displayName").Value;
                            mailboxList.Add(recipient);
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("exchangeconnector", "Edittaskloadproperties_loadrecipients_mappedColumns", ex.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("exchangeconnector", "Edittaskloadproperties_loadrecipients", ex.Message);
                }


                // Loaded recipients are shown only in filtered-users mode; in all-mailbox mode
                // they are read but not shown.
                if (radTaskFilterUsers.Checked)
                {
                    if (mailboxList.Count > 0)
                    {
                        foreach (RecipientDetails mailbox in mailboxList)
                        {
                            try
                            {
                                string key = string.Format("{0}{1}", mailbox.displayName, mailbox.smtpAddress);
                                if (!lstFilteredUsers.Items.ContainsKey(key))
                                {
                                    ListViewItem lvitem = new ListViewItem(mailbox.displayName);
                                    // A piped address holds several fields: for "a|b|c" the second
                                    // column gets "a" and the third gets "c", the same email and
                                    // type columns that btnRecAdd_Click fills. A plain address
                                    // fills only the second column.
                                    if (mailbox.smtpAddress.Contains('|'))
                                    {
                                        string[] parts = mailbox.smtpAddress.Split('|');
                                        lvitem.SubItems.Add(parts[0]);
                                        lvitem.SubItems.Add(parts[2]);
                                    }
                                    else
                                    {
                                        lvitem.SubItems.Add(mailbox.smtpAddress);
                                    }
                                    // Uses the first image of the list view's image list.
                                    lvitem.ImageIndex = 0;
                                    lvitem.Name = string.Format("{0}{1}", mailbox.displayName, mailbox.smtpAddress);
                                    lstFilteredUsers.Items.Add(lvitem);
                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog("exchangeconnector", "Edittaskloadproperties_loadrecipientslstView", ex.Message);
                            }
                        }
                    }
                }
            }
            else
            {
                txtSaveCsv.Checked = true;
                txtCsv.Text = xd.CsvPath;
            }

            // With no ScheduleDetails file, rdoRunNow is checked instead of loading schedule
            // controls.
            if (File.Exists(ScheduleDetailsFileName))
            {
                ScheduleTaskSettings scheduleDeatils = new ScheduleTaskSettings();
                // LoadScheduleSettings takes the job name; the ScheduleDetails path is used only
                // to test whether a schedule was saved.
                scheduleSettings = scheduleDeatils.LoadScheduleSettings(jobname);
                LoadScheduleProperties(scheduleSettings);
            }
            else
            {
                rdoRunNow.Checked = true;
            }


            // frmExportToPst_Load sets isEditMode before calling this method, so folder and item
            // conditions are restored whenever a saved job is opened.
            if (isEditMode)
            {
                RestoreFolderItemConditions();
            }

            return xd;
        }
        /// <summary>
        /// Fills the schedule page from the first trigger only. An exception, such as an empty
        /// Triggers list, a date outside a picker's MinDate and MaxDate, or a number outside a
        /// NumericUpDown's range, is logged and leaves the controls as set up to that point.
        /// </summary>
        private void LoadScheduleProperties(ScheduleTaskSettings sd)
        {
            try
            {
                ScheduleTrigger st = sd.Triggers[0];
                string value = GetScheduleTypeInString(st.ScheduleRunType);
                // IndexOf returns -1 when the string is not in the list, for example the empty
                // string that comes back for an unknown type. Setting SelectedIndex to -1 clears
                // the selection.
                int i = drpScheduleType.Items.IndexOf(value);
                drpScheduleType.SelectedIndex = i;


                // Every schedule panel is hidden first, so only the panel chosen by the switch
                // below ends up visible.
                gbpschedule_Daily.Visible = false;
                gbpschedule_week.Visible = false;
                gbpschedule_months.Visible = false;
                gbpS_once.Visible = false;
                gbpS_Idle.Visible = false;
                txtTaskName.Text = sd.ScheduleTaskName;

                // A saved schedule exists, so the schedule option is selected and its group box
                // enabled before the fields inside it are filled.
                raShedule.Checked = true;
                gpbSchedule.Enabled = true;

                StartDateTimePicker.Value = sd.StartDateTime;
                switch (st.ScheduleRunType)
                {
                    case ScheduleTaskRunType.Daily:
                        gbpschedule_Daily.Visible = true;
                        gbpschedule_Daily.Dock = DockStyle.Fill;
                        gbpschedule_Daily.BringToFront();
                        // The daily interval goes into the control named Years.
                        Years.Value = st.DaysInterval;

                        break;
                    case ScheduleTaskRunType.Weekly:

                        // All days are cleared first, so only the days in the saved string end up
                        // checked.
                        chkMonday.Checked = false;
                        chkTuesday.Checked = false;
                        chkWednesday.Checked = false;
                        chkThursday.Checked = false;
                        chkFriday.Checked = false;
                        chkSaturday.Checked = false;
                        chkSunday.Checked = false;

                        string[] days = null;
                        // Splits on " | " (space, pipe, space) with no limit and case-sensitive
                        // comparison: "MONDAY | FRIDAY" gives "MONDAY" and "FRIDAY". Only the
                        // exact upper-case names below check a box; other parts are ignored.
                        days = Strings.Split(st.SelectedWeekDays, " | ", -1, CompareMethod.Binary);
                        int idays = 0;

                        // UBound returns the last index, so the loop includes the final element.
                        for (idays = 0; idays <= Information.UBound(days, 1); idays++)
                        {
                            switch (days[idays].ToString())
                            {
                                case "MONDAY":
                                    chkMonday.Checked = true;
                                    break;
                                case "TUESDAY":
                                    chkTuesday.Checked = true;
                                    break;
                                case "WEDNESDAY":
                                    chkWednesday.Checked = true;
                                    break;
                                case "THURSDAY":
                                    chkThursday.Checked = true;
                                    break;
                                case "FRIDAY":
                                    chkFriday.Checked = true;
                                    break;
                                case "SATURDAY":
                                    chkSaturday.Checked = true;
                                    break;

                                case "SUNDAY":
                                    chkSunday.Checked = true;
                                    break;
                            }
                        }

                        gbpschedule_week.Visible = true;
                        gbpschedule_week.Dock = DockStyle.Fill;
                        gbpschedule_week.BringToFront();

                        // NumericUpDown.Value throws when the saved interval is outside the
                        // control's Minimum and Maximum range, and the catch below logs it.
                        weeks.Value = st.WeeksInterval;


                        break;
                    case ScheduleTaskRunType.Monthly:
                        gbpschedule_months.Visible = true;
                        gbpschedule_months.Dock = DockStyle.Fill;
                        gbpschedule_months.BringToFront();
                        // The saved months are what the months' dialog shows and the task is
                        // saved again with.
                        strMonthNumbers = st.SelectedMonths;

                        // decimal.Parse throws when DaysOfMonth is not a single number.
                        day.Value = decimal.Parse(st.DaysOfMonth);


                        break;
                    case ScheduleTaskRunType.MonthlyDOW:
                        gbpschedule_months.Visible = true;
                        gbpschedule_months.Dock = DockStyle.Fill;
                        gbpschedule_months.BringToFront();

                        // Day-of-week monthly schedules share the monthly panel but select
                        // raDayOfMonth and fill the two combo boxes from the trigger's week part
                        // and weekday strings.
                        raDayOfMonth.Checked = true;
                        DayCombo.Text = st.SelectedWeekParts;
                        MonthCombo.Text = st.SelectedWeekDays;
                        SelectMonths selectMonths = new SelectMonths(st.SelectedMonths);

                        break;
                    // Startup and logon schedules have no settings panel, so every schedule panel
                    // stays hidden.
                    case ScheduleTaskRunType.AtSystemStart:

                        break;
                    case ScheduleTaskRunType.AtLogon:

                        break;
                    case ScheduleTaskRunType.Once:
                        gbpS_once.Visible = true;
                        gbpS_once.Dock = DockStyle.Fill;
                        gbpS_once.BringToFront();

                        // A one-time schedule shows the same start date and time in its own
                        // picker.
                        dateTimeScheduleOne.Value = sd.StartDateTime;

                        break;
                    case ScheduleTaskRunType.OnIdle:
                        gbpS_Idle.Visible = true;
                        gbpS_Idle.Dock = DockStyle.Fill;
                        gbpS_Idle.BringToFront();

                        break;
                    // Any other run type is shown like a daily schedule.
                    default:
                        gbpschedule_Daily.Visible = true;
                        gbpschedule_Daily.Dock = DockStyle.Fill;
                        gbpschedule_Daily.BringToFront();
                        Years.Value = st.DaysInterval;

                        break;
                }

            }
            catch (Exception ex)
            {
                // Logged under the form's Name.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "loadscheduleproperties", ex.Message);
            }

        }
        /// <summary>
        /// Maps a run type to its schedule list entry; the text must match drpScheduleType's items exactly.
        /// Unknown types give an empty string.
        /// </summary>
        private string GetScheduleTypeInString(ScheduleTaskRunType runType)
        {

            // Starts empty, so a run type that matches no case below returns an empty string.
            string strScheduleType = string.Empty;
            try
            {
                switch (runType)
                {
                    case ScheduleTaskRunType.Daily:
                        strScheduleType = "Daily";

                        break;
                    case ScheduleTaskRunType.Weekly:
                        strScheduleType = "Weekly";

                        break;
                    case ScheduleTaskRunType.Monthly:
                    case ScheduleTaskRunType.MonthlyDOW:
                        strScheduleType = "Monthly";

                        break;
                    case ScheduleTaskRunType.Once:
                        strScheduleType = "Once";

                        break;
                    case ScheduleTaskRunType.AtSystemStart:
                        strScheduleType = "At System startup";

                        break;
                    case ScheduleTaskRunType.AtLogon:
                        strScheduleType = "At Logon";

                        break;
                    case ScheduleTaskRunType.OnIdle:
                        strScheduleType = "When idle";

                        break;
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "GetScheduleTypeInString", ex.Message);
            }


            return strScheduleType;
        }

        /// <summary>
        /// Prepares the form when it is first shown; when CheckEval returns false the form is
        /// closed. The order matters: mode setup comes first, then loading a saved job, then
        /// assignPFOptinToGui, then the banner.
        /// </summary>
        private void frmExportToPst_Load(object sender, EventArgs e)
        {
            try
            {
                if (!CheckEval(false, "Office 365 Export", "6.0"))
                {
                    this.Close();
                }
                txtTaskName.Enabled = true;
                pnlMailboxChoice.Visible = true;
                // Schedule type starts at the first entry; LoadScheduleProperties replaces it when
                // a saved schedule is loaded.
                drpScheduleType.SelectedIndex = 0;
                ajg.Visible = false;
                pnlCsvRecipients.Visible = false;
                tvExchangeStructure.Nodes.Clear();
                ais.Visible = false;
                // The default export folder is logFolder\Mail Export\ExportedFiles and is created
                // if missing. For a job being edited, LoadMailExportSettings replaces the location
                // text with the saved one.
                defaultExportFolder = string.Format(@"{0}\Mail Export\ExportedFiles", logFolder);
                if (!Directory.Exists(defaultExportFolder))
                {
                    Directory.CreateDirectory(defaultExportFolder);
                }
                txtExportLocation.Text = defaultExportFolder;

                // Public-folder mode changes the title, hides the mailbox selection panel, and
                // starts folder loading at once on the folderLoader worker.
                if (exchgConnType == "publicfolders")
                {
                    this.Text = "Export Public Folders to PST";
                    pnlMailboxChoice.Visible = false;
                    ajg.Visible = true;
                    chkPublicFolders.Checked = true;
                    // When no users are cached yet, a status updater starts the "UserDetailsList"
                    // process, which ProcessStatus_ProcessStart handles.
                    if (adusers.Count == 0)
                    {
                        updater = new ProcessStatusUpdater(false);
                        updater.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(ProcessStatus_ProcessStart);
                        updater.StartProcess(null, "UserDetailsList", null);
                    }


                    // The load button is disabled in both modes; each mode then adds its own root
                    // node to the cleared tree.
                    btnLoadFolders.Enabled = false;
                    tvExchangeStructure.Nodes.Add("Public Folders");
                    rdoavfolders.Text = "Select specific folders from public folders list";
                    // Folders start loading in the background at once; btnLoadFolders_Click checks
                    // IsBusy before starting this worker again.
                    folderLoader.RunWorkerAsync();
                    // Uses PublicFolderOption and IncludeSubPublicFolders as they are before any
                    // job is read; for a saved job this runs again after LoadMailExportSettings
                    // has set them.
                    assignPFOptinToGui();
                }
                else
                {
                    this.Text = "Export Message Folders to PST";
                    pnlCsvRecipients.Visible = true;
                    btnLoadFolders.Enabled = false;
                    tvExchangeStructure.Nodes.Add("Message Folders");
                    rdoavfolders.Text = "Select specific folders from recipient mailboxes";
                }
                // An empty strMailBoxHashKeyName means a new job; otherwise it names the job to edit, and the job
                // name is locked.
                if (strMailBoxHashKeyName != "")
                {
                    // Set before the load call so that LoadMailExportSettings restores folder and
                    // item conditions.
                    isEditMode = true;
                    // Controls and the PublicFolderOption and IncludeSubPublicFolders fields are
                    // set inside this call; an error in it is logged by the catch below and skips
                    // the remaining steps of this try.
                    XmlDetails xd = LoadMailExportSettings(strMailBoxHashKeyName);

                    txtTaskName.Enabled = false;
                    assignPFOptinToGui();
                }

                // Called last, so it sees the wizardTabs index set by assignPFOptinToGui.
                ShowPageBanner(wizardTabs.SelectedIndex);
                // Stop is disabled until a loading process enables it.
                btnStopLoading.Enabled = false;

            }
            catch (Exception ex)
            {
                // Any error during setup is logged, and the form stays as far as it got.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "frmMailExport_Load", ex.Message);
            }
        }

        /// <summary>
        /// Handles the updater's start event: it turns on a cancellable marquee bar for every
        /// process name, and only "UserDetailsList" then runs work. For that name it stores
        /// LoadUserDetailsList as ProcssUpdater and calls LoadMailboxesWithProgress.
        /// </summary>
        private void ProcessStatus_ProcessStart(object sender, ProcessStartEventArgs e)
        {

            try
            {
                updater.ShowProgressBar = true;
                updater.CanCancel = true;
                updater.MarqueeStyle = true;
                switch (e.ProcessName)
                {

                    case "UserDetailsList":
                        try
                        {
                            this.ProcssUpdater = new UpdateCallback(LoadUserDetailsList);

                            LoadMailboxesWithProgress();

                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("frmmailexport", "ProcessStatus_ProcessStart", ex.Message);
                        }
                        break;
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("frmmailexport", "ProcessStatus_ProcessStart", ex.Message);
            }
        }

        /// <summary>
        /// Sends a status line to the updater's dialog.
        /// </summary>
        private void LoadUserDetailsList()
        {
            updater.OnProcessStatusUpdate("Collecting list of users...");
        }

        /// <summary>
        /// Moves the public-folder options into the radio buttons and the wizardTabs index. The indexes
        /// are 2 for all folders, 1 for chosen folders, and 0 in mailbox mode.
        /// </summary>
        private void assignPFOptinToGui()
        {
            // An option of "all" selects folder types, mirrors IncludeSubPublicFolders in the
            // recursive box, goes to tab 2 and shows the folder types page. Any other value,
            // including an empty one, selects chosen folders and goes to tab 1. Mailbox mode
            // always goes to tab 0.
            if (exchgConnType == "publicfolders")
            {
                if (PublicFolderOption == "all")
                {
                    rdofoldertypes.Checked = true;
                    if (IncludeSubPublicFolders)
                    {
                        chkPublicFoldersRecursive.Checked = true;
                    }
                    else
                    {
                        chkPublicFoldersRecursive.Checked = false;
                    }
                    wizardTabs.SelectedIndex = 2;
                    ShowFolderTypesPage();
                    ais.Visible = true;
                }
                else
                {
                    rdoavfolders.Checked = true;
                    wizardTabs.SelectedIndex = 1;
                    ais.Visible = false;
                }
            }
            else
            {
                wizardTabs.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Clears lstFilteredUsers on every change, so switching the mailbox option drops
        /// recipients chosen so far. In all-mailbox mode, folder types are forced and the
        /// chosen-folders option is hidden; in filtered mode the mailbox panel is enabled.
        /// </summary>
        private void rbSelMailboxes_CheckedChanged(object sender, EventArgs e)
        {
            pnlSpecificMailboxes.Enabled = false;
            rdoavfolders.Visible = true;
            if (radTaskFilterUsers.Checked)
            {
                lstFilteredUsers.Items.Clear();
                pnlSpecificMailboxes.Enabled = true;

            }
            else
            {
                lstFilteredUsers.Items.Clear();
                rdofoldertypes.Checked = true;
                rdoavfolders.Visible = false;
                pnlSpecificMailboxes.Enabled = false;
            }
        }

        /// <summary>
        /// Same logic as rbSelMailboxes_CheckedChanged: the list is cleared, and in all-mailbox
        /// mode folder types are forced and chosen folders hidden.
        /// </summary>
        private void rbReadData_CheckedChanged(object sender, EventArgs e)
        {
            pnlSpecificMailboxes.Enabled = false;
            rdoavfolders.Visible = true;
            if (radTaskFilterUsers.Checked)
            {
                lstFilteredUsers.Items.Clear();
                pnlSpecificMailboxes.Enabled = true;
            }
            else
            {
                lstFilteredUsers.Items.Clear();
                rdofoldertypes.Checked = true;
                rdoavfolders.Visible = false;
                pnlSpecificMailboxes.Enabled = false;
            }
        }

        private void btnRecAdd_Click(object sender, EventArgs e)
        {
            try
            {
                // Opens the picker with the stored online credentials; after OK, the users are
                // read from the static RecipientPicker.selectedUsers list.
                RecipientPicker recipicker = new RecipientPicker(false, onlineUsername, onlinePassword, false);
                recipicker.ShowDialog();
                if (recipicker.DialogResult == DialogResult.OK)
                {
                    foreach (RecipientPicker.SelectedUsers user in RecipientPicker.selectedUsers)
                    {
                        try
                        {
                            // Same name-plus-address key as in LoadMailExportSettings, so a user
                            // already in the list is not added twice. recipientsChanged is set for
                            // each picked user, including ones that were skipped as already
                            // listed.
                            string key = string.Format("{0}{1}", user.name, user.email);
                            if (!lstFilteredUsers.Items.ContainsKey(key))
                            {
                                ListViewItem lvitem = new ListViewItem(user.name);
                                lvitem.SubItems.Add(user.email);
                                lvitem.SubItems.Add(user.type);
                                lvitem.ImageIndex = 0;
                                lvitem.Name = string.Format("{0}{1}", user.name, user.email);
                                lstFilteredUsers.Items.Add(lvitem);
                            }
                            recipientsChanged = true;
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("exchangeconnector", "btnRecAdd_Click", ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("exchangeconnector()", "btnRecAdd_Click()", ex.Message);
            }
        }

        private void btnRecRemove_Click(object sender, EventArgs e)
        {
            try
            {
                // Works on a sorted copy of the selected indexes, so selecting the neighbour after
                // each removal does not disturb the loop. After removing index n it selects n-1,
                // or the first item when n is 0 and items remain. With 1 and 3 selected in five
                // items: 3 goes and 2 is selected, then 1 goes and 0 is selected.
                ListView.SelectedIndexCollection indexes = lstFilteredUsers.SelectedIndices;
                foreach (object item in indexes.Cast<int>().OrderByDescending(i => i).ToList())
                {
                    try
                    {

                        // The selected indexes are copied and visited from the highest down, so
                        // each removal leaves the remaining indexes valid.
                        ListViewItem lvitem = lstFilteredUsers.Items[int.Parse(item.ToString())];
                        lstFilteredUsers.Items.Remove(lvitem);
                        if (int.Parse(item.ToString()) != 0)
                        {
                            lstFilteredUsers.Items[int.Parse(item.ToString()) - 1].Selected = true;
                            lstFilteredUsers.Select();
                        }
                        else if (lstFilteredUsers.Items.Count > 0)
                        {
                            lstFilteredUsers.Items[0].Selected = true;
                            lstFilteredUsers.Select();

                        }
                        recipientsChanged = true;
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeConnector", "btnRecRemove_Click_lvSelectedItems", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeConnector", "btnRecRemove_Click", ex.Message);
            }
        }

        private void btnNewQuery_Click(object sender, EventArgs e)
        {
            // The query name is read from the dialog whatever way it was closed.
            NewQueryName nqrn = new NewQueryName();
            nqrn.ShowDialog();
            SearchQueryName = nqrn.SearchQueryName;
        }

        /// <summary>
        /// folderTabs follows the folder radio buttons: index 0 for folder types, 1 for selected folders.
        /// </summary>
        private void rbFolderTypes_CheckedChanged(object sender, EventArgs e)
        {
            if (rdofoldertypes.Checked)
            {
                folderTabs.SelectedIndex = 0;
            }
        }

        private void rbSelectedFld_CheckedChanged(object sender, EventArgs e)
        {
            if (rdoavfolders.Checked)
            {
                folderTabs.SelectedIndex = 1;
            }
        }

        private void filenameformatCbx_CheckedChanged(object sender, EventArgs e)
        {
        }

        private void fileNameTxt_TextChanged(object sender, EventArgs e)
        {
        }

        private void tvwSource_AfterSelect(object sender, TreeViewEventArgs e)
        {
        }

        private void lvRecSel_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private void rb_rba_CheckedChanged(object sender, EventArgs e)
        {
        }

        private void chkRecOnExcel_CheckedChanged(object sender, EventArgs e)
        {
        }

        private void chkCalOnExcel_CheckedChanged(object sender, EventArgs e)
        {
        }

        private void gbRecUsernEmail_Enter(object sender, EventArgs e)
        {
        }

        private void chkPfIncludeSub_CheckedChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A BackgroundWorker that is already running throws InvalidOperationException from
        /// RunWorkerAsync, so a second start is turned into a message instead.
        /// </summary>
        private void btnLoadFolders_Click(object sender, EventArgs e)
        {
            if (!this.folderLoader.IsBusy)
            {
                folderLoader.RunWorkerAsync();
            }
            else
            {
                MessageBox.Show("Please wait till the current process gets complete", "Loading Folders", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Sets the shared isCancelled flag; when it is already set, the user is told that
        /// cancelling is still under way, and the flag stays set either way.
        /// </summary>
        private void btnLoadMailboxes_Click(object sender, EventArgs e)
        {
            if (isCancelled)
            {
                MessageBox.Show("Cancellation is in progress. Please wait...", "Load Mailboxes", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            isCancelled = true;
        }

        private void grpExportType_Enter(object sender, EventArgs e)
        {
        }

        private void grpSchedDetails_Enter(object sender, EventArgs e)
        {
        }
        #endregion
    }
}

/*
 * Builds a Windows scheduled task from the wizard's controls and writes its settings to disk.
 * CreateSchedule asks GetScheduleTaskType which schedule the user picked, turns it into one
 * trigger plus one action that starts ExchgTaskRunner.exe with the task name, saves the task, and
 * then calls ScheduleSettingsXml to write ScheduleDetails.xml and files for the chosen report into
 * a folder named after the task. The refresh button clears the recipient views and starts
 * backgroundWorker2; its completion handler turns the controls back on. The three getRecords
 * helpers read the rows of the latest session from SQL Server, SQLite or OLE DB,
 * ConvertValueToDbtype turns strings into typed or quoted values, and GetGroups fills a DataTable
 * with distribution groups through a PowerShell runspace. The methods share form state such as
 * scheduleExists, isEditMode, _selectedMonths, sessionIndex and tableName.
 */
using System;
using System.IO;
using System.Data;
using System.Linq;
using System.Data.OleDb;
using System.Windows.Forms;
using System.Globalization;
using Pelvera.ReportServices;
using System.Data.SqlClient;
using System.Xml.Linq;
using System.Text;
using System.Data.SQLite;
using Pelvera.Office.Application;
using MailSuite.Support;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using PelveraTaskScheduler;
using System.Collections.ObjectModel;
using Pelvera.Office.Application.Logging;
using Newtonsoft.Json;

namespace IxneVio
{
    public partial class ExchgScheduler : Form
    {
        #region Method Implementations
        /// <summary>
        /// Fills one ScheduleTaskSettings object with the credentials, a single action and a single
        /// trigger, then saves it. When validation fails the method shows a warning, sets
        /// scheduleExists and returns before anything is deleted or saved. When saving or writing
        /// the XML throws, it also sets scheduleExists. An exception outside the inner try is only
        /// logged and leaves scheduleExists as it was.
        /// </summary>
        private void CreateSchedule(string taskName, string userName, string password)
        {
            ScheduleTaskSettings scheduleSettings = new ScheduleTaskSettings();
            try
            { 
                string schdwkdays = null;
                scheduleSettings.ScheduleTaskName = taskName;
                scheduleSettings.UserName = userName;
                scheduleSettings.Password = password;
                scheduleSettings.EnableSchedule = true;

                ScheduleTaskAction scheduleaction = new ScheduleTaskAction();
                // The runner executable in the application's startup folder gets the task name,
                // passed through DoubleQuoted, as its only argument.
                string args = MailSuite.Support.Common.DoubleQuoted(taskName);
                scheduleaction.ScheduleTaskRunnerArguments = args;
                scheduleaction.ScheduleTaskRunnerAbsolutePath = Application.StartupPath + "\\" + "ExchgTaskRunner.exe";
                scheduleSettings.Actions = new System.Collections.Generic.List<ScheduleTaskAction>();
                scheduleSettings.Actions.Add(scheduleaction);

                ScheduleTrigger scheduleTrigger = new ScheduleTrigger();
                scheduleTrigger.EnableSchedule = true;
                // The schedule type comes from the drop-down text. Text that matches no case falls
                // back to Daily.
                ScheduleTaskRunType taskType = GetScheduleTaskType();
                switch (taskType)
                {
                    case ScheduleTaskRunType.OneTime:
                        scheduleTrigger.ScheduleRunType = ScheduleTaskRunType.OneTime;
                        string strdatetme = String.Empty;
                        // Joins the short date from DtpOnce and the short time from dtpStartTime
                        // with one space. Formatting and parsing both use the current culture, so
                        // the date and time strings survive the round trip in the same format.
                        strdatetme = DtpOnce.Value.ToShortDateString() + " " + dtpStartTime.Value.ToShortTimeString();
                        scheduleTrigger.StartDateTime = Convert.ToDateTime(strdatetme, CultureInfo.CurrentCulture);
                        break;
                    case ScheduleTaskRunType.Daily:
                        scheduleTrigger.ScheduleRunType = ScheduleTaskRunType.Daily;
                        // NumericUpDown.Value is a decimal, and its string form parses as int only
                        // when it has no fractional part.
                        scheduleTrigger.DaysInterval = int.Parse(UdDay.Value.ToString());
                        // Recurring triggers use the whole value of dtpStartTime as their start.
                        // Only the one-time case combines a separate date picker with it.
                        scheduleTrigger.StartDateTime = dtpStartTime.Value;
                        break;
                    case ScheduleTaskRunType.Monthly_on:
                        scheduleTrigger.ScheduleRunType = ScheduleTaskRunType.Monthly_on;
                        // Monthly by day number: DaysOfMonth holds the chosen day as text. The
                        // months must come from _selectedMonths, which is set elsewhere on the
                        // form.
                        scheduleTrigger.DaysOfMonth = UDMonthDay.Value.ToString();
                        scheduleTrigger.StartDateTime = dtpStartTime.Value;

                        // Handle selected months
                        if (string.IsNullOrEmpty(_selectedMonths))
                        {
                            // Returning here leaves the task unsaved, and scheduleExists = true is
                            // the only way the method reports this failure to its callers.
                            MessageBox.Show("Invalid monthly task. Ensure one or more months are selected.",
                                "Monthly Task", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            scheduleExists = true;
                            return;
                        }
                        else
                        {
                            scheduleTrigger.SelectedMonths = _selectedMonths;
                        }
                        break;
                    case ScheduleTaskRunType.Monthlyon_day:
                        scheduleTrigger.ScheduleRunType = ScheduleTaskRunType.Monthlyon_day;
                        scheduleTrigger.StartDateTime = dtpStartTime.Value;
                        // Monthly by weekday uses a week part and a weekday from the two combo
                        // boxes. If either combo has no selection, SelectedItem is null and the
                        // call throws; the outer catch only logs it and does not set
                        // scheduleExists.
                        scheduleTrigger.SelectedWeekParts = cboWeek.SelectedItem.ToString();
                        scheduleTrigger.SelectedWeekDays = cboday.SelectedItem.ToString();

                        // Handle selected months
                        if (string.IsNullOrEmpty(_selectedMonths))
                        {
                            // Same months check as the day-number monthly case. The week and day
                            // fields above have already been set, but nothing is saved when it
                            // fails.
                            MessageBox.Show("Invalid monthly task. Ensure one or more months are selected.",
                                "Monthly Task", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            scheduleExists = true;
                            return;
                        }
                        else
                        {
                            scheduleTrigger.SelectedMonths = _selectedMonths;
                        }
                        break;
                    case ScheduleTaskRunType.Weekly:
                        scheduleTrigger.ScheduleRunType = ScheduleTaskRunType.Weekly;
                        scheduleTrigger.StartDateTime = dtpStartTime.Value;
                        scheduleTrigger.WeeksInterval = int.Parse(UDWeek.Value.ToString());
                        schdwkdays = String.Empty;
                        // The days are joined with " | " only between names: the separator is
                        // added when something has already been written. For example, Monday and
                        // Friday checked gives "Monday | Friday".
                        schdwkdays = chkSunday.Checked ? "Sunday" : "";
                        schdwkdays += chkMonday.Checked ? (schdwkdays == String.Empty ? "" : " | ") + "Monday" : "";
                        schdwkdays += chkTuesday.Checked ? (schdwkdays == String.Empty ? "" : " | ") + "Tuesday" : "";
                        schdwkdays += chkWednessday.Checked ? (schdwkdays == String.Empty ? "" : " | ") + "Wednesday" : "";
                        schdwkdays += chkThursday.Checked ? (schdwkdays == String.Empty ? "" : " | ") + "Thursday" : "";
                        schdwkdays += chkFriday.Checked ? (schdwkdays == String.Empty ? "" : " | ") + "Friday" : "";
                        schdwkdays += chkSaturday.Checked ? (schdwkdays == String.Empty ? "" : " | ") + "Saturday" : "";
                        // When no day box is checked the string stays empty, so the task is
                        // rejected the same way as a monthly task with no months.
                        if (string.IsNullOrEmpty(schdwkdays))
                        {
                            MessageBox.Show("Invalid Weekly task. Ensure one or more weeks are selected.", "Weekly Selection", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            scheduleExists = true;
                            return;
                        }
                        else
                        {
                            // Stored in upper case, so the example above becomes "MONDAY |
                            // FRIDAY".
                            scheduleTrigger.SelectedWeekDays = schdwkdays.ToUpper();
                        }
                        break;

                    // Start-up and logon triggers set only their run type and carry no start time
                    // or interval.
                    case ScheduleTaskRunType.OnSystemStart:
                        scheduleTrigger.ScheduleRunType = ScheduleTaskRunType.OnSystemStart;
                        break;
                    case ScheduleTaskRunType.OnLogon:
                        scheduleTrigger.ScheduleRunType = ScheduleTaskRunType.OnLogon;
                        break;
                    case ScheduleTaskRunType.WhenIdle:
                        scheduleTrigger.ScheduleRunType = ScheduleTaskRunType.WhenIdle;
                        scheduleTrigger.StartDateTime = dtpStartTime.Value;
                        // The idle case parses UDMin.Text, not Value. The trigger gets the minutes
                        // as an int, while the settings get text such as "10 Minutes", and the
                        // task is marked to run only when idle.
                        scheduleTrigger.IdleInterval = int.Parse(UDMin.Text.ToString());
                        scheduleSettings.IsRunOnIdleOnly = true;
                        scheduleSettings.IdleInterval = UDMin.Text.ToString() + " Minutes";
                        break;
                    // GetScheduleTaskType returns only values handled by the cases above, so this
                    // branch is not reached through it.
                    default:
                        break;
                }
                // In edit mode the existing task of the same name is removed first, so the saved
                // settings replace it.
                if (isEditMode == true)
                {
                    scheduleSettings.DeleteTask(scheduleSettings.ScheduleTaskName);
                }
                try
                {
                    string returnMessage = string.Empty;
                    scheduleSettings.Triggers = new System.Collections.Generic.List<ScheduleTrigger>();
                    scheduleSettings.Triggers.Add(scheduleTrigger);
                    // The trigger list always holds exactly one trigger. The details XML is
                    // written only if SaveSettings returns without throwing.
                    scheduleSettings.SaveSettings(ref returnMessage);

                    // Create task details XML
                    ScheduleSettingsXml(scheduleSettings);
                }
                catch (Exception createtask)
                {
                    // A failure to save or to write the XML is recorded in scheduleExists and in
                    // the error log.
                    scheduleExists = true;
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("ScheduleCreation", "CreateSchedule", createtask.Message);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ScheduleCreation", "CreateSchedule", ex.Message);
            }
        }

        /// <summary>
        /// Works out a base folder for task files. Without settings.xml it uses a fixed folder
        /// under the common documents directory. With settings.xml it takes the Location of each
        /// AppdataFolder element, and the last one wins. It then creates a folder named after the
        /// trimmed task name, writes ScheduleDetails.xml and the recipients, and writes
        /// report-specific files chosen by the parent node of the selected report.
        /// </summary>
        private void ScheduleSettingsXml(ScheduleTaskSettings scheduleSettings)
        {
            try
            {
                string strCurrentUserPath = string.Empty;
                // The config folder sits under CommonApplicationData. Directory.CreateDirectory
                // also creates any missing parent folders.
                string ConfigFilePath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");

                if (!Directory.Exists(ConfigFilePath))
                    Directory.CreateDirectory(ConfigFilePath);
                string ConfigFile = string.Format("{0}\\settings.xml", ConfigFilePath);
                if (!File.Exists(ConfigFile))
                {
                    strCurrentUserPath = string.Format("{0}\\{1}\\{2}\\{3}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "ExchgOnlineReporter");
                }
                else
                {
                    XDocument xDoc = XDocument.Load(ConfigFile);

                    // If settings.xml has no AppdataFolder element, strCurrentUserPath stays
                    // empty, and the paths built below start with a backslash.
                    foreach (XElement element in xDoc.Descendants("AppdataFolder"))
                    {
                        try
                        {
                            // An AppdataFolder without a Location child throws here. The exception
                            // is logged, and the loop moves on to the next element.
                            strCurrentUserPath = string.Format("{0}\\{1}\\{2}", element.Element("Location").Value, "Task Settings", "ExchgOnlineReporter");
                        }
                        catch (Exception exp)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchgScheduler", "AppDataFolderRead", exp.Message);
                        }
                    }
                }
                // All three uses trim txtTaskName in the same way, so the folder and the file
                // written into it always match.
                if (!Directory.Exists(string.Format("{0}\\{1}", strCurrentUserPath, txtTaskName.Text.Trim())))
                {
                    Directory.CreateDirectory(string.Format("{0}\\{1}", strCurrentUserPath, txtTaskName.Text.Trim()));
                }
                // Writes, for example, base\MyTask\ScheduleDetails.xml, where base is the folder
                // chosen above.
                scheduleSettings.SaveTaskSettingsToXMLFile(strCurrentUserPath + @"\" + txtTaskName.Text.Trim() + @"\" + "ScheduleDetails.xml");

                //Added for writing users to XML
                SaveRecipients(strCurrentUserPath);

                // Saving reports schedule detils to xml file.
              
                string ReportType = treeScheduleReports.SelectedNode.Parent.Name.Trim();
               
                // The test mixes the parent category (ReportType) with the ReportName field set
                // elsewhere on the form. A match on either one writes the mail analytics details.
                if (ReportType == "lstMailVolumeReport" || ReportType == "lstMailSizeReport" || ReportType == "lstMailAttachmentReports" || ReportType == "lstMailGrowthReport" || ReportName == "Resp_Time_Summary" ||
                    ReportName == "ResponseTimeSummaryDistributionGroup" || ReportName == "ResponseTimeformailsfromExternalusers" || ReportName == "Response_Time_Shared_Mailbox_Summary" || ReportType == "mailitem1")
                {
                    MailAnalyticsDetails(strCurrentUserPath);
                }
                else if (ReportType == "ResMBReports")
                {
                    ResourceMailboxDetails(strCurrentUserPath);
                }
                else if (ReportType == "ConvRep")
                {
                    // Conversation reports write both the conversation settings and the holiday
                    // settings. Categories not listed here get no extra files.
                    SaveConversationSettings(strCurrentUserPath);
                    SaveHolidaySettings(strCurrentUserPath);
                }
            }
            catch (Exception exp)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchgScheduler", "ScheduleSettingsXml", exp.Message);
            }
        }

        /// <summary>
        /// Maps the drop-down text to a run type. For "Monthly", OptDay decides between a
        /// day-number schedule (Monthly_on) and a week-part-and-weekday schedule (Monthlyon_day).
        /// Empty or unknown text, or an exception, returns the initial Daily.
        /// </summary>
        private ScheduleTaskRunType GetScheduleTaskType()
        {
            ScheduleTaskRunType taskType = ScheduleTaskRunType.Daily;
            try
            {
                switch (drpScheduleType.Text)
                {
                    case "Daily":
                        taskType = ScheduleTaskRunType.Daily;
                        break;
                    case "Once":
                        taskType = ScheduleTaskRunType.OneTime;
                        break;
                    case "Weekly":
                        taskType = ScheduleTaskRunType.Weekly;
                        break;
                    case "Monthly":
                        if (OptDay.Checked)
                            taskType = ScheduleTaskRunType.Monthly_on;
                        else
                            taskType = ScheduleTaskRunType.Monthlyon_day;
                        break;
                    case "At System startup":
                        taskType = ScheduleTaskRunType.OnSystemStart;
                        break;
                    case "At Logon":
                        taskType = ScheduleTaskRunType.OnLogon;
                        break;
                    case "When idle":
                        taskType = ScheduleTaskRunType.WhenIdle;
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetScheduleTaskType", ex.Message);
            }
            return taskType;
        }

        /// <summary>
        /// Runs only when neither background worker is busy, so a click during a load does nothing.
        /// This also avoids calling RunWorkerAsync on a busy worker, which throws.
        /// </summary>
        private void btnRefresh_Click(object sender, EventArgs e)
        {
            try
            {
                if (!backgroundWorker1.IsBusy && !backgroundWorker2.IsBusy)
                {
                    if (Reports == 0)
                    {
                        // When Reports is 0, CheckMailbox runs first, on the UI thread, before the
                        // load starts.
                        CheckMailbox();
                    }
                   
                    ShowProgressEx();
                    pgBar.Visible = true;
                    // Navigation, refresh and select-all are disabled while the load runs.
                    // backgroundWorker2_RunWorkerCompleted re-enables all of them except
                    // btnFinish.
                    btnNext.Enabled = false;
                    btnFinish.Enabled = false;
                    btnBack.Enabled = false;
                    loadingLabel.Visible = true;
                    btnRefresh.Enabled = false;
                    chkSelectAll.Enabled = false;
                    // Both the cached records table and the visible list are cleared, so the new
                    // load starts from empty.
                    this.recordsTable.Rows.Clear();
                    RecipientsListview.Items.Clear();
                    pgBar.Style = ProgressBarStyle.Marquee;

                    // For resource mailbox reports, select-all stays usable during the load.
                    if (treeScheduleReports.SelectedNode.Parent.Name == "ResMBReports")
                    {
                        chkSelectAll.Enabled = true;
                    }
                    InvalidateControls(false);
                    backgroundWorker2.RunWorkerAsync();
                }
            }
            catch (Exception exp)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("recipientpickerdialog", "btnRefresh_Click", exp.Message);
            }
        }

        private void InvalidateControls(bool Enabled)
        {
        }

        /// <summary>
        /// Returns only the rows of the latest session, using a subquery on MAX([Session Index]),
        /// sorted by Display Name. For example, table T with filter "[X]=1" runs "... FROM T where
        /// [Session Index] in (select MAX(...) FROM T)  AND [X]=1 ORDER BY [Display Name]". An
        /// empty filter adds no condition.
        /// </summary>
        private DataTable getRecordsFromSql(string tableName, SqlConnection sqlConnection, string filterText)
        {
            DataTable dtbl = new DataTable();
            try
            {
                string wherecondition = string.Empty;
                if (filterText != "")
                {
                    wherecondition = string.Format(" AND {0}", filterText);
                }

                string orderby = string.Empty;

                SqlCommand command = new SqlCommand(string.Format(@"SELECT * FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0}) {1} ORDER BY [Display Name]", tableName, wherecondition), sqlConnection);
                // A CommandTimeout of 0 makes SqlCommand wait with no time limit.
                command.CommandTimeout = 0;
                SqlDataAdapter dataAdapter = new SqlDataAdapter(command);

                dataAdapter.Fill(dtbl);
                // On success the caller's connection is closed when the method returns, whatever
                // state it was in before. On failure the error is logged and an empty or partly
                // filled table is returned.
                sqlConnection.Close();
                dataAdapter.Dispose();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "getRecordsFromSql", ex.Message);
            }
            return dtbl;
        }

        /// <summary>
        /// The SQLite version of the query above: it uses the same latest-session filter and
        /// optional AND condition, sorts by Display Name in ascending order, and closes the
        /// connection after Fill.
        /// </summary>
        private DataTable getRecordsFromSqlite(string tableName, SQLiteConnection sqlConnection, string filterText)
        {
            DataTable dtbl = new DataTable();
            try
            {
                string wherecondition = string.Empty;
                if (filterText != "")
                {
                    wherecondition = string.Format(" AND {0}", filterText);
                }

                string orderby = string.Empty;

                SQLiteCommand command = new SQLiteCommand(string.Format(@"SELECT * FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0}) {1} ORDER BY [Display Name] ASC", tableName, wherecondition), sqlConnection);
                command.CommandTimeout = 0;
                SQLiteDataAdapter dataAdapter = new SQLiteDataAdapter(command);


                dataAdapter.Fill(dtbl);
                sqlConnection.Close();
                dataAdapter.Dispose();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "getRecordsFromSql", ex.Message);
            }
            return dtbl;
        }

        /// <summary>
        /// The OLE DB version keeps the latest-session filter but has no ORDER BY, so the rows come
        /// back in whatever order the provider returns them.
        /// </summary>
        private DataTable getRecordsFromMdb(string tableName, OleDbConnection sqlConnection, string filterText)
        {
            DataTable dtbl = new DataTable();
            try
            {
                string wherecondition = string.Empty;
                if (filterText != "")
                {
                    wherecondition = string.Format(" AND {0}", filterText);
                }

                string orderby = string.Empty;

                OleDbCommand command = new OleDbCommand(string.Format(@"SELECT * FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0}) {1}", tableName, wherecondition), sqlConnection);
                command.CommandTimeout = 0;
                OleDbDataAdapter dataAdapter = new OleDbDataAdapter(command);

                dataAdapter.Fill(dtbl);
                sqlConnection.Close();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "getRecordsFromMdb", ex.Message);
            }
            return dtbl;
        }

        /// <summary>
        /// Converts a string to a value keyed by a .NET type name. Null input gives the matching
        /// SqlTypes Null, except TimeSpan, which gives TimeSpan.Zero. Numbers and booleans come
        /// back as typed values. DateTime and Single come back as unquoted strings. Byte arrays,
        /// TimeSpan, Byte, Guid and every other type come back wrapped in single quotes. When
        /// parsing fails, the error is logged and the original input string is returned unchanged.
        /// </summary>
        private object ConvertValueToDbtype(string fieldValue, string dbfldType)
        {
            object strretVal = fieldValue;
            try
            {
                switch (dbfldType)
                {
                    // Both commas and dots are stripped before long.Parse, so both act as group
                    // separators here: "1,234" and "1.234" both become 1234.
                    case "System.Int64":
                        if (fieldValue == null)
                            strretVal = System.Data.SqlTypes.SqlInt64.Null;
                        else
                        {
                            if (fieldValue.Contains(','))
                            {
                                fieldValue = fieldValue.Replace(",", "");
                            }
                            if (fieldValue.Contains('.'))
                            {
                                fieldValue = fieldValue.Replace(".", "");
                            }
                            strretVal = long.Parse(fieldValue);
                        }
                        break;
                    case "System.Byte[]":
                        if (fieldValue == null)
                            strretVal = System.Data.SqlTypes.SqlBytes.Null;
                        else
                        {
                            // The bytes are the ASCII encoding of the text, written as hex and
                            // quoted. For example, "AB" gives bytes 0x41, 0x42 and then "'4142'".
                            strretVal = Encoding.ASCII.GetBytes(fieldValue);
                            strretVal = string.Format("'{0}'", BitConverter.ToString((byte[])strretVal).Replace("-", ""));
                        }
                        break;
                    case "System.Boolean":
                        if (fieldValue == null)
                            strretVal = System.Data.SqlTypes.SqlBoolean.Null;
                        else
                        {
                            // "yes", "no", "1" and "0" (any case) are mapped to true or false
                            // first. bool.Parse then accepts true or false in any case, so "YES"
                            // gives true and "maybe" fails.
                            if (fieldValue.ToLower() == "yes")
                                fieldValue = "true";
                            if (fieldValue.ToLower() == "no")
                                fieldValue = "false";
                            if (fieldValue.ToLower() == "1")
                                fieldValue = "true";
                            if (fieldValue.ToLower() == "0")
                                fieldValue = "false";
                            strretVal = bool.Parse(fieldValue);
                        }
                        break;
                    case "System.DateTime":
                        if (fieldValue != null)
                        {
                            // Parsed with the invariant culture and reformatted as "yyyy-MM-dd
                            // HH:mm:ss". The string.Format call leaves the text unchanged, and the
                            // result is not quoted.
                            strretVal = Convert.ToDateTime(fieldValue, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                            strretVal = string.Format("{0}", strretVal);
                        }
                        else
                            strretVal = System.Data.SqlTypes.SqlDateTime.Null;
                        break;
                    case "System.DateTimeOffset":
                        if (fieldValue == null)
                            strretVal = System.Data.SqlTypes.SqlDateTime.Null;
                        else
                        {
                            // Handled the same way as DateTime, including the SqlDateTime.Null
                            // result for null input.
                            strretVal = Convert.ToDateTime(fieldValue, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                            strretVal = string.Format("{0}", strretVal);
                        }
                        break;
                    case "System.Decimal":
                        if (fieldValue == null)
                            strretVal = System.Data.SqlTypes.SqlDecimal.Null;
                        else
                        {
                            if (fieldValue.Contains(','))
                            {
                                fieldValue = fieldValue.Replace(",", "");
                            }
                            // Only commas are removed, and the dot stays as the invariant decimal
                            // point, so "1,234.5" gives 1234.5m. Double follows the same rule.
                            strretVal = decimal.Parse(fieldValue, CultureInfo.InvariantCulture);
                        }
                        break;
                    case "System.Double":
                        if (fieldValue == null)
                            strretVal = System.Data.SqlTypes.SqlDouble.Null;
                        else
                        {
                            if (fieldValue.Contains(','))
                            {
                                fieldValue = fieldValue.Replace(",", "");
                            }
                            strretVal = double.Parse(fieldValue, CultureInfo.InvariantCulture);
                        }
                        break;
                    case "System.Int32":
                        if (fieldValue == null)
                            strretVal = System.Data.SqlTypes.SqlInt32.Null;
                        else
                        {
                            if (fieldValue.Contains(','))
                            {
                                fieldValue = fieldValue.Replace(",", "");
                            }
                            if (fieldValue.Contains('.'))
                            {
                                fieldValue = fieldValue.Replace(".", "");
                            }
                            // Int32 and Int16 remove both commas and dots, like Int64, before
                            // parsing.
                            strretVal = int.Parse(fieldValue);
                        }
                        break;
                    case "System.Single":
                        if (fieldValue == null)
                            strretVal = System.Data.SqlTypes.SqlSingle.Null;
                        else
                        {
                            // Single.Parse and the formatting back to text both use the current
                            // culture, and the result is left unquoted.
                            strretVal = Single.Parse(fieldValue);
                            strretVal = string.Format("{0}", strretVal);
                        }
                        break;
                    case "System.Int16":
                        if (fieldValue == null)
                            strretVal = System.Data.SqlTypes.SqlInt16.Null;
                        else
                        {
                            if (fieldValue.Contains(','))
                            {
                                fieldValue = fieldValue.Replace(",", "");
                            }
                            if (fieldValue.Contains('.'))
                            {
                                fieldValue = fieldValue.Replace(".", "");
                            }
                            strretVal = short.Parse(fieldValue);
                        }
                        break;
                    case "System.TimeSpan":
                        if (fieldValue == null)
                            strretVal = TimeSpan.Zero;
                        else
                        {
                            // A parsed TimeSpan is written back in its standard form and quoted,
                            // so "01:30:00" gives "'01:30:00'".
                            strretVal = TimeSpan.Parse(fieldValue);
                            strretVal = string.Format("'{0}'", strretVal);
                        }
                        break;
                    case "System.Byte":
                        if (fieldValue == null)
                            strretVal = System.Data.SqlTypes.SqlByte.Null;
                        else
                        {
                            strretVal = byte.Parse(fieldValue);
                            strretVal = string.Format("'{0}'", strretVal);
                        }
                        break;
                    case "System.Guid":
                        if (fieldValue == null)
                            strretVal = System.Data.SqlTypes.SqlGuid.Null;
                        else
                        {
                            // The Guid is written in its default hyphenated form inside single
                            // quotes.
                            strretVal = Guid.Parse(fieldValue);
                            strretVal = string.Format("'{0}'", strretVal);
                        }
                        break;
                    default:
                        if (fieldValue == null)
                        {
                            strretVal = System.Data.SqlTypes.SqlString.Null;
                        }
                        else
                        {
                            // Any type name not listed above, string included, is returned as the
                            // text in single quotes: abc becomes 'abc'.
                            strretVal = fieldValue;
                            strretVal = string.Format("'{0}'", strretVal);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                //for conversion of values exceptions includes Value is out of range and input string has no valid format.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "ConvertValueToDbType", ex.Message);
            }
            return strretVal;
        }

        private void backgroundWorker2_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // Runs GenerateData on the worker thread started by btnRefresh_Click.
            GenerateData();
        }

        private void backgroundWorker2_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // Restores the controls disabled in btnRefresh_Click, except btnFinish, and hides the
            // progress display.
            btnNext.Enabled = true; //shows Active Next button
            btnBack.Enabled = true;
            chkSelectAll.Enabled = true;
            loadingLabel.Visible = false;
            btnRefresh.Enabled = true;
            HideProgressEx();
        }

        /// <summary>
        /// Sets every list item to the state of the box. Each change raises
        /// RecipientsListview_ItemChecked.
        /// </summary>
        private void chkSelectAll_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (chkSelectAll.Checked == true)
                {
                    foreach (ListViewItem item in RecipientsListview.Items)
                    {
                        item.Checked = true;
                    }
                }
                else
                {
                    foreach (ListViewItem item in RecipientsListview.Items)
                    {
                        item.Checked = false;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("exchgscheduler", "chkSelectAll_CheckedChanged", ex.Message);
            }
        }

        /// <summary>
        /// Keeps the select-all box in step with the list. If any item is unchecked, the box is
        /// cleared while chkSelectAll_CheckedChanged_1 is detached, so that handler does not run on
        /// this change. When every item is checked, the box is set with its handlers still
        /// attached.
        /// </summary>
        private void RecipientsListview_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            try
            {
                if (RecipientsListview.Items.Count != RecipientsListview.CheckedItems.Count)
                {
                    chkSelectAll.CheckedChanged -= new System.EventHandler(this.chkSelectAll_CheckedChanged_1);
                    chkSelectAll.Checked = false;
                    chkSelectAll.CheckedChanged += new System.EventHandler(this.chkSelectAll_CheckedChanged_1);
                }
                else
                {
                    chkSelectAll.Checked = true;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("exchgscheduler", "RecipientsListview_ItemChecked", ex.Message);
            }
        }

        /// <summary>
        /// Runs Get-DistributionGroup with an unlimited result size in the given runspace and adds
        /// one row per group. Each row's Session Index is sessionIndex + 1, so the rows belong to
        /// the next session, which the latest-session queries above then select through MAX. A
        /// group missing one of the read properties makes Value null and throws; the loop stops
        /// there, the error is logged, and the rows added so far stay in the table.
        /// </summary>
        private void GetGroups(string UserName, string Password, string url, WSManConnectionInfo connInfo, ref DataTable dbTable, Runspace runspace)
        {
            try
            {
                // The timestamp is taken once, so every group row from this call has the same
                // Current Date.
                DateTime currentDate = System.DateTime.Now;
                try
                {
                    PowerShell powershell = PowerShell.Create().AddCommand("Get-DistributionGroup");
                    powershell.AddParameter("-ResultSize", "unlimited");

                    powershell.Runspace = runspace;
                    Collection<PSObject> PSOutput = new Collection<PSObject>();
                    PSOutput = powershell.Invoke();
                    if (PSOutput != null && PSOutput.Count > 0)
                    {
                        foreach (PSObject result in PSOutput)
                        {
                            DataRow dbRow = dbTable.NewRow();
                            dbRow["Display Name"] = result.Properties["DisplayName"].Value.ToString();
                            dbRow["E-mail Address"] = result.Properties["primarysmtpaddress"].Value.ToString();
                            dbRow["Distinguished Name"] = result.Properties["DistinguishedName"].Value.ToString();
                            dbRow["Alias"] = result.Properties["Alias"].Value.ToString();
                            dbRow["Identity"] = result.Properties["Identity"].Value.ToString();
                            dbRow["ObjectType"] = "group";
                            dbRow["Session Index"] = sessionIndex + 1;
                            // Formatted as MM/dd/yyyy in the invariant culture and then reparsed
                            // by ConvertValueToDbtype, which stores it as "yyyy-MM-dd HH:mm:ss".
                            dbRow["Current Date"] = ConvertValueToDbtype(currentDate.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                            dbRow["Context Login"] = Environment.UserDomainName + "\\" + Environment.UserName;
                            dbTable.Rows.Add(dbRow);
                            // AcceptChanges marks each row Unchanged right after it is added.
                            dbTable.AcceptChanges();
                            // Each group's members are written using its Identity, in the same
                            // runspace, before the next group is read.
                            WriteGroupUserstoDB(result.Properties["Identity"].Value.ToString(), url, connInfo, runspace);
                            // tableName is set only when at least one group was returned.
                            tableName = "Cache_Mailbox_Groups";
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("frmlicenses", "getgroups", ex.Message);
                }
            }
            catch (Exception exc)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("frmlicenses", "getgroups", exc.Message);
            }
        }

        #endregion
    }
}

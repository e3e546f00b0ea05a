/*
 * Loads a saved mail-export task back into the wizard's controls, shows its schedule, switches the
 * folder-selection tabs and fills the public-folder tree from Exchange Online.
 * LoadEditTaskProperties finds the task's XML files, either under the common documents folder or
 * under each data folder listed in a shared settings.xml. It copies the task values into the
 * shared xmlDetails object, sets the radio buttons and recipient list from them, and passes the
 * saved schedule to LoadScheduleProperties. GetFolderByTypes gathers the chosen mailboxes into
 * selectedMailboxes, sets up the shared _service with credentials and proxy, connects, and calls
 * GetPublicFolders to rebuild tvPublicFolders. Control access goes through Invoke whenever a
 * method runs off the UI thread. Errors are written to the error log and never rethrown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using MailArchiver;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using PelveraTaskScheduler;
using SPOnlineReporter;
using ExchangeMailExtractor;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.VisualBasic;
using Pelvera.Office.Application.UI;
using Pelvera.Office.Application.Logging;

namespace MailExport
{
    public partial class frmExportPst : Form
    {
        /// <summary>
        /// Fills the edit-task form for taskName. It fixes the three file paths first, then reads
        /// the task settings, then sets the controls. The recipients step reads rdoRecipients, so
        /// the mailbox-type step must run before it. Any failure that reaches the outer catch stops
        /// every later step, leaving the remaining controls as they were.
        /// </summary>
        private void LoadEditTaskProperties(string taskName)
        {
            try
            {
                // The config folder sits under the machine-wide application data folder and is
                // created when missing. The check for settings.xml below then looks inside a
                // folder that exists.
                string configFolder = string.Format("{0}\\{1}\\{2}\\{3}\\{4}",
                                                    Environment.GetFolderPath(
                                                        Environment.SpecialFolder.CommonApplicationData), "Pelvera",
                                                    "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!Directory.Exists(configFolder))
                {
                    Directory.CreateDirectory(configFolder);
                }
                string configSettingsFile = string.Format("{0}\\\\settings.xml", configFolder);
                string settingsFile = string.Empty;
                string scheduleDetailsxFile = string.Empty;
                string recipientsFile = string.Empty;
                // This stays an empty settings object unless a schedule file is found for the task
                // at the end of this method.
                ScheduleTaskSettings stSettings = new ScheduleTaskSettings();
                txtTaskName.Text = taskName;

                #region SETTINGS

                configFolder = string.Format("{0}\\{1}\\{2}\\{3}\\{4}",
                                             Environment.GetFolderPath(
                                                 Environment.SpecialFolder.CommonApplicationData), "Pelvera",
                                             "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!Directory.Exists(configFolder))
                {
                    Directory.CreateDirectory(configFolder);
                }
                configSettingsFile = string.Format("{0}\\\\settings.xml", configFolder);

                // Without settings.xml, all three task files sit under the common documents
                // folder. With it, they sit under each AppdataFolder's Location element.
                if (!File.Exists(configSettingsFile))
                {
                    // Worked example: for task name "T1" this gives ...\Task Settings\Mail
                    // Export\T1\T1.xml. The other two paths below give ScheduleDetails.xml and
                    // Recipients.xml in the same T1 folder.
                    settingsFile = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}",
                                                 Environment.GetFolderPath(
                                                     Environment.SpecialFolder.CommonDocuments),
                                                 "Pelvera Office 365 Management Suite",
                                                 "Task Settings", "Mail Export", taskName, taskName, ".xml");
                    scheduleDetailsxFile = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}.xml",
                                                 Environment.GetFolderPath(
                                                     Environment.SpecialFolder.CommonDocuments),
                                                 "Pelvera Office 365 Management Suite",
                                                 "Task Settings", "Mail Export", taskName, "ScheduleDetails");
                    recipientsFile = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}",
                                                Environment.GetFolderPath(
                                                    Environment.SpecialFolder.CommonDocuments),
                                                "Pelvera Office 365 Management Suite",
                                                "Task Settings", "Mail Export", taskName, "Recipients", ".xml");
                }
                else
                {
                    // Each AppdataFolder element overwrites all three paths, so the last one in
                    // the document wins. An element without Location is logged and keeps the paths
                    // from the one before it. With no such element the paths stay empty, and the
                    // load below fails into the outer catch.
                    XDocument configDoc = XDocument.Load(configSettingsFile);
                    IEnumerable<XElement> appdataFolders = configDoc.Descendants("AppdataFolder");
                    foreach (XElement appdataFolder in appdataFolders)
                    {
                        try
                        {
                            settingsFile = string.Format("{0}\\{1}\\{2}\\{3}\\{4}{5}",
                                                         appdataFolder.Element("Location").Value,
                                                         "Task Settings", "Mail Export", taskName, taskName, ".xml");
                            scheduleDetailsxFile = string.Format("{0}\\{1}\\{2}\\{3}\\{4}.xml",
                                                         appdataFolder.Element("Location").Value,
                                                         "Task Settings", "Mail Export", taskName, "ScheduleDetails");
                            recipientsFile = string.Format("{0}\\{1}\\{2}\\{3}\\{4}{5}",
                                                        appdataFolder.Element("Location").Value,
                                                        "Task Settings", "Mail Export", taskName, "Recipients", ".xml");
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "AppDataFolderRead", ex.Message);
                        }
                    }
                }

                #endregion

                // The task settings file has to load. If it cannot be read, control jumps to the
                // outer catch and nothing else on the form is filled.
                XDocument xDoc = XDocument.Load(settingsFile);
                IEnumerable<XElement> taskSettings = xDoc.Descendants("TaskProperties");
                // Every TaskProperties element writes into the same xmlDetails, so the last one
                // wins. A missing required element throws on .Value. The rest of that element is
                // skipped, and the fields assigned before it keep their new values.
                foreach (XElement taskProperties in taskSettings)
                {
                    try
                    {
                        xmlDetails.OnlineUserName = taskProperties.Element("OnlineUserName").Value;
                        xmlDetails.ExportLocation = taskProperties.Element("ExportLocation").Value;
                        xmlDetails.FileOverwriteCondition = taskProperties.Element("FileOverwriteCondition").Value;
                        xmlDetails.TaskType = taskProperties.Element("TaskType").Value;
                        xmlDetails.MailBoxType = taskProperties.Element("MailBoxType").Value;
                        xmlDetails.RunAs = taskProperties.Element("RunAs").Value;

                        // Both values are reset before the optional read, so a file without
                        // SaveFromCsv loads as a manual-selection task. If SaveFromCsv is "true"
                        // but CsvPath is missing, the flag stays true and CsvPath stays "".
                        // bool.Parse accepts "True" or "false" in any case and throws on anything
                        // else.
                        xmlDetails.SaveFromCsv = false;
                        xmlDetails.CsvPath = "";
                        try
                        {
                            xmlDetails.SaveFromCsv = bool.Parse(taskProperties.Element("SaveFromCsv").Value);
                            xmlDetails.CsvPath = taskProperties.Element("CsvPath").Value;
                        }
                        catch(Exception ex)
                        {
                            // The log path is pointed at logFolder's Log subfolder before writing.
                            // Some other catches in this file write without setting it first.
                            ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "scheduletaskrunner()", ex.Message);
                        }
                    }
                    catch(Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "scheduletaskrunner()", ex.Message);
                    }
                }

                try
                {
                    // The import mode follows the saved flag. When SaveFromCsv is false, the CSV
                    // path box is cleared so no text from an earlier task remains.
                    if (xmlDetails.SaveFromCsv)
                    {
                        rdoImportCsv.Checked = true;
                        txtCSVFileToImport.Text = xmlDetails.CsvPath;
                    }
                    else
                    {
                        radOnlineSelected.Checked = true;
                        txtCSVFileToImport.Text = "";
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "scheduletaskrunner()", ex.Message);
                }

                // RunAs is shown only for CSV-based tasks; for manual tasks cmbOutProfile keeps whatever it
                // held.
                if(xmlDetails.SaveFromCsv)
                    cmbOutProfile.Text = xmlDetails.RunAs;

                // Only the exact value "all" selects rdoAllmailboxes. Any other value, including empty, selects
                // rdoRecipients, which decides below whether saved recipients are listed.
                if (xmlDetails.MailBoxType == "all")
                {
                    rdoAllmailboxes.Checked = true;
                }
                else
                {
                    rdoRecipients.Checked = true;
                }

                // The saved ExportLocation value is shown in txtLogFolderPath.
                txtLogFolderPath.Text = xmlDetails.ExportLocation;

                // The values "skip" and "rename" match case-sensitively; anything else selects
                // rbtnOverWrite.
                if (xmlDetails.FileOverwriteCondition == "skip")
                {
                    rdoSkipExisting.Checked = true;
                }
                else if (xmlDetails.FileOverwriteCondition == "rename")
                {
                    rbtnRename.Checked = true;
                }
                else
                {
                    rbtnOverWrite.Checked = true;
                }
                // The recipients file is optional. Each User element becomes a RecipientDetails in
                // the shared lstRecipientDetails. That list is not cleared here, so entries can
                // pile up across calls, and the list-view key check below keeps duplicates off the
                // screen.
                if (File.Exists(recipientsFile))
                {
                    XDocument recipientsDoc = XDocument.Load(recipientsFile);
                    IEnumerable<XElement> users = recipientsDoc.Descendants("User");

                    foreach (XElement user in users)
                    {
                        try
                        {
                            // A User element without displayName or smtpAddress throws, is logged
                            // and skipped. The remaining users are still read.
                            RecipientDetails recipient = new RecipientDetails();
                            recipient.displayName = user.Element("displayName").Value;
                            recipient.smtpAddress = user.Element("smtpAddress").Value;
                            lstRecipientDetails.Add(recipient);
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "scheduletaskrunner()", ex.Message);
                        }
                    }
                }

                // Recipients reach the list view only when rdoRecipients was checked by the MailBoxType step
                // above, so that step must run first.
                if (rdoRecipients.Checked)
                {
                    if (lstRecipientDetails.Count > 0)
                    {
                        foreach (RecipientDetails r in lstRecipientDetails)
                        {
                            try
                            {
                                // The key joins the two fields with no separator: displayName "A"
                                // and smtpAddress "B" give "AB". The same key is set as the item's
                                // Name, so ContainsKey finds items added earlier.
                                string key = string.Format("{0}{1}", r.displayName, r.smtpAddress);
                                if (!lvRecipients.Items.ContainsKey(key))
                                {
                                    ListViewItem itm = new ListViewItem(r.displayName);
                                    // An address holding '|' is split, and its first and third
                                    // parts become the two sub-items. A plain address fills only
                                    // the first sub-item column. GetFolderByTypes later reads that
                                    // first sub-item as the mailbox key.
                                    if (r.smtpAddress.Contains('|'))
                                    {
                                        string[] email = r.smtpAddress.Split('|');
                                        itm.SubItems.Add(email[0]);
                                        itm.SubItems.Add(email[2]);
                                    }
                                    else
                                    {
                                        itm.SubItems.Add(r.smtpAddress);
                                    }
                                    // Every recipient row uses the first image of the list view's
                                    // image list.
                                    itm.ImageIndex = 0;
                                    itm.Name = string.Format("{0}{1}", r.displayName, r.smtpAddress);
                                    lvRecipients.Items.Add(itm);
                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(Name,
                                                                  "Edittaskloadproperties_loadrecipientslstView",
                                                                  ex.Message);
                            }
                        }
                    }
                }
                // Only the file's existence is checked here; LoadScheduleSettings is given the
                // task name, not this path. Without a file, rdoRunNow is checked instead.
                if (File.Exists(scheduleDetailsxFile))
                {
                    ScheduleTaskSettings ss = new ScheduleTaskSettings();
                    stSettings = ss.LoadScheduleSettings(taskName);
                    LoadScheduleProperties(stSettings);
                }
                else
                {
                    // Without a schedule file, the task is shown as an immediate run and the
                    // schedule controls are left untouched.
                    rdoRunNow.Checked = true;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("frmexporttopst", "edittaskloadproperties", ex.Message);
            }
        }

        /// <summary>
        /// Shows only the first trigger of the loaded schedule. An empty trigger list throws at
        /// once, is logged, and leaves every schedule control unchanged. A throw later in the
        /// method stops the assignments after it, so the panels may already be hidden and
        /// rdoSchedule already checked.
        /// </summary>
        private void LoadScheduleProperties(ScheduleTaskSettings settings)
        {
            try
            {
                ScheduleTrigger trigger = settings.Triggers[0];
                var scheduleType = GetScheduleTypeInString(trigger.ScheduleRunType);
                // IndexOf returns -1 when the text is not a combo item, and SelectedIndex -1
                // clears the selection.
                var index = cmbScheduleType.Items.IndexOf(scheduleType);
                cmbScheduleType.SelectedIndex = index;

                // All five panels are hidden first so that only the panel chosen by the switch
                // shows. AtSystemStartup and AtLogon leave all of them hidden.
                panelDays.Visible = false;
                panelWeek.Visible = false;
                panelMonth.Visible = false;
                panelChoose.Visible = false;
                panelCustom.Visible = false;
                txtTaskName.Text = settings.ScheduleTaskName;
                rdoSchedule.Checked = true;
                panelSchedular.Enabled = true;
                // This picker gets the start time for every run type. The Once case also copies it
                // into dtpWhenToRun.
                dtpWhenToRun_Copy.Value = trigger.StartDateTime;
                switch (trigger.ScheduleRunType)
                {
                    case ScheduleTaskRunType.Daily:
                        panelDays.Visible = true;
                        panelDays.Dock = DockStyle.Fill;
                        panelDays.BringToFront();
                        // NumericUpDown throws ArgumentOutOfRangeException when DaysInterval lies
                        // outside the control's Minimum..Maximum range, and the catch below logs
                        // it.
                        nudNumberOfHours.Value = trigger.DaysInterval;
                        break;
                    case ScheduleTaskRunType.Monthly:
                        panelMonth.Visible = true;
                        panelMonth.Dock = DockStyle.Fill;
                        panelMonth.BringToFront();
                        // The saved months are what the months' dialog shows and the task is
                        // saved again with.
                        _selectedMonths = trigger.SelectedMonths;
                        // DaysOfMonth is stored as text: "15" gives 15. Text that is not a number
                        // throws FormatException, which ends the method through the catch.
                        nudNumberOfMins.Value = decimal.Parse(trigger.DaysOfMonth);
                        break;
                    case ScheduleTaskRunType.Monthlyoccur:
                        panelMonth.Visible = true;
                        panelMonth.Dock = DockStyle.Fill;
                        panelMonth.BringToFront();
                        // radDays switches the monthly panel to the week-part and weekday form.
                        // The two combo texts come straight from the trigger.
                        radDays.Checked = true;
                        cmbDays.Text = trigger.SelectedWeekParts;
                        cmbDays_Spction.Text = trigger.SelectedWeekDays;
                        SelectMonths selectiveMonths = new SelectMonths(trigger.SelectedMonths);
                        break;
                    case ScheduleTaskRunType.Weekly:
                        // All seven boxes are cleared first, so only the saved days end up
                        // checked.
                        chkMonday.Checked = false;
                        chkTuesday.Checked = false;
                        chkWednesday.Checked = false;
                        chkThursday.Checked = false;
                        chkFriday.Checked = false;
                        chkSaturday.Checked = false;
                        chkSunday.Checked = false;
                        string[] days = null;
                        // Worked example: "MONDAY | FRIDAY" splits into "MONDAY" and "FRIDAY",
                        // checking only chkMonday and chkFriday. Matching is binary, so "Monday"
                        // or a bare "|" separator checks nothing.
                        days = Strings.Split(trigger.SelectedWeekDays, " | ", -1, CompareMethod.Binary);

                        int i = 0;
                        // UBound returns the last index of the split array, so the loop visits
                        // every part.
                        for (i = 0; i <= Information.UBound(days, 1); i++)
                        {
                            switch (days[i].ToString())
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
                        panelWeek.Visible = true;
                        panelWeek.Dock = DockStyle.Fill;
                        panelWeek.BringToFront();
                        // For weekly schedules nudMins holds the week interval, with the same
                        // range rule as the daily case.
                        nudMins.Value = trigger.WeeksInterval;
                        break;
                    case ScheduleTaskRunType.Once:
                        panelChoose.Visible = true;
                        panelChoose.Dock = DockStyle.Fill;
                        panelChoose.BringToFront();
                        dtpWhenToRun.Value = trigger.StartDateTime;
                        break;
                    case ScheduleTaskRunType.Onidle:
                        panelCustom.Visible = true;
                        panelCustom.Dock = DockStyle.Fill;
                        panelCustom.BringToFront();
                        break;
                    case ScheduleTaskRunType.AtSystemStartup:
                        break;
                    case ScheduleTaskRunType.AtLogon:
                        break;
                    // Any other run type is shown like Daily, using DaysInterval.
                    default:
                        panelDays.Visible = true;
                        panelDays.Dock = DockStyle.Fill;
                        panelDays.BringToFront();
                        nudNumberOfHours.Value = trigger.DaysInterval;
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "loadscheduleproperties", ex.Message);
            }
        }

        /// <summary>
        /// This gives the combo-box text for a run type. Types not listed give an empty string.
        /// </summary>
        private string GetScheduleTypeInString(ScheduleTaskRunType scheduleRunType)
        {
            string choice = string.Empty;
            try
            {
                switch (scheduleRunType)
                {
                    case ScheduleTaskRunType.Daily:
                        choice = "Daily";
                        break;
                    case ScheduleTaskRunType.Weekly:
                        choice = "Weekly";
                        break;
                    // Monthly and Monthlyoccur share one combo item. LoadScheduleProperties tells
                    // them apart by its switch, not by the combo text.
                    case ScheduleTaskRunType.Monthly:
                    case ScheduleTaskRunType.Monthlyoccur:
                        choice = "Monthly";
                        break;
                    case ScheduleTaskRunType.Once:
                        choice = "Once";
                        break;
                    case ScheduleTaskRunType.AtSystemStartup:
                        choice = "At System startup";
                        break;
                    case ScheduleTaskRunType.AtLogon:
                        choice = "At Logon";
                        break;
                    case ScheduleTaskRunType.Onidle:
                        choice = "When idle";
                        break;

                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "GetScheduleTypeInString", ex.Message);
            }
            return choice;
        }

        #region EVENTS & DELEGATES

        /// <summary>
        /// Handler with no body: any event wired to it has no effect.
        /// </summary>
        private void OnNoOpEvent(object sender, EventArgs e)
        {
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Only a Yes answer closes the form; No leaves the wizard open with its state
            // unchanged.
            if (MessageBox.Show("Are you sure you want close this wizard?", "Task Scheduler", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                this.Close();
            }
        }

        private void linkLabel_graphdeprecation_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Opens the support article through the shell's default handler for web addresses.
            System.Diagnostics.Process.Start("https://support.microsoft.com/en-us/kb/829918");
        }

        /// <summary>
        /// Reports whether the system default proxy has an address. A null Address throws on
        /// AbsoluteUri and lands in the catch, so no proxy gives false rather than an error.
        /// </summary>
        private bool UseProxy()
        {
            bool retval = false;
            try
            {
                WebProxy webProxy = WebProxy.GetDefaultProxy();
                if(webProxy.Address.AbsoluteUri != string.Empty)
                {
                    retval = true; 
                }
                
            }
            catch (Exception)
            {
                retval = false;
            }
            return retval;
        }

        /// <summary>
        /// Runs on the worker thread: profile details first, then LoadOutlookUsers on adusers.
        /// Exceptions are logged here, so RunWorkerCompleted never sees them in e.Error.
        /// </summary>
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                getProfileDetails();
                LoadOutlookUsers(adusers);
            }
            catch(Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "backgroundWorker1_DoWork", ex.Message);
            }
        }

        /// <summary>
        /// Completion handler with no body: nothing on the form reacts when the worker finishes.
        /// </summary>
        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

        }

        /// <summary>
        /// Sets the updater to a cancellable marquee bar for any process name. Only
        /// "LoadOutlookUsers" also starts work: the status text, then profile details, then the
        /// user load, all on the UI thread.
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
                    case "LoadOutlookUsers":
                        // From another thread, the whole sequence is marshalled to the UI thread,
                        // and Invoke blocks the caller until it has run.
                        if (this.InvokeRequired)
                        {
                            this.Invoke(new MethodInvoker(() =>
                            {
                                ProcssUpdater = new UpdateCallback(Function);
                                this.Invoke(ProcssUpdater);
                                getProfileDetails();
                                LoadOutlookUsers(adusers);
                            }));
                        }
                        else
                        {
                            ProcssUpdater = new UpdateCallback(Function);
                            // Called on the UI thread, Invoke runs the callback at once, so the
                            // status text is set before the load starts.
                            this.Invoke(ProcssUpdater);
                            getProfileDetails();
                            LoadOutlookUsers(adusers);
                        }
                        break;
                }
            }
            catch(Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "ProcessStatus_ProcessStart", ex.Message);
            }
        }

        /// <summary>
        /// Status text shown while the user load runs.
        /// </summary>
        private void Function()
        {
            updater.OnProcessStatusUpdate("Checking for required permissions...");
        }

        private void cbEnableFolderFilter_CheckedChanged(object sender, EventArgs e)
        {
            ToggleFoldersSelectionPanel();
        }

        /// <summary>
        /// Both folder tabs are removed and then re-added according to their check boxes, so each
        /// appears at most once. Insert(0) puts tabPublicFolders ahead of tabMailboxFolders when both are checked.
        /// </summary>
        private void ToggleFoldersSelectionPanel()
        {
            try
            {
                // Local references to the two tab pages are captured by the Invoke lambdas that
                // insert them back.
                TabPage tbMailbox1 = tabMailboxFolders;
                TabPage tbMailbox2 = tabPublicFolders;
                // Each Invoke waits until the UI thread has run its delegate, so both removals
                // finish before any insert.
                if (tabFolders.InvokeRequired)
                {
                    tabFolders.Invoke(new MethodInvoker(() =>
                    {
                        tabFolders.TabPages.Remove(tabMailboxFolders);
                    }));
                    tabFolders.Invoke(new MethodInvoker(() =>
                    {
                        tabFolders.TabPages.Remove(tabPublicFolders);
                    }));
                    if (chkMailbox.Checked)
                    {
                        tabFolders.Invoke(new MethodInvoker(() =>
                        {
                            tabFolders.TabPages.Insert(0, tbMailbox1);
                        }));
                    }

                    if (chkPublicFolder.Checked)
                    {
                        tabFolders.Invoke(new MethodInvoker(() =>
                        {
                            tabFolders.TabPages.Insert(0, tbMailbox2);
                        }));
                    }
                }
                else
                {
                    tabFolders.TabPages.Remove(tabMailboxFolders);
                    tabFolders.TabPages.Remove(tabPublicFolders);
                    if (chkMailbox.Checked)
                    {
                        tabFolders.TabPages.Insert(0, tbMailbox1);
                    }

                    if (chkPublicFolder.Checked)
                    {
                        tabFolders.TabPages.Insert(0, tbMailbox2);
                    }
                }

                // lblFolderSelection and pnlFolderOptions follow whether either tab is shown. pnlFolderTabs is set visible only here and
                // only while rdoSelectedFolders is checked.
                if (!chkMailbox.Checked && !chkPublicFolder.Checked)
                {
                    lblFolderSelection.Visible = false;
                    pnlFolderOptions.Visible = false;
                    pnlFolderTabs.Visible = false;
                }

                if (chkMailbox.Checked || chkPublicFolder.Checked)
                {
                    lblFolderSelection.Visible = true;
                    pnlFolderOptions.Visible = true;
                    if (rdoSelectedFolders.Checked)
                    {
                        pnlFolderTabs.Visible = true;
                    }
                }

                if (!chkMailbox.Checked && !chkPublicFolder.Checked)
                {
                    lblFolderSelection.Visible = false;
                    pnlFolderOptions.Visible = false;
                    pnlFolderTabs.Visible = false;
                }

                if (chkMailbox.Checked || chkPublicFolder.Checked)
                {
                    lblFolderSelection.Visible = true;
                    pnlFolderOptions.Visible = true;
                    if (rdoSelectedFolders.Checked)
                    {
                        pnlFolderTabs.Visible = true;
                    }
                }
            }
            catch(Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "ToggleFoldersSelectionPanel", ex.Message);
            }
        }

        #endregion

        /// <summary>
        /// Accepts a server certificate only when SslPolicyErrors is None. A name mismatch, chain
        /// error or missing certificate rejects the connection.
        /// </summary>
        private bool MyRemoteCertificateValidationCallback(object sender, X509Certificate certificate,
                                                           X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Collects the chosen mailboxes, connects to Exchange Online and builds the folder trees.
        /// A new dictionary is made on every call, so earlier selections do not carry over. Any
        /// error is logged, and the remaining steps are skipped.
        /// </summary>
        private void GetFolderByTypes()
        {
            try
            {
                selectedMailboxes = new Dictionary<string, string>();
                if (radOnlineSelected.Checked)
                {
                    // In manual mode, each key is the address in sub-item 1 and each value is the
                    // display name in sub-item 0. A repeated address keeps its first entry.
                    foreach (ListViewItem userletem in lvRecipients.Items)
                    {
                        if (selectedMailboxes.ContainsKey(userletem.SubItems[1].Text) == false)
                        {
                            selectedMailboxes.Add(userletem.SubItems[1].Text, userletem.SubItems[0].Text);
                        }
                    }
                }
                else
                {
                    // Each CSV grid row is handled alone. A row with an empty or non-text cell
                    // throws, is logged, and the loop goes on to the next row.
                    for (int i = 0; i <= dgvNamesEmails.Rows.Count - 1; i++)
                    {
                        try
                        {
                            var colFirstName = dgvNamesEmails.Rows[i].Cells[0] as DataGridViewTextBoxCell;
                            var colLastName = dgvNamesEmails.Rows[i].Cells[1] as DataGridViewTextBoxCell;

                            if (selectedMailboxes.ContainsKey(colLastName.Value.ToString()) == false)
                            {
                                selectedMailboxes.Add(colFirstName.Value.ToString(), colLastName.Value.ToString());
                            }

                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "getfolderbytypes", ex.Message);
                        }
                    }
                }

                // loadingStopped is cleared so that the public-folder loop adds nodes; while it is true, that
                // loop skips every folder.
                loadingStopped = false;


                // ServerCertificateValidationCallback is a static, process-wide setting, so this
                // callback governs every later HTTPS request in the process.
                ServicePointManager.ServerCertificateValidationCallback = MyRemoteCertificateValidationCallback;
                string exchversion = string.Empty;


                string username = string.Empty;
                string password = string.Empty;
                string servername = string.Empty;

                #region EXCHANGE SETTINGS

                username = onlineUsername; 
                password = onlinePassword; 

                #endregion

                // Both the ExchangeMail helper and the form's shared _service get the same
                // credentials. GetPublicFolders later queries _service directly.
                ExchangeMail ews = new ExchangeMail();
                ServicePointManager.ServerCertificateValidationCallback = MyRemoteCertificateValidationCallback;
                // The credentials come from the onlineUsername and onlinePassword fields; they
                // must be set before this call.
                _service.Credentials = new WebCredentials(username, password);
                _service.WebProxy = SetProxy();
                _service.TraceEnabled = false;
                _service.EnableScpLookup = false;
                // The service points straight at the Exchange Online EWS endpoint. With SCP lookup
                // turned off, no directory-based Autodiscover query is made.
                _service.Url = new Uri("https://outlook.office365.com/EWS/Exchange.asmx");
                ews.Exchangeversion = exchversion;
                ews.Username = username;
                ews.Domainname = string.Empty;
                ews.password = password;
                ews.Servername = string.Empty;
                // GetInput runs before Connect, and Connect receives the already configured
                // _service.
                ews.GetInput();
                ews.Connect(_service);

                // The label is updated on the UI thread when this runs from a worker.
                if (lblMailFoldersList.InvokeRequired)
                {
                    lblMailFoldersList.Invoke(new MethodInvoker(() =>
                    {
                        lblMailFoldersList.Text = "Loading public folders...";
                    }));
                }
                else
                {
                     lblMailFoldersList.Text = "Loading public folders...";
                }

                // The public-folder tree is rebuilt first, and lodfolders_fordesktopapp runs
                // second with the same connected helper.
                GetPublicFolders(ews);

                lodfolders_fordesktopapp(ews);
                // Both trees are expected to have a root node at index 0 after the two loads;
                // GetPublicFolders always adds one to tvPublicFolders.
                if (tvMailboxFolders.InvokeRequired)
                {
                    tvMailboxFolders.Invoke(new MethodInvoker(() =>
                    {
                        tvMailboxFolders.Nodes[0].Expand();
                    }));
                }
                else
                {
                    tvMailboxFolders.Nodes[0].Expand();
                }

                if(tvPublicFolders.InvokeRequired)
                {
                    tvPublicFolders.Invoke(new MethodInvoker(() =>
                    {
                        tvPublicFolders.Nodes[0].Expand();
                    }));
                }
                else
                {
                    tvPublicFolders.Nodes[0].Expand();
                }
            }
            catch (Exception e)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "getfolderbytypes()", e.Message);
            }
        }

        /// <summary>
        /// Returns the system default proxy. When it has an address, the proxy gets the current
        /// user's default network credentials. A copy with those credentials also replaces
        /// WebRequest.DefaultWebProxy for the whole process. With no address, the proxy is returned
        /// without credentials and the global default is left as it was.
        /// </summary>
        private static WebProxy SetProxy()
        {
            WebProxy m = WebProxy.GetDefaultProxy();
            try
            {   
                if (m.Address != null)
                {
                    m.Credentials = System.Net.CredentialCache.DefaultNetworkCredentials;
                    WebRequest.DefaultWebProxy = new WebProxy(m.Address, m.BypassProxyOnLocal, m.BypassList,
                                                              m.Credentials);
                }
            }
            catch(Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("MailExport_frmExportPst", "setProxy()", ex.Message);
            }
            return m;
        }

        /// <summary>
        /// Fetches every folder under the public-folder root through the helper, then rebuilds
        /// tvPublicFolders from scratch. The tree gets one root node, "All Public Folders", and one
        /// child per distinct first path segment; deeper paths go to SubNodeAdd.
        /// </summary>
        private void GetPublicFolders(ExchangeMail ews)
        {
            try
            {
                List<WellKnownFolderName> primaries = new List<WellKnownFolderName>();
                primaries.Add(WellKnownFolderName.PublicFoldersRoot);
                // GetAllFolders is called with PublicFoldersRoot as its only start folder, and its
                // results are read back from ews.FolderCollection.
                ews.GetAllFolders(primaries, _service);
                var secondaryFolders = ews.FolderCollection;

                // The tree is cleared and given one root node, so Nodes[0] below always refers to
                // "All Public Folders".
                if (tvPublicFolders.InvokeRequired)
                {
                    tvPublicFolders.Invoke(new MethodInvoker(() =>
                    {
                        tvPublicFolders.Nodes.Clear();
                    }));
                    tvPublicFolders.Invoke(new MethodInvoker(() =>
                    {
                        tvPublicFolders.Nodes.Add("All Public Folders");
                    }));
                    tvPublicFolders.Invoke(new MethodInvoker(() =>
                    {
                        tvPublicFolders.Nodes[0].Nodes.Clear();
                    }));
                   
                }
                else
                {
                    tvPublicFolders.Nodes.Clear();
                    tvPublicFolders.Nodes.Add("All Public Folders");
                    tvPublicFolders.Nodes[0].Nodes.Clear();
                }

                TreeNode rootFolder = new TreeNode();


                if (tvPublicFolders.InvokeRequired)
                {
                    tvPublicFolders.Invoke(new MethodInvoker(() =>
                    {
                        rootFolder = tvPublicFolders.Nodes[0];
                    }));

                }
                else
                {
                    rootFolder = tvPublicFolders.Nodes[0];
                }


                // Invoke returns only after the lambda has run, so topNode already holds the root
                // when the loop starts.
                TreeNode topNode = new TreeNode();
                if (tvPublicFolders.InvokeRequired)
                {
                    tvPublicFolders.Invoke(new MethodInvoker(() =>
                    {
                        topNode = tvPublicFolders.Nodes[0];
                    }));
                }
                else
                {
                    topNode = tvPublicFolders.Nodes[0];
                }


                // The counter rises only for folders that are processed. While loadingStopped is
                // true, folders are skipped and the count does not move.
                int currentCOunt = 0;
                foreach (folderCollection folderName in secondaryFolders)
                {
                    try
                    {
                        if (!loadingStopped)
                        {
                            currentCOunt = currentCOunt + 1;
                            // Worked example: the path "\Sales\2020" splits into "", "Sales" and
                            // "2020", so index 1 is the first-level name. A path with no backslash
                            // throws here, is logged by the inner catch, and the loop moves on.
                            string[] folderPath = folderName.FolderPath.Split('\\');
                            var folderNode = new TreeNode();
                            // The string indexer returns null when no child has that key. A
                            // first-level node is therefore created once, and later folders with
                            // the same first segment reuse it.
                            if (topNode.Nodes[folderPath[1]] == null)
                            {
                                if (tvPublicFolders.InvokeRequired)
                                {
                                    this.lblMailFoldersList.Invoke(new MethodInvoker(() =>
                                                                                 this.lblMailFoldersList.Text =
                                                                                 string.Format(
                                                                                     "Loading Public Folders {0} of {1}",
                                                                                     currentCOunt,
                                                                                     secondaryFolders.Count)));

                                    tvPublicFolders.Invoke(new MethodInvoker(() =>
                                    {
                                        folderNode = topNode.Nodes.Add(folderPath[1], folderPath[1]);
                                    }));
                                    tvPublicFolders.Invoke(new MethodInvoker(() =>
                                    {
                                        // The node's Tag takes the Id of the first folder seen
                                        // with that first segment; later folders sharing the
                                        // segment do not change it.
                                        folderNode.Tag = folderName.Id;
                                    }));
                                }
                                else
                                {
                                    lblMailFoldersList.Text = string.Format("Loading Public Folders {0} of {1}", currentCOunt, secondaryFolders.Count);
                                    folderNode = topNode.Nodes.Add(folderPath[1], folderPath[1]);
                                    folderNode.Tag = folderName.Id;
                                }
                            }
                            else
                            {
                                if(this.lblMailFoldersList.InvokeRequired)
                                {
                                    this.lblMailFoldersList.Invoke(new MethodInvoker(() =>
                                        {
                                            this.lblMailFoldersList.Text = string.Format("Loading Public Folders {0} of {1}", currentCOunt, secondaryFolders.Count);
                                        }));
                                }
                                else
                                {
                                    this.lblMailFoldersList.Text = string.Format("Loading Public Folders {0} of {1}", currentCOunt, secondaryFolders.Count);
                                }

                                folderNode = topNode.Nodes[folderPath[1]];
                            }

                            // Paths with more than two parts pass the first-level node and the
                            // whole split path to SubNodeAdd.
                            if (folderPath.Length > 2)
                            {
                                SubNodeAdd(folderNode, folderPath, folderName, "", tvPublicFolders);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "getpublicfolders_foldercoll", e.Message);
                    }
                }

                // After the loop the progress text goes back to the general loading message.
                if (this.lblMailFoldersList.InvokeRequired)
                {
                    this.lblMailFoldersList.Invoke(new MethodInvoker(() =>
                    {
                        this.lblMailFoldersList.Text = "Loading public folders...";
                    }));
                }
                else
                {
                    lblMailFoldersList.Text = "Loading public folders...";
                }
                // The helper reports its own failures through strError, which is logged here when
                // it is neither null nor empty.
                if (ews.strError != string.Empty && ews.strError != null)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "getpublicfolders()", ews.strError);
                }
            }
            catch (Exception e)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "getpublicfolders", e.Message);
            }
        }
    }
}

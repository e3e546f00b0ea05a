/*
 * Builds a scheduled task from the form's schedule controls and saves it, and runs the user list:
 * refreshing it through background workers, highlighting search matches, counting checked users,
 * and restoring saved selections in edit mode. CreateSchedule turns the chosen run type into a
 * single trigger and one action that starts TaskRunner.exe with the task name as its argument. In
 * edit mode the task of the same name is passed to DeleteTask before SaveSettings and
 * SaveScheduleSettingsXML run. The isEditMode, documentDetails and doccheckedNodes fields are
 * shared between the scheduling, loading and restore code. Loading work runs in BackgroundWorker
 * DoWork handlers, and the form is updated afterwards in their RunWorkerCompleted handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;
using Pelvera.Office.Application.UI;
using PelveraTaskScheduler;

namespace MailExport
{
    public partial class FrmOneDriveExport : Form
    {
        #region FrmOneDriveExport
        /// <summary>
        /// Function to Create Schedule for OneDrive Export
        /// </summary>
        /// <param name="ScheduleTaskName">Task Name</param>
        /// <param name="UserName">User Name</param>
        /// <param name="Password">Password</param>
        private void CreateSchedule(string ScheduleTaskName, string UserName, string Password)
        {
            // Every setting is filled in before anything is stored. The only writes happen after
            // the switch, so an early return from the weekly or monthly checks leaves any existing
            // task as it was.
            ScheduleTaskSettings newTaskSettings = new ScheduleTaskSettings();
            try
            {
                string daysSelected = null;
                newTaskSettings.ScheduleTaskName = ScheduleTaskName;
                newTaskSettings.UserName = UserName;
                newTaskSettings.Password = Password;
                newTaskSettings.EnableSchedule = true;

                ScheduleTaskAction taskAction = new ScheduleTaskAction();
                // The runner's whole argument string is the task name after it passes through
                // Common.DoubleQuoted.
                string strRepoName = Common.DoubleQuoted(ScheduleTaskName);
                taskAction.ScheduleTaskRunnerArguments = strRepoName;
                // The runner path is built from Application.StartupPath, so TaskRunner.exe is
                // looked for in the same folder as the running executable.
                taskAction.ScheduleTaskRunnerAbsolutePath = Application.StartupPath + "\\TaskRunner.exe";
                newTaskSettings.Actions = new System.Collections.Generic.List<ScheduleTaskAction>();
                newTaskSettings.Actions.Add(taskAction);

                ScheduleTrigger newTrigger = new ScheduleTrigger();
                newTrigger.EnableSchedule = true;

                string selectedmonth;

                // Each case sets the run type on the one trigger. Logon and Startup set nothing
                // else, so their triggers carry no start time or interval.
                switch (GetScheduleTaskType())
                {
                    case ScheduleTaskRunType.Days:
                        newTrigger.ScheduleRunType = ScheduleTaskRunType.Days;
                        // The numeric control's decimal value is turned into text and parsed back,
                        // so a value of 2 gives a run every 2 days.
                        newTrigger.DaysInterval = int.Parse(nmd_dayDaily.Value.ToString());
                        newTrigger.StartDateTime = dt_start.Value;
                        break;

                    case ScheduleTaskRunType.Weeks:
                        newTrigger.ScheduleRunType = ScheduleTaskRunType.Weeks;
                        newTrigger.StartDateTime = dt_start.Value;
                        newTrigger.WeeksInterval = int.Parse(nmd_weekWeekly.Value.ToString());
                        // Ticked days are joined with " | " in Sunday-to-Saturday order. For
                        // example, Monday and Wednesday give "Monday | Wednesday", which is stored
                        // as "MONDAY | WEDNESDAY".
                        daysSelected = String.Empty;
                        daysSelected = ckbox_sun.Checked ? "Sunday" : "";
                        daysSelected += (ckbox_mon.Checked ? (daysSelected != string.Empty ? " | " : "") + "Monday" : "");
                        daysSelected += (ckbox_tue.Checked ? (daysSelected != string.Empty ? " | " : "") + "Tuesday" : "");
                        daysSelected += (ckbox_wed.Checked ? (daysSelected != string.Empty ? " | " : "") + "Wednesday" : "");
                        daysSelected += (ckbox_thu.Checked ? (daysSelected != string.Empty ? " | " : "") + "Thursday" : "");
                        daysSelected += (ckbox_fri.Checked ? (daysSelected != string.Empty ? " | " : "") + "Friday" : "");
                        daysSelected += (ckbox_sat.Checked ? (daysSelected != string.Empty ? " | " : "") + "Saturday" : "");
                        // When no day is ticked, a warning is shown and the method returns before
                        // any stored task is changed.
                        if (string.IsNullOrEmpty(daysSelected))
                        {
                            MessageBox.Show("Invalid Weekly task. Ensure one or more weeks are selected.", "Weekly Selection", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            scheduleFailed = true;
                            return;
                        }
                        else
                        {
                            newTrigger.SelectedWeekDays = daysSelected.ToUpper();
                        }

                        break;

                    case ScheduleTaskRunType.Months:
                        newTrigger.ScheduleRunType = ScheduleTaskRunType.Months;
                        // The day of the month is stored as the control's text rather than as a
                        // number.
                        newTrigger.DaysOfMonth = nmd_dayMonthly.Value.ToString();
                        newTrigger.StartDateTime = dt_start.Value;
                        // The month list is read from a field filled elsewhere on the form, not
                        // from a control. An empty value shows the warning and returns without saving.
                        if (string.IsNullOrEmpty(selectedMonths))
                        {
                            MessageBox.Show("Invalid monthly task. Ensure one or more months are selected.", "Monthly Task", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            scheduleFailed = true;
                            return;
                        }
                        else
                        {
                            newTrigger.SelectedMonths = selectedMonths;
                        }

                        break;

                    case ScheduleTaskRunType.Once:

                        newTrigger.ScheduleRunType = ScheduleTaskRunType.Once;
                        selectedmonth = String.Empty;
                        // The date comes from dt_runOnce and the time of day from dt_start. They
                        // are joined as text and parsed back with the current culture, so a
                        // run-once date with a start time of 14:30 becomes that date at 14:30.
                        selectedmonth = dt_runOnce.Value.ToShortDateString() + " " + dt_start.Value.ToShortTimeString();
                        newTrigger.StartDateTime = Convert.ToDateTime(selectedmonth, CultureInfo.CurrentCulture);
                        break;

                    case ScheduleTaskRunType.Logon:
                        newTrigger.ScheduleRunType = ScheduleTaskRunType.Logon;
                        break;

                    case ScheduleTaskRunType.Startup:
                        newTrigger.ScheduleRunType = ScheduleTaskRunType.Startup;
                        break;

                    case ScheduleTaskRunType.Idle:
                        newTrigger.ScheduleRunType = ScheduleTaskRunType.Idle;
                        newTrigger.StartDateTime = dt_start.Value;
                        // Idle mode reads the control's Text, not its Value. The same text feeds
                        // the numeric trigger interval and the settings string, so "10" gives 10
                        // and "10 Minutes". Text that is not a number throws into the outer catch.
                        newTrigger.IdleInterval = int.Parse(nmd_idleMinutes.Text);
                        newTaskSettings.IsRunOnIdleOnly = true;
                        newTaskSettings.IdleInterval = nmd_idleMinutes.Text + " Minutes";
                        break;
                }

                // In edit mode the stored task is removed by name before the new one is saved. If
                // the save then throws, the inner catch logs it and sets scheduleFailed.
                if (isEditMode)
                {
                    newTaskSettings.DeleteTask(newTaskSettings.ScheduleTaskName);
                }

                try
                {
                    string errorMessage = string.Empty;
                    // The trigger list is replaced, so the task always ends up with exactly one
                    // trigger. The XML copy is written only if SaveSettings returns without
                    // throwing.
                    newTaskSettings.Triggers = new System.Collections.Generic.List<ScheduleTrigger>();
                    newTaskSettings.Triggers.Add(newTrigger);
                    newTaskSettings.SaveSettings(ref errorMessage);
                    SaveScheduleSettingsXML(newTaskSettings);
                }
                catch (Exception er)
                {
                    scheduleFailed = true;
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("ScheduleCreation", "CreateSchedule", er.Message);
                }
            }
            catch (Exception ex)
            {
                // Errors raised while reading the controls or building the trigger land here and
                // are logged. Unlike the inner catch, this one leaves scheduleFailed as it was.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ScheduleCreation", "CreateSchedule", ex.Message);
            }
        }

        /// <summary>
        /// Function to Refresh OneDrive Users and its contents
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">EventArgs</param>
        private void btnRefresh_Click(object sender, EventArgs e)
        {
            try
            {
                // A click while either worker is busy does nothing. This guard also keeps
                // RunWorkerAsync from being called on a worker that is still running.
                if (!checkloadlists_bkGrndProcess.IsBusy && !loadFolders_bkGrndProcess.IsBusy)
                {
                    PIyE1.Visible = false;
                    progress_bar.Visible = true;
                    // Both the record grid and the user list are emptied before reloading, so
                    // stale users are not shown alongside new ones.
                    recipientRecords.Rows.Clear();
                    lvw_users.Items.Clear();
                    progress_bar.Style = ProgressBarStyle.Marquee;
                    btn_next.Enabled = false;
                    // Refills cmb_specificOD from the recent-sites file before the folder worker
                    // starts.
                    LoadSites(true);
                    loadFolders_bkGrndProcess.RunWorkerAsync();
                }
            }
            catch (Exception er)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(className, "btnRefresh_Click", er.Message);
            }
        }

        /// <summary>
        /// Function to load Users starts 
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">DoWorkEventArgs</param>
        private void docRefreshWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread, not on the UI thread.
            EnumerateRecipients();
        }

        /// <summary>
        /// Function to load Users completed
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">RunWorkerCompletedEventArgs</param>
        private void docRefreshWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // RunWorkerCompleted is raised on the UI thread, so ButtonControl3 runs after
            // EnumerateRecipients has returned.
            ButtonControl3();
        }

        /// <summary>
        /// Find Event to search Users from the List
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">EventArgs</param>
        private void btnFind_Click(object sender, EventArgs e)
        {
            try
            {
                List<ListViewItem> foundUser = new List<ListViewItem>();
                 
                // Both the search text and each item's text are lower-cased, so matching ignores
                // case. For example, "ann" matches "Anna".
                string searchStr = txt_userFilter.Text.Trim().ToLower();

                #region Reset users background color
                // Every item's background is reset first, which clears the highlights left by the
                // previous search.
                foreach (ListViewItem li in lvw_users.Items)
                {
                    try
                    {
                        li.BackColor = System.Drawing.Color.Transparent;

                        if (searchStr != "")
                        {
                            // An item matches on its main text or on its second column. An item
                            // with no second column throws, is logged and is skipped, and the loop
                            // carries on with the next item.
                            if (li.Text.ToLower().Contains(searchStr))
                            {
                                foundUser.Add(li);
                            }
                            else if (li.SubItems[1].Text.ToLower().Contains(searchStr))
                            {
                                foundUser.Add(li);
                            }
                        }
                    }
                    catch (Exception er)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(className, "btnFind_Click", er.Message);
                    }
                }

                #endregion

                // Highlighting happens in a second pass, only after every item has been reset.
                if (searchStr != "")
                {
                    foreach (ListViewItem li in foundUser)
                    {
                        try
                        {
                            li.BackColor = System.Drawing.Color.LightBlue;
                        }
                        catch (Exception er)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(className, "btnFind_Click", er.Message);
                        }
                    }
                }

                // An empty search leaves foundUser empty, so it also ends with "No user found"
                // once all highlights are cleared.
                if (foundUser.Count == 0)
                {
                    MessageBox.Show("No user found", "Find", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception er)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(className, "btnFind_Click", er.Message);
            }
        }

        /// <summary>
        /// Status Updater Event triggered when the process start
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">EventArgs</param>
        private void ProcessStatus_ProcessStart(object sender, ProcessStartEventArgs e)
        {
            try
            {
                // The progress bar, cancel and marquee settings are applied for every process
                // name, including those the switch ignores.
                statusUpdater.ShowProgressBar = true;
                statusUpdater.CanCancel = true;
                statusUpdater.MarqueeStyle = true;
                switch (e.ProcessName)
                {
                    case "GetOneDriveContents":
                        try
                        {
                            // This only stores the delegate that posts the loading text. It does
                            // not show the text itself.
                            ProcssUpdater = () =>
                            {
                                statusUpdater.OnProcessStatusUpdate("Loading OneDrive contents...");
                            };
                            // Saved selections are restored only after the tree is filled, because
                            // GetEditCheckedDocument reads the tree's nodes.
                            AddSelectedUserstoTreeview(string.Empty);
                            if (isEditMode)
                            {
                                GetEditCheckedDocument();
                            }
                        }
                        catch (Exception er)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(className, "ProcessStatus_ProcessStart", er.Message);
                        }
                        break;

                    default:
                        break;
                }
            }
            catch (Exception er)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(className, "ProcessStatus_ProcessStart", er.Message);
            }


        }

        /// <summary>
        /// Function to Find any user from list while pressing Enter
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">KeyEventArgs</param>
        private void txtFind_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter reuses the Find handler, and the KeyEventArgs is passed along as its
            // EventArgs.
            if (e.KeyCode == Keys.Return) //if pressed Enter
                btnFind_Click(sender, e);
        }

        /// <summary>
        /// Used to Update the Item Count
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">ItemCheckedEventArgs</param>
        private void lstvUsers_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            // The count is rebuilt on every check change from the list's current state, for
            // example "3 selected of 10".
            PIyE1.Text = string.Format("{0} selected of {1}", lvw_users.CheckedItems.Count, lvw_users.Items.Count);
        }



        /// <summary>
        /// Function to show the loader at the time of load OneDrive users and its Contents
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">DoWorkEventArgs</param>
        private void docBack_DoWork(object sender, DoWorkEventArgs e)
        {
            // Fills the tree on the worker thread. The wait panel is hidden in the completion
            // handler below.
            AddSelectedUserstoTreeview(string.Empty);
        }

        /// <summary>
        /// Function to hide the loader after the load OneDrive users and its Contents
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">RunWorkerCompletedEventArgs</param>
        private void docBack_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The wait panel is hidden and Next is re-enabled only after the tree load finishes.
            // The edit-mode restore runs last, once the nodes exist.
            pnl_wait.Visible = false;
            btn_next.Enabled = true;
            if (isEditMode)
            {
                GetEditCheckedDocument();
            }
        }


        /// <summary>
        /// Empty checked changed event
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">EventArgs</param>
        private void onedrive_CheckedChanged(object sender, EventArgs e)
        {

        }


        /// <summary>
        /// Used for Nested checkbox selection
        /// </summary>
        private void GetEditCheckedDocument()
        {
            try
            {
                // With no saved entries, nothing is restored and doccheckedNodes is left
                // unchanged.
                if (documentDetails.Count > 0)
                {
                    foreach (TreeNode chekedDoc in trvw_clientUsers.Nodes)
                    {
                        // A top-level node with a null Tag throws here. The catch below then ends
                        // the whole loop, so later nodes are not restored.
                        string node = chekedDoc.Tag.ToString();
                        // A node whose first child is "emptynode" has not been expanded, so its
                        // saved entries are restored from documentDetails instead of from child
                        // nodes. A node with no children is skipped.
                        if (chekedDoc.Nodes.Count > 0 && chekedDoc.Nodes[0].Text == "emptynode")
                        {
                            // The node's own tag is always dropped first. If documentDetails holds
                            // that tag itself, nothing is added back.
                            doccheckedNodes.Remove(node);
                            if (!documentDetails.Contains(node))
                            {
                                foreach (string item in documentDetails)
                                {
                                    // Each saved entry is split on '|', and its first part is
                                    // compared with the node text, ignoring case. For example, "
                                    // Alice | Docs " matches a node named "alice", and the whole
                                    // entry is added.
                                    string[] searchString = item.Trim().Split('|');
                                    if (string.Equals(chekedDoc.Text, searchString[0].Trim(), StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        doccheckedNodes.Add(item);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception er)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(className, "GetEditCheckedDocument", er.Message);
            }
        }

        /// <summary>
        /// Empty enter event for group box
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">EventArgs</param>
        private void gbFolderDetails_Enter(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Radion btn indices changed
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">EventArgs</param>
        private void radIncrementalOption_CheckedChanged(object sender, EventArgs e)
        {
            // Defaults to the site combo box enabled and the picker button disabled. The two swap
            // only while radSelectedUsers is checked.
            btnPickSpecificOD.Enabled = false;
            cmb_specificOD.Enabled = true;
            if (radSelectedUsers.Checked)
            {
                btnPickSpecificOD.Enabled = true;
                cmb_specificOD.Enabled = false;
            }
        }


        /// <summary>
        /// Function to load recent sites
        /// </summary>
        /// <param name="listoutput">Is to load site n combobox</param>
        /// <returns>list of sites</returns>
        private List<SPOnlineReporter.RecentSitesMapping> LoadSites(bool listoutput)
        {
            List<SPOnlineReporter.RecentSitesMapping> rs = new List<SPOnlineReporter.RecentSitesMapping>();
            try
            {
                // RecentSites.xml is read from the parent folder of the error log path. If the
                // file cannot be loaded, the outer catch logs it and an empty list is returned,
                // with the combo box left untouched.
                DirectoryInfo parentDir = Directory.GetParent(ErrorLog.ActiveErrorLogWriter.ErrorLogPath);
                XDocument xdoc = XDocument.Load(parentDir.FullName + "\\RecentSites.xml");
                IEnumerable<XElement> sites = xdoc.Descendants("Site");
                // The combo box is cleared even when listoutput is false, so a call with false
                // leaves it empty.
                cmb_specificOD.Items.Clear();
                foreach (var site in sites)
                {
                    try
                    {
                        SPOnlineReporter.RecentSitesMapping rSites = new SPOnlineReporter.RecentSitesMapping();
                        // All four elements are read before anything is added. A site missing any
                        // of them throws here, is logged, and is neither listed in the combo box
                        // nor returned.
                        rSites.Url = site.Element("Url").Value;
                        rSites.Authentication = site.Element("Authentication").Value;
                        rSites.Username = site.Element("Username").Value;
                        rSites.TenantName = site.Element("TenantName").Value;
                        if (listoutput)
                        {
                            if (site.Element("Url").Value != null)
                            {
                                cmb_specificOD.Items.Add(site.Element("Url").Value);
                            }
                        }
                        rs.Add(rSites);
                    }
                    catch (Exception er)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(className, "LoadSites _ 1", er.Message);
                    }
                }
            }
            catch (Exception er)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(className, "LoadSites", er.Message);
            }
            // Returns only the sites that were read in full, in file order.
            return rs;
        }
        #endregion

        #region Dispose
        /// <summary>
        /// Function to dispose
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components holds the designer-created components and is disposed only on an explicit
            // dispose, not during finalization.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}

/*
 * Maps a report category and report id to the names of the tables that report uses, and drives the
 * form's elapsed-time display and its cancel button. GetTableNames first picks a category branch,
 * then switches on the id and adds one to three table names; anything it does not recognise gives
 * an empty list. The timer tick reads the shared elapsedStopwatch on each tick, refreshes the
 * elapsed label and, for some reports, copies progress text from static members of other classes
 * into the status label. The end-task handler records the cancel in the task history, updates the
 * UI and then closes the form.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;
using ExchangeMailExtractor;
using Mail_Analytics;
using Pelvera.Office.Application.Logging;
using System.Management.Automation;
using Microsoft.Exchange.WebServices.Data;
using System.Security;

namespace ExchgTaskRunner
{
    public partial class ExchgTaskRunner : Form
    {
        /// <summary>
        /// Returns the tables that back a report, found by exact, case-sensitive string matches on
        /// category and id. For example, category "Mailbox" with id "MB14" gives MailboxGeneral,
        /// MailboxQuota and MailboxSize, in that order. A null or unknown category, or an id not
        /// listed under its category, falls through every branch and returns an empty list rather
        /// than null.
        /// </summary>
        public List<string> GetTableNames(string ReportId, string ReportCategory, string ReportName)
        {
            // A new list is built on each call, so callers can change the result without affecting
            // later calls.
            List<string> TableNames = new List<string>();
            // Most categories accept two spellings, a display name and a lowercase keyed name
            // ending in a digit; both lead to the same id table.
            if (ReportCategory == "Mailbox" || ReportCategory == "mailbox1")
            {
                switch (ReportId)
                {
                    // Stacked case labels share one body, so MB1 and MB2 both map to
                    // MailboxGeneral only.
                    case "MB1":
                    case "MB2":
                        TableNames.Add("MailboxGeneral");
                        break;
                    case "MB3":
                        TableNames.Add("MailboxGeneral");
                        TableNames.Add("MailboxEmail");
                        break;
                    case "MB4":
                    case "MB5":
                    case "MB6":
                    case "MB7":
                    case "MB8":
                    case "MB9":
                        TableNames.Add("MailboxGeneral");
                        TableNames.Add("MailboxQuota");
                        break;
                    case "MB10":
                        TableNames.Add("MailboxGeneral");
                        TableNames.Add("MailboxPermission");
                        break;
                    case "MB11":
                    case "MB12":
                    case "MB13":
                        // Unlike most mailbox reports, MB11 to MB13 and MB16 use the quota table
                        // alone, without MailboxGeneral.
                        TableNames.Add("MailboxQuota");
                        break;
                    case "MB14":
                        TableNames.Add("MailboxGeneral");
                        TableNames.Add("MailboxQuota");
                        TableNames.Add("MailboxSize");
                        break;
                    case "MB15":
                        TableNames.Add("MailboxGeneral");
                        TableNames.Add("MailboxFolderSecurity");
                        break;
                    case "MB16":
                        TableNames.Add("MailboxQuota");
                        break;
                    case "MB17":
                        TableNames.Add("MailboxGeneral");
                        TableNames.Add("MailboxFolderProperties");
                        break;
                    case "MB18":
                        TableNames.Add("MailboxGeneral");
                        TableNames.Add("MailboxFolderAttachment");
                        break;
                    case "MB19":
                        TableNames.Add("MailboxGeneral");
                        TableNames.Add("MailboxSize");
                        break;
                    case "MB20":
                        TableNames.Add("MailboxGeneral");
                        TableNames.Add("InactiveMailboxes");
                        break;
                    // MBL20 has its own prefix and maps only to MailboxLastLogon, so the id must
                    // match exactly; "MB20" takes the branch above.
                    case "MBL20":
                        TableNames.Add("MailboxLastLogon");
                        break;
                }
            }
            else if (ReportCategory == "MailUser" || ReportCategory == "users1")
            {
                switch (ReportId)
                {
                    case "MU1":
                    case "MU2":
                        TableNames.Add("MailUserGeneral");
                        break;
                    case "MU4":
                    case "MU5":
                    case "MU6":
                        TableNames.Add("MailUserGeneral");
                        TableNames.Add("MailUserExSettings");
                        break;
                    case "MU7":
                        TableNames.Add("MailUserExSettings");
                        break;
                    // The order of case labels does not matter to a switch, so MU3 coming after
                    // MU7 does not change the lookup.
                    case "MU3":
                        TableNames.Add("MailUserGeneral");
                        TableNames.Add("MailUserEmail");
                        break;
                }
            }
            else if (ReportCategory == "MailItem" || ReportCategory == "mailitem1")
            {
                switch (ReportId)
                {
                    case "MI1":
                        TableNames.Add("MailboxGeneral");
                        TableNames.Add("ReadMailItem");
                        break;
                    case "MI2":
                        TableNames.Add("MailboxGeneral");
                        TableNames.Add("UnreadMailItem");
                        break;
                    case "MI3":
                        TableNames.Add("MailboxGeneral");
                        TableNames.Add("DeletedMailItem");
                        break;
                    case "DMI3":
                        TableNames.Add("MailboxGeneral");
                        TableNames.Add("RecoverDeletedMailItem");
                        break;
                    case "MI4":
                        TableNames.Add("MailboxGeneral");
                        TableNames.Add("HighMailItem");
                        break;
                    case "MI5":
                        TableNames.Add("MailboxGeneral");
                        TableNames.Add("LowMailItem");
                        break;
                    case "MI6":
                        TableNames.Add("MailboxGeneral");
                        TableNames.Add("JunkMailItem");
                        break;
                    case "MI7":
                        TableNames.Add("MailboxGeneral");
                        TableNames.Add("ExternalInboxItem1");
                        break;
                    case "MI8":
                        TableNames.Add("MailboxGeneral");
                        TableNames.Add("ExternalSentItem1");
                        break;
                    case "MI9":
                        TableNames.Add("MailboxGeneral");
                        TableNames.Add("MailItemSummary");
                        break;
                    case "MI10":
                        TableNames.Add("MailboxGeneral");
                        TableNames.Add("MailSendAs");
                        break;
                    // MI12 and MI13 share a single details table and, unlike the other mail item
                    // ids, do not include MailboxGeneral.
                    case "MI12":
                    case "MI13":
                        TableNames.Add("MailItemDetails_2");
                        break;
                }
            }
            else if (ReportCategory == "DistributionGroup" || ReportCategory == "groups1")
            {
                // Ids missing from a group of case labels, such as any DG id above DG9, match
                // nothing and leave the list empty.
                switch (ReportId)
                {
                    case "DG1":
                    case "DG2":
                    case "DG4":
                    case "DG5":
                    case "DG6":
                    case "DG7":
                    case "DG9":
                        TableNames.Add("DistributionGroupGeneral");
                        break;
                    case "DG3":
                        TableNames.Add("DistributionGroupEmail");
                        break;
                    case "DG8":
                        TableNames.Add("DistributionGroupGeneral");
                        TableNames.Add("DistributionGroupMember");
                        break;
                }
            }
            else if (ReportCategory == "MailContact" || ReportCategory == "contacts1")
            {
                switch (ReportId)
                {
                    case "MC1":
                    case "MC2":
                    case "MC4":
                    case "MC5":
                    case "MC6":
                    case "MC7":
                        TableNames.Add("MailContactGeneral");
                        break;
                    case "MC3":
                        TableNames.Add("MailContactEmail");
                        break;
                }
            }
            else if (ReportCategory == "PublicFolder" || ReportCategory == "publicfolders1")
            {
                switch (ReportId)
                {
                    case "PF1":
                    case "PF2":
                    case "PF5":
                    case "PF6":
                    case "PF7":
                    case "PF8":
                        TableNames.Add("PublicFolderGeneral");
                        break;
                    case "PF3":
                        TableNames.Add("PublicFolderEmail");
                        break;
                    case "PF4":
                        TableNames.Add("PublicFolderGeneral");
                        TableNames.Add("PublicFolderQuota");
                        break;
                    case "PF9":
                        TableNames.Add("PublicFolderGeneral");
                        TableNames.Add("PublicFolderPermission");
                        break;
                    case "PF10":
                    case "PF11":
                        TableNames.Add("PublicFolderGeneral");
                        TableNames.Add("PublicFolderSize");
                        break;
                    case "PF12":
                        TableNames.Add("PublicFolderQuota");
                        break;
                }
            }
            else if (ReportCategory == "Other" || ReportCategory == "mailboxstats1")
            {
                switch (ReportId)
                {
                    case "OT1":
                        TableNames.Add("OtherMailboxActivity");
                        break;
                    case "OT2":
                        TableNames.Add("OtherGroupActivity");
                        break;
                    case "OT3":
                        TableNames.Add("OtherMailboxUsage");
                        break;
                    case "OT4":
                        TableNames.Add("OtherMailboxDetailUsage");
                        break;
                }
            }
            else if (ReportCategory == "License" || ReportCategory == "license1" || ReportCategory == "license2")
            {
                // This is the only category with three accepted spellings; the table names carry
                // suffixes such as _1 and _2 and must be kept exactly as written.
                switch (ReportId)
                {
                    case "L1":
                        TableNames.Add("LicenseinfoOrganization_1");
                        break;
                    case "L2":
                        TableNames.Add("LicenseinfoUsers_2");
                        break;
                    case "L3":
                        TableNames.Add("LicenseinfoUsersByLicense_1");
                        break;
                    case "L4":
                        TableNames.Add("LicenseCountbyLicenseType_1");
                        break;
                    case "L11":
                        TableNames.Add("LicenseCountbyGroups");
                        break;
                }
            }
            else if (ReportCategory == "Bulk Users")
            {
                // Categories with a single report use a plain if, and their names contain spaces
                // with only one accepted spelling, so a lowercase or keyed form of these names
                // returns an empty list.
                if (ReportId == "BU1")
                {
                    TableNames.Add("BulkUsers");
                }
            }
            else if (ReportCategory == "Shared Mailbox")
            {
                if (ReportId == "SM1")
                {
                    TableNames.Add("SharedMailbox");
                }
            }
            else if (ReportCategory == "Mailbox Permissions")
            {
                if (ReportId == "MP1")
                {
                    TableNames.Add("SetMailboxPermission");
                }
            }
            else if (ReportCategory == "Mailbox Folder Permissions")
            {
                if (ReportId == "MF1")
                {
                    TableNames.Add("SetMailboxFolderPermission");
                }
            }
            else if (ReportCategory == "Migrate Permissions")
            {
                if (ReportId == "MGP1")
                {
                    TableNames.Add("SetMigratePermission");
                }
            }
            else if (ReportCategory == "SecurityImpactReport")
            {
                // SecurityImpactReport is matched by one spelling only, with no lowercase
                // alternative.
                switch (ReportId)
                {
                    case "EMNO1":
                        TableNames.Add("NonOwnerMailboxAccessReport_1");
                        break;
                    case "ESMA1":
                        TableNames.Add("SharedMailboxAccessReport_1");
                        break;
                }
            }

            return TableNames;
        }

        /// <summary>
        /// Timer handler that does nothing until elapsedStopwatch is running, so starting and
        /// stopping the stopwatch controls whether the labels update.
        /// </summary>
        private void OnElapsedTimerTick(object sender, System.EventArgs e)
        {
            try
            {
                if (this.elapsedStopwatch.IsRunning)
                {
                    TimeSpan ts = this.elapsedStopwatch.Elapsed;
                    // Each part is zero-padded to at least two digits; an elapsed time of 1 day, 2
                    // hours, 3 minutes and 4 seconds shows as "01.02:03:04", and 100 days would
                    // show three digits.
                    this.ElapsedLabel.Text = $"{ts.Days:00}.{ts.Hours:00}:{ts.Minutes:00}:{ts.Seconds:00}";

                    // This tests the form's ReportId member, not a parameter; for these two
                    // response-time reports the status shows the mail item processing text and the
                    // cancel button stays disabled on every tick.
                    if (ReportId == "RespTimeSummary" || ReportId == "ResponseTimeformailsfromExternalusers")
                    {
                        // When called off the UI thread, Invoke runs the update on the control's
                        // own thread and waits for it to finish, because controls may only be
                        // touched from the thread that created them.
                        if (this.InvokeRequired)
                        {
                            this.Invoke(new MethodInvoker(() =>
                            {
                                this.statusLabel.Text = AnalyticsDataCollection.Processingmailitem;
                                this.endTaskButton.Enabled = false;
                            }));
                        }
                        else
                        {
                            this.statusLabel.Text = AnalyticsDataCollection.Processingmailitem;
                            this.endTaskButton.Enabled = false;
                        }
                    }

                    if (ts.Seconds % 1 == 0)
                    {
                        // Dashboard runs show whatever text BounceMailReader.strScheduler holds at
                        // that moment, so the label follows that static field each time the timer
                        // fires.
                        if (reportDetails.ReportCategory == "Dashboard")
                        {
                            // This assignment and the one below write to the label directly, with
                            // no InvokeRequired check as in the branch above.
                            this.statusLabel.Text = ExchangeReports.BounceMailReader.strScheduler;
                        }
                        else if (reportDetails.ReportName == "LI9" || reportDetails.ReportName == "LI10")
                        {
                            // The LI9 and LI10 report names take their progress text from the
                            // static LicenseMatrix.progressText, so the label lags by at most one
                            // timer interval.
                            this.statusLabel.Text = LicenseMatrix.progressText;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On any failure the elapsed label is cleared, so a stale time is not left
                // showing, and the error is logged; the exception is not rethrown, so the timer
                // keeps firing.
                ElapsedLabel.Text = string.Empty;
                // The log path is set on the shared writer before writing, built from logFolder
                // with a Log subfolder appended.
                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "ElapsedTimer_Tick", ex.Message);
            }
        }

        /// <summary>
        /// Cancel handler: it records the cancel, shows a cancelling message, disables the button
        /// against a second click and then closes the form.
        /// </summary>
        private void OnEndTaskClick(object sender, System.EventArgs e)
        {
            try
            {
                // The history entry is written first, so the cancel is recorded even if a later UI
                // step throws.
                this.WriteTaskHistory("Report Canceled");
                if (this.InvokeRequired)
                {
                    // Invoke is synchronous, so the label and button are updated before Close runs
                    // below.
                    this.Invoke(new MethodInvoker(() =>
                    {
                        this.statusLabel.Text = "Cancelling, Please wait...";
                        this.endTaskButton.Enabled = false;
                    }));
                }
                else
                {
                    this.statusLabel.Text = "Cancelling, Please wait...";
                    this.endTaskButton.Enabled = false;
                }
                // Closing the form ends the run; the cancelling text is visible only until the
                // form goes away.
                this.Close();
            }
            catch (Exception ex)
            {
                // This path does not set ErrorLogPath, so the entry goes wherever the shared
                // writer was last pointed.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("exchgtaskrunner", "btnEndTask_Click", ex.Message);
            }
        }
    }
}

/*
 * Drives the pages of a tab-wizard form that schedules audit reports, and loads a saved task back
 * into it for editing. A node picked in treeScheduleReports decides two things: which event list
 * LoadItemsInListBox binds into one of two checked list boxes, and which page btnBack_Click
 * returns to from tab 5. Radio buttons, date-range combos, the schedule-type dropdown and the
 * key-press filters only show, hide, enable or limit their sibling controls. AuditScheduler_Load
 * sets the defaults first. In edit mode it then calls EditTaskLoadProperties, which copies values
 * from xmlDetails and editReceientDetails into the controls, so saved values replace the defaults.
 * Every failure is caught and written to ErrorLog instead of being thrown to the caller.
 */
using System;
using System.IO;
using System.Xml.Linq;
using System.Data;
using System.Linq;
using SPOnlineReporter;
using SPOnlineReporter.RecipientPickers;
using System.Windows.Forms;
using System.ComponentModel;
using MailSuite.Support;
using System.Collections.Generic;
using Microsoft.VisualBasic;
using Strings = Microsoft.VisualBasic.Strings;
using PelveraTaskScheduler;
using Pelvera.Office.Application.CustomControls;
using Pelvera.Office.Application.Logging;
using Pelvera.Office.Application.WindowsManagement;
namespace IxneVio.Audit
{
    public partial class AuditScheduler : Form
    {
        #region RegionTabControls
         
        #region Events For Tab Schedule Reports
        /// <summary>
        /// Binds the fixed event list for one report node name, then checks every item in it.
        /// AuditFolder8 and SharingAccess6 fill chkSelectEventsSpecificReports; the other six names
        /// fill chkSelectEventsTopReports. For a name that matches no case, neither list is
        /// rebound, but the else branch below still checks every item already in the top list.
        /// </summary>
        private void LoadItemsInListBox(string selectedReport)
        {
            // Used only as the procedure tag for the error log.
            string Procedurename = "LoadItemsInListBox";
            try
            {
                switch (selectedReport)
                {
                    case "AuditFolder8":
                        // Each case builds a new list, so rebinding replaces all earlier items
                        // rather than adding to them; the order of the Add calls is the order
                        // shown.
                        List<ListBoxItems> listEvent = new List<ListBoxItems>();
                        listEvent.Add(new ListBoxItems() { EventDisplayName = "Checked in file", EventInternalName = "FileCheckedIn" });
                        listEvent.Add(new ListBoxItems() { EventDisplayName = "Checked out file", EventInternalName = "FileCheckedOut" });
                        listEvent.Add(new ListBoxItems() { EventDisplayName = "Discarded file checkout", EventInternalName = "FileCheckOutDiscarded" });
                        listEvent.Add(new ListBoxItems() { EventDisplayName = "Copied file", EventInternalName = "FileCopied" });
                        listEvent.Add(new ListBoxItems() { EventDisplayName = "Deleted file", EventInternalName = "FileDeleted" });
                        listEvent.Add(new ListBoxItems() { EventDisplayName = "Downloaded file", EventInternalName = "FileDownloaded" });
                        listEvent.Add(new ListBoxItems() { EventDisplayName = "Accessed file", EventInternalName = "FileAccessed" });
                        listEvent.Add(new ListBoxItems() { EventDisplayName = "Modified file", EventInternalName = "FileModified" });
                        listEvent.Add(new ListBoxItems() { EventDisplayName = "Moved file", EventInternalName = "FileMoved" });
                        listEvent.Add(new ListBoxItems() { EventDisplayName = "Renamed file", EventInternalName = "FileRenamed" });
                        listEvent.Add(new ListBoxItems() { EventDisplayName = "Restored file", EventInternalName = "FileRestored" });
                        listEvent.Add(new ListBoxItems() { EventDisplayName = "Uploaded file", EventInternalName = "FileUploaded" });

                        // DisplayMember and ValueMember are property names of ListBoxItems that
                        // are resolved when the list binds, so renaming those properties means
                        // changing these strings too.
                        chkSelectEventsSpecificReports.DataSource = listEvent;
                        chkSelectEventsSpecificReports.DisplayMember = "EventDisplayName";
                        chkSelectEventsSpecificReports.ValueMember = "EventInternalName";
                        
                        break;
                    // This list has nine events and the AuditFolder8 list has twelve; the
                    // discarded-checkout, accessed and restored events appear only in the
                    // AuditFolder8 list.
                    case "AuditFolder9":
                        List<ListBoxItems> listTopFolderEvent = new List<ListBoxItems>();
                        listTopFolderEvent.Add(new ListBoxItems() { EventDisplayName = "Checked in file", EventInternalName = "FileCheckedIn" });
                        listTopFolderEvent.Add(new ListBoxItems() { EventDisplayName = "Checked out file", EventInternalName = "FileCheckedOut" });
                        listTopFolderEvent.Add(new ListBoxItems() { EventDisplayName = "Copied file", EventInternalName = "FileCopied" });
                        listTopFolderEvent.Add(new ListBoxItems() { EventDisplayName = "Deleted file", EventInternalName = "FileDeleted" });
                        listTopFolderEvent.Add(new ListBoxItems() { EventDisplayName = "Downloaded file", EventInternalName = "FileDownloaded" });
                        listTopFolderEvent.Add(new ListBoxItems() { EventDisplayName = "Modified file", EventInternalName = "FileModified" });
                        listTopFolderEvent.Add(new ListBoxItems() { EventDisplayName = "Moved file", EventInternalName = "FileMoved" });
                        listTopFolderEvent.Add(new ListBoxItems() { EventDisplayName = "Renamed file", EventInternalName = "FileRenamed" });
                        listTopFolderEvent.Add(new ListBoxItems() { EventDisplayName = "Uploaded file", EventInternalName = "FileUploaded" });
                       

                        chkSelectEventsTopReports.DataSource = listTopFolderEvent;
                        chkSelectEventsTopReports.DisplayMember = "EventDisplayName";
                        chkSelectEventsTopReports.ValueMember = "EventInternalName";
                        
                        break;
                    case "AuditSite6":
                        List<ListBoxItems> listTopSiteEvent = new List<ListBoxItems>();
                        listTopSiteEvent.Add(new ListBoxItems() { EventDisplayName = "Created group", EventInternalName = "GroupAdded" });
                        listTopSiteEvent.Add(new ListBoxItems() { EventDisplayName = "Deleted group", EventInternalName = "GroupRemoved" });
                        listTopSiteEvent.Add(new ListBoxItems() { EventDisplayName = "Updated group", EventInternalName = "GroupUpdated" });
                        listTopSiteEvent.Add(new ListBoxItems() { EventDisplayName = "Requested site admin permissions", EventInternalName = "SiteAdminChangeRequest" });
                        listTopSiteEvent.Add(new ListBoxItems() { EventDisplayName = "Created site collection", EventInternalName = "SiteCollectionCreated" });
                        listTopSiteEvent.Add(new ListBoxItems() { EventDisplayName = "Modified site permissions", EventInternalName = "SitePermissionsModified" });
                        listTopSiteEvent.Add(new ListBoxItems() { EventDisplayName = "Added user or group to SharePoint group", EventInternalName = "AddedToGroup" });
                        listTopSiteEvent.Add(new ListBoxItems() { EventDisplayName = "Removed user or group from SharePoint group", EventInternalName = "RemovedFromGroup" });
                       

                        chkSelectEventsTopReports.DataSource = listTopSiteEvent;
                        chkSelectEventsTopReports.DisplayMember = "EventDisplayName";
                        chkSelectEventsTopReports.ValueMember = "EventInternalName";
                       
                        break;
                    case "Auditmailbox6":
                        List<ListBoxItems> listTopMailBoxEvent = new List<ListBoxItems>();
                        listTopMailBoxEvent.Add(new ListBoxItems() { EventDisplayName = "User signed in to mailbox", EventInternalName = "MailboxLogin" });
                        listTopMailBoxEvent.Add(new ListBoxItems() { EventDisplayName = "Sent message using Send As permissions", EventInternalName = "SendAs" });
                        listTopMailBoxEvent.Add(new ListBoxItems() { EventDisplayName = "Sent message using Send On Behalf permissions", EventInternalName = "SendOnBehalf" });
                     
                        chkSelectEventsTopReports.DataSource = listTopMailBoxEvent;
                        chkSelectEventsTopReports.DisplayMember = "EventDisplayName";
                        chkSelectEventsTopReports.ValueMember = "EventInternalName";
                        
                        break;
                    case "AuditUser5":
                        // Here the internal names are phrases with spaces and differ in tense from
                        // the display text ("Added user" displays, "Add user" is the value), so
                        // any code reading the selected values must expect these exact strings.
                        List<ListBoxItems> listTopUserEvent = new List<ListBoxItems>();
                        listTopUserEvent.Add(new ListBoxItems() { EventDisplayName = "Added user", EventInternalName = "Add user" });
                        listTopUserEvent.Add(new ListBoxItems() { EventDisplayName = "Reset user password", EventInternalName = "Reset user password" });
                        listTopUserEvent.Add(new ListBoxItems() { EventDisplayName = "Updated user", EventInternalName = "Update user" });
                        listTopUserEvent.Add(new ListBoxItems() { EventDisplayName = "Deleted user", EventInternalName = "Delete user" });
                        listTopUserEvent.Add(new ListBoxItems() { EventDisplayName = "Changed user password", EventInternalName = "Change user password" });
                    
                        chkSelectEventsTopReports.DataSource = listTopUserEvent;
                        chkSelectEventsTopReports.DisplayMember = "EventDisplayName";
                        chkSelectEventsTopReports.ValueMember = "EventInternalName";
                       
                        break;
                    case "AuditGroup3":
                        List<ListBoxItems> listTopGroupEvent = new List<ListBoxItems>();
                        listTopGroupEvent.Add(new ListBoxItems() { EventDisplayName = "Added group", EventInternalName = "Add group" });
                        listTopGroupEvent.Add(new ListBoxItems() { EventDisplayName = "Updated group", EventInternalName = "Update group" });
                        listTopGroupEvent.Add(new ListBoxItems() { EventDisplayName = "Deleted group", EventInternalName = "Delete group" });
                        listTopGroupEvent.Add(new ListBoxItems() { EventDisplayName = "Added member to group", EventInternalName = "Add member to group" });
                        listTopGroupEvent.Add(new ListBoxItems() { EventDisplayName = "Removed member from group", EventInternalName = "Remove member from group" });
                      
                        chkSelectEventsTopReports.DataSource = listTopGroupEvent;
                        chkSelectEventsTopReports.DisplayMember = "EventDisplayName";
                        chkSelectEventsTopReports.ValueMember = "EventInternalName";
                        
                        break;
                    case "AuditRole3":
                        List<ListBoxItems> listTopRoleEvent = new List<ListBoxItems>();
                        listTopRoleEvent.Add(new ListBoxItems() { EventDisplayName = "Added member to role", EventInternalName = "Add member to role" });
                        listTopRoleEvent.Add(new ListBoxItems() { EventDisplayName = "Removed a user from a directory role", EventInternalName = "Remove member from role" });
                     
                        chkSelectEventsTopReports.DataSource = listTopRoleEvent;
                        chkSelectEventsTopReports.DisplayMember = "EventDisplayName";
                        chkSelectEventsTopReports.ValueMember = "EventInternalName"; 
                    
                        break;
                    case "SharingAccess6":
                        // In this list the display text and the internal value are the same string
                        // for each of the fifteen events.
                        List<ListBoxItems> listSpecificSharingEvent = new List<ListBoxItems>();
                        listSpecificSharingEvent.Add(new ListBoxItems() { EventDisplayName = "Access request created", EventInternalName = "Access request created" });
                        listSpecificSharingEvent.Add(new ListBoxItems() { EventDisplayName = "Access request accepted", EventInternalName = "Access request accepted" });
                        listSpecificSharingEvent.Add(new ListBoxItems() { EventDisplayName = "Access request denied", EventInternalName = "Access request denied" });
                        listSpecificSharingEvent.Add(new ListBoxItems() { EventDisplayName = "Company link created", EventInternalName = "Company link created" });
                        listSpecificSharingEvent.Add(new ListBoxItems() { EventDisplayName = "Company link used", EventInternalName = "Company link used" });
                        listSpecificSharingEvent.Add(new ListBoxItems() { EventDisplayName = "Company link removed", EventInternalName = "Company link removed" });
                        listSpecificSharingEvent.Add(new ListBoxItems() { EventDisplayName = "Sharing invitation created", EventInternalName = "Sharing invitation created" });
                        listSpecificSharingEvent.Add(new ListBoxItems() { EventDisplayName = "Sharing invitation accepted", EventInternalName = "Sharing invitation accepted" });
                        listSpecificSharingEvent.Add(new ListBoxItems() { EventDisplayName = "Sharing invitation revoked", EventInternalName = "Sharing invitation revoked" });
                        listSpecificSharingEvent.Add(new ListBoxItems() { EventDisplayName = "Anonymous link created", EventInternalName = "Anonymous link created" });
                        listSpecificSharingEvent.Add(new ListBoxItems() { EventDisplayName = "Anonymous link used", EventInternalName = "Anonymous link used" });
                        listSpecificSharingEvent.Add(new ListBoxItems() { EventDisplayName = "Anonymous link updated", EventInternalName = "Anonymous link updated" });
                        listSpecificSharingEvent.Add(new ListBoxItems() { EventDisplayName = "Anonymous link removed", EventInternalName = "Anonymous link removed" });
                        listSpecificSharingEvent.Add(new ListBoxItems() { EventDisplayName = "Sharing set", EventInternalName = "Sharing set" });
                        listSpecificSharingEvent.Add(new ListBoxItems() { EventDisplayName = "Sharing revoked", EventInternalName = "Sharing revoked" });
                       

                        chkSelectEventsSpecificReports.DataSource = listSpecificSharingEvent;
                        chkSelectEventsSpecificReports.DisplayMember = "EventDisplayName";
                        chkSelectEventsSpecificReports.ValueMember = "EventInternalName";
                       
                        break;
                }
                // Checking runs in its own try, so a failure here is logged without undoing the
                // binding already done above.
                try
                {
                    // These two names must stay in step with the switch cases that bind the
                    // specific list; any other name checks items in the top list.
                    if (selectedReport == "AuditFolder8" || selectedReport == "SharingAccess6")
                    {
                        // Runs from 0 to Count - 1, so every bound event starts checked; an empty
                        // list runs zero times.
                        for (int i = 0; i <= chkSelectEventsSpecificReports.Items.Count - 1; i++)
                        {
                            chkSelectEventsSpecificReports.SetItemChecked(i, true);
                        }
                    }
                    else
                    {
                        for (int i = 0; i <= chkSelectEventsTopReports.Items.Count - 1; i++)
                        {
                            chkSelectEventsTopReports.SetItemChecked(i, true);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, Procedurename, ex.Message);
                }
            }
            catch (Exception ex)
            {
                // Catches failures raised while the lists are built or bound.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, Procedurename, ex.Message);
            }
        }
        
        /// <summary>
        /// Moves the wizard back. From tab 5 the target depends on the report: 2 for the
        /// specific-events reports, 3 for the top reports, 4 for AuditUser6/8/9, 0 for AuditUser7/4
        /// and 1 for the rest. Tabs 2, 3 and 4 all jump to 0. Any other tab steps back by one. The
        /// Back, Next and Finish buttons are then set to match the new tab.
        /// </summary>
        private void btnBack_Click(System.Object sender, System.EventArgs e)
        {
            string Procedurename = "btnBack_Click";
            try
            {
                if (tabScheduleWizard.SelectedIndex == 5)
                {
                    // If no node is selected, SelectedNode is null. The exception is caught below,
                    // so the tab and the buttons stay as they were.
                    switch (treeScheduleReports.SelectedNode.Name)
                    {
                        case "AuditFolder8":
                        case "SharingAccess6":
                            tabScheduleWizard.SelectedIndex = 2;
                            break;
                        case "AuditFolder9":
                        case "AuditSite6":
                        case "Auditmailbox6":
                        case "AuditUser5":
                        case "AuditGroup3":
                        case "AuditRole3":
                            tabScheduleWizard.SelectedIndex = 3;
                            break;
                        case "AuditUser6":
                        case "AuditUser8":
                        case "AuditUser9":
                            tabScheduleWizard.SelectedIndex = 4;
                            break;
                        case "AuditUser7":
                        case "AuditUser4":
                            tabScheduleWizard.SelectedIndex = 0;
                            break;
                        default:
                            tabScheduleWizard.SelectedIndex = 1;
                            break;
                    }
                }
                else if (tabScheduleWizard.SelectedIndex == 4)
                {
                    tabScheduleWizard.SelectedIndex = 0;
                }
                else if (tabScheduleWizard.SelectedIndex == 3 || tabScheduleWizard.SelectedIndex == 2)
                {
                    tabScheduleWizard.SelectedIndex = 0;
                }
                else
                {
                    // The pre-decrement already sets SelectedIndex one lower, and the assignment
                    // writes that same value again, so the net move is one tab, for example from 1
                    // to 0.
                    tabScheduleWizard.SelectedIndex = --tabScheduleWizard.SelectedIndex;
                }
                // Runs after the move, so the banner text follows the tab now shown.
                BannerText(tabScheduleWizard.SelectedIndex);
                if (tabScheduleWizard.SelectedIndex == 0)
                {
                    // On the first page, focus goes back to the report tree so a report can be
                    // chosen again.
                    this.treeScheduleReports.Select();
                    btnBack.Enabled = false;
                }
                // On the last tab only Back and Finish are enabled. On the first tab, Back and
                // Finish are disabled and Next is left in its current state. On any middle tab,
                // Back and Next are enabled and Finish is disabled.
                if (tabScheduleWizard.SelectedIndex == tabScheduleWizard.TabCount - 1)
                {
                    btnNext.Enabled = false;
                    btnFinish.Enabled = true;
                    btnBack.Enabled = true;
                }
                else if (tabScheduleWizard.SelectedIndex == 0)
                {
                    btnFinish.Enabled = false;
                    btnBack.Enabled = false;
                }
                else
                {
                    btnFinish.Enabled = false;
                    btnBack.Enabled = true;
                    btnNext.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, Procedurename, ex.Message);
            }
        }
        
        private void btnCancel_Click(System.Object sender, System.EventArgs e)
        {
            // Closes the form without reading or storing any wizard values.
            this.Close();
        }
        #endregion
        
        #region Events For Other Reports Tab
        /// <summary>
        /// Shows the user-picker button only when the specific-users radio is checked and the
        /// report is not AuditsiteAdministration4. The method reads rdbSpecificUsersOtherReports
        /// rather than the sender, so the result depends only on that radio's state.
        /// </summary>
        private void rdbAllUsersOtherReports_CheckedChanged(System.Object sender, System.EventArgs e)
        {
            try
            {
                // Hidden first, so every path that does not set it to true leaves it hidden.
                btnSelectUsersOtherReports.Visible = false;
                if (rdbSpecificUsersOtherReports.Checked)
                {
                    if (treeScheduleReports.SelectedNode.Name == "AuditsiteAdministration4")
                    {
                        btnSelectUsersOtherReports.Visible = false;
                    }
                    else
                    {
                        btnSelectUsersOtherReports.Visible = true;
                    }
                    
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "rdbAllUsersOtherReports_CheckedChanged", ex.Message);
            }
        }
        
        /// <summary>
        /// Opens the user picker as a modal dialog, with the stored credentials and the Reports and
        /// blnExternal values set as shown. After ShowDialog returns, neither the dialog result nor
        /// the picker is read in this method.
        /// </summary>
        private void btnSelectUsersOtherReports_Click(System.Object sender, System.EventArgs e)
        {
            string Procedurename = "btnSelectUsersOtherReports_Click";
            try
            {
                UserPickerMain objUserPickerMain = new UserPickerMain(false);
                objUserPickerMain.Reports = 5;
                objUserPickerMain.blnExternal = true;
                objUserPickerMain.UserName = Valuestore.UserName;
                objUserPickerMain.Password = Valuestore.Password;
                objUserPickerMain.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, Procedurename, ex.Message);
            }
        }
        #endregion
        
        #region Events For Specific Reports Tab
        /// <summary>
        /// SelectedIndex 7 enables only the From picker, 8 enables both pickers, and any other
        /// index disables both. Reordering the combo box items changes which entries enable the
        /// pickers.
        /// </summary>
        private void cmbDateRangeSpecificReports_SelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
            string Procedurename = "cmbDateRangeSpecificReports_SelectedIndexChanged";
            try
            {
                // Both pickers are disabled first, so a choice that matches neither index leaves
                // them disabled.
                dtFromPickerSpecificReports.Enabled = false;
                dtToPickerSpecificReports.Enabled = false;
                if (cmbDateRangeSpecificReports.SelectedIndex == 7)
                {
                    dtFromPickerSpecificReports.Enabled = true;
                }
                else if (cmbDateRangeSpecificReports.SelectedIndex == 8)
                {
                    dtFromPickerSpecificReports.Enabled = true;
                    dtToPickerSpecificReports.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, Procedurename, ex.Message);
            }
        }
        
        /// <summary>
        /// Same picker setup as the other-reports button: a modal dialog with the stored
        /// credentials, and nothing read back after it closes.
        /// </summary>
        private void btnSelectUsersSpecificReports_Click(System.Object sender, System.EventArgs e)
        {
            string Procedurename = "btnSelectUsersSpecificReports_Click";
            try
            {
                UserPickerMain objUserPickerMain = new UserPickerMain(false);
                objUserPickerMain.Reports = 5;
                objUserPickerMain.blnExternal = true;
                objUserPickerMain.UserName = Valuestore.UserName;
                objUserPickerMain.Password = Valuestore.Password;
                objUserPickerMain.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, Procedurename, ex.Message);
            }
        }
        
        /// <summary>
        /// Shows the select-users button only while the specific-users radio is checked; it is
        /// hidden first, so any other state leaves it hidden.
        /// </summary>
        private void rdbAllUsersSpecificReports_CheckedChanged(System.Object sender, System.EventArgs e)
        {
            try
            {
                btnSelectUsersSpecificReports.Visible = false;
                if (rdbSpecificUsersSpecificReports.Checked)
                {
                    btnSelectUsersSpecificReports.Visible = true;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "rdbAllUsersSpecificReports_CheckedChanged", ex.Message);
            }
        }

        #endregion

        #region Events For Top Reports Tab
        /// <summary>
        /// Same rule as the specific-reports date range: index 7 enables From, index 8 enables From
        /// and To, and any other index disables both.
        /// </summary>
        private void cmbDateRangeTopReports_SelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
            string Procedurename = "cmbDateRangeTopReports_SelectedIndexChanged";
            try
            {
                dtFromPickerTopReports.Enabled = false;
                dtToPickerTopReports.Enabled = false;
                if (cmbDateRangeTopReports.SelectedIndex == 7)
                {
                    dtFromPickerTopReports.Enabled = true;
                }
                else if (cmbDateRangeTopReports.SelectedIndex == 8)
                {
                    dtFromPickerTopReports.Enabled = true;
                    dtToPickerTopReports.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, Procedurename, ex.Message);
            }
        }
        #endregion
        #endregion
        #region Schedule UI
        /// <summary>
        /// Hides all five schedule group boxes, then shows the one whose name matches the dropdown
        /// text exactly and is case sensitive. Text that matches no case leaves all five hidden. A
        /// second switch, keyed on the index rather than the text, enables the start time for
        /// indices 0 to 3 and disables it for 4 to 6. Any other index leaves it unchanged, so both
        /// the item text and the item order matter.
        /// </summary>
        private void drpScheduleType_SelectedIndexChanged(object sender, EventArgs e)
        {
            grpScheduleInfoDaily.Visible = false;
            grpScheduleInfoWeekly.Visible = false;
            grpScheduleInfoMonthly.Visible = false;
            grpScheduleInfoOnce.Visible = false;
            grpScheduleInfoIdle.Visible = false;

            switch (drpScheduleType.Text)
            {
                case "Daily":
                    grpScheduleInfoDaily.Visible = true;
                    // Fill docking plus BringToFront puts the shown box over the hidden ones in
                    // the same area.
                    grpScheduleInfoDaily.Dock = DockStyle.Fill;
                    grpScheduleInfoDaily.BringToFront();
                    break;

                case "Weekly":
                    grpScheduleInfoWeekly.Visible = true;
                    grpScheduleInfoWeekly.Dock = DockStyle.Fill;
                    grpScheduleInfoWeekly.BringToFront();
                    break;

                case "Monthly":
                    grpScheduleInfoMonthly.Visible = true;
                    grpScheduleInfoMonthly.Dock = DockStyle.Fill;
                    grpScheduleInfoMonthly.BringToFront();
                    break;

                case "Once":
                    grpScheduleInfoOnce.Visible = true;
                    grpScheduleInfoOnce.Dock = DockStyle.Fill;
                    grpScheduleInfoOnce.BringToFront();
                    break;

                case "When idle":
                    grpScheduleInfoIdle.Visible = true;
                    grpScheduleInfoIdle.Dock = DockStyle.Fill;
                    grpScheduleInfoIdle.BringToFront();
                    break;
            }

            switch (drpScheduleType.SelectedIndex)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                    dtpStartTime.Enabled = true;
                    break;

                case 4:
                case 5:
                case 6:
                    dtpStartTime.Enabled = false;
                    break;
            }
            // Repaints the form after the visibility and docking changes.
            Refresh();
        }
        /// <summary>
        /// Accepts only digits and backspace (character code 8). A digit is also refused once the
        /// box already holds four characters, so "2024" accepts no further digit but still accepts
        /// backspace.
        /// </summary>
        private void UdDay_KeyPress(object sender, KeyPressEventArgs e)
        {
            // The single & evaluates both sides; the result is the same as with && because neither
            // side has a side effect.
            if (!(char.IsNumber(e.KeyChar)) & Strings.Asc(e.KeyChar) != 8)
            {
                e.Handled = true;
            }
            else
            {
                if ((Strings.Len(UdDay.Text) == 4 & char.IsNumber(e.KeyChar)))
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Opens the month picker seeded with _selectedMonths. On OK the picker's selection is
        /// copied back; on any other result the earlier selection is kept.
        /// </summary>
        private void cmdMonths_Click(object sender, EventArgs e)
        {
            SPOnlineReporter.SelectMonths objSelectMonths = new SPOnlineReporter.SelectMonths(_selectedMonths);
            objSelectMonths.StartPosition = FormStartPosition.CenterScreen;
            // The modal call sits outside the try, so an exception raised while the dialog is open
            // is not logged by this handler.
            objSelectMonths.ShowDialog();
            try
            {
                // The dialog is disposed when this block ends, and that happens after its
                // DialogResult and _selectedMonths have been read.
                using (objSelectMonths)
                {
                    if (objSelectMonths.DialogResult == DialogResult.OK)
                    {
                        _selectedMonths = objSelectMonths._selectedMonths;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ScheduleSettings", "cmdMonths_Click()", ex.Message);
            }
        }

        private void OptDay_CheckedChanged(object sender, EventArgs e)
        {
            // The day-of-month box and its label are enabled only while this option is checked.
            UDMonthDay.Enabled = OptDay.Checked;
            label35.Enabled = OptDay.Checked;
        }

        private void OptThe_CheckedChanged(object sender, EventArgs e)
        {
            // The week and weekday combos and their label are enabled only while this option is
            // checked.
            cboWeek.Enabled = OptThe.Checked;
            cboday.Enabled = OptThe.Checked;
            label34.Enabled = OptThe.Checked;
        }

        /// <summary>
        /// Same filter as UdDay_KeyPress with a two-character limit: after "31" no further digit is
        /// accepted.
        /// </summary>
        private void UDMonthDay_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!(char.IsNumber(e.KeyChar)) & Strings.Asc(e.KeyChar) != 8)
            {
                e.Handled = true;
            }
            else
            {
                if ((Strings.Len(UDMonthDay.Text) == 2 & char.IsNumber(e.KeyChar)))
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Same filter with a four-character limit.
        /// </summary>
        private void UDWeek_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!(char.IsNumber(e.KeyChar)) & Strings.Asc(e.KeyChar) != 8)
            {
                e.Handled = true;
            }
            else
            {
                if ((Strings.Len(UDWeek.Text) == 4 & char.IsNumber(e.KeyChar)))
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Same filter with a three-character limit: after "120" a fourth digit is refused, but
        /// backspace still works.
        /// </summary>
        private void UDMin_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!(char.IsNumber(e.KeyChar)) & Strings.Asc(e.KeyChar) != 8)
            {
                e.Handled = true;
            }
            else
            {
                if ((Strings.Len(UDMin.Text) == 3 & char.IsNumber(e.KeyChar)))
                {
                    e.Handled = true;
                }
            }
        }
        #endregion

        /// <summary>
        /// Sets the defaults, then loads the saved task in edit mode. Because the edit load runs
        /// last, its values replace these defaults.
        /// </summary>
        private void AuditScheduler_Load(object sender, System.EventArgs e)
        {
            string Procedurename = "AuditScheduler_Load";
            try
            {
                // The start time defaults to five minutes after the form opens.
                this.dtpStartTime.Value = DateTime.Now.AddMinutes(5);
                this.DtpOnce.Value = DateTime.Now;
                // If the index changes to 0, the change handler runs and shows the group box for
                // the first schedule type and enables the start time.
                this.drpScheduleType.SelectedIndex = 0;
                if (isEditMode == true)
                {
                    EditTaskLoadProperties();
                    // In edit mode the task name can no longer be changed.
                    txtTaskName.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, Procedurename, ex.Message);
            }
        }
        /// <summary>
        /// Copies a saved task from xmlDetails into the wizard controls, then loads its schedule
        /// settings if the settings file is found. The first exception ends the whole load;
        /// controls already filled keep their values.
        /// </summary>
        private void EditTaskLoadProperties()
        {
            try
            {
                #region Tabpage1 ScheduleReports
                // The report is selected first, and the option fields are filled after it.
                SelectReport(xmlDetails);
                // The export path is copied only when export was enabled for the task.
                if (xmlDetails.ExportChecked == true)
                {
                    txtExportPath.Text = xmlDetails.ExportPath;
                }
                // This starts as an empty instance and is replaced only if the schedule file is
                // found below.
                PelveraTaskScheduler.ScheduleTaskSettings objScheduleSettings = new PelveraTaskScheduler.ScheduleTaskSettings();
                txtDescription.Text = xmlDetails.Description;
                // The comparison ignores case, so "Overwrite" also matches; any other value
                // selects rename. A null value throws here and the remaining fields are not
                // loaded.
                if (xmlDetails.OverwriteConditions.ToLower() == "overwrite")
                {
                    rdbExportOverwrite.Checked = true;
                }
                else
                {
                    rdbExportRename.Checked = true;
                }

                // ScheduleReportType is compared case sensitively with four values; any other
                // value fills none of the report-option controls.
                if (xmlDetails.ScheduleReportType == "others")
                {
                    cmbRecentDateRangeOtherReports.Text = xmlDetails.OtherReportsRecentDays.ToString();
                    if (xmlDetails.OtherReportsUserType == "all")
                    {
                        rdbAllUsersOtherReports.Checked = true;
                    }
                    else
                    {
                        rdbSpecificUsersOtherReports.Checked = true;
                        // The shared list is cleared before refilling, so it ends up holding
                        // exactly the smtpAddress of each saved recipient, in their stored order.
                        RecipientPickerDialog.UsersFromUI.Clear();
                        foreach (MailExport.RecipientDetails objRecipientDetails in editReceientDetails)
                        {
                            RecipientPickerDialog.UsersFromUI.Add(objRecipientDetails.smtpAddress);
                        }
                    }
                }
                else if (xmlDetails.ScheduleReportType == "specific")
                {
                    // DateTimePicker.Value throws ArgumentOutOfRangeException for a date outside
                    // MinDate to MaxDate, and that ends the load.
                    cmbDateRangeSpecificReports.Text = xmlDetails.SpecificReportsDateRangeOption;
                    dtFromPickerSpecificReports.Value = xmlDetails.SpecificReportsStartDate;
                    dtToPickerSpecificReports.Value = xmlDetails.SpecificReportsEndDate;
                    if (xmlDetails.SpecificReportsUserType == "all")
                    {
                        rdbAllUsersSpecificReports.Checked = true;
                    }
                    else
                    {
                        rdbSpecificUsersSpecificReports.Checked = true;
                        RecipientPickerDialog.UsersFromUI.Clear();
                        foreach (MailExport.RecipientDetails objRecipientDetails in editReceientDetails)
                        {
                            RecipientPickerDialog.UsersFromUI.Add(objRecipientDetails.smtpAddress);
                        }
                    }
                }
                else if (xmlDetails.ScheduleReportType == "top")
                {
                    cmbDateRangeTopReports.Text = xmlDetails.TopReportsDateRangeOption;
                    dtFromPickerTopReports.Value = xmlDetails.TopReportsStartDate;
                    dtToPickerTopReports.Value = xmlDetails.TopReportsEndDate;
                    // NumericUpDown.Value throws ArgumentOutOfRangeException when the saved count
                    // lies outside Minimum to Maximum, and that ends the load.
                    numericTopReports.Value = xmlDetails.TopReportsTopUsers;
                }
                else if (xmlDetails.ScheduleReportType == "newuser")
                {
                    cmbDateRangeNewUserReports.Text = xmlDetails.NewUserReportsDateRangeOption;
                    dtFromPickerNewUserReports.Value = xmlDetails.NewUserReportsStartDate;
                    dtToPickerNewUserReports.Value = xmlDetails.NewUserReportsEndDate;
                }

                #region Loading ScheduleSettings xml File
                // filePath stays empty if settings.xml has no AppdataFolder element; File.Exists
                // is then false and no schedule settings are loaded.
                string filePath = string.Empty;
                // The config folder under the common application data folder is created if
                // missing, so only the file check below can fail.
                string baseFolder = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!Directory.Exists(baseFolder))
                {
                    Directory.CreateDirectory(baseFolder);
                }
                string settingspath = string.Format("{0}\\settings.xml", baseFolder);
                // Without settings.xml, the schedule file is looked for in the suite folder under
                // the common documents folder, at Task Settings\AuditReports\<task
                // name>\ScheduleDetails.xml.
                if (!File.Exists(settingspath))
                {
                    filePath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}.xml", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "AuditReports", EditTaskName, "ScheduleDetails");
                }
                else
                {
                    // Each AppdataFolder element overwrites filePath, so the last valid one wins.
                    // An element with no Location child throws, is logged, and keeps the previous
                    // path: with a valid first element and an invalid second, the path comes from
                    // the first.
                    foreach (XElement xe in XDocument.Load(settingspath).Descendants("AppdataFolder"))
                    {
                        try
                        {
                            filePath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}.xml", xe.Element("Location").Value, "Task Settings", "AuditReports", EditTaskName, "ScheduleDetails");
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeConnector", "AppDataFolderRead", ex.Message);
                        }
                    }
                }

               
                // The path built above is used only for this existence check; LoadScheduleSettings
                // is given only the task name.
                if (System.IO.File.Exists(filePath))
                {
                    objScheduleSettings = new ScheduleTaskSettings().LoadScheduleSettings(EditTaskName);
                    LoadScheduleProperties(objScheduleSettings);
                }
                #endregion
                #endregion
            }
            catch (Exception ex)
            {
                // Logs under its own module and procedure tags.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("exchgscheduler", "edittaskloadproperties", ex.Message);
            }
        }
    }
}

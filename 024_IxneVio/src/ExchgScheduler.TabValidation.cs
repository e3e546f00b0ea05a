/*
 * Checks the wizard step that is open when the user moves forward and picks the tab that comes
 * next. The report selected in treeScheduleReports drives most decisions: its level, Name and
 * Text, and its parent's Name or Text, choose which checks run and which tab index is set. Results
 * go into form state, such as ReportName, SelectedCustomFieldTable1 and 2, lstSelectedRecipients
 * and the Valuestore and PgConversationInitial values, instead of being returned. Some branches
 * set no tab and start backgroundWorker1 instead. A failure either shows a message box or is
 * caught and logged, and in both cases the method returns false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.Linq;
using Pelvera.Office.Application.Logging;
using MailSuite.Support;
namespace IxneVio
{
    

    public partial class ExchgScheduler : Form
    {
        #region TabNext

        /// <summary>
        /// Validates the current wizard tab and picks the next tab. Returns true when the step may
        /// advance. Any exception is logged and the method returns false.
        /// </summary>
        private Boolean fldsValidation()
        {
            // Starts as true. A tab index with no case below, and any branch that neither fails
            // nor assigns it, therefore counts as a pass.
            Boolean errFlg = true;
            // An exception from any check or helper call below is caught at the end, and the step
            // then fails.
            try
            {
                // This runs before any tab check. When no node is selected the label is left as
                // it is, and case 0 rejects the missing selection.
                if (treeScheduleReports.SelectedNode != null)
                if (treeScheduleReports.SelectedNode.Name == "DS16") { label4.Text = "Users added in the past:"; }
                else if (treeScheduleReports.SelectedNode.Name == "DSRecentGroups") { label4.Text = "Groups added in the past:"; }
                else { label4.Text = "Mailboxes not accessed for the past:";}
                // The current tab index chooses the check. Most cases move the wizard by setting
                // tabScheduleWizard.SelectedIndex themselves.
                switch (tabScheduleWizard.SelectedIndex)
                {
                    case 0:
                        {
                            // A missing selection and a root-level node both get the same warning
                            // and fail.
                            if (treeScheduleReports.SelectedNode == null || treeScheduleReports.SelectedNode.Level == 0)
                            {
                                errFlg = false;
                                MessageBox.Show("Select a valid report to proceed", "Report Selection", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                            else
                            {
                                // Only level-1 nodes record ReportName and rebuild the field
                                // lists. A level-2 node leaves ReportName and both lists as
                                // earlier calls set them.
                                if (treeScheduleReports.SelectedNode.Level == 1)
                                {
                                    ReportName = treeScheduleReports.SelectedNode.Name;
                                    // Both lists are cleared first, so fields unchecked since the
                                    // last visit do not stay behind. For the four reports excluded
                                    // below they stay empty.
                                    SelectedCustomFieldTable1 = "";
                                    SelectedCustomFieldTable2 = "";
                                    // These four reports skip the column check entirely and set
                                    // errFlg back to true.
                                    if (ReportName != "L9" && ReportName != "mailinbound" && ReportName != "mailoutbound" && ReportName != "mailinoutbound")
                                    {
                                        // When lvwCustomize is empty there are no columns to
                                        // choose, so the check is skipped and the lists stay
                                        // empty. The step fails only when the list has items and
                                        // none is checked.
                                        if (lvwCustomize.Items.Count > 0)
                                        {
                                            if (lvwCustomize.CheckedItems.Count == 0)
                                            {
                                                // Focus goes back to the report tree before the
                                                // message is shown.
                                                treeScheduleReports.Select();
                                                MessageBox.Show("Select at least one field to proceed.", "Column Selection", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                                                errFlg = false;
                                            }
                                            else
                                            {
                                                foreach (ListViewItem lvewItms in lvwCustomize.CheckedItems)
                                                {
                                                    // Each checked item's text is trimmed and joined
                                                    // with commas. For example, checked items " Name"
                                                    // and "Size " give "Name,Size".
                                                    if (!string.IsNullOrEmpty(SelectedCustomFieldTable1)) { SelectedCustomFieldTable1 += ","; }
                                                    SelectedCustomFieldTable1 += lvewItms.Text.Trim();
                                                }
                                            } //End ELSE
                                        } //END IF
                                        // The same check and join run again to fill
                                        // SelectedCustomFieldTable2, so after a pass both lists
                                        // hold the same comma-separated text.
                                        if (errFlg == true)
                                        {
                                            if (lvwCustomize.Items.Count > 0)
                                            {
                                                if (lvwCustomize.CheckedItems.Count == 0)
                                                {
                                                    treeScheduleReports.Select();
                                                    MessageBox.Show("Select at least one field to proceed.", "Column Selection", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                                                    errFlg = false;
                                                }
                                                else
                                                {
                                                    foreach (ListViewItem lvewItms in lvwCustomize.CheckedItems)
                                                    {
                                                        if (!string.IsNullOrEmpty(SelectedCustomFieldTable2)) { SelectedCustomFieldTable2 += ","; }
                                                        SelectedCustomFieldTable2 += lvewItms.Text.Trim();
                                                    }
                                                } //End ELSE
                                            } //END IF
                                        }
                                    }
                                    else { errFlg = true; }
                                } //End IF ReportNode.Level = 1;
                                

                                // Reached by every non-root selection that passed the column
                                // check, including nodes at level 2 and deeper.
                                if (errFlg)
                                {
                                    if (treeScheduleReports.SelectedNode == null || treeScheduleReports.SelectedNode.Level == 0)
                                    {
                                        MessageBox.Show("Select a valid report to proceed", "Report Selection", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                        errFlg = false;
                                    }
                                    else
                                    {
                                        // Email options load before the subject is set. In edit
                                        // mode the subject box keeps whatever text it already
                                        // holds.
                                        LoadEmailOptions();
                                        if (isEditMode == false)
                                        { 
                                              txtSubject.Text = treeScheduleReports.SelectedNode.Text; 
                                           
                                        }
                                       
                                        // Nodes deeper than level 2 reach the else at the end and
                                        // fail without any message.
                                        if (treeScheduleReports.SelectedNode.Level == 1 || treeScheduleReports.SelectedNode.Level == 2)
                                        {
                                            // This branch matches on the parent's display Text,
                                            // and on the node's own Text for Inactive Mailboxes.
                                            // The else branch matches on Name values instead.
                                            if (treeScheduleReports.SelectedNode.Parent.Text == "Group Reports" || treeScheduleReports.SelectedNode.Parent.Text == "Mailbox Reports" || treeScheduleReports.SelectedNode.Text == "Inactive Mailboxes" || treeScheduleReports.SelectedNode.Parent.Text == "Security Reports" || treeScheduleReports.SelectedNode.Parent.Text == "Mail Traffic Reports")
                                            {
                                                if (treeScheduleReports.SelectedNode.Parent.Text == "Mailbox Reports")
                                                {
                                               
                                                    // Index is the node's zero-based position among its
                                                    // siblings, so this picks the 16th to 18th children
                                                    // of Mailbox Reports. They go to tab 2 and replace
                                                    // the label4 text set before the switch.
                                                    if (treeScheduleReports.SelectedNode.Index == 15 || treeScheduleReports.SelectedNode.Index == 16 || treeScheduleReports.SelectedNode.Index == 17)
                                                    {
                                                        tabScheduleWizard.SelectedIndex = 2;
                                                        label4.Text = "Select the Inactive days ";
                                                        // Only Index 17 hides the 60- and 90-day options.
                                                        // The other two indexes show them again, which
                                                        // undoes an earlier hide.
                                                        if (treeScheduleReports.SelectedNode.Index == 17)
                                                        {
                                                            rdb60days.Visible = false;
                                                            rdb90days.Visible = false;
                                                        }
                                                        else
                                                        {
                                                            rdb60days.Visible = true;
                                                            rdb90days.Visible = true;
                                                        }

                                                    }

                                                    else
                                                    {
                                                        // Other Mailbox Reports go straight to tab 4. Below,
                                                        // Group Reports go to tab 1, Inactive Mailboxes
                                                        // (matched by text) go to tab 2, and Security or
                                                        // Mail Traffic Reports go to tab 4.
                                                        tabScheduleWizard.SelectedIndex = 4;
                                                    }
                                                }
                                                else if (treeScheduleReports.SelectedNode.Parent.Text == "Group Reports") { tabScheduleWizard.SelectedIndex = 1; }
                                                else if (treeScheduleReports.SelectedNode.Text == "Inactive Mailboxes") { tabScheduleWizard.SelectedIndex = 2; }
                                                else { tabScheduleWizard.SelectedIndex = 4; }
                                            }
                                            else
                                            {
                                                // The parent's Name is trimmed before comparison.
                                                // The node's Name is compared as it stands.
                                                string SelectedNodeName = treeScheduleReports.SelectedNode.Name;
                                                string treeViewParent = treeScheduleReports.SelectedNode.Parent.Name.Trim();
                                                // Reports not listed here need the recipient list
                                                // reloaded. The Security Reports text is compared
                                                // exactly, trailing spaces included and untrimmed,
                                                // so it matches only a parent Text with the same
                                                // padding.
                                                if (SelectedNodeName != "MA8" && SelectedNodeName != "MA9" && SelectedNodeName != "MA10" && SelectedNodeName != "MA11" && SelectedNodeName != "MAS2"  &&  treeViewParent != "lstMailGrowthReport" 
                                                            && treeViewParent != "Dashboard" 
                                                                && treeViewParent != "license1" && treeViewParent != "mailitem1" && treeScheduleReports.SelectedNode.Parent.Text != "Security Reports          ")
                                                {
                                                    LoadListView();
                                                    ShowProgressEx();
                                                    // Checked recipients are stored as the lowercased
                                                    // text of their second column before the list is
                                                    // cleared. If none is checked, lstSelectedRecipients
                                                    // keeps its previous contents.
                                                    if (RecipientsListview != null)
                                                    {
                                                        if (RecipientsListview.CheckedItems.Count > 0)
                                                        {
                                                            lstSelectedRecipients = new List<string>();
                                                            foreach (ListViewItem items in RecipientsListview.CheckedItems)
                                                            {
                                                                lstSelectedRecipients.Add(items.SubItems[1].Text.ToString().ToLower());
                                                            }
                                                        }
                                                    }

                                                    // This branch sets no tab, so the method leaves the
                                                    // wizard on tab 0 while backgroundWorker1 runs.
                                                    // RunWorkerAsync throws if the worker is already
                                                    // busy, and the catch turns that into a logged
                                                    // failure.
                                                    RecipientsListview.Items.Clear();
                                                    backgroundWorker1.RunWorkerAsync();
                                                    pgBar.Visible = true; loadingLabel.Visible = true;
                                                }
                                                else if (treeViewParent == "lstMailGrowthReport")
                                                {
                                                    LoadAnalyticsGroupBox();
                                                    LoadTreeViewAnalytics();
                                                    // Defaults are set first. In edit mode
                                                    // LoadAnalyticsInputDetailsfromXML runs after them,
                                                    // so anything it sets replaces index 5 and the day
                                                    // option.
                                                    cboDaterangesummary.SelectedIndex = 5;
                                                    rbtnday.Checked = true; 
                                                    if (isEditMode == true)
                                                    {
                                                        LoadAnalyticsInputDetailsfromXML();
                                                    }
                                                    tabScheduleWizard.SelectedIndex = 3;                                               
                                                }
                                                else if (treeViewParent == "mailitem1")
                                                {
                                                    // CheckMailbox runs only when Reports is 0.
                                                    if (Reports == 0)
                                                    { CheckMailbox(); }
                                                    ShowProgressEx();
                                                    // Navigation, refresh and select-all are disabled,
                                                    // and recordsTable and the list are emptied, before
                                                    // the worker starts, so nothing can be pressed
                                                    // during the reload.
                                                    pgBar.Visible = true; btnNext.Enabled = false; btnFinish.Enabled = false; btnBack.Enabled = false; loadingLabel.Visible = true;
                                                    btnRefresh.Enabled = false; chkSelectAll.Enabled = false;
                                                    recordsTable.Rows.Clear();  
                                                    RecipientsListview.Items.Clear();
                                                    
                                                    pgBar.Style = ProgressBarStyle.Marquee;
                                                    if (treeScheduleReports.SelectedNode.Parent.Name == "ResMBReports") { chkSelectAll.Enabled = true; }
                                                    InvalidateControls(false);
                                                     backgroundWorker1.RunWorkerAsync();
                                                }
                                                else if (SelectedNodeName == "DS16" || SelectedNodeName == "DSRecentGroups") { tabScheduleWizard.SelectedIndex = 2; }
                                                else { tabScheduleWizard.SelectedIndex = 4; }
                                            }
                                        }
                                        else
                                        {
                                            errFlg = false;
                                        }
                                    }
                                }
                            }
                            break;
                        }
                    case 1:
                        {
                            // The empty-selection check is skipped when strView holds text, so a
                            // view string counts as a selection. Reports values outside 0 to 4
                            // never fail here.
                            if (RecipientsListview.CheckedItems.Count == 0 && string.IsNullOrEmpty(strView))
                            {
                                if (Reports == 0)
                                {
                                    MessageBox.Show("Select atleast one mailbox to proceed", "Mailbox Selection", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    errFlg = false;
                                }
                                else if (Reports == 1)
                                {
                                    MessageBox.Show("Select atleast one user to proceed", "Mailbox Selection", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    errFlg = false;
                                }
                                else if (Reports == 2)
                                {
                                    MessageBox.Show("Select atleast one group to proceed", "Group Selection", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    errFlg = false;
                                }
                                else if (Reports == 3)
                                {
                                    MessageBox.Show("Select atleast one contact to proceed", "Contact Selection", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    errFlg = false;
                                }
                                else if (Reports == 4)
                                {
                                    MessageBox.Show("Select atleast one public folder to proceed", "Public Folder Selection", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    errFlg = false;
                                }
                            }
                            if (errFlg == true)
                            {

                                // For a root-level node Parent is null and this line throws. The
                                // catch then logs the error and the step fails.
                                string treeViewParent = treeScheduleReports.SelectedNode.Parent.Name.Trim();
                                if (treeScheduleReports.SelectedNode.Name == "mailinbound" || treeScheduleReports.SelectedNode.Name == "mailoutbound" || treeScheduleReports.SelectedNode.Name == "mailinoutbound")
                                {
                                    // The summary panel is shown only for the three inbound and
                                    // outbound traffic report names.
                                    pnlSummaryDetails.Visible = true;
                                }
                                else {pnlSummaryDetails.Visible = false; }
                                // The folder panel is hidden and both folder check boxes are shown
                                // as a baseline. The mailitem1 branch below may change them again.
                                pnlMailboxFolders.Visible = false;
                                chkSubFolders.Visible = true;
                                chkCustomFolder.Visible = true;
                 
                                // Analytics parents are listed here and go mostly to tab 3. Every
                                // other parent goes to tab 4.
                                if ((treeViewParent == "lstMailVolumeReport" || treeViewParent == "lstMailSizeReport" || treeViewParent == "lstMailAttachmentReports" || treeViewParent == "ConvRep" || (treeViewParent == "mailitem1")||  (treeViewParent == "DIGActivity") || (treeViewParent == "ResMBReports")))
                                {
                                    LoadAnalyticsGroupBox();

                                    // User details load only for MA4 under lstMailVolumeReport,
                                    // and only while adusers is empty, so repeat visits reuse the
                                    // list already loaded.
                                    if (treeViewParent == "lstMailVolumeReport" && treeScheduleReports.SelectedNode.Name == "MA4" && adusers.Count == 0)
                                    { UserDetailsList(); }
                                    // For mailitem1 nodes the folder options are hidden except for
                                    // MI12 and MI13. The name chain below still runs afterwards,
                                    // so a mailitem1 node that matches none of its names calls
                                    // LoadTreeViewAnalytics a second time in the final else.
                                    if (treeViewParent == "mailitem1")
                                    {
                                        tabScheduleWizard.SelectedIndex = 3;
                                        LoadTreeViewAnalytics();
                                        pnlSummaryDetails.Visible = false;
                                        pnlMailboxFolders.Visible = false;
                                        chkSubFolders.Visible = false;
                                        chkCustomFolder.Visible = false;
                                        if (treeScheduleReports.SelectedNode.Name == "MI12" || treeScheduleReports.SelectedNode.Name == "MI13")
                                        {
                                            pnlMailboxFolders.Visible = true;
                                            chkSubFolders.Visible = true;
                                            chkCustomFolder.Visible = true;
                                        }

                                        
                                    }//End
                                    // The tab is chosen by node Name, or by display Text for most
                                    // response-time entries.
                                    if (treeScheduleReports.SelectedNode.Name == "MailsON-NWHrs")
                                    {
                                        
                                        tabScheduleWizard.SelectedIndex = 3;
                                        NwhrsChk_Box.Enabled = true;
                                        // Index 0 is selected before the box is disabled, so the
                                        // summarize option stays on its first entry.
                                        NWhrsSummarizeCboBox.SelectedIndex = 0;
                                        NWhrsSummarizeCboBox.Enabled = false;
                                        LoadTreeViewAnalytics();
                                    }
                                    else if (treeScheduleReports.SelectedNode.Name == "ResMBGenReports")
                                    {
                                        tabScheduleWizard.SelectedIndex = 4;
                                    }
                                    else if (treeScheduleReports.SelectedNode.Name == "RespTimeSummary" || treeScheduleReports.SelectedNode.Text == "Response Time Summary for Mailbox" || treeScheduleReports.SelectedNode.Text == "Response Time Summary for Distribution Group" || treeScheduleReports.SelectedNode.Text == "Response Time Summary for Shared Mailbox" || treeScheduleReports.SelectedNode.Text == "Response Time for mails from External users")
                                    {
                                        tabScheduleWizard.SelectedIndex = 3;
                                        LoadTreeViewAnalytics();
                                        ComboBoxResponseTimeExceedValueLimit.SelectedIndex = 0;
                                        ComboBoxRespTimeSummaryDateRange.SelectedIndex = 0;
                                    }
                                    else
                                    {
                                        LoadTreeViewAnalytics(); 
                                        tabScheduleWizard.SelectedIndex = 3;
                                    }
                                    // Saved inputs load after every default set above, so anything
                                    // they set replaces those defaults.
                                    if (isEditMode == true)
                                    {
                                        LoadAnalyticsInputDetailsfromXML();
                                    }

                                    // DIG3, ConR1 and ConR2 bind to the single mailbox named in
                                    // strView.
                                    if (treeScheduleReports.SelectedNode.Name == "DIG3" || treeScheduleReports.SelectedNode.Name == "ConR1" || treeScheduleReports.SelectedNode.Name == "ConR2")
                                    {

                                        // Removing a handler that is not attached does nothing, so
                                        // repeat runs of this branch cannot fail here.
                                        RecipientsListview.Click -= RecipientsListview_Click;
                                     
                                        // Finds the row whose "E-mail Address" matches strView,
                                        // ignoring case. First() throws when nothing matches, and
                                        // a null address throws on ToLower. Either exception is
                                        // caught and logged, and the step fails.
                                        EnumerableRowCollection<DataRow> mailboxdetails = from DataRow myRow in recordsTable.AsEnumerable() where myRow.Field<string>("E-mail Address").ToLower() == strView.ToLower() select myRow;
                                        // ItemArray is read by column position, column 1 and then
                                        // column 0. If column 0 holds "X" and column 1 holds "Y",
                                        // the selection string is "Mailbox[VSS]Y%X". Each First()
                                        // call enumerates the query again.
                                        PgConversationInitial.strUserSelection = "Mailbox[VSS]" + mailboxdetails.First().ItemArray[1].ToString() + "%" + mailboxdetails.First().ItemArray[0].ToString();
                                        // A new dictionary is created on every pass, so it holds
                                        // only this one entry keyed by column 1 and Add cannot hit
                                        // a duplicate key.
                                        Valuestore.diccredvalues = new Dictionary<string, string>();
                                        Valuestore.diccredvalues.Add(mailboxdetails.First().ItemArray[1].ToString(), mailboxdetails.First().ItemArray[0].ToString());
                                    }
                                }
                                else
                                {
                                    // A parent that is not in the analytics list skips that setup
                                    // and goes to tab 4.
                                    tabScheduleWizard.SelectedIndex = 4;
                                }
                            }
                            break;
                        }
                    case 2:
                        {

                            // Tabs 2 and 3 have no checks of their own here. They always move to
                            // tab 4 and pass.
                            tabScheduleWizard.SelectedIndex = 4;
                            errFlg = true;
                            break;
                        }
                    case 3:
                        {
                            tabScheduleWizard.SelectedIndex = 4;
                            errFlg = true;
                            break;
                        }
                    case 4:
                        {
                            // Tab 4 checks date ranges or analytics input, then selects tab 4
                            // again whatever the result. A failed check therefore returns false
                            // without moving the tab.
                            if (treeScheduleReports.SelectedNode.Name == "ConR1" || treeScheduleReports.SelectedNode.Name == "Response_Time_Shared_Mailbox_Summary")
                            {
                                errFlg = GetConversationDateRangeValue("Response Time Report for Mailbox");
                            }
                            else if (treeScheduleReports.SelectedNode.Name == "ResponseTimeSummaryDistributionGroup")
                            {
                                errFlg = GetConversationDateRangeValue("Response Time Report for Distribution Group");
                            }
                            else if (treeScheduleReports.SelectedNode.Parent.Name.Trim() == "DIGActivity") 
                            { 
                                // Any result of this call is ignored, so errFlg stays true on this
                                // path.
                                GetDistributionRangeValue("Distribution");
                            }
                            else
                            {
                                errFlg = ValidateMailAnalytics();
                            }
                            tabScheduleWizard.SelectedIndex = 4;
                            break;

                        }
                    case 5:
                        {
                            // The outcome for tab 5 depends only on PublishValidate.
                            errFlg = PublishValidate();

                            break;
                        }
                    case 6:
                        // Tab 6 repeats tab 4's choice with these differences: ConR2 takes the
                        // distribution-group range instead of
                        // ResponseTimeSummaryDistributionGroup,
                        // Response_Time_Shared_Mailbox_Summary goes to ValidateMailAnalytics, and
                        // the tab is not changed.
                        if (treeScheduleReports.SelectedNode.Name == "ConR1")
                        {
                            errFlg = GetConversationDateRangeValue("Response Time Report for Mailbox");
                        }
                        else if (treeScheduleReports.SelectedNode.Name == "ConR2")
                        {
                            errFlg = GetConversationDateRangeValue("Response Time Report for Distribution Group");
                        }
                        else if (treeScheduleReports.SelectedNode.Parent.Name.Trim() == "DIGActivity") 
                        { 
                            GetDistributionRangeValue("Distribution");
                        }
                        else
                        {
                            errFlg = ValidateMailAnalytics();
                        }
                        break;

                }
                // Runs after every case that did not throw, failed cases included, so the export
                // type is updated even when errFlg is false.
                SetEmailExportTypeforAnalytics();
            }
            catch (Exception Ex) { errFlg = false; ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "fldsValidation", Ex.Message); }
            // An exception returns false. The catch logs only the message text, under ModuleName
            // and this method's name.
            return errFlg;
        }
        #endregion
    }
}

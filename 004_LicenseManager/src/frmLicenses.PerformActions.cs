/*
 * Turns the license choices on the form into a list of per-user license change records, then
 * starts a background worker. There are two input modes. When UserListRadio is checked, every user
 * in selectedUsersList gets records built from the check state of LicenseTree. Otherwise, records
 * come from licenseGrid rows picked by DelegateCache and filter predicates, in one pass whose
 * changes get the action "add" and one whose changes get "remove". Both modes clear and refill the
 * static bulkUsers list, disable FinishButton and call ApplyWorker.RunWorkerAsync. Errors are
 * written to ErrorLog at several nesting levels, so a failing item is usually skipped and the
 * worker still starts with what was collected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Pelvera.Office.Application.Logging;

namespace LicenseManager
{
    public partial class frmLicenses : Form
    {
        /// <summary>
        /// Because the list is static, every frmLicenses instance shares it. PerformActions clears
        /// it at the start of either mode and fills it completely before RunWorkerAsync is called,
        /// so it holds only the latest call's records.
        /// </summary>
        private static List<BulkUsersInformation> bulkUsers = new List<BulkUsersInformation>();

        /// <summary>
        /// Each record holds one BulkSelectedLicenses per license plan. SelectedPlans lists the
        /// sub-plans left unchecked, and ModifiedLicenseDetails lists the sub-plans to change, each
        /// with its action.
        /// </summary>
        private void PerformActions()
        {
            try
            {
                // The location is read here, on the UI thread, before the background worker is
                // started.
                LocationSet = LocationBox.Text;
                if (UserListRadio.Checked)
                {
                    bulkUsers.Clear();
                    foreach (ListViewItem item in selectedUsersList.Items)
                    {
                        // A failure while building this user is logged and drops only this user;
                        // the loop goes on with the next item.
                        try
                        {
                            BulkUsersInformation userInfo = new BulkUsersInformation();
                            userInfo.ServiceInformation = new List<BulkSelectedLicenses>();
                            // The principal name comes from the list item's ImageKey, not its
                            // Text.
                            userInfo.UserPrincipalName = item.ImageKey;
                            // The radio buttons set the rule: Add gives "add", Remove gives
                            // "remove", and any other state, including neither checked, gives
                            // "replace". Every plan change for this user inherits this rule as its
                            // Action.
                            if (AddRadio.Checked)
                                userInfo.SelectedLicenseRule = "add";
                            else if (RemoveRadio.Checked)
                                userInfo.SelectedLicenseRule = "remove";
                            else
                                userInfo.SelectedLicenseRule = "replace";
                            // Only top-level nodes and their direct children are read; deeper
                            // nodes and the parent node's own check state play no part.
                            foreach (TreeNode node in LicenseTree.Nodes)
                            {
                                // A failure on one node is logged and skips only that node; the
                                // user record is still kept.
                                try
                                {
                                    BulkSelectedLicenses licenses = new BulkSelectedLicenses();
                                    licenses.ModifiedLicenseDetails = new List<ModifiedDetails>();
                                    // A plan is filled in only when at least one child is checked.
                                    // For a node with no checked child, the record is still added
                                    // below, with an empty ModifiedLicenseDetails and with
                                    // LicensePlan and SelectedPlans left unset.
                                    if (node.Nodes.Cast<TreeNode>().Where(n => n.Checked).ToList().Count > 0)
                                    {
                                        licenses.LicensePlan = node.Text;
                                        List<string> selectedPlan = new List<string>();
                                        List<ModifiedDetails> modifiedPlan = new List<ModifiedDetails>();
                                        foreach (TreeNode subnode in node.Nodes)
                                        {
                                            ModifiedDetails modified = new ModifiedDetails();
                                            // Example: children A checked and B, C unchecked give
                                            // SelectedPlans ["B", "C"] and one ModifiedDetails for
                                            // A with the user's rule. Unchecked names are trimmed;
                                            // checked names are stored as displayed.
                                            if (!subnode.Checked)
                                                selectedPlan.Add(subnode.Text.Trim());
                                            else
                                            {
                                                modified.PlanName = subnode.Text;
                                                modified.Action = userInfo.SelectedLicenseRule;
                                                modifiedPlan.Add(modified);
                                            }
                                        }
                                        licenses.SelectedPlans = selectedPlan;
                                        licenses.ModifiedLicenseDetails = modifiedPlan;
                                    }
                                    userInfo.ServiceInformation.Add(licenses);
                                }
                                catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog("frmlicenses", "performactions()", ex.Message); }
                            }
                            bulkUsers.Add(userInfo);
                        }
                        catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog("frmlicenses", "performactions()", ex.Message); }
                    }
                    // The button is disabled before the async start.
                    // BackgroundWorker.RunWorkerAsync throws InvalidOperationException while the
                    // worker is still busy, and the outer catch would log that.
                    FinishButton.Enabled = false;
                    ApplyWorker.RunWorkerAsync();
                }
                else
                {
                    bulkUsers.Clear();
                    try
                    {
                        // Both queries are lazy and run only when ToList is called in each loop.
                        // Rows accepted by IsGreenRow produce changes with action "add"; rows
                        // accepted by IsCoralRow produce changes with action "remove".
                        IEnumerable<DataGridViewRow> SelectedRow = licenseGrid.Rows.Cast<DataGridViewRow>().Where(DelegateCache.DefaultInstance.IsGreenRow);
                        IEnumerable<DataGridViewRow> ModifiedRow = licenseGrid.Rows.Cast<DataGridViewRow>().Where(DelegateCache.DefaultInstance.IsCoralRow);
                        foreach (DataGridViewRow row in SelectedRow.ToList())
                        {
                            var addFilter = new AddPlanFilter();
                            BulkUsersInformation userInfo = new BulkUsersInformation();
                            userInfo.ServiceInformation = new List<BulkSelectedLicenses>();
                            // The tag must split into at least three '|' parts. A shorter or null
                            // tag throws, the catch after both passes logs it and ends both
                            // passes, and the worker still starts with the users gathered so far.
                            string[] tagString = row.Tag.ToString().Split('|');
                            // Example: tag "x|u1|p1" gives tagValue "child|u1|p1" and
                            // parentTagValue "parent|u1|p1". Part 0 is ignored, so every filter
                            // keys on parts 1 and 2.
                            addFilter.tagValue = string.Format("child|{0}|{1}", tagString[1], tagString[2]);
                            addFilter.parentTagValue = string.Format("parent|{0}|{1}", tagString[1], tagString[2]);
                            IEnumerable<DataGridViewRow> SelectedPlans = licenseGrid.Rows.Cast<DataGridViewRow>().Where(addFilter.MatchesParentTagValue);
                            // With no matching parent row, the user is still added, with an empty
                            // ServiceInformation.
                            if (SelectedPlans.ToList().Count > 0)
                            {
                                foreach (DataGridViewRow plan in SelectedPlans.ToList())
                                {
                                    BulkSelectedLicenses licenses = new BulkSelectedLicenses();
                                    licenses.ModifiedLicenseDetails = new List<ModifiedDetails>();
                                    // Cells[2] must be a MyDGVCheckBoxCell. A failed cast here is
                                    // not caught locally and ends both grid passes.
                                    licenses.LicensePlan = ((MyDGVCheckBoxCell)plan.Cells[2]).Label;
                                    List<string> selectedPlan = new List<string>();
                                    List<ModifiedDetails> modifiedPlan = new List<ModifiedDetails>();
                                    // This query depends only on addFilter, not on the current
                                    // plan row, so every plan row under the same tag gets the same
                                    // SelectedPlans and ModifiedLicenseDetails contents.
                                    IEnumerable<DataGridViewRow> SelectedSubPlans = licenseGrid.Rows.Cast<DataGridViewRow>().Where(addFilter.MatchesUncheckedTagRow);
                                    if (SelectedSubPlans.ToList().Count > 0)
                                    {
                                        foreach (DataGridViewRow subplans in SelectedSubPlans.ToList())
                                        {
                                            selectedPlan.Add(((MyDGVCheckBoxCell)subplans.Cells[2]).Label.Trim());
                                        }
                                    }
                                    try
                                    {
                                        IEnumerable<DataGridViewRow> ModifiedSubd = licenseGrid.Rows.Cast<DataGridViewRow>().Where(addFilter.MatchesGreenTag);
                                        if (ModifiedSubd.ToList().Count > 0)
                                        {
                                            foreach (DataGridViewRow modified in ModifiedSubd.ToList())
                                            {
                                                // A row that fails here is logged and skipped; the
                                                // other changes for this plan are kept.
                                                try
                                                {
                                                    ModifiedDetails modify = new ModifiedDetails();
                                                    modify.PlanName = ((MyDGVCheckBoxCell)modified.Cells[2]).Label;
                                                    modify.Action = "add";
                                                    modifiedPlan.Add(modify);
                                                }
                                                catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "performactions()", ex.Message); }
                                            }
                                        }
                                    }
                                    catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "performactions()", ex.Message); }
                                    licenses.SelectedPlans = selectedPlan;
                                    licenses.ModifiedLicenseDetails = modifiedPlan;
                                    userInfo.ServiceInformation.Add(licenses);
                                }
                            }
                            // The name comes from part 1 of the tag, so a user with several
                            // accepted rows gets one entry per row.
                            userInfo.UserPrincipalName = tagString[1];
                            userInfo.SelectedLicenseRule = "add";
                            bulkUsers.Add(userInfo);
                        }
                        // This pass mirrors the green pass with the coral filters and gives each
                        // changed sub-plan the action "remove". A user with both green and coral
                        // rows ends up with two separate entries in bulkUsers.
                        foreach (DataGridViewRow row in ModifiedRow.ToList())
                        {
                            var removeFilter = new CoralRowTagFilter();
                            BulkUsersInformation userInfo = new BulkUsersInformation();
                            userInfo.ServiceInformation = new List<BulkSelectedLicenses>();
                            string[] tagString = row.Tag.ToString().Split('|');
                            removeFilter.tagValue = string.Format("child|{0}|{1}", tagString[1], tagString[2]);
                            removeFilter.parentTagValue = string.Format("parent|{0}|{1}", tagString[1], tagString[2]);
                            IEnumerable<DataGridViewRow> SelectedPlans = licenseGrid.Rows.Cast<DataGridViewRow>().Where(removeFilter.MatchesParentTagValueCoral);
                            if (SelectedPlans.ToList().Count > 0)
                            {
                                foreach (DataGridViewRow plan in SelectedPlans.ToList())
                                {
                                    BulkSelectedLicenses licenses = new BulkSelectedLicenses();
                                    licenses.ModifiedLicenseDetails = new List<ModifiedDetails>();
                                    licenses.LicensePlan = ((MyDGVCheckBoxCell)plan.Cells[2]).Label;
                                    List<string> selectedPlan = new List<string>();
                                    List<ModifiedDetails> modifiedPlan = new List<ModifiedDetails>();
                                    // As in the green pass, this query uses only removeFilter, so
                                    // every coral plan row under one tag gets the same unchecked
                                    // sub-plan names.
                                    IEnumerable<DataGridViewRow> SelectedSubPlans = licenseGrid.Rows.Cast<DataGridViewRow>().Where(removeFilter.MatchesUncheckedTagCoral);
                                    if (SelectedSubPlans.ToList().Count > 0)
                                    {
                                        foreach (DataGridViewRow subplans in SelectedSubPlans.ToList())
                                        {
                                            selectedPlan.Add(((MyDGVCheckBoxCell)subplans.Cells[2]).Label.Trim());
                                        }
                                    }
                                    try
                                    {
                                        IEnumerable<DataGridViewRow> ModifiedSubd = licenseGrid.Rows.Cast<DataGridViewRow>().Where(removeFilter.MatchesCoralTag);
                                        if (ModifiedSubd.ToList().Count > 0)
                                        {
                                            foreach (DataGridViewRow modified in ModifiedSubd.ToList())
                                            {
                                                try
                                                {
                                                    ModifiedDetails modify = new ModifiedDetails();
                                                    modify.PlanName = ((MyDGVCheckBoxCell)modified.Cells[2]).Label;
                                                    modify.Action = "remove";
                                                    modifiedPlan.Add(modify);
                                                }
                                                catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "performactions()", ex.Message); }
                                            }
                                        }
                                    }
                                    catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "performactions()", ex.Message); }
                                    licenses.SelectedPlans = selectedPlan;
                                    licenses.ModifiedLicenseDetails = modifiedPlan;
                                    userInfo.ServiceInformation.Add(licenses);
                                }
                            }
                            userInfo.UserPrincipalName = tagString[1];
                            // SelectedLicenseRule is "add" here, as in the green pass; only the
                            // per-plan Action differs between the two passes.
                            userInfo.SelectedLicenseRule = "add";
                            bulkUsers.Add(userInfo);
                        }
                    }
                    catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog("frmlicenses", "performactions()", ex.Message); }
                    // This line is reached even after the catch above has fired, so the worker may
                    // run on a partly filled list.
                    FinishButton.Enabled = false;
                    ApplyWorker.RunWorkerAsync();
                }
            }
            catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog("frmlicenses", "btnfinish_click", ex.Message); }
        }
    }
}

/*
 * Checks each step of the report-scheduling wizard before the wizard moves on, and adds or removes
 * tab pages to fit the report chosen in the trwReports tree. ValidateFieldsAsync branches on the
 * step number and reads the selected node's Tag and Name to decide which checks apply. For some
 * reports it opens user, site or list pickers, and it stores the choices in instance and static
 * fields that later steps read. The connection step builds a SharePoint client context and fills
 * the list picker from it. CookieRequestHandler copies a stored cookie set onto each client
 * request it is attached to, and RefreshSelectedNode starts a scope refresh without waiting for
 * it.
 */
namespace SPOnlineReporter
{
    using Microsoft.SharePoint.Client;
    using MailSuite.Support;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using Pelvera.Office.Application.Logging;
    using UserSitePicker = IxneVio.UserSitePicker;

    public partial class TaskScheduler : Form
    {
        /// <summary>
        /// Validates the wizard step at tabIndex and returns whether the wizard may move on. The
        /// result is kept in stepValid, which starts true and is cleared by any failed check;
        /// NavigateForward(tabIndex) runs only when every check for the step has passed. Any exception is
        /// logged and the step reports failure.
        /// </summary>
        private async Task<bool> ValidateFieldsAsync(int tabIndex)
        {
            // Reset before checking because stepValid is a field and would otherwise carry a failure over
            // from an earlier step.
            this.stepValid = true;
            // The try covers every step, so any exception, such as one from a null SelectedNode or
            // Tag, ends in the catch below; the step then fails and the wizard does not move on.
            try
            {
                // Step 0 is report selection. It adds or removes the optional site and scope pages
                // for the chosen report and collects the custom fields picked for it.
                if ((tabIndex == 0))
                {
                    // Audit folder and audit site reports skip this block and go to the else
                    // below, which removes the optional pages from the tab control.
                    if (((this.trwReports.SelectedNode.Tag.ToString() != "audit folder") && (this.trwReports.SelectedNode.Tag.ToString() != "audit site")))
                    {
                        // The seven names listed here have no site page. For any other report the
                        // pages are added; for these seven, the page at index 1 is dropped when
                        // three pages are shown.
                        if (((((((this.trwReports.SelectedNode.Name != "SPOD1") && (this.trwReports.SelectedNode.Name != "MODF1")) && (this.trwReports.SelectedNode.Name != "SPSAP1")) && (this.trwReports.SelectedNode.Name != "SPODAP1")) && (this.trwReports.SelectedNode.Name != "SPOD2")) && (this.trwReports.SelectedNode.Name != "SPOD3")) && (this.trwReports.SelectedNode.Name != "SPOD4"))
                        {
                            // Any count other than three leads to both pages being inserted; when
                            // exactly three are present, nothing changes.
                            if ((this.tabControl1.TabPages.Count != 3))
                            {
                                // The page sitePage always goes in at index 1, which keeps the step
                                // order the same as the tabIndex values checked in this method.
                                this.tabControl1.TabPages.Insert(1, sitePage);
                                // A failure to insert scopePage is ignored, so the step still
                                // passes with only sitePage added.
                                try
                                {
                                    this.tabControl1.TabPages.Insert(2, scopePage);
                                }
                                catch
                                {
                                }
                            }
                        }
                        else if ((this.tabControl1.TabPages.Count == 3))
                        {
                            this.tabControl1.TabPages.RemoveAt(1);
                        }
                        // Field selection runs only when the selected node is at tree level 1;
                        // nodes at other levels pass this part of the step without it.
                        if ((this.trwReports.SelectedNode.Level == 1))
                        {
                            string nodeName = this.trwReports.SelectedNode.Name;
                            // Cleared on every pass so that fields from a previous report never
                            // remain when the list is empty or the step fails.
                            this.selectedCustomFields = "";
                            if (((nodeName != "SPOD1") && (nodeName != "MODF1")))
                            {
                                // An empty field list is not an error and leaves selectedCustomFields empty.
                                // Only a populated list with nothing checked stops the wizard.
                                if ((this.lstColTask.Items.Count > 0))
                                {
                                    if ((this.lstColTask.CheckedItems.Count == 0))
                                    {
                                        this.trwReports.Select();
                                        MessageBox.Show("Select at least one field to proceed.", "Column Selection", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                                        this.stepValid = false;
                                    }
                                    else
                                    {
                                        // Joins the checked texts with commas and no spaces.
                                        // Checking "Title" then "Author" gives "Title" after the
                                        // first pass and "Title,Author" after the second. A
                                        // separator is added only once the string is non-empty, so
                                        // there is no leading comma.
                                        foreach (ListViewItem itemn in this.lstColTask.CheckedItems)
                                        {
                                            if ((selectedCustomFields != ""))
                                            {
                                                this.selectedCustomFields = (selectedCustomFields + ",");
                                            }
                                            this.selectedCustomFields = (this.selectedCustomFields + itemn.Text);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // SPOD1 and MODF1 take no field selection, and this branch only
                                // keeps the step passing.
                                this.stepValid = true;
                            }
                        }
                    }
                    else
                    {
                        // With three pages, the first removal leaves two and the second check then
                        // removes index 1 again, leaving one page. With two pages, only the second
                        // removal runs.
                        if ((this.tabControl1.TabPages.Count == 3))
                        {
                            this.tabControl1.TabPages.RemoveAt(1);
                        }
                        if ((this.tabControl1.TabPages.Count == 2))
                        {
                            this.tabControl1.TabPages.RemoveAt(1);
                        }
                    }
                }
                // Step 1 is the site connection step. It checks the typed inputs, connects and
                // loads the site's lists, then opens whichever picker the selected report needs
                // and adjusts the tab pages again.
                if ((tabIndex == 1))
                {
                    this.cmbScope.Visible = true;
                    this.lblReportScope.Visible = true;
                    // The list picker is shown only when the scope string in reportScopeKind is not one of
                    // the site-level scopes.
                    if ((((this.reportScopeKind != "siteonly") && (this.reportScopeKind != "site collection")) && (this.reportScopeKind != "site")))
                    {
                        this.lbxScope.Visible = true;
                        this.jeMoJ.Visible = true;
                    }
                    // The checks are chained with else-if, so only the first failing input is
                    // reported.
                    if ((this.txtURL.Text.Trim() == ""))
                    {
                        MessageBox.Show("Enter a valid site URL", "Task Wizard", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        this.stepValid = false;
                    }
                    else if (((this.drpAuthenticationType.SelectedIndex != 1) && (this.txtUsername.Text.Trim() == "")))
                    {
                        // When authentication index 1 is selected, an empty user name passes this
                        // check.
                        MessageBox.Show("Enter a valid user name", "Task Wizard", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        this.stepValid = false;
                    }
                    else if ((this.cbTenant.SelectedIndex <= 0))
                    {
                        // Index 0 of cbTenant counts as no tenant, so only index 1 and above pass.
                        MessageBox.Show("Select a valid tenant name", "Task Wizard", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        this.stepValid = false;
                    }
                    else
                    {
                        // The connection is made only after the three input checks pass. The
                        // context is kept in siteContext for use by later steps.
                        var context = await Common.GetClientContext(this.drpAuthenticationType.SelectedIndex, this.txtURL.Text.Trim(), this.txtUsername.Text.Trim(), this.txtPassword.Text.Trim(), 1);
                        this.siteContext = context;
                        this.lbxScope.Items.Clear();
                        // Hidden lists are left out of lbxScope. An exception while reading one
                        // list is logged, and the loop moves on to the next list.
                        foreach (List list in this.siteContext.Web.Lists)
                        {
                            try
                            {
                                if (!list.Hidden)
                                {
                                    this.lbxScope.Items.Add(list.Title);
                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog("mainwindow", "getclientcontext_loadlists", ex.Message);
                            }
                        }
                        // The first list is preselected and the cursor restored only on the
                        // successful connection path.
                        this.lbxScope.SelectedIndex = 0;
                        this.Cursor = Cursors.Default;
                    }
                    // VPNid is set here, and again after the refresh below, once SelectedNode has
                    // been checked for null.
                    this.VPNid.Text = this.trwReports.SelectedNode.Text;
                    // RefreshSelectedNode is async void and is not awaited, so the code below does
                    // not wait for ShowReportScopes to finish.
                    this.RefreshSelectedNode();
                    if ((this.trwReports.SelectedNode != null))
                    {
                        this.VPNid.Text = this.trwReports.SelectedNode.Text;
                        // User permission reports, and any name containing "ExtS", open the user
                        // selection and hide all scope controls, taking the scope name and list
                        // from ReportViewer's static fields instead. The match is ordinal and
                        // case-sensitive, so "ExternalSharing3" does not contain "ExtS" and falls
                        // through to the later branches.
                        if ((((this.trwReports.SelectedNode.Name == "usereffectiveperm") || (this.trwReports.SelectedNode.Name == "userbasicperm")) || this.trwReports.SelectedNode.Name.Contains("ExtS")))
                        {
                            this.btnSelectUsers_Click();
                            this.cmbScope.Visible = false;
                            this.lbxScope.Visible = false;
                            this.lblReportScope.Visible = false;
                            this.jeMoJ.Visible = false;
                            this.cmbScope.Text = SPOnlineReporter.UserControls.ReportViewer.reportScopeName;
                            this.lbxScope.Text = SPOnlineReporter.UserControls.ReportViewer.reportList;
                        }
                        else if ((((((this.trwReports.SelectedNode.Name == "SPOD1") || (this.trwReports.SelectedNode.Name == "MODF1")) || (this.trwReports.SelectedNode.Name == "SPSAP1")) || (this.trwReports.SelectedNode.Name == "SPODAP1")) || (this.trwReports.SelectedNode.Name == "SPOD3")))
                        {
                            // SPOD1 and MODF1 open the OneDrive picker with the permissions option
                            // shown; SPSAP1, SPODAP1 and SPOD3 open it without that option.
                            bool showUserPermissions = false;
                            if (((this.trwReports.SelectedNode.Name == "SPOD1") || (this.trwReports.SelectedNode.Name == "MODF1")))
                            {
                                showUserPermissions = true;
                            }
                            OneDriveUserSelection onedrive = new OneDriveUserSelection(this.isEditMode, showUserPermissions);
                            onedrive.Reports = 5;
                            Application.EnableVisualStyles();
                            // The dialog is given the stored credentials, the previous user
                            // selection and the file flag, so reopening it shows what was chosen
                            // before.
                            onedrive.UserName = Valuestore.UserName;
                            onedrive.Password = Valuestore.Password;
                            onedrive.SelectedUsercoll = TaskScheduler.OneDriveUserColl;
                            onedrive.IncludeOneDriveFiles = TaskScheduler.IncludeODFiles;
                            onedrive.ShowDialog();
                            // The picker's result is read from its static selectedUsers. An empty
                            // result fails the step and leaves OneDriveUserColl and IncludeODFiles
                            // as they were.
                            if ((OneDriveUserSelection.selectedUsers.Count > 0))
                            {
                                // The collection is rebuilt rather than merged, so users
                                // deselected in the dialog are dropped.
                                TaskScheduler.OneDriveUserColl = new Dictionary<string, string[]>();
                                foreach (OneDriveUserSelection.SelectedUsers user in OneDriveUserSelection.selectedUsers)
                                {
                                    // Only entries whose type is "user", compared after
                                    // lowercasing, are kept; all other types are skipped.
                                    if ((user.type.ToLower() == "user"))
                                    {
                                        try
                                        {
                                            // Entries are keyed by email. A second entry with the
                                            // same email makes Dictionary.Add throw, which the
                                            // empty catch ignores, so the first entry for an
                                            // address wins.
                                            TaskScheduler.OneDriveUserColl.Add(user.email, new string[] { user.name, user.distinguishedName, user.alias, user.identity });
                                        }
                                        catch
                                        {
                                        }
                                    }
                                }
                                TaskScheduler.IncludeODFiles = OneDriveUserSelection.IncludeODFiles;
                            }
                            else
                            {
                                this.stepValid = false;
                            }
                        }
                        else if (this.trwReports.SelectedNode.Name.Contains("ExternalSharing3"))
                        {
                            // The "Sites" picker starts from the current dicSiteSelection. Only a
                            // result equal to true counts as accepted; any other result is treated
                            // as a cancel.
                            SiteListDialogPicker picker = new SiteListDialogPicker("Sites", txtURL.Text.Trim(), this.dicSiteSelection);
                            picker.Owner = System.Windows.Application.Current.MainWindow;
                            var result = picker.ShowDialog();
                            if (result == true)
                            {
                                // Accepting replaces dicSiteSelection with a copy, so later
                                // changes to the picker's dictionary do not reach the stored
                                // selection.
                                this.dicSiteSelection = new Dictionary<string, string>(picker.dicUserSelection);
                            }
                            else
                            {
                                // On cancel, the picker's dictionary is reset to a copy of the
                                // previous selection and the step fails, so the stored selection
                                // is unchanged.
                                picker.dicUserSelection.Clear();
                                picker.dicUserSelection = new Dictionary<string, string>(this.dicSiteSelection);
                                this.stepValid = false;
                            }
                        }
                        else if (this.trwReports.SelectedNode.Name.Contains("ExternalSharing4"))
                        {
                            // This follows the same flow as the "Sites" branch but uses the
                            // "Lists" picker. Both branches read and write the same
                            // dicSiteSelection field.
                            SiteListDialogPicker picker = new SiteListDialogPicker("Lists", txtURL.Text.Trim(), this.dicSiteSelection);
                            picker.Owner = System.Windows.Application.Current.MainWindow;
                            var result = picker.ShowDialog();
                            if (result == true)
                            {
                                this.dicSiteSelection = new Dictionary<string, string>(picker.dicUserSelection);
                            }
                            else
                            {
                                picker.dicUserSelection.Clear();
                                picker.dicUserSelection = new Dictionary<string, string>(this.dicSiteSelection);
                                this.stepValid = false;
                            }
                        }
                        else if (this.trwReports.SelectedNode.Name.Contains("ExternalSharing5"))
                        {
                            // UserSitePicker also returns an option string, which is stored in
                            // strCheckSelection only when the dialog is accepted. On cancel, both
                            // stored values stay as they were.
                            UserSitePicker picker = new UserSitePicker(this.dicSiteSelection, this.strCheckSelection);
                            picker.Owner = System.Windows.Application.Current.MainWindow;
                            var result = picker.ShowDialog();
                            if (result == true)
                            {
                                this.dicSiteSelection = new Dictionary<string, string>(picker.dicUserChoices);
                                this.strCheckSelection = picker.strOption;
                            }
                            else
                            {
                                picker.dicUserChoices.Clear();
                                picker.dicUserChoices = new Dictionary<string, string>(this.dicSiteSelection);
                                this.stepValid = false;
                            }
                        }
                    }
                    // The page adjustment is repeated after the pickers, but here only sitePage is
                    // inserted when the count is not three.
                    if (((this.trwReports.SelectedNode.Tag.ToString() != "audit folder") && (this.trwReports.SelectedNode.Tag.ToString() != "audit site")))
                    {
                        if (((((((this.trwReports.SelectedNode.Name != "SPOD1") && (this.trwReports.SelectedNode.Name != "MODF1")) && (this.trwReports.SelectedNode.Name != "SPSAP1")) && (this.trwReports.SelectedNode.Name != "SPODAP1")) && (this.trwReports.SelectedNode.Name != "SPOD2")) && (this.trwReports.SelectedNode.Name != "SPOD3")) && (this.trwReports.SelectedNode.Name != "SPOD4"))
                        {
                            if ((this.tabControl1.TabPages.Count != 3))
                            {
                                this.tabControl1.TabPages.Insert(1, sitePage);
                            }
                        }
                        else if ((this.tabControl1.TabPages.Count == 3))
                        {
                            this.tabControl1.TabPages.RemoveAt(1);
                        }
                    }
                    else if ((this.tabControl1.TabPages.Count == 3))
                    {
                        this.tabControl1.TabPages.RemoveAt(1);
                    }
                }
                // Step 2 checks the scope choices only for reports that are not audit types, not
                // among the seven names, and whose names contain neither "ExtS" nor "SPOD". For
                // the other reports, this step only removes the site page.
                if ((tabIndex == 2))
                {
                    if (((this.trwReports.SelectedNode.Tag.ToString() != "audit folder") && (this.trwReports.SelectedNode.Tag.ToString() != "audit site")))
                    {
                        if (((((((((this.trwReports.SelectedNode.Name != "SPOD1") && (this.trwReports.SelectedNode.Name != "MODF1")) && (this.trwReports.SelectedNode.Name != "SPSAP1")) && (this.trwReports.SelectedNode.Name != "SPODAP1")) && (this.trwReports.SelectedNode.Name != "SPOD2")) && (this.trwReports.SelectedNode.Name != "SPOD3")) && (this.trwReports.SelectedNode.Name != "SPOD4")) && (this.trwReports.SelectedNode.Name.Contains("ExtS") == false)) && (this.trwReports.SelectedNode.Name.Contains("SPOD") == false))
                        {
                            // The two checks are independent. With no scope selected, and a
                            // visible list picker with no list selected, both messages appear and
                            // stepValid ends false.
                            if ((this.cmbScope.SelectedIndex < 0))
                            {
                                this.stepValid = false;
                                MessageBox.Show("Select a valid report scope to proceed", "Report Scope", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            }
                            // The list check applies only while lbxScope is visible, which step 1
                            // decides from reportScopeKind.
                            if (((this.lbxScope.Visible && (this.lbxScope.SelectedIndex < 0))))
                            {
                                this.stepValid = false;
                                MessageBox.Show("Select a valid list to proceed", "Select List", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            }
                            if ((this.tabControl1.TabPages.Count != 3))
                            {
                                this.tabControl1.TabPages.Insert(1, sitePage);
                            }
                        }
                        else if ((this.tabControl1.TabPages.Count == 3))
                        {
                            this.tabControl1.TabPages.RemoveAt(1);
                        }
                    }
                    else if ((this.tabControl1.TabPages.Count == 3))
                    {
                        this.tabControl1.TabPages.RemoveAt(1);
                    }
                }
                // Step 3 checks recipients only when the specified-users option for other reports
                // is checked; otherwise it always passes.
                if (((tabIndex == 3) && (this.rdbSpecifiedUsersOtherReports.Checked == true)))
                {
                    try
                    {
                        // In edit mode, the saved recipients are copied into the shared
                        // Valuestore.RecipientCollection, keyed by SMTP address, before the count
                        // is checked. An exception during the copy is logged but does not fail the
                        // step, and the items after it are not added.
                        if (((isEditMode == true) && (editReceientDetails.Count > 0)))
                        {
                            foreach (RecipientDetails item in editReceientDetails)
                            {
                                Valuestore.RecipientCollection.Add(item.smtpAddress, new string[] { item.displayName, item.distinguishedname, item.alias, item.identity });
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("sponlinereporter.taskscheduler", "fldsvalidation", ex.Message);
                    }
                    // AuditsiteAdministration4 and AuditsiteAdministration6 pass without
                    // recipients. Every other report needs a non-null, non-empty collection.
                    if ((((this.trwReports.SelectedNode.Name != "AuditsiteAdministration4") && (this.trwReports.SelectedNode.Name != "AuditsiteAdministration6")) && (((MailSuite.Support.Valuestore.RecipientCollection == null) || (MailSuite.Support.Valuestore.RecipientCollection.Count == 0)))))
                    {
                        MessageBox.Show("Select users to to view the events performed by them", "Scheduler", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        this.stepValid = false;
                    }
                }
                // Step 4 requires at least one checked file event. When specified users are
                // chosen, a non-empty recipient collection is checked first, and the else-if chain
                // shows only one message.
                if ((tabIndex == 4))
                {
                    if ((this.rdbSpecifiedUsersSpecificReports.Checked == true))
                    {
                        try
                        {
                            // This repeats the edit-mode copy from step 3, with the same logging
                            // on failure.
                            if (((isEditMode == true) && (editReceientDetails.Count > 0)))
                            {
                                foreach (RecipientDetails item in editReceientDetails)
                                {
                                    Valuestore.RecipientCollection.Add(item.smtpAddress, new string[] { item.displayName, item.distinguishedname, item.alias, item.identity });
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("sponlinereporter.taskscheduler", "fldsvalidation", ex.Message);
                        }
                        if (((MailSuite.Support.Valuestore.RecipientCollection == null) || (MailSuite.Support.Valuestore.RecipientCollection.Count == 0)))
                        {
                            MessageBox.Show("Select users to to view the events performed by them", "Scheduler", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            this.stepValid = false;
                        }
                        else if ((this.lstFileEvents.CheckedItems.Count <= 0))
                        {
                            MessageBox.Show("Select atleast one event to proceed", "Scheduler", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            this.stepValid = false;
                        }
                    }
                    else if ((this.lstFileEvents.CheckedItems.Count <= 0))
                    {
                        MessageBox.Show("Select atleast one event to proceed", "Scheduler", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        this.stepValid = false;
                    }
                }
                // Step 5 passes only when at least one site event is checked.
                if (((tabIndex == 5) && (this.lstSiteEvents.CheckedItems.Count <= 0)))
                {
                    MessageBox.Show("Select atleast one event to proceed", "Scheduler", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    this.stepValid = false;
                }
                if ((tabIndex == 6))
                {
                    // CheckSaveSettings() replaces stepValid, so its result alone decides whether step 6 passes.
                    this.stepValid = this.CheckSaveSettings();
                }
                // Navigation runs inside the try, so an exception thrown by NavigateForward is
                // logged and also turns the result false.
                if (this.stepValid)
                {
                    this.NavigateForward(tabIndex);
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, with no stack trace.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("sponlinereporter.taskscheduler", "fldsvalidation", ex.Message);
                this.stepValid = false;
            }
            return this.stepValid;
        }

        /// <summary>
        /// Holds a cookie set to send with SharePoint client requests. OnExecutingWebRequest takes
        /// the WebRequestEventArgs of the client context's request event.
        /// </summary>
        private sealed class CookieRequestHandler
        {
            /// <summary>
            /// This must be assigned before any request runs, because the handler enumerates it
            /// without a null check and a null value throws when enumerated.
            /// </summary>
            public CookieCollection coll;
            public CookieRequestHandler()
            {
            }

            internal void OnExecutingWebRequest(object sender, WebRequestEventArgs e)
            {
                // A new container is created for every request, so cookies returned by one
                // response are not sent on the next; only the cookies in coll are.
                e.WebRequestExecutor.WebRequest.CookieContainer = new CookieContainer();
                // The proxy is given the current user's default network credentials on every
                // request.
                e.WebRequestExecutor.WebRequest.Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                foreach (Cookie cookie in coll)
                {
                    e.WebRequestExecutor.WebRequest.CookieContainer.Add(cookie);
                }
            }
        }

        /// <summary>
        /// Because this method is async void, an exception from ShowReportScopes is raised on the
        /// synchronization context and never reaches the caller's try block.
        /// </summary>
        private async void RefreshSelectedNode()
        {
            await this.ShowReportScopes();
        }
    }
}

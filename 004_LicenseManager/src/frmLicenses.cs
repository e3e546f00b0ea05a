/*
 * A wizard form for changing license assignments across organizations. OnFormLoad creates the
 * shared organizations, allUsers and stringLookup collections, sets the buttons for the current
 * page and starts a "GetGroups" process through a status updater. Pressing Next calls ValidateStep
 * for the current page. On page 0 it gathers the selected users and rebuilds the license tree and
 * grid through LoadUsersWizard. On page 1 it asks for confirmation and then calls PerformActions.
 * Each grid row's Tag records which user and account it belongs to, and that Tag is the link
 * between the grid and whatever reads the choices back.
 */
using MailSuite.Support;
using System.Linq;
using System.Windows.Forms;
using Pelvera.Office.Application.Logging;
using Pelvera.Office.Application.UI;

namespace LicenseManager
{
    public partial class frmLicenses : System.Windows.Forms.Form
    {
        public frmLicenses.UpdateCallback ProcssUpdater;

        /// <summary>
        /// Created in OnFormLoad, where OnProcessStart is attached to it before the "GetGroups"
        /// process is started.
        /// </summary>
        private Pelvera.Office.Application.UI.ProcessStatusUpdater statusUpdater;

        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.Panel wizardHeaderPanel;

        private System.Windows.Forms.Panel wizardFooterPanel;

        private System.Windows.Forms.WizardPages mainWizard;

        private System.Windows.Forms.TabPage introPage;

        private System.Windows.Forms.Panel introPanel;

        private System.Windows.Forms.Panel introButtonPanel;

        private System.Windows.Forms.Button FinishButton;

        private System.Windows.Forms.Button nextButton;

        private System.Windows.Forms.Button cancelButton;

        private System.Windows.Forms.PictureBox logoPicture;

        private System.Windows.Forms.Label descriptionLabel;

        private System.Windows.Forms.Label descriptionLabel2;

        private System.Windows.Forms.Button helpButton;

        private System.Windows.Forms.Button actionButton;

        private System.Windows.Forms.Label statusLabel;

        private System.Windows.Forms.Label footerLabel;

        private System.Windows.Forms.TabPage licensePage;

        private System.Windows.Forms.WizardPages subWizard;

        private System.Windows.Forms.TabPage licensesTab;

        private System.Windows.Forms.Panel selectionPanel;

        private System.Windows.Forms.Panel selectionHeaderPanel;

        private System.Windows.Forms.Label selectionLabel;

        private System.Windows.Forms.Panel radioPanel;

        private System.Windows.Forms.RadioButton UserListRadio;

        private System.Windows.Forms.RadioButton assignSelectedOption;

        private System.Windows.Forms.Panel gridPanel;

        private System.Windows.Forms.TabPage usersPage;

        private System.Windows.Forms.Panel usersHeaderPanel;

        private System.Windows.Forms.Panel usersPanel;

        private System.Windows.Forms.Label usersLabel;

        private System.Windows.Forms.DataGridViewCheckBoxColumn checkColumn;

        private System.Windows.Forms.DataGridViewCheckBoxColumn serviceColumn;

        private System.Windows.Forms.DataGridView licenseGrid;

        private System.Windows.Forms.Panel treePanel;

        private System.Windows.Forms.TreeView LicenseTree;

        private System.Windows.Forms.Panel summaryPanel;

        private System.Windows.Forms.Label summaryLabel;

        private System.Windows.Forms.RadioButton RemoveRadio;

        private System.Windows.Forms.RadioButton filterSelectedOption;

        private System.Windows.Forms.RadioButton AddRadio;

        private System.Windows.Forms.ComboBox domainComboBox;

        private System.Windows.Forms.Label domainLabel;

        private System.Windows.Forms.Panel domainPanel;

        private System.Windows.Forms.Panel actionPanel;

        private System.Windows.Forms.TabPage confirmPage;

        private System.Windows.Forms.Panel confirmHeaderPanel;

        private System.Windows.Forms.Panel confirmPanel;

        private System.Windows.Forms.ListView assignedUsersList;

        private System.Windows.Forms.ColumnHeader assignedUserHeader;

        private System.Windows.Forms.Label progressLabel;

        private System.Windows.Forms.ProgressBar progressBar;

        private System.Windows.Forms.ImageList imageList;

        private System.ComponentModel.BackgroundWorker ApplyWorker;

        private System.Windows.Forms.ListView availableUsersList;

        private System.Windows.Forms.ListView selectedUsersList;

        private System.Windows.Forms.ColumnHeader selectedUserHeader;

        private System.Windows.Forms.ColumnHeader availableUserHeader;

        private System.Windows.Forms.ColumnHeader licenseHeader;

        private System.Windows.Forms.ColumnHeader typeHeader;

        private System.Windows.Forms.ComboBox LocationBox;

        private System.Windows.Forms.CheckBox selectAllCheck;

        private System.Windows.Forms.Label hintLabel;

        private System.Windows.Forms.Button exportButton;

        private System.Windows.Forms.Button refreshAccountsButton;

        /// <summary>
        /// Source name passed to the error log by most handlers in this class; OnFormLoad passes
        /// its own literal instead.
        /// </summary>
        private string logSource = "frmLicenses";

        private static string LocationSet { get; set; }

        public frmLicenses()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Errors are only logged, so a failure part-way through leaves the form open with whatever
        /// state was set before the exception.
        /// </summary>
        private void OnFormLoad(object sender, System.EventArgs e)
        {
            try
            {
                // If CheckEval returns false, the form is closed.
                if (!CheckEval(false, "Office 365 Manager", "6.2"))
                {
                    Close();
                }
                // The collections are created before the process below starts, so code that fills
                // or reads them later finds empty lists rather than null.
                organizations = new System.Collections.Generic.List<frmLicenses.OrganizationInformation>();
                allUsers = new System.Collections.Generic.List<frmLicenses.UsersInformation>();
                stringLookup = new System.Collections.Generic.Dictionary<string, string>();
                nextButton.Text = "Next";
                // Sets the buttons by page position: on the last page Next is off and Finish is
                // on; on the first page Finish is off; on any middle page both are on. OnNextClick
                // and OnBackClick repeat this three-way check after moving.
                if (mainWizard.SelectedIndex == mainWizard.TabCount - 1)
                {
                    nextButton.Enabled = false;
                    FinishButton.Enabled = true;
                }
                else if (mainWizard.SelectedIndex == 0)
                {
                    FinishButton.Enabled = false;
                }
                else
                {
                    FinishButton.Enabled = true;
                    nextButton.Enabled = true;
                }
                // The inner wizard always starts on its first page, whatever page it was left on
                // in the designer.
                subWizard.SelectedIndex = 0;
                statusUpdater = new Pelvera.Office.Application.UI.ProcessStatusUpdater(false);
                // The handler is attached before StartProcess so the start event is not raised
                // before anything listens for it.
                statusUpdater.ProcessStart += new Pelvera.Office.Application.UI.ProcessStatusDialog.ProcessStartEventHandler(OnProcessStart);
                statusUpdater.StartProcess(null, "GetGroups", null);
            }
            catch (System.Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("frmlicenses", "frmLicenses_Load", ex.Message);
            }
        }

        /// <summary>
        /// The page moves only when ValidateStep accepts the current one. The button states and
        /// step text are then recomputed for whichever page is now showing, whether or not it
        /// changed.
        /// </summary>
        private void OnNextClick(object sender, System.EventArgs e)
        {
            // A wait cursor covers ValidateStep, which can rebuild the whole grid or apply changes
            // before returning. It is reset at the end.
            Cursor = System.Windows.Forms.Cursors.WaitCursor;
            if (ValidateStep(mainWizard.SelectedIndex))
            {
                mainWizard.SelectedIndex++;
            }
            // Reaching the last page turns off both Next and Finish, unlike OnFormLoad and
            // OnBackClick, which turn Finish on there.
            if (mainWizard.SelectedIndex == mainWizard.TabCount - 1)
            {
                nextButton.Enabled = false;
                FinishButton.Enabled = false;
            }
            else if (mainWizard.SelectedIndex == 0)
            {
                FinishButton.Enabled = false;
            }
            else
            {
                FinishButton.Enabled = true;
                nextButton.Enabled = true;
            }
            SetStepText(mainWizard.SelectedIndex);
            Cursor = System.Windows.Forms.Cursors.Default;
        }

        /// <summary>
        /// Returns whether the wizard may leave page step. Page 0 requires a user selection and
        /// builds the assignment grid. Page 1 asks for confirmation and applies the changes. Other
        /// pages pass. result starts true and only the refusals below set it false.
        /// </summary>
        private bool ValidateStep(int step)
        {
            bool result = true;
            try
            {
                // The button text is reset first, and each branch sets it back to "Finish" where
                // the next page needs it.
                nextButton.Text = "Next";
                switch (step)
                {
                    case 0:
                        // With an empty selection a warning is shown and the wizard stays on page
                        // 0.
                        if (selectedUsersList.Items.Count == 0)
                        {
                            System.Windows.Forms.MessageBox.Show("Select atleast one user to proceed", "User Selection", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                            result = false;
                        }
                        else
                        {
                            // Only the item texts are passed on, and LoadUsersWizard matches them
                            // against each user's DisplayName.
                            System.Collections.Generic.List<string> selectedNames = new System.Collections.Generic.List<string>();
                            foreach (System.Windows.Forms.ListViewItem listViewItem in selectedUsersList.Items)
                            {
                                selectedNames.Add(listViewItem.Text);
                            }
                            // The grid and tree are rebuilt from scratch on every pass through
                            // page 0, so going back and changing the selection replaces the
                            // earlier rows.
                            LoadUsersWizard(organizations, allUsers, selectedNames);
                            nextButton.Text = "Finish";
                        }
                        break;
                    case 1:
                        string text = string.Empty;
                        // A non-zero MgrUserAccountLimit adds a note to the question about how
                        // many users will be changed. A limit of 0 gives the plain question.
                        if (Valuestore.MgrUserAccountLimit != 0)
                        {
                            if (Valuestore.MgrUserAccountLimit != 0)
                            {
                                if (Valuestore.gFennodexEvalType == Valuestore.FENNODEXEvalType.Trial)
                                {
                                    // For example, a limit of 5 during a trial gives "…only for
                                    // the first 5 selected users during the evaluation period…".
                                    // Other license types use gstrLicenseType in place of
                                    // "evaluation".
                                    text = string.Format("The license assignments will be modified only for the first {0} selected users during the evaluation period. Are you sure you want to perform the selected license changes?", Valuestore.MgrUserAccountLimit);
                                }
                                else
                                {
                                    text = string.Format("The license assignments will be modified only for the first {0} selected users during the {1} period. Are you sure you want to perform the selected license changes?", Valuestore.MgrUserAccountLimit, Valuestore.gstrLicenseType);
                                }
                            }
                            else
                            {
                                text = "Are you sure you want to perform the selected license changes?";
                            }
                        }
                        else
                        {
                            text = "Are you sure you want to perform the selected license changes?";
                        }
                        // Yes applies the changes at once through PerformActions and lets the
                        // wizard advance. No keeps the wizard on this page with the button still
                        // reading "Finish".
                        if (System.Windows.Forms.MessageBox.Show(text, "Assign License", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
                        {
                            result = true;
                            PerformActions();
                        }
                        else
                        {
                            nextButton.Text = "Finish";
                            result = false;
                        }
                        break;
                }
            }
            catch (System.Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "fldsvalidation", ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Refills the available-users list from userList and clears the selected list, so any
        /// earlier selection is dropped.
        /// </summary>
        private void LoadAvailableUsers(System.Collections.Generic.List<frmLicenses.OrganizationInformation> orgList, System.Collections.Generic.List<frmLicenses.UsersInformation> userList)
        {
            try
            {
                availableUsersList.Items.Clear();
                selectedUsersList.Items.Clear();
                using (System.Collections.Generic.List<frmLicenses.UsersInformation>.Enumerator userEnumerator = userList.GetEnumerator())
                {
                    while (userEnumerator.MoveNext())
                    {
                        frmLicenses.ListItemUserFilter userFilter = new frmLicenses.ListItemUserFilter();
                        userFilter.userInfo = userEnumerator.Current;
                        // A user is added only when ListItemUserFilter.MatchesUserName accepts no
                        // item already in the list. Users that it judges equal therefore appear
                        // once.
                        if (System.Linq.Enumerable.ToList<System.Windows.Forms.ListViewItem>(System.Linq.Enumerable.Where<System.Windows.Forms.ListViewItem>(System.Linq.Enumerable.Cast<System.Windows.Forms.ListViewItem>(availableUsersList.Items), new System.Func<System.Windows.Forms.ListViewItem, bool>(userFilter.MatchesUserName))).Count == 0)
                        {
                            // Null fields show as empty text. The user principal name is the item
                            // key (the licence assignment finds the user by it) and the usage
                            // location goes into the second column.
                            string userPrincipalName = (userFilter.userInfo.UserPrincipalName == null) ? string.Empty : userFilter.userInfo.UserPrincipalName;
                            string displayName = (userFilter.userInfo.DisplayName == null) ? string.Empty : userFilter.userInfo.DisplayName.ToString();
                            string usageLocation = (userFilter.userInfo.UsageLocation == null) ? string.Empty : userFilter.userInfo.UsageLocation.ToString();
                            availableUsersList.Items.Add(displayName, userPrincipalName).SubItems.Add(usageLocation);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "LoadAvailableUsers", ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds the license tree and the per-user grid. In the tree, each organization is a
        /// node and its services are child nodes. In the grid, each selected user gets one parent
        /// row per organization, followed by a child row for each of that organization's assignable
        /// services. Column 2 holds a checkbox with a label and shows the current assignment.
        /// </summary>
        private void LoadUsersWizard(System.Collections.Generic.List<frmLicenses.OrganizationInformation> orgList, System.Collections.Generic.List<frmLicenses.UsersInformation> userList, System.Collections.Generic.List<string> selectedNames)
        {
            try
            {
                // Both controls are cleared first, so repeated calls never duplicate rows, columns
                // or nodes.
                LicenseTree.Nodes.Clear();
                licenseGrid.Columns.Clear();
                // Column 0 shows the user's display name. It is filled only on the user's first
                // parent row, and later rows leave it blank.
                System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
                dataGridViewTextBoxColumn.ReadOnly = true;
                dataGridViewTextBoxColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;
                dataGridViewTextBoxColumn.HeaderText = "User name";
                dataGridViewTextBoxColumn.Resizable = System.Windows.Forms.DataGridViewTriState.True;
                licenseGrid.Columns.Add(dataGridViewTextBoxColumn);
                // Column 1 is a fixed, unsortable 15-pixel blank column that spaces the name from
                // the license checkbox.
                System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
                dataGridViewTextBoxColumn2.ReadOnly = true;
                dataGridViewTextBoxColumn2.Resizable = System.Windows.Forms.DataGridViewTriState.False;
                dataGridViewTextBoxColumn2.Width = 15;
                dataGridViewTextBoxColumn2.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
                dataGridViewTextBoxColumn2.HeaderText = "";
                licenseGrid.Columns.Add(dataGridViewTextBoxColumn2);
                // Column 2 uses the MyDGVCheckBoxColumn type, so each cell can carry a Label as
                // well as its checked value. Code below casts Cells[2] to MyDGVCheckBoxCell on
                // that basis.
                frmLicenses.MyDGVCheckBoxColumn myDGVCheckBoxColumn = new frmLicenses.MyDGVCheckBoxColumn();
                myDGVCheckBoxColumn.Resizable = System.Windows.Forms.DataGridViewTriState.True;
                myDGVCheckBoxColumn.Label = "License type";
                myDGVCheckBoxColumn.HeaderText = "License type";
                myDGVCheckBoxColumn.DefaultCellStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
                myDGVCheckBoxColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
                licenseGrid.Columns.Add(myDGVCheckBoxColumn);
                int rowIndex = 0;
                foreach (frmLicenses.OrganizationInformation organizationInformation in orgList)
                {
                    // Organization nodes are keyed only by display text, which is the AccountId.
                    System.Windows.Forms.TreeNode treeNode = LicenseTree.Nodes.Add(organizationInformation.AccountId);
                    if (organizationInformation.ServiceInformation.Count > 0)
                    {
                        foreach (frmLicenses.ServiceDetails serviceDetails in organizationInformation.ServiceInformation)
                        {
                            // Only services with status "success" (case-insensitive) appear in the
                            // tree, and tenant- and company-level targets are left out. A null
                            // ServiceStatus or TargetClass throws here, and the outer handler then
                            // ends the whole load, including ExpandAll.
                            if (serviceDetails.ServiceStatus.ToLower() == "success" && serviceDetails.TargetClass.ToLower() != "tenant" && serviceDetails.TargetClass.ToLower() != "company")
                            {
                                treeNode.Nodes.Add(serviceDetails.ServiceName);
                            }
                        }
                    }
                }
                // The tree loop does not use rowIndex; it is reset here before the grid rows are
                // counted.
                rowIndex = 0;
                // Rows are cleared again here, after the column rebuild, together with the
                // confirmation list that mirrors the grid's users.
                licenseGrid.Rows.Clear();
                assignedUsersList.Items.Clear();
                using (System.Collections.Generic.List<frmLicenses.UsersInformation>.Enumerator userEnumerator = userList.GetEnumerator())
                {
                    while (userEnumerator.MoveNext())
                    {
                        frmLicenses.ParentRowFilter rowFilter = new frmLicenses.ParentRowFilter();
                        rowFilter.userInfo = userEnumerator.Current;
                        try
                        {
                            // A user is placed in the grid only if their DisplayName is among the
                            // selected names and ParentRowFilter.MatchesParentRow accepts no
                            // existing row, so each user is added once.
                            if (System.Linq.Enumerable.Contains<object>(selectedNames, rowFilter.userInfo.DisplayName) && System.Linq.Enumerable.ToList<System.Windows.Forms.DataGridViewRow>(System.Linq.Enumerable.Where<System.Windows.Forms.DataGridViewRow>(System.Linq.Enumerable.Cast<System.Windows.Forms.DataGridViewRow>(licenseGrid.Rows), new System.Func<System.Windows.Forms.DataGridViewRow, bool>(rowFilter.MatchesParentRow))).Count == 0)
                            {
                                // This row becomes the user's first parent row. rowIndex still
                                // points at it because rowIndex always equals the row count before
                                // this Add.
                                licenseGrid.Rows.Add();
                                // The confirmation list gets the display name with image index 1
                                // from its image list.
                                assignedUsersList.Items.Add(rowFilter.userInfo.DisplayName.ToString(), 1);
                                // Throws if UserPrincipalName is null; the user-level catch then
                                // skips this user, but the row already added above stays in the grid.
                                string userPrincipalName = rowFilter.userInfo.UserPrincipalName.ToString();
                                licenseGrid.Rows[rowIndex].Cells[0].Value = rowFilter.userInfo.DisplayName;
                                licenseGrid.Rows[rowIndex].DefaultCellStyle.BackColor = System.Drawing.Color.Gainsboro;
                                // Worked example: a user in organizations A (3 eligible services)
                                // and B (2). Row 0 is A's parent, rows 1–3 are A's services, row 4
                                // is B's parent (added because rowIndex 4 equals Count 4), and
                                // rows 5–6 are B's services. The next user then starts at row 7.
                                using (System.Collections.Generic.List<frmLicenses.OrganizationInformation>.Enumerator orgEnumerator = orgList.GetEnumerator())
                                {
                                    while (orgEnumerator.MoveNext())
                                    {
                                        frmLicenses.OrgEntry orgEntry = new frmLicenses.OrgEntry();
                                        orgEntry.orgInfo = orgEnumerator.Current;
                                        try
                                        {
                                            // rowIndex is the next grid row to fill. For the first
                                            // subscription of a user the row added above is
                                            // reused, so rowIndex equals Rows.Count only for the second
                                            // and later subscriptions, which need a new parent
                                            // row.
                                            if (rowIndex == licenseGrid.Rows.Count)
                                            {
                                                licenseGrid.Rows.Add();
                                                licenseGrid.Rows[rowIndex].DefaultCellStyle.BackColor = System.Drawing.Color.Gainsboro;
                                                // Tags have the form "parent|upn|accountId" or
                                                // "child|upn|accountId"; code that reads the
                                                // grid back depends on this three-part,
                                                // pipe-separated layout.
                                                licenseGrid.Rows[rowIndex].Tag = "parent|" + userPrincipalName + "|" + orgEntry.orgInfo.AccountId;
                                            }
                                            else
                                            {
                                                licenseGrid.Rows[rowIndex].Tag = "parent|" + userPrincipalName + "|" + orgEntry.orgInfo.AccountId;
                                            }
                                            (licenseGrid.Rows[rowIndex].Cells[2] as frmLicenses.MyDGVCheckBoxCell).Label = orgEntry.orgInfo.AccountId;
                                            // The parent box is checked when the number of the
                                            // user's services that pass IsServiceAvailable equals
                                            // the number of the organization's services that pass
                                            // IsServiceActive. The delegates are cached in
                                            // DelegateCache after their first use.
                                            if (System.Linq.Enumerable.ToList<frmLicenses.ServiceDetails>(System.Linq.Enumerable.Where<frmLicenses.ServiceDetails>(System.Linq.Enumerable.Cast<frmLicenses.ServiceDetails>(rowFilter.userInfo.ServiceInformation), frmLicenses.DelegateCache.ServiceAvailableFilter ?? (frmLicenses.DelegateCache.ServiceAvailableFilter = new System.Func<frmLicenses.ServiceDetails, bool>(frmLicenses.DelegateCache.DefaultInstance.IsServiceAvailable)))).Count == System.Linq.Enumerable.ToList<frmLicenses.ServiceDetails>(System.Linq.Enumerable.Where<frmLicenses.ServiceDetails>(System.Linq.Enumerable.Cast<frmLicenses.ServiceDetails>(orgEntry.orgInfo.ServiceInformation), frmLicenses.DelegateCache.ServiceActiveFilter ?? (frmLicenses.DelegateCache.ServiceActiveFilter = new System.Func<frmLicenses.ServiceDetails, bool>(frmLicenses.DelegateCache.DefaultInstance.IsServiceActive)))).Count)
                                            {
                                                licenseGrid.Rows[rowIndex].Cells[2].Value = true;
                                            }
                                            else
                                            {
                                                licenseGrid.Rows[rowIndex].Cells[2].Value = false;
                                            }
                                            // rowIndex moves past the parent row before the child
                                            // rows are added after it.
                                            rowIndex++;
                                            // A user with no services gets parent rows only. An
                                            // organization whose services are all skipped also
                                            // leaves its parent row with no children.
                                            if (rowFilter.userInfo.ServiceInformation.Count > 0)
                                            {
                                                using (System.Collections.Generic.List<frmLicenses.ServiceDetails>.Enumerator serviceEnumerator = orgEntry.orgInfo.ServiceInformation.GetEnumerator())
                                                {
                                                    while (serviceEnumerator.MoveNext())
                                                    {
                                                        frmLicenses.ServiceEntry serviceEntry = new frmLicenses.ServiceEntry();
                                                        serviceEntry.OrgHolder = orgEntry;
                                                        serviceEntry.detail = serviceEnumerator.Current;
                                                        try
                                                        {
                                                            // Services that are pending input or activation are
                                                            // skipped, as are tenant- and company-level ones, so
                                                            // the grid shows only assignable services that are
                                                            // not pending.
                                                            if (serviceEntry.detail.ServiceStatus.ToLower() != "pendinginput" && serviceEntry.detail.ServiceStatus.ToLower() != "pendingactivation" && serviceEntry.detail.TargetClass.ToLower() != "tenant" && serviceEntry.detail.TargetClass.ToLower() != "company")
                                                            {
                                                                licenseGrid.Rows.Add();
                                                                licenseGrid.Rows[rowIndex].Cells[0].Value = "";
                                                                (licenseGrid.Rows[rowIndex].Cells[2] as frmLicenses.MyDGVCheckBoxCell).Label = "             " + serviceEntry.detail.ServiceName;
                                                                // A child box is checked only when
                                                                // ServiceEntry.MatchesService finds the service
                                                                // among the user's own services and the first match
                                                                // has status "success". Not found, or any other
                                                                // status, leaves it unchecked.
                                                                if (System.Linq.Enumerable.ToList<frmLicenses.ServiceDetails>(System.Linq.Enumerable.Where<frmLicenses.ServiceDetails>(System.Linq.Enumerable.Cast<frmLicenses.ServiceDetails>(rowFilter.userInfo.ServiceInformation), new System.Func<frmLicenses.ServiceDetails, bool>(serviceEntry.MatchesService))).Count > 0)
                                                                {
                                                                    if (System.Linq.Enumerable.ToList<frmLicenses.ServiceDetails>(System.Linq.Enumerable.Where<frmLicenses.ServiceDetails>(System.Linq.Enumerable.Cast<frmLicenses.ServiceDetails>(rowFilter.userInfo.ServiceInformation), new System.Func<frmLicenses.ServiceDetails, bool>(serviceEntry.MatchesService)))[0].ServiceStatus.ToLower() == "success")
                                                                    {
                                                                        licenseGrid.Rows[rowIndex].Cells[2].Value = true;
                                                                    }
                                                                    else
                                                                    {
                                                                        licenseGrid.Rows[rowIndex].Cells[2].Value = false;
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    licenseGrid.Rows[rowIndex].Cells[2].Value = false;
                                                                }
                                                                licenseGrid.Rows[rowIndex].Tag = "child|" + userPrincipalName + "|" + serviceEntry.OrgHolder.orgInfo.AccountId;
                                                                // rowIndex advances only when a child row is added, so
                                                                // skipped services leave no gaps and row indexes
                                                                // stay in step with Rows.Count.
                                                                rowIndex++;
                                                            }
                                                        }
                                                        catch (System.Exception ex)
                                                        {
                                                            // A failing service is skipped. If it failed after
                                                            // its row was added, that row stays, and since
                                                            // rowIndex did not advance, the next service writes
                                                            // over that row's cells.
                                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "loaduserswizard", ex.Message);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        catch (System.Exception ex2)
                                        {
                                            // A failure here abandons the rest of this
                                            // organization for the user, and the loop moves on to
                                            // the next organization.
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "loaduserswizard", ex2.Message);
                                        }
                                    }
                                }
                            }
                        }
                        catch (System.Exception ex3)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "loaduserswizard", ex3.Message);
                        }
                    }
                }
                // The tree is expanded only after all users are processed, so every organization's
                // services are visible at once.
                LicenseTree.ExpandAll();
            }
            catch (System.Exception ex4)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "loaduserswizard", ex4.Message);
            }
        }

        /// <summary>
        /// Steps back one page. Landing on page 2 labels the button "Finish". The button states are
        /// then set with the same three-way check as OnFormLoad, so Finish is on again on the last
        /// page.
        /// </summary>
        private void OnBackClick(object sender, System.EventArgs e)
        {
            nextButton.Text = "Next";
            mainWizard.SelectedIndex--;
            // For example, going back from page 3 to page 2 shows "Finish" on the Next button.
            // Every other page shows "Next".
            if (mainWizard.SelectedIndex == 2)
            {
                nextButton.Text = "Finish";
            }
            if (mainWizard.SelectedIndex == mainWizard.TabCount - 1)
            {
                nextButton.Enabled = false;
                FinishButton.Enabled = true;
            }
            else if (mainWizard.SelectedIndex == 0)
            {
                FinishButton.Enabled = false;
            }
            else
            {
                FinishButton.Enabled = true;
                nextButton.Enabled = true;
            }
            SetStepText(mainWizard.SelectedIndex);
        }
    }
}

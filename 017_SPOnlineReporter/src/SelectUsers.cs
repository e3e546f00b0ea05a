/*
 * Lets the user pick which users and groups, which kind of securable object (sites, lists or list
 * items) and which report scope a permissions report covers, and publishes that choice through
 * static fields on UserControls.ReportViewer. The constructor fills both checklists with a leading
 * "Select All" entry followed by the passed titles. Load then fills the scope and list combos and,
 * in edit mode, calls loadusers to re-check the earlier choice read from TaskScheduler. The
 * ItemCheck handlers keep each "Select All" entry in step with the rest of its list, while
 * FilltheCombo and ScopeCombo_SelectedChanged swap the scope choices and show or hide the list
 * picker. btnOK_Click writes the result and keeps the dialog open when nothing is selected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Microsoft.SharePoint.Client;

using Pelvera.Office.Application.Logging;

namespace SPOnlineReporter
{
    public partial class SelectUsers : Form
    {
        #region Class Private Members
        /// <summary>
        /// Scope entries shown when the form loads; SelectUsers_Load casts every element to string,
        /// so it must hold only strings.
        /// </summary>
        private System.Collections.IEnumerable ExistingListSites;
        /// <summary>
        /// Client context whose Web.Lists supplies the titles for the list picker on load.
        /// </summary>
        private ClientContext currentContext = null;
        /// <summary>
        /// When true, SelectUsers_Load calls loadusers to restore the selection held in
        /// TaskScheduler.
        /// </summary>
        private bool isEditMode = false; 

        //Keep track of users as we add and remove
        private List<int> usersInDataGrid = new List<int>();
        private List<int> usersInDataGrid2 = new List<int>();
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor, create new screen object
        /// </summary>
        /// <param name="userColl"></param>
        /// <param name="grupColl"></param>
        /// <param name="itemSource"></param>
        /// <param name="context"></param>
        /// <param name="isEditMode"></param>
        public SelectUsers(List<MainWindow.UserCollectionClass> userColl, List<MainWindow.GroupCollectionClass> grupColl, System.Collections.IEnumerable itemSource, ClientContext context, bool isEditMode)
        {
            // Any exception here is only logged, so the form can still open with partly filled
            // checklists.
            try
            {
                InitializeComponent();

                //Persist args
                this.ExistingListSites = itemSource;
                this.currentContext = context;
                this.isEditMode = isEditMode;

                Application.EnableVisualStyles();

                // The designer already checks rdbSites, so this assignment raises no
                // CheckedChanged and FilltheCombo does not run here; ScopeCombo is first filled in
                // SelectUsers_Load.
                rdbSites.Checked = true;

                dgUsers.Items.Clear();
                dgGroups.Items.Clear();

                // Index 0 of each checklist is always the "Select All" entry; both ItemCheck
                // handlers, loadusers and btnOK_Click depend on that position.
                dgUsers.Items.Add("Select All");
                dgGroups.Items.Add("Select All");

                foreach (MainWindow.UserCollectionClass item in userColl)
                {
                    // Only titles are stored, as plain strings, so matching in loadusers and the
                    // values written by btnOK_Click go by title; with duplicate titles IndexOf
                    // finds only the first.
                    dgUsers.Items.Add(item.UserTitle);
                }

                foreach (MainWindow.GroupCollectionClass groupItem in grupColl)
                {
                    dgGroups.Items.Add(groupItem.GroupTitle);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("selectusers", "selectusers()", ex.Message);
            }
        } 
        #endregion

        #region Private Methods
        /// <summary>
        /// Load user details
        /// </summary>
        private void loadusers()
        {
            try
            {
                // Radio buttons in one panel exclude each other, so when several options are
                // stored the last one wins, and any value other than sites or lists selects List
                // Items. Each change raises CheckedChanged, which rebuilds ScopeCombo through
                // FilltheCombo, so this loop must run before the scope text is restored below.
                foreach (string _userOption in TaskScheduler.selectedUserOptions)
                {
                    if (_userOption.ToLower() == "sites")
                    {
                        rdbSites.Checked = true;
                    }
                    else if (_userOption.ToLower() == "lists")
                    {
                        rdbLists.Checked = true;
                    }
                    else
                    {
                        rdbListItems.Checked = true;
                    }
                }

                //Added for scope selection in version 3.3
                ScopeCombo.Text = TaskScheduler.xmlDetails.ReportScope;
                // ListCombo is a drop-down list, so the saved list name can only match a title
                // SelectUsers_Load has already added.
                ListCombo.Text = TaskScheduler.xmlDetails.ScopeList;

                // Stored names carry no user or group tag, so a name is checked in whichever
                // checklist contains it, possibly both. Each SetItemChecked raises the ItemCheck
                // handler, which may already tick Select All.
                foreach (string _item in TaskScheduler.selectedUsers)
                {
                    try
                    {
                        if (dgUsers.Items.Contains(_item))
                        {
                            int i = dgUsers.Items.IndexOf(_item);
                            dgUsers.SetItemChecked(i, true);
                        }

                        if (dgGroups.Items.Contains(_item))
                        {
                            int i1 = dgGroups.Items.IndexOf(_item);
                            dgGroups.SetItemChecked(i1, true);
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("selectusers", "loadusers", ex.Message); 
                    }
                }

                // Ticks Select All when every real entry is checked: three users give four items,
                // and with all three restored 4 - 1 equals 3. With no entries besides Select All,
                // 0 equals 0 and it is ticked too. The handler is attached here, so it also runs
                // its check-all loop over entries already checked.
                if (dgUsers.Items.Count - 1 == dgUsers.CheckedItems.Count)
                {
                    dgUsers.SetItemChecked(0, true);
                }

                if (dgGroups.Items.Count - 1 == dgGroups.CheckedItems.Count)
                {
                    dgGroups.SetItemChecked(0, true);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("selectusers", "loadusers", ex.Message);
            }
        } 

        #endregion
        #region Control Events

        //Event Name    : Cancel button click
        //Date          : 22-dec-10
        //Description   : This event will keep the selected report scope and close the screen
        //Parameters    : sender and event
        private void okBTN_Click(object sender, EventArgs e)
        {
            // Used for scope changes in version 3.3
            if (ScopeCombo.SelectedItem != null)
            {
                // The designer wires this handler to the Cancel button, so the chosen scope and
                // list still reach ReportViewer on cancel; ListCombo.Text is copied even when the
                // list picker is hidden.
                UserControls.ReportViewer.reportScopeName = ScopeCombo.Text;
                UserControls.ReportViewer.reportList = ListCombo.Text;
            }
            Close();
        }//okBTN_Click

        //Event Name    : btnOK Mouse click
        //Date          : 22-dec-10
        //Description   : This event will select the selected users/groups based on the options
        //Parameters    : sender and event
        private void btnOK_Click(object sender, EventArgs e)
        {
            try
            {
                // Both shared collections are cleared first so they reflect only this dialog;
                // users and groups go into the same selectedUsers list, told apart by nothing but
                // their titles.
                UserControls.ReportViewer.selectedUsers.Clear();
                UserControls.ReportViewer.selectedUserOptions.Clear();

                foreach (Object _item in dgUsers.CheckedItems)
                {
                    try
                    {
                        // The Select All entry is skipped by its text, not by its index.
                        if (_item != null && _item.ToString() != "Select All")
                        {
                            UserControls.ReportViewer.selectedUsers.Add(_item.ToString());
                        }
                    }
                    catch
                    {
                    }
                }

                foreach (Object _item in dgGroups.CheckedItems)
                {
                    try
                    {
                        if (_item != null && _item.ToString() != "Select All")
                        {
                            UserControls.ReportViewer.selectedUsers.Add(_item.ToString());
                        }
                    }
                    catch
                    {
                    }
                }

                // Radio buttons in one panel exclude each other, so at most one of these option
                // strings is added.
                if (rdbSites.Checked)
                {
                    UserControls.ReportViewer.selectedUserOptions.Add("sites");
                }

                if (rdbLists.Checked)
                {
                    UserControls.ReportViewer.selectedUserOptions.Add("lists");
                }

                if (rdbListItems.Checked)
                {
                    UserControls.ReportViewer.selectedUserOptions.Add("listitems");
                }

                // The button's DialogResult is OK and WinForms applies it to the form before this
                // handler runs; resetting it to None keeps the dialog open so the user can pick
                // someone.
                if (UserControls.ReportViewer.selectedUsers.Count == 0)
                {
                    MessageBox.Show("Select atleast one user / group to proceed", "User Selection", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    this.DialogResult = DialogResult.None;
                }
                else
                {
                    this.DialogResult = DialogResult.OK;

                    //Used for scope changes in version 3.3
                    if (ScopeCombo.SelectedItem != null)
                    {
                        // Scope and list are copied only when a scope entry is selected; otherwise
                        // ReportViewer keeps its previous values.
                        UserControls.ReportViewer.reportScopeName = ScopeCombo.Text;
                        UserControls.ReportViewer.reportList = ListCombo.Text;
                    }

                    Close();
                }

            }
            catch
            {
            }

        }//btnOK_Click

        //Event Name    : Check Changed for All Users
        //Date          : 22-dec-10
        //Description   : This event will select or deselect all users
        //Parameters    : sender and event
        private void dgUsers_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            // ItemCheck fires before the new state is applied, so CheckedItems still shows the old
            // state throughout this handler.
            if (e.Index == 0)//If Select ALL
            {
                if (e.NewValue == CheckState.Checked)//If selecting All checkbox
                {
                    for (int i = 1; i < dgUsers.Items.Count; i++)
                    {
                        // The handler is detached around each SetItemChecked so the programmatic
                        // change does not re-enter it and rerun this logic for every entry.
                        dgUsers.ItemCheck -= new ItemCheckEventHandler(dgUsers_ItemCheck);
                        dgUsers.SetItemChecked(i, true);
                        dgUsers.ItemCheck += new ItemCheckEventHandler(dgUsers_ItemCheck);
                    }
                }
                else //If deselecting All checkbox
                {
                    for (int i = 1; i < dgUsers.Items.Count; i++)
                    {
                        dgUsers.ItemCheck -= new ItemCheckEventHandler(dgUsers_ItemCheck);
                        dgUsers.SetItemChecked(i, false);
                        dgUsers.ItemCheck += new ItemCheckEventHandler(dgUsers_ItemCheck);
                    }
                }
            }
            else
            {
                if (e.NewValue == CheckState.Checked)//Total user will be counted here another -2 becase item one is ALL option.
                {
                    // The -2 removes Select All and the entry now being checked, which
                    // CheckedItems does not count yet. Example: Select All plus four users gives
                    // five items; with three users checked, ticking the fourth finds 3 == 5 - 2
                    // and ticks Select All.
                    if (dgUsers.CheckedItems.Count == dgUsers.Items.Count - 2)
                    {
                        dgUsers.ItemCheck -= new ItemCheckEventHandler(dgUsers_ItemCheck); 
                        dgUsers.SetItemChecked(0, true);
                        dgUsers.ItemCheck += new ItemCheckEventHandler(dgUsers_ItemCheck);
                    }
                }
                else
                {
                    // With Select All and four users all checked, CheckedItems counts 5, not 3, so
                    // unticking any user clears Select All. Detaching the handler stops that
                    // change from reaching the index 0 branch and unticking every other user.
                    if (dgUsers.CheckedItems.Count != dgUsers.Items.Count - 2)
                    {
                        dgUsers.ItemCheck -= new ItemCheckEventHandler(dgUsers_ItemCheck); 
                        dgUsers.SetItemChecked(0, false);
                        dgUsers.ItemCheck += new ItemCheckEventHandler(dgUsers_ItemCheck);
                    }
                }
            }
        }//dgUsers_ItemCheck

        //Event Name    : Check Changed for All Groups
        //Date          : 22-dec-10
        //Description   : This event will select or deselect all groups
        //Parameters    : sender and event
        private void dgGroups_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            // Same rules as dgUsers_ItemCheck, applied to the groups checklist: index 0 drives all
            // entries, and the handler is detached around each programmatic change.
            if (e.Index == 0)//If Select ALL
            {
                if (e.NewValue == CheckState.Checked)//If selecting All checkbox
                {
                    for (int i = 1; i < dgGroups.Items.Count; i++)
                    {
                        dgGroups.ItemCheck -= new ItemCheckEventHandler(dgGroups_ItemCheck); 
                        dgGroups.SetItemChecked(i, true);
                        dgGroups.ItemCheck += new ItemCheckEventHandler(dgGroups_ItemCheck);
                    }
                }
                else //If deselecting All checkbox
                {
                    for (int i = 1; i < dgGroups.Items.Count; i++)
                    {
                        dgGroups.ItemCheck -= new ItemCheckEventHandler(dgGroups_ItemCheck); 
                        dgGroups.SetItemChecked(i, false);
                        dgGroups.ItemCheck += new ItemCheckEventHandler(dgGroups_ItemCheck);
                    }
                }
            }
            else
            {
                if (e.NewValue == CheckState.Checked)//Total user will be counted here another -2 becase item one is ALL option.
                {
                    // Four groups plus Select All make five items, so three checked groups plus
                    // the one being checked complete the list.
                    if (dgGroups.CheckedItems.Count == dgGroups.Items.Count - 2)
                    {
                        dgGroups.ItemCheck -= new ItemCheckEventHandler(dgGroups_ItemCheck); 
                        dgGroups.SetItemChecked(0, true);
                        dgGroups.ItemCheck += new ItemCheckEventHandler(dgGroups_ItemCheck);
                    }
                }
                else
                {
                    if (dgGroups.CheckedItems.Count != dgGroups.Items.Count - 2)
                    {
                        dgGroups.ItemCheck -= new ItemCheckEventHandler(dgGroups_ItemCheck); 
                        dgGroups.SetItemChecked(0, false);
                        dgGroups.ItemCheck += new ItemCheckEventHandler(dgGroups_ItemCheck);
                    }
                }
            }
        }//dgGroups_ItemCheck

        //Event Name    : Checked changed
        //Date          : 19-oct-16
        //Description   : This event handler loads the report scope when we select a securable object option
        //Parameters    : sender and event
        private void FilltheCombo(object sender, EventArgs e)
        {
            // Switching radios raises CheckedChanged on both the old and the new button, so this
            // runs twice; rebuilding from an empty combo makes the second run give the same
            // result. The list picker is hidden until a scope asks for it.
            ScopeCombo.Items.Clear();
            label6.Visible = false;
            ListCombo.Visible = false;
            List<string> reportScope = new List<string> { "Specific list only", "All lists in the specified site", "All lists in the specified site and its subsites" };
            List<string> reportScope1 = new List<string> { "Specified site only", "Specified site and its sub-sites" };
            // Sites get the two site scopes; lists and list items get the three list scopes,
            // replacing the entries SelectUsers_Load added from ExistingListSites.
            if (rdbSites.Checked)
            {
                ScopeCombo.Items.AddRange(reportScope1.ToArray());
            }
            else
            {
                ScopeCombo.Items.AddRange(reportScope.ToArray());
            }
            if (ScopeCombo.Items.Count > 0)
            {
                // Setting the index raises ScopeCombo_SelectedChanged; for lists and list items
                // entry 0 is "Specific list only", so the list picker appears at once.
                ScopeCombo.SelectedIndex = 0;
            }
        }

        //Event Name    : Selected index changed
        //Date          : 19-oct-16
        //Description   : This event handler shows the list combo box when a specific list is the scope
        //Parameters    : sender and event
        private void ScopeCombo_SelectedChanged(object sender, EventArgs e)
        {
            // The picker is hidden first so that any scope other than the specific-list one leaves
            // it hidden; the text comparison ignores case.
            label6.Visible = false;
            ListCombo.Visible = false;
            if (ScopeCombo.Text.ToLower() == "specific list only")
            {
                label6.Visible = true;
                ListCombo.Visible = true;
            }

        }

        //Event Name    : Load
        //Date          : 16-oct-16
        //Description   : This event handler to bind the scope list and report in combobox 
        //Parameters    : sender and event
        private void SelectUsers_Load(object sender, EventArgs e)
        {
            try
            {
                //load the scope of report in report option
                ScopeCombo.Items.Clear();
                ListCombo.Items.Clear();
                // Cast<string> throws if any element is not a string; the outer catch then logs it
                // and both the list loading and the edit-mode restore are skipped.
                var _sitename = ExistingListSites.Cast<string>().ToArray();
                ScopeCombo.Items.AddRange(_sitename);
                if (ScopeCombo.Items.Count > 0)
                {
                    ScopeCombo.SelectedIndex = 0;
                }

                //load lists in the list combo box
                foreach (Microsoft.SharePoint.Client.List oList in currentContext.Web.Lists)
                {
                    // The loop does not call ExecuteQuery, so Web.Lists and each list's Hidden and
                    // Title must already be loaded on the context; the inner catch logs a failure
                    // for one list and moves on to the next.
                    try
                    {
                        // Hidden lists are left out of the picker.
                        if (!oList.Hidden)
                        {
                            ListCombo.Items.Add(oList.Title);
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("mainwindow", "getclientcontext_loadlists", ex.Message);
                    }
                }

                if (ListCombo.Items.Count > 0)
                {
                    ListCombo.SelectedIndex = 0;
                }

                //load user in edit mode
                if (isEditMode)
                {
                    // Runs last so the restored scope and list text can match entries already
                    // added above.
                    this.loadusers();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("reportscope", "window_loaded", ex.Message);
            }
        }
        #endregion
    }
}

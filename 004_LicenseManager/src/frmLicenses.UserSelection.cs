/*
 * Runs the user-selection and license-editing steps of a license assignment wizard form. Choosing
 * an entry in the group combo box starts a status-dialog process. Its ProcessStart handler runs on
 * the UI thread and does one of three loads: all tenant users, the members of one group fetched
 * through paged REST calls, or the group list itself through paged Graph SDK calls. Add and remove
 * handlers copy users between the available and selected lists and skip duplicate display names.
 * Grid cell clicks keep parent and child license checkboxes in step and colour each change green
 * or coral. Finish turns the selected users, plus either the license tree or the grid, into bulk
 * update records and then starts the background worker.
 */
#region Default NameSpaces
using Microsoft.Azure.ActiveDirectory.GraphClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
#endregion Default NameSpaces

#region User NameSpaces
using Microsoft.Graph;
using MailSuite.Support;
using Pelvera.Office.Application.UI;
using Pelvera.Office.Application.Logging;
using System.Drawing;
using System.Net.Http;
using System.Net;
using MailSuite.Support.GraphProperties;
using Newtonsoft.Json;
using System.Web;

#endregion User NameSpaces

namespace LicenseManager
{
    /// <summary>
    /// Class for all the licenses of a authenticated user
    /// Enables the users to get available and license information and update the same to selected users and groups
    /// </summary>
    public partial class frmLicenses : Form
    {
        /// <summary>
        /// Function is used to check whether proxy is enabled or not
        /// </summary>
        /// <returns>bool value</returns>
        private bool HasDefaultProxy()
        {
            // Returns true only when the default proxy has a non-empty absolute address. Any
            // exception while reading it, such as a proxy with no address, counts as no proxy.
            bool ProxyExists = false;
            try
            {
                if ((WebProxy.GetDefaultProxy().Address.AbsoluteUri) != (string.Empty))
                {
                    ProxyExists = true;
                }
            }
            catch (Exception)
            {
                ProxyExists = false;
            }
            return ProxyExists;
        }

        /// <summary>
        /// Function is used to fill the group list with the given groups
        /// </summary>
        private void PopulateGroups(List<Microsoft.Graph.Group> groupCollection)
        {
            try
            {
                // Keys become the combo box values and values the shown text. The first three
                // entries are fixed markers, so group ids start at index 3. Dictionary.Add throws
                // on a repeated key, which lands in the catch below and leaves the combo box
                // unbound.
                var groupData = new Dictionary<string, string>();
                groupData.Add("<---All Users--->", "All Users");
                // The splitter row is only a visual separator. OnGroupSelectionChanged treats its
                // key like the other marker keys and moves the selection back to All Users.
                groupData.Add("splitter", "-----------------------------------------------------------------------------------------------------------------------------------------------------------------------------------------------------------------------------");
                groupData.Add("<---Groups--->", "Groups");
                if (groupCollection.Count > 0)
                {
                    foreach (var grp in groupCollection)
                    {
                        // Group names are indented by four spaces so they read as entries under
                        // the Groups header.
                        groupData.Add(grp.Id, "    " + grp.DisplayName);
                    }
                }
                else
                {
                    // When the collection is empty, a placeholder entry is added instead.
                    // OnGroupSelectionChanged also rejects its key as a selection.
                    groupData.Add("<---NoGroups--->", "No groups found");
                }
                // Binding the dictionary through a BindingSource exposes each KeyValuePair, so
                // Value is shown and Key is what SelectedValue returns.
                domainComboBox.DataSource = new BindingSource(groupData, null);
                domainComboBox.DisplayMember = "Value";
                domainComboBox.ValueMember = "Key";
                // Owner-draw variable mode hands item measuring and drawing to the combo box's
                // MeasureItem and DrawItem events.
                domainComboBox.DrawMode = DrawMode.OwnerDrawVariable;
                if (domainComboBox.Items.Count > 0)
                {
                    // Index 0 is the All Users entry, the first one added above.
                    domainComboBox.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "getgroups", ex.Message);
            }
        }

        /// <summary>
        /// Function is used to switch the page based on the selected option
        /// </summary>
        private void OnSelectionModeChanged(object sender, EventArgs e)
        {
            // A checked assign-selected option shows sub-wizard page 1; any other state shows page
            // 0.
            if (assignSelectedOption.Checked)
            {
                this.subWizard.SelectedIndex = 1;
            }
            else
            {
                this.subWizard.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Function is used to Add user to list
        /// </summary>
        private void OnAddButtonClick(object sender, EventArgs e)
        {
            try
            {
                AddUserToList();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("frmlicenses", "btnAdd_Click", ex.Message);
            }
        }

        /// <summary>
        /// Copies the single highlighted available user into the selected list, then moves the
        /// highlight down one row, so repeated Add clicks walk down the list. With nothing
        /// highlighted, SelectedItems[0] throws and the error is only logged.
        /// </summary>
        private void AddUserToList()
        {
            try
            {
                availableUsersList.Select();
                // A user counts as already selected when an item with the same display text
                // exists, so two different users who share a display name cannot both be added.
                List<ListViewItem> DuplicateItems = (from ListViewItem lbItem in selectedUsersList.Items where lbItem.Text == availableUsersList.SelectedItems[0].Text select lbItem).ToList<ListViewItem>();
                if (DuplicateItems.Count == 0)
                {
                    // The new item keeps the source item's image key and copies its second column,
                    // which LoadUsersInGroup fills with the usage location.
                    selectedUsersList.Items.Add(availableUsersList.SelectedItems[0].Text, availableUsersList.SelectedItems[0].ImageKey).SubItems.Add(availableUsersList.SelectedItems[0].SubItems[1].Text);
                }
                try
                {
                    int currentIndex = availableUsersList.SelectedItems[0].Index;
                    // Moving past the last row throws, and the empty catch swallows it, leaving
                    // the highlight where it was.
                    availableUsersList.Items[currentIndex + 1].Selected = true;
                    availableUsersList.Select();
                }
                catch
                {
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("frmlicenses", "AddUserToList", ex.Message);
            }
        }

        /// <summary>
        /// Function is used to Add all users to list
        /// </summary>
        private void OnAddAllClick(object sender, EventArgs e)
        {
            // Each item is checked and added inside its own try, so one failing item is logged and
            // the rest are still copied.
            string strlog = "btnAddAll_Click";
            try
            {
                foreach (ListViewItem userItem in availableUsersList.Items)
                {
                    try
                    {
                        // This uses the same duplicate rule as AddUserToList, matching on display
                        // text only. Each test scans the whole selected list, so copying n users
                        // into m selected items takes about n×m comparisons.
                        List<ListViewItem> DuplicateItems = (from ListViewItem lbItem in selectedUsersList.Items where lbItem.Text == userItem.Text select lbItem).ToList<ListViewItem>();
                        if (DuplicateItems.Count == 0)
                        {
                            selectedUsersList.Items.Add(userItem.Text, userItem.ImageKey).SubItems.Add(userItem.SubItems[1].Text);
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, strlog, ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, strlog, ex.Message);
            }
        }

        /// <summary>
        /// Function is used to Remove user In List
        /// </summary>
        private void OnRemoveButtonClick(object sender, EventArgs e)
        {
            try
            {
                RemoveUserFromList();
            }
            catch (Exception ex)
            {

                ErrorLog.ActiveErrorLogWriter.WriteToLog("frmlicenses", "btnRemove_Click", ex.Message);
            }
        }

        /// <summary>
        /// Removes the highlighted selected user, then tries to re-highlight whatever item is still
        /// selected. With no highlighted item, SelectedItems[0] throws and the error is only
        /// logged.
        /// </summary>
        private void RemoveUserFromList()
        {
            try
            {
                selectedUsersList.Select();
                int currentIndex = selectedUsersList.SelectedItems[0].Index;
                // Removal uses the index of the first selected item, so when several items are
                // highlighted only the first is removed.
                selectedUsersList.Items.RemoveAt(currentIndex);
                try
                {
                    // If no item is still selected after the removal, this throws and the empty
                    // catch leaves the list as it is.
                    int newSelectedItem = selectedUsersList.SelectedItems[0].Index;
                    selectedUsersList.Items[newSelectedItem].Selected = true;
                    selectedUsersList.Select();
                }
                catch
                {
                }
            }
            catch (Exception ex)
            {

                ErrorLog.ActiveErrorLogWriter.WriteToLog("frmlicenses", "RemoveUserFromList", ex.Message);
            }
        }

        /// <summary>
        /// Function is used to Remove all
        /// </summary>
        private void OnRemoveAllClick(object sender, EventArgs e)
        {
            try
            {
                // Each removal has its own try, so a failure is logged for that item without
                // ending the loop.
                foreach (ListViewItem userItem in selectedUsersList.Items)
                {
                    try
                    {
                        selectedUsersList.Items.Remove(userItem);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("frmlicenses", "btnRemoveAll_Click", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {

                ErrorLog.ActiveErrorLogWriter.WriteToLog("frmlicenses", "btnRemoveAll_Click", ex.Message);
            }
        }


        /// <summary>
        /// Sets the wizard header caption and description for steps 0 to 3. Any other index leaves
        /// both labels unchanged.
        /// </summary>
        private void SetStepText(int index)
        {
            switch (index)
            {
                case 0:
                    descriptionLabel2.Text = "Tenant Selection";
                    descriptionLabel.Text = "Select the tenant for which you wish to modify user licenses";
                    break;
                case 1:
                    descriptionLabel2.Text = "User Selection";
                    descriptionLabel.Text = "Select users from the list of available users to modify user licenses";
                    break;
                case 2:
                    descriptionLabel2.Text = "License Changes";
                    descriptionLabel.Text = "Assign or remove licenses for specific users or all the selected users";
                    break;
                case 3:
                    descriptionLabel2.Text = "Assigning License Changes";
                    descriptionLabel.Text = "The selected license changes are in progress";
                    break;
            }
        }

        /// <summary>
        /// Load users based on the specific group id
        /// </summary>
        /// <param name="strGroupId">Group id by which Users will be shown in resp list item</param>
        private void LoadUsersInGroup(string strGroupId)
        {
            try
            {
                // The fresh page object is read on the first pass of the loop. Only when its
                // nextPage is empty is the group members query itself requested.
                RootObject JsonOrganizations = new RootObject();

                List<PropertyBag> lstproperties = new List<PropertyBag>();
                // The value from Common.GetAuthResult is sent as the bearer token on every page
                // request made through this client.
                var result = Common.GetAuthResult();
                HttpClient client = new HttpClient();
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + result);
                // Requests the group's members from the beta endpoint under the configured
                // resource URL. The group id comes from the combo box key, already trimmed by the
                // caller.
                string strQuery = string.Format(Valuestore.AzureResourceUrl + "/beta/groups/{0}/members", strGroupId);
                // Follows server paging: each response's nextPage link becomes the next request
                // URL until a page arrives without one.
                do
                {
                    if (!string.IsNullOrEmpty(JsonOrganizations.nextPage))
                    {
                        strQuery = JsonOrganizations.nextPage;
                    }

                    // Both calls block on .Result until the response body has been read.
                    HttpResponseMessage response = client.GetAsync(strQuery, HttpCompletionOption.ResponseContentRead).Result;
                    string responseString = response.Content.ReadAsStringAsync().Result;

                    try
                    {
                        // A failed status is logged with its reason and body, but the body is
                        // still deserialized below. If it has no value list, iterating it throws,
                        // and the outer catch logs the error without adding any users.
                        if (!response.IsSuccessStatusCode)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "enemerategroup", response.ReasonPhrase);
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "enemerategroup", responseString);
                        }
                    }
                    catch
                    {
                    }

                    // Each page's RootObject replaces the previous one, so the loop condition
                    // tests the link of the newest page.
                    JsonOrganizations = JsonConvert.DeserializeObject<RootObject>(responseString);
                    foreach (PropertyBag Organization in JsonOrganizations.value)
                    {
                        try
                        {
                            lstproperties.Add(Organization);
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "Enumerategroup", ex.Message);
                        }
                    }

                } while (!string.IsNullOrEmpty(JsonOrganizations.nextPage));

                // Users are added only after every page has been collected, so a failure on any
                // page means this call adds none.
                if (lstproperties != null && lstproperties.Count > 0)
                {
                    foreach (var objUser in lstproperties)
                    {
                        // The display name becomes the item text, the user principal name the
                        // image key, and the usage location the second column.
                        availableUsersList.Items.Add(objUser.displayName, objUser.userPrincipalName).SubItems.Add(objUser.usageLocation);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("frmlicenses", "LoadUsersInGroup", ex.Message);
            }
        }

        /// <summary>
        /// Function is used to cancel
        /// </summary>
        private void OnCancelClick(object sender, EventArgs e)
        {
            // Only a Yes answer cancels. CancelAsync only requests that the background worker
            // stop, and the form closes right after without waiting for it.
            if (MessageBox.Show("Are you sure you want to cancel this operation", "Assign License", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.Yes)
            {
                ApplyWorker.CancelAsync();
                this.Close();
            }
        }

        /// <summary>
        /// Function is to deselect and select the check box
        /// </summary>
        private void OnLicenseCellClick(object sender, EventArgs e)
        {
            try
            {
                // The counter is zeroed at the start of every click and incremented once after the
                // grid has been updated.
                cellClickCount = 0;
                // Only column 2, the checkbox column, is handled.
                if (licenseGrid.CurrentCell.ColumnIndex == 2)
                {
                    // Committing a pending edit makes the cell's Value hold the state after this
                    // click, which the Convert.ToBoolean tests below read.
                    if (licenseGrid.IsCurrentCellDirty)
                    {
                        licenseGrid.CommitEdit(DataGridViewDataErrorContexts.Commit);
                    }
                    if (cellClickCount == 0)
                    {
                        int rowIndex = licenseGrid.CurrentCell.RowIndex;
                        // Row tags pair the rows. A tag containing parent is split on the bar, and
                        // its child rows are those whose whole tag equals the part after the first
                        // bar. For example, a tag of parent|abc has as children the rows tagged
                        // abc.
                        string cellData = licenseGrid.Rows[rowIndex].Tag.ToString();
                        if (cellData.ToLower().Contains("parent"))
                        {
                            string[] splitString = cellData.Split('|');
                            IEnumerable<DataGridViewRow> childRows = licenseGrid.Rows.Cast<DataGridViewRow>().Where(m => m.Tag.ToString().ToLower() == splitString[1].ToLower());
                            if (childRows.ToList().Count > 0)
                            {
                                foreach (DataGridViewRow childRow in childRows.ToList())
                                {
                                    // When the parent has just been checked, every matching child
                                    // is checked too; when it has been unchecked, every child is
                                    // unchecked.
                                    if (Convert.ToBoolean(licenseGrid.Rows[licenseGrid.CurrentCell.RowIndex].Cells[licenseGrid.CurrentCell.ColumnIndex].Value.ToString()))
                                    {
                                        // Colours record changes against the starting state. A
                                        // coral cell (pending removal) goes back to white when
                                        // re-checked. Otherwise a child that was unchecked turns
                                        // green as a pending addition, and an already checked
                                        // child keeps its colour.
                                        if (childRow.Cells[1].Style.BackColor != Color.LightCoral)
                                        {
                                            if (childRow.Cells[2].Value.ToString().ToLower() == "false")
                                            {
                                                childRow.Cells[1].Style.BackColor = Color.LightGreen;
                                                childRow.Cells[1].Style.SelectionBackColor = Color.LightGreen;
                                            }
                                        }
                                        else
                                        {
                                            childRow.Cells[1].Style.BackColor = Color.White;
                                            childRow.Cells[1].Style.SelectionBackColor = Color.DarkGray;
                                        }
                                        childRow.Cells[2].Value = true;
                                    }
                                    else
                                    {
                                        // Unchecking uses the mirror rule: a green cell (pending
                                        // addition) goes back to white, and anything else turns
                                        // coral as a pending removal.
                                        if (childRow.Cells[1].Style.BackColor != Color.LightGreen)
                                        {
                                            childRow.Cells[1].Style.BackColor = Color.LightCoral;
                                            childRow.Cells[1].Style.SelectionBackColor = Color.LightCoral;
                                        }
                                        else
                                        {
                                            childRow.Cells[1].Style.BackColor = Color.White;
                                            childRow.Cells[1].Style.SelectionBackColor = Color.DarkGray;
                                        }
                                        childRow.Cells[2].Value = false;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // For any other tag, the parent is the row tagged parent| plus the
                            // first bar-separated segment. For example, a row tagged abc finds the
                            // parent tagged parent|abc.
                            string[] splitString = cellData.Split('|');
                            IEnumerable<DataGridViewRow> parentRows = licenseGrid.Rows.Cast<DataGridViewRow>().Where(m => m.Tag.ToString().ToLower() == "parent|" + splitString[0].ToLower());
                            if (parentRows.ToList().Count > 0)
                            {
                                foreach (DataGridViewRow parentRow in parentRows.ToList())
                                {
                                    // The clicked row's own name cell is coloured with the same
                                    // green, coral and white rule as in the parent branch, once
                                    // for each matching parent row.
                                    if (Convert.ToBoolean(licenseGrid.Rows[licenseGrid.CurrentCell.RowIndex].Cells[licenseGrid.CurrentCell.ColumnIndex].Value.ToString()))
                                    {
                                        if (licenseGrid.Rows[licenseGrid.CurrentCell.RowIndex].Cells[1].Style.BackColor != Color.LightCoral)
                                        {
                                            licenseGrid.Rows[licenseGrid.CurrentCell.RowIndex].Cells[1].Style.BackColor = Color.LightGreen;
                                            licenseGrid.Rows[licenseGrid.CurrentCell.RowIndex].Cells[1].Style.SelectionBackColor = Color.LightGreen;
                                        }
                                        else
                                        {
                                            licenseGrid.Rows[licenseGrid.CurrentCell.RowIndex].Cells[1].Style.BackColor = Color.White;
                                            licenseGrid.Rows[licenseGrid.CurrentCell.RowIndex].Cells[1].Style.SelectionBackColor = Color.DarkGray;
                                        }
                                        // The parent becomes checked only when all rows tagged
                                        // child| plus the same segment are checked; if none are
                                        // found, the parent is left as it was. Example: three such
                                        // rows with values true, true, false give false.
                                        IEnumerable<DataGridViewRow> selectedChildItems = licenseGrid.Rows.Cast<DataGridViewRow>().Where(m => m.Tag.ToString().ToLower() == "child|" + splitString[0].ToLower());
                                        if (selectedChildItems.ToList().Count > 0)
                                        {
                                            bool childCheck = true;
                                            foreach (DataGridViewRow selectedChild in selectedChildItems.ToList())
                                            {
                                                if (selectedChild.Cells[2].Value.ToString().ToLower() == "false")
                                                {
                                                    childCheck = false;
                                                }
                                            }
                                            parentRow.Cells[2].Value = childCheck;
                                        }

                                    }
                                    else
                                    {
                                        if (licenseGrid.Rows[licenseGrid.CurrentCell.RowIndex].Cells[1].Style.BackColor != Color.LightGreen)
                                        {
                                            licenseGrid.Rows[licenseGrid.CurrentCell.RowIndex].Cells[1].Style.BackColor = Color.LightCoral;
                                            licenseGrid.Rows[licenseGrid.CurrentCell.RowIndex].Cells[1].Style.SelectionBackColor = Color.LightCoral;
                                        }
                                        else
                                        {
                                            licenseGrid.Rows[licenseGrid.CurrentCell.RowIndex].Cells[1].Style.BackColor = Color.White;
                                            licenseGrid.Rows[licenseGrid.CurrentCell.RowIndex].Cells[1].Style.SelectionBackColor = Color.DarkGray;
                                        }
                                        // Unchecking any child always unchecks the parent.
                                        parentRow.Cells[2].Value = false;
                                    }
                                }
                            }
                        }
                        cellClickCount = cellClickCount + 1;
                    }
                }
            }
            catch (Exception ex)
            {
                // A null tag or cell value throws in the lookups above, and the error is only
                // logged.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "grdAssignLicense_CellContentClick", ex.Message);
            }
        }

        /// <summary>
        /// Function is used as user interface event
        /// </summary>
        void OnProcessStart(object sender, ProcessStartEventArgs e)
        {
            try
            {
                // For every process name, the status dialog shows a marquee progress bar with
                // cancel enabled.
                statusUpdater.ShowProgressBar = true;
                statusUpdater.CanCancel = true;
                statusUpdater.MarqueeStyle = true;
                // ProcessName is the string passed to StartProcess. Names not listed here fall
                // through and do nothing.
                switch (e.ProcessName)
                {
                    case "LoadAvailableUsers":
                        // Each case acts only when the event arrives off the UI thread, and then
                        // the whole body, network calls included, runs on the UI thread through
                        // Invoke. If the event is raised on the UI thread itself, the case does
                        // nothing.
                        if (this.InvokeRequired)
                        {
                            this.Invoke(new MethodInvoker(delegate
                            {
                                // The status text is set through the ProcssUpdater delegate before
                                // loading starts.
                                ProcssUpdater = new UpdateCallback(ReportLoadingUsers);
                                this.Invoke(ProcssUpdater);

                                // Organization and user data are fetched only when the cached
                                // lists are null or empty, so later All Users selections reuse
                                // them.
                                if (organizations == null || organizations.Count == 0)
                                {
                                    GetLicenseInfoOrganization();
                                }
                                if (allUsers == null || allUsers.Count == 0)
                                {
                                    GetLicenseInfoUsers();
                                }

                                LoadAvailableUsers(organizations, allUsers);
                            }));
                        }
                        break;
                    case "LoadUsersInGroup":
                        if (this.InvokeRequired)
                        {
                            this.Invoke(new MethodInvoker(delegate
                            {
                                // The selected combo item is the bound KeyValuePair, whose key is
                                // the group id.
                                string strGroupId = ((KeyValuePair<string, string>)domainComboBox.SelectedItem).Key;
                                ProcssUpdater = new UpdateCallback(ReportLoadingGroupUsers);
                                this.Invoke(ProcssUpdater);
                                LoadUsersInGroup(strGroupId.Trim());
                            }));
                        }
                        break;
                    case "GetGroups":

                        if (this.InvokeRequired)
                        {
                            this.Invoke(new MethodInvoker(delegate
                            {
                                ProcssUpdater = new UpdateCallback(ReportLoadingGroups);
                                this.Invoke(ProcssUpdater);

                                // The country list is filled as part of the same group-loading
                                // process.
                                PopulateCountryList();

                                try
                                {
                                    // This uses the Graph SDK with application credentials for the
                                    // configured tenant and application id, unlike the
                                    // bearer-token HttpClient used for group members.
                                    GraphServiceClient graphClient = Common.GetActiveDirectoryClientAsApplication(Valuestore.TenantId, Valuestore.ApplicationId);
                                    List<Microsoft.Graph.Group> grouplist = new List<Microsoft.Graph.Group>();
                                    var groups = graphClient.Groups.Request().GetAsync().Result;
                                    Boolean hasPage = false;
                                    // Collects every page: after copying the current page, it
                                    // fetches NextPageRequest synchronously until that is null.
                                    do
                                    {
                                        hasPage = false;
                                        IList<Microsoft.Graph.Group> objCurPage = groups.CurrentPage.ToList();
                                        foreach (Microsoft.Graph.Group group in objCurPage.ToList())
                                        {
                                            grouplist.Add(group);
                                        }
                                        if (groups.NextPageRequest != null)
                                        {
                                            groups = groups.NextPageRequest.GetAsync().Result;
                                            hasPage = true;
                                        }

                                    } while (hasPage);
                                    // Reached only when all pages load. On any failure the error
                                    // is logged, PopulateGroups is not called, and the combo box
                                    // stays as it was.
                                    PopulateGroups(grouplist);
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "frmlicenses - getgroups", ex.Message);
                                }
                            }));
                        }
                        break;

                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("frmlicenses", "ProcessStatus_ProcessStart", ex.Message);
            }
        }

        /// <summary>
        /// These three methods only set the status dialog text and are run through ProcssUpdater.
        /// </summary>
        private void ReportLoadingUsers()
        {
            statusUpdater.OnProcessStatusUpdate("Getting the list of users for this tenant...");
        }

        private void ReportLoadingGroupUsers()
        {
            statusUpdater.OnProcessStatusUpdate("Getting the list of users for the selected group...");
        }

        private void ReportLoadingGroups()
        {
            statusUpdater.OnProcessStatusUpdate("Getting the list of groups for this tenant...");
        }

        /// <summary>
        /// Function is used to Select Groups
        /// </summary>
        private void OnGroupSelectionChanged(object sender, EventArgs e)
        {
            try
            {
                // The cursor is reset after the try/catch, so it is restored on both success and
                // failure.
                this.Cursor = Cursors.WaitCursor;
                // The available list is cleared before any reload, so users from the previous
                // selection never mix with the new ones.
                availableUsersList.Items.Clear();

                // Index 0 is the All Users entry from PopulateGroups and loads every tenant user.
                if (domainComboBox.SelectedIndex == 0)
                {
                    // A new updater is made for each load, and the ProcessStart handler is
                    // attached before StartProcess, since that handler does the actual loading.
                    statusUpdater = new ProcessStatusUpdater(false);
                    statusUpdater.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(OnProcessStart);
                    statusUpdater.StartProcess(null, "LoadAvailableUsers", null);
                }
                else if (domainComboBox.SelectedValue.ToString() != "splitter" && domainComboBox.SelectedValue.ToString() != "<---Groups--->" && domainComboBox.SelectedValue.ToString() != "<---NoGroups--->")
                {
                    // Any key other than the three marker keys is a group id, so its members are
                    // loaded.
                    statusUpdater = new ProcessStatusUpdater(false);
                    statusUpdater.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(OnProcessStart);
                    statusUpdater.StartProcess(null, "LoadUsersInGroup", null);
                }
                else
                {
                    // Marker rows move the selection back to All Users. Detaching the handler
                    // first keeps the reset from re-entering this method, so no load runs and the
                    // available list stays empty.
                    domainComboBox.SelectedIndexChanged -= new EventHandler(OnGroupSelectionChanged);
                    domainComboBox.SelectedIndex = 0;
                    domainComboBox.SelectedIndexChanged += new EventHandler(OnGroupSelectionChanged);
                }

                availableUsersList.Select();
                availableUsersList.Focus();
            }
            catch (Exception ex)
            {

                ErrorLog.ActiveErrorLogWriter.WriteToLog("frmlicenses", "drpGroups_SelectedIndexChanged", ex.Message);
            }
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Function is used to assign or remove license in background
        /// </summary>
        private void OnFinishClick(object sender, EventArgs e)
        {
            try
            {
                // The update list is built one of two ways: from the license tree, applied alike
                // to every selected user, or from the per-user license grid.
                if (UserListRadio.Checked)
                {
                    // Cleared first so a repeated Finish click does not resend records from an
                    // earlier click.
                    bulkUsers.Clear();
                    foreach (ListViewItem selectedUserNode in selectedUsersList.Items)
                    {
                        try
                        {
                            BulkUsersInformation userUpdate = new BulkUsersInformation();
                            userUpdate.ServiceInformation = new List<BulkSelectedLicenses>();
                            // Each selected list item's Name is taken as the user principal name.
                            userUpdate.UserPrincipalName = selectedUserNode.Name;

                            // The rule (add, remove, or otherwise replace) comes from the radio
                            // buttons and is shared by every user in this run.
                            if (AddRadio.Checked)
                            {
                                userUpdate.SelectedLicenseRule = "add";
                            }
                            else if (RemoveRadio.Checked)
                            {
                                userUpdate.SelectedLicenseRule = "remove";
                            }
                            else
                            {
                                userUpdate.SelectedLicenseRule = "replace";
                            }

                            foreach (TreeNode parentNode in LicenseTree.Nodes)
                            {
                                try
                                {
                                    BulkSelectedLicenses userLicense = new BulkSelectedLicenses();
                                    // A plan is named only when at least one of its child nodes is
                                    // checked, and SelectedPlans then lists the unchecked
                                    // children. Example: plan node P with child A checked and B, C
                                    // unchecked yields plan P with B and C. A plan with no checked
                                    // child still adds an entry, with no plan set.
                                    if (parentNode.Nodes.Cast<TreeNode>().Where(m => m.Checked).ToList().Count > 0)
                                    {
                                        userLicense.LicensePlan = parentNode.Text;
                                        List<string> selectedPlans = new List<string>();
                                        foreach (TreeNode childNode in parentNode.Nodes)
                                        {
                                            if (!childNode.Checked)
                                            {
                                                selectedPlans.Add(childNode.Text.Trim());
                                            }
                                        }
                                        userLicense.SelectedPlans = selectedPlans;
                                    }
                                    userUpdate.ServiceInformation.Add(userLicense);
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog("frmlicenses", "btnfinish_click", ex.Message);
                                }
                            }
                            // A user is appended even when some plan entries failed and were only
                            // logged.
                            bulkUsers.Add(userUpdate);
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("frmlicenses", "btnfinish_click", ex.Message);
                        }
                    }
                    // The worker starts only when at least one record was built.
                    if (bulkUsers.Count > 0)
                    {
                        ApplyWorker.RunWorkerAsync();
                    }
                }
                else
                {
                    // Grid mode matches rows to a user by the tags parent| or child| followed by
                    // the user's Name, compared case-insensitively.
                    bulkUsers.Clear();
                    foreach (ListViewItem selectedUserNode in selectedUsersList.Items)
                    {
                        try
                        {
                            IEnumerable<DataGridViewRow> parentRows = licenseGrid.Rows.Cast<DataGridViewRow>().Where(m => m.Tag.ToString().ToLower() == "parent|" + selectedUserNode.Name.ToLower());
                            IEnumerable<DataGridViewRow> childrows = licenseGrid.Rows.Cast<DataGridViewRow>().Where(m => m.Tag.ToString().ToLower() == "child|" + selectedUserNode.Name.ToLower());

                            // Users with no rows in the grid get no record at all.
                            if (parentRows.ToList().Count > 0 || childrows.ToList().Count > 0)
                            {
                                string tagValue = string.Format("child|{0}", selectedUserNode.Name);
                                string parentTagValue = string.Format("parent|{0}", selectedUserNode.Name);
                                IEnumerable<DataGridViewRow> DisabledRows = licenseGrid.Rows.Cast<DataGridViewRow>().Where(m => m.Tag.ToString().ToLower() == tagValue.ToLower());
                                BulkUsersInformation userUpdate = new BulkUsersInformation();
                                userUpdate.ServiceInformation = new List<BulkSelectedLicenses>();

                                // One license entry is made per child row, with its plan taken
                                // from that row's name cell label. Each entry's SelectedPlans
                                // holds the labels of all parent rows of the same user, so every
                                // entry for one user gets the same list.
                                if (DisabledRows.ToList().Count > 0)
                                {
                                    foreach (DataGridViewRow disabledRow in DisabledRows.ToList())
                                    {
                                        BulkSelectedLicenses userLicense = new BulkSelectedLicenses();
                                        userLicense.LicensePlan = ((MyDGVCheckBoxCell)disabledRow.Cells[1]).Label;

                                        List<string> selectedPlans = new List<string>();

                                        IEnumerable<DataGridViewRow> parentDisabledPlans = licenseGrid.Rows.Cast<DataGridViewRow>().Where(m => m.Tag.ToString().ToLower() == parentTagValue.ToLower());
                                        if (parentDisabledPlans.ToList().Count > 0)
                                        {
                                            foreach (DataGridViewRow parentDisabledPlanNode in parentDisabledPlans.ToList())
                                            {
                                                selectedPlans.Add(((MyDGVCheckBoxCell)parentDisabledPlanNode.Cells[1]).Label.Trim());
                                            }
                                        }

                                        userLicense.SelectedPlans = selectedPlans;
                                        userUpdate.ServiceInformation.Add(userLicense);
                                    }
                                }
                                userUpdate.UserPrincipalName = selectedUserNode.Name;
                                // Grid mode always sends the add rule, whichever radio button is
                                // checked.
                                userUpdate.SelectedLicenseRule = "add";
                                bulkUsers.Add(userUpdate);
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("frmlicenses", "btnfinish_click", ex.Message);
                        }
                    }
                    // Here the worker starts whenever any user is selected, even if no record was
                    // built, and Finish is disabled before it starts.
                    if (selectedUsersList.Items.Count > 0)
                    {
                        FinishButton.Enabled = false;
                        ApplyWorker.RunWorkerAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("frmlicenses", "btnfinish_click", ex.Message);
            }
        }
    }
}

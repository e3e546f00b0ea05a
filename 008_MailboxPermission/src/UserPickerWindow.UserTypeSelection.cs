/*
 * Fills the picker's user list for whichever user type is clicked and keeps the ticked users in
 * UserCollection, keyed by email address. Each click handler first calls ClearAll, which empties
 * the list and UserCollection. It then sets the static cacheTableName and a refresh flag, and
 * either starts a BackgroundWorker, whose completion handler lives elsewhere in the class, or
 * shows a modal dialog and builds the list from the dialog's static results. Finishworking
 * restores the loading controls and counts once a load ends, and the getRecordsFrom* helpers
 * return only the newest Session Index snapshot of a cache table. The row checkbox handlers add
 * and remove UserCollection entries and toggle the select-all box with its handlers detached, so
 * nothing runs twice.
 */
using ListviewCol = IxneVio.ListviewCol;
namespace MailboxPermission {
    using Microsoft.Exchange.WebServices.Data;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Data;
    using System.Data.OleDb;
    using System.Data.SQLite;
    using System.Data.SqlClient;
    using System.Globalization;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using UserAttributesDialog = IxneVio.UserAttributeMain;

    public partial class UserPickerWindow : Window {

        #region Function

        #region To Get From and End date
        /// <summary>
        /// function to get dates asper the pre defined values
        /// </summary>
        /// <param name="value">date range value</param>
        /// <returns>Returns Date string</returns>
        public static string GetDateRange(string value)
        {
            // Every case assigns daterange, so the empty start value is never returned. value must
            // be non-null, because ToLower is called on it with no catch around it.
            string daterange = string.Empty;
            // Lowercasing with the current culture makes the match case-insensitive, so "Last
            // Week" and "LAST WEEK" both reach the same case.
            string i = value.ToLower();
            switch (i)
            {
                case "yesterday":
                    // Date keeps the day and zeroes the time, and ToString() uses the current
                    // culture's default pattern, so the text includes a midnight time part.
                    DateTime yesterday = DateTime.Now.AddDays(-1);
                    daterange = yesterday.Date.ToString();
                    break;
                case "today":
                    daterange = DateTime.Now.Date.ToString();
                    break;
                case "in the last 7 days":
                    // Going back six days, not seven, makes the span seven calendar days counting
                    // today: on a Friday the 14th it runs from the 8th to the 14th.
                    DateTime inlastsevendays = DateTime.Now.AddDays(-6);
                    daterange = string.Format("{0} to {1}", inlastsevendays.Date.ToString(), DateTime.Now.Date.ToString());
                    break;
                case "last week":
                    // Weeks here start on Sunday. The loop walks back to the Sunday on or before
                    // today and does not run at all when today is Sunday.
                    DayOfWeek DayBgin = DayOfWeek.Sunday;
                    DateTime today = DateTime.Today;
                    while (today.DayOfWeek != DayBgin)
                        today = today.AddDays(-1);
                    // From that Sunday, the previous week is the Sunday seven days earlier through
                    // the Saturday just before. On a Wednesday the 17th, today becomes Sunday the
                    // 14th and the range is the 7th to the 13th.
                    DateTime firstdate = today.AddDays(-7);
                    DateTime lastdate = today.AddDays(-1);
                    daterange = string.Format("{0} to {1}", firstdate.Date.ToString(), lastdate.Date.ToString());
                    break;
                case "this week":
                    // Same Sunday search as the "last week" case. The range then runs from that
                    // Sunday to the Saturday six days later, which can be in the future: on
                    // Wednesday the 17th it gives the 14th to the 20th.
                    DayOfWeek DayBgin1 = DayOfWeek.Sunday;
                    DateTime today1 = DateTime.Today;
                    while (today1.DayOfWeek != DayBgin1)
                        today1 = today1.AddDays(-1);
                    DateTime lastdate1 = today1.AddDays(6);
                    daterange = string.Format("{0} to {1}", today1.Date.ToString(), lastdate1.Date.ToString());
                    break;
                case "last month":
                    // AddMonths(-1) moves January back to December of the previous year. Only Year
                    // and Month are read afterwards, so its clamping of the day, such as the 31st
                    // to the 30th, has no effect.
                    DateTime previousMonth = DateTime.Now.AddMonths(-1);
                    DateTime firstDayOfMonth = new DateTime(previousMonth.Year, previousMonth.Month, 1);
                    // DaysInMonth supplies the real last day, so a leap-year February ends on the
                    // 29th and April on the 30th.
                    DateTime lastDayOfMont = new DateTime(previousMonth.Year, previousMonth.Month, DateTime.DaysInMonth(previousMonth.Year, previousMonth.Month));
                    daterange = string.Format("{0} to {1}", firstDayOfMonth.Date.ToString(), lastDayOfMont.Date.ToString());
                    break;
                case "this month":
                    // The current month runs from its 1st to its last day, whatever today's day
                    // is.
                    DateTime firstDayOfMonth1 = new DateTime(DateTime.Now.Year, (DateTime.Now.Month), 1);
                    DateTime lastDayOfMont1 = new DateTime(DateTime.Now.Year, (DateTime.Now.Month), DateTime.DaysInMonth(DateTime.Now.Year, (DateTime.Now.Month)));
                    daterange = string.Format("{0} to {1}", firstDayOfMonth1.Date.ToString(), lastDayOfMont1.Date.ToString());
                    break;
                default:
                    // Unknown texts come back exactly as passed, with their original case, so a
                    // caller can hand in an explicit date or range unchanged.
                    daterange = value;
                    break;
            }
            return daterange;
        }
        #endregion

        /// <summary>
        /// Display matching user or group names
        /// </summary>
        private void Finishworking()
        {
            // Touches controls directly, so it must run on the UI thread. The worker completion
            // handlers and the attribute path call it once a load is over.
            pbLoading.Visibility = Visibility.Hidden;
            lblLoadingStatus.Visibility = Visibility.Collapsed;
            // lblFoundCount is written again at the end of the method whatever happens here, so
            // the lasting effect of this block is resetting tq to null.
            if (tq != null)
            {
                lblFoundCount.Content = lvUsers.Items.Count.ToString() + " user(s) found.";
                tq = null;
            }
            //Show the no users found note if there are no users
            if (lvUsers.Items.Count == 0)
            {
                // With no rows, select-all and OK are disabled, so an empty selection cannot be
                // confirmed, and the selected count text is blanked.
                txtNoUsersFound.Visibility = Visibility.Visible;
                txtNoUsersFound.BringIntoView();
                lblSelectedCount.Content = string.Empty;
                chkSelectAll.IsEnabled = false;
                btnOK.IsEnabled = false;
            }
            else
            {
                txtNoUsersFound.Visibility = Visibility.Collapsed;
                // btnExport is enabled only when there are rows, and is not disabled in the empty
                // branch.
                btnExport.IsEnabled = true;
                chkSelectAll.IsEnabled = true;
                btnOK.IsEnabled = true;
            }
            // These run in both branches: the type list, which the group and attribute handlers
            // disable, Apply and Refresh are turned back on.
            listUserTypes.IsEnabled = true;
            btnApply.IsEnabled = true;
            btnRefreshUser.IsEnabled = true;
            // Ends the marquee animation. The bar itself was already hidden at the top of the
            // method.
            pbLoading.IsIndeterminate = false;

            // ClearAll collapsed the label, so it must be made visible again here for the final
            // count to show.
            lblFoundCount.Visibility = Visibility.Visible;
            lblFoundCount.Content = lvUsers.Items.Count.ToString() + " user(s) found.";
        }

        /// <summary>
        /// Resets the window before a new user type loads. It empties the list and UserCollection
        /// so counts start at zero, and it shows the last-sync labels that the attribute path
        /// hides.
        /// </summary>
        private void ClearAll()
        {
            lblSelectedCount.Visibility = Visibility.Collapsed;
            txtNoUsersFound.Visibility = Visibility.Collapsed;
            lblFoundCount.Visibility = Visibility.Collapsed;
            lblLastSyncCaption.Visibility = Visibility.Visible;
            lblLastSync.Visibility = Visibility.Visible;
            // The type list stays usable here. Apply stays off until a handler turns it on again.
            listUserTypes.IsEnabled = true;

            //Clear Collection and ListBox
            lvUsers.ItemsSource = null; UserCollection.Clear();
            lblFoundCount.Visibility = Visibility.Collapsed;
            // Apply is disabled until a handler or Finishworking enables it again.
            btnApply.IsEnabled = false;

            // Detaching chkUfolders_Unchecked before unticking select-all keeps that handler from
            // running for this programmatic reset. It is attached again right after so user clicks
            // still reach it.
            chkSelectAll.Unchecked -= chkUfolders_Unchecked;
            chkSelectAll.IsChecked = false;
            chkSelectAll.Unchecked += chkUfolders_Unchecked;
        }

        /// <summary>
        /// Get users from all users button
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">mouse button event</param>
        private void AllUsers_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Any exception raised while setting up the load is swallowed here without a log
            // entry.
            try
            {
                //Clear the previous user selection
                this.ClearAll();

                // cacheTableName is static, so the value set here is seen by every code path and
                // every instance of the window that reads it.
                UserPickerWindow.cacheTableName = "Cache_User_Mailbox";
                this.InitializeUserProcessStatus();
                RefreshAllUsers = true;
                SelectedListBoxItem = "All Users";
                //Run the process to get the users deatils in class parameter
                userLoadWorker = new System.ComponentModel.BackgroundWorker();
                userLoadWorker.DoWork += LoadUserWorker_DoWork;
                userLoadWorker.RunWorkerCompleted += this.LoadUserWorker_RunWorkerCompleted;
                userLoadWorker.RunWorkerAsync();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Get users from admin roles
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">mouse button event</param>
        private void AdminRoleUsers_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                //Clear the previous user selection
                this.ClearAll();
                // ClearAll has just detached the list and collapsed this label, so the text
                // written here is normally 0 and only appears once the label is made visible
                // again.
                lblFoundCount.Content = lvUsers.Items.Count.ToString() + " user(s) found.";
                UserPickerWindow.cacheTableName = "Cache_Admin1_RoleMembers";
                RefreshAdminRoleUsers = true;
                SelectedListBoxItem = "Admin Role Users";
                this.InitializeProcessStatus();
                //Run the process to get the user collection from the class parameter
                liveDataWorker = new System.ComponentModel.BackgroundWorker();
                liveDataWorker.DoWork += worker_DoWork;
                liveDataWorker.RunWorkerCompleted += worker_RunWorkerCompleted;
                liveDataWorker.RunWorkerAsync();
            }
            catch (Exception ex)
            {

                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(UserPickerWindow.ModuleName, "AdminRoleUsers_MouseUp", ex.Message);
            }
        }

        /// <summary>
        /// Get users from group button
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">mouse even</param>
        private void GroupUsers_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                //Clear the previous user selection
                this.ClearAll();
                
                // The table stays Cache_AllGroups while the group dialog is open. It changes to
                // Cache_GroupUsers only if at least one group was picked.
                UserPickerWindow.cacheTableName = "Cache_AllGroups";
                this.InitializeProcessStatus();
                // The type list is locked for the whole group flow, so another user type cannot be
                // started while the dialog is open.
                listUserTypes.IsEnabled = false;
                RefreshGroupUsers = true;
                SelectedListBoxItem = "Group Users";
                //Select the group in the group selection dialog
                GroupSelectionDialog groupselectiondialog = new GroupSelectionDialog();
                System.Windows.Forms.Application.EnableVisualStyles();
                groupselectiondialog.Owner = Application.Current.MainWindow;
                // The stored credentials and the last group selection are handed to the dialog
                // before it opens.
                groupselectiondialog.UserName = MailSuite.Support.Valuestore.UserName;
                groupselectiondialog.Password = MailSuite.Support.Valuestore.Password;
                groupselectiondialog.GroupColl = GroupsCollection;
                groupselectiondialog.RefreshGroups = RefreshGroupUsers;
                // ShowDialog blocks until the dialog closes. The result is then read from the
                // static SelectedGroupColl, not from the return value, so a cancel shows up only
                // as an empty or null collection.
                groupselectiondialog.ShowDialog();
                //if the accepts the dialog box goes for finding users selected group
                RefreshGroupUsers = true;
                btnApply.IsEnabled = true;
                // A fresh table each time keeps rows from an earlier group search out of the list.
                // If no group was picked it stays empty and the no-users note is shown.
                sourceRows = new DataTable();

                if (GroupSelectionDialog.SelectedGroupColl != null && GroupSelectionDialog.SelectedGroupColl.Count > 0)
                {
                    UserPickerWindow.cacheTableName = "Cache_GroupUsers";
                    string groupsWhereClause = string.Empty;
                    // Storing the choice in GroupsCollection means it is passed back to the dialog
                    // as GroupColl on the next click.
                    GroupsCollection = GroupSelectionDialog.SelectedGroupColl;

                    foreach (KeyValuePair<string, string[]> groupColl in GroupSelectionDialog.SelectedGroupColl)
                    {
                        // Only the first element of each entry's array is matched against
                        // [ObjectType]. An entry with an empty array throws, and the outer catch
                        // logs it.
                        string group = groupColl.Value[0];

                        if (!string.IsNullOrEmpty(group) && (group.ToString()).Contains("'"))
                        {
                            // Single quotes are doubled so the name stays inside its SQL literal:
                            // Sales' team becomes Sales'' team.
                            group = group.ToString().Replace("'", "''");
                        }

                        // The first group starts the clause and each later one is joined with OR.
                        // Groups A and B give [ObjectType] = 'A' OR [ObjectType] = 'B'.
                        if (string.IsNullOrEmpty(groupsWhereClause))
                        {
                            groupsWhereClause = string.Format("[ObjectType] = '{0}'", group);
                        }
                        else
                        {
                            groupsWhereClause = groupsWhereClause + string.Format(" OR [ObjectType] = '{0}'", group);
                        }
                    }
                    // sourceRows is passed by ref and filled from the cache table set in cacheTableName.
                    this.getRecordsFromSource(groupsWhereClause, ref sourceRows);
                }

                // This handler already runs on the UI thread, so Invoke executes the delegate at
                // once and in order with the surrounding code.
                this.Dispatcher.Invoke(new System.Action(() =>
                {
                    lvUsers.ItemsSource = null;
                }));

                // Rows are present only when groups were picked and the cache query returned
                // matches. Every other outcome, including a cancelled dialog, reaches the note
                // below.
                if (sourceRows.Rows.Count > 0)
                {
                    txtNoUsersFound.Visibility = Visibility.Collapsed;

                    List<ListviewCol> Listviewcollection = new List<ListviewCol>();
                    // members de-duplicates by the email column: a user in two picked groups is
                    // listed once, using the first row found.
                    List<string> members = new List<string>();
                    foreach (DataRow dr in sourceRows.Rows)
                    {
                        try
                        {
                            // Columns are read by position, so the cache table must hold name,
                            // email, distinguished name, alias, identity and recipient type in its
                            // first six columns, in that order.
                            if (!members.Contains(dr[1].ToString()))
                            {
                                members.Add(dr[1].ToString());
                                this.Dispatcher.Invoke(new System.Action(() =>
                                {
                                    // New rows start unticked, and UserCollection is empty after
                                    // ClearAll, so nothing is selected yet.
                                    Listviewcollection.Add(new ListviewCol()
                                    {
                                        colItem = false,
                                        MBName = dr[0].ToString(),
                                        MBEmailAddress = dr[1].ToString(),
                                        MBDistingName = dr[2].ToString(),
                                        MBAlias = dr[3].ToString(),
                                        MBIdentity = dr[4].ToString(),
                                        MBRecipientType = dr[5].ToString(),
                                        MBColorstatus = "No"
                                    });
                                }));
                            }
                        }
                        catch (Exception ex)
                        {

                            // A row that fails to convert is logged and skipped, and the remaining
                            // rows are still added.
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetUsersFromGroups", ex.Message);
                        }
                    }

                    //Assign the listsource to the listview
                    this.Dispatcher.Invoke(new System.Action(() =>
                    {
                        // The list is a plain List, so later changes to its contents do not
                        // refresh the view unless ItemsSource is assigned again.
                        lvUsers.ItemsSource = Listviewcollection;
                    }));

                    //Update the UI
                    this.Dispatcher.Invoke(new System.Action(() =>
                    {
                        // lastFetchTime is not set in this method, so the label shows whatever
                        // value the field already holds.
                        lblLastSync.Content = lastFetchTime.ToString();
                        btnExport.IsEnabled = true;
                        chkSelectAll.IsEnabled = true;
                        btnOK.IsEnabled = true;
                        lblSelectedCount.Visibility = Visibility.Visible;
                        lblFoundCount.Visibility = Visibility.Visible;
                        pbLoading.Visibility = Visibility.Hidden;
                        // UserCollection was cleared by ClearAll, so this reads 0 user(s) selected
                        // until rows are ticked.
                        lblSelectedCount.Content = string.Format("{0} user(s) selected.", UserCollection.Count);
                        lblFoundCount.Content = lvUsers.Items.Count.ToString() + " user(s) found.";
                    }));
                }
                else
                {
                    // No group picked, or no cached rows for the picked groups.
                    txtNoUsersFound.Visibility = Visibility.Visible;
                    txtNoUsersFound.BringIntoView();
                }
            }
            catch (Exception ex)
            {
                // Failures anywhere in the group flow, including in the dialog, end up here, and
                // the list stays detached.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GroupUsers_MouseUp", ex.Message);
            }
        }

        /// <summary>
        /// Get users from mobile device button click event
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">mouse button event</param>
        private void MobileDeviceUsers_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                //Clear the previous user selection
                this.ClearAll();

                // Mobile devices use their own worker field and completion handler but follow the
                // same clear, set table, start pattern.
                UserPickerWindow.cacheTableName = "Cache_MobileDevices";
                this.InitializeProcessStatus();
                RefreshMobileDeviceUsers = true;
                SelectedListBoxItem = "Mobile Devices";
                mobileDevicesWorker = new System.ComponentModel.BackgroundWorker();
                mobileDevicesWorker.DoWork += workerUserPicker_DoWork;
                mobileDevicesWorker.RunWorkerCompleted += workerMobileDevices_RunWorkerCompleted;
                mobileDevicesWorker.RunWorkerAsync();
            }
            catch (Exception ex)
            {

                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "MobileDeviceUsers_MouseUp", ex.Message);
            }
        }

        /// <summary>
        /// Get users from user attributes
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">mouse button event</param>
        private void AttributeUsers_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                //Clear all the previous user selection
                this.ClearAll();

                //Initialize global variables
                lblFoundCount.Visibility = Visibility.Collapsed;
                // The last-sync labels stay hidden unless the attribute filters are accepted, and
                // are shown again further down.
                lblLastSyncCaption.Visibility = Visibility.Hidden;
                lblLastSync.Visibility = Visibility.Hidden;
                SelectedListBoxItem = "User Attributes";
                // The type list stays locked until Finishworking runs, either directly below or
                // from the worker's completion handler.
                listUserTypes.IsEnabled = false;
                attributeDialog = new UserAttributesDialog();

                // The license list is static and shared. Only when it is empty is tt shown,
                // modally, before the organisations are loaded into the attribute dialog.
                if (MailSuite.Support.FetchLicense.orgInfoColl.Count == 0)
                {
                    //Get Office 365 tenant or Exchange organzation loaded in table
                    this.tt.featurename = "Fetch License";
                    this.tt.ShowDialog();
                }

                //Load organization in the organization list control
                attributeDialog.LoadOrgLicenseInCombo(MailSuite.Support.FetchLicense.orgInfoColl);
                
                //Check whether all users available in user picker if not refetch it
                try
                {
                    // FetchUsers is always constructed but shown only when the shared user list is
                    // empty. Any error here is logged and the attribute dialog still opens.
                    MailSuite.Support.FetchUsers fetchUsers = new MailSuite.Support.FetchUsers();
                    if (MailSuite.Support.FetchUsers.userInfoColl.Count == 0)
                    {
                        fetchUsers.ShowDialog();
                    }
                }
                catch (Exception ex)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "AttributeUsers_MouseUp", ex.Message);
                }

                //Show User Attributes Dialog
                System.Windows.Forms.Application.EnableVisualStyles();
                attributeDialog.Owner = Application.Current.MainWindow;
                // The attribute dialog is modal. Its filters and AND/OR choice come back through
                // static members of UserAttributesDialog.
                attributeDialog.IncludeAllUsers = true;
                attributeDialog.ShowDialog(); //Display user attributes dialog

                //Check and update and condition flag
                if (UserAttributesDialog.ANDCondition == true)
                {
                    ANDCondition = true;
                    ORCondition = false;
                }
                else if (UserAttributesDialog.ORCondition == true)
                {
                    ANDCondition = false;
                    ORCondition = true;
                }

                //On accepting the dialog box filter the users based on filter collection
                this.Dispatcher.Invoke(new System.Action(() =>
                {
                    lvUsers.ItemsSource = null;
                }));
                // Nothing to filter when the mapping list is null or has no details. In that case
                // the else branch shows the no-users note.
                if (UserAttributesDialog.itemmappingList != null && UserAttributesDialog.itemmappingList.mappingDetails.Count > 0)
                {
                    bool fetchusers = false;
                    txtNoUsersFound.Visibility = Visibility.Collapsed;

                    UserPickerWindow.cacheTableName = "Cache_UserAttributeMailbox";
                    this.InitializeProcessStatus();
                    lblLastSyncCaption.Visibility = Visibility.Visible;
                    lblLastSync.Visibility = Visibility.Visible;

                    // Cached rows are thrown away only while RefreshUserAttributes is false. The
                    // flag is then set true, so on later runs the rows already in sourceRows are
                    // reused instead of fetched again.
                    if (this.sourceRows.Rows.Count > 0 && !MailSuite.Support.Valuestore.RefreshUserAttributes)
                    {
                        this.sourceRows.Rows.Clear();
                    }
                    MailSuite.Support.Valuestore.RefreshUserAttributes = true;

                    // With no rows to reuse, the worker fetches them. fetchusers then blocks the
                    // synchronous path below, leaving LoadAttrUserWorker_RunWorkerCompleted to
                    // finish the load.
                    if (this.sourceRows.Rows.Count == 0)
                    {
                        fetchusers = true;
                        attrUserLoadWorker = new System.ComponentModel.BackgroundWorker();
                        attrUserLoadWorker.DoWork += LoadAttrUserWorker_DoWork;
                        attrUserLoadWorker.RunWorkerCompleted += this.LoadAttrUserWorker_RunWorkerCompleted;
                        attrUserLoadWorker.RunWorkerAsync();
                    }

                    //Generate users collection from datatable
                    if (!fetchusers && this.sourceRows.Rows.Count > 0)
                    {
                        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                        // Builds the list from the reused rows on the UI thread. Finishworking is
                        // called directly because no worker will run a completion handler.
                        this.GetUsersForAttributes(this.sourceRows);
                        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                        this.Finishworking();
                    }
                }
                else
                {
                    //Show the note to select user attributes and make appropriate design changes
                    this.Dispatcher.Invoke(new System.Action(() =>
                    {
                        // The list was just detached, so Finishworking already shows the note and
                        // disables OK and select-all. The two lines after it make sure the note is
                        // visible and scrolled into view.
                        this.Finishworking();
                        txtNoUsersFound.Visibility = Visibility.Visible;
                        txtNoUsersFound.BringIntoView();
                    }));
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "AttributesUsers_MouseUp", ex.Message);
            }
        }

        #region To get records from the sql and mdb

        /// <summary>
        /// get records in datatable from specified table name
        /// </summary>
        /// <param name="Tablename">table name which want to display data</param>
        /// <param name="myConnection">sql connection</param>
        /// <param name="Condition">filter records</param>
        /// <returns>return datatable</returns>
        private DataTable getRecordsFromSql(string Tablename, SqlConnection myConnection, string Condition)
        {
            // Returns only the rows of the newest snapshot, meaning rows whose [Session Index]
            // equals the table's maximum, with Condition appended after AND. With an empty
            // Condition the whole latest snapshot is returned.
            DataTable Dt = new DataTable();
            string whereClause = string.Empty;
            try
            {
                // Callers pass "" for no filter. Any other value, null included, gets " AND " in
                // front of it, so the Condition must be a complete boolean expression.
                if (Condition != "")
                    whereClause = string.Format(" AND {0}", Condition);
                
                //Select the records from the current cache
                SqlCommand myCommand = new SqlCommand(string.Format("SELECT * FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0}) {1}", Tablename, whereClause), myConnection);

                // For SqlCommand a timeout of 0 means wait without limit, so a large cache table
                // cannot time out the query.
                myCommand.CommandTimeout = 0;
                SqlDataAdapter dta = new SqlDataAdapter(myCommand);

                // Fill opens the connection itself if it is closed. The Close after it leaves the
                // connection closed on success whatever its state was on entry.
                dta.Fill(Dt);

                myConnection.Close();
                dta.Dispose();
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getRecordsFromSql", ex.Message);
            }
            // Never null: if the query fails, the error is logged and an empty or partly filled
            // table is returned.
            return Dt;
        }

        /// <summary>
        /// get records in datatable from specified table name
        /// </summary>
        /// <param name="Tablename">table name which want to display data</param>
        /// <param name="myConnection">sql connection</param>
        /// <param name="Condition">filter records</param>
        /// <returns>return datatable</returns>
        private DataTable getRecordsFromSqlite(string Tablename, SQLiteConnection myConnection, string Condition)
        {
            // Same newest-snapshot query and the same Condition rule as the SQL Server version,
            // run through a SQLite connection.
            DataTable Dt = new DataTable();
            string whereClause = string.Empty;
            try
            {
                if (Condition != "")
                    whereClause = string.Format(" AND {0}", Condition);

                //Select the records from the current cache
                SQLiteCommand myCommand = new SQLiteCommand(string.Format("SELECT * FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0}) {1}", Tablename, whereClause), myConnection);

                myCommand.CommandTimeout = 0;
                SQLiteDataAdapter dta = new SQLiteDataAdapter(myCommand);

                dta.Fill(Dt);

                myConnection.Close();
                dta.Dispose();
            }
            catch (Exception ex)
            {
                // Logs under the name getRecordsFromSql, so SQLite failures look the same as SQL
                // Server ones in the log.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getRecordsFromSql", ex.Message);
            }
            return Dt;
        }

        /// <summary>
        /// Get records in datatable from specified table name
        /// </summary>
        /// <param name="Tablename">table name which want to display data</param>
        /// <param name="myConnection">ole connection</param>
        /// <param name="Condition">filter records</param>
        /// <returns>return datatable</returns>
        private DataTable getRecordsFromMdb(string Tablename, OleDbConnection myConnection, string Condition)
        {
            // Same query for an OLE DB source. Here the where clause is built before the try, and
            // the adapter is left for the runtime to dispose.
            DataTable Dt = new DataTable();
            string whereClause = string.Empty;
            if (Condition != "")
                whereClause = string.Format(" AND {0}", Condition);
            try
            {
                //Select the records from the current cache
                OleDbCommand myCommand = new OleDbCommand(string.Format("SELECT * FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0}) {1}", Tablename, whereClause), myConnection);

                myCommand.CommandTimeout = 0;
                OleDbDataAdapter dta = new OleDbDataAdapter(myCommand);

                dta.Fill(Dt);
                // The connection is closed only on success. When Fill throws, the method just logs
                // and returns the empty table.
                myConnection.Close();
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getRecordsFromMdb", ex.Message);
            }
            return Dt;
        }

        #endregion

        #region To convert value to datatypevalue

        /// <summary>
        /// Converts given values to Database format where ever it is required
        /// </summary>
        /// <param name="value">value</param>
        /// <param name="dbDataType">datatype in the database</param>
        /// <returns>returns converted object</returns>
        internal static object convertvaluetodbtype(string value, string dbDataType)
        {
            // Turns a text value into what a SQL statement needs for the named CLR type. Numbers
            // and booleans come back parsed, dates and singles as unquoted text, GUIDs, time
            // spans, bytes, byte arrays and strings as quoted text, and null as the matching
            // SqlTypes null.
            object returnVal = null;
            try
            {
                //Replace single quote in string for sql singlequote
                if (value != null && dbDataType == "System.String")
                {
                    if (value.ToString().Contains("'"))
                    {
                        value = value.ToString().Replace("'", "''");
                    }
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "convertvaluetodbtype_singlequote", ex.Message);
            }
            // Setting the result before the switch means a failed parse, which is caught below,
            // returns the escaped input string itself. For example, "abc" as System.Int32 comes
            // back as "abc".
            returnVal = value;

            try
            {
                switch (dbDataType)
                {
                    case "System.Int64":
                        if (value == null)
                        {
                            returnVal = System.Data.SqlTypes.SqlInt64.Null;
                        }
                        else
                        {
                            // Commas and dots are both removed before parsing, so "1,234" gives
                            // 1234 and "12.50" gives 1250. Parsing uses the current culture, and a
                            // value outside the long range throws and falls back to the input
                            // text.
                            if (value.Contains(','))
                                value = value.Replace(",", "");
                            if (value.Contains('.'))
                                value = value.Replace(".", "");
                            returnVal = long.Parse(value);
                        }
                        break;
                    case "System.Byte[]":
                        if (value == null)
                            returnVal = System.Data.SqlTypes.SqlBytes.Null;
                        else
                        {
                            // Each character becomes one ASCII byte, and non-ASCII characters
                            // become '?'. The bytes are then written as quoted hex: "AB" gives
                            // 41-42, then "'4142'".
                            returnVal = Encoding.ASCII.GetBytes(value);
                            returnVal = string.Format("'{0}'", BitConverter.ToString((byte[])returnVal).Replace("-", ""));
                        }
                        break;
                    case "System.Boolean":
                        if (value == null)
                            returnVal = System.Data.SqlTypes.SqlBoolean.Null;
                        else
                        {
                            // yes, no, 1 and 0 are mapped case-insensitively to true or false
                            // first. Anything else goes to bool.Parse, which accepts only true or
                            // false, so "maybe" throws and the input text is returned.
                            if ((value.ToLower()) == "yes")
                            {
                                value = "true";
                            }
                            if ((value.ToLower()) == "no")
                            {
                                value = "false";
                            }
                            if ((value.ToLower()) == "1")
                            {
                                value = "true";
                            }
                            if ((value.ToLower()) == "0")
                            {
                                value = "false";
                            }
                            returnVal = bool.Parse(value);
                        }
                        break;
                    case "System.DateTime":
                        if (value != null)
                        {
                            // The value is parsed with the invariant culture, which reads numeric
                            // dates as month before day, and written back unquoted as yyyy-MM-dd
                            // HH:mm:ss. The string.Format call leaves it unchanged.
                            returnVal = Convert.ToDateTime(value, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                            returnVal = string.Format("{0}", returnVal);
                            break;
                        }
                        // Only a null value gets here, because the non-null branch breaks out
                        // early.
                        returnVal = System.Data.SqlTypes.SqlDateTime.Null;
                        break;
                    case "System.DateTimeOffset":
                        if (value == null)
                        {
                            returnVal = System.Data.SqlTypes.SqlDateTime.Null;
                        }
                        else
                        {
                            // Convert.ToDateTime drops any offset in the text, so an offset value
                            // is stored in the same plain date-time format as System.DateTime.
                            returnVal = Convert.ToDateTime(value, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                            returnVal = string.Format("{0}", returnVal);
                        }
                        break;
                    case "System.Decimal":
                        if (value == null)
                        {
                            returnVal = System.Data.SqlTypes.SqlDecimal.Null;
                        }
                        else
                        {
                            // Commas are treated as group separators and the dot as the decimal
                            // point, because parsing uses the invariant culture: "1,234.5" gives
                            // 1234.5.
                            if (value.Contains(','))
                                value = value.Replace(",", "");
                            returnVal = decimal.Parse(value, CultureInfo.InvariantCulture);
                        }
                        break;
                    case "System.Double":
                        if (value == null)
                        {
                            returnVal = System.Data.SqlTypes.SqlDouble.Null;
                        }
                        else
                        {
                            // Same comma stripping and invariant parsing as decimal, so "2,500.25"
                            // gives 2500.25 as a double.
                            if (value.Contains(','))
                                value = value.Replace(",", "");
                            returnVal = double.Parse(value, CultureInfo.InvariantCulture);
                        }
                        break;
                    case "System.Int32":
                        if (value == null)
                        {
                            returnVal = System.Data.SqlTypes.SqlInt32.Null;
                        }
                        else
                        {
                            // Same stripping as Int64: "2,000" gives 2000. A value beyond the int
                            // range, such as "3,000,000,000", throws OverflowException and the
                            // input text is returned.
                            if (value.Contains(','))
                                value = value.Replace(",", "");
                            if (value.Contains('.'))
                                value = value.Replace(".", "");
                            returnVal = int.Parse(value);
                        }
                        break;
                    case "System.Single":
                        if (value == null)
                        {
                            returnVal = System.Data.SqlTypes.SqlSingle.Null;
                        }
                        else
                        {
                            // Parsed with the current culture and written back as unquoted text,
                            // so "1.50" comes back as "1.5" under a culture that uses a dot.
                            returnVal = Single.Parse(value);
                            returnVal = string.Format("{0}", returnVal);
                        }
                        break;
                    case "System.Int16":
                        if (value == null)
                        {
                            returnVal = System.Data.SqlTypes.SqlInt16.Null;
                        }
                        else
                        {
                            if (value.Contains(','))
                                value = value.Replace(",", "");
                            if (value.Contains('.'))
                                value = value.Replace(".", "");
                            // After stripping, the value must fit -32768..32767. "40,000" becomes
                            // 40000, which throws, so the input text is returned.
                            returnVal = short.Parse(value);
                        }
                        break;
                    case "System.TimeSpan":
                        if (value == null)
                        {
                            // Unlike the other cases, null gives TimeSpan.Zero rather than a
                            // SqlTypes null. "1:30" parses as one and a half hours and comes back
                            // as "'01:30:00'".
                            returnVal = TimeSpan.Zero;
                        }
                        else
                        {
                            returnVal = TimeSpan.Parse(value);
                            returnVal = string.Format("'{0}'", returnVal);
                        }
                        break;
                    case "System.Byte":
                        if (value == null)
                        {
                            returnVal = System.Data.SqlTypes.SqlByte.Null;
                        }
                        else
                        {
                            // Accepts only 0..255 in the current culture: "255" gives "'255'",
                            // while "256" throws and the input text is returned.
                            returnVal = Byte.Parse(value);
                            returnVal = string.Format("'{0}'", returnVal);
                        }
                        break;
                    case "System.Guid":
                        if (value == null)
                        {
                            returnVal = System.Data.SqlTypes.SqlGuid.Null;
                        }
                        else
                        {
                            // Parsing normalises the text to the lowercase hyphenated form before
                            // it is quoted, so braces or upper case in the input are not kept.
                            returnVal = Guid.Parse(value);
                            returnVal = string.Format("'{0}'", returnVal);
                        }
                        break;

                    default:
                        // System.String and any unrecognised type name land here. Non-null values
                        // are wrapped in quotes after the earlier doubling, so it's becomes
                        // 'it''s'.
                        if (value == null)
                        {
                            returnVal = System.Data.SqlTypes.SqlString.Null;
                        }
                        //wrap the value in single quotes
                        else
                        {
                            returnVal = value;
                            returnVal = string.Format("'{0}'", returnVal);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ConvertValueToDbType", ex.Message);
            }
            // The result is typed object, so callers get a long, bool, string or SqlTypes null
            // depending on dbDataType and on whether parsing succeeded.
            return returnVal;
        }

        #endregion

        #region Shows The Proxy Form if the there is a Proxy

        private bool CheckProxy()
        {
            // True only when the default proxy has an Address with a non-empty absolute URI. Any
            // exception, such as a null Address, gives false.
            bool proxyValue = false;
            try
            {

                //Check for the Proxy
                if (WebProxy.GetDefaultProxy().Address.AbsoluteUri != string.Empty)
                {
                    proxyValue = true;
                }

            }
            catch (Exception)
            {
                proxyValue = false;
            }

            return proxyValue;
        }

        private void ProcessStatusUpdater_ProcessStarted(object sender, Pelvera.Office.Application.UI.ProcessStartEventArgs e)
        {
            // The status window is made cancellable and set to marquee mode for every process.
            // Only a process named exactly "Last Logon" then starts the last-logon lookup.
            statusUpdater.CanCancel = true;
            statusUpdater.MarqueeStyle = true;
            try
            {
                String ProcssName = e.ProcessName;
                if (ProcssName == "Last Logon")
                {
                    GetLastLogonTime_(); //Get Last logon Time from user collection
                }
            }
            catch (Exception)
            {
            }
        }


        private void ProcessStatusUpdater_ProcessCanceled(object sender, Pelvera.Office.Application.UI.ProcessCancelEventArgs e)
        {

        }

        #endregion Shows The Proxy Form if the there is a Proxy

        #region To Display user already selected before
        //To Select Users Which Are Selected One By One
        private void LoadExistingRecipients()
        {
            // Re-ticks rows for users already in UserSelectionColl. The current rows are copied,
            // the list is detached, matching rows get colItem set, and the same objects are
            // attached again so the view rebuilds from the changed values.
            try
            {
                //Get All Users in the table and select one by one and Get wahetr all users are selected
                //THen update checked value or not 
                List<string> UserCol = new List<string>();
                int ObjCount = 0;

                List<ListviewCol> Listviewcollection = new List<ListviewCol>();

                // Items is read and ItemsSource changed inside Invoke, so the method also works
                // when called from a worker thread.
                this.Dispatcher.Invoke(new System.Action(() =>
                {
                    Listviewcollection.AddRange(lvUsers.Items.Cast<ListviewCol>());
                    lvUsers.ItemsSource = null;
                }));

                //Get SMTP Addresses in local list for faster seek
                List<string> users = new List<string>();
                // Keys are lowercased so the match below ignores case: USER@x and user@x count as
                // the same address.
                foreach (KeyValuePair<string, string[]> usercoll in UserSelectionColl)
                {
                    users.Add(usercoll.Key.ToString().ToLower());
                }

                //Arrange the records in order of the recipient name (Default View)
                this.Dispatcher.Invoke(new System.Action(() =>
                {
                    foreach (ListviewCol item in Listviewcollection)
                    {
                        // Rows are ticked by changing their objects, not by adding to
                        // UserCollection. UserCol and ObjCount are filled here but not read
                        // afterwards.
                        if (users.Contains(item.MBEmailAddress.ToLower()))
                        {
                            UserCol.Add(item.MBEmailAddress.ToString());
                            item.colItem = true;
                            ObjCount++;
                        }
                    }
                    lvUsers.ItemsSource = Listviewcollection;
                }));
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("RecipientPicker", "LoadExistingRecipients", ex.Message);
            }
        }

        #endregion To Display user already selected before

        #region UI Events and related methods
        /// <summary>
        /// A hand cursor overrides all others while the pointer is over a list item. Clearing the
        /// override on leave returns control to each element's own cursor.
        /// </summary>
        private void lbitem_MouseEnter(object sender, MouseEventArgs e) { Mouse.OverrideCursor = Cursors.Hand; }

        private void lbitem_MouseLeave(object sender, MouseEventArgs e) { Mouse.OverrideCursor = null; }

        /// <summary>
        /// ListView Selection Changed Event
        /// </summary>
        /// <param name="sender">Sender Object</param>
        /// <param name="e">MouseButton Event Arguments</param>
        private void ListBoxChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Save Users to Collection While CHecking
        /// </summary>
        /// <param name="sender">Sender Object</param>
        /// <param name="e">RoutedEven args</param>
        private void SaveUserWhileChecked(object sender, RoutedEventArgs e)
        {
            // The sender must be a CheckBox with a non-null Tag. Only rows whose MBTag equals that
            // Tag and whose colItem is already true are added.
            CheckBox chkBox = sender as CheckBox;
            string Tagval = chkBox.Tag.ToString();
            var mycolloection = from ListviewCol obj in lvUsers.Items where (obj.colItem == true) && (obj.MBTag == Tagval) select obj;
            if (mycolloection.ToList().Count > 0)
            {
                foreach (var selectedItems in mycolloection.ToList())
                {
                    //Add Items to Collection Only if it does not exists doesnot any user generates alert 
                    if (!UserCollection.ContainsKey(selectedItems.MBEmailAddress))
                        UserCollection.Add(selectedItems.MBEmailAddress, new string[4] { selectedItems.MBName, selectedItems.MBDistingName, selectedItems.MBAlias, selectedItems.MBIdentity });
                }
            }

            //Check Whether All Users are being Checked then Check the Check Small box (Main Checkbox)
            if (lvUsers.Items.Count == UserCollection.ToList().Count)
            {
                //Since Unchecking and checking the checkbox alsoo invokes the unchecjing and checking event
                //we need to uncheck and check the checkbox programatically before check being checked
                chkSelectAll.Checked -= chkUfolders_Checked;
                chkSelectAll.IsChecked = true;
                chkSelectAll.Checked += chkUfolders_Checked;
            }

            //Update Status Bar
            lblSelectedCount.Content = string.Format("{0} user(s) selected.", UserCollection.Count);
        }

        /// <summary>
        /// Remove Users From Collection WHile Being UnChecked
        /// </summary>
        /// <param name="sender">Sender Object</param>
        /// <param name="e">RoutedEvent Arguments</param>
        private void RemoveUserWhileUnChecked(object sender, RoutedEventArgs e)
        {
            // Mirrors SaveUserWhileChecked and relies on the same Tag-to-MBTag match between the
            // checkbox and its row.
            CheckBox chkBox = sender as CheckBox;
            string Tagval = chkBox.Tag.ToString();
            // The query also requires colItem == false, so an untick removes users only if their
            // row no longer counts as ticked.
            var mycolloection = from ListviewCol obj in lvUsers.Items where (obj.colItem == false) && (obj.MBTag == Tagval) select obj;
            if (mycolloection.ToList().Count > 0)
            {
                foreach (var selectedItems in mycolloection.ToList())
                {
                    //Remove Items from Collection
                    UserCollection.Remove(selectedItems.MBEmailAddress);
                }
            }

            // Any gap between the row count and the selection count unticks select-all without
            // running its handler. With 5 rows, unticking one leaves 4 selected, so the box is
            // cleared.
            if (lvUsers.Items.Count != UserCollection.ToList().Count)
            {
                chkSelectAll.Unchecked -= chkUfolders_Unchecked;
                chkSelectAll.IsChecked = false;
                chkSelectAll.Unchecked += chkUfolders_Unchecked;
            }
            // The status text follows UserCollection, so it is correct even when select-all is
            // left unchanged.
            lblSelectedCount.Content = string.Format("{0} user(s) selected.", UserCollection.Count);

        }

        #endregion UI Events and other functions


        #endregion Function
    }
}

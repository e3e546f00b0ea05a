/*
 * Drives the main window's recipient picker. Each picker handler first calls loadingInitial to
 * empty the list and lock the picker panel. It then sets the shared Reports code and
 * cacheTableName and fills lvwSelectedUsers in one of three ways: through a BackgroundWorker,
 * through a modal selection dialog, or through LoadAnalyticsRecords. LoadAnalyticsRecords reads
 * the database settings, turns SelectedListBoxItem into a filter and asks one of three query
 * helpers (SQL Server, OLE DB, SQLite) for the newest cache session of that table. Rows are
 * deduplicated by e-mail address before binding, and the row-count wording depends on Reports.
 * GetDateRange separately turns a preset period label into display date text.
 */
using GroupSelectionDialog = MailboxPermission.GroupSelectionDialog;
using UserAttributeMain = IxneVio.UserAttributeMain;
using ListviewCol = IxneVio.ListviewCol;
using Microsoft.Win32;
using MailboxPermission;
using MailArchiver;
using MailSuite.Support;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net.NetworkInformation;
using System.Security;
using System.Security.AccessControl;
using System.Text.RegularExpressions;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using Pelvera.Office.Application.Logging;
using Pelvera.Office.Application.Security;
using Application = System.Windows.Application;
using ComboBox = System.Windows.Controls.ComboBox;
using ListBox = System.Windows.Controls.ListBox;
using Window = System.Windows.Window;

namespace Mail_Analytics
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Methods

        /// <summary>
        /// Matches the label case-insensitively and returns dates taken at midnight through .Date
        /// and formatted by DateTime.ToString in the current culture. Ranges are joined as "start
        /// to end". Unrecognised labels come back unchanged, and a null value throws at ToLower.
        /// </summary>
        public string GetDateRange(string value)
        {
            string newDateRange = string.Empty;
            switch (value.ToLower())
            {
                #region Selected Days Selection

                // Single-day presets give one date string, not a range.
                case "yesterday":
                    DateTime yesterday =
                        DateTime.Now.AddDays(-1);
                    newDateRange = yesterday.Date.ToString();
                    break;
                case "today":
                    DateTime today =
                        DateTime.Now;
                    newDateRange = today.Date.ToString();
                    break;


                // Spans eight calendar days inclusive. Run on day 10 of a month, the text runs
                // from day 3 to day 10.
                case "in the last 7 days":
                    DateTime addDays =
                        DateTime.Now.AddDays(-7);
                    newDateRange = string.Format("{0} to {1}"
                        , addDays.Date.ToString()
                        , DateTime.Now.Date.ToString());
                    break;

                #endregion

                #region Selected Weeks Selection

                case "last week":
                    // Weeks run Sunday to Saturday, whatever the culture's first day of week is.
                    // The loop walks back from today to the most recent Sunday, or stays put if
                    // today is Sunday.
                    DayOfWeek selectedDay = DayOfWeek.Sunday;
                    DateTime startWeek = DateTime.Today;

                    while (startWeek.DayOfWeek != selectedDay)
                        startWeek = startWeek.AddDays(-1.0);

                    // Example: run on a Wednesday, startWeek lands three days back on Sunday. The
                    // range is the Sunday seven days before that through the Saturday just before
                    // startWeek.
                    DateTime lastWeek =
                        startWeek.AddDays(-7);
                    DateTime lastEndWeek =
                        startWeek.AddDays(-1);
                    newDateRange = string.Format("{0} to {1}"
                        , lastWeek.Date.ToString()
                        , lastEndWeek.Date.ToString());
                    break;

                case "this week":
                    DayOfWeek sameDay = DayOfWeek.Sunday;
                    DateTime startDuration = DateTime.Today;

                    while (startDuration.DayOfWeek != sameDay)
                        startDuration = startDuration.AddDays(-1.0);

                    // The end is start plus six days, the coming Saturday, so the range can
                    // include days that have not happened yet.
                    DateTime endDuration =
                        startDuration.AddDays(6);
                    newDateRange = string.Format("{0} to {1}"
                        , startDuration.Date.ToString()
                        , endDuration.Date.ToString());
                    break;

                #endregion

                #region Selected Month Selection

                case "last month":
                    // Only Year and Month of the shifted date are used, so the day clamping
                    // AddMonths does when today is the 31st has no effect on the result.
                    DateTime previousMonth = DateTime.Now.AddMonths(-1);
                    DateTime startDateLastMonth =
                        new DateTime(previousMonth.Year,
                            previousMonth.Month, 1);
                    // DaysInMonth gives the real last day: 29 for February in a leap year, 28
                    // otherwise, and 30 for April.
                    DateTime endDateLastMonth =
                        new DateTime(previousMonth.Year,
                            previousMonth.Month,
                            DateTime.DaysInMonth(previousMonth.Year,
                                previousMonth.Month));
                    newDateRange = string.Format("{0} to {1}",
                        startDateLastMonth.Date.ToString(),
                        endDateLastMonth.Date.ToString());
                    break;

                case "this month":
                    // Covers the whole current month, including days not yet reached.
                    DateTime startDate =
                        new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                    DateTime endDate =
                        new DateTime(DateTime.Now.Year,
                            DateTime.Now.Month,
                            DateTime.DaysInMonth(DateTime.Now.Year,
                                DateTime.Now.Month));
                    newDateRange = string.Format("{0} to {1}",
                        startDate.Date.ToString(),
                        endDate.Date.ToString());
                    break;

                #endregion

                #region Default Case

                // Unrecognised text passes through with its original casing, because only the
                // switch key was lowercased.
                default:
                    newDateRange = value;
                    break;

                    #endregion
            }

            return newDateRange;
        }

        #endregion

        #region Events

        #region Generic Method

        /// <summary>
        /// Returns the picker panel to its idle state after a load. It hides the progress
        /// indicators, drops the amu reference and sets controls for an empty or filled list from
        /// the current item count. Row-count text is set only for Reports 0, 2 and 4. For any other
        /// code, such as the 5 several handlers use, the label keeps whatever it last held.
        /// </summary>
        void ResetListBoxItems()
        {
            #region Setting Visibility

            pbStatus.Visibility = Visibility.Hidden;
            lblStatus.Visibility = Visibility.Collapsed;
            btnRefreshUser.IsEnabled = true;

            if (amu != null)
                amu = null;

            // With no items, select-all and search are disabled and the no-data label is scrolled
            // into view. generatebutton is enabled only in the filled branch; the empty branch
            // leaves it in its current state.
            if (lvwSelectedUsers.Items.Count == 0)
            {
                lblNoDataFound.Visibility = Visibility.Visible;
                lblNoDataFound.BringIntoView();
                lblRowCount.Content = string.Empty;
                ChkSelectAll.IsEnabled = false;
                btnSearchUser.IsEnabled = false;
            }
            else
            {
                lblNoDataFound.Visibility = Visibility.Collapsed;
                generatebutton.IsEnabled = true;
                ChkSelectAll.IsEnabled = true;
                btnSearchUser.IsEnabled = true;
            }

            spLastUpdated.Visibility = Visibility.Visible;
            lblLastUpdatedTime.Visibility = Visibility.Visible;
            spUserPickers.IsEnabled = true;
            pbStatus.IsIndeterminate = false;
            lblRowCount.Visibility = Visibility.Visible;

            #endregion

            #region Setting Found Content

            // Convert.ToInt16(2) compares the same as the literal 2. The wording follows the
            // Reports code the calling handler set.
            if (Reports == 0)
                lblRowCount.Content = string.Format("{0} mailbox(es) found.",
                    lvwSelectedUsers.Items.Count);
            else if (Reports == Convert.ToInt16(2))
                lblRowCount.Content = string.Format("{0} group(s) found.",
                    lvwSelectedUsers.Items.Count);
            else if (Reports == Convert.ToInt16(4))
                lblRowCount.Content = string.Format("{0} public folder(s) found.",
                    lvwSelectedUsers.Items.Count);

            #endregion
        }

        /// <summary>
        /// Puts the view into loading state before a picker handler fetches data. It unbinds the
        /// list, empties UserCollection, locks spUserPickers until a loader re-enables it, and
        /// resets the deleted-items option to unchecked and visible. The public-folder handler
        /// hides that option again afterwards.
        /// </summary>
        void loadingInitial()
        {
            lblRowCount.Visibility = Visibility.Collapsed;
            lblNoDataFound.Visibility = Visibility.Collapsed;
            spLastUpdated.Visibility = Visibility.Visible;
            lblLastUpdatedTime.Visibility = Visibility.Visible;
            btnRefreshUser.IsEnabled = true;
            lvwSelectedUsers.ItemsSource = null;
            UserCollection.Clear();
            spUserPickers.IsEnabled = false;
            chkIncludeDeletedItems.IsChecked = false;
            chkIncludeDeletedItems.Visibility = Visibility.Visible;
            // The Unchecked handler is detached while the box is cleared and reattached
            // afterwards, so this programmatic reset does not run ChkSelectAll_Unchecked. The
            // order of these three lines matters.
            ChkSelectAll.Unchecked -= ChkSelectAll_Unchecked;
            ChkSelectAll.IsChecked = false;
            ChkSelectAll.Unchecked += ChkSelectAll_Unchecked;
        }

        #endregion

        /// <summary>
        /// Loads the full mailbox list on a background worker. MailboxReport picks between two
        /// cache tables and two Reports codes, which later decide the row-count wording.
        /// </summary>
        private void btnAllUsers_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                #region Mailbox Analytics

                loadingInitial();
                if (MailboxReport == true)
                {
                    Reports = 0;
                    cacheTableName = "Cache_Mailbox";
                }
                else
                {
                    // Code 5 gets no row-count wording from ResetListBoxItems.
                    Reports = Convert.ToInt16(5);
                    cacheTableName = "Cache_User_Mailbox";
                }
                // GenerateReport runs synchronously on the UI thread before the worker starts.
                GenerateReport();
                RefreshAllUsers = true;
                SelectedListBoxItem = "All Mailboxes";
                // A new worker is created on every click, so handlers from an earlier click stay
                // on the old instance and are never attached twice to one worker.
                backgroundworker_getusers = new BackgroundWorker();
                backgroundworker_getusers.DoWork += Worker_DoWork;
                backgroundworker_getusers.RunWorkerCompleted +=
                     Worker_RunWorkerCompleted;
                // RunWorkerAsync returns at once; the worker's completed handler finishes the UI
                // update.
                backgroundworker_getusers.RunWorkerAsync();
                #endregion

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName,
                "AllUsers_MouseUp", ex.Message);
            }
        }

        /// <summary>
        /// Same pattern as the all-mailbox handler, but it calls EnumerateRecipients first and runs
        /// ExtractDataSection on its own worker, with completion going to
        /// ExtractDataSectionWorkerCompleted.
        /// </summary>
        private void btnAdminRoleUsers_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                #region Admin Role Users
                loadingInitial();
                Reports = Convert.ToInt16(5);
                cacheTableName = "Cache_Admin1_RoleMembers";
                EnumerateRecipients();
                RefreshAdminRoleUsers = true;
                SelectedListBoxItem = "Admin Role Users";
                adminRoleWorker = new BackgroundWorker();
                adminRoleWorker.DoWork += ExtractDataSection;
                adminRoleWorker.RunWorkerCompleted +=
                    ExtractDataSectionWorkerCompleted;
                adminRoleWorker.RunWorkerAsync();

                #endregion
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName,
                "AdminRoleUsers_MouseUp", ex.Message);
            }
        }

        /// <summary>
        /// Lets the user pick groups in a modal dialog, then lists their members synchronously on
        /// the UI thread. The selected groups become an OR filter for GetUsersFromGroups, and the
        /// returned rows are deduplicated by e-mail address before binding.
        /// </summary>
        private void btnGroupUsers_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                #region Group Users

                loadingInitial();
                Reports = Convert.ToInt16(5);
                cacheTableName = "Cache_AllGroups";
                EnumerateRecipients();

                // Refresh is disabled for this source, and nothing in this handler turns it back
                // on.
                btnRefreshUser.IsEnabled = false;
                RefreshGroupUsers = true;
                SelectedListBoxItem = "Group Users";
                GroupSelectionDialog userListDlg =
                        new GroupSelectionDialog();
                // Enables Windows Forms visual styles before the dialog opens. Making the main
                // window the owner keeps the modal dialog above it.
                System.Windows.Forms.Application.EnableVisualStyles();
                userListDlg.Owner = System.Windows.Application.Current.MainWindow;
                userListDlg.UserName = Valuestore.UserName;
                userListDlg.Password = Valuestore.Password;
                // The dialog receives the collection from the previous pick. After closing, it
                // exposes the new choice through the static SelectedGroupColl, which is read
                // below.
                userListDlg.GroupColl = GroupsCollection;
                userListDlg.RefreshGroups = RefreshGroupUsers;
                // ShowDialog blocks until the dialog closes, so everything below sees the final
                // selection.
                userListDlg.ShowDialog();
                RefreshGroupUsers = true;
                spUserPickers.IsEnabled = true;
                // DT is replaced with an empty table before the selection check, so cancelling or
                // selecting nothing goes straight to the no-data branch and never shows old rows.
                DT = new DataTable();
                if (GroupSelectionDialog.SelectedGroupColl != null &&
                    GroupSelectionDialog.SelectedGroupColl.Count > 0)
                {
                    cacheTableName = "Cache_GroupUsers";
                    string condition = string.Empty;

                    // The selection is kept in GroupsCollection so that the next dialog opens with
                    // it.
                    GroupsCollection =
                        GroupSelectionDialog.SelectedGroupColl;

                    foreach (var item in GroupSelectionDialog.SelectedGroupColl)
                    {
                        // The first entry of each selected item's value is the filter operand.
                        // Single quotes are doubled so the text stays a single SQL string literal.
                        string objectType = item.Value[0];

                        if (!string.IsNullOrEmpty(objectType) &&
                            objectType.ToString().Contains("'"))
                            objectType = objectType.ToString()
                                .Replace("'", "''");

                        // Example: entries Sales and Ops' Desk give [ObjectType] = 'Sales' OR
                        // [ObjectType] = 'Ops'' Desk'.
                        if (string.IsNullOrEmpty(condition))
                            condition =
                                string.Format("[ObjectType] = '{0}'",
                                objectType);
                        else
                            condition +=
                                string.Format(" OR [ObjectType] = '{0}'",
                                objectType);
                    }
                    // GetUsersFromGroups fills DT through the ref parameter; the loop below reads
                    // its first six columns by position.
                    GetUsersFromGroups(condition,
                        ref DT);
                }

                // This handler runs on the UI thread, so Dispatcher.Invoke runs the delegate
                // inline. The old binding is dropped before the new list is built.
                Dispatcher.Invoke(new Action(() =>
                        {
                            lvwSelectedUsers.ItemsSource = null;
                        }));

                if (DT.Rows.Count > 0)
                {
                    lblNoDataFound.Visibility = Visibility.Collapsed;
                    List<ListviewCol> Listviewcollection = new List<ListviewCol>();
                    List<string> unqueMailbox = new List<string>();
                    // Columns 0 to 5 map to MBName, MBEmailAddress, MBDistingName, MBAlias,
                    // MBIdentity and MBType. Rows whose column 1 was already seen are skipped, so
                    // the first row for an address wins.
                    foreach (DataRow row in DT.Rows)
                    {
                        // A row that throws is logged under GetUsersFromGroups and skipped, and
                        // the rest of the list is still built.
                        try
                        {
                            bool lstItem = false;
                            string lstName = row[0].ToString();
                            string lstEmailAddr = row[1].ToString();
                            string lstDistName = row[2].ToString();
                            string lstAlias = row[3].ToString();
                            string lstIdentity = row[4].ToString();
                            string lstAccountType = row[5].ToString();
                            // Every item starts unchecked, with MBColor set to No.
                            string lstColor = "No";
                            if (!unqueMailbox.Contains(lstEmailAddr))
                            {
                                unqueMailbox.Add(lstEmailAddr);
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    Listviewcollection.Add(new ListviewCol()
                                    {
                                        Tag = lstEmailAddr,
                                        MBItem = lstItem,
                                        MBName = lstName,
                                        MBEmailAddress = lstEmailAddr,
                                        MBDistingName = lstDistName,
                                        MBAlias = lstAlias,
                                        MBIdentity = lstIdentity,
                                        MBType = lstAccountType,
                                        MBColor = lstColor
                                    });
                                }));
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName,
                                    "GetUsersFromGroups", ex.Message);
                        }
                    }
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        lvwSelectedUsers.ItemsSource = Listviewcollection;
                    }));
                    Dispatcher.Invoke(new Action(() =>
                    {
                        lblLastUpdatedTime.Content = lastUpdatedTime.ToString();
                        generatebutton.IsEnabled = true;
                        ChkSelectAll.IsEnabled = true;
                        btnSearchUser.IsEnabled = true;
                        lblRowCount.Visibility = Visibility.Visible;
                        pbStatus.Visibility = Visibility.Hidden;
                        // The count reads "selected of total" and uses UserCollection, which
                        // loadingInitial emptied at the start of this handler.
                        lblRowCount.Content = string.Format("{0} selected of {1}.",
                                UserCollection.Count, lvwSelectedUsers.Items.Count);
                    }));
                }
                else
                {
                    // With nothing to show, the list stays unbound and the no-data label is
                    // scrolled into view.
                    lblNoDataFound.Visibility = Visibility.Visible;
                    lblNoDataFound.BringIntoView();
                }
                #endregion
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName,
                "GroupUsers_MouseUp", ex.Message);
            }
        }

        /// <summary>
        /// Mobile-device list: same pattern as the admin-role handler, running UpdateStatusSection
        /// on its own worker.
        /// </summary>
        private void btnMobileDeviceUsers_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                #region Mobile Device Users

                loadingInitial();
                Reports = Convert.ToInt16(5);
                cacheTableName = "Cache_MobileDevices";
                EnumerateRecipients();
                RefreshMobileDeviceUsers = true;
                SelectedListBoxItem = "Mobile Devices";
                mobileDevicesWorker = new BackgroundWorker();
                mobileDevicesWorker.DoWork += UpdateStatusSection;
                mobileDevicesWorker.RunWorkerCompleted +=
                    UpdateStatusSectionWorkerCompleted;
                mobileDevicesWorker.RunWorkerAsync();

                #endregion

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName,
                "MobileDeviceUsers_MouseUp", ex.Message);
            }
        }

        /// <summary>
        /// Makes sure licence and user data are loaded, lets the user build an attribute filter in
        /// a dialog, then lists matching users from the cache or from a background query.
        /// </summary>
        private void btnAttributesUsers_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                #region Attribute User

                loadingInitial();
                SelectedListBoxItem = "User Attributes";

                btnRefreshUser.IsEnabled = false;
                attachsearch = new UserAttributeMain();

                // The licence dialog opens only when no organisation info is loaded yet. Its
                // result is read from the static orgInfoColl straight afterwards.
                if (FetchLicense.orgInfoColl.Count == 0)
                {
                    fetchLicense.featurename = "Fetch License";
                    fetchLicense.ShowDialog();
                }

                attachsearch.LoadOrgLicenseInCombo(FetchLicense.orgInfoColl);
                // A failure around the user-fetch dialog is logged, and the handler still goes on
                // to the attribute dialog.
                try
                {
                    FetchUsers userReports = new FetchUsers();
                    if (FetchUsers.userInfoColl.Count == 0)
                        userReports.ShowDialog();
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName,
                    "AttributeUsers_MouseUp", ex.Message);
                }


                System.Windows.Forms.Application.EnableVisualStyles();
                attachsearch.Owner = System.Windows.Application.Current.MainWindow;
                attachsearch.IncludeAllUsers = true;
                // The attribute dialog is modal, and IncludeAllUsers is set before it opens.
                attachsearch.ShowDialog();

                spUserPickers.IsEnabled = true;
                // The dialog's static flags are copied into the window's own. If neither is set,
                // the window keeps its previous AND/OR values.
                if (UserAttributeMain.ANDCondition)
                {
                    ANDCondition = true;
                    ORCondition = false;
                }
                else if (UserAttributeMain.ORCondition)
                {
                    ANDCondition = false;
                    ORCondition = true;
                }

                Dispatcher.Invoke(new Action(() =>
                        {
                            lvwSelectedUsers.ItemsSource = null;
                        }));

                // Only a dialog that produced at least one mapping leads to a load. Otherwise the
                // view is reset and the no-data label is shown.
                if (UserAttributeMain.itemmappingList != null &&
                    UserAttributeMain.itemmappingList.mappingDetails.Count > 0)
                {
                    // Set when the background worker takes over, so the synchronous cache path
                    // below is skipped. Here it is an ordinary local variable.
                    bool await = false;
                    lblNoDataFound.Visibility =
                        Visibility.Collapsed;
                    Reports = Convert.ToInt16(5);
                    cacheTableName = "Cache_UserAttributeMailbox";
                    // DT is read as it stands after EnumerateRecipients returns.
                    EnumerateRecipients();

                    // Cached rows trigger the prompt only while RefreshUserAttributes is false.
                    // Answering No clears DT and forces a fresh query. Answering Yes sets the
                    // flag, so later visits use the cache without asking.
                    if (DT.Rows.Count > 0 &&
                        !Valuestore.RefreshUserAttributes)
                    {
                        if (System.Windows.MessageBox.Show(
                            "Do you want to load users from local database?",
                            "Users", MessageBoxButton.YesNo, MessageBoxImage.Question)
                            == MessageBoxResult.No)
                        {
                            DT.Clear();
                        }
                        else
                        {
                            Valuestore.RefreshUserAttributes = true;
                        }
                    }

                    // An empty DT, whether there was no cache or the user answered No, starts
                    // GetUsersByAttributes on a worker. The flag is set so the next visit does not
                    // prompt.
                    if (DT.Rows.Count == 0)
                    {
                        await = true;
                        Valuestore.RefreshUserAttributes = true;
                        attributesWorker = new BackgroundWorker();
                        attributesWorker.DoWork += GetUsersByAttributes;
                        attributesWorker.RunWorkerCompleted +=
                            attributesworker_RunWorkerCompleted;
                        attributesWorker.RunWorkerAsync();
                    }

                    if (!await &&
                        DT.Rows.Count > 0)
                    {
                        // The Windows Forms wait cursor brackets the synchronous build in
                        // GetuserForAttributes, then ResetListBoxItems restores the controls.
                        System.Windows.Forms.Cursor.Current =
                            System.Windows.Forms.Cursors.WaitCursor;

                        GetuserForAttributes(DT);

                        System.Windows.Forms.Cursor.Current =
                            System.Windows.Forms.Cursors.Default;

                        ResetListBoxItems();
                    }
                }
                else
                {
                    // ResetListBoxItems already shows the no-data label for an empty list. The two
                    // lines after it make the label visible and scroll it into view whatever the
                    // item count.
                    this.Dispatcher.Invoke(new Action(() =>
                        {
                            ResetListBoxItems();
                            lblNoDataFound.Visibility =
                                Visibility.Visible;
                            lblNoDataFound.BringIntoView();
                        }));
                }
                #endregion
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName,
                "AttributesUsers_MouseUp", ex.Message);
            }
        }

        /// <summary>
        /// Cache-only load. The three mailbox handlers share one table and differ only in
        /// SelectedListBoxItem, which LoadAnalyticsRecords turns into the row filter; this one
        /// applies no filter.
        /// </summary>
        private void lstAllMailboxes_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                #region Mailbox Analytics

                loadingInitial();
                Reports = 0;
                SelectedListBoxItem = "All Mailboxes";
                cacheTableName = "Cache_Analytics_Mailbox";
                LoadAnalyticsRecords();

                #endregion

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName,
                "lstAllMailboxes_MouseUp", ex.Message);
            }
        }

        /// <summary>
        /// Leads to rows whose ObjectType is stored as the text False.
        /// </summary>
        private void lstMailboxes_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                #region Mailbox Analytics

                loadingInitial();
                Reports = 0;
                SelectedListBoxItem = "Mailboxes";
                cacheTableName = "Cache_Analytics_Mailbox";
                LoadAnalyticsRecords();

                #endregion

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName,
                "lstAllMailboxes_MouseUp", ex.Message);
            }
        }

        /// <summary>
        /// Leads to rows whose ObjectType is stored as the text True.
        /// </summary>
        private void lstSharedMailboxes_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                #region Mailbox Analytics

                loadingInitial();
                Reports = 0;
                SelectedListBoxItem = "Shared Mailboxes";
                cacheTableName = "Cache_Analytics_Mailbox";
                LoadAnalyticsRecords();

                #endregion

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName,
                "lstSharedMailboxes_MouseUp", ex.Message);
            }
        }

        /// <summary>
        /// Unlike the mailbox handlers, groups load through GenerateReport and Worker_DoWork on a
        /// background worker. Reports 2 selects the group(s) wording.
        /// </summary>
        private void lstDistributionGroups_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                loadingInitial();
                Reports = 2;
                SelectedListBoxItem = "Distribution Groups";
                cacheTableName = "Cache_Analytics_Groups";
                GenerateReport();

                RefreshAllUsers = true;
                backgroundworker_getusers = new BackgroundWorker();
                backgroundworker_getusers.DoWork += Worker_DoWork;
                backgroundworker_getusers.RunWorkerCompleted +=
                     Worker_RunWorkerCompleted;
                backgroundworker_getusers.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName,
                "lstDistributionGroups_MouseUp", ex.Message);
            }
        }

        /// <summary>
        /// Reports 4 selects the public folder(s) wording.
        /// </summary>
        private void lstPublicFolders_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                loadingInitial();
                Reports = 4;
                SelectedListBoxItem = "Public Folders";
                cacheTableName = "Cache_Analytics_PublicFolders";
                // Public folders hide and uncheck the chkIncludeDeletedItems option before loading.
                chkIncludeDeletedItems.IsChecked = false;
                chkIncludeDeletedItems.Visibility = Visibility.Collapsed;
                GenerateReport();

                backgroundworker_getusers = new BackgroundWorker();
                backgroundworker_getusers.DoWork += Worker_DoWork;
                backgroundworker_getusers.RunWorkerCompleted +=
                     Worker_RunWorkerCompleted;
                backgroundworker_getusers.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName,
                "lstPublicFolders_MouseUp", ex.Message);
            }
        }

        /// <summary>
        /// Fills the list from the table named by cacheTableName, using whichever connection type
        /// the database settings give, then sets the labels. Nothing is fetched live; rows come
        /// only from the newest caching session the query helpers return. Callers must set
        /// cacheTableName, SelectedListBoxItem and Reports first.
        /// </summary>
        void LoadAnalyticsRecords()
        {
            try
            {
                // Settings come from an XML file in a subfolder of the log folder. The reader
                // returns the connection object and fills the ref values, which this method does
                // not otherwise use.
                string serverInstance = SPOnlineReporter.GetInventory.getLogFOlder();
                string xmlPath =
                    string.Format("{0}\\{1}\\{2}.XML", serverInstance, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                string server = string.Empty;
                SPOnlineReporter.DatabaseSettings dataBaseSettings =
                    new SPOnlineReporter.DatabaseSettings();

                #region Xml Variable Decalaration && Validate Xml

                string user = string.Empty;
                string password = string.Empty;
                short authentication = 0;
                short mailCachingDays = 0;

                object connectionObj =
                    dataBaseSettings.GetSqlServerSettingsFromXML(
                    xmlPath, ref authentication, ref server, ref user, ref password, ref mailCachingDays, Valuestore.TenantName);

                #endregion

                DataTable recordsTable = new DataTable();
                string condition = string.Empty;

                #region Filter Condition

                // SelectedListBoxItem chooses the filter. An unmatched value, like the two
                // explicit empty cases, leaves it empty, which means every row of the latest
                // session. Distribution Groups compares against the text
                // MailUniversalDistributionGroup.
                if (SelectedListBoxItem == "All Mailboxes")
                {
                    condition = "";
                }
                else if (SelectedListBoxItem == "Mailboxes")
                {
                    condition = string.Format("[ObjectType] = '{0}'", "False");
                }
                else if (SelectedListBoxItem == "Shared Mailboxes")
                {
                    condition = string.Format("[ObjectType] = '{0}'", "True");
                }
                else if (SelectedListBoxItem == "Distribution Groups")
                {
                    condition = string.Format("[ObjectType] = '{0}'", "MailUniversalDistributionGroup");
                }
                else if (SelectedListBoxItem == "Public Folders")
                {
                    condition = "";
                }


                #endregion

                #region Getting Records

                // The provider is chosen from the lowercased type name that ToString gives. SQL
                // Server is tested first, then OLE DB, and anything else is cast to
                // SQLiteConnection, so an unexpected type fails the cast and lands in the catch
                // below. The text sqliteconnection does not contain sqlconnection, so SQLite is
                // not mistaken for SQL Server. Only SQL Server gets the dbo schema prefix.
                if (connectionObj.ToString().ToLower().Contains("sqlconnection"))
                {
                    recordsTable =
                        GetRecordsFromSQL("[dbo].[" + cacheTableName + "]",
                        (SqlConnection)connectionObj, condition);
                }
                else if (connectionObj.ToString().ToLower().Contains("oledbconnection"))
                {
                    recordsTable =
                        GetRecordsFromMDB("[" + cacheTableName + "]",
                        (OleDbConnection)connectionObj, condition);
                }
                else
                {
                    recordsTable =
                        GetRecordsFromSQLite("[" + cacheTableName + "]",
                        (SQLiteConnection)connectionObj, condition);
                }

                #region Clear Existing Items

                // The list and UserCollection are cleared even when the query returned nothing, so
                // the previous source's items never remain.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    this.lvwSelectedUsers.ItemsSource = null;
                    UserCollection.Clear();
                }));

                #endregion

                #endregion

                #region Bind Record to List

                if (recordsTable.Rows.Count > 0)
                {
                    List<ListviewCol> Listviewcollection = new List<ListviewCol>();
                    List<string> lstSelectedMailbox = new List<string>();
                    // The whole build runs inside one Invoke. Rows repeating an address already
                    // seen are skipped, and only name and address are filled, unlike the
                    // group-member path.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        foreach (DataRow row in recordsTable.Rows)
                        {
                            string emailAddress = row[1].ToString();
                            if (lstSelectedMailbox.Contains(emailAddress))
                                continue;

                            lstSelectedMailbox.Add(emailAddress);
                            Listviewcollection.Add(new ListviewCol()
                            {
                                Tag = emailAddress,
                                MBItem = false,
                                MBName = row[0].ToString(),
                                MBEmailAddress = emailAddress,
                                MBColor = "No"
                            });
                        }
                        lvwSelectedUsers.ItemsSource = Listviewcollection;
                    }));
                }

                #endregion

                #region Bind Items to List

                // Mirrors ResetListBoxItems without hiding the progress bar or touching the
                // last-updated panel. The count text is again chosen by Reports.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    #region Showing Message Without Alert mails

                    lblRowCount.Visibility = Visibility.Collapsed;
                    lblNoDataFound.Visibility = Visibility.Collapsed;
                    spUserPickers.IsEnabled = true;
                    btnRefreshUser.IsEnabled = true;
                    btnSearchUser.IsEnabled = true;
                    lblRowCount.Visibility = Visibility.Visible;

                    if (lvwSelectedUsers.Items.Count == 0)
                    {
                        lblNoDataFound.Visibility = Visibility.Visible;
                        lblNoDataFound.BringIntoView();
                        lblRowCount.Content = string.Empty;
                        ChkSelectAll.IsEnabled = false;
                        btnSearchUser.IsEnabled = false;
                    }
                    else
                    {
                        lblNoDataFound.Visibility = Visibility.Collapsed;
                        generatebutton.IsEnabled = true;
                        ChkSelectAll.IsEnabled = true;
                        btnSearchUser.IsEnabled = true;
                    }

                    if (Reports == 0)
                        lblRowCount.Content = string.Format("{0} mailbox(es) found.",
                            lvwSelectedUsers.Items.Count);
                    else if (Reports == 2)
                        lblRowCount.Content = string.Format("{0} group(s) found.",
                            lvwSelectedUsers.Items.Count);
                    else if (Reports == 4)
                        lblRowCount.Content = string.Format("{0} public folder(s) found.",
                            lvwSelectedUsers.Items.Count);

                    #endregion
                }));

                #endregion
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("GroupSelectionDialogMain",
                 "GeGroupsRecipientType", ex.Message);
            }
        }

        /// <summary>
        /// Returns every row carrying the table's highest [Session Index], optionally narrowed by
        /// condition. Example: with [ObjectType] = 'True', the query ends ...FROM
        /// [dbo].[Cache_Analytics_Mailbox]) AND [ObjectType] = 'True'. Table name and condition are
        /// inserted as text, so callers pass them already bracketed and quoted.
        /// </summary>
        DataTable GetRecordsFromSQL(string tableName, SqlConnection connection, string condition)
        {
            DataTable datatable = new DataTable();
            string sessionIndexCondition = string.Empty;

            try
            {
                if (condition != "")
                    sessionIndexCondition = string.Format(" AND {0}", condition);


                SqlCommand sqlCommand = new SqlCommand(
                       string.Format("SELECT * FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0}) {1}",
                       tableName, sessionIndexCondition), connection);

                // Zero means no command timeout, so reading a large cache table is not cut off.
                sqlCommand.CommandTimeout = 0;
                SqlDataAdapter dataAdapter = new SqlDataAdapter(sqlCommand);
                // Fill opens the closed connection itself. On failure the error is logged and the
                // same table object is returned, so callers never receive null.
                dataAdapter.Fill(datatable);
                connection.Close();
                dataAdapter.Dispose();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName,
                "getRecordsFromSql", ex.Message);
            }

            return datatable;
        }

        /// <summary>
        /// Same query and failure handling as GetRecordsFromSQL, sent over OLE DB.
        /// </summary>
        DataTable GetRecordsFromMDB(string tableName, OleDbConnection connection, string condition)
        {
            DataTable datatable = new DataTable();
            string sessionIndexCondition = string.Empty;

            try
            {
                if (condition != "")
                    sessionIndexCondition = string.Format(" AND {0}", condition);


                OleDbCommand oleDBCommand = new OleDbCommand(
                       string.Format("SELECT * FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0}) {1}",
                       tableName, sessionIndexCondition), connection);

                oleDBCommand.CommandTimeout = 0;
                OleDbDataAdapter dataAdapter = new OleDbDataAdapter(oleDBCommand);
                dataAdapter.Fill(datatable);
                connection.Close();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName,
                "getRecordsFromMdb", ex.Message);
            }

            return datatable;
        }

        /// <summary>
        /// Same query, with COLLATE NOCASE after the WHERE clause. When a condition is present it
        /// binds to that condition's final operand, so text such as True matches regardless of
        /// case.
        /// </summary>
        DataTable GetRecordsFromSQLite(string tableName, SQLiteConnection connection, string condition)
        {
            DataTable datatable = new DataTable();
            string sessionIndexCondition = string.Empty;

            try
            {
                if (condition != "")
                    sessionIndexCondition = string.Format(" AND {0}", condition);


                SQLiteCommand sqlLiteCommand = new SQLiteCommand(
                       string.Format("SELECT * FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0}) {1} COLLATE NOCASE",
                       tableName, sessionIndexCondition), connection);

                sqlLiteCommand.CommandTimeout = 0;
                SQLiteDataAdapter dataAdapter = new SQLiteDataAdapter(sqlLiteCommand);
                dataAdapter.Fill(datatable);
                connection.Close();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName,
                "getRecordsFromSQLite", ex.Message);
            }

            return datatable;
        }


        #region ControlMouseHover

        /// <summary>
        /// Shows a hand cursor over a clickable entry. OverrideCursor applies across the whole
        /// application.
        /// </summary>
        void MouseMoveToHand_MouseEnter(object sender, MouseEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
        }

        /// <summary>
        /// Null removes the override, so each element's own cursor applies again.
        /// </summary>
        void MouseMoveToHand_MouseLeave(object sender, MouseEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = null;
        }

        #endregion

        private void lstLang_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {

        }

        #endregion
    }
}

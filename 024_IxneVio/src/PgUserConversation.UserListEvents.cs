/*
 * Fills the list view lvwSelectedConversation with users from several sources: the recipient
 * enumeration, cached tables, the group picker dialog and the attribute picker dialog. It also
 * tracks which users are checked in the page-wide UserCollection, keyed by display name. Each
 * left-panel MouseUp handler first calls SetUIProperties to clear the old list and selection and
 * sets tableName. It then either starts a BackgroundWorker or loads rows on the spot. Rows become
 * ListviewCol items, are deduplicated, sorted by MBName and assigned as ItemsSource through the
 * Dispatcher. The check box handlers keep UserCollection and lblUserCount in step with the list,
 * and GetDateRange and GetCountryCode turn display text into date text and region codes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static Pelvera.Office.Application.Logging.ErrorLog;
using Pelvera.Office.Application.UI;
using System.Data;
using MailSuite.Support;
using System.ComponentModel;
using System.Globalization;
using UserGroupMain = MailboxPermission.GroupSelectionDialog;

namespace IxneVio
{
    /// <summary>
    /// This class insists of all UI events and controls used in Page.
    /// </summary>
    public partial class PgUserConversation : Page
    {
        /// <summary>
        /// Turns filteredUsersColl into list view rows and shows them sorted, along with a "N
        /// user(s) found." count. Every control access goes through Dispatcher.Invoke, so the
        /// method can run off the UI thread. A null list throws at Count, and the outer catch logs
        /// it.
        /// </summary>
        void AddFilteredUserstoListview(List<UsersInformation> filteredUsersColl)
        {
            try
            {

                // An empty collection only shows lblNoobject. The existing ItemsSource and the
                // progress controls are left as they are.
                if (filteredUsersColl.Count > 0)
                {

                    #region adding Users to Listview column

                    //user name and their attributes
                    List<ListviewCol> Listviewcollection = new List<ListviewCol>();
                    // Holds the email addresses already added, so a user is keyed by email here.
                    // The first user with a given address wins, and later ones with the same
                    // address are skipped.
                    List<string> UserCol = new List<string>();

                    foreach (UsersInformation user in filteredUsersColl)
                    {
                        try
                        {
                            bool lstItem = false;
                            // A null DisplayName or EmailAddress throws here. The inner catch logs
                            // it, so only that user is dropped and the loop carries on.
                            string DisplayName = user.DisplayName.ToString();
                            string EmailAddr = user.EmailAddress.ToString();
                            string lstDistName = user.DisplayName.ToString();
                            // UsersInformation supplies only a name and an email, so alias,
                            // identity and account type stay empty for these rows. The colour flag
                            // "No" matches every other row builder in this class.
                            string lstAlias = "";
                            string lstIdentity = "";
                            string lstAccountType = "";
                            string lstColor = "No";

                            if (!UserCol.Contains(EmailAddr))
                            {
                                UserCol.Add(EmailAddr);

                                // Invoke is synchronous, so the item is already in
                                // Listviewcollection before the next user is read.
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    ListviewCol reply = new ListviewCol() { Tag = EmailAddr, MBItem = lstItem, MBName = DisplayName, MBEmailAddress = EmailAddr, MBDistingName = lstDistName, MBAlias = lstAlias, MBIdentity = lstIdentity, MBType = lstAccountType, MBColor = lstColor };
                                    Listviewcollection.Add(reply);
                                }));


                            }
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "AddFilteredUserstoListview", ex.Message);
                        }
                    }

                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        // OrderBy is lazy and the list view enumerates it when bound, so
                        // Items.Count below is the deduplicated total. For example, three users
                        // where two share an email give "2 user(s) found.".
                        lvwSelectedConversation.ItemsSource = Listviewcollection.OrderBy(UserName => UserName.MBName);
                        lblProgress.Visibility = System.Windows.Visibility.Collapsed;
                        Userprogrssbar.Visibility = System.Windows.Visibility.Collapsed;
                        lblUserCount.Visibility = System.Windows.Visibility.Visible;
                        lblUserCount.Content = string.Format("{0} user(s) found.", lvwSelectedConversation.Items.Count);
                    }));

                    #endregion
                }
                else
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        lblNoobject.Visibility = System.Windows.Visibility.Visible;
                    }));
                }

            }
            catch (Exception ex)
            {
                // If the exception is raised before the final Invoke, the progress bar and label
                // stay visible.
                ActiveErrorLogWriter.WriteToLog(ModuleName, "AddFilteredUserstoListview", ex.Message);
            }
        }

        // To get the country code from country name
        string GetCountryCode(string fullName)
        {
            // Returns string.Empty when no region's English name equals fullName exactly; the
            // comparison is case-sensitive. For example, "Germany" gives "DE", while "germany"
            // gives "".
            string value = string.Empty;
            try
            {
                // Many cultures share one region, and the break stops at the first match, so each
                // region name resolves to one code.
                foreach (CultureInfo ci in CultureInfo.GetCultures(CultureTypes.SpecificCultures | CultureTypes.InstalledWin32Cultures))
                {
                    try
                    {
                        // The RegionInfo(int) constructor throws ArgumentException for some LCIDs.
                        // The inner catch logs that culture and moves on to the next one.
                        RegionInfo ri = new RegionInfo(ci.LCID);
                        if (ri.EnglishName == fullName)
                        {
                            value = ri.TwoLetterISORegionName;
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        ActiveErrorLogWriter.WriteToLog(ModuleName, "GetCountryCode", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetCountryCode", ex.Message);
            }
            return value;
        }

        // To get the date range for user conversation
        public string GetDateRange(string value)
        {
            // The phrase is matched case-insensitively. Single days return one DateTime.ToString()
            // value, which includes a midnight time part in the current culture's format. Ranges
            // return "start to end", and any other text is returned unchanged. A null value throws
            // at ToLower, and this method has no catch.
            string Date = string.Empty;
            switch (value.ToLower())
            {
                case "yesterday":
                    Date = DateTime.Now.AddDays(-1).Date.ToString();
                    break;

                case "today":
                    Date = DateTime.Now.Date.ToString();
                    break;

                case "in the last 7 days":
                    // This spans eight calendar days including today. For example, on day 10 the
                    // result runs from day 3 to day 10.
                    DateTime DOW = DateTime.Now.AddDays(-7);
                    Date = string.Format("{0} to {1}", DOW.Date, DateTime.Now.Date);
                    break;

                case "last week":
                    DayOfWeek fdow = DayOfWeek.Sunday;
                    DateTime fow = DateTime.Today;
                    // Walks back to the most recent Sunday, which is today if today is a Sunday.
                    // This takes at most six steps.
                    while (fow.DayOfWeek != fdow)
                        fow = fow.AddDays(-1);

                    // The previous week runs from Sunday to Saturday. For example, on a Wednesday
                    // fow is the Sunday three days earlier, the start is seven days before that,
                    // and the end is the Saturday just before fow.
                    DateTime prevWeekStart = fow.AddDays(-7);
                    DateTime prevWeekEnd = fow.AddDays(-1);
                    Date = string.Format("{0} to {1}", prevWeekStart.Date, prevWeekEnd.Date);
                    break;

                case "this week":
                    DayOfWeek fDOW = DayOfWeek.Sunday;
                    DateTime fOW = DateTime.Today;
                    while (fOW.DayOfWeek != fDOW)
                        fOW = fOW.AddDays(-1);
                    // Runs from this week's Sunday to the following Saturday, so the end date can
                    // lie in the future.
                    DateTime fOWEnd = fOW.AddDays(6);
                    Date = string.Format("{0} to {1}", fOW.Date, fOWEnd.Date);
                    break;


                case "last month":
                    // AddMonths clamps the day, for example moving the 31st to the last day of a
                    // shorter month. Only Year and Month are used afterwards, so the clamping has
                    // no effect. In January this yields December of the previous year.
                    DateTime prevMonth = DateTime.Now.AddMonths(-1);
                    var prevMonthStart = new DateTime(prevMonth.Year, prevMonth.Month, 1);
                    var prevMonthEnd = new DateTime(prevMonth.Year, prevMonth.Month, DateTime.DaysInMonth(prevMonth.Year, prevMonth.Month));

                    Date = string.Format("{0} to {1}", prevMonthStart.Date, prevMonthEnd.Date);
                    break;

                case "this month":
                    var monthStart = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                    // DaysInMonth accounts for leap years, so February ends on the 29th in a leap
                    // year.
                    var monthEnd = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month));

                    Date = string.Format("{0} to {1}", monthStart.Date, monthEnd.Date);
                    break;

                default:
                    // Any phrase not listed above, such as an already formatted range, passes
                    // through unchanged.
                    Date = value;
                    break;

            }

            return Date;
        }

        //Hide Progress bar
        private void HideProgressEx()
        {
            // Touches controls directly without the Dispatcher, so callers must already be on the
            // UI thread.
            this.Userprogrssbar.Visibility = System.Windows.Visibility.Collapsed;
            this.lblProgress.Visibility = System.Windows.Visibility.Collapsed;

            if (this.lstitem != null)
            {
                this.lstitem = null;
            }


            // With no rows there is nothing to select, so select-all is disabled and the "no
            // objects" label is shown and scrolled into view.
            if (lvwSelectedConversation.Items.Count == 0)
            {
                lblNoobject.Visibility = System.Windows.Visibility.Visible;
                lblNoobject.BringIntoView();
                ChkSelectAll.IsEnabled = false;
            }
            else
            {
                lblNoobject.Visibility = System.Windows.Visibility.Collapsed;
                ChkSelectAll.IsEnabled = true;


            }
            // Re-enables the user selection area that SetUIProperties disabled at the start of the
            // load.
            UserSelection.IsEnabled = true;
            Userprogrssbar.IsIndeterminate = false;
        }

        #region LeftPanel

        /// <summary>
        /// Resets the page before each new source is loaded. It clears the list, empties
        /// UserCollection and disables UserSelection until the load finishes.
        /// </summary>
        void SetUIProperties()
        {
            //Clear records and controls
            lblNoobject.Visibility = System.Windows.Visibility.Collapsed;

            btnRefreshUser.IsEnabled = true;
            lblDataColl.Visibility = System.Windows.Visibility.Visible;
            lblDataCollectionTime.Visibility = System.Windows.Visibility.Visible;
            lvwSelectedConversation.ItemsSource = null;
            UserCollection.Clear();
            UserSelection.IsEnabled = false;
            // The Unchecked handler is detached while IsChecked is reset, so
            // ChkSelectAll_Unchecked does not run and rebuild the list. It is reattached right
            // after so that user clicks still reach it.
            ChkSelectAll.Unchecked -= ChkSelectAll_Unchecked;
            ChkSelectAll.IsChecked = false;
            ChkSelectAll.Unchecked += ChkSelectAll_Unchecked;

            lblUserCount.Visibility = System.Windows.Visibility.Collapsed;
        }

        // To Get Alluser using ListBox
        private void lstAlluser_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {

                // The reset runs first so the previous list and selections are gone before the new
                // source is read.
                SetUIProperties();

                Reports = 0;
                tableName = "Cache_Mailbox";
                EnumerateRecipients();

                RefreshAllUsers = true;
                SelectedListBoxItem = "All Users";

                // A new worker is created on every click, and loading continues in
                // backgroundworker_DoWork after this handler returns.
                backGroundworker = new BackgroundWorker();
                backGroundworker.DoWork += new DoWorkEventHandler(backgroundworker_DoWork);
                backGroundworker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundworker_RunWorkerCompleted);
                backGroundworker.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "lstAlluser_MouseUp", ex.Message);
            }
        }

        // To Get AdminRolesUsers using ListBox
        private void lstAdminRoleUsers_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Same pattern as All Users, but for the cached admin role members table, using a
                // separate worker.
                SetUIProperties();

                tableName = "Cache_Admin_RoleMembers";
                EnumerateUsersfromDB();
                RefreshAdminRoleUsers = true;
                SelectedListBoxItem = "Admin Role Users";

                backGroundworkerAdmin = new BackgroundWorker();
                backGroundworkerAdmin.DoWork += new DoWorkEventHandler(backgroundworkerAdmin_DoWork);
                backGroundworkerAdmin.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundworkerAdmin_RunWorkerCompleted);
                backGroundworkerAdmin.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "lstAdminRoleUsers_MouseUp", ex.Message);
            }
        }

        //To Get UsersGroups using ListBox
        private void lstUsersGroups_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Group loading runs on the UI thread and blocks on a modal dialog instead of
                // using a worker.
                SetUIProperties();
                tableName = "Cache_AllGroups";
                EnumerateUsersfromDB();
                btnRefreshUser.IsEnabled = false;
                RefreshGroupUsers = true;
                SelectedListBoxItem = "Group Users";

                // The dialog receives the stored credentials and the previous GroupsCollection.
                // ShowDialog blocks until the dialog closes, and the choice is then read from the
                // static SelectedGroupColl.
                UserGroupMain groupGroup = new UserGroupMain();

                System.Windows.Forms.Application.EnableVisualStyles();
                groupGroup.Owner = System.Windows.Application.Current.MainWindow;
                groupGroup.UserName = MailSuite.Support.Valuestore.UserName;
                groupGroup.Password = MailSuite.Support.Valuestore.Password;
                groupGroup.GroupColl = GroupsCollection;
                groupGroup.RefreshGroups = RefreshGroupUsers;
                groupGroup.ShowDialog();

                RefreshGroupUsers = true;
                UserSelection.IsEnabled = true;
                // A fresh empty table means that if no group was chosen, the row check below sees
                // zero rows and shows lblNoobject.
                recordsTable = new DataTable();
                if (UserGroupMain.SelectedGroupColl != null && UserGroupMain.SelectedGroupColl.Count > 0)
                {
                    tableName = "Cache_GroupUsers";
                    string queryStr = string.Empty;
                    // Kept so the next time the dialog opens it receives the current selection.
                    GroupsCollection = UserGroupMain.SelectedGroupColl;

                    foreach (KeyValuePair<string, string[]> keyvalue in UserGroupMain.SelectedGroupColl)
                    {
                        string groupName = keyvalue.Key;
                        // Doubling a single quote is how both SQL and DataTable filter expressions
                        // write a quote inside a string literal. For example, Sales' Team becomes
                        // 'Sales'' Team'.
                        if (!string.IsNullOrEmpty(groupName) && groupName.ToString().Contains("'"))
                        {
                            groupName = groupName.ToString().Replace("'", "''");
                        }
                        if (string.IsNullOrEmpty(queryStr))
                        {

                            // Builds one OR filter over all chosen groups. For example, groups A
                            // and B give "[ObjectType] = 'A' OR [ObjectType] = 'B'", which
                            // GetUsersFromGroups receives along with recordsTable by ref.
                            queryStr = String.Format("[ObjectType] = '{0}'", groupName);
                        }
                        else
                        {
                            queryStr += String.Format(" OR [ObjectType] = '{0}'", groupName);
                        }
                    }
                    GetUsersFromGroups(queryStr, ref recordsTable);

                }
                this.Dispatcher.Invoke(new Action(() =>
                {
                    lvwSelectedConversation.ItemsSource = null;
                }));

                if (recordsTable.Rows.Count > 0)
                {
                    int i = 1;
                    lblNoobject.Visibility = System.Windows.Visibility.Collapsed;

                    //user name and their attributes
                    List<ListviewCol> Listviewcollection = new List<ListviewCol>();
                    // Deduplicated by the name column, so a user who belongs to several selected
                    // groups appears once. Columns are read by position: name, email,
                    // distinguished name, alias, identity, account type. A row with fewer columns
                    // throws, and that row alone is logged and skipped.
                    List<string> Userscoll = new List<string>();
                    foreach (DataRow row in recordsTable.Rows)
                    {
                        try
                        {
                            bool lstItem = false;
                            string lstName = row[0].ToString();
                            string lstEmailAddr = row[1].ToString();
                            string lstDistName = row[2].ToString();
                            string lstAlias = row[3].ToString();
                            string lstIdentity = row[4].ToString();
                            string lstAccountType = row[5].ToString();
                            string lstColor = "No";


                            if (!Userscoll.Contains(lstName))
                            {
                                Userscoll.Add(lstName);

                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    ListviewCol reply = new ListviewCol() { Tag = lstName, MBItem = lstItem, MBName = lstName, MBEmailAddress = lstEmailAddr, MBDistingName = lstDistName, MBAlias = lstAlias, MBIdentity = lstIdentity, MBType = lstAccountType, MBColor = lstColor };
                                    Listviewcollection.Add(reply);
                                }));

                                i++;
                            }
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "GetUsersFromGroups", ex.Message);
                        }
                    }

                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        lvwSelectedConversation.ItemsSource = Listviewcollection.OrderBy(UserName => UserName.MBName);
                        // Select-all is enabled only on this branch, which is reached only when
                        // the groups returned rows.
                        ChkSelectAll.IsEnabled = true;
                    }));

                }
                else
                {
                    // With no rows, ItemsSource stays null and the count label further down reads
                    // "0 user(s) found.".
                    lblNoobject.Visibility = System.Windows.Visibility.Visible;
                    lblNoobject.BringIntoView();

                }
                this.Dispatcher.Invoke(new Action(() =>
                {
                    Userprogrssbar.Visibility = System.Windows.Visibility.Collapsed;
                    lblProgress.Visibility = System.Windows.Visibility.Collapsed;
                    lblUserCount.Visibility = System.Windows.Visibility.Visible;
                    lblUserCount.Content = string.Format("{0} user(s) found.", lvwSelectedConversation.Items.Count);
                }));
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "lstUsersGroups_MouseUp", ex.Message);
            }
        }

        // To Get MobileDevices using ListBox
        private void lstUserMobileDevices_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                SetUIProperties();

                tableName = "Cache_MobileDevices";
                EnumerateUsersfromDB();
                RefreshMobileDeviceUsers = true;
                SelectedListBoxItem = "Mobile Devices";

                backGroundworkerMobile = new BackgroundWorker();
                backGroundworkerMobile.DoWork += new DoWorkEventHandler(backgroundworkerMobile_DoWork);
                backGroundworkerMobile.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundworkerMobile_RunWorkerCompleted);
                backGroundworkerMobile.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "lstUserMobileDevices_MouseUp", ex.Message);
            }
        }

        // To Get UserAttributesUsers using ListBox
        private void lstUserAttributes_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                SetUIProperties();

                SelectedListBoxItem = "User Attributes";
                btnRefreshUser.IsEnabled = false;
                // A new attribute dialog is created on each click. The license dialog is shown
                // only while the static FetchLicense.orgInfoColl is still empty, so later clicks
                // reuse the fetched data.
                Attributesselect = new UserAttributeMain();

                if (FetchLicense.orgInfoColl.Count == 0)
                {
                    fetchLic.featurename = "Fetch License";
                    fetchLic.ShowDialog();
                }
                Attributesselect.LoadOrgLicenseInCombo(FetchLicense.orgInfoColl);

                //fetch Users
                try
                {
                    FetchUsers fetchUsers = new FetchUsers();
                    // Users are fetched only while the static userInfoColl is empty. A failure
                    // here is logged and the attribute dialog still opens.
                    if (FetchUsers.userInfoColl.Count == 0)
                    {
                        fetchUsers.ShowDialog();
                    }
                }
                catch (Exception ex)
                {
                    ActiveErrorLogWriter.WriteToLog(ModuleName, "AttributeUsers_MouseUp", ex.Message);
                }

                System.Windows.Forms.Application.EnableVisualStyles();
                Attributesselect.Owner = System.Windows.Application.Current.MainWindow;
                Attributesselect.IncludeAllUsers = true;
                Attributesselect.ShowDialog();

                UserSelection.IsEnabled = true;

                // Copies the AND/OR choice from the dialog's statics. If neither is true, the page
                // keeps its previous values.
                if (UserAttributeMain.ANDCondition == true)
                {
                    ANDCondition = true;
                    ORCondition = false;
                }
                else if (UserAttributeMain.ORCondition == true)
                {
                    ANDCondition = false;
                    ORCondition = true;
                }


                this.Dispatcher.Invoke(new Action(() =>
                {
                    lvwSelectedConversation.ItemsSource = null;
                }));

                // Continues only if the dialog produced attribute mappings. Otherwise the "no
                // objects" label is shown.
                if (UserAttributeMain.itemmappingList != null && UserAttributeMain.itemmappingList.mappingDetails.Count > 0)
                {
                    bool loadBool = false;
                    lblNoobject.Visibility = System.Windows.Visibility.Collapsed;
                    tableName = "Cache_UserAttributeMailbox";
                    EnumerateUsersfromDB();



                    // recordsTable is examined right after EnumerateUsersfromDB runs with
                    // tableName set to Cache_UserAttributeMailbox. When it has no rows, a
                    // background worker loads the data instead, and loadBool keeps the synchronous
                    // branch below from also running.
                    if (recordsTable.Rows.Count == 0)
                    {
                        loadBool = true;

                        backGroundworkerAttributes = new BackgroundWorker();
                        backGroundworkerAttributes.DoWork += new DoWorkEventHandler(backgroundworkerAttributes_DoWork);
                        backGroundworkerAttributes.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundworkerAttributes_RunWorkerCompleted);
                        backGroundworkerAttributes.RunWorkerAsync();
                    }


                    if (!loadBool && recordsTable.Rows.Count > 0)
                    {
                        // The wait cursor is shown only around the synchronous
                        // GetUsersForAttributes call and reset once it returns.
                        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                        GetUsersForAttributes(recordsTable);
                        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;

                    }
                }
                else
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        lblNoobject.Visibility = System.Windows.Visibility.Visible;
                        lblNoobject.BringIntoView();
                    }));
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "lstUserAttributes_MouseUp", ex.Message);
            }
        }

        #endregion

        void objStatusUpdater_ProcessStart(object sender, ProcessStartEventArgs e)
        {
            // Enables cancelling and switches the status display to marquee mode before any work
            // starts. Only the "Last Logon" process name triggers GenerateData, and any exception
            // it throws is caught and discarded without logging.
            objStatusUpdater.CanCancel = true;
            objStatusUpdater.MarqueeStyle = true;

            try
            {
                string ProcessName = e.ProcessName;
                switch (ProcessName)
                {
                    case "Last Logon":
                        GenerateData();
                        break;
                }
            }
            catch (Exception)
            {
            }

        }
        void objStatusUpdater_ProcessCancel(object sender, ProcessCancelEventArgs e)
        {

        }


        // To Load users in recipient UI
        void LoadExistingRecipients()
        {
            try
            {
                // Rebuilds the list from recordsTable, checking the rows whose name is a key in
                // UserSelectionColl and adding those rows to UserCollection.
                List<ListviewCol> Listviewcollection = new List<ListviewCol>();
                List<string> UserCol = new List<string>();
                int ObjCount = 0;


                this.Dispatcher.Invoke(new Action(() =>
                    {
                        lvwSelectedConversation.ItemsSource = null;
                    }));

                List<string> Users = new List<string>();

                // Copies the preselected names into a list that the row loop checks against.
                foreach (KeyValuePair<string, string[]> items in UserSelectionColl)
                {

                    Users.Add(items.Key.ToString());
                }

                this.Dispatcher.Invoke(new Action(() =>
                {
                    // The whole row loop and the binding run in a single Invoke on the UI thread.
                    foreach (DataRow row in recordsTable.Rows)
                    {
                        string lstName = row[0].ToString();
                        string lstEmailAddr = row[1].ToString();
                        string lstDistName = row[2].ToString();
                        string lstAlias = row[3].ToString();
                        string lstIdentity = row[4].ToString();
                        string lstAccountType = row[5].ToString();
                        string lstColor = "No";

                        // Deduplicated by name, so only the first row for each name is used.
                        if (!UserCol.Contains(lstName))
                        {
                            UserCol.Add(lstName);
                            if (Users.Contains(lstName))
                            {
                                ListviewCol lstCol = new ListviewCol() { Tag = lstName, MBItem = true, MBName = lstName, MBEmailAddress = lstEmailAddr, MBDistingName = lstDistName, MBAlias = lstAlias, MBIdentity = lstIdentity, MBType = lstAccountType, MBColor = lstColor };
                                Listviewcollection.Add(lstCol);
                                // UserCollection.Add throws if the name is already a key. That
                                // ends the entire fill, and the exception is logged in the outer
                                // catch.
                                UserCollection.Add(lstName, new string[] { lstEmailAddr, lstDistName, lstAlias, lstIdentity });

                                ObjCount++;
                            }
                            else
                            {
                                ListviewCol lstCol = new ListviewCol() { Tag = lstName, MBItem = false, MBName = lstName, MBEmailAddress = lstEmailAddr, MBDistingName = lstDistName, MBAlias = lstAlias, MBIdentity = lstIdentity, MBType = lstAccountType, MBColor = lstColor };
                                Listviewcollection.Add(lstCol);
                            }
                        }
                    }
                    lvwSelectedConversation.ItemsSource = Listviewcollection.OrderBy(UserName => UserName.MBName);

                    // The select-all box is set without running its handlers. Running
                    // ChkSelectAll_Checked or ChkSelectAll_Unchecked here would clear
                    // UserCollection and rebuild every row. For example, five rows with all five
                    // names selected leave it checked.
                    if (recordsTable.Rows.Count == UserCollection.Count)
                    {
                        ChkSelectAll.Checked -= ChkSelectAll_Checked;
                        ChkSelectAll.IsChecked = true;
                        ChkSelectAll.Checked += ChkSelectAll_Checked;
                    }
                    else
                    {
                        ChkSelectAll.Unchecked -= ChkSelectAll_Unchecked;
                        ChkSelectAll.IsChecked = false;
                        ChkSelectAll.Unchecked += ChkSelectAll_Unchecked;
                    }
                }));





            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog("RecipientPicker", "LoadExistingRecipients", ex.Message);
            }
        }

        // To change the mouse cursor behavior
        private void TextBlock_MouseEnter(object sender, MouseEventArgs e)
        {
            // OverrideCursor applies to the whole application until TextBlock_MouseLeave sets it
            // back to null.
            Mouse.OverrideCursor = Cursors.Hand;
        }

        // To change the mouse cursor behavior
        private void TextBlock_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }

        //On check to add the selected user
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // The row check box's Tag is matched against ListviewCol.Tag. Tag holds the email in
            // rows from AddFilteredUserstoListview and the name in every other row, while
            // UserCollection is always keyed by MBName.
            CheckBox chk = (sender as CheckBox);
            string Tagval = chk.Tag.ToString();

            IEnumerable<ListviewCol> selectedValues = from listcol in lvwSelectedConversation.Items.Cast<ListviewCol>() where listcol.Tag.ToString() == Tagval select listcol;
            if (selectedValues.ToList().Count > 0)
            {
                foreach (ListviewCol UserList in selectedValues.ToList())
                {
                    // The Contains guard stops a row that is checked again from throwing on a
                    // duplicate key.
                    if (!UserCollection.Keys.Contains(UserList.MBName))
                    {
                        UserCollection.Add(UserList.MBName, new string[] { UserList.MBEmailAddress, UserList.MBDistingName, UserList.MBAlias, UserList.MBIdentity });
                    }
                }
            }

            lblUserCount.Visibility = System.Windows.Visibility.Visible;
            // Shows, for example, "2 selected of 10 user(s)".
            lblUserCount.Content = string.Format("{0} selected of {1} user(s)", UserCollection.Count, lvwSelectedConversation.Items.Count);
        }

        //On uncheck to remove the selected user
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox chk = (sender as CheckBox);
            string Tagval = chk.Tag.ToString();

            IEnumerable<ListviewCol> selectedValues = from listcol in
                                                          lvwSelectedConversation.Items.Cast<ListviewCol>()
                                                      where listcol.Tag.ToString() == Tagval
                                                      select listcol;
            if (selectedValues.ToList().Count > 0)
            {
                foreach (ListviewCol UserList in selectedValues.ToList())
                {
                    // Removes by MBName, the same key that CheckBox_Checked adds under.
                    UserCollection.Remove(UserList.MBName);
                }
            }

            lblUserCount.Visibility = System.Windows.Visibility.Visible;
            lblUserCount.Content = string.Format("{0} selected of {1} user(s)", UserCollection.Count, lvwSelectedConversation.Items.Count);
        }

        //On check to Select
        private void ChkSelectAll_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Acts only when the box is really checked, because IsChecked can also be null for
                // a three-state box.
                if (ChkSelectAll.IsChecked == true)
                {

                    // Selection is rebuilt from scratch, so every listed user is added once in
                    // list order.
                    UserCollection.Clear();
                    List<ListviewCol> SelectedCollection = new List<ListviewCol>();
                    foreach (ListviewCol list in (from listcol in lvwSelectedConversation.Items.Cast<ListviewCol>() select listcol).ToList())
                    {
                        // New items replace the old ones rather than being changed in place. Tag
                        // is reset to MBName, so rows that were tagged by email become tagged by
                        // name.
                        ListviewCol lstCol = new ListviewCol() { Tag = list.MBName, MBItem = true, MBName = list.MBName, MBEmailAddress = list.MBEmailAddress, MBDistingName = list.MBDistingName, MBAlias = list.MBAlias, MBIdentity = list.MBIdentity, MBType = list.MBType, MBColor = "No" };
                        SelectedCollection.Add(lstCol);
                        UserCollection.Add(list.MBName, new string[] { list.MBEmailAddress, list.MBDistingName, list.MBAlias, list.MBIdentity });
                    }
                    // Assigning a new ItemsSource is what redraws every row check box as checked.
                    // The label then reads, for example, "10 user(s) selected.".
                    lvwSelectedConversation.ItemsSource = SelectedCollection.OrderBy(User => User.MBName);
                    lblUserCount.Content = string.Format("{0} user(s) selected.", UserCollection.Count);
                }

            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "ChkSelectAll_Checked", ex.Message);
            }
        }

        //On Uncheck to Select
        private void ChkSelectAll_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Acts only when the box is explicitly unchecked, not when it is null.
                if (ChkSelectAll.IsChecked == false)
                {
                    UserCollection.Clear();
                    List<ListviewCol> SelectedCollection = new List<ListviewCol>();
                    foreach (ListviewCol list in (from listcol in lvwSelectedConversation.Items.Cast<ListviewCol>() select listcol).ToList())
                    {
                        // Rows are rebuilt with MBItem false and Tag set to MBName. UserCollection
                        // stays empty, so the label reads "0 user(s) selected.".
                        ListviewCol lstCol = new ListviewCol() { Tag = list.MBName, MBItem = false, MBName = list.MBName, MBEmailAddress = list.MBEmailAddress, MBDistingName = list.MBDistingName, MBAlias = list.MBAlias, MBIdentity = list.MBIdentity, MBType = list.MBType, MBColor = "No" };
                        SelectedCollection.Add(lstCol);

                    }
                    lvwSelectedConversation.ItemsSource = SelectedCollection.OrderBy(User => User.MBName);
                    lblUserCount.Content = string.Format("{0} user(s) selected.", UserCollection.Count);
                }

            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "ChkSelectAll_Unchecked", ex.Message);
            }
        }

    }

}

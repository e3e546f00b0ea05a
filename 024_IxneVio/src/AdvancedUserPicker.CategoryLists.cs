/*
 * Fills and resets the picker window's user list. Every category handler (all users, admin role
 * users, group members, mobile device users, attribute matches) first clears the list and
 * selection through SetUIProperties. Most handlers then set the shared Reports and tableName
 * fields and start a BackgroundWorker. The group and attribute handlers instead show a modal
 * dialog and build the list from its static results. Rows become ListviewCol items, deduplicated
 * by email address, created on the UI thread through Dispatcher.Invoke and bound sorted by name.
 * The three getRecordsFrom methods run one latest-session query against SQL Server, SQLite or an
 * OLE DB source.
 */
using Microsoft.Exchange.WebServices.Data;
using MailSuite.Support;
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Data;
using Pelvera.Office.Application.Logging;
using System.Globalization;
using System.ComponentModel;
using Newtonsoft.Json;
using Microsoft.SqlServer.Server;
using Newtonsoft.Json.Linq;
using System.Management.Automation;
using System.Data.SQLite;
using System.Net.Http;
using UserGroupMain = MailboxPermission.GroupSelectionDialog;

namespace IxneVio
{
    /// <summary>
    /// Interaction logic for AdvancedUserPicker.xaml
    /// </summary>
    public partial class AdvancedUserPicker : Window
    {
        /// <summary>
        /// Turns a filtered user collection into list view rows. It can be called from a worker
        /// thread, because every control access and item creation goes through the synchronous
        /// Dispatcher.Invoke. An empty input only shows the no-object label and leaves the current
        /// list as it is.
        /// </summary>
        private void AddFilteredUserstoListview(List<UsersInformation> filteredUsersColl)
        {
            try
            {
                if (filteredUsersColl.Count > 0)
                {
                    List<ListviewCol> Listviewcollection = new List<ListviewCol>();
                    // Email addresses already added. Later users with an address already seen are
                    // skipped, using ordinary case-sensitive string equality. For example, three
                    // users where two share an address yield two rows and "2 user(s) found.".
                    List<string> exemail = new List<string>();
                    foreach (var User in filteredUsersColl)
                    {
                        try
                        {
                            bool lstItem = false;
                            // ToString on a null DisplayName, EmailAddress or DistingName throws a
                            // NullReferenceException. The inner catch logs it and only that user
                            // is skipped, so the loop goes on.
                            string DisplayName = User.DisplayName.ToString();
                            string EmailAddr = User.EmailAddress.ToString();
                            string lstDistName = User.DistingName.ToString();
                            // The filtered source carries no alias, identity or account type, so
                            // these columns stay blank. Every row starts unchecked (MBItem false)
                            // and uncoloured ("No").
                            string lstAlias = "";
                            string lstIdentity = "";
                            string lstAccountType = "";
                            string lstColor = "No";

                            if (!exemail.Contains(EmailAddr))
                            {
                                exemail.Add(EmailAddr);

                                // Invoke blocks until the item is built on the UI thread, so the
                                // list is complete before the binding step below reads it.
                                this.Dispatcher.Invoke((Action)(() =>
                                {
                                    ListviewCol lstitem = new ListviewCol()
                                    {
                                        Tag = EmailAddr,
                                        MBItem = lstItem,
                                        MBName = DisplayName,
                                        MBEmailAddress = EmailAddr,
                                        MBDistingName = lstDistName,
                                        MBAlias = lstAlias,
                                        MBIdentity = lstIdentity,
                                        MBType = lstAccountType,
                                        MBColor = lstColor,
                                    };
                                    Listviewcollection.Add(lstitem);
                                }));
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "AddFilteredUserstoListview", ex.Message);
                        }
                    }
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        btnOk.IsEnabled = true;
                        ChkSelectAll.IsEnabled = true;
                        btnSearchUser.IsEnabled = true;
                        // The binding gets an OrderBy query, so rows appear sorted by display name
                        // rather than in input order.
                        lvwSelectedUsers.ItemsSource = Listviewcollection.OrderBy(User => User.MBName);
                        lblstatus.Visibility = Visibility.Visible;
                        lblProgress.Visibility = Visibility.Visible;
                        Userprogrssbar.Visibility = Visibility.Hidden;
                        // The progress label counts UserCollection, the current selection, while
                        // the status label counts the rows now bound. The two can differ.
                        lblProgress.Content = string.Format("{0} user(s) selected.", UserCollection.Count);
                        lblstatus.Content = lvwSelectedUsers.Items.Count + " user(s) found.";
                    }));
                }
                else
                {
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        lblNoobject.Visibility = Visibility.Visible;
                    }));
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "AddFilteredUserstoListview", ex.Message);
            }
        }

        /// <summary>
        /// Finds the two-letter ISO region code whose English region name equals fullName exactly,
        /// for example "Germany" gives "DE". It walks the specific and installed Win32 cultures and
        /// stops at the first match. It returns an empty string when nothing matches or when the
        /// lookup fails.
        /// </summary>
        private string GetCountryCode(string fullName)
        {
            string countryCode = string.Empty;
            try
            {
                var cultures = CultureInfo.GetCultures(CultureTypes.SpecificCultures | CultureTypes.InstalledWin32Cultures);
                foreach (var culture in cultures)
                {
                    try
                    {
                        // Building a RegionInfo from some culture identifiers throws. The inner
                        // catch logs that culture and moves on to the next one, so the search does
                        // not stop.
                        var region = new RegionInfo(culture.LCID);
                        if (region.EnglishName == fullName)
                        {
                            countryCode = region.TwoLetterISORegionName;
                            break;
                        }
                    }
                    catch (Exception Ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetCountryCode", Ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetCountryCode", ex.Message);
            }

            return countryCode;
        }

        /// <summary>
        /// Turns a period name from the date filter into text. A single day yields one date. A
        /// period yields "start to end", and each date is midnight formatted by DateTime.ToString
        /// in the current culture. Matching ignores case, so "Today" and "today" both match. Any
        /// other value is returned unchanged.
        /// </summary>
        public string GetDateRange(string value)
        {
            string dateRange = string.Empty;
            switch (value.ToLower())
            {
                case "yesterday":
                    var yd = DateTime.Now.AddDays(-1);
                    dateRange = yd.Date.ToString();
                    break;
                case "today":
                    var td = DateTime.Now;
                    dateRange = td.Date.ToString();
                    break;
                // Spans eight calendar days: from seven days before today up to today, both given
                // as dates.
                case "in the last 7 days":
                    var ilsd = DateTime.Now.AddDays(-7);
                    dateRange = string.Format("{0} to {1}", ilsd.Date.ToString(), DateTime.Now.Date.ToString());
                    break;
                case "last week":
                    // The loop steps back from today to the most recent Sunday, or stays on today
                    // if it is a Sunday. For example, on a Wednesday it moves back three days.
                    var friday = DayOfWeek.Sunday;
                    DateTime lastWeek = System.DateTime.Today;
                    while (lastWeek.DayOfWeek != friday)
                    {
                        lastWeek = lastWeek.AddDays(-1);
                    }
                    // Seven days before that Sunday up to the day before it gives the full
                    // previous Sunday-to-Saturday week.
                    DateTime lastWednesday = lastWeek.AddDays(-7);
                    DateTime lastThursday = lastWeek.AddDays(-1);
                    dateRange = string.Format("{0} to {1}", lastWednesday.Date.ToString(), lastThursday.Date.ToString());
                    break;
                case "this week":
                    var friday_ = DayOfWeek.Sunday;
                    DateTime thisWeek = System.DateTime.Today;
                    while (thisWeek.DayOfWeek != friday_)
                    {
                        thisWeek = thisWeek.AddDays(-1);
                    }
                    // The current week runs from its Sunday to six days later, the Saturday, even
                    // when part of it is still in the future.
                    DateTime thisWednesday = thisWeek.AddDays(6);
                    dateRange = string.Format("{0} to {1}", thisWeek.Date.ToString(), thisWednesday.Date.ToString());
                    break;
                case "last month":
                    // AddMonths(-1) also crosses a year boundary: in January it lands in December
                    // of the previous year. DaysInMonth then gives 31 for the end date, and for
                    // February it handles leap years.
                    var lastMonth = DateTime.Now.AddMonths(-1);
                    var monthStart = new DateTime(lastMonth.Year, lastMonth.Month, 1);
                    var monthEnd = new DateTime(lastMonth.Year, lastMonth.Month, DateTime.DaysInMonth(lastMonth.Year, lastMonth.Month));
                    var requestedCulture = CultureInfo.InvariantCulture;
                    dateRange = string.Format("{0} to {1}", monthStart.Date.ToString(), monthEnd.Date.ToString());
                    break;
                case "this month":
                    // The first to the last calendar day of the current month, taken from the
                    // current date.
                    var currmonthStart = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                    var currmonthEnd = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month));
                    dateRange = string.Format("{0} to {1}", currmonthStart.Date.ToString(), currmonthEnd.Date.ToString());
                    break;
                default:
                    dateRange = value;
                    break;
            }

            return dateRange;
        }

        /// <summary>
        /// Puts the window back into its idle state after a load ends. It touches controls
        /// directly, so it must run on the UI thread. The lstitem field is cleared here, so the
        /// status text in the first branch is only written once per pending item.
        /// </summary>
        private void HideProgressEx()
        {
            Userprogrssbar.Visibility = Visibility.Hidden;
            lblLoadingText.Visibility = Visibility.Collapsed;
            btnRefreshUser.IsEnabled = true;
            if (lstitem != null)
            {
                lblstatus.Content = lvwSelectedUsers.Items.Count + " user(s) found.";
                lstitem = null;
            }
            // With no rows, the selection and search controls are disabled so nothing can be
            // picked from an empty list. With rows, they and the OK button are enabled again.
            if (lvwSelectedUsers.Items.Count == 0)
            {
                lblNoobject.Visibility = Visibility.Visible;
                lblNoobject.BringIntoView();
                lblProgress.Content = string.Empty;
                ChkSelectAll.IsEnabled = false;
                btnSearchUser.IsEnabled = false;
            }
            else
            {
                lblNoobject.Visibility = Visibility.Collapsed;
                btnOk.IsEnabled = true;
                ChkSelectAll.IsEnabled = true;
                btnSearchUser.IsEnabled = true;
            }
            UserSelection.IsEnabled = true;
            chkUseUsers.IsEnabled = true;
            Userprogrssbar.IsIndeterminate = false;
            lblstatus.Visibility = Visibility.Visible;
            lblstatus.Content = lvwSelectedUsers.Items.Count + " user(s) found.";
        }

        /// <summary>
        /// Resets the list, the status labels and the current selection before a new category
        /// loads. Every category handler calls it first.
        /// </summary>
        private void SetUIProperties()
        {
            lblProgress.Visibility = Visibility.Collapsed;
            lblNoobject.Visibility = Visibility.Collapsed;
            lblstatus.Visibility = Visibility.Collapsed;
            lblDataColl.Visibility = Visibility.Visible;
            lblDataCollectionTime.Visibility = Visibility.Visible;
            btnRefreshUser.IsEnabled = true;
            lvwSelectedUsers.ItemsSource = null;
            // Clearing UserCollection drops every user selected under the previous category, so
            // selections never carry across categories.
            UserCollection.Clear();
            lblstatus.Visibility = Visibility.Collapsed;
            UserSelection.IsEnabled = false;
            // Setting IsChecked to false from code raises Unchecked. The handler is removed for
            // that moment and then added back, so this reset does not run ChkSelectAll_Unchecked
            // while user clicks still do.
            ChkSelectAll.Unchecked -= new RoutedEventHandler(ChkSelectAll_Unchecked);
            ChkSelectAll.IsChecked = false;
            ChkSelectAll.Unchecked += new RoutedEventHandler(ChkSelectAll_Unchecked);
        }

        #region User Picker

        /// <summary>
        /// Loads the "All Users" category. MailboxReport decides which report type and cache table
        /// are used. The load itself then runs on backGroundworker, whose completion handler takes
        /// over the UI.
        /// </summary>
        private void AllUsers_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                SetUIProperties();

                // The two paths differ only in the report kind and the cache table: Cache_Mailbox
                // for the mailbox report, Cache_User_Mailbox otherwise.
                if (MailboxReport)
                {
                    Reports = (short)ExchangeReport.Mailbox;
                    tableName = "Cache_Mailbox";
                }
                else
                {
                    Reports = (short)ExchangeReport.AllUsersMailBoxSize;
                    tableName = "Cache_User_Mailbox";
                }

                EnumerateRecipients();

                // The refresh flag and the selected category name are set before the worker
                // starts, so they are already in place when the worker's handlers run.
                RefreshAllUsers = true;
                SelectedListBoxItem = "All Users";
                // A new worker is created on every click, so the handlers are attached to a fresh
                // object each time and never subscribed twice.
                backGroundworker = new BackgroundWorker();
                backGroundworker.DoWork += new DoWorkEventHandler(backgroundworker_DoWork);
                backGroundworker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundworker_RunWorkerCompleted);
                backGroundworker.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "AllUsers_MouseUp", ex.Message);
            }
        }
        /// <summary>
        /// Loads the admin role members category from the Cache_Admin1_RoleMembers table, using its
        /// own worker and handlers.
        /// </summary>
        private void AdminRoleUsers_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                SetUIProperties();

                Reports = (short)ExchangeReport.AllUsersMailBoxSize;
                tableName = "Cache_Admin1_RoleMembers";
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
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "AdminRoleUsers_MouseUp", ex.Message);
            }
        }

        /// <summary>
        /// Loads group members. A modal group dialog is shown, and the cache rows for the chosen
        /// groups are then read on the UI thread. No worker is involved.
        /// </summary>
        private void GroupUsers_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                SetUIProperties();

                Reports = (short)ExchangeReport.AllUsersMailBoxSize;
                tableName = "Cache_AllGroups";
                EnumerateUsersfromDB();
                // Refresh stays disabled for this category while the list reflects a dialog
                // choice.
                btnRefreshUser.IsEnabled = false;

                RefreshGroupUsers = true;
                SelectedListBoxItem = "Group Users";
                UserGroupMain Groupselect = new UserGroupMain();
                System.Windows.Forms.Application.EnableVisualStyles();
                Groupselect.Owner = System.Windows.Application.Current.MainWindow;
                // The dialog gets the stored credentials and the groups chosen last time, so an
                // earlier choice is offered again.
                Groupselect.UserName = Valuestore.UserName;
                Groupselect.Password = Valuestore.Password;
                Groupselect.GroupColl = GroupsCollection;
                Groupselect.RefreshGroups = RefreshGroupUsers;
                // ShowDialog blocks until the dialog closes. The choice is then read from the
                // static SelectedGroupColl.
                Groupselect.ShowDialog();

                RefreshGroupUsers = true;
                UserSelection.IsEnabled = true;

                // A new empty table means that, when no group was chosen, the row count below is
                // zero and only the no-object label is shown.
                recordsTable = new DataTable();
                if (UserGroupMain.SelectedGroupColl != null && UserGroupMain.SelectedGroupColl.Count > 0)
                {
                    tableName = "Cache_GroupUsers";
                    var filterText = string.Empty;
                    GroupsCollection = UserGroupMain.SelectedGroupColl;
                    // The group name is the first element of each entry's value. The names are
                    // joined into one OR filter on ObjectType, for example "[ObjectType] =
                    // 'Finance' OR [ObjectType] = 'Q''A'".
                    foreach (var grp in UserGroupMain.SelectedGroupColl)
                    {
                        var grpName = grp.Value[0];
                        if (!string.IsNullOrEmpty(grpName) && grpName.ToString().Contains("'"))
                        {
                            // Doubling a single quote keeps it inside the SQL string literal, so a
                            // name such as Q'A still matches as one value.
                            grpName = grpName.ToString().Replace("'", "''");
                        }
                        if (string.IsNullOrEmpty(filterText))
                        {
                            filterText = string.Format("[ObjectType] = '{0}'", grpName);
                        }
                        else
                        {
                            filterText += string.Format(" OR [ObjectType] = '{0}'", grpName);
                        }
                    }
                    // recordsTable is passed by ref, so the rows fetched for the filter replace
                    // the empty table created above.
                    GetUsersFromGroups(filterText, ref recordsTable);

                }

                this.Dispatcher.Invoke((Action)(() =>
                {
                    lvwSelectedUsers.ItemsSource = null;
                }));

                if (recordsTable.Rows.Count > 0)
                {
                    int i = 1;
                    lblNoobject.Visibility = Visibility.Collapsed;
                    List<ListviewCol> Listviewcollection = new List<ListviewCol>();
                    List<string> exemail = new List<string>();
                    // Columns are read by position: name, email, distinguished name, alias,
                    // identity, account type. Rows with an email address already seen are skipped,
                    // as in AddFilteredUserstoListview.
                    foreach (DataRow user in recordsTable.Rows)
                    {
                        try
                        {
                            bool lstItem = false;
                            string lstName = user[0].ToString();
                            string lstEmailAddr = user[1].ToString();
                            string lstDistName = user[2].ToString();
                            string lstAlias = user[3].ToString();
                            string lstIdentity = user[4].ToString();
                            string lstAccountType = user[5].ToString();
                            string lstColor = "No";

                            if (!exemail.Contains(lstEmailAddr))
                            {
                                exemail.Add(lstEmailAddr);
                                this.Dispatcher.Invoke((Action)(() =>
                                {
                                    ListviewCol lstitem = new ListviewCol()
                                    {
                                        Tag = lstEmailAddr,
                                        MBItem = lstItem,
                                        MBName = lstName,
                                        MBEmailAddress = lstEmailAddr,
                                        MBDistingName = lstDistName,
                                        MBAlias = lstAlias,
                                        MBIdentity = lstIdentity,
                                        MBType = lstAccountType,
                                        MBColor = lstColor,
                                    };
                                    Listviewcollection.Add(lstitem);
                                }));
                                i++;
                            }
                        }
                        catch (Exception ex)
                        {
                            // A bad row, for example one with fewer than six columns, is logged
                            // and skipped. This message is logged under the name
                            // "GetUsersFromGroups".
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetUsersFromGroups", ex.Message);
                        }
                    }

                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        lvwSelectedUsers.ItemsSource = Listviewcollection.OrderBy(User => User.MBName);
                    }));

                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        // The collection time shown is whatever dateCollectionTime holds when the
                        // list is bound.
                        lblDataCollectionTime.Content = dateCollectionTime.ToString();
                        btnOk.IsEnabled = true;
                        ChkSelectAll.IsEnabled = true;
                        btnSearchUser.IsEnabled = true;
                        lblProgress.Visibility = Visibility.Visible;
                        lblstatus.Visibility = Visibility.Visible;
                        Userprogrssbar.Visibility = Visibility.Hidden;
                        lblProgress.Content = string.Format("{0} user(s) selected.", UserCollection.Count);
                        lblstatus.Content = lvwSelectedUsers.Items.Count + " user(s) found.";
                    }));
                }
                else
                {
                    lblNoobject.Visibility = Visibility.Visible;
                    lblNoobject.BringIntoView();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GroupUsers_MouseUp", ex.Message);
            }
        }

        /// <summary>
        /// Loads users that have mobile devices from the Cache_MobileDevices table, using the same
        /// worker pattern as the other categories.
        /// </summary>
        private void MobileDeviceUsers_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                SetUIProperties();

                Reports = (short)ExchangeReport.AllUsersMailBoxSize;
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
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "MobileDeviceUsers_MouseUp", ex.Message);
            }
        }

        /// <summary>
        /// Loads users that match attribute conditions. Org licenses and users are fetched through
        /// dialogs when the static collections are empty. The attribute dialog then collects the
        /// conditions. The list comes either from the local cache or from a background fetch.
        /// </summary>
        private void AttributesUsers_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                SetUIProperties();
                SelectedListBoxItem = "User Attributes";
                btnRefreshUser.IsEnabled = false;
                Attributesselect = new UserAttributeMain();
                
                  // The license dialog is shown only while the static org collection is empty, so
                  // it appears at most until the first successful fetch.
                  if (FetchLicense.orgInfoColl.Count == 0)
                    {
                        fetchLic.featurename = "Fetch License";
                        fetchLic.ShowDialog();
                    }

                    Attributesselect.LoadOrgLicenseInCombo(FetchLicense.orgInfoColl);

                    try
                    {
                        FetchUsers fetchusers = new FetchUsers();
                        // Same rule for users: the fetch dialog runs only when the static user
                        // collection is empty. A failure there is logged, and the attribute dialog
                        // still opens.
                        if (FetchUsers.userInfoColl.Count == 0)
                        {
                            fetchusers.ShowDialog();
                        }
                    }
                    catch (Exception Ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "AttributeUsers_MouseUp", Ex.Message);
                    }

                    System.Windows.Forms.Application.EnableVisualStyles();
                    Attributesselect.Owner = System.Windows.Application.Current.MainWindow;
                    Attributesselect.IncludeAllUsers = true;
                    Attributesselect.ShowDialog();
                    UserSelection.IsEnabled = true;

                    // AND takes priority when both static flags are set. If neither is set, the
                    // window keeps its previous ANDCondition and ORCondition values.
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

                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        lvwSelectedUsers.ItemsSource = null;
                    }));

                    // Without at least one mapping from the dialog, nothing is loaded and the
                    // empty state is shown.
                    if (UserAttributeMain.itemmappingList != null && UserAttributeMain.itemmappingList.mappingDetails.Count > 0)
                    {
                        bool IsFromRefreshBtn = false;
                        lblNoobject.Visibility = Visibility.Collapsed;
                        Reports = (short)ExchangeReport.AllUsersMailBoxSize;
                        tableName = "Cache_UserAttributeMailbox";
                        EnumerateUsersfromDB();

                        // The user is asked only when cached rows exist and this session has not
                        // yet refreshed attributes. Answering Yes sets the flag, so later loads
                        // reuse the cache without asking again.
                        if (recordsTable.Rows.Count > 0 && !Valuestore.RefreshUserAttributes)
                        {
                            MessageBoxResult msg = MessageBox.Show("Do you want to load users from local database?", "Users", MessageBoxButton.YesNo, MessageBoxImage.Question);
                            if (msg == MessageBoxResult.No)
                            {
                                // Answering No empties the cached rows, which sends control into
                                // the background fetch below.
                                recordsTable.Clear();
                            }
                            else
                            {
                                Valuestore.RefreshUserAttributes = true;
                            }
                        }

                        if (recordsTable.Rows.Count == 0)
                        {
                            // IsFromRefreshBtn marks that the worker now owns the load. The
                            // synchronous cache path below then does not also run for the same
                            // click.
                            IsFromRefreshBtn = true;
                            Valuestore.RefreshUserAttributes = true;
                            backGroundworkerAttributes = new BackgroundWorker();
                            backGroundworkerAttributes.DoWork += new DoWorkEventHandler(backgroundworkerAttributes_DoWork);
                            backGroundworkerAttributes.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundworkerAttributes_RunWorkerCompleted);
                            backGroundworkerAttributes.RunWorkerAsync();
                        }
                        if (!IsFromRefreshBtn && recordsTable.Rows.Count > 0)
                        {
                            // The cache path runs on the UI thread, so the wait cursor is shown
                            // around GetUsersForAttributes. The window is then set back to idle.
                            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                            GetUsersForAttributes(recordsTable);
                            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                            HideProgressEx();
                        }
                    }
                    else
                    {
                        // The empty state is set through the dispatcher because HideProgressEx
                        // touches controls. HideProgressEx's own no-object handling is then made
                        // sure of explicitly.
                        this.Dispatcher.Invoke((Action)(() =>
                        {
                            HideProgressEx();
                            lblNoobject.Visibility = Visibility.Visible;
                            lblNoobject.BringIntoView();
                        }));
                    }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "AttributesUsers_MouseUp", ex.Message);
            }
        }
        
        #endregion

        #region QueryString & Getting Records

        /// <summary>
        /// Returns every row of the latest collection session in tableName: the rows whose [Session
        /// Index] equals the table's maximum. filterText, if not empty, is ANDed onto that
        /// condition as raw SQL.
        /// </summary>
        private DataTable getRecordsFromSql(string tableName, SqlConnection sqlConnection, string filterText)
        {
            DataTable dataTable = new DataTable();
            string filterQuery = string.Empty;
            try
            {
                // An empty filter adds nothing. Any other text is appended after " AND ", so it
                // must be a complete condition such as the group filter built above.
                if (filterText != "")
                {
                    filterQuery = string.Format(" AND {0}", filterText);
                }
                string qrystring = string.Empty;

                qrystring = string.Format("SELECT * FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0}) {1}", tableName, filterQuery);

                // For SqlCommand a CommandTimeout of 0 means it waits indefinitely, so long
                // queries on large cache tables are not cut off.
                SqlDataAdapter adap = new SqlDataAdapter(new SqlCommand(qrystring, sqlConnection) { CommandTimeout = 0 });
                adap.Fill(dataTable);
                // The connection is closed after the fill, so a caller that reuses it must open it
                // again.
                sqlConnection.Close();
                adap.Dispose();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getRecordsFromSql", ex.Message);
            }
            // On failure the error is logged and the table is returned as it stands, empty or
            // partly filled, never null.
            return dataTable;
        }
        /// <summary>
        /// SQLite version of the same latest-session query. The connection and filter rules are the
        /// same as above.
        /// </summary>
        private DataTable getRecordsFromSqlite(string tableName, SQLiteConnection sqlConnection, string filterText)
        {
            DataTable dataTable = new DataTable();
            string filterQuery = string.Empty;
            try
            {
                if (filterText != "")
                {
                    filterQuery = string.Format(" AND {0}", filterText);
                }
                string qrystring = string.Empty;

                qrystring = string.Format("SELECT * FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0}) {1}", tableName, filterQuery);

                SQLiteDataAdapter adap = new SQLiteDataAdapter(new SQLiteCommand(qrystring, sqlConnection) { CommandTimeout = 0 });
                adap.Fill(dataTable);
                sqlConnection.Close();
                adap.Dispose();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getRecordsFromSql", ex.Message);
            }
            return dataTable;
        }

        /// <summary>
        /// OLE DB version of the same latest-session query, for database files read through an
        /// OleDbConnection. It also closes the connection after the fill and returns an empty or
        /// partial table on failure.
        /// </summary>
        private DataTable getRecordsFromMdb(string tableName, OleDbConnection sqlConnection, string filterText)
        {
            DataTable dataTable = new DataTable();
            string filterQuery = string.Empty;
            try
            {
                if (filterText != "")
                {
                    filterQuery = string.Format(" AND {0}", filterText);
                }
                string qrystring = string.Empty;

                qrystring = string.Format("SELECT * FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0}) {1}", tableName, filterQuery);
                OleDbDataAdapter adap = new OleDbDataAdapter(new OleDbCommand(qrystring, sqlConnection) { CommandTimeout = 0 });
                adap.Fill(dataTable);
                sqlConnection.Close();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getRecordsFromMdb", ex.Message);
            }
            return dataTable;
        }

        #endregion
    }

}

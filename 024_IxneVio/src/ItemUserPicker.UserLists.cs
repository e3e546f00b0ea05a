/*
 * Builds and fills the picker's selected-users list from several sources. Each source handler
 * resets the window, points the shared Reports and tableName fields at a cache table, and then
 * either starts a BackgroundWorker or opens modal dialogs and loads the chosen users itself. Rows
 * become ListviewCol items, deduplicated by email address, sorted by name and bound to
 * lvwSelectedUsers; HideProgressEx or an inline block then restores buttons and status labels.
 * getRecordsFromSql, getRecordsFromSqlite and getRecordsFromMdb read the latest session of a cache
 * table through SQL Server, SQLite or OLE DB with the same query text. ConvertValueToDbtype turns
 * text into a typed value or an SQL literal by .NET type name, GetDateRange turns date phrases
 * into ranges, and GetCountryCode turns country names into region codes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using ZalvaVik;
using MailSuite.Support;
using System.Data.SqlClient;
using System.ComponentModel;
using System.Data.SQLite;
using System.Data.OleDb;
using System.Linq;
using System.Windows.Documents;
using Pelvera.Office.Application.WindowsManagement;
using static Pelvera.Office.Application.Logging.ErrorLog;
using Microsoft.Graph;
using System.Text;
using System.Globalization;
using UserGroupMain = MailboxPermission.GroupSelectionDialog;

namespace IxneVio
{
    #region ItemUser_Picker

    /// <summary>
    /// Interaction logic for ItemUserPicker.xaml
    /// </summary>
    public partial class ItemUserPicker : System.Windows.Window
    {
        /// <summary>
        /// Turns UsersInformation records into ListviewCol rows and binds them, sorted by display
        /// name, to lvwSelectedUsers. Every control access and every row creation goes through
        /// Dispatcher.Invoke, so the method can be called from a worker thread. On an empty input
        /// only the no-object label is shown, and the buttons keep whatever state they had.
        /// </summary>
        private void AddFilteredUserstoListview(List<UsersInformation> filteredUsersColl)
        {
            try
            {
                #region Filter Item and Create ListView Items
                if (filteredUsersColl.Count > 0)
                {
                    // Filled from inside the Invoke delegates below and bound once the loop has
                    // finished.
                    List<ListviewCol> Listviewcollection = new List<ListviewCol>();
                    // Holds the email addresses already added. List.Contains compares strings
                    // ordinally and case-sensitively, so 'A@x' and 'a@x' both get a row, while a
                    // second record with exactly the same address is dropped and the first one
                    // wins.
                    List<string> lstEmailAddresses = new List<string>();

                    foreach (var UserCollectionItems in filteredUsersColl)
                    {
                        // Retrieving the username and loading it in the Selected users list box. 
                        try
                        {
                            bool lstItem = false;
                            // ToString on a null DisplayName, EmailAddress or DistingName throws;
                            // the catch below logs it and skips only that record.
                            string DisplayName = UserCollectionItems.DisplayName.ToString();
                            string EmailAddr = UserCollectionItems.EmailAddress.ToString();
                            string lstDistName = UserCollectionItems.DistingName.ToString();
                            // These records carry no alias, identity or account type, so those
                            // columns stay empty; MBColor starts as 'No' for every row, as in the
                            // group path.
                            string lstAlias = "";
                            string lstIdentity = "";
                            string lstAccountType = "";
                            string lstColor = "No";

                            if (!lstEmailAddresses.Contains(EmailAddr))
                            {
                                lstEmailAddresses.Add(EmailAddr);

                                // Dispatcher.Invoke runs the delegate synchronously, so each row
                                // is already in Listviewcollection when the loop moves on and when
                                // the list is bound below.
                                this.Dispatcher.Invoke(() =>
                                {
                                    ListviewCol lstView = new ListviewCol()
                                    {
                                        Tag = EmailAddr,
                                        MBItem = lstItem,
                                        MBName = DisplayName,
                                        MBEmailAddress = EmailAddr,
                                        MBDistingName = lstDistName,
                                        MBAlias = lstAlias,
                                        MBIdentity = lstIdentity,
                                        MBType = lstAccountType,
                                        MBColor = lstColor
                                    };
                                    Listviewcollection.Add(lstView);
                                });

                            }

                        }
                        catch (Exception ex)
                        {
                            // Logging and continuing keeps one malformed record from ending the
                            // whole load.
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "AddFilteredUserstoListview", ex.Message);
                        }
                    }

                    // Sorting the User name and display it in the selected users list box.
                    this.Dispatcher.Invoke(() =>
                    {
                        btnOk.IsEnabled = true;
                        ChkSelectAll.IsEnabled = true;
                        btnSearchUser.IsEnabled = true;
                        // OrderBy is lazy; the ListView enumerates it when bound, and Items.Count
                        // below reads that sorted view, so the 'found' text counts unique
                        // addresses, not input records.
                        lvwSelectedUsers.ItemsSource = Listviewcollection.OrderBy(User => User.MBName);
                        lblstatus.Visibility = System.Windows.Visibility.Visible;
                        lblProgress.Visibility = System.Windows.Visibility.Visible;
                        Userprogrssbar.Visibility = System.Windows.Visibility.Hidden;
                        // UserCollection is cleared by SetUIProperties before each source, so this
                        // count covers only what was added to it since then.
                        lblProgress.Content = string.Format("{0} user(s) selected.", UserCollection.Count);
                        lblstatus.Content = lvwSelectedUsers.Items.Count + " user(s) found.";
                    });
                }
                else
                {
                    // Only the no-object label changes on this path; status texts and buttons are
                    // left as they were.
                    this.Dispatcher.Invoke(() =>
                    {
                        lblNoobject.Visibility = System.Windows.Visibility.Visible;
                    });
                }
                #endregion
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "AddFilteredUserstoListview", ex.Message);
            }
        }

        /// <summary>
        /// Maps an English country name to its two-letter ISO region code by scanning the specific
        /// and installed Win32 cultures and comparing RegionInfo.EnglishName exactly, case
        /// included. For example 'Germany' yields 'DE', while 'germany' or an unknown name yields
        /// the empty string. The first matching culture ends the search.
        /// </summary>
        private string GetCountryCode(string fullName)
        {
            string countryCode = string.Empty;
            try
            {
                foreach (CultureInfo info in CultureInfo.GetCultures(CultureTypes.SpecificCultures | CultureTypes.InstalledWin32Cultures))
                {
                    try
                    {
                        // Building a RegionInfo from an LCID can throw for some cultures; the
                        // inner catch logs it and moves to the next culture instead of abandoning
                        // the search.
                        RegionInfo check_country = new RegionInfo(info.LCID);
                        if (check_country.EnglishName == fullName)
                        {
                            countryCode = check_country.TwoLetterISORegionName;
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
            // Returns string.Empty when nothing matched or the culture list could not be read.
            return countryCode;
        }


        /// <summary>
        /// Converts a relative date phrase into one date or a 'start to end' range string; matching
        /// ignores case because the input is lower-cased first. Dates are midnight DateTime values
        /// rendered with the current culture's ToString, so the text follows the machine's regional
        /// settings. Any other input, including an explicit date, is returned unchanged with its
        /// original casing. A null value throws from ToLower, as nothing here catches it.
        /// </summary>
        public string GetDateRange(string value)
        {
            string datetimeValue = string.Empty;
            string withoutSplitvalue = value.ToLower();

            switch (withoutSplitvalue)
            {
                case "yesterday":
                    var yesterday = DateTime.Now.AddDays(-1);
                    datetimeValue = yesterday.Date.ToString();
                    break;

                case "today":
                    datetimeValue = DateTime.Now.Date.ToString();
                    break;

                // Spans the date seven days back through today, both included: on the 20th this
                // gives the 13th to the 20th.
                case "in the last 7 days":
                    var last7 = DateTime.Now.AddDays(-7);
                    datetimeValue = string.Format("{0} to {1}", last7.Date.ToString(), DateTime.Now.Date.ToString());
                    break;

                // Weeks start on Sunday. The loop walks back from today to the most recent Sunday
                // (today itself if it is Sunday), and the previous week is the seven days before
                // it. On Wednesday the 17th the loop stops at Sunday the 14th, giving Sunday the
                // 7th to Saturday the 13th.
                case "last week":
                    var firstDayOfWeek1 = DayOfWeek.Sunday;
                    var currDate = DateTime.Today;

                    while (currDate.DayOfWeek != firstDayOfWeek1)
                        currDate = currDate.AddDays(-1);

                    var start2 = currDate.AddDays(-7);
                    var end2 = currDate.AddDays(-1);
                    datetimeValue = string.Format("{0} to {1}", start2.Date.ToString(), end2.Date.ToString());
                    break;

                // Same Sunday search as above, then six days forward: on Wednesday the 17th this
                // gives Sunday the 14th to Saturday the 20th, including days still ahead.
                case "this week":
                    var firstDayOfWeek = DayOfWeek.Sunday;
                    var currDate1 = DateTime.Today;

                    while (currDate1.DayOfWeek != firstDayOfWeek)
                        currDate1 = currDate1.AddDays(-1);

                    var end = currDate1.AddDays(6);
                    datetimeValue = string.Format("{0} to {1}", currDate1.Date.ToString(), end.Date.ToString());
                    break;

                // AddMonths(-1) picks the previous calendar month, rolling the year back in
                // January, and DaysInMonth supplies its last day, so in March the range is
                // February 1 to February 28 or 29.
                case "last month":

                    var previousMonth = DateTime.Now.AddMonths(-1);
                    var startCurrentMonth = new DateTime(previousMonth.Year, previousMonth.Month, 1);
                    var endCurrentMonth = new DateTime(previousMonth.Year, previousMonth.Month, DateTime.DaysInMonth(previousMonth.Year, previousMonth.Month));
                    datetimeValue = string.Format("{0} to {1}", startCurrentMonth.Date.ToString(), endCurrentMonth.Date.ToString());
                    break;

                // First to last day of the current month, including days that have not come yet;
                // in a 30-day month the range ends on the 30th.
                case "this month":
                    var startLastMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                    var endLastMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month));
                    datetimeValue = string.Format("{0} to {1}", startLastMonth.Date.ToString(), endLastMonth.Date.ToString());
                    break;

                default:
                    datetimeValue = value;
                    break;
            }
            return datetimeValue;

        }

        /// <summary>
        /// Puts the window back into its idle state after a load: hides the progress bar and
        /// loading text, re-enables refresh and the source list, and sets the found count from the
        /// bound ListView. It touches controls directly, so it must run on the UI thread;
        /// AttributesUsers_MouseUp calls it both directly and through Dispatcher.Invoke.
        /// </summary>
        private void HideProgressEx()
        {
            Userprogrssbar.Visibility = System.Windows.Visibility.Hidden;
            lblLoadingText.Visibility = System.Windows.Visibility.Collapsed;

            btnRefreshUser.IsEnabled = true;
            // lstitem is cleared here, so this branch runs at most once per assignment of lstitem
            // elsewhere; the status text it sets is written again at the end either way.
            if (lstitem != null)
            {
                lblstatus.Content = lvwSelectedUsers.Items.Count + " user(s) found.";
                lstitem = null;
            }
            // With no rows, select-all and search are disabled because there is nothing to act on;
            // btnOk keeps whatever state it had.
            if (lvwSelectedUsers.Items.Count == 0)
            {
                lblNoobject.Visibility = System.Windows.Visibility.Visible;
                lblNoobject.BringIntoView();
                lblProgress.Content = string.Empty;
                ChkSelectAll.IsEnabled = false;
                btnSearchUser.IsEnabled = false;

            }
            else
            {
                lblNoobject.Visibility = System.Windows.Visibility.Collapsed;
                btnOk.IsEnabled = true;
                ChkSelectAll.IsEnabled = true;
                btnSearchUser.IsEnabled = true;
            }
            UserSelection.IsEnabled = true;
            chkUseUsers.IsEnabled = true;
            Userprogrssbar.IsIndeterminate = false;
            lblstatus.Visibility = System.Windows.Visibility.Visible;
            lblstatus.Content = lvwSelectedUsers.Items.Count + " user(s) found.";

        }
        /// <summary>
        /// Resets the window before a new user source is loaded: hides result labels, shows the
        /// data-collection time labels, unbinds the ListView and clears UserCollection, so choices
        /// from the previous source do not carry over. UserSelection stays disabled until a later
        /// step such as HideProgressEx enables it again.
        /// </summary>
        private void SetUIProperties()
        {
            lblProgress.Visibility = System.Windows.Visibility.Collapsed;
            lblNoobject.Visibility = System.Windows.Visibility.Collapsed;
            lblstatus.Visibility = System.Windows.Visibility.Collapsed;
            lblDataColl.Visibility = Visibility.Visible;
            lblDataCollectionTime.Visibility = System.Windows.Visibility.Visible;

            btnRefreshUser.IsEnabled = true;
            lvwSelectedUsers.ItemsSource = null;
            UserCollection.Clear();

            lblstatus.Visibility = System.Windows.Visibility.Collapsed;
            UserSelection.IsEnabled = false;
            // The Unchecked handler is detached while the box is cleared, so resetting it does not
            // run ChkSelectAll_Unchecked against the list being replaced, and is attached again
            // right after.
            ChkSelectAll.Unchecked -= ChkSelectAll_Unchecked;
            ChkSelectAll.IsChecked = false;
            ChkSelectAll.Unchecked += ChkSelectAll_Unchecked;
        }

        /// <summary>
        /// Loads every user. Reports and tableName are shared fields, set before
        /// EnumerateRecipients and the worker start so that this load uses the chosen table;
        /// MailboxReport picks the mailbox cache table instead of the user-mailbox one.
        /// </summary>
        private void AllUsers_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                SetUIProperties();

                if (MailboxReport == true)
                {
                    Reports = (int)DataCollectionTables.DataBase_Tables.Mailbox;
                    tableName = "Cache_Mailbox";
                }
                else
                {
                    Reports = (int)DataCollectionTables.DataBase_Tables.User_Mailbox;
                    tableName = "Cache_User_Mailbox";
                }

                EnumerateRecipients();

                RefreshAllUsers = true;
                SelectedListBoxItem = "All Users";

                // A new BackgroundWorker is created on each click, with its handlers attached
                // before RunWorkerAsync. DoWork runs on a pool thread, and because the worker is
                // started from the UI thread, RunWorkerCompleted is raised back on that thread.
                backGroundworker = new System.ComponentModel.BackgroundWorker();
                backGroundworker.DoWork += new System.ComponentModel.DoWorkEventHandler(backgroundworker_DoWork);
                backGroundworker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(backgroundworker_RunWorkerCompleted);
                backGroundworker.RunWorkerAsync();

            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "AllUsers_MouseUp", ex.Message);
            }
        }

        /// <summary>
        /// Same pattern as AllUsers_MouseUp for the admin role members cache table, with its own
        /// worker field and handlers.
        /// </summary>
        private void AdminRoleUsers_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                SetUIProperties();

                Reports = (int)DataCollectionTables.DataBase_Tables.User_Mailbox;
                tableName = "Cache_Admin1_RoleMembers";
                EnumerateUsersfromDB();

                RefreshAdminRoleUsers = true;
                SelectedListBoxItem = "Admin Role Users";

                backGroundworkerAdmin = new System.ComponentModel.BackgroundWorker();
                backGroundworkerAdmin.DoWork += new System.ComponentModel.DoWorkEventHandler(backgroundworkerAdmin_DoWork);
                backGroundworkerAdmin.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(backgroundworkerAdmin_RunWorkerCompleted);
                backGroundworkerAdmin.RunWorkerAsync();

            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "AdminRoleUsers_MouseUp", ex.Message);
            }
        }

        /// <summary>
        /// Lets the user pick groups in a modal dialog and then loads their members synchronously
        /// on the UI thread. The dialog reports its choice through the static
        /// UserGroupMain.SelectedGroupColl, whose entries become one OR filter for
        /// GetUsersFromGroups; the resulting rows are bound like the other sources.
        /// </summary>
        private void GroupUsers_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                SetUIProperties();

                Reports = (int)DataCollectionTables.DataBase_Tables.User_Mailbox;
                tableName = "Cache_AllGroups";
                EnumerateUsersfromDB();

                // Refresh stays disabled for this source, whose members come only from the groups
                // picked in the dialog.
                btnRefreshUser.IsEnabled = false;
                RefreshGroupUsers = true;
                SelectedListBoxItem = "Group Users";


                UserGroupMain group = new UserGroupMain();
                System.Windows.Forms.Application.EnableVisualStyles();

                group.Owner = System.Windows.Application.Current.MainWindow;
                group.UserName = MailSuite.Support.Valuestore.UserName;
                group.Password = MailSuite.Support.Valuestore.Password;
                // The dialog receives the groups chosen on the previous visit (GroupsCollection is
                // updated below) and the refresh flag set just above.
                group.GroupColl = GroupsCollection;
                group.RefreshGroups = RefreshGroupUsers;
                // ShowDialog blocks until the dialog closes, so SelectedGroupColl is read only
                // after the user has finished choosing.
                group.ShowDialog();

                RefreshGroupUsers = true;

                UserSelection.IsEnabled = true;

                // A fresh table means that when no group is selected, Rows.Count is 0 and the
                // no-object label is shown below.
                recordsTable = new System.Data.DataTable();

                if (UserGroupMain.SelectedGroupColl != null && UserGroupMain.SelectedGroupColl.Count > 0)
                {
                    tableName = "Cache_GroupUsers";
                    string _filterExpression = string.Empty;

                    // Kept for the next time the dialog opens.
                    GroupsCollection = UserGroupMain.SelectedGroupColl;

                    foreach (KeyValuePair<string, string[]> selGroup in UserGroupMain.SelectedGroupColl)
                    {
                        //Item 0 is Identity
                        string groupIdentity = selGroup.Value[0];

                        // Apostrophes are doubled because the identity is placed inside a quoted
                        // literal in the filter.
                        if (!string.IsNullOrEmpty(groupIdentity) && (groupIdentity.ToString().Contains("'")))
                        {
                            groupIdentity = groupIdentity.ToString().Replace("'", "''");
                        }

                        // One clause per group, joined with OR: for groups 'Sales' and 'O'Neil
                        // Team' the filter is [ObjectType] = 'Sales' OR [ObjectType] = 'O''Neil
                        // Team'.
                        if (string.IsNullOrEmpty(_filterExpression))
                        {
                            _filterExpression = string.Format("[ObjectType] = '{0}'", groupIdentity);
                        }
                        else
                        {
                            _filterExpression += string.Format(" OR [ObjectType] = '{0}'", groupIdentity);
                        }
                    }

                    // recordsTable is passed by ref and holds the member rows afterwards.
                    GetUsersFromGroups(_filterExpression, ref recordsTable);
                }

                // This handler runs on the UI thread, where Dispatcher.Invoke executes the
                // delegate at once; the ListView is unbound before the new rows are built.
                this.Dispatcher.Invoke(() =>
                {
                    lvwSelectedUsers.ItemsSource = null;
                });

                if (recordsTable.Rows.Count > 0)
                {
                    int j = 1;
                    lblNoobject.Visibility = System.Windows.Visibility.Collapsed;
                    List<ListviewCol> Listviewcollection = new List<ListviewCol>();
                    List<string> lstEmailAddresses = new List<string>();

                    // Columns are read by position: 0 name, 1 email address, 2 distinguished name,
                    // 3 alias, 4 identity, 5 account type. A row with fewer columns throws, and
                    // the catch logs and skips it.
                    foreach (System.Data.DataRow dr in recordsTable.Rows)
                    {
                        try
                        {
                            bool lstItem = false;
                            string lstName = dr[0].ToString();
                            string lstEmailAddr = dr[1].ToString();
                            string lstDistName = dr[2].ToString();
                            string lstAlias = dr[3].ToString();
                            string lstIdentity = dr[4].ToString();
                            string lstAccountType = dr[5].ToString();
                            string lstColor = "No";

                            // A user who belongs to several selected groups appears once, keyed by
                            // exact email address.
                            if (!lstEmailAddresses.Contains(lstEmailAddr))
                            {
                                lstEmailAddresses.Add(lstEmailAddr);
                                this.Dispatcher.Invoke(() =>
                                {
                                    ListviewCol lstView = new ListviewCol()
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
                                    };
                                    Listviewcollection.Add(lstView);
                                });

                                j += 1;
                            }
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "GetUsersFromGroups", ex.Message);
                        }
                    }

                    this.Dispatcher.Invoke(() =>
                    {
                        lvwSelectedUsers.ItemsSource = Listviewcollection.OrderBy(User => User.MBName);
                    });

                    this.Dispatcher.Invoke(() =>
                    {
                        lblDataCollectionTime.Content = dateCollectionTime.ToString();
                        btnOk.IsEnabled = true;
                        ChkSelectAll.IsEnabled = true;
                        btnSearchUser.IsEnabled = true;
                        lblProgress.Visibility = System.Windows.Visibility.Visible;
                        lblstatus.Visibility = System.Windows.Visibility.Visible;
                        Userprogrssbar.Visibility = System.Windows.Visibility.Hidden;
                        lblProgress.Content = string.Format("{0} user(s) selected.", UserCollection.Count);
                        lblstatus.Content = lvwSelectedUsers.Items.Count + " user(s) found.";
                    });
                }
                else
                {
                    // Also reached when the dialog was closed without a selection or the groups
                    // had no members; the status labels stay hidden from SetUIProperties.
                    lblNoobject.Visibility = System.Windows.Visibility.Visible;
                    lblNoobject.BringIntoView();
                }

            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GroupUsers_MouseUp", ex.Message);
            }
        }

        /// <summary>
        /// Same worker pattern as AllUsers_MouseUp for the mobile devices cache table.
        /// </summary>
        private void MobileDeviceUsers_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                SetUIProperties();

                Reports = (int)DataCollectionTables.DataBase_Tables.User_Mailbox;
                tableName = "Cache_MobileDevices";
                EnumerateUsersfromDB();

                RefreshMobileDeviceUsers = true;
                SelectedListBoxItem = "Mobile Devices";

                backGroundworkerMobile = new System.ComponentModel.BackgroundWorker();
                backGroundworkerMobile.DoWork += new System.ComponentModel.DoWorkEventHandler(backgroundworkerMobile_DoWork);
                backGroundworkerMobile.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(backgroundworkerMobile_RunWorkerCompleted);
                backGroundworkerMobile.RunWorkerAsync();

            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "MobileDeviceUsers_MouseUp", ex.Message);
            }
        }

        /// <summary>
        /// Lets the user build attribute conditions in a modal dialog and then loads the matching
        /// users. License and user data are fetched first through their own dialogs when their
        /// static collections are empty. If cached rows exist, the user may reuse them and they are
        /// processed on the UI thread; otherwise a background worker loads the users.
        /// </summary>
        private void AttributesUsers_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                SetUIProperties();

                SelectedListBoxItem = "User Attributes";

                btnRefreshUser.IsEnabled = false;

                Attributesselect = new UserAttributeMain();

                //load the collection
                if (MailSuite.Support.FetchLicense.orgInfoColl.Count == 0)
                {
                    // The fetch dialog runs only when no organisation license information is
                    // loaded yet, before the collection is handed to the attribute dialog's combo.
                    fetchLic.featurename = "Fetch License";
                    fetchLic.ShowDialog();
                }
                Attributesselect.LoadOrgLicenseInCombo(MailSuite.Support.FetchLicense.orgInfoColl);

                try
                {
                    //need to refresh the user collection
                    MailSuite.Support.FetchUsers fetchUser = new MailSuite.Support.FetchUsers();
                    // Users are fetched only when the static collection is empty; a failure here
                    // is logged and the attribute dialog still opens.
                    if (MailSuite.Support.FetchUsers.userInfoColl.Count == 0)
                    {
                        fetchUser.ShowDialog();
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

                // The dialog's static flags decide the combine mode; if neither is set, the
                // previous ANDCondition and ORCondition values remain.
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

                this.Dispatcher.Invoke(() =>
                {
                    lvwSelectedUsers.ItemsSource = null;
                });

                // Without any mapping rows there is nothing to filter on, so the else branch ends
                // the load and shows the no-object label.
                if (UserAttributeMain.itemmappingList != null && UserAttributeMain.itemmappingList.mappingDetails.Count > 0)
                {
                    bool isDBRetrievalNeeded = false;
                    lblNoobject.Visibility = System.Windows.Visibility.Collapsed;
                    Reports = (int)DataCollectionTables.DataBase_Tables.User_Mailbox;
                    tableName = "Cache_UserAttributeMailbox";
                    EnumerateUsersfromDB();

                    // Cached rows are offered only while RefreshUserAttributes is false. Answering
                    // No empties the table, which forces the background load below; Yes sets the
                    // flag, so later visits skip the question.
                    if (recordsTable.Rows.Count > 0 && !MailSuite.Support.Valuestore.RefreshUserAttributes)
                    {
                        if (MessageBox.Show("Do you want to load users from local database?", "Users", MessageBoxButton.YesNo, MessageBoxImage.Question) == System.Windows.MessageBoxResult.No)
                        {
                            recordsTable.Clear();
                        }
                        else
                        {
                            MailSuite.Support.Valuestore.RefreshUserAttributes = true;
                        }

                    }

                    // An empty table, from no cache or from a No answer, starts the worker;
                    // setting RefreshUserAttributes keeps later visits from asking again.
                    if (recordsTable.Rows.Count == 0)
                    {
                        isDBRetrievalNeeded = true;

                        MailSuite.Support.Valuestore.RefreshUserAttributes = true;
                        backGroundworkerAttributes = new System.ComponentModel.BackgroundWorker();
                        backGroundworkerAttributes.DoWork += new System.ComponentModel.DoWorkEventHandler(backgroundworkerAttributes_DoWork);
                        backGroundworkerAttributes.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(backgroundworkerAttributes_RunWorkerCompleted);
                        backGroundworkerAttributes.RunWorkerAsync();
                    }

                    // Runs only when the worker was not started: cached rows are processed
                    // directly on the UI thread with the wait cursor shown, and HideProgressEx
                    // restores the controls afterwards.
                    if (!isDBRetrievalNeeded && recordsTable.Rows.Count > 0)
                    {
                        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                        GetUsersForAttributes(recordsTable);
                        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                        HideProgressEx();
                    }
                }
                else
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        HideProgressEx();
                        lblNoobject.Visibility = System.Windows.Visibility.Visible;
                        lblNoobject.BringIntoView();
                    });
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "AttributesUsers_MouseUp", ex.Message);
            }
        }
        /// <summary>
        /// Reads the rows of the most recent collection session from a SQL Server table: the
        /// subquery finds the largest [Session Index], and only rows carrying it are returned. A
        /// non-empty filterText is appended verbatim after AND, so table Cache_AllGroups with
        /// filter [ObjectType] = 'Sales' ends in ...FROM Cache_AllGroups) AND [ObjectType] =
        /// 'Sales'. Both strings go straight into the command text, so the filter must be valid SQL
        /// with its literals already escaped.
        /// </summary>
        private DataTable getRecordsFromSql(string tableName, SqlConnection sqlConnection, string filterText)
        {
            DataTable dt = new DataTable();
            string whereString = string.Empty;

            try
            {
                if (filterText != "")
                {
                    whereString = string.Format(" AND {0}", filterText);
                }

                string query = string.Empty;

                query = string.Format("SELECT * FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0}) {1}", tableName, whereString);
                // CommandTimeout 0 removes the time limit for SqlCommand, so large cache tables
                // are not cut off by the default 30 seconds.
                SqlDataAdapter adapter = new SqlDataAdapter(new SqlCommand(query, sqlConnection) { CommandTimeout = 0 });
                // Fill opens the connection if it is closed; the Close after it leaves the
                // connection closed in either case.
                adapter.Fill(dt);
                sqlConnection.Close();
                adapter.Dispose();
            }
            catch (Exception ex)
            {
                // On failure the error is logged and the table is returned as filled so far, often
                // empty, so callers see no exception.
                ActiveErrorLogWriter.WriteToLog(ModuleName, "getRecordsFromSql", ex.Message);
            }
            return dt;
        }

        /// <summary>
        /// Same latest-session query as getRecordsFromSql against a SQLite connection, where
        /// bracketed names such as [Session Index] are also accepted.
        /// </summary>
        private DataTable getRecordsFromSqlite(string tableName, SQLiteConnection sqlConnection, string filterText)
        {
            DataTable dt = new DataTable();
            string whereString = string.Empty;

            try
            {
                if (filterText != "")
                {
                    whereString = string.Format(" AND {0}", filterText);
                }

                string query = string.Empty;

                query = string.Format("SELECT * FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0}) {1}", tableName, whereString);
                SQLiteDataAdapter adapter = new SQLiteDataAdapter(new SQLiteCommand(query, sqlConnection) { CommandTimeout = 0 });
                adapter.Fill(dt);
                sqlConnection.Close();
                adapter.Dispose();
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "getRecordsFromSql", ex.Message);
            }
            return dt;
        }

        /// <summary>
        /// Same latest-session query and filter rule through an OleDbConnection; unlike the two
        /// methods above, the adapter is not disposed here.
        /// </summary>
        private DataTable getRecordsFromMdb(string tableName, OleDbConnection sqlConnection, string filterText)
        {
            DataTable dt = new DataTable();
            string whereString = string.Empty;

            try
            {
                if (filterText != "")
                {
                    whereString = string.Format(" AND {0}", filterText);
                }

                string query = string.Empty;

                query = string.Format("SELECT * FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0}) {1}", tableName, whereString);
                OleDbDataAdapter adapter = new OleDbDataAdapter(new OleDbCommand(query, sqlConnection) { CommandTimeout = 0 });
                adapter.Fill(dt);
                sqlConnection.Close();
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "getRecordsFromMdb", ex.Message);
            }
            return dt;
        }
        /// <summary>
        /// Converts a text value into what the caller needs for a column of the given .NET type
        /// name. Numeric and Boolean types come back as boxed CLR values, dates and Single as
        /// unquoted text, and Byte[], TimeSpan, Byte, Guid and all other types as single-quoted SQL
        /// literals. A null value gives the matching System.Data.SqlTypes null, except TimeSpan,
        /// which gives TimeSpan.Zero. If parsing fails, the error is logged and the value comes
        /// back as text.
        /// </summary>
        private object ConvertValueToDbtype(string fieldValue, string dbfldType)
        {
            object retValue;

            try
            {
                // Only System.String values get apostrophes doubled here; the default case below
                // then wraps them, so O'Neil becomes 'O''Neil'.
                if (fieldValue != null && dbfldType == "System.String" && (fieldValue.ToString().Contains("'")))
                {
                    fieldValue = fieldValue.ToString().Replace("'", "''");
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "convertvaluetodbtype_singlequote", ex.Message);
            }

            // retValue starts as this escaped text, so a parse failure in the switch returns it as
            // is, without the comma or dot stripping done later.
            retValue = fieldValue;

            try
            {
                switch (dbfldType)
                {
                    case "System.Int64":
                        if (fieldValue == null)
                        {
                            retValue = System.Data.SqlTypes.SqlInt64.Null;
                        }
                        else
                        {
                            // Thousands separators and dots are both removed before parsing, so
                            // '1,234' gives 1234 and '12.5' gives 125; Int64.Parse then uses the
                            // current culture.
                            if (fieldValue.Contains(','))
                            {
                                fieldValue = fieldValue.Replace(",", "");
                            }

                            if (fieldValue.Contains('.'))
                            {
                                fieldValue = fieldValue.Replace(".", "");
                            }
                            retValue = Int64.Parse(fieldValue);
                        }
                        break;
                    case "System.Byte[]":
                        if (fieldValue == null)
                        {
                            retValue = System.Data.SqlTypes.SqlBytes.Null;
                        }
                        else
                        {

                            // Each character becomes its ASCII byte and the bytes are written as
                            // one hex string in quotes, so 'AB' gives '4142'; Encoding.ASCII turns
                            // non-ASCII characters into '?' (3F).
                            retValue = Encoding.ASCII.GetBytes(fieldValue);
                            retValue = string.Format("'{0}'", BitConverter.ToString((byte[])retValue).Replace("-", ""));
                        }

                        break;
                    case "System.Boolean":
                        if (fieldValue == null)
                        {
                            retValue = System.Data.SqlTypes.SqlBoolean.Null;
                        }
                        else
                        {
                            // yes, no, 1 and 0 are mapped case-insensitively to true or false;
                            // Boolean.Parse then accepts true or false in any case, and anything
                            // else, such as '2', throws and is logged.
                            if (fieldValue.ToLower() == "yes")
                            {
                                fieldValue = "true";
                            }

                            if (fieldValue.ToLower() == "no")
                            {
                                fieldValue = "false";
                            }
                            if (fieldValue.ToLower() == "1")
                            {
                                fieldValue = "true";
                            }

                            if (fieldValue.ToLower() == "0")
                            {
                                fieldValue = "false";
                            }

                            retValue = Boolean.Parse(fieldValue);
                        }
                        break;
                    case "System.DateTime":
                        if (fieldValue != null)
                        {
                            // Parsed with the invariant culture, so the day and month order does
                            // not depend on the machine's settings; the result is text without
                            // quotes, unlike the other text-like cases.
                            retValue = Convert.ToDateTime(fieldValue, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                            retValue = string.Format("{0}", retValue);
                        }
                        else
                        {
                            retValue = System.Data.SqlTypes.SqlDateTime.Null;
                        }
                        break;
                    // Handled exactly like System.DateTime, with SqlDateTime.Null for a null
                    // value.
                    case "System.DateTimeOffset":
                        if (fieldValue == null)
                        {
                            retValue = System.Data.SqlTypes.SqlDateTime.Null;
                        }
                        else
                        {
                            retValue = Convert.ToDateTime(fieldValue, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                            retValue = string.Format("{0}", retValue);
                        }
                        break;
                    case "System.Decimal":
                        if (fieldValue == null)
                        {
                            retValue = System.Data.SqlTypes.SqlDecimal.Null;
                        }
                        else
                        {
                            // Only commas are removed; the dot stays as the decimal point under
                            // the invariant culture, so '1,234.50' gives 1234.50.
                            if (fieldValue.Contains(','))
                            {
                                fieldValue = fieldValue.Replace(",", "");
                            }

                            retValue = Decimal.Parse(fieldValue, CultureInfo.InvariantCulture);
                        }
                        break;
                    case "System.Double":
                        if (fieldValue == null)
                        {
                            retValue = System.Data.SqlTypes.SqlDouble.Null;
                        }
                        else
                        {
                            if (fieldValue.Contains(','))
                            {
                                fieldValue = fieldValue.Replace(",", "");
                            }

                            // Same rule as Decimal: '2,500.75' gives 2500.75 as a double.
                            retValue = Double.Parse(fieldValue, CultureInfo.InvariantCulture);
                        }
                        break;
                    case "System.Int32":
                        if (fieldValue == null)
                        {
                            retValue = System.Data.SqlTypes.SqlInt32.Null;
                        }
                        else
                        {

                            // Same stripping as Int64; values outside the Int32 range throw
                            // OverflowException, which is logged and leaves the escaped text as
                            // the result.
                            if (fieldValue.Contains(','))
                            {
                                fieldValue = fieldValue.Replace(",", "");
                            }

                            if (fieldValue.Contains('.'))
                            {
                                fieldValue = fieldValue.Replace(".", "");
                            }

                            retValue = Int32.Parse(fieldValue);
                        }
                        break;
                    case "System.Single":
                        if (fieldValue == null)
                        {
                            retValue = System.Data.SqlTypes.SqlSingle.Null;
                        }
                        else
                        {

                            // Single.Parse uses the current culture, and the number is returned as
                            // unquoted text, not as a float.
                            retValue = Single.Parse(fieldValue);
                            retValue = string.Format("{0}", retValue);
                        }
                        break;
                    case "System.Int16":
                        if (fieldValue == null)
                        {
                            retValue = System.Data.SqlTypes.SqlInt16.Null;
                        }
                        else
                        {

                            // Same stripping again; a value above 32767, such as '40,000', throws
                            // on parsing and falls back to the text.
                            if (fieldValue.Contains(','))
                            {
                                fieldValue = fieldValue.Replace(",", "");
                            }

                            if (fieldValue.Contains('.'))
                            {
                                fieldValue = fieldValue.Replace(".", "");
                            }


                            retValue = Int16.Parse(fieldValue);
                        }
                        break;
                    case "System.TimeSpan":
                        if (fieldValue == null)
                        {
                            // A null gives TimeSpan.Zero, a real value, not an SQL null.
                            retValue = TimeSpan.Zero;
                        }
                        else
                        {
                            // TimeSpan.Parse reads forms such as '01:30:00' or '2.01:30:00', and
                            // the result is quoted, e.g. '01:30:00'.
                            retValue = TimeSpan.Parse(fieldValue);
                            retValue = string.Format("'{0}'", retValue);
                        }

                        break;
                    case "System.Byte":
                        if (fieldValue == null)
                        {
                            retValue = System.Data.SqlTypes.SqlByte.Null;
                        }
                        else
                        {
                            // Accepts only 0 to 255, and the number is returned quoted, e.g. '7'.
                            retValue = Byte.Parse(fieldValue);
                            retValue = string.Format("'{0}'", retValue);
                        }

                        break;
                    case "System.Guid":
                        if (fieldValue == null)
                        {
                            retValue = System.Data.SqlTypes.SqlGuid.Null;
                        }
                        else
                        {
                            // Parsing normalises the GUID, which is written back in hyphenated
                            // lowercase form inside quotes, whatever braces or case the input had.
                            retValue = Guid.Parse(fieldValue);
                            retValue = string.Format("'{0}'", retValue);
                        }
                        break;
                    default:
                        // Covers System.String and every type name not listed above.
                        if (fieldValue == null)
                        {
                            retValue = System.Data.SqlTypes.SqlString.Null;
                        }
                        else
                        {
                            retValue = fieldValue;
                            retValue = string.Format("'{0}'", retValue);
                        }

                        break;
                }
            }
            catch (Exception ex)
            {
                // The error is logged, and the method still returns retValue: the escaped text, or
                // a value set before the exception.
                ActiveErrorLogWriter.WriteToLog(ModuleName, "ConvertValueToDbType", ex.Message);
            }
            return retValue;
        }

    }
    #endregion
}

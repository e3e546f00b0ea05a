/*
 * Fills the user-picker window's list view with users drawn from one of several sources: all
 * users, admin role members, members of chosen groups, mobile device users or users matching
 * attribute filters. Each source's MouseUp handler first resets the window with SetUIProperties
 * and sets the shared Reports and tableName fields, then starts a background worker, shows a
 * selection dialog, or both. Rows become ListviewCol items that are deduplicated by email address,
 * sorted by display name and bound to lvwSelectedUsers on the UI thread. HideProgressEx and
 * AddFilteredUserstoListview restore the buttons and status labels once loading ends. Helpers turn
 * a country name into a region code, turn phrases such as "last week" into date ranges, and read
 * the newest session's rows from SQL Server, SQLite or OLE DB tables.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Management.Automation;
using System.Data.SQLite;
using System.Data.OleDb;
using System.Globalization;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;
using System.Data.SqlClient;
using UserGroupMain = MailboxPermission.GroupSelectionDialog;

namespace IxneVio
{
    public partial class UserPickerMain : Window, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
    {
        /// <summary>
        /// Replaces the list view contents with the given users, keeping only the first record for
        /// each email address. Control work goes through Dispatcher.Invoke, so a worker thread can
        /// call this. An empty input only shows the "no objects" label and leaves the current items
        /// and buttons as they are.
        /// </summary>
        private void AddFilteredUserstoListview(List<UsersInformation> filteredUsersColl)
        {
            try
            {
                if (filteredUsersColl.Count > 0)
                {
                    List<ListviewCol> Listviewcollection = new List<ListviewCol>();
                    // Holds every address added so far. For example, two records for the same
                    // address give one row. The check uses List.Contains, which is case-sensitive
                    // string equality.
                    var CheckListUsersCount = new List<string>();
                    foreach (var records in filteredUsersColl)
                    {
                        try
                        {
                            bool lstItem = false;
                            // A null display name, address or distinguished name throws here. The
                            // inner catch logs it and skips only that record.
                            string DisplayName = records.DisplayName.ToString();
                            string EmailAddr = records.EmailAddress.ToString();
                            string lstDistName = records.DistingName.ToString();
                            // The record supplies only name, address and distinguished name.
                            // Alias, identity and type stay empty and the color flag starts as
                            // "No", the same defaults the group path uses below.
                            string lstAlias = string.Empty;
                            string lstIdentity = string.Empty;
                            string lstAccountType = string.Empty;
                            string lstColor = "No";
                            if (!CheckListUsersCount.Contains(EmailAddr))
                            {
                                CheckListUsersCount.Add(EmailAddr);
                                // Invoke runs synchronously on the window's dispatcher thread, so
                                // each item is in Listviewcollection before the loop moves on and
                                // before the final bind.
                                this.Dispatcher.Invoke(delegate
                                {
                                    var list = new ListviewCol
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
                                    Listviewcollection.Add(list);
                                });
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "AddFilteredUserstoListview", ex.Message);
                        }
                    }
                    this.Dispatcher.Invoke(delegate
                    {
                        btnOk.IsEnabled = true;
                        ChkSelectAll.IsEnabled = true;
                        btnSearchUser.IsEnabled = true;
                        // The sort is ascending by MBName with the default string comparer.
                        // Binding the OrderBy query hands the view a deferred sequence, which it
                        // enumerates when it reads Items.
                        lvwSelectedUsers.ItemsSource = Listviewcollection.OrderBy(User => User.MBName);
                        lblstatus.Visibility = Visibility.Visible;
                        lblProgress.Visibility = Visibility.Visible;
                        Userprogrssbar.Visibility = Visibility.Hidden;
                        // lblProgress reports how many users are ticked in UserCollection, while
                        // lblstatus on the next line reports how many rows the view holds.
                        lblProgress.Content = string.Format("{0} user(s) selected.", UserCollection.Count);
                        lblstatus.Content = lvwSelectedUsers.Items.Count + " user(s) found.";
                    });
                }
                else
                {
                    this.Dispatcher.Invoke(delegate
                    {
                        lblNoobject.Visibility = Visibility.Visible;
                    });
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "AddFilteredUserstoListview", ex.Message);
            }
        }
        /// <summary>
        /// Finds the two-letter ISO region code whose RegionInfo.EnglishName exactly matches
        /// fullName, including case; for example "Germany" gives "DE". The scan stops at the first
        /// match, and an empty string comes back when nothing matches.
        /// </summary>
        private string GetCountryCode(string fullName)
        {
            string code = string.Empty;
            try
            {
                foreach (CultureInfo country in CultureInfo.GetCultures(CultureTypes.SpecificCultures | CultureTypes.InstalledWin32Cultures))
                {
                    try
                    {
                        // Some installed cultures have an LCID that cannot build a RegionInfo. The
                        // inner catch logs that culture and keeps scanning rather than ending the
                        // search.
                        RegionInfo region = new RegionInfo(country.LCID);
                        if (region.EnglishName == fullName)
                        {
                            code = region.TwoLetterISORegionName;
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetCountryCode", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetCountryCode", ex.Message);
            }
            return code;
        }
        /// <summary>
        /// Turns a period phrase, matched case-insensitively, into either one date or a "start to
        /// end" string. Dates use DateTime.ToString under the current culture, so they carry a
        /// midnight time part. Any phrase not listed comes back unchanged, and a null value throws
        /// at ToLower with no catch here.
        /// </summary>
        public string GetDateRange(string value)
        {
            string finalvalues = string.Empty;
            switch (value.ToLower())
            {
                case "yesterday":
                    DateTime d = DateTime.Now.AddDays(-1);
                    DateTime yesterday = d.Date;
                    finalvalues = yesterday.ToString();
                    break;

                case "today":
                    DateTime today = DateTime.Now.Date;
                    finalvalues = today.ToString();
                    break;

                // This range covers today and the six days before it, seven days in all. On a
                // Wednesday it runs from the previous Thursday through that Wednesday.
                case "in the last 7 days":
                    DateTime e = DateTime.Now.AddDays(-6);
                    DateTime last7 = e.Date;
                    finalvalues = string.Format("{0} to {1}", last7, DateTime.Now.Date);
                    break;

                case "last week":
                    // Steps back from today to the nearest Sunday on or before it, then reports
                    // the seven days before that Sunday. On a Wednesday the loop moves back three
                    // days, and the result runs from the Sunday a week earlier through the
                    // Saturday just passed. On a Sunday the loop does not run.
                    DayOfWeek startOfWeek = DayOfWeek.Sunday;
                    DateTime lastWeekdate = DateTime.Today;
                    while (lastWeekdate.DayOfWeek != startOfWeek)
                    {
                        lastWeekdate = lastWeekdate.AddDays(-1);
                    }
                    DateTime lastWeekstartdate = lastWeekdate.AddDays(-7);
                    DateTime lastWeekenddate = lastWeekdate.AddDays(-1);
                    finalvalues = string.Format("{0} to {1}", lastWeekstartdate.Date, lastWeekenddate.Date);
                    break;

                // Runs from the Sunday on or before today through the Saturday six days later, so
                // the end date can lie in the future.
                case "this week":
                    DayOfWeek startOfWeek1 = DayOfWeek.Sunday;
                    DateTime thisWeekdate = DateTime.Today;
                    while (thisWeekdate.DayOfWeek != startOfWeek1)
                    {
                        thisWeekdate = thisWeekdate.AddDays(-1);
                    }
                    DateTime thisWeekstartdate = thisWeekdate; 
                    DateTime thisWeekenddate = thisWeekdate.AddDays(6);
                    finalvalues = string.Format("{0} to {1}", thisWeekstartdate.Date, thisWeekenddate.Date);
                    break;

                case "last month":
                    // Only the year and month of the shifted date are used, so AddMonths clamping
                    // the day, or crossing back into the previous year in January, still yields
                    // that month's first and last day.
                    DateTime previousMonth = DateTime.Now.AddMonths(-1);
                    DateTime startmonth = new DateTime(previousMonth.Year, previousMonth.Month, 1);
                    DateTime endmonth = new DateTime(previousMonth.Year, previousMonth.Month, DateTime.DaysInMonth(previousMonth.Year, previousMonth.Month));
                    CultureInfo ci = CultureInfo.InvariantCulture;
                    finalvalues = string.Format("{0} to {1}", startmonth.Date, endmonth.Date);
                    break;
                case "this month":
                    // Runs from the first to the last day of the current month, with the last day
                    // taken from DaysInMonth so leap-year Februaries end on the 29th.
                    DateTime startmonth1 = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                    DateTime endmonth2 = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month));
                    finalvalues = string.Format("{0} to {1}", startmonth1.Date, endmonth2.Date);
                    break;
                default:
                    finalvalues = value;
                    break;
            }
            return finalvalues;
        }

        /// <summary>
        /// Restores the idle state after a load finishes. It touches controls directly, so it must
        /// run on the UI thread. The found count always comes from lvwSelectedUsers.Items, not from
        /// any source table.
        /// </summary>
        private void HideProgressEx()
        {
            Userprogrssbar.Visibility = Visibility.Hidden;
            lblLoadingText.Visibility = Visibility.Collapsed;
            btnRefreshUser.IsEnabled = true;
            // When lstitem is set, the status is refreshed and the field is cleared, so the next
            // call skips this step.
            if (lstitem != null)
            {
                lblstatus.Content = lvwSelectedUsers.Items.Count + " user(s) found.";
                lstitem = null;
            }
            // With no rows the "no objects" label is shown, the selected count is blanked, and
            // select-all and search are disabled. Otherwise those controls and OK are enabled.
            if (lvwSelectedUsers.Items.Count == 0)
            {
                lblNoobject.Visibility = Visibility.Visible;
                lblNoobject.BringIntoView();
                lblProgress.Content = string.Empty;
                ChkSelectAll.IsEnabled = false;
                btnSearchUser.IsEnabled = false ;
            }
            else
            {
                lblNoobject.Visibility = Visibility.Collapsed;
                btnOk.IsEnabled = true;
                ChkSelectAll.IsEnabled = true;
                btnSearchUser.IsEnabled = true;
            }
            // Re-enables the source selector that SetUIProperties disabled at the start of every
            // load.
            UserSelection.IsEnabled = true;
            chkUseUsers.IsEnabled = true;
            Userprogrssbar.IsIndeterminate = false;
            lblstatus.Visibility = Visibility.Visible;
            lblstatus.Content = lvwSelectedUsers.Items.Count + " user(s) found.";
        }
        /// <summary>
        /// Loads the full user list in the background. MailboxReport chooses the source: when true,
        /// Reports is 0 and the table is Cache_Mailbox; otherwise Reports is 5 and the table is
        /// Cache_User_Mailbox. The "external users only" box is shown only when blnExternal is
        /// true.
        /// </summary>
        private void AllUsers_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                SetUIProperties();
                if (MailboxReport == true)
                {
                    Reports = 0;
                    tableName = "Cache_Mailbox";
                }
                else
                {
                    Reports = 5;
                    tableName = "Cache_User_Mailbox";
                }
                if (blnExternal != true)
                {
                    ChkExternalUsersOnly.Visibility = Visibility.Collapsed;
                }
                else
                {
                    ChkExternalUsersOnly.Visibility = Visibility.Visible;
                }
                // EnumerateRecipients runs synchronously on the UI thread before the worker
                // starts. Reports and tableName are shared fields, and every source handler
                // overwrites them.
                EnumerateRecipients();
                RefreshAllUsers = true;
                SelectedListBoxItem = "All Users";
                // Each click creates a fresh worker with its own handlers, so handlers wired on an
                // earlier worker stay on that object and are not attached twice to this one.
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
        /// Admin role source: it uses Cache_Admin1_RoleMembers with Reports 5, reads it through
        /// EnumerateUsersfromDB, and then hands off to the admin worker.
        /// </summary>
        private void AdminRoleUsers_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                SetUIProperties();
                Reports = 5;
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
        /// Group source, which runs entirely on the UI thread. It shows the group dialog modally
        /// with the stored credentials and the previous selection, then builds an OR filter on
        /// [ObjectType] from the groups chosen and loads the members through GetUsersFromGroups.
        /// With groups A and B the filter is "[ObjectType] = 'A' OR [ObjectType] = 'B'".
        /// </summary>
        private void GroupUsers_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                SetUIProperties();
                Reports = 5;
                tableName = "Cache_AllGroups";
                EnumerateUsersfromDB();
                // Refresh is turned off for this source, and HideProgressEx is not called here, so
                // it stays off.
                btnRefreshUser.IsEnabled = false;
                RefreshGroupUsers = true;
                SelectedListBoxItem = "Group Users";
                UserGroupMain selectgroup = new UserGroupMain();
                System.Windows.Forms.Application.EnableVisualStyles();
                selectgroup.Owner = Application.Current.MainWindow;
                selectgroup.UserName = Valuestore.UserName;
                selectgroup.Password = Valuestore.Password;
                selectgroup.GroupColl = this.GroupsCollection;
                selectgroup.RefreshGroups = RefreshGroupUsers;
                selectgroup.ShowDialog();
                RefreshGroupUsers = true;
                UserSelection.IsEnabled = true;
                // Starting from a new empty table means that cancelling the dialog or picking no
                // groups leads to the "no objects" branch, not to rows from an earlier source.
                recordsTable = new DataTable();
                if (UserGroupMain.SelectedGroupColl != null && UserGroupMain.SelectedGroupColl.Count > 0)
                {
                    tableName = "Cache_GroupUsers";
                    string qryGrpuColl = string.Empty;
                    // The selection is stored so the dialog starts with these groups the next time
                    // it opens.
                    GroupsCollection = UserGroupMain.SelectedGroupColl;
                    foreach (var groupColl in UserGroupMain.SelectedGroupColl)
                    {
                        // Each selected entry supplies its first value as the match text. A null
                        // or empty value yields the clause "[ObjectType] = ''".
                        string status = groupColl.Value[0];
                        if (!String.IsNullOrEmpty(status))
                        {
                            if (status.ToString().Contains("'"))
                            {
                                // Doubling each single quote keeps the value inside its SQL string
                                // literal; for example, O'Neil becomes O''Neil.
                                status = status.ToString().Replace("'", "''");
                            }
                        }
                        if (string.IsNullOrEmpty(qryGrpuColl))
                        {
                            qryGrpuColl = string.Format("[ObjectType] = '{0}'", status);
                        }
                        else
                        {
                            qryGrpuColl = qryGrpuColl + string.Format(" OR [ObjectType] = '{0}'", status);
                        }
                    }
                    GetUsersFromGroups(qryGrpuColl, ref recordsTable);
                }
                this.Dispatcher.Invoke(delegate
                {
                    lvwSelectedUsers.ItemsSource = null;
                });
                if (recordsTable.Rows.Count > 0)
                {
                    int slNo = 1;
                    lblNoobject.Visibility = Visibility.Collapsed;
                    List<ListviewCol> Listviewcollection = new List<ListviewCol>();
                    var CheckListUsersCount = new List<string>();
                    foreach (DataRow item in recordsTable.Rows)
                    {
                        try
                        {
                            bool lstItem = false;
                            // Columns are read by position: name, address, distinguished name,
                            // alias, identity and account type. A row with fewer than six columns
                            // throws, and the catch logs it and skips that row.
                            string lstName = item[0].ToString();
                            string lstEmailAddr = item[1].ToString();
                            string lstDistName = item[2].ToString();
                            string lstAlias = item[3].ToString();
                            string lstIdentity = item[4].ToString();
                            string lstAccountType = item[5].ToString();
                            string lstColor = "No";
                            // Rows repeat an address when a user belongs to more than one selected
                            // group. Only the first row for each address is kept.
                            if (!CheckListUsersCount.Contains(lstEmailAddr))
                            {
                                CheckListUsersCount.Add(lstEmailAddr);
                                this.Dispatcher.Invoke(delegate
                                {
                                    var list = new ListviewCol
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
                                    Listviewcollection.Add(list);
                                });
                                slNo++;
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetUsersFromGroups", ex.Message);
                        }
                    }
                    this.Dispatcher.Invoke(delegate
                    {
                        lvwSelectedUsers.ItemsSource = Listviewcollection.OrderBy(User => User.MBName);
                    });
                    this.Dispatcher.Invoke(delegate
                    {
                        lblDataCollectionTime.Content = dateCollectionTime.ToString();
                        btnOk.IsEnabled = true;
                        ChkSelectAll.IsEnabled = true;
                        btnSearchUser.IsEnabled = true;
                        lblProgress.Visibility = Visibility.Visible;
                        lblstatus.Visibility = Visibility.Visible;
                        Userprogrssbar.Visibility = Visibility.Hidden;
                        lblProgress.Content = string.Format("{0} user(s) selected.", UserCollection.Count);
                        lblstatus.Content = lvwSelectedUsers.Items.Count + " user(s) found.";
                    });
                }
                else
                {
                    // This handler runs on the UI thread, so the label is set directly without the
                    // dispatcher.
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
        /// Mobile device source: it uses Cache_MobileDevices with Reports 5, reads it through
        /// EnumerateUsersfromDB, and then runs the mobile worker.
        /// </summary>
        private void MobileDeviceUsers_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                SetUIProperties();
                Reports = 5;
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
        /// Attribute-filter source. Licence and user data are fetched through dialogs only when
        /// their static collections are empty. The attribute dialog then collects the conditions,
        /// and its AND/OR choice is copied into this window; if neither flag is set, the previous
        /// values stay. With conditions present, the cached attribute table is either loaded
        /// directly or rebuilt by a background worker.
        /// </summary>
        private void AttributesUsers_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                SetUIProperties();
                SelectedListBoxItem = "User Attributes";
                btnRefreshUser.IsEnabled = false;
                lblDataColl.Visibility = Visibility.Hidden;
                lblDataCollectionTime.Visibility = Visibility.Hidden;
                Attributesselect = new UserAttributeMain();
                if (FetchLicense.orgInfoColl.Count == 0)
                {
                    fetchLic.featurename = "Fetch License";
                    fetchLic.ShowDialog();
                }
                Attributesselect.LoadOrgLicenseInCombo(FetchLicense.orgInfoColl);
                // The inner catch means a failing user fetch is only logged, and the attribute
                // dialog still opens.
                try
                {
                    var userinfo = new FetchUsers();
                    if (FetchUsers.userInfoColl.Count == 0)
                    {
                        userinfo.ShowDialog();
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "AttributeUsers_MouseUp", ex.Message);
                }
                System.Windows.Forms.Application.EnableVisualStyles();
                Attributesselect.Owner = Application.Current.MainWindow;
                Attributesselect.IncludeAllUsers = true;
                Attributesselect.ShowDialog();
                UserSelection.IsEnabled = true;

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
                this.Dispatcher.Invoke(delegate
                {
                    lvwSelectedUsers.ItemsSource = null;
                });
                if (UserAttributeMain.itemmappingList != null && UserAttributeMain.itemmappingList.mappingDetails.Count > 0 )
                {
                    bool status = false;
                    lblNoobject.Visibility = Visibility.Collapsed;
                    Reports = 5;
                    tableName = "Cache_UserAttributeMailbox";
                    EnumerateUsersfromDB();
                    lblDataColl.Visibility = Visibility.Visible;
                    lblDataCollectionTime.Visibility = Visibility.Visible;
                    // On first use Valuestore.RefreshUserAttributes is false, so cached rows are
                    // cleared and the worker collects fresh data. The flag is then set to true, so
                    // later opens reuse a non-empty cache. Even with the flag set, an empty table
                    // still starts the worker.
                    if (recordsTable.Rows.Count > 0)
                    {
                        if (Valuestore.RefreshUserAttributes == false)
                        {
                            recordsTable.Rows.Clear();
                        }
                    }
                    Valuestore.RefreshUserAttributes = true;
                    if (recordsTable.Rows.Count == 0)
                    {
                        status = true;
                        backGroundworkerAttributes = new BackgroundWorker();
                        backGroundworkerAttributes.DoWork += new DoWorkEventHandler(backgroundworkerAttributes_DoWork);
                        backGroundworkerAttributes.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundworkerAttributes_RunWorkerCompleted);
                        backGroundworkerAttributes.RunWorkerAsync();
                    }
                    if (status == false)
                    {
                        // Cached rows are turned into list items synchronously between a wait
                        // cursor and the default cursor, and HideProgressEx then restores the idle
                        // controls.
                        if (recordsTable.Rows.Count > 0)
                        {
                            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                            GetUsersForAttributes(recordsTable);
                            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                            HideProgressEx();
                        }
                    }
                }
                else
                {
                    // Called from the UI thread, Invoke runs the delegate at once on that same
                    // thread.
                    this.Dispatcher.Invoke(delegate
                    {
                        HideProgressEx();
                        lblNoobject.Visibility = Visibility.Visible;
                        lblNoobject.BringIntoView();
                    });
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "AttributesUsers_MouseUp", ex.Message);
            }
        }

        /// <summary>
        /// Resets the window before any source loads. It hides the status labels, clears the list
        /// and the selected users, and disables the source selector until the load finishes.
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
            UserCollection.Clear();
            lblstatus.Visibility = Visibility.Collapsed;
            UserSelection.IsEnabled = false;
            // Each Unchecked handler is detached while its box is unchecked here, so a reset does
            // not run the handler's logic. The -= works with a new delegate instance because
            // delegates compare equal when target and method match.
            ChkSelectAll.Unchecked -= new RoutedEventHandler(this.ChkSelectAll_Unchecked);
            ChkSelectAll.IsChecked = false;
            ChkSelectAll.Unchecked += new RoutedEventHandler(this.ChkSelectAll_Unchecked);
            ChkExternalUsersOnly.Visibility = Visibility.Collapsed;
            ChkExternalUsersOnly.Unchecked -= new RoutedEventHandler(ChkExternalUsersOnly_Unchecked);
            ChkExternalUsersOnly.IsChecked = false;
            ChkExternalUsersOnly.Unchecked += new RoutedEventHandler(ChkExternalUsersOnly_Unchecked);
        }
        /// <summary>
        /// Returns every row of tableName that belongs to the newest collection session, meaning
        /// rows whose [Session Index] equals the table's maximum. For sessions 1, 2 and 3, only the
        /// session 3 rows come back. An empty table gives a NULL maximum, so no rows match.
        /// filterText is appended after AND and must be a valid condition; an empty string means no
        /// filter.
        /// </summary>
        private DataTable getRecordsFromSql(string tableName, SqlConnection sqlConnection, string filterText = "")
        {
            DataTable sqlDatacollection = new DataTable();
            string modeString = string.Empty;
            try
            {
                if (filterText != "")
                {
                    modeString = string.Format(" AND {0}", filterText);
                }
                string sqlQuery = string.Empty;
                // tableName and filterText are placed into the SQL text as they are, so callers
                // must pass a valid table name and condition.
                sqlQuery = string.Format("SELECT * FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0}) {1}",tableName, modeString);
                SqlCommand cmd = new SqlCommand(sqlQuery, sqlConnection);
                // For SqlCommand, a timeout of 0 means the command waits without limit.
                cmd.CommandTimeout = 0;
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                da.Fill(sqlDatacollection);
                // The connection is closed before returning, so callers must open or reuse it
                // again for the next query. On an exception the catch logs it and returns an empty
                // or partly filled table.
                sqlConnection.Close();
                da.Dispose();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getRecordsFromSql", ex.Message);
            }
            return sqlDatacollection; 
        }

        /// <summary>
        /// Runs the same newest-session query through SQLite, which accepts the bracketed
        /// identifiers and the single-quoted alias. Failures are logged and an empty or partial
        /// table is returned.
        /// </summary>
        private DataTable getRecordsFromSqlite(string tableName, SQLiteConnection sqlConnection, string filterText = "")
        {
            DataTable sqlDatacollection = new DataTable();
            string modeString = string.Empty;
            try
            {
                if (filterText != "")
                {
                    modeString = string.Format(" AND {0}", filterText);
                }
                string sqlQuery = string.Empty;
                sqlQuery = string.Format("SELECT * FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0}) {1}", tableName, modeString);
                SQLiteCommand cmd = new SQLiteCommand(sqlQuery, sqlConnection);
                cmd.CommandTimeout = 0;
                SQLiteDataAdapter da = new SQLiteDataAdapter(cmd);
                da.Fill(sqlDatacollection);
                sqlConnection.Close();
                da.Dispose();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getRecordsFromSqlite", ex.Message);
            }
            return sqlDatacollection;
        }

        /// <summary>
        /// Runs the same newest-session query through OLE DB for an Access-style file. The
        /// connection is closed on success, and failures are logged before the table is returned.
        /// </summary>
        private DataTable getRecordsFromMdb(string tableName, OleDbConnection sqlConnection, string filterText = "")
        {
            DataTable sqlDatacollection = new DataTable();
            string modeString = string.Empty;
            try
            {
                if (filterText != "")
                {
                    modeString = string.Format(" AND {0}", filterText);
                }
                string sqlQuery = string.Empty;
                sqlQuery = string.Format("SELECT * FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0}) {1}", tableName, modeString);
                OleDbCommand cmd = new OleDbCommand(sqlQuery, sqlConnection);
                cmd.CommandTimeout = 0;
                OleDbDataAdapter da = new OleDbDataAdapter(cmd);
                da.Fill(sqlDatacollection);
                sqlConnection.Close();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getRecordsFromMdb", ex.Message);
            }
            return sqlDatacollection;
        }
    }
}

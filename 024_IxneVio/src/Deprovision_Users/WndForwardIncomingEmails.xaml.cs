/*
 * Lets the operator choose, for each user listed in the drop-down, one user mailbox, shared
 * mailbox or distribution group as a mail forwarding target. Recipients come from a cache table in
 * a SQL Server, OLE DB or SQLite database held in Connection. When the in-memory copy of that
 * table is empty, a BackgroundWorker pulls mailboxes and groups over a remote PowerShell runspace,
 * appends them to the cache under a new session index and rereads it. LoadUsersAndGroups filters
 * the cached rows by ForwardingType into the list view, and the checkbox handlers keep one
 * six-element entry per user in ForwardEmailUserCollection. The drop-down is filled from that
 * collection's keys on load, and OK hands the collection back through ForwardUserCollection.
 */
namespace IxneVio.Deprovision_Users
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Data;
    using System.Data.OleDb;
    using System.Data.SQLite;
    using System.Data.SqlClient;
    using System.Globalization;
    using System.Linq;
    using System.Management.Automation;
    using System.Management.Automation.Runspaces;
    using System.Security;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Pelvera.Office.Application.Logging;
    using Pelvera.Office.Application.UI;

    /// <summary>
    /// Interaction logic for WndForwardIncomingEmails.xaml
    /// </summary>
    public partial class WndForwardIncomingEmails : Window
    {
        /// <summary>
        /// Helper used to read the cache table from each database kind, to locate the log folder
        /// and to convert values for storage.
        /// </summary>
        CommonClass objCommon = new CommonClass();
        /// <summary>
        /// In-memory copy of the recipient cache. LoadUsersAndGroups reads its columns by position:
        /// 0 display name, 1 e-mail address, 2 distinguished name, 3 alias, 4 identity, 5 object
        /// type ("user" or "group"), 6 recipient type. An empty table is the signal for
        /// GenerateEmailAddressData to fetch fresh data from the remote session.
        /// </summary>
        DataTable recordsTable = new DataTable();
        /// <summary>
        /// Time shown next to the data-collection label. TableCreate replaces it with the newest
        /// Current Date in the cache when one can be read, and a fetch replaces it with the time
        /// the fetch started.
        /// </summary>
        DateTime dateCollectionTime = DateTime.Now;
        public static string ModuleName = "WndForwardIncomingEmails";
        /// <summary>
        /// Static, so it is shared by every instance of this window; each enumeration and each
        /// refresh sets it to the cache table name before any database call uses it.
        /// </summary>
        static string tableName = string.Empty;
        /// <summary>
        /// Working selection keyed by the user name shown in the drop-down. Each value holds six
        /// strings: 0 display name, 1 e-mail address, 2 distinguished name, 3 alias, 4 identity, 5
        /// forwarding type ("OtherMailbox", "SharedMailbox" or "DistributionGroups"). A user has at
        /// most one entry, and checking another row replaces it.
        /// </summary>
        public Dictionary<string, string[]> ForwardEmailUserCollection = new Dictionary<string, string[]>();
        /// <summary>
        /// Result read after the window closes. Window_Loaded sets it to a copy of the starting
        /// selection when that selection is not empty; OK replaces it with the live
        /// ForwardEmailUserCollection reference. Cancel and Escape therefore leave the starting
        /// copy in place, or null when the window started with no entries.
        /// </summary>
        public Dictionary<string, string[]> ForwardUserCollection;
        ProcessStatusUpdater objStatusUpdater = new ProcessStatusUpdater(true);
        /// <summary>
        /// Replaced with a fresh worker on every enumeration and refresh, and each new worker is
        /// wired to the same DoWork and completion handlers.
        /// </summary>
        BackgroundWorker backGroundWorker = new BackgroundWorker();
        public Dictionary<string, string[]> dctForwardEmailAddresstoAnotherMailboxCol = new Dictionary<string, string[]>();
        /// <summary>
        /// Chooses which cache rows LoadUsersAndGroups lists, and is stored as element 5 of each
        /// selection entry.
        /// </summary>
        public string ForwardingType = string.Empty;
        public string SelectionType = string.Empty;
        /// <summary>
        /// Drop-down item chosen last. LoadSelectedForwardingUsers uses it to find that user's
        /// stored choice and restore it.
        /// </summary>
        public string drpSelectedUserName = string.Empty;

        public WndForwardIncomingEmails()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The window only closes through OK once at least one user has a forwarding target. With
        /// an empty selection a message is shown and the window stays open.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {

            if (ForwardEmailUserCollection.Count > 0)
            {
                // Hands back the live dictionary rather than a copy, so the caller receives
                // exactly the entries the checkbox handlers left in it.
                ForwardUserCollection = ForwardEmailUserCollection;
                this.Close();
            }
            else
            {
                MessageBox.Show("Select atleast one mailbox to proceed", "Forwarding Address", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
        }

        /// <summary>
        /// Closes without touching ForwardUserCollection, which keeps the copy made in
        /// Window_Loaded, or stays null if the starting selection was empty.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void lstAllMailbox_MouseUp(object sender, MouseButtonEventArgs e)
        {            
        }

        private void lstSharedMailbox_MouseUp(object sender, MouseButtonEventArgs e)
        {            
        }

        private void lstGroups_MouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void UserSelection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
        
        /// <summary>
        /// Loads recipients for the drop-down user in two stages. EnumerateRecipients runs on the
        /// calling UI thread to obtain the database connection, make sure the cache table exists
        /// and read its rows. A background worker then runs GenerateEmailAddressData, which fetches
        /// from the remote session only when the cache came back empty. The worker's completion
        /// handler restores the stored choice and re-enables the controls.
        /// </summary>
        public void MailboxEnumeration()
        {
            try
            {
                // Reports 0 makes TableCreate use the ten-column cache schema, and makes
                // GenerateEmailAddressData also fetch distribution groups and fill the list
                // itself.
                Reports = 0;
                tableName = "Cache_Mailbox_Groups";

                EnumerateRecipients();

                lblDataColl.Visibility = Visibility.Visible;
                lblDataCollectionTime.Visibility = Visibility.Visible;
                lblRefresh.Visibility = Visibility.Visible;
                btnForwardRefreshUser.Visibility = Visibility.Visible;

                // A new worker is created each time, so the handlers are attached to a fresh
                // instance instead of stacking up on the previous one.
                backGroundWorker = new BackgroundWorker();
                backGroundWorker.DoWork += backGroundWorker_DoWork;
                backGroundWorker.RunWorkerCompleted += backGroundWorker_RunWorkerCompleted;
                backGroundWorker.RunWorkerAsync();

            }
            catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Forwarding Address - MailboxEnumeration", ex.Message); }

        }

        /// <summary>
        /// Runs on a thread-pool thread, which is why GenerateEmailAddressData and
        /// LoadUsersAndGroups route every control access through Dispatcher.Invoke.
        /// </summary>
        private void backGroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            GenerateEmailAddressData();
        }

        private void backGroundWorker_ProcessChanged(object sender, ProgressChangedEventArgs e)
        {
        }

        /// <summary>
        /// BackgroundWorker raises this event on the UI thread that started it. The stored choice
        /// is applied before the controls are re-enabled, so the operator cannot act on a list that
        /// does not yet show the saved selection.
        /// </summary>
        private void backGroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            LoadSelectedForwardingUsers();
            HideProgressEx();
        }

        /// <summary>
        /// Reverses the disabling done by btnForwardRefreshUser_Click and hides the loading
        /// indicators.
        /// </summary>
        private void HideProgressEx()
        {
            lblProgress.Visibility = Visibility.Hidden;
            lblLoadingText.Visibility = Visibility.Hidden;
            btnOk.IsEnabled = true;
            btnForwardRefreshUser.IsEnabled = true;
            UserSelection.IsEnabled = true;
            drpSelectForwardUsers.IsEnabled = true;
            btnForwardRefreshUser.IsEnabled = true;
            btnForwardSearchUser.IsEnabled = true;
        }

        /// <summary>
        /// Restores the saved target for the user in drpSelectedUserName. With an entry, it selects
        /// the matching type option (0 mailbox, 1 shared mailbox, 2 group), reloads the list for
        /// that type and rebuilds every row with only the saved display name ticked. For example,
        /// an entry ending in "SharedMailbox" with name "Ann" gives option 1 and ticks Ann's row.
        /// Without an entry, the list is reset to unchecked user mailboxes.
        /// </summary>
        private void LoadSelectedForwardingUsers()
        {
            try
            {
                // This dictionary key lookup is case-sensitive, while the loop below compares keys
                // ignoring case.
                if (ForwardEmailUserCollection.Keys.Contains(drpSelectedUserName))
                {
                    foreach (KeyValuePair<string, string[]> ForwardUserRecipients in ForwardEmailUserCollection)
                    {
                        if (string.Equals(ForwardUserRecipients.Key, drpSelectedUserName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Element 5 is the forwarding type written by ForwardCheckbox_Checked.
                            string FindUserType = ForwardUserRecipients.Value[5].ToString();
                            if (FindUserType == "OtherMailbox")
                            {
                                // Changing SelectedIndex raises UserSelection_SelectionChanged,
                                // which does nothing, so ForwardingType is set explicitly below.
                                this.UserSelection.SelectedIndex = 0;
                            }
                            else if (FindUserType == "SharedMailbox")
                            {
                                this.UserSelection.SelectedIndex = 1;
                            }
                            else if (FindUserType == "DistributionGroups")
                            {
                                this.UserSelection.SelectedIndex = 2;
                            }

                            ForwardingType = FindUserType;
                            // On the UI thread, LoadUsersAndGroups binds its list synchronously,
                            // so the loop below reads the rows it has just loaded. A type that
                            // matches none of the three names yields an empty list.
                            LoadUsersAndGroups(recordsTable);
                            var listviewitems = new List<ForwardAddressListviewCol>();
                            // Rows raise no change notifications, so ticking one means building
                            // new row objects and rebinding the whole list.
                            foreach (ForwardAddressListviewCol lstItemSource in lvwSelectedMailboxtoAttachEmailId.Items)
                            {
                                var listItem = new ForwardAddressListviewCol()
                                {
                                    Tag = lstItemSource.MBEmailAddress,
                                    MBName = lstItemSource.MBName,
                                    MBEmailAddress = lstItemSource.MBEmailAddress,
                                    MBDistingName = lstItemSource.MBDistingName,
                                    MBAlias = lstItemSource.MBAlias,
                                    MBIdentity = lstItemSource.MBIdentity,
                                    MBType = lstItemSource.MBType,
                                    MBColor = "No"
                                };
                                // The saved choice is matched by display name (element 0), not by
                                // address, ignoring case; every row with that display name is
                                // ticked.
                                if (string.Equals(ForwardUserRecipients.Value[0], lstItemSource.MBName, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    listItem.MBItem = true;
                                }
                                else
                                {
                                    listItem.MBItem = false;
                                }

                                listviewitems.Add(listItem);
                            }

                            lvwSelectedMailboxtoAttachEmailId.ItemsSource = null;
                            lvwSelectedMailboxtoAttachEmailId.ItemsSource = listviewitems.OrderBy(name => name.MBName);
                        }

                    }
                }
                else
                {
                    // No saved choice for this user: the list falls back to the default mailbox
                    // view with nothing ticked.
                    lvwSelectedMailboxtoAttachEmailId.ItemsSource = null;
                    this.UserSelection.SelectedIndex = 0;
                    ForwardingType = "OtherMailbox";
                    SelectionType = "mailboxes...";
                    LoadUsersAndGroups(recordsTable);
                }

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Appends one row per distribution group to the caller's table, using the runspace opened
        /// by GenerateEmailAddressData. Group rows take the same ten columns as mailbox rows, with
        /// ObjectType "group" so that LoadUsersAndGroups can tell them apart. A failure part-way
        /// through is logged, and the rows already added are kept.
        /// </summary>
        private void GetGroups(string UserName, string Password, string url, WSManConnectionInfo connInfo, ref DataTable dbTable, Runspace runspace)
        {
            try
            {
                DateTime curdate = DateTime.Now;
                try
                {
                    PowerShell powerShell = PowerShell.Create().AddCommand("Get-DistributionGroup");
                    // Without an unlimited result size, the cmdlet returns only its default-sized
                    // subset of groups.
                    powerShell.AddParameter("-ResultSize", "unlimited");
                    powerShell.Runspace = runspace;
                    var psResultss = powerShell.Invoke();

                    if (psResultss != null && psResultss.Count > 0)
                    {
                        foreach (PSObject record in psResultss)
                        {
                            DataRow dr = dbTable.NewRow();
                            // Value.ToString() throws when a property is missing or null, which
                            // ends the loop and stops the remaining groups from being added.
                            dr["Display Name"] = ((record.Properties["DisplayName"]).Value).ToString();
                            dr["E-mail Address"] = ((record.Properties["primarysmtpaddress"]).Value).ToString();
                            dr["Distinguished Name"] = ((record.Properties["DistinguishedName"]).Value).ToString();
                            dr["Alias"] = ((record.Properties["Alias"]).Value).ToString();
                            dr["Identity"] = ((record.Properties["Identity"]).Value).ToString();
                            dr["ObjectType"] = "group";
                            dr["Recipient Type"] = ((record.Properties["RecipientTypeDetails"]).Value).ToString();
                            // One past the highest session index in the cache, so all rows from
                            // this fetch share a new session number. With a cache whose maximum is
                            // 3, these rows carry 4.
                            dr["Session Index"] = sessionIndex + 1;
                            // The timestamp is formatted with the invariant culture, so the text
                            // does not depend on regional settings before ConvertValueToDbtype
                            // turns it into a System.DateTime value.
                            dr["Current Date"] = objCommon.ConvertValueToDbtype(curdate.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                            dr["Context Login"] = Environment.UserDomainName + "\\" + Environment.UserName;
                            dbTable.Rows.Add(dr);
                            dbTable.AcceptChanges();

                        }

                    }
                }

                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getgroups", ex.Message);
                }

            }

            catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getgroups", ex.Message); }

        }

        /// <summary>
        /// Shows the cached recipients that fit ForwardingType, all unchecked and sorted by display
        /// name. User mailboxes need recipient type "UserMailbox" and shared mailboxes need
        /// "SharedMailbox", both with object type user; groups need object type group and
        /// "MailUniversalDistributionGroup". The method runs on both the worker thread and the UI
        /// thread, so each control access goes through Dispatcher.Invoke, which runs inline on the
        /// UI thread.
        /// </summary>
        private void LoadUsersAndGroups(DataTable recordsTable)
        {
            try
            {
                var rowIndex = 1;
                var Listviewcollection = new List<ForwardAddressListviewCol>();
                // Addresses already listed, compared case-sensitively. An address that occurs in
                // several cache rows, such as rows written by separate fetches, is shown once,
                // using its first row.
                var FindRecipients = new List<string>();
                // The list is cleared first, so when the table has no rows the view stays empty.
                this.Dispatcher.Invoke((Action)(() =>
                {
                    lvwSelectedMailboxtoAttachEmailId.ItemsSource = null;
                }));
                if (recordsTable.Rows.Count > 0)
                {
                    foreach (DataRow record in recordsTable.Rows)
                    {
                        try
                        {
                            bool lstItem = false;
                            // These positions assume the cache keeps the column order created by
                            // TableCreate and written by GenerateEmailAddressData.
                            string lstName = record[0].ToString();

                            string lstEmailAddr = record[1].ToString();
                            string lstDistName = record[2].ToString();
                            string lstAlias = record[3].ToString();
                            string lstIdentity = record[4].ToString();
                            string lstAccountType = record[5].ToString();
                            string RecipientType = record[6].ToString();
                            string lstColor = "No";

                            // Rows are written with ObjectType "user" or "group" in lower case;
                            // the upper-case comparison below accepts either case.
                            if (ForwardingType == "OtherMailbox" && RecipientType == "UserMailbox")
                            {
                                if (record[5].ToString().ToUpper() == "USER" && !FindRecipients.Contains(lstEmailAddr))
                                {
                                    FindRecipients.Add(lstEmailAddr);
                                    this.Dispatcher.Invoke((Action)(() =>
                                    {
                                        var listItem = new ForwardAddressListviewCol()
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
                                        // The list is a local that is only touched inside
                                        // synchronous Invoke calls, so items are added in table
                                        // order.
                                        Listviewcollection.Add(listItem);
                                    }));

                                    rowIndex++;
                                }
                            }
                            else if (ForwardingType == "SharedMailbox" && RecipientType == "SharedMailbox")
                            {
                                if (record[5].ToString().ToUpper() == "USER" && !FindRecipients.Contains(lstEmailAddr))
                                {
                                    FindRecipients.Add(lstEmailAddr);
                                    this.Dispatcher.Invoke((Action)(() =>
                                    {
                                        var listItem = new ForwardAddressListviewCol()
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
                                        Listviewcollection.Add(listItem);
                                    }));

                                    rowIndex++;
                                }
                                                               
                            }
                            else if (ForwardingType == "DistributionGroups" && record[5].ToString().ToUpper() == "GROUP" && RecipientType == "MailUniversalDistributionGroup" && !FindRecipients.Contains(lstEmailAddr))
                            {
                                FindRecipients.Add(lstEmailAddr);
                                this.Dispatcher.Invoke((Action)(() =>
                                {
                                    var listItem = new ForwardAddressListviewCol()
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
                                    Listviewcollection.Add(listItem);
                                }));

                                rowIndex++;
                            }
                        }
                        catch (Exception ex)
                        {
                            // A row that fails to read is logged and skipped, and the remaining
                            // rows are still listed.
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
                        }
                    }

                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        // Bound once after the loop, sorted by display name; rows can no longer be
                        // added after this point.
                        lvwSelectedMailboxtoAttachEmailId.ItemsSource = Listviewcollection.OrderBy(Name => Name.MBName);
                    }));

                }
            }
            catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadUsersAndGroups", ex.Message); }

        }

        /// <summary>
        /// Makes the checked row the user's only target. Every row is rebuilt unchecked except the
        /// one whose display name equals the checkbox Tag. That row's details, plus ForwardingType,
        /// are stored under the drop-down text as key. For example, with "Bob" in the drop-down,
        /// checking "Sales Team" in the group view stores {"Sales Team", address, DN, alias,
        /// identity, "DistributionGroups"} for Bob, replacing any earlier mailbox choice.
        /// </summary>
        private void ForwardCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                string Tagval = (sender as CheckBox).Tag.ToString();
                var listviewitems = new List<ForwardAddressListviewCol>();
                string drpSelectUser = drpSelectForwardUsers.Text;
                foreach (ForwardAddressListviewCol lstItemSource in lvwSelectedMailboxtoAttachEmailId.Items)
                {
                    try
                    {
                        // Rebuilt rows also reset MBColor to "No", so ticking a row clears any
                        // search highlighting.
                        var listItem = new ForwardAddressListviewCol()
                        {
                            Tag = lstItemSource.MBEmailAddress,
                            MBItem = false,
                            MBName = lstItemSource.MBName,
                            MBEmailAddress = lstItemSource.MBEmailAddress,
                            MBDistingName = lstItemSource.MBDistingName,
                            MBAlias = lstItemSource.MBAlias,
                            MBIdentity = lstItemSource.MBIdentity,
                            MBType = lstItemSource.MBType,
                            MBColor = "No"
                        };
                        if (string.Equals(lstItemSource.MBName.ToString(), Tagval, StringComparison.InvariantCultureIgnoreCase))
                        {
                            listItem.MBItem = true;
                            // Remove followed by Add overwrites the existing entry, so a user
                            // never holds two targets.
                            if (!ForwardEmailUserCollection.Keys.Contains(drpSelectUser))
                            {
                                ForwardEmailUserCollection.Add(drpSelectUser, new string[] { lstItemSource.MBName, lstItemSource.MBEmailAddress, lstItemSource.MBDistingName, lstItemSource.MBAlias, lstItemSource.MBIdentity, ForwardingType });

                            }
                            else
                            {
                                ForwardEmailUserCollection.Remove(drpSelectUser);
                                ForwardEmailUserCollection.Add(drpSelectUser, new string[] { lstItemSource.MBName, lstItemSource.MBEmailAddress, lstItemSource.MBDistingName, lstItemSource.MBAlias, lstItemSource.MBIdentity, ForwardingType });
                            }

                        }
                        else
                        {
                            listItem.MBItem = false;
                        }

                        listviewitems.Add(listItem);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ForwardCheckbox_Checked", ex.Message);
                    }
                }
                lvwSelectedMailboxtoAttachEmailId.ItemsSource = listviewitems.OrderBy(Name => Name.MBName);

            }
            catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ForwardCheckbox_Checked", ex.Message); }

        }

        /// <summary>
        /// Drops the drop-down user's whole entry when any row's display name equals the checkbox
        /// Tag, whichever target was stored. Removing a key that is already gone does nothing, so
        /// repeating Remove in the loop has no further effect.
        /// </summary>
        private void ForwardCheckbox_Unchecked(object sender, RoutedEventArgs e)
        {

            try
            {
                CheckBox cb = sender as CheckBox;
                string Tagval = cb.Tag.ToString();
                string drpSelectUser = drpSelectForwardUsers.Text;
                // This compares the row's display name against the checkbox Tag, which is the
                // display name.
                var list = from ForwardAddressListviewCol listcol in lvwSelectedMailboxtoAttachEmailId.Items.Cast<ForwardAddressListviewCol>()
                           where listcol.MBName == Tagval
                           select listcol;

                if (list.ToList().Count > 0)
                {
                    foreach (var title in list.ToList())
                    {
                        ForwardEmailUserCollection.Remove(drpSelectUser);
                    }
                }

            }
            catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ForwardCheckbox_Unchecked", ex.Message); }


        }

        private void ChkForwardSelectAll_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void ChkForwardSelectAll_Unchecked(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Highlights rows whose display name or e-mail address contains the search text, ignoring
        /// case, by setting MBColor to "Yes"; all other rows get "No". The checked state is carried
        /// over, so searching never changes the selection. An empty search box clears every
        /// highlight and still reports "No object found", because nothing was matched.
        /// </summary>
        private void btnForwardSearchUser_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool isObjectFound = false;
                var listviewitems = new List<ForwardAddressListviewCol>();
                string findUser = txtFindUser.Text.Trim();
                foreach (ForwardAddressListviewCol lstItemSource in lvwSelectedMailboxtoAttachEmailId.Items)
                {
                    try
                    {
                        // Tag is set to the display name here, while the other list builders set
                        // it to the e-mail address.
                        var listItem = new ForwardAddressListviewCol()
                        {
                            Tag = lstItemSource.MBName,
                            MBItem = lstItemSource.MBItem,
                            MBName = lstItemSource.MBName,
                            MBEmailAddress = lstItemSource.MBEmailAddress,
                            MBDistingName = lstItemSource.MBDistingName,
                            MBAlias = lstItemSource.MBAlias,
                            MBIdentity = lstItemSource.MBIdentity,
                            MBType = lstItemSource.MBType

                        };
                        if (findUser != "")
                        {
                            // The name is tested before the address; a match in either one is
                            // enough.
                            if (lstItemSource.MBName.ToLower().Contains(findUser.ToLower()))
                            {
                                listItem.MBColor = "Yes";
                                isObjectFound = true;
                            }
                            else if (lstItemSource.MBEmailAddress.ToLower().Contains(findUser.ToLower()))
                            {
                                listItem.MBColor = "Yes";
                                isObjectFound = true;
                            }
                            else
                            {
                                listItem.MBColor = "No";
                            }

                        }
                        else
                        {
                            listItem.MBColor = "No";
                        }

                        listviewitems.Add(listItem);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnForwardSearchUser_Click", ex.Message);
                    }
                }

                lvwSelectedMailboxtoAttachEmailId.ItemsSource = listviewitems.OrderBy(Name => Name.MBName);
                if (!isObjectFound)
                {
                    MessageBox.Show("No object found", "Find", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

            }
            catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnForwardSearchUser_Click", ex.Message); }

        }

        /// <summary>
        /// While the pointer is over a list entry that has a Tag, shows the second child of its
        /// grid, which must be an Image. The hand cursor is set application-wide through
        /// Mouse.OverrideCursor.
        /// </summary>
        private void ListBoxItem_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Hand;
                ListBoxItem listBoxItem = sender as ListBoxItem;

                if (listBoxItem.Tag != null)
                {
                    Grid grid = listBoxItem.Content as Grid;

                    if (grid.Children.Count > 1)
                        (grid.Children[1] as Image).Visibility = Visibility.Visible;
                }

            }
            catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ListBoxItem_MouseEnter", ex.Message); }

        }

        /// <summary>
        /// Undoes MouseEnter: clears the cursor override and collapses the image again.
        /// </summary>
        private void ListBoxItem_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = null;
                ListBoxItem listBoxItem = sender as ListBoxItem;

                if (listBoxItem.Tag != null)
                {
                    Grid grid = listBoxItem.Content as Grid;

                    if (grid.Children.Count > 1)
                        (grid.Children[1] as Image).Visibility = Visibility.Collapsed;
                }

            }
            catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ListBoxItem_MouseLeave", ex.Message); }

        }
      
        /// <summary>
        /// Forces a fresh fetch. Clearing recordsTable in memory makes GenerateEmailAddressData see
        /// zero rows and query the remote session. The cache table keeps its old rows, and the new
        /// ones are appended under the next session index. Controls stay disabled until the
        /// worker's completion handler calls HideProgressEx.
        /// </summary>
        private void btnForwardRefreshUser_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Reports = 0;
                tableName = "Cache_Mailbox_Groups";

                // Rereads the highest session index and the newest date before the fetch, so the
                // new rows get the next session number.
                TableCreate(tableName);
                recordsTable.Rows.Clear();
                lvwSelectedMailboxtoAttachEmailId.ItemsSource = null;

                btnOk.IsEnabled = false;
                btnForwardRefreshUser.IsEnabled = false;
                UserSelection.IsEnabled = false;
                drpSelectForwardUsers.IsEnabled = false;
                btnForwardRefreshUser.IsEnabled = false;
                btnForwardSearchUser.IsEnabled = false;

                backGroundWorker = new BackgroundWorker();
                backGroundWorker.DoWork += backGroundWorker_DoWork;
                backGroundWorker.RunWorkerCompleted += backGroundWorker_RunWorkerCompleted;
                backGroundWorker.RunWorkerAsync();

            }
            catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnForwardRefreshUser_Click", ex.Message); }


        }

        /// <summary>
        /// Runs the fetch synchronously when the status updater starts a process with this name;
        /// any other process name does nothing.
        /// </summary>
        private void objStatusUpdater_ProcessStart(object sender, ProcessStartEventArgs e)
        {
            objStatusUpdater.CanCancel = true;
            objStatusUpdater.MarqueeStyle = true;
            try
            {

                switch (e.ProcessName)
                {
                    case "GenerateEmailAddressData":
                        GenerateEmailAddressData();
                        break;
                   
                }

            }
            catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "objStatusUpdater_ProcessStart", ex.Message); }

        }

        /// <summary>
        /// Only records that cancellation was requested.
        /// </summary>
        private void objStatusUpdater_ProcessCancel(object sender, ProcessCancelEventArgs e)
        {
            isProcessEnded = true;
        }

        /// <summary>
        /// Highest Session Index that TableCreate found in the cache; fetched rows are written with
        /// this value plus one. It keeps its previous value, initially 0, when the maximum cannot
        /// be read.
        /// </summary>
        int sessionIndex = 0;
        /// <summary>
        /// Holds a SqlConnection, OleDbConnection or SQLiteConnection. The code picks a branch from
        /// its lower-cased ToString text, which for these classes is the full type name.
        /// </summary>
        object Connection;
        /// <summary>
        /// Set to 0 throughout this window. The value 5 selects per-table schemas in TableCreate; 0
        /// enables the group fetch and the list loading in GenerateEmailAddressData.
        /// </summary>
        public short Reports;
        bool isProcessEnded;

        /// <summary>
        /// Obtains the connection once per window from the server settings XML under the log folder
        /// and the tenant name. It then makes sure the cache table exists and loads all of the
        /// table's rows into recordsTable. "sqlconnection" is tested first:
        /// "system.data.sqlite.sqliteconnection" does not contain that text, so SQLite falls
        /// through to the last branch, as intended.
        /// </summary>
        private void EnumerateRecipients()
        {
            try
            {
                if (Connection == null)
                {
                    SPOnlineReporter.DatabaseSettings ObjDatabaseSettings = new SPOnlineReporter.DatabaseSettings();
                    string LogFolderPath = objCommon.getLogFOlder();
                    string FilePath = string.Format("{0}\\{1}\\{2}.XML", LogFolderPath, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                    string ServerName = string.Empty;
                    string SQLSecurity = string.Empty;
                    string LoginName = string.Empty;
                    short WindowsSQLServer = 0;
                    short WinAuthentication = 0;

                    // The ref arguments receive server details from the file, but only the
                    // returned connection object is kept.
                    Connection = ObjDatabaseSettings.GetSqlServerSettingsFromXML(FilePath, ref WindowsSQLServer, ref ServerName, ref SQLSecurity, ref LoginName, ref WinAuthentication, MailSuite.Support.Valuestore.TenantName);
                }
                // Runs even when the connection already exists, so sessionIndex and the collection
                // date are refreshed on every enumeration.
                TableCreate(tableName);

                if (Connection.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection sqlConnection = (SqlConnection)Connection;
                    // A read error is logged, and recordsTable keeps its previous rows.
                    recordsTable = objCommon.getRecordsFromSql(string.Format("[dbo].[{0}]", tableName), sqlConnection, "");
                }
                else if (Connection.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection oleConnection = (OleDbConnection)Connection;
                    recordsTable = objCommon.getRecordsFromMdb(string.Format("[{0}]", tableName), oleConnection, "");
                }
                else
                {
                    SQLiteConnection sqlLiteConnection = (SQLiteConnection)Connection;
                    recordsTable = objCommon.getRecordsFromSqlite(string.Format("[{0}]", tableName), sqlLiteConnection, "");
                }
            }
            catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateRecipients", ex.Message); }

        }

        /// <summary>
        /// Ensures the cache table exists on the database that Connection points to. It then reads
        /// the highest Session Index and the newest Current Date into sessionIndex and
        /// dateCollectionTime, and shows that date. Opening is attempted each time, and any open
        /// error, such as the connection already being open, is ignored. With Reports other than 5,
        /// as here, every backend uses the same ten columns, in the order GenerateEmailAddressData
        /// writes them.
        /// </summary>
        private void TableCreate(string tableName)
        {
            try
            {
                if (Connection.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection oleConnection = (OleDbConnection)Connection;
                    try
                    {
                        oleConnection.Open();
                    }
                    catch { }
                    // The fourth restriction limits the schema query to user tables, and column 2
                    // of each result row is the table name. OLE DB here has no IF NOT EXISTS, so
                    // existence is checked against this list.
                    string[] schemarestrictions = { null, null, null, "TABLE" };
                    List<string> tableCollection = new List<string>();
                    var dataTableCollection = oleConnection.GetSchema("Tables", schemarestrictions);
                    foreach (DataRow record in dataTableCollection.Rows)
                    {
                        try
                        {
                            tableCollection.Add(record.ItemArray[2].ToString());
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "TableCreate", ex.Message);
                        }
                    }
                    // Reports 5 picks a schema per cache table name, and any other name gets the
                    // widest user-detail schema.
                    if (Reports == 5)
                    {
                        if (!(tableCollection.Contains(tableName)))
                        {
                            if (tableName == "Cache_Admin1_RoleMembers")
                            {
                                using (OleDbCommand dbCommand = new OleDbCommand(string.Format("CREATE TABLE [{0}] ([Display Name] LONGTEXT, [E-mail Address] LONGTEXT, [Distinguished Name] LONGTEXT, [Role Name] LONGTEXT, [Role Member Type] LONGTEXT, [Session Index] integer, [Current Date] datetime)", tableName), oleConnection))
                                {
                                    dbCommand.ExecuteNonQuery();
                                }
                            }
                            else if (tableName == "Cache_Groups" || tableName == "Cache_AllGroups" || tableName == "Cache_GroupUsers")
                            {
                                using (OleDbCommand dbCommand = new OleDbCommand(string.Format("CREATE TABLE [{0}] ([Display Name] LONGTEXT, [E-mail Address] LONGTEXT, [Distinguished Name] LONGTEXT, [Alias] LONGTEXT, [Identity] LONGTEXT, [ObjectType] LONGTEXT, [Recipient Type] LONGTEXT, [Created Date] datetime, [Modified Date] datetime, [Session Index] integer,[Current Date] datetime, [Context Login] LONGTEXT)", tableName), oleConnection))
                                {
                                    dbCommand.ExecuteNonQuery();
                                }
                            }
                            else if (tableName == "Cache_MobileDevices")
                            {
                                using (OleDbCommand dbCommand = new OleDbCommand(string.Format("CREATE TABLE [{0}] ([Display Name] LONGTEXT, [E-mail Address] LONGTEXT, [Distinguished Name] LONGTEXT, [Alias] LONGTEXT, [Identity] LONGTEXT, [ObjectType] LONGTEXT, [Session Index] integer,[Current Date] datetime, [Context Login] LONGTEXT)", tableName), oleConnection))
                                {
                                    dbCommand.ExecuteNonQuery();
                                }
                            }
                            else if (tableName == "Cache_User_Mailbox")
                            {
                                using (OleDbCommand dbCommand = new OleDbCommand(string.Format("CREATE TABLE [{0}] ([Display Name] LONGTEXT, [E-mail Address] LONGTEXT, [Distinguished Name] LONGTEXT, [Alias] LONGTEXT, [Identity] LONGTEXT, [ObjectType] LONGTEXT, [Recipient Type] LONGTEXT, [Session Index] integer,[Current Date] datetime, [Context Login] LONGTEXT)", tableName), oleConnection))
                                {
                                    dbCommand.ExecuteNonQuery();
                                }
                            }
                            else
                            {
                                using (OleDbCommand dbCommand = new OleDbCommand(string.Format("CREATE TABLE [{0}] ([Display Name] LONGTEXT, [E-mail Address] LONGTEXT, [Distinguished Name] LONGTEXT, [Alias] LONGTEXT, [Identity] LONGTEXT, [ObjectType] LONGTEXT, [Recipient Type] LONGTEXT, [First Name] LONGTEXT, [Last Name] LONGTEXT, [Department] LONGTEXT, [Title] LONGTEXT, [Is Licensed] LONGTEXT, [Licenses] LONGTEXT, [Service Name] LONGTEXT, [Service Type] LONGTEXT, [Service Status] LONGTEXT, [City] LONGTEXT, [State] LONGTEXT, [Country] LONGTEXT, [Usage Location] LONGTEXT, [Created Date] datetime, [Last Password Change] datetime, [Last Logon] datetime, [Session Index] integer, [Current Date] datetime, [Context Login] LONGTEXT)", tableName), oleConnection))
                                {
                                    dbCommand.ExecuteNonQuery();
                                }
                            }

                        }
                    }
                    else
                    {
                        // The ten-column schema used by this window.
                        if (!(tableCollection.Contains(tableName)))
                        {
                            using (OleDbCommand dbCommand = new OleDbCommand(string.Format("CREATE TABLE [{0}] ([Display Name] LONGTEXT, [E-mail Address] LONGTEXT, [Distinguished Name] LONGTEXT, [Alias] LONGTEXT, [Identity] LONGTEXT, [ObjectType] LONGTEXT, [Recipient Type] LONGTEXT, [Session Index] integer,[Current Date] datetime, [Context Login] LONGTEXT)", tableName), oleConnection))
                            {
                                dbCommand.ExecuteNonQuery();
                            }
                        }
                    }
                    // On an empty table MAX returns NULL, and Convert.ToInt32 of DBNull throws.
                    // sessionIndex then keeps its earlier value, initially 0, and the error is
                    // logged.
                    using (OleDbCommand dbCommand = new OleDbCommand(string.Format("SELECT Max([Session Index]) FROM [{0}]", tableName), oleConnection))
                    {
                        try
                        {
                            sessionIndex = Convert.ToInt32(dbCommand.ExecuteScalar());
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "TableCreate", ex.Message);
                        }
                    }

                    // Likewise, an empty table leaves dateCollectionTime at its earlier value,
                    // which at first is the time the window was created.
                    using (OleDbCommand dbCommand = new OleDbCommand(string.Format("SELECT Max([Current Date]) FROM [{0}]", tableName), oleConnection))
                    {
                        try
                        {
                            dateCollectionTime = Convert.ToDateTime(dbCommand.ExecuteScalar());
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "TableCreate", ex.Message);
                        }
                    }
                }
                else if (Connection.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection sqlConnection = (SqlConnection)Connection;
                    try
                    {
                        sqlConnection.Open();
                    }
                    catch { }
                    string CommandString = string.Empty;
                    if (Reports == 5)
                    {
                        if (tableName == "Cache_Admin1_RoleMembers")
                        {
                            // The sysobjects test turns the statement into a no-op when a table of
                            // that name already exists. Both format slots take the same table
                            // name.
                            CommandString = string.Format("If not exists (select name from sysobjects where name = '{0}') CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max),[Distinguished Name] nvarchar(max), [Role Name] nvarchar(max), [Role Member Type] nvarchar(max), [Session Index] int, [Current Date] datetime)", tableName, tableName);
                        }
                        else if (tableName == "Cache_Groups" || tableName == "Cache_AllGroups" || tableName == "Cache_GroupUsers")
                        {
                            CommandString = string.Format("If not exists (select name from sysobjects where name = '{0}') CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max),[Distinguished Name] nvarchar(max),[Alias] nvarchar(max), [Identity] nvarchar(max), [ObjectType] nvarchar(max), [Recipient Type] nvarchar(max), [Created Date] datetime, [Modified Date] datetime, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max))", tableName, tableName);
                        }
                        else if (tableName == "Cache_MobileDevices")
                        {
                            CommandString = string.Format("If not exists (select name from sysobjects where name = '{0}') CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max),[Distinguished Name] nvarchar(max),[Alias] nvarchar(max), [Identity] nvarchar(max), [ObjectType] nvarchar(max), [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max))", tableName, tableName);
                        }
                        else if (tableName == "Cache_User_Mailbox")
                        {
                            CommandString = string.Format("If not exists (select name from sysobjects where name = '{0}') CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max),[Distinguished Name] nvarchar(max),[Alias] nvarchar(max), [Identity] nvarchar(max), [ObjectType] nvarchar(max), [Recipient Type] nvarchar(max), [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max))", tableName, tableName);
                        }
                        else
                        {
                            CommandString = string.Format("If not exists (select name from sysobjects where name = '{0}') CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max),[Distinguished Name] nvarchar(max),[Alias] nvarchar(max), [Identity] nvarchar(max), [ObjectType] nvarchar(max), [Recipient Type] nvarchar(max),  [First Name] nvarchar(max), [Last Name] nvarchar(max), [Department] nvarchar(max), [Title] nvarchar(max), [Is Licensed] nvarchar(max), [Licenses] nvarchar(max), [Service Name] nvarchar(max), [Service Type] nvarchar(max), [Service Status] nvarchar(max), [City] nvarchar(max), [State] nvarchar(max), [Country] nvarchar(max), [Usage Location] nvarchar(max), [Created Date] datetime, [Last Password Change] datetime, [Last Logon] datetime, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max))", tableName, tableName);
                        }
                    }
                    else
                    {
                        CommandString = string.Format("If not exists (select name from sysobjects where name = '{0}') CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max),[Distinguished Name] nvarchar(max),[Alias] nvarchar(max), [Identity] nvarchar(max), [ObjectType] nvarchar(max), [Recipient Type] nvarchar(max), [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max))", tableName, tableName);
                    }
                    // Creation errors are not caught here; they go to the outer handler, which
                    // then skips the MAX queries below.
                    using (SqlCommand dbCommand = new SqlCommand(CommandString, sqlConnection))
                    {
                        dbCommand.ExecuteNonQuery();
                    }
                    using (SqlCommand dbCommand = new SqlCommand(string.Format("SELECT Max([Session Index]) FROM [dbo].[{0}]", tableName), sqlConnection))
                    {
                        try
                        {
                            // Same NULL-on-empty behaviour as the OLE DB branch, but failures are
                            // ignored without logging.
                            sessionIndex = Convert.ToInt32(dbCommand.ExecuteScalar());
                        }
                        catch { }
                    }
                    using (SqlCommand dbCommand = new SqlCommand(string.Format("SELECT Max([Current Date]) FROM [dbo].[{0}]", tableName), sqlConnection))
                    {
                        try
                        {
                            dateCollectionTime = Convert.ToDateTime(dbCommand.ExecuteScalar());
                        }
                        catch { }
                    }
                }
                else
                {
                    SQLiteConnection sqlLiteConnection = (SQLiteConnection)Connection;
                    try
                    {
                        sqlLiteConnection.Open();
                    }
                    catch { }
                    string CommandString = string.Empty;
                    if (Reports == 5)
                    {
                        if (tableName == "Cache_Admin1_RoleMembers")
                        {
                            // SQLite supports IF NOT EXISTS directly. The format uses only slot
                            // {1}, which also holds the table name.
                            CommandString = string.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar, [Role Name] nvarchar, [Role Member Type] nvarchar, [Session Index] int, [Current Date] datetime)", tableName, tableName);
                        }
                        else if (tableName == "Cache_Groups" || tableName == "Cache_AllGroups" || tableName == "Cache_GroupUsers")
                        {
                            CommandString = string.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar,[Alias] nvarchar, [Identity] nvarchar, [ObjectType] nvarchar, [Recipient Type] nvarchar, [Created Date] datetime, [Modified Date] datetime, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar)", tableName, tableName);
                        }
                        else if (tableName == "Cache_MobileDevices")
                        {
                            CommandString = string.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar,[Alias] nvarchar, [Identity] nvarchar, [ObjectType] nvarchar, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar)", tableName, tableName);
                        }
                        else if (tableName == "Cache_User_Mailbox")
                        {
                            CommandString = string.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar,[Alias] nvarchar, [Identity] nvarchar, [ObjectType] nvarchar, [Recipient Type] nvarchar, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar)", tableName, tableName);
                        }
                        else
                        {
                            CommandString = string.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar,[Alias] nvarchar, [Identity] nvarchar, [ObjectType] nvarchar, [Recipient Type] nvarchar,  [First Name] nvarchar, [Last Name] nvarchar, [Department] nvarchar, [Title] nvarchar, [Is Licensed] nvarchar, [Licenses] nvarchar, [Service Name] nvarchar, [Service Type] nvarchar, [Service Status] nvarchar, [City] nvarchar, [State] nvarchar, [Country] nvarchar, [Usage Location] nvarchar, [Created Date] datetime, [Last Password Change] datetime, [Last Logon] datetime, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar)", tableName, tableName);
                        }
                    }
                    else
                    {
                        CommandString = string.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar,[Alias] nvarchar, [Identity] nvarchar, [ObjectType] nvarchar, [Recipient Type] nvarchar, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar)", tableName, tableName);
                    }
                    using (SQLiteCommand dbCommand = new SQLiteCommand(CommandString, sqlLiteConnection))
                    {
                        dbCommand.ExecuteNonQuery();
                    }
                    using (SQLiteCommand dbCommand = new SQLiteCommand(string.Format("SELECT Max([Session Index]) FROM [{0}]", tableName), sqlLiteConnection))
                    {
                        try
                        {
                            // An empty table gives DBNull, whose text is empty, so int.Parse
                            // throws and sessionIndex is left unchanged.
                            sessionIndex = int.Parse(dbCommand.ExecuteScalar().ToString());
                        }
                        catch { }
                    }
                    using (SQLiteCommand dbCommand = new SQLiteCommand(string.Format("SELECT Max([Current Date]) FROM [{0}]", tableName), sqlLiteConnection))
                    {
                        try
                        {
                            // SQLite returns the stored value, which is parsed with the current
                            // culture.
                            dateCollectionTime = DateTime.Parse(dbCommand.ExecuteScalar().ToString());
                        }
                        catch { }
                    }
                }
                // TableCreate is only reached from UI-thread paths here, where Invoke runs this
                // update inline.
                this.Dispatcher.Invoke((Action)(() =>
                {
                    this.lblDataColl.Visibility = System.Windows.Visibility.Visible;
                    this.lblDataCollectionTime.Visibility = System.Windows.Visibility.Visible;
                    this.lblDataCollectionTime.Content = dateCollectionTime.ToString();
                }));

            }
            catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "TableCreate", ex.Message); }

        }

        /// <summary>
        /// Set after a fetch that included distribution groups.
        /// </summary>
        public bool RefreshForwardingAddressMailbox;

        /// <summary>
        /// Runs on the worker thread. When recordsTable is empty, it opens or reuses a remote
        /// Exchange PowerShell runspace and lists all mailboxes and, with Reports 0, all
        /// distribution groups into a ten-column table. It writes those rows into the cache with
        /// the backend's own insert method, then reloads recordsTable from the cache. With Reports
        /// 0 it finally fills the list through LoadUsersAndGroups, so a non-empty cache is shown
        /// without any remote call.
        /// </summary>
        private void GenerateEmailAddressData()
        {
            try
            {
                if (recordsTable.Rows.Count == 0)
                {
                    DataTable dataTable = new DataTable();

                    // The stored password is copied character by character because PSCredential
                    // takes a SecureString.
                    SecureString newpassword = new SecureString();
                    string SecureStringpassword = MailSuite.Support.Valuestore.Password;
                    char encodeChar;
                    for (int i = 0; i < SecureStringpassword.Length; i++)
                    {
                        encodeChar = SecureStringpassword[i];
                        newpassword.AppendChar(encodeChar);
                    }
                    PSCredential credential = new PSCredential(MailSuite.Support.Valuestore.UserName, newpassword);
                    // Used by the non-MFA open path and passed on to GetGroups.
                    WSManConnectionInfo connInfo = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", credential);

                    DateTime curdate = DateTime.Now;

                    string url = "https://outlook.office365.com/powershell-liveid/";
                    Runspace runspace = null;


                    // Without MFA, a runspace is opened for this call and closed in the finally
                    // block. With MFA, the shared runspace in Valuestore.RegularRunspace is reused
                    // and left open.
                    if (!MailSuite.Support.Valuestore.UseMFA)
                    {
                        MailSuite.Support.Common.OpenRunspace(MailSuite.Support.Valuestore.UserName, MailSuite.Support.Valuestore.Password, url, out runspace, connInfo, "");
                        // If OpenRunspace yields no runspace, this line throws. The outer catch
                        // logs the error, and both the fetch and the list load are skipped.
                        if (runspace.RunspaceStateInfo.State == System.Management.Automation.Runspaces.RunspaceState.Closed)
                        {
                            runspace.Open();
                        }
                    }
                    else
                    {
                        string message = string.Empty;
                        // The MFA runspace is created once and cached globally. Later calls connect
                        // a new one in its place if it was closed.
                        if (MailSuite.Support.Valuestore.RegularRunspace == null)
                        {
                            MailSuite.Support.Common.ConnectToMFA(ref message, out runspace, "");
                            MailSuite.Support.Valuestore.RegularRunspace = runspace;
                        }
                        else
                        {
                            runspace = MailSuite.Support.Valuestore.RegularRunspace;
                            if (runspace.RunspaceStateInfo.State == System.Management.Automation.Runspaces.RunspaceState.Closed)
                            {
                                MailSuite.Support.Common.ConnectToMFA(ref message, out runspace, "");
                                MailSuite.Support.Valuestore.RegularRunspace = runspace;
                            }
                        }
                    }

                    PowerShell powerShell = null;

                    try
                    {
                        powerShell = PowerShell.Create().AddCommand("Get-Mailbox");
                        powerShell.AddParameter("-ResultSize", "unlimited");
                        powerShell.Runspace = runspace;

                        var psResults = powerShell.Invoke();
                        // Columns added without a type hold strings, so Session Index and Current
                        // Date travel as text and are converted by the database on insert. The
                        // order must match the cache table, because SqlBulkCopy without column
                        // mappings maps columns by position.
                        dataTable.Columns.Add("Display Name");
                        dataTable.Columns.Add("E-mail Address");
                        dataTable.Columns.Add("Distinguished Name");
                        dataTable.Columns.Add("Alias");
                        dataTable.Columns.Add("Identity");
                        dataTable.Columns.Add("ObjectType");
                        dataTable.Columns.Add("Recipient Type");
                        dataTable.Columns.Add("Session Index");
                        dataTable.Columns.Add("Current Date");
                        dataTable.Columns.Add("Context Login");

                        foreach (PSObject record in psResults)
                        {
                            // Skips the built-in discovery mailbox, identified by its display
                            // name.
                            if (((record.Properties["DisplayName"]).Value).ToString() != "Discovery Search Mailbox")
                            {
                                DataRow dr = dataTable.NewRow();
                                dr["Display Name"] = ((record.Properties["DisplayName"]).Value).ToString();
                                dr["E-mail Address"] = ((record.Properties["primarysmtpaddress"]).Value).ToString();
                                dr["Distinguished Name"] = ((record.Properties["DistinguishedName"]).Value).ToString();
                                dr["Alias"] = ((record.Properties["Alias"]).Value).ToString();
                                dr["Identity"] = ((record.Properties["Identity"]).Value).ToString();
                                dr["ObjectType"] = "user";
                                dr["Recipient Type"] = ((record.Properties["RecipientTypeDetails"]).Value).ToString();
                                dr["Session Index"] = sessionIndex + 1;
                                dr["Current Date"] = objCommon.ConvertValueToDbtype(curdate.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                dr["Context Login"] = Environment.UserDomainName + "\\" + Environment.UserName;
                                dataTable.Rows.Add(dr);
                                dataTable.AcceptChanges();
                            }


                        }
                        // Groups go into the same table before anything is written, so mailboxes
                        // and groups from one fetch share one session index.
                        if (Reports == 0)
                        {
                            GetGroups(MailSuite.Support.Valuestore.UserName, MailSuite.Support.Valuestore.Password, url, connInfo, ref dataTable, runspace);
                            RefreshForwardingAddressMailbox = true;
                        }
                        if (dataTable.Rows.Count > 0)
                        {
                            if (Connection.ToString().ToLower().Contains("sqlconnection"))
                            {
                                SqlConnection sqlConnection = (SqlConnection)Connection;
                                try
                                {

                                    sqlConnection.Open();
                                }
                                catch { }
                                // Writes in batches of 100 rows; a timeout of 0 means no time
                                // limit.
                                using (SqlBulkCopy objbulk = new SqlBulkCopy(sqlConnection))
                                {
                                    objbulk.BatchSize = 100;
                                    objbulk.BulkCopyTimeout = 0;
                                    objbulk.DestinationTableName = tableName;
                                    objbulk.WriteToServer(dataTable);
                                }
                                // Reloads the whole cache, older sessions included, which is why
                                // LoadUsersAndGroups de-duplicates by address.
                                recordsTable = objCommon.getRecordsFromSql(string.Format("[dbo].[{0}]", tableName), sqlConnection, "");
                            }
                            else if (Connection.ToString().ToLower().Contains("oledbconnection"))
                            {
                                OleDbConnection oleConnection = (OleDbConnection)Connection;
                                try
                                {
                                    oleConnection.Open();
                                }
                                catch { }
                                // OLE DB gets one parameterised INSERT per row. A failing row is
                                // logged, and the remaining rows are still inserted.
                                foreach (DataRow dr in dataTable.Rows)
                                {
                                    try
                                    {
                                        var Dvalues = new StringBuilder();
                                        Dvalues.Append(string.Format("INSERT INTO [{0}] ", tableName));
                                        Dvalues.Append("(");
                                        foreach (DataColumn dataColumn in dataTable.Columns)
                                        {
                                            try
                                            {
                                                Dvalues.Append(string.Format("[{0}], ", dataColumn.ColumnName));
                                            }
                                            catch (Exception ex)
                                            {
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateEmailAddressData()", ex.Message);
                                            }
                                        }
                                        // Removes the trailing comma but leaves its space:
                                        // "[Context Login], " becomes "[Context Login] " before
                                        // ")" is appended.
                                        Dvalues.Remove(Dvalues.Length - 2, 1);
                                        Dvalues.Append(")");
                                        Dvalues.Append(" VALUES (");
                                        foreach (DataColumn dataColumn in dataTable.Columns)
                                        {
                                            Dvalues.Append("?, ");
                                        }
                                        Dvalues.Remove(Dvalues.Length - 2, 1);
                                        string InsertCommand = Dvalues.Append(")").ToString();
                                        // Collapses doubled brackets, which appear when a column
                                        // name already carries its own brackets.
                                        if (InsertCommand.ToLower().Contains("[["))
                                        {
                                            InsertCommand = InsertCommand.Replace("[[", "[");
                                        }
                                        if (InsertCommand.ToLower().Contains("]]"))
                                        {
                                            InsertCommand = InsertCommand.Replace("]]", "]");
                                        }
                                        OleDbCommand cmd = new OleDbCommand(InsertCommand, oleConnection);
                                        foreach (DataColumn dataColumn in dataTable.Columns)
                                        {
                                            // OLE DB parameters are positional, so they are added
                                            // in the same column order as the "?" placeholders.
                                            // Empty strings are stored as NULL.
                                            string DValue = dr[dataColumn.ColumnName].ToString();
                                            cmd.Parameters.AddWithValue("?", DValue == "" ? (object)DBNull.Value : DValue);
                                        }
                                        cmd.ExecuteNonQuery();
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateEmailAddressData()", ex.Message);
                                    }
                                }

                                recordsTable = objCommon.getRecordsFromMdb(tableName, oleConnection, "");

                            }
                            else
                            {
                                SQLiteConnection sqlLiteConnection = (SQLiteConnection)Connection;
                                try
                                {
                                    sqlLiteConnection.Open();
                                }
                                catch { }
                                foreach (DataRow dr in dataTable.Rows)
                                {
                                    try
                                    {
                                        var Dvalues = new StringBuilder();
                                        Dvalues.Append(string.Format("INSERT INTO [{0}] ", tableName));
                                        Dvalues.Append("(");
                                        foreach (DataColumn dataColumn in dataTable.Columns)
                                        {
                                            try
                                            {
                                                Dvalues.Append(string.Format("[{0}], ", dataColumn.ColumnName));
                                            }
                                            catch (Exception ex)
                                            {
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateEmailAddressData()", ex.Message);
                                            }
                                        }
                                        Dvalues.Remove(Dvalues.Length - 2, 1);
                                        Dvalues.Append(")");
                                        Dvalues.Append(" VALUES (");
                                        for (int paramIndex = 0; paramIndex < dataTable.Columns.Count; paramIndex++)
                                        {
                                            // SQLite uses named parameters bound by index in the
                                            // loop below; ten columns give @p0 to @p9.
                                            Dvalues.Append(string.Format("@p{0}, ", paramIndex));
                                        }
                                        Dvalues.Remove(Dvalues.Length - 2, 1);
                                        string InsertCommand = Dvalues.Append(")").ToString();
                                        if (InsertCommand.ToLower().Contains("[["))
                                        {
                                            InsertCommand = InsertCommand.Replace("[[", "[");
                                        }
                                        if (InsertCommand.ToLower().Contains("]]"))
                                        {
                                            InsertCommand = InsertCommand.Replace("]]", "]");
                                        }
                                        SQLiteCommand cmd = new SQLiteCommand(InsertCommand, sqlLiteConnection);
                                        for (int paramIndex = 0; paramIndex < dataTable.Columns.Count; paramIndex++)
                                        {
                                            string DValue = dr[dataTable.Columns[paramIndex].ColumnName].ToString();
                                            cmd.Parameters.AddWithValue(string.Format("@p{0}", paramIndex), DValue == "" ? (object)DBNull.Value : DValue);
                                        }
                                        cmd.ExecuteNonQuery();
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateEmailAddressData()", ex.Message);
                                    }
                                }
                                recordsTable = objCommon.getRecordsFromSqlite(tableName, sqlLiteConnection, "");
                            }
                            // The collection time becomes the fetch start time and is shown on the
                            // UI thread.
                            dateCollectionTime = curdate;
                            this.Dispatcher.Invoke((Action)(() =>
                            {
                                this.lblDataColl.Visibility = System.Windows.Visibility.Visible;
                                this.lblDataCollectionTime.Visibility = System.Windows.Visibility.Visible;
                                this.lblDataCollectionTime.Content = dateCollectionTime.ToString();
                            }));
                        }
                        else
                        {
                            // An empty fetch writes nothing to the cache but still stamps and
                            // shows the time.
                            dateCollectionTime = curdate;
                            this.Dispatcher.Invoke((Action)(() =>
                            {
                                this.lblDataColl.Visibility = System.Windows.Visibility.Visible;
                                this.lblDataCollectionTime.Visibility = System.Windows.Visibility.Visible;
                                this.lblDataCollectionTime.Content = dateCollectionTime.ToString();
                            }));
                        }


                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateEmailAddressData()", ex.Message);
                    }
                    finally
                    {
                        try
                        {
                            // Cleanup runs after both success and failure. Only the non-MFA
                            // runspace is closed and disposed; the shared MFA runspace stays open
                            // for later calls.
                            dateCollectionTime = curdate;
                            if (!MailSuite.Support.Valuestore.UseMFA)
                            {
                                runspace.Close();
                                runspace.Dispose();
                                runspace = null;
                            }
                            powerShell.Dispose();
                            powerShell = null;
                            credential = null;
                        }
                        catch (Exception err)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateEmailAddressData()", err.Message);
                        }

                    }

                }
                // With Reports 0, the list is shown from the worker thread. The completion handler
                // then reloads it to restore the saved choice.
                if (Reports == 0)
                {
                    LoadUsersAndGroups(recordsTable);
                }
            }

            catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateEmailAddressData()", ex.Message); }

        }

        /// <summary>
        /// Returns the WhenCreated value of the last object that Get-User yields for the given
        /// identity, converted with the current culture. With no result or on an error, it returns
        /// the time of the call.
        /// </summary>
        private DateTime GetUserCreationDate(object userName, Runspace runspace)
        {
            DateTime strCreatedData = DateTime.Now;
            try
            {
                Command cmdGetUserDetails = new Command("Get-User");
                cmdGetUserDetails.Parameters.Add("Identity", userName);
                cmdGetUserDetails.Parameters.Add("-ResultSize", "unlimited");
                Pipeline pipeLineGetUserDetails = runspace.CreatePipeline();
                pipeLineGetUserDetails.Commands.Add(cmdGetUserDetails);

                foreach (PSObject record in pipeLineGetUserDetails.Invoke())
                {
                    strCreatedData = Convert.ToDateTime((record.Properties["WhenCreated"]).Value, CultureInfo.CurrentCulture);
                }
            }
            catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetUserCreationDate", ex.Message); }

            return strCreatedData;

        }

        /// <summary>
        /// Same pattern using Get-MailboxStatistics and LastLogOnTime. A null LastLogOnTime
        /// converts to DateTime.MinValue instead of the time of the call.
        /// </summary>
        private DateTime GetUserLastLogonDate(object userName, Runspace runspace)
        {
            DateTime strLastLogonData = DateTime.Now;
            try
            {
                Command cmdGetUserLastLogon = new Command("Get-MailboxStatistics");
                cmdGetUserLastLogon.Parameters.Add("Identity", userName);
                Pipeline pipeLineGetUserLastLogon = runspace.CreatePipeline();
                pipeLineGetUserLastLogon.Commands.Add(cmdGetUserLastLogon);
                Collection<PSObject> psResults = pipeLineGetUserLastLogon.Invoke();

                foreach (PSObject record in psResults)
                {
                    strLastLogonData = Convert.ToDateTime((record.Properties["LastLogOnTime"]).Value, CultureInfo.CurrentCulture);
                }
            }
            catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetUserLastLogonDate", ex.Message); }

            return strLastLogonData;
        }

        /// <summary>
        /// Row model bound to the list view. MBItem is the checkbox state, and MBColor is "Yes" or
        /// "No" to mark search hits. Tag carries the e-mail address, or the display name after a
        /// search. The class raises no change notifications, so the handlers replace rows and
        /// rebind the list to show changes.
        /// </summary>
        public class ForwardAddressListviewCol
        {

            public ForwardAddressListviewCol()
            {

            }

            /// <summary>
            /// The only member that sets UserForwardName. The list builders in this window use the
            /// parameterless constructor, which leaves it null.
            /// </summary>
            public ForwardAddressListviewCol(string UserName, bool lstItem, string lstName, string lstEmailAddress, string lstDistname, string lstAlias, string lstIdentity, string lstType, string lstColor)
            {
                UserForwardName = UserName;
                MBItem = lstItem;
                MBName = lstName;
                MBEmailAddress = lstEmailAddress;
                MBDistingName = lstDistname;
                MBAlias = lstAlias;
                MBIdentity = lstIdentity;
                MBType = lstType;
                MBColor = lstColor;
            }

            public string UserForwardName { get; set; }
            public string Tag { get; set; }
            public bool MBItem { get; set; }
            public string MBName { get; set; }
            public string MBEmailAddress { get; set; }
            public string MBDistingName { get; set; }
            public string MBAlias { get; set; }
            public string MBIdentity { get; set; }
            public string MBType { get; set; }
            public string MBColor { get; set; }

        }

        /// <summary>
        /// Fills the user drop-down from the keys ForwardEmailUserCollection holds at load time,
        /// then selects the first user. That raises drpSelectForwardUsers_SelectionChanged, which
        /// starts the first enumeration. The mailbox type is set beforehand so that
        /// LoadUsersAndGroups has a type to filter by.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {

                drpSelectForwardUsers.Items.Clear();
                foreach (KeyValuePair<string, string[]> ForwardUserRecipients in ForwardEmailUserCollection)
                {
                    drpSelectForwardUsers.Items.Add(ForwardUserRecipients.Key.ToString());
                }
                ForwardingType = "OtherMailbox";
                SelectionType = "mailboxes...";

                this.UserSelection.SelectedIndex = 0;
                drpSelectForwardUsers.SelectedIndex = 0;

                // A copy, so checkbox changes to the live collection reach the caller only when OK
                // replaces it.
                if (ForwardEmailUserCollection.Count > 0)
                    ForwardUserCollection = new Dictionary<string, string[]>(ForwardEmailUserCollection);

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Window_Loaded", ex.Message);
            }
        }

        /// <summary>
        /// Each change of user reloads the recipients and restores that user's saved target. If
        /// nothing is selected, SelectedItem.ToString throws, and the error is logged without
        /// reloading.
        /// </summary>
        private void drpSelectForwardUsers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The checkbox handlers use this Text as the dictionary key.
                drpSelectForwardUsers.Text = drpSelectForwardUsers.Text.Trim();
                drpSelectedUserName = drpSelectForwardUsers.SelectedItem.ToString();

                MailboxEnumeration();
                
            }
            catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "drpSelectForwardUsers_SelectionChanged", ex.Message); }

        }

        /// <summary>
        /// Space toggles the checkbox named "ForwardCheckbox" in the selected row's container. That
        /// raises the Checked or Unchecked handler, which updates the selection. When no row is
        /// selected, or its container has not been generated, the lookup throws and the error is
        /// logged.
        /// </summary>
        private void lvwSelectedMailboxtoAttachEmailId_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {

                if (e.Key == Key.Space)
                {
                    if (sender is CheckBox == false)
                    {
                        int SelIndex = lvwSelectedMailboxtoAttachEmailId.SelectedIndex;
                        ListViewItem myListViewItem = (ListViewItem)(lvwSelectedMailboxtoAttachEmailId.ItemContainerGenerator.ContainerFromIndex(SelIndex));
                        CheckBox cb_Forward_Operation = FindVisualChild<CheckBox>(myListViewItem, "ForwardCheckbox") as CheckBox;

                        if (cb_Forward_Operation.IsChecked == true)
                        {
                            cb_Forward_Operation.IsChecked = false;
                        }
                        else
                        {
                            cb_Forward_Operation.IsChecked = true;
                        }
                    }
                }

            }
            catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "lvwSelectedMailboxtoAttachEmailId_PreviewKeyDown", ex.Message); }

        }

        /// <summary>
        /// Depth-first search of the visual tree below obj for the first element of type childItem
        /// whose Name equals name. Each child is tested before its descendants, and null is
        /// returned when nothing matches.
        /// </summary>
        public childItem FindVisualChild<childItem>(DependencyObject obj, string name)
          where childItem : DependencyObject
        {
            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                var child = System.Windows.Media.VisualTreeHelper.GetChild(obj, i);

                if (child != null && child is childItem && (child as FrameworkElement).Name.Equals(name)) return (childItem)child;

                var foundChild = FindVisualChild<childItem>(child, name);

                if (foundChild != null) return foundChild;

            }

            return null;

        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }

        /// <summary>
        /// Escape closes the window like Cancel, leaving ForwardUserCollection as Window_Loaded set
        /// it.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Escape)
                {
                    this.Close();
                }
            }
            catch (Exception) { }

        }
    }
}

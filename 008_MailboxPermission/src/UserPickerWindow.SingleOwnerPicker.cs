/*
 * Shows mailboxes as ListviewCol rows in the list FptNH, lets the user tick one or many, and hands
 * the ticked entries back when the OK handler runs. The constructor's searchType picks the window
 * title and OwnerType, and OwnerType ("Single", "Multiple" or "LoadMailbox") then decides how the
 * click handlers edit the selection. Rows come either from MailboxCollection or from the DataRows
 * of sourceRows, while UserCollection, keyed by address, holds the selection that BtnOk_Click
 * copies into SelectUserInfo or SelectedUserInfo. SearchValues and SearchAttributes narrow the
 * list by removing entries from MailboxCollection itself, so their filtering carries over to later
 * calls on the same window. After a selection change, handlers such as NmbxF_Click and wg refresh
 * the count in ZGlIo and enable ff2ZC only while UserCollection has entries.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MailSuite.Support.GraphProperties;
using static MailboxPermission.StaticClass;
using static MailboxPermission.UserAttributesDialog;

namespace MailboxPermission
{
    public partial class UserPickerWindow : Window
    {
        #region "User Variables"

        /// <summary>
        /// Current selection, keyed by mailbox address. Each value is built in the order name,
        /// distinguished name, alias, identity, the layout BtnOk_Click reads back. Keys use the
        /// default comparer, so one address in two spellings of case would make two keys; handlers
        /// always pass the address exactly as it appears on the row.
        /// </summary>
        public Dictionary<string, string[]> UserCollection = new Dictionary<string, string[]>();
        /// <summary>
        /// Result for Single mode, filled only when exactly one entry is selected: [0] name, [1]
        /// the address taken from the key rather than the stored distinguished name, [2] alias, [3]
        /// identity.
        /// </summary>
        public string[] SelectUserInfo;
        /// <summary>
        /// Result for Multiple mode: a new dictionary with a new four-element array per entry, so
        /// later edits to the arrays in UserCollection do not reach it.
        /// </summary>
        public Dictionary<string, string[]> SelectedUserInfo;
        public bool isCanceled = true;

        /// <summary>
        /// Selection mode read by the click handlers. Only the values "Single", "Multiple" and
        /// "LoadMailbox" are tested; the parameterless constructor and any unlisted searchType
        /// leave this default.
        /// </summary>
        public string OwnerType = "Multiple";
        public string MigrationBatchId;
        /// <summary>
        /// Addresses whose rows start out ticked; matching against row addresses ignores case.
        /// AddListView needs it to be non-null, while ListviewAD_Loaded, AddListViewAD and
        /// SearchValues treat null as empty.
        /// </summary>
        public string[] ExistingUsers;
        /// <summary>
        /// Addresses whose rows are relabelled "Room Mailbox" before they can be selected outside
        /// Multiple and LoadMailbox modes. UpdateCollectionMailbox appends to it with Concat, which
        /// needs it to be non-null at that point.
        /// </summary>
        public string[] RoomMailboxes;
        public List<string> Permissions;
        /// <summary>
        /// Source for ListviewAD_Loaded and both search methods, keyed by address. Value slots read
        /// here: [0] display name, [1] distinguished name, [2] alias, [3] identity, [4] the text
        /// placed after '@' in derived search addresses, [6] the account type. The search methods
        /// remove entries from this dictionary itself.
        /// </summary>
        public Dictionary<string, string[]> MailboxCollection;

        public List<string> MigratedUsers = new List<string>();
        public List<string> MigratedRooms = new List<string>();

        public bool addclicked = false;
        public bool removeclicked = false;

        public int ToProcess = 0;

        public bool isDarkmode = false;

        #endregion

        #region "License Variables"

        public IEnumerable<LicensePropertyBag> LicenseProperties;

        #endregion

        #region "Advanced Variables"

        public List<UsersInformation> GlobalUserCollection = new List<UsersInformation>();
        /// <summary>
        /// Input to the culture-specific TolerantAccountSKUs call in Get365LicensesProprties.
        /// </summary>
        public List<AccountSKU> GlobalLicenseCollection = new List<AccountSKU>();

        public List<AccountSKU> LicenseCollection = new List<AccountSKU>();

        public List<UsersInformation> FilteredUserCollection = new List<UsersInformation>();

        // hold excluded filtter users
        public List<UsersInformation> FilteredUserCollectionExclude = new List<UsersInformation>();

        public List<FilterUsersInformation> AvailableFilteredUserCollection = new List<FilterUsersInformation>();

        #endregion

        /// <summary>
        /// Leaves OwnerType at its default "Multiple" and ExistingUsers null, so ListviewAD_Loaded
        /// ticks nothing on load.
        /// </summary>
        public UserPickerWindow()
        {
            InitializeComponent();
            this.Title = "Select Microsoft 365 Single Mailbox Owner";
        }

        /// <summary>
        /// Maps searchType in two passes: the first switch sets only the title, the second sets
        /// OwnerType and, for "MailboxPermissionMultiple" and "MigrationUser", keeps values as
        /// ExistingUsers. Every other searchType ignores values, and RoomMailboxOption only changes
        /// the "Mailbox" title. Example: ("Mailbox", v, true) gives the title "Select Microsoft 365
        /// Mailbox", OwnerType "Single" and ExistingUsers still null; an unknown searchType keeps
        /// the designer title and OwnerType "Multiple".
        /// </summary>
        public UserPickerWindow(string searchType, string[] values, bool RoomMailboxOption = false)
        {
            InitializeComponent();
            switch (searchType)
            {
                case "MailboxPermission":
                    this.Title = "Select Microsoft 365 Single Mailbox Owner";
                    break;

                case "Mailbox":
                    if (RoomMailboxOption)
                        this.Title = "Select Microsoft 365 Mailbox";
                    else
                        this.Title = "Select Microsoft 365 Standard Mailbox";
                    OwnerType = "Single";
                    break;

                case "MailboxPermissionMultiple":
                    this.Title = "Select Mailbox Owner";
                    break;

                case "Archive":
                    this.Title = "Select Microsoft 365 Users";
                    break;

                case "Migration":
                    break;

                case "MigrationUser":
                    break;

                case "LoadMailbox":
                    this.Title = "Mailbox Selector";
                    break;
            }

            switch (searchType)
            {
                case "MailboxPermission":
                case "Mailbox":
                    OwnerType = "Single";
                    break;

                case "Archive":
                    OwnerType = "Single";
                    break;

                case "MailboxPermissionMultiple":
                    ExistingUsers = values;
                    OwnerType = "Multiple";
                    break;

                case "Migration":
                    OwnerType = "Single";
                    break;
                case "MigrationUser":
                    ExistingUsers = values;
                    OwnerType = "Multiple";
                    break;

                case "LoadMailbox":
                    OwnerType = "LoadMailbox";
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Marshals onto the UI thread with the synchronous Dispatcher.Invoke, so a worker thread
        /// may call it. A progressvalue of 0 turns the bar indeterminate and shows lblprogintxt;
        /// any other value sets the bar to that value and collapses the label, though its text is
        /// still replaced. Example: ("Loading", 0) spins with the text shown, while ("", 40) shows
        /// 40 with no text.
        /// </summary>
        public void UpdateProgressbar(string progress, int progressvalue)
        {
            Dispatcher.Invoke((Action)delegate
            {
                pbar.IsIndeterminate = (progressvalue == 0);
                pbar.Value = progressvalue;
                lblprogintxt.Visibility = ((progressvalue == 0) ? Visibility.Visible : Visibility.Collapsed);
                lblprogintxt.Content = progress;
            });
        }

        /// <summary>
        /// Runs the lookup on the UI thread through the synchronous Dispatcher.Invoke and returns
        /// the local assigned inside it, so the value is in place once Invoke returns. Only the
        /// cultures "de-DE" and "en-US" pick a plan class; any other culture leaves the result
        /// null. A null or empty result makes it load the product license table through
        /// Get365ProductLicense. Exceptions are logged, and the method then returns whatever had
        /// been assigned before the failure, possibly null.
        /// </summary>
        internal IEnumerable<LicensePropertyBag> Get365LicensesProprties()
        {
            IEnumerable<LicensePropertyBag> propertyBags = null;
            Dispatcher.Invoke((Action)delegate
            {
                try
                {
                    // Application.CurrentCulture is the current thread's culture, and because this
                    // runs inside Invoke it is the UI thread's culture that is compared by name.
                    switch (System.Windows.Forms.Application.CurrentCulture.ToString())
                    {
                        case "de-DE":
                            propertyBags = plans_LanguagePackSupportedLanguages.LanguagePackSupportedLanguages.TolerantAccountSKUs(GlobalLicenseCollection);
                            break;

                        case "en-US":
                            propertyBags = plans_Windows_Azure_Active_Directory.Plan_Windows_Azure_Active_Directory.TolerantAccountSKUs(GlobalLicenseCollection);
                            break;
                    }
                    // Null is tested first so Count() never enumerates a null sequence.
                    if (propertyBags == null || propertyBags.Count() == 0)
                    {
                        Get365ProductLicense();
                    }
                }
                catch (Exception ex)
                {
                    Log(ex.Message, MBoxError);
                }
            });
            return propertyBags;
        }

        /// <summary>
        /// Deserializes the embedded Product_Licenses JSON resource into the list type of the plan
        /// class that matches the current culture and stores it in that class's static License365.
        /// For cultures other than "de-DE" and "en-US" nothing is stored. A failed parse is logged
        /// and leaves License365 as it was, since the assignment only happens after
        /// DeserializeObject returns.
        /// </summary>
        public void Get365ProductLicense()
        {
            try
            {
                string jsonletters = Properties.Resources.Product_Licenses;
                // No dispatcher is used here, so the culture of whichever thread calls this method
                // is the one compared.
                switch (System.Windows.Forms.Application.CurrentCulture.ToString())
                {
                    case "de-DE":
                        plans_LanguagePackSupportedLanguages.LanguagePackSupportedLanguages.License365 = DeserializeObject<List<plans_LanguagePackSupportedLanguages.ProductLicenses.Transform>>(jsonletters);
                        break;

                    case "en-US":
                        plans_Windows_Azure_Active_Directory.Plan_Windows_Azure_Active_Directory.License365 = DeserializeObject<List<plans_Windows_Azure_Active_Directory.ProductLicenses.Transform>>(jsonletters);
                        break;
                }
            }
            catch (Exception ex)
            {
                Log(ex.Message, MBoxError);
            }
        }

        /// <summary>
        /// OK handler. With an empty selection it warns and keeps the window open. Single mode
        /// needs exactly one entry and copies it into SelectUserInfo; Multiple mode copies every
        /// entry into SelectedUserInfo. Setting DialogResult to true is what the ShowDialog caller
        /// sees. In LoadMailbox mode neither branch runs, so the button leaves the window open;
        /// that mode closes the window from FptNH_MouseDown instead.
        /// </summary>
        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            if (UserCollection.Count() <= 0)
            {
                System.Windows.MessageBox.Show("Please select a mailbox.", "Warning", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            if (OwnerType == "Single")
            {
                if (UserCollection.Count() == 1)
                {
                    SelectUserInfo = new string[4];
                    foreach (var obj in UserCollection)
                    {
                        SelectUserInfo[0] = obj.Value[0];
                        SelectUserInfo[1] = obj.Key;
                        SelectUserInfo[2] = obj.Value[2];
                        SelectUserInfo[3] = obj.Value[3];
                    }
                    DialogResult = true;
                    Close();
                }
                else
                {
                    System.Windows.MessageBox.Show("Please select only one mailbox.", "Warning");
                }
            }
            else if (OwnerType == "Multiple")
            {
                SelectedUserInfo = new Dictionary<string, string[]>();
                foreach (var obj in UserCollection)
                {
                    // Each stored value needs at least four slots; a shorter array makes the
                    // indexer throw, and this handler has no catch.
                    SelectedUserInfo.Add(obj.Key, new string[] { obj.Value[0], obj.Value[1], obj.Value[2], obj.Value[3] });
                }
                DialogResult = true;
                Close();
            }
        }

        /// <summary>
        /// Loaded handler for FptNH: turns every MailboxCollection entry into a ListviewCol and
        /// ticks those whose address appears in ExistingUsers, ignoring case. Rows built here carry
        /// MBColor "Yes", while the other loaders use "No". After the loop, whether or not it
        /// failed, the controls are enabled, the rows are bound sorted by address and both count
        /// labels are filled.
        /// </summary>
        private void ListviewAD_Loaded(object sender, RoutedEventArgs e)
        {
            List<ListviewCol> Listviewcollection = new List<ListviewCol>();
            try
            {
                string EmailAddr, lstAlias, lstIdentity, lstDistName;
                bool lstItem;
                string lstAccountType;
                string lstColor;

                string DisplayName;
                // Each value must have at least seven slots because [6] is read; a shorter array
                // throws, and the catch leaves only the rows built so far to be bound below.
                for (int i = 0; i < MailboxCollection.Count(); i++)
                {
                    lstItem = false;
                    EmailAddr = MailboxCollection.ElementAt(i).Key;

                    if (ExistingUsers != null)
                        foreach (string rows in ExistingUsers)
                        {
                            // ToLower on both sides makes the match case-insensitive; a null entry
                            // in ExistingUsers would throw and end the load through the catch.
                            if (rows.ToLower() == EmailAddr.ToLower())
                            {
                                lstItem = true;
                                break;
                            }
                        }
                    DisplayName = MailboxCollection.ElementAt(i).Value[0];
                    lstDistName = MailboxCollection.ElementAt(i).Value[1];
                    lstAlias = MailboxCollection.ElementAt(i).Value[2];
                    lstIdentity = MailboxCollection.ElementAt(i).Value[3];
                    lstAccountType = MailboxCollection.ElementAt(i).Value[6];
                    lstColor = "Yes";
                    // Invoke is synchronous, so the lambda reads EmailAddr, lstItem and the other
                    // locals, declared outside the loop, before the next iteration overwrites
                    // them. An asynchronous BeginInvoke would capture the variables rather than
                    // their current values and could add rows carrying a later entry's data.
                    Dispatcher.Invoke(() =>
                    {
                        Listviewcollection.Add(new ListviewCol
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
                        });
                    });
                }
            }
            catch (Exception ex)
            {
                Log(exLogMsg(ex.Message, ex.StackTrace, "ListviewAD_Loaded", null));
            }
            // Kept outside the try so the controls are enabled and the list bound even after a
            // failure partway through the loop.
            Dispatcher.Invoke(() =>
            {
                ff2ZC.IsEnabled = true;
                NmbxF.IsEnabled = true;
                AmSZo.IsEnabled = true;
                // FptNH.Items.Count a few lines down counts what is bound here, so the "found"
                // label matches the rows the list shows.
                FptNH.ItemsSource = Listviewcollection.OrderBy(c => c.MBEmailAddress);
                k3hrq.Visibility = Visibility.Visible;
                ZGlIo.Visibility = Visibility.Visible;
                uo.Visibility = Visibility.Hidden;
                ZGlIo.Content = $"{UserCollection.Count} user(s) selected.";
                k3hrq.Content = FptNH.Items.Count + " user(s) found.";
            });
        }

        /// <summary>
        /// Click handler of the NmbxF check box, acting as select-all. Unchecking empties
        /// UserCollection and unticks every row. Checking in Multiple or LoadMailbox mode ticks
        /// only rows whose type is not shared, discovery, remote user, remote archive or equipment
        /// mailbox; in other modes it ticks every row, first relabelling rows listed in
        /// RoomMailboxes. Type comparisons ignore case.
        /// </summary>
        private void NmbxF_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // IsChecked is a nullable bool, and Value throws if the check box is in its
                // indeterminate null state.
                if (!NmbxF.IsChecked.Value)
                {
                    UserCollection.Clear();
                    ZGlIo.Visibility = Visibility.Collapsed;
                }

                foreach (var item in FptNH.Items)
                {
                    if (NmbxF.IsChecked.Value)
                    {
                        // Example: rows of type "User Mailbox" and "Shared Mailbox" in Multiple
                        // mode end with one entry in UserCollection, and the shared row keeps
                        // whatever tick it had.
                        if (OwnerType == "Multiple" || OwnerType == "LoadMailbox")
                        {
                            if (((ListviewCol)item).MBType.ToLower() != "shared mailbox" && ((ListviewCol)item).MBType.ToLower() != "discovery mailbox" && ((ListviewCol)item).MBType.ToLower() != "remote user mailbox" && ((ListviewCol)item).MBType.ToLower() != "remote archive mailbox" && ((ListviewCol)item).MBType.ToLower() != "equipment mailbox")
                            {
                                ((ListviewCol)item).MBItem = NmbxF.IsChecked.Value;
                                // The indexer assigns rather than calling Add, so a row that is
                                // already selected is overwritten instead of throwing on the
                                // duplicate key.
                                if (((ListviewCol)item).MBItem)
                                    UserCollection[((ListviewCol)item).MBEmailAddress] = new string[] { ((ListviewCol)item).MBName, ((ListviewCol)item).MBDistingName, ((ListviewCol)item).MBAlias, ((ListviewCol)item).MBIdentity };
                            }
                        }
                        else
                        {
                            if (RoomMailboxes != null)
                                foreach (var roomMailbox in RoomMailboxes)
                                {
                                    // Case-insensitive address match; the break means only the
                                    // first matching room entry is considered.
                                    if (((ListviewCol)item).MBEmailAddress.ToLower() == roomMailbox.ToLower())
                                    {
                                        ((ListviewCol)item).MBType = "Room Mailbox";
                                        break;
                                    }
                                }
                            ((ListviewCol)item).MBItem = NmbxF.IsChecked.Value;
                            // Every row is ticked in this branch, so Single mode can end up with
                            // several entries; BtnOk_Click then shows its "only one" warning until
                            // a single entry remains.
                            if (((ListviewCol)item).MBItem)
                                UserCollection[((ListviewCol)item).MBEmailAddress] = new string[] { ((ListviewCol)item).MBName, ((ListviewCol)item).MBDistingName, ((ListviewCol)item).MBAlias, ((ListviewCol)item).MBIdentity };
                        }
                    }
                    else
                    {
                        ((ListviewCol)item).MBItem = NmbxF.IsChecked.Value;
                    }
                }

                // Runs after both checking and unchecking, so the label the uncheck branch
                // collapsed is shown again with a count of 0.
                ZGlIo.Visibility = Visibility.Visible;
                ZGlIo.Content = $"{UserCollection.Count} user(s) selected.";
                ff2ZC.IsEnabled = UserCollection.Count > 0;

                if (OwnerType == "Multiple" || OwnerType == "LoadMailbox")
                {
                    UpdateImageColor();
                }
            }
            catch (Exception ex)
            {
                Log(exLogMsg(ex.Message, ex.StackTrace, "NmbxF_Click", null));
            }
        }

        /// <summary>
        /// Mouse-down handler on FptNH that toggles the selected row according to OwnerType, acting
        /// only when the click lands inside a ListViewItem. Shared, discovery, remote user, remote
        /// archive and equipment mailboxes are refused in Multiple and LoadMailbox modes; in other
        /// modes only a shared mailbox goes further, through the wam dialog. User and room
        /// mailboxes toggle directly, and any other type is ignored.
        /// </summary>
        private void FptNH_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if (FptNH.SelectedItem == null)
                    return;
                // Walks up the visual tree from the element the click hit; reaching null means the
                // click was outside any ListViewItem, and the handler returns without touching the
                // selection.
                DependencyObject dep = (DependencyObject)e.OriginalSource;

                while ((dep != null) && !(dep is ListViewItem))
                {
                    dep = VisualTreeHelper.GetParent(dep);
                }

                if (dep == null)
                    return;

                ListviewCol row;
                // The row comes from SelectedItem, not from the container found above; the walk
                // only confirms that some row was hit.
                row = (ListviewCol)FptNH.SelectedItem;
                if (row.MBType.ToLower() == "shared mailbox" || row.MBType.ToLower() == "discovery mailbox" || row.MBType.ToLower() == "remote user mailbox" || row.MBType.ToLower() == "remote archive mailbox" || row.MBType.ToLower() == "equipment mailbox")
                {
                    if (OwnerType != "Multiple" && OwnerType != "LoadMailbox")
                    {

                        if (row.MBType.ToLower() == "shared mailbox")//Only shared mailbox are allow to convert to regular mailbox
                        {
                            // Relabelling happens before the dialog opens, so a listed room keeps
                            // the "Room Mailbox" type even if the dialog is cancelled.
                            if (RoomMailboxes != null)
                            {
                                foreach (var roomMailbox in RoomMailboxes)
                                {
                                    if (row.Tag.ToLower() == roomMailbox.ToLower())
                                    {
                                        row.MBType = "Room Mailbox";
                                        break;
                                    }
                                }
                            }

                            // wam receives the address and "SelectMailbox"; only a true result
                            // from ShowDialog selects the row, while false or null leaves the
                            // selection untouched.
                            wam owinAuthWindow = new wam(row.MBEmailAddress, "SelectMailbox");

                            if (owinAuthWindow.ShowDialog() == true)
                            {
                                // Single mode clears UserCollection and unticks every other row
                                // before adding, so the collection holds just this address
                                // afterwards.
                                if (OwnerType == "Single")
                                {
                                    UserCollection.Clear();
                                    foreach (ListviewCol item in FptNH.ItemsSource)
                                    {
                                        if (row != item)
                                            item.MBItem = false;
                                    }
                                    // Add cannot meet a duplicate key here because the collection
                                    // was cleared just above.
                                    UserCollection.Add(row.MBEmailAddress, new string[] { row.MBName, row.MBDistingName, row.MBAlias, row.MBIdentity });
                                    FptNH.Items.Refresh();
                                    ZGlIo.Visibility = Visibility.Visible;
                                    ZGlIo.Content = $"{UserCollection.Count} user(s) selected.";
                                    ff2ZC.IsEnabled = UserCollection.Count > 0;
                                }
                                else
                                {

                                    // ContainsKey guards Add, which would throw on an address that
                                    // is already selected.
                                    if (!UserCollection.ContainsKey(row.MBEmailAddress))
                                        UserCollection.Add(row.MBEmailAddress, new string[] { row.MBName, row.MBDistingName, row.MBAlias, row.MBIdentity });

                                    if (!row.MBItem)//when converting mailbox make sure to add it only once
                                    {
                                        row.MBItem = true;
                                    }

                                    FptNH.Items.Refresh();
                                    ZGlIo.Visibility = Visibility.Visible;
                                    ZGlIo.Content = $"{UserCollection.Count} user(s) selected.";
                                    ff2ZC.IsEnabled = UserCollection.Count > 0;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Shown for any of the five refused types, not only shared mailboxes,
                        // whenever OwnerType is "Multiple" or "LoadMailbox".
                        System.Windows.MessageBox.Show(this, "Please contact administrator, this process only apply on shared mailbox.", "AD Enterprise");
                    }
                }
                else
                {
                    // Only "user mailbox" and "room mailbox" rows, compared ignoring case, toggle
                    // here; the row's current MBItem decides whether this click selects or
                    // deselects.
                    if (row.MBType.ToLower() == "user mailbox" || row.MBType.ToLower() == "room mailbox")
                    {
                        if (!row.MBItem)
                        {
                            switch (OwnerType)
                            {
                                // Single: all other rows are unticked and the collection ends up
                                // holding only this address.
                                case "Single":
                                    UserCollection.Clear();
                                    foreach (ListviewCol item in FptNH.ItemsSource)
                                    {
                                        if (row != item)
                                            item.MBItem = false;
                                    }
                                    row.MBItem = true;
                                    // The collection was cleared just above, so this Add cannot
                                    // hit a duplicate key.
                                    UserCollection.Add(row.MBEmailAddress, new string[] { row.MBName, row.MBDistingName, row.MBAlias, row.MBIdentity });
                                    break;

                                // The row is known to be unticked in this branch, so the toggle
                                // below always ticks it.
                                case "Multiple":
                                    if (!UserCollection.ContainsKey(row.MBEmailAddress))
                                        UserCollection.Add(row.MBEmailAddress, new string[] { row.MBName, row.MBDistingName, row.MBAlias, row.MBIdentity });
                                    row.MBItem = !row.MBItem;
                                    break;

                                case "LoadMailbox":
                                    // The path is relative to the process working directory and
                                    // ends with GlobalTenantUrl; both the folder and a Blank.accdb
                                    // file inside it must exist before a mailbox can be loaded.
                                    var path = "catalogueData\\MBCheck\\" + GlobalTenantUrl;
                                    if (Directory.Exists(path))
                                    {
                                        if (File.Exists(Path.Combine(path, "Blank.accdb")))
                                        {
                                            row.MBItem = !row.MBItem;
                                            // A new address becomes the only entry, every other
                                            // row is unticked and Close is called without setting
                                            // DialogResult. If the address was already a key, the
                                            // selection is emptied instead.
                                            if (!UserCollection.ContainsKey(row.MBEmailAddress))
                                            {
                                                UserCollection.Clear(); //Only 1 at a time
                                                foreach (ListviewCol item in FptNH.ItemsSource)
                                                {
                                                    if (row != item)
                                                        item.MBItem = false;
                                                }
                                                UserCollection.Add(row.MBEmailAddress, new string[] { row.MBName, row.MBDistingName, row.MBAlias, row.MBIdentity });
                                                this.Close();
                                            }
                                            else
                                            {
                                                UserCollection.Clear();
                                            }
                                        }
                                        else
                                        {
                                            System.Windows.MessageBox.Show("Please run MB Check to load mailbox.", "", MessageBoxButton.OK, MessageBoxImage.Hand);
                                            // break leaves only the switch, so the refresh and
                                            // label update after it still run.
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        System.Windows.MessageBox.Show("Please run MB Check to load mailbox.", "", MessageBoxButton.OK, MessageBoxImage.Hand);
                                        break;
                                    }

                                    break;
                            }
                        }
                        else
                        {
                            // Deselect path: the row was ticked, so the toggle unticks it. Single
                            // empties the whole collection, Multiple removes only this address,
                            // and LoadMailbox empties the collection only when this address is in
                            // it.
                            row.MBItem = !row.MBItem;
                            switch (OwnerType)
                            {
                                case "Single":
                                    UserCollection.Clear();
                                    break;

                                case "Multiple":
                                    if (UserCollection.ContainsKey(row.MBEmailAddress))
                                        UserCollection.Remove(row.MBEmailAddress);
                                    break;

                                case "LoadMailbox":
                                    if (UserCollection.ContainsKey(row.MBEmailAddress))
                                        UserCollection.Clear(); //Only 1 at a time
                                    break;
                            }
                        }

                        // Items.Refresh is needed because ListviewCol raises no change
                        // notifications, so edits to MBItem would not redraw the check boxes
                        // otherwise.
                        FptNH.Items.Refresh();
                        ZGlIo.Visibility = Visibility.Visible;
                        ZGlIo.Content = $"{UserCollection.Count} user(s) selected.";
                        ff2ZC.IsEnabled = UserCollection.Count > 0;
                    }
                }

            }
            catch (Exception ex)
            {
                Log(exLogMsg(ex.Message, ex.StackTrace, "FptNH_MouseDown", null));
            }
        }

        /// <summary>
        /// Builds the rows from the DataRows of sourceRows by column name, skipping any address
        /// already seen. Rows whose address is in ExistingUsers, ignoring case, start ticked and
        /// are added to UserCollection. The list is bound sorted by address, then NmbxF's state and
        /// the count label are set. An exception before binding is logged and leaves FptNH as it
        /// was.
        /// </summary>
        public void AddListViewAD()
        {
            try
            {
                List<string> UserCol = new List<string>();
                // Lower-cased once so each Contains below is a case-insensitive match; a null
                // ExistingUsers becomes an empty list.
                List<string> Users = new List<string>(ExistingUsers ?? new string[0]).ConvertAll(d => d.ToLower());
                List<ListviewCol> Listviewcollection = new List<ListviewCol>();
                int ObjCount = 0;

                foreach (DataRow drow in sourceRows.Rows)
                {

                    string lstName, lstAlias, lstIdentity, lstAccountType, lstEmailAddr, lstDistName;
                    bool lstItem;
                    string lstColor;

                    // The Identity column fills name, address and identity alike, so these three
                    // fields are equal on every row built here.
                    lstName = drow["Identity"].ToString();
                    lstEmailAddr = drow["Identity"].ToString();
                    lstDistName = drow["DistinguishedName"].ToString();
                    lstItem = false;
                    lstAlias = drow["Alias"].ToString();
                    lstIdentity = drow["Identity"].ToString();
                    lstAccountType = drow["RecipientTypeDetails"].ToString();
                    lstColor = "No";

                    if (!UserCol.Contains(lstEmailAddr))
                    {
                        UserCol.Add(lstEmailAddr);
                        if (Users.Contains(lstEmailAddr.ToLower()))
                        {
                            ListviewCol add = new ListviewCol
                            {
                                Tag = lstEmailAddr,
                                MBItem = true,
                                MBName = lstName,
                                MBEmailAddress = lstEmailAddr,
                                MBDistingName = lstDistName,
                                MBAlias = lstAlias,
                                MBIdentity = lstIdentity,
                                MBType = lstAccountType,
                                MBColor = lstColor
                            };
                            Listviewcollection.Add(add);
                            // Add throws if the address is already a key, for example from an
                            // earlier load into the same window; the catch then logs it and the
                            // list is not rebound.
                            UserCollection.Add(lstEmailAddr, new string[] { lstName, lstDistName, lstAlias, lstIdentity });
                            ObjCount++;
                        }
                        else
                        {
                            ListviewCol add = new ListviewCol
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
                            Listviewcollection.Add(add);
                        }
                    }
                    else
                    {
                        continue;
                    }
                }
                FptNH.ItemsSource = Listviewcollection.OrderBy(c => c.MBEmailAddress);

                // Compares against every source row, duplicates included. Example: three rows
                // where two share an address, with both addresses in ExistingUsers, give two
                // selected entries against three rows, so NmbxF is left unchecked.
                if (sourceRows.Rows.Count == UserCollection.Count)
                {
                    // wg is detached while IsChecked is set from code so it does not run and
                    // rewrite every row into UserCollection; it is attached again straight after.
                    NmbxF.Checked -= wg;
                    NmbxF.IsChecked = true;
                    NmbxF.Checked += wg;
                }
                else
                {
                    // Same pattern for unchecking: left attached, ryJ3Z would replace
                    // UserCollection with an empty dictionary and drop the entries just added.
                    NmbxF.Unchecked -= ryJ3Z;
                    NmbxF.IsChecked = false;
                    NmbxF.Unchecked += ryJ3Z;
                }

                {
                    // The label and ff2ZC are updated only when something is selected; with
                    // nothing selected they keep their earlier state.
                    if (UserCollection.Count > 0)
                    {
                        ZGlIo.Visibility = Visibility.Visible;
                        ZGlIo.Content = $"{UserCollection.Count} user(s) selected.";
                        ff2ZC.IsEnabled = UserCollection.Count > 0;
                    }
                }
            }
            catch (Exception ex)
            {
                Log(exLogMsg(ex.Message, ex.StackTrace, "AddListViewAD", null));
            }
        }

        /// <summary>
        /// Takes two comma-separated address lists. Entries of unconvertedmb are removed from
        /// UserCollection by exact key. Rows whose address matches an entry of convertedmb,
        /// ignoring case, are relabelled "Room Mailbox", appended to RoomMailboxes and selected.
        /// Every other row ends up ticked only if its address is still a key of UserCollection.
        /// </summary>
        public void UpdateCollectionMailbox(string unconvertedmb, string convertedmb)
        {
            try
            {
                string[] mbusers, mbrooms;

                mbusers = unconvertedmb.Split(',');
                mbrooms = convertedmb.Split(',');


                foreach (var mb in mbusers)
                {
                    // Removal uses the exact key, so an address listed here with different case
                    // from the stored key stays selected.
                    if (!string.IsNullOrEmpty(mb))
                        if (UserCollection.ContainsKey(mb))
                            UserCollection.Remove(mb);
                }

                foreach (var listItem in FptNH.Items)
                {
                    var lstItem = (ListviewCol)listItem;
                    // Every row is unticked first and re-ticked below from convertedmb or
                    // UserCollection, so the check boxes mirror the collection after the call.
                    lstItem.MBItem = false;

                    foreach (var mb in mbrooms)
                    {
                        if (!string.IsNullOrEmpty(mb))
                        {
                            if (lstItem.MBEmailAddress.ToLower() == mb.ToLower())
                            {
                                lstItem.MBType = "Room Mailbox";
                                // Concat builds a new array on each match; a null RoomMailboxes
                                // throws here, and the catch logs the exception message together
                                // with convertedmb.
                                RoomMailboxes = RoomMailboxes.Concat(new[] { lstItem.MBEmailAddress }).ToArray();
                                if (!UserCollection.ContainsKey(lstItem.MBEmailAddress))
                                    UserCollection.Add(lstItem.MBEmailAddress, new string[] { lstItem.MBName, lstItem.MBDistingName, lstItem.MBAlias, lstItem.MBIdentity });
                                lstItem.MBItem = true;
                                break;
                            }
                        }
                    }
                    // Tested after the inner loop so rows selected before this call, and not
                    // removed through unconvertedmb, get their tick back.
                    if (UserCollection.ContainsKey(lstItem.MBEmailAddress))
                        lstItem.MBItem = true;
                }
                FptNH.Items.Refresh();
                ZGlIo.Visibility = Visibility.Visible;
                ZGlIo.Content = $"{UserCollection.Count} user(s) selected.";
                ff2ZC.IsEnabled = UserCollection.Count > 0;
            }
            catch (Exception ex)
            {
                Log(exLogMsg($@"{ex.Message} { convertedmb}", ex.StackTrace, "UpdateCollectionMailbox", null));
            }
        }

        //Search dynamic
        public void SearchValues(List<SearchAttributeMapping> searchAtt, List<SearchAttributeMapping> searchAttExclude)
        {
            // Filters MailboxCollection with the include criteria in searchAtt and the exclude
            // criteria in searchAttExclude, removing every entry that fails, then binds the
            // surviving rows to FptNH sorted by address. searchAtt is changed in place: a fixed
            // Object ID criterion is appended, and derived address criteria are added for address
            // values without '@'. No catch is present, so any exception reaches the caller.
            List<string> UserCol = new List<string>();
            List<string> Users = new List<string>(ExistingUsers ?? new string[0]).ConvertAll(d => d.ToLower());
            List<ListviewCol> Listviewcollection = new List<ListviewCol>();

            //set default user value
            SearchAttributeMapping tempSearchAtt = new SearchAttributeMapping();
            // A fixed criterion with the tag "Object ID"; it goes through the same slot [2] and
            // [3] branch as an Object ID criterion chosen by the user.
            tempSearchAtt.value = "6540428D-1BC0-4CBB-9796-4D6AE2548B75";
            tempSearchAtt.SearchDropdown = new ComboBoxItem();
            tempSearchAtt.SearchDropdown.Tag = "Object ID";
            searchAtt.Add(tempSearchAtt);

            //check for domain userprincipalname. incase domain is change
            SearchAttributeMapping tempSearchAttDomain = new SearchAttributeMapping();
            string value = "";
            // Address criteria with no '@' get a derived, lower-cased address built from the
            // value, "-temp@" and Value[4] of the first MailboxCollection entry. When such a
            // criterion exists and MailboxCollection is empty, ElementAt(0) throws.
            if (searchAtt.Count() > 0)
            {
                // Iterating a ToList() copy lets the loop add to and remove from searchAtt without
                // breaking its enumerator.
                foreach (SearchAttributeMapping att in searchAtt.ToList())
                {
                    ComboBoxItem TagDropdown = att.SearchDropdown;
                    string currTag = (string)TagDropdown.Tag;
                    switch (currTag)
                    {
                        case "Emailaddress":
                            if (!att.value.Contains("@"))
                            {
                                value = $@"{att.value}-temp@{MailboxCollection.ElementAt(0).Value[4]}".ToLower();
                                tempSearchAttDomain.value = $@"{value}";
                                tempSearchAttDomain.SearchDropdown = att.SearchDropdown;
                                searchAtt.Add(tempSearchAttDomain);
                            }
                            break;
                        case "PrimaryAddress":
                            if (!att.value.Contains("@"))
                            {
                                value = $@"{att.value}-temp@{MailboxCollection.ElementAt(0).Value[4]}".ToLower();
                                tempSearchAttDomain.value = $@"{value}";
                                tempSearchAttDomain.SearchDropdown = att.SearchDropdown;
                                searchAtt.Add(tempSearchAttDomain);
                            }
                            break;
                        case "All E-Mail Addresses":
                            if (!att.value.Contains("@"))
                            {
                                // Removing from the live list is allowed because the loop runs
                                // over a copy; the derived criterion added below then stands in
                                // for the original one.
                                searchAtt.Remove(att);
                                value = $@"{att.value}-temp@{MailboxCollection.ElementAt(0).Value[4]}".ToLower();
                                tempSearchAttDomain.value = $@"{value}";
                                tempSearchAttDomain.SearchDropdown = att.SearchDropdown;
                                searchAtt.Add(tempSearchAttDomain);
                            }
                            break;
                    }
                }
            }

            // An index loop is used because failing entries are removed from MailboxCollection
            // inside it; i is stepped back after each removal.
            for (int i = 0; i < MailboxCollection.Count(); i++)
            {
                var emailAddr = MailboxCollection.ElementAt(i).Key;
                // Listviewcollection is started only before the first row is built. UserCol
                // persists, so each address is added to the list at most once across all passes.
                if (UserCol.Count == 0)
                    Listviewcollection = new List<ListviewCol>();
                foreach (var obj in MailboxCollection)
                {
                    string lstName, lstAlias, lstIdentity, lstAccountType, lstEmailAddr, lstDistName;
                    string lstColor;

                    lstName = obj.Value[0];
                    lstEmailAddr = obj.Key;
                    lstDistName = obj.Value[1];
                    lstAlias = obj.Value[2];
                    lstIdentity = obj.Value[3];
                    // The type is fixed, so rows built by a search are always "User Mailbox"
                    // whatever Value[6] holds, and FptNH_MouseDown treats them as selectable.
                    lstAccountType = "User Mailbox";
                    lstColor = "No";

                    if (!UserCol.Contains(lstEmailAddr))
                    {
                        UserCol.Add(lstEmailAddr);
                        // Users holds lower-cased ExistingUsers, so the tick test ignores case;
                        // UserCollection.Add throws on an address that is already selected, and
                        // nothing here catches it.
                        if (Users.Contains(lstEmailAddr.ToLower()))
                        {
                            ListviewCol add = new ListviewCol
                            {
                                Tag = lstEmailAddr,
                                MBItem = true,
                                MBName = lstName,
                                MBEmailAddress = lstEmailAddr,
                                MBDistingName = lstDistName,
                                MBAlias = lstAlias,
                                MBIdentity = lstIdentity,
                                MBType = lstAccountType,
                                MBColor = lstColor
                            };
                            Listviewcollection.Add(add);
                            UserCollection.Add(lstEmailAddr, new string[] { lstName, lstDistName, lstAlias, lstIdentity });
                        }
                        else
                        {
                            ListviewCol add = new ListviewCol
                            {
                                Tag = lstEmailAddr,
                                MBItem = false,
                                MBName = lstName,
                                MBEmailAddress = lstEmailAddr,
                                MBDistingName = lstDistName,
                                MBAlias = lstAlias,
                                MBIdentity = lstIdentity,
                                MBType = lstAccountType,
                                MBColor = lstColor
                            };
                            Listviewcollection.Add(add);
                        }
                    }
                    else
                    {
                        continue;
                    }
                }

                var key = MailboxCollection.ElementAt(i).Key;
                var val = MailboxCollection.ElementAt(i).Value;

                // Holds the verdict for the current entry: the include loop stops at the first
                // failed criterion, and the exclude loop below can only set the flag, never clear
                // it.
                bool boolexclude = false;

                if (searchAtt.Count() > 0)
                {
                    foreach (SearchAttributeMapping att in searchAtt)
                    {
                        ComboBoxItem TagDropdown = att.SearchDropdown;
                        string currTag = (string)TagDropdown.Tag;
                        string inpValue = att.value;

                        switch (currTag)
                        {
                            //Case (Tag) generated from searach dropdown
                            case "DisplayName":
                                // A '%' or '*' anywhere in the value selects the wildcard test;
                                // otherwise op "NOT" excludes an exact case-insensitive match and
                                // any other op excludes a mismatch. A null or empty field always
                                // fails the positive tests but never trips "NOT".
                                if (inpValue.Contains("%") || inpValue.Contains("*"))
                                {
                                    if (val[0] == null || val[0] == "" || !DynamicContainsArray(val[0], inpValue))
                                        boolexclude = true;
                                }
                                else
                                {
                                    switch (att.op)
                                    {
                                        case "NOT":
                                            if (val[0] != null && val[0] != "" && val[0].ToLower() == inpValue.ToLower())
                                                boolexclude = true;
                                            break;
                                        default:
                                            if (val[0] == null || val[0] == "" || val[0].ToLower() != inpValue.ToLower())
                                                boolexclude = true;
                                            break;
                                    }
                                }
                                break;

                            // Object ID, Alias and User logon name all test slots [2] and [3].
                            // With a wildcard both slots must match; for an exact test one equal
                            // slot is enough, and "NOT" excludes when either slot equals the
                            // value. Example: value "ann" with val[2] "ann" and val[3] "id1"
                            // passes the exact test but fails "ann*", because "id1" does not start
                            // with "ann".
                            case "Object ID":
                            case "Alias":
                            case "User logon name":
                                if (inpValue.Contains("%") || inpValue.Contains("*"))
                                {
                                    if (val[2] == null || val[2] == "" || !DynamicContainsArray(val[2], inpValue))
                                        boolexclude = true;
                                    if (val[3] == null || val[3] == "" || !DynamicContainsArray(val[3], inpValue))
                                        boolexclude = true;
                                }
                                else
                                {
                                    switch (att.op)
                                    {
                                        case "NOT":
                                            if (val[2] != null && val[2] != "" && val[2].ToLower() == inpValue.ToLower())
                                                boolexclude = true;
                                            if (val[3] != null && val[3] != "" && val[3].ToLower() == inpValue.ToLower())
                                                boolexclude = true;
                                            break;
                                        default:
                                            if ((val[2] == null || val[2] == "" || val[2].ToLower() != inpValue.ToLower()) && (val[3] == null || val[3] == "" || val[3].ToLower() != inpValue.ToLower()))
                                                boolexclude = true;
                                            break;
                                    }
                                }
                                break;

                            case "Emailaddress":
                                if (inpValue.Contains("%") || inpValue.Contains("*"))
                                {
                                    // A wildcard address test only consults the key at this point;
                                    // slot [3] gets its chance in the block below.
                                    if (key == null || key == "" || !DynamicContainsArray(key, inpValue))
                                        boolexclude = true;
                                }
                                else
                                {
                                    switch (att.op)
                                    {
                                        case "NOT":
                                            if (key != null && key != "" && key.ToLower() == inpValue.ToLower())
                                                boolexclude = true;
                                            break;
                                        default:
                                            if (key == null || key == "" || key.ToLower() != inpValue.ToLower())
                                                boolexclude = true;
                                            break;
                                    }
                                }

                                // Only when the key fails is Value[3] tried as a second chance.
                                // The flag is reset first, except for an exact "NOT" test, so a
                                // match here can clear it.
                                if (boolexclude == true)
                                {
                                    boolexclude = att.op == "NOT" && !(inpValue.Contains("%") || inpValue.Contains("*"));
                                    if (inpValue.Contains("%") || inpValue.Contains("*"))
                                    {
                                        if (val[3] == null || val[3] == "" || !DynamicContainsArray(val[3], inpValue))
                                            boolexclude = true;
                                    }
                                    else
                                    {
                                        switch (att.op)
                                        {
                                            case "NOT":
                                                if (val[3] != null && val[3] != "" && val[3].ToLower() == inpValue.ToLower())
                                                    boolexclude = true;
                                                break;
                                            default:
                                                if (val[3] == null || val[3] == "" || val[3].ToLower() != inpValue.ToLower())
                                                    boolexclude = true;
                                                break;
                                        }
                                    }
                                }
                                break;

                            // PrimaryAddress and All E-Mail Addresses compare slot [3] exactly,
                            // with case, and have no wildcard or "NOT" handling.
                            case "PrimaryAddress":
                                if (val[3] == null || val[3] == "" || val[3] != inpValue)
                                    boolexclude = true;
                                break;

                            case "All E-Mail Addresses":
                                if (val[3] == null || val[3] == "" || val[3] != inpValue)
                                    boolexclude = true;
                                break;

                            // Company, Department, Office, StreetAddress and Title each test slot
                            // [0], the same slot as DisplayName.
                            case "Company":
                                if (inpValue.Contains("%") || inpValue.Contains("*"))
                                {
                                    if (val[0] == null || val[0] == "" || !DynamicContainsArray(val[0], inpValue))
                                        boolexclude = true;
                                }
                                else
                                {
                                    switch (att.op)
                                    {
                                        case "NOT":
                                            if (val[0] != null && val[0] != "" && val[0].ToLower() == inpValue.ToLower())
                                                boolexclude = true;
                                            break;
                                        default:
                                            if (val[0] == null || val[0] == "" || val[0].ToLower() != inpValue.ToLower())
                                                boolexclude = true;
                                            break;
                                    }
                                }
                                break;

                            case "Department":
                                if (inpValue.Contains("%") || inpValue.Contains("*"))
                                {
                                    if (val[0] == null || val[0] == "" || !DynamicContainsArray(val[0], inpValue))
                                        boolexclude = true;
                                }
                                else
                                {
                                    switch (att.op)
                                    {
                                        case "NOT":
                                            if (val[0] != null && val[0] != "" && val[0].ToLower() == inpValue.ToLower())
                                                boolexclude = true;
                                            break;
                                        default:
                                            if (val[0] == null || val[0] == "" || val[0].ToLower() != inpValue.ToLower())
                                                boolexclude = true;
                                            break;
                                    }
                                }
                                break;

                            case "Office":
                                if (inpValue.Contains("%") || inpValue.Contains("*"))
                                {
                                    if (val[0] == null || val[0] == "" || !DynamicContainsArray(val[0], inpValue))
                                        boolexclude = true;
                                }
                                else
                                {
                                    switch (att.op)
                                    {
                                        case "NOT":
                                            if (val[0] != null && val[0] != "" && val[0].ToLower() == inpValue.ToLower())
                                                boolexclude = true;
                                            break;
                                        default:
                                            if (val[0] == null || val[0] == "" || val[0].ToLower() != inpValue.ToLower())
                                                boolexclude = true;
                                            break;
                                    }
                                }
                                break;

                            case "StreetAddress":
                                if (inpValue.Contains("%") || inpValue.Contains("*"))
                                {
                                    if (val[0] == null || val[0] == "" || !DynamicContainsArray(val[0], inpValue))
                                        boolexclude = true;
                                }
                                else
                                {
                                    switch (att.op)
                                    {
                                        case "NOT":
                                            if (val[0] != null && val[0] != "" && val[0].ToLower() == inpValue.ToLower())
                                                boolexclude = true;
                                            break;
                                        default:
                                            if (val[0] == null || val[0] == "" || val[0].ToLower() != inpValue.ToLower())
                                                boolexclude = true;
                                            break;
                                    }
                                }
                                break;

                            case "Title":
                                if (inpValue.Contains("%") || inpValue.Contains("*"))
                                {
                                    if (val[0] == null || val[0] == "" || !DynamicContainsArray(val[0], inpValue))
                                        boolexclude = true;
                                }
                                else
                                {
                                    switch (att.op)
                                    {
                                        case "NOT":
                                            if (val[0] != null && val[0] != "" && val[0].ToLower() == inpValue.ToLower())
                                                boolexclude = true;
                                            break;
                                        default:
                                            if (val[0] == null || val[0] == "" || val[0].ToLower() != inpValue.ToLower())
                                                boolexclude = true;
                                            break;
                                    }
                                }
                                break;
                        }

                        // The first failing include criterion ends this loop, so the criteria
                        // after it are not evaluated for this entry.
                        if (boolexclude == true)
                            break;

                    }
                }

                // Exclude criteria mirror the include tests: a wildcard match or an exact match
                // removes the entry, and under "NOT" an exact mismatch removes it. Null or empty
                // fields never trigger an exclusion. These run even when an include criterion
                // already failed.
                if (searchAttExclude.Count() > 0)
                {
                    foreach (SearchAttributeMapping att in searchAttExclude)
                    {
                        ComboBoxItem TagDropdown = att.SearchDropdown;
                        string currTag = (string)TagDropdown.Tag;
                        string inpValue = att.value;

                        switch (currTag)
                        {
                            //Case (Tag) generated from searach dropdown
                            case "DisplayName":
                                if (inpValue.Contains("%") || inpValue.Contains("*"))
                                {
                                    // Negated form of the include test: the entry goes when its
                                    // non-empty field matches the pattern.
                                    if (!(val[0] == null || val[0] == "") && DynamicContainsArray(val[0], inpValue))
                                        boolexclude = true;
                                }
                                else
                                {
                                    switch (att.op)
                                    {
                                        case "NOT":
                                            if (val[0] != null && val[0] != "" && val[0].ToLower() != inpValue.ToLower())
                                                boolexclude = true;
                                            break;
                                        default:
                                            if (val[0] != null && val[0] != "" && val[0].ToLower() == inpValue.ToLower())
                                                boolexclude = true;
                                            break;
                                    }
                                }
                                break;

                            // For this group either slot [2] or slot [3] matching is enough to
                            // exclude, and under "NOT" either slot differing excludes.
                            case "Alias":
                            case "Object ID":
                            case "User logon name":
                                if (inpValue.Contains("%") || inpValue.Contains("*"))
                                {
                                    if (!(val[2] == null || val[2] == "") && DynamicContainsArray(val[2], inpValue))
                                        boolexclude = true;
                                    if (!(val[3] == null || val[3] == "") && DynamicContainsArray(val[3], inpValue))
                                        boolexclude = true;
                                }
                                else
                                {
                                    switch (att.op)
                                    {
                                        case "NOT":
                                            if (val[2] != null && val[2] != "" && val[2].ToLower() != inpValue.ToLower())
                                                boolexclude = true;
                                            if (val[3] != null && val[3] != "" && val[3].ToLower() != inpValue.ToLower())
                                                boolexclude = true;
                                            break;
                                        default:
                                            if ((val[2] != null && val[2] != "" && val[2].ToLower() == inpValue.ToLower()) || (val[3] != null && val[3] != "" && val[3].ToLower() == inpValue.ToLower()))
                                                boolexclude = true;
                                            break;
                                    }
                                }
                                break;

                            // All three address tags test the key here and then, only if nothing
                            // has excluded the entry yet, slot [3] with the same rules.
                            case "Emailaddress":
                            case "PrimaryAddress":
                            case "All E-Mail Addresses":
                                if (inpValue.Contains("%") || inpValue.Contains("*"))
                                {
                                    if (!(key == null || key == "") && DynamicContainsArray(key, inpValue))
                                        boolexclude = true;
                                }
                                else
                                {
                                    switch (att.op)
                                    {
                                        case "NOT":
                                            if (key != null && key != "" && key.ToLower() != inpValue.ToLower())
                                                boolexclude = true;
                                            break;
                                        default:
                                            if (key != null && key != "" && key.ToLower() == inpValue.ToLower())
                                                boolexclude = true;
                                            break;
                                    }
                                }

                                // The flag at this point reflects every earlier test for this
                                // entry, so a key match or any earlier exclusion skips the slot
                                // [3] test.
                                if (boolexclude == false)
                                {
                                    if (inpValue.Contains("%") || inpValue.Contains("*"))
                                    {
                                        if (!(val[3] == null || val[3] == "") && DynamicContainsArray(val[3], inpValue))
                                            boolexclude = true;
                                    }
                                    else
                                    {
                                        switch (att.op)
                                        {
                                            case "NOT":
                                                if (val[3] != null && val[3] != "" && val[3].ToLower() != inpValue.ToLower())
                                                    boolexclude = true;
                                                break;
                                            default:
                                                if (val[3] != null && val[3] != "" && val[3].ToLower() == inpValue.ToLower())
                                                    boolexclude = true;
                                                break;
                                        }

                                    }
                                }
                                break;

                            case "Company":
                                if (inpValue.Contains("%") || inpValue.Contains("*"))
                                {
                                    if (!(val[0] == null || val[0] == "") && DynamicContainsArray(val[0], inpValue))
                                        boolexclude = true;
                                }
                                else
                                {
                                    switch (att.op)
                                    {
                                        case "NOT":
                                            if (val[0] != null && val[0] != "" && val[0].ToLower() != inpValue.ToLower())
                                                boolexclude = true;
                                            break;
                                        default:
                                            if (val[0] != null && val[0] != "" && val[0].ToLower() == inpValue.ToLower())
                                                boolexclude = true;
                                            break;
                                    }
                                }
                                break;

                            case "Department":
                                if (inpValue.Contains("%") || inpValue.Contains("*"))
                                {
                                    if (!(val[0] == null || val[0] == "") && DynamicContainsArray(val[0], inpValue))
                                        boolexclude = true;
                                }
                                else
                                {
                                    switch (att.op)
                                    {
                                        case "NOT":
                                            if (val[0] != null && val[0] != "" && val[0].ToLower() != inpValue.ToLower())
                                                boolexclude = true;
                                            break;
                                        default:
                                            if (val[0] != null && val[0] != "" && val[0].ToLower() == inpValue.ToLower())
                                                boolexclude = true;
                                            break;
                                    }
                                }
                                break;

                            case "Office":
                                if (inpValue.Contains("%") || inpValue.Contains("*"))
                                {
                                    if (!(val[0] == null || val[0] == "") && DynamicContainsArray(val[0], inpValue))
                                        boolexclude = true;
                                }
                                else
                                {
                                    switch (att.op)
                                    {
                                        case "NOT":
                                            if (val[0] != null && val[0] != "" && val[0].ToLower() != inpValue.ToLower())
                                                boolexclude = true;
                                            break;
                                        default:
                                            if (val[0] != null && val[0] != "" && val[0].ToLower() == inpValue.ToLower())
                                                boolexclude = true;
                                            break;
                                    }
                                }
                                break;

                            case "StreetAddress":
                                if (inpValue.Contains("%") || inpValue.Contains("*"))
                                {
                                    if (!(val[0] == null || val[0] == "") && DynamicContainsArray(val[0], inpValue))
                                        boolexclude = true;
                                }
                                else
                                {
                                    switch (att.op)
                                    {
                                        case "NOT":
                                            if (val[0] != null && val[0] != "" && val[0].ToLower() != inpValue.ToLower())
                                                boolexclude = true;
                                            break;
                                        default:
                                            if (val[0] != null && val[0] != "" && val[0].ToLower() == inpValue.ToLower())
                                                boolexclude = true;
                                            break;
                                    }
                                }
                                break;

                            case "Title":
                                if (inpValue.Contains("%") || inpValue.Contains("*"))
                                {
                                    if (!(val[0] == null || val[0] == "") && DynamicContainsArray(val[0], inpValue))
                                        boolexclude = true;
                                }
                                else
                                {
                                    switch (att.op)
                                    {
                                        case "NOT":
                                            if (val[0] != null && val[0] != "" && val[0].ToLower() != inpValue.ToLower())
                                                boolexclude = true;
                                            break;
                                        default:
                                            if (val[0] != null && val[0] != "" && val[0].ToLower() == inpValue.ToLower())
                                                boolexclude = true;
                                            break;
                                    }
                                }
                                break;
                        }
                    }
                }

                // Stepping i back makes the next pass read position i again after the removal. The
                // row already built for this address stays in Listviewcollection and is dropped by
                // the ContainsKey filter at binding.
                if (boolexclude)
                {
                    MailboxCollection.Remove(emailAddr);
                    i--;
                }
            }

            // Only rows whose address survived in MailboxCollection are bound; Listviewcollection
            // itself still holds every row built on the first pass.
            FptNH.ItemsSource = Listviewcollection.Where(c => MailboxCollection.ContainsKey(c.MBEmailAddress)).OrderBy(c => c.MBEmailAddress);
        }

        /// <summary>
        /// Wildcard test used by SearchValues, ignoring case, where '%' and '*' are equivalent. The
        /// pattern must contain a wildcard: LastIndexOf would return -1 and Substring would throw,
        /// so callers only pass values already checked for '%' or '*'. The text must not be null,
        /// which callers also check first. Example: "%ann%" becomes "*ann*", its prefix is "*ann",
        /// and "Joanna" matches because it contains "ann".
        /// </summary>
        public bool DynamicContainsArray(string text, string containsText)
        {
            // Normalising '%' to '*' lets the rest of the method look for a single wildcard
            // character.
            containsText = containsText.Replace("%", "*");

            // Everything before the last wildcard: "ab*cd" gives "ab", and "*ab" gives the empty
            // string, so "*ab" reduces to the ends-with test alone.
            var containstextWithouthlastindex = containsText.Substring(0, containsText.LastIndexOf("*"));
            if (containstextWithouthlastindex == "*")
            {
                containsText = containsText.Substring(1);
                return text.ToLower().Contains(containsText.ToLower());
            }
            else
            {
                // When the pattern does not end with a wildcard, the text must also end with the
                // part after the last wildcard, ignoring case. Example: "*ab" needs the text to
                // end with "ab".
                if (!containsText.EndsWith("*"))
                {
                    if (!text.ToLower().EndsWith(containsText.Substring(containsText.LastIndexOf("*") + 1).ToLower()))
                    {
                        return false;
                    }
                }
                // A prefix without a leading wildcard must start the text, so "ab*" is a
                // starts-with test. Otherwise the leading '*' is dropped: with prefix "*ab" the
                // substring test is then "ab".
                if (!containstextWithouthlastindex.StartsWith("*"))
                    return text.ToLower().StartsWith(containstextWithouthlastindex.ToLower());
                containstextWithouthlastindex = containstextWithouthlastindex.Substring(1);
                return text.ToLower().Contains(containstextWithouthlastindex.ToLower());
            }
        }

        //End Search dynamic


        //Start Search Method
        public void SearchAttributes(List<SearchAttributeMapping> searchAtt)
        {
            // Exact-match filter over MailboxCollection: an entry that fails any criterion in
            // searchAtt is removed from the dictionary. Tags map ExchangeDistinguished to
            // Value[1], Alias to Value[2], Object ID and SamAccountName to Value[3], and
            // EmailAddress and EXOUPN to the key; comparisons are case-sensitive and other tags
            // are ignored. searchAtt is changed in place by two fixed criteria and any derived
            // addresses.
            List<string> UserCol = new List<string>();
            List<ListviewCol> Listviewcollection = new List<ListviewCol>();

            //set default user value
            SearchAttributeMapping tempSearchAtt = new SearchAttributeMapping();
            // A fixed criterion with the tag "EXOUPN", compared against each entry's key like any
            // EXOUPN criterion.
            tempSearchAtt.value = "mService.Accounts.UserAccount.UserId";
            tempSearchAtt.SearchDropdown = new ComboBoxItem();
            tempSearchAtt.SearchDropdown.Tag = "EXOUPN";
            searchAtt.Add(tempSearchAtt);

            //check for domain userprincipalname. incase domain is change
            SearchAttributeMapping tempSearchAttEXOUPN = new SearchAttributeMapping();
            string value = "";
            // Same derived-address step as in SearchValues, but only for the tag "EmailAddress"
            // with a capital A; when such a value lacks '@' and MailboxCollection is empty,
            // ElementAt(0) throws.
            if (searchAtt.Count() > 0)
            {
                foreach (SearchAttributeMapping att in searchAtt.ToList())
                {
                    ComboBoxItem TagDropdown = att.SearchDropdown;
                    string currTag = (string)TagDropdown.Tag;

                    switch (currTag)
                    {
                        case "EmailAddress":
                            if (!att.value.Contains("@"))
                            {
                                value = $@"{att.value}-temp@{MailboxCollection.ElementAt(0).Value[4]}".ToLower();
                                tempSearchAttEXOUPN.value = $@"{value}";
                                tempSearchAttEXOUPN.SearchDropdown = att.SearchDropdown;
                                searchAtt.Add(tempSearchAttEXOUPN);
                            }
                            break;
                    }
                }
            }

            //set default user value
            SearchAttributeMapping temp2SearchAtt = new SearchAttributeMapping();
            temp2SearchAtt.value = "6540428D-1BC0-4CBB-9796-4D6AE2548B75";
            temp2SearchAtt.SearchDropdown = new ComboBoxItem();
            temp2SearchAtt.SearchDropdown.Tag = "Object ID";
            searchAtt.Add(temp2SearchAtt);


            // i is stepped back after each removal so position i is read again on the next pass.
            for (int i = 0; i < MailboxCollection.Count(); i++)
            {
                var emailAddr = MailboxCollection.ElementAt(i).Key;
                // Every criterion is applied to the entry until one fails; a single failed
                // comparison is enough to remove it.
                if (searchAtt.Count() > 0)
                {
                    foreach (SearchAttributeMapping att in searchAtt)
                    {
                        ComboBoxItem TagDropdown = att.SearchDropdown;
                        string currTag = (string)TagDropdown.Tag;
                        string inpValue = att.value;
                        if (!MailboxCollection.ContainsKey(emailAddr))
                            break;

                        switch (currTag)
                        {
                            //Case (Tag) generated from searach dropdown
                            case "ExchangeDistinguished":
                                // A failed criterion removes the entry and steps i back. Later
                                // criteria in the same pass are then skipped for it.
                                if (inpValue != MailboxCollection.ElementAt(i).Value[1])
                                {
                                    MailboxCollection.Remove(emailAddr);
                                    i--;
                                }
                                break;

                            case "Alias":
                                if (inpValue != MailboxCollection.ElementAt(i).Value[2])
                                {
                                    MailboxCollection.Remove(emailAddr);
                                    i--;
                                }
                                break;

                            case "Object ID":
                            case "SamAccountName":
                                if (inpValue != MailboxCollection.ElementAt(i).Value[3])
                                {
                                    MailboxCollection.Remove(emailAddr);
                                    i--;
                                }
                                break;

                            case "EmailAddress":
                                if (inpValue != emailAddr.ToString())
                                {
                                    MailboxCollection.Remove(emailAddr);
                                    i--;
                                }
                                break;

                            case "EXOUPN":
                                if (inpValue != emailAddr.ToString())
                                {
                                    MailboxCollection.Remove(emailAddr);
                                    i--;
                                }
                                break;
                        }
                    }
                }
            }

            FptNH.ItemsSource = Listviewcollection.OrderBy(c => c.MBEmailAddress);

        }

        //End Search Method

        public void AddListView(string dbtbleName, string filename, string msgBox)
        {
            // Builds the rows from sourceRows by column position, all inside one call on the UI
            // thread. Duplicate addresses are skipped, rows in ExistingUsers start ticked and go
            // into UserCollection, and NmbxF's state and the count label are then set without
            // firing their handlers.
            List<string> UserCol = new List<string>();
            List<string> Users;
            List<ListviewCol> Listviewcollection = new List<ListviewCol>();

            int ObjCount = 0;

            // Outside the try, so a null ExistingUsers makes the List constructor throw to the
            // caller rather than being logged.
            Users = new List<string>(ExistingUsers).ConvertAll(d => d.ToLower());
            try
            {
                // The whole loop runs inside one synchronous Invoke; an exception thrown in the
                // delegate is rethrown by Invoke and reaches the catch below.
                Dispatcher.Invoke(() =>
                {
                    foreach (DataRow drow in sourceRows.Rows)
                    {
                        string lstEmailAddr, lstName, lstAlias, lstIdentity, lstAccountType, lstDistName;
                        string lstColor;

                        // Columns are read by position, so sourceRows needs at least six columns
                        // in the order name, address, distinguished name, alias, identity, type;
                        // AddListViewAD reads its columns by name instead.
                        lstName = drow[0].ToString();
                        lstEmailAddr = drow[1].ToString();
                        lstDistName = drow[2].ToString();
                        lstAlias = drow[3].ToString();
                        lstIdentity = drow[4].ToString();
                        lstAccountType = drow[5].ToString();
                        lstColor = "No";

                        if (!UserCol.Contains(lstEmailAddr))
                        {
                            UserCol.Add(lstEmailAddr);
                            if (Users.Contains(lstEmailAddr.ToLower()))
                            {
                                ListviewCol add = new ListviewCol
                                {
                                    Tag = lstEmailAddr,
                                    MBItem = true,
                                    MBName = lstName,
                                    MBEmailAddress = lstEmailAddr,
                                    MBDistingName = lstDistName,
                                    MBAlias = lstAlias,
                                    MBIdentity = lstIdentity,
                                    MBType = lstAccountType,
                                    MBColor = lstColor
                                };
                                Listviewcollection.Add(add);
                                // Add throws on an address already in UserCollection; the
                                // exception ends the loop, is logged, and leaves FptNH unbound for
                                // this call.
                                UserCollection.Add(lstEmailAddr, new string[] { lstName, lstDistName, lstAlias, lstIdentity });
                                ObjCount++;
                            }
                            else
                            {
                                ListviewCol add = new ListviewCol
                                {
                                    Tag = lstEmailAddr,
                                    MBItem = false,
                                    MBName = lstName,
                                    MBEmailAddress = lstEmailAddr,
                                    MBDistingName = lstDistName,
                                    MBAlias = lstAlias,
                                    MBIdentity = lstIdentity,
                                    MBType = lstAccountType,
                                    MBColor = lstColor
                                };
                                Listviewcollection.Add(add);
                            }
                        }
                        else
                        {
                            continue;
                        }
                    }
                    FptNH.ItemsSource = Listviewcollection.OrderBy(c => c.MBEmailAddress);

                    // Same rule as in AddListViewAD: every source row, duplicates counted, must be
                    // selected for NmbxF to show checked, and the matching handler is detached
                    // while the state is set.
                    if (sourceRows.Rows.Count == UserCollection.Count)
                    {
                        NmbxF.Checked -= wg;
                        NmbxF.IsChecked = true;
                        NmbxF.Checked += wg;
                    }
                    else
                    {
                        NmbxF.Unchecked -= ryJ3Z;
                        NmbxF.IsChecked = false;
                        NmbxF.Unchecked += ryJ3Z;
                    }


                    if (UserCollection.Count > 0)
                    {
                        ZGlIo.Visibility = Visibility.Visible;
                        ZGlIo.Content = $"{UserCollection.Count} user(s) selected.";
                        ff2ZC.IsEnabled = UserCollection.Count > 0;
                    }
                });
            }
            catch (Exception ex)
            {
                Log(exLogMsg(ex.Message, ex.StackTrace, "AddListView", null));
            };
        }

        /// <summary>
        /// Cancel handler: the ShowDialog caller receives false, and UserCollection keeps whatever
        /// was ticked.
        /// </summary>
        private void ffx1C_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Checked handler of NmbxF: ticks every row, with no type filter, and writes each into
        /// UserCollection through the indexer, so rows already selected are overwritten rather than
        /// duplicated. AddListView and AddListViewAD detach it while setting IsChecked from code.
        /// </summary>
        private void wg(object sender, RoutedEventArgs e)
        {
            foreach (var item in FptNH.Items)
            {
                ((ListviewCol)item).MBItem = true;
                if (((ListviewCol)item).MBItem)
                    UserCollection[((ListviewCol)item).MBEmailAddress] = new string[] { ((ListviewCol)item).MBName, ((ListviewCol)item).MBDistingName, ((ListviewCol)item).MBAlias, ((ListviewCol)item).MBIdentity };
            }
            ZGlIo.Visibility = Visibility.Visible;
            ZGlIo.Content = $"{UserCollection.Count} user(s) selected.";
            ff2ZC.IsEnabled = UserCollection.Count > 0;
        }

        /// <summary>
        /// Unchecked handler of NmbxF: swaps in a new empty UserCollection instead of clearing the
        /// old one, so code still holding the old dictionary keeps seeing its entries. It unticks
        /// every row and hides the count label; ff2ZC is left as it was.
        /// </summary>
        private void ryJ3Z(object sender, RoutedEventArgs e)
        {
            UserCollection = new Dictionary<string, string[]>();
            foreach (var item in FptNH.Items)
            {
                ((ListviewCol)item).MBItem = false;
            }
            ZGlIo.Visibility = Visibility.Collapsed;
        }

        public void clearLogWindow()
        {
        }

#pragma warning disable CS3008 // Identifier is not CLS-compliant
        /// <summary>
        /// One row of FptNH. Tag and MBEmailAddress hold the same address wherever rows are built
        /// here, MBItem is the tick state, MBType can be rewritten to "Room Mailbox", and MBColor
        /// is "Yes" for rows from ListviewAD_Loaded and "No" otherwise. The properties raise no
        /// change notifications, which is why handlers call FptNH.Items.Refresh after editing
        /// MBItem.
        /// </summary>
        public class ListviewCol
        {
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
#pragma warning restore CS3008 // Identifier is not CLS-compliant
    }
}

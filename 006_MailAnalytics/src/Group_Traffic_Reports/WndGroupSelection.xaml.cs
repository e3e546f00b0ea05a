/*
 * Lets the user pick mail groups and a date range for group traffic reports, then stores both
 * choices in the shared MailSuite.Support.Valuestore. On load or refresh, a BackgroundWorker runs
 * GenerateData off the UI thread. GenerateData opens the report database, ensures the groups table
 * exists and finds the newest session index, then reads that session's cached rows. When nothing
 * is cached, or a refresh was requested, it pages through all groups from Microsoft Graph and
 * writes each one into the table as a new session. The rows fill the list view through Dispatcher
 * calls, and checkbox handlers keep MailboxDetails and Valuestore.userColl in step. OK writes the
 * selection into Valuestore.RecipientCollection and the date text into Valuestore before closing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.ComponentModel;
using Pelvera.Office.Application.Logging;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using Microsoft.Graph;
using System.Windows.Threading;
using System.Globalization;
using ListviewCol = IxneVio.ListviewCol;

namespace Mail_Analytics.Group_Traffic_Reports
{
    public partial class WndGroupSelection : Window
    {
        /// <summary>
        /// Source name passed to every ErrorLog entry written from this window.
        /// </summary>
        string log_window = "Mail_Analytics.Mail_Delivery_WndMailSelection";
        /// <summary>
        /// Set in Window_Loaded from Valuestore.gFennodexEvalType; it is public so callers can read
        /// it.
        /// </summary>
        public bool evalversion = false;


        #region GlobalVariables
        /// <summary>
        /// When true, GenerateData skips the cached rows and reloads groups from Graph. Only
        /// btnRefresh_Click sets it; Window_Loaded leaves it false so the first load can use cached
        /// data.
        /// </summary>
        bool isload = false;
        public string sessionindexcommand = string.Empty;
        /// <summary>
        /// Current selection, one GroupCollection per checked row. OK requires at least one entry,
        /// the checkbox handlers add and remove entries, and the result label counts it.
        /// </summary>
        List<GroupCollection> MailboxDetails = new List<GroupCollection>();
        /// <summary>
        /// Backing list for the list view. BinddingAddedRecordsintoListview rebuilds it from table
        /// rows, and the Select All handlers rebuild it from the displayed items.
        /// </summary>
        public List<ListviewCol> Listviewcollection = new List<ListviewCol>();
        /// <summary>
        /// Name and e-mail pairs for every bound group, filled alongside Listviewcollection on the
        /// UI thread.
        /// </summary>
        public List<MailExport.ADUserDetails> ADUserColl = new List<MailExport.ADUserDetails>();
        public string DateCondition = string.Empty;
        public string DateValue = string.Empty;
        public string SelectedMailbox = string.Empty;
        public string SelectedItemIds = string.Empty;
        public string ConversationIds = string.Empty;

        /// <summary>
        /// Time shown in the "last updated" label. GenerateData sets it to now, and
        /// getLastSessionIndex then replaces it with the newest stored Current Date when the query
        /// succeeds.
        /// </summary>
        DateTime CurrentDateTime = DateTime.Now;
        /// <summary>
        /// Replaced with a new instance on every load and refresh, so handlers are attached only to
        /// the current worker.
        /// </summary>
        BackgroundWorker RefreshWorker = new BackgroundWorker();
        /// <summary>
        /// Tested in GenerateData's finally block to pick which connection to close; when it is
        /// null, the SQLite connection is closed if one exists.
        /// </summary>
        object acsn = null;
        /// <summary>
        /// The three connections are set together through the out parameters of
        /// Common.OpenSQLConnection. Which one is used depends on Valuestore.DBType.
        /// </summary>
        SqlConnection conn;
        OleDbConnection con;
        SQLiteConnection sqcon;
        string username = string.Empty;
        string password = string.Empty;
        /// <summary>
        /// Name of the table that caches groups. It is set to "ListOfTrafficGroups" before each
        /// worker run and is used by every query and insert.
        /// </summary>
        string MailboxTable = string.Empty;
        /// <summary>
        /// Shared between reading the cache and reloading from Graph. GetMailboxesFromDb fills this
        /// instance in place, and a Graph reload replaces it with a new table before binding.
        /// </summary>
        DataTable dt = new DataTable();
        /// <summary>
        /// Passed to CheckAndCreateDBTables as its last argument; CreateTable resets it to empty.
        /// </summary>
        string directorys = string.Empty;
        /// <summary>
        /// Newest Session Index found in the table, or 0 when the query fails or the table is
        /// empty. Cached reads select this session, and new rows are written with this value plus
        /// one.
        /// </summary>
        public int sessionIndex = 0;
        /// <summary>
        /// Public result flag for the caller: true only after OK passes both the selection check
        /// and the date check.
        /// </summary>
        public bool dialogResult = false;
        #endregion

        #region CONSTRUCTOR
        /// <summary>
        /// CONSTRUCTOR
        /// </summary>
        public WndGroupSelection()
        {
            // Builds the XAML-defined controls. Loading starts in Window_Loaded, not here.
            InitializeComponent();
        }
        #endregion


        /// <summary>
        /// This event(Refresh the Load method from Load Mailbox UI.) performs while clicking 'Refresh' button.
        /// </summary>
        /// <param name="sender">represents the Refresh button</param>
        /// <param name="e">instance holds Refresh button property values</param>
        private void btnRefresh_Click(object sender, RoutedEventArgs e) {
            // Makes the next GenerateData run skip the cached session and fetch all groups from
            // Graph again.
            isload = true;
            MailboxTable = "ListOfTrafficGroups";
            try {
                // Clears the current selection, because the list is about to be rebuilt from fresh
                // data. BinddingAddedRecordsintoListview then restores checks for names still in
                // Valuestore.userColl.
                MailboxDetails.Clear();
                // Uses a new worker, so each refresh attaches exactly one DoWork and one
                // RunWorkerCompleted handler.
                RefreshWorker = new System.ComponentModel.BackgroundWorker();
                // Search, list and OK stay disabled until RefreshWorker_RunWorkerCompleted enables
                // them again. Cancel stays usable.
                GridSearch.IsEnabled = false;
                GridDetails.IsEnabled = false;
                btnOK.IsEnabled = false;
                btnCancel.IsEnabled = true;
                RefreshWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(RefreshWorker_DoWork);
                RefreshWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(RefreshWorker_RunWorkerCompleted);
                // Starts GenerateData on a pool thread. The completion handler runs back on the UI
                // thread, because the worker was created here.
                RefreshWorker.RunWorkerAsync();
            } catch (Exception ex) {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(log_window, "btnRefresh_Click", ex.Message);
            }
        }
        /// <summary>
        /// This event performs for search the user with email address.
        /// </summary>
        /// <param name="sender">Search Button</param>
        /// <param name="e">instance holds search user button property values.</param>
        private void btnSearchUser_Click(object sender, RoutedEventArgs e) {
            try {
                // Stays false unless at least one row matches. An empty search box therefore also
                // ends with the "No object found" message.
                var usrfnd = false;
                List<ListviewCol> lstvwlst = new List<ListviewCol>();
                // Matching ignores case: the search text and each field are lowercased, and a
                // substring match is enough.
                string text = txtSearch.Text.Trim();
                // Rebuilds every displayed row instead of filtering, so no row disappears. Matches
                // get MBColor "Yes" and the rest get "No". MBItem is copied, so check states
                // survive the rebuild.
                foreach (ListviewCol item in LstVwListofMailboxesandGroupBoxes.Items) {
                    try {
                        // When the search text is empty, every row is reset to MBColor "No".
                        if (text != "") {
                            // The display name is tested first, then the e-mail address. For
                            // example, the text "sales" marks a group named "Sales Team" as well
                            // as a group whose address contains "sales".
                            if (item.MBName.ToLower().Contains(text.ToLower())) {
                                ListviewCol list = new ListviewCol {
                                    Tag = item.MBIdentity,
                                    MBItem = item.MBItem,
                                    MBName = item.MBName,
                                    MBEmailAddress = item.MBEmailAddress,
                                    MBDistingName = item.MBDistingName,
                                    MBAlias = item.MBAlias,
                                    MBIdentity = item.MBIdentity,
                                    MBType = item.MBType,
                                    MBColor = "Yes"
                                };
                                lstvwlst.Add(list);
                                usrfnd = true;
                            } else if (item.MBEmailAddress.ToLower().Contains(text.ToLower())) {
                                ListviewCol list = new ListviewCol {
                                    Tag = item.MBIdentity,
                                    MBItem = item.MBItem,
                                    MBName = item.MBName,
                                    MBEmailAddress = item.MBEmailAddress,
                                    MBDistingName = item.MBDistingName,
                                    MBAlias = item.MBAlias,
                                    MBIdentity = item.MBIdentity,
                                    MBType = item.MBType,
                                    MBColor = "Yes"
                                };
                                lstvwlst.Add(list);
                                usrfnd = true;
                            } else {
                                // Row matches neither field, so it is kept and its highlight is
                                // cleared.
                                ListviewCol list = new ListviewCol {
                                    Tag = item.MBIdentity,
                                    MBItem = item.MBItem,
                                    MBName = item.MBName,
                                    MBEmailAddress = item.MBEmailAddress,
                                    MBDistingName = item.MBDistingName,
                                    MBAlias = item.MBAlias,
                                    MBIdentity = item.MBIdentity,
                                    MBType = item.MBType,
                                    MBColor = "No"
                                };
                                lstvwlst.Add(list);
                            }
                        } else {
                            ListviewCol list = new ListviewCol {
                                Tag = item.MBIdentity,
                                MBItem = item.MBItem,
                                MBName = item.MBName,
                                MBEmailAddress = item.MBEmailAddress,
                                MBDistingName = item.MBDistingName,
                                MBAlias = item.MBAlias,
                                MBIdentity = item.MBIdentity,
                                MBType = item.MBType,
                                MBColor = "No"
                            };
                            lstvwlst.Add(list);
                        }
                    } catch (Exception ex) {
                        // A failure on one row is logged and that row is left out of the rebuilt
                        // list; the loop goes on with the next row.
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(log_window, "btnSearchUser_Click", ex.Message);
                    }
                }
                // The rebuilt rows are bound sorted by display name, replacing the previous items
                // source.
                LstVwListofMailboxesandGroupBoxes.ItemsSource = lstvwlst.OrderBy(user => user.MBName);
                if (!usrfnd) {
                    MessageBox.Show("No object found", "Find", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            } catch (Exception ex) {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(log_window, "btnSearchUser_Click", ex.Message);
            }
        }
        /// <summary>
        /// This event performs for select and de-select the mailbox/groups/resource with space key.
        /// </summary>
        /// <param name="sender"> Listview Mailbox and groups control</param>
        /// <param name="e">instance holds Listview control property values</param>
        private void LstVwListofMailboxesandGroupBoxes_PreviewKeyDown(object sender, KeyEventArgs e) {
            try {
                // Space toggles the check box of the selected row. Changing IsChecked raises
                // chkGridBox_Checked or chkGridBox_Unchecked, and those update the selection.
                if (e.Key == Key.Space) {
                    // If the key came from a check box itself, the code does nothing, so a check
                    // box can toggle its own state without a second toggle here.
                    if (!(sender is System.Windows.Controls.CheckBox)) {
                        int selectedindex = LstVwListofMailboxesandGroupBoxes.SelectedIndex;
                        // Gets the generated container of the selected row, then searches its
                        // visual tree for the check box named chkGridBox in the row template.
                        ListViewItem myListViewItem = (ListViewItem)(LstVwListofMailboxesandGroupBoxes.ItemContainerGenerator.ContainerFromIndex(selectedindex));
                        CheckBox Mycheckbox = FindVisualChild<CheckBox>(myListViewItem, "chkGridBox");
                        // IsChecked is nullable, so both false and null count as unchecked and
                        // become checked.
                        if (Mycheckbox.IsChecked == true) {
                            Mycheckbox.IsChecked = false;
                        } else {
                            Mycheckbox.IsChecked = true;
                        }
                    }
                }
            } catch (Exception ex) {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(log_window, "LstVwListofMailboxesandGroupBoxes_PreviewKeyDown", ex.Message);
            }
        }
        /// <summary>
        /// Depth-first search of the visual tree. Returns the first descendant of type childItem
        /// whose Name equals name. Each child is tested before its own subtree, and the method
        /// returns null when nothing matches or an error is logged.
        /// </summary>
        public childItem FindVisualChild<childItem>(DependencyObject obj, string name)
        where childItem : DependencyObject {
            try {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++) {
                    DependencyObject child = VisualTreeHelper.GetChild(obj, i);

                    // The cast to FrameworkElement is reached only after the type test passes, and
                    // Name is compared exactly, including case.
                    if (child != null && child is childItem && ((FrameworkElement)child).Name.Equals(name)) {
                        return (childItem)child;
                    }
                    // Recurses into this child's subtree before moving to the next sibling.
                    childItem childOfChild = FindVisualChild<childItem>(child, name);
                    if (childOfChild != null)
                        return childOfChild;
                }
            } catch (Exception ex) {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(log_window, "FindVisualChild", ex.Message);
            }
            return null;
        }
        /// <summary>
        /// this event performs for move the date range from combobox.
        /// </summary>
        /// <param name="sender">date range combobox</param>
        /// <param name="e">instance holds combobox property values</param>
        private void daterangecombo_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            try {
                // The option text is read from the selected ComboBoxItem's Content, so the cases
                // below depend on that text, compared in lower case.
                var selctedtime = (daterangecombo.SelectedItem as System.Windows.Controls.ComboBoxItem);
                var dateNow = DateTime.Today;
                // Midnight today minus one second falls on the previous day. For example, 00:00:00
                // today becomes 23:59:59 yesterday, and .Date gives yesterday's date.
                var yestertdayStart = dateNow.AddSeconds(-1);
                // Both pickers and their labels are shown and locked first. Each case then unlocks
                // or hides only what it needs.
                daterange.Visibility = Visibility.Visible;
                fromdaterange.Visibility = Visibility.Visible;
                todaterange.Visibility = Visibility.Visible;
                toadterange.Visibility = Visibility.Visible;
                daterange.IsEnabled = false;
                todaterange.IsEnabled = false;

                switch (selctedtime.Content.ToString().ToLower()) {
                    case "yesterday":
                        daterange.SelectedDate = yestertdayStart.Date;
                        daterange.IsEnabled = false;
                        todaterange.IsEnabled = false;
                        todaterange.SelectedDate = yestertdayStart.Date;
                        break;
                    case "today":
                        daterange.SelectedDate = dateNow.Date;
                        daterange.IsEnabled = false;
                        todaterange.IsEnabled = false;
                        todaterange.SelectedDate = dateNow.Date;
                        break;
                    case "last 7 days":
                        // Today minus 6 days through today covers seven calendar days, counting
                        // both ends. For example, if today is the 10th, the range is the 4th to
                        // the 10th.
                        daterange.SelectedDate = dateNow.AddDays(-6).Date;
                        daterange.IsEnabled = false;
                        todaterange.IsEnabled = false;
                        todaterange.SelectedDate = dateNow.Date;
                        break;
                    // Single day: only the first picker can be edited, the second picker and its
                    // label are hidden, and the to-date copies the from-date.
                    case "on":
                        daterange.SelectedDate = dateNow.Date;
                        daterange.IsEnabled = true;
                        todaterange.Visibility = Visibility.Collapsed;
                        toadterange.Visibility = Visibility.Collapsed;
                        todaterange.SelectedDate = daterange.SelectedDate;
                        // Limits the calendar's visible range to the last seven days up to now.
                        // This sets only the display range, not a limit on which dates can be
                        // selected.
                        daterange.DisplayDateStart = DateTime.Now.AddDays(-7);
                        daterange.DisplayDateEnd = DateTime.Now;
                        break;
                    // Both pickers can be edited, both start at today, and both calendars show the
                    // last seven days.
                    case "between":
                        daterange.IsEnabled = true;
                        todaterange.IsEnabled = true;
                        fromdaterange.IsEnabled = true;
                        toadterange.IsEnabled = true;
                        daterange.SelectedDate = dateNow.Date;
                        todaterange.SelectedDate = dateNow.Date;
                        daterange.DisplayDateStart = DateTime.Now.AddDays(-7);
                        todaterange.DisplayDateStart = DateTime.Now.AddDays(-7);
                        daterange.DisplayDateEnd = DateTime.Now;
                        todaterange.DisplayDateEnd = DateTime.Now;
                        break;
                }
            } catch (Exception ex) {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(log_window, "daterangecombo_selectionchanged", ex.Message);
            }
        }

        /// <summary>
        /// This event performs button 'OK' click action.
        /// </summary>
        /// <param name="sender"> 'OK' button</param>
        /// <param name="e">instance holds button property values</param>
        private void btnOK_Click(object sender, RoutedEventArgs e) {
            try {
                // A group must be selected first. The date range is checked only after that, and
                // only if groups are selected.
                if (MailboxDetails.Count == 0) {
                    System.Windows.MessageBox.Show("Select atleast one group to proceed", "Group Picker", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                } else {
                    // Recipients are stored before the date is checked. If the date is missing,
                    // the recipients stay saved but the window stays open.
                    SaveSelectedRecipients();
                    // The window closes with dialogResult set to true only when the date check
                    // returns true.
                    if (GetSelectedDateValueRange()) {
                        dialogResult = true;
                        Close();
                    }
                }
            } catch (Exception ex) {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(log_window, "btnOK_Click", ex.Message);
            }
        }
        /// <summary>
        /// This method for save the selected date range value.
        /// </summary>
        /// <returns>false when a required date is missing</returns>
        private bool GetSelectedDateValueRange() {
            // Starts as true, so an option not handled below, or an exception, still lets OK close
            // the window.
            bool res = true;
            try {
                // Clears the attachment size value before the date values are written.
                MailSuite.Support.Valuestore.strAnalyticsAttachmentSize = string.Empty;

                // Uses the combo box's displayed text rather than its selected item, so text set
                // by LoadSelectedData is read the same way.
                var selctedtime = (daterangecombo.Text).Trim();
                MailSuite.Support.Valuestore.strAnalyticsDateRange = selctedtime.ToLower();

                // Each preset recomputes its dates from the clock at the moment OK is pressed.
                // Dates are formatted as MM/dd/yyyy, and ranges are joined with " to ".
                if (selctedtime.ToLower() == "yesterday") {
                    var dt = DateTime.Now;
                    var yestertdayStart = dt.AddDays(-1);
                    MailSuite.Support.Valuestore.strAnalyticsDateValue = string.Format("{0}", yestertdayStart.Date.ToString("MM/dd/yyyy"));
                } else if (selctedtime.ToLower() == "today") {
                    var dt = DateTime.Now;
                    MailSuite.Support.Valuestore.strAnalyticsDateValue = string.Format("{0}", dt.Date.ToString("MM/dd/yyyy"));
                } else if (selctedtime.ToLower() == "last 7 days") {

                    var dateNow = DateTime.Now;
                    // For example, if today is 03/10, this stores "03/04/2024 to 03/10/2024" for
                    // that year: the same seven-day window the picker showed.
                    var lastweekend = dateNow.AddDays(-6);
                    MailSuite.Support.Valuestore.strAnalyticsDateValue = string.Format("{0} to {1}", lastweekend.Date.ToString("MM/dd/yyyy"), DateTime.Now.Date.ToString("MM/dd/yyyy"));
                } else if (selctedtime.ToLower() == "on") {
                    if (daterange.SelectedDate != null) {
                        var selecteddate = daterange.SelectedDate.Value;
                        MailSuite.Support.Valuestore.strAnalyticsDateValue = selecteddate.ToString("MM/dd/yyyy");
                    } else {
                        System.Windows.MessageBox.Show("Select a date range to proceed", "Select Date", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                        res = false;
                    }
                } else if (selctedtime.ToLower() == "between") {
                    if (daterange.SelectedDate != null) {
                        if (todaterange.SelectedDate != null) {
                            var selecteddate = daterange.SelectedDate.Value;
                            var selecteddate1 = todaterange.SelectedDate.Value;
                            MailSuite.Support.Valuestore.strAnalyticsDateValue = string.Format("{0} to {1}", selecteddate.ToString("MM/dd/yyyy"), selecteddate1.ToString("MM/dd/yyyy"));
                        } else {
                            System.Windows.MessageBox.Show("Select a date range to proceed", "Select Date", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                            res = false;
                        }
                    } else {
                        System.Windows.MessageBox.Show("Select a date range to proceed", "Select Date", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                        res = false;
                    }
                }
            } catch (Exception ex) {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(log_window, "GetSelectedDateValueRange()", ex.Message);
            }
            return res;
        }
        /// <summary>
        /// this method for store the selected mailbox/groups/resource from allmailbox listview.
        /// </summary>
        private void SaveSelectedRecipients() {
            try {
                // Starts a new dictionary each time, so recipients from a previous OK are not
                // kept.
                MailSuite.Support.Valuestore.RecipientCollection = new Dictionary<string, string[]>();
                foreach (var itemchecked in MailboxDetails) {
                    // Keys by group Id and skips an Id that is already present, so duplicate
                    // entries in MailboxDetails are stored once and the first one wins.
                    if ((from getitems in ((Dictionary<string, string[]>)MailSuite.Support.Valuestore.RecipientCollection) where getitems.Key == itemchecked.Id select getitems).ToList().Count == 0) {
                        // Each value is an array of three strings in this order: display name,
                        // e-mail address, group type.
                        MailSuite.Support.Valuestore.RecipientCollection.Add(itemchecked.Id, new string[] { itemchecked.DisplayName, itemchecked.EmailAddress, itemchecked.GroupType });
                    }
                }
            } catch (Exception ex) {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(log_window, "SaveSelectedRecipients", ex.Message);
            }
        }
        /// <summary>
        /// Cancel Button
        /// </summary>
        /// <param name="sender">Cancel button</param>
        /// <param name="e">instance holds event property values</param>
        private void btnCancel_Click(object sender, RoutedEventArgs e) {
            // Closes without storing anything, and the caller reads dialogResult as false.
            dialogResult = false;
            this.Close();
        }
        /// <summary>
        /// OnLoad event
        /// </summary>
        /// <param name="sender">Loaded Event (Entire Window)</param>
        /// <param name="e">instance holds event property values</param>
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            try {
                // Picks the first date option. This raises daterangecombo_SelectionChanged, which
                // fills in the pickers before any data arrives.
                daterangecombo.SelectedIndex = 0;
                if (MailSuite.Support.Valuestore.gFennodexEvalType == MailSuite.Support.Valuestore.FENNODEXEvalType.vaEvalVersion) {
                    evalversion = true;
                } else {
                    evalversion = false;
                }

            } catch (Exception ex) {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(log_window, "Window_Loaded", ex.Message);
            }

            // First load: isload is still false, so GenerateData shows the cached session when
            // that session has rows.
            MailboxTable = "ListOfTrafficGroups";
            try {
                RefreshWorker = new System.ComponentModel.BackgroundWorker();
                RefreshWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(RefreshWorker_DoWork);
                RefreshWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(RefreshWorker_RunWorkerCompleted);
                RefreshWorker.RunWorkerAsync();
            } catch (Exception ex) {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(log_window, "Windows_Loaded", ex.Message);
            }
        }

        /// <summary>
        /// for bind complete event after mailbox load UI->BackgroundWorker
        /// </summary>
        /// <param name="sender">BackgroundWorker</param>
        /// <param name="e">EventArgument</param>
        private void RefreshWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e) {
            try {
                // Runs after GenerateData finishes. It shows the count of groups, enables search,
                // list and OK, and switches to the selected-count text when groups are already
                // checked.
                txtResult.Visibility = Visibility.Visible;
                txtResult.Content = LstVwListofMailboxesandGroupBoxes.Items.Count + " group(s) found.";
                GridSearch.IsEnabled = true;
                GridDetails.IsEnabled = true;
                btnOK.IsEnabled = true;
                btnCancel.IsEnabled = true;
                if (MailboxDetails.Count > 0) {
                    // For example, with 3 groups checked out of 40 listed, this shows "3 selected
                    // out of 40".
                    txtResult.Content = string.Format("{0} selected out of {1}", MailboxDetails.Count, LstVwListofMailboxesandGroupBoxes.Items.Count);
                }
            } catch (Exception ex) {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(log_window, "Backgroundworker_Usercollection_RunworkerCompleted", ex.Message);
            }
        }
        /// <summary>
        /// Generate Message through backgroundworker process
        /// </summary>
        /// <param name="sender">BackgroundWorker</param>
        /// <param name="e">EventArgument</param>
        private void RefreshWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e) {
            // Runs on the worker thread. GenerateData therefore makes every UI change through
            // Dispatcher.BeginInvoke.
            GenerateData();
        }
        /// <summary>
        /// Load all groups based on the User
        /// </summary>
        private void GenerateData() {
            try {
                DateTime initialDate = DateTime.Now;
                // Load time used for rows fetched in this run. getLastSessionIndex may replace it
                // with the newest stored date before it is shown.
                this.CurrentDateTime = initialDate;

                // The database is chosen per tenant. Table setup, and with it the session index
                // lookup, runs only when the connection opens.
                string dbName = MailSuite.Support.Common.GetReportDataBaseName(MailSuite.Support.Valuestore.TenantName, "");
                // Fills conn, con and sqcon through out parameters. All later reads and writes use
                // these fields.
                if (MailSuite.Support.Common.OpenSQLConnection(MailSuite.Support.Valuestore.SqlServerName, MailSuite.Support.Valuestore.SqlUserName, MailSuite.Support.Valuestore.SqlPassword, MailSuite.Support.Valuestore.SqlAuthentication, dbName, out conn, out con, out sqcon, MailSuite.Support.Valuestore.DBType, "", MailSuite.Support.Valuestore.accessdblocation)) {
                    CheckAndCreateDBTables(conn, sqcon, con, MailboxTable, MailSuite.Support.Valuestore.DBType, directorys);
                }
                // Must run after CheckAndCreateDBTables, because it selects rows whose Session
                // Index equals the sessionIndex set there. It also fills the field dt in place.
                GetMailboxesFromDb(dt, conn, con, sqcon, MailboxTable);
                // Queued to the UI thread: shows the progress view and disables OK while loading.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate ()
                {
                    txtLoadmsg.Content = "loading mailboxes...";
                    refreshProgress.Visibility = Visibility.Visible;
                    BorderCanvas.Visibility = Visibility.Collapsed;
                    spbtnOK.IsEnabled = false;
                });

                // Loads from Graph when the cached session is empty or a refresh was requested.
                // Otherwise the cached rows in dt are bound as they are.
                if (dt.Rows.Count == 0 || isload) {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate ()
                    {
                        // Detaches and clears the list on the UI thread before the new rows
                        // arrive.
                        LstVwListofMailboxesandGroupBoxes.ItemsSource = null;
                        LstVwListofMailboxesandGroupBoxes.Items.Clear();
                    });

                    username = MailSuite.Support.Valuestore.UserName;
                    password = MailSuite.Support.Valuestore.Password;

                    var adUserData = new List<Group>();
                    // Uses the application credentials for the tenant and blocks on .Result, which
                    // is acceptable here because this runs on the worker thread. Only the first
                    // page is returned; the loop below follows NextPageRequest until there is
                    // none.
                    var usrCollections = MailSuite.Support.Common.GetActiveDirectoryClientAsApplication(MailSuite.Support.Valuestore.TenantId, MailSuite.Support.Valuestore.ApplicationId).Groups.Request().GetAsync().Result;
                    bool isNextPageAvailable = false;
                    // Each pass copies the current page, then fetches the next page if one exists.
                    // For example, three pages of groups take three passes, and the last pass
                    // leaves isNextPageAvailable false.
                    do {
                        isNextPageAvailable = false;
                        foreach (var usrCollection in usrCollections.CurrentPage.ToList()) {
                            adUserData.Add(usrCollection);
                        }

                        if (usrCollections.NextPageRequest != null) {
                            usrCollections = usrCollections.NextPageRequest.GetAsync().Result;
                            isNextPageAvailable = true;
                        }
                    } while (isNextPageAvailable);

                    // Replaces dt with a new table whose column order (Id, name, e-mail, type,
                    // ...) matches the table that CreateTable defines. Binding reads columns by
                    // position 0 to 3.
                    dt = new DataTable();
                    dt.Columns.Add("Id");
                    dt.Columns.Add("Display Name");
                    dt.Columns.Add("E-mail Address");
                    dt.Columns.Add("GroupType");
                    dt.Columns.Add("Session Index");
                    // Typed as DateTime, so WritetoDatabase converts it to an invariant text
                    // format.
                    dt.Columns.Add("Current Date", typeof(DateTime));
                    dt.Columns.Add("ContexT Login");

                    try {
                        foreach (var userdetails in adUserData) {
                            try {
                                // A row is built and stored only while no cancellation is pending
                                // on the current worker.
                                if (RefreshWorker.CancellationPending == false) {
                                    DataRow dta = dt.NewRow();
                                    // Fills the row, appends it to dt and inserts it into the
                                    // database. One group that fails is logged and skipped.
                                    GetMailboxRecordsAndStoredIntoDB(userdetails, dta, initialDate);
                                }
                            } catch (Exception ex) {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog("ConversationUserPIcker", "GenerateData()- Collecting List of users 'Foreach loop'", ex.Message);
                            }
                        }
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate ()
                        {
                            refreshProgress.Visibility = Visibility.Collapsed;
                            BorderCanvas.Visibility = Visibility.Visible;
                        });
                    } catch (Exception ex) {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("ConversationUserPIcker", "GenerateData()", ex.Message);
                    } finally {
                        // Closes the SQLite connection after the inserts, unless acsn is non-null,
                        // in which case the SQL Server connection is closed instead.
                        try {
                            if (acsn != null) {
                                conn.Close();
                                conn.Dispose();
                            } else if (sqcon != null) {
                                sqcon.Close();
                                sqcon.Dispose();
                            }
                        } catch (Exception ex) {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(log_window, "GenerateData() - Closing runspace and dispose powershell", ex.Message);
                        }
                    }
                }
                // Runs on both paths: shows the last-updated time, hides the progress view and
                // enables OK again.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate ()
                {
                    lastupdated.Content = CurrentDateTime.ToString();
                    refreshProgress.Visibility = Visibility.Collapsed;
                    BorderCanvas.Visibility = Visibility.Visible;
                    spbtnOK.IsEnabled = true;
                });
                // Binds whichever table dt now holds: the cached session or the rows just fetched.
                BinddingAddedRecordsintoListview(dt);
                // Called after binding is queued, so the saved date choices are queued after the
                // list updates on the UI thread.
                LoadSelectedData();
            } catch (Exception ex) {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(log_window, "Generate Data", ex.Message);
            }
        }
        /// <summary>
        /// This method for load the selected data from selection window.
        /// </summary>
        private void LoadSelectedData() {
            try {
                // Restores the date option and both pickers from stored input details. With
                // several entries, the last one queued wins.
                if (MailSuite.Support.Valuestore.UserinboxinputDetails.Count > 0) {
                    foreach (var inputValue in MailSuite.Support.Valuestore.UserinboxinputDetails) {
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate ()
                        {
                            // Setting the combo text selects the matching option. Its
                            // SelectionChanged handler may reset the pickers, so the two dates are
                            // set after the text.
                            this.daterangecombo.Text = (inputValue.DateRange);
                            this.daterange.SelectedDate = (inputValue.FromDate);
                            this.todaterange.SelectedDate = (inputValue.ToDate);
                        });
                    }
                }
            } catch (Exception ex) {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(log_window, "LoadSelectedData", ex.Message);
            }
        }

        /// <summary>
        /// This method for bind the items list view.
        /// </summary>
        /// <param name="dt">Groups table</param>
        private void BinddingAddedRecordsintoListview(DataTable dt) {
            try {
                // New lists on every bind. The list view is cleared first, because the delegates
                // below fill Listviewcollection on the UI thread.
                Listviewcollection = new List<ListviewCol>();
                ADUserColl = new List<MailExport.ADUserDetails>();
                // Ids already added in this pass; a second row with the same Id is skipped, so
                // each group is listed once.
                List<string> UserId = new List<string>();
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate ()
                {
                    LstVwListofMailboxesandGroupBoxes.ItemsSource = null;
                });
                if (dt.Rows.Count > 0) {
                    foreach (DataRow row in dt.Rows) {
                        try {
                            var lstItem = false;
                            try {
                                // A row starts checked when its display name (column 1) is in
                                // Valuestore.userColl. Names chosen earlier stay selected across
                                // loads.
                                if (MailSuite.Support.Valuestore.userColl.Count > 0 && (from string usrcol in MailSuite.Support.Valuestore.userColl where usrcol == row[1].ToString() select usrcol).ToList().Count > 0)
                                    lstItem = true;
                            } catch (Exception ex) {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(log_window, "BindingRecordsintolistview", ex.Message);
                            }
                            // Columns are read by position: 0 Id, 1 display name, 2 e-mail, 3
                            // group type. This matches both the Graph-built table and the stored
                            // table layout.
                            var lstName = row[1].ToString();
                            var lstEmailAddr = row[2].ToString() != null ? row[2].ToString() : string.Empty;
                            var lstId = row[0].ToString();
                            var lstGroupType = row[3].ToString();
                            var lstColor = "No";
                            // Rows that start checked are added to MailboxDetails here, on the
                            // worker thread, so OK works without touching their checkboxes.
                            if (lstItem) {
                                var MBDetails = new GroupCollection {
                                    Id = lstId,
                                    EmailAddress = lstEmailAddr,
                                    DisplayName = lstName,
                                    GroupType = lstGroupType
                                };
                                MailboxDetails.Add(MBDetails);
                                if (!MailSuite.Support.Valuestore.userColl.Contains(lstName)) {
                                    MailSuite.Support.Valuestore.userColl.Add(lstName);
                                }
                            }
                            if (!UserId.Contains(lstId)) {
                                UserId.Add(lstId);
                                // Each row is added on the UI thread. The delegates have the same
                                // priority, so they run in order and finish before the sorting
                                // delegate queued after the loop.
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate ()
                                {

                                    ListviewCol list = new ListviewCol {
                                        Tag = lstId,
                                        MBItem = lstItem,
                                        MBName = lstName,
                                        MBEmailAddress = lstEmailAddr,
                                        MBIdentity = lstId,
                                        MBType = lstGroupType,
                                        MBColor = lstColor
                                    };
                                    Listviewcollection.Add(list);

                                    //For AD User
                                    var lstusrcol = new MailExport.ADUserDetails { _name = lstName, _email = lstEmailAddr };
                                    ADUserColl.Add(lstusrcol);

                                });
                            }
                        } catch (Exception ex) {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(log_window, "BindingRecordsintoListview", ex.Message);
                        }
                    }
                    try {
                        // Binds the finished list sorted by name and shows the group count. This
                        // is queued after all the row-adding delegates.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate ()
                        {
                            LstVwListofMailboxesandGroupBoxes.ItemsSource = Listviewcollection.OrderBy(user => user.MBName);
                            txtResult.Content = LstVwListofMailboxesandGroupBoxes.Items.Count + " group(s) found.";

                        });
                    } catch (Exception ex) {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(log_window, "BindingRecordsintoListView", ex.Message);
                    }
                }
            } catch (Exception ex) {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(log_window, "BindingRecordsintoListview", ex.Message);
            }
        }
        /// <summary>
        /// This event performs for get the mailbox from database based on the revision.
        /// </summary>
        /// <param name="dt">Datatable variable</param>
        /// <param name="conn">Sql connection</param>
        /// <param name="con">Oldb connection</param>
        /// <param name="sqcon">Sqlite connection</param>
        /// <param name="_MailboxTable">Groups table</param>
        private void GetMailboxesFromDb(DataTable dt, SqlConnection conn, OleDbConnection con, SQLiteConnection sqcon, string _MailboxTable) {
            try {
                // Only SQL Server and SQLite are read. For other database types, dt keeps its
                // current contents, so an empty table leads GenerateData to the Graph reload.
                if (MailSuite.Support.Valuestore.DBType == Database_Type.Microsoft_SQL) {
                    GetRecordsfromSql(dt, conn, _MailboxTable);
                } else if (MailSuite.Support.Valuestore.DBType == Database_Type.SQLite) {
                    GetRecordsfromSqlite(dt, sqcon, _MailboxTable);
                }
            } catch (Exception ex) {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(log_window, "GetMailboxFromDb", ex.Message);
            }
        }
        /// <summary>
        /// This event performs for get the group from AD and store the group in database.
        /// </summary>
        /// <param name="userdetails">Group parameter value</param>
        /// <param name="row">Binding row values</param>
        /// <param name="currerntDate">Load time stored with the row</param>
        private void GetMailboxRecordsAndStoredIntoDB(Group userdetails, DataRow row, DateTime currerntDate) {
            try {
                // Copies Id, display name and mail address from the Graph group into the row.
                row["Id"] = userdetails.Id;
                row["Display Name"] = userdetails.DisplayName;
                row["E-mail Address"] = userdetails.Mail;
                string groupType = string.Empty;
                // Classification order: a "Unified" entry in GroupTypes gives "Office 365 Group",
                // then SecurityEnabled gives "Security Group", and anything else is "Distribution
                // List". For example, a group with no Unified entry and SecurityEnabled true is a
                // Security Group.
                if (userdetails.GroupTypes.ToList().Count > 0 && userdetails.GroupTypes.Contains("Unified")) {
                    groupType = "Office 365 Group";
                } else if (userdetails.SecurityEnabled == true) {
                    groupType = "Security Group";
                } else {
                    groupType = "Distribution List";
                }
                row["GroupType"] = groupType;
                // Written as the next session, one above the newest stored index. For example,
                // with the newest session at 3, these rows get 4, and the next load that finds 4
                // as the maximum reads them.
                row["Session Index"] = sessionIndex + 1;
                row["Current Date"] = currerntDate;
                row["Context Login"] = System.Environment.UserDomainName + "\\" + System.Environment.UserName;
                // The row joins the in-memory table and is marked unchanged. It is then inserted
                // into the database on its own, one statement per group.
                dt.Rows.Add(row);
                dt.AcceptChanges();
                WritetoDatabase(row, conn, con, sqcon, dt);
            } catch (Exception ex) {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(log_window, "GetGroupRecordsAndStoredIntoDB", ex.Message);
            }
        }
        /// <summary>
        /// This event performs for write to database(Create Table and collecting Group details stored into new table).
        /// </summary>
        /// <param name="row">Group row</param>
        /// <param name="conn">Sqlserver Connection</param>
        /// <param name="con">Oldb connection</param>
        /// <param name="sqcon">Sqlite connection</param>
        /// <param name="dt">Groups table</param>
        private void WritetoDatabase(DataRow row, SqlConnection conn, OleDbConnection con, SQLiteConnection sqcon, DataTable dt) {
            // The three branches build the same parameterized INSERT and differ only in the
            // connection and command types.
            try {
                if (MailSuite.Support.Valuestore.DBType == Database_Type.Microsoft_SQL) {
                    try {
                        try {
                            // Reopens the connection when it is closed. A cached read closes the
                            // connection once it has returned rows. An error while opening is
                            // ignored here, and the insert then fails and is logged below.
                            if (conn.State == ConnectionState.Closed) {
                                conn.Open();
                            }
                        } catch { }
                        StringBuilder command = new StringBuilder();
                        List<object> values = new List<object>();
                        // Builds the statement: INSERT INTO [table] ([Id], [Display Name], ...)
                        // VALUES (@p0, @p1, ...).
                        command.Append(string.Format("INSERT INTO [{0}] ", MailboxTable));
                        command.Append("(");
                        foreach (DataColumn column in dt.Columns) {
                            try {
                                command.Append(string.Format("[{0}], ", column.ColumnName));
                            } catch (Exception ex) {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(log_window, "WritetoDatabase", ex.Message);
                            }
                        }
                        // Removes the comma before the trailing space. For example, "([Id],
                        // [Name], " becomes "([Id], [Name] " before ")" is added.
                        command.Remove(command.Length - 2, 1);
                        command.Append(")");
                        command.Append(" VALUES (");

                        foreach (DataColumn column in dt.Columns) {
                            string value = row[column.ColumnName].ToString();
                            // Empty values become DBNull, so a group without a mail address is
                            // stored as NULL rather than an empty string.
                            if (value == "") {
                                value = null;
                            }
                            // DateTime columns are rewritten as "MM/dd/yyyy HH:mm:ss" in the
                            // invariant culture, after being parsed with the current culture that
                            // produced the ToString text.
                            if (column.DataType.FullName == "System.DateTime") {
                                value = (Convert.ToDateTime(value, System.Globalization.CultureInfo.CurrentCulture)).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                            }
                            // Placeholder numbers follow the values list count, so @p0 belongs to
                            // the first column, @p1 to the second, and so on.
                            command.Append(string.Format("@p{0}, ", values.Count));
                            values.Add(value != null ? (object)value : DBNull.Value);
                        }
                        command.Remove(command.Length - 2, 1);
                        string getcommand = command.Append(")").ToString();
                        // Collapses doubled brackets that occur when a name is already bracketed,
                        // so "[[x]]" becomes "[x]".
                        if (getcommand.ToLower().Contains("[[")) {
                            getcommand = getcommand.Replace("[[", "[");
                        }
                        if (getcommand.ToLower().Contains("]]")) {
                            getcommand = getcommand.Replace("]]", "]");
                        }
                        SqlCommand mycommand = new SqlCommand(getcommand, conn);
                        // Parameters are added in placeholder order. Value order matches column
                        // order for the positional binding that OleDb uses as well.
                        for (int index = 0; index < values.Count; index++) {
                            mycommand.Parameters.AddWithValue("@p" + index, values[index]);
                        }
                        mycommand.ExecuteNonQuery();
                    } catch (Exception ex) {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(log_window, "writetodatabase", ex.Message);
                    }
                } else if (MailSuite.Support.Valuestore.DBType == Database_Type.Microsoft_Access) {
                    try {
                        try {
                            if (con.State == ConnectionState.Closed) {
                                con.Open();
                            }
                        } catch { }
                        StringBuilder command = new StringBuilder();
                        List<object> values = new List<object>();
                        command.Append(string.Format("INSERT INTO [{0}] ", MailboxTable));
                        command.Append("(");
                        foreach (DataColumn column in dt.Columns) {
                            try {
                                command.Append(string.Format("[{0}], ", column.ColumnName));
                            } catch (Exception ex) {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(log_window, "WritetoDatabase", ex.Message);
                            }
                        }
                        command.Remove(command.Length - 2, 1);
                        command.Append(")");
                        command.Append(" VALUES (");

                        foreach (DataColumn column in dt.Columns) {
                            string value = row[column.ColumnName].ToString();
                            if (value == "") {
                                value = null;
                            }
                            if (column.DataType.FullName == "System.DateTime") {
                                value = (Convert.ToDateTime(value, System.Globalization.CultureInfo.CurrentCulture)).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                            }
                            command.Append(string.Format("@p{0}, ", values.Count));
                            values.Add(value != null ? (object)value : DBNull.Value);
                        }
                        command.Remove(command.Length - 2, 1);
                        string getcommand = command.Append(")").ToString();
                        if (getcommand.ToLower().Contains("[[")) {
                            getcommand = getcommand.Replace("[[", "[");
                        }
                        if (getcommand.ToLower().Contains("]]")) {
                            getcommand = getcommand.Replace("]]", "]");
                        }
                        OleDbCommand mycommand = new OleDbCommand(getcommand, con);
                        for (int index = 0; index < values.Count; index++) {
                            mycommand.Parameters.AddWithValue("@p" + index, values[index]);
                        }
                        mycommand.ExecuteNonQuery();
                    } catch (Exception ex) {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(log_window, "writetodatabase", ex.Message);
                    }
                } else {
                    try {
                        try {
                            if (sqcon.State == ConnectionState.Closed) {
                                sqcon.Open();
                            }
                        } catch { }
                        StringBuilder command = new StringBuilder();
                        List<object> values = new List<object>();
                        command.Append(string.Format("INSERT INTO [{0}] ", MailboxTable));
                        command.Append("(");
                        foreach (DataColumn column in dt.Columns) {
                            try {
                                command.Append(string.Format("[{0}], ", column.ColumnName));
                            } catch (Exception ex) {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(log_window, "WritetoDatabase", ex.Message);
                            }
                        }
                        command.Remove(command.Length - 2, 1);
                        command.Append(")");
                        command.Append(" VALUES (");

                        foreach (DataColumn column in dt.Columns) {
                            string value = row[column.ColumnName].ToString();
                            if (value == "") {
                                value = null;
                            }
                            if (column.DataType.FullName == "System.DateTime") {
                                value = (Convert.ToDateTime(value, System.Globalization.CultureInfo.CurrentCulture)).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                            }
                            command.Append(string.Format("@p{0}, ", values.Count));
                            values.Add(value != null ? (object)value : DBNull.Value);
                        }
                        command.Remove(command.Length - 2, 1);
                        string getcommand = command.Append(")").ToString();
                        if (getcommand.ToLower().Contains("[[")) {
                            getcommand = getcommand.Replace("[[", "[");
                        }
                        if (getcommand.ToLower().Contains("]]")) {
                            getcommand = getcommand.Replace("]]", "]");
                        }
                        SQLiteCommand mycommand = new SQLiteCommand(getcommand, sqcon);
                        for (int index = 0; index < values.Count; index++) {
                            mycommand.Parameters.AddWithValue("@p" + index, values[index]);
                        }
                        mycommand.ExecuteNonQuery();
                    } catch (Exception ex) {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(log_window, "writetodatabase", ex.Message);
                    }
                }
            } catch (Exception ex) {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(log_window, "WritetoDatabase", ex.Message);
            }
        }
        /// <summary>
        /// This event performs for get the groups from new mailbox table name based on session index from database(Sqlite).
        /// </summary>
        /// <param name="dt">Datatable variable</param>
        /// <param name="conn">Sqlite connection</param>
        /// <param name="MailboxTable">New Groups table name</param>
        private void GetRecordsfromSqlite(DataTable dt, SQLiteConnection conn, string MailboxTable) {
            string sqlquery = string.Empty;
            try {
                // Reads only the newest session, using the sessionIndex found by
                // getLastSessionIndex. For example, with sessionIndex 4, only rows stored with
                // Session Index 4 come back.
                sqlquery = string.Format("Select * From {0} where [Session Index] = {1} COLLATE NOCASE", MailboxTable, sessionIndex);
                SQLiteDataAdapter Adapter = new SQLiteDataAdapter(new SQLiteCommand(sqlquery, conn) { CommandTimeout = 0 });
                // The caller's table is cleared and refilled, so old rows do not mix with the new
                // ones.
                dt.Clear();
                Adapter.Fill(dt);
                // The connection is closed only when rows came back. With an empty result it stays
                // open, ready for the inserts that follow.
                if (dt.Rows.Count != 0) {
                    conn.Close();
                    Adapter.Dispose();
                }
            } catch (Exception ex) {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(log_window, "GetRecordsfromSqlite", ex.Message);
            }
        }
        /// <summary>
        /// This event performs for get the groups from new mailbox table name based on session index from database(Sql).
        /// </summary>
        /// <param name="dt">Datatable variable</param>
        /// <param name="conn">Sqlserver connection</param>
        /// <param name="MailboxTable">New Group table name</param>
        private void GetRecordsfromSql(DataTable dt, SqlConnection conn, string MailboxTable) {
            string sqlquery = string.Empty;
            try {
                // Same session query for SQL Server. A CommandTimeout of 0 lets the read run
                // without a time limit.
                sqlquery = string.Format("Select * From {0} where [Session Index] = {1} ", MailboxTable, sessionIndex);
                SqlDataAdapter Adapter = new SqlDataAdapter(new SqlCommand(sqlquery, conn) { CommandTimeout = 0 });
                dt.Clear();
                Adapter.Fill(dt);
                if (dt.Rows.Count != 0) {
                    conn.Close();
                    Adapter.Dispose();
                }
            } catch (Exception ex) {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(log_window, "GetRecordsfromSql", ex.Message);
            }
        }
        /// <summary>
        /// This event performs for check and create a database table for store the mailbox details.
        /// </summary>
        /// <param name="conn">Sqlserver connection</param>
        /// <param name="sqcon">Sqlite connection</param>
        /// <param name="con">Oldb connection</param>
        /// <param name="MailboxTable">Mailbox table Name</param>
        /// <param name="DBType_">Database type</param>
        /// <param name="table_exist">Table existence marker</param>
        private void CheckAndCreateDBTables(SqlConnection conn, SQLiteConnection sqcon, OleDbConnection con, string MailboxTable, short DBType_, string table_exist) {
            try {
                string command = string.Empty;
                // Builds the CREATE TABLE text first. It is used only when the table is missing on
                // the open connection for the current database type.
                CreateTable(MailboxTable, MailSuite.Support.Valuestore.DBType, ref command);
                // The existence check runs only when at least one connection object exists.
                // Creation then needs that type's connection to be open.
                if ((conn != null) || (sqcon != null) || (con != null)) {
                    if (!MailSuite.Support.Common.DoesTableExistInDatabase(MailboxTable, conn, con, sqcon, MailSuite.Support.Valuestore.DBType)) {
                        if (MailSuite.Support.Valuestore.DBType == Database_Type.Microsoft_Access) {
                            if (con.State == ConnectionState.Open) {
                                OleDbCommand createcmd = new OleDbCommand() { Connection = con, CommandText = command };
                                createcmd.ExecuteNonQuery();
                                createcmd.Dispose();
                            }
                        } else if (MailSuite.Support.Valuestore.DBType == Database_Type.Microsoft_SQL) {
                            if (conn.State == ConnectionState.Open) {
                                SqlCommand createcmd = new SqlCommand() { Connection = conn, CommandText = command };
                                createcmd.ExecuteNonQuery();
                                createcmd.Dispose();
                            }
                        } else if (MailSuite.Support.Valuestore.DBType == Database_Type.SQLite) {
                            if (sqcon.State == ConnectionState.Open) {
                                SQLiteCommand createcmd = new SQLiteCommand() { Connection = sqcon, CommandText = command };
                                createcmd.ExecuteNonQuery();
                                createcmd.Dispose();
                            }
                        }
                    }
                }
                // Runs on every call, so sessionIndex and the last-updated time are refreshed
                // before the cached rows are read.
                getLastSessionIndex(MailboxTable);
            } catch (Exception ex) {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(log_window, "CheckandCreateDBTables", ex.Message);
            }
        }
        /// <summary>
        /// This event performs for create a table based on databasetype.
        /// </summary>
        /// <param name="_tablename">Table name</param>
        /// <param name="DBType_">Database type</param>
        /// <param name="command">Create table command</param>
        private void CreateTable(string _tablename, short DBType_, ref string command) {
            try {
                // Clears directorys, which the caller passed in as its last argument.
                directorys = string.Empty;
                // Type code 1 uses nvarchar(max) columns and int. Type code 2 uses unsized
                // nvarchar and integer. Any other code leaves command as the empty string passed
                // in.
                if (DBType_ == 1) {
                    command = string.Format("Create Table {0} ([Id] nvarchar(max), [Display Name] nvarchar(max),[E-mail Address] nvarchar(max),[GroupType] nvarchar(max),[Session Index] int,[Current Date] Datetime,[Context Login] nvarchar(max)) ", _tablename);
                } else if (DBType_ == 2) {
                    command = string.Format("Create Table {0} ([Id] nvarchar, [Display Name] nvarchar,[E-mail Address] nvarchar,[GroupType] nvarchar,[Session Index] integer,[Current Date] Datetime,[Context Login] nvarchar) ", _tablename);
                }
            } catch (Exception ex) {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(log_window, "CreateTable", ex.Message);
            }
        }
        /// <summary>
        /// This method for store last session index.
        /// </summary>
        /// <param name="MailboxTable">Groups table name</param>
        private void getLastSessionIndex(string MailboxTable) {
            if (MailSuite.Support.Valuestore.DBType == Database_Type.Microsoft_SQL) {
                // Finds the highest stored session. On an empty table the result is NULL, parsing
                // fails silently, and sessionIndex keeps its old value, 0 on first use, so new
                // rows are written as session 1.
                sessionindexcommand = string.Format("SELECT Max([Session Index]) from [{0}]", MailboxTable);
                if (conn.State == ConnectionState.Open) {
                    try {
                        var cmd = new SqlCommand();
                        cmd.CommandText = sessionindexcommand;
                        cmd.Connection = conn;
                        sessionIndex = int.Parse(cmd.ExecuteScalar().ToString());
                        cmd.Dispose();
                    } catch { }
                }

                // Reads the newest load time for the "last updated" label. If the table is empty,
                // the cast fails silently and the value set in GenerateData stays.
                using (SqlCommand command = new SqlCommand(String.Format("SELECT Max([Current Date]) FROM [dbo].[{0}]", MailboxTable), conn)) {
                    try {
                        this.CurrentDateTime = (DateTime)command.ExecuteScalar();
                    } catch { }
                }

            } else if (MailSuite.Support.Valuestore.DBType == Database_Type.SQLite) {
                // Same lookup on the SQLite connection, which must be open. Errors are ignored in
                // the same way.
                sessionindexcommand = string.Format("Select Max([Session Index]) from [{0}]", MailboxTable);
                if (sqcon.State == ConnectionState.Open) {
                    try {
                        var cmd = new SQLiteCommand();
                        cmd.CommandText = sessionindexcommand;
                        cmd.Connection = sqcon;
                        sessionIndex = int.Parse(cmd.ExecuteScalar().ToString());
                        cmd.Dispose();
                    } catch { }
                }

                using (SQLiteCommand cmdz = new SQLiteCommand(String.Format("SELECT Max([Current Date]) FROM [{0}]", MailboxTable), sqcon)) {
                    try {
                        // SQLite returns the stored date, which is converted through its text
                        // form. On failure the earlier CurrentDateTime stays.
                        this.CurrentDateTime = Convert.ToDateTime(cmdz.ExecuteScalar().ToString());
                    } catch { }
                }

            }
        }

        /// <summary>
        /// Checkbox in listview row checked event
        /// </summary>
        /// <param name="sender">Checkbox in listview row</param>
        /// <param name="e">instance holds control property values</param>
        private void chkGridBox_Checked(object sender, RoutedEventArgs e) {
            try {
                string Tagval = string.Empty;
                var currentRowCheckBox = ((CheckBox)sender);
                // The checkbox Tag holds the row's Id, and rows are matched by comparing their Tag
                // with it.
                Tagval = currentRowCheckBox.Tag.ToString();
                IEnumerable<ListviewCol> checkitem = from lstvw in LstVwListofMailboxesandGroupBoxes.Items.Cast<ListviewCol>() where lstvw.Tag.ToString() == Tagval select lstvw;

                if (checkitem.ToList().Count > 0) {
                    foreach (var lstitemname in checkitem.ToList()) {
                        try {
                            // Adds a selection entry for the matched row and records its display
                            // name in userColl, so the check survives a reload.
                            GroupCollection MailboxDetails_ = new GroupCollection {
                                Id = lstitemname.MBIdentity,
                                EmailAddress = lstitemname.MBEmailAddress,
                                DisplayName = lstitemname.MBName,
                                GroupType = lstitemname.MBType
                            };
                            MailboxDetails.Add(MailboxDetails_);
                            if (!MailSuite.Support.Valuestore.userColl.Contains(lstitemname.MBName)) {
                                MailSuite.Support.Valuestore.userColl.Add(lstitemname.MBName);
                            }
                        } catch (Exception ex) {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(log_window, "chkGridBox_checked", ex.Message);
                        }
                    }
                }
                // When every listed row is selected, Select All is checked with its handler
                // detached. Otherwise SelecteallCheckbox_Checked would run and rebuild the list.
                if (LstVwListofMailboxesandGroupBoxes.Items.Count == MailboxDetails.ToList().Count) {
                    Selecteall.Checked -= SelecteallCheckbox_Checked;
                    Selecteall.IsChecked = true;
                    Selecteall.Checked += SelecteallCheckbox_Checked;
                }
                // Updates the count label, for example "5 selected out of 12".
                txtResult.Content = string.Format("{0} selected out of {1}", MailboxDetails.Count, LstVwListofMailboxesandGroupBoxes.Items.Count);
            } catch (Exception ex) {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(log_window, "chkGridBox_Checked", ex.Message);
            }
        }
        /// <summary>
        /// Checkbox in listview row unchecked event
        /// </summary>
        /// <param name="sender">Checkbox in listview row</param>
        /// <param name="e">instance holds control property values</param>
        private void chkGridBox_Unchecked(object sender, RoutedEventArgs e) {
            try {
                string Tagval = string.Empty;
                var currentRowCheckBox = ((CheckBox)sender);
                Tagval = currentRowCheckBox.Tag.ToString();
                IEnumerable<ListviewCol> checkitem = from lstvw in LstVwListofMailboxesandGroupBoxes.Items.Cast<ListviewCol>() where lstvw.Tag.ToString() == Tagval select lstvw;

                if (checkitem.ToList().Count > 0) {
                    foreach (var lstitemname in checkitem.ToList()) {
                        try {
                            // Removes every selection entry with this Id, whether it came from
                            // binding, a row click or Select All.
                            MailboxDetails.RemoveAll(a => a.Id == lstitemname.MBIdentity);
                            if (MailSuite.Support.Valuestore.userColl.Contains(lstitemname.MBName)) {
                                MailSuite.Support.Valuestore.userColl.Remove(lstitemname.MBName);
                            }
                        } catch (Exception ex) {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(log_window, "chkGridBox_Unchecked", ex.Message);
                        }
                    }
                }
                // Select All is cleared with its handler detached, so SelecteallCheckbox_Unchecked
                // does not clear the whole selection.
                if (LstVwListofMailboxesandGroupBoxes.Items.Count != MailboxDetails.ToList().Count) {
                    Selecteall.Unchecked -= SelecteallCheckbox_Unchecked;
                    Selecteall.IsChecked = false;
                    Selecteall.Unchecked += SelecteallCheckbox_Unchecked;
                }
                txtResult.Content = string.Format("{0} selected out of {1}", MailboxDetails.Count, LstVwListofMailboxesandGroupBoxes.Items.Count);
            } catch (Exception ex) {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(log_window, "chkGridBox_Unchecked", ex.Message);
            }
        }
        /// <summary>
        /// This event performs for select All checkbox in listview.
        /// </summary>
        /// <param name="sender">Select All checkbox</param>
        /// <param name="e">instance holds listview property values</param>
        private void SelecteallCheckbox_Checked(object sender, RoutedEventArgs e) {
            try {
                // Rebuilds the selection from the rows currently in the list view. After a search,
                // this is still every row, because searching keeps all items.
                MailboxDetails.Clear();
                Listviewcollection.Clear();
                if (Selecteall.IsChecked == true) {
                    // Takes the displayed items into a new list before ItemsSource is replaced
                    // below.
                    var selectlist = (from user in LstVwListofMailboxesandGroupBoxes.Items.Cast<ListviewCol>() select user).ToList().Select(user => { return user; });
                    foreach (var selectall in selectlist.ToList()) {
                        var SelectMailboxDetails = new GroupCollection {
                            Id = selectall.MBIdentity,
                            EmailAddress = selectall.MBEmailAddress,
                            DisplayName = selectall.MBName,
                            GroupType = selectall.MBType
                        };

                        MailboxDetails.Add(SelectMailboxDetails);
                        if (!MailSuite.Support.Valuestore.userColl.Contains(selectall.MBName)) {
                            MailSuite.Support.Valuestore.userColl.Add(selectall.MBName);
                        }
                        // A copy of each row with MBItem set to true, so the rebound list shows
                        // every checkbox checked. Highlight colors are kept.
                        ListviewCol list = new ListviewCol {
                            Tag = selectall.MBIdentity,
                            MBItem = true,
                            MBName = selectall.MBName,
                            MBEmailAddress = selectall.MBEmailAddress,
                            MBDistingName = selectall.MBDistingName,
                            MBAlias = selectall.MBAlias,
                            MBIdentity = selectall.MBIdentity,
                            MBType = selectall.MBType,
                            MBColor = selectall.MBColor
                        };
                        Listviewcollection.Add(list);
                    }
                    // Rebinding replaces the items, and Items.Count below then counts the new
                    // sorted list.
                    LstVwListofMailboxesandGroupBoxes.ItemsSource = Listviewcollection.OrderBy(user => user.MBName);
                }
                txtResult.Content = string.Format("{0} selected out of {1}", MailboxDetails.Count, LstVwListofMailboxesandGroupBoxes.Items.Count);
            } catch (Exception ex) {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(log_window, "WritetoDatabase", ex.Message);
            }
        }
        /// <summary>
        /// This event performs for un-select All checkbox in listview.
        /// </summary>
        /// <param name="sender">Un-select All Checkbox</param>
        /// <param name="e">instance holds listview property values</param>
        private void SelecteallCheckbox_Unchecked(object sender, RoutedEventArgs e) {
            try {
                // The selection is already empty after this Clear, so every group is deselected
                // before the loop runs.
                Listviewcollection.Clear();
                MailboxDetails.Clear();
                // The loop removes each name from userColl and rebuilds every row with MBItem set
                // to false.
                if (Selecteall.IsChecked == false) {
                    var selectlist = (from user in LstVwListofMailboxesandGroupBoxes.Items.Cast<ListviewCol>() select user).ToList().Select(user => { return user; });
                    foreach (var selectall in selectlist.ToList()) {
                        var UnSelectMailboxDetails = new GroupCollection {
                            EmailAddress = selectall.MBEmailAddress,
                            DisplayName = selectall.MBName,
                            Id = selectall.MBIdentity,
                            GroupType = selectall.MBType
                        };
                        MailboxDetails.Remove(UnSelectMailboxDetails);
                        if (MailSuite.Support.Valuestore.userColl.Contains(selectall.MBName)) {
                            MailSuite.Support.Valuestore.userColl.Remove(selectall.MBName);
                        }
                        ListviewCol list = new ListviewCol {
                            Tag = selectall.MBIdentity,
                            MBItem = false,
                            MBName = selectall.MBName,
                            MBEmailAddress = selectall.MBEmailAddress,
                            MBDistingName = selectall.MBDistingName,
                            MBAlias = selectall.MBAlias,
                            MBIdentity = selectall.MBIdentity,
                            MBType = selectall.MBType,
                            MBColor = selectall.MBColor
                        };
                        Listviewcollection.Add(list);
                    }
                    // Rebinds the unchecked rows sorted by name. The label then shows 0 selected
                    // out of the total.
                    LstVwListofMailboxesandGroupBoxes.ItemsSource = Listviewcollection.OrderBy(user => user.MBName);
                }
                txtResult.Content = string.Format("{0} selected out of {1}", MailboxDetails.Count, LstVwListofMailboxesandGroupBoxes.Items.Count);
            } catch (Exception ex) {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(log_window, "SelecteallCheckbox_Unchecked", ex.Message);
            }
        }

        /// <summary>
        /// One selected group. Id is the key for removing an entry on uncheck and for the recipient
        /// dictionary. DisplayName, EmailAddress and GroupType make up the stored value array.
        /// </summary>
        public class GroupCollection {
            /// <summary>
            ///  Group Id
            /// </summary>
            public string Id { get; set; }

            /// <summary>
            ///  Email Address
            /// </summary>
            public string EmailAddress { get; set; }

            /// <summary>
            ///  Display Name
            /// </summary>
            public string DisplayName { get; set; }

            /// <summary>
            ///  Group Type
            /// </summary>
            public string GroupType { get; set; }
        }
    }
}

/*
 * Shows a dialog for choosing external users (accounts whose user principal name contains "#ext#")
 * and the options "Sites" and "Lists". The results go back in dicUserChoices (email to display
 * name) and strOption (options joined by '@'). On load, LoadExternalUsers runs on a worker task
 * and reads the newest SessionID snapshot in ExternalDisplayUser_tbl, creating the table if it is
 * missing. When there is no snapshot, or the snapshot has reached Valuestore.DataRetentionSettings
 * days, EnumerateExternalUsers pages through the users endpoint, stores external accounts under
 * the next SessionID and calls LoadExternalUsers again. Each database step is written three times,
 * one branch per provider that strType selects (0 OleDb, 1 SqlClient, 2 SQLite). The checkbox
 * handlers keep dicUserChoices, each row's isNotify flag and the select-all box in step, detaching
 * their own handlers while they set state in code.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Text;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Threading;
using System.Threading.Tasks;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using MailSuite.Support;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net;
using System.Net.Http.Headers;
using Pelvera.Office.Application.Logging;
using SPOnlineReporter;
using System.Web;
using static MailSuite.Support.Common;

namespace IxneVio {
    /// <summary>
    /// Interaction logic for UserSitePicker.xaml
    /// </summary>
    public partial class UserSitePicker : Window {
        /// <summary>
        /// Label used for error log entries written by the instance handlers; the static helpers
        /// pass their own literal labels instead.
        /// </summary>
        string ModuleName = "UserSitePicker";
        /// <summary>
        /// Set only by btnOK_Click, for example "Sites@Lists", and read by the caller after the
        /// dialog returns true.
        /// </summary>
        public string strOption = string.Empty;
        /// <summary>
        /// Row count of the snapshot most recently shown by LoadExternalUsers; when dicUserChoices
        /// reaches this count, the select-all box is ticked. Search results do not change it.
        /// </summary>
        int AllSelectCount;
        /// <summary>
        /// Options currently ticked, matched by the checkbox Content text. It starts empty,
        /// Window_Loaded adds both options, and SiteList_Click never lets it stay empty.
        /// </summary>
        List<string> lstOption = new List<string>();
        /// <summary>
        /// Keyed by email address (the MailAddress column) with the display name as value, so one
        /// entry per address; Dictionary.Add throws on a key already present.
        /// </summary>
        public Dictionary<string, string> dicUserChoices = new Dictionary<string, string>();

        public UserSitePicker() {
            InitializeComponent();
        }

        /// <summary>The SharePoint task wizard's pick (SPOnlineReporter's TaskScheduler): the users chosen before stay chosen.</summary>
        public UserSitePicker(Dictionary<string, string> dicPreviousChoices, string strPreviousOption) : this() {
            // A copy is taken, so ticks and unticks in this dialog change only this dialog's
            // dictionary; a null argument leaves the empty dictionary from the field initializer.
            if (dicPreviousChoices != null)
                dicUserChoices = new Dictionary<string, string>(dicPreviousChoices);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            // Both options start chosen, matching the ticked state the Sites and Lists boxes are
            // expected to start in, which SiteList_Click then edits.
            lstOption.Add("Sites");
            lstOption.Add("Lists");
            // Hides the list and shows the loading panel before any data work starts; GetAllEnable
            // reverses this when loading finishes.
            GetAllDisable();
            // Loading can reach the database and the web, so it runs off the UI thread;
            // LoadExternalUsers catches and logs its own exceptions, so the task does not fault.
            Task.Run(() =>
            {
                LoadExternalUsers();
            });
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e) {
            // A false result tells the caller to ignore strOption and dicUserChoices.
            this.DialogResult = false;
            this.Close();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e) {
            // At least one chosen user is required; otherwise the dialog stays open and shows a
            // message.
            if (dicUserChoices.Count != 0) {
                // Each option gets a trailing '@', for example "Sites@Lists@", which TrimEnd below
                // turns into "Sites@Lists".
                foreach (var mylist in lstOption) {
                    strOption += mylist + "@";
                }
                strOption = strOption.TrimEnd('@');
                // The caller reads strOption and dicUserChoices once it sees true.
                this.DialogResult = true;
                this.Close();
            }
            else{
                System.Windows.Forms.MessageBox.Show("Please select atleast one user to proceed", "Information", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
            }
        }

        //CheckBox Check - Add Items
        private void CheckBox_Checked(Object sender, RoutedEventArgs e) {
            try {
                // The sender is the row checkbox from the list's item template.
                CheckBox chk = ((System.Windows.Controls.CheckBox)sender);
                // The row's DataContext is the ListViewProperties item that search or load put in
                // the list.
                ListViewProperties itm = chk.DataContext as ListViewProperties;
                // An address that is already present makes Add throw; the catch below logs it and
                // the existing entry stays.
                dicUserChoices.Add(itm.EmailAddress, itm.DisplayName);
                // Once every loaded user is chosen, the select-all box is ticked. Its Checked
                // handler is detached around the assignment so it does not walk the rows again,
                // for example with 3 loaded rows and the third tick bringing the count to 3.
                if (dicUserChoices.Count == AllSelectCount) {
                    ChkSelectAll.Checked -= ChkSelectAll_Checked;
                    ChkSelectAll.IsChecked = true;
                    ChkSelectAll.Checked += ChkSelectAll_Checked;
                }
            } catch (Exception ex) {
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckBox_Checked", ex.Message);
            }                       
        }

        //CheckBox UnCheck - Remove Items
        private void CheckBox_NotChecked(Object sender, RoutedEventArgs e) {
            try {
                CheckBox chk = ((System.Windows.Controls.CheckBox)sender);
                // The checkbox Tag is taken as the email key and trimmed; Remove on a key that is
                // not present only returns false.
                dicUserChoices.Remove(chk.Tag.ToString().Trim());
                // The last chosen user cannot be unticked: a warning appears and the box is ticked
                // again.
                if (dicUserChoices.Count == 0) {
                    System.Windows.MessageBox.Show("Select atleast an User.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    chk.IsChecked = true;
                }
                // Any count below the full count clears select-all, with its Unchecked handler
                // detached so the rest of the rows are not unticked with it.
                if (dicUserChoices.Count != AllSelectCount) {
                    if (ChkSelectAll.IsChecked == true) {
                        ChkSelectAll.Unchecked -= ChkSelectAll_Unchecked;
                        ChkSelectAll.IsChecked = false;
                        ChkSelectAll.Unchecked += ChkSelectAll_Unchecked;
                    }
                }

            } catch (Exception ex) {
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckBox_NotChecked", ex.Message);
            }
        }

        //Listview PreviewKeyDown
        private void lvwUserDisplay_PreviewKeyDown(object sender, KeyEventArgs e) {
            // Space on a focused checkbox already toggles it natively, so only Space coming from
            // elsewhere in the row is turned into a toggle of the selected row's box.
            if (e.Key == Key.Space) {
                if (!(e.OriginalSource is CheckBox)) {
                    int idx = lvwUserDisplay.SelectedIndex;
                    // ContainerFromIndex gives null when no row is selected or its container has
                    // not been generated, which ends the handler.
                    ListViewItem item = (ListViewItem)lvwUserDisplay.ItemContainerGenerator.ContainerFromIndex(idx);
                    if (item == null)
                        return;
                    // Finds the row's checkbox by its template name "chkGridBox", searching
                    // depth-first.
                    CheckBox myDataTemplateCheckBox = this.FindVisualChild<CheckBox>(item, "chkGridBox");
                    if (myDataTemplateCheckBox.IsChecked == true)
                        myDataTemplateCheckBox.IsChecked = false;
                    else
                        myDataTemplateCheckBox.IsChecked = true;
                }
            }
        }

        //SelectAll - Check
        private void ChkSelectAll_Checked(Object sender, RoutedEventArgs e) {
            try {
                // The box is disabled and its own Checked handler detached while every row is
                // updated, so a second click cannot start the loop again.
                ChkSelectAll.IsEnabled = false;
                ChkSelectAll.Checked -= ChkSelectAll_Checked;
                ObservableCollection<ListViewProperties> lstFillValues = new ObservableCollection<ListViewProperties>();
                // Walks only the rows currently bound, so after a search only the matching users
                // are added.
                foreach (ListViewProperties i in lvwUserDisplay.ItemsSource) {
                    // Rows that are already ticked are skipped, so Add never meets an address it
                    // already holds.
                    if (i.isNotify == false) {
                        i.isNotify = true;
                        dicUserChoices.Add(i.EmailAddress, i.DisplayName);
                    }
                    lstFillValues.Add(i);
                }
                // Clearing ItemsSource and binding a new collection of the same items makes the
                // list redraw every row from its updated isNotify flag.
                lvwUserDisplay.ItemsSource = null;
                lvwUserDisplay.Items.Clear();
                lvwUserDisplay.ItemsSource = lstFillValues;
                ChkSelectAll.Checked += ChkSelectAll_Checked;
                ChkSelectAll.IsEnabled = true;
            } catch (Exception ex) {
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "ChkSelectAll_Checked", ex.Message);
            }
        }

        //SelectAll - UnCheck
        private void ChkSelectAll_Unchecked(Object sender, RoutedEventArgs e) {
            try {
                // Mirror of ChkSelectAll_Checked: the box is disabled and detached while each
                // ticked row is cleared and removed from dicUserChoices.
                ChkSelectAll.IsEnabled = false;
                ChkSelectAll.Unchecked -= ChkSelectAll_Unchecked;
                ObservableCollection<ListViewProperties> lstFillValues = new ObservableCollection<ListViewProperties>();
                // Only the rows currently bound are unticked, so choices made in other search
                // results stay in dicUserChoices.
                foreach (ListViewProperties i in lvwUserDisplay.ItemsSource) {
                    if (i.isNotify == true) {
                        i.isNotify = false;
                        dicUserChoices.Remove(i.EmailAddress);
                    }
                    lstFillValues.Add(i);
                }
                // Binding again makes the rows show the cleared flags.
                lvwUserDisplay.ItemsSource = null;
                lvwUserDisplay.Items.Clear();
                lvwUserDisplay.ItemsSource = lstFillValues;
                ChkSelectAll.Unchecked += ChkSelectAll_Unchecked;
                ChkSelectAll.IsEnabled = true;
            } catch (Exception ex) {
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "ChkSelectAll_Unchecked", ex.Message);
            }
        }

        //Search
        private void btnSearch_Click(object sender, RoutedEventArgs e) {
            try {
                // The list is emptied first, so a search with no matches leaves it empty.
                lvwUserDisplay.ItemsSource = null;
                lvwUserDisplay.Items.Clear();

                string strUserQuery = string.Empty, strUserQueryMail = string.Empty;
                string strTblName = "ExternalDisplayUser_tbl";
                DataTable grdTable = new DataTable();

                DatabaseSettings oDBsetting = new DatabaseSettings();
                string logFolderPath = getLogFOlder();
                // The server settings file is ServerSettings.XML under a fixed subfolder of the
                // folder that getLogFOlder returns.
                string strPelveraAppFolder = string.Format("{0}\\{1}\\{2}.XML", logFolderPath, "Pelvera Office 365 Management Suite Settings", "ServerSettings");

                string userName = string.Empty, SStime = string.Empty, strDataLocation = string.Empty;
                short IsConfigured = 0; short strType = 0;

                //Connect to DB
                var connection = oDBsetting.GetSqlServerSettingsFromXML(strPelveraAppFolder, ref IsConfigured, ref userName, ref SStime, ref strDataLocation, ref strType, MailSuite.Support.Valuestore.TenantName);
                string strSearch = null;
                if (txtSearchValue.Text.Trim() != string.Empty) {
                    // The search text is wrapped for a contains match, for example "ann" becomes
                    // "%ann%", and passed as the @search parameter rather than put into the query
                    // text.
                    strSearch = "%" + txtSearchValue.Text.Trim() + "%";
                    // Every query looks only at the newest snapshot, the rows with the largest
                    // SessionID. The display-name query runs first and the address query is held
                    // as a fallback.
                    strUserQuery = "select [DisplayName], [MailAddress] from " + strTblName + " where [SessionID] IN ( select MAX([SessionID]) from " + strTblName + " ) and [DisplayName] LIKE @search ";
                    strUserQueryMail = "select [DisplayName], [MailAddress] from " + strTblName + " where [SessionID] IN ( select MAX([SessionID]) from " + strTblName + " ) and [MailAddress] LIKE @search ";
                }
                else {
                    // With no search text, the whole newest snapshot is listed.
                    strUserQuery = "select [DisplayName], [MailAddress] from " + strTblName + " where [SessionID] IN ( select MAX([SessionID]) from " + strTblName + " )";
                }

                // One branch per provider code; any other value runs no query, and the list stays
                // empty.
                if (strType == 0) {
                    OleDbConnection conn = (OleDbConnection)connection;
                    using (OleDbCommand command = new OleDbCommand(strUserQuery, conn)) {
                        if (strSearch != null)
                            command.Parameters.AddWithValue("@search", strSearch);
                        using (OleDbDataAdapter adapter = new OleDbDataAdapter(command)) {
                            adapter.Fill(grdTable);
                        }
                    }
                    // The address query runs only when no display name matched, so a term that
                    // matches names never also searches addresses.
                    if(grdTable.Rows.Count == 0) {
                        using (OleDbCommand command = new OleDbCommand(strUserQueryMail, conn)) {
                            if (strSearch != null)
                                command.Parameters.AddWithValue("@search", strSearch);
                            using (OleDbDataAdapter adapter = new OleDbDataAdapter(command)) {
                                adapter.Fill(grdTable);
                            }
                        }
                    }
                }
                else if (strType == 1) {
                    SqlConnection conn = (SqlConnection)connection;
                    using (var command = new SqlCommand(strUserQuery, conn)) {
                        if (strSearch != null)
                            command.Parameters.AddWithValue("@search", strSearch);
                        using (var adapter = new SqlDataAdapter(command)) {
                            adapter.Fill(grdTable);
                        }
                    }
                    // Same name-then-address fallback as the OleDb branch.
                    if (grdTable.Rows.Count == 0) {
                        using (SqlCommand command = new SqlCommand(strUserQueryMail, conn)) {
                            if (strSearch != null)
                                command.Parameters.AddWithValue("@search", strSearch);
                            using (SqlDataAdapter adapter = new SqlDataAdapter(command)) {
                                adapter.Fill(grdTable);
                            }
                        }
                    }
                }
                else if (strType == 2) {
                    SQLiteConnection conn = (SQLiteConnection)connection;
                    using (var command = new SQLiteCommand(strUserQuery, conn)) {
                        if (strSearch != null)
                            command.Parameters.AddWithValue("@search", strSearch);
                        using (var adapter = new SQLiteDataAdapter(command)) {
                            adapter.Fill(grdTable);
                        }
                    }
                    // Same name-then-address fallback as the other branches.
                    if (grdTable.Rows.Count == 0) {
                        using (SQLiteCommand command = new SQLiteCommand(strUserQueryMail, conn)) {
                            if (strSearch != null)
                                command.Parameters.AddWithValue("@search", strSearch);
                            using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(command)) {
                                adapter.Fill(grdTable);
                            }
                        }
                    }
                }

                if (grdTable.Rows.Count != 0) {
                    ObservableCollection<ListViewProperties> lstFillValues = new ObservableCollection<ListViewProperties>();
                    foreach (DataRow dRow in grdTable.Rows) {
                        // True when any chosen key equals the row's trimmed MailAddress, so users
                        // chosen earlier show as ticked in the results.
                        bool isNotify = ((System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, string>>)dicUserChoices).Any<System.Collections.Generic.KeyValuePair<string, string>>((System.Func<System.Collections.Generic.KeyValuePair<string, string>, bool>)(x => x.Key == dRow["MailAddress"].ToString().Trim()));
                        // EmailAddress keeps the untrimmed column text, while the chosen-state
                        // test above uses the trimmed value.
                        ListViewProperties lstList = new ListViewProperties()
                        {
                            isNotify = isNotify,
                            EmailAddress = dRow["MailAddress"].ToString(),
                            DisplayName = dRow["DisplayName"].ToString()
                        };
                        lstFillValues.Add(lstList);
                    }
                    lvwUserDisplay.ItemsSource = lstFillValues;
                }
            }
            catch (Exception ex) {
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnSearch_Click", ex.Message);
            }
        }

        // Refresh
        private void btnRefresh_Click(object sender, RoutedEventArgs e) {
            try {
                // Refresh drops every choice and forces a new snapshot, whatever the age of the
                // stored one.
                lvwUserDisplay.ItemsSource = null;
                lvwUserDisplay.Items.Clear();
                dicUserChoices.Clear();
                GetAllDisable();
                // Enumeration runs on a worker task; it ends by reloading the list or re-enabling
                // the controls.
                Task.Run(() =>
                {
                    EnumerateExternalUsers(MailSuite.Support.Valuestore.UserName, MailSuite.Support.Valuestore.Password);
                });
            } catch (Exception ex) {
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnRefresh_Click", ex.Message);
            }
        }

        /// <summary>
        /// Builds a new snapshot. The next SessionID is read, all user pages are downloaded, and
        /// each account whose principal name contains "#ext#" is inserted under that SessionID with
        /// one shared timestamp.
        /// </summary>
        private void EnumerateExternalUsers(string UserName, string Password) {
            int sessionID;
            object strCheckSessionSts = "";
            string strTemptable = "ExternalDisplayUser_tbl";
            // The "System.DateTime" conversion returns text in "yyyy-MM-dd HH:mm:ss" form. Every
            // row of this run gets the same value, which LoadExternalUsers later reads back to
            // judge the snapshot's age.
            object exDate = ConvertValueToDbtype(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");

            DatabaseSettings oDBsetting = new DatabaseSettings();
            string logFolderPath = getLogFOlder();
            string strPelveraAppFolder = string.Format("{0}\\{1}\\{2}.XML", logFolderPath, "Pelvera Office 365 Management Suite Settings", "ServerSettings");

            string userName = string.Empty, SStime = string.Empty, strDataLocation = string.Empty;
            short IsConfigured = 0; short strType = 0;
            // Connection Establish
            var conn = oDBsetting.GetSqlServerSettingsFromXML(strPelveraAppFolder, ref IsConfigured, ref userName, ref SStime, ref strDataLocation, ref strType, MailSuite.Support.Valuestore.TenantName);

            if (strType == 0) {
                OleDbConnection connNew = (OleDbConnection)conn;
                // MAX over an empty table yields a database null, which leads to SessionID 1
                // below.
                using (OleDbCommand checkSK = new OleDbCommand("select MAX([SessionID]) from " + strTemptable, connNew)) {
                    strCheckSessionSts = checkSK.ExecuteScalar();
                }
            }
            else if (strType == 1) {
                SqlConnection connNew = (SqlConnection)conn;
                using (SqlCommand checkSK = new SqlCommand("select MAX([SessionID]) from " + strTemptable, connNew)) {
                    strCheckSessionSts = checkSK.ExecuteScalar();
                }
            }
            else if (strType == 2) {
                SQLiteConnection connNew = (SQLiteConnection)conn;
                using (SQLiteCommand checkSK = new SQLiteCommand("select MAX([SessionID]) from " + strTemptable, connNew)) {
                    strCheckSessionSts = checkSK.ExecuteScalar();
                }
            }

            // A database null or the initial "" converts to empty text and gives 1; otherwise the
            // number is incremented, for example a largest SessionID of 4 gives 5.
            if (!string.IsNullOrEmpty(strCheckSessionSts.ToString())) {
                sessionID = Int32.Parse(strCheckSessionSts.ToString());
                sessionID = sessionID + 1;
            }
            else
                sessionID = 1;

            try {
                MailSuite.Support.GraphProperties.RootObject properties = new MailSuite.Support.GraphProperties.RootObject();
                List<MailSuite.Support.GraphProperties.PropertyBag> listValue = new List<MailSuite.Support.GraphProperties.PropertyBag>();
                //Get AuthResult From Common class
                string authResult = MailSuite.Support.Common.GetAuthResult();
                HttpClient client = new HttpClient();
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + authResult);
                // The first request goes to the users endpoint under Valuestore.AzureResourceUrl;
                // later requests use the nextPage link from each response.
                string requestURL = Valuestore.AzureResourceUrl + "/beta/users";

                do {
                    // properties starts with no nextPage, so the first pass keeps the base URL.
                    if (!string.IsNullOrEmpty(properties.nextPage)) {
                        requestURL = properties.nextPage;
                    }

                    // .Result waits for the response; this method runs on a worker task, so the UI
                    // thread is not held.
                    HttpResponseMessage myWebResponse = client.GetAsync(requestURL, HttpCompletionOption.ResponseContentRead).Result;
                    string strResponse = myWebResponse.Content.ReadAsStringAsync().Result;
                    try {
                        // A failed status is logged along with the body, and parsing still goes
                        // ahead. If that parse or the loop below throws, the outer catch logs it
                        // and re-enables the controls.
                        if (!myWebResponse.IsSuccessStatusCode) {
                            ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateExternalUsers", myWebResponse.ReasonPhrase);
                            ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateExternalUsers", strResponse);
                        }
                    } catch {
                    }
                    properties = JsonConvert.DeserializeObject<MailSuite.Support.GraphProperties.RootObject>(strResponse);
                    foreach (MailSuite.Support.GraphProperties.PropertyBag propertyBag in properties.value) {
                        try {
                            listValue.Add(propertyBag);
                        } catch (Exception ex) {
                            ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateExternalUsers", ex.Message);
                        }
                    }
                } while (!string.IsNullOrEmpty(properties.nextPage));
                if (listValue.Count > 0) {
                    bool isInserted = false;
                    foreach (MailSuite.Support.GraphProperties.PropertyBag objvl in listValue) {
                        try {
                            // The lower-cased principal name must contain "#ext#". A null
                            // principal name throws here, is logged by the outer per-item catch,
                            // and the loop moves on to the next account.
                            if (objvl.userPrincipalName.ToLower().Contains("#ext#")) {
                                try {
                                    // A null display name is stored as a database null.
                                    object strDisplayName = (object)objvl.displayName ?? DBNull.Value;
                                    object strMailID = (object)objvl.userPrincipalName ?? DBNull.Value;
                                    object strExDate = exDate ?? DBNull.Value;
                                    // The insert names no columns, so the four parameters fill the
                                    // table's columns in order: DisplayName, MailAddress,
                                    // SessionID, Refreshed On.
                                    string strQuery = "Insert into " + strTemptable + " Values(@DisplayName, @MailAddress, @SessionID, @RefreshedOn)";
                                    if (strType == 0) {
                                        OleDbConnection nnew = (OleDbConnection)conn;
                                        using (OleDbCommand query = new OleDbCommand(strQuery, nnew)) {
                                            query.Parameters.AddWithValue("@DisplayName", strDisplayName);
                                            query.Parameters.AddWithValue("@MailAddress", strMailID);
                                            query.Parameters.AddWithValue("@SessionID", sessionID);
                                            query.Parameters.AddWithValue("@RefreshedOn", strExDate);
                                            query.ExecuteNonQuery();
                                        }
                                    }
                                    else if (strType == 1) {
                                        SqlConnection nnew = (SqlConnection)conn;
                                        using (SqlCommand query = new SqlCommand(strQuery, nnew)) {
                                            query.Parameters.AddWithValue("@DisplayName", strDisplayName);
                                            query.Parameters.AddWithValue("@MailAddress", strMailID);
                                            query.Parameters.AddWithValue("@SessionID", sessionID);
                                            query.Parameters.AddWithValue("@RefreshedOn", strExDate);
                                            query.ExecuteNonQuery();
                                        }
                                    }
                                    else if (strType == 2) {
                                        SQLiteConnection nnew = (SQLiteConnection)conn;
                                        using (SQLiteCommand query = new SQLiteCommand(strQuery, nnew)) {
                                            query.Parameters.AddWithValue("@DisplayName", strDisplayName);
                                            query.Parameters.AddWithValue("@MailAddress", strMailID);
                                            query.Parameters.AddWithValue("@SessionID", sessionID);
                                            query.Parameters.AddWithValue("@RefreshedOn", strExDate);
                                            query.ExecuteNonQuery();
                                        }
                                    }
                                    // Set after the provider branch of any one account completes
                                    // without throwing, so a single stored account is enough to
                                    // trigger the reload below.
                                    isInserted = true;
                                } catch (Exception ex) {
                                    ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateExternalUsers - foreach", ex.Message);
                                }
                            }
                        } catch (Exception ex) {
                            ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateExternalUsers", ex.Message);
                        }
                    }
                    // The new rows are 0 days old, so LoadExternalUsers shows them whenever
                    // Valuestore.DataRetentionSettings is above zero.
                    if (isInserted)
                        LoadExternalUsers();
                    else
                        GetAllEnable();
                }
            } catch (Exception ex) {
                // Any failure in fetching or parsing ends here, and the controls come back so the
                // user can retry with Refresh.
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateExternalUsers - PsCredentials", ex.Message);
                GetAllEnable();
            }
        }

        //Loading External Users to Grid
        public void LoadExternalUsers() {
            // Shows the newest snapshot if it is recent enough; otherwise EnumerateExternalUsers
            // rebuilds it and calls back here. It runs on worker threads, so UI changes go through
            // the dispatcher.
            try {
                string strTblName = "ExternalDisplayUser_tbl";
                DataTable grdTable = new DataTable();
                object strSn = "";

                DatabaseSettings oDBsetting = new DatabaseSettings();
                string logFolderPath = getLogFOlder();
                string strPelveraAppFolder = string.Format("{0}\\{1}\\{2}.XML", logFolderPath, "Pelvera Office 365 Management Suite Settings", "ServerSettings");

                string userName = string.Empty, SStime = string.Empty, strDataLocation = string.Empty;
                short IsConfigured = 0; short strType = 0;

                //Connect to DB
                var connection = oDBsetting.GetSqlServerSettingsFromXML(strPelveraAppFolder, ref IsConfigured, ref userName, ref SStime, ref strDataLocation, ref strType, MailSuite.Support.Valuestore.TenantName);
                // Pauses the calling worker thread for one second before the table is touched.
                Thread.Sleep(1000);

                //Chk the Table and Create if not ready
                if (strType == 0) {
                    OleDbConnection source = (OleDbConnection)connection;
                    SqlConnection sqlConn = new SqlConnection();
                    SQLiteConnection sqlConnLite = new SQLiteConnection();
                    // The check takes one connection per provider; only the one picked by the last
                    // argument is used, and the other, unopened ones are ignored.
                    bool isTable = DoesTableExistInDatabase(strTblName, sqlConn, source, sqlConnLite, 0);
                    if (!isTable) {
                        // Access column types; "Refreshed On" contains a space, so it is always
                        // written in brackets.
                        using (OleDbCommand command = new OleDbCommand(@"CREATE TABLE [" + strTblName + "] " + "([DisplayName] LONGTEXT, [MailAddress] LONGTEXT, [SessionID] integer, [Refreshed On] datetime)", source)) {
                            command.ExecuteNonQuery();
                            //Create New Table
                        }
                    }
                    else {
                        //Get sessionID
                        using (OleDbCommand comm = new OleDbCommand("select MAX([SessionID]) from " + strTblName, source)) {
                            strSn = comm.ExecuteScalar();
                        }
                    }
                }
                else if (strType == 1) {
                    SqlConnection source = (SqlConnection)connection;
                    OleDbConnection sqlConn = new OleDbConnection();
                    SQLiteConnection sqlConnLite = new SQLiteConnection();
                    // Same check against SQL Server, where the table name is looked up in
                    // sys.tables.
                    bool isTable = DoesTableExistInDatabase(strTblName, source, sqlConn, sqlConnLite, 1);
                    if (!isTable) {
                        using (SqlCommand command = new SqlCommand(@"CREATE TABLE " + strTblName + " " + "([DisplayName] [nvarchar](max) NULL, [MailAddress] [nvarchar](max) NULL, [SessionID] [int] NULL, [Refreshed On] [datetime] NULL)", source)) {
                            command.ExecuteNonQuery();
                            //Create New Table
                        }
                    }
                    else {
                        using (SqlCommand comm = new SqlCommand("select MAX([SessionID]) from " + strTblName, source)) {
                            strSn = comm.ExecuteScalar();
                        }
                    }
                }
                else if (strType == 2) {
                    SqlConnection sqlConn = new SqlConnection();
                    OleDbConnection source = new OleDbConnection();
                    SQLiteConnection conn = (SQLiteConnection)connection;
                    bool isTable = DoesTableExistInDatabase(strTblName, sqlConn, source, conn, 2);
                    if (!isTable) {
                        // Same schema for SQLite; the "Refreshed On" column is the one whose last
                        // value decides freshness below.
                        using (SQLiteCommand command = new SQLiteCommand(@"CREATE TABLE " + strTblName + " " + "([DisplayName] [nvarchar] NULL, [MailAddress] [nvarchar] NULL, [SessionID] [int] NULL, [Refreshed On] [datetime] NULL)", conn)) {
                            command.ExecuteNonQuery();
                            //Create New Table
                        }
                    }
                    else {
                        using (SQLiteCommand comm = new SQLiteCommand("select MAX([SessionID]) from " + strTblName, conn)) {
                            strSn = comm.ExecuteScalar();
                        }
                    }
                }

                // Empty text means a new table or a table with no rows, and both cases lead
                // straight to enumeration.
                if (!string.IsNullOrEmpty(strSn.ToString()))
                {
                    //Check Session and Expire date
                    if (strType == 0) {
                        OleDbConnection source = (OleDbConnection)connection;
                        // The largest SessionID is unboxed as an int and placed directly in the
                        // query text.
                        using (OleDbCommand comm = new OleDbCommand("select * from " + strTblName + " where [SessionID] = " + (int)strSn, source)) {
                            using (OleDbDataAdapter adapter = new OleDbDataAdapter(comm)) {
                                adapter.Fill(grdTable);
                            }
                        }
                    }
                    else if (strType == 1) {
                        SqlConnection source = (SqlConnection)connection;
                        using (SqlCommand comm = new SqlCommand("select * from " + strTblName + " where [SessionID] = " + (int)strSn, source)) {
                            using (SqlDataAdapter adapter = new SqlDataAdapter(comm)) {
                                adapter.Fill(grdTable);
                            }
                        }
                    }
                    else if (strType == 2) {
                        SQLiteConnection source = (SQLiteConnection)connection;
                        // The SQLite branch parses the value's text rather than unboxing it as an
                        // int.
                        using (SQLiteCommand comm = new SQLiteCommand("select * from " + strTblName + " where [SessionID] = " + Int32.Parse(strSn.ToString()), source)) {
                            using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(comm)) {
                                adapter.Fill(grdTable);
                            }
                        }
                    }
                    if (grdTable.Rows.Count != 0) {
                        // All rows of one session carry the same timestamp, so the last row's
                        // "Refreshed On" gives the snapshot's age.
                        string lastSavedDate = grdTable.Rows[grdTable.Rows.Count - 1].Field<DateTime>("Refreshed On").ToString();
                        // Only whole days count. For example, with a retention of 7, a snapshot 6
                        // days and 23 hours old is shown, and one 7 days old is rebuilt.
                        if ((DateTime.Now - Convert.ToDateTime(lastSavedDate)).Days < MailSuite.Support.Valuestore.DataRetentionSettings) {
                            // The snapshot size is recorded so that ticking every row can tick
                            // select-all.
                            AllSelectCount = grdTable.Rows.Count;
                            ObservableCollection<ListViewProperties> lstFillValues = new ObservableCollection<ListViewProperties>();
                            foreach(DataRow dRow in grdTable.Rows) {
                                ListViewProperties lstList = new ListViewProperties()
                                {
                                    isNotify = false,
                                    EmailAddress = dRow["MailAddress"].ToString(),
                                    DisplayName = dRow["DisplayName"].ToString(),
                                };
                                lstFillValues.Add(lstList);
                            }
                            // The list and the label belong to the UI thread, so both updates are
                            // queued there. grdTable and lstFillValues are captured by the
                            // closure.
                            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                            {
                                // The label shows the snapshot timestamp with the month written as
                                // a name, in invariant culture.
                                lblDataCollection.Content = grdTable.Rows[grdTable.Rows.Count - 1].Field<DateTime>("Refreshed On").ToString("MMMM dd, yyy HH:mm:ss", CultureInfo.InvariantCulture);
                                lvwUserDisplay.ItemsSource = lstFillValues;
                            }));
                            // Queued on the same dispatcher after the list update, so the list is
                            // filled before the controls reappear.
                            GetAllEnable();
                        }
                        else {
                            //Enumerate External Users and Update in DB
                            EnumerateExternalUsers(MailSuite.Support.Valuestore.UserName, MailSuite.Support.Valuestore.Password);
                        }
                    }
                }
                else {
                    //Enumerate External Users and Update in DB
                    EnumerateExternalUsers(MailSuite.Support.Valuestore.UserName, MailSuite.Support.Valuestore.Password);
                }
            } catch (Exception ex) {
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadExternalUsers - End", ex.Message);
            }
        }

        private void GetAllEnable() {
            // Queued through the dispatcher, so worker threads can call it. It shows the list and
            // enables search, the options, select-all and the buttons, and hides the loading
            // panel.
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                stckSearch.IsEnabled = true;
                lvwUserDisplay.Visibility = Visibility.Visible;
                chkSite.IsEnabled = true;
                chkList.IsEnabled = true;
                ChkSelectAll.IsEnabled = true;
                stckButton.IsEnabled = true;
                ldgRotatingPanel.Visibility = Visibility.Collapsed;
            }));
        }

        private void GetAllDisable() {
            // The reverse of GetAllEnable, used while a load or refresh is running; also queued,
            // so it can be called from any thread.
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                stckSearch.IsEnabled = false;
                lvwUserDisplay.Visibility = Visibility.Collapsed;
                chkSite.IsEnabled = false;
                chkList.IsEnabled = false;
                ChkSelectAll.IsEnabled = false;
                stckButton.IsEnabled = false;
                ldgRotatingPanel.Visibility = Visibility.Visible;
            }));
        }

        /// <summary>
        /// Click comes only from user interaction, not from IsChecked set in code. The box's
        /// Content text is the option name added to or removed from lstOption.
        /// </summary>
        private void SiteList_Click(object sender, RoutedEventArgs e) {
            try {
                var _check = (CheckBox)sender;
                if (_check.IsChecked == true) {
                    lstOption.Add(_check.Content.ToString());
                }
                else if (_check.IsChecked == false) {
                    lstOption.Remove(_check.Content.ToString());
                }
                // For example, unticking "Lists" while "Sites" is already unticked empties the
                // list, which brings back both options.
                if (lstOption.Count == 0) {
                    System.Windows.MessageBox.Show("Atleast one option is required.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    // The Click handler is detached while Sites and Lists are re-ticked in code, and
                    // the list is reset to both options.
                    _check.Click -= SiteList_Click;
                    chkSite.IsChecked = true;
                    chkList.IsChecked = true;
                    _check.Click += SiteList_Click;
                    lstOption.Add("Sites");
                    lstOption.Add("Lists");
                }
            } catch (Exception ex) {
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "SiteList_Click", ex.Message);
            }
        }

        /// <summary>
        /// Returns true when the system default proxy has a non-empty address URI; any exception,
        /// such as a missing address, gives false.
        /// </summary>
        private bool getproxy() {
            bool blnProxy = false;
            try {
                if (WebProxy.GetDefaultProxy().Address.AbsoluteUri != string.Empty) {
                    blnProxy = true;
                }
            } catch (Exception ex) {
                blnProxy = false;
            }
            return blnProxy;
        }

        /// <summary>
        /// Turns a value into the form used for the named .NET type. Nulls become the matching
        /// System.Data.SqlTypes null, and dates, numbers stored as text and Guids become strings.
        /// If a parse throws, the value as it stood before the switch is returned.
        /// </summary>
        private object ConvertValueToDbtype(object fieldValue, string dbfldType) {
            object strVal = fieldValue;
            try {
                if (fieldValue != null) {
                    // For "System.String", single quotes are doubled, for example O'Neil becomes
                    // O''Neil; the default case then returns it as text.
                    if (dbfldType == "System.String") {
                        if (fieldValue.ToString().Contains("'") == true) {
                            fieldValue = fieldValue.ToString().Replace("'", "''");
                        }
                    }
                }
            } catch (Exception ex) {
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog("GetConfiguration", "convertvaluetodbtype_singlequote", ex.Message);
            }
            // strVal takes the value after the quote step; if a case below throws before
            // assigning, this is what is returned.
            strVal = fieldValue;
            try {
                switch (dbfldType) {
                    case "System.Int64":
                        if (fieldValue == null) {
                            strVal = SqlInt64.Null;
                        }
                        else {
                            // Both commas and dots are removed before parsing, for example "1,234"
                            // gives 1234 and "12.5" gives 125.
                            if (fieldValue.ToString().Contains(',') == true) {
                                fieldValue = fieldValue.ToString().Replace(",", "");
                            }
                            if (fieldValue.ToString().Contains('.') == true) {
                                fieldValue = fieldValue.ToString().Replace(".", "");
                            }
                            strVal = Int64.Parse(fieldValue.ToString());
                        }
                        break;
                    case "System.Byte[]":
                        if (fieldValue == null) {
                            strVal = SqlBytes.Null;
                        }
                        else {
                            // The ASCII bytes of the text are used unless the value is already a
                            // byte array, which is then returned as it is.
                            strVal = System.Text.ASCIIEncoding.ASCII.GetBytes(fieldValue.ToString());
                            strVal = fieldValue as byte[] ?? (byte[])strVal;
                        }
                        break;
                    case "System.Boolean":
                        if (fieldValue == null) {
                            strVal = SqlBoolean.Null;
                        }
                        else {
                            // "yes" and "1" map to true, "no" and "0" to false; other text goes to
                            // Boolean.Parse, which accepts only true or false in any letter case.
                            if (fieldValue.ToString().ToLower() == "yes") {
                                fieldValue = "true";
                            }
                            if (fieldValue.ToString().ToLower() == "no") {
                                fieldValue = "false";
                            }
                            if (fieldValue.ToString().ToLower() == "1") {
                                fieldValue = "true";
                            }
                            if (fieldValue.ToString().ToLower() == "0") {
                                fieldValue = "false";
                            }
                            strVal = Boolean.Parse(fieldValue.ToString());
                        }
                        break;
                    case "System.DateTime":
                        // A null date leaves strVal null instead of a SqlTypes null.
                        if (fieldValue == null) {

                        }
                        else {
                            // Parsed with invariant culture and returned as "yyyy-MM-dd HH:mm:ss"
                            // text; the Format call that follows keeps it the same.
                            strVal = Convert.ToDateTime(fieldValue, CultureInfo.InvariantCulture).ToString(("yyyy-MM-dd HH:mm:ss"));
                            strVal = String.Format("{0}", strVal);
                        }
                        break;
                    case "System.DateTimeOffset":
                        if (fieldValue == null) {
                            strVal = SqlDateTime.Null;
                        }
                        else {
                            strVal = Convert.ToDateTime(fieldValue, CultureInfo.InvariantCulture).ToString(("yyyy-MM-dd HH:mm:ss"));
                            strVal = String.Format("{0}", strVal);
                        }
                        break;
                    case "System.Decimal":
                        if (fieldValue == null) {
                            strVal = SqlDecimal.Null;
                        }
                        else {
                            // Commas are treated as thousands separators and dropped, and the
                            // invariant parse reads the dot as the decimal point, for example
                            // "1,234.5" gives 1234.5.
                            if (fieldValue.ToString().Contains(',') == true) {
                                fieldValue = fieldValue.ToString().Replace(",", "");
                            }
                            strVal = Decimal.Parse(fieldValue.ToString(), CultureInfo.InvariantCulture);
                        }
                        break;
                    case "System.Double":
                        if (fieldValue == null) {
                            strVal = SqlDouble.Null;
                        }
                        else {
                            if (fieldValue.ToString().Contains(',') == true) {
                                fieldValue = fieldValue.ToString().Replace(",", "");
                            }
                            strVal = Double.Parse(fieldValue.ToString(), CultureInfo.InvariantCulture);
                        }
                        break;
                    case "System.Int32":
                        if (fieldValue == null) {
                            // Same rules as Int64: commas and dots are removed, so "7.0" parses as
                            // 70.
                            strVal = SqlInt32.Null;
                        }
                        else {
                            if (fieldValue.ToString().Contains(',') == true) {
                                fieldValue = fieldValue.ToString().Replace(",", "");
                            }
                            if (fieldValue.ToString().Contains('.') == true) {
                                fieldValue = fieldValue.ToString().Replace(".", "");
                            }
                            strVal = Int32.Parse(fieldValue.ToString());
                        }
                        break;
                    case "System.Single":
                        if (fieldValue == null) {
                            strVal = SqlSingle.Null;
                        }
                        else {
                            // Unlike Decimal and Double, this parse uses the current culture, and
                            // the result is returned as text.
                            strVal = Single.Parse(fieldValue.ToString());
                            strVal = String.Format("{0}", strVal);
                        }
                        break;
                    case "System.Int16":
                        if (fieldValue == null) {
                            strVal = SqlInt16.Null;
                        }
                        else {
                            if (fieldValue.ToString().Contains(',') == true) {
                                fieldValue = fieldValue.ToString().Replace(",", "");
                            }
                            if (fieldValue.ToString().Contains('.') == true) {
                                fieldValue = fieldValue.ToString().Replace(".", "");
                            }
                            strVal = Int16.Parse(fieldValue.ToString());
                        }
                        break;
                    case "System.TimeSpan":
                        if (fieldValue == null) {
                            // A null time span becomes TimeSpan.Zero rather than a database null.
                            strVal = TimeSpan.Zero;
                        }
                        else {
                            strVal = TimeSpan.Parse(fieldValue.ToString());
                            strVal = String.Format("{0}", strVal);
                        }
                        break;
                    case "System.Byte":
                        if (fieldValue == null) {
                            strVal = SqlByte.Null;
                        }
                        else {
                            strVal = Byte.Parse(fieldValue.ToString());
                            strVal = String.Format("{0}", strVal);
                        }
                        break;
                    case "System.Guid":
                        if (fieldValue == null) {
                            strVal = SqlGuid.Null;
                        }
                        else {
                            // A valid Guid is returned as its standard text form.
                            strVal = Guid.Parse(fieldValue.ToString());
                            strVal = String.Format("{0}", strVal);
                        }
                        break;
                    default:
                        // A null value of any unlisted type becomes SqlString.Null; anything else
                        // is returned as text.
                        if (fieldValue == null) {
                            strVal = SqlString.Null;
                        }
                        else {
                            strVal = fieldValue;
                            strVal = String.Format("{0}", strVal);
                        }
                        break;
                }
            } catch (Exception ex) {
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog("getinventory", "ConvertValueToDbType", ex.Message);
            }
            return strVal;
        }

        /// <summary>
        /// DBType picks which connection is consulted (0 OleDb, 1 SQL Server, anything else
        /// SQLite). That connection must be non-null and open, or the result is false; errors are
        /// logged and also give false.
        /// </summary>
        public static bool DoesTableExistInDatabase(string TableName, SqlConnection connection, OleDbConnection oledbconn, SQLiteConnection sqliteConn, short DBType) {
            bool doesTableExists = false;
            object sTable = null;
            try {
                if (DBType == 0)//MSAccess
                {
                    if (oledbconn != null && oledbconn.State == ConnectionState.Open) {
                        DataTable schema = null;
                        // The OleDb schema table lists tables and views; a match needs TABLE_TYPE
                        // "TABLE" and the exact name.
                        schema = oledbconn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);
                        for (int i = 0; i < schema.Rows.Count; i++) {
                            if (schema.Rows[i].ItemArray[schema.Columns.IndexOf("TABLE_TYPE")].ToString() == "TABLE" && schema.Rows[i].ItemArray[schema.Columns.IndexOf("TABLE_NAME")].ToString() == TableName) {
                                doesTableExists = true;
                                break;
                            }
                        }
                    }
                }
                else if (DBType == 1)//SQLServer
                {
                    if (connection != null && connection.State == System.Data.ConnectionState.Open) {
                        // The name is wrapped by Quotes; a hit returns that name, which is
                        // compared with the requested one.
                        SqlCommand cmd = new SqlCommand("SELECT name FROM SYS.TABLES WHERE [name]=" + Quotes(TableName), connection);
                        sTable = cmd.ExecuteScalar();
                        cmd.Dispose();
                        if (sTable != null && TableName.CompareTo(sTable) == 0)
                            doesTableExists = true;
                    }
                }
                else//SQLite
                {
                    if (sqliteConn != null && sqliteConn.State == System.Data.ConnectionState.Open) {
                        // SQLite keeps its tables in sqlite_master; here the quoting comes from
                        // Common.Quotes.
                        SQLiteCommand cmdlite = new SQLiteCommand(string.Format("SELECT name FROM sqlite_master WHERE type = 'table' and name = {0} ORDER BY 1", MailSuite.Support.Common.Quotes(TableName)), sqliteConn);
                        sTable = cmdlite.ExecuteScalar();
                        cmdlite.Dispose();
                        if (sTable != null && TableName.CompareTo(sTable) == 0)
                            doesTableExists = true;
                    }
                }
            } catch (Exception ex) {
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog("SitePermissionUsrCtrl", "DoesTableExistsInDatabase()", ex.Message);
            }
            return doesTableExists;
        }

        /// <summary>
        /// Works out the folder that holds the settings subfolder. A fixed config folder under the
        /// common application data folder is created if missing. Without a settings.xml there, a
        /// folder under the common documents folder is used; otherwise the Location of the last
        /// AppdataFolder element wins.
        /// </summary>
        public static string getLogFOlder() {
            string getlog_folder = string.Empty;
            try {
                string myFolder = string.Format(@"{0}\{1}\{2}\{3}\{4}", Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "1x", "Config");
                if (!Directory.Exists(myFolder)) {
                    Directory.CreateDirectory(myFolder);
                }
                string strXmlPath = string.Format(@"{0}\{1}", myFolder, "settings.xml");
                if (File.Exists(strXmlPath) == false) {
                    getlog_folder = string.Format(@"{0}\{1}", Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments), @"Pelvera Office 365 Management Suite");
                }
                else {
                    XDocument doc = XDocument.Load(strXmlPath);
                    // Each AppdataFolder element overwrites the result; one without a Location
                    // child is logged and skipped.
                    foreach (XElement appfolder in doc.Descendants("AppdataFolder")) {
                        try {
                            getlog_folder = appfolder.Element("Location").Value;
                        } catch (Exception ex) {
                            ErrorLogWriter.ActiveErrorLogWriter.WriteToLog("UserSitePicker", "getlogfolder - I", ex.Message);
                        }
                    }
                }
                // The chosen folder is created if absent. When no Location was found, the path is
                // empty and creating it throws; the outer catch logs that, and the empty string is
                // returned.
                if (!Directory.Exists(getlog_folder)) {
                    Directory.CreateDirectory(getlog_folder);
                }

            } catch (Exception ex) {
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog("UserSitePicker", "getlogfolder - II", ex.Message);
            }
            return getlog_folder;
        }

        /// <summary>
        /// Wraps text in single quotes and doubles any inside, for example a'b becomes 'a''b'; null
        /// or empty input gives an empty string without quotes.
        /// </summary>
        public static string Quotes(string varData) {
            if (!string.IsNullOrEmpty(varData)) {
                return "'" + varData.Replace("'", "''") + "'";
            }
            return "";
        }

        /// <summary>
        /// Searches the visual tree depth-first and returns the first element of the requested type
        /// whose Name equals name exactly. A child of that type with another name is searched below
        /// like any other, and null means no match anywhere.
        /// </summary>
        public childItem FindVisualChild<childItem>(DependencyObject obj, string name)
    where childItem : DependencyObject {
            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(obj); i++) {
                DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is childItem && ((childItem)child as FrameworkElement).Name.Equals(name))
                    return (childItem)child;
                else {
                    childItem childOfChild = FindVisualChild<childItem>(child, name);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }
    }
}

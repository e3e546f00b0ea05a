/*
 * Lets the user pick users and groups into a list, pick mailboxes, and see each mailbox's
 * top-level folders as a checkbox tree whose checked entries are kept in
 * MailboxFolderIDCollection. Get Folders caps the picked mailboxes by the license limit from
 * CheckEval, then runs Getfolderbytypes on a BackgroundWorker. For each mailbox it reads the
 * latest session of the Cache_MailboxFolders table from Access (OLE DB), SQL Server or SQLite, as
 * chosen by Valuestore.DBType. If those rows are under four days old, the tree is built from them;
 * otherwise Exchange Web Services is set up once and GetMailboxGeneral lists the folders live,
 * adds the nodes and writes new cache rows under the next session index. Get Folder Properties
 * runs GetdbExportData on a second worker, which re-reads every mailbox in the tree live. The
 * connection fields, exchgService, newClass, sessionIndex and xdtReport are shared by these steps,
 * and the IsBusy check keeps the two workers from running at once.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using System.Management.Automation;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Win32;
using Pelvera.Office.Application.Logging;
using Pelvera.Office.Application.UI;
using Application = System.Windows.Application;
using CheckBox = System.Windows.Controls.CheckBox;
using CredentialCache = System.Net.CredentialCache;
using DataTable = System.Data.DataTable;
using ExchangeMailExtractor;
using ListViewItem = System.Windows.Controls.ListViewItem;
using MailSuite.Support;
using TextBox = System.Windows.Controls.TextBox;
using WebProxy = System.Net.WebProxy;
using static MailSuite.Support.Valuestore;

namespace MailboxPermission
{
    /// <summary>
    /// Interaction logic for PgMBFoldUserMailbox.xaml
    /// </summary>
    public partial class PgMBFoldUserMailbox : Page
    {
        /// <summary>
        /// Passed as the category to most ErrorLog writes on this page; the two insert helpers and
        /// convertvaluetodbtype log under other keys instead.
        /// </summary>
        private const string _logKeyName = "MailboxPermissions"; // Used in Log File
        private const string _strZeroMbxSelMsg = "No mailbox object added. Click 'Add...' to select mailbox objects to set the permissions to the Mailbox.";
        #region " Variables Declaration "

        /// <summary>
        /// Variable for Status bar control.
        /// </summary>

        private ProcessStatusUpdater _myStatusUpdater;
        /// <summary>
        /// The is cancelled
        /// </summary>
        public bool isCancelled = false;
        /// <summary>
        /// The x dt report
        /// </summary>
        DataTable xdtReport = null;
        /// <summary>
        /// The session index
        /// </summary>
        int sessionIndex = 0;
        /// <summary>
        /// The SQL connection
        /// </summary>
        public System.Data.SqlClient.SqlConnection connection = null;
        /// <summary>
        /// The oledbconn
        /// </summary>
        public OleDbConnection oledbconn = null;
        /// <summary>
        /// The sqlite c onn
        /// </summary>
        public SQLiteConnection sqliteCOnn = null;
        /// <summary>
        /// The exchange service object
        /// </summary>
        private ExchangeService exchgService = new ExchangeService();
        /// <summary>
        /// Static, so every instance of this page shares it. The key is a display name and the
        /// value is a one-element array holding "Users" or "Group". Both add handlers use that tag
        /// to replace only their own kind of entry, and both pass the dictionary to their picker as
        /// the previous selection.
        /// </summary>
        public static Dictionary<string, string[]> MailboxUsers = new Dictionary<string, string[]>();
        /// <summary>
        /// The mailbox folder selection
        /// </summary>
        public List<string> MailboxFolderSelection = new List<string>();
        /// <summary>
        /// The mailbox folder identifier collection
        /// </summary>
        public Dictionary<string, String[]> MailboxFolderIDCollection = new Dictionary<string, String[]>();
        /// <summary>
        /// The background worker
        /// </summary>
        BackgroundWorker bw = new BackgroundWorker();
        /// <summary>
        /// The background worker2
        /// </summary>
        BackgroundWorker bw2 = new BackgroundWorker();
        /// <summary>
        /// The x now
        /// </summary>
        DateTime xnow = DateTime.Now;
        /// <summary>
        /// The dt component format
        /// </summary>
        DataTable dtReport = new DataTable();
        /// <summary>
        /// The class new o exchangemail
        /// </summary>
        private ExchangeMail newClass = new ExchangeMail();

        /// <summary>
        /// Initializes a new instance of the <see cref="PgMBFoldUserMailbox"/> class.
        /// </summary>
        public PgMBFoldUserMailbox()
        {
            // Builds the controls declared in the XAML part of this class, such as lstMailboxes,
            // trvReport, pnlSearchContent and the buttons that the handlers below switch on and
            // off.
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; }
        /// <summary>
        /// Gets or sets the email address.
        /// </summary>
        /// <value>
        /// The email address.
        /// </value>
        public string EmailAddress { get; set; }
        /// <summary>
        /// Gets or sets the recipient collection.
        /// </summary>
        /// <value>
        /// The recipient collection.
        /// </value>
        public Dictionary<string, string[]> RecipientCollection { get; set; }
        /// <summary>
        /// Gets or sets the mailbox collection.
        /// </summary>
        /// <value>
        /// The mailbox collection.
        /// </value>
        public Dictionary<string, string[]> MailboxCollection { get; set; }
        /// <summary>
        /// Gets or sets the type of the account.
        /// </summary>
        /// <value>
        /// The type of the account.
        /// </value>
        public string AccountType { get; set; }
        /// <summary>
        /// Gets or sets the mailbox folder collection.
        /// </summary>
        /// <value>
        /// The mailbox folder collection.
        /// </value>
        public Dictionary<string, string[]> MailboxFolderCollection { get; set; }

        #endregion
        #region "ADD MAILBOX CLICK (FUCTION) "

        /// <summary>
        /// Handles the Click event of the btnAdd control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // The user picker is shown modally with the stored credentials; its result is read
            // from Recipientcollection only after ShowDialog returns.
            UserPickerWindow userAdd = new UserPickerWindow();
            userAdd.Reports = 5;
            System.Windows.Forms.Application.EnableVisualStyles();
            // Owning the dialog to the main window keeps it above that window while it is open.
            userAdd.Owner = Application.Current.MainWindow;
            userAdd.UserName = Valuestore.UserName;
            userAdd.Password = Valuestore.Password;
            // The static dictionary itself is passed, so the picker sees entries added by both
            // this handler and the group handler.
            userAdd.UserSelectionColl = MailboxUsers;
            userAdd.ShowDialog();
            // Set before the result is checked, so AccountType becomes "Users" even when the
            // dialog returns nothing.
            AccountType = "Users";
            // A null or empty result leaves the list and MailboxUsers unchanged; only the Remove
            // button state is refreshed below.
            if (userAdd.Recipientcollection != null)
            {
                if (userAdd.Recipientcollection.Count > 0)
                {
                    RecipientCollection = userAdd.Recipientcollection;
                    // A new user pick replaces the earlier one. Keys tagged "Users" that are still
                    // in the list box are collected first and removed in a second loop, because
                    // removing from MailboxUsers while enumerating it would throw. Group entries
                    // are kept.
                    var ListRemove = new List<string>();
                    if (MailboxUsers.Count > 0)
                    {
                        foreach (var Delitem in MailboxUsers)
                        {
                            if (Delitem.Value[0] == AccountType && lstMailboxes.Items.Contains(Delitem.Key))
                            {
                                ListRemove.Add(Delitem.Key);
                            }
                        }
                    }
                    foreach (var str in ListRemove)
                    {
                        lstMailboxes.Items.Remove(str);
                        MailboxUsers.Remove(str);
                    }

                    // Each key is a display name and the first element of its value is the e-mail
                    // address. Entries with an empty array are skipped, and a name already in the
                    // list, for example one added as a group, is not added twice.
                    foreach (var it in userAdd.Recipientcollection)
                    {
                        var arr = it.Value;
                        if (arr.Length != 0)
                        {
                            // This Name property hides the element's own Name, so assigning it
                            // does not rename the page. After the loop, Name and EmailAddress hold
                            // only the last entry added.
                            Name = it.Key;
                            EmailAddress = arr[0];
                            if (Name != null)
                            {
                                if (!lstMailboxes.Items.Contains(Name))
                                {
                                    lstMailboxes.Items.Add(Name);
                                    // Only the account type is stored. The e-mail address stays in
                                    // RecipientCollection, which holds the latest picker result
                                    // alone.
                                    MailboxUsers[Name] = new string[] { AccountType };
                                }
                            }
                        }
                    }
                }
            }
            // Remove is enabled only while the list holds at least one entry.
            if (lstMailboxes.Items.Count == 0)
            {
                btnRemove.IsEnabled = false;
            }
            else
            {
                btnRemove.IsEnabled = true;
            }
            userAdd = null;
        }
        /// <summary>
        /// Clears the mailbox list.
        /// </summary>
        /// <param name="listView">The list view.</param>
        private void ClearMailboxList(System.Windows.Controls.ListView listView)
        {
            // Clears lstMailboxes whatever list is passed in; MailboxUsers and RecipientCollection
            // keep their entries.
            lstMailboxes.Items.Clear();
        }
        /// <summary>
        /// Handles the Click event of the btnRemove control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is removed unless the list has items and at least one of them is selected.
            if (lstMailboxes.Items.Count > 0 && lstMailboxes.SelectedItems.Count > 0)
            {
                int intItemsCount = 0;
                if (lstMailboxes.SelectedItems.Count > 0)
                {
                    // Runs once for each item that was selected when the loop started. Each pass
                    // reads SelectedIndex and SelectedItem as they are at that moment, drops that
                    // name from both dictionaries and removes it from the list by index.
                    for (int i = lstMailboxes.SelectedItems.Count, j = 0; j < i; j++)
                    {
                        intItemsCount = lstMailboxes.SelectedIndex;
                        MailboxUsers.Remove(lstMailboxes.SelectedItem.ToString());
                        // RecipientCollection holds only the most recent picker result, so
                        // removing a name that came from an earlier pick changes nothing there.
                        RecipientCollection.Remove(lstMailboxes.SelectedItem.ToString());
                        lstMailboxes.Items.RemoveAt(intItemsCount);
                    }
                }
                else
                {
                    intItemsCount = lstMailboxes.SelectedIndex + 1;
                    lstMailboxes.SelectedItem = lstMailboxes.SelectedIndex.ToString();
                    var ItemTobeDelete = lstMailboxes.Items[intItemsCount].ToString();
                    MailboxUsers.Remove(ItemTobeDelete);
                    RecipientCollection.Remove(ItemTobeDelete);
                    lstMailboxes.Items.RemoveAt(intItemsCount);
                }
                // Reselects the entry that moved into the removed position, or the new last entry
                // if the removed one was at the end. Example: with five items, removing index 3
                // leaves four, and 4 > 3, so index 3 is selected; removing index 4 leaves four, 4
                // > 4 is false, so index 3 is selected. An emptied list gets -1, which clears the
                // selection.
                if (lstMailboxes.Items.Count > intItemsCount)
                {
                    lstMailboxes.SelectedIndex = intItemsCount;
                }
                else
                {
                    lstMailboxes.SelectedIndex = intItemsCount - 1;
                }
            }
            if (lstMailboxes.Items.Count > 0)
            {
                btnRemove.IsEnabled = true;
            }
            else
            {
                btnRemove.IsEnabled = false;
            }
        }
        #endregion
        #region "Get Folders"
        /// <summary>
        /// Handles the Click event of the btnGetFolders control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void btnGetFolders_Click(object sender, RoutedEventArgs e)
        {
            // The mailbox picker returns values as four-element arrays. GetMailboxGeneral later
            // reads them in order as e-mail, distinguished name, alias and identity.
            RecipientPicker User = new RecipientPicker();
            User.Reports = 0;
            System.Windows.Forms.Application.EnableVisualStyles();
            User.Description = "Select the desired mailbox(s) for which action has to be performed.";
            User.Text = "Mailbox Picker";
            User.Type = " mailbox(s)";
            User.UserName = Valuestore.UserName;
            User.Password = Valuestore.Password;
            // The previous mailbox selection is passed in; it is null before the first successful
            // pick.
            User.Reciptcoll = MailboxCollection;
            User.ShowDialog();
            #region Get the Allowed Number of Mailboxes To Manage by the License
            bool blnValidate = false;
            #region " Is Valid "
            // CheckEval fills MgrMailboxLimit and gFennodexEvalType; both are read just below.
            CheckEval(false, "Office 365 Manager", "6.2");
            // blnValidate is true only for the FENNODEX_EvalShortTermMT evaluation type that
            // CheckEval stored.
            if (Valuestore.gFennodexEvalType == Valuestore.FENNODEXEvalType.FENNODEX_EvalShortTermMT)
            {
                blnValidate = true;
            }
            else
            {
                blnValidate = false;
            }
            #endregion
            // Counts how many picked mailboxes have been copied, so the count can be compared with
            // MgrMailboxLimit.
            int mbxAdded;
            mbxAdded = 0;
            #endregion
            if (User.Recipientcollection != null)
            {
                if (User.Recipientcollection.Count > 0)
                {
                    #region " Is Valid "
                    // Replaced on every successful pick, so mailboxes from an earlier pick are
                    // dropped.
                    MailboxCollection = new Dictionary<string, string[]>();
                    // With blnValidate true or a nonzero limit, at most MgrMailboxLimit entries
                    // are copied. Example: with a limit of 10 and 12 picked, entries 1 to 10 are
                    // copied, the 11th shows the message and the loop stops. With EvalShortTermMT
                    // and a limit of 0, no entry passes the first test and no message is shown, so
                    // the collection stays empty. Any other type with a limit of 0 takes the whole
                    // pick with no cap.
                    if (blnValidate || Valuestore.MgrMailboxLimit != 0)
                    {
                        foreach (var item in User.Recipientcollection)
                        {
                            if (mbxAdded < MailSuite.Support.Valuestore.MgrMailboxLimit)
                            {
                                // Only the first four values of each pick are copied, so every
                                // picker value must have at least four elements.
                                MailboxCollection.Add(item.Key, new string[] { item.Value[0], item.Value[1], item.Value[2], item.Value[3] });
                                mbxAdded++;
                            }
                            else if (MailSuite.Support.Valuestore.MgrMailboxLimit != 0)
                            {
                                // Shown at most once, because of the break that follows.
                                System.Windows.MessageBox.Show(string.Format("This {0} version allows you to manage {1} mailboxes.", MailSuite.Support.Valuestore.gstrLicenseType, MailSuite.Support.Valuestore.MgrMailboxLimit), "Pelvera Office 365 Management Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Uses the picker's dictionary directly, not a copy.
                        MailboxCollection = User.Recipientcollection;
                    }

                    #endregion
                    // With nothing selected, the old tree stays and the buttons are left as they
                    // were.
                    if (MailboxCollection.Count > 0)
                    {
                        // A loading control replaces the panel contents, and Get Folders stays
                        // disabled until bw_RunWorkerCompleted turns it back on.
                        pnlSearchContent.Visibility = Visibility.Visible;
                        btnGetFolders.IsEnabled = false;
                        UserControlLoading userControlLoading = new UserControlLoading();
                        pnlSearchContent.Children.Clear();
                        pnlSearchContent.Children.Insert(0, userControlLoading);
                        // A new worker is created on each click so that handlers from earlier
                        // clicks are not attached again. btnGetFolderProperties_Click reads this
                        // field's IsBusy state.
                        bw = new BackgroundWorker();
                        bw.DoWork += new DoWorkEventHandler(worker_DoWork);
                        bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
                        // Getfolderbytypes runs on a thread-pool thread. The completion handler is
                        // raised back on the UI thread that started the worker.
                        bw.RunWorkerAsync();
                    }
                }
            }
            User = null;
        }
        /// <summary>
        /// Handles the DoWork event of the worker control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DoWorkEventArgs"/> instance containing the event data.</param>
        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Getfolderbytypes catches its own exceptions, so the completion handler always runs
            // and no error reaches the worker.
            Getfolderbytypes();
        }
        /// <summary>
        /// Gets the highest session index stored in the folder cache table.
        /// </summary>
        private int GetLatestSessionIndex(string tableName)
        {
            // Reuses the latest-session query with no display-name filter, so every row returned
            // carries the largest Session Index, and the first row's value is that index. An empty
            // table, a failed query (logged, empty result) or a non-numeric value all give 0. The
            // connection that matches DBType must already be open.
            DataTable dt;
            // The table name is bracketed for Access and SQLite, and also given the dbo schema for
            // SQL Server.
            if (Valuestore.DBType == (short)Enumerators.DBTypes.MSAccess)
            {
                dt = getRecordsFromSql("[" + tableName + "]", oledbconn, "");
            }
            else if (Valuestore.DBType == (short)Enumerators.DBTypes.SQLServer)
            {
                dt = getRecordsFromSql("[dbo].[" + tableName + "]", connection, "");
            }
            else
            {
                dt = getRecordsFromSql("[" + tableName + "]", sqliteCOnn, "");
            }
            int index = 0;
            if (dt.Rows.Count > 0)
            {
                int.TryParse(dt.Rows[0]["Session Index"].ToString(), out index);
            }
            return index;
        }
        /// <summary>
        /// Splits a "mailbox,e-mail" tag at its last comma.
        /// </summary>
        private static string[] SplitTag(string tag)
        {
            // Splits at the last comma so that a name containing commas stays whole. Example:
            // "Finance, East,mail" gives ["Finance, East", "mail"]. A tag without a comma gives a
            // one-element array, and callers read only element 0.
            int idx = tag.LastIndexOf(',');
            return idx < 0 ? new string[] { tag } : new string[] { tag.Substring(0, idx), tag.Substring(idx + 1) };
        }
        /// <summary>
        /// Retrieves the session informatiohn from table
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="conn">The connection.</param>
        /// <param name="mailboxName">Name of the mailbox.</param>
        /// <returns></returns>
        private DataTable getRecordsFromSql(string tableName, SqlConnection conn, string mailboxName)
        {
            // Returns every row whose Session Index equals the table's largest one, narrowed to
            // one display name when one is given. The maximum is taken over the whole table, not
            // per mailbox. Example: if mailbox A was last cached in session 4 and B in session 5,
            // a query for A returns no rows, so A is read live. Errors are logged and an empty
            // table is returned, so callers see a failure as zero rows.
            DataTable dt = new DataTable();
            string condition = string.Empty;
            try
            {
                if (mailboxName != "")
                {
                    condition = " AND [Display Name] = @DisplayName";
                }
                // The table name is formatted into the SQL text, so callers pass it already
                // bracketed. A CommandTimeout of 0 means the command waits without a time limit.
                SqlCommand cmd = new SqlCommand(string.Format("SELECT * FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0}) {1}", tableName, condition), conn) { CommandTimeout = 0 };
                if (mailboxName != "")
                {
                    cmd.Parameters.AddWithValue("@DisplayName", mailboxName ?? string.Empty);
                }
                SqlDataAdapter adptr = new SqlDataAdapter(cmd);
                adptr.Fill(dt);
                adptr.Dispose();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(_logKeyName, "getRecordsFromSql", ex.Message);
            }
            return dt;
        }
        /// <summary>
        /// Retrieves the session informatiohn from table
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="conn">The connection.</param>
        /// <param name="mailboxName">Name of the mailbox.</param>
        /// <returns></returns>
        private DataTable getRecordsFromSql(string tableName, SQLiteConnection conn, string mailboxName)
        {
            // Same query and error handling as the SQL Server overload, run through
            // System.Data.SQLite with a named parameter.
            DataTable dt = new DataTable();
            string condition = string.Empty;
            try
            {
                if (mailboxName != "")
                {
                    condition = " AND [Display Name] = @DisplayName";
                }
                SQLiteCommand cmd = new SQLiteCommand(string.Format("SELECT * FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0}) {1}", tableName, condition), conn) { CommandTimeout = 0 };
                if (mailboxName != "")
                {
                    cmd.Parameters.AddWithValue("@DisplayName", mailboxName ?? string.Empty);
                }
                SQLiteDataAdapter adptr = new SQLiteDataAdapter(cmd);
                adptr.Fill(dt);
                adptr.Dispose();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(_logKeyName, "getRecordsFromSql", ex.Message);
            }
            return dt;
        }
        /// <summary>
        /// Getmdbtable
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="conn"></param>
        /// <param name="mailboxName"></param>
        /// <returns></returns>
        private DataTable getRecordsFromSql(string tableName, OleDbConnection conn, string mailboxName)
        {
            // Same query run through OLE DB for Access. The "?" marker is bound by position, so
            // the "@DisplayName" name given below is only a label. Errors are logged under a
            // different method name from the other overloads.
            DataTable dt = new DataTable();
            string condition = string.Empty;
            try
            {
                if (mailboxName != "")
                {
                    condition = " AND [Display Name] = ?";
                }
                OleDbCommand cmd = new OleDbCommand(string.Format("SELECT * FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0}) {1}", tableName, condition), conn) { CommandTimeout = 0 };
                if (mailboxName != "")
                {
                    cmd.Parameters.AddWithValue("@DisplayName", mailboxName ?? string.Empty);
                }
                OleDbDataAdapter adptr = new OleDbDataAdapter(cmd);
                adptr.Fill(dt);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(_logKeyName, "getRecordsFromMdb", ex.Message);
            }
            return dt;
        }
        /// <summary>
        /// Handles the ProgressChanged event of the worker control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="ProgressChangedEventArgs"/> instance containing the event data.</param>
        void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }
        /// <summary>
        /// Handles the RunWorkerCompleted event of the bw control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RunWorkerCompletedEventArgs"/> instance containing the event data.</param>
        void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread once the worker ends. Get Folder Properties is enabled only if
            // the tree got at least one node; otherwise it keeps its earlier state.
            pnlSearchContent.Visibility = Visibility.Hidden;
            trvReport.Visibility = Visibility.Visible;
            if (trvReport.Items.Count > 0)
            {
                btnGetFolderProperties.IsEnabled = true;
            }
            btnGetFolders.IsEnabled = true;
        }
        /// <summary>
        /// Getfolderbytypes
        /// </summary>
        private void Getfolderbytypes()
        {
            try
            {
                // Holds the mailbox currently being processed. The lambdas below read it while
                // they run synchronously through Dispatcher.Invoke.
                String mbxName = string.Empty;
                // Ensures the session-index read and the Exchange setup happen once per run, and
                // only when some mailbox needs a live read; a run served entirely from cache never
                // connects.
                bool firstTime = false;
                // Names of root nodes already in the tree. Cache-built nodes are skipped for any
                // name listed here.
                List<string> tvwMailboxes = new List<string>();

                string tblAllFolders = "Cache_MailboxFolders";

                // The tree belongs to the UI thread, so it is cleared through the dispatcher.
                // Invoke blocks until the clear is done, so no new node can be added before it.
                this.Dispatcher.Invoke((Action)(() =>
                {
                    trvReport.Items.Clear();
                }));

                // The database name is derived from the tenant name. OpenSQLConnection must assign
                // all three connection fields as out parameters, and only the one matching DBType
                // is used afterwards. If it returns false, nothing is loaded and the tree stays
                // empty.
                string dataBaseName = MailSuite.Support.Common.GetReportDataBaseName(Valuestore.TenantName, "");
                Boolean IsResult = MailSuite.Support.Common.OpenSQLConnection(Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication, dataBaseName, out connection, out oledbconn, out sqliteCOnn, (Valuestore.DBType), "", Valuestore.accessdblocation);
                if (IsResult)
                {
                    if (trvReport.Items.Count > 0)
                    {
                        this.Dispatcher.Invoke((Action)(() => {
                            foreach (TreeViewItem item in trvReport.Items)
                            {
                                tvwMailboxes.Add(item.Header.ToString());
                            }
                        }));
                    }

                    foreach (var Mailbox in MailboxCollection)
                    {
                        mbxName = Mailbox.Key;
                        bool blnDirectConnect = false;
                        // Reads this mailbox's rows from the latest cache session, using the
                        // connection and table-name form for the configured database type.
                        if (Valuestore.DBType == (short)Enumerators.DBTypes.MSAccess)
                        {
                            dtReport = getRecordsFromSql("[" + tblAllFolders + "]", oledbconn, mbxName);
                        }
                        else if (Valuestore.DBType == (short)Enumerators.DBTypes.SQLServer)
                        {
                            dtReport = getRecordsFromSql("[dbo].[" + tblAllFolders + "]", connection, mbxName);
                        }
                        else
                        {
                            dtReport = getRecordsFromSql("[" + tblAllFolders + "]", sqliteCOnn, mbxName);
                        }

                        // Uses the Current Date of the last returned row. TimeSpan.Days counts
                        // whole days, so an age of 3 days 23 hours still counts as fresh and the
                        // cache is used; at 4 days or more, or with no rows, the mailbox is read
                        // live.
                        if (dtReport.Rows.Count != 0)
                        {
                            // The column is read as a DateTime, then turned into text and parsed
                            // back with the current culture.
                            String strCurrentDate = dtReport.Rows[dtReport.Rows.Count - 1].Field<DateTime>("Current Date").ToString();
                            var rebuildDuration = DateTime.Now - Convert.ToDateTime(strCurrentDate);
                            if (rebuildDuration.Days <= 3)
                            {
                                blnDirectConnect = true;
                            }
                        }
                        if (!blnDirectConnect)
                        {
                            if (!firstTime)
                            {
                                firstTime = true;
                                // Read once per run, so every mailbox read live in this run writes
                                // its rows under the same next index.
                                sessionIndex = GetLatestSessionIndex(tblAllFolders);
                                isCancelled = false;

                                // ServicePointManager's callback is process-wide, so it also
                                // applies to other HTTPS requests the process makes through that
                                // API.
                                ServicePointManager.ServerCertificateValidationCallback = ValidateServerCertificate;

                                string excgVer = String.Empty, username, password, servername;
                                username = string.Empty;
                                password = string.Empty;
                                servername = string.Empty;
                                username = Valuestore.UserName;
                                password = Valuestore.Password;

                                ServicePointManager.ServerCertificateValidationCallback = ValidateServerCertificate;
                                // The stored account name and password become the EWS credentials,
                                // the system proxy from SetProxy is applied, and SCP lookup is
                                // turned off, so the fixed URL below is the endpoint used.
                                exchgService.Credentials = new WebCredentials(username, password);
                                exchgService.WebProxy = SetProxy();
                                exchgService.TraceEnabled = true;
                                exchgService.EnableScpLookup = false;
                                exchgService.Url = new Uri("https://outlook.office365.com/EWS/Exchange.asmx");
                                // newClass gets the same credentials with an empty version, domain
                                // and server. It is then connected with the configured service,
                                // which GetMailboxGeneral later passes to its GetAllFolders call.
                                newClass.Exchangeversion = excgVer;
                                newClass.Username = username;
                                newClass.Domainname = string.Empty;
                                newClass.password = password;
                                newClass.Servername = servername;
                                newClass.GetInput();
                                newClass.Connect(exchgService);
                            }

                            var rcpt = Mailbox.Value;

                            // Builds the mailbox's tree node and writes its cache rows. The SQL
                            // Server and OLE DB connections are passed in, while the SQLite
                            // connection is read from the field inside.
                            GetMailboxGeneral(newClass, mbxName, rcpt[0], rcpt[1], rcpt[2], rcpt[3], tblAllFolders, connection, oledbconn);
                        }
                        else if (dtReport.Rows.Count > 0)
                        {
                            #region "Recipient INFO"
                            if (!tvwMailboxes.Contains(mbxName))
                            {
                                TreeViewItem newItem1 = null;
                                //if true, is checked
                                bool Ischeckedroot = false;
                                // The root is checked when the bare mailbox name is already a key
                                // in the selection, for example after a reload.
                                if (MailboxFolderIDCollection.ContainsKey(mbxName))
                                {
                                    Ischeckedroot = true;
                                }
                                this.Dispatcher.Invoke((Action)(() =>
                                {
                                    // The Tag holds "mailbox,e-mail". The check handlers split it
                                    // at its last comma and use the part before it as the key prefix.
                                    newItem1 = new TreeViewItem() { Header = new CheckBox() { Content = mbxName, IsChecked = Ischeckedroot, Tag = (mbxName + "," + Mailbox.Value[0]) }, };
                                    trvReport.Items.Add(newItem1);
                                }));
                                // One child node per cached row. The query filtered by display
                                // name, so all rows belong to this mailbox.
                                for (int i = 0; i < dtReport.Rows.Count; i++)
                                {
                                    TreeViewItem newItem2 = null;
                                    string FolderName = dtReport.Rows[i]["Folder Name"].ToString();
                                    //if true, is checked
                                    bool ischeckedchild = false;
                                    string rcptname = dtReport.Rows[i]["Display Name"].ToString();
                                    string email = dtReport.Rows[i]["E-mail Address"].ToString();
                                    // Uses the same "display name:\folder" key format that
                                    // fvrChecked builds, so earlier selections survive a reload.
                                    if (MailboxFolderIDCollection.ContainsKey(rcptname + @":\" + FolderName))
                                    {
                                        ischeckedchild = true;
                                    }
                                    // Each folder costs one blocking round trip to the UI thread.
                                    this.Dispatcher.Invoke((Action)(() =>
                                    {
                                        newItem2 = new TreeViewItem() { Header = new CheckBox() { Content = FolderName, IsChecked = ischeckedchild, Tag = (rcptname + "," + email) }, };
                                        newItem1.Items.Add(newItem2);
                                    }));
                                }
                            }
                            #endregion
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the whole run, so mailboxes after the failing one are not
                // shown.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(_logKeyName, "getfolderbytypes()", ex.Message);
            }
        }
        /// <summary>
        /// Accepts the redirection URL.
        /// </summary>
        /// <param name="redirectionUrl">The redirection URL.</param>
        /// <returns></returns>
        private static bool RedirectionUrlValidationCallback(string redirectionUrl)
        {
            return true;
        }
        /// <summary>
        /// Validates the server certificate.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="certificate">The certificate.</param>
        /// <param name="chain">The chain.</param>
        /// <param name="sslPolicyErrors">The SSL policy errors.</param>
        /// <returns></returns>
        private static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // Accepts a server certificate only when default validation reported no errors; a name
            // mismatch, a chain error or a missing certificate makes the request fail.
            return sslPolicyErrors == SslPolicyErrors.None;
        }
        /// <summary>
        /// Sets the proxy.
        /// </summary>
        /// <returns></returns>
        private static WebProxy SetProxy()
        {
            // Reads the system's default proxy. When it has an address, the logged-on user's
            // network credentials are attached and a copy is installed as
            // WebRequest.DefaultWebProxy for the whole process. The same object is returned in
            // either case, without credentials when no address is set.
            WebProxy webproxy;
            webproxy = WebProxy.GetDefaultProxy();
            try
            {
                if (webproxy.Address != null)
                {
                    webproxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                    WebRequest.DefaultWebProxy = new WebProxy(webproxy.Address, webproxy.BypassProxyOnLocal, webproxy.BypassList, webproxy.Credentials);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(_logKeyName, "setProxy()", ex.Message);
            }
            return webproxy;
        }
        /// <summary>
        /// Checks the impersonation.
        /// </summary>
        /// <param name="exchangeService">The exchange service.</param>
        /// <param name="mailboxName">Name of the mailbox.</param>
        /// <returns></returns>
        private bool CheckImpersonation(ExchangeService exchangeService, string mailboxName)
        {
            // Sets impersonation and the anchor header for the given value, then binds the Junk
            // Email folder as a probe; success means the account can open that mailbox this way.
            // The bound folder is not used. On failure two log entries are written and false is
            // returned. Impersonation and the header stay set on the service either way.
            bool blnsuccess;
            try
            {
                exchangeService.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, mailboxName);
                try
                {
                    // Removing first lets Add succeed when the header is already present. Any
                    // header error is swallowed so that the probe below still runs.
                    exchangeService.HttpHeaders.Remove("X-AnchorMailbox");
                    exchangeService.HttpHeaders.Add("X-AnchorMailbox", mailboxName);
                }
                catch
                {
                }
                Folder inbox = Folder.Bind(exchangeService, WellKnownFolderName.JunkEmail);
                blnsuccess = true;

            }
            catch (Exception ex)
            {
                blnsuccess = false;
                ErrorLog.ActiveErrorLogWriter.WriteToLog(_logKeyName, "CheckImpersonation", ex.Message);
                ErrorLog.ActiveErrorLogWriter.WriteToLog(_logKeyName, "CheckImpersonation", string.Format("Application impersonation not assigned for the current user: {0}", Valuestore.UserName));
            }
            return blnsuccess;
        }
        /// <summary>
        /// Dataproperties
        /// </summary>
        /// <param name="Reports"></param>
        private void Dataproperties(DataTable Reports)
        {
            // Adds the nine string columns used for cache rows. The insert helpers name the
            // columns, but SqlBulkCopy without mappings matches them by position, so this order
            // must match the SQL Server table. Adding a column name that already exists throws,
            // and the empty catch would then leave only the earlier columns, so callers pass a new
            // table.
            DataColumn DisplayName = new DataColumn();
            try
            {
                //1 Display Name	
                DisplayName.DataType = Type.GetType("System.String");
                DisplayName.ColumnName = "Display Name";
                Reports.Columns.Add(DisplayName);

                //2
                DisplayName = new DataColumn();
                DisplayName.DataType = Type.GetType("System.String");
                DisplayName.ColumnName = "Folder Name";
                Reports.Columns.Add(DisplayName);

                //3
                DisplayName = new DataColumn();
                DisplayName.DataType = Type.GetType("System.String");
                DisplayName.ColumnName = "E-mail Address";
                Reports.Columns.Add(DisplayName);

                //4
                DisplayName = new DataColumn();
                DisplayName.DataType = Type.GetType("System.String");
                DisplayName.ColumnName = "Distinguished Name";
                Reports.Columns.Add(DisplayName);

                //5	
                DisplayName = new DataColumn();
                DisplayName.DataType = Type.GetType("System.String");
                DisplayName.ColumnName = "Alias";
                Reports.Columns.Add(DisplayName);

                //6
                DisplayName = new DataColumn();
                DisplayName.DataType = Type.GetType("System.String");
                DisplayName.ColumnName = "Identity";
                Reports.Columns.Add(DisplayName);

                //7
                DisplayName = new DataColumn();
                DisplayName.DataType = Type.GetType("System.String");
                // Declared as a string column; the integer assigned later is stored as its text.
                DisplayName.ColumnName = "Session Index";
                Reports.Columns.Add(DisplayName);

                //8
                DisplayName = new DataColumn();
                DisplayName.DataType = Type.GetType("System.String");
                // Also a string column; convertvaluetodbtype supplies the date as "yyyy-MM-dd
                // HH:mm:ss" text.
                DisplayName.ColumnName = "Current Date";
                Reports.Columns.Add(DisplayName);

                //9
                DisplayName = new DataColumn();
                DisplayName.DataType = Type.GetType("System.String");
                DisplayName.ColumnName = "Context Login";
                Reports.Columns.Add(DisplayName);
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Getmsgfolders
        /// </summary>
        /// <param name="newClass"></param>
        /// <param name="recipient"></param>
        /// <param name="Email"></param>
        /// <param name="Dn"></param>
        /// <param name="Alias"></param>
        /// <param name="Id"></param>
        /// <param name="tblName"></param>
        /// <param name="conn"></param>
        /// <param name="oleconn"></param>
        private void GetMailboxGeneral(ExchangeMail newClass, string recipient, string Email, string Dn, string Alias, string Id, string tblName, SqlConnection conn, OleDbConnection oleconn)
        {
            try
            {
                // xdtReport is a field rather than a local because InsertOledbData and
                // InsertSQLiteData read it directly. It is rebuilt for each mailbox and nulled in
                // finally, so those helpers work only when called from this method.
                xdtReport = new DataTable();
                Dataproperties(xdtReport);
                DataRow dtRow;

                // One timestamp is shared by all rows written for this mailbox.
                DateTime currentdate = DateTime.Now;
                // Only the folders under the message folder root are requested.
                List<WellKnownFolderName> wkf = new List<WellKnownFolderName>();
                wkf.Add(WellKnownFolderName.MsgFolderRoot);
                // When cancelled, nothing is added, and the finally block writes an empty table:
                // SQL Server is skipped by its row check, and the other helpers loop over zero
                // rows.
                if (!isCancelled)
                {
                    var rcpt = recipient;
                    //if true, is checked
                    bool ischeckedroot = false;

                    // If binding Junk Email while impersonating succeeds, this mailbox is
                    // impersonated. Otherwise impersonation is cleared and only the signed-in
                    // account's own mailbox is listed.
                    if (CheckImpersonation(exchgService, rcpt))
                    {
                        exchgService.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, rcpt);
                        try
                        {
                            exchgService.HttpHeaders.Remove("X-AnchorMailbox");
                            exchgService.HttpHeaders.Add("X-AnchorMailbox", rcpt);
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        // The early return still runs the finally block, which writes no rows; the
                        // mailbox gets no tree node and no cache entry in this pass.
                        exchgService.ImpersonatedUserId = null;
                        if (!string.Equals(Email, Valuestore.UserName, StringComparison.OrdinalIgnoreCase))
                        {
                            return;
                        }
                    }

                    // The folders are then read from newClass.FolderCollection, so the list
                    // reflects the object's state after this call.
                    newClass.GetAllFolders(wkf, exchgService);
                    List<folderCollection> folderCol = newClass.FolderCollection;
                    // The root starts checked when the bare mailbox name is already selected.
                    if (MailboxFolderIDCollection.ContainsKey(recipient))
                    {
                        ischeckedroot = true;
                    }
                    int i = 0;
                    #region Add to TreeView 

                    TreeViewItem newItem1 = null;
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        // The tag "recipient,Email" is what SplitTag later takes apart in the
                        // check handlers.
                        newItem1 = new TreeViewItem() { Header = new CheckBox() { Content = recipient, IsChecked = ischeckedroot, Tag = recipient + "," + Email }, };
                        trvReport.Items.Add(newItem1);
                    }));

                    MailboxFolderSelection.Add(recipient);
                    #endregion
                    foreach (folderCollection folderName in folderCol)
                    {
                        try
                        {
                            if (!isCancelled)
                            {
                                i = i + 1;
                                string[] Name = folderName.FolderPath.Split('\\');

                                bool ischeckedchild = false;
                                // Uses the same selection key format as fvrChecked, so a folder
                                // chosen before a reload is shown checked.
                                string foldername = recipient + @":\" + folderName.FName;
                                if (MailboxFolderIDCollection.ContainsKey(foldername))
                                {
                                    ischeckedchild = true;
                                }
                                // Only paths that split into at most two parts become nodes and
                                // rows. Example: if a path is "\Inbox", it splits into "" and
                                // "Inbox" and is kept; "\Inbox\Projects" gives three parts and is
                                // skipped.
                                if (Name.Length <= 2)
                                {
                                    object item1 = null;
                                    this.Dispatcher.Invoke((Action)(() =>
                                    {
                                        item1 = new TreeViewItem() { Header = new CheckBox() { Content = folderName.FName, IsChecked = ischeckedchild, Tag = (recipient + "," + Email) }, };
                                        newItem1.Items.Add(item1);
                                    }));
                                    dtRow = xdtReport.NewRow();
                                    dtRow["Display Name"] = recipient;
                                    dtRow["Folder Name"] = folderName.FName;
                                    dtRow["E-mail Address"] = Email;
                                    dtRow["Distinguished Name"] = Dn;
                                    dtRow["Alias"] = Alias;
                                    dtRow["Identity"] = Id;
                                    // All rows of this run use the latest stored index plus one.
                                    // Example: a latest index of 7 writes 8, and an empty or
                                    // unreadable table writes 1.
                                    dtRow["Session Index"] = sessionIndex + 1;
                                    // The time is formatted with the invariant culture, so
                                    // convertvaluetodbtype can parse it back and return
                                    // "yyyy-MM-dd HH:mm:ss" text; fractional seconds are dropped.
                                    dtRow["Current Date"] = convertvaluetodbtype(currentdate.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                    // Records the Windows session's domain and user, not the
                                    // Exchange account.
                                    dtRow["Context Login"] = Environment.UserDomainName + "\\" + Environment.UserName;
                                    xdtReport.Rows.Add(dtRow);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failing folder is logged and skipped, and the loop continues with
                            // the next one.
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(_logKeyName, "getmsgfolders_foldercoll", ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Rows gathered before the failure are still written by the finally block.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(_logKeyName, "getmsgfolders()", ex.Message);
            }
            finally
            {
                try
                {
                    // SQL Server gets one bulk copy and only when there are rows. Access and
                    // SQLite are written row by row by helpers that read xdtReport themselves.
                    if (Valuestore.DBType == (short)Enumerators.DBTypes.SQLServer)
                    {
                        if (xdtReport.Rows.Count > 0)
                        {
                            SqlCopy(tblName, xdtReport, conn);
                        }
                    }
                    else if (Valuestore.DBType == (short)Enumerators.DBTypes.MSAccess)
                    {
                        InsertOledbData(oleconn, tblName);
                    }
                    else
                    {
                        InsertSQLiteData(sqliteCOnn, tblName);
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(_logKeyName, "GetMailboxGeneral", "SqlCopy-Method " + ex.Message);
                }
                try
                {
                    // Empties and drops the rows whether or not the write succeeded, so the next
                    // mailbox starts from a new table.
                    xdtReport.Rows.Clear();
                    xdtReport = null;
                }
                catch (Exception)
                {

                }
            }
        }
        /// <summary>
        /// SQL Bulk Copy
        /// </summary>
        /// <param name="tblname"></param>
        /// <param name="reports"></param>
        /// <param name="conn"></param>
        private void SqlCopy(string tblname, DataTable reports, SqlConnection conn)
        {
            #region "SQL COPY"
            try
            {
                // Copies all rows into the named table in batches of 50. Columns are matched by
                // position because no mappings are set. A SqlException during the write is logged
                // with a prefix, and any other failure is caught by the outer handler.
                SqlBulkCopy sbc = new SqlBulkCopy(conn);
                sbc.BatchSize = 50;
                sbc.DestinationTableName = tblname;

                try
                {
                    sbc.WriteToServer(reports);
                }
                catch (SqlException sqlex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(_logKeyName, "SqlCopy", "Inside Sql Bulk Copy" + sqlex.Message);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(_logKeyName, "SqlCopy", ex.Message);
            }
            #endregion
        }
        /// <summary>
        /// Inserts each row of xdtReport with its own parameterised INSERT; an empty string goes in
        /// as DBNull. A failing row is logged and the rest continue. Example with columns A, B and
        /// C: the text reaches "([A], [B], [C], ", and Remove deletes the comma at Length-2,
        /// leaving "([A], [B], [C] " before the closing parenthesis.
        /// </summary>
        private void InsertOledbData(OleDbConnection conOledb, string strTableName)
        {
            foreach (DataRow row in xdtReport.Rows)
            {
                try
                {
                    StringBuilder sqlQuery = new StringBuilder();
                    sqlQuery.Append(string.Format("INSERT INTO [{0}] ", strTableName));
                    sqlQuery.Append("(");
                    foreach (DataColumn column in xdtReport.Columns)
                    {
                        try
                        {
                            sqlQuery.Append(string.Format("[{0}], ", column.ColumnName));
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("TempTaskRunner", "PerformSelectedOperation_Update", ex.Message);
                        }
                    }
                    sqlQuery.Remove(sqlQuery.Length - 2, 1);
                    sqlQuery.Append(")");
                    sqlQuery.Append(" VALUES (");

                    var values = new List<object>();
                    foreach (DataColumn column in xdtReport.Columns)
                    {
                        var val = row[column.ColumnName].ToString();
                        values.Add(val == "" ? (object)DBNull.Value : val);
                        sqlQuery.Append("?, ");
                    }
                    sqlQuery.Remove(sqlQuery.Length - 2, 1);
                    string strExp = sqlQuery.Append(")").ToString();
                    // Collapses doubled brackets when the caller passes an already bracketed name.
                    // Example: "[T]" becomes "[[T]]" in the text and is turned back into "[T]".
                    if (strExp.ToLower().Contains("[["))
                    {
                        strExp = strExp.Replace("[[", "[");
                    }
                    if (strExp.ToLower().Contains("]]"))
                    {
                        strExp = strExp.Replace("]]", "]");
                    }
                    OleDbCommand cmd = new OleDbCommand(strExp, conOledb);
                    // Parameters are added in column order. OLE DB binds "?" markers by position,
                    // so the names "@p0", "@p1" and so on are only labels.
                    for (int p = 0; p < values.Count; p++)
                    {
                        cmd.Parameters.AddWithValue("@p" + p, values[p]);
                    }
                    cmd.ExecuteNonQuery();
                }
                catch (Exception exInsertDatabase)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("TempTaskRunner", "PerformSelectedOperation_Update", exInsertDatabase.Message);
                }
            }
        }
        /// <summary>
        /// Same per-row insert as InsertOledbData, but for SQLite with named placeholders, since
        /// System.Data.SQLite binds parameters by name.
        /// </summary>
        private void InsertSQLiteData(SQLiteConnection con, string strTableName)
        {
            foreach (DataRow row in xdtReport.Rows)
            {
                try
                {
                    StringBuilder sqlQuery = new StringBuilder();
                    sqlQuery.Append(string.Format("INSERT INTO [{0}] ", strTableName));
                    sqlQuery.Append("(");
                    foreach (DataColumn column in xdtReport.Columns)
                    {
                        try
                        {
                            sqlQuery.Append(string.Format("[{0}], ", column.ColumnName));
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("TempTaskRunner", "PerformSelectedOperation_Update", ex.Message);
                        }
                    }
                    sqlQuery.Remove(sqlQuery.Length - 2, 1);
                    sqlQuery.Append(")");
                    sqlQuery.Append(" VALUES (");

                    var values = new List<object>();
                    foreach (DataColumn column in xdtReport.Columns)
                    {
                        var val = row[column.ColumnName].ToString();
                        // The name is taken from values.Count before the Add, so the first column
                        // gets @p0, the second @p1, and each matches the parameter added below.
                        sqlQuery.Append(string.Format("@p{0}, ", values.Count));
                        values.Add(val == "" ? (object)DBNull.Value : val);
                    }
                    sqlQuery.Remove(sqlQuery.Length - 2, 1);
                    string strExp = sqlQuery.Append(")").ToString();
                    if (strExp.ToLower().Contains("[["))
                    {
                        strExp = strExp.Replace("[[", "[");
                    }
                    if (strExp.ToLower().Contains("]]"))
                    {
                        strExp = strExp.Replace("]]", "]");
                    }
                    var cmd = new SQLiteCommand(strExp, con);
                    for (int p = 0; p < values.Count; p++)
                    {
                        cmd.Parameters.AddWithValue("@p" + p, values[p]);
                    }
                    cmd.ExecuteNonQuery();
                }
                catch (Exception exInsertDatabase)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("TempTaskRunner", "PerformSelectedOperation_Update", exInsertDatabase.Message);
                }
            }
        }
        /// <summary>
        /// Converts the dt component.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="typeName">Name of the type.</param>
        /// <returns></returns>
        private object convertvaluetodbtype(object value, string typeName)
        {
            // Single quotes are doubled first, and only when typeName is "System.String". The
            // switch then turns the value into a parsed value, text, or a quoted string, depending
            // on typeName. A null value gives the matching SqlTypes null, except TimeSpan, which
            // gives TimeSpan.Zero. If parsing throws, the error is logged and the value as it
            // stood before the switch is returned. In this file only the "System.DateTime" case is
            // used.
            try
            {
                if (value != null)
                {
                    // Example: "it's" becomes "it''s". Since "System.String" has no case of its
                    // own, the default branch then returns "'it''s'".
                    if (typeName == "System.String")
                    {
                        if (value.ToString().Contains("'"))
                        {
                            value = value.ToString().Replace("'", "''");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("PgMBFoldUserMailbox", "convertvaluetodbtype_singlequote", ex.Message);
            }
            object convertedValue = value;
            try
            {
                switch (typeName)
                {
                    case "System.Int64":
                        if (value == null)
                        {
                            convertedValue = System.Data.SqlTypes.SqlInt64.Null;
                        }
                        else
                        {
                            // Commas and dots are both stripped before parsing with the current
                            // culture. Example: "1,234" gives 1234, and "12.5" gives 125.
                            if (value.ToString().Contains(","))
                            {
                                value = value.ToString().Replace(",", "");
                            }
                            if (value.ToString().Contains("."))
                            {
                                value = value.ToString().Replace(".", "");
                            }
                            convertedValue = long.Parse(value.ToString());
                        }
                        break;
                    case "System.Byte[]":
                        if (value == null)
                        {
                            convertedValue = System.Data.SqlTypes.SqlBytes.Null;
                        }
                        else
                        {
                            // The text is turned into ASCII bytes and returned as quoted
                            // hexadecimal. Example: "AB" gives the bytes 0x41 and 0x42, and so
                            // "'4142'".
                            convertedValue = Encoding.ASCII.GetBytes(value.ToString());
                            convertedValue = string.Format("'{0}'", BitConverter.ToString((byte[])convertedValue).Replace("-", ""));
                        }
                        break;
                    case "System.Boolean":
                        if (value == null)
                        {
                            convertedValue = System.Data.SqlTypes.SqlBoolean.Null;
                        }
                        else
                        {
                            // "yes" and "no" in any case, and "1" and "0", are mapped to "true"
                            // and "false". Anything else is left to bool.Parse, which throws on
                            // values other than true or false.
                            if ((value.ToString()).ToLower() == "yes")
                            {
                                value = "true";
                            }
                            if ((value.ToString()).ToLower() == "no")
                            {
                                value = "false";
                            }
                            if ((value.ToString() == "1"))
                            {
                                value = "true";
                            }
                            if ((value.ToString() == "0"))
                            {
                                value = "false";
                            }

                            convertedValue = bool.Parse(value.ToString());
                        }
                        break;
                    case "System.DateTime":
                        if (value != null)
                        {
                            // Parsed with the invariant culture and returned as "yyyy-MM-dd
                            // HH:mm:ss" text, not as a DateTime; the Format call leaves the text
                            // unchanged.
                            convertedValue = (Convert.ToDateTime(value, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss"));
                            convertedValue = string.Format("{0}", convertedValue);
                        }
                        else
                        {
                            convertedValue = System.Data.SqlTypes.SqlDateTime.Null;
                        }
                        break;
                    case "System.DateTimeOffset":
                        if (value == null)
                        {
                            convertedValue = System.Data.SqlTypes.SqlDateTime.Null;
                        }
                        else
                        {
                            // Handled like DateTime. The offset is not written, and a null value
                            // gives SqlDateTime.Null.
                            convertedValue = (Convert.ToDateTime(value, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss"));
                            convertedValue = string.Format("{0}", convertedValue);
                        }
                        break;
                    case "System.Decimal":
                        if (value == null)
                        {
                            convertedValue = System.Data.SqlTypes.SqlDecimal.Null;
                        }
                        else
                        {
                            if (value.ToString().Contains(","))
                            {
                                value = value.ToString().Replace(",", "");
                            }
                            // Commas are treated as group separators and removed, and the
                            // invariant culture reads the dot as the decimal point. Example:
                            // "1,234.5" gives 1234.5.
                            convertedValue = decimal.Parse(value.ToString(), CultureInfo.InvariantCulture);
                        }
                        break;
                    case "System.Double":
                        if (value == null)
                        {
                            convertedValue = System.Data.SqlTypes.SqlDouble.Null;
                        }
                        else
                        {
                            if (value.ToString().Contains(","))
                            {
                                value = value.ToString().Replace(",", "");
                            }
                            // Same handling as Decimal, giving a double.
                            convertedValue = double.Parse(value.ToString(), CultureInfo.InvariantCulture);
                        }
                        break;
                    case "System.Int32":
                        if (value == null)
                        {
                            convertedValue = System.Data.SqlTypes.SqlInt32.Null;
                        }
                        else
                        {
                            if (value.ToString().Contains(","))
                            {
                                value = value.ToString().Replace(",", "");
                            }
                            if (value.ToString().Contains("."))
                            {
                                value = value.ToString().Replace(".", "");
                            }
                            // Same stripping as Int64. Example: "2,048" gives 2048.
                            convertedValue = int.Parse(value.ToString());
                        }
                        break;
                    case "System.Single":
                        if (value == null)
                        {
                            convertedValue = System.Data.SqlTypes.SqlSingle.Null;
                        }
                        else
                        {
                            // Parsed with the current culture, then returned as unquoted text.
                            convertedValue = Single.Parse(value.ToString());
                            convertedValue = string.Format("{0}", convertedValue);
                        }
                        break;
                    case "System.Int16":
                        if (value == null)
                        {
                            convertedValue = System.Data.SqlTypes.SqlInt16.Null;
                        }
                        else
                        {

                            if (value.ToString().Contains(","))
                            {
                                value = value.ToString().Replace(",", "");
                            }
                            if (value.ToString().Contains("."))
                            {
                                value = value.ToString().Replace(".", "");
                            }
                            // Same stripping as Int64. A result outside the Int16 range throws,
                            // which is logged, and the unconverted value is returned.
                            convertedValue = short.Parse(value.ToString());
                        }
                        break;
                    case "System.TimeSpan":
                        if (value == null)
                        {
                            convertedValue = TimeSpan.Zero;
                        }
                        else
                        {
                            // TimeSpan, Byte and Guid values are parsed to check them, then
                            // returned as text in single quotes. A Guid is returned in its
                            // hyphenated form.
                            convertedValue = TimeSpan.Parse(value.ToString());
                            convertedValue = string.Format("'{0}'", convertedValue);
                        }
                        break;
                    case "System.Byte":
                        if (value == null)
                        {
                            convertedValue = System.Data.SqlTypes.SqlByte.Null;
                        }
                        else
                        {
                            convertedValue = byte.Parse(value.ToString());
                            convertedValue = string.Format("'{0}'", convertedValue);
                        }
                        break;
                    case "System.Guid":
                        if (value == null)
                        {
                            convertedValue = System.Data.SqlTypes.SqlGuid.Null;
                        }
                        else
                        {
                            convertedValue = Guid.Parse(value.ToString());
                            convertedValue = string.Format("'{0}'", convertedValue);
                        }
                        break;
                    default:
                        // Every other type name is returned as the value's text in single quotes,
                        // or as SqlString.Null when the value is null.
                        if (value == null)
                        {
                            convertedValue = System.Data.SqlTypes.SqlString.Null;
                        }
                        else
                        {
                            convertedValue = value;
                            convertedValue = string.Format("'{0}'", convertedValue);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("PgMBFoldUserMailbox", "ConvertValueToDbType", ex.Message);
            }
            return convertedValue;
        }
        #endregion
        #region "Checkboock Events" 

        /// <summary>
        /// Handles the Checked event of the trvReport control. Checkboxes
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void fvrChecked(object sender, RoutedEventArgs e)
        {
            //Selected Folder Retrieve
            var chk = e.OriginalSource as CheckBox;
            // Builds the selection key from the checkbox. For a mailbox root, whose content equals
            // the tag's name part (case-insensitive), the key is the name alone; for a folder it
            // is "name:\folder". Example: tag "Box A,mail" with content "Inbox" gives the key "Box
            // A:\Inbox" with the value ["Box A", "mail"].
            if (chk != null)
            {
                string foldername = chk.Content.ToString();

                string[] tagValue = SplitTag(chk.Tag.ToString());

                string mailboxfoldername = string.Empty;

                if ((!string.Equals(tagValue[0], foldername, StringComparison.InvariantCultureIgnoreCase)))
                {
                    mailboxfoldername = tagValue[0] + @":\" + foldername;
                }
                else
                {
                    mailboxfoldername = tagValue[0];
                }
                // Dictionary.Add throws ArgumentException if the key is already present.
                // fvrUnChecked removes the same key, so a normal check and uncheck keep the two in
                // step.
                MailboxFolderIDCollection.Add(mailboxfoldername, tagValue);
                // MailboxFolderCollection refers to the same dictionary, not a copy, so later
                // changes show through both.
                MailboxFolderCollection = MailboxFolderIDCollection;
            }
        }
        /// <summary>
        /// Handles the UNChecked event of the trvReport control. Checboxes
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void fvrUnChecked(object sender, RoutedEventArgs e)
        {
            //Selected Folder Unretrieve
            var chk = e.OriginalSource as CheckBox;
            if (chk != null)
            {
                string foldername = chk.Content.ToString();

                string[] tagValue = SplitTag(chk.Tag.ToString());

                string mailboxfoldername = string.Empty;

                if ((!string.Equals(tagValue[0], foldername, StringComparison.InvariantCultureIgnoreCase)))
                {
                    mailboxfoldername = tagValue[0] + @":\" + foldername;
                }
                else
                {
                    mailboxfoldername = tagValue[0];
                }

                // Builds the key the same way as fvrChecked. Removing a key that is not present
                // returns false and throws nothing.
                MailboxFolderIDCollection.Remove(mailboxfoldername);
                MailboxFolderCollection = MailboxFolderIDCollection;
            }
        }


        #endregion
        #region "ADD GROUP CLICK (FUCTION) "

        /// <summary>
        /// Handles the Click event of the btnAddGroup control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void btnAddGroup_Click(object sender, RoutedEventArgs e)
        {
            // Same flow as btnAdd_Click, but with the group picker. Entries are tagged "Group", so
            // a new group pick replaces only earlier group entries and leaves users in place.
            RecipientPicker GroupAdd = new RecipientPicker();
            GroupAdd.Reports = 1;
            System.Windows.Forms.Application.EnableVisualStyles();
            GroupAdd.Description = "Select the desired group(s) for which action has to be performed.";
            GroupAdd.Text = "Group Picker";
            GroupAdd.Type = " group(s)";
            GroupAdd.UserName = Valuestore.UserName;
            GroupAdd.Password = Valuestore.Password;
            // Passes the shared static dictionary, so the picker sees both user and group entries.
            GroupAdd.Reciptcoll = MailboxUsers;
            GroupAdd.ShowDialog();

            AccountType = "Group";
            if (GroupAdd.Recipientcollection != null)
            {
                if (GroupAdd.Recipientcollection.Count > 0)
                {
                    RecipientCollection = GroupAdd.Recipientcollection;
                    var ListRemove = new List<string>();
                    if (MailboxUsers.Count > 0)
                    {
                        foreach (var Delitem in MailboxUsers)
                        {
                            if (Delitem.Value[0] == AccountType && lstMailboxes.Items.Contains(Delitem.Key))
                            {
                                ListRemove.Add(Delitem.Key);
                            }
                        }
                    }
                    foreach (var str in ListRemove)
                    {
                        lstMailboxes.Items.Remove(str);
                        MailboxUsers.Remove(str);
                    }

                    foreach (var it in GroupAdd.Recipientcollection)
                    {
                        var arr = it.Value;
                        if (arr.Length != 0)
                        {
                            Name = it.Key;
                            EmailAddress = arr[0];
                            if (Name != null)
                            {
                                if (!lstMailboxes.Items.Contains(Name))
                                {
                                    lstMailboxes.Items.Add(Name);
                                    MailboxUsers[Name] = new string[] { AccountType };
                                }
                            }
                        }

                    }
                }
            }
            if (lstMailboxes.Items.Count == 0)
            {
                btnRemove.IsEnabled = false;
            }
            else
            {
                btnRemove.IsEnabled = true;
            }
            GroupAdd = null;
        }
        #endregion
        private void btnGetFolderProperties_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Starts only when neither worker is running, so the two background passes never
                // share the tree, the connections and the shared fields at the same time. A click
                // during a run is ignored.
                if (!bw.IsBusy && !bw2.IsBusy)
                {
                    pnlSearchContent.Visibility = Visibility.Visible;
                    // Only Get Folders is disabled; this button stays enabled, and the IsBusy
                    // check is what blocks a second run.
                    btnGetFolders.IsEnabled = false;
                    UserControlLoading userControlLoading = new UserControlLoading();
                    pnlSearchContent.Children.Clear();
                    pnlSearchContent.Children.Insert(0, userControlLoading);
                    // A new worker is created each time so that handlers from earlier clicks are
                    // not attached again.
                    bw2 = new BackgroundWorker();
                    bw2.DoWork += new DoWorkEventHandler(worker2_DoWork);
                    bw2.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw2_RunWorkerCompleted);
                    bw2.RunWorkerAsync();
                }
            }
            catch (Exception)
            {
            }
        }
        void worker2_DoWork(object sender, DoWorkEventArgs e)
        {
            // GetdbExportData catches its own exceptions, so bw2_RunWorkerCompleted always runs.
            GetdbExportData();
        }
        void worker2_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }
        /// <summary>
        /// Same UI restore as bw_RunWorkerCompleted, run on the UI thread when the second worker
        /// ends.
        /// </summary>
        void bw2_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {            
            pnlSearchContent.Visibility = Visibility.Hidden;            
            trvReport.Visibility = Visibility.Visible;                     
            if (trvReport.Items.Count > 0)
            {
                btnGetFolderProperties.IsEnabled = true;
            }
            btnGetFolders.IsEnabled = true;            
        }
        /// <summary>
        /// Retrieves the session informatiohn from table
        /// </summary>
        private void GetdbExportData()
        {
            // Re-reads every mailbox now in the tree directly from Exchange, whatever the age of
            // its cache, and writes a new cache session for them.
            try
            {
                // Each entry is one string "name||e-mail||dn||alias||id", split again further
                // down.
                List<string> Mailboxes = new List<string>();
                bool firstTime = false;

                string tblAllFolders = "Cache_MailboxFolders";

                string dataBaseName = MailSuite.Support.Common.GetReportDataBaseName(Valuestore.TenantName, "");
                // The connections are opened again for each run, so the fields point to new
                // connection objects.
                Boolean IsResult = MailSuite.Support.Common.OpenSQLConnection(Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication, dataBaseName, out connection, out oledbconn, out sqliteCOnn, (Valuestore.DBType), "", Valuestore.accessdblocation);
                if (IsResult)
                {
                    // The mailbox names are read before the tree is cleared, because clearing the
                    // tree loses them.
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        foreach (TreeViewItem item in trvReport.Items)
                        {
                            var header = item.Header as CheckBox;
                            string[] rcpt;
                            // Only root nodes whose header is a checkbox and whose text is a key
                            // in MailboxCollection are kept; other nodes are dropped when the tree
                            // is cleared.
                            if (header != null && MailboxCollection != null && MailboxCollection.TryGetValue(header.Content.ToString(), out rcpt))
                            {
                                // A value that itself contains "||" would split into extra parts
                                // and shift the fields that follow.
                                Mailboxes.Add(string.Join("||", new string[] { header.Content.ToString(), rcpt[0], rcpt[1], rcpt[2], rcpt[3] }));
                            }
                        }
                    }));

                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        trvReport.Items.Clear();
                    }));

                    foreach (string strSeleResult in Mailboxes)
                    {
                        string[] arrSeleResult = strSeleResult.Split(new string[] { "||" }, StringSplitOptions.None);

                        // Same one-time setup as in Getfolderbytypes, done before the first
                        // mailbox of this run.
                        if (!firstTime)
                        {
                            firstTime = true;
                            // A new index is read, so this refresh writes its rows as a new,
                            // higher session.
                            sessionIndex = GetLatestSessionIndex(tblAllFolders);

                            isCancelled = false;

                            ServicePointManager.ServerCertificateValidationCallback = ValidateServerCertificate;
                            string excgVer = String.Empty, username, password, servername;
                            username = string.Empty;
                            password = string.Empty;
                            servername = string.Empty;
                            username = Valuestore.UserName;
                            password = Valuestore.Password;

                            ServicePointManager.ServerCertificateValidationCallback = ValidateServerCertificate;
                            exchgService.Credentials = new WebCredentials(username, password);
                            exchgService.WebProxy = SetProxy();
                            exchgService.TraceEnabled = true;
                            exchgService.EnableScpLookup = false;
                            exchgService.Url = new Uri("https://outlook.office365.com/EWS/Exchange.asmx");
                            newClass.Exchangeversion = excgVer;
                            newClass.Username = username;
                            newClass.Domainname = string.Empty;
                            newClass.password = password;
                            newClass.Servername = servername;
                            newClass.GetInput();
                            newClass.Connect(exchgService);
                        }

                        // Each mailbox gets a new root node and new cache rows. A mailbox that
                        // GetMailboxGeneral skips, because impersonation fails and it is not the
                        // signed-in account, drops out of the tree.
                        GetMailboxGeneral(newClass, arrSeleResult[0], arrSeleResult[1], arrSeleResult[2], arrSeleResult[3], arrSeleResult[4], tblAllFolders, connection, oledbconn);
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged under a name different from the method's own, so search the log for that
                // text.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(_logKeyName, "GetEnumerationbyTypes()", ex.Message);
            }
        }

        #region " Valuestore Functions "

        /// <summary>
        /// Configures the ZalvaVik.Fennodex_LicEvaluation object, then either registers or
        /// evaluates. It stores the type in Valuestore.gFennodexEvalType and copies the limits,
        /// license text, expiry state and evaluation-day counters into Valuestore. Returns false
        /// when the evaluation has expired, the type is FENNODEX_Unregistered, or any exception
        /// occurs; an exception also shows a warning box. btnGetFolders_Click ignores the return
        /// value and reads only the Valuestore fields.
        /// </summary>
        public bool CheckEval(Boolean blnRegisterProduct = false, String strModuleName = "", String strModuleVersion = "")
        {
            ZalvaVik.Fennodex_LicEvaluation clsLicToVerifyEval = new ZalvaVik.Fennodex_LicEvaluation();
            // The license data path is built from the common application data folder plus three
            // fixed subfolders.
            string strAppPath = string.Format(@"{0}\{1}\{2}\{3}", Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x");
            short iLicTypes, iEvalType;
            Boolean blnReturn = true;

            try
            {
                if (clsLicToVerifyEval != null)
                {
                    clsLicToVerifyEval.SetAppPath(strAppPath);
                    clsLicToVerifyEval.ProductLongName = "Pelvera Office 365 Management Suite";
                    clsLicToVerifyEval.ProductShortName = "Office 365 Suite";
                    clsLicToVerifyEval.ProductVersion = "6.3";
                    clsLicToVerifyEval.ModuleName = strModuleName;
                    clsLicToVerifyEval.ModuleVersion = strModuleVersion;
                    clsLicToVerifyEval.SetCopyrightString("Copyright © 2015-2021 Pelvera Software Systems Private Limited. All Rights Reserved.");
                    bool pvt_IsCorporate = false;
                    clsLicToVerifyEval.SetProductTitle("Pelvera Office 365 Management Suite", ref pvt_IsCorporate);

                    // When registering, a result of 0 leaves the earlier gFennodexEvalType as it
                    // was.
                    if (blnRegisterProduct)
                    {
                        iLicTypes = (short)clsLicToVerifyEval.RegisterProduct();
                        if (iLicTypes != 0)
                        {
                            Valuestore.gFennodexEvalType = (Valuestore.FENNODEXEvalType)iLicTypes;
                        }
                    }
                    else
                    {
                        iEvalType = 1;
                        Valuestore.gFennodexEvalType = (Valuestore.FENNODEXEvalType)clsLicToVerifyEval.Evaluation("Office 365 Suite", "6.3", iEvalType);
                    }

                    try
                    {
                        // Only the branch matching strModuleName runs, and only that module's
                        // limits are refreshed.
                        if (strModuleName == "Exchange Reports")
                        {
                            try
                            {
                                Valuestore.ExchgEvalLimit = Int32.Parse(clsLicToVerifyEval.LicenseLimit["records"]);
                            }
                            catch
                            {
                                Valuestore.ExchgEvalLimit = 0;
                            }
                        }
                        else if (strModuleName == "SharePoint Reports")
                        {
                            try
                            {
                                Valuestore.SPEvalLimit = Int32.Parse(clsLicToVerifyEval.LicenseLimit["records"]);
                            }
                            catch
                            {
                                Valuestore.SPEvalLimit = 0;
                            }
                        }
                        else if (strModuleName == "Audit and Compliance Reports")
                        {
                            try
                            {
                                Valuestore.AuditEvalLimit = Int32.Parse(clsLicToVerifyEval.LicenseLimit["records"]);
                            }
                            catch
                            {
                                Valuestore.AuditEvalLimit = 0;
                            }
                        }
                        else if (strModuleName == "Microsoft Teams Reports")
                        {
                            try
                            {
                                Valuestore.TeamsRecordsLimit = Int32.Parse(clsLicToVerifyEval.LicenseLimit["records"]);
                            }
                            catch
                            {
                                Valuestore.TeamsRecordsLimit = 0;
                            }
                        }
                        else if (strModuleName == "Office 365 Export")
                        {
                            try
                            {
                                Valuestore.ExportMailBoxLimit = Int32.Parse(clsLicToVerifyEval.LicenseLimit["mailboxes"]);
                                Valuestore.ExportPublicFolderLimit = Int32.Parse(clsLicToVerifyEval.LicenseLimit["public folders"]);
                                Valuestore.ExportSubFolderLimit = Int32.Parse(clsLicToVerifyEval.LicenseLimit["subfolders"]);
                            }
                            catch
                            {
                                Valuestore.ExportMailBoxLimit = 0;
                                Valuestore.ExportPublicFolderLimit = 0;
                                Valuestore.ExportSubFolderLimit = 0;
                            }
                        }
                        else if (strModuleName == "Office 365 Manager")
                        {
                            // For this module all five limits are parsed in one try. A missing key
                            // or a non-integer value resets all five to 0 together, including
                            // those already parsed. btnGetFolders_Click then takes a mailbox limit
                            // of 0 as no cap, except for EvalShortTermMT.
                            try
                            {
                                Valuestore.MgrMailboxLimit = Int32.Parse(clsLicToVerifyEval.LicenseLimit["mailboxes"]);
                                Valuestore.MgrAdminRolesLimit = Int32.Parse(clsLicToVerifyEval.LicenseLimit["admin roles"]);
                                Valuestore.MgrGroupLimit = Int32.Parse(clsLicToVerifyEval.LicenseLimit["groups"]);
                                Valuestore.MgrRecordsLimit = Int32.Parse(clsLicToVerifyEval.LicenseLimit["records"]);
                                Valuestore.MgrUserAccountLimit = Int32.Parse(clsLicToVerifyEval.LicenseLimit["user accounts"]);
                            }
                            catch
                            {
                                Valuestore.MgrMailboxLimit = 0;
                                Valuestore.MgrAdminRolesLimit = 0;
                                Valuestore.MgrGroupLimit = 0;
                                Valuestore.MgrRecordsLimit = 0;
                                Valuestore.MgrUserAccountLimit = 0;
                            }
                        }
                    }
                    catch
                    {

                    }

                    // These license fields are copied for every module. gstrLicenseType feeds the
                    // mailbox-limit message in btnGetFolders_Click.
                    Valuestore.gstrLicenseType = clsLicToVerifyEval.LicenseType;
                    Valuestore.gstrLicenseDisplayName = clsLicToVerifyEval.LicenseDisplayName;
                    Valuestore.gstrLicenseDescription = clsLicToVerifyEval.LicenseDescription;
                    Valuestore.gstrCustomerName = clsLicToVerifyEval.CustomerName;
                    Valuestore.gblnEvalExpired = clsLicToVerifyEval.IsEvalPeriodExpired;
                    // An expired evaluation makes the method return false, but the fields set
                    // below are still filled in.
                    if (Valuestore.gblnEvalExpired)
                    {
                        blnReturn = false;
                    }

                    // Unregistered is forced to expired. Both fixed and MT evaluations set the
                    // total days, the current day (only while not expired) and the evaluation
                    // messages. NT sets only the day counts, and Corporate and Full set their
                    // flags. Any other type changes none of these fields.
                    switch (Valuestore.gFennodexEvalType)
                    {
                        case Valuestore.FENNODEXEvalType.FENNODEX_Unregistered:
                            Valuestore.giMaxEvalDays = clsLicToVerifyEval.GetTotalPeriod();
                            Valuestore.gblnEvalExpired = true;
                            blnReturn = false;
                            break;
                        case Valuestore.FENNODEXEvalType.FENNODEX_EvalLongTermFixed:
                        case Valuestore.FENNODEXEvalType.FENNODEX_EvalShortTermMT:
                            Valuestore.giMaxEvalDays = clsLicToVerifyEval.GetTotalPeriod();
                            if (!Valuestore.gblnEvalExpired)
                            {
                                Valuestore.giNthEvalDay = clsLicToVerifyEval.GetNthDay();
                            }
                            // Example: a total period of 30 gives "This is a 30-day evaluation
                            // version of" followed by the product name. GStr_EvalExpMesg is the
                            // same text with a trailing space.
                            Valuestore.gStr_EvalMesg = "This is a " + Valuestore.giMaxEvalDays + "-day evaluation version of Pelvera Office 365 Management Suite.";
                            Valuestore.GStr_EvalExpMesg = Valuestore.gStr_EvalMesg + " ";
                            break;
                        case Valuestore.FENNODEXEvalType.FENNODEX_EvalShortTermNT:
                            Valuestore.giMaxEvalDays = clsLicToVerifyEval.GetTotalPeriod();
                            if (!Valuestore.gblnEvalExpired)
                            {
                                Valuestore.giNthEvalDay = clsLicToVerifyEval.GetNthDay();
                            }
                            break;
                        case Valuestore.FENNODEXEvalType.FENNODEX_CorporateVersion:
                            Valuestore.GB_IsCorporate = true;
                            break;
                        case Valuestore.FENNODEXEvalType.FENNODEX_FullVersion:
                            Valuestore.GB_FullVersion = true;
                            break;
                    }

                    clsLicToVerifyEval = null;

                    // GB_FullVersion is recomputed after the switch: true for Corporate,
                    // EvalShortTermNT, EvalLongTermFixed and FullVersion, and false for any other
                    // type. Example: EvalShortTermMT gives false, and that is also the type for
                    // which btnGetFolders_Click enforces the mailbox limit.
                    if (Valuestore.gFennodexEvalType == Valuestore.FENNODEXEvalType.FENNODEX_CorporateVersion || Valuestore.gFennodexEvalType == Valuestore.FENNODEXEvalType.FENNODEX_EvalShortTermNT ||
                      Valuestore.gFennodexEvalType == Valuestore.FENNODEXEvalType.FENNODEX_EvalLongTermFixed || Valuestore.gFennodexEvalType == Valuestore.FENNODEXEvalType.FENNODEX_FullVersion)
                    {
                        Valuestore.GB_FullVersion = true;
                    }
                    else
                    {
                        Valuestore.GB_FullVersion = false;
                    }
                }
            }
            catch (Exception)
            {
                // Any exception in setup, registration, evaluation or the text fields shows this
                // warning and makes the method return false. Values already written to Valuestore
                // stay as they were.
                System.Windows.MessageBox.Show("System has not been configured properly.", "Pelvera Office 365 Management Suite", MessageBoxButton.OK, MessageBoxImage.Warning);
                if (clsLicToVerifyEval != null) { clsLicToVerifyEval = null; }
                blnReturn = false;
            }
            return blnReturn;
        }

        #endregion
    }
}

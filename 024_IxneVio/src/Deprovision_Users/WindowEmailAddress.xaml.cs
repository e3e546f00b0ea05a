/*
 * Lets a user tick one or more mailbox e-mail addresses in a WPF checkbox list and returns the
 * picks through public fields. The rows come from recordsTable, which a caller may fill before the
 * window opens. The refresh button instead ensures a cache table exists in the database behind a
 * connection built from a settings file, pulls every mailbox over Exchange remote PowerShell,
 * writes those rows into the table and reads them back into recordsTable before rebuilding the
 * list. The checkbox handlers add and remove addresses in UserEmailAddrCollection. On OK, Email is
 * set and UserEmailColl points at that same dictionary; any other close clears both, so a caller
 * should check Email first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Data.OleDb;
using System.Linq;
using System.Security;
using System.Management;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Pelvera.Office.Application.UI;
using System.Text;
using Microsoft.Exchange.WebServices.Data;
using System.Globalization;
using System.Collections.ObjectModel;
using static Pelvera.Office.Application.Logging.ErrorLog;
using Microsoft.Online.Administration;
using System.Windows.Media;
using System.DirectoryServices;
using MailSuite.Support;


namespace IxneVio.Deprovision_Users
{
    /// <summary>
    /// Interaction logic for WindowEmailAddress.xaml
    /// </summary>
    public partial class WindowEmailAddress : Window
    {
        /// <summary>
        /// Passed as the module label to every error-log write in this window.
        /// </summary>
        public static string ModuleName = "WindowEmailAddress";
        /// <summary>
        /// Set to true only by OK, and only when at least one address is chosen. Window_Closing
        /// reads it to decide whether to keep or clear the selection.
        /// </summary>
        public bool Email = false;
        public Dictionary<string, string[]> AllUserEmailAddresses = new Dictionary<string, string[]>();
        public List<ListviewCol> Listviewitemcollection = new List<ListviewCol>();
        /// <summary>
        /// Source rows for the list, read by position, with column index 1 taken as the address. It
        /// is public so a caller can fill it before showing the window. GenerateEmailAddressData
        /// queries only when it holds no rows.
        /// </summary>
        public DataTable recordsTable = new DataTable();
        /// <summary>
        /// Working set of ticked addresses, keyed by address. The values added in this window are
        /// always empty arrays.
        /// </summary>
        public Dictionary<string, string[]> UserEmailAddrCollection = new Dictionary<string, string[]>();
        /// <summary>
        /// Result handed back to the caller. After OK it refers to the same dictionary object as
        /// UserEmailAddrCollection rather than to a separate copy.
        /// </summary>
        public Dictionary<string, string[]> UserEmailColl = new Dictionary<string, string[]>();
        bool isProcessEnded = false;
        /// <summary>
        /// Row model for the list. MBItem is the tick state, MBEmailAddress the shown address,
        /// MBColor a "Yes"/"No" search-hit flag, and Tag holds the address so the checkbox handlers
        /// can find their row.
        /// </summary>
        public class ListviewCol
        {
            public ListviewCol()
            {

            }
            public ListviewCol(bool itemchecked, string EmailAddr, string lstColor)
            {
                MBItem = itemchecked;
                MBEmailAddress = EmailAddr;
                MBColor = lstColor;

            }
            public string Tag { get; set; }
            public bool MBItem { get; set; }
            public string MBEmailAddress { get; set; }
            public string MBColor { get; set; }
        }
        /// <summary>
        /// Replaced on each refresh, so the start and cancel handlers are attached to a fresh
        /// instance every time.
        /// </summary>
        ProcessStatusUpdater objStatusUpdater = new ProcessStatusUpdater(true);
        CommonClass objCommon = new CommonClass();
        /// <summary>
        /// Addresses to tick in advance. Each is compared with the lower-cased, trimmed list
        /// address, so entries only match if they are already lower-case and trimmed.
        /// </summary>
        public List<string> EmailCollection = new List<string>();
        /// <summary>
        /// Set only by the refresh button before TableCreate and GenerateEmailAddressData use it as
        /// the cache table name.
        /// </summary>
        string tableName = string.Empty;
        /// <summary>
        /// Latest Current Date found in the cache table by TableCreate. It keeps the construction
        /// time if that query fails.
        /// </summary>
        DateTime dateCollectionTime = DateTime.Now;
        /// <summary>
        /// Holds one of SqlConnection, OleDbConnection or SQLiteConnection. It is built on first
        /// need and then shared by TableCreate and GenerateEmailAddressData for the window's
        /// lifetime. Code picks the provider by searching the lower-cased ToString text, which
        /// includes the type name: "sqliteconnection" does not contain "sqlconnection", so SQLite
        /// falls to the final else branch.
        /// </summary>
        object Connection = null;
        /// <summary>
        /// Highest Session Index already stored in the cache table. New rows get this value plus
        /// one, so each refresh is stamped as a new session.
        /// </summary>
        int sessionIndex = 0;

        public WindowEmailAddress()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows whatever recordsTable holds when the window opens. An empty table leaves the list
        /// empty until refresh.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                LoadMailboxtoListview();
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "Window_Loaded", ex.Message);
            }
        }
        /// <summary>
        /// Turns recordsTable into one ListviewCol per distinct address, ticks those found in
        /// EmailCollection and registers them as selected, then binds the sorted list to the
        /// ListView. Both GenerateEmailAddressData and Window_Loaded call it.
        /// </summary>
        private void LoadMailboxtoListview()
        {
            try
            {
                // A fresh local list per call, so each load replaces the bound items instead of
                // appending to earlier ones.
                List<ListviewCol> Listviewitemcollection = new List<ListviewCol>();
                List<string> lstUserCol = new List<string>();

                // With no rows the current ItemsSource is left unchanged. Refresh has already set
                // it to null, so the list ends up empty.
                if (recordsTable.Rows.Count > 0)
                {
                    // Dispatcher.Invoke runs the block on the window's UI thread, so this method
                    // works from whichever thread the status-updater handler calls it on.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        foreach (DataRow row in recordsTable.Rows)
                        {
                            // Index 1 is the E-mail Address column in the layout
                            // GenerateEmailAddressData inserts and TableCreate defines.
                            string EmailAddress = row[1].ToString();
                            string lstColor = "No";

                            if (!lstUserCol.Contains(EmailAddress))
                            {
                                lstUserCol.Add(EmailAddress);
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    ListviewCol Listviewitem = new ListviewCol() { Tag = EmailAddress, MBEmailAddress = EmailAddress, MBColor = lstColor };

                                    if (EmailCollection.Contains(EmailAddress.ToLower().Trim()))
                                    {
                                        Listviewitem.MBItem = true;
                                        // Dictionary.Add throws if the key already exists. That
                                        // exception ends the remaining loop and is logged by the
                                        // outer catch.
                                        UserEmailAddrCollection.Add(EmailAddress, new string[] { });
                                    }
                                    else
                                    {
                                        Listviewitem.MBItem = false;
                                    }
                                    Listviewitemcollection.Add(Listviewitem);
                                }));
                            }

                        }
                        // OrderBy is lazy, so the ListView enumerates a sorted view of the local
                        // list using the default string comparer.
                        lvwAllEmailAddress.ItemsSource = Listviewitemcollection.OrderBy(f => f.MBEmailAddress);
                    }));
                }
            }
            catch (Exception ex)
            {

                ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadMailboxtoListview()", ex.Message);

            }
        }


        private void btnOkEmail_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                // An empty selection keeps the window open with a warning, so OK never returns
                // Email true with no addresses.
                if (UserEmailAddrCollection.Count > 0)
                {
                    Email = true;
                    // This assignment shares the dictionary reference, so later changes to one
                    // dictionary show in the other.
                    UserEmailColl = UserEmailAddrCollection;
                    this.Close();
                }
                else
                {
                    MessageBox.Show("Select atleast one email address to proceed", "Email Addresses", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "btnOkEmail_Click", ex.Message);
            }

        }


        private void btnSearchUser_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool Result = false;
                List<ListviewCol> Listviewitemcollection = new List<ListviewCol>();
                string searchTxt = txtFindUser.Text.Trim();

                foreach (ListviewCol Listviewitem in lvwAllEmailAddress.Items)
                {
                    try
                    {
                        // New objects are built from the current items, copying the tick state, so
                        // rebinding keeps the ticks while resetting earlier highlights.
                        ListviewCol listview = new ListviewCol() { Tag = Listviewitem.MBEmailAddress, MBItem = Listviewitem.MBItem, MBEmailAddress = Listviewitem.MBEmailAddress };

                        // Blank or whitespace-only text clears all highlights and always ends with
                        // the "No object found" message, because Result stays false.
                        if (searchTxt != "")
                        {
                            if (Listviewitem.MBEmailAddress.ToLower().Contains(searchTxt.ToLower()))
                            {
                                listview.MBColor = "Yes";
                                Result = true;
                            }
                            else
                            {
                                listview.MBColor = "No";
                            }
                        }
                        else
                        {
                            listview.MBColor = "No";
                        }
                        // A row that throws is logged and left out of the rebuilt list, while the
                        // remaining rows are still processed.
                        Listviewitemcollection.Add(listview);
                    }
                    catch (Exception ex)
                    {

                        ActiveErrorLogWriter.WriteToLog(ModuleName, "btnSearchUser_Click", ex.Message);

                    }
                }

                // Rebinding to the rebuilt collection is what makes the new MBColor values show,
                // since ListviewCol raises no change notifications.
                lvwAllEmailAddress.ItemsSource = Listviewitemcollection.OrderBy(EmailAddress => EmailAddress.MBEmailAddress);

                if (Result == false)
                {
                    MessageBox.Show("No object found", "Find", MessageBoxButton.OK, MessageBoxImage.Information);

                }


            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "btnSearchUser_Click", ex.Message);
            }



        }


        /// <summary>
        /// Adds the ticked row's address to the selection. The row is matched by comparing its Tag
        /// with the sender checkbox's Tag, and Tag holds the address.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {

                CheckBox sndr = sender as CheckBox;
                // A checkbox with a null Tag throws here, and the tick is only logged, not
                // recorded.
                string Tagval = sndr.Tag.ToString();
                var Items = lvwAllEmailAddress.Items.Cast<ListviewCol>().Where(listcol => listcol.Tag.ToString() == Tagval);

                if (Items.ToList().Count > 0)
                {

                    foreach (var Usercol in Items.ToList())
                    {
                        // If the address is already a key, for example one pre-ticked on load, Add
                        // throws and the catch logs it. The existing entry stays.
                        UserEmailAddrCollection.Add(Usercol.MBEmailAddress, new string[] { });
                    }

                }


            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckBox_Checked", ex.Message);
            }
        }


        /// <summary>
        /// Mirror of CheckBox_Checked: removes the matching row's address from the selection.
        /// </summary>
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox sndr = sender as CheckBox;

                string Tagval = sndr.Tag.ToString();

                var Items = lvwAllEmailAddress.Items.Cast<ListviewCol>().Where(listcol => listcol.Tag.ToString() == Tagval);

                if (Items.ToList().Count > 0)
                {
                    foreach (var Usercol in Items.ToList())
                    {
                        // Dictionary.Remove returns false for an absent key instead of throwing,
                        // so unticking an unrecorded address has no effect.
                        UserEmailAddrCollection.Remove(Usercol.MBEmailAddress);
                    }

                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckBox_Unchecked", ex.Message);
            }

        }

        /// <summary>
        /// Lets Space toggle the selected row's checkbox from the list itself. The handlers above
        /// then run, so the selection stays in step.
        /// </summary>
        private void lvwAllEmailAddress_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // When the sender is a CheckBox, Space is left to its own default toggle, so the
                // check state is not flipped twice.
                if ((e.Key == Key.Space) && !(sender is CheckBox))
                {
                    int index = lvwAllEmailAddress.SelectedIndex;
                    // A SelectedIndex of -1 or a row without a generated container gives no
                    // checkbox here, and the resulting exception is logged.
                    ListViewItem lvitem = (ListViewItem)lvwAllEmailAddress.ItemContainerGenerator.ContainerFromIndex(index);
                    CheckBox cb = FindVisualChild<CheckBox>(lvitem, "chkGridBox");


                    // Setting IsChecked raises Checked or Unchecked, which updates
                    // UserEmailAddrCollection.
                    if (cb.IsChecked == true)
                    {
                        cb.IsChecked = false;
                    }
                    else
                    {
                        cb.IsChecked = true;
                    }
                }
            }
            catch (Exception ex)
            {

                ActiveErrorLogWriter.WriteToLog(ModuleName, "lvwAllEmailAddress_PreviewKeyDown", ex.Message);
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree under obj. It returns the first descendant of type
        /// childItem whose Name equals name, or null when none is found.
        /// </summary>
        public childItem FindVisualChild<childItem>(DependencyObject obj, string name)
                 where childItem : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                // The type test and the name test must both pass. A matching name on another type,
                // or another name on the same type, sends the search down into that child's
                // subtree.
                if (child != null && child is childItem && (child as FrameworkElement).Name.Equals(name))
                    return (childItem)child;
                else
                {
                    // Recursion descends before the next sibling is checked, so a match deeper in
                    // an earlier branch wins over a later sibling.
                    childItem childOfChild = FindVisualChild<childItem>(child, name);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }

        /// <summary>
        /// Runs on every close path: OK, Cancel, Escape and the title-bar button. Only a close
        /// after a successful OK keeps the selection.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                if (Email == true)
                {
                    if (UserEmailAddrCollection.Count > 0)
                    {
                        UserEmailColl = UserEmailAddrCollection;
                    }
                }
                else
                {
                    // Clears both dictionaries so a caller reading UserEmailColl after Cancel sees
                    // nothing.
                    UserEmailAddrCollection.Clear();
                    UserEmailColl.Clear();
                }

            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "Window_Closing", ex.Message);
            }

        }

        /// <summary>
        /// Closes without setting Email, so Window_Closing discards the selection.
        /// </summary>
        private void btnCancelEmail_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Escape behaves like Cancel. Any exception is ignored without logging.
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
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reloads mailbox data from the server. It clears the list, cached rows and selection,
        /// ensures the cache table exists, then starts a status-dialog process whose name is routed
        /// by objStatusUpdater_ProcessStart to GenerateEmailAddressData.
        /// </summary>
        private void btnrefreshUser_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                lvwAllEmailAddress.ItemsSource = null;
                // Emptying recordsTable is required, because GenerateEmailAddressData skips the
                // query whenever it still has rows.
                recordsTable.Rows.Clear();
                tableName = "Cache_Mailbox";
                // TableCreate must run before the data load, since it creates the table and sets
                // sessionIndex, which the new rows use.
                TableCreate(tableName);
                // Previous ticks are dropped because the rebuilt list may differ. Only
                // EmailCollection matches are ticked again during the load.
                UserEmailAddrCollection.Clear();
                objStatusUpdater = new ProcessStatusUpdater(true);
                objStatusUpdater.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(objStatusUpdater_ProcessStart);
                objStatusUpdater.ProcessCancel += new ProcessStatusDialog.ProcessCancelEventHandler(objStatusUpdater_ProcessCancel);
                // This process name must match the case label in objStatusUpdater_ProcessStart.
                objStatusUpdater.StartProcess(null, "GenerateEmailAddressData", null);
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "btnrefresh_Click", ex.Message);
            }
        }

        private void objStatusUpdater_ProcessStart(object sender, ProcessStartEventArgs e)
        {
            // Cancellation is enabled, but the cancel handler only sets isProcessEnded.
            objStatusUpdater.CanCancel = true;
            objStatusUpdater.MarqueeStyle = true;
            try
            {
                // Unknown process names fall through and do nothing.
                switch (e.ProcessName)
                {
                    case "GenerateEmailAddressData":
                        GenerateEmailAddressData();
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "objStatusUpdater_ProcessStart", ex.Message);
            }
        }
        private void objStatusUpdater_ProcessCancel(object sender, ProcessCancelEventArgs e)
        {
            isProcessEnded = true;
        }
        /// <summary>
        /// Fetches every mailbox over remote PowerShell, stores the rows in the cache table with
        /// the next session index, reloads recordsTable from that table and rebuilds the list. A
        /// non-empty recordsTable skips all of this.
        /// </summary>
        private void GenerateEmailAddressData()
        {
            try
            {

                #region Database connection opening and closing
                // Same lazy set-up as in TableCreate. Whichever of the two runs first creates the
                // connection object.
                if (Connection == null)
                {
                    SPOnlineReporter.DatabaseSettings dbSettings = new SPOnlineReporter.DatabaseSettings();
                    string logPath = objCommon.getLogFOlder();
                    string dbSettingsPath = String.Format("{0}\\{1}\\{2}.XML", logPath, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                    string ServerName = string.Empty, UserName = string.Empty, Password = string.Empty;
                    short DatabaseType = 0; short Authentication = 0;
                    Connection = dbSettings.GetSqlServerSettingsFromXML(dbSettingsPath, ref DatabaseType, ref ServerName, ref UserName, ref Password, ref Authentication, Valuestore.TenantName);
                }
                #endregion


                if (recordsTable.Rows.Count == 0)
                {
                    #region getting email addresses


                    DataTable dataResult = new DataTable();


                    // Copies the stored password into a SecureString one character at a time,
                    // because PSCredential takes only a SecureString.
                    var Password = Valuestore.Password; SecureString passWord = new SecureString();
                    for (int x = 0; x < Password.Length; x++)
                    {
                        char data = Password[x];
                        passWord.AppendChar(data);
                    }
                    System.Management.Automation.PSCredential credentialsToUse = new System.Management.Automation.PSCredential(Valuestore.UserName, passWord);
                    // Targets the Exchange remote PowerShell endpoint with the Microsoft.Exchange
                    // shell schema and these credentials.
                    WSManConnectionInfo userConnection = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", credentialsToUse);

                    DateTime currentDate = DateTime.Now;
                    string URI = "https://outlook.office365.com/powershell-liveid/";
                    Runspace userRunspace = null;

                    // Without MFA a new runspace is opened on each call and closed in the finally
                    // block. With MFA one runspace is kept in Valuestore.RegularRunspace and
                    // reused across calls.
                    if (!Valuestore.UseMFA)
                    {
                        MailSuite.Support.Common.OpenRunspace(Valuestore.UserName, Valuestore.Password, URI, out userRunspace, userConnection, "");

                        if (userRunspace.RunspaceStateInfo.State == RunspaceState.Closed)
                        {
                            userRunspace.Open();
                        }
                        
                    }
                    else
                    {
                        string powerShellStdOut = string.Empty;
                        if (Valuestore.RegularRunspace == null)
                        {
                            MailSuite.Support.Common.ConnectToMFA(ref powerShellStdOut, out userRunspace, "");
                            Valuestore.RegularRunspace = userRunspace;
                        }
                        else
                        {
                            userRunspace = Valuestore.RegularRunspace;
                            // A stored MFA runspace that is closed is replaced by a new MFA
                            // connection, which is stored again for later calls.
                            if (userRunspace.RunspaceStateInfo.State == RunspaceState.Closed)
                            {
                                MailSuite.Support.Common.ConnectToMFA(ref powerShellStdOut, out userRunspace, "");
                                Valuestore.RegularRunspace = userRunspace;
                            }
                        }
                    }



                    PowerShell powershell4 = null;

                    try
                    {
                        powershell4 = PowerShell.Create().AddCommand("Get-Mailbox");
                        // ResultSize unlimited asks for every mailbox rather than a capped count.
                        powershell4.AddParameter("-ResultSize", "unlimited");
                        powershell4.Runspace = userRunspace;
                        Collection<PSObject> result4 = powershell4.Invoke();


                        // The column order matches the table TableCreate defines. SqlBulkCopy
                        // without column mappings pairs columns by position, so reordering these
                        // would put values in the wrong columns.
                        dataResult.Columns.Add("Display Name");
                        dataResult.Columns.Add("E-mail Address");
                        dataResult.Columns.Add("Distinguished Name");
                        dataResult.Columns.Add("Alias");
                        dataResult.Columns.Add("Identity");
                        dataResult.Columns.Add("ObjectType");
                        dataResult.Columns.Add("Recipient Type");
                        dataResult.Columns.Add("Session Index");
                        dataResult.Columns.Add("Current Date");
                        dataResult.Columns.Add("Context Login");

                        foreach (var record in result4)
                        {
                            // Skips mailboxes whose display name is exactly "Discovery Search
                            // Mailbox". A null property value throws here, which ends the loop in
                            // the outer catch, so nothing from this run is stored.
                            if (record.Properties["DisplayName"].Value.ToString() != "Discovery Search Mailbox")
                            {
                                DataRow newrecord = dataResult.NewRow();
                                newrecord["Display Name"] = record.Properties["DisplayName"].Value.ToString();
                                newrecord["E-mail Address"] = record.Properties["primarysmtpaddress"].Value.ToString();
                                newrecord["Distinguished Name"] = record.Properties["DistinguishedName"].Value.ToString();
                                newrecord["Alias"] = record.Properties["Alias"].Value.ToString();
                                newrecord["Identity"] = record.Properties["Identity"].Value.ToString();
                                newrecord["ObjectType"] = "user";
                                newrecord["Recipient Type"] = record.Properties["RecipientTypeDetails"].Value.ToString();
                                // For example, if TableCreate found a maximum Session Index of 3,
                                // every row in this run gets 4. For an empty table it stays at 0,
                                // so rows get 1.
                                newrecord["Session Index"] = sessionIndex + 1;
                                // The invariant-culture format keeps the date text independent of
                                // the machine's regional settings before conversion.
                                newrecord["Current Date"] = objCommon.ConvertValueToDbtype(currentDate.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                newrecord["Context Login"] = Environment.UserDomainName + "\\" + Environment.UserName;
                                dataResult.Rows.Add(newrecord);
                                dataResult.AcceptChanges();
                            }
                        }


                        // With no mailbox rows nothing is written, but the list is still rebuilt
                        // from the empty recordsTable.
                        if (dataResult.Rows.Count > 0)
                        {

                            #region Data inserting
                            if (Connection.ToString().ToLower().Contains("sqlconnection"))
                            {
                                SqlConnection dbConn = (SqlConnection)Connection;
                                // Open throws if the connection is already open, and that
                                // exception is swallowed. This makes the call mean "open if not
                                // already open" and lets the same connection be reused on later
                                // refreshes.
                                try { dbConn.Open(); }
                                catch { }
                                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(dbConn))
                                {
                                    // Rows are sent in batches of 100. A timeout of 0 means the
                                    // copy has no time limit.
                                    bulkCopy.BatchSize = 100;
                                    bulkCopy.BulkCopyTimeout = 0;
                                    bulkCopy.DestinationTableName = tableName;
                                    bulkCopy.WriteToServer(dataResult);
                                }
                                // recordsTable is replaced by what the helper reads back from the
                                // whole cache table, not just the rows from this run.
                                recordsTable = objCommon.getRecordsFromSql(String.Format("[dbo].[{0}]", tableName), dbConn, "");
                            }
                            else if (Connection.ToString().ToLower().Contains("oledbconnection"))
                            {
                                OleDbConnection dbConn = (OleDbConnection)Connection;
                                try { dbConn.Open(); }
                                catch { }
                                foreach (DataRow drRecord in dataResult.Rows)
                                {
                                    try
                                    {
                                        StringBuilder nwQry = new StringBuilder();
                                        // Builds one INSERT per row from the column names. The
                                        // values are passed as parameters rather than written into
                                        // the SQL text.
                                        nwQry.Append(String.Format("INSERT INTO [{0}] ", tableName));
                                        nwQry.Append("(");
                                        foreach (DataColumn column in dataResult.Columns)
                                        {
                                            try
                                            {
                                                nwQry.Append(String.Format("[{0}], ", column.ColumnName));
                                            }
                                            catch (Exception ex)
                                            {
                                                ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateEmailAddressData()", ex.Message);
                                            }
                                        }
                                        // Removes the comma of the trailing ", ", so "[Alias],
                                        // [Identity], " becomes "[Alias], [Identity] " before the
                                        // ")" is added.
                                        nwQry.Remove(nwQry.Length - 2, 1);
                                        nwQry.Append(")");
                                        nwQry.Append(" VALUES (");
                                        List<object> paramValues = new List<object>();
                                        foreach (DataColumn dColumn in dataResult.Columns)
                                        {
                                            // Empty strings are stored as DBNull, so blank fields
                                            // become NULL instead of empty text.
                                            string columnValue = drRecord[dColumn.ColumnName].ToString();
                                            if (columnValue == "")
                                            {
                                                columnValue = null;
                                            }
                                            paramValues.Add((object)columnValue ?? DBNull.Value);
                                            // OleDb uses positional "?" markers, so parameters
                                            // must be added in the same column order as the
                                            // markers.
                                            nwQry.Append("?, ");
                                        }
                                        nwQry.Remove(nwQry.Length - 2, 1);
                                        string insertQry = nwQry.Append(")").ToString();
                                        // Collapses doubled brackets that would appear if a column
                                        // name already carried its own brackets.
                                        if (insertQry.ToLower().Contains("[["))
                                        {
                                            insertQry = insertQry.Replace("[[", "[");
                                        }
                                        if (insertQry.ToLower().Contains("]]"))
                                        {
                                            insertQry = insertQry.Replace("]]", "]");
                                        }
                                        OleDbCommand insertCmd = new OleDbCommand(insertQry, dbConn);
                                        for (int p = 0; p < paramValues.Count; p++)
                                        {
                                            // The "@p" names are ignored by OleDb; only the order
                                            // of the parameters matters.
                                            insertCmd.Parameters.AddWithValue("@p" + p, paramValues[p]);
                                        }
                                        // A row that fails to insert is logged, and the loop moves
                                        // on to the next row.
                                        insertCmd.ExecuteNonQuery();
                                    }
                                    catch (Exception ex)
                                    {
                                        ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateEmailAddressData()", ex.Message);
                                    }

                                }
                                recordsTable = objCommon.getRecordsFromMdb(tableName, dbConn, "");
                            }
                            else
                            {
                                SQLiteConnection dbConn = (SQLiteConnection)Connection;
                                try { dbConn.Open(); }
                                catch { }
                                foreach (DataRow drRecord in dataResult.Rows)
                                {
                                    try
                                    {
                                        StringBuilder nwQry = new StringBuilder();
                                        nwQry.Append(String.Format("INSERT INTO [{0}] ", tableName));
                                        nwQry.Append("(");
                                        foreach (DataColumn column in dataResult.Columns)
                                        {

                                            try
                                            {
                                                nwQry.Append(String.Format("[{0}], ", column.ColumnName));
                                            }
                                            catch (Exception ex)
                                            {
                                                ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateEmailAddressData()", ex.Message);
                                            }
                                        }
                                        nwQry.Remove(nwQry.Length - 2, 1);
                                        nwQry.Append(")");
                                        nwQry.Append(" VALUES (");
                                        List<object> paramValues = new List<object>();
                                        foreach (DataColumn dColumn in dataResult.Columns)
                                        {
                                            string columnValue = drRecord[dColumn.ColumnName].ToString();
                                            if (columnValue == "")
                                            {
                                                columnValue = null;
                                            }
                                            // The placeholder number is taken before the value is
                                            // added, so "@p0" pairs with paramValues[0]. The names
                                            // added below therefore match these placeholders.
                                            nwQry.Append(String.Format("@p{0}, ", paramValues.Count));
                                            paramValues.Add((object)columnValue ?? DBNull.Value);
                                        }
                                        nwQry.Remove(nwQry.Length - 2, 1);
                                        string insertQry = nwQry.Append(")").ToString();
                                        if (insertQry.ToLower().Contains("[["))
                                        {
                                            insertQry = insertQry.Replace("[[", "[");
                                        }
                                        if (insertQry.ToLower().Contains("]]"))
                                        {
                                            insertQry = insertQry.Replace("]]", "]");
                                        }
                                        SQLiteCommand insertCmd = new SQLiteCommand(insertQry, dbConn);
                                        for (int p = 0; p < paramValues.Count; p++)
                                        {
                                            insertCmd.Parameters.AddWithValue("@p" + p, paramValues[p]);
                                        }
                                        insertCmd.ExecuteNonQuery();
                                    }
                                    catch (Exception ex)
                                    {
                                        ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateEmailAddressData()", ex.Message);
                                    }

                                }
                                recordsTable = objCommon.getRecordsFromSqlite(tableName, dbConn, "");
                            }
                            #endregion
                        }

                        // Rebuilds the ListView from the reloaded recordsTable, marshalled to the
                        // UI thread inside that method.
                        LoadMailboxtoListview();
                    }
                    catch (Exception ex)
                    {
                        ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateEmailAddressData()", ex.Message);
                    }

                    finally
                    {
                        try
                        {
                            // Only the non-MFA runspace is closed and disposed. The MFA runspace
                            // stays open in Valuestore for reuse.
                            if (!Valuestore.UseMFA)
                            {
                                userRunspace.Close();
                                userRunspace.Dispose();
                                userRunspace = null;
                            }
                            powershell4.Dispose();
                            powershell4 = null;
                            credentialsToUse = null;
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateEmailAddressData()", ex.Message);
                        }
                    }

                    #endregion


                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateEmailAddressData()", ex.Message);
            }

        }
        /// <summary>
        /// Makes sure the cache table exists for the current provider and reads its highest Session
        /// Index and latest Current Date into fields. Refresh calls it before
        /// GenerateEmailAddressData, which depends on sessionIndex.
        /// </summary>
        private void TableCreate(string tableName)
        {
            try
            {
                if (Connection == null)
                {
                    SPOnlineReporter.DatabaseSettings dbSettings = new SPOnlineReporter.DatabaseSettings();
                    string logPath = objCommon.getLogFOlder();
                    string dbSettingsPath = String.Format("{0}\\{1}\\{2}.XML", logPath, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                    string ServerName = string.Empty, UserName = string.Empty, Password = string.Empty;
                    short DatabaseType = 0; short Authentication = 0;
                    Connection = dbSettings.GetSqlServerSettingsFromXML(dbSettingsPath, ref DatabaseType, ref ServerName, ref UserName, ref Password, ref Authentication, Valuestore.TenantName);
                }
                #region tableCreate
                if (Connection.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection dbConn = (OleDbConnection)Connection;
                    try { dbConn.Open(); }
                    catch { }
                    // Restricting the fourth schema value to "TABLE" limits the list to user
                    // tables. Column 2 of each schema row is the table name.
                    string[] restrictionValues = new string[] { null, null, null, "TABLE" };
                    List<string> tables = new List<string>();
                    foreach (DataRow drRow in dbConn.GetSchema("Tables", restrictionValues).Rows)
                    {
                        try
                        {
                            tables.Add(drRow.ItemArray[2].ToString());
                        }
                        catch (Exception ex)
                        {

                            ActiveErrorLogWriter.WriteToLog(ModuleName, "TableCreate", ex.Message);
                        }
                    }

                    // The name check is an exact, case-sensitive list lookup against the schema
                    // names.
                    if (!tables.Contains(tableName))
                    {
                        using (OleDbCommand createTableCommand = new OleDbCommand(String.Format("CREATE TABLE [{0}] ([Display Name] LONGTEXT, [E-mail Address] LONGTEXT, [Distinguished Name] LONGTEXT, [Alias] LONGTEXT, [Identity] LONGTEXT, [ObjectType] LONGTEXT, [Recipient Type] LONGTEXT, [Session Index] integer,[Current Date] datetime, [Context Login] LONGTEXT)", tableName), dbConn))
                        {
                            createTableCommand.ExecuteNonQuery();
                        }
                    }
                    // On an empty table Max returns DBNull, Convert.ToInt32 throws, and
                    // sessionIndex keeps its previous value, which is 0 on a fresh window.
                    using (OleDbCommand selectCmd = new OleDbCommand(String.Format("SELECT Max([Session Index]) FROM [{0}]", tableName), dbConn))
                    {
                        try
                        {
                            sessionIndex = Convert.ToInt32(selectCmd.ExecuteScalar());
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "TableCreate", ex.Message);
                        }
                    }
                    using (OleDbCommand selectCmd = new OleDbCommand(String.Format("SELECT Max([Current Date]) FROM [{0}]", tableName), dbConn))
                    {
                        try
                        {
                            // As with the session index, an empty table leaves dateCollectionTime
                            // unchanged.
                            dateCollectionTime = Convert.ToDateTime(selectCmd.ExecuteScalar());
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "TableCreate", ex.Message);
                        }
                    }

                }
                else if (Connection.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection dbConn = (SqlConnection)Connection;
                    try { dbConn.Open(); }
                    catch { }
                    // The existence check looks up the name in sysobjects, so an existing object
                    // of that name also prevents creation.
                    using (SqlCommand createTableCommand = new SqlCommand(String.Format("If not exists (select name from sysobjects where name = '{0}') CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max),[Distinguished Name] nvarchar(max),[Alias] nvarchar(max), [Identity] nvarchar(max), [ObjectType] nvarchar(max), [Recipient Type] nvarchar(max), [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max))", tableName, tableName), dbConn))
                    {
                        createTableCommand.ExecuteNonQuery();
                    }

                    using (SqlCommand selectCmd = new SqlCommand(String.Format("SELECT Max([Session Index]) FROM [dbo].[{0}]", tableName), dbConn))
                    {
                        try
                        {
                            sessionIndex = Convert.ToInt32(selectCmd.ExecuteScalar());
                        }
                        catch { }
                    }
                    using (SqlCommand selectCmd = new SqlCommand(String.Format("SELECT Max([Current Date]) FROM [dbo].[{0}]", tableName), dbConn))
                    {
                        try
                        {
                            dateCollectionTime = Convert.ToDateTime(selectCmd.ExecuteScalar());
                        }
                        catch { }
                    }
                }
                else
                {
                    SQLiteConnection dbConn = (SQLiteConnection)Connection;
                    try { dbConn.Open(); }
                    catch { }
                    // SQLite's IF NOT EXISTS makes the create a no-op when the table already
                    // exists.
                    using (SQLiteCommand createTableCommand = new SQLiteCommand(String.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar,[Alias] nvarchar, [Identity] nvarchar, [ObjectType] nvarchar, [Recipient Type] nvarchar, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar)", tableName, tableName), dbConn))
                    {
                        createTableCommand.ExecuteNonQuery();
                    }

                    using (SQLiteCommand selectCmd = new SQLiteCommand(String.Format("SELECT Max([Session Index]) FROM [{0}]", tableName), dbConn))
                    {
                        try
                        {
                            // On an empty table Max yields DBNull, whose text is empty, so
                            // Int32.Parse throws. The silent catch then keeps sessionIndex
                            // unchanged.
                            sessionIndex = Int32.Parse(selectCmd.ExecuteScalar().ToString());
                        }
                        catch { }
                    }
                    using (SQLiteCommand selectCmd = new SQLiteCommand(String.Format("SELECT Max([Current Date]) FROM [{0}]", tableName), dbConn))
                    {
                        try
                        {
                            dateCollectionTime = DateTime.Parse(selectCmd.ExecuteScalar().ToString());
                        }
                        catch { }
                    }

                }
                #endregion
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "TableCreate", ex.Message);
            }
        }
    }
}

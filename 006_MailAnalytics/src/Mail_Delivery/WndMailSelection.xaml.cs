/*
 * Runs a two-step dialog. It first lists the tenant's mailboxes, then lists the chosen mailbox's
 * Sent Items mails within a date range, and keeps the ids of the chosen mail. A BackgroundWorker
 * runs GenerateData. It reads the latest session of mailbox rows from the report database, or,
 * when there are none or on refresh, fetches them with Get-Mailbox over remote PowerShell and
 * stores them as a new session. Next starts a second worker that connects to EWS, walks the Sent
 * Items folder tree and calls EnumerateItems for each folder. Worker threads reach controls only
 * through Dispatcher.
 */
using ListviewCol = IxneVio.ListviewCol;
using MailboxReceipentCollection = MailSuite.Support.TeamsReceipentCollection;
namespace Mail_Analytics.Mail_Delivery
{
    using ExchangeMailExtractor;
    using Microsoft.Exchange.WebServices.Data;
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
    using System.Management.Automation.Runspaces;
    using System.Net;
    using System.Net.Security;
    using System.Security;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;
    using Pelvera.Office.Application.Logging;
    using MailSuite.Support;

    public partial class WndMailSelection : Window
    {
        /// <summary>
        /// Source name passed as the first argument to most error log writes in this class, so log
        /// entries can be traced back to this window.
        /// </summary>
        string g_onUnload = "Mail_Analytics.Mail_Delivery_WndMailSelection";
        /// <summary>
        /// Set in windowloaded from the evaluation-type setting held in Valuestore: true for the
        /// eval type, false otherwise.
        /// </summary>
        public bool evalversion;

        /// <summary>
        /// Chooses between cached and live data in GenerateData. It is false after a plain window
        /// load, so stored rows for the current session are reused when there are any.
        /// btnRefresh_Click sets it to true, which forces a fresh Get-Mailbox query.
        /// </summary>
        bool issuessearch;
        /// <summary>
        /// Cleared in the finally block of bgWorkerGetMails_DoWork once the mail fetch ends,
        /// whether it succeeded or not.
        /// </summary>
        bool isFetchingMails;
        /// <summary>
        /// Holds the text of the last MAX([Session Index]) query built by GetSessionIndex.
        /// </summary>
        public string sessionindexcommand = string.Empty;
        /// <summary>
        /// List item objects for the mailbox list. BindingRecordsintolistview replaces this list on
        /// every bind and fills it only inside dispatcher callbacks, so it is changed on the UI
        /// thread.
        /// </summary>
        public List<ListviewCol> Listviewcollection = new List<ListviewCol>();
        /// <summary>
        /// Name and address pairs built alongside Listviewcollection, one for each listed mailbox.
        /// </summary>
        public List<MailExport.ADUserDetails> ADUserColl = new List<MailExport.ADUserDetails>();
        /// <summary>
        /// Recipient entries that drive the "N selected out of M" label. Binding adds one for each
        /// mailbox whose address appears in Valuestore.Userinboxconversationsummary. btnok_Click
        /// replaces the contents with the single mailbox chosen before fetching mails.
        /// </summary>
        List<MailboxReceipentCollection> unselectedItemCollection = new List<MailboxReceipentCollection>();
        List<ListviewCol> unselectedItems = new List<ListviewCol>();
        /// <summary>
        /// DateCondition is the combo text, for example "last week". DateValue is either one
        /// "MM/dd/yyyy HH:mm:ss" stamp or two stamps joined by " to ". EnumerateItems sets both and
        /// then parses DateValue to build the EWS date filter.
        /// </summary>
        public string DateCondition = string.Empty; public string DateValue = string.Empty;
        /// <summary>
        /// Time shown in the LastRun label. GenerateData sets it to the current time, but
        /// GetSessionIndex may replace it with the newest [Current Date] stored in the table.
        /// </summary>
        DateTime CurDate = System.DateTime.Now;
        /// <summary>
        /// Cleared by getCreationCommand and passed to CheckandCreateDBTables as its last argument.
        /// </summary>
        string DomainName = string.Empty;
        /// <summary>
        /// Address of the mailbox whose folders EnumerateItems last searched.
        /// </summary>
        public string SelectedMailbox = string.Empty;
        /// <summary>
        /// Both ids are filled from the selected grid row only on the Finish step, right before the
        /// window closes.
        /// </summary>
        public string SelectedItemIds = string.Empty;
        public string ConversationIds = string.Empty;

        /// <summary>
        /// A new instance is created for every load and refresh, so handlers are attached to a
        /// fresh worker each time rather than piling up on one. GenerateData reads its
        /// CancellationPending flag between Get-Mailbox results.
        /// </summary>
        BackgroundWorker bgWorkerGetUser = new BackgroundWorker();

        /// <summary>
        /// Copied from Valuestore at the start of each live query and used to build the PowerShell
        /// credential.
        /// </summary>
        string UserName = string.Empty;
        string Password = string.Empty;
        /// <summary>
        /// Name of the report table. It is set to "ListOfMailbox" before each worker starts and is
        /// formatted directly into the CREATE, SELECT and INSERT text.
        /// </summary>
        string mbTable = string.Empty;
        /// <summary>
        /// In-memory copy of the mailbox rows. GetMailboxFromDB fills it from the database, or a
        /// live query replaces it with a new 10-column table. BindingRecordsintolistview reads its
        /// first seven columns by position. Reports is only tested when connections are closed
        /// after a live query.
        /// </summary>
        DataTable mbTableSchema = new DataTable(); private object Reports;
        /// <summary>
        /// One connection per supported database kind, produced by Common.OpenSQLConnection. Which
        /// one the helpers use is chosen from Valuestore.DBType.
        /// </summary>
        SqlConnection mCon; private SQLiteConnection mCon3; private OleDbConnection mCon2;
        /// <summary>
        /// Highest [Session Index] in the table. Reads filter on this value and new rows are
        /// stamped with sessionIndex + 1. Example: with a table maximum of 4, a cached load reads
        /// the rows of session 4, while a refresh writes its rows as session 5.
        /// </summary>
        public int sessionIndex;

        /// <summary>
        /// Header title and description shown during the mailbox step. The mail step swaps in the
        /// pair on the next line, and Back swaps this pair in again.
        /// </summary>
        string mailboxSelectionTitle = "Mailbox Selection"; string mailboxSelectionDescription = "Select a mailbox and a time period for which Subjects need to be listed from the Sent Items folder. You will then be able to select a particular Subject that needs to be analyzed for each recipient of mail with this Subject.";
        string mailSelectionTitle = "Mail Item Selection"; string mailSelectionDescription = "Select a Subject line from the list below to check the status of the mail item containing this Subject for each mail recipient.";
        /// <summary>
        /// This field hides Window.DialogResult. Assignments in this class set this plain bool and
        /// do not change the value returned by ShowDialog.
        /// </summary>
        public bool DialogResult;
        public WndMailSelection()
        {
            InitializeComponent();
            // Selecting the first range raises daterangecombo_selectionchanged at once, so the
            // date pickers already hold values before the window loads.
            daterangecombo.SelectedIndex = 0;
        }

        #region useronly
        /// <summary>
        /// Lets Space toggle the row checkbox named chkGridBox in the mailbox list while the list
        /// has keyboard focus. The toggle is skipped when the sender is itself a CheckBox, because
        /// a focused CheckBox already toggles on Space and a second toggle would undo it.
        /// </summary>
        private void preview_LstBox(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Space)
                {
                    if (sender as CheckBox == null)
                    {
                        var index = LstVwListofMailboxesandGroupBoxes.SelectedIndex;
                        // With no selected row the index is -1 and no container comes back. The
                        // checkbox lookup then yields null, and the exception from reading
                        // IsChecked is logged by the catch below.
                        ListViewItem lvItem = (ListViewItem)LstVwListofMailboxesandGroupBoxes.ItemContainerGenerator.ContainerFromIndex(index);
                        var checkbox = FindVisualChild<CheckBox>(lvItem, "chkGridBox");
                        if (checkbox.IsChecked == true)
                            checkbox.IsChecked = false;
                        else
                            checkbox.IsChecked = true;
                    }
                }
            }
            catch (Exception oException)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(g_onUnload, "LstVwListofMailboxesandGroupBoxes_PreviewKeyDown", oException.Message);
            }
        }

        /// <summary>
        /// Sets the two date pickers for the chosen range. The week runs Sunday to Saturday,
        /// because DayOfWeek counts Sunday as 0. Example: on a Wednesday (3), weekstart is three
        /// days back, and weekend is weekstart plus 7 days minus one second, the following Saturday
        /// at 23:59:59, which .Date trims to Saturday.
        /// </summary>
        private void daterangecombo_selectionchanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBoxItem cmbitem = daterangecombo.SelectedItem as ComboBoxItem;
                // The item text is lowered so the case labels below match. If the selected item is
                // not a ComboBoxItem, cmbitem is null and the exception is logged.
                string Selection = cmbitem.Content.ToString().ToLower();
                DateTime todaydate = DateTime.Today;
                // One second before today's midnight falls on the previous day, so
                // yesterdaydate.Date gives yesterday.
                DateTime yesterdaydate = todaydate.AddSeconds(-1);
                DateTime weekstart = todaydate.AddDays(-(int)(todaydate.DayOfWeek));
                DateTime weekend = weekstart.AddDays(7).AddSeconds(-1);
                DateTime lastweekstart = weekstart.AddDays(-7);
                DateTime lastweekend = weekstart.AddSeconds(-1);
                // Moves back Day - 1 days to the first of the month. Example: on day 15 it
                // subtracts 14 days. One second before the next month's first, truncated with
                // .Date, gives the month's last day.
                DateTime monthstart = todaydate.AddDays(1 - todaydate.Day);
                DateTime monthend = monthstart.AddMonths(1).AddSeconds(-1);
                DateTime lastmonthstart = monthstart.AddMonths(-1);
                DateTime lastmonthend = monthstart.AddSeconds(-1);

                // Resets both pickers to visible and read-only before each case. Fixed ranges then
                // show their start and end without allowing edits, and the single-date cases below
                // hide the second picker again.
                DateRangepicker2.Visibility = Visibility.Visible;
                DateRange3.Visibility = Visibility.Visible;
                DateRangepicker3.Visibility = Visibility.Visible;
                lbldaterange.Visibility = Visibility.Visible;
                DateRangepicker2.IsEnabled = false;
                DateRangepicker3.IsEnabled = false;

                switch (Selection)
                {
                    case "yesterday":
                        DateRangepicker2.SelectedDate = yesterdaydate.Date;
                        DateRangepicker2.IsEnabled = false;
                        DateRangepicker3.IsEnabled = false;
                        DateRangepicker3.SelectedDate = yesterdaydate.Date;
                        break;
                    case "today":
                        DateRangepicker2.SelectedDate = todaydate.Date;
                        DateRangepicker2.IsEnabled = false;
                        DateRangepicker3.IsEnabled = false;
                        DateRangepicker3.SelectedDate = todaydate.Date;
                        break;
                    case "last 7 days":
                        DateRangepicker2.SelectedDate = todaydate.AddDays(-6).Date;
                        DateRangepicker2.IsEnabled = false;
                        DateRangepicker3.IsEnabled = false;
                        DateRangepicker3.SelectedDate = todaydate.Date;
                        break;
                    case "last week":
                        DateRangepicker2.SelectedDate = lastweekstart.Date;
                        DateRangepicker2.IsEnabled = false;
                        DateRangepicker3.IsEnabled = false;
                        DateRangepicker3.SelectedDate = lastweekend.Date;
                        break;
                    case "this week":
                        DateRangepicker2.SelectedDate = weekstart.Date;
                        DateRangepicker2.IsEnabled = false;
                        DateRangepicker3.IsEnabled = false;
                        DateRangepicker3.SelectedDate = weekend.Date;
                        break;
                    case "last month":
                        DateRangepicker2.SelectedDate = lastmonthstart.Date;
                        DateRangepicker2.IsEnabled = false;
                        DateRangepicker3.IsEnabled = false;
                        DateRangepicker3.SelectedDate = lastmonthend.Date;
                        break;
                    case "this month":
                        DateRangepicker2.SelectedDate = monthstart.Date;
                        DateRangepicker2.IsEnabled = false;
                        DateRangepicker3.IsEnabled = false;
                        DateRangepicker3.SelectedDate = monthend.Date;
                        break;
                    // The single-date conditions make only the first picker editable. The hidden
                    // second picker gets a copy of the first date only at this moment. Later edits
                    // to the first picker are not copied, and EnumerateItems reads only the first
                    // picker for these cases.
                    case "on":
                        DateRangepicker2.SelectedDate = todaydate.Date;
                        DateRangepicker2.IsEnabled = true;
                        DateRangepicker3.Visibility = Visibility.Hidden;
                        lbldaterange.Visibility = Visibility.Hidden;
                        DateRangepicker3.SelectedDate = DateRangepicker2.SelectedDate;
                        break;
                    case "on or after":
                        DateRangepicker2.SelectedDate = todaydate.Date;
                        DateRangepicker2.IsEnabled = true;
                        DateRangepicker3.Visibility = Visibility.Hidden;
                        lbldaterange.Visibility = Visibility.Hidden;
                        DateRangepicker3.SelectedDate = DateRangepicker2.SelectedDate;
                        break;
                    case "on or before":
                        DateRangepicker2.SelectedDate = todaydate.Date;
                        DateRangepicker2.IsEnabled = true;
                        DateRangepicker3.Visibility = Visibility.Hidden;
                        lbldaterange.Visibility = Visibility.Hidden;
                        DateRangepicker3.SelectedDate = DateRangepicker2.SelectedDate;
                        break;
                    // No dates are assigned here. "between" keeps whatever the previously selected
                    // range put into both pickers and just unlocks them for editing.
                    case "between":
                        DateRangepicker2.IsEnabled = true;
                        DateRangepicker3.IsEnabled = true;
                        DateRange3.IsEnabled = true;
                        lbldaterange.IsEnabled = true;
                        break;
                }
            }
            catch (Exception oException)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(g_onUnload, "daterangecombo_selectionchanged", oException.Message);
            }
        }

        /// <summary>
        /// Rebuilds the mailbox list so that rows whose name or address contains the search text,
        /// ignoring case, get MBColor "Yes" and all others get "No". Rows are not filtered out. The
        /// whole list comes back sorted by MBName.
        /// </summary>
        private void btnSearchUser_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool flag = false;
                List<ListviewCol> prLstView = new List<ListviewCol>();
                string txtboxxtrim = txtusersearch.Text.Trim();

                // Reads the rows currently shown and copies each one, so a search works on the
                // result of the previous bind or search. MBItem and the other fields carry over
                // unchanged.
                foreach (ListviewCol value in LstVwListofMailboxesandGroupBoxes.Items)
                {
                    try
                    {
                        if (txtboxxtrim != "")
                        {
                            // The name is tested first and the address only when the name does not
                            // match, so a matching row is added once. A row that throws here, for
                            // example on a null name, is logged and left out of the new list.
                            if (value.MBName.ToLower().Contains(txtboxxtrim.ToLower()))
                            {
                                ListviewCol col2 = new ListviewCol
                                {
                                    Tag = value.MBEmailAddress,
                                    MBItem = value.MBItem,
                                    MBName = value.MBName,
                                    MBEmailAddress = value.MBEmailAddress,
                                    MBDistingName = value.MBDistingName,
                                    MBAlias = value.MBAlias,
                                    MBIdentity = value.MBIdentity,
                                    MBType = value.MBType,
                                    MBColor = "Yes"
                                };
                                prLstView.Add(col2);
                                flag = true;
                            }
                            else if (value.MBEmailAddress.ToLower().Contains(txtboxxtrim.ToLower()))
                            {
                                ListviewCol col1 = new ListviewCol
                                {
                                    Tag = value.MBEmailAddress,
                                    MBItem = value.MBItem,
                                    MBName = value.MBName,
                                    MBEmailAddress = value.MBEmailAddress,
                                    MBDistingName = value.MBDistingName,
                                    MBAlias = value.MBAlias,
                                    MBIdentity = value.MBIdentity,
                                    MBType = value.MBType,
                                    MBColor = "Yes"
                                };
                                prLstView.Add(col1);
                                flag = true;
                            }
                            else
                            {
                                ListviewCol col3 = new ListviewCol
                                {
                                    Tag = value.MBEmailAddress,
                                    MBItem = value.MBItem,
                                    MBName = value.MBName,
                                    MBEmailAddress = value.MBEmailAddress,
                                    MBDistingName = value.MBDistingName,
                                    MBAlias = value.MBAlias,
                                    MBIdentity = value.MBIdentity,
                                    MBType = value.MBType,
                                    MBColor = "No"
                                };
                                prLstView.Add(col3);
                            }
                        }
                        else
                        {
                            ListviewCol col4 = new ListviewCol
                            {
                                Tag = value.MBEmailAddress,
                                MBItem = value.MBItem,
                                MBName = value.MBName,
                                MBEmailAddress = value.MBEmailAddress,
                                MBDistingName = value.MBDistingName,
                                MBAlias = value.MBAlias,
                                MBIdentity = value.MBIdentity,
                                MBType = value.MBType,
                                MBColor = "No"
                            };
                            prLstView.Add(col4);
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(g_onUnload, "btnSearchUser_Click", ex.Message);
                    }
                }
                // OrderBy is lazy, so the list view enumerates the sorted copies when it reads
                // ItemsSource.
                LstVwListofMailboxesandGroupBoxes.ItemsSource = prLstView.OrderBy(a => a.MBName);
                // flag stays false when nothing matched, and also when the search box is blank. A
                // blank search therefore resets every highlight and still shows the message.
                if (!flag)
                {
                    MessageBox.Show("No object found", "Find", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception oException)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(g_onUnload, "btnSearchUser_Click", oException.Message);
            }
        }

        /// <summary>
        /// Forces a live Get-Mailbox query, then locks the list, the grid and Next/Back until
        /// Backgroundworker_Usercollection_RunworkerCompleted enables them again. Cancel stays
        /// enabled throughout.
        /// </summary>
        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            issuessearch = true;
            mbTable = "ListOfMailbox";
            try
            {
                //Clear output from previous run, if any.
                unselectedItemCollection.Clear();

                //Create the BackgroundWorker instance.
                bgWorkerGetUser = new BackgroundWorker();

                // Controls are disabled before RunWorkerAsync so the user cannot press Next while
                // the list is being rebuilt.
                grdUser.IsEnabled = false;
                grdGroup.IsEnabled = false;
                btnOK.IsEnabled = false;
                btnBack.IsEnabled = false;
                btnCancel.IsEnabled = true;

                //Specify the work to be done on a background thread in DoWork.
                bgWorkerGetUser.DoWork += new DoWorkEventHandler(bgWorkerGetUser_DoWork);

                //Specify the work to be done upon completion in RunWorkerCompleted.
                bgWorkerGetUser.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Backgroundworker_Usercollection_RunworkerCompleted);

                //Start execution of the background worker.
                bgWorkerGetUser.RunWorkerAsync();
            }
            catch (Exception oException)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(g_onUnload, "btnRefresh_Click", oException.Message);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. GenerateData touches controls only through Dispatcher.
        /// </summary>
        private void bgWorkerGetUser_DoWork(object sender, DoWorkEventArgs e)
        {
            GenerateData();
        }

        /// <summary>
        /// Steps, in order: open the report database, make sure the table exists, read the latest
        /// session index and its date, and load that session's rows. When the rows are empty or a
        /// refresh was asked for, it queries Get-Mailbox and stores each mailbox. Last, it binds
        /// the rows and restores earlier date inputs. Any exception that reaches the outer catch
        /// skips every later step, including the binding.
        /// </summary>
        void GenerateData()
        {
            try
            {
                DateTime d = System.DateTime.Now;
                CurDate = d;
                // The database name is derived from the tenant name held in Valuestore.
                String mailboxReportDataBaseName = Common.GetReportDataBaseName(Valuestore.TenantName, "");
                // The table check and GetSessionIndex run only when the connection opens.
                // Otherwise sessionIndex keeps its earlier value, which is 0 on first use.
                if (Common.OpenSQLConnection(Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication, mailboxReportDataBaseName, out mCon, out mCon2, out mCon3, Valuestore.DBType, "", Valuestore.accessdblocation))
                {
                    CheckandCreateDBTables(mCon, mCon3, mCon2, mbTable, Valuestore.DBType, DomainName);
                }

                // This read runs even when the open failed. For a database type other than SQL
                // Server or SQLite it reads nothing, so on the first load the table is still empty
                // and Exchange is queried.
                GetMailboxFromDB(mbTableSchema, mCon, mCon2, mCon3, mbTable);


                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    lblmailItems.Content = "loading mailboxes...";
                    StackPanelLoading.Visibility = Visibility.Visible;
                    StackPanelLoaded.Visibility = Visibility.Collapsed;
                    btnRefresh.IsEnabled = false;

                }));

                // Example: after a first-ever run the table is empty, MAX returns nothing and
                // sessionIndex stays 0. No rows match session 0, so Get-Mailbox runs and its rows
                // are written as session 1.
                if (mbTableSchema.Rows.Count == 0 || issuessearch == true)
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        // ItemsSource must be cleared before Items.Clear. WPF refuses direct
                        // changes to Items while an ItemsSource is attached.
                        LstVwListofMailboxesandGroupBoxes.ItemsSource = null;
                        LstVwListofMailboxesandGroupBoxes.Items.Clear();

                    }));

                    UserName = Valuestore.UserName;
                    Password = Valuestore.Password;
                    // PSCredential takes a SecureString, so the stored password is copied in one
                    // character at a time.
                    SecureString password = new SecureString();
                    foreach (char c in Password)
                        password.AppendChar(c);

                    PSCredential cred = new PSCredential(UserName, password);

                    // WSMan connection details for the Exchange Online remote PowerShell endpoint
                    // with the basic credential. Only the non-MFA path passes them on.
                    WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", cred);
                    Runspace runspace = null;

                    // Without MFA a runspace is created for each call and reopened if it comes
                    // back closed. With MFA one shared runspace in Valuestore.RegularRunspace is
                    // reused across calls.
                    if (!Valuestore.UseMFA)
                    {
                        Common.OpenRunspace(Valuestore.UserName, Valuestore.Password, Valuestore.Url, out runspace, connectionInfo, "");//create runspaces for global collection
                        if (runspace.RunspaceStateInfo.State == RunspaceState.Closed)
                        {
                            runspace.Open();
                        }
                    }
                    else
                    {
                        string token = string.Empty;
                        // The first MFA use in the process has no shared runspace, so ConnectToMFA
                        // creates one and stores it for later loads.
                        if (Valuestore.RegularRunspace == null)
                        {
                            Common.ConnectToMFA(ref token, out runspace, "");
                            Valuestore.RegularRunspace = runspace;
                        }
                        else
                        {
                            runspace = Valuestore.RegularRunspace;
                            // A closed shared runspace cannot be opened again, so it is replaced by
                            // a new connection.
                            if (runspace.RunspaceStateInfo.State == RunspaceState.Closed)
                            {
                                Common.ConnectToMFA(ref token, out runspace, "");
                                Valuestore.RegularRunspace = runspace;
                            }
                        }
                    }

                    PowerShell powershell = null;
                    try
                    {
                        // Get-Mailbox with ResultSize unlimited returns every mailbox rather than
                        // the cmdlet's default page. If building the command fails, powershell
                        // stays null and the Invoke below throws into the outer catch.
                        powershell = PowerShell.Create().AddCommand("Get-Mailbox");
                        powershell.AddParameter("-ResultSize", "unlimited");
                        powershell.Runspace = runspace;
                    }
                    catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(g_onUnload, "Generate Data", ex.Message); }
                    // Invoke is synchronous, so the worker thread waits here until all results
                    // have arrived.
                    var results = powershell.Invoke();
                    // A fresh table with the same ten columns, in the same order, as the CREATE
                    // text in getCreationCommand. WritetoDatabase inserts by these names in this
                    // order, and binding reads columns 0 to 6 by position.
                    mbTableSchema = new DataTable();
                    mbTableSchema.Columns.Add("Display Name");
                    mbTableSchema.Columns.Add("E-mail Address");
                    mbTableSchema.Columns.Add("Distinguished Name");
                    mbTableSchema.Columns.Add("Alias");
                    mbTableSchema.Columns.Add("Identity");
                    mbTableSchema.Columns.Add("ObjectType");
                    mbTableSchema.Columns.Add("Recipient Type");
                    mbTableSchema.Columns.Add("Session Index");
                    mbTableSchema.Columns.Add("Current Date", typeof(DateTime));
                    // DataTable column lookup by name falls back to a case-insensitive match, so
                    // the "Context Login" index used in GetGroupRecordsAndStoredIntoDB reaches
                    // this column.
                    mbTableSchema.Columns.Add("ContexT Login");
                    int rowIndex = 1;

                    try
                    {
                        foreach (PSObject result in results)
                        {
                            try
                            {
                                string display = result.Properties["DisplayName"].Value.ToString();
                                // Cancellation is checked per result. Once it is pending, later
                                // results are skipped but the loop still runs to the end.
                                if (bgWorkerGetUser.CancellationPending != true)
                                {
                                    // The discovery search mailbox is left out of the list by its
                                    // display name.
                                    if (result.Properties["DisplayName"].Value.ToString() != "Discovery Search Mailbox")
                                    {
                                        // NewRow gives a detached row with this table's schema.
                                        // GetGroupRecordsAndStoredIntoDB fills it, adds it and
                                        // writes it.
                                        System.Data.DataRow drNewRow = mbTableSchema.NewRow();
                                        GetGroupRecordsAndStoredIntoDB(result, drNewRow, d);
                                    }
                                }
                                rowIndex = rowIndex + 1;
                            }
                            catch (Exception oException1)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog("ConversationUserPIcker", "GenerateData()- Collecting List of users 'Foreach loop'", oException1.Message);
                            }
                        }


                        Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            StackPanelLoading.Visibility = Visibility.Collapsed;
                            StackPanelLoaded.Visibility = Visibility.Visible;
                        }));

                    }
                    catch (Exception oException)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("ConversationUserPIcker", "GenerateData()", oException.Message);
                    }
                    finally
                    {
                        // Only the per-call runspace of the non-MFA path is closed. The MFA
                        // runspace stays open in Valuestore for reuse. The SQL Server connection
                        // is closed only when Reports is set; otherwise the SQLite connection is
                        // closed if present.
                        if (!Valuestore.UseMFA)
                        {
                            try { if (runspace != null) { runspace.Close(); runspace.Dispose(); runspace = null; } powershell.Dispose(); powershell = null; if (Reports != null) { mCon.Close(); mCon.Dispose(); } else if (mCon3 != null) { mCon3.Close(); mCon3.Dispose(); } }
                            catch (Exception oException) { ErrorLog.ActiveErrorLogWriter.WriteToLog(g_onUnload, "GenerateData() - Closing runspace and dispose powershell", oException.Message); }
                        }
                    }
                }
                // After a cached load, CurDate holds the newest [Current Date] read by
                // GetSessionIndex, so the label shows when the shown rows were stored.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    LastRun.Content = CurDate.ToString();
                    StackPanelLoading.Visibility = Visibility.Collapsed;
                    StackPanelLoaded.Visibility = Visibility.Visible;
                    btnRefresh.IsEnabled = true;
                }));

                // The rows are bound before the stored inputs are restored. Both queue their work
                // on the dispatcher, so the list is filled first.
                BindingRecordsintolistview(mbTableSchema);
                LoadSelectedData();
            }
            catch (Exception oException)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(g_onUnload, "Generate Data", oException.Message);
            }
        }

        /// <summary>
        /// Restores the range and dates kept in Valuestore.UserinboxinputDetails. Each entry queues
        /// one callback and the callbacks run in order, so with several entries the last one wins.
        /// </summary>
        private void LoadSelectedData()
        {
            try
            {
                if (Valuestore.UserinboxinputDetails.Count > 0)
                {
                    foreach (Valuestore.ResponseTimeInputs inputValue in Valuestore.UserinboxinputDetails)
                    {
                        Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            // Setting the combo text can select another item and run
                            // daterangecombo_selectionchanged, which overwrites the pickers. The
                            // saved dates are therefore assigned after the text.
                            daterangecombo.Text = inputValue.DateRange;
                            DateRangepicker2.SelectedDate = inputValue.FromDate;
                            DateRangepicker3.SelectedDate = inputValue.ToDate;
                        }));
                    }
                }
            }
            catch (Exception oException)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(g_onUnload, "LoadSelectedData", oException.Message);
            }
        }

        /// <summary>
        /// Copies one Get-Mailbox result into the row, adds it to mbTableSchema and inserts it into
        /// the database. A missing property throws before the row is added, so that mailbox is
        /// neither kept nor written.
        /// </summary>
        private void GetGroupRecordsAndStoredIntoDB(PSObject item, DataRow drNewRow, DateTime curDate)
        {
            try
            {

                drNewRow["Display Name"] = item.Properties["DisplayName"].Value.ToString();
                // PSObject property lookup ignores case, so the lower-case name still finds the
                // PrimarySmtpAddress property.
                drNewRow["E-mail Address"] = item.Properties["primarysmtpaddress"].Value.ToString();
                drNewRow["Distinguished Name"] = item.Properties["DistinguishedName"].Value.ToString();
                drNewRow["Alias"] = item.Properties["Alias"].Value.ToString();
                drNewRow["Identity"] = item.Properties["Identity"].Value.ToString();
                // ObjectType holds the IsShared flag as text, "True" or "False".
                // BindingRecordsintolistview lists only rows whose value reads "false".
                drNewRow["ObjectType"] = item.Properties["IsShared"].Value.ToString();
                drNewRow["Recipient Type"] = item.Properties["RecipientTypeDetails"].Value.ToString();
                // Every row of one live query gets the same session number and the same curDate. A
                // later read by [Session Index] therefore returns exactly this batch.
                drNewRow["Session Index"] = sessionIndex + 1;
                drNewRow["Current Date"] = curDate;
                drNewRow["Context Login"] = Environment.UserDomainName + @"\" + Environment.UserName;
                mbTableSchema.Rows.Add(drNewRow);
                // The row is kept in memory before the database write, so a failed insert still
                // leaves it in the list.
                mbTableSchema.AcceptChanges();

                WritetoDatabase(drNewRow, mCon, mCon2, mCon3, mbTableSchema);
            }
            catch (Exception oException) { ErrorLog.ActiveErrorLogWriter.WriteToLog(g_onUnload, "GetGroupRecordsAndStoredIntoDB", oException.Message); }
        }

        private void WritetoDatabase(DataRow drNewRow, SqlConnection mbCon, OleDbConnection mbCon2, SQLiteConnection mbCon3, DataTable MbReportsSchema)
        {
            try
            {
                if (Valuestore.DBType == Database_Type.Microsoft_SQL)
                {
                    try
                    {
                        // A failed open is swallowed here. ExecuteNonQuery then throws, and that
                        // error is logged by the surrounding catch.
                        try { if (mbCon.State == ConnectionState.Closed) { mbCon.Open(); } }
                        catch { }
                        StringBuilder insertCmd = new StringBuilder();
                        // Example of the finished text for ten columns: INSERT INTO
                        // [ListOfMailbox] ([Display Name], …, [ContexT Login] ) VALUES (@p0, …,
                        // @p9 ).
                        insertCmd.Append(string.Format("INSERT INTO [{0}] ", mbTable));
                        insertCmd.Append("(");

                        foreach (System.Data.DataColumn col in MbReportsSchema.Columns)
                        {
                            try { insertCmd.Append(string.Format("[{0}], ", col.ColumnName)); }
                            catch (Exception oException) { ErrorLog.ActiveErrorLogWriter.WriteToLog(g_onUnload, "WritetoDatabase", oException.Message); }
                        }
                        // Removes only the comma of the trailing ", ", leaving a space before the
                        // closing parenthesis. An empty column list would make this index invalid.
                        insertCmd.Remove(insertCmd.Length - 2, 1);
                        insertCmd.Append(")");
                        insertCmd.Append(" VALUES ");
                        insertCmd.Append("(");
                        List<object> paramValues = new List<object>();
                        foreach (System.Data.DataColumn col in MbReportsSchema.Columns)
                        {
                            string value = drNewRow[col.ColumnName].ToString();
                            // An empty string is stored as NULL rather than as an empty value.
                            if (value == "")
                            {
                                value = null;
                            }

                            string strDataType = string.Empty;
                            // The date is rendered in the current culture by DataRow.ToString,
                            // read back in that same culture, and rewritten in a fixed invariant
                            // layout.
                            if (col.DataType.FullName == "System.DateTime")
                            {
                                value = Convert.ToDateTime(value, CultureInfo.CurrentCulture).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                            }
                            // Numbering from the current list count keeps each @pN marker aligned
                            // with its value's index in paramValues.
                            insertCmd.Append(string.Format("@p{0}, ", paramValues.Count));
                            paramValues.Add(value ?? (object)DBNull.Value);
                        }
                        insertCmd.Remove(insertCmd.Length - 2, 1);
                        insertCmd.Append(")");
                        string strInsertCmd = insertCmd.ToString();

                        // A table or column name that already carries brackets would give "[[" or
                        // "]]" once wrapped, so the doubles are collapsed to single brackets.
                        if (strInsertCmd.ToLower().Contains("[["))
                        {
                            strInsertCmd = strInsertCmd.Replace("[[", "[");
                        }
                        if (strInsertCmd.ToLower().Contains("]]"))
                        {
                            strInsertCmd = strInsertCmd.Replace("]]", "]");
                        }

                        SqlCommand insertCommmand = new SqlCommand(strInsertCmd, mbCon);
                        for (int i = 0; i < paramValues.Count; i++)
                        {
                            // Each marker gets its value under the same "@p" plus index name used
                            // in the text.
                            insertCommmand.Parameters.AddWithValue("@p" + i, paramValues[i]);
                        }
                        insertCommmand.ExecuteNonQuery();
                    }
                    catch (Exception oException) { ErrorLog.ActiveErrorLogWriter.WriteToLog(g_onUnload, "writetodatabase", oException.Message); }

                }
                else if (Valuestore.DBType == Database_Type.Microsoft_Access)
                {
                    // The Access path matches the SQL path, except that OLE DB binds "?" markers
                    // by position, so values must be added in column order.
                    try
                    {
                        try { if (mbCon2.State == ConnectionState.Closed) { mbCon2.Open(); } }
                        catch { }

                        StringBuilder insertCmd = new StringBuilder();
                        insertCmd.Append(string.Format("INSERT INTO [{0}] ", mbTable));
                        insertCmd.Append("(");

                        foreach (System.Data.DataColumn col in MbReportsSchema.Columns)
                        {
                            try { insertCmd.Append(string.Format("[{0}], ", col.ColumnName)); }
                            catch (Exception oException) { ErrorLog.ActiveErrorLogWriter.WriteToLog(g_onUnload, "WritetoDatabase", oException.Message); }
                        }
                        insertCmd.Remove(insertCmd.Length - 2, 1);
                        insertCmd.Append(")");
                        insertCmd.Append(" VALUES ");
                        insertCmd.Append("(");
                        List<object> paramValues = new List<object>();
                        foreach (System.Data.DataColumn col in MbReportsSchema.Columns)
                        {
                            string value = drNewRow[col.ColumnName].ToString();
                            if (value == "")
                            {
                                value = null;
                            }

                            string strDataType = string.Empty;
                            if (col.DataType.FullName == "System.DateTime")
                            {
                                value = Convert.ToDateTime(value, CultureInfo.CurrentCulture).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                            }

                            insertCmd.Append("?, ");
                            paramValues.Add(value ?? (object)DBNull.Value);
                        }
                        insertCmd.Remove(insertCmd.Length - 2, 1);
                        insertCmd.Append(")");
                        string strInsertCmd = insertCmd.ToString();

                        if (strInsertCmd.ToLower().Contains("[["))
                        {
                            strInsertCmd = strInsertCmd.Replace("[[", "[");
                        }
                        if (strInsertCmd.ToLower().Contains("]]"))
                        {
                            strInsertCmd = strInsertCmd.Replace("]]", "]");
                        }
                        OleDbCommand insertCommand = new OleDbCommand(strInsertCmd, mbCon2);
                        foreach (object paramValue in paramValues)
                        {
                            // The "?" names are ignored by OLE DB, and only the order in which
                            // values are added counts.
                            insertCommand.Parameters.AddWithValue("?", paramValue);
                        }
                        insertCommand.ExecuteNonQuery();
                    }
                    catch (Exception oException) { ErrorLog.ActiveErrorLogWriter.WriteToLog(g_onUnload, "writetodatabase", oException.Message); }
                }
                else
                {
                    // Every remaining database type goes through the SQLite connection with named
                    // @pN markers.
                    try
                    {
                        try { if (mbCon3.State == ConnectionState.Closed) { mbCon3.Open(); } }
                        catch { }

                        StringBuilder insertCmd = new StringBuilder();
                        insertCmd.Append(string.Format("INSERT INTO [{0}] ", mbTable));
                        insertCmd.Append("(");

                        foreach (System.Data.DataColumn col in MbReportsSchema.Columns)
                        {
                            try { insertCmd.Append(string.Format("[{0}], ", col.ColumnName)); }
                            catch (Exception oException) { ErrorLog.ActiveErrorLogWriter.WriteToLog(g_onUnload, "WritetoDatabase", oException.Message); }
                        }
                        insertCmd.Remove(insertCmd.Length - 2, 1);
                        insertCmd.Append(")");
                        insertCmd.Append(" VALUES ");
                        insertCmd.Append("(");
                        List<object> paramValues = new List<object>();
                        foreach (System.Data.DataColumn col in MbReportsSchema.Columns)
                        {
                            string value = drNewRow[col.ColumnName].ToString();
                            if (value == "")
                            {
                                value = null;
                            }

                            string strDataType = string.Empty;
                            if (col.DataType.FullName == "System.DateTime")
                            {
                                value = Convert.ToDateTime(value, CultureInfo.CurrentCulture).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                            }

                            insertCmd.Append(string.Format("@p{0}, ", paramValues.Count));
                            paramValues.Add(value ?? (object)DBNull.Value);
                        }

                        insertCmd.Remove(insertCmd.Length - 2, 1);
                        string strInsertCmd = insertCmd.Append(")").ToString();

                        if (strInsertCmd.ToLower().Contains("[["))
                        {
                            strInsertCmd = strInsertCmd.Replace("[[", "[");
                        }
                        if (strInsertCmd.ToLower().Contains("]]"))
                        {
                            strInsertCmd = strInsertCmd.Replace("]]", "]");
                        }

                        SQLiteCommand insertCommand = new SQLiteCommand(strInsertCmd, mbCon3);
                        for (int i = 0; i < paramValues.Count; i++)
                        {
                            insertCommand.Parameters.AddWithValue("@p" + i, paramValues[i]);
                        }
                        insertCommand.ExecuteNonQuery();
                    }
                    catch (Exception oException) { ErrorLog.ActiveErrorLogWriter.WriteToLog(g_onUnload, "writetodatabase", oException.Message); }
                }
            }
            catch (Exception oException) { ErrorLog.ActiveErrorLogWriter.WriteToLog(g_onUnload, "WritetoDatabase", oException.Message); }
        }

        /// <summary>
        /// Reads the current session's rows for SQL Server and SQLite only. For any other type the
        /// table keeps its earlier contents.
        /// </summary>
        private void GetMailboxFromDB(DataTable mMblistFirstTable, SqlConnection mbCon, OleDbConnection mbCon2, SQLiteConnection mbCon3, string strTableName2)
        {
            try
            {
                if (Valuestore.DBType == Database_Type.Microsoft_SQL)
                {
                    GetRecordsfromSql(mMblistFirstTable, mbCon, strTableName2);
                }
                else if (Valuestore.DBType == Database_Type.SQLite)
                {
                    GetRecordsfromSqlite(mMblistFirstTable, mbCon3, strTableName2);
                }
            }
            catch (Exception oException) { ErrorLog.ActiveErrorLogWriter.WriteToLog(g_onUnload, "GetMailboxFromDb", oException.Message); }
        }

        /// <summary>
        /// Replaces the table's rows with those of the current session index. Clear keeps the
        /// columns, and Fill adds any missing ones in result order, which binding then reads by
        /// position.
        /// </summary>
        private void GetRecordsfromSqlite(DataTable MbReportsSchema, SQLiteConnection mbCon3, string strTableName)
        {
            string strtable2command = string.Empty;
            try
            {
                string strCmd = string.Format("Select * From {0} where [Session Index] = {1} COLLATE NOCASE", strTableName, sessionIndex);
                SQLiteCommand cmd = new SQLiteCommand(strCmd, mbCon3);
                cmd.CommandTimeout = 0;
                SQLiteDataAdapter sqlda = new SQLiteDataAdapter(cmd);
                // Clearing first means a session with no stored rows leaves the table empty, which
                // makes GenerateData query Exchange.
                MbReportsSchema.Clear();
                sqlda.Fill(MbReportsSchema);
                // The connection is closed only when rows came back. If the query returns nothing,
                // the connection stays as it was for the inserts that follow a live query.
                if (MbReportsSchema.Rows.Count > 0)
                {
                    mbCon3.Close();
                    sqlda.Dispose();
                }
            }
            catch (Exception oException) { ErrorLog.ActiveErrorLogWriter.WriteToLog(g_onUnload, "GetRecordsfromSqlite", oException.Message); }
        }

        /// <summary>
        /// Same read as the SQLite version, against SQL Server, and without the NOCASE collation.
        /// </summary>
        private void GetRecordsfromSql(DataTable MbReportsSchema, SqlConnection mbCon, string strTableName)
        {
            string strtable2command = string.Empty;
            try
            {
                string strCmd = string.Format("Select * From {0} where [Session Index] = {1} ", strTableName, sessionIndex);
                SqlCommand cmd = new SqlCommand(strCmd, mbCon);
                // For SqlCommand a timeout of 0 means no time limit, so a large table is not cut
                // off.
                cmd.CommandTimeout = 0;
                SqlDataAdapter sqlda = new SqlDataAdapter(cmd);
                MbReportsSchema.Clear();
                sqlda.Fill(MbReportsSchema);
                if (MbReportsSchema.Rows.Count > 0)
                {
                    mbCon.Close();
                    sqlda.Dispose();
                }
            }
            catch (Exception oException) { ErrorLog.ActiveErrorLogWriter.WriteToLog(g_onUnload, "GetRecordsfromSql", oException.Message); }
        }

        /// <summary>
        /// Turns the table rows into list items, one per distinct address and only for rows whose
        /// ObjectType reads "false". Each item is built inside its own dispatcher callback. A last
        /// callback then sorts the items by name into the list and updates the count label.
        /// </summary>
        private void BindingRecordsintolistview(DataTable MbReportsSchema)
        {
            try
            {
                Listviewcollection = new List<ListviewCol>();
                ADUserColl = new List<MailExport.ADUserDetails>();

                List<string> emailList = new List<string>();
                // This clearing callback is queued before the item callbacks below, so it runs
                // first.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    LstVwListofMailboxesandGroupBoxes.ItemsSource = null;
                }));
                if (MbReportsSchema.Rows.Count > 0)
                {
                    foreach (System.Data.DataRow row in MbReportsSchema.Rows)
                    {
                        try
                        {
                            string lstName = string.Empty, lstEmailAddr = string.Empty, lstDistName = string.Empty, lstAlias = string.Empty, lstIdentity = string.Empty, lstAccountType = string.Empty;
                            bool lstItem = false;

                            // Columns are read by position: 0 name, 1 address, 2 distinguished
                            // name, 3 alias, 4 identity, 5 ObjectType, 6 recipient type. This
                            // matches both the live table and the CREATE order.
                            lstName = row[0].ToString();
                            lstEmailAddr = row[1].ToString();
                            lstDistName = row[2].ToString();
                            lstAlias = row[3].ToString();
                            lstIdentity = row[4].ToString();
                            lstAccountType = row[5].ToString();
                            string recpType = row[6].ToString();
                            string lstColor = "No";
                            try
                            {
                                if (Valuestore.Userinboxconversationsummary.Count > 0)
                                {
                                    // A mailbox counts as chosen when its address appears in the
                                    // saved conversation selection. If the list holds another
                                    // type, Cast throws, the error is logged and the mailbox stays
                                    // unchosen.
                                    if (Valuestore.Userinboxconversationsummary.Cast<Valuestore.UserSelectionInputs>().Where(a => a.EmailAddress == row[1].ToString()).ToList().Count > 0)
                                    {
                                        lstItem = true;
                                    }
                                }
                            }
                            catch (Exception oException)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(g_onUnload, "BindingRecordsintolistview", oException.Message);
                            }

                            if (lstItem == true)
                            {
                                // Chosen mailboxes are recorded even when the ObjectType check
                                // below later leaves them out of the list.
                                MailboxReceipentCollection oReceipent = new MailboxReceipentCollection() { Tag = lstEmailAddr, lstEmailAddress = lstEmailAddr, lstName = lstName };
                                unselectedItemCollection.Add(oReceipent);
                            }
                            // Comparing lower-cased text accepts the "False" that a PowerShell
                            // bool gives as a string.
                            if (lstAccountType.ToLower() == "false")
                                if (!emailList.Contains(lstEmailAddr))
                                {
                                    emailList.Add(lstEmailAddr);
                                    // The lambda captures locals declared inside this loop body.
                                    // Each queued callback therefore sees the values of its own
                                    // row.
                                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                                    {
                                        ListviewCol col = new ListviewCol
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
                                        Listviewcollection.Add(col);
                                        MailExport.ADUserDetails ad = new MailExport.ADUserDetails()
                                        {
                                            _name = lstName,
                                            _email = lstEmailAddr
                                        };
                                        ADUserColl.Add(ad);

                                    }));

                                }

                        }
                        catch (Exception oException)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(g_onUnload, "BindingRecordsintoListview", oException.Message);
                        }
                    }
                    try
                    {
                        // Queued after all item callbacks, so Listviewcollection is complete when
                        // it is sorted and bound.
                        Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            LstVwListofMailboxesandGroupBoxes.ItemsSource = Listviewcollection.OrderBy(a => a.MBName);
                            lblgrddescription.Content = LstVwListofMailboxesandGroupBoxes.Items.Count + " mailbox(es) found.";
                        }));
                    }
                    catch (Exception oException) { ErrorLog.ActiveErrorLogWriter.WriteToLog(g_onUnload, "BindingRecordsintoListView", oException.Message); }
                }
            }
            catch (Exception oException)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(g_onUnload, "BindingRecordsintoListview", oException.Message);
            }
        }

        /// <summary>
        /// Builds the CREATE text, runs it on whichever connection matches Valuestore.DBType when
        /// the table is absent and that connection is open, then reads the session index. An
        /// exception in any step skips GetSessionIndex.
        /// </summary>
        private void CheckandCreateDBTables(SqlConnection SQLCon, SQLiteConnection SqliteCon, OleDbConnection OleDBCon, string strTableName, short intDatabaseType, string strtablecreationcommand)
        {
            try
            {
                string strTableCreationCommand = string.Empty;
                // Only type values 1 and 2 get CREATE text. For any other value the text stays
                // empty.
                getCreationCommand(strTableName, Valuestore.DBType, ref strTableCreationCommand);

                // Continues when at least one connection was produced. DoesTableExistInDatabase
                // decides from the configured type which connection to check.
                if ((SQLCon != null) || (SqliteCon != null) || (OleDBCon != null))
                {

                    if (!Common.DoesTableExistInDatabase(strTableName, SQLCon, OleDBCon, SqliteCon, Valuestore.DBType))
                    {
                        if (Valuestore.DBType == Database_Type.Microsoft_Access)
                        {
                            // The CREATE runs only on an open connection. A closed one silently
                            // leaves the table missing, and later reads and inserts then fail and
                            // are logged.
                            if (OleDBCon.State == ConnectionState.Open)
                            {
                                OleDbCommand ctableCommand = new OleDbCommand() { Connection = OleDBCon, CommandText = strTableCreationCommand };
                                ctableCommand.ExecuteNonQuery();
                                ctableCommand.Dispose();
                            }
                        }
                        else if (Valuestore.DBType == Database_Type.Microsoft_SQL)
                        {
                            if (SQLCon.State == ConnectionState.Open)
                            {
                                SqlCommand ctableCommand = new SqlCommand() { Connection = SQLCon, CommandText = strTableCreationCommand };
                                ctableCommand.ExecuteNonQuery();
                                ctableCommand.Dispose();
                            }
                        }
                        else if (Valuestore.DBType == Database_Type.SQLite)
                        {
                            if (SqliteCon.State == ConnectionState.Open)
                            {
                                SQLiteCommand ctableCommand = new SQLiteCommand() { Connection = SqliteCon, CommandText = strTableCreationCommand };
                                ctableCommand.ExecuteNonQuery();
                                ctableCommand.Dispose();
                            }
                        }
                    }

                }
                // Runs after creation, so a new table yields no index and sessionIndex keeps its
                // earlier value.
                GetSessionIndex(strTableName);
            }
            catch (Exception oException) { ErrorLog.ActiveErrorLogWriter.WriteToLog(g_onUnload, "CheckandCreateDBTables", oException.Message); }

        }

        /// <summary>
        /// Loads the highest [Session Index] and the newest [Current Date] for SQL Server or
        /// SQLite. On an empty table MAX returns no value, int.Parse fails, and the swallowed
        /// exception leaves sessionIndex unchanged. Example: a first run keeps 0.
        /// </summary>
        private void GetSessionIndex(string strTableName)
        {
            if (Valuestore.DBType == Database_Type.Microsoft_SQL)
            {
                sessionindexcommand = string.Format("SELECT Max([Session Index]) from [{0}]", strTableName);
                if (mCon.State == ConnectionState.Open)
                {
                    try
                    {
                        SqlCommand cmd = new SqlCommand();
                        cmd.CommandText = sessionindexcommand;
                        cmd.Connection = mCon;
                        // ExecuteScalar's result is parsed from its text form. A database NULL
                        // gives an empty string, which fails to parse.
                        sessionIndex = int.Parse(cmd.ExecuteScalar().ToString());
                        cmd.Dispose();
                    }
                    catch { }
                }

                // Reads the time stamped on the newest batch. A NULL result cannot be cast to
                // DateTime, and the swallowed exception leaves CurDate at the time GenerateData
                // set.
                using (SqlCommand sqlCmd = new SqlCommand(string.Format("SELECT Max([Current Date]) FROM [dbo].[{0}]", strTableName), mCon))
                {
                    try
                    {
                        CurDate = (DateTime)sqlCmd.ExecuteScalar();
                    }
                    catch { }
                }
            }

            else if (Valuestore.DBType == Database_Type.SQLite)
            {
                sessionindexcommand = string.Format("Select Max([Session Index]) from [{0}]", strTableName);
                if (mCon3.State == ConnectionState.Open)
                {
                    try
                    {
                        SQLiteCommand cmd = new SQLiteCommand();
                        cmd.CommandText = sessionindexcommand;
                        cmd.Connection = mCon3;
                        sessionIndex = int.Parse(cmd.ExecuteScalar().ToString());
                        cmd.Dispose();
                    }
                    catch { }
                }

                using (SQLiteCommand sqlcmd = new SQLiteCommand(string.Format("SELECT Max([Current Date]) FROM [{0}]", strTableName), mCon3))
                {
                    try
                    {
                        // SQLite returns the stored value, which is turned to text and parsed back
                        // in the current culture.
                        CurDate = Convert.ToDateTime(sqlcmd.ExecuteScalar().ToString());
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Fills the CREATE text for the two type values it knows, with the same ten column names
        /// and order as the in-memory table. Value 1 uses nvarchar(max) columns, value 2 plain
        /// nvarchar and integer columns.
        /// </summary>
        private void getCreationCommand(string strTableName, short dbType, ref string strTableCreationCommand)
        {
            try
            {
                DomainName = string.Empty;
                if (dbType == 1)
                {
                    strTableCreationCommand = string.Format("Create Table {0} " + "([Display Name] nvarchar(max)," + "[E-mail Address] nvarchar(max)," + "[Distinguished Name] nvarchar(max)," + "[Alias] nvarchar(max)," + "[Identity] nvarchar(max)," + "[ObjectType] nvarchar(max)," + "[Recipient Type] nvarchar(max)," + "[Session Index] int," + "[Current Date] Datetime," + "[Context Login] nvarchar(max)) ", strTableName);
                }
                else if (dbType == 2)
                {
                    strTableCreationCommand = string.Format("Create Table {0} " + "([Display Name] nvarchar," + "[E-mail Address] nvarchar," + "[Distinguished Name] nvarchar," + "[Alias] nvarchar," + "[Identity] nvarchar," + "[ObjectType] nvarchar," + "[Recipient Type] nvarchar," + "[Session Index] integer," + "[Current Date] Datetime," + "[Context Login] nvarchar) ", strTableName);
                }
            }
            catch (Exception oException) { ErrorLog.ActiveErrorLogWriter.WriteToLog(g_onUnload, "CreateTable", oException.Message); }
        }

        /// <summary>
        /// Runs on the UI thread when the mailbox worker ends. It re-enables the list, the grid,
        /// Next and Cancel but not Back, and shows the mailbox count. When recipients were marked
        /// as chosen, the count becomes "N selected out of M".
        /// </summary>
        void Backgroundworker_Usercollection_RunworkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                lblgrddescription.Visibility = Visibility.Visible;
                lblgrddescription.Content = LstVwListofMailboxesandGroupBoxes.Items.Count + " mailbox(es) found.";
                grdUser.IsEnabled = true;
                grdGroup.IsEnabled = true;
                btnOK.IsEnabled = true;
                btnCancel.IsEnabled = true;
                if (unselectedItemCollection.Count > 0)
                {
                    lblgrddescription.Content = string.Format("{0} selected out of {1}", unselectedItemCollection.Count, LstVwListofMailboxesandGroupBoxes.Items.Count);
                }
            }
            catch (Exception oException)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(g_onUnload, "Backgroundworker_Usercollection_RunworkerCompleted", oException.Message);
            }
        }
        #endregion

        #region btnclick
        /// <summary>
        /// Serves two buttons. A sender named btnOK is Next or Finish, and any other named button
        /// is treated as Back. The button text "_Finish", set when the mail list loads, tells the
        /// mail step apart from the mailbox step.
        /// </summary>
        private void btnok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // If the sender is not a Button, reading Name throws and the error is logged.
                if ((sender as Button).Name == "btnOK")
                {
                    if (btnOK.Content.ToString() != "_Finish")
                    {
                        if (grdUser.Visibility == Visibility.Visible)
                        {
                            // The list's selected row is used, not the row checkboxes. Previously
                            // chosen recipients are dropped, so the mail fetch works on exactly
                            // one mailbox.
                            unselectedItemCollection.Clear();

                            ListviewCol collection = LstVwListofMailboxesandGroupBoxes.SelectedItem as ListviewCol;

                            if (collection != null)
                            {
                                MailboxReceipentCollection oReceipent = new MailboxReceipentCollection() { Tag = collection.MBEmailAddress, lstEmailAddress = collection.MBEmailAddress, lstName = collection.MBName };
                                unselectedItemCollection.Add(oReceipent);
                                try
                                {
                                    // The controls stay locked until
                                    // Backgroundworker_Mailcollection_RunworkerCompleted switches
                                    // the window to the mail step.
                                    grdUser.IsEnabled = false;
                                    grdGroup.IsEnabled = false;
                                    btnOK.IsEnabled = false;
                                    btnBack.IsEnabled = false;
                                    btnCancel.IsEnabled = true;

                                    BackgroundWorker bgworker = new BackgroundWorker();
                                    bgworker.DoWork += new DoWorkEventHandler(bgWorkerGetMails_DoWork);
                                    bgworker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Backgroundworker_Mailcollection_RunworkerCompleted);
                                    bgworker.RunWorkerAsync();
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(g_onUnload, "Windows_Loaded", ex.Message);
                                }
                            }
                            else
                            {
                                MessageBox.Show("Select a mailbox to fetch the mail items", "Mailbox Selection", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            }

                        }
                    }
                    else
                    {
                        // Finish needs a selected mail. Its item id and conversation id are copied
                        // into the public fields just before Close.
                        var Msg_item = rdgMail.SelectedItem as MailItemProperties;

                        if (Msg_item != null)
                        {
                            title_maillistcontent.Content = mailSelectionTitle;
                            title_maillistcontent2.Text = mailSelectionDescription;
                            Title = "Mail Item Selection";
                            DialogResult = true;
                            SelectedItemIds = Msg_item.ItemId;
                            ConversationIds = Msg_item.ConversationId;
                            this.Close();

                        }
                        else
                        {
                            // With no mail selected the window stays open and the user is asked to
                            // pick one.
                            DialogResult = false;
                            MessageBox.Show("Select a mail item to process the recipient status", "Mail Selection", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        }


                    }
                }
                else
                {

                    // Back restores the mailbox step's header, the Next label and the list. The
                    // mail grid keeps its rows until the next fetch replaces them.
                    title_maillistcontent.Content = mailboxSelectionTitle;
                    title_maillistcontent2.Text = mailboxSelectionDescription;
                    Title = "Mailbox Selection";

                    btnOK.Content = "_Next";
                    btnBack.IsEnabled = false;
                    grdUser.Visibility = Visibility.Visible;
                    grdGroup.Visibility = Visibility.Collapsed;
                    lblgrddescription.Content = LstVwListofMailboxesandGroupBoxes.Items.Count + " mailbox(es) found.";

                }

            }
            catch (Exception oException)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(g_onUnload, "btnOK_Click", oException.Message);
            }
        }

        /// <summary>
        /// Runs to the end on the worker thread, so the worker completes only after the mails are
        /// loaded.
        /// </summary>
        private void bgWorkerGetMails_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                ListviewCol lstitemname = new ListviewCol();
                // The blocking Invoke makes sure lstitemname is read from the list on the UI thread
                // before it is used below.
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    lblmailItems.Content = "loading mail items...";
                    StackPanelLoading.Visibility = Visibility.Visible;
                    StackPanelLoaded.Visibility = Visibility.Collapsed;
                    btnRefresh.IsEnabled = false;
                    lstitemname = LstVwListofMailboxesandGroupBoxes.SelectedItem as ListviewCol;
                }));

                // The extractor gets the same user name and password as the EWS service, then
                // connects with that service.
                ExchangeMailExtractor.ExchangeMail clsmailextrator = new ExchangeMailExtractor.ExchangeMail();
                ExchangeService service = new ExchangeService();

                MailExport.ProfileManager profilemanager = new MailExport.ProfileManager();
                // The stored credential for the signed-in user is also used on the MFA path for
                // the extractor fields. If it is missing, the exception ends the fetch, and the
                // completion handler still moves to the mail step with an empty grid.
                NetworkCredential tel = (NetworkCredential)profilemanager.GetNetworkCredential(Valuestore.UserName);
                // ServicePointManager's callback applies to the whole process.
                // CheckValidationResult accepts a server certificate only when there are no SSL
                // policy errors.
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);
                if (!Valuestore.UseMFA)
                {
                    service.Credentials = new WebCredentials(tel.UserName, tel.Password);
                }
                else
                {
                    string accessToken = string.Empty;
                    // The token request is awaited by blocking the worker thread. With no token,
                    // no credentials are set and only a log line is written.
                    accessToken = Common.GetAccessTokenforEWS("https://outlook.office.com/EWS.AccessAsUser.All").GetAwaiter().GetResult();
                    if (accessToken != null && accessToken != string.Empty)
                        service.Credentials = new OAuthCredentials(accessToken);
                    else
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(g_onUnload, "Backgroundworker_Mailcollection_dowork", "EWS");
                }

                // Turns on EWS request tracing for this service instance.
                service.TraceEnabled = true;

                service.WebProxy = GetDefaultProxy();
                // Autodiscover lookups are turned off and the fixed Exchange Online EWS address is
                // used instead.
                service.EnableScpLookup = false;

                service.Url = new Uri("https://outlook.office365.com/EWS/Exchange.asmx");
                clsmailextrator.Username = tel.UserName;
                clsmailextrator.Domainname = string.Empty;
                clsmailextrator.password = tel.Password;
                clsmailextrator.Servername = string.Empty;
                clsmailextrator.GetInput();
                clsmailextrator.Connect(service);

                // folders collects the Sent Items root and every subfolder below it, and
                // EnumerateItems is called once for each.
                Collection<Microsoft.Exchange.WebServices.Data.Folder> folders = new Collection<Microsoft.Exchange.WebServices.Data.Folder>();
                int intOffset = 0;
                int intitemstoReturn = 100;
                FindFoldersResults results = null;

                bool blnMailChange = true;
                // CheckImpersonation already applies impersonation and the anchor header while
                // probing. On success they are applied again here. On failure impersonation is
                // cleared and requests run as the signed-in account.
                if (CheckImpersonation(service, lstitemname.MBEmailAddress) == true)
                {
                    service.ImpersonatedUserId = new Microsoft.Exchange.WebServices.Data.ImpersonatedUserId(Microsoft.Exchange.WebServices.Data.ConnectingIdType.SmtpAddress, lstitemname.MBEmailAddress);
                    try
                    {
                        service.HttpHeaders.Remove("X-AnchorMailbox");
                        service.HttpHeaders.Add("X-AnchorMailbox", lstitemname.MBEmailAddress);
                    }
                    catch { }
                }
                else
                {
                    service.ImpersonatedUserId = null;
                }
                folders = new Collection<Microsoft.Exchange.WebServices.Data.Folder>();
                // The root is bound and added first because FindFolders returns only folders below
                // it, and its own items must be searched too.
                Microsoft.Exchange.WebServices.Data.Folder msgfolderroot = Microsoft.Exchange.WebServices.Data.Folder.Bind(service, WellKnownFolderName.SentItems);

                folders.Add(msgfolderroot);
                blnMailChange = true;
                // Pages through the deep folder list 100 at a time. Example: with 230 subfolders
                // the offsets are 0, 100 and 200, and the third page returns 30 with MoreAvailable
                // false.
                while (blnMailChange)
                {
                    FolderView view = new FolderView(intitemstoReturn, intOffset);
                    view.Traversal = FolderTraversal.Deep;
                    results = service.FindFolders(WellKnownFolderName.SentItems, view);
                    foreach (var folder in results.Folders)
                    {
                        try
                        {
                            folders.Add(folder);
                        }
                        catch (Exception oException) { ErrorLog.ActiveErrorLogWriter.WriteToLog(g_onUnload, "RunExchangetoSP_foldertypeselse_filteredCollection", oException.Message); }
                    }
                    if (!results.MoreAvailable)
                    {
                        blnMailChange = false;
                    }

                    if (blnMailChange)
                    {
                        intOffset += intitemstoReturn;
                    }
                }

                List<MailItemProperties> itemPropCollection = new List<MailItemProperties>();

                // Without impersonation the folders are the signed-in account's own, so another
                // mailbox lists no mails.
                if (service.ImpersonatedUserId == null && !string.Equals(lstitemname.MBEmailAddress, Valuestore.UserName, StringComparison.OrdinalIgnoreCase))
                    folders.Clear();
                // EnumerateItems appends into the shared list for each folder. A folder that fails
                // is logged and the remaining folders are still searched.
                foreach (Microsoft.Exchange.WebServices.Data.Folder folder in folders)
                {
                    try
                    {
                        System.Data.DataTable Msgs_Table = new System.Data.DataTable();
                        var exchangee = Microsoft.Exchange.WebServices.Data.Folder.Bind(service, folder.Id);
                        EnumerateItems(lstitemname.MBEmailAddress, service, folder, ref itemPropCollection);
                    }
                    catch (Exception oException)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(g_onUnload, "Backgroundworker_Mailcollection_dowork", oException.Message);
                    }
                }



                // Invoke blocks until the grid is built on the UI thread, so the worker ends only
                // after the mails are shown.
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    rdgMail.Columns.Clear();
                    // Four text columns are bound to the property of the same name, and
                    // "Recipients" becomes a button column. Only the headers are renamed: "Sent"
                    // is shown as "Sent Time" and "FolderPath" as "Folder Path".
                    foreach (string strHeader in new string[] { "Subject", "Sent", "From", "Recipients", "FolderPath" })
                    {
                        try
                        {
                            if (strHeader != "Recipients")
                            {
                                DataGridTextColumn oCol = new DataGridTextColumn();
                                // Columns size to their cells within 100 to 175 pixels, and the
                                // element styles wrap long subjects and paths instead of widening
                                // the grid.
                                oCol.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                                oCol.MaxWidth = 175;
                                oCol.MinWidth = 100;

                                Style a = new Style(typeof(TextBlock));
                                a.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                                a.Setters.Add(new Setter(DataGridCell.VerticalAlignmentProperty, VerticalAlignment.Center));
                                oCol.ElementStyle = a;

                                Style b = new Style(typeof(TextBox));
                                b.Setters.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap));
                                b.Setters.Add(new Setter(DataGridCell.VerticalAlignmentProperty, VerticalAlignment.Center));
                                oCol.EditingElementStyle = b;

                                oCol.Binding = new System.Windows.Data.Binding(strHeader);

                                string strheader = strHeader;
                                if (strheader == "Sent")
                                {
                                    strheader = "Sent Time";
                                }
                                else if (strheader == "FolderPath")
                                    strheader = "Folder Path";
                                oCol.Header = strheader;
                                rdgMail.Columns.Add(oCol);
                            }
                            else
                            {
                                DataGridTemplateColumn oCol = new DataGridTemplateColumn();
                                oCol.Header = strHeader;
                                oCol.MinWidth = 150;
                                DataTemplate template = new DataTemplate();
                                FrameworkElementFactory fac = new FrameworkElementFactory(typeof(Button));
                                // Every generated button shares Show_Recipients as its click
                                // handler and shows the row's Hyperlinktext as its caption.
                                fac.AddHandler(Button.ClickEvent, new RoutedEventHandler(Show_Recipients));
                                fac.SetValue(FrameworkElement.MarginProperty, new Thickness(5, 5, 5, 5));
                                fac.SetValue(Button.HeightProperty, 22d);
                                fac.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
                                fac.SetBinding(Button.ContentProperty, new System.Windows.Data.Binding("Hyperlinktext"));
                                template.VisualTree = fac;
                                oCol.CellTemplate = template;
                                oCol.CellEditingTemplate = template;
                                rdgMail.Columns.Add(oCol);
                            }
                        }
                        catch (Exception oException)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("exchgreportviewer", "btnRefreshColumns_Click", oException.Message);
                        }
                    }

                    // Newest sent mails are listed first.
                    rdgMail.ItemsSource = itemPropCollection.OrderByDescending(a => a.Sent);
                    lblgrddescription.Content = string.Format("{0} mail(s) found.", rdgMail.Items.Count);
                }));
            }
            catch (Exception oException)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(g_onUnload, "Backgroundworker_Mailcollection_dowork", oException.Message);
            }
            finally
            {
                isFetchingMails = false;
            }
        }

        /// <summary>
        /// Opens a modal window with the To and Cc display strings of the grid's selected row. With
        /// no selected row, Msg_item is null and the exception is logged.
        /// </summary>
        private void Show_Recipients(object sender, RoutedEventArgs e)
        {
            try
            {
                var Msg_item = rdgMail.SelectedItem as MailItemProperties;
                WndShowRecipients obj1 = new WndShowRecipients(Msg_item.To, Msg_item.Cc);
                obj1.Owner = this;
                obj1.ShowDialog();
            }
            catch (Exception oException)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(g_onUnload, "Show_Recipients", oException.Message);
            }
        }

        /// <summary>
        /// Searches one folder for items whose sent time falls in the chosen date range and appends
        /// a MailItemProperties for each to itemPropCollection. Folders named IPM_SUBTREE or Top of
        /// Information Store, in any case, are skipped. Items are fetched in pages of 100 and
        /// loaded with first-class properties.
        /// </summary>
        private void EnumerateItems(String mbx, ExchangeService service, Microsoft.Exchange.WebServices.Data.Folder folder, ref List<MailItemProperties> itemPropCollection)
        {
            try
            {
                SelectedMailbox = mbx;
                if (folder.DisplayName.ToLower() != "ipm_subtree" && folder.DisplayName.ToLower() != "top of information store")
                {
                    List<Microsoft.Exchange.WebServices.Data.Item> msgItemCollection = new List<Microsoft.Exchange.WebServices.Data.Item>();
                    Nullable<DateTime> startDateFromUI = new Nullable<DateTime>(System.DateTime.Now);
                    Nullable<DateTime> endDateFromUI = new Nullable<DateTime>(System.DateTime.Now);
                    // Queued on the UI thread: reads the combo text and pickers into DateCondition
                    // and DateValue and shows the loading panel.
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        lblmailItems.Content = "loading mail items...";
                        DateCondition = daterangecombo.Text;
                        startDateFromUI = DateRangepicker2.SelectedDate;
                        endDateFromUI = DateRangepicker3.SelectedDate;

                        StackPanelLoading.Visibility = Visibility.Visible;
                        StackPanelLoaded.Visibility = Visibility.Collapsed;
                        btnRefresh.IsEnabled = false;

                        // "yesterday" and "today" produce one midnight stamp. "last 7 days" spans
                        // from six days back to today, which is seven days counting today.
                        if (DateCondition.ToLower() == "yesterday")
                        {
                            DateTime yesterdaydate = System.DateTime.Now;
                            DateTime Date = yesterdaydate.AddDays(-1);
                            DateValue = Date.Date.ToString("MM/dd/yyyy HH:mm:ss");
                        }
                        else if (DateCondition.ToLower() == "today")
                            DateValue = System.DateTime.Now.Date.ToString("MM/dd/yyyy HH:mm:ss");
                        else if (DateCondition.ToLower() == "last 7 days")
                        {
                            DateTime presdate = System.DateTime.Now;
                            DateTime Date = presdate.AddDays(-6);
                            DateValue = Date.Date.ToString("MM/dd/yyyy HH:mm:ss") + " to " + System.DateTime.Now.Date.ToString("MM/dd/yyyy HH:mm:ss");
                        }
                        else if (DateCondition.ToLower() == "last week")
                        {
                            //Set the last day of week. e.g. Sunday
                            DayOfWeek lastDayOfWeek = DayOfWeek.Sunday;

                            //Get today
                            DateTime date = DateTime.Today;

                            //Move backwards until we find the first day
                            while (date.DayOfWeek != lastDayOfWeek)
                            {
                                date = date.AddDays(-1);
                            }
                            DateTime StartDate = date.AddDays(-7);
                            DateTime EndDate = date.AddDays(-1);
                            DateValue = StartDate.Date.ToString("MM/dd/yyyy HH:mm:ss") + " to " + EndDate.Date.ToString("MM/dd/yyyy HH:mm:ss");
                        }
                        else if (DateCondition.ToLower() == "this week")
                        {
                            //Set the last day of week. e.g. Sunday
                            DayOfWeek lastDayOfWeek = DayOfWeek.Sunday;

                            //Get today
                            DateTime date = DateTime.Today;

                            //Move backwards until we find the first day
                            while (date.DayOfWeek != lastDayOfWeek)
                            {
                                // "this week" runs from the most recent Sunday to the Saturday six
                                // days after it.
                                date = date.AddDays(-1);
                            }
                            DateTime EndDate = date.AddDays(6);
                            DateValue = date.Date.ToString("MM/dd/yyyy HH:mm:ss") + " to " + EndDate.Date.ToString("MM/dd/yyyy HH:mm:ss");
                        }
                        else if (DateCondition.ToLower() == "last month")
                        {
                            // Despite its name, LastDayPrevMonth holds the first day of the
                            // previous month. The range ends on the day before the current month's
                            // first, so it covers the whole previous month.
                            DateTime today = System.DateTime.Today;
                            DateTime StartDate = new DateTime(today.Year, today.Month, 1);
                            DateTime FirstDayOfCurrentMonth = today.AddDays(-(today.Day - 1));
                            DateTime LastDayPrevMonth = StartDate.AddMonths(-1);
                            DateTime EndDate = FirstDayOfCurrentMonth.AddDays(-1);
                            DateValue = LastDayPrevMonth.Date.ToString("MM/dd/yyyy HH:mm:ss") + " to " + EndDate.Date.ToString("MM/dd/yyyy HH:mm:ss");
                        }
                        else if (DateCondition.ToLower() == "this month")
                        {
                            // DaysInMonth supplies the last day. Example: in a 30-day month the
                            // range is day 1 to day 30.
                            DateTime StartDate = new DateTime(System.DateTime.Now.Year, System.DateTime.Now.Month, 1);
                            DateTime EndDate = new DateTime(System.DateTime.Now.Year, System.DateTime.Now.Month, DateTime.DaysInMonth(System.DateTime.Now.Year, System.DateTime.Now.Month));
                            DateValue = StartDate.Date.ToString("MM/dd/yyyy HH:mm:ss") + " to " + EndDate.Date.ToString("MM/dd/yyyy HH:mm:ss");
                        }
                        else if (DateCondition.ToLower() == "on" || DateCondition.Trim().ToLower() == "on or after")
                        {
                            // "on" and "on or after" take the first picker's date at midnight.
                            DateValue = DateRangepicker2.SelectedDate.Value.Date.ToString("MM/dd/yyyy HH:mm:ss");
                        }
                        else if (DateCondition.ToLower() == "on or before")
                        {
                            // "on or before" pushes the date to 23:59:59, so mails sent during the
                            // chosen day are included.
                            DateValue = DateRangepicker2.SelectedDate.Value.Date.AddHours(23).AddMinutes(59).AddSeconds(59).ToString("MM/dd/yyyy HH:mm:ss");
                        }
                        else if (DateCondition.ToLower() == "between")
                        {
                            DateValue = DateRangepicker2.SelectedDate.Value.Date.ToString("MM/dd/yyyy HH:mm:ss") + " to " + DateRangepicker3.SelectedDate.Value.Date.ToString("MM/dd/yyyy HH:mm:ss");
                        }
                    }));

                    try
                    {
                        if (folder.ParentFolderId != null)
                        {
                            Microsoft.Exchange.WebServices.Data.Folder exchange1 = Microsoft.Exchange.WebServices.Data.Folder.Bind(service, folder.ParentFolderId);
                        }
                        string propertyValue = String.Empty;
                        FindItemsResults<Microsoft.Exchange.WebServices.Data.Item> findResults = null;

                        List<Microsoft.Exchange.WebServices.Data.SearchFilter> emailSearchFilters = new List<Microsoft.Exchange.WebServices.Data.SearchFilter>();
                        List<Microsoft.Exchange.WebServices.Data.SearchFilter> searchFilterCollection = new List<Microsoft.Exchange.WebServices.Data.SearchFilter>();
                        // Extended properties are defined by numeric tag and read as strings. This
                        // one is loaded on each item and becomes the From column.
                        Microsoft.Exchange.WebServices.Data.ExtendedPropertyDefinition PR_EMAIL_ADDRESS = new Microsoft.Exchange.WebServices.Data.ExtendedPropertyDefinition(3098, MapiPropertyType.String);
                        List<Microsoft.Exchange.WebServices.Data.SearchFilter> itemFilterCollection = new List<Microsoft.Exchange.WebServices.Data.SearchFilter>();
                        List<Microsoft.Exchange.WebServices.Data.SearchFilter> subjectfilters = new List<Microsoft.Exchange.WebServices.Data.SearchFilter>();
                        List<Microsoft.Exchange.WebServices.Data.SearchFilter> datesearchfilters = new List<Microsoft.Exchange.WebServices.Data.SearchFilter>();
                        // This property is loaded on the folder to build the folder path shown in
                        // the grid.
                        Microsoft.Exchange.WebServices.Data.ExtendedPropertyDefinition PR_FOLDER_PATHNAME = new Microsoft.Exchange.WebServices.Data.ExtendedPropertyDefinition(26293, MapiPropertyType.String);
                        Microsoft.Exchange.WebServices.Data.PropertySet propertyset = new Microsoft.Exchange.WebServices.Data.PropertySet(BasePropertySet.FirstClassProperties);
                        propertyset.Add(PR_FOLDER_PATHNAME);
                        object folderPathValue = null;
                        folder.Load(propertyset);
                        folder.TryGetProperty(PR_FOLDER_PATHNAME, out folderPathValue);
                        // Turns the path into UTF-16 bytes written as dash-separated hex, replaces
                        // each FE-FF byte pair with 5C-00, which decodes as a backslash, removes
                        // the dashes and decodes the bytes again. A folder with no path value
                        // makes GetBytes throw, and that folder is skipped.
                        string folderPathText = Encoding.Unicode.GetString(StringToByteArray(BitConverter.ToString(Encoding.Unicode.GetBytes((string)folderPathValue)).Replace("FE-FF", "5C-00").Replace("-", "")));

                        try
                        {
                            Nullable<DateTime> starttime = System.DateTime.Now;
                            Nullable<DateTime> endtime = System.DateTime.Now;

                            // These three conditions filter on one whole day. The start is the
                            // parsed midnight stamp, recomputed from the clock for "yesterday" and
                            // "today", and the end is the start plus 23:59:59. Example: "today"
                            // matches mails sent from 00:00:00 to 23:59:59 of today.
                            if (DateCondition.ToLower() == "yesterday" || DateCondition.ToLower() == "today" || DateCondition.ToLower() == "on")
                            {
                                DateValue = GetDateRange(DateCondition, DateValue);
                                starttime = DateTime.Parse(DateValue, CultureInfo.InvariantCulture);
                                DateTime enttime = starttime.Value.AddHours(23);
                                enttime = enttime.AddMinutes(59);
                                endtime = enttime.AddSeconds(59);
                                var datesearchfilter1 = new Microsoft.Exchange.WebServices.Data.SearchFilter.IsGreaterThanOrEqualTo(Microsoft.Exchange.WebServices.Data.ItemSchema.DateTimeSent, starttime);
                                var datesearchfilter2 = new Microsoft.Exchange.WebServices.Data.SearchFilter.IsLessThanOrEqualTo(Microsoft.Exchange.WebServices.Data.ItemSchema.DateTimeSent, endtime);
                                datesearchfilters.Add(datesearchfilter1);
                                datesearchfilters.Add(datesearchfilter2);
                                Microsoft.Exchange.WebServices.Data.SearchFilter Datecollectionfilter = new Microsoft.Exchange.WebServices.Data.SearchFilter.SearchFilterCollection(LogicalOperator.And, datesearchfilters);
                                searchFilterCollection.Add(Datecollectionfilter);
                            }
                            else if (DateCondition.ToLower() == "on or after")
                            {
                                starttime = DateTime.Parse(DateValue, CultureInfo.InvariantCulture);
                                var datesearchfilter1 = new Microsoft.Exchange.WebServices.Data.SearchFilter.IsGreaterThanOrEqualTo(Microsoft.Exchange.WebServices.Data.ItemSchema.DateTimeSent, starttime);
                                searchFilterCollection.Add(datesearchfilter1);
                            }
                            else if (DateCondition.ToLower() == "on or before")
                            {
                                endtime = DateTime.Parse(DateValue, CultureInfo.InvariantCulture);
                                var datesearchfilter1 = new Microsoft.Exchange.WebServices.Data.SearchFilter.IsLessThanOrEqualTo(Microsoft.Exchange.WebServices.Data.ItemSchema.DateTimeSent, endtime);
                                searchFilterCollection.Add(datesearchfilter1);
                            }
                            else if (DateValue.ToLower().Contains("to"))
                            {
                                DateValue = GetDateRange(DateCondition, DateValue);
                                string[] strDatarr = DateValue.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                                starttime = DateTime.Parse(strDatarr[0], CultureInfo.InvariantCulture);
                                endtime = DateTime.Parse(strDatarr[1], CultureInfo.InvariantCulture);
                                // The end day is pushed to 23:59:59. Example: "between" from day 3
                                // to day 5 matches mails sent from day 3 00:00:00 through day 5
                                // 23:59:59.
                                DateTime enttime = endtime.Value.AddHours(23);
                                enttime = enttime.AddMinutes(59);
                                endtime = enttime.AddSeconds(59);
                                var datesearchfilter1 = new Microsoft.Exchange.WebServices.Data.SearchFilter.IsGreaterThanOrEqualTo(Microsoft.Exchange.WebServices.Data.ItemSchema.DateTimeSent, starttime);
                                var datesearchfilter2 = new Microsoft.Exchange.WebServices.Data.SearchFilter.IsLessThanOrEqualTo(Microsoft.Exchange.WebServices.Data.ItemSchema.DateTimeSent, endtime);
                                datesearchfilters.Add(datesearchfilter1);
                                datesearchfilters.Add(datesearchfilter2);
                                Microsoft.Exchange.WebServices.Data.SearchFilter Datecollectionfilter = new Microsoft.Exchange.WebServices.Data.SearchFilter.SearchFilterCollection(LogicalOperator.And, datesearchfilters);
                                searchFilterCollection.Add(Datecollectionfilter);
                            }
                            // All date filters are joined with And and, when there is at least
                            // one, stored as the single item filter.
                            Microsoft.Exchange.WebServices.Data.SearchFilter overallcollectionfilter = new Microsoft.Exchange.WebServices.Data.SearchFilter.SearchFilterCollection(LogicalOperator.And, searchFilterCollection);
                            if (searchFilterCollection.Count > 0)
                            {
                                itemFilterCollection.Add(overallcollectionfilter);
                            }
                        }
                        catch (Exception oException) { ErrorLog.ActiveErrorLogWriter.WriteToLog(g_onUnload, "EnumerateItems", oException.Message); }

                        // In practice only the date filters are ever filled. If no condition
                        // matched, no search runs and this folder adds no items.
                        if (emailSearchFilters.Count > 0 || subjectfilters.Count > 0 || searchFilterCollection.Count > 0)
                        {
                            int offset = 0;
                            int pagesize = 100;
                            bool morerecords = true;
                            Microsoft.Exchange.WebServices.Data.SearchFilter itemsFilter = new Microsoft.Exchange.WebServices.Data.SearchFilter.SearchFilterCollection(LogicalOperator.And, itemFilterCollection);
                            try
                            {
                                // Pages through matching items 100 at a time, moving the offset
                                // forward while the server reports more.
                                while (morerecords)
                                {
                                    Microsoft.Exchange.WebServices.Data.ItemView View1 = new Microsoft.Exchange.WebServices.Data.ItemView(pagesize, offset);
                                    findResults = folder.FindItems(itemsFilter, View1);
                                    msgItemCollection.AddRange(findResults.Items);
                                    if (!findResults.MoreAvailable)
                                    {
                                        morerecords = false;
                                    }
                                    if (morerecords == true)
                                    {
                                        offset = offset + pagesize;
                                    }
                                }
                            }
                            catch (Exception oException) { ErrorLog.ActiveErrorLogWriter.WriteToLog(g_onUnload, "EnumerateItems", oException.Message); }
                        }

                        string FolderPath = string.Empty;
                        // Each item is loaded again with the extended properties added, so the
                        // From value can be read. TryGetProperty leaves From null when the item
                        // lacks the property.
                        foreach (Microsoft.Exchange.WebServices.Data.Item emailMessage in msgItemCollection)
                        {
                            try
                            {
                                MailItemProperties itemprop = new MailItemProperties();
                                PR_EMAIL_ADDRESS = new Microsoft.Exchange.WebServices.Data.ExtendedPropertyDefinition(3098, MapiPropertyType.String);
                                propertyset.Add(PR_EMAIL_ADDRESS);
                                emailMessage.Load(propertyset);
                                emailMessage.TryGetProperty<string>(PR_EMAIL_ADDRESS, out FolderPath);
                                itemprop.From = FolderPath;
                                itemprop.ItemId = emailMessage.Id.ToString();
                                itemprop.ConversationId = (string)emailMessage.ConversationId;
                                itemprop.To = emailMessage.DisplayTo;
                                itemprop.Cc = emailMessage.DisplayCc;
                                itemprop.Subject = emailMessage.Subject;
                                itemprop.Received = emailMessage.DateTimeReceived;
                                itemprop.Sent = emailMessage.DateTimeSent;
                                itemprop.FolderPath = folderPathText;
                                // This text becomes the caption of the Recipients button in the
                                // grid.
                                itemprop.Hyperlinktext = "View Recipients...";
                                itemPropCollection.Add(itemprop);
                            }
                            catch (Exception oException) { ErrorLog.ActiveErrorLogWriter.WriteToLog(g_onUnload, "EachRowIndex()", oException.Message); }
                        }

                    }
                    catch (Exception oException) { ErrorLog.ActiveErrorLogWriter.WriteToLog(g_onUnload, "Enumerateitems", oException.Message); }
                }
            }
            catch (Exception oException)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(g_onUnload, "EnumerateItems", oException.Message);
            }
        }

        /// <summary>
        /// Recomputes a date range from the current clock for yesterday, today, last week, this
        /// week, last month and this month, in the same text layout that EnumerateItems parses. Any
        /// other condition, including "last 7 days", "on" and "between", returns value unchanged.
        /// If an exception occurs, an empty string is returned.
        /// </summary>
        public string GetDateRange(string condition, string value)
        {
            string result = String.Empty;
            try
            {
                switch (condition.ToLower())
                {
                    case "yesterday":
                        result = System.DateTime.Now.AddDays(-1).Date.ToString("MM/dd/yyyy HH:mm:ss");
                        break;
                    case "today":
                        result = System.DateTime.Now.Date.ToString("MM/dd/yyyy HH:mm:ss");
                        break;
                    // This label differs from the combo's "last 7 days", so that choice falls
                    // through to default and keeps the range computed in EnumerateItems.
                    case "in the last 7 days":
                        DateTime presdate = System.DateTime.Now;
                        DateTime Date = presdate.AddDays(-7);
                        result = Date.Date.ToString("MM/dd/yyyy HH:mm:ss") + " to " + System.DateTime.Now.Date.ToString("MM/dd/yyyy HH:mm:ss");
                        break;
                    case "last week":
                        {
                            //Set the last day of week. e.g. Sunday
                            DayOfWeek lastDayOfWeek = DayOfWeek.Sunday;

                            //Get today
                            DateTime date = DateTime.Today;

                            //Move backwards until we find the first day
                            while (date.DayOfWeek != lastDayOfWeek)
                            {
                                date = date.AddDays(-1);
                            }
                            DateTime StartDate = date.AddDays(-7);
                            DateTime EndDate = date.AddDays(-1);
                            result = StartDate.Date.ToString("MM/dd/yyyy HH:mm:ss") + " to " + EndDate.Date.ToString("MM/dd/yyyy HH:mm:ss");
                        }
                        break;
                    case "this week":
                        {
                            //Set the last day of week. e.g. Sunday
                            DayOfWeek lastDayOfWeek = DayOfWeek.Sunday;

                            //Get today
                            DateTime date = DateTime.Today;

                            //Move backwards until we find the first day
                            while (date.DayOfWeek != lastDayOfWeek)
                            {
                                date = date.AddDays(-1);
                            }
                            DateTime EndDate = date.AddDays(6);
                            result = date.Date.ToString("MM/dd/yyyy HH:mm:ss") + " to " + EndDate.Date.ToString("MM/dd/yyyy HH:mm:ss");
                        }
                        break;
                    case "last month":
                        {
                            DateTime today = System.DateTime.Today;
                            DateTime StartDate = new DateTime(today.Year, today.Month, 1);
                            DateTime FirstDayOfCurrentMonth = today.AddDays(-(today.Day - 1));
                            DateTime LastDayPrevMonth = StartDate.AddMonths(-1);
                            DateTime EndDate = FirstDayOfCurrentMonth.AddDays(-1);
                            result = LastDayPrevMonth.Date.ToString("MM/dd/yyyy HH:mm:ss") + " to " + EndDate.Date.ToString("MM/dd/yyyy HH:mm:ss");
                        }
                        break;
                    case "this month":
                        {
                            DateTime StartDate = new DateTime(System.DateTime.Now.Year, System.DateTime.Now.Month, 1);
                            DateTime EndDate = new DateTime(System.DateTime.Now.Year, System.DateTime.Now.Month, DateTime.DaysInMonth(System.DateTime.Now.Year, System.DateTime.Now.Month));
                            result = StartDate.Date.ToString("MM/dd/yyyy HH:mm:ss") + " to " + EndDate.Date.ToString("MM/dd/yyyy HH:mm:ss");

                        }
                        break;
                    default:
                        result = value;
                        break;
                }
            }
            catch (Exception oException)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(g_onUnload, "GetDateRange", oException.Message);
            }
            return result;
        }

        /// <summary>
        /// Reads each pair of hex digits as one byte, so the array is half the string's length.
        /// Example: "5C00" gives the bytes 0x5C and 0x00. An odd-length string makes the final
        /// Substring throw.
        /// </summary>
        private static byte[] StringToByteArray(String hex)
        {
            byte[] arr = new byte[hex.Length >> 1];
            for (int i = 0; i < hex.Length; i += 2)
            {
                arr[i >> 1] = Convert.ToByte(hex.Substring(i, 2), 16);
            }
            return arr;
        }

        /// <summary>
        /// Probes whether the signed-in account may act as the mailbox by binding its Junk Email
        /// folder while impersonating it. Any failure, such as missing rights or an unknown
        /// address, is logged and returns false. Impersonation and the anchor header remain set
        /// either way, and the caller resets impersonation on false.
        /// </summary>
        private bool CheckImpersonation(ExchangeService service, string MbEmailAddress)
        {
            try
            {
                service.ImpersonatedUserId = new Microsoft.Exchange.WebServices.Data.ImpersonatedUserId(Microsoft.Exchange.WebServices.Data.ConnectingIdType.SmtpAddress, MbEmailAddress);
                try
                {
                    service.HttpHeaders.Remove("X-AnchorMailbox");
                    service.HttpHeaders.Add("X-AnchorMailbox", MbEmailAddress);
                }
                catch { }
                Microsoft.Exchange.WebServices.Data.Folder exchangeRoot = Microsoft.Exchange.WebServices.Data.Folder.Bind(service, WellKnownFolderName.JunkEmail);

                return true;
            }
            catch (Exception oException)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(g_onUnload, "CheckImpersonation", oException.Message);
                return false;
            }
        }

        /// <summary>
        /// Reads the system's default proxy. When it has an address, the proxy gets the current
        /// user's network credentials and also becomes WebRequest.DefaultWebProxy for the whole
        /// process. The proxy object is returned even when it has no address.
        /// </summary>
        private static WebProxy GetDefaultProxy()
        {
            WebProxy proxyObject = WebProxy.GetDefaultProxy();
            try
            {
                if (proxyObject.Address != null)
                {
                    proxyObject.Credentials = CredentialCache.DefaultNetworkCredentials;
                    System.Net.WebRequest.DefaultWebProxy = new WebProxy(proxyObject.Address, proxyObject.BypassProxyOnLocal, proxyObject.BypassList, proxyObject.Credentials);
                }
            }
            catch (Exception oException) { ErrorLog.ActiveErrorLogWriter.WriteToLog("WndMailSelection", "setProxy()", oException.Message); }
            return proxyObject;
        }

        /// <summary>
        /// Passes a server certificate only when the SSL policy check found no errors.
        /// </summary>
        private bool CheckValidationResult(object sender,X509Certificate certificate,X509Chain chain,SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Runs on the UI thread after the mail worker, whatever its outcome. It switches the
        /// window to the mail step: the Finish label, the grid in place of the mailbox list, Back
        /// enabled, and the mail count in the label.
        /// </summary>
        private void Backgroundworker_Mailcollection_RunworkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

            try
            {
                lblgrddescription.Visibility = Visibility.Visible;
                title_maillistcontent.Content = mailSelectionTitle;
                title_maillistcontent2.Text = mailSelectionDescription;
                Title = "Mail Item Selection";
                grdUser.IsEnabled = true;
                grdGroup.IsEnabled = true;
                btnOK.IsEnabled = true;
                btnBack.IsEnabled = true;
                btnCancel.IsEnabled = true;
                lblgrddescription.Content = string.Format("{0} mail(s) found.", rdgMail.Items.Count);

                btnOK.Content = "_Finish";
                grdUser.Visibility = Visibility.Collapsed;
                grdGroup.Visibility = Visibility.Visible;

                StackPanelLoading.Visibility = Visibility.Collapsed;
                StackPanelLoaded.Visibility = Visibility.Visible;
            }
            catch (Exception oException)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(g_onUnload, "Backgroundworker_Mailcollection_RunworkerCompleted", oException.Message);
            }
        }   

        /// <summary>
        /// Closes without filling the output fields, so DialogResult keeps its false default.
        /// </summary>
        private void btnCsvCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Depth-first search of the visual tree for the first element of type childItem with the
        /// given Name. It returns null when nothing matches or when the search throws, for example
        /// on a null start element or a type that is not a FrameworkElement.
        /// </summary>
        public childItem FindVisualChild<childItem>(DependencyObject obj, string name) where childItem : DependencyObject
        {
            try
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(obj, i);

                    if (child != null && child is childItem && (((childItem)child) as FrameworkElement).Name.Equals(name))
                        return (childItem)child;
                    else
                    {
                        // Descends into each child before moving on to its next sibling, so the
                        // first match in document order is returned.
                        childItem childOfChild = FindVisualChild<childItem>(child, name);

                        if (childOfChild != null)
                            return childOfChild;
                    }
                }
            }
            catch (Exception oException)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(g_onUnload, "FindVisualChild", oException.Message);
            }
            return null;
        }

        #endregion

        /// <summary>
        /// Selects the first date range, records whether this is an evaluation build, and starts
        /// the mailbox worker. issuessearch is still false here, so stored rows for the latest
        /// session are used when they exist. Unlike refresh, the controls are not disabled while
        /// the load runs.
        /// </summary>
        private void windowloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                daterangecombo.SelectedIndex = 0;

                if (Valuestore.gFennodexEvalType == Valuestore.FENNODEXEvalType.eval)
                {
                    evalversion = true;
                }
                else
                {
                    evalversion = false;
                }
            }
            catch (Exception oException)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(g_onUnload, "Window_Loaded", oException.Message);
            }

            mbTable = "ListOfMailbox";
            try
            {
                bgWorkerGetUser = new BackgroundWorker();
                //Specify the work to be done on a background thread in DoWork.
                bgWorkerGetUser.DoWork += new DoWorkEventHandler(bgWorkerGetUser_DoWork);

                //Specify the work to be done upon completion in RunWorkerCompleted.
                bgWorkerGetUser.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Backgroundworker_Usercollection_RunworkerCompleted);

                //Start execution of the background worker.
                bgWorkerGetUser.RunWorkerAsync();
            }
            catch (Exception oException)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(g_onUnload, "Windows_Loaded", oException.Message);
            }
        }
    }
}

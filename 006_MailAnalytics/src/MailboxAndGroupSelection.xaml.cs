/*
 * Collects the options for a mail analytics report in a WPF window: the date range, message size,
 * subject, body and recipient filters, and the set of mailboxes or groups to report on. The
 * constructor stores the report identity and restores a traffic user selection and date range
 * passed in by the caller. Window_Loaded sets the trial flag from the licence state, resets the
 * controls and shared static selections to their defaults, then starts a BackgroundWorker whose
 * DoWork calls EnumerateRecipients. When that worker completes, saved recipients are reloaded and
 * userpickerchk runs. The cache methods share cacheConnection, cacheTableName, sessionIndex,
 * currentdate and dtgetcache, and EnumerateCacheFolders must build the connection before the
 * others can reach the database.
 */
using Pelvera.Office.Application;
using Pelvera.Office.Application.Logging;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Globalization;
using System.Management.Automation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Pelvera.Office.Application.UI;
using System.Collections.ObjectModel;
using MailboxPermission;
using System.Security.Policy;
using System.Linq;
using Pelvera.Office.Application.ExportToFile;
using MailSuite.Support;


using System.Net.Mail;
using System.IO.Compression;
using System.Data.SQLite;
using Newtonsoft.Json;
using Microsoft.Exchange.WebServices.Data;
using ListviewCol = IxneVio.ListviewCol;
using UserAttributeMain = IxneVio.UserAttributeMain;
using UsersInformation = IxneVio.UsersInformation;

namespace Mail_Analytics
{
    /// <summary>
    /// Interaction logic for MailboxAndGroupSelection.xaml
    /// </summary>
    public partial class MailboxAndGroupSelection : Window
    {

        /// <summary>
        /// Time window picker whose panel1 the constructor hosts in dtpcontainer. Window_Loaded
        /// sets its start picker to now and its end picker to one hour later.
        /// </summary>
        private FromAndToTimePicker dateandtime = new FromAndToTimePicker();
        private List<DateTime> _packagerfrequenlylydate = new List<DateTime>();

        public bool SummarizeChecked = false;
        private ListViewItem lvi;
        public short Reports = 0;
        /// <summary>
        /// Cache database connection, typed as object because it may be a SqlConnection, an
        /// OleDbConnection or a SQLiteConnection. It stays null until EnumerateCacheFolders builds
        /// it, and the cache methods pick their provider by checking its ToString text for
        /// "sqlconnection" or "oledbconnection", treating anything else as SQLite.
        /// </summary>
        private object cacheConnection;
        private string reportName = string.Empty;
        private string reoprId = string.Empty;
        private string reportCategory = string.Empty;
        public bool featurename = false;
        /// <summary>
        /// Starts as an empty collection, and the constructor replaces it only with a non-null
        /// collection from the caller, so it is not null after construction.
        /// </summary>
        public System.Collections.ObjectModel.Collection<MailSuite.Support.Valuestore.TrafficLogUserSelection> TrafficUserCollection = new System.Collections.ObjectModel.Collection<MailSuite.Support.Valuestore.TrafficLogUserSelection>();
        public Dictionary<string, string[]> GroupCollection;
        public Dictionary<string, string[]> Recipientcollection;
        /// <summary>
        /// When this holds at least one entry as the background worker finishes,
        /// LoadExistingRecipients runs before userpickerchk.
        /// </summary>
        public Dictionary<string, string[]> UserSelectionColl;
        /// <summary>
        /// Set from Max([Session Index]) of the current cache table by MergeIfColumnDoesNotExists.
        /// On an empty table the query yields DBNull, the conversion throws and is caught, so the
        /// value stays as it was, starting at 0.
        /// </summary>
        int sessionIndex = 0;
        public string selectedComboboxItem = string.Empty;
        public string SummarizeOption = string.Empty;
        /// <summary>
        /// Raw date value string from the constructor, kept even when it cannot be parsed into
        /// dpFromDate.
        /// </summary>
        public string frompickerdaterangeRefresh = string.Empty;
        public bool UserPickerSelection = false;

        #region "DataMembers"

        /// <summary>
        /// The four Refresh flags below are cleared again by InitializeProgressbarStatus every time
        /// the window loads.
        /// </summary>
        public bool ANDCondition = false;
        public bool ORCondition = false;
        public bool RefreshAllUsers = false;
        public bool RefreshAdminRoleUsers = false;
        public bool RefreshGroupUsers = false;
        public bool RefreshMobileDeviceUsers = false;

        public bool Chkincludeonedrivefiles;

        public bool IncludeOneDriveFiles;
        public bool ODFiles;
        public bool UseUsers;
        public bool MailboxReport = false;
        /// <summary>
        /// Window_Loaded replaces this instance with a new worker before attaching its handlers and
        /// starting it.
        /// </summary>
        BackgroundWorker _background = new BackgroundWorker();
        BackgroundWorker _enumerateUsers = new BackgroundWorker();
        BackgroundWorker _enumerateGroupUsers = new BackgroundWorker();
        BackgroundWorker _enumerateMobileDevice = new BackgroundWorker();
        BackgroundWorker _enumerateOnedriveForBusinessFolders = new BackgroundWorker();
        BackgroundWorker _enumerateOneDriveForBusiness = new BackgroundWorker();
        public List<ListviewCol> Listviewcollection = new List<ListviewCol>();


        private List<UsersInformation> lstuserinformation = new List<UsersInformation>();
        public List<MailExport.ADUserDetails> ADUserColl = new List<MailExport.ADUserDetails>();
        private List<UserAttributeMain.SearchAttributeMapping> lstsearchattribute = new List<UserAttributeMain.SearchAttributeMapping>();

        public bool blnRootFolders;
        public bool blnShowWithoutSizeRange;
        public bool blnShowWithSizeRange;
        public bool blnShowDistributionSizeRange;
        UserAttributeMain uad = new UserAttributeMain();
        Dictionary<string, string> dctAttribute = new Dictionary<string, string>();
        public Dictionary<string, string[]> GroupsCollection = new Dictionary<string, string[]>();
        public string strSelectedDateRange = string.Empty;
        public string strSelectedDateValue = string.Empty;
        public string strSelectedTimeValue = string.Empty;
        public List<String> lstSelectedMailbox = new List<String>();
        public List<String> lstSelectedSubject = new List<String>();
        public List<String> lstSelectedBody = new List<String>();

        #endregion DataMembers

        #region "Constructor"
        /// <summary>
        /// Stores the report name, id and category, hosts the time picker panel and disables the
        /// Back button. It then restores the caller's traffic user collection and date range text
        /// when they are not null.
        /// </summary>
        public MailboxAndGroupSelection(string reportname, string reportid, string reportcategory, System.Collections.ObjectModel.Collection<MailSuite.Support.Valuestore.TrafficLogUserSelection> TrafficUserCollectionFromUI, string strAnalyticsDateRange, string stranalyticsDateValue)
        {
            InitializeComponent();
            dtpcontainer.Child = dateandtime.panel1;
            reportName = reportname;
            reoprId = reportid;
            reportCategory = reportcategory;
            btnBack.IsEnabled = false;
            if (TrafficUserCollectionFromUI != null)
            {
                TrafficUserCollection = TrafficUserCollectionFromUI;
            }

            if (strAnalyticsDateRange != null)
            {
                selectedComboboxItem = strAnalyticsDateRange;
                this.cmbDateRange.Text = selectedComboboxItem;
            }
            if (stranalyticsDateValue != null)
            {
                frompickerdaterangeRefresh = stranalyticsDateValue;
                // If the range text is null while the value is not, ToLower throws here and the
                // empty catch leaves dpFromDate unset. The same happens when the value cannot be
                // parsed.
                try
                {
                    // Lower-casing makes the match case-insensitive, so "On" and "ON" both select
                    // this branch. A range text that matches none of the branches leaves
                    // dpFromDate untouched.
                    if (strAnalyticsDateRange.ToLower() == "on")
                    {
                        // The invariant culture parses the stored value the same way whatever the
                        // user's regional settings are.
                        dpFromDate.SelectedDate = Convert.ToDateTime(stranalyticsDateValue, CultureInfo.InvariantCulture);
                    }
                    else if (strAnalyticsDateRange.ToLower() == "on or after")
                    {
                        dpFromDate.SelectedDate = Convert.ToDateTime(stranalyticsDateValue, CultureInfo.InvariantCulture);
                    }
                    else if (strAnalyticsDateRange.ToLower() == "on or after")
                    {
                        dpFromDate.SelectedDate = Convert.ToDateTime(stranalyticsDateValue, CultureInfo.InvariantCulture);
                    }
                }
                catch { }
            }
        }
        #endregion

        #region "Control Events"

        /// <summary>
        /// Runs once the window is shown. It checks the licence, fills the report UI, resets every
        /// filter control to its first entry, selects the first location type and then starts
        /// loading recipients in the background.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            String strMethodName = "Window_Loaded";
            try
            {
                // CheckEval runs first, and _isTrial is then read from the global evaluation type
                // it may have set.
                CheckEval(false, "Exchange Reports", "6.3");
                if (MailSuite.Support.Valuestore.gFennodexEvalType == MailSuite.Support.Valuestore.FENNODEXEvalType.Trial)
                {
                    _isTrial = true;
                }
                else
                {
                    _isTrial = false;
                }
                // Default time window runs from now to one hour ahead.
                dateandtime.startpicker.Value = DateTime.Now;
                dateandtime.endpicker.Value = DateTime.Now.AddHours(1);
            }
            catch (Exception Exp)
            {
                // A licence failure is only logged, and the rest of the loading still runs.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, strMethodName, Exp.Message);
            }

            LoadReportUIContent();

            // Clears the shared static group and attribute selections left by an earlier use of
            // the pickers.
            InitializeProgressbarStatus();
            // selectedComboboxItem starts as an empty string and is only assigned non-null values,
            // so the first date range entry is selected only when no range was restored.
            if (string.IsNullOrEmpty(selectedComboboxItem))
                cmbDateRange.SelectedIndex = 0;

            // Selects the first entry of each filter combo and matches all terms by default, so
            // every filter starts from a known state.
            cboMessageSizeSelection.SelectedIndex = 0;
            cboMessageSizeUnit.SelectedIndex = 0;
            cboMessageSizeToUnit.SelectedIndex = 0;
            cboSubjectSearch.SelectedIndex = 0;
            cboBodySearch.SelectedIndex = 0;
            radMatchAllTerms.IsChecked = true;

            cboRecipientsSearch.SelectedIndex = 0;
            cboRecipientsSizeUnit.SelectedIndex = 0;
            cboRecipientsSizeToUnit.SelectedIndex = 0;
            chkAllMessageTypes.IsChecked = true;
            // Replaces the global folder list with an empty one so folders picked in an earlier
            // session do not carry over.
            MailSuite.Support.Valuestore.lstAnalyticsMailboxFolder = new List<string>();
            // The summarize panel is shown first, and the main and basic panels stay collapsed.
            spMainSelection.Visibility = System.Windows.Visibility.Collapsed;
            spSummarizeSelection.Visibility = System.Windows.Visibility.Visible;
            spBasicSelection.Visibility = System.Windows.Visibility.Collapsed;
            try
            {
                // The cast chain expects the first child of btnNext's StackPanel to be an
                // AccessText. If it is not, the error is logged and loading continues. The
                // underscore in "_Next" makes N the button's access key.
                btnBack.Visibility = System.Windows.Visibility.Visible;
                (((btnNext.Content as StackPanel).Children[0]) as AccessText).Text = "_Next";
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Window_Loaded", ex.Message);
            }
            if (UseUsers)
            {
                chkIncludeUsers.Visibility = System.Windows.Visibility.Collapsed;

            }
            // The user picker list is bound before its first location type is selected, and
            // SelectedListBoxItem starts as "All Mailboxes" to match.
            BindUserPickersLst();
            lstLocationType.SelectedIndex = 0;
            SelectedListBoxItem = "All Mailboxes";
            // cacheTableName names the cache table that the cache methods work on. EnumerateUsersFolders
            // switches it to Cache_GroupUsers.
            cacheTableName = "Cache_Analytics_Mailbox";

            // Saved objects are loaded before the background worker starts, so the completion
            // handler can see any UserSelectionColl they restore.
            LoadSavedObjects();

            // DoWork runs on a thread-pool thread. RunWorkerCompleted is raised back on the UI
            // thread because the worker is started from it, which lets that handler touch controls
            // directly.
            _background = new BackgroundWorker();
            _background.DoWork += new DoWorkEventHandler(_background_DoWork);
            _background.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_background_RunWorkerCompleted);
            _background.RunWorkerAsync();
        }

        /// <summary>
        /// Returns the progress area to its idle state: the archive checkbox and performance button
        /// are disabled, and the progress labels and include-users box are hidden. It also clears
        /// the static GroupSelectionDialog.SelectedGroupColl and UserAttributeMain.itemmappingList,
        /// and resets all four refresh flags.
        /// </summary>
        private void InitializeProgressbarStatus()
        {
            chkincludearchive.IsEnabled = false;
            btnMailboxperfromance.IsEnabled = false;
            lblFetchingUserInfo.Visibility = System.Windows.Visibility.Collapsed;
            usersenumeratingprogress.Visibility = System.Windows.Visibility.Collapsed;
            lblusersenumerating.Visibility = System.Windows.Visibility.Collapsed;
            chkIncludeUsers.Visibility = System.Windows.Visibility.Collapsed;
            GroupSelectionDialog.SelectedGroupColl = null;
            UserAttributeMain.itemmappingList = null;
            RefreshAllUsers = false;
            RefreshAdminRoleUsers = false;
            RefreshGroupUsers = false;
            RefreshMobileDeviceUsers = false;
        }

        /// <summary>
        /// Shows a hand cursor over a picker item. For items that carry a Tag, it reveals the
        /// second child of the item's Grid, which is cast to Image. Any cast failure is logged.
        /// </summary>
        private void lstUser_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
                ListBoxItem selecteditem = (sender as ListBoxItem);
                if (selecteditem.Tag != null)
                {
                    Grid outerperentcontainer = (selecteditem.Content as Grid);
                    if (outerperentcontainer.Children.Count > 1)
                    {
                        (outerperentcontainer.Children[1] as Image).Visibility = System.Windows.Visibility.Visible;
                    }
                }
            }
            catch (Exception Exp)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("UserPickerMain", "lstMailSize_MouseEnter", Exp.Message);
            }
        }

        /// <summary>
        /// Setting OverrideCursor to null gives control of the cursor back to the elements. The
        /// image is set to Hidden rather than Collapsed, so the item keeps its layout width.
        /// </summary>
        private void lstUser_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
                ListBoxItem selecteditem = (sender as ListBoxItem);
                if (selecteditem.Tag != null)
                {
                    Grid outerperentcontainer = (selecteditem.Content as Grid);
                    if (outerperentcontainer.Children.Count > 1)
                    {
                        (outerperentcontainer.Children[1] as Image).Visibility = System.Windows.Visibility.Hidden;
                    }
                }
            }
            catch (Exception Exp)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("UserPickerMain", "lstMailSize_MouseLeave", Exp.Message);
            }
        }
        #endregion

        /// <summary>
        /// To UnCheck the Items from the ListView
        /// </summary>

        #region "Method"

        private void ClearSelection()
        {
            try
            {
                // Deselects every item in lstItemUserCollection. A failure part way through is
                // logged and leaves the remaining items selected.
                for (int i = 0; i < lstItemUserCollection.Count; i++)
                {
                    lstItemUserCollection[i].IsSelected = false;
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ClearSelection", ex.Message);
            }
        }

        /// <summary>
        /// Reads the whole current cache table into dtgetcache. On first use it builds
        /// cacheConnection, then makes sure the table exists and refreshes sessionIndex and
        /// currentdate before it reads.
        /// </summary>
        private void EnumerateCacheFolders()
        {
            try
            {
                if (cacheConnection == null)
                {

                    SPOnlineReporter.DatabaseSettings dbsettings = new SPOnlineReporter.DatabaseSettings();

                    // The settings file path is built as <log folder>\<settings
                    // folder>\ServerSettings.XML.
                    var cachepath = MailSuite.Support.Common.getLogFOlder();
                    var serversettings = string.Format("{0}\\{1}\\{2}.XML", cachepath, "Pelvera Office 365 Management Suite Settings", "ServerSettings");

                    string strserver = string.Empty;
                    string strdatabasename = string.Empty;
                    string strstoragepath = string.Empty;
                    short dbtypeindex = 0;
                    short Authenticationmode = 0;
                    // The ref values are filled by the settings reader but not used here. Only the
                    // returned connection object is kept, and it is tied to the current tenant.
                    cacheConnection = dbsettings.GetSqlServerSettingsFromXML(serversettings, ref dbtypeindex, ref strserver, ref strdatabasename, ref strstoragepath, ref Authenticationmode, MailSuite.Support.Valuestore.TenantName);


                }

                // Must run before the read, because it creates the table when missing and opens
                // the connection.
                MergeIfColumnDoesNotExists(cacheTableName);
                if (cacheConnection.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection sqlite = (SqlConnection)cacheConnection;
                    // SQL Server reads qualify the table with the dbo schema. The OLE DB and
                    // SQLite reads use the bracketed name alone, and all three pass an empty
                    // filter.
                    dtgetcache = GetRecordsFromSql(string.Format("[dbo].[{0}]", cacheTableName), sqlite, "");
                }
                else if (cacheConnection.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection sqlite = (OleDbConnection)cacheConnection;
                    dtgetcache = GetRecordsFromMdb(string.Format("[{0}]", cacheTableName), sqlite, "");
                }
                else
                {
                    SQLiteConnection sqlite = (SQLiteConnection)cacheConnection;
                    dtgetcache = GetRecordsFromSQLite(string.Format("[{0}]", cacheTableName), sqlite, "");
                }

            }
            catch (Exception ex)
            {
                // Any failure, including a null connection from the settings reader, is logged
                // here and leaves dtgetcache unchanged.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateRecipients", ex.Message);
            }
        }
        /// <summary>
        /// Switches later cache reads to the group users table and makes sure that table exists. It
        /// needs cacheConnection to be built already, otherwise the error is only logged.
        /// </summary>
        private void EnumerateUsersFolders()
        {
            cacheTableName = "Cache_GroupUsers";
            MergeIfColumnDoesNotExists("Cache_GroupUsers");
        }
        /// <summary>
        /// Creates the named cache table with its fixed ten-column schema when it is missing, but
        /// adds no columns to an existing table. It then reads the highest session index and the
        /// latest cache date, and shows that date in lblExchangeMailboxCache.
        /// </summary>
        private void MergeIfColumnDoesNotExists(string TableName)
        {
            try
            {
                if (cacheConnection.ToString().ToLower().Contains("oledbconnection"))
                {
                    var sqlite = (OleDbConnection)cacheConnection;
                    // Open throws on a connection that is already open, so that error is swallowed
                    // and the open connection is reused.
                    try { sqlite.Open(); } catch { }
                    // The fourth restriction, "TABLE", limits the schema rows to user tables. Item
                    // 2 of each row is the TABLE_NAME column.
                    string[] dtrestriction = { null, null, null, "TABLE" };
                    List<string> lstTablelocal = new List<string>();

                    foreach (DataRow r in sqlite.GetSchema("Tables", dtrestriction).Rows)
                    {
                        try { lstTablelocal.Add(r.ItemArray[2].ToString()); }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "TableCreate", ex.Message);
                        }
                    }
                    if (!lstTablelocal.Contains(TableName))
                    {
                        using (var cmd = new OleDbCommand(string.Format("CREATE TABLE [{0}] ([Display Name] LONGTEXT, [E-mail Address] LONGTEXT, [Distinguished Name] LONGTEXT, [Alias] LONGTEXT, [Identity] LONGTEXT, [ObjectType] LONGTEXT, [Recipient Type] LONGTEXT, [Session Index] integer,[Current Date] datetime, [Context Login] LONGTEXT)", TableName), sqlite))
                        {

                            cmd.ExecuteNonQuery();
                        }
                    }
                    using (var cmd = new OleDbCommand(string.Format("SELECT Max([Session Index]) FROM [{0}]", TableName), sqlite))
                    {
                        try
                        {
                            // An empty table returns DBNull, so this cast throws, the error is
                            // logged and sessionIndex keeps its value.
                            sessionIndex = (int)cmd.ExecuteScalar();
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "TableCreate", ex.Message);
                        }
                    }
                    using (var cmd = new OleDbCommand(string.Format("SELECT Max([Current Date]) FROM [{0}]", TableName), sqlite))
                    {
                        try
                        {
                            // If no date can be read, currentdate keeps the time it was set when
                            // the window object was created.
                            currentdate = (DateTime)cmd.ExecuteScalar();
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "TableCreate", ex.Message);
                        }
                    }
                }
                else if (cacheConnection.ToString().ToLower().Contains("sqlconnection"))
                {
                    var sqlite = (SqlConnection)cacheConnection;
                    try { sqlite.Open(); } catch { }
                    // Both format arguments are the table name. The existence check looks the name
                    // up in sysobjects, and the CREATE runs only when no object with that name
                    // exists.
                    using (var cmd = new SqlCommand(string.Format("If not exists (select name from sysobjects where name = '{0}') CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max),[Distinguished Name] nvarchar(max),[Alias] nvarchar(max), [Identity] nvarchar(max), [ObjectType] nvarchar(max), [Recipient Type] nvarchar(max), [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max))", TableName, TableName), sqlite))
                    {
                        cmd.ExecuteNonQuery();
                    }
                    using (var cmd = new SqlCommand(string.Format("SELECT Max([Session Index]) FROM [dbo].[{0}]", TableName), sqlite))
                    {
                        try
                        {
                            sessionIndex = (int)cmd.ExecuteScalar();
                        }
                        catch { }
                    }
                    using (var cmd = new SqlCommand(string.Format("SELECT Max([Current Date]) FROM [dbo].[{0}]", TableName), sqlite))
                    {
                        try
                        {
                            currentdate = (DateTime)cmd.ExecuteScalar();
                        }
                        catch { }
                    }
                }
                else
                {
                    var sqlite = (SQLiteConnection)cacheConnection;
                    try { sqlite.Open(); } catch { }


                    // SQLite supports IF NOT EXISTS directly. Only the second format argument
                    // appears in the statement.
                    using (var cmd = new SQLiteCommand(string.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar,[Alias] nvarchar, [Identity] nvarchar, [ObjectType] nvarchar, [Recipient Type] nvarchar, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar)", TableName, TableName), sqlite))
                    {
                        cmd.ExecuteNonQuery();
                    }
                    using (var cmd = new SQLiteCommand(string.Format("SELECT Max([Session Index]) FROM [{0}]", TableName), sqlite))
                    {
                        try
                        {
                            // Converting through ToString and int.Parse accepts whatever integer
                            // type the provider returns. An empty table gives an empty string, so
                            // the parse throws and sessionIndex keeps its value.
                            sessionIndex = int.Parse(cmd.ExecuteScalar().ToString());
                        }
                        catch { }
                    }
                    using (var cmd = new SQLiteCommand(string.Format("SELECT Max([Current Date]) FROM [{0}]", TableName), sqlite))
                    {
                        try
                        {
                            // DateTime.Parse reads the stored text using the current culture.
                            currentdate = DateTime.Parse(cmd.ExecuteScalar().ToString());
                        }
                        catch { }
                    }
                }
                // Dispatcher.Invoke lets the label be set even when this method runs off the UI
                // thread. The label shows the latest cache date, or the fallback time when none
                // was read.
                this.Dispatcher.Invoke(new Action(() => { lblExchangeMailboxCache.Content = currentdate.ToString(); }));
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "TableCreate", ex.Message);
            }
        }
        #endregion

        #region "All events"
        private int itemCount;
        public bool TabFolder = false;
        public bool TabDateRange = false;
        public int ExchMailboxLimit = 5;
        private void cmdLstTargetAdd_Click(object sender, SelectionChangedEventArgs e)
        {
        }

        #endregion

        #region "Enumerate User And Validate Exchange"
        public string UserName = string.Empty;
        public string Password = string.Empty;

        /// <summary>
        /// Set in Window_Loaded from the global evaluation type.
        /// </summary>
        private bool _isTrial = false;
        FetchLicense fetchObj = new FetchLicense();

        #endregion

        private string strSelectedItem = string.Empty;
        /// <summary>
        /// Filled by EnumerateCacheFolders with every row of the current cache table.
        /// </summary>
        DataTable dtgetcache = new DataTable();
        /// <summary>
        /// Typed as object so each provider's result can be stored as it was read. It starts as the
        /// time this window object was created.
        /// </summary>
        private object currentdate = DateTime.Now;
        /// <summary>
        /// Runs recipient enumeration off the UI thread, so the window stays responsive while the
        /// cache is read.
        /// </summary>
        private void _background_DoWork(object sender, DoWorkEventArgs e)
        {
            EnumerateRecipients();
        }
        /// <summary>
        /// Reloads recipients that were already selected only when UserSelectionColl has entries,
        /// then always runs userpickerchk.
        /// </summary>
        private void _background_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (UserSelectionColl != null && UserSelectionColl.Count > 0)
            {
                LoadExistingRecipients();
            }
            userpickerchk();
        }

        #region "Left and Right Buttons"

        /// <summary>
        /// Tracks the chosen location type. Window_Loaded sets it to "All Mailboxes" alongside
        /// selecting the first list entry.
        /// </summary>
        public string SelectedListBoxItem = string.Empty;
        public List<String> lstSelectedAttchFiles = new List<String>();


        private ProcessStatusUpdater Updater = new ProcessStatusUpdater(true);

        /// <summary>
        /// A separate table from dtgetcache, which is the one the cache read fills.
        /// </summary>
        private DataTable dtcache = new DataTable();
        #endregion
    }
}

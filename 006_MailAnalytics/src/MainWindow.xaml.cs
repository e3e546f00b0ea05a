/*
 * Drives a report-setup window: on load it sets the input defaults, then a background worker
 * prepares a local cache table of recipients. The worker reads database settings from an XML file,
 * then picks a cache table from Reports. Whichever of the OLE DB, SQL Server or SQLite connections
 * the settings yield, it makes sure that table exists. It also reads the table's highest session
 * index and newest date into icount and SC_con. _connectionstring and cacheTableName are shared
 * between the methods that create the table and EnumerateRecipients, which reads it. When the
 * worker finishes, earlier recipients are restored and the user picker is checked.
 */
using UserAttributeMain = IxneVio.UserAttributeMain;
using ListviewCol = IxneVio.ListviewCol;
using Microsoft.SqlServer.Server;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using MailboxPermission;
using System.Net.Mail;
using UsersInformation = IxneVio.UsersInformation;

namespace Mail_Analytics
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public string strReportName = string.Empty;
        public string strReportId = string.Empty;
        public string strReportCategory = string.Empty;
        public string UserName = string.Empty;
        public string Password = string.Empty;
        /// <summary>
        /// Reports selects the cache table GenerateReport creates; its default 0 makes it use the
        /// mailbox table.
        /// </summary>
        public short Reports = 0;
        public Dictionary<string, string[]> UserCollection = new Dictionary<string, string[]>();
        public Dictionary<string, string[]> GroupCollection;
        public Dictionary<string, string[]> Recipientcollection;
        public Dictionary<string, string[]> UserSelectionColl;
        public bool UserPickerSelection = new bool();
        public bool ANDCondition = new bool();
        public bool ORCondition = new bool();
        public bool RefreshAllUsers = new bool();
        public bool RefreshAdminRoleUsers = new bool();
        public bool RefreshGroupUsers = new bool();
        public bool RefreshMobileDeviceUsers = new bool();
        public bool Chkincludeonedrivefiles = new bool();
        public bool IncludeOneDriveFiles = new bool();
        public bool ODFiles = new bool();
        public bool UseUsers = new bool();
        public bool MailboxReport = new bool();
        public bool blnRootFolders = new bool();

        public bool blnShowWithoutSizeRange = new bool();
        public bool blnShowWithSizeRange = new bool();
        public bool blnShowDistributionSizeRange = new bool();

        public bool TabFolder = new bool();
        public bool TabDateRange = new bool();
        private bool IsEval = false;
        /// <summary>
        /// Holds a connection object, not text. CreateACCMailboxDT and EnumerateRecipients cast it
        /// to an OLE DB, SQL Server or SQLite connection according to its ToString text.
        /// </summary>
        private object _connectionstring;

        /// <summary>
        /// The time picker whose panel the constructor places in dtpcontainer; Window_Loaded sets
        /// its range to now through one hour later.
        /// </summary>
        FromAndToTimePicker dtptr = new FromAndToTimePicker();
        List<DateTime> dtrange = new List<DateTime>();
        private string filter = string.Empty;
        private ListViewItem prev_item;
        private DataTable DT = new DataTable();
        /// <summary>
        /// Keeps the newest Current Date found in the cache table. It starts as the window's
        /// creation time and keeps that value while the table has no rows, because the failed cast
        /// leaves it untouched.
        /// </summary>
        private object SC_con = DateTime.Now as object;
        private MailSuite.Support.FetchLicense fetchLicense = new MailSuite.Support.FetchLicense();
        /// <summary>
        /// Receives the highest Session Index in the cache table; for example, rows with 1, 2 and 3
        /// give 3. It stays 0 while the table is empty.
        /// </summary>
        int icount = new int();
        private DataTable ThreadDT = new DataTable();
        /// <summary>
        /// Runs GenerateReport off the UI thread; Window_Loaded replaces this instance with a new
        /// one before attaching handlers.
        /// </summary>
        private BackgroundWorker loadworker = new BackgroundWorker();
        private BackgroundWorker worker = new BackgroundWorker();
        private BackgroundWorker BindUsers = new BackgroundWorker();
        private BackgroundWorker backgroundworker_getusers = new BackgroundWorker();
        private BackgroundWorker backgroundworkerRecpt = new BackgroundWorker();
        private BackgroundWorker backgroundworkerGroups = new BackgroundWorker();
        private int iCurrentIndex = 0;
        public List<ListviewCol> Listviewcollection = new List<ListviewCol>();
        private bool ISINTR = false;
        private List<UsersInformation> UsersCollection = new List<UsersInformation>();
        public List<MailExport.ADUserDetails> ADUserColl = new List<MailExport.ADUserDetails>();
        List<UserAttributeMain.SearchAttributeMapping> lstsearchatt = new List<UserAttributeMain.SearchAttributeMapping>();
        Dictionary<string, string> DictAd = new Dictionary<string, string>();
        UserAttributeMain attachsearch = new UserAttributeMain();
        public Dictionary<string, string[]> GroupsCollection = new Dictionary<string, string[]>();

        public string strSelectedDateRange = string.Empty;
        public string strSelectedDateValue = string.Empty;
        public string strSelectedTimeValue = string.Empty;
        public bool featurename = new bool();

        public List<string> lstSelectedMailbox = new List<string>();
        public List<string> lstSelectedSubject = new List<string>();
        public List<string> lstSelectedBody = new List<string>();

        Pelvera.Office.Application.UI.ProcessStatusUpdater procupdate = new Pelvera.Office.Application.UI.ProcessStatusUpdater(true);

        public MainWindow(string ReportName, string ReportId, string ReportCategory)
        {
            // InitializeComponent must run first because dtpcontainer only exists once the XAML is
            // loaded; the picker's panel then becomes its child.
            InitializeComponent();
            dtpcontainer.Child = dtptr.panel1;
            strReportName = ReportName;
            strReportId = ReportId;
            strReportCategory = ReportCategory;
        }

        #region Load/Unload

        /// <summary>
        /// Startup runs in this order: the evaluation check, the UI defaults, the cache table name,
        /// then the background load. cacheTableName must be set before loadworker starts, because the load
        /// reads from that table.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string strmethodName = "Window_Loaded";
            try
            {
                // IsEval is taken from the global evaluation type after CheckEval has run, not
                // from a return value of that call.
                CheckEval(false, "Exchange Reports", "6.3");
                if (MailSuite.Support.Valuestore.gFennodexEvalType == MailSuite.Support.Valuestore.FENNODEXEvalType.Eval)
                {
                    IsEval = true;
                }
                else
                {
                    IsEval = false;
                }
                // Default time range: the start picker shows now and the end picker one hour
                // later, for example 10:15 to 11:15.
                dtptr.startpicker.Value = DateTime.Now;
                dtptr.endpicker.Value = DateTime.Now.AddHours(1);
            }
            catch (Exception ex)
            {
                // A failure above is logged and startup continues, so the defaults below are still
                // applied.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, strmethodName, ex.Message);
            }
            LoadReportUIContent();
            SetInitialLoadProcess();
            // Each combo box starts on its first entry and the time radio buttons are checked, so
            // each filter has a defined value before the user touches it.
            cboDays.SelectedIndex = 0;
            lbltext.SelectedIndex = 0;
            cblanguage.SelectedIndex = 0;
            cbPriorityOp.SelectedIndex = 0;
            cboLRTimeFormat.SelectedIndex = 0;
            cboLRNumberOp.SelectedIndex = 0;
            rbLRTime.IsChecked = true;
            cboGrpLRAttachmentOp.SelectedIndex = 0;
            cboGrpLRSizeUnit.SelectedIndex = 0;
            cboGrpLRDateOption.SelectedIndex = 0;
            rbgrplrtime.IsChecked = true;

            // The shared folder list is replaced with an empty one, so folders chosen in an
            // earlier window do not carry into this report.
            MailSuite.Support.Valuestore.lstAnalyticsMailboxFolder = new List<string>();


            // The report panel is hidden and the content panel shown, so the window opens on the
            // selection step.
            reportpanel.Visibility = Visibility.Collapsed;
            reportcontentpanel.Visibility = Visibility.Visible;
            sstackpanle.Visibility = Visibility.Collapsed;
            try
            {
                // The underscore in _Next makes N the access key. The cast chain expects the
                // button content to be a StackPanel whose first child is an AccessText; any other
                // layout throws into the catch below, which only logs.
                backbutton.Visibility = Visibility.Visible;
                ((generatebutton.Content as StackPanel).Children[0] as AccessText).Text = "_Next";
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Window_Loaded", ex.Message);
            }
            if (UseUsers == true)
            {
                chkOneDriveFiles.Visibility = Visibility.Collapsed;
            }

            // The picker list is bound before index 0 is selected, otherwise there is no item to
            // select.
            BindUserPickersLst();
            userpikers.SelectedIndex = 0;

            // The analytics table is named here, but when Reports is 0 to 5 GenerateReport on the
            // worker replaces it with the matching cache table, for example Cache_Mailbox for 0.
            SelectedListBoxItem = "All Mailboxes";
            cacheTableName = "Cache_Analytics_Mailbox";
           

            // Saved objects load on the UI thread before the worker starts.
            LoadSavedObjects();
            // A fresh worker gets both handlers before RunWorkerAsync; the completed handler runs
            // back on the UI thread.
            loadworker = new BackgroundWorker();
            loadworker.DoWork += new DoWorkEventHandler(Loadgenerate_DoWork);
            loadworker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Loadgenerate_RunWorkerCompleted);
            loadworker.RunWorkerAsync();
        }
        public string SelectedListBoxItem = string.Empty;
        public int ExchMailboxLimit = 5;
        public List<string> lstSelectedAttchFiles = new List<string>();
        private void SetInitialLoadProcess()
        {
            // The admin-role and attribute controls start disabled, and the progress message, bar
            // and label start hidden.
            chkadminrole.IsEnabled = false;
            attachuser.IsEnabled = false;
            procmsg.Visibility = Visibility.Collapsed;
            pbarloader.Visibility = Visibility.Collapsed;
            lblprocmsg.Visibility = Visibility.Collapsed;

            chkOneDriveFiles.Visibility = Visibility.Collapsed;

            // These selections are static and outlive a window, so they are nulled to keep an
            // earlier dialog's groups or attribute mappings out of this one.
            MailboxPermission.GroupSelectionDialog.SelectedGroupColl = null;
            UserAttributeMain.itemmappingList = null;
            // All refresh flags start false, so no user list is re-fetched until something sets
            // one.
            RefreshAllUsers = false;
            RefreshAdminRoleUsers = false;
            RefreshGroupUsers = false;
            RefreshMobileDeviceUsers = false;
        }

        #endregion

        #region Expander header click event

        private void expanderclick(object sender, MouseButtonEventArgs e)
        {
            // If sender is not a TextBlock, the as-cast gives null, the Parent access throws and
            // the catch ignores it, so the click does nothing. A TextBlock whose parent is not an
            // Expander is handled by the null check instead.
            try
            {
                Expander a = ((sender as TextBlock).Parent as Expander);
                if (a != null)
                {
                    // Each click flips the state: an open expander closes and a closed one opens.
                    if (a.IsExpanded)
                    {
                        a.IsExpanded = false;
                    }
                    else
                    {
                        a.IsExpanded = true;
                    }
                }
            }
            catch (Exception ft)
            {

            }
        }

        #endregion

        #region User List Mouse Hower Event

        private void ListboxItem_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                // The hand cursor is set for the whole application through Mouse.OverrideCursor,
                // so MouseLeave has to clear it.
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
                ListBoxItem item = sender as ListBoxItem;
                // Only items with a Tag show the hover image, and only when the content grid has a
                // second child, which is cast to Image.
                if (item.Tag != null)
                {
                    Grid strTooltip = item.Content as Grid;
                    if (strTooltip.Children.Count > 1)
                    {
                        (strTooltip.Children[1] as Image).Visibility = System.Windows.Visibility.Visible;
                    }
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("UserPickerMain", "lstMailSize_MouseEnter", ex.Message);
            }
        }

        private void ListboxItem_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                // Setting the override to null hands the cursor back to the elements under the
                // mouse.
                Mouse.OverrideCursor = null;
                ListBoxItem item = sender as ListBoxItem;
                if (item.Tag != null)
                {
                    Grid strTooltip = item.Content as Grid;
                    // Hidden rather than Collapsed keeps the image's space in the grid, so the row
                    // does not shift when the mouse leaves.
                    if (strTooltip.Children.Count > 1)
                    {
                        (strTooltip.Children[1] as Image).Visibility = System.Windows.Visibility.Hidden;
                    }
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("UserPickerMain", "lstMailSize_MouseLeave", ex.Message);
            }
        }

        #endregion

        #region ClearSelection

        private void ClearSelection()
        {
            try
            {
                // Deselects each item in turn; an exception stops the loop and is logged, leaving
                // later items as they were.
                foreach (ListBoxItem listBoxItem in lstItemUserCollection)
                {
                    listBoxItem.IsSelected = false;
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ClearSelection", ex.Message);
            }
        }
        #endregion

        #region Generate Report

        private void GenerateReport()
        {
            // Runs on the worker thread. The server settings file sits in a settings subfolder of
            // the folder getLogFOlder returns. The call fills the ref locals and returns the
            // connection object stored in _connectionstring, replacing any earlier one.
            SPOnlineReporter.DatabaseSettings dbSettings = new SPOnlineReporter.DatabaseSettings();
            string strLogFolder = getLogFOlder();
            string strSettingsPath = string.Format(@"{0}\{1}\{2}.XML", strLogFolder, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
            string strServerName = string.Empty;
            string strDatabaseName = string.Empty;
            string strLoginName = string.Empty;
            short databaseType = 0;
            short authenticationType = 0;
            _connectionstring = dbSettings.GetSqlServerSettingsFromXML(strSettingsPath, ref databaseType, ref strServerName, ref strDatabaseName, ref strLoginName, ref authenticationType, MailSuite.Support.Valuestore.TenantName);

            // Reports picks the cache table: 0 Mailbox, 1 MailUsers, 2 Groups, 3 MailContacts, 4
            // PublicFolders, 5 User_Mailbox. Any other value leaves cacheTableName and the table
            // unchanged.
            if (Reports == 0)
            {
                CreateTableMailbox();
            }
            else if (Reports == 1)
            {
                CreateTableMailUser();
            }
            else if (Reports == 2)
            {
                CreateTableGroups();
            }
            else if (Reports == 3)
            {
                CreateTableMailContact();
            }
            else if (Reports == 4)
            {
                CreateTablePublicFolders();
            }
            else if (Reports == 5)
            {
                CreateTableMailboxUser();
            }
        }

        private void EnumerateRecipients()
        {
            try
            {
                // Settings are read only when no connection is held yet, so a connection set
                // earlier by GenerateReport is reused.
                if (_connectionstring == null)
                {
                    SPOnlineReporter.DatabaseSettings dbSettings = new SPOnlineReporter.DatabaseSettings();
                    string strLogFolder = getLogFOlder();
                    string strSettingsPath = string.Format(@"{0}\{1}\{2}.XML", strLogFolder, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                    string strServerName = string.Empty;
                    string strDatabaseName = string.Empty;
                    string strLoginName = string.Empty;
                    short databaseType = 0;
                    short authenticationType = 0;
                    _connectionstring = dbSettings.GetSqlServerSettingsFromXML(strSettingsPath, ref databaseType, ref strServerName, ref strDatabaseName, ref strLoginName, ref authenticationType, MailSuite.Support.Valuestore.TenantName);
                }
                // The table is ensured and its session values refreshed before reading, so the
                // read goes to a table that has just been created if it was missing.
                CreateACCMailboxDT(cacheTableName);
                // The branch follows the connection's ToString text. SQL Server tables are
                // qualified with the dbo schema, while OLE DB and SQLite use the bare bracketed
                // name. The last branch treats anything else as SQLite, and DT is replaced by the
                // records read.
                if (_connectionstring.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection connect = (SqlConnection)_connectionstring;
                    DT = GetRecordsFromSQL(string.Format("[dbo].[{0}]", cacheTableName), connect, "");
                }
                else if (_connectionstring.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection connect = (OleDbConnection)_connectionstring;
                    DT = GetRecordsFromMDB(string.Format("[{0}]", cacheTableName), connect, "");
                }
                else
                {
                    SQLiteConnection connect = (SQLiteConnection)_connectionstring;
                    DT = GetRecordsFromSQLite(string.Format("[{0}]", cacheTableName), connect, "");
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateRecipients", ex.Message);
            }
        }

        public static string getLogFOlder()
        {
            string strFolderDir = string.Empty;
            try
            {
                // The config folder is fixed under the machine-wide application data folder and is
                // created if absent, so the settings.xml check has a directory to look in.
                string strConfigDir = string.Format(@"{0}\{1}\{2}\{3}\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (Directory.Exists(strConfigDir) == false)
                {
                    Directory.CreateDirectory(strConfigDir);
                }
                string strsettingpath = string.Format(@"{0}\settings.xml", strConfigDir);
                // Without settings.xml the data folder defaults to a fixed folder under the public
                // documents folder.
                if (File.Exists(strsettingpath) == false)
                {

                    strFolderDir = string.Format(@"{0}\{1}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite");
                }
                else
                {
                    XDocument doc = XDocument.Load(strsettingpath);
                    // Each AppdataFolder element's Location overwrites the last one, so the final
                    // one wins, and an element without Location is logged and skipped. If the file
                    // has no such element, the folder stays empty: CreateDirectory then throws,
                    // the outer catch logs it and an empty string is returned.
                    foreach (var gr in doc.Descendants("AppdataFolder"))
                    {
                        try
                        {
                            strFolderDir = gr.Element("Location").Value;
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EvalSiteRead", ex.Message);
                        }
                    }
                }
                // The chosen folder is created if missing, so callers can build paths under it
                // straight away.
                if (Directory.Exists(strFolderDir) == false)
                {
                    Directory.CreateDirectory(strFolderDir);
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getlogfolder()", ex.Message);
            }
            return strFolderDir;
        }

        /// <summary>
        /// Each CreateTable helper sets cacheTableName before creating the table, so a later
        /// EnumerateRecipients reads from the same table.
        /// </summary>
        private void CreateTableMailUser()
        {
            cacheTableName = "Cache_MailUsers";
            CreateACCMailboxDT("Cache_MailUsers");
        }

        private void CreateTableMailContact()
        {
            cacheTableName = "Cache_MailContacts";
            CreateACCMailboxDT("Cache_MailContacts");
        }

        private void CreateTablePublicFolders()
        {
            cacheTableName = "Cache_PublicFolders";
            CreateACCMailboxDT("Cache_PublicFolders");
        }

        private void CreateTableGroups()
        {
            cacheTableName = "Cache_Groups";
            CreateACCMailboxDT("Cache_Groups");
        }

        private void CreateTableGroupUsers()
        {
            cacheTableName = "Cache_GroupUsers";
            CreateACCMailboxDT("Cache_GroupUsers");
        }

        private void CreateTableMailbox()
        {
            cacheTableName = "Cache_Mailbox";
            CreateACCMailboxDT("Cache_Mailbox");
        }
        private void CreateTableMailboxUser()
        {
            cacheTableName = "Cache_User_Mailbox";
            CreateACCMailboxDT("Cache_User_Mailbox");
        }

        private void CreateACCMailboxDT(string tablename)
        {
            try
            {
                // Runs on the worker thread. The connection type is recognised from its
                // lower-cased ToString text, with OLE DB tested first here.
                if (_connectionstring.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection connect = (OleDbConnection)_connectionstring;
                    // Open throws if the connection is already open, as when EnumerateRecipients
                    // calls this after GenerateReport with the same connection. That failure is
                    // ignored and the open connection is used.
                    try
                    {
                        connect.Open();
                    }
                    catch { }
                    // The fourth restriction limits the schema rows to plain tables, and column 2
                    // of each row is the table name; the Contains check against tablename is
                    // case-sensitive.
                    string[] restrictions = { null, null, null, "TABLE" };
                    List<string> tables = new List<string>();
                    foreach (DataRow row in (connect.GetSchema("Tables", restrictions)).Rows)
                    {
                        try
                        {
                            tables.Add(row.ItemArray[2].ToString());
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "TableCreate", ex.Message);
                        }
                    }
                    if (!tables.Contains(tablename))
                    {
                        // All three backends create the same ten columns; OLE DB SQL has no IF NOT
                        // EXISTS, hence the schema lookup above.
                        using (OleDbCommand cmd = new OleDbCommand(string.Format("CREATE TABLE [{0}] ([Display Name] LONGTEXT, [E-mail Address] LONGTEXT, [Distinguished Name] LONGTEXT, [Alias] LONGTEXT, [Identity] LONGTEXT, [ObjectType] LONGTEXT, [Recipient Type] LONGTEXT, [Session Index] integer,[Current Date] datetime, [Context Login] LONGTEXT)", tablename), connect))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                    //Getting session value
                    using (OleDbCommand sessioncmd = new OleDbCommand(string.Format("SELECT Max([Session Index]) FROM [{0}]", tablename), connect))
                    {
                        try
                        {
                            // On an empty table MAX returns DBNull, the cast throws and icount
                            // keeps its earlier value; the error is logged.
                            icount = (int)sessioncmd.ExecuteScalar();
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "TableCreate", ex.Message);
                        }
                    }
                    //Getting last update date
                    using (OleDbCommand sessiondtcmd = new OleDbCommand(string.Format("SELECT Max([Current Date]) FROM [{0}]", tablename), connect))
                    {
                        try
                        {
                            // Same rule for the date: with no rows, SC_con keeps its earlier value
                            // and the failed cast is logged.
                            SC_con = (DateTime)sessiondtcmd.ExecuteScalar();
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "TableCreate", ex.Message);
                        }
                    }
                }
                else if (_connectionstring.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection connect = (SqlConnection)_connectionstring;
                    try
                    {
                        connect.Open();
                    }
                    catch { }
                    string query = string.Empty;
                    // SQL Server looks the name up in sysobjects through the @name parameter and
                    // creates the table only when no object has that name.
                    using (SqlCommand cmd = new SqlCommand(string.Format("If not exists (select name from sysobjects where name = @name) CREATE " +
                       "TABLE {0}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max),[Distinguished Name] nvarchar(max),[Alias] nvarchar(max)," +
                       " [Identity] nvarchar(max), [ObjectType] nvarchar(max), [Recipient Type] nvarchar(max), [Session Index] int, [Current Date] datetime, " +
                       "[Context Login] nvarchar(max))", tablename), connect))
                    {
                        cmd.Parameters.AddWithValue("@name", tablename);
                        cmd.ExecuteNonQuery();
                    }
                    //Getting session value
                    using (SqlCommand sessioncmd = new SqlCommand(string.Format("SELECT Max([Session Index]) FROM [dbo].[{0}]", tablename), connect))
                    {
                        try
                        {
                            // In this branch a failed cast on an empty table is ignored without
                            // logging, leaving icount, and below SC_con, as they were.
                            icount = (int)sessioncmd.ExecuteScalar();
                        }
                        catch { }
                    }
                    //Getting last update date
                    using (SqlCommand sessiondtcmd = new SqlCommand(string.Format("SELECT Max([Current Date]) FROM [dbo].[{0}]", tablename), connect))
                    {
                        try
                        {
                            SC_con = (DateTime)sessiondtcmd.ExecuteScalar();
                        }
                        catch { }
                    }
                }
                else
                {
                    SQLiteConnection connect = (SQLiteConnection)_connectionstring;
                    try
                    {
                        connect.Open();
                    }
                    catch { }
                    string query = string.Empty;
                    // SQLite's CREATE TABLE IF NOT EXISTS needs no separate existence check; both
                    // format arguments are the table name and the text uses the second.
                    using (SQLiteCommand cmd = new SQLiteCommand(string.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar,[Alias] nvarchar," +
                       " [Identity] nvarchar, [ObjectType] nvarchar, [Recipient Type] nvarchar, [Session Index] int, [Current Date] datetime, " +
                       "[Context Login] nvarchar)", tablename, tablename), connect))
                    {
                        cmd.ExecuteNonQuery();
                    }
                    //Getting session value
                    using (SQLiteCommand sessioncmd = new SQLiteCommand(string.Format("SELECT Max([Session Index]) FROM [{0}]", tablename), connect))
                    {
                        try
                        {
                            // SQLite scalars go through ToString and Parse instead of a direct
                            // cast. On an empty table MAX gives DBNull, which does not parse, so
                            // the fields stay unchanged.
                            icount = int.Parse(sessioncmd.ExecuteScalar().ToString());
                        }
                        catch { }
                    }
                    //Getting last update date
                    using (SQLiteCommand sessiondtcmd = new SQLiteCommand(string.Format("SELECT Max([Current Date]) FROM [{0}]", tablename), connect))
                    {
                        try
                        {
                            SC_con = DateTime.Parse(sessiondtcmd.ExecuteScalar().ToString());
                        }
                        catch { }
                    }

                }
                // The label belongs to the UI thread while this method runs on the worker, so the
                // update goes through Dispatcher.Invoke, which waits until it has run.
                Dispatcher.Invoke(new Action(delegate()
                {
                    lblLastUpdatedTime.Content = SC_con.ToString();
                }));
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "TableCreate", ex.Message);
            }
        }
        #endregion

        private void lstMailbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void Loadgenerate_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // An exception escaping GenerateReport is logged here, so the completed handler
                // still runs afterwards with no error in its arguments.
                GenerateReport();
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("recipientpickerdialog", "LoadGenerateData", ex.Message);
            }
        }

        private void Loadgenerate_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            
        }

        private void Loadgenerate_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread once the worker ends, whether or not the load succeeded.
            // Earlier recipients are restored only when a selection collection exists and has
            // entries, and the user picker check runs every time.
            if (UserSelectionColl != null && UserSelectionColl.Count > 0)
            {
                LoadExistingRecipients();
            }
            userpickerchk();
        }
    }
}

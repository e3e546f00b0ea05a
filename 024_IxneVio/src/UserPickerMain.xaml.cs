/*
 * Backs a WPF window that lets the user pick recipients from a cache table held in SQL Server, an
 * Access file over OLE DB or SQLite. LoadExistingData reads the connection from a settings XML in
 * the folder getLogFOlder resolves, then maps the Reports code to a table name and calls
 * TableCreate. TableCreate makes sure that table exists with a column layout chosen by Reports and
 * the name, and stores the table's highest session index and latest collection date in shared
 * fields that the labels show. EnumerateRecipients then loads the table's rows into recordsTable,
 * and CheckEval fills Valuestore with licence state and limits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Resources;
using System.Windows.Input;
using Pelvera.Office.Application;
using System.Xml.Serialization;
using System.Xml.Linq;
using System.IO;
using SPOnlineReporter;
using ZalvaVik;
using System.Data.Common;
using System.Management;
using System.Security.AccessControl;
using Pelvera;
using Pelvera.Office.Application.UI;
using System.Text.RegularExpressions;
using static Pelvera.Office.Application.Logging.ErrorLog;
using MailSuite.Support;
using System.Data.SQLite;
using static IxneVio.UserAttributeMain;
using UserGroupMain = MailboxPermission.GroupSelectionDialog;

namespace IxneVio
{
    /// <summary>
    /// Interaction logic for UserPickerMain.xaml
    /// </summary>
    public partial class UserPickerMain : Window
    {

        /// <summary>
        /// Module tag passed to the error log by most handlers here; the mouse handlers pass their
        /// own literal names instead.
        /// </summary>
        public static string ModuleName = "UserPickerMain";
        /// <summary>
        /// Cache table chosen by the Check* methods and read back by EnumerateRecipients, so
        /// LoadExistingData (or a Check* call) has to run first; while it is still empty, the table
        /// statements fail and are only logged.
        /// </summary>
        string tableName = string.Empty;
        bool SecurityImpactfromUI;
        /// <summary>
        /// Items that ClearSelection deselects; filling the list happens outside the code shown
        /// here.
        /// </summary>
        List<ListBoxItem> lstItemUserCollection = new List<ListBoxItem>();

        private string totalCount = string.Empty;

        /// <summary>
        /// Rows of the current cache table, replaced as a whole on each successful
        /// EnumerateRecipients call and kept unchanged when that call fails.
        /// </summary>
        private DataTable recordsTable = new DataTable();

        ListViewItem lstitem = null;
        /// <summary>
        /// Chooses the cache table in LoadExistingData: 0 mailbox, 1 mail users, 2 groups, 3
        /// contacts, 4 public folders, 5 user mailbox; any other value leaves tableName as it was.
        /// With 5, TableCreate also switches to the per-table column layouts. It is public so the
        /// caller can set it before the window loads data.
        /// </summary>
        public short Reports;
        /// <summary>
        /// Holds a SqlConnection, OleDbConnection or SQLiteConnection as returned from the settings
        /// file; the code tells them apart by the lower-cased ToString text containing the class
        /// name, e.g. "sqlconnection". "sqliteconnection" doesn't contain "sqlconnection", so
        /// SQLite falls through to the last branch.
        /// </summary>
        object Connection;
        /// <summary>
        /// Highest [Session Index] in the current table, set by TableCreate; it keeps its earlier
        /// value when the table is empty or the query fails.
        /// </summary>
        int sessionIndex;
        /// <summary>
        /// Declared as object so it can hold either a boxed DateTime from the start or the value
        /// read by TableCreate; it starts at the window's creation time and is shown in
        /// lblDataCollectionTime.
        /// </summary>
        object dateCollectionTime = DateTime.Now;
        bool outlookUsers = false;
        public bool featurename = false;


        public string UserName = string.Empty;
        public string Password = string.Empty;

        private MailSuite.Support.FetchLicense fetchLic = new MailSuite.Support.FetchLicense();

        BackgroundWorker backGroundworker = new BackgroundWorker();
        BackgroundWorker backGroundworkerGroup = new BackgroundWorker();
        BackgroundWorker backGroundworkerRefresh = new BackgroundWorker();
        BackgroundWorker backGroundworkerAdmin = new BackgroundWorker();
        BackgroundWorker backGroundworkerMobile = new BackgroundWorker();
        BackgroundWorker backGroundworkerAttributes = new BackgroundWorker();

        public System.Collections.Generic.Dictionary<string, string[]> UserCollection = new Dictionary<string, string[]>();
        public System.Collections.Generic.Dictionary<string, string[]> GroupCollection;
        public List<ListviewCol> Listviewcollection = new List<ListviewCol>();
        List<UsersInformation> userInfoColl = new List<UsersInformation>();
        List<SearchAttributeMapping> selectedAttributes = new List<SearchAttributeMapping>();

        UserAttributeMain Attributesselect = new UserAttributeMain();
        public Dictionary<string, string[]> GroupsCollection = new Dictionary<string, string[]>();

        public Dictionary<string, string[]> Recipientcollection;

        /// <summary>
        /// new bool() is false, like the other flags declared the same way below.
        /// </summary>
        public bool UserPickerSelection = new bool();

        public bool ANDCondition = new bool();
        public bool ORCondition = new bool();
        /// <summary>
        /// The four Refresh flags are reset to false by InvalidateControls each time the window
        /// loads.
        /// </summary>
        public bool RefreshAllUsers = new bool();
        public bool RefreshAdminRoleUsers = new bool();
        public bool RefreshGroupUsers = new bool();
        public bool RefreshMobileDeviceUsers = new bool();

        Dictionary<string, string> roleswithusers = new Dictionary<string, string>();

        ProcessStatusUpdater objStatusUpdater = new ProcessStatusUpdater(true);

        public bool Chkincludeonedrivefiles = false;
        public bool IncludeOneDriveFiles = false;
        /// <summary>
        /// ODFiles and UseUsers are read once in Window_Loaded to decide which option box is shown,
        /// so the caller has to set them before the window is displayed.
        /// </summary>
        public bool ODFiles = false;
        public bool UseUsers = false;
        public bool blnExternal = false;
        public bool MailboxReport = false;

        public string SelectedListBoxItem = string.Empty;

        DataTable dbTableLicense = new DataTable();

        NormeBex.Sample userAttribute = null;
        System.Management.Automation.Runspaces.Runspace runspaces = null;

        #region UI Initialization...

        //Constructor
        public UserPickerMain(bool SecurityImpact)
        {
            // Builds the XAML control tree; every handler here reaches controls such as
            // lvwSelectedUsers, so this has to run before the window is used.
            InitializeComponent();
            SecurityImpactfromUI = SecurityImpact;

        }

        System.Data.SqlClient.SqlConnection connection = null;
        System.Data.OleDb.OleDbConnection oledbconn = null;
        System.Data.SQLite.SQLiteConnection sqliteConn = null;

        /// <summary>
        /// Window Load and Initialize Controls...
        /// </summary>     

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // InvalidateControls hides all three option boxes and disables the buttons first, so
            // the checks below only reveal what the flags ask for.
            InvalidateControls();


            // If both ODFiles and UseUsers are set, the second block wins: chkUseUsers is shown
            // and the OneDrive box hidden. ChkExternalUsersOnly stays hidden on every path here,
            // because neither block shows it.
            if (ODFiles)
            {
                chkUseUsers.Visibility = Visibility.Hidden;
                ChkincludeODfiles.Visibility = Visibility.Visible;
            }
            if (UseUsers)
            {
                chkUseUsers.Visibility = Visibility.Visible;
                ChkincludeODfiles.Visibility = Visibility.Hidden;
                ChkExternalUsersOnly.Visibility = Visibility.Hidden;
            }

            // Counts whatever lvwSelectedUsers holds at load time, e.g. "0 user(s) found." when
            // nothing has been added yet.
            lblstatus.Content = string.Format("{0} user(s) found.", lvwSelectedUsers.Items.Count);
        }

        /// <summary>
        /// Returns the window to its start state: action buttons disabled, status label shown,
        /// progress widgets and option boxes hidden, and the refresh flags cleared.
        /// </summary>
        private void InvalidateControls()
        {
            btnOk.IsEnabled = false;
            ChkSelectAll.IsEnabled = false;
            btnSearchUser.IsEnabled = false;
            lblstatus.Visibility = Visibility.Visible;
            lblProgress.Visibility = Visibility.Hidden;
            Userprogrssbar.Visibility = Visibility.Hidden;
            lblLoadingText.Visibility = Visibility.Hidden;
            chkUseUsers.Visibility = Visibility.Hidden;
            ChkincludeODfiles.Visibility = Visibility.Hidden;
            ChkExternalUsersOnly.Visibility = Visibility.Hidden;          

            // These selections are static fields shared with the group and attribute dialogs, so
            // they outlive any one window; clearing them stops picks from an earlier window from
            // carrying over.
            UserGroupMain.SelectedGroupColl = null;
            UserAttributeMain.itemmappingList = null;     
            RefreshAllUsers = false;
            RefreshAdminRoleUsers = false;
            RefreshGroupUsers = false;
            RefreshMobileDeviceUsers = false;       

        }

        /// <summary>
        /// Clicking a header text toggles the Expander that is its direct parent. A sender that
        /// isn't a TextBlock gives a null reference, and the empty catch turns that into nothing
        /// happening.
        /// </summary>
        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                TextBlock txtblock = sender as TextBlock;
                System.Windows.Controls.Expander expand = txtblock.Parent as System.Windows.Controls.Expander;
                if (expand != null)
                {
                    if (expand.IsExpanded)
                    {
                        expand.IsExpanded = false;
                    }
                    else
                    {
                        expand.IsExpanded = true;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// On hover, shows a hand cursor and, for tagged items whose content is a Grid with at
        /// least two children, reveals the second child as an Image; errors are logged under the
        /// name lstMailSize_MouseEnter, so search the log by that name.
        /// </summary>
        private void ListBoxItem_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                // OverrideCursor applies to the whole application, which is why MouseLeave sets it
                // back to null.
                Mouse.OverrideCursor = Cursors.Hand;
                System.Windows.Controls.ListBoxItem listboxItem = sender as System.Windows.Controls.ListBoxItem;
                if (listboxItem.Tag != null)
                {
                    // Content that isn't a Grid gives null here, and the Children access throws
                    // into the logged catch.
                    Grid stackPane = listboxItem.Content as Grid;
                    if (stackPane.Children.Count > 1)
                    {
                        (stackPane.Children[1] as System.Windows.Controls.Image).Visibility = Visibility.Visible;
                    }
                }
            }

            catch (Exception ex)
            {

                ActiveErrorLogWriter.WriteToLog("UserPickerMain", "lstMailSize_MouseEnter", ex.Message);

            }
        }

        /// <summary>
        /// Mirror of MouseEnter: restores the normal cursor and hides the second child again;
        /// errors are logged as lstMailSize_MouseLeave.
        /// </summary>
        private void ListBoxItem_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = null;
                System.Windows.Controls.ListBoxItem listboxItem = sender as System.Windows.Controls.ListBoxItem;
                if (listboxItem.Tag != null)
                {
                    Grid stackPane = listboxItem.Content as Grid;
                    if (stackPane.Children.Count > 1)
                    {
                        (stackPane.Children[1] as System.Windows.Controls.Image).Visibility = Visibility.Hidden;
                    }
                }
            }


            catch (Exception ex)
            {

                ActiveErrorLogWriter.WriteToLog("UserPickerMain", "lstMailSize_MouseLeave", ex.Message);

            }
        }

        /// <summary>
        /// Deselects each item tracked in lstItemUserCollection; items shown in the window but not
        /// added to that list stay selected.
        /// </summary>
        private void ClearSelection()
        {

            try
            {
                foreach (ListBoxItem lstItem in lstItemUserCollection)
                {
                    lstItem.IsSelected = false;
                }
            }
            catch (Exception ex)
            {

                ActiveErrorLogWriter.WriteToLog(ModuleName, "ClearSelection", ex.Message);


            }
        }

        /// <summary>
        /// Rebuilds Connection from the settings file on every call and then picks the cache table
        /// for Reports, creating the table if it is absent.
        /// </summary>
        private void LoadExistingData()
        {
            SPOnlineReporter.DatabaseSettings settings = new DatabaseSettings();
            string Configbase = getLogFOlder();
            // The settings file sits in a fixed subfolder of the data folder that getLogFOlder
            // returns, as ServerSettings.XML; if that folder comes back empty, the path begins
            // with a backslash and is resolved from the current drive root.
            string DBFile = string.Format(@"{0}\{1}\{2}.XML", Configbase, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
            string Certificatepath = string.Empty;
            string SQLDataBase = string.Empty;
            string URL = string.Empty;
            short connType = 0;
            short encrpt = 0;
            // The ref arguments receive connection type, database, certificate path, URL and
            // encryption flag, but only the returned connection object is kept; the tenant comes
            // from Valuestore.TenantName.
            Connection = settings.GetSqlServerSettingsFromXML(DBFile, ref connType, ref SQLDataBase, ref Certificatepath, ref URL, ref encrpt, Valuestore.TenantName);

            // Each branch sets tableName and runs TableCreate for that name; e.g. Reports 3
            // selects Cache_MailContacts.
            if (Reports == 0)
            {
                CheckMailbox();
            }
            else if (Reports == 1)
            {
                CheckMailUsers();
            }
            else if (Reports == 2)
            {
                CheckGroups();
            }
            else if (Reports == 3)
            {
                CheckMailContacts();
            }
            else if (Reports == 4)
            {
                CheckPublicFolders();
            }
            else if (Reports == 5)
            {
                CheckUsersMailbox();
            }
        }

        /// <summary>
        /// Loads the current cache table into recordsTable, building Connection the same way as
        /// LoadExistingData when it hasn't been built yet.
        /// </summary>
        private void EnumerateRecipients()
        {

            try
            {
                if (Connection == null)
                {
                    SPOnlineReporter.DatabaseSettings settings = new DatabaseSettings();
                    string Configbase = getLogFOlder();
                    string DBFile = string.Format(@"{0}\{1}\{2}.XML", Configbase, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                    string Certificatepath = string.Empty;
                    string SQLDataBase = string.Empty;
                    string URL = string.Empty;
                    short connType = 0;
                    short encrpt = 0;
                    Connection = settings.GetSqlServerSettingsFromXML(DBFile, ref connType, ref SQLDataBase, ref Certificatepath, ref URL, ref encrpt, Valuestore.TenantName);
                }

                // Running TableCreate first makes sure the table exists and refreshes sessionIndex
                // and the collection date before the rows are read.
                TableCreate(tableName);
                // SQL Server names are schema-qualified with [dbo]; Access and SQLite get the
                // bracketed name only.
                if (Connection.ToString().ToLower().Contains("sqlconnection"))
                {
                    System.Data.SqlClient.SqlConnection conn = (System.Data.SqlClient.SqlConnection)Connection;
                    recordsTable = getRecordsFromSql((string.Format(@"[dbo].[{0}]", tableName)), conn, "");
                }
                else if (Connection.ToString().ToLower().Contains("oledbconnection"))
                {
                    System.Data.OleDb.OleDbConnection conn = (System.Data.OleDb.OleDbConnection)Connection;
                    recordsTable = getRecordsFromMdb((string.Format(@"[{0}]", tableName)), conn, "");
                }
                else
                {
                    // Any connection not matched above is taken to be SQLite; another type makes
                    // this cast throw, which is logged and leaves recordsTable as it was.
                    System.Data.SQLite.SQLiteConnection conn = (System.Data.SQLite.SQLiteConnection)Connection;
                    recordsTable = getRecordsFromSqlite((string.Format(@"[{0}]", tableName)), conn, "");
                }
            }
            catch (Exception ex)
            {

                ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateRecipients", ex.Message);


            }

        }

        /// <summary>
        /// Resolves the data folder: the config folder under common application data is created if
        /// needed; without a settings.xml there, a folder under common documents is used, otherwise
        /// the Location of the AppdataFolder entries. The chosen folder is created if missing.
        /// </summary>
        public static string getLogFOlder()
        {
            string ConfigSource = string.Empty;

            try
            {
                string ConfigPath = string.Format(@"{0}\{1}\{2}\{3}\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!Directory.Exists(ConfigPath))
                {
                    Directory.CreateDirectory(ConfigPath);
                }

                string Configbase = string.Concat(ConfigPath, @"\settings.xml");
                if (!File.Exists(Configbase))
                {
                    ConfigSource = string.Concat(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments), @"\", "Pelvera Office 365 Management Suite");
                }
                else
                {
                    // Each AppdataFolder element overwrites ConfigSource, so the last one wins;
                    // one with no Location child throws on .Value, is logged as EvalSiteRead and
                    // keeps the earlier value.
                    foreach (XElement Mailbase in XDocument.Load(Configbase).Descendants("AppdataFolder"))
                    {
                        try
                        {
                            ConfigSource = Mailbase.Element("Location").Value;
                        }
                        catch (Exception ex)
                        {

                            ActiveErrorLogWriter.WriteToLog(ModuleName, "EvalSiteRead", ex.Message);

                        }
                    }
                }
                // If settings.xml exists but has no AppdataFolder entry, ConfigSource is still
                // empty, CreateDirectory throws on the empty path, the outer catch logs it and the
                // method returns the empty string.
                if (!Directory.Exists(ConfigSource))
                {
                    Directory.CreateDirectory(ConfigSource);
                }

            }
            catch (Exception ex)
            {

                ActiveErrorLogWriter.WriteToLog(ModuleName, "getlogfolder()", ex.Message);
            }
            return ConfigSource;
        }




        /// <summary>
        /// Each Check* method stores the table name in the field, for EnumerateRecipients, and
        /// passes the same literal to TableCreate.
        /// </summary>
        private void CheckMailUsers()
        {
            tableName = "Cache_MailUsers";            
            TableCreate("Cache_MailUsers");
        }

        private void CheckMailContacts()
        {
            tableName = "Cache_MailContacts";
            TableCreate("Cache_MailContacts");
        }

        private void CheckPublicFolders()
        {
            tableName = "Cache_PublicFolders";
            TableCreate("Cache_PublicFolders");
        }

        private void CheckGroups()
        {
            tableName = "Cache_Groups";
            TableCreate("Cache_Groups");
        }


        private void CheckUsersinGroups()
        {
            tableName = "Cache_GroupUsers";
            TableCreate("Cache_GroupUsers");
        }


        private void CheckMailbox()
        {
            tableName = "Cache_Mailbox";
            TableCreate("Cache_Mailbox");
        }


        private void CheckUsersMailbox()
        {
            tableName = "Cache_User_Mailbox";
            TableCreate("Cache_User_Mailbox");
        }

        #endregion

        /// <summary>
        /// 
        /// </summary>
        /// <param name="tableName"></param>
        private void TableCreate(string tableName)
        {
            // Makes sure the named table exists in whichever store Connection holds, then reads
            // MAX([Session Index]) into sessionIndex and MAX([Current Date]) into
            // dateCollectionTime and shows that date. The parameter hides the tableName field, so
            // every name in this method is the argument. A null Connection throws at ToString and
            // only the outer log entry results.
            try
            {
                if (Connection.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection AccessConn = (OleDbConnection)Connection;
                    try
                    {
                        // Opening an already open connection throws InvalidOperationException;
                        // ignoring it lets the same connection be reused across calls.
                        AccessConn.Open();
                    }
                    catch { }
                    // The fourth restriction keeps the schema query to user tables (type TABLE),
                    // and column 2 of each row is the table name that the existence check compares
                    // against.
                    string[] restrictions = { null, null, null, "TABLE" };
                    List<string> strColl = new List<string>();
                    foreach (DataRow dr in AccessConn.GetSchema("Tables", restrictions).Rows)
                    {
                        try
                        {
                            strColl.Add(dr.ItemArray[2].ToString());
                        }
                        catch (Exception ex)
                        {

                            ActiveErrorLogWriter.WriteToLog(ModuleName, "TableCreate", ex.Message);


                        }
                    }
                    // With Reports 5 the layout follows the name: role members get role columns,
                    // the three group tables add created and modified dates, mobile devices drop
                    // Recipient Type, Cache_User_Mailbox gets the basic set and any other name the
                    // full user layout. Every other Reports value uses the basic ten-column
                    // layout.
                    if (Reports == 5)
                    {
                        if (!strColl.Contains(tableName))
                        {
                            if (tableName == "Cache_Admin1_RoleMembers")
                            {
                                using (OleDbCommand cmd = new OleDbCommand(string.Format("CREATE TABLE [{0}] ([Display Name] LONGTEXT, [E-mail Address] LONGTEXT, [Distinguished Name] LONGTEXT, [Role Name] LONGTEXT, [Role Member Type] LONGTEXT, [Session Index] integer, [Current Date] datetime)", tableName), AccessConn))
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }
                            else if (tableName == "Cache_Groups" || tableName == "Cache_AllGroups" || tableName == "Cache_GroupUsers")
                            {
                                using (OleDbCommand cmd = new OleDbCommand(string.Format("CREATE TABLE [{0}] ([Display Name] LONGTEXT, [E-mail Address] LONGTEXT, [Distinguished Name] LONGTEXT, [Alias] LONGTEXT, [Identity] LONGTEXT, [ObjectType] LONGTEXT, [Recipient Type] LONGTEXT, [Created Date] datetime, [Modified Date] datetime, [Session Index] integer,[Current Date] datetime, [Context Login] LONGTEXT)", tableName), AccessConn))
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }
                            else if (tableName == "Cache_MobileDevices")
                            {
                                using (OleDbCommand cmd = new OleDbCommand(string.Format("CREATE TABLE [{0}] ([Display Name] LONGTEXT, [E-mail Address] LONGTEXT, [Distinguished Name] LONGTEXT, [Alias] LONGTEXT, [Identity] LONGTEXT, [ObjectType] LONGTEXT, [Session Index] integer,[Current Date] datetime, [Context Login] LONGTEXT)", tableName), AccessConn))
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }
                            else if (tableName == "Cache_User_Mailbox")
                            {
                                using (OleDbCommand cmd = new OleDbCommand(string.Format("CREATE TABLE [{0}] ([Display Name] LONGTEXT, [E-mail Address] LONGTEXT, [Distinguished Name] LONGTEXT, [Alias] LONGTEXT, [Identity] LONGTEXT, [ObjectType] LONGTEXT, [Recipient Type] LONGTEXT, [Session Index] integer,[Current Date] datetime, [Context Login] LONGTEXT)", tableName), AccessConn))
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }
                            else
                            {
                                using (OleDbCommand cmd = new OleDbCommand(string.Format("CREATE TABLE [{0}] ([Display Name] LONGTEXT, [E-mail Address] LONGTEXT, [Distinguished Name] LONGTEXT, [Alias] LONGTEXT, [Identity] LONGTEXT, [ObjectType] LONGTEXT, [Recipient Type] LONGTEXT, [First Name] LONGTEXT, [Last Name] LONGTEXT, [Department] LONGTEXT, [Title] LONGTEXT, [Is Licensed] LONGTEXT, [Licenses] LONGTEXT, [Service Name] LONGTEXT, [Service Type] LONGTEXT, [Service Status] LONGTEXT, [City] LONGTEXT, [State] LONGTEXT, [Country] LONGTEXT, [Usage Location] LONGTEXT, [Created Date] datetime, [Last Password Change] datetime, [Last Logon] datetime, [Session Index] integer, [Current Date] datetime, [Context Login] LONGTEXT)", tableName), AccessConn))
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }
                        }

                    }
                    else
                    {
                        if (!strColl.Contains(tableName))
                        {
                            using (OleDbCommand cmd = new OleDbCommand(string.Format("CREATE TABLE [{0}] ([Display Name] LONGTEXT, [E-mail Address] LONGTEXT, [Distinguished Name] LONGTEXT, [Alias] LONGTEXT, [Identity] LONGTEXT, [ObjectType] LONGTEXT, [Recipient Type] LONGTEXT, [Session Index] integer,[Current Date] datetime, [Context Login] LONGTEXT)", tableName), AccessConn))
                            {
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }

                    // On an empty table ExecuteScalar returns DBNull and the int cast throws; that
                    // is logged and sessionIndex keeps its previous value. With session indexes 1,
                    // 2 and 3 stored, it becomes 3.
                    using (OleDbCommand cmd = new OleDbCommand(string.Format("SELECT Max([Session Index]) FROM [{0}]", tableName), AccessConn))
                    {
                        try
                        {
                            sessionIndex = (int)cmd.ExecuteScalar();
                        }
                        catch (Exception ex)
                        {

                            ActiveErrorLogWriter.WriteToLog(ModuleName, "TableCreate", ex.Message);


                        }
                    }

                    // Same pattern for the newest collection date; an empty table leaves
                    // dateCollectionTime unchanged.
                    using (OleDbCommand cmd = new OleDbCommand(string.Format("SELECT Max([Current Date]) FROM [{0}]", tableName), AccessConn))
                    {
                        try
                        {
                            dateCollectionTime = (DateTime)cmd.ExecuteScalar();
                        }
                        catch (Exception ex)
                        {

                            ActiveErrorLogWriter.WriteToLog(ModuleName, "TableCreate", ex.Message);


                        }
                    }
                }
                else if (Connection.ToString().ToLower().Contains("sqlconnection"))
                {

                    SqlConnection sqlconn = (SqlConnection)Connection;
                    
                    try
                    {
                        sqlconn.Open();
                    }
                    catch { }
                    string commandText = string.Empty;

                    // The sysobjects check makes the statement a no-op when a table of that name
                    // already exists; the name fills both the lookup ({0}) and the CREATE ({1}).
                    if (Reports == 5)
                    {
                        if (tableName == "Cache_Admin1_RoleMembers")
                        {
                            commandText = string.Format("If not exists (select name from sysobjects where name = '{0}') CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max),[Distinguished Name] nvarchar(max), [Role Name] nvarchar(max), [Role Member Type] nvarchar(max), [Session Index] int, [Current Date] datetime)", tableName, tableName);
                        }
                        else if (tableName == "Cache_Groups" || tableName == "Cache_AllGroups" || tableName == "Cache_GroupUsers")
                        {
                            commandText = string.Format("If not exists (select name from sysobjects where name = '{0}') CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max),[Distinguished Name] nvarchar(max),[Alias] nvarchar(max), [Identity] nvarchar(max), [ObjectType] nvarchar(max), [Recipient Type] nvarchar(max), [Created Date] datetime, [Modified Date] datetime, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max))", tableName, tableName);
                        }
                        else if (tableName == "Cache_MobileDevices")
                        {
                            commandText = string.Format("If not exists (select name from sysobjects where name = '{0}') CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max),[Distinguished Name] nvarchar(max),[Alias] nvarchar(max), [Identity] nvarchar(max), [ObjectType] nvarchar(max), [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max))", tableName, tableName);
                        }
                        else if (tableName == "Cache_User_Mailbox")
                        {
                            commandText = string.Format("If not exists (select name from sysobjects where name = '{0}') CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max),[Distinguished Name] nvarchar(max),[Alias] nvarchar(max), [Identity] nvarchar(max), [ObjectType] nvarchar(max), [Recipient Type] nvarchar(max), [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max))", tableName, tableName);
                        }
                        else
                        {
                            commandText = string.Format("If not exists (select name from sysobjects where name = '{0}') CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max),[Distinguished Name] nvarchar(max),[Alias] nvarchar(max), [Identity] nvarchar(max), [ObjectType] nvarchar(max), [Recipient Type] nvarchar(max),  [First Name] nvarchar(max), [Last Name] nvarchar(max), [Department] nvarchar(max), [Title] nvarchar(max), [Is Licensed] nvarchar(max), [Licenses] nvarchar(max), [Service Name] nvarchar(max), [Service Type] nvarchar(max), [Service Status] nvarchar(max), [City] nvarchar(max), [State] nvarchar(max), [Country] nvarchar(max), [Usage Location] nvarchar(max), [Created Date] datetime, [Last Password Change] datetime, [Last Logon] datetime, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max))", tableName, tableName);
                        }
                    }
                    else
                    {
                        commandText = string.Format("If not exists (select name from sysobjects where name = '{0}') CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max),[Distinguished Name] nvarchar(max),[Alias] nvarchar(max), [Identity] nvarchar(max), [ObjectType] nvarchar(max), [Recipient Type] nvarchar(max), [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max))", tableName, tableName);
                    }
                    using (SqlCommand cmd = new SqlCommand(commandText, sqlconn))
                    {
                        // The CREATE runs outside an inner try, so a failure here jumps to the
                        // outer catch and skips both MAX reads and the label update.
                        cmd.ExecuteNonQuery();
                    }
                    // Unlike the Access branch, errors in these two reads are dropped without a
                    // log entry.
                    using (SqlCommand cmd = new SqlCommand(string.Format("SELECT Max([Session Index]) FROM [dbo].[{0}]", tableName), sqlconn))
                    {

                        try
                        {

                            sessionIndex = (int)cmd.ExecuteScalar();
                        }
                        catch { }
                    }

                    using (SqlCommand cmd = new SqlCommand(string.Format("SELECT Max([Current Date]) FROM [dbo].[{0}]", tableName), sqlconn))
                    {
                        try
                        {
                            dateCollectionTime = (DateTime)cmd.ExecuteScalar();
                        }
                        catch { }
                    }
                }

                else
                {

                    SQLiteConnection sqliteconn = (SQLiteConnection)Connection;

                    try
                    {
                        sqliteconn.Open();
                    }
                    catch { }
                    string commandText = string.Empty;

                    // SQLite supports IF NOT EXISTS natively; the format uses only {1}. Column
                    // types such as nvarchar without a length are accepted, since SQLite maps any
                    // type name containing CHAR to text affinity.
                    if (Reports == 5)
                    {
                        if (tableName == "Cache_Admin1_RoleMembers")
                        {
                            commandText = string.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar, [Role Name] nvarchar, [Role Member Type] nvarchar, [Session Index] int, [Current Date] datetime)", tableName, tableName);
                        }
                        else if (tableName == "Cache_Groups" || tableName == "Cache_AllGroups" || tableName == "Cache_GroupUsers")
                        {
                            commandText = string.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar,[Alias] nvarchar, [Identity] nvarchar, [ObjectType] nvarchar, [Recipient Type] nvarchar, [Created Date] datetime, [Modified Date] datetime, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar)", tableName, tableName);
                        }
                        else if (tableName == "Cache_MobileDevices")
                        {
                            commandText = string.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar,[Alias] nvarchar, [Identity] nvarchar, [ObjectType] nvarchar, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar)", tableName, tableName);
                        }
                        else if (tableName == "Cache_User_Mailbox")
                        {
                            commandText = string.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar,[Alias] nvarchar, [Identity] nvarchar, [ObjectType] nvarchar, [Recipient Type] nvarchar, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar)", tableName, tableName);
                        }
                        else
                        {
                            commandText = string.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar,[Alias] nvarchar, [Identity] nvarchar, [ObjectType] nvarchar, [Recipient Type] nvarchar,  [First Name] nvarchar, [Last Name] nvarchar, [Department] nvarchar, [Title] nvarchar, [Is Licensed] nvarchar, [Licenses] nvarchar, [Service Name] nvarchar, [Service Type] nvarchar, [Service Status] nvarchar, [City] nvarchar, [State] nvarchar, [Country] nvarchar, [Usage Location] nvarchar, [Created Date] datetime, [Last Password Change] datetime, [Last Logon] datetime, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar)", tableName, tableName);
                        }
                    }
                    else
                    {
                        commandText = string.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar,[Alias] nvarchar, [Identity] nvarchar, [ObjectType] nvarchar, [Recipient Type] nvarchar, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar)", tableName, tableName);
                    }
                    using (SQLiteCommand cmd = new SQLiteCommand(commandText, sqliteconn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                    using (SQLiteCommand cmd = new SQLiteCommand(string.Format("SELECT Max([Session Index]) FROM [{0}]", tableName), sqliteconn))
                    {

                        try
                        {

                            // SQLite returns integers as 64-bit values, so the result is parsed
                            // from text instead of cast; on an empty table DBNull gives an empty
                            // string, int.Parse throws and the error is dropped.
                            sessionIndex = int.Parse(cmd.ExecuteScalar().ToString());

                        }
                        catch { }
                    }

                    using (SQLiteCommand cmd = new SQLiteCommand(string.Format("SELECT Max([Current Date]) FROM [{0}]", tableName), sqliteconn))
                    {
                        try
                        {
                            // Dates are read back as text and parsed with Convert.ToDateTime under
                            // the current culture.
                            dateCollectionTime = Convert.ToDateTime(cmd.ExecuteScalar().ToString());
                        }
                        catch { }
                    }
                }
                // Dispatcher.Invoke lets the label be set when TableCreate runs off the UI thread;
                // on the UI thread it simply runs the delegate.
                this.Dispatcher.Invoke(() => { lblDataCollectionTime.Content = dateCollectionTime.ToString(); });
            }

            catch (Exception ex)
            {

                ActiveErrorLogWriter.WriteToLog(ModuleName, "TableCreate", ex.Message);


            }
        }
        #region UI Events...

        private void UserSelection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        #region Backgroundworker Events ..

        /// <summary>
        /// Runs GenerateData on a pool thread, so anything it touches in the UI has to go through
        /// the Dispatcher, as TableCreate does.
        /// </summary>
        private void backgroundworker_DoWork(object sender, DoWorkEventArgs e)
        {
            GenerateData();
        }

        private void backgroundworker_ProcessChanged(object sender, ProgressChangedEventArgs e)
        {
          
        }

        /// <summary>
        /// RunWorkerCompleted is raised on the context that started the worker, normally the UI
        /// thread, so the list can be reloaded and the progress hidden directly; it fires whether
        /// DoWork returned or threw.
        /// </summary>
        private void backgroundworker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            LoadExistingRecipients();
            HideProgressEx();
        }

        #endregion        

        /// <summary>
        /// The user attribute collection's progress (GenerateUserAttributeData): loading, then
        /// displaying, then the collection time with or without data.
        /// </summary>
        private void ShowUserAttributeProgress()
        {
            // Indeterminate mode animates without a percentage, since the attribute load reports
            // no progress steps; the bar stays visible until something hides it.
            Userprogrssbar.Visibility = Visibility.Visible;
            Userprogrssbar.IsIndeterminate = true;
            lblLoadingText.Visibility = Visibility.Visible;
            lblLoadingText.Content = "Loading user attributes...";
        }

        private void ShowDisplayingUsers()
        {
            lblLoadingText.Content = "Displaying users...";
        }

        /// <summary>
        /// Shows the collection time TableCreate read from the table, or the window's creation time
        /// if no date could be read.
        /// </summary>
        private void CompleteUserAttributeProgress()
        {
            lblDataCollectionTime.Content = dateCollectionTime.ToString();
        }

        private void CompleteUserAttributeProgressWithoutData()
        {
            lblDataCollectionTime.Content = dateCollectionTime.ToString();
        }

        /// <summary>
        /// External users only: keeps the listed users whose name or address holds the guest
        /// marker "#ext#"; unticked, the full list is read again.
        /// </summary>
        private void ChkExternalUsersOnly_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Null names and addresses count as empty, and ToLower makes the match
                // case-insensitive, so "Guest#EXT#" also matches. ToList materialises the result
                // before ItemsSource is replaced, because the query reads the very items it
                // replaces.
                List<ListviewCol> external = lvwSelectedUsers.Items.Cast<ListviewCol>().Where(user => (user.MBName ?? string.Empty).ToLower().Contains("#ext#") || (user.MBEmailAddress ?? string.Empty).ToLower().Contains("#ext#")).ToList();
                // The filtered users are shown sorted by display name with the default string
                // comparer.
                lvwSelectedUsers.ItemsSource = external.OrderBy(user => user.MBName);
                // The status reflects the filtered count, e.g. 3 of 40 listed users match gives "3
                // user(s) found.".
                lblstatus.Content = string.Format("{0} user(s) found.", lvwSelectedUsers.Items.Count);
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "ChkExternalUsersOnly_Checked", ex.Message);
            }
        }

        private void ChkExternalUsersOnly_Unchecked(object sender, RoutedEventArgs e)
        {
            AllUsers_MouseUp(sender, null);
        }

        /// <summary>
        /// The first element of type childItem named name below obj, depth first, or null.
        /// </summary>
        public childItem FindVisualChild<childItem>(DependencyObject obj, string name) where childItem : DependencyObject
        {
            // Depth-first, pre-order: each child is tested before its own descendants, so the
            // first match in that order is returned; only FrameworkElements carry a Name, so other
            // visuals are passed over. It returns null when nothing matches or obj has no
            // children.
            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(obj, i);
                if (child is childItem && child is FrameworkElement && ((FrameworkElement)child).Name == name)
                    return (childItem)child;
                childItem childOfChild = FindVisualChild<childItem>(child, name);
                if (childOfChild != null)
                    return childOfChild;
            }
            return null;
        }

        /// <summary>
        /// Reads the licence of a module into Valuestore: its type and, for the manager module,
        /// its mailbox, admin role, group, record and user account limits (0 where unreadable).
        /// False when the evaluation has expired or the licence can't be read.
        /// </summary>
        public bool CheckEval(bool blnRegisterProduct = false, string strModuleName = "", string strModuleVersion = "")
        {
            // Points the evaluation object at the application data folder and product details,
            // then stores either the registration result or the evaluation result in
            // Valuestore.gVssEvalType, cast to VSSEvalType.
            try
            {
                ZalvaVik.Vss_LicEvaluation evaluation = new ZalvaVik.Vss_LicEvaluation();
                evaluation.SetAppPath(String.Format(@"{0}\{1}\{2}\{3}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Pelvera", @"Pelvera Office 365 Management Suite", @"6x"));
                evaluation.ProductLongName = "Pelvera Office 365 Management Suite";
                evaluation.ProductShortName = "Office 365 Suite";
                evaluation.ProductVersion = "6.3";
                evaluation.ModuleName = strModuleName;
                evaluation.ModuleVersion = strModuleVersion;
                Valuestore.gVssEvalType = blnRegisterProduct ? (Valuestore.VSSEvalType)evaluation.RegisterProduct() : (Valuestore.VSSEvalType)evaluation.Evaluation("Office 365 Suite", "6.3", 1);
                // Limits are read only for the "Office 365 Manager" module. If any key is missing
                // or isn't a number, all five limits become 0, even those already parsed; e.g.
                // mailboxes "500" parsed but no "admin roles" entry gives 0 mailboxes.
                if (strModuleName == "Office 365 Manager")
                {
                    try
                    {
                        Valuestore.MgrMailboxLimit = int.Parse(evaluation.LicenseLimit["mailboxes"]);
                        Valuestore.MgrAdminRolesLimit = int.Parse(evaluation.LicenseLimit["admin roles"]);
                        Valuestore.MgrGroupLimit = int.Parse(evaluation.LicenseLimit["groups"]);
                        Valuestore.MgrRecordsLimit = int.Parse(evaluation.LicenseLimit["records"]);
                        Valuestore.MgrUserAccountLimit = int.Parse(evaluation.LicenseLimit["user accounts"]);
                    }
                    catch
                    {
                        Valuestore.MgrMailboxLimit = Valuestore.MgrAdminRolesLimit = Valuestore.MgrGroupLimit = Valuestore.MgrRecordsLimit = Valuestore.MgrUserAccountLimit = 0;
                    }
                }
                Valuestore.gblnEvalExpired = evaluation.IsEvalPeriodExpired;
                // True only when the evaluation period hasn't expired and the type isn't
                // TRIAL_EXPIRED. If an exception occurs partway, false is returned, and Valuestore
                // may already hold the new evaluation type while gblnEvalExpired keeps its old
                // value.
                return !Valuestore.gblnEvalExpired && Valuestore.gVssEvalType != Valuestore.VSSEvalType.VSSEVAL_TYPE_TRIAL_EXPIRED;
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckEval", ex.Message);
                return false;
            }
        }

        #endregion
    }

}

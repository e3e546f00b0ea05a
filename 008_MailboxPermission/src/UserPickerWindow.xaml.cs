/*
 * A WPF window for picking users. Apart from small UI handlers for resetting controls, toggling
 * expanders and hover effects, most of the shown code prepares a local cache table and reads it
 * from a database held as SQL Server, OLE DB or SQLite. getConnectionObject loads the connection
 * from a server settings XML file found through getLogFOlder. It then uses Reports to pick a
 * Cached* method, which sets cacheTableName and calls enumarateReportTables. That call creates the
 * table if needed, records its highest session index and latest date, and shows the date in
 * lblLastSync. createDataTable repeats the table check and loads the rows into dsEntries, so
 * Reports and cacheTableName must be set before it runs.
 */
using MailSuite.Support;
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using UserAttributesDialog = IxneVio.UserAttributeMain;
using SearchAttributeMapping = IxneVio.UserAttributeMain.SearchAttributeMapping;
using ListviewCol = IxneVio.ListviewCol;
namespace MailboxPermission
{
    public partial class UserPickerWindow : Window
    {
        /// <summary>
        /// Receives the rows that createDataTable reads from the current cache table; if that read
        /// throws, the previous contents stay in place.
        /// </summary>
        DataTable dsEntries = new DataTable();
        ListViewItem currentItem = null;
        public string UserName = string.Empty;
        public string Password = string.Empty;
        private DataTable dt = new DataTable();
        /// <summary>
        /// Selects the cache table in getConnectionObject: 0 Cache_Mailbox, 1 Cache_MailUsers, 2
        /// Cache_Groups, 3 Cache_MailContacts, 4 Cache_PublicFolders, 5 Cache_User_Mailbox. Any
        /// other value leaves cacheTableName unchanged. A value of 5 also switches
        /// enumarateReportTables to its per-table schemas.
        /// </summary>
        public short Reports;
        /// <summary>
        /// Set by enumarateReportTables to the highest [Session Index] in the table. On an empty
        /// table, MAX returns DBNull, every provider branch's conversion throws, the exception is
        /// swallowed, and the previous value (0 at first) is kept.
        /// </summary>
        int SessionID = 0;
        /// <summary>
        /// Starts as the moment the window object was built and is overwritten with the latest
        /// [Current Date] in the cache table. For an empty table it keeps that start time, which
        /// lblLastSync then displays.
        /// </summary>
        DateTime CurrentDateTime = DateTime.Now;
        FetchLicense fl = new FetchLicense();
        bool IsLicensed = false;
        public Dictionary<string, string[]> UserCollection = new Dictionary<string, string[]>();
        public List<ListviewCol> Listviewcollection = new List<ListviewCol>();
        public Dictionary<string, string[]> Recipientcollection;
        /// <summary>
        /// Null until assigned elsewhere; workerThread_RunWorkerCompleted checks it for null and
        /// for zero entries before handing a selection back.
        /// </summary>
        public Dictionary<string, string[]> UserSelectionColl;
        BackgroundWorker workerThread = new BackgroundWorker();
        BackgroundWorker groups = new BackgroundWorker();
        BackgroundWorker workerUser = new BackgroundWorker();
        BackgroundWorker siteCollWorker = new BackgroundWorker();
        BackgroundWorker devicePermissionUser = new BackgroundWorker();
        BackgroundWorker groupPermissionUser = new BackgroundWorker();
        public bool UserPickerSelection;
        public bool ANDCondition;
        public bool ORCondition;
        string tableName = string.Empty;
        List<UsersInformation> ListUsersInfo = new List<UsersInformation>();
        List<SearchAttributeMapping> ListSearchAttributeMapping = new List<SearchAttributeMapping>();
        /// <summary>
        /// The four Refresh* flags are cleared together by resetAllVariable.
        /// </summary>
        public bool RefreshAllUsers;
        public bool RefreshAdminRoleUsers;
        public bool RefreshGroupUsers;
        public bool RefreshMobileDeviceUsers;
        UserAttributesDialog searchUserAttributes = new UserAttributesDialog();
        Dictionary<string, string> OwnerSelection = new Dictionary<string, string>();
        public Dictionary<string, string[]> GroupsCollection = new Dictionary<string, string[]>();
        Pelvera.Office.Application.UI.ProcessStatusUpdater pro = new Pelvera.Office.Application.UI.ProcessStatusUpdater(true);
        public string SelectedListBoxItem = string.Empty;
        /// <summary>
        /// InitializeComponent loads the XAML and creates the named controls (lvUsers,
        /// lblFoundCount and so on), so nothing that touches them may run before it.
        /// </summary>
        public UserPickerWindow()
        {

            InitializeComponent();
        }
        /// <summary>
        /// The reset runs first and the count is written afterwards, so the label text matches
        /// lvUsers at click time: with 12 rows it reads "12 user(s) found.". resetAllVariable has
        /// just collapsed the label, so the text only shows once other code makes it visible.
        /// </summary>
        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            resetAllVariable();
            lblFoundCount.Content = string.Format("{0} user(s) found.", lvUsers.Items.Count);
        }
        /// <summary>
        /// Returns the picker to its idle state: action buttons disabled, count, status and
        /// progress indicators collapsed, shared selections cleared and every refresh flag set to
        /// false.
        /// </summary>
        private void resetAllVariable()
        {
            btnExport.IsEnabled = false;
            chkSelectAll.IsEnabled = false;
            btnApply.IsEnabled = false;
            lblFoundCount.Visibility = Visibility.Collapsed;
            lbStatus.Visibility = Visibility.Collapsed;
            pbLoading.Visibility = Visibility.Collapsed;
            lblLoadingStatus.Visibility = Visibility.Collapsed;
            // Both fields are reached through type names, so they are static. Clearing them here
            // also clears the selection for any other code that reads those dialogs.
            GroupSelectionDialog.SelectedGroupColl = null;
            UserAttributesDialog.itemmappingList = null;
            RefreshAllUsers = false;
            RefreshAdminRoleUsers = false;
            RefreshGroupUsers = false;
            RefreshMobileDeviceUsers = false;
        }
        bool isConnected = false;

        /// <summary>
        /// Toggles the Expander whose header TextBlock was clicked. If the TextBlock's parent is
        /// not an Expander, the "as" cast yields null and nothing happens. If the sender is not a
        /// TextBlock, reading Parent throws, and the empty catch discards the exception.
        /// </summary>
        private void txtExpanderHeader_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var pnl = (sender as TextBlock).Parent as System.Windows.Controls.Expander;
                if (pnl != null)
                {
                    if (pnl.IsExpanded)
                    {
                        pnl.IsExpanded = false;
                    }
                    else
                    {
                        pnl.IsExpanded = true;
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Shows the hand cursor for the whole application while over a list item. For items with a
        /// Tag whose content is a Grid with at least two children, it reveals the second child as
        /// an image; items without a Tag only get the cursor change.
        /// </summary>
        private void mailboxReport_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Hand;
                ListBoxItem itemsControl = (sender as ListBoxItem);

                if (itemsControl.Tag != null)
                {
                    Grid stackPanel = itemsControl.Content as Grid;
                    // The child at index 1 must be an Image. Otherwise the "as" cast gives null,
                    // setting Visibility throws, and the error log records it.
                    if (stackPanel.Children.Count > 1)
                    {
                        (stackPanel.Children[1] as Image).Visibility = System.Windows.Visibility.Visible;
                    }
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("mainUI", "lstMailSize_MouseEnter", ex.Message);
            }
        }
        /// <summary>
        /// Undoes the hover effect. Setting OverrideCursor to null returns cursor control to each
        /// element. Hidden, unlike Collapsed, keeps the image's layout space, so the row does not
        /// change size between hovering and leaving.
        /// </summary>
        private void mailboxReport_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = null;
                ListBoxItem itemsControl = (sender as ListBoxItem);
                if (itemsControl.Tag != null)
                {
                    Grid stackPanel = itemsControl.Content as Grid;
                    if (stackPanel.Children.Count > 1)
                    {
                        (stackPanel.Children[1] as Image).Visibility = System.Windows.Visibility.Hidden;
                    }
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("mainUI", "lstMailSize_MouseLeave", ex.Message);
            }
        }
        /// <summary>
        /// Deselects every entry in listUserTypes. The foreach casts each item to ListBoxItem, so
        /// the list must hold ListBoxItem containers directly; any other item type throws
        /// InvalidCastException, which is logged.
        /// </summary>
        private void ClearSelection()
        {
            try
            {
                foreach (ListBoxItem item in listUserTypes.Items)
                {
                    item.IsSelected = false;
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ClearSelection", ex.Message);
            }
        }
        /// <summary>
        /// Typed as object because it may hold an SqlConnection, OleDbConnection or
        /// SQLiteConnection. Later code tells them apart by the lower-cased ToString, which for an
        /// unsited component is the full type name: System.Data.SqlClient.SqlConnection contains
        /// "sqlconnection", while System.Data.SQLite.SQLiteConnection contains "sqliteconnection"
        /// and so matches neither test and falls to the SQLite branch.
        /// </summary>
        object connection;
        /// <summary>
        /// Builds the connection from the stored server settings, then lets Reports pick the cache
        /// table. The chosen Cached* method runs enumarateReportTables at once, so the table exists
        /// and lblLastSync is filled before createDataTable reads any rows.
        /// </summary>
        private void getConnectionObject()
        {
            SPOnlineReporter.DatabaseSettings reportDb = new SPOnlineReporter.DatabaseSettings();
            string LogFolder = getLogFOlder();
            // Resolves to <log folder>\<fixed settings folder>\ServerSettings.XML, with the log
            // folder taken from getLogFOlder.
            string filePath = string.Format("{0}\\{1}\\{2}.XML", LogFolder, "Northwind Office 365 Management Suite Settings", "ServerSettings");
            string serverName = string.Empty; string userName = string.Empty; string password = string.Empty;
            short authenticationMode = 0; short dbType = 0;
            // The ref arguments are locals that are dropped when the method returns; only the
            // returned connection object is kept in the field.
            connection = reportDb.GetSqlServerSettingsFromXML(filePath, ref authenticationMode, ref serverName, ref userName, ref password, ref dbType, Valuestore.TenantName);

            // Each branch returns after its call, so exactly one table is chosen for Reports 0 to
            // 5. For any other value no Cached* method runs, and no table is created or read here.
            if (Reports == 0)
            {
                CachedDynamicDistributionListReport();
                return;
            }
            if (Reports == 1)
            {
                CachedMailReport();
                return;
            }
            if (Reports == 2)
            {
                CachedGroupReport();
                return;
            }
            if (Reports == 3)
            {
                CachedMailContactReport();
                return;
            }
            if (Reports == 4)
            {
                CachedPublicFolderReport();
                return;
            }
            if (Reports == 5)
            {
                CachedUserMailboxReport();
            }
        }

        /// <summary>
        /// Reads the current cache table into dsEntries. It first rebuilds the connection in the
        /// same way as getConnectionObject when none exists yet, then calls enumarateReportTables
        /// again so the table exists and SessionID and CurrentDateTime are fresh before the read.
        /// </summary>
        private void createDataTable()
        {
            try
            {
                if (connection == null)
                {
                    SPOnlineReporter.DatabaseSettings reportDb = new SPOnlineReporter.DatabaseSettings();
                    string LogFolder = getLogFOlder();
                    string filePath = string.Format("{0}\\{1}\\{2}.XML", LogFolder, "Northwind Office 365 Management Suite Settings", "ServerSettings");
                    string serverName = string.Empty; string userName = string.Empty; string password = string.Empty;
                    short authenticationMode = 0; short dbType = 0;
                    connection = reportDb.GetSqlServerSettingsFromXML(filePath, ref authenticationMode, ref serverName, ref userName, ref password, ref dbType, Valuestore.TenantName);

                }
                // Uses whatever cacheTableName a Cached* method last set, so one of them must have
                // run first for the intended table to be read.
                enumarateReportTables(cacheTableName);

                // SQL Server needs the schema-qualified [dbo].[name], while OLE DB and SQLite get
                // a plain bracketed name. The type-name tests cannot overlap, so testing SQL
                // Server before OLE DB here, and the reverse in enumarateReportTables, gives the
                // same result.
                if (connection.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection conn = (SqlConnection)connection;
                    dsEntries = getRecordsFromSql(string.Format("[dbo].[{0}]", cacheTableName), conn, string.Empty);
                }
                else if (connection.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection conn = (OleDbConnection)connection;
                    dsEntries = getRecordsFromMdb(string.Format("[{0}]", cacheTableName), conn, string.Empty);
                }
                else
                {
                    // Any connection that is neither SQL Server nor OLE DB is cast to
                    // SQLiteConnection. If the settings call returned null, the ToString call
                    // above throws instead; both failures end in the catch, which logs and leaves
                    // dsEntries unchanged.
                    SQLiteConnection conn = (SQLiteConnection)connection;
                    dsEntries = getRecordsFromSqlite(string.Format("[{0}]", cacheTableName), conn, string.Empty);
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateRecipients", ex.Message);
            }
        }
        /// <summary>
        /// Resolves the folder that holds the settings subfolder. It first ensures a config
        /// directory exists under the common application data folder. If settings.xml is absent
        /// there, it uses a fixed folder under common documents; otherwise it reads the Location
        /// child of the AppdataFolder elements. The result is created if missing, and any exception
        /// is logged and whatever value was reached so far is returned.
        /// </summary>
        public static string getLogFOlder()
        {
            string LogFolder = string.Empty;
            //We get reports path from settings file
            try
            {
                string LocalState = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Northwind", "Northwind Office 365 Management Suite", "6x", "Config");
                if (!System.IO.Directory.Exists(LocalState))
                {
                    System.IO.Directory.CreateDirectory(LocalState);
                }
                string ConfigPath = string.Format("{0}\\settings.xml", LocalState);

                if (!System.IO.File.Exists(ConfigPath))
                {
                    LogFolder = string.Format("{0}\\{1}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Northwind Office 365 Management Suite");
                }
                else
                {
                    var reportLocationDetailsXML = System.Xml.Linq.XDocument.Load(ConfigPath);
                    var LocationFolder = from item in reportLocationDetailsXML.Descendants("AppdataFolder")
                                         select item;
                    // With several AppdataFolder elements each one overwrites the last, so the
                    // final one wins. An element without a Location child makes Element return
                    // null, .Value throws, the inner catch logs it, and the earlier value stays.
                    foreach (var tagValues in LocationFolder)
                    {
                        try
                        {
                            LogFolder = tagValues.Element("Location").Value;
                        }
                        catch(Exception ex) { Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EvalSiteRead", ex.Message); }
                    }
                }

                // If settings.xml has no usable AppdataFolder entry, LogFolder is still empty
                // here. CreateDirectory then throws on the empty path, the outer catch logs it,
                // and the empty string is returned.
                if (!System.IO.Directory.Exists(LogFolder))
                {
                    System.IO.Directory.CreateDirectory(LogFolder);
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getlogfolder()", ex.Message);
            }
            return LogFolder;
        }
        /// <summary>
        /// Each Cached* method sets cacheTableName, the table that createDataTable later reads, and makes
        /// sure that table exists.
        /// </summary>
        private void CachedMailReport()
        {
            // The table name is stored before enumarateReportTables runs, so createDataTable later
            // reads the same table that was just checked.
            cacheTableName = "Cache_MailUsers";
            enumarateReportTables("Cache_MailUsers");
        }

        private void CachedMailContactReport()
        {
            cacheTableName = "Cache_MailContacts";
            enumarateReportTables("Cache_MailContacts");
        }
        private void CachedPublicFolderReport()
        {
            cacheTableName = "Cache_PublicFolders";
            enumarateReportTables("Cache_PublicFolders");
        }
        private void CachedGroupReport()
        {
            cacheTableName = "Cache_Groups";
            enumarateReportTables("Cache_Groups");
        }
        /// <summary>
        /// Selects Cache_GroupUsers. With Reports 5 this name gets the group schema with created
        /// and modified dates.
        /// </summary>
        private void CachedGroupMembersCachedReport()
        {
            cacheTableName = "Cache_GroupUsers";
            enumarateReportTables("Cache_GroupUsers");
        }
        /// <summary>
        /// Selects Cache_Mailbox; getConnectionObject calls this for Reports 0.
        /// </summary>
        private void CachedDynamicDistributionListReport()
        {
            cacheTableName = "Cache_Mailbox";
            enumarateReportTables("Cache_Mailbox");
        }

        /// <summary>
        /// Selects Cache_User_Mailbox, which with Reports 5 gets its own ten-column schema without
        /// the license and location columns.
        /// </summary>
        private void CachedUserMailboxReport()
        {
            cacheTableName = "Cache_User_Mailbox";
            enumarateReportTables("Cache_User_Mailbox");
        }
        /// <summary>
        /// Makes sure the named table exists, then reads its highest [Session Index] into SessionID
        /// and latest [Current Date] into CurrentDateTime. Each provider opens the connection
        /// inside an empty catch. Open on an already open connection throws and is ignored, so
        /// repeated calls reuse the same open connection. A failed table creation goes to the outer
        /// catch, which logs it and skips both the reads and the lblLastSync update.
        /// </summary>
        private void enumarateReportTables(string reportDataTableName)
        {
            try
            {
                // OLE DB has no IF NOT EXISTS, so this branch lists the existing tables itself and
                // issues CREATE TABLE only for a name that is not found.
                if (connection.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection conn = (OleDbConnection)connection;
                    try
                    {
                        conn.Open();
                    }
                    catch { }

                    // The four restrictions are catalog, schema, table name and table type; only
                    // the fourth is set, so views and system tables are left out of the list.
                    string[] restrictions = { null, null, null, "TABLE" };
                    DataTable dt = conn.GetSchema("Tables", restrictions);
                    List<string> itemList = new List<string>();

                    foreach (DataRow item in dt.Rows)
                    {
                        try
                        {
                            // Index 2 of the OLE DB Tables schema row is TABLE_NAME, after
                            // TABLE_CATALOG and TABLE_SCHEMA.
                            itemList.Add(item.ItemArray[2].ToString());
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "TableCreate", ex.Message);
                        }
                    }

                    // With Reports 5 the schema depends on the name. Role members get seven
                    // columns, the three group tables add created and modified dates, mobile
                    // devices drop Recipient Type, Cache_User_Mailbox gets ten columns, and any
                    // other name gets the full user schema with license, location and logon
                    // columns. For any other Reports value, every table gets the ten-column
                    // schema: Reports 2 creates Cache_Groups without the date columns.
                    if (Reports == 5)
                    {
                        // List.Contains compares names exactly, including case.
                        if (!itemList.Contains(reportDataTableName))
                         {
                            if (reportDataTableName == "Cache_Admin1_RoleMembers")
                            {
                                using (OleDbCommand createTable = new OleDbCommand(string.Format("CREATE TABLE [{0}] ([Display Name] LONGTEXT, [E-mail Address] LONGTEXT,  [Distinguished Name] LONGTEXT, [Role Name] LONGTEXT, [Role Member Type] LONGTEXT, [Session Index] integer, [Current Date] datetime)", reportDataTableName), conn))
                                {
                                    createTable.ExecuteNonQuery();
                                }
                            }
                            else if (reportDataTableName == "Cache_Groups" || reportDataTableName == "Cache_AllGroups" || reportDataTableName == "Cache_GroupUsers")
                            {
                                using (OleDbCommand createTable = new OleDbCommand(string.Format("CREATE TABLE [{0}] ([Display Name] LONGTEXT, [E-mail Address] LONGTEXT, [Distinguished Name] LONGTEXT, [Alias] LONGTEXT, [Identity] LONGTEXT, [ObjectType] LONGTEXT, [Recipient Type] LONGTEXT, [Created Date] datetime, [Modified Date] datetime, [Session Index] integer,[Current Date] datetime, [Context Login] LONGTEXT)", reportDataTableName), conn))
                                {
                                    createTable.ExecuteNonQuery();
                                }
                            }
                            else if (reportDataTableName == "Cache_MobileDevices")
                            {
                                using (OleDbCommand createTable = new OleDbCommand(string.Format("CREATE TABLE [{0}] ([Display Name] LONGTEXT, [E-mail Address] LONGTEXT, [Distinguished Name] LONGTEXT, [Alias] LONGTEXT, [Identity] LONGTEXT, [ObjectType] LONGTEXT, [Session Index] integer,[Current Date] datetime, [Context Login] LONGTEXT)", reportDataTableName), conn))
                                {
                                    createTable.ExecuteNonQuery();
                                }
                            }
                            else if (reportDataTableName == "Cache_User_Mailbox")
                            {
                                using (OleDbCommand createTable = new OleDbCommand(string.Format("CREATE TABLE [{0}] ([Display Name] LONGTEXT, [E-mail Address] LONGTEXT, [Distinguished Name] LONGTEXT, [Alias] LONGTEXT, [Identity] LONGTEXT, [ObjectType] LONGTEXT, [Recipient Type] LONGTEXT, [Session Index] integer,[Current Date] datetime, [Context Login] LONGTEXT)", reportDataTableName), conn))
                                {
                                    createTable.ExecuteNonQuery();
                                }
                            }
                            else
                            {
                                using (OleDbCommand createTable = new OleDbCommand(string.Format("CREATE TABLE [{0}] ([Display Name] LONGTEXT, [E-mail Address] LONGTEXT, [Distinguished Name] LONGTEXT, [Alias] LONGTEXT, [Identity] LONGTEXT, [ObjectType] LONGTEXT, [Recipient Type] LONGTEXT, [First Name] LONGTEXT, [Last Name] LONGTEXT, [Department] LONGTEXT, [Title] LONGTEXT, [Is Licensed] LONGTEXT, [Licenses] LONGTEXT, [Service Name] LONGTEXT, [Service Type] LONGTEXT, [Service Status] LONGTEXT, [City] LONGTEXT, [State] LONGTEXT, [Country] LONGTEXT, [Usage Location] LONGTEXT, [Created Date] datetime, [Last Password Change] datetime, [Last Logon] datetime, [Session Index] integer, [Current Date] datetime, [Context Login] LONGTEXT)", reportDataTableName), conn))
                                {
                                    createTable.ExecuteNonQuery();
                                }
                            }
                        }
                    }
                    else
                    {
                        if (!itemList.Contains(reportDataTableName))
                        {
                            using (OleDbCommand createTable = new OleDbCommand(string.Format("CREATE TABLE [{0}] ([Display Name] LONGTEXT, [E-mail Address] LONGTEXT, [Distinguished Name] LONGTEXT, [Alias] LONGTEXT, [Identity] LONGTEXT, [ObjectType] LONGTEXT, [Recipient Type] LONGTEXT, [Session Index] integer,[Current Date] datetime, [Context Login] LONGTEXT)", reportDataTableName), conn))
                            {
                                createTable.ExecuteNonQuery();
                            }
                        }
                    }

                    // On an empty table MAX returns DBNull, the cast to int throws, and the inner
                    // catch logs it while SessionID keeps its earlier value. The [Current Date]
                    // query below behaves the same way.
                    using (OleDbCommand scopeCmd = new OleDbCommand(string.Format("SELECT Max([Session Index]) FROM [{0}]", reportDataTableName), conn))
                    {
                        try
                        {
                            // An Access integer column comes back as Int32, so the unboxing cast
                            // succeeds whenever the table has rows.
                            SessionID = (int)scopeCmd.ExecuteScalar();
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "TableCreate", ex.Message);
                        }
                    }
                    using (OleDbCommand scopeCmd = new OleDbCommand(string.Format("SELECT Max([Current Date]) FROM [{0}]", reportDataTableName), conn))
                    {
                        try
                        {
                            CurrentDateTime = (DateTime)scopeCmd.ExecuteScalar();
                        }
                        catch(Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "TableCreate", ex.Message);
                        }
                    }
                }
                else if (connection.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection conn = (SqlConnection)connection;
                    try
                    {
                        conn.Open();
                    }
                    catch { }

                        string commandText = string.Empty;
                    // Chooses the same schemas as the OLE DB branch, keyed on the same names, with
                    // nvarchar(max) in place of LONGTEXT.
                    if (Reports == 5)
                    {
                        if (reportDataTableName == "Cache_Admin1_RoleMembers")
                        {
                            commandText = string.Format("If not exists (select name from sysobjects where name = '{0}') CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max), [Distinguished Name] nvarchar(max),[Role Name] nvarchar(max), [Role Member Type] nvarchar(max), [Session Index] int, [Current Date] datetime)", reportDataTableName, reportDataTableName);
                        }
                        else if (reportDataTableName == "Cache_Groups" || reportDataTableName == "Cache_AllGroups" || reportDataTableName == "Cache_GroupUsers")
                        {
                            commandText = string.Format("If not exists (select name from sysobjects where name = '{0}') CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max),[Distinguished Name] nvarchar(max),[Alias] nvarchar(max), [Identity] nvarchar(max), [ObjectType] nvarchar(max), [Recipient Type] nvarchar(max), [Created Date] datetime, [Modified Date] datetime, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max))", reportDataTableName, reportDataTableName);
                        }
                        else if (reportDataTableName == "Cache_MobileDevices")
                        {
                            commandText = string.Format("If not exists (select name from sysobjects where name = '{0}') CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max),[Distinguished Name] nvarchar(max),[Alias] nvarchar(max), [Identity] nvarchar(max), [ObjectType] nvarchar(max), [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max))", reportDataTableName, reportDataTableName);
                        }
                        else if (reportDataTableName == "Cache_User_Mailbox")
                        {
                            commandText = string.Format("If not exists (select name from sysobjects where name = '{0}') CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max),[Distinguished Name] nvarchar(max),[Alias] nvarchar(max), [Identity] nvarchar(max), [ObjectType] nvarchar(max), [Recipient Type] nvarchar(max), [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max))", reportDataTableName, reportDataTableName);
                        }
                        else
                        {
                            commandText = string.Format("If not exists (select name from sysobjects where name = '{0}') CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max),[Distinguished Name] nvarchar(max),[Alias] nvarchar(max), [Identity] nvarchar(max), [ObjectType] nvarchar(max), [Recipient Type] nvarchar(max),  [First Name] nvarchar(max), [Last Name] nvarchar(max), [Department] nvarchar(max), [Title] nvarchar(max), [Is Licensed] nvarchar(max), [Licenses] nvarchar(max), [Service Name] nvarchar(max), [Service Type] nvarchar(max), [Service Status] nvarchar(max), [City] nvarchar(max), [State] nvarchar(max), [Country] nvarchar(max), [Usage Location] nvarchar(max), [Created Date] datetime, [Last Password Change] datetime, [Last Logon] datetime, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max))", reportDataTableName, reportDataTableName);
                        }
                    }
                    else
                    {
                        commandText = string.Format("If not exists (select name from sysobjects where name = '{0}') CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max),[Distinguished Name] nvarchar(max),[Alias] nvarchar(max), [Identity] nvarchar(max), [ObjectType] nvarchar(max), [Recipient Type] nvarchar(max), [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max))", reportDataTableName, reportDataTableName);
                    }
                    // Runs outside any inner try. An error here goes to the outer catch, so the
                    // session and date reads below and the lblLastSync update are skipped.
                    using (SqlCommand cmd = new SqlCommand(commandText, conn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                    using (SqlCommand scopeCmd = new SqlCommand(string.Format("SELECT Max([Session Index]) FROM [dbo].[{0}]", reportDataTableName), conn))
                    {

                        try
                        {
                            // Going through ToString accepts whatever numeric type the server
                            // returns. On an empty table DBNull gives "", int.Parse throws, and
                            // the empty catch keeps the previous SessionID.
                            SessionID = int.Parse(scopeCmd.ExecuteScalar().ToString());
                        }
                        catch { }
                    }
                    using (SqlCommand scopeCmd = new SqlCommand(string.Format("SELECT Max([Current Date]) FROM [dbo].[{0}]", reportDataTableName), conn))
                    {
                        try
                        {
                            // The value goes through the current culture's default text format and
                            // back, so any fraction of a second is lost. An empty table gives "",
                            // the parse throws, and the old CurrentDateTime stays.
                            CurrentDateTime = DateTime.Parse(scopeCmd.ExecuteScalar().ToString());
                        }
                        catch { }
                    }
                }
                else
                {
                    // Also the fallback for any connection whose type name matches neither test
                    // above.
                    SQLiteConnection conn = (SQLiteConnection)connection;
                    try
                    {
                        conn.Open();
                    }
                    catch { }

                      string commandText = string.Empty;
                    if (Reports == 5)
                    {
                        if (reportDataTableName == "Cache_Admin1_RoleMembers")
                        {
                            // The SQLite format strings use only {1}; both arguments are the same
                            // name, so the result matches the other providers. SQLite's type
                            // affinity rules accept nvarchar (stored as TEXT) and datetime
                            // (NUMERIC affinity).
                            commandText = string.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar, [Distinguished Name] nvarchar,[Role Name] nvarchar, [Role Member Type] nvarchar, [Session Index] int, [Current Date] datetime)", reportDataTableName, reportDataTableName);
                        }
                        else if (reportDataTableName == "Cache_Groups" || reportDataTableName == "Cache_AllGroups" || reportDataTableName == "Cache_GroupUsers")
                        {
                            commandText = string.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar,[Alias] nvarchar, [Identity] nvarchar, [ObjectType] nvarchar, [Recipient Type] nvarchar, [Created Date] datetime, [Modified Date] datetime, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar)", reportDataTableName, reportDataTableName);
                        }
                        else if (reportDataTableName == "Cache_MobileDevices")
                        {
                            commandText = string.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar,[Alias] nvarchar, [Identity] nvarchar, [ObjectType] nvarchar, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar)", reportDataTableName, reportDataTableName);
                        }
                        else if (reportDataTableName == "Cache_User_Mailbox")
                        {
                            commandText = string.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar,[Alias] nvarchar, [Identity] nvarchar, [ObjectType] nvarchar, [Recipient Type] nvarchar, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar)", reportDataTableName, reportDataTableName);
                        }
                        else
                        {
                            commandText = string.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar,[Alias] nvarchar, [Identity] nvarchar, [ObjectType] nvarchar, [Recipient Type] nvarchar,  [First Name] nvarchar, [Last Name] nvarchar, [Department] nvarchar, [Title] nvarchar, [Is Licensed] nvarchar, [Licenses] nvarchar, [Service Name] nvarchar, [Service Type] nvarchar, [Service Status] nvarchar, [City] nvarchar, [State] nvarchar, [Country] nvarchar, [Usage Location] nvarchar, [Created Date] datetime, [Last Password Change] datetime, [Last Logon] datetime, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar)", reportDataTableName, reportDataTableName);
                        }
                    }
                    else
                    {
                        commandText = string.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar,[Alias] nvarchar, [Identity] nvarchar, [ObjectType] nvarchar, [Recipient Type] nvarchar, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar)", reportDataTableName, reportDataTableName);
                    }
                    using (SQLiteCommand cmd = new SQLiteCommand(commandText, conn))
                    {
                        cmd.ExecuteNonQuery();
                    }

                    using (SQLiteCommand scopeCmd = new SQLiteCommand(string.Format("SELECT Max([Session Index]) FROM [{0}]", reportDataTableName), conn))
                    {

                        try
                        {
                            // SQLite returns integers as Int64, which Convert.ToInt32 accepts
                            // where a direct unboxing cast would not. DBNull from an empty table
                            // throws and is ignored.
                            SessionID = Convert.ToInt32(scopeCmd.ExecuteScalar());
                        }
                        catch { }
                    }
                    using (SQLiteCommand scopeCmd = new SQLiteCommand(string.Format("SELECT Max([Current Date]) FROM [{0}]", reportDataTableName), conn))
                    {
                        try
                        {
                            // Convert.ToDateTime accepts either a DateTime or a parsable string
                            // from the provider. DBNull from an empty table throws, and the
                            // earlier value stays.
                            CurrentDateTime = Convert.ToDateTime(scopeCmd.ExecuteScalar());
                        }
                        catch { }

                    }
                }
                // Dispatcher.Invoke runs the label update on the UI thread, so this method works
                // both from UI handlers and from a worker's DoWork. The label shows
                // CurrentDateTime: either the table's latest date or, for an empty table, the
                // value it already held.
                this.Dispatcher.Invoke(new Action(() => lblLastSync.Content = CurrentDateTime.ToString()));
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "TableCreate", ex.Message);
            }
        }

        private void FutureDBMSearch(object sender, SelectionChangedEventArgs e)
        {
        }
        /// <summary>
        /// DoWork runs on a thread-pool thread, so any UI access reached from doWorkFuture has to
        /// be marshalled, as enumarateReportTables does for lblLastSync.
        /// </summary>
        private void workerThread_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            doWorkFuture();
        }
        private void workerThread_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {

        }
        /// <summary>
        /// Runs after the work ends, including when DoWork threw. The selection is returned only
        /// when UserSelectionColl has at least one entry, and closeUserPicker runs in every case.
        /// </summary>
        private void workerThread_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            if (UserSelectionColl != null && UserSelectionColl.Count > 0)
            {
                rtnSelectedUserColl();
            }
            closeUserPicker();
        }
    }
}

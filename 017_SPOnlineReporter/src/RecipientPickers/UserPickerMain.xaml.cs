/*
 * Backs a WPF recipient-picker window that keeps a per-report cache table in the database named by
 * stored server settings, next to handlers for the window's checkboxes, progress widgets and
 * list-item hover icons. Reports selects the table. GetSqlConnString loads the connection from the
 * settings XML found through getLogFOlder, then one DataCache method records the table name in
 * owp0eZ and calls CreateTable. CreateTable picks an OLE DB, SQL Server or SQLite branch from the
 * connection's text, creates the table if absent, and reads the highest Session Index and latest
 * Current Date into idx and CurrentDate. EnumerateRecipients reuses owp0eZ to load that table into
 * AdoCon, so a DataCache call must come first. A background worker runs GetandInsert off the UI
 * thread and finishes with the export and public folder steps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Pelvera.Office.Application;
using System.ComponentModel;
using Pelvera.Office.Application.UI;
using Pelvera.Office.Application.Logging;
using MailSuite.Support;
using System.Xml.Linq;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using ListviewCol = IxneVio.ListviewCol;
using UsersInformation = IxneVio.UsersInformation;
using UserAttributeMain = IxneVio.UserAttributeMain;
using static IxneVio.UserAttributeMain;

namespace SPOnlineReporter.RecipientPickers
{
    public partial class UserPickerMain : Window
    {
        #region Private Variables
        string servername = string.Empty;
        FetchLicense SPClient = new FetchLicense();
        List<UsersInformation> Collection = new List<UsersInformation>();
        BackgroundWorker bwloadUsers = new BackgroundWorker();
        private ListViewItem before___;
        /// <summary>
        /// Connection returned by the settings reader. CreateTable and EnumerateRecipients choose
        /// the OLE DB, SQL Server or SQLite code path from the lower-cased text of its ToString().
        /// EnumerateRecipients loads it only while it is still null.
        /// </summary>
        private object ConnectionObject = null;
        public Dictionary<string, string[]> UserCollection = new Dictionary<string, string[]>();
        public List<ListviewCol> Listviewcollection = new List<ListviewCol>();
        private BackgroundWorker backgroundWorker1 = new BackgroundWorker();
        List<SearchAttributeMapping> searchMappingList = new List<SearchAttributeMapping>();
        public Dictionary<string, string[]> GroupsCollection = new Dictionary<string, string[]>();
        UserAttributeMain Attr = new UserAttributeMain();
        private Dictionary<string, string> dictionary = new Dictionary<string, string>();
        private BackgroundWorker backgroundWorker2 = new BackgroundWorker();
        private BackgroundWorker backgroundWorker3 = new BackgroundWorker();
        private ProcessStatusUpdater psUpdater = new ProcessStatusUpdater(true);
        /// <summary>
        /// Highest Session Index found in the current cache table by CreateTable. It stays 0, or
        /// keeps its previous value, when the table is empty, because the MAX query then returns
        /// nothing usable.
        /// </summary>
        int idx = 0;
        DataTable CacheTable = new DataTable();
        /// <summary>
        /// Starts as the window's construction time and is replaced by the latest Current Date
        /// stored in the cache table. CreateTable shows it in lblCurrentDate.
        /// </summary>
        DateTime CurrentDate = DateTime.Now;
        BackgroundWorker bwUserDataFetchs = new BackgroundWorker();
        BackgroundWorker bwLoadRecipientCommon = new BackgroundWorker();
        #endregion

        #region properties
        public string UserName = string.Empty;
        public string Password = string.Empty;
        public string SelectedListBoxItem = string.Empty;
        #endregion

        #region ConstructorMethod
        /// <summary>
        /// InitializeComponent builds the XAML-defined controls before the flag is stored, so any
        /// handler raised later finds them in place.
        /// </summary>
        public UserPickerMain(bool SecurityImpact)
        {
            InitializeComponent();
            auo = SecurityImpact;
        }

        #endregion
        #region Events

        /// <summary>
        /// Report selector read by GetSqlConnString: 0 Cache_Mailbox, 1 Cache_MailUsers, 2
        /// Cache_Groups, 3 Cache_MailContacts, 4 Cache_PublicFolders, 5 Cache_User_Mailbox.
        /// CreateTable also uses the value 5 to switch to per-table column layouts.
        /// </summary>
        public short Reports;
        public bool featurename = false;
        public Dictionary<string, string[]> GroupCollection;
        public Dictionary<string, string[]> Recipientcollection;

        public bool UserPickerSelection = false;
        public bool ANDCondition = false;

        public bool ORCondition = false;
        /// <summary>
        /// RefreshControls clears these four refresh flags together.
        /// </summary>
        public bool RefreshAllUsers = false;
        public bool RefreshAdminRoleUsers = false;
        public bool RefreshGroupUsers = false;
        public bool RefreshMobileDeviceUsers = false;
        public bool Chkincludeonedrivefiles = false;
        public bool IncludeOneDriveFiles = false;
        /// <summary>
        /// ODFiles and UseUsers decide which permission checkbox DataFilter shows after
        /// RefreshControls has collapsed all three.
        /// </summary>
        public bool ODFiles = false;
        public bool UseUsers = false;
        public bool blnExternal = false;
        public bool MailboxReport = false;


        /// <summary>
        /// Resets the window through RefreshControls, then reveals only the checkbox the current
        /// mode needs. When both ODFiles and UseUsers are set, the UseUsers block runs last, so
        /// chkswrestread ends up visible and chkswrestwrite collapsed. The label then reports the
        /// lvResolve count; 12 items, for example, gives "12 user(s) found.".
        /// </summary>
        private void DataFilter(object soource, RoutedEventArgs eventargs)
        {
            RefreshControls();
            if (ODFiles)
            {
                chkswrestread.Visibility = System.Windows.Visibility.Collapsed;
                chkswrestwrite.Visibility = System.Windows.Visibility.Visible;
            }
            if (UseUsers)
            {
                chkswrestread.Visibility = System.Windows.Visibility.Visible;
                chkswrestwrite.Visibility = System.Windows.Visibility.Collapsed;
                chkswrestcontrib.Visibility = System.Windows.Visibility.Collapsed;
            }
            lbInfo.Content = string.Format("{0} user(s) found.", lvResolve.Items.Count);
        }

        /// <summary>
        /// Returns the window to an idle state: search, mailbox and resolve controls disabled,
        /// progress widgets and the three permission checkboxes collapsed, and the info label
        /// shown. It also nulls the static group selection on UserGroupMain and the static
        /// attribute mapping list on UserAttributeMain. Because those are static, every other user
        /// of those types sees them cleared too.
        /// </summary>
        private void RefreshControls()
        {
            btnsearch.IsEnabled = false;
            chkMailBox.IsEnabled = false;
            btnResolve.IsEnabled = false;

            lbInfo.Visibility = System.Windows.Visibility.Visible;
            ProgressLabel.Visibility = System.Windows.Visibility.Collapsed;
            progbarDesign.Visibility = System.Windows.Visibility.Collapsed;
            lblPercent.Visibility = System.Windows.Visibility.Collapsed;
            chkswrestcontrib.Visibility = System.Windows.Visibility.Collapsed;
            chkswrestread.Visibility = System.Windows.Visibility.Collapsed;
            chkswrestwrite.Visibility = System.Windows.Visibility.Collapsed;

            UserGroupMain.SelectedGroupColl = null;
            UserAttributeMain.itemmappingList = null;
            RefreshAllUsers = false;
            RefreshAdminRoleUsers = false;
            RefreshGroupUsers = false;
            RefreshMobileDeviceUsers = false;
        }
        #endregion

        /// <summary>
        /// Toggles the Expander that directly contains the clicked TextBlock, and skips the toggle
        /// when the parent is not an Expander. If the sender is not a TextBlock, the cast yields
        /// null and reading Parent throws. The empty catch discards that and any other exception
        /// without logging.
        /// </summary>
        private void Expander_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                System.Windows.Controls.Expander expanderText = (sender as TextBlock).Parent as Expander;
                if (expanderText != null)
                {
                    if (expanderText.IsExpanded)
                    {
                        expanderText.IsExpanded = false;
                    }
                    else
                    {
                        expanderText.IsExpanded = true;
                    }
                }
            }
            catch { }
        }


        /// <summary>
        /// Sets a hand cursor on hover. For tagged items whose content is a Grid with at least two
        /// children, it also makes the second child, an Image, visible. Untagged items change only
        /// the cursor, and failures such as non-Grid content go to the error log instead of being
        /// thrown.
        /// </summary>
        private void lstMailSize_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Hand;
                ListBoxItem itm = sender as ListBoxItem;
                if (itm.Tag != null)
                {
                    Grid grid = itm.Content as Grid;
                    if (grid.Children.Count > 1)
                    {
                        (grid.Children[1] as Image).Visibility = System.Windows.Visibility.Visible;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("UserPickerMain", "lstMailSize_MouseEnter", ex.Message);
            }
        }

        /// <summary>
        /// Mirrors the enter handler: it clears the cursor override and sets the Image to Hidden.
        /// Hidden keeps the Image's layout space, so the row does not shift between hovers.
        /// </summary>
        private void lstMailSize_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = null;
                ListBoxItem itm = sender as ListBoxItem;
                if (itm.Tag != null)
                {
                    Grid grid = itm.Content as Grid;
                    if (grid.Children.Count > 1)
                    {
                        (grid.Children[1] as Image).Visibility = System.Windows.Visibility.Hidden;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("UserPickerMain", "lstMailSize_MouseLeave", ex.Message);
            }
        }


        /// <summary>
        /// Deselects every ListBoxItem in lstItemUserCollection. Any error is logged under the name
        /// ClearSelection.
        /// </summary>
        private void ClearSelection___()
        {
            try
            {
                foreach (ListBoxItem item in lstItemUserCollection)
                {
                    item.IsSelected = false;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ClearSelection", ex.Message);
            }
        }



        #region ADOFunc
        /// <summary>
        /// Rows of the current cache table, as returned by the provider helper that
        /// EnumerateRecipients calls.
        /// </summary>
        private DataTable AdoCon = new DataTable();

        private bool blnconnect = false;
        /// <summary>
        /// Builds the ServerSettings.XML path inside the folder from getLogFOlder and lets
        /// DatabaseSettings read it for the current tenant. The returned connection is stored in
        /// ConnectionObject. The method then prepares the cache table for Reports; for example,
        /// Reports = 3 leads to DataCacheMailContacts, which names and creates Cache_MailContacts.
        /// </summary>
        private void GetSqlConnString()
        {
            DatabaseSettings dbsettings = new DatabaseSettings();
            var appdatafolder = getLogFOlder();
            string sqlservers = string.Format("{0}\\{1}\\{2}.XML", appdatafolder, "Fabrikam Office 365 Management Suite Settings", "ServerSettings");
            string sqlserver = string.Empty;
            string sqluserid = string.Empty;
            string sqlpassword = string.Empty;
            short sqlauthentication = 0;
            short sqlconnectionstringmode = 0;
            ConnectionObject = dbsettings.GetSqlServerSettingsFromXML(sqlservers, ref sqlauthentication, ref sqlserver, ref sqluserid, ref sqlpassword, ref sqlconnectionstringmode, MailSuite.Support.Valuestore.TenantName);
            // Reports values outside 0 to 5 leave owp0eZ unchanged and create no table.
            if (Reports == 0)
            {
                DataCacheMailbox();
            }
            else if (Reports == 1)
            {
                DataCacheMailUsers();
            }
            else if (Reports == 2)
            {
                DataCacheGroups();
            }
            else if (Reports == 3)
            {
                DataCacheMailContacts();
            }
            else if (Reports == 4)
            {
                DataCachePublicFolders();
            }
            else if (Reports == 5)
            {
                DataCacheUserMailbox();
            }

        }


        /// <summary>
        /// Ensures the named cache table exists for the active provider, then loads the highest
        /// Session Index into idx and the latest Current Date into CurrentDate. Any object whose
        /// text matches neither "oledbconnection" nor "sqlconnection" is cast to SQLiteConnection.
        /// "sqliteconnection" does not contain "sqlconnection", because "ite" sits between the
        /// letters. Only Reports = 5 uses table-specific column sets. Any exception, including one
        /// from a null ConnectionObject, is logged rather than thrown.
        /// </summary>
        private void CreateTable(string TableName)
        {
            try
            {
                if (ConnectionObject.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection con = (OleDbConnection)ConnectionObject;
                    // Open Connection if it was Closed already
                    try
                    {
                        con.Open();
                    }
                    catch { }
                    // The fourth restriction filters the OLE DB Tables schema rowset on
                    // TABLE_TYPE, so only ordinary tables are listed; column 2 of each row holds
                    // TABLE_NAME.
                    string[] restrictions = new string[4] { null, null, null, "TABLE" };
                    List<string> str = new List<string>();
                    foreach (DataRow thisRow in con.GetSchema("Tables", restrictions).Rows)
                    {
                        try
                        {
                            str.Add(thisRow.ItemArray[2].ToString());
                        }
                        catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "TableCreate", ex.Message); }
                    }
                    // The OLE DB branch compares the gathered names itself before issuing CREATE
                    // TABLE. List.Contains compares case-sensitively, so a stored name that
                    // differs only in case does not match.
                    if (Reports == 5)
                    {
                        if (!str.Contains(TableName))
                        {
                            // Role member tables hold role name and member type in place of alias
                            // and identity, and have no Context Login column.
                            if (TableName == "Cache_Admin1_RoleMembers")
                            {
                                using (OleDbCommand cmd = new OleDbCommand(string.Format("CREATE TABLE [{0}] ([Display Name] LONGTEXT, [E-mail Address] LONGTEXT, [Distinguished Name] LONGTEXT, [Role Name] LONGTEXT, [Role Member Type] LONGTEXT, [Session Index] integer, [Current Date] datetime)", TableName), con))
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }
                            else if (TableName == "Cache_Groups" || TableName == "Cache_AllGroups" || TableName == "Cache_GroupUsers")
                            {
                                // Group tables add created and modified dates to the common
                                // recipient columns.
                                using (OleDbCommand cmd = new OleDbCommand(string.Format("CREATE TABLE [{0}] ([Display Name] LONGTEXT, [E-mail Address] LONGTEXT, [Distinguished Name] LONGTEXT, [Alias] LONGTEXT, [Identity] LONGTEXT, [ObjectType] LONGTEXT, [Recipient Type] LONGTEXT, [Created Date] datetime, [Modified Date] datetime, [Session Index] integer,[Current Date] datetime, [Context Login] LONGTEXT)", TableName), con))
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }
                            else if (TableName == "Cache_MobileDevices")
                            {
                                // Mobile device tables have no Recipient Type column.
                                using (OleDbCommand cmd = new OleDbCommand(string.Format("CREATE TABLE [{0}] ([Display Name] LONGTEXT, [E-mail Address] LONGTEXT, [Distinguished Name] LONGTEXT, [Alias] LONGTEXT, [Identity] LONGTEXT, [ObjectType] LONGTEXT, [Session Index] integer,[Current Date] datetime, [Context Login] LONGTEXT)", TableName), con))
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }
                            else if (TableName == "Cache_User_Mailbox")
                            {
                                using (OleDbCommand cmd = new OleDbCommand(string.Format("CREATE TABLE [{0}] ([Display Name] LONGTEXT, [E-mail Address] LONGTEXT, [Distinguished Name] LONGTEXT, [Alias] LONGTEXT, [Identity] LONGTEXT, [ObjectType] LONGTEXT, [Recipient Type] LONGTEXT, [Session Index] integer,[Current Date] datetime, [Context Login] LONGTEXT)", TableName), con))
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }
                            else
                            {
                                // Any other name under report 5 gets the full user layout, with
                                // name, licensing, service, location and logon columns.
                                using (OleDbCommand cmd = new OleDbCommand(string.Format("CREATE TABLE [{0}] ([Display Name] LONGTEXT, [E-mail Address] LONGTEXT, [Distinguished Name] LONGTEXT, [Alias] LONGTEXT, [Identity] LONGTEXT, [ObjectType] LONGTEXT, [Recipient Type] LONGTEXT, [First Name] LONGTEXT, [Last Name] LONGTEXT, [Department] LONGTEXT, [Title] LONGTEXT, [Is Licensed] LONGTEXT, [Licenses] LONGTEXT, [Service Name] LONGTEXT, [Service Type] LONGTEXT, [Service Status] LONGTEXT, [City] LONGTEXT, [State] LONGTEXT, [Country] LONGTEXT, [Usage Location] LONGTEXT, [Created Date] datetime, [Last Password Change] datetime, [Last Logon] datetime, [Session Index] integer, [Current Date] datetime, [Context Login] LONGTEXT)", TableName), con))
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }
                        }
                    }
                    else
                    {
                        if (!str.Contains(TableName))
                        {
                            // For any report other than 5, every table name gets the common
                            // ten-column recipient layout.
                            using (OleDbCommand cmd = new OleDbCommand(string.Format("CREATE TABLE [{0}] ([Display Name] LONGTEXT, [E-mail Address] LONGTEXT, [Distinguished Name] LONGTEXT, [Alias] LONGTEXT, [Identity] LONGTEXT, [ObjectType] LONGTEXT, [Recipient Type] LONGTEXT, [Session Index] integer,[Current Date] datetime, [Context Login] LONGTEXT)", TableName), con))
                            {
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }

                    // On an empty table, MAX returns DBNull, so the cast throws and is logged. idx
                    // then keeps whatever it held before, which is 0 on a fresh window.
                    using (OleDbCommand cmd = new OleDbCommand(string.Format("SELECT Max([Session Index]) FROM [{0}]", TableName), con))
                    {
                        try
                        {
                            idx = (int)cmd.ExecuteScalar();
                        }
                        catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "TableCreate", ex.Message); };
                    }
                    // An empty table likewise leaves CurrentDate at its earlier value, initially
                    // the window's creation time.
                    using (OleDbCommand cmd = new OleDbCommand(string.Format("SELECT Max([Current Date]) FROM [{0}]", TableName), con))
                    {
                        try
                        {
                            CurrentDate = (DateTime)cmd.ExecuteScalar();
                        }
                        catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "TableCreate", ex.Message); };
                    }
                }
                else if (ConnectionObject.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection con = (SqlConnection)ConnectionObject;
                    // Open throws when the connection is already open; discarding that error lets
                    // an open connection be reused.
                    try
                    {
                        con.Open();
                    }
                    catch { }
                    string querytext = string.Empty;
                    if (Reports == 5)
                    {
                        if (TableName == "Cache_Admin1_RoleMembers")
                        {
                            // The sysobjects lookup creates the table only when no object of that
                            // name exists, so repeated calls run without error.
                            querytext = string.Format("If not exists (select name from sysobjects where name = '{0}') CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max),[Distinguished Name] nvarchar(max), [Role Name] nvarchar(max), [Role Member Type] nvarchar(max), [Session Index] int, [Current Date] datetime)", TableName, TableName);
                        }
                        else if (TableName == "Cache_Groups" || TableName == "Cache_AllGroups" || TableName == "Cache_GroupUsers")
                        {
                            querytext = string.Format("If not exists (select name from sysobjects where name = '{0}') CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max),[Distinguished Name] nvarchar(max),[Alias] nvarchar(max), [Identity] nvarchar(max), [ObjectType] nvarchar(max), [Recipient Type] nvarchar(max), [Created Date] datetime, [Modified Date] datetime, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max))", TableName, TableName);
                        }
                        else if (TableName == "Cache_MobileDevices")
                        {
                            querytext = string.Format("If not exists (select name from sysobjects where name = '{0}') CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max),[Distinguished Name] nvarchar(max),[Alias] nvarchar(max), [Identity] nvarchar(max), [ObjectType] nvarchar(max), [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max))", TableName, TableName);
                        }
                        else if (TableName == "Cache_User_Mailbox")
                        {
                            querytext = string.Format("If not exists (select name from sysobjects where name = '{0}') CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max),[Distinguished Name] nvarchar(max),[Alias] nvarchar(max), [Identity] nvarchar(max), [ObjectType] nvarchar(max), [Recipient Type] nvarchar(max), [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max))", TableName, TableName);
                        }
                        else//user  
                        {
                            querytext = string.Format("If not exists (select name from sysobjects where name = '{0}') CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max),[Distinguished Name] nvarchar(max),[Alias] nvarchar(max), [Identity] nvarchar(max), [ObjectType] nvarchar(max), [Recipient Type] nvarchar(max),  [First Name] nvarchar(max), [Last Name] nvarchar(max), [Department] nvarchar(max), [Title] nvarchar(max), [Is Licensed] nvarchar(max), [Licenses] nvarchar(max), [Service Name] nvarchar(max), [Service Type] nvarchar(max), [Service Status] nvarchar(max), [City] nvarchar(max), [State] nvarchar(max), [Country] nvarchar(max), [Usage Location] nvarchar(max), [Created Date] datetime, [Last Password Change] datetime, [Last Logon] datetime, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max))", TableName, TableName);
                        }
                    }
                    else
                    {
                        querytext = string.Format("If not exists (select name from sysobjects where name = '{0}') CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max),[Distinguished Name] nvarchar(max),[Alias] nvarchar(max), [Identity] nvarchar(max), [ObjectType] nvarchar(max), [Recipient Type] nvarchar(max), [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max))", TableName, TableName);
                    }
                    using (SqlCommand cmd = new SqlCommand(querytext, con))
                    {
                        cmd.ExecuteNonQuery();
                    }
                    // SQL Server reads qualify the name with the dbo schema. Failures here,
                    // including DBNull from an empty table, are swallowed without logging.
                    using (SqlCommand cmd = new SqlCommand(string.Format("SELECT Max([Session Index]) FROM [dbo].[{0}]", TableName), con))
                    {
                        try
                        {
                            idx = (int)cmd.ExecuteScalar();
                        }
                        catch { };
                    }
                    using (SqlCommand cmd = new SqlCommand(string.Format("SELECT Max([Current Date]) FROM [dbo].[{0}]", TableName), con))
                    {
                        try
                        {
                            CurrentDate = (DateTime)cmd.ExecuteScalar();
                        }
                        catch { };
                    }
                }
                else
                {
                    // Fallback for every other connection object. If it is not a SQLiteConnection,
                    // the cast throws and the outer catch logs it.
                    SQLiteConnection con = (SQLiteConnection)ConnectionObject;
                    try
                    {
                        con.Open();
                    }
                    catch { }
                    string querytext = string.Empty;
                    if (Reports == 5)
                    {
                        if (TableName == "Cache_Admin1_RoleMembers")
                        {
                            // Only placeholder {1} appears, so the second TableName argument
                            // supplies the name. SQLite's "CREATE TABLE If not exists" form does
                            // the existence check itself.
                            querytext = string.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar, [Role Name] nvarchar, [Role Member Type] nvarchar, [Session Index] int, [Current Date] datetime)", TableName, TableName);
                        }
                        else if (TableName == "Cache_Groups" || TableName == "Cache_AllGroups" || TableName == "Cache_GroupUsers")
                        {
                            querytext = string.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar,[Alias] nvarchar, [Identity] nvarchar, [ObjectType] nvarchar, [Recipient Type] nvarchar, [Created Date] datetime, [Modified Date] datetime, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar)", TableName, TableName);
                        }
                        else if (TableName == "Cache_MobileDevices")
                        {
                            querytext = string.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar,[Alias] nvarchar, [Identity] nvarchar, [ObjectType] nvarchar, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar)", TableName, TableName);
                        }
                        else if (TableName == "Cache_User_Mailbox")
                        {
                            querytext = string.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar,[Alias] nvarchar, [Identity] nvarchar, [ObjectType] nvarchar, [Recipient Type] nvarchar, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar)", TableName, TableName);
                        }
                        else//user  
                        {
                            querytext = string.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar,[Alias] nvarchar, [Identity] nvarchar, [ObjectType] nvarchar, [Recipient Type] nvarchar,  [First Name] nvarchar, [Last Name] nvarchar, [Department] nvarchar, [Title] nvarchar, [Is Licensed] nvarchar, [Licenses] nvarchar, [Service Name] nvarchar, [Service Type] nvarchar, [Service Status] nvarchar, [City] nvarchar, [State] nvarchar, [Country] nvarchar, [Usage Location] nvarchar, [Created Date] datetime, [Last Password Change] datetime, [Last Logon] datetime, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar)", TableName, TableName);
                        }
                    }
                    else
                    {
                        querytext = string.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar,[Alias] nvarchar, [Identity] nvarchar, [ObjectType] nvarchar, [Recipient Type] nvarchar, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar)", TableName, TableName);
                    }
                    using (SQLiteCommand cmd = new SQLiteCommand(querytext, con))
                    {
                        cmd.ExecuteNonQuery();
                    }
                    using (SQLiteCommand cmd = new SQLiteCommand(string.Format("SELECT Max([Session Index]) FROM [{0}]", TableName), con))
                    {
                        try
                        {
                            // SQLite results are parsed from text. An empty table yields DBNull,
                            // whose ToString is an empty string, so int.Parse throws and idx is
                            // left unchanged.
                            idx = int.Parse(cmd.ExecuteScalar().ToString());
                        }
                        catch { };
                    }
                    using (SQLiteCommand cmd = new SQLiteCommand(string.Format("SELECT Max([Current Date]) FROM [{0}]", TableName), con))
                    {
                        try
                        {
                            // DateTime.Parse reads the stored text with the current culture.
                            // Missing or unparsable values leave CurrentDate unchanged.
                            CurrentDate = DateTime.Parse(cmd.ExecuteScalar().ToString());
                        }
                        catch { };
                    }
                }

                // Dispatcher.Invoke runs the label update on the window's UI thread and waits for
                // it to finish. That lets CreateTable be called from a BackgroundWorker as well as
                // from the UI thread.
                this.Dispatcher.Invoke(() =>
                {
                    lblCurrentDate.Content = CurrentDate.ToString();
                });
            }
            catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "TableCreate", ex.Message); }
        }

        #endregion

        #region datais
        /// <summary>
        /// Loads the cache table named by owp0eZ into AdoCon, so a DataCache method must have set
        /// that name first. The connection is read from the settings file only when none exists
        /// yet. CreateTable runs again so the table, idx and CurrentDate are current before the
        /// read. The provider helper receives the bracketed name (with a dbo prefix on SQL Server),
        /// the connection and an empty third argument.
        /// </summary>
        private void EnumerateRecipients()
        {
            try
            {
                if (ConnectionObject == null)
                {
                    DatabaseSettings dbsettings = new DatabaseSettings();
                    var appdatafolder = getLogFOlder();
                    string sqlservers = string.Format("{0}\\{1}\\{2}.XML", appdatafolder, "Fabrikam Office 365 Management Suite Settings", "ServerSettings");
                    string sqlserver = string.Empty;
                    string sqluserid = string.Empty;
                    string sqlpassword = string.Empty;
                    short sqlauthentication = 0;
                    short sqlconnectionstringmode = 0;
                    ConnectionObject = dbsettings.GetSqlServerSettingsFromXML(sqlservers, ref sqlauthentication, ref sqlserver, ref sqluserid, ref sqlpassword, ref sqlconnectionstringmode, MailSuite.Support.Valuestore.TenantName);
                }

                CreateTable(owp0eZ);
                if (ConnectionObject.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection con = (OleDbConnection)ConnectionObject;
                    AdoCon = OleDbProvider(string.Format("[{0}]", owp0eZ), con, "");
                }
                else if (ConnectionObject.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection con = (SqlConnection)ConnectionObject;
                    AdoCon = SqlProvider(string.Format("[dbo].[{0}]", owp0eZ), con, "");
                }
                else
                {
                    SQLiteConnection con = (SQLiteConnection)ConnectionObject;
                    AdoCon = SQLiteProvider(string.Format("[{0}]", owp0eZ), con, "");
                }
            }
            catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateRecipients", ex.Message); }
        }

        #endregion

        /// <summary>
        /// Resolves the application data folder and ensures the config folder under
        /// CommonApplicationData exists. When settings.xml is absent, it falls back to the suite
        /// folder under CommonDocuments. Otherwise it takes the Location child of each
        /// AppdataFolder element, and the last one wins; an element without Location throws on
        /// .Value, which is logged and skipped. If no element gives a path, the value stays empty,
        /// CreateDirectory throws, and the empty string is returned after logging.
        /// </summary>
        public static string getLogFOlder()
        {
            string Appdatafolder = string.Empty;
            try
            {
                var filelocation = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Fabrikam", "Fabrikam Office 365 Management Suite", "6x", "Config");
                if (!Directory.Exists(filelocation))
                { Directory.CreateDirectory(filelocation); }
                string filepath = string.Format("{0}\\settings.xml", filelocation);
                if (!File.Exists(filepath))
                {
                    Appdatafolder = string.Format("{0}\\{1}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Fabrikam Office 365 Management Suite");
                }
                else
                {
                    XDocument xdoc = XDocument.Load(filepath);
                    foreach (XElement element in xdoc.Descendants("AppdataFolder"))
                    {
                        try
                        {
                            Appdatafolder = element.Element("Location").Value;

                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(UserPickerMain.ModuleName, "EvalSiteRead", ex.Message);
                        }
                    }
                }
                if (!Directory.Exists(Appdatafolder))
                { Directory.CreateDirectory(Appdatafolder); }
            }
            catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(UserPickerMain.ModuleName, "getlogfolder()", ex.Message); }
            return Appdatafolder;
        }

        /// <summary>
        /// Each DataCache method sets owp0eZ before calling CreateTable, so that
        /// EnumerateRecipients later reads the same table that was created.
        /// </summary>
        private void DataCacheMailUsers()
        {
            owp0eZ = "Cache_MailUsers";
            CreateTable("Cache_MailUsers");
        }

        private void DataCacheMailContacts()
        {
            owp0eZ = "Cache_MailContacts";
            CreateTable("Cache_MailContacts");
        }

        private void DataCachePublicFolders()
        {
            owp0eZ = "Cache_PublicFolders";
            CreateTable("Cache_PublicFolders");
        }

        private void DataCacheGroups()
        {
            owp0eZ = "Cache_Groups";
            CreateTable("Cache_Groups");
        }

        /// <summary>
        /// Under Reports = 5, CreateTable gives Cache_GroupUsers the group layout with created and
        /// modified dates.
        /// </summary>
        private void DataCacheGroupUsers()
        {
            owp0eZ = "Cache_GroupUsers";
            CreateTable("Cache_GroupUsers");
        }

        private void DataCacheMailbox()
        {
            owp0eZ = "Cache_Mailbox";
            CreateTable("Cache_Mailbox");
        }

        /// <summary>
        /// Target for Reports = 5. CreateTable gives this name the same ten columns as the default
        /// layout rather than the full user layout.
        /// </summary>
        private void DataCacheUserMailbox()
        {
            owp0eZ = "Cache_User_Mailbox";
            CreateTable("Cache_User_Mailbox");
        }

        #region superbackgroundhell
        /// <summary>
        /// Runs GetandInsert on a thread-pool thread, so anything it touches in the window must go
        /// through the Dispatcher, as CreateTable does.
        /// </summary>
        private void bwLoadRecipientCommon_DoWork(object sender, DoWorkEventArgs e)
        {
            GetandInsert();
        }

        private void bwLoadRecipientCommon_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }

        /// <summary>
        /// Raised through the synchronization context captured when the worker started, normally
        /// the UI thread. There the export progress step and then the public folder step run,
        /// whether GetandInsert finished or threw.
        /// </summary>
        private void bwLoadRecipientCommon_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ExportProgess();
            EnumeratePublicFolder();
        }

        #endregion

        private void cmbaccount_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
        }


    }
}

/*
 * Code-built WPF page that lets the user pick a category of users and shows results held in a
 * local cache table stored in SQL Server, an OLE DB database or SQLite. LoadExistingData loads the
 * connection from a ServerSettings XML file under the folder that getLogFOlder finds. It then uses
 * the Reports value to run one Check method, which stores a table name in the tableName field and
 * calls TableCreate. TableCreate creates the table if it is absent, reads its highest Session
 * Index and latest Current Date, and shows that date in the header. EnumerateRecipients later
 * reads every row of the table named by tableName into recordsTable, so a Check method must run
 * first.
 */
using System;
using System.IO;
using System.Data;
using System.Linq;
using System.Collections.Generic;

using System.ComponentModel;

using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Media;
using System.Data.SqlClient;
using SPOnlineReporter;
using MailSuite.Support;
using System.Data.OleDb;
using static Pelvera.Office.Application.Logging.ErrorLog;
using System.Data.SQLite;
using Microsoft.Exchange.WebServices.Data;
using System.Xml.Linq;
using static IxneVio.UserAttributeMain;
using UserGroupMain = MailboxPermission.GroupSelectionDialog;

namespace IxneVio
{
    /// <summary>
    /// Interaction logic for PgUserConversation.xaml
    /// </summary>
    public partial class PgUserConversation : Page
    {
        #region Class level Variables
        private ListViewItem lstitem;
        /// <summary>
        /// Chooses the cache table. LoadExistingData maps 0 to Cache_Mailbox, 1 to Cache_MailUsers,
        /// 2 to Cache_Groups, 3 to Cache_MailContacts, 4 to Cache_PublicFolders and 5 to
        /// Cache_User_Mailbox, and any other value picks none. TableCreate also reads this value
        /// and uses the per-table schemas only when it is 5.
        /// </summary>
        public short Reports;
        /// <summary>
        /// Holds a SqlConnection, OleDbConnection or SQLiteConnection returned from the settings
        /// XML. Because it is typed as object, callers find the provider by matching its
        /// lower-cased ToString text, which for these classes contains the type name.
        /// </summary>
        private object Connection;
        /// <summary>
        /// Highest Session Index that TableCreate found in the current cache table; it keeps its
        /// earlier value when the table is empty or the read fails.
        /// </summary>
        private int sessionIndex;
        private String totalCount = String.Empty;
        /// <summary>
        /// Rows read from the cache table by EnumerateRecipients; each successful read replaces the
        /// whole table.
        /// </summary>
        private DataTable recordsTable = new DataTable();
        /// <summary>
        /// Starts as the time the page was constructed and is replaced by the latest Current Date
        /// in the cache table. It is typed object and shown through ToString in
        /// lblDataCollectionTime.
        /// </summary>
        private Object dateCollectionTime = DateTime.Now;
        private bool outlookUsers = false;

        /// <summary>
        /// Credentials copied from Valuestore each time the page loads.
        /// </summary>
        public string UserName = string.Empty;
        public string Password = string.Empty;


        FetchLicense fetchLic = new FetchLicense();
        BackgroundWorker backGroundworker = new BackgroundWorker();
        BackgroundWorker backGroundworkerGroup = new BackgroundWorker();
        BackgroundWorker backGroundworkerAdmin = new BackgroundWorker();
        BackgroundWorker backGroundworkerMobile = new BackgroundWorker();
        BackgroundWorker backGroundworkerAttributes = new BackgroundWorker();

        private Dictionary<string, string> roleswithusers = new Dictionary<string, string>();
        public List<ListviewCol> Listviewcollection = new List<ListviewCol>();
        private List<UsersInformation> userInfoColl = new List<UsersInformation>();
        private List<SearchAttributeMapping> selectedAttributes = new List<SearchAttributeMapping>();
        UserAttributeMain Attributesselect = new UserAttributeMain();

        /// <summary>
        /// Selection collections keyed by string with string-array values.
        /// backgroundworker_RunWorkerCompleted reloads recipients only when UserSelectionColl is
        /// non-null and non-empty.
        /// </summary>
        public Dictionary<string, string[]> Recipientcollection;
        public Dictionary<string, string[]> UserSelectionColl;
        public Dictionary<string, string[]> GroupsCollection = new Dictionary<string, string[]>();
        public bool UserPickerSelection;

        public bool ANDCondition, ORCondition;

        /// <summary>
        /// Per-category refresh flags, all reset to false by InvalidateControls on every page load.
        /// </summary>
        public bool RefreshAllUsers;
        public bool RefreshAdminRoleUsers;
        public bool RefreshGroupUsers;
        public bool RefreshMobileDeviceUsers;

        DataTable dbTableLicense = new DataTable();

        Pelvera.Office.Application.UI.ProcessStatusUpdater objStatusUpdater = new
                       Pelvera.Office.Application.UI.ProcessStatusUpdater(true);

        /// <summary>
        /// Progress controls created in code; InvalidateControls collapses the bar and the progress
        /// label on load.
        /// </summary>
        public ProgressBar Userprogrssbar = new ProgressBar();
        public Label lblProgress = new Label();
        public Label lblUserCount = new Label();

        public string SelectedListBoxItem = String.Empty;
        #endregion Class level Variables

        #region Page layout

        /// <summary>
        /// Controls that InitializeComponent below builds in code, kept as fields so other members
        /// can reach them.
        /// </summary>
        internal Label lblDataColl;
        internal Label lblDataCollectionTime;
        internal Button btnRefreshUser;
        internal TextBox txtFindUser;
        internal Button btnSearchUser;
        internal Label lblSelectUsers;
        internal StackPanel ExchgReportPanel;
        internal ListBox UserSelection;
        internal ListBoxItem lstAlluser;
        internal AccessText AllUsers;
        internal ListBoxItem lstAdminRoleUsers;
        internal AccessText AdminRoleUsers;
        internal ListBoxItem lstUsersGroups;
        internal AccessText GroupUsers;
        internal ListBoxItem lstUserMobileDevices;
        internal AccessText MobileDeviceUsers;
        internal ListBoxItem lstUserAttributes;
        internal AccessText AttributesUsers;
        internal StackPanel ListViewPanel;
        internal ListView lvwSelectedConversation;
        internal GridView ObjGrd;
        internal CheckBox ChkSelectAll;
        internal Label lblNoobject;

        /// <summary>
        /// Builds the page tree in code: a 2x2 grid whose top row holds the collection-date header
        /// across both columns, with the category list in the lower left and the result list view
        /// in the lower right. The ListBoxItem container style attaches the hover handlers to the
        /// category items. The five categories are fixed ListBoxItems wrapping AccessText, and the
        /// "No objects found" label starts collapsed. It also subscribes Page_Loaded, which is why
        /// the constructor calls it first.
        /// </summary>
        private void InitializeComponent()
        {
            Loaded += Page_Loaded;

            Grid rootGrid = new Grid();
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            StackPanel headerPanel = new StackPanel { Orientation = Orientation.Horizontal };
            lblDataColl = new Label { Content = "Data collected on:" };
            lblDataCollectionTime = new Label();
            btnRefreshUser = new Button { Content = "Refresh" };
            txtFindUser = new TextBox { Width = 200 };
            btnSearchUser = new Button { Content = "Search" };
            headerPanel.Children.Add(lblDataColl);
            headerPanel.Children.Add(lblDataCollectionTime);
            headerPanel.Children.Add(btnRefreshUser);
            headerPanel.Children.Add(txtFindUser);
            headerPanel.Children.Add(btnSearchUser);
            Grid.SetRow(headerPanel, 0);
            Grid.SetColumnSpan(headerPanel, 2);
            rootGrid.Children.Add(headerPanel);

            ExchgReportPanel = new StackPanel();
            lblSelectUsers = new Label { Content = "Select Users" };
            UserSelection = new ListBox();
            UserSelection.SelectionChanged += UserSelection_SelectionChanged;

            Style itemStyle = new Style(typeof(ListBoxItem));
            itemStyle.Setters.Add(new EventSetter(UIElement.MouseEnterEvent, new MouseEventHandler(ListBoxItem_MouseEnter)));
            itemStyle.Setters.Add(new EventSetter(UIElement.MouseLeaveEvent, new MouseEventHandler(ListBoxItem_MouseLeave)));
            UserSelection.ItemContainerStyle = itemStyle;

            AllUsers = new AccessText { Text = "All Users" };
            lstAlluser = new ListBoxItem { Content = AllUsers };
            AdminRoleUsers = new AccessText { Text = "Admin Role Users" };
            lstAdminRoleUsers = new ListBoxItem { Content = AdminRoleUsers };
            GroupUsers = new AccessText { Text = "Users in Groups" };
            lstUsersGroups = new ListBoxItem { Content = GroupUsers };
            MobileDeviceUsers = new AccessText { Text = "Users with Mobile Devices" };
            lstUserMobileDevices = new ListBoxItem { Content = MobileDeviceUsers };
            AttributesUsers = new AccessText { Text = "Users by Attributes" };
            lstUserAttributes = new ListBoxItem { Content = AttributesUsers };
            UserSelection.Items.Add(lstAlluser);
            UserSelection.Items.Add(lstAdminRoleUsers);
            UserSelection.Items.Add(lstUsersGroups);
            UserSelection.Items.Add(lstUserMobileDevices);
            UserSelection.Items.Add(lstUserAttributes);

            ExchgReportPanel.Children.Add(lblSelectUsers);
            ExchgReportPanel.Children.Add(UserSelection);
            Grid.SetRow(ExchgReportPanel, 1);
            Grid.SetColumn(ExchgReportPanel, 0);
            rootGrid.Children.Add(ExchgReportPanel);

            ListViewPanel = new StackPanel();
            ChkSelectAll = new CheckBox { Content = "Select All" };
            ObjGrd = new GridView();
            lvwSelectedConversation = new ListView { View = ObjGrd };
            lblNoobject = new Label { Content = "No objects found", Visibility = Visibility.Collapsed };
            ListViewPanel.Children.Add(ChkSelectAll);
            ListViewPanel.Children.Add(lvwSelectedConversation);
            ListViewPanel.Children.Add(lblNoobject);
            Grid.SetRow(ListViewPanel, 1);
            Grid.SetColumn(ListViewPanel, 1);
            rootGrid.Children.Add(ListViewPanel);

            Content = rootGrid;
        }

        #endregion Page layout

        /// <summary>
        /// Only builds the layout; no database work happens here.
        /// </summary>
        public PgUserConversation()
        {
            InitializeComponent();
        }

        #region Page loading

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs first so that selections and refresh flags from an earlier visit do not carry
            // into this one.
            InvalidateControls();
            // Credentials are read on every load, so a change in Valuestore between visits is
            // picked up.
            UserName = Valuestore.UserName;
            Password = Valuestore.Password;
            // Clears any cursor override, such as the hand set by ListBoxItem_MouseEnter, that
            // could otherwise remain after navigation.
            Mouse.OverrideCursor = null;
        }


        /// <summary>
        /// Restores the page's starting state: Select All disabled, progress bar and label
        /// collapsed, and all refresh flags false.
        /// </summary>
        private void InvalidateControls()
        {
            ChkSelectAll.IsEnabled = false;
            lblProgress.Visibility = System.Windows.Visibility.Collapsed;
            Userprogrssbar.Visibility = System.Windows.Visibility.Collapsed;
            // These are static collections on the group-selection and attribute types, so they
            // outlive this page; nulling them drops selections left from an earlier use.
            UserGroupMain.SelectedGroupColl = null;
            UserAttributeMain.itemmappingList = null;

            RefreshAllUsers = false;
            RefreshAdminRoleUsers = false;
            RefreshGroupUsers = false;
            RefreshMobileDeviceUsers= false;
        }

        #endregion Page loading Ends

        #region Listbox development

        /// <summary>
        /// Toggles the Expander that directly contains the clicked TextBlock, and ignores a
        /// TextBlock with any other parent. A sender that is not a TextBlock throws on the Parent
        /// access, and the empty catch discards that exception.
        /// </summary>
        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var parentControl = (sender as TextBlock).Parent as Expander;
                if (parentControl != null)
                {
                    if (parentControl.IsExpanded)
                    {
                        parentControl.IsExpanded = false;
                    }
                    else
                    {
                        parentControl.IsExpanded = true;
                    }                 
                }
            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// Shows the hand cursor over a category item. For items that carry a Tag, it also reveals
        /// the Image that is the second child of the item's Grid content.
        /// </summary>
        private void ListBoxItem_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Hand;
                ListBoxItem listboxCatItem = sender as ListBoxItem;
                // Untagged items only change the cursor. A tagged item whose Content is not a Grid
                // makes the Children access throw, and the exception is logged.
                if (listboxCatItem.Tag != null)
                {
                    var listboxCategoryitemcontent = listboxCatItem.Content as Grid;
                    // At least two children are required because index 1 holds the image.
                    if (listboxCategoryitemcontent.Children.Count > 1)
                    {
                        (listboxCategoryitemcontent.Children[1] as Image).Visibility = System.Windows.Visibility.Visible;
                    }
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "lstMailSize_MouseEnter", ex.Message);
            }
        }
        /// <summary>
        /// Reverses ListBoxItem_MouseEnter: it clears the cursor override and sets the image to
        /// Hidden rather than Collapsed, so the image keeps its layout space and the item does not
        /// change size.
        /// </summary>
        private void ListBoxItem_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = null;
                ListBoxItem listboxCatItem = sender as ListBoxItem;
                if (listboxCatItem.Tag != null)
                {
                    var listboxCategoryitemcontent = listboxCatItem.Content as Grid;
                    if (listboxCategoryitemcontent.Children.Count > 1)
                    {
                        (listboxCategoryitemcontent.Children[1] as Image).Visibility = System.Windows.Visibility.Hidden;
                    }
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "lstMailSize_MouseLeave", ex.Message);
            }
        }

        /// <summary>
        /// Deselects every entry in lstItemUserCollection. If an exception is raised partway, it is
        /// logged, earlier entries stay deselected and later ones are left as they were.
        /// </summary>
        private void ClearSelection()
        {
            try
            {
                foreach (var itemName in lstItemUserCollection)
                {
                    itemName.IsSelected = false;
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "ClearSelection", ex.Message);
            }
        }

        #endregion Listbox development Ends

        #region User Events

        /// <summary>
        /// Resolves the connection from the ServerSettings XML under the folder from getLogFOlder.
        /// It then runs the Check method for the current Reports value, so the matching cache table
        /// exists and its session index and date are read.
        /// </summary>
        private void LoadExistingData()
        {
            SPOnlineReporter.DatabaseSettings dbConnection = new SPOnlineReporter.DatabaseSettings();
            string configurationFolder = getLogFOlder();
            // With a log folder F, the path is F, then the settings folder name, then
            // ServerSettings.XML, joined with backslashes.
            string connectionFolder = string.Format("{0}\\{1}\\{2}.XML", configurationFolder, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
            string connectionString = string.Empty;
            string serverInstance = string.Empty; string EncryptPassword = string.Empty; short dailogCheck = 0; ; short storageType = 0;

            // The tenant name from Valuestore is passed in, and the returned object replaces any
            // earlier Connection.
            Connection = dbConnection.GetSqlServerSettingsFromXML(connectionFolder, ref dailogCheck, ref connectionString, ref serverInstance, ref EncryptPassword, ref storageType, MailSuite.Support.Valuestore.TenantName);

            // A value outside 0 to 5 runs no Check method, so tableName and the header label keep
            // their current values.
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
        /// Reads all rows of the table named by the tableName field into recordsTable. The
        /// connection is loaded here only if none was set yet. TableCreate runs first so the table
        /// exists and sessionIndex and the date label are refreshed.
        /// </summary>
        public void EnumerateRecipients()
        {
            try
            {
                if (Connection == null)
                {
                    // Same settings lookup as in LoadExistingData.
                    SPOnlineReporter.DatabaseSettings dbConnection = new SPOnlineReporter.DatabaseSettings();
                    string configurationFolder = getLogFOlder();
                    string connectionFolder = string.Format("{0}\\{1}\\{2}.XML", configurationFolder, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                    string connectionString = string.Empty;
                    string serverInstance = string.Empty; string EncryptPassword = string.Empty; short dailogCheck = 0; ; short storageType = 0;
                    Connection = dbConnection.GetSqlServerSettingsFromXML(connectionFolder, ref dailogCheck, ref connectionString, ref serverInstance, ref EncryptPassword, ref storageType, MailSuite.Support.Valuestore.TenantName);
                }
                // Passes the tableName field, so a Check method must already have set it.
                TableCreate(tableName);

                // SQL Server names the table under the dbo schema, while OLE DB and SQLite use
                // only the bracketed name. A connection that matches none of the three types
                // leaves recordsTable unchanged.
                if (Connection.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection sqlConnection = (SqlConnection)Connection;
                    recordsTable = getRecordsFromSql(string.Format("[dbo].[{0}]", tableName), sqlConnection, "");
                }
                else if (Connection.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection oleConnection = (OleDbConnection)Connection;
                    recordsTable = getRecordsFromMdb(string.Format("[{0}]", tableName), oleConnection, "");
                }
                else if (Connection.ToString().ToLower().Contains("sqliteconnection"))
                {
                    SQLiteConnection sqlLiteConnection = (SQLiteConnection)Connection;
                    recordsTable = getRecordsFromSQLite(string.Format("[{0}]", tableName), sqlLiteConnection, "");
                }

            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateRecipients", ex.Message);
            }
        }

     

        /// <summary>
        /// Finds the suite's data folder. It uses the CommonDocuments location when settings.xml is
        /// absent from the config folder under CommonApplicationData, and otherwise the Location of
        /// the last AppdataFolder element in that file. It creates the config folder and the
        /// resulting folder when needed, logs any error, and returns whatever value it had reached.
        /// </summary>
        public static string getLogFOlder()
        {
            string logFolder = string.Empty;
            try
            {
                string appdataConfigAppFolder = string.Format("{0}\\{1}\\{2}\\{3}\\{4}",
                     Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                     "Pelvera", "Pelvera Office 365 Management Suite", "2x", "Config");
                // CreateDirectory also creates any missing parent folders, so the whole nested
                // path is built in one call.
                if (!System.IO.Directory.Exists(appdataConfigAppFolder))
                {
                    System.IO.Directory.CreateDirectory(appdataConfigAppFolder);
                }
                string appdataConfigFile = string.Format("{0}\\settings.xml", appdataConfigAppFolder);

                if (!File.Exists(appdataConfigFile))
                {
                    logFolder = string.Format("{0}\\{1}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite");
                }
                else
                {
                    // Each AppdataFolder element overwrites logFolder, so when there are several
                    // the last one wins; when there are none, logFolder stays empty.
                    var FolderInfo = from info in XDocument.Load(appdataConfigFile).Descendants("AppdataFolder")
                                     select info;
                    foreach (var Folder in FolderInfo)
                    {
                        try
                        {
                            // For an element with no Location child, Element returns null and
                            // reading Value throws; the error is logged for that element and the
                            // loop moves on.
                            logFolder = Folder.Element("Location").Value;
                        }
                        catch (Exception err)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "EvalSiteRead", err.Message);
                        }
                    }
                }
                // If logFolder is still empty, CreateDirectory throws an ArgumentException, the
                // outer catch logs it, and the empty string is returned.
                if (!Directory.Exists(logFolder))
                {
                    Directory.CreateDirectory(logFolder);
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "getlogfolder()", ex.Message);
            }
            return logFolder;
        }

        /// <summary>
        /// Each Check method stores its table name in the tableName field for EnumerateRecipients
        /// and then makes sure that table exists.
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

        private void CheckUsersinGroups()
        {
            tableName = "Cache_GroupUsers";
            TableCreate("Cache_GroupUsers");
        }

        private void CheckGroups()
        {
            tableName = "Cache_Groups";
            TableCreate("Cache_Groups");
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

        /// <summary>
        /// Makes sure the named cache table exists for the current provider. It then reads the
        /// highest Session Index into sessionIndex and the latest Current Date into
        /// dateCollectionTime, and shows that date in lblDataCollectionTime. When Reports is 5 the
        /// column set depends on the table name; otherwise every table gets the ten-column
        /// recipient schema. Any exception, including a null Connection, is logged and ends the
        /// method before the label is updated.
        /// </summary>
        private void TableCreate(string tableName)
        {
            try
            {
                // The provider is found from the connection's type name. A type that matches none
                // of the three branches skips straight to the label update, which then shows the
                // old date.
                if (Connection.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection oleConnection = (OleDbConnection)Connection;
                    // Open throws when the connection is already open, so the empty catch lets a
                    // connection left open by an earlier call be reused.
                    try { oleConnection.Open(); }
                    catch { }
                    // The fourth restriction is the table type, so GetSchema lists only tables and
                    // not views or system tables; column 2 of each row holds the table name.
                    String[] restrictions = { null, null, null, "TABLE" };
                    List<string> tableCollection = new List<string>();

                    foreach (DataRow schemainfo in oleConnection.GetSchema("Tables", restrictions).Rows)
                    {
                        try
                        {
                            tableCollection.Add(schemainfo.ItemArray[2].ToString());
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "TableCreate", ex.Message);
                        }
                    }
                    // Existence is checked here against the listed names, in place of a
                    // conditional CREATE TABLE, before a schema is chosen.
                    if (Reports == 5)
                    {
                        if (!tableCollection.Contains(tableName))
                        {
                            // Role members get a six-column schema without Context Login. The
                            // group tables add Created Date and Modified Date, mobile devices
                            // leave out Recipient Type, and the final branch is the full user
                            // schema with licence, service, location and logon columns.
                            if (tableName == "Cache_Admin_RoleMembers")
                            {
                                using (OleDbCommand cmd = new OleDbCommand(string.Format("CREATE TABLE [{0}] ([Display Name] LONGTEXT, [E-mail Address] LONGTEXT, [Role Name] LONGTEXT, [Role Member Type] LONGTEXT, [Session Index] integer, [Current Date] datetime)", tableName), oleConnection))
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }
                            else if (tableName == "Cache_Groups" || tableName == "Cache_AllGroups" || tableName == "Cache_GroupUsers")
                            {
                                using (OleDbCommand cmd = new OleDbCommand(string.Format("CREATE TABLE [{0}] ([Display Name] LONGTEXT, [E-mail Address] LONGTEXT, [Distinguished Name] LONGTEXT, [Alias] LONGTEXT, [Identity] LONGTEXT, [ObjectType] LONGTEXT, [Recipient Type] LONGTEXT, [Created Date] datetime, [Modified Date] datetime, [Session Index] integer,[Current Date] datetime, [Context Login] LONGTEXT)", tableName), oleConnection))
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }
                            else if (tableName == "Cache_MobileDevices")
                            {
                                using (OleDbCommand cmd = new OleDbCommand(string.Format("CREATE TABLE [{0}] ([Display Name] LONGTEXT, [E-mail Address] LONGTEXT, [Distinguished Name] LONGTEXT, [Alias] LONGTEXT, [Identity] LONGTEXT, [ObjectType] LONGTEXT, [Session Index] integer,[Current Date] datetime, [Context Login] LONGTEXT)", tableName), oleConnection))
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }
                            else if (tableName == "Cache_User_Mailbox")
                            {
                                using (OleDbCommand cmd = new OleDbCommand(string.Format("CREATE TABLE [{0}] ([Display Name] LONGTEXT, [E-mail Address] LONGTEXT, [Distinguished Name] LONGTEXT, [Alias] LONGTEXT, [Identity] LONGTEXT, [ObjectType] LONGTEXT, [Recipient Type] LONGTEXT, [Session Index] integer,[Current Date] datetime, [Context Login] LONGTEXT)", tableName), oleConnection))
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }
                            else
                            {
                                using (OleDbCommand cmd = new OleDbCommand(string.Format("CREATE TABLE [{0}] ([Display Name] LONGTEXT, [E-mail Address] LONGTEXT, [Distinguished Name] LONGTEXT, [Alias] LONGTEXT, [Identity] LONGTEXT, [ObjectType] LONGTEXT, [Recipient Type] LONGTEXT, [First Name] LONGTEXT, [Last Name] LONGTEXT, [Department] LONGTEXT, [Title] LONGTEXT, [Is Licensed] LONGTEXT, [Licenses] LONGTEXT, [Service Name] LONGTEXT, [Service Type] LONGTEXT, [Service Status] LONGTEXT, [City] LONGTEXT, [State] LONGTEXT, [Country] LONGTEXT, [Usage Location] LONGTEXT, [Created Date] datetime, [Last Password Change] datetime, [Last Logon] datetime, [Session Index] integer, [Current Date] datetime, [Context Login] LONGTEXT)", tableName), oleConnection))
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }
                        }
                    }
                    else
                    {
                        // For any Reports value other than 5, every table gets the same ten-column
                        // recipient schema.
                        if (!tableCollection.Contains(tableName))
                        {
                            using (OleDbCommand cmd = new OleDbCommand(string.Format("CREATE TABLE [{0}] ([Display Name] LONGTEXT, [E-mail Address] LONGTEXT, [Distinguished Name] LONGTEXT, [Alias] LONGTEXT, [Identity] LONGTEXT, [ObjectType] LONGTEXT, [Recipient Type] LONGTEXT, [Session Index] integer,[Current Date] datetime, [Context Login] LONGTEXT)", tableName), oleConnection))
                            {
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                    // On an empty table Max returns DBNull, so the int cast throws and
                    // sessionIndex keeps its previous value. Errors in this read and in the date
                    // read below are logged, not rethrown.
                    using (OleDbCommand cmd = new OleDbCommand(string.Format("SELECT Max([Session Index]) FROM [{0}]", tableName), oleConnection))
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

                    using (OleDbCommand cmd = new OleDbCommand(string.Format("SELECT Max([Current Date]) FROM [{0}]", tableName), oleConnection))
                    {
                        try
                        {
                            // A failed read leaves dateCollectionTime at its earlier value, which
                            // is the page's construction time if no read has succeeded yet.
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
                    SqlConnection sqlConnection = (SqlConnection)Connection;
                    // Reuses an already open connection in the same way as the OLE DB branch.
                    try { sqlConnection.Open(); }
                    catch { }
                    string querystring = string.Empty;
                    // The SQL Server statement wraps CREATE TABLE in a sysobjects name check, so
                    // it can run on every call; any existing object with that name skips creation.
                    if (Reports == 5)
                    {
                        if (tableName == "Cache_Admin_RoleMembers")
                        {
                            querystring = string.Format("If not exists (select name from sysobjects where name = '{0}') CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max), [Role Name] nvarchar(max), [Role Member Type] nvarchar(max), [Session Index] int, [Current Date] datetime)", tableName, tableName);
                        }
                        else if (tableName == "Cache_Groups" || tableName == "Cache_AllGroups" || tableName == "Cache_GroupUsers")
                        {
                            querystring = string.Format("If not exists (select name from sysobjects where name = '{0}') CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max),[Distinguished Name] nvarchar(max),[Alias] nvarchar(max), [Identity] nvarchar(max), [ObjectType] nvarchar(max), [Recipient Type] nvarchar(max), [Created Date] datetime, [Modified Date] datetime, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max))", tableName, tableName);
                        }
                        else if (tableName == "Cache_MobileDevices")
                        {
                            querystring = string.Format("If not exists (select name from sysobjects where name = '{0}') CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max),[Distinguished Name] nvarchar(max),[Alias] nvarchar(max), [Identity] nvarchar(max), [ObjectType] nvarchar(max), [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max))", tableName, tableName);
                        }
                        else if (tableName == "Cache_User_Mailbox")
                        {
                            querystring = string.Format("If not exists (select name from sysobjects where name = '{0}') CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max),[Distinguished Name] nvarchar(max),[Alias] nvarchar(max), [Identity] nvarchar(max), [ObjectType] nvarchar(max), [Recipient Type] nvarchar(max), [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max))", tableName, tableName);
                        }
                        else
                        {
                            // Same per-table column sets as the OLE DB branch, with nvarchar(max)
                            // in place of LONGTEXT and int for Session Index.
                            querystring = string.Format("If not exists (select name from sysobjects where name = '{0}') CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max),[Distinguished Name] nvarchar(max),[Alias] nvarchar(max), [Identity] nvarchar(max), [ObjectType] nvarchar(max), [Recipient Type] nvarchar(max),  [First Name] nvarchar(max), [Last Name] nvarchar(max), [Department] nvarchar(max), [Title] nvarchar(max), [Is Licensed] nvarchar(max), [Licenses] nvarchar(max), [Service Name] nvarchar(max), [Service Type] nvarchar(max), [Service Status] nvarchar(max), [City] nvarchar(max), [State] nvarchar(max), [Country] nvarchar(max), [Usage Location] nvarchar(max), [Created Date] datetime, [Last Password Change] datetime, [Last Logon] datetime, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max))", tableName, tableName);
                        }
                    }
                    else
                    {
                        querystring = string.Format("If not exists (select name from sysobjects where name = '{0}') CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max),[Distinguished Name] nvarchar(max),[Alias] nvarchar(max), [Identity] nvarchar(max), [ObjectType] nvarchar(max), [Recipient Type] nvarchar(max), [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max))", tableName, tableName);
                    }

                    using (SqlCommand cmd = new SqlCommand(querystring, sqlConnection))
                    {
                        cmd.ExecuteNonQuery();
                    }
                    // Unlike the OLE DB branch, failures in these two reads are ignored without
                    // logging; an empty table again leaves both values unchanged.
                    using (SqlCommand cmd = new SqlCommand(string.Format("SELECT Max([Session Index]) FROM [dbo].[{0}]", tableName), sqlConnection))
                    {
                        try
                        {
                            sessionIndex = (int)cmd.ExecuteScalar();
                        }
                        catch { };
                    }
                    using (SqlCommand cmd = new SqlCommand(string.Format("SELECT Max([Current Date]) FROM [dbo].[{0}]", tableName), sqlConnection))
                    {
                        try
                        {
                            dateCollectionTime = (DateTime)cmd.ExecuteScalar();
                        }
                        catch { };
                    }
                }
                else if (Connection.ToString().ToLower().Contains("sqliteconnection"))
                {
                    SQLiteConnection sqlLiteConnection = (SQLiteConnection)Connection;
                    try { sqlLiteConnection.Open(); }
                    catch { }
                    string querystring = string.Empty;
                    // SQLite supports CREATE TABLE IF NOT EXISTS directly. The format strings use
                    // only argument 1, which is the same table name.
                    if (Reports == 5)
                    {
                        if (tableName == "Cache_Admin_RoleMembers")
                        {
                            querystring = string.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar, [Role Name] nvarchar, [Role Member Type] nvarchar, [Session Index] int, [Current Date] datetime)", tableName, tableName);
                        }
                        else if (tableName == "Cache_Groups" || tableName == "Cache_AllGroups" ||  tableName == "Cache_GroupUsers")
                        {
                            querystring = string.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar,[Alias] nvarchar, [Identity] nvarchar, [ObjectType] nvarchar, [Recipient Type] nvarchar, [Created Date] datetime, [Modified Date] datetime, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar)", tableName, tableName);
                        }
                        else if (tableName == "Cache_MobileDevices")
                        {
                            querystring = string.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar,[Alias] nvarchar, [Identity] nvarchar, [ObjectType] nvarchar(max), [Session Index] int, [Current Date] datetime, [Context Login] nvarchar)", tableName, tableName);
                        }
                        else if (tableName == "Cache_User_Mailbox")
                        {
                            querystring = string.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar,[Alias] nvarchar, [Identity] nvarchar, [ObjectType] nvarchar, [Recipient Type] nvarchar, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar)", tableName, tableName);
                        }
                        else
                        {
                            querystring = string.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar,[Alias] nvarchar, [Identity] nvarchar, [ObjectType] nvarchar, [Recipient Type] nvarchar(max), [First Name] nvarchar(max), [Last Name] nvarchar, [Department] nvarchar, [Title] nvarchar,  [Is Licensed] nvarchar, [Licenses] nvarchar, [Service Name] nvarchar, [Service Type] nvarchar, [Service Status] nvarchar, [City] nvarchar, [State] nvarchar, [Country] nvarchar, [Usage Location] nvarchar, [Created Date] datetime, [Last Password Change] datetime, [Last Logon] datetime, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar)", tableName, tableName);
                        }
                    }
                    else
                    {
                        querystring = string.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar,[Alias] nvarchar, [Identity] nvarchar, [ObjectType] nvarchar, [Recipient Type] nvarchar, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar)", tableName, tableName);
                    }

                    using (SQLiteCommand cmd = new SQLiteCommand(querystring, sqlLiteConnection))
                    {
                        cmd.ExecuteNonQuery();
                    }
                    using (SQLiteCommand cmd = new SQLiteCommand(string.Format("SELECT Max([Session Index]) FROM [{0}]", tableName), sqlLiteConnection))
                    {
                        try
                        {
                            // SQLite results are parsed from text. On an empty table the result is
                            // DBNull, whose string is empty, so int.Parse throws and sessionIndex
                            // is kept.
                            sessionIndex = int.Parse(cmd.ExecuteScalar().ToString());
                        }
                        catch { };
                    }
                    using (SQLiteCommand cmd = new SQLiteCommand(string.Format("SELECT Max([Current Date]) FROM [{0}]", tableName), sqlLiteConnection))
                    {
                        try
                        {
                            // Current Date is parsed from its string form under the current
                            // culture; if parsing fails, the previous value is kept.
                            dateCollectionTime = DateTime.Parse(cmd.ExecuteScalar().ToString());
                        }
                        catch { };
                    }
                }
                // Dispatcher.Invoke runs the update on the page's thread and waits for it, so the
                // label can be set whether TableCreate is called from the UI thread or from a
                // worker.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    lblDataCollectionTime.Content = dateCollectionTime.ToString();
                }));
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "TableCreate", ex.Message);
            }
        }
        #endregion User Events

        private void UserSelection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
        }

        #region Background worker

        /// <summary>
        /// Runs GenerateData on the worker's thread, so any UI access inside it has to go through
        /// the dispatcher.
        /// </summary>
        private void backgroundworker_DoWork(object sender, DoWorkEventArgs e)
        {
            GenerateData();
        }

        private void backgroundworker_ProcessChanged(object sender, ProgressChangedEventArgs e)
        {
        }
        /// <summary>
        /// BackgroundWorker raises this event on the thread that started the worker. Recipients are
        /// reloaded only when UserSelectionColl holds entries, and HideProgressEx is called in both
        /// cases.
        /// </summary>
        private void backgroundworker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if(UserSelectionColl != null && UserSelectionColl.Count > 0 )
            {
                LoadExistingRecipients();
            }   
            HideProgressEx();
                                                             
        }

        #endregion
    }
}

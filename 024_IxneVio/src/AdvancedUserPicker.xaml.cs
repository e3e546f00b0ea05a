/*
 * Code-behind for a WPF window that lets the user pick recipients from locally cached directory
 * data. When the window loads, it resets controls, static selections and refresh flags, then shows
 * the option checkboxes that the public flags ask for. LoadExistingData opens the database
 * connection described in a settings XML file, and the Reports code chooses which cache table to
 * use; the Check methods record that table's name in tableName. EnumerateRecipients then reads
 * that table into recordsTable, using the reader that matches the connection's actual type, so
 * tableName must be set before it runs. Connection, tableName and recordsTable are the state these
 * methods share.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Pelvera.Office.Application;
using Pelvera.Office.Application.Validation;
using Pelvera.Office.Application.Messaging;
using System.IO;
using Pelvera.Office.Application.Logging;
using System.Windows.Input;
using System.ComponentModel;
using System.Data.Common;
using System.Timers;
using MailSuite.Support;
using System.Data.SQLite;
using System.Windows.Automation;
using System.Xml.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Net.Http;
using static IxneVio.UserAttributeMain;
using UserGroupMain = MailboxPermission.GroupSelectionDialog;
namespace IxneVio
{
    /// <summary>
    /// Interaction logic for AdvancedUserPicker.xaml
    /// </summary>
    public partial class AdvancedUserPicker : Window
    {
        private ListViewItem lstitem;
        public short Reports;
        private string totalCount = string.Empty;
        private DataTable recordsTable = new DataTable();
        /// <summary>
        /// Boxed as object and captured when the window is constructed, not when it loads.
        /// </summary>
        private object dateCollectionTime = DateTime.Now;
        public string UserName = string.Empty;
        public string Password = string.Empty;
        /// <summary>
        /// Holds whatever connection object GetSqlServerSettingsFromXML returns;
        /// EnumerateRecipients learns its concrete type from its ToString text.
        /// </summary>
        private object Connection;
        private int sessionIndex;
        private bool outlookUsers;
        public bool featurename;
        FetchLicense fetchLic = new FetchLicense();
        BackgroundWorker backGroundworker = new BackgroundWorker();
        BackgroundWorker backGroundworkerGroup = new BackgroundWorker();
        BackgroundWorker backGroundworkerRefresh = new BackgroundWorker();
        BackgroundWorker backGroundworkerAdmin = new BackgroundWorker();
        BackgroundWorker backGroundworkerMobile = new BackgroundWorker();
        BackgroundWorker backGroundworkerAttributes = new BackgroundWorker();
        /// <summary>
        /// Public dictionaries and lists keyed by string, presumably read by the code that opens
        /// this window after the picker closes.
        /// </summary>
        public Dictionary<string, string[]> UserCollection = new Dictionary<string, string[]>();
        public Dictionary<string, string[]> GroupCollection;
        public Dictionary<string, string[]> Recipientcollection;
        public List<ListviewCol> Listviewcollection = new List<ListviewCol>();
        Dictionary<string, string> roleswithusers = new Dictionary<string, string>();
        List<UsersInformation> userInfoColl = new List<UsersInformation>();
        List<SearchAttributeMapping> selectedAttributes = new List<SearchAttributeMapping>();
        UserAttributeMain Attributesselect = new UserAttributeMain();
        DataTable dbTableLicense = new DataTable();
        public Dictionary<string, string[]> GroupsCollection = new Dictionary<string, string[]>();

        /// <summary>
        /// Constructor
        /// </summary>
        public AdvancedUserPicker(bool SecurityImpact)
        {
            InitializeComponent();
            // Runs after InitializeComponent; the parameter is kept so it can be read later
            // through SecurityImpactfromUI.
            SecurityImpactfromUI = SecurityImpact;
        }

        private Pelvera.Office.Application.UI.ProcessStatusUpdater objStatusUpdater = new Pelvera.Office.Application.UI.ProcessStatusUpdater(true);
        public string SelectedListBoxItem = string.Empty;

        public bool UserPickerSelection;
        public bool ANDCondition;
        public bool ORCondition;
        #region window_events
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Collapses both option checkboxes and clears the refresh flags first, so only the
            // ODFiles and UseUsers checks below can make a checkbox visible again.
            InvalidateControls();

            pnlDateQuery.Visibility = System.Windows.Visibility.Collapsed;
            pnlNousers.Visibility = System.Windows.Visibility.Visible;
            sepNoUser.Visibility = System.Windows.Visibility.Visible;

            // The cast chain assumes btnOk's content is a StackPanel whose first child is an
            // AccessText; any other layout throws, the error is logged, and the caption keeps its
            // XAML value.
            try
            {
                ((btnOk.Content as StackPanel).Children[0] as AccessText).Text = "_Next";
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Window_Loaded", ex.Message);
            }

            // If neither flag is set, both checkboxes stay collapsed.
            if (ODFiles == true)
            {
                chkUseUsers.Visibility = System.Windows.Visibility.Collapsed;
                ChkincludeODfiles.Visibility = System.Windows.Visibility.Visible;
            }

            // Runs after the ODFiles check, so if both flags are true the users checkbox is shown
            // and the OneDrive files checkbox is hidden.
            if (UseUsers == true)
            {
                chkUseUsers.Visibility = System.Windows.Visibility.Visible;
                ChkincludeODfiles.Visibility = System.Windows.Visibility.Collapsed;
            }

            // Shows the number of items in the list when the window loads, for example "0 user(s)
            // found." if the list is empty.
            lblstatus.Content = string.Format("{0} user(s) found.", lvwSelectedUsers.Items.Count);
        }

        private void InvalidateControls()
        {
            ChkSelectAll.IsEnabled = false;
            btnSearchUser.IsEnabled = false;
            lblstatus.Visibility = System.Windows.Visibility.Visible;
            lblProgress.Visibility = System.Windows.Visibility.Collapsed;
            Userprogrssbar.Visibility = System.Windows.Visibility.Collapsed;
            lblLoadingText.Visibility = System.Windows.Visibility.Collapsed;
            chkUseUsers.Visibility = System.Windows.Visibility.Collapsed;
            ChkincludeODfiles.Visibility = System.Windows.Visibility.Collapsed;
            // These are static members of the group and attribute dialogs; nulling them stops
            // selections made in a previous picker session from carrying into this one.
            UserGroupMain.SelectedGroupColl = null;
            UserAttributeMain.itemmappingList = null;

            #region "Setting the refresh flag to false"
            // These public flags are cleared on every load, so a caller has to set them again
            // after the window has loaded.
            RefreshAllUsers = false;
            RefreshAdminRoleUsers = false;
            RefreshGroupUsers = false;
            RefreshMobileDeviceUsers = false;
            #endregion
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // If the TextBlock's parent is not an Expander, View is null and nothing happens;
                // a sender that is not a TextBlock throws, and the catch ignores the error.
                Expander View = (sender as TextBlock).Parent as Expander;
                if (View != null)
                {
                    if (View.IsExpanded)
                    {
                        View.IsExpanded = false;
                    }
                    else
                    {
                        View.IsExpanded = true;
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        private void ListBoxItem_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                // OverrideCursor applies to the whole application, not only this item, so
                // MouseLeave must reset it to null.
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;

                ListBoxItem item = sender as System.Windows.Controls.ListBoxItem;
                // Only items whose Tag is set get the hover icon; the second child of the item's
                // Grid is assumed to be an Image.
                if (item.Tag != null)
                {

                    Grid gridFileOptions = item.Content as Grid;

                    if (gridFileOptions.Children.Count > 1)
                    {
                        (gridFileOptions.Children[1] as System.Windows.Controls.Image).Visibility = System.Windows.Visibility.Visible;
                    }

                }
            }
            catch (Exception ex)
            {
                // Logged under a fixed module name and handler name rather than ModuleName.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("UserPickerMain", "lstMailSize_MouseEnter", ex.Message);
            }
        }

        private void ListBoxItem_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                // Resets the application-wide cursor override that MouseEnter set.
                System.Windows.Input.Mouse.OverrideCursor = null;

                ListBoxItem item = sender as System.Windows.Controls.ListBoxItem;
                if (item.Tag != null)
                {
                    Grid gridFileOptions = item.Content as Grid;

                    if (gridFileOptions.Children.Count > 1)
                    {
                        (gridFileOptions.Children[1] as System.Windows.Controls.Image).Visibility = System.Windows.Visibility.Hidden;
                    }

                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("UserPickerMain", "lstMailSize_MouseLeave", ex.Message);
            }
        }

        private void ClearSelection()
        {
            try
            {
                // If an exception interrupts the loop, it is logged and the remaining items keep
                // their selection.
                foreach (ListBoxItem LB in lstItemUserCollection)
                {
                    LB.IsSelected = false;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ClearSelection", ex.Message);
            }
        }

        private void LoadExistingData()
        {
            SPOnlineReporter.DatabaseSettings objDatabaseSettings = new SPOnlineReporter.DatabaseSettings();
            string appDataPath = getLogFOlder();
            // Builds the settings file path under the data folder; with a folder of C:\Data the
            // result is C:\Data\Pelvera Office 365 Management Suite Settings\ServerSettings.XML.
            string configPath1 = string.Format("{0}\\{1}\\{2}.XML", appDataPath, "Pelvera Office 365 Management Suite Settings", "ServerSettings");

            string host = string.Empty; string serverName = string.Empty;
            string columnPrefix = string.Empty;
            short databaseOption = 0; short serverMode = 0;

            // The ref locals receive settings values but are not read afterward; only the returned
            // connection object is kept.
            Connection = objDatabaseSettings.GetSqlServerSettingsFromXML(configPath1, ref databaseOption,
                                                                              ref host, ref serverName, ref columnPrefix,
                                                                              ref serverMode, Valuestore.TenantName);

            // Maps the report code to a cache table: 0 mailboxes, 1 mail users, 2 groups, 3 mail
            // contacts, 4 public folders, 5 user mailboxes. For any other value the connection is
            // loaded but tableName is left unchanged.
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


        private void EnumerateRecipients()
        {
            try
            {
                // Loads the connection the same way LoadExistingData does, so this method also
                // works if LoadExistingData was not called; tableName must still have been set by
                // one of the Check methods.
                if (this.Connection == null)
                {
                    SPOnlineReporter.DatabaseSettings objDatabaseSettings = new SPOnlineReporter.DatabaseSettings();
                    string appDataPath = getLogFOlder();
                    string configPath1 = string.Format("{0}\\{1}\\{2}.XML", appDataPath, "Pelvera Office 365 Management Suite Settings", "ServerSettings");

                    string host = string.Empty; string serverName = string.Empty;
                    string columnPrefix = string.Empty;
                    short databaseOption = 0; short serverMode = 0;

                    this.Connection = objDatabaseSettings.GetSqlServerSettingsFromXML(configPath1, ref databaseOption,
                                                                                      ref host, ref serverName, ref columnPrefix,
                                                                                      ref serverMode, Valuestore.TenantName);
                }

                TableCreate(tableName);

                // Each provider connection class returns its full type name from ToString, for
                // example "System.Data.SqlClient.SqlConnection", so the lower-cased name picks the
                // branch.
                if (this.Connection.ToString().ToLower().Contains("sqlconnection") == true)
                {
                    System.Data.SqlClient.SqlConnection objConnection = (System.Data.SqlClient.SqlConnection)this.Connection;
                    // SQL Server names the table with the dbo schema; the other two providers use
                    // only the bracketed table name.
                    recordsTable = getRecordsFromSql(string.Format("[dbo].[{0}]", tableName), objConnection, "");
                }
                else if (this.Connection.ToString().ToLower().Contains("oledbconnection") == true)
                {
                    System.Data.OleDb.OleDbConnection objConnection = (System.Data.OleDb.OleDbConnection)this.Connection;
                    recordsTable = getRecordsFromMdb(string.Format("[{0}]", tableName), objConnection, "");
                }
                else
                {
                    // Any connection that matched neither name is cast to SQLiteConnection; if the
                    // cast fails, the error is logged and recordsTable keeps its previous
                    // contents.
                    SQLiteConnection objConnection = (System.Data.SQLite.SQLiteConnection)this.Connection;
                    recordsTable = getRecordsFromSqlite(string.Format("[{0}]", tableName), objConnection, "");
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, so a caller cannot tell a failed read from a successful
                // one except through recordsTable.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateRecipients", ex.Message);
            }
        }

        public static string getLogFOlder()
        {
            string appDataPath = string.Empty;
            try
            {
                // Resolves to a path such as C:\ProgramData\Pelvera\Pelvera Office 365 Management
                // Suite\6x\Config, which is created if it is absent.
                string cacheSettingPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}",
                                          Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                          "Pelvera",
                                          "Pelvera Office 365 Management Suite",
                                          "6x",
                                          "Config");
                if (!Directory.Exists(cacheSettingPath))
                {
                    Directory.CreateDirectory(cacheSettingPath);
                }

                string settingfilepath = string.Format(@"{0}\settings.xml", cacheSettingPath);
                // Without a settings file, data goes to a fixed folder under the public Documents
                // folder.
                if (!File.Exists(settingfilepath))
                {
                    appDataPath = string.Format("{0}\\{1}",
                                            Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments),
                                          "Pelvera Office 365 Management Suite");

                }
                else
                {
                    XDocument settings_Readdoc = XDocument.Load(settingfilepath);
                    // Every AppdataFolder element is read in turn, so the last one with a Location
                    // child decides the path.
                    foreach (XElement xmlEle in settings_Readdoc.Descendants("AppdataFolder"))
                    {
                        try
                        {
                            // Element returns null when there is no Location child; reading Value
                            // then throws, and that element is logged and skipped.
                            appDataPath = xmlEle.Element("Location").Value;
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EvalSiteRead", ex.Message);
                        }
                    }
                }

                // The chosen folder is created if needed, so callers can build paths under it
                // straight away.
                if (!Directory.Exists(appDataPath))
                {
                    Directory.CreateDirectory(appDataPath);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getlogfolder()", ex.Message);
            }
            // On any failure the method returns the path it had resolved up to that point rather
            // than throwing.
            return appDataPath;
        }

        private void CheckMailUsers()
        {
            // Each Check method stores its table name in tableName, which EnumerateRecipients
            // later reads, and passes the same name to TableCreate.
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
        /// Public refresh switches that InvalidateControls sets to false whenever the window loads.
        /// </summary>
        public bool RefreshAllUsers;
        public bool RefreshAdminRoleUsers;
        public bool RefreshGroupUsers;
        public bool RefreshMobileDeviceUsers;
        public bool Chkincludeonedrivefiles; public bool IncludeOneDriveFiles;
        /// <summary>
        /// Read in Window_Loaded to show the OneDrive files checkbox; UseUsers takes precedence
        /// when both are set.
        /// </summary>
        public bool ODFiles;
        public bool UseUsers;
        public bool MailboxReport;
    }
}

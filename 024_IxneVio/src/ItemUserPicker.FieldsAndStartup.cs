/*
 * Holds the shared state of a user-picker window and sets up how it starts and where it reads
 * cached recipient data from. Window_Loaded first resets controls and static selections through
 * InvalidateControls, then shows or hides panels and check boxes based on the global report id and
 * the ODFiles and UseUsers flags. LoadExistingData resolves a settings file through getLogFOlder,
 * stores the resulting database connection in Connection, and picks a cache table by the Reports
 * code. EnumerateRecipients then reads that table into recordsTable using the provider that
 * matches the connection's type. The static tableName links these steps: a Check method or
 * LoadExistingData sets it before EnumerateRecipients reads it.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Windows;
using System.Data;
using System.Windows.Input;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data.SQLite;
using System.ComponentModel;
using System.Text.RegularExpressions;
using Pelvera.Office.Application.Actions;
using Pelvera.Office.Application.Logging;
using System.Security.AccessControl;
using System.Management.Automation.Runspaces;
using System.Management.Automation;
using Pelvera.Office.Application.UI;
using O365Planning.Common;
using MailExport;
using System.Windows.Interop;
using static IxneVio.UserAttributeMain;
using UserGroupMain = MailboxPermission.GroupSelectionDialog;

namespace IxneVio
{
    public partial class ItemUserPicker : Window
    {
        private string totalCount = string.Empty;
        /// <summary>
        /// Filled by EnumerateRecipients with the rows of the current cache table and replaced on
        /// each successful read; if the read throws, the previous contents stay.
        /// </summary>
        private DataTable recordsTable = new DataTable();
        private object dateCollectionTime = DateTime.Now;
        private bool isDateValid = true;
        public List<string> lstSelectedAttchFiles = new List<string>();
        /// <summary>
        /// MailSuite.Support.FetchLicense instance.  
        /// </summary>
        private MailSuite.Support.FetchLicense fetchLic = new MailSuite.Support.FetchLicense();

        private BackgroundWorker backGroundworker = new BackgroundWorker();
        private BackgroundWorker backGroundworkerGroup = new BackgroundWorker();
        private BackgroundWorker backGroundworkerRefresh = new BackgroundWorker();
        private BackgroundWorker backGroundworkerAdmin = new BackgroundWorker();
        private BackgroundWorker backGroundworkerMobile = new BackgroundWorker();
        private BackgroundWorker backGroundworkerAttributes = new BackgroundWorker();

        private System.Data.DataTable dbTableLicense = new System.Data.DataTable();
        public string UserName = string.Empty;
        public string Password = string.Empty;
        public Dictionary<string, string[]> UserCollection = new Dictionary<string, string[]>();
        public List<ListviewCol> Listviewcollection = new List<ListviewCol>();
        private List<UsersInformation> userInfoColl = new List<UsersInformation>();
        private List<SearchAttributeMapping> selectedAttributes = new List<SearchAttributeMapping>();
        private Dictionary<string, string> roleswithusers = new Dictionary<string, string>();
        private UserAttributeMain Attributesselect = new UserAttributeMain();

        public Dictionary<string, string[]> GroupsCollection = new Dictionary<string, string[]>();

        private ListViewItem lstitem;
        /// <summary>
        /// Selects the cache table in LoadExistingData: 0 mailbox, 1 mail users, 2 groups, 3 mail
        /// contacts, 4 public folders, 5 user mailboxes; any other value creates no table and
        /// leaves tableName unchanged.
        /// </summary>
        public short Reports = 0;
        /// <summary>
        /// Typed as object because it may hold a SqlConnection, an OleDbConnection or a
        /// SQLiteConnection, and EnumerateRecipients picks the provider from its type name.
        /// </summary>
        object Connection;

        int sessionIndex;

        bool outlookUsers = false;
        public bool featurename = false;
        public Dictionary<string, string[]> GroupCollection;
        public Dictionary<string, string[]> Recipientcollection;
        public bool UserPickerSelection = false;
        public bool ANDCondition = false;
        public bool ORCondition = false;
        /// <summary>
        /// These four refresh flags are set back to false by InvalidateControls each time the
        /// window loads.
        /// </summary>
        public bool RefreshAllUsers;
        public bool RefreshAdminRoleUsers;
        public bool RefreshGroupUsers;
        public bool RefreshMobileDeviceUsers;
        public bool Chkincludeonedrivefiles;
        public bool IncludeOneDriveFiles;
        public bool ODFiles;
        public bool UseUsers;
        /// <summary>
        /// Static, so it is shared by every instance, and the value passed to the most recently
        /// constructed window is the one in effect.
        /// </summary>
        private static bool SecurityImpactfromUI = false;
        public bool MailboxReport;
        public static string ModuleName = string.Empty;
        /// <summary>
        /// Static and shared across instances; it stays empty until a Check method runs, and a
        /// later window's choice overwrites an earlier one.
        /// </summary>
        private static string tableName = string.Empty;
        public static string TenantName;
        /// <summary>
        /// Static list walked by ClearSelection; if it is still null there, the loop throws and the
        /// exception is logged.
        /// </summary>
        public static List<ListBoxItem> lstItemUserCollection;

        Pelvera.Office.Application.UI.ProcessStatusUpdater objStatusUpdater = new Pelvera.Office.Application.UI.ProcessStatusUpdater(true);
        public string SelectedListBoxItem = string.Empty;


        public ItemUserPicker(bool SecurityImpact)
        {
            InitializeComponent();
            SecurityImpactfromUI = SecurityImpact;
        }

        /// <summary>
        /// Runs once the window is shown; resetting controls comes first so that the later
        /// visibility choices are not undone.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            InvalidateControls();
            MailSuite.Support.Valuestore.lstAttachmentfileDetails = new List<MailSuite.Support.AttachmentFileName>();
            pnlDateQuery.Visibility = Visibility.Collapsed;
            // MI12 and MI13 both show the folder and subfolder panels, and MI13 adds the
            // attachment file name panel; other ids use Hidden rather than Collapsed, so the three
            // panels keep their layout space.
            if (MailSuite.Support.Valuestore.ReportId == "MI12" || MailSuite.Support.Valuestore.ReportId == "MI13")
            {
                pnlFolderSelection.Visibility = Visibility.Visible;
                pnlSubFolderSelection.Visibility = Visibility.Visible;
                txtAttachmentDescription.Text = "Filter mail items based on the mail Sent / Received date:";
                if (MailSuite.Support.Valuestore.ReportId == "MI13")
                {
                    PnlAttachmentFileName.Visibility = Visibility.Visible;
                    txtAttachmentDescription.Text = "Filter mail items based on the mail Sent / Received date and attachment settings:";
                }
            } else
            {
                pnlFolderSelection.Visibility = Visibility.Hidden;
                pnlSubFolderSelection.Visibility = Visibility.Hidden;
                PnlAttachmentFileName.Visibility = Visibility.Hidden;
            }
            pnlNousers.Visibility = Visibility.Visible;
            sepNoUser.Visibility = Visibility.Visible;
            // Relies on the OK button's content being a StackPanel whose first child is an
            // AccessText; otherwise the cast fails, the error is logged, and loading continues
            // with the old caption. The underscore makes N the access key.
            try
            {
                ((((btnOk.Content as StackPanel).Children[0]) as AccessText)).Text = "_Next";
            }
            catch (Exception eA)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Window_Loaded", eA.Message);
            }
            // Both flags are checked in turn, so when both are true the UseUsers branch wins; when
            // neither is true, both check boxes stay collapsed as InvalidateControls left them.
            if (ODFiles == true)
            {
                chkUseUsers.Visibility = Visibility.Collapsed;
                ChkincludeODfiles.Visibility = Visibility.Visible;
            }
            if (UseUsers==true)
            {
                chkUseUsers.Visibility = Visibility.Visible;
                ChkincludeODfiles.Visibility = Visibility.Collapsed;
            }
            // displaying the user count in the label.
            lblstatus.Content = string.Format("{0} user(s) found.", lvwSelectedUsers.Items.Count);
        }
        /// <summary>
        /// Besides disabling search controls, it sets the static group and attribute selections to
        /// null, so choices held from an earlier picker do not carry into this one.
        /// </summary>
        private void InvalidateControls()
        {
            ChkSelectAll.IsEnabled = false;
            btnSearchUser.IsEnabled = false;
            lblstatus.Visibility = Visibility.Visible;
            lblProgress.Visibility = Visibility.Collapsed;
            Userprogrssbar.Visibility = Visibility.Collapsed;
            lblLoadingText.Visibility = Visibility.Collapsed;
            chkUseUsers.Visibility = Visibility.Collapsed;
            ChkincludeODfiles.Visibility = Visibility.Collapsed;
            UserGroupMain.SelectedGroupColl = null;
            UserAttributeMain.itemmappingList = null;
            RefreshAllUsers = false;
            RefreshAdminRoleUsers = false;
            RefreshGroupUsers = false;
            RefreshMobileDeviceUsers = false;
        }

        /// <summary>
        /// Toggles the Expander only when the clicked TextBlock's direct logical parent is that
        /// Expander; any other parent gives null and nothing happens, and a failed cast is
        /// swallowed without logging.
        /// </summary>
        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Expander exp = (((sender as TextBlock).Parent) as Expander);
                if (exp != null)
                {
                    if (exp.IsExpanded == true)
                    {
                        exp.IsExpanded = false;
                    }
                    else
                    {
                        exp.IsExpanded = true;
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Sets a process-wide cursor override that MouseLeave clears, and reveals the second child
        /// of the item's Grid only for items that have a Tag and more than one child.
        /// </summary>
        private void ListBoxItem_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Hand;
                ListBoxItem lstmailoption = (sender as ListBoxItem);
                if (lstmailoption.Tag!=null)
                {
                    Grid grd = (lstmailoption.Content as Grid);
                    if (grd.Children.Count>1)
                    {
                        (grd.Children[1] as Image).Visibility = System.Windows.Visibility.Visible;
                    }
                }
                
            }
            catch (Exception ex)
            { ErrorLog.ActiveErrorLogWriter.WriteToLog("UserPickerMain", "lstMailSize_MouseEnter", ex.Message); }
        }

        /// <summary>
        /// Uses Hidden rather than Collapsed so the image keeps its space and the item does not
        /// reflow as the pointer moves in and out.
        /// </summary>
        private void ListBoxItem_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = null;
                ListBoxItem lstmailoption = (sender as ListBoxItem);

                if (lstmailoption.Tag != null)
                {
                    Grid grd = (lstmailoption.Content as Grid);
                    if (grd.Children.Count > 1)
                    {
                        (grd.Children[1] as Image).Visibility = System.Windows.Visibility.Hidden;
                    }
                }
            }
            catch (Exception ex)
            { ErrorLog.ActiveErrorLogWriter.WriteToLog("UserPickerMain", "lstMailSize_MouseLeave", ex.Message); }
        }

        /// <summary>
        /// Only clears selection flags; the items stay in the list.
        /// </summary>
        private void ClearSelection()
        {
            try
            {
                foreach (ListBoxItem lstitem in lstItemUserCollection)
                {
                    lstitem.IsSelected = false;
                }
            }
            catch (Exception ex)
            { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ClearSelection", ex.Message); }
        }
        /// <summary>
        /// The local UserName shadows the public field, so the field is not changed here; of the
        /// values returned by the settings call, only the connection is kept.
        /// </summary>
        private void LoadExistingData()
        {
            SPOnlineReporter.DatabaseSettings Appsettings = new SPOnlineReporter.DatabaseSettings();
            string FolderURL = getLogFOlder();
            // Settings path example: "<data folder>\Pelvera Office 365 Management Suite
            // Settings\ServerSettings.xml".
            String FolderName = string.Format("{0}\\{1}\\{2}.XML", FolderURL, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
            string serverName = string.Empty;
            string sqlinstanceName = string.Empty, UserName = string.Empty;
            short Authenticationmode = 0, Server = 0;
            Connection = Appsettings.GetSqlServerSettingsFromXML(FolderName, ref Server, ref serverName, ref sqlinstanceName, ref UserName, ref Authenticationmode, MailSuite.Support.Valuestore.TenantName);

            // Each branch sets tableName and creates its cache table, so EnumerateRecipients can
            // run afterwards against the right table.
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
        /// Builds the connection the same way as LoadExistingData when none exists yet, then makes
        /// sure the table exists and reads it. Any failure, including a null connection after
        /// lookup, is only logged, and recordsTable keeps its old rows.
        /// </summary>
        private void EnumerateRecipients()
        {
            try
            {
                if (Connection == null)
                {
                    SPOnlineReporter.DatabaseSettings Appsettings = new SPOnlineReporter.DatabaseSettings();
                    string FolderURL = getLogFOlder();
                    String FolderName = string.Format("{0}\\{1}\\{2}.XML", FolderURL, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                    string serverName = string.Empty;
                    string sqlinstanceName = string.Empty, UserName = string.Empty;
                    short Authenticationmode = 0, Server = 0;
                    Connection = Appsettings.GetSqlServerSettingsFromXML(FolderName, ref Server, ref serverName, ref sqlinstanceName, ref UserName, ref Authenticationmode, MailSuite.Support.Valuestore.TenantName);

                }
                TableCreate(tableName);

                // Matches on the lower-cased type name: "System.Data.SqlClient.SqlConnection"
                // contains "sqlconnection", but "System.Data.SQLite.SQLiteConnection" becomes
                // "sqliteconnection", which does not, so SQLite falls through to the last branch.
                if (Connection.ToString().ToLower().Contains("sqlconnection"))
                {
                    System.Data.SqlClient.SqlConnection oConnection = (System.Data.SqlClient.SqlConnection)Connection;
                    // Only the SQL Server query qualifies the table with the dbo schema; the other
                    // two providers use the bare bracketed name. An empty filter string is passed
                    // to every reader.
                    recordsTable = getRecordsFromSql(string.Format(@"[dbo].[{0}]", tableName), oConnection, "");
                }

                else if (Connection.ToString().ToLower().Contains("oledbconnection"))
                {
                    System.Data.OleDb.OleDbConnection oOledbConnection = (System.Data.OleDb.OleDbConnection)Connection;
                    recordsTable = getRecordsFromMdb(string.Format(@"[{0}]", tableName), oOledbConnection, "");
                }
                else
                {
                    System.Data.SQLite.SQLiteConnection oSqlLiteConnection = (System.Data.SQLite.SQLiteConnection)Connection;
                    recordsTable = getRecordsFromSqlite(string.Format(@"[{0}]", tableName), oSqlLiteConnection, "");
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateRecipients", ex.Message);
            }
        }

        /// <summary>
        /// Returns the data folder: the public Documents folder when the config settings.xml is
        /// absent, otherwise the Location of the AppdataFolder entries, where the last one read
        /// wins. The folder is created when missing.
        /// </summary>
        public static string getLogFOlder()
        {
            string FolderName = string.Empty;
            try
            {
                string AppdataFolder = string.Format(@"{0}\{1}\{2}\{3}\{4}",
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!Directory.Exists(AppdataFolder))
                {
                    Directory.CreateDirectory(AppdataFolder);
                }
                string settingfilepath = string.Format(@"{0}\settings.xml", AppdataFolder);

                // The config directory is created above even on this fallback path, so it exists
                // after the first call.
                if (!System.IO.File.Exists(settingfilepath))
                {
                    FolderName = string.Format(@"{0}\{1}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite");
                }
                else
                {
                    XDocument xdoc = XDocument.Load(settingfilepath);
                    // An entry without a Location element makes .Value throw; that entry is logged
                    // and skipped, and the value from an earlier entry is kept.
                    foreach (var site in xdoc.Descendants("AppdataFolder"))
                    {
                        try
                        {
                            FolderName = site.Element("Location").Value;
                        }
                        catch (Exception ex)
                        { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EvalSiteRead", ex.Message); }
                    }
                }
                // If no entry supplies a location, FolderName is still empty and creating the
                // directory throws; this is caught below and an empty string is returned.
                if (!Directory.Exists(FolderName))
                {
                    Directory.CreateDirectory(FolderName);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getlogfolder()", ex.Message);
            }
            return FolderName;
        }

        /// <summary>
        /// Each Check method pairs the shared static tableName with creating that same table, so
        /// the name EnumerateRecipients reads always matches a table that has been created.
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
    }
}

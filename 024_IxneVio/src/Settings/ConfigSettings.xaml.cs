/*
 * A WPF settings window that shows one of seven settings panels picked from a side list, fills its
 * controls from stored database, tenant, Exchange server and SMTP settings when it loads, and
 * writes the database choice back when OK is pressed. Radio button handlers record the chosen
 * storage and SQL authentication mode as string tags in fields. StoreSQLSettingstoXML later turns
 * those tags into the numeric DBType and SqlAuthenticationMode values it writes, so the tags must
 * hold the user's choice before OK. The tenant and Exchange server lists are rebuilt from
 * DataTables by the two Refresh methods, both at load and after an add or delete. Most handlers
 * catch exceptions and write them to the error log under a method label instead of rethrowing.
 */
#region Namespaces
using Microsoft.Online.SharePoint.TenantAdministration;
using Microsoft.SharePoint.Client;
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using Pelvera.Office.Application;
using Pelvera.Office.Application.UI;
using Pelvera.Office.Application.Logging;
using Pelvera.Office.Application.WindowsManagement;
using MailSuite.Support;
using SPOnlineReporter;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using System.Data.SqlClient;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Web;


#endregion
 
namespace IxneVio.Settings
{ 
    /// <summary>
    /// ConfigSettings class implements methods and functionalities to manage 
    /// all Office 365 Management Suite Configuration Settings
    /// </summary>
    public partial class ConfigSettings : Window
    {
        /// <summary>
        /// Index that Window_Loaded applies to listMenu, so it picks the panel shown first: 0 opens
        /// Database Settings and 6 opens Other Settings, following the switch in
        /// listMenu_SelectionChanged.
        /// </summary>
        public int SelectedNode = 0;
        /// <summary>
        /// Set to true only after the OK path passes ValidateSQLSettings and the settings are
        /// written; Cancel sets it to false. This is a plain field, separate from
        /// Window.DialogResult.
        /// </summary>
        public bool Dialogresult = false;
        /// <summary>
        /// Holds a SqlServerAuthenticationModes value. GetSqlServerSettingsFromXML fills it at
        /// load, and StoreSQLSettingstoXML overwrites it from the SQLDatabasesettings tag; when the
        /// tag matches neither mode, the loaded value is kept.
        /// </summary>
        private short SqlAuthenticationMode = 0;
        private bool ShowAllModulesinModuleListing = false;
        public bool SiteUrlValidation = false;
        public bool AdminUrlValidation = false;
        private short CredentialKind = 0;
        public String SelectedExchangeServerFQDN { get; set; }
        public String SelectedExchangeUserName { get; set; }
        public String SelectedTenant { get; set; }
        public String SelectedModule { get; set; }
        public bool isRunning;
        public String ModuleName = "Configuration Settings";
        /// <summary>
        /// Storage tag, either "Application_Database" or "SQL", set only by
        /// rdbApplicationDB_Checked. While it is still empty, StoreSQLSettingstoXML leaves DBType
        /// at whatever value it already has.
        /// </summary>
        private String DatabaseSettings = String.Empty;
        /// <summary>
        /// Authentication tag, either "Windows_Authentication" or "SQL_Authentication".
        /// Window_Loaded seeds it with the Windows value, and rdbWindowsAuthentication_Checked
        /// replaces it later.
        /// </summary>
        private String SQLDatabasesettings = String.Empty;
        public Dictionary<String, String[]> dicTenantdetails;
        public const String APP_NODE = "Vmsauditnode";
        public const String CONFIG_SETTINGS_HEADER_STEP1 = "Welcome to Pelvera Office 365 Management Suite configuration settings.";
        public const String CONFIG_SETTINGS_SUBTITLE_STEP1 = "Select a setting from the list of settings to configure.";
        public const String CONFIG_SETTINGS_HEADER_STEP2 = "Other Settings";
        public const String CONFIG_SETTINGS_SUBTITLE_STEP2 = "Use the Other Settings to configure SMTP Server, Data Retention, Automated E-Mail and Module Listing settings. Data Retention Settings helps you to identify the duration until which the report data get retained. SMTP Server settings helps to specify SMTP name to be used for your outgoing mails, this name will appear on the 'From' field of your outgoing mails. Automated E-Mail Settings helps to categorize certain sender address as automated mail. Module Listing helps you to toggle between listing all modules and licensed modules.";
        public const String CONNECTION_MAN = "Exchange Credentials";
        public const String CONNECTION_MAN_HEADER = "Use the Exchange Credentials to manage Exchange User Names through Pelvera Office 365 Management Suite. Click Add to add a new Exchange User Name. Select an Exchange User Name in the list to Edit/Delete/Verify connection and connect to the Exchange Server.";
        /// <summary>
        /// Besides being the panel caption, this constant is passed as the first argument to
        /// GetTenantSettingsFromXML in RefreshTenantSettings, so editing the caption also changes
        /// what that lookup receives.
        /// </summary>
        public const String TENANT_MAN = "Tenant Settings";
        public const String TENANT_MAN_HEADER = "Use Tenant Settings to setup tenants for use within Pelvera Office 365 Management Suite. Click 'Add Tenant' button to add a new tenant. Select the tenant name in the list to Edit/Delete a tenant.";
        public const String SQL_SERV_HEADER = "Database Settings";
        public const String SQL_SERV_DESCRIPTION = "Select an option for storing the application data either in SQLite or SQL Server. If you choose SQL Server, enter a SQL Server name and the credential having sufficient privileges to connect, create and delete database.";
        public const String PROFILE_MANAGER = "User Connection Profiles";
        public const String PROFILE_MANAG_DESCRIP = "Pelvera Office 365 Management Suite can store user credential information as user profiles for Directory Servers using Windows Stored User Name and Passwords applet. To add a user profile, click Add. To delete a user profile, click Remove.";
        public const String PROXY_HEADER = "Proxy Settings";
        public const String PROXY_DESCRIPTION = "Pelvera Office 365 Management Suite can store proxy settings and credential to access Exchange Online.";
        public const String EXCHANGE_HEADER = "Exchange Online Settings";
        public const String EXCHANGE_DESCRIPTION = "Specify the Exchange Online Settings like User name and Password to view reports corresponding to given tenant.";
        public const String SHAREPOINT_HEADER = "SharePoint Online Settings";
        public const String SHAREPOINT_DESCRIPTION = "Specify the SharePoint Online settings like Site URL, User name and Password to view reports to given Site.";
        public const String ONEDRIVE_HEADER = "OneDrive Settings";
        public const String ONEDRIVE_DESCRIPTION = "Specify the OneDrive settings like admin URL, User name and Password to view reports to given Site.";
        public const String MIGRATION_PLANNING_HEADER = "Migration Planning Settings";
        public const String MIGRATION_PLANNING_DESCRIPTION = "Use this dialog to manage Exchange Server and Directory Server. Click Add Server to add a new Exchange Server and Directory Server. Select an Exchange Server and Directory Server in the list to Edit / Delete / Verify connection and connect to the selected Exchange Server and Directory Server.";
        List<CurrentSettings> mappingsList = new List<CurrentSettings>();
        /// <summary>
        /// This object is the window's DataContext; RefreshTenantSettings and
        /// LoadselectedDBSettings write tenant names, the SQL server name and the user name into it
        /// for the XAML bindings.
        /// </summary>
        public ConfigurationSettingsControlValues ConfigSettingsControl = new ConfigurationSettingsControlValues();
        /// <summary>
        /// The two Refresh methods replace this collection and TenantSettingsList with new
        /// instances instead of clearing them, so code holding an older reference does not see
        /// later rows.
        /// </summary>
        public ObservableCollection<ExchangeandDirectoryServer> ExchangeServer = new ObservableCollection<ExchangeandDirectoryServer>();
        public ObservableCollection<TenantSettings> TenantSettingsList = new ObservableCollection<TenantSettings>();
        Microsoft.SharePoint.Client.ClientContext context;
        Microsoft.SharePoint.Client.ClientContext ODcontext;
        bool BypassProxyOnLocal = false;
        ProcessStatusUpdater ProcessStatus;
        Dictionary<Int32, String[]> dicError;
        bool blnShowWizard = false;
        String ConStatus;
        private SqlConnection connnection;
        Dictionary<String, String[]> dicTentdetails;
        /// <summary>
        /// Holds a ServiceDBType value stored as a short. LoadDataBaseSettings reads it back from
        /// GetSqlServerSettingsFromXML, and StoreSQLSettingstoXML sets it from the DatabaseSettings
        /// tag before writing.
        /// </summary>
        short DBType = 2;
        String SqlUserName = String.Empty;
        String SqlPassword = String.Empty;
        String SqlServerName = String.Empty;
        String SmptServerName = String.Empty;
        String FromAddress = String.Empty;
        String EmailUserName = String.Empty;
        short ProxyKind = 1;
        String UDMinNumericValue = String.Empty;
        String ProxyAddress = String.Empty;
        String ProxyPort = String.Empty;
        String ProxyExceptions = String.Empty;
        String ProfileName = String.Empty;
        String ProfileDescription = String.Empty;
        String UserName = String.Empty;
        String Password = String.Empty;
        String Url = String.Empty;
        String Error = string.Empty;
        String ProfileUserName = String.Empty;
        String ProfilePassword = String.Empty;
        String strToSelectNodeTag = String.Empty;
        bool CurrentCredential = false;
        bool SpecificCredential = false;
        private string _eventid = string.Empty;
        private string strError = String.Empty;
        #region Events

        /// <summary>
        /// Constructor of ConfigSettings class
        /// </summary>
        public ConfigSettings()
        {
            InitializeComponent();
            // XAML bindings on this window resolve against ConfigSettingsControl, which is the
            // object the load and refresh methods write into.
            this.DataContext = this.ConfigSettingsControl;
            try
            {
                // Any failure to enable WinForms visual styles is swallowed, so the window still
                // opens without them.
                System.Windows.Forms.Application.EnableVisualStyles();
            }
            catch { }
        }

        /// <summary>
        /// Occurs when OK button is clicked
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // If validation fails, nothing below runs: no settings are written,
                // OK_Button_Click is not called and Dialogresult keeps its value.
                if (ValidateSQLSettings())
                {
                    
                    // The SQL settings are written before OK_Button_Click runs, so the database
                    // choice is already saved when the rest of the OK handling starts.
                    StoreSQLSettingstoXML();

                    OK_Button_Click(sender, e);

                    // This flag is set only after both the write and OK_Button_Click return
                    // without throwing; an exception before this point leaves it unchanged and is
                    // only logged.
                    Dialogresult = true;
                    // The stored Active Directory credential for Valuestore.UserName is removed on
                    // a successful OK. The existence check keeps Delete from running when no such
                    // entry is stored.
                    if (StoredCredential.Exists(Valuestore.UserName, StoredCredentialType.ActiveDirectory))
                    {
                        StoredCredential.Delete(Valuestore.UserName, StoredCredentialType.ActiveDirectory);
                    }
                }
            }
            catch (Exception ex)
            {
                // Log entries from this handler carry the label WriteServerSettingsintoXML, not
                // the handler's own name.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteServerSettingsintoXML", ex.Message);
            }



        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel writes nothing, so settings already saved by the Add, Edit and Delete server
            // buttons stay in place.
            Dialogresult = false;
            this.Close();
        }


        private void rdbApplicationDB_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // This reads IsChecked instead of relying on which event fired, so the else branch
                // handles any call made while the application-database button is not checked.
                if (rdbApplicationDB.IsChecked == true)
                {
                    // Choosing the built-in database disables the SQL panel and blanks its fields.
                    // A later OK therefore writes empty server and user names together with the
                    // SQLite type.
                    STPanelSQL.IsEnabled = false;
                    DatabaseSettings = "Application_Database";
                    txtSQLServerName.Text = string.Empty;
                    cmdSQLUserName.Text = string.Empty;
                    txtSQLPassword.Password = string.Empty;
                }
                else
                {
                    STPanelSQL.IsEnabled = true;
                    DatabaseSettings = "SQL";
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "rdbApplicationDB_Checked", ex.Message);
            }

        }

        /// <summary>
        /// Maps the two string tags to numeric values, trims the text fields and passes them to
        /// WriteToXmlSqlSettings with the ServerSettings.XML path. Example: tags "SQL" and
        /// "SQL_Authentication" with a server box holding " srv01 " write ServiceDBType.SQLServer,
        /// SQLAuthentication and "srv01". The password box is not part of this call.
        /// </summary>
        public void StoreSQLSettingstoXML()
        {
            try
            {
                if (DatabaseSettings == "Application_Database")
                {
                    DBType = (int)ServiceDBType.SQLite;
                }
                else if (DatabaseSettings == "SQL")
                {
                    DBType = (int)ServiceDBType.SQLServer;
                }
                // A tag that matches neither branch keeps the mode loaded from storage, as happens
                // with DBType above.
                if (SQLDatabasesettings == "Windows_Authentication")
                {
                    SqlAuthenticationMode = (int)SqlServerAuthenticationModes.WindowsAuthentication;
                }

                else if (SQLDatabasesettings == "SQL_Authentication")
                {
                    SqlAuthenticationMode = (int)SqlServerAuthenticationModes.SQLAuthentication;
                }
                SqlServerName = txtSQLServerName.Text.Trim();
                SqlUserName = cmdSQLUserName.Text.Trim();

                // ApplicationPath resolves the file name ServerSettings.XML to the location the
                // write call uses.
                String strPath = MailSuite.Support.Common.ApplicationPath("ServerSettings.XML");

                WriteToXmlSqlSettings(strPath, SqlServerName, SqlUserName, DBType, SqlAuthenticationMode);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "StoreSQLSettingstoXML", ex.Message);
            }
        }

        private void btnAddServer_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the add dialog modally with this window as owner, so the code below runs
                // only after the dialog closes.
                WndAddExchg EditExchange = new WndAddExchg();
                EditExchange.Title = "Add Server";
                EditExchange.ExchangeServerHeader.Text = "Add new Exchange Server and Directory Server";
                EditExchange.ExchangeServerDescription.Text = "The Exchange Server and Directory Server will be used to retrieve Exchange resource and Exchange organization information.";
                EditExchange.Owner = this;
                EditExchange.IsEdit = false;
                EditExchange.ShowDialog();
                // The server list is reloaded only when the dialog reports a successful
                // connection; if it was closed any other way, the list is left as it was.
                if (EditExchange.ConnectionStatus)
                {
                    RefreshExchangeServerSettings();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnAddServer_Click", ex.Message);
            }
        }

        private void btnEditServer_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Selected item: EditExchangeServer(0). No selection with two or more servers:
                // EditExchangeServer(-1). No selection with exactly one server: a warning. Empty
                // list: nothing happens. For example, three servers and no selection reach the -1
                // call.
                if (LstExchangeServers.SelectedItem != null)
                {
                    this.EditExchangeServer(0);
                }
                else if (LstExchangeServers.Items.Count > 0)
                {
                    if (LstExchangeServers.Items.Count > 1)
                    {
                        this.EditExchangeServer(-1);
                    }
                    else
                    {
                        MessageBox.Show("Select an Exchange Server to edit the selected server.", "Edit Server", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnEditServer_Click", ex.Message);
            }
        }

        private void btnDeleteServer_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (LstExchangeServers.SelectedItem != null)
                {
                    // The server's FQDN is shown in the confirmation and then used as the key for
                    // the deletion, after which the list is reloaded from storage.
                    ExchangeandDirectoryServer obj = ((ExchangeandDirectoryServer)LstExchangeServers.SelectedItem);
                    if (MessageBox.Show("Do you want to delete the Exchange Server '" + obj.Exchange_ServerNameFQDN + "'?", "Delete Server", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        O365Planning.Common.Common.DeleteExchangeServerSettingsintoXML(obj.Exchange_ServerNameFQDN);
                        RefreshExchangeServerSettings();
                    }
                }
                else
                {
                    MessageBox.Show("Select any Exchange server to delete.", "Delete Server", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnDeleteServer_Click", ex.Message);
            }
        }

        private void rdbWindowsAuthentication_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (rdbWindowsAuthentication.IsChecked == true)
                {
                    // The panel can still be null when this handler runs while the XAML is
                    // loading; in that case neither the panel nor the tag changes, and
                    // Window_Loaded seeds the tag later.
                    if (PnlSQLAuthentication != null)
                    {
                        PnlSQLAuthentication.IsEnabled = false;
                        SQLDatabasesettings = "Windows_Authentication";

                    }
                }
                else
                {
                    if (PnlSQLAuthentication != null)
                    {
                        PnlSQLAuthentication.IsEnabled = true;
                        SQLDatabasesettings = "SQL_Authentication";
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "rdbWindowsAuthentication_Checked", ex.Message);
            }

        }

        /// <summary>
        /// Occurs when Configuration Settings Window Loaded is called 
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The tag is seeded before LoadDataBaseSettings sets the radio buttons, so a saved
                // SQL Server setup without a matching tag still maps to Windows authentication on
                // OK.
                SQLDatabasesettings = "Windows_Authentication";
                // Setting the index raises listMenu_SelectionChanged, which shows the panel and
                // header for SelectedNode before any data is loaded.
                listMenu.SelectedIndex = SelectedNode;
                RefreshExchangeServerSettings();
                GetSMTPSErverSettings();
                // Loads the remaining settings; it runs last, so its tenant selection depends on
                // the grid that RefreshTenantSettings fills inside it.
                OfficeSuiteLoad();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Window_Loaded", ex.Message);
            }
        }

        private void OfficeSuiteLoad()
        {
            try
            {
                // Both validity flags start as true each time the window loads.
                SPValid = true;
                ODValid = true;
                GetDataRetention("");
                RefreshTenantSettings();
                LoadDataBaseSettings();
                LoadProfilesCmbox();
                GetModuleListingOption("");
                LoadSMTPServerSettings();
                // The order matters: RefreshTenantSettings must fill the tenant grid before the
                // selection code below walks its ItemsSource.
                LoadCurrentSettings(true);
                LoadExistingItems();
                // With no shared tenant name, the first row is selected; otherwise every row is
                // compared by name.
                if (String.IsNullOrEmpty(Valuestore.CommonTenantName))
                {
                    dgvTentantsdetials.SelectedIndex = 0;
                }
                else if (dgvTentantsdetials != null && dgvTentantsdetials.ItemsSource != null)
                {
                    int Index = 0;
                    // The loop does not stop at a match, so the last row with that name wins.
                    // Tenants [A, B, A] with CommonTenantName A select index 2. With no match, the
                    // selection is not changed. The cast assumes the rows are TenantSettings, as
                    // RefreshTenantSettings provides.
                    foreach (var item in dgvTentantsdetials.ItemsSource)
                    {
                        if (((TenantSettings)(item)).TenantName == Valuestore.CommonTenantName)
                        {
                            dgvTentantsdetials.SelectedIndex = Index;
                        }
                        Index++;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "OfficeSuiteLoad", ex.Message);
            }
        }

        private void LoadSMTPServerSettings()
        {
            try
            {
                // The text boxes are filled only when the lookup returns true; otherwise they keep
                // their current contents.
                if (MailSuite.Support.Common.GetSMTPServerSettingsFromXML("", ref SmptServerName, ref FromAddress, ref EmailUserName))
                {
                    txtSMTP.Text = SmptServerName;
                    txtFromAddress.Text = FromAddress;
                    drpEmailUserName.Text = EmailUserName;
                    ProfileManager Profilemanager = new ProfileManager();
                    // The password is looked up in the profile store under the e-mail user name,
                    // and it fills the password box only when a profile with that name exists.
                    if (Profilemanager.IsProfileExists(drpEmailUserName.Text))
                    {
                        System.Net.NetworkCredential Password = (System.Net.NetworkCredential)Profilemanager.GetNetworkCredential(drpEmailUserName.Text);
                        txtEmailPassword.Password = Password.Password;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures here are logged under the OfficeSuiteLoad label.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "OfficeSuiteLoad", ex.Message);
            }
        }

        public void LoadDataBaseSettings()
        {
            try
            {

                // The lookup fills the authentication mode, server, user, password and DBType
                // fields by reference. If it returns false, the built-in database option is
                // checked as the default.
                if (GetSqlServerSettingsFromXML("", ref SqlAuthenticationMode, ref SqlServerName, ref SqlUserName, ref SqlPassword, ref DBType))
                {
                    // A stored type of None leaves every control untouched, and so does any value
                    // outside the three handled types.
                    if (DBType == (int)ServiceDBType.None)
                    {
                    }
                    else if (DBType == (int)ServiceDBType.SQLServer)
                    {
                        // Only the radio buttons are set here; DatabaseSettings and
                        // SQLDatabasesettings, which StoreSQLSettingstoXML reads, change only
                        // through the radio handlers.
                        rdbSQLDB.IsChecked = true;
                        if (SqlAuthenticationMode == (int)SqlServerAuthenticationModes.WindowsAuthentication)
                        {
                            rdbWindowsAuthentication.IsChecked = true;
                        }
                        else
                        {
                            rdbSQLAuthentication.IsChecked = true;
                        }
                        // The fields are filled after the radio buttons are set, so the loaded
                        // server and user names remain in the boxes.
                        txtSQLServerName.Text = SqlServerName;
                        cmdSQLUserName.Text = SqlUserName;
                        txtSQLPassword.Password = SqlPassword;

                    }
                    else if (DBType == (int)ServiceDBType.SQLite)
                    {
                        rdbApplicationDB.IsChecked = true;
                    }
                }
                else
                {
                    rdbApplicationDB.IsChecked = true;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadDatabaseSettings", ex.Message);
            }
        }

        private void cmdSQLUserName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                String strKey = null;
                // Both null checks stop the password lookup when the combo box has no selected
                // item.
                if (cmdSQLUserName.SelectedItem != null)
                {
                    strKey = cmdSQLUserName.SelectedItem.ToString();
                    if (strKey != null)
                    {
                        // The password box is filled only for a user name that has a stored
                        // profile; otherwise the current password stays.
                        if (MailSuite.Support.ProfileManagerBase.IsProfileExist(strKey))
                        {
                            System.Net.NetworkCredential credential = (System.Net.NetworkCredential)MailSuite.Support.ProfileManagerBase.GetNetworkCredentials(strKey);
                            txtSQLPassword.Password = credential.Password;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "cmdSQLUserName_SelectionChanged", ex.Message);
            }

        }

        #endregion

        #region Methods

        private void listMenu_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            String strMethodName = "listMenu_SelectionChanged";
            try
            {
                // The panels may not exist yet when the selection changes during XAML loading;
                // this check skips the update until they do.
                if (pnlDatabaseSettings != null)
                {
                    // All seven panels are collapsed first, so exactly one is visible after a
                    // valid index.
                    pnlDatabaseSettings.Visibility = System.Windows.Visibility.Collapsed;
                    pnlTenantSettings.Visibility = System.Windows.Visibility.Collapsed;
                    pnlExchangeOnlineSettings.Visibility = System.Windows.Visibility.Collapsed;
                    pnlSPOnlineSettings.Visibility = System.Windows.Visibility.Collapsed;
                    pnlOneDriveSettings.Visibility = System.Windows.Visibility.Collapsed;
                    pnlMigrationPlanningSettings.Visibility = System.Windows.Visibility.Collapsed;
                    pnlOtherSettings.Visibility = System.Windows.Visibility.Collapsed;


                    switch (listMenu.SelectedIndex)
                    {
                        case 0:
                            pnlDatabaseSettings.Visibility = System.Windows.Visibility.Visible;
                            lblHeader.Text = SQL_SERV_HEADER;
                            lblheaderdescription.Text = SQL_SERV_DESCRIPTION;
                            break;
                        case 1:
                            pnlTenantSettings.Visibility = System.Windows.Visibility.Visible;
                            lblHeader.Text = TENANT_MAN;
                            lblheaderdescription.Text = TENANT_MAN_HEADER;
                            break;
                        case 2:
                            pnlExchangeOnlineSettings.Visibility = System.Windows.Visibility.Visible;
                            lblHeader.Text = EXCHANGE_HEADER;
                            lblheaderdescription.Text = EXCHANGE_DESCRIPTION;
                            break;
                        case 3:
                            pnlSPOnlineSettings.Visibility = System.Windows.Visibility.Visible;
                            lblHeader.Text = SHAREPOINT_HEADER;
                            lblheaderdescription.Text = SHAREPOINT_DESCRIPTION;
                            // The SharePoint authentication choice is reset to its first entry
                            // every time this panel is shown.
                            cmboSPOnlineAuthentication.SelectedIndex = 0;
                            break;
                        case 4:
                            pnlOneDriveSettings.Visibility = System.Windows.Visibility.Visible;
                            lblHeader.Text = ONEDRIVE_HEADER;
                            lblheaderdescription.Text = ONEDRIVE_DESCRIPTION;
                            break;
                        case 5:
                            pnlMigrationPlanningSettings.Visibility = System.Windows.Visibility.Visible;
                            lblHeader.Text = MIGRATION_PLANNING_HEADER;
                            lblheaderdescription.Text = MIGRATION_PLANNING_DESCRIPTION;
                            break;
                        case 6:
                            pnlOtherSettings.Visibility = System.Windows.Visibility.Visible;
                            lblHeader.Text = CONFIG_SETTINGS_HEADER_STEP2;
                            lblheaderdescription.Text = CONFIG_SETTINGS_SUBTITLE_STEP2;
                            break;
                        
                        // An index outside 0 to 6, such as -1 when the selection is cleared,
                        // leaves all panels collapsed and the header text unchanged.
                        default:
                            break;
                    }
                   
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, strMethodName, ex.Message);
            }
        }

        /// <summary>
        /// This method loads already selected SQL Server settings
        /// like SQL Server name, Authentication Mode, 
        /// user name if SQL Authentication mode is selected 
        /// </summary>
        private void LoadselectedDBSettings()
        {
            try
            {

                // Only the first row of the returned table is used; a null or empty table falls
                // back to the built-in database option.
                DataTable dtDatabaseSettings = O365Planning.Common.Common.GetDataBaseSettingsFromXML("SQL Server Settings", "");
                if (dtDatabaseSettings != null)
                {
                    if (dtDatabaseSettings.Rows.Count > 0)
                    {
                        // Any "Authentication Type" value other than "Application_Database" is
                        // treated as SQL Server.
                        if (dtDatabaseSettings.Rows[0]["Authentication Type"].ToString() == "Application_Database")
                        {
                            rdbApplicationDB.IsChecked = true;
                        }
                        else
                        {
                            rdbSQLDB.IsChecked = true;
                            // The server and user names are written to the bound
                            // ConfigSettingsControl, not straight to the controls.
                            ConfigSettingsControl.DatabaseSqlServerName = dtDatabaseSettings.Rows[0]["SQL Server Name"].ToString();
                            if (dtDatabaseSettings.Rows[0]["Authentication Mode"].ToString() == "Windows_Authentication")
                            {
                                rdbWindowsAuthentication.IsChecked = true;
                            }
                            else
                            {
                                rdbSQLAuthentication.IsChecked = true;
                                ConfigSettingsControl.DatabaseSqlUsername = dtDatabaseSettings.Rows[0]["User Name"].ToString();
                                if (MailSuite.Support.ProfileManagerBase.IsProfileExist(cmdSQLUserName.Text))
                                {
                                    // The password is read from the profile store under the row's
                                    // user name and placed in the password box.
                                    System.Net.NetworkCredential credential = (System.Net.NetworkCredential)MailSuite.Support.ProfileManagerBase.GetNetworkCredentials(dtDatabaseSettings.Rows[0]["User Name"].ToString());
                                    txtSQLPassword.Password = credential.Password;
                                }
                            }
                        }
                    }
                    else
                    {
                        rdbApplicationDB.IsChecked = true;
                    }
                }
                else
                {
                    rdbApplicationDB.IsChecked = true;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadselectedDBSettings", ex.Message);
            }
        }


        private void RefreshTenantSettings()
        {
            try
            {
                // The grid is unbound before the reload; when the table is null or empty it stays
                // unbound and shows no rows.
                dgvTentantsdetials.ItemsSource = null;
                DataTable dtTenantSettings = O365Planning.Common.Common.GetTenantSettingsFromXML(TENANT_MAN, "");
                if (dtTenantSettings != null)
                {
                    if (dtTenantSettings.Rows.Count > 0)
                    {
                        btnTenantEditTenant.IsEnabled = true;
                        btnTenantDeleteTenant.IsEnabled = true;
                        TenantSettingsList = new ObservableCollection<TenantSettings>();
                        // One TenantSettings is built per row. Two rows for tenants T1 and T2 give
                        // two grid entries and a TenantName list of [T1, T2].
                        for (int i = 0; dtTenantSettings.Rows.Count > i; i++)
                        {
                            TenantSettings tSetting = new TenantSettings();
                            tSetting.TenantName = dtTenantSettings.Rows[i]["TenantName"].ToString();
                            tSetting.TenantUserName = dtTenantSettings.Rows[i]["UserName"].ToString();
                            tSetting.Description = dtTenantSettings.Rows[i]["Description"].ToString();
                            tSetting.TenantId = dtTenantSettings.Rows[i]["TenantId"].ToString();
                            TenantSettingsList.Add(tSetting);
                        }
                        dgvTentantsdetials.ItemsSource = TenantSettingsList;
                        ConfigSettingsControl.TenantName = TenantSettingsList.Select(x => x.TenantName).ToList();
                    }
                    else
                    {
                        // With no tenants, the bound name list is set to null and the edit and
                        // delete buttons are disabled.
                        ConfigSettingsControl.TenantName = null;
                        btnTenantEditTenant.IsEnabled = false;
                        btnTenantDeleteTenant.IsEnabled = false;
                    }
                }
                else
                {
                    ConfigSettingsControl.TenantName = null;
                    btnTenantEditTenant.IsEnabled = false;
                    btnTenantDeleteTenant.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "RefreshTenantSettings", ex.Message);
            }
        }


        private void RefreshExchangeServerSettings()
        {
            try
            {
                LstExchangeServers.ItemsSource = null;
                DataTable dtServerSettings = O365Planning.Common.Common.GetServerSettingsFromXML("Exchange Server Settings", "");
                if (dtServerSettings != null)
                {
                    // The buttons are enabled as soon as a table comes back and are disabled again
                    // below if it has no rows.
                    btnEditServer.IsEnabled = true;
                    btnDeleteServer.IsEnabled = true;
                    if (dtServerSettings.Rows.Count > 0)
                    {
                        ExchangeServer = new ObservableCollection<ExchangeandDirectoryServer>();
                        for (int i = 0; dtServerSettings.Rows.Count > i; i++)
                        {
                            ExchangeServer.Add(new ExchangeandDirectoryServer()
                            {
                                Exchange_ServerNameFQDN = dtServerSettings.Rows[i]["Exchange Server FQDN"].ToString(),
                                Exchange_UserName = dtServerSettings.Rows[i]["Exchange Username"].ToString(),
                                Directory_ServerName = dtServerSettings.Rows[i]["Directory Server"].ToString(),
                                Directory_UserName = dtServerSettings.Rows[i]["Directory Username"].ToString()
                            });
                        }
                        // The list is rebound only when rows exist; with zero rows its ItemsSource
                        // stays null after the reset above.
                        LstExchangeServers.ItemsSource = ExchangeServer;
                    }
                    else
                    {
                        btnEditServer.IsEnabled = false;
                        btnDeleteServer.IsEnabled = false;
                    }
                }
                else
                {
                    btnEditServer.IsEnabled = false;
                    btnDeleteServer.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "RefreshExchangeServerSettings", ex.Message);
            }
        }
        #endregion
    }
}

/*
 * Runs the settings dialog. A tree of setting nodes on the left chooses which panel is brought to
 * the front on the right, and each panel is filled either from settings XML files or from static
 * values held elsewhere in the application. The constructor and the Load handler prepare state in
 * a fixed order: controls, retention value, SQL settings, first tree node, module listing option,
 * earlier tenant and credential values, then sites. Choosing a node re-reads the stored settings
 * for that node, so the panel shows what is on disk at that moment. Registry scans of installed
 * programs check that required components are present, and errors are written to the shared error
 * log rather than shown to the user.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using Pelvera.Office.Application.Configure;
using Pelvera.Office.Application.Logging;
using Pelvera.Office.Application.ActiveFileHandler;
using Pelvera.Office.Application.License;
using Pelvera.Office.Application.Export;
using Pelvera.Office.Application.CommonFacilities;
using Pelvera.Office.Application.UI;
using System.IO;


namespace IxneVio
{
    public partial class frmConfigurationSettings : Form
    {
        public frmConfigurationSettings()
        {
            // The controls must exist before anything below touches the form's fields or panels.
            InitializeComponent();

            // Loaded is set before the retention value is read, so it is already true while that
            // read runs.
            Loaded = true;
            GetDataRetention("");
            

            // Visual styles are turned on only after the controls are built, and any failure is
            // swallowed so the dialog still opens.
            try
            {
                System.Windows.Forms.Application.EnableVisualStyles();
            }
            catch
            {
            }
        }

        #region " Variable declaration "
        /// <summary>
        /// Header and description constants come in pairs; trvSettings_AfterSelect copies a pair
        /// into lblHeader and lblheaderdescription for the chosen node.
        /// </summary>
        public const string APP_NODE = "Vmsauditnode";
        public const string CONFIG_SETTINGS_HEADER_STEP1 = "Welcome to Pelvera Office 365 Management Suite configuration settings";
        public const string CONFIG_SETTINGS_SUBTITLE_STEP1 = "Select a setting from the list of settings to configure.";
        public const string CONFIG_SETTINGS_HEADER_STEP2 = "E-mail Settings";
        public const string CONFIG_SETTINGS_SUBTITLE_STEP2 = "Input a SMTP Server name to be used for your outgoing mails from Pelvera Office 365 Management Suite. The entered sender name will appear on the 'From' field of your outgoing mails";
        public const string CONNECTION_MAN = "Exchange Credentials";                   //Connection Manager Node
        public const string CONNECTION_MAN_HEADER = "Use the Exchange Credentials to manage Exchange User Names through Pelvera Office 365 Management Suite. Click Add to add a new Exchange User Name. Select an Exchange User Name in the list to Edit/Delete/Verify connection and connect to the Exchange Server";
        public const string TENANT_MAN = "Tenant Settings";
        public const string TENANT_MAN_HEADER = "Use Tenant Settings to setup tenants for use within Pelvera Office 365 Management Suite. Click 'Add' button to add a new tenant. Select the tenant name in the list to Edit/Delete a tenant";
        public const string SQL_SERV_HEADER = "Database Settings";
        public const string SQL_SERV_DESCRIPTION = "Select an option for storing the application data either in MS Access or SQL server. If you choose SQL server, enter a SQL server name and the credential having sufficient privileges to connect, create and delete database";
        public const string PROFILE_MANAGER = "User Connection Profiles";           //Profile Manager node
        public const string PROFILE_MANAG_DESCRIP = "Pelvera Office 365 Management Suite can store user credential information as user profiles for Directory Servers using Windows Stored User Name and Passwords applet. To add a user profile, click Add. To delete a user profile, click Remove";
        public const string PROXY_HEADER = "Proxy Settings";
        public const string PROXY_DESCRIPTION = "Pelvera Office 365 Management Suite can store proxy settings and credential to access Exchange Online.";
        public const string EXCHANGE_HEADER = "Exchange Online Settings";
        public const string EXCHANGE_DESCRIPTION = "Specify the Exchange Online Settings like User name and Password to view reports corresponding to given tenant";
        public const string SHAREPOINT_HEADER = "SharePoint Online Settings";
        public const string SHAREPOINT_DESCRIPTION = "Specify the SharePoint Online settings like Site URL, User name and Password to view reports to given Site.";
        public const string ONEDRIVE_HEADER = "OneDrive Settings";
        public const string ONEDRIVE_DESCRIPTION = "Specify the OneDrive settings like admin URL, User name and Password to view reports to given Site.";

        /// <summary>
        /// A public map from a string key to a string array, open to code outside the form.
        /// </summary>
        public Dictionary<string, string[]> dicTenantdetails = new Dictionary<string, string[]>();
        private string ModuleName = "frmConfigurationSettings";
        /// <summary>
        /// Storage type chosen in the database panel: 0 selects MS Access, 1 selects SQL Server and
        /// 2 selects SQLite. The starting value 2 matches the SQLite fallback used when no settings
        /// can be read.
        /// </summary>
        private short DBType = 2;
        /// <summary>
        /// Set by reference from the SQL settings XML; 0 checks the Windows authentication option,
        /// and any other value checks SQL authentication.
        /// </summary>
        private short SqlAuthenticationMode;
        private string SqlUserName = string.Empty;
        private string SqlPassword = string.Empty;
        private string SqlServerName = string.Empty;
        /// <summary>
        /// Filled by reference when the e-mail node is opened, and then copied into the two text
        /// boxes.
        /// </summary>
        private string SmptServerName = string.Empty;
        private string FromAddress = string.Empty;
        private short ProxyKind = 1;
        private string ProxyAddress = string.Empty;
        private string ProxyPort = string.Empty;
        private string ProxyExceptions = string.Empty;
        private string ProfileName = string.Empty;
        private string ProfileDescription = string.Empty;
        private string UserName = string.Empty;
        private string Password = string.Empty;
        private string Url = string.Empty;
        private short CredentialKind;
        private string Error = string.Empty;
        private string ProfileUserName = string.Empty;
        private string ProfilePassword = string.Empty;
        /// <summary>
        /// Separate client contexts are kept for SharePoint and for OneDrive.
        /// </summary>
        private Microsoft.SharePoint.Client.ClientContext context = null;
        private Microsoft.SharePoint.Client.ClientContext ODcontext = null;
        private bool BypassProxyOnLocal;
        private string strToSelectNodeTag = string.Empty;
        private string _eventid = string.Empty;
        private string strError = String.Empty;
        private ProcessStatusUpdater ProcessStatus;
        public UpdateCallback ProcssUpdater;
        private Dictionary<int, string[]> dicError = new Dictionary<int, string[]>(); // Which stores a Validation errors
        private bool blnShowWizard = false;
        private string ConStatus = null;
        private System.Data.SqlClient.SqlConnection connnection;
        /// <summary>
        /// A second private map; it is a different object from the public dicTenantdetails.
        /// </summary>
        Dictionary<string, string[]> dicTentdetails = new Dictionary<string, string[]>();
        private bool CurrentCredential = false;
        private bool SpecificCredential = false;
        #endregion

        #region " Controls "
        private System.ComponentModel.IContainer components;
        public System.Windows.Forms.TreeView trvSettings;
        /// <summary>
        /// Panels for each tree node are stacked on top of each other; trvSettings_AfterSelect
        /// shows one by calling BringToFront on it.
        /// </summary>
        internal System.Windows.Forms.Panel pnlSQL;
        internal System.Windows.Forms.Panel pnlEmpty;
        internal System.Windows.Forms.Label lblemptydetails;
        public System.Windows.Forms.ToolStripButton RemoveProfile;
        public System.Windows.Forms.ToolStripSeparator ToolStripSeparator1;
        public System.Windows.Forms.ColumnHeader ColumnHeader1;
        internal System.Windows.Forms.HelpProvider HelpProvider1;
        public System.Windows.Forms.ColumnHeader ColumnHeader2;
        internal System.Windows.Forms.ToolTip ToolTip2;
        internal System.Windows.Forms.ToolStripButton AddProfile;
        public System.Windows.Forms.ToolStrip ProfileToolStrip;
        internal System.Windows.Forms.Label lblsampleemail;
        internal System.Windows.Forms.TextBox txtFromAddress;
        internal System.Windows.Forms.Panel pnlEmailSettings;
        internal System.Windows.Forms.Label lblemailaddress;
        internal System.Windows.Forms.TextBox txtSmptServerName;
        internal System.Windows.Forms.Label lblEmailDescription;
        internal System.Windows.Forms.Label lblServerName;
        internal System.Windows.Forms.Label lblServerDescription;
        internal System.Windows.Forms.Panel pnlProfileManager;
        public System.Windows.Forms.ListView lstProfiles;
        internal System.Windows.Forms.Button Cancel_Button;
        internal System.Windows.Forms.ToolTip ToolTip1;
        internal System.Windows.Forms.Panel Panel3;
        internal System.Windows.Forms.Label lblHeader;
        public System.Windows.Forms.Label lblheaderdescription;
        internal System.Windows.Forms.Panel pnlConMGR;
        internal System.Windows.Forms.DataGridView dgConnections;
        internal System.Windows.Forms.ToolStrip ConMgrOptions;
        public System.Windows.Forms.ToolStripButton newconnection;
        internal System.Windows.Forms.ToolStripSeparator ToolStripSeparator2;
        public System.Windows.Forms.ToolStripButton editconnection;
        internal System.Windows.Forms.ToolStripSeparator ToolStripSeparator3;
        public System.Windows.Forms.ToolStripButton deleteconnection;
        internal System.Windows.Forms.ToolStripSeparator ToolStripSeparator4;
        internal System.Windows.Forms.ToolStripButton Connect;
        private System.Windows.Forms.DataGridViewTextBoxColumn Password1;
        private System.Windows.Forms.Panel pnlProxySettings;
        private System.Windows.Forms.ComboBox cmbProfile;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.RadioButton radioButton5;
        private System.Windows.Forms.RadioButton rbtLogonCred;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.RadioButton rbtManualProxy;
        private System.Windows.Forms.RadioButton rbtIEProxy;
        private System.Windows.Forms.RadioButton rbtNoProxy;
        private System.Windows.Forms.Label lblPxySts;
        private System.Windows.Forms.Panel pnlProfile;
        private System.Windows.Forms.Panel pnlManualProxy;
        internal System.Windows.Forms.Label lblColonText;
        private System.Windows.Forms.CheckBox checkBox1;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox txtProxyExceptions;
        private System.Windows.Forms.TextBox txtProxyPort;
        private System.Windows.Forms.TextBox txtProxyAddress;
        private System.Windows.Forms.DataGridViewTextBoxColumn UsrNme;
        private System.Windows.Forms.DataGridViewTextBoxColumn pws;
        private System.Windows.Forms.DataGridViewTextBoxColumn ConnectionStatus;
        internal System.Windows.Forms.TextBox txtSQLPassword;
        internal System.Windows.Forms.ComboBox cboSQLUserName;
        internal System.Windows.Forms.Label Label4;
        internal System.Windows.Forms.Label Label3;
        internal System.Windows.Forms.RadioButton optSqlAuth;
        internal System.Windows.Forms.RadioButton optWinAuth;
        internal System.Windows.Forms.Label Label2;
        internal System.Windows.Forms.PictureBox PictureBox2;
        internal System.Windows.Forms.TextBox txtSQLSerName;
        internal System.Windows.Forms.Label lblsqleg;
        internal System.Windows.Forms.Label lblSqlServer;
        private System.Windows.Forms.RadioButton rbtsql;
        private System.Windows.Forms.RadioButton rbtmsaccss;
        private System.Windows.Forms.GroupBox gpsql;
        private System.Windows.Forms.Panel pnlTenant;
        internal System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStrip toolStrip3;
        private System.Windows.Forms.ToolStripLabel toolStripLabel2;
        private System.Windows.Forms.DataGridView dgvTentantsdetials;
        private System.Windows.Forms.Panel pnltntdetails;
        private System.Windows.Forms.Panel panel6;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel panel7;
        private System.Windows.Forms.Panel panel8;
        private System.Windows.Forms.Panel panel11;
        private System.Windows.Forms.Panel panel9;
        private System.Windows.Forms.Panel panel10;
        private System.Windows.Forms.Panel panel12;
        private System.Windows.Forms.Panel panel13;
        private System.Windows.Forms.Panel pnlExchgSettings;
        private System.Windows.Forms.ComboBox drpTenantName;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.TextBox txtExchgConnURL;
        private System.Windows.Forms.Panel pnlSPSettings;
        private System.Windows.Forms.ComboBox drpSPTenantName;
        private System.Windows.Forms.Label label19;
        private System.Windows.Forms.Label label18;
        private System.Windows.Forms.TextBox txtSPPassword;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.ComboBox drpSPUserName;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.ComboBox drpSPAuthentication;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Button btnSPAddProfile;
        private System.Windows.Forms.Button btnExchgAddProfile;
        private System.Windows.Forms.ComboBox drpExchgUserName;
        private System.Windows.Forms.Panel panel14;
        private System.Windows.Forms.ComboBox drpSPURL;
        private System.Windows.Forms.ErrorProvider errorProvider1;
        private System.Windows.Forms.ImageList imageList1;
        internal System.Windows.Forms.ImageList ImgConfigsettings;
        public System.Windows.Forms.ToolStripButton toolStripButton1;
        internal System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        public System.Windows.Forms.ToolStripButton tpbtnedit;
        internal System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
        public System.Windows.Forms.ToolStripButton tsbtndelete;
        internal System.Windows.Forms.PictureBox pictureBox3;
        internal System.Windows.Forms.Button OK_Button;
        private System.Windows.Forms.Panel pnlDataRetention;
        private System.Windows.Forms.Label label20;
        private System.Windows.Forms.NumericUpDown UDMin;
        private System.Windows.Forms.Label label21;
        private System.Windows.Forms.Label label22;
        private System.Windows.Forms.Panel pnlODSettings;
        private System.Windows.Forms.Panel panel15;
        private System.Windows.Forms.ComboBox drpODURL;
        private System.Windows.Forms.Label label23;
        private System.Windows.Forms.Label label24;
        private System.Windows.Forms.Label label27;
        private System.Windows.Forms.Label label26;
        private System.Windows.Forms.ComboBox drpODUserName;
        private System.Windows.Forms.ComboBox drpODTenantName;
        private System.Windows.Forms.Button btnODAddProfile;
        private System.Windows.Forms.Label label25;
        private System.Windows.Forms.TextBox txtODPassword;
        private System.Windows.Forms.Panel pnlModuleListing;
        private System.Windows.Forms.RadioButton rdbLicensedModules;
        private System.Windows.Forms.RadioButton rdbAllMOdules;
        private System.Windows.Forms.RadioButton rbtSqlLite;
        private System.Windows.Forms.Label label28;
        private System.Windows.Forms.ComboBox drpODAuthentication;
        private System.Windows.Forms.RadioButton rdbMFA;
        private System.Windows.Forms.RadioButton rdbSFA;
        private System.Windows.Forms.Panel pnlSFA;
        #endregion

        /// <summary>
        /// Which specifies what kind of noded should be selected from the tree view
        /// </summary>

        public string ToSelectNodeTag
        {
            // Only stores the value in strToSelectNodeTag; setting it does not change the tree's
            // selection by itself.
            get { return strToSelectNodeTag; }
            set { strToSelectNodeTag = value; }
        }

        /// <summary>
        /// Which stores a specific event id information to highlight the exact row while opening the configuration settings dialog
        /// </summary>
        public string EventId
        {
            // Only stores the value in _eventid.
            get { return _eventid; }
            set { _eventid = value; }
        }


        /// <summary>
        /// Which specifies the configuration settings should be shown as a wizard or not
        /// </summary>
        public bool ShowWizard
        {
            // Only stores the value in blnShowWizard.
            get { return blnShowWizard; }
            set { blnShowWizard = value; }
        }

        private void frmConfigurationSettings_Load(object sender, System.EventArgs e)
        {
            try
            {
                SPValid = true;
                ODValid = true;

                // The SQL credential inputs start disabled before LoadSqlSettings runs, so
                // anything that method enables takes effect after this.
                cboSQLUserName.Enabled = false;
                txtSQLPassword.Enabled = false;
                // All nodes are expanded first, so child nodes are visible before the first node
                // is selected.
                trvSettings.ExpandAll();
                LoadProfilesCmbox();
                LoadSqlSettings();
                // Setting SelectedNode raises AfterSelect, which fills and shows the tenant panel.
                // An empty tree throws here, and the catch below then skips every later step.
                trvSettings.SelectedNode = trvSettings.Nodes[0];
                // An empty path makes GetModuleListingOption read ServerSettings.XML from the
                // application path and set the module radio buttons from it.
                GetModuleListingOption("");

                // Earlier tenant, user and site values are copied into the panels after the tree
                // selection and module read have run.
                LoadExistingItems();

                LoadSites(true);
            
            }
            catch (Exception ex)
            {
                // One failure here ends the whole load sequence; the steps that were not reached
                // keep the controls' designer defaults.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("frmconfigurationsettings", "frmConfigurationSettings_Load", ex.Message);
            }
        }
        /// <summary>
        /// Reads the module listing choice from the tblProxyServerSettings table in a settings XML
        /// file, checks the matching radio button and updates the static ShowAllModules flag.
        /// Returns true only when the file exists and the table has at least one row; otherwise the
        /// radio buttons stay as they were.
        /// </summary>
        private bool GetModuleListingOption(string XMLFilePath)
        {
            bool blnsucess = false;

            try
            {
                DataSet ds = new DataSet();
                // These columns describe the table's shape only until the read below replaces the
                // reference with the table loaded from the file.
                DataTable dtSMTPSettings = new DataTable("tblProxyServerSettings");

                DataColumn dcProxyKind = new DataColumn("ProxyKind");
                dtSMTPSettings.Columns.Add(dcProxyKind);

                dcProxyKind = new DataColumn("ProxyAddress");
                dtSMTPSettings.Columns.Add(dcProxyKind);

                dcProxyKind = new DataColumn("ProxyPort");
                dtSMTPSettings.Columns.Add(dcProxyKind);

                dcProxyKind = new DataColumn("ProxyExceptions");
                dtSMTPSettings.Columns.Add(dcProxyKind);

                dcProxyKind = new DataColumn("ProxyByPassLocal");
                dtSMTPSettings.Columns.Add(dcProxyKind);

                dcProxyKind = new DataColumn("CredentialKind");
                dtSMTPSettings.Columns.Add(dcProxyKind);

                dcProxyKind = new DataColumn("ProfileName");
                dtSMTPSettings.Columns.Add(dcProxyKind);

                dcProxyKind = new DataColumn("CurrentCredential");
                dtSMTPSettings.Columns.Add(dcProxyKind);

                dcProxyKind = new DataColumn("SpecificCredential");
                dtSMTPSettings.Columns.Add(dcProxyKind);
                dcProxyKind = new DataColumn("DataRetention");
                dtSMTPSettings.Columns.Add(dcProxyKind);
                try
                {

                    // An empty or null path falls back to ServerSettings.XML under the application
                    // path.
                    if (string.IsNullOrEmpty(XMLFilePath))
                    {
                        XMLFilePath = MailSuite.Support.Common.ApplicationPath("ServerSettings.XML");
                    }
                    // A missing file skips the read, so the method returns false and nothing on
                    // the form changes.
                    if (File.Exists(XMLFilePath) == true)
                    {
                        ds.ReadXml(XMLFilePath);
                        // The lookup is by table name; it gives null when the file has no such
                        // table, and the method then returns false.
                        dtSMTPSettings = ds.Tables["tblProxyServerSettings"];

                        if (dtSMTPSettings != null && dtSMTPSettings.Rows.Count > 0)
                        {
                            // Every row is applied in turn, so the last row decides. For example,
                            // rows "all" then "licensed" end with the licensed option checked and
                            // ShowAllModules false.
                            foreach (DataRow dr in dtSMTPSettings.Rows)
                            {
                                // The match is exact and case-sensitive: only "all" shows every
                                // module, and any other text, even "All", picks licensed modules.
                                // A row with no ModuleListing column throws, which is caught below
                                // and returns false.
                                if (dr["ModuleListing"].ToString() == "all")
                                {
                                    rdbAllMOdules.Checked = true;
                                    MailSuite.Support.Valuestore.ShowAllModules = true;
                                }
                                else
                                {
                                    rdbLicensedModules.Checked = true;
                                    MailSuite.Support.Valuestore.ShowAllModules = false;
                                }
                            }


                            // Success is recorded only after all rows have been applied.
                            blnsucess = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetModuleListingOption", ex.Message);
                    blnsucess = false;
                }
                finally
                {
                    // The table and the dataset are disposed only when the table reference is not
                    // null.
                    if (dtSMTPSettings != null)
                    {
                        dtSMTPSettings.Dispose();
                        ds.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures that happen while the local table is being built, before the
                // file is read.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("frmconfigurationsettings", "getmodulelisting", ex.Message);
            }

            return blnsucess;
        }

        /// <summary>
        /// Lists the display names of installed programs from the machine-wide Uninstall registry
        /// key and checks two required component names in order. Only the first missing one is
        /// reported: a message is shown, the form is closed and false is returned. Returns true
        /// when both are present.
        /// </summary>
        private bool CheckPrerequisites()
        {
            bool isPrerequisitesInstalled = true;
            try
            {
                List<string> installedSoftwares = new List<string>();
                // On 64-bit Windows, a 32-bit process reading this path sees the registry's
                // redirected 32-bit view.
                string registry_key = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
                // If the key cannot be opened, the exception goes to the outer handler, is logged,
                // and the method returns its starting value of true.
                using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(registry_key))
                {
                    foreach (String keyName in key.GetSubKeyNames())
                    {
                        // A subkey that cannot be read is logged and skipped, and the scan goes on
                        // with the next one.
                        try
                        {
                            using (Microsoft.Win32.RegistryKey subkey = key.OpenSubKey(keyName))
                            {
                                // A DisplayName that is not a string makes this cast throw; the
                                // inner handler then skips that entry.
                                string displayName = (string)subkey.GetValue("DisplayName");
                                if (!string.IsNullOrEmpty(displayName))
                                {
                                    installedSoftwares.Add(displayName);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("frmconfigurationsettings", "CheckPrerequisites", ex.Message);
                        }
                    }
                }

                // Contains looks for an exact, case-sensitive match of the whole display name.
                if (!installedSoftwares.Contains("Microsoft Online Services Sign-in Assistant"))
                {
                    isPrerequisitesInstalled = false;
                    MessageBox.Show("The required prerequisite Microsoft Online Services Sign-in Assistant is not installed. Click on Help-> Product Information -> System Requirements for download links.", "Prerequisites", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    // The form is closed right after the message, and the caller still receives
                    // false.
                    this.Close();
                }
                else if (!installedSoftwares.Contains("Windows Azure Active Directory Module for Windows PowerShell"))
                {
                    isPrerequisitesInstalled = false;
                    MessageBox.Show("The required prerequisite Windows Azure Active Directory Module for Windows PowerShell is not installed. Click on Help-> Product Information -> System Requirements for download links.", "Prerequisites", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("frmconfigurationsettings", "CheckPrerequisites", ex.Message);
            }
            return isPrerequisitesInstalled;
        }
        /// <summary>
        /// Checks for the Access database engine only while the MS Access option is checked; for
        /// every other storage choice it returns true without reading the registry. It closes the
        /// form and returns false when the engine is missing on a 64-bit OS.
        /// </summary>
        private bool CheckAccessDatabase()
        {
            bool isAccessDBInstalled = true;
            try
            {
                if (rbtmsaccss.Checked)
                {
                    List<string> installedSoftwares = new List<string>();
                    string registry_key = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
                    using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(registry_key))
                    {
                        // There is no per-subkey handler here, so one unreadable subkey ends the
                        // whole scan in the outer catch and the method returns true.
                        foreach (String keyName in key.GetSubKeyNames())
                        {
                            using (Microsoft.Win32.RegistryKey subkey = key.OpenSubKey(keyName))
                            {
                                string displayName = (string)subkey.GetValue("DisplayName");
                                if (!string.IsNullOrEmpty(displayName))
                                {
                                    installedSoftwares.Add(displayName);
                                }
                            }
                        }
                    }
                    // On a 32-bit OS the list is built but never checked, so the result stays
                    // true.
                    if (System.Environment.Is64BitOperatingSystem == true)
                    {
                        // The match is an exact, case-sensitive display name comparison.
                        if (!installedSoftwares.Contains("Microsoft Access database engine 2010 (English)"))
                        {
                            isAccessDBInstalled = false;
                            MessageBox.Show("The required prerequisite Microsoft Access database engine is not installed. Click on Help-> Product Information -> System Requirements for download links.", "Prerequisites", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            this.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("frmconfigsettings", "checkaccessdb", ex.Message);
            }
            return isAccessDBInstalled;
        }


        /// <summary>
        /// Copies tenant names, user names, passwords, site URLs and authentication choices that
        /// other parts of the application have kept into this form's controls. Null values, an
        /// empty site URL and the -1 "no selection" index are skipped, so the controls keep their
        /// current contents in those cases.
        /// </summary>
        private void LoadExistingItems()
        {
            try
            {
                if (MailSuite.Support.Valuestore.TenantName != null)
                {
                    this.drpTenantName.Text = MailSuite.Support.Valuestore.TenantName;
                }
                if (MailSuite.Support.Valuestore.UserName != null)
                {
                    this.drpExchgUserName.Text = MailSuite.Support.Valuestore.UserName;
                }
                if (MailSuite.Support.Valuestore.Password != null)
                {
                    this.txtPassword.Text = MailSuite.Support.Valuestore.Password;
                }
                if (MailSuite.Support.Valuestore.SPTenantName != null)
                {
                    this.drpSPTenantName.Text = MailSuite.Support.Valuestore.SPTenantName;
                }
                if (SPOnlineReporter.UserControls.ReportViewer.SiteUrlTextBox != "")
                {
                    this.drpSPURL.Text = SPOnlineReporter.UserControls.ReportViewer.SiteUrlTextBox;
                }
                if (SPOnlineReporter.UserControls.ReportViewer.AuthenticationComboBox != -1)
                {
                    this.drpSPAuthentication.SelectedIndex = SPOnlineReporter.UserControls.ReportViewer.AuthenticationComboBox;
                }
                if (MailSuite.Support.Valuestore.ODTenantName != null)
                {
                    this.drpODTenantName.Text = MailSuite.Support.Valuestore.ODTenantName;
                }
                // The OneDrive user name comes from the same stored UserName as the Exchange user
                // name.
                if (MailSuite.Support.Valuestore.UserName != null)
                {
                    this.drpODUserName.Text = MailSuite.Support.Valuestore.UserName;
                }
                // The OneDrive URL is read from the report's client context, and only when that
                // context exists.
                if (ManagerUsersReport.context!=null)
                {
                    this.drpODURL.Text = ManagerUsersReport.context.Url;
                }
                if (ManagerUsersReport.ODAuthenticationComboBox != -1)
                {
                    this.drpODAuthentication.SelectedIndex = ManagerUsersReport.ODAuthenticationComboBox;
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("frmconfigurationsettings", "loadexistingitems", ex.Message);
            }
        }
        /// <summary>
        /// Picks the panel by e.Node.Index, which is the node's position among its siblings. A
        /// child node at position 0 would therefore also take the tenant branch. Each branch brings
        /// its panel to the front, sets the header text and image, and re-reads that panel's stored
        /// settings.
        /// </summary>
        private void trvSettings_AfterSelect(object sender, TreeViewEventArgs e)
        {
            try
            {
                // OK and Cancel are reset on every selection, so nothing left from the previous
                // panel carries over.
                OK_Button.Enabled = true;
                Cancel_Button.Text = "Cancel";
                ToolTip2.Active = false;
                // The saved authentication indexes are applied again before the
                // federated-authentication toggles run. An index outside the combo's range throws,
                // and the outer catch then skips the rest of this handler.
                drpSPAuthentication.SelectedIndex = SPOnlineReporter.UserControls.ReportViewer.AuthenticationComboBox;
                EnableFedAuth();
                drpODAuthentication.SelectedIndex = ManagerUsersReport.ODAuthenticationComboBox;
                EnableOneDriveFedAuth();
                if (e.Node.Index == 0)
                {
                    this.pnlTenant.BringToFront();
                    try
                    {
                        // With no tenant rows, selecting row 0 throws. It is caught here, so the
                        // header and buttons below are still updated.
                        LoadTenantsinGrid();
                        dgvTentantsdetials.Rows[0].Selected = true;
                    }
                    catch (Exception drException)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("frmconfigurationsettings", "loadtenantsingrid", drException.Message);
                    }


                    // Updating header info
                    lblHeader.Text = TENANT_MAN;
                    lblheaderdescription.Text = TENANT_MAN_HEADER;
                    pictureBox3.Image = imageList1.Images[0];

                    //Select the tenant grid
                    if (dgvTentantsdetials != null)
                    {
                        // Tenant toolbar buttons are enabled only when the grid has at least one
                        // row.
                        if (dgvTentantsdetials.Rows.Count > 0)
                        {
                            dgvTentantsdetials.Select();
                            dgvTentantsdetials.Focus();
                            ToggleButtons(true);
                        }
                        else
                        {
                            ToggleButtons(false);
                        }
                    }
                    else
                    {
                        ToggleButtons(false);
                    }

                    //change the size of buttons
                    MakeButtonChanges(true);
                    try
                    {
                        // Any failure while reading the retention value is swallowed so the tenant
                        // panel still shows.
                        GetDataRetention("");
                    }
                    catch
                    {

                    }
                }
                else if (e.Node.Index == 1)
                {
                    this.pnlExchgSettings.BringToFront();
                    lblHeader.Text = EXCHANGE_HEADER;
                    pictureBox3.Image = imageList1.Images[1];
                    lblheaderdescription.Text = EXCHANGE_DESCRIPTION;
                    // With no tenants loaded, the Exchange inputs are disabled and an error icon
                    // points the user to the tenant settings.
                    if (drpTenantName.Items.Count == 0)
                    {
                        drpTenantName.Enabled = false;
                        errorProvider1.SetError(drpTenantName, "Add a tenant in tenant settings to proceed");
                        drpExchgUserName.Enabled = false;
                        txtPassword.Enabled = false;
                    }
                    else
                    {
                        // Clear removes the error from every control on this provider, not only
                        // from drpTenantName.
                        errorProvider1.Clear();
                        drpTenantName.Enabled = true;
                        drpExchgUserName.Enabled = true;
                        txtPassword.Enabled = true;
                    }
                }
                else if (e.Node.Index == 2)
                {
                    this.pnlSPSettings.BringToFront();
                    lblHeader.Text = SHAREPOINT_HEADER;
                    pictureBox3.Image = imageList1.Images[2];
                    lblheaderdescription.Text = SHAREPOINT_DESCRIPTION;
                        // Same rule as the Exchange panel: without tenants, the SharePoint inputs
                        // are disabled and flagged.
                        if (drpSPTenantName.Items.Count == 0)
                        {
                            errorProvider1.SetError(drpSPTenantName, "Add a tenant in tenant settings to proceed");
                            drpSPTenantName.Enabled = false;
                            drpSPUserName.Enabled = false;
                            txtSPPassword.Enabled = false;
                        }
                        else
                        {
                            errorProvider1.Clear();
                            drpSPTenantName.Enabled = true;
                            drpSPUserName.Enabled = true;
                            txtSPPassword.Enabled = true;
                        }
                    EnableFedAuth();

                }
                else if (e.Node.Index == 3)
                {
                    this.pnlODSettings.BringToFront();
                    lblHeader.Text = ONEDRIVE_HEADER;
                    lblheaderdescription.Text = ONEDRIVE_DESCRIPTION;
                    // OneDrive uses the same header image as SharePoint, at index 2.
                    pictureBox3.Image = imageList1.Images[2];
                    // Same tenant rule as the other service panels, applied to the OneDrive
                    // inputs.
                    if (drpODTenantName.Items.Count == 0)
                    {
                        errorProvider1.SetError(drpODTenantName, "Add a tenant in tenant settings to proceed");
                        drpODTenantName.Enabled = false;
                        drpODUserName.Enabled = false;
                        txtODPassword.Enabled = false;
                    }
                    else
                    {
                        errorProvider1.Clear();
                        drpODTenantName.Enabled = true;
                        drpODUserName.Enabled = true;
                        txtODPassword.Enabled = true;
                    }
                    EnableOneDriveFedAuth();
                }
                else if (e.Node.Index == 4)
                {
                    this.pnlEmailSettings.BringToFront();
                    // Updating header info
                    lblHeader.Text = CONFIG_SETTINGS_HEADER_STEP2;
                    pictureBox3.Image = imageList1.Images[3];
                    lblheaderdescription.Text = CONFIG_SETTINGS_SUBTITLE_STEP2;
                    string reportEmailId = string.Empty;
                    // An empty path uses the default settings file. The two fields are updated by
                    // reference, but the text boxes change only when the read reports success; the
                    // report e-mail value is read and then discarded.
                    if (MailSuite.Support.Common.GetSMTPServerSettingsFromXML("", ref SmptServerName, ref FromAddress, ref reportEmailId))
                    {
                        txtSmptServerName.Text = SmptServerName;
                        txtFromAddress.Text = FromAddress;
                    }
                    //change the size of buttons
                    MakeButtonChanges(true);
                }
                else if (e.Node.Index == 5)
                {
                    this.pnlSQL.BringToFront();
                    // Updating header info
                    lblHeader.Text = SQL_SERV_HEADER;
                    pictureBox3.Image = imageList1.Images[4];
                    lblheaderdescription.Text = SQL_SERV_DESCRIPTION;
                    // DBType is filled by reference, so the field keeps the last stored type. For
                    // example, DBType 1 with mode 0 checks SQL Server and Windows authentication
                    // and fills the server, user and password inputs. Types 0 and 2 leave those
                    // inputs as they were.
                    if (GetSqlServerSettingsFromXML("", ref SqlAuthenticationMode, ref SqlServerName, ref SqlUserName, ref SqlPassword, ref DBType))
                    { 
                        if(DBType == 0)
                        {
                            rbtmsaccss.Checked = true;
                        }
                        else if (DBType == 1)
                        {
                            rbtsql.Checked = true;
                            if (SqlAuthenticationMode == 0)
                            {
                                optWinAuth.Checked = true;
                            }
                            else
                            {
                                optSqlAuth.Checked = true;
                            }
                            txtSQLSerName.Text = SqlServerName;
                            cboSQLUserName.Text = SqlUserName;
                            txtSQLPassword.Text = SqlPassword;
                        }
                        else if(DBType == 2)
                        {
                            rbtSqlLite.Checked = true;
                        }

                    }
                    else
                    {
                        // When the stored settings cannot be read, the panel falls back to SQLite,
                        // the same default as the DBType field.
                        rbtSqlLite.Checked = true;
                    }
                    //change the size of buttons
                    MakeButtonChanges(true);
                }
                else if (e.Node.Index == 6)
                {
                    // The retention value is read again before the panel is shown, so changes made
                    // since the form loaded appear here.
                    GetDataRetention("");
                    this.pnlDataRetention.BringToFront();
                    pictureBox3.Image = imageList1.Images[6];
                    lblHeader.Text = "Data Retention Settings";
                    lblheaderdescription.Text = "Specify the duration to retain report data";
                    MakeButtonChanges(true);
                }
                else if (e.Node.Index == 7)
                {
                    // The module listing file is read again, so the radio buttons match what is
                    // stored now rather than what was stored at load.
                    GetModuleListingOption("");
                    this.pnlModuleListing.BringToFront();
                    pictureBox3.Image = imageList1.Images[7];
                    lblHeader.Text = "Module Listing";
                    lblheaderdescription.Text = "Select an option to show modules in Pelvera Office 365 Management Suite";
                    MakeButtonChanges(true);
                }
            }
            catch (Exception ex)
            {
                // Any failure in a branch ends the handler here, leaving the panel as it was when
                // the exception was thrown.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "trvSettings_AfterSelect", ex.Message);
            }
        }
    }
}

/*
 * Code-behind for the main window: it picks which tab control hosts a report, builds closable
 * report tabs, and shows the configuration, scheduler, help and licence dialogs. A report request
 * first opens the configuration dialog, keeps the chosen Exchange server, then builds a tab whose
 * content collects the report and is inserted at the front. At start-up, InitializeForAppChanges
 * reads the data-folder location from a settings.xml file; OnAppDataFolderChange rewrites that
 * file when the user moves the folder. ShowAboutDialog sets frmConfigurationSettings.Loaded, and
 * only after that does Window_Activated close the window when no module is enabled.
 */
using MailSuite.Support;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Drawing;
using System.Management.Automation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using IxneVio.UserControls;
using System.Management;
using Microsoft.Online.SharePoint.TenantAdministration;
using Microsoft.SharePoint.Client;
using SPOnlineReporter;
using Microsoft.SharePoint.Client.UserProfiles;
using IxneVio.Settings;
using Microsoft.Online.SharePoint.TenantManagement;
using Pelvera.Office.Application.Logging;
using Pelvera.Office.Application.SettingsStorage.Persistence;
using Microsoft.Exchange.WebServices.Data;
using System.Data.SQLite;
using Pelvera.Office.Application.WindowsManagement;
using System.Windows.Threading;

using Pelvera.Office.Application.UI.Controls;
using System.Windows.Forms;
using ZalvaVik;
using System.IO;
using System.Data.Common;
using System.Xml.Linq;
using TabControl = System.Windows.Controls.TabControl;
using DBName = MailSuite.Support.DBType;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;

namespace IxneVio
{
    /// <summary>
    /// Interaction logic for MainUI.xaml
    /// </summary>
    public partial class MainUI : Window, IActions
    {
        /// <summary>
        /// Returns false only when a connection to the configured store opens and the TrafficData_1
        /// table is missing from it. A failed open, a closed connection or any exception leaves the
        /// result true, so "not configured" needs positive evidence. The branch is picked by
        /// Valuestore.DBType: Access, SQL Server, or SQLite for any other value.
        /// </summary>
        bool CheckCollectorConfigured()
        {
            bool res = true;
            // These two names build the per-tenant file path for the file-based stores and give
            // the table to look for. For tenant "tenantA" the Access file is <log
            // folder>\DB\TrafficLogs\TrafficData_1_tenantA.mdb.
            string InsetTable = "TrafficLogs";
            string TableName = "TrafficData_1";

            try
            {
                if (Valuestore.DBType == (short)DBName.Access)
                {

                    // OpenSQLConnection returns a connection through one of three out parameters,
                    // matching the requested type. Only that one is checked below.
                    SqlConnection mSqlConn = null; OleDbConnection mOleDbConn = null; SQLiteConnection mSQLiteConn = null;
                    string MdbName = "";
                    try
                    {
                        MdbName = $@"{Common.getLogFOlder()}\{"DB"}\{InsetTable}\{TableName}_{Valuestore.TenantName}.mdb";
                        // Server, credential and database arguments are empty for Access; the file
                        // path and the "CreateTrafficReportTables" tag are passed instead.
                        if (Common.OpenSQLConnection((string)"", (string)"", (string)"", (Int16)0, (string)"", out mSqlConn, out mOleDbConn, out mSQLiteConn, (short)DBName.Access, "CreateTrafficReportTables", MdbName))
                        {
                            if (mOleDbConn != null && mOleDbConn.State == ConnectionState.Open)
                            {
                                var tables = Common.GetAllTableNamesinDB(mSqlConn, mOleDbConn, mSQLiteConn, (short)DBName.Access);
                                if (!tables.Contains(TableName))
                                {
                                    res = false;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckCollectorConfigured", ex.Message);
                    }
                }
                else if (Valuestore.DBType == (short)DBName.SQLServer)
                {
                    SqlConnection mSqlConn = null; OleDbConnection mOleDbConn = null; SQLiteConnection mSQLiteConn = null;
                    // For SQL Server the database name comes from the tenant name, and the stored
                    // server and credential settings are used in place of a file path.
                    string DataBasename = Common.GetReportDataBaseName(Valuestore.TenantName);
                    try
                    {
                        if (Common.OpenSQLConnection(Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication, DataBasename, out mSqlConn, out mOleDbConn, out mSQLiteConn, (short)DBName.SQLServer))
                        {
                            if (mSqlConn != null && mSqlConn.State == System.Data.ConnectionState.Open)
                            {
                                var tables = Common.GetAllTableNamesinDB(mSqlConn, mOleDbConn, mSQLiteConn, (short)DBName.SQLServer);
                                try
                                {
                                    // Table lookup has its own catch, so a failure here is logged
                                    // and res stays true.
                                    if (!tables.Contains(TableName))
                                    {
                                        res = false;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckCollectorConfigured", ex.Message);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckCollectorConfigured", ex.Message);
                    }

                }

                else
                {
                    SqlConnection mSqlConn = null; OleDbConnection mOleDbConn = null; SQLiteConnection mSQLiteConn = null;
                    // SQLite uses the same folder and file name as Access, with a .sqlite
                    // extension.
                    string SQlitename = $@"{Common.getLogFOlder()}\{"DB"}\{InsetTable}\{TableName}_{Valuestore.TenantName}.sqlite";
                    try
                    {
                        if (Common.OpenSQLConnection((string)"", (string)"", (string)"", (Int16)0, (string)"", out mSqlConn, out mOleDbConn, out mSQLiteConn, (short)DBName.SQLite, "CreateTrafficReportTables", SQlitename))
                        {
                            if (mSQLiteConn != null && mSQLiteConn.State == System.Data.ConnectionState.Open)
                            {
                                var tables = Common.GetAllTableNamesinDB(mSqlConn, mOleDbConn, mSQLiteConn, (short)DBName.SQLite);
                                if (!tables.Contains(TableName))
                                {
                                    res = false;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckCollectorConfigured", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                // Outer catch for anything thrown outside the per-store try blocks, such as
                // reading Valuestore.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckCollectorConfigured", ex.Message);
            }

            return res;
        }
        /// <summary>
        /// The configuration dialog is shown on every request, and the tab is built only when an
        /// Exchange server is chosen in it. Otherwise a warning box appears and no tab is added.
        /// </summary>
        private void Validate_and_CreateTabItem(string strReportHeader, string category, string reportName, string txtBlockText, TabControl tabControl)
        {
            if (DisplayMigrationPlanningConfigurationSettings())
            {
                CreateNewTabforSelectedReport(strReportHeader, category, reportName, txtBlockText, tabControl);
            }
            else
            {
                System.Windows.MessageBox.Show("Configure and select any Exchange Server to generate report.", "configuration Settings", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        /// <summary>
        /// Copies the arguments into the selection names the builder expects. It also supplies the
        /// server FQDN stored by the last successful configuration dialog.
        /// </summary>
        private void CreateNewTabforSelectedReport(string strReportHeader, string category, string reportName, string txtBlockText, TabControl tabControl)
        {
            string SelectedReportName = reportName;
            string SelectedReportText = txtBlockText;
            string SelectedCategoryName = category;
            string SelectedCategoryText = strReportHeader;
            // Read from the field set in DisplayMigrationPlanningConfigurationSettings, so the
            // tenant or server chosen just before is used.
            string SelectedServerFQDN = MigrationPlanningSelectedExchangeServerFQDN;
            CreateNewTabItemforMigrationPlanning(SelectedCategoryName, SelectedReportName, SelectedCategoryText, SelectedReportText, SelectedServerFQDN, txtBlockText, strReportHeader, tabControl);
        }
        /// <summary>
        /// Shows the configuration dialog modally, opened on the migration Exchange node. It then
        /// refreshes the tenant label and window title from Valuestore.TenantName. It returns true
        /// only when the dialog reports a non-empty Exchange server FQDN; in that case the FQDN and
        /// user name are kept for later report tabs.
        /// </summary>
        private bool DisplayMigrationPlanningConfigurationSettings()
        {
            bool result = false;
            try
            {
                ConfigSettings configSettings = new ConfigSettings();
                configSettings.Owner = this;
                configSettings.SelectedNode = (int)Nodes.MigrationExchange;
                // ShowDialog blocks until the dialog closes, so the Valuestore and dialog
                // properties read below already hold the user's choices.
                configSettings.ShowDialog();
                pnlTenantName.Visibility = System.Windows.Visibility.Visible;
                if (!string.IsNullOrEmpty(Valuestore.TenantName))
                {
                    txtTenantName.Text = $"Selected Tenant: {Valuestore.TenantName}";
                    Title = $"Pelvera Office 365 Management Suite - {Valuestore.TenantName}";
                }
                else
                {
                    txtTenantName.Text = "Selected Tenant: (none)";
                    Title = "Pelvera Office 365 Management Suite";
                }
                if (!string.IsNullOrEmpty(configSettings.SelectedExchangeServerFQDN))
                {
                    MigrationPlanningSelectedExchangeServerFQDN = configSettings.SelectedExchangeServerFQDN;
                    MigrationPlanningSelectedExhcangeUsername = configSettings.SelectedExchangeUserName;
                    result = true;
                }
                else
                {
                    // With no server chosen, ClearSelection runs and the previous server fields
                    // are kept, but the caller still gets false.
                    ClearSelection();
                }
            }
            catch (Exception ex)
            {
                // An exception is logged and false is returned, so no tab is created.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("mainui", "addnewtabitem", ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Builds one report tab, selects it, fills it with a report view that starts collecting at
        /// once, and inserts it at index 0. Newer tabs therefore come before older ones. The
        /// original txtBlockText, underscores included, is kept in Tag.
        /// </summary>
        private void CreateNewTabItemforMigrationPlanning(string SelectedCategoryName, string SelectedReportName, string SelectedCategoryText, string SelectedReportText,
            string SelectedserverFQDN, string txtBlockText, string strReportHeader, TabControl tabControl)
        {
            try
            {
                TabItem item = new TabItem();
                item.Tag = txtBlockText;
                StackPanel p = new StackPanel();
                p.Background = System.Windows.Media.Brushes.Transparent;
                p.MouseEnter += MouseEnter;
                p.MouseLeave += MouseLeave;
                TextBlock txt = new TextBlock();
                // The close button is created hidden and shown on hover. The MouseEnter and
                // MouseLeave handlers look it up as Children[1] of the panel, so it must be added
                // after the text block.
                UserControls.closebutton button = new UserControls.closebutton(this);
                button.MouseEnter += MouseEnter;
                button.MouseLeave += MouseLeave;
                button.Visibility = System.Windows.Visibility.Hidden;
                try
                {
                    // Underscores are removed for display, so "Mailbox_Report" becomes
                    // "MailboxReport".
                    if (txtBlockText.Contains("_"))
                    {
                        txtBlockText = txtBlockText.Replace("_", "");
                    }
                    txt.Text = $"{txtBlockText}  "; txt.Style = (Style)this.Resources["TextBlockTitle"];
                    p.Orientation = System.Windows.Controls.Orientation.Horizontal;
                    p.Children.Add(txt); p.Children.Add(button);
                    var t = item;
                    // Spaces are stripped because WPF rejects a Name that is not a valid
                    // identifier. A header with other characters, such as "-", would still throw
                    // and be caught below, and then no tab is added.
                    t.Name = strReportHeader.Replace(" ", ""); t.Visibility = System.Windows.Visibility.Visible; t.IsSelected = true; t.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                    t.Header = $"{txtBlockText}        ";
                    txt.Text = txtBlockText;
                    // These two categories and four report names get the expander layout; every
                    // other report uses CommonReports. Both views take the same five selection
                    // arguments.
                    if (SelectedCategoryName == "Mailbox_Report" ||
                        SelectedCategoryName == "Exchange_Settings" ||
                        SelectedReportName == "Desktop_Inventory" ||
                        SelectedReportName == "PublicFolder_Permissions" || SelectedReportName== "Lst_Client_Summary" || SelectedReportName== "Permission_Summary")
                    {
                        ExpanderView mbC;
                        mbC = new ExpanderView(SelectedReportName, SelectedReportText, SelectedCategoryName, SelectedCategoryText, SelectedserverFQDN);
                        t.Content = mbC;
                        // Collection starts after the view is set as the tab content, so the
                        // report is produced inside the view before the tab reaches the tab
                        // control.
                        mbC.collectReport();

                    }
                    else
                    {
                        CommonReports mbC;
                        mbC = new CommonReports(SelectedReportName, SelectedReportText, SelectedCategoryName, SelectedCategoryText, SelectedserverFQDN);
                        t.Content = mbC;
                        mbC.CollectReport();
                    }
                    t.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                    t.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                    t.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                    t.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                    // Insertion is the last step, so a failure in any step above leaves the tab
                    // control unchanged.
                    tabControl.Items.Insert(0, item);
                }
                catch (Exception ex)
                {
                    // The inner and outer catches write the same log entry. The outer one covers
                    // the controls built before the inner try.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("mainui", "CreateNewTabItemforMigrationPlanning", ex.Message);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("mainui", "CreateNewTabItemforMigrationPlanning", ex.Message);
            }
        }
        /// <summary>
        /// Shows the close button of the hovered header panel. A sender that is not a StackPanel,
        /// or a panel without a closebutton at index 1, throws, and the exception is ignored.
        /// </summary>
        private void MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                (((sender as StackPanel).Children[1]) as closebutton).Visibility = System.Windows.Visibility.Visible;
            }
            catch
            {

            }
        }
        /// <summary>
        /// Hides the header's close button again, with the same Children[1] layout needed and the
        /// same silent failure.
        /// </summary>
        private void MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                (((sender as StackPanel).Children[1]) as closebutton).Visibility = System.Windows.Visibility.Hidden;
            }
            catch
            {
            }
        }
        /// <summary>
        /// Collapses all seven tab controls, then makes one visible and returns it, so exactly one
        /// is shown afterwards. Matching is case-insensitive because FeatureType is lower-cased; a
        /// null FeatureType throws. For example, "SharePoint Schedule" becomes "sharepoint
        /// schedule" and returns SPTabControl. Any unlisted value falls back to MainTabControl.
        /// </summary>
        private TabControl GetTabControl(string FeatureType, string category)
        {
            MainTabControl.Visibility = Visibility.Collapsed;
            ExportTabControl.Visibility = Visibility.Collapsed;
            SPTabControl.Visibility = Visibility.Collapsed;
            ManagerTabControl.Visibility = Visibility.Collapsed;
            MigrationPlanningTabControl.Visibility = Visibility.Collapsed;
            TeamsTabControl.Visibility = Visibility.Collapsed;
            AuditTabControl.Visibility = Visibility.Collapsed;
            switch (FeatureType.ToLower())
            {
                case "exchange":
                case "exchangemanager":
                case "exchange schedule":
                case "mailanalytics":
                case "grouptrafficlogs":
                    // Only the Exchange-family types look at category: "license2" sends them to
                    // the manager control instead of the main one.
                    if (category == "license2")
                    {
                        ManagerTabControl.Visibility = Visibility.Visible;
                        return ManagerTabControl;
                    }
                    else
                    {
                        MainTabControl.Visibility = Visibility.Visible;
                        return MainTabControl;
                    }
                case "sharepoint":
                case "extsharingsite":
                case "sharepointonedrive":
                case "sharepoint schedule":
                case "event querysp":
                case "compliance folder sp":
                case "folders activity sp":
                case "sharing access request sp":
                case "compliance site sp":
                case "compliance administration sp":
                    SPTabControl.Visibility = Visibility.Visible;
                    return SPTabControl;

                case "export":
                    ExportTabControl.Visibility = Visibility.Visible;
                    return ExportTabControl;

                case "manager":
                case "lstuserimpact":
                case "manager schedule":
                    ManagerTabControl.Visibility = Visibility.Visible;
                    return ManagerTabControl;

                case "event query":
                case "compliance folder":
                case "foldersin activity":
                case "compliance site":
                case "compliance mailbox":
                case "compliance user":
                case "compliance group":
                case "compliance role":
                case "sharing access request":
                case "compliance synchronization folder":
                case "compliance administration":
                case "compliance application":
                case "compliance microsoft teams":
                case "compliance edisovery activity":
                case "auditscheduletype":
                    AuditTabControl.Visibility = Visibility.Visible;
                    return AuditTabControl;

                case "migration_planning":
                    MigrationPlanningTabControl.Visibility = Visibility.Visible;
                    return MigrationPlanningTabControl;
                case "teams":
                case "teams schedule":
                case "teams analytics":
                    TeamsTabControl.Visibility = Visibility.Visible;
                    return TeamsTabControl;
                default:
                    MainTabControl.Visibility = Visibility.Visible;
                    return MainTabControl;
            }
        }
        /// <summary>
        /// Removes the tab from its parent tab control. If the parent is not a TabControl, nothing
        /// happens.
        /// </summary>
        public void CloseTab(TabItem tabItem)
        {
            try
            {
                var tabControl = tabItem.Parent as TabControl;
                if (tabControl != null)
                {
                    tabControl.Items.Remove(tabItem);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("mainui", "CloseTab", ex.Message);
            }
        }
        /// <summary>
        /// Checks the first six rows of the Modules list, at indexes 0 to 5, so the list must have
        /// at least six rows, each with a second sub-item. CheckEval is called for each module and
        /// sets the Valuestore licence flags read below.
        /// </summary>
        private bool IsLicenseExpired(Valuestore.DialogButtonStyleEnum buttonStyle, ref bool blnShowAbout, ref bool blnIsExpired)
        {
            bool status = true;
            for (short i = 0; i <= 5; i++)
            {
                string moduleName = Modules.Items[i].Text;
                string moduleVersion = Modules.Items[i].SubItems[1].Text;
                CheckEval(false, moduleName, moduleVersion);
                // blnShowAbout is only ever set to true here, never reset, so one matching module
                // is enough.
                if (Valuestore.gVssEvalType == Valuestore.VSSEvalType.CORPTYPE || Valuestore.gVssEvalType == Valuestore.VSSEvalType.CORPTYPENOTACTIVATED || Valuestore.gVssEvalType == Valuestore.VSSEvalType.EVAL || Valuestore.gblnEvalExpired || Valuestore.gVssEvalType == Valuestore.VSSEvalType.FREETYPE || Valuestore.gVssEvalType == Valuestore.VSSEvalType.SERVER || Valuestore.gVssEvalType == Valuestore.VSSEvalType.UPGRADE)
                    blnShowAbout = true;

                // Once any module has a non-evaluation, unexpired licence with a non-empty licence
                // type, status becomes false and stays false for the remaining rows.
                if (Valuestore.gVssEvalType != Valuestore.VSSEvalType.EVAL && !Valuestore.gblnEvalExpired && !string.IsNullOrEmpty(Valuestore.gstrLicenseType))
                {
                    if (Valuestore.gVssEvalType == Valuestore.VSSEvalType.CORPTYPE)
                    {
                        status = false;
                    }
                    else
                    {
                        status = false;
                    }
                }
            }

            if (status == true)
                buttonStyle = Valuestore.DialogButtonStyleEnum.OK;
            else
                buttonStyle = Valuestore.DialogButtonStyleEnum.OK_CANCEL;

            // The result is also returned through blnIsExpired, so callers can use either.
            blnIsExpired = status;
            return status;
        }

        public void ShowAboutDialog(bool loadAtStartup = false)
        {
            try
            {
                // Enabling visual styles is wrapped on its own, so its failure never stops the
                // dialog.
                System.Windows.Forms.Application.EnableVisualStyles();
            }
            catch
            {

            }
            try
            {
                ZalvaVik.Vss_LicEvaluation littObject = new Vss_LicEvaluation();
                if (littObject != null)
                {
                    littObject.SetAppPath(Valuestore.appDataPath);
                    littObject.ProductLongName = AppUtil.AttributeHelper.ProductLongName;
                    littObject.ProductShortName = AppUtil.AttributeHelper.ProductShortname;
                    littObject.ProductVersion = AppUtil.AttributeHelper.ProductVersion;
                    littObject.SetCopyrightString(AppUtil.AttributeHelper.ProductCopyRight);
                    var titleFlag = true;
                    littObject.SetProductTitle($"{AppUtil.AttributeHelper.ProductLongName}{AppUtil.AttributeHelper.ProductVersion}", ref titleFlag);
                    // The result is stored in Product.EvalType before the dialog opens, together
                    // with the expiry and start flags read from the same object.
                    var result = littObject.Evaluation(AppUtil.AttributeHelper.ProductLongName, AppUtil.AttributeHelper.ProductVersion, (short)EvaluationStatus.EVALUATION);
                    littObject.ModuleDetails.Add("Exchange Reports", "6.4");
                    littObject.ModuleDetails.Add("SharePoint Reports", "6.4");
                    littObject.ModuleDetails.Add("Audit and Compliance Reports", "6.4");
                    littObject.ModuleDetails.Add("Microsoft Teams Reports", "1.8");
                    littObject.ModuleDetails.Add("Office 365 Manager", "6.4");
                    littObject.ModuleDetails.Add("Migration Planning", "1.9");
                    Product.EvalType = result;
                    Product.isEvalPeriodExpired = littObject.IsEvalPeriodExpired;
                    Product.isEvalPeriodStarted = littObject.IsEvalPeriodStarted;
                    // Setting this flag turns on the check in Window_Activated, which closes the
                    // window when no module is enabled.
                    frmConfigurationSettings.Loaded = true;
                    ImgList s = new ImgList();
                    System.Drawing.Image img = s.showImgList();
                    littObject.ShowAboutDialog(null, false, img, System.Windows.Forms.Application.StartupPath, Valuestore.appDataPath,
                                    logFolder, AppUtil.AttributeHelper.ProductLongName, false, OnAppDataFolderChange,
                                    OnLicenseActivated, OnProductUpgrade
                    );
                    // After the modal dialog closes, CheckEval runs again for the Exchange module
                    // so any activation made in the dialog is picked up.
                    CheckEval(false, "Exchange Reports", "6.4");
                }
                else
                {
                    System.Windows.MessageBox.Show("Unable to create evaluation component", AppUtil.AttributeHelper.ProductLongName, MessageBoxButton.OK, MessageBoxImage.Error);
                }

            }
            catch (Exception ex)
            {
                // Any exception while building or showing the component leads to the same message
                // as a failed creation.
                System.Windows.MessageBox.Show("Unable to create evaluation component", AppUtil.AttributeHelper.ProductLongName, MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        /// <summary>
        /// Application Data Folder selection changed
        /// </summary>
        /// <param name="oldAppDataPath">Old Application Data Folder Location</param>
        /// <param name="newAppDataPath">New Applicatin Data Folder Location</param>
        private static void OnAppDataFolderChange(string oldAppDataPath, string newAppDataPath)
        {
            // Asks before doing anything; on No the data folder stays unchanged in settings.xml.
            // On Yes the whole old folder tree is copied to the new location before the new path
            // is saved.
            try
            {
                if (System.Windows.Forms.MessageBox.Show("Do you want to copy all the application and configuration settings to the new folder location?",
                    "Application Data", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
                {
                    // settings.xml lives in a fixed Config folder under the common
                    // application-data folder, not in the movable data folder, so it can still be
                    // found after a move.
                    string appDataPath = $@"{Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)}\{@"Pelvera"}\{"Pelvera Office 365 Management Suite"}\{@"6x"}\{@"Config"}";

                    if (!Directory.Exists(appDataPath))
                    {
                        Directory.CreateDirectory(appDataPath);
                    }
                    String XmlConfigPath = $@"{appDataPath}\settings.xml";
                    Copy(oldAppDataPath, newAppDataPath);

                    // DataTable.WriteXml writes one <AppdataFolder> element per row with a
                    // <Location> child. InitializeForAppChanges reads exactly that shape back.
                    DataTable dt = new DataTable("AppdataFolder");
                    dt.Columns.Add("Location");

                    DataRow dr = dt.NewRow();
                    dr["Location"] = newAppDataPath;

                    dt.Rows.Add(dr);
                    dt.WriteXml(XmlConfigPath);
                    // Raises a flag in Valuestore that the path has changed. The running session
                    // has not yet switched folders at this point.
                    Valuestore.blnIsPathChanged = true;
                }

            }
            catch (Exception ex)
            {
                // A failed copy or write is only logged. If the copy throws, settings.xml keeps
                // the old location.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ConnectorParent", "OnAppDataFolderChange", ex.Message);
            }
        }

        /// <summary>
        /// Back end call back for fn launchweb Show 
        /// </summary>
        /// <param name="IsValid">True if the product is Upgradable, False otherwise</param>
        private static void OnProductUpgrade(bool IsValid)
        {
            try
            {
                System.Diagnostics.Process.Start("http://www.upgrade-portal.example");
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, nameof(OnProductUpgrade), MessageBoxButton.OK);
            }
        }
        /// <summary>
        /// License Activated
        /// </summary>
        /// <param name="activatedLicenseType"></param>
        /// <param name="blnIsNeedToResetEvalLimit"></param>
        private static void OnLicenseActivated(Vss_LicEvaluation.CReturn activatedLicenseType, bool blnIsNeedToResetEvalLimit)
        {
            // Every licence type, listed or not, reaches a break, so this callback performs no
            // action apart from the catch.
            try
            {
                switch (activatedLicenseType)
                {
                    case Vss_LicEvaluation.CReturn.CORPVERSION:
                    case Vss_LicEvaluation.CReturn.CORPTYPENOTACTIVATED:
                    case Vss_LicEvaluation.CReturn.PACKAGE:
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ConnectorParent", "OnLicenseActivated", ex.Message);
            }
        }

        /// <summary>
        /// Copies the whole directory tree from one path to another. A missing source directory
        /// throws, and the caller is expected to catch it.
        /// </summary>
        public static void Copy(string sourceDirectory, string targetDirectory)
        {
            DirectoryInfo diSource = new DirectoryInfo(sourceDirectory);
            DirectoryInfo diTarget = new DirectoryInfo(targetDirectory);

            CopyAll(diSource, diTarget);
        }

        /// <summary>
        /// Copies recursively: files in the current folder first, then each subfolder. Existing
        /// files in the target are overwritten, and folders are created as needed.
        /// </summary>
        public static void CopyAll(DirectoryInfo source, DirectoryInfo target)
        {
            // Check if the target directory exists, if not, create it.
            if (Directory.Exists(target.FullName) == false)
            {
                Directory.CreateDirectory(target.FullName);
            }

            // Copy each file into it's new directory.
            foreach (FileInfo fi in source.GetFiles())
            {
                fi.CopyTo(System.IO.Path.Combine(target.ToString(), fi.Name), true);
            }

            // Copy each subdirectory using recursion.
            foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
            {
                // CreateSubdirectory returns the existing folder if it is already there, so
                // copying again into a used target does not fail.
                DirectoryInfo nextTargetSubDir =
                    target.CreateSubdirectory(diSourceSubDir.Name);
                CopyAll(diSourceSubDir, nextTargetSubDir);
            }
        }
        /// <summary>
        /// Picks the data folder and stores it in logFolder. The default is a folder under the
        /// common documents folder; when settings.xml exists, its saved location is used instead.
        /// The method then creates the standard subfolders, sets up the error log writer in
        /// logFolder\Log, and publishes both paths to Valuestore.
        /// </summary>
        private void InitializeForAppChanges()
        {
            try
            {
                string s = $@"{Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)}\{@"Pelvera"}\{"Pelvera Office 365 Management Suite"}\{@"6x"}\{@"Config"}";

                if (!Directory.Exists(s))
                {
                    Directory.CreateDirectory(s);
                }
                String XmlConfigPath = $@"{s}\settings.xml";

                if (!System.IO.File.Exists(XmlConfigPath))
                {
                    logFolder = $@"{Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments)}\{Product.appDataFolderName}";
                }
                else
                {
                    XDocument xDoc = XDocument.Load(XmlConfigPath);
                    // If the file holds several AppdataFolder entries, the last one wins. A row
                    // without a Location element is logged and skipped.
                    foreach (XElement xe in xDoc.Descendants("AppdataFolder"))
                    {
                        try
                        {
                            logFolder = xe.Element("Location").Value;
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("MainWindow", "IntializeProductErrorLogWriter()", ex.Message);
                        }
                    }
                }

                // appDataPath is the fixed folder above Config and never follows a moved data
                // folder, while PublicFolderPath below takes the movable logFolder.
                string appDataPath = $@"{Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)}\{@"Pelvera"}\{"Pelvera Office 365 Management Suite"}\{@"6x"}";

                if (!Directory.Exists(logFolder))
                {
                    Directory.CreateDirectory(logFolder);
                }

                if (!Directory.Exists(logFolder + "\\" + "Pelvera Office 365 Management Suite" + " Settings"))
                {
                    Directory.CreateDirectory(logFolder + "\\" + "Pelvera Office 365 Management Suite" + " Settings");
                }

                if (!Directory.Exists(logFolder + "\\Export"))
                {
                    Directory.CreateDirectory(logFolder + "\\Export");
                }
                if (!Directory.Exists(logFolder + "\\DB"))
                {
                    Directory.CreateDirectory(logFolder + "\\DB");
                }
                // TokenCachePath is assigned only when this call creates the TokenCache folder.
                if (!Directory.Exists(logFolder + "\\TokenCache"))
                {
                    Directory.CreateDirectory(logFolder + "\\TokenCache");
                    Valuestore.TokenCachePath = logFolder + "\\TokenCache";
                }

                // Log files are named by timestamp and written under the chosen data folder.
                // ErrorLogPath uses the logFolder value worked out above, so it follows a moved
                // folder.
                this.ErrorLogWriter = ErrorLog.CreateErrorLogWriter(LogFileType.TimestampAsFileName);
                this.ErrorLogWriter.ProductLongName = "Pelvera Office 365 Management Suite";
                this.ErrorLogWriter.ProductName = "Pelvera Office 365 Management Suite ";
                this.ErrorLogWriter.ProductVersion = "6.3";
                ErrorLogWriter.ErrorLogPath = $"{logFolder}\\Log";
                this.ErrorLogWriter.EnableSignaling = true;

                Valuestore.appDataPath = appDataPath;
                Valuestore.PublicFolderPath = logFolder;

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("mainUI", "InitializeForAppChanges", ex.Message);
            }
        }
        private void lstgeneralsettings1_Click(object sender, RoutedEventArgs e)
        {
        }
        private void ribHyperVSuite_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
        }
        /// <summary>
        /// Both branches open the same "Scheduled Reports" tab with the "exchange schedule" type,
        /// which GetTabControl sends to the main tab control.
        /// </summary>
        private void btnExchgReport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MainTabControl.Items.Count == 0)
                {
                    AddNewTabItem("", "", "", "Scheduled Reports", "exchange schedule");
                }
                else
                {
                    AddNewTabItem("", "", "", "Scheduled Reports", "exchange schedule");
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("MainWindow", "btnExchgReport_Click", ex.Message);
            }
        }
        /// <summary>
        /// Opens the Exchange scheduler modally with false, null and an empty string as its
        /// arguments.
        /// </summary>
        private void btnExchgNewTask_Click(object sender, RoutedEventArgs e)
        {
            ExchgScheduler exchgScheduler = new ExchgScheduler(false, null, "");
            exchgScheduler.ShowDialog();
        }
        /// <summary>
        /// Same refresh as DisplayMigrationPlanningConfigurationSettings, with a "Current Tenant"
        /// label. When no server is chosen, the stored server fields are kept and ClearSelection is
        /// not called.
        /// </summary>
        private void btnSettings_Click(object sender, RoutedEventArgs e)
        {
            ConfigSettings configSettings = new ConfigSettings();
            configSettings.Owner = this;
            configSettings.ShowDialog();
            pnlTenantName.Visibility = System.Windows.Visibility.Visible;
            if (!string.IsNullOrEmpty(Valuestore.TenantName))
            {

                txtTenantName.Text = $"Current Tenant: {Valuestore.TenantName}";
                Title = $"Pelvera Office 365 Management Suite - {Valuestore.TenantName}";
            }
            else
            {
                txtTenantName.Text = "Current Tenant: (none)";
                Title = "Pelvera Office 365 Management Suite";
            }
            if (!string.IsNullOrEmpty(configSettings.SelectedExchangeServerFQDN))
            {
                MigrationPlanningSelectedExchangeServerFQDN = configSettings.SelectedExchangeServerFQDN;
                MigrationPlanningSelectedExhcangeUsername = configSettings.SelectedExchangeUserName;


            }
        }
        private void TextBlock_MouseEnter(object sender, MouseEventArgs e)
        {
            // Mouse.OverrideCursor applies to the whole application, not just this text block,
            // until it is reset to null on leave.
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
        }
        private void TextBlock_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }
        /// <summary>
        /// Start-up work on load goes through ShowAbout.
        /// </summary>
        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            ShowAbout();

        }
        /// <summary>
        /// Runs on every activation. Before the about dialog sets frmConfigurationSettings.Loaded
        /// nothing happens; after that, the window closes when ModulesStatus has no true entry.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            try
            {
                if (frmConfigurationSettings.Loaded)
                {
                    if (!ModulesStatus.Contains(true))
                    {
                        Close();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("mainwindow", "MainWindow_Loaded", ex.Message);
            }
        }
        private void btnAbout_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // ActiveForm runs before DisableExpiredModules, so modules are disabled according
                // to the state after ActiveForm.
                ActiveForm();
                DisableExpiredModules();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("mainui", "btnAbout_Click", ex.Message);
            }
        }
        private void btnHelp_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the help file from the application start-up folder through its shell file
                // association. A missing file is only logged.
                System.Diagnostics.Process.Start(System.Windows.Forms.Application.StartupPath + "\\Pelvera Office 365 Management Suite.chm");
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("MainWindow", "HelpfileLaunch", ex.Message);
            }
        }

        /// <summary>
        /// Toggles the report list panel and flips both arrow glyphs: "&lt;" while it is shown,
        /// "&gt;" while it is collapsed.
        /// </summary>
        private void btnListReports_Click(object sender, RoutedEventArgs e)
        {
            if (grdHide.Visibility == System.Windows.Visibility.Collapsed)
            {
                grdHide.Visibility = System.Windows.Visibility.Visible;
                txtLeadingG.Text = "<";
                txtTrailingG.Text = "<";
            }
            else
            {
                grdHide.Visibility = System.Windows.Visibility.Collapsed;
                txtLeadingG.Text = @">";
                txtTrailingG.Text = @">";
            }
        }
    }
}

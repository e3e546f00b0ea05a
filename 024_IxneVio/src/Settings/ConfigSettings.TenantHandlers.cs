/*
 * Loads and edits the tenant, data-retention and mail settings shown in the settings window, all
 * kept in ServerSettings.XML under the application path. The readers load that file into a
 * DataSet, take one named table (tblProxyServerSettings or tblExchServerSettings) and push its
 * rows into controls or out through ref parameters. Picking a tenant in the grid or a combo box
 * finds its row, fills user names and passwords from stored credential profiles, and sets shared
 * Valuestore values such as the tenant names and UseMFA. Adding or editing a tenant runs through
 * chkTenantDetails; the other handlers keep auto-mail, SMTP and retention controls consistent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MailSuite.Support;
using O365Planning.Common;
using Pelvera.Office.Application.UI;
using static Pelvera.Office.Application.Logging.ErrorLog;
using Pelvera.Office.Application.Logging;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Net.Http;
using System.Net.Http.Headers;
using Pelvera.Office.Application.WindowsManagement;

// COMMON settings
namespace IxneVio.Settings {
    /// <summary>
    /// Interaction logic for ConfigSettings.xaml
    /// </summary>
    public partial class ConfigSettings : System.Windows.Window {
        /// <summary>
        /// Reads the DataRetention value from the saved proxy settings into UDMin. Returns true
        /// only when the file exists and holds at least one proxy row.
        /// </summary>
        public bool GetDataRetention(string XMLFilePath) {
            // Stays false unless the file yields a tblProxyServerSettings table with rows; any
            // exception also sets it back to false.
            bool hasProxyRows = false;

            System.Data.DataSet MetaDataSet = new System.Data.DataSet();
            // When the file exists, MetaDataTable is reassigned to the table ReadXml infers from
            // the file, so the columns added below are replaced by whatever columns the file
            // itself holds.
            System.Data.DataTable MetaDataTable = new System.Data.DataTable("tblProxyServerSettings");

            try {
                // Proxy
                System.Data.DataColumn proxyKind = new System.Data.DataColumn("ProxyKind");
                MetaDataTable.Columns.Add(proxyKind);

                System.Data.DataColumn proxyAddress = new System.Data.DataColumn("ProxyAddress");
                MetaDataTable.Columns.Add(proxyAddress);

                System.Data.DataColumn proxyPort = new System.Data.DataColumn("ProxyPort");
                MetaDataTable.Columns.Add(proxyPort);

                System.Data.DataColumn proxyExceptions = new System.Data.DataColumn("ProxyExceptions");
                MetaDataTable.Columns.Add(proxyExceptions);

                System.Data.DataColumn proxyByPassLocal = new System.Data.DataColumn("ProxyByPassLocal");
                MetaDataTable.Columns.Add(proxyByPassLocal);

                // Credential
                System.Data.DataColumn credentialKind = new System.Data.DataColumn("CredentialKind");
                MetaDataTable.Columns.Add(credentialKind);

                System.Data.DataColumn currentCredential = new System.Data.DataColumn("ProfileName");
                MetaDataTable.Columns.Add(currentCredential);


                System.Data.DataColumn currentDefaultCredential = new System.Data.DataColumn("CurrentCredential");
                MetaDataTable.Columns.Add(currentDefaultCredential);

                System.Data.DataColumn specificCredential = new System.Data.DataColumn("SpecificCredential");
                MetaDataTable.Columns.Add(specificCredential);

                System.Data.DataColumn DataRetention = new System.Data.DataColumn("DataRetention");
                MetaDataTable.Columns.Add(DataRetention);

                // A null or empty path falls back to ServerSettings.XML resolved through
                // ApplicationPath; every reader in this class uses the same default.
                if (string.IsNullOrEmpty(XMLFilePath)) {
                    XMLFilePath = MailSuite.Support.Common.ApplicationPath("ServerSettings.XML");
                }

                if (System.IO.File.Exists(XMLFilePath)) {

                    MetaDataSet.ReadXml(XMLFilePath);

                    // Tables[...] gives null when the file has no such table; the method then
                    // returns false and UDMin falls through to the default below.
                    MetaDataTable = MetaDataSet.Tables["tblProxyServerSettings"];

                    if (MetaDataTable != null && MetaDataTable.Rows.Count > 0) {

                        // Each row overwrites UDMin, so with several rows the last one wins: rows
                        // holding 5 and then 7 leave UDMin at "7" and UDMinNumericValue at "7".
                        foreach (System.Data.DataRow MetaDataRow in MetaDataTable.Rows) {

                            // If the file's table has no DataRetention column, the row indexer
                            // throws and the catch logs the message and returns false.
                            if (Convert.ToString(MetaDataRow["DataRetention"]) != null)
                            {
                                UDMin.Text = MetaDataRow["DataRetention"].ToString();
                                UDMinNumericValue = UDMin.Text;
                            }
                            else
                            {
                                UDMin.Text = "3";
                                UDMinNumericValue = UDMin.Text;
                            }
                        }

                        hasProxyRows = true;
                    }
                }

                // Whatever happened above, an UDMin still empty at this point gets "3", and
                // UDMinNumericValue is kept equal to it.
                if (string.IsNullOrEmpty(UDMin.Text))
                {
                    UDMin.Text = "3";
                    UDMinNumericValue = UDMin.Text;
                }
            } catch (System.Exception ex) {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetDataRetention", ex.Message);

                hasProxyRows = false;

            } finally {
                // Runs on both the success and failure paths, disposing whichever table
                // MetaDataTable refers to at that point together with the data set.
                if (MetaDataTable != null) {
                    MetaDataTable.Dispose();
                    MetaDataSet.Dispose();
                }
            }

            return hasProxyRows;
        }

        /// <summary>
        /// Fills the tenant grid from tblExchServerSettings and returns true only when the file
        /// exists and that table has at least one row; on any exception it logs and returns false
        /// without changing the grid.
        /// </summary>
        public bool GetExchangeServerSettingsFromXml(string XMLFilePath) {
            bool hasTenants = false;
            try {
                string pathName = string.Empty;

                System.Data.DataSet MetaDataSet = new System.Data.DataSet();
                System.Data.DataTable MetaDataTable = new System.Data.DataTable("tblExchServerSettings");

                System.Data.DataColumn TenantName = new System.Data.DataColumn("TenantName");
                MetaDataTable.Columns.Add(TenantName);

                System.Data.DataColumn Username = new System.Data.DataColumn("UserName");
                MetaDataTable.Columns.Add(Username);

                System.Data.DataColumn URL = new System.Data.DataColumn("URL");
                MetaDataTable.Columns.Add(URL);

                System.Data.DataColumn Description = new System.Data.DataColumn("Description");
                MetaDataTable.Columns.Add(Description);

                System.Data.DataColumn Authentication = new System.Data.DataColumn("Authentication");
                MetaDataTable.Columns.Add(Authentication);

                if (string.IsNullOrEmpty(XMLFilePath)) {
                    XMLFilePath = MailSuite.Support.Common.ApplicationPath("ServerSettings.XML");
                }

                if (System.IO.File.Exists(XMLFilePath)) {

                    MetaDataSet.ReadXml(XMLFilePath);

                    MetaDataTable = MetaDataSet.Tables["tblExchServerSettings"];

                    if (MetaDataTable != null && MetaDataTable.Rows.Count > 0) {

                        // Builds a separate display table that leaves out the URL column, so the
                        // grid shows only tenant name, user name, description and authentication,
                        // all as strings.
                        System.Data.DataTable dtbl = new System.Data.DataTable();
                        dtbl.Columns.Add("TenantName");
                        dtbl.Columns.Add("UserName");
                        dtbl.Columns.Add("Description");
                        dtbl.Columns.Add("Authentication");

                        foreach (System.Data.DataRow MetaDataRow in MetaDataTable.Rows) {
                            System.Data.DataRow dr;
                            dr = dtbl.NewRow();
                            // A row missing TenantName, UserName or Description makes the indexer
                            // throw, which ends the loop through the outer catch before the grid
                            // is bound.
                            dr["TenantName"] = MetaDataRow["TenantName"].ToString();
                            dr["UserName"] = MetaDataRow["UserName"].ToString();
                            dr["Description"] = MetaDataRow["Description"].ToString();
                            // The default stays only when the row has no Authentication column:
                            // the indexer then throws and the empty catch keeps it. An existing
                            // but empty value is copied as empty.
                            dr["Authentication"] = "Single Factor Authentication";

                            try {
                                dr["Authentication"] = MetaDataRow["Authentication"].ToString();
                            } catch {
                            }

                            dtbl.Rows.Add(dr);
                            // Marks each added row as unchanged, so the view bound below carries
                            // no pending row state.
                            dtbl.AcceptChanges();
                            string s = MetaDataRow["UserName"].ToString();
                        }

                        // The grid is bound to a DataView, so its items are DataRowView objects.
                        dgvTentantsdetials.ItemsSource = dtbl.DefaultView;

                        hasTenants = true;
                    }
                }
            } catch (System.Exception ex) {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetExchangeServerSettingsFromXml", ex.Message);

                hasTenants = false;
            }

            return hasTenants;
        }

        /// <summary>
        /// Reads the CredValues column of tblExchServerSettings and maps each user name to its
        /// stored profile password; UserName and Password end up holding the last row's values.
        /// </summary>
        public bool GetExchangeServerSettingsFromXmlEx(string XMLFilePath,
                                                         ref Dictionary<string, string> dicCredValues,
                                                         ref string UserName, ref string Password) {
            bool hasTenants = false;
            try {
                // Cleared first, so a missing file, an empty table or a failure leaves both
                // outputs empty; dicCredValues is replaced only when rows exist, otherwise the
                // caller's dictionary stays as passed.
                UserName = string.Empty;
                Password = string.Empty;

                System.Data.DataSet MetaDataSet = new System.Data.DataSet();
                System.Data.DataTable MetaDataTable = new System.Data.DataTable("tblExchServerSettings");

                System.Data.DataColumn TenantName = new System.Data.DataColumn("CredValues");
                MetaDataTable.Columns.Add(TenantName);

                if (string.IsNullOrEmpty(XMLFilePath)) {
                    XMLFilePath = MailSuite.Support.Common.ApplicationPath("ServerSettings.XML");
                }

                if (System.IO.File.Exists(XMLFilePath)) {

                    MetaDataSet.ReadXml(XMLFilePath);

                    MetaDataTable = MetaDataSet.Tables["tblExchServerSettings"];

                    if (MetaDataTable != null && MetaDataTable.Rows.Count > 0) {

                        dicCredValues = new Dictionary<string, string>();
                        // Dictionary.Add throws on a repeated user name, so a duplicate in the
                        // file ends the loop through the catch with false returned and only the
                        // earlier entries in dicCredValues.
                        foreach (System.Data.DataRow MetaDataRow in MetaDataTable.Rows) {

                            UserName = MetaDataRow["CredValues"].ToString();

                            if (ProfileManagerBase.IsProfileExist(UserName)) {
                                NetworkCredential Cred = (ProfileManagerBase.GetNetworkCredentials(UserName) as NetworkCredential);
                                Password = Cred.Password;

                                dicCredValues.Add(UserName, Password);

                                // The password string was already copied into Password and the
                                // dictionary; strings are immutable, so clearing the credential's
                                // property leaves those copies intact.
                                Cred.Password = null;
                            } else {
                                // A user without a stored profile still gets an entry with an
                                // empty password, so the dictionary holds one key per distinct
                                // row.
                                dicCredValues.Add(UserName, "");
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetExchangeServerSettingsFromXmlEx", "Stored profile for the username '" + UserName + "' not available.");
                            }
                        }

                        hasTenants = true;
                    }
                }
            } catch (System.Exception ex) {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetExchangeServerSettingsFromXmlEx", ex.Message);

                hasTenants = false;
            }

            return hasTenants;
        }

        /// <summary>
        /// Publishes the picked tenant to Valuestore and SelectedTenant, selects it in both tenant
        /// combo boxes and reloads its auto-mail list. Setting SelectedItem raises each combo's
        /// SelectionChanged event when the value actually changes.
        /// </summary>
        private void dgvTentantsdetials_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            try {

                if (dgvTentantsdetials != null)
                {
                    if (dgvTentantsdetials.SelectedItem != null) {
                        TenantSettings TenantSelected = dgvTentantsdetials.SelectedItem as TenantSettings;

                        MailSuite.Support.Valuestore.CommonTenantName = TenantSelected.TenantName;

                        SelectedTenant = TenantSelected.TenantName;
                        cmboSPOnlineTenantName.SelectedItem = SelectedTenant;
                        cmboExchangeOnlineTenantName.SelectedItem = SelectedTenant;

                        LoadAutoMails(TenantSelected.TenantName.ToString());
                    }
                }
               
            } catch (System.Exception ex) {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "dgvTentantsdetials_SelectionChanged", ex.Message);
            }
        }

        /// <summary>
        /// Add or edit flow for a tenant. Posts a status message, and for the edit button first
        /// saves the file bytes and deletes the selected tenant's entry before getAppDetails runs;
        /// then it reloads the grid on a confirmed dialog, refreshes the settings and enables
        /// buttons by item count.
        /// </summary>
        private async Task chkTenantDetails(object sender)
        {
            try
            {
                // Queued on the window's dispatcher so the status update runs on the UI thread
                // before the rest of the flow continues.
                await this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => {

                    ProcessStatus.OnProcessStatusUpdate("Adding Tenant details. Please wait...");

                }));

                byte[] savedSettings = null;
                string settingsPath = MailSuite.Support.Common.ApplicationPath("ServerSettings.XML");
                // Name is read through dynamic, so any sender with a Name property works; every
                // name other than btnTenantEditTenant is handled as an add.
                if (((dynamic)sender).Name == "btnTenantEditTenant") {
                    if (System.IO.File.Exists(settingsPath)) {
                        // The whole file is kept in memory as raw bytes so it can be written back
                        // unchanged if the edit is not confirmed.
                        savedSettings = System.IO.File.ReadAllBytes(settingsPath);
                    }
                    O365Planning.Common.Common.DeleteTenantSettingsintoXML(((TenantSettings)dgvTentantsdetials.SelectedItem).TenantName);
                }

                await MailSuite.Support.Common.getAppDetails();
                dicTenantdetails = MailSuite.Support.Common.dicTenantdetails;

                // Only an edit has saved bytes: when DialogResultValue is false the deleted tenant
                // entry comes back by rewriting the whole file. For an add savedSettings is null
                // and nothing is restored.
                if (!MailSuite.Support.Common.DialogResultValue && savedSettings != null) {
                    System.IO.File.WriteAllBytes(settingsPath, savedSettings);
                }

                if (MailSuite.Support.Common.DialogResultValue) {
                    // An empty path makes the reader use the default ServerSettings.XML, the same
                    // file edited above.
                    GetTenantDetailsFromXml(string.Empty);
                    dgvTentantsdetials.Focus();
                }

                RefreshTenantSettings();

                // Buttons are enabled only while the grid has at least one tenant; a missing grid
                // counts as empty.
                if (dgvTentantsdetials != null)
                {
                    if (dgvTentantsdetials.Items.Count > 0)
                    {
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
            }
            catch (System.Exception ex)
            {
                // Logged under the button handler's name because this method is started from
                // btnTenantAddTenant_Click.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnTenantAddTenant_Click", ex.Message);
            }
            finally
            {
                // isRunning is set in the button handler and cleared here in finally, so it resets
                // whether the flow succeeds or throws.
                isRunning = false;
            }
        }


        /// <summary>
        /// Marks the window busy, queues the add/edit flow on the dispatcher, then creates a fresh
        /// ProcessStatusUpdater and starts the "AddTenant" process on it.
        /// </summary>
        private async void btnTenantAddTenant_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                isRunning = true;


                // The async lambda is wrapped in an Action, so the awaited operation completes
                // once the lambda reaches its first incomplete await. The lines below can
                // therefore run while chkTenantDetails is still in progress.
                await this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(async () =>
                {

                    await chkTenantDetails(sender);

                }));


                ProcessStatus = new ProcessStatusUpdater(false);
                ProcessStatus.ProcessStart += ProcessStatus_ProcessStart;
                ProcessStatus.StartProcess(null, "AddTenant", null);
            }
            catch (System.Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnTenantAddTenant_Click", ex.Message);
            }
        }


        /// <summary>
        /// Asks for confirmation, deletes the tenant's token cache file, removes its XML entry and
        /// refreshes; when no tenants remain it also clears the shared tenant names in Valuestore.
        /// </summary>
        private void btnTenantDeleteTenant_Click(object sender, RoutedEventArgs e) {
            try {
                if (dgvTentantsdetials.SelectedItem != null) {
                    TenantSettings TenantSelected = (TenantSettings)dgvTentantsdetials.SelectedItem;

                    if (MessageBox.Show("Do you want to delete the Tenant '" + TenantSelected.TenantName + "'?", "Delete Tenant", System.Windows.MessageBoxButton.YesNo, MessageBoxImage.Warning) == System.Windows.MessageBoxResult.Yes) {
                        try {
                            string pathName = string.Empty;

                            if (System.IO.Directory.Exists(ErrorLog.ActiveErrorLogWriter.ErrorLogPath)) {
                                // The cache lives beside the log folder: with ErrorLogPath
                                // C:\App\Logs and tenant TenantA the file deleted is
                                // C:\App\TokenCache\TenantA.cache.
                                pathName = System.IO.Directory.GetParent(ErrorLog.ActiveErrorLogWriter.ErrorLogPath).FullName;

                                pathName += @"\TokenCache\" + TenantSelected.TenantName + ".cache";

                                if (System.IO.File.Exists(pathName)) {
                                    System.IO.File.Delete(pathName);
                                }
                            }
                        } catch (System.Exception ex) {
                            // A failure while deleting the cache file is logged separately and
                            // does not stop the tenant's XML entry from being removed below.
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnTenantDelete-click-1", ex.Message);
                        }

                        O365Planning.Common.Common.DeleteTenantSettingsintoXML(TenantSelected.TenantName);
                        RefreshTenantSettings();
                        // RemoveAt(0) throws when a combo box is already empty; the outer catch
                        // then logs, and the Valuestore names below keep their values.
                        if (dgvTentantsdetials.Items.Count == 0) {
                            cmboExchangeOnlineTenantName.Items.RemoveAt(0);
                            cmboSPOnlineTenantName.Items.RemoveAt(0);
                            MailSuite.Support.Valuestore.TenantName = string.Empty;
                            MailSuite.Support.Valuestore.ODTenantName = string.Empty;
                            MailSuite.Support.Valuestore.SPTenantName = string.Empty;
                        }
                    }
                } else {
                    MessageBox.Show("Select any tenant from the list of configured Tenant Settings to delete.", "Delete Tenant", System.Windows.MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            } catch (System.Exception ex) {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnTenantDeleteTenant_Click", ex.Message);
            }
        }

        private void cmboOneDriveAuthentication_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            EnableOneDriveFedAuth();
        }

        private void cmboSPOnlineAuthentication_SelectionChanged(object sender, SelectionChangedEventArgs e) {
        }

        /// <summary>
        /// Shows the stored profile password for the chosen SharePoint Online user, or an empty
        /// password when no profile exists under that name.
        /// </summary>
        private void cmboSPOnlineUserName_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            try {
                SPOnlineReporter.ProfileManager objProfileManager = new SPOnlineReporter.ProfileManager();

                if (objProfileManager.IsProfileExists(cmboSPOnlineUserName.Text)) {
                    NetworkCredential Credential = (objProfileManager.GetNetworkCredential(cmboSPOnlineUserName.Text) as NetworkCredential);
                    TxtPasswordSPOnlineSettings.Password = Credential.Password;
                } else {
                    TxtPasswordSPOnlineSettings.Password = string.Empty;
                }
            } catch (System.Exception ex) {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "cmboSPOnlineUserName_SelectionChanged", ex.Message);
            }
        }


        /// <summary>
        /// Shared by both tenant combo boxes and told apart by sender Name. Finds the selected
        /// tenant's row and fills that side's user, password and related fields; a missing or empty
        /// table clears that side instead.
        /// </summary>
        private void cmboTenantName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string selectedUser = string.Empty;
            try {
                // A sender that is not a ComboBox gives null here, and the Name access throws into
                // the logging catch.
                System.Windows.Controls.ComboBox cmbBox = sender as System.Windows.Controls.ComboBox;

                if (cmbBox.Name == "cmboSPOnlineTenantName") {
                    selectedUser = cmboSPOnlineTenantName.SelectedItem != null ? cmboSPOnlineTenantName.SelectedItem.ToString() : string.Empty;
                } else if (cmbBox.Name == "cmboExchangeOnlineTenantName") {
                    selectedUser = cmboExchangeOnlineTenantName.SelectedItem != null ? cmboExchangeOnlineTenantName.SelectedItem.ToString() : string.Empty;
                }

                string XMLFilePath;
                XMLFilePath = MailSuite.Support.Common.ApplicationPath("ServerSettings.XML");

                System.Data.DataSet MetaDataSet = new System.Data.DataSet();
                // XMLFilePath was just set from ApplicationPath, so this fallback resolves the
                // same default file again.
                if (string.IsNullOrEmpty(XMLFilePath)) {
                    XMLFilePath = MailSuite.Support.Common.ApplicationPath("ServerSettings.XML");
                }

                if (System.IO.File.Exists(XMLFilePath)) {

                    MetaDataSet.ReadXml(XMLFilePath);

                    var MetaDataTable = MetaDataSet.Tables["tblExchServerSettings"];

                    if (MetaDataTable != null && MetaDataTable.Rows.Count > 0) {

                        var TenantCollection = new List<TenantCollection>();

                        foreach (System.Data.DataRow MetaDataRow in MetaDataTable.Rows) {
                            var each = new TenantCollection();
                            each.TenantName = MetaDataRow["TenantName"].ToString();
                            each.UserName = MetaDataRow["UserName"].ToString();
                            // Authentication becomes Single Factor both when the column is missing
                            // (the indexer throws into the empty catch) and when the stored value
                            // is empty.
                            each.Authentication = "Single Factor Authentication";

                            try {
                                each.Authentication = MetaDataRow["Authentication"].ToString();
                                if (string.IsNullOrEmpty(each.Authentication)) {
                                    each.Authentication = "Single Factor Authentication";
                                }
                            } catch {
                            }

                            TenantCollection.Add(each);
                        }

                        // Exact, case-sensitive match; with no selection selectedUser is empty and
                        // matches only rows with an empty tenant name. When several rows share a
                        // name, the first one is used.
                        var filteredList = TenantCollection.Cast<TenantCollection>().Where(tenantName => tenantName.TenantName == selectedUser);
                        if (filteredList.ToList().Count > 0) {
                            if (cmbBox.Name == "cmboExchangeOnlineTenantName") {
                                cmboExchangeOnlineUserName.Text = filteredList.ToList()[0].UserName;

                                SPOnlineReporter.ProfileManager objProfileManager = new SPOnlineReporter.ProfileManager();

                                if (objProfileManager.IsProfileExists(cmboExchangeOnlineUserName.Text)) {
                                    NetworkCredential Credential = (objProfileManager.GetNetworkCredential(cmboExchangeOnlineUserName.Text) as NetworkCredential);
                                    TxtPasswordExchangeOnlineSettings.Password = Credential.Password;
                                } else {
                                    TxtPasswordExchangeOnlineSettings.Password = string.Empty;
                                }

                                // Any other stored value, including an unexpected string, is
                                // treated as multi-factor: it checks rdbMFA and sets
                                // Valuestore.UseMFA to true.
                                if (filteredList.ToList()[0].Authentication == "Single Factor Authentication") {
                                    rdbSFA.IsChecked = true;
                                    MailSuite.Support.Valuestore.UseMFA = false;
                                } else {
                                    rdbMFA.IsChecked = true;
                                    MailSuite.Support.Valuestore.UseMFA = true;
                                }

                                // The SMTP server name, from address and mail user name come back
                                // through ref fields. The text boxes update only when the call
                                // returns true, but EmailUserName below is checked on its own,
                                // whatever the call returned.
                                if (MailSuite.Support.Common.GetSMTPServerSettingsFromXML(string.Empty, ref SmptServerName, ref FromAddress, ref EmailUserName)) {
                                    txtSMTP.Text = SmptServerName;
                                    txtFromAddress.Text = FromAddress;
                                }

                                if (!string.IsNullOrEmpty(EmailUserName)) {
                                    drpEmailUserName.Text = EmailUserName;
                                    if (objProfileManager.IsProfileExists(drpEmailUserName.Text)) {
                                        NetworkCredential Credential = (objProfileManager.GetNetworkCredential(drpEmailUserName.Text) as NetworkCredential);
                                        // There is no else here, so the mail password keeps its
                                        // current value when the mail user has no stored profile.
                                        txtEmailPassword.Password = Credential.Password;
                                    }
                                }
                            } else if (cmbBox.Name == "cmboSPOnlineTenantName") {
                                cmboSPOnlineUserName.Text = filteredList.ToList()[0].UserName;

                                SPOnlineReporter.ProfileManager objProfileManager = new SPOnlineReporter.ProfileManager();

                                if (objProfileManager.IsProfileExists(cmboSPOnlineUserName.Text)) {
                                    NetworkCredential Credential = (objProfileManager.GetNetworkCredential(cmboSPOnlineUserName.Text) as NetworkCredential);
                                    TxtPasswordSPOnlineSettings.Password = Credential.Password;
                                } else {
                                    TxtPasswordSPOnlineSettings.Password = string.Empty;
                                }

                                // Once the SharePoint user is filled, the site and OneDrive admin
                                // URLs are taken from the saved mappings for this tenant.
                                SelectSPUrl();
                            }
                        }
                    } else {
                        // Fields are cleared only when the table is missing or empty; a tenant
                        // with no matching row leaves them unchanged.
                        Clear_all_Records_in_configurationSettings(cmbBox);
                    }
                }
            } catch (System.Exception ex) {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "cmboTenantName_SelectionChanged", ex.Message);
            }
        }


        /// <summary>
        /// Picks the last entry in mappingsList whose SPTenantName equals the selected tenant. With
        /// two mappings for TenantA the later one supplies both URLs; with none both fields become
        /// empty.
        /// </summary>
        private void SelectSPUrl() {
            try {
                // With no SharePoint tenant selected, SelectedItem is null and this throws into
                // the logging catch, so the URL fields keep their old text.
                string selectedTenantName = cmboSPOnlineTenantName.SelectedItem.ToString();
                System.Collections.Generic.IEnumerable<SPOnlineReporter.CurrentSettings> filteredSites = mappingsList.Cast<SPOnlineReporter.CurrentSettings>().Where(spSite => spSite.SPTenantName == selectedTenantName);
                if (filteredSites.ToList().Count > 0) {
                    cmboSPOnlineSiteURL.Text = filteredSites.ToList().Last().SPUrl;
                    cmboOneDriveAdminURL.Text = filteredSites.ToList().Last().ODUrl;
                } else {
                    cmboSPOnlineSiteURL.Text = "";
                    cmboOneDriveAdminURL.Text = "";
                }
            } catch (System.Exception ex) {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SelectSPUrl", ex.Message);
            }
        }

        /// <summary>
        /// Resets only the fields tied to the given combo box; the Exchange side also returns to
        /// single-factor and sets Valuestore.UseMFA to false.
        /// </summary>
        private void Clear_all_Records_in_configurationSettings(System.Windows.Controls.ComboBox selectedBox) {
            try {
                if (selectedBox.Name == "cmboExchangeOnlineTenantName") {
                    cmboExchangeOnlineUserName.Text = string.Empty;
                    TxtPasswordExchangeOnlineSettings.Password = string.Empty;

                    rdbSFA.IsChecked = true;
                    MailSuite.Support.Valuestore.UseMFA = false;
                } else if (selectedBox.Name == "cmboSPOnlineTenantName") {
                    cmboSPOnlineUserName.Text = string.Empty;
                    TxtPasswordSPOnlineSettings.Password = string.Empty;
                }
            } catch (System.Exception ex) {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Clear_all_Records_in_configurationSettings", ex.Message);
            }
        }

        /// <summary>
        /// Same profile lookup as for the SharePoint user: the stored password if a profile exists,
        /// otherwise an empty password.
        /// </summary>
        private void cmboExchangeOnlineUserName_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            try {
                SPOnlineReporter.ProfileManager objProfileManager = new SPOnlineReporter.ProfileManager();

                if (objProfileManager.IsProfileExists(cmboExchangeOnlineUserName.Text)) {
                    NetworkCredential Credential = (objProfileManager.GetNetworkCredential(cmboExchangeOnlineUserName.Text) as NetworkCredential);
                    TxtPasswordExchangeOnlineSettings.Password = Credential.Password;
                } else {
                    TxtPasswordExchangeOnlineSettings.Password = string.Empty;
                }
            } catch (System.Exception ex) {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "cmboExchangeOnlineUserName_SelectionChanged", ex.Message);
            }
        }


        /// <summary>
        /// The pattern accepts one or more digits, so "5" or "12" passes while "-" or "." is marked
        /// handled and never reaches the text.
        /// </summary>
        private void UDMin_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            Regex regex = new Regex("^[0-9][0-9]*$");
            e.Handled = !regex.IsMatch(e.Text);
        }

        /// <summary>
        /// Sets the module-listing flag from whichever option is checked; if neither is checked the
        /// flag keeps its previous value.
        /// </summary>
        private void RDBOtherSettingsShowAllModule_Checked(object sender, RoutedEventArgs e)
        {
            if (RDBOtherSettingsShowAllModule.IsChecked == true)
            {
                ShowAllModulesinModuleListing = true;
            }
            else if (RDBOtherSettingsShowOnlyLicensedModule.IsChecked == true)
            {
                ShowAllModulesinModuleListing = false;
            }
        }

        /// <summary>
        /// KeyDown is raised before the typed character reaches the text, so this stores the
        /// previous value: with "3" shown, typing 0 stores "3" while the box then shows "30".
        /// </summary>
        private void UDMin_KeyDown(object sender, KeyEventArgs e)
        {
            UDMinNumericValue = UDMin.Text.ToString();
        }


        private void rdbMFA_CheckedChanged(object sender, RoutedEventArgs e)
        {

            // The named grids can still be null if the handler runs while the window's XAML is
            // loading, so nothing is toggled until all three exist.
            if(grdUserName != null && grdUrl != null && grdPassword != null)
            {
                // Multi-factor disables the user name, URL and password inputs; any other state
                // enables them again.
                if(rdbMFA.IsChecked == true)
                {
                    grdUserName.IsEnabled = false;
                    grdUrl.IsEnabled = false;
                    grdPassword.IsEnabled = false;
                }
                else
                {
                    grdUserName.IsEnabled = true;
                    grdUrl.IsEnabled = true;
                    grdPassword.IsEnabled = true;
                }
            }
        }


        private void ToolBar_Loaded(object sender, RoutedEventArgs e) {

        }

        /// <summary>
        /// Fills the mail password only when a stored profile exists; otherwise the current
        /// password is left as typed.
        /// </summary>
        private void drpEmailUserName_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            try {
                SPOnlineReporter.ProfileManager objProfileManager = new SPOnlineReporter.ProfileManager();

                if (objProfileManager.IsProfileExists(drpEmailUserName.Text)) {
                    NetworkCredential Credential = (objProfileManager.GetNetworkCredential(drpEmailUserName.Text) as NetworkCredential);
                    txtEmailPassword.Password = Credential.Password;
                }
            } catch (System.Exception ex) {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "drpEmailUserName_SelectionChanged", ex.Message);
            }
        }

        private void txtSMTP_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e) {
            // An empty SMTP server clears and disables the mail user, password and from address; a
            // non-empty one only enables them again without restoring earlier values.
            if (string.IsNullOrEmpty(Convert.ToString((e.Source as TextBox).Text))) {
                drpEmailUserName.Text = string.Empty;
                txtEmailPassword.Password = string.Empty;
                txtFromAddress.Text = string.Empty;
                drpEmailUserName.IsEnabled = false;
                txtEmailPassword.IsEnabled = false;
                txtFromAddress.IsEnabled = false;
            } else {

                drpEmailUserName.IsEnabled = true;
                txtEmailPassword.IsEnabled = true;
                txtFromAddress.IsEnabled = true;
            }
        }

        /// <summary>
        /// Adds the trimmed address to the auto-mail list unless the same text is already there,
        /// compared exactly, so a value differing only in letter case becomes a separate entry.
        /// </summary>
        private void addAutoMailBtn_Click(object sender, RoutedEventArgs e) {
            try {
                string MailAddress = txtAutoMailAddress.Text.Trim();
                List<string> automailAddressCheck = new List<string>();
                if (MailAddress != null && MailAddress != String.Empty) {
                    // Each item is cast to ListBoxItem, which holds for items added by this
                    // handler since it always wraps the text in one.
                    foreach (ListBoxItem automailListBoxContent in lstAutoMail.Items) {
                        automailAddressCheck.Add(automailListBoxContent.Content.ToString());
                    }
                    if (!(automailAddressCheck.Contains(MailAddress))) {
                        ListBoxItem listBoxItem = new ListBoxItem();
                        listBoxItem.Content = MailAddress;
                        lstAutoMail.Items.Add(listBoxItem);
                    }
                    // The input box is cleared and the list shown even when the address was a
                    // duplicate and nothing was added.
                    txtAutoMailAddress.Text = string.Empty;
                    removeAutoMailBtn.Visibility = System.Windows.Visibility.Visible;
                    lstAutoMail.Visibility = System.Windows.Visibility.Visible;
                }
            } catch (Exception ex) {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "addAutoMailBtn_Click", ex.Message);
            }
        }

        private void removeAutoMailBtn_Click(object sender, RoutedEventArgs e) {
            try {
                if (lstAutoMail.SelectedItem != null) {
                    var selected = lstAutoMail.SelectedItem;
                    lstAutoMail.Items.Remove(selected);
                }
                // Runs even with no selection, so the list and remove button are hidden whenever
                // the list is empty.
                if (lstAutoMail.Items.Count == 0) {
                    removeAutoMailBtn.Visibility = System.Windows.Visibility.Hidden;
                    lstAutoMail.Visibility = System.Windows.Visibility.Hidden;
                }
            } catch (Exception ex) {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "removeAutoMailBtn_Click", ex.Message);
            }
        }
    }
}

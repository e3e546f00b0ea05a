/*
 * Backs a WPF control for provisioning new users. On load it fills the admin-role list and defines
 * three in-memory DataTables. It then starts a background task that awaits four loader methods in
 * turn before enabling TemplatePanel. The create button can first save the current choices as a
 * named template, which is a folder of XML files under the log folder. After that it calls
 * AllControlDatabaseStorage and checks that every ticked option has matching rows before calling
 * GetAllValue. The tables, lists and checkbox states held on the control are the state these steps
 * share, so the save and check steps read what loading and storage set up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Management.Automation;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;
using System.Data;
using System.IO;
using System.Xml.Serialization;
using Pelvera.Office.Application.WindowsManagement;
using SPOnlineReporter;
using MailArchiver;

namespace IxneVio.Provision_Users
{
    /// <summary>
    /// Interaction logic for ManageProvision.xaml
    /// </summary>
    public partial class ManageProvision : UserControl
    {
        int sesID = 1;
        string adminTag = string.Empty;
        /// <summary>
        /// Passed as the module name in every ErrorLog call in this control, so log entries from
        /// here can be grouped by source.
        /// </summary>
        string ModuleName = "IxneVio.Provision_User_ManageProvision";
        public ManageProvision()
        {
            // InitializeComponent has to run first because it creates the named XAML elements;
            // lblNote would still be null without it.
            InitializeComponent();
            // Valuestore.UserName is read once, at construction, so the note shows whatever user
            // was connected when the control was built.
            lblNote.Content = string.Format("Note: Email will be sent From connected tenant user: {0} and \nthe machine running the application must be configured to send external mails.", Valuestore.UserName);
        }
        bool PasswordHide = true;
        string strElasped = string.Empty;
        string strLicenseLocation = string.Empty;
        string strPWD = string.Empty;
        object dtNowString;
        /// <summary>
        /// btnCreate_Click uses the count of this list to tell whether any license has been chosen
        /// when the license option is ticked.
        /// </summary>
        public List<string> lstItems = new List<string>();
        public List<string> lstAllLicense = new List<string>();
        private bool strongPWD = false;
        public Dictionary<string, string[]> dctReplaceadditional = new Dictionary<string, string[]>();
        bool IsProgressCancel = false;
        bool isOK;
        bool? isForceChange;
        bool invalid;
        string strUserMailAddr = string.Empty;
        List<OrganizationInformation> orgInfoCOll = new List<OrganizationInformation>();
        Dictionary<string, string[]> dicExchg = new Dictionary<string, string[]>();
        bool? isLicenseTick;
        List<string> lstAdminRoleSelection = new List<string>();
        List<string> lstExchgRoleSelection = new List<string>();
        List<DetailNotion> lstExchgColl;
        #region UserControl_Loaded
        // Event handler for loaded event to load all defaults values to the controls.
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Templates load on every Loaded event, because this call comes before the early
            // return on the admin-role list below.
            try
            {
                LoadTemplates();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "UserControl_Loaded", ex.Message);
            }
            #region Admin Roles
            try
            {
                // WPF can raise Loaded again when the control is re-added to the visual tree. This
                // return exits the whole handler, so the column setup and the background task
                // below also run only once. A second run would throw on Columns.Add, because
                // DataColumnCollection rejects a duplicate column name.
                if (lstAdminRoleItem.Items.Count != 0)
                    return;

                // The timestamp is formatted with the invariant culture in a fixed month/day/year
                // 24-hour pattern, so the text passed to ConvertValueToDbtype has the same shape
                // whatever the machine's regional settings are. It is captured once per load, not
                // per user created.
                dtNowString = ConvertValueToDbtype(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");

                // Each entry pairs the text in ItemVal with a TaggieVal string that can differ
                // from it, for example "Password administrator" with "Helpdesk Administrator". All
                // nine entries start unchecked.
                IList<DetailNotion> lstDetail = new List<DetailNotion>()
                {
                new DetailNotion(){ ItemVal = "Billing Administrator", TaggieVal = "Billing Administrator",IsChecked=false},
                new DetailNotion(){ ItemVal = "Dynamics 365 service administrator", TaggieVal = "CRM Service Administrator",IsChecked=false},
                new DetailNotion(){ ItemVal = "Exchange administrator", TaggieVal = "Exchange Service Administrator",IsChecked=false},
                new DetailNotion(){ ItemVal = "Password administrator", TaggieVal = "Helpdesk Administrator",IsChecked=false},
                new DetailNotion(){ ItemVal = "Skype for Business administrator", TaggieVal = "Lync Service Administrator",IsChecked=false},
                new DetailNotion(){ ItemVal = "Power BI service administrator", TaggieVal = "Power BI Service Administrator",IsChecked=false},
                new DetailNotion(){ ItemVal = "Service administrator", TaggieVal = "Service Support Administrator",IsChecked=false},
                new DetailNotion(){ ItemVal = "SharePoint administrator", TaggieVal = "SharePoint Service Administrator",IsChecked=false},
                new DetailNotion(){ ItemVal = "User management administrator", TaggieVal = "User Account Administrator",IsChecked=false}

                };



                lstAdminRoleItem.ItemsSource = lstDetail;
            }

            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "UserControl_Loaded - I", ex.Message);
            }
            #endregion

            try
            {
                // Columns added without a type default to string. SessID is switched to int right
                // after it is added, and before any rows exist, because a column's DataType can't
                // be changed once the table holds data.
                GenTabl.TableName = "GetGeneral_tbl";
                GenTabl.Columns.Add("First Name");
                GenTabl.Columns.Add("Last Name");
                GenTabl.Columns.Add("Mail Address");
                GenTabl.Columns.Add("Display Name");
                GenTabl.Columns.Add("Sign-In");
                GenTabl.Columns.Add("Pass Code");
                GenTabl.Columns.Add("Change Status");
                GenTabl.Columns.Add("Transfer Status");
                GenTabl.Columns.Add("Transfer Mail");
                GenTabl.Columns.Add("SessID");
                GenTabl.Columns["SessID"].DataType = typeof(int);
                GenTabl.Columns.Add("Refreshed On");

                AddlnTabl.TableName = "GetAdditionalDetails_tbl";
                AddlnTabl.Columns.Add("Job Title");
                AddlnTabl.Columns.Add("Department");
                AddlnTabl.Columns.Add("Office");
                AddlnTabl.Columns.Add("Office Phone");
                AddlnTabl.Columns.Add("Mobile Phone");
                AddlnTabl.Columns.Add("Fax number");
                AddlnTabl.Columns.Add("Street address");
                AddlnTabl.Columns.Add("City");
                AddlnTabl.Columns.Add("State or province");
                AddlnTabl.Columns.Add("Zip or postal");
                AddlnTabl.Columns.Add("Country or region");
                AddlnTabl.Columns.Add("SessID");
                AddlnTabl.Columns["SessID"].DataType = typeof(int);
                AddlnTabl.Columns.Add("Refreshed On");

                // btnCreate_Click filters rows of this table on the State column using the values
                // "Permission", "Group Membership", "Admin Role" and "Exchange Role", so whatever
                // fills it must write exactly those strings.
                RawTabl.TableName = "GetCollaboration_tbl";
                RawTabl.Columns.Add("State");
                RawTabl.Columns.Add("Domain");
                RawTabl.Columns.Add("Activity");
                RawTabl.Columns.Add("Selection");
                RawTabl.Columns.Add("SessID");
                RawTabl.Columns["SessID"].DataType = typeof(int);
                RawTabl.Columns.Add("Refreshed On");

                // Runs only after all three schemas are defined, in the same try block, so a
                // failure in any column setup skips it.
                CreateDBTable();

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "UserControl_Loaded - II", ex.Message);
            }

            // The loaders run on a thread-pool thread so the UI stays responsive, and each is
            // awaited before the next starts. TemplatePanel can only be touched from the UI
            // thread, so enabling it is marshalled through the dispatcher once all four loaders
            // have finished.
            Task.Run(async () =>
            {
                await AllAvailableDomain();
                await GetCountryFullName();
                await GetLicenseInfoOrganization();
                await Office365ExchangeRoles();
                await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    TemplatePanel.IsEnabled = true;
                }), null);
            });
        }

        #endregion
        #region Create Provision
        /// <summary>
        /// An async void event handler; the try/catch is what keeps an exception from an awaited
        /// call from escaping to the dispatcher.
        /// </summary>
        private async void btnCreate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool isSaveTemplateValidSuccess = true;
                // Template saving comes before anything else. An empty name shows a warning and
                // stops creation. A false return from SaveSettingsAsTemplate, for example after
                // the user declines to overwrite an existing template, also stops creation,
                // because nothing below runs unless the flag stays true.
                if (chkSaveTemplate.IsChecked == true)
                {
                    if (txtTemplateName.Text.Trim() == string.Empty)
                    {
                        isSaveTemplateValidSuccess = false;
                        MessageBox.Show("Template name cannot be empty. Enter the template name and try again", "Create Template", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    else
                    {
                        isSaveTemplateValidSuccess = SaveSettingsAsTemplate();
                    }
                }
                if (isSaveTemplateValidSuccess)
                {
                    // Called before the checks below, which read RawTabl.
                    AllControlDatabaseStorage();

                    // IsFound is set to true when a required selection is missing, so a true value
                    // leads to the "Provide all the required values" message instead of
                    // GetAllValue.
                    bool IsFound = false;
                    bool isLicPerm = false;
                    // A ticked license option with an empty lstItems marks the input as
                    // incomplete. In that case the else branch, with the permission, group,
                    // admin-role and Exchange-role checks, is skipped entirely.
                    if (chkLicense.IsChecked == true && lstItems.Count == 0)
                    {
                        IsFound = true;
                    }
                    else
                    {
                        if (chkPermission.IsChecked == true)
                        {
                            // Each ticked option needs at least one RawTabl row whose State
                            // matches it. For example, with group membership ticked and no row
                            // whose State is "Group Membership", IsFound becomes true. Any one
                            // missing option is enough.
                            if (RawTabl.AsEnumerable().Where(x => x.Field<string>("State") == "Permission").Any() == false)
                            {
                                IsFound = true;
                            }
                        }
                        if (chkGroupMembership.IsChecked == true)
                        {
                            if (RawTabl.AsEnumerable().Where(x => x.Field<string>("State") == "Group Membership").Any() == false)
                            {
                                IsFound = true;
                            }
                        }

                        if (chkAdminRoles.IsChecked == true)
                        {
                            if (RawTabl.AsEnumerable().Where(x => x.Field<string>("State") == "Admin Role").Any() == false)
                            {
                                IsFound = true;
                            }
                        }

                        if (chkExchgRoles.IsChecked == true)
                        {
                            if (RawTabl.AsEnumerable().Where(x => x.Field<string>("State") == "Exchange Role").Any() == false)
                            {
                                IsFound = true;
                            }
                        }
                    }

                    // The permission prompt is only shown when the license option is unticked,
                    // permissions are ticked and nothing required is missing.
                    if (chkLicense.IsChecked == false && chkPermission.IsChecked == true && !IsFound)
                    {
                        if (MessageBox.Show("Assigning Mailbox permissions will be skipped, since the Exchange Online license is not selected for the user. \n \n Do you want to proceed with the user creation?", "Provision user", MessageBoxButton.YesNo, MessageBoxImage.Question) ==
                        MessageBoxResult.Yes)
                        {
                            isLicPerm = true;
                            await GetAllValue();
                        }
                    }

                    if (chkLicense.IsChecked == false && chkConditionalAccess.IsChecked == true && !IsFound)
                    {
                        MessageBox.Show("Assigning conditional access will be skipped, since the Exchange Online license is not selected for the user. \n \n Do you want to proceed with the user creation?", "Provision user", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    }

                    // Creation proceeds through GetAllValue only when no ticked option lacked its
                    // rows.
                    if (!IsFound)
                    {
                        await GetAllValue();
                    }
                    else
                    {
                        if (!isLicPerm)
                        {
                            MessageBox.Show("Provide all the required values", "Provision user", MessageBoxButton.OK, MessageBoxImage.Information);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnCreate_Click - I", ex.Message);
            }
        }
        #endregion
        #region SaveSettingsAsTemplate
        /// <summary>
        /// Builds a one-row "MainSettings" table from the checkbox, radio button and text values on
        /// screen and writes it to {log folder}\ProvisionTemplates\{template
        /// name}\MainSettings.xml. The return value tells btnCreate_Click whether to continue; it
        /// is false only when the user declines to overwrite.
        /// </summary>
        private bool SaveSettingsAsTemplate()
        {
            bool isSaveTemplateSuccess = true;

            try
            {
                #region MainSettings Template
                // The columns are untyped, so each bool stored below goes into the row as its
                // string form, "True" or "False".
                DataTable dtTemplate = new DataTable("MainSettings");
                dtTemplate.Columns.Add("ChkConditionalAccess");
                dtTemplate.Columns.Add("DisableExchangeSync");
                dtTemplate.Columns.Add("DisableOWADevice");
                dtTemplate.Columns.Add("DisableOWA");
                dtTemplate.Columns.Add("ChkLicenses");
                dtTemplate.Columns.Add("ChkCopyLicense");
                dtTemplate.Columns.Add("CopyLicenseFrom");
                dtTemplate.Columns.Add("UsageLocation");
                dtTemplate.Columns.Add("ChkMailboxPermissions");
                dtTemplate.Columns.Add("ChkCopyMailboxPermissions");
                dtTemplate.Columns.Add("CopyPermissionsFrom");
                dtTemplate.Columns.Add("ChkGroupMembership");
                dtTemplate.Columns.Add("ChkCopyGroupMembership");
                dtTemplate.Columns.Add("CopyGroupsFrom");
                dtTemplate.Columns.Add("ChkAdminRoles");
                dtTemplate.Columns.Add("ChkCopyAdminRoles");
                dtTemplate.Columns.Add("CopyAdminRolesFrom");
                dtTemplate.Columns.Add("ChkExchangeRoles");
                dtTemplate.Columns.Add("ChkCopyExchangeRoles");
                dtTemplate.Columns.Add("CopyExchangeRolesFrom");
                DataRow drowTemp = dtTemplate.NewRow();

                // IsChecked is a bool?, and .Value throws InvalidOperationException when it is
                // null. Any such exception lands in the catch below.
                drowTemp["ChkConditionalAccess"] = chkConditionalAccess.IsChecked.Value;
                drowTemp["DisableExchangeSync"] = chkExchgSync.IsChecked.Value;
                drowTemp["DisableOWADevice"] = chkOWADevice.IsChecked.Value;
                drowTemp["DisableOWA"] = chkOWADisable.IsChecked.Value;

                drowTemp["ChkLicenses"] = chkLicense.IsChecked.Value;
                drowTemp["ChkCopyLicense"] = rdCopyLicense.IsChecked.Value;
                drowTemp["CopyLicenseFrom"] = txtAddLicense.Text;
                drowTemp["UsageLocation"] = cboxLocation.Text;

                drowTemp["ChkMailboxPermissions"] = chkPermission.IsChecked.Value;
                drowTemp["ChkCopyMailboxPermissions"] = rdCopyPermission.IsChecked.Value;
                drowTemp["CopyPermissionsFrom"] = txtAddPermission.Text;

                drowTemp["ChkGroupMembership"] = chkGroupMembership.IsChecked.Value;
                drowTemp["ChkCopyGroupMembership"] = rdCopyGroup.IsChecked.Value;
                drowTemp["CopyGroupsFrom"] = txtAddGroupMembership.Text;

                drowTemp["ChkAdminRoles"] = chkAdminRoles.IsChecked.Value;
                drowTemp["ChkCopyAdminRoles"] = rdCopyAdminRoles.IsChecked.Value;
                drowTemp["CopyAdminRolesFrom"] = txtAddAdminRole.Text;

                drowTemp["ChkExchangeRoles"] = chkExchgRoles.IsChecked.Value;
                drowTemp["ChkCopyExchangeRoles"] = rdCopyExchgRoles.IsChecked.Value;
                drowTemp["CopyExchangeRolesFrom"] = txtAddExchgRole.Text;

                dtTemplate.Rows.Add(drowTemp);
                string strTempFolderPath = string.Format(@"{0}\ProvisionTemplates\{1}", Common.getLogFOlder(), txtTemplateName.Text.Trim());
                string strTempMainFile = string.Format(@"{0}\ProvisionTemplates\{1}\MainSettings.xml", Common.getLogFOlder(), txtTemplateName.Text.Trim());
                // A new template name creates the folder and writes the file directly. An existing
                // folder is treated as an existing template and needs the user's confirmation
                // before MainSettings.xml is replaced.
                if (!Directory.Exists(strTempFolderPath))
                {
                    Directory.CreateDirectory(strTempFolderPath);
                    dtTemplate.WriteXml(strTempMainFile);
                    isSaveTemplateSuccess = true;
                }
                else
                {
                    if (MessageBox.Show("Template with the same name already exists. Do you want to overwrite the existing template?", "Save Template", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        dtTemplate.WriteXml(strTempMainFile);
                        isSaveTemplateSuccess = true;
                    }
                    else
                    {
                        isSaveTemplateSuccess = false;
                    }
                }
                #endregion

                #region Group Membership
                // Section files are written only when the main file step succeeded and the
                // matching option is ticked. If the user declines an overwrite, none of the old
                // template's files are touched.
                if (isSaveTemplateSuccess && chkGroupMembership.IsChecked == true)
                {
                    SaveGroupMembership();
                }
                #endregion
                #region License Checked license
                if (isSaveTemplateSuccess && chkLicense.IsChecked == true)
                {
                    SaveLicenseChecked();
                }
                #endregion
                #region Mailbox Permissions
                if (isSaveTemplateSuccess && chkPermission.IsChecked == true)
                {
                    SaveMailboxPermissions();
                }
                #endregion
                #region Admin and Exchange roles
                // One AdminRoles.xml file serves both the admin-role and the Exchange-role
                // options, so ticking either one writes it.
                if (isSaveTemplateSuccess && (chkExchgRoles.IsChecked == true || chkAdminRoles.IsChecked == true))
                {
                    SaveAdminRoles();
                }
                #endregion
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SaveSettingsAsTemplate", ex.Message);
            }
            return isSaveTemplateSuccess;
        }
        #endregion

        #region SaveAdminRoles
        /// <summary>
        /// Serializes the Adminroles list into a ProvisionAdminRolesList and writes it as
        /// AdminRoles.xml in the template folder. The folder is created if missing, so this works
        /// even when called on its own. StreamWriter(path) truncates an existing file, so a
        /// previous AdminRoles.xml is replaced rather than appended to.
        /// </summary>
        private void SaveAdminRoles()
        {
            try
            {
                string strXMLFolderPath = string.Format(@"{0}\ProvisionTemplates\{1}", Common.getLogFOlder(), txtTemplateName.Text.Trim());
                string strXmlFile = string.Format(@"{0}\ProvisionTemplates\{1}\AdminRoles.xml", Common.getLogFOlder(), txtTemplateName.Text.Trim());
                if (!Directory.Exists(strXMLFolderPath))
                {
                    Directory.CreateDirectory(strXMLFolderPath);
                }
                if (Adminroles != null)
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(MailArchiver.ProvisionAdminRolesList));
                    MailArchiver.ProvisionAdminRolesList groupList = new MailArchiver.ProvisionAdminRolesList();
                    // Each item is copied into the wrapper's ConversationList in list order, which
                    // is the shape XmlSerializer writes out.
                    foreach (MailExport.ProvisionAdminRoles grp in Adminroles)
                    {
                        groupList.ConversationList.Add(grp);
                    }
                    StreamWriter streamer = new StreamWriter(strXmlFile);
                    serializer.Serialize(streamer, groupList);
                    streamer.Close();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SaveAdminRoles", ex.Message);
            }


        }
        #endregion

        #region SaveMailboxPermissions
        /// <summary>
        /// Same steps as SaveAdminRoles, applied to the MBpermissions list and written to
        /// MailboxPermissions.xml in the same template folder.
        /// </summary>
        private void SaveMailboxPermissions()
        {
            try
            {
                string strXMLFolderPath = string.Format(@"{0}\ProvisionTemplates\{1}", Common.getLogFOlder(), txtTemplateName.Text.Trim());
                string strXmlFile = string.Format(@"{0}\ProvisionTemplates\{1}\MailboxPermissions.xml", Common.getLogFOlder(), txtTemplateName.Text.Trim());
                if (!Directory.Exists(strXMLFolderPath))
                {
                    Directory.CreateDirectory(strXMLFolderPath);
                }
                if (MBpermissions != null)
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(MailArchiver.ProvisionMailPermissionsList));
                    MailArchiver.ProvisionMailPermissionsList groupList = new MailArchiver.ProvisionMailPermissionsList();
                    foreach (MailExport.ProvisionMailPermissions grp in MBpermissions)
                    {
                        groupList.ConversationList.Add(grp);
                    }
                    // An exception in Serialize skips Close, and the catch below only logs the
                    // message.
                    StreamWriter streamer = new StreamWriter(strXmlFile);
                    serializer.Serialize(streamer, groupList);
                    streamer.Close();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SaveMailboxPermissions", ex.Message);
            }


        }
        #endregion
        /// <summary>
        /// Working collections, one per template section. SaveSettingsAsTemplate and its helpers
        /// serialize Adminroles and MBpermissions from here into the template files.
        /// </summary>
        List<MailExport.ProvisionLicense> LicenseCollection = new List<MailExport.ProvisionLicense>();
        List<MailExport.ProvisionMailPermissions> MBpermissions = new List<MailExport.ProvisionMailPermissions>();
        List<MailExport.ProvisionGroupMembership> GbMembership = new List<MailExport.ProvisionGroupMembership>();
        List<MailExport.ProvisionAdminRoles> Adminroles = new List<MailExport.ProvisionAdminRoles>();
        /// <summary>
        /// Holds PowerShell result objects; it starts as an empty collection, not null.
        /// </summary>
        Collection<PSObject> availableLicenses=new Collection<PSObject>();

        /// <summary>
        /// Kept separate from the working collections above, one list per section type.
        /// </summary>
        List<MailExport.ProvisionLicense> LicenseCollectionFromTemplate = new List<MailExport.ProvisionLicense>();
        List<MailExport.ProvisionMailPermissions> MBpermissionsFromTemplate = new List<MailExport.ProvisionMailPermissions>();
        List<MailExport.ProvisionGroupMembership> GbMembershipFromTemplate = new List<MailExport.ProvisionGroupMembership>();
        List<MailExport.ProvisionAdminRoles> AdminrolesFromTemplate = new List<MailExport.ProvisionAdminRoles>();
        /// <summary>
        /// Created empty here; UserControl_Loaded gives them their names and columns on first load,
        /// so code that reads their columns must run after that point.
        /// </summary>
        DataTable GenTabl = new DataTable();
        DataTable AddlnTabl = new DataTable();
        DataTable RawTabl = new DataTable();
    }
    
}

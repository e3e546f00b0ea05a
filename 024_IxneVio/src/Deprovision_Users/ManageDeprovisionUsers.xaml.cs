/*
 * Prepares a WPF screen for deprovisioning a chosen set of users, using the connected tenant login
 * kept in Valuestore. UserLoadContent takes a recipient dictionary keyed by user name and stores
 * it both locally and in Valuestore. It seeds the sender list with the tenant user and derives a
 * SharePoint admin URL from that user's domain. It then fills five list boxes with the same
 * recipient keys, drops stale replace-details entries and resets export folders and load flags.
 * LoadTemplates, run on the Loaded event, fills the template drop-down. Both methods log
 * exceptions instead of rethrowing them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Data.OleDb;
using MailSuite.Support;
using System.Data.SQLite;
using System.IO;
using System.Windows.Forms;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Controls.DataVisualization;
using Microsoft.Online.SharePoint.TenantAdministration;
using Microsoft.SharePoint.Client;
using Microsoft.Win32;
using MailExport;
using Pelvera.Office.Application.UI;

namespace IxneVio.Deprovision_Users
{
    /// <summary>
    /// Interaction logic for ManageDeprovisionUsers.xaml
    /// </summary>
    public partial class ManageDeprovisionUsers : System.Windows.Controls.UserControl
    {
        #region Variables

        object Connection;

        private CommonClass objCommon = new CommonClass();
        public string Username = string.Empty;
        public string Password = string.Empty;

        private DataTable recordsTable = new System.Data.DataTable();

        DateTime dateCollectionTime = DateTime.Now;
        public List<ADUserDetails> adusers = new List<ADUserDetails>();
        int index;
        // Defining sessionIndex
        int sessionIndex;

        public List<string> lstEmailAddress = new List<string>();

        public string ForwardingType = string.Empty;

        /// <summary>
        /// Keyed by user name; UserLoadContent assigns the caller's dictionary here by reference,
        /// so this field, Valuestore.RecipientCollection and the caller's dictionary are one
        /// object.
        /// </summary>
        public Dictionary<string, string[]> dctDeprovisionUsersColl = new Dictionary<string, string[]>();
        public Dictionary<string, string[]> ForwardEmailUserCollection = new Dictionary<string, string[]>();

        public short Reports;

        //New Resetusers variables
        public bool blnResetUserPassword = false;

        //New GrantUsersAccessAsAdmin variables
        public bool blnGrantUserAccesstoAdmin = false;
        //New WipeMobileDevice variables
        public bool blnWipeMobileDevice = false;
        //New RemoveLicenses variables
        public bool blnRemoveLicenses = false;
        //New ReplaceAccount variables
        public bool blnReplaceAccount = false;
        public bool blnForwardAddresstoAnotherMailbox = false;
        public bool blnStopEmailForward = false;
        public bool blnForwardAddresstoDistributionGroup = false;
        public bool blnArchiveMailbox = false;
        public bool blnConverttoSharedMailbox = false;
        public bool blnRemoveUserfromDistributionGroups = false;
        public bool blnRemoveUserfromADAdministrationRoles = false;
        public bool blnRemoveUserfromAdminRoles = false;
        public bool blnGrantAccesstoAdmintoUserOnedrive = false;
        public bool blnArchiveUserOneDrive = false;
        public bool blnCopyRolePermissions = false;
        public bool blnCopyAdminRolePermissions = false;
        public bool blnCopyGroupMembership = false;
        public bool blnReplaceOneDrivePermissions = false;
        public bool blnReplaceUserLicenses = false;
        public bool blnDeleteUser = false;
        public bool blnDeleteUserfromRecycleBin = false;
        public bool blnRestrictUser = false;
        public UpdateCallback ProcssUpdater = null;
        private bool OutlookMissing = false;
        public bool blnSendEmail;
        public bool blnForcePasswordChange;
        public int iCount;
        public bool RefreshAllUsers = false;
        public bool RefreshForwardingAddressMailbox = false;
        private bool isProcessEnded = false;
        public bool IsLoadedAttributes;
        public bool Permissionstatus;
        public bool IsCancelled=false;
        public bool blnValidate;
        public bool blnValidateChecked;
        /// <summary>
        /// This flag and LoadAdminRoles are set back to false on every UserLoadContent call.
        /// </summary>
        public bool LoadDistributionGroups=false;
        public bool LoadAdminRoles = false;
        private ProcessStatusUpdater objStatusUpdater = new ProcessStatusUpdater(true);
        public ClientContext context;
        public ClientContext parentContext;
        public List<string> lstEmailAddrCol = new List<string>();
        public Dictionary<string, string[]> dctReplaceadditional = new Dictionary<string, string[]>();
        /// <summary>
        /// Survives reloads; UserLoadContent removes only the entries whose SelectedUserName is no
        /// longer a recipient key, so details for users still selected are kept.
        /// </summary>
        private List<UserDeprovisionReplaceDetails> UserReplaceAdditionalDetailsClass = new List<UserDeprovisionReplaceDetails>();

        private StringBuilder _documentTextBuilder = new StringBuilder();

        public string strExportOverwriteCondition = string.Empty;

        /// <summary>
        /// Emptied on every UserLoadContent call, so forwarding choices from an earlier selection
        /// do not carry over.
        /// </summary>
        public Dictionary<string, string[]> dctForwardEmailAddrCol = new Dictionary<string, string[]>();
         public Dictionary<string, string[]> dctCopyPermEmailAddrCol = new Dictionary<string, string[]>();
         public Dictionary<string, string[]> dctCopyAdminPermEmailAddrCol = new Dictionary<string, string[]>();
         public Dictionary<string, string[]> dctCopyGroupMembershipAddrCol = new Dictionary<string, string[]>();
         public string TaskName = string.Empty;
         public System.Windows.Controls.TabControl tabcontrol = new System.Windows.Controls.TabControl();
         public string personalurl = string.Empty;
        #endregion


        #region Events

         /// <summary>
         /// Only the template list is filled here; a failure is written to the error log and the
         /// control still loads.
         /// </summary>
         private void UserControl_Loaded(object sender, RoutedEventArgs e)
         {
             try
             {
                 LoadTemplates();
             }
             catch (Exception ex)
             {
                 Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "UserControl_Loaded", ex.Message);
             }
         }

        #endregion

         /// <summary>
         /// Must run after Valuestore holds the tenant user name and password, since both are read
         /// from there; calling it again fully rebuilds every list box from the new collection.
         /// </summary>
         public void UserLoadContent(Dictionary<string, string[]> RecipientCollection)
         {
             try
             {
                 NormeBex.Sample.sessionIndex = 0;
                 dctDeprovisionUsersColl = RecipientCollection;
                 Valuestore.RecipientCollection = RecipientCollection;
                 Username = Valuestore.UserName;
                 Password = Valuestore.Password;


                 // Sending email is on by default, and the note below names the tenant user as the
                 // sender.
                 ChkSendEmail.IsChecked = true;
                 PnlExpander.Visibility = System.Windows.Visibility.Visible;

                 lvwSelectedEmailAddress.Items.Clear(); lstEmailAddress.Clear(); lstEmailAddrCol.Clear();
                 lvwSelectedEmailAddress.Items.Add(Username);
                 // lstEmailAddress holds the lower-cased address and lstEmailAddrCol the trimmed
                 // one; the two lists differ in normalisation. Both are cleared with the list view,
                 // so a reload keeps the tenant user once.
                 lstEmailAddress.Add(Username.ToLower());
                 lstEmailAddrCol.Add(Username.Trim());
                 // Not reset in this method, so each call adds one more to the count.
                 iCount++;

                 string strmsg = string.Format("Note: Email will be sent From connected tenant user: {0} and the machine running the application must be configured to send external mails.", Username);

                 lblNote.Content = strmsg;

                 // Domains are loaded only when IsLoadedAttributes is false, while sites and the
                 // export location are reloaded on every call.
                 if (!IsLoadedAttributes)
                 {
                     LoadDomainsinCombobox();
                 }
                 LoadSites(true);
                 LoadExportLocation(true);

                 var strOrganizationname = Valuestore.UserName.Split('@')[1].ToString().Split('.')[0].ToString();
                 var strAdminUrl = string.Format("https://{0}-admin.sharepoint.com", strOrganizationname);
                 cboAdminUrlforODAccess.Text = strAdminUrl;
                 cboAdminUrlforODArchive.Text = strAdminUrl;
                 // One variable is reused, but each loop creates fresh ListBoxItem instances,
                 // since a WPF item can sit in only one list at a time.
                 System.Windows.Controls.ListBoxItem ObjItem = null;

                 lbxSelectedUsers.Items.Clear();
                 // Items follow the dictionary's enumeration order, and this same order is used
                 // for all five lists.
                 foreach (KeyValuePair<string, string[]> lstcollection in dctDeprovisionUsersColl)
                 {
                     ObjItem = new System.Windows.Controls.ListBoxItem();
                     ObjItem.Content = lstcollection.Key;

                     lbxSelectedUsers.Items.Add(ObjItem);
                 }

                 #region forwarding address
                 // Selects the first user so the detail panes start with a user selected.
                 lbxSelectedUsers.SelectedIndex = 0;

                 // The forwarding list holds the same user keys as the selected-users list, so
                 // each user can get its own forwarding target.
                 lbxForwardMailbox.Items.Clear();
                 foreach (KeyValuePair<string, string[]> lstcollection in dctDeprovisionUsersColl)
                 {
                     ObjItem = new System.Windows.Controls.ListBoxItem();
                     ObjItem.Content = lstcollection.Key;

                     lbxForwardMailbox.Items.Add(ObjItem);
                 }

                 lbxForwardMailbox.SelectedIndex = 0;
                 #endregion

                 #region Copy role permissions
                 // Role-permission copying gets its own list of the same users, with the first
                 // entry selected after filling.
                 lblCopyRolePerm.Items.Clear();
                 foreach (KeyValuePair<string, string[]> lstcollection in dctDeprovisionUsersColl)
                 {
                     ObjItem = new System.Windows.Controls.ListBoxItem();
                     ObjItem.Content = lstcollection.Key;

                     lblCopyRolePerm.Items.Add(ObjItem);
                 }

                 lblCopyRolePerm.SelectedIndex = 0;

                 lblCopyAdminRolePerm.Items.Clear();
                 foreach (KeyValuePair<string, string[]> lstcollection in dctDeprovisionUsersColl)
                 {
                     ObjItem = new System.Windows.Controls.ListBoxItem();
                     ObjItem.Content = lstcollection.Key;

                     lblCopyAdminRolePerm.Items.Add(ObjItem);
                 }

                 lblCopyAdminRolePerm.SelectedIndex = 0;

                 // Group-membership copying also gets the full user list, in the same order as the
                 // other lists.
                 lblCopyGroup.Items.Clear();
                 foreach (KeyValuePair<string, string[]> lstcollection in dctDeprovisionUsersColl)
                 {
                     ObjItem = new System.Windows.Controls.ListBoxItem();
                     ObjItem.Content = lstcollection.Key;

                     lblCopyGroup.Items.Add(ObjItem);
                 }

                 lblCopyGroup.SelectedIndex = 0;

                 #endregion
                 #region ReplaceAdditionaldetails

                 // Stale entries are gathered first and removed in a second loop, because removing
                 // from a List while a foreach walks it throws InvalidOperationException.
                 var removeduserslist = new List<UserDeprovisionReplaceDetails>();

                 foreach (var userdetail in UserReplaceAdditionalDetailsClass)
                 {
                     // An entry counts as stale when its user name, as a string, is not a key of
                     // the new recipient collection.
                     if (!RecipientCollection.ContainsKey(userdetail.SelectedUserName.ToString()))
                         removeduserslist.Add(userdetail);
                 }

                 foreach (var userdetail in removeduserslist)
                 {
                     UserReplaceAdditionalDetailsClass.Remove(userdetail);
                 }

                 #endregion

                 dctForwardEmailAddrCol.Clear();

                 string strFolder = string.Empty;
                 // The returned base folder plus "\Export" goes to both boxes, e.g. C:\App gives
                 // C:\App\Export.
                 strFolder = Product.CurrentPath(ref strFolder);
                 var strExport = string.Format("{0}\\{1}", strFolder, "Export");

                 txtArchiveLocation.Text = strExport;
                 txtExportLocation.Text = strExport;

                 // Reset here so distribution groups and admin roles for the new user set are
                 // fetched again instead of reused.
                 LoadDistributionGroups = false;
                 LoadAdminRoles = false;

                 // The archive step starts on the option that skips export.
                 rbtnArchiveUserSkipExport.IsChecked = true;
             }
             catch (Exception ex)
             {
                 Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "UserLoadContent()", ex.Message);
             }
         }

         /// <summary>
         /// The drop-down ends with "None" first and then one entry per file found in the
         /// DeprovisionTemplates folder under the log folder.
         /// </summary>
         private void LoadTemplates()
         {
             string strMethodName = "LoadTemplates";
             try
             {
                 drpSelectTemplate.Items.Clear();
                 // "None" is added before the folder is read, so it stays at index 0 and selected
                 // even when reading the folder fails.
                 drpSelectTemplate.Items.Add("None");
                 drpSelectTemplate.SelectedIndex = 0;
                 var strDeprLocation = Common.getLogFOlder();

                 DirectoryInfo d = new DirectoryInfo(string.Format("{0}\\{1}", strDeprLocation, "DeprovisionTemplates"));

                 // A missing folder makes GetFiles throw DirectoryNotFoundException, which is
                 // logged and leaves only "None"; every file name is shown without its extension,
                 // e.g. Offboard.xml as "Offboard".
                 foreach (var ObjFileInfo in d.GetFiles())
                 {
                     string Name = System.IO.Path.GetFileNameWithoutExtension(ObjFileInfo.FullName);
                     drpSelectTemplate.Items.Add(Name);
                 }
             }
             catch (Exception ex)
             {
                 Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, strMethodName, ex.Message);
             }
         }

    }
}

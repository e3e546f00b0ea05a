/*
 * Runs a multi-mode wizard window whose behaviour is chosen by the static ReportHeader caption:
 * mailbox permissions, mailbox folder permissions, group members, admin role members, resetting
 * non-owner mailbox access, or copying role permissions. Each Next click validates the current
 * page with IsValidPage, advances iPageIndex, and then either moves to the second page or runs
 * that mode's action. Each action copies report identifiers and the page selections into the
 * shared static Valuestore and calls SetInfoForUsers, which opens the report database and passes
 * everything to FunctionsOfMA.GetData. A success message depends on MailboxCategory.blnCancel, and
 * the window closes after an action. Static collections on the page classes are cleared on load,
 * on cancel or on completion, because those collections outlive this window.
 */
namespace MailboxPermission
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    #region Namespace

    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Data.SQLite;
    using System.Data.OleDb;    
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using MailSuite.Support;
    using System.Collections.ObjectModel;
    using System.Management.Automation;
    using System.Management.Automation.Runspaces;
    using Microsoft.Exchange.WebServices.Data;
    using Pelvera.Office.Application.UI;
    using Pelvera.Office.Application.Logging;
    using System.Security;
    using ZalvaVik;
    using NormeBex;
    using System.Web;
    using System.Collections.Generic;

    #endregion Namespace

    public partial class MainWindow : Window
    {
        // Class Name 
        private const string Class_Name = "MailboxPermissions";
        /// <summary>
        /// Static, so the caller sets it before showing the window, and every handler compares it
        /// against six exact captions. If it matches none of them, WindowLoad navigates nowhere,
        /// IsValidPage always returns false, and Next does nothing.
        /// </summary>
        public static string ReportHeader = string.Empty;
        public static string ReportHeaderName = string.Empty;
        public string ReportHeaderValue;

        private ProcessStatusUpdater ProcessStatus_Status = null;
        /// <summary>
        /// Each page is created once, along with the window, and reused. Going Back and then Next
        /// returns to the same page object with its selections still in place.
        /// </summary>
        PgPermissionSelection objPageNavigator1 = new PgPermissionSelection();
        PgMailboxSelection objPageNavigator2 = new PgMailboxSelection();
        PgMBFolderPermission objPageNavFolder1 = new PgMBFolderPermission();
        PgMBFoldUserMailbox objPageNavFolder2 = new PgMBFoldUserMailbox();
        PgMBUserMailbox objPageMBUserMailbox = new PgMBUserMailbox();
        PgManageGroupMembers objPageManageGroupMembers = new PgManageGroupMembers();
        PgManageAdminRoleMembers objPageManageAdminRoleMembers = new PgManageAdminRoleMembers();
        PgResetNonOwnerMailboxAccess objPageResetNonOwnerMailboxAccess = new PgResetNonOwnerMailboxAccess();
        PgCopyRolePermissions objCopyRolePermission = new PgCopyRolePermissions();

        /// <summary>
        /// These header and description pairs are written into lblHeaderName and
        /// lblHeaderDescription. The two-step modes prefix the header with "Step n of 2 : " in
        /// WindowLoad and ChangeHeaderandDescription.
        /// </summary>
        string strHeaderOne = "Select Permission(s)";
        string strDescriptionOne = "Select Permissions for which you wish to assign or remove permissions for selected Users to the selected Mailboxes.";
        string AddManageFolderPermissionHeader = "Select Users and Mailbox Folders";
        string AddManageFolderPermissionDescription = "Select Users and Mailbox Folders for which you wish to assign or remove permissions for the selected Users to the selected Mailbox Folders.";
        string strHeaderTwo = "Select Users and Mailboxes";
        string strDescriptionTwo = "Select Users and Mailboxes for which you wish to assign or remove permissions for the selected Users to the selected Mailboxes.";
        string FolderPermissionHeader = "Select Permissions to be assigned/removed ";
        string FolderPermissionDescription = "Select Permissions for which you wish to assign or remove for selected Users to the selected Mailbox folders.";        
        string AddManageGroupMemberHeader = "Select Groups and Users";
        string AddManageGroupMemberDescription = "Assign or Remove users to multiple groups. You may assign or remove users to multiple groups at the same time.";
        string AddManageAdminRoleMemberHeader = "Select Roles and Users";
        string AddManageAdminRoleMemberDescription = "Assign or Remove users to multiple roles. You may assign or remove users to multiple roles at the same time.";
        string ResetNonOwnerMailboxHeader = "Select Mailboxes";
        string ResetNonOwnerMailboxDescription = "Select mailboxes for which you want to reset permissions.";        
        string strUserHeader = "Select User(s)";
        string strUserDescription = "Assign Roles to multiple users. You may assign role permissions from one user to multiple users at the same time.";
        
        /// <summary>
        /// Each action sets these three values and mirrors them into Valuestore. SetInfoForUsers
        /// then passes these instance copies to ClearData, GetTableNames and GetData.
        /// </summary>
        public string ReportId = null;
        public string ReportName = null;
        public string ReportCategory = null;
        public string TableName = string.Empty;
        public string SqlServerName = null;
        public string SqlUserName = null;
        public string SqlPassword = null;
        public short SqlAthentication = 0;
        /// <summary>
        /// These flags mirror the permission checkboxes. AddorManageMFPermissions sets each one
        /// together with its Valuestore counterpart.
        /// </summary>
        public bool SendAsPermission = false;
        public bool FullAccessPermission = false;
        public bool SendOnbehalfOfPermission = false;
        public bool AutoMappingFullAccess = false;
        public string Password = null;
        public string UserName = null;
        public short Reports = 0;
        public SearchFilter.SearchFilterCollection ItemSearchFilterCollection = null;
        public string ReportTypeValue = null;
        /// <summary>
        /// Common.OpenSQLConnection fills these as out parameters. Which connection is usable
        /// depends on Valuestore.DBType, and CheckCacheTable and SetInfoForUsers reuse the same
        /// fields.
        /// </summary>
        public SqlConnection connection = null;
        public OleDbConnection oledbconn = null;
        public SQLiteConnection sqliteConn = null;
        public SQLiteConnection Sqliteconn = null;
        public bool isCancelled = false;
        int iMailboxIndex = 0;
        /// <summary>
        /// Wizard step. It is 0 on the selection page and 1 after the first valid Next. The
        /// two-step modes run their action when it reaches 2.
        /// </summary>
        int iPageIndex = 0;
        DateTime dtProcessStart = DateTime.Now;
        /// <summary>
        /// WindowLoad binds this to the Copy Role page's tbxMailbox, so it stays null in every
        /// other mode. It is read by IsValidPage and CopyRolePermissionsbetweenUsers.
        /// </summary>
        public TextBox txtCopyRolePermissions = null;
        public List<string> lstMailboxes = new List<string>();
        ExchangeService service = new ExchangeService();
        /// <summary>
        /// Holds the custom folder rights that AddorManageFolderPermissions collects when the
        /// chosen level is "None". The list is handed to Valuestore by reference, not copied.
        /// </summary>
        List<string> MBCustomFoldPerm = new List<string>();
        /// <summary>
        /// Replaced with a fresh dictionary on each reset run. It holds only the mailboxes kept
        /// within the license's mailbox limit.
        /// </summary>
        public Dictionary<string, string[]> ResetMailboxColl = new Dictionary<string, string[]>();
        #region Constructor

        public MainWindow()
        {
            // Builds the controls defined in XAML; all mode-specific setup happens later in
            // WindowLoad.
            InitializeComponent();
        }

        #endregion Constructor

        /// <summary>
        /// Configures the window for the mode in ReportHeader: it sets the title, header, button
        /// captions and default radio or checkbox states, clears that mode's static selection
        /// collection, and navigates contentFrame to the first page.
        /// </summary>
        private void WindowLoad(object sender, RoutedEventArgs e)
        {
            // The progress area stays hidden until a page that was given ProcessStatus chooses to
            // show it.
            ProcessStatus.Visibility = System.Windows.Visibility.Collapsed;
            if (ReportHeader == "Mailbox Permissions")
            {
                // The two-step modes show Back but disable it on the first step, because there is
                // no earlier page; btnNext_Click enables it after a valid step.
                btnBack.Visibility = System.Windows.Visibility.Visible;
                btnBack.IsEnabled = false;
                lblHeaderName.Content = "Step 1 of 2 : " + strHeaderTwo;
                lblHeaderDescription.Text = strDescriptionTwo;
                Title = "Manage Mailbox Permissions";
                // The permission page is prepared before it is shown, so its checkbox is already
                // set when the user reaches step 2.
                objPageNavigator1.chkSelectPermissions.IsChecked = true;
                // MailboxUsers is static on the page class, so users chosen in an earlier run of
                // the wizard would otherwise still be listed.
                PgMBUserMailbox.MailboxUsers.Clear();
                contentFrame.Navigate(objPageMBUserMailbox);
            }
            else if (ReportHeader == "Mailbox Folder Permissions")
            {
                // Folder mode makes sure the folder cache table exists before any page is shown.
                // If the connection cannot be opened, the table check is skipped and the wizard
                // still opens.
                TableName = "Cache_MailboxFolders";
                String DataBaseName = Common.GetReportDataBaseName(Valuestore.TenantName, "");
                if (Common.OpenSQLConnection(Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication, DataBaseName, out connection, out oledbconn, out sqliteConn, Valuestore.DBType, "", Valuestore.accessdblocation))
                {
                    CheckCacheTable(TableName, connection, oledbconn, Valuestore.DBType, "");
                }

                btnBack.Visibility = System.Windows.Visibility.Visible;
                btnBack.IsEnabled = false;
                lblHeaderName.Content = "Step 1 of 2 : " + AddManageFolderPermissionHeader;
                lblHeaderDescription.Text = AddManageFolderPermissionDescription;
                // Default choices: retrieve all mailboxes on the selection page, and grant rather
                // than remove on the permission page.
                objPageNavigator2.rdRetrieveAllMB.IsChecked = true;
                objPageNavFolder1.rdoGrantPermissions.IsChecked = true;
                PgMBFoldUserMailbox.MailboxUsers.Clear();
                // The folder-properties button starts disabled on the first folder page.
                objPageNavFolder2.btnGetFolderProperties.IsEnabled = false;
                Title = "Manage Mailbox Folder Permissions";
                contentFrame.Navigate(objPageNavFolder2);
            }
            else if (ReportHeader == "Manage Group Members")
            {
                // The single-step modes hide Back and caption Next as "_OK", because the first
                // valid click runs the action and closes the window.
                btnBack.Visibility = System.Windows.Visibility.Hidden;
                lblHeaderName.Content = AddManageGroupMemberHeader;
                lblHeaderDescription.Text = AddManageGroupMemberDescription;
                Title = "Manage Group Members";
                btnNext.Content = "_OK";
                objPageManageGroupMembers.rbtnAssignUserstoGrp.IsChecked = true;
                // GroupCollection is static, so it is cleared to drop groups left over from an
                // earlier run.
                PgManageGroupMembers.GroupCollection.Clear();
                contentFrame.Navigate(objPageManageGroupMembers);
            }

            else if (ReportHeader == "Manage Admin Role Members")
            {
                btnBack.Visibility = System.Windows.Visibility.Hidden;
                lblHeaderName.Content = AddManageAdminRoleMemberHeader;
                lblHeaderDescription.Text = AddManageAdminRoleMemberDescription;
                Title = "Manage Admin Role Members";
                btnNext.Content = "_OK";
                objPageManageAdminRoleMembers.rdbtn_Add.IsChecked = true;
                contentFrame.Navigate(objPageManageAdminRoleMembers);
            }

            else if (ReportHeader == "Reset Mailbox Permissions")
            {
                // The reset page receives this window's progress control and loading label, so its
                // own work can report progress on them.
                objPageResetNonOwnerMailboxAccess.lblProgressbar = ProcessStatus;
                objPageResetNonOwnerMailboxAccess.lblLoadingText = lblLoading;
                btnBack.Visibility = System.Windows.Visibility.Hidden;
                lblHeaderName.Content = ResetNonOwnerMailboxHeader;
                lblHeaderDescription.Text = ResetNonOwnerMailboxDescription;
                Title = "Reset Mailbox Permissions";
                btnNext.Content = "_OK";                
                contentFrame.Navigate(objPageResetNonOwnerMailboxAccess);
            }

            else if (ReportHeader == "Copy Role Permissions")
            {
                // Keeps a direct reference to the Copy Role page's text box, so the validation and
                // action code can read its text without going through the page.
                txtCopyRolePermissions = objCopyRolePermission.tbxMailbox;
                btnBack.Visibility = System.Windows.Visibility.Hidden;
                lblHeaderName.Content = strUserHeader;
                lblHeaderDescription.Text = strUserDescription;
                Title = "Copy Role Permissions";
                btnNext.Content = "_OK";
                // dtRolestable is static on WndViewUserRoles; clearing its rows stops roles from
                // an earlier run showing on the page.
                WndViewUserRoles.dtRolestable.Rows.Clear();
               
                contentFrame.Navigate(objCopyRolePermission);
            }
        }

        /// <summary>
        /// Filled by LoadAvailableMailboxes with the Get-Mailbox results. When the remote call
        /// fails it keeps its previous value, which may be null.
        /// </summary>
        public System.Collections.ObjectModel.Collection<System.Management.Automation.PSObject> MailboxCollection;
        /// <summary>
        /// Advances the wizard. For example, in Mailbox Permissions with users and mailboxes
        /// chosen, the first click makes iPageIndex 1, shows the permission page and captions the
        /// button "_Finish". A second valid click makes it 2 and runs AddorManageMFPermissions. If
        /// the first click fails validation, the index stays 0, no branch below matches, and only
        /// the headers are rewritten.
        /// </summary>
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            // The index moves only after a successful validation, so a failed check leaves the
            // user on the same step.
            if (IsValidPage(iPageIndex))
            {
                iPageIndex++;
                btnBack.IsEnabled = true;
            }

            // In the two-step modes, if step-2 validation fails the index stays at 1, so this
            // branch runs again and simply re-navigates to the same page.
            if (iPageIndex == 1)
            {
                if (ReportHeader == "Mailbox Permissions")
                {
                    contentFrame.Navigate(objPageNavigator1);
                    btnNext.Content = "_Finish";
                }
                else if (ReportHeader == "Mailbox Folder Permissions")
                {
                    if (objPageNavFolder1.cbPermissions.SelectedItem == null)
                    {
                        // With no level picked yet, the first one ("None") is selected.
                        objPageNavFolder1.cbPermissions.SelectedIndex = 0;
                    }
                    contentFrame.Navigate(objPageNavFolder1);
                    btnNext.Content = "_Finish";
                }
                else if (ReportHeader == "Manage Group Members")
                {                   
                    // Each single-step action runs straight after the first valid click. These
                    // methods close the window themselves when they finish.
                    AddUsertoGroup();
                }
                else if (ReportHeader == "Manage Admin Role Members")
                {
                    AddUsertoRole();
                }
                else if (ReportHeader == "Reset Mailbox Permissions")
                {                    
                    ResetMailboxNonOwnerAccessPermissions();
                }
                else if (ReportHeader == "Copy Role Permissions")
                {
                    CopyRolePermissionsbetweenUsers();
                }               
            }
            else if (iPageIndex == 2)
            {
                // Index 2 is reached only when step 2 passes validation, and that triggers the
                // final action for the two-step modes.
                if (ReportHeader == "Mailbox Permissions")
                {
                    AddorManageMFPermissions();
                }
                else if (ReportHeader == "Mailbox Folder Permissions")
                {
                    AddorManageFolderPermissions();
                }
            }

            // Runs even when validation failed, so the header always matches the current
            // iPageIndex.
            ChangeHeaderandDescription();
        }

        /// <summary>
        /// Only the two-step modes change their header between steps. Index 2 and all other modes
        /// leave the labels as they are, since those paths close the window.
        /// </summary>
        private void ChangeHeaderandDescription()
        {
            if (iPageIndex == 0)
            {
                if (ReportHeader == "Mailbox Permissions")
                {
                    lblHeaderName.Content = "Step 1 of 2 : " + strHeaderTwo;
                    lblHeaderDescription.Text = strDescriptionTwo;
                }
                else if (ReportHeader == "Mailbox Folder Permissions")
                {
                    lblHeaderName.Content = "Step 1 of 2 : " + AddManageFolderPermissionHeader;
                    lblHeaderDescription.Text = AddManageFolderPermissionDescription;
                }
            }
            else if (iPageIndex == 1)
            {
                if (ReportHeader == "Mailbox Permissions")
                {
                    lblHeaderName.Content = "Step 2 of 2 : " + strHeaderOne;
                    lblHeaderDescription.Text = strDescriptionOne;
                }
                else if (ReportHeader == "Mailbox Folder Permissions")
                {
                    lblHeaderName.Content = "Step 2 of 2 : " + FolderPermissionHeader;
                    lblHeaderDescription.Text = FolderPermissionDescription;
                }
            }
        }

        /// <summary>
        /// Checks the selections on page p_PageCount for the current mode. The first failing check
        /// shows a message and the method returns false; an index or mode it does not handle also
        /// returns false.
        /// </summary>
        private bool IsValidPage(int p_PageCount)
        {
            bool p_blnIsValid = false;
            if (p_PageCount == 0)
            {
                if (ReportHeader == "Mailbox Permissions")
                {
                    // Users are checked before mailboxes, so with both lists empty the user only
                    // sees the user message.
                    if (objPageMBUserMailbox.ListView_UserSelected.Items.Count == 0)
                    {
                        System.Windows.MessageBox.Show("Add atleast one User/Group to proceed.", "Mailbox Permissions", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        p_blnIsValid = false;
                    }
                    
                    else if (objPageMBUserMailbox.ListView_MailboxSelected.Items.Count == 0)
                    {
                        System.Windows.MessageBox.Show("Add atleast one Mailbox to proceed.", "Mailbox Permissions", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        p_blnIsValid = false;
                    }
                    else if (objPageMBUserMailbox.ListView_MailboxSelected.Items.Count > 0
                        && objPageMBUserMailbox.ListView_UserSelected.Items.Count > 0)
                        p_blnIsValid = true;
                    // On step 1 the button caption goes back to "_Next" after every check;
                    // btnNext_Click switches it to "_Finish" once the second page is shown.
                    btnNext.Content = "_Next";
                }
                else if (ReportHeader == "Mailbox Folder Permissions")
                {
                    // Folder mode needs, in this order, a chosen user in lstMailboxes, mailboxes
                    // loaded in trvReport, and at least one folder ID picked from the tree.
                    if (objPageNavFolder2.lstMailboxes.Items.Count == 0)
                    {
                        System.Windows.MessageBox.Show("Add atleast one user to proceed.", "Mailbox Folder Permissions", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        p_blnIsValid = false;
                    }
                    
                    else if (objPageNavFolder2.trvReport.Items.Count == 0)
                    {
                        System.Windows.MessageBox.Show("Add atleast one Mailbox to proceed.", "Mailbox Folder Permissions", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        p_blnIsValid = false;
                    }
                    else if (objPageNavFolder2.MailboxFolderIDCollection.Count == 0)
                    {
                        System.Windows.MessageBox.Show("Select atleast one Mailbox Folder to proceed.", "Mailbox Folder Permissions", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        p_blnIsValid = false;
                    }
                    else
                        p_blnIsValid = true;
                    btnNext.Content = "_Next";
                }

                else if (ReportHeader == "Manage Group Members")
                {
                    // Group mode needs at least one group and at least one user; groups are
                    // checked first.
                    if (objPageManageGroupMembers.lvGroup.Items.Count == 0)
                    {
                        System.Windows.MessageBox.Show("Select atleast one group to proceed.", "Manage Group Members", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        p_blnIsValid = false;
                    }
                    
                    else if (objPageManageGroupMembers.lvUser.Items.Count == 0)
                    {
                        System.Windows.MessageBox.Show("Select atleast one user to proceed.", "Manage Group Members", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        p_blnIsValid = false;
                    }
                    else
                        p_blnIsValid = true;
                }
                else if (ReportHeader == "Manage Admin Role Members")
                {
                    // Admin role mode needs at least one selected role and at least one selected
                    // user; roles are checked first.
                    if (objPageManageAdminRoleMembers.LB_SelectedAdminRoles.Items.Count == 0)
                    {
                        System.Windows.MessageBox.Show("Select atleast one role to proceed.", "Manage Admin Role Members", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        p_blnIsValid = false;
                    }

                    else if (objPageManageAdminRoleMembers.LB_SelectedMailBoxCollection.Items.Count == 0)
                    {
                        System.Windows.MessageBox.Show("Select atleast one user to proceed.", "Manage Admin Role Members", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        p_blnIsValid = false;
                    }
                    else
                        p_blnIsValid = true;
                }
                else if (ReportHeader == "Reset Mailbox Permissions")
                {                    
                    // Reset mode needs at least one entry in the reset page's MailboxCollection.
                    if (objPageResetNonOwnerMailboxAccess.MailboxCollection.Count == 0)
                    {
                        System.Windows.MessageBox.Show("Select atleast one Mailbox to proceed.", "Reset Mailbox Permissions", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        p_blnIsValid = false;
                    }
                    else
                        p_blnIsValid = true;
                }

                else if (ReportHeader == "Copy Role Permissions")
                {
                    // The trimmed text is checked by ValidInputs first. When it returns false,
                    // this method returns false without showing its own message, and the user
                    // count is not checked.
                    if (objCopyRolePermission.ValidInputs(txtCopyRolePermissions.Text.Trim()))
                    {
                        if (objCopyRolePermission.UserCollection.Count == 0)
                        {
                            System.Windows.MessageBox.Show("Add atleast one User to Copy permissions To.", "Copy Role Permissions", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            p_blnIsValid = false;
                        }
                        else
                            p_blnIsValid = true;
                    }
                }
            }
            else if (p_PageCount == 1)
            {
                if (ReportHeader == "Mailbox Permissions")
                {
                    // At least one of the item-read (full access), Send As or Send on Behalf
                    // checkboxes must be ticked. The auto-mapping checkbox alone does not count.
                    if (objPageNavigator1.chkPostItemRead.IsChecked == true || objPageNavigator1.chkPostSendAs.IsChecked == true
                        || objPageNavigator1.chkPostSendOnBehalfOf.IsChecked == true)
                        p_blnIsValid = true;
                    else
                    {
                        System.Windows.MessageBox.Show("Select atleast one Mailbox Permission to proceed.", "Mailbox Permissions", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        p_blnIsValid = false;
                    }
                }
                else if (ReportHeader == "Mailbox Folder Permissions")
                {
                    // Folder step 2 is always accepted; AddorManageFolderPermissions checks the
                    // folder count again before acting.
                    p_blnIsValid = true;
                }
            }

            return p_blnIsValid;
        }
                
        /// <summary>
        /// Handles the status updater's ProcessStart event. It turns on the progress bar, cancel
        /// and marquee style, then runs work by process name. Dispatcher.Invoke runs each block
        /// synchronously on the UI thread, and any exception is only logged.
        /// </summary>
        private void ProcessStatus_ProcessStart(object sender, ProcessStartEventArgs e)
        {
            try
            {
                ProcessStatus_Status.ShowProgressBar = true;
                ProcessStatus_Status.CanCancel = true;
                ProcessStatus_Status.MarqueeStyle = true;
                switch (e.ProcessName)
                {
                    case "LoadAvailableMailboxes":
                        this.Dispatcher.Invoke(new System.Action(() =>
                        {
                            System.Windows.Forms.Application.EnableVisualStyles();
                            // Because this runs inside Dispatcher.Invoke, the remote Get-Mailbox
                            // call blocks the UI thread until it returns.
                            LoadAvailableMailboxes();
                            if (MailboxCollection.Count > 0)
                            {
                                int i = 1;
                                foreach (PSObject MailboxObj in MailboxCollection)
                                {
                                    i++;
                                }
                            }
                        }));
                        break;
                    case "GetFoldersByTypes":
                        this.Dispatcher.Invoke(new System.Action(() =>
                        {
                            System.Windows.Forms.Application.EnableVisualStyles();
                        }));
                        break;
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("frmMBPermissions", "ProcessStatus_ProcessStart", ex.Message);
            }
        }
        /// <summary>
        /// Opens a remote PowerShell session to Exchange Online with the stored tenant credentials,
        /// runs Get-Mailbox for every mailbox, and stores the results in MailboxCollection.
        /// Failures at any stage are logged under "EnumerateRecipients" rather than thrown to the
        /// caller.
        /// </summary>
        private void LoadAvailableMailboxes()
        {
            try
            {
                // PSCredential takes a SecureString, so the stored plain password is copied into
                // one a character at a time. A null Valuestore.Password throws here, and the outer
                // catch logs it.
                SecureString SecureStringPassword = new SecureString();
                UserName = Valuestore.UserName;
                Password = Valuestore.Password;
                foreach (char c in Password)
                {
                    SecureStringPassword.AppendChar(c);
                }
                PSCredential credentials = new PSCredential(UserName, SecureStringPassword);
                // Connects over WS-Management to the Exchange Online remote PowerShell endpoint,
                // using the Microsoft.Exchange configuration schema and the credential built
                // above.
                WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", credentials);
                // Basic authentication sends the user name and password directly. The proxy is
                // taken from the system Internet Explorer settings, and up to four connection
                // redirections are followed.
                connectionInfo.AuthenticationMechanism = AuthenticationMechanism.Basic;
                connectionInfo.ProxyAccessType = System.Management.Automation.Remoting.ProxyAccessType.IEConfig;
                connectionInfo.SkipCACheck = false;
                connectionInfo.SkipRevocationCheck = true;
                connectionInfo.SkipCNCheck = false;
                connectionInfo.MaximumConnectionRedirectionCount = 4;
                Runspace runSpace = RunspaceFactory.CreateRunspace(connectionInfo);
                PowerShell powerShell = null;

                try
                {
                    runSpace.Open();
                    // "-ResultSize unlimited" returns every mailbox instead of stopping at the
                    // cmdlet's default result limit.
                    powerShell = PowerShell.Create().AddCommand("Get-Mailbox");
                    powerShell.AddParameter("-ResultSize", "unlimited");
                    powerShell.Runspace = runSpace;
                    // Invoke blocks until all results arrive. MailboxCollection is assigned only
                    // after it succeeds.
                    Collection<PSObject> tempMailboxCollection = powerShell.Invoke();
                    MailboxCollection = tempMailboxCollection;
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("MailboxPermissions", "EnumerateRecipients", ex.Message);
                }
                finally
                {
                    try
                    {
                        // The runspace is local to this call, so it is closed and disposed here
                        // with or without MFA.
                        if (runSpace != null)
                        {
                            runSpace.Close();
                            runSpace.Dispose();
                            runSpace = null;
                        }
                        powerShell.Dispose();
                        powerShell = null;
                        credentials = null;
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("MailboxPermissions", "EnumerateRecipients", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("MailboxPermissions", "EnumerateRecipients", ex.Message);
            }
        }

        /// <summary>
        /// Asks for confirmation with a message specific to the mode. On Yes, it clears that mode's
        /// static collection, if the mode has one, and closes; on No, nothing changes. The admin
        /// role, reset and copy modes clear nothing here.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (ReportHeader == "Mailbox Permissions")
            {
                if (System.Windows.MessageBox.Show("Do you want to close the Mailbox Permissions wizard?", "Mailbox Permission", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    PgMBUserMailbox.MailboxUsers.Clear();
                    this.Close();
                }
            }

            else if (ReportHeader == "Mailbox Folder Permissions")
            {
                if (System.Windows.MessageBox.Show("Do you want to close the Mailbox Folder Permissions wizard?", "Mailbox Folder Permission", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    PgMBFoldUserMailbox.MailboxUsers.Clear();
                    this.Close();
                }
            }

            else if (ReportHeader == "Manage Group Members")
            {
                if (System.Windows.MessageBox.Show("Do you want to close the Group Members wizard?", "Manage Group Members", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    PgManageGroupMembers.GroupCollection.Clear();
                    this.Close();
                }
            }

            else if (ReportHeader == "Manage Admin Role Members")
            {
                if (System.Windows.MessageBox.Show("Do you want to close the Admin Role Members wizard?", "Manage Admin Role Members", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {                    
                    this.Close();
                }
            }
            else if (ReportHeader == "Reset Mailbox Permissions")
            {
                if (System.Windows.MessageBox.Show("Do you want to close the Reset Mailbox Permissions wizard?", "Reset Mailbox Permissions", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    this.Close();
                }
            }

            else if (ReportHeader == "Copy Role Permissions")
            {
                if (System.Windows.MessageBox.Show("Do you want to close the Copy Role Permissions wizard?", "Copy Role Permissions", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    this.Close();
                }
            }
        }
        
        /// <summary>
        /// Steps back one page. Back is enabled only after a valid Next in the two-step modes and
        /// is hidden in the others, so the index is at least 1 when this runs. Only the return to
        /// index 0 changes the page.
        /// </summary>
        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            iPageIndex = iPageIndex - 1;
            if (iPageIndex == 0)
            {
                if (ReportHeader == "Mailbox Permissions")
                {
                    contentFrame.Navigate(objPageMBUserMailbox);
                }
                else if (ReportHeader == "Mailbox Folder Permissions")
                {
                    contentFrame.Navigate(objPageNavFolder2);
                }
                // On the first step there is nothing earlier to go to, so Back is disabled again
                // and Next is re-enabled with its "_Next" caption.
                btnBack.IsEnabled = false;
                btnNext.IsEnabled = true;
                btnNext.Content = "_Next";
            }
            ChangeHeaderandDescription();
        }                

        /// <summary>
        /// Final step of Mailbox Permissions. It records report MP1, copies the chosen mailboxes,
        /// users, grant or remove choice, account type and permission checkboxes into Valuestore,
        /// runs SetInfoForUsers, shows a success message unless the run was cancelled, then clears
        /// the static users and closes.
        /// </summary>
        private void AddorManageMFPermissions()
        {
            ReportId = "MP1";
            ReportCategory = "Mailbox Permissions";
            ReportName = "Set Mailbox Permissions";
            Valuestore.ReportId = ReportId;
            Valuestore.ReportCategory = ReportCategory;
            Valuestore.ReportName = ReportName;
            // Mailboxes come from the page instance, while users come from the page class's static
            // MailboxUsers.
            Valuestore.RecipientCollection = objPageMBUserMailbox.MailboxCollection;
            Valuestore.SpecificMailbox = true;
            Valuestore.AllMailbox = false;
            Valuestore.UserCollection = PgMBUserMailbox.MailboxUsers;
            Valuestore.GranMailboxPermission = objPageNavigator1.GrantPermissions;
            Valuestore.RemoveMailboxPermission = objPageNavigator1.RemovePermissions;
            Valuestore.AccountType = objPageMBUserMailbox.AccountType;
            // Each checkbox is written both ways, true or false, so Valuestore never carries a
            // permission over from an earlier run.
            if (objPageNavigator1.chkPostSendAs.IsChecked == true)
            {
                SendAsPermission = true;
                Valuestore.SendAsPermission = SendAsPermission;
            }
            else
            {
                SendAsPermission = false;
                Valuestore.SendAsPermission = SendAsPermission;
            }

            if (objPageNavigator1.chkPostItemRead.IsChecked == true)
            {
                FullAccessPermission = true;
                Valuestore.FullAccessPermission = FullAccessPermission;

                // Auto-mapping is read only when full access is chosen. Otherwise
                // Valuestore.AutoMappingFullAccess keeps whatever value it already had.
                if (objPageNavigator1.chkAutoMapping.IsChecked == true)
                {
                    AutoMappingFullAccess = true;
                    Valuestore.AutoMappingFullAccess = AutoMappingFullAccess;
                }
                else
                {
                    AutoMappingFullAccess = false;
                    Valuestore.AutoMappingFullAccess = AutoMappingFullAccess;
                }
            }
            else
            {
                FullAccessPermission = false;
                Valuestore.FullAccessPermission = FullAccessPermission;
            }
            if (objPageNavigator1.chkPostSendOnBehalfOf.IsChecked == true)
            {
                SendOnbehalfOfPermission = true;
                Valuestore.SendOnbehalfOfPermission = SendOnbehalfOfPermission;
            }
            else
            {
                SendOnbehalfOfPermission = false;
                Valuestore.SendOnbehalfOfPermission = SendOnbehalfOfPermission;
            }

            // SetInfoForUsers does all the work before returning; MailboxCategory.blnCancel is
            // checked afterwards to decide whether to report success.
            this.SetInfoForUsers();
            if (!MailboxCategory.blnCancel)
            {
                // Grant is checked before Remove. If neither flag is set, no message is shown, but
                // the window still closes.
                if (Valuestore.GranMailboxPermission)
                    System.Windows.MessageBox.Show("Mailbox Permissions are added successfully.", "Pelvera Office 365 Management Suite");
                else if (Valuestore.RemoveMailboxPermission)
                    System.Windows.MessageBox.Show("Mailbox Permissions are removed successfully.", "Pelvera Office 365 Management Suite");
            }
            // Runs whether or not the operation was cancelled, so the next run of the wizard
            // starts with no users.
            PgMBUserMailbox.MailboxUsers.Clear();
            this.Close();
        }

        /// <summary>
        /// Applies the operation described by the report fields and Valuestore. It opens the report
        /// database, clears earlier data for this report, stamps Valuestore.Timestamp, makes sure
        /// each report table exists, then calls FunctionsOfMA.GetData with the tenant, connection
        /// and selection settings.
        /// </summary>
        public void SetInfoForUsers()
        {
            try
            {
                FunctionsOfMA fn = new FunctionsOfMA();
                    
                String DataBaseName = Common.GetReportDataBaseName(Valuestore.TenantName, "");

                // If no connection can be opened, the method returns without doing anything and
                // without any message.
                if (Common.OpenSQLConnection(Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication, DataBaseName, out connection, out oledbconn, out sqliteConn, Valuestore.DBType, "", Valuestore.accessdblocation))
                {
                    fn.ClearData(ReportId, ReportCategory, ReportName, connection, oledbconn, sqliteConn, Valuestore.DBType);
                    // The timestamp is DateTime.Now formatted in the current culture, so its text
                    // form depends on the machine's regional settings.
                    Valuestore.Timestamp = DateTime.Now.ToString();
                    List<string> tablenames;
                    // GetTableNames lists the tables this report uses; each one is created if
                    // missing before GetData writes to it.
                    FunctionsOfMA.GetTableNames(ReportId, ReportCategory, ReportName, out tablenames);
                    foreach (string table in tablenames)
                    {
                        fn.CheckAndCreateTable(table, connection, oledbconn, sqliteConn, Valuestore.DBType, "");
                    }

                    // Every setting comes from Valuestore except the three report fields and
                    // ItemSearchFilterCollection and ReportTypeValue, which come from this window.
                    // Empty strings and nulls fill the parameters these modes do not use.
                    fn.GetData(
                        Valuestore.TenantName, Valuestore.Url, Valuestore.UserName, Valuestore.Password,
                        Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication, Valuestore.DBType,
                      ReportId, ReportCategory, ReportName, Valuestore.AllMailbox, Valuestore.SpecificMailbox, Valuestore.RecipientCollection,
                      ItemSearchFilterCollection, Valuestore.dicProxy, ReportTypeValue, Valuestore.StartDate, Valuestore.EndDate,
                        "", "", "", "", "",null, null,
                        Valuestore.SendAsPermission, Valuestore.FullAccessPermission, Valuestore.SendOnbehalfOfPermission, Valuestore.UserCollection, Valuestore.FolderPermission, Valuestore.FolderSelection, Valuestore.GrantUsers, Valuestore.RemoveUsers, null
                        , Valuestore.AccountType, Valuestore.MBCustomFoldPerm);
                }
               
            }
            catch (Exception ex)
            {
                // Unlike the other methods here, an exception is shown to the user in a message
                // box instead of being written to the error log.
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Final step of Folder Permissions. With no folder IDs it only shows a warning, and the
        /// window stays on step 2. Otherwise it records report MF1, passes the folder IDs,
        /// permission level, custom rights, users and grant or remove choice through Valuestore,
        /// runs SetInfoForUsers, and closes.
        /// </summary>
        private void AddorManageFolderPermissions()
        {
            if (objPageNavFolder2.MailboxFolderIDCollection.Count == 0)
                System.Windows.MessageBox.Show("Select atleast one folder to assign permissions for Mailbox", "Mailbox Folder Selection", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            if (objPageNavFolder2.MailboxFolderIDCollection.Count > 0)
            {
                ReportId = "MF1";
                ReportCategory = "Mailbox Folder Permissions";
                ReportName = "Set Mailbox Folder Permissions";
                Valuestore.ReportId = ReportId;
                Valuestore.ReportCategory = ReportCategory;
                Valuestore.ReportName = ReportName;
                Valuestore.SpecificMailbox = true;
                Valuestore.AllMailbox = false;
                // In folder mode the recipient collection is the set of selected folder IDs, while
                // the users travel separately through FolderSelection.
                Valuestore.RecipientCollection = objPageNavFolder2.MailboxFolderIDCollection;
                Valuestore.FolderPermission = objPageNavFolder1.FolderPermission;
                // Individual rights are collected only when the level is "None". Any other level
                // is passed by name through FolderPermission, with the custom list left empty.
                if (objPageNavFolder1.FolderPermission == "None")
                {
                    // The page's control names differ from their captions (see PgMBFolderPermission):
                    // each right below is read from the control captioned with it.
                    if (objPageNavFolder1.rdoReadItems.IsChecked == true)
                        MBCustomFoldPerm.Add("ReadItems");
                    if (objPageNavFolder1.chkReadItems.IsChecked == true)
                        MBCustomFoldPerm.Add("CreateItems");
                    if (objPageNavFolder1.chkCreateItems.IsChecked == true)
                        MBCustomFoldPerm.Add("CreateSubfolders");
                    if (objPageNavFolder1.chkEditOwned.IsChecked == true)
                        MBCustomFoldPerm.Add("EditOwnedItems");
                    if (objPageNavFolder1.chkDeleteOwned.IsChecked == true)
                        MBCustomFoldPerm.Add("EditAllItems");
                    if (objPageNavFolder1.rdoReadItemsOnly.IsChecked == true)
                        MBCustomFoldPerm.Add("DeleteOwnedItems");
                    if (objPageNavFolder1.rdoItemsOnlyCreateAllSubFolders.IsChecked == true)
                        MBCustomFoldPerm.Add("DeleteAllItems");
                    if (objPageNavFolder1.chkDeleteAll.IsChecked == true)
                        MBCustomFoldPerm.Add("FolderOwner");
                    if (objPageNavFolder1.chkEditAll.IsChecked == true)
                        MBCustomFoldPerm.Add("FolderContact");
                    if (objPageNavFolder1.chkCreateSubFolder.IsChecked == true)
                        MBCustomFoldPerm.Add("FolderVisible");
                }

                // The same list object is shared with Valuestore, so GetData sees exactly the
                // rights added above.
                Valuestore.MBCustomFoldPerm = MBCustomFoldPerm;
                Valuestore.FolderSelection = PgMBFoldUserMailbox.MailboxUsers;
                Valuestore.GranMailboxPermission = objPageNavFolder1.GrantPermissions;
                Valuestore.RemoveMailboxPermission = objPageNavFolder1.RemovePermissions;
                Valuestore.AccountType = objPageNavFolder2.AccountType;
                this.SetInfoForUsers();
                if (!MailboxCategory.blnCancel)
                {
                    if (Valuestore.GranMailboxPermission)
                        System.Windows.MessageBox.Show("Mailbox Folder Permissions are added successfully.", "Pelvera Office 365 Management Suite");
                    else if (Valuestore.RemoveMailboxPermission)
                        System.Windows.MessageBox.Show("Mailbox Folder Permissions are removed successfully.", "Pelvera Office 365 Management Suite");
                }
                // Static MailboxUsers is cleared before closing so the next folder wizard starts
                // empty.
                PgMBFoldUserMailbox.MailboxUsers.Clear();
                this.Close();
            }            
        }        

        /// <summary>
        /// Creates the Cache_MailboxFolders table when it does not exist, using the column types of
        /// the target database. For example, on SQL Server a missing table is created with
        /// nvarchar(max) text columns, an int [Session Index] and a datetime [Current Date]. Errors
        /// are logged with Class_Name and the caller name instead of being thrown.
        /// </summary>
        public void CheckCacheTable(string TableName, SqlConnection Connection, OleDbConnection oledbconn, short DBType, String CallingFunctionName)
        {
            string CreateCommand = string.Empty;
            string SessionSelectCmdTxt = string.Empty;
            try
            {
                // Continues only when the SQL Server or the OLE DB connection is non-null. The
                // SQLite connection is not a parameter; it is taken from the sqliteConn field.
                if (Connection != null || oledbconn != null)
                {
                    if (!Common.DoesTableExistInDatabase(TableName, Connection, oledbconn, sqliteConn, DBType))
                    {
                        // Only this table name has a schema here. The columns are the same across
                        // database types: Access uses LONGTEXT, SQL Server uses nvarchar(max) and
                        // SQLite uses nvarchar.
                        if (TableName == "Cache_MailboxFolders")
                        {
                            if (DBType == (short)Enumerators.DBTypes.MSAccess)
                            {
                                CreateCommand = string.Format("CREATE TABLE [{0}] ([Display Name] LONGTEXT, [Folder Name] LONGTEXT, [E-mail Address] LONGTEXT, [Distinguished Name] LONGTEXT, [Alias] LONGTEXT, [Identity] LONGTEXT, [Session Index] integer, [Current Date] datetime, [Context Login] LONGTEXT)", TableName);
                                SessionSelectCmdTxt = string.Format("SELECT Max([Session Index]) FROM [{0}]", TableName);
                            }
                            else if (DBType == (short)Enumerators.DBTypes.SQLServer)
                            {
                                CreateCommand = string.Format("CREATE TABLE {0}([Display Name] nvarchar(max), [Folder Name] nvarchar(max), [E-mail Address] nvarchar(max),[Distinguished Name] nvarchar(max),[Alias] nvarchar(max), [Identity] nvarchar(max), [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max))", TableName);
                                SessionSelectCmdTxt = string.Format("SELECT MAX([Session Index]) FROM [{0}]", TableName);
                            }
                            else if (DBType == (short)Enumerators.DBTypes.SQLiteDB)
                            {
                                CreateCommand = string.Format("CREATE TABLE {0}([Display Name] nvarchar, [Folder Name] nvarchar, [E-mail Address] nvarchar,[Distinguished Name] nvarchar,[Alias] nvarchar, [Identity] nvarchar, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar)", TableName);
                                SessionSelectCmdTxt = string.Format("SELECT Max([Session Index]) FROM [{0}]", TableName);
                            }
                        }
                        // The commands run only on the connection that matches DBType, and only if
                        // it is already open. A closed connection means the table is not created,
                        // with no error.
                        if (DBType == (short)Enumerators.DBTypes.MSAccess)
                        {
                            if (oledbconn.State == ConnectionState.Open)
                            {
                                OleDbCommand comm = new OleDbCommand();
                                comm.Connection = oledbconn;
                                comm.CommandText = CreateCommand;
                                comm.ExecuteNonQuery();
                                comm.Dispose();
                            }
                        }
                        else if (DBType == (short)Enumerators.DBTypes.SQLServer)
                        {
                            if (Connection.State == ConnectionState.Open)
                            {
                                // On SQL Server the create statement runs first, then the
                                // Max([Session Index]) query runs on the same command object.
                                SqlCommand comm = new SqlCommand();
                                comm.Connection = Connection;
                                comm.CommandText = CreateCommand;
                                comm.ExecuteNonQuery();
                                comm.CommandText = SessionSelectCmdTxt;
                                comm.ExecuteNonQuery();
                                comm.Dispose();
                            }
                        }
                        else
                        {
                            if (sqliteConn.State == ConnectionState.Open)
                            {
                                SQLiteCommand comm = new SQLiteCommand();
                                comm.Connection = sqliteConn;
                                comm.CommandText = CreateCommand;
                                comm.ExecuteNonQuery();
                                comm.CommandText = SessionSelectCmdTxt;
                                comm.ExecuteNonQuery();
                                comm.Dispose();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(Class_Name + "-"
                    + CallingFunctionName, "CheckCacheTable()", ex.Message);
            }
        }

        /// <summary>
        /// Single-step group action (report MGU1). Groups come from the static GroupCollection and
        /// users from the page instance, and the page's assign and remove choices become GrantUsers
        /// and RemoveUsers. Failures are logged under "SetUsertoMultipleGroups".
        /// </summary>
        private void AddUsertoGroup()
        {
            try
            {
                ReportId = "MGU1";
                ReportCategory = "Group Members";
                ReportName = "Manage Group Members";
                Valuestore.ReportId = ReportId;
                Valuestore.ReportCategory = ReportCategory;
                Valuestore.ReportName = ReportName;
                Valuestore.SpecificMailbox = true;
                Valuestore.AllMailbox = false;
                Valuestore.RecipientCollection = PgManageGroupMembers.GroupCollection;
                Valuestore.UserCollection = objPageManageGroupMembers.UserCollection;
                Valuestore.GrantUsers = objPageManageGroupMembers.AssignUserstoGroups;
                Valuestore.RemoveUsers = objPageManageGroupMembers.RemoveUsersfromGroups;

                this.SetInfoForUsers();
                // The static group list is cleared straight after the operation and before the
                // message, so it is empty even if the run was cancelled.
                PgManageGroupMembers.GroupCollection.Clear();
                if (!MailboxCategory.blnCancel)
                {
                    if (Valuestore.GrantUsers)
                        System.Windows.MessageBox.Show("Group Members are added successfully.", "Pelvera Office 365 Management Suite");
                    else if (Valuestore.RemoveUsers)
                        System.Windows.MessageBox.Show("Group Members are removed successfully.", "Pelvera Office 365 Management Suite");
                }
                this.Close();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("MailboxPermissions",
                 "SetUsertoMultipleGroups", ex.Message);
            }
        }

        /// <summary>
        /// Single-step admin role action (report MAR1). Roles and users come from the page
        /// instance, and the page's assign and remove flags become GrantUsers and RemoveUsers. No
        /// static collection is cleared here. Failures are logged under "SetUserstoMultipleRoles".
        /// </summary>
        private void AddUsertoRole()
        {
            try
            {
                ReportId = "MAR1";
                ReportCategory = "Admin Role Members";
                ReportName = "Manage Admin Role Members";
                Valuestore.ReportId = ReportId;
                Valuestore.ReportCategory = ReportCategory;
                Valuestore.ReportName = ReportName;
                Valuestore.SpecificMailbox = true;
                Valuestore.AllMailbox = false;
                Valuestore.RecipientCollection = objPageManageAdminRoleMembers.RoleCollection;
                Valuestore.UserCollection = objPageManageAdminRoleMembers.UserCollection;
                Valuestore.GrantUsers = objPageManageAdminRoleMembers.AssignUsersSelectedRoles;
                Valuestore.RemoveUsers = objPageManageAdminRoleMembers.RemoveUsersSelectedRoles;
                this.SetInfoForUsers();
                if (!MailboxCategory.blnCancel)
                {
                    if (Valuestore.GrantUsers)
                        System.Windows.MessageBox.Show("Admin Role Members are added successfully.", "Pelvera Office 365 Management Suite");
                    else if (Valuestore.RemoveUsers)
                        System.Windows.MessageBox.Show("Admin Role Members are removed successfully.", "Pelvera Office 365 Management Suite");
                }
                this.Close();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("MailboxPermissions",
                 "SetUserstoMultipleRoles", ex.Message);
            }
        }
        /// <summary>
        /// Single-step reset action (report MRN1). CheckEval loads the license state and
        /// MgrMailboxLimit first. Under a trial, or whenever a mailbox limit is set, only the first
        /// MgrMailboxLimit mailboxes are processed, after the user agrees. Otherwise the whole
        /// selection is processed. In both cases the operation runs as a removal through
        /// SetInfoForUsers.
        /// </summary>
        private void ResetMailboxNonOwnerAccessPermissions()
        {
            try
            {
                ReportId = "MRN1";
                ReportCategory = "Reset Non-Owner Access";
                ReportName = "Reset Non-Owner Mailbox Access";
                bool blnTrailVersion = false;
                // CheckEval's return value is not used; only the gVssEvalType and mailbox limit it
                // stores in Valuestore affect this method.
                CheckEval(false, "Office 365 Manager", "6.2");
                if (Valuestore.gVssEvalType == Valuestore.VSSEvalType.Trial)
                    blnTrailVersion = true;
                else
                    blnTrailVersion = false;
                int i = 0;
                Valuestore.ReportId = ReportId;
                Valuestore.ReportCategory = ReportCategory;
                Valuestore.ReportName = ReportName;
                Valuestore.SpecificMailbox = true;
                Valuestore.AllMailbox = false;
                ResetMailboxColl = new Dictionary<string, string[]>();

                MessageBoxResult msg = MessageBoxResult.Yes;
                // Example: with a limit of 5 and 8 chosen mailboxes, the first 5 are copied. The
                // sixth triggers the prompt and the loop stops, so at most 5 are processed.
                if (blnTrailVersion || Valuestore.MgrMailboxLimit != 0)
                {
                    foreach (KeyValuePair<string, string[]> kvp in objPageResetNonOwnerMailboxAccess.MailboxCollection)
                    {
                        if (i < Valuestore.MgrMailboxLimit)
                        {
                            // Only the first two elements of each value array are copied. A
                            // shorter array or a repeated key throws, and the outer catch logs it.
                            ResetMailboxColl.Add(kvp.Key, new string[] { kvp.Value[0], kvp.Value[1] });
                            i++;
                        }
                        else if (Valuestore.MgrMailboxLimit != 0)
                        {
                            msg = System.Windows.MessageBox.Show(String.Format("This {0} version allows you to manage {1} mailboxes. Do you want to continue?", Valuestore.gstrLicenseType, Valuestore.MgrMailboxLimit), "Pelvera Office 365 Management Suite", MessageBoxButton.YesNo, MessageBoxImage.Asterisk);
                            break;
                        }
                    }
                    Valuestore.RecipientCollection = ResetMailboxColl;
                    // If the user answers No, nothing runs and the window stays open. Because
                    // iPageIndex stays at 1, pressing OK again repeats this method and shows the
                    // prompt again.
                    if (msg == MessageBoxResult.Yes)
                    {
                        // Reset is always processed as a removal, so RemoveUsers is set to true
                        // whatever value earlier modes left in it.
                        Valuestore.RemoveUsers = true;
                        this.SetInfoForUsers();
                        if (!MailboxCategory.blnCancel)
                        {
                            System.Windows.MessageBox.Show("Mailbox Permissions are reset successfully.", "Pelvera Office 365 Management Suite");
                        }
                        this.Close();
                    }
                }
                else
                {
                    // With no limit in force, the page's own collection is passed on as it is,
                    // without being copied into ResetMailboxColl.
                    Valuestore.RecipientCollection = objPageResetNonOwnerMailboxAccess.MailboxCollection;
                    Valuestore.RemoveUsers = true;
                      
                    this.SetInfoForUsers();
                    if (!MailboxCategory.blnCancel)
                    {
                        System.Windows.MessageBox.Show("Mailbox Permissions are reset successfully.", "Pelvera Office 365 Management Suite");
                    }
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("MailboxPermissions",
                 "ResetMailboxNonOwnerAccessPermissions", ex.Message);
            }
        }

        #region Method : Pelvera Evaluation Registry Functions

        /// <summary>
        /// Evaluates or registers the license for strModuleName and publishes the results into
        /// Valuestore: the evaluation type, the limits for the named module, license text, day
        /// counts and full-version flags. It returns false when the evaluation period has expired,
        /// when the license check reports Error, or when any exception occurs, and true otherwise.
        /// </summary>
        public bool CheckEval(bool blnRegisterProduct = false, string strModuleName = "", string strModuleVersion = "")
        {
            Vss_LicEvaluation objEval = new Vss_LicEvaluation();
            // The license data path is
            // CommonApplicationData\VendorName\VendorProductName\ProductShortVersion.
            string AppPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\" + Valuestore.VendorName + @"\" + Valuestore.VendorProductName + @"\" + Valuestore.ProductShortVersion;
            short licStatus;
            short nCodelMSE;
            bool blnCheckEval = true;
            try
            {
                if (objEval != null)
                {
                    objEval.SetAppPath(AppPath);
                    objEval.ProductLongName = Valuestore.VendorProductName;
                    objEval.ProductShortName = Valuestore.ProductLongName;
                    objEval.ProductVersion = Valuestore.Version;
                    objEval.ModuleName = strModuleName;
                    objEval.ModuleVersion = strModuleVersion;
                    objEval.SetCopyrightString(Valuestore.CopyrightString);
                    bool bblnProductShortName = false;
                    objEval.SetProductTitle(Valuestore.VendorProductName, ref bblnProductShortName);
                    // When registering, an Error status from RegisterProduct leaves the previous
                    // gVssEvalType unchanged. When evaluating, the Evaluation result is stored
                    // whatever it is.
                    if (blnRegisterProduct)
                    {
                        licStatus = (short)objEval.RegisterProduct();
                        if (licStatus != (short)Valuestore.VSSEvalType.Error)
                            Valuestore.gVssEvalType = (Valuestore.VSSEvalType)licStatus;
                    }
                    else
                    {

                        nCodelMSE = 1;
                        Valuestore.gVssEvalType = objEval.Evaluation(Valuestore.VendorProductName, Valuestore.Version, nCodelMSE);

                    }
                    #region Valuestore - LicenseLimits
                    // Only the named module's limits are read. Each module parses inside its own
                    // try block, so a missing key or bad number sets that module's limits to 0.
                    // For "Office 365 Manager" a failure on any one key zeros all five limits,
                    // including values already parsed.
                    try
                    {
                        if (strModuleName == "Exchange Reports")
                        {
                            try
                            {
                                Valuestore.ExchgEvalLimit = int.Parse(objEval.LicenseLimit["records"]);
                            }
                            catch
                            {
                                Valuestore.ExchgEvalLimit = 0;
                            }
                        }
                        else if (strModuleName == "SharePoint Reports")
                        {
                            try
                            {
                                Valuestore.SPEvalLimit = int.Parse(objEval.LicenseLimit["records"]);
                            }
                            catch
                            {
                                Valuestore.SPEvalLimit = 0;
                            }
                        }

                        else if (strModuleName == "Audit and Compliance Reports")
                        {
                            try
                            {
                                Valuestore.AuditEvalLimit = int.Parse(objEval.LicenseLimit["records"]);
                            }
                            catch
                            {
                                Valuestore.AuditEvalLimit = 0;
                            }
                        }
                        else if (strModuleName == "Microsoft Teams Reports")
                        {
                            try
                            {
                                Valuestore.TeamsRecordsLimit = int.Parse(objEval.LicenseLimit["records"]);
                            }
                            catch
                            {
                                Valuestore.TeamsRecordsLimit = 0;
                            }

                        }
                        else if (strModuleName == "Office 365 Export")
                        {
                            try
                            {
                                Valuestore.ExportMailBoxLimit = int.Parse(objEval.LicenseLimit["mailboxes"]);
                                Valuestore.ExportPublicFolderLimit = int.Parse(objEval.LicenseLimit["public folders"]);
                                Valuestore.ExportSubFolderLimit = int.Parse(objEval.LicenseLimit["subfolders"]);
                            }
                            catch
                            {
                                Valuestore.ExportMailBoxLimit = 0;
                                Valuestore.ExportPublicFolderLimit = 0;
                                Valuestore.ExportSubFolderLimit = 0;
                            }
                        }
                        else if (strModuleName == "Office 365 Manager")
                        {
                            try
                            {
                                Valuestore.MgrMailboxLimit = int.Parse(objEval.LicenseLimit["mailboxes"]);
                                Valuestore.MgrAdminRolesLimit = int.Parse(objEval.LicenseLimit["admin roles"]);
                                Valuestore.MgrGroupLimit = int.Parse(objEval.LicenseLimit["groups"]);
                                Valuestore.MgrRecordsLimit = int.Parse(objEval.LicenseLimit["records"]);
                                Valuestore.MgrUserAccountLimit = int.Parse(objEval.LicenseLimit["user accounts"]);
                            }
                            catch
                            {
                                Valuestore.MgrMailboxLimit = 0;
                                Valuestore.MgrAdminRolesLimit = 0;
                                Valuestore.MgrGroupLimit = 0;
                                Valuestore.MgrRecordsLimit = 0;
                                Valuestore.MgrUserAccountLimit = 0;
                            }
                        }

                    }
                    catch { }
                    #endregion Valuestore - LicenseLimits
                    // License type, display name, description and customer name are copied into
                    // Valuestore for other screens to read.
                    Valuestore.gstrLicenseType = objEval.LicenseType;
                    Valuestore.gstrLicenseDisplayName = objEval.LicenseDisplayName;
                    Valuestore.gstrLicenseDescription = objEval.LicenseDescription;
                    Valuestore.gstrCustomerName = objEval.CustomerName;
                    Valuestore.gblnEvalExpired = objEval.IsEvalPeriodExpired;
                    // An expired evaluation sets the result to false, but processing continues so
                    // the rest of Valuestore is still filled in.
                    if (Valuestore.gblnEvalExpired == true)
                    {
                        blnCheckEval = false;
                    }
                    // Error marks the evaluation as expired and fails. Trial and Serial record the
                    // total period and, if not expired, the current day. Trial also builds the
                    // evaluation message, for example "This is a 30-day evaluation version of
                    // <product>." when the period is 30.
                    switch (Valuestore.gVssEvalType)
                    {
                        case Valuestore.VSSEvalType.Error:
                            Valuestore.giMaxEvalDays = objEval.GetTotalPeriod();
                            Valuestore.gblnEvalExpired = true;
                            blnCheckEval = false;
                            break;
                        case Valuestore.VSSEvalType.Trial:
                            Valuestore.giMaxEvalDays = objEval.GetTotalPeriod();
                            if (Valuestore.gblnEvalExpired == false)
                                Valuestore.giNthEvalDay = objEval.GetNthDay();
                            Valuestore.gStr_EvalMesg = "This is a " + Valuestore.giMaxEvalDays + "-day evaluation version of " + Valuestore.ProductLongName + ".";
                            Valuestore.GStr_EvalExpMesg = Valuestore.gStr_EvalMesg + " ";
                            break;

                        case Valuestore.VSSEvalType.Serial:
                            Valuestore.giMaxEvalDays = objEval.GetTotalPeriod();
                            if (Valuestore.gblnEvalExpired == false)
                                Valuestore.giNthEvalDay = objEval.GetNthDay();
                            break;
                        case Valuestore.VSSEvalType.Corporate:
                            Valuestore.GB_IsCorporate = true;
                            break;
                        case Valuestore.VSSEvalType.Demo:
                            Valuestore.GB_FullVersion = true;
                            break;
                    }
                    objEval = null;
                    // Full-version status is recomputed after the switch: Corporate, Registered,
                    // Serial and Demo get true, and every other type, including Trial and Error,
                    // gets false.
                    if (Valuestore.gVssEvalType == Valuestore.VSSEvalType.Corporate || Valuestore.gVssEvalType == Valuestore.VSSEvalType.Registered
                     || Valuestore.gVssEvalType == Valuestore.VSSEvalType.Serial || Valuestore.gVssEvalType == Valuestore.VSSEvalType.Demo)
                    {
                        Valuestore.GB_FullVersion = true;
                    }
                    else
                        Valuestore.GB_FullVersion = false;
                }
            }
            catch (Exception ex)
            {
                // Any exception shows a configuration message, clears objEval and returns false.
                System.Windows.MessageBox.Show("System has not been configured properly.", Valuestore.ProductLongName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                if (objEval != null)
                {
                    objEval = null;
                }
                blnCheckEval = false;
            }
            return blnCheckEval;
        }

        #endregion Method : Pelvera Evaluation Registry Functions

        /// <summary>
        /// Escape closes the window straight away, without the confirmation prompt and without
        /// clearing the static selection collections that Cancel clears. Exceptions here are
        /// swallowed.
        /// </summary>
        private void OnWindowKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Escape)
                    this.Close();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Single-step copy action (report CRP1). The target users go through RecipientCollection,
        /// and the trimmed text of the copy-from box travels through Valuestore.AccountType. No
        /// success message is shown; the window closes after SetInfoForUsers, and failures are
        /// logged under "CopyRolePermissionsbetweenUsers".
        /// </summary>
        private void CopyRolePermissionsbetweenUsers()
        {
            try
            {
                ReportId = "CRP1";
                ReportCategory = "Copy Role Permissions";
                ReportName = "Copy Role Permissions";
                Valuestore.ReportId = ReportId;
                Valuestore.ReportCategory = ReportCategory;
                Valuestore.ReportName = ReportName;
                Valuestore.RecipientCollection = objCopyRolePermission.UserCollection;
                Valuestore.AccountType = txtCopyRolePermissions.Text.Trim();
                this.SetInfoForUsers();
                this.Close();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("MailboxPermissions",
                 "CopyRolePermissionsbetweenUsers", ex.Message);
            }
        }
    }
}

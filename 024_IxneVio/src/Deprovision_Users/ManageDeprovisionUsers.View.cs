/*
 * Builds the deprovisioning options screen entirely in code. The constructor creates every control
 * stored in the fields and subscribes each one to its event handlers; no text, layout or styling
 * is set here. Each deprovisioning step gets a repeated set of controls: an expander, two option
 * check boxes, a text block, an image and often a detail grid or panel. Small factory methods
 * share the event wiring, so all option check boxes report to one Checked/Unchecked pair, hover
 * expanders and hover borders share mouse enter and leave handlers, and help links share one click
 * handler. Of all the elements created, only totalGrid, wrapped in an unnamed border, becomes the
 * control's Content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace IxneVio.Deprovision_Users
{

    public partial class ManageDeprovisionUsers : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Root panel, and the only field whose element is placed into the control's Content,
        /// inside a border that has its own Loaded handler.
        /// </summary>
        internal Grid totalGrid;
        internal TextBlock chkLoadSettings;
        internal ComboBox drpSelectTemplate;
        /// <summary>
        /// Checking and unchecking both call chkSaveTemplate_checked, so that handler has to read
        /// IsChecked to tell the two events apart.
        /// </summary>
        internal CheckBox chkSaveTemplate;
        internal TextBox txtTemplateName;
        internal Button btnRefresh;
        internal Grid PnlExpander;

        /// <summary>
        /// From here on, fields come in one block per deprovisioning step. In every block the
        /// Chk... field and the ...CheckBox field are both built by CreateOptionCheckBox, so they
        /// raise the same shared handlers.
        /// </summary>
        internal Expander ExpResetuserpassword;
        internal CheckBox ChkResetuserpassword;
        internal TextBlock HplinkResetUsers;
        internal Image ImgResetUserPassword;
        internal CheckBox ResetuserpasswordCheckBox;
        internal Grid ResetuserpasswordGrid;
        internal StackPanel PanelResetuserpassword;
        internal Label lblSendEmail;
        internal CheckBox ChkSendEmail;
        internal StackPanel PnlSendEmailDetails;
        internal Label lblEmail;
        internal TextBox TxtEmailAddress;
        internal Button btnAddEmail;
        internal Label lblEmailformat;
        internal Label lbllstEmailformat;
        /// <summary>
        /// Its GridView is created before this ListView and assigned as View in the initializer, so
        /// ObjGrd and this list's View are the same object.
        /// </summary>
        internal ListView lvwSelectedEmailAddress;
        internal GridView ObjGrd;
        internal Button btnAddFrom;
        internal Button btnDelete;
        internal CheckBox ChkForceChangePassword;
        internal Label lblNote;

        internal Expander ExpRemovemobiledevices;
        internal CheckBox ChkRemovemobiledevices;
        internal TextBlock HplinkRemoveMobile;
        internal Image ImgRemoveMobileDevice;
        internal CheckBox RemovemobiledevicesCheckBox;
        internal Grid RemoveMobileDeviceGrid;

        /// <summary>
        /// In this block both option check boxes are built with handleClick false, so neither gets
        /// the shared Click handler.
        /// </summary>
        internal Expander ExpRemoveLicenses;
        internal CheckBox ChkRemoveLicenses;
        internal Image ImgRemoveLicenses;
        internal CheckBox RemoveLicensesCheckBox;
        internal Grid RemoveLicenseGrid;

        internal Expander ExpReplacementAccounts;
        internal CheckBox ChkReplacementAccount;
        internal TextBlock HplinkReplaceAccount;
        internal Image ImgReplacementAccount;
        internal CheckBox ReplacementAccountCheckBox;
        internal Grid ReplacementAccountGrid;
        internal StackPanel lbxReplacePanel;
        internal ListBox lbxSelectedUsers;
        internal Label lblFirstName;
        internal TextBox txtFirstName;
        internal Label lblLastName;
        internal TextBox txtLastName;
        internal Label lblDisplayName;
        internal TextBox txtDisplayName;
        internal Label lblUserName;
        internal TextBox txtUserName;
        internal Label lblEmaildomainformat;
        internal ComboBox CboDomainName;
        internal Button btnReplaceAdditionalDetails;
        internal Button btnReplaceSaveDetails;

        internal Expander ExpGrantFullAccessforAdmin;
        internal CheckBox ChkGrantFullAccessforadmin;
        internal TextBlock HplinkGrantAccess;
        internal Image ImgGrantFullAccessforAdmin;
        internal CheckBox GrantFullAccessforadminCheckBox;
        internal Grid GrantAccesstoUserforAdminGrid;
        internal Label lblGrantAccesstoUserRunas;
        internal ComboBox cboGrantaccesstoOutlookProfiles;
        internal Label lblGrantPermission;

        internal Expander ExpArchiveUserMailbox;
        internal CheckBox ChkArchiveUserMailbox;
        internal TextBlock HplinkArchiveMailbox;
        internal Image ImgArchiveUserMailbox;
        internal CheckBox ArchiveUserMailboxCheckBox;
        internal Grid ArchiveUserMailboxGrid;
        internal Label lblArchiveUserRunas;
        internal ComboBox cboArchiveUserOutlookProfiles;
        internal Button btnGettingStarted;
        internal Grid PnlArchivingMissingUsersGrid;
        internal StackPanel PnlArchiveMissingUsers;
        internal Label lblArchiveUserCheckFullAccess;
        internal ListView lstArchiveMissingUsers;
        internal GridView ObjArchiveUserGrd;
        internal Label lblPermission;
        internal Label lblExportLocation;
        internal TextBox txtExportLocation;
        internal Button btnUserMailboxExport;
        internal Label lblExportCondition;
        internal Label lblAlreadyExists;
        internal RadioButton rbtnArchiveUserSkipExport;
        internal RadioButton rbtnArchiveUserUseSameFileExport;
        internal RadioButton rbtnArchiveUserRenamefileforExport;

        internal Expander ExpGrantAccesstoUserOnedrive;
        internal CheckBox ChkGrantAccesstoUserOnedrive;
        internal TextBlock HplinkGrantOneDrive;
        internal Image ImgGrantAccesstoOneDrive;
        internal CheckBox GrantAccesstoUserOnedriveCheckBox;
        internal Grid GrantAccesstoUserOneDriveGrid;
        internal Label lblAdminUrlforODAccess;
        internal ComboBox cboAdminUrlforODAccess;

        internal Expander ExpArchiveOneDriveContent;
        internal CheckBox ChkArchiveOneDriveContent;
        internal TextBlock HplinkArchiveOneDrive;
        internal Image ImgArchiveOneDrive;
        internal CheckBox ArchiveOneDriveContentCheckBox;
        internal Grid ArchiveOneDriveContentGrid;
        internal Label lblAdminUrlforODArchive;
        internal ComboBox cboAdminUrlforODArchive1;
        /// <summary>
        /// Declared as a TextBox despite its prefix; the ComboBox for this step is
        /// cboAdminUrlforODArchive1.
        /// </summary>
        internal TextBox cboAdminUrlforODArchive;
        internal Button ConnectSite;
        internal Button btnViewDocuments;
        internal Label lblArchiveLocation;
        /// <summary>
        /// Declared as a ComboBox despite its txt prefix.
        /// </summary>
        internal ComboBox txtArchiveLocation;
        internal Button btnArchiveOneDrive;

        internal Expander ExpCopyRolePermissions;
        internal CheckBox ChkCopyRolePermissions;
        internal TextBlock HplinkCopyRolePerm;
        internal Image ImgCopyRolePermissions;
        internal CheckBox CopyRolePermissionsCheckBox;
        internal Grid CopyRolePermissionsGrid;
        internal StackPanel lblCopyRolePanel;
        internal ListBox lblCopyRolePerm;
        internal Label lblCopyEmailAddress;
        internal TextBox txtCopyRoleEmailAddress;
        internal Label lblCopyEmail;
        internal CheckBox ChkCopyAdministrationRoles;

        internal Expander ExpCopyAdminRolePermissions;
        internal CheckBox ChkCopyAdminRolePermissions;
        internal TextBlock HplinkCopyAdminRolePerm;
        internal Image ImgCopyAdminRolePermissions;
        internal CheckBox CopyAdminRolePermissionsCheckBox;
        internal Grid CopyAdminRolePermissionsGrid;
        internal StackPanel lblCopyAdminRolePanel;
        internal ListBox lblCopyAdminRolePerm;
        internal Label lblCopyAdminEmailAddress;
        internal TextBox txtCopyAdminRoleEmailAddress;
        internal Label lblAdminCopyEmail;
        internal CheckBox ChkAdminCopyAdministrationRoles;

        internal Expander ExpCopyGroups;
        internal CheckBox ChkCopyGroups;
        internal TextBlock HplinkCopyGroups;
        internal Image ImgCopyGroups;
        internal CheckBox CopyGroupsCheckBox;
        internal Grid CopyGroupsGrid;
        internal StackPanel lblCopyGroupPanel;
        internal ListBox lblCopyGroup;
        internal Label lblCopyGroupEmailAddress;
        internal TextBox txtCopyGroupEmailAddress;
        internal Label lblGroupCopyEmail;
        internal CheckBox ChkAdminCopyGroups;

        internal Expander ExpStopEmailForwarding;
        internal CheckBox ChkStopEmailForward;
        internal TextBlock HplinkStopEmail;
        /// <summary>
        /// Holds the Hyperlink that CreateHelpLink placed inside HplinkStopEmail. It is the only
        /// link made by that helper which is kept in a field; the others are reachable only through
        /// their text block's Inlines.
        /// </summary>
        internal Hyperlink HyperStopEmailForward;
        internal Image ImgStopEmail;
        internal CheckBox StopEmailForwardCheckBox;

        internal Expander ExpForwardingEmailAddress;
        internal CheckBox ChkForwardingEmailAddress;
        internal TextBlock HplinkForwardEmail;
        internal Image ImgForwardEmail;
        internal CheckBox ForwardingEmailAddressCheckBox;
        internal Grid ForwardUsersEmails;
        internal StackPanel lbxForwardingPanel;
        internal ListBox lbxForwardMailbox;
        internal Label lblForwardAddress;
        internal TextBox txtForwardAddress;
        internal Label lblForward;

        internal Expander ExpConvertUsertoSharedMailbox;
        internal CheckBox ChkConvertUsertoSharedMailbox;
        internal TextBlock HplinkConvertshared;
        internal Image ImgConvertShared;
        internal CheckBox ConvertUsertoSharedMailboxCheckBox;
        internal Grid ForwardingEmailAddressGrid;
        internal Label lblUserForward;
        internal ComboBox drpSelectForwardUsers;
        internal Label lblDataColl;
        internal Label lblDataCollectionTime;
        internal Label lblRefresh;
        internal Button btnForwardRefreshUser;
        internal TextBox txtFindUser;
        internal Button btnForwardSearchUser;
        internal Label lblSelectMailbox;
        /// <summary>
        /// Receives three filter items from CreateMailboxFilterItem, in this order: lstAllMailbox,
        /// lstSharedMailbox, lstGroups. Their indexes are therefore 0, 1 and 2.
        /// </summary>
        internal ListBox UserSelection;
        internal ListBoxItem lstAllMailbox;
        internal AccessText OtherMailbox;
        internal ListBoxItem lstSharedMailbox;
        internal AccessText SharedMailbox;
        internal ListBoxItem lstGroups;
        internal AccessText DistributionGroups;
        internal StackPanel ListViewPanel;
        /// <summary>
        /// PreviewKeyDown tunnels, so its handler sees key presses before the list view's own
        /// keyboard handling does.
        /// </summary>
        internal ListView lvwSelectedMailboxtoAttachEmailId;
        internal GridView ObjForwardGrd;

        internal Expander ExpRemoveDistributionGroups;
        internal CheckBox ChkRemoveDistributionGroups;
        internal TextBlock HplinkRemoveGroups;
        /// <summary>
        /// This hyperlink and the two role hyperlinks below each get their own click handler
        /// instead of the shared Hyperlink_Click.
        /// </summary>
        internal Hyperlink HyperRemoveGroups;
        internal Image ImgRemoveDistGroup;
        internal CheckBox RemoveDistributionGroupsCheckBox;

        internal Expander ExpRemoveAdministrationRoles;
        internal CheckBox ChkRemoveAdministrationRoles;
        internal TextBlock HplinkRemoveRoles;
        internal Hyperlink HyperRemoveRoles;
        internal Image ImgRemoveAdminRoles;
        internal CheckBox RemoveAdministrationRolesCheckBox;

        internal Expander ExpRemoveADAdministrationRoles;
        internal CheckBox ChkRemoveADAdministrationRoles;
        internal TextBlock HplinkRemoveADRoles;
        internal Hyperlink HyperRemoveADRoles;
        internal Image ImgRemoveADAdminRoles;
        internal CheckBox RemoveADAdministrationRolesCheckBox;

        internal Expander ExpRestrictuser;
        internal CheckBox ChkRestrictuser;
        internal TextBlock HplinkBlockUsers;
        internal Image ImgRestrictUser;
        internal CheckBox RestrictuserCheckBox;

        internal Expander ExpDeleteuser;
        internal CheckBox ChkDeleteuser;
        internal TextBlock HplinkDeleteUsers;
        internal Image ImgDeleteUser;
        internal CheckBox DeleteuserCheckBox;
        internal Grid DeleteUserGrid;
        internal CheckBox ChkDeleteUserfromRecycleBin;

        internal WebBrowser WebBrowserDeprovsion;
        internal Grid statusbarpanel;
        internal Button btnViewInputs;
        internal Button btnApply;
        internal Button btnCancel;

        /// <summary>
        /// Every field stays null until InitializeComponent returns, so nothing may touch the
        /// controls before this call completes.
        /// </summary>
        public ManageDeprovisionUsers()
        {

            InitializeComponent();

        }

        /// <summary>
        /// Creates the controls in the same order as the fields. Two ordering rules must hold: each
        /// GridView is created before the ListView whose initializer takes it as View, and
        /// UserSelection must exist before CreateMailboxFilterItem adds items to it.
        /// UserControl_Loaded is subscribed first. The reset-password text block gets no help link,
        /// and the licences block has no text block at all.
        /// </summary>
        private void InitializeComponent()
        {
            Loaded += UserControl_Loaded;

            totalGrid = new Grid();
            Border rootBorder = new Border { Child = totalGrid };
            rootBorder.Loaded += Border_Loaded;
            Content = rootBorder;

            chkLoadSettings = new TextBlock();
            drpSelectTemplate = new ComboBox();
            drpSelectTemplate.SelectionChanged += drpSelectTemplate_SelectionChanged;
            chkSaveTemplate = new CheckBox();
            chkSaveTemplate.Checked += chkSaveTemplate_checked;
            chkSaveTemplate.Unchecked += chkSaveTemplate_checked;
            txtTemplateName = new TextBox();
            btnRefresh = CreateButton(btnRefresh_Click);
            PnlExpander = new Grid();

            // Reset user password
            ExpResetuserpassword = CreateHoverExpander();
            ChkResetuserpassword = CreateOptionCheckBox(true);
            HplinkResetUsers = new TextBlock();
            ImgResetUserPassword = new Image();
            ResetuserpasswordCheckBox = CreateOptionCheckBox(true);
            ResetuserpasswordGrid = new Grid();
            CreateHoverBorder(ResetuserpasswordGrid);
            PanelResetuserpassword = new StackPanel();
            lblSendEmail = new Label();
            ChkSendEmail = new CheckBox();
            ChkSendEmail.Checked += ChkSendEmail_Checked;
            ChkSendEmail.Unchecked += ChkSendEmail_Unchecked;
            PnlSendEmailDetails = new StackPanel();
            lblEmail = new Label();
            TxtEmailAddress = new TextBox();
            btnAddEmail = CreateButton(btnAddEmail_Click);
            lblEmailformat = new Label();
            lbllstEmailformat = new Label();
            ObjGrd = new GridView();
            lvwSelectedEmailAddress = new ListView { View = ObjGrd };
            btnAddFrom = CreateButton(btnAddFrom_Click);
            btnDelete = CreateButton(btnDelete_Click);
            ChkForceChangePassword = new CheckBox();
            ChkForceChangePassword.Checked += ChkForceChangePassword_Checked;
            ChkForceChangePassword.Unchecked += ChkForceChangePassword_Unchecked;
            lblNote = new Label();

            // Remove mobile devices
            ExpRemovemobiledevices = new Expander();
            ChkRemovemobiledevices = CreateOptionCheckBox(true);
            HplinkRemoveMobile = new TextBlock();
            CreateHelpLink(HplinkRemoveMobile);
            ImgRemoveMobileDevice = new Image();
            RemovemobiledevicesCheckBox = CreateOptionCheckBox(true);
            RemoveMobileDeviceGrid = new Grid();

            // Remove licenses
            ExpRemoveLicenses = new Expander();
            ChkRemoveLicenses = CreateOptionCheckBox(false);
            ImgRemoveLicenses = new Image();
            RemoveLicensesCheckBox = CreateOptionCheckBox(false);
            RemoveLicenseGrid = new Grid();

            // Replacement account
            ExpReplacementAccounts = CreateHoverExpander();
            ChkReplacementAccount = CreateOptionCheckBox(true);
            HplinkReplaceAccount = new TextBlock();
            CreateHelpLink(HplinkReplaceAccount);
            ImgReplacementAccount = new Image();
            ReplacementAccountCheckBox = CreateOptionCheckBox(true);
            ReplacementAccountGrid = new Grid();
            CreateHoverBorder(ReplacementAccountGrid);
            lbxReplacePanel = new StackPanel();
            lbxSelectedUsers = new ListBox();
            lbxSelectedUsers.SelectionChanged += lbxSelectedUsers_SelectionChanged;
            lblFirstName = new Label();
            txtFirstName = new TextBox();
            lblLastName = new Label();
            txtLastName = new TextBox();
            lblDisplayName = new Label();
            txtDisplayName = new TextBox();
            lblUserName = new Label();
            txtUserName = new TextBox();
            lblEmaildomainformat = new Label();
            CboDomainName = new ComboBox();
            btnReplaceAdditionalDetails = CreateButton(btnReplaceAdditionalDetails_Click);
            btnReplaceSaveDetails = CreateButton(btnReplaceSaveDetails_Click);

            // Grant full access for admin
            ExpGrantFullAccessforAdmin = new Expander();
            ChkGrantFullAccessforadmin = CreateOptionCheckBox(true);
            HplinkGrantAccess = new TextBlock();
            CreateHelpLink(HplinkGrantAccess);
            ImgGrantFullAccessforAdmin = new Image();
            GrantFullAccessforadminCheckBox = CreateOptionCheckBox(true);
            GrantAccesstoUserforAdminGrid = new Grid();
            lblGrantAccesstoUserRunas = new Label();
            cboGrantaccesstoOutlookProfiles = new ComboBox();
            lblGrantPermission = new Label();

            // Archive user mailbox
            ExpArchiveUserMailbox = new Expander();
            ChkArchiveUserMailbox = CreateOptionCheckBox(true);
            HplinkArchiveMailbox = new TextBlock();
            CreateHelpLink(HplinkArchiveMailbox);
            ImgArchiveUserMailbox = new Image();
            ArchiveUserMailboxCheckBox = CreateOptionCheckBox(true);
            ArchiveUserMailboxGrid = new Grid();
            lblArchiveUserRunas = new Label();
            cboArchiveUserOutlookProfiles = new ComboBox();
            btnGettingStarted = CreateButton(btnGettingStarted_Click);
            PnlArchivingMissingUsersGrid = new Grid();
            PnlArchiveMissingUsers = new StackPanel();
            lblArchiveUserCheckFullAccess = new Label();
            ObjArchiveUserGrd = new GridView();
            lstArchiveMissingUsers = new ListView { View = ObjArchiveUserGrd };
            lblPermission = new Label();
            lblExportLocation = new Label();
            txtExportLocation = new TextBox();
            btnUserMailboxExport = CreateButton(btnUserMailboxExport_Click);
            lblExportCondition = new Label();
            lblAlreadyExists = new Label();
            rbtnArchiveUserSkipExport = new RadioButton();
            rbtnArchiveUserSkipExport.Checked += rbtnArchiveUserSkipExport_Checked;
            rbtnArchiveUserUseSameFileExport = new RadioButton();
            rbtnArchiveUserUseSameFileExport.Checked += rbtnArchiveUserUseSameFileExport_Checked;
            rbtnArchiveUserRenamefileforExport = new RadioButton();
            rbtnArchiveUserRenamefileforExport.Checked += rbtnArchiveUserRenamefileforExport_Checked;

            // Grant access to user OneDrive
            ExpGrantAccesstoUserOnedrive = new Expander();
            ChkGrantAccesstoUserOnedrive = CreateOptionCheckBox(true);
            HplinkGrantOneDrive = new TextBlock();
            CreateHelpLink(HplinkGrantOneDrive);
            ImgGrantAccesstoOneDrive = new Image();
            GrantAccesstoUserOnedriveCheckBox = CreateOptionCheckBox(true);
            GrantAccesstoUserOneDriveGrid = new Grid();
            lblAdminUrlforODAccess = new Label();
            cboAdminUrlforODAccess = new ComboBox();

            // Archive OneDrive content
            ExpArchiveOneDriveContent = CreateHoverExpander();
            ChkArchiveOneDriveContent = CreateOptionCheckBox(true);
            HplinkArchiveOneDrive = new TextBlock();
            CreateHelpLink(HplinkArchiveOneDrive);
            ImgArchiveOneDrive = new Image();
            ArchiveOneDriveContentCheckBox = CreateOptionCheckBox(true);
            ArchiveOneDriveContentGrid = new Grid();
            CreateHoverBorder(ArchiveOneDriveContentGrid);
            lblAdminUrlforODArchive = new Label();
            cboAdminUrlforODArchive1 = new ComboBox();
            cboAdminUrlforODArchive = new TextBox();
            ConnectSite = CreateButton(ConnectSite_Click);
            btnViewDocuments = CreateButton(btnViewDocuments_Click_1);
            lblArchiveLocation = new Label();
            txtArchiveLocation = new ComboBox();
            btnArchiveOneDrive = CreateButton(btnArchiveOneDrive_Click);

            // Copy role permissions
            ExpCopyRolePermissions = CreateHoverExpander();
            ChkCopyRolePermissions = CreateOptionCheckBox(true);
            HplinkCopyRolePerm = new TextBlock();
            CreateHelpLink(HplinkCopyRolePerm);
            ImgCopyRolePermissions = new Image();
            CopyRolePermissionsCheckBox = CreateOptionCheckBox(true);
            CopyRolePermissionsGrid = new Grid();
            CreateHoverBorder(CopyRolePermissionsGrid);
            lblCopyRolePanel = new StackPanel();
            lblCopyRolePerm = new ListBox();
            lblCopyRolePerm.SelectionChanged += lblCopyRolePerm_SelectionChanged;
            lblCopyEmailAddress = new Label();
            txtCopyRoleEmailAddress = new TextBox();
            lblCopyEmail = new Label();
            ChkCopyAdministrationRoles = new CheckBox();

            // Copy admin role permissions
            ExpCopyAdminRolePermissions = CreateHoverExpander();
            ChkCopyAdminRolePermissions = CreateOptionCheckBox(true);
            HplinkCopyAdminRolePerm = new TextBlock();
            CreateHelpLink(HplinkCopyAdminRolePerm);
            ImgCopyAdminRolePermissions = new Image();
            CopyAdminRolePermissionsCheckBox = CreateOptionCheckBox(true);
            CopyAdminRolePermissionsGrid = new Grid();
            CreateHoverBorder(CopyAdminRolePermissionsGrid);
            lblCopyAdminRolePanel = new StackPanel();
            lblCopyAdminRolePerm = new ListBox();
            lblCopyAdminRolePerm.SelectionChanged += lblCopyAdminRolePerm_SelectionChanged;
            lblCopyAdminEmailAddress = new Label();
            txtCopyAdminRoleEmailAddress = new TextBox();
            lblAdminCopyEmail = new Label();
            ChkAdminCopyAdministrationRoles = new CheckBox();

            // Copy groups
            ExpCopyGroups = CreateHoverExpander();
            ChkCopyGroups = CreateOptionCheckBox(true);
            HplinkCopyGroups = new TextBlock();
            CreateHelpLink(HplinkCopyGroups);
            ImgCopyGroups = new Image();
            CopyGroupsCheckBox = CreateOptionCheckBox(true);
            CopyGroupsGrid = new Grid();
            CreateHoverBorder(CopyGroupsGrid);
            lblCopyGroupPanel = new StackPanel();
            lblCopyGroup = new ListBox();
            lblCopyGroup.SelectionChanged += lblCopyGroup_SelectionChanged;
            lblCopyGroupEmailAddress = new Label();
            txtCopyGroupEmailAddress = new TextBox();
            lblGroupCopyEmail = new Label();
            ChkAdminCopyGroups = new CheckBox();

            // Stop email forwarding
            ExpStopEmailForwarding = new Expander();
            ChkStopEmailForward = CreateOptionCheckBox(true);
            HplinkStopEmail = new TextBlock();
            HyperStopEmailForward = CreateHelpLink(HplinkStopEmail);
            ImgStopEmail = new Image();
            StopEmailForwardCheckBox = CreateOptionCheckBox(true);

            // Forwarding email address
            ExpForwardingEmailAddress = CreateHoverExpander();
            ChkForwardingEmailAddress = CreateOptionCheckBox(true);
            HplinkForwardEmail = new TextBlock();
            CreateHelpLink(HplinkForwardEmail);
            ImgForwardEmail = new Image();
            ForwardingEmailAddressCheckBox = CreateOptionCheckBox(true);
            ForwardUsersEmails = new Grid();
            CreateHoverBorder(ForwardUsersEmails);
            lbxForwardingPanel = new StackPanel();
            lbxForwardMailbox = new ListBox();
            lbxForwardMailbox.SelectionChanged += lbxForwardMailbox_SelectionChanged;
            lblForwardAddress = new Label();
            txtForwardAddress = new TextBox();
            lblForward = new Label();

            // Convert user to shared mailbox
            ExpConvertUsertoSharedMailbox = new Expander();
            ChkConvertUsertoSharedMailbox = CreateOptionCheckBox(true);
            HplinkConvertshared = new TextBlock();
            CreateHelpLink(HplinkConvertshared);
            ImgConvertShared = new Image();
            ConvertUsertoSharedMailboxCheckBox = CreateOptionCheckBox(true);
            ForwardingEmailAddressGrid = new Grid();
            lblUserForward = new Label();
            drpSelectForwardUsers = new ComboBox();
            drpSelectForwardUsers.SelectionChanged += drpSelectForwardUsers_SelectionChanged;
            lblDataColl = new Label();
            lblDataCollectionTime = new Label();
            lblRefresh = new Label();
            btnForwardRefreshUser = CreateButton(btnForwardRefreshUser_Click);
            txtFindUser = new TextBox();
            btnForwardSearchUser = CreateButton(btnForwardSearchUser_Click);
            lblSelectMailbox = new Label();
            UserSelection = new ListBox();
            UserSelection.SelectionChanged += UserSelection_SelectionChanged;
            OtherMailbox = new AccessText();
            lstAllMailbox = CreateMailboxFilterItem(OtherMailbox, lstAllMailbox_MouseUp);
            SharedMailbox = new AccessText();
            lstSharedMailbox = CreateMailboxFilterItem(SharedMailbox, lstSharedMailbox_MouseUp);
            DistributionGroups = new AccessText();
            lstGroups = CreateMailboxFilterItem(DistributionGroups, lstGroups_MouseUp);
            ListViewPanel = new StackPanel();
            ObjForwardGrd = new GridView();
            lvwSelectedMailboxtoAttachEmailId = new ListView { View = ObjForwardGrd };
            lvwSelectedMailboxtoAttachEmailId.PreviewKeyDown += lvwSelectedMailboxtoAttachEmailId_PreviewKeyDown;

            // Remove distribution groups
            ExpRemoveDistributionGroups = new Expander();
            ChkRemoveDistributionGroups = CreateOptionCheckBox(true);
            HplinkRemoveGroups = new TextBlock();
            HyperRemoveGroups = new Hyperlink();
            HyperRemoveGroups.Click += HyperRemoveGroups_Click;
            HplinkRemoveGroups.Inlines.Add(HyperRemoveGroups);
            ImgRemoveDistGroup = new Image();
            RemoveDistributionGroupsCheckBox = CreateOptionCheckBox(true);

            // Remove administration roles
            ExpRemoveAdministrationRoles = new Expander();
            ChkRemoveAdministrationRoles = CreateOptionCheckBox(true);
            HplinkRemoveRoles = new TextBlock();
            HyperRemoveRoles = new Hyperlink();
            HyperRemoveRoles.Click += HyperRemoveRoles_Click;
            HplinkRemoveRoles.Inlines.Add(HyperRemoveRoles);
            ImgRemoveAdminRoles = new Image();
            RemoveAdministrationRolesCheckBox = CreateOptionCheckBox(true);

            // Remove directory administration roles
            ExpRemoveADAdministrationRoles = new Expander();
            ChkRemoveADAdministrationRoles = CreateOptionCheckBox(true);
            HplinkRemoveADRoles = new TextBlock();
            HyperRemoveADRoles = new Hyperlink();
            HyperRemoveADRoles.Click += HyperRemoveADRoles_Click;
            HplinkRemoveADRoles.Inlines.Add(HyperRemoveADRoles);
            ImgRemoveADAdminRoles = new Image();
            RemoveADAdministrationRolesCheckBox = CreateOptionCheckBox(true);

            // Restrict user
            ExpRestrictuser = new Expander();
            ChkRestrictuser = CreateOptionCheckBox(true);
            HplinkBlockUsers = new TextBlock();
            CreateHelpLink(HplinkBlockUsers);
            ImgRestrictUser = new Image();
            RestrictuserCheckBox = CreateOptionCheckBox(true);

            // Delete user
            ExpDeleteuser = new Expander();
            ChkDeleteuser = CreateOptionCheckBox(true);
            HplinkDeleteUsers = new TextBlock();
            CreateHelpLink(HplinkDeleteUsers);
            ImgDeleteUser = new Image();
            DeleteuserCheckBox = CreateOptionCheckBox(true);
            DeleteUserGrid = new Grid();
            ChkDeleteUserfromRecycleBin = new CheckBox();

            WebBrowserDeprovsion = new WebBrowser();
            WebBrowserDeprovsion.Loaded += WebBrowserDeprovsion_Loaded;
            statusbarpanel = new Grid();
            btnViewInputs = CreateButton(btnViewInputs_Click);
            btnApply = CreateButton(btnApply_Click);
            btnCancel = CreateButton(btnCancel_Click);
        }

        /// <summary>
        /// Builds an option check box for a step. Every box made here gets the same Checked and
        /// Unchecked handlers, so those handlers must use the sender to tell boxes apart. Only the
        /// two licence boxes pass false for handleClick.
        /// </summary>
        private CheckBox CreateOptionCheckBox(bool handleClick)
        {
            CheckBox option = new CheckBox();
            option.Checked += ResetuserpasswordCheckBox_Checked;
            option.Unchecked += ResetuserpasswordCheckBox_Unchecked;
            // Click is raised by user interaction, while Checked and Unchecked also fire when
            // IsChecked is set from code. Boxes built with false therefore react only through the
            // Checked/Unchecked pair.
            if (handleClick)
            {
                option.Click += ResetuserpasswordCheckBox_Click;
            }
            return option;
        }

        /// <summary>
        /// Used for seven expanders: reset password, replacement account, archive OneDrive content,
        /// both copy-role steps, copy groups and forwarding email address. All other expanders are
        /// plain and have no hover handlers.
        /// </summary>
        private Expander CreateHoverExpander()
        {
            Expander expander = new Expander();
            expander.MouseEnter += ExpResetuserpassword_MouseEnter;
            expander.MouseLeave += ExpResetuserpassword_MouseLeave;
            return expander;
        }

        /// <summary>
        /// Setting Child makes this border the grid's parent. While the border holds the grid, the
        /// grid cannot be added to another panel directly; the border would have to be placed
        /// instead.
        /// </summary>
        private Border CreateHoverBorder(Grid child)
        {
            Border border = new Border { Child = child };
            border.MouseEnter += Border_MouseEnter;
            border.MouseLeave += Border_MouseLeave;
            return border;
        }

        /// <summary>
        /// Appends a new Hyperlink to the host's Inlines and returns it. Every link made here
        /// shares Hyperlink_Click, so that handler has to use the sender to know which link was
        /// clicked.
        /// </summary>
        private Hyperlink CreateHelpLink(TextBlock host)
        {
            Hyperlink link = new Hyperlink();
            link.Click += Hyperlink_Click;
            host.Inlines.Add(link);
            return link;
        }

        /// <summary>
        /// The passed handler becomes the button's only subscription; the button gets no other
        /// wiring.
        /// </summary>
        private Button CreateButton(RoutedEventHandler onClick)
        {
            Button button = new Button();
            button.Click += onClick;
            return button;
        }

        /// <summary>
        /// Wraps the caption in a ListBoxItem with shared hover handlers and its own MouseUp
        /// handler. As a side effect it adds the item to UserSelection, so the order of calls fixes
        /// the order of the items.
        /// </summary>
        private ListBoxItem CreateMailboxFilterItem(AccessText caption, MouseButtonEventHandler onMouseUp)
        {
            ListBoxItem item = new ListBoxItem { Content = caption };
            item.MouseEnter += ListBoxItem_MouseEnter;
            item.MouseLeave += ListBoxItem_MouseLeave;
            item.MouseUp += onMouseUp;
            // UserSelection must already be assigned here, otherwise this line throws a
            // NullReferenceException.
            UserSelection.Items.Add(item);
            return item;
        }
    }
}

/*
 * Builds the folder-permissions screen in code: InitializeComponent creates each control, hooks
 * its events, labels both permission-level lists and all captions by position, then nests
 * everything in a two-column grid that becomes Content. The left column holds the refresh bar,
 * loading panel and folder tree. The right column scrolls the user list, both rights groups and
 * the apply controls. Mailbox rights buttons share one Checked/Unchecked handler pair, and
 * public-folder boxes share another.
 */
using Microsoft.Win32;
using MigratePermission;
using Newtonsoft.Json;
using System.Windows;
using System.Windows.Controls;
using Pelvera.Office.Application;
using IxneVio.UserControls;

namespace IxneVio.UserControls
{
    public partial class ManageMailboxFolderPermissions : UserControl
    {
        /// <summary>
        /// Makes a repeated InitializeComponent call return before creating and wiring a second set
        /// of controls.
        /// </summary>
        private bool _contentLoaded;
        private Grid GrdAnalyticsFolderPermissions, totalGrid, GrdPermissions;
        private DockPanel DockDataColl;
        private TextBlock lblCollectionTime, lblDataCollectionTime;
        private TreeView tvwMailboxFolders;
        private StackPanel PnlLoading, PnlApplyLoading, PnlPermissionLoading;
        private Label lblpermissiontext, lblFoldPerm, lblPublicFolderPermission;
        private Button btnRefreshMailbox, btnAddUser, btnRemoveUser, btnRefreshPermission, btnApplyPermissions;
        private ListView lvwSelectedUsers;
        private GridView ObjGrd;
        private GroupBox grpFolderPermission, grpRead, grpWrite, grpDelete, grpOther, grpPublicFolderPermission;
        private ComboBox CboPermission, ComboBoxPublicFolderPermission;
        /// <summary>
        /// btnCustom is added before the two Free/Busy items, so the labels in InitializeComponent
        /// follow that item order, not this field order.
        /// </summary>
        private ComboBoxItem btnNone, btnOwner, btnPubEditor, btnEditor, btnPubAuthor, Author, btnNonEditAuthor, btnReviewer, btnContributor, btnFreeBusySubject, btnFreeBusy, btnCustom;
        private ComboBoxItem Reviewer, cboItemContributor, cboItemNonEditingAuthor, cboItemAuthor, cboItemEditor, cboItemPublishingAuthor, cboItemPublishingEditor, cboItemOwner, cboItemCustom;
        private RadioButton rdobtnReadNone, rdobtnReadFreeBusy, rdobtnReadFreeBusySubject, rdobtnReadFulldetails, rdobtnDeleteNone, rdobtnDeleteown, rdobtnDeleteAll;
        private CheckBox ChkbtnCreateItem, ChkbtnCreateSubFold, ChkbtnEditown, ChkbtnEditall, ChkbtnFoldOwner, ChkbtnFoldContact, ChkbtnFoldVisible;
        private CheckBox checkboxCreateItems, checkboxReadItems, checkboxCreateSubfolders, checkboxEditOwn, checkboxEditall, checkboxFolderOwner, checkboxFoldercontact, checkboxFoldervisible, checkboxDeleteOwn, checkboxDeleteAll, chkApplytoSubfolders;

        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;

            GrdAnalyticsFolderPermissions = new Grid();
            totalGrid = new Grid();

            btnRefreshMailbox = new Button();
            btnRefreshMailbox.Click += btnRefreshMailbox_Click;

            DockDataColl = new DockPanel();
            lblCollectionTime = new TextBlock();
            lblDataCollectionTime = new TextBlock();

            tvwMailboxFolders = new TreeView();
            tvwMailboxFolders.SelectedItemChanged += tvwMailboxFolders_SelectedItemChanged;

            PnlLoading = new StackPanel();
            GrdPermissions = new Grid();
            lblpermissiontext = new Label();

            btnAddUser = new Button();
            btnAddUser.Click += btnAddUser_Click;

            btnRemoveUser = new Button();
            btnRemoveUser.Click += btnRemoveUser_Click;

            btnRefreshPermission = new Button();
            btnRefreshPermission.Click += btnRefreshPermission_Click;

            lvwSelectedUsers = new ListView();
            lvwSelectedUsers.SelectionChanged += lvwSelectedUsers_SelectionChanged;
            ObjGrd = new GridView();
            lvwSelectedUsers.View = ObjGrd;

            grpFolderPermission = new GroupBox();
            lblFoldPerm = new Label();

            CboPermission = new ComboBox();
            CboPermission.SelectionChanged += CboPermission_SelectionChanged;
            btnNone = new ComboBoxItem();
            btnOwner = new ComboBoxItem();
            btnPubEditor = new ComboBoxItem();
            btnEditor = new ComboBoxItem();
            btnPubAuthor = new ComboBoxItem();
            Author = new ComboBoxItem();
            btnNonEditAuthor = new ComboBoxItem();
            btnReviewer = new ComboBoxItem();
            btnContributor = new ComboBoxItem();
            btnFreeBusySubject = new ComboBoxItem();
            btnFreeBusy = new ComboBoxItem();
            btnCustom = new ComboBoxItem();
            CboPermission.Items.Add(btnNone);
            CboPermission.Items.Add(btnOwner);
            CboPermission.Items.Add(btnPubEditor);
            CboPermission.Items.Add(btnEditor);
            CboPermission.Items.Add(btnPubAuthor);
            CboPermission.Items.Add(Author);
            CboPermission.Items.Add(btnNonEditAuthor);
            CboPermission.Items.Add(btnReviewer);
            CboPermission.Items.Add(btnContributor);
            CboPermission.Items.Add(btnCustom);
            CboPermission.Items.Add(btnFreeBusySubject);
            CboPermission.Items.Add(btnFreeBusy);

            grpRead = new GroupBox();
            rdobtnReadNone = new RadioButton();
            rdobtnReadFreeBusy = new RadioButton();
            rdobtnReadFreeBusySubject = new RadioButton();
            rdobtnReadFulldetails = new RadioButton();
            foreach (RadioButton readButton in new[] { rdobtnReadNone, rdobtnReadFreeBusy, rdobtnReadFreeBusySubject, rdobtnReadFulldetails })
            {
                readButton.Checked += CboBox_MBFolderAccessRights_Checked;
                readButton.Unchecked += CboBox_MBFolderAccessRights_UnChecked;
            }

            grpWrite = new GroupBox();
            ChkbtnCreateItem = new CheckBox();
            ChkbtnCreateSubFold = new CheckBox();
            ChkbtnEditown = new CheckBox();
            ChkbtnEditall = new CheckBox();
            foreach (CheckBox writeBox in new[] { ChkbtnCreateItem, ChkbtnCreateSubFold, ChkbtnEditown, ChkbtnEditall })
            {
                writeBox.Checked += CboBox_MBFolderAccessRights_Checked;
                writeBox.Unchecked += CboBox_MBFolderAccessRights_UnChecked;
            }

            grpDelete = new GroupBox();
            rdobtnDeleteNone = new RadioButton();
            rdobtnDeleteown = new RadioButton();
            rdobtnDeleteAll = new RadioButton();
            foreach (RadioButton deleteButton in new[] { rdobtnDeleteNone, rdobtnDeleteown, rdobtnDeleteAll })
            {
                deleteButton.Checked += CboBox_MBFolderAccessRights_Checked;
                deleteButton.Unchecked += CboBox_MBFolderAccessRights_UnChecked;
            }

            grpOther = new GroupBox();
            ChkbtnFoldOwner = new CheckBox();
            ChkbtnFoldContact = new CheckBox();
            ChkbtnFoldVisible = new CheckBox();
            foreach (CheckBox otherBox in new[] { ChkbtnFoldOwner, ChkbtnFoldContact, ChkbtnFoldVisible })
            {
                otherBox.Checked += CboBox_MBFolderAccessRights_Checked;
                otherBox.Unchecked += CboBox_MBFolderAccessRights_UnChecked;
            }

            grpPublicFolderPermission = new GroupBox();
            lblPublicFolderPermission = new Label();

            ComboBoxPublicFolderPermission = new ComboBox();
            ComboBoxPublicFolderPermission.SelectionChanged += ComboBoxPublicFolderPermission_SelectionChanged;
            Reviewer = new ComboBoxItem();
            cboItemContributor = new ComboBoxItem();
            cboItemNonEditingAuthor = new ComboBoxItem();
            cboItemAuthor = new ComboBoxItem();
            cboItemEditor = new ComboBoxItem();
            cboItemPublishingAuthor = new ComboBoxItem();
            cboItemPublishingEditor = new ComboBoxItem();
            cboItemOwner = new ComboBoxItem();
            cboItemCustom = new ComboBoxItem();
            ComboBoxPublicFolderPermission.Items.Add(Reviewer);
            ComboBoxPublicFolderPermission.Items.Add(cboItemContributor);
            ComboBoxPublicFolderPermission.Items.Add(cboItemNonEditingAuthor);
            ComboBoxPublicFolderPermission.Items.Add(cboItemAuthor);
            ComboBoxPublicFolderPermission.Items.Add(cboItemEditor);
            ComboBoxPublicFolderPermission.Items.Add(cboItemPublishingAuthor);
            ComboBoxPublicFolderPermission.Items.Add(cboItemPublishingEditor);
            ComboBoxPublicFolderPermission.Items.Add(cboItemOwner);
            ComboBoxPublicFolderPermission.Items.Add(cboItemCustom);

            checkboxCreateItems = new CheckBox();
            checkboxReadItems = new CheckBox();
            checkboxCreateSubfolders = new CheckBox();
            checkboxEditOwn = new CheckBox();
            checkboxEditall = new CheckBox();
            checkboxFolderOwner = new CheckBox();
            checkboxFoldercontact = new CheckBox();
            checkboxFoldervisible = new CheckBox();
            checkboxDeleteOwn = new CheckBox();
            checkboxDeleteAll = new CheckBox();
            foreach (CheckBox publicFolderBox in new[] { checkboxCreateItems, checkboxReadItems, checkboxCreateSubfolders, checkboxEditOwn, checkboxEditall, checkboxFolderOwner, checkboxFoldercontact, checkboxFoldervisible, checkboxDeleteOwn, checkboxDeleteAll })
            {
                publicFolderBox.Checked += PublicFolder_ChkBox_Checked;
                publicFolderBox.Unchecked += PublicFolder_ChkBox_UnChecked;
            }

            chkApplytoSubfolders = new CheckBox();

            btnApplyPermissions = new Button();
            btnApplyPermissions.Click += btnApplyPermissions_Click;

            PnlApplyLoading = new StackPanel();
            PnlPermissionLoading = new StackPanel();

            // The view: the labels the handlers compare, and every control
            // placed once (folders on the left, the folder's users and their rights on the right).
            string[] levels = { "None", "Owner", "Publishing Editor", "Editor", "Publishing Author", "Author", "Nonediting Author", "Reviewer", "Contributor", "Custom", "Free/Busy time, subject, location", "Free/Busy time" };
            for (int i = 0; i < levels.Length; i++)
                ((ComboBoxItem)CboPermission.Items[i]).Content = levels[i];
            string[] publicLevels = { "Reviewer", "Contributor", "Nonediting Author", "Author", "Editor", "Publishing Author", "Publishing Editor", "Owner", "Custom" };
            for (int i = 0; i < publicLevels.Length; i++)
                ((ComboBoxItem)ComboBoxPublicFolderPermission.Items[i]).Content = publicLevels[i];
            string[] captions = { "None", "Free/Busy time", "Free/Busy time, subject, location", "Full details", "Create items", "Create subfolders", "Edit own", "Edit all", "None", "Own", "All", "Folder owner", "Folder contact", "Folder visible",
                "Create items", "Read items", "Create subfolders", "Edit own", "Edit all", "Folder owner", "Folder contact", "Folder visible", "Delete own", "Delete all", "Apply to subfolders" };
            ContentControl[] captioned = { rdobtnReadNone, rdobtnReadFreeBusy, rdobtnReadFreeBusySubject, rdobtnReadFulldetails, ChkbtnCreateItem, ChkbtnCreateSubFold, ChkbtnEditown, ChkbtnEditall, rdobtnDeleteNone, rdobtnDeleteown, rdobtnDeleteAll, ChkbtnFoldOwner, ChkbtnFoldContact, ChkbtnFoldVisible,
                checkboxCreateItems, checkboxReadItems, checkboxCreateSubfolders, checkboxEditOwn, checkboxEditall, checkboxFolderOwner, checkboxFoldercontact, checkboxFoldervisible, checkboxDeleteOwn, checkboxDeleteAll, chkApplytoSubfolders };
            for (int i = 0; i < captions.Length; i++)
                captioned[i].Content = captions[i];
            btnRefreshMailbox.Content = "Refresh";
            btnAddUser.Content = "Add";
            btnRemoveUser.Content = "Remove";
            btnRefreshPermission.Content = "Refresh";
            btnApplyPermissions.Content = "Apply";
            lblCollectionTime.Text = "Last refreshed on: ";
            lblpermissiontext.Content = "Users and their permissions on the selected folder:";
            lblFoldPerm.Content = "Permission level:";
            lblPublicFolderPermission.Content = "Permission level:";
            grpRead.Header = "Read";
            grpWrite.Header = "Write";
            grpDelete.Header = "Delete items";
            grpOther.Header = "Other";
            grpFolderPermission.Header = "Mailbox folder permissions";
            grpPublicFolderPermission.Header = "Public folder permissions";
            ObjGrd.Columns.Add(new GridViewColumn { Header = "Name", Width = 220, DisplayMemberBinding = new System.Windows.Data.Binding("MBName") });
            ObjGrd.Columns.Add(new GridViewColumn { Header = "Permission level", Width = 180, DisplayMemberBinding = new System.Windows.Data.Binding("MBPermissionLevel") });
            lvwSelectedUsers.Height = 150;

            DockDataColl.Children.Add(lblCollectionTime);
            DockDataColl.Children.Add(lblDataCollectionTime);
            DockDataColl.Children.Add(btnRefreshMailbox);
            DockPanel folders = new DockPanel { Margin = new Thickness(0, 0, 8, 0) };
            DockPanel.SetDock(DockDataColl, Dock.Top);
            DockPanel.SetDock(PnlLoading, Dock.Top);
            folders.Children.Add(DockDataColl);
            folders.Children.Add(PnlLoading);
            folders.Children.Add(tvwMailboxFolders);
            GroupBox[] groups = { grpRead, grpWrite, grpDelete, grpOther };
            Control[][] members = { new Control[] { rdobtnReadNone, rdobtnReadFreeBusy, rdobtnReadFreeBusySubject, rdobtnReadFulldetails }, new Control[] { ChkbtnCreateItem, ChkbtnCreateSubFold, ChkbtnEditown, ChkbtnEditall },
                new Control[] { rdobtnDeleteNone, rdobtnDeleteown, rdobtnDeleteAll }, new Control[] { ChkbtnFoldOwner, ChkbtnFoldContact, ChkbtnFoldVisible } };
            WrapPanel rights = new WrapPanel();
            for (int i = 0; i < groups.Length; i++)
            {
                StackPanel groupPanel = new StackPanel();
                foreach (Control member in members[i])
                    groupPanel.Children.Add(member);
                groups[i].Content = groupPanel;
                groups[i].Width = 190;
                rights.Children.Add(groups[i]);
            }
            StackPanel mailboxRights = new StackPanel();
            mailboxRights.Children.Add(lblFoldPerm);
            mailboxRights.Children.Add(CboPermission);
            mailboxRights.Children.Add(rights);
            grpFolderPermission.Content = mailboxRights;
            WrapPanel publicRights = new WrapPanel();
            foreach (CheckBox publicFolderBox in new[] { checkboxReadItems, checkboxCreateItems, checkboxCreateSubfolders, checkboxEditOwn, checkboxEditall, checkboxDeleteOwn, checkboxDeleteAll, checkboxFolderOwner, checkboxFoldercontact, checkboxFoldervisible })
            {
                publicFolderBox.Width = 150;
                publicRights.Children.Add(publicFolderBox);
            }
            StackPanel publicPanel = new StackPanel();
            publicPanel.Children.Add(lblPublicFolderPermission);
            publicPanel.Children.Add(ComboBoxPublicFolderPermission);
            publicPanel.Children.Add(publicRights);
            grpPublicFolderPermission.Content = publicPanel;
            StackPanel userButtons = new StackPanel { Orientation = Orientation.Horizontal };
            userButtons.Children.Add(btnAddUser);
            userButtons.Children.Add(btnRemoveUser);
            userButtons.Children.Add(btnRefreshPermission);
            StackPanel permissions = new StackPanel();
            foreach (UIElement element in new UIElement[] { lblpermissiontext, userButtons, lvwSelectedUsers, PnlPermissionLoading, grpFolderPermission, grpPublicFolderPermission, chkApplytoSubfolders, btnApplyPermissions, PnlApplyLoading })
                permissions.Children.Add(element);
            GrdPermissions.Children.Add(new ScrollViewer { Content = permissions });
            totalGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(300) });
            totalGrid.ColumnDefinitions.Add(new ColumnDefinition());
            Grid.SetColumn(GrdPermissions, 1);
            totalGrid.Children.Add(folders);
            totalGrid.Children.Add(GrdPermissions);
            GrdAnalyticsFolderPermissions.Children.Add(totalGrid);

            Content = GrdAnalyticsFolderPermissions;
        }
    }
}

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
        /// Builds every control in code and wires its handlers; the _contentLoaded guard keeps a
        /// second call from duplicating controls and double-subscribing events.
        /// </summary>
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
            CboPermission.Items.Add(btnFreeBusySubject);
            CboPermission.Items.Add(btnFreeBusy);
            CboPermission.Items.Add(btnCustom);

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

            Content = GrdAnalyticsFolderPermissions;
        }
    }
}
